/*
 * Collects every injury recorded for one ped and turns each damage event into zero, one or two
 * Injury objects according to its weapon damage type. The constructor records the first event, and
 * InjuryHandler appends later events through AddInjury.
 */
using System;
using System.Collections.Generic;
using DamageTrackerLib.DamageInfo;
using PolicingRedefined.Engine.Entities.Injuries.InjuryTypes;
using PolicingRedefined.Engine.Utility;

namespace PolicingRedefined.Engine.Entities.Injuries
{
    internal sealed class InjuryData
    {
        /// <summary>
        /// Injuries are kept in the order they were registered; the list can stay empty when the
        /// first damage type maps to no injury.
        /// </summary>
        internal List<Injury> Injuries = new List<Injury>();

        internal InjuryData(PedDamageInfo damageInfo, DateTime timeSustained, bool killedPed)
        {
            AddInjury(damageInfo, timeSustained, killedPed);
        }

        internal void AddInjury(PedDamageInfo damageInfo, DateTime timeSustained, bool killedPed)
        {
            // This message is logged for every call, including calls whose damage type adds
            // nothing.
            Logger.LogDebug("Injury registered");
            switch (damageInfo.WeaponInfo.Type)
            {
                case DamageType.Melee:
                    // Plain melee hits always produce exactly one bruise.
                    Injuries.Add(new Bruise(damageInfo, timeSustained, killedPed));
                    break;

                case DamageType.MeleeHeavy:
                    Injuries.Add(new Bruise(damageInfo, timeSustained, killedPed));
                    // Heavy melee always adds a bruise, and adds blunt force trauma as well only
                    // when Helper.GetRandomChance(50) succeeds.
                    if (Helper.GetRandomChance(50))
                        Injuries.Add(new BluntForceTrauma(damageInfo, timeSustained, killedPed));

                    break;

                case DamageType.Knife:
                    Injuries.Add(new PunctureWound(damageInfo, timeSustained, killedPed));
                    break;

                case DamageType.Bullet:
                case DamageType.MG:
                case DamageType.ManualMG:
                case DamageType.SMG:
                case DamageType.Shotgun:
                case DamageType.Sniper:
                case DamageType.RifleScope:
                    Injuries.Add(new GunshotWound(damageInfo, timeSustained, killedPed));
                    break;

                case DamageType.Burn:
                    Injuries.Add(new Burn(damageInfo, timeSustained, killedPed));
                    break;

                // Fall damage registers no injury.
                case DamageType.Fall:
                    break;

                case DamageType.Explosive:
                case DamageType.CompactPistol:
                case DamageType.CompactRifle:
                case DamageType.PetrolCan:
                case DamageType.Propane:
                case DamageType.PipeBomb:
                case DamageType.GasCan:
                case DamageType.FireExtinguisher:
                case DamageType.Blunt:
                case DamageType.FireGrenade:
                case DamageType.InvalidGrenade:
                case DamageType.Flare:
                case DamageType.DotNet:
                case DamageType.Splat:
                case DamageType.Vehicle:
                case DamageType.Heli:
                case DamageType.PAK47:
                case DamageType.Underwater:
                case DamageType.Animal:
                case DamageType.RPG:
                    // None of these damage types adds an injury; only the melee, knife, listed
                    // firearm and burn types do.
                    break;
                default:
                    // Values not named in any case are only logged, and nothing is added.
                    Logger.LogDebug("Unknown injury type");
                    break;
            }
        }

        internal bool CanPedSurviveInjuries()
        {
            var totalChanceOfNotSurviving = 100f;
            foreach (var injury in Injuries)
            {
            }

            return false;
        }
    }
}
