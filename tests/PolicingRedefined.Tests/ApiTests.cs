using System.Collections.Generic;
using System.Linq;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.API;
using PolicingRedefined.Backup;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.Resistance;
using Rage;
using Rage.StandIn;
using Xunit;

namespace PolicingRedefined.Tests;

/// <summary>
/// This class shares the "Plugin" collection with AmbientTests, so tests run one at a time against
/// the same plugin state.
/// </summary>
[Collection("Plugin")]
public sealed class ApiTests
{
    /// <summary>
    /// x 8000 keeps these entities apart from AmbientTests, which works around x 7000.
    /// </summary>
    private static readonly Vector3 Area = new(8000f, 0f, 0f);

    /// <summary>Puts the player at <paramref name="y"/> facing north, with a car and a driver (who won't resist) 3 m ahead.</summary>
    private static Vehicle CarInFront(float y, out Ped driver)
    {
        Game.LocalPlayer.Character.Position = Area + new Vector3(0f, y, 0f);
        Game.LocalPlayer.Character.Heading = 0f;
        // The car stands 3 m straight ahead of the player, turned side-on (heading 90).
        Vehicle car = new("asea", Area + new Vector3(0f, y + 3f, 0f), 90f);
        driver = new Ped("a_m_y_business_01", car.Position, 0f);
        driver.WarpIntoVehicle(car, -1);
        // With a resistance chance of 0 the driver never resists, so a stop by key gives a
        // predictable result.
        PedAPI.SetPedResistanceChance(driver, 0);
        return car;
    }

    /// <summary>Double-taps T until <paramref name="done"/> (or a menu) shows: the plug-in times the taps in real time, a slow machine may need another.</summary>
    private static void DoubleTapT(System.Func<bool> done = null)
    {
        // Up to three rounds. Tapping stops as soon as the condition holds, or a menu is open when
        // no condition is given.
        for (int i = 0; i < 3 && !(done?.Invoke() ?? RAGENativeUI.UIMenu.IsAnyMenuVisible); i++)
        {
            PluginFixture.Press(System.Windows.Forms.Keys.T);
            PluginFixture.Press(System.Windows.Forms.Keys.T);
            GameLoop.RunFrames(3);
        }
    }

    private static Ped NewPed(float dx = 3f)
    {
        Game.LocalPlayer.Character.Position = Area;
        // Peds are placed 3 m east by default, and a second ped at 5 m, so two in one test don't
        // overlap.
        return new Ped("a_m_y_business_01", Area + new Vector3(dx, 0f, 0f), 90f);
    }

    // O1: another plug-in reads the state the plug-in made for a ped.
    [Fact]
    public void PedStateIsRead()
    {
        Ped ped = NewPed();
        // The API getters are compared against the plugin's own runtime data for the same ped.
        PedRuntimeData data = PedRuntimeDataController.GetPedRuntimeData(ped);
        Assert.Equal(data.PedMood, PedAPI.GetPedMood(ped));
        Assert.Equal(data.IsDrunk, PedAPI.IsPedDrunk(ped));
        Assert.Equal(data.AlcoholIntoxicationInBAC, PedAPI.GetPedBAC(ped));
        Assert.Equal(data.IsHigh, PedAPI.IsPedHigh(ped));
        Assert.Equal(data.HighDrugType, PedAPI.GetDrugsPedIsOn(ped));
        Assert.False(PedAPI.GetPedHasBeenPatDown(ped));
        Assert.False(PedAPI.IsPedResistingRightNow(ped));
        Assert.False(PedAPI.IsPedBackupPed(ped));
        Assert.False(PedAPI.IsPedGrabbed(ped));
        ped.Delete();
    }

