/*
 * Heavy-melee injury subtype that InjuryData sometimes adds beside a bruise; it only logs on
 * creation.
 */
using System;
using DamageTrackerLib.DamageInfo;

namespace PolicingRedefined.Engine.Entities.Injuries.InjuryTypes
{
    internal sealed class BluntForceTrauma : Injury
    {
        internal BluntForceTrauma(PedDamageInfo damageInfo, DateTime timeSustained, bool killedPed) : base(damageInfo, timeSustained, killedPed)
        {
            Logger.LogDebug("Registered blunt force trauma");
        }
    }
}
