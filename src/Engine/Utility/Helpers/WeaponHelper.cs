/*
 * Turns weapon hashes into readable names and sorts weapons into kinds. The group checks ask a
 * native for the weapon's type group and compare it with the constants here. The axe, sharp,
 * explosive and blunt checks only test membership in fixed sets of damage-tracker hashes and need
 * no native call. Group checks take raw hashes, game weapon hashes and, for some, weapon id
 * strings hashed with Game.GetHashKey, and all of them funnel into the uint overload.
 */
using DamageTrackerLib;
using DamageInfo = DamageTrackerLib.DamageInfo;
using PolicingRedefined.Engine.Natives;
using RAGENativeUI;
using Rage;

namespace PolicingRedefined.Engine.Utility.Helpers
{
    internal static class WeaponHelper
    {
        /// <summary>
        /// Type group identifiers compared with the result of GetWeaponTypeGroup; the melee,
        /// throwable and heavy groups are used only inside this class.
        /// </summary>
        private const uint MeleeWeaponGroup = 3566412244;
        private const uint ThrowableWeaponGroup = 1548507267;
        internal const uint PistolWeaponGroup = 416676503;
        internal const uint SmgWeaponGroup = 3337201093;
        internal const uint RifleWeaponGroup = 970310034;
        internal const uint MgWeaponGroup = 1159398588;
        internal const uint ShotgunWeaponGroup = 860033945;
        internal const uint SniperWeaponGroup = 3082541095;
        private const uint HeavyWeaponGroup = 2725924767;

        /// <summary>
        /// The groups that count as firearms; the heavy group is included, so heavy weapons pass
        /// IsFirearm even though they have no public constant.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<uint> FirearmGroup =
        [
            PistolWeaponGroup,
            SmgWeaponGroup,
            RifleWeaponGroup,
            MgWeaponGroup,
            ShotgunWeaponGroup,
            SniperWeaponGroup,
            HeavyWeaponGroup
        ];

        /// <summary>
        /// Besides WEAPON_BATTLEAXE, this set holds the animal, vehicle, slam and car impact
        /// hashes, so IsAxe is also true for those.
        /// </summary>
        private static readonly System.Collections.Generic.HashSet<DamageInfo.WeaponHash> Axes =
        [
            DamageInfo.WeaponHash.WEAPON_ANIMAL,
            DamageInfo.WeaponHash.WEAPON_VEHICLE,
            DamageInfo.WeaponHash.WEAPON_SLAM,
            DamageInfo.WeaponHash.WEAPON_RUN_OVER_BY_CAR,
            DamageInfo.WeaponHash.WEAPON_RAMMED_BY_CAR,
            DamageInfo.WeaponHash.WEAPON_BATTLEAXE
        ];

        private static readonly System.Collections.Generic.HashSet<DamageInfo.WeaponHash> SharpObjects =
        [
            DamageInfo.WeaponHash.WEAPON_DAGGER,
            DamageInfo.WeaponHash.WEAPON_HATCHET,
            DamageInfo.WeaponHash.WEAPON_KNIFE,
            DamageInfo.WeaponHash.WEAPON_MACHETE,
            DamageInfo.WeaponHash.WEAPON_SWITCHBLADE
        ];

        private static readonly System.Collections.Generic.HashSet<DamageInfo.WeaponHash> Explosives =
        [
            DamageInfo.WeaponHash.WEAPON_STICKYBOMB,
            DamageInfo.WeaponHash.WEAPON_PIPEBOMB,
            DamageInfo.WeaponHash.WEAPON_GRENADE,
            DamageInfo.WeaponHash.WEAPON_GRENADELAUNCHER,
            DamageInfo.WeaponHash.WEAPON_MOLOTOV,
            DamageInfo.WeaponHash.WEAPON_BZGAS
        ];

        private static readonly System.Collections.Generic.HashSet<DamageInfo.WeaponHash> BluntForceObjects =
        [
            DamageInfo.WeaponHash.WEAPON_BAT,
            DamageInfo.WeaponHash.WEAPON_CROWBAR,
            DamageInfo.WeaponHash.WEAPON_GOLFCLUB,
            DamageInfo.WeaponHash.WEAPON_FLASHLIGHT,
            DamageInfo.WeaponHash.WEAPON_FLARE,
            DamageInfo.WeaponHash.WEAPON_KNUCKLE,
            DamageInfo.WeaponHash.WEAPON_NIGHTSTICK,
            DamageInfo.WeaponHash.WEAPON_HAMMER
        ];

