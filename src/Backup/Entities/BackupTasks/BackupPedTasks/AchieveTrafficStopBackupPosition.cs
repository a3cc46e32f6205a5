/*
 * Walks a backup ped to a spot beside a target ped who sits in a vehicle, then turns the backup
 * ped to face the target's head. ProcessCore reads the target's seat and checks whether the entry
 * point of a seat is clear. That choice decides which side of the vehicle to stand on, at half the
 * vehicle's width from the head. The walk waits up to 30 seconds, and the result is reported
 * through SetStatus as Success or Failed.
 */
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks
{
    internal sealed class AchieveTrafficStopBackupPosition : BackupTask
    {
        /// <summary>
        /// The occupant to stand beside; the task fails at once if this ped is gone or is not in a
        /// vehicle.
        /// </summary>
        internal readonly Ped Target;

        internal readonly float Speed;

        internal readonly float Offset;

        /// <summary>
        /// Defaults to a walking speed of 1 and an arrival radius of 1.
        /// </summary>
        internal AchieveTrafficStopBackupPosition(Ped target)
        {
            Target = target;
            Speed = 1f;
            Offset = 1f;
            TaskType = EBackupTask.AchieveTrafficStopBackupPosition;
            TaskOwnership = EBackupTaskOwnership.Ped;
            
        }

        internal AchieveTrafficStopBackupPosition(Ped target,float speed,float offset) : this(target)
        {
            Speed = speed;
            Offset = offset;
        }

        private protected override void ProcessCore()
        {
            if (!Target.Exists() || !Target.CurrentVehicle.Exists()){SetStatus(EBackupTaskStatus.Failed);return;}
            Vehicle veh = Target.CurrentVehicle;
            Vector3 neck = Target.GetBonePosition(PedBoneId.Head);
            // Highest seat index a checked seat may take: with 4 seats this is 2.
            int vSeats = veh.Model.NumberOfSeats - 2;
            bool isMotorcycle = veh.IsBike || veh.IsBicycle || veh.IsQuadBike || veh.Model.IsJetski;
            int tgtSeat = -1;
            bool correctTgtSeat = false;
            // On anything but a two-wheeler, quad or jetski, the seat after the target's is
            // checked instead when its bone name contains "dside".
            if (!isMotorcycle && VehicleExtensions.SeatBones[Target.SeatIndex + 1].Contains("dside"))
            {
                tgtSeat = Target.SeatIndex + 1;
                correctTgtSeat = true;
            }

            // Distance from the vehicle centre to its left side, used as the sideways distance
            // from the target's head.
            float disLeft = veh.LeftPosition.DistanceTo(veh.Position);
            Vector3 pos;
            // A clear entry point puts the stand position on the +RightVector side of the head;
            // otherwise it goes on the opposite side.
            if ((correctTgtSeat && tgtSeat <= vSeats && NativeFunctions.IsEntryPointForSeatClear(veh, Target, tgtSeat, false, false)) || (!correctTgtSeat && NativeFunctions.IsEntryPointForSeatClear(veh, Target, Target.SeatIndex, false, false)))
            {
                pos = neck + veh.RightVector * disLeft;
            }
            else
            {
                pos = neck - veh.RightVector * disLeft;
            }

            // Heading from the stand position toward the head, so the ped arrives already facing
            // the target.
            float heading = MathHelper.ConvertDirectionToHeading(neck - pos);

            // If the 30000 ms wait runs out, the task still turns the ped and succeeds as long as
            // the ped is available.
            Ped.Tasks.FollowNavigationMeshToPosition(pos, heading, Speed, Offset).WaitForCompletion(30000);
            if (!Ped.IsAvailable()) { SetStatus(EBackupTaskStatus.Failed); return; }
            NativeFunctions.TaskTurnToFaceCoord(Ped, neck,1500);
            SetStatus(EBackupTaskStatus.Success);
        }
    }
}
