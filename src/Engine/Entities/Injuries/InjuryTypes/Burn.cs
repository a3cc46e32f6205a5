/*
 * Injury subtype for burn damage; it adds nothing to the base class and logs nothing.
 */
using System;
using DamageTrackerLib.DamageInfo;

namespace PolicingRedefined.Engine.Entities.Injuries.InjuryTypes
{
    internal sealed class Burn : Injury
    {
        internal Burn(PedDamageInfo damageInfo, DateTime timeSustained, bool killedPed) : base(damageInfo, timeSustained, killedPed)
        {
        }
    }
}
