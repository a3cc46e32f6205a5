/*
 * Scales Random.Next() by a constant just below int.MaxValue to produce a float.
 */
using System;
using System.Runtime.CompilerServices;

namespace PolicingRedefined.Engine.Utility.Extensions
{
    internal static class RandomExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static float NextFloat(this Random random) => random.Next() / (float)(int.MaxValue - 10);
    }
}
