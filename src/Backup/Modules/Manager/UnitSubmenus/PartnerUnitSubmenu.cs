/*
 * Builds the partners submenu of the backup manager, where the player recruits police partners,
 * partners wearing the player's own MP clothes, or a K9, and picks an existing partner to manage.
 * Open chooses between two layouts. When a partner unit is active, it binds Reference to
 * PartnerUnit.Instance and lists Dismiss, the partner picker and the spawn options. Otherwise it
 * shows only the spawn options. Each spawn handler runs on its own GameFiber, closes the menu,
 * spawns the ped one unit in front of the player and registers it with PartnerUnit; human partners
 * are also armed from a backup definition.
 */
namespace PolicingRedefined.Backup.Modules.Manager.UnitSubmenus;

using CommonDataFramework.Modules.PedDatabase;
using Customization;
using Customization.Models;
using Engine;
using Engine.Entities;
using Engine.UI;
using Engine.UI.Aurora;
using Engine.Utility.Extensions;
using Engine.Utility.Helpers;
using Entities;
using Entities.BackupPeds.Police;
using Entities.BackupPeds.Police.K9Peds;
using Entities.BackupTasks;
using Entities.BackupUnits;
using Rage;
using RAGENativeUI;
using RAGENativeUI.Elements;
using Settings;
using System;
using System.Threading;
using PlayerHelper = PolicingRedefined.Engine.Utility.Helper;

/// <summary>
/// The generic argument makes Reference a PartnerUnit, so Reference.Peds lists the current
/// partners, which may include the K9.
/// </summary>
internal sealed class PartnerUnitSubmenu : BackupUnitSubmenu<PartnerUnit>
{
    /// <summary>
    /// The scroller index picks the backup definition in SpawnPartner_Activated: 0 LocalPatrol, 1
    /// LocalFemalePatrol, 2 StatePatrol, 3 StateFemalePatrol, 4 LocalSWAT.
    /// </summary>
    private readonly AuroraListScrollerItem<string> _spawnPartner =
        new(PRSettingsHolder.LSettings.SpawnPartner, PRSettingsHolder.LSettings.SpawnPartnerDescription, new[]
        {
            PRSettingsHolder.LSettings.LocalDepartment,
            $"{PRSettingsHolder.LSettings.LocalDepartment} (F)",
            PRSettingsHolder.LSettings.StateDepartment,
            $"{PRSettingsHolder.LSettings.StateDepartment} (F)",
            PRSettingsHolder.LSettings.DispatchSWAT
        });
    /// <summary>
    /// Indexes 1 and 3 select the SWAT definition, and indexes 2 and 3 pass true as the second
    /// argument of CopyClothesFromPed; index 0 sets neither.
    /// </summary>
    private readonly AuroraListScrollerItem<string> _spawnPartnerPlayerClothes =
        new(PRSettingsHolder.LSettings.SpawnPartnerPlayerClothes, PRSettingsHolder.LSettings.SpawnPartnerPlayerClothesDescription, new[]
        {
            PRSettingsHolder.LSettings.SpawnPartnerDefault,
            PRSettingsHolder.LSettings.SpawnPartnerIsSwat,
            PRSettingsHolder.LSettings.SpawnPartnerHasMask,
            PRSettingsHolder.LSettings.SpawnPartnerHasMaskAndIsSwat
        });
    /// <summary>
    /// The selected string itself is handed to SpawnK9, so these entries must match what that
    /// method accepts.
    /// </summary>
    private readonly AuroraListScrollerItem<string> _spawnK9Partner =
        new(PRSettingsHolder.LSettings.SpawnK9Partner, PRSettingsHolder.LSettings.SpawnK9PartnerDescription, new[]
        {
            "Chop",
            "Husky",
            "Shepherd",
            "Rottweiler",
            "Retriever"
        });

    /// <summary>
    /// Handlers are attached once here; later opens only add and remove items, so the handlers
    /// never stack.
    /// </summary>
    internal PartnerUnitSubmenu()
    {
        Submenu.SubtitleText = PRSettingsHolder.LSettings.Partners;
        ResetPedBlipColor = BasePolicePed.BlipColor;
        PedManager = new AuroraListScrollerItem<BackupPed>(PRSettingsHolder.LSettings.PartnerUnitManagePartner, PRSettingsHolder.LSettings.PartnerUnitManagePartnerDescription);
        SetupPedManager();
        _spawnPartner.Activated += SpawnPartner_Activated;
        _spawnPartnerPlayerClothes.Activated += SpawnPartnerPlayerClothes_Activated;
        _spawnK9Partner.Activated += SpawnK9Partner_Activated;
    }

    internal void Open()
    {
        // When the general menu requirements fail, nothing is built or shown.
        if (!BasicUI.MenuRequirements())
        {
            return;
        }

        // The partner layout needs a live unit to read peds from; without one, only the spawn
        // options are offered.
        if (PartnerUnit.IsActive)
        {
            OpenWithPartners();

            return;
        }

        OpenWithoutPartners();
    }

