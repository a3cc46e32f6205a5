// Stand-in for RagePluginHook's Rage API: calls of game natives, answered from the stand-in's world and state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Rage.StandIn;

namespace Rage.Native;

/// <summary>
/// Stands in for the native-call API by looking each native up in a table of C# handlers, keyed by
/// name or hash and filled by the static constructor; no call reaches a real game. Calls come
/// through the dynamic Natives object or through CallByName and CallByHash, and all of them end in
/// Call, which converts the handler's result to the requested type. Handlers share one State
/// dictionary, keyed by an owner and a text key, so a setter native stores a value that its paired
/// getter reads back. Separate tables hold loaded dictionaries, synchronized scenes and queued
/// script events, and scenes, headshots and speed zones all take their handles from one shared
/// counter.
/// </summary>
public static class NativeFunction
{
    private static readonly Dictionary<string, Func<object[], object>> Handlers = new();
    private static readonly Dictionary<(object, string), object> State = new();
    private static readonly HashSet<string> LoadedDictionaries = new(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<int, (long Start, float Phase)> Scenes = new();
    private static readonly List<(int Group, int Id, int[] Data)> Events = new();

    // The game's weapon groups (GET_WEAPONTYPE_GROUP), by weapon name.
    private static readonly Dictionary<uint, uint> WeaponGroups = new[]
    {
        ("MELEE", "KNIFE NIGHTSTICK HAMMER BAT CROWBAR GOLFCLUB BOTTLE DAGGER HATCHET KNUCKLE MACHETE FLASHLIGHT SWITCHBLADE BATTLEAXE"),
        ("PISTOL", "PISTOL COMBATPISTOL APPISTOL PISTOL50 SNSPISTOL HEAVYPISTOL VINTAGEPISTOL REVOLVER"),
        ("SMG", "MICROSMG SMG ASSAULTSMG COMBATPDW"),
        ("RIFLE", "ASSAULTRIFLE CARBINERIFLE ADVANCEDRIFLE SPECIALCARBINE BULLPUPRIFLE"),
        ("MG", "MG COMBATMG"),
        ("SHOTGUN", "PUMPSHOTGUN SAWNOFFSHOTGUN ASSAULTSHOTGUN BULLPUPSHOTGUN"),
        ("SNIPER", "SNIPERRIFLE HEAVYSNIPER MARKSMANRIFLE"),
    }.SelectMany(g => g.Item2.Split(' ').Select(w => (Weapon: Game.GetHashKey("WEAPON_" + w), Group: Game.GetHashKey("GROUP_" + g.Item1))))
     .ToDictionary(w => w.Weapon, w => w.Group);
    private static int _lastHandle;
    private const float CameraPitch = -10f;

    /// <summary><c>NativeFunction.Natives.NAME(args)</c> and <c>NativeFunction.Natives.NAME&lt;T&gt;(args)</c>, NAME a name or <c>x</c> + the hash in hex.</summary>
    public static dynamic Natives { get; } = new NativeInvoker();

    static NativeFunction()
    {
        // Animation dictionaries.
        On("REQUESTANIMDICT", a => LoadedDictionaries.Add((string)a[0]));
        // A dictionary counts as loaded the moment it is requested, whereas the game loads it
        // asynchronously and HAS_ANIM_DICT_LOADED can stay false for some frames.
        On("HASANIMDICTLOADED", a => LoadedDictionaries.Contains((string)a[0]));

        // Entity animations: a ped's animation tasks, or what PLAY_ENTITY_ANIM started.
        On("x7FB218262B810701", a => Animations.Play(a[0] as Entity, (string)a[2], (string)a[1], Convert.ToBoolean(a[4]) ? -1 : Animations.DefaultDuration, Arg(a, 7, 0f)));
        On("x1F0B79228E461EC9", a => AnimationTaskOf(a[0], (string)a[1], (string)a[2]) != null || Animations.IsPlaying(a[0] as Entity, (string)a[1], (string)a[2]));
        On("x346D81500D088F42", a => AnimationTaskOf(a[0], (string)a[1], (string)a[2])?.CurrentTimeRatio ?? Animations.CurrentTime(a[0] as Entity, (string)a[1], (string)a[2]));
        On("xEE08C992D238C5D1", a => Animations.Stop(a[0] as Entity));

        // Attachments: ATTACH_ENTITY_TO_ENTITY(_PHYSICALLY), DETACH_ENTITY, IS_ENTITY_ATTACHED_TO_ENTITY.
        On("x6B9BBD38AB0796DF", a => { ((Entity)a[0]).AttachTo((Entity)a[1], Convert.ToInt32(a[2]), (Vector3)a[3], default); return null; });
        On("xC3675780C92F90F9", a => { ((Entity)a[0]).AttachTo((Entity)a[1], 0, new Vector3(Convert.ToSingle(a[4]), Convert.ToSingle(a[5]), Convert.ToSingle(a[6])), default); return null; });
        On("x961AC54BF0613F5D", a => { (a[0] as Entity)?.Detach(); return null; });
        On("xEFBE71898A993728", a => a[0] is Entity e && e.AttachedTo == a[1] as Entity && e.AttachedTo != null);

        // Scenarios: TASK_START_SCENARIO_AT_POSITION, IS_PED_USING_SCENARIO, IS_PED_ACTIVE_IN_SCENARIO, IS_PED_USING_ANY_SCENARIO.
        On("xFA4EFC79F69D4F07", a => ((Ped)a[0]).Tasks.StartScenario((string)a[1], (Vector3)a[2], Convert.ToSingle(a[3]), Convert.ToInt32(a[4]), Convert.ToBoolean(a[6])));
        On("x1BF094736DD62C2E", a => a[0] is Ped p && string.Equals(p.Tasks.ScenarioKind?.Substring(9), (string)a[1], StringComparison.OrdinalIgnoreCase));
        On("xAA135F9482C82CC3", a => a[0] is Ped p && p.Tasks.ScenarioKind?.StartsWith("Scenario:") == true);
        On("x57AB4A3080F85143", a => a[0] is Ped p && p.Tasks.ScenarioKind != null);

        // Vehicle entry points: GET_ENTRY_POINT_POSITION (doors 0-3; none for bonnet and boot), TASK_OPEN_VEHICLE_DOOR,
        // IS_ENTRY_POINT_FOR_SEAT_CLEAR (no other vehicle on it).
        On("xC0572928C0ABFDA3", a => EntryPoint(a[0] as Vehicle, Convert.ToInt32(a[1])));
        On("x965791A9A488A062", a => ((Ped)a[0]).Tasks.EnterVehicle((Vehicle)a[1], Convert.ToInt32(a[2]), Convert.ToInt32(a[3]), Convert.ToSingle(a[4]), (EnterVehicleFlags)0x80000));
        On("x639431E895B9AA57", a => a[1] is Vehicle v && EntryPoint(v, Convert.ToInt32(a[2]) + 1) is var p && p != Vector3.Zero
            && !World.GetAllVehicles().Any(o => o != v && (o.Position - p).Length() < o.Model.Dimensions.X / 2f + 0.3f));

        // Synchronized scenes: the phase runs from 0 to 1 in Animations.DefaultDuration.
        On("x8C18E0F9080ADD73", a => NewScene());
        On("x734292F4F0ABF6D0", a => Scenes[Convert.ToInt32(a[0])] = (GameLoop.Now, Convert.ToSingle(a[1])));
        On("xE4A310B1D7FA73CC", a => ScenePhase(Convert.ToInt32(a[0])));

        // TASK_SCRIPTED_ANIMATION: the clips of the low, mid and high animation-data blocks, read at the game's offsets.
        On("x126EF75F1E17ABE5", a => PlayScripted(a[0] as Ped, a.Skip(1).Take(3).Where(b => b != null)));

        // Headshots (mugshots): ready once registered.
        On("x4462658788425076", a => Remember(a[0], "headshot", ++_lastHandle));
        On("xA0A9668F158129A2", a => State.ContainsKey((Convert.ToInt32(a[0]), "headshot-of")));
        On("x7085228842B13A67", a => State.ContainsKey((Convert.ToInt32(a[0]), "headshot-of")));
        On("xDB4EACD4AD0A5D6B", a => State.ContainsKey((Convert.ToInt32(a[0]), "headshot-of")) ? "headshot_" + a[0] : null);
        On("x96B1361D9B24C2FF", a => State.Remove((Convert.ToInt32(a[0]), "headshot-of")));

        // Values that a setter native writes and a getter native reads back.
        Pair("x1F2AA07F00B3217A", "x63677B051D57AF80", "modkit", 0);
        Pair("x57C51E6BAD752696", "x014AFE3CF5032BFA", "windowtint", -1);
        Pair("x1760FFA8AB074D66", "xD6DDF81493B69269", "canbedamaged", true);
        On("xFF41B4B141ED981C", a => State[(a[0], "combatfloat" + a[1])] = a[2]);
        On("x52DFF8A10508090A", a => Read(a[0], "combatfloat" + a[1], 0f));
        On("xEC6A202EE4960385", a => State[(a[0], "tyreburst" + a[1])] = true);
        On("xBA291848A0815CA9", a => Read(a[0], "tyreburst" + a[1], false));
        On("x7AD9E6CE657D69E3", a => State[(a[0], "windowdown" + a[1])] = true);
        On("x602E548F46E24D59", a => State[(a[0], "windowdown" + a[1])] = false);
        On("x46E571A0E20D01F1", a => !Read(a[0], "windowdown" + a[1], false));
        On("x2497C4717C8B881E", a => ((Vehicle)a[0]).IsEngineOn = Convert.ToBoolean(a[1]));
        On("xB5D45264751B7DF0", a => SetIndicator((Vehicle)a[0], Convert.ToInt32(a[1]) == 1 ? VehicleIndicatorLightsStatus.LeftOnly : VehicleIndicatorLightsStatus.RightOnly, Convert.ToBoolean(a[2])));
        On("xFC545A9F0626E3B6", a => ((Ped)a[0]).Tasks.FollowInVehicle((Vehicle)a[1], (Entity)a[2], Convert.ToSingle(a[5])));
        On("x6BAB9442830C7F53", a => State[(a[0], "doorstate")] = a[1]);
        On("x160AA1B32F6139B8", a => Read(a[0], "doorstate", 0));
        On("x6C8065A3B780185B", a => State[(a[0], "voice")] = Game.GetHashKey((string)a[1]));
        On("x9A53DED9921DE990", a => State[(a[0], "voice")] = Convert.ToUInt32(a[1]));
        On("x5E203DA2BA15D436", a => Read(a[0], "voice", 0u));
        On("x2CE544C68FB812A0", a => Remember("speedzone", "speedzone", ++_lastHandle));
        On("x1033371FC8E842A7", a => State.Remove((Convert.ToInt32(a[0]), "speedzone-of")));

        // The world: entities, relationships, player camera and input.
        On("x22AC59A870E6A669", a => a[0] is Vehicle v && v.IsSeatFree(Convert.ToInt32(a[1])));
        On("x475768A975D5AD17", a => a[0] is Ped p && p.Inventory.EquippedWeapon != null);
        On("x8DECB02F88F428BC", a => a[0] is Ped p && p.Inventory.Weapons.Contains(new WeaponAsset(Convert.ToUInt32(a[1]))));
        On("x14E56BC5B5DB6A19", a => a[0] is Ped p && p.Inventory.Weapons[new WeaponAsset(Convert.ToUInt32(a[1]))] is { } w ? w.Ammo = (short)Convert.ToInt32(a[2]) : null);
        On("x6DB47AA77FD94E09", a => ((Player)a[0]).RunSprintMultiplier = Convert.ToSingle(a[1]));
        On("xAE99FB955581844A", a => a[0] is Ped p ? p.RagdollUntil = GameLoop.Now + Convert.ToInt32(a[2]) : null);
        On("x1DD55701034110E5", a => a[0] is Entity e ? e.Position.Z : 0f);
        // FIND_SPAWN_COORDINATES_FOR_HELI: a point in the air some way behind the ped.
        On("x8DC9675797123522", a => a[0] is Ped p ? p.GetOffsetPosition(new Vector3(0f, -150f, 60f)) : Vector3.Zero);
        On("xD71649DB0A545AA3", a => a[0] is Ped p && a[1] is Ped o && IsHeadingTowards(p, o.Position, Convert.ToSingle(a[2])));
        On("xFCF37A457CB96DC0", a => a[0] is Ped p && IsHeadingTowards(p, (Vector3)a[1], Convert.ToSingle(a[2])));
        On("x51210CED3DA1C78A", a => a[0] is Entity e && IsInAngledArea(e.Position, (Vector3)a[1], (Vector3)a[2], Convert.ToSingle(a[3]), Convert.ToBoolean(a[5])));
        On("xEF29A16337FACADB", a => a[0] is Ped p ? new Ped(p.Model, p.Position, p.Heading) : null);
        On("x9E6B70061662AE5C", a => (int)new RelationshipGroup(Convert.ToUInt32(a[0])).GetRelationshipWith(new RelationshipGroup(Convert.ToUInt32(a[1]))));
        On("xEBA5AD3A0EAF7121", a => (int)((Ped)a[0]).RelationshipGroup.GetRelationshipWith(((Ped)a[1]).RelationshipGroup));
        On("x17FFC1B2BA35A494", a => a[0] is Entity e && a[1] is Entity o && (Touches(e, o) || Touches(o, e)));
        On("APPLY_FORCE_TO_ENTITY", a =>
        {
            if (a[0] is Entity e) e.ApplyForce(new Vector3(Convert.ToSingle(a[2]), Convert.ToSingle(a[3]), Convert.ToSingle(a[4])), default, true, false);
            return null;
        });
        On("x08F96CA6C551AD51", a => World.WeaponOfPickupType(Convert.ToUInt32(a[0])));
        On("xC3287EE3050FB74C", a => WeaponGroups.TryGetValue(Convert.ToUInt32(a[0]), out uint group) ? group : 0u);

        // Script events of this frame (0 AI, 1 network): count, id, and data as 8-byte slots read into the caller's structure.
        On("x5F92A689A06620AA", a => EventsOf(a[0]).Count);
        On("xD8F66A3A60C62153", a => EventsOf(a[0]).ElementAtOrDefault(Convert.ToInt32(a[1])).Id);
        On("x2902843FCD2B2D79", a => EventData(a));
        On("x16FFE42AB2D2DC59", a => a[0] is Ped p ? p.CauseOfDeath : 0u);
        On("x6A071245EB0D1882", a => a[0] is Ped p && a[1] is Entity e ? p.Tasks.GoToEntity(e, Convert.ToSingle(a[3]), Convert.ToSingle(a[4])) : null);
        On("xF166E48407BAC484", a => a[0] is Ped p && a[1] is Ped t ? p.Tasks.Combat(t) : null);
        // GET_IS_TASK_ACTIVE, from the ped's current task: 343 combat (TASK_COMBAT_PED, Tasks.FightAgainst), 0 hands up.
        On("xB0760331C7AA4155", a => a[0] is Ped p && p.Tasks.CurrentTask is { IsActive: true } t && Convert.ToInt32(a[1]) switch
        {
            343 => t.Kind is "TASK_COMBAT_PED" or "FightAgainst",
            0 => t.Kind == "PutHandsUp",
            _ => false,
        });
        On("x304AE42E357B8C7E", a => a[0] is Ped p && a[1] is Entity e ? p.Tasks.FollowToOffset(e, (Vector3)a[2], Convert.ToSingle(a[3]), Convert.ToSingle(a[5])) : null);
        On("x158BB33F920D360C", a => a[0] is Ped p ? p.Tasks.DriveTo("TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE", (Vector3)a[2], Convert.ToSingle(a[3]), Convert.ToSingle(a[5])) : null);
        // The gameplay camera looks where the player faces from the player's head, pitched down to the ground 4.6 m ahead.
        On("x14D6F5678D8F1B37", a => Game.LocalPlayer.Character.GetBonePosition(PedBoneId.Head));
        On("x837765A25378F0BB", a => new Vector3(CameraPitch, 0f, Game.LocalPlayer.Character.Heading));
        On("x3A6867B4845BEDA2", a => CameraPitch);
        On("xA571D46727E2B718", a => GameLoop.LastInputWasKeyboard);
        On("xB0034A223497FFCB", a => Game.IsPaused);
        // TASK_SYNCHRONIZED_SCENE: a ped in a vehicle is taken out of it to play the scene.
        On("xEEA929141F699854", a =>
        {
            if (a[0] is Ped p && p.CurrentVehicle != null) p.LeaveVehicleNow(false);
            return null;
        });
        // GET_ANIM_INITIAL_OFFSET_POSITION: animations start at the scene's origin (no clip offsets here).
        On("xBE22B26DD764C040", a => (Vector3)a[2]);
        // CLONE_PED_TO_TARGET: the target wears the source's clothes (components 0-11).
        On("x148B08C2D2ACB884", a =>
        {
            for (int i = 0; i < 12; i++)
            {
                ((Ped)a[0]).GetVariation(i, out int drawable, out int texture);
                ((Ped)a[1]).SetVariation(i, drawable, texture);
            }

            return null;
        });

        // No map: the ground is at z = 0 and there is a street wherever the position is.
        On("x8BDC7BFC57A81E76", a => Out(a, true, (1, 0f), (2, new Vector3(0f, 0f, 1f))));
        On("xFF071FB798B803B0", a => Out(a, true, (1, OnGround((Vector3)a[0])), (2, 0f)));
        On("xB61C8E878A4199CA", a => Out(a, true, (2, OnGround((Vector3)a[0]))));
        On("x16F46FB18C8009E4", a => Out(a, true, (2, OnGround((Vector3)a[0]))));
        On("x125BF4ABFC536B09", a => true);
        // Fires are burning entities.
        On("x352A9F6BCF90081F", a => ClosestFire(a));
        // Vehicle nodes: the nearest node is the position itself, a plain street (no junction) 5 m from its kerb.
        On("x45905BE8654AE067", a => Out(a, true, (3, OnGround((Vector3)a[0])), (4, ((Vector3)a[1] - (Vector3)a[0]).ToHeading())));
        On("x0568566ACBB5DEDC", a => Out(a, true, (1, 0), (2, 0)));
        On("xA0F8A7517A273C05", a => Out(a, true, (2, OnGround((Vector3)a[0]) + RightOf(Convert.ToSingle(a[1])) * 5f)));
        On("x6874E2190B0C1972", a => Out(a, true, (3, OnGround((Vector3)a[0] + Normalized((Vector3)a[1]) * Convert.ToSingle(a[2])))));

        // The map's one interior: the cells of the Mission Row police station, north of its jail doors.
        On("xB0F7F8663821D9C3", a => InteriorAt((Vector3)a[0]));
        On("x2107BA504071A6BB", a => a[0] is Entity e ? InteriorAt(e.Position) : 0u);

        // The player's waypoint: a blip at the position, replacing the previous one.
        On("xFE43368D2AA4F2FC", a => SetWaypoint(a[0] is Vector2 v ? new Vector3(v.X, v.Y, 0f) : new Vector3(Convert.ToSingle(a[0]), Convert.ToSingle(a[1]), 0f)));
    }

    internal static void RaiseEvent(int group, int id, params int[] data) => Events.Add((group, id, data));

    internal static void ClearEvents() => Events.Clear();

    private static List<(int Group, int Id, int[] Data)> EventsOf(object group) => Events.Where(e => e.Group == Convert.ToInt32(group)).ToList();

    private static bool EventData(object[] a)
    {
        int[] data = EventsOf(a[0]).ElementAtOrDefault(Convert.ToInt32(a[1])).Data;
        Type type = a[2]?.GetType();
        if (data == null || type == null) return false;
        int size = Marshal.SizeOf(type);
        IntPtr memory = Marshal.AllocHGlobal(size);
        try
        {
            for (int i = 0; i < size; i++) Marshal.WriteByte(memory, i, 0);
            for (int i = 0; i < data.Length && i * 8 + 4 <= size; i++) Marshal.WriteInt32(memory, i * 8, data[i]);
            a[2] = Marshal.PtrToStructure(memory, type);
        }
        finally
        {
            Marshal.FreeHGlobal(memory);
        }

        return true;
    }

    public static T CallByName<T>(string name, params object[] arguments) => (T)Call(name, arguments, typeof(T));

    public static void CallByName(string name, params object[] arguments) => Call(name, arguments, null);

    public static T CallByHash<T>(ulong hash, params object[] arguments) => (T)Call("x" + hash.ToString("X16"), arguments, typeof(T));

    public static void CallByHash(ulong hash, params object[] arguments) => Call("x" + hash.ToString("X16"), arguments, null);

    internal static object Call(string name, object[] arguments, Type returnType)
    {
        // A native with no handler here does nothing and gives the return type's default (null, 0
        // or false), whereas RagePluginHook runs the game's own native.
        object result = Handlers.TryGetValue(Key(name), out Func<object[], object> handler) ? handler(arguments) : null;
        return returnType == null || returnType == typeof(void) ? result : ConvertTo(result, returnType);
    }

    private static string Key(string name)
    {
        string hex = name.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? name.Substring(2)
            : name.StartsWith("x", StringComparison.OrdinalIgnoreCase) ? name.Substring(1) : null;
        return hex != null && ulong.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out ulong hash)
            ? "X" + hash.ToString("X16")
            : name.Replace("_", string.Empty).ToUpperInvariant();
    }

