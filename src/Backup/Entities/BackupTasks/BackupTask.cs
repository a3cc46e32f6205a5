using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks;

/// <summary>
/// Runs its work on its own GameFiber. TaskOwnership decides whether the ped path or the unit path
/// runs.
/// </summary>
internal abstract class BackupTask : EntityTask
{
    private protected BackupPed? BackupPed;
    private protected BackupUnit? BackupUnit;
    internal EBackupTaskOwnership TaskOwnership;
    internal EBackupTaskStatus Status;

    private protected BackupTaskManager? TaskManager { get;
        private set; }
    internal EBackupTask TaskType { get;
        private protected set; }

    // Helper Properties
    private protected Ped? Ped => BackupPed?.Entity;
    /// <summary>
    /// The unit's vehicle is preferred. Otherwise the ped's current unit vehicle is used.
    /// </summary>
    private protected Vehicle? Vehicle => BackupUnit?.Vehicle.Entity ?? BackupPed?.CurrentUnit.Vehicle.Entity;
    /// <summary>
    /// Returns null when the vehicle's driver is not one of this unit's Peds.
    /// </summary>
    private protected Ped? Driver => Vehicle != null && Vehicle.Exists()
                            && Vehicle.Driver != null && Vehicle.Driver.Exists()
                            && !Peds.All(p => p.Entity != Vehicle.Driver)
        ? Vehicle.Driver
        : null;
    private protected List<BackupPed>? Peds => BackupUnit?.Peds;

    /// <summary>
    /// Status becomes Executing only once the fiber runs, so right after Start it still holds its
    /// previous value.
    /// </summary>
    internal override void Start()
    {
        TaskFiber = GameFiber.StartNew(delegate
        {
            // SetStatus dereferences TaskManager, so SetOwnership must run before Start.
            SetStatus(EBackupTaskStatus.Executing);
            // Any ownership other than Unit, including Unknown, takes the ped path.
            if (TaskOwnership == EBackupTaskOwnership.Unit)
            {
                ProcessUnitTask();
            }
            else
            {
                ProcessPedTask();
            }
        }, TaskType.ToString());
    }

    // Call exactly one of these methods before calling Start().
    internal void SetOwnership(BackupUnit unit)
    {
        BackupUnit = unit;
        TaskManager = BackupUnit.TaskManager;
    }
    internal void SetOwnership(BackupPed ped)
    {
        BackupPed = ped;
        TaskManager = BackupPed.TaskManager;
    }

    // Helper methods
    private protected void SetStatus(EBackupTaskStatus status)
    {
        Status = status;
        // Mirrors every change into the manager so it can read the latest status.
        TaskManager!.LastTaskStatus = Status;
        Logger.LogDebug($"{(TaskOwnership == EBackupTaskOwnership.Unit ? (object?)BackupUnit : BackupPed)}: Updated Task '{TaskType}' -> {Status}.");
    }
    private protected virtual void OnException()
    {
        // Implementing tasks can add more logic.
    }

