/*
 * Extension and static wrappers that pass their arguments directly to one game native each, called
 * by hash through RAGE's dynamic NativeFunction.Natives object. They keep no state and add no
 * checks. Enum arguments are cast to int before the call. Getters give the return type as the
 * generic argument, so the dynamic call converts the native's result to it.
 */
using Rage;
using Rage.Native;
using PolicingRedefined.Engine.Natives.Enums;

namespace PolicingRedefined.Engine.Natives;

internal static partial class NativeFunctions
{
    internal static void SetVehicleTint(this Vehicle vehicle, EVehicleTintLevel tintLevel)
    {
        // The enum is passed as its underlying int, so a value outside the declared members still
        // reaches the native unchanged.
        NativeFunction.Natives.x57C51E6BAD752696(vehicle,(int)tintLevel);
    }
    internal static int GetVehicleWindowTint(this Vehicle vehicle)
    {
        // The result is a raw int rather than EVehicleTintLevel, so callers must compare or cast
        // it themselves.
        return NativeFunction.Natives.x0EE21293DAD47C95<int>(vehicle);
    }

    internal static void SetVehicleModKit(this Vehicle vehicle, int modKit)
    {
        NativeFunction.Natives.x1F2AA07F00B3217A(vehicle, modKit);
    }

    internal static int GetVehicleModKit(this Vehicle vehicle)
    {
        return NativeFunction.Natives.x6325D1A044AE510D<int>(vehicle);
    }

    internal static void SetVehicleHandbrake(this Vehicle vehicle, bool toggle)
    {
        NativeFunction.Natives.x684785568EF26A22(vehicle, toggle);
    }

    internal static void DisableControlAction(int control, int action, bool disableRelatedActions)
    {
        NativeFunction.Natives.xFE99B66D079CF6BC(control, action, disableRelatedActions);
    }

    internal static void EnableControlAction(int control, int action, bool enableRelatedActions)
    {
        NativeFunction.Natives.x351220255D64C155(control, action, enableRelatedActions);
    }

    internal static bool WasLastInputKeyboardAndMouse(int control)
    {
        return NativeFunction.Natives.xA571D46727E2B718<bool>(control);
    }

    internal static bool GetIsTaskActive(this Ped ped, int taskIndex)
    {
        return NativeFunction.Natives.xB0760331C7AA4155<bool>(ped, taskIndex);
    }

    /// <summary>
    /// When the caller omits duration, 1500 is passed to the native.
    /// </summary>
    internal static void TaskTurnToFaceEntity(this Ped ped, Entity entity, int duration = 1500)
    {
        NativeFunction.Natives.x5AD23D40115353AC(ped, entity, duration);
    }

    internal static void TaskLookAtEntity(this Ped ped, Entity entity, int duration, EScriptLookFlag lookFlags,
        EScriptLookPriority lookPriority)
    {
        // Both enums are cast to int so the native receives their numeric values, with any
        // combined flag bits kept in one integer.
        NativeFunction.Natives.x69F4BE8C8CC4796C(ped, entity, duration, (int)lookFlags, (int)lookPriority);
    }

    internal static void TaskFollowVehicle(this Ped ped, Vehicle vehicle, Entity targetEntity, float speed,
        VehicleDrivingFlags drivingFlags, int minDistance)
    {
        // The VehicleDrivingFlags value is cast to int, so all of its set bits reach the native as
        // a single integer.
        NativeFunction.Natives.xFC545A9F0626E3B6(ped, vehicle, targetEntity, speed, (int)drivingFlags, minDistance);
    }

    internal static void TaskClearLookAt(this Ped ped)
    {
        NativeFunction.Natives.x0F804F1DB19B9689(ped);
    }

    internal static void TaskVehicleAimAtPed(this Ped ped, Rage.Ped target)
    {
        NativeFunction.Natives.xE41885592B08B097(ped, target);
    }

    internal static void TaskVehicleShootAtPed(this Ped ped, Rage.Ped target, float fireTolerance = 20f)
    {
        // When fireTolerance is omitted, 20 is passed as a float.
        NativeFunction.Natives.x10AB107B887214D8(ped, target, fireTolerance);
    }
}
