using System.Collections.Generic;
using System.Linq;

using PolicingRedefined.Backup.Entities.BackupPeds;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Backup.Entities.BackupTasks.FelonyStop;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.Utility.Extensions;

using Rage;

using static PolicingRedefined.Engine.Utility.Helper;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;

/// <summary>
/// Represents a task that achieves a felon stop backup position with the backup unit <see cref="PRBackupUnit.Peds"/>.
/// </summary>
internal sealed class AchieveFelonyStopBackupPosition : BackupTask
{
	private readonly Vehicle? _playerVehicle;

	/// <summary>
	/// The suspects of the felony stop in <see cref="FelonyStopBase.Suspects"/>.
	/// </summary>
	internal readonly List<Ped> Suspects;

	/// <summary>
	/// The parked vehicles of the felony stop in <see cref="FelonyStopBase.ParkedVehicles"/>.
	/// </summary>
	internal readonly List<FelonyStopBase.FelonyStopParked> ParkedVehicles;

	/// <summary>
	/// The backup dictionary per suspect of the felony stop in <see cref="FelonyStopBase.BackupPerSuspect"/>.
	/// </summary>
	internal readonly Dictionary<Ped, List<BackupPed>> BackupPerSuspect;

	/// <summary>
	/// The lists and the dictionary are the felony stop's own instances, so the slots and
	/// assignments added here are visible to it.
	/// </summary>
	internal AchieveFelonyStopBackupPosition(FelonyStopBase felonyStop, Vehicle? playerVehicle = null)
	{
		Suspects = felonyStop.Suspects;
		ParkedVehicles = felonyStop.ParkedVehicles;
		BackupPerSuspect = felonyStop.BackupPerSuspect;

		_playerVehicle = playerVehicle;

		TaskType = EBackupTask.AchieveFelonyStopBackupPosition;
		TaskOwnership = EBackupTaskOwnership.Unit;
	}

	private protected override void ProcessCore()
	{
		List<GameFiber> achieveTasks = [];
		// Each ped runs in its own fiber so all of them move at once. ProcessCore returns only
		// when every fiber has ended.
		foreach (BackupPed p in BackupUnit!.Peds)
		{
			// ReSharper disable once AccessToForEachVariableInClosure
			GameFiber achieve = GameFiber.StartNew(() =>
			{
				// this is not necessarily the available check; if they left then instance can exist yet it might not be available
				Ped bPed = p.Entity;

				Vehicle currentVehicle = bPed.CurrentVehicle;
				// -2 means no seat has been chosen yet.
				int seatIndex = -2;

				// this may be null
				FelonyStopBase.FelonyStopParked? parkedVehicle = null;

				/*
				 * Phase 1: Leave the vehicle
				 */
				if (currentVehicle.Exists())
				{
					seatIndex = bPed.SeatIndex;

					// if the ped is in one of the parked vehicles, leave the door open to get back in later
					parkedVehicle = ParkedVehicles.Find(f => f.PatrolVehicle == currentVehicle);
					// The door is left open only when the ped was in one of the parked vehicles.
					LeaveVehicleFlags leaveFlags = parkedVehicle is null ? LeaveVehicleFlags.None : LeaveVehicleFlags.LeaveDoorOpen;

					bPed.Tasks.LeaveVehicle(leaveFlags).WaitForCompletion();
					if (!bPed.IsAvailable())
					{
						return;
					}
				}

				/*
				 * Phase 2: Achieve a parked position
				 */
				if (parkedVehicle is null)
				{
					parkedVehicle = GetParkedVehicleTarget(out seatIndex);
					if (parkedVehicle is null)
					{
						return;
					}

					// The slot is claimed before the walk, with no wait in between. Fibers run
					// cooperatively, so other peds choosing a seat see the slot as taken.
					parkedVehicle.GetOfficersAt(seatIndex).Add(bPed);

					// to make things faster so shift approaches is considered
					float distance = currentVehicle.Exists() ? 2.0f : 1.0f;
					PoliceAnimations.PlayGuardingAnimation(bPed);
					BaseGoToEntityOnFoot(bPed, parkedVehicle.PatrolVehicle, 25000, 4.0f, distance);
					if (!bPed.IsAvailable())
					{
						return;
					}
				}
				else
				{
					parkedVehicle.GetOfficersAt(seatIndex).Add(bPed);
				}

				/*
				 * Phase 3: Enter the parked vehicle
				 */
				VehDoor? targetDoor = parkedVehicle.Doors.Find(d => d.Index == seatIndex + 1); // index starts at -1 (driver)
				// With no door for the seat, the ped stays on foot but still aims.
				if (targetDoor is not null)
				{
					bPed.Tasks.EnterVehicle(parkedVehicle.PatrolVehicle, seatIndex, EnterVehicleFlags.JackAnyone)
						.WaitForCompletion();
					if (!bPed.IsAvailable())
					{
						return;
					}
				}

				/*
				 * Phase 4: Select the suspect to aim and register the process
				 */
				// clear first to remove possible scenario animations
				bPed.Tasks.Clear();
				if (p is PolicePed pp)
				{
					// Police peds have an even chance of a handgun or a long gun.
					if (GetRandomChance(50))
					{
						pp.EquipHandGun(false);
					}
					else
					{
						pp.EquipLongGun(false);
					}
				}

				//let's state that the peds are in position first by determining the closest suspect from the dictionary keys
				Ped targetSuspect = Suspects.GetByShortestDistanceTo(bPed);
				// Every suspect in Suspects must be a key of BackupPerSuspect, or the indexer
				// throws.
				BackupPerSuspect[targetSuspect].Add(p);

				bPed.Tasks.AimWeaponAt(targetSuspect, -1);
			});

			achieveTasks.Add(achieve);
		}

		// wait till all of them complete the tasks
		GameFiber.WaitWhile(new(() => achieveTasks.Any(t => t.IsAlive)));
	}

	/// <summary>
	/// Returns the first empty slot. Otherwise it returns the least-occupied one, and on ties the
	/// earlier slot wins. Slot i maps to seat i - 1, and the player vehicle starts at slot 1, so
	/// its driver seat (-1) is never picked. With no existing vehicle it returns null and seatIndex
	/// stays -2.
	/// </summary>
	private FelonyStopBase.FelonyStopParked GetParkedVehicleTarget(out int seatIndex)
	{
		FelonyStopBase.FelonyStopParked? lowestOccupied = null;
		seatIndex = -2;
		int lowest = int.MaxValue;

		foreach (FelonyStopBase.FelonyStopParked f in ParkedVehicles)
		{
			if (!f.PatrolVehicle.Exists())
			{
				continue;
			}

			// the player vehicle is always preferred first
			int startIndex = f.PatrolVehicle == _playerVehicle ? 1 : 0;
			for (int i = startIndex; i < f.Officers.Length; i++)
			{
				int convertedIndex = i - 1;
				int count = f.GetOfficersAt(convertedIndex).Count;

				if (count == 0)
				{
					seatIndex = convertedIndex;
					return f;
				}

				if (count >= lowest)
				{
					continue;
				}

				lowest = count;
				lowestOccupied = f;
				seatIndex = convertedIndex;
			}
		}

		return lowestOccupied!;
	}
}