    // O2 + O21: a ped stopped and arrested through the API is stopped, cuffed, and the subscribers hear of both.
    [Fact]
    public void PedIsStoppedThenArrested()
    {
        Ped ped = NewPed();
        Ped stopped = null, arrested = null;
        // The handlers are kept in locals so that the same delegate instances can be removed in
        // finally. A new lambda there would remove nothing.
        PedDelegate onStopped = p => stopped = p;
        PedArrestedDelegate onArrested = (p, officer, front) => arrested = p;
        EventsAPI.OnPedStopped += onStopped;
        EventsAPI.OnPedArrested += onArrested;
        try
        {
            PedAPI.SetPedAsStopped(ped);
            GameLoop.RunFrames(5);
            Assert.True(PedAPI.IsPedStopped(ped));
            Assert.Same(ped, stopped);

            PedAPI.SetPedAsArrested(ped, true);
            Assert.True(GameLoop.RunUntil(() => arrested != null, 600));
            Assert.Same(ped, arrested);
            Assert.True(PedAPI.IsPedArrested(ped));
        }
        finally
        {
            EventsAPI.OnPedStopped -= onStopped;
            EventsAPI.OnPedArrested -= onArrested;
            ped.Delete();
            // The frames let the plugin handle the deleted, arrested ped before the next test.
            GameLoop.RunFrames(5);
        }
    }

    // O3: mood, drunkenness and drugs set through the API are what the plug-in then reads.
    [Fact]
    public void MoodAndIntoxicationAreSet()
    {
        Ped ped = NewPed();
        PedAPI.SetPedMood(ped, EPedMood.Mad);
        // This overload takes a BAC value. It is read back to 3 decimal places.
        PedAPI.SetPedDrunk(ped, 0.12f, false);
        PedAPI.SetPedHigh(ped, EDrugType.Cocaine);
        Ped other = NewPed(5f);
        // With no drug type given, some drug other than None is expected.
        PedAPI.SetPedHigh(other);
        Assert.NotEqual(EDrugType.None, PedAPI.GetDrugsPedIsOn(other));
        other.Delete();
        Assert.Equal(EPedMood.Mad, PedAPI.GetPedMood(ped));
        Assert.True(PedAPI.IsPedDrunk(ped));
        Assert.Equal(0.12f, PedAPI.GetPedBAC(ped), 3);
        Assert.True(PedAPI.IsPedHigh(ped));
        Assert.Equal(EDrugType.Cocaine, PedAPI.GetDrugsPedIsOn(ped));
        ped.Delete();
    }

    // O3 rule: a drunk level outside the enum is ignored; a known level makes the ped drunk.
    [Fact]
    public void DrunkLevelMustBeKnown()
    {
        Ped ped = NewPed();
        // 99 is not a defined EDrunkLevel, so this call must leave the ped sober.
        PedAPI.SetPedDrunk(ped, (EDrunkLevel)99, false);
        Assert.False(PedAPI.IsPedDrunk(ped));
        PedAPI.SetPedDrunk(ped, EDrunkLevel.VeryDrunk, false);
        Assert.True(PedAPI.IsPedDrunk(ped));
        Assert.True(PedAPI.GetPedBAC(ped) > 0f);
        ped.Delete();
    }

    // O4: resistance and pursuit tuning set through the API is read back.
    [Fact]
    public void ResistanceTuningIsSet()
    {
        Ped ped = NewPed();
        PedAPI.SetPedResistanceChance(ped, 77);
        Assert.True(PedAPI.SetPedResistanceAction(ped, EResistanceAction.Flee, true));
        PedAPI.SetShouldWalkAwayBeforeResisting(ped, true);
        PedAPI.SetPedSurrenderChance(ped, 33);
        PedAPI.SetIsPedExcludedFromCustomPursuitAttributes(ped, true);
        Assert.Equal(77, PedAPI.GetPedResistanceChance(ped));
        Assert.Equal(EResistanceAction.Flee, PedAPI.GetPedResistanceAction(ped));
        Assert.True(PedAPI.GetKeepResistanceAction(ped));
        Assert.True(PedAPI.GetShouldWalkAwayBeforeResisting(ped));
        Assert.Equal(33, PedAPI.GetPedSurrenderChance(ped));
        Assert.True(PedAPI.GetIsPedExcludedFromCustomPursuitAttributes(ped));
        PedAPI.SetIsPedExcludedFromCustomPursuitAttributes(ped, false);
        Assert.False(PedAPI.GetIsPedExcludedFromCustomPursuitAttributes(ped));
        ped.Delete();
    }

    // O5: a citation for the ped is kept; one written for another ped is refused.
    [Fact]
    public void CitationIsGivenOnlyToItsPed()
    {
        Ped ped = NewPed(), other = NewPed(5f);
        PedAPI.GiveCitationToPed(ped, new Citation(ped, "Jaywalking", 150));
        // This citation names the other ped, so giving it to this ped is refused.
        PedAPI.GiveCitationToPed(ped, new Citation(other, "Loitering", 90));
        Assert.Equal(new[] { "Jaywalking" }, PedRuntimeDataController.GetPedRuntimeData(ped).Citations.Select(c => c.Infraction));
        ped.Delete();
        other.Delete();
    }

