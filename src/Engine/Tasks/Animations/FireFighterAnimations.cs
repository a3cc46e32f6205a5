/*
 * Plays a randomly chosen looping idle clip on a firefighter ped and reports which one was picked,
 * so callers can later ask whether that same clip is still playing. Both public methods turn the
 * enum value into a dictionary and clip name through one shared switch. None, or any unlisted
 * value, maps to no clip.
 */
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using Rage;
using System;

namespace PolicingRedefined.Engine.Tasks.Animations
{
    internal static class FireFighterAnimations
    {
        /// <summary>
        /// None stands for no clip and has no dictionary entry. IdleA to IdleD come from the first
        /// dictionary, and IdleE and IdleF come from the second.
        /// </summary>
        internal enum EFireFighterIdleAnimation
        {
            None,
            IdleA,
            IdleB,
            IdleC,
            IdleD,
            IdleE,
            IdleF,
        }

        private const string IdleAnimDict = "anim@amb@casino@hangout@ped_male@stand@01b@idles";
        private const string IdleAnimSecondaryDict =
            "amb@world_human_stand_impatient@male@no_sign@idle_a";

        internal static bool IsPlayingIdleAnimation(Ped fireFighter, EFireFighterIdleAnimation anim)
        {
            // Short-circuits, so None returns false without querying the game.
            return GetFireFighterIdleAnim(anim, out var animDict, out var animName)
                   && NativeFunctions.IsEntityPlayingAnim(fireFighter, animDict, animName);
        }
        
        internal static void PlayIdleAnimation(Ped fireFighter, out EFireFighterIdleAnimation randomAnim)
        {
            // The out value is set even when nothing plays, so the caller can keep it for
            // IsPlayingIdleAnimation.
            randomAnim = EnumHelper.Random<EFireFighterIdleAnimation>(EFireFighterIdleAnimation.None);

            // If the random pick is None or an unmapped value, no animation is started.
            if (!GetFireFighterIdleAnim(randomAnim, out var animDict, out var animName)) return;
            fireFighter.TaskPlayAnim(new AnimationDictionary(animDict), animName, 1f, 2f,
                AnimationFlags.Loop);
        }

        private static bool GetFireFighterIdleAnim(EFireFighterIdleAnimation anim, out string animDict,
            out string animName)
        {
            // IdleE and IdleF reuse the clip names idle_a and idle_b but take them from the
            // secondary dictionary, so the dictionary must always travel with the name.
            switch (anim)
            {
                case EFireFighterIdleAnimation.IdleA:
                    animDict = IdleAnimDict;
                    animName = "idle_a";
                    return true;
                case EFireFighterIdleAnimation.IdleB:
                    animDict = IdleAnimDict;
                    animName = "idle_b";
                    return true;
                case EFireFighterIdleAnimation.IdleC:
                    animDict = IdleAnimDict;
                    animName = "idle_c";
                    return true;
                case EFireFighterIdleAnimation.IdleD:
                    animDict = IdleAnimDict;
                    animName = "idle_d";
                    return true;
                case EFireFighterIdleAnimation.IdleE:
                    animDict = IdleAnimSecondaryDict;
                    animName = "idle_a";
                    return true;
                case EFireFighterIdleAnimation.IdleF:
                    animDict = IdleAnimSecondaryDict;
                    animName = "idle_b";
                    return true;
                default:
                    animDict = null;
                    animName = null;
                    return false;
            }
        }
    }
}
