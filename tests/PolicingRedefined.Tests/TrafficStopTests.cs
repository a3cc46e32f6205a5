using System.Collections.Generic;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.API;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Assets.VehicleAttributes;
using PolicingRedefined.Interaction.Managers;
using PolicingRedefined.Interaction.Modules.General;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using PolicingRedefined.Interaction.Modules.VehicleStop;
using PolicingRedefined.Settings;
using Rage;
using Rage.Native;
using Rage.StandIn;
using RAGENativeUI;
using Xunit;

namespace PolicingRedefined.Tests;

[Collection("Plugin")]
public sealed class TrafficStopTests
{
    private static LocalizationSettings L => PRSettingsHolder.LSettings;

    private static Ped Player => Game.LocalPlayer.Character;

    /// <summary>Puts the player on foot at (2000, y) facing north, and a car with a driver 2.5 m ahead (driver's window on the player's side).</summary>
    private static (Vehicle Car, Ped Driver) CarInFront(float y, string model = "blista")
    {
        Player.Tasks.ClearImmediately();
        Player.Position = new Vector3(2000f, y, 0f);
        Player.Heading = 0f;
        // The car centre is 0.5 m right of and 2.5 m ahead of the player. Each test passes its own
        // y (0, 100, … 2600), so cars from different tests never share a spot.
        var car = new Vehicle(model, new Vector3(2000.5f, y + 2.5f, 0f), 0f);
        return (car, Occupant(car, -1));
    }

    private static Ped Occupant(Vehicle car, int seat)
    {
        var ped = new Ped("a_m_y_business_01", car.Position, 0f);
        ped.WarpIntoVehicle(car, seat);
        // With resistance chance at 0, no step depends on a random resistance roll.
        PedRuntimeDataController.GetPedRuntimeData(ped).ResistanceData.Chance = 0;
        return ped;
    }

    /// <summary>LSPDFR pulls the car over; the player taps T beside it.</summary>
    private static UIMenu OpenTrafficStop(Vehicle car)
    {
        Functions.StandInStartPullover(car);
        // These frames let the plug-in take over the pull-over before T is pressed.
        GameLoop.RunFrames(5);
        PluginFixture.Press(Keys.T);
        Assert.True(TrafficStopMenu.Menu!.Visible);
        return TrafficStopMenu.Menu;
    }

    /// <summary>Double-tap T facing the driver; the plug-in times the taps in real time, so a slow machine may need another double tap.</summary>
    private static void DoubleTapT()
    {
        // The loop stops as soon as any menu is visible, so a late extra double tap never lands on
        // an open menu. After three tries it gives up without failing, and the caller's asserts
        // report it.
        for (int i = 0; i < 3 && !UIMenu.IsAnyMenuVisible; i++)
        {
            PluginFixture.Press(Keys.T);
            PluginFixture.Press(Keys.T);
            GameLoop.RunFrames(3);
        }
    }

    /// <summary>Double-tap T facing the driver, then vehicle stop menu > "Initiate traffic stop".</summary>
    private static OnFootTrafficStop StartOnFootStop()
    {
        DoubleTapT();
        Choose(VehicleStopMenu.Menu, L.InitiateTrafficStop);
        Assert.True(GameLoop.RunUntil(() => OnFootTrafficStopController.Current != null, 60));
        return OnFootTrafficStopController.Current!;
    }

    private static void Choose(UIMenu menu, string text, int scrollRight = 0)
    {
        // There is at most one Down press per item, so a missing entry ends the loop and the
        // Contains assert reports it instead of scrolling forever.
        for (int i = 0; i < menu.MenuItems.Count && !menu.CurrentItem!.Text.Contains(text); i++) PluginFixture.Press(Keys.Down);
        Assert.Contains(text, menu.CurrentItem!.Text);
        // Right presses pick a list item's value. For example, "Request information" with 3 gives
        // All info, with 1 gives the ID only, and "Ask driver to pull over" with 1 gives Follow.
        for (int i = 0; i < scrollRight; i++) PluginFixture.Press(Keys.Right);
        PluginFixture.Press(Keys.Return);
    }

    /// <summary>
    /// The call's result is negated, so true means the window is down. Index 0 is the window on the
    /// player's side in CarInFront.
    /// </summary>
    private static bool IsWindowDown(Vehicle car, int index) => !NativeFunction.CallByHash<bool>(0x46E571A0E20D01F1, car, index);

