using System;
using System.Linq;
using System.Windows.Forms;
using PolicingRedefined.API;
using PolicingRedefined.Backup;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using Rage;
using Rage.StandIn;
using RAGENativeUI;
using RAGENativeUI.Elements;
using Xunit;

namespace PolicingRedefined.Tests;

[Collection("Plugin")]
public sealed class ManagerTests
{
    /// <summary>
    /// Each test uses its own k, so starting spots lie 1000 apart along Y. For example, At(3) is
    /// (6000, 3000, 0).
    /// </summary>
    private static Vector3 At(int k) => new(6000f, 1000f * k, 0f);

    // I1: LCtrl+B tapped with no backup ped faced opens the manager: Partners and one item per active unit with its task.
    [Fact]
    public void TapOpensManagerWithUnits()
    {
        Place(At(0));
        PluginFixture.Press(Keys.B, Keys.LControlKey);
        Assert.Equal(new[] { "Partners", "No Active Units" }, Menu.MenuItems.Select(i => i.Text));
        PluginFixture.CloseMenus();

        BasePatrolUnit unit = DispatchPatrol();
        PluginFixture.Press(Keys.B, Keys.LControlKey);
        Assert.Contains(Menu.MenuItems, i => i.Text == unit.Name);
        // Moving the cursor onto the unit highlights its blip, and going back restores its colour.
        PluginFixture.Press(Keys.Down);
        Assert.Equal(System.Drawing.Color.Yellow, unit.Blip.Color);
        PluginFixture.Press(Keys.Back);
        Assert.NotEqual(System.Drawing.Color.Yellow, unit.Blip.Color);
        unit.Dismiss(true);
    }

    // I2: Manager > unit > Dismiss (Force) sends the unit away, removes it and reopens the manager without it.
    [Fact]
    public void DismissUnitFromItsSubmenu()
    {
        Place(At(1));
        BasePatrolUnit unit = DispatchPatrol();
        OpenUnit(unit);
        Choose("Dismiss", 1);
        // One step right picks the Force option of Dismiss. The unit leaves ActiveUnits only after
        // it has driven off.
        Assert.True(GameLoop.RunUntil(() => !BackupController.ActiveUnits.Contains(unit), 600));
        Assert.Equal("Backup Manager Menu", Menu.SubtitleText);
        Assert.DoesNotContain(Menu.MenuItems, i => i.Text == unit.Name);
        PluginFixture.CloseMenus();
    }

    // I7 + I18: unit submenu > Manage Officer opens the officer's submenu; Status resets him to idle.
    [Fact]
    public void ManageOfficerAndResetStatus()
    {
        Place(At(2));
        BasePatrolUnit unit = DispatchPatrol();
        OpenUnit(unit);
        Choose("Manage Officer");
        Assert.StartsWith("Officer ", Menu.SubtitleText);
        Choose("Stay In Place");
        // The one officer whose task stays active is the stayer picked below.
        Assert.True(GameLoop.RunUntil(() => unit.Peds.Any(p => p.TaskManager.LastTask == EBackupTask.StayInPlace && p.TaskManager.IsLastTaskActive), 120));
        BackupPed stayer = unit.Peds.Single(p => p.TaskManager.IsLastTaskActive);
        // The stayer's task stays active, so the idle wait would never end.
        OpenUnit(unit, false);
        var officers = (RAGENativeUI.Elements.UIMenuListScrollerItem<BackupPed>)Menu.MenuItems.Single(i => i.Text == "Manage Officer");
        // The list is stepped right from its current entry to the officer who is staying, wrapping
        // past the end. For example, with 2 officers, the stayer at 0 and the list on 1, this
        // gives (0 - 1 + 2) % 2 = 1 press.
        Choose("Manage Officer", (unit.Peds.IndexOf(stayer) - officers.Index + unit.Peds.Count) % unit.Peds.Count);
        Assert.Equal("Stay In Place", Menu.MenuItems[0].RightLabel);
        Choose("Status");
        // Status makes every officer idle and closes all menus, so Menu ends up null.
        Assert.True(GameLoop.RunUntil(() => unit.Peds.All(p => !p.TaskManager.IsLastTaskActive), 120));
        Assert.Null(Menu);
    }

