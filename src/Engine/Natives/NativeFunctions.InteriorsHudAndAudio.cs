/*
 * Wraps game natives, called by hash through NativeFunction.Natives, as typed static and extension
 * methods; each one forwards its arguments and uses its generic argument to set the return type.
 * The interior methods share one uint handle, which comes from GetInteriorAtCoords or
 * GetInteriorFromEntity and is then passed to the pin, ready and unpin calls.
 */
using Rage;
using Rage.Native;

namespace PolicingRedefined.Engine.Natives
{
    internal static partial class NativeFunctions
    {
        /// <summary>
        /// The default rotOrder of 2 is forwarded as is and is not checked here.
        /// </summary>
        internal static Vector3 GetGameplayCamRot(int rotOrder = 2) => NativeFunction.Natives.x837765A25378F0BB<Vector3>(rotOrder);

        internal static bool IsSphereVisible(Vector3 position, float radius) => NativeFunction.Natives.xE33D59DA70B58FDF<bool>(position, radius);

        internal static uint GetInteriorAtCoords(Vector3 position) => NativeFunction.Natives.xB0F7F8663821D9C3<uint>(position);
        /// <summary>
        /// Expects a handle returned by one of the interior getters in this file.
        /// </summary>
        internal static void PinInteriorInMemory(uint interior) => NativeFunction.Natives.x2CA429C029CCF247(interior);
        internal static bool IsInteriorReady(uint interior) => NativeFunction.Natives.x6726BDCCC1932F0E<bool>(interior);
        internal static void UnpinInterior(uint interior) => NativeFunction.Natives.x261CCE7EED010641(interior);
        internal static uint GetInteriorFromEntity(this Entity entity) => NativeFunction.Natives.x2107BA504071A6BB<uint>(entity);

        internal static void SetNewWaypoint(Vector2 position) => NativeFunction.Natives.xFE43368D2AA4F2FC(position);

        internal static bool IsPauseMenuActive() => NativeFunction.Natives.xB0034A223497FFCB<bool>();
        /// <summary>
        /// Always passes true, so callers cannot choose the native's flag.
        /// </summary>
        internal static void ClearHelpMessage() => NativeFunction.Natives.x8DFCED7A656F8802(true);

        /// <summary>
        /// This call and the next two are named as a begin, add and end sequence; they keep no
        /// state of their own.
        /// </summary>
        internal static void BeginTextCommandGetScreenWidthOfDisplayText(string text) => NativeFunction.Natives.x54CE8AC98E120CAB(text);
        internal static void AddTextComponentSubstringPlayerName(string text) => NativeFunction.Natives.x6C188BE134E074AA(text);
        internal static float EndTextCommandGetScreenWidthOfDisplayText(bool p0) => NativeFunction.Natives.x85F061DA64ED2F67<float>(p0);

        internal static bool RequestScriptAudioBank(string audioBank, bool p1 = false, int p2 = -1) => NativeFunction.Natives.x2F844A8B08D76685<bool>(audioBank, p1, p2);
        /// <summary>
        /// Moves the entity to the native's third argument, so the wrapper's parameter order
        /// differs from the order the native receives.
        /// </summary>
        internal static void PlaySoundFromEntity(this Entity entity, int soundId, string audioName, string audioRef, bool isNetwork = false, int p5 = 0) => NativeFunction.Natives.xE65F427EB70AB1ED(soundId, audioName, entity, audioRef, isNetwork, p5);

        internal static uint GetAmbientVoiceNameHash(this Ped ped) => NativeFunction.Natives.x5E203DA2BA15D436<uint>(ped);
    }
}
