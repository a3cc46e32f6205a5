using Rage;
using Rage.Native;
using System;

namespace PolicingRedefined.Engine.Natives;

internal static partial class NativeFunctions
{
    /// <summary>
    /// Stop all the fires for a given position and radius.
    /// </summary>
    /// <param name="vec">Position in question. Can be any place.</param>
    /// <param name="radius">Radius - how far the fires should be cleared.</param>
    internal static void StopFireInRange(Vector3 vec, float radius)
    {
        // No return type is given, so any result of the native is discarded.
        NativeFunction.Natives.x056A8A219B8E829F(vec, radius);
    }

    /// <summary>
    /// Gets the closest fire position.
    /// </summary>
    /// <param name="vec">Start position.</param>
    /// <param name="position">Position for the closest fire.</param>
    /// <returns>Status.</returns>
    internal static bool GetClosestFirePos(Vector3 vec, out Vector3 position)
    {
        // The out parameter goes first and the start position second, the reverse of this
        // wrapper's own parameter order. Keep this order when editing, since the native call is
        // matched by position, not by name.
        return NativeFunction.Natives.x352A9F6BCF90081F<bool>(out position, vec);
    }

    /// <summary>
    /// Gets weapon hash from the pickup type.
    /// </summary>
    /// <param name="pickupHash">Weapon pickup hash.</param>
    /// <returns>Ped weapon hash.</returns>
    internal static uint GetWeaponTypeFromPickupType(uint pickupHash)
    {
        // The generic type argument decides how the native's return value is read. Changing it to
        // a signed or wider type changes what callers receive.
        return NativeFunction.Natives.x08F96CA6C551AD51<uint>(pickupHash);
    }

    /// <summary>
    /// Adds a door to the door system with the provided params.
    /// </summary>
    /// <param name="doorHash">Hash of the door to create.</param>
    /// <param name="modelHash">Hash of the door model.</param>
    /// <param name="vec">Position of the door.</param>
    /// <param name="p5">Don't know.</param>
    /// <param name="scriptDoor">Is the door script related door?</param>
    /// <param name="isLocal">Is the door local door?</param>
    internal static void AddDoorToSystem(uint doorHash, uint modelHash, Vector3 vec, bool p5, bool scriptDoor, bool isLocal)
    {
        // Arguments go through in declaration order, with p5 forwarded unchanged.
        NativeFunction.Natives.x6F8838D03D1DC226(doorHash, modelHash, vec, p5, scriptDoor, isLocal);
    }

    /// <summary>
    /// Sets door state based on a door hash.
    /// </summary>
    /// <param name="doorHash">Door hash.</param>
    /// <param name="state">DoorOpenState.</param>
    /// <param name="requestDoor">Should door be requested?</param>
    /// <param name="forceUpdate">Should the door be force updated?</param>
    internal static void DoorSystemSetDoorState(uint doorHash, int state, bool requestDoor, bool forceUpdate)
    {
        NativeFunction.Natives.x6BAB9442830C7F53(doorHash, state, requestDoor, forceUpdate);
    }

    /// <summary>
    /// Gets the state of the door.
    /// </summary>
    /// <param name="doorHash">Door hash.</param>
    /// <returns>Door state.</returns>
    internal static int DoorSystemGetDoorState(uint doorHash)
    {
        // Returns the same raw int encoding that DoorSystemSetDoorState accepts, so a value read
        // here can be passed straight back.
        return NativeFunction.Natives.x160AA1B32F6139B8<int>(doorHash);
    }

    /// <summary>
    /// Sets the state of the closest door based of the door model hash.
    /// </summary>
    /// <param name="modelHash">Door model hash.</param>
    /// <param name="vec">Position of the door.</param>
    /// <param name="locked">Should the door be locked?</param>
    /// <param name="openRatio">The door open ratio.</param>
    /// <param name="p6">Don't know.</param>
    internal static void SetStateOfClosestDoorOfType(uint modelHash, Vector3 vec, bool locked, float openRatio, bool p6 = false)
    {
        // p6 is always sent, defaulting to false, so the native receives all five arguments.
        NativeFunction.Natives.xF82D8F1926A02C3D(modelHash, vec, locked, openRatio, p6);
    }

