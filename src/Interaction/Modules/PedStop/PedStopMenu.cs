/*
 * Drives the interaction menu shown while a stopped ped is being dealt with on foot. Open decides
 * which actions fit the suspect's current state (leaning on a car, running a command, sitting in a
 * vehicle, cuffed or free) and rebuilds the menu from them. It then starts a per-frame fiber that
 * closes the menu when the player or suspect becomes unusable and keeps the markers and blip in
 * step with the selection. Each item's handler either starts its own fiber or goes through
 * MenuHelper, usually closes the menu first, and may get a callback that reopens it for the same
 * suspect. Close is the single teardown point for the menu, markers, blip and fiber.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.API;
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
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Managers;
using PolicingRedefined.Interaction.Modules.General;
using PolicingRedefined.Interaction.Modules.PedStop.Utils;
using PolicingRedefined.Interaction.Modules.Resistance;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using PolicingRedefined.Settings;
using Rage;
using RAGENativeUI;
using RAGENativeUI.Elements;
using Marker = PolicingRedefined.Engine.Entities.Marker;
using PedExtensions = PolicingRedefined.Engine.Utility.Extensions.PedExtensions;
using TaskExtensions = PolicingRedefined.Engine.Utility.Extensions.TaskExtensions;
using ThreadExtensions = PolicingRedefined.Engine.Utility.Extensions.ThreadExtensions;
using VectorExtensions = PolicingRedefined.Engine.Utility.Extensions.VectorExtensions;
using VehicleExtensions = PolicingRedefined.Engine.Utility.Extensions.VehicleExtensions;
using static PolicingRedefined.Settings.PRSettingsHolder;

namespace PolicingRedefined.Interaction.Modules.PedStop;

/// <summary>
/// One shared instance holds the menu items, the current suspect and the visual markers; every
/// handler reads the suspect from the instance fields rather than from its arguments.
/// </summary>
internal sealed class PedStopMenu
{
    /// <summary>
    /// Set only by Create; it stays null until Create has run.
    /// </summary>
    internal static PedStopMenu Instance { get; private set; }

    /// <summary>
    /// These static accessors return null while Instance is null, so callers outside the class must
    /// allow for that.
    /// </summary>
    internal static AuroraMenu Menu => Instance?._menu;
    internal static Marker Marker => Instance?._marker;
    internal static Marker SelectedVehicleMarker => Instance?._selectedVehicleMarker;
    internal static StoppedPed Suspect => Instance?._suspect;
    internal static List<UIMenu> QuestioningSubmenus => Instance?._questioningSubmenus;
    internal static AuroraMenu QuestioningMenu => Instance?._questioningMenu;

    /// <summary>
    /// Squared distance limit used by ProcessMenu, so 36 means the menu closes once the player is
    /// more than 6 units from the suspect.
    /// </summary>
    private const float MaxPedDistSq = 36f;
    private static readonly Vector3 PedMarkerOffset = new Vector3(0f, 0f, 0.3f);
    /// <summary>
    /// Height offset handed to Marker.GetInVehiclePosition when the suspect sits in a vehicle.
    /// </summary>
    private const float VehMarkerOffsetZ = 0.4f;
    /// <summary>
    /// Offset and scale of the yellow arrow drawn over the patrol vehicle picked in the lean list.
    /// </summary>
    private static readonly Vector3 VehSelectionMarkerOffset = new Vector3(0f, 0f, 0.5f);
    private static readonly Vector3 VehSelectionMarkerScale = new Vector3(0.5f, 0.5f, 0.5f);

    /// <summary>
    /// Fiber running ProcessMenu for the currently open menu; Close aborts it.
    /// </summary>
    private Rage.GameFiber _processFiber;
    /// <summary>
    /// Cached runtime data of the suspect, refreshed on every Open and read through
    /// SuspectRuntimeData.
    /// </summary>
    private PedRuntimeData _suspectRuntimeData;
    private StoppedPed _suspect;

    /// <summary>
    /// Orange arrow over the suspect; it is a PositionMarker when the suspect is in a vehicle and
    /// an EntityMarker otherwise, and ProcessMenu moves only the first kind.
    /// </summary>
    private Marker _marker;
    /// <summary>
    /// Yellow marker and blip over the patrol vehicle currently selected in the lean list; both
    /// exist only while that item is selected and scrollable.
    /// </summary>
    private EntityMarker _selectedVehicleMarker;
    private Blip _selectedVehicleBlip;

    /// <summary>
    /// Fetches the data lazily when the cache is empty; Open already fills it, so this mostly
    /// serves handlers running after a reopen.
    /// </summary>
    private PedRuntimeData SuspectRuntimeData => _suspectRuntimeData ?? (_suspectRuntimeData = _suspect.GetPedData());
    /// <summary>
    /// False when the suspect is no longer available, which lets callers test it without a separate
    /// null check.
    /// </summary>
    private bool IsInVehicle => StoppedPedExtensions.IsAvailable(_suspect) && _suspect.Ped.IsInAnyVehicle(true);

    /// <summary>
    /// Subtitle used by the warning notifications of this menu.
    /// </summary>
    private readonly string _menuNotifSub = $"~b~{LSettings.PedStopMenu}";
    /// <summary>
    /// Maps the localized label shown in the dismiss scroller back to the action, so
    /// DismissPed_Activated can switch on the selected text; every label in the four lists below
    /// has an entry here.
    /// </summary>
    private readonly Dictionary<string, ESelectedDismiss> _selectedDismisses = new()
    {
        [LSettings.WaitInVehicle] = ESelectedDismiss.WaitInVehicle,
        [LSettings.DriveOff] = ESelectedDismiss.DriveOff,
        [LSettings.OnFoot] = ESelectedDismiss.OnFoot,
        [LSettings.Stay] = ESelectedDismiss.Stay,
    };
    /// <summary>
    /// Dismiss choices for a free suspect stopped on foot: only walking away.
    /// </summary>
    private readonly List<string> _onFootDismissItems = new() { LSettings.OnFoot };
    /// <summary>
    /// Dismiss choices for a free suspect who came out of a vehicle.
    /// </summary>
    private readonly List<string> _fromVehicleDismissItems = new()
    {
        LSettings.OnFoot,
        LSettings.DriveOff,
        LSettings.WaitInVehicle,
    };
    /// <summary>
    /// Choices offered when the item acts as uncuff; Stay keeps the suspect stopped after the cuffs
    /// come off.
    /// </summary>
    private readonly List<string> _uncuffDismissItems = new() { LSettings.Stay, LSettings.OnFoot };
    private readonly List<string> _uncuffFromVehicleDismissItems = new()
    {
        LSettings.Stay,
        LSettings.OnFoot,
        LSettings.DriveOff,
        LSettings.WaitInVehicle,
    };
    /// <summary>
    /// Commands for a free suspect; the cuffed list swaps sitting for kneeling.
    /// </summary>
    private readonly List<EActionTask> _commandsItems = new() { EActionTask.Move, EActionTask.Follow, EActionTask.SitDown };
    private readonly List<EActionTask> _commandsCuffedItems = new()
    {
        EActionTask.Move,
        EActionTask.Follow,
        EActionTask.KneelDown,
    };

    /// <summary>
    /// The position in this list is read by index in AskForInformation_Activated, so the order of
    /// the five entries must match the switch there.
    /// </summary>
    private readonly AuroraListScrollerItem<string> _askForInformation = new($"{LSettings.AskFor}:", LSettings.AskForDescription, new[]
    {
        LSettings.IDDocument,
        LSettings.DLDocument,
        LSettings.WeaponPermitDocument,
        LSettings.FishingPermitDocument,
        LSettings.HuntingPermitDocument,
    });
    private readonly AuroraItem _runIdThroughDispatch = new(LSettings.PedRequestDispatchCheck, LSettings.PedRequestDispatchCheckDescription);
    private readonly AuroraItem _questioning = new(LSettings.Questioning, LSettings.QuestioningDescription);
    /// <summary>
    /// Shows commands through ActionTaskFormatter instead of the enum names.
    /// </summary>
    private readonly AuroraListScrollerItem<EActionTask> _commands = new(LSettings.PedCommands, LSettings.PedCommandsDescription)
    {
        Formatter = ActionTaskFormatter,
    };
    /// <summary>
    /// Holds the nearby patrol vehicles found on Open, shown by model name.
    /// </summary>
    private readonly AuroraListScrollerItem<Rage.Vehicle> _vehiclesToLeanAgainst = new(LSettings.PedLeanAgainstVehicle, LSettings.PedLeanAgainstVehicleDescription)
    {
        Formatter = DelegateHelper.VehicleGetModelName,
    };
    private readonly AuroraItem _grabPed = new(LSettings.PedGrab, LSettings.PedGrabDescription);
    private readonly AuroraItem _patDown = new(LSettings.PedPatDown, LSettings.PedPatDownDescription);
    /// <summary>
    /// Index order must match the switch in FieldSobrietyTests_Activated.
    /// </summary>
    private readonly AuroraListScrollerItem<string> _fieldSobrietyTests = new(LSettings.PedFieldSobrietyTests, LSettings.PedFieldSobrietyTestsDescription, new[]
    {
        LSettings.TestHorizontalGaze,
        LSettings.TestWalkAndTurn,
        LSettings.TestOneLegStand,
    })
    {
        // Lets the player keep scrolling while the item is disabled, so a cuffed suspect can
        // scroll back to the first test, which re-enables it.
        ScrollingEnabledWhenDisabled = true,
    };
    /// <summary>
    /// One entry per drug category; the selected category picks the group of drugs checked by the
    /// swab.
    /// </summary>
    private readonly AuroraListScrollerItem<EDrugCategory> _drugSwab = new(LSettings.DrugSwab, LSettings.DrugSwabDescription, EnumHelper.ToArray<EDrugCategory>());
    private readonly AuroraItem _breathalyzer = new(LSettings.Breathalyzer, LSettings.BreathalyzerDescription);
    /// <summary>
    /// Its list and text are filled in HandleMenuItems, where it becomes either a dismiss item or
    /// an uncuff item.
    /// </summary>
    private readonly AuroraListScrollerItem<string> _dismissPed = new($"~o~{LSettings.Dismiss}", LSettings.PedDismissDescription);
    /// <summary>
    /// Index 1 (front) is passed as true to Arrest; index 0 cuffs behind the back.
    /// </summary>
    private readonly AuroraListScrollerItem<string> _arrest = new($"~r~{LSettings.PedArrest}", LSettings.PedArrestDescription, new[]
    {
        LSettings.PedArrestCuffsBack,
        LSettings.PedArrestCuffsFront,
    });
    /// <summary>
    /// The next four items are only added by HandleMenuItems, for a suspect in a vehicle, with
    /// citations, or under arrest.
    /// </summary>
    private readonly AuroraItem _openVehicleDoor = new(LSettings.PedOpenDoor, LSettings.PedOpenDoorDescription);
    private readonly AuroraItem _leaveVehicle = new(LSettings.PedLeaveVehicle, LSettings.PedLeaveVehicleDescription);
    private readonly AuroraItem _giveCitations = new($"~y~{LSettings.GiveCitations}", LSettings.GiveCitationsDescription);
    private readonly AuroraItem _requestPrisonerTransport = new($"~y~{LSettings.RequestPrisonerTransport}", LSettings.RequestPrisonerTransportDescription);

    private readonly AuroraMenu _menu = new(LSettings.PedStopMenu);

    /// <summary>
    /// Submenu bound to the questioning item; its list of submenus is filled by
    /// QuestioningSubmenu.SetupQuestioningSubmenus.
    /// </summary>
    private readonly AuroraMenu _questioningMenu = new(LSettings.Questioning, LSettings.QuestioningDescription);
    private readonly List<UIMenu> _questioningSubmenus = new();

    /// <summary>
    /// Must run before any use of Instance; it seeds the command and dismiss lists with the free,
    /// on-foot choices.
    /// </summary>
    internal static void Create()
    {
        Instance = new PedStopMenu();
        Instance._commands.SetItems(Instance._commandsItems);
        Instance._dismissPed.SetItems(Instance._onFootDismissItems);
    }

    /// <summary>
    /// Wires every handler once; the initial item list is replaced on each Open by HandleMenuItems.
    /// </summary>
    private PedStopMenu()
    {
        Logger.LogDebug($"Initialized: {nameof(PedStopMenu)}.");
        _menu.AddItems(_askForInformation, _runIdThroughDispatch, _questioning, _patDown, _commands, _grabPed, _vehiclesToLeanAgainst,
                       _fieldSobrietyTests, _drugSwab, _breathalyzer, _dismissPed, _arrest, _requestPrisonerTransport);
        // Closing the menu from the UI goes through Close, so markers, blip and fiber are torn
        // down the same way as a close from code.
        _menu.OnMenuClose += Menu_OnMenuClose;
        _vehiclesToLeanAgainst.IndexChanged += VehiclesToLeanAgainst_IndexChanged;
        _fieldSobrietyTests.IndexChanged += FieldSobrietyTests_IndexChanged;
        
        _askForInformation.Activated += AskForInformation_Activated;
        _runIdThroughDispatch.Activated += RunIdThroughDispatch_Activated;
        _patDown.Activated += PatDown_Activated;
        _commands.Activated += Commands_Activated;
        _grabPed.Activated += GrabPed_Activated;
        _vehiclesToLeanAgainst.Activated += VehiclesToLeanAgainst_Activated;
        _fieldSobrietyTests.Activated += FieldSobrietyTests_Activated;
        _drugSwab.Activated += DrugSwab_Activated;
        _breathalyzer.Activated += Breathalyzer_Activated;
        _dismissPed.Activated += DismissPed_Activated;
        _arrest.Activated += Arrest_Activated;
        _openVehicleDoor.Activated += OpenVehicleDoor_Activated;
        _leaveVehicle.Activated += LeaveVehicle_Activated;
        _giveCitations.Activated += GiveCitations_Activated;
        _requestPrisonerTransport.Activated += RequestPrisonerTransport_Activated;

        // Binds the questioning submenu and marks the item with an arrow label; the submenus
        // themselves are built on a separate fiber.
        _menu.BindMenuToItem(_questioningMenu, _questioning);
        _questioning.RightLabel = ">>";
        GameFiber.StartNew(QuestioningSubmenu.SetupQuestioningSubmenus);
    }

    /// <summary>
    /// Moves the existing yellow marker and blip to the newly selected vehicle; when none exist
    /// yet, ProcessMenu creates them.
    /// </summary>
    private void VehiclesToLeanAgainst_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
    {
        if (_selectedVehicleMarker != null)
            _selectedVehicleMarker.Entity = _vehiclesToLeanAgainst.SelectedItem;
        if (_selectedVehicleBlip != null)
            HandleSelectedVehicleBlip();
    }

    /// <summary>
    /// For a cuffed suspect only the first test stays usable; for a free suspect every index is
    /// enabled.
    /// </summary>
    private void FieldSobrietyTests_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
    {
        _fieldSobrietyTests.Enabled = !_suspect.IsArrested || newIndex == 0;
    }

    /// <summary>
    /// Does nothing unless the menu requirements pass and the suspect is available.
    /// </summary>
    internal void Open(StoppedPed suspect)
    {
        if(!BasicUI.MenuRequirements() || !StoppedPedExtensions.IsAvailable(suspect))
            return;

        _suspect = suspect;
        // Refetched so handlers see current data for this suspect, not data cached for a previous
        // one.
        _suspectRuntimeData = _suspect.GetPedData();
        bool hasNearbyPatrolVehicles = true;
        // While leaning, the lean item becomes a stop-leaning item, so the vehicle list is kept as
        // it is and hasNearbyPatrolVehicles stays true to keep that item usable.
        if (!suspect.LeanVeh.IsLeaning)
        {
            Rage.Vehicle[] nearbyPatrolVehicles = PatrolVehicle.GetNearbyPatrolVehicles(true, true);
            _vehiclesToLeanAgainst.SetItems(nearbyPatrolVehicles);
            hasNearbyPatrolVehicles = nearbyPatrolVehicles.Length > 0;
        }
        // HandleMenuItems returns false only in the leaning case, where it has already enabled the
        // two items it added.
        if (HandleMenuItems())
            EnableAllItems();
        // Dispatch checks need an identified ped; ProcessMenu keeps this state current afterwards.
        _runIdThroughDispatch.Enabled = Functions.HasPedBeenIdentified(suspect);
        // With no patrol vehicles nearby the lean item is added but greyed out and cannot scroll.
        _vehiclesToLeanAgainst.Enabled = hasNearbyPatrolVehicles;
        _vehiclesToLeanAgainst.ScrollingEnabled = hasNearbyPatrolVehicles;

        _menu.Open();
        // Runs after the enabling above, since that just set the lean item's scrolling back on;
        // this restores the disabled scrolling that a leaning suspect or running command requires.
        HandleMenuItemsPostVisible();

        _processFiber = GameFiber.StartNew(ProcessMenu, $"{nameof(PedStopMenu)}.{nameof(ProcessMenu)}");
        ObservationManager.DisplayObservation(suspect);
        // The orange marker is optional; with markers off, Close and ProcessMenu find _marker
        // null.
        if (!PRSettingsHolder.ISettings.EnableStoppedPedMarkers)
            return;

        // A suspect in a vehicle gets a fixed-position marker that ProcessMenu moves each frame;
        // on foot the marker follows the ped with a small upward offset.
        _marker = IsInVehicle ? PositionMarker.ArrowDown(Marker.GetInVehiclePosition(suspect, VehMarkerOffsetZ), Color.DarkOrange)
                              : EntityMarker.ArrowDown(suspect, Color.DarkOrange, addOffset: PedMarkerOffset);
        _marker.Draw();
    }

    /// <summary>
    /// Safe to call repeatedly: each marker is deleted only if present and then cleared to null.
    /// </summary>
    internal void Close()
    {
        _menu.Close();

        _marker?.Delete();
        _marker = null;

        _selectedVehicleMarker?.Delete();
        _selectedVehicleMarker = null;

        // Passing true only deletes the blip and leaves the field null.
        HandleSelectedVehicleBlip(true);

        ThreadExtensions.AbortSafe(_processFiber);
    }

    private void Menu_OnMenuClose(UIMenu sender)
    {
        Close();
    }

    /// <summary>
    /// Runs on its own fiber; a resisting suspect ends the action before the menu closes.
    /// </summary>
    private void AskForInformation_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                if(ResistanceController.TryResisting(_suspect))
                    return;
                
                Close();
                // Shortcuts stay blocked while the document screens are shown and are released in
                // finally on every exit path.
                Helper.BlockShortcuts = true;
                bool identified = true;
                switch (_askForInformation.Index)
                {
                    // Index 0 passes true as the valid flag and index 1 passes false; a cuffed
                    // suspect skips the hand-over animation.
                    case 0 or 1:
                        bool valid = _askForInformation.Index == 0;
                        if(!_suspect.IsArrested)
                            GeneralAnimations.GiveValidIdentificationAnimation(_suspect, valid);
                        EGivenIdentification? gid = BasicInfo.DisplayAvailableIdentification(_suspect, valid);
                        if (gid.HasValue)
                            EventsAPI.InvokeIDGivenEvent(_suspect, gid.Value);
                        else
                            identified = false;
                        break;
                    case 2:
                        BasicInfo.DisplayWeaponPermit(SuspectRuntimeData.Record, !_suspect.IsArrested);
                        break;
                    case 3:
                        BasicInfo.DisplayFishingPermit(SuspectRuntimeData.Record, !_suspect.IsArrested);
                        break;
                    case 4:
                        BasicInfo.DisplayHuntingPermit(SuspectRuntimeData.Record, !_suspect.IsArrested);
                        break;
                }

                // The permit cases leave identified true, so any of them also marks the ped as
                // identified.
                if (identified)
                    Functions.SetPedAsIdentified(_suspect, true);
            }
            catch(ThreadAbortException) { }
            catch (Exception e)
            {
                Logger.LogException(e, "PedStopMenu.cs: AskForInformation_Activated");
                BasicUI.DisplayErrorNotification();
            }
            finally
            {
                Helper.BlockShortcuts = false;
            }
        }, $"{nameof(PedStopMenu)}.{nameof(AskForInformation_Activated)}");
    }

    /// <summary>
    /// Keeps the menu open while the check runs; ProcessMenu greys the item out while any dispatch
    /// check is running.
    /// </summary>
    private void RunIdThroughDispatch_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                // A suspect already tagged uncooperative skips the resistance roll here.
                if (!ResistanceController.HasTypeOfResistanceAction(_suspect, EResistanceAction.Uncooperative)
                && ResistanceController.TryResisting(_suspect, true))
                    return;
                
                Helper.BlockShortcuts = true;
                BasicInfo.RunPedThroughDispatch(_suspect, true, true);
            }
            catch(ThreadAbortException) { }
            catch (Exception e)
            {
                Logger.LogException(e, "PedStopMenu.cs: RunIdThroughDispatch_Activated");
                BasicUI.DisplayErrorNotification();
            }
            finally
            {
                Helper.BlockShortcuts = false;
            }
        }, $"{nameof(PedStopMenu)}.{nameof(RunIdThroughDispatch_Activated)}");
    }

    /// <summary>
    /// The callback from ReopenCallback is handed to MenuHelper along with the search; it is null
    /// when automatic reopening is off.
    /// </summary>
    private void PatDown_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        MenuHelper.BlockAndExecuteSuspectTask(_suspect, Helper.MainPlayer, "PedStopMenu.PatDown", () =>
        {
            // A cuffed suspect is searched without a resistance roll.
            if (!_suspect.IsArrested && ResistanceController.TryResisting(_suspect))
                return;
            
            Close();
            EntitySearchManager.PerformPedSearch(Helper.MainPlayer, _suspect);
            // Short pause after the search before turning the suspect back toward the player.
            GameFiber.Wait(1000);
            NativeFunctions.TaskTurnToFaceEntity(_suspect.Ped, Helper.MainPlayer, 1500);
        }, ReopenCallback());
    }

    /// <summary>
    /// When the suspect is already carrying out a command, the item works as a stop button
    /// regardless of the selected entry.
    /// </summary>
    private void Commands_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                Helper.BlockShortcuts = true;
                // Stopping a running task skips the resistance roll entirely.
                if (_suspect.ActiveActionTask != null)
                {
                    Close();
                    _suspect.StopAnyAction(true);
                    NativeFunctions.TaskTurnToFaceEntity(_suspect.Ped, Helper.MainPlayer, 1500);
                    Helper.BlockShortcuts = false;
                    return;
                }
                
                if (ResistanceController.TryResisting(_suspect))
                {
                    Helper.BlockShortcuts = false;
                    return;
                }

                // Move leaves the menu open and points at the target only when a non-zero location
                // was returned; the other commands close it first.
                switch (_commands.SelectedItem)
                {
                    case EActionTask.Move:
                        _suspect.MoveToPosition(out Location location);
                        if (location != null && location.Position != Vector3.Zero)
                            GeneralAnimations.PointAtCoordinates(Helper.MainPlayer, location, 3000);
                        break;
                    case EActionTask.Follow:
                        Close();
                        _suspect.Follow();
                        break;
                    case EActionTask.SitDown:
                        Close();
                        _suspect.SitDown(true, true);
                        break;
                    case EActionTask.KneelDown:
                        Close();
                        _suspect.KneelDown(true);
                        break;
                }
            }
            catch(ThreadAbortException) { }
            catch (Exception e)
            {
                Logger.LogException(e, "PedStopMenu.cs: Commands_Activated");
                BasicUI.DisplayErrorNotification();
            }
            finally
            {
                Helper.BlockShortcuts = false;
            }
        }, $"{nameof(PedStopMenu)}.{nameof(Commands_Activated)}");
    }

    /// <summary>
    /// Grabbing takes three steps: the suspect stands still facing away, the player walks behind
    /// them, then a PedGrabTask takes over.
    /// </summary>
    private void GrabPed_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        MenuHelper.BlockAndExecuteSuspectTask(_suspect, Helper.MainPlayer, "PedStopMenu.GrabPed", () =>
        {
            if (!_suspect.IsArrested && ResistanceController.TryResisting(_suspect))
                return;

            Close();
            Rage.Ped ped = _suspect.Ped;
            // Evasive diving is turned off for the walk-up and turned back on only once the grab
            // task starts.
            NativeFunctions.SetCanEvasiveDive(ped, false);
            ped.Tasks.StandStill(-1);

            PRTaskController.StartPlayerAbortListener($"{LSettings.PedGrabbing}");
            SimplePedTasks.FaceAwayFromPed(ped, Helper.MainPlayer);
            // Gives the ped time to turn away; the ped is rechecked afterwards because it may have
            // been removed meanwhile.
            GameFiber.Wait(1500);

            if (!PedExtensions.IsAvailable(ped))
                return;

            // Unit vector from the ped's centre toward its rear.
            Vector3 backwards = (ped.RearPosition - ped.Position).ToNormalized();
            // The approach point is 1 unit behind the left upper arm for a cuffed suspect and 0.5
            // units for a free one.
            float offset = _suspect.IsArrested ? 1f : 0.5f;
            Vector3 predictedPos = ped.GetBonePosition(PedBoneId.LeftUpperArm) + (backwards * offset); 
            // The player walks there at speed 1 and stops within 0.5 units, waiting at most 15000
            // ms.
            Helper.MainPlayer.Tasks.FollowNavigationMeshToPosition(predictedPos, ped.Heading, 1f, 0.5f).WaitForCompletion(15000);
            PRTaskController.StopPlayerAbortListener();

            if (!PedExtensions.IsAvailable(ped))
                return;

            PedGrabTask.PlayerInstance = new PedGrabTask(Helper.MainPlayer, ped);
            PedGrabTask.PlayerInstance.Start();
            NativeFunctions.SetCanEvasiveDive(ped, true);
        });
    }

    /// <summary>
    /// ScrollingEnabled decides the action: Open and HandleMenuItemsPostVisible turn scrolling off
    /// while the suspect leans, so a disabled scroller means stop leaning.
    /// </summary>
    private void VehiclesToLeanAgainst_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                Close();
                // Only starting to lean calls for a resistance roll; stopping does not.
                if (_vehiclesToLeanAgainst.ScrollingEnabled)
                {
                    if(ResistanceController.TryResisting(_suspect))
                        return;
                    _suspect.LeanVeh.LeanAgainstPatrolVehicle(_vehiclesToLeanAgainst.SelectedItem);
                }
                else
                {
                    _suspect.LeanVeh.StopLeaningAgainstPatrolVehicle();
                    NativeFunctions.TaskTurnToFaceEntity(_suspect.Ped, Helper.MainPlayer, 1500);
                }
            }
            catch(ThreadAbortException) { }
            catch(Exception e)
            {
                Logger.LogException(e, "PedStopMenu.cs: VehiclesToLeanAgainst_Activated");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(PedStopMenu)}.{nameof(VehiclesToLeanAgainst_Activated)}");
    }

    /// <summary>
    /// Closes only after the resistance roll, so a resisting suspect leaves the menu untouched.
    /// </summary>
    private void FieldSobrietyTests_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        MenuHelper.BlockAndExecuteSuspectTask(_suspect, Helper.MainPlayer, "PedStopMenu.FieldSobrietyTest",
        () =>
        {
            if(ResistanceController.TryResisting(_suspect))
                return;
            
            Close();
            // Index order follows the list given to _fieldSobrietyTests.
            switch (_fieldSobrietyTests.Index)
            {
                case 0:
                    SobrietyTestManager.PerformHorizontalGaze(_suspect);
                    break;
                case 1:
                    SobrietyTestManager.PerformWalkAndTurn(_suspect);
                    break;
                case 2:
                    SobrietyTestManager.PerformOneLegStand(_suspect);
                    break;
            }
        });
    }

    /// <summary>
    /// The test animation is followed by a fixed 3000 ms wait before the results come up.
    /// </summary>
    private void DrugSwab_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        MenuHelper.BlockAndExecuteSuspectTask(_suspect, Helper.MainPlayer, "PedStopMenu.DrugSwab", () =>
        {
            if(ResistanceController.TryResisting(_suspect))
                return;
            
            Close();
            
            Logger.LogDebug($"{nameof(PedStopMenu)}: Performing drug test.");

            PRTaskController.StartPlayerAbortListener($"{LSettings.DrugSwabOrBreathalyzerInProgress}");
            if (!IsInVehicle)
                SobrietyTestManager.PerformIntoxicationTest(Helper.MainPlayer, _suspect, false);
            else
                SobrietyTestManager.PerformIntoxicationTestInVehicle(Helper.MainPlayer, _suspect, _suspect.IsArrested, false);
            PRTaskController.StopPlayerAbortListener();
            
            BasicUI.DisplayLoadingMessage($"{LSettings.DrugSwabOrBreathalyzerWaiting}");
            GameFiber.Wait(3000);

            // Builds one line per drug of the chosen category, each ending in a line break.
            string description = "";
            EDrugType[] suspectDrugs = EnumHelper.GetFlags(SuspectRuntimeData.HighDrugType);
            // Looked up by the selected category; a category absent from DrugsGrouped would throw
            // here.
            List<EDrugType> drugs = DrugIntoxication.DrugsGrouped[_drugSwab.SelectedItem];
            foreach (EDrugType d in drugs)
            {
                // Each drug is rolled separately: it reads positive only if the suspect's flags
                // contain it and the failed-test roll misses. For example, with two drugs in the
                // group and a suspect flagged for one, that one is positive unless its roll hits,
                // and the other is always negative.
                string result = !Helper.GetRandomChance(PRSettingsHolder.ISettings.FailedDrugTestChance) && suspectDrugs.Contains(d) ? $"~r~{LSettings.Positive}~s~"
                                                                                                                                     : $"~g~{LSettings.Negative}~s~";
                description += $"{d}: {result}~n~";
            }
                
            BasicUI.DisplayHelpMessage($"{LSettings.DrugSwabOrBreathalyzerFinished}");
            Game.DisplayNotification("dia_dealer", "dia_dealer", $"{LSettings.DrugSwabResults}",
                                     $"~y~{_drugSwab.SelectedItem}s", description);
        }, ReopenCallback());
    }

    /// <summary>
    /// Same steps as the drug swab, with the alcohol flag set to true.
    /// </summary>
    private void Breathalyzer_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        MenuHelper.BlockAndExecuteSuspectTask(_suspect, Helper.MainPlayer, "PedStopMenu.Breathalyzer", () =>
        {
            if(ResistanceController.TryResisting(_suspect))
                return;
            
            Close();
            
            Logger.LogDebug($"{nameof(PedStopMenu)}: Performing breathalyzer test.");

            PRTaskController.StartPlayerAbortListener($"{LSettings.DrugSwabOrBreathalyzerInProgress}");
            if(!IsInVehicle)
                SobrietyTestManager.PerformIntoxicationTest(Helper.MainPlayer, _suspect, true);
            else
                SobrietyTestManager.PerformIntoxicationTestInVehicle(Helper.MainPlayer, _suspect, _suspect.IsArrested, true);
            PRTaskController.StopPlayerAbortListener();
            
            BasicUI.DisplayLoadingMessage($"{LSettings.DrugSwabOrBreathalyzerWaiting}");
            GameFiber.Wait(3000);
                
            BasicUI.DisplayHelpMessage($"{LSettings.DrugSwabOrBreathalyzerFinished}");
            // When the failed-test chance hits, only a failure notice is shown and the BAC stays
            // hidden.
            if(!Helper.GetRandomChance(PRSettingsHolder.ISettings.FailedAlcoholTestChance))
                Game.DisplayNotification("dia_hillbilly", "dia_hillbilly", $"{LSettings.BreathalyzerResult}",
                                         $"~y~{LSettings.BreathalyzerBreathSample}",
                                         $"{LSettings.BreathalyzerBAC}:~n~~b~{SuspectRuntimeData.AlcoholIntoxicationInBAC}%~s~");
            else
                BasicUI.DisplayNotification($"~y~{LSettings.Breathalyzer}",
                                            $"{LSettings.BreathalyzerFailed}", false);
        }, ReopenCallback());
    }

    /// <summary>
    /// The selected label is turned back into an action through _selectedDismisses.
    /// </summary>
    private void DismissPed_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        MenuHelper.BlockAndExecuteSuspectTask(_suspect, Helper.MainPlayer, "PedStopMenu.DismissPed", () =>
        {
            ESelectedDismiss selection = _selectedDismisses[_dismissPed.SelectedItem];
            switch (selection)
            {
                case ESelectedDismiss.WaitInVehicle:
                    // Three outcomes: null means no free seat, -3 means a notice was already shown
                    // by HandleLastVehicleSeatIndex, and any other value is the seat to enter.
                    int? seat = HandleLastVehicleSeatIndex();
                    if (!seat.HasValue)
                    {
                        BasicUI.DisplayNotification($"{_menuNotifSub}", $"{LSettings.PedLastVehicleNoSeat}", false);
                        return;
                    }
                    // Returns silently so the earlier notice is not followed by a second one.
                    if (seat == -3)
                        return;

                    Close();
                    if (_suspect.IsArrested)
                        _suspect.Uncuff(Helper.MainPlayer);
                    // The suspect is released from the stop before being sent to the vehicle with
                    // a 20000 ms limit.
                    PedStopController.ReleaseStoppedPed(_suspect);
                    TaskExtensions.TaskEnterVehicleSafe(_suspect.Ped, _suspect.AsStoppedFromVehicle.LastVehicle, 20000, seat.Value);
                    BasicUI.DisplayHelpMessage($"{LSettings.WaitInVehicleInProgress}");
                    break;
                case ESelectedDismiss.DriveOff:
                    Rage.Ped ped = _suspect.Ped;
                    Rage.Vehicle veh = _suspect.AsStoppedFromVehicle?.LastVehicle;
                    // The vehicle must exist and lie within MaxDistanceForLastVehicle of the ped;
                    // a suspect not stopped from a vehicle has no vehicle here and fails this
                    // check.
                    if (!veh.Exists() || veh.DistanceTo(ped) > PedStopController.MaxDistanceForLastVehicle)
                    {
                        BasicUI.DisplayNotification($"{_menuNotifSub}", $"{LSettings.PedLastVehicleUnavailable}", false);
                        return;
                    }
                    // Seat -1 is the driver's seat, which must be free to drive off.
                    if (!veh.IsSeatFree(-1))
                    {
                        BasicUI.DisplayNotification($"{_menuNotifSub}", $"{LSettings.PedLastVehicleNoDriverSeat}", false);
                        return;
                    }
                    
                    Close();
                    if (_suspect.IsArrested)
                        _suspect.Uncuff(Helper.MainPlayer);
                    PedStopController.ReleaseStoppedPed(_suspect);
                    // Driving off ends the whole pullover or on-foot stop rather than removing
                    // only this ped.
                    HandleTrafficStopDismiss();

                    Rage.Task task = TaskExtensions.TaskEnterVehicleSafe(ped, veh, 20000, -1);
                    BasicUI.DisplayHelpMessage($"{LSettings.PedDismissToVehicleResult}");
                    // Waits on a separate fiber so the menu action returns at once; the ped drives
                    // off only if it actually ended up in that vehicle.
                    GameFiber.StartNew(() =>
                    {
                        task.WaitForCompletion();
                        if (!PedExtensions.IsAvailable(ped) || ped.CurrentVehicle != veh)
                            return;

                        ped.Tasks.CruiseWithVehicle(20f);
                        ped.Dismiss();
                    });
                    break;
                // Stay uncuffs but does not release the ped, which remains stopped and facing the
                // player.
                case ESelectedDismiss.Stay:
                    Close();
                    _suspect.Uncuff(Helper.MainPlayer);
                    NativeFunctions.TaskTurnToFaceEntity(_suspect.Ped, Helper.MainPlayer, 1500);
                    BasicUI.DisplayHelpMessage($"{LSettings.PedUncuffResult}");
                    break;
                // Walking away: released with true and removed only from the stop it belonged to.
                default:
                    Close();
                    if (_suspect.IsArrested)
                        _suspect.Uncuff(Helper.MainPlayer);
                    PedStopController.ReleaseStoppedPed(_suspect, true);
                    HandleTrafficStopDismiss(true);
                    // Only peds stopped from a scenario can go back to it, and then only on a
                    // successful roll; all others forget their last vehicle and wander.
                    if (Helper.GetRandomChance(PRSettingsHolder.ISettings.DismissedPedContinueActionChance) && _suspect.IsStoppedFromScenario)
                        HandleScenarioDismiss();
                    else
                    {
                        NativeFunctions.ResetLastVehicle(_suspect.Ped);
                        _suspect.Ped.Tasks.Clear();
                        _suspect.Ped.Tasks.Wander();
                    }
                    BasicUI.DisplayHelpMessage($"{LSettings.PedDismissResult}");
                    break;
            }
        });
    }

    /// <summary>
    /// Index 1 of the arrest scroller gives front cuffs.
    /// </summary>
    private void Arrest_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        MenuHelper.BlockAndExecuteSuspectTask(_suspect, Helper.MainPlayer, "PedStopMenu.Arrest", () =>
        {
            if(ResistanceController.TryResisting(_suspect))
                return;
            
            Close();
            // The arrest is made only after the resistance roll passed.
            _suspect.Arrest(
              Helper.MainPlayer, _arrest.Index == 1);
        }, ReopenCallback());
    }

    /// <summary>
    /// Closes the menu even when the suspect is no longer in a vehicle.
    /// </summary>
    private void LeaveVehicle_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                Close();
                if (!IsInVehicle)
                    return;
                
                BasicUI.DisplayHelpMessage($"{LSettings.PedLeavingVehicleInProgress}");
                _suspect.Ped.Tasks.LeaveVehicle(LeaveVehicleFlags.LeaveDoorOpen);
            }
            catch(ThreadAbortException) { }
            catch (Exception e)
            {
                Logger.LogException(e, "PedStopMenu.cs: LeaveVehicle_Activated");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(PedStopMenu)}.{nameof(LeaveVehicle_Activated)}");
    }

    /// <summary>
    /// Opens the suspect's door for them: the player walks to it and opens it.
    /// </summary>
    private void OpenVehicleDoor_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        MenuHelper.BlockAndExecute("PedStopMenu.OpenVehicleDoor", () =>
        {
            Close();
            if (!IsInVehicle)
                return;

            Rage.Vehicle veh = _suspect.Ped.CurrentVehicle;
            // Door index is seat index plus one, so the driver (seat -1) maps to door 0 and the
            // front passenger (seat 0) to door 1.
            VehDoor door = veh.GetEnterableDoors(true).FirstOrDefault(d => d.Index == _suspect.Ped.SeatIndex + 1);
            if (door == null)
            {
                BasicUI.DisplayNotification($"{_menuNotifSub}", $"{LSettings.DoorNotFound}", true);
                return;
            }
            if (door.IsOpen)
            {
               BasicUI.DisplayHelpMessage($"{LSettings.DoorAlreadyOpen}");
               return;
            }

            BasicUI.DisplayLoadingMessage($"{LSettings.DoorOpenInProgress}");

            // Waits at most 15000 ms for the walk; the suspect and vehicle are rechecked
            // afterwards.
            Helper.MainPlayer.Tasks.FollowNavigationMeshToPosition(door.EntryPosition, veh.GetHeadingBasedOnVehicleSide(), 1f, 0.2f)
                  .WaitForCompletion(15000);

            // Stops if the suspect left the vehicle or the vehicle is gone during the walk.
            if (!IsInVehicle || !veh.Exists())
                return;

            NativeFunctions.TaskOpenVehicleDoor(Helper.MainPlayer, veh, 10000, _suspect.Ped.SeatIndex, 1f);
            // Keeps the player's move blend ratio at 1 while the suspect and vehicle exist and the
            // door is under 0.9 open, for at most 4000 ms as passed.
            FiberHelper.ExecuteWhileFor(() => NativeFunctions.SetPedMaxMoveBlendRatio(Helper.MainPlayer, 1f),
                                        () => StoppedPedExtensions.IsAvailable(_suspect) && veh.Exists() && door.AngleRatio < 0.9f, 4000);

            BasicUI.DisplayHelpMessage($"{LSettings.DoorOpenResult}");
        }, ReopenCallback());
    }

    /// <summary>
    /// Only offered when citations exist, but the count is checked again because they may have been
    /// cleared since the menu was built.
    /// </summary>
    private void GiveCitations_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        MenuHelper.BlockAndExecute("PedStopMenu.GiveCitations", () =>
        {
            if (SuspectRuntimeData.Citations.Count == 0)
            {
                BasicUI.DisplayNotification($"{_menuNotifSub}", $"{LSettings.GiveCitationsFailed}", false);
                return;
            }

            Close();
            NativeFunctions.TaskTurnToFaceEntity(Helper.MainPlayer, Suspect, 1500);
            GameFiber.Wait(1000);
            PoliceAnimations.GiveCitationAnimation(Helper.MainPlayer);
            BasicUI.DisplayNotification($"~y~{LSettings.Citations}",
                                        SuspectRuntimeData.Citations.Select(citation => $"~s~- {citation}").Join("~n~"),
                                        false);
            // Cleared after display so the same citations are not handed over twice.
            SuspectRuntimeData.Citations.Clear();
        }, ReopenCallback());
    }
    
    /// <summary>
    /// Hands the suspect to the dispatch module, with the external prisoner transport setting.
    /// </summary>
    private void RequestPrisonerTransport_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(() =>
        {
            try
            {
                Close();
                PolicingRedefined.Backup.Modules.Dispatch.DispatchController.DispatchPrisonerTransportToSuspect(_suspect, PRSettingsHolder.BSettings.ExternalDispatchPrisonerTransport, true);
            }
            catch(ThreadAbortException) { }
            catch (Exception e)
            {
                Logger.LogException(e, "PedStopMenu.cs: RequestPrisonerTransport_Activated");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(PedStopMenu)}.{nameof(RequestPrisonerTransport_Activated)}");
    }

    /// <summary>
    /// Runs once per frame while the menu is visible and ends when it hides or Close aborts this
    /// fiber.
    /// </summary>
    private void ProcessMenu()
    {
        try
        {
            while (_menu.Visible)
            {
                // Closes when the player dies, the suspect is gone or ragdolled, or the distance
                // exceeds 6 units (squared limit 36).
                if (Helper.IsMainPlayerDead || !StoppedPedExtensions.IsAvailable(_suspect) || _suspect.Ped.IsRagdoll || VectorExtensions.DistanceSquared(Helper.MainPlayer, _suspect) > MaxPedDistSq)
                {
                    Close();
                    break;
                }
                // Greyed out while any dispatch check is running or before the ped is identified.
                _runIdThroughDispatch.Enabled = !BasicInfo.IsAnyDispatchCheckRunning && Functions.HasPedBeenIdentified(_suspect);
                // Marker and blip handling is skipped when no patrol vehicles were found.
                if(_vehiclesToLeanAgainst.Items.Count > 0)
                {
                    // Created once when the lean item becomes selected; afterwards
                    // VehiclesToLeanAgainst_IndexChanged moves them.
                    if (_vehiclesToLeanAgainst.Selected && _selectedVehicleMarker == null && _vehiclesToLeanAgainst.ScrollingEnabled)
                    {
                        _selectedVehicleMarker = EntityMarker.ArrowDown(_vehiclesToLeanAgainst.SelectedItem, Color.Yellow, addOffset: VehSelectionMarkerOffset);
                        _selectedVehicleMarker.Scale = VehSelectionMarkerScale;
                        _selectedVehicleMarker.Draw();
                        HandleSelectedVehicleBlip();
                    }
                    else if(!_vehiclesToLeanAgainst.Selected || !_vehiclesToLeanAgainst.ScrollingEnabled)
                    {
                        // Removed as soon as the item loses focus or scrolling is turned off, as
                        // in leaning mode.
                        _selectedVehicleMarker?.Delete();
                        _selectedVehicleMarker = null;
                        HandleSelectedVehicleBlip(true);
                    }
                }

                // Only the vehicle-position marker needs moving; the entity marker follows the ped
                // on its own.
                if (PRSettingsHolder.ISettings.EnableStoppedPedMarkers)
                {
                    if (IsInVehicle && _marker is PositionMarker posMarker)
                        posMarker.Position = Marker.GetInVehiclePosition(_suspect, VehMarkerOffsetZ);
                }

                // Yields so the loop runs once per game tick.
                GameFiber.Yield();
            }
        }
        catch(ThreadAbortException) { }
        catch(Exception e)
        {
            Logger.LogException(e, "PedStopMenu.cs: ProcessMenu");
            BasicUI.DisplayErrorNotification();
        }
    }

    /// <summary>
    /// Picks a seat for the suspect in their last vehicle, or returns -3 after showing why none can
    /// be used.
    /// </summary>
    private int? HandleLastVehicleSeatIndex()
    {
        Rage.Vehicle veh = _suspect.AsStoppedFromVehicle?.LastVehicle;
        // The vehicle must exist, move slower than 2 and lie within MaxDistanceForLastVehicle of
        // the suspect.
        if (!veh.Exists() || veh.Speed > 2f || veh.DistanceTo(_suspect) > PedStopController.MaxDistanceForLastVehicle)
        {
            BasicUI.DisplayNotification($"{_menuNotifSub}", $"{LSettings.PedLastVehicleUnavailable}", false);
            return -3;
        }
        if (veh.FreeSeatsCount == 0)
        {
            BasicUI.DisplayNotification($"{_menuNotifSub}", $"{LSettings.PedLastVehicleNoSeat}", false);
            return -3;
        }
        
        // The suspect's previous seat is preferred; if it is taken, a free passenger seat is asked
        // for, which may be null.
        int seat = _suspect.AsStoppedFromVehicle.LastSeatIndex;
        return !veh.IsSeatFree(seat) ? veh.GetFreePassengerSeatIndex() : seat;
    }

    /// <summary>
    /// Takes the suspect out of any pullover or on-foot stop it belongs to; without a suspect
    /// nothing happens.
    /// </summary>
    private void HandleTrafficStopDismiss(bool dismissedOnFoot = false)
    {
        if(_suspect == null)
            return;
        
        // Pullover participants are checked first, then the current on-foot stop.
        if (TrafficStopController.PulloverParticipants.Contains(_suspect))
        {
            // A ped driving off ends the whole pullover, with every participant keeping its tasks.
            if (!dismissedOnFoot)
            {
                TaskExtensions.KeepTasks(TrafficStopController.PulloverParticipants);
                LSPDFRHelper.RemoveAllPedsFromPullover(Functions.GetCurrentPullover(), TrafficStopController.PulloverParticipants, false);
                Functions.ForceEndCurrentPullover();
            }
            else
            {
                // On foot only this ped leaves, and the pullover ends once the last participant is
                // removed.
                Functions.RemovePedFromPullover(Functions.GetCurrentPullover(), _suspect, false);
                TrafficStopController.PulloverParticipants.Remove(_suspect);
                
                if (TrafficStopController.PulloverParticipants.Count == 0)
                    Functions.ForceEndCurrentPullover();
            }
        }
        else if(OnFootTrafficStopController.DoesCurrentHavePed(_suspect))
        {
            // The same split applies to an on-foot stop: end it for everyone, or remove only this
            // ped.
            if (!dismissedOnFoot)
            {
                TaskExtensions.KeepTasks(OnFootTrafficStopController.Current.Participants);
                OnFootTrafficStopController.ClearCurrentParticipants();
                OnFootTrafficStopController.EndCurrent(true);
            }
            else
            {
                OnFootTrafficStopController.RemovePedFromCurrent(_suspect);
            }
        }
    }

    /// <summary>
    /// Sends a dismissed ped back to the scenario it was stopped in, then lets it go.
    /// </summary>
    private void HandleScenarioDismiss()
    {
        if(_suspect == null || !_suspect.IsStoppedFromScenario) 
            return;
        StoppedFromScenario info = _suspect.AsStoppedFromScenario;
        // Skipped if the ped is more than 20 units from the scenario position or the scenario name
        // contains "seat_wall".
        if(_suspect.Ped.DistanceTo(info.Position) > 20f || info.ScenarioName.Contains("seat_wall"))
            return;
        
        Rage.Ped ped = _suspect.Ped;
        // Next(2, 5) yields 2, 3 or 4, so the scenario lasts 20000, 30000 or 40000 ms.
        int duration = Helper.Rndm.Next(2, 5) * 10000;
        NativeFunctions.TaskStartScenarioAtPosition(ped, info.ScenarioName, info.Position, info.Heading, duration, true, false);
        GameFiber.StartNew(() =>
        {
            try
            {
                // Ends 500 ms before the duration, and only if the ped is still in a scenario, so
                // it exits cleanly before being dismissed.
                GameFiber.Wait(duration - 500);
                if (!PedExtensions.IsAvailable(ped) || !NativeFunctions.IsUsingAnyScenario(ped))
                    return;
                ped.ClearTasksWithScenarioExit();
                
                if(!PedExtensions.IsAvailable(ped))
                    return;
                ped.Dismiss();
            }
            catch (Exception) { }
        }, $"HandleScenarioDismiss[{ped.Model.Name}]");
    }

    /// <summary>
    /// Always removes the current blip first, so at most one exists.
    /// </summary>
    private void HandleSelectedVehicleBlip(bool delete = false)
    {
        if (_selectedVehicleBlip.Exists())
            _selectedVehicleBlip.Delete();
        
        // A new blip is made only when not deleting, the list has vehicles and the selected one
        // still exists; otherwise the field is cleared.
        if(!delete && _vehiclesToLeanAgainst.OptionCount > 0 && _vehiclesToLeanAgainst.SelectedItem.Exists())
            _selectedVehicleBlip = new Blip(_vehiclesToLeanAgainst.SelectedItem){ Color = Color.Yellow };
        else
            _selectedVehicleBlip = null;
    }

    /// <summary>
    /// Rebuilds the item list for the suspect's state and returns whether Open should enable every
    /// item afterwards.
    /// </summary>
    private bool HandleMenuItems()
    {
        // Starts from an empty menu; citations and prisoner transport are added first, ahead of
        // the dispatch check.
        _menu.Clear();
        if (SuspectRuntimeData.Citations.Count != 0)
            _menu.AddItem(_giveCitations);
        if (_suspect.IsArrested)
            _menu.AddItem(_requestPrisonerTransport);
        
        _menu.AddItem(_runIdThroughDispatch);
        // Leaning gets a short menu: questioning and the lean item turned into a stop-leaning item
        // with scrolling off.
        if (_suspect.LeanVeh.IsLeaning)
        {
            _menu.AddItems(_questioning, _vehiclesToLeanAgainst);
            _questioning.Enabled = true;
            _vehiclesToLeanAgainst.Enabled = true;
            _vehiclesToLeanAgainst.ScrollingEnabled = false;
            _vehiclesToLeanAgainst.Text = LSettings.PedLeanAgainstVehicleStop;
            
            _menu.RefreshIndex();
            // False keeps EnableAllItems from turning scrolling back on for the lean item.
            return false;
        }

        // A running command gets questioning plus the command item as a stop item, with the list
        // set for the cuffed or free state.
        if (_suspect.ActiveActionTask != null)
        {
            _menu.AddItems(_questioning, _commands);
            _questioning.Enabled = true;
            _commands.Enabled = true;
            _commands.ScrollingEnabled = false;
            _commands.SetItems(_suspect.IsArrested ? _commandsCuffedItems : _commandsItems);
            // Shows the running command when the list contains it, otherwise the first entry.
            _commands.SelectedItem = _commands.Items.Contains(_suspect.ActionTaskType) ? _suspect.ActionTaskType : _commands.Items.First();
            _commands.Text = LSettings.PedCommandStop;
            
            _menu.RefreshIndex();
            // Returns true, so EnableAllItems turns scrolling back on; HandleMenuItemsPostVisible
            // turns it off again after the menu opens.
            return true;
        }

        // A suspect in a vehicle gets only the actions that work through the window or door.
        if (IsInVehicle)
        {
            _menu.AddItems(_askForInformation, _questioning, _drugSwab, _breathalyzer, _openVehicleDoor, _leaveVehicle);
            _menu.RefreshIndex();
            return true;
        }
        
        // Full on-foot menu; the texts of the command and lean items are reset here because the
        // stop states above replace them.
        _menu.AddItems(_askForInformation, _questioning, _patDown, _commands, _grabPed, _vehiclesToLeanAgainst, _fieldSobrietyTests,
                       _drugSwab, _breathalyzer, _dismissPed);
        _commands.Text = LSettings.PedCommands;
        _vehiclesToLeanAgainst.Text = LSettings.PedLeanAgainstVehicle;
        // A free suspect gets dismiss choices and the arrest item; a cuffed one gets uncuff
        // choices and loses arrest.
        if (!_suspect.IsArrested)
        {
            _dismissPed.Text = $"~o~{LSettings.Dismiss}";
            _dismissPed.Description = LSettings.PedDismissDescription;
            _dismissPed.SetItems(_suspect.IsStoppedFromVehicle ? _fromVehicleDismissItems : _onFootDismissItems);
            // Arrest is appended last, after dismiss, and only when not already present.
            if (!_menu.HasItem(_arrest))
                _menu.AddItem(_arrest);
            _commands.SetItems(_commandsItems);
        }
        else
        {
            // For a cuffed suspect the dismiss item becomes an uncuff item in yellow.
            _dismissPed.Text = $"~y~{LSettings.PedUncuff}";
            _dismissPed.Description = LSettings.PedUncuffDescription;
            _dismissPed.SetItems(_suspect.IsStoppedFromVehicle ? _uncuffFromVehicleDismissItems : _uncuffDismissItems);
            if (_menu.HasItem(_arrest))
                _menu.RemoveItem(_arrest);
            _commands.SetItems(_commandsCuffedItems);
        }
        
        _menu.RefreshIndex();
        return true;
    }

    /// <summary>
    /// Runs after the menu opens to restore the states that Open's own enabling overwrote.
    /// </summary>
    private void HandleMenuItemsPostVisible()
    {
        // Same rule as FieldSobrietyTests_IndexChanged: a cuffed suspect can only run the first
        // test.
        _fieldSobrietyTests.Enabled = !_suspect.IsArrested || _fieldSobrietyTests.Index == 0;
        // Inside the second branch ActiveActionTask is non-null, so the assignment sets scrolling
        // off for the command item.
        if (_suspect.LeanVeh.IsLeaning)
            _vehiclesToLeanAgainst.ScrollingEnabled = false;
        else if (_suspect.ActiveActionTask != null)
            _commands.ScrollingEnabled = _suspect.ActiveActionTask == null;
    }

    /// <summary>
    /// Enables every current item and turns scrolling on for each scroller.
    /// </summary>
    private void EnableAllItems()
    {
        foreach (UIMenuItem item in _menu.MenuItems)
        {
            item.Enabled = true;
            if (item is UIMenuScrollerItem scrollerItem)
                scrollerItem.ScrollingEnabled = true;
        }
    }

    /// <summary>
    /// Returns null when automatic reopening is off, so callers then get no reopen callback.
    /// </summary>
    private Action ReopenCallback()
    {
        if (!PRSettingsHolder.ISettings.AutoReopenMenus)
            return null;

        // Captures the suspect now, so the callback reopens for this ped even if _suspect changes
        // later.
        StoppedPed currentSuspect = Suspect;
        return () =>
        {
            // Reopens only if the menu is hidden, the player is alive and on foot, and the suspect
            // is still available, still stopped and not resisting.
            if (_menu.Visible || Helper.IsMainPlayerDead || Helper.MainPlayer.CurrentVehicle != null || !StoppedPedExtensions.IsAvailable(currentSuspect) || !PedStopController.IsPedStopped(currentSuspect.Ped) || ResistanceController.IsPedResisting(currentSuspect.Ped, true))
                return;

            Open(currentSuspect);
        };
    }

    /// <summary>
    /// Turns command values into localized labels; None and any unlisted value show as not
    /// applicable.
    /// </summary>
    private static string ActionTaskFormatter(EActionTask action)
    {
        return action switch
        {
            EActionTask.None => LSettings.NotApplicable,
            EActionTask.Move => LSettings.PedCommandMove,
            EActionTask.Follow => LSettings.PedCommandFollow,
            EActionTask.SitDown => LSettings.PedCommandSitDown,
            EActionTask.KneelDown => LSettings.PedCommandKneelDown,
            _ => LSettings.NotApplicable,
        };
    }

    /// <summary>
    /// Actions picked in the dismiss scroller and chosen through _selectedDismisses.
    /// </summary>
    private enum ESelectedDismiss
    {
        WaitInVehicle,
        
        DriveOff,
        
        OnFoot,
        
        Stay,
    }
}
