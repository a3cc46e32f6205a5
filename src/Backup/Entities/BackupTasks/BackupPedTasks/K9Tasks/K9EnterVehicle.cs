/*
 * Seats a K9 dog in a passenger-side seat by playing the "get_in" synchronized animation from the
 * seat bone. It finds the door at seat index plus one, and warps the dog in if there is no such
 * door. Otherwise it works out where the animation starts. If the dog's officer is available, the
 * officer leaves any vehicle and walks beside that point to open the door while the dog follows.
 * The dog then walks to the start point, plays the scene, is warped into the seat and sits, and
 * the door closes. Every failure after the officer is interrupted hands the officer back with
 * InterruptByTask(false).
 */
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks.K9Tasks;

internal sealed class K9EnterVehicle : BackupTask
{
    /// <summary>
    /// Offset the dog keeps from the officer while following, 1.5 on the x axis.
    /// </summary>
    private static readonly Vector3 FollowOffset = new(1.5f, 0f, 0f);
    private const string AnimDict = @"creatures@rottweiler@in_vehicle@std_car";
    private const string AnimName = "get_in";

    internal readonly Vehicle VehicleToEnter;
    internal readonly int Seat;

    internal K9EnterVehicle(Vehicle vehicleToEnter, int passengerSideSeat)
    {
        VehicleToEnter = vehicleToEnter;
        Seat = passengerSideSeat;
        TaskType = EBackupTask.K9EnterVehicle;
        TaskOwnership = EBackupTaskOwnership.Ped;
    }

