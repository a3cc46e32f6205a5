/*
 * Walks a backup ped to an entity on foot through the shared BaseGoToEntityOnFoot helper, then
 * optionally turns it to face the entity. Success only needs the ped to still be available.
 */
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks
{
    internal sealed class GoToEntityOnFoot : BackupTask
    {
        internal readonly Entity Entity;

        internal readonly float Offset;

        internal readonly float Speed;

        internal readonly int Timeout;

        internal readonly bool FaceEntity;

        /// <summary>
        /// Defaults to a 60000 ms timeout and no final turn.
        /// </summary>
        internal GoToEntityOnFoot(Entity entity,float offset, float speed = 1f)
        {
            Entity = entity;
            Offset = offset;
            Speed = speed;
            Timeout = 60000;
            FaceEntity = false;
            TaskType = EBackupTask.GoToEntityOnFoot;
            TaskOwnership = EBackupTaskOwnership.Ped;
        }

        internal GoToEntityOnFoot(Entity entity,float offset,float speed,int timeout,bool faceEntity) : this(entity,offset,speed)
        {
            Timeout = timeout;
            FaceEntity = faceEntity;
        }

        private protected override void ProcessCore()
        {
            BaseGoToEntityOnFoot(Ped, Entity, Timeout, Offset, Speed);
            // Only the ped's availability decides failure here; a target that vanished during the
            // walk does not fail the task.
            if (!Ped.IsAvailableSimple()) { SetStatus(EBackupTaskStatus.Failed); return; }
            // Turns only when asked to and while the entity still exists; otherwise the task
            // succeeds without turning.
            if (FaceEntity && Entity.Exists())
            {
                NativeFunctions.TaskTurnToFaceEntity(Ped,Entity,1500);
                // Waits with no timeout until the task with id 225 is no longer active.
                GameFiber.WaitWhile(() => NativeFunctions.GetIsTaskActive(Ped, 225));
            }
            SetStatus(EBackupTaskStatus.Success);
        }
    }
}
