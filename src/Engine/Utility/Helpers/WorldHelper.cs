using PolicingRedefined.Backup;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Natives.Enums;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;
using System.Collections.Generic;
using System.Linq;

namespace PolicingRedefined.Engine.Utility.Helpers
{
    internal static class WorldHelper
    {
        internal static float GetPlayerVehicleWorldHeading()
        {
            Vehicle veh = Helper.CurrentPlayerVehicle.Exists() ? Helper.CurrentPlayerVehicle : Helper.MainPlayer.LastVehicle;
            if (!veh.Exists()) return Helper.MainPlayer.Heading;
            return veh.Heading;
        }

        internal static void EnsureParkingWaypointClearance(Vehicle playerVehicle, Vector3 waypoint, float radiusSq)
        {
            Vehicle[] vehiclesInRange = World.GetAllVehicles()
                .Where(v => v.Exists() 
                && !v.IsPersistent 
                && v != playerVehicle 
                && !v.IsEmergencyVehicle() 
                && waypoint.DistanceSquared(v) < radiusSq
                && !BackupController.IsVehicleBackupVehicle(v))
                .ToArray();

            foreach (Vehicle vehicle in vehiclesInRange)
            {
                foreach (Ped ped in vehicle.Occupants)
                {
                    if (ped.Exists()) ped.Delete();
                }
                vehicle.Delete();
            }
        }

        internal static bool EnsureClearanceAtPosition(Vehicle vehicle, Vector3 position, out Entity hitEntity, params Vehicle[] vehiclesToIgnore)
        {
            HashSet<Vehicle> vehiclesToIgnoreSet = new(vehiclesToIgnore);
            Vehicle playerVehicle = Helper.CurrentPlayerVehicle ?? Helper.MainPlayer.LastVehicle;
            Quaternion orientation = playerVehicle != null ? playerVehicle.Orientation : vehicle.Orientation;

            // Run this three times to catch second obstructions like cars parked behind those nearly
            for (int i = 0; i < 3; i++)
            {
                HitResult hitResult = World.TraceBox(position, orientation, vehicle.Model.Dimensions,
                    TraceFlags.IntersectVehicles | TraceFlags.IntersectPeds, null);

                // Nothing in the way
                if (!hitResult.Hit)
                {
                    hitEntity = null;
                    return true;
                }

                if (hitResult.HitEntity is Vehicle hitVehicle)
                {
                    // Issue found so we will not spawn the vehicle here
                    if (hitVehicle.IsPersistent
                        || hitVehicle == vehicle
                        || hitVehicle == playerVehicle
                        || hitVehicle.IsEmergencyVehicle()
                        || vehiclesToIgnoreSet.Contains(hitVehicle)
                        || BackupController.IsVehicleBackupVehicle(hitVehicle))
                    {
                        hitEntity = hitVehicle;
                        return false;
                    }

                    hitVehicle.Delete();
                }
                else
                {
                    Ped hitPed = (Ped)hitResult.HitEntity;
                    if (hitPed.IsPersistent || hitPed.IsDead || hitPed == Helper.MainPlayer || hitPed.IsPedALspdfrCop())
                    {
                        hitEntity = hitPed;
                        return false;
                    }

                    hitPed.Delete();
                }
            }

            // Just in case, this is a safety check
            HitResult hitres = World.TraceBox(position, orientation, vehicle.Model.Dimensions,
                    TraceFlags.IntersectVehicles | TraceFlags.IntersectPeds, null);

            hitEntity = hitres.Hit ? hitres.HitEntity : null;
            return !hitres.Hit;
        }

        internal static bool EnsureClearanceAtPosition(Vector3 dimensions, Quaternion orientation, Vector3 position, params Vehicle[] vehiclesToIgnore)
        {
            HashSet<Vehicle> vehiclesToIgnoreSet = new(vehiclesToIgnore);
            Vehicle playerVehicle = Helper.CurrentPlayerVehicle ?? Helper.MainPlayer.LastVehicle;

            // Run this three times to catch second obstructions like cars parked behind those nearly
            for (int i = 0; i < 3; i++)
            {
                HitResult hitResult = World.TraceBox(position, orientation, dimensions,
                    TraceFlags.IntersectVehicles, null);

                // Nothing in the way
                if (!hitResult.Hit) return true;

                Vehicle hitVehicle = (Vehicle)hitResult.HitEntity;

                // Issue found so we will not spawn the vehicle here
                if (hitVehicle.IsPersistent
                    || hitVehicle == playerVehicle
                    || hitVehicle.IsEmergencyVehicle()
                    || vehiclesToIgnoreSet.Contains(hitVehicle)
                    || BackupController.IsVehicleBackupVehicle(hitVehicle))
                {
                    return false;
                }

                hitVehicle.Delete();
            }

            return false;
        }
        
        internal static bool IsSpaceForVehicleClear(
            Vehicle vehicle,
            Vector3 position,
            Vector3 direction,
            Vector3 dimensions,
            float margin = 0.12f,
            bool ignoreWorld = false)
        {
            /* Safe area detection explanation:
             * This method checks that a vehicle placed at the given position does not collide with entities in the world.
             * First we align the box with the ground and build its orientation from the direction
             * Then we lift the box above the ground, widen it by the margin and trace it
             */

            Vector3 up;
            if (NativeFunctions.GetGroundZAndNormalFor3dCoord(position, out float groundZ, out Vector3 groundNormal))
            {
                up = groundNormal;
                position.Z = groundZ;
            }
            else
            {
                up = Vector3.WorldUp;
            }

            Vector3 right = (direction - up * Vector3.Dot(direction, up)).ToNormalized();
            Vector3 forward = Vector3.Cross(right, up);
            Quaternion orientation = Quaternion.FromAxes(forward, right, up);
            position += up * (dimensions.Z / 2 + 0.4f);
            dimensions.X += margin;
            dimensions.Y += margin;

            TraceFlags flags = TraceFlags.IntersectVehicles;

            if (!ignoreWorld)
            {
                // Also check against the world and objects unless told to ignore them
                flags |= TraceFlags.IntersectWorld | TraceFlags.IntersectObjects;
            }

            HitResult result = World.TraceBox(position, orientation, dimensions, flags, vehicle);

            return !result.Hit;
        }
    }
}
