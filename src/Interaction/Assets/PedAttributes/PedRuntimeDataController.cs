/*
 * Keeps the plugin's per-ped runtime state in a static table keyed by Ped, and defines the type
 * that holds that state. Initialize must run first: it fills the mood weights from settings and
 * hooks the CommonDataFramework removal event, which dismisses and drops a ped's entry when its
 * record is removed. GetPedRuntimeData creates an entry on first request, so callers seldom
 * register one by hand. Clear undoes Initialize and dismisses every entry before emptying the
 * table.
 */
using CommonDataFramework.Modules.PedDatabase;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Engine.Utility.Resources;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Interaction.Modules.Resistance;
using PolicingRedefined.Settings;
using Rage;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PolicingRedefined.Interaction.Assets.PedAttributes
{
    internal static class PedRuntimeDataController
    {
        private static readonly Dictionary<Ped, PedRuntimeData> Data = new();
        private static readonly WeightedList<EPedMood> WeightedMoodTypes = new();

        internal static void RegisterPedRuntimeData(Ped ped, PedRuntimeData data)
        {
            // Duplicates are ignored with a debug message, so the first registration for a ped
            // wins.
            if (Data.ContainsKey(ped))
            {
                Logger.LogDebug("Ped data already exists.");
                return;
            }

            Data.Add(ped, data);
            Logger.LogDebug("Registered new ped runtime data.");
        }

        internal static PedRuntimeData GenerateAndRegisterPedRuntimeData(Ped ped)
        {
            EPedMood pedMood = WeightedMoodTypes.Next();
            PedRuntimeData data = new(ped, pedMood);
            // Dictionary.Add throws if the ped already has an entry. GetPedRuntimeData only gets
            // here after its lookup has failed.
            Data.Add(ped, data);
            Logger.LogDebug("PedRuntimeData: Generated.");

            return data;
        }

        internal static void RemovePedRuntimeData(Ped ped)
        {
            // Unlike OnPedDataRemoved, this does not dismiss the entry's mugshot. It also drops
            // the ped from PursuitHelper.ExcludedPedsFromCustomAttributes.
            Data.Remove(ped);
            PursuitHelper.ExcludedPedsFromCustomAttributes.Remove(ped);
            Logger.LogDebug("PedRuntimeData: Removed.");
        }

        internal static bool HasPedRuntimeData(this Ped ped)
        {
            return Data.ContainsKey(ped);
        }

        internal static PedRuntimeData GetPedRuntimeData(this Ped ped)
        {
            // A ped that no longer exists gets null rather than a fresh entry, so callers must
            // handle null.
            if (!ped.Exists())
                return null;

            if (!Data.TryGetValue(ped, out PedRuntimeData returnValue))
                returnValue = GenerateAndRegisterPedRuntimeData(ped);

            return returnValue;
        }

        internal static void Initialize()
        {
            Logger.LogDebug("Initialized: PedRuntimeDataController.");
            CommonDataFramework.API.CDFEvents.OnPedDataRemoved += OnPedDataRemoved;

            // Weighted Mood types
            WeightedMoodTypes.Add(EPedMood.Sad, PRSettingsHolder.ISettings.SadMoodChance);
            WeightedMoodTypes.Add(EPedMood.Nervous, PRSettingsHolder.ISettings.NervousMoodChance);
            WeightedMoodTypes.Add(EPedMood.Mad, PRSettingsHolder.ISettings.MadMoodChance);
            WeightedMoodTypes.Add(EPedMood.Neutral, PRSettingsHolder.ISettings.NeutralMoodChance);
            WeightedMoodTypes.Add(EPedMood.Sovereign, PRSettingsHolder.ISettings.SovereignMoodChance);
        }

        internal static void Clear()
        {
            CommonDataFramework.API.CDFEvents.OnPedDataRemoved -= OnPedDataRemoved;
            WeightedMoodTypes.Clear();

            // Mugshots are dismissed before the table is emptied, because afterwards no reference
            // to them is kept here.
            foreach (var kvp in Data)
                kvp.Value.Dismiss();

            Data.Clear();
            Logger.LogDebug("PedRuntimeDataController: Cleared.");
        }

        private static void OnPedDataRemoved(Ped ped, PedData pedData)
        {
            if (!Data.TryGetValue(ped, out PedRuntimeData pedRuntimeData))
                return;

            // The mugshot is dismissed first, because RemovePedRuntimeData alone does not do it.
            pedRuntimeData.Dismiss();
            RemovePedRuntimeData(ped);
        }
    }

    internal sealed class PedRuntimeData
    {
        private readonly Ped _reference;
        private PedMugshot _mugshot;

        // General
        internal readonly PedData Record;
        internal readonly ResistanceData ResistanceData = new();
        internal readonly List<Citation> Citations = new();
        internal readonly List<BackupPed> AssociatedCops = new();
        internal readonly Dictionary<Question, Answer> CachedAnswers = new();
        internal EPedMood PedMood;

        // Encounter
        internal float AlcoholIntoxicationInBAC;
        internal EDrugType HighDrugType;

        /// <summary>
        /// Any non-zero BAC counts as drunk, so a value of 0.01 does.
        /// </summary>
        internal bool IsDrunk => AlcoholIntoxicationInBAC != 0f;
        internal bool IsHigh => HighDrugType != EDrugType.None;

        private List<SearchItem> _pedPatDownItems;
        internal List<SearchItem> PedPatDownItems
        {
            get
            {
                // Items are generated on the first read only. ClearPedSearchItems and
                // OverwritePedSearchItems set the list directly, which stops a later read from
                // generating.
                if (_pedPatDownItems is null)
                    _pedPatDownItems = PatDownItems.Generate(_reference);

                // Weapons
                InventoryToWeaponItems();

                return _pedPatDownItems;
            }
        }

        // Post-encounter
        internal bool HasBeenPatDown;
        internal bool HasBeenObserved;
        internal bool CreatingTransportUnit;
        internal PrisonerTransportUnit AssociatedTransportUnit;

        // Body
        internal string CauseOfDeath;
        internal bool CauseOfDeathRequiresAutopsy;

        // Misc
        internal bool WarnedOfInvalidAnswer;
        internal bool InterceptAnyArrest;

        internal PedRuntimeData(Ped reference, EPedMood pedMood)
        {
            _reference = reference;
            Record = PedDataController.GetPedData(reference);
            PedMood = pedMood;
        }

        internal bool SetResistanceAction(EResistanceAction resistanceAction)
        {
            // A true KeepResistanceAction makes the other overload refuse, so any successful call
            // through this one leaves the flag false.
            return SetResistanceAction(resistanceAction, ResistanceData.KeepResistanceAction);
        }

        internal bool SetResistanceAction(EResistanceAction resistanceAction, bool keepResistanceAction)
        {
            // The call is refused for a value that is not a defined enum member, while a
            // resistance is executing, or while the current action is locked by
            // KeepResistanceAction.
            if (!Enum.IsDefined(typeof(EResistanceAction), resistanceAction)
                || ResistanceData.IsExecuting
                || ResistanceData.KeepResistanceAction)
            {
                return false;
            }

            // Once arrested, only allow being uncooperative or no resistance at all
            if (PedStopController.IsPedArrested(_reference) && resistanceAction != EResistanceAction.Uncooperative && resistanceAction != EResistanceAction.None) 
                return false;

            ResistanceData.ResistanceAction = resistanceAction;
            ResistanceData.KeepResistanceAction = keepResistanceAction;
            // A new action restarts the uncooperative count at zero.
            ResistanceData.AmountUncooperative = 0;
            return true;
        }

        internal void SetKeepResistanceAction(bool keepResistanceAction)
        {
            ResistanceData.KeepResistanceAction = keepResistanceAction;
        }

        internal void SetResistanceChance(int chance)
        {
            // Values outside 0 to 100 are dropped silently and the old chance is kept. Both 0 and
            // 100 are accepted.
            if (chance < 0 || chance > 100)
                return;

            ResistanceData.Chance = chance;
        }

        internal void SetSurrenderChance(int chance)
        {
            if (chance < 0 || chance > 100)
                return;

            ResistanceData.SurrenderChance = chance;
        }

        internal void SetShouldWalkAwayBeforeResisting(bool walkAwayFirst)
        {
            ResistanceData.ShouldWalkAwayBeforeResisting = walkAwayFirst;
        }

        internal bool GetMugshot(bool generateIfNoneExists, out PedMugshot mugshot)
        {
            mugshot = null;

            // The mugshot is created at most once and then cached. A failed FromPed leaves the
            // cache empty, so a later call tries again.
            if (_mugshot is null)
            {
                if (!generateIfNoneExists)
                    return false;

                bool mugshotExists = PedMugshot.FromPed(_reference, out mugshot);

                if (!mugshotExists)
                    return false;

                _mugshot = mugshot;
                return true;
            }

            Logger.LogDebug($"PedHeadshot: Found ({_reference.Model.Name}).");
            mugshot = _mugshot;
            return true;
        }

        internal void Dismiss()
        {
            _mugshot?.Dismiss();
        }

        internal void AddPedSearchItem(SearchItem item)
        {
            item.SetFoundOnPed(_reference);
            // This goes through the PedPatDownItems getter, so the random set is generated and
            // inventory weapons are appended before this item is added.
            PedPatDownItems.Add(item);
        }

        internal void OverwritePedSearchItems(params SearchItem[] items)
        {
            // Replaces any generated list with a new list of the given items, each tagged as found
            // on this ped.
            _pedPatDownItems = items.ToList();

            foreach (SearchItem item in _pedPatDownItems)
            {
                item.SetFoundOnPed(_reference);
            }
        }

        internal void ClearPedSearchItems()
        {
            if (_pedPatDownItems is null)
            {
                // An empty list rather than null keeps the getter from generating random items on
                // the next read. Inventory weapons are still appended then.
                _pedPatDownItems = new List<SearchItem>();
                return;
            }

            _pedPatDownItems.Clear();
        }

        private void InventoryToWeaponItems()
        {
            // Holds the hashes of weapon-like items already in the list, so a weapon that is
            // already represented is not added a second time.
            HashSet<uint> nativeWeaponItemHashes = new();

            foreach (var item in _pedPatDownItems)
            {
                if (item is IWeaponize weaponize)
                    nativeWeaponItemHashes.Add(weaponize.WeaponModelHash);
            }

            foreach (WeaponDescriptor descriptor in _reference.Inventory.Weapons)
            {
                uint weaponHash = (uint) descriptor.Hash;

                if (nativeWeaponItemHashes.Contains(weaponHash))
                    continue;

                // Melee weapons become plain weapon items. Anything else is treated as a firearm.
                if (WeaponHelper.IsMeleeWeapon(weaponHash))
                {
                    WeaponItem melee = WeaponItem.FromGameWeapon(_reference, weaponHash);
                    _pedPatDownItems.Add(melee);
                }
                else
                {
                    // This is true only when the ped holds a weapon object whose asset hash
                    // matches. With nothing equipped, the comparison is false.
                    bool isEquipped = _reference.Inventory.EquippedWeaponObject?.Asset.Hash == weaponHash;
                    FirearmItem firearm = FirearmItem.FromGameFirearm(_reference, weaponHash, isEquipped);
                    _pedPatDownItems.Add(firearm);
                }
            }
        }
    }
}
