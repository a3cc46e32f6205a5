using PolicingRedefined.Backup.Entities.BackupPeds;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;

using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;

/// <summary>
/// Represents a task that parks the backup unit <see cref="Vehicle"/> at a certain <see cref="Position"/>.
/// </summary>
internal sealed class ParkAtPosition : BackupTask
{
	/// <summary>
	/// The position where the backup will park.
	/// </summary>
	internal readonly Vector3 Position;

	/// <summary>
	/// The heading of the backup.
	/// </summary>
	internal readonly float Heading;

	/// <summary>
	/// Integer that modifies the parking behavior (<see cref="NativeFunctions.TaskVehiclePark(Ped, in Vector3, float, int, float, bool)"/>).
	/// </summary>
	internal readonly int ParkMode;

	/// <summary>
	/// The tolerance of the task.
	/// </summary>
	internal readonly float Tolerance;

	/// <summary>
	/// Whether to keep the engine on or not at the end of the task.
	/// </summary>
	internal readonly bool KeepEngineOn;

	/// <summary>
	/// Whether to reverse the vehicle before performing the task.
	/// </summary>
	internal readonly bool ReverseFirst;

	/// <param name="position"/>
	/// <param name="heading"/>
	/// <param name="parkMode"/>
	/// <param name="tolerance"/>
	/// <param name="keepEngineOn"/>
	/// <param name="reverseFirst"/>
	internal ParkAtPosition(Vector3 position, float heading, int parkMode, float tolerance = 20, bool keepEngineOn = true, bool reverseFirst = false)
	{
		Position = position;
		Heading = heading;
		ParkMode = parkMode;
		Tolerance = tolerance;
		KeepEngineOn = keepEngineOn;
		ReverseFirst = reverseFirst;

		TaskType = EBackupTask.ParkAtPosition;
		TaskOwnership = EBackupTaskOwnership.Unit;
	}

	/// <summary>
	/// Fails without driving when the vehicle is gone or the target spot cannot be cleared.
	/// </summary>
	private protected override void ProcessCore()
	{
		Vehicle vehicle = Vehicle!;
		if (!vehicle.Exists())
		{
			SetStatus(EBackupTaskStatus.Failed);
			return;
		}

		if (!WorldHelper.EnsureClearanceAtPosition(vehicle, Position, out Entity? collidingObject))
		{
			SetStatus(EBackupTaskStatus.Failed);
			return;
		}

		IInterruptible? interruptible = null;
		// With no usable driver, the unit's first ped boards the driver seat, jacking anyone in
		// it, before any driving.
		if (!vehicle.Driver.IsAvailable())
		{
			BackupPed driver = BackupUnit!.Peds[0];
			// Only an interruption started here is remembered, so a ped already interrupted
			// elsewhere is not released at the end.
			if (driver is IInterruptible i && !i.IsInterruptedByTask())
			{
				i.InterruptByTask(true);
				interruptible = i;
			}

			driver.Entity.Tasks.EnterVehicle(vehicle, -1, EnterVehicleFlags.AllowJacking).WaitForCompletion();
			// The task stops here without a status change if boarding did not produce a usable
			// driver.
			if (!vehicle.Driver.IsAvailable())
			{
				return;
			}
		}

		// for a better parking
		if (ReverseFirst)
		{
			// Reverses for 800 ms, then waits 1000 ms so the park starts from a standstill.
			vehicle.Driver.Tasks.PerformDrivingManeuver(vehicle, VehicleManeuver.ReverseStraightHard, 800)
				.WaitForCompletion();
			if (!vehicle.Driver.IsAvailable())
			{
				return;
			}

			vehicle.Driver.Tasks.PerformDrivingManeuver(vehicle, VehicleManeuver.Wait, 1000);
		}

		// The park task is allowed up to 90 s; Tolerance defaults to 20 when the caller gives
		// none.
		NativeFunctions.TaskVehiclePark(vehicle.Driver, Position, Heading, ParkMode, Tolerance, KeepEngineOn)
			.WaitForCompletion(90000);
		if (!vehicle.Driver.IsAvailable())
		{
			return;
		}

		// The wait maneuver holds the vehicle where parking ended.
		vehicle.Driver.Tasks.PerformDrivingManeuver(VehicleManeuver.Wait);

		// because the driver can be interrupted by other tasks
		interruptible?.InterruptByTask(false);
	}
}
