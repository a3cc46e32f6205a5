namespace PolicingRedefined.Backup.Entities.BackupPeds
{
    internal enum EFirePedStatus
    {
        Idle,
        
        Extinguishing,
        
        Treating,
        
        InterruptedByTask,
        
        Dismiss
    }

    internal enum EMedicPedStatus
    {
        Idle,
        
        Treating,
        
        Transporting,
        
        InterruptedByTask,
        
        Dismiss
    }
}
