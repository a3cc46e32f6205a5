/*
 * Wraps a game ped as an invincible animal control backup unit in the security-guard relationship
 * group, marked by a small teal blip.
 */
using Rage;
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Engine.Utility.Extensions;
using System.Drawing;

namespace PolicingRedefined.Backup.Entities.BackupPeds;

#region Animal Control Ped

internal sealed class AnimalControlPed : BackupPed
{
    internal AnimalControlPed(Ped ped, BackupUnit backupUnit, BackupVehicleDivision division)
        : base(ped, backupUnit, "Animal Control Officer", division)
    {
        Entity.IsInvincible = true;

        FinalizeConstructor(RelationshipGroup.SecurityGuard);
        SetBlip(Color.Teal, 0.75f);
    }

    /// <summary>
    /// Empty override, so this ped adds no behaviour of its own when processed.
    /// </summary>
    internal override void Process()
    {
    }
}

#endregion
