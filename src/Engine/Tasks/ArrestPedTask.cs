/*
 * Runs an officer cuffing or uncuffing a suspect on a separate game fiber, with front or rear
 * placement fixed when the task is built. Start registers the suspect in a static set that
 * IsPedGettingArrested reads. ProcessCore then cancels the suspect's stop action and runs the
 * front or rear sequence, and the entry is removed when the sequence returns or Stop runs. Each
 * sequence puts the two peds in place and plays the officer's "a_uncuff" animation. Prop swaps,
 * the cuff sound and the end of the player abort listener happen at fixed points on that
 * animation's clock, and then the suspect's HandlePedHasBeenArrested is called.
 */
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Sound;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Settings;
using Rage;
using System;
using System.Collections.Generic;
using System.Threading;

namespace PolicingRedefined.Engine.Tasks
{
	internal sealed class ArrestPedTask : EntityTask
	{
		internal readonly Ped ArrestingOfficer;
		internal readonly Ped Suspect;
		internal readonly bool Uncuff;
		// Runtime set when arrest begins -> maybe not the same as the value in the settings if there is an override.
		internal readonly ECuffsLocation CuffLocation;
		internal Prop Cuffs { get; private set; }
		private readonly Prop _uncuffProp;

		/// <summary>
		/// Shared by all instances, so IsPedGettingArrested reports any arrest in progress. A
		/// suspect is added on a successful Start and removed when ProcessCore finishes or Stop
		/// runs.
		/// </summary>
		private static readonly HashSet<Ped> ActiveSuspects = new HashSet<Ped>();
		internal static bool IsPedGettingArrested(Ped suspect)
		{
			return ActiveSuspects.Contains(suspect);
		}

		/// <summary>
		/// uncuffProp is only used when uncuff is true, where it is deleted partway through the
		/// animation; otherwise it can stay null.
		/// </summary>
		internal ArrestPedTask(Ped arrestingOfficer, Ped suspect, ECuffsLocation location, bool uncuff = false, Prop uncuffProp = null)
		{
			ArrestingOfficer = arrestingOfficer;
			Suspect = suspect;
			Uncuff = uncuff;
			CuffLocation = location;
			_uncuffProp = uncuffProp;
		}

		internal override void Start()
		{
			// If either ped is unavailable, Start returns without adding the suspect or starting a
			// fiber.
			if (!ArrestingOfficer.IsAvailable() || !Suspect.IsAvailable())
			{
				return;
			}
			ActiveSuspects.Add(Suspect);
			TaskFiber = GameFiber.StartNew(ProcessCore, $"ArrestPedTask(Officer={ArrestingOfficer.Model.Name}, Suspect={Suspect.Model.Name}, Uncuff={Uncuff}, CuffLocation={CuffLocation})");
		}
		internal override void Stop()
		{
			base.Stop();
			ActiveSuspects.Remove(Suspect);
		}

