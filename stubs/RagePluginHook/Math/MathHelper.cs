// Stand-in for RagePluginHook's Rage API: math helpers (angles, GTA headings, speeds, clamping, random numbers).
using System;

namespace Rage;

public static class MathHelper
{
    private const float MetersPerSecondInMilesPerHour = 2.2369363f;
    private static readonly Random Random = new();

    public static float ConvertDegreesToRadians(float degrees) => degrees * (float)(Math.PI / 180.0);

    public static float ConvertRadiansToDegrees(float radians) => radians * (float)(180.0 / Math.PI);

    /// <summary>GTA heading in [0, 360): 0 = north (+Y), increasing counter-clockwise (90 = west).</summary>
    public static float NormalizeHeading(float heading)
    {
        float normalized = heading % 360f;
        if (normalized < 0f) normalized += 360f;
        return normalized >= 360f ? 0f : normalized;
    }

    /// <summary>The heading turned counter-clockwise by <paramref name="degrees"/>; also callable as <c>heading.RotateHeading(degrees)</c>.</summary>
    public static float RotateHeading(this float heading, float degrees) => NormalizeHeading(heading + degrees);

    /// <summary>The horizontal unit direction that a GTA heading points to.</summary>
    public static Vector3 ConvertHeadingToDirection(float heading)
    {
        float radians = ConvertDegreesToRadians(heading);
        return new Vector3(-(float)Math.Sin(radians), (float)Math.Cos(radians), 0f);
    }

    /// <summary>The GTA heading of a direction's horizontal part; 0 for a vertical or zero direction.</summary>
    public static float ConvertDirectionToHeading(Vector3 direction)
    {
        if (direction.X == 0f && direction.Y == 0f) return 0f;
        return NormalizeHeading(ConvertRadiansToDegrees((float)Math.Atan2(-direction.X, direction.Y)));
    }

    public static float ConvertMetersPerSecondToMilesPerHour(float metersPerSecond) => metersPerSecond * MetersPerSecondInMilesPerHour;

    public static float ConvertMilesPerHourToMetersPerSecond(float milesPerHour) => milesPerHour / MetersPerSecondInMilesPerHour;

    public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;

    public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

    public static double Clamp(double value, double min, double max) => value < min ? min : value > max ? max : value;

    /// <summary>A random integer in [min, max).</summary>
    public static int GetRandomInteger(int min, int max)
    {
        lock (Random) return Random.Next(min, max);
    }

    /// <summary>A random integer in [0, max).</summary>
    public static int GetRandomInteger(int max) => GetRandomInteger(0, max);

    public static double GetRandomDouble(double min, double max)
    {
        lock (Random) return min + Random.NextDouble() * (max - min);
    }

    public static float GetRandomSingle(float min, float max) => (float)GetRandomDouble(min, max);
}
