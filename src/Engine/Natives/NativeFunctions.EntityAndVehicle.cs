/*
 * Exposes game natives, called by hash through Rage's NativeFunction, as extension methods on
 * entities, vehicles, vehicle doors and positions. Each wrapper is a stateless one-line
 * pass-through; zone lookup instead goes through the LSPDFR API and hashes the result.
 */
using LSPD_First_Response.Mod.API;
using Rage;
using Rage.Native;

namespace PolicingRedefined.Engine.Natives
{
    internal static partial class NativeFunctions
    {
        /// <summary>
        /// The native receives dynamic before ignoreCollisions, the reverse of this method's
        /// parameter order.
        /// </summary>
        internal static void DetachEntity(this Entity entity, bool ignoreCollisions, bool dynamic = true) 
            => NativeFunction.Natives.x961AC54BF0613F5D(entity, dynamic, ignoreCollisions);

        internal static float GetEntityHeightAboveGround(this Entity entity) 
            => NativeFunction.Natives.x1DD55701034110E5<float>(entity);

        internal static bool GetEntityCanBeDamaged(this Entity entity) 
            => NativeFunction.Natives.xD95CC5D2AB15A09F<bool>(entity);

        internal static void SetEntityCanBeDamaged(this Entity entity, bool toggle) 
            => NativeFunction.Natives.x1760FFA8AB074D66(entity, toggle);

        internal static void SetEntityOnlyDamagedByPlayer(this Entity entity, bool toggle)
            => NativeFunction.Natives.x79F020FF9EDC0748(entity, toggle);

        /// <summary>
        /// Delegates to the Vector3 overload using the object's current Position.
        /// </summary>
        internal static bool IsInCity(this ISpatial spatial) 
            => IsInCity(spatial.Position);

        /// <summary>
        /// True only when the native's int result equals this exact constant; any other value gives
        /// false.
        /// </summary>
        internal static bool IsInCity(this Vector3 position)
            => NativeFunction.Natives.x7EE64D51E8498728<int>(position) == -289320599;
        
        /// <summary>
        /// Uses no native: hashes the GameName of the zone LSPDFR reports for the position, so
        /// names map to uint hashes.
        /// </summary>
        internal static uint GetZoneAtCoords(this Vector3 position)
            => Game.GetHashKey(Functions.GetZoneAtPosition(position).GameName);

        internal static void SetVehicleEngineOn(this Vehicle vehicle, bool value, bool instantly, bool disableAutoStart)
            => NativeFunction.Natives.x2497C4717C8B881E(vehicle, value, instantly, disableAutoStart);

        internal static uint GetVehicleLayoutHash(this Vehicle vehicle) 
            => NativeFunction.Natives.x28D37D4F71AC5C58<uint>(vehicle);

        internal static bool IsVehicleWindowIntact(this Vehicle vehicle, int index) 
            => NativeFunction.Natives.x46E571A0E20D01F1<bool>(vehicle, index);

        internal static void RollDownWindow(this Vehicle vehicle, int index) 
            => NativeFunction.Natives.x7AD9E6CE657D69E3(vehicle, index);

        internal static void RollUpWindow(this Vehicle vehicle, int index) 
            => NativeFunction.Natives.x602E548F46E24D59(vehicle, index);

        /// <summary>
        /// The door supplies both its owning vehicle and its index, so callers need not pass them
        /// separately.
        /// </summary>
        internal static Vector3 GetEntryPosition(this VehicleDoor vehicleDoor)
            => NativeFunction.Natives.xC0572928C0ABFDA3<Vector3>(vehicleDoor.Vehicle, vehicleDoor.Index);

        /// <summary>
        /// When angle is omitted, -1 is forwarded unchanged to the native along with doorStatus.
        /// </summary>
        internal static void SetVehicleDoorControl(this VehicleDoor vehicleDoor, int doorStatus, float angle = -1f)
            => NativeFunction.Natives.xF2BFA0430F0A0FCB(vehicleDoor.Vehicle, vehicleDoor.Index, doorStatus, angle);

        internal static bool IsSeatWarpOnly(this Vehicle vehicle, int seatIndex)
            => NativeFunction.Natives.xF7F203E31F96F6A1<bool>(vehicle, seatIndex);
    }
}
