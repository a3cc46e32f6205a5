/*
 * Decides, one vehicle at a time, whether a vehicle near a traffic-control point should be held,
 * and keeps the held ones so they can be let go later. Control sorts each vehicle into ignored or
 * stopped and records it in _knownVehicles, so later calls skip it. A vehicle that is still out of
 * range is not recorded and is checked again on the next call. Stopped vehicles are wrapped in
 * VehicleWrapper and halted through it. Release lets all of them go and turns the controller off
 * for good.
 */
using System.Collections.Generic;
using Rage;
using PolicingRedefined.Backup;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Utility.Extensions;
using LSPD_First_Response.Mod.API;

namespace PolicingRedefined.Interaction.Modules.TrafficControl
{
    internal sealed class TrafficController
    {
        /// <summary>
        /// Every vehicle already decided, whether ignored or stopped, so each is handled only once.
        /// </summary>
        private readonly HashSet<Vehicle> _knownVehicles;
        private readonly List<VehicleWrapper> _controlledVehicles;
        private readonly Vector3 _position;
        /// <summary>
        /// The reach is the radius plus 5, squared for comparison with DistanceSquared2D; a radius
        /// of 30 gives 35 * 35 = 1225, which catches vehicles up to 5 units outside the zone edge.
        /// </summary>
        private readonly float _offsetDistSq;

        /// <summary>
        /// Vehicles driven by members of these groups are passed through and never stopped.
        /// </summary>
        private readonly HashSet<RelationshipGroup> _ignoreGroups = new HashSet<RelationshipGroup>
        {
            RelationshipGroup.Medic,
            RelationshipGroup.Fireman,
            RelationshipGroup.Cop,
            RelationshipGroup.SecurityGuard,
            BackupPed.PRCopRel
        };

        private bool _isReleased;

        internal TrafficController(Vector3 position, float radius)
        {
            _knownVehicles = new HashSet<Vehicle>();
            _controlledVehicles = new List<VehicleWrapper>();

            _position = position;
            _offsetDistSq = (radius + 5.0f) * (radius + 5.0f);
        }

        internal void Control(Vehicle vehicle)
        {
            if (_isReleased || !vehicle.Exists()  || _knownVehicles.Contains(vehicle))
            {
                return;
            }
            
            try
            {
                // Aircraft, boats, trains, and vehicles with police status, a siren or a tow arm
                // are recorded as ignored for good.
                if (vehicle.IsBoat || vehicle.IsHelicopter || vehicle.IsPlane || vehicle.IsTrain ||
                    vehicle.IsPoliceVehicle || vehicle.HasSiren || vehicle.HasTowArm)
                {
                    Logger.LogDebug("Ignoring vehicle due to its type.");
                    _knownVehicles.Add(vehicle);
                }
                else if (!vehicle.Driver.Exists())
                {
                    // A driverless vehicle is frozen only when it is in reach; otherwise it stays
                    // unrecorded and can be caught on a later pass.
                    var dist = vehicle.DistanceSquared2D(_position);
                    if (dist < _offsetDistSq)
                    {
                        Logger.LogDebug("Freezing vehicle without driver.");
						
                        var vehWrapper = new VehicleWrapper(vehicle);
                        vehWrapper.Stop();
						
                        _controlledVehicles.Add(vehWrapper);
                        _knownVehicles.Add(vehicle);
                    }
                }
                else
                {
                    var relationshipGroup = vehicle.Driver.RelationshipGroup;

                    // The pursuit, group and backup checks come before the distance test, so any
                    // of them ignores the vehicle for good regardless of where it is.
                    if (Functions.IsPedInPursuit(vehicle.Driver))
                    {
                        Logger.LogDebug("Ignoring vehicle: Driver is part of pursuit.");
                        _knownVehicles.Add(vehicle);
                    }
                    else if (_ignoreGroups.Contains(relationshipGroup))
                    {
                        Logger.LogDebug($"Ignoring vehicle: Group = {relationshipGroup.Name}.");
                        _knownVehicles.Add(vehicle);
                    }
                    else if (BackupController.IsPedBackupPed(vehicle.Driver))
                    {
                        Logger.LogDebug("Ignoring vehicle: Driver is backup ped.");
                        _knownVehicles.Add(vehicle);
                    }
                    else if (vehicle.DistanceSquared2D(_position) < _offsetDistSq)
                    {
                        Logger.LogDebug($"Stopping vehicle: Group = {relationshipGroup.Name}.");

                        var vehWrapper = new VehicleWrapper(vehicle);
                        vehWrapper.Stop();
						
                        _controlledVehicles.Add(vehWrapper);
                        _knownVehicles.Add(vehicle);
                    }
                }
            }
            catch (System.Exception ex)
            {
                // A vehicle whose handling throws is still recorded, so it is not retried on every
                // pass.
                Logger.LogException(ex, nameof(TrafficController) + ".cs: " + nameof(Control));
                _knownVehicles.Add(vehicle);
            }
        }

        /// <summary>
        /// Since _isReleased is never reset, every Control call after this returns immediately.
        /// </summary>
        internal void Release()
        {
            _isReleased = true;

            foreach (var vehicle in _controlledVehicles)
            {
                vehicle.Release();
            }

            _controlledVehicles.Clear();
            // Both collections are emptied, so a second call finds nothing left to release.
            _knownVehicles.Clear();
        }
    }
}
