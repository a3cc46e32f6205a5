using PolicingRedefined.Engine.Utility.Extensions;

using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;

/// <summary>
/// Represents a task that sets the backup unit <see cref="Ped"/> driver to cruise with the backup unit <see cref="Vehicle"/>.
/// </summary>
internal sealed class CruiseWithVehicle : BackupTask
{
	/// <summary>
	/// The speed of the task.
	/// </summary>
	internal readonly float Speed;

	/// <summary>
	/// The flags of the task.
	/// </summary>
	internal readonly VehicleDrivingFlags Flags;

	/// <param name="speed"/>
	/// <param name="flags"/>
	internal CruiseWithVehicle(float speed, VehicleDrivingFlags flags)
	{
		Speed = speed;
		Flags = flags;

		TaskType = EBackupTask.CruiseWithVehicle;
		TaskOwnership = EBackupTaskOwnership.Unit;
	}

	/// <summary>
	/// The task succeeds as soon as cruising is issued, and the driver keeps cruising after it
	/// ends.
	/// </summary>
	private protected override void ProcessCore()
	{
		if (!Vehicle.Exists())
		{
			SetStatus(EBackupTaskStatus.Failed);
			return;
		}

		ReturnPedsToVehicleAndWait();

		// The driver is re-checked because returning peds to the vehicle waits, and the driver can
		// become unavailable meanwhile.
		if (!Driver.IsAvailable())
		{
			SetStatus(EBackupTaskStatus.Failed);
			return;
		}

		Driver.Tasks.CruiseWithVehicle(Speed, Flags);
		SetStatus(EBackupTaskStatus.Success);
	}
}
