/*
 * Has a backup ped search a vehicle through EntitySearchManager, and reports Failed if the vehicle
 * is missing at the start, or if the ped or the vehicle is gone afterwards.
 */
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Managers;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks
{
    internal sealed class SearchVehicle : BackupTask
    {
        internal readonly Vehicle VehicleToSearch;

        internal SearchVehicle(Vehicle vehicle)
        {
            VehicleToSearch = vehicle;
            TaskType = EBackupTask.SearchVehicle;
            TaskOwnership = EBackupTaskOwnership.Ped;
        }

        private protected override void ProcessCore()
        {
            if (!VehicleToSearch.Exists()) {SetStatus(EBackupTaskStatus.Failed);return;}
            // The search runs to its end inside this call before the ped and the vehicle are
            // checked again.
            EntitySearchManager.PerformVehicleSearch(Ped, VehicleToSearch);
            if (!Ped.IsAvailable() || !VehicleToSearch.Exists()) { SetStatus(EBackupTaskStatus.Failed); return; }
            SetStatus(EBackupTaskStatus.Success);
        }
    }
}
