using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.API;
using PolicingRedefined.Backup.Customization;
using PolicingRedefined.Backup.Customization.Conversion;
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Assets.VehicleAttributes;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Interaction.Managers;
using Rage;
using Rage.StandIn;
using Xunit;

namespace PolicingRedefined.Tests;

[Collection("Plugin")]
public sealed class DataTests
{
    private const string Data = "plugins/LSPDFR/PolicingRedefined/";
    private static readonly Vector3 Area = new(8000f, 100f, 0f);

    /// <summary>Goes off and back on duty with <paramref name="root"/> as the game folder; returns what loading printed.</summary>
    private static string Reload(string root)
    {
        Functions.StandInSetOnDuty(false);
        GameLoop.RunFrames(3);
        Environment.CurrentDirectory = root;
        int mark = PluginFixture.Mark;
        Functions.StandInSetOnDuty(true);
        GameLoop.RunUntil(() => PluginFixture.PrintedSince(mark) is var p
            && (p.Contains("Initialized: AmbientUnderInfluenceController.") || p.Contains("TERMINATING PR")), 600);
        GameLoop.RunFrames(3);
        return PluginFixture.PrintedSince(mark);
    }

    /// <summary>A copy of the data files in a temp folder, as a game folder.</summary>
    private static string CopyData()
    {
        string root = Path.Combine(Path.GetTempPath(), "pr_data_" + Guid.NewGuid().ToString("N"));
        foreach (string file in Directory.GetFiles(Path.Combine(PluginFixture.RepoRoot, Data), "*", SearchOption.AllDirectories))
        {
            string target = Path.Combine(root, file.Substring(PluginFixture.RepoRoot.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }
        return root;
    }

    // B2: a broken backup file stops loading with the two error notifications, and nothing after it loads;
    // the shipped files load again and a unit variation comes out of them.
    [Fact]
    public void BrokenBackupFileStopsLoading()
    {
        string root = CopyData();
        try
        {
            File.WriteAllText(Path.Combine(root, Data, "Backup/DefaultRegions.xml"), "<PolicingRedefined><LocalPatrol>");
            string printed = Reload(root);
            Assert.Contains("Failed to load your backup configs", printed);
            Assert.Contains("Try checking the log", printed);
            Assert.Contains("TERMINATING PR", printed);
            Assert.DoesNotContain("Initialized: InputController.", printed);
        }
        finally
        {
            Assert.DoesNotContain("ERROR", Reload(PluginFixture.RepoRoot));
            Directory.Delete(root, true);
        }
        BackupVehicleDivision division = BackupDefinitions.GetLocalBackupVariation("LocalPatrol", Area, out _);
        Assert.NotEmpty(division.Peds);
        Assert.NotEmpty(division.Vehicles);
    }

    // B2 rule: a special units file without units loads, and the plug-in with it.
    [Fact]
    public void SpecialUnitsFileWithoutUnitsLoads()
    {
        string root = CopyData();
        try
        {
            File.WriteAllText(Path.Combine(root, Data, "Backup/SpecialUnits.xml"), "<PolicingRedefined />");
            string printed = Reload(root);
            Assert.DoesNotContain("TERMINATING PR", printed);
            Assert.DoesNotContain("ERROR", printed);
            Assert.Contains("Initialized: InputController.", printed);
        }
        finally
        {
            Reload(PluginFixture.RepoRoot);
            Directory.Delete(root, true);
        }
    }

    // B2 rule: a region present without vehicle divisions loads like a missing one; the other regions still give units.
    [Fact]
    public void RegionWithoutDivisionsLoads()
    {
        string root = CopyData();
        string file = Path.Combine(root, Data, "Backup/DefaultRegions.xml");
        XDocument regions = XDocument.Load(file);
        regions.Root!.Element("LocalPatrol")!.Element("BlaineCounty")!.RemoveNodes();
        regions.Save(file);
        try
        {
            string printed = Reload(root);
            Assert.DoesNotContain("TERMINATING PR", printed);
            Assert.Null(BackupDefinitions.GetLocalBackupVariation("LocalPatrol", new Vector3(1800f, 3700f, 0f), out _));
            Assert.NotNull(BackupDefinitions.GetLocalBackupVariation("LocalPatrol", Area, out _));
        }
        finally
        {
            Reload(PluginFixture.RepoRoot);
            Directory.Delete(root, true);
        }
    }

    // B3: an UltimateBackup file at a backup path is converted, saved in the plug-in's format and used.
    [Fact]
    public void UltimateBackupFileIsConverted()
    {
        string root = CopyData();
        string file = Path.Combine(root, Data, "Backup/CustomRegions.xml");
        File.WriteAllText(file, "<UltimateBackup><LocalPatrol><CustomRegion label=\"Sandy\"><Zones><Zone>SANDY</Zone></Zones>"
            + "<VehicleSet><Vehicles><Vehicle>sheriff</Vehicle></Vehicles><Peds><Ped>s_m_y_sheriff_01</Ped></Peds></VehicleSet>"
            + "</CustomRegion></LocalPatrol></UltimateBackup>");
        try
        {
            string printed = Reload(root);
            Assert.Contains("~b~Detected UB", printed);
            XElement saved = XDocument.Load(file).Root!;
            Assert.Equal("PolicingRedefined", saved.Name.LocalName);
            Assert.Contains("sheriff", saved.Element("LocalPatrol")!.ToString());
            BackupVehicleDivision sandy = BackupDefinitions.GetLocalBackupVariation("LocalPatrol", new Vector3(1800f, 3700f, 0f), out string region);
            Assert.Equal("Sandy", region);
            Assert.Equal("sheriff", sandy.Vehicles.Single().ModelName);
        }
        finally
        {
            // The converter remembers the import for the session: forget it so later loads don't announce it again.
            typeof(UBConverter).GetProperty(nameof(UBConverter.HadAnySuccessfulConversion), System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic)!.SetValue(null, false);
            Reload(PluginFixture.RepoRoot);
            Directory.Delete(root, true);
        }
    }

    // B4: a unit from a division with a name list is named from CustomUnitNames.xml, and the name goes back when it leaves.
    [Fact]
    public void BackupUnitGetsCustomName()
    {
        Game.LocalPlayer.Character.Position = Area;
        Assert.True(BackupAPI.RequestBackup(EBackupUnit.LocalPatrol, PolicingRedefined.Backup.Entities.EBackupResponseCode.Code2, new Vector3(200f, -800f, 0f), false, false, false));
        Assert.True(GameLoop.RunUntil(() => PolicingRedefined.Backup.BackupController.ActiveUnits.Count > 0, 600));
        string name = PolicingRedefined.Backup.BackupController.ActiveUnits[0].Name;
        Assert.Contains(name, new[] { "1-ADAM-12", "1-ADAM-15", "1-LINCOLN-7" });
        BackupAPI.DismissAllBackupUnits(true);
        GameLoop.RunFrames(10);
    }

    // B5: the question groups of both files become questioning submenus with their questions.
    [Fact]
    public void QuestionGroupsBecomeSubmenus()
    {
        QuestionGroup group = CustomQuestions.Instance.QuestionGroups[0];
        Assert.Equal("General", group.Name);
        RAGENativeUI.UIMenu submenu = PedStopMenu.QuestioningSubmenus.Single();
        Assert.Equal(group.Questions.Select(q => q.Text), submenu.MenuItems.Select(i => i.Text));
        Assert.Equal("Traffic stop", CustomQuestions.TrafficStopQuestionsInstance.QuestionGroups[0].Name);
    }

    // B6 + B10: a new ped's and vehicle's search items come from the item files; each keeps its own data until it is gone.
    [Fact]
    public void SearchItemsComeFromTheFiles()
    {
        var patDownTexts = new[] { PatDownItems.Instance.GreenItems, PatDownItems.Instance.YellowItems, PatDownItems.Instance.RedItems }
            .SelectMany(a => a ?? new SearchItem[0]).Select(i => i.Value).ToList();
        var vehicleTexts = new[] { VehicleSearchItems.Instance.GreenItems, VehicleSearchItems.Instance.YellowItems, VehicleSearchItems.Instance.RedItems }
            .SelectMany(a => a ?? new SearchItem[0]).Select(i => i.Value).ToList();
        Assert.NotEmpty(patDownTexts);
        Assert.NotEmpty(vehicleTexts);
        Ped last = null;
        for (int i = 0; i < 10; i++)
        {
            Ped ped = new("a_m_y_business_01", Area, 0f);
            Vehicle car = new("asea", Area + new Vector3(5f, 0f, 0f), 0f);
            Assert.All(SearchItemsAPI.GetPedSearchItems(ped), item => Assert.Contains(item.Value, patDownTexts));
            Assert.All(SearchItemsAPI.GetVehicleSearchItems(car), item => Assert.Contains(item.Value, vehicleTexts));
            Assert.Same(PedRuntimeDataController.GetPedRuntimeData(ped), PedRuntimeDataController.GetPedRuntimeData(ped));
            Assert.Equal(PedAPI.GetPedMood(ped), PedAPI.GetPedMood(ped));
            Assert.Same(VehicleRuntimeDataController.GetVehicleRuntimeData(car), VehicleRuntimeDataController.GetVehicleRuntimeData(car));
            ped.Delete();
            car.Delete();
            if (last != null) Assert.False(last.HasPedRuntimeData());
            last = ped;
        }
    }

    // B7: on duty the player gets the default loadout's own weapons; the vehicle weapons stay in the car.
    [Fact]
    public void DutyLoadoutIsGiven()
    {
        Game.LocalPlayer.Character.Inventory.Weapons.Clear();
        Reload(PluginFixture.RepoRoot);
        WeaponDescriptorCollection weapons = Game.LocalPlayer.Character.Inventory.Weapons;
        Loadout loadout = LoadoutManager.CurrentLoadout;
        Assert.Equal("Patrol", loadout.LoadoutName);
        Assert.All(loadout.LoadoutWeapons, w => Assert.Equal(!w.IsVehWeapon, weapons.Contains(w.WeaponHash)));
        Assert.Equal(new[] { "Shotgun", "Carbine rifle" }, LoadoutManager.AllPatrolVehicleWeapons.Select(w => w.WeaponDisplayName));
    }

    // B8: the sounds are loaded: the panic button (RCtrl with NumPad0 held) plays its sound file.
    [Fact]
    public void PanicButtonPlaysItsSound()
    {
        Game.LocalPlayer.Character.Position = Area;
        int mark = PluginFixture.Mark;
        PluginFixture.Press(Keys.RControlKey, Keys.NumPad0);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "[sound] plugins/LSPDFR/PolicingRedefined/Audio/PanicButton.wav"));
        BackupAPI.DismissAllBackupUnits(true);
        GameLoop.RunFrames(10);
    }

