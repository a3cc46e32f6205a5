using System;
using DamageTrackerLib.DamageInfo;

namespace PolicingRedefined.Engine.Entities.Injuries.InjuryTypes
{
    /// <summary>
    /// Created for Knife damage. All of its state lives in Injury.
    /// </summary>
    internal sealed class PunctureWound : Injury
    {
        internal PunctureWound(PedDamageInfo damageInfo, DateTime timeSustained, bool killedPed) : base(damageInfo, timeSustained, killedPed)
        {
            Logger.LogDebug("Registered puncture wound");
        }
    }
}
