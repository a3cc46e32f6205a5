/*
 * Extension methods on Rage.Ped that each hand their arguments to one game native, called by its
 * hash through NativeFunction.Natives dynamic dispatch. They keep no state and need no call order.
 * Methods that return a value name the wanted type as the generic argument, and the rest discard
 * any result.
 */
namespace PolicingRedefined.Engine.Natives
{
    internal static partial class NativeFunctions
    {
        internal static void SetPedDrunkAudio(this Rage.Ped ped, bool toggle)
        {
            Rage.Native.NativeFunction.Natives.x95D2D383D5396B8A(ped, toggle);
        }

        internal static void SetCombatAttributes(this Rage.Ped ped, int attributeId, bool enabled)
        {
            Rage.Native.NativeFunction.Natives.x9F7794730795E019(ped, attributeId, enabled);
        }

        /// <summary>
        /// Makes the ped fall along its current Direction onto the ground height probed beneath its
        /// position. The literal zeros are passed unchanged, as in the other two overloads.
        /// </summary>
        internal static void SetPedToRagdollWithFall(this Rage.Ped ped, int minTimeToRagdoll, int maxTimeToRagdoll)
        {
            Rage.Native.NativeFunction.Natives.xD76632D99E4966C8(ped, minTimeToRagdoll, maxTimeToRagdoll, 0, ped.Direction, Rage.World.GetGroundZ(ped.Position, false, false), 0, 0);
        }

        /// <summary>
        /// Same call as the overload above, but the caller gives the fall direction, while the
        /// height is still probed from the ground under the ped.
        /// </summary>
        internal static void SetPedToRagdollWithFall(this Rage.Ped ped, int minTimeToRagdoll, int maxTimeToRagdoll, Rage.Vector3 directionToFall)
        {
            Rage.Native.NativeFunction.Natives.xD76632D99E4966C8(ped, minTimeToRagdoll, maxTimeToRagdoll, 0, directionToFall, Rage.World.GetGroundZ(ped.Position, false, false), 0, 0);
        }

        /// <summary>
        /// Skips the ground probe, so the caller's height goes to the native as it is, with no
        /// check against the terrain.
        /// </summary>
        internal static void SetPedToRagdollWithFall(this Rage.Ped ped, int minTimeToRagdoll, int maxTimeToRagdoll, Rage.Vector3 directionToFall, float heightToFallTo)
        {
            Rage.Native.NativeFunction.Natives.xD76632D99E4966C8(ped, minTimeToRagdoll, maxTimeToRagdoll, 0, directionToFall, heightToFallTo, 0, 0);
        }

        internal static void SetPedToRagdoll(this Rage.Ped ped, int minTimeToRagdoll, int maxTimeToRagdoll, int ragdollType)
        {
            Rage.Native.NativeFunction.Natives.xAE99FB955581844A(ped, minTimeToRagdoll, maxTimeToRagdoll, ragdollType);
        }

        /// <summary>
        /// When no flags are given, 7 is sent unchanged, and the native's result is read back as a
        /// bool through the generic argument.
        /// </summary>
        internal static bool IsPedArmed(this Rage.Ped ped, int flags = 7)
        {
            return Rage.Native.NativeFunction.Natives.x475768A975D5AD17<bool>(ped, flags);
        }

        internal static void SetPedBlocksPathsWhenDead(this Rage.Ped ped, bool toggle)
        {
            Rage.Native.NativeFunction.Natives.x576594E8D64375E2(ped, toggle);
        }

        internal static void SetPedGeneratesDeadBodyEvents(this Rage.Ped ped, bool toggle)
        {
            Rage.Native.NativeFunction.Natives.x7FB17BA2E7DECA5B(ped, toggle);
        }

        internal static void SetPedMinMoveBlendRatio(this Rage.Ped ped, float value)
        {
            Rage.Native.NativeFunction.Natives.x01A898D26E2333DD(ped, value);
        }

        internal static void SetPedMaxMoveBlendRatio(this Rage.Ped ped, float value)
        {
            Rage.Native.NativeFunction.Natives.x433083750C5E064A(ped, value);
        }

        /// <summary>
        /// The result is read back as a float through the generic argument, and the value is not
        /// clamped or checked here.
        /// </summary>
        internal static float GetPedDesiredMoveBlendRatio(this Rage.Ped ped)
        {
            return Rage.Native.NativeFunction.Natives.x8517D4A6CA8513ED<float>(ped);
        }

        /// <summary>
        /// Both speech methods pass only the ped, and neither reports whether any speech was
        /// actually stopped.
        /// </summary>
        internal static void StopCurrentPlayingSpeech(this Rage.Ped ped)
        {
            Rage.Native.NativeFunction.Natives.x7A73D05A607734C7(ped);
        }

        internal static void StopCurrentPlayingAmbientSpeech(this Rage.Ped ped)
        {
            Rage.Native.NativeFunction.Natives.xB8BEC0CA6F0EDB0F(ped);
        }
    }
}
