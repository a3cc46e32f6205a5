/*
 * Attaches one ped (the target) to another (the grabber) and keeps them moving together every
 * frame until the grab ends; for the player's own grab, the open-menu key either lets the target
 * go or walks it into a nearby patrol car seat. Start saves the target state it changes, picks
 * animations and offsets by whether the target is an arrested stopped ped, attaches the target,
 * starts a fiber running ProcessCore and registers the task in AllInstances under the target. Each
 * loop ends through Stop when either ped is unavailable or ragdolling, or when the attachment is
 * gone. Stop undoes what Start set, and _isValid makes both run once per instance. The vehicle
 * path runs from HandlePlayerInstanceInput through OpenDoorAndMakeTargetEnterVehicle, which it
 * skips when the door is already open, to MakeTargetEnterVehicle.
 */
using Rage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Hooking;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Modules.General;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Settings;

namespace PolicingRedefined.Engine.Tasks
{
	#region Main Class

	internal sealed class PedGrabTask : EntityTask
	{
		#region Enum, Constants and Variables

		/// <summary>
		/// Looping animation played on the target's left arm in the non-arrested grab.
		/// </summary>
		private const string StillArmAnimDict = "amb@lo_res_idles@";
		private const string StillArmAnimName = "world_human_yoga_male_lo_res_base";
		/// <summary>
		/// Compared against squared distances, so the threshold is 1.7 units: 1.7 * 1.7 = 2.89.
		/// </summary>
		private const float VehDoorDistSq = 2.89f;
		private const EnterVehicleFlags OpenDoorFlags = (EnterVehicleFlags)524289;
		private const EnterVehicleFlags TargetEnterFlags = (EnterVehicleFlags)26280193;

		/// <summary>
		/// IK offsets for the grabber's right arm in the arrested grab, chosen in Start by the
		/// grabber's sex and the cuff location.
		/// </summary>
		private static readonly Vector3 FemaleArrestedGrabIkOffset = new Vector3(0f, 0.06f, 0.08f);
		private static readonly Vector3 MaleArrestedGrabIkOffset = new Vector3(0f, 0.05f, 0.1f);
		private static readonly Vector3 FemaleFrontArrestedGrabIkOffset = new Vector3(-0.08f, 0.2f, 0.09f);
		private static readonly Vector3 MaleFrontArrestedGrabIkOffset = new Vector3(-0.06f, 0.1f, 0.095f);

		/// <summary>
		/// Attach offsets for arrested targets; AttachTargetToGrabber replaces their Y component
		/// with the ground height difference.
		/// </summary>
		private static readonly Vector3 ArrestedAttachOffset = new Vector3(0.6f, 0f, -0.5f);
		private static readonly Vector3 FrontArrestedAttachOffset = new Vector3(0.65f, 0f, -0.36f);

		/// <summary>
		/// Non-arrested grab: both grabber arms reach for the target's left upper arm, each at its
		/// own offset.
		/// </summary>
		private static readonly Vector3 RightArmGrabIkOffset = new Vector3(0.15f, 0.02f, 0.06f);
		private static readonly Vector3 LeftArmGrabIkOffset = new Vector3(0.23f, 0f, -0.07f);

		/// <summary>
		/// Fixed attach offsets for non-arrested targets, chosen by the grabber's sex and applied
		/// once in Start.
		/// </summary>
		private static readonly Vector3 MaleAttachOffset = new Vector3(0.33f, 0f, -0.25f);
		private static readonly Vector3 FemaleAttachOffset = new Vector3(0.2f, 0f, -0.25f);

		/// <summary>
		/// Cleared by Stop unless keepPlayerInstance is set, and by each exit of the vehicle-entry
		/// path.
		/// </summary>
		internal static PedGrabTask PlayerInstance { get; set; }
		/// <summary>
		/// Keyed by target, so a new task on the same target replaces the older entry, and lookups
		/// ask whether a ped is being grabbed.
		/// </summary>
		internal static readonly Dictionary<Ped, PedGrabTask> AllInstances = new Dictionary<Ped, PedGrabTask>();
		internal static readonly HashSet<Ped> PedsToIgnore = new HashSet<Ped>();

