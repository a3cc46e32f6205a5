/*
 * Thin wrappers, mostly extension methods, that forward peds, models, positions and weapon data to
 * game natives called by hash through RAGE's dynamic NativeFunction.Natives dispatcher. Weapon and
 * component names are turned into hashes with Game.GetHashKey before each call. Results come back
 * either through the generic return type or through out parameters. The weather checks OR together
 * several IsPrevWeatherType calls. No method keeps state, so they can be called in any order.
 */
using Rage;
using Rage.Native;
using System.Runtime.CompilerServices;

namespace PolicingRedefined.Engine.Natives
{
    internal static partial class NativeFunctions
    {
        internal static void SetAmbientVoiceName(this Rage.Ped ped, string name)
        {
            NativeFunction.Natives.x6C8065A3B780185B(ped, name);
        }

        internal static void SetAmbientVoiceHash(this Rage.Ped ped, uint hash)
        {
            NativeFunction.Natives.x9A53DED9921DE990(ped, hash);
        }

        internal static void GetModelDimensions(this Rage.Model model, out Vector3 minimum, out Vector3 maximum)
        {
            // Only the model's hash is passed, not the Model object; both bounds are written by
            // the native through the out parameters.
            NativeFunction.Natives.x03E8D3D5F549087A(model.Hash, out minimum, out maximum);
        }

        internal static bool IsPrevWeatherType(string weatherType)
        {
            // The generic argument makes the dispatcher read the native's return value as a bool.
            return NativeFunction.Natives.x44F28F86433B10A9<bool>(weatherType);
        }

        internal static bool IsWeatherRain()
        {
            // The || chain stops at the first match, so if "RAIN" is true the other two names are
            // never queried.
            return
                IsPrevWeatherType("RAIN") ||
                IsPrevWeatherType("THUNDER") ||
                IsPrevWeatherType("CLEARING");
        }

        internal static bool IsWeatherSnow()
        {
            // The same short-circuit applies, so at most four native calls are made and fewer when
            // an early name matches.
            return
                IsPrevWeatherType("SNOW") ||
                IsPrevWeatherType("BLIZZARD") ||
                IsPrevWeatherType("XMAS") ||
                IsPrevWeatherType("SNOWLIGHT");
        }

        internal static bool GetGroundZAndNormalFor3dCoord(Vector3 position, out float groundZ, out Vector3 normal)
        {
            // The bool result and both outputs come straight from the native call, with no checks
            // added here.
            return NativeFunction.Natives.x8BDC7BFC57A81E76<bool>(position, out groundZ, out normal);
        }

        internal static bool FindSpawnPointInDirection(Vector3 position, Vector3 direction, float distance, out Vector3 spawnPoint)
        {
            return NativeFunction.Natives.x6874E2190B0C1972<bool>(position, direction, distance, out spawnPoint);
        }

        internal static void SetWeaponAmmo(this Ped ped, string weaponName, int ammo)
        {
            // The name is hashed again on every call, and false is always passed as the fourth
            // argument.
            NativeFunction.Natives.x14E56BC5B5DB6A19(ped, Game.GetHashKey(weaponName), ammo, false);
        }

        internal static void SetWeaponTint(this Ped ped, string weaponName, int index)
        {
            NativeFunction.Natives.x50969B9B89ED5738(ped, Game.GetHashKey(weaponName), index);
        }

        internal static void GiveWeaponComponent(this Ped ped, string weaponName, string componentName)
        {
            NativeFunction.Natives.xD966D51AA5B28BB9(ped, Game.GetHashKey(weaponName), Game.GetHashKey(componentName));
        }

        internal static uint GetWeaponTypeGroup(uint weaponHash)
        {
            return NativeFunction.Natives.xC3287EE3050FB74C<uint>(weaponHash);
        }

        internal static bool HasPedGotWeapon(this Ped ped, uint weaponHash)
        {
            // This takes a ready-made hash rather than a name, and the third argument is fixed to
            // false.
            return NativeFunction.Natives.x8DECB02F88F428BC<bool>(ped, weaponHash, false);
        }

        internal static void SetPedStunGunFiniteAmmo(this Ped ped, bool setFinite)
        {
            NativeFunction.Natives.x24C024BA8379A70A(ped, setFinite);
        }

        internal static void SetPedInfiniteAmmo(this Ped ped, bool toggle, uint weaponHash)
        {
            // The weapon is given as a raw hash here, unlike SetWeaponAmmo, which takes a name.
            NativeFunction.Natives.x3EDCB0505123623B(ped, toggle, weaponHash);
        }

        internal static int GetNumberOfFiresInRange(Vector3 vec, float radius)
        {
            return NativeFunction.Natives.x50CAD495A460B305<int>(vec, radius);
        }
    }
}
