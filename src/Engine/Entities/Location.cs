/*
 * Holds a fixed world position and a heading, and answers each ISpatial distance query by passing
 * it on to the stored Vector3.
 */
using Rage;

namespace PolicingRedefined.Engine.Entities;

internal sealed class Location : ISpatial
{
    public float Heading { get; set; }

    public Vector3 Position { get; set; }

    /// <summary>
    /// A new instance is created on each access, so changing the returned object leaves later reads
    /// unchanged.
    /// </summary>
    public static Location Zero => new(Vector3.Zero, 0f);

    public Location(Vector3 position, float heading)
    {
        Heading = heading;
        Position = position;
    }

    public Location(float x, float y, float z, float heading) : this(new Vector3(x, y, z), heading)
    {
    }

    public float DistanceTo(Vector3 to)
    {
        return Position.DistanceTo(to);
    }

    public float DistanceTo(ISpatial to)
    {
        return Position.DistanceTo(to);
    }

    public float TravelDistanceTo(Vector3 to)
    {
        return Position.TravelDistanceTo(to);
    }

    public float TravelDistanceTo(ISpatial to)
    {
        return Position.TravelDistanceTo(to);
    }

    public float DistanceTo2D(Vector3 to)
    {
        return Position.DistanceTo2D(to);
    }

    public float DistanceTo2D(ISpatial to)
    {
        return Position.DistanceTo2D(to);
    }

    /// <summary>
    /// Lets a Location be used as a condition: any non-null instance is true, including Zero.
    /// </summary>
    public static implicit operator bool(Location value)
    {
        return value != null;
    }

    public static implicit operator Vector3(Location value)
    {
        return value.Position;
    }
}
