using System;

namespace PolicingRedefined.Engine.Natives.Enums
{
    /// <summary>
    /// Flags of the TASK_LOOK_AT natives, valued as the game's script look-at flags.
    /// </summary>
    [Flags]
    internal enum EScriptLookFlag
    {
        /// <summary>
        /// Power-of-two values, so flags combine with bitwise OR; Default sets none.
        /// </summary>
        Default = 0,

        FastTurnRate = 2,

        WidestYawLimit = 16,

        UseEyesOnly = 8192
    }
}
