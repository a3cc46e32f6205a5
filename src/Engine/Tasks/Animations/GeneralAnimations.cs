/*
 * Plays short ped animations for traffic-stop interactions: handing over ID or vehicle documents
 * with a prop attached to a hand, radio dispatch requests, pulling someone from a vehicle, taking
 * a ped out to the front or back, and pointing. Most methods block the calling GameFiber with
 * waits, so they must run on a fiber that may yield. Dictionaries go through LoadDictionary first
 * where needed, though some TaskPlayAnim calls play without loading. The vehicle-document path
 * asks GetVehicleDocumentationAnimDict for a dictionary and may start a second fiber that freezes
 * playback at a phase. Each prop is spawned and deleted within the same call.
 */
using LSPD_First_Response.Mod.API;
using LSPD_First_Response.Mod.Menus;

using Rage;
using Rage.Native;

using System;

using PolicingRedefined.API;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Settings;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Modules.PedStop;

namespace PolicingRedefined.Engine.Tasks.Animations
{
	internal static class GeneralAnimations
	{
		#region Fields

		/// <summary>
		/// Hand bone for the ID card in GiveValidIdentificationAnimation; the vehicle-document path
		/// attaches to RightHand instead.
		/// </summary>
		internal const PedBoneId GeneralPropBone = PedBoneId.RightPhHand;
		
		private const string GrabFromVehicleDict = "mini@repair";
		private const string GrabFromVehicleAnim = "fixing_a_ped";

		private const string GiveIdDict = "mp_common";
		private const string GiveIdAnim = "givetake1_a";

		#endregion

		#region Methods

		/// <summary>
		/// Returns at once if the dictionary is already loaded, otherwise requests it and blocks up
		/// to timeout ms. On timeout it returns silently, so callers cannot assume the dictionary
		/// is loaded; PointAtCoordinates checks again for this reason.
		/// </summary>
		internal static void LoadDictionary(string dictionary, int timeout = 5000)
		{
			if (NativeFunction.Natives.HasAnimDictLoaded<bool>(dictionary))
			{
				return;
			}

			NativeFunction.Natives.RequestAnimDict(dictionary);

			GameFiber.WaitUntil(delegate { return NativeFunction.Natives.HasAnimDictLoaded<bool>(dictionary); }, timeout);
		}

		/// <summary>
		/// The player is made unarmed whichever ped animates. The looping clip runs for a fixed
		/// 5000 ms, then all of the ped's tasks are cleared.
		/// </summary>
		internal static void UseTintReaderAnimation(Ped ped)
		{
			PolicingRedefined.Engine.Utility.Helper.MainPlayer.Inventory.GiveNewWeapon("WEAPON_UNARMED", 1, true);

			ped.TaskPlayAnim("anim@amb@clubhouse@tutorial@bkr_tut_ig3@", "machinic_loop_mechandplayer", -1, 1f, -1f, 0f,
				AnimationFlags.UpperBodyOnly | AnimationFlags.SecondaryTask | (AnimationFlags)65536);

			GameFiber.Wait(5000);

			ped.Tasks.Clear();
		}

		/// <summary>
		/// The 500 ms wait lets the radio action start before the notification shows, so the call
		/// blocks for duration plus 500 ms in total. A null requestString only skips the
		/// notification.
		/// </summary>
		internal static void DispatchRequestAnimation(string requestString, int duration)
		{
			Functions.PlayPlayerRadioAction(Functions.GetPlayerRadioAction(), duration);


			GameFiber.Wait(500);

			if (requestString != null)
			{
				Game.DisplayNotification(requestString);
			}

			GameFiber.Wait(duration);
		}
		
