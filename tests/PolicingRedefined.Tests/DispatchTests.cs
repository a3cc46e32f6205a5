using System;
using System.Linq;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Backup;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Backup.Modules.Dispatch;
using Rage;
using Rage.StandIn;
using Xunit;

namespace PolicingRedefined.Tests;

/// <summary>
/// Tests in the "Plugin" collection run one at a time and share one loaded plugin, so menus, units
/// and pursuits left by one test are still there for the next. Start and Clean exist for that
/// reason.
/// </summary>
[Collection("Plugin")]
public sealed class DispatchTests
{
    /// <summary>
    /// Start puts the player here, and the distance checks measure against it.
    /// </summary>
    private static readonly Vector3 Spot = new(5000f, 0f, 0f);

    // H1: B opens the dispatch menu with the Code 1 units (the special unit from SpecialUnits.xml too); the backup type
    // scroller rebuilds the list; B closes the menu again.
    [Fact]
    public void DispatchMenuOpensAndCloses()
    {
        // Each test reads only the output printed after this mark, so output from earlier tests
        // cannot satisfy its checks.
        int mark = Start();
        PluginFixture.Press(Keys.B);
        string menu = PluginFixture.PrintedSince(mark);
        Assert.Contains("[menu] Policing Redefined | Dispatch Menu", menu);
        Assert.Contains("[menu] > Backup Type < Code 1 >", menu);
        Assert.Contains("Patrol < Local >", menu);
        Assert.Contains("Park Ranger", menu);
        // Right moves the Backup Type scroller from Code 1 to Code 2, and the menu rebuilds its
        // list.
        PluginFixture.Press(Keys.Right);
        Assert.Contains("[menu] > Backup Type < Code 2 >", PluginFixture.PrintedSince(mark));
        // Left puts the scroller back on Code 1, because the scroller keeps its value for the
        // later tests.
        PluginFixture.Press(Keys.Left);
        PluginFixture.Press(Keys.B);
        Assert.False(DispatchMenu.IsOpen);
    }

    // H2: "Patrol" calls a local patrol car: request notification and radio, the car drives to the player and the officers get out.
    [Fact]
    public void PatrolUnitRespondsAndOfficersGetOut()
    {
        int mark = Start();
        // The code is set explicitly so the notification and scanner checks do not depend on a
        // code left by an earlier test.
        SetCode("Code 1");
        Dispatch("Patrol");
        BackupUnit unit = Arrive(mark);
        string printed = PluginFixture.PrintedSince(mark);
        Assert.Contains("[notification] ~g~Requesting~s~ an additional backup unit from dispatch (~y~Code 1~s~).", printed);
        Assert.Contains("[scanner] PR_UnitPolice PR_RespondingCodeOne", printed);
        Assert.Contains("Press ~t_Back~ to ~b~teleport~s~", printed);
        Assert.StartsWith("LocalPatrol", unit.Name);
        // Arrival alone is not enough here; this waits until no officer is still seated.
        Assert.True(GameLoop.RunUntil(() => unit.Peds.All(p => !p.Entity.IsInAnyVehicle(false)), 600));
        Assert.True(unit.Vehicle.Entity.DistanceTo(Spot) < 30f);
        Clean();
    }

    // H3: "Female Patrol" with the State department sends a female state unit.
    [Fact]
    public void FemalePatrolUnitResponds()
    {
        int mark = Start();
        // Right is pressed after the item is selected, so it moves that item's department scroller
        // one step, to State.
        Dispatch("Female Patrol", Keys.Right);
        BackupUnit unit = Arrive(mark);
        Assert.StartsWith("StateFemalePatrol", unit.Name);
        Assert.All(unit.Peds, p => Assert.False(p.Entity.IsMale));
        Clean();
    }

