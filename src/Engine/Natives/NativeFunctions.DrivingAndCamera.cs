/*
 * Wraps game natives as Ped, Entity and static helpers for synchronized scene animations, driving
 * and follow tasks, animation stopping, scenario checks and gameplay camera state. Each method
 * forwards its arguments to one native call addressed by hash. Task-starting wrappers return the
 * task the native just assigned, found by its task name on the same ped, so callers can track it.
 */
using System.Threading.Tasks;
namespace PolicingRedefined.Engine.Natives;

using Rage;
using Rage.Native;

internal static partial class NativeFunctions
{
    /// <summary>
    /// Plays one animation of a synchronized scene on the ped. The IK flags enum is cast to int
    /// because the native takes a plain integer. By default, playback, ragdoll blocking and IK
    /// flags are all zero.
    /// </summary>
    internal static void TaskSynchronizedScene(this Ped ped, 
                                               int sceneHandle,
                                               string animDict,
                                               string animName,
                                               float blendIn,
                                               float blendOut,
                                               int playbackFlags = 0,
                                               int ragdollBlockingFlags = 0,
                                               float moverBlendIn = 1000f,
                                               IkControlFlags ikFlags = IkControlFlags.None)
    {
        NativeFunction.Natives.xEEA929141F699854(ped, sceneHandle, animDict, animName, blendIn, blendOut, playbackFlags, ragdollBlockingFlags, moverBlendIn, (int)ikFlags);
    }

    /// <summary>
    /// Takes the same scene handle that TaskSynchronizedScene uses.
    /// </summary>
    internal static void DetachSynchronizedScene(int sceneHandle)
    {
        NativeFunction.Natives.x6D38F1F04CBB37EA(sceneHandle);
    }

    internal static void TaskFollowToOffsetOfEntity(
        this Ped ped, 
        Entity entity, 
        Vector3 offset, 
        float speed, 
        int timeout = -1, 
        float radius = 0.1f, 
        bool relativeOffset = true)
    {
        NativeFunction.Natives.x304AE42E357B8C7E(ped, entity, offset, speed, timeout, radius, relativeOffset);
    }

    /// <summary>
    /// Parks the vehicle the ped is currently in, not a vehicle passed in, so the ped should
    /// already be seated before this call. The returned task is found by the name
    /// TASK_VEHICLE_PARK.
    /// </summary>
    internal static Task TaskVehiclePark(
        this Ped ped, 
        Vector3 parkPosition, 
        float heading, 
        int mode, 
        float tolerance = 10f, 
        bool keepEngineOn = false)
    {
        NativeFunction.Natives.x0F3E34E968EA374E(ped, ped.CurrentVehicle, parkPosition, heading, mode, tolerance, keepEngineOn);
        return Task.GetTask(ped, "TASK_VEHICLE_PARK");
    }

    internal static void StopAnimPlayback(
        this Entity entity, 
        int priority, 
        bool secondary = false)
    {
        NativeFunction.Natives.xEE08C992D238C5D1(entity, priority, secondary);
    }

    /// <summary>
    /// Like TaskVehiclePark, this passes the ped's current vehicle to the native. It returns the
    /// task found under its long-range drive task name.
    /// </summary>
    internal static Task TaskVehicleDriveToCoordLongrange(
        this Ped ped, 
        Vehicle vehicle, 
        Vector3 position, 
        float speed, 
        int flags, 
        float acceptedDistance)
    {
        NativeFunction.Natives.x158BB33F920D360C(ped, ped.CurrentVehicle, position, speed, flags, acceptedDistance);
        return Task.GetTask(ped, "TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE");
    }

    internal static void SetDriveTaskDrivingStyle(
        this Ped ped, 
        int drivingStyle)
    {
        NativeFunction.Natives.xDACE1BE37D88AF67(ped, drivingStyle);
    }

    internal static bool IsPedActiveInScenario(this Ped ped)
    {
        // The generic argument makes the native invoker read the raw result as a bool.
        return NativeFunction.Natives.xAA135F9482C82CC3<bool>(ped);
    }

    internal static Task TaskVehicleGoToNavmesh(
        this Ped ped, 
        Vehicle vehicle, 
        Vector3 position, 
        float speed, 
        int drivingFlags, 
        float stoppingRange)
    {
        NativeFunction.Natives.x195AEEB13CEFE2EE(ped, vehicle, position, speed, drivingFlags, stoppingRange);
        return Task.GetTask(ped, "TASK_VEHICLE_GOTO_NAVMESH");
    }

    /// <summary>
    /// The value this returns can be passed back to SetFollowPedCamViewMode to restore a saved
    /// camera view.
    /// </summary>
    internal static int GetFollowPedCamViewMode()
    {
        return NativeFunction.Natives.x8D4D46230B2C353A<int>();
    }

    internal static void SetFollowPedCamViewMode(int viewMode)
    {
        NativeFunction.Natives.x5A4F9EDF1673F704(viewMode);
    }

    internal static Vector3 GetGameplayCamCoord()
    {
        // The native result is read straight into a Vector3 through the generic argument.
        return NativeFunction.Natives.x14D6F5678D8F1B37<Vector3>();
    }

    internal static float GetGameplayCamRelativeHeading()
    {
        return NativeFunction.Natives.x743607648ADD4587<float>();
    }

}
