using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Rage;
using Rage.Exceptions;
using PolicingRedefined.Backup;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using CommonDataFramework.API;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Settings;

namespace PolicingRedefined.Interaction.Modules.General
{
	/// <summary>
	/// Peds are rolled as drunk or high on two fibers that each run while on duty. Both fibers pick
	/// from the same pool and exclude peds already in either collection, so a ped is never made
	/// both drunk and high.
	/// </summary>
	internal static class AmbientUnderInfluenceController
	{
		#region Variables

		/// <summary>
		/// The max random ped distance. Squared for performance
		/// </summary>
		private const float MaxRandomPedDistSq = 130 * 130;

		/// <summary>
		/// The min random ped distance. Squared for performance
		/// </summary>
		private const float MinRandomPedDistSq = 30 * 30;

		/// <summary>
		/// Peds with ambient drunkenness tasks. <see cref="Rage.Ped"/> key holds the <see cref="Rage.GameFiber"/> value when ambiently drunk. <br />
		/// The <see cref="Rage.GameFiber"/> <em>MAY</em> be <see langword="null"/> if not under the influence.
		/// </summary>
		private static Dictionary<Ped, GameFiber> _pedsAmbientlyDrunk;

		/// <summary>
		/// Peds that are ambiently high
		/// </summary>
		private static List<Ped> _pedsAmbientlyHigh;

		/// <summary>
		/// Ambient drunk peds process
		/// </summary>
		private static GameFiber _ambientDrunkPedsProcess;

		/// <summary>
		/// Ambient high peds process
		/// </summary>
		private static GameFiber _ambientHighPedsProcess;

		#endregion

		#region Methods

		/// <summary>
		/// Checks whether a ped is available for ambient drunken tasks
		/// </summary>
		/// <param name="ped">The ped to check</param>
		/// <returns><see langword="true" /> if the ped is available for ambient drunk tasks, otherwise <see langword="false" /></returns>
		private static bool IsPedAvailableForAmbientDrunkTasks(Ped ped) => ped.IsAvailable() && !ped.IsPersistent && (!_pedsAmbientlyDrunk.TryGetValue(ped, out var drunkFiber) || (drunkFiber != null && drunkFiber == GameFiber.CurrentFiber)) && !_pedsAmbientlyHigh.Contains(ped) && !BackupController.IsPedBackupPed(ped) && !ped.IsPedALspdfrCop();

		/// <summary>
		/// Called when the plugin is initialized
		/// </summary>
		internal static void Initialize()
		{
			_pedsAmbientlyDrunk = new Dictionary<Ped, GameFiber>(PRSettingsHolder.ISettings.AmbientMaxDrunkPeds);
			_pedsAmbientlyHigh = new List<Ped>(PRSettingsHolder.ISettings.AmbientMaxHighPeds);

			GameFiber.StartNew(delegate
			{
				// Let's wait for CDF first before running, shall we?
				GameFiber.WaitUntil(CDFFunctions.IsPluginReady, 30000);

				Logger.LogDebug("Initialized: " + nameof(AmbientUnderInfluenceController) + ".");

				// A maximum of zero never starts the process, so its fiber field stays null.
				if (PRSettingsHolder.ISettings.AmbientMaxDrunkPeds > 0)
					_ambientDrunkPedsProcess = GameFiber.StartNew(AmbientDrunkProcess);

				if (PRSettingsHolder.ISettings.AmbientMaxHighPeds > 0)
					_ambientHighPedsProcess = GameFiber.StartNew(AmbientOnDrugsProcess);
			});
		}

		/// <summary>
		/// Called when the user is off-duty or IRL, so end all processes
		/// </summary>
		internal static void Clear()
		{
			_ambientDrunkPedsProcess.AbortSafe();
			_ambientHighPedsProcess.AbortSafe();

			if (_pedsAmbientlyDrunk != null)
				foreach (var keyValue in _pedsAmbientlyDrunk)
				{
					// Values are null for drunk peds that were not given tasks.
					keyValue.Value.AbortSafe();
				}

			_pedsAmbientlyDrunk?.Clear();
			_pedsAmbientlyHigh?.Clear();

			Logger.LogDebug(nameof(AmbientUnderInfluenceController) + ": Cleared.");
		}

