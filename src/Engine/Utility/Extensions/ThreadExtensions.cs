/*
 * Aborts a game fiber, does nothing when the fiber is null, and swallows any exception that Abort
 * throws.
 */
using System;
using Rage;

namespace PolicingRedefined.Engine.Utility.Extensions
{
    internal static class ThreadExtensions
    {
        internal static void AbortSafe(this GameFiber gameFiber)
        {
            try
            {
                gameFiber?.Abort();
            }
            catch (Exception)
            {
                // ignored
            }
        }
    }
}
