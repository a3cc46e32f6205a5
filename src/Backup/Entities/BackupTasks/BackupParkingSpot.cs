using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using Rage;
using System.Collections.Generic;
using System.Linq;
using PolicingRedefined.Backup.Modules.Dispatch;

namespace PolicingRedefined.Backup.Entities.BackupTasks
{
    /// <summary>
    /// A static class that handles calculating the position and heading for backup units to park at.
    /// </summary>
    internal static class BackupParkingSpot
    {
        /// <summary>
        /// If the closest road node is further than this squared distance from the requested position, <see cref="TryGetSuitableRoadParkingPosition"/>
        /// falls back to a random position around the requested position.
        /// </summary>
        private const float MaxRoadParkingDistSq = 70 * 70;

        /// <summary>
        /// The maximum number of nodes that can be attempted before <see cref="TryGetSuitableRoadParkingPosition"/> stops trying to find a valid node to generate a parking position for.
        /// </summary>
        private const int MaxAttemptedNodes = 11;

        /// <summary>
        /// The radius around the requested position used to generate a random fallback position.
        /// </summary>
        private const float RoadParkingAround = 8f;

        /// <summary>
        /// If the player vehicle (used as a reference for where the backup unit should face) is further away than this squared distance,
        /// the suspect vehicle will be used as the reference vehicle instead.
        /// </summary>
        private const float PlayerVehicleRefDistSq = 15 * 15;
        
        /// <summary>
        /// The additional distance a unit will park behind a vehicle apart from the full model dimensions of each vehicle.
        /// </summary>
        private const float WaypointBuffer = 2.3f;

        /// <summary>
        /// Zones in which the road boundary position is always used for parking.
        /// </summary>
        private static readonly HashSet<uint> ZonesForceRoadBoundary = new HashSet<uint>
        {
            NativeFunctions.GetZoneAtCoords(new Vector3(-41.134f, 6497.034f, 30.9354f))
        };

        /// <summary>
        /// Gets the most recently spawned traffic stop unit, or reference vehicle if none exist.
        /// </summary>
        internal static Vehicle GetParkedReferenceVehicle(Vehicle referenceVehicle)
        {
            // Last() throws on an empty collection, so the empty case must return first.
            if (DispatchController.ActiveTrafficStopBackup.Count == 0)
            {
                return referenceVehicle;
            }
            // Get the last spawned traffic stop unit
            Vehicle lastUnitVehicle = DispatchController.ActiveTrafficStopBackup.Last().Vehicle.Entity;
            // The last unit's vehicle may already be gone, in which case the caller's vehicle is
            // used.
            if (!lastUnitVehicle.Exists())
            {
                return referenceVehicle;
            }
            return lastUnitVehicle;
        }

        /// <summary>
        /// Returns an approach point to the left of and well behind parkedVehicle, in its local
        /// frame. Example with two cars 2 m wide and 5 m long: X = -(1 + 2.3) * 1.28 = -4.22, Y =
        /// -(5 + 5 + 2.3) * 2.45 = -30.14.
        /// </summary>
        internal static Vector3 GetWaypointToParkBehindVehicle(Vehicle parkedVehicle, Vehicle vehicleToPark)
        {
            float PARKED_WIDTH = parkedVehicle.Model.Dimensions.X * 0.5f + WaypointBuffer;
            float DISTANCE_BEHIND = (parkedVehicle.Model.Dimensions.Y + vehicleToPark.Model.Dimensions.Y + WaypointBuffer);

            var offsetToMove = new Vector3(x: -PARKED_WIDTH * 1.28f, y: -DISTANCE_BEHIND * 2.45f, z: 0);
            return parkedVehicle.GetOffsetPosition(offsetToMove);
        }

        /// <summary>
        /// Returns the end point just behind parkedVehicle, shifted right by a quarter of the
        /// parking car's width. Example with the same cars: X = 2 / 4 = 0.5, Y = -12.3 * 1.1 =
        /// -13.53.
        /// </summary>
        internal static Vector3 GetFinalWaypointToParkBehindVehicle(Vehicle parkedVehicle, Vehicle vehicleToPark)
        {
            float PARKED_WIDTH = vehicleToPark.Width / 4;
            // The offset to position vehicleToPark behind parkedVehicle adjusts based on orientation.
            float DISTANCE_BEHIND = (parkedVehicle.Model.Dimensions.Y + vehicleToPark.Model.Dimensions.Y + WaypointBuffer);
            var offsetToMove = new Vector3(PARKED_WIDTH, y: -DISTANCE_BEHIND * 1.1f, z: 0);
            return parkedVehicle.GetOffsetPosition(offsetToMove);
        }

