using System;

namespace PolicingRedefined.Engine.Natives.Enums
{
    /// <summary>
    /// Properties of a vehicle path node, valued as GET_VEHICLE_NODE_PROPERTIES returns them.
    /// </summary>
    [Flags]
    internal enum EVehicleNodeProperties
    {
        /// <summary>
        /// A node can carry several properties at once, so test each bit with a mask.
        /// </summary>
        None = 0,

        Highway = 64,

        Junction = 128,

        Water = 1024
    }
}