    // A1: the update check asks the address of the settings and tells the player of a newer version.
    [Fact]
    public void UpdateCheckAsksTheSetAddress()
    {
        string ini = Path.Combine(PluginFixture.RepoRoot, Data, "Settings/InteractionSettings.ini");
        string original = File.ReadAllText(ini);
        int port = 38000 + Environment.TickCount % 1000;
        using HttpListener listener = new();
        using ManualResetEventSlim served = new();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        ThreadPool.QueueUserWorkItem(_ =>
        {
            HttpListenerContext context = listener.GetContext();
            byte[] body = System.Text.Encoding.ASCII.GetBytes("99.0.0");
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
            served.Set();
        });
        try
        {
            File.WriteAllText(ini, original.Replace("UpdateAddress=", $"UpdateAddress=http://127.0.0.1:{port}/"));
            int mark = PluginFixture.Mark;
            Reload(PluginFixture.RepoRoot);
            // The fast game clock would time the request out before the real one answers: wait for the answer first.
            Assert.True(served.Wait(10000));
            Thread.Sleep(300);
            Assert.True(PluginFixture.RunUntilPrinted(mark, "A new version is available: ~g~99.0.0"));
        }
        finally
        {
            File.WriteAllText(ini, original);
            Reload(PluginFixture.RepoRoot);
        }
    }
}
