/*
 * Runs the plugin's start-up and shutdown as LSPDFR duty changes. Initialize only subscribes to
 * the duty-state event and to the AppDomain unload event. Going on duty starts a game fiber that
 * brings up backup data, settings, menus, controllers, hooks, item data, loadouts and scripts in a
 * fixed order. Going off duty, or the domain unloading, calls UnloadSystems synchronously to end
 * those same systems and then empty the shared static collections. IsOnDuty holds the last state
 * reported by the duty event.
 */
using System;
using System.IO;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Engine;
using PolicingRedefined.Backup;
using PolicingRedefined.Interaction;
using PolicingRedefined.Backup.Customization;
using PolicingRedefined.Backup.Modules.Dispatch;
using PolicingRedefined.Backup.Modules.Dispatch.APISelectorMenus;
using PolicingRedefined.Backup.Modules.Manager;
using PolicingRedefined.Engine.Core;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Hooking;
using PolicingRedefined.Engine.Network;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Scripting;
using PolicingRedefined.Engine.Sound;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Assets.VehicleAttributes;
using PolicingRedefined.Interaction.Managers;
using PolicingRedefined.Interaction.Modules.VehicleStop;
using PolicingRedefined.Interaction.Modules.General;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Interaction.Modules.PoliceStation;
using PolicingRedefined.Interaction.Modules.Resistance;
using PolicingRedefined.Interaction.Modules.TrafficControl;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using PolicingRedefined.Settings;
using Rage;
using PolicingRedefined.Engine.Utility.Extensions;

namespace PolicingRedefined {
    public class EntryPoint : Plugin {

        /// <summary>
        /// Each duty notification picks one entry through the Random extension, so any of these
        /// three lines can appear.
        /// </summary>
        private static readonly string[] LoadedMessages = new[] { "Be ~y~careful~s~ out there, officer!", "Have a ~g~great~s~ patrol!", "~o~Good luck~s~ out there, officer!" };
        private static readonly string[] UnloadedMessages = new[] { "See you ~y~soon~s~, officer!", "Hope you had a ~g~great~s~ patrol!", "Looks like someone decided to clock out ~y~early~s~..." };

        /// <summary>
        /// It is set before loading or unloading starts, so code running during either phase
        /// already sees the new state.
        /// </summary>
        internal static bool IsOnDuty;

        /// <summary>
        /// No systems load here; nothing starts until LSPDFR reports the player on duty.
        /// </summary>
        public override void Initialize() {
            Functions.OnOnDutyStateChanged += Functions_OnOnDutyStateChanged;
            AppDomain.CurrentDomain.DomainUnload += DomainUnload;

        }

        /// <summary>
        /// Loading runs on its own GameFiber, so this handler returns at once and the notification
        /// can appear before loading has finished. Unloading runs inline on the calling fiber
        /// instead.
        /// </summary>
        private static void Functions_OnOnDutyStateChanged(bool onDuty) {

            IsOnDuty = onDuty;
            if (IsOnDuty) {
                GameFiber.StartNew(LoadSystems);
                BasicUI.DisplayNotification("~b~by PR Team", $"{LoadedMessages.Random()}~n~Version: ~g~{Helper.PluginVersion}", false);
            }
            else {
                UnloadSystems();
                BasicUI.DisplayNotification("~b~by PR Team", $"{UnloadedMessages.Random()}~n~- Nova, Quill and Harbor", false);
            }
        }

