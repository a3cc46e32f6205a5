using Rage;

namespace PolicingRedefined.API
{
    /// <summary>
    /// Events that other plugins can subscribe to, raised when the player acts on peds and vehicles.
    /// </summary>
    public static class EventsAPI
    {
        /// <summary>Raised when a ped has been stopped.</summary>
        public static event PedDelegate OnPedStopped;

        /// <summary>Raised when a stopped ped has been released.</summary>
        public static event PedDelegate OnPedReleased;

        /// <summary>Raised when a ped has been arrested; the officer is null for an arrest made through the API.</summary>
        public static event PedArrestedDelegate OnPedArrested;

        /// <summary>Raised when a ped has been patted down.</summary>
        public static event PedDelegate OnPedPatDown;

        /// <summary>Raised when a dead ped has been searched.</summary>
        public static event PedDelegate OnDeadPedSearched;

        /// <summary>Raised when a ped has surrendered.</summary>
        public static event PedDelegate OnPedSurrender;

        /// <summary>Raised when a stopped ped has given identification.</summary>
        public static event IdentificationGivenDelegate OnIDGiven;

        /// <summary>Raised when the driver of a stopped vehicle has given identification.</summary>
        public static event IdentificationGivenDelegate OnDriverIDGiven;

        /// <summary>Raised when an occupant of a stopped vehicle has given identification.</summary>
        public static event IdentificationGivenDelegate OnOccupantIDGiven;

        /// <summary>Raised when the driver has been asked to turn off the engine.</summary>
        public static event TrafficStopDelegate OnDriverAskedToTurnOffEngine;

        /// <summary>Raised when a ped has been asked to exit the vehicle.</summary>
        public static event TrafficStopDelegate OnPedAskedToExitVehicle;

        /// <summary>Raised when the player requests a check of a ped.</summary>
        public static event PedInfoDelegate OnRequestPedCheck;

        /// <summary>Raised when a ped has been run through dispatch.</summary>
        public static event PedInfoDelegate OnPedRanThroughDispatch;

        /// <summary>Raised when the player requests a check of a vehicle (by plate or VIN).</summary>
        public static event VehicleInfoDelegate OnRequestVehicleCheck;

        /// <summary>Raised when a vehicle has been run through dispatch (by plate or VIN).</summary>
        public static event VehicleInfoDelegate OnVehicleRanThroughDispatch;

        /// <summary>Raised when a vehicle has been stopped.</summary>
        public static event VehicleStopDelegate OnVehicleStopped;

        /// <summary>
        /// Every Invoke helper raises its event through ?., so nothing happens while no plugin is
        /// subscribed. Handlers run synchronously on the calling fiber in subscription order. An
        /// exception thrown by one handler skips the remaining handlers and reaches the internal
        /// caller.
        /// </summary>
        internal static void InvokePedStoppedEvent(Ped ped) => OnPedStopped?.Invoke(ped);

        internal static void InvokePedReleasedEvent(Ped ped) => OnPedReleased?.Invoke(ped);

        /// <summary>
        /// Handlers must check officer for null before using it, since an arrest made through the
        /// API passes none. frontCuffs is forwarded unchanged.
        /// </summary>
        internal static void InvokePedArrestedEvent(Ped ped, Ped officer, bool frontCuffs) =>
            OnPedArrested?.Invoke(ped, officer, frontCuffs);

        internal static void InvokePedPatDownEvent(Ped ped) => OnPedPatDown?.Invoke(ped);

        internal static void InvokeDeadPedSearchedEvent(Ped ped) => OnDeadPedSearched?.Invoke(ped);

        internal static void InvokePedSurrenderEvent(Ped ped) => OnPedSurrender?.Invoke(ped);

        /// <summary>
        /// Each of the three identification events has its own invocation list, so a subscriber
        /// must attach to every one it needs.
        /// </summary>
        internal static void InvokeIDGivenEvent(Ped ped, EGivenIdentification givenIdentification) =>
            OnIDGiven?.Invoke(ped, givenIdentification);

        internal static void InvokeDriverIDGivenEvent(Ped ped, EGivenIdentification givenIdentification) =>
            OnDriverIDGiven?.Invoke(ped, givenIdentification);

        internal static void InvokeOccupantIDGivenEvent(Ped ped, EGivenIdentification givenIdentification) =>
            OnOccupantIDGiven?.Invoke(ped, givenIdentification);

        /// <summary>
        /// onFootTrafficStop tells subscribers whether the request was made during an on-foot
        /// traffic stop. OnPedAskedToExitVehicle carries the same flag.
        /// </summary>
        internal static void InvokeDriverAskedToTurnOffEngineEvent(Ped ped, Vehicle vehicle, bool onFootTrafficStop) =>
            OnDriverAskedToTurnOffEngine?.Invoke(ped, vehicle, onFootTrafficStop);

        internal static void InvokePedAskedToExitVehicleEvent(Ped ped, Vehicle vehicle, bool onFootTrafficStop) =>
            OnPedAskedToExitVehicle?.Invoke(ped, vehicle, onFootTrafficStop);

        internal static void InvokeOnRequestPedCheckEvent(Ped ped) => OnRequestPedCheck?.Invoke(ped);

        internal static void InvokeOnPedRanThroughDispatchEvent(Ped ped) => OnPedRanThroughDispatch?.Invoke(ped);

        /// <summary>
        /// fromVin separates a VIN check from a plate check. The dispatch event below forwards the
        /// same flag.
        /// </summary>
        internal static void InvokeOnRequestVehicleCheckEvent(Vehicle vehicle, bool fromVin) =>
            OnRequestVehicleCheck?.Invoke(vehicle, fromVin);

        internal static void InvokeOnVehicleRanThroughDispatchEvent(Vehicle vehicle, bool fromVin) =>
            OnVehicleRanThroughDispatch?.Invoke(vehicle, fromVin);

        internal static void InvokeVehicleStoppedEvent(Vehicle vehicle) => OnVehicleStopped?.Invoke(vehicle);
    }
}
