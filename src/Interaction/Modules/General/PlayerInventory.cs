using System.Collections.Generic;
using System.Linq;
using System.Text;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Settings;

namespace PolicingRedefined.Interaction.Modules.General
{
    /// <summary>
    ///     Represents a player's in-game inventory.
    /// </summary>
    internal static class PlayerInventory
    {
        #region Static Properties

        /// <summary>
        ///     Whether the player is carrying any items.
        /// </summary>
        internal static bool HasAnyItems => FirearmItems.Count != 0 || DrugItems.Count != 0 || WeaponItems.Count != 0 || MiscItems.Count != 0;

        /// <summary>
        ///     Found drugs.
        /// </summary>
        internal static readonly List<DrugItem> DrugItems = new List<DrugItem>();

        /// <summary>
        ///     Found firearms.
        /// </summary>
        internal static readonly List<FirearmItem> FirearmItems = new List<FirearmItem>();

        /// <summary>
        ///     Found weapons.
        /// </summary>
        internal static readonly List<WeaponItem> WeaponItems = new List<WeaponItem>();

        /// <summary>
        ///     Misc items and evidence.
        /// </summary>
        internal static readonly List<SearchItem> MiscItems = new List<SearchItem>();

        #endregion

        #region Methods

        /// <summary>
        ///     Adds the specified drug items to the player's current inventory.
        /// </summary>
        internal static void AddDrugItems(params DrugItem[] items)
        {
            DrugItems.AddRange(items);
        }

        /// <summary>
        ///     Adds the specified firearm items to the player's current inventory.
        /// </summary>
        internal static void AddFirearmItems(params FirearmItem[] items)
        {
            FirearmItems.AddRange(items);
        }

        /// <summary>
        ///     Adds the specified weapon items to the player's current inventory.
        /// </summary>
        internal static void AddWeaponItems(params WeaponItem[] items)
        {
            WeaponItems.AddRange(items);
        }

        /// <summary>
        ///     Adds the specified misc items to the player's current inventory.
        /// </summary>
        internal static void AddMiscItems(params SearchItem[] items)
        {
            MiscItems.AddRange(items);
        }

        /// <summary>
        ///     Places the current player's search items into their correct inventory locations.
        /// </summary>
        internal static void RegisterItemsToInventory(List<SearchItem> searchItems)
        {
            // Items are routed by runtime type, and the misc filter below is the complement of
            // these three, so each item lands in exactly one list. A null list throws from the
            // LINQ calls, and an empty one adds nothing.
            DrugItem[] drugItems = searchItems.OfType<DrugItem>().ToArray();
            AddDrugItems(drugItems);

            FirearmItem[] firearmItems = searchItems.OfType<FirearmItem>().ToArray();
            AddFirearmItems(firearmItems);

            WeaponItem[] weaponItems = searchItems.OfType<WeaponItem>().ToArray();
            AddWeaponItems(weaponItems);

            // Keep this rule in step with the Misc case of VehicleInventory.IsFilteredItem and the
            // default branch of its move-back switch.
            SearchItem[] miscItems = searchItems.Where(i => i is not DrugItem and not FirearmItem and not WeaponItem).ToArray();
            AddMiscItems(miscItems);

            Logger.LogDebug("Items registered to player inventory.");
        }

        /// <summary>
        ///     Stores all the player's evidence from their in-game inventory into the PC's evidence inventory.
        /// </summary>
        internal static void StoreAllEvidence(bool playAnimation)
        {
            Logger.LogDebug("PlayerInventory: Storing evidence.");

            // The animation only affects presentation; evidence is stored whether or not it plays.
            if (playAnimation)
            {
                GeneralAnimations.PutFromPedIntoVehicle(Helper.MainPlayer);
            }

            #region Drug Items

            foreach (DrugItem drugItem in DrugItems)
            {
                // The ~x~ tokens are in-game colour codes, and ~s~ restores the default colour.
                // This "not tested" text is replaced only after analysis.
                string drugTestResult = "~o~" + PRSettingsHolder.LSettings.DrugNotTested + "~s~";

                if (drugItem.HasBeenAnalyzed)
                {
                    /* Iterate drugs to get all detected drugs as a string. */
                    StringBuilder sb = new StringBuilder();
                    // If no flags come back, the result is an empty string and the "not tested"
                    // text is still replaced.
                    EDrugType[] flags = drugItem.DrugType.GetFlags(false);

                    for (int i = 0; i < flags.Length; i++)
                    {
                        EDrugType flag = flags[i];
                        sb.Append($"~r~{flag}~s~");

                        // The separator goes only between entries, so two flags give "~r~A~s~,
                        // ~r~B~s~" with no trailing comma.
                        if (i + 1 < flags.Length)
                        {
                            sb.Append(", ");
                        }
                    }

                    drugTestResult = sb.ToString();
                }

                // Dictionary.Add throws if the item is already a key, so an item must not be
                // stored twice. If it throws, the Clear at the end is skipped and the player lists
                // keep their items.
                VehicleInventory.Inventory.Add(drugItem, $"{PRSettingsHolder.LSettings.FoundOn}: ~b~{drugItem.FoundOnName}~s~" +
                                                         $"\n{PRSettingsHolder.LSettings.DrugTestResult}: {drugTestResult}");
            }

            #endregion

            #region Firearm Items

            foreach (FirearmItem firearmItem in FirearmItems)
            {
                // A scratched serial is never shown, even when FirearmSn holds a value.
                string serialNumber = firearmItem.FirearmState == EFirearmState.ScratchedSN
                                          ? $"~r~{PRSettingsHolder.LSettings.Scratched}~s~"
                                          : $"~o~{firearmItem.FirearmSn}~s~";

                string foundOn = firearmItem.FoundOnName;

                string text = $"{PRSettingsHolder.LSettings.FoundOn}: ~b~{foundOn}~s~\n{PRSettingsHolder.LSettings.SerialNumber}: {serialNumber}";

                // Status and owner appear only once the firearm has been analyzed.
                if (firearmItem.HasBeenAnalyzed)
                {
                    text += $"~n~{PRSettingsHolder.LSettings.Status}: {firearmItem.GetFirearmStatusString()}";
                    text += $"~n~{PRSettingsHolder.LSettings.Owner}: ~b~{firearmItem.OwnerName}~s~";
                }

                VehicleInventory.Inventory.Add(firearmItem, text);
            }

            #endregion

            #region Weapon Items

            foreach (WeaponItem weaponItem in WeaponItems)
            {
                VehicleInventory.Inventory.Add(weaponItem, $"{PRSettingsHolder.LSettings.FoundOn}: ~b~{weaponItem.FoundOnName}~s~");
            }

            #endregion

            #region Misc Items

            foreach (SearchItem miscItem in MiscItems)
            {
                VehicleInventory.Inventory.Add(miscItem, $"{PRSettingsHolder.LSettings.FoundOn}: ~b~{miscItem.FoundOnName}~s~");
            }

            #endregion

            Logger.LogDebug("PlayerInventory: Stored all evidence.");
            // Clearing after the copy makes this a move: each item now lives only in the vehicle
            // inventory.
            Clear();
        }

        /// <summary>
        ///     Clears the player's inventory (this method does not remove or clear the evidence from the PC's inventory)
        /// </summary>
        internal static void Clear()
        {
            DrugItems.Clear();
            FirearmItems.Clear();
            WeaponItems.Clear();
            MiscItems.Clear();
        }

        #endregion
    }
}
