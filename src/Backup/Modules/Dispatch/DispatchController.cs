using LSPD_First_Response.Mod.API;
using Rage;
using PolicingRedefined.Backup.Customization;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Core;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using PolicingRedefined.Settings;
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using DistanceExtensions = PolicingRedefined.Engine.Utility.Extensions.DistanceExtensions;
using DamageExtensions = DamageTrackerLib.DamageExtensions;
using PedExtensions = PolicingRedefined.Engine.Utility.Extensions.PedExtensions;
using VectorExtensions = PolicingRedefined.Engine.Utility.Extensions.VectorExtensions;

namespace PolicingRedefined.Backup.Modules.Dispatch;
internal static class DispatchController
{
    /// <summary>
    /// Traffic-stop units that are still on their way. In this file a unit is only taken out of
    /// this list, when RespondToTrafficStop succeeds while a stop is still active, and the list is
    /// emptied by ClearTrafficStop.
    /// </summary>
    internal static readonly List<BackupUnit> RespondingTrafficStopBackup = new();
    /// <summary>
    /// Units that have reached the current traffic stop. A unit is added only if its
    /// RespondToTrafficStop task succeeded and a stop was still active at that moment, so a unit
    /// that arrives after the stop has ended is never listed here.
    /// </summary>
    internal static readonly List<BackupUnit> ActiveTrafficStopBackup = new();
    /// <summary>
    /// Holds two ped slots for the current traffic stop. Both are reset to null by
    /// ClearTrafficStop, so after a pullover ends or all units are dismissed neither slot refers to
    /// an old ped.
    /// </summary>
    internal static readonly Ped?[] GuardedTrafficStopPeds = new Ped?[2];

    /// <summary>
    /// Squared distance (90 × 90) used in ContinueAfterInterruption. If the driver is farther than
    /// 90 units from the destination after an interruption, the unit is sent on again; otherwise it
    /// counts as arrived. Comparing squared values avoids a square root.
    /// </summary>
    private const float ContinueDispatchReqDistSq = 8100f;
    /// <summary>
    /// Squared distance (60 × 60) between a unit's driver and its vehicle. If they are farther
    /// apart than this when a dispatch resumes, the unit is dismissed instead of being sent on
    /// again.
    /// </summary>
    private const float ContinueDispatchVehDistSq = 3600f;
    /// <summary>
    /// Arrival threshold passed to ForwardDispatch for panic units, which also use useRoadSide
    /// false. Only special unit definitions pass it on; the built-in unit names in ForwardDispatch
    /// always use RespondToPosition.DefaultThreshold.
    /// </summary>
    private const float PanicThreshold = 35f;

    /// <summary>
    /// Running number for autopsy report titles. It is pre-incremented, so the first report after a
    /// reset is numbered 1. It keeps counting across calls to CreateAutopsyReportSchedule and goes
    /// back to 0 only in Clear.
    /// </summary>
    private static int _autopsyCount;

    /// <summary>
    /// Subscribes to the pullover-ended event so the traffic-stop lists are reset when a stop ends.
    /// Pair it with Clear; each extra call adds one more subscription.
    /// </summary>
    internal static void Initialize()
    {
        Events.OnPulloverEnded += Events_OnPulloverEnded;
    }
    internal static void Clear()
    {
        Events.OnPulloverEnded -= Events_OnPulloverEnded;
        // Clear does not empty the traffic-stop lists or the guarded peds; only the event handler
        // and DismissAllBackupUnits do that.
        _autopsyCount = 0;
    }

    /// <summary>
    /// Dismisses every active unit on a new fiber and then resets the traffic-stop state. force
    /// removes the exemptions for prisoner transports and for tow trucks that still have a vehicle
    /// to tow, and it is also passed to each unit's DismissAndCruise.
    /// </summary>
    internal static void DismissAllBackupUnits(bool viaApi = false, bool force = false)
    {
        GameFiber.StartNew(() =>
        {
            Logger.LogDebug($"DispatchController: Dismissing all {BackupController.ActiveUnits.Count} active units (ViaApi: {viaApi}).");

            // Code that dismiss backup does not trigger `OnPulloverEnded` event...
            InputController.StopFastDispatchProcess();

            // The loop runs from the end of the list, so if a dismissed unit is removed from
            // ActiveUnits during the loop, the units not yet visited keep their indices.
            for(int i = BackupController.ActiveUnits.Count - 1; i >= 0; i--)
            {
                BackupUnit unit = BackupController.ActiveUnits[i];

                // Partner units are skipped in every case, even when force is set.
                if(unit is PartnerUnit)
                    continue;

                // Without force, a prisoner transport is kept, and so is a tow unit that has a
                // VehicleToTow. A tow unit whose VehicleToTow is null is dismissed like any other
                // unit.
                if(!force && unit is PrisonerTransportUnit or TowUnit { VehicleToTow: not null })
                    continue;

                unit.DismissAndCruise(false, force);
            }

            // The responding list, the active list and the guarded peds are emptied after the
            // loop, so a later stop starts with nothing left over.
            ClearTrafficStop();
        }, $"{nameof(DispatchController)}.{nameof(DismissAllBackupUnits)}");
    }

