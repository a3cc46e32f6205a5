// Stand-in for RagePluginHook's Rage API: calls of game natives, answered from the stand-in's world and state.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Rage.StandIn;

namespace Rage.Native;

public static class NativeFunction
{
    private static readonly Dictionary<string, Func<object[], object>> Handlers = new();
    private static readonly Dictionary<(object, string), object> State = new();
    private static readonly HashSet<string> LoadedDictionaries = new(StringComparer.OrdinalIgnoreCase);
    private static readonly Dictionary<int, (long Start, float Phase)> Scenes = new();
    private static int _lastHandle;

    /// <summary><c>NativeFunction.Natives.NAME(args)</c> and <c>NativeFunction.Natives.NAME&lt;T&gt;(args)</c>, NAME a name or <c>x</c> + the hash in hex.</summary>
    public static dynamic Natives { get; } = new NativeInvoker();

    static NativeFunction()
    {
        // Animation dictionaries.
        On("REQUESTANIMDICT", a => LoadedDictionaries.Add((string)a[0]));
        On("HASANIMDICTLOADED", a => LoadedDictionaries.Contains((string)a[0]));

        // Entity animations: a ped's animation tasks, or what PLAY_ENTITY_ANIM started.
        On("x7FB218262B810701", a => Animations.Play(a[0] as Entity, (string)a[2], (string)a[1], Convert.ToBoolean(a[4]) ? -1 : Animations.DefaultDuration, Arg(a, 7, 0f)));
        On("x1F0B79228E461EC9", a => AnimationTaskOf(a[0], (string)a[1], (string)a[2]) != null || Animations.IsPlaying(a[0] as Entity, (string)a[1], (string)a[2]));
        On("x346D81500D088F42", a => AnimationTaskOf(a[0], (string)a[1], (string)a[2])?.CurrentTimeRatio ?? Animations.CurrentTime(a[0] as Entity, (string)a[1], (string)a[2]));
        On("xEE08C992D238C5D1", a => Animations.Stop(a[0] as Entity));

        // Synchronized scenes: the phase runs from 0 to 1 in Animations.DefaultDuration.
        On("x8C18E0F9080ADD73", a => NewScene());
        On("x734292F4F0ABF6D0", a => Scenes[Convert.ToInt32(a[0])] = (GameLoop.Now, Convert.ToSingle(a[1])));
        On("xE4A310B1D7FA73CC", a => ScenePhase(Convert.ToInt32(a[0])));

        // Headshots (mugshots): ready once registered.
        On("x4462658788425076", a => Remember(a[0], "headshot", ++_lastHandle));
        On("xA0A9668F158129A2", a => State.ContainsKey((Convert.ToInt32(a[0]), "headshot-of")));
        On("x7085228842B13A67", a => State.ContainsKey((Convert.ToInt32(a[0]), "headshot-of")));
        On("xDB4EACD4AD0A5D6B", a => State.ContainsKey((Convert.ToInt32(a[0]), "headshot-of")) ? "headshot_" + a[0] : null);
        On("x96B1361D9B24C2FF", a => State.Remove((Convert.ToInt32(a[0]), "headshot-of")));

        // Values that a setter native writes and a getter native reads back.
        Pair("x1F2AA07F00B3217A", "x6325D1A044AE510D", "modkit", 0);
        Pair("x57C51E6BAD752696", "x0EE21293DAD47C95", "windowtint", -1);
        Pair("x1760FFA8AB074D66", "xD95CC5D2AB15A09F", "canbedamaged", true);
        On("xFF41B4B141ED981C", a => State[(a[0], "combatfloat" + a[1])] = a[2]);
        On("x52DFF8A10508090A", a => Read(a[0], "combatfloat" + a[1], 0f));
        On("xEC6A202EE4960385", a => State[(a[0], "tyreburst" + a[1])] = true);
        On("xBA291848A0815CA9", a => Read(a[0], "tyreburst" + a[1], false));
        On("x7AD9E6CE657D69E3", a => State[(a[0], "windowdown" + a[1])] = true);
        On("x602E548F46E24D59", a => State[(a[0], "windowdown" + a[1])] = false);
        On("x46E571A0E20D01F1", a => !Read(a[0], "windowdown" + a[1], false));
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
        On("x1DD55701034110E5", a => a[0] is Entity e ? e.Position.Z : 0f);
        On("xD71649DB0A545AA3", a => a[0] is Ped p && a[1] is Ped o && IsHeadingTowards(p, o.Position, Convert.ToSingle(a[2])));
        On("xFCF37A457CB96DC0", a => a[0] is Ped p && IsHeadingTowards(p, (Vector3)a[1], Convert.ToSingle(a[2])));
        On("x51210CED3DA1C78A", a => a[0] is Entity e && IsInAngledArea(e.Position, (Vector3)a[1], (Vector3)a[2], Convert.ToSingle(a[3]), Convert.ToBoolean(a[5])));
        On("xEF29A16337FACADB", a => a[0] is Ped p ? new Ped(p.Model, p.Position, p.Heading) : null);
        On("x9E6B70061662AE5C", a => (int)new RelationshipGroup(Convert.ToUInt32(a[0])).GetRelationshipWith(new RelationshipGroup(Convert.ToUInt32(a[1]))));
        On("xEBA5AD3A0EAF7121", a => (int)((Ped)a[0]).RelationshipGroup.GetRelationshipWith(((Ped)a[1]).RelationshipGroup));
        On("x6A071245EB0D1882", a => a[0] is Ped p && a[1] is Entity e ? p.Tasks.GoToEntity(e, Convert.ToSingle(a[3]), Convert.ToSingle(a[4])) : null);
        On("x158BB33F920D360C", a => a[0] is Ped p ? p.Tasks.DriveTo("TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE", (Vector3)a[2], Convert.ToSingle(a[3]), Convert.ToSingle(a[5])) : null);
        On("x14D6F5678D8F1B37", a => Game.LocalPlayer.Character.Position);
        On("x837765A25378F0BB", a => new Vector3(0f, 0f, Game.LocalPlayer.Character.Heading));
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
        On("x6874E2190B0C1972", a => Out(a, true, (3, OnGround((Vector3)a[0] + Normalized((Vector3)a[1]) * Convert.ToSingle(a[2])))));
    }

    public static T CallByName<T>(string name, params object[] arguments) => (T)Call(name, arguments, typeof(T));

    public static void CallByName(string name, params object[] arguments) => Call(name, arguments, null);

    public static T CallByHash<T>(ulong hash, params object[] arguments) => (T)Call("x" + hash.ToString("X16"), arguments, typeof(T));

    public static void CallByHash(ulong hash, params object[] arguments) => Call("x" + hash.ToString("X16"), arguments, null);

    internal static object Call(string name, object[] arguments, Type returnType)
    {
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

    private static AnimationTask AnimationTaskOf(object entity, string dictionary, string name) =>
        entity is Ped ped
            ? new[] { ped.Tasks.CurrentTask, ped.Tasks.CurrentSecondaryTask }.OfType<AnimationTask>().FirstOrDefault(t =>
                string.Equals(t.Dictionary?.Name, dictionary, StringComparison.OrdinalIgnoreCase)
                && string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase) && t.IsPlaying)
            : null;

    private static Vector3 OnGround(Vector3 position) => new(position.X, position.Y, 0f);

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

        double toTarget = Math.Atan2(-dx, dy) * 180.0 / Math.PI;
        double difference = Math.Abs(((toTarget - entity.Heading) % 360.0 + 540.0) % 360.0 - 180.0);
        return difference <= tolerance;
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
