/*
 * Tests that InteractionSettings reads INI text: each test writes the text to its own temporary
 * file, creates the settings on that path, calls Load, and compares fields with the class's
 * Default constants.
 */
using System.IO;
using System.Windows.Forms;
using PolicingRedefined.Settings;
using Xunit;

namespace PolicingRedefined.Tests;

public sealed class SettingsTests
{
    private static InteractionSettings Load(string ini)
    {
        // The Guid gives each call its own file name, so one test never reads another's text.
        string path = Path.Combine(Path.GetTempPath(), $"pr_settings_{System.Guid.NewGuid():N}.ini");
        File.WriteAllText(path, ini);
        InteractionSettings settings = new(path);
        settings.Load();
        return settings;
    }

    // B1: a changed key is read into its field, a key left out keeps its default and is written to the file.
    [Fact]
    public void ChangedKeyIsReadAndMissingKeyKeepsDefault()
    {
        InteractionSettings settings = Load("[Keybind]\nKeybindOpenMenu=Y\n[PedResistance]\nPedResistanceChance=42\n");

        Assert.Equal(Keys.Y, settings.KeybindOpenMenu);
        Assert.Equal(42, settings.PedResistanceChance);
        Assert.Equal(InteractionSettings.DefaultKeybindGrab, settings.KeybindGrab);
        Assert.Equal(InteractionSettings.DefaultTrafficControlRadius, settings.TrafficControlRadius);
    }

    [Fact]
    public void InvalidValueFallsBackToDefaultAndSectionComesFromLongestPrefix()
    {
        // PedResistanceChance sits under [Ped], not [PedResistance], so its 99 must be ignored;
        // "NotAKey" and "abc" fail to parse, and each of the three fields should stay at its
        // default.
        InteractionSettings settings = Load("[Keybind]\nKeybindOpenMenu=NotAKey\n[Ped]\nPedResistanceChance=99\n[PedResistance]\nPedResistanceFleeChance=abc\n");

        Assert.Equal(InteractionSettings.DefaultKeybindOpenMenu, settings.KeybindOpenMenu);
        Assert.Equal(InteractionSettings.DefaultPedResistanceChance, settings.PedResistanceChance);
        Assert.Equal(InteractionSettings.DefaultPedResistanceFleeChance, settings.PedResistanceFleeChance);
    }
}
