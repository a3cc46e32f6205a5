/*
 * Runs one resistance behaviour for one suspect against one officer. Constructing an action
 * registers it as the suspect's executing action in the shared ResistanceData. Execute then runs
 * the subclass's Action on its own game fiber, and Stop aborts that fiber. While Action runs, it
 * can stall first with TrySuspectIgnoringOfficer and release the suspect from any open stop menu
 * or stop controller. The stall and later repeats in the controller report resistance through
 * DisplayResistingNotification.
 */
using System;
using System.Threading;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using PolicingRedefined.Interaction.Modules.VehicleStop;
using PolicingRedefined.Settings;
using Rage;

namespace PolicingRedefined.Interaction.Modules.Resistance;

internal abstract class ResistanceAction
{
    /// <summary>
    /// Speech names for PlayAmbientSpeech; one is picked at random for each resisting notification.
    /// </summary>
    private static readonly string[] InsultVoiceLines =
    [
        "FIGHT", "GENERIC_INSULT_HIGH", "GENERIC_CURSE_MED", "CHALLENGE_THREATEN", "GENERIC_CURSE_HIGH",
        "GENERIC_INSULT_HIGH_01"
    ];

    internal readonly Ped Suspect;
    internal readonly Ped Officer;

    internal readonly PedRuntimeData SuspectRuntimeData;

    /// <summary>
    /// Stays null until Execute runs; the property pattern in IsExecuting treats null as not
    /// executing.
    /// </summary>
    private protected GameFiber ExecutingFiber;

    internal bool IsExecuting => ExecutingFiber is { IsAlive: true };

    internal ResistanceData ResistanceData => SuspectRuntimeData.ResistanceData;

    internal ResistanceAction(Ped suspect, Ped officer)
    {
        Suspect = suspect;
        Officer = officer;
        SuspectRuntimeData = PedRuntimeDataController.GetPedRuntimeData(suspect);
        // A newly constructed action replaces any earlier one in the shared ResistanceData before
        // Execute is even called.
        ResistanceData.ExecutingAction = this;
    }

    internal abstract EResistanceAction GetEnum();

    private protected abstract void Action(bool skipIgnorance = false);

