/*
 * Finds the element of an array or list nearest to a point or spatial, optionally limited by a
 * filter or a squared-distance cap, and picks points by full or horizontal distance or by
 * alignment with an entity's facing. Public overloads only unwrap a spatial to its Position and
 * forward to private cores taking IList, so arrays and lists share one loop. Cores compare squared
 * distances from VectorExtensions, which keep the same order without square roots. Empty input
 * yields default, and on equal distances the later element wins because each comparison uses <=.
 */
using Rage;
using System;
using System.Collections.Generic;

namespace PolicingRedefined.Engine.Utility.Extensions
{
    internal static class DistanceExtensions
    {
        internal static T GetByShortestDistanceTo<T>(this T[] spatials, ISpatial spatial) where T : ISpatial
            => GetByShortestDistanceToCore<T>(spatials, spatial.Position);

        internal static T GetByShortestDistanceTo<T>(this List<T> spatials, ISpatial spatial) where T : ISpatial
            => GetByShortestDistanceToCore<T>(spatials, spatial.Position);

        internal static T GetByShortestDistanceTo<T>(this T[] spatials, Vector3 position) where T : ISpatial
            => GetByShortestDistanceToCore<T>(spatials, position);

        internal static T GetByShortestDistanceTo<T>(this List<T> spatials, Vector3 position) where T : ISpatial
            => GetByShortestDistanceToCore<T>(spatials, position);

        /// <summary>
        /// The minimum is seeded with the first element and only the rest are scanned, so a
        /// single-element list returns that element unchanged.
        /// </summary>
        private static T GetByShortestDistanceToCore<T>(this IList<T> spatials, Vector3 vector) where T : ISpatial
        {
            if (spatials.Count == 0)
            {
                return default;
            }

            var minSpatial = spatials[0];
            float minDistanceSquared = minSpatial.DistanceSquared(vector);

            for (var i = 1; i < spatials.Count; i++)
            {
                var current = spatials[i];
                float currentDistanceSquared = current.DistanceSquared(vector);

                // Because of <=, the last of several equally close elements becomes the result;
                // e.g. two items at squared distance 4 leave the second.
                if (currentDistanceSquared <= minDistanceSquared)
                {
                    minSpatial = current;
                    minDistanceSquared = currentDistanceSquared;
                }
            }

            return minSpatial;
        }

        internal static T GetByShortestDistanceTo<T>(this T[] spatials, ISpatial spatial, Func<T, bool> filter) where T : ISpatial
            => GetByShortestDistanceToCore<T>(spatials, spatial.Position, filter);

        internal static T GetByShortestDistanceTo<T>(this List<T> spatials, ISpatial spatial, Func<T, bool> filter)  where T : ISpatial
            => GetByShortestDistanceToCore<T>(spatials, spatial.Position, filter);

        /// <summary>
        /// Unlike the unfiltered core, this one seeds with default and float.MaxValue, since the
        /// first element may fail the filter; if no element passes, default is returned.
        /// </summary>
        private static T GetByShortestDistanceToCore<T>(this IList<T> spatials, Vector3 vector, Func<T, bool> filter) where T : ISpatial
        {
            if (spatials.Count == 0)
            {
                return default;
            }

            T minSpatial = default;
            float minDistanceSquared = float.MaxValue;

            for (var i = 0; i < spatials.Count; i++)
            {
                var current = spatials[i];

                // The filter runs on every element before its distance is computed.
                if (filter(current))
                {
                    var currentDistanceSquared = current.DistanceSquared(vector);

                    if (currentDistanceSquared <= minDistanceSquared)
                    {
                        minSpatial = current;
                        minDistanceSquared = currentDistanceSquared;
                    }
                }
            }

            return minSpatial;
        }

        internal static T GetByShortestDistanceTo<T>(this T[] spatials, ISpatial spatial, float maxDistanceSq, Func<T, bool> filter) where T : ISpatial
            => GetByShortestDistanceToCore<T>(spatials, spatial.Position, maxDistanceSq, filter);

        internal static T GetByShortestDistanceTo<T>(this List<T> spatials, ISpatial spatial, float maxDistanceSq, Func<T, bool> filter) where T : ISpatial
            => GetByShortestDistanceToCore<T>(spatials, spatial.Position, maxDistanceSq, filter);

        /// <summary>
        /// Uses the same scan as the filtered core, and the cap is checked only after the nearest
        /// passing element is found.
        /// </summary>
        private static T GetByShortestDistanceToCore<T>(this IList<T> spatials, Vector3 vector, float maxDistanceSq, Func<T, bool> filter) where T : ISpatial
        {
            if (spatials.Count == 0)
            {
                return default;
            }

            T minSpatial = default;
            float minDistanceSquared = float.MaxValue;

            for (var i = 0; i < spatials.Count; i++)
            {
                var current = spatials[i];

                if (filter(current))
                {
                    var currentDistanceSquared = current.DistanceSquared(vector);

                    if (currentDistanceSquared <= minDistanceSquared)
                    {
                        minSpatial = current;
                        minDistanceSquared = currentDistanceSquared;
                    }
                }
            }

            // The cap is a squared distance, so a 10-unit radius needs maxDistanceSq 100, and an
            // element at exactly 100 is still returned. If nothing passed the filter, the minimum
            // stays float.MaxValue and default results.
            if (minDistanceSquared > maxDistanceSq)
            {
                return default;
            }

            return minSpatial;
        }