    // I11 + I17: holding LCtrl+B facing an officer fills the "Ped Submenu" bar and opens his submenu; Stay In Place keeps him there.
    [Fact]
    public void HoldFacingOfficerOpensHisSubmenu()
    {
        Place(At(3));
        BasePatrolUnit unit = DispatchPatrol();
        // A fresh unit's officers can take long to settle, and facing one only works once they
        // stand still.
        Assert.True(GameLoop.RunUntil(() => unit.Peds.All(p => !p.TaskManager.IsLastTaskActive), 1500));
        PolicePed officer = (PolicePed)unit.Peds[0];
        Face(officer.Entity);
        int mark = PluginFixture.Mark;
        HoldManagerKey();
        Assert.Contains("[timerbar] Ped Submenu", PluginFixture.PrintedSince(mark));
        Assert.StartsWith("Officer ", Menu.SubtitleText);

        Choose("Stay In Place");
        Assert.True(GameLoop.RunUntil(() => unit.Peds.Any(p => p.TaskManager.LastTask == EBackupTask.StayInPlace && p.TaskManager.IsLastTaskActive), 120));
        PluginFixture.CloseMenus();
        unit.Dismiss(true);
    }

    // Rule: holding LCtrl+B facing no backup ped opens the K9 partner's submenu when there is one; the dog enters only a patrol car
    // the player faces, and must leave it to inspect.
    [Fact]
    public void HoldWithoutFacedPedOpensK9AndInspectNeedsDogOutside()
    {
        Place(At(17));
        var dog = SpawnK9();
        // Heading 180 turns the player away from the dog, so no backup ped is faced.
        Game.LocalPlayer.Character.Heading = 180f;
        HoldManagerKey();
        Assert.Equal("K9", Menu?.SubtitleText);
        PluginFixture.CloseMenus();

        // Heading 0 faces +Y, where the car is spawned 4 units ahead further down. The first Enter
        // Vehicle runs before that car exists.
        Game.LocalPlayer.Character.Heading = 0f;
        OpenK9();
        int mark = PluginFixture.Mark;
        Choose("Enter Vehicle");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "Please step ~y~closer~s~ to a patrol vehicle."));
        PluginFixture.CloseMenus();
        Vehicle car = new("police", Game.LocalPlayer.Character.Position + new Vector3(0f, 4f, 0f), 90f);
        Ped suspect = PluginFixture.SpawnPedInFront(distance: 8f);
        PedAPI.SetPedAsStopped(suspect);
        OpenK9();
        Choose("Enter Vehicle");
        // The task flag must clear too, so the entry has finished and not just started.
        Assert.True(GameLoop.RunUntil(() => dog.Entity.CurrentVehicle == car && !dog.IsK9TaskActive, 1500));
        OpenK9();
        mark = PluginFixture.Mark;
        Choose("K9 Inspect Ped");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "The K9 is currently in a vehicle and needs to ~y~leave it~s~ first."));
        suspect.Delete();
        car.Delete();
    }

    // Rule of I7: an officer who dies while his submenu is open closes it, with a notification.
    [Fact]
    public void DeadOfficerClosesHisSubmenu()
    {
        Place(At(21));
        BasePatrolUnit unit = DispatchPatrol();
        PolicePed officer = OpenOfficer(unit);
        int mark = PluginFixture.Mark;
        officer.Entity.Kill();
        Assert.True(PluginFixture.RunUntilPrinted(mark, "The selected backup ped is no longer available."));
        Assert.DoesNotContain(officer, unit.Peds);
        // A unit of one officer (half of them have a passenger) is gone with him, and the manager comes back instead.
        Assert.Equal(unit.Peds.Count > 0 ? unit.Name : "Backup Manager Menu", Menu?.SubtitleText);
        PluginFixture.CloseMenus();
        unit.Dismiss(true);
    }

    // I12: officer submenu > Recruit As Partner moves him into the partner unit.
    [Fact]
    public void RecruitOfficerAsPartner()
    {
        Place(At(4));
        BasePatrolUnit unit = DispatchPatrol();
        OpenOfficer(unit);
        int mark = PluginFixture.Mark;
        Choose("Recruit As Partner");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "has been recruited."));
        Assert.True(PartnerUnit.Instance.Peds.Single() is PolicePed { IsPartner: true } partner && !unit.Peds.Contains(partner));
        DismissPartners();
        unit.Dismiss(true);
    }

    // I13: officer submenu > Arrest Ped cuffs the stopped ped.
    [Fact]
    public void OfficerArrestsStoppedPed()
    {
        Place(At(5));
        BasePatrolUnit unit = DispatchPatrol();
        Ped suspect = PluginFixture.SpawnPedInFront();
        PedAPI.SetPedAsStopped(suspect);
        PolicePed officer = OpenOfficer(unit);
        Choose("Arrest Ped");
        Assert.True(GameLoop.RunUntil(() => PedAPI.IsPedArrested(suspect), 1500));
        suspect.Delete();
        unit.Dismiss(true);
    }

    // I14: officer submenu > Search Ped pats down a stopped ped.
    [Fact]
    public void OfficerSearchesPed()
    {
        Place(At(6));
        BasePatrolUnit unit = DispatchPatrol();
        Ped suspect = PluginFixture.SpawnPedInFront();
        PedAPI.SetPedAsStopped(suspect);
        PolicePed officer = OpenOfficer(unit);
        Choose("Search Ped");
        Assert.True(GameLoop.RunUntil(() => PedAPI.GetPedHasBeenPatDown(suspect), 4000), "pat down " + officer.TaskManager.LastTask + " " + officer.TaskManager.LastTaskStatus);
        suspect.Delete();
        unit.Dismiss(true);
    }

    // I16: officer submenu > Perform CPR on the dead ped chosen in its list.
    [Fact]
    public void OfficerPerformsCpr()
    {
        Place(At(20));
        BasePatrolUnit unit = DispatchPatrol();
        Ped victim = PluginFixture.SpawnPedInFront(distance: 3f);
        victim.Kill();
        // Idle officers walk over to guard the body first; their walk disables the submenu's items.
        Assert.True(GameLoop.RunUntil(() => unit.Peds.Any(p => ((PolicePed)p).Status == EPolicePedStatus.GuardingDead), 600));
        PolicePed officer = OpenOfficer(unit);
        var item = (UIMenuListScrollerItem<Ped>)Menu.MenuItems.First(i => i.Text.Contains("Perform CPR"));
        Assert.True(GameLoop.RunUntil(() => item.Items.Contains(victim), 600));
        // This counts right presses from the current entry to the victim, and a negative index
        // counts as the first entry. For example, the victim at 2 and the list at 0 gives 2
        // presses.
        Choose("Perform CPR", item.Items.IndexOf(victim) - System.Math.Max(0, item.Index));
        Assert.True(GameLoop.RunUntil(() => officer.TaskManager.LastTask == EBackupTask.PerformCPR && officer.TaskManager.LastTaskStatus == EBackupTaskStatus.Success, 6000));
        victim.Delete();
        unit.Dismiss(true);
    }

    // I15: officer submenu > Search Vehicle searches an empty vehicle nearby.
    [Fact]
    public void OfficerSearchesVehicle()
    {
        Place(At(7));
        BasePatrolUnit unit = DispatchPatrol();
        Vehicle car = new("blista", Game.LocalPlayer.Character.Position + new Vector3(5f, 0f, 0f), 0f);
        PolicePed officer = OpenOfficer(unit);
        int mark = PluginFixture.Mark;
        Choose("Search Vehicle");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[notification] Search Results | ~o~blista~s~ - ~b~Trunk~s~", 3000));
        car.Delete();
        unit.Dismiss(true);
    }

    // I8 + I19 + I20: Partners > Spawn Partner seats him in the player's car; his submenu lets him exit it, then follows the player
    // out of the car (no vehicle item) and back in (Enter Vehicle); LCtrl+B still opens the manager; C calls him back in;
    // Dismiss sends him away.
    [Fact]
    public void SpawnPartnerExitVehicleAndDismiss()
    {
        Place(At(8));
        Vehicle car = new("police", Game.LocalPlayer.Character.Position, 0f);
        // Seat -1 is the driver's seat.
        Game.LocalPlayer.Character.WarpIntoVehicle(car, -1);
        int mark = PluginFixture.Mark;
        OpenPartners();
        Choose("Spawn Partner");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "has been recruited."));
        PolicePed partner = (PolicePed)PartnerUnit.Instance.Peds.Single();
        Assert.Same(car, partner.Entity.CurrentVehicle);

        OpenPartners();
        Choose("Manage Partner");
        string officer = Menu.SubtitleText;
        // This is true only while the officer's own submenu is still the visible one and lists the
        // item. Items are rebuilt as the player moves in and out of the car.
        bool Shows(string item) => Menu?.SubtitleText == officer && Menu.MenuItems.Any(i => i.Text == item);
        Choose("Exit Vehicle");
        Assert.True(GameLoop.RunUntil(() => !partner.Entity.IsInAnyVehicle(false) && Shows("Enter Vehicle"), 600));
        // Three units beside the car puts the player on foot, so the submenu drops Enter Vehicle.
        Game.LocalPlayer.Character.Position = car.Position + new Vector3(-3f, 0f, 0f);
        Assert.True(GameLoop.RunUntil(() => Shows("Stay In Place") && !Shows("Enter Vehicle"), 60), "on foot");
        Game.LocalPlayer.Character.WarpIntoVehicle(car, -1);
        Assert.True(GameLoop.RunUntil(() => Shows("Enter Vehicle"), 60), "back in");
        PluginFixture.CloseMenus();
        OpenManager();
        Assert.Equal("Backup Manager Menu", Menu?.SubtitleText);
        PluginFixture.CloseMenus();
        mark = PluginFixture.Mark;
        PluginFixture.Press(Keys.C);
        Assert.Contains("~b~Partner~s~ is entering your vehicle.", PluginFixture.PrintedSince(mark));
        Assert.True(GameLoop.RunUntil(() => partner.Entity.CurrentVehicle == car, 1500));

        OpenPartners();
        Choose("Manage Partner");
        mark = PluginFixture.Mark;
        Choose("Dismiss");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "was dismissed."));
        Assert.True(GameLoop.RunUntil(() => !PartnerUnit.IsActive, 600));
        Game.LocalPlayer.Character.Position = At(8);
        car.Delete();
    }

    // Rule of I8/I12: Spawn Partner stops at the 25th partner.
    [Fact]
    public void PartnerCountIsLimited()
    {
        Place(At(19));
        // 25 partners are spawned one by one, each counted before the next, so the 26th request
        // below meets the limit.
        for (int n = 0; n < 25; n++)
        {
            OpenPartners();
            Choose("Spawn Partner");
            // Instance is null until the first partner exists.
            Assert.True(GameLoop.RunUntil(() => PartnerUnit.Instance?.Peds.Count == n + 1, 60));
        }

        int mark = PluginFixture.Mark;
        OpenPartners();
        Choose("Spawn Partner");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "You have reached the ~y~maximum~s~ amount of partners."));
        Assert.Equal(25, PartnerUnit.Instance.Peds.Count);
        DismissPartners();
    }

    // I10 + I21 + I23 + I25 + I24: Spawn K9 Partner; the K9 submenu inspects a stopped ped, is petted, changes its face texture and is dismissed.
    [Fact]
    public void K9PartnerInspectsPetsChangesLookAndIsDismissed()
    {
        Place(At(9));
        var dog = SpawnK9();

        Ped suspect = PluginFixture.SpawnPedInFront(distance: 4f);
        PedAPI.SetPedAsStopped(suspect);
        OpenK9();
        int mark = PluginFixture.Mark;
        Choose("K9 Inspect Ped");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[notification] Policing Redefined | ~y~K9 Inspection | The K9 has ", 3000));
        // Opening the manager waits until no task blocks the menus, which makes it a wait for the
        // inspection to end. The menu is closed right after.
        OpenManager();
        PluginFixture.CloseMenus();
        suspect.Delete();

        OpenK9();
        Choose("Pet");
        Assert.True(GameLoop.RunUntil(() => dog.TaskManager.LastTask == EBackupTask.PetK9 && !dog.TaskManager.IsLastTaskActive, 1500));

        OpenK9();
        Choose("Page", 1);
        int face = Menu.MenuItems.FindIndex(i => i.Text == "Face Texture");
        while (Menu.CurrentSelection != face) PluginFixture.Press(Keys.Down);
        dog.Entity.GetVariation((int)PedClothingComp.Head, out _, out int before);
        PluginFixture.Press(Keys.Right);
        dog.Entity.GetVariation((int)PedClothingComp.Head, out _, out int after);
        Assert.NotEqual(before, after);
        // Left sets the texture back before dismissing.
        PluginFixture.Press(Keys.Left);
        // One more page step brings back the page that holds Dismiss.
        Choose("Page", 1);
        mark = PluginFixture.Mark;
        Choose("Dismiss");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "K9~s~ was dismissed."));
        // Either condition shows the dog is gone.
        Assert.True(GameLoop.RunUntil(() => !dog.Entity.Exists() || PartnerUnit.K9Partner == null, 600));
    }

    // I3: patrol unit submenu > Transport Ped (offered for an arrested ped) sends the nearest officer to put him into the unit's car.
    [Fact]
    public void PatrolUnitTransportsArrestedPed()
    {
        Place(At(10));
        BasePatrolUnit unit = DispatchPatrol();
        Ped suspect = PluginFixture.SpawnPedInFront(distance: 3f);
        PedAPI.SetPedAsArrested(suspect);
        OpenUnit(unit);
        Choose("Transport Ped");
        Assert.True(GameLoop.RunUntil(() => unit.Peds.Any(p => p.TaskManager.LastTask == EBackupTask.PutSuspectIntoVehicle), 300));
        Assert.True(GameLoop.RunUntil(() => suspect.CurrentVehicle == unit.Vehicle.Entity, 3000));
        OpenManager();
        PluginFixture.CloseMenus();
        suspect.Delete();
    }

    // I4: K9 patrol unit submenu > K9 Inspect Ped: the dog leaves the car, sniffs the stopped ped and the result is notified.
    [Fact]
    public void K9PatrolUnitInspectsStoppedPed()
    {
        Place(At(11));
        K9PatrolUnit unit = Dispatch<K9PatrolUnit>(EBackupUnit.LocalK9Patrol);
        Ped suspect = PluginFixture.SpawnPedInFront(distance: 3f);
        PedAPI.SetPedAsStopped(suspect);
        int mark = PluginFixture.Mark;
        OpenUnit(unit);
        Choose("K9 Inspect Ped");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "~y~K9 Inspection | The K9 has", 3000));
        OpenManager();
        PluginFixture.CloseMenus();
        suspect.Delete();
        unit.Dismiss(true);
    }

    // I5 + I27: EMS submenu > Manage Medic > Evaluate Ped judges a stopped ped; Transport Ped carries him into the ambulance, which leaves.
    [Fact]
    public void EmsEvaluatesAndTransportsStoppedPed()
    {
        Place(At(12));
        EMSUnit unit = Dispatch<EMSUnit>(EBackupUnit.Ambulance);
        Ped suspect = PluginFixture.SpawnPedInFront(distance: 3f);
        PedAPI.SetPedAsStopped(suspect);
        int mark = PluginFixture.Mark;
        OpenUnit(unit);
        Choose("Manage Medic");
        Choose("Evaluate Ped");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "they are medically ~g~cleared~s~ to be transported to jail.", 3000));

        OpenUnit(unit);
        Choose("Transport Ped");
        Assert.True(GameLoop.RunUntil(() => unit.TaskManager.LastTask == EBackupTask.PutPatientIntoAmbulance, 3000));
        unit.Dismiss(true);
    }

    // I27: fire unit submenu > Manage Fire Fighter > Evaluate Ped judges a stopped ped.
    [Fact]
    public void FirefighterEvaluatesStoppedPed()
    {
        Place(At(18));
        FireUnit unit = Dispatch<FireUnit>(EBackupUnit.FireDepartment, EBackupTask.RespondToPosition);
        Ped suspect = PluginFixture.SpawnPedInFront(distance: 3f);
        PedAPI.SetPedAsStopped(suspect);
        int mark = PluginFixture.Mark;
        OpenUnit(unit);
        Choose("Manage Fire Fighter");
        Choose("Evaluate Ped");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "they are medically ~g~cleared~s~ to be transported to jail.", 3000));
        OpenManager();
        PluginFixture.CloseMenus();
        suspect.Delete();
    }

    // I6: tow unit submenu > Tow Vehicle: with no empty vehicle faced it says so; facing one, the truck takes it and leaves.
    [Fact]
    public void TowUnitTowsNearestVehicle()
    {
        Place(At(13));
        TowUnit unit = Dispatch<TowUnit>(EBackupUnit.FlatbedTowTruck, EBackupTask.RespondToPosition);
        int mark = PluginFixture.Mark;
        OpenUnit(unit);
        Choose("Tow Vehicle");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "Could ~r~not~s~ find any empty vehicle to tow."));
        PluginFixture.CloseMenus();
        Vehicle car = new("blista", Game.LocalPlayer.Character.Position + new Vector3(0f, 5f, 0f), 90f);
        OpenUnit(unit);
        Choose("Tow Vehicle");
        // The mark is not moved, so the earlier refusal also lies in the searched output; only the
        // new text counts.
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[help] ~BLIP_INFO_ICON~  ~o~Vehicle~s~ will be towed."));
        // The tow unit drops out of the active units only after it has taken the car.
        Assert.True(GameLoop.RunUntil(() => unit.AttachedVehicle == car && !BackupController.ActiveUnits.Contains(unit), 3000));
        car.Delete();
    }

    // I22 + I26: the K9 submenu sends the dog into the faced patrol car and X lets it out remotely;
    // aiming at a ped, X marks it, X again orders the attack (the dog runs at the ped), X once more calls the dog off.
    [Fact]
    public void K9PartnerVehicleAndAttackCommands()
    {
        Place(At(14));
        var dog = SpawnK9();
        Vehicle car = new("police", Game.LocalPlayer.Character.Position + new Vector3(0f, 4f, 0f), 90f);
        OpenK9();
        Choose("Enter Vehicle");
        Assert.True(GameLoop.RunUntil(() => dog.Entity.CurrentVehicle == car && !dog.IsK9TaskActive, 1500));
        int mark = PluginFixture.Mark;
        PluginFixture.Press(Keys.X);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "~b~K9~s~ has been let ~g~out~s~ remotely."));
        Assert.True(GameLoop.RunUntil(() => !dog.Entity.IsInAnyVehicle(false) && !dog.IsK9TaskActive, 1500));

        Ped suspect = PluginFixture.SpawnPedInFront(distance: 6f);
        // Free aiming and its target are set directly, so no real aiming input is needed.
        Game.LocalPlayer.IsFreeAiming = true;
        Game.LocalPlayer.FreeAimingTarget = suspect;
        mark = PluginFixture.Mark;
        // The first X marks the aimed ped, the second orders the attack, and the third calls it
        // off, each printing its own hint.
        PluginFixture.Press(Keys.X);
        Assert.Contains("while aiming at this ped to ~r~attack~s~ it.", PluginFixture.PrintedSince(mark));
        PluginFixture.Press(Keys.X);
        Assert.Contains("while aiming at this ped to ~g~stop~s~ attacking it.", PluginFixture.PrintedSince(mark));
        // Status and target are checked before the dog reaches the ped, whose contact is checked
        // next.
        Assert.True(GameLoop.RunUntil(() => dog.Status == EK9Status.Combat && dog.GetTarget() == suspect, 120));
        Assert.True(GameLoop.RunUntil(() => dog.Entity.CombatTarget == suspect && dog.Entity.DistanceTo(suspect) < 0.5f, 600));
        PluginFixture.Press(Keys.X);
        Assert.Contains("Ordered ~b~K9~s~ to ~g~stop~s~ attacking this ped.", PluginFixture.PrintedSince(mark));
        Assert.NotEqual(EK9Status.Combat, dog.Status);
        Assert.Null(dog.Entity.CombatTarget);
        Game.LocalPlayer.IsFreeAiming = false;
        Game.LocalPlayer.FreeAimingTarget = null;
        suspect.Delete();
        car.Delete();
        DismissPartners();
    }

    // I9: Partners > Spawn P. & Copy Clothes (Mask) spawns a partner of the player's model wearing the player's clothes;
    // a player of a non-MP model is told the item is for MP peds only.
    [Fact]
    public void SpawnPartnerInPlayerClothes()
    {
        Place(At(15));
        // A non-MP model must be refused, leaving no partner.
        Game.LocalPlayer.Model = "s_m_y_cop_01";
        int mark = PluginFixture.Mark;
        OpenPartners();
        Choose("Spawn P. & Copy Clothes");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "This feature is only available for ~y~MP~s~ peds."));
        Assert.False(PartnerUnit.IsActive);
        PluginFixture.CloseMenus();
        Game.LocalPlayer.Model = "mp_m_freemode_01";
        Ped player = Game.LocalPlayer.Character;
        // Component 11 gets drawable 7 and texture 2, which the partner must copy.
        player.SetVariation(11, 7, 2);
        mark = PluginFixture.Mark;
        OpenPartners();
        Choose("Spawn P. & Copy Clothes", 2);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "has been recruited."));
        Ped partner = PartnerUnit.Instance.Peds.Single().Entity;
        Assert.Equal(player.Model, partner.Model);
        partner.GetVariation(11, out int drawable, out int texture);
        Assert.Equal((7, 2), (drawable, texture));
        DismissPartners();
    }

    /// <summary>
    /// This is the first visible menu in the pool, or null when none is shown, which is why callers
    /// use Menu?. after anything that may close menus.
    /// </summary>
    private static UIMenu Menu => MenuController.MenuPool.FirstOrDefault(m => m.Visible);

    /// <summary>Sends every unit and partner away, then puts the player at the position.</summary>
    private static void Place(Vector3 position, float heading = 0f)
    {
        PluginFixture.CloseMenus();
        BackupAPI.DismissAllBackupUnits(true);
        DismissPartners();
        // With no unit left, the next test's dispatch starts from an empty list.
        Assert.True(GameLoop.RunUntil(() => BackupController.ActiveUnits.Count == 0, 600));
        Ped player = Game.LocalPlayer.Character;
        player.Position = position;
        player.Heading = heading;
    }

    private static BasePatrolUnit DispatchPatrol() => Dispatch<BasePatrolUnit>(EBackupUnit.LocalPatrol);

    /// <summary>Calls a unit through the BackupAPI and runs until it has parked near the player and its crew got out.</summary>
    private static T Dispatch<T>(EBackupUnit type, EBackupTask lastTask = EBackupTask.LeaveVehicle) where T : BackupUnit
    {
        // This snapshot lets only the unit created by this request match, not one that was already
        // active.
        BackupUnit[] before = BackupController.ActiveUnits.ToArray();
        Assert.True(BackupAPI.RequestBackup(type, EBackupResponseCode.Code2, false, false, false));
        T unit = null;
        // The unit is assigned inside the predicate so the failure message can report its last
        // task even on timeout. The unit counts as arrived once lastTask has finished.
        Assert.True(GameLoop.RunUntil(() => (unit = BackupController.ActiveUnits.Except(before).OfType<T>().FirstOrDefault()) != null
            && unit.TaskManager.LastTask == lastTask && !unit.TaskManager.IsLastTaskActive, 3000), $"{unit?.TaskManager.LastTask} {unit?.TaskManager.LastTaskStatus}");
        return unit;
    }

    /// <summary>Opens the submenu of the officer selected in the unit submenu's list.</summary>
    private static PolicePed OpenOfficer(BasePatrolUnit unit)
    {
        OpenUnit(unit);
        BackupPed officer = ((UIMenuListScrollerItem<BackupPed>)Menu.MenuItems.First(i => i.Text == "Manage Officer")).SelectedItem;
        Choose("Manage Officer");
        Assert.StartsWith("Officer ", Menu.SubtitleText);
        return (PolicePed)officer;
    }

    /// <summary>Holds LCtrl+B for a second of real time (the plug-in times the hold with the wall clock).</summary>
    private static void HoldManagerKey()
    {
        var clock = System.Diagnostics.Stopwatch.StartNew();
        // Ctrl goes down before B and comes up after it, so B is never held without the modifier.
        GameLoop.SetKey(Keys.LControlKey, true);
        GameLoop.SetKey(Keys.B, true);
        // Waiting on the stopwatch is capped at 5000 frames, and the result is not asserted.
        GameLoop.RunUntil(() => clock.ElapsedMilliseconds > 1000, 5000);
        GameLoop.SetKey(Keys.B, false);
        GameLoop.SetKey(Keys.LControlKey, false);
        // These frames let the plug-in see the release and open its menu.
        GameLoop.RunFrames(3);
    }

    private static void Face(Entity entity)
    {
        Ped player = Game.LocalPlayer.Character;
        // Two units south of the entity with heading 0 (north, +Y) the player looks straight at
        // it. For example, an entity at (6000, 3000, 0) puts the player at (6000, 2998, 0).
        player.Position = entity.Position + new Vector3(0f, -2f, 0f);
        player.Heading = 0f;
    }

    private static void DismissPartners()
    {
        PluginFixture.CloseMenus();
        // The units are copied first so dismissing, which can take units out of ActiveUnits, never
        // changes the collection while it is enumerated.
        foreach (PartnerUnit partner in BackupController.ActiveUnits.OfType<PartnerUnit>().ToArray()) partner.Dismiss(true);
        GameLoop.RunFrames(5);
    }

    private static void OpenPartners()
    {
        OpenManager();
        Choose("Partners");
        Assert.True(GameLoop.RunUntil(() => Menu?.SubtitleText == "Partners", 30));
    }

    /// <summary>Spawns a K9 partner through Partners > Spawn K9 Partner.</summary>
    private static K9Partner SpawnK9()
    {
        DismissPartners();
        int mark = PluginFixture.Mark;
        OpenPartners();
        Choose("Spawn K9 Partner");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "K9~s~ has been recruited."));
        Assert.NotNull(PartnerUnit.K9Partner);
        return PartnerUnit.K9Partner;
    }

    private static void OpenK9()
    {
        OpenPartners();
        // The dog's index in the partner list is used as a right-press count, which assumes the
        // list starts on its first entry.
        int k9 = PartnerUnit.Instance.Peds.FindIndex(p => p == PartnerUnit.K9Partner);
        Choose("Manage Partner", k9);
        Assert.True(GameLoop.RunUntil(() => Menu?.SubtitleText == "K9", 30));
    }

    /// <summary>Waits until no task blocks the menus, then taps LCtrl+B.</summary>
    private static void OpenManager()
    {
        // A key press while menus are blocked would open nothing.
        Assert.True(GameLoop.RunUntil(() => !PolicingRedefined.Engine.Utility.Helper.BlockAllMenusFromOpening, 3000));
        PluginFixture.Press(Keys.B, Keys.LControlKey);
    }

    /// <summary>Opens the manager and the unit's submenu.</summary>
    private static void OpenUnit(BackupUnit unit, bool waitIdle = true)
    {
        // Busy officers disable the unit submenu's items, so the test waits for them by default.
        // Pass false when an officer is meant to stay busy, such as one told to stay in place.
        Assert.True(!waitIdle || GameLoop.RunUntil(() => unit.Peds.All(p => !p.TaskManager.IsLastTaskActive), 1500));
        OpenManager();
        Choose(unit.Name);
        Assert.True(GameLoop.RunUntil(() => Menu?.SubtitleText == unit.Name, 30));
    }

    /// <summary>Waits until the visible menu's item whose text contains <paramref name="text"/> is enabled, selects it, scrolls it right, then activates it.</summary>
    private static void Choose(string text, int scroll = 0)
    {
        // The menu is captured once because Return can open another menu and change what Menu
        // returns.
        UIMenu menu = Menu;
        UIMenuItem item = menu.MenuItems.FirstOrDefault(i => i.Text.Contains(text));
        Assert.True(item != null, text);
        // Each round waits for the item to be enabled and then walks the cursor to it. The item is
        // checked again because it can turn disabled or lose the cursor while the test waits. Five
        // rounds bound the retries.
        for (int tries = 0; tries < 5 && !(menu.CurrentItem == item && item.Enabled); tries++)
        {
            GameLoop.RunUntil(() => item.Enabled, 1500);
            // Twice the item count covers a full lap from any cursor position, with spare presses.
            for (int i = 0; i < 2 * menu.MenuItems.Count && menu.CurrentItem != item; i++) PluginFixture.Press(Keys.Down);
        }

        Assert.True(menu.CurrentItem == item && item.Enabled, text + " | " + string.Join(",", menu.MenuItems.Select(i => $"{i.Text}:{i.Enabled}")));
        for (int i = 0; i < scroll; i++) PluginFixture.Press(Keys.Right);
        PluginFixture.Press(Keys.Return);
        // Three frames give the activation's handlers time to run and the next menu time to show
        // before the caller reads Menu.
        GameLoop.RunFrames(3);
    }
}
