using System.Drawing;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;
using Rage.Native;

namespace PolicingRedefined.Engine.Entities;

/// <summary>
///     Used to create a marker on various entities. Can be run in a UIThread if EntityMarker.Draw() is used.
/// </summary>
internal abstract class Marker
{
    internal EMarkerType MarkerType;

    internal Vector3 Direction;

    internal Vector3 Rotation;

    internal Vector3 Scale;

    internal Color Color;

    internal bool Bounce;

    internal bool FaceCamera;

    internal Vector3 Offset;

    private protected bool IsDrawing;

    private protected GameFiber UIThread;

    /// <summary>
    ///     Draw the marker. Used to draw a sustained marker using UIThread.
    /// </summary>
    internal abstract void Draw();

    /// <summary>
    ///     Deletes the marker activities.
    /// </summary>
    internal void Delete()
    {
        // Delete is a no-op unless drawing, so UIThread is aborted only while a marker is active.
        if (!IsDrawing)
        {
            return;
        }

        IsDrawing = false;
        UIThread.AbortSafe();
    }
    #region Marker Vector3 Natives

    /// <summary>
    ///     Handles the drawing natives for markers.
    /// </summary>
    private protected void NativeDraw(Vector3 position)
    {
        NativeFunction.Natives.x28477EC23D892089((int)MarkerType, position, Direction, Rotation,
            Scale, Color.R, Color.G, Color.B, Color.A, Bounce, FaceCamera, 1, false,
            0,
            0, false);
    }

    internal static Vector3 GetInVehiclePosition(Ped ped, float offsetZ = 0f)
    {
        var pedPos = ped.GetBonePosition(PedBoneId.Head);

        float offset;
        // On foot, or the vehicle no longer exists, the marker sits at head height plus offsetZ.
        if (!ped.CurrentVehicle.Exists())
        {
            pedPos.Z += offsetZ;
            return pedPos;

        }

        // Raise toward the vehicle's top, capped at 0.6: head Z 10.0 with roof Z 11.0 gives 10.6
        // plus offsetZ. A roof below the head gives a negative offset.
        offset = ped.CurrentVehicle.AbovePosition.Z - pedPos.Z;
        if (offset > 0.6f)
        {
            offset = 0.6f;
        }

        pedPos.Z += offset + offsetZ;

        return pedPos;
    }

    #endregion Marker Vector3 Natives
}
