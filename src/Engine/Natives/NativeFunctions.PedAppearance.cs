/*
 * Exposes game native calls as extension methods for ped appearance, relationships and heading
 * checks. Each method forwards its arguments by hash to NativeFunction.Natives and keeps no state
 * between calls. Enum arguments are cast to int, and the generic type argument sets how the result
 * is read.
 */
using LSPD_First_Response.Mod.API;
using Rage;
using Rage.Native;

namespace PolicingRedefined.Engine.Natives
{
    internal static partial class NativeFunctions
    {
        /// <summary>
        /// The prop enum is cast to int because the native call takes raw integers, and &lt;int&gt;
        /// makes the dynamic call return an integer count.
        /// </summary>
        internal static int GetNumberOfPedPropDrawableVariations(this Ped ped, PedClothingProp propId) => NativeFunction.Natives.x5FAF9754E789FB47<int>(ped, (int)propId);
        /// <summary>
        /// Takes a drawable index with the prop slot, so the count returned is for that one
        /// drawable.
        /// </summary>
        internal static int GetNumberOfPedPropTextureVariations(this Ped ped, PedClothingProp propId, int drawableId) => NativeFunction.Natives.xA6E7F1CEB523E171<int>(ped, (int)propId, drawableId);

        /// <summary>
        /// isParent defaults to false, so callers that leave it out pass false to the native.
        /// </summary>
        internal static void SetPedHeadBlendData(this Ped ped, int parent1, int parent2, int geneticVar, int skin1, int skin2, int typeGenVar, float shapeMix, float skinMix, float genVarMix, bool isParent = false) => NativeFunction.Natives.x9414E18B9434C2FE(ped, parent1, parent2, geneticVar, skin1, skin2, typeGenVar, shapeMix, skinMix, genVarMix, isParent);
        internal static void SetHeadBlendEyeColor(this Ped ped, int colorId) => NativeFunction.Natives.x50B56988B170AFDF(ped, colorId);
        internal static void SetPedHeadOverlay(this Ped ped, HeadOverlaySlot slot, int tex, float opacity) => NativeFunction.Natives.x48F44967FA05CC1E(ped, (int)slot, tex, opacity);
        /// <summary>
        /// Extends the slot rather than a ped, so the count depends on the slot alone and is called
        /// as slot.GetPedHeadOverlayNum().
        /// </summary>
        internal static int GetPedHeadOverlayNum(this HeadOverlaySlot slot) => NativeFunction.Natives.xCF1CE768BB43480E<int>((int)slot);
        /// <summary>
        /// The highlight colour defaults to 0 when only a base colour is given.
        /// </summary>
        internal static void SetPedHairTint(this Ped ped, int colorId, int highlightColorId = 0) => NativeFunction.Natives.x4CFFC65454C93A49(ped, colorId, highlightColorId);
        internal static void SetPedHeadOverlayTint(this Ped ped, HeadOverlaySlot slot, RampType rampType, int colorId, int secondColorId) => NativeFunction.Natives.x497BF74A7B9CB952(ped, (int)slot, (int)rampType, colorId, secondColorId);
        internal static void SetPedMicroMorph(this Ped ped, int index, float scale) => NativeFunction.Natives.x71A5C1DBA060049E(ped, index, scale);
        /// <summary>
        /// The integer result is cast straight to Relationship, so a value outside the enum's
        /// members still casts without error.
        /// </summary>
        internal static Relationship GetRelationshipTo(this Ped ped, Ped other) => (Relationship)NativeFunction.Natives.xEBA5AD3A0EAF7121<int>(ped, other);
        /// <summary>
        /// Not an extension method; it passes each group's Hash, not the group objects.
        /// </summary>
        internal static Relationship GetRelationshipBetweenGroups(RelationshipGroup group1, RelationshipGroup group2) => (Relationship)NativeFunction.Natives.x9E6B70061662AE5C<int>(group1.Hash, group2.Hash);
        internal static void SetPedResetFlag(this Ped ped, int flagId, bool doReset) => NativeFunction.Natives.xC1E8A365BF3B29F2(ped, flagId, doReset);
        internal static bool IsPedHeadingTowardsPosition(this Ped ped, Vector3 position, float degreeTolerance) => NativeFunction.Natives.xFCF37A457CB96DC0<bool>(ped, position, degreeTolerance);
    }
}
