using System;
using System.Reflection;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using Rage;
using Rage.StandIn;
using Xunit;

namespace PolicingRedefined.Tests;

/// <summary>
/// This class shares the plugin with the dispatch and general tests and runs one at a time with
/// them, since it switches duty for everyone.
/// </summary>
[Collection("Plugin")]
public sealed class DutyTests
{
    // A1: on duty every step of LoadSystems runs with no error logged, the greeting shows, the loadout is given
    // and the controllers run (the misc-menu key opens the general menu).
    [Fact]
    public void OnDutyLoadsEverything()
    {
        // This reads from 0, so it covers the on-duty load that ran before any test.
        string start = PluginFixture.PrintedSince(0);
        Assert.Contains("[notification] Policing Redefined | ~b~by PR Team |", start);
        Assert.Contains("Version: ~g~1.0.0.0", start);
        Assert.Contains("Initialized: InputController.", start);
        Assert.Contains("ScriptController: Started FireExtinguisher.", start);
        // A single logged ERROR anywhere in the load fails the test.
        Assert.DoesNotContain("ERROR", start);
        Assert.NotEmpty(Game.LocalPlayer.Character.Inventory.Weapons);

        int mark = PluginFixture.Mark;
        // Left Ctrl is held across the T press and released after 3 frames, so the key combination
        // is seen.
        GameLoop.SetKey(Keys.LControlKey, true);
        GameLoop.PressKey(Keys.T);
        GameLoop.RunFrames(3);
        GameLoop.SetKey(Keys.LControlKey, false);
        Assert.Contains("[menu] ", PluginFixture.PrintedSince(mark));
        Assert.True(RAGENativeUI.UIMenu.IsAnyMenuVisible);
        PluginFixture.CloseMenus();
    }

    // A2: off duty unloads every system and says goodbye; back on duty everything loads again.
    [Fact]
    public void OffDutyUnloadsAndOnDutyReloads()
    {
        int mark = PluginFixture.Mark;
        // Going off duty must unload everything and clear IsOnDuty.
        Functions.StandInSetOnDuty(false);
        GameLoop.RunFrames(5);
        string printed = PluginFixture.PrintedSince(mark);
        Assert.Contains("- Nova, Quill and Harbor", printed);
        Assert.Contains("Clean up completed.", printed);
        Assert.False(EntryPoint.IsOnDuty);

        mark = PluginFixture.Mark;
        Functions.StandInSetOnDuty(true);
        // This line is waited for as the sign that loading got that far after going back on duty.
        Assert.True(PluginFixture.RunUntilPrinted(mark, "Initialized: AmbientUnderInfluenceController."));
        Assert.DoesNotContain("ERROR", PluginFixture.PrintedSince(mark));
    }

    // A3: unloading the plug-in (the app domain going away) runs the same clean-up.
    [Fact]
    public void DomainUnloadCleansUp()
    {
        int mark = PluginFixture.Mark;
        // The handler is private, so it is called through reflection with a null sender. The !
        // turns a renamed handler into an exception that fails the test.
        typeof(EntryPoint).GetMethod("DomainUnload", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, new object[] { null, EventArgs.Empty });
        string printed = PluginFixture.PrintedSince(mark);
        Assert.Contains("Clean up completed.", printed);
        Assert.Contains("Plugin unloaded successfully!", printed);

        // Duty is switched off and on again so the systems the unload tore down are loaded for the
        // tests that follow.
        Functions.StandInSetOnDuty(false);
        mark = PluginFixture.Mark;
        Functions.StandInSetOnDuty(true);
        Assert.True(PluginFixture.RunUntilPrinted(mark, "Initialized: AmbientUnderInfluenceController."));
    }
}
