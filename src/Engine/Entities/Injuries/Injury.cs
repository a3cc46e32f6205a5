/*
 * Base record for one injury a ped received: the damage details, when it happened, whether it
 * killed the ped, and survival-chance fields for subtypes. The virtual hooks do nothing, or report
 * zero minutes, unless a subtype overrides them.
 */
using System;
using DamageTrackerLib.DamageInfo;

namespace PolicingRedefined.Engine.Entities.Injuries
{
    internal abstract class Injury
    {
        internal DateTime TimeSustained;
        internal PedDamageInfo DamageInfo;
        internal bool KilledPed;

        internal float ChanceOfNotSurviving,
            ChanceOfNotSurvivingPerMinute;

        internal bool SurvivableInjury = true;

        internal Injury(PedDamageInfo damageInfo, DateTime timeSustained, bool killedPed)
        {
            DamageInfo = damageInfo;
            TimeSustained = timeSustained;
            KilledPed = killedPed;
        }

        internal virtual void CalculateChancePerRegion(PedDamageInfo damageInfo)
        {
        }

        internal virtual int GetMinutesSinceInjury()
        {
            return 0;
        }
    }
}
