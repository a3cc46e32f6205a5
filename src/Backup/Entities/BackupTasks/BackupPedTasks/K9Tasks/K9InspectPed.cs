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
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.PedStop;
using static PolicingRedefined.Settings.PRSettingsHolder;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks.K9Tasks;

#region K9 Inspect Ped

internal sealed class K9InspectPed : BackupTask
{
    /// <summary>
    /// Handler's standing spot in the suspect's local frame: 1.5 units along negative x and 2.0
    /// units along positive y.
    /// </summary>
    private static readonly Vector3 OfficerOffset = new(-1.5f, 2.0f, 0.0f);
    /// <summary>
    /// Offset from the handler that the dog keeps while following during the approach.
    /// </summary>
    private static readonly Vector3 FollowOffset  = new(-1.0f, 0.0f, 0.0f);

    internal readonly Ped Suspect;
    /// <summary>
    /// Has an effect only when the handler is the main player; it then turns on the abort listener
    /// that calls OnPlayerAbort.
    /// </summary>
    internal readonly bool AllowPlayerAbort;

    // Ped ctor
    internal K9InspectPed(Ped suspect, bool allowPlayerAbort = false)
    {
        Suspect = suspect;
        AllowPlayerAbort = allowPlayerAbort;

        TaskType = EBackupTask.K9InspectPed;
        TaskOwnership = EBackupTaskOwnership.Ped;
    }

    private protected override void ProcessCore()
    {
        // The pattern match also binds backupK9, which supplies the handler below.
        if (BackupPed is not K9Base backupK9 || !Suspect.IsAvailable())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }
        
        Ped officerPed         = backupK9.GetOfficer();
        // Non-null only for a K9Dog; when null, the handler is moved with plain game tasks in the
        // else branch instead of the officer's task manager.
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
                // Leaving the vehicle is given at most 5000 ms, so handler, dog and suspect are
                // rechecked before the walk starts.
                officerPed.Tasks.LeaveVehicle(LeaveVehicleFlags.None).WaitForCompletion(5000);
                processOfficer = officerPed.IsAvailable() && Ped.IsAvailableSimple() && Suspect.IsAvailable();
            }

            if (processOfficer)
            {
                Vector3 officerCoords = Suspect.GetOffsetPosition(OfficerOffset);
                // Heading from the handler's spot toward the suspect, so the handler arrives
                // facing them.
                float officerHeading = MathHelper.ConvertDirectionToHeading(Suspect.Position - officerCoords);

                // Set before the handler moves, so the dog trails the handler on the way to the
                // spot.
                NativeFunctions.TaskFollowToOffsetOfEntity(
                    Ped, officerPed, FollowOffset, 1.25f, -1, 0.1f, true);
                
                if (officer != null)
                {
                    officer.TaskManager.StartTask(
                        new GoToPositionOnFoot(officerCoords, officerHeading, 1.0f, 0.75f, 90000));

                    // If the walk did not succeed or dog or suspect is gone, the face-and-point
                    // step is skipped and the check below decides.
                    if (officer.TaskManager.HasLastTaskSucceeded && Ped.IsAvailableSimple() && Suspect.IsAvailable())
                    {
                        // Clearing the dog's tasks ends the follow task, so the turn task can take
                        // over.
                        Ped.Tasks.Clear();
                        NativeFunctions.TaskTurnToFaceCoord(Ped, Suspect.GetBonePosition(PedBoneId.Head), 1500);
                        NativeFunctions.TaskTurnToFaceEntity(officerPed, Suspect, 1500);
                        GameFiber.Wait(1500);
                        
                        if (officerPed.IsAvailable())
                        {
                            officerPed.PointAtCoordinates(Suspect.GetBonePosition(PedBoneId.SpineRoot), 2500);
                        }
                    }
                }
                else
                {
                    // Here WaitForCompletion has no timeout of its own; the 90000 passed to the
                    // walk task is the only limit.
                    officerPed.Tasks.FollowNavigationMeshToPosition(officerCoords, officerHeading, 1.0f, 0.75f, 90000)
                        .WaitForCompletion();

                    if (officerPed.IsAvailable())
                    {
                        officerPed.PointAtCoordinates(Suspect.GetBonePosition(PedBoneId.SpineRoot), 2500);
                    }
                }
            }

            // Fails the task if the dog or the suspect was lost during the handler's approach.
            if (!Ped.IsAvailableSimple() || !Suspect.IsAvailable())
            {
                officer?.InterruptByTask(false);
                SetStatus(EBackupTaskStatus.Failed);
                return;
            }
        
            officerPed.PlayGuardingAnimation();
        }
        
        // Determine inspection position
        Vector3[] patrolPoints =
        [
            Suspect.GetOffsetPositionRight(1f),
            Suspect.GetOffsetPositionFront(-1f),
            Suspect.GetOffsetPositionRight(-1f),
            Suspect.GetOffsetPositionFront(1f),
        ];
        
        // Inspect suspect
        Ped.Tasks.FollowPointRoute(patrolPoints, 0.1f).WaitForCompletion(90000);
        // The route waits at most 90000 ms, after which dog and suspect must still be present.
        if (!Ped.IsAvailableSimple() || !Suspect.IsAvailable())
        {
            officer?.InterruptByTask(false);
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        // The abort window closes once the route is finished; from here on the result is always
        // shown.
        if (isPlayerPartnered)
        {
            PRTaskController.StopPlayerAbortListener(true);
            Game.HideHelp();
        }

        // The look-at is cleared before turning, so the dog faces the suspect's head during the
        // 2500 ms wait.
        NativeFunctions.TaskClearLookAt(Ped);
        NativeFunctions.TaskTurnToFaceCoord(Ped, Suspect.GetBonePosition(PedBoneId.Head), 2500);
        GameFiber.Wait(2500);
        
        if (!Ped.IsAvailableSimple() || !Suspect.IsAvailable())
        {
            officer?.InterruptByTask(false);
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        // The result depends only on whether any pat-down item is a DrugItem; for example, one
        // DrugItem among several items gives the alert. Both branches wait 2000 ms before the
        // notification.
        if (PedRuntimeDataController.GetPedRuntimeData(Suspect).PedPatDownItems.Exists(item => item is DrugItem))
        {
            DogAnimations.PlayIndicationAnimation(Ped);
            GameFiber.Wait(2000);

            BasicUI.DisplayNotification($"~y~{LSettings.K9InspectResult}", LSettings.K9InspectResultAlert, false);
            GameFiber.Wait(1500);
        }
        else
        {
            GameFiber.Wait(2000);
            BasicUI.DisplayNotification($"~y~{LSettings.K9InspectResult}", LSettings.K9InspectResultNone, false);
        }

        if (officerPed.IsAvailable())
        {
            officerPed.Tasks.ClearSecondary();
            // Picks the call animation for the handler's side nearer the dog by comparing squared
            // distances; on a tie the strict less-than selects the right-hand one.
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
