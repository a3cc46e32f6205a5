/*
 * Runs a two-medic response to a dead patient. The first unit ped performs CPR while a separate
 * fiber has the bag-carrying medic fetch the med bag from the unit vehicle if needed and walk to
 * the patient. The main fiber waits for that fiber before starting CPR. The bag medic then moves
 * in front of the main medic, places the bag during CPR and picks it up afterwards. Medics,
 * vehicle and patient are rechecked after each stage, and success is set only if the patient is
 * alive once the bag is picked up.
 */
using PolicingRedefined.Backup.Entities.BackupPeds;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Backup.Entities.Utility;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;

internal sealed class TreatPatient : BackupTask
{
    internal MedicPed? MedBagMedic { get; private set; }

    internal MedicPed? MainMedic { get; private set; }

    internal readonly Ped Patient;


    /// <param name="patient"></param>
    internal TreatPatient(Ped patient)
    {
        Patient = patient;
        TaskType = EBackupTask.TreatPatient;
        TaskOwnership = EBackupTaskOwnership.Unit;
    }


    /// <inheritdoc/>
    private protected override void ProcessCore()
    {
        // Prefers the first unit medic already holding a med bag, otherwise the second ped; if the
        // first ped holds the bag, the same medic fills both roles.
        MedBagMedic = (Peds.Find(p => p is MedicPed medic && medic.DoesMedBagExist) ?? (Peds.Count > 1 ? Peds[1] : null)) as MedicPed;
        MainMedic = (Peds.Count != 0 ? Peds[0] : null) as MedicPed;

        // Used for animation task
        Ped medBagPed;
        GameFiber grabMedBagTask;

        // Aborts unless both medics are available, the vehicle exists and the patient exists and
        // is dead.
        if (CheckIfShouldAbort())
        {
            return;
        }

        PerformCPR.SchedulePatient(Patient);
        Patient.SetPersistent(true, true);
        Patient.WarpDeadOutOfVehicle();
        MedBagMedic.Status = EMedicPedStatus.Treating;
        MainMedic.Status = EMedicPedStatus.Treating;

        // Start medbag task
        medBagPed = MedBagMedic.Entity;
        Ped mainMedic = MainMedic.Entity;
        // Runs the bag medic's fetch and approach on its own fiber while the main medic walks to
        // the patient; the two paths meet again at the WaitWhile below.
        grabMedBagTask = GameFiber.StartNew(GrabMedBagTaskProcess, "TreatPatient.GrabMedBagTask");

        // Go close to patient
        BaseGoToEntityOnFoot(mainMedic, Patient, 60000, 3f, 1.5f);
        if (CheckIfShouldAbort())
        {
            return;
        }

        NativeFunctions.TaskTurnToFaceCoord(mainMedic, Patient.GetBonePosition(PedBoneId.Pelvis), 1500); // Turn towards patient

        // Wait if medic is still grabbing medbag
        GameFiber.WaitWhile(GrabMedBagTaskActive);
        if (CheckIfShouldAbort())
        {
            return;
        }

        // The patient stays scheduled with PerformCPR during the approach and is moved to an added
        // patient only when the CPR task is created.
        PerformCPR.UnschedulePatient(Patient);
        PerformCPR.AddPatient(Patient);
        CPRTask cprTask = new(mainMedic, Patient, false);
        cprTask.Start();

        // Virtually waits for cpr task to start
        GameFiber.Wait(3200);
        if (CheckStatusAndTasks())
        {
            return;
        }

        // Go close to patient
        Vector3 goPos = mainMedic.GetOffsetPositionFront(1.75f);
        // The heading points from goPos back at the main medic, so the bag medic ends up 1.75
        // units in front of him, facing him.
        float heading = MathHelper.ConvertDirectionToHeading(mainMedic.Position - goPos);

        medBagPed.Tasks.FollowNavigationMeshToPosition(goPos, heading, 1.5f, 0.5f).WaitForCompletion();
        if (CheckStatusAndTasks())
        {
            return;
        }

        MedBagMedic.MedBag.PlaceOnGround();

        if (CheckStatusAndTasks())
        {
            return;
        }
        cprTask.WaitForCompletion();

        // Passes false because the patient may still be dead after CPR; only availability and
        // existence are rechecked before the bag is picked up.
        if (CheckMedicPatientStatus(false))
        {
            return;
        }

        // Pickup medbag
        MedBagMedic.MedBag.PickupFromGround();
        GameFiber.Wait(1300);

        // The default checkAlive requires a living patient, so CPR that did not revive the patient
        // ends the task as Failed here.
        if (CheckMedicPatientStatus())
        {
            return;
        }
        SetStatus(EBackupTaskStatus.Success);

        #region Functions

        // This task is a part of the main task. It relies in its status to check if the main task should cease
        void GrabMedBagTaskProcess()
        {
            // Grab medbag if not
            if (!MedBagMedic.DoesMedBagExist)
            {
                medBagPed.Tasks.FollowNavigationMeshToPosition(Vehicle.RearPosition, Vehicle.Heading, 1.5f, 1.25f, 60000).WaitForCompletion();
                if (CheckIfShouldAbort())
                {
                    Stop();
                    return;
                }

                MedBagMedic.MedBag = new MedBag<MedicPed>(MedBagMedic, medic => medic.IsAvailable() && medic.Status is not EMedicPedStatus.Dismiss);
                // If the bag cannot be taken from the vehicle, the task fails and this fiber ends
                // before walking to the patient.
                if (!MedBagMedic.MedBag.GrabFromVehicle(Vehicle))
                {
                    SetStatus(EBackupTaskStatus.Failed);
                    Stop();
                    return;
                }
                if (CheckIfShouldAbort())
                {
                    Stop();
                    return;
                }
            }

            // Go close to patient
            BaseGoToEntityOnFoot(medBagPed, Patient, 60000, 3.5f, 1.5f);
            if (CheckIfShouldAbort())
            {
                Stop();
                return;
            }

            NativeFunctions.TaskTurnToFaceCoord(medBagPed, Patient.GetBonePosition(PedBoneId.Pelvis), 1500); // Turn towards patient

            // Wait a little for medic to perform cpr
            GameFiber.Wait(1000);
        }

        bool GrabMedBagTaskActive() => grabMedBagTask.IsAlive;

        bool CheckIfShouldAbort()
        {
            // A living patient counts as a reason to abort because these checks run before CPR,
            // when the patient is expected to be dead; on abort the patient is also unscheduled
            // from PerformCPR.
            if (!MainMedic.IsAvailable() || !MedBagMedic.IsAvailable() || !Vehicle.Exists() || !Patient.Exists() || Patient.IsAlive)
            {
                PerformCPR.UnschedulePatient(Patient);
                SetStatus(EBackupTaskStatus.Failed);
                return true;
            }
            return false;
        }

        bool CheckStatusAndTasks()
        {
            // Also fails once the CPR task is no longer active, so the bag is placed only while
            // CPR is still running.
            if (!MainMedic.IsAvailable() || !MedBagMedic.IsAvailable() || !Vehicle.Exists() || !Patient.Exists() || !cprTask.IsActive)
            {
                SetStatus(EBackupTaskStatus.Failed);
                return true;
            }
            return false;
        }

        bool CheckMedicPatientStatus(bool checkAlive = true)
        {
            if (!MainMedic.IsAvailable() || !MedBagMedic.IsAvailable() || !Vehicle.Exists() || !Patient.Exists() || checkAlive && !Patient.IsAlive)
            {
                SetStatus(EBackupTaskStatus.Failed);
                return true;
            }
            return false;
        }

        #endregion
    }
}
