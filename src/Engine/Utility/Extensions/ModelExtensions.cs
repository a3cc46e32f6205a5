/*
 * Recognizes the two multiplayer freemode ped models by hash and measures a model's bounding box
 * size.
 */
using PolicingRedefined.Engine.Natives;
using Rage;
using System.Runtime.CompilerServices;

namespace PolicingRedefined.Engine.Utility.Extensions
{
    internal static class ModelExtensions
    {
        internal static readonly uint FemaleMp = Game.GetHashKey("mp_f_freemode_01");
        private static readonly uint MaleMp = Game.GetHashKey("mp_m_freemode_01");

        internal static bool IsMpModel(this Model model) => model.Hash == FemaleMp || model.Hash == MaleMp;

        #region Dimensions
        internal static Vector3 GetAdjustedDimensions(this Model model)
        {
            // Subtracting the minimum corner from the maximum gives the extent on each axis; e.g.
            // min (-0.5, -1, 0) and max (0.5, 1, 2) give (1, 2, 2).
            NativeFunctions.GetModelDimensions(model, out Vector3 min, out Vector3 max);

            return max - min;
        }
        #endregion
    }
}