    // H4: "K9 Patrol" brings a handler and a dog.
    [Fact]
    public void K9PatrolUnitBringsDog()
    {
        int mark = Start();
        Dispatch("K9 Patrol");
        // The cast throws if the newest unit is not a K9PatrolUnit, and that fails the test.
        var unit = (K9PatrolUnit)Arrive(mark);
        Assert.NotNull(unit.Dog);
        Assert.False(unit.Dog.Entity.IsHuman);
        Clean();
    }

    // H5: "SWAT" sends a SWAT van with its own radio line.
    [Fact]
    public void SwatUnitResponds()
    {
        int mark = Start();
        Dispatch("SWAT");
        BackupUnit unit = Arrive(mark);
        Assert.IsType<SWATUnit>(unit);
        Assert.Contains("[scanner] PR_DispatchingSwat", PluginFixture.PrintedSince(mark));
        Assert.Equal(4, unit.Peds.Count);
        Clean();
    }

    // H6, N7: the fire truck comes and its firefighters turn their extinguishers on a burning car and put it out.
    [Fact]
    public void FirefightersFightFire()
    {
        int mark = Start();
        // The car is about 11.3 m from Spot (√(8² + 8²)). It is set burning before the dispatch so
        // the fire is already there when the truck arrives.
        Vehicle wreck = new("blista", Spot + new Vector3(8f, 8f, 0f), 0f) { IsOnFire = true };
        Dispatch("Fire Truck");
        BackupUnit unit = Arrive(mark);
        Assert.IsType<FireUnit>(unit);
        // At least one firefighter must be spraying within 5 m of the wreck.
        Assert.True(GameLoop.RunUntil(() => unit.Peds.Any(p => p.Entity.IsShooting && p.Entity.DistanceTo(wreck) < 5f), 2000));
        Assert.Contains(unit.Peds, p => p.Entity.Inventory.EquippedWeapon?.Hash == (WeaponHash)0x060EC506);
        Assert.True(GameLoop.RunUntil(() => !wreck.IsOnFire, 600));
        wreck.Delete();
        Clean();
    }

    // H7, N3, N4: the ambulance comes to a dead ped and the medics treat them; a revived patient is loaded into the
    // ambulance, which leaves; one who stays dead is left lying.
    [Fact]
    public void AmbulanceTreatsAndTakesPatient()
    {
        int mark = Start();
        Ped patient = new("a_m_y_business_01", Spot + new Vector3(3f, 3f, 0f), 0f);
        // The ped is killed before the dispatch so the medics find a body when they arrive.
        patient.Kill();
        Dispatch("Ambulance");
        BackupUnit unit = Arrive(mark);
        Vehicle ambulance = unit.Vehicle.Entity;
        // Treatment may succeed or fail, so either result ends the wait. The branch below checks
        // the one that was printed.
        Assert.True(GameLoop.RunUntil(() => PluginFixture.PrintedSince(mark) is var p && (p.Contains("'TreatPatient' -> Success") || p.Contains("'TreatPatient' -> Failed")), 12000));
        Assert.Contains("Spawned prop: xm_prop_x17_bag_med_01a.", PluginFixture.PrintedSince(mark));
        if (PluginFixture.PrintedSince(mark).Contains("'TreatPatient' -> Success"))
        {
            Assert.True(PluginFixture.RunUntilPrinted(mark, "Updated Task 'PutPatientIntoAmbulance' -> Success", 6000));
            // The patient may already be gone once loaded, so a missing ped also passes.
            Assert.True(!patient.Exists() || patient.CurrentVehicle == ambulance);
            // After loading the patient, the unit must drop out of ActiveUnits.
            Assert.True(GameLoop.RunUntil(() => !BackupController.ActiveUnits.Contains(unit), 600));
        }
        else
        {
            Assert.True(patient.IsDead);
            // After a failed treatment the unit stays active.
            Assert.Contains(unit, BackupController.ActiveUnits);
        }
        patient.Delete();
        Clean();
    }