    // O6: a firearm given through the API is in the ped's hand and among its pat-down items, and goes again.
    [Fact]
    public void FirearmIsGivenAndRemoved()
    {
        Ped ped = NewPed();
        FirearmItem gun = new("Pistol", ped, false, "WEAPON_PISTOL");
        PedAPI.GiveFirearmToPed(ped, gun, 12, true);
        // The model hash is cast to WeaponAsset to look the weapon up in the ped's inventory.
        Assert.True(ped.Inventory.Weapons.Contains((WeaponAsset)gun.WeaponModelHash));
        Assert.Contains(gun, SearchItemsAPI.GetPedSearchItems(ped));
        PedAPI.RemoveFirearmFromPed(ped, gun);
        Assert.False(ped.Inventory.Weapons.Contains((WeaponAsset)gun.WeaponModelHash));
        Assert.DoesNotContain(gun, SearchItemsAPI.GetPedSearchItems(ped));

        WeaponItem knife = new("Knife", ped, "WEAPON_KNIFE");
        PedAPI.GiveWeaponToPed(ped, knife, 1, false);
        Assert.True(ped.Inventory.Weapons.Contains((WeaponAsset)knife.WeaponModelHash));
        PedAPI.RemoveWeaponFromPed(ped, knife);
        Assert.False(ped.Inventory.Weapons.Contains((WeaponAsset)knife.WeaponModelHash));
        ped.Delete();
    }

    // O7 + O8: cause of death and arrest interception set through the API are kept for the ped.
    [Fact]
    public void CauseOfDeathAndInterceptAreSet()
    {
        Ped ped = NewPed();
        PedAPI.SetPedCauseOfDeath(ped, "Blunt force trauma", true);
        Assert.Equal("Blunt force trauma", PedAPI.GetPedCauseOfDeath(ped, out bool autopsy));
        Assert.True(autopsy);
        PedAPI.SetInterceptPedAnyArrest(ped, true);
        Assert.True(PedRuntimeDataController.GetPedRuntimeData(ped).InterceptAnyArrest);
        ped.Delete();
    }

    // O9 + O21: an identified ped is run through dispatch: check requested, result shown, both events raised.
    [Fact]
    public void PedIsRunThroughDispatch()
    {
        Ped ped = NewPed();
        // An unidentified ped can't be run through dispatch. Identification is what unlocks it.
        Assert.False(PedAPI.CanRunPedThroughDispatch(ped));
        Functions.SetPedAsIdentified(ped, true);
        Assert.True(PedAPI.CanRunPedThroughDispatch(ped));

        Ped requested = null, ran = null;
        PedInfoDelegate onRequest = p => requested = p, onRan = p => ran = p;
        EventsAPI.OnRequestPedCheck += onRequest;
        EventsAPI.OnPedRanThroughDispatch += onRan;
        try
        {
            int mark = PluginFixture.Mark;
            PedAPI.RunPedThroughDispatch(ped, false, true);
            Assert.True(GameLoop.RunUntil(() => ran != null, 1200));
            Assert.Same(ped, requested);
            // Any scanner line counts here; only that one was played is checked.
            Assert.True(PluginFixture.RunUntilPrinted(mark, "[scanner] PR_"));
        }
        finally
        {
            EventsAPI.OnRequestPedCheck -= onRequest;
            EventsAPI.OnPedRanThroughDispatch -= onRan;
            ped.Delete();
        }
    }

    // O10: a vehicle marked through the API isn't stopped by the interaction key (its driver is stopped instead);
    // allowed again, the key stops the vehicle. It isn't searched yet.
    [Fact]
    public void VehicleStopAbilityIsSet()
    {
        // StopByKey(false) leaves the car stoppable, so the key stops the vehicle.
        Assert.Contains("Stopped vehicle", StopByKey(false));
        Assert.DoesNotContain("Stopped vehicle", StopByKey(true));
    }