    private protected override void OnOpen()
    {
        base.OnOpen();
        // Items are appended in this order on every open, which is why Close clears the submenu
        // afterwards.
        Submenu.AddItems(Dismiss, PedManager, _spawnPartner, _spawnPartnerPlayerClothes);

        // The K9 option is hidden while a K9 partner is available, so at most one K9 can be
        // requested from this layout.
        if (!PartnerUnit.K9Partner.IsAvailableSimple())
        {
            Submenu.AddItem(_spawnK9Partner);
        }

        PedManager.SetItems(Reference.Peds);
        // The picker starts on the partner standing nearest to the player rather than on the first
        // in the list.
        PedManager.SelectedItem = Reference.Peds.GetByShortestDistanceTo(PlayerHelper.MainPlayer);
    }

    /// <summary>
    /// Clearing after closing removes the items added by OnOpen or OpenWithoutPartners, so the next
    /// Open starts from an empty menu and items are not added twice.
    /// </summary>
    private protected override void Close(bool reopenManagerMenu)
    {
        OnClose();
        Submenu.Close();
        Submenu.Clear();

        if (reopenManagerMenu)
        {
            BackupManagerMenu.Instance.Open();
        }
    }

    #region Private method

    /// <summary>
    /// Reference has to be set before OnOpen, because the override reads Reference.Peds to fill the
    /// picker.
    /// </summary>
    private void OpenWithPartners()
    {
        Reference = PartnerUnit.Instance;
        OnOpen();
        Submenu.RefreshIndex();
        Submenu.Open();
        OnShow();
    }

    /// <summary>
    /// Calls the base OnOpen and OnShow directly, skipping this class's OnOpen, which would read
    /// Reference.Peds; this layout therefore works with no partner unit bound.
    /// </summary>
    private void OpenWithoutPartners()
    {
        base.OnOpen();
        Submenu.SubtitleText = PRSettingsHolder.LSettings.Partners;
        Submenu.AddItems(_spawnPartner, _spawnPartnerPlayerClothes, _spawnK9Partner);
        Submenu.RefreshIndex();
        Submenu.Open();
        base.OnShow();
    }

    #endregion

    #region Event/Task handler