    private void ProcessPedTask()
    {
        if (!Ped.IsAvailableSimple())
        {
            // Assigned directly, not through SetStatus. Nothing is logged, and LastTaskStatus
            // keeps Executing.
            Status = EBackupTaskStatus.Failed;
            return;
        }
        // Leftover tasks are cleared so ProcessCore starts from an idle ped.
        Ped.Tasks.Clear();
        // An aborted fiber raises ThreadAbortException. It is swallowed so a cancel is not
        // reported as an error.
        try
        {
            ProcessCore();
        }
        catch (ThreadAbortException)
        {
            // Ignored
        }
        catch (Exception ex) // Arbitrary exception.
        {
            Logger.LogException(ex, $"Ped Backup Task: {TaskType}");
            BasicUI.DisplayErrorNotification();
            OnException();
        }
    }
    /// <summary>
    /// Unlike the ped path, this path makes no availability check and clears no tasks.
    /// </summary>
    private void ProcessUnitTask()
    {
        try
        {
            ProcessCore();
        }
        catch (ThreadAbortException)
        {
            // Ignored
        }
        catch (Exception ex) // Arbitrary exception.
        {
            Logger.LogException(ex, $"Unit Backup Task: {TaskType}");
            BasicUI.DisplayErrorNotification();
            OnException();
        }
    }
    // Ok to call this method in an exception context; Already checks for validity.
    private protected static void BaseGoToEntityOnFoot(Ped ped, Entity entity, int timeout, float offset, float speed = 1f)
    {
        NativeFunctions.TaskGoToEntity(ped, entity, timeout, offset, speed, 2f, 0);
        var offsetSq = offset * offset;
        if (timeout != -1)
        {
            GameFiber.WaitWhile(
                () => ped.Exists() &&
                    entity.Exists() &&
                    ped.DistanceSquared(entity) >= offsetSq,
                    timeout
            );
        }
        else
        {
            GameFiber.WaitWhile(
                () => ped.Exists() &&
                    entity.Exists() &&
                    ped.DistanceSquared(entity) >= offsetSq
            );
        }
    }
    // WaitForCompletion should not be called here; The caller should assume responsibility for cancelling the current task.
    protected void ReturnPedsToVehicleAndWait(Vehicle? vehicleToEnter = null, bool skipDriverSeat = false, float enterSpeed = 1f)
    {
        var vehicle = vehicleToEnter != null && vehicleToEnter.Exists()
                ? vehicleToEnter
                : Vehicle;
        if (!vehicle.Exists())
        {
            Logger.LogWarn("ReturnPedsToVehicleAndWait: Vehicle does not existing, aborting.");
            return;
        }
        // K9 peds are skipped but still use up an index, so the seat numbering stays tied to list
        // position.
        for (var i = Peds!.Count - 1; i >= 0; i--)
        {
            var backupPed = Peds[i];

            if (backupPed is BackupPeds.Police.K9Peds.K9Base)
            {
                Logger.LogWarn("ReturnPedsToVehicleAndWait: Skipping K9 ped.");
                continue;
            }

            // With 3 peds and skipDriverSeat false, the seats are 1, 0 and -1. With skipDriverSeat
            // true, they are 2, 1 and 0.
            var assignedSeat = skipDriverSeat
                ? i
                : i - 1;
            GameFiber.StartNew(delegate
            {
                // Ped may have already been invalidated by something else, including non-managers. Ignore.
                if (!backupPed.Entity.IsAvailable())
                {
                    return;
                }
                // Force partner into car, even in combat.
                if (backupPed is PolicePed { IsPartner: true } partner)
                {
                    // This runs before the walk and before the seat check, so a partner is pulled
                    // out of combat first.
                    partner.ForcePartnerIntoVehicleDuringPursuit(true);
                }
                if (!backupPed.Entity.IsAvailable()
                    || backupPed.Entity.CurrentVehicle == vehicle)
                {
                    return;
                }
                // 100 is 10 m squared. Peds farther away walk up first, for at most 15 s, until
                // they are within 8 m.
                if (backupPed.Entity.DistanceSquared(vehicle) > 100f)
                {
                    BaseGoToEntityOnFoot(backupPed.Entity, vehicle, 15000, 8f, 1f);
                    if (!backupPed.Entity.IsAvailable() || !vehicle.Exists())
                    {
                        return;
                    }
                }
                var abort = false;
                GameFiber.ExecuteWhile(
                    delegate
                    {
                        // Returning here keeps the loop polling while an entry is in progress,
                        // without issuing a second entry task.
                        if (backupPed.Entity.IsGettingIntoVehicle)
                        {
                            return;
                        }
                        // Sanity check, supports CommonDataFramework (https://www.lcpdfr.com/downloads/gta5mods/essentials/23910/)
                        if (!NativeFunctions.IsVehicleSeatFree(vehicle, assignedSeat, true))
                        {
                            Logger.LogDebug($"ReturnPedsToVehicleAndWait: Backup ped was unable to enter seat '{assignedSeat}'. Waiting for warp.");
                            abort = true;
                        }
                        else
                        {
                            backupPed.Entity.TaskEnterVehicleSafe(vehicle, 15000, assignedSeat, enterSpeed).WaitForCompletion();
                        }
                    },
                    () => vehicle.Exists()
                          && backupPed.Entity.IsAvailable()
                          && !backupPed.Entity.IsInAnyVehicle(false)
                          && !abort
                );
            }, $"ReturnPedsToVehicleAndWait: {BackupUnit}");
        }
        // Wait for entering, or timeout. Timeout amount is scaled for ped count, as entering ped-by-ped would take longer.
        GameFiber.WaitUntil(
            () => Peds.TrueForAll(p => !vehicle.Exists() || !p.IsAvailable() || p.Entity.IsInAnyVehicle(false))
            , 15000 * Peds.Count
        );

        // If peds couldn't normally enter, warp them in there or they'll stand outside the car and just scream.
        if (!vehicle.Exists()
            || vehicle.FreeSeatsCount == 0
            || Peds.TrueForAll(p => !vehicle.Exists() || !p.IsAvailable() || p.Entity.IsInAnyVehicle(false))
           )
        {
            return;
        }
        // Warping uses any free seat, not the seat assigned above.
        for (var i = Peds.Count - 1; i >= 0; i--)
        {
            var backupPed = Peds[i];
            if (!backupPed.IsAvailable() || backupPed.CurrentVehicle == vehicle)
            {
                continue;
            }
            var freeSeat = vehicle.GetFreeSeatIndex();
            if (freeSeat == null)
            {
                Logger.LogWarn($"ReturnPedsToVehicleAndWait: {backupPed} was unable to enter seat.");
                BasicUI.DisplayNotification("~y~Backup~s~", "A backup ped was unable to enter the vehicle of it's unit.", true);
                // Returning here leaves every remaining ped in the list unwarped.
                return; // Our vehicle might be busted. Abort.
            }

            // This is an *edge case*, but should be handled.
            // *Usually* backup peds aren't in an end-state before timeout. Maybe partner-ped, if everything else fails? Ignored for now.
            if (backupPed is PolicePed { IsPartner: true } partner && !partner.ForcePartnerIntoVehicleDuringPursuit(true))
            {
                return;
            }

            backupPed.Entity.WarpIntoVehicle(vehicle, freeSeat.Value);
            Logger.LogDebug($"ReturnPedsToVehicleAndWait: {backupPed} was warped into seat '{freeSeat.Value}'.");
        }
    }
}