		/// <summary>
		/// The process for ambient on-drugs peds
		/// </summary>
		private static void AmbientOnDrugsProcess()
		{
			while (EntryPoint.IsOnDuty)
			{
				// The settings are in seconds and the upper bound is exclusive, so a min of 30 and
				// a max of 60 waits 30 to 59 s. A min above the max makes Random.Next throw.
				GameFiber.Wait(Helper.Rndm.Next(PRSettingsHolder.ISettings.MinTimeBetweenNewPed,
								PRSettingsHolder.ISettings.MaxTimeBetweenNewPed) *
							   1000);

				if (_pedsAmbientlyHigh.Count != 0)
				{
					// The loop walks backwards so that RemoveAt does not shift the unvisited items
					// and skip one.
					for (var i = _pedsAmbientlyHigh.Count - 1; i >= 0; i--)
					{
						if (!_pedsAmbientlyHigh[i].IsAvailable())
							_pedsAmbientlyHigh.RemoveAt(i);
					}
				}

				// GetRandomPed uses the drunk availability check, which also rejects peds that are
				// already high or drunk. A drunk ped entered with a null fiber is never eligible
				// again.
				if (_pedsAmbientlyHigh.Count < PRSettingsHolder.ISettings.AmbientMaxHighPeds && GetRandomPed(out var ped))
				{
					Logger.LogDebug($"Setting '{ped.Model.Name}' as high.");
					var pedData = PedRuntimeDataController.GetPedRuntimeData(ped);
					DrugIntoxication.SetPedHigh(ped);
					// The resistance chance rises by 10 each time a ped is picked; no cap is
					// applied here.
					pedData.SetResistanceChance(pedData.ResistanceData.Chance + 10);
					_pedsAmbientlyHigh.Add(ped);
				}
			}
		}

		/// <summary>
		/// The ambient drunk peds process
		/// </summary>
		private static void AmbientDrunkProcess()
		{
			while (EntryPoint.IsOnDuty)
			{
				GameFiber.Wait(Helper.Rndm.Next(PRSettingsHolder.ISettings.MinTimeBetweenNewPed, PRSettingsHolder.ISettings.MaxTimeBetweenNewPed) *
							   1000);

				if (_pedsAmbientlyDrunk.Count != 0)
				{
					// We must create a duplicate in order to modify the collection as we enumerate it
					foreach (var keyValue in _pedsAmbientlyDrunk.ToArray())
					{
						// Dropping unavailable peds aborts their fiber and frees a slot under the
						// maximum.
						if (!keyValue.Key.IsAvailable())
						{
							keyValue.Value.AbortSafe();
							_pedsAmbientlyDrunk.Remove(keyValue.Key);
						}
					}
				}

				// Peds entered with a null fiber still count toward AmbientMaxDrunkPeds until they
				// become unavailable.
				if (_pedsAmbientlyDrunk.Count < PRSettingsHolder.ISettings.AmbientMaxDrunkPeds && GetRandomPed(out var ped))
				{
					Logger.LogDebug($"Setting '{ped.Model.Name}' as drunk.");
					var pedData = PedRuntimeDataController.GetPedRuntimeData(ped);
					Drunk.SetPedDrunk(ped);
					pedData.SetResistanceChance(pedData.ResistanceData.Chance + 10);

					try
					{
						if (Helper.GetRandomChance(Drunk.GetAmbientTasksChance(pedData.AlcoholIntoxicationInBAC)))
						{
							Logger.LogDebug($"Giving '{ped.Model.Name}' ambient drunk tasks.");
							_pedsAmbientlyDrunk.Add(ped, PedDrunkProcess(ped));
						}
						else
						{
							// Add it to the dictionary so as to not trigger another chance to get non-existent
							// tasks added to the collection later in the next pass
							_pedsAmbientlyDrunk.Add(ped, null);
						}

					}
					catch (ThreadAbortException)
					{
						// Deliberately left blank to pass gracefully and end the process
					}
					catch (InvalidHandleableException)
					{
						Logger.LogWarn($"Failed to give a ped ambient drunk tasks. Skipping...");
					}
					catch (Exception e)
					{
						Logger.LogException(e, $"{nameof(AmbientUnderInfluenceController)}: {nameof(AmbientDrunkProcess)}");
						BasicUI.DisplayErrorNotification();
					}
				}
			}
		}

