// Stand-in for RagePluginHook's Rage API: scripted cameras; none renders unless one is made active.
namespace Rage;

using System;

public class Camera
{
    public Camera(bool active)
    {
        if (active) RenderingCamera = this;
    }

    /// <summary>The scripted camera being rendered, or null while the gameplay camera is in use.</summary>
    public static Camera RenderingCamera { get; private set; }

    public Vector3 Position { get; set; }
    public Rotator Rotation { get; set; }

    public Vector3 Direction
    {
        get
        {
            double yaw = Rotation.Yaw * Math.PI / 180.0, pitch = Rotation.Pitch * Math.PI / 180.0;
            return new Vector3((float)(-Math.Sin(yaw) * Math.Cos(pitch)), (float)(Math.Cos(yaw) * Math.Cos(pitch)), (float)Math.Sin(pitch));
        }
    }

    public bool Active
    {
        get => RenderingCamera == this;
        set => RenderingCamera = value ? this : RenderingCamera == this ? null : RenderingCamera;
    }

    public static implicit operator bool(Camera camera) => camera != null;
}
