using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Backup.Entities;


/// <summary>
/// Contains useful extension methods to call <see cref="BackupPed"/> certain combat methods.
/// </summary>
internal static class BackupCombatAttributes
{
    /// <summary>
    /// Sets the combat attributes of the ped in relation to a specific type.
    /// </summary>
    /// <param name="backupPed">The ped instance to set these properties for.</param>
    /// <param name="type">The combat ai type to set the ai properties as.</param>
    internal static void SetCombatAI(this BackupPed backupPed, ECombatAIType type)
    {
        // This delegates to the Ped overload through the backup's underlying entity, so both
        // overloads always apply the same profile.
        SetCombatAI(backupPed.Entity, type);
    }


    /// <summary>
    /// Sets the combat attributes of the ped in relation to a specific type.
    /// </summary>
    /// <param name="ped">The ped instance to set these properties for.</param>
    /// <param name="type">The combat ai type to set the ai properties as.</param>
    internal static void SetCombatAI(this Ped ped, ECombatAIType type)
    {
        // There is no default branch, so any type other than Patrol or Swat leaves the ped's
        // combat settings exactly as they were.
        switch (type)
        {
            case ECombatAIType.Patrol:
                SetPatrolAI(ped);
                break;
            case ECombatAIType.Swat:
                SetSwatAI(ped);
                break;
        }
    }


    /// <summary>
    /// Sets the ai of the ped to that of a standard patrol officer. The ped will choose dynamically the best action
    /// based on distance, cover, and combat situation.
    /// </summary>
    private static void SetPatrolAI(Ped ped)
    {
        // Each enum is cast to int and passed straight to the native, so these enums' numeric
        // values must stay in step with the ids the natives expect.
        NativeFunctions.SetCombatMovement(ped, (int)ECombatMovement.Defensive);
        NativeFunctions.SetCombatAbility(ped, (int)ECombatAbility.Average); // Average ability.
        NativeFunctions.SetCombatRange(ped, (int)ECombatRange.Medium); // Medium range.
        NativeFunctions.SetTargetLossResponse(ped, (int)ETargetLossResponse.SearchForTarget);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.UseCover, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.CanLeaveVehicle, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.CanUseDynamicStrafeDecisions, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.AlwaysFight, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.WillScanForDeadPeds, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.Aggressive, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.CanChaseTargetOnFoot, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.WillDragInjuredPedsToSafety, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.RequireLOSBeforeShooting, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.UseProximityFiringRate, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.DisableSecondaryTarget, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.DisableEntryReactions, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.UsePeekingVariations, true);
        // Flanking is off for patrol officers but on for Swat. This is one of the few boolean
        // differences between the two profiles.
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.CanFlank, false);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.SwitchToAdvanceIfCantFindCover, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.SwitchToDefensiveIfInCover, false);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.EnableTacticalPointsWhenDefensive, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.AlwaysEquipBestWeapon, false);
        // Patrol officers peek and fire from cover less often than Swat, waiting 4s between peeks
        // and 2s between bursts against 3s and 1.5s.
        NativeFunctions.SetCombatFloat(ped, (int)ECombatAttributeFloats.TimeBetweenPeeks, 4f);
        NativeFunctions.SetCombatFloat(ped, (int)ECombatAttributeFloats.TimeBetweenBurstsInCover, 2f);
        // Compared with Swat, patrol officers are less accurate (0.45 against 0.7) and less
        // proficient (0.6 against 1).
        NativeFunctions.SetCombatFloat(ped, (int)ECombatAttributeFloats.WeaponAccuracy, 0.45f);
        NativeFunctions.SetCombatFloat(ped, (int)ECombatAttributeFloats.StrafeWhenMovingChance, 0.5f);
        NativeFunctions.SetCombatFloat(ped, (int)ECombatAttributeFloats.WalkWhenStrafingChance, 0.1f);
        NativeFunctions.SetCombatFloat(ped, (int)ECombatAttributeFloats.FightProficiency, 0.6f);
    }


    /// <summary>
    /// Sets the ai of the ped to that of an aggressive officer. The ped will always attempt to advance to engage
    /// the player in combat, regardless of what actions or weapons they are using.
    /// </summary>
    private static void SetSwatAI(Ped ped)
    {
        // Swat differs from Patrol in movement, ability, range, flanking, charging, the
        // defensive-area attributes and every float value. All other booleans match, so change
        // both profiles together if the shared behaviour should stay the same.
        NativeFunctions.SetCombatMovement(ped, (int)ECombatMovement.WillAdvance);
        NativeFunctions.SetCombatAbility(ped, (int)ECombatAbility.Professional); // High combat abilities. 
        NativeFunctions.SetCombatRange(ped, (int)ECombatRange.Near); // Close range.
        NativeFunctions.SetTargetLossResponse(ped, (int)ETargetLossResponse.SearchForTarget);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.UseCover, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.CanLeaveVehicle, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.CanUseDynamicStrafeDecisions, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.AlwaysFight, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.WillScanForDeadPeds, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.Aggressive, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.CanChaseTargetOnFoot, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.WillDragInjuredPedsToSafety, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.RequireLOSBeforeShooting, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.UseProximityFiringRate, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.DisableSecondaryTarget, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.DisableEntryReactions, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.UsePeekingVariations, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.CanFlank, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.SwitchToAdvanceIfCantFindCover, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.SwitchToDefensiveIfInCover, false);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.EnableTacticalPointsWhenDefensive, true);
        // CanCharge and the three defensive-area attributes below are set only by the Swat
        // profile. Patrol never resets them, so a ped switched from Swat to Patrol keeps all four
        // set to true.
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.CanCharge, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.AlwaysEquipBestWeapon, false);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.OpenCombatWhenDefensiveAreaReached, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.ClearPrimaryDefensiveAreaWhenReached, true);
        NativeFunctions.SetCombatAttributes(ped, (int)ECombatAttribute.PermitChargeBeyondDefensiveArea, true); 
        NativeFunctions.SetCombatFloat(ped, (int)ECombatAttributeFloats.TimeBetweenPeeks, 3f);
        NativeFunctions.SetCombatFloat(ped, (int)ECombatAttributeFloats.TimeBetweenBurstsInCover, 1.5f);
        NativeFunctions.SetCombatFloat(ped, (int)ECombatAttributeFloats.WeaponAccuracy, 0.7f);
        // Swat strafes while moving more often than Patrol (0.8 against 0.5) and also walks while
        // strafing more often (0.3 against 0.1).
        NativeFunctions.SetCombatFloat(ped, (int)ECombatAttributeFloats.StrafeWhenMovingChance, 0.8f);
        NativeFunctions.SetCombatFloat(ped, (int)ECombatAttributeFloats.WalkWhenStrafingChance, 0.3f);
        NativeFunctions.SetCombatFloat(ped, (int)ECombatAttributeFloats.FightProficiency, 1f);
    }
}