    /// <summary>
    /// CleanUp is also called in the middle of tests, so every step must tolerate running again.
    /// Menus and stops are ended before entities are deleted, and the final frames let the plug-in
    /// see the deletions before the next test.
    /// </summary>
    private static void CleanUp(params Entity[] entities)
    {
        PluginFixture.CloseMenus();
        if (Functions.GetCurrentPullover() != null) Functions.ForceEndCurrentPullover();
        OnFootTrafficStopController.EndCurrent();
        Player.Tasks.ClearImmediately();
        foreach (Entity entity in entities)
        {
            // Entities may already be gone, for example the ped deleted by the pursuit test, so
            // deletion is guarded.
            if (entity.Exists()) entity.Delete();
        }
        GameLoop.RunFrames(5);
    }

    // D1: an LSPDFR pull-over is taken over (vehicle, participants, runtime data), walking up to the driver shows
    // the help to open the menu, and the end of the pull-over clears it and closes the menu.
    [Fact]
    public void PulloverIsHookedAndEnded()
    {
        (Vehicle car, Ped driver) = CarInFront(0f);
        try
        {
            // The mark is taken before the pull-over so that the help shown on walking up is
            // captured.
            int mark = PluginFixture.Mark;
            UIMenu menu = OpenTrafficStop(car);
            Assert.Contains("[help] ~BLIP_INFO_ICON~  " + string.Format(L.OpenTrafficStopMenu, PRSettingsHolder.ISettings.GetOpenMenuString()), PluginFixture.PrintedSince(mark));
            Assert.Equal(car, TrafficStopController.PulloverVehicle);
            Assert.Equal(new List<Ped> { driver }, TrafficStopController.PulloverParticipants);
            Assert.True(VehicleRuntimeDataController.HasVehicleRuntimeData(car));

            Functions.ForceEndCurrentPullover();
            // The plug-in needs these frames to see the end of the pull-over.
            GameLoop.RunFrames(2);
            Assert.Null(TrafficStopController.PulloverVehicle);
            Assert.Empty(TrafficStopController.PulloverParticipants);
            Assert.False(menu.Visible);
        }
        finally { CleanUp(driver, car); }
    }

    // D2: T beside the stopped car opens the traffic stop menu on the nearest occupant and rolls down the window on the player's side.
    [Fact]
    public void TapTOpensTrafficStopMenu()
    {
        (Vehicle car, Ped driver) = CarInFront(100f);
        try
        {
            int mark = PluginFixture.Mark;
            UIMenu menu = OpenTrafficStop(car);
            string printed = PluginFixture.PrintedSince(mark);
            Assert.Contains("[menu] Policing Redefined | PR " + L.TrafficStopMenu, printed);
            Assert.Contains($"{L.Occupant} < {L.Driver} >", printed);
            Assert.Equal(driver, TrafficStopMenu.SelectedSuspect!.Ped);
            // Only the window on the player's side goes down.
            Assert.True(IsWindowDown(car, 0));
            Assert.False(IsWindowDown(car, 1));
        }
        finally { CleanUp(driver, car); }
    }

    // D3: "Request information" = All info: the driver hands over the papers; licence/ID, registration and insurance
    // notifications show, the driver counts as identified and OnDriverIDGiven is raised.
    [Fact]
    public void RequestAllInformationFromDriver()
    {
        (Vehicle car, Ped driver) = CarInFront(200f);
        var given = new List<Ped>();
        // The handler is kept in a variable so the same instance can be removed in finally. The
        // event is static, and a handler left attached would record into later tests.
        IdentificationGivenDelegate handler = (ped, _) => given.Add(ped);
        EventsAPI.OnDriverIDGiven += handler;
        try
        {
            UIMenu menu = OpenTrafficStop(car);
            // The mark is taken after opening, so only output from the request itself is checked.
            int mark = PluginFixture.Mark;
            Choose(menu, L.RequestInformation, 3);
            Assert.True(PluginFixture.RunUntilPrinted(mark, "[notification] " + L.DocumentIdentification));
            string printed = PluginFixture.PrintedSince(mark);
            Assert.Contains("~o~" + L.DocumentRegistration + " |", printed);
            Assert.Contains("~o~" + L.DocumentInsurance + " |", printed);
            Assert.Contains(PedRuntimeDataController.GetPedRuntimeData(driver).Record.FullName, printed);
            Assert.Equal(new List<Ped> { driver }, given);
            Assert.True(Functions.HasPedBeenIdentified(driver));
        }
        finally
        {
            EventsAPI.OnDriverIDGiven -= handler;
            CleanUp(driver, car);
        }
    }

