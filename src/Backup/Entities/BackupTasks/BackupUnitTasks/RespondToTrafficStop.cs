/*
 * Brings a backup unit to a traffic stop and parks it behind a reference vehicle. ProcessCore
 * waits for the suspect vehicle to stop. DriveToFirstWaypoint then covers the approach in four
 * speed phases, followed by a slower run to the park position and a final ParkWithDriveToCoord.
 * The parked reference vehicle and the positions derived from it are read again from
 * BackupParkingSpot between phases, and FixWaypointApproach may teleport the car before the final
 * park. Timeouts in the drive phases do not fail the task; only a lost driver or vehicle, or a
 * Failed park result, does.
 */
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using Rage;
using System;
using static PolicingRedefined.Settings.PRSettingsHolder;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;

internal sealed class RespondToTrafficStop : BackupTask
{
    private const float ApproachWp1Speed = 15f;
    private const float ToWp1Speed = 10f;
    private const float ToWp1SlowSpeed = 5.6f;
    private const float ApproachParkSpeed = 4.5f;
    private const float ParkSpeed = 3f;
    /// <summary>
    /// Squared front-to-waypoint distances that end each phase: 80, 52, 28 and 6 units toward
    /// waypoint 1, then 7.4 units toward the park position.
    /// </summary>
    private const float StartApproachWp1DistSq = 80 * 80;
    private const float StartWp1DistSq = 52 * 52;
    private const float StartWp1SlowDistSq = 28 * 28;
    private const float StartApproachParkDistSq = 6f * 6f;
    private const float StartParkDistSq = 7.4f * 7.4f;
    private const float ParkOffset = 0.28f;
    /// <summary>
    /// Squared radius (8 units) handed to EnsureParkingWaypointClearance around waypoint 1.
    /// </summary>
    private const float ClearanceDistSq = 8f * 8f;
    private const int ApproachParkFlags = 6588458;
    private const int ParkFlags = 2;
    /// <summary>
    /// Per-phase timeouts in milliseconds; reaching one moves on to the next phase rather than
    /// failing.
    /// </summary>
    private const int Wp1Timeout = 90000;
    private const int ApproachParkTimeout = 22000;
    private const int ParkTimeout = 15000;
    internal readonly float Speed;
    internal readonly int DrivingFlags;
    internal readonly ESirenState SirenState;
    /// <summary>
    /// Set by the response-code constructor; gates the wait-for-suspect notification.
    /// </summary>
    internal readonly bool AllowUI;

    private RespondToTrafficStop(RespondToData respondToData)
    {
        Speed = respondToData.Speed;
        DrivingFlags = respondToData.Flags;
        SirenState = respondToData.SirenState;
        TaskType = EBackupTask.RespondToTrafficStop;
        TaskOwnership = EBackupTaskOwnership.Unit;
    }

    /// <summary>
    /// Derives speed, flags and siren state from the response code and enables the notification.
    /// </summary>
    internal RespondToTrafficStop(EBackupResponseCode responseCode) : this(RespondToData.GetBasedOnCode(responseCode))
    {
        AllowUI = true;
    }

