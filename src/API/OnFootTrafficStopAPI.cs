using PolicingRedefined.Engine.Entities;

namespace PolicingRedefined.API
{
    /// <summary>
    /// Events of on-foot traffic stops, for other plugins.
    /// </summary>
    public static class OnFootTrafficStopAPI
    {
        /// <summary>Raised when an on-foot traffic stop has started.</summary>
        public static event OnFootTrafficStopDelegate OnFootTrafficStopStarted;

        /// <summary>Raised when an on-foot traffic stop has ended.</summary>
        public static event OnFootTrafficStopDelegate OnFootTrafficStopEnded;

        /// <summary>
        /// Raised through ?., so a stop with no subscriber is a no-op. Handlers receive the
        /// PRHandle of the stop.
        /// </summary>
        internal static void InvokeOnFootTrafficStopStarted(PRHandle handle) => OnFootTrafficStopStarted?.Invoke(handle);

        internal static void InvokeOnFootTrafficStopEnded(PRHandle handle) => OnFootTrafficStopEnded?.Invoke(handle);
    }
}
