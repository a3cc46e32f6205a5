/*
 * Measures a vehicle's window tint for the player and shows the result as a percentage
 * notification. UseTintReader plays the reader animation, then shows the tint value stored in the
 * vehicle's runtime data. GetTintVlt turns a tint level into a visible light transmittance value,
 * either from the vehicle's diffuse tint alpha or as a random number from a range set in the
 * settings.
 */
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Hooking;
using PolicingRedefined.Engine.Natives;
using System;
using PolicingRedefined.Engine.Natives.Enums;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Interaction.Assets.VehicleAttributes;
using PolicingRedefined.Settings;
using Rage;

namespace PolicingRedefined.Interaction.Modules.General
{
	/// <summary>
	/// Window tint reader handler
	/// </summary>
	internal static class TintReader
	{
		/// <summary>
		/// Uses the tint reader on the specified vehicle
		/// </summary>
		/// <param name="veh">The vehicle</param>
		internal static void UseTintReader(Vehicle veh)
		{
			BasicUI.DisplayLoadingMessage(PRSettingsHolder.LSettings.CheckingWindowTint);
			GeneralAnimations.UseTintReaderAnimation(Helper.MainPlayer);
			BasicUI.ClearHelpMessage();

			// The value shown is read from the vehicle's runtime data, so the player sees the same
			// reading each time they check the same vehicle.
			DisplayReading(veh, VehicleRuntimeDataController.GetVehicleRuntimeData(veh).TintLevel);

			// These two log lines are for debugging only and do not change the result the player
			// sees.
			Logger.LogDebug($"Window tint value: {NativeFunctions.GetVehicleWindowTint(veh)}");
			Logger.LogDebug($"Diffuse tint value: {MemoryHooking.GetVehicleDiffuseTint(veh).Alpha}");
		}

		/// <summary>
		/// Gets the tint visible light transmittance
		/// </summary>
		/// <returns>The visible light transmittance value</returns>
		internal static float GetTintVlt(Vehicle veh, EVehicleTintLevel tintLevel)
		{
			float GetRandomFloat(float min, float max)
			{
				// NextDouble is in [0, 1), so the value falls in [min, max); for example, 0.5 with
				// min 95 and max 99 gives 97.
				var randomDouble = Helper.Rndm.NextDouble() * (max - min) + min;
				// Rounding to two decimals can make the result equal to max.
				return (float)Math.Round(randomDouble, 2);

			}

			switch (tintLevel)
			{
				case EVehicleTintLevel.Invalid:
					// Higher alpha means less light gets through: alpha 51 gives 100 * (1 - 0.2) =
					// 80, alpha 255 gives 0 and alpha 0 gives 100.
					var invVlt = 100 * (1 - MemoryHooking.GetVehicleDiffuseTint(veh).Alpha / 255f);
					Logger.LogDebug($"Tint invalid, getting diffuse tint: {invVlt}");
					return invVlt;
				case EVehicleTintLevel.PureBlack:
					var pbVlt = GetRandomFloat(PRSettingsHolder.ISettings.PureBlackTintMinVLT, PRSettingsHolder.ISettings.PureBlackTintMaxVLT);
					Logger.LogDebug($"Generating tint Vst, Tint: PureBlack, Value: {pbVlt}");
					return pbVlt;
				case EVehicleTintLevel.DarkSmoke:
					var dsVlt = GetRandomFloat(PRSettingsHolder.ISettings.DarkSmokeTintMinVLT, PRSettingsHolder.ISettings.DarkSmokeTintMaxVLT);
					Logger.LogDebug($"Generating tint Vst, Tint: DarkSmoke, Value: {dsVlt}");
					return dsVlt;
				case EVehicleTintLevel.LightSmoke:
					var lsVlt = GetRandomFloat(PRSettingsHolder.ISettings.LightSmokeTintMinVLT, PRSettingsHolder.ISettings.LightSmokeTintMaxVLT);
					Logger.LogDebug($"Generating tint Vst, Tint: LightSmoke, Value: {lsVlt}");
					return lsVlt;
				case EVehicleTintLevel.Limo:
				// Limo and Green use the same range from the settings.
				case EVehicleTintLevel.Green:
					var lVlt = GetRandomFloat(PRSettingsHolder.ISettings.LimoTintMinVLT, PRSettingsHolder.ISettings.LimoTintMaxVLT);
					Logger.LogDebug($"Generating tint Vst, Tint: Limo or green, Value: {lVlt}");
					return lVlt;
				case EVehicleTintLevel.Stock:
					var sVlt = GetRandomFloat(95, 99);
					Logger.LogDebug($"Generating tint Vst, Tint: Stock, Value: {sVlt}");
					return sVlt;
				// Any level not listed above gets the same 95 to 99 range as Stock.
				default:
					var dVlt = GetRandomFloat(95, 99);
					Logger.LogDebug($"Generating tint Vst, Tint: default, Value: {dVlt}");
					return dVlt;
			}
		}

		private static void DisplayReading(Vehicle veh, float tintVlt) =>
			Game.DisplayNotification(
				"commonmenu",
				"shop_garage_icon_a",
				PRSettingsHolder.LSettings.TintResultsNotifTitle,
				$"~o~{MemoryHooking.GetVehicleModelName(veh)}",
				$"{PRSettingsHolder.LSettings.WindowTintResults} {tintVlt}%"
			);
	}
}
