/*
 * Keeps a cuffed suspect in a looping cuffed upper-body animation on a game fiber while the
 * officer is on duty and the suspect is available. The constructor picks the front or rear
 * animation and creates a matching cuffs prop when none is passed. ProcessCore loads the
 * dictionary and restrains the suspect, then replays the animation each frame whenever it has
 * stopped. Stop restores the suspect's flags and deletes the prop only when the suspect is gone or
 * dead. The static helpers play the same animations once for callers that have no task.
 */
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Modules.PedStop;
using Rage;
using System;
using System.Threading;

namespace PolicingRedefined.Engine.Tasks
{
	internal sealed class PedCuffAnimTask : EntityTask
	{
		private const AnimationFlags AnimFlags = AnimationFlags.Loop | AnimationFlags.SecondaryTask | AnimationFlags.UpperBodyOnly;
		private const AnimationFlags ArrestAnimFlags = AnimationFlags.Loop | AnimationFlags.UpperBodyOnly;
		private const string FrontCuffAnimDict = "rcmme_amanda1";
		private const string FrontCuffAnimName = "stand_loop_ama";
		private const string RearCuffAnimDict = "mp_arresting";
		private const string RearCuffAnimName = "idle";
		private const string RearCuffAnimSitName = "sit";

		internal readonly Ped Suspect;
		internal readonly ECuffsLocation CuffsLocation;

		internal readonly Prop Cuffs;

		internal readonly string AnimDict;
		internal readonly string AnimName;
		private AnimationDictionary _animDict;

		internal PedCuffAnimTask(Ped suspect, ECuffsLocation cuffsLocation, Prop cuffs = null)
		{
			Suspect = suspect;
			CuffsLocation = cuffsLocation;

			if(CuffsLocation == ECuffsLocation.Front)
			{
				AnimDict = FrontCuffAnimDict;
				AnimName = FrontCuffAnimName;
				cuffs ??= Prop.FrontCuffs(Suspect);
			}
			else
			{
				AnimDict = RearCuffAnimDict;
				AnimName = RearCuffAnimName;
				cuffs ??= Prop.RearCuffs(Suspect);
			}
			Cuffs = cuffs;
		}

		internal override void Start()
		{
			if(!Suspect.IsAvailable())
			{
				return;
			}

			TaskFiber = GameFiber.StartNew(ProcessCore, $"PedCuffAnimTask[{CuffsLocation}]");
		}

		internal override void Stop()
		{
			// The cuffs prop is deleted only when the suspect no longer exists or is dead;
			// otherwise it is left in place.
			if(Cuffs.PropObject.Exists())
			{
				if(!Suspect.Exists() || Suspect.IsDead)
				{
					Cuffs.PropObject.Delete();
				}
			}
			if(Suspect.Exists())
			{
				SetupSuspectFlags(true);
			}

			base.Stop();
		}

		private protected override void ProcessCore()
		{
			try
			{
				_animDict = new AnimationDictionary(AnimDict);
				GeneralAnimations.LoadDictionary(AnimDict, 5000);
				if(!Suspect.IsAvailable())
				{
					return;
				}

				SetupSuspectFlags(false);
				while(EntryPoint.IsOnDuty && Suspect.IsAvailable())
				{
					// Only rear-cuffed suspects get the sit clip in a vehicle; a front-cuffed
					// suspect in a vehicle gets nothing replayed.
					if(Suspect.IsInAnyVehicle(false))
					{
						if(CuffsLocation == ECuffsLocation.Rear && !NativeFunctions.IsEntityPlayingAnim(Suspect, AnimDict, RearCuffAnimSitName, 3))
						{
							Suspect.TaskPlayAnim(_animDict, RearCuffAnimSitName, 1.0F, -2.0F, AnimFlags, 0.0f);
						}
					}
					else
					{
						// Skipped while ragdolling, so the animation is reapplied only after the
						// suspect recovers.
						if(!NativeFunctions.IsEntityPlayingAnim(Suspect, AnimDict, AnimName, 3) && !Suspect.IsRagdoll)
						{
							Suspect.TaskPlayAnim(_animDict, AnimName, 1000.0F, -2.0F, AnimFlags, 0.0f);
						}
					}
					GameFiber.Yield();
				}
				// A normal loop exit calls Stop itself, so the suspect's flags are restored.
				Stop();
			}
			catch(ThreadAbortException)
			{
				// ok
			}
			catch(Exception e)
			{
				Logger.LogException(e, $"PedCuffAnimTask.cs: ProcessCore[{CuffsLocation}]");
				BasicUI.DisplayErrorNotification();
			}
		}

		/// <summary>
		/// Only the restrain path sets the unarmed weapon and BlockPermanentEvents; restoring
		/// leaves both unchanged. The other four settings follow the restore argument.
		/// </summary>
		private void SetupSuspectFlags(bool restore)
		{
			if(!restore)
			{
				// Multiple native calls for "head locked/restrained" effect
				NativeFunctions.SetCurrentWeapon(Suspect, "weapon_unarmed", true);
				Suspect.BlockPermanentEvents = true;
			}
			NativeFunctions.SetCanSwitchWeapon(Suspect, restore);
			Suspect.CanPlayGestureAnimations = restore;
			Suspect.CanPlayAmbientAnimations = restore;
			NativeFunctions.SetCanEvasiveDive(Suspect, restore);
		}

		/// <summary>
		/// Unlike the task loop, these calls omit SecondaryTask and let the caller choose the
		/// blend-in speed.
		/// </summary>
		internal static void PlayFrontCuffAnim(Ped suspect, float blendInSpeed)
		{
			suspect.TaskPlayAnim(new AnimationDictionary(FrontCuffAnimDict), FrontCuffAnimName, blendInSpeed, -2.0F, AnimationFlags.Loop | AnimationFlags.UpperBodyOnly, 0.0f);
		}

		internal static void PlayRearCuffAnim(Ped suspect, float blendInSpeed)
		{
			suspect.TaskPlayAnim(new AnimationDictionary(RearCuffAnimDict), RearCuffAnimName, blendInSpeed, -2.0F, AnimationFlags.Loop | AnimationFlags.UpperBodyOnly, 0.0f);
		}
	}
}
