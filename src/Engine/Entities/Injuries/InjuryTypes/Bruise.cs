/*
 * Injury subtype InjuryData creates for every melee or heavy-melee hit; it only logs on creation.
 */
using System;
using DamageTrackerLib.DamageInfo;

namespace PolicingRedefined.Engine.Entities.Injuries.InjuryTypes
{
    internal sealed class Bruise : Injury
    {
        internal Bruise(PedDamageInfo damageInfo, DateTime timeSustained, bool killedPed) : base(damageInfo, timeSustained, killedPed)
        {
            Logger.LogDebug("Registered bruise");
        }
    }
}
