using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Backup.Modules.Dispatch;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using PolicingRedefined.Settings;
using RAGENativeUI;
using RAGENativeUI.Elements;
using Rage;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using PolicingRedefined.Engine;

namespace PolicingRedefined.Backup.Modules.Manager;
/// <summary>
/// A single menu that lists the active backup units. Its items are rebuilt on every Open and
/// cleared on every Close.
/// </summary>
internal sealed class BackupManagerMenu
{
    #region Lifecycle

    private readonly AuroraMenu _menu = new(PRSettingsHolder.LSettings.BackupManagerMenu)
    {
        ReselectLastItem = false
    };

    private readonly AuroraItem _partners = new(PRSettingsHolder.LSettings.Partners, PRSettingsHolder.LSettings.PartnersDescription);

    private readonly AuroraListScrollerItem<EFelonyStopType> _felonyStop = new($"~r~{PRSettingsHolder.LSettings.FelonyStopInitiate}~s~", PRSettingsHolder.LSettings.FelonyStopInitiateDescription,
        [EFelonyStopType.Auto, EFelonyStopType.Manual])
    {
        Formatter = stop => stop == EFelonyStopType.Auto
            ? PRSettingsHolder.LSettings.Auto
            : PRSettingsHolder.LSettings.Manual
    };
    private readonly AuroraItem _noActiveUnits = new(PRSettingsHolder.LSettings.NoActiveUnits, PRSettingsHolder.LSettings.NoActiveUnitsDescription)
    {
        Enabled = false
    };

    // This will store the differenl 'units' you can use from the menu such as 'Felony' or 'Partners'
    private readonly HashSet<UIMenuItem> _nonUnitItems = [];

    // Mapping of backup units to their respective menu items
    // Used for faster lookups in the dynamic unit list
    private readonly Dictionary<UIMenuItem, BackupUnit> _unitItemsMap = [];

    #endregion

    #region Properties

    internal static BackupManagerMenu? Instance { get; private set; }

    #endregion

    #region Static

    /// <summary>
    /// Instance stays null until this runs. The unit added and removed handlers are subscribed
    /// once, here, for this instance.
    /// </summary>
    internal static void Create()
    {
        Instance = new BackupManagerMenu();
        BackupController.OnBackupUnitAdded += Instance.OnActiveUnitsChanged;
        BackupController.OnBackupUnitRemoved += Instance.OnActiveUnitsChanged;
    }

    #endregion

    #region Private Constructors

    private BackupManagerMenu()
    {
        Engine.Logger.LogDebug("Initialized: BackupManagerMenu.");

        // Events
        _menu.OnMenuClose += Menu_OnMenuClose;
        _menu.OnIndexChange += Menu_OnIndexChange;
        _menu.OnItemSelect += Menu_OnItemSelect;

        // Add them so we know that these are not units and stop the blip color change should we select them
        _nonUnitItems.Add(_felonyStop);
        _nonUnitItems.Add(_partners);
        _nonUnitItems.Add(_noActiveUnits);
    }
    #endregion

    #region Methods
#nullable enable
    internal void Open()
    {
        // Check if menu can be opened
        if (!BasicUI.MenuRequirements())
        {
            return;
        }

        // (Re)fresh whatever is required for the menu
        RefreshMenuItems();

        // Flushes screen and opens menu nicely
        _menu.Open();
    }

    // Use this over closing the menu directly
    // Fixes the issue where a bug removes the markers should we use index 0
    private void Close()
    {
        // Restores the blip colour of the highlighted unit and unhooks task updates from every
        // listed unit before the menu is cleared. This leaves no handler pointing at items that no
        // longer exist.
        if (_currentUnit != null && _currentUnit.Blip.Exists())
        {
            _currentUnit.Blip.Color = _currentUnit.OriginalBlipColor;
        }

        // The loop works on an array copy of the values rather than on the live dictionary.
        BackupUnit[] units = [.. _unitItemsMap.Values];
        foreach (BackupUnit unit in units)
        {
            unit.TaskManager.OnUnitTaskUpdate -= OnTaskUpdate;
        }

        _menu.Close();
        _menu.Clear();
    }
    #endregion Methods

    #region Methods - Events

    private void Menu_OnMenuClose(UIMenu sender)
    {
        Close();
    }

    // Needs to be stored, _menu.CurrentItem will not work here
    // Originaly I wanted to have this store the last selection, but when called it already takes the next selection
    // Leaving it be since it can also become helpfull, but it is what it is
    private BackupUnit? _currentUnit;

    private void Menu_OnIndexChange(UIMenu sender, int index)
    {
        // Restore last selected rendered blip
        if (_currentUnit != null && _currentUnit.Blip.Exists())
        {
            _currentUnit.Blip.Color = _currentUnit.OriginalBlipColor;
        }

        // Non-unit items have no entry in _unitItemsMap. Returning here keeps the indexer below
        // from throwing.
        if (_nonUnitItems.Contains(_menu.CurrentItem))
        {
            return;
        }

        // Every item that is not in _nonUnitItems must have an entry in the map, or this lookup
        // throws.
        _currentUnit = _unitItemsMap[_menu.CurrentItem];
        if (_currentUnit.Blip.Exists())
        {
            _currentUnit.Blip.Color = Color.Yellow;
        }
    }

