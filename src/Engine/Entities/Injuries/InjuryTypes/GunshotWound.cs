/*
 * Injury subtype for the firearm damage types; it is the only subtype that reports the time
 * elapsed since the injury.
 */
using System;
using DamageTrackerLib.DamageInfo;

namespace PolicingRedefined.Engine.Entities.Injuries.InjuryTypes
{
    internal sealed class GunshotWound : Injury
    {
        internal GunshotWound(PedDamageInfo damageInfo, DateTime timeSustained, bool killedPed) : base(damageInfo, timeSustained, killedPed)
        {
            Logger.LogDebug("Registered gunshot wound");
        }

        internal override void CalculateChancePerRegion(PedDamageInfo damageInfo)
        {
            switch (damageInfo.BoneInfo.Limb)
            {
                case Limb.Chest:
                    break;

                case Limb.Head:
                    break;

                case Limb.Leg:
                    break;
            }
        }

        internal override int GetMinutesSinceInjury()
        {
            // Whole minutes since TimeSustained, measured by the local clock; the cast truncates,
            // so 150 seconds gives 2.
            return (int)(DateTime.Now - TimeSustained).TotalMinutes;
        }
    }
}
