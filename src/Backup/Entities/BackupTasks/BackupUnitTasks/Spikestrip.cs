/*
 * Sets a spike strip for a pursuit. The unit's vehicle is moved to the given spot and heading, its
 * driver is placed at the rear, and one stinger is spawned from that driver. A local handler flags
 * only hits on the suspect vehicle; the task waits up to 45 seconds for one, then removes the
 * strip and reports success.
 */
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using Rage;
using System.Collections.Generic;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;

internal sealed class Spikestrip : BackupTask
{
    /// <summary>
    /// Vehicle Position
    /// </summary>
    internal readonly Vector3 Position;

    /// <summary>
    /// Vehicle Heading
    /// </summary>
    internal readonly float Heading;

    /// <summary>
    /// Target pursuit handle
    /// </summary>
    internal readonly LHandle Pursuit;

    /// <summary>
    /// Vehicle of a target
    /// </summary>
    internal readonly Vehicle? SuspectVehicle;


    /// <summary>
    /// Constructor
    /// </summary>
    internal Spikestrip(Vector3 position, float heading, LHandle pursuit, Vehicle? suspectVehicle)
    {
        Position = position;
        Heading = heading;
        Pursuit = pursuit;
        SuspectVehicle = suspectVehicle;

        TaskType = EBackupTask.Spikestrip;
        TaskOwnership = EBackupTaskOwnership.Unit;
    }


    /// <inheritdoc/>
    private protected override void ProcessCore()
    {
        if (Peds.Count == 0 || !Vehicle.Exists())
        {
            SetStatus(EBackupTaskStatus.Failed);
            return;
        }

        // Required for AI pursuit compatibility
        Functions.SetPursuitTrackingModeEnabled(Pursuit, true);

        Ped driver = Driver;
        Vehicle.Position = Position;
        Vehicle.Heading = Heading;
        driver.Tasks.LeaveVehicle(driver.CurrentVehicle, LeaveVehicleFlags.WarpOut);
        driver.Position = Vehicle.RearPosition;
        // Faces the driver 90 degrees from the vehicle's heading, for example a heading of 0 gives
        // 90.
        driver.Heading = MathHelper.RotateHeading(Vehicle.Heading, 90f);

        // Create spikestrip
        SpikeStrips.CreateSpikeStrips(driver, 1, out List<Stinger> spikeStrip);
        // Only one strip is requested, so only the first list entry is used.
        Stinger stinger = spikeStrip[0];

        // Wait until spikes hit the vehicle
        bool spikesHit = false;
        stinger.OnSpikestripHit += ProcessSpikeHit;

        // Gives up after 45 seconds if the suspect never hits; the extra 2.5 second wait runs
        // either way before cleanup.
        GameFiber.WaitUntil(() => spikesHit, 45000);
        GameFiber.Wait(2500);

        // Detaching here stops the stinger from keeping a reference to this task's handler.
        stinger.OnSpikestripHit -= ProcessSpikeHit;

        // Mandatory to disable when using the pursuit AI tracker
        Functions.SetPursuitTrackingModeEnabled(Pursuit, false);

        // Delete spikestrip
        SpikeStrips.DeleteSpikeStrips(spikeStrip[0], false);

        SetStatus(EBackupTaskStatus.Success);

        #region Functions

        void ProcessSpikeHit(Vehicle vehicle, int wheelid)
        {
            // With no suspect vehicle no hit ever counts, leaving only the timeout.
            if (SuspectVehicle.Exists() && vehicle.Equals(SuspectVehicle)) spikesHit = true;
        }

        #endregion
    }
}
