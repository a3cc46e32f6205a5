/*
 * Tracks ped-stop tasks, each driven by its own game fiber, keyed either by suspect or by officer,
 * and tears them down. Callers register a task with the fiber that runs it. Lookups drop entries
 * whose fiber has died. Stop methods run on a new fiber that aborts the task fiber, deletes the
 * peds' non-persistent props, clears ped tasks according to the end reason, tells the player and
 * unregisters. A task whose officer is the main player becomes CurrentPlayerTask, which the abort
 * listener polls for the menu key. PRTask holds the peds, the fiber and the per-task abort and
 * control-blocking flags.
 */
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Settings;
using Rage;
using RAGENativeUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;


namespace PolicingRedefined.Interaction.Modules.PedStop
{
    internal static class PRTaskController
    {
        /// <summary>
        /// Keyed by suspect ped; registering a second task for the same suspect replaces the entry
        /// but does not stop the earlier fiber.
        /// </summary>
        private static readonly Dictionary<Ped, PRTask> SuspectTasks = new Dictionary<Ped, PRTask>();
        /// <summary>
        /// Officer-only tasks, keyed by officer; the two dictionaries are independent, so one ped
        /// can have an entry in each at once.
        /// </summary>
        private static readonly Dictionary<Ped, PRTask> OfficerTasks = new Dictionary<Ped, PRTask>();

        /// <summary>
        /// Set only when a registered task's officer is the main player; the stop methods clear it
        /// when they stop this task, except for ClearAllTasks.
        /// </summary>
        internal static PRTask CurrentPlayerTask { get; private set; }
        /// <summary>
        /// Counts raw entries, including tasks whose fiber has ended but which no lookup has pruned
        /// yet.
        /// </summary>
        internal static bool AnyTaskRegistered => SuspectTasks.Count > 0 || OfficerTasks.Count > 0;

        internal static bool IsSuspectInTask(Ped suspect)
        {
            return GetActiveSuspectTask(suspect) != null;
        }

        /// <summary>
        /// Prunes on read: an entry whose fiber is no longer alive is removed and reported as null,
        /// so callers never receive a finished task.
        /// </summary>
        internal static PRTask GetActiveSuspectTask(Ped suspect)
        {
            // Check if the key exists
            if (suspect == null || !SuspectTasks.TryGetValue(suspect, out PRTask task))
            {
                return null; // Not registered, so return null
            }

            // The key exists, so check if the task has ended naturally (is no longer running)
            if (task.IsActive)
            {
                return task; // Task is alive, return the task
            }
            else
            {
                // Task has stopped naturally... unregister and return null
                SuspectTasks.Remove(suspect);
                return null;
            }
        }

        /// <summary>
        /// Same prune-on-read as GetActiveSuspectTask, applied to OfficerTasks.
        /// </summary>
        internal static PRTask GetActiveOfficerTask(Ped officer)
        {
            // Check if the key exists
            if (officer == null || !OfficerTasks.TryGetValue(officer, out PRTask task))
            {
                return null; // Not registered, so return null
            }

            // The key exists, so check if the task has ended naturally (is no longer running)
            if (task.IsActive)
            {
                return task; // Task is alive, return the task
            }
            else
            {
                // Task has stopped naturally... unregister and return null
                OfficerTasks.Remove(officer);
                return null;
            }
        }

        /// <summary>
        /// IsPlayer compares the officer with the main player, so only player-driven tasks replace
        /// CurrentPlayerTask; other registrations leave it as it was.
        /// </summary>
        internal static PRTask RegisterSuspectTask(Ped suspect, Ped officer, GameFiber executingFiber)
        {
            PRTask task = new PRTask(suspect, officer, executingFiber);
            SuspectTasks[suspect] = task;
            Logger.LogDebug($"PRTaskController: Registered Suspect Task: {executingFiber.Name} (IsPlayer: {task.IsPlayer})");
            if (task.IsPlayer) CurrentPlayerTask = task;
            return task;
        }

        /// <summary>
        /// Suspect stays null here, so IsSuspectTask is false, and the abort listener routes aborts
        /// of such a task to StopOfficerTask.
        /// </summary>
        internal static PRTask RegisterOfficerTask(Ped officer, GameFiber executingFiber)
        {
            PRTask task = new PRTask(officer, executingFiber); // Implicitly sets suspect to null
            OfficerTasks[officer] = task;
            Logger.LogDebug($"PRTaskController: Registered Officer Task: {executingFiber.Name} (IsPlayer: {task.IsPlayer})");
            if (task.IsPlayer) CurrentPlayerTask = task;
            return task;
        }