        /// <summary>
        /// Returns a point straight behind with no width offset. Example with two 5 m cars: (5 + 5)
        /// * 0.4 = 4 m behind, plus extraOffset.
        /// </summary>
        internal static Vector3 GetPositionToParkBehindVehicle(Vehicle parkedVehicle, Vehicle vehicleToPark, float extraOffset = 0f)
        {
            float DISTANCE_BEHIND = (parkedVehicle.Model.Dimensions.Y + vehicleToPark.Model.Dimensions.Y) * 0.4f + extraOffset;
            return parkedVehicle.GetOffsetPosition(new Vector3(0f, -DISTANCE_BEHIND, 0f));
        }

        /// <summary>
        /// The suspect vehicle is returned whenever the player vehicle is unusable, so callers get
        /// no null check from this method for the player side.
        /// </summary>
        internal static Vehicle GetReferenceVehicle()
        {
            Vehicle playerVehicle = Helper.CurrentPlayerVehicle ?? Helper.MainPlayer.LastVehicle;
            Vehicle suspectVehicle = TrafficStopHelper.GetSuspectVehicle();
            
            if (!playerVehicle.Exists())
            {
                Logger.LogDebug("BackupParkingSpot: Using suspect vehicle as reference because player vehicle does not exist.");
                return suspectVehicle;
            }

            bool playerInfrontOfSuspect = playerVehicle.IsInfrontOf(suspectVehicle);
            // If the player is in front of the suspect, or if the player vehicle is too far away, the suspect vehicle will be used as the reference.
            if (playerInfrontOfSuspect || playerVehicle.DistanceSquared(Helper.MainPlayer) > PlayerVehicleRefDistSq)
            {
                Logger.LogDebug($"BackupParkingSpot: Using suspect vehicle as reference because player vehicle is infront or too far way. (IsInfront: {playerInfrontOfSuspect})");
                return suspectVehicle;
            }
            return playerVehicle;
        }

        /// <summary>
        /// Search order is node 0 for the distance check, then node -1, then -n and +n alternately
        /// for n = 1 to 10. If no roadside spot fits, a raw node position is used. With no nodes at
        /// all, a random point within 8 m is used. nodeHeading is set on every return path.
        /// </summary>
        internal static Vector3 TryGetSuitableRoadParkingPosition(Vector3 requestedPos, Vehicle vehicle, out float nodeHeading)
        {
            // If the closest road node is too far from the requested position, fall back to a position around it.
            if (GetNthClosestNode(requestedPos, 0, out Vector3 closestNodePos, out _)
                && closestNodePos.DistanceSquared(requestedPos) > MaxRoadParkingDistSq)
            {
                nodeHeading = WorldHelper.GetPlayerVehicleWorldHeading();
                return requestedPos.Around2D(RoadParkingAround);
            }

            var closestNodes = new List<(Vector3 position, float heading)>();

            if (GetNthClosestNode(requestedPos, -1, out Vector3 closestRoadNode, out float closestRoadHeading))
            {
                if (GetSidePositionAtNode(requestedPos, closestRoadNode, closestRoadHeading, vehicle, out Vector3 closestSidePos))
                {
                    nodeHeading = closestRoadHeading;
                    Logger.LogDebug($"BackupParkingSpot: Found road side position at {closestSidePos} for {requestedPos}.");
                    return closestSidePos;
                }
                closestNodes.Add((closestRoadNode, closestRoadHeading));
            }

            Vector3 nodePos = Vector3.Zero;
            float nodeHead = int.MinValue;
            Vector3 sidePos = Vector3.Zero;
            bool foundParkingPosition = false;

            for (int n = 1; n < MaxAttemptedNodes; n++)
            {
                int numberOfNode = -n;

                // At n = 1 the index is -1, which was already tried before the loop, so only +1 is
                // attempted.
                if (numberOfNode != -1
                    && GetNthClosestNode(requestedPos, numberOfNode, out nodePos, out nodeHead))
                {
                    closestNodes.Add((nodePos, nodeHead));
                    foundParkingPosition = GetSidePositionAtNode(requestedPos, nodePos, nodeHead, vehicle, out sidePos);
                }
                // Any success returns at once, so this flag is always false when an iteration
                // starts.
                if (!foundParkingPosition
                    && GetNthClosestNode(requestedPos, n, out nodePos, out nodeHead))
                {
                    closestNodes.Add((nodePos, nodeHead));
                    foundParkingPosition = GetSidePositionAtNode(requestedPos, nodePos, nodeHead, vehicle, out sidePos);
                    numberOfNode = n;
                }

                if (foundParkingPosition)
                {
                    nodeHeading = nodeHead;
                    Logger.LogDebug($"BackupParkingSpot: Found road side position (n = {numberOfNode}) at {sidePos} for {requestedPos}.");
                    return sidePos;
                }
            }
            // closestNodes keeps every node fetched, in search order, so Find prefers the
            // nearest-ranked suitable node.
            if (closestNodes.Count != 0)
            {
                // Look for the first suitable position, else a completely random position out of the nodes gathered.
                (Vector3 position, float heading) nodeData =
                    closestNodes.Find(n => IsSidePositionSuitable(n.position, n.heading, vehicle))
                    is var foundNode && foundNode != default ? foundNode : closestNodes.Random();

                nodeHeading = nodeData.heading;
                Logger.LogDebug($"BackupParkingSpot: Could not find road side but found node position at {nodeData.position} for {requestedPos}.");
                return nodeData.position;
            }

            nodeHeading = WorldHelper.GetPlayerVehicleWorldHeading();
            Logger.LogDebug($"BackupParkingSpot: Could not find any suitable position for {requestedPos}. Falling back to around position.");
            return requestedPos.Around2D(RoadParkingAround);
        }

