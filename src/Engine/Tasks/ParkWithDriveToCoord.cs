/*
 * Drives a ped's vehicle toward a parking position with a long-range drive native and watches it
 * each frame until it can set an outcome in Result. Start marks Result as Running before the fiber
 * begins. The loop stops the vehicle and finishes when the timeout passes, when the vehicle's
 * front comes within the requested 2D distance of ParkPosition, or when the periodic space check
 * finds the spot blocked. If the driving task ends or EntryPoint.IsOnDuty turns false, Result
 * becomes Failed only when the driver or vehicle no longer exists.
 */
using Rage;
using System;
using System.Linq;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Engine.Entities;

namespace PolicingRedefined.Engine.Tasks
{
    internal sealed class ParkWithDriveToCoord : EntityTask
    {
        /// <summary>
        /// None is only the value before Start. Running lasts while the fiber works, and the other
        /// three are final outcomes.
        /// </summary>
        internal enum EDriveToCoordParkResult
        {
            None,
            Running,
            Completed,
            SpotBlocked,
            Failed
        }

        internal readonly Ped Driver;
        internal readonly Vehicle DriverVehicle;
        internal readonly Vector3 ParkPosition;
        internal readonly Vector3 ParkDirection;
        internal readonly float Speed;
        internal readonly float FrontParkDistSq;
        internal readonly int Timeout;
        internal readonly int ParkFlags;
        internal readonly bool BrakeAtDestination;
        internal readonly float ParkSpaceMargin;
        /// <summary>
        /// When set, the space check tests this position instead of ParkPosition, while the vehicle
        /// still drives to ParkPosition.
        /// </summary>
        internal readonly Vector3? TestPosition;
        internal readonly bool CheckSpace;

        internal EDriveToCoordParkResult Result { get; private set; }

        // Constants
        private const float FallbackDist = 0.5f;
        private const int SpaceCheckInterval = 2000;
        private readonly float _frontParkDist2D;

        internal ParkWithDriveToCoord(Ped driver,
                                      Vehicle driverVehicle,
                                      Vector3 parkPosition,
                                      Vector3 parkDirection,
                                      int parkFlags,
                                      float speed,
                                      float frontParkDist2D,
                                      int timeout,
                                      bool brakeAtDestination = true,
                                      float  parkSpaceMargin = 0.12f,
                                      Vector3? testPosition = null,
                                      bool checkSpace = true)
        {
            Driver = driver;
            DriverVehicle = driverVehicle;
            ParkPosition = parkPosition;
            ParkDirection = parkDirection;
            ParkFlags = parkFlags;
            Speed = speed;
            // Stored squared for comparison with DistanceSquared2D. For example, a distance of 3
            // gives 9, so the vehicle stops once its front is within 3 m in 2D.
            FrontParkDistSq = frontParkDist2D * frontParkDist2D;
            Timeout = timeout;
            BrakeAtDestination = brakeAtDestination;
            ParkSpaceMargin = parkSpaceMargin;
            TestPosition = testPosition;
            CheckSpace = checkSpace;

            _frontParkDist2D = frontParkDist2D;
        }

        internal override void Start()
        {
            Result = EDriveToCoordParkResult.Running;
            TaskFiber = GameFiber.StartNew(ProcessCore);
        }

        private protected override void ProcessCore()
        {
            // Return if driver or vehicle doesn't exist anymore
            if (!Driver.IsAvailable() || !DriverVehicle.Exists()) 
            { 
                Result = EDriveToCoordParkResult.Failed;
                return;
            }

            // Increase driving skill
            NativeFunctions.SetDriverAbility(Driver, 1f);

            Vector3 vehDim = DriverVehicle.Model.GetAdjustedDimensions();

            // Task to drive near the target with desired speed
            Vector3 testPos;
            float frontParkDist2DAdjust;
            if (TestPosition != null)
            {
                testPos = (Vector3)TestPosition;
            }
            else
            {
                testPos = ParkPosition;
            }
            // The native gets at most 0.5 as its own stop range, so it keeps driving inside larger
            // requested distances and the loop's distance check decides the stop.
            frontParkDist2DAdjust = Math.Min(FallbackDist, _frontParkDist2D);
            Task drivingTask =  NativeFunctions.TaskVehicleDriveToCoordLongrange(Driver, DriverVehicle, ParkPosition, Speed, ParkFlags, frontParkDist2DAdjust);
            Logger.LogDebug($"{nameof(ParkWithDriveToCoord)}: Approaching with {Speed}m/s position {ParkPosition}. (Timeout: {Timeout}ms, Tolerance: {FrontParkDistSq}m, Brake: {BrakeAtDestination}).");

            // timer paces the space checks and tillTimeout measures the overall Timeout, both in
            // milliseconds.
            Timer timer = new Timer();
            Timer tillTimeout = new Timer();

            // Wait until the driving task is completed
            while (EntryPoint.IsOnDuty && (Driver.IsAvailable() && drivingTask.IsActive))
            {
                // Reaching the timeout still reports Completed, not Failed, after stopping the
                // vehicle.
                if (tillTimeout.Ago(Timeout)) 
                {
                    StopInPlace();
                    Result = EDriveToCoordParkResult.Completed;
                    return;
                }

                float dist = DriverVehicle.FrontPosition.DistanceSquared2D(ParkPosition);
                if (dist <= FrontParkDistSq)
                {
                    StopInPlace();
                    Result = EDriveToCoordParkResult.Completed;
                    return;
                }

                if (CheckSpace && timer.Ago(SpaceCheckInterval))
                {
                    // Uses the vehicle's adjusted model dimensions and ParkSpaceMargin at testPos
                    // along ParkDirection. A blocked result stops the vehicle and reports
                    // SpotBlocked.
                    if (!WorldHelper.IsSpaceForVehicleClear(DriverVehicle, testPos, ParkDirection, vehDim, ParkSpaceMargin, true))
                    {
                        StopInPlace();
                        Result = EDriveToCoordParkResult.SpotBlocked;
                        return;
                    }
                }

                GameFiber.Yield();
            }
            
            // Reached when the loop condition fails: the driving task finished, the driver became
            // unavailable, or EntryPoint.IsOnDuty turned false.
            Result = (!Driver.IsAvailable() || !DriverVehicle.Exists()) ? EDriveToCoordParkResult.Failed : EDriveToCoordParkResult.Completed;
        }

        /// <summary>
        /// Clearing the driver's tasks ends the drive task. The optional 2 s brake manoeuvre then
        /// keeps the vehicle from rolling on.
        /// </summary>
        private void StopInPlace()
        {
            Driver.Tasks.Clear();

            if (BrakeAtDestination)
            {
                Driver.Tasks.PerformDrivingManeuver(DriverVehicle, VehicleManeuver.Brake, 2000);
            }
        }
    }
}