    /// <summary>
    /// Entry point for a request aimed at the player. It plays the request cue, then calls the full
    /// overload at the player's current position with toPlayer true. If the response is later
    /// interrupted, the continuation targets the player's new position instead of this one.
    /// </summary>
    internal static void DispatchPatrolToPosition(string patrolType, EBackupResponseCode responseCode)
    {
        GameFiber.StartNew(() =>
        {
            DispatchVisualController.PlayDispatchRequest(responseCode, "PR_UnitPolice");
            DispatchPatrolToPosition(patrolType, Helper.MainPlayer.Position, responseCode, true);
        }, $"{nameof(DispatchPatrolToPosition)}: {responseCode}");
    }
    /// <summary>
    /// Sends a patrol unit to a position and waits for it on a fiber. A valid existingUnit is
    /// reused; ContinueAfterInterruption uses this to send an interrupted unit on again.
    /// useRoadSide picks the stopping rule: on the road side by response code, or within threshold
    /// of the exact point.
    /// </summary>
    internal static void DispatchPatrolToPosition(string patrolType, Vector3 position, EBackupResponseCode responseCode, bool toPlayer = false,
        BasePatrolUnit? existingUnit = null, bool useRoadSide = true, float threshold = RespondToPosition.DefaultThreshold)
    {
        GameFiber.StartNew(() =>
        {
            // Fiber aborts are ignored without logging; any other exception is logged and the
            // player sees an error notification.
            try
            {
                BasePatrolUnit patrolUnit;
                RespondToPosition respondTask;

                // An existingUnit that is no longer valid is ignored and a fresh unit is spawned.
                if(existingUnit is not null && existingUnit.IsValid)
                {
                    patrolUnit = existingUnit;
                }
                else
                {
                    LogUnitCreation(position);
                    // During a pursuit the unit spawns ahead of the player and useAroundPos is
                    // false. Otherwise it spawns relative to the destination itself and
                    // useAroundPos is true.
                    patrolUnit = new BasePatrolUnit(GetPoliceUnitSpawn(position, out var useAroundPos), patrolType, useAroundPos);
                }

                // The unit is registered as dispatched before its task starts;
                // ContinueAfterTaskResult takes it off that registry once the task returns.
                InputController.AddDispatchedUnit(patrolUnit, position, InputController.EDispatchType.Default, useRoadSide);
                Logger.LogDebug($"{nameof(DispatchController)}: Dispatching {patrolUnit} to position [{position}] (Response: {responseCode}).");

                respondTask = useRoadSide ? RespondToPosition.FromResponseCode(position, responseCode)
                    : RespondToPosition.WithThreshold(position, responseCode, threshold);
                // This call blocks the fiber until the response task ends, so the status checks
                // that follow see the final outcome.
                patrolUnit.TaskManager.StartTask(respondTask, true);

                // A false result means the unit was dismissed, was sent on again on another fiber,
                // or ended with a status that is not handled. In all of these cases this fiber
                // stops here.
                if(!ContinueAfterTaskResult(patrolUnit, patrolType, position, responseCode, toPlayer, useRoadSide))
                    return;

                Logger.LogDebug($"{nameof(DispatchController)}: {patrolUnit} arrived at position [{position}].");
                // The crew leaves the vehicle only after the task succeeded, after a fast-dispatch
                // interruption, or after a continuation that found the driver already within 90
                // units of the target.
                patrolUnit.TaskManager.StartTask(new LeaveVehicle());
            }
            catch(ThreadAbortException) { }
            catch(Exception ex)
            {
                Logger.LogException(ex, $"{nameof(DispatchController)}.cs: {nameof(DispatchPatrolToPosition)}");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(DispatchPatrolToPosition)}: {responseCode}");
    }

    /// <summary>
    /// Sends a patrol unit to the active traffic stop. playRequest lets a caller skip the request
    /// cue. The unit is created from its type alone, without a spawn position, unlike the
    /// position-based overloads.
    /// </summary>
    internal static void DispatchPatrolToTrafficStop(string patrolType, EBackupResponseCode responseCode, bool playRequest = true)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                if(playRequest)
                {
                    DispatchVisualController.PlayDispatchRequest(responseCode, "PR_UnitPolice");
                }

                // The check runs after the cue has played, so the request is still heard when no
                // stop is active; the method then returns without creating a unit.
                if(!TrafficStopHelper.IsAnyActive)
                {
                    Logger.LogDebug($"{nameof(DispatchController)}: Could not create traffic stop unit because no traffic stop is active.");
                    return;
                }

                Logger.LogDebug($"{nameof(DispatchController)}: Creating unit for traffic stop.");
                BasePatrolUnit patrolUnit = new(patrolType);

                // Traffic-stop units are registered with Vector3.Zero and the TrafficStop dispatch
                // type instead of a target position, and never use road-side stopping.
                InputController.AddDispatchedUnit(patrolUnit, Vector3.Zero, InputController.EDispatchType.TrafficStop, false);
                Logger.LogDebug($"{nameof(DispatchController)}: Dispatching {patrolUnit} to traffic stop (Response: {responseCode}).");

                patrolUnit.TaskManager.StartTask(new RespondToTrafficStop(responseCode), true);

                // On success the unit moves from the responding list to the active list, but only
                // if the stop is still running. On any other outcome, ContinueAfterTaskResult
                // handles the interruption, using a point 5 units around the player as the target.
                // Unless it returns false, both paths go on to FinishTrafficStopUnitDispatch.
                if(patrolUnit.TaskManager.HasLastTaskSucceeded)
                {
                    if(TrafficStopHelper.IsAnyActive)
                    {
                        RespondingTrafficStopBackup.Remove(patrolUnit);
                        ActiveTrafficStopBackup.Add(patrolUnit);
                    }
                }
                else if(!ContinueAfterTaskResult(patrolUnit, patrolType, Helper.MainPlayer.Position.Around2D(5f), responseCode, true, true))
                {
                    return;
                }

                // Task was a success haven't interrupted (continued or not)
                FinishTrafficStopUnitDispatch(patrolUnit);
            }
            catch(ThreadAbortException) { }
            catch(Exception ex)
            {
                Logger.LogException(ex, $"{nameof(DispatchController)}.cs: {nameof(DispatchPatrolToTrafficStop)}");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(DispatchPatrolToTrafficStop)}: {responseCode}");
    }

    /// <summary>
    /// Tow-truck request at the player's position. useRoadSide is false here, so the truck stops
    /// within the default threshold of the point instead of on the road side.
    /// </summary>
    internal static void DispatchTowTruckToPosition(ETowTruckType towType, EBackupResponseCode responseCode)
    {
        GameFiber.StartNew(() =>
        {
            DispatchVisualController.PlayDispatchRequest(responseCode, "PR_UnitTowTruck");
            DispatchTowTruckToPosition(Helper.MainPlayer.Position, towType, responseCode, false);
        }, $"{nameof(DispatchTowTruckToPosition)}: {responseCode}");
    }
    /// <summary>
    /// Sends a tow truck to a position without giving it a vehicle to tow. leaveVehicle is false,
    /// so the crew stays in the truck after arriving.
    /// </summary>
    internal static void DispatchTowTruckToPosition(Vector3 position, ETowTruckType towType, EBackupResponseCode responseCode, bool useRoadSide = false)
    {
        GameFiber.StartNew(() =>
        {
            LogUnitCreation(position);
            TowUnit unit = new(towType);

            DispatchUnitToPosition(unit, position, responseCode, useRoadSide, false);
        }, $"{nameof(DispatchTowTruckToPosition)}: {responseCode}");
    }
    /// <summary>
    /// Sends a tow truck to a position and has it tow veh. The target vehicle is checked at each
    /// wait, and the truck is sent cruising whenever the target disappears. The unit ends with
    /// DismissAndCruise on every path except when its response task fails; in that case
    /// Dismiss(true) is called.
    /// </summary>
    internal static void DispatchTowTruckToPositionAndTowVehicle(Vector3 position, ETowTruckType towType, EBackupResponseCode responseCode, Vehicle veh)
    {
        GameFiber.StartNew(() =>
        {
            LogUnitCreation(position);
            DispatchVisualController.PlayDispatchRequest(responseCode, "PR_UnitTowTruck");
            TowUnit towUnit = new(towType)
            {
                VehicleToTow = veh
            };

            InputController.AddDispatchedUnit(towUnit, position, InputController.EDispatchType.Default, false);
            Logger.LogDebug($"{nameof(DispatchController)}: Dispatching {towUnit} to position [{position}] (Response: {responseCode}).");

            // Uses the threshold approach to the exact point, not the road-side one, so the truck
            // gets close to the vehicle's position.
            RespondToPosition task = RespondToPosition.WithThreshold(position, responseCode, RespondToPosition.DefaultThreshold);

            // Passing false starts the task without waiting for it, so this fiber can stop waiting
            // as soon as either the task ends or veh stops existing.
            towUnit.TaskManager.StartTask(task, false);
            GameFiber.WaitWhile(() => veh.Exists() && task.IsActive);

            // The truck leaves the dispatch registry however the wait ended, before any of the
            // outcome checks below.
            InputController.RemoveDispatchedUnit(towUnit);

            // Checked first: a failed response dismisses the truck outright. A wait that ended
            // only because veh vanished is caught by the next check instead.
            if(towUnit.TaskManager.HasLastTaskFailed)
            {
                Logger.LogWarn($"{nameof(DispatchController)}: {towUnit} could not be dispatched.");
                towUnit.Dismiss(true);

                return;
            }

            if(!veh.Exists())
            {
                Logger.LogWarn($"{nameof(DispatchController)}: The vehicle to tow by {towUnit} ceased to exist.");
                towUnit.DismissAndCruise();

                BasicUI.DisplayNotification("~b~" + PRSettingsHolder.LSettings.BackupTowUnit,
                    PRSettingsHolder.LSettings.BackupTowUnitFailedVehicle);

                return;
            }

            // Waits for the truck to slow to 0.5 or below, for up to 30 000 ms. It also stops
            // waiting if either vehicle disappears, which the next check handles.
            GameFiber.WaitUntil(() => !towUnit.Vehicle.Exists() || !veh.Exists() || towUnit.Vehicle.Entity.Speed <= 0.5f, 30000);

            if(!veh.Exists() || !towUnit.IsValid)
            {
                Logger.LogDebug($"{nameof(DispatchController)}: Either the vehicle to tow or {towUnit} ceased to exist. #1");

                if(!veh.Exists())
                {
                    BasicUI.DisplayNotification("~b~" + PRSettingsHolder.LSettings.BackupTowUnit,
                    PRSettingsHolder.LSettings.BackupTowUnitFailedVehicle);
                }

                towUnit.DismissAndCruise();
                return;
            }

            // After the truck has stopped, a further 5000 ms pause, then the same existence checks
            // run again, because either entity may have gone during the pause.
            GameFiber.Wait(5000);

            if(!veh.Exists() || !towUnit.IsValid)
            {
                Logger.LogDebug($"{nameof(DispatchController)}: Either the vehicle to tow or {towUnit} ceased to exist. #2");

                if(!veh.Exists())
                {
                    BasicUI.DisplayNotification("~b~" + PRSettingsHolder.LSettings.BackupTowUnit,
                    PRSettingsHolder.LSettings.BackupTowUnitFailedVehicle);
                }

                towUnit.DismissAndCruise();
                return;
            }

            Logger.LogDebug($"{nameof(DispatchController)}: {towUnit} arrived at position [{position}].");
            // The tow task blocks until it ends. Its outcome is only logged, and the truck is sent
            // cruising whether or not the vehicle was attached.
            towUnit.TaskManager.StartTask(new TowVehicle(veh), true);
            Logger.LogDebug(towUnit.TaskManager.HasLastTaskFailed
                ? $"{nameof(DispatchController)}: {towUnit} could not tow vehicle."
                : $"{nameof(DispatchController)}: {towUnit} attached vehicle to tow.");

            towUnit.DismissAndCruise();

        }, $"{nameof(DispatchTowTruckToPositionAndTowVehicle)}: {responseCode}");
    }

