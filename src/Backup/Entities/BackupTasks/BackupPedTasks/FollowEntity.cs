/*
 * Makes a backup ped follow an entity at a fixed offset through a native follow task. It then
 * blocks while the ped stays available and the native task with id 35 is active. If the target is
 * missing at the start, the status is set to Failed.
 */
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks
{
    internal sealed class FollowEntity : BackupTask
    {
        internal readonly Entity Target;

        /// <summary>
        /// Position kept relative to the target, passed straight to the native follow task.
        /// </summary>
        internal readonly Vector3 Offset;

        internal readonly float Speed;

        /// <summary>
        /// Passed to the native in milliseconds; the default is -1.
        /// </summary>
        internal readonly int Timeout;

        internal FollowEntity(Entity target,Vector3 offset,float speed,int timeout = -1)
        {
            Target = target;
            Offset = offset;
            Speed = speed;
            Timeout = timeout;
            TaskType = EBackupTask.FollowEntity;
            TaskOwnership = EBackupTaskOwnership.Ped;
        }

        private protected override void ProcessCore()
        {
            if (!Target.Exists()) { SetStatus(EBackupTaskStatus.Failed); return; }
            NativeFunctions.TaskFollowToOffsetOfEntity(Ped,Target,Offset,Speed,Timeout,0.1f,true);
            // No time limit on this wait; it ends only when the ped is unavailable or the task id
            // 35 is no longer active.
            GameFiber.WaitWhile(() => Ped.IsAvailableSimple() && NativeFunctions.GetIsTaskActive(Ped,35));
        }
    }
}
