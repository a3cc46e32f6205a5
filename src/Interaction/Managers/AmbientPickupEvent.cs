/*
 * Overlays a 0x48-byte record with explicit layout. Five fields sit at fixed offsets and the bytes
 * between them are not mapped, so each offset must match the record's real layout exactly.
 */
using System.Runtime.InteropServices;

namespace PolicingRedefined.Interaction.Managers
{
    [StructLayout(LayoutKind.Explicit, Size = 0x48)]
    internal struct AmbientPickupEvent
    {
        [FieldOffset(0x0000)] internal uint PickupType;				// Value 100 is what you want to compare

        [FieldOffset(0x0008)] internal int PickupAmount;

        [FieldOffset(0x0018)] internal uint PickupModel;

        [FieldOffset(0x0028)] internal bool DroppedByPed;

        [FieldOffset(0x0038)] internal int PickupIndex;
    }
}