    // D4: "Speak to occupant" > group > question: the occupant answers in a subtitle, an answer of that question.
    [Fact]
    public void SpeakToOccupantShowsAnswer()
    {
        (Vehicle car, Ped driver) = CarInFront(300f);
        try
        {
            UIMenu menu = OpenTrafficStop(car);
            Choose(menu, L.SpeakToOccupant);
            // The first Return enters question group 0. The mark sits between the two presses so
            // only the subtitle from asking question 0 is checked.
            PluginFixture.Press(Keys.Return);
            int mark = PluginFixture.Mark;
            PluginFixture.Press(Keys.Return);
            Assert.True(PluginFixture.RunUntilPrinted(mark, "[subtitle] "));
            Question question = CustomQuestions.TrafficStopQuestionsInstance.QuestionGroups[0].Questions[0];
            Answer answer = PedRuntimeDataController.GetPedRuntimeData(driver).CachedAnswers[question];
            Assert.Contains(answer, question.Answers);
            Assert.Contains("[subtitle] " + answer.Text, PluginFixture.PrintedSince(mark));
        }
        finally { CleanUp(driver, car); }
    }

    // D5: "Turn off engine": OnDriverAskedToTurnOffEngine is raised, the engine stops and the item is disabled.
    [Fact]
    public void DriverTurnsOffEngine()
    {
        (Vehicle car, Ped driver) = CarInFront(400f);
        var asked = new List<Ped>();
        // The event is also raised for on-foot stops and other vehicles. Only this car's
        // in-vehicle stop counts.
        TrafficStopDelegate handler = (ped, vehicle, onFoot) => { if (vehicle == car && !onFoot) asked.Add(ped); };
        EventsAPI.OnDriverAskedToTurnOffEngine += handler;
        try
        {
            UIMenu menu = OpenTrafficStop(car);
            Choose(menu, L.AskDriverToTurnOffEngine);
            Assert.True(GameLoop.RunUntil(() => !car.IsEngineOn, 60));
            Assert.False(menu.CurrentItem!.Enabled);
            Assert.Equal(new List<Ped> { driver }, asked);
        }
        finally
        {
            EventsAPI.OnDriverAskedToTurnOffEngine -= handler;
            CleanUp(driver, car);
        }
    }

    // D6: "Step out of vehicle": OnPedAskedToExitVehicle is raised, the occupant gets out and becomes a stopped ped.
    [Fact]
    public void OccupantStepsOutAndIsStopped()
    {
        (Vehicle car, Ped driver) = CarInFront(500f);
        var asked = new List<Ped>();
        TrafficStopDelegate handler = (ped, _, _) => asked.Add(ped);
        EventsAPI.OnPedAskedToExitVehicle += handler;
        try
        {
            UIMenu menu = OpenTrafficStop(car);
            int mark = PluginFixture.Mark;
            Choose(menu, L.AskOccupantToExitVehicle);
            // The wait is longer because the occupant has to leave the vehicle.
            Assert.True(GameLoop.RunUntil(() => PedStopController.IsPedStopped(driver), 300));
            Assert.Null(driver.CurrentVehicle);
            Assert.Contains(L.PedLeavingVehicleInProgress, PluginFixture.PrintedSince(mark));
            Assert.Equal(new List<Ped> { driver }, asked);
        }
        finally
        {
            EventsAPI.OnPedAskedToExitVehicle -= handler;
            CleanUp(driver, car);
        }
    }