    // H8, N5: the coroner examines the body, carries it off in a body bag and the autopsy report follows.
    [Fact]
    public void CoronerRemovesBodyAndReports()
    {
        int mark = Start();
        Ped body = new("a_m_y_business_01", Spot + new Vector3(3f, 3f, 0f), 0f);
        // This records knife damage dealt by the player, which the autopsy report has to read back
        // as "WEAPON KNIFE" further down.
        body.StandInDamage(Game.LocalPlayer.Character, (uint)DamageTrackerLib.DamageInfo.WeaponHash.WEAPON_KNIFE, 500);
        Dispatch("Coroner");
        Arrive(mark);
        // The three waits are in this order: notification, then body bag loaded, then report. Each
        // one searches from the same mark.
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[notification] Policing Redefined | ~b~Coroner |", 3000));
        Assert.True(PluginFixture.RunUntilPrinted(mark, "Updated Task 'PutBodyBagIntoVehicle' -> Success", 3000));
        Assert.True(PluginFixture.RunUntilPrinted(mark, "~y~Autopsy Report #", 6000));
        Assert.Contains("COD: ~r~WEAPON KNIFE", PluginFixture.PrintedSince(mark));
        body.Delete();
        Clean();
    }

    // H9: the tow truck parks near the player and waits with its driver inside.
    [Fact]
    public void TowTruckParksNearPlayer()
    {
        int mark = Start();
        Dispatch("Tow Truck");
        var unit = (TowUnit)Arrive(mark);
        Assert.True(unit.Vehicle.Entity.HasTowArm);
        // Peds[0] is the driver, who must stay seated while the truck waits.
        Assert.True(unit.Peds[0].Entity.IsInAnyVehicle(false));
        Assert.True(unit.Vehicle.Entity.DistanceTo(Spot) < 30f);
        Clean();
    }

