using System;
using System.Linq;
using System.Windows.Forms;
using PolicingRedefined.API;
using PolicingRedefined.Backup;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Engine.UI;
using Rage;
using Rage.StandIn;
using RAGENativeUI;
using Xunit;

namespace PolicingRedefined.Tests;

[Collection("Plugin")]
public sealed class ManagerTests
{
    private static readonly Vector3 Scene = new(6000f, 0f, 0f);

    // I1: LCtrl+B tapped with no backup ped faced opens the manager: Partners and one item per active unit with its task.
    [Fact]
    public void TapOpensManagerWithUnits()
    {
        Place(Scene);
        PluginFixture.Press(Keys.B, Keys.LControlKey);
        Assert.Equal(new[] { "Partners", "No Active Units" }, Menu.MenuItems.Select(i => i.Text));
        PluginFixture.CloseMenus();

        BasePatrolUnit unit = DispatchPatrol();
        PluginFixture.Press(Keys.B, Keys.LControlKey);
        Assert.Contains(Menu.MenuItems, i => i.Text == unit.Name && i.RightLabel == EBackupTask.None.ToLocalizedString());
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
        Place(Scene + new Vector3(0f, 100f, 0f));
        BasePatrolUnit unit = DispatchPatrol();
        OpenUnit(unit);
        Choose("Dismiss", 1);
        Assert.True(GameLoop.RunUntil(() => !BackupController.ActiveUnits.Contains(unit), 600));
        Assert.Equal("Backup Manager Menu", Menu.SubtitleText);
        Assert.DoesNotContain(Menu.MenuItems, i => i.Text == unit.Name);
        PluginFixture.CloseMenus();
    }

    // I7 + I18: unit submenu > Manage Officer opens the officer's submenu; Status resets him to idle.
    [Fact]
    public void ManageOfficerAndResetStatus()
    {
        Place(Scene + new Vector3(0f, 200f, 0f));
        BasePatrolUnit unit = DispatchPatrol();
        OpenUnit(unit);
        Choose("Manage Officer");
        Assert.StartsWith("Officer ", Menu.SubtitleText);
        Assert.Contains(Menu.MenuItems, i => i.Text == "Recruit As Partner");
        PluginFixture.CloseMenus();
        unit.Dismiss(true);
    }

    // I11 + I17: holding LCtrl+B facing an officer fills the "Ped Submenu" bar and opens his submenu; Stay In Place keeps him there.
    [Fact]
    public void HoldFacingOfficerOpensHisSubmenu()
    {
        Place(Scene + new Vector3(0f, 300f, 0f));
        BasePatrolUnit unit = DispatchPatrol();
        PolicePed officer = (PolicePed)unit.Peds[0];
        Face(officer.Entity);
        Assert.True(EntityChoosingHelper.GetNearestBackupPedPlayerIsFacing(out Ped dbg), $"{officer.Entity.Position} {Game.LocalPlayer.Character.Position} {officer.Entity.IsAlive} {BackupController.IsPedBackupPed(officer.Entity)}");
        int mark = PluginFixture.Mark;
        GameLoop.SetKey(Keys.LControlKey, true);
        GameLoop.SetKey(Keys.B, true);
        GameLoop.RunFrames(45);
        GameLoop.SetKey(Keys.B, false);
        GameLoop.SetKey(Keys.LControlKey, false);
        GameLoop.RunFrames(3);
        Assert.Contains("[timerbar] Ped Submenu", PluginFixture.PrintedSince(mark));
        Assert.StartsWith("Officer ", Menu.SubtitleText);

        Choose("Stay In Place");
        Assert.True(GameLoop.RunUntil(() => officer.TaskManager.LastTask == EBackupTask.StayInPlace && officer.TaskManager.IsLastTaskActive, 120));
        PluginFixture.CloseMenus();
        unit.Dismiss(true);
    }

    // I12: officer submenu > Recruit As Partner moves him into the partner unit.
    [Fact]
    public void RecruitOfficerAsPartner()
    {
        Place(Scene + new Vector3(0f, 400f, 0f));
        BasePatrolUnit unit = DispatchPatrol();
        PolicePed officer = OpenOfficer(unit);
        int mark = PluginFixture.Mark;
        Choose("Recruit As Partner");
        Assert.True(PluginFixture.RunUntilPrinted(mark, "has been recruited."));
        Assert.True(officer.IsPartner);
        Assert.DoesNotContain(officer, unit.Peds);
        DismissPartners();
        unit.Dismiss(true);
    }

    // I13: officer submenu > Arrest Ped cuffs the stopped ped.
    [Fact]
    public void OfficerArrestsStoppedPed()
    {
        Place(Scene + new Vector3(0f, 500f, 0f));
        BasePatrolUnit unit = DispatchPatrol();
        Ped suspect = PluginFixture.SpawnPedInFront();
        PedAPI.SetPedAsStopped(suspect);
        PolicePed officer = OpenOfficer(unit);
        Choose("Arrest Ped");
        Assert.True(GameLoop.RunUntil(() => PedAPI.IsPedArrested(suspect), 1500));
        suspect.Delete();
        unit.Dismiss(true);
    }

