/*
 * Spawns a tow truck unit of a given type and puts a target vehicle on it. A static set shared by
 * every tow unit records the vehicles already assigned to a truck. The VehicleToTow setter adds to
 * this set, and assigning null removes the old vehicle from it. GetNearestVehicleToTowFromMenu
 * uses the set to refuse vehicles that are already taken. AttachVehicle releases the pending
 * assignment, then either fixes the vehicle onto the flatbed or moves it behind the truck and tows
 * it, and finally marks the unit as towing.
 */
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Backup.Entities.BackupPeds;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Settings;
using Rage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PolicingRedefined.Backup.Entities.BackupUnits
{
    internal sealed class TowUnit : BackupUnit
    {
        /// <summary>
        /// TowType picks both the unit name passed to the base constructor and the attach path used
        /// in AttachVehicle.
        /// </summary>
        internal readonly ETowTruckType TowType;
        private Vehicle _vehicleToTow;
        internal bool IsTowingVehicle { get; private set; }
        internal Vehicle AttachedVehicle { get; private set; }

        /// <summary>
        /// Stores all vehicles that have been assigned to a tow truck, which should not be assigned to another one.
        /// </summary>
        private static readonly HashSet<Vehicle> TowedVehicles = new HashSet<Vehicle>();

        /// <summary>
        /// The vehicle that this tow truck is attempting to tow.
        /// </summary>
        internal Vehicle VehicleToTow
        {
            get => _vehicleToTow;
            set
            {
                // Assigning null releases the current vehicle from the shared set; if nothing is
                // assigned, it does nothing.
                if (value == null)
                {
                    if (_vehicleToTow != null)
                    {
                        TowedVehicles.Remove(_vehicleToTow);
                        _vehicleToTow = null;
                    }
                    return;
                }
                // A non-null value is added without removing any earlier vehicle from the set;
                // only assigning null releases one.
                TowedVehicles.Add(value);
                _vehicleToTow = value;
            }
        }

        internal TowUnit(ETowTruckType towType) : this(Helper.MainPlayer.Position, towType) { }

        internal TowUnit(Vector3 position, ETowTruckType towType) : base(position, GetNameFromTowType(towType))
        {
            TowType = towType;
            SpawnUnit(position);
            FinalizeConstructor();
        }

        internal void AttachVehicle(Vehicle veh)
        {
            // IsTowingVehicle is set only at the end of a completed attach, so any call after that
            // returns here.
            if (IsTowingVehicle || !veh.Exists())
            {
                return;
            }
            // Releases this unit's pending assignment from the shared set before the attach
            // itself.
            VehicleToTow = null;

            if (TowType == ETowTruckType.Flatbed)
            {
                // The truck's configuration entry is found by hashing each configured model name
                // and comparing it with the spawned truck's model hash; that entry supplies the
                // flatbed attach offset.
                BackupVehicleDivisionVehicle towVehicleData = Division.Vehicles.FirstOrDefault(v => Game.GetHashKey(v.ModelName) == Vehicle.Model.Hash);
                TowTruckData towTruckData = towVehicleData.GetTowTruckData();

                NativeFunctions.AttachEntityToEntity(veh, Vehicle.Entity, Vehicle.Entity.GetBoneIndex("BODYSHELL"), towTruckData.Offset, Vehicle.Entity.Rotation.ToVector());

                AttachedVehicle = veh;
                Logger.LogDebug($"Attached vehicle '{veh.Model.Name}' to flatbed.");
            }
            else
            {
                // The position is behind the truck by 0.4 times the two model lengths plus 1.5.
                // For example, lengths 8 and 4.5 give 12.5 * 0.4 + 1.5 = 6.5 behind the truck's
                // centre.
                Vector3 towPos = BackupParkingSpot.GetPositionToParkBehindVehicle(Vehicle.Entity, veh, 1.5f);
                WorldHelper.EnsureClearanceAtPosition(
                    veh, 
                    towPos, 
                    out _);

                veh.SetPositionWithSnap(towPos);

                // Matching the truck's heading lines the vehicle up straight behind it before it
                // is hooked.
                veh.Heading = Vehicle.Entity.Heading;

                // Wait for the entity's position and heading to be updated before determining if it exists and if it is truly ready
                GameFiber.Wait(100);

                // If the vehicle stopped existing during the wait, this returns before
                // IsTowingVehicle is set, so a later call can try again.
                if (!veh.Exists())
                {
                    Logger.LogDebug($"Could not attach vehicle to '{TowType}' tow truck because it no longer exists.");
                    return;
                }

                Vehicle.Entity.TowVehicle(veh, true);

                AttachedVehicle = veh;
                Logger.LogDebug($"Attached vehicle '{veh.Model.Name}' to '{TowType}' tow truck.");
            }
            IsTowingVehicle = true;
        }

        internal override void Dismiss(bool setPedsAsNonPersistent = true)
        {
            // Clearing the assignment first frees the vehicle in the shared set, so another tow
            // unit can take it after this one is dismissed.
            VehicleToTow = null;
            base.Dismiss(setPedsAsNonPersistent);
        }

        private void SpawnUnit(Vector3 aroundPosition)
        {
            Division.SpawnUnitVariation(aroundPosition, out SpawnLocation, out Vehicle vehicle, out List<Ped> peds);
            Vehicle = BackupVehicle.TowTruck(vehicle);
            Peds = new List<BackupPed>(peds.Count);
            foreach (Ped ped in peds)
            {
                Peds.Add(new TowPed(ped, this, Division));
            }
        }

        private static string GetNameFromTowType(ETowTruckType towType)
        {
            // Any value other than Small or Large, including Flatbed, maps to the flatbed name.
            return towType switch
            {
                ETowTruckType.Small => "SmallTowTruck",
                ETowTruckType.Large => "LargeTowTruck",
                _ => "FlatbedTowTruck"
            };
        }
        
        /// <summary>
        /// Gets the nearest vehicle that a tow truck can pick up for use when initializing the unit from the player menu.
        /// </summary>
        internal static bool GetNearestVehicleToTowFromMenu(ETowTruckType towType, out Vehicle vehicle)
        {
            // Only an empty vehicle that the player is facing within 7 units is considered.
            if (EntityChoosingHelper.GetNearestEmptyVehiclePlayerIsFacing(out vehicle, maxDistance: 7f))
            {
                // A vehicle already assigned to any tow unit is refused, so two trucks are not
                // sent for it.
                if (TowedVehicles.Contains(vehicle))
                {
                    BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.BackupTowUnit}~s~", PRSettingsHolder.LSettings.BackupUnitTowAlreadyAssigned, timed: false);
                    return false;
                }
                // Bikes and bicycles are accepted only for the flatbed type.
                if ((vehicle.IsBike || vehicle.IsBicycle) && towType != ETowTruckType.Flatbed)
                {
                    BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.BackupTowUnit}~s~", PRSettingsHolder.LSettings.BackupUnitTowFlatbedRequired, timed: false);
                    return false;
                }
                // A true result does not add the vehicle to the shared set; that only happens when
                // VehicleToTow is assigned.
                return true;
            }
            BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.BackupTowUnit}~s~", PRSettingsHolder.LSettings.BackupUnitTowNoVehicleFound, timed: false);
            return false;
        }
    }

    internal static class TowTruckTypeExtensions
    {
        internal static string ToLocalizedString(this ETowTruckType towTruckType)
        {
            // Values outside the three known types get the "not applicable" text.
            return towTruckType switch
            {
                ETowTruckType.Small => PRSettingsHolder.LSettings.SmallTowTruck,
                ETowTruckType.Large => PRSettingsHolder.LSettings.LargeTowTruck,
                ETowTruckType.Flatbed => PRSettingsHolder.LSettings.FlatbedTowTruck,
                _ => PRSettingsHolder.LSettings.NotApplicable
            };
        }
    }
}
