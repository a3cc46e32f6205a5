/*
 * Lists the drug items held in the player's inventory in one menu and, once one is picked, offers
 * a second menu of four test categories whose rows line up with DrugTypeArray. Choosing a category
 * starts a fiber that plays the test animation and checks each drug type in that category against
 * the item's real type. It then posts the results as a notification. The static
 * InventoryDictionary links each generated menu row to its DrugItem. The inventory row is stored
 * as the test menu's ParentItem so the test can find the drug again. Create must run before
 * Instance is used.
 */
using Rage;
using RAGENativeUI;
using RAGENativeUI.Elements;
using System.Collections.Generic;
using System.Linq;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Settings;

namespace PolicingRedefined.Interaction.Modules.General
{
    internal sealed class DrugTestingSubmenu
    {
        /// <summary>
        /// Rows are indexed by the selected row of the test menu, so their order must match the
        /// order of items added to _drugTestingMenu: opioids, hallucinogens, amphetamines, then
        /// antipsychotics.
        /// </summary>
        private static readonly EDrugType[][] DrugTypeArray = new[]
        {
            new[]
            {
                EDrugType.Morphine, EDrugType.Heroin, EDrugType.Codeine, EDrugType.Oxycodone, EDrugType.Hydrocodone,
                EDrugType.Fentanyl
            },
            new[] {EDrugType.PCP, EDrugType.LSD, EDrugType.Mescaline, EDrugType.Psilocybin, EDrugType.Cannabis},
            new[] {EDrugType.Adderall, EDrugType.Concerta, EDrugType.Ritalin, EDrugType.Methamphetamine, EDrugType.Vyvanse, EDrugType.Cocaine},
            new[] {EDrugType.Risperdal, EDrugType.Seroquel, EDrugType.Abilify, EDrugType.Clozapine}
        };

        // Maps menu items to drug items from the player's inventory.
        private static readonly Dictionary<UIMenuItem, DrugItem> InventoryDictionary =
            new Dictionary<UIMenuItem, DrugItem>();

        private readonly AuroraMenu _menu =
            new AuroraMenu(PRSettingsHolder.LSettings.Inventory, PRSettingsHolder.LSettings.TestingChooseItem);

        private readonly AuroraMenu _drugTestingMenu =
            new AuroraMenu(PRSettingsHolder.LSettings.TestingDrugs, PRSettingsHolder.LSettings.TestingDrugsDescription);

        /// <summary>
        /// The description lists the category's drug names one per line in yellow, so the opioid
        /// item shows six names.
        /// </summary>
        private readonly AuroraItem _opioidTest = new AuroraItem(
            PRSettingsHolder.LSettings.TestingOpioids,
            $"{PRSettingsHolder.LSettings.TestingDrugsOptionsDescription}\n~y~" +
            $"{DrugTypeArray[0].Select(d => d.ToString()).Join("\n")}");

        private readonly AuroraItem _hallucinogenTest = new AuroraItem(
            PRSettingsHolder.LSettings.TestingHallucinogens,
            $"{PRSettingsHolder.LSettings.TestingDrugsOptionsDescription}\n~y~" +
            $"{DrugTypeArray[1].Select(d => d.ToString()).Join("\n")}");

        private readonly AuroraItem _amphetamineTest = new AuroraItem(
            PRSettingsHolder.LSettings.TestingAmphetamines,
            $"{PRSettingsHolder.LSettings.TestingDrugsOptionsDescription}\n~y~" +
            $"{DrugTypeArray[2].Select(d => d.ToString()).Join("\n")}");

        private readonly AuroraItem _antipsychoticsTest = new AuroraItem(
            PRSettingsHolder.LSettings.TestingAntipsychotics,
            $"{PRSettingsHolder.LSettings.TestingDrugsOptionsDescription}\n~y~" +
            $"{DrugTypeArray[3].Select(d => d.ToString()).Join("\n")}");

        /// <summary>
        /// The inventory menu hangs under the general menu, and the test menu hangs under the
        /// inventory menu.
        /// </summary>
        private DrugTestingSubmenu(AuroraMenu generalMenu, AuroraItem drugTestingItem)
        {
            Logger.LogDebug("Initialized: Drug Testing Submenu.");

            _menu.ParentMenu = generalMenu;
            _menu.ParentItem = drugTestingItem;
            _menu.OnItemSelect += ItemMenu_OnItemSelect;

            // The order of this call fixes the index passed to DrugTestingMenu_OnItemSelect, which
            // selects the row of DrugTypeArray.
            _drugTestingMenu.AddItems(_opioidTest, _hallucinogenTest, _amphetamineTest, _antipsychoticsTest);
            _drugTestingMenu.ParentMenu = _menu;
            _drugTestingMenu.OnItemSelect += DrugTestingMenu_OnItemSelect;
        }

