/*
 * Has a backup ped, usually a medic, examine a stopped subject and announce whether the subject
 * goes to hospital or to jail. A medic without a med bag first fetches one from the rear of its
 * vehicle. The ped stops a few units away, then takes a close spot: in front of a subject on foot,
 * who is made to sit, or at the subject's side of the vehicle, with that seat's door opened. The
 * ped kneels for 4 to 7 seconds, either by placing the med bag or by playing a kneel animation,
 * then reverses each change it made. The verdict comes from the subject's health.
 */
using PolicingRedefined.Backup.Entities.BackupPeds;
using PolicingRedefined.Backup.Entities.Utility;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility.Extensions;
using static PolicingRedefined.Engine.Utility.Helper;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Settings;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks
{
    internal sealed class EvaluateSubject : BackupTask
    {
        internal readonly StoppedPed Subject;

        internal EvaluateSubject(StoppedPed subject)
        {
            Subject = subject;
            TaskType = EBackupTask.EvaluateSubject;
            TaskOwnership = EBackupTaskOwnership.Ped;
        }

        private protected override void ProcessCore()
        {
            if (!Subject.IsAvailable()) { SetStatus(EBackupTaskStatus.Failed); return; }

            // Only medic peds carry a med bag; any other ped kneels with animations instead.
            MedicPed medicPed = BackupPed as MedicPed;
            if (medicPed != null && Vehicle.Exists() && !medicPed.DoesMedBagExist)
            {
                Ped.Tasks.FollowNavigationMeshToPosition(Vehicle.RearPosition, Vehicle.Heading, 1f, 1.25f, 60000).WaitForCompletion();
                if (!Ped.IsAvailable() || !Subject.IsAvailable()) { SetStatus(EBackupTaskStatus.Failed); return; }
                // The bag stays valid only while the medic is available and not dismissed.
                medicPed.MedBag = new MedBag<MedicPed>(medicPed, medic => medic.IsAvailable() && medic.Status != EMedicPedStatus.Dismiss);
                bool success = medicPed.MedBag.GrabFromVehicle(BackupPed.CurrentUnit.Vehicle.Entity);
                if (!success || !Subject.IsAvailable()) { SetStatus(EBackupTaskStatus.Failed); return; }
            }

            Ped subject = Subject.Ped;
            bool inVehicle = subject.IsInAnyVehicle(false);
            // First approach stops 7 units from a subject in a vehicle and 4 from one on foot; a
            // closer positioning follows.
            float offset = inVehicle ? 7f : 4f;
            BaseGoToEntityOnFoot(Ped, subject, 60000, offset, 1f);
            if (!Ped.IsAvailable() || !Subject.IsAvailable()) { SetStatus(EBackupTaskStatus.Failed); return; }

            string result;
            if (!inVehicle)
            {
                // Ragdoll is turned off for the whole evaluation, and every exit from this branch
                // turns it back on if the subject still exists.
                subject.CanRagdoll = false;
                // A subject who was already sitting is left sitting afterwards; only a subject
                // this task sat down is stood back up.
                bool wasSittingDown = Subject.ActionTaskType == EActionTask.SitDown;
                if (!wasSittingDown)
                {
                    // Any running action or vehicle lean is stopped first so the sit-down can
                    // start.
                    if (Subject.ActiveActionTask != null || Subject.LeanVeh.IsLeaning) { Subject.StopAnyAction(); }
                    Subject.SitDown(playInitialEntryAnim: false);
                    // Pauses up to 6 s, ending early if either ped stops being available.
                    GameFiber.WaitWhile(() => Ped.IsAvailable() && subject.IsAvailable(), 6000);
                    if (!Ped.IsAvailable() || !Subject.IsAvailable())
                    {
                        if (subject.Exists()) { subject.CanRagdoll = true; }
                        SetStatus(EBackupTaskStatus.Failed); return;
                    }
                }

                // Stands 0.75 units in front of the subject, facing them.
                Vector3 pos = subject.GetOffsetPositionFront(0.75f);
                float heading = MathHelper.ConvertDirectionToHeading(subject.Position - pos);
                Ped.Tasks.FollowNavigationMeshToPosition(pos, heading, 1f, 0.5f, 60000).WaitForCompletion();
                if (!Ped.IsAvailable() || !Subject.IsAvailable())
                {
                    if (subject.Exists()) { subject.CanRagdoll = true; }
                    SetStatus(EBackupTaskStatus.Failed); return;
                }

                NativeFunctions.TaskTurnToFaceEntity(Ped, subject, 1500);
                GameFiber.WaitWhile(() => Ped.IsAvailable() && subject.IsAvailable(), 2000);

                MedicEnterKneel(medicPed);

                // Rndm.Next(4, 8) yields 4 to 7, so the ped kneels for 4000 to 7000 ms.
                int ms = Rndm.Next(4, 8) * 1000;
                GameFiber.WaitWhile(() => Ped.IsAvailable() && subject.IsAvailable(), ms);
                if (!Ped.IsAvailable() || !Subject.IsAvailable())
                {
                    if (subject.Exists()) { subject.CanRagdoll = true; }
                    SetStatus(EBackupTaskStatus.Failed); return;
                }

                MedicExitKneel(medicPed);

                subject.CanRagdoll = true;
                if (!wasSittingDown) { Subject.StopAnyAction(); }
            }
            else
            {
                Vehicle subjectsVeh = subject.CurrentVehicle;
                VehicleDoor[] doors = subjectsVeh.GetDoors();
                // Door for the seat at SeatIndex + 1, so a seat index of 0 uses door 1; null when
                // the vehicle has fewer doors.
                VehicleDoor door = doors.Length > subject.SeatIndex + 1 ? doors[subject.SeatIndex + 1] : null;
                // Remembers to close the door afterwards only if it was closed to begin with.
                bool closeDoor = door != null && !door.IsOpen;
                if (closeDoor) { door.Open(false); }

                Vector3 bonePos = subject.GetBonePosition(PedBoneId.Pelvis);
                // Stands 1.5 units beyond the pelvis on the subject's side of the vehicle, +1 for
                // the right side and -1 for the left.
                int off = subjectsVeh.GetEntitySideOfVehicle(subject) == Occupant.ESideOfVehicle.RightSide ? 1 : -1;
                Vector3 pos = bonePos + subject.RightVector * 1.5f * off;
                float heading = MathHelper.ConvertDirectionToHeading(subject.Position - pos);
                Ped.Tasks.FollowNavigationMeshToPosition(pos, heading, 1f, 0.5f, 60000).WaitForCompletion();
                if (!Ped.IsAvailable() || !Subject.IsAvailable()) { SetStatus(EBackupTaskStatus.Failed); return; }

                NativeFunctions.TaskTurnToFaceCoord(Ped, bonePos, 1500);
                GameFiber.WaitWhile(() => Ped.IsAvailable() && subject.IsAvailable(), 2000);

                MedicEnterKneel(medicPed);

                int ms = Rndm.Next(4, 8) * 1000;
                GameFiber.WaitWhile(() => Ped.IsAvailable() && subject.IsAvailable(), ms);
                if (!Ped.IsAvailable() || !Subject.IsAvailable()) { SetStatus(EBackupTaskStatus.Failed); return; }

                MedicExitKneel(medicPed);

                if (closeDoor) { door.Close(false); }
            }

            // A subject below 70% of max health is sent to hospital, otherwise to jail: with
            // MaxHealth 200, any health under 140 means hospital.
            result = subject.Health < subject.MaxHealth * 0.7f ? PRSettingsHolder.LSettings.MedicalPedEvaluateResultHospital : PRSettingsHolder.LSettings.MedicalPedEvaluateResultJail;
            BasicUI.DisplayNotification($"~y~{PRSettingsHolder.LSettings.MedicalPedEvaluateResult}", result, false);
            SetStatus(EBackupTaskStatus.Success);
        }

        /// <summary>
        /// Medics kneel by placing their med bag on the ground; any other ped plays the kneel
        /// animation.
        /// </summary>
        private void MedicEnterKneel(MedicPed medicPed)
        {
            if (medicPed != null)
            {
                medicPed.MedBag.PlaceOnGround();
            }
            else
            {
                MedicAnimations.PlayKneelAnimation(Ped);
            }
        }

        /// <summary>
        /// A non-medic waits for the exit-kneel animation to finish, so the next step starts with
        /// the ped standing.
        /// </summary>
        private void MedicExitKneel(MedicPed medicPed)
        {
            if (medicPed != null)
            {
                medicPed.MedBag.PickupFromGround();
            }
            else
            {
                MedicAnimations.PlayExitKneelAnimation(Ped).WaitForCompletion();
            }
        }
    }
}
