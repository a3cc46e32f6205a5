/*
 * Lets the player pick world positions by aiming the camera. Each frame the view ray is traced
 * against the world, and the hit point (or the ray's far end on a miss) is dropped to ground
 * height. A preview object or marker then moves there until the player confirms or cancels. The
 * marker pickers block shortcuts and menus while they run and release them again in finally, even
 * after an exception or an aborted fiber. Every picker blocks its caller and yields once per
 * frame.
 */
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Settings;
using RAGENativeUI;
using Rage;
using Rage.Native;
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace PolicingRedefined.Engine.Utility.Helpers
{
	internal static class CameraHelper
	{
		/// <summary>
		/// Casts a ray from the current camera position along its view direction, out to
		/// maxDistance, testing world geometry only.
		/// </summary>
		internal static HitResult GetAimCoords(float maxDistance)
		{
			static HitResult TracePlayerView(float maxTraceDistance, TraceFlags flags)
			{
				Vector3 dir = GetCameraDirection(out Vector3 camPosition);
				Vector3 farPoint = camPosition + (maxTraceDistance * dir);

				return World.TraceLine(camPosition, farPoint, flags);
			}

		 	return TracePlayerView(maxDistance, TraceFlags.IntersectWorld);

		}

		private static readonly Color RedColor = Color.FromArgb(150, Color.Red);
		private static readonly Color GreenColor = Color.FromArgb(150, Color.Green);
		private static readonly Vector3 CircleScale = new(2f, 2f, 2f), CircleSmallScale = new(1f, 1f, 1f);
		private static readonly Vector3 ArrowRot = new(90f, 0f, 0f);
		private static readonly Vector3 ArrowScale = new(1f, 1f, 1f);
		private static readonly Vector3 AimCoordsCamOffset = new(0f, 0f, 1f);

		/// <summary>
		/// On a miss, the point maxDistance along the view ray is used instead; aiming at the sky
		/// with 30 gives a point 30 units out. The ground probe starts 1 unit above the point so a
		/// surface at the hit height is still found, and if no ground is found the raw point is
		/// kept. hitNormal is copied from the trace even when the trace missed.
		/// </summary>
		private static Vector3 GetAimCoordsWithGroundZ(float maxDistance, out Vector3 hitNormal)
		{
			HitResult hit = GetAimCoords(maxDistance);

			Vector3 hitPos = hit.HitPosition;
			if (!hit.Hit)
			{
				Vector3 dir = GetCameraDirection(out Vector3 camOrigin);
				hitPos = camOrigin + (maxDistance * dir);
			}

			Vector3 camPos = hitPos + AimCoordsCamOffset;
			float? groundZ = World.GetGroundZ(camPos, true, true);

			Vector3 pos = hitPos;
			if (groundZ.HasValue)
				pos.Z = groundZ.Value;

			hitNormal = hit.HitNormal;
			return pos;
		}

		internal static bool ChoosePosForVehicle(string vehicleModel, out Location location)
		{
			location = null;

			// The vehicle model is spawned as a plain object at the origin to serve as a preview.
			// If spawning fails, the method returns false with a null location.
			Rage.Object obj = SpawnHelper.SpawnObjectSafe(Vector3.Zero, vehicleModel);

			if (!obj.Exists())
				return false;

			// Collision is turned off so the preview does not collide with anything while it
			// follows the aim, and alpha 160 makes it partly see-through.
			obj.NeedsCollision = false;
			obj.IsCollisionEnabled = false;
			NativeFunctions.SetEntityAlpha(obj, 160, false);

			float heading = obj.Heading;

			// Runs once per frame until Return is pressed. Each frame the object moves to the
			// grounded aim point and is snapped to the ground. Holding Left or Right turns it 5
			// degrees per frame, so a 90 degree turn takes 18 frames. Back deletes the preview and
			// returns false.
			while (!Game.IsKeyDown(Keys.Return))
			{
				Game.DisplayHelp($"Press ~{Keys.Left.GetInstructionalId()}~ and ~{Keys.Right.GetInstructionalId()}~ to rotate the vehicle\n" +
					$"Press ~{Keys.Return.GetInstructionalId()}~ to confirm the location\n" +
					$"Press ~{Keys.Back.GetInstructionalId()}~ to cancel");

				Vector3 pos = GetAimCoordsWithGroundZ(100f, out Vector3 normal);
				obj.Position = pos;
				obj.Rotation = new Rotator(0f, 0f, heading);
				NativeFunctions.SetObjectOnGroundOrObjectProperly(obj);

				if (Game.IsKeyDownRightNow(Keys.Back))
				{
					obj.Delete();
					return false;
				}

				if (Game.IsKeyDownRightNow(Keys.Left))
					heading += 5f;
				else if (Game.IsKeyDownRightNow(Keys.Right))
					heading -= 5f;

				GameFiber.Yield();
			}

			// Position and heading are read back from the object after the native ground snap, and
			// the preview is deleted before the method returns.
			location = new Location(obj.Position, obj.Heading);
			obj.Delete();

			return true;
		}

		/// <summary>
		/// Shows a ground circle for where the ped should stand and an arrow for which way it
		/// should face. It returns false when the open-menu key cancels, reopening the ped menu if
		/// it was closed here and the ped is still available. It also returns false, with a help
		/// message, if the ped stops being available.
		/// </summary>
		internal static bool ChoosePosForPed(StoppedPed ped, out Location location, bool fromMenu = true)
		{
			location = new(Vector3.Zero, 0f);
			PositionMarker circle = null, arrow = null;
			try
			{
				SetBlockKeybindInputs(true);

				if (fromMenu)
					PedStopMenu.Instance.Close();

				circle = new PositionMarker(EMarkerType.Cylinder, Vector3.Zero, Vector3.Zero, Vector3.Zero, CircleScale, GreenColor, checkGroundZ: true);
				arrow = new PositionMarker(EMarkerType.Arrow, Vector3.Zero, Vector3.Zero, ArrowRot, ArrowScale, GreenColor, drawWhileMenuOpen: false);

				circle.Draw();
				arrow.Draw();

				// The arrow's Y rotation holds the chosen heading and starts at the player's
				// heading.
				arrow.Rotation.Y = Helper.MainPlayer.Heading;

				string instructionText = string.Format(PRSettingsHolder.LSettings.ChoosePedPositionDirection,
					  $"~{Keys.Left.GetInstructionalId()}~", $"~{Keys.Right.GetInstructionalId()}~")
					+ string.Format("~n~" + PRSettingsHolder.LSettings.ChoosePedPositionExit, PRSettingsHolder.ISettings.GetOpenMenuString());

				while (!IsEnterPressed() && ped.IsAvailable())
				{
					GameFiber.Yield();

					Game.DisplayHelp(instructionText + string.Format("~n~" + PRSettingsHolder.LSettings.ChoosePedPositionConfirm, GetEnterString()));

					Vector3 pos = GetAimCoordsWithGroundZ(30f, out Vector3 normal);
					circle.Position = pos;

					// The arrow is raised 0.1 above the circle's ground point.
					pos.Z += 0.1f;
					arrow.Position = pos;

					if (Game.IsKeyDownRightNow(Keys.Left))
						arrow.Rotation.Y = MathHelper.RotateHeading(arrow.Rotation.Y, 2f);
					else if (Game.IsKeyDownRightNow(Keys.Right))
						arrow.Rotation.Y = MathHelper.RotateHeading(arrow.Rotation.Y, -2f);

					if (PRSettingsHolder.ISettings.IsOpenMenuPressed())
					{
						circle.Delete();
						arrow.Delete();

						SetBlockKeybindInputs(false);

						if (ped.IsAvailable() && fromMenu)
							PedStopMenu.Instance.Open(ped);

						return false;
					}
				}

				if (!ped.IsAvailable())
				{
					circle.Delete();
					arrow.Delete();

					SetBlockKeybindInputs(false);

					BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.PedDied);

					return false;
				}
				else
				{
					// The ped's heading is the arrow's rotation turned by 180 degrees, so an arrow
					// at 90 yields 270.
					location.Heading = MathHelper.RotateHeading(arrow.Rotation.Y, 180f);
				}

				location.Position = circle.Position;
				circle.Delete();
				arrow.Delete();
				SetBlockKeybindInputs(false);

				return true;
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				// Any other exception is logged and shown as an error notification, then the
				// method falls through to return false after the finally block.
				Logger.LogException(ex, "CameraHelper.cs: ChoosePosForPed");
				BasicUI.DisplayErrorNotification();
			}
			finally
			{
				// The finally block repeats the cleanup so markers are removed and input is
				// unblocked on exception or fiber abort paths too.
				circle?.Delete();
				arrow?.Delete();
				SetBlockKeybindInputs(false);
			}

			return false;
		}

		/// <summary>
		/// Single red marker variant. On confirm it returns true with the grounded aim point. When
		/// the open-menu key cancels, it returns false with Vector3.Zero. Unlike ChoosePosForPed,
		/// it does not reopen the menu it closed.
		/// </summary>
		internal static bool ChoosePosUsingMarker(out Vector3 location, bool fromMenu = true)
		{
			location = Vector3.Zero;
			PositionMarker marker = null;
			try
			{
				SetBlockKeybindInputs(true);

				if (fromMenu)
					PedStopMenu.Instance.Close();

				marker = new PositionMarker(EMarkerType.Cylinder, Vector3.Zero, Vector3.Zero, Vector3.Zero, CircleScale, RedColor, checkGroundZ: true);
				marker.Draw();

				string instructionText = string.Format(PRSettingsHolder.LSettings.ChoosePedPositionExit, PRSettingsHolder.ISettings.GetOpenMenuString());

				while (!IsEnterPressed())
				{
					GameFiber.Yield();

					Game.DisplayHelp(instructionText + string.Format("~n~" + PRSettingsHolder.LSettings.ChoosePedPositionConfirm, GetEnterString()));

					Vector3 pos = GetAimCoordsWithGroundZ(30f, out Vector3 normal);
					marker.Position = pos;

					if (PRSettingsHolder.ISettings.IsOpenMenuPressed())
					{
						marker.Delete();
						SetBlockKeybindInputs(false);
						return false;
					}
				}

				location = marker.Position;
				marker.Delete();
				SetBlockKeybindInputs(false);

				return true;
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, "CameraHelper.cs: ChoosePosUsingMarker");
				BasicUI.DisplayErrorNotification();
			}
			finally
			{
				marker?.Delete();
				SetBlockKeybindInputs(false);
			}

			return false;
		}

		internal static bool ChooseTwoPosUsingMarker(out Vector3 startPos, out Vector3 endPos, float minDistance, float maxDistance)
		{
			startPos = Vector3.Zero;
			endPos = Vector3.Zero;

			PositionMarker circle = null, circle2 = null;

			// Squared bounds let the loop compare DistanceSquared without a square root. For
			// example, min 2 and max 10 give 4 and 100, so an end point 3 away (9) is accepted.
			float minSq = minDistance * minDistance;
			float maxSq = maxDistance * maxDistance;

			// Moves one marker with the aim each frame while the player is on duty and alive. For
			// the second marker only, confirmation is offered strictly between the two distances.
			// Outside that range the marker turns red, a too-close or too-far message replaces the
			// help text, and Enter is ignored. The open-menu key deletes the marker and returns
			// false.
			bool ChooseLocation(PositionMarker marker)
			{
				marker.Draw();

				string instructionText = string.Format(PRSettingsHolder.LSettings.ChoosePedPositionExit, PRSettingsHolder.ISettings.GetOpenMenuString());

				while (EntryPoint.IsOnDuty && !Helper.IsMainPlayerDead)
				{
					GameFiber.Yield();

					bool drawHelp = true;

					Vector3 pos = GetAimCoordsWithGroundZ(30f, out Vector3 normal);
					marker.Position = pos;

					if (marker == circle2) // only circle2 will need to have a min/max distance check
					{
						float distSq = marker.Position.DistanceSquared(circle.Position);

						if (distSq <= minSq)
						{
							marker.Color = RedColor;
							drawHelp = false;
							Game.DisplayHelp(PRSettingsHolder.LSettings.ChoosePedPositionTooClose);
						}
						else if (distSq >= maxSq)
						{
							marker.Color = RedColor;
							drawHelp = false;
							Game.DisplayHelp(PRSettingsHolder.LSettings.ChoosePedPositionTooFar);
						}
						else
						{
							// Reset to green on every in-range frame, because an earlier frame may
							// have turned it red.
							marker.Color = GreenColor;
						}
					}

					if (drawHelp)
					{
						Game.DisplayHelp(instructionText + string.Format("~n~" + PRSettingsHolder.LSettings.ChoosePedPositionConfirm, GetEnterString()));

						if (IsEnterPressed())
						{
							break;
						}
					}

					if (PRSettingsHolder.ISettings.IsOpenMenuPressed())
					{
						SetBlockKeybindInputs(false);
						marker.Delete();
						return false;
					}
				}

				return true;
			}
			try
			{
				SetBlockKeybindInputs(true);

				circle = new PositionMarker(EMarkerType.Cylinder, Vector3.Zero, Vector3.Zero, Vector3.Zero, CircleSmallScale, GreenColor, checkGroundZ: true);
				circle2 = new PositionMarker(EMarkerType.Cylinder, Vector3.Zero, Vector3.Zero, Vector3.Zero, CircleSmallScale, GreenColor, checkGroundZ: true);

				// The first point has to be fixed before the second one, because the second
				// marker's distance check reads circle's position.
				if (!ChooseLocation(circle))
				{
					SetBlockKeybindInputs(false);
					return false;
				}

				startPos = circle.Position;

				// Cancelling the second point also removes the already placed first marker.
				if (!ChooseLocation(circle2))
				{
					circle.Delete();
					SetBlockKeybindInputs(false);
					return false;
				}

				endPos = circle2.Position;

				circle.Delete();
				circle2.Delete();
				SetBlockKeybindInputs(false);

				return true;
			}
			catch (ThreadAbortException)
			{
			}
			catch (Exception ex)
			{
				Logger.LogException(ex, "CameraHelper.cs: ChooseTwoPosUsingMarker");
				BasicUI.DisplayErrorNotification();
			}
			finally
			{
				circle?.Delete();
				circle2?.Delete();
				SetBlockKeybindInputs(false);
			}

			return false;
		}

		private static bool IsEnterPressed()
		{
			// IsKeyDown reports a key pressed this frame rather than one held down, so a single
			// press confirms once. The controller A button also counts.
			return Game.IsKeyDown(Keys.Return) || Game.IsControllerButtonDown(ControllerButtons.A);
		}

		private static string GetEnterString()
		{
			return BasicUI.GetKeybindId(Keys.Return, ControllerButtons.A);
		}

		private static void SetBlockKeybindInputs(bool state)
		{
			// Shortcut blocking and menu blocking always change together.
			Helper.BlockShortcuts = state;
			Helper.BlockAllMenusFromOpening = state;
		}

		/// <summary>
		/// Uses the rendering script camera when one is active. Otherwise pitch, heading and
		/// position are read from three natives. The pitch and heading are added to the player's
		/// rotation, acting as offsets from the player's facing, and the result is turned into a
		/// unit vector.
		/// </summary>
		internal static Vector3 GetCameraDirection(out Vector3 camPosition)
		{
			if (Camera.RenderingCamera)
			{
				camPosition = Camera.RenderingCamera.Position;
				return Camera.RenderingCamera.Direction;
			}

			float pitch = NativeFunction.Natives.x3A6867B4845BEDA2<float>();
			float heading = NativeFunction.Natives.x743607648ADD4587<float>();
			camPosition = NativeFunction.Natives.x14D6F5678D8F1B37<Vector3>();

			return (Helper.MainPlayer.Rotation + new Rotator(pitch, 0f, heading)).ToVector().ToNormalized();
		}
	}
}
