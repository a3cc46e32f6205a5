/*
 * Has the player pet their K9 partner. The dog turns toward the player and holds still. The player
 * walks to a point just in front of the dog, and both play paired petting animations from one
 * dictionary. The task fails unless the dog's handler is the main player. It also fails if dog or
 * player becomes unavailable after any wait.
 */
using Rage;
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks.K9Tasks;

#region Pet K9

internal sealed class PetK9 : BackupTask
{
    #region Animations

    private const string AnimDict    = "creatures@rottweiler@tricks@";
    private const string AnimOfficer = "petting_franklin";
    private const string AnimDog     = "petting_chop";

    #endregion

    internal PetK9()
    {
        TaskType = EBackupTask.PetK9;
        TaskOwnership = EBackupTaskOwnership.Ped;
    }

    private protected override void ProcessCore()
    {
        if (BackupPed is not K9Base backupK9)
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        Ped officerPed = backupK9.GetOfficer();
        // Petting is limited to a K9 whose handler is the main player; any other handler fails the
        // task.
        if (officerPed != Helper.MainPlayer)
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        NativeFunctions.TaskTurnToFaceCoord(Ped, officerPed.GetBonePosition(PedBoneId.Pelvis), 2500);
        // The 2600 ms wait covers the 2500 ms turn with a small margin.
        GameFiber.Wait(2600);

        if (!Ped.IsAvailableSimple() || !officerPed.IsAvailable())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        // StandStill(-1) keeps the dog in place while the player walks up.
        Ped.Tasks.StandStill(-1);
        GeneralAnimations.LoadDictionary(AnimDict);

        if (!Ped.IsAvailableSimple() || !officerPed.IsAvailable())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        // The target is 0.9 units ahead of the dog. The heading points from there back to the dog,
        // so the player ends up facing it.
        Vector3 mainPlayerTargetPos = Ped.GetOffsetPositionFront(0.9f);
        float mainPlayerHeading = MathHelper.ConvertDirectionToHeading(Ped.Position - mainPlayerTargetPos);
        // Collision between the dog and player is ignored so the player can reach this close
        // point. It is reset afterwards only if the dog still exists.
        Ped.CollisionIgnoredEntity = officerPed;

        officerPed.Tasks
            .GoStraightToPosition(mainPlayerTargetPos, 1.0f, mainPlayerHeading, 0.25f, 30000)
            .WaitForCompletion();

        if (Ped.Exists()) Ped.CollisionIgnoredEntity = null;

        if (!Ped.IsAvailableSimple() || !officerPed.IsAvailable())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        Ped.TaskPlayAnim(new AnimationDictionary(AnimDict), AnimDog, 4f, -4f, AnimationFlags.None, 0f);
        // Only the player's animation is waited on. Success is then set without rechecking dog or
        // player.
        officerPed.TaskPlayAnim(new AnimationDictionary(AnimDict), AnimOfficer, 4f, -4f, AnimationFlags.None, 0f)
            .WaitForCompletion();

        SetStatus(EBackupTaskStatus.Success);
    }
}

#endregion
