/*
 * Null-tolerant check that returns false when the wrapper is null or its game vehicle no longer
 * exists.
 */
using Rage;

namespace PolicingRedefined.Backup.Entities
{
    internal static class BackupVehicleExtensions
    {
        internal static bool Exists(this BackupVehicle backupVehicle)
        {
            return backupVehicle != null && backupVehicle.Entity.Exists();
        }
    }
}
