/*
 * Extension methods that forward entity operations to game natives through RAGE Plugin Hook's
 * dynamic NativeFunction.Natives dispatcher, each addressed by its hash. Each method mostly
 * reorders its parameters into the native's argument order and fills some arguments with fixed
 * values. The class keeps no state, so the methods can be called in any order.
 */
namespace PolicingRedefined.Engine.Natives
{
    using LSPD_First_Response.Mod.API;

    using Rage;
    using Rage.Native;

    internal static partial class NativeFunctions
    {
        #region IsEntityInAngledArea
        internal static bool IsEntityInAngledArea(this Entity entity, Vector3 firstCoords, Vector3 secondCoords, float width, EModeOfTransport transport, bool highlightArea = false, bool includeZ = true)
        {
            // The native takes transport last, after the two flags, so the wrapper moves it from
            // the middle of its own parameter list.
            return NativeFunction.Natives.x51210CED3DA1C78A(entity, firstCoords, secondCoords, width, highlightArea, includeZ, transport);
        }
        #endregion

        #region AttachEntityToEntity

        internal static void AttachEntityToEntity(this Entity entity1, Entity entity2, int boneIndex, Vector3 offset, Vector3 rotation, bool detachWhenDead = false, bool detachWhenRagdoll = false, bool collisions = false)
        {
            // Only the first eight arguments come from the caller; the last four are fixed, so
            // every attachment made here shares them.
            NativeFunction.Natives.x6B9BBD38AB0796DF(entity1, entity2, boneIndex, offset, rotation, detachWhenDead, detachWhenRagdoll, collisions, false, 2, true, true);
        }
        #endregion

        #region PlayAnimation

        internal static bool PlayEntityAnim(this Entity entity, string animDict, string animName, float blendDelta, bool loop, bool stayInLastFrame, bool adjustToPose = false, float startPhase = 0f, int animFlags = 0)
        {
            // The generic argument tells the dynamic dispatcher to read the result as a bool; a
            // call with no type argument discards the return value.
            return NativeFunction.Natives.x7FB218262B810701<bool>(entity, animName, animDict, blendDelta, loop, stayInLastFrame, adjustToPose, startPhase, animFlags);
        }
        internal static void SetEntityAnimSpeed(this Entity entity, string animDict, string animName, float speedMultiplier)
        {
            NativeFunction.Natives.x28D1A16553C51776(entity, animDict, animName, speedMultiplier);
        }
        internal static float GetEntityAnimCurrentTime(this Entity entity, string animDict, string animName)
        {
            return NativeFunction.Natives.x346D81500D088F42<float>(entity, animDict, animName);
        }
        #endregion

        #region SetEntityLights

        internal static void SetEntityLights(this Entity entity, bool off)
        {
            NativeFunction.Natives.x7CFBA6A80BDF3874(entity, off);
        }
        #endregion

        #region DoesEntityExist

        /// <summary>
        /// Unlike its neighbours, this takes a raw handle rather than an Entity, so it can be asked
        /// about a handle with no wrapper object.
        /// </summary>
        internal static bool DoesEntityExist(uint handle)
        {
            return NativeFunction.Natives.x7239B21A38F536BA<bool>(handle);
        }
        #endregion

        #region SetEntityAlpha
        internal static void SetEntityAlpha(this Entity entity, int amount, bool skin = false)
        {
            NativeFunction.Natives.x44A0870B7E92D7C0(entity, amount, skin);
        }
        #endregion

        internal static bool IsEntityTouchingEntity(this Entity entity, Entity targetEntity)
        {
            return NativeFunction.Natives.x17FFC1B2BA35A494<bool>(entity, targetEntity);
        }


        internal static void AttachEntityToEntityPhysically(this Entity first, Entity second, int boneIndex1, int boneIndex2, Vector3 secondEntityOffset, bool constrainRot = false, bool collision = false)
        {
            // The offset is split into separate X, Y and Z floats, and the remaining offset,
            // rotation and trailing arguments are fixed constants.
            NativeFunction.Natives.xC3675780C92F90F9(first, second, boneIndex1, boneIndex2, secondEntityOffset.X, secondEntityOffset.Y, secondEntityOffset.Z, 0f, 0f, 0f, 0f, 0f, 0f, -1f, constrainRot, false, collision, false, 2);
        }
    }
}
