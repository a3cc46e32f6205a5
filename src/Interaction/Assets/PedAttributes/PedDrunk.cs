/*
 * Gives peds alcohol intoxication. A drunk level is drawn or given, turned into a blood alcohol
 * value on the ped's runtime data, and matched to a drunk walkstyle and drunk audio. GenerateBAC
 * maps a level to a random value inside that level's band, and GetPedDrunkLevelAsEnum maps a value
 * back to its band, so the two must keep the same bounds. The three chance methods read a stored
 * value through that reverse mapping. A zero value or None goes to SetPedNoLongerDrunk, which
 * undoes the audio, walkstyle and value.
 */
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Resources;
using Rage;
using System;
using System.Collections.Generic;

namespace PolicingRedefined.Interaction.Assets.PedAttributes
{
    /// <summary>
    /// Internal static class which provides functionality to ped intoxication.
    /// </summary>
    internal static class Drunk
    {
        private static readonly WeightedList<EDrunkLevel> WeightedDrunkLevels = new(new List<WeightedListItem<EDrunkLevel>>()
        {
            new(EDrunkLevel.Tipsy, 30),
            new(EDrunkLevel.ModeratelyDrunk, 25),
            new(EDrunkLevel.VeryDrunk, 20),
            new(EDrunkLevel.Wasted, 15),
            new(EDrunkLevel.ShouldBeDead, 10)
        });
        /// <summary>
        /// Needs an entry for every level except None, because the SetPedDrunk overloads index it
        /// directly. Wasted and ShouldBeDead share one clipset.
        /// </summary>
        internal static readonly Dictionary<EDrunkLevel, string> WalkstyleDictionary = new()
        {
            { EDrunkLevel.Tipsy, "move_m@drunk@slightlydrunk" },
            { EDrunkLevel.ModeratelyDrunk, "move_m@drunk@a" },
            { EDrunkLevel.VeryDrunk, "move_m@drunk@moderatedrunk" },
            { EDrunkLevel.Wasted, "move_m@drunk@verydrunk" },
            { EDrunkLevel.ShouldBeDead, "move_m@drunk@verydrunk" }
        };

        internal static float GenerateBAC(EDrunkLevel drunkLevel)
        {
            // A level not listed in the switch leaves min and max at 0, so the result is 0.
            float min = 0;
            float max = 0;
            switch (drunkLevel)
            {
                case EDrunkLevel.None:
                    return 0.00f;
                case EDrunkLevel.Tipsy:
                    min = 0.01f;
                    max = 0.05f;
                    break;
                case EDrunkLevel.ModeratelyDrunk:
                    min = 0.06f;
                    max = 0.11f;
                    break;
                case EDrunkLevel.VeryDrunk:
                    min = 0.12f;
                    max = 0.17f;
                    break;
                case EDrunkLevel.Wasted:
                    min = 0.18f;
                    max = 0.30f;
                    break;
                case EDrunkLevel.ShouldBeDead:
                    min = 0.31f;
                    max = 1.00f;
                    break;
            }
            // Scales NextDouble into the band and rounds to two decimals. For Wasted with
            // NextDouble 0.5, (0.30 - 0.18) * 0.5 + 0.18 = 0.24. Rounding keeps results on the
            // hundredths that the bands in GetPedDrunkLevelAsEnum test.
            float value = (float)((Helper.Rndm.NextDouble() * (max - min)) + min);
            return (float)Math.Round(value, 2);
        }
        /// <summary>
        /// Returns false with a null level when a value falls in no band. This covers negatives and
        /// values between bands, such as 0.055 or 0.115.
        /// </summary>
        internal static bool GetPedDrunkLevelAsEnum(float amountInBac, out EDrunkLevel? drunkLevel)
        {
            if (amountInBac == 0.00f)
            {
                drunkLevel = EDrunkLevel.None;
                return true;
            }
            if (amountInBac > 0.00f && amountInBac <= 0.05f)
            {
                drunkLevel = EDrunkLevel.Tipsy;
                return true;
            }
            if (amountInBac >= 0.06f && amountInBac <= 0.11f)
            {
                drunkLevel = EDrunkLevel.ModeratelyDrunk;
                return true;
            }
            if (amountInBac >= 0.12f && amountInBac <= 0.17f)
            {
                drunkLevel = EDrunkLevel.VeryDrunk;
                return true;
            }
            if (amountInBac >= 0.18f && amountInBac <= 0.30f)
            {
                drunkLevel = EDrunkLevel.Wasted;
                return true;
            }
            if (amountInBac >= 0.31f)
            {
                drunkLevel = EDrunkLevel.ShouldBeDead;
                return true;
            }
            drunkLevel = default;
            return false;
        }

