// Stand-in for GTA V with RagePluginHook and LSPDFR as host program: loads PolicingRedefined.dll as LSPDFR does,
// puts the player on duty, runs the game's frames and reads one command per line from standard input.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LSPD_First_Response.Mod.API;
using Rage;
using Rage.StandIn;

namespace Host;

internal static class Program
{
    private const string Usage = "commands: player X Y Z [heading] | enter #vehicle [seat] | ped MODEL X Y Z [heading] | vehicle MODEL X Y Z [heading] | " +
                                 "press KEY[+KEY] | hold KEY | release KEY (pad:BUTTON for controller buttons) | pullover #vehicle | damage #ped AMOUNT | kill #ped | wait MS | offduty";

    private static int Main(string[] args)
    {
        string pluginPath = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PolicingRedefined.dll");
        Type pluginType = Assembly.LoadFrom(pluginPath).GetTypes().First(t => typeof(Plugin).IsAssignableFrom(t) && !t.IsAbstract);
        Plugin plugin = (Plugin)Activator.CreateInstance(pluginType);
        plugin.Initialize();
        Console.WriteLine($"[host] loaded {pluginType.FullName}; {Usage}");

        Functions.StandInSetOnDuty(true);
        GameLoop.RunFor(1000);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            try
            {
                Run(words);
            }
            catch (Exception e) when (e is FormatException or ArgumentException or IndexOutOfRangeException or InvalidOperationException)
            {
                Console.WriteLine($"[host] cannot run '{line}': {e.Message}");
            }
        }

        plugin.Finally();
        Environment.Exit(0);
        return 0;
    }

    private static void Run(string[] w)
    {
        switch (w[0].ToLowerInvariant())
        {
            case "player":
                Game.LocalPlayer.Character.Position = Position(w, 1);
                if (w.Length > 4) Game.LocalPlayer.Character.Heading = Number(w[4]);
                break;
            case "enter":
                Game.LocalPlayer.Character.WarpIntoVehicle(Find<Vehicle>(w[1]), w.Length > 2 ? int.Parse(w[2]) : -1);
                break;
            case "ped":
                _ = new Ped(w[1], Position(w, 2), w.Length > 5 ? Number(w[5]) : 0f);
                break;
            case "vehicle":
                Vehicle vehicle = new(w[1], Position(w, 2), w.Length > 5 ? Number(w[5]) : 0f);
                new Ped("a_m_y_business_01", vehicle.Position, vehicle.Heading).WarpIntoVehicle(vehicle, -1);
                break;
            case "press":
                string[] keys = w[1].Split('+');
                foreach (string key in keys.Take(keys.Length - 1)) SetInput(key, true);
                Press(keys.Last());
                GameLoop.RunFrame();
                foreach (string key in keys.Take(keys.Length - 1)) SetInput(key, false);
                break;
            case "hold":
                SetInput(w[1], true);
                break;
            case "release":
                SetInput(w[1], false);
                break;
            case "pullover":
                Functions.StandInStartPullover(Find<Vehicle>(w[1]));
                break;
            case "damage":
                Find<Ped>(w[1]).StandInDamage(Game.LocalPlayer.Character, 0, int.Parse(w[2]));
                break;
            case "kill":
                Ped ped = Find<Ped>(w[1]);
                ped.StandInDamage(Game.LocalPlayer.Character, 0, ped.Health);
                break;
            case "wait":
                GameLoop.RunFor(int.Parse(w[1]));
                return;
            case "offduty":
                Functions.StandInSetOnDuty(false);
                break;
            default:
                Console.WriteLine($"[host] unknown command '{w[0]}'; {Usage}");
                return;
        }

        GameLoop.RunFrames(3);
    }

    private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    private static Vector3 Position(string[] w, int start) => new(Number(w[start]), Number(w[start + 1]), Number(w[start + 2]));

    private static T Find<T>(string id) where T : Entity =>
        World.GetAllPeds().Cast<Entity>().Concat(World.GetAllVehicles()).OfType<T>().FirstOrDefault(e => e.Handle.Value == uint.Parse(id.TrimStart('#'))) ??
        throw new ArgumentException($"no {typeof(T).Name.ToLowerInvariant()} {id}");

    private static void SetInput(string name, bool down)
    {
        if (name.StartsWith("pad:")) GameLoop.SetButton(Enum<ControllerButtons>(name.Substring(4)), down);
        else GameLoop.SetKey(Enum<Keys>(name), down);
    }

    private static void Press(string name)
    {
        if (name.StartsWith("pad:")) GameLoop.PressButton(Enum<ControllerButtons>(name.Substring(4)));
        else GameLoop.PressKey(Enum<Keys>(name));
    }

    private static T Enum<T>(string name) where T : struct => (T)System.Enum.Parse(typeof(T), name, true);
}
