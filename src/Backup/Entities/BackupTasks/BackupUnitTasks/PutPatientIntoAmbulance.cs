using PolicingRedefined.Backup.Entities.BackupPeds;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.Utility.Extensions;

using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;

/// <summary>
/// Represents a task that puts the injured <see cref="Ped"/> with the <see cref="Stretcher"/> into the backup unit <see cref="Vehicle"/> with the backup unit <see cref="BackupPed"/>s.
/// </summary>
internal sealed class PutPatientIntoAmbulance : BackupTask
{
	private StretcherTask? _stretcherTask;

	/// <summary>
	/// The patient of the task.
	/// </summary>
	internal readonly Ped Patient;

	/// <summary>
	/// The stretcher of <see cref="Patient"/>.
	/// </summary>
	internal readonly Prop Stretcher;

	internal PutPatientIntoAmbulance(Ped patient, Prop stretcher)
	{
		Patient = patient;
		Stretcher = stretcher;
		TaskType = EBackupTask.PutPatientIntoAmbulance;
		TaskOwnership = EBackupTaskOwnership.Unit;
	}

	/// <summary>
	/// The stretcher task has its own lifetime, so stopping this task must also stop it.
	/// </summary>
	internal override void Stop()
	{
		base.Stop();
		_stretcherTask?.Stop();
	}

	private protected override void ProcessCore()
	{
		// Both peds are null unless the unit has at least two peds, which fails the check below.
		BackupPed? rearPed = BackupUnit.Peds.Count > 1 ? BackupUnit.Peds[0] : null;
		BackupPed? frontPed = BackupUnit.Peds.Count > 1 ? BackupUnit.Peds[1] : null;
		Vehicle? ambulance = BackupUnit.Vehicle?.Entity;

		if (!rearPed.IsAvailable() || !frontPed.IsAvailable() || !Patient.Exists() || !ambulance.Exists())
		{
			SetStatus(EBackupTaskStatus.Failed);
			return;
		}

		Ped rear = rearPed.Entity;
		Ped front = frontPed.Entity;

		// ReSharper disable once AccessToModifiedClosure
		bool AnyoneCeased() => !rear.IsAvailable() || !front.IsAvailable() || !Patient.Exists() || !ambulance.Exists();

		// carry step
		_stretcherTask = new StretcherTask(rear, front, Patient, Stretcher);
		_stretcherTask.Start();

		// approach
		BaseGoToEntityOnFoot(rear, ambulance, 60000, 10.0f, 1.0f);
		// Every failure path stops the stretcher task first so the patient is not left attached.
		if (AnyoneCeased())
		{
			_stretcherTask.Stop();
			SetStatus(EBackupTaskStatus.Failed);
			return;
		}

		// perform putting the patient into the vehicle
		ambulance.ToggleBackDoors(true);
		// The drop point is 3.5 m in front of the rear edge along the forward axis, and the
		// heading faces the vehicle's front.
		Vector3 backDoorPosition = ambulance.RearPosition - ambulance.ForwardVector * 3.5f;
		float backDoorHeading = MathHelper.ConvertDirectionToHeading(ambulance.FrontPosition - backDoorPosition);

		// for the process simplicity, only the rear ped moves
		rear.Tasks.FollowNavigationMeshToPosition(backDoorPosition, backDoorHeading, 1.0f, 0.5f).WaitForCompletion(60000);
		if (AnyoneCeased())
		{
			_stretcherTask.Stop();
			SetStatus(EBackupTaskStatus.Failed);
			return;
		}

		// let them see the process
		GameFiber.Wait(2000);
		if (AnyoneCeased())
		{
			_stretcherTask.Stop();
			SetStatus(EBackupTaskStatus.Failed);
			return;
		}

		// The stretcher task is stopped before the patient is deleted, so it never keeps working
		// on a deleted ped.
		_stretcherTask.Stop();
		Patient.Delete();

		// Marks the unit to leave with sirens on; the back doors close after a 1 s pause if the
		// ambulance still exists.
		BackupUnit.LeaveWithSiren = true;
		GameFiber.Wait(1000);
		if (ambulance.Exists())
		{
			ambulance.ToggleBackDoors(false);
		}

		SetStatus(EBackupTaskStatus.Success);
	}
}
