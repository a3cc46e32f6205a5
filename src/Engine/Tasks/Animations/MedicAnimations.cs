/*
 * Plays and checks medic ped animations. These are a looping random idle chosen from four
 * dictionary/clip pairs, and a kneel sequence made of an enter clip, a looping idle and an exit
 * clip. GetMedicIdleAnim maps each idle value to its pair. IsPlayingIdleAnimation uses the same
 * mapping, so callers keep the value PlayIdleAnimation hands out and pass it back later to check
 * it. PlayKneelAnimation blocks the calling fiber until the enter clip is nearly over.
 */
using System;

using Rage;

using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;

namespace PolicingRedefined.Engine.Tasks.Animations;

internal static class MedicAnimations
{
    private const String IdleAnimDict = "anim@amb@casino@hangout@ped_male@stand@01b@idles";
    private const String IdleAnimSecondaryDict = "amb@world_human_stand_impatient@male@no_sign@idle_a";

    private const String KneelEnterDict = "amb@medic@standing@kneel@enter";
    private const String KneelEnterAnim = "enter";

    private const String KneelDict = "amb@medic@standing@kneel@idle_a";
    private const String KneelAnim1 = "idle_a";
    private const String KneelAnim2 = "idle_c";

    private const String KneelExitDict = "amb@medic@standing@kneel@exit";
    private const String KneelExitAnim = "exit";

    /// <summary>
    /// None maps to no animation: checks return false for it and playing it does nothing.
    /// </summary>
    internal enum EMedicIdleAnimation
    {
        None,
        IdleA,
        IdleB,
        IdleC,
        IdleD
    }

    internal static Boolean IsPlayingIdleAnimation(Ped medic, EMedicIdleAnimation anim)
        => GetMedicIdleAnim(anim, out String animDict, out String animName) &&
            NativeFunctions.IsEntityPlayingAnim(medic, animDict, animName, 3);

    internal static void PlayIdleAnimation(Ped medic, out EMedicIdleAnimation randomAnim)
    {
        // The chosen value is handed out before the lookup, so the caller receives it even when
        // nothing plays.
        randomAnim = EnumHelper.Random(EMedicIdleAnimation.None);
        if (!GetMedicIdleAnim(randomAnim, out String animDict, out String animName)) return;
        medic.TaskPlayAnim(animDict, animName, 1.0f, 2.0f, AnimationFlags.Loop);
    }

    internal static void PlayKneelAnimation(Ped medic)
    {
        medic.TaskPlayAnim(KneelEnterDict, KneelEnterAnim, 4.0f, AnimationFlags.None);
        // The wait ends when the medic is unavailable, when the enter clip stops, or when it
        // reaches 90% of its length. This lets the looping kneel start just before the enter clip
        // finishes.
        GameFiber.WaitUntil(() => !medic.IsAvailable() ||
            !NativeFunctions.IsEntityPlayingAnim(medic, KneelEnterDict, KneelEnterAnim, 3) ||
            NativeFunctions.GetEntityAnimCurrentTime(medic, KneelEnterDict, KneelEnterAnim) >= 0.9);

        // Checked again because the wait also ends when the medic becomes unavailable.
        if (!medic.IsAvailable()) return;
        String kneelAnim = Helper.GetRandomChance(50) ? KneelAnim1 : KneelAnim2;
        medic.TaskPlayAnim(KneelDict, kneelAnim, 4.0f, AnimationFlags.Loop);
    }

    /// <summary>
    /// Returns the task so the caller can wait for the exit to finish. It is played whether or not
    /// the medic is kneeling.
    /// </summary>
    internal static AnimationTask PlayExitKneelAnimation(Ped medic) =>
        medic.TaskPlayAnim(KneelExitDict, KneelExitAnim, 4.0f, AnimationFlags.None);

    /// <summary>
    /// IdleA and IdleB use the first idle dictionary with the clip names idle_a and idle_c. IdleC
    /// and IdleD use the secondary dictionary.
    /// </summary>
    private static Boolean GetMedicIdleAnim(EMedicIdleAnimation anim,
        out String animDict, out String animName)
    {
        switch (anim)
        {
            case EMedicIdleAnimation.IdleA:
                animDict = IdleAnimDict;
                animName = KneelAnim1;
                return true;
            case EMedicIdleAnimation.IdleB:
                animDict = IdleAnimDict;
                animName = KneelAnim2;
                return true;
            case EMedicIdleAnimation.IdleC:
                animDict = IdleAnimSecondaryDict;
                animName = KneelAnim1;
                return true;
            case EMedicIdleAnimation.IdleD:
                animDict = IdleAnimSecondaryDict;
                animName = "idle_b";
                return true;
            case EMedicIdleAnimation.None:
            default:
                animDict = null;
                animName = null;
                return false;
        }
    }
}
