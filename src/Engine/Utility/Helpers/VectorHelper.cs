/*
 * Angle and vector math helpers. The closest point on a segment comes from a projection parameter
 * clamped to the segment ends. LerpAngle wraps the gap between two angles so it moves the short
 * way round the circle.
 */
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;
using System;

namespace PolicingRedefined.Engine.Utility.Helpers
{
    internal static class VectorHelper
    {
        internal static Vector3 GetClosestPointOnLineSegment(Vector3 linePointStart, Vector3 linePointEnd, Vector3 testPoint)
        {
            // Adapted from: https://stackoverflow.com/a/1501725

            Vector3 lineVector = linePointEnd - linePointStart;
            float lineLengthSquared = lineVector.LengthSquared(); // X^2 + Y^2 + Z^2
            Vector3 testPointVector = testPoint - linePointStart;
            float dotProduct = Vector3.Dot(lineVector, testPointVector);
            float t = dotProduct / lineLengthSquared;

            Vector3 projection;
            // t is the fraction along the segment. Values outside 0–1 snap to an endpoint. For
            // example, from (0,0,0) to (10,0,0) with test point (15,3,0): 150/100 gives 1.5, so
            // the end point is returned.
            if (t < 0) projection = linePointStart;
            else if (t > 1) projection = linePointEnd;
            else projection = linePointStart + t * (linePointEnd - linePointStart);

            return projection;
        }

        internal static float LerpAngle(float a, float b, float t)
        {
            float delta = Repeat(b - a, 360);
            // For example, a=350 and b=10 give -340, which wraps to 20. So the result moves from
            // 350 toward 370.
            if (delta > 180) delta -= 360;
            return a + delta * MathHelper.Clamp(t, 0, 1);
        }

        internal static float Floor(float f) => (float)Math.Floor(f);

        internal static float GetHeadingDifference(float heading1, float heading2)
        {
            // https://stackoverflow.com/a/2007279 credit for calc
            float difference = ((heading2 - heading1 + 180) % 360) - 180;
            // C# % keeps the dividend's sign, so a result below -180 is possible. For example,
            // headings 10 and -200 give -210, which becomes 150.
            return difference < -180 ? difference + 360 : difference;
        }

        private static float Repeat(float t, float length) => MathHelper.Clamp(t - (Floor(t / length) * length), 0, length);
    }
}
