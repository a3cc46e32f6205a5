using System;

using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Modules.PedStop;

using Rage;

namespace PolicingRedefined.Backup.Entities.BackupUnits
{
    /// <summary>
    /// Picks the ped or vehicle an action applies to: the nearest suitable one, for the player's actions the one the player faces.
    /// </summary>
    internal static class EntityChoosingHelper
    {
        private const float DefaultSelectionRange = 5f;

        // Cosine of the largest angle between the player's forward vector and the direction to the entity (60°).
        private const float FacingThreshold = 0.5f;

        #region Player: peds

        /// <summary>
        /// The nearest ped (alive or dead, on foot or in a vehicle) the player faces, optionally filtered.
        /// </summary>
        internal static bool GetAnyNearestPedPlayerIsFacing(out Ped ped, float maxDistance = DefaultSelectionRange, Func<Ped, bool> predicate = null)
        {
            ped = GetNearestPedPlayerIsFacing(maxDistance, p => predicate == null || predicate(p));
            return ped != null;
        }

        /// <summary>
        /// The nearest human the player faces to interact with (stop, talk to): not a cop or a backup officer.
        /// </summary>
        internal static bool GetNearestPedPlayerIsFacing(out Ped ped, bool includeDead, float maxDistance = DefaultSelectionRange)
        {
            ped = GetNearestPedPlayerIsFacing(maxDistance, p => p.IsHuman && (includeDead || p.IsAlive) && !p.IsPedALspdfrCop() && !p.IsPedBackupPed());
            return ped != null;
        }

        /// <summary>
        /// The nearest living human on foot the player faces (e.g. to tackle).
        /// </summary>
        internal static bool GetNearestPedOnFootPlayerIsFacing(out Ped ped, float maxDistance = DefaultSelectionRange)
        {
            ped = GetNearestPedPlayerIsFacing(maxDistance, p => p.IsAvailable() && !p.IsInAnyVehicle(true) && !p.IsPedBackupPed());
            return ped != null;
        }

        /// <summary>
        /// The nearest living human on foot the player faces who isn't stopped (e.g. to ask to leave).
        /// </summary>
        internal static bool GetNearestNonStoppedPedPlayerIsFacing(out Ped ped, float maxDistance = DefaultSelectionRange)
        {
            ped = GetNearestPedPlayerIsFacing(maxDistance, p => p.IsAvailable() && !p.IsInAnyVehicle(false) && !p.IsPedStopped()
                                                               && !p.IsPedBackupPed() && !p.IsPedALspdfrCop());
            return ped != null;
        }

        /// <summary>
        /// The nearest living backup ped the player faces.
        /// </summary>
        internal static bool GetNearestBackupPedPlayerIsFacing(out Ped ped, float maxDistance = DefaultSelectionRange)
        {
            ped = GetNearestPedPlayerIsFacing(maxDistance, p => p.IsAlive && p.IsPedBackupPed());
            return ped != null;
        }

        /// <summary>
        /// The nearest living human on foot the player can grab, facing or not.
        /// </summary>
        internal static bool GetNearestGrabablePed(out Ped ped, float maxDistance)
        {
            ped = GetNearestPed(Helper.MainPlayer.Position, maxDistance * maxDistance,
                p => p.IsAvailable() && !p.IsInAnyVehicle(true) && !p.IsPedBackupPed() && !p.IsPedALspdfrCop()
                     && !PedGrabTask.AllInstances.ContainsKey(p) && !PedGrabTask.PedsToIgnore.Contains(p));
            return ped != null;
        }

        /// <summary>
        /// The nearest dead human on foot around the player (to search, revive or drag).
        /// </summary>
        internal static bool GetNearestDeadPedForPlayer(out Ped ped, float maxDistance)
        {
            ped = GetNearestPed(Helper.MainPlayer.Position, maxDistance * maxDistance,
                p => p.IsDead && p.IsHuman && !p.IsInAnyVehicle(false) && !ExamineDeadPed.IsPedInAutopsy(p));
            return ped != null;
        }

        #endregion

        #region Backup: dead peds

        /// <summary>
        /// The nearest dead human around the rescuer that nobody treats, has treated or examines yet.
        /// </summary>
        internal static bool GetNearestDeadPedForAiCpr(Ped rescuer, out Ped ped, float maxDistanceSquared)
        {
            ped = rescuer.Exists()
                ? GetNearestPed(rescuer.Position, maxDistanceSquared,
                    p => p.IsDead && p.IsHuman && !PerformCPR.IsOrWasPatient(p) && !EMSUnit.IsActivePatient(p) && !ExamineDeadPed.IsPedInAutopsy(p))
                : null;
            return ped != null;
        }

        /// <summary>
        /// The nearest dead human around the coroner that no other coroner examines and no medic treats.
        /// </summary>
        internal static bool GetNearestDeadPedForCoroner(Ped coroner, out Ped ped, float maxDistanceSquared)
        {
            ped = coroner.Exists()
                ? GetNearestPed(coroner.Position, maxDistanceSquared,
                    p => p.IsDead && p.IsHuman && !ExamineDeadPed.IsPedInAutopsy(p) && !EMSUnit.IsActivePatient(p) && !PerformCPR.IsPatient(p))
                : null;
            return ped != null;
        }

