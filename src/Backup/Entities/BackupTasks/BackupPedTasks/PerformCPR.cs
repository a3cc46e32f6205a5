/*
 * Runs a CPR task by a backup ped on a dead ped, and tracks who is being treated in two static
 * sets shared by all instances. Building a task puts the dead ped in the scheduled set; Start
 * moves it into the patient set unless AddToCache is false. A patient who is alive after CPR
 * leaves the patient set, while ones still dead stay in it, until the set is cleared once
 * PruneTime has passed. Callers use WasPatient, IsPatient and IsOrWasPatient to avoid treating the
 * same ped twice.
 */
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.Utility.Extensions;
using System.Collections.Generic;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks
{
    internal sealed class PerformCPR : BackupTask
    {
        /// <summary>
        /// 600000 ms, that is ten minutes, between clears of the patient set.
        /// </summary>
        private const int PruneTime = 600000;

        private static readonly Timer LastPrune = new Timer();

        private static readonly HashSet<Ped> Patients = new HashSet<Ped>();

        private static readonly HashSet<Ped> ScheduledPatients = new HashSet<Ped>();

        internal readonly Ped DeadPed;
        
        internal readonly bool StopPedOnSuccess;

        internal readonly bool AddToCache;

        /// <summary>
        /// Clears the patient set only when LastPrune reports PruneTime has passed; the scheduled
        /// set is left alone.
        /// </summary>
        private static void HandlePatientCollection()
        {
            if (!LastPrune.Ago(PruneTime)) {return;}
            Patients.Clear();
        }

        internal static bool WasPatient(Ped ped) => Patients.Contains(ped);

        internal static bool IsPatient(Ped ped) => ScheduledPatients.Contains(ped);

        internal static bool IsOrWasPatient(Ped ped) => IsPatient(ped) || WasPatient(ped);

        internal static void SchedulePatient(Ped ped) => ScheduledPatients.Add(ped);

        internal static void UnschedulePatient(Ped ped) => ScheduledPatients.Remove(ped);

        internal static void AddPatient(Ped ped) => Patients.Add(ped);

        internal static void RemovePatient(Ped ped) => Patients.Remove(ped);

        internal PerformCPR(Ped deadPed,bool stopPedOnSuccess = true,bool addToCache = true)
        {
            DeadPed = deadPed;
            StopPedOnSuccess = stopPedOnSuccess;
            AddToCache = addToCache;
            TaskType = EBackupTask.PerformCPR;
            TaskOwnership = EBackupTaskOwnership.Ped;
            // The ped counts as a scheduled patient from construction, before the task ever
            // starts.
            SchedulePatient(DeadPed);
            HandlePatientCollection();
        }

        internal override void Start()
        {
            base.Start();
            UnschedulePatient(DeadPed);
            // With AddToCache false, the ped is never recorded as a past patient.
            if (AddToCache) { AddPatient(DeadPed); }
        }

        private protected override void ProcessCore()
        {
            if (!DeadPed.Exists()) { SetStatus(EBackupTaskStatus.Failed); return; }
            CPRTask cpr = new CPRTask(Ped, DeadPed, StopPedOnSuccess);
            cpr.Start();
            cpr.WaitForCompletion();
            if (!Ped.IsAvailable() || !DeadPed.Exists()) { SetStatus(EBackupTaskStatus.Failed); return; }
            // A revived ped is removed so it can be treated again later; one still dead stays
            // recorded.
            if (DeadPed.IsAlive) { RemovePatient(DeadPed); }
            SetStatus(EBackupTaskStatus.Success);
        }
    }
}