    /// <summary>Double-taps the interaction key facing the driver of a car (marked as not stoppable or not); returns what was printed.</summary>
    private static string StopByKey(bool ignored)
    {
        Vehicle car = CarInFront(120f, out Ped driver);
        Assert.False(VehicleAPI.GetHasVehicleBeenSearched(car));
        // The setter is used both ways: false and then true when not ignored, so it must undo
        // itself.
        VehicleAPI.SetCanVehicleBeStopped(car, false);
        if (!ignored) VehicleAPI.SetCanVehicleBeStopped(car, true);
        Assert.Equal(!ignored, VehicleAPI.GetCanVehicleBeStopped(car));
        int mark = PluginFixture.Mark;
        DoubleTapT();
        GameLoop.RunFrames(10);
        // The driver is stopped exactly when the car is marked as not stoppable.
        Assert.Equal(ignored, PedAPI.IsPedStopped(driver));
        PluginFixture.CloseMenus();
        driver.Delete();
        car.Delete();
        GameLoop.RunFrames(5);
        return PluginFixture.PrintedSince(mark);
    }

    // O11 + O21: a vehicle is run through dispatch by plate: check requested and done, events raised with fromVin false.
    [Fact]
    public void VehicleIsRunThroughDispatch()
    {
        Vehicle car = new("asea", Area + new Vector3(0f, 10f, 0f), 0f);
        Assert.True(VehicleAPI.CanRunVehicleThroughDispatch(car));
        Vehicle ran = null;
        bool? vin = null;
        VehicleInfoDelegate onRan = (v, fromVin) => { ran = v; vin = fromVin; };
        EventsAPI.OnVehicleRanThroughDispatch += onRan;
        try
        {
            VehicleAPI.RunVehicleThroughDispatch(car, true, false, false);
            Assert.True(GameLoop.RunUntil(() => ran != null, 1200));
            Assert.Same(car, ran);
            // Assert.False on a bool? also fails on null, so the event must have been raised with
            // fromVin false.
            Assert.False(vin);
        }
        finally
        {
            EventsAPI.OnVehicleRanThroughDispatch -= onRan;
            car.Delete();
        }
    }

    // O12: custom ped search items are added, overwritten, read and cleared.
    [Fact]
    public void PedSearchItemsAreManaged()
    {
        Ped ped = NewPed();
        SearchItem lighter = new("Lighter", ped), wallet = new("Wallet", ped);
        SearchItemsAPI.AddCustomPedSearchItem(lighter);
        Assert.Contains(lighter, SearchItemsAPI.GetPedSearchItems(ped));
        SearchItemsAPI.OverwritePedSearchItems(ped, wallet);
        Assert.Equal(new[] { wallet }, SearchItemsAPI.GetPedSearchItems(ped));
        SearchItemsAPI.ClearPedSearchItems(ped);
        Assert.Empty(SearchItemsAPI.GetPedSearchItems(ped));
        ped.Delete();
        // Once the ped is deleted, its handle is invalid and adding an item for it throws.
        Assert.Throws<Rage.Exceptions.InvalidHandleableException>(() => SearchItemsAPI.AddCustomPedSearchItem(lighter));
    }

    // O13: custom vehicle search items are added, overwritten, read and cleared.
    [Fact]
    public void VehicleSearchItemsAreManaged()
    {
        Vehicle car = new("asea", Area + new Vector3(0f, 10f, 0f), 0f);
        SearchItem bag = new("Duffel bag", EItemLocation.Trunk, car), map = new("Map", EItemLocation.Anywhere, car);
        SearchItemsAPI.AddCustomVehicleSearchItem(bag);
        Assert.Contains(bag, SearchItemsAPI.GetVehicleSearchItems(car));
        SearchItemsAPI.OverwriteVehicleSearchItems(car, map);
        Assert.Equal(new[] { map }, SearchItemsAPI.GetVehicleSearchItems(car));
        SearchItemsAPI.ClearVehicleSearchItems(car);
        Assert.Empty(SearchItemsAPI.GetVehicleSearchItems(car));
        car.Delete();
    }

