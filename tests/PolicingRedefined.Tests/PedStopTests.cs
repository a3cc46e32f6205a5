using System;
using System.Linq;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.API;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Interaction.Modules.Resistance;
using PolicingRedefined.Settings;
using Rage;
using Rage.StandIn;
using RAGENativeUI;
using RAGENativeUI.Elements;
using Xunit;

namespace PolicingRedefined.Tests;

[Collection("Plugin")]
public sealed class PedStopTests
{
    // Each test starts with no menu open, no grab, no stopped ped and no running task left by an earlier one.
    public PedStopTests()
    {
        PluginFixture.CloseMenus();
        PedGrabTask.PlayerInstance?.Stop();
        // ReleaseStoppedPed removes entries from StoppedPeds, so the keys are copied first.
        // Iterating the live collection while it shrinks would fail.
        foreach (Ped p in PedStopController.StoppedPeds.Keys.ToList())
        {
            PedStopController.ReleaseStoppedPed(p);
            if (p.Exists()) p.Delete();
        }
        // The result is ignored, so a task that outlives 600 frames does not fail the constructor.
        // The next test then starts with whatever is left.
        GameLoop.RunUntil(() => !PRTaskController.AnyTaskRegistered, 600);
        GameLoop.RunFrames(5);
    }

    // Puts the player at X=1000 facing north with a cooperative ped in front, and stops it with a double tap of T.
    private static Ped StopNewPed(Action<Ped> setup = null)
    {
        Ped ped = NewPed();
        setup?.Invoke(ped);
        // Two presses make the double tap that stops a ped. A single press only reopens the menu
        // of a ped already stopped.
        PluginFixture.Press(Keys.T);
        PluginFixture.Press(Keys.T);
        Assert.True(GameLoop.RunUntil(() => PedStopMenu.Menu.Visible, 60));
        return ped;
    }

    private static Ped NewPed()
    {
        Ped player = Game.LocalPlayer.Character;
        player.Position = new Vector3(1000f, 0f, 0f);
        player.Heading = 0f;
        Ped ped = PluginFixture.SpawnPedInFront();
        // With a resistance chance of 0 the ped never resists, as the resistance test below shows.
        // Tests that expect cooperation depend on this.
        PedAPI.SetPedResistanceChance(ped, 0);
        return ped;
    }

    // Selects the item (and the scroller option) with the menu keys and activates it.
    private static void Choose(UIMenu menu, string text, int option = 0)
    {
        // The first item whose text contains the fragment is used, so each fragment must not also
        // match an earlier item.
        int target = menu.MenuItems.FindIndex(i => i.Text.Contains(text));
        Assert.True(target >= 0, text);
        // The 30-press cap stops the loop if the selection never reaches the target. The assert or
        // the wrong result then shows the failure.
        for (int n = 0; menu.CurrentSelection != target && n < 30; n++) PluginFixture.Press(Keys.Down);
        if (menu.MenuItems[target] is UIMenuScrollerItem s)
            for (int n = 0; s.Index != option && n < 10; n++) PluginFixture.Press(Keys.Right);
        PluginFixture.Press(Keys.Return);
    }

    private static StoppedPed Stopped(Ped ped) => PedStopController.AsStoppedPed(ped);

    private static void Reopen()
    {
        PluginFixture.Press(Keys.T);
        Assert.True(GameLoop.RunUntil(() => PedStopMenu.Menu.Visible, 60));
    }

    private static void CleanUp(params Entity[] entities)
    {
        PluginFixture.CloseMenus();
        PedGrabTask.PlayerInstance?.Stop();
        foreach (Entity e in entities)
        {
            // Only stopped peds are released before being deleted.
            if (e is Ped p && PedStopController.IsPedStopped(p)) PedStopController.ReleaseStoppedPed(p);
            if (e.Exists()) e.Delete();
        }
        GameLoop.RunFrames(5);
        // Clearing the player's tasks keeps grab or other animations from carrying into the next
        // test.
        Game.LocalPlayer.Character.Tasks.Clear();
    }