    private static void On(string name, Func<object[], object> handler) => Handlers[Key(name)] = handler;

    private static void Pair(string setter, string getter, string key, object initial)
    {
        On(setter, a => State[(a[0], key)] = a[1]);
        On(getter, a => Read(a[0], key, initial));
    }

    private static VehicleIndicatorLightsStatus SetIndicator(Vehicle vehicle, VehicleIndicatorLightsStatus light, bool on) =>
        vehicle.IndicatorLightsStatus = on ? vehicle.IndicatorLightsStatus | light : vehicle.IndicatorLightsStatus & ~light;

    private static T Read<T>(object owner, string key, T initial) =>
        State.TryGetValue((owner, key), out object value) ? (T)ConvertTo(value, typeof(T)) : initial;

    private static int Remember(object owner, string key, int handle)
    {
        State[(handle, key + "-of")] = owner;
        return handle;
    }

    private static int NewScene()
    {
        Scenes[++_lastHandle] = (GameLoop.Now, 0f);
        return _lastHandle;
    }

    private static float ScenePhase(int scene) =>
        Scenes.TryGetValue(scene, out var s) ? Math.Min(1f, s.Phase + (GameLoop.Now - s.Start) / (float)Animations.DefaultDuration) : 0f;

    // Writes out-arguments (the binder copies them back to the caller's variables) and returns the result.
    private static object Out(object[] args, object result, params (int Index, object Value)[] outs)
    {
        foreach ((int index, object value) in outs)
        {
            if (index < args.Length)
            {
                args[index] = value;
            }
        }

