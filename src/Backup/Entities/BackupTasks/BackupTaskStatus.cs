/*
 * Backup task outcomes. None is the zero default, and three members name distinct interruption
 * causes.
 */
namespace PolicingRedefined.Backup.Entities.BackupTasks
{
    internal enum EBackupTaskStatus
    {
        None,

        Executing,

        Success,

        Failed,

        InterruptedByPursuit,

        InterruptedByFastDispatch,

        InterruptedByCombat,
    }
}
