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
        Game.LocalPlayer.Character.Position = new Vector3(5000f, 0f, 0f);
        int mark = PluginFixture.Mark;
        PluginFixture.Press(Keys.B);
        PluginFixture.Press(Keys.Down); PluginFixture.Press(Keys.Return);
        for (int i = 0; i < 100; i++) { GameLoop.RunFrames(20); }
        _out.WriteLine(string.Join("\n", BackupController.ActiveUnits.Select(u => u + " " + u.Vehicle.Entity.Position + " " + u.TaskManager.LastTask + " " + u.TaskManager.LastTaskStatus)));
        System.IO.File.WriteAllText("/tmp/dwork/explore.txt", PluginFixture.PrintedSince(mark));
        PluginFixture.CloseMenus();
    }
}
