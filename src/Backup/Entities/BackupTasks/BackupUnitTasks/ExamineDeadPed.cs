/*
 * Runs a coroner unit's examination of a dead ped. The unit's first two peds walk to either side
 * of the body, face it and play photographer and investigator scenarios. A cause-of-death
 * notification is then shown and an autopsy is scheduled on the CoronerUnit. After that the body
 * is deleted and replaced with a body bag prop, and the two peds move to its head and feet. A
 * static set records each dead ped from construction until End, so IsPedInAutopsy can report
 * whether a body is already being handled.
 */
using System.Collections.Generic;

using PolicingRedefined.Backup.Entities.BackupPeds;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;

using Rage;

using static PolicingRedefined.Settings.PRSettingsHolder;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;

internal sealed class ExamineDeadPed : BackupTask
{
	private const string PhotographerScenario = "WORLD_HUMAN_PAPARAZZI";
	private const string InvestigatorScenario = "CODE_HUMAN_MEDIC_TEND_TO_DEAD";
	/// <summary>
	/// Shared by all instances; the constructor adds to it and only End removes from it, so a ped
	/// stays listed while its task is pending or running.
	/// </summary>
	private static readonly HashSet<Ped> Autopsies = [];

	internal readonly Ped DeadPed;

	internal static bool IsPedInAutopsy(Ped ped)
		=> Autopsies.Contains(ped);

	/// <summary>
	/// Stays null until the bag is spawned; End deletes it if the task fails after that point.
	/// </summary>
	internal Object? BodyBag
	{
		get;
		private set;
	}

	internal ExamineDeadPed(Ped deadPed)
	{
		DeadPed = deadPed;
		TaskType = EBackupTask.ExamineDeadPed;
		TaskOwnership = EBackupTaskOwnership.Unit;
		// Registering here rather than in ProcessCore marks the body as taken as soon as the task
		// is created.
		Autopsies.Add(deadPed);
	}

