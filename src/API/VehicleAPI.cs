using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine;
using PolicingRedefined.Interaction.Assets.VehicleAttributes;
using PolicingRedefined.Interaction.Modules.VehicleStop;
using Rage;
using System;
using System.Threading;
using PolicingRedefined.Interaction.Assets;

namespace PolicingRedefined.API
{
    /// <summary>
    /// Provides APIs related to vehicles: stop eligibility, search state and dispatch checks.
    /// </summary>
    public static class VehicleAPI
    {
        /// <summary>
        /// Determines whether the specified vehicle can be successfully stopped by a player.
        /// </summary>
        /// <param name="vehicle"></param>
        /// <returns></returns>
        public static bool GetCanVehicleBeStopped(Vehicle vehicle)
        {
            return VehicleStopController.CanVehicleBeStopped(vehicle);
        }

        /// <summary>
        /// Sets whether the specified vehicle can be successfully stopped by a player.
        /// </summary>
        /// <param name="vehicle"></param>
        /// <param name="value"></param>
        public static void SetCanVehicleBeStopped(Vehicle vehicle, bool value)
        {
            // "Can be stopped" is the inverse of membership in IgnoredVehicles. True removes the
            // vehicle, and false adds it at most once.
            if (value)
            {
                VehicleStopController.IgnoredVehicles.Remove(vehicle);
                return;
            }

            if (VehicleStopController.IgnoredVehicles.Contains(vehicle))
                return;

            VehicleStopController.IgnoredVehicles.Add(vehicle);
        }

        /// <summary>
        /// Determines whether the specified vehicle has been fully searched.
        /// </summary>
        /// <param name="vehicle"></param>
        /// <returns></returns>
        public static bool GetHasVehicleBeenSearched(Vehicle vehicle)
        {
            return VehicleRuntimeDataController.GetVehicleRuntimeData(vehicle).HasBeenSearched;
        }

        /// <summary>
        /// Determines if the specified vehicle can be ran through Dispatch.
        /// </summary>
        /// <param name="vehicle"></param>
        /// <returns></returns>
        public static bool CanRunVehicleThroughDispatch(Vehicle vehicle)
        {
            // Unlike the ped check, there is no identification or player test. Only the single
            // running check and existence matter.
            return !BasicInfo.IsAnyDispatchCheckRunning && vehicle.Exists();
        }

        /// <summary>
        /// Runs the specified vehicle through Dispatch.
        /// </summary>
        /// <param name="vehicle"></param>
        /// <param name="radioAnim"></param>
        /// <param name="dispatchAudio"></param>
        public static void RunVehicleThroughDispatch(Vehicle vehicle, bool useLicensePlate, bool radioAnim, bool dispatchAudio)
        {
            // Runs on its own GameFiber so the caller is not blocked by the radio animation or
            // audio.
            GameFiber.StartNew(() =>
            {
                try
                {
                    // Checked again inside the fiber, because another dispatch check may have
                    // started in the meantime.
                    if (!CanRunVehicleThroughDispatch(vehicle))
                        return;

                    BasicInfo.RunVehicleThroughDispatch(vehicle, useLicensePlate, radioAnim, dispatchAudio);

                }
                catch (ThreadAbortException) { }
                catch (Exception e)
                {
                    Logger.LogException(e, "VehicleAPI.cs: RunVehicleThroughDispatch");
                }
            }, "VehicleAPI.RunVehicleThroughDispatch");
        }
    }
}
