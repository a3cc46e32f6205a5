// Stand-in for RagePluginHook's Rage API: vehicles with seats, occupants, doors, plate, siren and lights.
namespace Rage;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

public class Vehicle : Entity
{
    private static int _plateCounter;
    private readonly Dictionary<int, Ped> _seats = new();
    private VehicleDoor[] _doors;

    public Vehicle(Model model, Vector3 position, float heading) : base(model, position, heading)
    {
        Health = MaxHealth = 1000;
        LicensePlate = $"{(12 + _plateCounter++) % 100:00}SAN{(int)Handle.Value % 1000:000}";
        Console.WriteLine($"[vehicle] spawned {model.Name} #{Handle} plate {LicensePlate} at {position}");
    }

    public string LicensePlate { get; set; }
    public bool IsSirenOn { get; set; }
    public bool IsSirenSilent { get; set; }
    public bool IsEngineOn { get; set; } = true;
    public float FuelLevel { get; set; } = 65f;
    public Color PrimaryColor { get; set; } = Color.Black;
    public Color SecondaryColor { get; set; } = Color.Black;
    public VehicleIndicatorLightsStatus IndicatorLightsStatus { get; set; }
    public VehicleLockStatus LockStatus { get; set; }
    public bool IsStolen { get; set; }
    public bool IsDamaged => Health < MaxHealth;

    public bool IsPoliceVehicle => Model.IsPoliceVehicle;
    public bool IsEmergencyVehicle => Model.IsEmergencyVehicle;
    public bool HasSiren => Model.IsEmergencyVehicle;
    public bool IsCar => Model.IsCar;
    public bool IsBike => Model.IsBike;
    public bool IsBicycle => Model.IsBicycle;
    public bool IsQuadBike => Model.IsQuadBike;
    public bool IsAmphibiousQuadBike => false;
    public bool IsHelicopter => Model.IsHelicopter;
    public bool IsPlane => Model.IsPlane;
    public bool IsBoat => Model.IsBoat;
    public bool IsTrain => Model.IsTrain;
    public VehicleClass Class => Model.VehicleClass;

    public Ped Driver => GetPedOnSeat(-1);

    /// <summary>The driver's task (e.g. a drive) moves the vehicle.</summary>
    protected override void Update() => Driver?.Tasks.Update();
    public Ped[] Occupants => _seats.OrderBy(s => s.Key).Select(s => s.Value).Where(p => p.IsValid()).ToArray();
    private Ped[] Passengers => _seats.Where(s => s.Key >= 0).OrderBy(s => s.Key).Select(s => s.Value).Where(p => p.IsValid()).ToArray();
    public int PassengerCount => Passengers.Length;
    public int PassengerCapacity => Math.Max(0, Model.NumberOfSeats - 1);
    public int FreePassengerSeatsCount => PassengerCapacity - PassengerCount;
    public int FreeSeatsCount => PassengerCapacity + 1 - Occupants.Length;

    public Ped GetPedOnSeat(int seatIndex) => _seats.TryGetValue(seatIndex, out Ped p) && p.IsValid() ? p : null;

    public bool IsSeatFree(int seatIndex) => seatIndex >= -1 && seatIndex < PassengerCapacity && GetPedOnSeat(seatIndex) == null;

    internal void SetSeat(int seatIndex, Ped ped)
    {
        if (ped == null) _seats.Remove(seatIndex);
        else _seats[seatIndex] = ped;
    }

    /// <summary>The first free seat from the driver's on, or null when the vehicle is full.</summary>
    public int? GetFreeSeatIndex()
    {
        for (int seat = -1; seat < PassengerCapacity; seat++)
            if (IsSeatFree(seat)) return seat;
        return null;
    }

    public bool HasTowArm => Model.Name.StartsWith("towtruck", StringComparison.OrdinalIgnoreCase);

