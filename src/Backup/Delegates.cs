/*
 * Callbacks that receive the one backup unit or ped that changed.
 */
using PolicingRedefined.Backup.Entities;

namespace PolicingRedefined.Backup
{
    internal delegate void ActiveUnitsChangedDelegate(BackupUnit backupUnit);
    internal delegate void ActivePedsChangedDelegate(BackupPed backupPed);
}
