using System.Linq;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.API;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Interaction.Modules.General;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Settings;
using Rage;
using Rage.StandIn;
using RAGENativeUI;
using RAGENativeUI.Elements;
using RAGENativeUI.PauseMenu;
using Xunit;

namespace PolicingRedefined.Tests;

/// <summary>The general (misc) menu, inventory, cones, spike strips, searches, CPR, dragging and the shortcuts.</summary>
[Collection("Plugin")]
public sealed class GeneralTests
{
    private static LocalizationSettings L => PRSettingsHolder.LSettings;
    private static Ped Player => Game.LocalPlayer.Character;

    // Puts the player on foot at a spot of this area (X = 3000), facing north, with nothing open.
    private static void At(int spot)
    {
        // This waits for a menu block or ragdoll left by an earlier test to end. After 3000 it
        // carries on anyway, since the result is not checked.
        GameLoop.RunUntil(() => !Engine.Utility.Helper.BlockAllMenusFromOpening && !Player.IsRagdoll, 3000);
        PluginFixture.CloseMenus();
        // Cones held or placed by an earlier test are cleared so the menu items and cone counts
        // start clean.
        if (Cones.ConesEquipped) Cones.UnequipCones();
        Cones.DeleteAllCones(false);
        // Spots are 40 m apart along Y, so each test's entities stay out of the others' reach.
        // Spot 29, for example, is at Y = 1160.
        Player.Position = new Vector3(3000f, 40f * spot, 0f);
        // Heading 0 faces north, so the +Y offsets used by the tests are in front of the player.
        Player.Heading = 0f;
        Player.Speed = 0f;
    }

    // A patrol car 4 m ahead of the player, its trunk open when asked.
    private static Vehicle PatrolCar(bool trunkOpen = false)
    {
        var car = new Vehicle("police", Player.Position + new Vector3(0f, 4f, 0f), 0f);
        // The last door is treated as the trunk here and in the checks.
        if (trunkOpen) car.Doors.Last().Open(true);
        return car;
    }

    private static void OpenMenu()
    {
        // The key is pressed only when no menu is up, so a menu the plugin reopened by itself is
        // not pressed on again.
        if (!UIMenu.IsAnyMenuVisible) PluginFixture.Press(Keys.T, Keys.LControlKey);
        Assert.True(GeneralMenu.Menu.Visible);
    }

    /// <summary>
    /// This throws if no menu is visible.
    /// </summary>
    private static UIMenu VisibleMenu => MenuController.MenuPool.First(m => m.Visible);

    // Selects the item with Up/Down, scrolls it to option `scroll` with Right, then activates it with Enter.
    private static void Choose(string text, int scroll = -1)
    {
        UIMenu menu = VisibleMenu;
        int i = menu.MenuItems.FindIndex(it => it.Text == text);
        // The failure message lists the menu's items, to show what was offered instead.
        Assert.True(i >= 0, text + " not in: " + string.Join(" / ", menu.MenuItems.Select(x => x.Text)));
        // Down is pressed at most 30 times until the item is selected.
        for (int n = 0; menu.CurrentSelection != i && n < 30; n++) PluginFixture.Press(Keys.Down);
        // With scroll at -1, or when the item is not a scroller, the scroller is left alone.
        // Otherwise Right is pressed at most 9 times.
        for (int n = 0; scroll >= 0 && menu.MenuItems[i] is UIMenuScrollerItem s && s.Index != scroll && n < 9; n++) PluginFixture.Press(Keys.Right);
        PluginFixture.Press(Keys.Return);
    }

    private static string[] MenuTexts() => VisibleMenu.MenuItems.Select(x => x.Text).ToArray();

    private static Ped DeadPedInFront(params SearchItem[] items)
    {
        Ped ped = PluginFixture.SpawnPedInFront(distance: 2f);
        ped.Kill();
        // Search items are replaced only when some are given. Otherwise the body keeps whatever it
        // got.
        if (items.Length != 0) API.SearchItemsAPI.OverwritePedSearchItems(ped, items);
        return ped;
    }

    private static void ClearInventories()
    {
        PlayerInventory.Clear();
        VehicleInventory.Inventory.Clear();
    }

