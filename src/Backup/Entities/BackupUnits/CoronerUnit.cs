/*
 * Runs a coroner backup unit. Once told to scan, it repeatedly finds the nearest dead ped within
 * 75 units of its first ped, examines it and loads a body bag into the vehicle. It leaves when no
 * body remains or when tasks keep failing. Each Process tick that finds the unit idle calls
 * CollectDeadPeds, which either ends the job or starts a fiber that runs the examine and body-bag
 * tasks in order; the next body is only sought after that fiber has ended. Reports queued through
 * ScheduleAutopsy are held until Dismiss, which passes them to the dispatch controller once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonDataFramework.Modules.PedDatabase;
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Backup.Entities.BackupPeds;
using PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;
using PolicingRedefined.Backup.Modules.Dispatch;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using Rage;
using Timer = PolicingRedefined.Engine.Entities.Timer;

namespace PolicingRedefined.Backup.Entities.BackupUnits
{
    internal sealed class CoronerUnit : BackupUnit
    {
        /// <summary>
        /// Squared search radius, compared against squared distances: 5625 = 75 * 75, so bodies up
        /// to 75 units from the first ped are considered.
        /// </summary>
        private const float BodyDistanceSquared = 5625f;
        /// <summary>
        /// CollectDeadPeds stops only when _failedTasks exceeds this value, so with 3 the unit
        /// gives up on the fourth failure counted since the last successful examination.
        /// </summary>
        private const float MaxFailedTasks = 3;

        /// <summary>
        /// Set by ScanForDeadPeds and cleared when scanning stops or the unit starts leaving;
        /// Process does no coroner work while it is false.
        /// </summary>
        private bool _scanForDeadPeds;
        private int _failedTasks;
        private GameFiber _taskSequenceFiber;
        /// <summary>
        /// True only while a task sequence fiber exists and is still running; Process checks it so
        /// a second sequence is never started over a running one.
        /// </summary>
        private bool IsTaskSequenceActive => _taskSequenceFiber is { IsAlive: true };

        internal CoronerUnit() : this(Helper.MainPlayer.Position)
        {
        }

        /// <summary>
        /// Reports queued by either ScheduleAutopsy overload; handed to DispatchController in
        /// Dismiss, after which the field is set to null.
        /// </summary>
        private List<CoronerAutopsyReport> _autopsyReports = new(0);

        /// <summary>
        /// Snapshot of a dead ped's name, birthday and cause of death, read from the ped database
        /// when the autopsy is scheduled rather than when it is dispatched.
        /// </summary>
        internal sealed class CoronerAutopsyReport
        {
            internal readonly string PedName, DOB, CauseOfDeath;

            internal CoronerAutopsyReport(Ped deadPed, string causeOfDeath)
            {
                PedData deadPedData = PedDataController.GetPedData(deadPed);
                PedName = deadPedData.FullName;
                // ToShortDateString formats with the current culture, so the stored text follows
                // the process's locale settings.
                DOB = deadPedData.Birthday.ToShortDateString();
                CauseOfDeath = causeOfDeath;
            }
        }

        /// <summary>
        /// Spawns the vehicle and peds first, so Vehicle and Peds are assigned before
        /// FinalizeConstructor runs.
        /// </summary>
        internal CoronerUnit(Vector3 position) : base(position, "Coroner")
        {
            SpawnUnit(position);
            FinalizeConstructor();
        }

        // EntitySetup
        internal void ScanForDeadPeds() => _scanForDeadPeds = true;

        /// <summary>
        /// Clears the scan flag and aborts any running examine/bag fiber; the abort ends up in the
        /// fiber's ThreadAbortException handler, which swallows it.
        /// </summary>
        private void StopScanningForDeadPeds()
        {
            _scanForDeadPeds = false;
            _taskSequenceFiber.AbortSafe();
        }

        /// <summary>
        /// Converts the weapon hash to its display name through WeaponHelper and stores that name
        /// as the cause of death.
        /// </summary>
        internal void ScheduleAutopsy(Ped deadPed, uint weapon)
        {
            string weaponName = WeaponHelper.GetWeaponName(weapon);
            _autopsyReports.Add(new CoronerAutopsyReport(deadPed, weaponName));
        }

        /// <summary>
        /// Used e.g. for pedestrian scene investigations where no weapon is used.
        /// </summary>
        internal void ScheduleAutopsy(Ped deadPed, string customCauseOfDeath)
        {
            _autopsyReports.Add(new CoronerAutopsyReport(deadPed, customCauseOfDeath));
        }

        // Process
        private protected override EUnitProcess Process()
        {
            EUnitProcess baseProcess = base.Process();
            if (baseProcess != EUnitProcess.Continue) return baseProcess;

            // Only acts when scanning is on and neither a unit task nor the examine/bag fiber is
            // running, so each body is handled to the end before the next search.
            if (!_scanForDeadPeds || TaskManager.IsLastTaskActive || IsTaskSequenceActive) return baseProcess;

            // A coroner unit left with fewer than two peds is aborted outright instead of
            // searching.
            if (Peds.Count < 2)
            {
                return EUnitProcess.Abort;
            }

            CollectDeadPeds();

            return baseProcess;
        }

        private void CollectDeadPeds()
        {
            try
            {
                Logger.LogDebug($"{this}: Attempting to collect dead peds.");
                Ped deadPed;
                // Example: after four failures with no successful examination in between,
                // _failedTasks is 4, which exceeds 3, so the unit closes its doors and leaves even
                // if bodies remain.
                if (_failedTasks > MaxFailedTasks ||
                    !EntityChoosingHelper.GetNearestDeadPedForCoroner(Peds[0], out deadPed,
                        BodyDistanceSquared))
                {
                    Logger.LogDebug($"{this}: Aborting because no dead peds were found or too many tasks have failed (Count: {_failedTasks}).");
                    if (Vehicle.Exists()) Vehicle.Entity.ToggleBackDoors(false);
                    // Scanning is switched off before DismissAndCruise, so later Process ticks
                    // return early instead of starting another collection.
                    StopScanningForDeadPeds();
                    DismissAndCruise(false);
                    return;
                }

                // Starting the fiber returns at once; the outcome reaches later ticks only through
                // _failedTasks and the fiber's liveness.
                ExamineAndCollectDeadPed(deadPed);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                // Any other exception is logged and the player sees a generic error notification,
                // while Process still returns the base result.
                Logger.LogException(e, "CoronerUnit.CollectDeadPeds");
                Engine.UI.BasicUI.DisplayErrorNotification();
            }
        }

        private void ExamineAndCollectDeadPed(Ped deadPed)
        {
            // Abort the fiber if it's still alive (e.g. if one of the two tasks failed).
            _taskSequenceFiber.AbortSafe();

            // The fiber opens the rear doors, then runs the examine task and the body-bag task
            // with the wait flag set, checking each result right after. A failure of either task
            // increments _failedTasks and ends the fiber, leaving the retry to a later Process
            // tick.
            _taskSequenceFiber = GameFiber.StartNew(() =>
            {
                try
                {
                    // Open both rear doors
                    Vehicle.Entity.ToggleBackDoors(true);

                    ExamineDeadPed examineDeadPed = new(deadPed);
                    TaskManager.StartTask(examineDeadPed, true);
                    if (TaskManager.HasLastTaskFailed)
                    {
                        _failedTasks++;
                        return;
                    }

                    // A successful examination resets the failure count, so only failures since
                    // the last examined body count toward MaxFailedTasks.
                    _failedTasks = 0;
                    // The body-bag prop is built from the first ped and the bag produced by the
                    // examine task, then handed to the loading task.
                    PutBodyBagIntoVehicle bodyBagPutter = new(Prop.BodyBag(Peds[0], examineDeadPed.BodyBag));
                    TaskManager.StartTask(bodyBagPutter, true);
                    if (TaskManager.HasLastTaskFailed)
                    {
                        _failedTasks++;
                        return;
                    }
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "CoronerUnit.ExamineAndCollectDeadPed");
                    Engine.UI.BasicUI.DisplayErrorNotification();
                }
            });
        }

        /// <summary>
        /// Besides the base handling, turns scanning off and closes the rear doors when a vehicle
        /// exists.
        /// </summary>
        internal override void PreCruiseAndDismiss()
        {
            base.PreCruiseAndDismiss();
            _scanForDeadPeds = false;
            if (Vehicle.Exists()) Vehicle.Entity.ToggleBackDoors(false);
        }

        internal override void Dismiss(bool setPedsAsNonPersistent = true)
        {
            StopScanningForDeadPeds(); // Will be done when cruising but not when dismissed via Escape key.
            base.Dismiss(setPedsAsNonPersistent);
            if (Vehicle.Exists()) Vehicle.Entity.ToggleBackDoors(false);

            // With no scheduled reports nothing is dispatched; otherwise the list is handed over
            // once and the field is set to null.
            if (_autopsyReports.Count == 0) return;
            DispatchController.CreateAutopsyReportSchedule(_autopsyReports);
            _autopsyReports = null;
        }

        /// <summary>
        /// Spawns one unit variation near the position, wraps the vehicle as a coroner vehicle and
        /// each spawned ped as a CoronerPed of this unit.
        /// </summary>
        private void SpawnUnit(Vector3 aroundPosition)
        {
            Division.SpawnUnitVariation(aroundPosition, out SpawnLocation, out Vehicle vehicle, out List<Ped> peds,
                true, false, 1);

            Vehicle = BackupVehicle.Coroner(vehicle);
            Peds = new List<BackupPed>(peds.Count);

            foreach (Ped ped in peds)
            {
                Peds.Add(new CoronerPed(ped, this, Division));
            }
        }
    }
}
