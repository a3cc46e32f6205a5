/*
 * Runs ped pat-downs and vehicle searches for an officer, adds the found items to the player
 * inventory the first time a given ped or vehicle is searched, and shows what was found. Both
 * entry points first play the search: a pat-down task that is waited on for peds, and an animation
 * start for vehicles. They then read the entity's runtime data, register its items once behind a
 * searched flag, and pass to a display method. Display either shows a single "none" notification,
 * opens a fullscreen view that blocks the fiber until it is closed, or splits the items across
 * notifications of under 200 characters. Vehicle results, except for motorcycles and cycles, are
 * grouped by item location and shown in the order of ValidItemLocations.
 */
using LSPD_First_Response.Mod.API;

using PolicingRedefined.API;
using PolicingRedefined.Engine.Hooking;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Assets.VehicleAttributes;
using PolicingRedefined.Interaction.Modules.General;
using PolicingRedefined.Interaction.Managers;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Settings;
using Rage;
using Rage.Native;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PolicingRedefined.Interaction.Managers
{
    internal static class EntitySearchManager
    {
        /// <summary>
        /// Exclusive upper bound on item text plus delimiters for one notification page in
        /// DisplaySearchItemsSplit.
        /// </summary>
        private const int MaxCharsPerNotification = 200;
        private const string PedTxtDict = "commonmenu";
        private const string PedTxtName = "shop_clothing_icon_a";
        private const string VehTxtDict = "commonmenu";
        private const string VehTxtName = "shop_garage_icon_a";
        private const string Delimiter = ", ";

        internal static void PerformVehicleSearch(Ped officer, Vehicle vehicle)
        {
            PoliceAnimations.StartSearchOnVehicle(officer, vehicle);

            var data = VehicleRuntimeDataController.GetVehicleRuntimeData(vehicle);

            // The flag limits registration to one time per vehicle: later searches still show the
            // results but add no duplicate items to the inventory.
            if (!data.HasBeenSearched)
            {
                PlayerInventory.RegisterItemsToInventory(data.VehicleSearchItems);
                data.HasBeenSearched = true;
            }

            DisplayVehicleSearchResults(officer, vehicle, data);
        }

        internal static void PerformPedSearch(Ped officer, Ped pedToSearch)
        {
            // True only for a living ped that is arrested; the value is passed to the pat-down
            // task.
            var searchVoiceBlocked = pedToSearch.IsAlive && PedStopController.IsPedArrested(pedToSearch);

            var patDownTask = new PatDownPedTask(officer, pedToSearch, searchVoiceBlocked);
            patDownTask.Start();
            // Items are registered and results shown only after the pat-down task has been waited
            // on.
            patDownTask.WaitForCompletion();

            var data = PedRuntimeDataController.GetPedRuntimeData(pedToSearch);

            if (!data.HasBeenPatDown)
            {
                PlayerInventory.RegisterItemsToInventory(data.PedPatDownItems);
                data.HasBeenPatDown = true;
            }

            // The ped is marked identified whether or not any items were found.
            Functions.SetPedAsIdentified(pedToSearch, true);

            DisplayPedSearchResults(officer, pedToSearch, data);

            // A ped that is not dead raises the pat-down event; a dead one raises the
            // dead-ped-searched event instead.
            if (!pedToSearch.IsDead)
            {
                EventsAPI.InvokePedPatDownEvent(pedToSearch);
            }
            else
            {
                EventsAPI.InvokeDeadPedSearchedEvent(pedToSearch);
            }
        }

        private static void DisplayPedSearchResults(Ped officer, Ped ped, PedRuntimeData pedRuntimeData)
        {
            BasicInfo.DisplayAvailableIdentification(ped, PRSettingsHolder.ISettings.PedSeparateIdentification);

            // The name is wrapped in orange and reset game text color codes, and the same subtitle
            // is used on every notification page.
            var subtitle = "~o~" + pedRuntimeData.Record.FullName + "~s~";

            // With no items there is one notification with the none text, and the fullscreen view
            // is not opened even when it is enabled.
            if (pedRuntimeData.PedPatDownItems.Count == 0)
            {
                Game.DisplayNotification(PedTxtDict, PedTxtName, PRSettingsHolder.LSettings.SearchItemsResults, subtitle,
                    PRSettingsHolder.LSettings.SearchItemsNoneText);
                return;
            }

            if (UseFullScreenView(officer))
            {
                DisplaySearchResultsFullscreen(pedRuntimeData.PedPatDownItems, pedRuntimeData.Record.FullName);
                return;
            }

            DisplaySearchItemsSplit(pedRuntimeData.PedPatDownItems, PedTxtDict, PedTxtName, subtitle);
        }

        private static void DisplayVehicleSearchResults(Ped officer, Vehicle vehicle, VehicleRuntimeData vehicleRuntimeData)
        {
            var vehicleName = MemoryHooking.GetVehicleModelName(vehicle);
            var subtitle = "~o~" + vehicleName + "~s~";

            if (vehicleRuntimeData.VehicleSearchItems.Count == 0)
            {
                Game.DisplayNotification(VehTxtDict, VehTxtName, PRSettingsHolder.LSettings.SearchItemsResults, subtitle,
                    PRSettingsHolder.LSettings.SearchItemsNoneText);
                return;
            }

            // Motorcycles and cycles skip grouping by location: items whose Location is None are
            // dropped and the rest are shown as one flat list.
            var isMotorcycle = vehicle.Class == VehicleClass.Motorcycle || vehicle.Class == VehicleClass.Cycle;

            if (isMotorcycle)
            {
                var motorcycleItems = vehicleRuntimeData.VehicleSearchItems.Where(i => i.Location != EItemLocation.None).ToArray();

                if (UseFullScreenView(officer))
                {
                    DisplaySearchResultsFullscreen(motorcycleItems, vehicleName);
                    return;
                }

                DisplaySearchItemsSplit(motorcycleItems, VehTxtDict, VehTxtName, subtitle);
                return;
            }

            // Buckets items by location and drops those with Location None; display reads this map
            // only through ValidItemLocations.
            var searchItemsByLocation = new Dictionary<EItemLocation, List<SearchItem>>();

            foreach (var searchItem in vehicleRuntimeData.VehicleSearchItems)
            {
                if (searchItem.Location == EItemLocation.None)
                {
                    continue;
                }

                if (searchItemsByLocation.TryGetValue(searchItem.Location, out var items))
                {
                    items.Add(searchItem);
                    continue;
                }

                searchItemsByLocation.Add(searchItem.Location, new List<SearchItem> { searchItem });
            }

            if (UseFullScreenView(officer))
            {
                DisplayLocalizedSearchResultsFullscreen(searchItemsByLocation, vehicleName);
                return;
            }

            // Locations with no items are collected and reported together in one final
            // notification rather than one each.
            var notFoundLocations = new List<string>();

            foreach (var itemLocation in ValidItemLocations)
            {
                // The location name, run through SplitByCamelCase and wrapped in blue color codes,
                // serves both as a subtitle suffix and as an entry in the not-found list.
                var localizedItemLocation = "~b~" + itemLocation.ToString().SplitByCamelCase() + "~s~";

                if (searchItemsByLocation.TryGetValue(itemLocation, out var items))
                {
                    // Each location with items gets its own series of notifications, subtitled
                    // "vehicle - location", with page numbers added by DisplaySearchItemsSplit.
                    DisplaySearchItemsSplit(items, VehTxtDict, VehTxtName, subtitle + " - " + localizedItemLocation);
                    continue;
                }

                notFoundLocations.Add(localizedItemLocation);
            }

            if (notFoundLocations.Count == 0)
            {
                return;
            }

            // One "location: none" line per empty location, joined with the ~n~ newline code.
            var notFound = notFoundLocations.Select(l => l + ": " + PRSettingsHolder.LSettings.SearchItemsNone).Join("~n~");
            Game.DisplayNotification(VehTxtDict, VehTxtName, PRSettingsHolder.LSettings.SearchItemsResults, subtitle, notFound);
        }

        private static void DisplaySearchResultsFullscreen(IList<SearchItem> searchItems, string title)
        {
            // All items are joined with ", " into one string; the fullscreen view gets no length
            // splitting.
            var serialized = searchItems.Select(i => i.Value).Join(Delimiter);

            SearchItemsResultFullScreenView.Instance.Open(title, serialized);

            // Blocks the calling fiber until the view reports closed, so the search call returns
            // only after the player dismisses it.
            GameFiber.WaitWhile(() => SearchItemsResultFullScreenView.IsOpen);
        }

        private static void DisplayLocalizedSearchResultsFullscreen(Dictionary<EItemLocation, List<SearchItem>> searchItems, string title)
        {
            var sb = new StringBuilder();

            foreach (var location in ValidItemLocations)
            {
                // Every valid location gets a paragraph; locations without items show the none
                // text. Paragraphs are separated by a double ~n~.
                var serialized = searchItems.TryGetValue(location, out var items) ? items.Select(i => i.Value).Join(Delimiter) : PRSettingsHolder.LSettings.SearchItemsNone;
                sb.Append($"~b~{location.ToString().SplitByCamelCase()}~s~: {serialized}~n~~n~");
            }

            SearchItemsResultFullScreenView.Instance.Open(title, sb.ToString().Trim());

            GameFiber.WaitWhile(() => SearchItemsResultFullScreenView.IsOpen);
        }

        /// <summary>
        /// Packs items greedily into pages. An item goes on the current page only if the running
        /// length stays under MaxCharsPerNotification; otherwise the page is shown and the item
        /// starts a new one.
        /// </summary>
        private static void DisplaySearchItemsSplit(IList<SearchItem> searchItems, string txtDict, string txtName, string subtitle)
        {
            var messageCount = 0;
            var message = new List<string>();
            var charCounter = 0;

            foreach (var searchItem in searchItems)
            {
                var item = searchItem.Value;
                // The first item on a page carries no delimiter cost; each later item adds the two
                // characters of ", ".
                var delimiterLength = message.Count == 0 ? 0 : Delimiter.Length;
                var possibleCharCount = charCounter + item.Length + delimiterLength;

                // Example: charCounter 190 and an 8-character item give 190 + 8 + 2 = 200, which
                // is not under 200, so the page is pushed and the new page starts with charCounter
                // 8.
                if (possibleCharCount < MaxCharsPerNotification)
                {
                    message.Add(item);
                    charCounter = possibleCharCount;
                    continue;
                }

                /* too much chars for one message box, display current message and proceed with next */
                PushMessage();
                // messageCount counts pages already shown. PushMessage labels every page after the
                // first with "(n)", so page two reads "subtitle (2)".
                messageCount++;

                charCounter = item.Length;
                message.Clear();
                message.Add(item);
            }

            // Shows the final, partly filled page.
            if (message.Count != 0)
            {
                PushMessage();
            }

            void PushMessage()
            {
                var pagedSubtitle = messageCount != 0 ? $"{subtitle} ({messageCount + 1})" : subtitle;
                Game.DisplayNotification(txtDict, txtName, PRSettingsHolder.LSettings.SearchItemsResults, pagedSubtitle,
                    message.Join(Delimiter).Trim());
            }
        }

        private static bool UseFullScreenView(Ped officer)
        {
            // Fullscreen is used only when the setting is on and the searching officer is the main
            // player; searches by other peds always use notifications.
            return PRSettingsHolder.ISettings.SearchItemsResultsFullScreen && officer == Helper.MainPlayer;
        }

        /// <summary>
        /// Every EItemLocation except None and Anywhere, in the order EnumHelper.ToArray returns
        /// them; this order sets the display order of vehicle locations.
        /// </summary>
        private static readonly EItemLocation[] ValidItemLocations = EnumHelper.ToArray<EItemLocation>().Where(l => l != EItemLocation.None && l != EItemLocation.Anywhere).ToArray();
    }
}
