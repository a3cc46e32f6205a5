/*
 * Runs an officer's search of a suspect on a game fiber. A standing pat-down is used for a live
 * suspect and a kneeling body search for a dead one. Both paths first get the suspect out of any
 * vehicle, and start a player abort listener wired to Stop when the officer is the player. Each
 * then plays a fixed timeline of navmesh walks, turns, animations and waits. The abort listener is
 * stopped partway through, so the final steps run without it. A result help message is shown to a
 * player officer at the end.
 */
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Settings;
using Rage;

namespace PolicingRedefined.Engine.Tasks
{
	internal sealed class PatDownPedTask : EntityTask
	{
		/// <summary>
		/// This dictionary and clip serve both the pointing animation and the scripted pat-down in
		/// PlayPatDownAnimScripted.
		/// </summary>
		private const string PointDict = "car_steal_3_mcs_3-4";
		private const string PointAnim = "player_two_dual-4";
		private const string SearchLegsDict = "missbigscore2aig_7@driver";
		private const string SearchLegRAnim = "boot_r_loop";
		private const string SearchLegLAnim = "boot_l_loop";
		private const string SearchLegsExitDict = "mini@yoga";
		private const string SearchLegsExitAnim = "outro_2";

		internal readonly Ped Officer;
		internal readonly Ped Suspect;

		internal readonly bool IsCuffed;

		private readonly bool _isOfficerPlayer;

		internal PatDownPedTask(Ped officer, Ped suspect, bool isCuffed)
		{
			Officer = officer;
			Suspect = suspect;

			IsCuffed = isCuffed;

			_isOfficerPlayer = Officer.IsPlayer;
		}

		internal override void Start()
		{
			// Returns without starting a fiber, so TaskFiber is left unassigned.
			if(!Officer.IsAvailable() || !Suspect.Exists())
			{
				return;
			}
			TaskFiber = GameFiber.StartNew(ProcessCore, $"PatDownPedTask(Officer={Officer.Model.Name}, Suspect={Suspect.Model.Name}, IsCuffed={IsCuffed}, IsDead={Suspect.IsDead})");
		}

		private protected override void ProcessCore()
		{
			// Whether the suspect is alive is decided when the fiber runs, not when Start is
			// called.
			if(Suspect.IsAlive)
			{
				ProcessPatDownPed();
			}
			else
			{
				ProcessSearchDeadPed();
			}
		}

		private void ProcessPatDownPed()
		{
			if(Suspect.IsInAnyVehicle(false))
			{
				// Waits for the suspect to get out, because the offsets below are computed from
				// the suspect's position and heading.
				Suspect.Tasks.LeaveVehicle(LeaveVehicleFlags.None).WaitForCompletion();
			}

			if(_isOfficerPlayer)
			{
				PRTaskController.StartPlayerAbortListener(PRSettingsHolder.LSettings.PedPatDownInProgress, Stop);
			}

			// Turns the suspect away for up to 6 s, so the negative front offsets below put the
			// officer behind the suspect; -1.15 is 1.15 m behind.
			SimplePedTasks.FaceAwayFromPed(Suspect, Officer).WaitForCompletion(6000);
			GameFiber.Wait(500);

			// An uncuffed suspect is made to put hands up: the officer points while a parallel
			// fiber starts the suspect's looping busted idle after 1.1 s. A cuffed suspect just
			// stands still.
			if(!IsCuffed)
			{
				Task walkToBack = Officer.Tasks.FollowNavigationMeshToPosition(Suspect.GetOffsetPositionFront(-1.15F), Suspect.Heading, 1.0F);
				walkToBack.WaitForCompletion(10000);

				Officer.Tasks.StandStill(-1);
				AnimationTask handsUpAnim = Officer.TaskPlayAnim(new AnimationDictionary(PointDict), PointAnim, 20000, 0.8F, -1, 0.25F, AnimationFlags.SecondaryTask);
				GameFiber.StartNew(delegate ()
				{
					GameFiber.Wait(1100);
					Suspect.TaskPlayAnim(new AnimationDictionary("busted"), "idle_a", 60000, 0.6f, -0.8f, 0.0f, AnimationFlags.UpperBodyOnly | AnimationFlags.Loop);
				});
				// Continues once the pointing animation ends or reaches half its length.
				GameFiber.WaitUntil(() => !handsUpAnim.IsActive || handsUpAnim.CurrentTimeRatio >= 0.5F);
				Officer.Tasks.Clear();
			}
			else
			{
				Suspect.Tasks.StandStill(-1);
			}
			Officer.Inventory.GiveNewWeapon("weapon_unarmed", 1, true);

			// Moves closer, to 0.8 m behind the suspect, for the pat-down itself.
			Task walkNearPed = Officer.Tasks.FollowNavigationMeshToPosition(Suspect.GetOffsetPositionFront(-0.8F), Suspect.Heading, 1.0F);
			walkNearPed.WaitForCompletion(10000);

			Task bodySearchAnim = PlayPatDownAnimScripted();
			// The scripted clip starts at phase 0.648, so this waits for it to advance past 0.9 or
			// to stop.
			GameFiber.WaitUntil(() => !bodySearchAnim.IsActive || NativeFunctions.GetEntityAnimCurrentTime(Officer, PointDict, PointAnim) > 0.9F);
			Officer.Tasks.Clear();
			GameFiber.Wait(350);

			Task walkBackNearPed = Officer.Tasks.FollowNavigationMeshToPosition(Suspect.GetOffsetPositionFront(-0.75F), Suspect.Heading, 1.0F);
			walkBackNearPed.WaitForCompletion(10000);

			// From this point the leg search can no longer be aborted by the player.
			if(_isOfficerPlayer)
			{
				PRTaskController.StopPlayerAbortListener();
			}

			AnimationDictionary legsDict = new AnimationDictionary(SearchLegsDict);
			AnimationDictionary exitDict = new AnimationDictionary(SearchLegsExitDict);

			// Each leg is searched in turn: the officer faces the foot, plays the boot loop for 1
			// s, then plays an exit clip for 1.1 s. The right leg is done first, then the left.
			NativeFunctions.TaskTurnToFaceCoord(Officer, Suspect.GetBonePosition(PedBoneId.RightFoot), 1500);
			GameFiber.Wait(1000);
			Officer.TaskPlayAnim(legsDict, SearchLegRAnim, 1.0F, 1.0F, AnimationFlags.UpperBodyOnly, 0.0f);
			GameFiber.Wait(1000);
			Officer.TaskPlayAnim(exitDict, SearchLegsExitAnim, 1.0F, 1.0F, AnimationFlags.None, 0.0f);
			GameFiber.Wait(1100);
			NativeFunctions.TaskTurnToFaceCoord(Officer, Suspect.GetBonePosition(PedBoneId.LeftFoot), 1500);
			GameFiber.Wait(1500);
			Officer.TaskPlayAnim(legsDict, SearchLegLAnim, 1.0F, 1.0F, AnimationFlags.UpperBodyOnly, 0.0F);
			GameFiber.Wait(1000);
			Officer.TaskPlayAnim(exitDict, SearchLegsExitAnim, 1.0F, 1.0F, AnimationFlags.None, 0.0F);
			GameFiber.Wait(1100);
			Officer.Tasks.Clear();
			GameFiber.Wait(1000);
			// Clearing the suspect last releases the stand-still or busted loop set earlier.
			Suspect.Tasks.Clear();

			if(_isOfficerPlayer)
			{
				BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.PedPatDownResult);
			}
		}

