using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CommonDataFramework.Modules.PedDatabase;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Backup.Modules.Dispatch;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Hooking;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using PolicingRedefined.Settings;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupPeds.Police
{
    internal sealed class PolicePed : BasePolicePed, IInterruptible
    {
        private const int TaskTurnToFaceEntityOrCoordId = 225;
        private const int TaskTriggerLookAtId = 28;
        private const int TaskHandsUpId = 0;
        /// <summary>
        /// Distances are compared squared, so 160 * 160 means 160 units without a square root.
        /// </summary>
        private const float ProcessDistanceSquared = 160 * 160;
        internal const float ThreatDistanceSquared = 50 * 50;
        private const float FollowDistanceSquared = 5 * 5;
        private const float FollowDeadScenarioDistanceSquared = 7.2900004f;
        private const float GoToAndAimAtDistance = 3f;
        private const float GoToAndAimAtDistanceSquared = GoToAndAimAtDistance * GoToAndAimAtDistance;
        private const float AimAtDistanceSquared = 20 * 20;
        private const float NonLethalDistanceSquared = 7 * 7;
        private const float ThreatAttackDistanceSquared = 4 * 4;
        private const float FacingAngle = 65f;
        /// <summary>
        /// A ped guarded by one cop can still get a second guard. Peds with two or more are
        /// skipped.
        /// </summary>
        private const int MaxGuardsPerPedInclusive = 1;
        private const float PursuitJoinDistanceSquared = 400 * 400;
        private const int CcfMaxShootingDistance = 2;
        /// <summary>
        /// A near-zero max shooting distance makes the cop hold fire. It is undone at the start of
        /// every HandleCombatState call.
        /// </summary>
        private const float TempCeaseFireValue = 0.00001f;
        /// <summary>
        /// Filled once in the constructor from the spawn inventory. Weapons given later are never
        /// classified as hand or long guns.
        /// </summary>
        private readonly HashSet<uint> _ownedHandGuns = new HashSet<uint>();
        private readonly HashSet<uint> _ownedLongGuns = new HashSet<uint>();

        internal PoliceAnimations.ECopIdleAnimation CopIdleAnim { get; private set; }
        internal Ped Target
        {
            get { return _target; }
            // Reassigning, even to the same ped, removes this cop from the old target's
            // AssociatedCops and appends it again at the end. That ordering decides which cop
            // investigates in HandleGuardingDeadState.
            private set
            {
                // Remove associated cop from last target
                if (_target.Exists())
                {
                    _targetRuntimeData.AssociatedCops.Remove(this);
                    _targetRuntimeData = null;

                    // Free traffic stop index reservation
                    if (_targetTsBackupIndex != -1)
                    {
                        DispatchController.GuardedTrafficStopPeds[_targetTsBackupIndex] = null;
                        _targetTsBackupIndex = -1;
                    }
                }

                _target = value;

                if (_target != null)
                {
                    _targetRuntimeData = PedRuntimeDataController.GetPedRuntimeData(_target);
                    _targetRuntimeData.AssociatedCops.Add(this);
                }
            }
        }
        internal EPolicePedStatus Status
        {
            get { return _status; }
            // Every assignment, even of the same value, clears _switchedToLethal, so a lethal
            // weapon choice holds only within one status.
            set
            {
                _switchedToLethal = false;

                _status = value;
                LogStatus(_status.ToString());

                // Free traffic stop index reservation
                if (_status != EPolicePedStatus.GuardingTrafficStop && _targetTsBackupIndex != -1)
                {
                    DispatchController.GuardedTrafficStopPeds[_targetTsBackupIndex] = null;
                    _targetTsBackupIndex = -1;
                }

                // Unassign target on certain statuses
                if (_status is EPolicePedStatus.Pursuit or EPolicePedStatus.InterruptedByTask or EPolicePedStatus.Dismiss)
                {
                    Target = null;

                    if (_status == EPolicePedStatus.Dismiss)
                        Events.OnPursuitEnded -= OnPursuitEnded;
                }

                // Remove animations otherwise they may prevent tasks such as combat (melee)
                if (!IsGuarding && Entity.Exists() && PoliceAnimations.IsPlayingGuardingAnimation(Entity))
                    Entity.Tasks.ClearSecondary();
            }
        }
        private WeaponDescriptor EntityWeapon => Entity.Inventory.EquippedWeapon;
        /// <summary>
        /// Both the status and the native task are required. Once the task ends, Process falls
        /// through to RunCombatCheck, which performs the cleanup.
        /// </summary>
        private bool IsInCombat => Status == EPolicePedStatus.Combat && NativeFunctions.GetIsTaskActive(Entity, 343); // TASK_COMBAT_PED
        /// <summary>
        /// True when the last task was not a walk task or is no longer running.
        /// </summary>
        private bool IsWalkTaskInactive => (TaskManager.LastTask != EBackupTask.GoToEntityOnFoot &&
                                            TaskManager.LastTask != EBackupTask.GoToPositionOnFoot) ||
                                           !TaskManager.IsLastTaskActive;
        private bool IsAchieveTsPosTaskInactive => TaskManager.LastTask != EBackupTask.AchieveTrafficStopBackupPosition || !TaskManager.IsLastTaskActive;
        private bool IsGuarding => Status is EPolicePedStatus.Guarding or EPolicePedStatus.GuardingDead
            or EPolicePedStatus.GuardingTrafficStop;
        private bool IsManualAimTaskActive => NativeFunctions.GetIsTaskActive(Entity, 4); // TaskAimGunAtEntity
        private static LHandle ActivePursuit => BackupController.ActivePursuit;
        private Ped _target;
        private PedRuntimeData _targetRuntimeData;
        private LHandle _assignedPursuit;
        private Task _emergencyBrakeTask;
        private int _targetTsBackupIndex = -1;
        private bool _switchedToLethal;
        private EPolicePedStatus _status;
        private readonly float _defShootingDistance;

        // Last weapon equipped by this cop; used to detect inventory changes
        private WeaponHash _lastEquippedWeapon;

        internal bool IsPartner;
        private bool _forcePartnerIntoVehicleDuringPursuit;

        internal PolicePed(Ped ped, BackupUnit backupUnit, BackupVehicleDivision division,
            ECombatAIType combatAIType = ECombatAIType.Patrol) : base(ped, backupUnit, division, combatAIType, "AI Police Officer")
        {
            // Assign weapons
            foreach (WeaponDescriptor weapon in Entity.Inventory.Weapons)
            {
                uint hashConverted = (uint)weapon.Hash;
                if (Division.HandGunHashes.Contains(hashConverted))
                    _ownedHandGuns.Add(hashConverted);
                else if (Division.LongGunHashes.Contains(hashConverted))
                    _ownedLongGuns.Add(hashConverted);
            }

            // Remove auto shutoff for stun guns
            if (HasWeapon(WeaponHash.StunGun, out _))
                NativeFunctions.SetPedStunGunFiniteAmmo(Entity, true);

            // Kept so HandleCombatState can restore it after a temporary cease fire.
            _defShootingDistance = NativeFunctions.GetCombatFloat(Entity, CcfMaxShootingDistance); // CCF_MAX_SHOOTING_DISTANCE
        }

        internal override void Process()
        {
            // These statuses are owned by LSPDFR or an external task. Process stays inert until
            // something else changes the status, such as ResetToIdle from OnPursuitEnded or
            // InterruptByTask(false).
            if (Status is EPolicePedStatus.Pursuit or EPolicePedStatus.InterruptedByTask or EPolicePedStatus.Dismiss)
                return;

            // Always prioritize LSPDFR task
            if (TryJoiningAnyCurrentPursuit())
                return;

            // Do not run if not close enough to player
            if (Entity.DistanceSquared(Helper.MainPlayer) > ProcessDistanceSquared)
                return;

            // Always prioritize this combat task (AITASK_COMBAT_PED)
            if (IsInCombat)
            {
                HandleCombatState();
                return;
            }

            // Join any nearby combat
            RunCombatCheck();

            switch (Status)
            {
                // Idle guards traffic stop occupants, guards stopped or dead peds, aims at the player's target
                // or follows the player
                case EPolicePedStatus.Idle: HandleIdleState(); break;

                case EPolicePedStatus.Aiming: HandleAimingState(); break;

                // Guarding and GuardingDead keep the cop with the target until the status is changed
                case EPolicePedStatus.Guarding: HandleGuardingState(); break;
                case EPolicePedStatus.GuardingDead: HandleGuardingDeadState(); break;
                case EPolicePedStatus.GuardingTrafficStop: HandleTrafficStopGuardingState(); break;

                // Generally used when approaching a suspect who stopped fighting
                case EPolicePedStatus.ApproachingAttacker: HandleApproachingAttackerState(); break;
                // Just ensures they get back to normal
                case EPolicePedStatus.ApproachingDeadAttacker: HandleApproachingDeadAttackerState(); break;

                case EPolicePedStatus.Pursuit: break; // Currently handled in TryJoiningAnyCurrentPursuit()
                case EPolicePedStatus.EnteringCombat: break; // Currently handled in RunCombatCheck()
                // Currently handled above because EPolicePedStatus.Combat requires an active task
                case EPolicePedStatus.Combat: break;
                case EPolicePedStatus.InterruptedByTask: break;
                case EPolicePedStatus.FelonyStop: break;
                case EPolicePedStatus.Dismiss: break;

                default: Status = EPolicePedStatus.Idle; break;
            }
        }

        internal override void Dismiss(bool setAsNonPersistent = true)
        {
            base.Dismiss(setAsNonPersistent);

            // Must be last due to an override in setter
            if (Status != EPolicePedStatus.Dismiss)
                Status = EPolicePedStatus.Dismiss;
        }

        public void InterruptByTask(bool interrupted = true)
        {
            if (!Entity.IsAvailable())
                return;

            if (interrupted)
                Status = EPolicePedStatus.InterruptedByTask;
            else
                ResetToIdle();
        }

        public bool IsInterruptedByTask()
        {
            return Status == EPolicePedStatus.InterruptedByTask;
        }

        /// <summary>
        ///     Lets a partner cop leave the pursuit so it can enter the player's vehicle.
        /// </summary>
        internal bool ForcePartnerIntoVehicleDuringPursuit(bool enabled)
        {
            // Non-partners have nothing to do and report success.
            if (!IsPartner)
                return true;

            _forcePartnerIntoVehicleDuringPursuit = enabled;
            if (!_forcePartnerIntoVehicleDuringPursuit || _assignedPursuit == null || !Functions.IsPursuitStillRunning(_assignedPursuit))
                return true;

            Logger.LogDebug($"[{this}]: Removing partner from pursuit to enter player vehicle.");
            // The status is left as Pursuit, so Process keeps returning early. The
            // still-subscribed OnPursuitEnded handler later clones the cop again and resets it to
            // idle.
            RemoveFromLSPDFRSystems(false);
            GameFiber.Wait(100);
            return Entity.IsAvailable();
        }

        private bool TryJoiningAnyCurrentPursuit()
        {
            // While a partner is being forced into the player's vehicle it must not rejoin the
            // pursuit it just left.
            if (ActivePursuit == null || _forcePartnerIntoVehicleDuringPursuit)
                return false;

            bool valid = false;
            foreach (Ped pursuitPed in Functions.GetPursuitPeds(ActivePursuit))
            {
                if (pursuitPed.IsAvailable() && pursuitPed.DistanceSquared(Entity) < PursuitJoinDistanceSquared)
                {
                    valid = true;
                    break;
                }
            }

            if (!valid)
                return false;

            // Recorded so OnPursuitEnded ignores the end of any other pursuit.
            _assignedPursuit = ActivePursuit;

            // Both blips are restored in RemoveFromLSPDFRSystems.
            if (Blip.Exists())
                Blip.Delete();

            if (CurrentUnit.Blip.Exists())
                CurrentUnit.Blip.Alpha = 0f;

            JoinCurrentPursuit();
            return true;
        }

        private void JoinCurrentPursuit()
        {
            Target = null;
            TaskManager.Clear(false);

            // Prevent unrealistic behaviors by interrupting backup officer tasks during the pursuit
            CurrentUnit.TaskManager.TrySetDispatchTaskInterruptedByPursuit();

            Events.OnPursuitEnded += OnPursuitEnded;
            // Must be last because the pursuit event occurs too quickly and the cop would be removed
            Functions.AddCopToPursuit(_assignedPursuit, Entity);
            Status = EPolicePedStatus.Pursuit;
        }

        private void OnPursuitEnded(LHandle pursuit)
        {
            // Only the end of this cop's own pursuit is handled.
            if (LSPDFRHooking.GetLHandleObject(pursuit) != LSPDFRHooking.GetLHandleObject(_assignedPursuit))
                return;

            Events.OnPursuitEnded -= OnPursuitEnded;
            if (!Entity.IsAvailable())
                return;

            // Process after the event delay to ensure the cop remains in LSPDFR pursuit process.
            GameFiber.StartNew(() =>
            {
                try
                {
                    Logger.LogDebug($"[{this}]: Pursuit ended, waiting to take over.");
                    _forcePartnerIntoVehicleDuringPursuit = false;

                    // Allow some time for the player to arrest the driver when they exit
                    GameFiber.Wait(700);

                    if (!Entity.IsAvailable())
                    {
                        Logger.LogDebug($"[{this}]: Failed to take over because cop became unavailable.");
                        return;
                    }

                    RemoveFromLSPDFRSystems();
                    Logger.LogDebug($"[{this}]: Pursuit clean up finished (Success: {Entity.IsAvailable()}).");
                }
                catch (ThreadAbortException) { /* Ignore */ }
                catch (Exception e)
                {
                    Logger.LogException(e, "PolicePed.cs: OnPursuitEnded");
                    BasicUI.DisplayErrorNotification();
                }
            }, $"[{this}].OnPursuitEnded");
        }

        /// <summary>
        /// Resets the cop to the first state and clears the guarding target.
        /// </summary>
        public void ResetToIdle()
        {
            // Idle frees any traffic stop slot through the Status setter, then the Target setter
            // removes the cop from the target's cop list.
            Status = EPolicePedStatus.Idle;
            Target = null;
        }

        /// <summary>
        /// FelonyStop is not one of the statuses that clear Target, so it is cleared explicitly.
        /// </summary>
        internal void AddToFelonyStop()
        {
            Status = EPolicePedStatus.FelonyStop;
            Target = null;
        }

        /// <summary>
        ///     Sets the ped's status to Combat if a ped is in combat.
        /// </summary>
        private void RunCombatCheck()
        {
            // The nearest combatant around this cop, or none.
            Ped newTarget = BackupController.WorldTracker.QueryCombat(Entity.Position).GetByShortestDistanceTo(Entity);

            // No combat operation
            if (!newTarget.Exists())
            {
                // Status was combat; clean up
                if (Status == EPolicePedStatus.Combat)
                {
                    // With no target or a living target, the cop holsters and idles. A dead target
                    // is approached instead.
                    if (!Target.Exists() || Target.IsAlive)
                    {
                        Status = EPolicePedStatus.Idle;
                        EquipFistWeapon();
                        return;
                    }

                    // Status was combat; target died
                    Status = EPolicePedStatus.ApproachingDeadAttacker;
                }
                return;
            }

            // Combat event has occurred; set initial values
            if (Status != EPolicePedStatus.EnteringCombat)
            {
                // Interrupts a felony stop and notifies the player
                if (Status == EPolicePedStatus.FelonyStop && TrafficStopController.IsFelonyStopActive)
                {
                    BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.FelonyStopAbortedCombat);
                    TrafficStopController.ClearFelonyStop();
                }

                // Fixes cops returning to member state after their status behavior (e.g. GuardingDead)
                Status = EPolicePedStatus.EnteringCombat;
            }

            // Always interrupt current dispatch tasks
            if (TaskManager.IsLastTaskActive || CurrentUnit.TaskManager.IsLastTaskActive)
            {
                TaskManager.Clear(false);
                CurrentUnit.TaskManager.TrySetDispatchTaskInterruptedByCombat();
            }

            // Stop the vehicle first if patrolling inside one
            if (Entity.IsInAnyVehicle(false))
            {
                if (!Entity.CurrentVehicle.IsSirenOn)
                    Entity.CurrentVehicle.SetSiren(ESirenState.On);
                // Only the driver (seat -1) starts the emergency brake. Passengers wait in the
                // same status until the vehicle is below 2, and the next call resumes here because
                // the status stays EnteringCombat.
                if (Entity.Speed > 2f)
                {
                    // Wait for the Task to end before continuing
                    if (Entity.SeatIndex == -1 && (_emergencyBrakeTask == null || !_emergencyBrakeTask.IsActive))
                        _emergencyBrakeTask = Entity.Tasks.PerformDrivingManeuver(VehicleManeuver.EmergencyBrake);

                    return;
                }
            }

            // When a cop is stopped after braking, they should just get out and secure themselves regardless of other conditions.
            // An animation may complete incorrectly otherwise if the initial vehicle task was overriden.
            // Usually, the patrol driver.
            Entity.ClearAllTasks();
            // Target must be set before the weapon choice, because the melee branch measures
            // distances from Target.
            Target = newTarget;
            // If the new target is armed/dangerous, enable lethal weapons
            EquipWeaponBasedOnReferenceWeapon(newTarget.Inventory.EquippedWeapon);
            // Setting Status here clears the _switchedToLethal flag set by the weapon choice
            // above, so HandleCombatState re-evaluates the weapon without it.
            Status = EPolicePedStatus.Combat;
            NativeFunctions.TaskCombatPed(Entity, newTarget, 0, 16);
        }

        private void HandleIdleState()
        {
            // Idle behavior is only handled on foot
            if (Entity.IsInAnyVehicle(false))
                return;

            // Setup for handling traffic stops as backup peds
            if (GetCurrentTrafficStopPeds(out var suspects))
            {
                // Guard a traffic stop occupant that no other cop is guarding yet
                if (!DispatchController.GuardedTrafficStopPeds[0].Exists() ||
                    !DispatchController.GuardedTrafficStopPeds[1].Exists())
                {
                    Ped trafficStopPed = FindTrafficStopPedToGuard(suspects, out int index);
                    if (trafficStopPed.Exists())
                    {
                        // Keep this order: the Target setter frees any slot reserved for an old
                        // target, and the Status setter frees the slot whenever the status is not
                        // GuardingTrafficStop. The index must therefore be stored only after both,
                        // or it would be released at once.
                        Target = trafficStopPed;
                        Status = EPolicePedStatus.GuardingTrafficStop;
                        _targetTsBackupIndex = index;
                        DispatchController.GuardedTrafficStopPeds[index] = trafficStopPed;
                        return;
                    }
                }
            }

            // Guard a stopped or dead ped with the fewest guards
            Ped target = FindPedWithMinimumGuards(BackupController.WorldTracker.QueryGuardable(Entity.Position));
            if (target.Exists())
            {
                Target = target;
                Status = target.IsDead ? EPolicePedStatus.GuardingDead : EPolicePedStatus.Guarding;
                return;
            }

            // Idle: aiming at ped
            if (Rage.Game.LocalPlayer.IsFreeAimingAtAnyEntity)
            {
                Rage.Entity tempTarget = Rage.Game.LocalPlayer.GetFreeAimingTarget();
                if (tempTarget is Ped newTarget && tempTarget.IsAlive)
                {
                    // Do not override existing task
                    if (!TaskManager.IsLastTaskActive || !IsWalkTaskInactive)
                    {
                        if (newTarget.DistanceSquared(Entity) < AimAtDistanceSquared && !BackupController.IsPedBackupPed(newTarget) &&
                            !newTarget.IsPedALspdfrCop())
                        {
                            Target = newTarget;
                            Status = EPolicePedStatus.Aiming;
                            return;
                        }
                    }
                }
            }

            // Allow going peaceful
            if (TaskManager.IsLastTaskActive)
                return;

            // Peaceful mode
            if (EntityWeapon != null)
                EquipFistWeapon();

            // Follow the player around while on foot
            if (!Helper.MainPlayer.IsInAnyVehicle(false) &&
                Entity.DistanceSquared(Helper.MainPlayer) > FollowDistanceSquared)
            {
                Entity.ClearAllTasks();
                TaskManager.StartTask(new GoToEntityOnFoot(Helper.MainPlayer, GoToAndAimAtDistance));
                return;
            }

            // Play idle animation
            if (PoliceAnimations.IsPlayingIdleAnimation(Entity, CopIdleAnim))
                return;

            if (!Entity.IsFacing(Helper.MainPlayer, 0.85f))
            {
                // Wait until the facing animation completes
                if (NativeFunctions.GetIsTaskActive(Entity, TaskTurnToFaceEntityOrCoordId))
                    return;

                Entity.ClearAllTasks();
                NativeFunctions.TaskTurnToFaceEntity(Entity, Helper.MainPlayer, 1500);
                return;
            }

            Entity.ClearAllTasks();
            PoliceAnimations.PlayIdleAnimation(Entity, out var copIdleAnimation);
            CopIdleAnim = copIdleAnimation;
        }

        private void HandleGuardingState()
        {
            // Guarding ends when the cop enters a vehicle, or when the target disappears, is no
            // longer stopped, or gets into a vehicle.
            if (Entity.IsInAnyVehicle(false) || !Target.IsAvailable() || !PedStopController.IsPedStopped(Target) ||
                Target.IsInAnyVehicle(false))
            {
                ResetToIdle();
                return;
            }

            // Do not send the walk task if the cop is already walking
            if (IsWalkTaskInactive)
            {
                if (Target.DistanceSquared(Entity) > FollowDistanceSquared)
                    TaskManager.StartTask(new GoToEntityOnFoot(Target, 2f));
                // Do not assign the animation until the cop faces the target
                else if (!NativeFunctions.IsFacingPed(Entity, Target, FacingAngle))
                    FaceGuardingTarget();
            }

            EnsureGuardingAnim();
        }

        private void HandleGuardingDeadState()
        {
            if (Entity.IsInAnyVehicle(false) || !Target.Exists() || Target.IsAlive)
            {
                ResetToIdle();
                return;
            }

            // Check if this is the cop that investigates the scene
            bool firstCop = _targetRuntimeData.AssociatedCops.Count > 1 &&
                            _targetRuntimeData.AssociatedCops[1] == this;
            if (IsWalkTaskInactive)
            {
                // 7.29 is 2.7 squared, so the investigating cop stops about 2.7 units from the
                // body. The other cops stop at 5 units.
                float distance = firstCop ? FollowDeadScenarioDistanceSquared : FollowDistanceSquared;
                if (Target.DistanceSquared(Entity) > distance)
                    TaskManager.StartTask(new GoToEntityOnFoot(Target, 2f));
                // Do not assign the scene or guarding animation until the cop faces the body
                else if (!NativeFunctions.IsFacingPed(Entity, Target, FacingAngle))
                    FaceGuardingTarget();
                // This cop investigates the scene
                else if (firstCop)
                {
                    EnsureInvestigationScenario();
                    return;
                }
            }

            // Other cops observe the scene
            EnsureGuardingAnim();
        }

        private void HandleTrafficStopGuardingState()
        {
            // Need to account for on-foot TS, which does not appear as traffic stop peds nor a TS vehicle
            // Check against traffic stop peds incase the cop was assigned to a new TPS and the old assigned TPS
            // hasn't removed this cop (only the player, ofc, upon entering the TPS)
            if (Entity.IsInAnyVehicle(false) || !Target.IsAvailable() || !Target.IsInAnyVehicle(false) ||
                !GetCurrentTrafficStopPeds(out var suspects) || !suspects.Contains(Target))
            {
                // Resets to idle state
                if (Entity.Exists() && !IsAchieveTsPosTaskInactive)
                    TaskManager.Clear(true);

                ResetToIdle();
                return;
            }

            // Ensure the cop follows the suspect ped
            // Do not send the task if it is already active
            if (IsAchieveTsPosTaskInactive)
            {
                if (Target.DistanceSquared(Entity) > FollowDistanceSquared)
                    TaskManager.StartTask(new AchieveTrafficStopBackupPosition(Target));
                // Do not assign the animation until the cop faces the target
                else if (!NativeFunctions.IsFacingPed(Entity, Target, FacingAngle))
                    FaceGuardingTarget();
            }

            EnsureGuardingAnim();
        }

        private void HandleAimingState()
        {
            if (Entity.IsInAnyVehicle(false))
            {
                ResetToIdle();
                return;
            }

            if (Rage.Game.LocalPlayer.IsFreeAimingAtAnyEntity)
            {
                // The same filters as the idle check. The negated comparison also accepts a ped at
                // exactly 20 units.
                if (Rage.Game.LocalPlayer.GetFreeAimingTarget() is Ped newTarget && newTarget
                    is { IsDead: false } && !BackupController.IsPedBackupPed(newTarget) &&
                    !newTarget.IsPedALspdfrCop() && !(newTarget.DistanceSquared(Entity) > AimAtDistanceSquared))
                {
                    if (Target.Exists())
                    {
                        // Supress the task if nothing was changed
                        if (Entity.IsAiming && newTarget == Target)
                            return;
                    }

                    TaskManager.Clear(false);

                    Status = EPolicePedStatus.Aiming;
                    Target = newTarget;
                    if (EntityWeapon == null)
                    {
                        // Match the player's weapon
                        WeaponHash? playerWeapon = Helper.MainPlayer.Inventory.EquippedWeapon?.Hash;
                        // Use this if the player isn't using lethal force
                        if (!playerWeapon.HasValue || playerWeapon.Value.IsMeleeWeapon())
                            EquipNonLethalWeapon();
                        // Equip whatever the player is currently using
                        else if (playerWeapon.Value.IsPistol())
                            EquipHandGun();
                        else
                            EquipLongGun();
                    }

                    // The aim lasts up to 60 seconds and is re-issued only when the target
                    // changes.
                    Entity.Tasks.AimWeaponAt(newTarget, 60000);
                    return;
                }
            }

            // If aiming at no one, return to idle state
            Status = EPolicePedStatus.Idle;
        }

        private void HandleCombatState()
        {
            // Restore the normal shooting distance on every call, so the near-zero cease-fire
            // value below lasts only until the next call unless the target is still stunned or
            // down.
            NativeFunctions.SetCombatFloat(Entity, CcfMaxShootingDistance, _defShootingDistance);

            // Target was dismissed
            if (!Target.Exists())
            {
                ResetToIdle();
                return;
            }

            Ped combatTarget = Entity.CombatTarget;
            // Switch targets when the combat target changes
            if (Target != combatTarget)
            {
                if (combatTarget.Exists() && combatTarget != Helper.MainPlayer && !BackupController.IsPedBackupPed(combatTarget))
                    Target = combatTarget;
                else
                {
                    // Clear because natives (e.g. TaskAimWeaponAt) or status changes are not properly interrupting
                    // TaskCombatPed
                    Entity.Tasks.Clear();
                    ResetToIdle();
                    return;
                }
            }

            // Approach targets that stopped fighting or put their hands up; do not apply lethal conditions because
            // the cop could be unarmed
            if ((!Target.CombatTarget.Exists() && !Target.IsAiming) ||
                NativeFunctions.GetIsTaskActive(Target, TaskHandsUpId))
            {
                if (Target.IsDead)
                    return;

                Entity.ClearAllTasks();
                Status = EPolicePedStatus.ApproachingAttacker;
                return;
            }

            // Change combat behavior for fighting targets
            EquipWeaponBasedOnReferenceWeapon(Target.Inventory.EquippedWeapon);

            if (Target.IsAlive)
            {
                // Hold fire while the target is stunned or down
                if (Target.IsStunned || (Target.IsRagdoll && !Target.IsGettingUp))
                    NativeFunctions.SetCombatFloat(
                        Entity, CcfMaxShootingDistance, TempCeaseFireValue); // CCF_MAX_SHOOTING_DISTANCE
            }
        }

        private void HandleApproachingAttackerState()
        {
            // 50 units is the limit before the approach is abandoned.
            if (Entity.IsInAnyVehicle(false) || !Target.IsAvailable() || Functions.IsPedArrested(Target) ||
                PedStopController.IsPedStopped(Target) ||
                Entity.DistanceSquared(Target) > ThreatDistanceSquared)
            {
                ResetToIdle();
                return;
            }

            // The 15-second aim is not re-issued while it is still running.
            if (IsManualAimTaskActive)
                return;

            if (EntityWeapon == null)
                EquipHandGun();

            Entity.Tasks.AimWeaponAt(Target, 15000);
        }

        private void HandleApproachingDeadAttackerState()
        {
            if (Entity.IsInAnyVehicle(false))
            {
                ResetToIdle();
                return;
            }

            if (!Target.Exists())
            {
                EquipFistWeapon();
                Status = EPolicePedStatus.Idle;
                return;
            }

            float distance = Entity.DistanceSquared(Target);
            // This compares a squared distance, so 12 means about 3.46 units from the body.
            if (distance > 12f)
            {
                // Do not restart an active approach task
                if (TaskManager.LastTask != EBackupTask.GoToEntityOnFootWhileAiming ||
                    !TaskManager.IsLastTaskActive)
                    TaskManager.StartTask(new GoToEntityOnFootWhileAiming(Target, GoToAndAimAtDistance, 2f));
            }
            else
            {
                EquipFistWeapon();
                ResetToIdle();
            }
        }

        private void EquipFistWeapon()
        {
            Entity.Inventory.GiveNewWeapon(WeaponHash.Unarmed, 1, true);
            // Cleared so a later lethal check cannot match a weapon equipped before the cop went
            // unarmed.
            _lastEquippedWeapon = 0;
        }

        private void EquipNonLethalWeapon()
        {
            // Always try to equip the stun gun on initial escalation
            // Ensures OGs can be tased without needing a restart.
            if (EntityWeapon?.Hash != WeaponHash.StunGun && HasWeapon(WeaponHash.StunGun, out var stunGun))
            {
                EquipWeapon(stunGun, false);
                return;
            }

            // Must double check because there could be a physical switch for lethal force
            // (such as LRRMs, revolvers, etc.)
            if (EntityWeapon == null || !Division.NonLethalHashes.Contains((uint)EntityWeapon.Hash))
            {
                WeaponDescriptor foundWeapon = null;

                // Find a gun that isn't meele
                foreach (uint hash in Division.NonLethalHashes)
                {
                    if (!HasWeapon(hash, out var weapon))
                        continue;

                    if (!hash.IsMeleeWeapon())
                    {
                        foundWeapon = weapon;
                        break;
                    }

                    // Grab a melee weapon if no gun could be found
                    foundWeapon ??= weapon;
                }

                if (foundWeapon == null)
                {
                    EquipHandGun();
                    return;
                }

                EquipWeapon(foundWeapon, false);
            }
        }

        internal void EquipHandGun(bool fromLongGun = false)
        {
            // Ignore a null return statement (e.g. melee weapon equipped)
            if (EntityWeapon != null && _ownedHandGuns.Contains((uint)EntityWeapon.Hash))
                return;

            // HashSet enumeration order is unspecified, so with several owned hand guns which one
            // is picked is not defined.
            foreach (uint hash in _ownedHandGuns)
            {
                if (HasWeapon(hash, out var weapon))
                {
                    EquipWeapon(weapon, true);
                    return;
                }
            }

            // Fall back to a long gun
            if (!fromLongGun)
                EquipLongGun(true);
        }

        internal void EquipLongGun(bool fromHandGun = false)
        {
            // Ignore a null return statement (e.g. melee weapon equipped)
            if (EntityWeapon != null && _ownedLongGuns.Contains((uint)EntityWeapon.Hash))
                return;

            foreach (uint hash in _ownedLongGuns)
            {
                if (HasWeapon(hash, out var weapon))
                {
                    EquipWeapon(weapon, true);
                    return;
                }
            }

            // Fall back to a hand gun
            if (!fromHandGun)
                EquipHandGun(true);
        }

        private void EquipWeapon(WeaponDescriptor weapon, bool lethal)
        {
            // Only lethal equips set the flag. A non-lethal equip leaves it unchanged.
            Entity.Inventory.EquippedWeapon = weapon;
            _lastEquippedWeapon = weapon.Hash;
            if (lethal)
                _switchedToLethal = true;

            if (weapon.Hash == WeaponHash.StunGun)
                weapon.Ammo = 3; // Ensure three shocks across multiple encounters
        }

        private bool IsLethalSwitchStillValid()
        {
            // The flag survives only while the equipped weapon is still the one this class
            // equipped last. Once cleared, it stays cleared until the next lethal EquipWeapon
            // call.
            _switchedToLethal = _switchedToLethal && _lastEquippedWeapon == EntityWeapon.Hash;
            return _switchedToLethal;
        }

        private bool HasWeapon(uint hash, out WeaponDescriptor weapon) => HasWeapon((WeaponHash)hash, out weapon);

        /// <summary>
        /// A linear scan that returns the first inventory entry with the hash.
        /// </summary>
        private bool HasWeapon(WeaponHash hash, out WeaponDescriptor weapon)
        {
            for (int i = 0; i < Entity.Inventory.Weapons.Count; i++)
            {
                WeaponDescriptor descriptor = Entity.Inventory.Weapons[i];
                if (descriptor.Hash == hash)
                {
                    weapon = descriptor;
                    return true;
                }
            }

            weapon = null;
            return false;
        }

        private void EquipWeaponBasedOnReferenceWeapon(WeaponDescriptor tWeapon)
        {
            // Switch away from an empty stun gun
            if (_lastEquippedWeapon == WeaponHash.StunGun && HasWeapon(WeaponHash.StunGun, out var stunGun))
            {
                if (stunGun.Ammo == 0)
                {
                    EquipHandGun();
                    return;
                }
            }

            // Apply non-lethal weapons
            if (tWeapon == null)
            {
                if (!IsLethalSwitchStillValid())
                    EquipNonLethalWeapon();
                return;
            }

            if (tWeapon.Hash.IsMeleeWeapon())
            {
                // Ignore if the ped changed their inventory
                if (IsLethalSwitchStillValid())
                    return;

                // A melee-armed target within 7 units of this cop, or of whoever it is fighting,
                // gets the hand gun. Farther away, a non-lethal weapon is used.
                if (Target.DistanceSquared(Entity) < NonLethalDistanceSquared ||
                    Target.DistanceSquared(Target.CombatTarget) < NonLethalDistanceSquared)
                    EquipHandGun();
                else
                    EquipNonLethalWeapon();
            }
            else if (tWeapon.Hash.IsPistol())
                EquipHandGun();
            else
                EquipLongGun();
        }

        // Covers vehicle and on-foot traffic stops
        private static bool GetCurrentTrafficStopPeds(out IList<Ped> peds)
        {
            // A vehicle pullover takes precedence over an on-foot stop. When neither is active,
            // peds stays null.
            peds = null;
            if (Functions.GetCurrentPullover() != null)
            {
                peds = TrafficStopController.PulloverParticipants;
                return true;
            }

            if (OnFootTrafficStopController.Current != null)
            {
                peds = OnFootTrafficStopController.Current.Participants;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the first unguarded ped at once. Otherwise it returns the ped with the fewest
        /// cops, up to the limit, keeping the earliest on ties. Example: counts [2, 1, 1] pick the
        /// second ped. It returns null when the list is empty or every ped is over the limit.
        /// </summary>
        private static Ped FindPedWithMinimumGuards(IList<Ped> peds, int maxCopsInclusive = MaxGuardsPerPedInclusive)
        {
            if (peds.Count == 0)
                return null;

            Ped ped = null;
            int min = int.MaxValue;
            for (int i = 0, length = peds.Count; i < length; i++)
            {
                var newPed = peds[i];
                // Prioritize non-guarded peds
                int count = PedRuntimeDataController.GetPedRuntimeData(newPed).AssociatedCops.Count;
                if (count == 0)
                    return newPed;

                if (count <= maxCopsInclusive && count < min)
                {
                    min = count;
                    ped = newPed;
                }
            }

            return ped;
        }

        // Ensure traffic stop peds are not double guarded
        private Ped FindTrafficStopPedToGuard(IList<Ped> peds, out int trafficStopIndex)
        {
            trafficStopIndex = -1;

            foreach (Ped ped in peds)
            {
                // Peds out of a vehicle or beyond 50 units are never assigned.
                if (!ped.IsAvailable() || !ped.CurrentVehicle.Exists() ||
                    ped.DistanceSquared(Entity) > ThreatDistanceSquared)
                    continue;

                // Seats whose bone name ends in "_f" share slot 0 and all others slot 1. A ped
                // whose slot is already taken is skipped, so each slot has at most one guard
                // across all cops.
                string bone = ped.CurrentVehicle.GetVehicleSeatBone(ped.SeatIndex);
                // Driver or front passenger
                if (bone.EndsWith("_f"))
                {
                    if (DispatchController.GuardedTrafficStopPeds[0].Exists())
                        continue;

                    trafficStopIndex = 0;
                    return ped;
                }

                // Rear of vehicle
                if (DispatchController.GuardedTrafficStopPeds[1].Exists())
                    continue;

                trafficStopIndex = 1;
                return ped;
            }

            return null;
        }

        private void FaceGuardingTarget()
        {
            // A seated target is faced by its head position instead of the entity.
            if (Target.IsInAnyVehicle(false))
                NativeFunctions.TaskTurnToFaceCoord(Entity, Target.GetBonePosition(PedBoneId.SKEL_Head), 1500);
            else
                NativeFunctions.TaskTurnToFaceEntity(Entity, Target, 1500);
        }

        private void EnsureGuardingAnim()
        {
            // Guarding animations are played unarmed.
            if (EntityWeapon != null)
                EquipFistWeapon();

            if (!PoliceAnimations.IsPlayingGuardingAnimation(Entity) &&
                !Entity.IsRagdoll)
            {
                // Clear if the investigation animation is playing
                if (PoliceAnimations.IsPlayingInvestigationAnimation(Entity))
                    Entity.Tasks.Clear();

                PoliceAnimations.PlayGuardingAnimation(Entity);
            }
        }

        private void EnsureInvestigationScenario()
        {
            if (EntityWeapon != null)
                EquipFistWeapon();

            if (!PoliceAnimations.IsPlayingInvestigationAnimation(Entity) &&
                !Entity.IsRagdoll)
            {
                // Clear if the guarding animation is playing
                if (PoliceAnimations.IsPlayingGuardingAnimation(Entity))
                    Entity.Tasks.ClearSecondary();

                PoliceAnimations.PlayInvestigationAnimation(Entity);
            }
        }
        
        /// <summary>
        ///     Takes the cop back from LSPDFR after an arrest.
        /// </summary>
        internal bool CleanUpAfterLSPDFRArrest()
        {
            Logger.LogDebug($"[{this}]: Cleaning up after LSPDFR arrest.");
            // The caller decides the following status, so no reset to idle is done here.
            RemoveFromLSPDFRSystems(false);
            GameFiber.Wait(100);
            return Entity.IsAvailable();
        }


        /// <summary>
        ///     Replaces the cop with a clone so that it is no longer controlled by LSPDFR, keeping its position,
        ///     vehicle seat, data and weapons.
        /// </summary>
        private void RemoveFromLSPDFRSystems(bool resetToIdle = true)
        {
            Ped entity = Entity;
            // Last recorded positions
            var lastRecordedPos = entity.Position;

            // Queried for cached instances to spawn
            PedData data = PedDataController.GetPedData(entity);

            // Last recorded entry
            Vehicle lastRecordedVeh = entity.CurrentVehicle;
            // -2 means the cop was not in a vehicle. Any other value tells the restore step that
            // the cop was seated.
            int lastRecordedSeat = lastRecordedVeh.Exists() ? entity.SeatIndex : -2;

            // Cached values to reapply
            float heading = entity.Heading;
            (uint hash, short ammo)[] inventory = entity.Inventory.Weapons
                .Select(w => (hash: (uint)w.Hash, ammo: w.Ammo)).ToArray();

            entity.ClearAllTasks();

            // Before cloning to ensure the old ped doesn't suffer any side effects when caching the data
            entity.IsPositionFrozen = true;
            entity.IsCollisionEnabled = false;
            Ped clone = entity.ClonePedSafe(true, true);

            // Early return to preserve the current cop
            if (!clone.IsAvailable())
            {
                Logger.LogDebug($"[{this}]: Failed to take over because cloning failed.");
                return;
            }
            // Hidden until seat, position and weapons are restored, then shown again below.
            clone.IsVisible = false;

            // Remove managed entity and stop interactions with this
            BackupController.RemovePed(this);

            // Share state and runtime data
            PedDataController.GetPedData(clone).CopyFrom(data);

            // Remove LSPDFR instance
            if (entity.Exists())
                entity.Delete();

            // Put in vehicle
            if (lastRecordedVeh.Exists())
                clone.WarpIntoVehicle(lastRecordedVeh, lastRecordedSeat);
            // Set position
            else
            {
                // A recorded seat whose vehicle no longer exists snaps the clone to the ground at
                // the old position instead of placing it there directly.
                if (lastRecordedSeat != -2)
                    clone.SetPositionWithSnap(lastRecordedPos);
                else
                    clone.Position = lastRecordedPos;
                clone.Heading = heading;
            }

            // Restore weapons
            foreach ((uint hash, short ammo) in inventory)
                clone.Inventory.GiveNewWeapon(hash, ammo, false);

            clone.IsVisible = true;
            // Entity must point at the clone before AddPed, so the controller registers the new
            // ped.
            Entity = clone;

            // Restart operable behavior after all settings are reapplied
            BackupController.AddPed(this);

            // Cop related operations
            SetAsCop();

            // General cleanup
            Entity.Tasks.Clear();
            Entity.SetPersistent(true);

            // When false, the status is left as it was, for example Pursuit for a partner leaving
            // a pursuit.
            if (resetToIdle)
                ResetToIdle();

            // Reapply visual features
            SetBlip(BlipColor, 0.75f);
            if (CurrentUnit.Blip.Exists())
                CurrentUnit.Blip.Alpha = 1f;
        }
    }
}
