/*
 * Lists five K9 behaviour states, numbered zero to four, with Follow as the default.
 */
using PolicingRedefined.Backup.Entities.BackupPeds.Police;

namespace PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds
{
    internal enum EK9Status
    {
        Follow,
        
        Intimidate,
        
        Combat,
        
        ApproachAnyAttacker,
        
        Pursuit,
    }
}
