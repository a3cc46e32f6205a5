/*
 * Has a backup ped search a suspect through EntitySearchManager, and reports Failed if the suspect
 * is missing at the start, or if the ped or the suspect is gone afterwards.
 */
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Managers;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks
{
    internal sealed class SearchSuspect : BackupTask
    {
        internal readonly Ped Suspect;

        internal SearchSuspect(Ped suspect)
        {
            Suspect = suspect;
            TaskType = EBackupTask.SearchSuspect;
            TaskOwnership = EBackupTaskOwnership.Ped;
        }

        private protected override void ProcessCore()
        {
            if (!Suspect.Exists()) {SetStatus(EBackupTaskStatus.Failed);return;}
            // The search runs to its end inside this call before both peds are checked again.
            EntitySearchManager.PerformPedSearch(Ped, Suspect);
            if (!Ped.IsAvailable() || !Suspect.Exists()) { SetStatus(EBackupTaskStatus.Failed); return; }
            SetStatus(EBackupTaskStatus.Success);
        }
    }
}