        private void RefreshInventory()
        {
            // The rows are rebuilt on every open so the menu follows the current inventory, and
            // clearing first stops rows from an earlier open from lingering as keys.
            InventoryDictionary.Clear();
            _menu.Clear();

            foreach (DrugItem drug in PlayerInventory.DrugItems)
            {
                AuroraItem drugItem = new AuroraItem(
                    drug.Value,
                    $"{PRSettingsHolder.LSettings.FoundOn}: ~b~{drug.FoundOnName}~s~");

                // The new row object itself is the key, so the lookup in RunDrugTest only succeeds
                // for rows created by the latest refresh.
                InventoryDictionary.Add(drugItem, drug);
            }

            _menu.AddItems(InventoryDictionary.Keys);
        }

        private void ItemMenu_OnItemSelect(UIMenu sender, UIMenuItem selectedItem, int index)
        {
            Close();

            // The chosen inventory row is stored here and read back as sender.ParentItem when a
            // test is picked.
            _drugTestingMenu.ParentItem = selectedItem;
            OpenDrugTestingMenu(selectedItem.Text);
        }

        private void DrugTestingMenu_OnItemSelect(UIMenu sender, UIMenuItem selectedItem, int index)
        {
            // For example, picking the third test (index 2) runs the amphetamine row against the
            // item stored as the menu's ParentItem.
            GameFiber.StartNew(delegate
            {
                RunDrugTest(sender.ParentItem, DrugTypeArray[index]);
            });
        }

        private void RunDrugTest(UIMenuItem item, EDrugType[] drugTypes)
        {
            // A positive result shows in red and a negative result in green.
            string GetTrueFalseString(bool result)
            {
                return !result
                    ? $"~g~{PRSettingsHolder.LSettings.Negative}~s~"
                    : $"~r~{PRSettingsHolder.LSettings.Positive}~s~";
            }

            // All test rows are disabled while a test runs, so no second test can start until they
            // are re-enabled after the notification.
            HandleDrugTestsState(false);
            string results = "";

            DrugItem drug = InventoryDictionary[item];
            PoliceAnimations.PerformDrugTest(Helper.MainPlayer, 5000);

            foreach (EDrugType type in drugTypes)
            {
                // Only an exact type match is positive. Heroin under the opioid test gives one
                // positive line. Under the hallucinogen test it gives five negative lines and
                // leaves HasBeenAnalyzed unchanged.
                bool result = type == drug.DrugType;
                results += $"{type}: {GetTrueFalseString(result)}\n";
                // This flag is only ever set to true here, never cleared.
                if (result) drug.HasBeenAnalyzed = true;
            }

            Game.DisplayNotification("mpinventory", "drug_trafficking",
                $"{PRSettingsHolder.LSettings.TestingDrugs.ToUpper()}", $"~b~{PRSettingsHolder.LSettings.Results}~s~",
                results);

            HandleDrugTestsState(true);
        }

        private void HandleDrugTestsState(bool enabled)
        {
            foreach (UIMenuItem menuItem in _drugTestingMenu.MenuItems)
            {
                menuItem.Enabled = enabled;
            }
        }

        internal void Open()
        {
            // The refresh must come first so the menu opens with the current inventory rows.
            RefreshInventory();
            _menu.Open();
        }

        private void Close()
        {
            _menu.Close();
        }

        private void OpenDrugTestingMenu(string itemName)
        {
            _drugTestingMenu.SubtitleText = itemName;
            _drugTestingMenu.Open();
        }

        private void CloseDrugTestingMenu()
        {
            _drugTestingMenu.Close();
        }

        internal static DrugTestingSubmenu Instance { get; private set; }

        /// <summary>
        /// Each call replaces Instance with a new submenu, while InventoryDictionary stays shared
        /// because it is static.
        /// </summary>
        internal static void Create(AuroraMenu generalMenu, AuroraItem drugTestingItem)
        {
            Instance = new DrugTestingSubmenu(generalMenu, drugTestingItem);
        }
    }
}
