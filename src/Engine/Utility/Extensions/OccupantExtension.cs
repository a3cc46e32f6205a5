/*
 * Pairs a ped with the vehicle and seat it occupies, and treats the ped's head as its position so
 * distance queries measure from there. SideOfVehicle is recomputed on each read. The implicit
 * conversion lets an occupant be passed where a Ped is expected.
 */
#region Usings

using Rage;
using static PolicingRedefined.Engine.Utility.Extensions.Occupant;

#endregion

namespace PolicingRedefined.Engine.Utility.Extensions;

internal sealed class Occupant(Vehicle vehicle, Ped ped, int seatIndex, string seatName) : ISpatial
{
	internal readonly Vehicle Vehicle = vehicle;
	internal readonly Ped Ped = ped;
	internal readonly int SeatIndex = seatIndex;
	internal readonly string SeatName = seatName;

	public Vector3 Position
	{
		get => Ped.GetBonePosition(PedBoneId.Head);
		// Read-only member - ignore
		set { }
	}

	internal ESideOfVehicle SideOfVehicle => GetPedsSideOfVehicle();

	private ESideOfVehicle GetPedsSideOfVehicle()
	{
		// Motorcycles and cycles always report Unknown.
		if (Vehicle.Class is VehicleClass.Motorcycle or VehicleClass.Cycle)
		{
			return ESideOfVehicle.Unknown;
		}

		Vector3 pelvisPos = Ped.GetBonePosition(PedBoneId.Pelvis);
		// Squared distances are enough because only their order matters, so the nearer of the
		// vehicle's right and left points decides the side.
		float right = pelvisPos.DistanceSquared(Vehicle.RightPosition);
		float left = pelvisPos.DistanceSquared(Vehicle.LeftPosition);

		if (right < left)
		{
			return ESideOfVehicle.RightSide;
		}
		if (right > left)
		{
			return ESideOfVehicle.LeftSide;
		}

		// Equal distances, such as a pelvis exactly midway between the two points, give Unknown.
		return ESideOfVehicle.Unknown;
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

	public static implicit operator Ped(Occupant value)
	{
		return value.Ped;
	}

	internal enum ESideOfVehicle
	{
		LeftSide,
		RightSide,
		Unknown,
	}
}

internal static class OccupantExtensions
{
	internal static bool IsAvailable(this Occupant? occupant)
	{
		// A null occupant counts as unavailable.
		return occupant is not null && occupant.Ped.IsAvailable();
	}
}