    private protected override void ProcessCore()
    {
        // Fails at once if the backup ped is not a K9Base, the vehicle is gone, or the seat is
        // taken.
        if (BackupPed is not K9Base dogBase || !VehicleToEnter.Exists() || !VehicleToEnter.IsSeatFree(Seat))
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }
        var doors = VehicleToEnter.GetVehicleDoors(out _);
        // Doors are matched as seat plus one, so seat 0 looks for door 1.
        var door = doors.Find(d => d.Index == Seat + 1);
        // With no matching door there is nothing to animate against, so the dog is warped in. The
        // result depends only on the dog still being available after up to 5 s.
        if (door == null)
        {
            Ped.Tasks.ClearSecondary();
            Ped.Tasks.EnterVehicle(VehicleToEnter, Seat, EnterVehicleFlags.WarpIn).WaitForCompletion(5000);
            SetStatus(Ped.IsAvailableSimple() ? EBackupTaskStatus.Success : EBackupTaskStatus.Failed);
            return;
        }
        var vehDoor = new VehDoor(door);
        // Only passenger-side seats go further; any other seat fails.
        if (!vehDoor.IsSeatPassengerSide)
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }
        GeneralAnimations.LoadDictionary(AnimDict);
        int seatBoneId = VehicleToEnter.GetBoneIndex(vehDoor.SeatBone);
        Vector3 boneWorldPos = VehicleToEnter.GetBonePosition(seatBoneId);
        // The start point is the animation's initial offset applied to the seat bone's world
        // position, turned by the vehicle heading. The heading on the next line faces from that
        // point toward the bone.
        Vector3 animInitialPos = NativeFunctions.GetAnimInitialOffsetPosition(AnimDict, AnimName, boneWorldPos, new Vector3(0f, 0f, VehicleToEnter.Heading));
        float animInitialHeading = MathHelper.ConvertDirectionToHeading(boneWorldPos - animInitialPos);

        Ped? officer = dogBase.GetOfficer();
        PolicePed? pOfficer = (dogBase as K9Dog)?.Officer;
        // Without an available officer this whole block is skipped, and the door is opened later
        // instead.
        if (officer.IsAvailable())
        {
            bool isOfficerAvailable = true;
            if (officer.IsInAnyVehicle(true))
            {
                // Waits with no timeout for the officer to leave the vehicle, so the dog and the
                // vehicle are checked again afterwards.
                officer.Tasks.LeaveVehicle(LeaveVehicleFlags.None).WaitForCompletion();

                if (!Ped.IsAvailableSimple() || !VehicleToEnter.Exists())
                {
                    SetStatus(EBackupTaskStatus.Failed);
                    return;
                }
                // An officer lost while leaving the vehicle is not sent to the door; the dog
                // carries on alone.
                if (!officer.IsAvailable())
                {
                    isOfficerAvailable = false;
                }
            }
            if (isOfficerAvailable)
            {
                NativeFunctions.TaskFollowToOffsetOfEntity(Ped, officer, FollowOffset, 1f, -1, 0.1f, true);
                // The officer's spot is 1.2 units to the vehicle's right of the dog's start point,
                // so the two do not target the same place.
                Vector3 passengerDoorOffset = animInitialPos + VehicleToEnter.RightVector * 1.2f;
                // A PolicePed is interrupted and driven through its task manager. A plain ped is
                // sent by navmesh, and this method waits for it.
                if (pOfficer != null)
                {
                    pOfficer.InterruptByTask();
                    pOfficer.Entity.ClearAllTasks();
                    pOfficer.TaskManager.StartTask(new GoToPositionOnFoot(passengerDoorOffset, animInitialHeading, 1f, 0.5f, 60000), true);
                }
                else
                {
                    officer.ClearAllTasks();
                    officer.Tasks.FollowNavigationMeshToPosition(passengerDoorOffset, animInitialHeading, 1f, 0.5f, 60000).WaitForCompletion();
                }
                if (!Ped.IsAvailableSimple() || !VehicleToEnter.Exists())
                {
                    SetStatus(EBackupTaskStatus.Failed);
                    return;
                }
                vehDoor.Open(false, false);
            }
        }
        // Replaces the follow task and walks the dog straight to the animation start, with up to
        // 60 s.
        Ped.Tasks.GoStraightToPosition(animInitialPos, 1f, animInitialHeading, 0.5f, 60000).WaitForCompletion();
        if (!Ped.IsAvailableSimple() || !VehicleToEnter.Exists())
        {
            pOfficer?.InterruptByTask(false);
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }
        NativeFunctions.TaskTurnToFaceCoord(Ped, boneWorldPos);

        // Opens the door here if the officer block did not.
        if (!vehDoor.IsOpen)
        {
            vehDoor.Open(false, false);
        }
        // Gives 1.5 s for the turn and the door before the scene starts.
        GameFiber.Wait(1500);
        if (!Ped.IsAvailableSimple() || !VehicleToEnter.Exists())
        {
            pOfficer?.InterruptByTask(false);
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        // Tasks are cleared so nothing fights the scene. The scene is attached to the seat bone so
        // the animation lines up with the car, and WarpIn then makes the dog an actual occupant.
        Ped.Tasks.Clear();
        var scene = new SynchronizedScene(Ped, AnimDict, AnimName);
        scene.AttachEntity(VehicleToEnter, seatBoneId);
        scene.Play(1000, -1, 4);
        scene.Dispose();
        Ped.Tasks.EnterVehicle(VehicleToEnter, Seat, EnterVehicleFlags.WarpIn);
        if (!Ped.IsAvailableSimple() || !VehicleToEnter.Exists())
        {
            pOfficer?.InterruptByTask(false);
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        DogAnimations.PlayVehSitAnimation(Ped);
        vehDoor.Close(false);

        pOfficer?.InterruptByTask(false);

        // The remote-open help text is shown once per partner; the flag stops repeats.
        if (BackupPed is K9Partner pPartner && !pPartner.DisplayedK9RemoteOpenInfo)
        {
            PolicingRedefined.Engine.UI.BasicUI.DisplayHelpMessage(string.Format(PolicingRedefined.Settings.PRSettingsHolder.LSettings.K9PartnerRemoteOpenInfo, PolicingRedefined.Settings.PRSettingsHolder.BSettings.GetK9QuickActionString()));
            pPartner.DisplayedK9RemoteOpenInfo = true;
        }
        SetStatus(EBackupTaskStatus.Success);
    }
}