    // F1: LCtrl+T (or DPadLeft+A) opens the general menu; near a patrol car it offers the trunk and the long guns, near a body the dead-ped items.
    [Fact]
    public void MiscMenuKeyOpensGeneralMenuForWhatIsAround()
    {
        At(0);
        OpenMenu();
        string[] alone = MenuTexts();
        Assert.DoesNotContain(L.OpenTrunk, alone);
        Assert.DoesNotContain(L.SearchDeadPed, alone);
        Assert.Contains(L.RunVehicleCheck, alone);
        PluginFixture.CloseMenus();

        GameLoop.SetButton(ControllerButtons.DPadLeft, true);
        GameLoop.PressButton(ControllerButtons.A);
        GameLoop.RunFrames(3);
        GameLoop.SetButton(ControllerButtons.DPadLeft, false);
        Assert.True(GeneralMenu.Menu.Visible);
        PluginFixture.CloseMenus();

        Vehicle car = PatrolCar();
        Ped dead = DeadPedInFront();
        OpenMenu();
        // Near both a patrol car and a body, the car items come first and then the body items, in
        // this order.
        Assert.Equal(new[] { L.OpenTrunk, L.GrabWeapon, L.SearchDeadPed, L.PerformCPR, L.DragDeadPed }, MenuTexts().Take(5));
        PluginFixture.CloseMenus();
        car.Delete();
        dead.Delete();
    }

    // F2: "Open Trunk" walks to the trunk, opens it and reopens the menu with the gear items; "Close Trunk" shuts it.
    [Fact]
    public void TrunkItemOpensAndClosesTrunk()
    {
        At(1);
        Vehicle car = PatrolCar();
        OpenMenu();
        Choose(L.OpenTrunk);
        Assert.True(GameLoop.RunUntil(() => car.Doors.Last().IsOpen && GeneralMenu.Menu.Visible, 1500));
        Assert.Contains(L.MiscGear, MenuTexts());
        Choose(L.CloseTrunk);
        Assert.True(GameLoop.RunUntil(() => !car.Doors.Last().IsOpen, 1500));
        PluginFixture.CloseMenus();
        car.Delete();
    }

    // F3: "Grab Weapon" takes the chosen long gun from the car (sound played); with it in hand the item stores it back.
    [Fact]
    public void GrabWeaponTakesAndStoresLongGun()
    {
        At(2);
        Vehicle car = PatrolCar(true);
        int mark = PluginFixture.Mark;
        OpenMenu();
        // Scroller option 1 is the carbine rifle here. In the patrol-car test, option 0 gives the
        // pump shotgun.
        Choose(L.GrabWeapon, 1);
        Assert.True(GameLoop.RunUntil(() => Player.Inventory.Weapons.Contains("WEAPON_CARBINERIFLE"), 1500));
        Assert.Contains("RetrieveVehicleWeapon.wav", PluginFixture.PrintedSince(mark));

        GameLoop.RunFor(3000);
        OpenMenu();
        Choose(L.StoreWeapon);
        Assert.True(GameLoop.RunUntil(() => !Player.Inventory.Weapons.Contains("WEAPON_CARBINERIFLE"), 1500));
        PluginFixture.CloseMenus();
        car.Delete();
    }

    private static void UseMiscGear(int option)
    {
        OpenMenu();
        Choose(L.MiscGear, option);
        // This long run lets the gear action finish before the caller checks its result.
        GameLoop.RunFor(12000);
    }

    // F4: Misc gear "First Aid Kit" heals the player fully.
    [Fact]
    public void AidKitHeals()
    {
        At(3);
        Vehicle car = PatrolCar(true);
        // Health is set below the maximum so the kit has something to restore.
        Player.Health = 60;
        UseMiscGear(0);
        Assert.Equal(Player.MaxHealth, Player.Health);
        car.Delete();
    }

    // F5: Misc gear "Body Armor" gives full armour.
    [Fact]
    public void BodyArmorEquips()
    {
        At(4);
        Vehicle car = PatrolCar(true);
        Player.Armor = 0;
        UseMiscGear(1);
        Assert.Equal(100, Player.Armor);
        car.Delete();
    }

