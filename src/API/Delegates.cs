/*
 * Callback signatures for the public API's events. Each passes the game entities involved, and
 * some add a flag or enum value saying how the event came about.
 */
using PolicingRedefined.Engine.Entities;
using Rage;

namespace PolicingRedefined.API
{
    public delegate void PedInfoDelegate(Ped ped);
    public delegate void VehicleInfoDelegate(Vehicle vehicle, bool fromVin);
    public delegate void IdentificationGivenDelegate(Ped ped, EGivenIdentification givenIdentification);
    /// <summary>
    /// Unlike TrafficStopDelegate, this one passes a single PRHandle rather than a ped and vehicle.
    /// </summary>
    public delegate void OnFootTrafficStopDelegate(PRHandle handle);
    public delegate void TrafficStopDelegate(Ped ped, Vehicle vehicle, bool onFootTrafficStop);
    public delegate void VehicleStopDelegate(Vehicle vehicle);
    public delegate void PedDelegate(Ped ped);
    public delegate void PedArrestedDelegate(Ped ped, Ped officer, bool frontCuffs);
}
