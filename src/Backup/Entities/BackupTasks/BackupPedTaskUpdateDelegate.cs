/*
 * Signature for callbacks reporting a backup ped's task and its status.
 */
namespace PolicingRedefined.Backup.Entities.BackupTasks
{
    internal delegate void BackupPedTaskUpdateDelegate(BackupPed backupPed, EBackupTask task, EBackupTaskStatus taskStatus);
}