    // D7: "Use tint reader": loading message, then the notification with the VLT of the car's runtime data.
    [Fact]
    public void TintReaderShowsVlt()
    {
        (Vehicle car, Ped driver) = CarInFront(600f);
        try
        {
            UIMenu menu = OpenTrafficStop(car);
            int mark = PluginFixture.Mark;
            Choose(menu, L.UseTintReader);
            float vlt = VehicleRuntimeDataController.GetVehicleRuntimeData(car).TintLevel;
            // "blista" is the default model CarInFront spawned.
            Assert.True(PluginFixture.RunUntilPrinted(mark, $"[notification] {L.TintResultsNotifTitle} | ~o~blista | {L.WindowTintResults} {vlt}%"));
            Assert.Contains(L.CheckingWindowTint, PluginFixture.PrintedSince(mark));
        }
        finally { CleanUp(driver, car); }
    }

    // D8: "Dismiss" on the driver of an LSPDFR pull-over: the driver waits until the player is back in a vehicle,
    // then the pull-over ends, the engine starts and the car drives off.
    [Fact]
    public void DismissedDriverLeavesOnceOfficerIsInVehicle()
    {
        (Vehicle car, Ped driver) = CarInFront(700f);
        // The patrol car is parked 5 m behind the player, ready for the warp further down.
        var patrolCar = new Vehicle("police", new Vector3(2000f, 695f, 0f), 0f);
        try
        {
            UIMenu menu = OpenTrafficStop(car);
            Choose(menu, L.AskDriverToTurnOffEngine);
            Assert.True(GameLoop.RunUntil(() => !car.IsEngineOn, 60));
            int mark = PluginFixture.Mark;
            Choose(menu, L.Dismiss);
            Assert.True(PluginFixture.RunUntilPrinted(mark, L.VehicleLeaveConfirmation));
            // The player is still on foot, so the pull-over must survive this wait. Otherwise the
            // driver would be leaving before the officer is back in a vehicle.
            GameLoop.RunFor(2000);
            Assert.NotNull(Functions.GetCurrentPullover());

            Player.WarpIntoVehicle(patrolCar, -1);
            Assert.True(PluginFixture.RunUntilPrinted(mark, "[help] ~BLIP_INFO_ICON~  " + L.VehicleDismissResult));
            Assert.True(GameLoop.RunUntil(() => car.Speed > 0f, 300));
            Assert.Null(Functions.GetCurrentPullover());
            Assert.True(car.IsEngineOn);
            Assert.Equal(driver, car.Driver);
        }
        finally { CleanUp(driver, car, patrolCar); }
    }

    // E1: double-tap T facing the driver of a slow civilian car: the car is stopped (hazard lights, blip,
    // OnVehicleStopped) and the vehicle stop menu opens.
    [Fact]
    public void DoubleTapStopsSlowVehicle()
    {
        (Vehicle car, Ped driver) = CarInFront(1000f);
        var stopped = new List<Vehicle>();
        VehicleStopDelegate handler = stopped.Add;
        EventsAPI.OnVehicleStopped += handler;
        try
        {
            int mark = PluginFixture.Mark;
            DoubleTapT();
            // DoubleTapT asserts nothing itself, so a failed stop shows up here.
            Assert.True(car.IsVehicleStopped());
            Assert.True(VehicleStopMenu.Menu.Visible);
            Assert.Equal(new List<Vehicle> { car }, stopped);
            Assert.True(GameLoop.RunUntil(() => car.IndicatorLightsStatus == VehicleIndicatorLightsStatus.Both, 60));
            string printed = PluginFixture.PrintedSince(mark);
            Assert.Contains($"[blip] created #{car.AsStoppedVehicle().Blip.Handle}", printed);
            Assert.Contains("[menu] Policing Redefined | " + L.VehicleStopMenu, printed);
        }
        finally
        {
            EventsAPI.OnVehicleStopped -= handler;
            CleanUp(driver, car);
        }
    }

