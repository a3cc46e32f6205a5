/*
 * Base for tasks that run their work on one GameFiber. A subclass's Start creates TaskFiber around
 * ProcessCore, and IsActive, Stop and the wait helpers all act through that fiber.
 */
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Engine.Tasks
{
    internal abstract class EntityTask
    {
        private protected GameFiber TaskFiber;

        /// <summary>
        /// False while TaskFiber is null, so waiting on a task whose Start returned early ends at
        /// once.
        /// </summary>
        internal bool IsActive => TaskFiber?.IsAlive == true;

        internal abstract void Start();
        private protected abstract void ProcessCore();

        internal virtual void Stop()
        {
            TaskFiber.AbortSafe();
        }

        internal void StartAndWaitForCompletion()
        {
            Start();
            WaitForCompletion();
        }

        internal void StartAndWaitForCompletion(int timeout)
        {
            Start();
            WaitForCompletion(timeout);
        }

        internal void WaitForCompletion()
        {
            GameFiber.WaitWhile(() => IsActive);
        }

        internal void WaitForCompletion(int timeout)
        {
            GameFiber.WaitWhile(() => IsActive, timeout);
        }
    }
}
