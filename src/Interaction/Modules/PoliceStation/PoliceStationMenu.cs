/*
 * Shows a three-choice drop-off menu when the player reaches a jail point with arrested suspects,
 * and passes the chosen action to PoliceStationController. Create must run first, since Instance
 * and Menu stay null until then. Open stores the suspects, jail point, foot entry point and
 * whether the player was in a vehicle, then opens the menu and starts ProcessMenu on its own
 * fiber. ProcessMenu closes the menu as soon as any arrival condition stops holding. Every exit,
 * whether an item, the menu closing or the watcher, goes through Close, which closes the menu and
 * aborts the watcher fiber.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Rage;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Settings;
using RAGENativeUI;
using RAGENativeUI.Elements;

namespace PolicingRedefined.Interaction.Modules.PoliceStation
{
    internal sealed class PoliceStationMenu
    {
        /// <summary>
        /// Compared against DistanceSquared, so the player may stand up to 2 units from the jail
        /// point without a square root being taken.
        /// </summary>
        private const float JailDistSq = 4f; // 2.0f * 2.0f

        /// <summary>
        /// Fiber running ProcessMenu for the current opening; Close aborts it.
        /// </summary>
        private GameFiber _processFiber;
        /// <summary>
        /// Captured at Open time; it decides whether the watcher requires a vehicle or a grab task,
        /// and is passed inverted to the controller calls.
        /// </summary>
        private bool _isInVehicle;

        private Vector3 _currentJail;
        private Vector3 _footJailEntry;

        /// <summary>
        /// Open replaces this with the caller's list reference, so the handlers act on whatever
        /// list was passed in.
        /// </summary>
        private List<StoppedPed> _suspects = new List<StoppedPed>();

        private readonly AuroraItem _bringInSuspect = new AuroraItem(PRSettingsHolder.LSettings.BringSuspectInYourself, PRSettingsHolder.LSettings.BringSuspectInYourselfDescription);
        private readonly AuroraItem _passSuspectToOtherOfficer = new AuroraItem(PRSettingsHolder.LSettings.PassSuspectToAnotherOfficer, PRSettingsHolder.LSettings.PassSuspectToAnotherOfficerDescription);
        private readonly AuroraItem _cancelDropOff = new AuroraItem(PRSettingsHolder.LSettings.CancelDropOff, PRSettingsHolder.LSettings.CancelDropOffDescription);
        private readonly AuroraMenu _menu = new AuroraMenu(PRSettingsHolder.LSettings.PoliceStationMenu);
        
        internal static PoliceStationMenu Instance { get; private set; }
        internal static AuroraMenu Menu => Instance?._menu;

        internal static void Create()
        {
            Instance = new PoliceStationMenu();
        }

        /// <summary>
        /// The items and handlers are registered once, because the single instance is reused for
        /// every opening.
        /// </summary>
        private PoliceStationMenu()
        {
            Logger.LogDebug("Initialized: PoliceStationMenu.");

            _menu.AddItems(_bringInSuspect, _passSuspectToOtherOfficer, _cancelDropOff);

            _menu.OnMenuClose += Menu_OnMenuClose;

            _bringInSuspect.Activated += BringInSuspect_Activated;
            _passSuspectToOtherOfficer.Activated += PassSuspectToOtherOfficer_Activated;
            _cancelDropOff.Activated += CancelDropOff_Activated;
        }

        /// <summary>
        /// A single suspect is wrapped in a one-element list so both overloads share one path.
        /// </summary>
        internal void Open(StoppedPed arrestedPed, Vector3 currentJail, Vector3 footJailEntry)
        {
            Open(new List<StoppedPed> { arrestedPed }, currentJail, footJailEntry);
        }
        
        internal void Open(List<StoppedPed> arrestedPeds, Vector3 currentJail, Vector3 footJailEntry)
        {
            // A call while the menu is already shown is ignored, so the first set of suspects and
            // positions stays in effect.
            if (_menu.Visible)
            {
                return;
            }

            _isInVehicle = Helper.MainPlayer.CurrentVehicle != null;

            _suspects = arrestedPeds;
            _currentJail = currentJail;
            _footJailEntry = footJailEntry;

            _menu.Open();

            // The watcher starts after the menu opens because its loop runs only while the menu is
            // visible; started earlier, it would exit at once.
            _processFiber = GameFiber.StartNew(ProcessMenu);
        }

        private void Close()
        {
            _menu.Close();
            _processFiber.AbortSafe();
        }

        private void Menu_OnMenuClose(UIMenu sender)
        {
            Close();
        }

        private void BringInSuspect_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            // The menu and watcher are shut down before the controller acts, so the watcher cannot
            // close anything partway through the hand-off.
            Close();

            PoliceStationController.TeleportToJail(_suspects, _footJailEntry, !_isInVehicle);
        }

        private void PassSuspectToOtherOfficer_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            Close();

            PoliceStationController.PassSuspectsToStationOfficers(_suspects, _footJailEntry, !_isInVehicle);
        }

        private void CancelDropOff_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            Close();
        }

        private void ProcessMenu()
        {
            try
            {
                while (_menu.Visible)
                {
                    // The menu closes if the player is dead, or no suspect is both available and
                    // arrested (TrueForAll is true on an empty list, so an empty list closes at
                    // once), or the player moves faster than 0.2, has left the vehicle they
                    // arrived in, has stopped grabbing a suspect while on foot, or is more than 2
                    // units from the jail point.
                    if (Helper.IsMainPlayerDead ||
                        _suspects.TrueForAll((s) => !s.IsAvailable() || !s.IsArrested) ||
                        Helper.MainPlayer.Speed > 0.2f ||
                        (_isInVehicle && Helper.MainPlayer.CurrentVehicle == null) ||
                        (!_isInVehicle && PedGrabTask.PlayerInstance == null) ||
                        Helper.MainPlayer.DistanceSquared(_currentJail) > JailDistSq)
                    {
                        Close();
                        break;
                    }

                    GameFiber.Yield();
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                // Any other error is logged and reported to the player instead of ending the fiber
                // silently.
                Logger.LogException(ex, nameof(PoliceStationMenu) + ".cs: " + nameof(ProcessMenu));
                BasicUI.DisplayErrorNotification();
            }
        }
    }
}