    /// <summary>
    /// Sends a prisoner transport to collect suspect. At most one transport is created per suspect,
    /// guarded by the ped's runtime data. The driver then puts the suspect into the transport
    /// vehicle and the unit leaves, or it is removed if that fails.
    /// </summary>
    internal static void DispatchPrisonerTransportToSuspect(Ped suspect, EBackupResponseCode responseCode = EBackupResponseCode.Code1, bool playRequest = true)
    {
        GameFiber.StartNew(() =>
        {
            PedRuntimeData? suspectData = null;
            try
            {
                suspectData = PedRuntimeDataController.GetPedRuntimeData(suspect);

                // Refuses if a transport is already being created for this suspect or a valid one
                // is already assigned. In that case the request cue is never played.
                if(suspectData.CreatingTransportUnit || suspectData.AssociatedTransportUnit is { IsValid: true })
                {
                    BasicUI.DisplayNotification("~b~" + PRSettingsHolder.LSettings.BackupPrisonerTransport,
                        PRSettingsHolder.LSettings.BackupPrisonerTransportExistsForSuspect);

                    Logger.LogWarn($"{nameof(DispatchController)}: Could not dispatch prisoner transport to suspect. #1");

                    return;
                }
                // Set before any waiting, so a second request made meanwhile is refused. The
                // finally block clears it on every exit, including the early returns inside the
                // try.
                suspectData.CreatingTransportUnit = true;

                if(playRequest)
                {
                    DispatchVisualController.PlayDispatchRequest(responseCode, "PR_UnitPrisonerTransport");
                }

                // A suspect who is not available after the cue ends the request with a failure
                // notification, before any unit is created.
                if(!suspect.IsAvailable())
                {
                    BasicUI.DisplayNotification("~b~" + PRSettingsHolder.LSettings.BackupPrisonerTransport,
                        PRSettingsHolder.LSettings.BackupPrisonerTransportFailedEntities);

                    Logger.LogWarn($"{nameof(DispatchController)}: Could not dispatch prisoner transport to suspect. #2");

                    return;
                }

                // Create unit
                Vector3 position = suspect.Position;
                LogUnitCreation(position);

                // The unit is built from the suspect, and the position is taken once. If the
                // suspect moves during the response, the unit still drives to the original spot.
                PrisonerTransportUnit unit = new(suspect);

                // leaveVehicle is true, so the crew is already out when the driver starts the next
                // step. On failure the unit has already been dismissed by DispatchUnitToPosition.
                if(!DispatchUnitToPosition(unit, position, responseCode, false, true))
                    return;

                // This is safe to begin because Dispatch is interrupted in pursuits
                // (beginning completely over)
                BackupPed driver = unit.Peds[0];
                // The first ped of the unit acts as the driver. The task blocks until the suspect
                // has been put in the vehicle or the attempt has failed.
                driver.TaskManager.StartTask(new PutSuspectIntoVehicle(suspect, unit.Vehicle.Entity), true);

                if(driver.TaskManager.HasLastTaskFailed)
                {
                    Logger.LogWarn($"{nameof(DispatchController)}: {driver} could not put suspect into transport vehicle.");
                    unit.DismissAndCruise();

                    return;
                }

                // Should drive
                if(driver.IsAvailable())
                {
                    // The crew returning to the vehicle counts as a success only if the driver is
                    // still available and ends up in a vehicle; only then is the unit sent
                    // cruising.
                    unit.TaskManager.StartTask(new ReturnToVehicle(null, false, false), true);

                    if(driver.IsAvailable() && driver.CurrentVehicle.Exists())
                    {
                        unit.DismissAndCruise();
                        return;
                    }
                }

                // Something went wrong when putting or driving the suspect to the police station (wait, then delete unit...)
                unit.Dismiss(true);
            }
            catch(ThreadAbortException)
            {
                // When the fiber is aborted, the suspect's assigned transport is cleared, so a new
                // transport can be requested for this suspect later.
                if(suspectData != null)
                    suspectData.AssociatedTransportUnit = null;
            }
            catch(Exception ex)
            {
                Logger.LogException(ex, $"{nameof(DispatchController)}.cs: {nameof(DispatchPrisonerTransportToSuspect)}");
                BasicUI.DisplayErrorNotification();

                if(suspectData != null)
                    suspectData.AssociatedTransportUnit = null;
            }
            finally
            {
                // Reset on every exit, so a failed or aborted attempt never blocks a later request
                // for the same suspect.
                if(suspectData != null)
                    suspectData.CreatingTransportUnit = false;
            }
        }, $"{nameof(DispatchPrisonerTransportToSuspect)}: {responseCode}");
    }

    /// <summary>
    /// Fire-truck request at the player's position, using road-side stopping by default.
    /// </summary>
    internal static void DispatchFireTruckToPosition(string fdType, EBackupResponseCode responseCode)
    {
        GameFiber.StartNew(() =>
        {
            DispatchVisualController.PlayDispatchRequest(responseCode, "PR_UnitFire");
            DispatchFireTruckToPosition(fdType, Helper.MainPlayer.Position, responseCode);
        }, $"{nameof(DispatchFireTruckToPosition)}: {responseCode}");
    }
    /// <summary>
    /// The crew stays in the truck (leaveVehicle false). Fire scanning is switched on only after
    /// the unit has arrived; a failed response returns first, with the unit dismissed.
    /// </summary>
    internal static void DispatchFireTruckToPosition(string fdType, Vector3 position, EBackupResponseCode responseCode, bool useRoadSide = true)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                LogUnitCreation(position);
                FireUnit unit = new(fdType);

                if(!DispatchUnitToPosition(unit, position, responseCode, useRoadSide, false))
                    return;

