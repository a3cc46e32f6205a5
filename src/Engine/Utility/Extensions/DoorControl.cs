namespace PolicingRedefined.Engine.Utility.Extensions;

/// <summary>
///     Door states for <see cref="VehDoor.SetControl"/>, which takes them as the native's int.
/// </summary>
internal static class DoorControl
{
    /// <summary>The door swings freely.</summary>
    internal const int Free = 0;

    /// <summary>The door is held at the given angle.</summary>
    internal const int BlockedShut = 1;

    /// <summary>The door swings as a damaged door.</summary>
    internal const int Damaged = 2;
}
