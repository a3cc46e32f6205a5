/*
 * Runs a dog backup ped once per call to Process through a status machine. Process first skips the
 * tick if the dog is gone, a K9 scripted task is running, or the subclass PreProcess declines. A
 * dog in a vehicle only holds its sit animation. Otherwise the subclass's HandleStatusUpdate picks
 * Status, and a per-status handler follows the officer, barks, approaches, or fights through a
 * native combat task. StartFightTask, AttackTarget and CeaseFightTask share the fight state:
 * target, task handle, timer and surrender flag. Subclasses supply the officer, the target and the
 * status rules.
 */
namespace PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;

using System;
using System.Collections.Generic;

using Rage;

using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.PedStop;

using LSPD_First_Response.Mod.API;

internal abstract class K9Base : BackupPed
{
    /// <summary>
    /// These are the offsets passed to FollowEntity. Pursuit uses the wider 1.5 offset.
    /// </summary>
    private static readonly Vector3 FollowOffset = new(1f, 0f, 0f);
    private static readonly Vector3 PursuitFollowOffset = new(1.5f, 0f, 0f);
    private const BlipSprite K9BlipSprite = (BlipSprite)463;
    /// <summary>
    /// These are squared distances, so the thresholds are 2 units for following at all and 8 units
    /// for switching to the fast speed.
    /// </summary>
    private const float FollowDistSq = 4f;
    private const float FollowDistFastSq = 64f;
    private const float MovementSpeed = 1.2f;
    private const float MovementSpeedFast = 4f;
    /// <summary>
    /// This value, in milliseconds, serves both as the wait passed to _fightTimer.Ago before a
    /// fight can end and as the AchieveHeading timeout.
    /// </summary>
    private const int MinCombatTime = 3000;
    /// <summary>
    /// The squared threshold is 0.6 units, measured from the dog's head bone to the target's neck
    /// bone.
    /// </summary>
    private const float CeaseCombatDistSq = 0.36f;
    private const float CeaseFireDistSq = 25f;
    /// <summary>
    /// The approach stops at 8 units from a target in a vehicle and 3 units from one on foot. The
    /// offsets below are what GoToEntityOnFoot is given in each case.
    /// </summary>
    private const float InVehAttackerDistSq = 64f;
    private const float AttackerDistSq = 9f;
    private const float InVehAttackerOffset = 7f;
    private const float AttackerOffset = 2f;
    /// <summary>
    /// Pursuit peds count as candidates only within 60 units. Beyond 135 units from the officer,
    /// the dog is teleported to the officer.
    /// </summary>
    private const float PursuitDistSq = 3600f;
    private const float PursuitTpDistSq = 18225f;

    private readonly Timer _fightTimer = new();
    /// <summary>
    /// Holds the last follow task, so its Speed can be checked before a slower task is replaced.
    /// </summary>
    private FollowEntity _followTask;
    private readonly List<Ped> _pursuitTargets = [];

    /// <summary>
    /// Holds the heading task, so a new AchieveHeading is not issued while one is still active.
    /// </summary>
    private Task _achieveHeadingTask;

    private Ped _fightTarget;
    /// <summary>
    /// This is the native TASK_COMBAT_PED handle, polled by AttackTarget and HandlePursuitState
    /// through IsActive.
    /// </summary>
    private Task _fightTask;
    /// <summary>
    /// When set, the target is to surrender instead of being attacked again once it is back on its
    /// feet.
    /// </summary>
    private bool _fightTargetSurrender;

    /// <summary>
    /// This fiber restores the damage state after a fight ends. Only one is kept running at a time.
    /// </summary>
    private GameFiber _ceaseFightFiber;

    internal K9Base(Ped dog, BackupUnit backupUnit) : base(dog, backupUnit, "K9", null)
    {
        FinalizeConstructor(PRCopRel);
        SetBlip(BasePolicePed.BlipColor, K9BlipSprite);
    }

    internal EK9Status Status { get; private protected set; }
    /// <summary>
    /// Each of these two is true when the last task is of another kind or has finished, which lets
    /// handlers start a task once instead of on every tick.
    /// </summary>
    private bool IsFollowTaskInactive => TaskManager.LastTask != EBackupTask.FollowEntity || !TaskManager.IsLastTaskActive;
    private bool IsOffsetTaskInactive => TaskManager.LastTask != EBackupTask.GoToEntityOnFoot || !TaskManager.IsLastTaskActive;

