using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.API;
using PolicingRedefined.Backup;
using PolicingRedefined.Backup.Modules.Dispatch;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using PolicingRedefined.Settings;
using Rage;
using Rage.StandIn;
using RAGENativeUI;
using RAGENativeUI.Elements;
using Xunit;

namespace PolicingRedefined.Tests;

/// <summary>
/// Shares the single PluginFixture. Tests run one after another because the assembly disables
/// parallelization, and they rely on that for the static plug-in state.
/// </summary>
[Collection("Plugin")]
public sealed class StationFelonyTests
{
    // The Mission Row jail of PoliceStationController: vehicle and foot entries, the inside spot and its way out.
    private static readonly Vector3 VehicleEntry = new(476.4643f, -1023.136f, 26.06971f);
    private static readonly Vector3 FootEntry = new(469.0427f, -1021.564f, 28.19762f);
    private static readonly Vector3 JailInside = new(468.5088f, -1011.8838f, 26.38636f);
    private static readonly Vector3 LeaveJail = new(468.6423f, -1013.634f, 25.38637f);

    private static Ped Player => Game.LocalPlayer.Character;

    // G1: an arrested ped in the player's car shows the jails: the notification (shown once per session) and one blip per vehicle entry.
    [Fact]
    public void ArrestedSuspectInCarShowsJails()
    {
        // The mark is taken before the setup so that the blips created by it are counted.
        int mark = PluginFixture.Mark;
        (Vehicle car, Ped suspect) = DriveInWithSuspect(40f);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[blip] created #", 30));
        GameLoop.RunFrames(3);
        // Read from 0 because the notification appears only once per session and an earlier test
        // may already have triggered it.
        Assert.Contains("~b~Jails | Press ~y~0~s~", PluginFixture.PrintedSince(0));
        // Exactly one blip per vehicle entry, so 16 must match the number of vehicle entries.
        Assert.Equal(16, Regex.Matches(PluginFixture.PrintedSince(mark), @"\[blip\] created #\d+ at ").Count);
        Assert.Contains("at " + VehicleEntry, PluginFixture.PrintedSince(mark));
        CleanUp(car, suspect);
        // Removing the suspect must delete the blips again.
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[blip] deleted #", 30));
    }

    // G2: key 0 sets the waypoint on the closest jail entry (for the car: the vehicle entry) with a GPS route.
    [Fact]
    public void KeyZeroRoutesToClosestJail()
    {
        (Vehicle car, Ped suspect) = DriveInWithSuspect(40f);
        // The mark is taken after the setup so the route line can only come from the key press.
        int mark = PluginFixture.Mark;
        PluginFixture.Press(Keys.D0);
        Assert.Contains("[blip] route to #", PluginFixture.PrintedSince(mark));
        Blip waypoint = World.GetWaypointBlip();
        // Only X and Y are compared, to two decimal places.
        Assert.Equal(VehicleEntry.X, waypoint.Position.X, 2);
        Assert.Equal(VehicleEntry.Y, waypoint.Position.Y, 2);
        CleanUp(car, suspect);
    }

    // G3: stopped at the vehicle entry, the help asks for T and T opens the police station menu.
    [Fact]
    public void TAtJailEntryOpensDropOffMenu()
    {
        (Vehicle car, Ped suspect) = DriveInWithSuspect(0f);
        int mark = PluginFixture.Mark;
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[help] Press ~t_T~ to drop off suspect.", 30));
        PluginFixture.Press(Keys.T);
        Assert.True(PoliceStationMenuVisible);
        Assert.Contains("[menu] Policing Redefined | Police Station Menu", PluginFixture.PrintedSince(mark));
        Assert.Equal(new[] { "Bring Suspect In Yourself", "Pass Suspect To Another Officer", "Cancel Drop Off" }, VisibleMenu.MenuItems.Select(i => i.Text));
        CleanUp(car, suspect);
    }

