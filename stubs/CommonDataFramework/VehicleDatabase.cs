// Stand-in for CommonDataFramework: one vehicle record per vehicle, made when first asked for and then kept.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonDataFramework.API;
using CommonDataFramework.Modules.PedDatabase;
using Rage;

namespace CommonDataFramework.Modules.VehicleDatabase;

public enum EVinStatus
{
    Valid,
    Scratched,
}

public class VehicleDocument
{
    public EDocumentStatus Status { get; set; }
    public DateTime ExpirationDate { get; set; }
}

public class VehicleIdentificationNumber
{
    public string Number { get; set; }
    public EVinStatus Status { get; set; }

    public override string ToString() => Number;
}

public class VehicleData
{
    private const string VinCharacters = "ABCDEFGHJKLMNPRSTUVWXYZ0123456789";

    public VehicleData(Vehicle holder)
    {
        Holder = holder;
        var rnd = new Random(unchecked((int)(uint)holder.Handle * 7919 + 17));

        Ped driver = holder.Driver;
        bool ownedByDriver = driver is not null && driver.Exists() && driver.IsHuman && !holder.IsStolen && rnd.Next(100) < 70;
        Owner = ownedByDriver ? PedDataController.GetPedData(driver) : new PedData(null, rnd, rnd.Next(2) == 0);

        FillDocument(Registration, rnd, 80, 88, 92);
        FillDocument(Insurance, rnd, 82, 90, 93);

        var vin = new StringBuilder(17);
        for (int i = 0; i < 17; i++) vin.Append(VinCharacters[rnd.Next(VinCharacters.Length)]);
        Vin.Number = vin.ToString();
        Vin.Status = rnd.Next(100) < 3 ? EVinStatus.Scratched : EVinStatus.Valid;

        if (holder.IsStolen || rnd.Next(100) < 2) BOLOs.Add(holder.IsStolen ? "Reported stolen" : "Seen leaving the scene of a robbery");
    }

    // Rolls below valid, expired and revoked give those states; the rest have no document.
    private static void FillDocument(VehicleDocument document, Random rnd, int valid, int expired, int revoked)
    {
        int roll = rnd.Next(100);
        document.Status = roll < valid ? EDocumentStatus.Valid : roll < expired ? EDocumentStatus.Expired :
            roll < revoked ? EDocumentStatus.Revoked : EDocumentStatus.None;
        document.ExpirationDate = document.Status switch
        {
            EDocumentStatus.None => DateTime.MinValue,
            EDocumentStatus.Expired => DateTime.Today.AddDays(-rnd.Next(1, 400)),
            _ => DateTime.Today.AddDays(rnd.Next(20, 730)),
        };
    }

    public Vehicle Holder { get; }
    public PedData Owner { get; set; }
    public VehicleDocument Registration { get; } = new();
    public VehicleDocument Insurance { get; } = new();
    public VehicleIdentificationNumber Vin { get; } = new();
    public List<string> BOLOs { get; } = new();
    public bool HasAnyBOLOs => BOLOs.Count > 0;
}

public static class VehicleDataController
{
    private static readonly Dictionary<Vehicle, VehicleData> Records = new();

    // The record of a vehicle (made on first request); null for a vehicle that doesn't exist.
    public static VehicleData GetVehicleData(this Vehicle vehicle)
    {
        RemoveStaleRecords();
        if (vehicle is null || !vehicle.Exists()) return null;
        if (!Records.TryGetValue(vehicle, out VehicleData data))
            Records[vehicle] = data = new VehicleData(vehicle);
        return data;
    }

    // Drops the records of vehicles that no longer exist, raising CDFEvents.OnVehicleDataRemoved for each.
    private static void RemoveStaleRecords()
    {
        foreach (KeyValuePair<Vehicle, VehicleData> stale in Records.Where(r => r.Key is null || !r.Key.Exists()).ToList())
        {
            Records.Remove(stale.Key);
            CDFEvents.RaiseVehicleDataRemoved(stale.Key, stale.Value);
        }
    }
}
