/*
 * Sends a backup unit's vehicle to a fixed point and parks it there. ProcessCore puts the unit
 * back in its vehicle and sets the siren. RespondStaged then drives in stages that lower the speed
 * as the squared distance to Destination shrinks, and drops back a stage when the car stays
 * outside its band for too long. Only when that loop leaves _stage at Pullover does the task park.
 * Parking uses either a roadside spot, tried by navmesh, then drive-to-coord, then a final
 * alignment move, or a stop inside a distance threshold. The factory methods choose between the
 * two parking modes.
 */
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Entities.Roads;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using System;
using static System.Math;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;

internal sealed class RespondToPosition : BackupTask
{
    /// <summary>
    /// Reduced speeds given to the drive task when it is restarted on entering stage 2 and stage 3;
    /// stage 1 keeps the caller's Speed.
    /// </summary>
    private const float Stage2Speed = 16.6f;
    private const float Stage3Speed = 9.6f;
    /// <summary>
    /// Squared so they compare directly with DistanceSquared without a root: 100, 70 and 31 units
    /// mark entry to stage 2, entry to stage 3 and the pullover zone.
    /// </summary>
    private const float StartStage2DistSq = 100 * 100;
    private const float StartStage3DistSq = 70 * 70;
    private const float StartPulloverDistSq = 31 * 31;
    /// <summary>
    /// This is 14.2 squared; inside that radius the pullover starts at once instead of waiting
    /// MinPulloverStageTime.
    /// </summary>
    private const float SkipPulloverStartTimeDistSq = 201.64f;
    /// <summary>
    /// Milliseconds a stage may spend beyond its entry radius before the loop falls back to the
    /// previous stage.
    /// </summary>
    private const int MaxOutOfRangeTime = 7000;
    private const int MinPulloverStageTime = 1750;
    /// <summary>
    /// Timeout handed to the Wait maneuver in StopInPlace.
    /// </summary>
    private const int StopTaskTimeout = -1;
    /// <summary>
    /// Upper bound on navmesh park attempts in ParkAtRoadSide.
    /// </summary>
    private const int MaxRoadsideAttempts = 3;
    private const float ParkDist = 1.75f;
    private const float ParkSpeed = 7f;
    private const float ParkVehicleTestMargin = 0.20f;
    private const int ParkTimeout = 20000;
    private const float ParkDriveToCoordFallbackDist = 4f;
    private const int ParkFallbackTimeout = 20000;
    private const float ParkFinalDist = 0.93f;
    private const float FinalOffset = 0.40f;
    private const float ParkFinalSpeed = 3f;
    private const int ParkFinalTimeout = 10000;
    internal const float DefaultThreshold = 15f;
    private const int ParkThresholdTimeout = 20000;
    private const int ParkThresholdCloseTimeout = 8000;
    /// <summary>
    /// Flag set shared by the park drive tasks; ParkFlags and ParkThresholdFlags add 1 and 4 to it.
    /// </summary>
    private const int BaseParkFlags = 6588458;
    private const int ParkFlags = BaseParkFlags + 1;
    private const int ParkThresholdFlags = BaseParkFlags + 4;
    private const int ParkFinalFlags = 3;
    internal readonly Vector3 Destination;
    internal readonly float Speed;
    internal readonly int DrivingFlags;
    internal readonly ESirenState SirenState;
    /// <summary>
    /// Fixed by the factory methods: true parks at a roadside spot, false stops within
    /// _stopDistance of Destination.
    /// </summary>
    private readonly bool _parkAtRoadside;
    private readonly float _stopDistance;
    /// <summary>
    /// Progress of RespondStaged, starting at Stage1 as the enum's default; ProcessCore treats any
    /// value but Pullover as failure.
    /// </summary>
    private EResponseStage _stage;

    /// <summary>
    /// Private so construction goes through the factory methods, which fix the parking mode.
    /// </summary>
    private RespondToPosition(Vector3 destination, RespondToData respondToData, bool parkAtRoadside, float stopDistance = DefaultThreshold)
    {
        Destination = destination;
        Speed = respondToData.Speed;
        DrivingFlags = respondToData.Flags;
        SirenState = respondToData.SirenState;
        _parkAtRoadside = parkAtRoadside;
        _stopDistance = stopDistance;
        TaskType = EBackupTask.RespondToPosition;
        TaskOwnership = EBackupTaskOwnership.Unit;
    }

    /// <summary>
    /// Roadside parking with the speed, flags and siren state from respondToData.
    /// </summary>
    internal static RespondToPosition WithRoadSide(Vector3 destination, RespondToData respondToData)
    {
        return new(destination, respondToData, true);
    }

