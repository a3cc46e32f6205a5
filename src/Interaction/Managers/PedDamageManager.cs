/*
 * Starts damage tracking and reacts to each reported ped damage. Each report triggers a surrender
 * attempt for the victim, and a dead human victim is made to block paths. Initialize starts the
 * service and subscribes the handler. Reset stops it and unsubscribes, so an Initialize/Reset pair
 * leaves no handler behind and a second Initialize does not subscribe twice.
 */
using DamageTrackerLib;
using DamageTrackerLib.DamageInfo;

using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Interaction.Modules.Resistance;

using Rage;

namespace PolicingRedefined.Interaction.Managers
{
    internal static class PedDamageManager
    {
        internal static void Initialize()
        {
            Logger.LogDebug("Initialized: PedDamageManager.");
            DamageTrackerService.Start();
            DamageTrackerService.OnPedTookDamage += DamageTrackerService_OnPedTookDamage;
        }

        internal static void Reset()
        {
            DamageTrackerService.Stop();
            DamageTrackerService.OnPedTookDamage -= DamageTrackerService_OnPedTookDamage;
            Logger.LogDebug("PedDamageManager: Reset.");
        }

        private static void DamageTrackerService_OnPedTookDamage(Ped victimPed, Ped attackerPed, PedDamageInfo damageInfo)
        {
            // The surrender attempt runs on its own fiber, so the handler returns at once and the
            // dead-ped step does not wait for it.
            GameFiber.StartNew(() =>
            {
                ResistanceController.TrySurrendering(victimPed, attackerPed, damageInfo);
            }, "OnPedTookDamage.TrySurrendering");

            // Exists is checked first, since the victim may already be gone by the time the event
            // arrives.
            if (victimPed.Exists() && victimPed.IsHuman && victimPed.IsDead)
            {
                NativeFunctions.SetPedBlocksPathsWhenDead(victimPed, true);
            }
        }
    }
}