        /// <summary>
        /// Returns random <see cref="EDrunkLevel"/> value.
        /// </summary>
        /// <returns>
        /// <para><b><see cref="EDrunkLevel.Tipsy"/></b> = 30%,</para>
        /// <para><b><see cref="EDrunkLevel.ModeratelyDrunk"/></b> = 25%,</para>
        /// <para><b><see cref="EDrunkLevel.VeryDrunk"/></b> = 20%,</para>
        /// <para><b><see cref="EDrunkLevel.Wasted"/></b> = 15%,</para>
        /// <para><b><see cref="EDrunkLevel.ShouldBeDead"/></b> = 10%</para>
        /// </returns>
        internal static EDrunkLevel GenerateDrunkLevel()
        {
            return WeightedDrunkLevels.Next();
        }
        /// <summary>
        /// Sets ped intoxicationLevel to a random <see cref="EDrunkLevel"/>.
        /// </summary>
        internal static void SetPedDrunk(Ped ped, bool setWalkstyle = true)
        {
            NativeFunctions.SetPedDrunkAudio(ped, true);
            var pedRuntimeData = PedRuntimeDataController.GetPedRuntimeData(ped);
            // The level is drawn first and the BAC is generated inside it, so the stored value and
            // the walkstyle always agree.
            EDrunkLevel level = WeightedDrunkLevels.Next();
            pedRuntimeData.AlcoholIntoxicationInBAC = GenerateBAC(level);
            pedRuntimeData.HasBeenObserved = false;
            if (setWalkstyle)
            {
                ped.MovementAnimationSet = WalkstyleDictionary[level];
            }
        }
        /// <summary>
        /// Sets ped intoxicationLevel to the given <see cref="EDrunkLevel"/>.
        /// </summary>
        internal static void SetPedDrunk(Ped ped, EDrunkLevel drunkLevel, bool setWalkstyle = true)
        {
            // None ignores setWalkstyle: SetPedNoLongerDrunk resets the movement clipset either
            // way.
            if (drunkLevel == EDrunkLevel.None)
            {
                SetPedNoLongerDrunk(ped);
                return;
            }
            NativeFunctions.SetPedDrunkAudio(ped, true);
            var pedRuntimeData = PedRuntimeDataController.GetPedRuntimeData(ped);
            pedRuntimeData.AlcoholIntoxicationInBAC = GenerateBAC(drunkLevel);
            pedRuntimeData.HasBeenObserved = false;
            if (setWalkstyle)
            {
                ped.MovementAnimationSet = WalkstyleDictionary[drunkLevel];
            }
        }
        /// <summary>
        /// Sets ped intoxicationLevel to the given blood alcohol content.
        /// </summary>
        internal static void SetPedDrunk(Ped ped, float amountInBac, bool setWalkstyle = true)
        {
            if (amountInBac == 0.00f)
            {
                SetPedNoLongerDrunk(ped);
                return;
            }
            NativeFunctions.SetPedDrunkAudio(ped, true);
            var pedRuntimeData = PedRuntimeDataController.GetPedRuntimeData(ped);
            // The value is stored as given even if it falls in no band. In that case the walkstyle
            // is left unchanged.
            pedRuntimeData.AlcoholIntoxicationInBAC = amountInBac;
            pedRuntimeData.HasBeenObserved = false;

            if (setWalkstyle && GetPedDrunkLevelAsEnum(amountInBac, out EDrunkLevel? intensity))
            {
                ped.MovementAnimationSet = WalkstyleDictionary[intensity.Value];
            }
        }
        /// <summary>
        /// Turns off drunk audio, resets the movement clipset and zeroes the BAC. HasBeenObserved
        /// is left as it was.
        /// </summary>
        private static void SetPedNoLongerDrunk(Ped ped)
        {
            NativeFunctions.SetPedDrunkAudio(ped, false);
            NativeFunctions.ResetPedMovementClipset(ped, 0.0f);
            var pedRuntimeData = PedRuntimeDataController.GetPedRuntimeData(ped);
            pedRuntimeData.AlcoholIntoxicationInBAC = 0.00f;
        }

        internal static int GetRagdollChance(float amountInBac)
        {
            // A value in no band gives 0 through the false branch. For example, 0.20 falls in
            // Wasted and returns 69.
            return GetPedDrunkLevelAsEnum(amountInBac, out var level) ? level switch
            {
                EDrunkLevel.None => 0,
                EDrunkLevel.Tipsy => 0,
                EDrunkLevel.ModeratelyDrunk => 5,
                EDrunkLevel.VeryDrunk => 18,
                EDrunkLevel.Wasted => 69,
                EDrunkLevel.ShouldBeDead => 95,
                _ => 0
            } : 0;
        }
        internal static int GetImbalanceChance(float amountInBac)
        {
            // Uses the same band lookup as GetRagdollChance with its own table. Here Tipsy already
            // returns 10, while the ragdoll table starts above 0 only at ModeratelyDrunk.
            return GetPedDrunkLevelAsEnum(amountInBac, out var level) ? level switch
            {
                EDrunkLevel.None => 0,
                EDrunkLevel.Tipsy => 10,
                EDrunkLevel.ModeratelyDrunk => 35,
                EDrunkLevel.VeryDrunk => 45,
                EDrunkLevel.Wasted => 69,
                EDrunkLevel.ShouldBeDead => 95,
                _ => 0
            } : 0;
        }
        internal static int GetAmbientTasksChance(float amountInBac)
        {
            // Rises fastest of the three tables: 0.14 (VeryDrunk) gives 70, and ShouldBeDead gives
            // 100.
            return GetPedDrunkLevelAsEnum(amountInBac, out var level) ? level switch
            {
                EDrunkLevel.None => 0,
                EDrunkLevel.Tipsy => 10,
                EDrunkLevel.ModeratelyDrunk => 30,
                EDrunkLevel.VeryDrunk => 70,
                EDrunkLevel.Wasted => 95,
                EDrunkLevel.ShouldBeDead => 100,
                _ => 0
            } : 0;
        }
    }
}
