/*
 * Drives a ped's vehicle to a parking position with a navmesh drive task on its own game fiber,
 * and reports the outcome through Result. Start sets Result to Running and launches ProcessCore,
 * which polls once per frame. The task ends Completed when the timeout expires, when the front of
 * the vehicle reaches the tolerance, or when the vehicle lingers too long near the spot. It ends
 * SpotBlocked when the periodic space check fails, and Failed when the driver or vehicle is lost.
 * If the drive task ends on its own, the last measured distance decides between Completed and
 * Canceled.
 */
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using Rage;
using System;

namespace PolicingRedefined.Engine.Tasks
{
	internal sealed class ParkWithNavmesh : EntityTask
	{
		private const float FallbackDist = 0.5f;
		/// <summary>
		/// Also used by StopInPlace as the length, in milliseconds, of the wait maneuver.
		/// </summary>
		private const int SpaceCheckInterval = 2000;
		/// <summary>
		/// Squared 2D distances: 256 is 16 m, where the close-park driving style begins, and 36 is
		/// 6 m, where the original style is restored.
		/// </summary>
		private const float CloseParkDistSq = 256.0f;
		private const float VeryCloseParkDistSq = 36.0f;
		/// <summary>
		/// Milliseconds. The close phase may last at most 15 s in total, and the vehicle may stay
		/// nearly still within it for at most 7 s.
		/// </summary>
		private const int MaxCloseParkTime = 15000;
		private const int MaxCloseStillTime = 7000;

		private const float DefaultParkSpaceMargin = 0.12f;

		internal enum ENavmeshParkResult
		{
			None,
			Running,
			Completed,
			SpotBlocked,
			Canceled,
			Failed
		}

		private readonly float _frontParkDist2D;

		internal readonly Ped Driver;
		internal readonly Vehicle DriverVehicle;
		internal readonly Vector3 ParkPosition;
		internal readonly Vector3 ParkDirection;
		internal readonly int ParkFlags;
		internal readonly float Speed;
		internal readonly float FrontParkDistSq;
		internal readonly int Timeout;
		internal readonly bool BrakeAtDestination;

		internal readonly float ParkSpaceMargin;
		internal readonly bool CheckSpace;

		internal ENavmeshParkResult Result { get; private set; }

		internal ParkWithNavmesh(Ped driver, Vehicle driverVehicle,
			Vector3 parkPosition, Vector3 parkDirection, int parkFlags, float speed,
			float frontParkDist2D, int timeout, bool brakeAtDestination = true,
			float parkSpaceMargin = DefaultParkSpaceMargin, bool checkSpace = true)
		{
			Driver = driver;
			DriverVehicle = driverVehicle;
			ParkPosition = parkPosition;
			ParkDirection = parkDirection;
			ParkFlags = parkFlags;
			Speed = speed;
			Timeout = timeout;
			// Stored squared so it can be compared with DistanceSquared2D without a square root; a
			// 2 m tolerance becomes 4.
			FrontParkDistSq = frontParkDist2D * frontParkDist2D;
			BrakeAtDestination = brakeAtDestination;
			ParkSpaceMargin = parkSpaceMargin;
			CheckSpace = checkSpace;
			_frontParkDist2D = frontParkDist2D;
		}

		internal override void Start()
		{
			Result = ENavmeshParkResult.Running;
			TaskFiber = GameFiber.StartNew(ProcessCore);
        }

