using System.Collections.Generic;
using System.Linq;

using PolicingRedefined.Backup;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Settings;

using Rage;

namespace PolicingRedefined.Engine.Scripting;

/// <summary>
/// Does what the [KeepCalm] and [Persist] interaction settings describe: keeps ambient peds around the player calm
/// (<c>KeepCalmEnabled</c>, <c>KeepCalmRadius</c>) and persists nearby dead peds and empty vehicles
/// (<c>PersistDeadPedsEnabled</c>, <c>PersistEmptyVehiclesEnabled</c>) so the game doesn't delete them easily.
/// </summary>
internal sealed class EntityPersistenceOrCalmPeds : BaseScript
{
    private const int ScanInterval = 1000;
    private const float PersistRadius = 100f;
    private const float ReleaseRadius = 250f;

    // Only entities whose state this script changed; they get it back when far away or when the script ends.
    private readonly HashSet<Ped> _calmedPeds = new();
    private readonly HashSet<Entity> _persistedEntities = new();
    private long _lastScan;

    private static InteractionSettings Settings => PRSettingsHolder.ISettings;

    /// <summary>
    /// Whether any of the settings this script serves is on.
    /// </summary>
    internal static bool EnableThisScript()
        => Settings != null && (Settings.KeepCalmEnabled || Settings.PersistDeadPedsEnabled || Settings.PersistEmptyVehiclesEnabled);

    internal override void Process()
    {
        if (Helper.CurrentMillis() - _lastScan < ScanInterval) return;
        _lastScan = Helper.CurrentMillis();

        Ped player = Helper.MainPlayer;
        if (!player.Exists()) return;
        Vector3 center = player.Position;

        float calmRadiusSq = Settings.KeepCalmRadius * (float)Settings.KeepCalmRadius;
        foreach (Ped ped in World.GetAllPeds())
        {
            if (!ped.Exists() || ped == player) continue;
            float distSq = Vector3.DistanceSquared(ped.Position, center);

            if (ped.IsAlive)
            {
                if (Settings.KeepCalmEnabled && distSq <= calmRadiusSq && !ped.IsPersistent && !ped.BlockPermanentEvents
                    && !ped.IsPedALspdfrCop())
                {
                    // Peds ignore shocking events (gun shots, fights, fire) instead of panicking or fleeing.
                    ped.BlockPermanentEvents = true;
                    _calmedPeds.Add(ped);
                }
            }
            else if (Settings.PersistDeadPedsEnabled && distSq <= PersistRadius * PersistRadius && !ped.IsPersistent)
            {
                ped.IsPersistent = true;
                _persistedEntities.Add(ped);
            }
        }

        if (Settings.PersistEmptyVehiclesEnabled)
        {
            foreach (Vehicle vehicle in World.GetAllVehicles())
            {
                if (vehicle.Exists() && !vehicle.IsPersistent && vehicle.Occupants.Length == 0
                    && Vector3.DistanceSquared(vehicle.Position, center) <= PersistRadius * PersistRadius)
                {
                    vehicle.IsPersistent = true;
                    _persistedEntities.Add(vehicle);
                }
            }
        }

        ReleaseFarEntities(center, calmRadiusSq);
    }

    internal override void End()
    {
        foreach (Ped ped in _calmedPeds.Where(p => p.Exists() && !IsManagedElsewhere(p)))
            ped.BlockPermanentEvents = false;

        foreach (Entity entity in _persistedEntities.Where(e => e.Exists() && !IsManagedElsewhere(e)))
            entity.IsPersistent = false;

        _calmedPeds.Clear();
        _persistedEntities.Clear();
    }

    private void ReleaseFarEntities(Vector3 center, float calmRadiusSq)
    {
        foreach (Ped ped in _calmedPeds.ToList())
        {
            // A ped that became persistent (stopped, arrested, backup, callout) is now handled by whoever did that.
            if (!ped.Exists() || ped.IsPersistent || IsManagedElsewhere(ped))
            {
                _calmedPeds.Remove(ped);
                continue;
            }

            if (!Settings.KeepCalmEnabled || Vector3.DistanceSquared(ped.Position, center) > calmRadiusSq)
            {
                ped.BlockPermanentEvents = false;
                _calmedPeds.Remove(ped);
            }
        }

        foreach (Entity entity in _persistedEntities.ToList())
        {
            if (!entity.Exists() || IsManagedElsewhere(entity))
            {
                _persistedEntities.Remove(entity);
                continue;
            }

            if (Vector3.DistanceSquared(entity.Position, center) > ReleaseRadius * ReleaseRadius)
            {
                entity.IsPersistent = false;
                _persistedEntities.Remove(entity);
            }
        }
    }

    private static bool IsManagedElsewhere(Entity entity) => entity switch
    {
        Ped ped => ped.IsPedStopped() || ped.IsPedBackupPed() || ExamineDeadPed.IsPedInAutopsy(ped) || EMSUnit.IsActivePatient(ped),
        Vehicle vehicle => vehicle.IsVehicleBackupVehicle(),
        _ => false
    };
}
