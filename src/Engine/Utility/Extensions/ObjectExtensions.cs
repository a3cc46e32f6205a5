/*
 * Returns the bool result of a game native, called by its hash, for the given object.
 */
using Rage;
using Rage.Native;

namespace PolicingRedefined.Engine.Utility.Extensions
{
    internal static class ObjectExtensions
    {
        internal static bool IsWeaponPickup(this Object obj) => NativeFunction.Natives.x11D1E53A726891FE<bool>(obj);
    }
}
