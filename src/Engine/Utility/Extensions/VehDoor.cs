#region Usings

using PolicingRedefined.Engine.Natives;
using Rage;

#endregion

namespace PolicingRedefined.Engine.Utility.Extensions;

/// <summary>
/// Wraps a vehicle door with seat and bone data looked up by door index, and gives it a position so
/// it can be used in distance queries. Most members forward to the wrapped door or to native calls.
/// </summary>
internal sealed class VehDoor(VehicleDoor vehicleDoor) : ISpatial
{
	private readonly VehicleDoor _vehicleDoor = vehicleDoor;

	/// <summary>
	/// Indices past the end of the bone table give null, and Position then falls back to the entry
	/// position.
	/// </summary>
	private readonly string? _doorBone = vehicleDoor.Index < VehicleExtensions.DoorBones.Length
		? VehicleExtensions.DoorBones[vehicleDoor.Index]
		: null;

	internal readonly string? SeatBone = vehicleDoor.Index < VehicleExtensions.SeatBones.Length
		? VehicleExtensions.SeatBones[vehicleDoor.Index]
		: null;

	/// <summary>
	/// True only when a seat bone exists for this index and its name starts with seat_pside.
	/// </summary>
	internal readonly bool IsSeatPassengerSide = vehicleDoor.Index < VehicleExtensions.SeatBones.Length
		&& VehicleExtensions.SeatBones[vehicleDoor.Index]?.StartsWith("seat_pside") == true;

	internal Vehicle Vehicle => _vehicleDoor.Vehicle;

	internal int Index => _vehicleDoor.Index;

	internal bool IsFullyOpen => _vehicleDoor.IsFullyOpen;

	internal bool IsOpen => _vehicleDoor.IsDoorOpen();

	internal bool IsDamaged => _vehicleDoor.IsDamaged;

	internal float AngleRatio => _vehicleDoor.AngleRatio;

	internal bool CanBeEntered => _vehicleDoor.CanDoorBeEntered();

	internal Vector3 EntryPosition => NativeFunctions.GetEntryPosition(_vehicleDoor);

	public Vector3 Position
	{
		// Example: a door index outside DoorBones yields null here, so the door's entry position
		// from the native call is returned instead.
		get => _doorBone != null ? Vehicle.GetBonePosition(_doorBone) : EntryPosition;
		// Read-only member - ignore
		set { }
	}

	internal void BreakOff()
	{
		_vehicleDoor.BreakOff();
	}

	internal void Remove()
	{
		_vehicleDoor.Remove();
	}

	internal void Open(bool instantly)
	{
		_vehicleDoor.Open(instantly);
	}

	internal void Open(bool loose, bool instantly)
	{
		_vehicleDoor.Open(loose, instantly);
	}

	internal void Close(bool instantly)
	{
		_vehicleDoor.Close(instantly);
	}

	internal bool IsValid()
	{
		return _vehicleDoor.IsValid();
	}

	/// <summary>
	/// Passes the status and angle straight to the native, with -1 as the angle when none is given.
	/// </summary>
	internal void SetControl(int doorStatus, float angle = -1f)
	{
		NativeFunctions.SetVehicleDoorControl(_vehicleDoor, doorStatus, angle);
	}

	public float DistanceTo(Vector3 position)
	{
		return Position.DistanceTo(position);
	}

	public float DistanceTo(ISpatial spatialObject)
	{
		return Position.DistanceTo(spatialObject);
	}

	public float DistanceTo2D(Vector3 position)
	{
		return Position.DistanceTo2D(position);
	}

	public float DistanceTo2D(ISpatial spatialObject)
	{
		return Position.DistanceTo2D(spatialObject);
	}

	public float TravelDistanceTo(Vector3 position)
	{
		return Position.TravelDistanceTo(position);
	}

	public float TravelDistanceTo(ISpatial spatialObject)
	{
		return Position.TravelDistanceTo(spatialObject);
	}
}