    /// <summary>
    /// True only while one of the K9-specific scripted tasks (exiting or entering a vehicle,
    /// inspecting, petting) is the active last task. Process then leaves the dog alone.
    /// </summary>
    internal bool IsK9TaskActive
    {
        get
        {
            bool isTaskActive = TaskManager.IsLastTaskActive;
            if (isTaskActive)
            {
                EBackupTask task = TaskManager.LastTask;
                isTaskActive = task is EBackupTask.K9ExitVehicle or EBackupTask.K9EnterVehicle or EBackupTask.K9InspectPed or EBackupTask.K9InspectVehicle or EBackupTask.PetK9;
            }

            return isTaskActive;
        }
    }

    internal override void Process()
    {
        // Exists is checked first, so the later checks never touch a missing entity.
        if (!Entity.Exists() || IsK9TaskActive || !PreProcess())
        {
            return;
        }

        if (Entity.IsInAnyVehicle(false))
        {
            if (!DogAnimations.IsPlayingVehSitAnimation(Entity))
            {
                DogAnimations.PlayVehSitAnimation(Entity);
            }

            return;
        }

        // The status is updated before the switch, so a status change takes effect on the same
        // tick.
        HandleStatusUpdate();
        switch (Status)
        {
            case EK9Status.Follow:
                HandleFollowState(GetOfficer());
                break;

            case EK9Status.Intimidate:
                HandleIntimidateState(GetTarget());
                break;

            case EK9Status.Combat:
                HandleCombatState(GetTarget());
                break;

            case EK9Status.ApproachAnyAttacker:
                HandleApproachingAnyAttackerState(GetTarget());
                break;

            case EK9Status.Pursuit:
                HandlePursuitState(GetOfficer());
                break;
        }
    }

    internal override void Dismiss(bool setAsNonPersistent = true)
    {
        if (Entity.Exists())
        {
            // The dog's last-vehicle link is reset before the base dismiss runs.
            NativeFunctions.ResetLastVehicle(Entity);
        }

        base.Dismiss(setAsNonPersistent);
    }

    internal abstract Ped GetOfficer();
    internal abstract Ped GetTarget();

    private protected abstract bool PreProcess();
    private protected abstract void HandleStatusUpdate();

    /// <summary>
    /// Only the target and the surrender flag are cleared. _fightTask and _fightTimer keep their
    /// last values until the next StartFightTask.
    /// </summary>
    private protected void ResetFightValues()
    {
        _fightTargetSurrender = false;
        _fightTarget = null;
    }

    /// <summary>
    /// Beyond 2 units the dog starts a follow task. A task is restarted when none is active, or
    /// when the dog is past 8 units and the current task is slower than the fast speed. For
    /// example, at 10 units distSq is 100 &gt; 64, so a follow task at speed 1.2 is replaced by one
    /// at speed 4. Within 2 units the dog lines up with the officer's heading instead.
    /// </summary>
    private void HandleFollowState(Ped officer)
    {
        if (Entity.IsRagdoll)
        {
            return;
        }

        float distSq = Entity.DistanceSquared(officer);
        if (distSq > FollowDistSq)
        {
            bool distanceIsFar = distSq > FollowDistFastSq;
            if (IsFollowTaskInactive || distanceIsFar && _followTask.Speed < MovementSpeedFast)
            {
                _followTask = new FollowEntity(officer, FollowOffset, distanceIsFar ? MovementSpeedFast : MovementSpeed);
                TaskManager.StartTask(_followTask);
            }
        }
        else
        {
            EnsureFacingOfficerHeading(officer);
        }
    }

    /// <summary>
    /// The dog barks only once it faces the target. A missing target sends it back to Follow.
    /// </summary>
    private void HandleIntimidateState(Ped target)
    {
        if (!target.Exists())
        {
            Status = EK9Status.Follow;
            return;
        }

        if (Entity.IsRagdoll || !EnsureFacingTarget(target))
        {
            return;
        }

        if (!DogAnimations.IsPlayingBarkAnimation(Entity))
        {
            DogAnimations.PlayBarkAnimation(Entity);
        }
    }

    /// <summary>
    /// The branches run in priority order. A new fight starts when the dog is not fighting this
    /// target and no surrender is pending. A target in a vehicle, or a dead one, is only barked at.
    /// Any other target goes to AttackTarget.
    /// </summary>
    private void HandleCombatState(Ped target)
    {
        if (!target.Exists())
        {
            Status = EK9Status.Follow;
            ResetFightValues();
            return;
        }

        if (Entity.IsRagdoll)
        {
            return;
        }

        if (Entity.CombatTarget != target && !_fightTargetSurrender)
        {
            StartFightTask(target);
        }
        else if (target.IsInAnyVehicle(false))
        {
            if (EnsureFacingTarget(target) && !DogAnimations.IsPlayingBarkAnimation(Entity))
            {
                DogAnimations.PlayBarkAnimation(Entity);
            }
        }
        else if (target.IsDead)
        {
            if (EnsureFacingTarget(target) && !DogAnimations.IsPlayingBarkAnimation(Entity))
            {
                DogAnimations.PlayBarkAnimation(Entity);
            }
        }
        else
        {
            AttackTarget();
        }
    }

