/*
 * Runs an AI medic that acts on its own only while idle: Process returns for any other status,
 * leaving treatment and transport to other code that sets the status. When idle and the idle timer
 * allows, a medic carrying a med bag walks to the rear of the unit's ambulance and stows the bag
 * on a separate game fiber, while one without a bag walks there and plays an idle animation.
 * Setting Status to Dismiss, like preparing for transport, deletes any bag and aborts the running
 * fiber.
 */
namespace PolicingRedefined.Backup.Entities.BackupPeds;

using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Backup.Entities.Utility;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;
using System.Drawing;

/// <summary>
/// Represents a medic civilian.
/// </summary>
internal sealed class MedicPed : BackupPed, IInterruptible
{
    private const float AmbulanceOffset = 4.5f;
    /// <summary>
    /// 4.5 squared; the no-bag check adds AmbulanceOffset, giving 24.75, or about 5 m.
    /// </summary>
    private const float AmbulanceDistSq = 20.25f;
    private const int MinIdleTime = 3000;

    private readonly Timer _idleTimer = new();
    internal static readonly Color BlipColor = Color.Gold;

    private readonly EMSUnit _emsUnit;
    internal MedBag<MedicPed> MedBag;
    private MedicAnimations.EMedicIdleAnimation _medicIdleAnimation;
    private EMedicPedStatus _status;
    /// <summary>
    /// Fiber that stows the med bag; it is aborted on dismiss, transport and reset to idle.
    /// </summary>
    private GameFiber _currentTask;

    private bool IsWalkTaskInactive
        => TaskManager.LastTask != EBackupTask.GoToPositionOnFoot || !TaskManager.IsLastTaskActive;

    internal bool DoesMedBagExist => MedBag is { Exists: true };

    internal EMedicPedStatus Status
    {
        get => _status;
        set
        {
            _status = value;
            LogStatus(_status.ToString());
            // Cleanup runs only for Dismiss, and again on every assignment of Dismiss.
            if (_status != EMedicPedStatus.Dismiss)
            {
                return;
            }

            if (DoesMedBagExist)
            {
                MedBag.Delete();
            }

            _currentTask?.AbortSafe();
        }
    }

    internal MedicPed(Ped ped, BackupUnit backupUnit, BackupVehicleDivision division)
        : base(ped, backupUnit, "AI Medic", division)
    {
        Entity.IsInvincible = true;
        _emsUnit = (EMSUnit)backupUnit;
        FinalizeConstructor(RelationshipGroup.Medic);
        SetBlip(BlipColor, 0.75f);
    }

    internal override void Process()
    {
        if (Status != EMedicPedStatus.Idle)
        {
            return;
        }

        HandleIdleState();
    }

    internal override void Dismiss(bool setAsNonPersistent = true)
    {
        base.Dismiss(setAsNonPersistent);
        if (Status != EMedicPedStatus.Dismiss)
        {
            Status = EMedicPedStatus.Dismiss;
        }
    }

    internal void PrepareForPatientTransport()
    {
        // A dismissed medic is left alone; otherwise the bag is removed and the stowing fiber
        // stopped before transport.
        if (Status == EMedicPedStatus.Dismiss)
        {
            return;
        }

        Status = EMedicPedStatus.Transporting;
        if (DoesMedBagExist)
        {
            MedBag.Delete();
        }

        _currentTask?.AbortSafe();
    }

    #region IInterruptible overrides

    public void InterruptByTask(bool interrupted = true)
    {
        if (!Entity.IsAvailable())
        {
            return;
        }

        Status = interrupted ? EMedicPedStatus.InterruptedByTask : EMedicPedStatus.Idle;
    }

    public bool IsInterruptedByTask() => Status == EMedicPedStatus.InterruptedByTask;

    #endregion

    public void ResetToIdle()
    {
        // Dismiss is final: the medic is not brought back to idle.
        if (Status == EMedicPedStatus.Dismiss)
        {
            return;
        }

        Status = EMedicPedStatus.Idle;
        TaskManager.Clear(true, true);
        _idleTimer.Reset();
        _currentTask?.AbortSafe();
    }

    private void HandleIdleState()
    {
        if (Entity.IsInAnyVehicle(true) || Entity.IsRagdoll || !_emsUnit.Vehicle.Exists() ||
            !_idleTimer.Ago(MinIdleTime))
        {
            return;
        }

        Vehicle ambulance = _emsUnit.Vehicle.Entity;
        if (DoesMedBagExist)
        {
            // With a bag, the medic waits for any active walk to finish before choosing again.
            if (!IsWalkTaskInactive)
            {
                return;
            }

            // Beyond 4.5 m from the ambulance's rear the medic walks there, facing the ambulance's
            // heading.
            if (Entity.DistanceSquared(ambulance.RearPosition) > AmbulanceDistSq)
            {
                TaskManager.StartTask(new GoToPositionOnFoot(
                    ambulance.RearPosition, ambulance.Heading, 1f, 1.25f, 90000));
            }
            else
            {
                // A new stowing fiber starts only when none is alive, so one bag is not stowed
                // twice at once.
                if (_currentTask is not { IsAlive: true })
                {
                    _currentTask = GameFiber.StartNew(() =>
                    {
                        MedBag.PutIntoVehicle(ambulance);
                    }, $"{this}.MedBag.PutIntoVehicle");
                }
            }
        }
        else
        {
            // Without a bag the threshold is about 5 m; inside it the medic plays an idle
            // animation, started only if the current one is not playing.
            if (Entity.DistanceSquared(ambulance.RearPosition) > AmbulanceDistSq + AmbulanceOffset)
            {
                if (IsWalkTaskInactive)
                {
                    float heading = MathHelper.ConvertDirectionToHeading(ambulance.RearPosition - Entity.Position);
                    TaskManager.StartTask(new GoToPositionOnFoot(ambulance.RearPosition, heading, 1f, AmbulanceOffset));
                }
            }
            else if (!MedicAnimations.IsPlayingIdleAnimation(Entity, _medicIdleAnimation))
            {
                MedicAnimations.PlayIdleAnimation(Entity, out _medicIdleAnimation);
            }
        }
    }
}