        internal static Vector3 GetByShortestDistanceTo(this Vector3[] vectors, ISpatial spatial)
            => GetByShortestDistanceToCore(vectors, spatial.Position);

        internal static Vector3 GetByShortestDistanceTo(this List<Vector3> vectors, ISpatial spatial) 
            => GetByShortestDistanceToCore(vectors, spatial.Position);

        /// <summary>
        /// This is the Vector3 form of the unfiltered core, and on empty input it returns the zero
        /// vector, Vector3's default.
        /// </summary>
        private static Vector3 GetByShortestDistanceToCore(this IList<Vector3> vectors, Vector3 vector)
        {
            if (vectors.Count == 0)
            {
                return default;
            }

            var minVector = vectors[0];
            float minDistanceSquared = minVector.DistanceSquared(vector);

            for (var i = 1; i < vectors.Count; i++)
            {
                var current = vectors[i];
                float currentDistanceSquared = current.DistanceSquared(vector);

                if (currentDistanceSquared <= minDistanceSquared)
                {
                    minVector = current;
                    minDistanceSquared = currentDistanceSquared;
                }
            }

            return minVector;
        }

        internal static Vector3 GetByShortestDistance2DTo(this List<Vector3> vectors, ISpatial spatial, out float distance)
            => GetByShortestDistance2DToCore(vectors, spatial.Position, out distance);

        internal static Vector3 GetByShortestDistance2DTo(this Vector3[] vectors, ISpatial spatial, out float distance)
            => GetByShortestDistance2DToCore(vectors, spatial.Position, out distance);

        /// <summary>
        /// Only X and Y are compared, so height is ignored; e.g. from the origin, (3, 4, 50) at
        /// squared 2D distance 25 beats (6, 0, 0) at 36.
        /// </summary>
        private static Vector3 GetByShortestDistance2DToCore(this IList<Vector3> vectors, Vector3 vector, out float finalDistance)
        {
            // The -1 remains only for an empty list, since a square root is never negative.
            finalDistance = -1;

            if (vectors.Count == 0)
            {
                return default;
            }

            var minVector = vectors[0];
            var minDistanceSquared = minVector.DistanceSquared2D(vector);

            for (var i = 1; i < vectors.Count; i++)
            {
                var current = vectors[i];
                var currentDistanceSquared = current.DistanceSquared2D(vector);

                if (currentDistanceSquared <= minDistanceSquared)
                {
                    minVector = current;
                    minDistanceSquared = currentDistanceSquared;
                }
            }

            // The root is taken once, on the winner; e.g. squared 25 gives 5.
            finalDistance = (float)Math.Sqrt(minDistanceSquared);
            return minVector;
        }

        internal static T GetByShortestDistanceAndAngleTo<T>(this List<T> spatials, Entity entity, float tolerance) where T : ISpatial
            => GetByShortestDistanceAndAngleToCore(spatials, entity, tolerance);

        internal static T GetByShortestDistanceAndAngleTo<T>(this T[] spatials, Entity entity, float tolerance) where T : ISpatial
            => GetByShortestDistanceAndAngleToCore(spatials, entity, tolerance);

        /// <summary>
        /// Chooses the element whose direction from the entity lies most nearly along the entity's
        /// forward axis. Ahead and behind count alike because the dot product is absolute, and
        /// near-ties are broken by distance.
        /// </summary>
        private static T GetByShortestDistanceAndAngleToCore<T>(this IList<T> spatials, Entity entity, float tolerance) where T : ISpatial
        {
            if (spatials.Count == 0)
            {
                return default;
            }

            var entityForward = entity.ForwardVector;
            var minSpatial = spatials[0];
            // Despite its name, minAngle holds the absolute dot of the forward vector with the
            // unit direction to the element, so a larger value means closer alignment. For a unit
            // forward vector, 1 is straight ahead or behind and 0 is sideways.
            var minAngle = entityForward.AbsoluteDot((minSpatial.Position - entity.Position).ToNormalized());

            for (var i = 1; i < spatials.Count; i++)
            {
                var current = spatials[i];
                var currentAngle = entityForward.AbsoluteDot((current.Position - entity.Position).ToNormalized());
                // Alignment values within tolerance count as tied, and then the nearer element
                // wins; e.g. with tolerance 0.1, 0.95 and 0.9 tie, so the current element replaces
                // the best only if it is closer to the entity.
                if (Math.Abs(minAngle - currentAngle) <= tolerance)
                {
                    if (minSpatial.DistanceSquared(entity) > current.DistanceSquared(entity))
                    {
                        minSpatial = current;
                        minAngle = currentAngle;
                    }
                }
                else if (minAngle <= currentAngle)
                {
                    // Outside the tolerance the more aligned element wins; e.g. 0.9 beats 0.5 with
                    // tolerance 0.1.
                    minSpatial = current;
                    minAngle = currentAngle;
                }
            }

            return minSpatial;
        }
    }
}
