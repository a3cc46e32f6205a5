/*
 * Three tow truck kinds, with Small as zero and therefore the default.
 */
namespace PolicingRedefined.Backup.Entities.BackupUnits
{
    internal enum ETowTruckType
    {
        Small,

        Large,

        Flatbed
    }
}
