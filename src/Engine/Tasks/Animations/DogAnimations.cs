/*
 * Wraps the dog animation dictionaries and clip names in paired play and is-playing helpers, so
 * callers can start an animation on a dog ped and later poll whether it is still running. The bark
 * and vehicle-sit clips are layered as secondary tasks. The sit trick runs on its own game fiber,
 * chaining an entry clip into a looping sit. PlayIndicationAnimation chooses between the
 * bark-ahead clip and the sit trick from the K9 indication setting.
 */
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Settings;
using Rage;

namespace PolicingRedefined.Engine.Tasks.Animations
{
    internal static class DogAnimations
    {
        private const string VehDict = "creatures@rottweiler@in_vehicle@std_car";
        private const string VehSitAnim = "sit";

        private const string BarkDict = "creatures@rottweiler@amb@world_dog_barking@idle_a";
        private const string BarkAnim = "idle_a";

        private const string BarkAheadDict = "creatures@rottweiler@indication@";
        private const string BarkAheadAnim = "indicate_ahead";

        private const string SitEnterDict = "creatures@rottweiler@tricks@";
        private const string SitEnterAnim = "sit_enter";
        private const string SitDict = "creatures@rottweiler@tricks@";
        private const string SitAnim = "sit_loop";

        internal static bool IsPlayingVehSitAnimation(Ped dog)
        {
            return NativeFunctions.IsEntityPlayingAnim(dog, VehDict, VehSitAnim);
        }

        internal static void PlayVehSitAnimation(Ped dog)
        {
            // Looped and secondary, so the sit pose holds while the dog rides and does not replace
            // its main task.
            dog.TaskPlayAnim(new AnimationDictionary(VehDict), VehSitAnim, 4f, -4f,
                AnimationFlags.Loop | AnimationFlags.SecondaryTask);
        }

        internal static bool IsPlayingBarkAnimation(Ped dog)
        {
            return NativeFunctions.IsEntityPlayingAnim(dog, BarkDict, BarkAnim);
        }

        internal static void PlayBarkAnimation(Ped dog)
        {
            dog.TaskPlayAnim(new AnimationDictionary(BarkDict), BarkAnim, 4f, -4f,
                AnimationFlags.SecondaryTask);
        }

        internal static bool IsPlayingBarkAheadAnimation(Ped dog)
        {
            return NativeFunctions.IsEntityPlayingAnim(dog, BarkAheadDict, BarkAheadAnim);
        }

        internal static void PlayBarkAheadAnimation(Ped dog)
        {
            dog.TaskPlayAnim(new AnimationDictionary(BarkAheadDict), BarkAheadAnim, 4f, -4f,
                AnimationFlags.SecondaryTask);
        }

        internal static bool IsPlayingSitAnimation(Ped dog)
        {
            // Counts the dog as sitting during both the entry clip and the loop, so a check made
            // mid-transition still returns true.
            return NativeFunctions.IsEntityPlayingAnim(dog, SitEnterDict, SitEnterAnim)
                   || NativeFunctions.IsEntityPlayingAnim(dog, SitEnterDict, SitAnim);
        }

        internal static void PlaySitAnimation(Ped dog, bool playEnterAnim = true)
        {
            // Runs on a separate fiber so the caller returns at once instead of waiting for the
            // entry clip to finish.
            GameFiber.StartNew(() =>
            {
                if (playEnterAnim)
                {
                    var enterAnim = dog.TaskPlayAnim(new AnimationDictionary(SitEnterDict), SitEnterAnim,
                        4f, -4f);
                    // Waits until the entry clip reaches 98% of its length, stops, or the dog is
                    // no longer available, so the loop blends in just before the entry ends.
                    GameFiber.WaitWhile(() => dog.IsAvailableSimple() && enterAnim.IsActive &&
                                              enterAnim.CurrentTimeRatio < .98f);
            
                    // Skips the loop if the dog became unavailable during the entry clip.
                    if (!dog.IsAvailableSimple()) return;
                }
                
                dog.TaskPlayAnim(new AnimationDictionary(SitDict), SitAnim, 4f, -4f,
                    AnimationFlags.Loop);
            });
        }

        internal static void PlayIndicationAnimation(Ped dog)
        {
            switch (PRSettingsHolder.BSettings.K9IndicationType)
            {
                case EIndicationType.Bark:
                    PlayBarkAheadAnimation(dog);
                    break;
                // Any setting other than Bark falls back to the sit trick with its entry clip, not
                // only an explicit sit value.
                default:
                    PlaySitAnimation(dog, true);
                    break;
            }
        }
    }
}
