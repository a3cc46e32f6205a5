/*
 * Keeps stopped vehicles in a dictionary, and MaxStoppedVehiclesReached reports when it holds
 * three. A background fiber checks every entry each frame. StopVehicle registers a vehicle, makes
 * it and its occupants persistent, and raises the stopped event. ReleaseStoppedVehicle turns off
 * indicators, removes the blip, drops persistence and ends a follow task. It only queues the
 * vehicle in VehiclesToDelete, and Process removes queued vehicles from the dictionary after
 * enumerating it. Clear releases everything and aborts the fiber.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets.VehicleAttributes;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using Rage;

namespace PolicingRedefined.Interaction.Modules.VehicleStop;

internal static class VehicleStopController
{
    /// <summary>
    /// A squared distance of 160000, which is 400 units, compared with DistanceSquared.
    /// </summary>
    private const float DefaultMaxDistSq = 40000f * 4f;

    internal static readonly List<Vehicle> IgnoredVehicles = [];
    private static readonly List<Vehicle> VehiclesToDelete = new(MaxStoppedVehicles);

    internal static readonly Dictionary<Vehicle, StoppedVehicle> StoppedVehicles = new(MaxStoppedVehicles);

    internal const int MaxStoppedVehicles = 3;

    /// <summary>
    /// Uses ==, and StopVehicle does not check this flag.
    /// </summary>
    internal static bool MaxStoppedVehiclesReached => StoppedVehicles.Count == MaxStoppedVehicles;

    private static GameFiber _process;

    internal static void Initialize()
    {
        Logger.LogDebug("Initialized: " + nameof(VehicleStopController) + ".");

        _process = GameFiber.StartNew(Process, nameof(VehicleStopController) + "."+ nameof(Process));
    }

    internal static void Clear()
    {
        ReleaseAllStoppedVehicles();

        Logger.LogDebug(nameof(VehicleStopController) + ": Cleared.");

        _process.AbortSafe();
    }

    private static void Process()
    {
        try
        {
            while (EntryPoint.IsOnDuty)
            {
                // Yields first, so the continue on the player-dead path still waits a frame each
                // loop.
                GameFiber.Yield();

                if (Helper.IsMainPlayerDead)
                {
                    if (StoppedVehicles.Count != 0)
                    {
                        // Releases every vehicle and empties both collections while the player is
                        // dead.
                        ReleaseAllStoppedVehicles();
                    }

                    continue;
                }

                if (StoppedVehicles.Count != 0)
                {
                    foreach (var stoppedVeh in StoppedVehicles.Values)
                    {
                        if (VehiclesToDelete.Contains(stoppedVeh.Vehicle)) continue; // released since the last frame

                        var wasReleased = false;

                        //The driver is broken for whatever reason/dead.
                        if (!stoppedVeh.Exists() || stoppedVeh.IsDriverAvailable == false ||
                            Helper.MainPlayer.DistanceSquared(stoppedVeh.Position) > DefaultMaxDistSq)
                        {
                            // Uses the default dismiss true, so the vehicle and occupants stop
                            // being persistent.
                            ReleaseStoppedVehicle(stoppedVeh);
                            wasReleased = true;
                        }
                        else if (PursuitHelper.IsPursuitActive && stoppedVeh.Vehicle.Occupants.Any(Functions.IsPedInPursuit))
                        {
                            // Keeps persistence, because the occupants are now part of a pursuit.
                            ReleaseStoppedVehicle(stoppedVeh, false);
                            wasReleased = true;
                        }
                        else if (Functions.GetCurrentPullover() != null)
                        {
                            // Releases this entry only when the current pullover vehicle is itself
                            // stopped. For example, with stopped vehicles A and B and a pullover
                            // on A, both A and B are released in the same pass. A pullover of a
                            // vehicle that is not stopped releases nothing.
                            if (TrafficStopController.PulloverVehicle.Check() && TrafficStopController.PulloverVehicle.IsVehicleStopped())
                            {
                                ReleaseStoppedVehicle(stoppedVeh, false);
                                wasReleased = true; //Not really an issue for this to be here.
                            }
                        }
                        else if (!stoppedVeh.IsPullingOver && !stoppedVeh.Driver.GetIsTaskActive(Task.PULL_OVER_VEHICLE)) //Could be disfunctional. Basic way to detect if another plugin used the pull-over task.
                        {
                            // Reissues the stop when the vehicle is neither pulling over nor
                            // running the pull-over task.
                            stoppedVeh.StopVehicle();
                        }

                        // Closes the menu only if it is showing the vehicle just released.
                        if (wasReleased && VehicleStopMenu.SuspectVehicle == stoppedVeh)
                        {
                            VehicleStopMenu.Instance.Close();
                        }
                    }

                    // Deferred removal, run after the foreach has finished, so the dictionary is
                    // not changed while it is being enumerated.
                    if (VehiclesToDelete.Count != 0)
                    {
                        foreach (var stoppedVeh in VehiclesToDelete)
                        {
                            StoppedVehicles.Remove(stoppedVeh);
                        }

                        VehiclesToDelete.Clear();
                    }
                }
            }
        }
        catch (ThreadAbortException)
        {
            //Ignore
        }
        catch(Exception e)
        {
            Logger.LogException(e, nameof(VehicleStopController) + ".cs: " + nameof(Process));
            BasicUI.DisplayErrorNotification();
        }
    }

    internal static StoppedVehicle StopVehicle(Vehicle vehicle)
    {
        // A vehicle that is already stopped returns its existing entry, without being stopped
        // again or raising the event.
        var stoppedVeh = vehicle.AsStoppedVehicle();
        if (stoppedVeh != null)
        {
            Logger.LogWarn($"Vehicle {vehicle.Model.Name} ({vehicle.Handle}) is already stopped. Returning instance.");
            return stoppedVeh;
        }

        SetPersistent(vehicle);

        stoppedVeh = new StoppedVehicle(vehicle);
        stoppedVeh.StopVehicle();

        StoppedVehicles[vehicle] = stoppedVeh;

        if(!VehicleRuntimeDataController.HasVehicleRuntimeData(vehicle)) VehicleRuntimeDataController.GenerateAndRegisterVehicleRuntimeData(vehicle);

        API.EventsAPI.InvokeVehicleStoppedEvent(vehicle);

        return stoppedVeh;
    }

    internal static void ReleaseStoppedVehicle(StoppedVehicle stoppedVehicle, bool dismiss = true, bool keepTasks = false)
    {
        // Queued rather than removed, so this can run inside Process's loop. A vehicle released
        // elsewhere stays in StoppedVehicles, and IsVehicleStopped stays true, until the next
        // Process pass removes it.
        VehiclesToDelete.Add(stoppedVehicle.Vehicle);

        if (stoppedVehicle.Exists()) stoppedVehicle.Vehicle.IndicatorLightsStatus = VehicleIndicatorLightsStatus.AllOff;

        if (stoppedVehicle.Blip.Check())
        {
            stoppedVehicle.Blip.Delete();
        }

        if (dismiss && stoppedVehicle.Exists())
        {
            SetPersistent(stoppedVehicle, false, keepTasks);
        }

        if (stoppedVehicle.IsPullingOver)
        {
            stoppedVehicle.EndPulloverFollow();
        }

        Logger.LogDebug($"Released stopped vehicle: {stoppedVehicle}.");
    }

    private static void ReleaseAllStoppedVehicles()
    {
        // Iterates a copy, then clears both collections directly. The queue entries just added are
        // already gone from the dictionary.
        foreach (var vehicle in StoppedVehicles.Values.ToArray())
        {
            ReleaseStoppedVehicle(vehicle);
        }

        StoppedVehicles.Clear();

        VehiclesToDelete.Clear();
    }

    internal static StoppedVehicle AsStoppedVehicle(this Vehicle vehicle)
    {
        return StoppedVehicles.TryGetValue(vehicle, out var stoppedVeh) ? stoppedVeh : null;
    }

    internal static bool IsVehicleStopped(this Vehicle vehicle)
    {
        // The null check comes first, because Dictionary.TryGetValue throws on a null key.
        return vehicle != null && vehicle.AsStoppedVehicle() != null;
    }

    internal static bool CanVehicleBeStopped(Vehicle vehicle)
    {
        return IgnoredVehicles.Contains(vehicle) == false;
    }

    private static void SetPersistent(Vehicle vehicle, bool state = true, bool keepTasks = false)
    {
        vehicle.IsPersistent = state;
        foreach (var occ in vehicle.Occupants)
        {
            // KeepTasks is only ever set to true here; passing false never resets it.
            if (keepTasks) occ.KeepTasks = true;
            occ.SetPersistent(state);
        }
    }
}
