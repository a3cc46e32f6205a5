/*
 * Runs the life cycle of one backup unit, which is a vehicle plus a list of peds. Derived
 * constructors call the base constructor to pick a division and reserve a name, spawn Vehicle and
 * Peds, and then call FinalizeConstructor. FinalizeConstructor creates the task manager, registers
 * the unit with BackupController and starts a fiber that calls Process each tick until the unit is
 * invalid, the player goes off duty or no peds are left. DismissAndCruise is the gradual exit: it
 * hides blips, optionally waits for unfinished tasks, sends the crew driving away and ends in
 * Dismiss, the immediate teardown that releases the name, vehicle and peds.
 */
namespace PolicingRedefined.Backup.Entities
{
    using BackupTasks;
    using BackupTasks.BackupUnitTasks;
    using Customization;
    using Customization.Models;
    using Engine;
    using Engine.Entities;
    using Engine.Natives;
    using Engine.UI;
    using Engine.Utility.Extensions;
    using Modules.Manager;
    using Rage;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Threading;
    using static Engine.Utility.Extensions.ThreadExtensions;

    internal abstract class BackupUnit
    {
        /// <summary>
        /// Unit-level tasks that DismissAndCruise does not wait for; any other active last task
        /// keeps the unit on scene until that task finishes.
        /// </summary>
        private static readonly HashSet<EBackupTask> SkippableUnitTask = new HashSet<EBackupTask>
        {
            EBackupTask.RespondToPosition,
            EBackupTask.RespondToTrafficStop,
        };

        /// <summary>
        /// The predefined tasks a ped can finish, so the backup can be dismissed.
        /// </summary>
        private static readonly HashSet<EBackupTask> SkippablePedTask = new HashSet<EBackupTask>
        {
            EBackupTask.AchieveTrafficStopBackupPosition,
            EBackupTask.FollowEntity,
            EBackupTask.GoToEntityOnFoot,
            EBackupTask.GoToEntityOnFootWhileAiming,
            EBackupTask.GoToPositionOnFoot,
            EBackupTask.GoToPositionOnFootWhileAiming,
            EBackupTask.StayInPlace,
        };

        /// <summary>
        /// Shared counter behind Id; the first unit gets 1 and each later unit takes the next
        /// value.
        /// </summary>
        private static int _idIndex = 1;

        private GameFiber _process;

        private protected Location SpawnLocation;

        internal readonly int Id;

        /// <summary>
        /// Read when the unit leaves: true switches the siren to OnlyLights and gives the driver
        /// the Code 3 driving style, while false turns the siren off.
        /// </summary>
        internal bool LeaveWithSiren;

        private protected BackupVehicleDivision Division { get; private set; }

        internal string Name { get; private protected set; }

        internal bool IsValid { get; private set; }

        /// <summary>
        /// Set once DismissAndCruise begins so that a second call returns early; IsValid stays true
        /// until the final Dismiss runs.
        /// </summary>
        internal bool AboutToBeInvalidated { get; private set; }

        internal List<BackupPed> Peds { get; private protected set; }

        internal BackupVehicle Vehicle { get; private protected set; }

        internal BackupTaskManager TaskManager { get; private set; }

        internal Blip Blip => Vehicle?.Blip;

        internal Color OriginalBlipColor => Vehicle.LastSetBlipColor;

        /// <summary>
        /// Every constructor path passes through here, so each unit starts valid and gets its own
        /// Id.
        /// </summary>
        private protected BackupUnit()
        {
            IsValid = true;
            Id = _idIndex++;
        }

        private protected BackupUnit(Vector3 position, string backupType)
            : this()
        {
            // Chooses the division from the backup type and position; unitType may come back null,
            // and the name is then built from backupType.
            Division = BackupDefinitions.GetLocalBackupVariation(
                backupType,
                position,
                out string unitType);

            Name = BackupUnitNames.GetCustomName(
                Division,
                unitType ?? backupType,
                Id);
        }

        private protected virtual EUnitProcess Process()
        {
            // When the controller's tick flag is off, Skip leaves the peds untouched and
            // ExecuteProcess simply yields again.
            if (!BackupController.UpdateTick)
            {
                return EUnitProcess.Skip;
            }

            // We iterate like this because we can't just use a foreach loop.
            // Since we also need the current ped in case we need to delete it.
            for (int i = Peds.Count - 1; i >= 0; i--)
            {
                BackupPed ped = Peds[i];

                // Unavailable peds are dismissed with persistence released and dropped from the
                // list; walking from the end means RemoveAt only shifts entries already visited,
                // so no ped is skipped.
                if (!ped.IsAvailableSimple())
                {
                    ped.Dismiss(true);
                    Peds.RemoveAt(i);
                    continue;
                }

                // Peds that remain are set persistent again on each tick so the game does not
                // despawn them while the unit is active.
                if (!ped.Entity.IsPersistent)
                {
                    ped.Entity.SetPersistent(true);
                }

                ped.Process();
            }

            // An empty list returns Abort, which makes ExecuteProcess call Dismiss and stop.
            return Peds.Count > 0
                ? EUnitProcess.Continue
                : EUnitProcess.Abort;
        }

