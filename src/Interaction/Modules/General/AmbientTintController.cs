/*
 * Gives random ambient vehicles window tints while the player is on duty. Initialize resets the
 * tracking set and starts the Process fiber only when the configured cap is above zero, and Clear
 * empties the set and aborts the fiber. Each pass waits a random number of seconds, drops tracked
 * vehicles that no longer exist, then tints one eligible vehicle near the player with a weighted
 * random level. The set enforces the cap and keeps a vehicle from being picked twice.
 */
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Natives.Enums;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;
using PolicingRedefined.Engine.Utility.Resources;
using PolicingRedefined.Interaction.Assets.VehicleAttributes;
using System.Collections.Generic;
using System.Linq;
using PolicingRedefined.Settings;

namespace PolicingRedefined.Interaction.Modules.General;

internal static class AmbientTintController
{
    /// <summary>
    /// Squared limits let the band be checked against DistanceSquared without a square root; a
    /// vehicle 50 units away gives 2,500, inside 1,225 to 13,225.
    /// </summary>
    private const float MaxRandomVehDistSq = 13_225f; // 115^2
    private const float MinRandomVehDistSq = 1_225f; // 35^2

    /// <summary>
    /// Built once when the class is first used, so later changes to the chance settings do not
    /// reach it.
    /// </summary>
    private static readonly WeightedList<EVehicleTintLevel> WeightedTintLevels = new(new()
    {
        new(EVehicleTintLevel.Limo, PRSettingsHolder.ISettings.LimoTintChance),
        new(EVehicleTintLevel.LightSmoke, PRSettingsHolder.ISettings.LightSmokeTintChance),
        new(EVehicleTintLevel.DarkSmoke, PRSettingsHolder.ISettings.DarkSmokeTintChance),
        new(EVehicleTintLevel.PureBlack, PRSettingsHolder.ISettings.PureBlackTintChance)
    });

    private static HashSet<Vehicle> _ambientTintedVehicles;
    private static GameFiber _ambientTintFiber;

    internal static void Initialize()
    {
        _ambientTintFiber.AbortSafe();

        _ambientTintedVehicles = [];

        if (PRSettingsHolder.ISettings.MaxVehiclesWithTint > 0)
        {
            _ambientTintFiber = GameFiber.StartNew(Process);
        }

        Logger.LogDebug("Initialized: AmbientTintController.");
    }

    internal static void Clear()
    {
        // Null-conditional because Clear can run before Initialize has created the set.
        _ambientTintedVehicles?.Clear();
        _ambientTintFiber.AbortSafe();

        Logger.LogDebug("AmbientTintController: Cleared.");
    }

    private static void Process()
    {
        while (EntryPoint.IsOnDuty)
        {
            // The settings are in seconds and GameFiber.Wait takes milliseconds.
            GameFiber.Wait(Helper.Rndm.Next(PRSettingsHolder.ISettings.MinTimeBetweenNewVehicleTint, PRSettingsHolder.ISettings.MaxTimeBetweenNewVehicleTint) * 1000);

            if (_ambientTintedVehicles.Count > 0)
            {
                // Iterates a copy because removing from a HashSet while enumerating it throws.
                foreach (Vehicle tintedVeh in _ambientTintedVehicles.ToArray())
                {
                    if (!tintedVeh.Exists())
                    {
                        _ambientTintedVehicles.Remove(tintedVeh);
                    }
                }
            }

            // Stale entries are removed first so that deleted vehicles free room under the cap.
            if (GetRandomVehicle(out Vehicle vehicle) && _ambientTintedVehicles.Count < PRSettingsHolder.ISettings.MaxVehiclesWithTint)
            {
                NativeFunctions.SetVehicleModKit(vehicle, 0);
                NativeFunctions.SetVehicleTint(vehicle, WeightedTintLevels.Next());
                _ambientTintedVehicles.Add(vehicle);
            }
        }
    }

    private static bool IsVehicleAvailableForAmbientTint(Vehicle veh)
    {
        return !veh.IsPersistent
               && !veh.IsBike
               && !veh.Model.IsEmergencyVehicle
               && !veh.Model.IsBigVehicle
               && !veh.IsBoat
               && !veh.IsHelicopter
               && !veh.IsPlane
               && !_ambientTintedVehicles.Contains(veh)
               && (!VehicleRuntimeDataController.HasVehicleRuntimeData(veh)
                   || !VehicleRuntimeDataController.GetVehicleRuntimeData(veh).HasBeenObserved);
    }

    private static bool GetRandomVehicle(out Vehicle vehicle)
    {
        Vehicle[] allVehs = World.GetAllVehicles()
            .Where(v =>
            {
                // Deleted vehicles are filtered out before their position is read.
                if (!v.Exists())
                {
                    return false;
                }

                float dist = v.DistanceSquared(Helper.MainPlayer);

                return dist <= MaxRandomVehDistSq && dist >= MinRandomVehDistSq && IsVehicleAvailableForAmbientTint(v);
            })
            .ToArray();

        if (allVehs.Length != 0)
        {
            vehicle = allVehs.Random();

            return true;
        }

        vehicle = null;
        return false;
    }
}