		/// <summary>
		/// If BasicInfo yields no identification type, no prop spawns and nothing plays. A driver's
		/// license uses the DL offsets; every other type gets the generic ID card.
		/// </summary>
		internal static void GiveValidIdentificationAnimation(Ped ped, bool preferIdCard)
		{
			EGivenIdentification? identificationType = BasicInfo.GetIdentificationType(ped, preferIdCard);

			if (identificationType is null)
			{
				return;
			}

			Prop idProp;

			if (identificationType == EGivenIdentification.DriversLicense)
			{
				idProp = Prop.DriversLicenseCard();
				
				NativeFunctions.AttachEntityToEntity(idProp.PropObject, ped, ped.GetBoneIndex(GeneralPropBone), PRSettingsHolder.PSettings.DLCardOffset,
					PRSettingsHolder.PSettings.DLCardRotation, false, false, false);
			}
			else
			{
				idProp = Prop.GenericIdentificationCard();
				
				NativeFunctions.AttachEntityToEntity(idProp.PropObject, ped, ped.GetBoneIndex(GeneralPropBone), PRSettingsHolder.PSettings.IdCardOffset,
					PRSettingsHolder.PSettings.IdCardRotation, false, false, false);
			}

			AnimationTask animation = ped.TaskPlayAnim(GiveIdDict, GiveIdAnim, 1f, AnimationFlags.None);

			// Waits until the clip stops or its CurrentTime reaches 1.6, at most 10000 ms, then
			// deletes the card so it vanishes at the handover.
			GameFiber.WaitUntil(delegate { return !animation.IsActive || animation.CurrentTime >= 1.6f; }, 10000);

			idProp.Delete();
		}

		/// <summary>
		/// The prop is attached before any clip starts, and it is deleted after a fixed 1500 ms
		/// whether or not the clip has finished.
		/// </summary>
		internal static void GiveVehicleDocumentationAnimation(Occupant occupant, EGiveDocumentType documentType = EGiveDocumentType.Vehicle, bool playTakeAnim = true)
		{
			Ped ped = occupant.Ped;
			Prop idProp;

			switch (documentType)
			{
				case EGiveDocumentType.Vehicle:
					idProp = Prop.VehicleDocumentation();

					NativeFunctions.AttachEntityToEntity(idProp.PropObject, ped, ped.GetBoneIndex(PedBoneId.RightHand), PRSettingsHolder.PSettings.VehicleDocumentOffset,
						PRSettingsHolder.PSettings.VehicleDocumentRotation, false, false, false);
					break;

				case EGiveDocumentType.Id:
					idProp = Prop.GenericIdentificationCard();

					NativeFunctions.AttachEntityToEntity(idProp.PropObject, ped, ped.GetBoneIndex(PedBoneId.RightHand), PRSettingsHolder.PSettings.VehicleIdCardOffset,
						PRSettingsHolder.PSettings.VehicleIdCardRotation, false, false, false);
					break;

				// License and any unlisted value fall through to the driver's license card.
				case EGiveDocumentType.License:
				default:
					idProp = Prop.DriversLicenseCard();

					NativeFunctions.AttachEntityToEntity(idProp.PropObject, ped, ped.GetBoneIndex(PedBoneId.RightHand), PRSettingsHolder.PSettings.VehicleDLCardOffset,
						PRSettingsHolder.PSettings.VehicleDLCardRotation, false, false, false);
					break;
			}

			if (playTakeAnim)
			{
				// The player turns toward the occupant, and the 500 ms wait lets that turn begin
				// before either clip starts.
				NativeFunctions.TaskTurnToFaceEntity(Helper.MainPlayer, ped, 1500);

				GameFiber.Wait(500);
			}

			// One side result chooses both the l or r clip and, through the helper, the dictionary
			// and any hold phase.
			bool isLeftSide = occupant.Vehicle.GetEntitySideOfVehicle() == Occupant.ESideOfVehicle.LeftSide; // True for leftside
			string clipName = isLeftSide ? "intro_90l" : "intro_90r";
			string animDict = GetVehicleDocumentationAnimDict(occupant.Vehicle, occupant, isLeftSide, out float? phaseToHoldAt);

			LoadDictionary(animDict);

			// StayInEndFrame keeps the final pose until ClearSecondary at the end releases it.
			AnimationTask animation = ped.TaskPlayAnim(animDict, clipName, 1f, -1f, AnimationFlags.StayInEndFrame | AnimationFlags.UpperBodyOnly | AnimationFlags.SecondaryTask, 0f);

			if (playTakeAnim)
			{
				Helper.MainPlayer.TaskPlayAnim(GiveIdDict, "givetake2_a", 2f, 2f, AnimationFlags.UpperBodyOnly, 0f);
			}

			if (phaseToHoldAt != null)
			{
				// Each tick this fiber clamps playback back to the hold phase while on duty, the
				// ped is available and the clip plays. With 0.7, a ratio of 0.72 is reset to 0.7.
				// The fiber ends once ClearSecondary stops the clip.
				GameFiber.StartNew(delegate
				{
					while (EntryPoint.IsOnDuty && ped.IsAvailable() && animation.IsPlaying)
					{
						GameFiber.Yield();

						if (animation.CurrentTimeRatio >= phaseToHoldAt)
						{
							animation.CurrentTimeRatio = phaseToHoldAt.Value;
						}
					}
				});
			}

			GameFiber.Wait(1500);

			idProp.Delete();

			if (playTakeAnim)
			{
				Helper.MainPlayer.Tasks.Clear();
			}

			// Clearing is skipped for an unavailable ped; the player's tasks were already cleared
			// above.
			if (!ped.IsAvailable())
			{
				return;
			}

			ped.Tasks.ClearSecondary();
		}

