using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;
using RAGENativeUI;
using RAGENativeUI.PauseMenu;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PolicingRedefined.Engine.Natives;

namespace PolicingRedefined.Interaction.Modules.General
{
	/// <summary>
	/// Traffic cones
	/// </summary>
	internal static class Cones
	{
		/// <summary>
		/// Holds cones the player is "holding"
		/// </summary>
		internal static Prop ConeInHand;

		/// <summary>
		/// The marker when holding cones
		/// </summary>
		internal static EntityMarker ConeMarker;

		/// <summary>
		/// The list of all spawned cones
		/// </summary>
		internal static readonly List<Prop> ConeList = new List<Prop>();

		/// <summary>
		/// Will be true if the player is holding cones and currently using them
		/// </summary>
		internal static bool ConesEquipped;

		/// <summary>
		/// Process for the current fiber that should trigger the end of it self/this process if terminated, like for example, when the player dies
		/// </summary>
		internal static GameFiber ProcessFiber;

		/// <summary>
		/// Equips cones
		/// </summary>
		internal static void EquipCones()
		{
			ConesEquipped = true;
			GeneralAnimations.GrabFromVehicle(Helper.MainPlayer, true);
			GameFiber.Wait(2000);
			ConeInHand = Prop.TrafficCone();
			ConeInHand.PropObject.AttachTo(Helper.MainPlayer, Helper.MainPlayer.GetBoneIndex(PedBoneId.RightHand), new Vector3(0.38f, -0.53f, -0.02f), new Rotator(0f, -90f, -60f));
			Helper.MainPlayer.Tasks.Clear();
			GameFiber.Wait(500);
			StartWalkingWithConesAnimation();
			ProcessFiber = GameFiber.StartNew(PlaceConeProcess);
		}

		/// <summary>
		/// The process for placing cones while on duty
		/// </summary>
		internal static void PlaceConeProcess()
		{
			void PlaceCone()
			{
				Helper.MainPlayer.Tasks.Clear();

				Helper.MainPlayer.TaskPlayAnim("anim@narcotics@trash",
							"drop_front",
							2f,
							AnimationFlags.None).WaitForCompletion(10000);

				SpawnCone(Helper.MainPlayer.GetOffsetPosition(new Vector3(0.25f, 0.5f, 0f)),
					Helper.MainPlayer.Heading);
			}

			void RemoveCone()
			{
				if (ConeList.Count == 0)
					return;

				Helper.MainPlayer.Tasks.Clear();

				Helper.MainPlayer.TaskPlayAnim("anim@narcotics@trash",
							"drop_front",
							2f,
							AnimationFlags.None).WaitForCompletion(10000);

				DeleteNearestCone();
			}

			ConeMarker = EntityMarker.ArrowDown(Helper.MainPlayer, Color.Yellow, false,
				addOffset: new Vector3(0.25f, 0.5f, -0.75f));
			ConeMarker.UseAbovePosition = false;
			ConeMarker.Draw();

			BasicUI.DisplayHelpMessage($"Press ~{Keys.Return.GetInstructionalId()}~ to place a cone\n" +
			                           $"Press ~{Keys.Back.GetInstructionalId()}~ to remove the nearest cone");

			while (EntryPoint.IsOnDuty && ConesEquipped)
			{
				GameFiber.Yield();
				if (!UIMenu.IsAnyMenuVisible && !TabView.IsAnyPauseMenuVisible && Game.IsKeyDown(Keys.Return))
				{
					PlaceCone();
					StartWalkingWithConesAnimation();
				}

				if (!UIMenu.IsAnyMenuVisible && !TabView.IsAnyPauseMenuVisible && Game.IsKeyDown(Keys.Back))
				{
					RemoveCone();
					StartWalkingWithConesAnimation();
				}
			}
		}

		// ReSharper disable once IdentifierTypo
		internal static void StartWalkingWithConesAnimation()
		{
			var animationData = AnimationData.Create(
				PlaybackType.SingleAnim,
				AnimationFilter.RightArm,
				0.125f,
				0.125f,
				-1,
				AnimationFlags.SecondaryTask | AnimationFlags.Loop,
				IkControlFlags.None
			);

			GeneralAnimations.LoadDictionary("anim@heists@narcotics@trash");

			animationData.Dictionary0 = "anim@heists@narcotics@trash";
			animationData.Anim0 = "idle";

			NativeFunctions.TaskScriptedAnimation(Helper.MainPlayer, animationData, 0.125f, 0.125f);
		}


		/// <summary>
		/// Unequips the cones
		/// </summary>
		internal static void UnequipCones()
		{
			ConesEquipped = false;
			ConeMarker.Delete();
			Helper.MainPlayer.Tasks.Clear();
			GeneralAnimations.GrabFromVehicle(Helper.MainPlayer, true);
			GameFiber.Wait(1000);
			ConeInHand.Delete();
			GameFiber.Wait(1000);
			Helper.MainPlayer.Tasks.Clear();
		}

		/// <summary>
		/// Places a cone
		/// </summary>
		/// <param name="position">Spawn position</param>
		/// <param name="heading">Spawn heading</param>
		internal static void SpawnCone(Vector3 position, float heading)
		{
			var cone = Prop.TrafficCone();
			ConeList.Add(cone);
			cone.PropObject.Position = position;
			cone.PropObject.Heading = heading;
			NativeFunctions.SetObjectOnGroundOrObjectProperly((Rage.Object)cone);
			cone.PropObject.IsPositionFrozen = true;
		}

		/// <summary>
		/// Deletes the nearest cone
		/// </summary>
		internal static void DeleteNearestCone()
		{
			var cone = ConeList.GetByShortestDistanceTo(Helper.MainPlayer);
			ConeList.Remove(cone);
			cone.Delete();
		}

		/// <summary>
		/// Deletes all cones spawned by the player
		/// </summary>
		/// <param name="includeConeInHand">Specifies whether the cone in the hands should be deleted.</param>
		internal static void DeleteAllCones(bool includeConeInHand = false)
		{
			if (includeConeInHand)
				ConeInHand.Delete();

			foreach (var cone in ConeList)
			{
				cone.Delete();
			}

			ConeList.Clear();
		}
	}
}