		/// <summary>
		/// Reset to false by Start and Stop; while true, HandlePlayerInstanceInput still disables
		/// player controls but ignores the menu key.
		/// </summary>
		internal static bool IsKeybindInputOverriden;

		/// <summary>
		/// Last ground height difference, target minus grabber; a change of more than 0.1 triggers
		/// a re-attach.
		/// </summary>
		private float _yOffset;
		private bool _wasTargetPersistent;
		private string _previousWalkStyle;
		private bool _isArrested;
		private bool _isStopped;
		/// <summary>
		/// Set once vehicle entry begins; it suppresses the per-frame stand-still order and the key
		/// handling, and the abort listener clears it.
		/// </summary>
		private bool _isPutIntoVehicleTaskRunning;
		private string _animationDictionary;
		private string _animationName;
		private string _helpMessage;

		internal bool IsPlayerInstance { get; private set; }
		internal readonly Ped Grabber;
		internal readonly Ped Target;

		private Vector3 _ikOffset = Vector3.Zero;
		private Vector3 _attachOffset = Vector3.Zero;
		/// <summary>
		/// Guards Start and Stop against running twice and keeps the fiber loop alive.
		/// </summary>
		private bool _isValid;
		/// <summary>
		/// Model names are cached on the first log call, so each ped's model is read only once.
		/// </summary>
		private string _grabberModel;
		private string _targetModel;

		#endregion

		internal PedGrabTask(Ped grabber, Ped target)
		{
			Grabber = grabber;
			Target = target;
		}

		/// <summary>
		/// A second call on an already running task returns at once.
		/// </summary>
		internal override void Start()
		{
			if(_isValid)
			{
				return;
			}

			Info("Start");

			IsKeybindInputOverriden = false;
			IsPlayerInstance = Grabber == Helper.MainPlayer;
			_wasTargetPersistent = Target.IsPersistent;
			// Keeps the target persistent during the grab; Stop dismisses it again if it was not
			// persistent before.
			Target.SetPersistent(true);

			// Both peds are forced unarmed with weapon switching locked; Stop unlocks switching.
			Grabber.Inventory.GiveNewWeapon("weapon_unarmed", 0, true);
			Target.Inventory.GiveNewWeapon("weapon_unarmed", 0, true);
			NativeFunctions.SetCanSwitchWeapon(Grabber, false);
			NativeFunctions.SetCanSwitchWeapon(Target, false);

			Target.CanPlayAmbientAnimations = false;
			Target.CanPlayGestureAnimations = false;
			Target.Tasks.StandStill(-1);

			// Saved so Stop can restore the walk style; an empty result skips the restore.
			_previousWalkStyle = MemoryHooking.GetPedMovementClipset(Target);
			AnimationSet clipset = new AnimationSet("move_m@generic");
			clipset.LoadAndWait();
			Target.MovementAnimationSet = clipset;

			// A null result means the target is not a stopped ped, and then it cannot count as
			// arrested.
			StoppedPed stoppedPedTarget = PedStopController.AsStoppedPed(Target);
			_isStopped = stoppedPedTarget != null;
			_isArrested = _isStopped && stoppedPedTarget.IsArrested;

			if(_isArrested)
			{
				_animationDictionary = Grabber.IsFemale ? "amb@code_human_wander_drinking_fat@female@base" : "amb@code_human_wander_drinking@male@base";
				_animationName = "static";

				if(stoppedPedTarget.CuffsLocation == ECuffsLocation.Rear)
				{
					_ikOffset = Grabber.IsFemale ? FemaleArrestedGrabIkOffset : MaleArrestedGrabIkOffset;
					_attachOffset = ArrestedAttachOffset;
				}
				else
				{
					_ikOffset = Grabber.IsFemale ? FemaleFrontArrestedGrabIkOffset : MaleFrontArrestedGrabIkOffset;
					_attachOffset = FrontArrestedAttachOffset;
				}

				// forceAttach is needed because _yOffset starts at 0: on flat ground the
				// difference stays 0, and without the flag no attach would happen.
				AttachTargetToGrabber(true);
			}
			else
			{
				_animationDictionary = "rcmnigel1d";
				_animationName = "base_club_shoulder";
				_attachOffset = Grabber.IsFemale ? FemaleAttachOffset : MaleAttachOffset;
				// The non-arrested grab attaches once, with no periodic re-attach, unlike the
				// arrested loop.
				NativeFunctions.AttachEntityToEntityPhysically(Target, Grabber, -1, -1, _attachOffset);
			}

			_isValid = true;
			// _isValid must be true before the fiber starts, or the loop would exit on its first
			// check.
			TaskFiber = GameFiber.StartNew(ProcessCore, "PedGrabTask(" + GetInstanceInfo() + ")");
			AllInstances[Target] = this;

			if(IsPlayerInstance)
			{
				_helpMessage = string.Format(PRSettingsHolder.LSettings.GrabPedInProgress, PRSettingsHolder.ISettings.GetOpenMenuString());

				// Only stopped targets get the extra hint, because only they can be put into a
				// vehicle with the menu key.
				if(PlayerInstance._isStopped)
				{
					_helpMessage += " " + PRSettingsHolder.LSettings.GrabPedInProgressExtra;
				}

				BasicUI.DisplayHelpMessage(_helpMessage, 8000);
			}
		}