        /// <summary>
        /// Immediately dismisses the unit and removes all participants.
        /// </summary>
        /// <param name="setPedsAsNonPersistent">Whether to mark the peds as non-persistent.</param>
        internal virtual void Dismiss(bool setPedsAsNonPersistent = true)
        {
            // The IsValid guard turns repeated calls into no-ops; it is cleared before teardown,
            // so anything that checks IsValid during teardown already sees the unit as gone.
            if (!IsValid)
            {
                return;
            }

            Logger.LogDebug($"{nameof(BackupUnit)}: Dismissed {this}.");
            IsValid = false;
            BackupController.RemoveUnit(this);
            BackupUnitNames.ReleaseCustomName(Name);

            if (Vehicle.Exists())
            {
                Vehicle.Dismiss();
            }

            foreach (BackupPed ped in Peds)
            {
                ped.Dismiss(setPedsAsNonPersistent);
            }

            _process.AbortSafe();
        }

        /// <summary>
        /// Hook that DismissAndCruise runs after the task queues are cleared and before the cruise
        /// task starts; overrides call the base for the log line.
        /// </summary>
        internal virtual void PreCruiseAndDismiss()
        {
            Logger.LogDebug($"{this}: Preparing cruise and dismiss.");
        }

        internal virtual void DismissAndCruise(bool openManagerMenu = false, bool force = false)
        {
            if (!IsValid || AboutToBeInvalidated)
            {
                return;
            }

            // Set before the fiber starts, so a call made while this fiber is still waiting is
            // ignored.
            AboutToBeInvalidated = true;
            GameFiber.StartNew(
                delegate
                {
                    DeleteAllBlips();
                    // The unit is removed from the controller right away, so it stops counting as
                    // active while it still waits and drives off; Dismiss calls RemoveUnit again
                    // at the end.
                    BackupController.RemoveUnit(this);

                    if (openManagerMenu)
                    {
                        BackupManagerMenu.Instance.Open();
                    }

                    // With force false, the fiber polls until neither the unit's last task nor any
                    // ped's last task is both active and outside its skippable set; force true
                    // skips the wait.
                    if (!force)
                    {
                        Logger.LogDebug($"{nameof(DismissAndCruise)}[{this}]: Checking for active tasks and waiting for completion.");
                        GameFiber.WaitWhile(
                            delegate
                            {
                                if (TaskManager.IsLastTaskActive &&
                                !SkippableUnitTask.Contains(TaskManager.LastTask))
                                {
                                    return true;
                                }


                                for (int i = Peds.Count - 1; i >= 0; i--)
                                {
                                    BackupPed ped = Peds[i];

                                    if (ped.TaskManager.IsLastTaskActive &&
                                    !SkippablePedTask.Contains(ped.TaskManager.LastTask))
                                    {
                                        return true;
                                    }
                                }

                                return false;
                            });
                    }

                    TaskManager.Clear(clearGtaTasks: false); //GTA tasks are not cleared since we keep the driver tasks later (this also removes the driver from the task)
                    Peds.ForEach(p => p.TaskManager.Clear(clearGtaTasks: false));

                    PreCruiseAndDismiss();
                    TaskManager.StartTask(
                        new CruiseWithVehicle(
                            speed: 20.0f,
                            flags: (VehicleDrivingFlags)262327),
                        true);

                    if (Vehicle.Exists())
                    {
                        // KeepTasks is applied to every occupant before dismissal so they hold on
                        // to their current tasks.
                        Vehicle.Entity.Occupants.KeepTasks();
                        Vehicle.Entity.SetSiren(LeaveWithSiren ? ESirenState.OnlyLights : ESirenState.Off);

                        foreach (VehicleDoor door in Vehicle.Entity.GetDoors())
                        {
                            door.Close(false);
                        }

                        // When LeaveWithSiren is set, the Code 3 driving style is applied to the
                        // driver's drive task after the driver is dismissed.
                        if (Vehicle.Driver.IsAvailable())
                        {
                            Vehicle.Driver.Dismiss();

                            if (LeaveWithSiren)
                            {
                                NativeFunctions.SetDriveTaskDrivingStyle(Vehicle.Driver, BackupTasks.RespondToData.Code3DrivingFlags);
                            }
                        }
                    }

                    // Final teardown, using the default that marks the peds non-persistent.
                    Dismiss();
                });
        }

        /// <summary>
        /// Deletes the vehicle blip and every ped blip that exists; DismissAndCruise calls it first
        /// so the unit disappears from the map while it is still leaving.
        /// </summary>
        protected virtual void DeleteAllBlips()
        {
            if (Vehicle.Blip.Exists())
            {
                Vehicle.Blip.Delete();
            }

            foreach (BackupPed ped in Peds.Where(ped => ped.Blip.Exists()))
            {
                ped.Blip.Delete();
            }
        }

        public override string ToString()
        {
            return $"{Name} (Id: {Id})";
        }

        /// <summary>
        /// Must run last in a derived constructor, because it needs Name from the base constructor
        /// and the spawned Peds that Process reads on the new fiber.
        /// </summary>
        private protected void FinalizeConstructor()
        {
            TaskManager = new BackupTaskManager(this);
            BackupController.AddUnit(this);
            _process = GameFiber.StartNew(ExecuteProcess, $"[Process] {this}");
        }

        private void ExecuteProcess()
        {
            try
            {
                // Each pass yields first, so Process runs at most once per game tick.
                while (EntryPoint.IsOnDuty && IsValid)
                {
                    GameFiber.Yield();

                    if (Process() == EUnitProcess.Abort)
                    {
                        Dismiss();
                        return;
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception e)
            {
                // A thread abort ends the fiber silently; any other exception is logged and shown
                // as an error notification, and the fiber ends there.
                Logger.LogException(e, $"{nameof(BackupUnit)}.cs: {nameof(ExecuteProcess)} ({this})");
                BasicUI.DisplayErrorNotification();
            }
        }
    }
}
