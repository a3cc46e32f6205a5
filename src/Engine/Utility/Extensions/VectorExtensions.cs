/*
 * Converts game vectors to 2D or audio-library vectors and supplies the distance, alignment and
 * perpendicular math used by the nearest-element searches. Distances stay squared to avoid square
 * roots.
 */
using IrrKlang;
using Rage;
using System;
using System.Runtime.CompilerServices;

namespace PolicingRedefined.Engine.Utility.Extensions
{
    internal static class VectorExtensions
    {
        #region Conversion
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static Vector2 ToVector2(this Vector3 vector3) => new Vector2(vector3.X, vector3.Y);

        /// <summary>
        /// Copies X, Y and Z in the same order into IrrKlang's vector type.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static Vector3D ToAudio3D(this Vector3 vector3) => new Vector3D(vector3.X, vector3.Y, vector3.Z);
        #endregion

        #region Distance
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static float DistanceSquared(this ISpatial spatial, ISpatial spatial2) => Vector3.DistanceSquared(spatial.Position, spatial2);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static float DistanceSquared(this ISpatial spatial, Vector3 vector3) => Vector3.DistanceSquared(spatial.Position, vector3);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static float DistanceSquared(this Vector3 vector3, ISpatial spatial) => Vector3.DistanceSquared(vector3, spatial);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static float DistanceSquared(this Vector3 vector1, Vector3 vector2) => Vector3.DistanceSquared(vector1, vector2);

        /// <summary>
        /// Ignores Z; e.g. (3, 4, 100) against the origin gives 25.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static float DistanceSquared2D(this ISpatial spatial, Vector3 vector)
        {
            var vectorSpatial = spatial.Position;
            float xDifference = vectorSpatial.X - vector.X;
            float yDifference = vectorSpatial.Y - vector.Y;

            return xDifference * xDifference + yDifference * yDifference;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static float DistanceSquared2D(this Vector3 vector1, Vector3 vector2)
        {
            float xDifference = vector1.X - vector2.X;
            float yDifference = vector1.Y - vector2.Y;

            return xDifference * xDifference + yDifference * yDifference;
        }
        #endregion

        #region Angle
        /// <summary>
        /// Taking the absolute value makes opposite directions score like equal ones. For unit
        /// vectors the result runs from 0 (perpendicular) to 1 (parallel or opposite).
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static float AbsoluteDot(this Vector3 vector1, Vector3 vector2) => Math.Abs(Vector3.Dot(vector1, vector2));
        #endregion

        #region Perpendicular
        /// <summary>
        /// Crosses v with a world axis chosen by v's smaller-magnitude components, keeping that
        /// axis away from parallel to v so the cross product does not collapse. E.g. v = (0, 0, 1)
        /// has X and Y both 0, so the else branch picks WorldNorth because absY &lt; absZ. The
        /// result is not normalized, and a zero v yields a zero vector.
        /// </summary>
        internal static Vector3 GetPerpendicular(this Vector3 v)
        {
            var absX = Math.Abs(v.X);
            var absY = Math.Abs(v.Y);
            var absZ = Math.Abs(v.Z);
            if (absX < absY)
            {
                return Vector3.Cross(v, absX < absZ ? Vector3.WorldEast : Vector3.WorldUp);
            }
            else
            {
                return Vector3.Cross(v, absY < absZ ? Vector3.WorldNorth : Vector3.WorldUp);
            }
        }
        #endregion
    }
}
