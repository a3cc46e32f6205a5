/*
 * Sends a backup ped along the navigation mesh to a position and heading, waiting at most Timeout
 * milliseconds, and succeeds if the ped is still available afterwards.
 */
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks
{
    internal sealed class GoToPositionOnFoot : BackupTask
    {
        internal readonly Vector3 Position;

        internal readonly float Heading;

        internal readonly float Speed;

        internal readonly float Threshold;

        internal readonly int Timeout;

        /// <summary>
        /// Defaults to an arrival threshold of 1.25 and a 60000 ms timeout.
        /// </summary>
        internal GoToPositionOnFoot(Vector3 position,float heading,float speed)
        {
            Position = position;
            Heading = heading;
            Speed = speed;
            Threshold = 1.25f;
            Timeout = 60000;
            TaskType = EBackupTask.GoToPositionOnFoot;
            TaskOwnership = EBackupTaskOwnership.Ped;
        }

        internal GoToPositionOnFoot(Vector3 position,float heading,float speed,float threshold,int timeout = 60000) : this(position,heading,speed)
        {
            Threshold = threshold;
            Timeout = timeout;
        }

        private protected override void ProcessCore()
        {
            // The walk stops counting as in progress once the ped is within Threshold of Position
            // or Timeout passes; either way, an available ped means Success.
            Ped.Tasks.FollowNavigationMeshToPosition(Position, Heading, Speed, Threshold).WaitForCompletion(Timeout);
            if (!Ped.IsAvailableSimple()) { SetStatus(EBackupTaskStatus.Failed); return; }
            SetStatus(EBackupTaskStatus.Success);
        }
    }
}
