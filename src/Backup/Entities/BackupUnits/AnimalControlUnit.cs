/*
 * Spawns an animal-control vehicle and crew near a position and, once ScanForAnimals is called,
 * sends the first crew member after the nearest eligible non-human ped within 50 units. Handled
 * animals go into a static set shared by all units, so a unit skips animals that another unit has
 * already taken. Entries for animals that no longer exist are pruned each time a unit is built.
 * After the catch task starts, or when nothing is found, the unit leaves through DismissAndCruise,
 * and dismissal stops the scan fiber and releases the animal's persistence.
 */
namespace PolicingRedefined.Backup.Entities.BackupUnits
{
    using BackupPeds;
    using BackupTasks.BackupPedTasks;
    using Customization;
    using Customization.Models;
    using Engine;
    using Engine.Utility;
    using Engine.Utility.Extensions;
    using Modules.Dispatch;
    using Rage;
    using System.Collections.Generic;
    using System.Linq;
    using static Engine.Utility.Extensions.ThreadExtensions;

    internal sealed class AnimalControlUnit : BackupUnit
    {
        /// <summary>
        /// Squared distance, so the search radius is 50 units (50 × 50 = 2500); comparing squares
        /// avoids a square root for each ped.
        /// </summary>
        private const float AnimalDistSq = 2500f;

        /// <summary>
        /// The models that are able to be handled by animal control.
        /// Note: This is case-insensitive.
        /// </summary>
        private static readonly HashSet<uint> AvailableAnimals = new HashSet<uint>
        {
            Game.GetHashKey("A_C_Boar"),
            Game.GetHashKey("A_C_Boar_02"),
            Game.GetHashKey("A_C_Cow"),
            Game.GetHashKey("A_C_Coyote"),
            Game.GetHashKey("A_C_Coyote_02"),
            Game.GetHashKey("A_C_Deer"),
            Game.GetHashKey("A_C_Deer_02"),
            Game.GetHashKey("A_C_MtLion"),
            Game.GetHashKey("A_C_MtLion_02"),
            Game.GetHashKey("A_C_Panther"),
            Game.GetHashKey("A_C_Pig"),
            Game.GetHashKey("A_C_Rhesus"),
            Game.GetHashKey("A_C_Chimp"),
            Game.GetHashKey("A_C_Chimp_02"),
        };

        /// <summary>
        /// Static across all units; entries stay after a unit is dismissed until CleanAnimalCache
        /// finds that their ped is gone.
        /// </summary>
        private static readonly HashSet<Ped> HandledAnimals = new HashSet<Ped>();

        private Ped _handledAnimal;

        private GameFiber _scanFiber;

        internal static bool IsAnimalHandled(Ped ped) => HandledAnimals.Contains(ped);

        internal AnimalControlUnit()
            : this(Helper.MainPlayer.Position)
        { }

        internal AnimalControlUnit(Vector3 aroundPosition)
            : base(aroundPosition, "AnimalControl")
        {
            // Peds must be filled before FinalizeConstructor starts the process fiber.
            SpawnUnit(aroundPosition);
            FinalizeConstructor();

            CleanAnimalCache();
        }

        internal override void PreCruiseAndDismiss()
        {
            base.PreCruiseAndDismiss();
            _scanFiber.AbortSafe();
        }

        internal override void Dismiss(bool setPedsAsNonPersistent = true)
        {
            base.Dismiss(setPedsAsNonPersistent);
            // The animal stays in HandledAnimals here; only its persistence is released so the
            // game can remove it.
            if (_handledAnimal.Exists())
            {
                _handledAnimal.SetPersistent(false);
            }

            _scanFiber.AbortSafe();
        }

        internal void ScanForAnimals()
        {
            _scanFiber = GameFiber.StartNew(
                delegate
                {
                    // Assumes the spawn produced at least one ped; the first ped does the
                    // catching.
                    BackupPed animalControlPerson = Peds[0];
                    _handledAnimal = GetClosestAnimal(animalControlPerson.Entity);

                    if (!_handledAnimal.Exists())
                    {
                        Logger.LogDebug($"{nameof(AnimalControlUnit)}: Could not find any animal that can be handled.");
                        // With no target, the unit leaves at once instead of staying on scene.
                        DismissAndCruise();
                        return;
                    }

                    HandledAnimals.Add(_handledAnimal);
                    animalControlPerson.TaskManager.StartTask(new CatchAnimal(_handledAnimal), true);
                    // Called right after the catch task starts; unless forced, DismissAndCruise
                    // waits while active tasks outside the skippable sets remain, so the unit
                    // departs only once they end.
                    DismissAndCruise();
                },
                $"{nameof(AnimalControlUnit)}.{nameof(ScanForAnimals)}");
        }

        private void SpawnUnit(Vector3 aroundPosition)
        {
            Division.SpawnUnitVariation(
                aroundPosition,
                out SpawnLocation,
                out Vehicle vehicle,
                out List<Ped> peds,
                true,
                false,
                0);

            Vehicle = BackupVehicle.AnimalControl(vehicle);
            Peds = new List<BackupPed>(peds.Count);

            foreach (Ped ped in peds)
            {
                Peds.Add(new AnimalControlPed(ped, this, Division));
            }
        }

        private static Ped GetClosestAnimal(Ped reference)
        {
            return World
                .GetAllPeds()
                .Where(
                    p =>
                    {
                        // A candidate must exist, be non-human and not already taken, and must
                        // also be dead, in combat while not a backup ped, or one of the listed
                        // models. For example, a living listed deer at 40 units passes (1600 <
                        // 2500), and at 60 units it fails (3600).
                        if (p.Exists() && !p.IsHuman && !IsAnimalHandled(p))
                        {
                            if (p.IsDead || (p.IsInCombat && !BackupController.IsPedBackupPed(p)) || AvailableAnimals.Contains(p.Model.Hash))
                            {
                                return p.DistanceSquared(reference) < AnimalDistSq;
                            }
                        }

                        return false;
                    })
                .ToArray()
                .GetByShortestDistanceTo(reference);
        }

        private static void CleanAnimalCache()
        {
            // Copied to an array first because a HashSet cannot be changed while it is being
            // enumerated.
            Ped[] toRemove = HandledAnimals.Where(a => !a.Exists()).ToArray();
            foreach (Ped remove in toRemove)
            {
                HandledAnimals.Remove(remove);
            }
        }
    }
}