    // E2: vehicle stop menu > "Initiate traffic stop": the stopped vehicle becomes an on-foot traffic stop
    // (OnFootTrafficStopStarted), and T beside it opens the foot traffic stop menu.
    [Fact]
    public void InitiateOnFootTrafficStop()
    {
        (Vehicle car, Ped driver) = CarInFront(1100f);
        var started = new List<PRHandle>();
        OnFootTrafficStopDelegate handler = started.Add;
        OnFootTrafficStopAPI.OnFootTrafficStopStarted += handler;
        try
        {
            DoubleTapT();
            int mark = PluginFixture.Mark;
            Choose(VehicleStopMenu.Menu, L.InitiateTrafficStop);
            Assert.True(PluginFixture.RunUntilPrinted(mark, L.InitiateTrafficStopResult));
            OnFootTrafficStop stop = OnFootTrafficStopController.Current!;
            Assert.Equal(car, stop.SuspectVehicle);
            Assert.Equal(new List<PRHandle> { stop.Handle }, started);
            // Once it becomes an on-foot stop, the car no longer counts as vehicle-stopped.
            Assert.False(car.IsVehicleStopped());
            Assert.True(driver.IsPersistent);

            PluginFixture.Press(Keys.T);
            Assert.True(TrafficStopMenu.Menu!.Visible);
            Assert.Contains("PR " + L.FootTrafficStopMenu, PluginFixture.PrintedSince(mark));
        }
        finally
        {
            OnFootTrafficStopAPI.OnFootTrafficStopStarted -= handler;
            CleanUp(driver, car);
        }
    }

    // E3: "Ask driver to pull over" = Roadside: the driver parks (LSPDFR park task) and the help says so.
    [Fact]
    public void AskDriverToPullOverRoadside()
    {
        (Vehicle car, Ped driver) = CarInFront(1200f);
        try
        {
            DoubleTapT();
            int mark = PluginFixture.Mark;
            Choose(VehicleStopMenu.Menu, L.AskDriverToPullover);
            GameLoop.RunFrames(3);
            Assert.True(car.AsStoppedVehicle().IsPullingOver);
            Assert.Contains(L.VehiclePulloverInProgress, PluginFixture.PrintedSince(mark));
            Assert.True(PluginFixture.RunUntilPrinted(mark, L.VehiclePulloverResult));
            Assert.False(car.AsStoppedVehicle().IsPullingOver);
        }
        finally { CleanUp(driver, car); }
    }

    // E4: "Ask driver to pull over" = Follow: the car follows the player; back at the driver the item reads
    // "Stop following", and choosing it stops the car.
    [Fact]
    public void AskDriverToFollowThenStop()
    {
        (Vehicle car, Ped driver) = CarInFront(1300f);
        try
        {
            DoubleTapT();
            int mark = PluginFixture.Mark;
            Choose(VehicleStopMenu.Menu, L.AskDriverToPullover, 1);
            Assert.True(PluginFixture.RunUntilPrinted(mark, L.VehicleFollowStopInfo));

            // The player moves 40 m ahead. A following car should end up 5 to 7 m behind.
            Player.Position = new Vector3(2000f, 1340f, 0f);
            GameLoop.RunFrames(3);
            Assert.InRange(car.DistanceTo(Player), 5f, 7f);

            // This mirrors the CarInFront offset (+0.5, +2.5) from the car's side, putting the
            // player back at the driver's window.
            Player.Position = car.Position + new Vector3(-0.5f, -2.5f, 0f);
            Player.Heading = car.Heading;
            PluginFixture.Press(Keys.T);
            Assert.Contains(L.AskDriverToStopFollowing, PluginFixture.PrintedSince(mark));
            Choose(VehicleStopMenu.Menu, L.AskDriverToStopFollowing);
            Assert.True(PluginFixture.RunUntilPrinted(mark, L.VehiclePulloverResult));

            Vector3 stoppedAt = car.Position;
            // After "Stop following" the car must not move at all when the player walks 60 m off,
            // so the position is compared exactly.
            Player.Position = new Vector3(2000f, 1400f, 0f);
            GameLoop.RunFrames(3);
            Assert.Equal(stoppedAt, car.Position);
        }
        finally { CleanUp(driver, car); }
    }

    // E5: vehicle stop menu > "Dismiss": the vehicle is released (hazards off, blip gone, occupants no longer kept).
    [Fact]
    public void DismissStoppedVehicle()
    {
        (Vehicle car, Ped driver) = CarInFront(1400f);
        try
        {
            DoubleTapT();
            // The blip is captured while the car is still stopped, so the same blip can be checked
            // as gone afterwards.
            Blip blip = car.AsStoppedVehicle().Blip;
            int mark = PluginFixture.Mark;
            Choose(VehicleStopMenu.Menu, L.Dismiss);
            Assert.True(PluginFixture.RunUntilPrinted(mark, "[help] ~BLIP_INFO_ICON~  " + L.VehicleDismissResult));
            GameLoop.RunFrames(3);
            Assert.False(car.IsVehicleStopped());
            Assert.False(blip.Exists());
            Assert.Equal(VehicleIndicatorLightsStatus.Off, car.IndicatorLightsStatus);
            Assert.False(driver.IsPersistent);
        }
        finally { CleanUp(driver, car); }
    }

