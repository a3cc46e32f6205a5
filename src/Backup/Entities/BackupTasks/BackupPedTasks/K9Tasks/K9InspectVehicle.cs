/*
 * Runs a K9 sniff check around a vehicle as a task owned by the dog. It follows the same order as
 * the ped check. The handler leaves any vehicle and walks to a spot behind the target while the
 * dog follows. The dog then walks the left, front, right and rear points of the vehicle, and the
 * vehicle's search items are checked for a drug item. The vehicle only has to exist, and dog and
 * vehicle are rechecked after each long wait.
 */
using Rage;
using Rage.Native;
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Interaction.Assets.VehicleAttributes;
using PolicingRedefined.Interaction.Modules.PedStop;
using static PolicingRedefined.Settings.PRSettingsHolder;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks.K9Tasks;

#region K9 Inspect Vehicle

internal sealed class K9InspectVehicle : BackupTask
{
    /// <summary>
    /// Offset from the handler that the dog keeps while following during the approach.
    /// </summary>
    private static readonly Vector3 FollowOffset = new(-1f, 0.0f, 0.0f);

    internal readonly Vehicle SuspiciousVehicle;
    /// <summary>
    /// Has an effect only when the handler is the main player; it then turns on the abort listener
    /// that calls OnPlayerAbort.
    /// </summary>
    internal readonly bool AllowPlayerAbort;

    // Vehicle ctor
    internal K9InspectVehicle(Vehicle vehicle, bool allowPlayerAbort = false)
    {
        SuspiciousVehicle = vehicle;
        AllowPlayerAbort = allowPlayerAbort;

        TaskType = EBackupTask.K9InspectVehicle;
        TaskOwnership = EBackupTaskOwnership.Ped;
    }

