/*
 * Runs a handheld torch sequence on the main player with the in-car patrol torch animations.
 * TakeFlashlight plays the enter clip, spawns a flashlight prop partway through and briefly lights
 * it; ExitFlashlight plays the exit clip, relights the prop, then deletes it. Both block on
 * animation progress, so they must run inside a GameFiber, and exit expects the prop that take
 * created.
 */
using System;

using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.Utility;

using Rage;

namespace PolicingRedefined.Engine.Scripting
{
    internal class Flashlight : BaseScript
    {
        private const string TorchAnimDictPrefix = "amb@incar@male@patrol@torch";
        private const string TorchAnimDictBase = TorchAnimDictPrefix + "@base";
        private const string TorchAnimBase = "base";
        private const string TorchAnimDictEnter = TorchAnimDictPrefix + "@enter";
        private const string TorchAnimEnter = "enter";
        private const string TorchAnimDictExit = TorchAnimDictPrefix + "@exit";
        private const string TorchAnimExit = "exit";
        /// <summary>
        /// Holds the prop between TakeFlashlight and ExitFlashlight; null means no torch is out.
        /// </summary>
        private Rage.Object _flashlight;
        private bool IsRunning => _flashlight != null;

        internal override void Process()
        {
        }

        internal override void End()
        {
        }

        private void TakeFlashlight()
        {
            // Starts the clip at phase 0.12; the waits below poll its current time as a fraction
            // from 0 to 1.
            PlayTorchAnimation(TorchAnimDictEnter, TorchAnimEnter, phase: 0.12f);
            GameFiber.WaitUntil(() => NativeFunctions.GetEntityAnimCurrentTime(Helper.MainPlayer, TorchAnimDictEnter, TorchAnimEnter) >= 0.23f);
            // The prop appears only once the clip reaches 0.23 and stays lit until 0.54.
            _flashlight = Prop.Flashlight(Helper.MainPlayer);
            NativeFunctions.SetEntityLights(_flashlight, true);
            GameFiber.WaitUntil(() => NativeFunctions.GetEntityAnimCurrentTime(Helper.MainPlayer, TorchAnimDictEnter, TorchAnimEnter) >= 0.54f);
            NativeFunctions.SetEntityLights(_flashlight, false);
        }

        private void ExitFlashlight()
        {
            PlayTorchAnimation(TorchAnimDictExit, TorchAnimExit);
            GameFiber.WaitUntil(() => NativeFunctions.GetEntityAnimCurrentTime(Helper.MainPlayer, TorchAnimDictExit, TorchAnimExit) >= 0.34f);
            NativeFunctions.SetEntityLights(_flashlight, true);
            GameFiber.WaitUntil(() => NativeFunctions.GetEntityAnimCurrentTime(Helper.MainPlayer, TorchAnimDictExit, TorchAnimExit) >= 0.5f);
            // Nulling the prop makes IsRunning false; clearing tasks releases the held end pose.
            _flashlight.Delete();
            _flashlight = null;
            Helper.MainPlayer.Tasks.Clear();
        }



        private static void PlayTorchAnimation(string animDict, string animName, float phase = 0f, float blendIn = 0.5f)
        {
            GeneralAnimations.LoadDictionary(animDict, 5000);

            // StayInEndFrame holds the last pose, and SecondaryTask with the head, neck and right
            // arm filter layers the clip over other movement.
            AnimationData anim = AnimationData.Create(
                    PlaybackType.SingleAnim,
                    AnimationFilter.HeadNeckRightArm,
                    blendIn,
                    0.5f,
                    -1,
                    AnimationFlags.StayInEndFrame | AnimationFlags.SecondaryTask,
                    IkControlFlags.None
                );
            anim.Dictionary0 = animDict;
            anim.Anim0 = animName;
            anim.Phase0 = phase;
            anim.Rate0 = 1;
            anim.Weight0 = 1;

            NativeFunctions.TaskScriptedAnimation(Helper.MainPlayer, anim, blendIn, 0.5f);
        }
    }
}