    // C1: double tap T facing a ped stops it: ped stop menu, orange marker, PR's OnPedStopped event.
    [Fact]
    public void DoubleTapStopsPed()
    {
        Ped raised = null;
        PedDelegate handler = p => raised = p;
        EventsAPI.OnPedStopped += handler;
        Ped ped = StopNewPed();
        // The handler is detached before asserting. Otherwise a failed assert would leave it on
        // the static event, writing into this test's local during later tests.
        EventsAPI.OnPedStopped -= handler;

        Assert.Same(ped, raised);
        Assert.Same(ped, PedStopMenu.Suspect.Ped);
        Assert.NotNull(PedStopMenu.Marker);
        Assert.Contains("Ped Stop Menu", PedStopMenu.Menu.SubtitleText + PedStopMenu.Menu.TitleText);
        CleanUp(ped);
    }

    // C1 error path: with 15 peds stopped, a 16th is not stopped and a fail subtitle says so.
    [Fact]
    public void SixteenthPedIsNotStopped()
    {
        // This tops the list up to exactly MaxStoppedPeds, whatever is already stopped, so the ped
        // stopped next is the first one over the limit. The constructor empties the list, so the
        // count is not negative here.
        Ped[] others = Enumerable.Range(0, PedStopController.MaxStoppedPeds - PedStopController.StoppedPeds.Count)
            .Select(i => new Ped("a_m_y_business_01", new Vector3(1010f + i, 40f, 0f), 0f)).ToArray();
        foreach (Ped p in others) PedAPI.SetPedAsStopped(p);
        Ped ped = NewPed();
        int mark = PluginFixture.Mark;
        PluginFixture.Press(Keys.T);
        PluginFixture.Press(Keys.T);
        GameLoop.RunFrames(10);

        Assert.Contains("[subtitle] ", PluginFixture.PrintedSince(mark));
        Assert.Contains("15", PluginFixture.PrintedSince(mark));
        Assert.False(PedStopController.IsPedStopped(ped));
        CleanUp(others.Append(ped).ToArray());
    }

    // C2: LSPDFR's own ped stop is taken over: the ped becomes a PR stopped ped and LSPDFR's stop is cleared.
    [Fact]
    public void LspdfrPedStopIsTakenOver()
    {
        Ped ped = NewPed();
        Functions.SetPedAsStopped(ped, true);
        GameLoop.RunFrames(2);

        Assert.True(PedStopController.IsPedStopped(ped));
        Assert.False(Functions.IsPedStoppedByPlayer(ped));
        CleanUp(ped);
    }

    // C3: a single tap of T facing a stopped ped re-opens its menu.
    [Fact]
    public void TapReopensMenuOfStoppedPed()
    {
        Ped ped = StopNewPed();
        PluginFixture.CloseMenus();
        Assert.False(PedStopMenu.Menu.Visible);
        GameLoop.Skip(1000);
        Reopen();

        Assert.Same(ped, PedStopMenu.Suspect.Ped);
        CleanUp(ped);
    }

    // C4: Ask for ID: the ped hands over its licence; notification from its record; ped identified; OnIDGiven raised.
    [Fact]
    public void AskForIdShowsRecord()
    {
        Ped ped = StopNewPed();
        EGivenIdentification? given = null;
        IdentificationGivenDelegate handler = (_, g) => given = g;
        EventsAPI.OnIDGiven += handler;
        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, "Ask for", 0);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[notification] IDENTIFICATION"));
        EventsAPI.OnIDGiven -= handler;