        /// <summary>
        /// Returns the side position at the specified node position.<br></br>
        /// Checks both boundaries at the specified node position, and determines if either position is suitable to park on.<br></br>
        /// If only one is found to be suitable, it is returned. Otherwise the closest of the two positions to the provided requestedPosition
        /// is returned, <i>if suitable.</i>
        /// </summary>
        /// <returns><see cref="true"/> if the position was successfully found according to the criteria above, else <see cref="false"/>.</returns>
        private static bool GetSidePositionAtNode(Vector3 requestedPos, Vector3 nodePosition, float nodeHeading, Vehicle vehicle, out Vector3 sidePosition)
        {
            // The boundary is computed once and reused as the fallback in every branch below.
            bool hasRoadBoundary = NativeFunctions.GetRoadBoundaryUsingHeading(
                nodePosition, 
                nodeHeading, 
                out Vector3 roadBoundary);

            // Suitability runs a box trace, so it is only evaluated on the paths that actually
            // fall back to the boundary.
            bool UseRoadBoundaryPosition()
            {
                return hasRoadBoundary && IsSidePositionSuitable(roadBoundary, nodeHeading, vehicle);
            }

            // In the city or a listed zone, only the road boundary is considered and side-of-road
            // positions are never queried.
            if (ForceRoadBoundaryPosition(nodePosition))
            {
                bool useBoundary = UseRoadBoundaryPosition();
                if (!useBoundary)
                {
                    sidePosition = Vector3.Zero;
                    return false;
                }

                sidePosition = roadBoundary;
                return true;
            }

            bool foundLeftSide = NativeFunctions.GetPositionBySideOfRoad(nodePosition, 0, out Vector3 leftSidePosition);
            bool foundRightSide = NativeFunctions.GetPositionBySideOfRoad(nodePosition, 1, out Vector3 rightSidePosition);

            if (!foundLeftSide && !foundRightSide)
            {
                bool useBoundary = UseRoadBoundaryPosition();
                sidePosition = useBoundary ? roadBoundary : Vector3.Zero;
                return useBoundary;
            }

            if (foundLeftSide && foundRightSide)
            {
                // Only the side nearer the requested position is tested. The farther side is never
                // tried, and a tie picks the right side.
                bool useLeftPosition = requestedPos.DistanceSquared(leftSidePosition) < requestedPos.DistanceSquared(rightSidePosition);
                if (useLeftPosition)
                {
                    if (IsSidePositionSuitable(leftSidePosition, nodeHeading, vehicle))
                    {
                        sidePosition = leftSidePosition;
                        return true;
                    }
                }
                else
                {
                    if (IsSidePositionSuitable(rightSidePosition, nodeHeading, vehicle))
                    {
                        sidePosition = rightSidePosition;
                        return true;
                    }
                }

                // At this point, one or both of left and right sides are not suitable, so just use road boundary if it works at this node position.
                if (UseRoadBoundaryPosition())
                {
                    sidePosition = roadBoundary;
                    return true;
                }
                sidePosition = Vector3.Zero;
                return false;
            }

            // At this point, only one side was found
            Vector3 suitableSidePosition = foundLeftSide ? leftSidePosition : rightSidePosition;
            if (IsSidePositionSuitable(suitableSidePosition, nodeHeading, vehicle))
            {
                sidePosition = suitableSidePosition;
                return true;
            }

            // If road boundary position is suitable, use it as a last resort.
            if (UseRoadBoundaryPosition())
            {
                sidePosition = roadBoundary;
                return true;
            }

            sidePosition = Vector3.Zero;
            return false;
        }

