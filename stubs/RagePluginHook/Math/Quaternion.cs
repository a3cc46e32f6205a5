// Stand-in for RagePluginHook's Rage API: a rotation quaternion (X, Y, Z vector part, W scalar part).
using System;
using System.Globalization;

namespace Rage;

public struct Quaternion : IEquatable<Quaternion>
{
    public float X;
    public float Y;
    public float Z;
    public float W;

    public Quaternion(float x, float y, float z, float w)
    {
        X = x;
        Y = y;
        Z = z;
        W = w;
    }

    public static Quaternion Identity => new(0f, 0f, 0f, 1f);

    /// <summary>Rotation by <paramref name="degrees"/> about <paramref name="axis"/> (counter-clockwise looking down the axis).</summary>
    public static Quaternion FromAxisAngle(Vector3 axis, float degrees)
    {
        Vector3 n = axis.ToNormalized();
        double half = MathHelper.ConvertDegreesToRadians(degrees) / 2.0;
        float s = (float)Math.Sin(half);
        return new Quaternion(n.X * s, n.Y * s, n.Z * s, (float)Math.Cos(half));
    }

    /// <summary>The rotation that turns the world's X, Y and Z axes into the three given (orthonormal) axes.</summary>
    public static Quaternion FromAxes(Vector3 xAxis, Vector3 yAxis, Vector3 zAxis)
    {
        // Rotation matrix whose columns are the axes: m[row, column].
        float m00 = xAxis.X, m01 = yAxis.X, m02 = zAxis.X;
        float m10 = xAxis.Y, m11 = yAxis.Y, m12 = zAxis.Y;
        float m20 = xAxis.Z, m21 = yAxis.Z, m22 = zAxis.Z;
        float trace = m00 + m11 + m22;
        Quaternion q;
        if (trace > 0f)
        {
            float s = (float)Math.Sqrt(trace + 1f) * 2f;
            q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
        }
        else if (m00 > m11 && m00 > m22)
        {
            float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
            q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
        }
        else if (m11 > m22)
        {
            float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
            q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
        }
        else
        {
            float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
            q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
        }

        return q.ToNormalized();
    }

    public Quaternion ToNormalized()
    {
        float length = (float)Math.Sqrt(X * X + Y * Y + Z * Z + W * W);
        return length > 0f ? new Quaternion(X / length, Y / length, Z / length, W / length) : Identity;
    }

    /// <summary>The same rotation as pitch/roll/yaw degrees, the inverse of <see cref="Rotator.ToQuaternion"/>.</summary>
    public Rotator ToRotation()
    {
        float m01 = 2f * (X * Y - W * Z);
        float m11 = 1f - 2f * (X * X + Z * Z);
        float m20 = 2f * (X * Z - W * Y);
        float m21 = 2f * (Y * Z + W * X);
        float m22 = 1f - 2f * (X * X + Y * Y);
        float pitch = (float)Math.Asin(Math.Max(-1f, Math.Min(1f, m21)));
        float yaw = (float)Math.Atan2(-m01, m11);
        float roll = (float)Math.Atan2(-m20, m22);
        return new Rotator(MathHelper.ConvertRadiansToDegrees(pitch), MathHelper.ConvertRadiansToDegrees(roll),
            MathHelper.ConvertRadiansToDegrees(yaw));
    }

    /// <summary>Rotation <paramref name="b"/> followed by rotation <paramref name="a"/>.</summary>
    public static Quaternion operator *(Quaternion a, Quaternion b) => new(
        a.W * b.X + a.X * b.W + a.Y * b.Z - a.Z * b.Y,
        a.W * b.Y - a.X * b.Z + a.Y * b.W + a.Z * b.X,
        a.W * b.Z + a.X * b.Y - a.Y * b.X + a.Z * b.W,
        a.W * b.W - a.X * b.X - a.Y * b.Y - a.Z * b.Z);

    public static bool operator ==(Quaternion a, Quaternion b) => a.Equals(b);
    public static bool operator !=(Quaternion a, Quaternion b) => !a.Equals(b);

    public bool Equals(Quaternion other) => X == other.X && Y == other.Y && Z == other.Z && W == other.W;
    public override bool Equals(object obj) => obj is Quaternion other && Equals(other);
    public override int GetHashCode() => ((X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode()) * 397 ^ W.GetHashCode();

    public override string ToString() =>
        string.Format(CultureInfo.InvariantCulture, "X:{0} Y:{1} Z:{2} W:{3}", X, Y, Z, W);
}