        string name = PedRuntimeDataController.GetPedRuntimeData(ped).Record.FullName;
        Assert.Contains($"Name: ~b~{name}", PluginFixture.PrintedSince(mark));
        Assert.True(Functions.HasPedBeenIdentified(ped));
        Assert.NotNull(given);
        CleanUp(ped);
    }

    // C5: Ask for weapon / fishing / hunting permit: a permit notification for each.
    [Fact]
    public void AskForPermitsShowsEach()
    {
        Ped ped = StopNewPed();
        // Options 2, 3 and 4 of the "Ask for" scroller are the permits. Option 0 is the ID
        // request.
        foreach ((int option, string title) in new[] { (2, "Weapon Permit"), (3, "Fishing Permit"), (4, "Hunting Permit") })
        {
            // The menu may close after a request, so it is reopened before the next one.
            if (!PedStopMenu.Menu.Visible) Reopen();
            int mark = PluginFixture.Mark;
            Choose(PedStopMenu.Menu, "Ask for", option);
            Assert.True(PluginFixture.RunUntilPrinted(mark, $"[notification] PERMIT | ~o~{title} |", 300), title);
            // The wait lets each permit exchange finish before the next request.
            GameLoop.RunFrames(200);
        }
        CleanUp(ped);
    }

    // C6: the dispatch check is disabled until the ped is identified, then gives the record and scanner audio.
    [Fact]
    public void DispatchCheckAfterId()
    {
        Ped ped = StopNewPed();
        // Before identification, the Ped Check item is present but disabled.
        Assert.False(PedStopMenu.Menu.MenuItems.First(i => i.Text.Contains("Ped Check")).Enabled);
        Functions.SetPedAsIdentified(ped, true);
        // The check is taken from a menu opened after identification.
        PluginFixture.CloseMenus();
        Reopen();
        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, "Ped Check");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "Warrants: ", 900));

        string name = PedRuntimeDataController.GetPedRuntimeData(ped).Record.FullName;
        Assert.Contains($"Name: ~b~{name}", PluginFixture.PrintedSince(mark));
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[scanner] ", 600));
        CleanUp(ped);
    }

    // C7: Questioning › General › question: the answer that fits the ped's mood is shown as a subtitle.
    [Fact]
    public void QuestionGetsMoodAnswer()
    {
        // A mad ped that is neither drunk nor high gets only the mood answer, so the reply text is
        // fixed.
        Ped ped = StopNewPed(p =>
        {
            PedAPI.SetPedMood(p, EPedMood.Mad);
            PedAPI.SetPedDrunk(p, 0f);
            PedAPI.SetPedHigh(p, EDrugType.None);
        });
        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, "Questioning");
        Assert.True(PedStopMenu.QuestioningMenu.Visible);
        Choose(PedStopMenu.QuestioningMenu, "General");
        // Submenu 0 is the General one opened above.
        Choose(PedStopMenu.QuestioningSubmenus[0], "What are you doing here?");

        Assert.True(PluginFixture.RunUntilPrinted(mark, "None of your business.", 120));
        CleanUp(ped);
    }

    // C8: Pat down: search, "patted down" help, search results notification, OnPedPatDown raised.
    [Fact]
    public void PatDownFindsItems()
    {
        Ped ped = StopNewPed();
        bool raised = false;
        PedDelegate handler = _ => raised = true;
        EventsAPI.OnPedPatDown += handler;
        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, "Pat Down");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "has been patted down.", 1200));
        GameLoop.RunFrames(30);
        EventsAPI.OnPedPatDown -= handler;

        Assert.True(raised);
        Assert.True(PedAPI.GetPedHasBeenPatDown(ped));
        Assert.Contains("[notification] Search Results", PluginFixture.PrintedSince(mark));
        CleanUp(ped);
    }

    // C9: Commands › Move: the player turns east and picks the spot in view (Enter), about 4.6 m ahead; the ped walks there.
    [Fact]
    public void MoveCommandSendsPedToSpot()
    {
        Ped ped = StopNewPed();
        int mark = PluginFixture.Mark;
        // Commands option 0 is Move, 1 is Follow and 2 is Sit down.
        Choose(PedStopMenu.Menu, "Commands", 0);
        // A heading of 270 faces east. The spot picked about 4.6 m ahead of a player at X=1000 is
        // then (1004.6, 0, 0), which is checked below with a 1.1 m tolerance.
        Game.LocalPlayer.Character.Heading = 270f;
        GameLoop.RunFrames(10);
        PluginFixture.Press(Keys.Return);
        Assert.True(GameLoop.RunUntil(() => Stopped(ped).ActionTaskType == EActionTask.Move, 300), "moving");
        Assert.True(GameLoop.RunUntil(() => Stopped(ped).ActiveActionTask == null, 1200), "arrived");
        Assert.InRange(ped.DistanceTo(new Vector3(1004.6f, 0f, 0f)), 0f, 1.1f);
        CleanUp(ped);
    }

    // C10: Commands › Follow: the ped follows the player (loading help, Follow action running) and walks after him.
    [Fact]
    public void FollowCommand()
    {
        Ped ped = StopNewPed();
        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, "Commands", 1);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "is following you.", 120));
        Assert.Equal(EActionTask.Follow, Stopped(ped).ActionTaskType);
        // The player jumps 20 m north. The ped passes only if it closes to under 6.5 m.
        Game.LocalPlayer.Character.Position = new Vector3(1000f, 20f, 0f);
        Assert.True(GameLoop.RunUntil(() => ped.DistanceTo(Game.LocalPlayer.Character) < 6.5f, 1200), "followed");
        CleanUp(ped);
    }

    // C11: Commands › Sit down; the item becomes "Stop", which makes the ped stand up again.
    [Fact]
    public void SitDownThenStop()
    {
        Ped ped = StopNewPed();
        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, "Commands", 2);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "is sitting down.", 120));
        Assert.Equal(EActionTask.SitDown, Stopped(ped).ActionTaskType);

        GameLoop.RunFrames(60);
        Reopen();
        // After Sit down, the Commands scroller shows PedCommandStop as its text. It is matched by
        // exact text and type so that no other item containing the word is picked.
        UIMenuItem stop = PedStopMenu.Menu.MenuItems.First(i => i is UIMenuScrollerItem s && s.Text == PRSettingsHolder.LSettings.PedCommandStop);
        Choose(PedStopMenu.Menu, stop.Text);
        Assert.True(GameLoop.RunUntil(() => Stopped(ped).ActiveActionTask == null, 300));
        CleanUp(ped);
    }

    // C12: Grab: the player holds the ped by the arm; T lets go.
    [Fact]
    public void GrabAndLetGo()
    {
        Ped ped = StopNewPed();
        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, "Grab");
        Assert.True(GameLoop.RunUntil(() => PedGrabTask.PlayerInstance != null, 600));
        GameLoop.RunFrames(30);
        Assert.Same(ped, PedGrabTask.PlayerInstance.Target);
        Assert.Contains("let go of the ped", PluginFixture.PrintedSince(mark));

        // While a grab is held, T lets go instead of opening a menu.
        PluginFixture.Press(Keys.T);
        Assert.True(GameLoop.RunUntil(() => PedGrabTask.PlayerInstance == null, 60));
        Assert.Contains("has been let go.", PluginFixture.PrintedSince(mark));
        CleanUp(ped);
    }

    // C13: while grabbing a stopped ped, T at a free rear door of a patrol car seats the ped in it.
    [Fact]
    public void GrabbedPedIsPutIntoPatrolCar()
    {
        Ped ped = StopNewPed();
        Choose(PedStopMenu.Menu, "Grab");
        Assert.True(GameLoop.RunUntil(() => PedGrabTask.PlayerInstance != null, 600));
        Vehicle car = new("police", new Vector3(1003f, 6f, 0f), 0f);
        // Door index 3 is the rear door used here. The seat the ped must end up in is 2.
        VehDoor door = car.GetEnterableDoors(true).First(d => d.Index == 3);
        Ped player = Game.LocalPlayer.Character;
        // The player stands 1 m out from the door along the car's right side and faces the car, so
        // T is aimed at that door.
        player.Position = door.Position + car.RightVector * 1f;
        player.Heading = MathHelper.ConvertDirectionToHeading(car.Position - player.Position);
        GameLoop.RunFrames(5);
        int mark = PluginFixture.Mark;
        PluginFixture.Press(Keys.T);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "away from the door.", 900));
        // The player steps a further 3 m out, as the help text asks, so the seating goes ahead.
        player.Position += car.RightVector * 3f;
        Assert.True(GameLoop.RunUntil(() => ped.CurrentVehicle == car, 1500));
        Assert.Equal(2, ped.SeatIndex);
        CleanUp(ped, car);
    }

    // C13 check: a car standing on the rear door's entry point: "door blocked" help, the ped is let go outside.
    [Fact]
    public void BlockedDoorLetsGrabbedPedGo()
    {
        Ped ped = StopNewPed();
        Choose(PedStopMenu.Menu, "Grab");
        Assert.True(GameLoop.RunUntil(() => PedGrabTask.PlayerInstance != null, 600));
        Vehicle car = new("police", new Vector3(1003f, 6f, 0f), 0f);
        VehDoor door = car.GetEnterableDoors(true).First(d => d.Index == 3);
        // The blocker is spawned on the door's entry point, which is what makes the door count as
        // blocked.
        Vehicle blocker = new("blista", door.EntryPosition, 0f);
        Ped player = Game.LocalPlayer.Character;
        player.Position = door.Position + car.RightVector * 1f;
        player.Heading = MathHelper.ConvertDirectionToHeading(car.Position - player.Position);
        GameLoop.RunFrames(5);
        int mark = PluginFixture.Mark;
        PluginFixture.Press(Keys.T);

        Assert.Contains(PRSettingsHolder.LSettings.GrabPedLetGoDoorBlocked, PluginFixture.PrintedSince(mark));
        Assert.Null(PedGrabTask.PlayerInstance);
        Assert.Null(ped.CurrentVehicle);
        CleanUp(ped, car, blocker);
    }

    // C14: Lean against a nearby patrol car, then stop leaning.
    [Fact]
    public void LeanAgainstPatrolCar()
    {
        // The car is spawned before the stop so it is nearby when Lean Against is chosen.
        Vehicle car = new("police", new Vector3(1004f, 0f, 0f), 0f);
        Ped ped = StopNewPed();
        Choose(PedStopMenu.Menu, "Lean Against");
        Assert.True(GameLoop.RunUntil(() => Stopped(ped).LeanVeh.IsLeaning && ped.DistanceTo(car.FrontPosition) < 1f, 1200));

        GameLoop.RunFrames(30);
        // The player is put back and turned toward the ped so the single tap reaches it.
        Game.LocalPlayer.Character.Position = new Vector3(1000f, 0f, 0f);
        Game.LocalPlayer.Character.Heading = MathHelper.ConvertDirectionToHeading(ped.Position - Game.LocalPlayer.Character.Position);
        Reopen();
        Choose(PedStopMenu.Menu, PRSettingsHolder.LSettings.PedLeanAgainstVehicleStop);
        Assert.True(GameLoop.RunUntil(() => !Stopped(ped).LeanVeh.IsLeaning, 600));
        CleanUp(ped, car);
    }

    // C15, C16, C17: the three field sobriety tests run to their result.
    [Theory]
    [InlineData(0, "Horizontal Gaze")] // C15
    [InlineData(1, "Walk and Turn")] // C16
    [InlineData(2, "One-Leg Stand")] // C17
    public void FieldSobrietyTest(int option, string name)
    {
        Ped ped = StopNewPed();
        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, "Field Sobriety", option);
        // Only Walk and Turn (option 1) needs two spots picked before it runs.
        if (option == 1)
        {
            // The line runs from the spot in view ahead of the player to the one in view once he turns round.
            foreach (float heading in new[] { 0f, 180f })
            {
                Game.LocalPlayer.Character.Heading = heading;
                GameLoop.RunFrames(10);
                PluginFixture.Press(Keys.Return);
            }
        }
        Assert.True(PluginFixture.RunUntilPrinted(mark, "has finished the test.", 3000));
        Assert.Contains(name, PluginFixture.PrintedSince(mark));
        CleanUp(ped);
    }

    // C18: Drug swab (Opioids) of a ped on heroin: heroin positive, the others negative.
    [Fact]
    public void DrugSwabFindsHeroin()
    {
        // A chance of 0 makes the swab report the ped's actual drug. The previous value is put
        // back once the result is printed.
        int failed = PRSettingsHolder.ISettings.FailedDrugTestChance;
        PRSettingsHolder.ISettings.FailedDrugTestChance = 0;
        Ped ped = StopNewPed(p => PedAPI.SetPedHigh(p, EDrugType.Heroin));
        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, "Drug Swab", 0);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[notification] Drug Swab Results", 1200));
        PRSettingsHolder.ISettings.FailedDrugTestChance = failed;

        string printed = PluginFixture.PrintedSince(mark);
        Assert.Contains("~n~Heroin: ~r~POSITIVE~s~~n~", printed);
        Assert.Contains("~n~Fentanyl: ~g~NEGATIVE~s~~n~", printed);
        CleanUp(ped);
    }

    // C19: Breathalyzer: the sound plays and the ped's BAC is shown.
    [Fact]
    public void BreathalyzerShowsBac()
    {
        // Same as the drug swab: the result then reflects the BAC set below.
        int failed = PRSettingsHolder.ISettings.FailedAlcoholTestChance;
        PRSettingsHolder.ISettings.FailedAlcoholTestChance = 0;
        Ped ped = StopNewPed(p => PedAPI.SetPedDrunk(p, 0.12f));
        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, "Breathalyzer");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[notification] Breathalyzer Result", 1200));
        PRSettingsHolder.ISettings.FailedAlcoholTestChance = failed;

        Assert.Contains("Breathalyzer.wav", PluginFixture.PrintedSince(mark));
        Assert.Contains($"~b~{PedAPI.GetPedBAC(ped)}%", PluginFixture.PrintedSince(mark));
        CleanUp(ped);
    }

    // C20: Dismiss on foot: the ped is released (OnPedReleased), no longer kept persistent, and walks off.
    [Fact]
    public void DismissReleasesPed()
    {
        Ped ped = StopNewPed();
        bool released = false;
        // "|=" with "p == ped" means releases of other peds are ignored, and one match keeps the
        // flag set.
        PedDelegate handler = p => released |= p == ped;
        EventsAPI.OnPedReleased += handler;
        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, "Dismiss");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "was dismissed.", 120), "help");
        EventsAPI.OnPedReleased -= handler;

        GameLoop.RunFrames(3);
        Assert.True(released, "event");
        Assert.False(PedStopController.IsPedStopped(ped));
        Assert.False(ped.IsPersistent);
        CleanUp(ped);
    }

    // C21: Arrest with front cuffs: cuffing, cuffs sound, the ped is arrested (OnPedArrested with front cuffs).
    [Fact]
    public void ArrestCuffsPed()
    {
        Ped ped = StopNewPed();
        bool? front = null;
        // The third argument is true for front cuffs, matching Arrest option 1.
        PedArrestedDelegate handler = (_, _, f) => front = f;
        EventsAPI.OnPedArrested += handler;
        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, "Arrest", 1);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "has been cuffed.", 900));
        EventsAPI.OnPedArrested -= handler;

        Assert.True(Stopped(ped).IsArrested);
        Assert.Equal(ECuffsLocation.Front, Stopped(ped).CuffsLocation);
        Assert.True(front);
        Assert.Contains("Cuffs.wav", PluginFixture.PrintedSince(mark));
        CleanUp(ped);
    }

    // C22: Uncuff › Stay: cuffs come off, the ped stays stopped.
    [Fact]
    public void UncuffAndStay()
    {
        Ped ped = NewPed();
        // The ped is arrested through the API without a stop. The frames let the cuffing finish
        // before the menu is opened with a single tap.
        PedAPI.SetPedAsArrested(ped);
        GameLoop.RunFrames(200);
        Reopen();
        // An arrested ped offers no Arrest item.
        Assert.DoesNotContain(PedStopMenu.Menu.MenuItems, i => i.Text.Contains("Arrest"));
        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, PRSettingsHolder.LSettings.PedUncuff, 0);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[help] ", 900));
        // The result is asserted on the next line, after up to 900 frames.
        GameLoop.RunUntil(() => !Stopped(ped).IsArrested, 900);

        Assert.False(Stopped(ped).IsArrested);
        Assert.True(PedStopController.IsPedStopped(ped));
        CleanUp(ped);
    }

    // A stopped driver of a car beside the player, its ped stop menu open.
    private static Ped StopSeatedPed(out Vehicle car)
    {
        Game.LocalPlayer.Character.Position = new Vector3(1000f, 0f, 0f);
        // The car is parked just ahead and right of the player, with the ped in the driver seat
        // (-1).
        car = new Vehicle("blista", new Vector3(1001.5f, 3f, 0f), 0f);
        Ped ped = new("a_m_y_business_01", car.Position, 0f);
        ped.WarpIntoVehicle(car, -1);
        PedAPI.SetPedResistanceChance(ped, 0);
        PedAPI.SetPedAsStopped(ped);
        // The player is turned toward the ped so the tap reaches it in the car.
        Game.LocalPlayer.Character.Heading = MathHelper.ConvertDirectionToHeading(ped.Position - Game.LocalPlayer.Character.Position);
        Reopen();
        return ped;
    }

    // C19 in a car: the breathalyzer is held to the seated ped and gives its BAC.
    [Fact]
    public void BreathalyzerOnSeatedPed()
    {
        // Same as the drug swab: the result then reflects the BAC set below.
        int failed = PRSettingsHolder.ISettings.FailedAlcoholTestChance;
        PRSettingsHolder.ISettings.FailedAlcoholTestChance = 0;
        Ped ped = StopSeatedPed(out Vehicle car);
        PedAPI.SetPedDrunk(ped, 0.08f);
        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, "Breathalyzer");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[notification] Breathalyzer Result", 1500));
        PRSettingsHolder.ISettings.FailedAlcoholTestChance = failed;

        Assert.Contains($"~b~{PedAPI.GetPedBAC(ped)}%", PluginFixture.PrintedSince(mark));
        Assert.True(ped.IsInAnyVehicle(false));
        CleanUp(ped, car);
    }

    // C23: a stopped ped seated in a car: Open door makes the officer open the ped's door; Leave vehicle gets the ped out.
    [Fact]
    public void SeatedPedLeavesVehicle()
    {
        Ped ped = StopSeatedPed(out Vehicle car);
        Assert.Contains(PedStopMenu.Menu.MenuItems, i => i.Text == PRSettingsHolder.LSettings.PedOpenDoor);

        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, PRSettingsHolder.LSettings.PedOpenDoor);
        Assert.True(PluginFixture.RunUntilPrinted(mark, PRSettingsHolder.LSettings.DoorOpenResult, 900));
        // Door 0 is checked because the ped is in the driver seat.
        Assert.True(car.Doors[0].IsOpen);

        GameLoop.RunFrames(60);
        Game.LocalPlayer.Character.Heading = MathHelper.ConvertDirectionToHeading(ped.Position - Game.LocalPlayer.Character.Position);
        if (!PedStopMenu.Menu.Visible) Reopen();
        Choose(PedStopMenu.Menu, PRSettingsHolder.LSettings.PedLeaveVehicle);
        Assert.True(GameLoop.RunUntil(() => !ped.IsInAnyVehicle(false), 600));
        CleanUp(ped, car);
    }

    // C24: Give citations appears only with citations, hands them out in a notification and clears them.
    [Fact]
    public void GiveCitations()
    {
        Ped ped = StopNewPed();
        // The item is hidden while the ped has no citations.
        Assert.DoesNotContain(PedStopMenu.Menu.MenuItems, i => i.Text.Contains(PRSettingsHolder.LSettings.GiveCitations));
        PluginFixture.CloseMenus();
        PedAPI.GiveCitationToPed(ped, new Citation(ped, "Jaywalking", 100));
        Reopen();
        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, PRSettingsHolder.LSettings.GiveCitations);
        // The fine of 100 appears formatted as "$100" after the citation name.
        Assert.True(PluginFixture.RunUntilPrinted(mark, "Jaywalking~s~ (~b~$100", 900));
        Assert.Empty(Stopped(ped).GetPedData().Citations);
        CleanUp(ped);
    }

    // F23: stopping a drunk ped shows an observation notification.
    [Fact]
    public void DrunkPedIsObserved()
    {
        // The chance is 0 so the observation is never missed. The mark is taken before the stop
        // because the notification comes with the stop itself.
        int missed = PRSettingsHolder.ISettings.ObservationMissedChance;
        PRSettingsHolder.ISettings.ObservationMissedChance = 0;
        int mark = PluginFixture.Mark;
        Ped ped = StopNewPed(p => PedAPI.SetPedDrunk(p, 0.15f));
        PRSettingsHolder.ISettings.ObservationMissedChance = missed;

        Assert.Contains("[notification] Policing Redefined | ~y~Observation |", PluginFixture.PrintedSince(mark));
        CleanUp(ped);
    }

    // L1: an uncooperative ped asked for ID ignores the officer: a notification says so, no ID is given.
    [Fact]
    public void UncooperativePedIgnoresRequest()
    {
        Ped ped = StopNewPed();
        // The resistance settings are applied after the stop, so the stop itself is cooperative.
        // Only the ID request meets the forced resistance.
        PedAPI.SetPedResistanceAction(ped, EResistanceAction.Uncooperative, true);
        PedAPI.SetPedResistanceChance(ped, 100);
        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, "Ask for", 0);
        GameLoop.RunFrames(120);

        Assert.Contains("[notification] ", PluginFixture.PrintedSince(mark));
        Assert.False(Functions.HasPedBeenIdentified(ped));
        CleanUp(ped);
    }

    // L1: a ped set to flee runs from the ID request: an LSPDFR pursuit starts and the ped is no longer stopped.
    [Fact]
    public void FleeingPedStartsPursuit()
    {
        Ped ped = StopNewPed();
        PedAPI.SetPedResistanceAction(ped, EResistanceAction.Flee, true);
        PedAPI.SetPedResistanceChance(ped, 100);
        Choose(PedStopMenu.Menu, "Ask for", 0);
        Assert.True(GameLoop.RunUntil(() => Functions.IsPedInPursuit(ped), 900));
        GameLoop.RunFrames(5);

        Assert.False(PedStopController.IsPedStopped(ped));
        CleanUp(ped);
    }

    // L1 rule: a resistance chance of 0 never makes a ped resist (300 tries), one of 100 always does.
    [Fact]
    public void ResistanceChanceZeroNeverHundredAlways()
    {
        Ped ped = NewPed();
        PedAPI.SetPedResistanceAction(ped, EResistanceAction.Uncooperative, true);
        // The chance is 0 here because NewPed set it. None of 300 tries may resist.
        Assert.DoesNotContain(Enumerable.Range(0, 300), _ => ResistanceController.TryResisting(ped));

        PedAPI.SetPedResistanceChance(ped, 100);
        Assert.True(ResistanceController.TryResisting(ped));
        CleanUp(ped);
    }

    // L2: a ped shot by the player with a surrender chance of 100 surrenders (OnPedSurrender).
    [Fact]
    public void ShotPedSurrenders()
    {
        Ped ped = NewPed();
        PedAPI.SetPedSurrenderChance(ped, 100);
        bool raised = false;
        PedDelegate handler = p => raised |= p == ped;
        EventsAPI.OnPedSurrender += handler;
        ped.StandInDamage(Game.LocalPlayer.Character, Game.GetHashKey("WEAPON_PISTOL"), 10);
        // The result is ignored here and asserted after the handler is detached.
        GameLoop.RunUntil(() => raised, 300);
        EventsAPI.OnPedSurrender -= handler;

        Assert.True(raised);
        CleanUp(ped);
    }

    // L5: an LSPDFR arrest by the player is taken over: the suspect becomes a PR arrested ped in PR cuffs; a ped
    // that was already stopped stays a PR arrested ped too.
    [Fact]
    public void LspdfrArrestIsIntercepted()
    {
        Ped ped = NewPed();
        Functions.StartPedArrestPed(Game.LocalPlayer.Character, ped, false);
        // Stopped returns null until the takeover happens, hence "?.". A null compares unequal to
        // true, so the wait keeps going.
        Assert.True(GameLoop.RunUntil(() => Stopped(ped)?.IsArrested == true, 600));
        Assert.NotNull(Stopped(ped).ActiveCuffTask);
        Assert.True(ped.IsAlive);
        CleanUp(ped);

        ped = StopNewPed();
        PluginFixture.CloseMenus();
        Functions.StartPedArrestPed(Game.LocalPlayer.Character, ped, false);
        Assert.True(GameLoop.RunUntil(() => Stopped(ped)?.IsArrested == true, 600));
        // These extra frames check that the arrest is still in place once the takeover has
        // settled.
        GameLoop.RunFrames(10);
        Assert.True(Stopped(ped)?.IsArrested);
        CleanUp(ped);
    }

    // C25: Request prisoner transport for an arrested ped: a transport unit comes; asking again is refused.
    [Fact]
    public void PrisonerTransportComes()
    {
        Ped ped = NewPed();
        PedAPI.SetPedAsArrested(ped);
        GameLoop.RunFrames(200);
        Reopen();
        int mark = PluginFixture.Mark;
        Choose(PedStopMenu.Menu, PRSettingsHolder.LSettings.RequestPrisonerTransport);
        Assert.True(GameLoop.RunUntil(() => PedRuntimeDataController.GetPedRuntimeData(ped).AssociatedTransportUnit != null, 600));
        Assert.Contains("[vehicle] spawned", PluginFixture.PrintedSince(mark));

        mark = PluginFixture.Mark;
        Reopen();
        // A second request for the same suspect must be refused while its unit exists.
        Choose(PedStopMenu.Menu, PRSettingsHolder.LSettings.RequestPrisonerTransport);
        Assert.True(PluginFixture.RunUntilPrinted(mark, PRSettingsHolder.LSettings.BackupPrisonerTransportExistsForSuspect, 60));
        // The unit is dismissed so it does not remain in later tests.
        PedRuntimeDataController.GetPedRuntimeData(ped).AssociatedTransportUnit.Dismiss();
        CleanUp(ped);
    }
}
