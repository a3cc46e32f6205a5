// Stand-in for GTA V with RagePluginHook and LSPDFR as host program: loads PolicingRedefined.dll as LSPDFR does,
// puts the player on duty, runs the game's frames and reads one command per line from standard input. As under RagePluginHook,
// the plug-in runs in an app domain of its own, unloaded at `unload` or at the end of input (raising its DomainUnload).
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
                                 "seat #ped #vehicle [seat] | press KEY[+KEY] | hold KEY | release KEY (pad:BUTTON for controller buttons) | pullover #vehicle | " +
                                 "pursuit #ped [#ped...] | pedstop #ped | arrest #ped | damage #ped AMOUNT [WEAPON] | kill #ped [WEAPON] | aim [#entity] | " +
                                 "weapon WEAPON [ammo] | shoot on|off | fire #entity | drop WEAPON X Y Z | speed M/S [#entity] | state [#entity] | wait MS | offduty | unload";

    private static int Main(string[] args)
    {
        AppDomain domain = AppDomain.CreateDomain("PolicingRedefined");
        domain.SetData("plugin", args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PolicingRedefined.dll"));
        domain.DoCallBack(Session);
        AppDomain.Unload(domain);
        Environment.Exit(0);
        return 0;
    }

    // Runs in the plug-in's app domain until the input ends or says `unload`.
    private static void Session()
    {
        string pluginPath = (string)AppDomain.CurrentDomain.GetData("plugin");
        Type pluginType = Assembly.LoadFrom(pluginPath).GetTypes().First(t => typeof(Plugin).IsAssignableFrom(t) && !t.IsAbstract);
        Plugin plugin = (Plugin)Activator.CreateInstance(pluginType);
        plugin.Initialize();
        Console.WriteLine($"[host] loaded {pluginType.FullName}; {Usage}");

        Functions.StandInSetOnDuty(true);
        GameLoop.RunFor(1000);

        string line;
        while ((line = Console.ReadLine()) != null && !line.Trim().Equals("unload", StringComparison.OrdinalIgnoreCase))
        {
            string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) continue;
            // A bad argument, an unparsable number or an unknown entity id is reported and the
            // loop goes on; any other exception leaves Session at once, so plugin.Finally is not
            // called.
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
            case "seat":
                Find<Ped>(w[1]).WarpIntoVehicle(Find<Vehicle>(w[2]), w.Length > 3 ? int.Parse(w[3]) : 0);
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
            case "pursuit":
                LHandle pursuit = Functions.CreatePursuit();
                Functions.SetPursuitIsActiveForPlayer(pursuit, true);
                foreach (string id in w.Skip(1)) Functions.AddPedToPursuit(pursuit, Find<Ped>(id));
                break;
            case "pedstop":
                Functions.SetPedAsStopped(Find<Ped>(w[1]), true);
                break;
            case "arrest":
                Functions.StartPedArrestPed(Game.LocalPlayer.Character, Find<Ped>(w[1]), false);
                break;
            case "damage":
                Find<Ped>(w[1]).StandInDamage(Game.LocalPlayer.Character, w.Length > 3 ? Game.GetHashKey(w[3]) : 0, int.Parse(w[2]));
                break;
            case "kill":
                Ped ped = Find<Ped>(w[1]);
                // `kill` deals exactly the ped's current health as damage; when no weapon is
                // named, both `damage` and `kill` pass weapon hash 0.
                ped.StandInDamage(Game.LocalPlayer.Character, w.Length > 2 ? Game.GetHashKey(w[2]) : 0, ped.Health);
                break;
            case "aim":
                Game.LocalPlayer.FreeAimingTarget = w.Length > 1 ? Find<Entity>(w[1]) : null;
                Game.LocalPlayer.IsFreeAiming = w.Length > 1;
                break;
            case "weapon":
                (Game.LocalPlayer.Character.Inventory.GiveNewWeapon(w[1], 0, true) ?? throw new ArgumentException($"no weapon {w[1]}")).Ammo = w.Length > 2 ? short.Parse(w[2]) : (short)100;
                break;
            case "shoot":
                Game.LocalPlayer.Character.IsShooting = w[1] == "on";
                break;
            case "fire":
                Find<Entity>(w[1]).IsOnFire = true;
                break;
            case "drop":
                World.StandInDropWeapon(w[1], Position(w, 2));
                break;
            case "speed":
                (w.Length > 2 ? Find<Entity>(w[2]) : Game.LocalPlayer.Character).Speed = Number(w[1]);
                break;
            case "state":
                Entity e = w.Length > 1 ? Find<Entity>(w[1]) : Game.LocalPlayer.Character;
                Ped p = e as Ped;
                Console.WriteLine($"[state] {e} at {e.Position} velocity {e.Velocity} health {e.Health}/{e.MaxHealth}{(e.IsOnFire ? " on fire" : "")}" + (p == null ? "" :
                    $"{(p.CurrentVehicle != null ? $" in {p.CurrentVehicle} seat {p.SeatIndex}" : "")}{(p.IsRagdoll ? " ragdoll" : "")}{(p.IsShooting ? " shooting" : "")} armour {p.Armor}" +
                    $"{(p.IsPlayer ? $" sprint x{Game.LocalPlayer.RunSprintMultiplier}" : "")} weapons: " +
                    string.Join(", ", p.Inventory.Weapons.Select(x => $"{x.Asset} {x.Ammo}{(x == p.Inventory.EquippedWeapon ? " (in hand)" : "")}"))));
                return;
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

        // Unlike the game, whose frames run on their own, time here moves only when the host runs
        // frames: each command that breaks out of the switch is followed by three frames, while
        // `state`, `wait` and unknown commands return before this, so reading state never advances
        // time.
        GameLoop.RunFrames(3);
    }

    private static float Number(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    private static Vector3 Position(string[] w, int start) => new(Number(w[start]), Number(w[start + 1]), Number(w[start + 2]));

    /// <summary>
    /// Entity ids are handle values, written with or without a leading #; peds are searched before
    /// vehicles, and the first entity of type T with that handle is returned.
    /// </summary>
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
