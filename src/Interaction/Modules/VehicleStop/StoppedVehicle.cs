/*
 * Wraps a vehicle the player has stopped, marks it with a map blip and an id, and tracks whether
 * its driver is still pulling over. Pullover starts one of two tasks: a follow task that lasts
 * until EndPulloverFollow is called, or a roadside park task that reports back through
 * EndPullover. Both end paths clear PulloverTask, show localized text from
 * PRSettingsHolder.LSettings and refresh VehicleStopMenu when this vehicle is its SuspectVehicle,
 * so settings must be loaded first. The position members pass through to the wrapped vehicle, so
 * the wrapper can be used as an ISpatial.
 */
using System;
using System.Drawing;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Settings;
using Rage;

namespace PolicingRedefined.Interaction.Modules.VehicleStop;

#pragma warning disable S2930
internal sealed class StoppedVehicle : ISpatial
{
    /// <summary>
    /// Sequence number taken from Helper.GlobalIdIndex when the wrapper is built; here it only
    /// appears in ToString, where it tells apart vehicles of the same model.
    /// </summary>
    private readonly int _id;

    internal readonly Vehicle Vehicle;

    internal Blip Blip;

    /// <summary>
    /// Null when no pullover is running; otherwise it holds which of the two modes is running, and
    /// EndPulloverFollow checks that mode before acting.
    /// </summary>
    internal VehiclePulloverTask? PulloverTask;

    internal bool IsPullingOver => PulloverTask != null;

    /// <summary>
    /// Yields null instead of the game driver when the vehicle is gone or its driver is not
    /// available, so callers need only a null check.
    /// </summary>
    internal Ped Driver => !IsDriverAvailable ? null : Vehicle.Driver;

    internal bool IsDriverAvailable => Vehicle.Exists() && Vehicle.Driver.IsAvailable();

    internal bool IsCar => Vehicle.IsCar;

    internal Model Model => Vehicle.Model;

    internal StoppedVehicle(Vehicle vehicle)
    {
        Vehicle = vehicle;
        // Post-increment: if the index is 5, this vehicle gets id 5 and the next wrapper gets 6.
        _id = Helper.GlobalIdIndex++;
        SetBlip();
    }

    /// <summary>
    /// Expects the vehicle to have a driver, since both branches hand Vehicle.Driver straight to
    /// the task.
    /// </summary>
    internal void Pullover(bool follow)
    {
        if (follow)
        {
            PulloverTask = new(EVehiclePulloverTaskType.Follow);
            NativeFunctions.TaskFollowVehicle(Vehicle.Driver, Vehicle, Helper.MainPlayer, 2f, (VehicleDrivingFlags)695, 6);
            BasicUI.DisplayLoadingMessage(PRSettingsHolder.LSettings.VehicleFollowInProgress, true);
            Game.DisplayNotification(PRSettingsHolder.LSettings.VehicleFollowStopInfo);
        }
        else
        {
            PulloverTask = new(EVehiclePulloverTaskType.Roadside);
            // Passes 30_000 as the park task's time limit and registers EndPullover as the
            // callback for when the task finishes or times out.
            Functions.StartTaskParkVehicle(Vehicle.Driver, 30_000, EndPullover);
            BasicUI.DisplayLoadingMessage(PRSettingsHolder.LSettings.VehiclePulloverInProgress, true);
        }
    }

    internal void StopVehicle()
    {
        if (Driver == null)
        {
            return;
        }
        
        // Hazard lights come on only for some stops, as chosen by Helper.GetRandomChance(75).
        if (Helper.GetRandomChance(75))
        {
            Driver.CurrentVehicle.SetHazardLights(true);
        }

        Driver.Tasks.PerformDrivingManeuver((VehicleManeuver)27);
    }

    internal void EndPulloverFollow()
    {
        // Does nothing unless a Follow-mode pullover is active, so a roadside pullover is left to
        // its own callback.
        if (!IsPullingOver || PulloverTask.Value.Type != EVehiclePulloverTaskType.Follow)
        {
            return;
        }

        if (!IsDriverAvailable)
        {
            BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.PedDied);
            return;
        }

        if (!Vehicle.Exists())
        {
            BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.VehiclePulloverFailed);
            return;
        }

        // Cleared first, so IsPullingOver already reads false for StopVehicle and the menu refresh
        // that follow.
        PulloverTask = null;
        StopVehicle();
        BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.VehiclePulloverResult);
        if (VehicleStopMenu.SuspectVehicle == this)
        {
            VehicleStopMenu.Instance.SetMenuItemsState();
        }
    }

    /// <summary>
    /// Callback for the roadside park task. Unlike the follow path, it does not call StopVehicle.
    /// On either early return PulloverTask stays set, so IsPullingOver remains true.
    /// </summary>
    private void EndPullover(object sender, Ped driver, bool successful, bool hasTimedOut)
    {
        if (!driver.IsAvailable())
        {
            BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.PedDied);
            return;
        }

        if (!Vehicle.Exists())
        {
            BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.VehiclePulloverFailed);
            return;
        }

        PulloverTask = null;
        BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.VehiclePulloverResult);
        if (VehicleStopMenu.SuspectVehicle == this)
        {
            VehicleStopMenu.Instance.SetMenuItemsState();
        }
    }

    private void SetBlip()
    {
        // If a blip already exists it is kept and only restyled; otherwise a new one is attached
        // to the vehicle.
        if (!Blip.Exists())
        {
            Blip = new(Vehicle);
        }

        Blip.Sprite = (BlipSprite)225;
        Blip.Color = Color.Orange;
        Blip.Scale = 0.925f;
    }

    public override string ToString() => $"{Vehicle.Model.Name} (Id: {_id})";

    #region Casting

    /// <summary>
    /// Both conversions dereference value, so converting a null wrapper throws.
    /// </summary>
    public static implicit operator Vehicle(StoppedVehicle value) => value.Vehicle;

    public static implicit operator Vector3(StoppedVehicle value) => value.Vehicle.Position;

    #endregion

    #region Position

    public float DistanceTo(Vector3 position) => Vehicle.DistanceTo(position);

    public float DistanceTo(ISpatial spatialObject) => Vehicle.DistanceTo(spatialObject);

    public float DistanceTo2D(Vector3 position) => Vehicle.DistanceTo2D(position);

    public float DistanceTo2D(ISpatial spatialObject) => Vehicle.DistanceTo2D(spatialObject);

    public float TravelDistanceTo(Vector3 position) => Vehicle.TravelDistanceTo(position);

    public float TravelDistanceTo(ISpatial spatialObject) => Vehicle.TravelDistanceTo(spatialObject);

    public Vector3 Position
    {
        get => Vehicle.Position;
        set => Vehicle.Position = value;
    }

    #endregion

    #region Nested

    /// <summary>
    /// Stored as a nullable in PulloverTask; having a value is what marks a pullover as active.
    /// </summary>
    internal struct VehiclePulloverTask
    {
        internal readonly EVehiclePulloverTaskType Type;

        internal VehiclePulloverTask(EVehiclePulloverTaskType type)
        {
            Type = type;
        }
    }

    internal enum EVehiclePulloverTaskType
    {
        Follow,
        Roadside
    }

    #endregion
}

internal static class StoppedVehicleExtensions
{
    /// <summary>
    /// Returns false for a null wrapper or when the game vehicle no longer exists.
    /// </summary>
    internal static bool Exists(this StoppedVehicle stoppedVehicle) => stoppedVehicle != null && stoppedVehicle.Vehicle.Exists();
}
#pragma warning restore S2930