        return result;
    }

    private static T Arg<T>(object[] args, int index, T fallback) =>
        index < args.Length && args[index] != null ? (T)ConvertTo(args[index], typeof(T)) : fallback;

    // The first clip plays as the ped's task, the others as entity animations.
    private static object PlayScripted(Ped ped, IEnumerable<object> blocks)
    {
        bool first = true;
        foreach (object block in blocks)
        {
            IntPtr data = Marshal.AllocHGlobal(Marshal.SizeOf(block));
            try
            {
                Marshal.StructureToPtr(block, data, false);
                string dictionary = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(data, 8)), clip = Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(data, 16));
                var flags = (AnimationFlags)Marshal.ReadInt32(data, 160);
                Marshal.DestroyStructure(data, block.GetType());
                if (ped == null || dictionary == null || clip == null) continue;
                if (first) ped.Tasks.PlayAnimation(new AnimationDictionary(dictionary), clip, 1f, flags);
                else Animations.Play(ped, dictionary, clip, (flags & AnimationFlags.Loop) != 0 ? -1 : Animations.DefaultDuration);
                first = false;
            }
            finally
            {
                Marshal.FreeHGlobal(data);
            }
        }

        return null;
    }

    private static AnimationTask AnimationTaskOf(object entity, string dictionary, string name) =>
        entity is Ped ped
            ? new[] { ped.Tasks.CurrentTask, ped.Tasks.CurrentSecondaryTask }.OfType<AnimationTask>().FirstOrDefault(t =>
                string.Equals(t.Dictionary?.Name, dictionary, StringComparison.OrdinalIgnoreCase)
                && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase) && t.IsPlaying)
            : null;

    // Half a metre outside a side door of the vehicle (0 driver, 1 front passenger, 2 and 3 rear).
    private static Vector3 EntryPoint(Vehicle vehicle, int door) =>
        vehicle != null && door >= 0 && door < 4 && door < vehicle.GetDoors().Length
            ? vehicle.GetOffsetPosition(new Vector3((door % 2 == 0 ? -1f : 1f) * (vehicle.Model.Dimensions.X / 2f + 0.5f), door < 2 ? 0.4f : -0.6f, 0f))
            : Vector3.Zero;
    // GET_CLOSEST_FIRE_POS: the burning entity nearest to the position.
    private static object ClosestFire(object[] args)
    {
        Vector3 from = (Vector3)args[1];
        Entity fire = World.GetAllEntities().Where(e => e.IsOnFire).OrderBy(e => (e.Position - from).Length()).FirstOrDefault();
        return fire == null ? false : Out(args, true, (0, fire.Position));
    }

    private static Vector3 RightOf(float heading) =>
        new((float)Math.Cos(heading * Math.PI / 180.0), (float)Math.Sin(heading * Math.PI / 180.0), 0f);

    private static Vector3 OnGround(Vector3 position) => new(position.X, position.Y, 0f);

    private static uint InteriorAt(Vector3 p) =>
        p.X is > 440f and < 490f && p.Y is > -1014.4f and < -975f && p.Z is > 20f and < 40f ? 137729u : 0u;

    private static Blip SetWaypoint(Vector3 position)
    {
        World.WaypointBlip?.Delete();
        return World.WaypointBlip = new Blip(position);
    }

    private static Vector3 Normalized(Vector3 v)
    {
        float length = (float)Math.Sqrt(v.X * v.X + v.Y * v.Y + v.Z * v.Z);
        return length > 0f ? new Vector3(v.X / length, v.Y / length, v.Z / length) : v;
    }

    // GTA headings: 0 faces north (+Y) and grow anticlockwise.
    private static bool IsHeadingTowards(Entity entity, Vector3 target, float tolerance)
    {
        float dx = target.X - entity.Position.X;
        float dy = target.Y - entity.Position.Y;
        if (dx == 0f && dy == 0f)
        {
            return true;
        }

        double toTarget = new Vector3(dx, dy, 0f).ToHeading();
        double difference = Math.Abs(((toTarget - entity.Heading) % 360.0 + 540.0) % 360.0 - 180.0);
        return difference <= tolerance;
    }

    // Whether a corner of the first entity's box is in (or within 10 cm of) the second's box.
    private static bool Touches(Entity first, Entity second)
    {
        Vector3 d = first.Model.Dimensions * 0.5f, o = second.Model.Dimensions * 0.5f;
        foreach (float x in new[] { -d.X, d.X })
        foreach (float y in new[] { -d.Y, d.Y })
        {
            Vector3 off = second.GetPositionOffset(first.GetOffsetPosition(new Vector3(x, y, 0f)));
            if (Math.Abs(off.X) <= o.X + 0.1f && Math.Abs(off.Y) <= o.Y + 0.1f) return true;
        }

        return false;
    }

    // The area is the box of the given width around the segment from first to second.
    private static bool IsInAngledArea(Vector3 position, Vector3 first, Vector3 second, float width, bool includeZ)
    {
        float ax = second.X - first.X, ay = second.Y - first.Y;
        float px = position.X - first.X, py = position.Y - first.Y;
        float lengthSquared = ax * ax + ay * ay;
        float along = lengthSquared > 0f ? (px * ax + py * ay) / lengthSquared : 0f;
        float across = lengthSquared > 0f ? Math.Abs(px * ay - py * ax) / (float)Math.Sqrt(lengthSquared) : (float)Math.Sqrt(px * px + py * py);
        bool inZ = !includeZ || (position.Z >= Math.Min(first.Z, second.Z) && position.Z <= Math.Max(first.Z, second.Z));
        return along >= 0f && along <= 1f && across <= width / 2f && inZ;
    }

    internal static object ConvertTo(object value, Type type)
    {
        if (value == null)
        {
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        if (type.IsInstanceOfType(value))
        {
            return value;
        }

        Type target = Nullable.GetUnderlyingType(type) ?? type;
        try
        {
            if (target.IsEnum)
            {
                return Enum.ToObject(target, Convert.ToInt64(value, CultureInfo.InvariantCulture));
            }

            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
            {
                return Convert.ChangeType(value is Enum ? Convert.ToInt64(value) : value, target, CultureInfo.InvariantCulture);
            }
        }
        catch (Exception e) when (e is InvalidCastException or OverflowException or FormatException)
        {
            // falls through to the default below
        }

        return type.IsValueType ? Activator.CreateInstance(type) : null;
    }

    private sealed class NativeInvoker : DynamicObject
    {
        private static readonly Dictionary<Type, Func<object, IEnumerable>> TypeArgumentReaders = new();

        public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
        {
            Type returnType = TypeArguments(binder).FirstOrDefault();
            result = Call(binder.Name, args, returnType);
            return true;
        }

        // The C# binder keeps the call's type arguments (Natives.NAME<T>) in a member named TypeArguments.
        private static IEnumerable<Type> TypeArguments(InvokeMemberBinder binder)
        {
            Func<object, IEnumerable> reader;
            lock (TypeArgumentReaders)
            {
                if (!TypeArgumentReaders.TryGetValue(binder.GetType(), out reader))
                {
                    reader = FindReader(binder.GetType());
                    TypeArgumentReaders[binder.GetType()] = reader;
                }
            }

            return reader?.Invoke(binder)?.OfType<Type>() ?? Enumerable.Empty<Type>();
        }

        private static Func<object, IEnumerable> FindReader(Type type)
        {
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo property = t.GetProperties(Flags).FirstOrDefault(p =>
                    p.Name.EndsWith("TypeArguments", StringComparison.OrdinalIgnoreCase) && typeof(IEnumerable).IsAssignableFrom(p.PropertyType));
                if (property != null)
                {
                    return o => (IEnumerable)property.GetValue(o);
                }

                FieldInfo field = t.GetFields(Flags).FirstOrDefault(f =>
                    f.Name.IndexOf("typeArguments", StringComparison.OrdinalIgnoreCase) >= 0 && typeof(IEnumerable).IsAssignableFrom(f.FieldType));
                if (field != null)
                {
                    return o => (IEnumerable)field.GetValue(o);
                }
            }

            return null;
        }
    }
}
