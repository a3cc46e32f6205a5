// Stand-in for RagePluginHook's Rage API: the entity base class, handles and spatial interfaces.
namespace Rage;

using System;
using System.Collections.Generic;

public struct PoolHandle : IEquatable<PoolHandle>
{
    public readonly uint Value;

    public PoolHandle(uint value) => Value = value;

    public static implicit operator uint(PoolHandle h) => h.Value;
    public static implicit operator PoolHandle(uint v) => new(v);
    public static explicit operator int(PoolHandle h) => (int)h.Value;
    public static bool operator ==(PoolHandle a, PoolHandle b) => a.Value == b.Value;
    public static bool operator !=(PoolHandle a, PoolHandle b) => a.Value != b.Value;
    public bool Equals(PoolHandle other) => Value == other.Value;
    public override bool Equals(object obj) => obj is PoolHandle h && h.Value == Value;
    public override int GetHashCode() => (int)Value;
    public override string ToString() => Value.ToString();
}

public interface IHandleable
{
    PoolHandle Handle { get; }
    bool IsValid();
}

public interface IDeletable
{
    void Delete();
}

public interface ISpatial
{
    Vector3 Position { get; set; }
    float DistanceTo(Vector3 position);
    float DistanceTo(ISpatial spatialObject);
    float DistanceTo2D(Vector3 position);
    float DistanceTo2D(ISpatial spatialObject);
    float TravelDistanceTo(Vector3 position);
    float TravelDistanceTo(ISpatial spatialObject);
}

public static class HandleableExtensions
{
    public static bool Exists(this IHandleable handleable) => handleable != null && handleable.IsValid();
}

/// <summary>Base of every world entity; the stand-in keeps its state in fields and registers it in <see cref="World"/>.</summary>
public abstract class Entity : IHandleable, ISpatial, IDeletable
{
    private static uint _nextHandle = 1;
    private Vector3 _position;
    private int _health = 200;
    private Entity _attachedTo;
    private Vector3 _attachOffset;
    private bool _deleted;
    private float _heading;
    private Vector3 _velocity;
    private bool _onFire;

    protected Entity(Model model, Vector3 position, float heading)
    {
        Model = model;
        _position = position;
        Heading = heading;
        Handle = new PoolHandle(_nextHandle++);
        World.Register(this);
    }

    public PoolHandle Handle { get; }
    public Model Model { get; }

    public Vector3 Position
    {
        get
        {
            Update();
            return _attachedTo != null && _attachedTo.IsValid() ? _attachedTo.GetOffsetPosition(_attachOffset) : _position;
        }
        set
        {
            // As SET_ENTITY_COORDS does, moving a ped takes it out of its vehicle.
            if (this is Ped ped) ped.LeaveVehicleNow(true);
            _position = value;
        }
    }

    /// <summary>Heading in degrees, 0 = north, counter-clockwise.</summary>
    public float Heading
    {
        get => _heading;
        set => _heading = (value % 360f + 360f) % 360f;
    }

    public Rotator Rotation
    {
        // Pitch and roll are always 0 here because only the heading is stored, whereas in
        // RagePluginHook the rotation comes from the game with all three angles.
        get => new(0f, 0f, Heading);
        set => Heading = value.Yaw;
    }

    public Quaternion Orientation
    {
        get => Rotation.ToQuaternion();
        set => Rotation = value.ToRotation();
    }

    /// <summary>An attached entity (a ped in a vehicle) moves with the entity it is attached to.</summary>
    public Vector3 Velocity
    {
        get => _attachedTo != null && _attachedTo.IsValid() ? _attachedTo.Velocity : _velocity;
        set => _velocity = value;
    }

    public float Speed { get => Velocity.Length(); set => Velocity = ForwardVector * value; }
    public bool IsPersistent { get; set; }
    public bool IsVisible { get; set; } = true;
    public bool IsCollisionEnabled { get; set; } = true;
    public bool IsPositionFrozen { get; set; }
    public bool IsInvincible { get; set; }
    public int Alpha { get; set; } = 255;
    public bool NeedsCollision { get; set; }

    public int MaxHealth { get; set; } = 200;

    public int Health
    {
        get => _health;
        set
        {
            _health = Math.Max(0, value);
            if (_health > MaxHealth) MaxHealth = _health;
        }
    }

    public virtual bool IsDead => Health <= 0;
    public bool IsAlive => !IsDead;

    public Vector3 ForwardVector
    {
        get
        {
            double r = Heading * Math.PI / 180.0;
            return new Vector3((float)-Math.Sin(r), (float)Math.Cos(r), 0f);
        }
    }

    public Vector3 RightVector
    {
        get
        {
            double r = Heading * Math.PI / 180.0;
            return new Vector3((float)Math.Cos(r), (float)Math.Sin(r), 0f);
        }
    }

    private static Vector3 UpVector => new(0f, 0f, 1f);
    public Vector3 Direction => ForwardVector;

    public float Length => Model.Dimensions.Y;
    public float Width => Model.Dimensions.X;
    public float Height => Model.Dimensions.Z;