    private protected override void ProcessCore()
    {
        if (BackupPed is not K9Base backupK9 || !SuspiciousVehicle.Exists())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        Ped officerPed         = backupK9.GetOfficer();
        // Non-null only for a K9Dog; when null, the handler is moved with plain game tasks in the
        // else branch.
        var  officer           = (backupK9 as K9Dog)?.Officer;
        bool isPlayerPartnered = AllowPlayerAbort && officerPed == Helper.MainPlayer;

        if (isPlayerPartnered)
        {
            PRTaskController.StartPlayerAbortListener(LSettings.K9PartnerInspecting, OnPlayerAbort);
        }

        if (officerPed.IsAvailable())
        {
            // Exits that end with SetStatus after this point call InterruptByTask(false) to undo
            // this.
            officer?.InterruptByTask(true);
            officerPed.ClearAllTasks();

            bool processOfficer = true;
            if (officerPed.IsInAnyVehicle(false))
            {
                // Leaving the vehicle is given at most 5000 ms, so handler, dog and target vehicle
                // are rechecked afterwards.
                officerPed.Tasks.LeaveVehicle(LeaveVehicleFlags.None).WaitForCompletion(5000);
                processOfficer = officerPed.IsAvailable() && Ped.IsAvailableSimple() && SuspiciousVehicle.Exists();
            }

            if (processOfficer)
            {
                // The spot scales with vehicle size: a vehicle 5 units long gives local offset
                // (-1.5, -5, 0), one full length back along negative y and 1.5 to the side.
                Vector3 officerCoords = SuspiciousVehicle.GetOffsetPosition(
                    new Vector3(-1.5f, -SuspiciousVehicle.Length, 0.0f));
                // Heading from that spot toward the vehicle's position, so the handler arrives
                // facing it.
                float officerHeading = MathHelper.ConvertDirectionToHeading(SuspiciousVehicle.Position - officerCoords);

                // Set before the handler moves, so the dog trails the handler on the way.
                NativeFunctions.TaskFollowToOffsetOfEntity(
                    Ped, officerPed, FollowOffset, 1.25f, -1, 0.1f, true);

                if (officer != null)
                {
                    officer.TaskManager.StartTask(
                        new GoToPositionOnFoot(officerCoords, officerHeading, 1.0f, 0.75f, 90000));

                    // If the walk failed or dog or vehicle is gone, the facing and pointing step
                    // is skipped and the check below decides.
                    if (officer.TaskManager.HasLastTaskSucceeded && Ped.IsAvailableSimple() &&
                        SuspiciousVehicle.Exists())
                    {
                        // Clearing the dog's tasks ends the follow task, so the turn task can take
                        // over.
                        Ped.Tasks.Clear();
                        NativeFunctions.TaskTurnToFaceEntity(Ped, SuspiciousVehicle, 1500);
                        NativeFunctions.TaskTurnToFaceEntity(officerPed, SuspiciousVehicle, 1500);
                        GameFiber.Wait(1500);

                        if (officerPed.IsAvailable())
                        {
                            officerPed.PointAtCoordinates(SuspiciousVehicle.Position, 2500);
                        }
                    }
                }
                else
                {
                    // Here WaitForCompletion has no timeout; the 90000 passed to the walk task is
                    // the only limit.
                    officerPed.Tasks.FollowNavigationMeshToPosition(officerCoords, officerHeading, 1.0f, 0.75f, 90000)
                        .WaitForCompletion();

                    if (officerPed.IsAvailable() && SuspiciousVehicle.Exists())
                    {
                        officerPed.PointAtCoordinates(SuspiciousVehicle.Position, 2500);
                    }
                }
            }

            // Fails the task if the dog or the vehicle was lost during the handler's approach.
            if (!Ped.IsAvailableSimple() || !SuspiciousVehicle.Exists())
            {
                officer?.InterruptByTask(false);
                SetStatus(EBackupTaskStatus.Failed);
                return;
            }

            // Unlike the ped check, the handler plays an idle animation here instead of a guarding
            // one.
            officerPed.PlayIdleAnimation(PoliceAnimations.ECopIdleAnimation.IdleA);
        }

        // Determine inspection positions around the vehicle
        Vector3[] patrolPoints =
        [
            SuspiciousVehicle.LeftPosition,
            SuspiciousVehicle.FrontPosition,
            SuspiciousVehicle.RightPosition,
            SuspiciousVehicle.RearPosition,
        ];

        // Inspect vehicle
        Ped.Tasks.FollowPointRoute(patrolPoints, 0.1f).WaitForCompletion(90000);
        // The route waits at most 90000 ms, after which dog and vehicle must still be present.
        if (!Ped.IsAvailableSimple() || !SuspiciousVehicle.Exists())
        {
            officer?.InterruptByTask(false);
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        // The abort window closes once the route is done; the result is always shown after this.
        if (isPlayerPartnered)
        {
            PRTaskController.StopPlayerAbortListener(true);
            Game.HideHelp();
        }

        NativeFunctions.TaskClearLookAt(Ped);
        NativeFunctions.TaskTurnToFaceEntity(Ped, SuspiciousVehicle, 1500);
        GameFiber.Wait(1500);

        if (!Ped.IsAvailableSimple() || !SuspiciousVehicle.Exists())
        {
            officer?.InterruptByTask(false);
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        // The result depends only on whether any vehicle search item is a DrugItem. The alert
        // branch waits 2000 ms both before and after its notification.
        if (VehicleRuntimeDataController.GetVehicleRuntimeData(SuspiciousVehicle).VehicleSearchItems
            .Exists(item => item is DrugItem))
        {
            DogAnimations.PlayIndicationAnimation(Ped);
            GameFiber.Wait(2000);

            BasicUI.DisplayNotification($"~y~{LSettings.K9InspectResult}", LSettings.K9InspectResultAlert, false);
            GameFiber.Wait(2000);
        }
        else
        {
            GameFiber.Wait(2000);
            BasicUI.DisplayNotification($"~y~{LSettings.K9InspectResult}", LSettings.K9InspectResultNone, false);
        }

        if (officerPed.IsAvailable())
        {
            // Picks the call animation for the handler's side nearer the dog by squared distance;
            // on a tie it uses the right-hand one. Secondary tasks are not cleared first here.
            string callDogAnimName = Ped.DistanceSquared(officerPed.LeftPosition) <
                            Ped.DistanceSquared(officerPed.RightPosition)
                ? "call_chop_l"
                : "call_chop_r";

            GeneralAnimations.LoadDictionary("missfra0_chop_find");
            // A single animation on both arms with 0.125 blend times, built by hand and then
            // played as a scripted task.
            AnimationData callDogAnimData = AnimationData.Create(PlaybackType.SingleAnim, AnimationFilter.BothArms,
                0.125f, 0.125f, -1, AnimationFlags.None, IkControlFlags.None);
            callDogAnimData.Dictionary0     = "missfra0_chop_find";
            callDogAnimData.Anim0           = callDogAnimName;
            callDogAnimData.Phase0          = 0f;
            callDogAnimData.Rate0           = 1f;
            callDogAnimData.Weight0         = 1f;

            NativeFunctions.TaskScriptedAnimation(
                officerPed, callDogAnimData, 0.25f, 0.25f);

            // Gives the call animation 3000 ms before the dog's tasks are cleared.
            GameFiber.Wait(3000);
        }

        if (Ped.IsAvailableSimple())
        {
            Ped.ClearAllTasks();
        }

        officer?.InterruptByTask(false);
        SetStatus(EBackupTaskStatus.Success);
    }

    #region Player Abort

    /// <summary>
    /// Called by the abort listener: it stops the task and then clears tasks on the dog and, if
    /// alive, on the player.
    /// </summary>
    private void OnPlayerAbort()
    {
        Stop();

        if (Ped.IsAvailableSimple())
        {
            Ped.ClearAllTasks();
        }

        if (!Helper.IsMainPlayerDead)
        {
            Helper.MainPlayer.ClearAllTasks();
        }
    }

    #endregion
}

#endregion
