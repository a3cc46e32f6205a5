/*
 * Drives an AI firefighter through a per-tick state machine: Process dispatches on Status to
 * handlers for idle, extinguishing and treating, and does nothing while interrupted or dismissed.
 * The idle handler uses the fire unit's scan ticks to look first for a dead ped needing CPR and
 * then for the closest fire; otherwise it walks the ped back to the unit's truck and plays an idle
 * animation. The extinguishing handler either aims the truck's mounted weapon at the fire or
 * leaves the vehicle and sprays with an extinguisher. CurrentFire keeps the unit's record of which
 * firefighters work which fire in step with the ped's target.
 */
namespace PolicingRedefined.Backup.Entities.BackupPeds;

using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using Rage;
using System.Drawing;

/// <summary>
/// Represents a firefighter civilian.
/// </summary>
internal sealed class FirePed : BackupPed, IInterruptible
{
    /// <summary>
    /// Distance, in metres, at which the walk toward a fire is asked to stop.
    /// </summary>
    private const float FireOffset = 2.5f;
    /// <summary>
    /// Squared distance within which the ped sprays instead of walking; 6.75 is about 2.6 m.
    /// </summary>
    private const float FireDistSq = 6.75f;
    private const uint ExtinguisherHash = 101631238u;
    private const int WaterCannonTask = 361;
    private const int MinIdleTime = 4000;
    private const float FireTruckOffset = 5.5f;
    /// <summary>
    /// 5.5 squared is 30.25; the idle check adds FireTruckOffset on top, giving 35.75, or about 6
    /// m.
    /// </summary>
    private const float FireTruckDistSq = FireTruckOffset * FireTruckOffset;
    private const int SuppressGunfireEvents = 62;

    private readonly Timer _idleTimer = new();
    internal static readonly Color BlipColor = Color.OrangeRed;

    private readonly FireUnit _fireUnit;
    private Vehicle _fireTruck;
    private FireFighterAnimations.EFireFighterIdleAnimation _fireFighterIdleAnim;
    /// <summary>
    /// Set when the target fire changes, so the next extinguishing tick reissues its task even if
    /// the old one still runs.
    /// </summary>
    private bool _restartExtTask;
    private EFirePedStatus _status;
    private FireSource _currentFire;
    /// <summary>
    /// Kept so a leave-vehicle task still in progress is not reissued every tick.
    /// </summary>
    private Task _leavingVehTask;

    private FireSource CurrentFire
    {
        get => _currentFire;
        // Assigning the same fire changes nothing; a new fire moves the ped from the old fire's
        // list to the new one's and forces a task restart, and null only removes it from the old
        // fire.
        set
        {
            if (_currentFire is not null && _currentFire != value)
            {
                _fireUnit.RemovePedFromFire(_currentFire, this);
            }

            if (value is not null && _currentFire != value)
            {
                _restartExtTask = true;
                value.AddFireFighter(this);
            }

            _currentFire = value;
        }
    }

    /// <summary>
    /// True unless the last backup task is an on-foot walk that is still active.
    /// </summary>
    private bool IsWalkTaskInactive
        => TaskManager.LastTask != EBackupTask.GoToPositionOnFoot || !TaskManager.IsLastTaskActive;

    private bool IsCprTaskActive => TaskManager.LastTask == EBackupTask.PerformCPR && TaskManager.IsLastTaskActive;

    internal EFirePedStatus Status
    {
        get => _status;
        set
        {
            _status = value;
            LogStatus(_status.ToString());
        }
    }

    internal FirePed(Ped ped, BackupUnit backupUnit, BackupVehicleDivision division)
        : base(ped, backupUnit, "AI Fire Fighter", division)
    {
        // The firefighter cannot be hurt while working near fires.
        Entity.IsInvincible = true;
        _fireUnit = (FireUnit)backupUnit;
        FinalizeConstructor(RelationshipGroup.Fireman);
        SetBlip(BlipColor, 0.75f);
    }