    // D1 rule: an LSPDFR pull-over of the vehicle of the running on-foot traffic stop replaces that stop, with a warning.
    [Fact]
    public void PulloverReplacesOnFootStopOfSameVehicle()
    {
        (Vehicle car, Ped driver) = CarInFront(2000f);
        var ended = new List<PRHandle>();
        OnFootTrafficStopDelegate handler = ended.Add;
        OnFootTrafficStopAPI.OnFootTrafficStopEnded += handler;
        try
        {
            PRHandle handle = StartOnFootStop().Handle;
            int mark = PluginFixture.Mark;
            Functions.StandInStartPullover(car);
            GameLoop.RunFrames(2);
            Assert.Null(OnFootTrafficStopController.Current);
            Assert.Equal(new List<PRHandle> { handle }, ended);
            Assert.Contains($"~b~{L.FootTrafficStop} | {L.FootTrafficStopWarning}", PluginFixture.PrintedSince(mark));
            Assert.True(car.IsPersistent);
        }
        finally
        {
            OnFootTrafficStopAPI.OnFootTrafficStopEnded -= handler;
            CleanUp(driver, car);
        }
    }

    // D2 rule: T from more than 4 m opens no traffic stop menu; walking beyond 4 m closes the open one.
    [Fact]
    public void TrafficStopMenuNeedsPlayerWithinFourMetres()
    {
        (Vehicle car, Ped driver) = CarInFront(2100f);
        try
        {
            // The player stands at y 2098.3 and the car centre at (2000.5, 2102.5), about 4.23 m
            // apart, so this single tap falls just outside the 4 m reach.
            Player.Position = new Vector3(2000f, 2100f - 1.7f, 0f);
            Functions.StandInStartPullover(car);
            GameLoop.RunFrames(5);
            System.Threading.Thread.Sleep(700); // the double-tap delay is real time: this tap is a single one
            PluginFixture.Press(Keys.T);
            Assert.False(UIMenu.IsAnyMenuVisible);

            // Back at the start position the player is about 2.55 m from the car centre, well
            // within reach.
            Player.Position = new Vector3(2000f, 2100f, 0f);
            PluginFixture.Press(Keys.T);
            Assert.True(TrafficStopMenu.Menu.Visible);
            // At y 2098 the player is about 4.53 m from the car centre, which takes them out of
            // reach of the open menu.
            Player.Position = new Vector3(2000f, 2100f - 2f, 0f);
            GameLoop.RunFrames(2);
            Assert.False(TrafficStopMenu.Menu.Visible);
        }
        finally { CleanUp(driver, car); }
    }

    // D2 rule: opening the menu on a car with a drunk occupant shows the alcohol observation, once per vehicle.
    [Fact]
    public void DrunkOccupantIsObservedOnce()
    {
        (Vehicle car, Ped driver) = CarInFront(2150f);
        int missedChance = PRSettingsHolder.ISettings.ObservationMissedChance;
        // This is a shared setting. Zero makes the observation certain here, and the saved value
        // is restored in finally so later tests see the original.
        PRSettingsHolder.ISettings.ObservationMissedChance = 0;
        try
        {
            PedRuntimeDataController.GetPedRuntimeData(driver).AlcoholIntoxicationInBAC = 0.12f;
            int mark = PluginFixture.Mark;
            OpenTrafficStop(car);
            string printed = PluginFixture.PrintedSince(mark);
            Assert.Contains("[notification] Policing Redefined | ~y~" + L.Observation + " |", printed);
            // This passes if any one of the alcohol messages appears in the printed text.
            Assert.Contains(ObservationManager.VehicleAlcoholMessages, printed.Contains);

            PluginFixture.CloseMenus();
            mark = PluginFixture.Mark;
            PluginFixture.Press(Keys.T);
            Assert.True(TrafficStopMenu.Menu!.Visible);
            Assert.DoesNotContain(L.Observation, PluginFixture.PrintedSince(mark));
        }
        finally
        {
            PRSettingsHolder.ISettings.ObservationMissedChance = missedChance;
            CleanUp(driver, car);
        }
    }

