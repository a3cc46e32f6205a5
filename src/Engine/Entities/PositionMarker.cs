using System;
using System.Drawing;
using System.Threading;
using PolicingRedefined.Engine.UI;
using RAGENativeUI;
using Rage;

namespace PolicingRedefined.Engine.Entities;

/// <summary>
///     A marker at a fixed world position, which the owner can move by setting <see cref="Position"/>.
/// </summary>
internal sealed class PositionMarker : Marker
{
    private static readonly Vector3 ArrowDownRot = new(0f, 180f, 0f);

    private static readonly Vector3 ArrowDownScale = new(0.3f, 0.3f, 0.3f);

    private static readonly Vector3 CylinderScale = new(0.7f, 0.7f, 0.7f);

    internal Vector3 Position;

    /// <summary>
    ///     Whether the marker is put on the ground below <see cref="Position"/> when drawn.
    /// </summary>
    internal bool CheckGroundZ;

    internal bool DrawWhileMenuOpen;

    /// <summary>
    ///     Create a downward pointing arrow at a position.
    /// </summary>
    internal static PositionMarker ArrowDown(Vector3 position, Color color, bool bounce = false, bool faceCamera = true)
    {
        return new PositionMarker(EMarkerType.Arrow, position, Vector3.Zero, ArrowDownRot, ArrowDownScale, color, bounce,
            faceCamera);
    }

    /// <summary>
    ///     Create a cylinder standing on the ground at a position.
    /// </summary>
    internal static PositionMarker Cylinder(Vector3 position, Color color)
    {
        return new PositionMarker(EMarkerType.Cylinder, position, Vector3.Zero, Vector3.Zero, CylinderScale, color,
            faceCamera: false, checkGroundZ: true);
    }

    internal PositionMarker(EMarkerType markerType, Vector3 position, Vector3 direction, Vector3 rotation,
        Vector3 scale, Color color, bool bounce = false, bool faceCamera = false, bool checkGroundZ = false,
        bool drawWhileMenuOpen = true)
    {
        MarkerType = markerType;
        Position = position;
        Direction = direction;
        Rotation = rotation;
        Scale = scale;
        Color = color;
        Offset = Vector3.Zero;
        Bounce = bounce;
        FaceCamera = faceCamera;
        CheckGroundZ = checkGroundZ;
        DrawWhileMenuOpen = drawWhileMenuOpen;
    }

    /// <summary>
    ///     Starts drawing the marker using a GameFiber. Goes until Delete() is called.
    /// </summary>
    internal override void Draw()
    {
        if (IsDrawing)
        {
            return;
        }

        IsDrawing = true;

        UIThread = GameFiber.StartNew(delegate
        {
            try
            {
                while (EntryPoint.IsOnDuty && IsDrawing)
                {
                    if (DrawWhileMenuOpen || !UIMenu.IsAnyMenuVisible)
                    {
                        NativeDraw(GetDrawPosition());
                    }

                    GameFiber.Yield();
                }
            }
            catch (ThreadAbortException)
            {
                //Catch the Task being forcefully aborted once the game closes.
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Marker) + ".cs: " + nameof(PositionMarker) + "." + nameof(Draw));
                BasicUI.DisplayErrorNotification();
            }
            finally
            {
                IsDrawing = false;
            }
        });
    }

    private Vector3 GetDrawPosition()
    {
        Vector3 position = Position + Offset;
        if (CheckGroundZ && World.GetGroundZ(position + new Vector3(0f, 0f, 0.5f), false, true) is float groundZ)
        {
            position.Z = groundZ;
        }

        return position;
    }
}