        #endregion

        #region Vehicles

        /// <summary>
        /// The nearest vehicle (occupied or not) the player faces, other than the one the player sits in.
        /// </summary>
        internal static bool GetAnyNearestVehiclePlayerIsFacing(out Vehicle vehicle, float maxDistance = DefaultSelectionRange)
        {
            vehicle = GetNearestVehiclePlayerIsFacing(maxDistance, _ => true);
            return vehicle != null;
        }

        /// <summary>
        /// The nearest vehicle without occupants the player faces.
        /// </summary>
        internal static bool GetNearestEmptyVehiclePlayerIsFacing(out Vehicle vehicle, float maxDistance = DefaultSelectionRange, bool includeEmergencyVehicles = true)
        {
            vehicle = GetNearestVehiclePlayerIsFacing(maxDistance,
                v => v.Occupants.Length == 0 && (includeEmergencyVehicles || !v.Model.IsEmergencyVehicle));
            return vehicle != null;
        }

        /// <summary>
        /// Whether the vehicle exists and its body is within the distance of the reference entity.
        /// </summary>
        internal static bool IsNearbyVehicle(this Vehicle vehicle, Entity reference, float maxDistance)
        {
            return vehicle.Exists() && reference.Exists() && DistanceToVehicle(vehicle, reference.Position, out _) <= maxDistance;
        }

        #endregion

        #region Core

        private static Ped GetNearestPedPlayerIsFacing(float maxDistance, Func<Ped, bool> filter)
        {
            Ped player = Helper.MainPlayer;
            if (!player.Exists()) return null;

            Ped nearest = null;
            float nearestDistSq = maxDistance * maxDistance;
            foreach (Ped ped in World.GetAllPeds())
            {
                if (!ped.Exists() || ped == player) continue;

                float distSq = Vector3.DistanceSquared(player.Position, ped.Position);
                if (distSq > nearestDistSq || !IsPlayerFacing(player, ped.Position) || !filter(ped)) continue;

                nearest = ped;
                nearestDistSq = distSq;
            }

            return nearest;
        }

        private static Ped GetNearestPed(Vector3 center, float maxDistanceSquared, Func<Ped, bool> filter)
        {
            Ped player = Helper.MainPlayer;
            Ped nearest = null;
            float nearestDistSq = maxDistanceSquared;
            foreach (Ped ped in World.GetAllPeds())
            {
                if (!ped.Exists() || ped == player) continue;

                float distSq = Vector3.DistanceSquared(center, ped.Position);
                if (distSq > nearestDistSq || !filter(ped)) continue;

                nearest = ped;
                nearestDistSq = distSq;
            }

            return nearest;
        }

        private static Vehicle GetNearestVehiclePlayerIsFacing(float maxDistance, Func<Vehicle, bool> filter)
        {
            Ped player = Helper.MainPlayer;
            if (!player.Exists()) return null;

            Vehicle playerVehicle = player.CurrentVehicle;
            Vehicle nearest = null;
            float nearestDist = maxDistance;
            foreach (Vehicle vehicle in World.GetAllVehicles())
            {
                if (!vehicle.Exists() || vehicle == playerVehicle) continue;

                float dist = DistanceToVehicle(vehicle, player.Position, out Vector3 closestPoint);
                if (dist > nearestDist || (dist > 0f && !IsPlayerFacing(player, closestPoint)) || !filter(vehicle)) continue;

                nearest = vehicle;
                nearestDist = dist;
            }

            return nearest;
        }

        private static bool IsPlayerFacing(Ped player, Vector3 position)
        {
            Vector3 toTarget = position - player.Position;
            toTarget.Z = 0f;
            if (toTarget.LengthSquared() < 0.0001f) return true;

            Vector3 forward = player.ForwardVector;
            forward.Z = 0f;
            return Vector3.Dot(forward.ToNormalized(), toTarget.ToNormalized()) >= FacingThreshold;
        }

        /// <summary>
        /// Horizontal distance from a position to the vehicle's bounding box, and the closest point of the box.
        /// </summary>
        private static float DistanceToVehicle(Vehicle vehicle, Vector3 position, out Vector3 closestPoint)
        {
            Vector3 half = vehicle.Model.Dimensions * 0.5f;
            Vector3 local = vehicle.GetPositionOffset(position);
            Vector3 clamped = new(Clamp(local.X, -half.X, half.X), Clamp(local.Y, -half.Y, half.Y), 0f);

            closestPoint = vehicle.GetOffsetPosition(clamped);
            float dx = local.X - clamped.X;
            float dy = local.Y - clamped.Y;
            return (float)Math.Sqrt(dx * dx + dy * dy);
        }

        private static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        #endregion
    }
}
