/*
 * Picks random drug types for peds, stores them on the ped's runtime data and maps drug types to
 * categories. One stored value may combine two types as bit flags. GetDrugsFromPedData splits a
 * stored value back into single types, and GetDrugCategoriesFromPedData reduces those to distinct
 * categories through the DrugCategories table. DrugsGrouped builds the reverse map, from category
 * to drugs, on its first read.
 */
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Engine.Utility.Resources;
using Rage;
using System.Collections.Generic;
using System.Linq;

namespace PolicingRedefined.Interaction.Assets.PedAttributes
{
    using DrugTypeEnum = PolicingRedefined.Interaction.Assets.EDrugType;
    /// <summary>
    /// Internal static class which provides functionality to ped drugs.
    /// </summary>
    internal static class DrugIntoxication
    {
        /// <summary>
        /// Weighted pool that GenerateRandomDrugTypes draws from through Next, one call per drawn
        /// type.
        /// </summary>
        private static readonly WeightedList<DrugTypeEnum> WeightedDrugTypes = new(new List<WeightedListItem<DrugTypeEnum>>()
        {
            new(DrugTypeEnum.Cannabis, 20),
            new(DrugTypeEnum.Cocaine, 18),
            new(DrugTypeEnum.Morphine, 17),
            new(DrugTypeEnum.Heroin, 16),
            new(DrugTypeEnum.Codeine, 15),
            new(DrugTypeEnum.Oxycodone, 14),
            new(DrugTypeEnum.Hydrocodone, 13),
            new(DrugTypeEnum.Fentanyl, 12),

            new(DrugTypeEnum.LSD, 11),
            new(DrugTypeEnum.Psilocybin, 10),
            new(DrugTypeEnum.Mescaline, 10),
            new(DrugTypeEnum.PCP, 9),

            new(DrugTypeEnum.Adderall, 9),
            new(DrugTypeEnum.Concerta, 8),
            new(DrugTypeEnum.Ritalin, 8),
            new(DrugTypeEnum.Methamphetamine, 7),
            new(DrugTypeEnum.Vyvanse, 6),
            new(DrugTypeEnum.Cocaine, 5),

            new(DrugTypeEnum.Risperdal, 4),
            new(DrugTypeEnum.Seroquel, 3),
            new(DrugTypeEnum.Abilify, 2),
            new(DrugTypeEnum.Clozapine, 1)
        });

        /// <summary>
        /// Every drug type other than None needs an entry here. GetDrugCategory indexes this table
        /// directly, so a missing type throws KeyNotFoundException, and DrugsGrouped asks for the
        /// category of every enum value.
        /// </summary>
        private static readonly Dictionary<DrugTypeEnum, EDrugCategory> DrugCategories = new()
        {
            { DrugTypeEnum.Morphine, EDrugCategory.Opioid },
            { DrugTypeEnum.Heroin, EDrugCategory.Opioid },
            { DrugTypeEnum.Codeine, EDrugCategory.Opioid },
            { DrugTypeEnum.Oxycodone, EDrugCategory.Opioid },
            { DrugTypeEnum.Hydrocodone, EDrugCategory.Opioid },
            { DrugTypeEnum.Fentanyl, EDrugCategory.Opioid },

            { DrugTypeEnum.PCP, EDrugCategory.Hallucinogen },
            { DrugTypeEnum.LSD, EDrugCategory.Hallucinogen },
            { DrugTypeEnum.Mescaline, EDrugCategory.Hallucinogen },
            { DrugTypeEnum.Psilocybin, EDrugCategory.Hallucinogen },
            { DrugTypeEnum.Cannabis, EDrugCategory.Hallucinogen },

            { DrugTypeEnum.Adderall, EDrugCategory.Amphetamine },
            { DrugTypeEnum.Concerta, EDrugCategory.Amphetamine },
            { DrugTypeEnum.Ritalin, EDrugCategory.Amphetamine },
            { DrugTypeEnum.Methamphetamine, EDrugCategory.Amphetamine },
            { DrugTypeEnum.Vyvanse, EDrugCategory.Amphetamine },
            { DrugTypeEnum.Cocaine, EDrugCategory.Amphetamine },

            { DrugTypeEnum.Risperdal, EDrugCategory.Antipsychotic },
            { DrugTypeEnum.Seroquel, EDrugCategory.Antipsychotic },
            { DrugTypeEnum.Abilify, EDrugCategory.Antipsychotic },
            { DrugTypeEnum.Clozapine, EDrugCategory.Antipsychotic }
        };

