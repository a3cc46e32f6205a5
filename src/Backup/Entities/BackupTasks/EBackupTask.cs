/*
 * Declares the callback signature for unit-level task changes, the set of backup tasks, and who
 * owns a task. A handler receives the unit, the task and its status.
 */
using PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;

namespace PolicingRedefined.Backup.Entities.BackupTasks
{
    internal delegate void BackupUnitTaskUpdateDelegate(BackupUnit backupUnit, EBackupTask task, EBackupTaskStatus taskStatus);

    /// <summary>
    /// None is 0, so an EBackupTask field that was never assigned reads as None.
    /// </summary>
    internal enum EBackupTask
    {
        None,

        GoToPositionOnFoot,

        GoToEntityOnFoot,

        GoToPositionOnFootWhileAiming,
        
        GoToEntityOnFootWhileAiming,

        AchieveTrafficStopBackupPosition,

        PutSuspectIntoVehicle,

        ReturnToVehicle,

        LeaveVehicle,

        RespondToPosition,

        RespondToTrafficStop,

        CruiseWithVehicle,

        TowVehicle,

        ArrestSuspect,

        SearchSuspect,

        SearchVehicle,

        PerformCPR,

        PutPatientIntoAmbulance,

        EvaluateSubject,

        K9ExitVehicle,

        K9EnterVehicle,

        K9InspectPed,

        K9InspectVehicle,

        PetK9,

        FollowEntity,

        PutBodyBagIntoVehicle,

        ExamineDeadPed,

        CatchAnimal,

        ParkAtPosition,

        AchieveFelonyStopBackupPosition,

        ClearVehicle,

        Spikestrip,

        TreatPatient,

        StayInPlace,
    }
    
    /// <summary>
    /// Unknown is 0, so ownership reads as Unknown until it is set to Ped or Unit.
    /// </summary>
    internal enum EBackupTaskOwnership
    {
        Unknown,
        
        Ped,
        
        Unit
    }
}