        /// <summary>
        /// Named enum members come back with underscores turned into spaces, so WEAPON_KNIFE
        /// becomes "WEAPON KNIFE"; other hashes go through the game's weapon data.
        /// </summary>
        internal static string GetWeaponName(uint weaponHash)
        {
            DamageInfo.WeaponHash weaponEnum = (DamageInfo.WeaponHash)weaponHash;
            // A hash with no named member in the enum prints as its number, so the two strings
            // match exactly when the enum cannot name it.
            if (weaponHash.ToString() == weaponEnum.ToString())
            {
                // The GetWeaponName function sometimes fails when the weapon name could be missing, and returns the raw identifier
                // We will instead get the weapon data and update the name from that if it's not in the localization file
                DlcWeaponData weaponData = DlcWeaponData.GetWeaponDataSp(weaponHash); // Full name like WPN_HATCHET
                // The localized text for the data's display label is used whenever the game has
                // it.
                if (Localization.DoesTextExist(weaponData.DisplayName)) return Localization.GetText(weaponData.DisplayName);

                // Convert "WT_GRENADE" -> "Grenade"
                string noPrefix = weaponData.DisplayName.Replace("WT_", "").ToLower();
                // Only the first character is raised, so the rest of a longer label stays
                // lower-case.
                return char.ToUpper(noPrefix[0]) + noPrefix.Substring(1);
            }

            return weaponEnum.ToString().Replace("_", " ");
        }

        /// <summary>
        /// Extension overloads for the game's WeaponHash and for raw uint; the string overload
        /// hashes the id first, and all of them end in the group lookup.
        /// </summary>
        internal static bool IsMeleeWeapon(this WeaponHash weaponHash)
        {
            return IsMeleeWeapon((uint)weaponHash);
        }

        internal static bool IsMeleeWeapon(string weaponId)
        {
            return IsMeleeWeapon(Game.GetHashKey(weaponId));
        }

        internal static bool IsMeleeWeapon(this uint weaponHash)
        {
            uint weaponGroup = NativeFunctions.GetWeaponTypeGroup(weaponHash);
            // Throwables count as melee here too, because IsMeleeGroup accepts both groups.
            return IsMeleeGroup(weaponGroup);
        }

        internal static bool IsFirearm(WeaponHash weaponHash)
        {
            return IsFirearm((uint)weaponHash);
        }

        internal static bool IsFirearm(uint weaponHash)
        {
            uint weaponGroup = NativeFunctions.GetWeaponTypeGroup(weaponHash);
            return IsFirearmGroup(weaponGroup);
        }

        internal static bool IsWeaponOrFirearm(WeaponHash weaponHash)
        {
            return IsWeaponOrFirearm((uint)weaponHash);
        }

        internal static bool IsWeaponOrFirearm(uint weaponHash)
        {
            uint weaponGroup = NativeFunctions.GetWeaponTypeGroup(weaponHash);
            // True for the melee, throwable and firearm groups, heavy included; any other group
            // gives false.
            return IsMeleeGroup(weaponGroup) || IsFirearmGroup(weaponGroup);
        }

        internal static bool IsPistol(this WeaponHash weaponHash)
        {
            return IsPistol((uint)weaponHash);
        }

        internal static bool IsPistol(string weaponId)
        {
            return IsPistol(Game.GetHashKey(weaponId));
        }

        internal static bool IsPistol(this uint weaponHash)
        {
            uint weaponGroup = NativeFunctions.GetWeaponTypeGroup(weaponHash);
            // Exact match with the pistol group only.
            return weaponGroup == PistolWeaponGroup;
        }

        /// <summary>
        /// These four checks take the damage-tracker enum and only test set membership; a hash
        /// outside all four sets is false for each.
        /// </summary>
        internal static bool IsAxe(DamageInfo.WeaponHash weaponHash)
        {
            return Axes.Contains(weaponHash);
        }

        internal static bool IsSharpObject(DamageInfo.WeaponHash weaponHash)
        {
            return SharpObjects.Contains(weaponHash);
        }

        internal static bool IsExplosive(DamageInfo.WeaponHash weaponHash)
        {
            return Explosives.Contains(weaponHash);
        }

        internal static bool IsBluntForceObject(DamageInfo.WeaponHash weaponHash)
        {
            return BluntForceObjects.Contains(weaponHash);
        }

        private static bool IsFirearmGroup(uint weaponGroup)
        {
            return FirearmGroup.Contains(weaponGroup);
        }

        /// <summary>
        /// Accepting the throwable group here is what makes throwables pass both IsMeleeWeapon and
        /// IsWeaponOrFirearm.
        /// </summary>
        private static bool IsMeleeGroup(uint weaponGroup)
        {
            return weaponGroup == ThrowableWeaponGroup || weaponGroup == MeleeWeaponGroup;
        }
    }
}
