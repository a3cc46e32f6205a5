using System.Linq;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.API;
using Rage;
using Rage.StandIn;
using Xunit;
using Xunit.Abstractions;

namespace PolicingRedefined.Tests;

[Collection("Plugin")]
public sealed class StationFelonyTests
{
    private readonly ITestOutputHelper _out;
    public StationFelonyTests(ITestOutputHelper o) => _out = o;

    [Fact]
    public void Explore()
    {
        Ped player = Game.LocalPlayer.Character;
        var car = new Vehicle("police", new Vector3(4000, -10, 0), 0f);
        player.WarpIntoVehicle(car, -1);
        var sv = new Vehicle("sultan", new Vector3(4000, 0, 0), 0f);
        var d = new Ped("a_m_y_business_01", sv.Position, 0f);
        d.WarpIntoVehicle(sv, -1);
        var p = new Ped("a_m_y_business_01", sv.Position, 0f);
        p.WarpIntoVehicle(sv, 0);
        int mark = PluginFixture.Mark;
        Functions.StandInStartPullover(sv);
        GameLoop.RunFrames(30);
        PluginFixture.Press(Keys.B);
        GameLoop.RunFrames(10);
        PluginFixture.Press(Keys.Down);
        GameLoop.RunFrames(10);
        _out.WriteLine(PluginFixture.PrintedSince(mark));
        mark = PluginFixture.Mark;
        PluginFixture.Press(Keys.Return);
        GameLoop.RunFor(60000);
        System.Console.WriteLine("RESP=" + PolicingRedefined.Backup.Modules.Dispatch.DispatchController.RespondingTrafficStopBackup.Count + " ACT=" + PolicingRedefined.Backup.Modules.Dispatch.DispatchController.ActiveTrafficStopBackup.Count);
        PluginFixture.Press(Keys.B, Keys.LControlKey);
        GameLoop.RunFrames(10);
        PluginFixture.Press(Keys.Return);
        GameLoop.RunFor(60000);
        _out.WriteLine(PluginFixture.PrintedSince(mark));
        PluginFixture.CloseMenus();
        Functions.ForceEndCurrentPullover();
        GameLoop.RunFrames(30);
    }
}
