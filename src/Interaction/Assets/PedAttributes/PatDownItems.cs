/*
 * Loads the pat-down item catalogue from PatDownItems.xml into a shared instance and draws random
 * item sets for peds from it. Items are kept in three colour arrays. After loading, each array is
 * passed with its matching weighted list to SearchItem.DeserializeSearchItems, and Generate later
 * draws from those weighted lists. DeserializePatDownItems must run before Generate or
 * PrintPatDownItems, since both read Instance.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.IO;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Resources;
using PolicingRedefined.Settings;
using Rage;

namespace PolicingRedefined.Interaction.Assets.PedAttributes
{
    [XmlRoot("PatDownItems", IsNullable = false)]
    public class PatDownItems
    {
        internal static PatDownItems Instance { get; private set; }

        public SearchItem[] GreenItems;
        public SearchItem[] YellowItems;
        public SearchItem[] RedItems;

        /// <summary>
        /// These are filled at load time rather than by the XML serializer. Generate draws from
        /// clones of them.
        /// </summary>
        [XmlIgnore] internal readonly WeightedList<SearchItem> WeightedGreenItems = new();
        [XmlIgnore] internal readonly WeightedList<SearchItem> WeightedYellowItems = new();
        [XmlIgnore] internal readonly WeightedList<SearchItem> WeightedRedItems = new();

        internal PatDownItems() { }

        internal static void DeserializePatDownItems()
        {
            XMLParser<PatDownItems> deserializer = new("plugins/LSPDFR/PolicingRedefined/PatDownItems.xml");
            Instance = deserializer.DeserializeXML();

            // Add the deserialized items to weighted lists
            SearchItem.DeserializeSearchItems(Instance.GreenItems, Instance.WeightedGreenItems, isVehicleSearchItem: false, "g");
            SearchItem.DeserializeSearchItems(Instance.YellowItems, Instance.WeightedYellowItems, isVehicleSearchItem: false, "y");
            SearchItem.DeserializeSearchItems(Instance.RedItems, Instance.WeightedRedItems, isVehicleSearchItem: false, "r");
        }

        internal static List<SearchItem> Generate(Ped ped)
        {
            // Random.Next excludes its upper bound, so with MinPedSearchItems 1 and
            // MaxPedSearchItems 4 a ped gets between 1 and 3 draws. A maximum below the minimum
            // makes Next throw.
            return Generate(ped, Helper.Rndm.Next(PRSettingsHolder.ISettings.MinPedSearchItems, PRSettingsHolder.ISettings.MaxPedSearchItems));
        }

        /// <summary>
        ///     Generates a random set of search items for a ped.
        /// </summary>
        /// <param name="ped">The ped.</param>
        /// <param name="amount">How many items should be generated?</param>
        /// <returns>A randomly generated collection of search items</returns>
        internal static List<SearchItem> Generate(Ped ped, int amount)
        {
            List<SearchItem> generated = new();
            // Each colour's list is cloned lazily, at most once per call, so colours that are
            // never drawn are never copied.
            WeightedList<SearchItem> greenLocal = null;
            WeightedList<SearchItem> yellowLocal = null;
            WeightedList<SearchItem> redLocal = null;
            for (int i = 0; i < amount; i++)
            {
                WeightedList<SearchItem> validItemsList;
                // The colour is picked first, by its own weights. Any value other than Yellow or
                // Red falls through to the green list.
                EItemColor itemColor = SearchItem.WeightedColors.Next();
                switch (itemColor)
                {
                    case EItemColor.Yellow:
                        if (yellowLocal == null) yellowLocal = Instance.WeightedYellowItems.Clone();
                        validItemsList = yellowLocal;
                        break;
                    case EItemColor.Red:
                        if (redLocal == null) redLocal = Instance.WeightedRedItems.Clone();
                        validItemsList = redLocal;
                        break;
                    case EItemColor.Green:
                    default:
                        if (greenLocal == null) greenLocal = Instance.WeightedGreenItems.Clone();
                        validItemsList = greenLocal;
                        break;
                }

                SearchItem validItem = validItemsList.Next();

                // When Next yields null, the draw is skipped without a retry, so the result can
                // hold fewer items than amount.
                if (validItem != null)
                {
                    // Remove is called on this call's clone, not on Instance's list, so the entry
                    // is withdrawn only for the remaining draws of this call.
                    validItemsList.Remove(validItem);

                    // The clone, not the catalogue entry, is tagged with the ped and returned.
                    SearchItem cloned = (SearchItem) validItem.Clone();
                    cloned.SetFoundOnPed(ped);
                    generated.Add(cloned);
                }
            }

            return generated;
        }

        internal static void PrintPatDownItems()
        {
            Logger.LogDebug("");
            Logger.LogDebug("---Green Pat Down Items---");

            foreach (SearchItem greenItem in Instance.GreenItems)
            {
                // Null entries are skipped, but each colour array itself must be non-null after
                // loading.
                if (greenItem == null) continue;
                Logger.LogDebug(greenItem.ToString());
            }

            Logger.LogDebug("---Green Pat Down Items---");
            Logger.LogDebug("");

            Logger.LogDebug("---Yellow Pat Down Items---");

            foreach (SearchItem yellowItem in Instance.YellowItems)
            {
                if (yellowItem == null) continue;
                Logger.LogDebug(yellowItem.ToString());
            }

            Logger.LogDebug("---Yellow Pat Down Items---");
            Logger.LogDebug("");

            Logger.LogDebug("---Red Pat Down Items---");

            foreach (SearchItem redItem in Instance.RedItems)
            {
                if (redItem == null) continue;
                Logger.LogDebug(redItem.ToString());
            }

            Logger.LogDebug("---Red Pat Down Items---");
            Logger.LogDebug("");
        }
    }
}
