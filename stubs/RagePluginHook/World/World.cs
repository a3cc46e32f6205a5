// Stand-in for RagePluginHook's Rage API: the world, answering queries from the entities that exist (flat ground at z = 0).
namespace Rage;

using System;
using System.Collections.Generic;
using System.Linq;

public static class World
{
    private static readonly List<Entity> Entities = new();
    private static readonly List<Blip> Blips = new();
    private static readonly Dictionary<uint, (Vector3 position, float radius, float speed)> SpeedZones = new();
    private static uint _nextSpeedZone = 1;

    internal static void Register(Entity entity)
    {
        lock (Entities) Entities.Add(entity);
    }

    internal static void Unregister(Entity entity)
    {
        lock (Entities) Entities.Remove(entity);
    }

    internal static void Register(Blip blip)
    {
        lock (Blips) Blips.Add(blip);
    }

    internal static void Unregister(Blip blip)
    {
        lock (Blips) Blips.Remove(blip);
    }

    internal static List<Blip> BlipsAttachedTo(Entity entity)
    {
        lock (Blips) return Blips.Where(b => b.Entity == entity).ToList();
    }

    /// <summary>The blip of the player's waypoint: the stand-in has none unless one is set.</summary>
    public static Blip WaypointBlip { get; set; }

    internal static Entity[] GetAllEntities()
    {
        lock (Entities) return Entities.Where(e => e.IsValid()).ToArray();
    }

    public static Ped[] GetAllPeds() => GetAllEntities().OfType<Ped>().ToArray();
    public static Vehicle[] GetAllVehicles() => GetAllEntities().OfType<Vehicle>().ToArray();
    public static IEnumerable<Object> EnumerateObjects() => GetAllEntities().OfType<Object>();

    public static Blip GetWaypointBlip() => WaypointBlip != null && WaypointBlip.IsValid() ? WaypointBlip : null;

    /// <summary>Ground height below or above a position: the stand-in's ground is flat at z = 0.</summary>
    public static float? GetGroundZ(Vector3 position, bool ignoreWater, bool ignoreDistanceToWaterLevelCheck) => 0f;

    /// <summary>Every position is on a street in the stand-in, at ground level.</summary>
    public static Vector3 GetNextPositionOnStreet(Vector3 position) => new(position.X, position.Y, 0f);

    public static uint AddSpeedZone(Vector3 position, float radius, float speed)
    {
        uint id = _nextSpeedZone++;
        SpeedZones[id] = (position, radius, speed);
        return id;
    }

    public static bool RemoveSpeedZone(uint id) => SpeedZones.Remove(id);

    static World() => StandIn.GameLoop.FrameStarted += () =>
    {
        CollectPickups();
        ApplySpeedZones();
    };

    private static readonly List<Object> Pickups = new();
    private static readonly Dictionary<uint, uint> PickupWeapons = new();
    private static readonly List<Object> Collected = new();

    /// <summary>Stand-in hook (not in real Rage): a weapon lies on the ground as a pickup (PICKUP_ + its name), as when a ped drops it.</summary>
    public static Object StandInDropWeapon(string weaponName, Vector3 position)
    {
        var pickup = new Object(new Model("PICKUP_" + weaponName.ToUpperInvariant()), position, 0f);
        Pickups.Add(pickup);
        PickupWeapons[pickup.Model.Hash] = Game.GetHashKey(weaponName);
        return pickup;
    }

    internal static uint WeaponOfPickupType(uint pickupType) => PickupWeapons.TryGetValue(pickupType, out uint weapon) ? weapon : 0u;

    // The player on foot collects pickups within 1.5 m: the network event (166) of this frame tells it; the object goes the frame after.
    private static void CollectPickups()
    {
        Native.NativeFunction.ClearEvents();
        foreach (Object collected in Collected) collected.Delete();
        Collected.Clear();
        Ped player = Game.LocalPlayer.Character;
        if (Pickups.Count == 0 || player == null || !player.IsValid() || player.IsDead || !player.IsOnFoot) return;
        foreach (Object pickup in Pickups.Where(p => !p.IsValid() || p.DistanceTo(player) <= 1.5f).ToList())
        {
            Pickups.Remove(pickup);
            if (!pickup.IsValid()) continue;
            Collected.Add(pickup);
            Native.NativeFunction.RaiseEvent(1, 166, (int)pickup.Model.Hash, 1, 0, (int)pickup.Model.Hash, 0, 1, 0, (int)pickup.Handle.Value);
        }
    }

