/*
 * Chooses a place beside the road where a vehicle can stop, using the road-side points built for a
 * Road. TryGetPulloverSpot uses GetRightSideIndex to pick the side lying to the vehicle's right,
 * sorts that side's points by distance to the vehicle and passes them to TryGetPulloverSpotOnSide;
 * if nothing fits, the opposite side is tried the same way. A candidate must be at least 12.5 m
 * away and not behind the vehicle's front. The spot is then moved right of the side's direction,
 * starting 1.2 m out and stepping back 0.005 m at a time until WorldHelper reports enough clear
 * space for the vehicle.
 */
using System.Collections.Generic;
using System.Linq;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using Rage;

namespace PolicingRedefined.Engine.Entities.Roads
{
    internal static class PulloverSpot
    {
        /// <summary>
        /// Squared so it can be compared directly with squared distances: 12.5 × 12.5 = 156.25.
        /// </summary>
        private const float MinDistSqToVehicle = 12.5f * 12.5f;
        private const float StartRightOffset = 1.2f;
        /// <summary>
        /// The offset searches stop once the offset falls below −0.2 m, but only an offset of zero
        /// or more is used as the shifted spot.
        /// </summary>
        private const float MinRightOffset = 0 - 0.2f;

        internal static bool TryGetPulloverSpot(Road road, Vehicle vehicle, out RoadSide pulloverSpot)
        {
            // Side 1 is chosen when the nearest RoadSides1 point lies to the vehicle's right;
            // otherwise side 2 is preferred.
            var isOnSide1 = GetRightSideIndex(road, vehicle) == 1;
            if (isOnSide1)
            {
                Logger.LogDebug($"PulloverSpot: Preferring side 1 for pullover. (Road: {road.MainNode})");
                // Points are sorted nearest first, so the closest usable point or pair on this
                // side wins.
                var side1Positions = road.RoadSides1.OrderBy(traceInfo => traceInfo.Position.DistanceSquared(vehicle))
                    .ToList();

                if (TryGetPulloverSpotOnSide(vehicle, side1Positions, out pulloverSpot)) return true;
            }
            else
            {
                Logger.LogDebug($"PulloverSpot: Preferring side 2 for pullover. (Road: {road.MainNode})");
                var side2Positions = road.RoadSides2.OrderBy(traceInfo => traceInfo.Position.DistanceSquared(vehicle))
                    .ToList();

                if (TryGetPulloverSpotOnSide(vehicle, side2Positions, out pulloverSpot)) return true;
            }

            Logger.LogDebug(
                $"Trying opposite site for pullover. (Road: {road.MainNode}, WasSide1: {isOnSide1})");
            // Runs only when the preferred side produced no spot; it is the last attempt, and its
            // result is returned as is.
            var sidePositions = (isOnSide1 ? road.RoadSides2 : road.RoadSides1).OrderBy(traceInfo =>
                traceInfo.Position.DistanceSquared(vehicle)).ToList();

            return TryGetPulloverSpotOnSide(vehicle, sidePositions, out pulloverSpot);
        }

