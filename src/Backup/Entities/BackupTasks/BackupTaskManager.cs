using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Core;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks;

/// <summary>
/// Backup task(s) manager. Handles all task decisions made for backup.
/// </summary>
internal sealed class BackupTaskManager
{
    /// <summary>
    /// -1 is the sentinel value for no timeout.
    /// </summary>
    private const int NoTimeout = -1;

    // Task owner
    private readonly BackupPed? _backupPed;
    private readonly BackupUnit? _backupUnit;
    private readonly EBackupTaskOwnership _taskOwnership;
    private Ped? Ped => _backupPed?.Entity;

    // Task object & control(s)
    private BackupTask? _currentTaskObject;

    // Properties & Fields
    internal EBackupTask LastTask { get; private set; }
    private EBackupTaskStatus _lastTaskStatus;
    /// <summary>
    /// Setting the status also pushes it into the current task object. It then raises the event for
    /// the owner type, so external status changes reach both.
    /// </summary>
    internal EBackupTaskStatus LastTaskStatus
    {
        get => _lastTaskStatus;
        set
        {
            _lastTaskStatus = value;
            // The backup manager may have received a task completion from an external source and
            // should update the current task's status.
            if (_currentTaskObject != null)
            {
                _currentTaskObject.Status = _lastTaskStatus;
            }
            // Event out to clients who wish to receive anything related to tasks.
            if (_taskOwnership == EBackupTaskOwnership.Ped)
            {
                OnPedTaskUpdate?.Invoke(_backupPed, LastTask, _lastTaskStatus);
            }
            else
            {
                OnUnitTaskUpdate?.Invoke(_backupUnit, LastTask, _lastTaskStatus);
            }
        }
    }
    /// <summary>
    /// The null-forgiving access relies on LastTask being non-None only after StartTask has
    /// assigned _currentTaskObject. Clear resets LastTask to None.
    /// </summary>
    internal bool IsLastTaskActive => LastTask != EBackupTask.None && _currentTaskObject!.IsActive
        && _lastTaskStatus == EBackupTaskStatus.Executing;
    /// <summary>
    /// Also reports failure when the owner is gone, even if the stored status is not Failed.
    /// </summary>
    internal bool HasLastTaskFailed =>
        _lastTaskStatus == EBackupTaskStatus.Failed
        || (_taskOwnership == EBackupTaskOwnership.Ped && !_backupPed.Entity.IsAvailableSimple())
        || (_taskOwnership == EBackupTaskOwnership.Unit && (!_backupUnit.IsValid || _backupUnit.AboutToBeInvalidated));
    internal bool HasLastTaskSucceeded => _lastTaskStatus == EBackupTaskStatus.Success;
    internal PedGrabTask? GrabTask { get; private set; }
    internal bool IsGrabbing => GrabTask is { IsActive: true };

    // Task Manager Events
    internal event BackupPedTaskUpdateDelegate? OnPedTaskUpdate;
    internal event BackupUnitTaskUpdateDelegate? OnUnitTaskUpdate;

    /// <summary>
    /// One constructor per owner type; the other owner field stays null.
    /// </summary>
    internal BackupTaskManager(BackupPed backupPed)
    {
        _backupPed = backupPed;
        _taskOwnership = EBackupTaskOwnership.Ped;
    }

    internal BackupTaskManager(BackupUnit backupUnit)
    {
        _backupUnit = backupUnit;
        _taskOwnership = EBackupTaskOwnership.Unit;
    }

