using Rage;
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Engine.Utility.Extensions;
using System.Drawing;

namespace PolicingRedefined.Backup.Entities.BackupPeds;

#region Coroner Ped

internal sealed class CoronerPed : BackupPed
{
    internal CoronerPed(Ped ped, BackupUnit backupUnit, BackupVehicleDivision division)
        : base(ped, backupUnit, "Coroner Ped", division)
    {
        Entity.IsInvincible = true;

        FinalizeConstructor(RelationshipGroup.Medic);
        SetBlip(Color.DimGray, 0.75f);
    }

    /// <summary>
    /// Empty override, so this ped adds no behaviour of its own when processed.
    /// </summary>
    internal override void Process()
    {
    }
}

#endregion