        private static bool TryGetPulloverSpotOnSide(Vehicle vehicle, List<RoadSide> sidePositions, out RoadSide pulloverSpot)
        {
            // With no points on this side there is nothing to test, so the search fails with a
            // default spot.
            if (sidePositions.Count == 0)
            {
                pulloverSpot = default;
                return false;
            }

            // The adjusted dimensions are computed once and reused by every clear-space check
            // below.
            var adjustedDimensions = vehicle.Model.GetAdjustedDimensions();
            // A single point is checked on its own; two or more points are checked as consecutive
            // pairs.
            switch (sidePositions.Count)
            {
                case 1:
                {
                    var traceInfo = sidePositions[0];
                    // The lone point must be at least 12.5 m from the vehicle's front position.
                    var canPullover = traceInfo.Position.DistanceSquared(vehicle.FrontPosition) >=
                                      MinDistSqToVehicle;
                    if (canPullover)
                    {
                        var directionWithoutZ =
                            (traceInfo.Position - vehicle.FrontPosition).ToNormalized();

                        // A dot product of zero or more means the point is not behind the front; a
                        // point exactly to the side counts as ahead.
                        var facesTowardsDestination =
                            Vector3.Dot(directionWithoutZ, vehicle.ForwardVector) >= 0f;

                        // Valid direction.
                        if (facesTowardsDestination)
                        {
                            // Cross with world up points to the right of the side's direction:
                            // direction (0,1,0) gives (1,0,0).
                            var pulloverDirection =
                                Vector3.Cross(traceInfo.Direction, Vector3.WorldUp);
                            var rightOffset = StartRightOffset;

                            var position = traceInfo.Position + pulloverDirection * rightOffset;
                            // Going from 1.2 down to 0 takes 240 steps; the loop gives up after
                            // about 280 steps, once the offset drops below −0.2.
                            while (!WorldHelper.IsSpaceForVehicleClear(vehicle, position, traceInfo.Direction,
                                       adjustedDimensions, 0.2f, false))
                            {
                                rightOffset -= 0.005f;
                                if (rightOffset < MinRightOffset) break;

                                position = traceInfo.Position + pulloverDirection * rightOffset;
                            }

                            // Any offset below zero, whether found clear or reached when the loop
                            // gave up, fails this branch, and the method returns false.
                            if (rightOffset >= 0)
                            {
                                // RoadSide is a struct and the list indexer returned a copy, so
                                // moving this position leaves the entry in sidePositions
                                // unchanged.
                                traceInfo.Position = position;
                                pulloverSpot = traceInfo;
                                return true;
                            }
                        }
                    }
                }
                    break;
                default:
                {
                    // Pairs are neighbours in distance order (nearest and second nearest, and so
                    // on), not necessarily neighbours along the road.
                    for (var i = 1; i < sidePositions.Count; i++)
                    {
                        var traceInfo1 = sidePositions[i - 1];
                        var traceInfo2 = sidePositions[i];
                        // A pair is skipped if either point is closer than 12.5 m to the vehicle.
                        if (traceInfo1.Position.DistanceSquared(vehicle) < MinDistSqToVehicle ||
                            traceInfo2.Position.DistanceSquared(vehicle) < MinDistSqToVehicle) continue;

                        var direction1WithoutZ =
                            (traceInfo1.Position - vehicle.FrontPosition).ToNormalized();
                        var direction2WithoutZ =
                            (traceInfo2.Position - vehicle.FrontPosition).ToNormalized();

                        // True if vehicle faces away from the destination.
                        var isBehind = Vector3.Dot(direction1WithoutZ, vehicle.ForwardVector) < 0 ||
                                       Vector3.Dot(direction2WithoutZ, vehicle.ForwardVector) < 0;
                        // A pair is skipped if either point lies behind the vehicle's front.
                        if (isBehind) continue;

                        // Valid direction.
                        {
                            var currentCheckedLength = 0f;
                            // The scan steps along the segment in half-vehicle lengths: a 5 m
                            // vehicle tests points 0, 2.5, 5 m and so on from traceInfo1.
                            var deltaScanLength = vehicle.Length / 2;

                            var direction = (traceInfo2.Position - traceInfo1.Position).ToNormalized();

                            var position = traceInfo1.Position + direction * currentCheckedLength;

                            var foundSafe = false;
                            while (true)
                            {
                                if (WorldHelper.IsSpaceForVehicleClear(vehicle, position, direction, adjustedDimensions, 0.2f, false))
                                {
                                    foundSafe = true;
                                    break;
                                }

                                currentCheckedLength += deltaScanLength;
                                var newPosition = traceInfo1.Position + direction * currentCheckedLength;
                                // The scan stops once the next point would lie farther from
                                // traceInfo1 than traceInfo2 does; on a 10 m segment with 2.5 m
                                // steps, the 12.5 m point ends the scan.
                                if (newPosition.DistanceSquared(traceInfo1) >
                                    traceInfo1.Position.DistanceSquared(traceInfo2.Position)) break;

                                position = newPosition;
                            }

                            if (foundSafe)
                            {
                                var pulloverDirection = Vector3.Cross(direction, Vector3.WorldUp);
                                var rightOffset = StartRightOffset;

                                var optimalPosition = position + pulloverDirection * rightOffset;
                                while (!WorldHelper.IsSpaceForVehicleClear(vehicle, optimalPosition, direction,
                                           adjustedDimensions, 0.2f, false))
                                {
                                    rightOffset -= 0.005f;
                                    if (rightOffset < MinRightOffset) break;

                                    optimalPosition = position + pulloverDirection * rightOffset;
                                }

                                // If no offset of zero or more cleared, the unshifted scan
                                // position is used instead of failing.
                                var finalPosition = rightOffset >= 0 ? optimalPosition : position;
                                // The result takes the node and junction flag of whichever
                                // endpoint of the pair is closer to the final position.
                                var nearestSide = traceInfo1.Position.DistanceSquared(finalPosition) <
                                                  traceInfo2.Position.DistanceSquared(finalPosition)
                                    ? traceInfo1
                                    : traceInfo2;

                                pulloverSpot = new RoadSide(finalPosition, direction, nearestSide.Node, nearestSide.IsNodeJunction);
                                return true;
                            }
                        }
                    }
                }
                    break;
            }

            // Reached when the lone point or every pair failed its checks.
            pulloverSpot = default;
            return false;
        }

        /// <summary>
        /// Returns the side in which the vehicle is driving.
        /// </summary>
        private static int GetRightSideIndex(Road road, Vehicle vehicle)
        {
            // The closest road node might not be on the same side of the road as the player, so to make sure we don't
            // get any wrong side assignments, we need to find the closest road node.

            var node = road.RoadSides1.GetByShortestDistanceTo(vehicle.RightPosition).Position;

            // The vector points from the vehicle's right side toward the nearest side-1 point.
            var directionWithoutZ = (node - vehicle.RightPosition).ToNormalized();

            var dot = Vector3.Dot(directionWithoutZ, vehicle.RightVector);
            // A dot product of zero or more means that point is on the vehicle's right, so side 1
            // is reported; otherwise side 2.
            return dot >= 0 ? 1 : 2;
        }
    }
}