		private protected override void ProcessCore()
		{
			if(_isArrested)
			{
				ProcessArrestedGrab();
			}
			else
			{
				ProcessGrab();
			}
		}

		internal override void Stop()
		{
			Stop(false, true, false);
		}

		/// <summary>
		/// ignoreCollisions goes to the detach call; keepPlayerInstance lets the vehicle path stop
		/// the grab while PlayerInstance stays set.
		/// </summary>
		private void Stop(bool ignoreCollisions, bool removeFromCache, bool keepPlayerInstance)
		{
			if(!_isValid)
			{
				return;
			}

			// Cleared first, so the running loop ends and repeated calls return early.
			_isValid = false;
			Info("Stop");
			IsKeybindInputOverriden = false;

			if(removeFromCache)
			{
				AllInstances.Remove(Target);
			}

			if(IsPlayerInstance && !keepPlayerInstance)
			{
				PlayerInstance = null;
			}

			// The grabber is checked with IsAvailable but the target only with Exists, so a dead
			// target is still detached and restored; its tasks and animations are reset only if it
			// is alive.
			if(Grabber.IsAvailable())
			{
				NativeFunctions.SetCanSwitchWeapon(Grabber, true);
				Grabber.Tasks.Clear();
			}

			if(Target.Exists())
			{
				NativeFunctions.DetachEntity(Target, ignoreCollisions, true);

				if(!string.IsNullOrEmpty(_previousWalkStyle))
				{
					Target.MovementAnimationSet = new AnimationSet(_previousWalkStyle);
				}

				NativeFunctions.SetCanSwitchWeapon(Target, true);

				if(!_wasTargetPersistent)
				{
					Target.Dismiss();
				}

				if(Target.IsAlive)
				{
					Target.Tasks.Clear();
					Target.CanPlayAmbientAnimations = true;
					Target.CanPlayGestureAnimations = true;
				}
			}

			// The fiber is aborted last, after all restoration is done.
			TaskFiber.AbortSafe();
		}

