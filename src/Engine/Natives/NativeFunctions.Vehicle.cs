namespace PolicingRedefined.Engine.Natives
{
    using System;

    /// <summary>
    /// Defines Static Class <see cref="NativeFunctions"/>.
    /// </summary>
    internal static partial class NativeFunctions
    {
        /// <summary>
        /// Determines whether [is entry point for seat clear] [the specified vehicle].
        /// </summary>
        /// <param name="vehicle">The vehicle.</param>
        /// <param name="ped">The ped.</param>
        /// <param name="seat">The seat.</param>
        /// <param name="checkSide">if set to <c>true</c> [check side].</param>
        /// <param name="leftSide">if set to <c>true</c> [left side].</param>
        /// <returns>
        ///   <c>true</c> if [is entry point for seat clear] [the specified vehicle]; otherwise, <c>false</c>.
        /// </returns>
        internal static bool IsEntryPointForSeatClear(this Rage.Vehicle vehicle, Rage.Ped ped, int seat, bool checkSide = false, bool leftSide = false)
        {
            // The native takes the ped first and the vehicle second, the reverse of this
            // extension's parameter order.
            return Rage.Native.NativeFunction.Natives.x639431E895B9AA57<bool>(ped, vehicle, seat, checkSide, leftSide);
        }

        /// <summary>
        /// Adds the road node speed zone.
        /// </summary>
        /// <param name="position">The position.</param>
        /// <param name="radius">The radius.</param>
        /// <param name="maxSpeed">The maximum speed.</param>
        /// <param name="affectsPersistentVehicles">if set to <c>true</c> [affects persistent vehicles].</param>
        /// <returns>The <see cref="int"/>.</returns>
        internal static int AddRoadNodeSpeedZone(Rage.Vector3 position, float radius, float maxSpeed, bool affectsPersistentVehicles)
        {
            // Keep the returned handle; RemoveRoadNodeSpeedZone needs it to remove this zone.
            return Rage.Native.NativeFunction.Natives.x2CE544C68FB812A0<int>(position, radius, maxSpeed, affectsPersistentVehicles);
        }

        /// <summary>
        /// Removes the road node speed zone.
        /// </summary>
        /// <param name="handle">The handle.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        internal static bool RemoveRoadNodeSpeedZone(int handle)
        {
            // Pass the handle returned by AddRoadNodeSpeedZone.
            return Rage.Native.NativeFunction.Natives.x1033371FC8E842A7<bool>(handle);
        }

        /// <summary>
        /// Determines whether [is vehicle tyre burst] [the specified vehicle].
        /// </summary>
        /// <param name="vehicle">The vehicle.</param>
        /// <param name="wheelId">The wheel identifier.</param>
        /// <param name="completely">The completely.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        internal static bool IsVehicleTyreBurst(this Rage.Vehicle vehicle, int wheelId, bool completely = false)
        {
            // With completely false, the native is asked about a partial burst as well as a full
            // one.
            return Rage.Native.NativeFunction.Natives.xBA291848A0815CA9<bool>(vehicle, wheelId, completely);
        }

        /// <summary>
        /// Sets the vehicle tyre burst.
        /// </summary>
        /// <param name="vehicle">The vehicle.</param>
        /// <param name="wheelId">The wheel identifier.</param>
        /// <param name="instant">The instant.</param>
        /// <param name="damage">The damage.</param>
        internal static void SetVehicleTyreBurst(this Rage.Vehicle vehicle, int wheelId, bool instant = false, float damage = 1000f)
        {
            // With the defaults, the tyre bursts with damage 1000 and without the instant flag.
            Rage.Native.NativeFunction.Natives.xEC6A202EE4960385(vehicle, wheelId, instant, damage);
        }

        /// <summary>
        /// Determines whether [is vehicle seat free] [the specified vehicle].
        /// </summary>
        /// <param name="vehicle">The vehicle.</param>
        /// <param name="seatIndex">Index of the seat.</param>
        /// <param name="isTaskRunning">The is task running.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        internal static bool IsVehicleSeatFree(this Rage.Vehicle vehicle, int seatIndex, bool isTaskRunning)
        {
            // isTaskRunning is passed to the native unchanged.
            return Rage.Native.NativeFunction.Natives.x22AC59A870E6A669<bool>(vehicle, seatIndex, isTaskRunning);
        }

        /// <summary>
        /// Sets the vehicle livery.
        /// </summary>
        /// <param name="vehicle">The vehicle.</param>
        /// <param name="livery">The livery.</param>
        internal static void SetVehicleLivery(this Rage.Vehicle vehicle, int livery)
        {
            Rage.Native.NativeFunction.Natives.x60BF608F1B8CD1B6(vehicle, livery);
        }

        /// <summary>
        /// Sets the vehicle extra.
        /// </summary>
        /// <param name="vehicle">The vehicle.</param>
        /// <param name="extraId">The extra identifier.</param>
        /// <param name="disable">The disable.</param>
        internal static void SetVehicleExtra(this Rage.Vehicle vehicle, int extraId, bool disable)
        {
            // The flag means disable, so true turns the extra off and false turns it on.
            Rage.Native.NativeFunction.Natives.x7EE3A3C5E4A40CC9(vehicle, extraId, disable);
        }

        /// <summary>
        /// Determines whether [the specified vehicle] [does extra exist].
        /// </summary>
        /// <param name="vehicle">The vehicle.</param>
        /// <param name="extraId">The extra identifier.</param>
        /// <returns>The <see cref="bool"/>.</returns>
        internal static bool DoesExtraExist(this Rage.Vehicle vehicle, int extraId)
        {
            return Rage.Native.NativeFunction.Natives.x1262D55792428154<bool>(vehicle, extraId);
        }

        /// <summary>
        /// Tries to get make name from vehicle.
        /// </summary>
        /// <param name="vehicle">The vehicle.</param>
        /// <param name="makeName">Name of the make.</param>
        /// <returns><c>true</c> if make name is found, <c>false</c> otherwise.</returns>
        internal static bool TryGetMakeNameFromVehicleModel(this Rage.Vehicle vehicle, out string makeName)
        {
            // makeName is assigned from the model hash before any check, so the out value is set
            // even when the method returns false. The vehicle must not be null.
            makeName = Rage.Native.NativeFunction.Natives.xF7AF4F159FF99F97<string>(vehicle.Model.Hash);

            // False for a null or empty name and for the "CARNOTFOUND" result, which is returned
            // in place of a real make.
            return !string.IsNullOrEmpty(makeName) && makeName != "CARNOTFOUND";
        }

        /// <summary>
        /// Does vehicle have weapons.
        /// </summary>
        /// <param name="vehicle">The vehicle.</param>
        /// <returns>True if vehicle has weapons, False otherwise.</returns>
        internal static bool DoesVehicleHaveWeapons(this Rage.Vehicle vehicle)
        {
            return Rage.Native.NativeFunction.Natives.x25ECB9F8017D98E0<bool>(vehicle);
        }

        /// <summary>
        /// Finds the spawn coords for heli.
        /// </summary>
        /// <param name="ped">The ped position.</param>
        /// <returns>The <see cref="Rage.Vector3"/>.</returns>
        internal static Rage.Vector3 FindSpawnCoordsForHeli(Rage.Ped ped)
        {
            // Reads the spawn point from the ped itself and returns the native result as a
            // Vector3.
            return Rage.Native.NativeFunction.Natives.x8DC9675797123522<Rage.Vector3>(ped);
        }

        /// <summary>
        /// Sets the heli blade speed.
        /// </summary>
        /// <param name="heli">The heli.</param>
        /// <param name="speed">The speed.</param>
        internal static void SetHeliBladeSpeed(this Rage.Vehicle heli, float speed)
        {
            // Applies to the vehicle given, so call it only on a helicopter.
            Rage.Native.NativeFunction.Natives.xFD280B4D7F3ABC4D(heli, speed);
        }
    }
}