    internal override void Process()
    {
        switch (Status)
        {
            case EFirePedStatus.Idle:
                HandleIdleState();
                break;

            case EFirePedStatus.Extinguishing:
                HandleExtinguishingState();
                break;

            case EFirePedStatus.Treating:
                HandleTreatingState();
                break;

            case EFirePedStatus.InterruptedByTask:
            case EFirePedStatus.Dismiss: break;
        }
    }

    internal override void Dismiss(bool setAsNonPersistent = true)
    {
        base.Dismiss(setAsNonPersistent);
        // Checked so a repeated dismiss does not set and log the status again.
        if (Status != EFirePedStatus.Dismiss)
        {
            Status = EFirePedStatus.Dismiss;
        }
    }

    #region IInterruptible overrides

    public void InterruptByTask(bool interrupted = true)
    {
        // A missing or unusable ped keeps its status.
        if (!Entity.IsAvailable())
        {
            return;
        }

        Status = interrupted ? EFirePedStatus.InterruptedByTask : EFirePedStatus.Idle;
    }

    public bool IsInterruptedByTask() => Status == EFirePedStatus.InterruptedByTask;

    #endregion

    public void ResetToIdle()
    {
        Status = EFirePedStatus.Idle;
        // Dropping CurrentFire here also removes the ped from that fire's list through the setter;
        // resetting the timer makes the ped wait MinIdleTime before walking back to the truck.
        Entity.Tasks.Clear();
        CurrentFire = null;
        _idleTimer.Reset();
    }

    private void HandleIdleState()
    {
        // With scanning off, the ped neither looks for work nor returns to the truck.
        if (!_fireUnit.IsFireScanningEnabled)
        {
            return;
        }

        // A ped in a vehicle that cannot fight fire from the driver seat is made to get out.
        if (!UseFireTruck())
        {
            EnsureLeftVehicle();
        }

        if (_fireUnit.ScanThisTick)
        {
            // CPR is checked before fires, so a nearby dead ped takes priority over any fire.
            if (EntityChoosingHelper.GetNearestDeadPedForAiCpr(Entity, out Ped deadPed, EMSUnit.PatientDistSq))
            {
                TaskManager.StartTask(new PerformCPR(deadPed, true, true));
                Status = EFirePedStatus.Treating;
                return;
            }

            FireSource closestFire = _fireUnit.GetClosestFire(Entity.Position);
            if (closestFire is not null)
            {
                CurrentFire = closestFire;
                Status = EFirePedStatus.Extinguishing;
                return;
            }
        }

        // Returning to the truck waits until the ped is on foot and not ragdolling, the truck
        // exists, no walk is active and _idleTimer.Ago(MinIdleTime) reports true.
        if (Entity.IsInAnyVehicle(true) || Entity.IsRagdoll || !_fireUnit.Vehicle.Exists() ||
            !IsWalkTaskInactive || !_idleTimer.Ago(MinIdleTime))
        {
            return;
        }

        _fireTruck = _fireUnit.Vehicle.Entity;
        // Farther than about 6 m from the truck the ped walks there; within it the ped idles.
        if (Entity.DistanceSquared(_fireTruck) > FireTruckDistSq + FireTruckOffset)
        {
            if (IsWalkTaskInactive)
            {
                float heading = MathHelper.ConvertDirectionToHeading(_fireTruck.Position - Entity.Position);
                TaskManager.StartTask(new GoToPositionOnFoot(_fireTruck.Position.Around2D(.2f), heading, 1f,
                    FireTruckOffset));
            }
        }
        else
        {
            // The animation is started only when the chosen one is not already playing, so it is
            // not restarted every tick.
            if (!FireFighterAnimations.IsPlayingIdleAnimation(Entity, _fireFighterIdleAnim))
            {
                FireFighterAnimations.PlayIdleAnimation(Entity, out _fireFighterIdleAnim);
            }

            if (Entity.Inventory.EquippedWeapon is not null)
            {
                // Switching to unarmed puts away the extinguisher held while fighting fire.
                Entity.Inventory.GiveNewWeapon("weapon_unarmed", -1, true);
            }
        }
    }

