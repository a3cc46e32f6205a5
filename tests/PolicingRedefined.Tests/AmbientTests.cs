using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.API;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Natives.Enums;
using PolicingRedefined.Interaction.Modules.General;
using PolicingRedefined.Interaction.Modules.TrafficControl;
using PolicingRedefined.Settings;
using Rage;
using Rage.StandIn;
using RAGENativeUI;
using RAGENativeUI.Elements;
using Xunit;

namespace PolicingRedefined.Tests;

/// <summary>
/// xUnit runs the tests of one collection one at a time; these share the plugin, the player, the
/// settings and the running traffic control, so none may run in parallel.
/// </summary>
[Collection("Plugin")]
public sealed class AmbientTests
{
    private static Ped Player => Game.LocalPlayer.Character;

    // K1: General menu › "Traffic Control" = Stop: orange radius blip, "stopped" notification, a passing car halts and is held.
    [Fact]
    public void TrafficControlStopHaltsCars()
    {
        // Each test puts the player at its own spot along x 7000 so that entities a test leaves
        // behind sit well apart from the next test's.
        Player.Position = new Vector3(7000f, 0f, 0f);
        // The car is 20 m ahead of the player and already moving, so it has to drive into the
        // traffic control radius.
        Vehicle car = DrivenCar(new Vector3(7020f, 0f, 0f), 15f);
        // The mark is taken before the menu choice, so only what is printed afterwards is
        // searched.
        int mark = PluginFixture.Mark;
        ChooseInGeneralMenu("Traffic Control", "Stop");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "Traffic Control | Traffic has been ~r~stopped~s~."));
        Assert.Equal(Color.Orange, TrafficBlip().Color);
        Assert.True(GameLoop.RunUntil(() => car.IsPositionFrozen, 400));
        Assert.Equal(0f, car.Speed);
        // Once traffic control is running, the same menu item turns into "Clear Traffic Control",
        // with the selection left on it.
        Assert.Equal("Clear Traffic Control", GeneralMenu.Menu.MenuItems[GeneralMenu.Menu.CurrentSelection].Text);
        PluginFixture.CloseMenus();
        // Traffic control stays running until it is cleared. Without this, the next start is
        // refused as "already running".
        TrafficControlAPI.Clear(false);
        Delete(car);
    }

    // K2: Traffic Control = Slow Down: yellow blip, "slowed" notification, cars keep driving at the slow speed.
    [Fact]
    public void TrafficControlSlowSlowsCars()
    {
        Player.Position = new Vector3(7000f, 100f, 0f);
        Vehicle car = DrivenCar(new Vector3(7020f, 100f, 0f), 15f);
        int mark = PluginFixture.Mark;
        ChooseInGeneralMenu("Traffic Control", "Slow Down");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "Traffic has been ~y~slowed~s~."));
        Assert.Equal(Color.Yellow, TrafficBlip().Color);
        // This gives the car time to settle at the slow speed before it is compared.
        GameLoop.RunFor(3000);
        // The last argument is the number of decimal places the two floats must agree to.
        Assert.Equal(PRSettingsHolder.ISettings.TrafficControlSlowSpeed, car.Speed, 2);
        Assert.False(car.IsPositionFrozen);
        PluginFixture.CloseMenus();
        TrafficControlAPI.Clear(false);
        Delete(car);
    }

    // K3: the same item, now "Clear Traffic Control", ends it: "cleared" notification, blip gone, held cars released.
    [Fact]
    public void TrafficControlClearReleasesCars()
    {
        Player.Position = new Vector3(7000f, 200f, 0f);
        Vehicle car = DrivenCar(new Vector3(7020f, 200f, 0f), 15f);
        ChooseInGeneralMenu("Traffic Control", "Stop");
        Assert.True(GameLoop.RunUntil(() => car.IsPositionFrozen, 400));
        int mark = PluginFixture.Mark;
        // The menu is still open on the item, which now reads "Clear Traffic Control", so Return
        // clears.
        PluginFixture.Press(Keys.Return);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "Traffic has been ~g~cleared~s~."));
        Assert.False(TrafficControlAPI.IsActive());
        Assert.False(TrafficBlip().Exists());
        Assert.False(car.IsPositionFrozen);
        Assert.Equal("Traffic Control", GeneralMenu.Menu.MenuItems[GeneralMenu.Menu.CurrentSelection].Text);
        PluginFixture.CloseMenus();
        Delete(car);
    }

    // K1-K3 rules: police cars are left alone, empty cars in the radius are held; the API refuses a second start and a
    // clear with nothing running; walking out of the radius clears it by itself.
    [Fact]
    public void TrafficControlRules()
    {
        Player.Position = new Vector3(7000f, 400f, 0f);
        // The police car stands inside the radius with a cop at the wheel and must not be held.
        // The parked car has nobody in it.
        Vehicle police = DrivenCar(new Vector3(7015f, 400f, 0f), 0f, "police");
        var parked = new Vehicle("asea", new Vector3(6985f, 400f, 0f), 0f);
        int mark = PluginFixture.Mark;
        // A clear with nothing running is refused with a message; no state is needed for this.
        TrafficControlAPI.Clear(false);
        Assert.Contains("Cannot clear traffic control when no traffic control is running.", PluginFixture.PrintedSince(mark));

        TrafficControlAPI.Stop(false);
        // Stop has already started traffic control, so this Slow is refused and the blip stays
        // orange.
        TrafficControlAPI.Slow(false);
        Assert.Contains("Cannot slow traffic when traffic control is already running.", PluginFixture.PrintedSince(mark));
        Assert.True(GameLoop.RunUntil(() => parked.IsPositionFrozen, 400));
        Assert.Equal(Color.Orange, TrafficBlip().Color);
        Assert.False(police.IsPositionFrozen);

        mark = PluginFixture.Mark;
        // 70 m from where traffic control was started is expected to be out of its radius, which
        // clears it without a menu or API call.
        Player.Position = new Vector3(7000f, 470f, 0f);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "Traffic has been ~g~cleared~s~."));
        Assert.False(TrafficControlAPI.IsActive());
        Assert.False(parked.IsPositionFrozen);
        Delete(police, parked);
    }

    // L3: aiming at a ped and pressing T starts an LSPDFR pursuit on it, with randomised pursuit attributes.
    [Fact]
    public void AimAndPressStartsPursuit()
    {
        Player.Position = new Vector3(7000f, 600f, 0f);
        // The suspect is 15 m ahead and, at heading 180, faces the player.
        var suspect = new Ped("a_m_y_business_01", new Vector3(7000f, 615f, 0f), 180f);
        AimAndPressT(suspect);
        LHandle pursuit = Functions.GetActivePursuit();
        Assert.NotNull(pursuit);
        Assert.Contains(suspect, Functions.GetPursuitPeds(pursuit));
        // This is the randomised range. A ped excluded from custom attributes keeps 45, which lies
        // outside it.
        Assert.InRange(Functions.GetPedPursuitAttributes(suspect).MaxDrivingSpeed, 27f, 44.5f);
        EndPursuit(suspect);
    }

    // L3 rules: aiming at a pulled-over car ends the pull-over and adds its occupants to the running pursuit but never a
    // cop; an arrested ped is refused; a ped excluded through the API keeps its own pursuit attributes.
    [Fact]
    public void QuickPursuitRules()
    {
        Player.Position = new Vector3(7000f, 700f, 0f);
        var arrested = new Ped("a_m_y_business_01", new Vector3(7000f, 715f, 0f), 180f);
        // This ped is arrested, so the T press must start no pursuit at all.
        PedAPI.SetPedAsArrested(arrested, false);
        AimAndPressT(arrested);
        Assert.Null(Functions.GetActivePursuit());

        var first = new Ped("a_m_y_business_01", new Vector3(7010f, 715f, 0f), 180f);
        PedAPI.SetIsPedExcludedFromCustomPursuitAttributes(first, true);
        AimAndPressT(first);
        // 45 is just above the randomised maximum of 44.5, so it shows the attributes were left
        // untouched.
        Assert.Equal(45f, Functions.GetPedPursuitAttributes(first).MaxDrivingSpeed);

        Vehicle car = DrivenCar(new Vector3(7000f, 730f, 0f), 0f);
        var cop = new Ped("s_m_y_cop_01", car.Position, 0f);
        cop.WarpIntoVehicle(car, 0);
        // The pull-over must be running before the car is aimed at; the aim then has to end it.
        Assert.NotNull(Functions.StandInStartPullover(car));
        AimAndPressT(car);
        Assert.Null(Functions.GetCurrentPullover());
        Ped[] suspects = Functions.GetPursuitPeds(Functions.GetActivePursuit());
        Assert.Contains(first, suspects);
        Assert.Contains(car.Driver, suspects);
        Assert.DoesNotContain(cop, suspects);
        // The arrested ped and the car are passed in too, so Delete clears the car's occupants
        // along with everything else.
        EndPursuit(first, car.Driver, cop, arrested, car);
    }

    // L4: in an LSPDFR pursuit, touching the suspect's rear quarter at speed pushes the suspect car sideways.
    [Fact]
    public void ImprovedPitPushesSuspectCar()
    {
        (Vehicle mine, Vehicle theirs) = StartPitChase(30f, 800f);
        // Both cars drive north (heading 0), so any positive X velocity of the suspect car is a
        // push to the east. In Rage, speeds are in m/s: 45 mph ≈ 20.1 m/s, so 30 is above the
        // threshold and 15 is below it.
        Assert.True(GameLoop.RunUntil(() => theirs.Velocity.X > 0.3f, 60));
        EndPursuit(theirs.Driver, theirs, mine);
    }

    // L4 rule: below 45 mph the touch gives no push.
    [Fact]
    public void ImprovedPitNeedsSpeed()
    {
        (Vehicle mine, Vehicle theirs) = StartPitChase(15f, 900f);
        // At 15 m/s (≈ 33.6 mph) no push may come, so X must stay exactly 0.
        GameLoop.RunFrames(60);
        Assert.Equal(0f, theirs.Velocity.X);
        EndPursuit(theirs.Driver, theirs, mine);
    }

    // M1: every 20-45 s a free ped 30-130 m away becomes drunk: a BAC and a drunk walk.
    [Fact]
    public void AmbientDrunkPed()
    {
        Player.Position = new Vector3(7000f, 1000f, 0f);
        var ped = new Ped("a_m_y_business_01", new Vector3(7050f, 1000f, 0f), 0f);
        int high = PRSettingsHolder.ISettings.AmbientMaxHighPeds;
        // With no high peds allowed, the only fit ped can only be made drunk. The setting is put
        // back right after the wait.
        PRSettingsHolder.ISettings.AmbientMaxHighPeds = 0;
        Assert.True(SkipUntil(() => PedAPI.IsPedDrunk(ped)));
        PRSettingsHolder.ISettings.AmbientMaxHighPeds = high;
        Assert.True(PedAPI.GetPedBAC(ped) > 0f);
        // The drunk walk is one of the clipsets under this prefix.
        Assert.StartsWith("move_m@drunk@", ped.MovementAnimationSet.Name);
        Delete(ped);
    }

    // M2: the same for high peds: drugs in their system.
    [Fact]
    public void AmbientHighPed()
    {
        Player.Position = new Vector3(7000f, 1100f, 0f);
        var ped = new Ped("a_m_y_business_01", new Vector3(7050f, 1100f, 0f), 0f);
        int drunk = PRSettingsHolder.ISettings.AmbientMaxDrunkPeds;
        PRSettingsHolder.ISettings.AmbientMaxDrunkPeds = 0;
        Assert.True(SkipUntil(() => PedAPI.IsPedHigh(ped)));
        PRSettingsHolder.ISettings.AmbientMaxDrunkPeds = drunk;
        Assert.False(PedAPI.IsPedDrunk(ped));
        Delete(ped);
    }

    // M3: every 20-45 s a free car 35-115 m away gets a window tint drawn from the weighted levels.
    [Fact]
    public void AmbientWindowTint()
    {
        Player.Position = new Vector3(7000f, 1200f, 0f);
        var car = new Vehicle("asea", new Vector3(7060f, 1200f, 0f), 0f);
        // -1 means no tint has been set, so any other value means the controller picked this car.
        Assert.True(SkipUntil(() => car.GetVehicleWindowTint() != -1));
        Assert.Contains((EVehicleTintLevel)car.GetVehicleWindowTint(),
            new[] { EVehicleTintLevel.Limo, EVehicleTintLevel.LightSmoke, EVehicleTintLevel.DarkSmoke, EVehicleTintLevel.PureBlack });
        Delete(car);
    }

    // M1-M3 rules: peds and cars too close, too far, persistent or emergency are never chosen.
    [Fact]
    public void AmbientSkipsUnfitPedsAndCars()
    {
        Player.Position = new Vector3(7000f, 1300f, 0f);
        // Near is 10 m away (under 30), far is 200 m (over 130) and kept is persistent. The police
        // car is an emergency car, and nearCar is 20 m away (under 35 for cars).
        var near = new Ped("a_m_y_business_01", new Vector3(7010f, 1300f, 0f), 0f);
        var far = new Ped("a_m_y_business_01", new Vector3(7200f, 1300f, 0f), 0f);
        var kept = new Ped("a_m_y_business_01", new Vector3(7050f, 1300f, 0f), 0f) { IsPersistent = true };
        var police = new Vehicle("police", new Vector3(7060f, 1300f, 0f), 0f);
        var nearCar = new Vehicle("asea", new Vector3(7020f, 1300f, 0f), 0f);
        var fit = new Ped("a_m_y_business_01", new Vector3(6950f, 1300f, 0f), 0f);
        // Waiting until the one fit ped is chosen proves the controller has run, so the negatives
        // below mean something.
        Assert.True(SkipUntil(() => PedAPI.IsPedDrunk(fit) || PedAPI.IsPedHigh(fit)));
        // A condition that never holds makes each call spend all four skips (4 × 46 s = 184 s),
        // giving the unfit peds and cars more rounds to be wrongly chosen.
        for (int i = 0; i < 2; i++) SkipUntil(() => false);
        Assert.All(new[] { near, far, kept }, p => Assert.False(PedAPI.IsPedDrunk(p) || PedAPI.IsPedHigh(p)));
        Assert.Equal(-1, police.GetVehicleWindowTint());
        Assert.Equal(-1, nearCar.GetVehicleWindowTint());
        Delete(near, far, kept, police, nearCar, fit);
    }

    // M4: walking over a dropped pistol seizes it: notification and a firearm in the player's inventory.
    [Fact]
    public void PickedUpWeaponIsSeized()
    {
        Player.Position = new Vector3(7000f, 1400f, 0f);
        // The pistol lies 1 m north of the player, close enough for the walk-over pickup.
        Rage.Object pistol = World.StandInDropWeapon("WEAPON_PISTOL", new Vector3(7000f, 1401f, 0f));
        int count = PlayerInventory.FirearmItems.Count;
        int mark = PluginFixture.Mark;
        Assert.True(PluginFixture.RunUntilPrinted(mark, "~y~WEAPON PISTOL~s~ has been picked up, secured, and is ready to be tested."));
        Assert.Equal(count + 1, PlayerInventory.FirearmItems.Count);
        Assert.Equal(Game.GetHashKey("WEAPON_PISTOL"), PlayerInventory.FirearmItems.Last().WeaponModelHash);
        // The dropped weapon object is removed a frame or two after the pickup.
        GameLoop.RunFrames(2);
        Assert.False(pistol.Exists());
    }

    // M4 rule: a melee weapon is seized as a weapon, not as a firearm to test.
    [Fact]
    public void PickedUpKnifeIsSeizedAsWeapon()
    {
        Player.Position = new Vector3(7100f, 1400f, 0f);
        World.StandInDropWeapon("WEAPON_KNIFE", new Vector3(7100f, 1401f, 0f));
        int firearms = PlayerInventory.FirearmItems.Count;
        int mark = PluginFixture.Mark;
        Assert.True(PluginFixture.RunUntilPrinted(mark, "~y~WEAPON KNIFE~s~ has been picked up and secured."));
        Assert.Equal(Game.GetHashKey("WEAPON_KNIFE"), PlayerInventory.WeaponItems.Last().WeaponModelHash);
        Assert.Equal(firearms, PlayerInventory.FirearmItems.Count);
    }

    // M5: spraying the fire extinguisher at a burning car puts it out; any other weapon does not.
    [Fact]
    public void FireExtinguisherPutsOutFire()
    {
        Player.Position = new Vector3(7000f, 1500f, 0f);
        // The player faces north, toward the burning car 4 m ahead, so the spray hits it.
        Player.Heading = 0f;
        var car = new Vehicle("asea", new Vector3(7000f, 1504f, 0f), 0f) { IsOnFire = true };
        Player.Inventory.GiveNewWeapon("WEAPON_PISTOL", 50, true);
        Player.IsShooting = true;
        // The pistol must not put the fire out. A timeout here is the expected result.
        Assert.False(GameLoop.RunUntil(() => !car.IsOnFire, 200));
        Player.Inventory.GiveNewWeapon("WEAPON_FIREEXTINGUISHER", 1000, true);
        Assert.True(GameLoop.RunUntil(() => !car.IsOnFire, 600));
        Player.IsShooting = false;
        // The extinguisher is removed so later tests don't spray with IsShooting left from here.
        Player.Inventory.Weapons.Remove("WEAPON_FIREEXTINGUISHER");
        Delete(car);
    }

    // M6: nearby dead peds and empty cars are made persistent, and given back when the player is far away.
    [Fact]
    public void DeadPedsAndEmptyCarsPersist()
    {
        Player.Position = new Vector3(7000f, 1600f, 0f);
        var dead = new Ped("a_m_y_business_01", new Vector3(7010f, 1600f, 0f), 0f);
        dead.Kill();
        var empty = new Vehicle("asea", new Vector3(7000f, 1620f, 0f), 0f);
        Vehicle driven = DrivenCar(new Vector3(7000f, 1640f, 0f), 0f);
        Scan();
        Assert.True(dead.IsPersistent && empty.IsPersistent);
        Assert.False(driven.IsPersistent);
        // 300 m away counts as far, so the persistence is given back.
        Player.Position = new Vector3(7000f, 1900f, 0f);
        Scan();
        Assert.False(dead.IsPersistent || empty.IsPersistent);
        Delete(dead, empty, driven);
    }

    // M6 rule: with KeepCalm on, live peds within the radius ignore shocking events until it is turned off again.
    [Fact]
    public void KeepCalmCalmsNearbyPeds()
    {
        Player.Position = new Vector3(7000f, 2000f, 0f);
        var ped = new Ped("a_m_y_business_01", new Vector3(7020f, 2000f, 0f), 0f);
        PRSettingsHolder.ISettings.KeepCalmEnabled = true;
        Scan();
        Assert.True(ped.BlockPermanentEvents);
        PRSettingsHolder.ISettings.KeepCalmEnabled = false;
        Scan();
        Assert.False(ped.BlockPermanentEvents);
        Delete(ped);
    }

    private static void ChooseInGeneralMenu(string item, string option)
    {
        PluginFixture.Press(Keys.T, Keys.LControlKey);
        UIMenu menu = GeneralMenu.Menu;
        // The loop is capped at 20 presses so a missing item cannot loop forever; the cast below
        // then fails on the wrong item instead.
        for (int i = 0; i < 20 && menu.MenuItems[menu.CurrentSelection].Text != item; i++) PluginFixture.Press(Keys.Down);
        var scroller = (UIMenuScrollerItem)menu.MenuItems[menu.CurrentSelection];
        // Right steps through the scroller's options, up to 5 presses.
        for (int i = 0; i < 5 && scroller.OptionText != option; i++) PluginFixture.Press(Keys.Right);
        PluginFixture.Press(Keys.Return);
    }

    /// <summary>
    /// This reads a private static field by name, so renaming _blip breaks it. If the field is
    /// missing, GetField gives null and the call throws NullReferenceException.
    /// </summary>
    private static Blip TrafficBlip() =>
        (Blip)typeof(TrafficHandler).GetField("_blip", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null);

    private static Vehicle DrivenCar(Vector3 position, float speed, string model = "asea")
    {
        var car = new Vehicle(model, position, 0f);
        // Seat -1 is the driver's seat. A police car gets a cop driver so that it counts as a
        // police unit.
        new Ped(model == "police" ? "s_m_y_cop_01" : "a_m_y_business_01", position, 0f).WarpIntoVehicle(car, -1);
        car.Speed = speed;
        return car;
    }

    private static void AimAndPressT(Entity target)
    {
        Game.LocalPlayer.IsFreeAiming = true;
        Game.LocalPlayer.FreeAimingTarget = target;
        PluginFixture.Press(Keys.T);
        // Aiming is reset so that later T presses don't act on this target.
        Game.LocalPlayer.IsFreeAiming = false;
        Game.LocalPlayer.FreeAimingTarget = null;
    }

    // The player's car drives north at the speed with its front against the suspect car's rear quarter.
    private static (Vehicle, Vehicle) StartPitChase(float speed, float y)
    {
        var mine = new Vehicle("police", new Vector3(7000f, y, 0f), 0f);
        Player.WarpIntoVehicle(mine, -1);
        Player.Heading = 0f;
        Vehicle theirs = DrivenCar(new Vector3(7001.5f, y + 4.5f, 0f), 0f);
        LHandle pursuit = Functions.CreatePursuit();
        Functions.SetPursuitIsActiveForPlayer(pursuit, true);
        Functions.AddPedToPursuit(pursuit, theirs.Driver);
        GameLoop.RunFor(2500);
        mine.Speed = speed;
        theirs.Speed = speed;
        return (mine, theirs);
    }

    private static void EndPursuit(params Entity[] entities)
    {
        Delete(entities);
        // The pursuit is expected to end once its suspects are gone. If the deleted entities leave
        // it running, this fails.
        Assert.True(GameLoop.RunUntil(() => Functions.GetActivePursuit() == null, 60));
    }

    // Moves the game clock on past the ambient controllers' longest wait (45 s), up to four times, until the condition holds.
    private static bool SkipUntil(Func<bool> condition)
    {
        // Each skip of 46 s passes the 45 s longest wait. With at most four tries the total is 184
        // s of game time.
        for (int i = 0; i < 4 && !condition(); i++)
        {
            GameLoop.Skip(46000);
            GameLoop.RunFrames(5);
        }

        return condition();
    }

    // EntityPersistenceOrCalmPeds scans once a second of real time.
    private static void Scan()
    {
        // The scan is timed in real time, so the game clock cannot be skipped here. 1100 ms is
        // just over one period.
        Thread.Sleep(1100);
        GameLoop.RunFrames(3);
    }

    private static void Delete(params Entity[] entities)
    {
        // Occupants are deleted before their car, except the player, who may sit in it.
        foreach (Entity entity in entities.Where(e => e.Exists()))
        {
            if (entity is Vehicle vehicle)
                foreach (Ped occupant in vehicle.Occupants.Where(o => !o.IsPlayer)) occupant.Delete();
            entity.Delete();
        }
    }
}