    /// <summary>
    /// The stop distance depends on whether the target is in a vehicle. While outside it, a single
    /// GoToEntityOnFoot is started, and once inside it the dog turns to the target and barks.
    /// </summary>
    private void HandleApproachingAnyAttackerState(Ped target)
    {
        if (!target.Exists())
        {
            Status = EK9Status.Follow;
            return;
        }

        if (Entity.IsRagdoll)
        {
            return;
        }

        bool inVeh = target.IsInAnyVehicle(false);
        float dist = inVeh ? InVehAttackerDistSq : AttackerDistSq;
        float targDistSq = Entity.DistanceSquared(target);
        if (targDistSq > dist)
        {
            if (IsOffsetTaskInactive)
            {
                TaskManager.StartTask(
                    new GoToEntityOnFoot(target, inVeh ? InVehAttackerOffset : AttackerOffset, MovementSpeedFast)
                );
            }
        }
        else if (EnsureFacingTarget(target) && !DogAnimations.IsPlayingBarkAnimation(Entity))
        {
            DogAnimations.PlayBarkAnimation(Entity);
        }
    }

    /// <summary>
    /// If the current fight target is being arrested, the fight is stopped and the dog barks at it.
    /// Otherwise the dog keeps fighting that target while it stays a nearby on-foot pursuit ped,
    /// switches to the closest such ped, or, with none left, rejoins the officer.
    /// </summary>
    private void HandlePursuitState(Ped officer)
    {
        if (Entity.IsRagdoll)
        {
            return;
        }

        if (_fightTarget.IsAvailable() && PedStopController.IsPedGettingArrested(_fightTarget))
        {
            if (_fightTask.IsActive)
            {
                CeaseFightTask();
            }

            if (EnsureFacingTarget(_fightTarget) && !DogAnimations.IsPlayingBarkAnimation(Entity))
            {
                DogAnimations.PlayBarkAnimation(Entity);
            }

            return;
        }

        // The candidate list is rebuilt each tick. The loop stops as soon as the current target is
        // found, so the list can be partial, but it is used only when no match is found.
        _pursuitTargets.Clear();
        bool matchedToTarget = false;
        Ped[] pursuitPeds = Functions.GetPursuitPeds(BackupController.ActivePursuit);
        for (int i = 0; i < pursuitPeds.Length; ++i)
        {
            Ped ped = pursuitPeds[i];
            if (ped.IsInAnyVehicle(false) || Entity.DistanceSquared(ped) > PursuitDistSq)
            {
                continue;
            }

            if (ped == _fightTarget)
            {
                matchedToTarget = true;
                break;
            }

            _pursuitTargets.Add(ped);
        }

        if (!matchedToTarget)
        {
            // With no candidate, the dog boards the officer's vehicle if it has a free passenger
            // seat. Failing that, it is moved to within 5 units of the officer when more than 135
            // units away, or else follows at the fast speed.
            Ped closestTarget = _pursuitTargets.GetByShortestDistanceTo(Entity);
            if (closestTarget == null)
            {
                _fightTarget = null;
                if (officer.CurrentVehicle.Exists())
                {
                    int? seatIndex = officer.CurrentVehicle.GetFreePassengerSeatIndex();
                    if (seatIndex.HasValue)
                    {
                        Entity.WarpIntoVehicle(officer.CurrentVehicle, seatIndex.Value);
                    }
                }
                else if (Entity.DistanceSquared(officer) > PursuitTpDistSq)
                {
                    Entity.Tasks.ClearImmediately();
                    Entity.Position = officer.Position.Around2D(5f);
                }
                else if (IsFollowTaskInactive)
                {
                    _followTask = new FollowEntity(officer, PursuitFollowOffset, MovementSpeedFast);
                    TaskManager.StartTask(_followTask);
                }

                return;
            }

            StartFightTask(closestTarget);
        }
        else
        {
            AttackTarget();
        }
    }