        internal static void UnregisterSuspectTask(Ped suspect)
        {
            // Remove returns false for an absent key, so repeated or already-pruned unregisters
            // log nothing.
            if (!SuspectTasks.Remove(suspect)) return;
            Logger.LogDebug("PRTaskController: Unregistered Suspect Task.");
        }

        internal static void UnregisterOfficerTask(Ped officer)
        {
            if (!OfficerTasks.Remove(officer)) return;
            Logger.LogDebug("PRTaskController: Unregistered Officer Task.");
        }

        /// <summary>
        /// Returns at once; the teardown runs on a fresh fiber, so it is not running on the task
        /// fiber it aborts.
        /// </summary>
        internal static void StopSuspectTask(Ped suspect, EPRTaskEnded endReason)
        {
            GameFiber.StartNew(delegate
            {
                try
                {
                    if (suspect == null) return; // Invalid

                    // Going through the lookup means a task whose fiber already ended is only
                    // pruned here, with no prop cleanup, task clearing or message.
                    PRTask task = GetActiveSuspectTask(suspect);
                    if (task == null) return; // Invalid

                    // Task Ended Reason
                    bool playerTriggered = endReason == EPRTaskEnded.PlayerAbort;

                    Logger.LogDebug($"PRTaskController: Abort Suspect Task '{task.Name}': {endReason}.");

                    // Abort Task and Wait
                    task.ExecutingFiber.AbortSafe();
                    // One tick passes after the abort before props and ped tasks are changed.
                    GameFiber.Yield();

                    // Delete Props
                    List<Prop> myProps = PropHandler.ActiveProps.FindAll(p => p.PedAssociated == suspect && !p.IsPersistent);
                    // Only non-persistent props tied to the ped are removed; FindAll builds a
                    // separate list, so deleting does not alter the list being looped over.
                    foreach (Prop prop in myProps) { prop.Delete(); }

                    myProps = PropHandler.ActiveProps.FindAll(p => p.PedAssociated == task.Officer && !p.IsPersistent);
                    foreach (Prop prop in myProps) { prop.Delete(); }

                    // Officer Ending Tasks... Only clear if player abort or not in a vehicle, unless this is the arresting officer
                    if (task.Officer.IsAvailable())
                    {
                        // A non-player end while the officer sits in a vehicle leaves the
                        // officer's tasks alone; a player abort clears them even in a vehicle.
                        if (playerTriggered || !task.Officer.IsInAnyVehicle(true))
                        {
                            // If the suspect is being arrested by this same officer, the officer's
                            // tasks are kept; any other officer, or any other reason, gets
                            // cleared.
                            if (endReason != EPRTaskEnded.SuspectBeingArrested || Functions.GetPedArrestingOfficer(suspect) != task.Officer)
                            {
                                task.Officer.Tasks.Clear();
                            }
                        }
                    }

                    // Suspect Ending Tasks... Only clear if player
                    if (suspect.IsAvailable() && playerTriggered)
                    {
                        // Deaths, combat, pursuit and arrest endings leave the suspect's current
                        // tasks in place; only a player abort clears them.
                        suspect.Tasks.Clear();
                    }

                    // Update Current Task
                    if (endReason != EPRTaskEnded.ClearAllTasks && task == CurrentPlayerTask)
                    {
                        // Reasons not listed in TaskEndedToString fall through to its default
                        // text.
                        BasicUI.DisplayHelpMessage(TaskEndedToString(endReason));
                        CurrentPlayerTask = null;
                    }

                    // No longer Active
                    UnregisterSuspectTask(suspect);

                    // Invoke abort callback (e.g for reopening QMenu)
                    if (playerTriggered && task.OnAbortCallback != null)
                    {
                        Logger.LogDebug("PRTaskController: Invoking abort callback.");
                        // Runs after CurrentPlayerTask is cleared and the entry removed, so a
                        // callback that reopens a menu or registers a new task finds no leftover
                        // entry for this suspect.
                        task.OnAbortCallback();
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"PRTaskController.cs: StopSuspectTask (Reason: {endReason})");
                    BasicUI.DisplayErrorNotification();
                }
            });
        }

