using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Sound;
using PolicingRedefined.Interaction.Modules.General;
using PolicingRedefined.Interaction.Modules.TrafficControl;
using RAGENativeUI;

namespace PolicingRedefined.API
{
    /// <summary>
    /// Provides API functions to interact with the TrafficControl module.
    /// </summary>
    public static class TrafficControlAPI
    {
        /// <summary>
        /// Determines whether the TrafficControl system is currently caught in an operation.
        /// </summary>
        public static bool IsActive() => TrafficHandler.IsRunning;

        /// <summary>
        /// Clears any traffic control at any of the zones.
        /// </summary>
        public static void Clear(bool dispatchAudio)
        {
            // Clearing only makes sense while control is running. Otherwise it logs a warning and
            // plays no audio.
            if (!TrafficHandler.IsRunning)
            {
                Engine.Logger.LogWarn("TrafficControlAPI: Cannot clear traffic control when no traffic control is running.");
                return;
            }

            TrafficHandler.Stop();
            if(dispatchAudio) DispatchAudio.PlayDispatchAudio("PR_TrafficControlClear");
        }

        /// <summary>
        /// Clears any traffic control at any of the zones.
        /// </summary>
        public static void Clear() => Clear(true);

        /// <summary>
        /// Will slow traffic at neighbouring zones.
        /// </summary>
        public static void Slow(bool dispatchAudio)
        {
            // Slow and Stop both refuse while control is running. To switch between them, call
            // Clear first.
            if (TrafficHandler.IsRunning)
            {
                Engine.Logger.LogWarn("TrafficControlAPI: Cannot slow traffic when traffic control is already running.");
                return;
            }

            // False starts the slow mode. Stop passes true.
            TrafficHandler.Start(false);
            // Slow and Stop play the same dispatch clip.
            if (dispatchAudio) DispatchAudio.PlayDispatchAudio("PR_TrafficControlStop");
        }

        /// <summary>
        /// Will slow traffic at neighbouring zones.
        /// </summary>
        public static void Slow() => Slow(true);

        /// <summary>
        /// Will stop traffic at neighbouring zones.
        /// </summary>
        public static void Stop(bool dispatchAudio)
        {
            if (TrafficHandler.IsRunning)
            {
                Engine.Logger.LogWarn("TrafficControlAPI: Cannot stop traffic when traffic control is already running.");
                return;
            }

            TrafficHandler.Start(true);
            if (dispatchAudio) DispatchAudio.PlayDispatchAudio("PR_TrafficControlStop");
        }

        /// <summary>
        /// Will stop traffic at neighbouring zones.
        /// </summary>
        public static void Stop() => Stop(true);

        /// <summary>
        /// Opens the General Menu and automatically expands the Traffic Control tab.
        /// </summary>
        public static void PlayerControl()
        {
            // Does nothing while menus are blocked or any RAGENativeUI menu is already visible.
            // This keeps menus from stacking.
            if (Helper.BlockAllMenusFromOpening || UIMenu.IsAnyMenuVisible)
                return;

            GeneralMenu.Instance?.Open();
            // Runs whether or not Instance was set.
            GeneralMenu.SelectTrafficControl();
        }
    }
}