    /// <summary>
    /// While the combat task runs, nothing happens until MinCombatTime has passed. After that, the
    /// fight ends once the dog's head is within 0.6 units of the target's neck, and a human target
    /// then rolls its SurrenderChance. Once the task is over and the target is alive and upright, a
    /// target that rolled surrender puts its hands up when its native task check reports inactive,
    /// and any other target is attacked again. A stunned, ragdolled or downed target is only barked
    /// at.
    /// </summary>
    private void AttackTarget()
    {
        if (_fightTask.IsActive)
        {
            if (!_fightTimer.Ago(MinCombatTime))
            {
                return;
            }

            float dist = Entity.GetBonePosition(PedBoneId.Head).DistanceSquared(_fightTarget.GetBonePosition(PedBoneId.Neck));
            if (dist < CeaseCombatDistSq)
            {
                CeaseFightTask();
                // Only human targets can roll a surrender. The result decides which branch below
                // runs once the target is back up.
                _fightTargetSurrender = _fightTarget.IsHuman && Helper.GetRandomChance(_fightTarget.GetPedRuntimeData().ResistanceData.SurrenderChance);
            }
        }
        else if (_fightTarget.IsAlive && !_fightTarget.IsStunned && !_fightTarget.IsRagdoll && !_fightTarget.IsGettingUp)
        {
            if (_fightTargetSurrender && !NativeFunctions.GetIsTaskActive(_fightTarget, 0))
            {
                Logger.LogDebug($"Target has surrendered to K9 (Unit: {CurrentUnit}).");
                _ = _fightTarget.Tasks.PutHandsUp(-1, Entity);
                _fightTarget.GetPedRuntimeData().ResistanceData.HasSurrendered = true;
                OnTargetSurrendered();
            }
            else if (!_fightTargetSurrender)
            {
                StartFightTask(_fightTarget);
            }
        }
        else if (EnsureFacingTarget(_fightTarget) && !DogAnimations.IsPlayingBarkAnimation(Entity))
        {
            DogAnimations.PlayBarkAnimation(Entity);
        }
    }

    /// <summary>
    /// A ped config flag is set and a native combat task is issued, then the TASK_COMBAT_PED handle
    /// is captured so IsActive can be polled. The timer restarts, so MinCombatTime counts from this
    /// call.
    /// </summary>
    private void StartFightTask(Ped target)
    {
        _fightTarget = target;
        NativeFunctions.SetPedConfigFlag(Entity, 169, toggle: true);
        NativeFunctions.TaskCombatPed(Entity, _fightTarget, 0, 16);
        _fightTask = Task.GetTask(Entity, "TASK_COMBAT_PED");
        _fightTimer.Reset();
        _fightTargetSurrender = false;
    }

    /// <summary>
    /// Any earlier restore fiber is aborted. The target is then made damageable only by the player
    /// and the dog's tasks are cleared. A new fiber waits up to 10000 ms for the dog's combat
    /// target to change or vanish, then restores normal damage. The local ceaseTarget keeps the
    /// restore aimed at this target even if _fightTarget is reassigned meanwhile.
    /// </summary>
    private protected void CeaseFightTask()
    {
        if (!_fightTarget.Exists())
        {
            return;
        }

        _ceaseFightFiber.AbortSafe();
        Ped ceaseTarget = _fightTarget;
        NativeFunctions.SetEntityOnlyDamagedByPlayer(ceaseTarget, true);
        Entity.Tasks.Clear();
        _ceaseFightFiber = GameFiber.StartNew(delegate
        {
            _ = GameFiber.WaitUntil(() => !Entity.CombatTarget.Exists() || Entity.CombatTarget != ceaseTarget, 10000);
            if (!ceaseTarget.Exists())
            {
                return;
            }

            NativeFunctions.SetEntityOnlyDamagedByPlayer(ceaseTarget, false);
            Logger.LogDebug("Ceased fight task and reset damage state.");
        }, "K9Base.CeaseFightTask");
    }

    /// <summary>
    /// This hook runs after a target surrenders to the dog. The base version does nothing.
    /// </summary>
    private protected virtual void OnTargetSurrendered()
    {

    }

    private void CeaseOfficerFire()
    {

    }

    /// <summary>
    /// A new heading task starts only when the dog's heading differs from the officer's by at least
    /// 5 and no heading task is active. The TaskManager task is cleared first.
    /// </summary>
    private void EnsureFacingOfficerHeading(Ped officer)
    {
        if (Math.Abs(Entity.Heading - officer.Heading) >= 5f && _achieveHeadingTask is not { IsActive: true })
        {
            TaskManager.Clear();
            _achieveHeadingTask = Entity.Tasks.AchieveHeading(officer.Heading, MinCombatTime);
        }
    }

    /// <summary>
    /// Returns true only when the dog already faces the target's pelvis under the 0.9 tolerance.
    /// Otherwise it issues a 1500 ms turn and returns false, so callers bark only on a later tick.
    /// </summary>
    private bool EnsureFacingTarget(Ped target)
    {
        Vector3 targetPelvisPosition = target.GetBonePosition(PedBoneId.Pelvis);
        if (Entity.IsFacing(targetPelvisPosition, 0.9f))
        {
            return true;
        }

        NativeFunctions.TaskTurnToFaceCoord(Entity, targetPelvisPosition, 1500);
        return false;
    }
}
