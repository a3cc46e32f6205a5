/*
 * Drives the menu for one backup ped, with subclasses adding their own items through the OnOpen,
 * OnShow and OnClose hooks. Open binds the menu to a ped, subscribes to its task manager, builds
 * the items, syncs their state with the ped's last task, then shows the menu. While a task is
 * active, every item outside ExclusiveItems is disabled. Backing out of the menu reopens the
 * submenu of the ped's unit, while the public Close does not. Activating CurrentStatus clears the
 * ped's tasks and returns an interruptible ped to idle.
 */
using System.Collections.Generic;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Settings;
using RAGENativeUI;
using RAGENativeUI.Elements;
using Rage;

namespace PolicingRedefined.Backup.Modules.Manager;

internal class BackupPedSubmenu<TPed> where TPed : BackupPed
{
    internal BackupPedSubmenu()
    {
        Logger.LogDebug("Initialized: " + GetType().Name + ".");
        Submenu.OnMenuClose += Submenu_OnMenuClose;
        CurrentStatus.Activated += CurrentStatus_Activated;
        ExclusiveItems.Add(CurrentTask);
        ExclusiveItems.Add(CurrentStatus);
    }

    internal void Open(TPed backupPed, string displayName)
    {
        // The check runs before Reference is assigned, so a refused Open leaves the previous ped
        // in place and adds no handler.
        if (!BasicUI.MenuRequirements() || !backupPed.IsAvailableSimple()) return;

        Reference = backupPed;
        // Close removes this handler again, so each Open should be paired with one Close to avoid
        // duplicate subscriptions.
        Reference.TaskManager.OnPedTaskUpdate += OnTaskUpdate;

        Submenu.SubtitleText = displayName;
        Submenu.AddItem(CurrentTask);
        OnOpen();
        Submenu.RefreshIndex();
        // Calls the handler once by hand with the last known task, so the label and enabled states
        // are right before the menu appears instead of waiting for the next task event.
        OnTaskUpdate(Reference, Reference.TaskManager.LastTask, Reference.TaskManager.LastTaskStatus);

        Submenu.Open();
        OnShow();
    }

    #region STANDARD ITEMS

    private protected TPed Reference;
    private protected readonly AuroraMenu Submenu = new(string.Empty) { ReselectLastItem = false };
    /// <summary>
    /// Items in this set keep their own Enabled value when ToggleAllItems runs; the constructor
    /// adds CurrentTask and CurrentStatus.
    /// </summary>
    private protected readonly HashSet<UIMenuItem> ExclusiveItems = [];
    private protected readonly AuroraItem CurrentTask = new(PRSettingsHolder.LSettings.BackupCurrentTask,
        PRSettingsHolder.LSettings.BackupPedCurrentTaskDescription)
    {
        Enabled = false
    };

    private protected readonly AuroraItem CurrentStatus =
        new(PRSettingsHolder.LSettings.BackupPedCurrentStatus,
            PRSettingsHolder.LSettings.BackupPedCurrentStatusDescription);

    internal void Close()
    {
        Close(false);
    }

    /// <summary>
    /// OnClose runs while the items are still in the menu, then the menu is emptied so the next
    /// Open can rebuild it from scratch.
    /// </summary>
    private void Close(bool reopenUnitSubmenu)
    {
        OnClose();
        Submenu.Close();
        Submenu.Clear();
        Reference.TaskManager.OnPedTaskUpdate -= OnTaskUpdate;

        if (reopenUnitSubmenu)
            BackupUnitSubmenu.Select(Reference.CurrentUnit, Reference.CurrentUnit.Name);
    }

    private void Submenu_OnMenuClose(UIMenu sender)
    {
        Close(true);
    }

    private void CurrentStatus_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        // The work runs on a new GameFiber, named after this class, the current Reference and the
        // handler.
        GameFiber.StartNew(delegate
        {
            // A ped that does not implement IInterruptible leaves the menu open and its tasks
            // untouched.
            if (Reference is not IInterruptible interruptible) return;

            Close();
            Reference.TaskManager.Clear(true, true);
            interruptible.ResetToIdle();
        }, $"{nameof(BackupPedSubmenu<TPed>)}[{Reference}].{nameof(CurrentStatus_Activated)}");
    }

    protected internal void OnBackupPedRemoved(BackupPed backupPed)
    {
        // Removals of other peds, or removals while the menu is hidden, are ignored.
        if (!Submenu.Visible || backupPed != Reference) return;

        Close(true);
        BasicUI.DisplayNotification(PRSettingsHolder.LSettings.Backup, PRSettingsHolder.LSettings.BackupPedInactive,
            false);
    }
    
    private void OnTaskUpdate(BackupPed backupPed, EBackupTask task, EBackupTaskStatus taskStatus)
    {
        if (backupPed != Reference) return;

        // The choice rests on IsLastTaskActive, not on the taskStatus argument.
        if (Reference.TaskManager.IsLastTaskActive)
        {
            CurrentTask.RightLabel = task.ToLocalizedString();
            ToggleAllItems(false);
        }
        else
        {
            CurrentTask.RightLabel = EBackupTask.None.ToLocalizedString();
            ToggleAllItems(true);
        }
    }

    /// <summary>
    /// Example: with items CurrentTask, CurrentStatus and A, ToggleAllItems(false) disables only A.
    /// </summary>
    private protected void ToggleAllItems(bool enabled)
    {
        foreach (var menuItem in Submenu.MenuItems)
            if (!ExclusiveItems.Contains(menuItem))
                menuItem.Enabled = enabled;
    }

    private protected virtual void OnOpen()
    {
    }

    private protected virtual void OnShow()
    {
    }

    private protected virtual void OnClose()
    {
    }

    #endregion STANDARD ITEMS
}