        /// <summary>
        /// Mirrors StopSuspectTask for officer-only tasks: only the officer's props are deleted,
        /// and there is no arresting-officer exception.
        /// </summary>
        internal static void StopOfficerTask(Ped officer, EPRTaskEnded endReason)
        {
            GameFiber.StartNew(delegate
            {
                try
                {
                    if (officer == null) return; // Invalid

                    PRTask task = GetActiveOfficerTask(officer);
                    if (task == null) return; // Invalid

                    // Task Ended Reason
                    bool playerTriggered = endReason == EPRTaskEnded.PlayerAbort;

                    Logger.LogDebug($"PRTaskController: Abort Officer Task '{task.Name}': {endReason}.");

                    // Abort Task and Wait
                    task.ExecutingFiber.AbortSafe();
                    GameFiber.Yield();

                    // Delete Props
                    List<Prop> myProps = PropHandler.ActiveProps.FindAll(p => p.PedAssociated == task.Officer && !p.IsPersistent);
                    foreach (Prop prop in myProps) { prop.Delete(); }

                    // Officer Ending Tasks... Only clear if player abort or not in a vehicle
                    if (officer.IsAvailable() && (playerTriggered || !officer.IsInAnyVehicle(true)))
                    {
                        // Same rule as the suspect path: kept while the officer is in a vehicle
                        // unless the player aborted.
                        officer.Tasks.Clear();
                    }

                    // Update Current Task
                    if (endReason != EPRTaskEnded.ClearAllTasks && task == CurrentPlayerTask)
                    {
                        BasicUI.DisplayHelpMessage(TaskEndedToString(endReason));
                        CurrentPlayerTask = null;
                    }

                    // No longer Active
                    UnregisterOfficerTask(officer);

                    // Invoke abort callback (e.g back to QMenu)
                    if (playerTriggered && task.OnAbortCallback != null)
                    {
                        Logger.LogDebug("PRTaskController: Invoking abort callback.");
                        task.OnAbortCallback();
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"PRTaskController.cs: StopOfficerTask (Reason: {endReason})");
                    BasicUI.DisplayErrorNotification();
                }
            });
        }

        /// <summary>
        /// ToArray snapshots the values before stopping each one. ClearAllTasks suppresses the help
        /// message and leaves CurrentPlayerTask unchanged. The extra fibers yield once and then
        /// empty each dictionary, whether or not every stop fiber has finished.
        /// </summary>
        internal static void StopAll()
        {
            foreach (PRTask task in SuspectTasks.Values.ToArray())
                StopSuspectTask(task.Suspect, EPRTaskEnded.ClearAllTasks);

            GameFiber.StartNew(delegate { GameFiber.Yield(); SuspectTasks.Clear(); });

            foreach (PRTask task in OfficerTasks.Values.ToArray())
                StopOfficerTask(task.Officer, EPRTaskEnded.ClearAllTasks);

            GameFiber.StartNew(delegate { GameFiber.Yield(); OfficerTasks.Clear(); });
        }

        /// <summary>
        /// Does nothing without a player task. It stores the message and callback on the task,
        /// shows the message with the press-to-abort hint, then polls every tick. The loop ends
        /// when the player goes off duty, the task ends or is cleared, CanBeAborted turns false, or
        /// the key is pressed.
        /// </summary>
        internal static void StartPlayerAbortListener(string loadingMsg = null, Action onAbortCallback = null)
        {
            if (CurrentPlayerTask == null) return; // No current player task...

            GameFiber.StartNew(delegate
            {
                try
                {
                    Logger.LogDebug($"PlayerAbortListener: Started: {CurrentPlayerTask.Name}.");

                    CurrentPlayerTask.PredefinedLoadingMessage = loadingMsg;
                    CurrentPlayerTask.OnAbortCallback = onAbortCallback; // Invoked when aborted by player

                    // Display loading message or default 'Press [Key] to abort'
                    BasicUI.DisplayLoadingMessage($"{(loadingMsg != null ? $"{loadingMsg}~n~" : "")}" +
                       string.Format(PRSettingsHolder.LSettings.PressToAbort, PRSettingsHolder.ISettings.GetOpenMenuString()), true);

                    // Keep listening until pressed or task has ended
                    while (EntryPoint.IsOnDuty && CurrentPlayerTask != null && CurrentPlayerTask.IsActive && CurrentPlayerTask.CanBeAborted)
                    {
                        // Abort task if key is pressed
                        if (PRSettingsHolder.ISettings.IsOpenMenuPressed())
                        {
                            // The officer branch passes Helper.MainPlayer because a player task's
                            // officer is the main player, which is what OfficerTasks is keyed by.
                            if (CurrentPlayerTask.IsSuspectTask) StopSuspectTask(CurrentPlayerTask.Suspect, EPRTaskEnded.PlayerAbort);
                            else StopOfficerTask(Helper.MainPlayer, EPRTaskEnded.PlayerAbort);

                            break;
                        }

                        GameFiber.Yield();
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "PRTaskController.cs: StartPlayerAbortListener");
                    BasicUI.DisplayErrorNotification();
                }
            }, "PlayerAbortListener: " + CurrentPlayerTask.Name);
        }

