using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;

internal sealed class TowVehicle : BackupTask
{
    const float TowRadius = 8f, TowDistSq = TowRadius * TowRadius;

    /// <summary>
    /// Target Vehicle
    /// </summary>
    internal readonly Vehicle TargetVehicle;


    /// <param name="vehicle"></param>
    internal TowVehicle(Vehicle vehicle)
    {
        TargetVehicle = vehicle;

        TaskType = EBackupTask.TowVehicle;
        TaskOwnership = EBackupTaskOwnership.Unit;
    }


    /// <inheritdoc/>
    private protected override void ProcessCore()
    {
        if (BackupUnit is not TowUnit towUnit || !Vehicle.Exists() || !Driver.IsAvailable() || !TargetVehicle.Exists())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        if (Vehicle.DistanceSquared(TargetVehicle) > TowDistSq)
        {
            // Drive towards target vehicle
            // value of 8 creates a weaving pattern
            // value of 783 makes the vehicle speed towards the target without slowing down. The tow truck tried to hit the suspect vehicle many times
            // value of 36178091  makes the tow truck line up better, and drive at full power. Some of the driving style flags are missing, meaning the driver will stop once the task is complete
            Task task = NativeFunctions.TaskVehicleDriveToCoordLongrange(Driver, Vehicle, TargetVehicle.Position, 10f, 36178091, TowRadius);
            task.WaitForCompletion(30000);

            if (!Vehicle.Exists() || !TargetVehicle.Exists() || !Driver.IsAvailable())
            {
                SetStatus(EBackupTaskStatus.Failed);
                return;
            }
        }

        Driver.Tasks.PerformDrivingManeuver(VehicleManeuver.Wait);
        GameFiber.Wait(2500);
        if (!Vehicle.Exists() || !TargetVehicle.Exists() || !Driver.IsAvailable())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        // Release the handbrake, necessary when the vehicle is turned 90 degrees and the wheels are locked
        NativeFunctions.SetVehicleHandbrake(TargetVehicle, false);

        // Wait until vehicle is attached to flatbed
        towUnit.AttachVehicle(TargetVehicle);
        GameFiber.Wait(1500);
        if (!Vehicle.Exists() || !TargetVehicle.Exists() || !Driver.IsAvailable())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        SetStatus(EBackupTaskStatus.Success);
    }
}
