namespace PolicingRedefined.Engine.Entities;

/// <summary>
///     Marker shapes, valued as the game's DRAW_MARKER types.
/// </summary>
internal enum EMarkerType
{
    Cylinder = 1,
    Arrow = 2
}
