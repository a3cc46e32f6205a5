// Stand-in for RagePluginHook's Rage API: an Euler rotation in degrees (pitch about X, roll about Y, yaw about Z).
using System;
using System.Globalization;

namespace Rage;

public struct Rotator : IEquatable<Rotator>
{
    public float Pitch;
    public float Roll;
    public float Yaw;

    public Rotator(float pitch, float roll, float yaw)
    {
        Pitch = pitch;
        Roll = roll;
        Yaw = yaw;
    }

    public static Rotator Zero => new(0f, 0f, 0f);

    /// <summary>The front direction of an entity with this rotation (yaw is a GTA heading).</summary>
    public Vector3 ToVector()
    {
        float pitch = MathHelper.ConvertDegreesToRadians(Pitch);
        float yaw = MathHelper.ConvertDegreesToRadians(Yaw);
        float cosPitch = (float)Math.Cos(pitch);
        return new Vector3(-(float)Math.Sin(yaw) * cosPitch, (float)Math.Cos(yaw) * cosPitch, (float)Math.Sin(pitch));
    }

    /// <summary>The same rotation as a quaternion: yaw, then pitch, then roll (R = Rz * Rx * Ry).</summary>
    public Quaternion ToQuaternion() =>
        Quaternion.FromAxisAngle(Vector3.WorldUp, Yaw)
        * Quaternion.FromAxisAngle(Vector3.WorldEast, Pitch)
        * Quaternion.FromAxisAngle(Vector3.WorldNorth, Roll);

    public static Rotator operator +(Rotator a, Rotator b) => new(a.Pitch + b.Pitch, a.Roll + b.Roll, a.Yaw + b.Yaw);
    public static Rotator operator -(Rotator a, Rotator b) => new(a.Pitch - b.Pitch, a.Roll - b.Roll, a.Yaw - b.Yaw);
    public static bool operator ==(Rotator a, Rotator b) => a.Equals(b);
    public static bool operator !=(Rotator a, Rotator b) => !a.Equals(b);

    public bool Equals(Rotator other) => Pitch == other.Pitch && Roll == other.Roll && Yaw == other.Yaw;
    public override bool Equals(object obj) => obj is Rotator other && Equals(other);
    public override int GetHashCode() => (Pitch.GetHashCode() * 397 ^ Roll.GetHashCode()) * 397 ^ Yaw.GetHashCode();

    public override string ToString() =>
        string.Format(CultureInfo.InvariantCulture, "Pitch:{0} Roll:{1} Yaw:{2}", Pitch, Roll, Yaw);
}
