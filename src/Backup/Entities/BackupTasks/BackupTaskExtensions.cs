/*
 * Maps each backup task value to the text shown for it, reading the label from LSettings, which
 * the static import of PRSettingsHolder brings into scope without a class prefix. The lookup is a
 * single switch expression evaluated on every call, so the returned text follows whatever
 * LSettings holds at that moment.
 */
using static PolicingRedefined.Settings.PRSettingsHolder;

namespace PolicingRedefined.Backup.Entities.BackupTasks;

internal static class BackupTaskExtensions
{
    /// <summary>
    /// Placeholder returned for any value without an arm below, such as an integer cast to
    /// EBackupTask outside its named members. The discard arm makes such values yield this text
    /// instead of a switch exception.
    /// </summary>
    private const string UnknownTask = "???";

    /// <summary>
    /// Called as an extension, as in task.ToLocalizedString(). None maps to the not-applicable
    /// label rather than to a task name.
    /// </summary>
    internal static string ToLocalizedString(this EBackupTask backupUnitTask)
    {
        // Some tasks share a label: ReturnToVehicle shows the enter-vehicle text,
        // RespondToPosition and RespondToTrafficStop both show the en-route text, and
        // AchieveTrafficStopBackupPosition shows the go-to-entity-on-foot text, so the label alone
        // cannot tell these apart.
        return backupUnitTask switch
        {
            EBackupTask.None => LSettings.NotApplicable
            , EBackupTask.GoToPositionOnFoot => LSettings.BTaskGoToPosition
            , EBackupTask.GoToEntityOnFoot => LSettings.BTaskGoToEntityOnFoot
            , EBackupTask.GoToPositionOnFootWhileAiming => LSettings.BTaskGoToPositionOnFootWhileAiming
            , EBackupTask.GoToEntityOnFootWhileAiming => LSettings.BTaskGoToEntityOnFootWhileAiming
            , EBackupTask.PutSuspectIntoVehicle => LSettings.BTaskPutSuspectIntoVehicle
            , EBackupTask.ReturnToVehicle => LSettings.BTaskEnterVehicle
            , EBackupTask.LeaveVehicle => LSettings.BTaskLeaveVehicle
            , EBackupTask.RespondToPosition => LSettings.BTaskEnRoute
            , EBackupTask.CruiseWithVehicle => LSettings.BTaskCruising
            , EBackupTask.TowVehicle => LSettings.BTaskTowingVehicle
            , EBackupTask.ArrestSuspect => LSettings.BTaskArrestSuspect
            , EBackupTask.SearchSuspect => LSettings.BTaskSearchSuspect
            , EBackupTask.SearchVehicle => LSettings.BTaskSearchVehicle
            , EBackupTask.PerformCPR => LSettings.BTaskPerformCPR
            , EBackupTask.PutPatientIntoAmbulance => LSettings.BTaskPutPatientIntoAmbulance
            , EBackupTask.K9ExitVehicle => LSettings.BTaskK9ExitVehicle
            , EBackupTask.K9EnterVehicle => LSettings.BTaskK9EnterVehicle
            , EBackupTask.K9InspectPed => LSettings.BTaskK9InspectPed
            , EBackupTask.K9InspectVehicle => LSettings.BTaskK9InspectVehicle
            , EBackupTask.PetK9 => LSettings.BTaskPetK9
            , EBackupTask.FollowEntity => LSettings.BTaskFollowEntity
            , EBackupTask.PutBodyBagIntoVehicle => LSettings.BTaskPutBodyBagIntoVehicle
            , EBackupTask.ExamineDeadPed => LSettings.BTaskExamineDeadPed
            , EBackupTask.CatchAnimal => LSettings.BTaskCatchAnimal
            , EBackupTask.ParkAtPosition => LSettings.BTaskParkAtPosition
            , EBackupTask.AchieveTrafficStopBackupPosition => LSettings.BTaskGoToEntityOnFoot
            , EBackupTask.AchieveFelonyStopBackupPosition => LSettings.BTaskAchieveFelonyStopBackupPosition
            , EBackupTask.ClearVehicle => LSettings.BTaskClearVehicle
            , EBackupTask.Spikestrip => LSettings.BTaskSpikestrip
            , EBackupTask.TreatPatient => LSettings.BTaskTreatPatient
            , EBackupTask.RespondToTrafficStop => LSettings.BTaskEnRoute
            , EBackupTask.StayInPlace => LSettings.BTaskStayInPlace
            , EBackupTask.EvaluateSubject => LSettings.BTaskEvaluateSubject
            , _ => UnknownTask
        };
    }
}