        /// <summary>
        /// Determines if the specified side position is suitable to place the specified vehicle.
        /// <br></br>
        /// This is determined by adding the height of the vehicle to the ground position above the side position, and then checking if the 
        /// vehicle's bounding box collides with any entities or objects at the position.
        /// </summary>
        internal static bool IsSidePositionSuitable(Vector3 sidePosition, float nodeHeading, Vehicle vehicle)
        {
            Vector3 groundNormal;
            // The ground snap only raises a position that sits below ground; one above ground is
            // left at its height.
            if (NativeFunctions.GetGroundZAndNormalFor3dCoord(sidePosition, out float groundZ, out Vector3 normal))
            {
                groundNormal = normal;
                // If sitting below ground, move position to ground position
                if (sidePosition.Z < groundZ)
                {
                    sidePosition.Z = groundZ;
                }
            }
            else
            {
                groundNormal = Vector3.WorldUp;
            }

            Vector3 direction = MathHelper.ConvertHeadingToDirection(nodeHeading);
            // The heading direction is projected onto the ground plane, so the box tilts with the
            // slope. On flat ground forwardDir equals the heading direction.
            Vector3 forwardDir = (direction - groundNormal * Vector3.Dot(direction, groundNormal)).ToNormalized();
            Vector3 rightDir = Vector3.Cross(forwardDir, groundNormal);

            // The axes map to X = right, Y = forward and Z = ground normal, matching the model
            // dimensions' width, length and height.
            Quaternion rot = Quaternion.FromAxes(rightDir, forwardDir, groundNormal);

            Vector3 modelDimensions = vehicle.Model.Dimensions;
            // Example with a 1.6 m tall model: the centre is lifted 1.1 m, so the box bottom sits
            // 0.3 m above ground.
            sidePosition += groundNormal * ((modelDimensions.Z / 2f) + 0.3f);   // Assume the midpoint of the model is where the position is to offset the bounding box above ground

            // Small buffer to ensure there is enough room for adequate parking.
            modelDimensions.X += 0.12f;
            // Height gets no padding because of the 0.3 m lift above.
            modelDimensions.Y += 0.12f;

            // The vehicle itself is excluded. Peds are not in the flags, so a ped standing there
            // does not make the spot unsuitable.
            HitResult hit = World.TraceBox(sidePosition, rot, modelDimensions, TraceFlags.IntersectWorld | TraceFlags.IntersectVehicles | TraceFlags.IntersectObjects, vehicle);
            return !hit.Hit;
        }

        private static bool ForceRoadBoundaryPosition(Vector3 nodePosition)
        {
            return NativeFunctions.IsInCity(nodePosition)
                || ZonesForceRoadBoundary.Contains(NativeFunctions.GetZoneAtCoords(nodePosition));
        }

        /// <summary>
        /// Re-implementation of the Global function that does not rely on a reference vehicle model which would deny negative indexed nodes.
        /// </summary>
        private static bool GetNthClosestNode(Vector3 position, int n, out Vector3 nodePosition, out float nodeHeading)
        {
            return NativeFunctions.GetNthClosestVehicleNodeWithHeading(
                position, 
                n, 
                out nodePosition, 
                out nodeHeading, 
                out _, 
                nodeFlags: 1, 
                zMeasureMult: 10.0f, 
                zTolerance: 0f);
        }
    }
}
