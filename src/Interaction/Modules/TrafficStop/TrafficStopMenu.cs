/*
 * Drives the interaction menu for a traffic stop, whether a vehicle pullover or an on-foot stop,
 * acting on one chosen occupant of the stopped vehicle at a time. Create builds a single instance,
 * and Open is then called for each stop to rebuild the item list and store the vehicle, the driver
 * and the chosen occupant in shared fields. Changing the occupant scroller re-derives which
 * actions are enabled, while a ProcessMenu fiber keeps watching distance and seating and closes
 * the menu when the stop no longer holds. Most actions close the menu, run on their own fiber or
 * through MenuHelper, and pass ReopenCallback so the menu can be opened again afterwards.
 * Dismissal ends in DismissPedOnFoot or LetDriverGo, which detach peds from the pullover or the
 * on-foot stop.
 */
using LSPD_First_Response.Mod.API;
using PolicingRedefined.API;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Natives.Enums;
using PolicingRedefined.Engine.Tasks.Animations;
using static PolicingRedefined.Engine.Tasks.Animations.GeneralAnimations;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Assets.VehicleAttributes;
using PolicingRedefined.Interaction.Managers;
using PolicingRedefined.Interaction.Modules.General;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Interaction.Modules.Resistance;
using PolicingRedefined.Settings;
using Rage;
using RAGENativeUI;
using RAGENativeUI.Elements;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace PolicingRedefined.Interaction.Modules.TrafficStop
{
    /// <summary>
    /// Private constructor plus static Create make this a single shared instance; the static
    /// accessors below return null until Create has run.
    /// </summary>
    internal sealed class TrafficStopMenu
    {
        internal static TrafficStopMenu Instance { get; private set; }

        internal static AuroraMenu? Menu => Instance?._menu;

        internal static Marker? Marker => Instance?._marker;

        internal static Vehicle? SuspectVehicle => Instance?._suspectVehicle;

        internal static Occupant? SelectedSuspect => Instance?._selectedSuspect;

        internal static List<UIMenu>? QuestioningSubmenus => Instance?._questioningSubmenus;

        internal static AuroraMenu? QuestioningMenu => Instance?._questioningMenu;

        /// <summary>
        /// Valid only after Open has set _selectedSuspect; the null-forgiving access throws a
        /// NullReferenceException before that.
        /// </summary>
        private Ped? SelectedPed => _selectedSuspect!.Ped;

        /// <summary>
        /// Height added above the occupant's in-vehicle position so the arrow marker floats over
        /// their head.
        /// </summary>
        private const float OccupantMarkerOffsetZ = 0.4f;

        private GameFiber? _processFiber;
        
        /// <summary>
        /// Squared distance (16 for 4 m, or 36 for 6 m on buses) that ProcessMenu compares against,
        /// which avoids a square root on every tick.
        /// </summary>
        private float _maxDistSqToSuspect;
        private Vehicle? _suspectVehicle;
        /// <summary>
        /// The vehicle's driver as reported by the active pullover or on-foot stop; selection logic
        /// compares against this rather than against the vehicle's current Driver.
        /// </summary>
        private Ped? _suspectDriver;
        private Occupant? _selectedSuspect;
        private PositionMarker? _marker;
        /// <summary>
        /// Set by Open; it chooses between the on-foot stop controller and the pullover API in
        /// every later removal or end-of-stop call.
        /// </summary>
        private bool _isOnFoot;

        /// <summary>
        /// Occupants other than the driver can request only an ID, so request index 0 is the only
        /// value they can reach.
        /// </summary>
        private readonly List<string> _occupantDocuments = new List<string>() 
        { 
            PRSettingsHolder.LSettings.IDDocument
        };

        /// <summary>
        /// Order is meaningful: RequestOccupantInfo_Activated maps index 0 to ID, 1 to licence, 2
        /// to vehicle papers and 3 to everything.
        /// </summary>
        private readonly List<string> _driverDocuments = new List<string>() 
        { 
            PRSettingsHolder.LSettings.IDDocument, 
            PRSettingsHolder.LSettings.DLDocument, 
            PRSettingsHolder.LSettings.Vehicle,
            PRSettingsHolder.LSettings.AllInfo
        };

        /// <summary>
        /// The scroller lists the occupants passed to Open and shows each one by seat name.
        /// </summary>
        private readonly AuroraListScrollerItem<Occupant?> _occupantsScrollerList = new(
            PRSettingsHolder.LSettings.Occupant, PRSettingsHolder.LSettings.OccupantDescription) 
        { 
            Formatter = o => o!.SeatName 
        };

        private readonly AuroraListScrollerItem<string> _requestOccupantInfo = new(
            PRSettingsHolder.LSettings.RequestInformation, 
            PRSettingsHolder.LSettings.RequestInformationDriverDescription);

        private readonly AuroraItem _interactWithOccupant = new(
            PRSettingsHolder.LSettings.SpeakToOccupant, 
            PRSettingsHolder.LSettings.SpeakToOccupantDescription);

        private readonly AuroraItem _askDriverToTurnOffEngine = new(
            PRSettingsHolder.LSettings.AskDriverToTurnOffEngine, 
            PRSettingsHolder.LSettings.AskDriverToTurnOffEngineDescription);

        private readonly AuroraItem _askOccupantToStepOutOfVehicle = new(
            PRSettingsHolder.LSettings.AskOccupantToExitVehicle, 
            PRSettingsHolder.LSettings.AskOccupantToExitVehicleDescription);

        private readonly AuroraListScrollerItem<EDrugCategory> _drugSwab = new(
            PRSettingsHolder.LSettings.DrugSwab, 
            PRSettingsHolder.LSettings.DrugSwabDescription,
            EnumHelper.ToArray<EDrugCategory>());

        private readonly AuroraItem _breathalyzer = new(
            PRSettingsHolder.LSettings.Breathalyzer, 
            PRSettingsHolder.LSettings.BreathalyzerDescription);

        /// <summary>
        /// Its two entries are set in Create: index 0 leaves with the vehicle and index 1 leaves on
        /// foot.
        /// </summary>
        private readonly AuroraListScrollerItem<string> _dismiss = new(
            "~o~" + PRSettingsHolder.LSettings.Dismiss, 
            PRSettingsHolder.LSettings.TrafficStopDismissDescription);

        private readonly AuroraItem _giveCitations = new(
            PRSettingsHolder.LSettings.GiveCitations, 
            PRSettingsHolder.LSettings.GiveCitationsDescription);

        private readonly AuroraItem _useTintReader = new(
            PRSettingsHolder.LSettings.UseTintReader, 
            PRSettingsHolder.LSettings.UseTintReaderDescription);

        private readonly AuroraMenu _menu = new(
            PRSettingsHolder.LSettings.TrafficStopMenu);

        private readonly AuroraMenu _questioningMenu = new(
            PRSettingsHolder.LSettings.Questioning, 
            PRSettingsHolder.LSettings.QuestioningDescription);

        /// <summary>
        /// Populated elsewhere; it is exposed through the static QuestioningSubmenus accessor.
        /// </summary>
        private readonly List<UIMenu> _questioningSubmenus = new();

        /// <summary>
        /// Event handlers are attached once here, since the same item objects are reused across
        /// every Open call.
        /// </summary>
        private TrafficStopMenu()
        {
            Logger.LogDebug("Initialized: " + nameof(TrafficStopMenu) +".");
            _menu.OnMenuClose += Menu_OnMenuClose;
            _occupantsScrollerList.IndexChanged += OccupantsScrollerList_OnIndexChanged;
            _requestOccupantInfo.Activated += RequestOccupantInfo_Activated;
            _askDriverToTurnOffEngine.Activated += AskDriverToTurnOffEngine_Activated;
            _askOccupantToStepOutOfVehicle.Activated += AskOccupantToStepOutOfVehicle_Activated;
            _useTintReader.Activated += UseTintReader_Activated;
            _drugSwab.Activated += DrugSwab_Activated;
            _breathalyzer.Activated += Breathalyzer_Activated;
            _dismiss.Activated += Dismiss_Activated;
            _giveCitations.Activated += GiveCitations_Activated;
            _menu.BindMenuToItem(_questioningMenu, _interactWithOccupant);
            _interactWithOccupant.RightLabel = ">>";
            // The questioning submenus are built on a separate fiber so construction does not wait
            // for them.
            GameFiber.StartNew(TrafficStopQuestioningSubmenu.SetupQuestioningSubmenus);
        }

        /// <summary>
        /// Must be called before Open or before any of the static accessors return anything other
        /// than null.
        /// </summary>
        internal static void Create()
        {
            Instance = new();
            Instance._dismiss.SetItems(PRSettingsHolder.LSettings.WithVehicle, PRSettingsHolder.LSettings.OnFoot);
        }

        /// <summary>
        /// Rebuilds the item list from scratch on every call, so the set of items depends on the
        /// current vehicle type.
        /// </summary>
        internal void Open(Vehicle suspectVehicle, Occupant suspect, List<Occupant?> occupants, bool isOnFoot)
        {
            // If the shared menu requirements fail, no fields change and the previous stop's state
            // stays in place.
            if (!BasicUI.MenuRequirements())
            {
                return;
            }

            _menu.Clear();
            _menu.AddItems(_occupantsScrollerList, _requestOccupantInfo, _interactWithOccupant, _askOccupantToStepOutOfVehicle);

            // Bicycles get neither the engine nor the tint option; bikes, boats and planes keep
            // the engine option but skip the tint reader.
            if (!suspectVehicle.IsBicycle)
            {
                _menu.AddItem(_askDriverToTurnOffEngine);

                if (!suspectVehicle.IsBike && !suspectVehicle.IsBoat && !suspectVehicle.IsPlane)
                {
                    _menu.AddItem(_useTintReader);
                }
            }

            _menu.AddItems(_drugSwab, _breathalyzer, _giveCitations, _dismiss);
            _menu.SubtitleText = isOnFoot ? "PR " + PRSettingsHolder.LSettings.FootTrafficStopMenu : "PR " + PRSettingsHolder.LSettings.TrafficStopMenu;
            _isOnFoot = isOnFoot;
            _suspectVehicle = suspectVehicle;
            // A bus gives 6 m of reach and any other vehicle 4 m, so an officer standing 5 m from
            // a car suspect (25 > 16) has the menu closed by ProcessMenu.
            _maxDistSqToSuspect = suspectVehicle.Model.IsBus ? 6f * 6f : 4f * 4f;
            _suspectDriver = _isOnFoot ? OnFootTrafficStopController.Current!.Driver : TrafficStopController.GetDriver(Functions.GetCurrentPullover())!;
            _selectedSuspect = suspect;
            _occupantsScrollerList.SetItems(occupants);
            _occupantsScrollerList.SelectedItem = suspect;
            // Called by hand with -1 indexes so the old-index clearing is skipped while the
            // enabled states and descriptions are still worked out for the first selection.
            OccupantsScrollerList_OnIndexChanged(_occupantsScrollerList, -1, -1);
            _menu.Open();
            // The watcher fiber starts only after the menu is visible, because its loop exits as
            // soon as _menu.Visible is false.
            _processFiber = GameFiber.StartNew(ProcessMenu);

            if (PRSettingsHolder.ISettings.EnableTrafficStopPedMarkers)
            {
                _marker = PositionMarker.ArrowDown(Marker.GetInVehiclePosition(_selectedSuspect!, OccupantMarkerOffsetZ), Color.DarkOrange, true, true);
                _marker.Draw();
            }

            ObservationManager.DisplayObservation(_suspectVehicle);

            // Window handling applies only to cars that are not buses.
            if (_suspectVehicle.IsCar && !_suspectVehicle.Model.IsBus)
            {
                _suspectVehicle.RollDownWindowBasedOfPlayerSide();
            }
        }

        /// <summary>
        /// Tears down everything Open set up: the look-at, the marker and the watcher fiber.
        /// Vehicle and suspect fields are left in place, so later actions can still read them.
        /// </summary>
        internal void Close()
        {
            _menu.Close();

            if (_selectedSuspect.IsAvailable())
            {
                NativeFunctions.TaskClearLookAt(SelectedPed!);
            }

            _marker?.Delete();
            _marker = null;
            // When Close is called from inside ProcessMenu, this stops the calling fiber itself,
            // and ProcessMenu's ThreadAbortException handler absorbs that.
            _processFiber.AbortSafe();
        }

        /// <summary>
        /// Routes a close from the menu's own navigation through Close, so the look-at, the marker
        /// and the fiber are cleaned up on that path too.
        /// </summary>
        private void Menu_OnMenuClose(UIMenu sender)
        {
            Close();
        }

        /// <summary>
        /// ReopenCallback() is evaluated here, before the action runs, so it captures the vehicle
        /// and occupant selected at the moment of activation.
        /// </summary>
        private void RequestOccupantInfo_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            MenuHelper.BlockAndExecute(nameof(TrafficStopMenu) + ".RequestOccupantInfo", () =>
            {
                // A ped that resists returns before Close, so no documents are shown.
                if (ResistanceController.TryResisting(SelectedPed!))
                {
                    return;
                }

                Close();
                VehicleRuntimeData data = VehicleRuntimeDataController.GetVehicleRuntimeData(_suspectVehicle!);

                // Reads the scroller index from the shared item; occupants can reach only case 0
                // because their list holds a single entry.
                switch (_requestOccupantInfo.Index)
                {
                    default:
                        return;
                    case 0:
                    case 1:
                        bool isId = _requestOccupantInfo.Index == 0;
                        // The handover animation plays only when a prop type is returned, but the
                        // identification display below is attempted either way.
                        EGiveDocumentType? docType = BasicInfo.GetIdOrLicenseAnimPropType(_selectedSuspect!, isId);

                        if (docType != null)
                        {
                            GeneralAnimations.GiveVehicleDocumentationAnimation(_selectedSuspect!, docType.Value);
                        }

                        EGivenIdentification? cachedId = BasicInfo.DisplayAvailableIdentification(_selectedSuspect!, isId);

                        if (cachedId != null)
                        {
                            Functions.SetPedAsIdentified(_selectedSuspect!, true);

                            // The same ID result raises the driver event or the occupant event
                            // depending on whether the selected ped is the stop's recorded driver.
                            if ((Ped)_selectedSuspect! == _suspectDriver)
                            {
                                EventsAPI.InvokeDriverIDGivenEvent(_selectedSuspect!, cachedId.Value);
                            }
                            else
                            {
                                EventsAPI.InvokeOccupantIDGivenEvent(_selectedSuspect!, cachedId.Value);
                            }
                        }
                        
                        break;
                    case 2:
                        // The handover is animated if either registration or insurance can be
                        // produced right now, but both displays are called regardless.
                        if (data.IsVehicleRegistrationAvailableRightNow() || data.IsVehicleInsuranceAvailableRightNow())
                        {
                            GeneralAnimations.GiveVehicleDocumentationAnimation(_selectedSuspect!, EGiveDocumentType.Vehicle);
                        }

                        BasicInfo.DisplayVehicleRegistration(_suspectVehicle!);
                        BasicInfo.DisplayVehicleInsurance(_suspectVehicle!);
                        return;
                    // Full-info request, reachable only from the driver list: vehicle papers take
                    // priority for the animation, and the licence prop is used only when neither
                    // registration nor insurance is available.
                    case 3:

                        if (data.IsVehicleRegistrationAvailableRightNow() || data.IsVehicleInsuranceAvailableRightNow())
                        {
                            GeneralAnimations.GiveVehicleDocumentationAnimation(_selectedSuspect!, EGiveDocumentType.Vehicle);
                        }
                        else
                        {
                            EGiveDocumentType? type = BasicInfo.GetIdOrLicenseAnimPropType(_selectedSuspect!, false);

                            if (type != null)
                            {
                                GeneralAnimations.GiveVehicleDocumentationAnimation(_selectedSuspect!, type.Value);
                            }
                        }

                        EGivenIdentification? id = BasicInfo.DisplayAvailableIdentification(_selectedSuspect!, false);
                        BasicInfo.DisplayVehicleRegistration(_suspectVehicle!);
                        BasicInfo.DisplayVehicleInsurance(_suspectVehicle!);

                        if (id != null)
                        {
                            Functions.SetPedAsIdentified(_selectedSuspect!, true);
                            // Always raises the driver event, because this case exists only in the
                            // driver's document list.
                            EventsAPI.InvokeDriverIDGivenEvent(_selectedSuspect!, id.Value);
                        }
                        
                        break;
                }

                return;

            }, ReopenCallback());
        }

        /// <summary>
        /// Runs on its own fiber and leaves the menu open; the event fires before the resistance
        /// check, so listeners see the request even when the ped then resists.
        /// </summary>
        private void AskDriverToTurnOffEngine_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            GameFiber.StartNew(() =>
            {
                try
                {
                    EventsAPI.InvokeDriverAskedToTurnOffEngineEvent(SelectedPed!, _suspectVehicle!, _isOnFoot);

                    if (ResistanceController.TryResisting(SelectedPed!))
                    {
                        return;
                    }

                    NativeFunctions.SetVehicleEngineOn(_suspectVehicle!, false, false, true);
                    // Disabled after a successful shutdown; OccupantsScrollerList_OnIndexChanged
                    // re-enables it only when the driver is selected and the engine is running
                    // again.
                    _askDriverToTurnOffEngine.Enabled = false;
                }
                catch (ThreadAbortException)
                {
                    // Ignore
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "TrafficStopMenu.cs: " + nameof(AskDriverToTurnOffEngine_Activated));
                    BasicUI.DisplayErrorNotification();
                }

            }, nameof(TrafficStopMenu) + "." + nameof(AskDriverToTurnOffEngine_Activated));
        }

        /// <summary>
        /// The menu is closed first and not reopened here, since the occupant leaves the vehicle
        /// context and becomes a ped stop.
        /// </summary>
        private void AskOccupantToStepOutOfVehicle_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            GameFiber.StartNew(() =>
            {
                try
                {
                    Close();
                    EventsAPI.InvokePedAskedToExitVehicleEvent(SelectedPed!, _suspectVehicle!, _isOnFoot);

                    if (ResistanceController.TryResisting(SelectedPed!))
                    {
                        return;
                    }

                    BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.PedLeavingVehicleInProgress);
                    // Waits at most 5000 ms for the exit task, then hands the ped to the ped-stop
                    // flow whether or not the exit finished.
                    SelectedPed!.Tasks.LeaveVehicle(LeaveVehicleFlags.None).WaitForCompletion(5000);
                    TurnOccupantIntoStoppedPed(SelectedPed!);
                }
                catch (ThreadAbortException)
                {
                    // Ignore
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "TrafficStopMenu.cs: " + nameof(AskOccupantToStepOutOfVehicle_Activated));
                    BasicUI.DisplayErrorNotification();
                }

            }, nameof(TrafficStopMenu) + "." + nameof(AskOccupantToStepOutOfVehicle_Activated));
        }

        private void UseTintReader_Activated(UIMenu sender, UIMenuItem selecteditem)
        {
            MenuHelper.BlockAndExecute(nameof(TrafficStopMenu) + ".UseTintReader", () =>
            {
                Close();
                TintReader.UseTintReader(_suspectVehicle!);

            }, ReopenCallback());
        }

        /// <summary>
        /// Passing true as the last argument tells MenuHelper the suspect task path is in use. The
        /// resistance check comes before Close, so a resisting ped skips the test entirely.
        /// </summary>
        private void DrugSwab_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            MenuHelper.BlockAndExecuteSuspectTask(SelectedPed!, Helper.MainPlayer, nameof(TrafficStopMenu) + ".DrugSwab", () =>
            {
                if (ResistanceController.TryResisting(SelectedPed!))
                {
                    return;
                }

                Close();
                Logger.LogDebug(nameof(PedStopMenu) + ": Performing drug test.");
                PRTaskController.StartPlayerAbortListener(PRSettingsHolder.LSettings.DrugSwabOrBreathalyzerInProgress, null);
                SobrietyTestManager.PerformIntoxicationTestInVehicle(Helper.MainPlayer, SelectedPed!, PedStopController.IsPedArrested(SelectedPed!), false);

                // On-foot stops show a loading message while vehicle stops show a notification;
                // the flag passed to StopPlayerAbortListener differs between the two in the same
                // way.
                if (_isOnFoot)
                {
                    PRTaskController.StopPlayerAbortListener(true);
                    BasicUI.DisplayLoadingMessage(PRSettingsHolder.LSettings.DrugSwabOrBreathalyzerWaiting);
                }
                else
                {
                    PRTaskController.StopPlayerAbortListener(false);
                    BasicUI.DisplayNotification("~y~" + PRSettingsHolder.LSettings.DrugSwab, PRSettingsHolder.LSettings.DrugSwabOrBreathalyzerWaiting);
                }
                
                GameFiber.Wait(3000);

                string text = "";
                // HighDrugType is a flags value, so its set bits are expanded into the individual
                // drugs the ped has taken.
                EDrugType[] drugs = EnumHelper.GetFlags(PedRuntimeDataController.GetPedRuntimeData(SelectedPed!).HighDrugType, false);
                var seenDrugs = DrugIntoxication.DrugsGrouped[_drugSwab.SelectedItem]!;

                foreach (EDrugType drug in seenDrugs)
                {
                    // The failure chance is rolled separately for each drug, so only false
                    // negatives occur: with a category of A and B and a ped on A, a roll that
                    // misses gives A positive and B negative, while a roll that hits reports A as
                    // negative too.
                    string result = !Helper.GetRandomChance(PRSettingsHolder.ISettings.FailedDrugTestChance) && drugs.Contains(drug) ?
                        "~r~" + PRSettingsHolder.LSettings.Positive + "~s~" :
                        "~g~" + PRSettingsHolder.LSettings.Negative + "~s~";

                    text += $"{drug}: {result}~n~";
                }

                BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.DrugSwabOrBreathalyzerFinished);
                Game.DisplayNotification("dia_dealer", "dia_dealer", PRSettingsHolder.LSettings.DrugSwabResults, $"~y~{_drugSwab.SelectedItem}s", text);

            }, ReopenCallback(), true);
        }

        private void Breathalyzer_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            MenuHelper.BlockAndExecuteSuspectTask(SelectedPed!, Helper.MainPlayer, nameof(TrafficStopMenu) + ".Breathalyzer", () =>
            {
                if (ResistanceController.TryResisting(SelectedPed!))
                {
                    return;
                }

                Close();
                Logger.LogDebug(nameof(PedStopMenu) + ": Performing breathalyzer test.");
                PRTaskController.StartPlayerAbortListener(PRSettingsHolder.LSettings.DrugSwabOrBreathalyzerInProgress, null);
                SobrietyTestManager.PerformIntoxicationTestInVehicle(Helper.MainPlayer, SelectedPed!, PedStopController.IsPedArrested(SelectedPed!), true);

                if (_isOnFoot)
                {
                    PRTaskController.StopPlayerAbortListener(true);
                    BasicUI.DisplayLoadingMessage(PRSettingsHolder.LSettings.DrugSwabOrBreathalyzerWaiting);
                }
                else
                {
                    PRTaskController.StopPlayerAbortListener(false);
                    BasicUI.DisplayNotification("~y~" + PRSettingsHolder.LSettings.Breathalyzer, PRSettingsHolder.LSettings.DrugSwabOrBreathalyzerWaiting);
                }

                GameFiber.Wait(3000);
                BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.DrugSwabOrBreathalyzerFinished);

                // A hit on the failure chance replaces the BAC reading with a failure message;
                // there is no way to get a wrong reading.
                if (!Helper.GetRandomChance(PRSettingsHolder.ISettings.FailedAlcoholTestChance))
                {
                    Game.DisplayNotification("dia_hillbilly", "dia_hillbilly", PRSettingsHolder.LSettings.BreathalyzerResult, 
                        $"~y~{PRSettingsHolder.LSettings.BreathalyzerBreathSample}", 
                        $"{PRSettingsHolder.LSettings.BreathalyzerBAC}:" +
                        $"~n~~b~{PedRuntimeDataController.GetPedRuntimeData(SelectedPed!).AlcoholIntoxicationInBAC}%~s~");
                }
                else
                {
                    BasicUI.DisplayNotification("~y~" + PRSettingsHolder.LSettings.Breathalyzer, PRSettingsHolder.LSettings.BreathalyzerFailed);
                }

            }, ReopenCallback(), true);
        }

        /// <summary>
        /// Runs on its own fiber because re-entering the vehicle can block for up to 20 seconds.
        /// </summary>
        private void Dismiss_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            GameFiber.StartNew(() =>
            {
                try
                {
                    // Vehicle and ped are copied to locals because a reopen through Open can
                    // reassign the fields while this fiber is still waiting.
                    Vehicle cachedVeh = _suspectVehicle!;
                    Ped cachedPed = SelectedPed!;
                    Close();

                    // Scrolling is enabled only for a non-driver occupant whose vehicle has no
                    // driver or has that occupant as its driver.
                    if (_dismiss.ScrollingEnabled)
                    {
                        if (_dismiss.Index == 1)
                        {
                            DismissPedOnFoot(cachedPed);
                            return;
                        }

                        // Seat -1 is the driver's seat, so a passenger who chose to leave with the
                        // vehicle first moves into it, and the departure is abandoned if the ped
                        // is lost, the vehicle is gone, or the ped has meanwhile become a stopped
                        // ped.
                        if (cachedPed.SeatIndex != -1)
                        {
                            cachedPed.TaskEnterVehicleSafe(cachedVeh, 20000, -1).WaitForCompletion();

                            if (!cachedPed.IsAvailable() || !cachedVeh.Exists() || PedStopController.IsPedStopped(cachedPed))
                            {
                                return;
                            }
                        }

                        LetDriverGo(cachedPed, true);
                        return;
                    }
                    else
                    {
                        // With scrolling disabled, a non-driver is forced onto index 1 and sent
                        // off on foot; only the recorded driver falls through to leave with the
                        // vehicle.
                        if (cachedPed != _suspectDriver)
                        {
                            DismissPedOnFoot(cachedPed);
                            return;
                        }
                    }

                    // For a pullover, dontWaitForPlayer is false, so the driver waits until the
                    // officer is back in a vehicle; for an on-foot stop the driver leaves at once.
                    LetDriverGo(_suspectDriver!, _isOnFoot);

                }
                catch (ThreadAbortException)
                {
                    // Ignore
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "TrafficStopMenu.cs: " + nameof(Dismiss_Activated));
                    BasicUI.DisplayErrorNotification();
                }

            }, nameof(TrafficStopMenu) + "." + nameof(Dismiss_Activated));
        }

        private void GiveCitations_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            MenuHelper.BlockAndExecute(nameof(TrafficStopMenu) + ".GiveCitations", () =>
            {
                // Citations are stored per ped; with none stored, the menu stays open and only a
                // notice is shown.
                PedRuntimeData data = PedRuntimeDataController.GetPedRuntimeData(SelectedPed!);

                if (data.Citations.Count == 0)
                {
                    BasicUI.DisplayNotification("~b~" + PRSettingsHolder.LSettings.TrafficStopMenu, PRSettingsHolder.LSettings.GiveCitationsFailed);
                    return;
                }

                Close();
                NativeFunctions.TaskTurnToFaceCoord(Helper.MainPlayer, _selectedSuspect!.Position, 1500);
                GameFiber.Wait(1000);
                PoliceAnimations.GiveCitationAnimation(Helper.MainPlayer);
                BasicUI.DisplayNotification("~y~" + PRSettingsHolder.LSettings.Citations, data.Citations.Select(citation => "~s~- " + citation).Join("~n~"));
                // Cleared after being shown so the same citations cannot be handed over twice; the
                // Give Citations item is then disabled on the next selection update.
                data.Citations.Clear();
            }, ReopenCallback());
        }

        /// <summary>
        /// Recomputes every item that depends on who is selected: document list, engine option,
        /// dismiss mode and citation state.
        /// </summary>
        private void OccupantsScrollerList_OnIndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
        {
            // The bounds check skips the clearing step when Open calls this with -1, and it also
            // skips any stale index left over from an earlier occupant list.
            if (oldIndex >= 0 &&
                oldIndex < _occupantsScrollerList.Items.Count)
            {
                Occupant? occupantToClearLookAt = _occupantsScrollerList.Items[oldIndex];

                if (occupantToClearLookAt.IsAvailable())
                {
                    NativeFunctions.TaskClearLookAt(occupantToClearLookAt!.Ped!);
                }
            }

            _selectedSuspect = _occupantsScrollerList.SelectedItem;
            // The newly selected occupant keeps looking at the player without a time limit (-1)
            // until Close or the next selection clears it.
            NativeFunctions.TaskLookAtEntity(SelectedPed!, Helper.MainPlayer, -1, EScriptLookFlag.Default, EScriptLookPriority.Medium);

            if (SelectedPed == _suspectDriver)
            {
                _requestOccupantInfo.Description = PRSettingsHolder.LSettings.RequestInformationDriverDescription;
                _requestOccupantInfo.SetItems(_driverDocuments);
                // The engine option is offered only to the driver and only while the engine runs.
                _askDriverToTurnOffEngine.Enabled = _suspectVehicle!.IsEngineOn;
                // The driver can only leave with the vehicle, so the dismiss scroller is locked on
                // index 0.
                _dismiss.ScrollingEnabled = false;
                _dismiss.Index = 0;
            }
            else
            {
                _requestOccupantInfo.Description = PRSettingsHolder.LSettings.RequestInformation;
                _requestOccupantInfo.SetItems(_occupantDocuments);
                _askDriverToTurnOffEngine.Enabled = false;
                _dismiss.ScrollingEnabled = _suspectVehicle!.Driver == null || _suspectVehicle!.Driver == SelectedPed;

                // A passenger in a vehicle that has some other driver can only be dismissed on
                // foot.
                if (!_dismiss.ScrollingEnabled)
                {
                    _dismiss.Index = 1;
                }
            }

            // The item is highlighted and given its normal description only when the ped has
            // pending citations; otherwise the failure text is shown as its description.
            _giveCitations.Enabled = PedRuntimeDataController.GetPedRuntimeData(SelectedPed!).Citations.Count != 0;
            _giveCitations.Text = _giveCitations.Enabled ? "~y~" + PRSettingsHolder.LSettings.GiveCitations : PRSettingsHolder.LSettings.GiveCitations;
            _giveCitations.Description = _giveCitations.Enabled ? PRSettingsHolder.LSettings.GiveCitationsDescription : PRSettingsHolder.LSettings.GiveCitationsFailed;
        }

        /// <summary>
        /// Polls once per tick while the menu is visible and closes it when the player dies, the
        /// vehicle disappears, the suspect becomes unavailable or the distance limit from Open is
        /// exceeded.
        /// </summary>
        private void ProcessMenu()
        {
            try
            {
                while (_menu.Visible)
                {
                    if (Helper.IsMainPlayerDead ||
                        !_suspectVehicle!.Exists() ||
                        !_selectedSuspect.IsAvailable() ||
                        VectorExtensions.DistanceSquared(Helper.MainPlayer!, _selectedSuspect!) > _maxDistSqToSuspect)
                    {
                        Close();
                        break;
                    }

                    // An occupant who has left the vehicle is passed to the ped-stop flow before
                    // the menu closes.
                    if (SelectedPed!.CurrentVehicle != _suspectVehicle)
                    {
                        TurnOccupantIntoStoppedPed(SelectedPed);
                        Close();
                        break;
                    }

                    // The marker exists only when ped markers are enabled, and it is moved each
                    // tick to follow the occupant.
                    if (_marker != null)
                    {
                        _marker.Position = Marker.GetInVehiclePosition(_selectedSuspect!, OccupantMarkerOffsetZ);
                    }

                    GameFiber.Yield();
                }
            }
            catch (ThreadAbortException)
            {
                // Ignore
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "TrafficStopMenu.cs: " + nameof(ProcessMenu));
                BasicUI.DisplayErrorNotification();
            }
        }

        /// <summary>
        /// The ped is detached from the stop before being set to wander and dismissed.
        /// </summary>
        private void DismissPedOnFoot(Ped ped)
        {
            RemovePedFromTrafficStop(ped);
            BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.PedDismissResult);
            ped.Tasks.Wander();
            ped.Dismiss();
        }

        private void RemovePedFromTrafficStop(Ped ped)
        {
            if (_isOnFoot)
            {
                OnFootTrafficStopController.RemovePedFromCurrent(ped);
                return;
            }

            LSPDFRHelper.RemovePedFromPullover(Functions.GetCurrentPullover(), ped, false);
        }

        /// <summary>
        /// KeepTasks is applied before the participants are removed and the stop is ended, for both
        /// the on-foot stop and the pullover.
        /// </summary>
        private void HandleEndOfTrafficStop()
        {
            if (_isOnFoot)
            {
                TaskExtensions.KeepTasks(OnFootTrafficStopController.Current!.Participants, true);
                OnFootTrafficStopController.ClearCurrentParticipants();
                OnFootTrafficStopController.EndCurrent(true);
                return;
            }

            TaskExtensions.KeepTasks(TrafficStopController.PulloverParticipants, true);
            LSPDFRHelper.RemoveAllPedsFromPullover(Functions.GetCurrentPullover(), TrafficStopController.PulloverParticipants, false);
            Functions.ForceEndCurrentPullover();
        }

        /// <summary>
        /// Runs on a new fiber because it may wait up to 120 seconds for the officer to get back
        /// into a vehicle.
        /// </summary>
        private void LetDriverGo(Ped driver, bool dontWaitForPlayer)
        {
            GameFiber.StartNew(() =>
            {
                Vehicle vehicle = driver.CurrentVehicle!;

                // If the driver has no vehicle, the stop still ends and the ped is simply
                // dismissed.
                if (!vehicle.Exists())
                {
                    HandleEndOfTrafficStop();
                    BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.VehicleDismissResult);
                    driver.Dismiss();
                    return;
                }

                if (!dontWaitForPlayer)
                {
                    BasicUI.DisplayNotification("~b~" + PRSettingsHolder.LSettings.TrafficStop, PRSettingsHolder.LSettings.VehicleLeaveConfirmation);
                    bool shouldContinue = true;

                    // The wait stops without continuing if the player dies, the vehicle or driver
                    // is lost, the menu is reopened on this same vehicle, or the player gets into
                    // the suspect's vehicle; it stops and continues once the player is in any
                    // other vehicle.
                    GameFiber.WaitUntil(() =>
                    {
                        if (Helper.IsMainPlayerDead || !vehicle.Exists() || !driver.IsAvailable())
                        {
                            shouldContinue = false;
                            return true;
                        }

                        if (_menu.Visible && _suspectVehicle == vehicle)
                        {
                            shouldContinue = false;
                            return true;
                        }

                        if (Helper.MainPlayer.CurrentVehicle == vehicle)
                        {
                            shouldContinue = false;
                            return true;
                        }

                        return Helper.MainPlayer.IsInAnyVehicle(false);
                    }, 120000);

                    // Also covers the timeout case, where the player is still not in a vehicle
                    // when the 120-second wait runs out.
                    if (!shouldContinue || Helper.MainPlayer.CurrentVehicle == null)
                    {
                        return;
                    }

                    GameFiber.Wait(1000);
                }

                HandleEndOfTrafficStop();
                BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.VehicleDismissResult);

                // Uses the same car-but-not-bus condition under which Open rolled a window down.
                if (vehicle.IsCar &&
                    !vehicle.Model.IsBus)
                {
                    vehicle.RollWindow(0, false);
                    vehicle.RollWindow(1, false);
                }

                // The engine is started and confirmed on, with one more second of delay, before
                // the cruise task is given, so the vehicle does not try to drive off with its
                // engine off.
                if (!vehicle.IsEngineOn)
                {
                    NativeFunctions.SetVehicleEngineOn(vehicle, true, false, true);
                    GameFiber.WaitUntil(() => vehicle.IsEngineOn);
                    GameFiber.Wait(1000);
                }

                driver.Tasks.CruiseWithVehicle(20f);
                driver.Dismiss();
                vehicle.Dismiss();
            });
        }

        /// <summary>
        /// StopPed runs on its own fiber so callers such as ProcessMenu can go on to Close without
        /// waiting for it.
        /// </summary>
        private static void TurnOccupantIntoStoppedPed(Ped suspect)
        {
            if (!suspect.IsAvailable())
            {
                return;
            }

            GameFiber.StartNew(() => PedStopController.StopPed(suspect, true));
        }

        private static bool IsPlayerOnTrafficStop()
        {
            return Functions.GetCurrentPullover() != null || OnFootTrafficStopController.Current != null;
        }

        private static bool IsPedOnTrafficStop(Ped ped)
        {
            return TrafficStopController.PulloverParticipants.Contains(ped) || OnFootTrafficStopController.DoesCurrentHavePed(ped);
        }

        /// <summary>
        /// Returns null when auto-reopen is disabled. Otherwise it captures the current vehicle,
        /// occupant and mode at creation time, not when the callback later runs.
        /// </summary>
        private Action? ReopenCallback()
        {
            if (!PRSettingsHolder.ISettings.AutoReopenMenus)
            {
                return null;
            }

            Vehicle? vehicle = SuspectVehicle;
            Occupant? occupant = SelectedSuspect;
            bool onFoot = _isOnFoot;

            return new(() =>
            {
                // Reopening is skipped if the menu is already open, the player is dead or seated,
                // the stop has ended, the occupant has left the stop or the vehicle, or the
                // occupant is resisting.
                if (_menu.Visible ||
                    Helper.IsMainPlayerDead ||
                    Helper.MainPlayer!.CurrentVehicle != null ||
                    !IsPlayerOnTrafficStop() ||
                    !vehicle.Exists() ||
                    !occupant.IsAvailable() ||
                    !IsPedOnTrafficStop(occupant!.Ped!) ||
                    !vehicle.Occupants.Contains(occupant.Ped) ||
                    ResistanceController.IsPedResisting(occupant.Ped!))
                {
                    return;
                }

                // The occupant list is rebuilt from the vehicle, and the selected entry is matched
                // by ped so the occupant passed to Open is an object from the new list.
                List<Occupant?> occupants = vehicle.GetVehicleOccupants();
                Occupant occupantToFind = occupant!;
                occupant = occupants.Find(o => o!.Ped == occupantToFind.Ped);

                Open(vehicle!, occupant!, occupants, onFoot);
            });
        }
    }
}
