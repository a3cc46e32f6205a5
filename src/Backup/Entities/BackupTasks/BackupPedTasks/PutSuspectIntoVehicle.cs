/*
 * Has a backup officer walk to a suspect, pull them out of any vehicle and grab them. It then puts
 * the suspect through a free door into the target vehicle and releases the suspect's stopped-ped
 * state. CheckEntities runs after each step that waits. It fails the task, shows a notification
 * and stops any grab when the officer, the suspect or the vehicle is gone or no passenger seat is
 * free. With checkGrab it also re-grabs a suspect whose grab was lost.
 */
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Settings;
using Rage;
using static PolicingRedefined.Engine.Tasks.SimplePedTasks;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;

internal sealed class PutSuspectIntoVehicle : BackupTask
{
    private const float Offset = 10f;
    /// <summary>
    /// Squared limits: 400 is 20 units and 2.25 is 1.5 units. Offset and SmallOffset are the stop
    /// distances for the matching walks.
    /// </summary>
    private const float MaxDistSq = 400f;
    private const float SmallOffset = 1f;
    private const float SmallMaxDistSq = 2.25f;
    private const float VehicleOffset = 5f;

    internal readonly Ped Suspect;
    internal readonly Vehicle TargetVehicle;
    /// <summary>
    /// Counts grab retries across every CheckEntities(true) call in one run.
    /// </summary>
    private int _retriedGrab;

    internal PutSuspectIntoVehicle(Ped ped, Vehicle targetVehicle)
    {
        Suspect = ped;
        TargetVehicle = targetVehicle;
        TaskType = EBackupTask.PutSuspectIntoVehicle;
        TaskOwnership = EBackupTaskOwnership.Ped;
    }

