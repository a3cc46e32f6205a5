/*
 * Runs a police patrol unit made of human officers plus one dog. The last ped spawned for the unit
 * becomes the K9Dog and the rest become patrol PolicePeds. The dog gets its own Process call on
 * every tick the base processing lets continue, and it is dismissed and stripped of its blip along
 * with the unit. Before the unit leaves, a dog still on foot is sent into a free seat of the
 * vehicle.
 */
using System.Collections.Generic;
using System.Linq;
using PolicingRedefined.API;
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Backup.Entities.BackupPeds;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;
using PolicingRedefined.Backup.Modules.Dispatch;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Settings;
using Rage;
using Timer = PolicingRedefined.Engine.Entities.Timer;

using PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks.K9Tasks;

namespace PolicingRedefined.Backup.Entities.BackupUnits
{
    internal sealed class K9PatrolUnit : BasePatrolUnit
    {
        /// <summary>
        /// Stays null when the last spawned ped is human; the player is then told the K9 dispatch
        /// failed and the unit runs without a dog.
        /// </summary>
        internal K9Dog Dog { get; private set; }

        internal K9PatrolUnit(string k9Type) : this(Helper.MainPlayer.Position, k9Type)
        {
        }

        /// <summary>
        /// useAroundPos is passed straight through to the division's spawner.
        /// </summary>
        internal K9PatrolUnit(Vector3 position, string k9Type, bool useAroundPos = true) : base(position, k9Type)
        {
            SpawnUnit(position, useAroundPos);
            FinalizeConstructor();
        }

        private protected override EUnitProcess Process()
        {
            EUnitProcess baseProcess = base.Process();
            if (baseProcess != EUnitProcess.Continue) return baseProcess;
            // Runs only after the base processing returned Continue; the null check covers units
            // without a dog.
            Dog?.Process();
            return baseProcess;
        }

        internal override void PreCruiseAndDismiss()
        {
            // A dog is only loaded if it exists, has a vehicle to go to and is not already in one;
            // this happens before the base PreCruiseAndDismiss runs.
            if (Dog.Exists() && Vehicle.Exists() && !Dog.Entity.IsInAnyVehicle(false))
            {
                Vehicle vehicle = Vehicle.Entity;
                int? seat = null;

                // Seat index 2 is tried first, then 0; with neither free the dog is left where it
                // is.
                if (vehicle.IsSeatFree(2)) seat = 2;
                else if (vehicle.IsSeatFree(0)) seat = 0;

                if (seat != null)
                {
                    K9EnterVehicle enterVehicle = new(vehicle, seat.Value);
                    Dog.TaskManager.StartTask(enterVehicle);

                    // A failed enter task deletes the dog entity; on success KeepTasks is set so
                    // the dog holds on to its task.
                    if (Dog.TaskManager.HasLastTaskFailed)
                    {
                        Logger.LogWarn("Task 'K9EnterVehicle' has failed. Dog is deleted manually.");
                        if (Dog.Exists()) Dog.Entity.Delete();
                    }
                    else
                    {
                        Dog.Entity.KeepTasks = true;
                    }
                }
            }

            base.PreCruiseAndDismiss();
        }

        internal override void Dismiss(bool setPedsAsNonPersistent = true)
        {
            if (!IsValid) return;
            base.Dismiss(setPedsAsNonPersistent);
            // The dog is dismissed after the base unit, with the same persistence flag.
            Dog?.Dismiss(setPedsAsNonPersistent);
        }

        protected override void DeleteAllBlips()
        {
            base.DeleteAllBlips();
            // Deletes the dog's blip in addition to the base blips, but only when the dog and its
            // blip exist.
            if (Dog is not null && Dog.Blip.Exists()) Dog.Blip.Delete();
        }

        private void SpawnUnit(Vector3 position, bool useAroundPos)
        {
            Division.SpawnUnitVariation(position, out SpawnLocation, out Vehicle vehicle, out List<Ped> peds,
                useAroundPos, true);

            Vehicle = BackupVehicle.PoliceCar(vehicle);
            // Every ped except the last becomes a PolicePed with patrol combat AI; for example,
            // three spawned peds give two officers and one dog candidate.
            Peds = new List<BackupPed>(peds.Count - 1);

            for (int i = 0; i < peds.Count - 1; i++)
            {
                Peds.Add(new PolicePed(peds[i], this, Division, ECombatAIType.Patrol));
            }

            Ped lastSpawnedPed = peds[peds.Count - 1];

            // A human in the last slot means no dog was spawned; the notification uses the
            // localized dispatch strings from settings.
            if (lastSpawnedPed.IsHuman)
            {
                BasicUI.DisplayNotification($"~y~{PRSettingsHolder.LSettings.DispatchK9Patrol}",
                    PRSettingsHolder.LSettings.DispatchK9PatrolFailed, false);
            }
            else
            {
                Dog = new K9Dog(peds[peds.Count - 1], this);
            }
        }
    }
}