    /// <summary>
    /// Runs on a new fiber so the menu can close before the selected partner's own submenu opens.
    /// Police partners get a title such as "Officer Smith" built from the picker's option text, and
    /// the K9 gets the K9 label; any other ped type opens nothing.
    /// </summary>
    private protected override void PedManager_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(() =>
        {
            Close();

            switch (PedManager.SelectedItem)
            {
                case PolicePed policePed:
                    BackupPedSubmenu.PartnerPoliceInstance.Open(policePed, $"{PRSettingsHolder.LSettings.Officer} {PedManager.OptionText}");
                    break;
                case K9Partner:
                    BackupPedSubmenu.PartnerK9Instance.Open((K9Partner)PedManager.SelectedItem, PRSettingsHolder.LSettings.K9);
                    break;
            }
        }, $"{nameof(PartnerUnitSubmenu)}.{nameof(PedManager_Activated)}");
    }

    private void SpawnPartner_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(() =>
        {
            // The cap is checked before Close, so a refusal leaves the menu open and only shows a
            // notification.
            if (!PartnerUnit.CanAddPartner)
            {
                BasicUI.DisplayNotification(PRSettingsHolder.LSettings.Partners, PRSettingsHolder.LSettings.PartnerReachedMaxCount, false);

                return;
            }

            Close();
            BackupVehicleDivision unit;
            // Uses the first free passenger seat of the player's current vehicle; -2 is passed
            // both when the player has no vehicle and when no seat is free.
            int startingSeat = PlayerHelper.CurrentPlayerVehicle.Exists() ? PlayerHelper.CurrentPlayerVehicle.GetFreePassengerSeatIndex() ?? -2 : -2;
            // Turning the player's heading by 180 degrees makes the partner, spawned one unit
            // ahead, face the player.
            var location = new Location(PlayerHelper.MainPlayer.GetOffsetPositionFront(1f), MathHelper.RotateHeading(PlayerHelper.MainPlayer.Heading, 180f));

            // Any index other than 1 to 4, including 0, falls back to LocalPatrol.
            switch (_spawnPartner.Index)
            {
                case 1:
                    unit = BackupDefinitions.GetLocalBackupVariation("LocalFemalePatrol", PlayerHelper.MainPlayer.Position, out _);

                    break;
                case 2:
                    unit = BackupDefinitions.GetLocalBackupVariation("StatePatrol", PlayerHelper.MainPlayer.Position, out _);

                    break;
                case 3:
                    unit = BackupDefinitions.GetLocalBackupVariation("StateFemalePatrol", PlayerHelper.MainPlayer.Position, out _);

                    break;
                case 4:
                    unit = BackupDefinitions.GetLocalBackupVariation("LocalSWAT", PlayerHelper.MainPlayer.Position, out _);

                    break;
                default:
                    unit = BackupDefinitions.GetLocalBackupVariation("LocalPatrol", PlayerHelper.MainPlayer.Position, out _);

                    break;
            }

            var ped = unit.RandomPed().Spawn(location, PlayerHelper.CurrentPlayerVehicle, startingSeat);
            unit.GiveWeaponsToPed(ped);
            // The third argument is true only for the SWAT choice, the same flag the player
            // clothes path passes as isSwat.
            PartnerUnit.AddOrCreate(ped, unit, _spawnPartner.Index == 4);

            // The help text names the new partner by the last name stored in its ped data, for
            // example "Officer Smith".
            BasicUI.DisplayHelpMessage(string.Format(PRSettingsHolder.LSettings.PartnerRecruited, $"{PRSettingsHolder.LSettings.Officer} {ped.GetPedData().Lastname}"));
        }, $"{nameof(PartnerUnitSubmenu)}.{nameof(SpawnPartner_Activated)}");
    }

    private void SpawnPartnerPlayerClothes_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(() =>
        {
            // Copying clothes needs the player to use an MP model; otherwise the request is
            // refused before the partner cap is even checked.
            if (!PlayerHelper.MainPlayer.Model.IsMpModel())
            {
                BasicUI.DisplayNotification(PRSettingsHolder.LSettings.Partners, PRSettingsHolder.LSettings.SpawnPartnerPlayerClothesUnavailable, false);

                return;
            }

            if (!PartnerUnit.CanAddPartner)
            {
                BasicUI.DisplayNotification(PRSettingsHolder.LSettings.Partners, PRSettingsHolder.LSettings.PartnerReachedMaxCount, false);

                return;
            }

            Close();
            // For example, index 3 ("mask and SWAT") gives isSwat true here and true for the mask
            // flag below.
            bool isSwat = _spawnPartnerPlayerClothes.Index is 1 or 3;
            var unit = BackupDefinitions.GetLocalBackupVariation(isSwat ? "LocalSWAT" : "LocalPatrol", PlayerHelper.MainPlayer.Position, out _);
            // The ped reuses the player's model so the copied clothing components fit it.
            var ped = SpawnHelper.SpawnPedSafe(PlayerHelper.MainPlayer.GetOffsetPositionFront(1f), PlayerHelper.MainPlayer.Model, MathHelper.RotateHeading(PlayerHelper.MainPlayer.Heading, 180f));
            ped.CopyClothesFromPed(PlayerHelper.MainPlayer, _spawnPartnerPlayerClothes.Index is 2 or 3);

            // The ped is spawned on foot and warped in only when a free passenger seat exists;
            // otherwise it stays where it was spawned.
            if (PlayerHelper.CurrentPlayerVehicle.Exists() && PlayerHelper.CurrentPlayerVehicle.GetFreePassengerSeatIndex() is int startingSeat)
            {
                ped.WarpIntoVehicle(PlayerHelper.CurrentPlayerVehicle, startingSeat);
            }

            unit.GiveWeaponsToPed(ped);
            PartnerUnit.AddOrCreate(ped, unit, isSwat);

            BasicUI.DisplayHelpMessage(string.Format(PRSettingsHolder.LSettings.PartnerRecruited, $"{PRSettingsHolder.LSettings.Officer} {ped.GetPedData().Lastname}"));
        }, $"{nameof(PartnerUnitSubmenu)}.{nameof(SpawnPartnerPlayerClothes_Activated)}");
    }

    private void SpawnK9Partner_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                // This check repeats the menu-level rule, because OpenWithoutPartners always lists
                // the K9 option.
                if (PartnerUnit.K9Partner.IsAvailableSimple())
                {
                    BasicUI.DisplayNotification(PRSettingsHolder.LSettings.Partners, PRSettingsHolder.LSettings.PartnerK9AlreadyExists, false);

                    return;
                }

                Close();
                var unit = BackupDefinitions.GetLocalBackupVariation("LocalPatrol", PlayerHelper.MainPlayer.Position, out _);
                // Unlike human partners, the K9 keeps the player's heading instead of facing the
                // player.
                var location = new Location(PlayerHelper.MainPlayer.GetOffsetPositionFront(1f), PlayerHelper.MainPlayer.Heading);

                var ped = unit.SpawnK9(location, _spawnK9Partner.SelectedItem, PlayerHelper.CurrentPlayerVehicle);
                PartnerUnit.AddOrCreateK9(ped);

                BasicUI.DisplayHelpMessage(string.Format(PRSettingsHolder.LSettings.PartnerRecruited, PRSettingsHolder.LSettings.K9));
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                // Any other failure while spawning is logged under this handler's name and
                // reported to the player with a generic error notification.
                Logger.LogException(ex, $"{nameof(PartnerUnitSubmenu)}.{nameof(SpawnK9Partner_Activated)}");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(PartnerUnitSubmenu)}.{nameof(SpawnK9Partner_Activated)}");
    }

    #endregion

    #region Utilities

    /// <summary>
    /// The K9 appears in the picker under the K9 label; every other ped uses the base formatting.
    /// </summary>
    private protected override string PedManager_Formatter(BackupPed backupPed)
    {
        if (backupPed is K9Partner)
        {
            return PRSettingsHolder.LSettings.K9;
        }

        return base.PedManager_Formatter(backupPed);
    }
    #endregion
}