    public void TowVehicle(Vehicle vehicle, bool rear)
    {
        if (vehicle == null || !vehicle.IsValid()) return;
        // The rear argument is ignored and the towed vehicle is simply attached behind this one at
        // a fixed gap, whatever this vehicle's model is; in the game the tow truck's arm hooks and
        // lifts the vehicle.
        vehicle.AttachTo(this, 0, new Vector3(0f, -(Model.Dimensions.Y + vehicle.Model.Dimensions.Y) / 2f, 0.3f), default);
    }

    private static readonly string[] VehicleBones =
    {
        "BODYSHELL", "chassis", "boot", "bonnet", "door_dside_f", "door_pside_f", "door_dside_r", "door_pside_r",
        "seat_dside_f", "seat_pside_f", "seat_dside_r", "seat_pside_r", "wheel_lf", "wheel_rf", "wheel_lr", "wheel_rr",
    };

    private static readonly string[] BikeBones = { "BODYSHELL", "chassis", "seat_dside_f", "wheel_lf", "wheel_lr" };

    protected override string[] BoneNames => IsBike || IsBicycle ? BikeBones : VehicleBones;

    /// <summary>Bone offsets from the vehicle's size: doors and seats at the sides (driver side left), wheels at the corners.</summary>
    protected override Vector3 BoneOffset(string boneName)
    {
        Vector3 d = Model.Dimensions;
        float side = boneName.Contains("dside") || boneName.EndsWith("_lf") || boneName.EndsWith("_lr") ? -1f : 1f;
        float along = boneName.EndsWith("_f") || boneName.EndsWith("lf") || boneName.EndsWith("rf") ? 1f : -1f;
        if (boneName == "boot") return new Vector3(0f, -d.Y / 2f, 0.2f);
        if (boneName == "bonnet") return new Vector3(0f, d.Y / 2f, 0.2f);
        if (boneName.StartsWith("door")) return new Vector3(side * d.X / 2f, along > 0 ? 0.4f : -0.6f, 0f);
        if (boneName.StartsWith("seat")) return new Vector3(side * d.X / 4f, along > 0 ? 0.3f : -0.7f, 0f);
        if (boneName.StartsWith("wheel")) return new Vector3(side * d.X / 2f, along * d.Y / 3f, -d.Z / 2f);
        return default;
    }

    public VehicleDoor[] GetDoors()
    {
        if (_doors == null)
        {
            int count = IsBike || IsBicycle || IsQuadBike ? 0 : 6;
            _doors = Enumerable.Range(0, count).Select(i => new VehicleDoor(this, i)).ToArray();
        }
        return _doors;
    }

    public VehicleDoor[] Doors => GetDoors();

    public void Repair()
    {
        Health = MaxHealth;
        foreach (VehicleDoor door in GetDoors()) door.IsDamaged = false;
    }

    public override void Delete()
    {
        foreach (Ped ped in Occupants) ped.LeaveVehicleNow(true);
        base.Delete();
    }
}

/// <summary>One door of a vehicle: 0 front left, 1 front right, 2 rear left, 3 rear right, 4 hood, 5 trunk.</summary>
public class VehicleDoor
{
    internal VehicleDoor(Vehicle vehicle, int index)
    {
        Vehicle = vehicle;
        Index = index;
    }

    public Vehicle Vehicle { get; }
    public int Index { get; }
    public float AngleRatio { get; set; }
    public bool IsOpen => AngleRatio > 0.01f;
    public bool IsFullyOpen => AngleRatio >= 0.99f;
    public bool IsDamaged { get; set; }
    private bool IsBroken { get; set; }

    public bool IsValid() => Vehicle.IsValid() && !IsBroken;

    /// <summary>
    /// Both Open overloads ignore their arguments and set the door fully open at once; in the game
    /// a door opened without the instant flag swings open over time.
    /// </summary>
    public void Open(bool instantly) => AngleRatio = 1f;
    public void Open(bool loose, bool instantly) => AngleRatio = 1f;
    public void Close(bool instantly) => AngleRatio = 0f;

    public void Remove() => BreakOff();

    public void BreakOff()
    {
        IsBroken = true;
        AngleRatio = 0f;
    }
}
