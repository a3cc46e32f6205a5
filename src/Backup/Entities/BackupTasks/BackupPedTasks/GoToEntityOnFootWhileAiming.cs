/*
 * Moves a backup ped toward an entity while aiming at it, through the native
 * go-to-entity-while-aiming task, optionally shooting. The wait is capped at Timeout milliseconds.
 * The task fails if the target is missing at the start or the ped is unavailable at the end.
 */
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks
{
    internal sealed class GoToEntityOnFootWhileAiming : BackupTask
    {
        internal readonly Entity Target;

        internal readonly float Offset;

        internal readonly float Speed;

        /// <summary>
        /// Passed to the native right after Offset; defaults to 5.
        /// </summary>
        internal readonly float SlowOffset;

        internal readonly bool Shoot;

        /// <summary>
        /// Upper bound in milliseconds for the wait; defaults to 60000.
        /// </summary>
        internal readonly int Timeout;

        internal GoToEntityOnFootWhileAiming(Entity target, float offset, float speed)
        {
            Target = target;
            Offset = offset;
            Speed = speed;
            SlowOffset = 5f;
            Shoot = false;
            Timeout = 60000;
            TaskType = EBackupTask.GoToEntityOnFootWhileAiming;
            TaskOwnership = EBackupTaskOwnership.Ped;
        }

        internal GoToEntityOnFootWhileAiming(Entity target,float offset,float speed,float slowOffset,int timeout,bool shoot) : this(target, offset, speed)
        {
            SlowOffset = slowOffset;
            Timeout = timeout;
            Shoot = shoot;
        }

        private protected override void ProcessCore()
        {
            if (!Target.Exists()) { SetStatus(EBackupTaskStatus.Failed); return; }
            // The target is both the destination and the aim target. Shoot sets whether the ped
            // fires, and the final hash is passed to the native unchanged.
            NativeFunctions.TaskGoToEntityWhileAimingAtEntity(Ped,Target,Target,Speed,Shoot,Offset,SlowOffset,true,false,unchecked((int)0xC6EE6B4C));
            // Reaching Timeout is not a failure; only an unavailable ped fails the task.
            Task.GetTask(Ped, "TASK_GO_TO_ENTITY_WHILE_AIMING_AT_ENTITY").WaitForCompletion(Timeout);
            if (!Ped.IsAvailable()) { SetStatus(EBackupTaskStatus.Failed); return; }
            SetStatus(EBackupTaskStatus.Success);
        }
    }
}
