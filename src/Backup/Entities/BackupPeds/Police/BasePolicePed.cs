/*
 * Sets up a police backup officer: the constructor applies the chosen combat AI, finalizes the ped
 * under the PRCopRel group and adds a blip. Process does nothing, and IsPedCompanion tests whether
 * another ped's group counts as a companion of that group.
 */
namespace PolicingRedefined.Backup.Entities.BackupPeds.Police;

using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Engine.Natives;
using Rage;
using System.Drawing;

/// <summary>
/// Represents the base for all police backup officers.
/// </summary>
/// <seealso cref="PolicingRedefined.Backup.Entities.BackupPeds.BackupPed" />
internal class BasePolicePed : BackupPed
{
    internal static readonly Color BlipColor = Color.CadetBlue;
    internal const WeaponHash WeaponTazer = WeaponHash.StunGun;

    private readonly ECombatAIType _combatAIType;

    internal BasePolicePed(Ped ped, BackupUnit backupUnit, BackupVehicleDivision division, ECombatAIType combatAIType = ECombatAIType.Patrol, string name = "Police Officer")
        : base(ped, backupUnit, name, division)
    {
        _combatAIType = combatAIType;
        // FinalizeConstructor receives PRCopRel, so the group is not set here.
        SetAsCop(false);
        FinalizeConstructor(PRCopRel);
        SetBlip(BlipColor, 0.75f);
    }

    internal override void Process()
    {
    }

    private protected void SetAsCop(bool setRelationship = true)
    {
        // Combat AI is applied every call; the relationship group only when setRelationship is
        // true.
        BackupCombatAttributes.SetCombatAI(Entity, _combatAIType);
        if (setRelationship)
        {
            Entity.RelationshipGroup = PRCopRel;
        }
    }

    internal static bool IsPedCompanion(Ped ped)
    {
        // True only for a Companion relationship between PRCopRel and the ped's group.
        return NativeFunctions.GetRelationshipBetweenGroups(PRCopRel, ped.RelationshipGroup) == Relationship.Companion;
    }
}
