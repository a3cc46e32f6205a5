/*
 * Tracks one ped that the officer has stopped, and drives what happens to it: arrest and
 * uncuffing, the move, follow, sit and kneel commands, and leaning against a patrol vehicle.
 * Arrest and uncuff run a blocking ArrestPedTask and then swap the looping cuff task. Each command
 * runs on a GameFiber named after its EActionTask value, and that name is how the current command
 * is later identified. Setting IsArrested updates the blip, the LSPDFR arrest flag and a freshly
 * rolled resistance action. The nested LeanVehicle watches the leaning scenario on fibers and
 * restarts it a bounded number of times.
 */
using Rage;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.API;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Natives.Enums;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.PedStop.Utils;
using PolicingRedefined.Interaction.Modules.Resistance;
using PolicingRedefined.Settings;
using System;
using System.Drawing;
using System.Threading;

namespace PolicingRedefined.Interaction.Modules.PedStop;
internal sealed class StoppedPed
{
    /// <summary>
    /// Taken from a global counter that is read and then incremented, so each instance gets the
    /// next value; it is shown only by ToString.
    /// </summary>
    private readonly int _id;
    private bool _isArrested;
    internal readonly Ped Ped;
    internal Blip Blip;
    internal IStoppedFrom StoppedFrom;
    internal bool IsClearingScenarioTask;
    /// <summary>
    /// The fiber's name holds an EActionTask value, and ActionTaskType parses it back from that
    /// name.
    /// </summary>
    internal GameFiber ActiveActionTask;
    internal PedCuffAnimTask ActiveCuffTask;
    internal readonly LeanVehicle LeanVeh;

    internal bool IsStoppedFromVehicle => StoppedFrom is StoppedFromVehicle;
    internal StoppedFromVehicle AsStoppedFromVehicle => StoppedFrom as StoppedFromVehicle;
    internal bool IsStoppedFromScenario => StoppedFrom is StoppedFromScenario;
    internal StoppedFromScenario AsStoppedFromScenario => StoppedFrom as StoppedFromScenario;
    /// <summary>
    /// Works only because every command fiber is started with nameof(EActionTask.X) as its name.
    /// </summary>
    internal EActionTask ActionTaskType => ActiveActionTask == null ? EActionTask.None : ActiveActionTask.Name.ToEnum<EActionTask>();
    internal ArrestPedTask ArrestTask { get; private set; }
    internal ArrestPedTask UncuffTask { get; private set; }
    internal ECuffsLocation CuffsLocation => ActiveCuffTask?.CuffsLocation ?? ECuffsLocation.None;

    /// <summary>
    /// Assigning this property runs HandleArrestedStateChanged even when the value does not change;
    /// SetPedIsArrestedWithoutBlip sets the field without those side effects.
    /// </summary>
    internal bool IsArrested
    {
        get => _isArrested;
        set
        {
            _isArrested = value;
            HandleArrestedStateChanged();
        }
    }

    internal StoppedPed(Ped ped)
    {
        Ped = ped;
        _id = Helper.GlobalIdIndex++;

        // A blip is created for the ped as soon as it counts as stopped, and LeanVeh is created
        // here so it is never null on an instance.
        SetBlip(EBlipType.Default);
        LeanVeh = new(this);
    }

    /// <summary>
    /// Cuffs the ped at once with no arrest animation, which is why the cuff task gets no existing
    /// prop and the event gets no officer.
    /// </summary>
    internal void ArrestViaAPI(bool frontCuffs)
    {
        ECuffsLocation cuffsLocation = frontCuffs
            ? ECuffsLocation.Front
            : ECuffsLocation.Rear;

        ActiveCuffTask = new(Ped, cuffsLocation, null);
        ActiveCuffTask.Start(); 

        IsArrested = true;

        EventsAPI.InvokePedArrestedEvent(Ped, null, frontCuffs);             // Trigger Event
    }

