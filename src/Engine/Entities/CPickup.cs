/*
 * Overlays memory with explicit layout, reading only the pointer at offset 0x460.
 */
using System;
using System.Runtime.InteropServices;

namespace PolicingRedefined.Engine.Entities
{
	[StructLayout(LayoutKind.Explicit)]
    internal struct CPickup
    {
        [FieldOffset(0x0460)] internal IntPtr LastOwner;
    }
}