		private void ProcessSearchDeadPed()
		{
			if(Suspect.IsInAnyVehicle(false))
			{
				// A dead suspect is warped out rather than tasked to leave.
				Suspect.WarpDeadOutOfVehicle();
			}
			if(_isOfficerPlayer)
			{
				PRTaskController.StartPlayerAbortListener(PRSettingsHolder.LSettings.DeadPedSearchInProgress, Stop);
			}

			Officer.Inventory.GiveNewWeapon("weapon_unarmed", 1, true);

			Vector3 suspectSpine = Suspect.GetBonePosition(PedBoneId.Spine);
			Vector3 dirToSuspect = (suspectSpine - Officer.Position).ToNormalized();
			// Stops 0.25 m short of the spine along the line from the officer; with the officer at
			// the origin and the spine at (4,0,0), the target is (3.75,0,0) facing +X.
			Vector3 officerPos = suspectSpine - dirToSuspect * 0.25F;
			float officerHeading = MathHelper.ConvertDirectionToHeading(dirToSuspect);
			Task walkTask = Officer.Tasks.FollowNavigationMeshToPosition(officerPos, officerHeading, 1.0F, 0.5F);
			walkTask.WaitForCompletion(8000);

			NativeFunctions.TaskTurnToFaceEntity(Officer, Suspect, 1500);
			GameFiber.Wait(1000);

			AnimationTask enterTask = Officer.TaskPlayAnim(new AnimationDictionary("amb@medic@standing@tendtodead@enter"),
				"enter", 10000, 1.0F, -1.0F, 0.0F, AnimationFlags.None);
			// The enter clip runs to 95% before the looping base pose takes over.
			GameFiber.WaitUntil(() => !enterTask.IsActive || enterTask.CurrentTimeRatio > 0.95F);
			Officer.TaskPlayAnim(new AnimationDictionary("amb@medic@standing@tendtodead@base"), "base", 2.0f, AnimationFlags.Loop);

			// The upper-body search is layered as a secondary task over the kneeling base loop.
			AnimationTask task = Officer.TaskPlayAnim(new AnimationDictionary("anim@gangops@facility@servers@bodysearch@"), "player_search",
				15000, 4.0F, -4.0F, 0.1F, AnimationFlags.UpperBodyOnly | AnimationFlags.SecondaryTask);

			if(_isOfficerPlayer)
			{
				// The player can abort until 35% of the search clip, or for at most 2.2 s.
				GameFiber.WaitUntil(() => task.CurrentTimeRatio > 0.35F, 2200);
				PRTaskController.StopPlayerAbortListener();
			}
			// The search continues to 65% or 2.6 s before the exit clip plays.
			GameFiber.WaitUntil(() => task.CurrentTimeRatio > 0.65F, 2600);

			Task exitTask = Officer.TaskPlayAnim(new AnimationDictionary("amb@medic@standing@tendtodead@exit"), "exit", 4.0f, AnimationFlags.None);
			exitTask.WaitForCompletion(15000);

			if(_isOfficerPlayer)
			{
				BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.DeadPedSearchResult);
			}
		}

		/// <summary>
		/// Loads the dictionary for up to 5 s and starts the clip at phase 0.648 with rate 0.55. It
		/// returns the native task found by name so the caller can poll IsActive.
		/// </summary>
		private Task PlayPatDownAnimScripted()
		{
			GeneralAnimations.LoadDictionary(PointDict, 5000);
			AnimationData anim = AnimationData.Create(PlaybackType.SingleAnim, AnimationFilter.All, 1.25f, 0.5f, -1, AnimationFlags.None);
			anim.Dictionary0 = PointDict;
			anim.Anim0 = PointAnim;
			anim.Weight0 = 1.0f;
			anim.Phase0 = 0.648f;
			anim.Rate0 = 0.55f;
			NativeFunctions.TaskScriptedAnimation(Officer, anim, 1.25f, 0.5f);
			return Task.GetTask(Officer, "TASK_SCRIPTED_ANIMATION");
		}
	}
}