        /// <summary>
        /// Backing cache for DrugsGrouped. It is null until the first read, and every later read
        /// reuses it.
        /// </summary>
        private static Dictionary<EDrugCategory, List<DrugTypeEnum>> _drugsGrouped;
        internal static Dictionary<EDrugCategory, List<DrugTypeEnum>> DrugsGrouped
        {
            get
            {
                if (_drugsGrouped != null)
                {
                    return _drugsGrouped;
                }
                _drugsGrouped = new Dictionary<EDrugCategory, List<DrugTypeEnum>>();

                // Walks the enum values in the order EnumHelper.ToArray returns them. None is
                // skipped because it has no category entry.
                foreach (DrugTypeEnum drug in EnumHelper.ToArray<DrugTypeEnum>())
                {
                    if (drug == DrugTypeEnum.None)
                    {
                        continue;
                    }

                    var category = GetDrugCategory(drug);

                    if (!_drugsGrouped.ContainsKey(category))
                    {
                        _drugsGrouped[category] = new List<DrugTypeEnum>();
                    }

                    _drugsGrouped[category].Add(drug);
                }

                return _drugsGrouped;
            }
        }

        internal static EDrugCategory GetDrugCategory(DrugTypeEnum drug)
        {
            return DrugCategories[drug];
        }
        /// <summary>
        /// HighDrugType can be a flag combination. EnumHelper.GetFlags splits it into single types,
        /// and includeZeroFlag is passed straight through.
        /// </summary>
        internal static DrugTypeEnum[] GetDrugsFromPedData(PedRuntimeData pedRuntimeData, bool includeZeroFlag = false)
        {
            return EnumHelper.GetFlags(pedRuntimeData.HighDrugType, includeZeroFlag);
        }
        internal static EDrugCategory[] GetDrugCategoriesFromPedData(PedRuntimeData pedRuntimeData)
        {
            var categories = new List<EDrugCategory>();

            var drugs = GetDrugsFromPedData(pedRuntimeData);

            // Drugs of the same category add one entry: Heroin plus Fentanyl give only Opioid. The
            // order follows where each category first appears.
            foreach (var drug in drugs)
            {
                var category = GetDrugCategory(drug);

                if (!categories.Contains(category))
                {
                    categories.Add(category);
                }
            }

            return categories.ToArray();
        }

        internal static DrugTypeEnum GenerateRandomDrugTypes()
        {
            DrugTypeEnum drugType;
            var randomChance = Helper.GetRandomChance();
            // When GetRandomChance returns 15 or less, two draws are ORed into one flag value. If
            // both draws match, such as Cannabis twice, the result is still the single Cannabis
            // flag.
            if (randomChance <= 15)
            {
                drugType = WeightedDrugTypes.Next() | WeightedDrugTypes.Next();
            }
            else
            {
                drugType = WeightedDrugTypes.Next();
            }
            return drugType;
        }
        /// <summary>
        /// Generates <see cref="PedRuntimeData.HighDrugType"/> value for the desired ped.
        /// </summary>
        internal static void SetPedHigh(Ped ped)
        {
            // Replaces any earlier drug value instead of adding to it, and clears HasBeenObserved
            // so the new state counts as unobserved.
            var pedRuntimeData = PedRuntimeDataController.GetPedRuntimeData(ped);
            pedRuntimeData.HighDrugType = GenerateRandomDrugTypes();
            pedRuntimeData.HasBeenObserved = false;
        }
        /// <summary>
        /// Sets <see cref="PedRuntimeData.HighDrugType"/> value for the desired ped.
        /// </summary>
        internal static void SetPedHigh(Ped ped, DrugTypeEnum drugType)
        {
            // Stores drugType as given, which may be a flag combination or None.
            var pedRuntimeData = PedRuntimeDataController.GetPedRuntimeData(ped);
            pedRuntimeData.HighDrugType = drugType;
            pedRuntimeData.HasBeenObserved = false;
        }
    }
}
