/*
 * Runs one traffic-control session centred on where the player stood at start. Start launches Run
 * on a fiber, and Stop ends the session by clearing IsRunning and cleaning up. Run draws a blip
 * and places a speed zone: 0 in stop mode, or the configured slow speed otherwise. It then checks
 * every 500 ms whether the player is still within the radius. In stop mode it hands nearby
 * vehicles to a TrafficController. GeneralMenu is notified when a session starts and when it
 * stops.
 */
using System;
using System.Drawing;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Modules.General;
using PolicingRedefined.Settings;
using Rage;

namespace PolicingRedefined.Interaction.Modules.TrafficControl
{
    internal static class TrafficHandler
    {
        /// <summary>
        /// Shared flag that blocks a second session and ends the Run loop once it is cleared.
        /// </summary>
        internal static bool IsRunning;

        private static bool _stopTraffic;

        private static Blip _blip;
        private static SpeedZone _initialZone;
        private static TrafficController _controller;

        /// <summary>
        /// With stop set to false the session only slows traffic through the speed zone, and no
        /// vehicle is handled individually.
        /// </summary>
        internal static void Start(bool stop = true)
        {
            if (IsRunning)
            {
                return;
            }

            IsRunning = true;

            _stopTraffic = stop;

            GameFiber.StartNew(Run, $"{nameof(PolicingRedefined)}-{nameof(TrafficHandler)}-{Guid.NewGuid()}");
        }

        internal static void Stop()
        {
            if (!IsRunning)
            {
                return;
            }

            IsRunning = false;

            // Clean-up runs here at once instead of waiting up to 500 ms for the Run loop to
            // notice.
            ClearTraffic();
            
            GeneralMenu.Instance?.OnTrafficControlCleared();
        }

        private static void Run()
        {
            var maxRadius = PRSettingsHolder.ISettings.TrafficControlRadius;
            // Squared so it can be compared with DistanceSquared2D; a radius of 50 gives 2500.
            var maxRadiusSq = maxRadius * maxRadius;
            var initialPlayerPos = Helper.MainPlayer.Position;

            _blip = new Blip(initialPlayerPos, maxRadius)
            {
                Color = _stopTraffic ? Color.Orange : Color.Yellow,
                Alpha = 0.45f
            };
            GeneralMenu.Instance?.OnTrafficControlStarted(_stopTraffic);

            _initialZone = new SpeedZone(initialPlayerPos,
                maxRadius,
                _stopTraffic ? 0f : PRSettingsHolder.ISettings.TrafficControlSlowSpeed);
            // The speed zone acts alone for 2 seconds before any vehicle is handled individually.
            GameFiber.Sleep(2000);

            _controller = new TrafficController(initialPlayerPos, maxRadius);

            while (IsRunning)
            {
                GameFiber.Sleep(500);

                // While the game is paused, neither the distance check nor vehicle handling runs.
                if (Game.IsPaused || NativeFunctions.IsPauseMenuActive())
                {
                    continue;
                }

                var isTooFar = Helper.MainPlayer.DistanceSquared2D(initialPlayerPos) > maxRadiusSq;
                if (isTooFar)
                {
                    Stop();
                    break;
                }

                // In slow mode the loop only enforces the distance, and the initial zone stays
                // until clean-up.
                if (!_stopTraffic)
                {
                    continue;
                }

                var nearby = Helper.MainPlayer.GetNearbyVehicles(16);
                foreach (var vehicle in nearby)
                {
                    _controller.Control(vehicle);
                }

                // After the first pass that hands vehicles to the controller, the zone-wide stop
                // is dropped and only individually held vehicles stay stopped; setting the field
                // to null makes this happen once.
                _initialZone?.Clear();
                _initialZone = null;
            }

            ClearTraffic();
        }

        /// <summary>
        /// The controller is still null if clean-up runs during the 2-second delay, and the blip's
        /// existence is checked before deleting it.
        /// </summary>
        private static void ClearTraffic()
        {
            _controller?.Release();
            _initialZone?.Clear();
            
            if (_blip.Exists())
            {
                _blip.Delete();
            }
        }
    }
}
