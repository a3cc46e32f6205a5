using System;
using System.Linq;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Backup;
using Rage;
using Rage.StandIn;
using Xunit;
using Xunit.Abstractions;

namespace PolicingRedefined.Tests;

[Collection("Plugin")]
public sealed class DispatchTests
{
    private readonly ITestOutputHelper _out;
    public DispatchTests(ITestOutputHelper o) => _out = o;

    private static string Dump(int mark) => string.Join("\n", PluginFixture.PrintedSince(mark).Split('\n').Where(l => !l.StartsWith("[menu]") && !l.Contains("Updated Task") && !l.Contains("Updated Status")).Select(l => l.Length > 300 ? l.Substring(0, 300) : l))
        + "\n" + string.Join("\n", BackupController.ActiveUnits.Select(u => "UNIT " + u + " " + u.Vehicle.Entity.Position + " " + u.TaskManager.LastTask + " " + u.TaskManager.LastTaskStatus + " peds: " + string.Join(",", u.Peds.Select(p => p.Entity.Position + " " + p.Entity.IsInAnyVehicle(false) + " " + p.TaskManager.LastTask))));

    private static void Clean()
    {
        PluginFixture.CloseMenus();
        foreach (var u in BackupController.ActiveUnits.ToList()) { u.Dismiss(); u.Vehicle.Entity.Delete(); u.Peds.ForEach(p => p.Entity.Delete()); }
        GameLoop.RunFrames(10);
    }

    [Fact]
    public void Explore2()
    {
        var sb = new System.Text.StringBuilder();
        Game.LocalPlayer.Character.Position = new Vector3(5000f, 0f, 0f);
        int mark = PluginFixture.Mark;
        Console.WriteLine("#### PANIC");
        GameLoop.SetKey(Keys.NumPad0, true); GameLoop.PressKey(Keys.RControlKey); GameLoop.RunFrames(3); GameLoop.SetKey(Keys.NumPad0, false);
        GameLoop.RunFor(20000);
        sb.AppendLine("====PANIC\n" + Dump(mark)); Clean();
        mark = PluginFixture.Mark;
        Console.WriteLine("#### GROUP");
        PluginFixture.Press(Keys.O, Keys.RControlKey);
        GameLoop.RunFor(20000);
        sb.AppendLine("====GROUP\n" + Dump(mark)); Clean();
        mark = PluginFixture.Mark;
        Console.WriteLine("#### FAST");
        PluginFixture.Press(Keys.B); PluginFixture.Press(Keys.Down); PluginFixture.Press(Keys.Return);
        PluginFixture.RunUntilPrinted(mark, "Started Fast-Dispatch", 3000);
        var f = typeof(PolicingRedefined.Engine.Core.InputController).GetField("_fastDispatchFiber", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null) as GameFiber;
        sb.AppendLine("FIBER " + f?.Name + f?.GetHashCode() + " " + f?.IsAlive + " menu " + RAGENativeUI.UIMenu.IsAnyMenuVisible + " key " + PolicingRedefined.Settings.PRSettingsHolder.BSettings.KeybindFastDispatch);
        GameLoop.SetKey(Keys.Back, true); PluginFixture.RunUntilPrinted(mark, "Executing Fast-Dispatch", 5000); GameLoop.RunFrames(5); 
        sb.AppendLine("PRESSED " + PolicingRedefined.Settings.PRSettingsHolder.BSettings.IsFastDispatchPressedRightNow());
        GameLoop.SetKey(Keys.Back, false);
        GameLoop.RunFor(3000);
        sb.AppendLine("====FAST\n" + Dump(mark));
        mark = PluginFixture.Mark;
        GameLoop.SetKey(Keys.Return, true); PluginFixture.RunUntilPrinted(mark, "Dismissing all", 5000); GameLoop.SetKey(Keys.Return, false);
        GameLoop.RunFor(3000);
        sb.AppendLine("====DISMISS\n" + Dump(mark)); Clean();
        System.IO.File.WriteAllText("/tmp/dwork/explore2.txt", sb.ToString());
        System.IO.File.WriteAllText("/tmp/dwork/all2.txt", PluginFixture.PrintedSince(0));
    }

    [Fact]
    public void Explore()
    {
        var sb = new System.Text.StringBuilder();
        for (int item = 1; item <= 10; item++)
        {
            Game.LocalPlayer.Character.Position = new Vector3(5000f, 0f, 0f);
            int mark = PluginFixture.Mark;
            PluginFixture.Press(Keys.B);
            for (int d = 0; d < item; d++) PluginFixture.Press(Keys.Down);
            PluginFixture.Press(Keys.Return);
            for (int i = 0; i < 100; i++) { GameLoop.RunFrames(20); }
            sb.AppendLine("=========== ITEM " + item);
            sb.AppendLine(string.Join("\n", PluginFixture.PrintedSince(mark).Split('\n').Where(l => !l.StartsWith("[menu]")).Select(l => l.Length > 300 ? l.Substring(0, 300) : l)));
            sb.AppendLine(string.Join("\n", BackupController.ActiveUnits.Select(u => "UNIT " + u + " " + u.Vehicle.Entity.Position + " " + u.TaskManager.LastTask + " " + u.TaskManager.LastTaskStatus + " peds: " + string.Join(",", u.Peds.Select(p => p.Entity.Position + " " + p.Entity.IsInAnyVehicle(false) + " " + p.TaskManager.LastTask)))));
            PluginFixture.CloseMenus();
            foreach (var u in BackupController.ActiveUnits.ToList()) { u.Dismiss(); u.Vehicle.Entity.Delete(); u.Peds.ForEach(p => p.Entity.Delete()); }
            GameLoop.RunFrames(10);
        }
        System.IO.File.WriteAllText("/tmp/dwork/explore.txt", sb.ToString());
    }
}
