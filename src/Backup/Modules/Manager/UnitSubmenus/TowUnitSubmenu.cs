/*
 * Adds a single tow-vehicle item to a tow unit's submenu. On activation a fiber asks TowUnit for
 * the nearest vehicle to tow for the unit's TowType. It gives up if none is found or if the one
 * found is the unit's own vehicle. Otherwise it closes the menu, shows a help message, starts a
 * TowVehicle task, and then dismisses the unit to cruise.
 */
using System;
using System.Threading;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Settings;
using Rage;
using RAGENativeUI;
using RAGENativeUI.Elements;

namespace PolicingRedefined.Backup.Modules.Manager.UnitSubmenus
{
    // -------------------------------------------- //
    // TOW UNIT SUBMENU
    // -------------------------------------------- //
    /// <summary>
    /// Represents a submenu for <see cref="Backup.Entities.BackupUnits.TowUnit"/> for the
    /// backup manager menu.
    /// </summary>
    internal sealed class TowUnitSubmenu : BackupUnitSubmenu<TowUnit>
    {
        // ---------------------------------------- //
        // INSTANCE VARIABLES
        // ---------------------------------------- //
        private readonly AuroraItem _towVehicleTask =
            new AuroraItem(PRSettingsHolder.LSettings.TowUnitTowVehicle, PRSettingsHolder.LSettings.TowUnitTowVehicleDescription);

        // ---------------------------------------- //
        // CONSTRUCTORS
        // ---------------------------------------- //
        internal TowUnitSubmenu()
        {
            // The handler is attached once in the constructor, while the item itself is re-added
            // on every open.
            _towVehicleTask.Activated += TowVehicle_Activated;
        }

        // ---------------------------------------- //
        // METHODS
        // ---------------------------------------- //
        private protected override void OnOpen()
        {
            base.OnOpen();

            Submenu.AddItem(_towVehicleTask);
        }

        // ---------------------------------------- //
        // EVENTS
        // ---------------------------------------- //
        private void TowVehicle_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            // The work runs on its own fiber, so the menu event returns at once; aborts are
            // ignored and other errors are logged and shown as a notification.
            GameFiber.StartNew(delegate
            {
                try
                {
                    // If the unit has no vehicle, the null-conditional makes this a comparison
                    // with null; when either test fails the menu stays open and nothing is
                    // started.
                    if (!TowUnit.GetNearestVehicleToTowFromMenu(Reference.TowType, out Vehicle availableVeh) ||
                        availableVeh == Reference.Vehicle?.Entity)
                    {
                        return;
                    }

                    // The menu closes only after a valid target is found, so a failed search
                    // leaves the player in the submenu.
                    Close();
                    BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.TowUnitTowing);

                    Reference.TaskManager.StartTask(new TowVehicle(availableVeh), true, 30000);
                    // DismissAndCruise is called only after StartTask returns, so the unit is
                    // dismissed after the tow task has been handed to it.
                    Reference.DismissAndCruise(false);
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "TowUnitSubmenu.cs: TowVehicle_Activated");
                    BasicUI.DisplayErrorNotification();
                }
            }, "TowUnitSubmenu.TowVehicle_Activated");
        }
    }
}