    // O14: traffic is stopped through the API (dispatch told), a second start is refused, then cleared.
    [Fact]
    public void TrafficControlStartsAndClears()
    {
        Game.LocalPlayer.Character.Position = Area;
        int mark = PluginFixture.Mark;
        // true lets dispatch be told, which shows as the scanner lines checked at the end.
        TrafficControlAPI.Stop(true);
        GameLoop.RunFrames(5);
        Assert.True(TrafficControlAPI.IsActive());
        TrafficControlAPI.Slow(false);
        Assert.Contains("Cannot slow traffic when traffic control is already running.", PluginFixture.PrintedSince(mark));
        TrafficControlAPI.Clear(true);
        GameLoop.RunFrames(5);
        Assert.False(TrafficControlAPI.IsActive());
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[scanner] PR_TrafficControlClear"));
        Assert.Contains("[scanner] PR_TrafficControlStop", PluginFixture.PrintedSince(mark));
    }

    // O14: PlayerControl opens the general menu on the traffic control item.
    [Fact]
    public void TrafficControlPlayerControlOpensMenu()
    {
        int mark = PluginFixture.Mark;
        TrafficControlAPI.PlayerControl();
        GameLoop.RunFrames(3);
        Assert.True(RAGENativeUI.UIMenu.IsAnyMenuVisible);
        Assert.Contains("[menu] > Traffic Control", PluginFixture.PrintedSince(mark));
        PluginFixture.CloseMenus();
    }

    // O15 rule: air units, transport and an unknown response code are refused by RequestBackup.
    [Fact]
    public void BackupRequestRefusesOtherUnits()
    {
        Assert.False(BackupAPI.RequestBackup(EBackupUnit.LocalAir, EBackupResponseCode.Code3, false, false, false));
        Assert.False(BackupAPI.RequestBackup(EBackupUnit.PoliceTransport, EBackupResponseCode.Code3, false, false, false));
        // 9 is not a defined response code.
        Assert.False(BackupAPI.RequestBackup(EBackupUnit.LocalPatrol, (EBackupResponseCode)9, false, false, false));
    }

    // O16 + O17: without a traffic stop or pursuit, traffic-stop, air and spike backup are refused; transport needs an arrested ped near.
    [Fact]
    public void SpecialRequestsNeedTheirSituation()
    {
        Game.LocalPlayer.Character.Position = Area;
        // No pull-over or pursuit may be running here, so earlier tests must have ended theirs.
        Assert.False(BackupAPI.RequestTrafficStopBackup(EBackupUnit.LocalPatrol, EBackupResponseCode.Code2));
        Assert.False(BackupAPI.RequestAirBackup(EBackupUnit.LocalAir));
        Assert.False(BackupAPI.RequestSpikeStripsBackup());
        Assert.False(BackupAPI.RequestPoliceTransport(EBackupResponseCode.Code2));
    }

    // O18: panic backup through the API plays the all-units call and sends the panic units.
    [Fact]
    public void PanicBackupIsRequested()
    {
        Game.LocalPlayer.Character.Position = Area;
        int mark = PluginFixture.Mark;
        Assert.True(BackupAPI.RequestPanicBackup(true, true));
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[scanner] PR_AttentionAllUnits PR_AllUnitsRespond"));
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[vehicle] spawned", 1200));
        BackupAPI.DismissAllBackupUnits(true);
        GameLoop.RunFrames(10);
    }

    // O19: the tow service selector opens through the API (not twice); choosing the small truck sends it for the empty car near.
    [Fact]
    public void TowServiceSelectorOpens()
    {
        Game.LocalPlayer.Character.Position = Area + new Vector3(0f, -150f, 0f);
        Game.LocalPlayer.Character.Heading = 0f;
        // The empty car is 4 m ahead of the player and side-on; it is the car the tow is sent for.
        Vehicle car = new("asea", Area + new Vector3(0f, -146f, 0f), 90f);
        int mark = PluginFixture.Mark;
        Assert.True(BackupAPI.RequestTowServiceBackup());
        GameLoop.RunFrames(3);
        // The selector is already open, so a second open is refused.
        Assert.False(BackupAPI.RequestTowServiceBackup());
        Assert.Contains("[menu] > Small", PluginFixture.PrintedSince(mark));
        PluginFixture.Press(System.Windows.Forms.Keys.Return);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[vehicle] spawned towtruck", 1200));
        Assert.False(RAGENativeUI.UIMenu.IsAnyMenuVisible);
        // No pull-over is running, so the felony stop is refused.
        Assert.False(BackupAPI.InitiateFelonyStop());
        BackupAPI.DismissAllBackupUnits(true);
        GameLoop.RunFrames(10);
        car.Delete();
    }