    // G4: "Bring suspect in yourself" puts player and suspect in the jail; T at the exit marker brings the player
    // back to the jail door and releases (deletes) the suspect.
    [Fact]
    public void BringInYourselfBooksSuspect()
    {
        (Vehicle car, Ped suspect) = DriveInWithSuspect(0f);
        OpenDropOffMenu();
        int mark = PluginFixture.Mark;
        Choose("Bring Suspect In Yourself");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "near the marker to leave jail.", 600));
        // The player must be placed on the jail spot itself, within 0.1 m.
        Assert.True(Player.DistanceTo(JailInside) < 0.1f);
        Assert.Null(Player.CurrentVehicle);
        Assert.True(suspect.DistanceTo(Player) < 1.5f);
        Assert.False(Game.IsScreenFadedOut);

        // The player is teleported onto the exit marker instead of walking there.
        Player.Position = LeaveJail;
        PluginFixture.Press(Keys.T);
        Assert.True(GameLoop.RunUntil(() => !suspect.Exists(), 600));
        // Compared in 2D, so the height of the returned position is not checked.
        Assert.True(Player.DistanceTo2D(new Vector3(468.7164f, -1015.307f, 0f)) < 0.1f);
        CleanUp(car, suspect);
    }

    // G5: on foot with the suspect grabbed, "Pass suspect to another officer" spawns a station officer who takes
    // the suspect; both are gone at the end and the player's grab is over.
    [Fact]
    public void PassSuspectToStationOfficer()
    {
        Ped suspect = GrabArrestedSuspectAtFootEntry();
        OpenDropOffMenu();
        int mark = PluginFixture.Mark;
        Choose("Pass Suspect To Another Officer");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[ped] spawned ", 300));
        // The negative lookahead rejects the player's model. The grab must be started by the
        // spawned station officer, with the test suspect as target.
        Assert.True(GameLoop.RunUntil(() => Regex.IsMatch(PluginFixture.PrintedSince(mark), @"PedGrabTask: Start \(Grabber=(?!mp_m_freemode_01)\S+, Target=a_m_y_business_01\)"), 300));
        Assert.True(GameLoop.RunUntil(() => !suspect.Exists(), 900));
        Assert.Null(PedGrabTask.PlayerInstance);
        // Only the player should remain near the foot entry, so the station officer must have been
        // removed.
        Assert.Single(World.GetAllPeds(), p => p.DistanceTo(FootEntry) < 5f);
        Assert.DoesNotContain("ERROR", PluginFixture.PrintedSince(mark));
        CleanUp(suspect);
    }

    // G1/G3 rules: a stopped but not arrested ped shows no jails; away from the entry (3 m) T opens nothing;
    // "Cancel drop off" closes the menu and leaves the suspect arrested in the car.
    [Fact]
    public void DropOffNeedsArrestAndEntryAndCanBeCancelled()
    {
        // 3 m south of the entry: close, but outside the range where T offers the drop-off.
        Vehicle car = new("police", VehicleEntry - new Vector3(0f, 3f, 0f), 0f);
        Player.WarpIntoVehicle(car, -1);
        Ped suspect = new("a_m_y_business_01", car.Position + new Vector3(3f, 0f, 0f), 0f);
        PedAPI.SetPedAsStopped(suspect);
        suspect.WarpIntoVehicle(car, 1);
        int mark = PluginFixture.Mark;
        GameLoop.RunFrames(20);
        // A ped that is only stopped must not create any jail blips.
        Assert.DoesNotContain("[blip] created #", PluginFixture.PrintedSince(mark));

        PedAPI.SetPedAsArrested(suspect);
        GameLoop.RunFrames(200);
        suspect.WarpIntoVehicle(car, 1);
        mark = PluginFixture.Mark;
        PluginFixture.Press(Keys.T);
        GameLoop.RunFrames(10);
        Assert.DoesNotContain("drop off suspect", PluginFixture.PrintedSince(mark));
        Assert.False(PoliceStationMenuVisible);

        // Moving the car onto the entry is what makes the drop-off available.
        car.Position = VehicleEntry;
        OpenDropOffMenu();
        Choose("Cancel Drop Off");
        Assert.False(PoliceStationMenuVisible);
        // The extra frames check that cancelling does not later remove the suspect from the car or
        // lift the arrest.
        GameLoop.RunFrames(60);
        Assert.Equal(car, suspect.CurrentVehicle);
        Assert.True(PedAPI.IsPedArrested(suspect));
        CleanUp(car, suspect);
    }

    // J1: with no unit on scene and FelonyStopAutoDispatchUnits = 1, Manager › "Felony stop" = Auto dispatches a unit
    // and waits for it; then the orders as subtitles, the officer arrests the driver, "executed" and the pull-over ends.
    [Fact]
    public void AutomaticFelonyStopArrestsTheDriver()
    {
        (Vehicle car, Vehicle suspectCar, Ped driver) = StartPullover(4000f, false);
        // This is a shared static setting. It is set to 0 again once the stop has executed.
        PRSettingsHolder.BSettings.FelonyStopAutoDispatchUnits = 1;
        int mark = PluginFixture.Mark;
        InitiateFromManager("Auto");
        // The frame budget is large because the dispatched unit has to arrive before the orders
        // start.
        Assert.True(PluginFixture.RunUntilPrinted(mark, "~r~Felony Stop~s~ was executed!", 8000));
        PRSettingsHolder.BSettings.FelonyStopAutoDispatchUnits = 0;
        string printed = PluginFixture.PrintedSince(mark);
        Assert.Contains("[notification] Policing Redefined | ~r~Felony Stop | The felony stop has been initiated", printed);
        int responding = printed.IndexOf("~y~Wait~s~ while some backup is still responding.");
        // The "wait" text must exist (index ≥ 0) and be printed before the first order to the
        // driver.
        Assert.InRange(responding, 0, printed.IndexOf("[subtitle] ~b~Officer~s~: Driver, step out of the vehicle slowly!"));
        Assert.Contains("[subtitle] ~b~Officer~s~: Stop right there!", printed);
        Assert.True(PedAPI.IsPedArrested(driver));
        Assert.Null(Functions.GetCurrentPullover());
        Assert.False(TrafficStopController.IsFelonyStopActive);
        Assert.DoesNotContain("ERROR", printed);
        EndStop(car, suspectCar, driver);
    }

    // J2: Manager › "Felony stop" = Manual opens the "PR Felony Stop" menu; after closing it, U reopens it.
    [Fact]
    public void ManualFelonyStopMenuOpensAndReopensWithU()
    {
        (Vehicle car, Vehicle suspectCar, Ped driver) = StartManualStop(4100f, false);
        Assert.Equal(EFelonyStopType.Manual, TrafficStopController.FelonyStopType);
        // Closing the felony stop menu first means the U press below is what reopens it.
        PluginFixture.Press(Keys.Back);
        Assert.False(UIMenu.IsAnyMenuVisible);
        int mark = PluginFixture.Mark;
        PluginFixture.Press(Keys.U);
        Assert.Contains("[menu] Policing Redefined | PR Felony Stop", PluginFixture.PrintedSince(mark));
        EndStop(car, suspectCar, driver);
    }

    // I2 rule: the manager's unit submenu refuses to dismiss the unit taking part in a felony stop.
    [Fact]
    public void FelonyStopUnitCannotBeDismissed()
    {
        (Vehicle car, Vehicle suspectCar, Ped driver) = StartManualStop(4150f, true);
        // The single traffic-stop unit dispatched by StartPullover with withUnit set.
        var unit = DispatchController.ActiveTrafficStopBackup[0];
        PluginFixture.Press(Keys.Back);
        PluginFixture.Press(Keys.B, Keys.LControlKey);
        Choose(unit.Name);
        int mark = PluginFixture.Mark;
        Choose("Dismiss");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "A traffic stop unit in an active felony stop cannot be dismissed.", 30));
        // A refused dismissal must leave the unit active.
        Assert.Contains(unit, BackupController.ActiveUnits);
        EndStop(car, suspectCar, driver);
    }

    // J3: "Position Backup" closes the menu and sends the on-scene unit's officers to cover (the stand-in's cars
    // have no doors to take), weapons drawn and aimed at the suspect; reopened with U, the item is usable again.
    [Fact]
    public void ManualBackupPositionMovesUnit()
    {
        (Vehicle car, Vehicle suspectCar, Ped driver) = StartManualStop(4200f, true);
        var unit = DispatchController.ActiveTrafficStopBackup[0];
        int mark = PluginFixture.Mark;
        Choose("Position Backup");
        Assert.False(UIMenu.IsAnyMenuVisible);
        Assert.Contains("Wait~s~ while backup is positioning itself.", PluginFixture.PrintedSince(mark));
        Assert.Contains("Updated Task 'AchieveFelonyStopBackupPosition' -> Executing.", PluginFixture.PrintedSince(mark));
        // The unit is done positioning once its last task is no longer active.
        Assert.True(GameLoop.RunUntil(() => !unit.TaskManager.IsLastTaskActive, 3000));
        Assert.All(unit.Peds, p => Assert.True(p.Entity.IsAiming && p.Entity.Inventory.EquippedWeapon != null));
        GameLoop.RunFrames(5);
        PluginFixture.Press(Keys.U);
        // Item 0 is "Position Backup". It must be selectable again after positioning.
        Assert.True(VisibleMenu.MenuItems[0].Enabled);
        EndStop(car, suspectCar, driver);
    }

    // J4: Tactics › officer › "Arrest Ped" › driver: the officer gets the driver out and arrests them.
    [Fact]
    public void ManualTacticsArrest()
    {
        (Vehicle car, Vehicle suspectCar, Ped driver) = StartManualStop(4300f, true);
        Choose("Tactics");
        Choose("Arrest Ped");
        Assert.True(GameLoop.RunUntil(() => PedAPI.IsPedArrested(driver), 1500));
        Assert.Null(driver.CurrentVehicle);
        EndStop(car, suspectCar, driver);
    }

    // J5: Orders › driver: "Exit the vehicle!" then "Put your hands up!": subtitles and the driver obeys.
    [Fact]
    public void ManualOrdersToDriver()
    {
        (Vehicle car, Vehicle suspectCar, Ped driver) = StartManualStop(4400f, false);
        int mark = PluginFixture.Mark;
        Choose("Orders");
        Choose("Exit the vehicle!");
        // The driver must be out before the next order is given.
        Assert.True(GameLoop.RunUntil(() => driver.CurrentVehicle == null, 300));
        Assert.Contains("[subtitle] ~b~You~s~: Exit the vehicle!", PluginFixture.PrintedSince(mark));
        GameLoop.RunFrames(10);
        Choose("Put your hands up!");
        GameLoop.RunFrames(10);
        Assert.Contains("[subtitle] ~b~You~s~: Put your hands up!", PluginFixture.PrintedSince(mark));
        // The hands-up item now offers the opposite order. All item texts are joined so the check
        // does not depend on its position.
        Assert.Contains("Put your hands down!", string.Join("|", VisibleMenu.MenuItems.Select(i => i.Text)));
        EndStop(car, suspectCar, driver);
    }

    // J6: "Terminate" ends the felony stop and the pull-over; a pursuit started during a felony stop aborts it with a help.
    [Fact]
    public void TerminateOrPursuitEndsFelonyStop()
    {
        (Vehicle car, Vehicle suspectCar, Ped driver) = StartManualStop(4500f, false);
        int mark = PluginFixture.Mark;
        Choose("Terminate");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "~r~Felony Stop~s~ was executed!", 60));
        Assert.Null(Functions.GetCurrentPullover());
        Assert.False(TrafficStopController.IsFelonyStopActive);
        Assert.False(UIMenu.IsAnyMenuVisible);
        EndStop(car, suspectCar, driver);

        (car, suspectCar, driver) = StartManualStop(4600f, false);
        mark = PluginFixture.Mark;
        Functions.CreatePursuit();
        GameLoop.RunFrames(5);
        Assert.Contains("~r~Felony Stop~s~ was aborted due to pursuit!", PluginFixture.PrintedSince(mark));
        Assert.False(TrafficStopController.IsFelonyStopActive);
        Assert.False(UIMenu.IsAnyMenuVisible);
        EndStop(car, suspectCar, driver);
    }

    // J1/J2 rules: Auto with no traffic-stop unit, and the selector (BackupAPI) with no pull-over, refuse with a
    // notification; the selector during a pull-over starts a manual stop and refuses a second one.
    [Fact]
    public void FelonyStopRequirements()
    {
        int mark = PluginFixture.Mark;
        // With no pull-over running, the selector must refuse.
        Assert.False(BackupAPI.InitiateFelonyStop());
        (Vehicle car, Vehicle suspectCar, Ped driver) = StartPullover(4700f, false);
        InitiateFromManager("Auto");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "~r~Felony Stop~s~ |", 30));
        Assert.False(TrafficStopController.IsFelonyStopActive);
        // The refusal leaves the manager menu open, and it has to be closed before the selector
        // can open its own menu.
        PluginFixture.CloseMenus();

        Assert.True(BackupAPI.InitiateFelonyStop());
        GameLoop.RunFrames(2);
        // The selector menu must open with "Auto" as the selected first item.
        Assert.Contains("[menu] Policing Redefined | Initiate Felony Stop\n[menu] > Auto", PluginFixture.PrintedSince(mark));
        Choose("Manual");
        Assert.True(GameLoop.RunUntil(() => TrafficStopController.FelonyStopType == EFelonyStopType.Manual, 30));
        // A second felony stop is refused while one is active.
        Assert.False(BackupAPI.InitiateFelonyStop());
        EndStop(car, suspectCar, driver);
    }

    private static bool PoliceStationMenuVisible =>
        PolicingRedefined.Interaction.Modules.PoliceStation.PoliceStationMenu.Menu.Visible;

    /// <summary>
    /// Throws if no menu is visible, so a missing menu fails the test here.
    /// </summary>
    private static UIMenu VisibleMenu => MenuController.MenuPool.First(m => m.Visible);

    // Selects the visible menu's item whose text contains the words, then activates it.
    private static void Choose(string text)
    {
        UIMenu menu = VisibleMenu;
        // The first item containing the text wins, so the text must be a unique part of the item's
        // label.
        int index = menu.MenuItems.FindIndex(i => i.Text.Contains(text));
        Assert.True(index >= 0, text);
        // At most one press per item. If the selection never lands on the index, the assertion
        // below fails instead of the loop running forever.
        for (int n = 0; n < menu.MenuItems.Count && menu.CurrentSelection != index; n++) PluginFixture.Press(Keys.Down);
        Assert.Equal(index, menu.CurrentSelection);
        PluginFixture.Press(Keys.Return);
        GameLoop.RunFrames(3);
    }

    // The player in a patrol car <paramref name="distance"/> m south of the vehicle jail entry, an arrested suspect in the back.
    private static (Vehicle, Ped) DriveInWithSuspect(float distance)
    {
        // The distance runs along −Y. With 0 the car stands on the vehicle entry itself.
        Vehicle car = new("police", VehicleEntry - new Vector3(0f, distance, 0f), 0f);
        Player.WarpIntoVehicle(car, -1);
        Ped suspect = new("a_m_y_business_01", car.Position + new Vector3(3f, 0f, 0f), 0f);
        PedAPI.SetPedAsArrested(suspect);
        // The arrest is given 200 frames to run before the suspect is seated in the back (seat 1).
        GameLoop.RunFrames(200);
        suspect.WarpIntoVehicle(car, 1);
        GameLoop.RunFrames(3);
        return (car, suspect);
    }

    private static Ped GrabArrestedSuspectAtFootEntry()
    {
        // 3 m south of the entry facing heading 0, so the ped spawned 2 m in front stands between
        // the player and the entry.
        Player.Position = FootEntry - new Vector3(0f, 3f, 0f);
        Player.Heading = 0f;
        Ped suspect = PluginFixture.SpawnPedInFront();
        PedAPI.SetPedAsArrested(suspect);
        GameLoop.RunFrames(200);
        // Key 7 makes the player grab the arrested ped. The next assertion proves the grab
        // started.
        PluginFixture.Press(Keys.D7);
        Assert.Equal(suspect, PedGrabTask.PlayerInstance?.Target);
        // Moved onto the foot entry only after the grab, so the drop-off help can show.
        Player.Position = FootEntry;
        GameLoop.RunFrames(3);
        return suspect;
    }

    private static void OpenDropOffMenu()
    {
        int mark = PluginFixture.Mark;
        Assert.True(PluginFixture.RunUntilPrinted(mark, "to drop off suspect.", 30));
        PluginFixture.Press(Keys.T);
        Assert.True(PoliceStationMenuVisible);
    }

    // A pull-over at X = <paramref name="x"/>: the player's car 10 m behind the suspect's; with a unit, one
    // "Traffic Stop Backup" from the dispatch menu, on scene. The player then steps out.
    private static (Vehicle, Vehicle, Ped) StartPullover(float x, bool withUnit)
    {
        // Ends a pull-over left over by an earlier failed test. Only one pull-over can be current.
        if (Functions.GetCurrentPullover() != null) EndStop();
        // The player's car is 10 m behind the suspect car on the same X, both at heading 0.
        Vehicle car = new("police", new Vector3(x, -10f, 0f), 0f);
        Player.WarpIntoVehicle(car, -1);
        Vehicle suspectCar = new("sultan", new Vector3(x, 0f, 0f), 0f);
        Ped driver = new("a_m_y_business_01", suspectCar.Position, 0f);
        driver.WarpIntoVehicle(suspectCar, -1);
        Assert.NotNull(Functions.StandInStartPullover(suspectCar));
        GameLoop.RunFrames(3);
        if (withUnit)
        {
            PluginFixture.Press(Keys.B);
            Choose("Traffic Stop Backup");
            // Back closes the dispatch menu so later menu checks see the right one.
            PluginFixture.Press(Keys.Back);
            Assert.True(GameLoop.RunUntil(() => DispatchController.ActiveTrafficStopBackup.Count == 1, 3000));
        }

        // Moving the player out of the car this way counts as stepping out. The 60 frames let the
        // plug-in react to that.
        Player.Position = car.Position + new Vector3(-2f, 0f, 0f);
        GameLoop.RunFrames(60);
        return (car, suspectCar, driver);
    }

    private static (Vehicle, Vehicle, Ped) StartManualStop(float x, bool withUnit)
    {
        var stop = StartPullover(x, withUnit);
        int mark = PluginFixture.Mark;
        InitiateFromManager("Manual");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[menu] Policing Redefined | PR Felony Stop", 30));
        return stop;
    }

    // Manager menu (LCtrl+B) › "Initiate Felony Stop" scrolled to the type, then activated.
    private static void InitiateFromManager(string type)
    {
        PluginFixture.Press(Keys.B, Keys.LControlKey);
        var item = (UIMenuScrollerItem)VisibleMenu.MenuItems.First(i => i.Text.Contains("Initiate Felony Stop"));
        // The scroller has to be the current item, otherwise Right would act on a different item.
        Assert.Same(item, VisibleMenu.CurrentItem);
        // A single Right press is expected to reach the wanted type. The next assertion checks
        // that it did.
        if (item.OptionText != type) PluginFixture.Press(Keys.Right);
        Assert.Equal(type, item.OptionText);
        PluginFixture.Press(Keys.Return);
    }

    private static void EndStop(params Entity[] entities)
    {
        PluginFixture.CloseMenus();
        if (Functions.GetCurrentPullover() != null) Functions.ForceEndCurrentPullover();
        // Clears the static felony stop, backup and traffic-control state so the next test starts
        // without a unit or stop.
        TrafficStopController.ClearFelonyStop(true, true);
        DispatchController.DismissAllBackupUnits(true, true);
        TrafficControlAPI.Clear(false);
        CleanUp(entities);
    }

    private static void CleanUp(params Entity[] entities)
    {
        PluginFixture.CloseMenus();
        // Entities the plug-in already deleted, such as a booked suspect, are skipped.
        foreach (Entity entity in entities.Where(e => e.Exists())) entity.Delete();
        GameLoop.RunFrames(5);
    }
}
