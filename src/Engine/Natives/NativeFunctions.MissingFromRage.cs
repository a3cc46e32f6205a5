/*
 * Thin wrappers that call game natives by hash through NativeFunction.Natives, with the generic
 * type argument choosing how each return value is read. Most are extension methods on Ped or
 * Entity. The synchronized-scene methods share an integer scene handle: CreateSynchronizedScene
 * produces it, and the attach, set-phase and get-phase calls consume it.
 */
using Rage;
using Rage.Native;
using System.Linq;

namespace PolicingRedefined.Engine.Natives
{
    /// <summary>
    /// Natives that either don't exist in RagePluginHook or have recently been deprecated.
    /// </summary>
    internal static partial class NativeFunctions
    {
        /// <summary>
        /// Phase and rotation order are forwarded unchanged, defaulting to 0 and 2.
        /// </summary>
        internal static Vector3 GetAnimInitialOffsetPosition(string animDict, string animName, Vector3 position, Vector3 rotation, float phase = 0.0f, int rotOrder = 2) =>
            NativeFunction.Natives.xBE22B26DD764C040<Vector3>(animDict, animName, position, rotation, phase, rotOrder);

        /// <summary>
        /// The returned int is the sceneHandle the next three methods expect, so a scene must be
        /// created before it is attached or its phase is read or set.
        /// </summary>
        internal static int CreateSynchronizedScene(Vector3 scenePosition, Vector3 sceneRotation, int rotOrder = 2) =>
            NativeFunction.Natives.x8C18E0F9080ADD73<int>(scenePosition, sceneRotation, rotOrder);

        internal static void AttachSynchronizedSceneToEntity(int sceneHandle, Entity entity, int boneIndex) =>
            NativeFunction.Natives.x272E4723B56A3B96(sceneHandle, entity, boneIndex);

        internal static void SetSynchronizedScenePhase(int sceneHandle, float phase) =>
            NativeFunction.Natives.x734292F4F0ABF6D0(sceneHandle, phase);

        internal static float GetSynchronizedScenePhase(int sceneHandle) =>
            NativeFunction.Natives.xE4A310B1D7FA73CC<float>(sceneHandle);

        /// <summary>
        /// The extension target is passed first and targetPed second.
        /// </summary>
        internal static void ClonePedToTarget(this Ped ped, Ped targetPed) =>
            NativeFunction.Natives.x148B08C2D2ACB884(ped, targetPed);

        internal static void ClearAllPedProps(this Ped ped) =>
            NativeFunction.Natives.xCD8A7537A9B52F06(ped);

        internal static uint GetPedCauseOfDeath(this Ped ped) =>
            NativeFunction.Natives.x16FFE42AB2D2DC59<uint>(ped);

        internal static void SetDriverAggressiveness(this Ped ped, float aggressiveness) =>
            NativeFunction.Natives.xA731F608CA104E3C(ped, aggressiveness);

        internal static void RemoveRelationshipGroup(uint groupHash) =>
            NativeFunction.Natives.xB6BA2444AB393DA2(groupHash);

        /// <summary>
        /// includeHeadBlend comes first in this signature but last in the native call, which
        /// receives ped, isNetwork, scriptHostPed, includeHeadBlend in that order.
        /// </summary>
        internal static Ped ClonePed(this Ped ped, bool includeHeadBlend, bool isNetwork = false, bool scriptHostPed = false) =>
            NativeFunction.Natives.xEF29A16337FACADB<Ped>(ped, isNetwork, scriptHostPed, includeHeadBlend);

        /// <summary>
        /// taskFlag defaults to 3 and is passed through as given.
        /// </summary>
        internal static bool IsEntityPlayingAnim(this Entity entity, string animDict, string animName, int taskFlag = 3) =>
            NativeFunction.Natives.x1F0B79228E461EC9<bool>(entity, animDict, animName, taskFlag);

        /// <summary>
        /// Argument order matters: the extension target goes first and the other entity second.
        /// </summary>
        internal static bool IsEntityAttachedToEntity(this Entity from, Entity to) =>
            NativeFunction.Natives.xEFBE71898A993728<bool>(from, to);
    }
}