    /// <summary>
    /// Blocks the calling fiber until the arrest animation finishes, so call it from a fiber that
    /// may wait.
    /// </summary>
    internal void Arrest(Ped arrestingOfficer, bool frontCuffs)
    {
        if (Ped.IsInAnyVehicle(false))
        {
            // The ped is made to leave any vehicle first, and the method returns early if that
            // wait leaves either ped unavailable.
            Ped.Tasks.LeaveVehicle(LeaveVehicleFlags.None).WaitForCompletion();

            if (!Ped.IsAvailable() || !arrestingOfficer.IsAvailable())
            {
                return;
            }
        }

        if (LeanVeh.IsLeaning || ActiveActionTask != null)
        {
            // Cancels leaning and any command without a message so they do not fight the arrest
            // animation.
            StopAnyAction(false);

            if (!Ped.IsAvailable() || !arrestingOfficer.IsAvailable())
            {
                return;
            }
        }

        ECuffsLocation cuffsLocation = frontCuffs
            ? ECuffsLocation.Front
            : ECuffsLocation.Rear;

        ArrestTask = new(arrestingOfficer, this, cuffsLocation, false, null);

        if (arrestingOfficer.IsPlayer)
        {
            // For a player officer, aborting stops the arrest task and clears the officer's own
            // tasks.
            PRTaskController.StartPlayerAbortListener(PRSettingsHolder.LSettings.PedArrestInProgress,
                () =>
                {
                    ArrestTask.Stop();
                    arrestingOfficer.Tasks.Clear();
                });
        }

        ArrestTask.Start();
        ArrestTask.WaitForCompletion();

        if (!Ped.IsAvailable())
        {
            return;         // If, for some reason, the ped is deleted during 'WaitForCompletion', return early.
        }
        
        Ped.Tasks.Clear();      // Ensure player-arrested peds don't force move into a vehicle after the arrest.

        // The cuff prop made by the arrest task is handed to the looping cuff task, so the same
        // prop stays on the ped.
        ActiveCuffTask = new(Ped, cuffsLocation, ArrestTask.Cuffs);
        ActiveCuffTask.Start();

        // Setting this runs HandleArrestedStateChanged, which switches the blip to the arrested
        // style and rolls the resistance action.
        IsArrested = true;

        EventsAPI.InvokePedArrestedEvent(Ped, arrestingOfficer, frontCuffs);     // Trigger Event

        if (arrestingOfficer.IsPlayer)
        {
            PRTaskController.StopPlayerAbortListener(true);
            BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.PedArrestResult);
        }
    }

    /// <summary>
    /// Expects an active cuff task, since it reads its cuffs and location; like Arrest it blocks
    /// until the animation ends.
    /// </summary>
    internal void Uncuff(Ped arrestingOfficer)
    {
        // Copied before the cuff task is stopped so that the abort callback can rebuild cuffs on
        // the same side.
        ECuffsLocation cuffsLocation = CuffsLocation;

        UncuffTask = new(arrestingOfficer, this, cuffsLocation, true, ActiveCuffTask.Cuffs);

        if (arrestingOfficer.IsPlayer)
        {
            PRTaskController.StartPlayerAbortListener(PRSettingsHolder.LSettings.PedUncuffInProgress,
                () =>
                {
                    UncuffTask.Stop();
                    arrestingOfficer.Tasks.Clear();
                    // On abort the ped is re-cuffed, reusing the existing prop only while it still
                    // exists in the world and otherwise letting a new cuff task start with no
                    // prop.
                    ActiveCuffTask = ActiveCuffTask?.Cuffs != null && ActiveCuffTask.Cuffs.PropObject.Exists()
                        ? new(Ped, cuffsLocation, ActiveCuffTask.Cuffs)
                        : new(Ped, cuffsLocation, null);
                    ActiveCuffTask.Start();
                });
        }

        ActiveCuffTask.Stop();      // Have to stop the cuff task or the cuff prop won't be removed correctly

        UncuffTask.Start();
        UncuffTask.WaitForCompletion();

        IsArrested = false;

        if (arrestingOfficer.IsPlayer)
        {
            PRTaskController.StopPlayerAbortListener(true);
            BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.PedUncuffResult);
        }
    }

    /// <summary>
    /// The location comes from GoToPosition even when no task is returned.
    /// </summary>
    internal void MoveToPosition(out Location location)
    {
        var task = SimplePedTasks.GoToPosition(this, out location);

        if (task == null)
        {
            ActiveActionTask = null;

            return;
        }

        BasicUI.DisplayLoadingMessage(PRSettingsHolder.LSettings.PedCommandMoveInProgress);

        ActiveActionTask = GameFiber.StartNew(() =>
        {
            // Waits up to 30000 ms, ending sooner when the ped stops being available or the move
            // task ends.
            GameFiber.WaitWhile(() => this.IsAvailable() && task.IsActive, 30000);

            ActiveActionTask = null;

            BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.PedCommandMoveResult);
        }, nameof(EActionTask.Move));
    }

    /// <summary>
    /// The fiber only sets up the follow and look-at tasks and then ends; ActiveActionTask keeps
    /// pointing to it, so ActionTaskType still reports Follow until StopAnyAction clears it.
    /// </summary>
    internal void Follow()
    {
        ActiveActionTask = GameFiber.StartNew(() =>
        {
            var task = SimplePedTasks.FollowPlayer(Ped);

            if (task == null)
            {
                ActiveActionTask = null;

                return;
            }

            NativeFunctions.TaskLookAtEntity(Ped, Helper.MainPlayer, -1, EScriptLookFlag.Default, EScriptLookPriority.Medium);

            BasicUI.DisplayLoadingMessage(PRSettingsHolder.LSettings.PedCommandFollowInProgress, false);
        }, nameof(EActionTask.Follow));
    }

    internal void SitDown(bool playInitialEntryAnim = true, bool showUiNotif = true)
    {
        ActiveActionTask = GameFiber.StartNew(() =>
        {
            // This fiber keeps looping only while it is still the stored action, so starting
            // another command or clearing ActiveActionTask ends the loop.
            GameFiber localGameFiber = ActiveActionTask;

            if (showUiNotif)
            {
                BasicUI.DisplayLoadingMessage(PRSettingsHolder.LSettings.PedCommandSitDownInProgress, false);
            }

            var task = SimplePedTasks.SitDown(Ped, playInitialEntryAnim);

            while (EntryPoint.IsOnDuty && Ped.IsAvailable() && ActiveActionTask == localGameFiber)
            {
                // Restarts the sit animation without its entry part when it stops playing, but not
                // while the ped is ragdolled.
                if (!task.IsPlaying && !Ped.IsRagdoll)
                {
                    SimplePedTasks.SitDown(Ped, false);
                }

                GameFiber.Yield();
            }
        }, nameof(EActionTask.SitDown));
    }

    internal void KneelDown(bool showUiNotif = true)
    {
        ActiveActionTask = GameFiber.StartNew(() =>
        {
            GameFiber localGameFiber = ActiveActionTask;

            if (showUiNotif)
            {
                BasicUI.DisplayLoadingMessage(PRSettingsHolder.LSettings.PedCommandKneelDownInProgress, false);
            }

            // Uses the same loop as SitDown: the kneel is kept up while this fiber is current, and
            // it is re-entered without the initial part.
            var task = SimplePedTasks.KneelDown(Ped, true);

            while (EntryPoint.IsOnDuty && Ped.IsAvailable() && ActiveActionTask == localGameFiber)
            {
                if (!task.IsPlaying && !Ped.IsRagdoll)
                {
                    SimplePedTasks.KneelDown(Ped, false);
                }

                GameFiber.Yield();
            }
        }, nameof(EActionTask.KneelDown));
    }

    /// <summary>
    /// Also called from Arrest with no message; leaning is stopped even when no command fiber
    /// exists.
    /// </summary>
    internal void StopAnyAction(bool showUiNotif = true)
    {
        if (LeanVeh.IsLeaning)
        {
            LeanVeh.StopLeaningAgainstPatrolVehicle();
        }

        if (ActiveActionTask == null)
        {
            return;
        }

        // Read before ActiveActionTask is nulled, because ActionTaskType is derived from that
        // field.
        EActionTask actionTaskType = ActionTaskType;

        if (showUiNotif)
        {
            BasicUI.DisplayHelpMessage(actionTaskType switch
            {
                EActionTask.Move => PRSettingsHolder.LSettings.PedCommandMoveAbort,
                EActionTask.Follow => PRSettingsHolder.LSettings.PedCommandFollowAbort,
                EActionTask.SitDown or EActionTask.KneelDown => PRSettingsHolder.LSettings.PedCommandSitOrKneelDownAbort,
                _ => PRSettingsHolder.LSettings.NotApplicable
            });
        }

        ActiveActionTask.AbortSafe();
        ActiveActionTask = null;

        // Sitting and kneeling get a stand-up animation, waiting up to 4000 ms; any other command
        // just has its tasks cleared.
        switch (actionTaskType)
        {
            case EActionTask.SitDown:
                SimplePedTasks.StandUpFromSit(Ped).WaitForCompletion(4000);
                break;
            case EActionTask.KneelDown:
                SimplePedTasks.StandUpFromKneel(Ped).WaitForCompletion(4000);
                break;
            default:
                Ped.Tasks.Clear();
                break;
        }

        // Turns the ped to face the player for 1500 ms after any stopped command.
        NativeFunctions.TaskTurnToFaceEntity(Ped, Helper.MainPlayer, 1500);
    }

    /// <summary>
    /// Updates only the field and the LSPDFR flag; the blip, the resistance roll and StoppedFrom
    /// are left as they are.
    /// </summary>
    internal void SetPedIsArrestedWithoutBlip(bool value)
    {
        _isArrested = value;

        Functions.SetPedCantBeArrestedByPlayer(Ped, _isArrested);
    }

    internal bool HasPedData()
    {
        return PedRuntimeDataController.HasPedRuntimeData(Ped);
    }

    internal PedRuntimeData GetPedData()
    {
        return PedRuntimeDataController.GetPedRuntimeData(Ped);
    }

    /// <summary>
    /// The ped is dismissed only if it still exists, but the action fiber is aborted in either
    /// case.
    /// </summary>
    internal void Dismiss()
    {
        if (Ped.Exists())
        {
            Ped.Dismiss();
        }

        ActiveActionTask.AbortSafe();
    }

    public override string ToString()
    {
        // Falls back to a fixed placeholder name once the ped no longer exists, so logs can still
        // tell instances apart by id.
        return $"{(Ped.Exists() ? Ped.Model.Name : "UNKNOWN_MODEL")} (Id: {_id})";
    }

    /// <summary>
    /// Both conversions read value.Ped, so a null StoppedPed throws a NullReferenceException here.
    /// </summary>
    public static implicit operator Ped(StoppedPed value) => value.Ped;

    public static implicit operator Vector3(StoppedPed value) => value.Ped.Position;

    private void HandleArrestedStateChanged()
    {
        // Keeps LSPDFR's own player arrest from acting on the ped while it is arrested here, and
        // allows it again on release.
        Functions.SetPedCantBeArrestedByPlayer(Ped, _isArrested);

        if (_isArrested)
        {
            SetBlip(EBlipType.Arrested);

            PedRuntimeData pedData = GetPedData();
            // Rolled again on each arrest, with the chance taken from settings.
            bool uncooperative = Helper.GetRandomChance(PRSettingsHolder.ISettings.PedResistanceUncooperativeChance);
            pedData.SetResistanceAction(uncooperative
                ? EResistanceAction.Uncooperative
                : EResistanceAction.None);

            if (IsStoppedFromScenario)
            {
                // Once the ped is arrested, it is no longer treated as stopped from a scenario.
                StoppedFrom = null;
            }
        }
        else
        {
            SetBlip(EBlipType.Default);
        }
    }

    private void SetBlip(EBlipType blipType)
    {
        // The blip is created only once and then restyled, so switching states reuses the same
        // blip.
        if (!Blip.Exists())
        {
            Blip = new(Ped);
        }

        switch (blipType)
        {
            case EBlipType.Default:
                Blip.Sprite = (BlipSprite)280;
                Blip.Color = Color.Orange;
                break;
            case EBlipType.Arrested:
                Blip.Sprite = (BlipSprite)188;
                Blip.Color = Color.Red;
                break;
        }
    }

    private enum EBlipType
    {
        Default,
        Arrested
    }

    internal sealed class LeanVehicle
    {
        /// <summary>
        /// The leaning scenario can be restarted at most this many times after a fresh start.
        /// </summary>
        private const int MaxRecursiveCalls = 10;
        /// <summary>
        /// A squared distance: 0.49 means the ped may drift 0.7 units from the vehicle's front
        /// before leaning stops.
        /// </summary>
        private const float ProcDistSq = 0.49f;
        private const string ScenarioName = "world_human_leaning";
        private GameFiber _preProcess, _process;
        private int _recursiveCallCount;

        /// <summary>
        /// A fresh call resets the count to 0 and each restart adds 1. After the tenth restart the
        /// count is 10, so 10 &lt; 10 is false and the next failure stops leaning.
        /// </summary>
        private bool AllowRecursiveCall => _recursiveCallCount < MaxRecursiveCalls;
        internal readonly StoppedPed StoppedPed;
        internal Ped Ped => StoppedPed.Ped;
        internal Vehicle VehicleLeaningAgainst { get; private set; }
        internal bool IsLeaning { get; private set; }
        internal Vector3 Position { get; private set; }

        internal LeanVehicle(StoppedPed ped)
        {
            IsLeaning = false;
            VehicleLeaningAgainst = null;
            StoppedPed = ped;
        }

        internal void LeanAgainstPatrolVehicle(Vehicle vehicle, bool recursiveCall = false)
        {
            // Restarts clear IsLeaning before calling back in, because a call made while leaning
            // returns here and does nothing.
            if (IsLeaning)
            {
                return;
            }

            VehicleLeaningAgainst = vehicle;
            IsLeaning = true;

            if (recursiveCall)
            {
                _recursiveCallCount++;
            }
            else
            {
                _recursiveCallCount = 0;
            }

            // Stands the ped 0.1 units ahead of the vehicle's front, at ground height plus the
            // ped's current height above ground, or at its own Z when no ground is found.
            var pos = vehicle.FrontPosition + (vehicle.ForwardVector * 0.1f);
            pos.Z = World.GetGroundZ(pos, false, false) is { } groundZ
                ? groundZ + NativeFunctions.GetEntityHeightAboveGround(Ped)
                : Ped.Position.Z;

            Position = pos;

            // Existing tasks are cleared before the scenario starts, and PreProcess then waits for
            // the scenario to become active.
            Ped.Tasks.Clear();

            NativeFunctions.TaskStartScenarioAtPosition(Ped, ScenarioName, Position, vehicle.Heading, 0, true, false);
            PreProcess();
        }

        /// <summary>
        /// Both watcher fibers are aborted here, which is why they call this method on a new fiber
        /// rather than directly.
        /// </summary>
        internal void StopLeaningAgainstPatrolVehicle(bool immediateExit = false)
        {
            Logger.LogDebug("LeanVehicle: Stopping.");

            IsLeaning = false;
            VehicleLeaningAgainst = null;

            _preProcess.AbortSafe();
            _process.AbortSafe();

            if (Ped.IsAvailable())
            {
                Ped.ClearTasksWithScenarioExit(immediateExit);
            }

            Logger.LogDebug("LeanVehicle: Stopped.");
        }

        private void PreProcess()
        {
            _preProcess = GameFiber.StartNew(() =>
            {
                try
                {
                    Logger.LogDebug("LeanVehicle: Start pre-process.");

                    while (EntryPoint.IsOnDuty && IsLeaning)
                    {
                        // When the ped or vehicle is gone, leaning is stopped with an immediate
                        // scenario exit.
                        if (!Ped.IsAvailable() || !VehicleLeaningAgainst.Exists())
                        {
                            GameFiber.StartNew(() => StopLeaningAgainstPatrolVehicle(true));

                            return;
                        }

                        // The scenario has dropped and the ped is not ragdolled, so leaning is
                        // restarted if the restart limit still allows it.
                        if (!NativeFunctions.IsPedUsingScenario(Ped, ScenarioName) && !Ped.IsRagdoll)
                        {
                            if (!AllowRecursiveCall)
                            {
                                Logger.LogDebug("LeanVehicle: Max recursive calls reached, stopping pre-process.");

                                GameFiber.StartNew(() => StopLeaningAgainstPatrolVehicle(true));

                                return;
                            }

                            Logger.LogDebug("LeanVehicle: Restarting from pre-process.");

                            IsLeaning = false;
                            LeanAgainstPatrolVehicle(VehicleLeaningAgainst, true);

                            return;
                        }

                        // Once the scenario is active, watching passes to Process and this fiber
                        // ends.
                        if (NativeFunctions.IsPedActiveInScenario(Ped))
                        {
                            Process();

                            return;
                        }

                        GameFiber.Yield();
                    }
                }
                catch (ThreadAbortException)
                {
                    // ignored
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "StoppedPed.cs: LeanVehicle: PreProcess");
                    BasicUI.DisplayErrorNotification();
                }
            });
        }

        private void Process()
        {
            // Any earlier process fiber is aborted so that only one distance watcher runs at a
            // time.
            _process.AbortSafe();

            _process = GameFiber.StartNew(() =>
            {
                try
                {
                    // Called from within the new fiber; the pre-process fiber has already returned
                    // after calling Process.
                    _preProcess.AbortSafe();

                    Logger.LogDebug("LeanVehicle: Started process.");

                    while (EntryPoint.IsOnDuty && IsLeaning)
                    {
                        // Leaning also ends when the ped drifts more than 0.7 units from the
                        // vehicle's front, for example if pushed or if the vehicle moves.
                        if (!Ped.IsAvailable()
                            || !VehicleLeaningAgainst.Exists()
                            || VehicleLeaningAgainst.FrontPosition.DistanceSquared(Ped) > ProcDistSq)
                        {
                            GameFiber.StartNew(() => StopLeaningAgainstPatrolVehicle(true));

                            return;
                        }

                        if (!NativeFunctions.IsPedUsingScenario(Ped, ScenarioName) && !Ped.IsRagdoll)
                        {
                            if (!AllowRecursiveCall)
                            {
                                Logger.LogDebug("LeanVehicle: Max recursive calls reached, stopping process.");

                                GameFiber.StartNew(() => StopLeaningAgainstPatrolVehicle(true));

                                return;
                            }

                            Logger.LogDebug("LeanVehicle: Restarting from process.");

                            IsLeaning = false;
                            LeanAgainstPatrolVehicle(VehicleLeaningAgainst, true);

                            return;
                        }

                        GameFiber.Yield();
                    }
                }
                catch (ThreadAbortException)
                {
                    // ignored
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "StoppedPed.cs: LeanVehicle: Process");
                    BasicUI.DisplayErrorNotification();
                }
            });
        }
    }
}

internal static class StoppedPedExtensions
{
    /// <summary>
    /// Returns false for a null reference instead of throwing, so it can be called on a StoppedPed
    /// that may not exist.
    /// </summary>
    internal static bool IsAvailable(this StoppedPed stoppedPed) => stoppedPed != null && stoppedPed.Ped.IsAvailable();
}
