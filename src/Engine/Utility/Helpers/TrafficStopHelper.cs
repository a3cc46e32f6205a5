/*
 * Reports whether a vehicle pullover or an on-foot stop is running, and returns the stopped
 * vehicle, checking the pullover before the on-foot stop.
 */
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using Rage;

namespace PolicingRedefined.Engine.Utility.Helpers
{
    internal static class TrafficStopHelper
    {
        internal static bool IsAnyActive => Functions.GetCurrentPullover() != null || OnFootTrafficStopController.Current != null;

        internal static Vehicle GetSuspectVehicle()
        {
            // A stop can be active while this returns null, once its vehicle no longer exists.
            if (Functions.GetCurrentPullover() != null && TrafficStopController.PulloverVehicle.Exists()) return TrafficStopController.PulloverVehicle;
            if (OnFootTrafficStopController.Current != null && OnFootTrafficStopController.Current.SuspectVehicle.Exists()) return OnFootTrafficStopController.Current.SuspectVehicle;
            return null;
        }
    }
}
