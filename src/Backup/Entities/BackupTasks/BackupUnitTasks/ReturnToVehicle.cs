using PolicingRedefined.Engine.Utility.Extensions;
using Rage;
using System.Linq;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;

internal sealed class ReturnToVehicle : BackupTask
{
    /// <summary>
    /// Vehicle for peds to enter
    /// </summary>
    internal readonly Vehicle? VehicleToEnter;

    /// <summary>
    /// Should peds be prevened from entering driver side of the vehicle?
    /// </summary>
    internal readonly bool SkipDriverSeat;

    /// <summary>
    /// Should peds in vehicle be marked as interrupted upon task start and completion?
    /// </summary>
    internal readonly bool InterruptStatus;

    /// <summary>
    /// How quick should be entry process?
    /// </summary>
    internal readonly float EnterSpeed;


    /// <summary>
    /// Constructor
    /// </summary>
    internal ReturnToVehicle(Vehicle? vehicle = null, bool skipDriverSeat = false, bool interruptStatus = false, float enterSpeed = 1f)
    {
        VehicleToEnter = vehicle;
        SkipDriverSeat = skipDriverSeat;
        InterruptStatus = interruptStatus;
        EnterSpeed = enterSpeed;

        TaskType = EBackupTask.ReturnToVehicle;
        TaskOwnership = EBackupTaskOwnership.Unit;
    }


    /// <inheritdoc/>
    private protected override void ProcessCore()
    {
        Vehicle? vehicle = VehicleToEnter.Exists() ? VehicleToEnter : Vehicle;
        if (Peds.Count == 0 || !vehicle.Exists())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        if (InterruptStatus)
        {
            SetInterruptStatus(true);
        }

        // Wait until peds enter the desired vehicle
        ReturnPedsToVehicleAndWait(vehicle, SkipDriverSeat, EnterSpeed);

        if (InterruptStatus)
        {
            SetInterruptStatus(false);
        }
        SetStatus(EBackupTaskStatus.Success);
    }


    /// <summary>
    /// Sets all peds interrupt status in unit
    /// </summary>
    /// <param name="interrupted"></param>
    void SetInterruptStatus(bool interrupted)
    {
        foreach (BackupPed loopedPed in Peds)
        {
            if (loopedPed.IsAvailable() && loopedPed is IInterruptible interruptable) interruptable.InterruptByTask(interrupted);
        }
    }
}