    // D3/D8 rules: a passenger is asked for the ID only (OnOccupantIDGiven, not the driver's event); dismissing
    // the passenger while the driver stays dismisses them on foot, and the pull-over goes on with the driver.
    [Fact]
    public void PassengerGivesIdAndIsDismissedOnFoot()
    {
        (Vehicle car, Ped driver) = CarInFront(2200f);
        Ped passenger = Occupant(car, 0);
        var given = new List<Ped>();
        // driverHandler records the driver, so if the driver's event fires for a passenger the
        // list no longer equals { passenger }.
        IdentificationGivenDelegate occupantHandler = (ped, id) => given.Add(ped), driverHandler = (ped, id) => given.Add(driver);
        EventsAPI.OnOccupantIDGiven += occupantHandler;
        EventsAPI.OnDriverIDGiven += driverHandler;
        try
        {
            // At x 2001.5 the player is right of the car centre, on the passenger side, so the
            // nearest occupant and selected suspect is the passenger.
            Player.Position = new Vector3(2001.5f, 2200f, 0f);
            UIMenu menu = OpenTrafficStop(car);
            Assert.Equal(passenger, TrafficStopMenu.SelectedSuspect!.Ped);
            Choose(menu, L.RequestInformation, 1);
            Assert.True(GameLoop.RunUntil(() => given.Count != 0, 300));
            Assert.Equal(new List<Ped> { passenger }, given);

            // The request may have closed the menu, so it is reopened before choosing Dismiss.
            if (!menu.Visible) PluginFixture.Press(Keys.T);
            int mark = PluginFixture.Mark;
            Choose(menu, L.Dismiss);
            Assert.True(PluginFixture.RunUntilPrinted(mark, L.PedDismissResult));
            Assert.NotNull(Functions.GetCurrentPullover());
            Assert.Null(passenger.CurrentVehicle);
            Assert.Equal(driver, car.Driver);
        }
        finally
        {
            EventsAPI.OnOccupantIDGiven -= occupantHandler;
            EventsAPI.OnDriverIDGiven -= driverHandler;
            CleanUp(driver, passenger, car);
        }
    }

    // D7 rule, through the general menu's reach: the reader on an empty car with pure black tint shows a VLT in the pure black range.
    [Fact]
    public void TintReaderOnEmptyPureBlackCar()
    {
        Player.Tasks.ClearImmediately();
        Player.Position = new Vector3(2000f, 2300f, 0f);
        Player.Heading = 0f;
        var car = new Vehicle("blista", new Vector3(2000f, 2303f, 0f), 0f);
        NativeFunction.CallByHash<int>(0x57C51E6BAD752696, car, 1);
        try
        {
            // Ctrl+T is pressed with no stop running, which opens the general menu.
            PluginFixture.Press(Keys.T, Keys.LControlKey);
            int mark = PluginFixture.Mark;
            Choose(GeneralMenu.Menu, L.UseTintReader);
            Assert.True(PluginFixture.RunUntilPrinted(mark, L.WindowTintResults));
            float vlt = VehicleRuntimeDataController.GetVehicleRuntimeData(car).TintLevel;
            Assert.InRange(vlt, PRSettingsHolder.ISettings.PureBlackTintMinVLT, PRSettingsHolder.ISettings.PureBlackTintMaxVLT);
            Assert.Contains($"{L.WindowTintResults} {vlt}%", PluginFixture.PrintedSince(mark));
        }
        finally { CleanUp(car); }
    }

