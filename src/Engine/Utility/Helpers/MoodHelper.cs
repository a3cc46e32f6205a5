/*
 * Plays a short upper-body gesture on a ped, chosen from the mood stored in its runtime data. Four
 * static tables hold (animation dictionary, clip) pairs. GestureAnim skips arrested peds, maps the
 * mood to one table, picks a random pair from it, loads that pair's dictionary and then tasks the
 * ped to play the clip. The Sovereign mood shares the mad table, and any mood without its own case
 * uses the neutral table.
 */
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.PedStop;
using Rage;

namespace PolicingRedefined.Engine.Utility.Helpers
{
    internal static class MoodHelper
    {
        /// <summary>
        /// Each entry pairs an animation dictionary name with a clip inside that dictionary.
        /// GestureAnim reads the pair as (AnimDictName, AnimName).
        /// </summary>
        private static readonly (string, string)[] SadGestures =
        {
            ("mp_missheist_countrybank@nervous", "nervous_idle"),
            ("gestures@miss@fbi_5", "fbi5_gesture_wipe"),
            ("gestures@miss@fra_0", "lamar_fkn0_cjac_01_g1"),
            ("gestures@miss@fra_0", "lamar_fkn0_cjae_01_g1")
        };
        
        /// <summary>
        /// The nervous_idle pair here also appears in SadGestures, so sad and nervous peds can play
        /// the same clip.
        /// </summary>
        private static readonly (string, string)[] NervousGestures =
        {
            ("gestures@f@standing@casual", "gesture_easy_now"),
            ("gestures@m@standing@casual", "gesture_easy_now"),
            ("mp_missheist_countrybank@nervous", "nervous_idle"),
            ("move_characters@jimmy@nervous@", "idle"),
            ("move_characters@casey@nervous", "idle"),
            ("gestures@miss@dockssetup1", "floyd_dh1_atag_01_g1"),
            ("gestures@miss@dockssetup1", "floyd_dh1_afae_01_g1"),
            ("move_f@scared@a", "idle")
        };
        
        /// <summary>
        /// The female casual "gesture_damn" entry is listed twice, so it fills 2 of the 14 slots in
        /// this table.
        /// </summary>
        private static readonly (string, string)[] MadGestures =
        {
            ("gestures@f@standing@casual", "gesture_damn"),
            ("gestures@f@standing@casual", "gesture_me_hard"),
            ("gestures@f@standing@casual", "gesture_bring_it_on"),
            ("gestures@f@standing@casual", "gesture_damn"),
            ("gestures@m@standing@casual", "gesture_bye_soft"),
            ("gestures@m@standing@casual", "gesture_you_hard"),
            ("gestures@m@standing@casual", "gesture_displeased"),
            ("gestures@m@standing@casual", "gesture_bring_it_on"),
            ("gestures@miss@dockssetup1", "floyd_dh1_aeac_01_g1"),
            ("gestures@miss@dockssetup1", "floyd_dh1_asab_01_g2"),
            ("gestures@miss@dockssetup1", "floyd_dh1_afaa_01_g1"),
            ("gestures@miss@dockssetup1", "floyd_dh1_atad_01_g3"),
            ("gestures@miss@dockssetup1", "floyd_dh1_aeab_01_g2"),
            ("gestures@miss@fra_0", "lamar_fkn0_cjae_01_g4")
        };
        
        private static readonly (string, string)[] NeutralGestures =
        {
            ("gestures@f@standing@casual", "gesture_what_soft"),
            ("gestures@f@standing@casual", "gesture_i_will"),
            ("gestures@f@standing@casual", "gesture_pleased"),
            ("gestures@f@standing@casual", "gesture_nod_yes_soft"),
            ("gestures@f@standing@casual", "gesture_hand_left"),
            ("gestures@miss@dockssetup1", "trevor_dh1_afaf_01_g1"),
            ("gestures@miss@dockssetup1", "floyd_dh1_atae_01_g1"),
            ("gestures@miss@dockssetup1", "floyd_dh1_afad_01_g1"),
            ("gestures@miss@dockssetup1", "floyd_dh1_afag_01_g2"),
        };

        internal static void GestureAnim(Ped ped)
        {
            // An arrested ped gets no gesture, and the method returns before it reads any runtime
            // data.
            if (PedStopController.IsPedArrested(ped))
            {
                return;
            }
            
            EPedMood mood = PedRuntimeDataController.GetPedRuntimeData(ped).PedMood;
            (string, string)[] chooseAnim;
            
            switch (mood)
            {
                case EPedMood.Sad:
                    chooseAnim = SadGestures;
                    break;
                case EPedMood.Nervous:
                    chooseAnim = NervousGestures;
                    break;
                case EPedMood.Mad:
                // Sovereign has no table of its own and falls through to the mad gestures.
                case EPedMood.Sovereign:
                    chooseAnim = MadGestures;
                    break;
                // Neutral and every other mood value land here.
                default:
                    chooseAnim = NeutralGestures;
                    break;
            }
            
            (string AnimDictName, string AnimName) anim = chooseAnim.Random();
            AnimationDictionary animDict = new AnimationDictionary(anim.AnimDictName);
            // The dictionary load is requested before TaskPlayAnim, so the clip's dictionary is
            // asked for before the ped is tasked to play it.
            GeneralAnimations.LoadDictionary(anim.AnimDictName);
            // UpperBodyOnly together with SecondaryTask plays the gesture on the upper body as a
            // secondary task, over the ped's current primary task. Both blend speeds are 4.
            ped.TaskPlayAnim(animDict, anim.AnimName, 4f, 4f, AnimationFlags.UpperBodyOnly | AnimationFlags.SecondaryTask);
        }
    }
}
