using System.Linq;

using LSPD_First_Response.Mod.API;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Settings;

using Rage;

namespace PolicingRedefined.Engine.Utility.Helpers
{
    internal static class PersonaHelper
    {
        /// <summary>
        /// A full name LSPDFR generated for someone in the world other than the player, e.g. the registered owner of a stolen firearm.
        /// </summary>
        internal static string GetRandomFullName()
        {
            Ped[] candidates = World.GetAllPeds()
                .Where(p => p.Exists() && p.IsHuman && p != Helper.MainPlayer && !p.IsPedALspdfrCop())
                .ToArray();

            if (candidates.Length == 0)
                return PRSettingsHolder.LSettings.NotApplicable;

            return Functions.GetPersonaForPed(candidates[Helper.Rndm.Next(candidates.Length)]).FullName;
        }
    }
}