    // E1 rules: a civilian in a police car or a car moving at 4 m/s or more is not vehicle-stopped; a fourth
    // stopped vehicle is refused with the limit in a subtitle.
    [Fact]
    public void VehicleStopRefusals()
    {
        var entities = new List<Entity>();
        try
        {
            // A police model at rest and a civilian car at 6 m/s (above the 4 m/s limit) must each
            // be refused.
            foreach ((string model, float speed) in new[] { ("police", 0f), ("blista", 6f) })
            {
                (Vehicle car, Ped driver) = CarInFront(2400f + entities.Count * 10f, model);
                entities.AddRange(new Entity[] { driver, car });
                car.Speed = speed;
                DoubleTapT();
                Assert.False(car.IsVehicleStopped());
                // Only the driver is deleted here. The car stays in entities for the final
                // CleanUp, and menus and stops are closed before the next attempt.
                CleanUp(driver);
            }

            // Stopped vehicles are kept across iterations, so the count grows. Iterations 0–2 are
            // stopped and iteration 3 hits the limit of 3.
            for (int i = 0; i < 4; i++)
            {
                (Vehicle car, Ped driver) = CarInFront(2450f + i * 10f);
                entities.AddRange(new Entity[] { driver, car });
                int mark = PluginFixture.Mark;
                DoubleTapT();
                PluginFixture.CloseMenus();
                Assert.Equal(i < 3, car.IsVehicleStopped());
                if (i == 3) Assert.Contains(string.Format(L.MaxStoppedVehiclesReached, 3), PluginFixture.PrintedSince(mark));
            }
        }
        finally { CleanUp(entities.ToArray()); }
    }

    // E2 rules: no on-foot traffic stop during a pursuit; while one runs, another vehicle's menu disables the item.
    [Fact]
    public void InitiateTrafficStopIsBlocked()
    {
        (Vehicle car, Ped driver) = CarInFront(2500f);
        var fleeing = new Ped("a_m_y_business_01", new Vector3(2050f, 2500f, 0f), 0f);
        try
        {
            DoubleTapT();
            LHandle pursuit = Functions.CreatePursuit();
            Functions.AddPedToPursuit(pursuit, fleeing);
            Functions.SetPursuitIsActiveForPlayer(pursuit, true);
            int mark = PluginFixture.Mark;
            Choose(VehicleStopMenu.Menu, L.InitiateTrafficStop);
            Assert.True(PluginFixture.RunUntilPrinted(mark, L.InitiateTrafficStopPursuitBlock));
            Assert.Null(OnFootTrafficStopController.Current);
            // With the fleeing ped gone and a few frames run, the same choice must now start the
            // stop.
            fleeing.Delete();
            GameLoop.RunFrames(3);

            Choose(VehicleStopMenu.Menu, L.InitiateTrafficStop);
            Assert.True(GameLoop.RunUntil(() => OnFootTrafficStopController.Current != null, 60));
            (Vehicle other, Ped otherDriver) = CarInFront(2510f);
            DoubleTapT();
            // The first stop is still running, so the first item of this second vehicle's menu
            // must be disabled.
            Assert.False(VehicleStopMenu.Menu.MenuItems[0].Enabled);
            // The second car is removed here. The running stop and the first car are cleaned up in
            // finally.
            CleanUp(otherDriver, other);
        }
        finally { CleanUp(driver, car, fleeing); }
    }

    // E2 rules: the on-foot stop ends when the player goes beyond 400 m (OnFootTrafficStopEnded, blip gone,
    // occupants no longer kept); dismissing its driver lets the car drive off at once.
    [Fact]
    public void OnFootTrafficStopEnds()
    {
        (Vehicle car, Ped driver) = CarInFront(2600f);
        var ended = new List<PRHandle>();
        OnFootTrafficStopDelegate handler = ended.Add;
        OnFootTrafficStopAPI.OnFootTrafficStopEnded += handler;
        try
        {
            OnFootTrafficStop stop = StartOnFootStop();
            // y 3100 is 500 m from the stop at 2600, beyond the 400 m at which the stop ends.
            Player.Position = new Vector3(2000f, 3100f, 0f);
            GameLoop.RunFrames(3);
            Assert.Null(OnFootTrafficStopController.Current);
            Assert.Equal(new List<PRHandle> { stop.Handle }, ended);
            Assert.False(stop.Blip.Exists());
            Assert.False(driver.IsPersistent);

            // The player returns to the original spot so a fresh stop can be started on the same
            // car.
            Player.Position = new Vector3(2000f, 2600f, 0f);
            StartOnFootStop();
            PluginFixture.Press(Keys.T);
            Choose(TrafficStopMenu.Menu!, L.Dismiss);
            Assert.True(GameLoop.RunUntil(() => car.Speed > 0f, 120));
            Assert.Null(OnFootTrafficStopController.Current);
        }
        finally
        {
            OnFootTrafficStopAPI.OnFootTrafficStopEnded -= handler;
            CleanUp(driver, car);
        }
    }
}
