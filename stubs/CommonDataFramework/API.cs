// Stand-in for CommonDataFramework: its events and plug-in state.
using CommonDataFramework.Modules.PedDatabase;
using CommonDataFramework.Modules.VehicleDatabase;
using Rage;

namespace CommonDataFramework.API;

public delegate void PedDataRemovedEventHandler(Ped ped, PedData pedData);

public delegate void VehicleDataRemovedEventHandler(Vehicle vehicle, VehicleData vehicleData);

public static class CDFEvents
{
    // Raised when the ped of a record no longer exists and its record is dropped.
    public static event PedDataRemovedEventHandler OnPedDataRemoved;

    // Raised when the vehicle of a record no longer exists and its record is dropped.
    public static event VehicleDataRemovedEventHandler OnVehicleDataRemoved;

    internal static void RaisePedDataRemoved(Ped ped, PedData data) => OnPedDataRemoved?.Invoke(ped, data);

    internal static void RaiseVehicleDataRemoved(Vehicle vehicle, VehicleData data) => OnVehicleDataRemoved?.Invoke(vehicle, data);
}

public static class CDFFunctions
{
    // The library keeps no files to load: its records are made on demand, so it is ready as soon as it is loaded.
    public static bool IsPluginReady() => true;
}
