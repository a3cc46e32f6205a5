/*
 * Runs a fire department backup unit whose peds fight fires. Process raises ScanThisTick on ticks
 * where scanning is enabled and the scan interval has elapsed. GetClosestFire turns the nearest
 * game fire within 150 units into a FireSource. Sources are cached by position, so firefighters
 * sent to the same fire position share one FireSource. RemovePedFromFire detaches a firefighter
 * and drops the source from the cache once no firefighter is left.
 */
using System.Collections.Generic;
using System.Linq;
using PolicingRedefined.API;
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Backup.Entities.BackupPeds;
using PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;
using PolicingRedefined.Backup.Modules.Dispatch;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Settings;
using Rage;
using Timer = PolicingRedefined.Engine.Entities.Timer;


namespace PolicingRedefined.Backup.Entities.BackupUnits
{
    internal sealed class FireUnit : BackupUnit
    {
        private const float MaxFireDistSq = 22500; // Fires with a bigger distance than 150m are probably too far away to be worth assigning to someone.
        private const int ScanInterval = 200;

        /// <summary>
        /// Switched on from outside this class; Dismiss turns it off.
        /// </summary>
        internal bool IsFireScanningEnabled;
        /// <summary>
        /// Recomputed on each Process tick that passes the base checks; true only on ticks when a
        /// scan is due.
        /// </summary>
        internal bool ScanThisTick { get; private set; }

        /// <summary>
        /// Keyed by the exact position returned by the native, so a cached source is reused only
        /// when the same Vector3 comes back.
        /// </summary>
        private readonly Dictionary<Vector3, FireSource>
            _fires = new();

        private readonly Timer
            _fireScanTimer = new();

        internal FireUnit(string fdType) : this(Helper.MainPlayer.Position, fdType)
        {
        }

        internal FireUnit(Vector3 position, string fdType) : base(position, fdType)
        {
            SpawnUnit(position);
            FinalizeConstructor();
        }

        // Process
        private protected override EUnitProcess Process()
        {
            EUnitProcess baseProcess = base.Process();
            if (baseProcess != EUnitProcess.Continue) return baseProcess;

            // Check for fires once every ScanInterval (if IsFireScanningEnabled = true).
            ScanThisTick = IsFireScanningEnabled && _fireScanTimer.Ago(ScanInterval);
            return baseProcess;
        }

        internal FireSource GetClosestFire(Vector3 position)
        {
            // Example: a fire found 160 units away gives a squared distance of 25600, above 22500,
            // so null is returned just as when no fire exists.
            if (!NativeFunctions.GetClosestFirePos(position, out Vector3 firePosition) ||
                firePosition.DistanceSquared(position) > MaxFireDistSq) return null;

            if (_fires.TryGetValue(firePosition, out FireSource existingFire)) return existingFire;

            FireSource fire = new(firePosition);
            _fires.Add(firePosition, fire);

            return fire;
        }

        internal void RemovePedFromFire(FireSource fire, FirePed firePed)
        {
            fire.RemoveFireFighter(firePed);
            // RemoveFireFighter deletes the source when its last firefighter leaves; that invalid
            // source is then removed from the cache.
            if (!fire.IsValid) _fires.Remove(fire.Position);
        }

        internal override void PreCruiseAndDismiss()
        {
            base.PreCruiseAndDismiss();

            // After the base handling, sets every FirePed's status to Dismiss; other ped types are
            // skipped.
            for (int count = Peds.Count - 1; count >= 0; count--)
            {
                if (Peds[count] is FirePed firePed)
                {
                    firePed.Status = EFirePedStatus.Dismiss;
                }
            }
        }

        internal override void Dismiss(bool setPedsAsNonPersistent = true)
        {
            // Returns early on an already invalid unit, so the base dismissal and the scan reset
            // run once.
            if (!IsValid) return;
            base.Dismiss(setPedsAsNonPersistent);
            IsFireScanningEnabled = false;
        }

        private void SpawnUnit(Vector3 aroundPosition)
        {
            // Spawns one unit variation near the position, wraps the vehicle as a fire truck and
            // each spawned ped as a FirePed of this unit.
            Division.SpawnUnitVariation(aroundPosition, out SpawnLocation, out Vehicle vehicle, out List<Ped> peds,
                true, false, -1);

            Vehicle = BackupVehicle.FireTruck(vehicle);
            Peds = new List<BackupPed>(peds.Count);

            foreach (Ped ped in peds)
            {
                Peds.Add(new FirePed(ped, this, Division));
            }
        }
    }
}
