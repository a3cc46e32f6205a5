using PolicingRedefined.Engine.Natives;
using Rage;

namespace PolicingRedefined.Engine.Entities;

/// <summary>
///     A door of the game map, found by its model and position.
/// </summary>
internal sealed class WorldDoor
{
    private static readonly Vector3 RotationMultiplier = new(0f, 0f, 1f);

    internal readonly uint Model;

    internal readonly Vector3 Position;

    internal WorldDoor(uint model, Vector3 position)
    {
        Model = model;
        Position = position;
    }

    /// <summary>
    ///     Sets the open ratio and lock of the door when it is streamed in.
    /// </summary>
    internal void SetState(float openRatio, bool locked)
    {
        NativeFunctions.SetStateOfClosestDoorOfType(Model, Position, locked, openRatio);
    }

    /// <summary>
    ///     Sets the lock of the door while it is not streamed in.
    /// </summary>
    internal void SetLockedUnstreamed(bool locked)
    {
        NativeFunctions.SetLockedUnstreamedInDoorOfType(Model, Position, locked, RotationMultiplier);
    }
}
