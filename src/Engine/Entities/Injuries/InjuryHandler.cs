/*
 * Keeps a shared table from each ped to its InjuryData. The first injury reported for a ped
 * creates the entry, and each later one is appended to that ped's existing record.
 */
using System;
using System.Collections.Generic;
using Rage;
using DamageTrackerLib.DamageInfo;

namespace PolicingRedefined.Engine.Entities.Injuries
{
    internal class InjuryHandler
    {
        internal static Dictionary<Ped, InjuryData> PedInjuries = new Dictionary<Ped, InjuryData>();

        internal static void RegisterPedInjury(Ped ped, PedDamageInfo damageInfo, DateTime timeSustained,
            bool killedPed)
        {
            if (PedInjuries.ContainsKey(ped) && PedInjuries.TryGetValue(ped, out var injuryData))
            {
                injuryData.AddInjury(damageInfo, timeSustained, killedPed);
            }
            else
            {
                PedInjuries.Add(ped, new InjuryData(damageInfo, timeSustained, killedPed));
            }
        }
    }
}
