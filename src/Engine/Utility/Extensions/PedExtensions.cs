/*
 * Extension helpers that the engine calls on Rage peds: availability and distance checks,
 * persistence toggling, clothing and prop variation, cause-of-death text, and moving a ped out of
 * a vehicle. Most wrap RAGE properties, LSPDFR Functions or NativeFunctions, and the clothing
 * overloads cast PedClothingComp to int before calling the Rage int overloads. The array and List
 * SetPersistent overloads both go through one core loop, which calls the single-ped overload. The
 * only shared state is the read-only RandomProps table and the Helper.Rndm generator.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using Rage;
using Rage.Native;

// ReSharper disable InconsistentNaming

namespace PolicingRedefined.Engine.Utility.Extensions
{
    internal static class PedExtensions
    {
        /// <summary>
        /// A ped counts as available when its handle still exists, it is alive and it is human;
        /// IsAvailableSimple below drops the human check, so animals also pass.
        /// </summary>
        internal static bool IsAvailable(this Rage.Ped ped)
        {
            return ped.Exists() && ped.IsAlive && ped.IsHuman;
        }

        internal static bool IsAvailableSimple(this Rage.Ped ped)
        {
            return ped.Exists() && ped.IsAlive;
        }

        extension(Rage.Ped ped)
        {
            // The value comes straight from a native call that takes the ped, and the extension
            // block lets callers read it like a property.
            internal bool IsStopped => NativeFunction.Natives.x530944F6F4B8A214<bool>(ped);
        }

        internal static bool IsExistingNearbyPed(this Rage.Ped ped, Rage.Entity reference, float maxDistance)
        {
            // Both entities must exist before DistanceTo runs; the bound is inclusive, so a ped
            // exactly maxDistance away counts as nearby.
            return ped.Exists() && reference.Exists() && ped.DistanceTo(reference) <= maxDistance;
        }

        internal static void SetPersistent(this Rage.Ped ped, bool state = true, bool includePermEvents = true)
        {
            // Health is read before the flags change so the old value can be written back
            // afterwards.
            var currentHealth = ped.Health;
            ped.IsPersistent = state;

            // With includePermEvents false, only IsPersistent changes and BlockPermanentEvents
            // keeps its previous value.
            if (includePermEvents)
            {
                ped.BlockPermanentEvents = state;
            }

            // prevent peds from suddenly dying
            ped.Health = currentHealth;
        }

        internal static void SetPersistent(this Rage.Ped[] peds, bool state = true)
        {
            peds.SetPersistentCore(state);
        }

        internal static void SetPersistent(this List<Rage.Ped> peds, bool state = true)
        {
            peds.SetPersistentCore(state);
        }

        /// <summary>
        /// Peds that no longer exist are skipped, and each remaining ped goes through the
        /// single-ped overload with includePermEvents left true, so both flags change together.
        /// </summary>
        private static void SetPersistentCore(this IList<Rage.Ped> peds, bool state = true)
        {
            foreach (var ped in peds)
            {
                if (ped.Exists())
                {
                    ped.SetPersistent(state);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool IsPedALspdfrCop(this Rage.Ped ped)
        {
            return Functions.IsPedACop(ped);
        }

        internal static bool DoesPedHaveFireExtinguisher(this Rage.Ped ped)
        {
            return ped.Inventory.Weapons.Contains("WEAPON_FIREEXTINGUISHER");
        }

        internal static void SetVariation(this Rage.Ped ped, PedClothingComp component, int drawableIndex, int drawableTextureIndex)
        {
            ped.SetVariation((int)component, drawableIndex, drawableTextureIndex);
        }

        /// <summary>
        /// A returned 255 is mapped to 0, separately for the drawable and the texture, so
        /// CopyComponentFromPed never passes 255 on to SetVariation.
        /// </summary>
        internal static void GetVariation(this Rage.Ped ped, PedClothingComp component, out int drawableIndex, out int drawableTextureIndex)
        {
            ped.GetVariation((int)component, out drawableIndex, out drawableTextureIndex);

            if (drawableIndex == 255)
            {
                drawableIndex = 0;
            }

            if (drawableTextureIndex == 255)
            {
                drawableTextureIndex = 0;
            }
        }

        internal static int GetTextureVariationCount(this Rage.Ped ped, PedClothingComp component, int drawableIndex)
        {
            return ped.GetTextureVariationCount((int)component, drawableIndex);
        }

        internal static void CopyClothesFromPed(this Rage.Ped ped, Rage.Ped source, bool hasMask = false)
        {
            // Clothes are copied only between peds of the same model; on a mismatch the method
            // returns without changing anything.
            if (ped.Model.Hash != source.Model.Hash)
            {
                return;
            }

            NativeFunctions.ClonePedToTarget(source, ped);

            // For MP models, HeadBlendHelper.RandomizeMpAppearance runs after the clone, and
            // hasMask is passed through to it.
            if (ped.Model.IsMpModel())
            {
                HeadBlendHelper.RandomizeMpAppearance(ped, hasMask);
            }
        }

        /// <summary>
        /// These are the prop slots RandomizeProps may fill, in the order it visits them; a slot's
        /// position sets how likely it is to be used.
        /// </summary>
        private static readonly PedClothingProp[] RandomProps =
        {
            PedClothingProp.Head,
            PedClothingProp.Eyes,
            PedClothingProp.Ears,
            PedClothingProp.LeftWrist
        };

        internal static void CopyComponentFromPed(this Rage.Ped ped, Rage.Ped source, PedClothingComp component)
        {
            if (ped.Model.Hash != source.Model.Hash)
            {
                return;
            }

            source.GetVariation(component, out var drawable, out var texture);
            ped.SetVariation(component, drawable, texture);
        }

        internal static void RandomizeProps(this Rage.Ped ped)
        {
            for (int i = 0; i < RandomProps.Length; i++)
            {
                // Next(-1, i + 1) yields a value from -1 to i, so slot i is skipped with chance
                // 1/(i+2): Head 1/2, Eyes 1/3, Ears 1/4, LeftWrist 1/5.
                if (Helper.Rndm.Next(-1, i + 1) < 0) continue;

                var component = RandomProps[i];

                // The drawable is picked first because the texture count depends on it; Next's
                // exclusive upper bound keeps both indices below the counts the natives return.
                var randomDrawableIndex = Helper.Rndm.Next(0, NativeFunctions.GetNumberOfPedPropDrawableVariations(ped, component));
                var randomDrawableTextureIndex = Helper.Rndm.Next(0, NativeFunctions.GetNumberOfPedPropTextureVariations(ped, component, randomDrawableIndex));

                NativeFunctions.SetPedPropIndex(ped, component, randomDrawableIndex, randomDrawableTextureIndex);
            }
        }

        /// <summary>
        /// Stored runtime data, read only for human peds, takes priority over the game's recorded
        /// weapon hash. That hash is then checked against the explosive, sharp, axe and blunt
        /// categories, then the weapon group, then specific hashes, and the first match wins.
        /// weapon is 0 whenever runtime data supplies the cause.
        /// </summary>
        internal static string GetCauseOfDeathString(this Rage.Ped deadPed, out uint weapon, out string customCod)
        {
            var data = deadPed.IsHuman
                ? PedRuntimeDataController.GetPedRuntimeData(deadPed)
                : null;

            if (!string.IsNullOrWhiteSpace(data?.CauseOfDeath))
            {
                weapon = 0;

                if (!data.CauseOfDeathRequiresAutopsy)
                {
                    customCod = null;
                    return data.CauseOfDeath;
                }

                // When an autopsy is required, the stored cause goes out through customCod and the
                // caller receives the unknown text as the return value.
                customCod = data.CauseOfDeath;
                return Settings.PRSettingsHolder.LSettings.CodUnknown;
            }

            customCod = null;
            weapon = NativeFunctions.GetPedCauseOfDeath(deadPed);
            var weaponHash = (DamageTrackerLib.DamageInfo.WeaponHash)weapon;

            // These category checks run before the weapon-group switch, so their text wins for any
            // hash that also falls in one of the groups below.
            if (WeaponHelper.IsExplosive(weaponHash))
            {
                return Settings.PRSettingsHolder.LSettings.CodExplosion;
            }

            if (WeaponHelper.IsSharpObject(weaponHash))
            {
                return Settings.PRSettingsHolder.LSettings.CodSharpObject;
            }

            if (WeaponHelper.IsAxe(weaponHash))
            {
                return Settings.PRSettingsHolder.LSettings.CodAxe;
            }

            if (WeaponHelper.IsBluntForceObject(weaponHash))
            {
                return Settings.PRSettingsHolder.LSettings.CodBluntForceTrauma;
            }

            var weaponType = NativeFunctions.GetWeaponTypeGroup(weapon);
            switch (weaponType)
            {
                // The pistol, MG and SMG groups all map to the same handgun text.
                case WeaponHelper.PistolWeaponGroup:
                case WeaponHelper.MgWeaponGroup:
                case WeaponHelper.SmgWeaponGroup:
                    return Settings.PRSettingsHolder.LSettings.CodShotByHandgun;
                case WeaponHelper.RifleWeaponGroup:
                    return Settings.PRSettingsHolder.LSettings.CodShotByRifle;
                case WeaponHelper.ShotgunWeaponGroup:
                    return Settings.PRSettingsHolder.LSettings.CodShotByShotgun;
                case WeaponHelper.SniperWeaponGroup:

                    return Settings.PRSettingsHolder.LSettings.CodShotBySniper;
            }

            // Hashes that match no group are checked against specific hashes; anything still
            // unmatched gets the unknown text.
            switch (weaponHash)
            {
                case DamageTrackerLib.DamageInfo.WeaponHash.Fall:
                    return Settings.PRSettingsHolder.LSettings.CodFall;

                case DamageTrackerLib.DamageInfo.WeaponHash.Drowning:
                case DamageTrackerLib.DamageInfo.WeaponHash.DrowningInVehicle:
                    return Settings.PRSettingsHolder.LSettings.CodDrowning;

                case DamageTrackerLib.DamageInfo.WeaponHash.RammedByCar:
                case DamageTrackerLib.DamageInfo.WeaponHash.RunOverByCar:
                    return Settings.PRSettingsHolder.LSettings.CodHitByVehicle;

                case DamageTrackerLib.DamageInfo.WeaponHash.Unarmed:
                case DamageTrackerLib.DamageInfo.WeaponHash.Knuckle:
                    return Settings.PRSettingsHolder.LSettings.CodBeatenToDeath;

                case DamageTrackerLib.DamageInfo.WeaponHash.Animal:
                case DamageTrackerLib.DamageInfo.WeaponHash.Cougar:
                    return Settings.PRSettingsHolder.LSettings.CodBittenByAnimal;

                case DamageTrackerLib.DamageInfo.WeaponHash.Molotov:
                case DamageTrackerLib.DamageInfo.WeaponHash.PetrolCan:
                case DamageTrackerLib.DamageInfo.WeaponHash.Fire:
                    return Settings.PRSettingsHolder.LSettings.CodBurnedToDeath;

                // Generic maps to the impossible-to-determine text, which is separate from the
                // default unknown text.
                case DamageTrackerLib.DamageInfo.WeaponHash.Generic:
                    return Settings.PRSettingsHolder.LSettings.CodImpossibleToDetermine;

                default:
                    return Settings.PRSettingsHolder.LSettings.CodUnknown;
            }
        }

        internal static void WarpDeadOutOfVehicle(this Rage.Ped ped)
        {
            // A ped that is not in a vehicle stays where it is.
            if (!ped.CurrentVehicle.Exists())
            {
                return;
            }

            // The ped is placed 5 units out on the side it occupies: a left-side ped gets offset
            // -5 and any other side gets +5.
            var left = ped.CurrentVehicle.GetEntitySideOfVehicle(ped) == Occupant.ESideOfVehicle.LeftSide;
            ped.SetPositionWithSnap(ped.CurrentVehicle.GetOffsetPositionRight(left ? -5f : 5f));
        }
    }
}