                unit.IsFireScanningEnabled = true;
            }
            catch(ThreadAbortException) { }
            catch(Exception ex)
            {
                Logger.LogException(ex, $"{nameof(DispatchController)}.cs: {nameof(DispatchFireTruckToPosition)}");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(DispatchFireTruckToPosition)}: {responseCode}");
    }

    /// <summary>
    /// Creates a police helicopter of the given type and attaches it to the pursuit. Unlike ground
    /// units, there is no response code, no task-status check and no error handling here.
    /// </summary>
    internal static void DispatchAirUnitToPursuit(string heliType, bool playRequest = true)
    {
        GameFiber.StartNew(() =>
        {
            if(playRequest)
            {
                DispatchVisualController.PlayDispatchRequestAir();
            }

            Logger.LogDebug($"{nameof(DispatchController)}: Creating air unit (Type: {heliType}).");
            PoliceHelicopter unit = new(heliType);

            Logger.LogDebug($"{nameof(DispatchController)}: Dispatching air unit to pursuit.");
            unit.AttachToPursuit();
        }, $"{nameof(DispatchAirUnitToPursuit)}");
    }

    /// <summary>
    /// Ambulance request at the player's position.
    /// </summary>
    internal static void DispatchEMSToPosition(string ambulanceType, EBackupResponseCode responseCode)
    {
        GameFiber.StartNew(() =>
        {
            DispatchVisualController.PlayDispatchRequest(responseCode, "PR_UnitEMS");
            DispatchEMSToPosition(ambulanceType, Helper.MainPlayer.Position, responseCode);
        }, $"{nameof(DispatchEMSToPosition)}: {responseCode}");
    }
    /// <summary>
    /// The crew leaves the vehicle on arrival, then the unit starts scanning for patients. If the
    /// response failed, no scan starts.
    /// </summary>
    internal static void DispatchEMSToPosition(string ambulanceType, Vector3 position, EBackupResponseCode responseCode, bool useRoadSide = true)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                LogUnitCreation(position);
                EMSUnit unit = new(ambulanceType);

                if(!DispatchUnitToPosition(unit, position, responseCode, useRoadSide, true))
                    return;

                unit.ScanForPatients();
            }
            catch(ThreadAbortException) { }
            catch(Exception ex)
            {
                Logger.LogException(ex, $"{nameof(DispatchController)}.cs: {nameof(DispatchEMSToPosition)}");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(DispatchEMSToPosition)}: {responseCode}");
    }

    /// <summary>
    /// SWAT request at the player's position. The request cue gets no unit name and a true flag,
    /// unlike the other unit kinds. toPlayer is true so an interrupted response follows the player.
    /// </summary>
    internal static void DispatchSWATToPosition(string swatType, EBackupResponseCode responseCode)
    {
        GameFiber.StartNew(() =>
        {
            DispatchVisualController.PlayDispatchRequest(responseCode, null, true);
            DispatchSWATToPosition(swatType, Helper.MainPlayer.Position, responseCode, true);
        }, $"{nameof(DispatchSWATToPosition)}: {responseCode}");
    }
    /// <summary>
    /// Follows the same path as the patrol overload, with a SWATUnit. ContinueAfterTaskResult
    /// accepts it as a BasePatrolUnit. If the response resumes after an interruption, it goes
    /// through DispatchPatrolToPosition with this same unit as existingUnit.
    /// </summary>
    internal static void DispatchSWATToPosition(string swatType, Vector3 position, EBackupResponseCode responseCode, bool toPlayer = false,
        SWATUnit? existingUnit = null, bool useRoadSide = true, float threshold = RespondToPosition.DefaultThreshold)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                SWATUnit swatUnit;
                RespondToPosition respondTask;

                if(existingUnit is not null && existingUnit.IsValid)
                {
                    swatUnit = existingUnit;
                }
                else
                {
                    Logger.LogDebug($"{nameof(DispatchController)}: Creating unit to reach position [{position}].");
                    swatUnit = new SWATUnit(GetPoliceUnitSpawn(position, out var useAroundPos), swatType, useAroundPos);
                }

                InputController.AddDispatchedUnit(swatUnit, position, InputController.EDispatchType.Default, useRoadSide);
                Logger.LogDebug($"{nameof(DispatchController)}: Dispatching {swatUnit} to position [{position}] (Response: {responseCode}).");

                respondTask = useRoadSide ? RespondToPosition.FromResponseCode(position, responseCode)
                    : RespondToPosition.WithThreshold(position, responseCode, threshold);
                swatUnit.TaskManager.StartTask(respondTask, true);

                if(!ContinueAfterTaskResult(swatUnit, swatType, position, responseCode, toPlayer, useRoadSide))
                    return;

                Logger.LogDebug($"{nameof(DispatchController)}: {swatUnit} arrived at position [{position}].");
                swatUnit.TaskManager.StartTask(new LeaveVehicle());
            }
            catch(ThreadAbortException) { }
            catch(Exception ex)
            {
                Logger.LogException(ex, $"{nameof(DispatchController)}.cs: {nameof(DispatchSWATToPosition)}");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(DispatchSWATToPosition)}: {responseCode}");
    }

    /// <summary>
    /// SWAT version of the traffic-stop response. Unlike the patrol version, it always plays the
    /// request cue.
    /// </summary>
    internal static void DispatchSWATToTrafficStop(string swatType, EBackupResponseCode responseCode)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                DispatchVisualController.PlayDispatchRequest(responseCode, null, true);

                if(!TrafficStopHelper.IsAnyActive)
                {
                    Logger.LogDebug($"{nameof(DispatchController)}: Could not create traffic stop unit because no traffic stop is active.");
                    return;
                }

                Logger.LogDebug($"{nameof(DispatchController)}: Creating unit for traffic stop.");
                SWATUnit swatUnit = new(swatType);

                InputController.AddDispatchedUnit(swatUnit, Vector3.Zero, InputController.EDispatchType.TrafficStop, false);
                Logger.LogDebug($"{nameof(DispatchController)}: Dispatching {swatUnit} to traffic stop (Response: {responseCode}).");

                swatUnit.TaskManager.StartTask(new RespondToTrafficStop(responseCode), true);

                // The flow matches DispatchPatrolToTrafficStop: on success the unit moves to the
                // active list if the stop is still running; otherwise it goes through
                // ContinueAfterTaskResult toward a point 5 units around the player.
                if(swatUnit.TaskManager.HasLastTaskSucceeded)
                {
                    if(TrafficStopHelper.IsAnyActive)
                    {
                        RespondingTrafficStopBackup.Remove(swatUnit);
                        ActiveTrafficStopBackup.Add(swatUnit);
                    }
                }
                else if(!ContinueAfterTaskResult(swatUnit, swatType, Helper.MainPlayer.Position.Around2D(5f), responseCode, true, true))
                {
                    return;
                }

                // Task was a success haven't interrupted (continued or not)
                FinishTrafficStopUnitDispatch(swatUnit);
            }
            catch(ThreadAbortException) { }
            catch(Exception ex)
            {
                Logger.LogException(ex, $"{nameof(DispatchController)}.cs: {nameof(DispatchSWATToTrafficStop)}");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(DispatchSWATToTrafficStop)}: {responseCode}");
    }

    /// <summary>
    /// K9 patrol request at the player's position, using the police request cue.
    /// </summary>
    internal static void DispatchK9PatrolToPosition(string k9Type, EBackupResponseCode responseCode)
    {
        GameFiber.StartNew(() =>
        {
            DispatchVisualController.PlayDispatchRequest(responseCode, "PR_UnitPolice");
            DispatchK9PatrolToPosition(k9Type, Helper.MainPlayer.Position, responseCode, true);
        }, $"{nameof(DispatchK9PatrolToPosition)}: {responseCode}");
    }
    /// <summary>
    /// Follows the same path as the patrol overload, with a K9PatrolUnit. A resumed response is
    /// carried on by DispatchPatrolToPosition with the same unit.
    /// </summary>
    internal static void DispatchK9PatrolToPosition(string k9Type, Vector3 position, EBackupResponseCode responseCode,
        bool toPlayer = false, K9PatrolUnit? existingUnit = null, bool useRoadSide = true, float threshold = RespondToPosition.DefaultThreshold)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                K9PatrolUnit k9PatrolUnit;
                RespondToPosition respondTask;

                if(existingUnit is not null && existingUnit.IsValid)
                {
                    k9PatrolUnit = existingUnit;
                }
                else
                {
                    Logger.LogDebug($"{nameof(DispatchController)}: Creating unit to reach position [{position}].");
                    k9PatrolUnit = new K9PatrolUnit(GetPoliceUnitSpawn(position, out var useAroundPos), k9Type, useAroundPos);
                }

                InputController.AddDispatchedUnit(k9PatrolUnit, position, InputController.EDispatchType.Default, useRoadSide);
                Logger.LogDebug($"{nameof(DispatchController)}: Dispatching {k9PatrolUnit} to position [{position}] (Response: {responseCode}).");

                respondTask = useRoadSide ? RespondToPosition.FromResponseCode(position, responseCode)
                    : RespondToPosition.WithThreshold(position, responseCode, threshold);
                k9PatrolUnit.TaskManager.StartTask(respondTask, true);

                if(!ContinueAfterTaskResult(k9PatrolUnit, k9Type, position, responseCode, toPlayer, useRoadSide))
                    return;

                Logger.LogDebug($"{nameof(DispatchController)}: {k9PatrolUnit} arrived at position [{position}].");
                k9PatrolUnit.TaskManager.StartTask(new LeaveVehicle());
            }
            catch(ThreadAbortException) { }
            catch(Exception ex)
            {
                Logger.LogException(ex, $"{nameof(DispatchController)}.cs: {nameof(DispatchK9PatrolToPosition)}");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(DispatchK9PatrolToPosition)}: {responseCode}");
    }

    /// <summary>
    /// K9 version of the traffic-stop response. It always plays the police request cue, even when
    /// no stop is active and no unit is created.
    /// </summary>
    internal static void DispatchK9PatrolToTrafficStop(string patrolType, EBackupResponseCode responseCode)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                DispatchVisualController.PlayDispatchRequest(responseCode, "PR_UnitPolice");
                if(!TrafficStopHelper.IsAnyActive)
                {
                    Logger.LogDebug($"{nameof(DispatchController)}: Could not create k9 traffic stop unit because no traffic stop is active.");
                    return;
                }

                Logger.LogDebug($"{nameof(DispatchController)}: Creating k9 unit for traffic stop.");
                K9PatrolUnit k9PatrolUnit = new(patrolType);

                InputController.AddDispatchedUnit(k9PatrolUnit, Vector3.Zero, InputController.EDispatchType.TrafficStop, false);
                Logger.LogDebug($"{nameof(DispatchController)}: Dispatching {k9PatrolUnit} to traffic stop (Response: {responseCode}).");

                k9PatrolUnit.TaskManager.StartTask(new RespondToTrafficStop(responseCode), true);

                if(k9PatrolUnit.TaskManager.HasLastTaskSucceeded)
                {
                    if(TrafficStopHelper.IsAnyActive)
                    {
                        RespondingTrafficStopBackup.Remove(k9PatrolUnit);
                        ActiveTrafficStopBackup.Add(k9PatrolUnit);
                    }
                }
                else if(!ContinueAfterTaskResult(k9PatrolUnit, patrolType, Helper.MainPlayer.Position.Around2D(5f), responseCode, true, true))
                {
                    return;
                }

                // Task was a success haven't interrupted (continued or not)
                FinishTrafficStopUnitDispatch(k9PatrolUnit);
            }
            catch(ThreadAbortException) { }
            catch(Exception ex)
            {
                Logger.LogException(ex, $"{nameof(DispatchController)}.cs: {nameof(DispatchK9PatrolToTrafficStop)}");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(DispatchK9PatrolToTrafficStop)}: {responseCode}");
    }

    /// <summary>
    /// Coroner request at the player's position, using the generic request cue.
    /// </summary>
    internal static void DispatchCoronerToPosition(EBackupResponseCode responseCode)
    {
        GameFiber.StartNew(() =>
        {
            DispatchVisualController.PlayDispatchRequest(responseCode, "PR_UnitGeneric");
            DispatchCoronerToPosition(Helper.MainPlayer.Position, responseCode);
        }, $"{nameof(DispatchCoronerToPosition)}: {responseCode}");
    }
    /// <summary>
    /// The crew leaves the vehicle on arrival, then the unit scans for dead peds; a failed response
    /// skips the scan.
    /// </summary>
    internal static void DispatchCoronerToPosition(Vector3 position, EBackupResponseCode responseCode, bool useRoadSide = true)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                LogUnitCreation(position);
                CoronerUnit unit = new();

                if(!DispatchUnitToPosition(unit, position, responseCode, useRoadSide, true))
                    return;

                unit.ScanForDeadPeds();
            }
            catch(ThreadAbortException) { }
            catch(Exception ex)
            {
                Logger.LogException(ex, $"{nameof(DispatchController)}.cs: {nameof(DispatchCoronerToPosition)}");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(DispatchCoronerToPosition)}: {responseCode}");
    }
    /// <summary>
    /// Shows the given autopsy reports as notifications after the configured delay, on its own
    /// fiber. The wait ends early if the player goes off duty, and in that case no report is shown.
    /// </summary>
    internal static void CreateAutopsyReportSchedule(List<CoronerUnit.CoronerAutopsyReport> autopsyReports)
    {
        GameFiber.StartNew(() =>
        {
            // Waits while the player is on duty, for at most CoronerAutopsyReportTime. Reaching
            // the timeout means the player is still on duty, so the reports are then displayed.
            GameFiber.WaitWhile(() => EntryPoint.IsOnDuty, PRSettingsHolder.BSettings.CoronerAutopsyReportTime);

            if(!EntryPoint.IsOnDuty)
                return;

            string format = "~y~" + PRSettingsHolder.LSettings.CoronerAutopsyReport + "~s~";

            foreach(CoronerUnit.CoronerAutopsyReport report in autopsyReports)
            {
                // The localized title is used as a format string with the running number. For
                // example, two reports after a fresh Clear get numbers 1 and 2, and the next batch
                // continues at 3.
                string title = string.Format(format, ++_autopsyCount);
                string text = "- " + PRSettingsHolder.LSettings.Name + ": ~y~" + report.PedName + "~s~~n~- " + PRSettingsHolder.LSettings.DateOfBirth + "~s~: ~y~" + report.DOB + "~s~~n~- " +
                    PRSettingsHolder.LSettings.CoronerAutopsyReportCod + ": ~r~" + report.CauseOfDeath + "~s~";

                BasicUI.DisplayNotification(title, text);
            }
        }, $"DispatchController.{nameof(CreateAutopsyReportSchedule)}(Count: {autopsyReports.Count})");
    }

    /// <summary>
    /// Animal-control request at the player's position, using the generic request cue.
    /// </summary>
    internal static void DispatchAnimalControlToPosition(EBackupResponseCode responseCode)
    {
        GameFiber.StartNew(() =>
        {
            DispatchVisualController.PlayDispatchRequest(responseCode, "PR_UnitGeneric");
            DispatchAnimalControlToPosition(Helper.MainPlayer.Position, responseCode);
        }, $"{nameof(DispatchAnimalControlToPosition)}: {responseCode}");
    }
    /// <summary>
    /// The crew leaves the vehicle on arrival, then the unit scans for animals; a failed response
    /// skips the scan.
    /// </summary>
    internal static void DispatchAnimalControlToPosition(Vector3 position, EBackupResponseCode responseCode, bool useRoadSide = true)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                LogUnitCreation(position);
                AnimalControlUnit unit = new();

                if(!DispatchUnitToPosition(unit, position, responseCode, useRoadSide, true))
                    return;

                unit.ScanForAnimals();
            }
            catch(ThreadAbortException) { }
            catch(Exception ex)
            {
                Logger.LogException(ex, $"{nameof(DispatchController)}.cs: {nameof(DispatchAnimalControlToPosition)}");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(DispatchAnimalControlToPosition)}: {responseCode}");
    }

    /// <summary>
    /// Places a spike-strip unit ahead of the pursued vehicle nearest to the player. Nothing
    /// happens if no pursuit is active. If the pursuit has no vehicle, a notification is shown and
    /// no request cue plays.
    /// </summary>
    internal static void DispatchSpikestripUnitToPursuit(bool playRequest = true)
    {
        GameFiber.StartNew(() =>
        {
            LHandle? pursuit = Functions.GetActivePursuit();

            if(pursuit is null)
                return;

            PursuitHelper.GetPursuitVehicles(pursuit, out var vehicles);
            // The nearest pursuit vehicle to the player is the target. If none exists, the pursuit
            // is treated as a foot pursuit.
            Vehicle? target = vehicles.GetByShortestDistanceTo(Helper.MainPlayer); // May be none (foot pursuit)

            if(!target.Exists())
            {
                BasicUI.DisplayNotification("~b~" + PRSettingsHolder.LSettings.Dispatch + "~s~", PRSettingsHolder.LSettings.BackupSpikeStripsFailed);
                Logger.LogDebug($"{nameof(DispatchController)}: Could not create spikestrip unit because pursuit is a foot pursuit.");
                return;
            }

            if(playRequest)
            {
                DispatchVisualController.PlayDispatchRequest(EBackupResponseCode.Code3, "PR_UnitPolice");
            }

            Logger.LogDebug($"{nameof(DispatchController)}: Creating spikestrip unit.");

            // Finds a spike position and heading up to 150 units from the target, and reports
            // whether that spot is on a highway.
            PursuitHelper.FindSuitableSpikePosition(target, 150f, out var lastSpikestripPos, out var lastSpikestripSpawningHeading, out var isPosInHighway);
            // The unit spawns directly at the spike position, as a local patrol off the highway or
            // a state patrol on it. The third argument is the same flag that GetPoliceUnitSpawn
            // reports as useAroundPos.
            BasePatrolUnit unit = new(lastSpikestripPos, !isPosInHighway ? "LocalPatrol" : "StatePatrol", true);

            // Vehicles without a siren keep it off.
            if(unit.Vehicle.Entity.HasSiren)
                unit.Vehicle.Entity.SetSiren(ESirenState.On);

            // InterruptByTask is called on each ped before the blocking Spikestrip task, and with
            // false after it returns, so that state lasts exactly as long as the task.
            foreach(PolicePed p in unit.Peds)
                p.InterruptByTask();

            unit.TaskManager.StartTask(new Spikestrip(lastSpikestripPos, lastSpikestripSpawningHeading, pursuit, target!), true);
            Logger.LogDebug($"{nameof(DispatchController)}: Dispatching spikestrip unit to pursuit.");

            foreach(PolicePed p in unit.Peds)
                p.InterruptByTask(false);

        }, $"{nameof(DispatchSpikestripUnitToPursuit)}");
    }

    /// <summary>
    /// Panic-button entry point. It plays the panic cue (with sound only when playSound is set),
    /// then dispatches the panic units to the player's current position.
    /// </summary>
    internal static void DispatchPanicBackupToPosition(bool playSound)
    {
        GameFiber.StartNew(() =>
        {
            DispatchVisualController.PlayPanicButton(playSound);
            DispatchPanicBackupToPosition(Helper.MainPlayer.Position);
        }, $"{nameof(DispatchPanicBackupToPosition)}");
    }
    /// <summary>
    /// Dispatches every unit name in PanicBackupUnits through ForwardDispatch with Code3, toPlayer
    /// true, road-side stopping off and a threshold of PanicThreshold. Each dispatch runs on its
    /// own fiber, so this loop only staggers their start.
    /// </summary>
    internal static void DispatchPanicBackupToPosition(Vector3 position)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                Logger.LogDebug($"{nameof(DispatchController)}: Creating and dispatching panic backup units.");

                foreach(string unitType in PRSettingsHolder.BSettings.PanicBackupUnits)
                {
                    ForwardDispatch(unitType, position, EBackupResponseCode.Code3, true, false, PanicThreshold);
                    // Next(1, 4) gives 1, 2 or 3, so each unit starts 1000 to 3000 ms after the
                    // one before it.
                    GameFiber.Wait(Helper.Rndm.Next(1, 4) * 1000);
                }
            }
            catch(ThreadAbortException) { }
            catch(Exception ex)
            {
                Logger.LogException(ex, $"{nameof(DispatchController)}.cs: {nameof(DispatchPanicBackupToPosition)}");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(DispatchPanicBackupToPosition)}");
    }

    /// <summary>
    /// Group backup at the player's position. The request cue uses the configured group response
    /// code.
    /// </summary>
    internal static void DispatchGroupBackupToPosition()
    {
        GameFiber.StartNew(() =>
        {
            DispatchVisualController.PlayGroupDispatchRequest(PRSettingsHolder.BSettings.GroupBackupResponse);
            DispatchGroupBackupToPosition(Helper.MainPlayer.Position);
        }, $"{nameof(DispatchGroupBackupToPosition)}");
    }
    /// <summary>
    /// Dispatches every unit name in GroupBackupUnits with the configured response code and
    /// toPlayer true. Road-side stopping and the default threshold apply, and starts are staggered
    /// by 1 to 3 seconds as in panic backup.
    /// </summary>
    internal static void DispatchGroupBackupToPosition(Vector3 position)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                Logger.LogDebug($"{nameof(DispatchController)}: Creating and dispatching group backup units.");

                foreach(string unitType in PRSettingsHolder.BSettings.GroupBackupUnits)
                {
                    ForwardDispatch(unitType, position, PRSettingsHolder.BSettings.GroupBackupResponse, true);
                    GameFiber.Wait(Helper.Rndm.Next(1, 4) * 1000);
                }
            }
            catch(ThreadAbortException) { }
            catch(Exception ex)
            {
                Logger.LogException(ex, $"{nameof(DispatchController)}.cs: {nameof(DispatchGroupBackupToPosition)}");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(DispatchGroupBackupToPosition)}");
    }

    /// <summary>
    /// Chooses a spawn point for a police unit. Outside a pursuit, or when no point is found in the
    /// given direction, it returns fallback with useAroundPos true. During a pursuit it returns a
    /// point ahead of the player with useAroundPos false.
    /// </summary>
    private static Vector3 GetPoliceUnitSpawn(Vector3 fallback, out bool useAroundPos)
    {
        if(!PursuitHelper.IsPursuitActive)
        {
            useAroundPos = true;
            return fallback;
        }

        // Next(135, 171) excludes the upper bound, so the spawn distance is a whole number from
        // 135 to 170.
        float dist = Helper.Rndm.Next(135, 171);
        // The direction comes from the player's vehicle when there is one, otherwise from the
        // player ped itself.
        Vector3 forwards = Helper.CurrentPlayerVehicle.Exists()
            ? Helper.CurrentPlayerVehicle.ForwardVector
            : Helper.MainPlayer.ForwardVector;

        if(!NativeFunctions.FindSpawnPointInDirection(Helper.MainPlayer.Position, forwards, dist, out Vector3 spawnPoint))
        {
            useAroundPos = true;
            return fallback;
        }

        useAroundPos = false;
        return spawnPoint;
    }

    /// <summary>
    /// Shared response for non-police units. It registers the unit, runs the blocking response
    /// task, unregisters it, and on failure dismisses the unit and returns false. Any status other
    /// than failed counts as arrival here, interruptions included; the crew then leaves the vehicle
    /// only if leaveVehicle is set.
    /// </summary>
    private static bool DispatchUnitToPosition(BackupUnit backupUnit, Vector3 position, EBackupResponseCode responseCode, bool useRoadSide, bool leaveVehicle)
    {
        InputController.AddDispatchedUnit(backupUnit, position, InputController.EDispatchType.Default, useRoadSide);
        Logger.LogDebug($"{nameof(DispatchController)}: Dispatching {backupUnit} to position [{position}] (Response: {responseCode}).");

        // Road-side stopping uses the response-code variant; otherwise the unit must get within
        // the default threshold of the point.
        RespondToPosition task = useRoadSide ? RespondToPosition.FromResponseCode(position, responseCode)
            : RespondToPosition.WithThreshold(position, responseCode, RespondToPosition.DefaultThreshold);

        backupUnit.TaskManager.StartTask(task, true);
        // The unit leaves the dispatch registry as soon as the task returns, whatever its outcome.
        InputController.RemoveDispatchedUnit(backupUnit);

        if(backupUnit.TaskManager.HasLastTaskFailed)
        {
            Logger.LogWarn($"{nameof(DispatchController)}: {backupUnit} could not be dispatched.");
            backupUnit.Dismiss(true);
            return false;
        }

        Logger.LogDebug($"{nameof(DispatchController)}: {backupUnit} arrived at position [{position}].");

        if(leaveVehicle)
        {
            backupUnit.TaskManager.StartTask(new LeaveVehicle());
        }

        return true;
    }
    /// <summary>
    /// Completes a traffic-stop response after arrival or continuation. If the stop has already
    /// ended, the crew simply leaves the vehicle. Otherwise the unit holds its position until the
    /// player is on foot or a felony stop is active. It then joins the felony stop if there is one,
    /// turns on its lights, and may have its crew get out.
    /// </summary>
    private static void FinishTrafficStopUnitDispatch(BackupUnit backupUnit)
    {
        if(!TrafficStopHelper.IsAnyActive)
        {
            Logger.LogDebug($"{nameof(DispatchController)}: Traffic stop ended -> arrived at destination.");
            backupUnit.TaskManager.StartTask(new LeaveVehicle());
            return;
        }

        Vehicle veh = backupUnit.Vehicle.Entity;

        if(veh.Driver.Exists())
        {
            // The driver is told to wait in place, so the vehicle stays put while the player is
            // still seated.
            veh.Driver.Tasks.PerformDrivingManeuver(VehicleManeuver.Wait);
        }

        Logger.LogDebug($"{nameof(DispatchController)}: {backupUnit} waiting for player to get out of vehicle.");

        // The wait also ends if the unit becomes invalid, so a lost unit never blocks this fiber.
        GameFiber.WaitWhile(() => backupUnit.IsValid && Helper.MainPlayer.IsInAnyVehicle(false) && !TrafficStopController.IsFelonyStopActive);

        if(backupUnit.IsValid)
        {
            Logger.LogDebug($"{nameof(DispatchController)}: {backupUnit} arrived at traffic stop.");

            if(TrafficStopController.IsFelonyStopActive)
            {
                // Units that arrive during a felony stop are handed to the traffic-stop
                // controller.
                TrafficStopController.AddBackupUnit(backupUnit);
            }

            // Only lights are turned on, and only if the siren is not already on, so a unit
            // arriving under Code 3 keeps its siren.
            if(!backupUnit.Vehicle.Entity.IsSirenOn)
                backupUnit.Vehicle.Entity.SetSiren(ESirenState.OnlyLights);

            // With the Auto felony stop type the crew stays in the vehicle. For any other type
            // they get out after a random 200 to 899 ms.
            if(TrafficStopController.FelonyStopType != EFelonyStopType.Auto)
            {
                GameFiber.Wait(Helper.Rndm.Next(200, 900));
                backupUnit.TaskManager.StartTask(new LeaveVehicle());
            }
        }
        else
        {
            Logger.LogWarn($"{nameof(DispatchController)}: {backupUnit} could not arrive at traffic stop.");
        }
    }

    private static void LogUnitCreation(Vector3 position)
    {
        Logger.LogDebug($"{nameof(DispatchController)}: Creating unit to reach position [{position}].");
    }

    /// <summary>
    /// Both event arguments are ignored; every pullover end, normal or not, resets the traffic-stop
    /// state.
    /// </summary>
    private static void Events_OnPulloverEnded(LHandle pullover, bool normalEnding)
    {
        ClearTrafficStop();
    }
    /// <summary>
    /// Empties both traffic-stop lists and both guarded-ped slots. It is called by the
    /// pullover-ended handler and by DismissAllBackupUnits.
    /// </summary>
    private static void ClearTrafficStop()
    {
        RespondingTrafficStopBackup.Clear();
        ActiveTrafficStopBackup.Clear();
        GuardedTrafficStopPeds[0] = null;
        GuardedTrafficStopPeds[1] = null;
    }

    /// <summary>
    /// Decides whether a police dispatch fiber should go on to its arrival step. It returns true on
    /// success, after a fast-dispatch interruption, or when a continuation finds the unit already
    /// near the target. It returns false when the unit was dismissed, was sent on again by
    /// ContinueAfterInterruption, or ended with any other status.
    /// </summary>
    private static bool ContinueAfterTaskResult(BasePatrolUnit basePatrolUnit, string patrolType, Vector3 position, EBackupResponseCode responseCode,
        bool toPlayer = false, bool useRoadSide = true)
    {
        InputController.RemoveDispatchedUnit(basePatrolUnit);

        if(basePatrolUnit.TaskManager.HasLastTaskSucceeded)
        {
            return true;
        }

        if(basePatrolUnit.TaskManager.HasLastTaskFailed)
        {
            Logger.LogWarn($"{nameof(DispatchController)}: {basePatrolUnit} could not be dispatched.");
            InputController.RemoveDispatchedUnit(basePatrolUnit);
            basePatrolUnit.Dismiss(true);
            return false;
        }

        // Interruptions are matched on LastTaskStatus. A status that is neither success, failure
        // nor one of these three returns false without dismissing the unit.
        return basePatrolUnit.TaskManager.LastTaskStatus switch
        {
            EBackupTaskStatus.InterruptedByFastDispatch => true,
            EBackupTaskStatus.InterruptedByPursuit => ContinueAfterPursuit(basePatrolUnit, patrolType, position, responseCode, toPlayer, useRoadSide),
            EBackupTaskStatus.InterruptedByCombat => ContinueAfterCombat(basePatrolUnit, patrolType, position, responseCode, toPlayer, useRoadSide),
            _ => false,
        };
    }
    /// <summary>
    /// Waits for the pursuit to end, then for every ped of the unit to leave pursuit status, before
    /// trying to carry on. If the unit becomes invalid, or the player is dead after the pursuit,
    /// the unit is dismissed and false is returned.
    /// </summary>
    private static bool ContinueAfterPursuit(BasePatrolUnit basePatrolUnit, string patrolType, Vector3 position, EBackupResponseCode responseCode,
        bool toPlayer = false, bool useRoadSide = true)
    {
        Logger.LogDebug($"{nameof(DispatchController)}: Dispatch of {basePatrolUnit} was interrupted by a pursuit.");
        GameFiber.WaitWhile(() => basePatrolUnit.IsValid && BackupController.ActivePursuit is not null);

        if(!basePatrolUnit.IsValid || Helper.IsMainPlayerDead)
        {
            Logger.LogDebug($"{nameof(DispatchController)}: {basePatrolUnit} cannot continue dispatch because it ceased to exist.");
            basePatrolUnit.Dismiss(true);

            return false;
        }

        // Every ped of the unit must be a PolicePed, or Cast throws. The list is a snapshot taken
        // once, so the wait below watches the peds that were present at this point.
        List<PolicePed> policePeds = basePatrolUnit.Peds.Cast<PolicePed>().ToList();
        Logger.LogDebug($"{nameof(DispatchController)}: {basePatrolUnit} pursuit has ended, waiting for peds to be released from pursuit.");

        GameFiber.WaitWhile(() => basePatrolUnit.IsValid && policePeds.Any(p => p.Status == EPolicePedStatus.Pursuit));

        if(!basePatrolUnit.IsValid)
        {
            Logger.LogDebug($"{nameof(DispatchController)}: {basePatrolUnit} cannot continue dispatch because it ceased to exist. #2");
            basePatrolUnit.Dismiss(true);

            return false;
        }

        return ContinueAfterInterruption(basePatrolUnit, patrolType, position, responseCode, toPlayer, useRoadSide);
    }
    /// <summary>
    /// Waits for every ped of the unit to leave combat status. It then dismisses the unit if the
    /// unit is gone or the player is dead; otherwise it hands over to ContinueAfterInterruption.
    /// </summary>
    private static bool ContinueAfterCombat(BasePatrolUnit basePatrolUnit, string patrolType, Vector3 position, EBackupResponseCode responseCode,
        bool toPlayer = false, bool useRoadSide = true)
    {
        Logger.LogDebug($"{nameof(DispatchController)}: Dispatch of {basePatrolUnit} was interrupted by combat.");
        List<PolicePed> policePeds = basePatrolUnit.Peds.Cast<PolicePed>().ToList();

        GameFiber.WaitWhile(() => basePatrolUnit.IsValid && policePeds.Any(p => p.Status == EPolicePedStatus.Combat));

        if(!basePatrolUnit.IsValid || Helper.IsMainPlayerDead)
        {
            Logger.LogDebug($"{nameof(DispatchController)}: {basePatrolUnit} cannot continue dispatch because it ceased to exist.");
            basePatrolUnit.Dismiss(true);

            return false;
        }

        return ContinueAfterInterruption(basePatrolUnit, patrolType, position, responseCode, toPlayer, useRoadSide);
    }
    /// <summary>
    /// Decides whether an interrupted unit counts as arrived or must be sent on again. A driver
    /// within 90 units of the target counts as arrived. A farther driver is sent on again on a new
    /// fiber only if the vehicle still exists within 60 units of the driver; otherwise the unit is
    /// dismissed.
    /// </summary>
    private static bool ContinueAfterInterruption(BasePatrolUnit basePatrolUnit, string patrolType, Vector3 position, EBackupResponseCode responseCode,
        bool toPlayer = false, bool useRoadSide = true)
    {
        Logger.LogDebug($"{nameof(DispatchController)}: Attempting to continue dispatch of {basePatrolUnit}.");

        Vehicle veh = basePatrolUnit.Vehicle.Entity;
        // The vehicle is made persistent first so it isn't removed while the unit is sent on again
        // or waiting.
        if(veh.Exists())
            veh.IsPersistent = true;

        // For player-targeted dispatches the target is recomputed as a point 5 units around the
        // player's current position, since the player may have moved during the interruption.
        Vector3 pos = toPlayer ? Helper.MainPlayer.Position.Around2D(5f) : position;
        Ped driver = basePatrolUnit.Peds[0].Entity;

        // For example, a driver 100 units away gives 10 000 > 8100, so the unit must drive on; a
        // driver 80 units away gives 6400 and counts as arrived.
        if(VectorExtensions.DistanceSquared(driver, pos) > ContinueDispatchReqDistSq) // Is 'driver' too far away from destination?
        {
            if(!veh.Exists() || VectorExtensions.DistanceSquared(veh, driver) > ContinueDispatchVehDistSq) // Did the vehicle cease to exist or is too far away from driver?
            {
                Logger.LogDebug($"{nameof(DispatchController)}: {basePatrolUnit} cannot continue dispatch because the vehicle ceased to exist or is too far away.");
                basePatrolUnit.Dismiss(true);

                return false;
            }

            // The response code is cast straight to a siren state, so this relies on the numeric
            // values of the two enums lining up.
            veh.SetSiren((ESirenState)responseCode);
            Logger.LogDebug($"{nameof(DispatchController)}: {basePatrolUnit} is continue-ing dispatch.");

            // The continuation runs on a new fiber through DispatchPatrolToPosition, reusing this
            // unit and using the default threshold. It returns false so the current fiber stops
            // instead of also finishing the arrival.
            DispatchPatrolToPosition(patrolType, pos, responseCode, toPlayer, basePatrolUnit, useRoadSide, RespondToPosition.DefaultThreshold);
            return false;
        }

        return true;
    }
    /// <summary>
    /// Turns a configured unit name into the matching dispatch call. Special unit definitions are
    /// checked first by name and routed by role. Otherwise a fixed set of built-in names is
    /// matched. A name found in neither place is silently ignored.
    /// </summary>
    private static void ForwardDispatch(string unitType, Vector3 position, EBackupResponseCode responseCode, bool toPlayer = false,
        bool useRoadSide = true, float threshold = RespondToPosition.DefaultThreshold)
    {
        if(BackupDefinitions.SpecialBackupUnitsByName.TryGetValue(unitType, out BackupSpecialUnitDefinition? definition))
        {
            // A special definition with any other role does nothing. The method still returns, so
            // the built-in names are never tried for it.
            switch(definition.Role)
            {
                case "cop":
                    // A cop definition with a K9 goes to the K9 dispatch; otherwise it goes to the
                    // plain patrol dispatch. Both receive the caller's threshold.
                    if(definition.HasK9)
                    {
                        DispatchK9PatrolToPosition(unitType, position, responseCode, toPlayer, null, useRoadSide, threshold);
                    }
                    else
                    {
                        DispatchPatrolToPosition(unitType, position, responseCode, toPlayer, null, useRoadSide, threshold);
                    }
                    break;
                case "swat":
                    DispatchSWATToPosition(unitType, position, responseCode, toPlayer, null, useRoadSide, threshold);
                    break;
                // Medic and firefighter roles use only position, response code and road-side
                // stopping; toPlayer and threshold are dropped.
                case "medic":
                    DispatchEMSToPosition(unitType, position, responseCode, useRoadSide);
                    break;
                case "firefighter":
                    DispatchFireTruckToPosition(unitType, position, responseCode, useRoadSide);
                    break;
            }
            return;
        }

        // Built-in names. The police kinds always get the default threshold here rather than the
        // caller's value, and the non-police kinds ignore toPlayer and threshold.
        switch(unitType)
        {
            case "LocalPatrol":
            case "StatePatrol":
            case "LocalFemalePatrol":
            case "StateFemalePatrol":
                DispatchPatrolToPosition(unitType, position, responseCode, toPlayer, null, useRoadSide, threshold: RespondToPosition.DefaultThreshold);
                break;
            case "LocalSWAT":
            case "NooseSWAT":
                DispatchSWATToPosition(unitType, position, responseCode, toPlayer, null, useRoadSide, threshold: RespondToPosition.DefaultThreshold);
                break;
            case "LocalK9Patrol":
            case "StateK9Patrol":
                DispatchK9PatrolToPosition(unitType, position, responseCode, toPlayer, null, useRoadSide, threshold: RespondToPosition.DefaultThreshold);
                break;
            case "Ambulance":
                DispatchEMSToPosition(unitType, position, responseCode, useRoadSide);
                break;
            case "FireDepartment":
                DispatchFireTruckToPosition(unitType, position, responseCode, useRoadSide);
                break;
            case "Coroner":
                DispatchCoronerToPosition(position, responseCode, useRoadSide);
                break;
            case "SmallTowTruck" or "LargeTowTruck" or "FlatbedTowTruck":
                // Only the three tow names reach this switch, so the default arm maps
                // FlatbedTowTruck.
                ETowTruckType towTruck = unitType switch
                {
                    "SmallTowTruck" => ETowTruckType.Small,
                    "LargeTowTruck" => ETowTruckType.Large,
                    _ => ETowTruckType.Flatbed
                };
                DispatchTowTruckToPosition(position, towTruck, responseCode, useRoadSide);

                break;
            case "AnimalControl":
                DispatchAnimalControlToPosition(position, responseCode, useRoadSide);
                break;
        }
    }
}