    private void HandleExtinguishingState()
    {
        // The target is refreshed when the current fire is no longer valid or on every scan tick;
        // with no fire left the ped returns to idle.
        if (!CurrentFire.IsValid || _fireUnit.ScanThisTick)
        {
            FireSource closestFire = _fireUnit.GetClosestFire(Entity.Position);
            if (closestFire is null)
            {
                ResetToIdle();
                return;
            }

            CurrentFire = closestFire;
        }

        // Set on each extinguishing tick, not once.
        NativeFunctions.SetPedResetFlag(Entity, SuppressGunfireEvents, true);
        if (UseFireTruck())
        {
            // The truck weapon task is reissued after a target change or when the WaterCannonTask
            // task is no longer active.
            if (_restartExtTask || !NativeFunctions.GetIsTaskActive(Entity, WaterCannonTask))
            {
                NativeFunctions.TaskVehicleShootAtCoord(Entity, CurrentFire.Position, 1f);
                _restartExtTask = false;
            }
        }
        else
        {
            // Until the ped has left the vehicle, nothing else happens this tick.
            if (!EnsureLeftVehicle())
            {
                return;
            }

            EnsureFireExtinguisher();
            float distSq = CurrentFire.DistanceSquared(Entity);
            // Example: at 3 m the squared distance is 9, above 6.75, so the ped walks; at 2 m it
            // is 4 and the ped sprays.
            if (distSq > FireDistSq)
            {
                if (_restartExtTask || IsWalkTaskInactive)
                {
                    float heading = MathHelper.ConvertDirectionToHeading(CurrentFire.Position - Entity.Position);
                    TaskManager.StartTask(new GoToPositionOnFoot(CurrentFire.Position.Around2D(.2f), heading, 2f,
                        FireOffset));
                    _restartExtTask = false;
                }
            }
            else
            {
                // Firing is restarted when the target changed or the ped has stopped shooting.
                if (_restartExtTask || !Entity.IsShooting)
                {
                    Entity.Tasks.FireWeaponAt(CurrentFire.Entity, -1, FiringPattern.FullAuto);
                    _restartExtTask = false;
                }
            }
        }
    }

    private void HandleTreatingState()
    {
        // The ped stays in Treating as long as the CPR task runs, then resets to idle.
        if (IsCprTaskActive)
        {
            return;
        }

        ResetToIdle();
    }

    private bool UseFireTruck()
    {
        // Seat index -1 is the driver seat, so only a driver of a vehicle with weapons uses the
        // truck.
        return Entity.IsInAnyVehicle(false) && Entity.SeatIndex == -1 &&
               NativeFunctions.DoesVehicleHaveWeapons(Entity.CurrentVehicle);
    }

    private bool EnsureLeftVehicle()
    {
        // Returns true only when the ped is already on foot; otherwise it starts a leave task if
        // none is active and returns false.
        if (!Entity.IsInAnyVehicle(false))
        {
            return true;
        }

        if (_leavingVehTask is null || !_leavingVehTask.IsActive)
        {
            _leavingVehTask = Entity.Tasks.LeaveVehicle(LeaveVehicleFlags.None);
        }

        return false;
    }

    private void EnsureFireExtinguisher()
    {
        // Nothing is done if the extinguisher is already in hand.
        if (Entity.Inventory.EquippedWeapon?.Hash == (WeaponHash)ExtinguisherHash)
        {
            return;
        }

        WeaponDescriptor extinguisher = null;
        foreach (WeaponDescriptor weapon in Entity.Inventory.Weapons)
        {
            if (weapon.Hash == (WeaponHash)ExtinguisherHash)
            {
                extinguisher = weapon;
                break;
            }
        }

        if (extinguisher is not null)
        {
            // An extinguisher already in the inventory is equipped; otherwise one is given with 1
            // round, and both paths turn on infinite ammo for it.
            Entity.Inventory.EquippedWeapon = extinguisher;
            NativeFunctions.SetPedInfiniteAmmo(Entity, true, ExtinguisherHash);
        }
        else
        {
            Entity.Inventory.GiveNewWeapon((WeaponHash)ExtinguisherHash, 1, true);
            NativeFunctions.SetPedInfiniteAmmo(Entity, true, ExtinguisherHash);
        }
    }
}
