/*
 * Declares the status sets for fire and medic backup peds, which share most members and differ in
 * Extinguishing versus Transporting.
 */
namespace PolicingRedefined.Backup.Entities.BackupPeds
{
    internal enum EFirePedStatus
    {
        Idle,
        
        Extinguishing,
        
        Treating,
        
        InterruptedByTask,
        
        Dismiss,
        
        Stationed,
        
        InPursuit
    }

    internal enum EMedicPedStatus
    {
        Idle,
        
        /// <summary>
        /// Treating is 1 here but 2 in the fire enum, so integer values don't carry across.
        /// </summary>
        Treating,
        
        Transporting,
        
        InterruptedByTask,
        
        Dismiss,
        
        Stationed,
        
        InPursuit
    }
}
