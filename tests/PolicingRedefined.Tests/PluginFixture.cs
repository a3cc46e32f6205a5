using System;
using System.IO;
using System.Text;
using LSPD_First_Response.Mod.API;
using PolicingRedefined;
using Rage;
using Rage.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PolicingRedefined.Tests;

/// <summary>Starts the plug-in once, the way the host program does: load, Initialize, on duty; and records what it prints.</summary>
public sealed class PluginFixture
{
    /// <summary>
    /// Shared by every test and never cleared, so a Mark taken earlier stays a valid offset for
    /// PrintedSince.
    /// </summary>
    private static readonly StringBuilder Printed = new();

    internal static readonly string RepoRoot = FindRepoRoot();

    public PluginFixture()
    {
        // Set before Initialize so that relative paths the plug-in opens resolve from the
        // repository root.
        Environment.CurrentDirectory = RepoRoot;
        // The recorder only appends to Printed. The wrapped writer supplies its encoding and
        // nothing else.
        Console.SetOut(new Recorder(Console.Out));
        GameLoop.FastClock = true;
        new EntryPoint().Initialize();
        Functions.StandInSetOnDuty(true);
        // Mark 0 is used because nothing was printed before this point. The plug-in counts as
        // ready once this controller reports itself initialised.
        RunUntilPrinted(0, "Initialized: AmbientUnderInfluenceController.");
    }

    /// <summary>Everything printed from <paramref name="mark"/> on.</summary>
    internal static string PrintedSince(int mark)
    {
        lock (Printed) return Printed.ToString(mark, Printed.Length - mark);
    }

    internal static int Mark
    {
        get { lock (Printed) return Printed.Length; }
    }

    /// <summary>Runs frames until the text is printed (after <paramref name="mark"/>) or the frames run out.</summary>
    internal static bool RunUntilPrinted(int mark, string text, int maxFrames = 600) =>
        GameLoop.RunUntil(() => PrintedSince(mark).Contains(text), maxFrames);

    /// <summary>Presses a key for one frame while holding the modifiers, then runs a few frames.</summary>
    internal static void Press(System.Windows.Forms.Keys key, params System.Windows.Forms.Keys[] modifiers)
    {
        foreach (var modifier in modifiers) GameLoop.SetKey(modifier, true);
        GameLoop.PressKey(key);
        GameLoop.RunFrames(3);
        // The modifiers are released only after the three frames, so they are held the whole time
        // the key is handled.
        foreach (var modifier in modifiers) GameLoop.SetKey(modifier, false);
    }

    /// <summary>Spawns a ped <paramref name="distance"/> metres in front of the player, facing the player.</summary>
    internal static Ped SpawnPedInFront(string model = "a_m_y_business_01", float distance = 2f)
    {
        Ped player = Game.LocalPlayer.Character;
        return new Ped(model, player.Position + player.ForwardVector * distance, player.Heading + 180f);
    }

    /// <summary>Closes every menu the test left open: Back, as the player closes them (the plug-in clears its submenus then),
    /// and what Back leaves open is hidden.</summary>
    internal static void CloseMenus()
    {
        // Capped at ten presses so a menu that Back never closes cannot loop forever.
        for (int i = 0; i < 10 && RAGENativeUI.UIMenu.IsAnyMenuVisible; i++) Press(System.Windows.Forms.Keys.Back);
        PolicingRedefined.Engine.UI.MenuController.MenuPool.CloseAllMenus();
        GameLoop.RunFrames(2);
    }

    private static string FindRepoRoot()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (dir != null && !File.Exists(Path.Combine(dir, "PolicingRedefined.sln"))) dir = Path.GetDirectoryName(dir);
        return dir ?? throw new DirectoryNotFoundException("PolicingRedefined.sln");
    }

    private sealed class Recorder : TextWriter
    {
        private readonly TextWriter _inner;

        internal Recorder(TextWriter inner) => _inner = inner;

        public override Encoding Encoding => _inner.Encoding;

        public override void Write(char value)
        {
            // Writes take the same lock as Mark and PrintedSince, so readers never see a
            // half-appended string.
            lock (Printed) Printed.Append(value);
        }

        public override void Write(string value)
        {
            lock (Printed) Printed.Append(value);
        }

        public override void WriteLine(string value)
        {
            // A plain '\n' is appended rather than Environment.NewLine, so expected multi-line
            // text in the tests uses '\n'.
            lock (Printed) Printed.Append(value).Append('\n');
        }
    }
}

[CollectionDefinition("Plugin")]
public sealed class PluginCollection : ICollectionFixture<PluginFixture>
{
}