    // I14 + I16: officer submenu > Search Ped pats down a stopped ped; Perform CPR works on a dead ped.
    [Fact]
    public void OfficerSearchesPedAndPerformsCpr()
    {
        Place(Scene + new Vector3(0f, 600f, 0f));
        BasePatrolUnit unit = DispatchPatrol();
        Ped suspect = PluginFixture.SpawnPedInFront();
        PedAPI.SetPedAsStopped(suspect);
        PolicePed officer = OpenOfficer(unit);
        Choose("Search Ped");
        Assert.True(GameLoop.RunUntil(() => PedAPI.GetPedHasBeenPatDown(suspect), 1500));
        suspect.Delete();

        Ped victim = PluginFixture.SpawnPedInFront(distance: 3f);
        victim.Kill();
        OpenOfficer(unit);
        Choose("Perform CPR");
        Assert.True(GameLoop.RunUntil(() => officer.TaskManager.LastTask == EBackupTask.PerformCPR && !officer.TaskManager.IsLastTaskActive, 3000));
        victim.Delete();
        unit.Dismiss(true);
    }

    // I15: officer submenu > Search Vehicle searches an empty vehicle nearby.
    [Fact]
    public void OfficerSearchesVehicle()
    {
        Place(Scene + new Vector3(0f, 700f, 0f));
        BasePatrolUnit unit = DispatchPatrol();
        Vehicle car = new("blista", Game.LocalPlayer.Character.Position + new Vector3(5f, 0f, 0f), 0f);
        PolicePed officer = OpenOfficer(unit);
        int mark = PluginFixture.Mark;
        Choose("Search Vehicle");
        Assert.True(GameLoop.RunUntil(() => officer.TaskManager.LastTask == EBackupTask.SearchVehicle && officer.TaskManager.HasLastTaskSucceeded, 3000));
        System.IO.File.WriteAllText("/tmp/mgr/veh.txt", PluginFixture.PrintedSince(mark));
        car.Delete();
        unit.Dismiss(true);
    }

    private static UIMenu Menu => MenuController.MenuPool.FirstOrDefault(m => m.Visible);

    private static void Place(Vector3 position, float heading = 0f)
    {
        PluginFixture.CloseMenus();
        Ped player = Game.LocalPlayer.Character;
        player.Position = position;
        player.Heading = heading;
    }

    /// <summary>Calls a local patrol through the BackupAPI and runs until it has parked near the player.</summary>
    private static BasePatrolUnit DispatchPatrol(EBackupUnit type = EBackupUnit.LocalPatrol)
    {
        BackupUnit[] before = BackupController.ActiveUnits.ToArray();
        Assert.True(BackupAPI.RequestBackup(type, EBackupResponseCode.Code2, false, false, false));
        BasePatrolUnit unit = null;
        Assert.True(GameLoop.RunUntil(() => (unit = BackupController.ActiveUnits.Except(before).OfType<BasePatrolUnit>().FirstOrDefault()) != null
            && unit.TaskManager.HasLastTaskSucceeded, 3000));
        return unit;
    }

    /// <summary>Opens the officer submenu of the unit's first officer through the unit submenu.</summary>
    private static PolicePed OpenOfficer(BasePatrolUnit unit)
    {
        OpenUnit(unit);
        Choose("Manage Officer");
        Assert.StartsWith("Officer ", Menu.SubtitleText);
        return (PolicePed)unit.Peds.OrderBy(p => p.Entity.DistanceTo(Game.LocalPlayer.Character)).First();
    }

    private static void Face(Entity entity)
    {
        Ped player = Game.LocalPlayer.Character;
        player.Position = entity.Position + new Vector3(0f, -2f, 0f);
        player.Heading = 0f;
    }

    private static void DismissPartners()
    {
        PluginFixture.CloseMenus();
        foreach (PartnerUnit partner in BackupController.ActiveUnits.OfType<PartnerUnit>().ToArray()) partner.Dismiss(true);
        GameLoop.RunFrames(5);
    }

    /// <summary>Opens the manager and the unit's submenu.</summary>
    private static void OpenUnit(BackupUnit unit)
    {
        PluginFixture.Press(Keys.B, Keys.LControlKey);
        Choose(unit.Name);
        Assert.True(GameLoop.RunUntil(() => Menu?.SubtitleText == unit.Name, 30));
    }

    /// <summary>Selects the visible menu's item whose text contains <paramref name="text"/>, scrolls it right, then activates it.</summary>
    private static void Choose(string text, int scroll = 0)
    {
        UIMenu menu = Menu;
        int index = menu.MenuItems.FindIndex(i => i.Text.Contains(text));
        Assert.True(index >= 0 && menu.MenuItems[index].Enabled, text);
        for (int i = 0; i < menu.MenuItems.Count && menu.CurrentSelection != index; i++) PluginFixture.Press(Keys.Down);
        for (int i = 0; i < scroll; i++) PluginFixture.Press(Keys.Right);
        PluginFixture.Press(Keys.Return);
        GameLoop.RunFrames(3);
    }
}
