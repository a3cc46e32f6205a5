/*
 * Stores evidence in a static dictionary that maps each SearchItem to its description text, and
 * shows it through one menu instance built by Create. RefreshMenu rebuilds the menu from the
 * dictionary whenever it opens or the filter changes, and records in _itemMap which menu row
 * stands for which SearchItem. Selecting a row takes the item out of the store and hands it back
 * to the matching PlayerInventory list. The clear row empties the store. Instance stays null until
 * Create runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Settings;
using RAGENativeUI;
using RAGENativeUI.Elements;

namespace PolicingRedefined.Interaction.Modules.General
{
    /// <summary>
    ///     Represents a vehicle's simulated inventory (where evidence is stored).
    /// </summary>
    internal sealed class VehicleInventory
    {
        #region Static Properties

        internal static VehicleInventory Instance { get; private set; }

        #endregion

        #region Variables

        /// <summary>
        /// Keyed by the item itself, so the same item can be stored only once; the value is the
        /// detail text shown under the menu row.
        /// </summary>
        internal static readonly Dictionary<SearchItem, string> Inventory = new Dictionary<SearchItem, string>();

        /// <summary>
        /// Only valid for the rows currently in the menu, because it is cleared and refilled on
        /// every refresh.
        /// </summary>
        private readonly Dictionary<UIMenuItem, SearchItem> _itemMap = new Dictionary<UIMenuItem, SearchItem>();
        private readonly AuroraMenu _menu = new AuroraMenu(PRSettingsHolder.LSettings.VehicleInventory, PRSettingsHolder.LSettings.VehicleInventoryDescription);
        private readonly AuroraItem _clearVehicleInventory = new AuroraItem(PRSettingsHolder.LSettings.ClearInventory, PRSettingsHolder.LSettings.ClearInventoryDescription);
        private readonly AuroraListScrollerItem<EInventoryMenuFilter> _filter =
            new AuroraListScrollerItem<EInventoryMenuFilter>(PRSettingsHolder.LSettings.Filter, PRSettingsHolder.LSettings.FilterDescription, EnumHelper.ToArray<EInventoryMenuFilter>())
            {
                Formatter = filter => filter.ToString()
            };

        #endregion

        #region Constructor

        private VehicleInventory(AuroraMenu generalMenu, UIMenuItem vehicleInventoryItem)
        {
            Logger.LogDebug("Initialized: Vehicle Inventory Submenu.");

            _menu.ParentMenu = generalMenu;
            _menu.ParentItem = vehicleInventoryItem;

            // Adds the filter first so the menu has it before any refresh; RefreshMenu clears it
            // and adds it again at the top.
            _menu.AddItem(_filter);

            _menu.OnItemSelect += InventoryMenu_OnItemSelect;
            _filter.IndexChanged += Filter_IndexChanged;
        }

        #endregion

        #region Event Handling

        /// <summary>
        ///     Invoked when the filter index is changed.
        /// </summary>
        private void Filter_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex) => RefreshMenu();

        /// <summary>
        ///     Invoked when an item is selected from the inventory menu.
        /// </summary>
        private void InventoryMenu_OnItemSelect(UIMenu sender, UIMenuItem selectedItem, int index)
        {
            // The clear row is checked first because it is never entered in _itemMap.
            if (selectedItem.Equals(_clearVehicleInventory))
            {
                Inventory.Clear();
                _itemMap.Clear();

                RefreshMenu();
                return;
            }

            // Rows with no mapped item, such as the filter scroller, are ignored.
            if (!_itemMap.TryGetValue(selectedItem, out SearchItem inventoryItem))
            {
                return;
            }

            // The item is removed from both maps before it goes back to the player, so it is held
            // in only one place at a time.
            Inventory.Remove(inventoryItem);
            _itemMap.Remove(selectedItem);

            // Firearms and weapons go back to their own lists; any type not matched here returns
            // to the misc list.
            switch (inventoryItem)
            {
                case FirearmItem firearm:
                    PlayerInventory.AddFirearmItems(firearm);
                    break;
                case WeaponItem weapon:
                    PlayerInventory.AddWeaponItems(weapon);
                    break;
                case DrugItem drug:
                    PlayerInventory.AddDrugItems(drug);
                    break;
                default:
                    PlayerInventory.AddMiscItems(inventoryItem);
                    break;
            }

            RefreshMenu();
        }

        #endregion

        #region Methods

        internal void Open()
        {
            // Rebuilds before opening so the menu reflects any evidence stored since it was last
            // shown.
            RefreshMenu();
            _menu.Open();
        }

        internal void Close()
        {
            _menu.Close();
        }

        /// <summary>
        ///     Refreshes the current VI's items.
        /// </summary>
        private void RefreshMenu()
        {
            // Clearing the menu also removes the filter and clear rows, so they are added back
            // with the filter first and clear-all last.
            _menu.Clear();
            _itemMap.Clear();

            _menu.AddItem(_filter);

            foreach (KeyValuePair<SearchItem, string> item in Inventory)
            {
                // The All filter shows everything; every other filter is decided by
                // IsFilteredItem.
                if (_filter.SelectedItem == EInventoryMenuFilter.All || IsFilteredItem(item.Key, _filter.SelectedItem))
                {
                    // Each row's description is the localized prefix followed by the stored text.
                    AuroraItem menuItem = new AuroraItem(item.Key.Value, $"{PRSettingsHolder.LSettings.VehicleInventoryItemDescription}{item.Value}");

                    _menu.AddItem(menuItem);
                    _itemMap.Add(menuItem, item.Key);
                }
            }

            _menu.AddItem(_clearVehicleInventory);
            _menu.RefreshIndex();
        }

        private static bool IsFilteredItem(SearchItem item, EInventoryMenuFilter filter)
        {
            switch (filter)
            {
                case EInventoryMenuFilter.Weapons:
                    // The Weapons filter covers both firearms and other weapons.
                    if (item is FirearmItem or WeaponItem)
                    {
                        return true;
                    }

                    break;
                case EInventoryMenuFilter.Drugs:
                    if (item is DrugItem)
                    {
                        return true;
                    }

                    break;
                case EInventoryMenuFilter.Misc:
                    // The Misc filter matches exactly the items that the other two filters leave
                    // out.
                    if (item is not DrugItem and not FirearmItem and not WeaponItem)
                    {
                        return true;
                    }

                    break;
            }

            // The All filter also reaches this return of false, but RefreshMenu never asks about
            // it.
            return false;
        }

        internal static void Create(AuroraMenu generalMenu, UIMenuItem vehicleInventoryItem)
        {
            // Calling this again replaces the previous instance and its menu.
            Instance = new VehicleInventory(generalMenu, vehicleInventoryItem);
        }

        #endregion
    }
}