    private void Menu_OnItemSelect(UIMenu sender, UIMenuItem selectedItem, int index)
    {
        // The work runs on its own fiber. A ThreadAbortException ends it quietly, and any other
        // exception is logged and shown as an error notification.
        GameFiber.StartNew(() =>
        {
            try
            {
                // Felony stop is handled before Close because FelonyStop_Activated decides for
                // itself whether to close. On its refusal paths the menu stays open.
                if (selectedItem == _felonyStop)
                {
                    FelonyStop_Activated();
                    return;
                }

                Close();

                if (selectedItem == _partners)
                {
                    BackupUnitSubmenu.PartnerInstance.Open();
                }
                else
                {
                    // Only unit items reach this line. Felony stop and partners are handled above,
                    // and _noActiveUnits is disabled.
                    BackupUnitSubmenu.Select(_unitItemsMap[selectedItem], selectedItem.Text);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Engine.Logger.LogException(ex, "BackupManagerMenu.cs: Menu_OnItemSelect");
                BasicUI.DisplayErrorNotification();
            }
        }, "BackupManagerMenu.Menu_OnItemSelect");
    }
    private void FelonyStop_Activated()
    {
        // There's an already active felony stop
        if (TrafficStopController.IsFelonyStopActive)
        {
            // Only a Manual felony stop can be reopened for management. An Auto stop that is
            // already running is refused.
            if (TrafficStopController.FelonyStopType != EFelonyStopType.Manual)
            {
                BasicUI.DisplayNotification($"~r~{PRSettingsHolder.LSettings.FelonyStop}~s~", PRSettingsHolder.LSettings.FelonyStopAlreadyActive, false);
                return;
            }

            Close();
            TrafficStopController.ManageFelonyStop();
            return;
        }

        if (LSPD_First_Response.Mod.API.Functions.GetCurrentPullover() == null)
        {
            Close();
            BasicUI.DisplayNotification($"~r~{PRSettingsHolder.LSettings.FelonyStop}~s~", PRSettingsHolder.LSettings.FelonyStopNoPullover, false);
            return;
        }

        // This is true only when there is no active traffic-stop backup and
        // FelonyStopAutoDispatchUnits is 0 or less. With auto dispatch above 0, an Auto stop may
        // start with no units present.
        bool noActiveTrafficStopUnits = DispatchController.ActiveTrafficStopBackup.Count == 0 && !(PRSettingsHolder.BSettings.FelonyStopAutoDispatchUnits > 0);
        bool noRespondingTrafficStopUnits = DispatchController.RespondingTrafficStopBackup.Count == 0;

        // Auto needs at least one active, responding or auto-dispatched unit. Manual is refused
        // while units are still responding. On both refusals the menu stays open.
        switch (_felonyStop.SelectedItem)
        {
            case EFelonyStopType.Auto when noActiveTrafficStopUnits && noRespondingTrafficStopUnits:
                BasicUI.DisplayNotification($"~r~{PRSettingsHolder.LSettings.FelonyStop}~s~", PRSettingsHolder.LSettings.FelonyStopNoPulloverBackup, false);
                return;
            case EFelonyStopType.Manual when !noRespondingTrafficStopUnits:
                BasicUI.DisplayNotification($"~r~{PRSettingsHolder.LSettings.FelonyStop}~s~", PRSettingsHolder.LSettings.FelonyStopManualRespondingUnits, false);
                return;
        }

        Close();
        TrafficStopController.CreateFelonyStop(_felonyStop.SelectedItem);
    }
    #endregion Methods - Events

    #region Methods - Helpers

    // Sets the menu items to their defaults
    // Both dynamic (unit) and static (felony, partners)
    private void RefreshMenuItems()
    {
        // First clear menu. Avoid having that 'dupe' labels
        _menu.Clear();
        // The map is cleared together with the menu so no stale item keeps pointing at an old
        // unit.
        _unitItemsMap.Clear();
        _currentUnit = null;
        // Felony stop menu entry when applicable
        UpdateFelonyStop();

        // Item order is: felony stop (when shown), then partners, then either the units or the
        // placeholder.
        _menu.AddItems(_partners);

        // && binds tighter than ||. The placeholder is shown when there are no units, or when the
        // only active unit is the partner.
        if (BackupController.ActiveUnits.Count == 0 || BackupController.ActiveUnits.Count == 1 && PartnerUnit.IsActive)
        {
            // No active units, display default menu item
            _menu.AddItem(_noActiveUnits);
        }
        else
        {
            // Should we have active back, iterate over and add them to the menu
            foreach (BackupUnit bu in BackupController.ActiveUnits)
            {
                // Dont add the partner unit, because we already have added it
                if (bu is PartnerUnit)
                {
                    continue;
                }

                // Create its menu item and add it  
                CreateUnitMenuItem(bu);

                // Since we loaded, we can now hook onto the task updates
                // Do not move this. It has to be done after the loading / creation of the menu item itself!
                bu.TaskManager.OnUnitTaskUpdate += OnTaskUpdate;
            }
        }

        // Resets the selection after the rebuild, and _currentUnit was set back to null above.
        _menu.RefreshIndex();
    }

    private void UpdateFelonyStop()
    {
        // The felony stop item is shown only while a felony stop is active or a pullover is in
        // progress.
        if (!TrafficStopController.IsFelonyStopActive && LSPD_First_Response.Mod.API.Functions.GetCurrentPullover() == null)
        {
            // Also check if player is pulling someone over

            return;
        }

        _menu.AddItem(_felonyStop);

        // During an Auto stop the item is disabled. During a Manual stop, scrolling is turned off
        // so the stop type can't be changed halfway.
        switch (TrafficStopController.FelonyStopType)
        {
            case EFelonyStopType.None:
                _felonyStop.Text = $"~r~{PRSettingsHolder.LSettings.FelonyStopInitiate}~s~";
                _felonyStop.Description = PRSettingsHolder.LSettings.FelonyStopInitiateDescription;
                _felonyStop.Enabled = true;
                _felonyStop.ScrollingEnabled = true;
                break;
            case EFelonyStopType.Auto:
                _felonyStop.Text = PRSettingsHolder.LSettings.FelonyStopExecutingAI;
                _felonyStop.Description = PRSettingsHolder.LSettings.FelonyStopExecutingAIDescription;
                _felonyStop.Enabled = false;
                break;
            case EFelonyStopType.Manual:
                _felonyStop.Text = $"~r~{PRSettingsHolder.LSettings.FelonyStopManage}~s~";
                _felonyStop.Description = PRSettingsHolder.LSettings.FelonyStopManageDescription;
                _felonyStop.Enabled = true;
                _felonyStop.ScrollingEnabled = false;
                break;
        }
    }

    // Invoked from BackupTaskManager -> Whenever a task was updated
    // logic will be run when menu is open
    private void OnTaskUpdate(BackupUnit backupUnit, EBackupTask task, EBackupTaskStatus taskStatus)
    {
        // Find the menu item that corresponds to this backup unit
        UIMenuItem? unitItem = null;
        // A reverse lookup by value scans every entry, and the last match wins. It iterates an
        // array copy of the map.
        foreach (KeyValuePair<UIMenuItem, BackupUnit> kvp in _unitItemsMap.ToArray())
        {
            if (kvp.Value == backupUnit)
            {
                unitItem = kvp.Key;
            }
        }

        // A unit that is hooked but has no item makes the whole menu rebuild. This is why units
        // are hooked only after their item has been created in RefreshMenuItems.
        if (unitItem == null)
        {
            // Probably means the unit is no longer in the menu, so just refresh everything
            RefreshCompleteMenu();
            return;
        }

        // Shows the None label once the last task is no longer active.
        unitItem.RightLabel = backupUnit.TaskManager.IsLastTaskActive ? task.ToLocalizedString() : EBackupTask.None.ToLocalizedString();
    }

    private void OnActiveUnitsChanged(BackupUnit backupUnit)
    {
        // Changes while the menu is closed can be ignored, because Open rebuilds the whole list
        // anyway.
        if (!_menu.Visible)
        {
            // Just ignore when menu is not open
            return;
        }

        Engine.Logger.LogDebug("BackupManagerMenu: OnActiveUnitsChanged invoked -> Refreshing menu.");
        RefreshCompleteMenu();
    }

    private void RefreshCompleteMenu()
    {
        // Close must run first. It unhooks every task handler, so the re-hooking done in Open does
        // not subscribe anything twice.
        Close();      // Close it -> Re-prepare items
        Open();       // Open menu with new set of items
    }

    #endregion Methods - Helpers

    #region Methods - Helpers - Dynamic Items

    /// <summary>
    /// The item-to-unit map serves both selection and the yellow blip highlight in
    /// Menu_OnIndexChange.
    /// </summary>
    private void CreateUnitMenuItem(BackupUnit backupUnit)
    {
        AuroraItem auroraMenuItem = new(backupUnit.Name, PRSettingsHolder.LSettings.ActiveUnitDescription)
        {
            RightLabel = backupUnit.TaskManager.IsLastTaskActive ? backupUnit.TaskManager.LastTask.ToLocalizedString() : EBackupTask.None.ToLocalizedString()
        };

        _menu.AddItem(auroraMenuItem);
        _unitItemsMap[auroraMenuItem] = backupUnit;
    }
    #endregion Methods - Helpers - Dynamic Items
}
