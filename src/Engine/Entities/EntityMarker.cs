/*
 * Draws a marker that follows a game entity every frame. ArrowDown builds a small arrow placed on
 * the entity's above-position, and the constructor copies all drawing settings into the inherited
 * Marker fields. Draw starts a single GameFiber that reads the entity's position on each tick,
 * passes it to NativeDraw and then yields. The loop ends when EntryPoint.IsOnDuty turns false,
 * IsDrawing is cleared or the entity stops existing. IsDrawing is shared by the caller and the
 * fiber, and the fiber resets it on exit.
 */
using System;
using System.Drawing;
using System.Threading;
using PolicingRedefined.Engine.UI;
using Rage;

namespace PolicingRedefined.Engine.Entities;

internal sealed class EntityMarker : Marker
{
    private static readonly Vector3 ArrowDownRot = new(0f, 180f, 0f);

    private static readonly Vector3 ArrowDownScale = new(0.3f, 0.3f, 0.3f);

    /// <summary>
    /// The fiber reads this on every tick, so assigning a new entity while drawing moves the marker
    /// on the next frame.
    /// </summary>
    internal Entity Entity;

    /// <summary>
    /// When true, Offset is added to AbovePosition in world axes. When false, GetOffsetPosition
    /// treats Offset as relative to the entity, so the offset turns with it.
    /// </summary>
    internal bool UseAbovePosition;

    /// <summary>
    ///     Create a downward pointing arrow above an entity. Position updates automatically.
    /// </summary>
    /// <param name="entity"></param>
    /// <param name="color"></param>
    /// <param name="bounce"></param>
    /// <param name="faceCamera"></param>
    /// <param name="addOffset"></param>
    /// <returns></returns>
    internal static EntityMarker ArrowDown(Entity entity, Color color, bool bounce = false, bool faceCamera = true,
        Vector3? addOffset = null)
    {
        // Because UseAbovePosition is set, addOffset is added directly; for example (0, 0, 0.5)
        // raises the arrow half a unit above AbovePosition.
        return new EntityMarker(EMarkerType.Arrow, entity, Vector3.Zero, ArrowDownRot, ArrowDownScale, color, addOffset,
            bounce, faceCamera)
        {
            UseAbovePosition = true
        };
    }

    internal EntityMarker(EMarkerType markerType, Entity entity, Vector3 direction, Vector3 rotation,
        Vector3 scale, Color color, Vector3? offset = null, bool bounce = false, bool faceCamera = true)
    {
        MarkerType = markerType;
        Entity = entity;
        Direction = direction;
        Rotation = rotation;
        Scale = scale;
        Color = color;
        // A null offset becomes Vector3.Zero, so the draw loop can always add it.
        Offset = offset ?? Vector3.Zero;
        Bounce = bounce;
        FaceCamera = faceCamera;
    }

    /// <summary>
    ///     Starts drawing the marker using a GameFiber. Goes until Delete() is called.
    /// </summary>
    internal override void Draw()
    {
        // A repeated call while a fiber is running returns at once, so one marker never gets two
        // fibers.
        if (IsDrawing)
        {
            return;
        }

        // Set before the fiber starts, so the loop condition holds on its first check and a quick
        // second Draw call is refused.
        IsDrawing = true;

        UIThread = GameFiber.StartNew(delegate
        {
            try
            {
                while (EntryPoint.IsOnDuty && IsDrawing && Entity.Exists())
                {
                    NativeDraw(UseAbovePosition ? Entity.AbovePosition + Offset : Entity.GetOffsetPosition(Offset));
                    GameFiber.Yield();
                }
            }
            catch (ThreadAbortException)
            {
                //Catch the Task being forcefully aborted once the game closes.
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Marker) + ".cs: " + nameof(EntityMarker) + "." + nameof(Draw));
                BasicUI.DisplayErrorNotification();
            }
            finally
            {
                // Reset on every exit path, including exceptions, so Draw can start a new fiber
                // later.
                IsDrawing = false;
            }
        });
    }
}
