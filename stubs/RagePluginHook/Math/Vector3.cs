// Stand-in for RagePluginHook's Rage API: a point or direction in GTA's world (X east, Y north, Z up).
using System;
using System.Globalization;

namespace Rage;

public struct Vector3 : IEquatable<Vector3>
{
    public float X;
    public float Y;
    public float Z;

    public Vector3(float x, float y, float z)
    {
        X = x;
        Y = y;
        Z = z;
    }

    public Vector3(Vector2 xy, float z) : this(xy.X, xy.Y, z)
    {
    }

    public static Vector3 Zero => new(0f, 0f, 0f);
    public static Vector3 WorldUp => new(0f, 0f, 1f);
    public static Vector3 WorldNorth => new(0f, 1f, 0f);
    public static Vector3 WorldSouth => new(0f, -1f, 0f);
    public static Vector3 WorldEast => new(1f, 0f, 0f);

    public float Length() => (float)Math.Sqrt(LengthSquared());

    public float LengthSquared() => X * X + Y * Y + Z * Z;

    /// <summary>This vector scaled to length 1; the zero vector stays zero.</summary>
    public Vector3 ToNormalized()
    {
        float length = Length();
        return length > 0f ? this / length : Zero;
    }

    /// <summary>GTA heading of this direction: degrees in [0, 360), 0 = north, counter-clockwise.</summary>
    public float ToHeading() => MathHelper.ConvertDirectionToHeading(this);

    /// <summary>Rotation (pitch, roll 0, yaw = heading) that points an entity's front along this direction.</summary>
    public Rotator ToRotator()
    {
        float pitch = MathHelper.ConvertRadiansToDegrees((float)Math.Atan2(Z, Math.Sqrt(X * X + Y * Y)));
        return new Rotator(pitch, 0f, ToHeading());
    }

    public Quaternion ToQuaternion() => ToRotator().ToQuaternion();

    public float DistanceTo(Vector3 position) => Distance(this, position);

    public float DistanceTo(ISpatial spatialObject) => Distance(this, spatialObject.Position);

    public float DistanceTo2D(Vector3 position) => Distance2D(this, position);

    public float DistanceTo2D(ISpatial spatialObject) => Distance2D(this, spatialObject.Position);

    /// <summary>Travel distance; with no road network in the stand-in it is the straight-line distance.</summary>
    public float TravelDistanceTo(Vector3 position) => Distance(this, position);

    public float TravelDistanceTo(ISpatial spatialObject) => Distance(this, spatialObject.Position);

    /// <summary>A random point on the horizontal circle of radius <paramref name="distance"/> around this one.</summary>
    public Vector3 Around2D(float distance)
    {
        float angle = MathHelper.GetRandomSingle(0f, 2f * (float)Math.PI);
        return new Vector3(X + distance * (float)Math.Cos(angle), Y + distance * (float)Math.Sin(angle), Z);
    }

    /// <summary>A random point around this one, at a horizontal distance between the two given.</summary>
    public Vector3 Around2D(float minDistance, float maxDistance) => Around2D(MathHelper.GetRandomSingle(minDistance, maxDistance));

    public static float Distance(Vector3 a, Vector3 b) => (a - b).Length();

    public static float DistanceSquared(Vector3 a, Vector3 b) => (a - b).LengthSquared();

    public static float DistanceSquared(Vector3 a, ISpatial b) => DistanceSquared(a, b.Position);

    public static float Distance2D(Vector3 a, Vector3 b)
    {
        float dx = a.X - b.X, dy = a.Y - b.Y;
        return (float)Math.Sqrt(dx * dx + dy * dy);
    }

    public static float Dot(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;

    public static Vector3 Cross(Vector3 a, Vector3 b) =>
        new(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);

    public static Vector3 Subtract(Vector3 a, Vector3 b) => a - b;

    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vector3 operator -(Vector3 v) => new(-v.X, -v.Y, -v.Z);
    public static Vector3 operator *(Vector3 v, float s) => new(v.X * s, v.Y * s, v.Z * s);
    public static Vector3 operator *(float s, Vector3 v) => v * s;
    public static Vector3 operator /(Vector3 v, float s) => new(v.X / s, v.Y / s, v.Z / s);
    public static bool operator ==(Vector3 a, Vector3 b) => a.Equals(b);
    public static bool operator !=(Vector3 a, Vector3 b) => !a.Equals(b);

    public bool Equals(Vector3 other) => X == other.X && Y == other.Y && Z == other.Z;
    public override bool Equals(object obj) => obj is Vector3 other && Equals(other);
    public override int GetHashCode() => (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();

    public override string ToString() =>
        string.Format(CultureInfo.InvariantCulture, "X:{0} Y:{1} Z:{2}", X + 0f, Y + 0f, Z + 0f);
}
