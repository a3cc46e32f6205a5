/*
 * Wraps game natives for players and peds as C# methods, mostly extension methods. Each one
 * forwards its arguments unchanged to a single native, called by hash through the dynamic
 * NativeFunction.Natives interface. The headshot methods share state only through the int handle
 * that RegisterHeadshot returns. The validity, readiness, texture-dictionary and unregister
 * methods each take that handle back as their only argument.
 */
using System.Diagnostics.CodeAnalysis;
using Rage;
using Rage.Native;

namespace PolicingRedefined.Engine.Natives
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "MemberCanBePrivate.Global")]
    internal static partial class NativeFunctions
    {
        // Native: x6DB47AA77FD94E09
        internal static void SetRunSprintMultiplierForPlayer(this Player player, float multi)
        {
            // Calls with no type argument read no return value, so this and the other void
            // wrappers only trigger the native.
            NativeFunction.Natives.x6DB47AA77FD94E09(player, multi);
        }

        // Native: x596976B02B6B5700
        internal static void SetIgnoreLowPriorityShockingEvents(this Player player, bool toggle)
        {
            NativeFunction.Natives.x596976B02B6B5700(player, toggle);
        }

        // Native: x5FC472C501CCADB3
        internal static bool GetIsPlayerDrivingOnHighway(this Player player)
        {
            // The bool type argument tells the dynamic call to read the native's result as a bool;
            // the int and string wrappers below do the same for their own types.
            return NativeFunction.Natives.x5FC472C501CCADB3<bool>(player);
        }

        // Native: xC54C95DA968EC5B5
        internal static void SetPlayerSimulateAiming(this Player player, bool toggle)
        {
            NativeFunction.Natives.xC54C95DA968EC5B5(player, toggle);
        }

        // Native: xD71649DB0A545AA3
        internal static bool IsFacingPed(this Ped ped, Ped otherPed, float angle)
        {
            // The angle is passed through unchanged, with no range check in this method.
            return NativeFunction.Natives.xD71649DB0A545AA3<bool>(ped, otherPed, angle);
        }

        // Native: x4462658788425076
        internal static int RegisterHeadshot(this Ped ped)
        {
            // The caller keeps the returned int and hands it to the four static headshot methods,
            // which are not extensions because they need only that handle.
            return NativeFunction.Natives.x4462658788425076<int>(ped);
        }

        // Native: xA0A9668F158129A2
        internal static bool IsHeadshotValid(int handle)
        {
            return NativeFunction.Natives.xA0A9668F158129A2<bool>(handle);
        }

        // Native: x7085228842B13A67
        internal static bool IsHeadshotReady(int handle)
        {
            return NativeFunction.Natives.x7085228842B13A67<bool>(handle);
        }

        // Native: xDB4EACD4AD0A5D6B
        internal static string GetHeadshotTxdString(int handle)
        {
            return NativeFunction.Natives.xDB4EACD4AD0A5D6B<string>(handle);
        }

        // Native: x96B1361D9B24C2FF
        internal static void UnregisterHeadshot(int handle)
        {
            NativeFunction.Natives.x96B1361D9B24C2FF(handle);
        }

        // Native: xADF692B254977C0C
        internal static void SetCurrentWeapon(this Ped ped, string weaponModel, bool forceInHand)
        {
            // Game.GetHashKey turns the weapon name into its hash before the call, so callers pass
            // the model name string rather than a hash.
            NativeFunction.Natives.xADF692B254977C0C(ped, Game.GetHashKey(weaponModel), forceInHand);
        }

        // Native: xED7F7EFE9FABF340
        internal static void SetCanSwitchWeapon(this Ped ped, bool toggle)
        {
            NativeFunction.Natives.xED7F7EFE9FABF340(ped, toggle);
        }

        // Native: x6B7A646C242A7059
        internal static void SetCanEvasiveDive(this Ped ped, bool toggle)
        {
            NativeFunction.Natives.x6B7A646C242A7059(ped, toggle);
        }

        // Native: xBB8DE8CF6A8DD8BB
        internal static void ResetLastVehicle(this Ped ped)
        {
            NativeFunction.Natives.xBB8DE8CF6A8DD8BB(ped);
        }

        // Native: x57AB4A3080F85143
        internal static bool IsUsingAnyScenario(this Ped ped)
        {
            return NativeFunction.Natives.x57AB4A3080F85143<bool>(ped);
        }

        // Native: xA3A9299C4F2ADB98
        internal static void SetShouldPlayNormalScenarioExit(this Ped ped)
        {
            // This wrapper and the immediate-exit one below take only the ped, with no toggle, and
            // pass it to two different natives.
            NativeFunction.Natives.xA3A9299C4F2ADB98(ped);
        }

        // Native: xF1C03A5352243A30
        internal static void SetShouldPlayImmediateScenarioExit(this Ped ped)
        {
            NativeFunction.Natives.xF1C03A5352243A30(ped);
        }
    }
}