        /// <summary>
        /// Setting CanBeAborted to false makes the listener loop exit on its next check. Dropping
        /// the callback means a later stop does not treat this as a player abort. The predefined
        /// message is restored, or help is hidden, unless dontShowOriginalMsg is set.
        /// </summary>
        internal static void StopPlayerAbortListener(bool dontShowOriginalMsg = false)
        {
            if (CurrentPlayerTask == null) return;

            CurrentPlayerTask.CanBeAborted = false;
            CurrentPlayerTask.OnAbortCallback = null; // Do not invoke as abort did not trigger this

            // Continue displaying the original loading message or delete...
            if (!dontShowOriginalMsg)
            {
                if (CurrentPlayerTask.PredefinedLoadingMessage != null)
                    BasicUI.DisplayLoadingMessage(CurrentPlayerTask.PredefinedLoadingMessage, true);
                else Game.HideHelp();
            }
        }

        /// <summary>
        /// Stores the text so that a later StopPlayerAbortListener restores it, then redraws it
        /// with the abort hint.
        /// </summary>
        internal static void SetPlayerAbortListenerMessage(string loadingMsg)
        {
            if (CurrentPlayerTask == null) return;

            CurrentPlayerTask.PredefinedLoadingMessage = loadingMsg;
            BasicUI.DisplayLoadingMessage($"{loadingMsg}~n~" +
                    string.Format(PRSettingsHolder.LSettings.PressToAbort, PRSettingsHolder.ISettings.GetOpenMenuString()), true);
        }

        /// <summary>
        /// Maps the end reason to a localized help text; ClearAllTasks and any other unlisted
        /// reason hit the default.
        /// </summary>
        private static string TaskEndedToString(EPRTaskEnded taskEnded)
        {
            switch (taskEnded)
            {
                case EPRTaskEnded.SuspectDied: return PRSettingsHolder.LSettings.PedDied;
                case EPRTaskEnded.SuspectEnteredCombat: return PRSettingsHolder.LSettings.PedEnteredCombat;
                case EPRTaskEnded.SuspectEnteredPursuit: return PRSettingsHolder.LSettings.PedEluding;
                case EPRTaskEnded.SuspectBeingArrested: return PRSettingsHolder.LSettings.PedArrested;
                case EPRTaskEnded.PlayerAbort: return PRSettingsHolder.LSettings.TaskAborted;
                default: return "";
            }
        }
    }

    /// <summary>
    /// One running task: its peds, its fiber, and the flags shared by the abort listener and the
    /// control-blocking loop.
    /// </summary>
    internal sealed class PRTask
    {
        internal readonly Ped Suspect;    // This field will be NULL if this is an Officer Task
        internal readonly Ped Officer;
        internal readonly GameFiber ExecutingFiber;

        internal bool IsPlayer => Officer == Helper.MainPlayer;
        internal string Name => ExecutingFiber.Name;
        /// <summary>
        /// A null fiber counts as inactive.
        /// </summary>
        internal bool IsActive => ExecutingFiber?.IsAlive == true;
        internal bool IsSuspectTask => Suspect != null;

        // Can be bypassed by the player if true
        internal bool CanBeAborted;
        // Invoke when the player aborts task
        internal Action OnAbortCallback;

        internal string PredefinedLoadingMessage; // Loading message predefined originally (e.g Playing Animation...)
        /// <summary>
        /// True while the DisablePlayerControls loop should keep running; clearing it from outside
        /// ends the loop on its next tick.
        /// </summary>
        internal bool ArePlayerControlsDisabled;

        /// <summary>
        /// Officer-only form; Suspect is left null.
        /// </summary>
        internal PRTask(Ped officer, GameFiber executingFiber, bool canBeAborted = true)
        {
            Officer = officer;
            ExecutingFiber = executingFiber;
            CanBeAborted = canBeAborted;
        }
        internal PRTask(Ped suspect, Ped officer, GameFiber executingFiber, bool canBeAborted = true)
        {
            Suspect = suspect;
            Officer = officer;
            ExecutingFiber = executingFiber;
            CanBeAborted = canBeAborted;
        }

        /// <summary>
        /// Starts a fiber that disables the default player controls every tick while on duty, the
        /// task fiber is alive and the flag stays set. The finally block resets the flag however
        /// the loop ends. Each call starts another loop.
        /// </summary>
        internal void DisablePlayerControls()
        {
            ArePlayerControlsDisabled = true;

            GameFiber.StartNew(delegate
            {
                try
                {
                    // Block Controls
                    while (EntryPoint.IsOnDuty && IsActive && ArePlayerControlsDisabled)
                    {
                        Helper.DisableDefaultPlayerControls();
                        GameFiber.Yield();
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"PRTaskController.cs: PRTask[{Name}] DisablePlayerControls");
                    BasicUI.DisplayErrorNotification();
                }
                finally
                {
                    ArePlayerControlsDisabled = false;
                }
            });
        }
    }
}
