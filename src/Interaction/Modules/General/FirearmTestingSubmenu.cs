/*
 * Submenu that lists the firearms in the player inventory and runs a dispatch serial-number check
 * on the one chosen. Create builds the single Instance and links it to the general menu, and Open
 * rebuilds the items from PlayerInventory.FirearmItems each time it runs. A selection runs on a
 * new fiber. For a firearm in the Normal state, it closes the menu, disables the items, flags a
 * dispatch check as running, plays a radio action and waits about 5.5 seconds. It then marks the
 * firearm analyzed, shows the owner, serial and status, and enables the items again. Any other
 * state gets a single notification with the scratched-serial text.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using LSPD_First_Response.Mod.API;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Interaction.Modules.General;
using PolicingRedefined.Settings;
using RAGENativeUI;
using RAGENativeUI.Elements;
using Rage;

namespace PolicingRedefined.Interaction.Modules.General
{
    internal sealed class FirearmTestingSubmenu
    {
        /// <summary>
        /// Static map from menu item to firearm, cleared on every refresh; the select handler finds
        /// the firearm through it, so it must match the items currently in the menu.
        /// </summary>
        private static readonly Dictionary<UIMenuItem, FirearmItem> InventoryDictionary = new Dictionary<UIMenuItem, FirearmItem>();
        private readonly AuroraMenu _menu =
            new AuroraMenu(PRSettingsHolder.LSettings.Inventory, PRSettingsHolder.LSettings.TestingChooseItem);

        private FirearmTestingSubmenu(AuroraMenu generalMenu, UIMenuItem firearmTestingItem)
        {
            Logger.LogDebug("Initialized: Firearm Testing Submenu.");
            _menu.ParentMenu = generalMenu;
            _menu.ParentItem = firearmTestingItem;
            _menu.OnItemSelect += ItemMenu_OnItemSelect;
        }

        internal static FirearmTestingSubmenu Instance { get; private set; }

        internal static void Create(AuroraMenu generalMenu, UIMenuItem firearmTestingItem)
        {
            Instance = new FirearmTestingSubmenu(generalMenu, firearmTestingItem);
        }

        private void RefreshInventory()
        {
            InventoryDictionary.Clear();
            _menu.Clear();

            foreach (var firearmItem in PlayerInventory.FirearmItems)
            {
                var firearmMenuItem =
                    new AuroraItem(firearmItem.Value, string.Concat(PRSettingsHolder.LSettings.FoundOn, ": ~b~", firearmItem.FoundOnName, "~s~"));
                InventoryDictionary.Add(firearmMenuItem, firearmItem);
            }

            _menu.AddItems(InventoryDictionary.Keys);
        }

        private void ItemMenu_OnItemSelect(UIMenu sender, UIMenuItem selectedItem, int index)
        {
            GameFiber.StartNew(() =>
            {
                try
                {
                    // The indexer throws if the selected item is not in the map; the general catch
                    // below logs that case.
                    var firearmItem = InventoryDictionary[selectedItem];

                    if (firearmItem.FirearmState == EFirearmState.Normal)
                    {
                        Close();
                        // Items are disabled so another check cannot start during the waits below;
                        // they are enabled again after the results are shown.
                        HandleWeaponTestsState(false);

                        // Global flag shared with other dispatch checks; it is cleared after the
                        // wait, and also in the general catch if a step fails.
                        BasicInfo.IsAnyDispatchCheckRunning = true;

                        // The radio action runs for 5000 ms, and the notification appears 500 ms
                        // into it, followed by a further 5000 ms wait before the results.
                        Functions.PlayPlayerRadioAction(Functions.GetPlayerRadioAction(), 5000);
                        GameFiber.Wait(500);
                        Game.DisplayNotification(string.Format(PRSettingsHolder.LSettings.DispatchSerialNumberCheck, "~y~" + firearmItem.FirearmSn + "~s~"));
                        GameFiber.Wait(5000);

                        BasicInfo.IsAnyDispatchCheckRunning = false;

                        // Set before the results are shown, marking the firearm as checked.
                        firearmItem.HasBeenAnalyzed = true;

                        var serialMsg =
                            string.Concat(PRSettingsHolder.LSettings.Weapon, ": ", firearmItem.Value, "~s~\n",
                                          PRSettingsHolder.LSettings.Owner, ": ~b~", firearmItem.OwnerName, "~s~\n",
                                          PRSettingsHolder.LSettings.SerialNumber, ": ~b~", firearmItem.FirearmSn, "~s~\n",
                                          PRSettingsHolder.LSettings.Status, ": ", firearmItem.GetFirearmStatusString()
                                    );

                        Game.DisplayNotification("commonmenu", "shop_gunclub_icon_b", PRSettingsHolder.LSettings.Dispatch, "~b~" + PRSettingsHolder.LSettings.Results + "~s~", serialMsg);

                        HandleWeaponTestsState(true);
                    }
                    else
                    {
                        Game.DisplayNotification("commonmenu", "shop_gunclub_icon_b", "Policing Redefined", "~b~"
                                                 + PRSettingsHolder.LSettings.SerialNumberCheck + "~s~",
                                                 PRSettingsHolder.LSettings.SerialNumberCheckScratched);
                    }
                }
                catch (ThreadAbortException)
                {
                    // ignored because this exception is raised when PluginEnd is called by LSPDFR.
                    // Do not respond to it when it was caused by a LSPDFR shutdown.
                }
                catch (Exception ex)
                {
                    BasicInfo.IsAnyDispatchCheckRunning = false;
                    Logger.LogException(ex, "FirearmTestingSubmenu.cs: OnItemSelect (" + selectedItem.Text + ")");
                    BasicUI.DisplayErrorNotification();
                }
            });
        }

        private void HandleWeaponTestsState(bool enabled)
        {
            foreach (var menuItem in _menu.MenuItems)
            {
                menuItem.Enabled = enabled;
            }
        }

        internal void Open()
        {
            // Rebuilt before every open so the list reflects firearms added since the last time.
            RefreshInventory();
            _menu.Open();
        }

        private void Close()
        {
            _menu.Close();
        }
    }
}
