/*
 * Manages the medical bag prop carried by a backup ped: taking it from the back of a vehicle,
 * putting it back, setting it on the ground beside a kneeling ped and picking it up again. Each
 * step waits on the current fiber and then runs the caller's availability test, stopping as soon
 * as the test fails. An interrupted action can therefore leave the bag spawned or the doors open.
 * While the bag is carried, the ped walks with a briefcase clipset, and the earlier clipset is
 * restored when the bag goes back.
 */
namespace PolicingRedefined.Backup.Entities.Utility
{
    using Engine;
    using Engine.Entities;
    using Engine.Hooking;
    using Engine.Natives;
    using Engine.Tasks.Animations;
    using Engine.Utility.Extensions;
    using Rage;
    using System;

    internal sealed class MedBag<T> where T : BackupPed
    {
        private Prop _medBag;

        private string _restoreWalkStyle;

        private readonly T _backupPed;

        private readonly Func<T, bool> _availableTest;

        internal MedBag(T backupPed, Func<T, bool> availableTest)
        {
            _backupPed = backupPed;
            _availableTest = availableTest;
        }

        /// <summary>
        /// For a bag that already exists; no walk style is recorded, so a later PutIntoVehicle
        /// resets the clipset instead of restoring one.
        /// </summary>
        internal MedBag(T backupPed, Func<T, bool> availableTest, Prop medBag)
        {
            _backupPed = backupPed;
            _availableTest = availableTest;
            _medBag = medBag;
        }

        // Why not a "can drop" bool? This is so if, for some reason, an error occoured before a bag was either, deleted or spawned in
        // it would still work.
        internal bool Exists => _medBag?.PropObject.Exists() == true;

        /// <summary>
        /// Returns true only when the bag is spawned and the walk style has been switched; a false
        /// result may still leave a spawned bag, which Exists reports.
        /// </summary>
        internal bool GrabFromVehicle(Vehicle vehicle)
        {
            vehicle.ToggleBackDoors(true);
            NativeFunctions.TaskTurnToFaceEntity(_backupPed.Entity, vehicle, 1500);
            GameFiber.Wait(1000);

            if (!_availableTest(_backupPed))
            {
                return false;
            }

            GeneralAnimations.GrabFromVehicle(_backupPed.Entity, true);
            GameFiber.Wait(1500);

            if (!_availableTest(_backupPed))
            {
                return false;
            }

            _medBag = Prop.MedBag(_backupPed.Entity);
            GameFiber.Wait(1000);

            if (!_availableTest(_backupPed))
            {
                return false;
            }

            _backupPed.Entity.Tasks.Clear();

            // The current clipset is saved before the briefcase set replaces it, so PutIntoVehicle
            // can restore it.
            _restoreWalkStyle = MemoryHooking.GetPedMovementClipset(_backupPed.Entity);
            AnimationSet animationSet = new AnimationSet("move_p_m_one_briefcase");
            animationSet.LoadAndWait();
            _backupPed.Entity.MovementAnimationSet = animationSet;

            return true;
        }

        internal void PutIntoVehicle(Vehicle vehicle)
        {
            vehicle.ToggleBackDoors(true);
            NativeFunctions.TaskTurnToFaceEntity(_backupPed.Entity, vehicle, 1500);
            GameFiber.Wait(1000);

            if (!_availableTest(_backupPed))
            {
                return;
            }

            // The same grab animation is played when returning the bag, and the prop is deleted
            // afterwards.
            GeneralAnimations.GrabFromVehicle(_backupPed.Entity, true);
            GameFiber.Wait(1500);

            if (!_availableTest(_backupPed))
            {
                return;
            }

            Delete();
            GameFiber.Wait(1000);

            if (!_availableTest(_backupPed))
            {
                return;
            }

            _backupPed.Entity.Tasks.Clear();

            // Restores the saved clipset, or resets to the default when none was saved, as after
            // the three-argument constructor.
            if (!string.IsNullOrEmpty(_restoreWalkStyle))
            {
                _backupPed.Entity.MovementAnimationSet = new AnimationSet(_restoreWalkStyle);
            }
            else
            {
                NativeFunctions.ResetPedMovementClipset(_backupPed.Entity);
            }
        }

        internal void PlaceOnGround()
        {
            // Spawns a bag first if none exists, so the ped always has one to place.
            if (!Exists)
            {
                _medBag = Prop.MedBag(_backupPed.Entity);
            }

            MedicAnimations.PlayKneelAnimation(_backupPed.Entity);

            _medBag.PropObject.Detach();
            // A negative right offset puts the bag 0.75 units to the ped's left; its height comes
            // from a ground probe at that spot and falls back to the left foot's height when the
            // probe finds nothing.
            Vector3 medPos = _backupPed.Entity.GetOffsetPositionRight(-0.75f);
            medPos.Z = World.GetGroundZ(_backupPed.Entity.GetOffsetPositionRight(-0.75f), false, true) ??
               _backupPed.Entity.GetBonePosition(PedBoneId.LeftFoot).Z;

            _medBag.PropObject.SetPositionWithSnap(medPos);
            _medBag.PropObject.Rotation = Rotator.Zero;

            // The bag is frozen only after a short wait and a fresh check that both the ped and
            // the bag still exist.
            GameFiber.Wait(10);

            if (!_availableTest(_backupPed) || !Exists) // Most likely to occour after bag has been spawned.
            {
                return;
            }

            _medBag.PropObject.IsPositionFrozen = true;
        }

        internal void PickupFromGround()
        {
            AnimationTask medicPickupTask = MedicAnimations.PlayExitKneelAnimation(_backupPed.Entity);

            // Unfrozen before being passed to Prop.MedBag together with the ped; the method then
            // blocks until the exit-kneel animation ends.
            if (Exists)
            {
                _medBag.PropObject.IsPositionFrozen = false;
            }

            _medBag = Prop.MedBag(_backupPed.Entity, _medBag);
            medicPickupTask.WaitForCompletion();
        }

        internal void Delete()
        {
            // Clearing the field makes repeated calls do nothing and makes Exists report false.
            _medBag?.Delete();
            _medBag = null;
        }
    }
}