		private protected override void ProcessCore()
		{
			if(!Driver.IsAvailable() || !DriverVehicle.Exists())
			{
				Result = ENavmeshParkResult.Failed;
				return;
			}
			NativeFunctions.SetDriverAbility(Driver, 1.0f);

			Vector3 parkDimensions = DriverVehicle.Model.GetAdjustedDimensions();

			// Clears bit 0 and sets bit 2 of the caller's flags; for example, ParkFlags 3 becomes
			// 6.
			int closeParkFlags = (ParkFlags & ~(1 << 0)) | (1 << 2);
			// Caps the navmesh fallback distance at the front tolerance; a 0.3 m tolerance gives
			// 0.3 rather than 0.5.
			float fallbackDist = Math.Min(FallbackDist, _frontParkDist2D);
			Task task = NativeFunctions.TaskVehicleGoToNavmesh(Driver, DriverVehicle, ParkPosition, Speed, ParkFlags, fallbackDist);

			Logger.LogDebug($"ParkWithNavmesh: Approaching with {Speed}m/s position {ParkPosition}. (Timeout: {Timeout}ms, Tolerance: {FrontParkDistSq}m, Brake: {BrakeAtDestination}).");

			// The close-park and slow timers start unstarted. Once closeParkTimer has been reset,
			// the close branch keeps running even if the vehicle drifts back beyond 16 m.
			Timer closeParkTimer = new Timer(start: false);
			Timer slowTimer = new Timer(start: false);
			Timer spaceCheckTimer = new Timer();
			Timer timeoutTimer = new Timer();
			bool veryCloseChanged = false;
			// A value of -1 means no distance has been measured yet, so the final check at the end
			// treats it as Canceled.
			float frontDistSq = -1.0f;

			while(EntryPoint.IsOnDuty && Driver.IsAvailable() && DriverVehicle.Exists() && task.IsActive)
			{
				if(timeoutTimer.Ago(Timeout))
				{
					StopInPlace();
					Result = ENavmeshParkResult.Completed;
					return;
				}

				frontDistSq = DriverVehicle.FrontPosition.DistanceSquared2D(ParkPosition);
				if(frontDistSq <= FrontParkDistSq)
				{
					StopInPlace();
					Result = ENavmeshParkResult.Completed;
					return;
				}

				if(frontDistSq <= CloseParkDistSq || closeParkTimer.HasStarted())
				{
					if(!closeParkTimer.HasStarted())
					{
						NativeFunctions.SetDriveTaskDrivingStyle(Driver, closeParkFlags);
						// Reset starts the timer, so this style switch happens once, on the first
						// frame within 16 m.
						closeParkTimer.Reset();
					}
					else if(frontDistSq <= VeryCloseParkDistSq && !veryCloseChanged)
					{
						// The guard flag makes the switch back to the caller's flags happen only
						// once, on the first close-phase frame within 6 m.
						veryCloseChanged = true;
						NativeFunctions.SetDriveTaskDrivingStyle(Driver, ParkFlags);
					}

					if(closeParkTimer.Ago(MaxCloseParkTime))
					{
						StopInPlace();
						Result = ENavmeshParkResult.Completed;
						return;
					}
					else if(Driver.Speed < 0.2f)
					{
						if(slowTimer.Ago(MaxCloseStillTime))
						{
							StopInPlace();
							Result = ENavmeshParkResult.Completed;
							return;
						}
					}
					else
					{
						// Any movement at or above 0.2 restarts the stillness count, so only a
						// continuous 7 s near-stop ends the task.
						slowTimer.Reset();
					}
				}

				if(CheckSpace && spaceCheckTimer.Ago(SpaceCheckInterval))
				{
					// Tests the target spot against the model's adjusted dimensions plus
					// ParkSpaceMargin.
					if(!WorldHelper.IsSpaceForVehicleClear(DriverVehicle, ParkPosition, ParkDirection,
						parkDimensions, ParkSpaceMargin, true))
					{
						StopInPlace();
						Result = ENavmeshParkResult.SpotBlocked;
						return;
					}
				}

				GameFiber.Yield();
			}

			// The loop may also end because the officer went off duty or the drive task became
			// inactive; only a lost driver or vehicle counts as Failed.
			if(!Driver.IsAvailable() || !DriverVehicle.Exists())
			{
				Result = ENavmeshParkResult.Failed;
				return;
			}

			// Doubles the squared tolerance, which widens the distance by a factor of about 1.41;
			// a 2 m tolerance gives 4, then 8, so the limit is about 2.83 m.
			float frontParkDistSq = FrontParkDistSq * 2.0f;
			Result = (frontDistSq >= 0 && frontDistSq <= frontParkDistSq ? ENavmeshParkResult.Completed : ENavmeshParkResult.Canceled);

			return;
		}

		private void StopInPlace()
		{
			Driver.Tasks.Clear();
			// Holds the vehicle for SpaceCheckInterval (2000 ms) after its tasks are cleared.
			if(BrakeAtDestination) Driver.Tasks.PerformDrivingManeuver(DriverVehicle, VehicleManeuver.Wait, SpaceCheckInterval);
		}
	}
}