    /// <summary>
    /// Sets the locked state of door of type not streamed in.
    /// </summary>
    /// <param name="modelHash">Model hash of the door.</param>
    /// <param name="vec">Position of the door.</param>
    /// <param name="locked">Should the door be locked?</param>
    /// <param name="rotMult">Rotation multiplier.</param>
    internal static void SetLockedUnstreamedInDoorOfType(uint modelHash, Vector3 vec, bool locked, Vector3 rotMult)
    {
        NativeFunction.Natives.x9B12F9A24FABEDB0(modelHash, vec, locked, rotMult);
    }

    /// <summary>
    /// Places the object on the ground.
    /// </summary>
    /// <param name="rageObject">Object data.</param>
    /// <returns>Status.</returns>
    internal static bool SetObjectOnGroundOrObjectProperly(this Rage.Object rageObject)
    {
        // The object is passed as the extension target, and the bool result goes back to the
        // caller unchanged.
        return NativeFunction.Natives.xD76EEEF746057FD6<bool>(rageObject);
    }

    /// <summary>
    /// Checks if the shocking event is in range.
    /// </summary>
    /// <param name="eventType">Event type.</param>
    /// <param name="position">The position to start from.</param>
    /// <param name="radius">The radius to use - how far event can be to return true.</param>
    /// <returns>Status.</returns>
    internal static bool IsShockingEventInSphere(int eventType, Vector3 position, float radius)
    {
        return NativeFunction.Natives.x1374ABB7C15BAB92<bool>(eventType, position, radius);
    }

    /// <summary>
    /// Get closest vehicle node with heading.
    /// </summary>
    /// <param name="position">Vector to start from.</param>
    /// <param name="nodePosition">The node position.</param>
    /// <param name="nodeHeading">The node heading.</param>
    /// <param name="nodeType">Node type.</param>
    /// <param name="zMeasureMult">Don't know.</param>
    /// <param name="zTolerance">Don't know.</param>
    /// <returns>Status.</returns>
    internal static bool GetClosestVehicleNodeWithHeading(Vector3 position, out Vector3 nodePosition, out float nodeHeading, int nodeType, float zMeasureMult = 3f, float zTolerance = 0f)
    {
        // Both defaults are always forwarded, so callers that omit them still pass 3 and 0 to the
        // native explicitly.
        return NativeFunction.Natives.xFF071FB798B803B0<bool>(position, out nodePosition, out nodeHeading, nodeType, zMeasureMult, zTolerance);
    }

    /// <summary>
    /// Gets the next closest vehicle node, trying to point at a given direction.
    /// </summary>
    /// <param name="position">Starting position.</param>
    /// <param name="directionToFace">Direction to face.</param>
    /// <param name="nodeNumber">Node number.</param>
    /// <param name="outPosition">Node position.</param>
    /// <param name="outHeading">Node heading.</param>
    /// <param name="nodeType">Node type.</param>
    /// <param name="zMeasureMult">Z measure.</param>
    /// <param name="zTolerence">Z tolerance.</param>
    /// <returns>Status.</returns>
    internal static bool GetNextClosestVehicleNodeFavorDirection(Vector3 position, Vector3 directionToFace,
        int nodeNumber, out Vector3 outPosition, out float outHeading, int nodeType, float zMeasureMult = 3.0f, float zTolerence = 0.0f)
    {
        // The out arguments sit between nodeNumber and nodeType here and must stay in that slot,
        // because arguments are passed by position.
        return NativeFunction.Natives.x45905BE8654AE067<bool>(position, directionToFace, nodeNumber, out outPosition,
            out outHeading, nodeType, zMeasureMult, zTolerence);
    }
}