		private protected override void ProcessCore()
		{
			// The null check skips this step when the suspect is not a stopped ped.
			PedStopController.AsStoppedPed(Suspect)?.StopAnyAction();
			if (CuffLocation == ECuffsLocation.Front)
			{
				ProcessArrestFront();
			}
			else
			{
				ProcessArrestRear();
			}

			ActiveSuspects.Remove(Suspect);
		}
		private void ProcessArrestFront()
		{
			try
			{
				AnimationTask cuffAnim;
				Suspect.Inventory.GiveNewWeapon("weapon_unarmed", 1, true);// Fix.
				Helper.MainPlayer.Inventory.GiveNewWeapon("weapon_unarmed", 1, true);
				// The suspect turns toward the officer for up to 3000 ms while the officer walks
				// to a point 1 unit in front of the suspect. The officer's target heading is the
				// suspect's turned by 180, e.g. 90 becomes 270, so the two face each other; the
				// walk is waited on for at most 10000 ms.
				NativeFunctions.TaskTurnToFaceEntity(Suspect, ArrestingOfficer, 3000);
				ArrestingOfficer.Tasks.FollowNavigationMeshToPosition(Suspect.GetOffsetPositionFront(1), MathHelper.RotateHeading(Suspect.Heading, 180f), 1f).WaitForCompletion(10000);
				if (Uncuff)
				{
					cuffAnim = ArrestingOfficer.TaskPlayAnim(new AnimationDictionary("mp_arresting"), "a_uncuff"); // Get before custom anim tasks.
					// Steps are timed by the animation's CurrentTime: at 1.50 the player abort
					// listener stops and the cuff sound plays, and at 4.00 the cuffs are removed.
					GameFiber.WaitUntil(() => cuffAnim.CurrentTime >= 1.50f);
					if (ArrestingOfficer.IsPlayer)
					{
						PRTaskController.StopPlayerAbortListener();
					}
					// REMOVE CUFFS.
					PRSoundPlayer.PlaySound3D(ESoundContext.Cuffs, () => Suspect.GetBonePosition(PedBoneId.RightHand));
					GameFiber.WaitUntil(() => cuffAnim.CurrentTime >= 4.00f);
					_uncuffProp?.Delete();
					// Clearing the suspect's tasks runs only after the uncuff prop is gone.
					Suspect.Tasks.Clear();
				}
				else
				{
					// The cuffs are taken from the belt before the officer's animation starts, so
					// the grab animation and its 500 ms wait come first.
					Prop beltCuffs = GrabCuffsFromBelt();
					cuffAnim = ArrestingOfficer.TaskPlayAnim(new AnimationDictionary("mp_arresting"), "a_uncuff"); // Get before custom anim tasks.
					// APPLY CUFFS.
					PedCuffAnimTask.PlayFrontCuffAnim(Suspect, 1f);
					// At 1.20 the cuffs in the officer's hands are deleted and new cuffs are
					// placed on the suspect. Callers can then read them through Cuffs.
					GameFiber.WaitUntil(() => cuffAnim.CurrentTime >= 1.20f);
					beltCuffs?.Delete();
					Cuffs = Prop.FrontCuffs(Suspect);
					if (ArrestingOfficer.IsPlayer)
					{
						PRTaskController.StopPlayerAbortListener();
					}
					GameFiber.WaitUntil(() => cuffAnim.CurrentTime >= 1.50f);
					PRSoundPlayer.PlaySound3D(ESoundContext.Cuffs, () => Suspect.GetBonePosition(PedBoneId.RightHand));
				}
				// Runs in both branches, for uncuffing as well as cuffing.
				PedRuntimeDataController.GetPedRuntimeData(Suspect).ResistanceData.HandlePedHasBeenArrested();
				// Waits up to 20000 ms for the rest of the officer's animation before the fiber
				// ends.
				cuffAnim.WaitForCompletion(20000);
			}
			catch (ThreadAbortException)
			{
				// ignored
			}
			catch (Exception e)
			{
				// A ThreadAbortException from an aborted fiber ends the task silently; any other
				// exception is logged and shown as an error notice.
				Logger.LogException(e, $"ArrestPedTask.cs: ProcessArrestFront (Uncuff: {Uncuff}).");
				BasicUI.DisplayErrorNotification();
			}
		}
		private void ProcessArrestRear()
		{
			try
			{
				AnimationTask cuffAnim;
				Suspect.Inventory.GiveNewWeapon("weapon_unarmed", 1, true);// Fix.
				Helper.MainPlayer.Inventory.GiveNewWeapon("weapon_unarmed", 1, true);
				// The suspect turns away from the officer, with up to 5000 ms plus a 500 ms pause.
				// The officer then walks to 0.96 units behind the suspect and takes the suspect's
				// heading, so both face the same way.
				SimplePedTasks.FaceAwayFromPed(Suspect, ArrestingOfficer).WaitForCompletion(5000);
				GameFiber.Wait(500);
				ArrestingOfficer.Tasks.FollowNavigationMeshToPosition(Suspect.GetOffsetPositionFront(-0.96f), Suspect.Heading, 1f).WaitForCompletion(10000);
				if (Uncuff)
				{
					cuffAnim = ArrestingOfficer.TaskPlayAnim(new AnimationDictionary("mp_arresting"), "a_uncuff"); // Get before custom anim tasks.
					GameFiber.WaitUntil(() => cuffAnim.CurrentTime >= 1.50f);
					if (ArrestingOfficer.IsPlayer)
					{
						PRTaskController.StopPlayerAbortListener();
					}
					// REMOVE CUFFS.
					PRSoundPlayer.PlaySound3D(ESoundContext.Cuffs, () => Suspect.GetBonePosition(PedBoneId.RightHand));
					GameFiber.WaitUntil(() => cuffAnim.CurrentTime >= 4.00f);
					_uncuffProp?.Delete();
					Suspect.Tasks.Clear();
				}
				else
				{
					// Unlike the front sequence, the suspect's cuff pose starts before the officer
					// grabs the cuffs.
					PedCuffAnimTask.PlayRearCuffAnim(Suspect, -1f);
					Prop beltCuffs = GrabCuffsFromBelt();
					cuffAnim = ArrestingOfficer.TaskPlayAnim(new AnimationDictionary("mp_arresting"), "a_uncuff"); // Get before custom anim tasks.
					GameFiber.WaitUntil(() => cuffAnim.CurrentTime >= 1.20f);
					beltCuffs?.Delete();
					Cuffs = Prop.RearCuffs(Suspect);
					if (ArrestingOfficer.IsPlayer)
					{
						PRTaskController.StopPlayerAbortListener();
					}
					GameFiber.WaitUntil(() => cuffAnim.CurrentTime >= 1.50f);
					PRSoundPlayer.PlaySound3D(ESoundContext.Cuffs, () => Suspect.GetBonePosition(PedBoneId.RightHand));
				}
				PedRuntimeDataController.GetPedRuntimeData(Suspect).ResistanceData.HandlePedHasBeenArrested();
				cuffAnim.WaitForCompletion(20000);
			}
			catch (ThreadAbortException)
			{
				// ignored
			}
			catch (Exception e)
			{
				Logger.LogException(e, $"ArrestPedTask.cs: ProcessArrestRear (Uncuff: {Uncuff}).");
				BasicUI.DisplayErrorNotification();
			}
		}

		/// <summary>
		/// Returns the prop put into the officer's hands, and the caller deletes it. The setting
		/// value Front uses the front take-out animation, and every other value uses the back one.
		/// Both paths then block for 500 ms.
		/// </summary>
		private Prop GrabCuffsFromBelt()
		{
			switch (PRSettingsHolder.ISettings.AnimationGrabCuffs)
			{
				case ECuffGrabLocation.Front:
					GeneralAnimations.TakeOutFromPedFront(ArrestingOfficer);
					Prop beltCuffsF = Prop.CuffInHands(ArrestingOfficer);
					GameFiber.Wait(500);
					return beltCuffsF;
				default:
					GeneralAnimations.TakeOutFromPedBack(ArrestingOfficer);
					Prop beltCuffsB = Prop.CuffInHands(ArrestingOfficer);
					GameFiber.Wait(500);
					return beltCuffsB;
			}
		}
	}
}
