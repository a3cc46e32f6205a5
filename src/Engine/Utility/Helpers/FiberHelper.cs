using System;
using System.Threading;
using PolicingRedefined.Engine.Entities;
using Rage;
using Timer = PolicingRedefined.Engine.Entities.Timer;

namespace PolicingRedefined.Engine.Utility.Helpers
{
    internal static class FiberHelper
    {
        /// <summary>
        /// GameFiber.ExecuteWhile(action, condition)
        /// With a maximum amount of time to run for
        /// </summary>
        internal static void ExecuteWhileFor(ThreadStart start, Func<bool> condition, int maximumMs)
        {
            // The timer starts here, so the limit counts from this call. It is checked first, so
            // the condition is not invoked once time runs out.
            Timer timer = new Timer();
            GameFiber.ExecuteWhile(start, () => !timer.Ago(maximumMs) && condition.Invoke());
        }
    }
}
