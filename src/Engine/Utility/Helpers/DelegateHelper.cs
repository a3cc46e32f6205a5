using CommonDataFramework.Modules.PedDatabase;
using PolicingRedefined.Backup;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Engine.Hooking;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Modules.PedStop;

using Rage;

namespace PolicingRedefined.Engine.Utility.Helpers
{
    /// <summary>
    /// Small formatters and predicates that menus and queries take as delegates.
    /// </summary>
    internal static class DelegateHelper
    {
        /// <summary>
        /// The ped's last name from its record; the model name for a ped without one (e.g. an animal).
        /// </summary>
        internal static string PedGetLastname(Ped ped)
        {
            if (!ped.Exists()) return string.Empty;
            string lastname = ped.IsHuman ? PedDataController.GetPedData(ped)?.Lastname : null;
            return string.IsNullOrEmpty(lastname) ? ped.Model.Name : lastname;
        }

        internal static string StoppedPedGetLastname(StoppedPed stoppedPed) => PedGetLastname(stoppedPed?.Ped);

        internal static string BackupPedGetLastname(BackupPed backupPed) => PedGetLastname(backupPed?.Entity);

        internal static string VehicleGetModelName(Vehicle vehicle) => MemoryHooking.GetVehicleModelName(vehicle);

        internal static bool IsOccupantAvailable(Occupant occupant) => occupant.IsAvailable();

        /// <summary>
        /// Whether the player may start (or add to) a pursuit on this ped with the quick-start shortcut.
        /// </summary>
        internal static bool CanQuickStartPursuit(Ped ped)
        {
            return ped.IsAvailable()
                   && ped != Helper.MainPlayer
                   && !ped.IsPedALspdfrCop()
                   && !ped.IsPedBackupPed()
                   && !ped.IsPedArrested()
                   && !ped.IsPedGettingArrested();
        }
    }
}
