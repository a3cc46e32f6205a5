/*
 * Runs a scripted CPR scene on its own game fiber. One ped walks to a dead ped, revives it into a
 * frozen pose beside itself and plays paired CPR animations. A random roll then decides whether
 * the patient sits up alive or is killed again. ProcessCore runs the whole sequence and calls
 * PerformIntro and then PerformResult, which read the survival probability, offset and heading
 * that ProcessCore stores first. Before each stage the fiber checks that the performing ped is
 * available and the dead ped exists, and returns if not. The dead ped's voice is saved and muted
 * before the revival and restored once an outcome plays.
 */
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Engine.Tasks
{
    internal sealed class CPRTask : EntityTask
    {
        private const AnimationFlags NoCollision = (AnimationFlags)0x200;
        private const AnimationFlags UnknownFlag200000 = (AnimationFlags)0x200000;

        /// <summary>
        /// Rolled once per run. It picks the animation branch (at or below 50 gives the full CPR
        /// set) and is the threshold a second roll must fall under for the patient to survive.
        /// </summary>
        private float _survivalProbability;
        /// <summary>
        /// Holds the dead ped's ambient voice while speech is muted. SetPedSpeechEnabled(false)
        /// must run before SetPedSpeechEnabled(true) or there is nothing saved to restore.
        /// </summary>
        private uint _previousVoiceHash;

        /// <summary>
        /// Placement computed once from the performer and re-applied before each stage, because
        /// resurrecting and starting animations can move the dead ped.
        /// </summary>
        private Vector3 _deadPedOffset;
        private float _deadPedHeading;

        internal readonly Ped PerformingPed;
        internal readonly Ped DeadPed;
        /// <summary>
        /// On survival, chooses between a full ped stop through PedStopController and a plain
        /// sit-down task.
        /// </summary>
        internal readonly bool StopPedOnSuccess;

        internal CPRTask(Ped performingPed, Ped deadPed, bool stopPedOnSuccess = true)
        {
            PerformingPed = performingPed;
            DeadPed = deadPed;
            StopPedOnSuccess = stopPedOnSuccess;
        }

        internal override void Start()
        {
            // Starts no fiber if either ped is unusable, so IsActive stays false and waits on this
            // task end at once.
            if (!PerformingPed.IsAvailable() || !DeadPed.Exists()) { return; }

            TaskFiber = GameFiber.StartNew(ProcessCore, $"{nameof(CPRTask)}(PerformingPed={PerformingPed.Model.Name}, {nameof(DeadPed)}={DeadPed.Model.Name})");
        }

        private protected override void ProcessCore()
        {
            // Both peds are made persistent for the whole sequence, including permanent events.
            PerformingPed.SetPersistent(state: true, includePermEvents: true);
            DeadPed.SetPersistent(state: true, includePermEvents: true);

            // The dead ped is pulled out of any vehicle first, so the later repositioning works on
            // a ped standing in the world.
            if (DeadPed.IsInAnyVehicle(false)) { DeadPed.WarpDeadOutOfVehicle(); }

            // 36 is 6 m squared, so the performer only walks when more than 6 m away, and waits at
            // most 15 s for that.
            if (PerformingPed.DistanceSquared(DeadPed) > 36f)
            {
                float navMeshHeadingToPos = MathHelper.ConvertDirectionToHeading(DeadPed.Position - PerformingPed.Position);
                PerformingPed.Tasks
                             .FollowNavigationMeshToPosition(DeadPed.Position, navMeshHeadingToPos, 1.5f, 3f)
                             .WaitForCompletion(15000);

                if (!PerformingPed.IsAvailable() || !DeadPed.Exists()) { return; }
            }

            NativeFunctions.TaskTurnToFaceEntity(PerformingPed, DeadPed, 2000);
            // Gives the turn up to 2 s but ends early if either ped becomes unusable. The check
            // after it catches that case.
            GameFiber.WaitWhile(() => PerformingPed.IsAvailable() && DeadPed.Exists(), 2000);

            if (!PerformingPed.IsAvailable() || !DeadPed.Exists()) { return; }

            // Turn off dead ped voice
            SetPedSpeechEnabled(false);

            // Equips unarmed so the performer's hands are empty for the CPR animations.
            PerformingPed.Inventory.GiveNewWeapon("WEAPON_UNARMED", 1, true);
            // Moved 1 m in front of the performer before resurrecting so it revives next to the
            // rescuer and not at the body's old spot.
            DeadPed.Position = PerformingPed.GetOffsetPositionFront(1f);
            DeadPed.Resurrect();
            DeadPed.Tasks.ClearImmediately();
            DeadPed.Tasks.ClearSecondary();

            // Sideways shift scales with the ped's height and the forward offset is fixed. For
            // example, a 1.8 m tall ped sits at x = -0.108, y = 0.89 relative to the performer,
            // turned 87 degrees from the performer's heading.
            _deadPedOffset = PerformingPed.GetOffsetPosition(new Vector3(DeadPed.Height * -0.06f, 0.89f, 0f));
            _deadPedHeading = PerformingPed.Heading + 87f;

            DeadPed.Position = _deadPedOffset;
            DeadPed.Heading = _deadPedHeading;
            // Frozen with collision off so the two peds can overlap during the paired animations.
            // PerformResult undoes both before the outcome plays.
            DeadPed.IsPositionFrozen = true;
            DeadPed.IsCollisionEnabled = false;

            PlayDeadFacialAnimation();

            _survivalProbability = Helper.GetRandomChance();

            PerformIntro();

            // The pause matches the branch: 15 s after the CPR intro when the probability is 50 or
            // less, otherwise 1.5 s after the medic enter animation.
            GameFiber.WaitWhile(() => PerformingPed.IsAvailable() && DeadPed.Exists(), _survivalProbability <= 50 ? 15000 : 1500);

            if (!PerformingPed.IsAvailable() || !DeadPed.Exists()) { return; }

            PerformResult();
        }

        /// <summary>
        /// Loads the dead ped's dictionary first, then the performer's dictionary for the chosen
        /// branch, and checks both peds again after each blocking load.
        /// </summary>
        private void PerformIntro()
        {
            DeadPed.Position = _deadPedOffset;
            DeadPed.Heading = _deadPedHeading;

            AnimationDictionary dict = new AnimationDictionary("mini@cpr@char_b@cpr_def");
            dict.LoadAndWait();

            // Low-probability runs play the matching CPR intro on both peds. Higher ones use a
            // standing medic tend-to-dead entry for the performer while the dead ped holds the
            // pump-chest idle pose.
            if (_survivalProbability <= 50f)
            {
                AnimationDictionary performingPedDict = new AnimationDictionary("mini@cpr@char_a@cpr_def");
                performingPedDict.LoadAndWait();

                if (!PerformingPed.IsAvailable() || !DeadPed.Exists()) { return; }

                PerformingPed.TaskPlayAnim(performingPedDict, "cpr_intro", 1, AnimationFlags.StayInEndFrame | NoCollision);
                DeadPed.TaskPlayAnim(dict, "cpr_intro", 8, AnimationFlags.StayInEndFrame | NoCollision);
            }
            else
            {
                AnimationDictionary performingPedDict = new AnimationDictionary("amb@medic@standing@tendtodead@enter");
                performingPedDict.LoadAndWait();

                if (!PerformingPed.IsAvailable() || !DeadPed.Exists()) { return; }

                PerformingPed.TaskPlayAnim(performingPedDict, "enter", 1, NoCollision);
                DeadPed.TaskPlayAnim(dict, "cpr_pumpchest_idle", 8, AnimationFlags.StayInEndFrame | NoCollision);
            }

            if (!PerformingPed.IsAvailable() || !DeadPed.Exists()) { return; }

            // KeepTasks is set after the animations so the dead ped's tasks are kept. The 100 ms
            // wait lets them start before the position is reset.
            DeadPed.KeepTasks = true;
            GameFiber.WaitWhile(() => PerformingPed.IsAvailable() && DeadPed.Exists(), 100);

            if (!PerformingPed.IsAvailable() || !DeadPed.Exists()) { return; }

            // Reset any new ped offsets
            DeadPed.IsVisible = true;
            DeadPed.Position = _deadPedOffset;
            DeadPed.Heading = _deadPedHeading;
        }

        /// <summary>
        /// Plays a holding loop (3 s of chest pumping, or 7 s of medic idle), unfreezes the dead
        /// ped, then rolls the outcome and plays either the success or the fail animation pair.
        /// </summary>
        private void PerformResult()
        {
            DeadPed.Position = _deadPedOffset;
            DeadPed.Heading = _deadPedHeading;

            if (_survivalProbability <= 50f)
            {
                PerformingPed.TaskPlayAnim(new AnimationDictionary("mini@cpr@char_a@cpr_str"), "cpr_pumpchest", 8f, AnimationFlags.Loop | NoCollision);
                DeadPed.TaskPlayAnim(new AnimationDictionary("mini@cpr@char_b@cpr_str"), "cpr_pumpchest", 8f, AnimationFlags.Loop | NoCollision);

                DeadPed.KeepTasks = true;
                GameFiber.WaitWhile(() => PerformingPed.IsAvailable() && DeadPed.Exists(), 3000);
            }
            else
            {
                PerformingPed.TaskPlayAnim(new AnimationDictionary("amb@medic@standing@tendtodead@idle_a"), "idle_c", 1, AnimationFlags.Loop | NoCollision);
                GameFiber.WaitWhile(() => PerformingPed.IsAvailable() && DeadPed.Exists(), 7000);
            }

            if (!PerformingPed.IsAvailable() || !DeadPed.Exists()) { return; }

            DeadPed.IsCollisionEnabled = true;
            DeadPed.IsPositionFrozen = false;

            // Survival when a fresh roll is below the stored probability. For example, with a
            // stored value of 30, a roll of 12 revives the ped and a roll of 45 does not.
            if (Helper.GetRandomChance() < _survivalProbability)
            {
                DeadPed.Tasks.ClearSecondary();
                DeadPed.TaskPlayAnim(new AnimationDictionary("mini@cpr@char_b@cpr_str"), "cpr_success", 8f, NoCollision);
                PerformingPed.TaskPlayAnim(new AnimationDictionary("mini@cpr@char_a@cpr_str"), "cpr_success", 8f, NoCollision);

                GameFiber.WaitWhile(() => PerformingPed.IsAvailable() && DeadPed.Exists(), 5000);

                if (!PerformingPed.IsAvailable() || !DeadPed.Exists()) { return; }

                // Voice is restored only after the 5 s success animation, so the revived ped does
                // not speak during it.
                SetPedSpeechEnabled(true);

                // Both paths end with the ped sitting down. The difference is whether it also
                // enters a ped stop.
                if (StopPedOnSuccess)
                {
                    PedStopController.StopPed(DeadPed)
                                     .SitDown(false);
                }
                else
                {
                    SimplePedTasks.SitDown(DeadPed, false);
                }
            }
            else
            {
                // Dead ped's fail animation also carries UnknownFlag200000, which the performer's
                // does not.
                DeadPed.TaskPlayAnim(new AnimationDictionary("mini@cpr@char_b@cpr_str"), "cpr_fail", 8f, NoCollision | UnknownFlag200000);
                PerformingPed.TaskPlayAnim(new AnimationDictionary("mini@cpr@char_a@cpr_str"), "cpr_fail", 8f, NoCollision);

                GameFiber.WaitWhile(() => PerformingPed.IsAvailable() && DeadPed.Exists(), 9000);

                if (!PerformingPed.IsAvailable() || !DeadPed.Exists()) { return; }

                SetPedSpeechEnabled(true);
                DeadPed.Tasks.Clear();

                // After the 9 s fail animation the ped is killed again as a ragdoll. Pain audio is
                // off so the second death is silent, and collision is back on so the body rests on
                // the ground.
                DeadPed.IsPainAudioEnabled = false;
                DeadPed.CanRagdoll = true;
                DeadPed.Health = 0;
                DeadPed.IsRagdoll = true;
                DeadPed.SetPersistent(true, false);
                DeadPed.BlockPermanentEvents = true;
                DeadPed.IsCollisionEnabled = true;
            }

            // Runs after either outcome so the performer leaves the looping CPR or medic
            // animation.
            PerformingPed.Tasks.Clear();
        }     

        /// <summary>
        /// Dead-face facial loop played as a secondary task, so it layers over the body animations
        /// started later. The dictionary is chosen by the ped's sex.
        /// </summary>
        private void PlayDeadFacialAnimation()
        {
            if (DeadPed.IsMale)
            {
                DeadPed.TaskPlayAnim(new AnimationDictionary("facials@gen_male@base"), "dead_1", 1, AnimationFlags.Loop | AnimationFlags.SecondaryTask);
            }
            else
            {
                DeadPed.TaskPlayAnim(new AnimationDictionary("facials@gen_female@base"), "dead_1", 1, AnimationFlags.Loop | AnimationFlags.SecondaryTask);
            }
        }

        private void SetPedSpeechEnabled(bool value)
        {
            if (value)
            {
                NativeFunctions.SetAmbientVoiceHash(DeadPed, _previousVoiceHash);
                NativeFunctions.BlockAllSpeechFromPed(DeadPed, false, false);
            }
            else
            {
                // Saves the current voice hash before swapping in NO_VOICE, then stops any playing
                // speech and blocks further speech.
                _previousVoiceHash = NativeFunctions.GetAmbientVoiceNameHash(DeadPed);
                NativeFunctions.SetAmbientVoiceName(DeadPed, "NO_VOICE");
                NativeFunctions.StopCurrentPlayingSpeech(DeadPed);
                NativeFunctions.StopCurrentPlayingAmbientSpeech(DeadPed);
                NativeFunctions.BlockAllSpeechFromPed(DeadPed, true, false);
            }
        }
    }
}