    /// <summary>
    /// Threshold parking: the unit stops once its front is within stopDistance of Destination.
    /// </summary>
    internal static RespondToPosition WithThreshold(Vector3 destination, RespondToData respondToData, float stopDistance = DefaultThreshold)
    {
        return new(destination, respondToData, false, stopDistance);
    }

    /// <summary>
    /// Same as the other overload, but speed, flags and siren state come from the response code.
    /// </summary>
    internal static RespondToPosition WithThreshold(Vector3 destination, EBackupResponseCode responseCode, float stopDistance = DefaultThreshold)
    {
        return new(destination, RespondToData.GetBasedOnCode(responseCode), false, stopDistance);
    }

    /// <summary>
    /// Code3 responses stop at the threshold; every other code parks at the roadside.
    /// </summary>
    internal static RespondToPosition FromResponseCode(Vector3 destination, EBackupResponseCode responseCode)
    {
        return new(destination, RespondToData.GetBasedOnCode(responseCode), responseCode != EBackupResponseCode.Code3);
    }

    /// <summary>
    /// Runs the whole response. A missing vehicle, an unavailable driver, an unreached Pullover
    /// stage or failed parking each ends in Failed.
    /// </summary>
    private protected override void ProcessCore()
    {
        if (!Vehicle.Exists())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }
        // The peds are returned to the vehicle before the driver is checked, so an unusable driver
        // after boarding fails the task.
        ReturnPedsToVehicleAndWait();
        if (!Driver.IsAvailable())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }
        Ped driver = Driver;
        Vehicle driverVehicle = Vehicle;
        driverVehicle.SetSiren(SirenState);
        // Blocks until the stage loop ends, either at Pullover or because the driver or drive task
        // was lost.
        RespondStaged(driver, driverVehicle);
        if (_stage is not EResponseStage.Pullover)
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }
        bool success = _parkAtRoadside ? ParkAtRoadSide(driver, driverVehicle) : ParkAtThreshold(driver, driverVehicle);
        if (!success)
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }
        // Once parked, an active siren is cut to lights only.
        if (driverVehicle.IsSirenOn)
        {
            driverVehicle.SetSiren(ESirenState.OnlyLights);
        }
        // Short randomised pause before the final status; driver and vehicle are checked again
        // afterwards, so a loss during the wait still fails.
        GameFiber.Wait(Helper.Rndm.Next(2, 4) * 500);
        EBackupTaskStatus status = !driver.IsAvailable() || !driverVehicle.Exists() ? EBackupTaskStatus.Failed : EBackupTaskStatus.Success;
        SetStatus(status);
    }

    /// <summary>
    /// Drives toward Destination, reading the distance once per frame. Each stage change sets
    /// needRestart, and the next iteration is spent restarting the drive task at the new stage's
    /// speed, repairing the vehicle and resetting timers. The loop ends when _stage becomes
    /// Pullover, the driver is unavailable, or the drive task is no longer active.
    /// </summary>
    private void RespondStaged(Ped driver, Vehicle driverVehicle)
    {
        // Street hash of Destination, compared in stage 3 so the pullover only begins on the same
        // street.
        NativeFunctions.GetStreetNameAtCoord(Destination, out uint destStreetHash, out _);
        Task driveTask = NativeFunctions.TaskVehicleDriveToCoordLongrange(driver, driverVehicle, Destination, Speed, DrivingFlags, 0f);
        bool needRestart = false;
        // Both timers start stopped and are reset on stage entry. outOfRangeTimer measures time
        // since the car was last inside its stage's band; pulloverTimer measures how long it has
        // stayed in the pullover zone.
        Timer outOfRangeTimer = new(start: false);
        Timer pulloverTimer = new(start: false);
        while (_stage is not EResponseStage.Pullover && driver.IsAvailable() && driveTask.IsActive)
        {
            switch (_stage)
            {
                case EResponseStage.Stage1:
                    if (needRestart)
                    {
                        outOfRangeTimer.Reset();
                        driverVehicle.Repair();
                        driveTask = NativeFunctions.TaskVehicleDriveToCoordLongrange(driver, driverVehicle, Destination, Speed, DrivingFlags, 0f);
                        needRestart = false;
                        break;
                    }
                    // Stage 1 has no fallback; it only advances once within 100 units.
                    if (driverVehicle.DistanceSquared(Destination) > StartStage2DistSq)

                    {
                        break;
                    }
                    _stage = EResponseStage.Stage2;
                    needRestart = true;
                    break;
                case EResponseStage.Stage2:
                    if (needRestart)
                    {
                        outOfRangeTimer.Reset();
                        driverVehicle.Repair();
                        driveTask = NativeFunctions.TaskVehicleDriveToCoordLongrange(driver, driverVehicle, Destination, Stage2Speed, DrivingFlags, 0f);
                        needRestart = false;
                        break;
                    }
                    float dist2 = driverVehicle.DistanceSquared(Destination);
                    // Beyond 100 units the car stays in stage 2 until the timer passes 7000 ms,
                    // then returns to stage 1. The timer was last reset on entry or while the car
                    // was in the 70–100 band, so overshooting to 105 units for 7 s drops it back.
                    if (dist2 > StartStage2DistSq)
                    {
                        if (outOfRangeTimer.Ago(MaxOutOfRangeTime))
                        {
                            _stage = EResponseStage.Stage1;
                            needRestart = true;
                            break;
                        }
                        break;
                    }
                    // Between 70 and 100 units the car is where this stage expects it, so the
                    // out-of-range clock restarts.
                    if (dist2 > StartStage3DistSq)
                    {
                        outOfRangeTimer.Reset();
                        break;
                    }
                    _stage = EResponseStage.Stage3;
                    needRestart = true;
                    break;
                case EResponseStage.Stage3:
                    if (needRestart)
                    {
                        outOfRangeTimer.Reset();
                        pulloverTimer.Reset();
                        driverVehicle.Repair();
                        driveTask = NativeFunctions.TaskVehicleDriveToCoordLongrange(driver, driverVehicle, Destination, Stage3Speed, DrivingFlags, 0f);
                        needRestart = false;
                        break;
                    }
                    float dist3 = driverVehicle.DistanceSquared(Destination);
                    NativeFunctions.GetStreetNameAtCoord(driverVehicle.Position, out uint currentStreetHash, out _);
                    if (dist3 > StartStage3DistSq)
                    {
                        if (outOfRangeTimer.Ago(MaxOutOfRangeTime))
                        {
                            _stage = EResponseStage.Stage2;
                            needRestart = true;
                            break;
                        }
                        break;
                    }
                    // The pullover zone needs both the destination's street and a distance within
                    // 31 units. Leaving the zone resets pulloverTimer, so the 1750 ms must be
                    // spent inside it without a break.
                    if (currentStreetHash != destStreetHash || dist3 > StartPulloverDistSq)
                    {
                        outOfRangeTimer.Reset();
                        pulloverTimer.Reset();
                        break;
                    }
                    // At 20 units (400 squared) on the right street, the stage waits 1750 ms in
                    // the zone; at 12 units (144, below 201.64) it switches immediately.
                    if (dist3 < SkipPulloverStartTimeDistSq || pulloverTimer.Ago(MinPulloverStageTime))
                    {
                        _stage = EResponseStage.Pullover;
                    }
                    break;
            }
            // Yields once per frame so the game keeps running between checks.
            GameFiber.Yield();
        }
    }

    /// <summary>
    /// Tries to park beside the road near the vehicle. It returns false only when the unit is lost
    /// or the drive-to-coord fallback reports Failed. It defers to ParkAtThreshold when road
    /// analysis or the spot lookup fails; the other dead ends stop in place and count as success.
    /// </summary>
    private bool ParkAtRoadSide(Ped driver, Vehicle driverVehicle)
    {
        Logger.LogDebug($"RespondToPosition [{BackupUnit}]: Parking at roadside. (Destination: {Destination})");
        // The road is analysed from the vehicle's front position along its forward vector.
        Road road = new(driverVehicle.FrontPosition, driverVehicle.ForwardVector);
        if (!road.Analyze())
        {
            Logger.LogDebug($"RespondToPosition [{BackupUnit}]: Unable to park at roadside due to unable to analyze road. Falling back to parking at threshold.");
            return ParkAtThreshold(driver, driverVehicle);
        }
        Vector3 vehicleDims = driverVehicle.Model.GetAdjustedDimensions();
        RoadSide bestRoadSide = default;
        bool doneWithNavmesh = false, hasPulledOver = false, findRoadSide = true, stopAttempts = false;
        Logger.LogDebug($"RespondToPosition [{BackupUnit}]: Attempting to find pullover spot and park there.");
        // Each attempt looks up a spot while findRoadSide is true, then runs the navmesh park.
        // Completed ends the loop with hasPulledOver set, the first Canceled tries a
        // drive-to-coord fallback, and Failed returns false.
        for (int pulloverAttempt = 0; pulloverAttempt < MaxRoadsideAttempts && !stopAttempts; ++pulloverAttempt)
        {
            if (findRoadSide)
            {
                if (!PulloverSpot.TryGetPulloverSpot(road, driverVehicle, out bestRoadSide))
                {
                    return ParkAtThreshold(driver, driverVehicle);
                }
            }
            else
            {
                findRoadSide = false;
            }
            ParkWithNavmesh parkTask = new(driver, driverVehicle, bestRoadSide.Position, bestRoadSide.Direction, ParkFlags, ParkSpeed, ParkDist, ParkTimeout, false, ParkVehicleTestMargin, true);
            parkTask.StartAndWaitForCompletion();
            switch (parkTask.Result)
            {
                case ParkWithNavmesh.ENavmeshParkResult.Completed:
                    hasPulledOver = true;
                    stopAttempts = true;
                    break;
                case ParkWithNavmesh.ENavmeshParkResult.Canceled:
                    if (doneWithNavmesh)
                    {
                        stopAttempts = true;
                        break;
                    }
                    Logger.LogDebug($"RespondToPosition [{BackupUnit}]: Was unable to use navmesh for park task, falling back to ParkWithDriveToCoord.");
                    // The fallback uses a wider arrival distance (4) than the navmesh park (1.75).
                    ParkWithDriveToCoord fallbackParkTask = new(driver, driverVehicle, bestRoadSide.Position, bestRoadSide.Direction, ParkFlags,
                        ParkSpeed, ParkDriveToCoordFallbackDist, ParkFallbackTimeout, true, 0.12f, null, true);
                    fallbackParkTask.StartAndWaitForCompletion();
                    // A fallback that neither completes nor fails stops the car where it is and
                    // reports success; Failed returns false.
                    if (fallbackParkTask.Result is not ParkWithDriveToCoord.EDriveToCoordParkResult.Completed)
                    {
                        bool success = fallbackParkTask.Result is not ParkWithDriveToCoord.EDriveToCoordParkResult.Failed;
                        if (success)
                        {
                            StopInPlace(driver, driverVehicle);
                        }
                        return success;
                    }
                    // After a completed fallback, the next attempt retries the navmesh park at the
                    // same spot without a new lookup, and a second Canceled ends the attempts.
                    findRoadSide = false;
                    doneWithNavmesh = true;
                    break;
                case ParkWithNavmesh.ENavmeshParkResult.Failed:
                    Logger.LogWarn($"RespondToPosition [{BackupUnit}]: Could not complete park task because the driver or vehicle stopped existing.");
                    return false;
            }
        }
        // When attempts ran out or were cancelled without a completed navmesh park, the car stops
        // in place and the method still reports success.
        if (!hasPulledOver)
        {
            Logger.LogDebug($"RespondToPosition [{BackupUnit}]: Could not complete park task, stopping in place. (Distance: {driverVehicle.Position.DistanceTo(Destination)})");
            StopInPlace(driver, driverVehicle);
            return true;
        }
        // Try to finish the pullover with (hopefully) better positioning
        if (bestRoadSide.IsNodeJunction)
        {
            Logger.LogDebug($"RespondToPosition [{BackupUnit}]: Could not finalize parking because closest node is a junction, stopping in place. (Distance: {driverVehicle.Position.DistanceTo(Destination)})");
            StopInPlace(driver, driverVehicle);
            return true;
        }
        Vector3 bestPosition = bestRoadSide.Position, bestDirectionTowardsNode = bestRoadSide.Direction;
        // The spot's direction is flipped when it points against the vehicle, so the final move
        // never turns the car around.
        float dotVehicleForwardToDirTowardsNode = Vector3.Dot(bestDirectionTowardsNode, driverVehicle.ForwardVector);
        if (dotVehicleForwardToDirTowardsNode < 0f)
        {
            bestDirectionTowardsNode = -bestDirectionTowardsNode;
            dotVehicleForwardToDirTowardsNode = Vector3.Dot(bestDirectionTowardsNode, driverVehicle.ForwardVector);
        }
        float vehicleHalfLength = driverVehicle.Length / 2f;
        // If the vehicle is still nearly across the road (dot below 0.18 after the flip), its own
        // forward vector is used instead.
        Vector3 finalDirection = dotVehicleForwardToDirTowardsNode < 0.18f ? driverVehicle.ForwardVector : bestDirectionTowardsNode;
        // The target starts 1.5 car lengths plus 0.40 ahead of the spot; a 5-unit car begins at
        // 7.9 with a half-length of 2.5.
        float extraDist = driverVehicle.Length * 1.5f + FinalOffset;
        Vector3 aheadPos = bestPosition + finalDirection * extraDist;
        Vector3 behindPos;
        bool hasSpace = true;
        // The target is pulled back 0.005 at a time until the space whose rear sits half a length
        // behind it is clear. For the 5-unit car this gives up after about 1080 steps, once
        // extraDist falls under 2.5. behindPos is assigned inside the condition so it matches the
        // last tested aheadPos.
        while (!WorldHelper.IsSpaceForVehicleClear(driverVehicle, behindPos = aheadPos - finalDirection * vehicleHalfLength, finalDirection, vehicleDims, 0.12f, false))
        {
            extraDist -= 0.005f;
            if (extraDist < vehicleHalfLength)
            {
                hasSpace = false;
                break;
            }
            aheadPos = bestPosition + finalDirection * extraDist;
        }
        if (hasSpace)
        {
            Logger.LogDebug($"RespondToPosition [{BackupUnit}]: Finalizing parking to align vehicle better. (Ahead: {aheadPos})");
            // Final slow move to aheadPos facing finalDirection, with behindPos passed to the
            // task; any result but Failed counts as success.
            ParkWithDriveToCoord finalParkTask = new(driver, driverVehicle, aheadPos, finalDirection, ParkFinalFlags,
                ParkFinalSpeed, ParkFinalDist, ParkFinalTimeout, true, 0.12f, behindPos, true);
            finalParkTask.StartAndWaitForCompletion();
            return finalParkTask.Result is not ParkWithDriveToCoord.EDriveToCoordParkResult.Failed;
        }
        Logger.LogDebug($"RespondToPosition [{BackupUnit}]: Could not find space to finalize parking, stopping in place. (Distance: {driverVehicle.Position.DistanceTo(Destination)})");
        StopInPlace(driver, driverVehicle);
        return true;
    }

    /// <summary>
    /// Drives toward Destination at speed 7, with the drive task's own stop range set to
    /// _stopDistance, and watches the squared distance from the vehicle's front. It exits after
    /// 20000 ms, when the task ends, when the driver is lost, when the front enters the stop
    /// radius, or when the front is inside the close band and closeTimer reports 8000 ms. Any exit
    /// stops the car in place, and the method succeeds if driver and vehicle still exist.
    /// </summary>
    private bool ParkAtThreshold(Ped driver, Vehicle driverVehicle)
    {
        float minStopDist = _stopDistance * _stopDistance;
        // closeDist is 1.5 times the squared stop radius. With the default of 15 the values are
        // 225 and 337.5, a close radius of about 18.4.
        float closeDist = minStopDist + minStopDist / 2f;
        Task parkTask = NativeFunctions.TaskVehicleDriveToCoordLongrange(driver, driverVehicle, Destination, 7f, ParkThresholdFlags, _stopDistance);
        Timer timer = new();
        Timer closeTimer = new(start: false);
        while (driver.IsAvailable() && parkTask.IsActive && !timer.Ago(ParkThresholdTimeout))
        {
            float distFront = driverVehicle.FrontPosition.DistanceSquared(Destination);
            if (distFront < minStopDist)
            {
                Logger.LogDebug($"RespondToPosition [{BackupUnit}]: Stopping at threshold. (Distance: {Sqrt(distFront)})");
                break;
            }
            if (distFront < closeDist && closeTimer.Ago(ParkThresholdCloseTimeout))
            {
                Logger.LogDebug($"RespondToPosition [{BackupUnit}]: Stopping near threshold due to being close for too long. (Distance: {Sqrt(distFront)})");
                break;
            }
            GameFiber.Yield();
        }
        if (!driver.IsAvailable() || !driverVehicle.Exists())
        {
            return false;
        }
        StopInPlace(driver, driverVehicle);
        return true;
    }

    /// <summary>
    /// The driver's tasks are cleared first so the Wait maneuver replaces any drive task still
    /// running.
    /// </summary>
    private static void StopInPlace(Ped driver, Vehicle driverVehicle)
    {
        driver.Tasks.Clear();
        driver.Tasks.PerformDrivingManeuver(driverVehicle, VehicleManeuver.Wait, StopTaskTimeout);
    }

    /// <summary>
    /// Ordered from farthest to nearest; RespondStaged moves one step at a time in either
    /// direction, and only Pullover ends the loop as a success.
    /// </summary>
    private enum EResponseStage
    {
        Stage1,
        Stage2,
        Stage3,
        Pullover
    }
}
