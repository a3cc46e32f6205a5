/*
 * Keeps a backup ped standing still on foot, holding a guarding pose it already has or else
 * playing the requested idle animation, and finishes once the ped starts moving or becomes
 * unavailable.
 */
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;

internal sealed class StayInPlace : BackupTask
{
    /// <summary>
    /// Posture that ped should keep during this task
    /// </summary>
    internal readonly PoliceAnimations.ECopIdleAnimation IdleAnimation;


    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="idleAnimation"></param>
    internal StayInPlace(PoliceAnimations.ECopIdleAnimation idleAnimation = PoliceAnimations.ECopIdleAnimation.None)
    {
        IdleAnimation = idleAnimation;

        TaskType = EBackupTask.StayInPlace;
        TaskOwnership = EBackupTaskOwnership.Ped;
    }


    /// <inheritdoc/>
    private protected override void ProcessCore()
    {
        if (!Ped.IsAvailable() || Ped.IsInAnyVehicle(false))
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        // Keep guarding posture if ped is already guarding
        bool playGuarding = !PoliceAnimations.IsPlayingIdleAnimation(Ped, IdleAnimation) && PoliceAnimations.IsPlayingGuardingAnimation(Ped);

        Ped.Tasks.StandStill(-1);
        // Guarding is kept only if the requested idle animation isn't already playing; with None
        // and no guarding, no animation is started.
        if (playGuarding) PoliceAnimations.PlayGuardingAnimation(Ped);
        else if (IdleAnimation != PoliceAnimations.ECopIdleAnimation.None) PoliceAnimations.PlayIdleAnimation(Ped, IdleAnimation);

        // StandStill(-1) has no timeout, so the task ends only when the ped moves or stops being
        // available, and both count as success.
        GameFiber.WaitWhile(() => Ped.IsAvailable() && Ped.IsStill);
        SetStatus(EBackupTaskStatus.Success);
    }
}
