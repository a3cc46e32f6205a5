using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Engine.Utility.Helpers
{
    internal static class HeadBlendHelper
    {
        private static readonly int[] MaleFaceIds = {
            0, 1, 2, 3, 4, 5, 6, 7, 8, 9,
            10, 11, 12, 13, 14, 15, 16, 17, 18, 19,
            20, 42, 43, 44
        };

        private static readonly int[] MaleFaceIdsMask = { 0, 19 };
        
        private static readonly int[] FemaleFaceIds = {
            21, 22, 23, 24, 25, 26, 27, 28, 29, 30,
            31, 32, 33, 34, 35, 36, 37, 38, 39, 40,
            41, 45
        };
        
        private static readonly int[] FemaleFaceIdsMask = { 21, 41 };

        private static readonly int[] EyeColors = {1, 2, 3, 4, 5, 6, 7, 8, 13, 14};

        private static readonly int[] MaleHairStyles = {
            0, 1, 2, 4, 5, 10, 12, 18, 19, 21, 37, 48, 55, 73
        };

        private static readonly int[] FemaleHairStyles = {1, 2, 4, 11, 31, 39, 40, 42, 57, 68, 76};

        /// <summary>
        /// Repeats weight the pick: 0 appears 8 times in 50 entries, giving it a 16% chance.
        /// </summary>
        private static readonly int[] HairColors = {
            0, 0, 0, 0, 0, 0, 0, 0, 3, 3, 3, 3, 3, 3, 4, 4, 4, 4, 4, 5,
            5, 5, 6, 6, 7, 8, 9, 10, 11, 12, 12, 13, 14, 15, 15, 15, 16, 23, 55, 55,
            56, 56, 57, 57, 58, 58, 59, 59, 60, 60
        };

        private static readonly int[] MaleEyebrows = {17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 28, 32};

        private static readonly int[] FemaleEyebrows = {0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 14, 15, 16, 17};

        // 255 is no makeup
        private static readonly int[] FemaleMakeup = {255, 0, 4, 5, 8, 11};

        // 255 is no lip makeup
        private static readonly int[] Lipsticks = {255, 0, 1, 2, 3, 4, 5};

        internal static void RandomizeMpAppearance(Ped mpPed, bool hasMask = false)
        {
            // Any model other than FemaleMp is treated as male.
            bool isFemale = mpPed.Model.Hash == ModelExtensions.FemaleMp;
            
            float mother = Helper.Rndm.NextFloat();
            float father = Helper.Rndm.NextFloat();
            
            // defines the ped's face
            GetMpParents(isFemale, hasMask, out int parent1a, out int parent1b);
            // The same two parents serve both shape and skin. mother feeds the shape mix and
            // father the skin mix. The third parent is 0 with a mix of 0.0.
            NativeFunctions.SetPedHeadBlendData(mpPed, parent1a, parent1b, 0, parent1a, parent1b, 0, mother, father, 0.0f, false);
            
            // Micro morphs are applied only for masked peds, and every value is pushed to an
            // extreme of -1, 0 or 1.
            if (hasMask)
            {
                /*
                    This block will try to make the detectives/officers face look
                    proper with a mask, the NPC surround the whole head with a various
                    types of mask
                */
                
                NativeFunctions.SetPedMicroMorph(mpPed, 0, -1.00000000f);// Nose width, neg (-) left, pos (+) right
                NativeFunctions.SetPedMicroMorph(mpPed, 1, 1.00000000f);// Nose peak height, neg (-) down, pos (+) up
                NativeFunctions.SetPedMicroMorph(mpPed, 2, 1.00000000f);// Nose peak length, neg (-) forward, pos (+) back
                NativeFunctions.SetPedMicroMorph(mpPed, 3, 1.00000000f);// Nose bone height, neg (-) down, pos (+) up
                NativeFunctions.SetPedMicroMorph(mpPed, 4, -1.00000000f);// Nose peak lowering, neg (-) up, pos (+) down
                
                NativeFunctions.SetPedMicroMorph(mpPed, 5, 0.00000000f);// Nose bone twist, neg (-) left, pos (+) right
                NativeFunctions.SetPedMicroMorph(mpPed, 6, 0.00000000f);// Eyebrow height, neg (-) down, pos (+) up
                NativeFunctions.SetPedMicroMorph(mpPed, 7, -1.00000000f);// Eyebrow peak length, neg (-) forward, pos (+) back
                NativeFunctions.SetPedMicroMorph(mpPed, 8, 1.00000000f);// Cheek bone height, neg (-) down, pos (+) up
                NativeFunctions.SetPedMicroMorph(mpPed, 9, -1.00000000f);// Cheek bone far, neg (-) sunken, pos (+) puffed
                
                NativeFunctions.SetPedMicroMorph(mpPed, 10, 1.00000000f);// Eye open, neg (-) closed, pos (+) opened
                // Indices 11 and 18 are never set, so those features keep their current values.
                NativeFunctions.SetPedMicroMorph(mpPed, 12, 1.00000000f);// Jaw bone length, neg (-) forward, pos (+) back
                NativeFunctions.SetPedMicroMorph(mpPed, 13, -1.00000000f);// Jaw bone shape, neg (-) octagon, pos (+) oblong
                NativeFunctions.SetPedMicroMorph(mpPed, 14, -1.00000000f);// Chinbone forward/back, neg (-) forward, pos (+) back
                NativeFunctions.SetPedMicroMorph(mpPed, 15, -1.00000000f);// Chinbone lenght, neg (-) sunken, pos (+) puffed
                
                NativeFunctions.SetPedMicroMorph(mpPed, 16, -1.00000000f);// Chin bone shape, neg (-) u-shape, pos (+) v-shape
                NativeFunctions.SetPedMicroMorph(mpPed, 17, -1.00000000f);// Chin hole, neg (-) sunken, pos (+) puffed
                NativeFunctions.SetPedMicroMorph(mpPed, 19, -1.00000000f);// Neck thickness, neg (-) thinner, pos (+) thicker
            }
            
            // Face features
            NativeFunctions.SetHeadBlendEyeColor(mpPed, EyeColors.Random());
            
            // Hair Color
            int hairColor = HairColors.Random();
            
            mpPed.SetVariation(PedClothingComp.Hair, (isFemale ? FemaleHairStyles : MaleHairStyles).Random(), 0); // Random Hair
            NativeFunctions.SetPedHairTint(mpPed, hairColor, 0);
            
            // Eyebrows
            NativeFunctions.SetPedHeadOverlay(mpPed, HeadOverlaySlot.Eyebrow, (isFemale ? FemaleEyebrows : MaleEyebrows).Random(), 1f);
            NativeFunctions.SetPedHeadOverlayTint(mpPed, HeadOverlaySlot.Eyebrow, RampType.Hair, hairColor, 0);

            //Give peds a chance to have makeup or beard.
            if (!Helper.GetRandomChance(43))
            {
                return;
            }

            if (isFemale)
            {
                NativeFunctions.SetPedHeadOverlay(mpPed, HeadOverlaySlot.Makeup, FemaleMakeup.Random(), 0.7f); 
                NativeFunctions.SetPedHeadOverlay(mpPed, HeadOverlaySlot.SkinDetail1, Lipsticks.Random(), 0.4f);
                // The lipstick tint is always colour 0, whichever lipstick was picked.
                NativeFunctions.SetPedHeadOverlayTint(mpPed, HeadOverlaySlot.SkinDetail1, RampType.Makeup, 0, 0);
            }
            else
            {
                int facialHairOptions = NativeFunctions.GetPedHeadOverlayNum(HeadOverlaySlot.FacialHair);
                // The upper bound is exclusive, giving 0 to facialHairOptions - 1. A count of 0
                // yields index 0.
                NativeFunctions.SetPedHeadOverlay(mpPed, HeadOverlaySlot.FacialHair, Helper.Rndm.Next(0, facialHairOptions), 1f);
                NativeFunctions.SetPedHeadOverlayTint(mpPed, HeadOverlaySlot.FacialHair, RampType.Hair, hairColor, 0);
            }
        }
        
        /// <summary>
        /// Helper function to assign the parent faces of a MP character
        /// </summary>
        private static void GetMpParents(bool isFemale, bool hasMask, out int parent1, out int parent2)
        {
            if (isFemale)
            {
                parent1 = hasMask
                    ? FemaleFaceIdsMask.Random()
                    : FemaleFaceIds.Random();
                
                parent2 = hasMask ? FemaleFaceIdsMask.Random() : FemaleFaceIds.Random();
                
                return;
            }
            
            // Mutually exclusive IDs for masked NPCs
            parent1 = hasMask
                ? MaleFaceIdsMask.Random()
                : MaleFaceIds.Random();
                
            parent2 = hasMask ? MaleFaceIdsMask.Random() : MaleFaceIds.Random();
        }
    }
}