    private protected override void ProcessCore()
    {
        if (!Vehicle.Exists())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }
        Vehicle suspectVehicle = TrafficStopHelper.GetSuspectVehicle();
        if (!suspectVehicle.Exists())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }
        ReturnPedsToVehicleAndWait();
        // A suspect vehicle moving faster than 1 is waited on until its speed is at or below 0.20,
        // for up to 120000 ms. The task goes on whether or not it stopped.
        if (suspectVehicle.Speed > 1f)
        {
            if (AllowUI)
            {
                BasicUI.DisplayNotification(LSettings.Backup, LSettings.BackupTrafficStopWaitForSuspect, false);
            }
            GameFiber.WaitUntil(() => suspectVehicle.Speed <= 0.20f, 120000);
        }
        Vehicle.SetSiren(SirenState);
        // The player's current vehicle, else the last one, is passed to the clearance step near
        // waypoint 1; it may be null.
        Vehicle? playerVehicle = Helper.CurrentPlayerVehicle ?? Helper.MainPlayer.LastVehicle;
        Vehicle parkReferenceVehicle = BackupParkingSpot.GetReferenceVehicle();
        Vehicle parkedReferenceVehicle = BackupParkingSpot.GetParkedReferenceVehicle(parkReferenceVehicle);
        // Waypoint 1 is computed once, from the reference vehicle as it is parked at this moment.
        Vector3 currWaypoint = BackupParkingSpot.GetWaypointToParkBehindVehicle(parkedReferenceVehicle, Vehicle);
        NativeFunctions.SetDriverAbility(Driver, 1f);
        if (!DriveToFirstWaypoint(Driver, Vehicle, currWaypoint, playerVehicle))
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }
        // Re-read after the long approach, since the parked reference vehicle may have changed.
        parkedReferenceVehicle = BackupParkingSpot.GetParkedReferenceVehicle(parkReferenceVehicle);

        Vector3 parkPos = BackupParkingSpot.GetPositionToParkBehindVehicle(parkedReferenceVehicle, Vehicle);
        Logger.LogDebug($"RespondToTrafficStop [{BackupUnit}]: Approaching with {ApproachParkSpeed}m/s park position {parkPos} behind vehicle {parkedReferenceVehicle}.");
        // Approaches the park position with the approach flags until the front is within 7.4 units
        // or 22000 ms pass.
        if (!DriveToWaypoint(Driver, Vehicle, parkPos, ApproachParkSpeed, ApproachParkFlags, StartParkDistSq, ApproachParkTimeout))
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }
        // Kept so FixWaypointApproach can tell whether the parked reference changed during the
        // approach.
        Vehicle prevParkedReferenceVehicle = parkedReferenceVehicle;
        parkedReferenceVehicle = BackupParkingSpot.GetParkedReferenceVehicle(parkReferenceVehicle);
        parkPos = BackupParkingSpot.GetPositionToParkBehindVehicle(parkedReferenceVehicle, Vehicle);
        Vector3 actualWaypoint = BackupParkingSpot.GetFinalWaypointToParkBehindVehicle(parkedReferenceVehicle, Vehicle);
        // Work around for same parkReferenceVehicle backing away as we approach
        FixWaypointApproach(prevParkedReferenceVehicle, parkedReferenceVehicle, Vehicle, actualWaypoint, parkPos, StartApproachParkDistSq);

        // Final park aligned with the reference vehicle's forward vector; only a Failed result
        // fails the task.
        ParkWithDriveToCoord parkTask = new(Driver, Vehicle, parkPos, parkedReferenceVehicle.ForwardVector, ParkFlags,
            ParkSpeed, ParkOffset, ParkTimeout, true, 0.12f, null, false);
        parkTask.StartAndWaitForCompletion();
        if (parkTask.Result is ParkWithDriveToCoord.EDriveToCoordParkResult.Failed)
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }
        // IsSirenSilent mutes the siren sound while the siren stays switched on.
        if (Vehicle.IsSirenOn)
        {
            Vehicle.IsSirenSilent = true;
        }
        SetStatus(EBackupTaskStatus.Success);
    }

    /// <summary>
    /// Runs four drive tasks toward the same waypoint, each restarted at a lower speed once the
    /// front enters the next radius. The speeds are Speed until on the waypoint's street within 80,
    /// then 15 down to 52, 10 down to 28, and 5.6 down to 6. It returns false only when the driver
    /// or vehicle is lost.
    /// </summary>
    private bool DriveToFirstWaypoint(Ped driver, Vehicle driverVehicle, Vector3 waypoint, Vehicle? playerVehicle)
    {
        Logger.LogDebug($"RespondToTrafficStop [{BackupUnit}]: Driving with {Speed}m/s waypoint 1 {waypoint}.");
        if (!DriveToWaypointCheckStreet(driver, driverVehicle, waypoint, Speed, DrivingFlags, StartApproachWp1DistSq, Wp1Timeout))
        {
            return false;
        }

        driverVehicle.Repair();
        Logger.LogDebug($"RespondToTrafficStop [{BackupUnit}]: Approaching with {ApproachWp1Speed}m/s waypoint 1 {waypoint}.");
        if (!DriveToWaypoint(driver, driverVehicle, waypoint, ApproachWp1Speed, DrivingFlags, StartWp1DistSq, Wp1Timeout))
        {
            return false;
        }

        // Called once the car is within 52 units of waypoint 1 and before it slows down.
        WorldHelper.EnsureParkingWaypointClearance(playerVehicle, waypoint, ClearanceDistSq);

        Logger.LogDebug($"RespondToTrafficStop [{BackupUnit}]: Slowing down to {ToWp1Speed}m/s for waypoint 1 {waypoint}.");
        if (!DriveToWaypoint(driver, driverVehicle, waypoint, ToWp1Speed, DrivingFlags, StartWp1SlowDistSq, Wp1Timeout))
        {
            return false;
        }

        Logger.LogDebug($"RespondToTrafficStop [{BackupUnit}]: Slowing down further to lowest speed {ToWp1SlowSpeed}m/s for waypoint 1 {waypoint}.");
        return DriveToWaypoint(driver, driverVehicle, waypoint, ToWp1SlowSpeed, DrivingFlags, StartApproachParkDistSq, Wp1Timeout);
    }

    /// <summary>
    /// The phase ends only when the vehicle's street hash matches the waypoint's and its front is
    /// within frontDistSq, so a car on a different street nearby keeps driving. A timeout or the
    /// drive task ending also exits, and success means only that driver and vehicle still exist.
    /// </summary>
    private static bool DriveToWaypointCheckStreet(Ped driver, Vehicle driverVehicle, Vector3 waypoint, float speed, int drivingFlags, float frontDistSq, int timeout)
    {
        NativeFunctions.GetStreetNameAtCoord(waypoint, out uint waypointStreet, out _);
        Task driveTask = NativeFunctions.TaskVehicleDriveToCoordLongrange(driver, driverVehicle, waypoint, speed, drivingFlags, 0f);
        Timer timer = new();
        while (driver.IsAvailable() && driveTask.IsActive)
        {
            if (timer.Ago(timeout))
            {
                break;
            }
            NativeFunctions.GetStreetNameAtCoord(driverVehicle.Position, out uint vehicleStreet, out _);
            if (vehicleStreet == waypointStreet && driverVehicle.FrontPosition.DistanceSquared(waypoint) <= frontDistSq)
            {
                break;
            }
            GameFiber.Yield();
        }
        return driver.IsAvailable() && driverVehicle.Exists();
    }

    /// <summary>
    /// Same loop without the street check. It ends on timeout, on arrival within frontDistSq or
    /// when the task ends, and reports only whether driver and vehicle still exist.
    /// </summary>
    private static bool DriveToWaypoint(Ped driver, Vehicle driverVehicle, Vector3 waypoint, float speed, int drivingFlags, float frontDistSq, int timeout)
    {
        Task driveTask = NativeFunctions.TaskVehicleDriveToCoordLongrange(driver, driverVehicle, waypoint, speed, drivingFlags, 0f);
        Timer timer = new();
        while (driver.IsAvailable() && driveTask.IsActive)
        {
            if (timer.Ago(timeout) || driverVehicle.FrontPosition.DistanceSquared(waypoint) <= frontDistSq)
            {
                break;
            }
            GameFiber.Yield();
        }
        return driver.IsAvailable() && driverVehicle.Exists();
    }

    /// <summary>
    /// Teleports the car before the final park. If the parked reference vehicle changed, the car is
    /// placed on the waypoint behind the new vehicle. Otherwise it is placed on prevWaypoint when
    /// its front is more than 1.5 times expectedDistSq from it. In both cases it faces nextWaypoint
    /// and moves only when IsSpaceForVehicleClear passes.
    /// </summary>
    private void FixWaypointApproach(Vehicle prevVehicle, Vehicle parkedVehicle, Vehicle driverVehicle, Vector3 prevWaypoint, Vector3 nextWaypoint, float expectedDistSq)
    {
        if (prevVehicle != parkedVehicle)
        {
            Logger.LogDebug($"RespondToTrafficStop [{BackupUnit}]: Previous and parked vehicle changed, attempting to teleport.");
            Vector3 vehicleDims = driverVehicle.Model.GetAdjustedDimensions();
            Vector3 parkedWaypoint = BackupParkingSpot.GetWaypointToParkBehindVehicle(parkedVehicle, driverVehicle);
            // The heading points from the new waypoint toward the park position.
            Vector3 FixedDirection = nextWaypoint - parkedWaypoint;
            if (WorldHelper.IsSpaceForVehicleClear(driverVehicle, parkedWaypoint, FixedDirection, vehicleDims, 0.12f, true))
            {
                driverVehicle.Repair();
                driverVehicle.Position = parkedWaypoint;
                driverVehicle.Heading = MathHelper.ConvertDirectionToHeading(FixedDirection);
                Logger.LogDebug($"RespondToTrafficStop [{BackupUnit}]: Teleported to {parkedWaypoint} with heading {driverVehicle.Heading}.");
                return;
            }
        }
        else if (driverVehicle.FrontPosition.DistanceSquared(prevWaypoint) > expectedDistSq + (expectedDistSq / 2))
        {
            // With the 6-unit radius passed in, 36 becomes 54, so the teleport happens beyond
            // about 7.35 units.
            Logger.LogDebug($"RespondToTrafficStop [{BackupUnit}]: Position to previous waypoint is above threshold, attempting to teleport.");
            Vector3 vehicleDims = driverVehicle.Model.GetAdjustedDimensions();
            Vector3 FixedDirection = nextWaypoint - prevWaypoint;
            if (WorldHelper.IsSpaceForVehicleClear(driverVehicle, prevWaypoint, FixedDirection, vehicleDims, 0.12f, true))
            {
                driverVehicle.Repair();
                driverVehicle.Position = prevWaypoint;
                driverVehicle.Heading = MathHelper.ConvertDirectionToHeading(FixedDirection);
                Logger.LogDebug($"RespondToTrafficStop [{BackupUnit}]: Teleported to {prevWaypoint} with heading {driverVehicle.Heading}.");
            }
        }
    }
}