    // O20: raw backup entities come out of the local definitions.
    [Fact]
    public void LocalBackupEntitiesAreSpawned()
    {
        Vector3 at = Area + new Vector3(0f, 30f, 0f);
        Assert.True(BackupAPI.SpawnLocalBackup(EBackupUnit.LocalPatrol, at, out Vehicle vehicle, out List<Ped> peds));
        Model[] vehicleModels = BackupAPI.GetLocalBackupVehicleModels(EBackupUnit.LocalPatrol, at);
        Assert.Contains(vehicle.Model, vehicleModels);
        Assert.NotEmpty(peds);
        Model[] pedModels = BackupAPI.GetLocalBackupPedModels(EBackupUnit.LocalPatrol, at);
        Ped[] more = BackupAPI.SpawnLocalBackupPeds(EBackupUnit.LocalPatrol, at, 0f, 2, true);
        Assert.Equal(2, more.Length);
        // Every extra ped must come from the same local definitions as the unit, and carry a
        // weapon.
        Assert.All(more, p => Assert.Contains(p.Model, pedModels));
        Assert.All(more, p => Assert.NotEmpty(p.Inventory.Weapons));
        Vehicle single = BackupAPI.SpawnLocalBackupVehicle(EBackupUnit.LocalPatrol, at, 90f);
        Assert.Contains(single.Model, vehicleModels);
        foreach (Ped p in peds.Concat(more)) p.Delete();
        vehicle.Delete();
        single.Delete();
    }

    // O21: a subscriber hears of a ped the player stops with the interaction key (double tap).
    [Fact]
    public void PedStoppedByKeyReachesSubscriber()
    {
        Game.LocalPlayer.Character.Position = Area + new Vector3(0f, 50f, 0f);
        Game.LocalPlayer.Character.Heading = 0f;
        // Resistance is set to 0 right after this, so the double tap gives a stop rather than a
        // flight.
        Ped ped = PluginFixture.SpawnPedInFront();
        Ped stopped = null;
        PedDelegate onStopped = p => stopped = p;
        EventsAPI.OnPedStopped += onStopped;
        PedAPI.SetPedResistanceChance(ped, 0);
        try
        {
            DoubleTapT();
            Assert.True(GameLoop.RunUntil(() => stopped != null, 300));
            Assert.Same(ped, stopped);
        }
        finally
        {
            EventsAPI.OnPedStopped -= onStopped;
            PluginFixture.CloseMenus();
            ped.Delete();
            GameLoop.RunFrames(5);
        }
    }

    // O21: the player stops a car (double tap) and chooses "Initiate traffic stop": subscribers hear the on-foot traffic stop
    // start, and end when its driver is gone, with the same handle.
    [Fact]
    public void OnFootTrafficStopEventsReachSubscriber()
    {
        Vehicle car = CarInFront(250f, out Ped driver);
        PolicingRedefined.Engine.Entities.PRHandle started = null, ended = null;
        OnFootTrafficStopDelegate onStarted = h => started = h, onEnded = h => ended = h;
        OnFootTrafficStopAPI.OnFootTrafficStopStarted += onStarted;
        OnFootTrafficStopAPI.OnFootTrafficStopEnded += onEnded;
        try
        {
            DoubleTapT();
            GameLoop.RunFrames(5);
            // Return picks the selected item of the menu the double tap opened: "Initiate traffic
            // stop".
            PluginFixture.Press(System.Windows.Forms.Keys.Return);
            Assert.True(GameLoop.RunUntil(() => started != null, 300));
            // Deleting the driver is what ends the on-foot stop. The ended event must carry the
            // started handle.
            driver.Delete();
            Assert.True(GameLoop.RunUntil(() => ended != null, 300));
            Assert.Same(started, ended);
        }
        finally
        {
            OnFootTrafficStopAPI.OnFootTrafficStopStarted -= onStarted;
            OnFootTrafficStopAPI.OnFootTrafficStopEnded -= onEnded;
            PluginFixture.CloseMenus();
            driver.Delete();
            car.Delete();
            GameLoop.RunFrames(5);
        }
    }