        private static void LoadSystems() {

            // Must be first
            if (!BackupDefinitions.Initialize()) {
                // If the definitions fail, everything below is skipped, including settings, menus,
                // controllers and hooks. The on-duty notification has already been shown by then.
                return;
            }

            // Backup info
            BackupUnitNames.Initialize();

            // Settings
            PRSettings.LoadAllSettings();

            // Debug commands
            Game.AddConsoleCommands();

            // Create the menus.
            TrafficStopMenu.Create();
            PedStopMenu.Create();
            VehicleStopMenu.Create();
            GeneralMenu.Create();
            PoliceStationMenu.Create();
            DispatchMenu.Create();
            BackupManagerMenu.Create();
            BackupPedSubmenu.Create();
            BackupUnitSubmenu.Create();
            TowServiceSelector.Create();
            FelonyStopSelector.Create();
            SearchItemsResultFullScreenView.Create();

            // Initializes all menu events.
            MenuController.Initialize();

            // Assets
            PedRuntimeDataController.Initialize();
            VehicleRuntimeDataController.Initialize();

            // Controllers
            InputController.Initialize();
            PedStopController.Initialize();
            VehicleStopController.Initialize();
            TrafficStopController.Initialize();
            AmbientUnderInfluenceController.Initialize();
            AmbientTintController.Initialize();
            PoliceStationController.Initialize();
            ResistanceController.Initialize();
            BackupController.Initialize();
            DispatchController.Initialize();

            // Native Hooks
            NativeEvents.Initialize();

            // This pursuit subscription is undone by ImprovedPit.Clear during unload.
            ImprovedPit.SubscribeToPursuitEvents();

            // Hooks are installed after the controllers exist, and UnloadSystems removes them
            // first.
            LSPDFRHooking.Initialize();
            MemoryHooking.Initialize();

            SearchItem.Initialize();

            PatDownItems.DeserializePatDownItems();
            VehicleSearchItems.DeserializeVehicleSearchItems();
            CustomQuestions.DeserializeQuestions();
            Loadouts.DeserializeLoadouts();

            // This comes after Loadouts.DeserializeLoadouts, so the loadout data has been read
            // before the patrol vehicle weapons are refreshed and the player is equipped.
            LoadoutManager.RefreshPatrolVehicleWeapons();
            LoadoutManager.GivePlayerLoadout(true);

            PickupManager.Initialize();
            PedDamageManager.Initialize();

            ScriptController.Start<FireExtinguisher>();

            // FireExtinguisher always starts, but this script starts only when its own check
            // returns true. ScriptController.StopAll later stops whichever of the two were
            // started.
            if (EntityPersistenceOrCalmPeds.EnableThisScript()) {
                ScriptController.Start<EntityPersistenceOrCalmPeds>();
            }

            PRSoundPlayer.LoadAllSounds();

            // The address comes from settings loaded earlier by PRSettings.LoadAllSettings, and it
            // must be assigned before the check runs.
            UpdateChecker.UpdateAddress = PRSettingsHolder.ISettings.UpdateAddress;
            UpdateChecker.CheckForUpdates();
        }

        /// <summary>
        /// Teardown goes roughly in reverse: hooks first, then menus, data controllers, input and
        /// interaction controllers, and finally tasks, props and audio.
        /// </summary>
        private static void UnloadSystems() {

            // Clear hooks
            LSPDFRHooking.Clear();
            MemoryHooking.Clear();

            //Clear all controllers.
            MenuController.Clear();

            PedRuntimeDataController.Clear();
            VehicleRuntimeDataController.Clear();

            InputController.End();

            PedStopController.Clear();
            VehicleStopController.Clear();
            TrafficStopController.Clear();
            AmbientUnderInfluenceController.Clear();
            AmbientTintController.Clear();
            PoliceStationController.Clear();

            BackupController.End();
            DispatchController.Clear();

            OnFootTrafficStopController.EndCurrent(true);
            PRTaskController.StopAll();
            BackupDefinitions.Clear();
            BackupUnitNames.Clear();
            PropHandler.UnregisterAllProps();
            NativeEvents.Clear();
            ImprovedPit.Clear();

            // These markers can be null; the null-conditional skips Delete rather than throwing.
            TrafficStopMenu.Marker?.Delete();
            PedStopMenu.Marker?.Delete();
            PedStopMenu.SelectedVehicleMarker?.Delete();

            PickupManager.Reset();
            PedDamageManager.Reset();
            TrafficHandler.Stop();
            PedGrabTask.ClearAll();
            StretcherTask.ClearAll();
            // With no player drag in progress, PlayerInstance is null and nothing is stopped.
            DragDeadPedTask.PlayerInstance?.Stop(false);
            SpikeStrips.DeleteAllSpikeStrips();

            PlayerInventory.Clear();
            PRSoundPlayer.Clear();
            DispatchAudio.Clear();

            ScriptController.StopAll();

            // The static collections are emptied last, after every controller that uses them has
            // been cleared.
            ResetCollections();

            Game.HideHelp();
        }

        /// <summary>
        /// Nothing happens here; shutdown is handled by the DomainUnload handler instead.
        /// </summary>
        public override void Finally() {

        }

        /// <summary>
        /// This calls UnloadSystems whatever IsOnDuty holds. If the player already went off duty,
        /// the same clear calls are reached a second time.
        /// </summary>
        private static void DomainUnload(object sender, EventArgs e) {

            UnloadSystems();

            Logger.LogDebug("Plugin unloaded successfully!");
        }

        /// <summary>
        /// Empties static collections owned by other classes, so entries from the finished shift do
        /// not remain when LoadSystems runs again.
        /// </summary>
        private static void ResetCollections() {
            ResistanceController.ResistanceActions.Clear();
            VehicleInventory.Inventory.Clear();
            VehicleStopController.IgnoredVehicles.Clear();
            PursuitHelper.ExcludedPedsFromCustomAttributes.Clear();
            Logger.LogDebug("Clean up completed.");
        }
    }
}
