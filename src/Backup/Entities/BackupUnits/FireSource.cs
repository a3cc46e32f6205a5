/*
 * Represents one fire position that firefighters are assigned to. It is backed by a hidden,
 * frozen, invincible, non-colliding ped spawned at that spot, so the fire can be handled as an
 * entity. Firefighters are added and removed through a set; when the last one is removed, the
 * source marks itself invalid and deletes the ped. Every ISpatial distance query measures from
 * Position.
 */
using System.Collections.Generic;
using System.Linq;
using PolicingRedefined.API;
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Backup.Entities.BackupPeds;
using PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;
using PolicingRedefined.Backup.Modules.Dispatch;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using Rage;
using Timer = PolicingRedefined.Engine.Entities.Timer;


namespace PolicingRedefined.Backup.Entities.BackupUnits
{
    internal sealed class FireSource : ISpatial
    {
        /// <summary>
        /// A set, so adding the same FirePed twice counts it once; emptying it through
        /// RemoveFireFighter deletes the source.
        /// </summary>
        private readonly HashSet<FirePed> _assignedFireFighters = new();

        private readonly Ped _dummy;

        public Vector3 Position { get; set; }
        internal Entity Entity => _dummy;

        /// <summary>
        /// Turns false only in Delete and is never set back; FireUnit drops invalid sources from
        /// its cache.
        /// </summary>
        internal bool IsValid { get; private set; } = true;

        internal FireSource(Vector3 position)
        {
            Position = position;
            _dummy = CreateFireDummyEntity(Position);
        }

        internal void AddFireFighter(FirePed firePed)
        {
            _assignedFireFighters.Add(firePed);
        }

        internal void RemoveFireFighter(FirePed firePed)
        {
            _assignedFireFighters.Remove(firePed);
            if (_assignedFireFighters.Count == 0) Delete();
        }

        /// <summary>
        /// Can also be called directly; the dummy is only deleted while it still exists, so a
        /// second call just clears state again.
        /// </summary>
        internal void Delete()
        {
            IsValid = false;
            _assignedFireFighters.Clear();
            if (_dummy.Exists()) _dummy.Delete();
        }

        // Used to create a dummy ped at the fire's position.
        private static Ped CreateFireDummyEntity(Vector3 position)
        {
            Ped dummy = SpawnHelper.SpawnPedSafe(position, new Model("A_C_Hen"), 0, true);
            // Snapped to the exact position after spawning, then made invulnerable, immobile,
            // invisible and non-colliding so that it only marks the spot.
            dummy.SetPositionWithSnap(position);
            dummy.IsInvincible = true;
            dummy.IsPositionFrozen = true;
            dummy.IsVisible = false;
            dummy.IsCollisionEnabled = false;
            return dummy;
        }

        public float DistanceTo(Vector3 position) => Position.DistanceTo(position);

        public float DistanceTo(ISpatial spatialObject) => Position.DistanceTo(spatialObject);

        public float DistanceTo2D(Vector3 position) => Position.DistanceTo2D(position);

        public float DistanceTo2D(ISpatial spatialObject) => Position.DistanceTo2D(spatialObject);

        public float TravelDistanceTo(Vector3 position) => Position.TravelDistanceTo(position);

        public float TravelDistanceTo(ISpatial spatialObject) => Position.TravelDistanceTo(spatialObject);
    }
}
