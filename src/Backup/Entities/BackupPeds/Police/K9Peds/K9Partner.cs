/*
 * Specializes the K9 for the player's own dog: the officer is always the main player, and the
 * target comes from commands or from HandleStatusUpdate. Each tick the status is chosen in
 * priority order. An active pursuit gives Pursuit, and Combat is kept while its target is
 * available. Otherwise the nearest ped attacking the player gives Combat, a player free-aiming at
 * a non-backup, non-cop ped gives Intimidate, and anything else resets to Follow. Commands set
 * Combat directly, and StopCommandToAttack ends it.
 */
namespace PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;

using Rage;

using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets.PedAttributes;

internal sealed class K9Partner : K9Base
{
    internal bool DisplayedK9AttackInfo;
    internal bool DisplayedK9RemoteOpenInfo;
    private Ped _target;

    internal K9Partner(Ped dog, BackupUnit backupUnit) : base(dog, backupUnit)
    {
    }

    /// <summary>
    /// Stale fight state is cleared first, so an earlier surrender roll does not carry over to the
    /// new target.
    /// </summary>
    internal void CommandToAttackPed(Ped target)
    {
        ResetFightValues();
        _target = target;
        Status = EK9Status.Combat;
    }

    /// <summary>
    /// This does nothing unless the dog is in Combat.
    /// </summary>
    internal void StopCommandToAttack()
    {
        if (Status != EK9Status.Combat)
        {
            return;
        }

        CeaseFightTask();
        _target = null;
        Status = EK9Status.Follow;
    }

    private protected override bool PreProcess()
    {
        return true;
    }

    internal override Ped GetOfficer()
    {
        return Helper.MainPlayer;
    }

    internal override Ped GetTarget()
    {
        return _target;
    }

    internal override void Dismiss(bool setAsNonPersistent = true)
    {
        // The base dismiss runs before the dog entity is deleted.
        base.Dismiss(setAsNonPersistent);
        if (Entity.Exists())
        {
            Entity.Delete();
        }
    }

    private protected override void HandleStatusUpdate()
    {
        if (PursuitHelper.IsPursuitActive)
        {
            Status = EK9Status.Pursuit;
            return;
        }

        // A commanded or detected combat target keeps Combat for as long as it stays available.
        if (Status == EK9Status.Combat && _target.IsAvailable())
        {
            return;
        }

        bool IsAttackingPlayer(Ped p)
        {
            return p.CombatTarget == Helper.MainPlayer;
        }

        // The query runs from the dog's position and is limited by the 2500f argument. It keeps
        // only peds whose combat target is the player.
        Ped inCombatTarget = BackupController.WorldTracker.QueryCombat(Entity.Position)
            .GetByShortestDistanceTo(Entity, 2500f, IsAttackingPlayer);
        if (inCombatTarget.Exists())
        {
            ResetFightValues();
            _target = inCombatTarget;
            Status = EK9Status.Combat;
        }
        else if (Game.LocalPlayer.IsFreeAimingAtAnyEntity && Game.LocalPlayer.GetFreeAimingTarget() is Ped
                                                              and var aimedPed &&
                                                              !BackupController.IsPedBackupPed(aimedPed) &&
                                                              !aimedPed.IsPedALspdfrCop())
        {
            _target = aimedPed;
            Status = EK9Status.Intimidate;
        }
        else if (Status != EK9Status.Follow)
        {
            ResetFightValues();
            _target = null;
            TaskManager.Clear(true, true);
            Status = EK9Status.Follow;
        }
    }

    private protected override void OnTargetSurrendered()
    {
        base.OnTargetSurrendered();
        // Clearing the target means the next status update no longer keeps Combat for the
        // surrendered ped.
        _target = null;
    }
}