		/// <summary>
		/// Gets whether a ped is doing ambient drunk tasks
		/// </summary>
		/// <param name="ped">The ped to check</param>
		/// <returns><see langword="true" /> if the ped is doing ambient drunk tasks, otherwise <see langword="false" /></returns>
		internal static bool IsAmbientDrunkPedTasksRunning(Ped ped) => _pedsAmbientlyDrunk.TryGetValue(ped, out var gameFiber) && gameFiber is { IsAlive: true };

		/// <summary>
		/// The process for ambient drunk peds
		/// </summary>
		/// <param name="ped">The ped</param>
		/// <returns>The ped's GameFiber</returns>
		private static GameFiber PedDrunkProcess(Ped ped) => GameFiber.StartNew(delegate
		{
			// Inside its own fiber the ped still passes the availability check. This is because a
			// ped whose stored fiber is the current fiber is let through. For any other caller, a
			// ped already in the drunk dictionary is rejected.
			if (IsPedAvailableForAmbientDrunkTasks(ped))
				Logger.LogDebug($"Starting ped drunk process for '{ped.Model.Name}'.");

			// The loop ends once the ped is stopped or arrested. The fiber then stops being alive,
			// so IsAmbientDrunkPedTasksRunning returns false for that ped.
			while (IsPedAvailableForAmbientDrunkTasks(ped) && !PedStopController.IsPedStopped(ped) && !PedStopController.IsPedGettingArrested(ped))
			{
				GameFiber.Yield();

				if (IsPedAvailableForAmbientDrunkTasks(ped) && ped.IsInAnyVehicle(false))
				{
					Logger.LogDebug($"Making '{ped.Model.Name}' swerve.");
					// Each maneuver lasts 2000 ms and is awaited for up to 10 s before the ped
					// swerves back.
					ped.Tasks.PerformDrivingManeuver(ped.CurrentVehicle, VehicleManeuver.SmallAdjustmentToTheLeft, 2000)
						.WaitForCompletion(10000);

					if (IsPedAvailableForAmbientDrunkTasks(ped) && ped.IsInAnyVehicle(false))
					{
						ped.Tasks.PerformDrivingManeuver(ped.CurrentVehicle, VehicleManeuver.SmallAdjustmentToTheRight, 2000)
							.WaitForCompletion(10000);
					}
				}
				else if (IsPedAvailableForAmbientDrunkTasks(ped))
				{
					Logger.LogDebug($"Making '{ped.Model.Name}' ragdoll and fall.");

					// GetGroundZ can return null, so the ped's own Z is used as the fall height
					// instead.
					var groundZ = World.GetGroundZ(ped.Position, false, false) ?? ped.Position.Z;

					// Undodgeable due to how big the fall radius is + the plethora of unforseeable points this could occur
					NativeFunctions.SetPedToRagdollWithFall(ped, 1000, 6000, ped.Direction, groundZ);
				}

				// The ped waits 20 to 59 s between drunk tasks.
				GameFiber.Wait(Helper.Rndm.Next(20, 60) * 1000);
			}
		}, $"PedDrunkProcess - Ped: {ped.Model.Name}");

		/// <summary>
		/// Checks whether there is a random ped that is eligible to become ambiently influenced
		/// </summary>
		/// <param name="ped">The ped, if found</param>
		/// <returns><see langword="true" /> if a ped was found, otherwise <see langword="false" /></returns>
		private static bool GetRandomPed(out Ped ped)
		{
			// The ped must be within a band of 30 to 130 units from the player, compared squared
			// as 900 to 16900.
			var realPeds = World.GetAllPeds().Where(p =>
			{
				var distSq = p.DistanceSquared(Helper.MainPlayer);
				return distSq <= MaxRandomPedDistSq && distSq >= MinRandomPedDistSq && IsPedAvailableForAmbientDrunkTasks(p);
			}).ToArray();

			if (realPeds.Length != 0)
			{
				ped = realPeds.Random();
				return true;
			}

			// With no eligible ped nearby, the out value is null and the caller adds nothing this
			// pass.
			ped = null;
			return false;
		}

		#endregion
	}
}
