/*
 * Brings a single vehicle to a halt and later lets it move again. Stop starts a fiber that makes
 * the vehicle persistent and empties its fuel. While the vehicle is moving faster than 1, the
 * fiber drops a small zero-speed zone at its front every 500 ms. Once the vehicle is slow enough,
 * the fiber freezes it, clears the zones and refills the fuel. Release sets _isReleased, which
 * ends that loop, waits for a running stop to finish, then unfreezes the vehicle and drops
 * persistence. The two flags are the only state the stop fiber and the releasing caller share.
 */
using System;
using System.Collections.Generic;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Natives;
using Rage;

namespace PolicingRedefined.Interaction.Modules.TrafficControl
{
    internal sealed class VehicleWrapper
    {
        private readonly Vehicle _vehicle;

        /// <summary>
        /// Once set it is never cleared, so Stop refuses to run and any running stop loop ends.
        /// </summary>
        private bool _isReleased;
        /// <summary>
        /// True while the stop fiber is working; Release waits on it before unfreezing.
        /// </summary>
        private bool _isStopping;

        internal VehicleWrapper(Vehicle vehicle)
        {
            _vehicle = vehicle;

            _isReleased = false;
            _isStopping = false;
        }

        internal void Stop()
        {
            if (_isReleased)
            {
                Logger.LogWarn($"Vehicle has already been released!");

                return;
            }

            if (_isStopping)
            {
                Logger.LogWarn($"Vehicle is already stopping!");

                return;
            }

            // The stop runs on its own fiber because it sleeps until the vehicle slows down.
            GameFiber.StartNew(() =>
            {
                if (!_vehicle.Exists())
                {
                    Logger.LogWarn($"Cannot stop invalid vehicle!");

                    return;
                }

                try
                {
                    _isStopping = true;

                    _vehicle.IsPersistent = true;
                    // Fuel is zero for the duration of the stop and set to 100 afterwards,
                    // whatever it was before.
                    _vehicle.FuelLevel = 0.0f;

                    var vehicleId = _vehicle.GetHashCode();
					
                    Logger.LogDebug($"Stopping vehicle: {vehicleId}.");

                    var vehicleSpeedZones = new List<SpeedZone>();
                    while (_vehicle.Speed > 1.0f && !_isReleased)
                    {
                        if (!Game.IsPaused && !NativeFunctions.IsPauseMenuActive())
                        {
                            Logger.LogDebug($"Vehicle {vehicleId} is still moving at {_vehicle.Speed}, waiting...");
							
                            // A new 3-unit zone is added at the current front on each check, so
                            // zones pile up; three checks leave three zones, all removed together
                            // below. While the game is paused no zone is added, but the loop still
                            // sleeps.
                            vehicleSpeedZones.Add(new SpeedZone(_vehicle.FrontPosition, 3.0f, 0.0f));
                        }
							
                        GameFiber.Sleep(500);
                    }

                    // If Release arrived during the loop, the vehicle is left unfrozen.
                    if (!_isReleased)
                    {
                        Logger.LogDebug($"Vehicle {vehicleId} has stopped, freezing.");

                        _vehicle.IsPositionFrozen = true;
                    }

                    foreach (var sc in vehicleSpeedZones)
                    {
                        sc.Clear();
                    }

                    _vehicle.FuelLevel = 100.0f;
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(VehicleWrapper) + ".cs: " + nameof(Stop));
                }

                // Cleared even after an exception so that Release's wait can end.
                _isStopping = false;
            }, $"{nameof(PolicingRedefined)}-{nameof(VehicleWrapper)}-{nameof(Stop)}-{Guid.NewGuid()}");
        }

        internal void Release()
        {
            if (_isReleased)
            {
                return;
            }

            // Set before the existence check so that a running stop loop ends even when the
            // vehicle is gone.
            _isReleased = true;

            if (!_vehicle.Exists())
            {
                Logger.LogWarn($"Cannot release invalid vehicle!");

                return;
            }

            try
            {
                var vehicleId = _vehicle.GetHashCode();

                Logger.LogDebug($"Releasing vehicle: {vehicleId}.");

                // The wait runs on the caller's fiber, so releasing several vehicles one after
                // another costs at least one 500 ms sleep for each vehicle still stopping.
                while (_isStopping) // Don't want to mess up any other stopping goroutine
                {
                    Logger.LogDebug($"Vehicle {vehicleId} is still slowing or stopping, waiting for it to finish.");
                    GameFiber.Sleep(500);
                }

                _vehicle.IsPositionFrozen = false;
                // Dropping persistence hands the vehicle back to the game's normal clean-up.
                _vehicle.IsPersistent = false;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(VehicleWrapper) + ".cs: " + nameof(Release));
            }
        }
    }
}