		/// <summary>
		/// The grabber plays the shoulder animation on both arms, and the target plays the
		/// still-arm animation on its left arm.
		/// </summary>
		private void ProcessGrab()
		{
			try
			{
				// Grab animations
				AnimationData animDataRight = AnimationData.Create(PlaybackType.SingleAnim, AnimationFilter.Arms,
					0.125f, 0.125f, -1, AnimationFlags.Loop | AnimationFlags.SecondaryTask, IkControlFlags.None);

				GeneralAnimations.LoadDictionary(_animationDictionary);
				animDataRight.Dictionary0 = _animationDictionary;
				animDataRight.Anim0 = _animationName;
				animDataRight.Phase0 = 0f;
				animDataRight.Rate0 = 1f;
				animDataRight.Weight0 = 1f;

				AnimationData animDataLeft = AnimationData.Create(PlaybackType.SingleAnim, AnimationFilter.LeftArm,
					0.125f, 0.125f, -1, AnimationFlags.Loop | AnimationFlags.SecondaryTask, IkControlFlags.None);

				GeneralAnimations.LoadDictionary(StillArmAnimDict);
				animDataLeft.Dictionary0 = StillArmAnimDict;
				animDataLeft.Anim0 = StillArmAnimName;
				animDataLeft.Phase0 = 0f;
				animDataLeft.Rate0 = 1f;
				animDataLeft.Weight0 = 1f;

				while(_isValid)
				{
					// The attachment check also ends the grab when something else detaches the
					// target.
					if(!Grabber.IsAvailable() || !Target.IsAvailable() || Grabber.IsRagdoll || Target.IsRagdoll || !NativeFunctions.IsEntityAttachedToEntity(Target, Grabber))
					{
						if(IsPlayerInstance && !Helper.IsMainPlayerDead)
						{
							BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.LetPedGoResult);
						}

						Stop();
						return;
					}

					Target.Heading = Grabber.Heading;
					// Min and max are both set to the grabber's desired ratio, so the target walks
					// at exactly the grabber's pace, and at 0 when the grabber is stopped.
					float grabberDesiredMoveBlendRatio = Grabber.IsStopped ? 0f : NativeFunctions.GetPedDesiredMoveBlendRatio(Grabber);
					NativeFunctions.SetPedMinMoveBlendRatio(Target, grabberDesiredMoveBlendRatio);
					NativeFunctions.SetPedMaxMoveBlendRatio(Target, grabberDesiredMoveBlendRatio);
					InverseKinematics.SetPedIK(Grabber, EInverseKinematicsBone.RightArm, Target, (int)PedBoneId.LeftUpperArm, RightArmGrabIkOffset,
						EInverseKinematicsFlags.UseAnimationTags, 0, -1);
					InverseKinematics.SetPedIK(Grabber, EInverseKinematicsBone.LeftArm, Target, (int)PedBoneId.LeftUpperArm, LeftArmGrabIkOffset,
						EInverseKinematicsFlags.UseAnimationTags, 0, -1);

					// The animation is re-tasked only when it is not playing, so it is not
					// restarted every frame.
					if(!NativeFunctions.IsEntityPlayingAnim(Grabber, _animationDictionary, _animationName, 3))
					{
						NativeFunctions.TaskScriptedAnimation(Grabber, animDataRight, 0.125f, 0.125f);
					}

					if(!NativeFunctions.IsEntityPlayingAnim(Target, StillArmAnimDict, StillArmAnimName, 3))
					{
						NativeFunctions.TaskScriptedAnimation(Target, animDataLeft, 0.125f, 0.125f);
					}

					// A 100 ms stand-still is renewed each idle frame; it is skipped during
					// vehicle entry so it does not override the enter task.
					if(grabberDesiredMoveBlendRatio == 0f && !_isPutIntoVehicleTaskRunning)
					{
						Target.Tasks.StandStill(100);
					}

					if(IsPlayerInstance)
					{
						HandlePlayerInstanceInput();
					}

					GameFiber.Yield();
				}
			}
			catch(ThreadAbortException)
			{

			}
			catch(Exception ex)
			{
				// The ThreadAbortException raised by the fiber abort is swallowed above; any other
				// exception ends the loop after being logged.
				Logger.LogException(ex, "PedGrabTask.cs: ProcessGrab");
				BasicUI.DisplayErrorNotification();
			}
		}

