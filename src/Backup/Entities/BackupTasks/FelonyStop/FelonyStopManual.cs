/*
 * Runs a manual felony stop as one Aurora menu whose items are swapped between a main page, a
 * tactics page and an orders page. Execute fills the main page, opens the menu and starts
 * ProcessMenu on its own fiber; that loop runs each frame while the menu is visible and calls the
 * handler for the current page, which enables or greys out items and moves the highlight markers.
 * Choosing Tactics or Orders stores the chosen officer or suspect and swaps in that page's cached
 * items; closing a sub page reopens the main page through Execute. Arrests and orders run on
 * separate fibers registered with PRTaskController, and the page handlers read that registration
 * to grey out a suspect who is busy. Abort closes the menu, removes it from the pool and unhooks
 * every handler.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using Rage;
using LSPD_First_Response.Mod.API;
using RAGENativeUI;
using RAGENativeUI.Elements;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Backup.Modules.Dispatch;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Settings;

namespace PolicingRedefined.Backup.Entities.BackupTasks.FelonyStop
{
    /// <summary>
    /// Manual felony stop driven by the player through a menu; Suspects, SuspectVehicle,
    /// AllOfficers, Prepare and the base Abort check come from FelonyStopBase.
    /// </summary>
    internal sealed class FelonyStopManual : FelonyStopBase
    {
        /// <summary>
        /// Which item set the shared menu shows; ProcessMenu picks its per-frame handler from this
        /// and Menu_OnClose uses it to decide whether to go back to the main page.
        /// </summary>
        private enum EMenuPage
        {
            Main,
            Tactics,
            Orders
        }
        /// <summary>
        /// Raises the arrow above the ped's AbovePosition so it floats over the head rather than
        /// inside it.
        /// </summary>
        private static readonly Vector3 PedMarkerOffset = new(0f, 0f, 0.3f);
        /// <summary>
        /// Compared directly with DistanceSquared so no square root is needed, e.g. an officer 25 m
        /// from the vehicle gives 625 and can clear it, while 31 m gives 961 and greys the item
        /// out.
        /// </summary>
        private const float ClearVehicleMaxDistSq = 900f; /*30 Meters*/
        /// <summary>
        /// Angle given to IsFacingPed; it decides both the Face item's text and whether the order
        /// turns the suspect away or towards the player.
        /// </summary>
        private const float FaceAngle = 45f;
        private const float VehMarkerOffsetZ = 0.4f;
        /// <summary>
        /// Label for a suspect that SetupPedSeatNames found on no seat.
        /// </summary>
        private const string UnknownSeat = "???";

        private EMenuPage _menuPage = EMenuPage.Main;
        /// <summary>
        /// Fiber running ProcessMenu; CloseMenu aborts it and ShowMenu starts a new one on every
        /// opening.
        /// </summary>
        private Rage.GameFiber _menuProcess;
        /// <summary>
        /// Fiber started by the backup position item; while it is alive the main page is greyed out
        /// except for terminate.
        /// </summary>
        private Rage.GameFiber _achieveBackupPositionTask;
        /// <summary>
        /// Set by the roll down order and not cleared anywhere in this class, so after one use the
        /// roll down item stays disabled for every suspect.
        /// </summary>
        private bool _rolledDownWindows;
        private PositionMarker _officerMarker;
        /// <summary>
        /// Officer captured when the tactics page opens; HandleTacticsPage and both tactic actions
        /// work on this officer, not on the scroller's current selection.
        /// </summary>
        private PolicePed _selectedOfficer;
        private PositionMarker _suspectMarker;
        /// <summary>
        /// Suspect captured when the orders page opens; ExecuteOrder copies it before starting its
        /// fiber.
        /// </summary>
        private Ped _selectedSuspect;
        /// <summary>
        /// True when the player was free aiming as the menu opened; ProcessMenu then keeps
        /// reapplying simulated aiming each frame.
        /// </summary>
        private bool _simulateAiming;
        private bool IsBackupAchievingPosition => _achieveBackupPositionTask is { IsAlive: true };

        /// <summary>
        /// Base subtitle; the tactics and orders pages append the officer name or seat to it.
        /// </summary>
        private readonly string _menuSubtitleText = string.Concat("PR ", PRSettingsHolder.LSettings.FelonyStop);
        private readonly AuroraMenu _menu = new(string.Empty);
        /// <summary>
        /// Yellow text shown while the item is enabled; HandleMainPage falls back to the plain text
        /// when it is disabled.
        /// </summary>
        private readonly string _backupPositionText = $"~y~{PRSettingsHolder.LSettings.FelonyStopMBackupPosition}~s~";
        private readonly AuroraItem _backupPosition = new(string.Empty, PRSettingsHolder.LSettings.FelonyStopMBackupPositionDescription);
        /// <summary>
        /// Lists officers by last name; scrolling stays possible while the item is greyed out so
        /// the player can move off an unavailable officer onto one that can act.
        /// </summary>
        private readonly AuroraListScrollerItem<PolicePed> _tactics = new(
            PRSettingsHolder.LSettings.FelonyStopMTactics,
            PRSettingsHolder.LSettings.FelonyStopMTacticsDescription)
        { ScrollingEnabledWhenDisabled = true, Formatter = DelegateHelper.BackupPedGetLastname };
        /// <summary>
        /// Lists suspects; its formatter is set in the constructor because it reads the instance
        /// field _pedToSeat.
        /// </summary>
        private readonly AuroraListScrollerItem<Ped> _orders = new(
            PRSettingsHolder.LSettings.FelonyStopMOrders,
            PRSettingsHolder.LSettings.FelonyStopMOrdersDescription)
        { ScrollingEnabledWhenDisabled = true };
        private readonly AuroraItem _terminate = new(
            $"~r~{PRSettingsHolder.LSettings.FelonyStopMTerminate}~s~",
            PRSettingsHolder.LSettings.FelonyStopMTerminateDescription);

        /// <summary>
        /// Suspect picker for the arrest tactic; Execute gives it the same suspect list as _orders.
        /// </summary>
        private readonly AuroraListScrollerItem<Ped> _tacticsArrest = new(
            PRSettingsHolder.LSettings.PolicePedArrest,
            PRSettingsHolder.LSettings.FelonyStopMArrestDescription)
        { ScrollingEnabledWhenDisabled = true };
        private readonly AuroraItem _tacticsClearVehicle = new(
            PRSettingsHolder.LSettings.FelonyStopMClearVehicle,
            PRSettingsHolder.LSettings.FelonyStopMClearVehicleDescription);
        private readonly AuroraItem _ordersEngineOff = new(
            PRSettingsHolder.LSettings.FelonyStopMEngineOff,
            PRSettingsHolder.LSettings.FelonyStopMEngineOffDescription);
        private readonly AuroraItem _ordersRollDownWindows = new(
            PRSettingsHolder.LSettings.FelonyStopMRollDownWindows,
            PRSettingsHolder.LSettings.FelonyStopMRollDownWindowsDescription);
        private readonly AuroraItem _ordersExitVehicle = new(
            PRSettingsHolder.LSettings.FelonyStopMExitVehicle,
            PRSettingsHolder.LSettings.FelonyStopMExitVehicleDescription);
        private readonly AuroraItem _ordersLiftShirt = new(
            PRSettingsHolder.LSettings.FelonyStopMLiftShirt,
            PRSettingsHolder.LSettings.FelonyStopMLiftShirtDescription);
        private readonly AuroraItem _ordersTurnInCircle = new(
            PRSettingsHolder.LSettings.FelonyStopMTurnInCircle,
            PRSettingsHolder.LSettings.FelonyStopMLiftShirtDescription);
        private readonly AuroraItem _ordersPutHands = new(
            PRSettingsHolder.LSettings.FelonyStopMPutHandsUp,
            PRSettingsHolder.LSettings.FelonyStopMPutHandsDescription);
        private readonly AuroraItem _ordersFace = new(
            PRSettingsHolder.LSettings.FelonyStopMFaceAway,
            PRSettingsHolder.LSettings.FelonyStopMFaceDescription);
        /// <summary>
        /// The order of these options matters: MenuOrders_Step_Activated maps index 0 to back, 1 to
        /// forward, 2 to left and 3 to right.
        /// </summary>
        private readonly AuroraListScrollerItem<string> _ordersStep = new(
            PRSettingsHolder.LSettings.FelonyStopMStep,
            PRSettingsHolder.LSettings.FelonyStopMStepDescription,
            new[]
            {
                PRSettingsHolder.LSettings.FelonyStopMStepBack,
                PRSettingsHolder.LSettings.FelonyStopMStepForward,
                PRSettingsHolder.LSettings.FelonyStopMStepLeft,
                PRSettingsHolder.LSettings.FelonyStopMStepRight
            });
        private readonly AuroraItem _ordersGround = new(
            PRSettingsHolder.LSettings.FelonyStopMGroundDown,
            PRSettingsHolder.LSettings.FelonyStopMGroundDescription);

        /// <summary>
        /// Seat label per suspect, filled once in the constructor from the vehicle's seats.
        /// </summary>
        private readonly Dictionary<Ped, string> _pedToSeat = new();
        /// <summary>
        /// Item lists for each page; switching pages clears the menu and adds one of these, so the
        /// items and their event handlers are reused rather than rebuilt.
        /// </summary>
        private readonly List<UIMenuItem> _mainPageCache = new();
        private readonly List<UIMenuItem> _tacticsPageCache = new();
        private readonly List<UIMenuItem> _ordersPageCache = new();

        internal FelonyStopManual(List<Ped> suspects, Vehicle suspectVehicle) : base(suspects, suspectVehicle)
        {
            Logger.LogDebug($"Initialized: {nameof(FelonyStopManual)}_Menu.");
            // Seat names must exist before the formatters below are used to draw the suspect
            // scrollers.
            SetupPedSeatNames();

            _menu.SubtitleText = _menuSubtitleText;
            _menu.OnMenuClose += Menu_OnClose;

            // Suspects that are missing from the map show as UnknownSeat rather than throwing.
            Func<Ped, string> seatFormatter = ped => _pedToSeat.TryGetValue(ped, out string seat) ? seat : UnknownSeat;
            _orders.Formatter = seatFormatter;
            _tacticsArrest.Formatter = seatFormatter;

            _backupPosition.Text = _backupPositionText;
            _backupPosition.Activated += Menu_BackupPosition_Activated;

            _tactics.Activated += Menu_Tactics_Activated;
            _orders.Activated += Menu_Orders_Activated;
            _terminate.Activated += Menu_Terminate_Activated;

            _mainPageCache.AddRange(new UIMenuItem[] { _backupPosition, _tactics, _orders, _terminate });

            _tacticsArrest.Activated += MenuTactics_Arrest_Activated;
            _tacticsClearVehicle.Activated += MenuTactics_ClearVehicle_Activated;

            _tacticsPageCache.AddRange(new UIMenuItem[] { _tacticsArrest, _tacticsClearVehicle });

            _ordersEngineOff.Activated += MenuOrders_EngineOff_Activated;
            _ordersRollDownWindows.Activated += MenuOrders_RollDownWindows_Activated;
            _ordersExitVehicle.Activated += MenuOrders_ExitVehicle_Activated;
            _ordersLiftShirt.Activated += MenuOrders_LiftShirt_Activated;
            _ordersTurnInCircle.Activated += MenuOrders_TurnInCircle_Activated;
            _ordersPutHands.Activated += MenuOrders_PutHands_Activated;
            _ordersFace.Activated += MenuOrders_Face_Activated;
            _ordersStep.Activated += MenuOrders_Step_Activated;
            _ordersGround.Activated += MenuOrders_Ground_Activated;

            _ordersPageCache.AddRange(new UIMenuItem[] { _ordersEngineOff, _ordersRollDownWindows, _ordersExitVehicle, _ordersLiftShirt,
                _ordersTurnInCircle, _ordersPutHands, _ordersFace, _ordersStep, _ordersGround });

            // Base preparation runs last, after the menu and every handler are wired.
            Prepare();
        }

        internal override void Execute()
        {
            // Leaves the menu closed when the shared menu requirements fail.
            if (!BasicUI.MenuRequirements())
            {
                return;
            }

            // Every opening starts on the main page, so a sub page never reopens directly.
            _menuPage = EMenuPage.Main;
            _menu.SubtitleText = _menuSubtitleText;
            _menu.Clear();
            _menu.AddItems(_mainPageCache);

            // While backup is moving into position the lists are not refreshed; the menu opens
            // with every item greyed out and the backup item labelled as active.
            if (IsBackupAchievingPosition)
            {
                _backupPosition.RightLabel = PRSettingsHolder.LSettings.Active;
                ShowMenu(false);
                return;
            }

            // Lists are rebuilt on each opening, so dismissed or unavailable officers and suspects
            // that are stopped, being arrested or already in a task drop out.
            _tactics.SetItems(AllOfficers.Where(IsOfficerAvailable).ToList());
            _orders.SetItems(Suspects.Where(CanSuspectBeArrested).ToList());
            // The arrest picker takes the suspect list just set on _orders, so both pickers offer
            // the same suspects.
            _tacticsArrest.SetItems(_orders.Items);

            _backupPosition.RightLabel = string.Empty;
            ShowMenu(true);
        }

        /// <summary>
        /// Does nothing and returns false when the base refuses to abort; otherwise tears down the
        /// menu and its subscriptions.
        /// </summary>
        internal override bool Abort(bool force)
        {
            if (!base.Abort(force))
            {
                return false;
            }

            CloseMenu();
            // Removing the menu from the pool stops it from being drawn or processed once the stop
            // ends.
            MenuController.MenuPool.Remove(_menu);

            _backupPosition.Activated -= Menu_BackupPosition_Activated;
            _tactics.Activated -= Menu_Tactics_Activated;
            _orders.Activated -= Menu_Orders_Activated;
            _terminate.Activated -= Menu_Terminate_Activated;
            _tacticsArrest.Activated -= MenuTactics_Arrest_Activated;
            _tacticsClearVehicle.Activated -= MenuTactics_ClearVehicle_Activated;
            _ordersEngineOff.Activated -= MenuOrders_EngineOff_Activated;
            _ordersRollDownWindows.Activated -= MenuOrders_RollDownWindows_Activated;

            _ordersExitVehicle.Activated -= MenuOrders_ExitVehicle_Activated;
            _ordersLiftShirt.Activated -= MenuOrders_LiftShirt_Activated;
            _ordersTurnInCircle.Activated -= MenuOrders_TurnInCircle_Activated;
            _ordersPutHands.Activated -= MenuOrders_PutHands_Activated;
            _ordersFace.Activated -= MenuOrders_Face_Activated;
            _ordersStep.Activated -= MenuOrders_Step_Activated;
            _ordersGround.Activated -= MenuOrders_Ground_Activated;

            // Also stops a backup positioning run that is still in progress.
            _achieveBackupPositionTask.AbortSafe();
            _achieveBackupPositionTask = null;
            return true;
        }

        #region Task Management
        /// <summary>
        /// Per-frame loop on its own fiber; it ends when the menu is hidden, when no suspect is
        /// available or when the fiber is aborted by CloseMenu.
        /// </summary>
        private void ProcessMenu()
        {
            try
            {
                while (_menu.Visible)
                {
                    // Yields first so each pass runs on a new frame and the game is not blocked.
                    GameFiber.Yield();

                    // With no suspect left available the pullover is force-ended and the loop
                    // exits, leaving the menu to be closed through that path.
                    if (!Suspects.Any(s => s.IsAvailable()))
                    {
                        Functions.ForceEndCurrentPullover();
                        return;
                    }

                    // Opening the menu takes input, so simulated aiming is reapplied each frame to
                    // keep the player's weapon raised.
                    if (_simulateAiming && !Game.LocalPlayer.IsFreeAiming)
                    {
                        NativeFunctions.SetPlayerSimulateAiming(Game.LocalPlayer, true);
                    }

                    switch (_menuPage)
                    {
                        case EMenuPage.Main:
                            HandleMainPage();
                            break;
                        case EMenuPage.Tactics:
                            HandleTacticsPage();
                            break;
                        case EMenuPage.Orders:
                            HandleOrdersPage();
                            break;
                        default:
                            CloseMenu();
                            return;
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Logger.LogException(ex, $"{nameof(FelonyStopManual)}.cs: {nameof(ProcessMenu)}");
                BasicUI.DisplayErrorNotification();
            }
        }
        #endregion

        #region Menu Management
        /// <summary>
        /// Back or close on a sub page returns to the main page by rerunning Execute; closing the
        /// main page leaves the menu shut.
        /// </summary>
        private void Menu_OnClose(UIMenu sender)
        {
            CloseMenu();
            if (_menuPage == EMenuPage.Main)
            {
                return;
            }

            Execute();
        }

        /// <summary>
        /// Keeps the main page in step with game state each frame: item enablement, descriptions
        /// and which marker is shown.
        /// </summary>
        private void HandleMainPage()
        {
            // While backup is positioning, both markers are removed and every item except
            // terminate is greyed out.
            if (IsBackupAchievingPosition)
            {
                DeleteSuspectMarker();
                DeleteOfficerMarker();
                _backupPosition.Text = PRSettingsHolder.LSettings.FelonyStopMBackupPosition;
                ToggleAllItems(false);
                return;
            }

            bool isHighlightingTactics = _menu.CurrentItem == _tactics;
            // Orders counts as highlighted only when it has suspects, since SelectedItem is read
            // below.
            bool isHighlightingOrders = _menu.CurrentItem == _orders && _orders.Items.Count != 0;
            if (!isHighlightingOrders)
            {
                DeleteSuspectMarker();
            }

            if (!isHighlightingTactics)
            {
                DeleteOfficerMarker();
            }

            _backupPosition.Text = _backupPosition.Enabled ? _backupPositionText : PRSettingsHolder.LSettings.FelonyStopMBackupPosition;
            _backupPosition.RightLabel = string.Empty;
            // Tactics is greyed out when no officer is listed or the selected one is dismissed;
            // otherwise the blue marker follows the selected officer and is moved every frame.
            if (isHighlightingTactics)
            {
                if (_tactics.Items.Count == 0 || _tactics.SelectedItem.Status == EPolicePedStatus.Dismiss)
                {
                    _tactics.Enabled = false;
                    _tactics.Description = PRSettingsHolder.LSettings.BackupActionUnavailable;
                    DeleteOfficerMarker();
                    return;
                }

                _tactics.Enabled = true;
                _tactics.Description = PRSettingsHolder.LSettings.FelonyStopMTacticsDescription;
                SetOfficerMarker(_tactics.SelectedItem);
            }
            else if (isHighlightingOrders)
            {
                // A suspect that became unavailable since the list was built greys out Orders and
                // loses the red marker.
                if (!_orders.SelectedItem.IsAvailable())
                {
                    _orders.Enabled = false;
                    _orders.Description = PRSettingsHolder.LSettings.BackupActionUnavailable;
                    DeleteSuspectMarker();
                    return;
                }

                _orders.Enabled = true;
                _orders.Description = PRSettingsHolder.LSettings.FelonyStopMOrdersDescription;
                SetSuspectMarker(_orders.SelectedItem);
            }
        }

        /// <summary>
        /// Runs on a new fiber so AchieveBackupPosition can block, and the fiber is stored so
        /// IsBackupAchievingPosition stays true until it finishes.
        /// </summary>
        private void Menu_BackupPosition_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            _achieveBackupPositionTask = GameFiber.StartNew(() =>
            {
                try
                {
                    // Refuses while backup units are still responding, showing a notification; the
                    // fiber then ends at once.
                    if (DispatchController.RespondingTrafficStopBackup.Count != 0)
                    {
                        BasicUI.DisplayNotification($"~r~{PRSettingsHolder.LSettings.FelonyStop}~s~", PRSettingsHolder.LSettings.FelonyStopManualRespondingUnits);
                        return;
                    }

                    CloseMenu();
                    AchieveBackupPosition(false);
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"{nameof(FelonyStopManual)}.cs: {nameof(Menu_BackupPosition_Activated)}");
                    BasicUI.DisplayErrorNotification();
                }
            }, nameof(Menu_BackupPosition_Activated));
        }

        /// <summary>
        /// Switches the shared menu to the tactics items and fixes the officer the page acts on;
        /// RefreshIndex resets the highlight for the new item set.
        /// </summary>
        private void Menu_Tactics_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            try
            {
                _menuPage = EMenuPage.Tactics;
                _selectedOfficer = _tactics.SelectedItem;
                // OptionText is the officer's last name from the tactics formatter.
                _menu.SubtitleText = _menuSubtitleText + " - " + PRSettingsHolder.LSettings.Officer + " " + _tactics.OptionText;
                _menu.Clear();
                _menu.AddItems(_tacticsPageCache);
                _menu.RefreshIndex();
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Logger.LogException(ex, $"{nameof(FelonyStopManual)}.cs: {nameof(Menu_Tactics_Activated)}");
                BasicUI.DisplayErrorNotification();
            }
        }

        /// <summary>
        /// Switches the shared menu to the order items for the chosen suspect; the subtitle shows
        /// that suspect's seat label.
        /// </summary>
        private void Menu_Orders_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            try
            {
                _menuPage = EMenuPage.Orders;
                _selectedSuspect = _orders.SelectedItem;
                _menu.SubtitleText = _menuSubtitleText + " - " + _orders.OptionText;
                _menu.Clear();
                _menu.AddItems(_ordersPageCache);
                _menu.RefreshIndex();
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Logger.LogException(ex, $"{nameof(FelonyStopManual)}.cs: {nameof(Menu_Orders_Activated)}");
                BasicUI.DisplayErrorNotification();
            }
        }

        /// <summary>
        /// Ends the stop on a separate fiber: shows the finished message, force-aborts this task,
        /// then ends the pullover only if one is still active.
        /// </summary>
        private void Menu_Terminate_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            GameFiber.StartNew(() =>
            {
                try
                {
                    BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.FelonyStopFinished);
                    Abort(true);
                    if (Functions.GetCurrentPullover() != null)
                    {
                        Functions.ForceEndCurrentPullover();
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"{nameof(FelonyStopManual)}.cs: {nameof(Menu_Terminate_Activated)}");
                    BasicUI.DisplayErrorNotification();
                }
            }, nameof(Menu_Terminate_Activated));
        }
        #endregion

        #region Marker Management

        /// <summary>
        /// Creates the blue arrow on first use and afterwards only moves it, so calling this every
        /// frame does not pile up markers.
        /// </summary>
        private void SetOfficerMarker(PolicePed officer)
        {
            var vector = GetPedMarkerPosition(officer.Entity);
            if (_officerMarker == null)
            {
                _officerMarker = PositionMarker.ArrowDown(vector, System.Drawing.Color.Blue);
                _officerMarker.Draw();
                return;
            }

            _officerMarker.Position = vector;
        }

        /// <summary>
        /// Clearing the field lets the next SetOfficerMarker create a fresh marker.
        /// </summary>
        private void DeleteOfficerMarker()
        {
            _officerMarker?.Delete();
            _officerMarker = null;
        }

        /// <summary>
        /// Same create-once-then-move pattern as the officer marker, in red.
        /// </summary>
        private void SetSuspectMarker(Ped suspect)
        {
            Vector3 vector = GetPedMarkerPosition(suspect);
            if (_suspectMarker == null)
            {
                _suspectMarker = PositionMarker.ArrowDown(vector, System.Drawing.Color.Red);
                _suspectMarker.Draw();
                return;
            }

            _suspectMarker.Position = vector;
        }

        private void DeleteSuspectMarker()
        {
            _suspectMarker?.Delete();
            _suspectMarker = null;
        }

        /// <summary>
        /// Maps each suspect to the name of the seat it occupies or last occupied. The loop index
        /// is shifted by one for the seat lookup, so a four-seat model checks seats -1, 0, 1 and 2
        /// while GetVehicleSeatName gets 0 to 3.
        /// </summary>
        private void SetupPedSeatNames()
        {
            for (int i = 0; i < SuspectVehicle.Model.NumberOfSeats; i++)
            {
                int seatId = i - 1;
                Ped currentPed = SuspectVehicle.GetPedOnSeat(seatId);
                if (!currentPed.Exists())
                {
                    // Suspects who already left the vehicle are found through the seat's previous
                    // occupant.
                    currentPed = SuspectVehicle.GetPreviousPedOnSeat(seatId);
                }

                // Only suspects are recorded, and a ped found on more than one seat keeps the
                // first seat checked.
                if (currentPed.Exists() && Suspects.Contains(currentPed) && !_pedToSeat.ContainsKey(currentPed))
                {
                    string seatName = SuspectVehicle.GetVehicleSeatName(i);
                    _pedToSeat[currentPed] = seatName;
                }
            }
        }

        private static Vector3 GetPedMarkerPosition(Ped ped)
        {
            // Peds in or entering a vehicle get a marker placed relative to the vehicle; peds on
            // foot get one above the head.
            return !ped.IsInAnyVehicle(true) ? ped.AbovePosition + PedMarkerOffset : Marker.GetInVehiclePosition(ped, VehMarkerOffsetZ);
        }
        #endregion

        #region Tactics Page
        /// <summary>
        /// When the chosen officer is unavailable, dismissed or still busy with their last task,
        /// every item except terminate is greyed out. Otherwise all items are enabled and then only
        /// the highlighted one is checked and possibly disabled again.
        /// </summary>
        private void HandleTacticsPage()
        {
            if (!IsOfficerAvailable(_selectedOfficer) || _selectedOfficer.TaskManager.IsLastTaskActive)
            {
                ToggleAllItems(false);
                return;
            }

            ToggleAllItems(true);
            if (_menu.CurrentItem == _tacticsArrest)
            {
                // Arrest needs at least one suspect and one that is still arrestable now, not only
                // when the list was built.
                if (_tacticsArrest.Items.Count == 0 || !CanSuspectBeArrested(_tacticsArrest.SelectedItem))
                {
                    _tacticsArrest.Enabled = false;
                    _tacticsArrest.Description = PRSettingsHolder.LSettings.BackupActionUnavailable;
                    return;
                }

                _tacticsArrest.Enabled = true;
                _tacticsArrest.Description = PRSettingsHolder.LSettings.FelonyStopMArrestDescription;
            }
            else if (_menu.CurrentItem == _tacticsClearVehicle)
            {
                // Clear vehicle needs the suspect vehicle to exist and to be within
                // ClearVehicleMaxDistSq of the officer.
                if (!SuspectVehicle.Exists() || SuspectVehicle.DistanceSquared(_selectedOfficer.Entity) > ClearVehicleMaxDistSq)
                {
                    _tacticsClearVehicle.Enabled = false;
                    _tacticsClearVehicle.Description = PRSettingsHolder.LSettings.BackupActionUnavailable;
                    return;
                }

                _tacticsClearVehicle.Enabled = true;
                _tacticsClearVehicle.Description = PRSettingsHolder.LSettings.FelonyStopMClearVehicleDescription;
            }
        }

        /// <summary>
        /// Runs through ExecuteTask, so the suspect is registered as being in a task and drops out
        /// of the orders and arrest checks while it runs.
        /// </summary>
        private void MenuTactics_Arrest_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            ExecuteTask(_tacticsArrest.SelectedItem, () =>
            {
                Ped suspect = _tacticsArrest.SelectedItem;
                // The officer leaves their car first and the suspect leaves theirs second, each
                // waited on; availability is checked again after each wait because either ped can
                // become unavailable meanwhile.
                if (_selectedOfficer.CurrentVehicle.Exists())
                {
                    _selectedOfficer.Entity.Tasks.LeaveVehicle(LeaveVehicleFlags.None).WaitForCompletion();
                    if (!_selectedOfficer.IsAvailable() || !suspect.IsAvailable())
                    {
                        return;
                    }
                }

                if (suspect.CurrentVehicle.Exists())
                {
                    suspect.Tasks.LeaveVehicle(LeaveVehicleFlags.None).WaitForCompletion();
                    if (!_selectedOfficer.IsAvailable() || !suspect.IsAvailable())
                    {
                        return;
                    }
                }

                _selectedOfficer.TaskManager.StartTask(new ArrestSuspect(suspect, false), true);
            }, nameof(MenuTactics_Arrest_Activated));
        }

        /// <summary>
        /// Not registered with PRTaskController because it targets the vehicle rather than one
        /// suspect.
        /// </summary>
        private void MenuTactics_ClearVehicle_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            GameFiber.StartNew(() =>
            {
                try
                {
                    if (_selectedOfficer.CurrentVehicle.Exists())
                    {
                        _selectedOfficer.Entity.Tasks.LeaveVehicle(LeaveVehicleFlags.None).WaitForCompletion();
                        if (!_selectedOfficer.IsAvailable() || !SuspectVehicle.Exists())
                        {
                            return;
                        }
                    }

                    // Even chance of handgun or long gun; the hash is read after equipping so
                    // ClearVehicle gets the weapon actually held.
                    if (Helper.GetRandomChance(50))
                    {
                        _selectedOfficer.EquipHandGun();
                    }
                    else
                    {
                        _selectedOfficer.EquipLongGun();
                    }

                    WeaponHash equippedWeaponHash = _selectedOfficer.Entity.Inventory.EquippedWeapon.Hash;
                    _selectedOfficer.TaskManager.StartTask(new PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks.ClearVehicle(SuspectVehicle, equippedWeaponHash), true);
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"{nameof(FelonyStopManual)}.cs: {nameof(MenuTactics_ClearVehicle_Activated)}");
                    BasicUI.DisplayErrorNotification();
                }
            }, nameof(MenuTactics_ClearVehicle_Activated));
        }

        /// <summary>
        /// Starts the task on a fiber registered for this suspect and the selected officer; the
        /// menu is closed inside the fiber before the task runs.
        /// </summary>
        private void ExecuteTask(Ped suspect, Action task, string source)
        {
            PRTaskController.RegisterSuspectTask(suspect, _selectedOfficer, GameFiber.StartNew(() =>
            {
                try
                {
                    CloseMenu();
                    task.Invoke();
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"{nameof(FelonyStopManual)}.cs: {source}");
                    BasicUI.DisplayErrorNotification();
                }
            }, $"{nameof(FelonyStopManual)}.{source}"));
        }
        #endregion

        #region Orders Page
        /// <summary>
        /// Disables every order for a suspect who is unavailable, stopped, already in a task or
        /// surrendering on the ground; otherwise enables each order from the suspect's current
        /// state.
        /// </summary>
        private void HandleOrdersPage()
        {
            if (!_selectedSuspect.IsAvailable()
                || PedStopController.IsPedStopped(_selectedSuspect)
                || PRTaskController.IsSuspectInTask(_selectedSuspect)
                || _selectedSuspect.IsPedSurrenderingOnGround())
            {
                DeleteSuspectMarker();
                ToggleAllItems(false);
                return;
            }

            SetSuspectMarker(_selectedSuspect);
            // A suspect in a vehicle gets only vehicle orders: engine off and windows need them to
            // be the driver, and engine off also needs the engine running.
            bool isSuspectInVehicle = _selectedSuspect.CurrentVehicle.Exists();
            Vehicle suspectVehicle = isSuspectInVehicle ? _selectedSuspect.CurrentVehicle : null;
            bool isSuspectDriving = isSuspectInVehicle && suspectVehicle.Driver == _selectedSuspect;
            _ordersEngineOff.Enabled = isSuspectDriving && suspectVehicle.IsEngineOn;
            _ordersRollDownWindows.Enabled = isSuspectDriving && !_rolledDownWindows;
            _ordersExitVehicle.Enabled = isSuspectInVehicle;
            if (isSuspectInVehicle)
            {
                _ordersLiftShirt.Enabled = false;
                _ordersTurnInCircle.Enabled = false;
                _ordersPutHands.Enabled = false;
                _ordersFace.Enabled = false;
                _ordersStep.Enabled = false;
                _ordersGround.Enabled = false;
                return;
            }

            // On foot, the toggles depend on posture. For example, a suspect standing with hands
            // up cannot lift the shirt, sees the put hands item read as hands down, and can be
            // told to step.
            bool isOutTask = !PRTaskController.IsSuspectInTask(_selectedSuspect);
            bool isSuspectLiftingShirt = _selectedSuspect.IsLiftingShirt();
            bool hasHandsUp = _selectedSuspect.HasHandsUp();
            bool isOnGround = _selectedSuspect.IsOnGround();

            _ordersLiftShirt.Enabled = isOutTask && !hasHandsUp && !isOnGround;
            _ordersLiftShirt.Text = isSuspectLiftingShirt ? PRSettingsHolder.LSettings.FelonyStopMLiftShirtStop : PRSettingsHolder.LSettings.FelonyStopMLiftShirt;
            _ordersTurnInCircle.Enabled = isOutTask && !isOnGround;
            _ordersPutHands.Enabled = isOutTask && !isSuspectLiftingShirt && !isOnGround;
            _ordersPutHands.Text = hasHandsUp ? PRSettingsHolder.LSettings.FelonyStopMPutHandsDown : PRSettingsHolder.LSettings.FelonyStopMPutHandsUp;
            _ordersFace.Enabled = isOutTask && !isOnGround;
            // The face text is refreshed only while the item is enabled, reading whether the
            // suspect faces the player within FaceAngle.
            if (_ordersFace.Enabled)
            {
                _ordersFace.Text = NativeFunctions.IsFacingPed(_selectedSuspect, Helper.MainPlayer, FaceAngle)
                    ? PRSettingsHolder.LSettings.FelonyStopMFaceAway
                    : PRSettingsHolder.LSettings.FelonyStopMFaceTowardsMe;
            }
            _ordersStep.Enabled = isOutTask && hasHandsUp;
            _ordersGround.Enabled = isOutTask;
            _ordersGround.Text = isOnGround ? PRSettingsHolder.LSettings.FelonyStopMGroundUp : PRSettingsHolder.LSettings.FelonyStopMGroundDown;
        }

        /// <summary>
        /// Runs on the order fiber; the order text is shown as the player's subtitle before the
        /// vehicle engine is switched off.
        /// </summary>
        private void MenuOrders_EngineOff_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            ExecuteOrder((suspect) =>
            {
                DisplayOrder(_ordersEngineOff.Text);
                suspect.CurrentVehicle.IsEngineOn = false;
            }, nameof(MenuOrders_EngineOff_Activated));
        }

        /// <summary>
        /// Sets the flag before rolling the windows so the roll down item greys out on the next
        /// frame.
        /// </summary>
        private void MenuOrders_RollDownWindows_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            ExecuteOrder((suspect) =>
            {
                DisplayOrder(_ordersRollDownWindows.Text);
                _rolledDownWindows = true;
                suspect.CurrentVehicle.RollAllWindows(true);
            }, nameof(MenuOrders_RollDownWindows_Activated));
        }

        /// <summary>
        /// Waits until the suspect has left the vehicle, keeping the suspect registered as in a
        /// task and the orders page greyed out until then.
        /// </summary>
        private void MenuOrders_ExitVehicle_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            ExecuteOrder((suspect) =>
            {
                DisplayOrder(_ordersExitVehicle.Text);
                suspect.Tasks.LeaveVehicle(LeaveVehicleFlags.None).WaitForCompletion();
            }, nameof(MenuOrders_ExitVehicle_Activated));
        }

        /// <summary>
        /// Toggles: a suspect already lifting the shirt has their tasks cleared, otherwise the
        /// suspect starts lifting it.
        /// </summary>
        private void MenuOrders_LiftShirt_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            ExecuteOrder((suspect) =>
            {
                DisplayOrder(_ordersLiftShirt.Text);
                if (suspect.IsLiftingShirt())
                {
                    suspect.Tasks.Clear();
                    return;
                }

                suspect.LiftShirt();
            }, nameof(MenuOrders_LiftShirt_Activated));
        }

        private void MenuOrders_TurnInCircle_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            ExecuteOrder((suspect) =>
            {
                DisplayOrder(_ordersTurnInCircle.Text);
                suspect.TurnInCircle();
            }, nameof(MenuOrders_TurnInCircle_Activated));
        }

        /// <summary>
        /// Toggles: raised hands are lowered by clearing tasks, otherwise the suspect raises them.
        /// </summary>
        private void MenuOrders_PutHands_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            ExecuteOrder((suspect) =>
            {
                DisplayOrder(_ordersPutHands.Text);
                if (suspect.HasHandsUp())
                {
                    suspect.Tasks.Clear();
                    return;
                }

                suspect.HandsUpScripted(4f);
            }, nameof(MenuOrders_PutHands_Activated));
        }

        /// <summary>
        /// Turns away when already facing the player within FaceAngle, otherwise turns towards the
        /// player for 1500 ms.
        /// </summary>
        private void MenuOrders_Face_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            ExecuteOrder((suspect) =>
            {
                DisplayOrder(_ordersFace.Text);
                if (NativeFunctions.IsFacingPed(suspect, Helper.MainPlayer, FaceAngle))
                {
                    suspect.FaceAwayFromPed(Helper.MainPlayer);
                }
                else
                {
                    NativeFunctions.TaskTurnToFaceEntity(suspect, Helper.MainPlayer, 1500);
                }
            }, nameof(MenuOrders_Face_Activated));
        }

        /// <summary>
        /// Step is offered only with hands up, so after a 1.2 s walk animation the animation is
        /// stopped and hands are raised again to restore that posture.
        /// </summary>
        private void MenuOrders_Step_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            ExecuteOrder((suspect) =>
            {
                DisplayOrder($"{_ordersStep.Text} {_ordersStep.OptionText}");
                suspect.Tasks.ClearSecondary();
                switch (_ordersStep.Index)
                {
                    case 0:
                        suspect.WalkBwd();
                        break;
                    case 1:
                        suspect.WalkFwd();
                        break;
                    case 2:
                        suspect.WalkLeft();
                        break;
                    case 3:
                        suspect.WalkRight();
                        break;
                }

                GameFiber.Wait(1200);
                NativeFunctions.StopAnimPlayback(suspect, 0);
                suspect.HandsUpScripted(1000);
            }, nameof(MenuOrders_Step_Activated));
        }

        /// <summary>
        /// Toggles: a suspect on the ground gets up; otherwise tasks are cleared first so the
        /// go-to-ground action is not blocked by a running task.
        /// </summary>
        private void MenuOrders_Ground_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            ExecuteOrder((suspect) =>
            {
                DisplayOrder(_ordersGround.Text);
                if (suspect.IsOnGround())
                {
                    suspect.GetOffGround();
                    return;
                }

                suspect.Tasks.Clear();
                suspect.GetOnGround(true);
            }, nameof(MenuOrders_Ground_Activated));
        }

        /// <summary>
        /// Copies the selected suspect before the fiber starts so a later menu change cannot
        /// redirect the order, and registers the fiber with the player as actor so the orders page
        /// greys out while it runs. Unlike ExecuteTask it leaves the menu open.
        /// </summary>
        private void ExecuteOrder(Action<Ped> action, string location)
        {
            Ped suspect = _selectedSuspect;
            PRTaskController.RegisterSuspectTask(suspect, Helper.MainPlayer, GameFiber.StartNew(() =>
            {
                try
                {
                    // Avoid race condition
                    if (!suspect.IsAvailable())
                    {
                        return;
                    }

                    action.Invoke(suspect);

                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"{nameof(FelonyStopManual)}.cs: {location}");
                    BasicUI.DisplayErrorNotification();
                }
            }, location));
        }

        private static void DisplayOrder(string message)
        {
            Game.DisplaySubtitle($"~b~You~s~: {message}");
        }
        #endregion

        #region Helper Methods
        /// <summary>
        /// Shared teardown for every close path: hides the menu, removes both markers and stops the
        /// ProcessMenu fiber.
        /// </summary>
        private void CloseMenu()
        {
            _menu.Close();
            DeleteOfficerMarker();
            DeleteSuspectMarker();
            _menuProcess.AbortSafe();
        }

        /// <summary>
        /// Item enablement is set after opening: backup position and tactics need active traffic
        /// stop backup, and orders needs at least one suspect. Passing false greys all three out.
        /// </summary>
        private void ShowMenu(bool toggleItems)
        {
            ResumeAiming();
            _menu.RefreshIndex();
            _menu.Open();
            _backupPosition.Enabled = toggleItems && HasTrafficStopBackup;
            _tactics.Enabled = toggleItems && HasTrafficStopBackup;
            _orders.Enabled = toggleItems && _orders.Items.Count != 0;
            _menuProcess = GameFiber.StartNew(ProcessMenu);
        }

        /// <summary>
        /// Terminate is never disabled, so the player can always end the stop.
        /// </summary>
        private void ToggleAllItems(bool toggle)
        {
            foreach (UIMenuItem item in _menu.MenuItems)
            {
                if (item == _terminate)
                {
                    continue;
                }

                item.Enabled = toggle;
            }
        }

        /// <summary>
        /// Records whether the player is free aiming as the menu opens and, if so, starts simulated
        /// aiming so the weapon stays up.
        /// </summary>
        private void ResumeAiming()
        {
            _simulateAiming = Game.LocalPlayer.IsFreeAiming;
            if (!_simulateAiming)
            {
                return;
            }

            NativeFunctions.SetPlayerSimulateAiming(Game.LocalPlayer, true);
        }

        /// <summary>
        /// Used both to build the tactics list and to recheck the chosen officer each frame.
        /// </summary>
        private static bool IsOfficerAvailable(PolicePed officer) => officer.IsAvailable() && officer.Status != EPolicePedStatus.Dismiss;
        /// <summary>
        /// A suspect can be arrested only while available, not in a ped stop, not already being
        /// arrested and not in a registered task.
        /// </summary>
        private static bool CanSuspectBeArrested(Ped ped) => ped.IsAvailable() && !PedStopController.IsPedStopped(ped)
            && !PedStopController.IsPedGettingArrested(ped) && !PRTaskController.IsSuspectInTask(ped);
        /// <summary>
        /// True while at least one traffic stop backup unit is active; it gates the backup position
        /// and tactics items.
        /// </summary>
        private static bool HasTrafficStopBackup => DispatchController.ActiveTrafficStopBackup.Count != 0;
        #endregion
    }
}