    // O16 + O19: during a pull-over, traffic-stop backup is sent (SWAT too, not EMS) and the felony stop selector opens.
    [Fact]
    public void TrafficStopBackupDuringPullover()
    {
        Vehicle car = CarInFront(-40f, out Ped driver);
        Functions.StandInStartPullover(car);
        try
        {
            int mark = PluginFixture.Mark;
            // EMS is refused during a pull-over, while a patrol unit is sent.
            Assert.False(BackupAPI.RequestTrafficStopBackup(EBackupUnit.Ambulance, EBackupResponseCode.Code2, false, false, false));
            Assert.True(BackupAPI.RequestTrafficStopBackup(EBackupUnit.LocalPatrol, EBackupResponseCode.Code2, false, false, false));
            Assert.True(PluginFixture.RunUntilPrinted(mark, "[vehicle] spawned", 1200));
            Assert.True(BackupAPI.InitiateFelonyStop());
            GameLoop.RunFrames(3);
            Assert.True(PolicingRedefined.Backup.Modules.Dispatch.APISelectorMenus.FelonyStopSelector.IsOpen);
            // The selector is already open, so a second felony stop is refused.
            Assert.False(BackupAPI.InitiateFelonyStop());
        }
        finally
        {
            PluginFixture.CloseMenus();
            // The pull-over is ended in finally so SpecialRequestsNeedTheirSituation and others
            // don't find one running.
            Functions.ForceEndCurrentPullover();
            BackupAPI.DismissAllBackupUnits(true);
            GameLoop.RunFrames(10);
            driver.Delete();
            car.Delete();
        }
    }

    // O17: during a pursuit, air and spike strip backup are sent; an arrested ped near the player gets a transport.
    [Fact]
    public void PursuitAndTransportBackup()
    {
        Game.LocalPlayer.Character.Position = Area + new Vector3(0f, -80f, 0f);
        Ped suspect = new("a_m_y_business_01", Area + new Vector3(3f, -80f, 0f), 0f);
        LHandle pursuit = Functions.CreatePursuit();
        Functions.AddPedToPursuit(pursuit, suspect);
        Functions.SetPursuitIsActiveForPlayer(pursuit, true);
        try
        {
            int mark = PluginFixture.Mark;
            // Air backup refuses a ground unit even during a pursuit.
            Assert.False(BackupAPI.RequestAirBackup(EBackupUnit.LocalPatrol));
            Assert.True(BackupAPI.RequestAirBackup(EBackupUnit.LocalAir, false, false, true));
            Assert.True(BackupAPI.RequestSpikeStripsBackup(false, false, true));
            Assert.True(PluginFixture.RunUntilPrinted(mark, "[scanner] PR_DispatchingAirUnit"));
            // The helicopter is expected to spawn within 300 m of the suspect.
            Assert.Contains(World.GetAllVehicles(), v => v.Model.Name == "polmav" && v.DistanceTo(suspect) < 300f);
            Assert.True(PluginFixture.RunUntilPrinted(mark, "[vehicle] spawned", 1200));
        }
        finally
        {
            suspect.Delete();
            BackupAPI.DismissAllBackupUnits(true);
            GameLoop.RunFrames(10);
        }

        // The pursuit suspect was deleted, so a fresh ped stands in the same spot for the
        // transport part.
        suspect = new("a_m_y_business_01", Area + new Vector3(3f, -80f, 0f), 0f);
        // Before the arrest, no transport is sent.
        Assert.False(BackupAPI.RequestPoliceTransport(EBackupResponseCode.Code2));
        PedAPI.SetPedAsArrested(suspect);
        Assert.True(GameLoop.RunUntil(() => PedAPI.IsPedArrested(suspect), 600));
        Assert.True(BackupAPI.RequestPoliceTransport(EBackupResponseCode.Code2, false, false, false));
        GameLoop.RunFrames(3);
        // A transport is already on its way for this ped, so a second one is refused.
        Assert.False(BackupAPI.RequestPoliceTransport(EBackupResponseCode.Code2, false, false, false));
        BackupAPI.DismissAllBackupUnits(true);
        GameLoop.RunFrames(10);
        suspect.Delete();
    }

    // O18: group backup through the API sends the group units of the settings.
    [Fact]
    public void GroupBackupIsRequested()
    {
        Game.LocalPlayer.Character.Position = Area;
        int mark = PluginFixture.Mark;
        Assert.True(BackupAPI.RequestGroupBackup(true, false, true));
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[vehicle] spawned", 1200));
        Assert.True(GameLoop.RunUntil(() => BackupController.ActiveUnits.Count > 0, 600));
        BackupAPI.DismissAllBackupUnits(true);
        // Dismissal is complete only when the controller holds no active units.
        Assert.True(GameLoop.RunUntil(() => BackupController.ActiveUnits.Count == 0, 1200));
    }