    // Each frame, vehicles driven by AI keep to the lowest speed of the zones they are in (the player's are not slowed).
    private static void ApplySpeedZones()
    {
        if (SpeedZones.Count == 0) return;
        var zones = SpeedZones.Values.ToList();
        foreach (Vehicle vehicle in GetAllVehicles())
        {
            if (vehicle.Driver == null || vehicle.Driver.IsPlayer) continue;
            foreach (var zone in zones)
                if (vehicle.DistanceTo(zone.position) <= zone.radius && vehicle.Speed > zone.speed) vehicle.Speed = zone.speed;
        }
    }

    private static bool Accepts(Entity e, TraceFlags flags) =>
        flags.HasFlag(TraceFlags.IntersectEverything)
        || (e is Ped && flags.HasFlag(TraceFlags.IntersectPeds))
        || (e is Vehicle && flags.HasFlag(TraceFlags.IntersectVehicles))
        || (e is Object && flags.HasFlag(TraceFlags.IntersectObjects));

    private static float Radius(Entity e)
    {
        Vector3 d = e.Model.Dimensions;
        return Math.Max(d.X, Math.Max(d.Y, d.Z)) / 2f;
    }

    /// <summary>The first entity whose bounding sphere the segment crosses, or the ground (z = 0) if the flags include the world.</summary>
    public static HitResult TraceLine(Vector3 start, Vector3 end, TraceFlags flags, params Entity[] ignoredEntities)
    {
        Vector3 dir = end - start;
        float length = dir.Length();
        HitResult best = default;
        float bestT = float.MaxValue;
        if (length > 0f)
        {
            foreach (Entity e in GetAllEntities())
            {
                if (!Accepts(e, flags) || (ignoredEntities != null && ignoredEntities.Contains(e))) continue;
                Vector3 c = e.Position;
                Vector3 sc = c - start;
                float t = Math.Max(0f, Math.Min(length, (sc.X * dir.X + sc.Y * dir.Y + sc.Z * dir.Z) / length));
                Vector3 closest = start + dir * (t / length);
                if ((c - closest).Length() <= Radius(e) && t < bestT)
                {
                    bestT = t;
                    best = new HitResult(true, closest, (closest - c) * (1f / Math.Max(0.001f, (closest - c).Length())), e);
                }
            }
            bool world = flags.HasFlag(TraceFlags.IntersectWorld) || flags.HasFlag(TraceFlags.IntersectEverything);
            if (world && start.Z > 0f != end.Z > 0f)
            {
                float t = start.Z / (start.Z - end.Z) * length;
                if (t < bestT) best = new HitResult(true, start + dir * (t / length), new Vector3(0f, 0f, 1f), null);
            }
        }
        return best;
    }

    /// <summary>The first entity (by distance from the centre) inside the box, judged by bounding spheres.</summary>
    public static HitResult TraceBox(Vector3 position, Quaternion orientation, Vector3 dimensions, TraceFlags flags, params Entity[] ignoredEntities)
    {
        float boxRadius = Math.Max(dimensions.X, Math.Max(dimensions.Y, dimensions.Z)) / 2f;
        Entity hit = GetAllEntities()
            .Where(e => Accepts(e, flags) && (ignoredEntities == null || !ignoredEntities.Contains(e)))
            .Where(e => e.DistanceTo(position) <= boxRadius + Radius(e))
            .OrderBy(e => e.DistanceTo(position))
            .FirstOrDefault();
        return hit == null ? default : new HitResult(true, hit.Position, new Vector3(0f, 0f, 1f), hit);
    }
}

public readonly struct HitResult
{
    public HitResult(bool hit, Vector3 hitPosition, Vector3 hitNormal, Entity hitEntity)
    {
        Hit = hit;
        HitPosition = hitPosition;
        HitNormal = hitNormal;
        HitEntity = hitEntity;
    }

    public bool Hit { get; }
    public Vector3 HitPosition { get; }
    public Vector3 HitNormal { get; }
    public Entity HitEntity { get; }
}
