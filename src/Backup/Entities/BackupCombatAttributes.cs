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
        SetCombatAI(backupPed.Entity, type);
    }


    /// <summary>
    /// Sets the combat attributes of the ped in relation to a specific type.
    /// </summary>
    /// <param name="ped">The ped instance to set these properties for.</param>
    /// <param name="type">The combat ai type to set the ai properties as.</param>
    internal static void SetCombatAI(this Ped ped, ECombatAIType type)
    {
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
        NativeFunctions.SetCombatMovement(ped, 1);
        NativeFunctions.SetCombatAbility(ped, 1); // Average ability.
        NativeFunctions.SetCombatRange(ped, 1); // Medium range.
        NativeFunctions.SetTargetLossResponse(ped, 2);
        NativeFunctions.SetCombatAttributes(ped, 0, true);
        NativeFunctions.SetCombatAttributes(ped, 3, true);
        NativeFunctions.SetCombatAttributes(ped, 4, true);
        NativeFunctions.SetCombatAttributes(ped, 5, true);
        NativeFunctions.SetCombatAttributes(ped, 9, true);
        NativeFunctions.SetCombatAttributes(ped, 13, true);
        NativeFunctions.SetCombatAttributes(ped, 21, true);
        NativeFunctions.SetCombatAttributes(ped, 22, true);
        NativeFunctions.SetCombatAttributes(ped, 23, true);
        NativeFunctions.SetCombatAttributes(ped, 24, true);
        NativeFunctions.SetCombatAttributes(ped, 25, true);
        NativeFunctions.SetCombatAttributes(ped, 26, true);
        NativeFunctions.SetCombatAttributes(ped, 34, true);
        NativeFunctions.SetCombatAttributes(ped, 42, false);
        NativeFunctions.SetCombatAttributes(ped, 43, true);
        NativeFunctions.SetCombatAttributes(ped, 44, false);
        NativeFunctions.SetCombatAttributes(ped, 47, true);
        NativeFunctions.SetCombatAttributes(ped, 54, false);
        NativeFunctions.SetCombatFloat(ped, 4, 4f);
        NativeFunctions.SetCombatFloat(ped, 3, 2f);
        NativeFunctions.SetCombatFloat(ped, 6, 0.45f);
        NativeFunctions.SetCombatFloat(ped, 5, 0.5f);
        NativeFunctions.SetCombatFloat(ped, 8, 0.1f);
        NativeFunctions.SetCombatFloat(ped, 7, 0.6f);
    }


    /// <summary>
    /// Sets the ai of the ped to that of an aggressive officer. The ped will always attempt to advance to engage
    /// the player in combat, regardless of what actions or weapons they are using.
    /// </summary>
    private static void SetSwatAI(Ped ped)
    {
        NativeFunctions.SetCombatMovement(ped, 2);
        NativeFunctions.SetCombatAbility(ped, 2); // High combat abilities. 
        NativeFunctions.SetCombatRange(ped, 0); // Close range.
        NativeFunctions.SetTargetLossResponse(ped, 2);
        NativeFunctions.SetCombatAttributes(ped, 0, true);
        NativeFunctions.SetCombatAttributes(ped, 3, true);
        NativeFunctions.SetCombatAttributes(ped, 4, true);
        NativeFunctions.SetCombatAttributes(ped, 5, true);
        NativeFunctions.SetCombatAttributes(ped, 9, true);
        NativeFunctions.SetCombatAttributes(ped, 13, true);
        NativeFunctions.SetCombatAttributes(ped, 21, true);
        NativeFunctions.SetCombatAttributes(ped, 22, true);
        NativeFunctions.SetCombatAttributes(ped, 23, true);
        NativeFunctions.SetCombatAttributes(ped, 24, true);
        NativeFunctions.SetCombatAttributes(ped, 25, true);
        NativeFunctions.SetCombatAttributes(ped, 26, true);
        NativeFunctions.SetCombatAttributes(ped, 34, true);
        NativeFunctions.SetCombatAttributes(ped, 42, true);
        NativeFunctions.SetCombatAttributes(ped, 43, true);
        NativeFunctions.SetCombatAttributes(ped, 44, false);
        NativeFunctions.SetCombatAttributes(ped, 47, true);
        NativeFunctions.SetCombatAttributes(ped, 50, true);
        NativeFunctions.SetCombatAttributes(ped, 54, false);
        NativeFunctions.SetCombatAttributes(ped, 37, true);
        NativeFunctions.SetCombatAttributes(ped, 45, true);
        NativeFunctions.SetCombatAttributes(ped, 71, true); 
        NativeFunctions.SetCombatFloat(ped, 4, 3f);
        NativeFunctions.SetCombatFloat(ped, 3, 1.5f);
        NativeFunctions.SetCombatFloat(ped, 6, 0.7f);
        NativeFunctions.SetCombatFloat(ped, 5, 0.8f);
        NativeFunctions.SetCombatFloat(ped, 8, 0.3f);
        NativeFunctions.SetCombatFloat(ped, 7, 1f);
    }
}
