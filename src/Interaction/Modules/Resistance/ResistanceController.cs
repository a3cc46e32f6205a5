/*
 * Decides whether and how a suspect resists, and whether a shot suspect surrenders. TryResisting
 * reads the suspect's ResistanceData and does nothing new while an action runs. It replays an
 * earlier uncooperative action first; otherwise it rolls the data's chance. It then creates the
 * action class mapped from ResistanceAction by reflection. TrySurrendering reacts to damage by
 * stopping the running action and resetting the data to None or Uncooperative. The controller also
 * holds the settings-weighted action list and the weapon name pools the attack action draws from.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using DamageTrackerLib.DamageInfo;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.API;
using PolicingRedefined.Backup;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Resources;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.Resistance.ResistanceActions;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using PolicingRedefined.Interaction.Modules.VehicleStop;
using PolicingRedefined.Settings;
using Rage;

namespace PolicingRedefined.Interaction.Modules.Resistance;

internal static class ResistanceController
{
    /// <summary>
    /// Action constructors are internal, so Activator must search non-public instance constructors.
    /// </summary>
    private const BindingFlags BindingFlags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
    internal const int DefaultMinUncooperativeAmount = 2;
    /// <summary>
    /// Filled in Initialize, with each action weighted by its configured chance.
    /// </summary>
    internal static readonly WeightedList<EResistanceAction> ResistanceActions = new();
    internal static readonly List<string> ValidFirearms =
    [
        "WEAPON_MICROSMG", "WEAPON_MINISMG", "WEAPON_SMG", "WEAPON_MACHINEPISTOL", "WEAPON_COMBATPISTOL",
        "WEAPON_DOUBLEACTION", "WEAPON_HEAVYPISTOL", "WEAPON_PISTOL", "WEAPON_PISTOL50", "WEAPON_REVOLVER",
        "WEAPON_SNSPISTOL", "WEAPON_STUNGUN"
    ];

    /// <summary>
    /// Includes unarmed; the attack action redraws when unarmed comes up inside a vehicle.
    /// </summary>
    internal static readonly List<string> ValidMelees =
        ["WEAPON_KNIFE", "WEAPON_BOTTLE", "WEAPON_SWITCHBLADE", "WEAPON_MACHETE", "WEAPON_DAGGER", "WEAPON_UNARMED"];

    /// <summary>
    /// Built on first read of AllValidWeapons and reused afterwards.
    /// </summary>
    private static List<string>? _allValidWeapons;

    internal static void Initialize()
    {
        ResistanceActions.Add(EResistanceAction.Flee, PRSettingsHolder.ISettings.PedResistanceFleeChance);
        ResistanceActions.Add(EResistanceAction.Attack, PRSettingsHolder.ISettings.PedResistanceAttackChance);
        ResistanceActions.Add(EResistanceAction.Uncooperative, PRSettingsHolder.ISettings.PedResistanceUncooperativeChance);
    }

    internal static bool HasTypeOfResistanceAction(this StoppedPed stoppedPed, EResistanceAction resistanceAction) =>
        stoppedPed.Ped.HasTypeOfResistanceAction(resistanceAction);

    /// <summary>
    /// Compares the planned action stored in runtime data, whether or not it is running.
    /// </summary>
    internal static bool HasTypeOfResistanceAction(this Ped suspect, EResistanceAction resistanceAction) =>
        PedRuntimeDataController.GetPedRuntimeData(suspect).ResistanceData.ResistanceAction == resistanceAction;

    internal static bool TryResisting(this StoppedPed stoppedPed, bool skipIgnorance = false) =>
        stoppedPed.Ped.TryResisting(Helper.MainPlayer, skipIgnorance);

    internal static bool TryResisting(this StoppedPed stoppedPed, Ped officer, bool skipIgnorance = false) =>
        stoppedPed.Ped.TryResisting(officer, skipIgnorance);

    internal static bool TryResisting(this Ped suspect, bool skipIgnorance = false) =>
        suspect.TryResisting(Helper.MainPlayer, skipIgnorance);

    internal static bool TryResisting(this Ped suspect, Ped officer, bool skipIgnorance = false)
    {
        if (!suspect.IsAvailable())
        {
            return false;
        }

        PedRuntimeData runtimeData = PedRuntimeDataController.GetPedRuntimeData(suspect);
        ResistanceData resistance = runtimeData.ResistanceData;

        // Never starts a second action. If the running one is in its ignore stall, the notice is
        // shown again and counted.
        if (resistance.IsExecuting)
        {
            if (resistance.IsIgnoringOfficer)
            {
                // Compares the count before incrementing. After the stall's increment the count is
                // 1, so repeats with old values 1 and 2 show plain text and the repeat with old
                // value 3 (3 > 2) adds the force text.
                resistance.ExecutingAction!.DisplayResistingNotification(resistance.AmountUncooperative++ > DefaultMinUncooperativeAmount);
            }

            return true;
        }

        Type? resistanceAction;

        // The last action was Uncooperative and is still registered. ExecuteWithoutFiber runs it
        // on this thread; if the planned action is no longer Uncooperative afterwards, that action
        // starts without the ignore stall.
        if (resistance.ExecutingAction is ResistanceActionUncooperative action)
        {
            action.ExecuteWithoutFiber();

            if (resistance.ResistanceAction == EResistanceAction.Uncooperative)
            {
                return true;
            }

            resistanceAction = GetResistanceActionFromEnum(resistance.ResistanceAction);
            skipIgnorance = true;
        }
        else
        {
            // With Chance 30 the suspect resists on roughly 30 of 100 attempts; a failed roll
            // means no resistance this time.
            if (!Helper.GetRandomChance(resistance.Chance))
            {
                Logger.LogDebug($"Ped will not be resisting because random chance was not met. (Chance: {resistance.Chance})");
                return false;
            }

            resistanceAction = GetResistanceActionFromEnum(resistance.ResistanceAction);
        }

        // None and unknown values map to no type, so nothing starts.
        if (resistanceAction == null)
        {
            return false;
        }

        // The new instance registers itself in ResistanceData from its constructor before Execute
        // starts its fiber.
        object[] parameters = [suspect, officer];
        ResistanceAction ra = (ResistanceAction)Activator.CreateInstance(resistanceAction,
                                                                         BindingFlags,
                                                                         null,
                                                                         parameters,
                                                                         CultureInfo.InvariantCulture)!;
        ra.Execute(skipIgnorance);
        return true;
    }

    /// <summary>
    /// Only small-ammo damage from the player or an LSPDFR cop counts. The victim must be available
    /// and on foot, and must not be the player, backup, a cop, in pursuit or arrested.
    /// </summary>
    internal static void TrySurrendering(Ped victimPed, Ped attackerPed, PedDamageInfo damageInfo)
    {
        if (damageInfo.WeaponInfo.Group != DamageGroup.SmAmmo || !victimPed.IsAvailable() || !attackerPed.IsAvailable() ||
            victimPed.IsPlayer || BackupController.IsPedBackupPed(victimPed) ||
            victimPed.IsPedALspdfrCop() || ((!attackerPed.IsPlayer && !attackerPed.IsPedALspdfrCop()) || victimPed.IsInAnyVehicle(false) ||
                                            Functions.IsPedInPursuit(victimPed) || PedStopController.IsPedArrested(victimPed)))
        {
            return;
        }

        PedRuntimeData runtimeData = PedRuntimeDataController.GetPedRuntimeData(victimPed);

        // KeepResistanceAction blocks surrender entirely; otherwise SurrenderChance is rolled.
        if (runtimeData.ResistanceData.KeepResistanceAction ||
            !Helper.GetRandomChance(runtimeData.ResistanceData.SurrenderChance))
        {
            return;
        }

        // Set before waiting so a running ignore stall gives up when its wait ends.
        runtimeData.ResistanceData.HasSurrendered = true;
        victimPed.Tasks.Clear();

        // No timeout: waits as long as the ped stays stunned or ragdolled.
        GameFiber.WaitWhile(() => victimPed.IsAvailable() && (victimPed.IsStunned || victimPed.IsRagdoll));

        if (!victimPed.IsAvailable())
        {
            return;
        }

        // Stops whatever action is running before the data is reset.
        runtimeData.ResistanceData.StopCurrentAction();

        // The uncooperative chance is used twice: as this roll and as the new resistance chance. A
        // failed roll leaves action None with chance 0.
        bool useUncooperative = Helper.GetRandomChance(PRSettingsHolder.ISettings.PedResistanceUncooperativeChance);
        runtimeData.SetResistanceAction(!useUncooperative ? EResistanceAction.None : EResistanceAction.Uncooperative, true);
        runtimeData.SetResistanceChance(!useUncooperative
                                            ? 0
                                            : PRSettingsHolder.ISettings
                                                              .PedResistanceUncooperativeChance);

        Logger.LogDebug(
            $"OnPedTookDamage: Ped '{victimPed.Model.Name}' surrenders to '{attackerPed.Model.Name}' (Player: {attackerPed.IsPlayer}).");

        EventsAPI.InvokePedSurrenderEvent(victimPed);

        // Cleared again because tasks may have been given while the ped recovered.
        victimPed.Tasks.Clear();

        if (!PedStopController.IsPedArrested(victimPed))
        {
            victimPed.Tasks.PutHandsUp(-1, attackerPed);
        }
    }

    /// <summary>
    /// A running action counts as resisting; the ignore stall counts only when includeIgnoring is
    /// true.
    /// </summary>
    internal static bool IsPedResisting(this Ped ped, bool includeIgnoring = true)
    {
        ResistanceData resistance = PedRuntimeDataController.GetPedRuntimeData(ped).ResistanceData;

        if (resistance.IsExecuting)
        {
            return true;
        }

        return includeIgnoring && resistance.IsIgnoringOfficer;
    }

    private static Type? GetResistanceActionFromEnum(EResistanceAction enumType) =>
        enumType switch
        {
            EResistanceAction.None => null,
            EResistanceAction.Flee => typeof(ResistanceActionFlee),
            EResistanceAction.Attack => typeof(ResistanceActionAttack),
            EResistanceAction.Uncooperative => typeof(ResistanceActionUncooperative),
            _ => null
        };

    /// <summary>
    /// Firearms first, then melees.
    /// </summary>
    internal static List<string> AllValidWeapons
    {
        get
        {
            if (_allValidWeapons != null)
            {
                return _allValidWeapons;
            }

            _allValidWeapons = new List<string>(ValidFirearms.Count + ValidMelees.Count);
            _allValidWeapons.AddRange(ValidFirearms);
            _allValidWeapons.AddRange(ValidMelees);
            return _allValidWeapons;
        }
    }
}
