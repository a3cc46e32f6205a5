using PolicingRedefined.Backup.Entities.BackupPeds;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;
using PolicingRedefined.Engine.Utility.Extensions;

using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;

/// <summary>
/// Represents a task that leaves the backup unit<see cref="Vehicle"/> with each of the available backup unit <see cref="BackupPeds.BackupPed"/>s simultaneously.
/// </summary>
internal sealed class LeaveVehicle : BackupTask
{
	/// <summary>
	/// Raw flag value passed straight to the leave-vehicle task; it is used for every ped that
	/// leaves.
	/// </summary>
	private const LeaveVehicleFlags LeaveFlags = (LeaveVehicleFlags)4194817;

	internal LeaveVehicle()
	{
		TaskType = EBackupTask.LeaveVehicle;
		TaskOwnership = EBackupTaskOwnership.Unit;
	}

	private protected override void ProcessCore()
	{
		// With no peds there is nothing to wait for, so the task fails instead of reporting
		// success.
		if (Peds.Count == 0)
		{
			SetStatus(EBackupTaskStatus.Failed);
			return;
		}

		foreach (BackupPed p in Peds)
		{
			// K9 have to remain in vehicle
			if (p is K9Base)
			{
				continue;
			}

			if (p.Entity.IsInAnyVehicle(true))
			{
				p.Entity.Tasks.LeaveVehicle(LeaveFlags);
			}

			// Turning off the partner's forced re-entry keeps the partner from being put back into
			// the vehicle after leaving.
			if (p is PolicePed pp && pp.IsPartner)
			{
				pp.ForcePartnerIntoVehicleDuringPursuit(false);
			}
		}

		// wait till they leave the vehicle
		GameFiber.WaitUntil(new(() => Peds.TrueForAll(p => p is K9Base || !p.IsAvailable() || p.CurrentVehicle == null)));
		// Reached only after every ped is K9, unavailable or out of a vehicle; the wait has no
		// timeout.
		SetStatus(EBackupTaskStatus.Success);
	}
}