		/// <summary>
		/// Blocks for duration ms and then clears all the ped's tasks. This overload and the next
		/// play the clip without calling LoadDictionary.
		/// </summary>
		internal static void GrabFromVehicle(Ped ped, int duration, bool unequipWeapon = true)
		{
			if (unequipWeapon)
			{
				Helper.MainPlayer.Inventory.GiveNewWeapon("WEAPON_UNARMED", 1, true);
			}

			ped.TaskPlayAnim(GrabFromVehicleDict, GrabFromVehicleAnim, -1, 1f, -1f, 0f, AnimationFlags.None);

			GameFiber.Wait(duration);

			ped.Tasks.Clear();
		}
		
		/// <summary>
		/// Non-blocking variant: returns the looping AnimationTask, and the caller must stop it.
		/// </summary>
		internal static AnimationTask GrabFromVehicle(Ped ped, bool unequipWeapon = true)
		{
			if (unequipWeapon)
			{
				Helper.MainPlayer.Inventory.GiveNewWeapon("WEAPON_UNARMED", 1, true);
			}

			return ped.TaskPlayAnim(GrabFromVehicleDict, GrabFromVehicleAnim, -1, 1f, -1f, 0f, AnimationFlags.None);
		}
		
		/// <summary>
		/// Loads the dictionary, plays at rate speed, using blend for both blend-in and blend-out,
		/// and returns the running task looked up by its name.
		/// </summary>
		internal static Task GrabFromVehicle(Ped ped, float speed, float blend, bool unequipWeapon = true)
		{
			if (unequipWeapon)
			{
				Helper.MainPlayer.Inventory.GiveNewWeapon("WEAPON_UNARMED", 1, true);
			}

			LoadDictionary(GrabFromVehicleDict);

			AnimationData animData = AnimationData.Create(PlaybackType.SingleAnim, AnimationFilter.All, blend, blend, -1, AnimationFlags.None, IkControlFlags.None);

			animData.Anim0 = GrabFromVehicleAnim;
			animData.Dictionary0 = GrabFromVehicleDict;
			animData.Phase0 = 0f;
			animData.Rate0 = speed;
			animData.Weight0 = 1f;

			NativeFunctions.TaskScriptedAnimation(ped, animData, blend, blend);

			return Task.GetTask(ped, "TASK_SCRIPTED_ANIMATION");
		}