    /// <summary>
    /// Starts the designated <see cref="BackupTask"/>.
    /// </summary>
    /// <param name="task">Task to start.</param>
    /// <param name="waitForCompletion">Whether to block the current fiber until the task has completed.</param>
    /// <param name="timeout">If waiting for completion, how long to wait before timing out. 0 or -1 for no timeout.</param>
    internal void StartTask(BackupTask task, bool waitForCompletion = false, int timeout = NoTimeout)
    {
        // Only one task runs at a time. An active task is stopped before being replaced.
        if (_currentTaskObject != null && _currentTaskObject.IsActive)
        {
            Logger.LogWarn("Assigning a new task while another is still active should be avoided. Consult the next line for details:");
            var owner = _currentTaskObject.TaskOwnership == EBackupTaskOwnership.Ped ? _backupPed?.ToString() : _backupUnit?.ToString();
            Logger.LogWarn($"Ownership: {_currentTaskObject.TaskOwnership}; Owner: {owner}; Active: {LastTask}; Status: {LastTaskStatus}");
            Logger.LogWarn("Stopping the active task to assign the new one.");
            _currentTaskObject.Stop();
        }
        _currentTaskObject = task;
        LastTask = _currentTaskObject.TaskType;

        if (_taskOwnership == EBackupTaskOwnership.Ped)
        {
            _currentTaskObject.SetOwnership(_backupPed);
        }
        else
        {
            _currentTaskObject.SetOwnership(_backupUnit);
        }
        _currentTaskObject.Start();
        // Timeouts below -1 (e.g. -2) return without waiting. 0 and -1 wait with no limit, and a
        // positive value waits at most that many ms.
        if (!waitForCompletion || timeout < NoTimeout)
        {
            return;
        }

        switch (timeout)
        {
            case > 0:
                _currentTaskObject.WaitForCompletion(timeout);
                break;
            default:
                _currentTaskObject.WaitForCompletion();
                break;
        }
    }

    /// <summary>
    /// Clears last task information. Use when no tasks are actively in use and a state is needed to be known whenever to access <see cref="LastTaskStatus"/>. 
    /// </summary>
    internal void Clear(bool clearGtaTasks = false, bool clearSecondaryTasks = true)
    {
        LastTask = EBackupTask.None;
        // This goes through the property, so the current task gets status None and the event fires
        // before the task is stopped.
        LastTaskStatus = EBackupTaskStatus.None;

        _currentTaskObject?.Stop();

        // GTA tasks and the grab task exist only for ped owners. Unit owners only have their
        // status reset.
        if (_taskOwnership == EBackupTaskOwnership.Ped)
        {
            if (clearGtaTasks && Ped.IsAvailable())
            {
                Ped!.ClearAllTasks();
            }
            if (clearSecondaryTasks)
            {
                GrabTask?.Stop();
            }
        }
    }

    /// <summary>
    /// Begins grabbing a designated ped. Running grab tasks are cancelled for the newly designated ped.
    /// </summary>
    /// <param name="pedToGrab">Ped to grab and bring to owner.</param>
    internal void GrabPed(Ped pedToGrab)
    {
        // Ignored for unit owners, while a grab is already active, or when either ped is
        // unavailable.
        if (_taskOwnership != EBackupTaskOwnership.Ped || !Ped.IsAvailable() || IsGrabbing || !pedToGrab.IsAvailable())
        {
            return;
        }

        GrabTask = new PedGrabTask(Ped!, pedToGrab);
        GrabTask.Start();
    }

    /// <summary>
    /// Only a unit's active RespondToPosition or RespondToTrafficStop task is switched. Repeat
    /// calls do nothing once the status is already InterruptedByPursuit.
    /// </summary>
    internal void TrySetDispatchTaskInterruptedByPursuit()
    {
        if (_taskOwnership != EBackupTaskOwnership.Unit)
        {
            return;
        }
        if (LastTaskStatus == EBackupTaskStatus.InterruptedByPursuit)
        {
            return;
        }

        // System responds based on last job status.
        if (_currentTaskObject is not { IsActive: true })
        {
            return;
        }
        if (LastTask != EBackupTask.RespondToPosition
            && LastTask != EBackupTask.RespondToTrafficStop)
        {
            return;
        }

        // Clear resets the status to None, so the interrupted status must be set after it. The
        // event therefore reports LastTask as None.
        Clear(false);
        LastTaskStatus = EBackupTaskStatus.InterruptedByPursuit;
        InputController.RemoveDispatchedUnit(_backupUnit!);
    }

    /// <summary>
    /// Same rules as the pursuit variant, except the unit is not removed from dispatch.
    /// </summary>
    internal void TrySetDispatchTaskInterruptedByCombat()
    {
        if (_taskOwnership != EBackupTaskOwnership.Unit)
        {
            return;
        }
        if (LastTaskStatus == EBackupTaskStatus.InterruptedByCombat)
        {
            return;
        }

        // System responds based on last job status.
        if (_currentTaskObject is not { IsActive: true })
        {
            return;
        }
        if (LastTask != EBackupTask.RespondToPosition
            && LastTask != EBackupTask.RespondToTrafficStop)
        {
            return;
        }

        Clear(false);
        LastTaskStatus = EBackupTaskStatus.InterruptedByCombat;
    }
}
