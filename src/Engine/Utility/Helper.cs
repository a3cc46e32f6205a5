using Rage;
using System;
using System.Reflection;
using PolicingRedefined.Engine.Natives;

namespace PolicingRedefined.Engine.Utility
{
    internal static class Helper
    {
        internal static int GlobalIdIndex; // Used for various garbage for thread identification.
        /// <summary>
        /// The seed is the current millisecond, so only 1000 distinct sequences (seeds 0 to 999)
        /// are possible. Every caller shares this one instance.
        /// </summary>
        internal static readonly Random Rndm = new(DateTime.Now.Millisecond);
        internal static readonly string PluginVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        internal static Ped MainPlayer => Game.LocalPlayer.Character;
        internal static Vehicle CurrentPlayerVehicle => MainPlayer.CurrentVehicle;

        // Path to 'plugins/LSPDFR' folder
        internal const string DefaultPluginPath = "plugins/LSPDFR";

        // Path to our plugin folder
        internal const string DefaultPluginFolder = "plugins/LSPDFR/PolicingRedefined";

        /// <summary>
        /// Plain flags that other fibers read. The setters here always change them together with
        /// BlockShortcuts.
        /// </summary>
        internal static bool BlockAllMenusFromOpening;
        internal static bool BlockShortcuts;

        internal static bool IsMainPlayerDead => Game.LocalPlayer.IsDead;

        internal static long CurrentMillis()
        {
            // Wall-clock time in milliseconds since the Unix epoch, so a change to the system
            // clock shifts it.
            return DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        /// <summary>
        /// Generates a value between 0-100
        /// </summary>
        internal static int GetRandomChance()
        {
            // Next excludes its upper bound, so the result is 1 to 100 inclusive.
            return Rndm.Next(1, 101);
        }

        /// <summary>
        /// Rolls the dice for a random chance decision, returning true if the chance succeeds.
        /// </summary>
        internal static bool GetRandomChance(int chance)
        {
            // Since the roll is 1 to 100, a chance of 43 succeeds on 43 of 100 outcomes. 0 or
            // below never succeeds; 100 or above always does.
            return GetRandomChance() <= chance;
        }

        internal static void DisableDefaultPlayerControls()
        {
            // We only need actions that our plugin functions rely on, others like INPUT_VEH_EXIT shouldn't be disabled
            // as it is only disabled when hitting a button that causes the menu to open.    

            NativeFunctions.DisableControlAction(0, 23, true); // ENTER
            NativeFunctions.DisableControlAction(0, 24, true); // VEH_ATTACK/FIRE
            NativeFunctions.DisableControlAction(0, 140, true); // R
            NativeFunctions.DisableControlAction(0, 25, true); // AIM
            NativeFunctions.DisableControlAction(0, 27, true); // UP
            NativeFunctions.DisableControlAction(0, 37, true); // TAB
            NativeFunctions.DisableControlAction(0, 44, true); // COVER
            NativeFunctions.DisableControlAction(0, 51, true); // USE
        }
    }
}