		/// <summary>
		/// Plays the exit clip backward: Phase0 1.0 with Rate0 -speed starts at the end and runs
		/// toward the start, so speed 1 gives rate -1. Tasks are not cleared after the wait.
		/// </summary>
		internal static void TakeOutFromPedFront(Ped ped, int duration = 3500, float speed = 1f)
		{
			LoadDictionary("amb@medic@standing@timeofdeath@exit");

			AnimationData animData = AnimationData.Create(PlaybackType.SingleAnim, AnimationFilter.All, 0.5f, 0.5f, -1, AnimationFlags.None, IkControlFlags.None);

			animData.Anim0 = "exit";
			animData.Dictionary0 = "amb@medic@standing@timeofdeath@exit";
			animData.Phase0 = 1.0f;
			animData.Rate0 = -speed;
			animData.Weight0 = 1f;

			NativeFunctions.TaskScriptedAnimation(ped, animData, 0.5f, 0.5f);

			GameFiber.Wait(duration);
		}

		/// <summary>
		/// Upper-body filter without the left arm, forward at rate 1. The ped keeps the task after
		/// the wait.
		/// </summary>
		internal static void TakeOutFromPedBack(Ped ped, int duration = 2500)
		{
			LoadDictionary("reaction@intimidation@1h");

			AnimationData animData = AnimationData.Create(PlaybackType.SingleAnim, AnimationFilter.UpperbodyFeathered_NoLeftArm, 0.25f, 0.25f, -1, AnimationFlags.None, IkControlFlags.None);

			animData.Anim0 = "intro";
			animData.Dictionary0 = "reaction@intimidation@1h";
			animData.Phase0 = 0f;
			animData.Rate0 = 1f;
			animData.Weight0 = 1f;

			NativeFunctions.TaskScriptedAnimation(ped, animData, 0.25f, 0.25f);

			GameFiber.Wait(duration);
		}

		/// <summary>
		/// Blocks about 3500 ms for the front take-out, optionally stops the player abort listener,
		/// then, only if the ped is still available, blocks 3000 ms more grabbing and clearing
		/// tasks.
		/// </summary>
		internal static void PutFromPedIntoVehicle(Ped ped, bool abortPlayerListener = false)
		{
			TakeOutFromPedFront(ped);

			if (abortPlayerListener)
			{
				PRTaskController.StopPlayerAbortListener(false);
			}

			if (!ped.IsAvailable())
			{
				return;
			}

			GrabFromVehicle(ped, 3000, true);
		}

