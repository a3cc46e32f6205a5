using System;
using System.Runtime.InteropServices;

using Rage.Native;

namespace PolicingRedefined.Engine.Utility.Helpers
{
    /// <summary>
    /// The single-player shop data of a weapon, as the game's DLC weapon natives report it.
    /// </summary>
    internal readonly struct DlcWeaponData
    {
        // Layout of the structure GET_DLC_WEAPON_DATA_SP fills: 8-byte aligned ints, then 64-char labels.
        private const int DataSize = 312;
        private const int WeaponHashOffset = 8;
        private const int NameLabelOffset = 56;

        internal readonly uint WeaponHash;

        /// <summary>
        /// The weapon's text label (e.g. "WT_HATCHET"); the hash in hex when the game has no data for it.
        /// </summary>
        internal readonly string DisplayName;

        private DlcWeaponData(uint weaponHash, string displayName)
        {
            WeaponHash = weaponHash;
            DisplayName = displayName;
        }

        internal static DlcWeaponData GetWeaponDataSp(uint weaponHash)
        {
            int count = NativeFunction.Natives.GET_NUM_DLC_WEAPONS_SP<int>();
            if (count > 0)
            {
                IntPtr buffer = Marshal.AllocHGlobal(DataSize);
                try
                {
                    for (int i = 0; i < count; i++)
                    {
                        for (int b = 0; b < DataSize; b++) Marshal.WriteByte(buffer, b, 0);
                        if (!NativeFunction.Natives.GET_DLC_WEAPON_DATA_SP<bool>(i, buffer)) continue;
                        if ((uint)Marshal.ReadInt32(buffer, WeaponHashOffset) != weaponHash) continue;

                        string label = Marshal.PtrToStringAnsi(buffer + NameLabelOffset);
                        if (!string.IsNullOrEmpty(label)) return new DlcWeaponData(weaponHash, label);
                    }
                }
                finally
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }

            return new DlcWeaponData(weaponHash, $"0x{weaponHash:X8}");
        }
    }
}
