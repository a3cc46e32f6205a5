/*
 * Enumerates eighteen police backup ped states, numbered from zero in declaration order, so Idle
 * is the default of any unset value.
 */
using PolicingRedefined.Backup.Entities.BackupPeds;

namespace PolicingRedefined.Backup.Entities.BackupPeds.Police
{
    internal enum EPolicePedStatus
    {
        Idle,

        Pursuit,

        Guarding,
        
        GuardingDead,
        
        GuardingTrafficStop,

        Aiming,

        EnteringCombat,

        Combat,

        ApproachingAttacker,

        ApproachingDeadAttacker,

        InterruptedByTask,

        FelonyStop,
        
        Dismiss,

        Dead,

        Intervening,

        Searching,

        Backup,

        /// <summary>
        /// Inserting a member above shifts every later integer value.
        /// </summary>
        PullOver,
    }
}