		internal static void PointAtCoordinates(this Ped ped, Vector3 location, int duration)
		{
			LoadDictionary("anim@mp_point");

			// Checked again because LoadDictionary can time out without loading.
			if (NativeFunction.Natives.HasAnimDictLoaded<bool>("anim@mp_point"))
			{
				Logger.LogDebug("PointAtLocation - Loaded animations");
			}
			else
			{
				Logger.LogDebug("PointAtLocation - Could not load animations");

				return;
			}

			NativeFunction.Natives.x2D537BA194896636(ped, "task_mp_pointing", 0.6f, false, "anim@mp_point", 24);

			// Runs for duration ms, recomputing each tick the heading and pitch toward the
			// location.
			GameFiber pointFiber = GameFiber.ExecuteNewFor(delegate
			{
				Vector3 direction = Vector3.Subtract(ped.Position, location);

				float heading = MathHelper.ConvertDirectionToHeading(direction);

				// The heading becomes relative to the ped's facing and is scaled to a fraction:
				// ped heading 90 and target heading 30 give 60, then 60/360 ≈ 0.167.
				heading = ped.Heading - heading;

				heading = MathHelper.NormalizeHeading(heading);

				heading /= 360;

				float heightDifference = Math.Abs(ped.Position.Z - location.Z);

				float distance = ped.DistanceTo(location);

				// Clamped so the arcsine below never divides by zero when the ped stands on the
				// point.
				if (distance <= 0.1f)
				{
					distance = 0.1f;
				}

				double angle = Math.Asin(heightDifference / distance);

				angle *= (180 / Math.PI);

				// Pitch centres on 0.5 and shifts by angle/180, down when the ped is higher.
				// Height 1 and distance 2 give asin(0.5)=30°, so a lower target yields 0.5−0.167 ≈
				// 0.333.
				float pitch = (float)(0.5 + ((ped.Position.Z > location.Z ? -angle : angle) / 180));

				NativeFunction.Natives.xD5BB4025AE449A4E(ped, "Pitch", pitch);
				NativeFunction.Natives.xD5BB4025AE449A4E(ped, "Heading", heading);
				NativeFunction.Natives.xB0A6CFD2C69C1088(ped, "isBlocked", false);
				NativeFunction.Natives.xB0A6CFD2C69C1088(ped, "isFirstPerson", false);
			}, duration);

			// Stops early once the ped is unavailable or IsPedArmed(ped, 7) is true. Secondary
			// tasks are cleared before the fiber is aborted.
			GameFiber.WaitWhile(delegate { return pointFiber.IsAlive && ped.IsAvailable() && !NativeFunctions.IsPedArmed(ped, 7); });

			ped.Tasks.ClearSecondary();
			pointFiber.AbortSafe();
		}

		/// <summary>
		/// Quads and bikes choose front or rear by whether the seat is -1, and bicycles use one
		/// dictionary. Otherwise it chooses by seat, by the occupant's side and by isLeftSide, and
		/// sets phaseToHoldAt 0.7 only when the ps dictionary is returned with isLeftSide false.
		/// </summary>
		private static string GetVehicleDocumentationAnimDict(Vehicle vehicle, Occupant occupant, bool isLeftSide, out float? phaseToHoldAt)
		{
			phaseToHoldAt = null;

			if (vehicle.IsQuadBike || vehicle.IsAmphibiousQuadBike)
			{
				if (occupant.SeatIndex != -1)
				{
					return "veh@drivebybike@quad@rear@1h";
				}

				return "veh@drivebybike@quad@front@1h";
			}

			if (vehicle.IsBike)
			{
				if (occupant.SeatIndex != -1)
				{
					return "veh@drivebybike@dirt@rear@1h";
				}

				return "veh@drivebybike@dirt@front@1h";
			}

			if (vehicle.IsBicycle)
			{
				return "veh@drivebybicycle@bmx@1h";
			}

			// Driver with isLeftSide false returns veh@drivebystd_ps held at 0.7, while seat 0
			// with isLeftSide true returns the same dictionary without a hold.
			switch (occupant.SeatIndex)
			{
				case -1: // Driver
					if (isLeftSide)
					{
						return "veh@drivebystd_ds";
					}

					phaseToHoldAt = 0.7f;

					return "veh@drivebystd_ps";

				case 0: // Passenger
					return isLeftSide ? "veh@drivebystd_ps" : "veh@drivebystd_ds";

				default:
					switch (occupant.SideOfVehicle)
					{
						case Occupant.ESideOfVehicle.LeftSide:
							if (isLeftSide)
							{
								return "veh@drivebystd_ds";
							}
							else
							{
								phaseToHoldAt = 0.7f;

								return "veh@drivebystd_ps";
							}

						default:
							return isLeftSide ? "veh@drivebystd_ps" : "veh@drivebystd_ds";
					}
			}
		}

		#endregion

		/// <summary>
		/// Selects the prop and the offset and rotation settings in
		/// GiveVehicleDocumentationAnimation.
		/// </summary>
		internal enum EGiveDocumentType
		{
			Vehicle,
			Id,
			License
		}
	}
}
