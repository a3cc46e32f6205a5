/*
 * Opens the right submenu for a backup unit and runs it. The non-generic class keeps one submenu
 * per unit kind, built by Create and subscribed to BackupController.OnBackupUnitRemoved, and
 * Select picks one by the unit's runtime type. The generic base lists the current task, any items
 * a subclass adds in OnOpen, and Dismiss at the end. While a task is active, every other item is
 * disabled. An optional ped scroller marks the chosen ped with a yellow blip and a yellow arrow
 * marker, and this mark is cleared when the selection moves away or the menu opens or closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Backup.Modules.Manager.UnitSubmenus;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using PolicingRedefined.Settings;
using RAGENativeUI;
using RAGENativeUI.Elements;
using Rage;

namespace PolicingRedefined.Backup.Modules.Manager;

internal sealed class BackupUnitSubmenu : BackupUnitSubmenu<BackupUnit>
{
    private static BackupUnitSubmenu _baseInstance;
    private static K9PatrolUnitSubmenu _k9PatrolInstance;
    private static PatrolUnitSubmenu _patrolInstance;
    private static TowUnitSubmenu _towInstance;
    private static FireUnitSubmenu _fireInstance;
    private static EMSUnitSubmenu _emsInstance;
    internal static PartnerUnitSubmenu PartnerInstance { get; private set; }

    /// <summary>
    /// Must run before Select, since every instance field stays null until this assigns it.
    /// </summary>
    internal static void Create()
    {
        _baseInstance = new BackupUnitSubmenu();
        BackupController.OnBackupUnitRemoved += _baseInstance.OnBackupUnitRemoved;
        _k9PatrolInstance = new K9PatrolUnitSubmenu();
        BackupController.OnBackupUnitRemoved += _k9PatrolInstance.OnBackupUnitRemoved;
        _patrolInstance = new PatrolUnitSubmenu();
        BackupController.OnBackupUnitRemoved += _patrolInstance.OnBackupUnitRemoved;
        _towInstance = new TowUnitSubmenu();
        BackupController.OnBackupUnitRemoved += _towInstance.OnBackupUnitRemoved;
        _fireInstance = new FireUnitSubmenu();
        BackupController.OnBackupUnitRemoved += _fireInstance.OnBackupUnitRemoved;
        _emsInstance = new EMSUnitSubmenu();
        BackupController.OnBackupUnitRemoved += _emsInstance.OnBackupUnitRemoved;
        PartnerInstance = new PartnerUnitSubmenu();
        BackupController.OnBackupUnitRemoved += PartnerInstance.OnBackupUnitRemoved;
    }

    /// <summary>
    /// Cases are tested in order, so a K9PatrolUnit goes to the K9 submenu even if it also matches
    /// BasePatrolUnit, and any unit matching no case uses the base instance. The partner submenu is
    /// opened without displayName.
    /// </summary>
    internal static void Select(BackupUnit backupUnit, string displayName)
    {
        switch (backupUnit)
        {
            case K9PatrolUnit k9PatrolUnit:
                _k9PatrolInstance.Open(k9PatrolUnit, displayName);
                break;
            case BasePatrolUnit patrolUnit:
                _patrolInstance.Open(patrolUnit, displayName);
                break;
            case TowUnit towUnit:
                _towInstance.Open(towUnit, displayName);
                break;
            case FireUnit fireUnit:
                _fireInstance.Open(fireUnit, displayName);
                break;
            case EMSUnit emsUnit:
                _emsInstance.Open(emsUnit, displayName);
                break;
            case PartnerUnit:
                PartnerInstance.Open();
                break;
            default:
                _baseInstance.Open(backupUnit, displayName);
                break;
        }
    }
}

#region BACKUP UNIT SUBMENU

internal class BackupUnitSubmenu<TUnit> where TUnit : BackupUnit
{
    internal BackupUnitSubmenu()
    {
        _className = GetType().Name;
        Logger.LogDebug("Initialized: " + _className + ".");
        Submenu.OnMenuClose += Submenu_OnMenuClose;
        Dismiss.Activated += Dismiss_Activated;
        ExclusiveItems.Add(_currentTask);
        ExclusiveItems.Add(Dismiss);
    }
    
    internal void Open(TUnit backupUnit, string displayName)
    {
        // An invalid unit is refused before Reference changes, so no handler is added.
        if (!BasicUI.MenuRequirements() || !backupUnit.IsValid) return;

        Reference = backupUnit;
        Reference.TaskManager.OnUnitTaskUpdate += OnTaskUpdate;

        Submenu.SubtitleText = displayName;
        Submenu.AddItem(_currentTask);
        OnOpen();
        // Dismiss is added after OnOpen so it always sits below the items a subclass adds.
        Submenu.AddItem(Dismiss);
        Submenu.RefreshIndex();
        OnTaskUpdate(Reference, Reference.TaskManager.LastTask, Reference.TaskManager.LastTaskStatus);

        Submenu.Open();
        OnShow();
    }

    #region GENERAL STUFF

    private static readonly Vector3 PedMarkerOffset = new(0.0f, 0.0f, 0.3f);
    private readonly string _className;
    /// <summary>
    /// Stays null unless a derived class assigns it; every ped-highlight handler checks for null
    /// first.
    /// </summary>
    private protected AuroraListScrollerItem<BackupPed> PedManager;
    private protected TUnit Reference;
    private protected readonly AuroraMenu Submenu = new(string.Empty) { ReselectLastItem = false };
    private protected readonly HashSet<UIMenuItem> ExclusiveItems = [];
    private readonly AuroraItem _currentTask = new(PRSettingsHolder.LSettings.BackupCurrentTask,
        PRSettingsHolder.LSettings.BackupUnitCurrentTaskDescription)
    {
        Enabled = false
    };

    /// <summary>
    /// Index 0 is Normal and 1 is Force; Dismiss_Activated passes Index == 1 as the force flag.
    /// </summary>
    private protected readonly AuroraListScrollerItem<string> Dismiss =
        new("~o~" + PRSettingsHolder.LSettings.Dismiss, PRSettingsHolder.LSettings.BackupUnitDismissDescription,
            [PRSettingsHolder.LSettings.Normal, PRSettingsHolder.LSettings.Force]);

    /// <summary>
    /// Colour given back to a highlighted ped's blip when the highlight is removed; this class only
    /// reads it.
    /// </summary>
    private protected System.Drawing.Color ResetPedBlipColor;

    internal void Close()
    {
        Close(false);
    }

    /// <summary>
    /// Backing out of the menu passes true and returns to BackupManagerMenu; the public Close
    /// passes false.
    /// </summary>
    private protected virtual void Close(bool reopenManagerMenu)
    {
        OnClose();
        Submenu.Close();
        Submenu.Clear();
        Reference.TaskManager.OnUnitTaskUpdate -= OnTaskUpdate;
        if (reopenManagerMenu)
            BackupManagerMenu.Instance.Open();
    }

    private void Submenu_OnMenuClose(UIMenu sender)
    {
        Close(true);
    }

    private void Dismiss_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(delegate
        {
            try
            {
                // During a felony stop, a patrol unit that is traffic-stop backup cannot be
                // dismissed; the menu stays open and a notice is shown.
                if (TrafficStopController.IsFelonyStopActive && Reference is BasePatrolUnit {IsTrafficStopBackup: true})
                {
                    BasicUI.DisplayNotification("~b~" + PRSettingsHolder.LSettings.BackupManagerMenu,
                        PRSettingsHolder.LSettings.BackupFelonyStopUnitDismissForbidden, false);
                    return;
                }

                // The menu is closed first, so the unit's removal event finds it hidden and does
                // not reopen the manager menu.
                Close();
                Reference.DismissAndCruise(true, Dismiss.Index == 1);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // A ThreadAbortException from an aborted fiber is ignored; any other exception is
                // logged and shown as an error notification.
                Logger.LogException(ex, _className + ".cs: " + nameof(Dismiss_Activated));
                BasicUI.DisplayErrorNotification();
            }
        }, _className + "." + nameof(Dismiss_Activated));
    }

    protected internal void OnBackupUnitRemoved(BackupUnit backupUnit)
    {
        // Only reacts when the menu is visible and showing the removed unit; it then returns to
        // the manager menu.
        if (!Submenu.Visible || backupUnit != Reference) return;

        Close(true);
        BasicUI.DisplayNotification("~y~" + PRSettingsHolder.LSettings.Backup + "~s~",
            PRSettingsHolder.LSettings.BackupUnitInactive, false);
    }

    private void OnTaskUpdate(BackupUnit backupUnit, EBackupTask task, EBackupTaskStatus taskStatus)
    {
        if (backupUnit != Reference) return;

        // As with peds, IsLastTaskActive decides, not the taskStatus argument; Dismiss and the
        // task label are never disabled.
        if (Reference.TaskManager.IsLastTaskActive)
        {
            _currentTask.RightLabel = task.ToLocalizedString();
            ToggleAllItems(false);
        }
        else
        {
            _currentTask.RightLabel = EBackupTask.None.ToLocalizedString();
            ToggleAllItems(true);
        }
    }

    private protected void ToggleAllItems(bool enabled)
    {
        foreach (var menuItem in Submenu.MenuItems)
            if (!ExclusiveItems.Contains(menuItem))
                menuItem.Enabled = enabled;
    }

    /// <summary>
    /// Clears any highlight left from an earlier unit; overrides should call the base to keep this.
    /// </summary>
    private protected virtual void OnOpen()
    {
        ResetLastSelectedPed();
    }

    private protected virtual void OnShow()
    {
    }

    private protected virtual void OnClose()
    {
        ResetLastSelectedPed();
    }

    #endregion GENERAL STUFF

    #region PED MANAGER

    /// <summary>
    /// PedManager must be assigned before this is called, and each call adds another set of
    /// handlers.
    /// </summary>
    private protected void SetupPedManager()
    {
        PedManager.Formatter = PedManager_Formatter;
        Submenu.OnIndexChange += Submenu_OnIndexChange;
        PedManager.IndexChanged += PedManager_IndexChanged;
        PedManager.Activated += PedManager_Activated;
    }

    /// <summary>
    /// Moving the cursor off the scroller removes the highlight, and landing on it highlights the
    /// ped currently shown.
    /// </summary>
    private void Submenu_OnIndexChange(UIMenu sender, int newIndex)
    {
        if (PedManager is null) return;

        if (!PedManager.Selected)
        {
            if (_lastSelectedPed is not null) ResetLastSelectedPed();
        }
        else
        {
            UpdateSelectedPed();
        }
    }

    private void PedManager_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
    {
        // The pattern also rejects a null PedManager.
        if (PedManager is not {Selected: true}) return;

        UpdateSelectedPed();
    }

    private EntityMarker _lastSelectedMarker;
    private BackupPed _lastSelectedPed;

    private protected virtual void PedManager_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
    }

    private protected virtual string PedManager_Formatter(BackupPed backupPed)
    {
        return DelegateHelper.BackupPedGetLastname(backupPed);
    }

    private void ResetLastSelectedPed()
    {
        // If the highlighted ped's blip no longer exists, the method returns at once and the
        // marker and stored ped are left as they are.
        if (PedManager is null || _lastSelectedPed is null || !_lastSelectedPed.Blip.Exists()) return;

        _lastSelectedMarker?.Delete();
        _lastSelectedMarker = null;
        _lastSelectedPed.Blip.Color = ResetPedBlipColor;
        _lastSelectedPed = null;
    }

    private void UpdateSelectedPed()
    {
        if (PedManager is null) return;

        ResetLastSelectedPed();
        // With an empty scroller, nothing is highlighted after the reset.
        if (PedManager.Items.Count is 0) return;

        var selectedPed = PedManager.SelectedItem;
        if (selectedPed.Blip.Exists()) selectedPed.Blip.Color = System.Drawing.Color.Yellow;
        _lastSelectedPed = selectedPed;
        UpdateSelectedPedMarker();
    }

    private void UpdateSelectedPedMarker()
    {
        // The reset just before normally nulls the marker, so a new arrow is drawn for each newly
        // selected ped; one that already exists is kept.
        if (_lastSelectedMarker != null) return;

        _lastSelectedMarker = EntityMarker.ArrowDown(_lastSelectedPed.Entity, System.Drawing.Color.Yellow, false, true,
            PedMarkerOffset);
        _lastSelectedMarker.Draw();
    }

    #endregion PED MANAGER
}

#endregion BACKUP UNIT SUBMENU
