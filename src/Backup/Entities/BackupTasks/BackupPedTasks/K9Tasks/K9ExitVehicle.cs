/*
 * Gets a K9 dog out of its current vehicle, and counts it as done if the dog is in no vehicle.
 * With no door at seat index plus one, the dog is warped out. Otherwise, when IncludeOfficer is
 * set and the officer is available, the officer leaves any vehicle and walks beside the dog's door
 * to open it. A passenger-side dog then plays the "get_out" synchronized scene on the seat bone,
 * while other seats use a normal exit. The door closes, and an interrupted PolicePed officer is
 * handed back with InterruptByTask(false).
 */
using PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks.K9Tasks;

internal sealed class K9ExitVehicle : BackupTask
{
    /// <summary>
    /// When false, the officer is not brought over and the door is opened without them.
    /// </summary>
    internal readonly bool IncludeOfficer;

    internal K9ExitVehicle(bool includeOfficer = true)
    {
        IncludeOfficer = includeOfficer;
        TaskType = EBackupTask.K9ExitVehicle;
        TaskOwnership = EBackupTaskOwnership.Ped;
    }

    private protected override void ProcessCore()
    {
        if (BackupPed is not K9Base dogBase)
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }
        var veh = Ped.CurrentVehicle;
        if (!veh.Exists())
        {
            // A dog that is already out of a vehicle needs nothing done, so this is a success.
            SetStatus(EBackupTaskStatus.Success);
            return;
        }

        var officer = dogBase.GetOfficer();
        Backup.Entities.BackupPeds.Police.PolicePed? pOfficer = null;

        var doors = veh.GetVehicleDoors(out _);
        // Same door rule as entering: the door index is the seat index plus one.
        var door = doors.Find(d => d.Index == Ped.SeatIndex + 1);
        if (door == null)
        {
            Ped.Tasks.ClearSecondary();
            Ped.Tasks.LeaveVehicle(LeaveVehicleFlags.WarpOut).WaitForCompletion(5000);
            SetStatus(Ped.IsAvailableSimple() ? EBackupTaskStatus.Success : EBackupTaskStatus.Failed);
            return;
        }
        // Puts the dog back in the seated pose if needed before the officer's approach and the
        // door opening.
        if (!DogAnimations.IsPlayingVehSitAnimation(Ped))
        {
            DogAnimations.PlayVehSitAnimation(Ped);
        }
        var vehDoor = new VehDoor(door);
        if (IncludeOfficer && officer.IsAvailable())
        {
            pOfficer = (dogBase as K9Dog)?.Officer;
            pOfficer?.InterruptByTask();

            officer.ClearAllTasks();
            bool isOfficerAvailable = true;
            if (officer.IsInAnyVehicle(false))
            {
                officer.Tasks.LeaveVehicle(LeaveVehicleFlags.None).WaitForCompletion(5000);
                // After the officer leaves, the walk only goes ahead if the officer, the dog and
                // the vehicle all still exist.
                isOfficerAvailable = officer.IsAvailable() && Ped.IsAvailableSimple() && veh.Exists();
            }

            if (isOfficerAvailable)
            {
                // The sign puts the officer on the door's side. For example, with the bone at
                // (0,0,0) and a right vector of (1,0,0), a passenger side gives (1.8,0,0) and a
                // heading that faces back toward the bone.
                float dirMod = vehDoor.IsSeatPassengerSide ? 1f : -1f;
                Vector3 doorBonePos = veh.GetBonePosition(vehDoor.SeatBone);
                Vector3 passengerOffset = doorBonePos + veh.RightVector * 1.8f * dirMod;
                float heading = MathHelper.ConvertDirectionToHeading(doorBonePos - passengerOffset);
                if (pOfficer != null)
                {
                    pOfficer.TaskManager.StartTask(new GoToPositionOnFoot(passengerOffset, heading, 1f, 0.5f, 60000), true);
                }
                else
                {
                    officer.Tasks.FollowNavigationMeshToPosition(passengerOffset, heading, 1f, 0.5f, 60000).WaitForCompletion();
                }
                if (!Ped.IsAvailableSimple() || !veh.Exists())
                {
                    SetStatus(EBackupTaskStatus.Failed);
                    return;
                }
                vehDoor.Open(false, false);
                // A 2 s pause after the officer opens the door, before the dog moves.
                GameFiber.Wait(2000);
            }
            // Also runs when the officer was lost, so a vanished dog or vehicle still fails here.
            if (!Ped.IsAvailableSimple() || !veh.Exists())
            {
                SetStatus(EBackupTaskStatus.Failed);
                return;
            }
        }
        if (!vehDoor.IsOpen)
        {
            vehDoor.Open(false, false);
        }
        Ped.Tasks.ClearSecondary();
        // The "get_out" scene is only used on the passenger side. Other seats use a normal exit
        // that leaves the door open, which is closed just below.
        if (vehDoor.IsSeatPassengerSide)
        {
            var scene = new SynchronizedScene(Ped, @"creatures@rottweiler@in_vehicle@std_car", "get_out");
            scene.AttachEntity(veh, veh.GetBoneIndex(vehDoor.SeatBone));
            scene.Play(1000, -1, 4);
            scene.Dispose();
        }
        else
        {
            Ped.Tasks.LeaveVehicle(LeaveVehicleFlags.LeaveDoorOpen).WaitForCompletion(5000);
        }

        vehDoor.Close(false);
        if (!Ped.IsAvailableSimple())
        {
            pOfficer?.InterruptByTask(false);
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        pOfficer?.InterruptByTask(false);
        SetStatus(EBackupTaskStatus.Success);
    }
}