		private void ProcessArrestedGrab()
		{
			try
			{
				// Arrested grab animations
				AnimationData animDataRight = AnimationData.Create(PlaybackType.SingleAnim, AnimationFilter.RightArm,
					0.125f, 0.125f, -1, AnimationFlags.Loop | AnimationFlags.SecondaryTask, IkControlFlags.None);

				GeneralAnimations.LoadDictionary(_animationDictionary);
				animDataRight.Dictionary0 = _animationDictionary;
				animDataRight.Anim0 = _animationName;
				animDataRight.Phase0 = 0f;
				animDataRight.Rate0 = 1f;
				animDataRight.Weight0 = 1f;

				// Drives a re-attach check every 250 ms.
				Entities.Timer timerAttachReset = new Entities.Timer();

				while(_isValid)
				{
					if(!Grabber.IsAvailable() || !Target.IsAvailable() || Grabber.IsRagdoll || Target.IsRagdoll || !NativeFunctions.IsEntityAttachedToEntity(Target, Grabber))
					{
						if(IsPlayerInstance && !Helper.IsMainPlayerDead)
						{
							BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.LetPedGoResult);
						}

						Stop();
						return;
					}

					if(timerAttachReset.Ago(250))
					{
						// Ensure attachment of target is correct in case of drift or turning on the spot
						AttachTargetToGrabber();
					}

					Target.Heading = Grabber.Heading;
					// Only the right arm uses IK here, with the offset Start chose by cuff
					// location and grabber sex.
					InverseKinematics.SetPedIK(Grabber, EInverseKinematicsBone.RightArm, Target, 61163, _ikOffset,
						EInverseKinematicsFlags.UseAnimationTags, 0, -1);
					float grabberDesiredMoveBlendRatio = NativeFunctions.GetPedDesiredMoveBlendRatio(Grabber);

					if(Grabber.IsStopped)
					{
						grabberDesiredMoveBlendRatio = 0f;
					}

					NativeFunctions.SetPedMinMoveBlendRatio(Target, grabberDesiredMoveBlendRatio);
					NativeFunctions.SetPedMaxMoveBlendRatio(Target, grabberDesiredMoveBlendRatio);
					
					if(!NativeFunctions.IsEntityPlayingAnim(Grabber, _animationDictionary, _animationName, 3))
					{
						NativeFunctions.TaskScriptedAnimation(Grabber, animDataRight, 0.125f, 0.125f);
					}

					if(grabberDesiredMoveBlendRatio == 0f && !_isPutIntoVehicleTaskRunning)
					{
						Target.Tasks.StandStill(100);
					}

					if(IsPlayerInstance)
					{
						HandlePlayerInstanceInput();
					}

					GameFiber.Yield();
				}
			}
			catch(ThreadAbortException)
			{

			}
			catch(Exception ex)
			{
				Logger.LogException(ex, "PedGrabTask.cs: ProcessArrestedGrab");
				BasicUI.DisplayErrorNotification();
			}
		}

		/// <summary>
		/// Example: grabber ground Z 10.0 and target ground Z 10.3 give _yOffset 0.3, which goes
		/// into the offset's Y; with a previous value of 0 the change 0.3 exceeds 0.1, so the
		/// target is re-attached. If either ground lookup fails, _yOffset resets to 0 and the
		/// unmodified offset is used.
		/// </summary>
		private void AttachTargetToGrabber(bool forceAttach = false)
		{
			float? grabberGroundZ = World.GetGroundZ(Grabber.Position, false, false);
			float? targetGroundZ = World.GetGroundZ(Target.Position, false, false);
			Vector3 newAttachOffset = _attachOffset;
			float currentYOffset = _yOffset;

			if(!grabberGroundZ.HasValue || !targetGroundZ.HasValue)
			{
				_yOffset = 0f;
			}
			else
			{
				_yOffset = targetGroundZ.Value - grabberGroundZ.Value;

				// Adjust the Y offset to keep the vertical position consistent
				newAttachOffset = new Vector3(_attachOffset.X, _yOffset, _attachOffset.Z);
			}

			// Re-attach only if the Y offset deviates significantly or on forced attach
			if(forceAttach || Math.Abs(currentYOffset - _yOffset) > 0.1f)
			{
				NativeFunctions.AttachEntityToEntityPhysically(Target, Grabber, -1, -1, newAttachOffset);
			}
		}

		/// <summary>
		/// Shows the let-go message, then stops the player's grab.
		/// </summary>
		private static void ClearPlayerInstance()
		{
			if(PlayerInstance == null)
			{
				return;
			}

			BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.LetPedGoResult);
			PlayerInstance.Stop();
			PlayerInstance = null;
		}

		/// <summary>
		/// Runs every frame of the player's loop, and default player controls are disabled even
		/// when the key is ignored.
		/// </summary>
		private void HandlePlayerInstanceInput()
		{
			Helper.DisableDefaultPlayerControls();

			if(PlayerInstance._isPutIntoVehicleTaskRunning || IsKeybindInputOverriden)
			{
				return;
			}

			if(!PRSettingsHolder.ISettings.IsOpenMenuPressed())
			{
				return;
			}

			// For a target that is not stopped, pressing the key only releases it.
			if(!PlayerInstance._isStopped)
			{
				ClearPlayerInstance();
				return;
			}

			Ped targetPed = PlayerInstance.Target;

			// Needs a car the player is facing within 8 units; otherwise the press releases the
			// target.
			if(!PatrolVehicle.GetClosestPatrolVehiclePlayerIsFacing(out Vehicle veh, 8f, 0.4f, false, true, true) || !veh.IsCar)
			{
				ClearPlayerInstance();
				return;
			}

			// The door closest to the target is used, and its seat is Index - 1; index 0 would map
			// to seat -1, so it is rejected.
			VehDoor vehDoor = veh.GetEnterableDoors(true).GetByShortestDistanceTo(targetPed);

			if(vehDoor == null || vehDoor.Index == 0 || vehDoor.DistanceTo(targetPed) > 1.5f || !veh.IsSeatFree(vehDoor.Index - 1))
			{
				ClearPlayerInstance();
				return;
			}

			// A blocked entry point shows its own message before releasing.
			if(!NativeFunctions.IsEntryPointForSeatClear(veh, targetPed, vehDoor.Index - 1, false))
			{
				BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.GrabPedLetGoDoorBlocked);
				ClearPlayerInstance();
				return;
			}

			PlayerInstance._isPutIntoVehicleTaskRunning = true;

			// A door open less than 0.9 is opened first by the grabber; otherwise entry starts at
			// once on a separate fiber.
			if(vehDoor.AngleRatio < 0.9f)
			{
				MenuHelper.BlockAndExecuteSuspectTask(targetPed, Helper.MainPlayer, "OpenDoorAndMakeTargetEnterVehicle_Player",
					() => PlayerInstance.OpenDoorAndMakeTargetEnterVehicle(vehDoor));
			}
			else
			{
				// Ensure thread continues, even if the player is reacting to a different prompt before initialising the vehicle entry
				GameFiber.StartNew(() => MakeTargetEnterVehicle(vehDoor), "MakeTargetEnterVehicle_Player");
			}
		}

		/// <summary>
		/// The grabber walks the pair beside the door, releases the target, opens the door, gets
		/// out of the way, then hands over to MakeTargetEnterVehicle; every failed check nulls
		/// PlayerInstance for the player's grab.
		/// </summary>
		internal void OpenDoorAndMakeTargetEnterVehicle(VehDoor vehDoor, int waitTimeout = 10000)
		{
			Logger.LogDebug($"PedGrabTask: {nameof(OpenDoorAndMakeTargetEnterVehicle)}: Start ({GetInstanceInfo()}).");

			if(IsPlayerInstance)
			{
				PRTaskController.StartPlayerAbortListener(PRSettingsHolder.LSettings.EnteringVehicle, () =>
				{
					PlayerInstance._isPutIntoVehicleTaskRunning = false;
					BasicUI.DisplayHelpMessage(PlayerInstance._helpMessage, 8000);
				});
			}

			// The spot lies 1.25 units toward the vehicle's rear from the entry position, facing
			// away from the door.
			Vector3 sweetSpot = vehDoor.EntryPosition - (vehDoor.Vehicle.ForwardVector * 1.25f);
			float sweetSpotHeading = MathHelper.ConvertDirectionToHeading(sweetSpot - vehDoor.Position);
			Grabber.Tasks.FollowNavigationMeshToPosition(sweetSpot, sweetSpotHeading, 1f, 0.5f).WaitForCompletion(waitTimeout);

			if(IsPlayerInstance)
			{
				PRTaskController.StopPlayerAbortListener(false);
			}

			GameFiber.Wait(600);

			// Releases the grab but keeps PlayerInstance, so the later steps can still clear it.
			Stop(true, true, true);

			if(!Grabber.IsAvailable() || !Target.IsAvailable())
			{
				if(IsPlayerInstance)
				{
					PlayerInstance = null;
				}

				return;
			}

			Vehicle veh = vehDoor.Vehicle;
			Logger.LogDebug($"PedGrabTask: {nameof(OpenDoorAndMakeTargetEnterVehicle)}: Opening door (Index={vehDoor.Index}, {GetInstanceInfo()}).");

			GameFiber.Wait(500);

			NativeFunctions.TaskTurnToFaceCoord(Target, vehDoor.Position, 1500);
			Grabber.Tasks.EnterVehicle(veh, 12000, vehDoor.Index - 1, 1f, OpenDoorFlags);
			// Waits up to 14 s for the door to reach 0.9 open, or until a ped or the vehicle is
			// gone.
			GameFiber.WaitWhile(() => Grabber.IsAvailable() && Target.IsAvailable() && veh.Exists() && vehDoor.AngleRatio < 0.9f, 14000);

			if(!Grabber.IsAvailable() || !Target.IsAvailable() || !veh.Exists())
			{
				if(IsPlayerInstance)
				{
					PlayerInstance = null;
				}

				return;
			}

			Target.Tasks.Clear();

			if(IsPlayerInstance)
			{
				Logger.LogDebug($"PedGrabTask: {nameof(OpenDoorAndMakeTargetEnterVehicle)}: Waiting until player clears door space.");
				BasicUI.DisplayLoadingMessage(PRSettingsHolder.LSettings.GrabPedMakeSpace, false);
				// Waits up to 20 s for the player to move more than 1.7 units from the door.
				GameFiber.WaitWhile(() => Target.IsAvailable() && veh.Exists() && vehDoor.DistanceSquared(Helper.MainPlayer) < VehDoorDistSq, 20000);
			}
			else
			{
				Logger.LogDebug($"PedGrabTask: {nameof(OpenDoorAndMakeTargetEnterVehicle)}: Waiting until grabber ped clears door space ({GetInstanceInfo()}).");
				Vector3 doorPosition = vehDoor.Position;
				// Chooses the side vector pointing away from the car: a door nearer the right side
				// moves the grabber 2 units along RightVector, and the grabber then faces back
				// toward the door.
				Vector3 directionVec = doorPosition.DistanceSquared(veh.LeftPosition) > doorPosition.DistanceSquared(veh.RightPosition) ? veh.RightVector : -veh.RightVector;
				Vector3 clearPoint = doorPosition + (directionVec * 2f);
				float heading = MathHelper.ConvertDirectionToHeading(-directionVec);
				Grabber.Tasks.GoStraightToPosition(clearPoint, 1f, heading, 0.5f, 15000).WaitForCompletion();

				if(Grabber.IsAvailable())
				{
					Grabber.Tasks.StandStill(-1);
				}
			}

			// Aborts if the grabber is still within 1.7 units of the door, since it would block
			// the target.
			if(!Grabber.IsAvailable() || !Target.IsAvailable() || !veh.Exists() || vehDoor.DistanceSquared(Grabber) < VehDoorDistSq)
			{
				Logger.LogDebug($"PedGrabTask: {nameof(OpenDoorAndMakeTargetEnterVehicle)}: Abort ({GetInstanceInfo()}).");

				if(IsPlayerInstance)
				{
					PlayerInstance = null;
					BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.TaskAborted);
				}

				return;
			}

			Logger.LogDebug($"PedGrabTask: {nameof(OpenDoorAndMakeTargetEnterVehicle)}: End ({GetInstanceInfo()}).");
			MakeTargetEnterVehicle(vehDoor, true);
		}

		private void MakeTargetEnterVehicle(VehDoor vehDoor, bool fromOpeningDoor = false)
		{
			bool isPlayerInstance = false;
			Logger.LogDebug($"PedGrabTask: {nameof(MakeTargetEnterVehicle)}: Start ({GetInstanceInfo()}).");

			if(IsPlayerInstance)
			{
				isPlayerInstance = true;

				// On the direct path the grab is still running, so it is stopped here with
				// PlayerInstance kept.
				if(!fromOpeningDoor)
				{
					// No existing standalone method to halt the grab task for the player without actually permanently stopping it, at this stage
					PlayerInstance.Stop(true, true, true);
				}

				BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.EnteringVehicle);
			}

			if(fromOpeningDoor)
			{
				GameFiber.Wait(500);
			}

			if(IsPlayerInstance)
			{
				PlayerInstance = null;
			}

			if(!Target.IsAvailable() || !vehDoor.Vehicle.Exists())
			{
				Logger.LogDebug($"PedGrabTask: {nameof(MakeTargetEnterVehicle)}: Failed because target or vehicle ceased to exist ({GetInstanceInfo()}).");
				return;
			}

			// The door is held during entry and freed afterwards, or set Damaged if it is damaged.
			vehDoor.SetControl(DoorControl.BlockedShut, 0.99f);
			// Blocks for up to 12 s while the target enters the seat behind the chosen door.
			Target.Tasks.EnterVehicle(vehDoor.Vehicle, 12000, vehDoor.Index - 1, TargetEnterFlags).WaitForCompletion(12000);
			Logger.LogDebug($"PedGrabTask: {nameof(MakeTargetEnterVehicle)}: End ({GetInstanceInfo()}).");

			if(!vehDoor.IsValid())
			{
				return;
			}

			vehDoor.SetControl(vehDoor.IsDamaged ? DoorControl.Damaged : DoorControl.Free, -1f);

			// Only grabs run by other peds close the door afterwards.
			if(!isPlayerInstance)
			{
				vehDoor.Close(false);
			}
		}

		/// <summary>
		/// True only for a ped being grabbed, since the keys are targets.
		/// </summary>
		internal static bool IsPedInGrabTask(Ped ped)
		{
			return AllInstances.ContainsKey(ped);
		}

		internal static void ClearAll()
		{
			Logger.LogDebug("PedGrabTask: Clear all.");

			// Iterates over a copy, because Stop removes entries from AllInstances.
			foreach(PedGrabTask pedGrab in AllInstances.Values.ToList())
			{
				pedGrab.Stop();
			}

			// The player's task is stopped separately in case it is no longer in the dictionary.
			if(PlayerInstance != null && PlayerInstance.IsActive)
			{
				PlayerInstance.Stop();
			}

			PlayerInstance = null;
			AllInstances.Clear();
		}

		private void Info(string status)
		{
			Logger.LogDebug($"PedGrabTask: {status} ({GetInstanceInfo()}).");
		}

		private string GetInstanceInfo()
		{
			if(_grabberModel == null)
			{
				_grabberModel = Grabber.Model.Name;
			}

			if(_targetModel == null)
			{
				_targetModel = Target.Model.Name;
			}

			return $"Grabber={_grabberModel}, Target={_targetModel}";
		}
	}

	#endregion
}
