/*
 * Plays and checks the animations of a suspect during a felony stop: strafing walks with raised
 * hands, hands up, lifting the shirt, and getting down on and up off the ground. The Is… checks
 * test whether the ped is playing a named clip, and the actions start clips either through
 * TaskPlayAnim or through NativeFunctions.TaskScriptedAnimation. The scripted actions build their
 * AnimationData in private getters that load the clip dictionary and then return a cached struct.
 * The four walk actions pass a walk clip and the hands-up clip together, so the ped strafes with
 * raised hands.
 */
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Engine.Tasks.Animations
{
    internal static class FelonyStopAnimations
    {
        private const string WalkDict = "move_strafe@stealth";
        private const string WalkBackwardsAnim = "walk_bwd_180_loop";
        private const string WalkForwardsAnim = "run_fwd_0_loop";
        private const string WalkLeftAnim = "run_bwd_-90_loop";
        private const string WalkRightAnim = "run_fwd_90_loop";

        private const string HandsUpDict = "missminuteman_1ig_2";
        private const string HandsUpAnim = "handsup_base";

        private const string LiftShirtDict = "move_f@hiking";
        private const string LiftShirtAnim = "base";

        private const string OnGroundDict = "missheistpaletoscore2mcs_2_pt1";
        private const string OnGroundEnterAnim = "walk_in_bank_m1";
        private const string OnGroundAnim = "end_loop_m1";

        private const string OffGroundDict = "mp_arrest_get_up_dir@front";
        private const string OffGroundAnim = "get_up_0";

        /// <summary>
        /// Nullable structs, each filled by its getter on first use and returned by value after
        /// that; null means the data has not been built yet.
        /// </summary>
        private static AnimationData? _walkBwdCache, _walkFwdCache, _walkLeftCache, _walkRightCache, _handsUpCache, _handsUpScriptedCache, _liftShirtCache;

        internal static bool IsLiftingShirt(this Ped ped)
        {
            return NativeFunctions.IsEntityPlayingAnim(ped, LiftShirtDict, LiftShirtAnim);
        }

        internal static void LiftShirt(this Ped ped)
        {
            NativeFunctions.TaskScriptedAnimation(ped, GetLiftShirtAnimData(), 1f, -1f);
        }

        /// <summary>
        /// True if any one of the four strafe directions is playing, so any walk direction counts
        /// as walking.
        /// </summary>
        internal static bool IsWalking(Ped ped)
        {
            return NativeFunctions.IsEntityPlayingAnim(ped, WalkDict, WalkBackwardsAnim)
                   || NativeFunctions.IsEntityPlayingAnim(ped, WalkDict, WalkForwardsAnim)
                   || NativeFunctions.IsEntityPlayingAnim(ped, WalkDict, WalkLeftAnim)
                   || NativeFunctions.IsEntityPlayingAnim(ped, WalkDict, WalkRightAnim);
        }

        internal static void WalkBwd(this Ped ped)
        {
            // Walk clip at weight .25 and hands-up clip at weight .75 go in one scripted task,
            // both blending in and out at .25.
            NativeFunctions.TaskScriptedAnimation(ped, GetWalkBwdAnimData(), GetHandsUpAnimData(), .25f, -.25f);
        }

        internal static void WalkFwd(this Ped ped)
        {
            NativeFunctions.TaskScriptedAnimation(ped, GetWalkFwdAnimData(), GetHandsUpAnimData(), .25f, -.25f);
        }

        internal static void WalkLeft(this Ped ped)
        {
            NativeFunctions.TaskScriptedAnimation(ped, GetWalkLeftAnimData(), GetHandsUpAnimData(), .25f, -.25f);
        }

        internal static void WalkRight(this Ped ped)
        {
            NativeFunctions.TaskScriptedAnimation(ped, GetWalkRightAnimData(), GetHandsUpAnimData(), .25f, -.25f);
        }

        internal static bool HasHandsUp(this Ped ped)
        {
            return NativeFunctions.IsEntityPlayingAnim(ped, HandsUpDict, HandsUpAnim);
        }

        /// <summary>
        /// Loops the clip as a secondary task, so the raised hands can play over other tasks the
        /// ped is running.
        /// </summary>
        internal static AnimationTask HandsUp(Ped ped, float blendIn = 4f)
        {
            return ped.TaskPlayAnim(new AnimationDictionary(HandsUpDict), HandsUpAnim, blendIn, -4f,
                AnimationFlags.SecondaryTask | AnimationFlags.Loop);
        }

        internal static void HandsUpScripted(this Ped ped, float blendIn = 4f)
        {
            // The scripted task takes a per-frame blend delta rather than a duration, so the blend
            // value is inverted: the default 4 gives 1 / 4 = .25. A blendIn of 0 would give
            // infinity.
            float blendInDelta = 1f / blendIn;
            NativeFunctions.TaskScriptedAnimation(ped, GetHandsUpScriptedAnimData(blendInDelta), blendInDelta, .125f);
        }

        internal static bool IsOnGround(this Ped ped)
        {
            return NativeFunctions.IsEntityPlayingAnim(ped, OnGroundDict, OnGroundAnim)
                   || NativeFunctions.IsEntityPlayingAnim(ped, OnGroundDict, OnGroundEnterAnim);
        }

        /// <summary>
        /// Blocks the calling fiber while the enter clip plays, so it must run inside a GameFiber.
        /// </summary>
        internal static void GetOnGround(this Ped ped, bool playEnterAnim = true)
        {
            if (playEnterAnim)
            {
                var task = ped.TaskPlayAnim(new AnimationDictionary(OnGroundDict), OnGroundEnterAnim,
                    2f, -2f, AnimationFlags.None, .53f);
                // Waits until the enter clip reaches 70% of its length, ends, or the ped becomes
                // unavailable. The loop then starts before the enter clip has finished.
                GameFiber.WaitWhile(() => ped.IsAvailable() && task.IsActive && task.CurrentTimeRatio < .7f);

                // Stops here if the ped is gone, so no loop is started on it.
                if (!ped.IsAvailable()) return;
            }
            
            // Looping kneel clip; IsOnGround treats both this clip and the enter clip as being on
            // the ground.
            ped.TaskPlayAnim(new AnimationDictionary(OnGroundDict), OnGroundAnim,
                4f, -2f, AnimationFlags.Loop);
        }

        internal static void GetOffGround(this Ped ped)
        {
            ped.TaskPlayAnim(new AnimationDictionary(OffGroundDict), OffGroundAnim,
                4f, -2f);
        }

        private static AnimationData GetWalkBwdAnimData()
        {
            // The dictionary load runs on every call, before the cache check, so a cached entry is
            // still paired with a load request. The other getters follow the same order.
            GeneralAnimations.LoadDictionary(WalkDict);
            if (_walkBwdCache != null) return _walkBwdCache.Value;
            var data = GetWalkAnimData(WalkBackwardsAnim);
            _walkBwdCache = data;
            return data;
        }

        private static AnimationData GetWalkFwdAnimData()
        {
            GeneralAnimations.LoadDictionary(WalkDict);
            if (_walkFwdCache != null) return _walkFwdCache.Value;
            var data = GetWalkAnimData(WalkForwardsAnim);
            _walkFwdCache = data;
            return data;
        }

        private static AnimationData GetWalkLeftAnimData()
        {
            GeneralAnimations.LoadDictionary(WalkDict);
            if (_walkLeftCache != null) return _walkLeftCache.Value;
            var data = GetWalkAnimData(WalkLeftAnim);
            _walkLeftCache = data;
            return data;
        }

        private static AnimationData GetWalkRightAnimData()
        {
            GeneralAnimations.LoadDictionary(WalkDict);
            if (_walkRightCache != null) return _walkRightCache.Value;
            var data = GetWalkAnimData(WalkRightAnim);
            _walkRightCache = data;
            return data;
        }

        /// <summary>
        /// Shared builder for the four walk directions; only the clip name differs. It is played at
        /// 85% speed and a weight of .25, which leaves most of the weight to the hands-up clip
        /// layered with it.
        /// </summary>
        private static AnimationData GetWalkAnimData(string walkAnim)
        {
            AnimationData data = AnimationData.Create(PlaybackType.SingleAnim, AnimationFilter.All, .25f, -.25f, -1,
                AnimationFlags.Loop);
            data.Dictionary0 = WalkDict;
            data.Anim0 = walkAnim;
            data.Phase0 = 0f;
            data.Rate0 = .85f;
            data.Weight0 = .25f;

            return data;
        }

        private static AnimationData GetHandsUpAnimData()
        {
            GeneralAnimations.LoadDictionary(HandsUpDict);
            if (_handsUpCache != null) return _handsUpCache.Value;
            AnimationData data = AnimationData.Create(PlaybackType.SingleAnim, AnimationFilter.All, .25f, -.25f, -1,
                AnimationFlags.Loop);
            data.Dictionary0 = HandsUpDict;
            data.Anim0 = HandsUpAnim;
            data.Phase0 = 0f;
            data.Rate0 = 1f;
            data.Weight0 = .75f;
            _handsUpCache = data;

            return data;
        }

        private static AnimationData GetHandsUpScriptedAnimData(float blendInDelta)
        {
            GeneralAnimations.LoadDictionary(HandsUpDict);
            if (_handsUpScriptedCache != null) return _handsUpScriptedCache.Value;
            // Differs from GetHandsUpAnimData in limiting the clip to both arms, adding the
            // secondary-task flag, and taking its blend-in from the caller.
            AnimationData data = AnimationData.Create(PlaybackType.SingleAnim,
                AnimationFilter.BothArms, blendInDelta, -.25f, -1,
                AnimationFlags.SecondaryTask | AnimationFlags.Loop);
            data.Dictionary0 = HandsUpDict;
            data.Anim0 = HandsUpAnim;
            data.Phase0 = 0f;
            data.Rate0 = 1f;
            data.Weight0 = .75f;
            _handsUpScriptedCache = data;

            return data;
        }

        private static AnimationData GetLiftShirtAnimData()
        {
            GeneralAnimations.LoadDictionary(LiftShirtDict);
            if (_liftShirtCache != null) return _liftShirtCache.Value;
            // Both-arms filter plus secondary task, so the shirt lift plays on the upper body
            // while other tasks run, at full weight.
            var data = AnimationData.Create(PlaybackType.SingleAnim, AnimationFilter.BothArms, 1f, -1f, -1,
                AnimationFlags.SecondaryTask | AnimationFlags.Loop);
            data.Dictionary0 = LiftShirtDict;
            data.Anim0 = LiftShirtAnim;
            data.Phase0 = 0f;
            data.Rate0 = 1f;
            data.Weight0 = 1f;
            _liftShirtCache = data;
            return data;
        }
    }
}