    internal void Execute(bool skipIgnorance = false)
    {
        // Action runs on its own fiber because subclasses wait (ignore stall, animations, combat
        // loop), so the caller returns at once.
        ExecutingFiber = GameFiber.StartNew(() =>
        {
            try
            {
                Logger.LogDebug($"ResistanceController: Suspect '{Suspect.Model.Name}': {GetEnum()}.");
                // Cleared before each run so a surrender from an earlier action does not end this
                // one. A surrender during this run's stall sets the flag again.
                ResistanceData.HasSurrendered = false;
                Action(skipIgnorance);
            }
            catch (ThreadAbortException)
            {
                return;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, $"ResistanceAction.cs: Execute[{GetEnum()}]");
                BasicUI.DisplayErrorNotification();
            }
        });
    }

    internal void Stop()
    {
        if (!IsExecuting)
        {
            return;
        }

        Logger.LogDebug($"ResistanceController: Suspect '{Suspect.Model.Name}': STOP: {GetEnum()}.");
        ExecutingFiber.AbortSafe();
    }

    /// <summary>
    /// Returns true when the caller should go on resisting and false when it should give up. A
    /// suspect in a vehicle skips the stall entirely. Otherwise the suspect wanders off or turns to
    /// face the officer, waiting a random time that ends early if either ped or the player becomes
    /// unavailable.
    /// </summary>
    internal bool TrySuspectIgnoringOfficer()
    {
        if (Suspect.IsInAnyVehicle(true))
        {
            return true;
        }

        // The controller compares this count against DefaultMinUncooperativeAmount to decide when
        // repeated attempts add the force text.
        ResistanceData.AmountUncooperative++;
        DisplayResistingNotification(false);

        // While set, IsPedResisting reports the suspect as resisting. A repeated TryResisting then
        // shows the notice again instead of starting a second action.
        ResistanceData.IsIgnoringOfficer = true;

        if (ResistanceData.ShouldWalkAwayBeforeResisting)
        {
            Suspect.Tasks.Wander();
        }
        else
        {
            Suspect.Tasks.Clear();
            NativeFunctions.TaskTurnToFaceEntity(Suspect, Officer, 1500);
        }

        // Random number of seconds between the configured minimum and maximum ignore times; it is
        // converted to milliseconds as WaitWhile's timeout.
        int waitInSeconds = Helper.Rndm.Next(PRSettingsHolder.ISettings.PedResistanceMinIgnoreTime,
                                             PRSettingsHolder.ISettings.PedResistanceMaxIgnoreTime);
        Logger.LogDebug($"ResistanceManager: Waiting {waitInSeconds}s.");
        GameFiber.WaitWhile(() => Suspect.IsAvailable() && Officer.IsAvailable() && !Helper.IsMainPlayerDead,
                            waitInSeconds * 1000);

        ResistanceData.IsIgnoringOfficer = false;

        // TrySurrendering sets this flag during the stall, which cancels the resistance.
        if (ResistanceData.HasSurrendered)
        {
            return false;
        }

        if (Suspect.IsAvailable())
        {
            return true;
        }

        // The suspect became unavailable but still exists, so its persistence is switched off
        // before the action is abandoned.
        if (Suspect.Exists())
        {
            Suspect.SetPersistent(false, true);
        }

        return false;
    }

    /// <summary>
    /// Closes at most one menu: the first, in ped-stop, traffic-stop, vehicle-stop order, whose
    /// current suspect is this ped.
    /// </summary>
    internal void HandleSuspectInMenus()
    {
        if (PedStopMenu.Suspect?.Ped == Suspect)
        {
            PedStopMenu.Instance.Close();
            return;
        }

        if (TrafficStopMenu.SelectedSuspect?.Ped == Suspect)
        {
            TrafficStopMenu.Instance.Close();
            return;
        }

        if (VehicleStopMenu.SuspectVehicle?.Driver == Suspect)
        {
            VehicleStopMenu.Instance.Close();
        }
    }

    /// <summary>
    /// Ends at most one stop holding the suspect, checked as pullover, on-foot traffic stop,
    /// stopped vehicle, then ped stop.
    /// </summary>
    internal void HandleSuspectInControllers()
    {
        if (TrafficStopController.PulloverParticipants.Contains(Suspect))
        {
            Functions.ForceEndCurrentPullover();
            return;
        }

        if (OnFootTrafficStopController.DoesCurrentHavePed(Suspect))
        {
            OnFootTrafficStopController.EndCurrent(false);
            return;
        }

        if (VehicleStopController.IsVehicleStopped(Suspect.CurrentVehicle))
        {
            VehicleStopController.ReleaseStoppedVehicle(
                VehicleStopController.AsStoppedVehicle(Suspect.CurrentVehicle), false, true);
            return;
        }

        if (!PedStopController.IsPedStopped(Suspect))
        {
            return;
        }

        PedStopController.ReleaseStoppedPed(Suspect, false);
    }

    /// <summary>
    /// useForce appends the extra localized text. The notice is shown only when the officer is the
    /// main player, but the insult plays for any officer.
    /// </summary>
    internal void DisplayResistingNotification(bool useForce)
    {
        if (Officer == Helper.MainPlayer)
        {
            BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.Interaction}",
                                        $"{PRSettingsHolder.LSettings.PedResisting}{(useForce ? $" {PRSettingsHolder.LSettings.PedResistingExtra}" : "")}",
                                        false);
        }

        // Separate fiber so the up to 5-second speech wait does not hold up the resisting action.
        GameFiber.StartNew(() =>
        {
            // The speech block is lifted so the insult can play. For a ped still held in a ped
            // stop, the block is restored once the line ends or 5 seconds pass, provided the
            // suspect is still available.
            NativeFunctions.BlockAllSpeechFromPed(Suspect, false, false);
            Suspect.PlayAmbientSpeech(InsultVoiceLines.Random()!);
            if (!PedStopController.IsPedStopped(Suspect))
            {
                return;
            }

            GameFiber.WaitWhile(() => Suspect.IsAnySpeechPlaying, 5000);

            if (!Suspect.IsAvailable() || !PedStopController.IsPedStopped(Suspect))
            {
                return;
            }
            
            NativeFunctions.BlockAllSpeechFromPed(Suspect, true, false);
        });
    }
}
