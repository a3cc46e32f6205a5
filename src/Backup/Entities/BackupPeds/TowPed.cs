/*
 * Creates a tow truck operator in the SecurityGuard relationship group with no blip; Process does
 * nothing each tick.
 */
namespace PolicingRedefined.Backup.Entities.BackupPeds;

using PolicingRedefined.Backup.Customization.Models;
using Rage;

/// <summary>
/// Represents a tow driver civilian.
/// </summary>
internal sealed class TowPed : BackupPed
{
    internal TowPed(Ped ped, BackupUnit backupUnit, BackupVehicleDivision division)
        : base(ped, backupUnit, "Tow Truck Operator", division)
    {
        FinalizeConstructor(RelationshipGroup.SecurityGuard);
    }

    internal override void Process()
    {
    }
}