    // F6: Misc gear "Ammo" refills the loadout weapons to their loadout ammo.
    [Fact]
    public void AmmoRefillsLoadoutWeapons()
    {
        At(5);
        Vehicle car = PatrolCar(true);
        Player.Inventory.Weapons["WEAPON_COMBATPISTOL"].Ammo = 3;
        UseMiscGear(2);
        // 150 is the loadout ammo the refill must bring the pistol back to.
        Assert.Equal(150, Player.Inventory.Weapons["WEAPON_COMBATPISTOL"].Ammo);
        car.Delete();
    }

    // F7: Misc gear "Fire Extinguisher" puts one in hand; used again it is stored.
    [Fact]
    public void FireExtinguisherTakenAndStored()
    {
        At(6);
        Vehicle car = PatrolCar(true);
        UseMiscGear(3);
        Assert.True(Player.Inventory.Weapons.Contains("WEAPON_FIREEXTINGUISHER"));
        UseMiscGear(3);
        Assert.False(Player.Inventory.Weapons.Contains("WEAPON_FIREEXTINGUISHER"));
        car.Delete();
    }

    // F8: Misc gear "Traffic Cones" puts a cone in hand; Enter places one, Backspace removes the nearest; the item unequips.
    [Fact]
    public void ConesPlacedAndRemoved()
    {
        At(7);
        Vehicle car = PatrolCar(true);
        int mark = PluginFixture.Mark;
        OpenMenu();
        Choose(L.MiscGear, 4);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "to place a cone"));
        Assert.True(Cones.ConesEquipped);

        // The player steps 4 m south to place the cone away from the car.
        Player.Position += new Vector3(0f, -4f, 0f);
        PluginFixture.Press(Keys.Return);
        Assert.True(GameLoop.RunUntil(() => Cones.ConeList.Count == 1, 300));
        PluginFixture.Press(Keys.Back);
        Assert.True(GameLoop.RunUntil(() => Cones.ConeList.Count == 0, 300));

        // Moving back beside the car is needed for the general menu to offer the gear items again.
        Player.Position += new Vector3(0f, 4f, 0f);
        OpenMenu();
        Choose(L.MiscGearUnequipTrafficCones);
        Assert.True(GameLoop.RunUntil(() => !Cones.ConesEquipped, 300));
        PluginFixture.CloseMenus();
        car.Delete();
    }

    // F9: "Delete All Cones" (shown once cones stand) removes every placed cone.
    [Fact]
    public void DeleteAllConesRemovesThem()
    {
        At(8);
        Vehicle car = PatrolCar(true);
        int mark = PluginFixture.Mark;
        OpenMenu();
        Choose(L.MiscGear, 4);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "to place a cone"));
        Player.Position += new Vector3(0f, -4f, 0f);
        PluginFixture.Press(Keys.Return);
        Assert.True(GameLoop.RunUntil(() => Cones.ConeList.Count == 1, 300));
        GameLoop.RunFor(500);
        Player.Position += new Vector3(0f, 4f, 0f);
        OpenMenu();
        Choose(L.MiscGearUnequipTrafficCones);
        Assert.True(GameLoop.RunUntil(() => !Cones.ConesEquipped, 300));
        GameLoop.RunFor(3000);

        OpenMenu();
        Choose(L.DeleteAllCones);
        Assert.True(GameLoop.RunUntil(() => Cones.ConeList.Count == 0, 300));
        car.Delete();
    }

    // F10: "Use Spike Strips" takes strips from the car; LShift+G near the car lays one on the ground ahead.
    [Fact]
    public void SpikeStripsTakenAndDeployed()
    {
        At(9);
        Vehicle car = PatrolCar(true);
        OpenMenu();
        Choose(L.UseSpikeStrips);
        Assert.True(GameLoop.RunUntil(() => SpikeStrips.CurrentAmount > 0, 600));

        int mark = PluginFixture.Mark;
        PluginFixture.Press(Keys.G, Keys.LShiftKey);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "SpikeStrips: Created 1 spike strip(s)."));
        Assert.Contains("Spawned prop: p_ld_stinger_s", PluginFixture.PrintedSince(mark));
        SpikeStrips.DeleteAllSpikeStrips();
        car.Delete();
    }

    // F11: "Bag Evidence" walks to the trunk and moves the player's seized items into the car's inventory.
    [Fact]
    public void BagEvidenceStoresItemsInCar()
    {
        At(10);
        ClearInventories();
        Vehicle car = PatrolCar(true);
        PlayerInventory.AddDrugItems(new DrugItem("bag of heroin", Player, EDrugType.Heroin));
        int mark = PluginFixture.Mark;
        OpenMenu();
        Choose(L.BagEvidence);
        Assert.True(PluginFixture.RunUntilPrinted(mark, L.EvidenceStoredResult, 1500));
        Assert.False(PlayerInventory.HasAnyItems);
        Assert.Contains(VehicleInventory.Inventory.Keys, i => i.Value == "bag of heroin");
        PluginFixture.CloseMenus();
        ClearInventories();
        car.Delete();
    }

    // F12: "View Bagged Evidence" lists the car's items; the filter hides others, selecting an item takes it back, "Clear" empties it.
    [Fact]
    public void BaggedEvidenceViewedFilteredAndCleared()
    {
        At(11);
        ClearInventories();
        Vehicle car = PatrolCar(true);
        PlayerInventory.AddDrugItems(new DrugItem("bag of weed", Player, EDrugType.Cannabis));
        PlayerInventory.AddMiscItems(new SearchItem("lighter", Player), new SearchItem("receipt", Player));
        // The items are moved straight into the car, so the viewer has something to list.
        PlayerInventory.StoreAllEvidence(false);
        OpenMenu();
        Choose(L.ViewBaggedEvidence);
        Assert.True(GameLoop.RunUntil(() => VisibleMenu.MenuItems.Any(i => i.Text == "lighter"), 60));
        Assert.Contains("bag of weed", MenuTexts());

        // Right changes the filter, and the misc lighter has to disappear from the list.
        PluginFixture.Press(Keys.Right);
        Assert.DoesNotContain("lighter", MenuTexts());

        // Left puts the filter back so the lighter can be chosen again.
        PluginFixture.Press(Keys.Left);
        Choose("lighter");
        Assert.Contains(PlayerInventory.MiscItems, i => i.Value == "lighter");
        // Taking an item back removes it from the car list.
        Assert.DoesNotContain("lighter", MenuTexts());

        Choose(L.ClearInventory);
        Assert.Empty(VehicleInventory.Inventory);
        PluginFixture.CloseMenus();
        ClearInventories();
        car.Delete();
    }

    // F13: "Narcotics Testing" › drug › test kind: only the seized drug's type turns out positive.
    [Fact]
    public void DrugTestShowsSeizedDrugPositive()
    {
        At(12);
        ClearInventories();
        Vehicle car = PatrolCar(true);
        var drug = new DrugItem("white powder", Player, EDrugType.Heroin);
        PlayerInventory.AddDrugItems(drug);
        OpenMenu();
        Choose(L.TestingDrugs);
        Assert.True(GameLoop.RunUntil(() => VisibleMenu.MenuItems.Any(i => i.Text == "white powder"), 60));
        int mark = PluginFixture.Mark;
        // The first Enter picks the drug and the second picks the test kind.
        PluginFixture.Press(Keys.Return);
        PluginFixture.Press(Keys.Return);
        Assert.True(PluginFixture.RunUntilPrinted(mark, L.TestingDrugs.ToUpper(), 900));
        string printed = PluginFixture.PrintedSince(mark);
        // Only the seized drug's own type is positive, and the other types read negative.
        Assert.Contains($"\nHeroin: ~r~{L.Positive}~s~\n", printed);
        Assert.Contains($"| Morphine: ~g~{L.Negative}~s~\n", printed);
        Assert.True(drug.HasBeenAnalyzed);
        PluginFixture.CloseMenus();
        ClearInventories();
        car.Delete();
    }

    // F14: "Firearm Testing" › firearm: dispatch runs the serial and tells owner and status.
    [Fact]
    public void FirearmTestRunsSerial()
    {
        At(13);
        ClearInventories();
        Vehicle car = PatrolCar(true);
        PlayerInventory.AddFirearmItems(new FirearmItem("old pistol", Player, true, "WEAPON_PISTOL", false, EFirearmState.Normal));
        OpenMenu();
        Choose(L.TestingFirearms);
        Assert.True(GameLoop.RunUntil(() => VisibleMenu.MenuItems.Any(i => i.Text == "old pistol"), 60));
        int mark = PluginFixture.Mark;
        PluginFixture.Press(Keys.Return);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "Weapon: old pistol", 900), PluginFixture.PrintedSince(mark));
        Assert.Contains("Status: ~r~Stolen", PluginFixture.PrintedSince(mark));
        PluginFixture.CloseMenus();
        ClearInventories();
        car.Delete();
    }

    // F15: "Run Vehicle Check" on the faced car: radio, the plate read to dispatch, the record and the scanner read-back.
    [Fact]
    public void VehicleCheckRunsPlate()
    {
        At(14);
        var car = new Vehicle("sultan", Player.Position + new Vector3(0f, 4f, 0f), 0f);
        int mark = PluginFixture.Mark;
        OpenMenu();
        Choose(L.RunVehicleCheck, 0);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[scanner] PR_LicensePlate", 900));
        Assert.True(PluginFixture.RunUntilPrinted(mark, $"License Plate: ~b~{car.LicensePlate}", 900));
        Assert.Contains("[radio]", PluginFixture.PrintedSince(mark));
        PluginFixture.CloseMenus();
        car.Delete();
    }

    // C6 through the general menu: in a patrol car, "Run Ped Check" runs the identified passenger chosen in its scroller.
    [Fact]
    public void PedCheckRunsChosenPassenger()
    {
        At(29);
        Vehicle car = PatrolCar();
        Player.WarpIntoVehicle(car, -1);
        var passenger = new Ped("a_m_y_business_01", car.Position, 0f);
        passenger.WarpIntoVehicle(car, 1);
        Functions.SetPedAsIdentified(passenger, true);
        Ped requested = null;
        // The handler captures which ped the check was run on.
        PedInfoDelegate onRequest = p => requested = p;
        EventsAPI.OnRequestPedCheck += onRequest;
        try
        {
            OpenMenu();
            Choose(L.RunPedCheck);
            Assert.True(GameLoop.RunUntil(() => requested != null, 600));
            Assert.Same(passenger, requested);
        }
        finally
        {
            // The handler is removed in finally so a failure cannot leave it on the static event
            // for later tests.
            EventsAPI.OnRequestPedCheck -= onRequest;
            PluginFixture.CloseMenus();
            Player.Tasks.ClearImmediately();
            passenger.Delete();
            car.Delete();
        }
    }

    // F16: "Search Vehicle" on the faced empty car shows what is found where and puts it in the player's inventory.
    [Fact]
    public void SearchVehicleFindsItems()
    {
        At(15);
        ClearInventories();
        var car = new Vehicle("sultan", Player.Position + new Vector3(0f, 4f, 0f), 0f);
        API.SearchItemsAPI.OverwriteVehicleSearchItems(car, new DrugItem("bag of meth", EItemLocation.Trunk, car, EDrugType.Methamphetamine));
        int mark = PluginFixture.Mark;
        OpenMenu();
        Choose(L.SearchVehicle);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "~b~Trunk~s~ | bag of meth", 900));
        Assert.Contains(PlayerInventory.DrugItems, i => i.Value == "bag of meth");
        PluginFixture.CloseMenus();
        ClearInventories();
        car.Delete();
    }

    // F17: "Search Dead Ped" pats the body down: items and the ID are shown, the items seized.
    [Fact]
    public void SearchDeadPedFindsItemsAndId()
    {
        At(16);
        ClearInventories();
        // The (Ped)null casts select the constructor overload that takes a ped.
        Ped dead = DeadPedInFront(new SearchItem("wallet", (Ped)null), new FirearmItem("snub revolver", (Ped)null, false, "WEAPON_REVOLVER"));
        int mark = PluginFixture.Mark;
        OpenMenu();
        Choose(L.SearchDeadPed);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "IDENTIFICATION", 900));
        Assert.Contains("wallet, snub revolver", PluginFixture.PrintedSince(mark));
        Assert.Contains(PlayerInventory.FirearmItems, i => i.Value == "snub revolver");
        PluginFixture.CloseMenus();
        ClearInventories();
        dead.Delete();
    }

    // F18: with SearchItemsResultsFullScreen (the view is made on duty when it is set) the LShift+F10 search shows
    // the results on a full-screen page.
    [Fact]
    public void SearchResultsFullScreen()
    {
        At(17);
        ClearInventories();
        Ped dead = DeadPedInFront(new SearchItem("pocket knife", (Ped)null));
        PRSettingsHolder.ISettings.SearchItemsResultsFullScreen = true;
        try
        {
            // The setting is turned on after the on-duty load, so the view is built here.
            SearchItemsResultFullScreenView.Create();
            int mark = PluginFixture.Mark;
            PluginFixture.Press(Keys.F10, Keys.LShiftKey);
            Assert.True(GameLoop.RunUntil(() => TabView.IsAnyPauseMenuVisible, 900));
            GameLoop.RunFrames(3);
            Assert.Contains("pocket knife", PluginFixture.PrintedSince(mark));
            PluginFixture.Press(Keys.Back);
            Assert.True(GameLoop.RunUntil(() => !TabView.IsAnyPauseMenuVisible, 60));
        }
        finally
        {
            // The setting is restored in finally so later searches use the normal results view.
            PRSettingsHolder.ISettings.SearchItemsResultsFullScreen = false;
        }

        ClearInventories();
        dead.Delete();
    }

    // F19: "Ask Ped To Leave" on a faced bystander: the player says so, the ped answers and wanders off.
    [Fact]
    public void AskPedToLeave()
    {
        At(18);
        Ped ped = PluginFixture.SpawnPedInFront();
        int mark = PluginFixture.Mark;
        OpenMenu();
        Choose(L.AskPedToLeave);
        // The speech line must name this very ped by its handle.
        Assert.True(PluginFixture.RunUntilPrinted(mark, $"[speech] a_m_y_business_01 #{ped.Handle}:", 60));
        Assert.Contains("WON_DISPUTE", PluginFixture.PrintedSince(mark));
        // Once no longer persistent, the ped is handed back to the game to wander off.
        Assert.False(ped.IsPersistent);
        PluginFixture.CloseMenus();
        ped.Delete();
    }

    // F20: "Call Tow Truck" on the faced empty car dispatches a tow truck of the chosen size (radio, scanner, truck spawned).
    [Fact]
    public void CallTowTruckForVehicle()
    {
        At(19);
        var car = new Vehicle("sultan", Player.Position + new Vector3(0f, 4f, 0f), 0f);
        int mark = PluginFixture.Mark;
        OpenMenu();
        // Option 2 asks for the flatbed, which the log must show being spawned.
        Choose(L.CallTowTruck, 2);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[scanner] PR_UnitTowTruck", 600));
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[vehicle] spawned flatbed", 300), PluginFixture.PrintedSince(mark));
        // The tow truck is dismissed so it does not stay among the active units of later tests.
        Backup.Modules.Dispatch.DispatchController.DismissAllBackupUnits(true, true);
        PluginFixture.CloseMenus();
        car.Delete();
    }

    // F21: Enter on foot raises the sprint multiplier for SpeedBoostDuration seconds.
    [Fact]
    public void SpeedBoost()
    {
        At(20);
        // The real duration is saved and set to 1 s so the timeout fits in the test. It is
        // restored before the assert.
        int duration = PRSettingsHolder.ISettings.SpeedBoostDuration;
        PRSettingsHolder.ISettings.SpeedBoostDuration = 1;
        PluginFixture.Press(Keys.Return);
        Assert.True(Game.LocalPlayer.RunSprintMultiplier > 1.2f);
        System.Threading.Thread.Sleep(1100); // the boost times out on the real clock
        GameLoop.RunFrames(3);
        PRSettingsHolder.ISettings.SpeedBoostDuration = duration;
        Assert.Equal(1f, Game.LocalPlayer.RunSprintMultiplier);
    }

    // F22: Backspace while moving with a ped close ahead knocks both down; standing still nothing happens.
    [Fact]
    public void TackleNeedsMotion()
    {
        At(21);
        Ped ped = PluginFixture.SpawnPedInFront(distance: 1f);
        // While standing still, Backspace must not knock the ped down.
        PluginFixture.Press(Keys.Back);
        Assert.False(ped.IsRagdoll);

        // The speed is set only for the key press, then cleared again.
        Player.Speed = 2f;
        PluginFixture.Press(Keys.Back);
        Player.Speed = 0f;
        Assert.True(ped.IsRagdoll);
        Assert.True(Player.IsRagdoll);
        // Jumping the clock 2600 lets the player's ragdoll end.
        GameLoop.Skip(2600);
        GameLoop.RunFrames(2);
        Assert.False(Player.IsRagdoll);
        ped.Delete();
    }

    // N1: "Perform CPR" on a body: the player works on it; revived it is stopped and sits, else it lies dead again.
    [Fact]
    public void PerformCpr()
    {
        At(22);
        Ped dead = DeadPedInFront();
        OpenMenu();
        Choose(L.PerformCPR);
        // The body becoming persistent shows the CPR has started.
        Assert.True(GameLoop.RunUntil(() => dead.IsPersistent, 200));
        GameLoop.RunFor(35000);
        // A revived body must be stopped, and one that stays dead must not be.
        Assert.Equal(dead.IsAlive, dead.IsPedStopped());
        // A stopped ped is released so it is not carried into later tests.
        if (dead.IsPedStopped()) PedStopController.ReleaseStoppedPed(dead.AsStoppedPed(), false);
        dead.Delete();
    }

    // N2: "Drag Dead Ped" picks the body up (help tells how to let go); T lets it go.
    [Fact]
    public void DragDeadPed()
    {
        At(23);
        Ped dead = DeadPedInFront();
        int mark = PluginFixture.Mark;
        OpenMenu();
        Choose(L.DragDeadPed);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "to stop dragging", 300));
        Assert.NotNull(DragDeadPedTask.PlayerInstance);
        PluginFixture.Press(Keys.T);
        Assert.True(GameLoop.RunUntil(() => DragDeadPedTask.PlayerInstance == null, 300));
        dead.Delete();
    }

    // F11-F14: with nothing seized the inventory items say so and open nothing.
    [Fact]
    public void InventoryItemsRefuseWhenNothingSeized()
    {
        At(24);
        ClearInventories();
        Vehicle car = PatrolCar(true);
        foreach ((string item, string answer) in new[]
                 {
                     (L.TestingDrugs, L.NoNarcoticsFound), (L.TestingFirearms, L.NoFirearmsFound),
                     (L.BagEvidence, L.NoEvidenceFound), (L.ViewBaggedEvidence, L.NoEvidenceStored),
                 })
        {
            int mark = PluginFixture.Mark;
            OpenMenu();
            Choose(item);
            Assert.True(PluginFixture.RunUntilPrinted(mark, answer, 300), item);
            // The general menu must still be the visible one, so no submenu was opened.
            Assert.Same(GeneralMenu.Menu, VisibleMenu);
            PluginFixture.CloseMenus();
        }

        car.Delete();
    }

    // F14: a firearm with a scratched serial cannot be run through dispatch.
    [Fact]
    public void ScratchedSerialIsNotRun()
    {
        At(25);
        ClearInventories();
        Vehicle car = PatrolCar(true);
        PlayerInventory.AddFirearmItems(new FirearmItem("filed pistol", Player, false, "WEAPON_PISTOL", false, EFirearmState.ScratchedSN));
        OpenMenu();
        Choose(L.TestingFirearms);
        Assert.True(GameLoop.RunUntil(() => VisibleMenu.MenuItems.Any(i => i.Text == "filed pistol"), 60));
        int mark = PluginFixture.Mark;
        PluginFixture.Press(Keys.Return);
        Assert.True(PluginFixture.RunUntilPrinted(mark, L.SerialNumberCheckScratched, 300));
        // No radio line means the serial was never sent to dispatch.
        Assert.DoesNotContain("[radio]", PluginFixture.PrintedSince(mark));
        PluginFixture.CloseMenus();
        ClearInventories();
        car.Delete();
    }

    // F3: seated in a patrol car the long gun is equipped and stored straight away, without walking to the car.
    [Fact]
    public void LongGunFromInsidePatrolCar()
    {
        At(28);
        Vehicle car = PatrolCar();
        Player.WarpIntoVehicle(car, -1);
        OpenMenu();
        // Seated in the car, Grab Weapon is the first item.
        Assert.Equal(L.GrabWeapon, MenuTexts()[0]);
        Choose(L.GrabWeapon, 0);
        // The 30-step limit is too short for any walk to the trunk.
        Assert.True(GameLoop.RunUntil(() => Player.Inventory.Weapons.Contains("WEAPON_PUMPSHOTGUN"), 30));
        Assert.Same(car, Player.CurrentVehicle);

        OpenMenu();
        Choose(L.StoreWeapon);
        Assert.True(GameLoop.RunUntil(() => !Player.Inventory.Weapons.Contains("WEAPON_PUMPSHOTGUN"), 30));
        Player.Tasks.LeaveVehicle(LeaveVehicleFlags.WarpOut);
        car.Delete();
    }

    // F15: a vehicle check needs a vehicle ahead in reach, and a VIN check needs the player on foot.
    [Fact]
    public void VehicleCheckNeedsVehicleInReach()
    {
        At(26);
        int mark = PluginFixture.Mark;
        OpenMenu();
        Choose(L.RunVehicleCheck, 0);
        Assert.True(PluginFixture.RunUntilPrinted(mark, L.VehicleCheckMoveCloser, 60));
        PluginFixture.CloseMenus();

        var own = new Vehicle("police", Player.Position, 0f);
        // The other car is 10 m ahead. From inside a car, the VIN check must ask the player to go
        // on foot.
        var other = new Vehicle("sultan", Player.Position + new Vector3(0f, 10f, 0f), 0f);
        Player.WarpIntoVehicle(own, -1);
        mark = PluginFixture.Mark;
        OpenMenu();
        // Option 1 is the VIN check.
        Choose(L.RunVehicleCheck, 1);
        Assert.True(PluginFixture.RunUntilPrinted(mark, L.VehicleCheckMoveCloserOnFoot, 60));
        Assert.DoesNotContain("[radio]", PluginFixture.PrintedSince(mark));
        PluginFixture.CloseMenus();
        Player.Tasks.LeaveVehicle(LeaveVehicleFlags.WarpOut);
        own.Delete();
        other.Delete();
    }

    // F16, F20: a locked car is not searched; a motorbike needs a flatbed tow truck.
    [Fact]
    public void LockedCarAndBikeAreRefused()
    {
        At(27);
        var car = new Vehicle("sultan", Player.Position + new Vector3(0f, 3f, 0f), 0f) { LockStatus = VehicleLockStatus.Locked };
        int mark = PluginFixture.Mark;
        // Left Shift with F10 searches the car ahead directly, without the menu.
        PluginFixture.Press(Keys.F10, Keys.LShiftKey);
        Assert.True(PluginFixture.RunUntilPrinted(mark, L.SearchLockedVehicle, 60));
        car.Delete();

        var bike = new Vehicle("bati", Player.Position + new Vector3(0f, 3f, 0f), 0f);
        mark = PluginFixture.Mark;
        OpenMenu();
        // Option 0 is not the flatbed, so the bike must be refused.
        Choose(L.CallTowTruck, 0);
        Assert.True(PluginFixture.RunUntilPrinted(mark, L.BackupUnitTowFlatbedRequired, 60));
        // No scanner line means no tow truck was dispatched.
        Assert.DoesNotContain("[scanner]", PluginFixture.PrintedSince(mark));
        PluginFixture.CloseMenus();
        bike.Delete();
    }
}
