/*
 * Extends the two-ped carry task so that a patient ped lies attached to the carried stretcher
 * prop. On start the patient is revived if dead, disarmed, released from any stop or arrest, posed
 * in a lying clip and attached. Each process tick revives the patient again and restarts the clip
 * if it has dropped. A static map from patient to task records who is on a stretcher, and Stop
 * reverses the setup.
 */
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Settings;
using Rage;
using System.Collections.Generic;
using System.Linq;

namespace PolicingRedefined.Engine.Tasks
{
    internal sealed class StretcherTask : CarryTask
    {
        private const string PatientDict = "dead";
        private const string PatientAnim = "dead_b";
        private const string PatientArrestedAnim = "dead_f";
        private const AnimationFlags PatientAnimFlags = AnimationFlags.Loop | (AnimationFlags)512;

        /// <summary>
        /// Keyed by patient, so a ped can be in only one entry; a newer task for the same patient
        /// replaces the older one.
        /// </summary>
        private static readonly Dictionary<Ped, StretcherTask> AllInstances = new Dictionary<Ped, StretcherTask>();

        internal readonly Ped Patient;

        private string _patientAnim;

        private string _patientModel;

        internal StretcherTask(Ped rear, Ped front, Ped patient, Prop stretcher) :
            base(rear, front, stretcher, PRSettingsHolder.PSettings.StretcherFrontOffset, PRSettingsHolder.PSettings.StretcherFrontRotation)
        {
            Patient = patient;
        }

        internal override void Start()
        {
            // The patient check is added to the base start check, so the task never starts without
            // a patient.
            if (FailStart() || !Patient.Exists()) return;
            base.Start();
        }

        private protected override void SubStart()
        {
            base.SubStart();

            Patient.SetPersistent(true, true);
            if (Patient.IsDead) Patient.Resurrect();
            
            Patient.Inventory.GiveNewWeapon("weapon_unarmed", 0, true);
            NativeFunctions.SetCanSwitchWeapon(Patient, false);
            
            // Read before the release below, so the clip choice uses the state the patient had
            // before being released: arrested patients get dead_f, all others dead_b.
            bool isArrested = PedStopController.IsPedArrested(Patient);
            if ((isArrested || PedStopController.IsPedStopped(Patient)))
            {
                PedStopController.ReleaseStoppedPed(Patient, false);
            }
            
            Patient.Tasks.Clear();
            _patientAnim = isArrested ? PatientArrestedAnim : PatientAnim;
            Patient.TaskPlayAnim(new AnimationDictionary(PatientDict), _patientAnim, 4f, PatientAnimFlags);
            
            // Attaches to the stretcher with offsets from settings. Ragdoll is then turned off so
            // the attached patient stays in the pose.
            NativeFunctions.AttachEntityToEntity(Patient, CarryObject, 0, PRSettingsHolder.PSettings.StretcherPatientOffset,
                PRSettingsHolder.PSettings.StretcherPatientRotation, false, false, false);
            Patient.CanRagdoll = false;

            AllInstances[Patient] = this;
        }

        internal override void Stop()
        {
            // Guards against stopping twice, for example when ClearAll reaches a task that has
            // already stopped.
            if (!IsActive) return;
            
            if (Patient.Exists())
            {
                NativeFunctions.DetachEntity(Patient, true, true);
                Patient.CanRagdoll = true;
                // Weapon switching and tasks are restored only for a living patient, but the
                // detach and ragdoll reset run either way.
                if (Patient.IsAlive)
                {
                    NativeFunctions.SetCanSwitchWeapon(Patient, true);
                    Patient.ClearAllTasks();
                }
            }

            // Runs even when the patient no longer exists, so a deleted ped does not stay
            // registered.
            AllInstances.Remove(Patient);
            base.Stop();
        }
        
        private protected override bool FailProcess()
        {
            return base.FailProcess() || !Patient.Exists();
        }

        private protected override void SubProcess()
        {
            base.SubProcess();
            
            // Keeps the patient alive on every tick while carried.
            if (Patient.IsDead)
            {
                Patient.Resurrect();
            }

            // Restarts the clip if it has dropped, except while the patient is ragdolling.
            if (!NativeFunctions.IsEntityPlayingAnim(Patient, PatientDict, _patientAnim) && !Patient.IsRagdoll)
            {
                Patient.TaskPlayAnim(new AnimationDictionary(PatientDict), _patientAnim, 4f, PatientAnimFlags);
            }
        }

        internal static bool IsPedInStretcherTask(Ped ped)
        {
            return AllInstances.ContainsKey(ped);
        }

        internal static void ClearAll()
        {
            Logger.LogDebug($"StretcherTask: Clear all.");
            // Iterates over a copy because Stop removes entries from the dictionary, and changing
            // a Dictionary while enumerating it throws. The final Clear removes any entries that
            // an inactive task's Stop left behind.
            foreach (var instance in AllInstances.Values.ToList())
            {
                instance.Stop();
            }

            AllInstances.Clear();
        }

        private protected override string GetInstanceInfo()
        {
            // Caches the model name on first use; later calls reuse it without reading the
            // patient's model again.
            if (_patientModel == null) _patientModel = Patient.Model.Name;
            return base.GetInstanceInfo() + $", Patient={_patientModel}";
        }
    }
}
