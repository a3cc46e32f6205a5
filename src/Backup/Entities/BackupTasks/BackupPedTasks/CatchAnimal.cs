/*
 * Has a backup ped deal with an animal and then haul it away. A live animal is first put down: the
 * ped arms with a sniper rifle, approaches while aiming, and the animal's health is set to zero.
 * The ped then walks to the animal's nearer side, turns, and plays a tending scenario; a dead
 * animal also gets a cause-of-death notice. Finally the animal is deleted or placed onto the
 * unit's vehicle, as the division's animal control data says. After every wait the ped and the
 * animal are checked again, and the task ends Failed if either is gone.
 */
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Settings;
using Rage;
using System.Linq;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks
{
    internal sealed class CatchAnimal : BackupTask
    {
        internal readonly Ped Animal;

        internal CatchAnimal(Ped animal)
        {
            Animal = animal;
            TaskType = EBackupTask.CatchAnimal;
            TaskOwnership = EBackupTaskOwnership.Ped;
        }

        private protected override void ProcessCore()
        {
            if (!Animal.Exists()) {SetStatus(EBackupTaskStatus.Failed);return;}
            // Captured before any kill so later steps know the animal was already dead on arrival;
            // only such animals get a cause-of-death report.
            bool alive = Animal.IsAlive;
            if (alive)
            {
                // Clears the animal's tasks so it stops what it is doing while the ped approaches.
                Animal.Tasks.Clear();
                // Equips the rifle if the ped already owns it, otherwise gives one with 128 rounds
                // and equips it.
                if (Ped.Inventory.Weapons.Contains(WeaponHash.SniperRifle)) { Ped.Inventory.EquippedWeapon = WeaponHash.SniperRifle; }
                else { Ped.Inventory.GiveNewWeapon(WeaponHash.SniperRifle, 128, true); }
                NativeFunctions.TaskGoToEntityWhileAimingAtEntity(Ped, Animal, Animal, 2f, false, 6f, 9f, true, false, unchecked((int)0x5D60E4E0));
                // Waits up to 30 seconds for the approach task, looked up by its native task name.
                Task.GetTask(Ped, "TASK_GO_TO_ENTITY_WHILE_AIMING_AT_ENTITY").WaitForCompletion(30000);

                if (!Ped.IsAvailable() || !Animal.Exists()) { SetStatus(EBackupTaskStatus.Failed); return; }

                Ped.Tasks.AimWeaponAt(Animal, -1);
                GameFiber.Wait(2000);
                if (!Ped.IsAvailable() || !Animal.Exists()) { SetStatus(EBackupTaskStatus.Failed); return; }

                Animal.Health = 0;
                BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.DispatchAnimalControl}~s~", PRSettingsHolder.LSettings.AnimalControlIncapacitatedAnimal, false);
                GameFiber.Wait(2000);
                if (!Ped.IsAvailable() || !Animal.Exists()) { SetStatus(EBackupTaskStatus.Failed); return; }

                Ped.Tasks.Clear();
                // Returns the ped to unarmed after the kill.
                Ped.Inventory.GiveNewWeapon("weapon_unarmed", 1, true);
            }
            // Squared distances are enough to compare and pick the nearer side.
            bool rightSideCloser = Ped.DistanceSquared(Animal.RightPosition) < Ped.DistanceSquared(Animal.LeftPosition);
            Vector3 animalSide = rightSideCloser ? Animal.RightPosition : Animal.LeftPosition;
            float offset = rightSideCloser ? 1f : -1f;
            // Pushes the stand point 1.5 units further out from the chosen side: +RightVector on
            // the right, -RightVector on the left.
            Vector3 pos = animalSide + Animal.RightVector * 1.5f * offset;
            float head = MathHelper.ConvertDirectionToHeading(Animal.Position - pos);
            // This walk has no timeout, unlike the earlier 30-second waits.
            Ped.Tasks.FollowNavigationMeshToPosition(pos, head, 2f, 0.5f).WaitForCompletion();
            if (!Ped.IsAvailable() || !Animal.Exists()) { SetStatus(EBackupTaskStatus.Failed); return; }

            NativeFunctions.TaskTurnToFaceEntity(Ped, Animal, 3000);
            // Waits 3100 ms, just longer than the 3000 ms turn.
            GameFiber.Wait(3100);
            if (!Ped.IsAvailable() || !Animal.Exists()) { SetStatus(EBackupTaskStatus.Failed); return; }

            NativeFunctions.TaskStartScenarioInPlace(Ped, "CODE_HUMAN_MEDIC_TEND_TO_DEAD", 0, false);
            // For an animal that was already dead, the 5000 ms and 3500 ms waits around the cause
            // notice add up to the same 8500 ms the live branch waits.
            if (!alive)
            {
                GameFiber.Wait(5000);
                if (!Ped.IsAvailable() || !Animal.Exists()) { SetStatus(EBackupTaskStatus.Failed); return; }
                string message = string.Format(PRSettingsHolder.LSettings.AnimalControlCod, Animal.GetCauseOfDeathString(out uint _, out string _));
                BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.DispatchAnimalControl}~s~", message, false);
                GameFiber.Wait(3500);
            }
            else { GameFiber.Wait(8500); }
            if (!Ped.IsAvailable() || !Animal.Exists()) { SetStatus(EBackupTaskStatus.Failed); return; }

            Ped.Tasks.Clear();
            BackupVehicle backupVeh = BackupPed.CurrentUnit.Vehicle;
            if (backupVeh.Exists())
            {
                Vehicle vehicle = backupVeh.Entity;
                // Finds the division vehicle entry whose model name hashes to the unit vehicle's
                // model.
                BackupVehicleDivisionVehicle vehType = BackupPed.Division.Vehicles.FirstOrDefault(v => Game.GetHashKey(v.ModelName) == vehicle.Model.Hash);
                AnimalControlData aData = vehType.GetAnimalControlData();
                if (aData.DeleteAnimal) { Animal.Delete(); }
                else
                {
                    // aData.Offset gives the X and Y offset, and the height is 1.5 times the
                    // vehicle's height, so the animal is dropped from above the vehicle.
                    Vector3 offPos = new Vector3(aData.Offset,vehicle.Height * 1.5f);
                    // Resurrected so it can be moved and ragdolled. After 3 s of falling it is
                    // killed again and physically attached at the offset where it landed.
                    Animal.Resurrect();
                    Animal.Heading = vehicle.Heading;
                    Animal.Position = vehicle.GetOffsetPosition(offPos);
                    Animal.IsRagdoll = true;
                    GameFiber.Wait(3000);
                    if (Animal.Exists())
                    {
                        Animal.IsRagdoll = false;
                        Animal.Health = 0;
                        NativeFunctions.AttachEntityToEntityPhysically(Animal, vehicle, 0, 0, vehicle.GetPositionOffset(Animal.Position), true, true);
                    }
                }
            }
            else { Animal.Delete(); }
            BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.DispatchAnimalControl}~s~", PRSettingsHolder.LSettings.AnimalControlTransportAnimal, false);

            SetStatus(EBackupTaskStatus.Success);
        }
    }
}