    // H10, N6: animal control catches the deer near the scene and drives off.
    [Fact]
    public void AnimalControlCatchesAnimal()
    {
        int mark = Start();
        // The deer stands about 4.5 m from Spot, within reach of the scene.
        Ped deer = new("a_c_deer", Spot + new Vector3(4f, 2f, 0f), 0f);
        Dispatch("Animal Control");
        Arrive(mark);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "Updated Task 'CatchAnimal' -> Success", 3000));
        Assert.Contains("will be ~g~transported~s~ to the local animal control center", PluginFixture.PrintedSince(mark));
        deer.Delete();
        Clean();
    }

    // H11: during a pull-over the menu offers traffic-stop units; the unit parks behind the player's car and covers the stop.
    [Fact]
    public void TrafficStopUnitCoversPullover()
    {
        int mark = Start();
        Ped player = Game.LocalPlayer.Character;
        Vehicle mine = new("police", Spot, 0f);
        player.WarpIntoVehicle(mine, -1);
        Vehicle car = new("blista", Spot + new Vector3(0f, 10f, 0f), 0f);
        Ped driver = new("a_m_y_business_01", car.Position, 0f);
        driver.WarpIntoVehicle(car, -1);
        // The pull-over starts before the menu opens, so the menu offers the traffic-stop units.
        Functions.StandInStartPullover(car);
        // These frames let the plugin notice the pull-over first.
        GameLoop.RunFrames(10);
        Dispatch("Traffic Stop");
        // The unit does not approach the stop until the player leaves the car.
        Assert.True(PluginFixture.RunUntilPrinted(mark, "waiting for player to get out of vehicle", 3000));
        BackupUnit unit = BackupController.ActiveUnits.Last();
        // Getting out is what releases the waiting unit.
        player.Tasks.LeaveVehicle(LeaveVehicleFlags.WarpOut);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "arrived at traffic stop", 600));
        Assert.Contains(unit, DispatchController.ActiveTrafficStopBackup);
        // Both cars face north and the stopped car is 10 m further north, so a lower Y means the
        // unit parked behind the player's car.
        Assert.True(unit.Vehicle.Entity.Position.Y < mine.Position.Y);
        Assert.True(unit.Vehicle.Entity.DistanceTo(mine) < 10f);
        // The units are removed first, then the pull-over's entities.
        Clean();
        driver.Delete();
        car.Delete();
        mine.Delete();
        // These frames let the deletions take effect before the next test starts.
        GameLoop.RunFrames(10);
    }

    // H12: in a pursuit the menu opens on the Pursuit list; "Request Air" sends a helicopter up in the air,
    // which leaves when the pursuit ends.
    [Fact]
    public void AirUnitJoinsPursuit()
    {
        int mark = Start();
        (Ped suspect, Vehicle car) = StartPursuit();
        Dispatch("Request Air");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[scanner] PR_DispatchingAirUnit", 1000));
        Assert.Contains("dispatch (~r~Air Support~s~)", PluginFixture.PrintedSince(mark));
        var heli = (PoliceHelicopter)BackupController.ActiveUnits.Last();
        Assert.True(heli.Vehicle.Entity.IsHelicopter);
        // A Z above 20 shows the helicopter spawned in the air, not on the ground.
        Assert.True(heli.Vehicle.Entity.Position.Z > 20f);
        // Deleting the only suspect ends the pursuit, and the helicopter must leave within 60.
        suspect.Delete();
        Assert.True(GameLoop.RunUntil(() => !BackupController.ActiveUnits.Contains(heli), 60));
        car.Delete();
        Clean();
    }

    // H13: "Spikestrips" in a vehicle pursuit sends a patrol unit ahead of the suspect that lays spike strips;
    // in a foot pursuit it is refused.
    [Fact]
    public void SpikestripUnitLaysSpikes()
    {
        int mark = Start();
        (Ped suspect, Vehicle car) = StartPursuit(onFoot: true);
        Dispatch("Spikestrips");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "can ~r~not~s~ be dispatched to foot pursuits", 300));
        // Seating the suspect turns it into a vehicle pursuit, so the same request is now
        // accepted.
        suspect.WarpIntoVehicle(car, -1);
        Dispatch("Spikestrips");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "SpikeStrips: Created 1 spike strip(s).", 2000));
        BackupUnit unit = BackupController.ActiveUnits.Last();
        Assert.Equal(EBackupTask.Spikestrip, unit.TaskManager.LastTask);
        // The strip must lie more than 100 m north of the suspect's car, which is ahead of the
        // suspect.
        Assert.Contains(World.EnumerateObjects(), o => o.Model.Name == "p_ld_stinger_s" && o.Position.Y > car.Position.Y + 100f);
        suspect.Delete();
        car.Delete();
        Clean();
    }

    // H14: the special unit of SpecialUnits.xml ("Park Ranger", role cop) responds like a patrol with its own vehicle.
    [Fact]
    public void SpecialUnitResponds()
    {
        int mark = Start();
        Dispatch("Park Ranger");
        BackupUnit unit = Arrive(mark);
        Assert.StartsWith("Park Ranger", unit.Name);
        Assert.Equal("pranger", unit.Vehicle.Entity.Model.Name);
        Clean();
    }

    // H15: RCtrl with NumPad0 held: panic sound, Code 3 notification, "attention all units" and the five panic units rush in.
    [Fact]
    public void PanicButtonSendsPanicUnits()
    {
        int mark = Start();
        PluginFixture.Press(Keys.RControlKey, Keys.NumPad0);
        Assert.True(GameLoop.RunUntil(() => BackupController.ActiveUnits.Count == 5, 3000));
        string printed = PluginFixture.PrintedSince(mark);
        Assert.Contains("[sound] plugins/LSPDFR/PolicingRedefined/Audio/PanicButton.wav", printed);
        Assert.Contains("dispatch (~r~Code 3~s~)", printed);
        Assert.Contains("[scanner] PR_AttentionAllUnits PR_AllUnitsRespond", printed);
        // Each name is cut at its first '-', so only the unit kind is compared. The kinds must
        // arrive in this order.
        Assert.Equal(new[] { "LocalPatrol", "LocalPatrol", "LocalPatrol", "StatePatrol", "StatePatrol" },
            BackupController.ActiveUnits.Select(u => u.Name.Split('-')[0]));
        Clean();
    }

    // H16: RCtrl+O sends the group backup (an ambulance and a local patrol, Code 3).
    [Fact]
    public void GroupBackupSendsGroupUnits()
    {
        int mark = Start();
        PluginFixture.Press(Keys.O, Keys.RControlKey);
        Assert.True(GameLoop.RunUntil(() => BackupController.ActiveUnits.Count == 2, 3000));
        Assert.Contains("[scanner] PR_AttentionAllUnits PR_RespondingCodeThree", PluginFixture.PrintedSince(mark));
        // The ambulance is expected at index 0, ahead of the patrol car.
        Assert.IsType<EMSUnit>(BackupController.ActiveUnits[0]);
        Assert.StartsWith("LocalPatrol", BackupController.ActiveUnits[1].Name);
        Clean();
    }

    // H17: holding Backspace while a unit responds fills the "Fast Dispatch" bar and puts the unit at the player;
    // letting go too early does nothing.
    [Fact]
    public void FastDispatchTeleportsRespondingUnit()
    {
        int mark = Start();
        bool started = false;
        // A dispatch does not always start the fast-dispatch process, so up to three are tried.
        // Every try searches from the same mark.
        for (int attempt = 0; attempt < 3 && !started; attempt++)
        {
            Dispatch("Patrol");
            started = PluginFixture.RunUntilPrinted(mark, "Started Fast-Dispatch process", 3000);
        }
        Assert.True(started);
        BackupUnit unit = BackupController.ActiveUnits.Last();
        // The unit must start more than 100 m away so the teleport below can be told apart from a
        // normal drive.
        Assert.True(unit.Vehicle.Entity.DistanceTo(Spot) > 100f);
        GameLoop.FastClock = false; // the hold is timed by the real clock
        GameLoop.SetKey(Keys.Back, true);
        // A 10-frame hold is too short to fill the bar, so nothing may be teleported yet.
        GameLoop.RunFrames(10);
        GameLoop.SetKey(Keys.Back, false);
        GameLoop.RunFrames(2);
        Assert.DoesNotContain("~b~teleported~s~ to their", PluginFixture.PrintedSince(mark));
        GameLoop.SetKey(Keys.Back, true);
        // The key is held until the teleport is reported or 5000 runs out.
        bool done = PluginFixture.RunUntilPrinted(mark, "have been ~b~teleported~s~", 5000);
        // Backspace and the fast clock are restored before the assert, so a failed assert cannot
        // leave them changed for later tests.
        GameLoop.SetKey(Keys.Back, false);
        GameLoop.FastClock = true;
        Assert.True(done);
        Assert.Contains("[timerbar] Fast Dispatch", PluginFixture.PrintedSince(mark));
        Assert.True(unit.Vehicle.Entity.DistanceTo(Spot) < 30f);
        // Even after a teleport, the unit must still report its arrival.
        Assert.True(PluginFixture.RunUntilPrinted(mark, "arrived at position", 60));
        Clean();
    }

    // H18: holding Enter with units active fills the "Dismiss Units" bar and sends every unit away; with none, no bar.
    [Fact]
    public void DismissAllUnitsSendsUnitsAway()
    {
        int mark = Start();
        GameLoop.SetKey(Keys.Return, true);
        GameLoop.RunFrames(10);
        GameLoop.SetKey(Keys.Return, false);
        // With no units active, holding Enter shows no Dismiss bar.
        Assert.DoesNotContain("[timerbar] Dismiss Units", PluginFixture.PrintedSince(mark));
        Dispatch("Patrol");
        Arrive(mark);
        GameLoop.SetKey(Keys.Return, true);
        bool done = PluginFixture.RunUntilPrinted(mark, "All active units have been ~b~dismissed~s~", 5000);
        // Enter is released before asserting, so a failure cannot leave it held.
        GameLoop.SetKey(Keys.Return, false);
        Assert.True(done);
        Assert.Contains("[timerbar] Dismiss Units", PluginFixture.PrintedSince(mark));
        Assert.True(GameLoop.RunUntil(() => BackupController.ActiveUnits.Count == 0, 120));
        Clean();
    }

    // H19: an arrived officer joins a pursuit near him on his own, and is back on the scene once it ends.
    [Fact]
    public void OfficersJoinPursuitOnTheirOwn()
    {
        int mark = Start();
        Dispatch("Patrol");
        BackupUnit unit = Arrive(mark);
        var officer = (PolicePed)unit.Peds[0];
        (Ped suspect, Vehicle car) = StartPursuit();
        // Peds[0] must switch to Pursuit on his own within 120.
        Assert.True(GameLoop.RunUntil(() => officer.Status == EPolicePedStatus.Pursuit, 120));
        suspect.Delete();
        Assert.True(GameLoop.RunUntil(() => officer.Status != EPolicePedStatus.Pursuit, 120));
        car.Delete();
        Clean();
    }

    // H19: an arrived officer fights a ped who attacks the player, and stays in combat until he is at him.
    [Fact]
    public void OfficersFightAnAttacker()
    {
        int mark = Start();
        Dispatch("Patrol");
        var officer = (PolicePed)Arrive(mark).Peds[0];
        // The attacker stands 5 m north, facing south toward the player.
        Ped attacker = new("a_m_y_business_01", Spot + new Vector3(0f, 5f, 0f), 180f);
        attacker.Tasks.FightAgainst(Game.LocalPlayer.Character);
        Assert.True(GameLoop.RunUntil(() => officer.Status == EPolicePedStatus.Combat && officer.Entity.CombatTarget == attacker, 300));
        // This waits until combat ends or the officer is within 1 m. The next line then requires
        // that he got there while still in combat.
        Assert.True(GameLoop.RunUntil(() => officer.Status != EPolicePedStatus.Combat || officer.Entity.DistanceTo(attacker) < 1f, 600));
        Assert.Equal(EPolicePedStatus.Combat, officer.Status);
        attacker.Delete();
        Clean();
    }

    // B9: a Code 2 request shows the Code 2 notification and the scanner reads the unit and Code 2 lines.
    [Fact]
    public void ScannerReadsRequestsInTurn()
    {
        int mark = Start();
        SetCode("Code 2");
        Dispatch("Patrol");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "dispatch (~y~Code 2~s~)", 1000));
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[scanner] PR_UnitPolice PR_RespondingCodeTwo", 1000));
        // Code 1 is restored because the scroller value carries over to later tests.
        SetCode("Code 1");
        Clean();
    }

    /// <summary>Starts an LSPDFR pursuit of a driver (or a ped on foot) 20 m ahead of the player.</summary>
    private static (Ped, Vehicle) StartPursuit(bool onFoot = false)
    {
        // The car is 20 m north of Spot, ahead of the player.
        Vehicle car = new("blista", Spot + new Vector3(0f, 20f, 0f), 0f);
        Ped suspect = new("a_m_y_business_01", car.Position, 0f);
        if (!onFoot) suspect.WarpIntoVehicle(car, -1);
        LHandle pursuit = Functions.CreatePursuit();
        Functions.AddPedToPursuit(pursuit, suspect);
        Functions.SetPursuitIsActiveForPlayer(pursuit, true);
        // These frames let the plugin register the pursuit before the caller continues.
        GameLoop.RunFrames(5);
        return (suspect, car);
    }

    /// <summary>Puts the player on foot at the spot and returns the print mark.</summary>
    private static int Start()
    {
        // An active pursuit left by an earlier test is ended by deleting its suspects. This
        // repeats while a pursuit is still reported.
        for (LHandle pursuit = Functions.GetActivePursuit(); pursuit != null; pursuit = Functions.GetActivePursuit())
            foreach (Ped suspect in Functions.GetPursuitPeds(pursuit)) suspect.Delete();
        Clean();
        Ped player = Game.LocalPlayer.Character;
        // Tests expect the player on foot, so any seat is left at once.
        if (player.IsInAnyVehicle(false)) player.Tasks.LeaveVehicle(LeaveVehicleFlags.WarpOut);
        player.Position = Spot;
        // The mark is taken after the set-up, so the set-up's own output is never checked.
        return PluginFixture.Mark;
    }

    /// <summary>Opens the dispatch menu with B, moves down to the item, presses the extra keys (scrollers) and activates it.</summary>
    private static void Dispatch(string item, params Keys[] keys)
    {
        PluginFixture.Press(Keys.B);
        // The selected line is matched by prefix, so "Patrol" matches "Patrol < Local >". After 20
        // presses without a match, Return still activates whatever is selected.
        for (int i = 0; i < 20 && !SelectedItem().StartsWith(item); i++) PluginFixture.Press(Keys.Down);
        // The extra keys come after the selection, so they scroll the selected item's own
        // scroller.
        foreach (Keys key in keys) PluginFixture.Press(key);
        PluginFixture.Press(Keys.Return);
        PluginFixture.CloseMenus();
    }

    /// <summary>Scrolls the menu's backup type to the response code.</summary>
    private static void SetCode(string code)
    {
        PluginFixture.Press(Keys.B);
        // Up presses climb to the Backup Type row. There are at most 20.
        for (int i = 0; i < 20 && !SelectedItem().StartsWith("Backup Type"); i++) PluginFixture.Press(Keys.Up);
        // At most 4 Right presses are made, stopping once the scroller shows the wanted code.
        for (int i = 0; i < 4 && !SelectedItem().StartsWith("Backup Type < " + code); i++) PluginFixture.Press(Keys.Right);
        PluginFixture.CloseMenus();
    }

    private static string SelectedItem()
    {
        // This searches all output since the start, because the latest menu line decides what is
        // selected.
        string printed = PluginFixture.PrintedSince(0);
        int at = printed.LastIndexOf("[menu] > ", StringComparison.Ordinal);
        // 9 is the length of "[menu] > ". "[menu] > Backup Type < Code 1 >" gives "Backup Type <
        // Code 1 >" followed by whatever was printed after it, which is why callers only use
        // StartsWith. With no menu line printed it returns "".
        return at < 0 ? "" : printed.Substring(at + 9);
    }

    /// <summary>Runs until the dispatched unit arrived and returns it.</summary>
    private static BackupUnit Arrive(int mark)
    {
        Assert.True(PluginFixture.RunUntilPrinted(mark, "arrived at position", 3000));
        // This assumes the arrived unit is the newest one in ActiveUnits.
        return BackupController.ActiveUnits.Last();
    }

    /// <summary>Closes menus and removes every unit with its entities.</summary>
    private static void Clean()
    {
        PluginFixture.CloseMenus();
        // A copy is iterated, so the loop does not depend on whether Dismiss removes the unit from
        // ActiveUnits.
        foreach (BackupUnit unit in BackupController.ActiveUnits.ToList())
        {
            unit.Dismiss();
            // The entities may already be gone, so each one is null-checked before it is deleted.
            unit.Vehicle.Entity?.Delete();
            unit.Peds.ForEach(p => p.Entity?.Delete());
        }
        // These frames let the dismissals and deletions take effect before the next step.
        GameLoop.RunFrames(10);
    }
}