    private protected override void ProcessCore()
    {
        if (!CheckEntities())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        // A suspect more than 20 units away is walked to within 10. Still being over 20 after that
        // walk fails the task.
        if (Ped.DistanceSquared(Suspect) > MaxDistSq)
        {
            BaseGoToEntityOnFoot(Ped, Suspect, 60000, Offset);
            if (!CheckEntities() || Ped.DistanceSquared(Suspect) > MaxDistSq)
            {
                SetStatus(EBackupTaskStatus.Failed);
                return;
            }
        }

        if (Suspect.IsInAnyVehicle(false))
        {
            Vehicle suspectVeh = Suspect.CurrentVehicle;
            Vector3 suspectSeatPos = Suspect.GetBonePosition(PedBoneId.SKEL_Pelvis);
            // The sign points outward on the suspect's side. A right-side suspect gives +1, so the
            // officer stands 3 units along the right vector from the suspect's pelvis and faces
            // back toward it.
            float suspectSideDir = suspectVeh.GetEntitySideOfVehicle(Suspect) == Occupant.ESideOfVehicle.RightSide ? 1f : -1f;
            Vector3 movePosition = suspectSeatPos + (suspectVeh.RightVector * suspectSideDir * 3f);
            float heading = MathHelper.ConvertDirectionToHeading(suspectSeatPos - movePosition);

            Ped.Tasks.FollowNavigationMeshToPosition(movePosition, heading, 1f, 0.5f, 30000).WaitForCompletion();

            if (!CheckEntities())
            {
                SetStatus(EBackupTaskStatus.Failed);
                return;
            }

            // Waits with no timeout for the suspect to get out.
            Suspect.Tasks.LeaveVehicle(LeaveVehicleFlags.None).WaitForCompletion();

            if (!CheckEntities())
            {
                SetStatus(EBackupTaskStatus.Failed);
                return;
            }
        }

        // Only walks closer when more than 1.5 units away, stopping within 1.
        if (Ped.DistanceSquared(Suspect) > SmallMaxDistSq)
        {
            BaseGoToEntityOnFoot(Ped, Suspect, 60000, SmallOffset);
            if (!CheckEntities())
            {
                SetStatus(EBackupTaskStatus.Failed);
                return;
            }
        }

        Ped.ClearAllTasks();
        NativeFunctions.TaskTurnToFaceEntity(Ped, Suspect, 1500);

        Logger.LogDebug("PutSuspectIntoVehicle: Waiting until suspect clears actions.");
        // Only runs if the suspect is a stopped ped; otherwise the null-conditional skips it.
        PedStopController.AsStoppedPed(Suspect)?.StopAnyAction(false);
        Logger.LogDebug("PutSuspectIntoVehicle: Suspect cleared actions.");

        Suspect.ClearAllTasks();

        GameFiber.Wait(1000);
        // The suspect is turned away from the officer before the grab, with pauses that let each
        // step finish.
        Suspect.FaceAwayFromPed(Ped);
        GameFiber.Wait(2000);

        if (!CheckEntities())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        // The 1.5 s wait lets the grab settle before CheckEntities(true) checks it and retries it
        // if needed.
        BackupPed.TaskManager.GrabPed(Suspect);
        GameFiber.Wait(1500);

        if (!CheckEntities(true))
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        var doors = TargetVehicle.GetEnterableDoors(true);
        VehDoor? availableDoor = null;

        // Walks down from the last door to door 1, and door i is used for seat i - 1. With 4
        // doors, this tries door 3 for seat 2, door 2 for seat 1, then door 1 for seat 0. Door 0
        // is never chosen.
        for (int i = doors.Count - 1; i > 0; i--)
        {
            if (TargetVehicle.IsSeatFree(i - 1))
            {
                availableDoor = doors[i];
                break;
            }
        }

        // With no free door, the grab is released before failing so the suspect is not left held.
        if (availableDoor == null)
        {
            BackupPed.TaskManager.GrabTask.Stop();
            SetStatus(EBackupTaskStatus.Failed);

            BasicUI.DisplayErrorNotification(PRSettingsHolder.LSettings.BackupPrisonerTransportFailedSeat);
            return;
        }
        // The grab task opens the chosen door and puts the suspect in, with up to 60 s.
        TaskManager.GrabTask.OpenDoorAndMakeTargetEnterVehicle(availableDoor, 60000);

        if (availableDoor.IsValid() && availableDoor.IsOpen)
        {
            availableDoor.Close(false);
        }

        // The suspect keeps the seated task after the stopped-ped state is released.
        if (Suspect.Exists())
        {
            Suspect.KeepTasks = true;
        }
        PedStopController.ReleaseStoppedPed(Suspect, true);
        GameFiber.Wait(1000);

        SetStatus(EBackupTaskStatus.Success);
    }
    /// <summary>
    /// Returns false after showing the reason and stopping any grab. With checkGrab and a lost
    /// grab, it waits up to 15 s for ragdolling to end, checks again and grabs once more. The
    /// counter lets six retries through (values 0 to 5) and fails on the seventh. A retry returns
    /// true without confirming the new grab.
    /// </summary>
    private bool CheckEntities(bool checkGrab = false)
    {
        if (!Ped.IsAvailable() || !Suspect.IsAvailable() || !TargetVehicle.Exists())
        {
            BasicUI.DisplayNotification("~b~" + PRSettingsHolder.LSettings.BackupPrisonerTransport, PRSettingsHolder.LSettings.BackupPrisonerTransportFailedEntities);

            if (TaskManager.IsGrabbing)
            {
                TaskManager.GrabTask.Stop();
            }
            return false;
        }

        if (TargetVehicle.FreePassengerSeatsCount < 1)
        {
            BasicUI.DisplayNotification("~b~" + PRSettingsHolder.LSettings.BackupPrisonerTransport, PRSettingsHolder.LSettings.BackupPrisonerTransportFailedSeats);
            if (TaskManager.IsGrabbing)
            {
                TaskManager.GrabTask.Stop();
            }
            return false;
        }

        if (checkGrab && !TaskManager.IsGrabbing)
        {
            if (_retriedGrab++ > 5)
            {
                BasicUI.DisplayNotification("~b~" + PRSettingsHolder.LSettings.BackupPrisonerTransport, PRSettingsHolder.LSettings.BackupPrisonerTransportFailedGrab);
                return false;
            }
            GameFiber.WaitWhile(() => Ped.IsAvailable() && Suspect.IsAvailable() && (Ped.IsRagdoll || Suspect.IsRagdoll), 15000);
            // Checked again without checkGrab, because the officer, the suspect or the vehicle may
            // have gone during the ragdoll wait.
            if (!CheckEntities())
            {
                return false;
            }

            TaskManager.GrabPed(Suspect); //Try again
        }

        return true;
    }
}