    // O15: every unit type RequestBackup takes (all but air and transport) is dispatched: request shown, unit spawned, then dismissed.
    [Fact]
    public void EveryGroundUnitIsDispatched()
    {
        Game.LocalPlayer.Character.Position = Area;
        foreach (EBackupUnit unit in System.Enum.GetValues(typeof(EBackupUnit)))
        {
            // RequestBackup refuses air and transport units, so only the ground units are run
            // here.
            if (unit is EBackupUnit.LocalAir or EBackupUnit.NooseAir or EBackupUnit.PoliceTransport) continue;
            int mark = PluginFixture.Mark;
            Assert.True(BackupAPI.RequestBackup(unit, EBackupResponseCode.Code3));
            bool spawned = PluginFixture.RunUntilPrinted(mark, "[vehicle] spawned", 1200) && PluginFixture.RunUntilPrinted(mark, "[scanner] PR_");
            // The unit name is the failure message, showing which unit failed.
            Assert.True(spawned && !PluginFixture.PrintedSince(mark).Contains("ERROR"), unit.ToString());
            Assert.True(GameLoop.RunUntil(() => World.GetAllPeds().Any(PedAPI.IsPedBackupPed), 600), "backup ped " + unit);
            BackupAPI.DismissAllBackupUnits(true);
            Assert.True(GameLoop.RunUntil(() => BackupController.ActiveUnits.Count == 0, 1200));
        }
    }

    // O4 rules: chances outside 0-100 are ignored; a kept action can't be replaced; an arrested ped may only be uncooperative.
    [Fact]
    public void ResistanceTuningRules()
    {
        Ped ped = NewPed();
        PedAPI.SetPedResistanceChance(ped, 40);
        // 150 and -1 lie outside 0-100, so both are ignored and the earlier values stay.
        PedAPI.SetPedResistanceChance(ped, 150);
        PedAPI.SetPedSurrenderChance(ped, -1);
        Assert.Equal(40, PedAPI.GetPedResistanceChance(ped));
        Assert.InRange(PedAPI.GetPedSurrenderChance(ped), 0, 100);
        Assert.True(PedAPI.SetPedResistanceAction(ped, EResistanceAction.Attack, true));
        Assert.False(PedAPI.SetPedResistanceAction(ped, EResistanceAction.Flee));
        Assert.Equal(EResistanceAction.Attack, PedAPI.GetPedResistanceAction(ped));
        // The kept action is released first, so the refusal below comes from the arrest rule and
        // not the keep rule.
        PedAPI.SetKeepResistanceAction(ped, false);
        PedAPI.SetPedAsArrested(ped);
        Assert.True(GameLoop.RunUntil(() => PedAPI.IsPedArrested(ped), 600));
        Assert.False(PedAPI.SetPedResistanceAction(ped, EResistanceAction.Flee));
        Assert.True(PedAPI.SetPedResistanceAction(ped, EResistanceAction.Uncooperative));
        ped.Delete();
        GameLoop.RunFrames(5);
    }

    // O4: a ped set through the API to always flee doesn't stop for the interaction key: it resists.
    [Fact]
    public void PedSetToFleeResistsTheStop()
    {
        Game.LocalPlayer.Character.Position = Area + new Vector3(0f, 200f, 0f);
        Game.LocalPlayer.Character.Heading = 0f;
        Ped ped = PluginFixture.SpawnPedInFront();
        PedAPI.SetPedResistanceChance(ped, 100);
        PedAPI.SetPedResistanceAction(ped, EResistanceAction.Flee, true);
        // Tapping stops once the ped resists. Further taps would act on a fleeing ped.
        DoubleTapT(() => PedAPI.IsPedResistingRightNow(ped));
        Assert.True(GameLoop.RunUntil(() => PedAPI.IsPedResistingRightNow(ped), 300));
        Assert.False(PedAPI.IsPedStopped(ped));
        ped.Delete();
        // Fleeing is expected to start a pursuit, which must end once the ped is deleted.
        Assert.True(GameLoop.RunUntil(() => Functions.GetActivePursuit() == null, 60));
        PluginFixture.CloseMenus();
    }
}
