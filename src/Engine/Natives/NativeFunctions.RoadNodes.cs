/*
 * Exposes road and vehicle-node queries as static helpers, each passing its arguments to a single
 * native call through the RAGE NativeFunction interface. Most report success as a bool and deliver
 * positions, headings, lane counts or properties through out parameters. The node-id helper
 * instead returns an int that GetVehicleNodePosition can turn into coordinates.
 */
using PolicingRedefined.Engine.Natives.Enums;
using Rage;
using Rage.Native;

namespace PolicingRedefined.Engine.Natives;

internal static partial class NativeFunctions
{
    internal static bool GetSafeCoordForPed(Vector3 position, out Vector3 outPosition, bool onGround, int flags)
    {
        return NativeFunction.Natives.xB61C8E878A4199CA<bool>(position, onGround, out outPosition, flags);
    }

    internal static bool IsPointOnRoad(Vector3 position, Vehicle vehicle)
    {
        return NativeFunction.Natives.x125BF4ABFC536B09<bool>(position, vehicle);
    }

    internal static bool GetPositionBySideOfRoad(Vector3 position, int direction, out Vector3 outPosition)
    {
        var result = NativeFunction.Natives.x16F46FB18C8009E4<bool>(position, direction, out outPosition);
        // Success needs both a true native result and a non-zero position, so a true result with
        // (0,0,0) still yields false.
        return result && outPosition != Vector3.Zero;
    }

    internal static bool GetRoadBoundaryUsingHeading(Vector3 nodePosition, float heading, out Vector3 roadBoundary)
    {
        return NativeFunction.Natives.xA0F8A7517A273C05<bool>(nodePosition, heading, out roadBoundary);
    }
    
    internal static bool GetNthClosestVehicleNodeWithHeading(
        Vector3 position,
        int n,
        out Vector3 nodePosition,
        out float nodeHeading,
        out int nodeLanes,
        int nodeFlags,
        float zMeasureMult = 3.0f,
        float zTolerance = 0f)
    {
        return NativeFunction.Natives.x80CA6A8B6C094CC4<bool>(
            position,
            n,
            out nodePosition,
            out nodeHeading,
            out nodeLanes,
            nodeFlags,
            zMeasureMult,
            zTolerance);
    }
    
    internal static bool GetVehicleNodeProperties(Vector3 nodePosition, out int density, out EVehicleNodeProperties properties)
    {
        // The native writes plain ints, so they land in locals before being copied to the out
        // parameters, including the enum one.
        var result = NativeFunction.Natives.x0568566ACBB5DEDC<bool>(nodePosition, out int density2, out int properties2);
        density = density2;
        // On failure the properties are forced to 0, while density is passed through whatever the
        // native wrote.
        properties = (EVehicleNodeProperties)(result ? properties2 : 0);
        return result;
    }
    
    internal static int GetNthClosestVehicleNodeIdWithHeading(
        Vector3 position,
        int n,
        out float nodeHeading,
        out int nodeLanes,
        int nodeFlags,
        float zMeasureMult = 3.0f,
        float zTolerance = 0f)
    {
        // The returned id can be passed to GetVehicleNodePosition to obtain the node's
        // coordinates.
        return NativeFunction.Natives.x6448050E9C2A7207<int>(
            position,
            n,
            out nodeHeading,
            out nodeLanes,
            nodeFlags,
            zMeasureMult,
            zTolerance);
    }
    
    internal static bool GetVehicleNodePosition(int nodeId, out Vector3 nodePosition)
    {
        return NativeFunction.Natives.x703123E5E7D429C2<bool>(nodeId, out nodePosition);
    }
    
    internal static void GetStreetNameAtCoord(Vector3 position, out uint streetName, out uint crossingRoad)
    {
        // No success flag is returned, so callers only have the two out values to inspect.
        NativeFunction.Natives.x2EB41072B4C1E4C0(position, out streetName, out crossingRoad);
    }
}
