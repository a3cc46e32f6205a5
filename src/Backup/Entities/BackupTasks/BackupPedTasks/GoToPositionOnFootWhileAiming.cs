/*
 * Walks the backup ped on foot to a position while aiming at a target entity, using one native
 * task. It waits for that task up to a timeout, then reports Failed if the target is gone at the
 * start or the ped is unavailable afterwards, and Success otherwise.
 */
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;

internal class GoToPositionOnFootWhileAiming : BackupTask
{
    internal readonly Vector3 Position;
    internal readonly Entity Target;
    internal readonly float Offset;
    internal readonly float Speed;
    internal readonly float SlowOffset;
    internal readonly bool Shoot;
    internal readonly int Timeout;

    /// <summary>
    /// Fills in the defaults: slow-down distance 5, no shooting, and a 60000 ms timeout.
    /// </summary>
    internal GoToPositionOnFootWhileAiming(Vector3 position, Entity target, float offset, float speed)
    {
        Position = position;
        Target = target;
        Offset = offset;
        Speed = speed;
        SlowOffset = 5f;
        Shoot = false;
        Timeout = 60000;
        TaskType = EBackupTask.GoToPositionOnFootWhileAiming;
        TaskOwnership = EBackupTaskOwnership.Ped;
    }
    /// <summary>
    /// Chains to the short constructor first, then overwrites its three defaults with the caller's
    /// values.
    /// </summary>
    internal GoToPositionOnFootWhileAiming(Vector3 position, Entity target, float offset, float speed, float slowOffset, bool shoot, int timeout)
        : this(position, target, offset, speed)
    {
        SlowOffset = slowOffset;
        Shoot = shoot;
        Timeout = timeout;
    }

    private protected override void ProcessCore()
    {
        if (!Target.Exists())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        NativeFunctions.TaskGoToPositionWhileAimingAtEntity(Ped, Position, Target, Speed, Shoot, Offset, SlowOffset, true, false, -957453492);
        // Waits on the task by its native name, for at most Timeout ms. A timeout still ends in
        // Success as long as the ped stays available.
        Task.GetTask(Ped, "TASK_GO_TO_COORD_WHILE_AIMING_AT_ENTITY").WaitForCompletion(Timeout);

        if (!Ped.IsAvailable())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        SetStatus(EBackupTaskStatus.Success);
    }
}
