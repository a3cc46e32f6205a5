// Stand-in for RagePluginHook's Rage API: enums about vehicles (entering, leaving, driving, class, locks, indicators).
using System;

namespace Rage;

/// <summary>Flags of the enter-vehicle task, valued as GTA's enter/exit flags.</summary>
[Flags]
public enum EnterVehicleFlags
{
    None = 0,
    WarpToSeat = 2,
    JackAnyone = 8,
    WarpIn = 16,
    AllowJacking = 32,
    BlockCloserDoor = 0x10000,
}

/// <summary>Flags of the leave-vehicle task, valued as GTA's enter/exit flags.</summary>
[Flags]
public enum LeaveVehicleFlags
{
    None = 0,
    WarpOut = 16,
    LeaveDoorOpen = 256,
}

/// <summary>Driving-style flags; the plug-in passes GTA's numeric driving styles.</summary>
[Flags]
public enum VehicleDrivingFlags
{
    None = 0,
}

/// <summary>Vehicle classes, valued as GTA's GET_VEHICLE_CLASS results.</summary>
public enum VehicleClass
{
    Compact = 0,
    Sedan = 1,
    SUV = 2,
    Coupe = 3,
    Muscle = 4,
    SportClassic = 5,
    Sport = 6,
    Super = 7,
    Motorcycle = 8,
    OffRoad = 9,
    Industrial = 10,
    Utility = 11,
    Van = 12,
    Cycle = 13,
    Boat = 14,
    Helicopter = 15,
    Plane = 16,
    Service = 17,
    Emergency = 18,
    Military = 19,
    Commercial = 20,
    Train = 21,
}

/// <summary>Temporary driving actions of the perform-driving-maneuver task, valued as GTA's temp-action ids.</summary>
public enum VehicleManeuver
{
    Wait = 1,
    SmallAdjustmentToTheLeft = 4,
    SmallAdjustmentToTheRight = 5,
    EmergencyBrake = 6,
    Brake = 27,
    ReverseStraightHard = 28,
    BurnOut = 30,
}

public enum VehicleLockStatus
{
    None = 0,
    Unlocked = 1,
    Locked = 2,
}

public enum VehicleIndicatorLightsStatus
{
    Off = 0,
    AllOff = Off,
    LeftOnly = 1,
    RightOnly = 2,
    Both = 3,
}
