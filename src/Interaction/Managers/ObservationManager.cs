/*
 * Shows chance-based notifications about intoxication and visible firearms for a ped or a vehicle.
 * Each overload first rolls ObservationMissedChance and may skip entirely. It then uses the
 * entity's HasBeenObserved flag, so each ped or vehicle yields observations at most once. The
 * vehicle overload checks every occupant for alcohol and drugs, then the vehicle's search items
 * for visible firearms, and sends intoxication and weapon findings as separate notifications. The
 * static message arrays and the drug dictionary must be assigned before either overload runs.
 */
using System.Collections.Generic;
using System.Linq;

using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Assets.VehicleAttributes;
using PolicingRedefined.Interaction.Modules.General;
using PolicingRedefined.Settings;
using Rage;

namespace PolicingRedefined.Interaction.Managers
{
    internal static class ObservationManager
    {
        internal static string[] PedAlcoholMessages;
        internal static string[] VehicleAlcoholMessages;
        internal static string[] VehicleDriverDrugInfluenceMessages;
        internal static string[] VehiclePassengerDrugInfluenceMessages;
        internal static Dictionary<EDrugCategory, string[]> DrugObservationDictionary;

        internal static void DisplayObservation(Ped ped)
        {
            // A missed roll returns before the flag is set, so the same ped can still be observed
            // on a later call.
            if (Helper.GetRandomChance(PRSettingsHolder.ISettings.ObservationMissedChance))
            {
                return;
            }

            var data = PedRuntimeDataController.GetPedRuntimeData(ped);

            if (data.HasBeenObserved)
            {
                return;
            }

            // The flag is set before any message is chosen, so a sober ped is also marked observed
            // and never checked again.
            data.HasBeenObserved = true;

            // Being drunk and being high are not exclusive; a ped can produce two separate
            // notifications.
            if (data.IsDrunk)
            {
                DisplayIntoxicationObservation(PedAlcoholMessages.Random());
            }

            if (!data.IsHigh)
            {
                return;
            }

            /* don't combine drugs in this observation */
            var drugCategories = DrugIntoxication.GetDrugCategoriesFromPedData(data);
            // One random category is picked, then a random message for it, so the dictionary needs
            // an entry for every category that GetDrugCategoriesFromPedData can return.
            DisplayIntoxicationObservation(DrugObservationDictionary[drugCategories.Random()].Random());
        }

        internal static void DisplayObservation(Vehicle vehicle)
        {
            if (Helper.GetRandomChance(PRSettingsHolder.ISettings.ObservationMissedChance))
            {
                return;
            }

            var vehicleData = VehicleRuntimeDataController.GetVehicleRuntimeData(vehicle);

            if (vehicleData.HasBeenObserved)
            {
                return;
            }

            vehicleData.HasBeenObserved = true;

            // These flags limit the alcohol line and the cannabis line to one each per vehicle,
            // even when several occupants qualify.
            var hasObservedDriverAlcohol = false;
            var hasObservedDriverMarijuana = false;
            var notificationLines = new List<string>();
            var vehicleOccupants = vehicle.GetVehicleOccupants();

            foreach (var ocp in vehicleOccupants)
            {
                var data = PedRuntimeDataController.GetPedRuntimeData(ocp.Ped);

                // Each occupant also gets its own miss roll on top of the vehicle-level one.
                if (Helper.GetRandomChance(PRSettingsHolder.ISettings.ObservationMissedChance))
                {
                    continue;
                }

                if (data.IsDrunk && !hasObservedDriverAlcohol)
                {
                    notificationLines.Add(VehicleAlcoholMessages.Random());
                    hasObservedDriverAlcohol = true;
                }

                // HighDrugType is split into its individual flag values so cannabis can be
                // detected alongside other drugs.
                var drugTypes = EnumHelper.GetFlags(data.HighDrugType, false);
                var hasMarijuana = drugTypes.Contains(EDrugType.Cannabis);

                if (hasMarijuana && !hasObservedDriverMarijuana)
                {
                    notificationLines.Add(PRSettingsHolder.LSettings.VehicleDrugMessage1);
                    hasObservedDriverMarijuana = true;
                }

                var seatIndex = ocp.SeatIndex;

                // In GTA seat indices, -1 is the driver and 0 the front passenger; only those two
                // seats can add a drug-influence line.
                if (seatIndex != -1 && seatIndex != 0)
                {
                    continue;
                }

                // A cannabis user is covered by the cannabis line and gets no influence line.
                // Influence lines are not deduplicated, so the driver and front passenger can each
                // add one.
                if (!data.IsHigh || hasMarijuana)
                {
                    continue;
                }

                /* don't combine drugs in this observation */
                notificationLines.Add(ocp.SeatIndex == -1 ? VehicleDriverDrugInfluenceMessages.Random() : VehiclePassengerDrugInfluenceMessages.Random());
            }

            if (notificationLines.Count != 0)
            {
                DisplayIntoxicationObservation(notificationLines.Join("~n~~n~"));
            }

            /* firearm observation */
            var hasObservedFirearmsDriverSeat = false;
            var hasObservedFirearmsPassengerSeat = false;
            var firearmNotificationLines = new List<string>();

            foreach (var searchItem in vehicleData.VehicleSearchItems)
            {
                // Only firearm items marked IsVisible can be observed from outside.
                if (!(searchItem is FirearmItem { IsVisible: true } firearmItem))
                {
                    continue;
                }

                // Unlike the miss roll, a true result here means the weapon is noticed, and it is
                // rolled separately for each visible firearm.
                if (!Helper.GetRandomChance(PRSettingsHolder.ISettings.ObservationWeaponChance))
                {
                    continue;
                }

                // At most one line per seat; firearms in any other location add nothing. Both
                // continue and break end the current iteration.
                switch (firearmItem.Location)
                {
                    case EItemLocation.DriverSeat when hasObservedFirearmsDriverSeat:
                        continue;
                    case EItemLocation.DriverSeat:
                        firearmNotificationLines.Add(PRSettingsHolder.LSettings.ObservationWeaponDriver);
                        hasObservedFirearmsDriverSeat = true;
                        continue;
                    case EItemLocation.PassengerSeat:
                    {
                        if (hasObservedFirearmsPassengerSeat)
                        {
                            continue;
                        }

                        firearmNotificationLines.Add(PRSettingsHolder.LSettings.ObservationWeaponPassenger);
                        hasObservedFirearmsPassengerSeat = true;
                        break;
                    }
                }
            }

            if (firearmNotificationLines.Count != 0)
            {
                DisplayWeaponObservation(firearmNotificationLines.Join("~n~~n~"));
            }
        }

        private static void DisplayIntoxicationObservation(string text)
        {
            Game.DisplayNotification("shared", "info_icon_32", "Policing Redefined", "~y~" + PRSettingsHolder.LSettings.Observation, text);
        }

        private static void DisplayWeaponObservation(string text)
        {
            Game.DisplayNotification("commonmenu", "shop_gunclub_icon_a", "Policing Redefined", "~y~" + PRSettingsHolder.LSettings.Observation, text);
        }
    }
}