	private protected override void ProcessCore()
	{
		// With fewer than two peds, investigatorPed is null and the check below fails the task.
		BackupPed? photographerPed = BackupUnit.Peds.Count >= 1 ? BackupUnit.Peds[0] : null;
		BackupPed? investigatorPed = BackupUnit.Peds.Count > 1 ? BackupUnit.Peds[1] : null;
		if (!photographerPed.IsAvailable() || !investigatorPed.IsAvailable() || !DeadPed.Exists())
		{
			End(EBackupTaskStatus.Failed);
			return;
		}

		DeadPed.SetPersistent(true); // toggling it to false freezes it from some reason
		DeadPed.WarpDeadOutOfVehicle();

		// approach
		Ped photographer = photographerPed.Entity;
		Ped investigator = investigatorPed.Entity;
		Task posTaskP, posTaskI;
		{
			// The photographer stands 1.5 units further out to the right of the body, while the
			// investigator goes straight to its left side; both headings point at the body's
			// centre.
			Vector3 approximatePos = DeadPed.RightPosition + DeadPed.RightVector * 1.5f; // for photographer
			float approximateHeadingP = MathHelper.ConvertDirectionToHeading(DeadPed.Position - approximatePos);

			float approximateHeadingI = MathHelper.ConvertDirectionToHeading(DeadPed.Position - DeadPed.LeftPosition); // for investigator
			posTaskP = photographer.Tasks.FollowNavigationMeshToPosition(approximatePos, approximateHeadingP, 1.5f, 0.5f, 30000); // photographer has a more distant position
			posTaskI = investigator.Tasks.FollowNavigationMeshToPosition(DeadPed.LeftPosition, approximateHeadingI, 1.5f, 0.5f, 30000);
			// Stops after 30 s, when either ped or the body becomes unavailable, or once both
			// navigation tasks have finished.
			GameFiber.WaitWhile(new(() => ExaminersAvailable() && (posTaskP.IsActive || posTaskI.IsActive)), 30000);
		}

		// some things can stop them
		if (!photographer.IsAvailable() || !investigator.IsAvailable() || !DeadPed.Exists() || DeadPed.IsAlive)
		{
			End(EBackupTaskStatus.Failed);
			return;
		}

		Vector3 bonePos = DeadPed.GetBonePosition(PedBoneId.Pelvis);
		NativeFunctions.TaskTurnToFaceCoord(photographer, bonePos, 2000);
		NativeFunctions.TaskTurnToFaceCoord(investigator, bonePos, 2000);
		GameFiber.Wait(2100);

		// check if something stops it again
		if (!photographer.IsAvailable() || !investigator.IsAvailable() || !DeadPed.Exists() || DeadPed.IsAlive)
		{
			End(EBackupTaskStatus.Failed);
			return;
		}

		NativeFunctions.TaskStartScenarioInPlace(photographer, PhotographerScenario, 0, playEnterAnim: false);
		GameFiber.Wait(10);
		NativeFunctions.TaskStartScenarioInPlace(investigator, InvestigatorScenario, 0, playEnterAnim: false);
		// This wait ends early only if someone becomes unavailable; otherwise the scenarios play
		// for the full 6 s.
		GameFiber.WaitWhile(new(ExaminersAvailable), 6000);

		// Because this is a local function, the earlier wait can use it before this declaration.
		bool ExaminersAvailable() => photographer.IsAvailable() && investigator.IsAvailable() && DeadPed.Exists();
		if (!photographer.IsAvailable() || !investigator.IsAvailable() || !DeadPed.Exists() || DeadPed.IsAlive)
		{
			End(EBackupTaskStatus.Failed);
			return;
		}

		string cod = DeadPed.GetCauseOfDeathString(out uint lastWeaponHash, out string? explosivePedName);
		string dispatchMessage = string.Format(LSettings.CoronerCod, cod);
		BasicUI.DisplayNotification($"~b~{LSettings.DispatchCoroner}", dispatchMessage);

		// An explosive ped name takes priority over the weapon hash when the autopsy is scheduled.
		if (explosivePedName is not null)
		{
			((CoronerUnit) BackupUnit).ScheduleAutopsy(DeadPed, explosivePedName);
		}
		else
		{
			((CoronerUnit) BackupUnit).ScheduleAutopsy(DeadPed, lastWeaponHash);
		}

		GameFiber.Wait(3000);

		// didn't stop to ensure it on time
		if (!photographer.IsAvailable() || !investigator.IsAvailable() || !DeadPed.Exists() || DeadPed.IsAlive)
		{
			End(EBackupTaskStatus.Failed);
			return;
		}

		Model bodyBagModel = PSettings.BodyBagProp;
		bodyBagModel.LoadAndWait();

		// Position and heading are read before Delete because the ped is gone afterwards; the bag
		// is placed turned 180 degrees from the body.
		Vector3 deadPedPosition = DeadPed.Position;
		float deadPedHeading = DeadPed.Heading;
		DeadPed.Delete();

		BodyBag = SpawnHelper.SpawnObjectSafe(deadPedPosition, bodyBagModel, MathHelper.RotateHeading(deadPedHeading, 180));
		BodyBag.SetPositionWithSnap(deadPedPosition);
		GameFiber.Wait(2000);

		if (!photographer.IsAvailable() || !investigator.IsAvailable() || !BodyBag.Exists())
		{
			End(EBackupTaskStatus.Failed);
			return;
		}

		photographer.ClearTasksWithScenarioExit(false);
		if (!photographer.IsAvailable() || !investigator.IsAvailable() || !BodyBag.Exists())
		{
			End(EBackupTaskStatus.Failed);
			return;
		}

		photographer.Tasks.StandStill(20000);
		investigator.ClearTasksWithScenarioExit(false);

		if (!photographer.IsAvailable() || !investigator.IsAvailable() || !BodyBag.Exists())
		{
			End(EBackupTaskStatus.Failed);
			return;
		}

		// Example: a bag of length 1.8 gives 1.2, so the head and feet points lie 1.2 units to
		// either side of its centre along its heading.
		float distFromBodyBag = BodyBag.Length / 1.5f; // approximatley max length of a body
		Vector3 forwardVector = MathHelper.ConvertHeadingToDirection(BodyBag.Heading);
		Vector3 bodyBagHead = BodyBag.Position + forwardVector * distFromBodyBag; // move forwardly to get the head
		Vector3 bodyBagFeet = BodyBag.Position - forwardVector * distFromBodyBag; // opposite direction of head is feet
		// The photographer goes to the feet and the investigator to the head, both facing along
		// the bag's heading.
		Task tpPosTaskP = photographer.Tasks.FollowNavigationMeshToPosition(bodyBagFeet, BodyBag.Heading, 1, 0.5f, 15000),
			tpPosTaskI = investigator.Tasks.FollowNavigationMeshToPosition(bodyBagHead, BodyBag.Heading, 1, 0.5f, 15000);
		GameFiber.WaitWhile(new(BagPositionsActive), 15000);

		bool BagPositionsActive() => photographer.IsAvailable() && investigator.IsAvailable() && (tpPosTaskP.IsActive || tpPosTaskI.IsActive);
		if (!photographer.IsAvailable() || !investigator.IsAvailable() || !BodyBag.Exists())
		{
			End(EBackupTaskStatus.Failed);
			return;
		}

		photographer.Tasks.StandStill(20000);
		investigator.Tasks.StandStill(20000);

		End(EBackupTaskStatus.Success);
	}

	/// <summary>
	/// Every exit from ProcessCore passes through here, so the ped is released from Autopsies on
	/// success or failure; only a failure removes a spawned body bag.
	/// </summary>
	private void End(EBackupTaskStatus status)
	{
		SetStatus(status);
		Autopsies.Remove(DeadPed);

		if (status == EBackupTaskStatus.Failed && BodyBag.Exists())
		{
			BodyBag.Delete();
		}
	}
}
