/*
 * Keeps a K9 dog in step with its handler officer by mapping the officer's police status onto a K9
 * status. The handler is the first ped of the backup unit; it is replaced when dismissed, and
 * while it is interrupted by a task, PreProcess reports false.
 */
namespace PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;

using Rage;

using PolicingRedefined.Backup.Entities.BackupTasks;

internal sealed class K9Dog : K9Base
{
    private EPolicePedStatus _lastStatus;

    /// <summary>
    /// Casts the unit's first ped to PolicePed, which throws if that slot holds another ped type.
    /// </summary>
    internal K9Dog(Ped dog, BackupUnit backupUnit) : base(dog, backupUnit)
    {
        Officer = (PolicePed)backupUnit.Peds[0];
        // Seeding with the current status stops the first HandleStatusUpdate from treating the
        // starting status as a change.
        _lastStatus = Officer.Status;
    }

    internal PolicePed Officer { get; private set; }

    private protected override bool PreProcess()
    {
        if (Officer.Status == EPolicePedStatus.Dismiss)
        {
            Officer = (PolicePed)CurrentUnit.Peds[0];
        }

        // Returns false only while the handler is busy with an interrupting task.
        return Officer.Status != EPolicePedStatus.InterruptedByTask;
    }

    internal override Ped GetOfficer()
    {
        return Officer.Entity;
    }

    internal override Ped GetTarget()
    {
        return Officer.Target;
    }

    private protected override void HandleStatusUpdate()
    {
        // Acts only on a change, so tasks are not cleared on every update.
        if (_lastStatus == Officer.Status)
        {
            return;
        }

        _lastStatus = Officer.Status;
        // Statuses not listed keep the previous K9 status, yet still clear tasks below; for
        // example, Idle to Aiming sets Intimidate.
        switch (_lastStatus)
        {
            case EPolicePedStatus.Idle:
            case EPolicePedStatus.Guarding:
            case EPolicePedStatus.GuardingDead:
            case EPolicePedStatus.GuardingTrafficStop:
            case EPolicePedStatus.FelonyStop:
                Status = EK9Status.Follow;
                break;

            case EPolicePedStatus.Aiming:
                Status = EK9Status.Intimidate;
                break;

            case EPolicePedStatus.Combat:
                Status = EK9Status.Combat;
                break;

            case EPolicePedStatus.ApproachingAttacker:
            case EPolicePedStatus.ApproachingDeadAttacker:
                Status = EK9Status.ApproachAnyAttacker;
                break;

            case EPolicePedStatus.Pursuit:
                Status = EK9Status.Pursuit;
                break;
        }

        TaskManager.Clear(true, true);
        ResetFightValues();
    }
}
