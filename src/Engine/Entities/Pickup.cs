using System;
using System.Linq;
using System.Runtime.InteropServices;
using Rage;

namespace PolicingRedefined.Engine.Entities
{
    /// <summary>
    /// A pickup object of the game world, with the ped who last owned it (read from its <see cref="CPickup"/> layout).
    /// </summary>
    public sealed class Pickup
    {
        internal readonly Rage.Object Object;

        /// <summary>
        /// The ped who owned the pickup before it was dropped; null if unknown.
        /// </summary>
        public readonly Ped LastOwner;

        internal Pickup(Rage.Object pickupObject)
        {
            Object = pickupObject;
            // Resolved once at construction. LastOwner does not follow later changes to the
            // pickup.
            LastOwner = GetLastOwner(pickupObject);
        }

        private static Ped GetLastOwner(Rage.Object pickupObject)
        {
            // Reading the layout from a missing object or a zero address is avoided, and LastOwner
            // is null instead.
            if (!pickupObject.Exists() || pickupObject.MemoryAddress == IntPtr.Zero)
            {
                return null;
            }

            // The owner field is a raw ped address, matched against every ped in the world. An
            // owner no longer present also gives null.
            IntPtr owner = Marshal.PtrToStructure<CPickup>(pickupObject.MemoryAddress).LastOwner;
            return owner == IntPtr.Zero
                ? null
                : World.GetAllPeds().FirstOrDefault(p => p.Exists() && p.MemoryAddress == owner);
        }
    }
}
