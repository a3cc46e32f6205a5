/*
 * Runs four roadside sobriety checks and a breath or drug-swab sample, each as a blocking script
 * on the calling GameFiber that moves the player and suspect, plays animations and shows the
 * outcome as help text. Each test reads the suspect's runtime intoxication data, which decides how
 * badly the suspect performs: eye movement, walking style, chance of falling or losing balance.
 * Helper fibers handle side work such as pointing, random falls or erratic eye movement, and they
 * stop through captured flags or task state. The player abort listener is started at the beginning
 * of a test and stopped before its last stage, so only the early part can be aborted. Any step
 * that finds the suspect gone or ragdolled returns early, usually after showing the failure
 * message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Hooking;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Natives.Enums;
using PolicingRedefined.Engine.Sound;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Settings;
using Rage;

namespace PolicingRedefined.Interaction.Managers
{
    internal static class SobrietyTestManager
    {
        /// <summary>
        /// Offset from the suspect's head bone that the officer's right arm IK aims at, so the held
        /// device ends up in front of the mouth.
        /// </summary>
        private static readonly Vector3 DevicePropIkOffset = new Vector3(-0.035f, 0f, 0.09f);

        /// <summary>
        /// The one-leg-stand leg animation; it is played on the lower body only and looped.
        /// </summary>
        private const string DefaultLegStandTestDict0 = "missheistdocks2bleadinoutlsdh_2b_int";
        private const string DefaultLegStandTestName0 = "leg_massage_b_trevor";

        /// <summary>
        /// The one-leg-stand upper-body animation; it holds its end frame while the legs loop.
        /// </summary>
        private const string DefaultLegStandTestDict1 = "missfam5_yoga";
        private const string DefaultLegStandTestName1 = "a1_to_a2";

        /// <summary>
        /// Movement clipset a sober suspect uses during walk-and-turn; intoxicated suspects get a
        /// drunk walk style instead.
        /// </summary>
        private const string DefaultWalkAndTurnTestDict = "move_m@leaf_blower";

        /// <summary>
        /// One line is picked at random and shown as a subtitle just before the suspect ragdolls in
        /// the one-leg stand.
        /// </summary>
        internal static string[] RagdollStrings = new[] { "Oh sh*t I think I'm going to fall!", "Darn, I can't take this anymore.", "I think the breathalyzer is affecting me." };
        /// <summary>
        /// One line is picked at random and shown when the suspect loses balance but is allowed to
        /// restart the count.
        /// </summary>
        internal static string[] RetryStrings = new[] { "How about a redo? That was hard.", "Can I try again? It's difficult to concentrate right now.", "This DUI test is hard! Can we do it again, please." };

        internal static void PerformHorizontalGaze(Ped suspect)
        {
            // The listener is started before the player walks into position, so the approach
            // itself can be aborted.
            PRTaskController.StartPlayerAbortListener(PRSettingsHolder.LSettings.MovingInPosition);

            DisplayInstructions($"~y~{PRSettingsHolder.LSettings.HorizontalGaze}", PRSettingsHolder.LSettings.HorizontalGazeDescription);

            NativeFunctions.TaskTurnToFaceEntity(suspect, Helper.MainPlayer, 1500);

            bool switchedCam = false;
            // The current camera mode is saved so it can be restored, both on normal completion
            // and in IsMainPlayerReadyForTest when the test fails.
            var gameplayCamPreviousMode = NativeFunctions.GetFollowPedCamViewMode();

            if (PRSettingsHolder.ISettings.AutoFPVHorizontalGaze && gameplayCamPreviousMode != 4)
            {
                NativeFunctions.SetFollowPedCamViewMode(4); //FPV
                switchedCam = true;
            }

            // Makes the player unarmed so the hand is free for the pencil prop attached below.
            Helper.MainPlayer.Inventory.GiveNewWeapon("weapon_unarmed", 0, true);

            // Stands the player 1.25 units in front of the suspect, facing back toward them
            // (suspect heading plus 180); the wait gives up after 15 seconds without checking
            // whether the position was reached.
            Vector3 testPos = suspect.GetOffsetPositionFront(1.25f);
            Task walkTask = Helper.MainPlayer.Tasks.FollowNavigationMeshToPosition(testPos, suspect.Heading.RotateHeading(180f), 1f);
            walkTask.WaitForCompletion(15000);

            NativeFunctions.TaskTurnToFaceEntity(Helper.MainPlayer, suspect, 1500);

            GameFiber.Wait(750);

            Helper.MainPlayer.TaskPlayAnim(new AnimationDictionary("amb@world_human_mobile_film_shocking@female@idle_a"), "idle_a", flags: AnimationFlags.StayInEndFrame | AnimationFlags.UpperBodyOnly);

            PRTaskController.SetPlayerAbortListenerMessage(PRSettingsHolder.LSettings.SobrietyTestInProgress);

            var pencilProp = Prop.Pencil();
            pencilProp.PedAssociated = Helper.MainPlayer;
            pencilProp.PropObject.AttachTo(
                Helper.MainPlayer,
                Helper.MainPlayer.GetBoneIndex(PedBoneId.RightHand),
                new Vector3(0.15f, 0.042f, -0.01f),
                new Rotator(2.86f, 0f, -17.2f)
            );

            // Measures how long the test has run; it only bounds the amphetamine eye-movement
            // fiber to 60 seconds.
            Timer timer = new Timer();

            // Shared with the local functions and the eye-movement fiber: false ends that fiber's
            // loop and stops a second cleanup in IsMainPlayerReadyForTest.
            bool isPerformingTest = true;

            var pedRuntimeData = PedRuntimeDataController.GetPedRuntimeData(suspect);

            suspect.TaskPlayAnim(new AnimationDictionary("missarmenian2lamar_idles"), "idle_base", startSpeed: 4f, 2f, flags: AnimationFlags.Loop);

            // Picks how the suspect's eyes follow the pencil. Drunk above Tipsy tracks it with the
            // whole head at a fast turn rate. High suspects who pass the 15 chance react by drug:
            // amphetamine makes the eyes dart between two fixed points, hallucinogen tracks with
            // the head, opioid stares at the player, and other drugs follow with the eyes only.
            // Everyone else follows with the eyes only.
            if (Drunk.GetPedDrunkLevelAsEnum(pedRuntimeData.AlcoholIntoxicationInBAC, out var drunkLevel) && drunkLevel > EDrunkLevel.Tipsy)
            {
                NativeFunctions.TaskLookAtEntity(suspect, pencilProp.PropObject, 60000, EScriptLookFlag.FastTurnRate | EScriptLookFlag.WidestYawLimit, EScriptLookPriority.VeryHigh);
            }
            else if (pedRuntimeData.IsHigh && Helper.GetRandomChance(15))
            {
                var drugCategories = DrugIntoxication.GetDrugCategoriesFromPedData(pedRuntimeData);

                if (drugCategories.Contains(EDrugCategory.Amphetamine))
                {

                    // Two points 10 units ahead and 5 to each side of the suspect. They are fixed
                    // when the test starts, so they do not move if the suspect turns.
                    Vector3 left = suspect.GetOffsetPosition(new Vector3(-5f, 10f, 0f));
                    Vector3 right = suspect.GetOffsetPosition(new Vector3(5f, 10f, 0f));

                    // The eye-movement loop runs on its own fiber while the suspect is available,
                    // the player is alive, the test flag is set and less than 60 seconds have
                    // passed.
                    GameFiber.ExecuteNewWhile(() => IterateHorizontalGazeVectorsToLookAt(left, right), () => suspect.IsAvailable() && !Helper.IsMainPlayerDead && isPerformingTest && !timer.Ago(60000));
                }

                else if (drugCategories.Contains(EDrugCategory.Hallucinogen))
                {
                    NativeFunctions.TaskLookAtEntity(suspect, pencilProp.PropObject, 60000, EScriptLookFlag.FastTurnRate | EScriptLookFlag.WidestYawLimit, EScriptLookPriority.VeryHigh);
                }
                else if (drugCategories.Contains(EDrugCategory.Opioid))
                {
                    NativeFunctions.TaskLookAtEntity(suspect, Helper.MainPlayer, 60000, EScriptLookFlag.Default, EScriptLookPriority.VeryHigh);
                }
                else
                {
                    NativeFunctions.TaskLookAtEntity(suspect, pencilProp.PropObject, 60000, EScriptLookFlag.UseEyesOnly, EScriptLookPriority.VeryHigh);
                }
            }
            else
            {
                NativeFunctions.TaskLookAtEntity(suspect, pencilProp.PropObject, 60000, EScriptLookFlag.UseEyesOnly, EScriptLookPriority.VeryHigh);
            }

            // The gaze test turns the player's body, and the pencil in the hand with it, 37
            // degrees left and right of the starting heading. The sequence is centre to left, back
            // to centre, to right, back to centre, with one-second pauses between sweeps.
            float mainPlayerHeading = Helper.MainPlayer.Heading;

            float headingLeft = mainPlayerHeading.RotateHeading(-37f);
            float headingRight = mainPlayerHeading.RotateHeading(37f);

            GameFiber.Wait(1000);
            GradualHeadingChange(mainPlayerHeading, headingLeft);
            // The outer checks pass false because GradualHeadingChange already showed the failure
            // message when it stopped early.
            if (!IsMainPlayerReadyForTest(false)) { return; }

            GameFiber.Wait(1000);
            GradualHeadingChange(headingLeft, mainPlayerHeading);
            if (!IsMainPlayerReadyForTest(false)) { return; }

            GameFiber.Wait(1000);
            GradualHeadingChange(mainPlayerHeading, headingRight);
            if (!IsMainPlayerReadyForTest(false)) { return; }

            GameFiber.Wait(1000);
            // The abort listener is stopped before the last sweep, so the final return to centre
            // cannot be aborted.
            PRTaskController.StopPlayerAbortListener(false);
            GradualHeadingChange(headingRight, mainPlayerHeading);
            if (!IsMainPlayerReadyForTest(false)) { return; }

            GameFiber.Wait(1000);

            // Clearing the flag before deleting the pencil ends the amphetamine fiber loop, which
            // would otherwise keep running until the 60 second limit.
            isPerformingTest = false;

            pencilProp.Delete();

            Helper.MainPlayer.Tasks.Clear();

            suspect.Tasks.Clear();

            NativeFunctions.TaskTurnToFaceEntity(suspect, Helper.MainPlayer, 1500);

            if (switchedCam)
            {
                NativeFunctions.SetFollowPedCamViewMode(gameplayCamPreviousMode);
            }

            BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.SobrietyTestResult);

            #region LOCAL_FUNCTIONS_HORIZONTALGAZE

            // Moves the heading from start to end in steps of 0.01 with 15 ms waits, about 100
            // steps or roughly 1.5 seconds per sweep. LerpAngle is used so the turn takes the
            // short way around the 0/360 wrap. If the suspect check fails partway, the sweep stops
            // and the heading stays where it was.
            void GradualHeadingChange(float start, float end)
            {
                float t = 0f;
                while (t < 1f)
                {
                    if (!IsMainPlayerReadyForTest(true))
                    {
                        return;
                    }

                    Helper.MainPlayer.Heading = VectorHelper.LerpAngle(start, end, t);
                    t += 0.01f;
                    GameFiber.Wait(15);
                }
            }

            void IterateHorizontalGazeVectorsToLookAt(Vector3 left, Vector3 right)
            {
                // Each glance lasts a random multiple of 250 ms; with System.Random's exclusive
                // upper bound, Next(1, 6) gives 1 to 5, so 250 to 1250 ms.
                int timeInMs = Helper.Rndm.Next(1, 6) * 250;

                NativeFunctions.TaskLookAtCoord(suspect, left, timeInMs, EScriptLookFlag.UseEyesOnly, EScriptLookPriority.High);
                GameFiber.Wait(timeInMs);

                // Checked between the two glances so the fiber stops promptly once the test ends,
                // instead of finishing another glance.
                if (!isPerformingTest) { return; }

                timeInMs = Helper.Rndm.Next(1, 6) * 250;

                NativeFunctions.TaskLookAtCoord(suspect, right, timeInMs, EScriptLookFlag.UseEyesOnly, EScriptLookPriority.High);
                GameFiber.Wait(timeInMs);
            }

            // Despite the name, this only checks the suspect, who must be available and not
            // ragdolled. On failure, the player-side cleanup (abort listener, tasks, camera) runs
            // only the first time, while isPerformingTest is still true. The pencil deletion and
            // the optional message run on every failing call.
            bool IsMainPlayerReadyForTest(bool showMsg = false)
            {
                if (suspect.IsAvailable() && !suspect.IsRagdoll) { return true; }

                if (isPerformingTest)
                {
                    PRTaskController.StopPlayerAbortListener(false);

                    Helper.MainPlayer.Tasks.Clear();

                    if (switchedCam)
                    {
                        NativeFunctions.SetFollowPedCamViewMode(gameplayCamPreviousMode);
                    }
                }

                isPerformingTest = false;

                pencilProp.Delete();

                if (showMsg)
                {
                    BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.SobrietyTestFailed);
                }

                return false;
            }
            #endregion
        }

        internal static void PerformWalkAndTurn(Ped suspect)
        {
            // The player picks a start and an end point with a marker; 4 and 11 go to the helper
            // as-is. If nothing is chosen, the test ends before any instructions, listener or
            // animation.
            if (!CameraHelper.ChooseTwoPosUsingMarker(out Vector3 startPos, out Vector3 endPos, 4f, 11f))
            {
                return;
            }

            DisplayInstructions($"~y~{PRSettingsHolder.LSettings.WalkAndTurn}", PRSettingsHolder.LSettings.WalkAndTurnDescription);

            // The suspect's own clipset is read before anything changes it, so the abort callback,
            // a fall or a normal finish can put it back. An empty result means it is never
            // restored.
            string defaultMovementDict = MemoryHooking.GetPedMovementClipset(suspect);

            PRTaskController.StartPlayerAbortListener(PRSettingsHolder.LSettings.PedCommandMoveInProgress, () =>
            {
                if (!string.IsNullOrEmpty(defaultMovementDict) && suspect.IsAvailable())
                {
                    suspect.MovementAnimationSet = new AnimationSet(defaultMovementDict);
                }
            });

            // The player points at the start position on a separate fiber while the suspect walks
            // there at the same time.
            var firstPointFiber = GameFiber.StartNew(() =>
            {
                GeneralAnimations.PointAtCoordinates(Helper.MainPlayer, startPos, 2500);
            });

            float heading = MathHelper.ConvertDirectionToHeading(endPos - startPos);
            // The suspect walks to the start point facing along the line to the end point, with up
            // to 45 seconds to arrive.
            suspect.Tasks.GoStraightToPosition(startPos, 1f, heading, 1.5f, 45000).WaitForCompletion(45000);

            // The suspect must end within 1.2 units of the start point, or the test ends here with
            // no message.
            if (!suspect.IsAvailable() || suspect.DistanceTo(startPos) > 1.2f) { return; }

            // Waiting for the first point to finish keeps the two pointing animations from
            // overlapping on the player.
            GameFiber.WaitUntil(() => !firstPointFiber.IsAlive);

            GameFiber.StartNew(() =>
            {
                GeneralAnimations.PointAtCoordinates(Helper.MainPlayer, endPos, 2500);
            });

            GameFiber.Wait(2000);

            if (!suspect.IsAvailable()) { return; }

            PRTaskController.SetPlayerAbortListenerMessage(PRSettingsHolder.LSettings.SobrietyTestInProgress);

            string walkStyleToApply = DefaultWalkAndTurnTestDict;
            int chanceToRagdoll = 0;

            var pedRuntimeData = PedRuntimeDataController.GetPedRuntimeData(suspect);

            // Drunk suspects get the walk style for their BAC level and a BAC-based fall chance.
            // Opioid-high suspects get a randomly chosen drunk walk style and a fall chance of 20
            // to 40. Any other high, or sober, suspect keeps the default style and never falls.
            if (pedRuntimeData.IsDrunk)
            {
                float bac = pedRuntimeData.AlcoholIntoxicationInBAC;

                Drunk.GetPedDrunkLevelAsEnum(bac, out EDrunkLevel? drunkLevel);

                walkStyleToApply = Drunk.WalkstyleDictionary[drunkLevel.Value];

                chanceToRagdoll = Drunk.GetRagdollChance(bac);
            }
            else if (pedRuntimeData.IsHigh)
            {
                var categories = DrugIntoxication.GetDrugCategoriesFromPedData(pedRuntimeData);

                if (categories.Contains(EDrugCategory.Opioid))
                {
                    walkStyleToApply = Drunk.WalkstyleDictionary[EnumHelper.Random(EDrunkLevel.Tipsy)];
                    chanceToRagdoll = Helper.Rndm.Next(20, 41);
                }
            }

            suspect.MovementAnimationSet = new AnimationSet(walkStyleToApply);

            // Happens on a 60 chance and only if the suspect is not arrested. The loop plays on
            // the arms as a secondary task, so it layers over the walking clipset.
            bool willRightArmAnim = Helper.GetRandomChance(60) && !PedStopController.IsPedArrested(suspect);

            var flagGenericAnimData = AnimationData.Empty;

            if (willRightArmAnim)
            {
                GeneralAnimations.LoadDictionary("amb@lo_res_idles@", 5000);

                flagGenericAnimData = AnimationData.Create(
                    PlaybackType.SingleAnim,
                    AnimationFilter.Arms,
                    0.5f, 0.5f,
                    -1,
                    flags: AnimationFlags.Loop | AnimationFlags.SecondaryTask
                );

                flagGenericAnimData.Dictionary0 = "amb@lo_res_idles@";
                flagGenericAnimData.Anim0 = "world_human_yoga_male_lo_res_base";
                flagGenericAnimData.Phase0 = 0f;
                flagGenericAnimData.Rate0 = 1f;
                flagGenericAnimData.Weight0 = 1f;

                NativeFunctions.TaskScriptedAnimation(suspect, flagGenericAnimData);
            }

            GameFiber.Wait(2000);

            if (!suspect.IsAvailable()) { return; }

            // Walks to the end point at speed 0.15 with up to 60 seconds, which gives the slow
            // heel-to-toe pace.
            var walkOutTask = suspect.Tasks.GoStraightToPosition(endPos, 0.15f, heading, 0.75f, 60000);

            // A zero chance starts no fall fiber, so sober suspects finish every time.
            if (chanceToRagdoll != 0)
            {
                GameFiber.ExecuteNewWhile(() => ProbabilisticFall(walkOutTask), () => walkOutTask.IsActive);
            }

            walkOutTask.WaitForCompletion(60000);

            // A fall turns the suspect into a ragdoll, so this check catches the fall. The walk
            // task has already ended because the fall cleared the suspect's tasks.
            if (!IsSuspectAvailableOrNotRagdoll())
            {
                return;
            }

            // Clearing the tasks also drops the arm animation, which is why it is started again
            // before the walk back.
            suspect.Tasks.Clear();

            GameFiber.Wait(500);

            if (!suspect.IsAvailable()) { return; }

            // The turn at the far end faces the start point; the 2.5 second wait lets the turn
            // finish before walking again.
            NativeFunctions.TaskTurnToFaceCoord(suspect, startPos, 1500);

            GameFiber.Wait(2500);

            if (!suspect.IsAvailable()) { return; }

            suspect.Tasks.Clear();

            if (willRightArmAnim)
            {
                NativeFunctions.TaskScriptedAnimation(suspect, flagGenericAnimData);
            }

            // The walk back faces from the end point toward the start point.
            var walkBackTask = suspect.Tasks.GoStraightToPosition(startPos, 0.15f, MathHelper.ConvertDirectionToHeading(startPos - endPos), 0.75f, 60000);

            // The abort listener is stopped once the walk back begins, so the return leg cannot be
            // aborted.
            PRTaskController.StopPlayerAbortListener(false);

            if (chanceToRagdoll != 0)
            {
                GameFiber.ExecuteNewWhile(() => ProbabilisticFall(walkBackTask), () => walkBackTask.IsActive);
            }

            walkBackTask.WaitForCompletion(60000);

            if (!IsSuspectAvailableOrNotRagdoll())
            {
                return;
            }

            suspect.Tasks.Clear();

            NativeFunctions.TaskTurnToFaceEntity(suspect, Helper.MainPlayer, 1500);

            if (!string.IsNullOrEmpty(defaultMovementDict))
            {
                suspect.MovementAnimationSet = new AnimationSet(defaultMovementDict);
            }

            BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.SobrietyTestResult);

            #region LOCAL_FUNCTIONS_WALKANDTURN

            // The failure message is shown after one second on its own fiber, so the caller can
            // return at once.
            bool IsSuspectAvailableOrNotRagdoll()
            {
                if (suspect.IsAvailable() && !suspect.IsRagdoll) { return true; }

                GameFiber.StartNew(delegate
                {
                    GameFiber.Wait(1000);

                    BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.SobrietyTestFailed);
                });

                return false;
            }

            // Runs repeatedly while the walk task is active: each pass waits 2 to 4 seconds, then
            // rolls chanceToRagdoll. The task is checked again after the wait because the walk may
            // have ended during it. A fall clears the tasks, which ends the walk, and restores the
            // original clipset so the suspect does not keep the drunk walk after getting up.
            void ProbabilisticFall(Task t)
            {
                GameFiber.Wait(Helper.Rndm.Next(2, 5) * 1000);

                if (!t.IsActive || !Helper.GetRandomChance(chanceToRagdoll)) return;

                Logger.LogDebug($"{nameof(PerformWalkAndTurn)}: Ragdoll and fall.");

                suspect.Tasks.Clear();

                if (!string.IsNullOrEmpty(defaultMovementDict))
                {
                    suspect.MovementAnimationSet = new AnimationSet(defaultMovementDict);
                }

                NativeFunctions.SetPedToRagdollWithFall(suspect, 2000, 5000);
            }
            #endregion
        }

        internal static void PerformOneLegStand(Ped suspect)
        {
            DisplayInstructions($"~y~{PRSettingsHolder.LSettings.OneLegStand}", PRSettingsHolder.LSettings.OneLegStandDescription);

            NativeFunctions.TaskTurnToFaceEntity(suspect, Helper.MainPlayer, 1500);

            // Two animation layers are built: a looping lower-body leg animation and an upper-body
            // animation that holds its end frame. Both are passed to TaskScriptedAnimation
            // together.
            var flagCustomLegAnimData = AnimationData.Create(
                    PlaybackType.SingleAnim,
                    AnimationFilter.Lowerbody,
                    0.125f, 0.125f,
                    -1,
                    flags: AnimationFlags.Loop
            );

            GeneralAnimations.LoadDictionary(DefaultLegStandTestDict0, 5000);

            flagCustomLegAnimData.Dictionary0 = DefaultLegStandTestDict0;
            flagCustomLegAnimData.Anim0 = DefaultLegStandTestName0;
            flagCustomLegAnimData.Phase0 = 0f;
            flagCustomLegAnimData.Rate0 = 1f;
            flagCustomLegAnimData.Weight0 = 1f;

            int chanceToRagdoll = 0;
            int chanceToImbalance = 0;

            var pedRuntimeData = PedRuntimeDataController.GetPedRuntimeData(suspect);

            // Drunk suspects use chances based on BAC. A high suspect whose drugs include no
            // amphetamine gets random chances of 15 to 40 for falling and 9 to 95 for losing
            // balance. Amphetamine-only highs and sober suspects keep both at zero, so they always
            // complete the count.
            if (pedRuntimeData.IsDrunk)
            {
                float bac = pedRuntimeData.AlcoholIntoxicationInBAC;

                chanceToRagdoll = Drunk.GetRagdollChance(bac);
                chanceToImbalance = Drunk.GetImbalanceChance(bac);
            }
            else if (pedRuntimeData.IsHigh && !DrugIntoxication.GetDrugCategoriesFromPedData(pedRuntimeData).Contains(EDrugCategory.Amphetamine))
            {
                chanceToRagdoll = Helper.Rndm.Next(15, 41);
                chanceToImbalance = Helper.Rndm.Next(9, 96);
            }

            var flagGenericAnimData = AnimationData.Create(
                    PlaybackType.SingleAnim,
                    AnimationFilter.Upperbody,
                    0.125f, 0.125f,
                    -1,
                    flags: AnimationFlags.StayInEndFrame
            );

            GeneralAnimations.LoadDictionary(DefaultLegStandTestDict1, 5000);

            flagGenericAnimData.Dictionary0 = DefaultLegStandTestDict1;
            flagGenericAnimData.Anim0 = DefaultLegStandTestName1;
            flagGenericAnimData.Phase0 = 0f;
            flagGenericAnimData.Rate0 = 1f;
            flagGenericAnimData.Weight0 = 1f;

            PRTaskController.StartPlayerAbortListener(PRSettingsHolder.LSettings.SobrietyTestInProgress);

            NativeFunctions.TaskScriptedAnimation(suspect, flagCustomLegAnimData, flagGenericAnimData, 0.5f, 0.237f);

            // Each loss of balance adds one here; the third one ends the test with the give-up
            // line.
            int imbalancedSeconds = 0;

            List<string> counted = new List<string>();

            // Builds the spoken count in groups of four. After counts 1 to 4 the subtitle reads
            // "1-1000...2-1000...3-1000...4-1000..." and the list is emptied, so count 5 starts a
            // new line. How many entries the list holds tells the retry logic how far back to
            // rewind.
            void DisplayCounter(int count)
            {
                counted.Add($"{count}-1000");

                bool isLimit = counted.Count == 4;
                string suffix = isLimit ? "..." : "";
                Game.DisplaySubtitle($"~b~{PRSettingsHolder.LSettings.Suspect}~s~: " + counted.Join("...") + suffix);

                if (isLimit)
                {
                    counted.Clear();
                }
            }

            // When the roll is above 50 the fall goes toward 45 degrees off the suspect's heading,
            // otherwise straight backwards (heading plus 180). The ground height under the suspect
            // is passed in as well.
            void SetPedToRagdoll()
            {
                int num = Helper.GetRandomChance();

                Vector3 offsetCoords = num > 50 ? MathHelper.ConvertHeadingToDirection(suspect.Heading.RotateHeading(45f)) : MathHelper.ConvertHeadingToDirection(suspect.Heading.RotateHeading(180));

                NativeFunctions.SetPedToRagdollWithFall(suspect, 2000, 5000, offsetCoords, World.GetGroundZ(suspect.Position, true, true).Value);
            }

            bool ContinueTest()
            {
                if (suspect.IsAvailable() && !suspect.IsRagdoll) { return true; }

                DisplayTestFailedMessage(false);
                return false;
            }

            // i goes up only after a successful count, so the loop ends after ten counted seconds.
            // A retry moves i back, which lengthens the test.
            for (int i = 1; i < 11; )
            {
                GameFiber.Wait(1000);

                if (!ContinueTest()) { return; }

                // From count 7 on the test can no longer be aborted. The stop call repeats
                // whenever an iteration starts at i equal to 7, including after a rewind.
                if (i == 7)
                {
                    PRTaskController.StopPlayerAbortListener(false);
                }

                if (chanceToRagdoll == 0 && chanceToImbalance == 0)
                {
                    DisplayCounter(i++);
                    continue;
                }

                // The fall roll comes first; the balance roll happens only if the suspect did not
                // fall this second.
                if (Helper.GetRandomChance(chanceToRagdoll))
                {
                    Game.DisplaySubtitle($"~b~{PRSettingsHolder.LSettings.Suspect}~s~: " + RagdollStrings.Random());
                    suspect.Tasks.Clear();
                    SetPedToRagdoll();
                    DisplayTestFailedMessage(true);
                    return;
                }
                else if (!Helper.GetRandomChance(chanceToImbalance))
                {
                    DisplayCounter(i++);
                    continue;
                }
                else
                {
                    suspect.Tasks.Clear();

                    // The pre-increment means the first two losses of balance are forgiven with a
                    // retry, and the third fails the test.
                    if (++imbalancedSeconds > 2)
                    {
                        DisplayTestFailedMessage(false);

                        Game.DisplaySubtitle($"~b~{PRSettingsHolder.LSettings.Suspect}~s~: " + PRSettingsHolder.LSettings.SobrietyTestGiveUp);
                        return;
                    }

                    Game.DisplaySubtitle("~b~Suspect~s~: " + RetryStrings.Random());
                    GameFiber.Wait(1500);

                    if (!ContinueTest()) { return; }

                    NativeFunctions.TaskScriptedAnimation(suspect, flagCustomLegAnimData, flagGenericAnimData, 0.5f, 0.237f);

                    // Rewinds to the start of the current group of four. For example, after
                    // counting 5 and 6, counted holds two entries and i is 7; the rewind sets i to
                    // 5 and the count restarts at 5-1000.
                    i -= counted.Count;
                    counted.Clear();
                }
            }
            GameFiber.Wait(1500);

            suspect.Tasks.Clear();

            BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.SobrietyTestResult);
        }

        internal static void PerformIntoxicationTest(Ped officer, Ped suspect, bool isBreathalyzer)
        {
            // Both peds are made unarmed so the officer's hands are free for the device and the
            // suspect holds nothing.
            officer.Inventory.GiveNewWeapon("weapon_unarmed", 1, true);
            suspect.Inventory.GiveNewWeapon("weapon_unarmed", 1, true);

            // Evasive diving is switched off while the officer walks up close, then switched back
            // on at the end.
            NativeFunctions.SetCanEvasiveDive(suspect, false);

            NativeFunctions.TaskTurnToFaceEntity(suspect, officer, 250);
            GameFiber.Wait(250);

            // The officer stands 0.747 units in front of the suspect, facing back toward them, and
            // has up to 7 seconds to get there.
            Vector3 testPos = suspect.GetOffsetPositionFront(0.747f);
            Task walkTask = officer.Tasks.FollowNavigationMeshToPosition(testPos, suspect.Heading.RotateHeading(180f), 1f);
            walkTask.WaitForCompletion(7000);

            if (!officer.IsAvailable() || !suspect.IsAvailable())
            {
                return;
            }

            suspect.TaskPlayAnim(new AnimationDictionary("amb@lo_res_idles@"), "world_human_yoga_male_lo_res_base", flags: AnimationFlags.Loop, startSpeed: 2f);
            NativeFunctions.TaskTurnToFaceEntity(officer, suspect, 1500);

            GameFiber.Wait(750);

            // The device prop is created for the officer; breath or swab depends on
            // isBreathalyzer, and it is deleted after the sample.
            Prop breathDevice = isBreathalyzer ? Prop.Breathalyzer(officer) : Prop.DrugSwab(officer);

            var flagGenericAnimData = AnimationData.Create(
                    PlaybackType.SingleAnim,
                    AnimationFilter.RightArm,
                    0.5f, 0.5f,
                    -1,
                    flags: AnimationFlags.StayInEndFrame
            );

            // The one-handed pistol aim loop, limited to the right arm, raises the officer's arm;
            // the IK then points that arm at the suspect's head.
            GeneralAnimations.LoadDictionary("weapons@pistol_1h@", 5000);

            flagGenericAnimData.Dictionary0 = "weapons@pistol_1h@";
            flagGenericAnimData.Anim0 = "aim_med_loop";
            flagGenericAnimData.Phase0 = 0f;
            flagGenericAnimData.Rate0 = 1f;
            flagGenericAnimData.Weight0 = 1f;

            NativeFunctions.TaskScriptedAnimation(officer, flagGenericAnimData);

            InverseKinematics.SetPedCanArmIK(officer, true);
            // The IK lasts as long as the condition holds: Helper.MainPlayer, not necessarily the
            // officer parameter, is still playing the aim animation. Clearing the officer's tasks
            // at the end stops the animation.
            InverseKinematics.SetPedIKWhile(officer, EInverseKinematicsBone.RightArm, suspect,
                (int)PedBoneId.Head, DevicePropIkOffset, EInverseKinematicsFlags.Default,
                () => NativeFunctions.IsEntityPlayingAnim(Helper.MainPlayer, "weapons@pistol_1h@", "aim_med_loop", 3));

            GameFiber.Wait(1000);

            if (isBreathalyzer)
            {
                // Only the breathalyzer plays a sound, at the prop's position; the swab is silent.
                PRSoundPlayer.PlaySound3D(ESoundContext.Breathalyzer, breathDevice.PropObject.Position);
            }

            // Together with the earlier one-second wait, the device is held at the suspect for
            // about four seconds.
            GameFiber.Wait(3000);

            breathDevice.Delete();

            suspect.Tasks.Clear();
            officer.Tasks.Clear();

            NativeFunctions.SetCanEvasiveDive(suspect, true);
        }

        internal static void PerformIntoxicationTestInVehicle(Ped officer, Ped suspect, bool isArrested, bool isBreathalyzer)
        {
            officer.Inventory.GiveNewWeapon("weapon_unarmed", 1, true);
            suspect.Inventory.GiveNewWeapon("weapon_unarmed", 1, true);

            // An arrested suspect is reached at the side of their vehicle and sampled with the
            // same aim-and-IK pose as on foot. A free suspect instead plays a hand-to-mouth
            // animation while the officer stands idle nearby.
            if (isArrested)
            {
                Vehicle veh = suspect.CurrentVehicle;

                // The target is read once, from the pelvis position when the walk starts.
                Task walkTask = officer.Tasks.FollowNavigationMeshToPosition(suspect.GetBonePosition(PedBoneId.Pelvis), veh.GetHeadingBasedOnVehicleSide(), 1f);
                // The wait ends either when the walk task stops or when the officer is within 1.5
                // units of the pelvis. The pelvis position is read again on every check.
                GameFiber.WaitWhile(() => walkTask.IsActive && officer.DistanceTo(suspect.GetBonePosition(PedBoneId.Pelvis)) > 1.5f);

                NativeFunctions.TaskTurnToFaceCoord(officer, suspect.GetBonePosition(PedBoneId.Head), 1500);

                GameFiber.Wait(750);

                officer.Tasks.Clear();

                GameFiber.Wait(500);

                GeneralAnimations.LoadDictionary("weapons@pistol_1h@", 5000);

                var flagGenericAnimData = AnimationData.Create(
                        PlaybackType.SingleAnim,
                        AnimationFilter.RightArm,
                        0.5f, 0.5f,
                        -1,
                        flags: AnimationFlags.StayInEndFrame
                );

                flagGenericAnimData.Dictionary0 = "weapons@pistol_1h@";
                flagGenericAnimData.Anim0 = "aim_med_loop";
                flagGenericAnimData.Phase0 = 0f;
                flagGenericAnimData.Rate0 = 1f;
                flagGenericAnimData.Weight0 = 1f;

                NativeFunctions.TaskScriptedAnimation(officer, flagGenericAnimData);

                InverseKinematics.SetPedCanArmIK(officer, true);
                InverseKinematics.SetPedIKWhile(officer, EInverseKinematicsBone.RightArm, suspect,
                    (int)PedBoneId.Head, DevicePropIkOffset, EInverseKinematicsFlags.Default,
                    () => NativeFunctions.IsEntityPlayingAnim(Helper.MainPlayer, "weapons@pistol_1h@", "aim_med_loop", 3));

                GameFiber.Wait(1000);

                if (isBreathalyzer)
                {
                    PRSoundPlayer.PlaySound3D(ESoundContext.Breathalyzer, suspect.GetBonePosition(PedBoneId.Head));
                }

                GameFiber.Wait(3000);
            }
            else
            {
                NativeFunctions.TaskTurnToFaceCoord(officer, suspect.GetBonePosition(PedBoneId.Head), 1500);

                GameFiber.Wait(500);

                officer.Tasks.Clear();

                GameFiber.Wait(500);

                // The officer's idle runs on a separate fiber: the intro plays until 90 percent,
                // then the base pose loops, while this fiber goes on with the suspect.
                GameFiber.StartNew(() =>
                {
                    string animDictStart = "amb@world_human_cop_idles@" + (officer.IsMale ? "male" : "female") + "@";

                    var officerAnimTask = officer.TaskPlayAnim(new AnimationDictionary(animDictStart + "idle_enter"), "idle_intro", startSpeed: 4f);

                    GameFiber.WaitUntil(() => officerAnimTask.IsPlaying && officerAnimTask.CurrentTimeRatio >= 0.9f);

                    officer.TaskPlayAnim(new AnimationDictionary(animDictStart + "base"), "base", startSpeed: 8f, 1f, flags: AnimationFlags.Loop);
                });


                var animTask = suspect.TaskPlayAnim(new AnimationDictionary("anim@mp_player_intveh@plane@luxor2@rear_back@smoke@"), "cigar_c", startSpeed: 1f, flags: AnimationFlags.UpperBodyOnly, blendOutSpeed: 0.1f);

                if (isBreathalyzer)
                {
                    PRSoundPlayer.PlaySound3D(ESoundContext.Breathalyzer, suspect.GetBonePosition(PedBoneId.Head));
                }

                bool animStarted = false;
                // The wait ends when the suspect is gone or ragdolled, when the animation reaches
                // 7 seconds, or when it stops playing after having started. animStarted stops the
                // wait from ending at once while the animation has not begun.
                GameFiber.WaitUntil(() =>
                {
                    if (!suspect.IsAvailable() || suspect.IsRagdoll) { return true; }

                    bool playing = animTask.IsPlaying;
                    if (playing) { animStarted = true; }

                    return animTask.CurrentTime >= 7f || (animStarted && !playing);
                });

                if (suspect.IsAvailable()) { suspect.Tasks.Clear(); }

                GameFiber.Wait(750);

                // The give-and-take upper-body animation has the officer take the device back.
                officer.TaskPlayAnim(new AnimationDictionary("mp_common"), "givetake2_a", flags: AnimationFlags.UpperBodyOnly);

                GameFiber.Wait(2500);
            }

            // Clearing the officer's tasks ends whatever pose either branch left running,
            // including the aim loop that keeps the IK active.
            officer.Tasks.Clear();
        }

        /// <summary>
        /// Shows the test's name and instructions as a notification with the sobriety test title
        /// and the "spectating" icon from "mphud".
        /// </summary>
        private static void DisplayInstructions(string subtitle, string text)
        {
            Game.DisplayNotification("mphud", "spectating", PRSettingsHolder.LSettings.SobrietyTest, subtitle, text);
        }

        /// <summary>
        /// The message is shown on its own fiber, so the optional one-second delay never blocks the
        /// caller. The one-leg stand uses the delay after a fall so the message comes after the
        /// subtitle.
        /// </summary>
        internal static void DisplayTestFailedMessage(bool wait = false)
        {
            GameFiber.StartNew(delegate
            {
                if (wait)
                {
                    GameFiber.Wait(1000);
                }

                BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.SobrietyTestFailed);
            });
        }
    }
}
