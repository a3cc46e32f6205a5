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
