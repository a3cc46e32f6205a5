using PolicingRedefined.Backup.Entities.BackupPeds;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Settings;

using Rage;

using static PolicingRedefined.Settings.PRSettingsHolder;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;

/// <summary>
/// Represents a task that puts the <see cref="BodyBag"/> into the backup unit <see cref="Vehicle"/> with the backup unit <see cref="BackupPed"/>s.
/// </summary>
internal sealed class PutBodyBagIntoVehicle : BackupTask
{
	private CarryTask? _carryTask;

	/// <summary>
	/// The body bag the backup backup unit going to put into the backup unit <see cref="Vehicle"/>.
	/// </summary>
	internal readonly Prop BodyBag;

	internal PutBodyBagIntoVehicle(Prop bodyBag)
	{
		BodyBag = bodyBag;
		TaskType = EBackupTask.PutBodyBagIntoVehicle;
		TaskOwnership = EBackupTaskOwnership.Unit;
	}

	/// <summary>
	/// The carry task has its own lifetime, so stopping this task must also stop the carry.
	/// </summary>
	internal override void Stop()
	{
		base.Stop();
		_carryTask?.Stop();
	}

	private protected override void ProcessCore()
	{
		BackupPed? rearPed = BackupUnit.Peds.Count > 0 ? BackupUnit.Peds[0] : null;
		BackupPed? frontPed = (BackupUnit.Peds.Count > 1) ? BackupUnit.Peds[1] : null;
		Vehicle? ambulance = BackupUnit.Vehicle?.Entity;

		// Needs at least two unit peds: index 0 carries at the rear, index 1 at the front.
		if (!rearPed.IsAvailable() || !frontPed.IsAvailable() || !ambulance.Exists() || !BodyBag.PropObject.Exists())
		{
			SetStatus(EBackupTaskStatus.Failed);
			return;
		}

		Ped rear = rearPed.Entity;
		Ped front = frontPed.Entity;

		// ReSharper disable once AccessToModifiedClosure
		bool AnyoneCeased() => !rear.IsAvailable() || !front.IsAvailable() || !ambulance.Exists();

		// carry step
		_carryTask = new CarryTask(rear, front, BodyBag,
			PSettings.BodyBagFrontOffset,
			PSettings.BodyBagFrontRotation);
		_carryTask.Start();

		// approach
		BaseGoToEntityOnFoot(rear, ambulance, 60000, 10.0f, 1.0f);
		// Every failure path stops the carry first so the bag is not left attached to the peds.
		if (AnyoneCeased())
		{
			_carryTask.Stop();
			SetStatus(EBackupTaskStatus.Failed);
			return;
		}

		// perform putting the body bag into the vehicle
		ambulance.ToggleBackDoors(true);
		// The drop point is 3.5 m in front of the rear edge along the vehicle's forward axis, and
		// the heading faces the vehicle's front.
		Vector3 backDoorPosition = ambulance.RearPosition - ambulance.ForwardVector * 3.5f;
		float backDoorHeading = MathHelper.ConvertDirectionToHeading(ambulance.FrontPosition - backDoorPosition);

		// for the process simplicity, only the rear ped moves
		rear.Tasks.FollowNavigationMeshToPosition(backDoorPosition, backDoorHeading, 1.0f, 0.5f).WaitForCompletion(60000);
		if (AnyoneCeased())
		{
			_carryTask.Stop();
			SetStatus(EBackupTaskStatus.Failed);
			return;
		}

		// let them see the process
		GameFiber.Wait(2000);
		if (AnyoneCeased())
		{
			_carryTask.Stop();
			SetStatus(EBackupTaskStatus.Failed);
			return;
		}

		// Carrying ends before the peds get new tasks; the 100 ms pause lets the bag settle.
		_carryTask.Stop();

		// to smoothly transit into the vehicle, we need a bit of inertia
		GameFiber.Wait(100);

		// now our peds stand still after finishing their job
		if (front.IsAvailable())
		{
			// Tasks are cleared before standing still so the stand-still task takes over from the
			// carry animations.
			front.ClearAllTasks();
			front.Tasks.StandStill(20000);
		}

		if (rear.IsAvailable())
		{
			rear.ClearAllTasks();
			rear.Tasks.StandStill(20000);
		}

		// A last 1 s pause before success so the unit does not drive off at once.
		GameFiber.Wait(1000);
		SetStatus(EBackupTaskStatus.Success);
	}
}
