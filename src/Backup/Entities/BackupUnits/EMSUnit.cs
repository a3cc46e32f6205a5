/*
 * Runs an ambulance backup unit. Once scanning is on, it polls for the nearest dead ped its first
 * medic can give CPR to and treats that ped on a fiber. After a successful treatment it carries
 * the patient on a stretcher into the ambulance and leaves. Process starts TreatPatient only when
 * the poll interval has passed and no unit or ped task is running; TreatPatient then calls
 * StartPatientTransport, which ends with DismissAndCruise. Patients under treatment are tracked in
 * a set shared by every EMSUnit, and the unit listens to OnPedStopped so that care is cancelled
 * when its patient is stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PolicingRedefined.API;
using PolicingRedefined.Backup.Entities.BackupPeds;
using PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Settings;
using Rage;
using Timer = PolicingRedefined.Engine.Entities.Timer;

namespace PolicingRedefined.Backup.Entities.BackupUnits
{
    internal sealed class EMSUnit : BackupUnit
    {
        /// <summary>
        /// Squared search radius, 75 * 75 = 5625, passed to the patient search; it is internal so
        /// other code can use the same range.
        /// </summary>
        internal const float PatientDistSq = 5625f;
        /// <summary>
        /// 5.5 * 5.5 = 30.25: the front medic is only sent running to the patient when farther than
        /// 5.5 units away.
        /// </summary>
        private const float FrontMedicDistSq = 30.25f;
        private const int ScanInterval = 200;

        /// <summary>
        /// Static, so it is shared by every EMSUnit instance. A ped is added when a unit starts
        /// treating it and removed when treatment ends, fails or is aborted, or when the unit
        /// resets its patient.
        /// </summary>
        private static readonly HashSet<Ped> ActivePatients = new();

        /// <summary>
        /// The ped currently being treated or transported; null when the unit is idle.
        /// </summary>
        private Ped _patient;
        private bool _scan;
        private Timer _scanTimer;
        /// <summary>
        /// Fiber running TreatPatient, and through it the transport; Process looks for no new
        /// patient while it is alive.
        /// </summary>
        private GameFiber _treatFiber;
        /// <summary>
        /// Stretcher prop while the rear medic pulls it. It is set to null once
        /// PutPatientIntoAmbulance takes it, which also ends the pose loop in
        /// StartPatientTransport.
        /// </summary>
        private Prop _stretcher;

        internal static bool IsActivePatient(Ped ped) => ActivePatients.Contains(ped);

        internal EMSUnit(string ambulanceType) : this(Helper.MainPlayer.Position, ambulanceType)
        {
        }

        internal EMSUnit(Vector3 position, string ambulanceType) : base(position, ambulanceType)
        {
            SpawnUnit(position);
            FinalizeConstructor();
            // Subscribed here and removed again in Dismiss.
            EventsAPI.OnPedStopped += OnPedStopped;
        }

        // EntitySetup
        internal void ScanForPatients()
        {
            // Must be called before scanning has any effect: Process reads _scanTimer only when
            // _scan is true, and both are set together here.
            _scan = true;
            _scanTimer = new Timer();
        }

        private protected override EUnitProcess Process()
        {
            EUnitProcess baseProcess = base.Process();
            if (baseProcess != EUnitProcess.Continue) return baseProcess;
            if (!_scan || _treatFiber is { IsAlive: true }) return baseProcess;

            // Any one of these conditions holds the search back: the timer has not yet reached
            // ScanInterval; the unit or any of its peds is busy; or no patient was found within
            // PatientDistSq of the first ped. The search writes its result straight into _patient.
            if (!_scanTimer.Ago(ScanInterval) ||
                TaskManager.IsLastTaskActive ||
                Peds.Any(p => p.TaskManager.IsLastTaskActive) ||
                !EntityChoosingHelper.GetNearestDeadPedForAiCpr(Peds[0], out _patient, PatientDistSq))
            {
                return baseProcess;
            }

            // The patient is marked active before the fiber starts, so IsActivePatient reports it
            // from this tick on.
            ActivePatients.Add(_patient);
            _treatFiber = GameFiber.StartNew(TreatPatient, "EMSUnit.TreatPatient");

            return baseProcess;
        }

        private void TreatPatient()
        {
            try
            {
                // Runs the treatment as a unit task with the wait flag set; afterwards the patient
                // leaves ActivePatients whatever the outcome.
                TreatPatient treatPatient = new(_patient);
                TaskManager.StartTask(treatPatient, true);

                ActivePatients.Remove(_patient);

                if (TaskManager.HasLastTaskSucceeded)
                {
                    // On success the patient is released from PerformCPR before transport starts
                    // on this same fiber.
                    PerformCPR.RemovePatient(_patient);
                    StartPatientTransport(treatPatient.MedBagMedic, treatPatient.MainMedic, _patient);
                }
                else
                {
                    _patient = null;

                    // When the unit is being torn down nothing is reset. When either medic is no
                    // longer available, the whole unit is dismissed instead of returning to the
                    // scan.
                    if (AboutToBeInvalidated || !IsValid) return;

                    if (!treatPatient.MainMedic.IsAvailable() || !treatPatient.MedBagMedic.IsAvailable())
                    {
                        Dismiss();
                        return;
                    }

                    treatPatient.MainMedic.ResetToIdle();
                    treatPatient.MedBagMedic.ResetToIdle();
                }
            }
            catch (ThreadAbortException)
            {
                // The abort comes from ResetPatient, through OnPedStopped or Dismiss; the patient
                // is still removed from the shared set.
                ActivePatients.Remove(_patient);
            }
            catch (Exception e)
            {
                Logger.LogException(e, "EMSUnit.cs: TreatPatient");
                Engine.UI.BasicUI.DisplayErrorNotification();
                ActivePatients.Remove(_patient);
            }
        }

        /// <summary>
        /// Runs on the treatment fiber and blocks until loading ends; scanning is switched off
        /// first so Process picks no other patient. The front medic's run and the rear medic's pull
        /// start without waiting and are joined later by WaitForCompletion, so both happen at once.
        /// After each stage, a missing medic or patient makes it reset the medics involved, delete
        /// the stretcher and return.
        /// </summary>
        internal void StartPatientTransport(MedicPed frontMedic, MedicPed rearMedic, Ped patient)
        {
            _scan = false;

            Vehicle vehicle = Vehicle.Entity;
            Ped rearBackupPed = rearMedic.Entity;
            BackupTasks.BackupTask runToPatientTask = null;

            if (frontMedic.DistanceSquared(patient) > FrontMedicDistSq)
            {
                runToPatientTask = new GoToEntityOnFoot(patient, 3.5f, 1.5f);
                frontMedic.TaskManager.StartTask(runToPatientTask, false);
            }

            // Move to the rear position.
            float rearPedHeading = MathHelper.ConvertDirectionToHeading(vehicle.FrontPosition - vehicle.RearPosition);
            // The heading points from the vehicle's rear toward its front, so the rear medic
            // stands behind the ambulance facing it.
            rearMedic.TaskManager.StartTask(
                new GoToPositionOnFoot(vehicle.RearPosition, rearPedHeading, 1.5f), true);

            if (rearMedic.TaskManager.HasLastTaskFailed || !frontMedic.IsAvailable() || !patient.IsAvailable())
            {
                rearMedic.ResetToIdle();
                return;
            }
            
            // Spawn the stretcher, ensure the animation, pull the stretcher with patient on it, to the rear of the ambulance until the rear doors are open.
            _stretcher = Prop.Stretcher(rearBackupPed);
            GoToEntityOnFoot pullPatientTask = new(patient, 5.5f, 1, 60000, true);
            rearMedic.TaskManager.StartTask(pullPatientTask, false);

            // Helper fiber that re-applies the looping upper-body pose whenever it stops playing,
            // for as long as _stretcher is set; clearing or deleting the stretcher ends it.
            GameFiber.ExecuteNewWhile(() =>
            {
                if (!NativeFunctions.IsEntityPlayingAnim(rearBackupPed, "missfam5_yoga", "start_pose", 3))
                {
                    rearBackupPed.TaskPlayAnim(new AnimationDictionary("missfam5_yoga"), "start_pose",
                        4f, AnimationFlags.Loop | AnimationFlags.UpperBodyOnly | AnimationFlags.SecondaryTask);
                }
            }, () => _stretcher != null);

            pullPatientTask.WaitForCompletion();
            runToPatientTask?.WaitForCompletion();
            
            if (rearMedic.TaskManager.HasLastTaskFailed || !frontMedic.IsAvailable() || !patient.IsAvailable())
            {
                DeleteStretcher();
                rearMedic.ResetToIdle();
                return;
            }

            // Open the rear doors and wait until they reached their destination (with timeout), then start really loading him into the ambulance.
            rearMedic.PrepareForPatientTransport();
            GameFiber.Wait(3000);

            if (!rearMedic.IsAvailable() || !frontMedic.IsAvailable() || !patient.Exists())
            {
                DeleteStretcher();
                rearMedic.ResetToIdle();
                frontMedic.ResetToIdle();
                return;
            }

            frontMedic.PrepareForPatientTransport();
            PutPatientIntoAmbulance putPatientIntoAmbulance = new(patient, _stretcher);
            TaskManager.StartTask(putPatientIntoAmbulance, false);
            // Ownership of the stretcher passes to the task here, so DeleteStretcher no longer
            // removes it and the pose loop stops.
            _stretcher = null;

            putPatientIntoAmbulance.WaitForCompletion();

            DismissAndCruise(false);
        }

        internal override void PreCruiseAndDismiss()
        {
            base.PreCruiseAndDismiss();
            _scan = false;

            // Marks every MedicPed in the unit as dismissed; other ped types are left alone.
            for (int count = Peds.Count - 1; count >= 0; count--)
            {
                if (Peds[count] is MedicPed medicPed)
                {
                    medicPed.Status = EMedicPedStatus.Dismiss;
                }
            }
        }

        internal override void Dismiss(bool setPedsAsNonPersistent = true)
        {
            // Returns on an already invalid unit, so the event unsubscription and patient reset
            // run in one pass only.
            if (!IsValid) return;
            base.Dismiss(setPedsAsNonPersistent);
            _scan = false;
            EventsAPI.OnPedStopped -= OnPedStopped;
            ResetPatient();
        }

        private void OnPedStopped(Ped ped)
        {
            if (ped != _patient) return;

            // Read before ResetPatient, because ResetPatient aborts the fiber.
            bool isTreating = _treatFiber is { IsAlive: true };

            ResetPatient();

            // Medics are reset and their med bags deleted only when the fiber, which runs both
            // treatment and transport, was still alive.
            if (!isTreating) return;

            for (int count = Peds.Count - 1; count >= 0; count--)
            {
                if (Peds[count] is MedicPed medicPed)
                {
                    medicPed.ResetToIdle();
                    if (medicPed.DoesMedBagExist) medicPed.MedBag.Delete();
                }
            }
        }

        /// <summary>
        /// Clears all patient state: removes the patient from the shared set, aborts the treatment
        /// fiber, forgets the ped and deletes any stretcher.
        /// </summary>
        private void ResetPatient()
        {
            ActivePatients.Remove(_patient);
            _treatFiber.AbortSafe();
            _patient = null;
            DeleteStretcher();
        }

        /// <summary>
        /// Does nothing when no stretcher is held; otherwise deletes the prop if its object still
        /// exists and then clears the field.
        /// </summary>
        private void DeleteStretcher()
        {
            if (_stretcher == null) return;
            if (_stretcher.PropObject.Exists()) _stretcher.Delete();
            _stretcher = null;
        }

        /// <summary>
        /// Spawns one unit variation near the position, wraps the vehicle as an ambulance and each
        /// spawned ped as a MedicPed of this unit.
        /// </summary>
        private void SpawnUnit(Vector3 aroundPosition)
        {
            Division.SpawnUnitVariation(aroundPosition, out SpawnLocation, out Vehicle vehicle, out List<Ped> peds,
                true, false, 1);

            Vehicle = BackupVehicle.Ambulance(vehicle);
            Peds = new List<BackupPed>(peds.Count);

            foreach (Ped ped in peds)
            {
                Peds.Add(new MedicPed(ped, this, Division));
            }
        }
    }
}
