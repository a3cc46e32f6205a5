/*
 * Null-tolerant existence and availability checks for backup peds: each returns false when the
 * wrapper reference is null, and otherwise defers to the same-named check on its underlying game
 * ped.
 */
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Backup.Entities;
internal static class BackupPedExtensions
{
    internal static bool Exists(this BackupPed backupPed)
    {
        return backupPed != null && backupPed.Entity.Exists();
    }


    internal static bool IsAvailableSimple(this BackupPed backupPed)
    {
        return backupPed != null && backupPed.Entity.IsAvailableSimple();
    }


    internal static bool IsAvailable(this BackupPed backupPed)
    {
        return backupPed != null && backupPed.Entity.IsAvailable();
    }
}
