/*
 * Loads vehicle search item tables from XML and draws random items for a vehicle search.
 * DeserializeVehicleSearchItems must run first. It sets the shared Instance and fills the three
 * weighted lists from the green, yellow and red arrays, which Generate and PrintVehicleSearchItems
 * then read. Generate picks a colour for each item, draws from that colour's list cloned for the
 * call, and returns item clones tagged with the vehicle.
 */
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.IO;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Resources;
using PolicingRedefined.Settings;
using Rage;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PolicingRedefined.Interaction.Assets.VehicleAttributes
{
	[XmlRoot("VehicleSearchItems", IsNullable = false)]
    public class VehicleSearchItems
    {
        internal static VehicleSearchItems Instance { get; private set; }
        /// <summary>
        /// Not read from the XML. It is filled from the matching array during deserialization.
        /// </summary>
        [XmlIgnore] internal readonly WeightedList<SearchItem> WeightedGreenItems = new WeightedList<SearchItem>();
        [XmlIgnore] internal readonly WeightedList<SearchItem> WeightedYellowItems = new WeightedList<SearchItem>();
        [XmlIgnore] internal readonly WeightedList<SearchItem> WeightedRedItems = new WeightedList<SearchItem>();
        public SearchItem[] GreenItems;
        public SearchItem[] YellowItems;
        public SearchItem[] RedItems;
        internal VehicleSearchItems() { }
        internal static void DeserializeVehicleSearchItems()
        {
            // A relative path, so it resolves against the process working directory.
            var parser = new XMLParser<VehicleSearchItems>(@"plugins/LSPDFR/PolicingRedefined/VehicleSearchItems.xml");
            Instance = parser.DeserializeXML();
            SearchItem.DeserializeSearchItems(Instance.GreenItems, Instance.WeightedGreenItems, true, "g");
            SearchItem.DeserializeSearchItems(Instance.YellowItems, Instance.WeightedYellowItems, true, "y");
            SearchItem.DeserializeSearchItems(Instance.RedItems, Instance.WeightedRedItems, true, "r");
        }
        internal static List<SearchItem> Generate(Vehicle vehicle)
        {
            // Random.Next excludes its upper bound, so MaxVehSearchItems itself is never chosen.
            // With 1 and 4 the count is 1 to 3.
            return Generate(vehicle, Helper.Rndm.Next(PRSettingsHolder.ISettings.MinVehSearchItems, PRSettingsHolder.ISettings.MaxVehSearchItems));
        }
        internal static List<SearchItem> Generate(Vehicle vehicle, int amount)
        {
            var items = new List<SearchItem>();

            WeightedList<SearchItem> greenItems = null;
            WeightedList<SearchItem> yellowItems = null;
            WeightedList<SearchItem> redItems = null;

            for (int i = 0; i < amount; i++)
            {
                WeightedList<SearchItem> selectedList;

                // Any colour other than Yellow or Red, Green included, uses the green list.
                switch (SearchItem.WeightedColors.Next())
                {
                    case EItemColor.Yellow:
                        {
                            // Each colour's list is cloned at most once per call, on first use.
                            // Later picks of that colour draw from and remove from that same
                            // clone.
                            if (yellowItems == null)
                            {
                                yellowItems = Instance.WeightedYellowItems.Clone();
                            }

                            selectedList = yellowItems;
                            break;
                        }
                    case EItemColor.Red:
                        {
                            if (redItems == null)
                            {
                                redItems = Instance.WeightedRedItems.Clone();
                            }

                            selectedList = redItems;
                            break;
                        }
                    default:
                        {
                            if (greenItems == null)
                            {
                                greenItems = Instance.WeightedGreenItems.Clone();
                            }

                            selectedList = greenItems;
                            break;
                        }
                }

                // A picked item is removed from the clone, so it cannot appear twice in one
                // result. A null pick adds nothing, so the result can be shorter than amount.
                var item = selectedList.Next();
                if (item != null)
                {
                    selectedList.Remove(item);
                    // The vehicle is set on a clone of the picked item, not on the item taken from
                    // the list.
                    var clonedItem = (SearchItem)item.Clone();
                    clonedItem.SetFoundInVehicle(vehicle);
                    items.Add(clonedItem);
                }
            }

            return items;
        }
        internal static void PrintVehicleSearchItems()
        {
            Logger.LogDebug("");
            Logger.LogDebug("---Green Vehicle Search Items---");
            // Null array entries are skipped. Each header line is logged both before and after its
            // section.
            foreach (var item in Instance.GreenItems)
            {
                if (item != null)
                {
                    Logger.LogDebug(item.ToString());
                }
            }
            Logger.LogDebug("---Green Vehicle Search Items---");
            Logger.LogDebug("");

            Logger.LogDebug("---Yellow Vehicle Search Items---");
            foreach (var item in Instance.YellowItems)
            {
                if (item != null)
                {
                    Logger.LogDebug(item.ToString());
                }
            }
            Logger.LogDebug("---Yellow Vehicle Search Items---");
            Logger.LogDebug("");

            Logger.LogDebug("---Red Vehicle Search Items---");
            foreach (var item in Instance.RedItems)
            {
                if (item != null)
                {
                    Logger.LogDebug(item.ToString());
                }
            }
            Logger.LogDebug("---Red Vehicle Search Items---");
            Logger.LogDebug("");
        }
    }
}
