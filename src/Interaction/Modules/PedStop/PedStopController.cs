/*
 * Tracks the peds the player has stopped, keyed by ped in a shared dictionary, and keeps them
 * compliant until they are released. StopPed records where a ped was stopped from, sets ped config
 * flags and blocks its speech. ReleaseStoppedPed undoes that, tears down the blip and cuff tasks,
 * and queues the ped for removal. A fiber started by Initialize runs every tick: it applies queued
 * removals first, then releases any ped that has become unavailable, far away, in combat, pursued
 * or surrendering. LSPDFR arrest and stop events are hooked so those peds are taken into the
 * dictionary, and Clear unhooks them and releases everything.
 */
using LSPD_First_Response.Mod.API;
using PolicingRedefined.API;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Hooking;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.PedStop.Utils;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using RAGENativeUI;
using Rage;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PolicingRedefined.Interaction.Modules.PedStop {
    /// <summary>
    /// Holds all stopped-ped state in static members, so it is shared by every caller and by the
    /// Process fiber.
    /// </summary>
    internal static class PedStopController {
        /// <summary>
        /// Peds released during a pass are queued here rather than removed from StoppedPeds at
        /// once, because Process releases peds while enumerating that dictionary. The queue is
        /// emptied at the start of the next loop pass.
        /// </summary>
        private static readonly List<Ped> PedsToDelete = new List<Ped>(MaxStoppedPeds);

        /// <summary>
        /// Both collections are only given an initial capacity of MaxStoppedPeds; adding to them
        /// does not enforce that limit.
        /// </summary>
        internal static readonly Dictionary<Ped, StoppedPed> StoppedPeds = new Dictionary<Ped, StoppedPed>(MaxStoppedPeds);
        /// <summary>
        /// Squared distance for comparison with DistanceSquared: 160000 is 400 units, so a ped more
        /// than 400 units from the player is released.
        /// </summary>
        private const float DefaultMaxDistSq = 160000f;
        internal const int MaxDistanceForLastVehicle = 50;
        internal const int MaxStoppedPeds = 15;
        /// <summary>
        /// Ped flag ids: StopPed sets the first two as config flags and ReleaseStoppedPed clears
        /// them, while the last two are reset flags that Process reapplies every tick.
        /// </summary>
        private const int IgnoreAnimInterrupts = 179;
        private const int DoNothingOnFoot = 193;
        private const int DisableAgitation = 239;
        private const int DisableInVehicleActions = 309;

        /// <summary>
        /// Uses ==, so it is true only at exactly fifteen entries; StopPed does not read this
        /// property.
        /// </summary>
        internal static bool MaxStoppedPedsReached => StoppedPeds.Count == MaxStoppedPeds;

        private static GameFiber _process;

        /// <summary>
        /// Hooks the LSPDFR events and starts the Process fiber; Clear reverses both.
        /// </summary>
        internal static void Initialize() {
            Logger.LogDebug("Initialized: PedStopController.");

            LSPD_First_Response.Mod.API.Events.OnPedArrested += Events_OnPedArrested;
            LSPD_First_Response.Mod.API.Events.OnPedStopped += Events_OnPedStopped;

            _process = GameFiber.StartNew(Process, nameof(PedStopController) + '.' + nameof(Process));
        }

        /// <summary>
        /// Unsubscribes before releasing, so no event handler can register new peds while
        /// everything is being released.
        /// </summary>
        internal static void Clear() {
            LSPD_First_Response.Mod.API.Events.OnPedArrested -= Events_OnPedArrested;
            LSPD_First_Response.Mod.API.Events.OnPedStopped -= Events_OnPedStopped;

            ReleaseAllStoppedPeds();

            Logger.LogDebug("PedStopController: Cleared.");
            _process.AbortSafe();
        }

        /// <summary>
        /// Runs on its own fiber until the player goes off duty, yielding once per pass so the game
        /// keeps running between checks.
        /// </summary>
        private static void Process() {
            try {
                while (EntryPoint.IsOnDuty) {
                    GameFiber.Yield();

                    // Start/Restart cleanup
                    if (Helper.IsMainPlayerDead) {
                        // Clear stopped ped data
                        if (StoppedPeds.Count != 0) {
                            ReleaseAllStoppedPeds();
                        }

                        // Clear active tasks
                        if (PRTaskController.AnyTaskRegistered) {
                            PRTaskController.StopAll();
                        }

                        continue;
                    }

                    // Delete peds
                    if (PedsToDelete.Count != 0) {
                        // Applies removals queued by ReleaseStoppedPed on the previous pass;
                        // Dictionary.Remove ignores peds already gone, so duplicates in the queue
                        // do no harm.
                        foreach (var ped in PedsToDelete) {
                            StoppedPeds.Remove(ped);
                        }

                        PedsToDelete.Clear();
                    }

                    if (StoppedPeds.Count == 0) {
                        continue;
                    }

                    // Release calls in this loop only add to PedsToDelete and never change
                    // StoppedPeds, so enumeration can continue after each one.
                    foreach (var kvp in StoppedPeds) {
                        var stoppedPed = kvp.Value;
                        if (!stoppedPed.IsAvailable()) {
                            // An unavailable ped is dismissed and its task ended as SuspectDied.
                            // Each check below ends the ped's handling for this pass with
                            // continue, so only the first matching condition applies.
                            ReleaseStoppedPed(stoppedPed, true);
                            PRTaskController.StopSuspectTask(stoppedPed, EPRTaskEnded.SuspectDied);

                            if (PedStopMenu.Suspect == stoppedPed) {
                                PedStopMenu.Instance.Close();
                            }

                            continue;
                        }

                        // Out of range peds are dismissed without ending their suspect task or
                        // closing the menu.
                        if (Helper.MainPlayer.DistanceSquared(stoppedPed) > DefaultMaxDistSq) {
                            ReleaseStoppedPed(stoppedPed, true);

                            continue;
                        }

                        // Combat, pursuit and surrender release without dismissing the ped, and
                        // end the suspect task with the matching reason.
                        if (stoppedPed.Ped.IsInCombat) {
                            ReleaseStoppedPed(stoppedPed, false);
                            PRTaskController.StopSuspectTask(stoppedPed, EPRTaskEnded.SuspectEnteredCombat);

                            if (PedStopMenu.Suspect == stoppedPed) {
                                PedStopMenu.Instance.Close();
                            }

                            continue;
                        }

                        if (LSPD_First_Response.Mod.API.Functions.IsPedInPursuit(stoppedPed.Ped)) {
                            ReleaseStoppedPed(stoppedPed, false);
                            PRTaskController.StopSuspectTask(stoppedPed, EPRTaskEnded.SuspectEnteredPursuit);

                            if (PedStopMenu.Suspect == stoppedPed) {
                                PedStopMenu.Instance.Close();
                            }

                            continue;
                        }

                        if (stoppedPed.Ped.IsPedSurrenderingOnGround()) {
                            ReleaseStoppedPed(stoppedPed, false);
                            PRTaskController.StopSuspectTask(stoppedPed, EPRTaskEnded.SuspectBeingArrested);

                            if (PedStopMenu.Suspect == stoppedPed) {
                                PedStopMenu.Instance.Close();
                            }

                            continue;
                        }

                        // Persistence is reapplied here if the ped lost it while still being
                        // tracked.
                        if (!stoppedPed.Ped.IsPersistent) {
                            stoppedPed.Ped.SetPersistent();
                        }

                        // Prevent stopped peds from acting upon any provocation
                        NativeFunctions.SetPedResetFlag(stoppedPed.Ped, DisableAgitation, true);

                        // Prevent stopped peds from resisting in vehicle
                        NativeFunctions.SetPedResetFlag(stoppedPed.Ped, DisableInVehicleActions, true);
                    }
                }
            } catch (ThreadAbortException) {
                // A restart request will abort this thread while it's running, ignore this exception
            } catch (Exception ex) {
                Logger.LogException(ex, nameof(PedStopController) + ".cs: " + nameof(Process));
                BasicUI.DisplayErrorNotification();
            }
        }

        /// <summary>
        /// Always returns an instance: the existing one if the ped is already stopped, otherwise a
        /// new one registered in StoppedPeds.
        /// </summary>
        internal static StoppedPed StopPed(Ped ped, bool clearTasks = true) {
            var sPed = ped.AsStoppedPed();
            if (sPed != null) {
                // Ped is currently stopped already, return instance
                Logger.LogWarn($"Ped {ped.Model.Name} ({ped.Handle}) is already stopped. Returning instance.");
                return sPed;
            }

            // Stays null when none of the cases below match, or when the vehicle or scenario they
            // look up is missing.
            IStoppedFrom stoppedFrom = null;

            // Checks run in order: the vehicle the ped is sitting in, then the LSPDFR pullover
            // driver, then the on-foot traffic stop driver, then a scenario, which is only
            // recorded when clearTasks will remove it.
            if (ped.IsInAnyVehicle(false)) {
                // Ped is in a vehicle
                stoppedFrom = new StoppedFromVehicle(ped.CurrentVehicle, ped.SeatIndex);
            } else if (TrafficStopController.GetDriver(LSPD_First_Response.Mod.API.Functions.GetCurrentPullover()) == ped) {
                // Ped is stopped by the LSPDFR API, get vehicle from TSC instance if possible
                var pVeh = TrafficStopController.PulloverVehicle;
                // The ped was matched as the driver, so seat -1 is passed rather than its current
                // seat.
                if (pVeh.Exists()) {
                    stoppedFrom = new StoppedFromVehicle(pVeh, -1);
                }
            } else if (OnFootTrafficStopController.Current?.Driver == ped) {
                var veh = OnFootTrafficStopController.Current.SuspectVehicle;
                if (veh.Exists()) {
                    stoppedFrom = new StoppedFromVehicle(veh, -1);
                }
            } else if (NativeFunctions.IsUsingAnyScenario(ped) && clearTasks) {
                // Ped is using a scenario and will be cleared, get the scenario type to pass to the ped object
                var scenario = MemoryHooking.GetPedScenario(ped, true);
                if (scenario != null) {
                    stoppedFrom = new StoppedFromScenario(scenario, ped.Position, ped.Heading);
                }
            }

            // These settings are undone by ReleaseStoppedPed, which clears the same two config
            // flags and lifts the speech block.
            ped.SetPersistent();
            NativeFunctions.SetPedConfigFlag(ped, IgnoreAnimInterrupts, true);
            NativeFunctions.SetPedConfigFlag(ped, DoNothingOnFoot, true);
            NativeFunctions.StopCurrentPlayingSpeech(ped);
            NativeFunctions.StopCurrentPlayingAmbientSpeech(ped);
            NativeFunctions.BlockAllSpeechFromPed(ped, true, false);

            sPed = new StoppedPed(ped) {
                StoppedFrom = stoppedFrom,
                IsClearingScenarioTask = clearTasks
            };

            // Registered before tasks are cleared, so the ped already counts as stopped while
            // ClearTasksWithScenarioExit runs and IsClearingScenarioTask is true.
            StoppedPeds[ped] = sPed;

            if (clearTasks) {
                // Ignore instant task anims because it breaks scenario but at the same time we cannot prevent instant task anims from being blended into other existing tasks
                ped.ClearTasksWithScenarioExit(false);
                // The flag is only true for the duration of the clear call above.
                sPed.IsClearingScenarioTask = false;
            }

            // Fired last, after the ped is fully registered and its tasks cleared.
            EventsAPI.InvokePedStoppedEvent(ped);

            Logger.LogDebug("PedStopController: Stopped ped '" + ped.Model.Name + "'.");

            return sPed;
        }

        /// <summary>
        /// Does nothing for a ped that is not in StoppedPeds.
        /// </summary>
        internal static void ReleaseStoppedPed(Ped ped, bool dismiss = true) {
            var sPed = ped.AsStoppedPed();
            if (sPed == null) {
                return;
            }

            ReleaseStoppedPed(sPed, dismiss);
        }

        /// <summary>
        /// Leaves the ped in StoppedPeds until Process drains PedsToDelete, so AsStoppedPed still
        /// finds it in the meantime; Events_OnPedArrested relies on this.
        /// </summary>
        internal static void ReleaseStoppedPed(StoppedPed stoppedPed, bool dismiss = true) {
            var ped = stoppedPed.Ped;
            PedsToDelete.Add(ped);
            // Resetting the pat-down flag means a later stop of the same ped starts without it.
            var pedData = stoppedPed.GetPedData();
            if (pedData != null) {
                pedData.HasBeenPatDown = false;
            }

            if (stoppedPed.Blip != null && stoppedPed.Blip.Exists()) {
                stoppedPed.Blip.Delete();
            }

            // The action task is aborted and any cuff task stopped and cleared, so a released ped
            // keeps no active task from this controller.
            stoppedPed.ActiveActionTask.AbortSafe();
            if (stoppedPed.ActiveCuffTask != null) {
                // Delete the cuffs prop
                if (stoppedPed.ActiveCuffTask.Cuffs.PropObject != null && stoppedPed.ActiveCuffTask.Cuffs.PropObject.Exists()) {
                    stoppedPed.ActiveCuffTask.Cuffs.Delete();
                }

                stoppedPed.ActiveCuffTask.Stop();
                stoppedPed.ActiveCuffTask = null;
            }

            // Ped settings are only restored if the ped still exists, but the blip and task
            // cleanup above and the released event below run either way.
            if (ped.Exists()) {
                stoppedPed.SetPedIsArrestedWithoutBlip(false);

                NativeFunctions.SetPedConfigFlag(ped, IgnoreAnimInterrupts, false);
                NativeFunctions.SetPedConfigFlag(ped, DoNothingOnFoot, false);
                NativeFunctions.BlockAllSpeechFromPed(ped, false, false);
                if (dismiss) {
                    ped.Dismiss();
                }
            }

            EventsAPI.InvokePedReleasedEvent(ped);

            Logger.LogDebug($"Released stopped ped: {stoppedPed} (Dismiss: {dismiss}).");
        }

        /// <summary>
        /// Iterates over a snapshot, then clears both collections directly instead of waiting for
        /// Process to drain PedsToDelete.
        /// </summary>
        private static void ReleaseAllStoppedPeds() {
            foreach (var kvp in StoppedPeds.ToList()) {
                ReleaseStoppedPed(kvp.Value);
            }

            StoppedPeds.Clear();
            PedsToDelete.Clear();
        }

        internal static StoppedPed AsStoppedPed(this Ped ped) {
            if (!StoppedPeds.TryGetValue(ped, out var stoppedPed)) {
                return null;
            }

            return stoppedPed;
        }

        internal static bool IsPedStopped(this Ped ped) => StoppedPeds.ContainsKey(ped);

        internal static bool IsPedArrested(this Ped ped) {
            var stoppedPed = ped.AsStoppedPed();
            return stoppedPed != null && stoppedPed.IsArrested;
        }

        /// <summary>
        /// True if either this mod's ArrestPedTask or LSPDFR is currently arresting the ped.
        /// </summary>
        internal static bool IsPedGettingArrested(this Ped ped) => ArrestPedTask.IsPedGettingArrested(ped) || LSPD_First_Response.Mod.API.Functions.IsPedGettingArrested(ped);

        internal static bool TryGetStoppedPed(Ped ped, out StoppedPed stoppedPed) => StoppedPeds.TryGetValue(ped, out stoppedPed);

        /// <summary>
        /// Takes over an LSPDFR arrest: the ped is killed and resurrected, then stopped again as
        /// arrested with this mod's rear cuff task.
        /// </summary>
        private static void Events_OnPedArrested(Ped suspect, Ped arrestingOfficer) {
            if (!suspect.IsAvailable()) {
                Logger.LogDebug("Events_OnPedArrested: Failed because suspect ceased to exist. #1");
                return;
            }

            // Arrests that do not meet LSPDFR helper requirements are left to LSPDFR.
            if (!LSPDFRHelper.ShouldInterceptPedArrest(suspect, arrestingOfficer)) {
                Logger.LogDebug("Events_OnPedArrested: Invoked but arrest does not meet requirements.");
                return;
            }

            // Runs on a new fiber because it waits for the LSPDFR arrest to finish, which would
            // block the event caller.
            GameFiber.StartNew(() => {
                if (!suspect.IsAvailable()) {
                    Logger.LogDebug("Events_OnPedArrested: Failed because suspect ceased to exist. #2");
                    return;
                }

                Logger.LogDebug("Events_OnPedArrested: Attempting to take over ped '" + suspect.Model.Name + "'.");

                // Added before waiting and removed on every return path below, so PedGrabTask
                // skips the ped only during the takeover.
                PedGrabTask.PedsToIgnore.Add(suspect);

                // Waits until LSPDFR reports the arrest as finished, then 300 ms more before
                // checking the ped again.
                GameFiber.WaitWhile(() => LSPD_First_Response.Mod.API.Functions.IsPedGettingArrested(suspect));
                GameFiber.Wait(300);

                if (!suspect.IsAvailable()) {
                    Logger.LogDebug("Events_OnPedArrested: Failed because suspect ceased to exist. #3");

                    PedGrabTask.PedsToIgnore.Remove(suspect);
                    return;
                }

                // Captured before the kill and resurrect so the ped can be turned back to face the
                // same direction afterwards.
                var suspHeading = suspect.Heading;

                LSPD_First_Response.Mod.API.Functions.SetPedCuffedTask(suspect, false);

                // Setting health to zero kills the ped; one yield lets that take effect before
                // Resurrect.
                suspect.Health = 0;
                suspect.CanRagdoll = false; // Don't want the suspect ragdolling because of the movement extra xyz assigned at respawn
                GameFiber.Yield();

                if (!suspect.Exists()) {
                    Logger.LogDebug("Events_OnPedArrested: Failed because suspect ceased to exist. #3");

                    PedGrabTask.PedsToIgnore.Remove(suspect);
                    return;
                }

                // Availability is not checked again after the yield, only existence, because the
                // ped is dead at this point.
                suspect.Resurrect();
                suspect.Heading = suspHeading;
                suspect.CanRagdoll = true;

                // If the ped was released but not yet removed, it is dropped from both collections
                // now, so the line below creates a fresh StoppedPed instead of reusing the
                // released one.
                if (PedsToDelete.RemoveAll(p => p == suspect) > 0) {
                    StoppedPeds.Remove(suspect);
                }

                // Reuses an existing instance if the ped is still stopped, otherwise stops it with
                // task clearing.
                var sPed = suspect.AsStoppedPed() ?? StopPed(suspect);
                sPed.IsArrested = true;

                // Replaces any existing cuff task reference without stopping it.
                sPed.ActiveCuffTask = new PedCuffAnimTask(suspect, ECuffsLocation.Rear, Prop.RearCuffs(suspect));
                sPed.ActiveCuffTask.Start();

                PedGrabTask.PedsToIgnore.Remove(suspect);

                Logger.LogDebug("Events_OnPedArrested: Successfully took over ped '" + suspect.Model.Name + "'.");
            });
        }

        /// <summary>
        /// Handles a ped stopped through LSPDFR by clearing LSPDFR's stopped state and registering
        /// the ped here.
        /// </summary>
        private static void Events_OnPedStopped(Ped suspect) {
            if (!suspect.Exists()) {
                return;
            }

            Logger.LogDebug("Events_OnPedStopped: Attempting to take over ped '" + suspect.Model.Name + "'.");

            // Removes ped blip on map
            LSPD_First_Response.Mod.API.Functions.SetPedAsStopped(suspect, false);
            // StopPed never returns null, so the success message is always logged.
            var sPed = StopPed(suspect);
            if (sPed != null) {
                Logger.LogDebug("Events_OnPedStopped: Successfully took over ped '" + suspect.Model.Name + "'.");
            }
        }
    }
}