    public Vector3 FrontPosition => GetOffsetPositionFront(Model.Dimensions.Y / 2f);
    public Vector3 RearPosition => GetOffsetPositionFront(-Model.Dimensions.Y / 2f);
    public Vector3 LeftPosition => GetOffsetPositionRight(-Model.Dimensions.X / 2f);
    public Vector3 RightPosition => GetOffsetPositionRight(Model.Dimensions.X / 2f);
    public Vector3 AbovePosition => GetOffsetPosition(new Vector3(0f, 0f, Model.Dimensions.Z / 2f));

    /// <summary>Position relative to the entity (X right, Y forward, Z up) converted to a world position.</summary>
    public Vector3 GetOffsetPosition(Vector3 offset) =>
        Position + RightVector * offset.X + ForwardVector * offset.Y + UpVector * offset.Z;

    public Vector3 GetOffsetPositionFront(float offset) => GetOffsetPosition(new Vector3(0f, offset, 0f));
    public Vector3 GetOffsetPositionRight(float offset) => GetOffsetPosition(new Vector3(offset, 0f, 0f));

    /// <summary>World position converted to an offset relative to the entity.</summary>
    public Vector3 GetPositionOffset(Vector3 worldPosition)
    {
        Vector3 d = worldPosition - Position;
        return new Vector3(Dot(d, RightVector), Dot(d, ForwardVector), d.Z);
    }

    private static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

    public float DistanceTo(Vector3 position) => (Position - position).Length();
    public float DistanceTo(ISpatial spatialObject) => DistanceTo(spatialObject.Position);
    public float DistanceTo2D(Vector3 position)
    {
        Vector3 p = Position;
        float dx = p.X - position.X, dy = p.Y - position.Y;
        return (float)Math.Sqrt(dx * dx + dy * dy);
    }
    public float DistanceTo2D(ISpatial spatialObject) => DistanceTo2D(spatialObject.Position);
    /// <summary>
    /// Here this is the straight-line distance, whereas RagePluginHook asks the game for the
    /// distance along a travel route.
    /// </summary>
    public float TravelDistanceTo(Vector3 position) => DistanceTo(position);
    public float TravelDistanceTo(ISpatial spatialObject) => DistanceTo(spatialObject.Position);

    /// <summary>
    /// This stub ignores the bone index and the rotation and measures the offset from the entity
    /// centre, while RagePluginHook attaches at the given bone with the given rotation.
    /// </summary>
    public void AttachTo(Entity entity, int boneIndex, Vector3 offset, Rotator rotation)
    {
        // An entity can't end up attached to itself through a chain of attachments.
        for (Entity e = entity; e != null; e = e._attachedTo)
        {
            if (e == this) return;
        }

        _attachedTo = entity;
        _attachOffset = offset;
    }

    internal Entity AttachedTo => _attachedTo != null && _attachedTo.IsValid() ? _attachedTo : null;

    public void Detach()
    {
        if (_attachedTo == null) return;
        _position = Position;
        _attachedTo = null;
    }

    /// <summary>
    /// This stub adds the force straight to the velocity and ignores the offset and both relative
    /// flags, while RagePluginHook applies a physics force through the game.
    /// </summary>
    public void ApplyForce(Vector3 force, Vector3 offset, bool isOffsetRelative, bool isForceRelative) =>
        Velocity += force;

    public virtual bool IsValid() => !_deleted;

    public virtual void Delete()
    {
        if (_deleted) return;
        _deleted = true;
        World.Unregister(this);
        foreach (Blip blip in World.BlipsAttachedTo(this))
            blip.Delete();
    }

    public void Dismiss() => IsPersistent = false;

    /// <summary>Bone names the entity has, in bone-index order; each gives an offset from the entity centre.</summary>
    protected virtual string[] BoneNames => new[] { "BODYSHELL", "chassis" };

    protected virtual Vector3 BoneOffset(string boneName) => default;

    public bool HasBone(string boneName) => GetBoneIndex(boneName) >= 0;

    /// <summary>
    /// This searches only the stub's fixed bone-name list, so any other name gives -1, while
    /// RagePluginHook looks the bone up in the entity's model.
    /// </summary>
    public int GetBoneIndex(string boneName) =>
        Array.FindIndex(BoneNames, n => string.Equals(n, boneName, StringComparison.OrdinalIgnoreCase));

    public Vector3 GetBonePosition(string boneName) => HasBone(boneName) ? GetOffsetPosition(BoneOffset(boneName.ToLowerInvariant())) : Position;

    public virtual Vector3 GetBonePosition(int boneIndex) =>
        boneIndex >= 0 && boneIndex < BoneNames.Length ? GetBonePosition(BoneNames[boneIndex]) : Position;

    /// <summary>Prints when the entity catches fire and when its fire goes out.</summary>
    public bool IsOnFire
    {
        get => _onFire;
        set
        {
            if (_onFire != value) Console.WriteLine($"[fire] {this} {(value ? "is on fire" : "fire put out")}");
            _onFire = value;
        }
    }

    /// <summary>The stand-in has no game memory: always <see cref="IntPtr.Zero"/>.</summary>
    public IntPtr MemoryAddress => IntPtr.Zero;

    /// <summary>Entities convert to true while they exist, as in <c>if (ped.CurrentVehicle)</c>.</summary>
    public static implicit operator bool(Entity entity) => entity != null && entity.IsValid();

    /// <summary>Lets the entity advance state that depends on time (tasks); called when its position is read.</summary>
    protected virtual void Update()
    {
    }

    public override string ToString() => $"{GetType().Name}({Handle}, {Model.Name})";
}
