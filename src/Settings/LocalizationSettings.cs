/*
 * Holds the program's user-facing text as string fields, each tagged with an INI section
 * (Localization or Localization2) and its English text. Many values carry the game's ~x~
 * formatting tokens and {n} placeholders that callers fill in. Finish, the override at the end,
 * copies selected strings into static arrays and a dictionary on VehicleExtensions, BasicUI,
 * ObservationManager and SobrietyTestManager, so those types can use seat names, the error
 * subtitle, observation lines and sobriety-test lines without holding this object. Those copies
 * are snapshots of the fields at the moment Finish runs, and each run replaces them for the whole
 * process.
 */
using System.Collections.Generic;

using PolicingRedefined.Engine.IO;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Managers;

namespace PolicingRedefined.Settings
{
    /*
     * General Variables
     */

    internal sealed class LocalizationSettings : PRSettings
    {
        /// <summary>
        /// Both names are const because attribute arguments have to be compile-time constants.
        /// Every tagged field below names one of the two, so editing either value moves every field
        /// that uses it to a different INI section, and text already written under the old section
        /// name would no longer line up with those fields.
        /// </summary>
        private const string
            Section = "Localization",
            Section2 = "Localization2";

        /// <summary>
        /// Each field pairs an attribute with a string. The first argument picks Section or
        /// Section2, the third holds the English text, and the second and fourth are null on every
        /// attribute in this class. Other code reads the field, not the attribute, so the field
        /// name is the stable handle.
        /// </summary>
        [IniReflectorValue(Section, null, "Fail", null)]
        internal string UIFail;
        /// <summary>
        /// UIFail and UISuccess form an outcome pair. Neither carries tokens or placeholders, so a
        /// translation can be any plain word.
        /// </summary>
        [IniReflectorValue(Section, null, "Success", null)]
        internal string UISuccess;
        /// <summary>
        /// Finish builds BasicUI.ErrorSubtitle by putting ~r~ in front of this value, so with the
        /// English text the subtitle is "~r~An error occured", drawn in red. Changing this field
        /// after Finish has run does not update the subtitle, because the interpolated string is
        /// built only once, at that point.
        /// </summary>
        [IniReflectorValue(Section, null, "An error occured", null)]
        internal string Error;
        /// <summary>
        /// In the game's text formatting, ~b~ switches to blue and ~s~ returns to the standard
        /// colour, so only the log file name is highlighted. A translation should close each
        /// opening token with ~s~, or the colour runs on to the end of the sentence.
        /// </summary>
        [IniReflectorValue(Section, null, "Please go to your GTA 5 main directory and provide us your ~b~RagePluginHook.log~s~ file via discord.", null)]
        internal string ErrorDescription;
        /// <summary>
        /// DismissUnitsBar, PedSubmenuBar and FastDispatchBar are the three fields here that end in
        /// Bar. They are short captions with no tokens, kept apart from the longer dismiss and
        /// fast-dispatch messages further down.
        /// </summary>
        [IniReflectorValue(Section, null, "Dismiss Units", null)]
        internal string DismissUnitsBar;
        [IniReflectorValue(Section, null, "Ped Submenu", null)]
        internal string PedSubmenuBar;
        [IniReflectorValue(Section, null, "Fast Dispatch", null)]
        internal string FastDispatchBar;
        /// <summary>
        /// The value holds the bare word with no surrounding spaces, so any text built by joining
        /// items with it has to add the separators itself.
        /// </summary>
        [IniReflectorValue(Section, null, "and", null)]
        internal string And;
        [IniReflectorValue(Section, null, "N/A", null)]
        internal string NotApplicable;
        /// <summary>
        /// This is a plain noun. The orange ~o~Vehicle~s~ inside many messages below is typed into
        /// each message rather than built from this field, so translating this word leaves those
        /// messages unchanged.
        /// </summary>
        [IniReflectorValue(Section, null, "Vehicle", null)]
        internal string Vehicle;

        /// <summary>
        /// This field holds only the verb. The longer explanations, PedDismissDescription,
        /// TrafficStopDismissDescription, PartnerDismissDescription and
        /// K9PartnerDismissDescription, are separate keys and are translated on their own.
        /// </summary>
        [IniReflectorValue(Section, null, "Dismiss", null)]
        internal string Dismiss;

        /*
         * Ped SubMenu Related Variables
         */

        /* Main Ped Submenu */
        [IniReflectorValue(Section, null, "Interaction", null)]
        internal string Interaction;

        /// <summary>
        /// OnFoot, DriveOff, WaitInVehicle and WithVehicle are short option labels with no tokens.
        /// Of the four, only WaitInVehicle has a matching progress message, WaitInVehicleInProgress
        /// below.
        /// </summary>
        [IniReflectorValue(Section, null, "On Foot", null)]
        internal string OnFoot;
        [IniReflectorValue(Section, null, "Drive Off", null)]
        internal string DriveOff;
        [IniReflectorValue(Section, null, "Wait In Vehicle", null)]
        internal string WaitInVehicle;
        [IniReflectorValue(Section, null, "With Vehicle", null)]
        internal string WithVehicle;
        /// <summary>
        /// ~o~ turns the words Ped and Vehicle orange, and each ~s~ returns to the standard colour.
        /// Most InProgress and Result messages below follow this pattern, so translations read
        /// consistently when the same words stay wrapped the same way.
        /// </summary>
        [IniReflectorValue(Section, null, "~o~Ped~s~ is waiting in ~o~Vehicle~s~.", null)]
        internal string WaitInVehicleInProgress;
        [IniReflectorValue(Section, null, "Stay", null)]
        internal string Stay;
        /// <summary>
        /// AskFor is a label and AskForDescription below is its one-sentence explanation. Many
        /// Description fields in this class sit directly under the label they explain.
        /// </summary>
        [IniReflectorValue(Section, null, "Ask for", null)]
        internal string AskFor;
        [IniReflectorValue(Section, null, "Ask the ped for the selected document.", null)]
        internal string AskForDescription;
        /// <summary>
        /// IDDocument and DLDocument have Section2 twins, DocumentIDCard and
        /// DocumentDriversLicense, with near-identical English under different keys. Translating
        /// one set leaves the other untouched.
        /// </summary>
        [IniReflectorValue(Section, null, "ID", null)]
        internal string IDDocument;
        [IniReflectorValue(Section, null, "Drivers License", null)]
        internal string DLDocument;
        /// <summary>
        /// AllInfo sits among the document types as an option rather than a document, and it is
        /// plain text.
        /// </summary>
        [IniReflectorValue(Section, null, "All Info", null)]
        internal string AllInfo;
        /// <summary>
        /// The three permit labels here have Section2 counterparts, DocumentWeaponPermit,
        /// DocumentFishingPermit and DocumentHuntingPermit. They use the same English wording but
        /// separate keys.
        /// </summary>
        [IniReflectorValue(Section, null, "Weapon Permit", null)]
        internal string WeaponPermitDocument;
        [IniReflectorValue(Section, null, "Fishing Permit", null)]
        internal string FishingPermitDocument;
        [IniReflectorValue(Section, null, "Hunting Permit", null)]
        internal string HuntingPermitDocument;


        /* Drugs Submenu */
        [IniReflectorValue(Section, null, "~o~Ped~s~ is being tested.", null)]
        internal string DrugSwabOrBreathalyzerInProgress;
        /// <summary>
        /// ~y~ colours Waiting yellow. The name covers both the drug swab and the breathalyzer, so
        /// a translation of this and its two neighbours has to fit either test.
        /// </summary>
        [IniReflectorValue(Section, null, "~y~Waiting~s~ for results.", null)]
        internal string DrugSwabOrBreathalyzerWaiting;
        [IniReflectorValue(Section, null, "~o~Ped~s~ has finished testing.", null)]
        internal string DrugSwabOrBreathalyzerFinished;
        /// <summary>
        /// Positive and Negative are written in capitals. Case is part of the stored value and
        /// nothing here changes it, so a translation is shown in whatever case it is written.
        /// </summary>
        [IniReflectorValue(Section, null, "POSITIVE", null)]
        internal string Positive;
        [IniReflectorValue(Section, null, "NEGATIVE", null)]
        internal string Negative;
        /// <summary>
        /// DrugSwab and DrugSwabDescription name the test. DrugSwabResults below is the heading for
        /// its outcome and is kept separate from the breathalyzer's BreathalyzerResult.
        /// </summary>
        [IniReflectorValue(Section, null, "Drug Swab", null)]
        internal string DrugSwab;
        [IniReflectorValue(Section, null, "Test the ped for certain drugs of the selected drug category.", null)]
        internal string DrugSwabDescription;
        [IniReflectorValue(Section, null, "Drug Swab Results", null)]
        internal string DrugSwabResults;

        /// <summary>
        /// Breathalyzer and its neighbours form the breathalyzer group: a label, a description, a
        /// result heading and two readout captions, plus BreathalyzerFailed for a sample that could
        /// not be read.
        /// </summary>
        [IniReflectorValue(Section, null, "Breathalyzer", null)]
        internal string Breathalyzer;
        [IniReflectorValue(Section, null, "Measure the estimated blood alcohol level of the ped.", null)]
        internal string BreathalyzerDescription;
        [IniReflectorValue(Section, null, "Breathalyzer Result", null)]
        internal string BreathalyzerResult;
        [IniReflectorValue(Section, null, "Breath Sample", null)]
        internal string BreathalyzerBreathSample;
        /// <summary>
        /// This is caption text only. It carries no {0} placeholder, so any numeric reading shown
        /// beside it is formatted by other code.
        /// </summary>
        [IniReflectorValue(Section, null, "Blood Alcohol Concentration", null)]
        internal string BreathalyzerBAC;
        /// <summary>
        /// ~r~ shows Failed in red. The sentence also asks the player to retry, so a translation
        /// should keep both parts.
        /// </summary>
        [IniReflectorValue(Section, null, "~r~Failed~s~ to read breath sample! Please try again.", null)]
        internal string BreathalyzerFailed;


        /* Vehicle Submenu */
        [IniReflectorValue(Section, null, "Unfortunately, it looks like we could ~r~not~s~ find the door.", null)]
        internal string DoorNotFound;
        /// <summary>
        /// DoorNotFound, DoorAlreadyOpen, DoorOpenInProgress and DoorOpenResult cover the states of
        /// opening a door: not found, already open, opening and done. DoorNotFound marks its
        /// negation in red with ~r~not~s~.
        /// </summary>
        [IniReflectorValue(Section, null, "The door is ~y~already~s~ open.", null)]
        internal string DoorAlreadyOpen;
        [IniReflectorValue(Section, null, "Opening door of ~o~Vehicle~s~.", null)]
        internal string DoorOpenInProgress;
        [IniReflectorValue(Section, null, "~o~Door~s~ has been opened.", null)]
        internal string DoorOpenResult;

        /// <summary>
        /// Citations is the group label. GiveCitations and its description and failure text below
        /// are separate keys.
        /// </summary>
        [IniReflectorValue(Section, null, "Citations", null)]
        internal string Citations;
        [IniReflectorValue(Section, null, "Give Citations", null)]
        internal string GiveCitations;
        [IniReflectorValue(Section, null, "Give all citations issued to this ped or occupant.", null)]
        internal string GiveCitationsDescription;
        /// <summary>
        /// ~r~no~s~ puts the word no in red. The text is worded for the empty case, where no issued
        /// citation is left to hand over.
        /// </summary>
        [IniReflectorValue(Section, null, "There are ~r~no~s~ citations issued to this ped which haven't been given to them.", null)]
        internal string GiveCitationsFailed;

        /// <summary>
        /// LetPedGoResult, EnteringVehicle and MovingInPosition are status lines. The first two use
        /// ~o~ tokens, while MovingInPosition is plain.
        /// </summary>
        [IniReflectorValue(Section, null, "~o~Ped~s~ has been let go.", null)]
        internal string LetPedGoResult;
        [IniReflectorValue(Section, null, "~o~Ped~s~ is entering the ~o~Vehicle~s~.", null)]
        internal string EnteringVehicle;
        [IniReflectorValue(Section, null, "Moving in position.", null)]
        internal string MovingInPosition;


        /*
         * Unit Types
         */
        [IniReflectorValue(Section, null, "Suspect", null)]
        internal string Suspect;
        /// <summary>
        /// The words from Suspect through Force are short labels with no tokens. Several share
        /// English text with other fields, such as this Status and BackupPedCurrentStatus further
        /// down, but each is its own key.
        /// </summary>
        [IniReflectorValue(Section, null, "Results", null)]
        internal string Results;
        [IniReflectorValue(Section, null, "Stop", null)]
        internal string Stop;
        [IniReflectorValue(Section, null, "Slow Down", null)]
        internal string SlowDown;
        [IniReflectorValue(Section, null, "Status", null)]
        internal string Status;
        /// <summary>
        /// LocalDepartment, StateDepartment and NooseDepartment give three department labels. NOOSE
        /// stays in capitals as written.
        /// </summary>
        [IniReflectorValue(Section, null, "Local", null)]
        internal string LocalDepartment;
        [IniReflectorValue(Section, null, "State", null)]
        internal string StateDepartment;
        [IniReflectorValue(Section, null, "NOOSE", null)]
        internal string NooseDepartment;
        /// <summary>
        /// Officer, FireFighter and Medic are singular role labels. Partner and Partners below show
        /// that singular and plural forms get separate keys rather than being built by adding a
        /// suffix.
        /// </summary>
        [IniReflectorValue(Section, null, "Officer", null)]
        internal string Officer;
        [IniReflectorValue(Section, null, "Fire Fighter", null)]
        internal string FireFighter;
        [IniReflectorValue(Section, null, "Medic", null)]
        internal string Medic;
        [IniReflectorValue(Section, null, "Pursuit", null)]
        internal string Pursuit;
        [IniReflectorValue(Section, null, "Partner", null)]
        internal string Partner;
        /// <summary>
        /// The plural of Partner is stored separately, so a language with an irregular plural only
        /// needs to change this value.
        /// </summary>
        [IniReflectorValue(Section, null, "Partners", null)]
        internal string Partners;
        [IniReflectorValue(Section, null, "K9", null)]
        internal string K9;
        /// <summary>
        /// Auto and Manual match the two modes spelled out inside FelonyStopInitiateDescription,
        /// which writes ~b~Auto~s~ and ~b~Manual~s~ into its own text. Translating these labels
        /// does not touch that sentence, so the two have to be changed together to stay matching.
        /// </summary>
        [IniReflectorValue(Section, null, "Auto", null)]
        internal string Auto;
        [IniReflectorValue(Section, null, "Manual", null)]
        internal string Manual;
        [IniReflectorValue(Section, null, "Active", null)]
        internal string Active;
        [IniReflectorValue(Section, null, "Normal", null)]
        internal string Normal;
        /// <summary>
        /// Force is also written inside BackupUnitDismissDescription as ~r~Force~s~. As with Auto
        /// and Manual, that copy is literal text and changes only when that description is edited.
        /// </summary>
        [IniReflectorValue(Section, null, "Force", null)]
        internal string Force;

        /* Ped Stop Handling */
        [IniReflectorValue(Section, null, "You have reached the maximum for stopped vehicles ({0}).", null)]
        internal string MaxStoppedVehiclesReached;
        /// <summary>
        /// This has the same shape as the vehicle limit above, with one {0} for the count. The two
        /// are separate keys, so peds and vehicles can be worded differently.
        /// </summary>
        [IniReflectorValue(Section, null, "You have reached the maximum for stopped peds ({0}).", null)]
        internal string MaxStoppedPedsReached;
        /// <summary>
        /// The text is worded for waiting until a stopped ped has left what it was doing, and it
        /// uses the orange ~o~Ped~s~ naming found throughout.
        /// </summary>
        [IniReflectorValue(Section, null, "Please wait while ~o~Ped~s~ is leaving their task.", null)]
        internal string StoppedPedWaitLeaveTask;

        /// <summary>
        /// PedStopMenu joins the other menu titles, such as GeneralMenu, TrafficStopMenu,
        /// VehicleStopMenu and DispatchMenu, and each is a separate key.
        /// </summary>
        [IniReflectorValue(Section, null, "Ped Stop Menu", null)]
        internal string PedStopMenu;

        /* Ped Commands */
        [IniReflectorValue(Section, null, "Commands", null)]
        internal string PedCommands;
        /// <summary>
        /// This explains the PedCommands label above. The commands follow in the order Move,
        /// Follow, Sit Down, Kneel Down and Stop Command, each with its own progress, result or
        /// abort lines.
        /// </summary>
        [IniReflectorValue(Section, null, "Order the ped to follow the selected command.", null)]
        internal string PedCommandsDescription;
        /// <summary>
        /// Move has three follow-up messages: InProgress, Result and Abort. Follow below has only
        /// InProgress and Abort.
        /// </summary>
        [IniReflectorValue(Section, null, "Move", null)]
        internal string PedCommandMove;
        [IniReflectorValue(Section, null, "~o~Ped~s~ is moving to position.", null)]
        internal string PedCommandMoveInProgress;
        [IniReflectorValue(Section, null, "~o~Ped~s~ has finished moving.", null)]
        internal string PedCommandMoveResult;
        [IniReflectorValue(Section, null, "~o~Ped~s~ is no longer moving.", null)]
        internal string PedCommandMoveAbort;
        [IniReflectorValue(Section, null, "Follow", null)]
        internal string PedCommandFollow;
        [IniReflectorValue(Section, null, "~o~Ped~s~ is following you.", null)]
        internal string PedCommandFollowInProgress;
        [IniReflectorValue(Section, null, "~o~Ped~s~ is no longer following you.", null)]
        internal string PedCommandFollowAbort;
        /// <summary>
        /// Sit Down and Kneel Down each have their own InProgress message but share one abort line,
        /// PedCommandSitOrKneelDownAbort. That text must read correctly after either command.
        /// </summary>
        [IniReflectorValue(Section, null, "Sit Down", null)]
        internal string PedCommandSitDown;
        [IniReflectorValue(Section, null, "~o~Ped~s~ is sitting down.", null)]
        internal string PedCommandSitDownInProgress;
        [IniReflectorValue(Section, null, "Kneel Down", null)]
        internal string PedCommandKneelDown;
        [IniReflectorValue(Section, null, "~o~Ped~s~ is kneeling down.", null)]
        internal string PedCommandKneelDownInProgress;
        [IniReflectorValue(Section, null, "~o~Ped~s~ is standing up.", null)]
        internal string PedCommandSitOrKneelDownAbort;
        /// <summary>
        /// The text reads Stop Command rather than Stop, keeping it distinct from the Stop
        /// unit-type label above, which has its own key.
        /// </summary>
        [IniReflectorValue(Section, null, "Stop Command", null)]
        internal string PedCommandStop;


        /* Ped Additional */
        [IniReflectorValue(Section, null, "Request Ped Check to Dispatch", null)]
        internal string PedRequestDispatchCheck;
        /// <summary>
        /// This pairs with PedRequestDispatchCheck. A different pair with its own wording,
        /// RunPedCheck and RunPedCheckDescription, appears among the General Menu items further
        /// down.
        /// </summary>
        [IniReflectorValue(Section, null, "Run a ped's info through dispatch. Use this to check for things like warrant status.", null)]
        internal string PedRequestDispatchCheckDescription;
        [IniReflectorValue(Section, null, "Lean Against Vehicle", null)]
        internal string PedLeanAgainstVehicle;
        [IniReflectorValue(Section, null, "Tell the ped to lean against the selected vehicle.", null)]
        internal string PedLeanAgainstVehicleDescription;
        /// <summary>
        /// PedLeanAgainstVehicleStop is the undo label for leaning and has no description of its
        /// own.
        /// </summary>
        [IniReflectorValue(Section, null, "Stop Leaning", null)]
        internal string PedLeanAgainstVehicleStop;
        /// <summary>
        /// PedGrab, its description and PedGrabbing form the grab group here. The Section2 fields
        /// from GrabPedInProgress onward hold the key hints and door problems worded for grabbing.
        /// </summary>
        [IniReflectorValue(Section, null, "Grab Ped", null)]
        internal string PedGrab;
        [IniReflectorValue(Section, null, "Grab the ped by their arm and move them with you.", null)]
        internal string PedGrabDescription;
        [IniReflectorValue(Section, null, "~o~Ped~s~ is being grabbed.", null)]
        internal string PedGrabbing;
        /// <summary>
        /// The pat-down group has a label, a description, then InProgress and Result status lines
        /// in the ~o~Ped~s~ pattern.
        /// </summary>
        [IniReflectorValue(Section, null, "Pat Down Ped", null)]
        internal string PedPatDown;
        [IniReflectorValue(Section, null, "Pat down the ped.", null)]
        internal string PedPatDownDescription;
        [IniReflectorValue(Section, null, "~o~Ped~s~ is being pat down.", null)]
        internal string PedPatDownInProgress;
        [IniReflectorValue(Section, null, "~o~Ped~s~ has been patted down.", null)]
        internal string PedPatDownResult;
        /// <summary>
        /// DeadPedSearch and VehicleSearch status lines sit here with the ped options. The matching
        /// SearchDeadPed and SearchVehicle labels live further down among the General Menu items.
        /// </summary>
        [IniReflectorValue(Section, null, "~o~Ped~s~ is being searched.", null)]
        internal string DeadPedSearchInProgress;
        [IniReflectorValue(Section, null, "~o~Ped~s~ has been searched.", null)]
        internal string DeadPedSearchResult;
        [IniReflectorValue(Section, null, "~o~Vehicle~s~ is being searched.", null)]
        internal string VehicleSearchInProgress;
        [IniReflectorValue(Section, null, "~o~Vehicle~s~ has been searched.", null)]
        internal string VehicleSearchResult;
        /// <summary>
        /// PedFieldSobrietyTests names the menu entry, and the three test names below are Section
        /// labels. Section2 holds separately keyed HorizontalGaze, WalkAndTurn and OneLegStand with
        /// longer descriptions, and the English casing differs: Walk and Turn here, Walk And Turn
        /// there.
        /// </summary>
        [IniReflectorValue(Section, null, "Field Sobriety Tests", null)]
        internal string PedFieldSobrietyTests;
        [IniReflectorValue(Section, null, "Test the ped for signs of impairment using the selected test.", null)]
        internal string PedFieldSobrietyTestsDescription;
        [IniReflectorValue(Section, null, "Horizontal Gaze", null)]
        internal string TestHorizontalGaze;
        [IniReflectorValue(Section, null, "Walk and Turn", null)]
        internal string TestWalkAndTurn;
        [IniReflectorValue(Section, null, "One-Leg Stand", null)]
        internal string TestOneLegStand;
        /// <summary>
        /// PedArrest is the menu label. Its description names the two cuff positions that
        /// PedArrestCuffsBack and PedArrestCuffsFront label, so a translation should keep the three
        /// consistent.
        /// </summary>
        [IniReflectorValue(Section, null, "Arrest", null)]
        internal string PedArrest;
        [IniReflectorValue(Section, null, "Arrest the ped with cuffs at the front or the back.", null)]
        internal string PedArrestDescription;
        [IniReflectorValue(Section, null, "~o~Ped~s~ is being cuffed.", null)]
        internal string PedArrestInProgress;
        [IniReflectorValue(Section, null, "~o~Ped~s~ has been cuffed.", null)]
        internal string PedArrestResult;
        [IniReflectorValue(Section, null, "Cuffs behind", null)]
        internal string PedArrestCuffsBack;
        [IniReflectorValue(Section, null, "Cuffs front", null)]
        internal string PedArrestCuffsFront;
        /// <summary>
        /// PedOpenDoor is worded for the door beside a seated ped. The Vehicle Submenu texts from
        /// DoorNotFound to DoorOpenResult describe outcomes of opening a door.
        /// </summary>
        [IniReflectorValue(Section, null, "Open Door", null)]
        internal string PedOpenDoor;
        [IniReflectorValue(Section, null, "Open the door where the ped is sitting.", null)]
        internal string PedOpenDoorDescription;
        /// <summary>
        /// PedLeaveVehicle comes with its description. PedLeavingVehicleInProgress further down is
        /// the progress line worded for the same action.
        /// </summary>
        [IniReflectorValue(Section, null, "Leave Vehicle", null)]
        internal string PedLeaveVehicle;
        [IniReflectorValue(Section, null, "Tell the ped to leave the vehicle.", null)]
        internal string PedLeaveVehicleDescription;
        /// <summary>
        /// These are three separate refusals for sending a ped back to its last vehicle: no free
        /// seat, the driver seat taken, and the vehicle gone or too far away. Each reason keeps its
        /// own key, so translations can word them differently.
        /// </summary>
        [IniReflectorValue(Section, null, "~o~Ped~s~ is unable to enter vehicle because no seat is available.", null)]
        internal string PedLastVehicleNoSeat;
        [IniReflectorValue(Section, null, "The driver seat of the ~o~Ped~s~'s last vehicle is occupied and ~r~cannot~s~ be entered.", null)]
        internal string PedLastVehicleNoDriverSeat;
        [IniReflectorValue(Section, null, "The last vehicle of ~o~Ped~s~ does no longer exist or is too far away and therefore ~r~cannot~s~ be entered.", null)]
        internal string PedLastVehicleUnavailable;
        /// <summary>
        /// The two results below it distinguish a plain dismissal from one back to a vehicle. Both
        /// end with a full stop after the closing ~s~.
        /// </summary>
        [IniReflectorValue(Section, null, "Tell the ped they are no longer detained.", null)]
        internal string PedDismissDescription;
        [IniReflectorValue(Section, null, "~o~Ped~s~ was dismissed.", null)]
        internal string PedDismissResult;
        [IniReflectorValue(Section, null, "~o~Ped~s~ was dismissed to ~o~Vehicle~s~.", null)]
        internal string PedDismissToVehicleResult;
        /// <summary>
        /// The uncuff group has a label, a description, InProgress and Result. The description also
        /// says the ped is released, echoing PedDismissDescription's wording.
        /// </summary>
        [IniReflectorValue(Section, null, "Uncuff", null)]
        internal string PedUncuff;
        [IniReflectorValue(Section, null, "Uncuff the ped and tell them they are no longer detained.", null)]
        internal string PedUncuffDescription;
        [IniReflectorValue(Section, null, "~o~Ped~s~ is being uncuffed.", null)]
        internal string PedUncuffInProgress;
        [IniReflectorValue(Section, null, "~o~Ped~s~ was uncuffed.", null)]
        internal string PedUncuffResult;
        [IniReflectorValue(Section, null, "~o~Ped~s~ is leaving the vehicle.", null)]
        internal string PedLeavingVehicleInProgress;

        /* General Menu */
        [IniReflectorValue(Section, null, "General Menu", null)]
        internal string GeneralMenu;
        /// <summary>
        /// TrafficControl and TrafficControlClear are separate actions, each with its own
        /// description.
        /// </summary>
        [IniReflectorValue(Section, null, "Traffic Control", null)]
        internal string TrafficControl;
        [IniReflectorValue(Section, null, "Stop or slow down traffic around your current position.", null)]
        internal string TrafficControlDescription;
        [IniReflectorValue(Section, null, "Clear Traffic Control", null)]
        internal string TrafficControlClear;
        [IniReflectorValue(Section, null, "Clear traffic control and restore normal traffic flow.", null)]
        internal string TrafficControlClearDescription;
        /// <summary>
        /// The three outcomes are marked by colour in the game's text formatting: ~r~ red for
        /// stopped, ~y~ yellow for slowed and ~g~ green for cleared.
        /// </summary>
        [IniReflectorValue(Section, null, "Traffic has been ~r~stopped~s~.", null)]
        internal string TrafficControlStopped;
        [IniReflectorValue(Section, null, "Traffic has been ~y~slowed~s~.", null)]
        internal string TrafficControlSlowedDown;
        [IniReflectorValue(Section, null, "Traffic has been ~g~cleared~s~.", null)]
        internal string TrafficControlCleared;
        /// <summary>
        /// OpenTrunk and CloseTrunk are two labels that share the single OpenCloseTrunkDescription,
        /// so that sentence has to cover both directions.
        /// </summary>
        [IniReflectorValue(Section, null, "Open Trunk", null)]
        internal string OpenTrunk;
        [IniReflectorValue(Section, null, "Close Trunk", null)]
        internal string CloseTrunk;
        [IniReflectorValue(Section, null, "Open or close the trunk of the closest patrol vehicle to reveal or hide extra features.", null)]
        internal string OpenCloseTrunkDescription;
        /// <summary>
        /// The description says items leave the drug and weapon testing menus. NoEvidenceFound and
        /// EvidenceStoredResult further down are worded for the empty and the successful outcomes.
        /// </summary>
        [IniReflectorValue(Section, null, "Bag Evidence", null)]
        internal string BagEvidence;
        [IniReflectorValue(Section, null, "Clears all drug and weapon items from the drug and weapon testing menus and stores all evidence in your patrol vehicle inventory.", null)]
        internal string BagEvidenceDescription;
        /// <summary>
        /// MiscGear heads four gear items, each with a label and a description. The fire
        /// extinguisher alone has two descriptions, one for grabbing and one for storing.
        /// </summary>
        [IniReflectorValue(Section, null, "Misc Gear", null)]
        internal string MiscGear;
        [IniReflectorValue(Section, null, "First Aid Kit", null)]
        internal string MiscGearAidKit;
        [IniReflectorValue(Section, null, "Grab a first aid kit and heal yourself up.", null)]
        internal string MiscGearAidKitDescription;
        [IniReflectorValue(Section, null, "Body Armor", null)]
        internal string MiscGearBodyArmor;
        [IniReflectorValue(Section, null, "Grab some armor to help keep yourself safe from bullets.", null)]
        internal string MiscGearBodyArmorDescription;
        [IniReflectorValue(Section, null, "Ammo", null)]
        internal string MiscGearAmmo;
        [IniReflectorValue(Section, null, "Refill the ammo on your guns.", null)]
        internal string MiscGearAmmoDescription;
        /// <summary>
        /// This one label has two description keys, DescriptionGrab and DescriptionStore, so each
        /// direction is worded separately.
        /// </summary>
        [IniReflectorValue(Section, null, "Fire Extinguisher", null)]
        internal string MiscGearFireExtinguisher;
        [IniReflectorValue(Section, null, "Grab a fire extinguisher to put out fires.", null)]
        internal string MiscGearFireExtinguisherDescriptionGrab;
        [IniReflectorValue(Section, null, "Store your fire extinguisher.", null)]
        internal string MiscGearFireExtinguisherDescriptionStore;

        /// <summary>
        /// ViewBaggedEvidence's English wording matches the title of VehicleInventory in Section2,
        /// Bagged Evidence, but the keys are separate.
        /// </summary>
        [IniReflectorValue(Section, null, "View Bagged Evidence", null)]
        internal string ViewBaggedEvidence;
        [IniReflectorValue(Section, null, "View evidence that you bagged earlier.", null)]
        internal string ViewBaggedEvidenceDescription;

        /* Weapons */
        [IniReflectorValue(Section, null, "Grab Weapon", null)]
        internal string GrabWeapon;
        /// <summary>
        /// GrabWeapon has a description but StoreWeapon does not, unlike the fire extinguisher,
        /// which has one description per direction.
        /// </summary>
        [IniReflectorValue(Section, null, "Grab a weapon from your patrol vehicle.", null)]
        internal string GrabWeaponDescription;
        [IniReflectorValue(Section, null, "Store Weapon", null)]
        internal string StoreWeapon;

        /* Spike Strips */
        [IniReflectorValue(Section, null, "Use Spike Strips", null)]
        internal string UseSpikeStrips;
        /// <summary>
        /// The spike strip key hints and the two-strip limit live in Section2, under
        /// SpikeStripsPlace and MaxSpikeStripsReached.
        /// </summary>
        [IniReflectorValue(Section, null, "Grab deployable spike strips from your patrol vehicle.", null)]
        internal string UseSpikeStripsDescription;

        /* Tint Reader */
        [IniReflectorValue(Section, null, "Use Tint Reader", null)]
        internal string UseTintReader;
        /// <summary>
        /// The tint reader's progress and result texts are in Section2: CheckingWindowTint,
        /// TintResultsNotifTitle and WindowTintResults.
        /// </summary>
        [IniReflectorValue(Section, null, "Use tint reader on the vehicle.", null)]
        internal string UseTintReaderDescription;

        /* Vehicle Search */
        [IniReflectorValue(Section, null, "Search Vehicle", null)]
        internal string SearchVehicle;
        /// <summary>
        /// This shares its English wording with PolicePedVehicleSearch and BTaskSearchVehicle
        /// further down, but the three are separate keys.
        /// </summary>
        [IniReflectorValue(Section, null, "Search the closest vehicle.", null)]
        internal string SearchVehicleDescription;

        /* Dead Ped Search */
        [IniReflectorValue(Section, null, "Search Dead Ped", null)]
        internal string SearchDeadPed;
        [IniReflectorValue(Section, null, "Search the closest dead ped.", null)]
        internal string SearchDeadPedDescription;

        /* Drag Ped */
        [IniReflectorValue(Section, null, "Drag Dead Ped", null)]
        internal string DragDeadPed;
        /// <summary>
        /// DragDeadPed has Section2 follow-ups, DragDeadPedStart and DragDeadPedInProgress.
        /// </summary>
        [IniReflectorValue(Section, null, "Drag the closest dead ped.", null)]
        internal string DragDeadPedDescription;

        /* Ask To Leave */
        [IniReflectorValue(Section, null, "Ask Ped To Leave", null)]
        internal string AskPedToLeave;
        /// <summary>
        /// AskPedToLeave's description and the NoNearbyNonStoppedPed message both single out
        /// non-stopped peds, so their wording should stay consistent.
        /// </summary>
        [IniReflectorValue(Section, null, "Ask the closest (non-stopped) ped to leave.", null)]
        internal string AskPedToLeaveDescription;

        /* Vehicle Check */
        [IniReflectorValue(Section, null, "Run Vehicle Check", null)]
        internal string RunVehicleCheck;
        /// <summary>
        /// The dispatch speech and result texts for the vehicle check live in Section2, under
        /// DispatchVehicleCheck and VehicleCheck.
        /// </summary>
        [IniReflectorValue(Section, null, "Run a dispatch check on the vehicle you are currently facing.", null)]
        internal string RunVehicleCheckDescription;

        /* Ped Check */
        [IniReflectorValue(Section, null, "Run Ped Check", null)]
        internal string RunPedCheck;
        /// <summary>
        /// ~n~ breaks this description into two lines, the second starting with Note:. Its
        /// condition, that the ped must have been identified, echoes PedCheckMoveCloser in
        /// Section2.
        /// </summary>
        [IniReflectorValue(Section, null, "Run a dispatch check on the ped you are currently facing or the one you have selected (only in vehicles).~n~Note: Only works if the ped has been identified. It works for both alive and dead identified peds.", null)]
        internal string RunPedCheckDescription;

        /* Perform CPR */
        [IniReflectorValue(Section, null, "Perform CPR", null)]
        internal string PerformCPR;
        /// <summary>
        /// This shares the Perform CPR wording with PolicePedPerformCPR and BTaskPerformCPR, which
        /// are three separate keys.
        /// </summary>
        [IniReflectorValue(Section, null, "Perform CPR on a ped.", null)]
        internal string PerformCPRDescription;

        /* Call Tow Truck */
        [IniReflectorValue(Section, null, "Call Tow Truck", null)]
        internal string CallTowTruck;
        /// <summary>
        /// CallTowTruck is the General Menu entry. DispatchTowTruck below and the Section2 Small,
        /// Large and Flatbed options each have their own descriptions.
        /// </summary>
        [IniReflectorValue(Section, null, "Calls a tow truck to pick up the closest vehicle you're facing.", null)]
        internal string CallTowTruckDescription;

        /* Misc. */
        [IniReflectorValue(Section, null, "Please step ~y~closer~s~ to a patrol vehicle.", null)]
        internal string NoNearbyPatrolVehicle;
        /// <summary>
        /// The Misc. group holds short refusal and outcome lines. Each uses ~y~ for the thing to
        /// move closer to, or ~r~not~s~ for what is missing.
        /// </summary>
        [IniReflectorValue(Section, null, "Please move ~y~closer~s~ to an unoccupied vehicle and make sure you're facing it.", null)]
        internal string NoNearbyUnoccupiedVehicle;
        [IniReflectorValue(Section, null, "Please move ~y~closer~s~ to a dead ped..", null)]
        internal string NoNearbyDeadPed;
        /// <summary>
        /// NoNarcoticsFound and NoFirearmsFound are worded for the empty case of the two testing
        /// menus, TestingDrugs and TestingFirearms.
        /// </summary>
        [IniReflectorValue(Section, null, "You do ~r~not~s~ have any narcotics to test.", null)]
        internal string NoNarcoticsFound;
        [IniReflectorValue(Section, null, "You do ~r~not~s~ have any firearms to test.", null)]
        internal string NoFirearmsFound;
        [IniReflectorValue(Section, null, "You do ~r~not~s~ have any evidence to store.", null)]
        internal string NoEvidenceFound;
        /// <summary>
        /// ~o~All~s~ highlights All in orange. This is the success line after bagging evidence, and
        /// NoEvidenceStored below is worded for having nothing stored.
        /// </summary>
        [IniReflectorValue(Section, null, "~o~All~s~ items have been moved to your vehicle storage.", null)]
        internal string EvidenceStoredResult;
        [IniReflectorValue(Section, null, "You do ~r~not~s~ have any evidence stored.", null)]
        internal string NoEvidenceStored;
        [IniReflectorValue(Section, null, "Please move closer to a non-stopped ~y~Ped~s~.", null)]
        internal string NoNearbyNonStoppedPed;

        /* Traffic Cones */
        [IniReflectorValue(Section, null, "Traffic Cones", null)]
        internal string MiscGearTrafficCones;
        /// <summary>
        /// The equip and unequip texts hold full sentences even though their names lack the
        /// Description suffix. MiscGearTrafficCones is the only short label of the three.
        /// </summary>
        [IniReflectorValue(Section, null, "Equip traffic cones to help establish scene security.", null)]
        internal string MiscGearEquipTrafficCones;

        [IniReflectorValue(Section, null, "Unequip traffic cones.", null)]
        internal string MiscGearUnequipTrafficCones;

        /// <summary>
        /// DeleteAllCones stands apart from equip and unequip and has its own description.
        /// </summary>
        [IniReflectorValue(Section, null, "Delete All Cones", null)]
        internal string DeleteAllCones;
        [IniReflectorValue(Section, null, "Deletes all cones you've placed down.", null)]
        internal string DeleteAllConesDescription;


        /*
         * Police Station Related Variables
         */

        /* Police Station menu */
        [IniReflectorValue(Section, null, "Police Station Menu", null)]
        internal string PoliceStationMenu;

        /* Jails */
        [IniReflectorValue(Section, null, "Jails", null)]
        internal string Jails;
        /// <summary>
        /// The key 0 is written into the text itself between ~y~ and ~s~, not passed through a
        /// placeholder as in DropOffSuspect below. This sentence therefore only changes when its
        /// text is edited.
        /// </summary>
        [IniReflectorValue(Section, null, "Press ~y~0~s~ on your keyboard to mark the closest jail while having the suspect grabbed or in your vehicle.", null)]
        internal string JailsDescription;
        /// <summary>
        /// {0} is filled with the key to press. If a caller passes "E" through string.Format, the
        /// English text becomes "Press E to drop off suspect." A translation must keep the
        /// placeholder for the key to appear.
        /// </summary>
        [IniReflectorValue(Section, null, "Press {0} to drop off suspect.", null)]
        internal string DropOffSuspect;
        /// <summary>
        /// This follows the same single-{0} key pattern as DropOffSuspect, adding where the key has
        /// to be pressed.
        /// </summary>
        [IniReflectorValue(Section, null, "Press {0} near the marker to leave jail.", null)]
        internal string LeaveJail;

        /// <summary>
        /// There are three drop-off choices, each a label plus a description: bring the suspect in
        /// yourself, hand over to another officer, or cancel.
        /// </summary>
        [IniReflectorValue(Section, null, "Bring Suspect In Yourself", null)]
        internal string BringSuspectInYourself;
        [IniReflectorValue(Section, null, "Bring the suspect personally into jail.", null)]
        internal string BringSuspectInYourselfDescription;
        [IniReflectorValue(Section, null, "Pass Suspect To Another Officer", null)]
        internal string PassSuspectToAnotherOfficer;
        [IniReflectorValue(Section, null, "Pass the suspect to another officer for them to bring the suspect in.", null)]
        internal string PassSuspectToAnotherOfficerDescription;
        [IniReflectorValue(Section, null, "Cancel Drop Off", null)]
        internal string CancelDropOff;
        [IniReflectorValue(Section, null, "Cancel the drop off of the suspect.", null)]
        internal string CancelDropOffDescription;


        /*
         * Traffic Stop Related Variables
         */

        /* Main Traffic Stop */
        [IniReflectorValue(Section, null, "Traffic Stop", null)]
        internal string TrafficStop;

        /// <summary>
        /// TrafficStopMenu, FootTrafficStopMenu and FootTrafficStop are three separate keys, even
        /// though two of them differ only by the word Menu.
        /// </summary>
        [IniReflectorValue(Section, null, "Traffic Stop Menu", null)]
        internal string TrafficStopMenu;

        [IniReflectorValue(Section, null, "Foot Traffic Stop Menu", null)]
        internal string FootTrafficStopMenu;

        [IniReflectorValue(Section, null, "Foot Traffic Stop", null)]
        internal string FootTrafficStop;

        /// <summary>
        /// This explains why a foot stop ended: it was replaced by a regular stop started from a
        /// vehicle. ~r~replaced~s~ marks the key word.
        /// </summary>
        [IniReflectorValue(Section, null, "Your foot traffic stop for ~o~Vehicle~s~ has been ~r~replaced~s~ by a regular traffic stop because you started one using your vehicle.", null)]
        internal string FootTrafficStopWarning;

        /// <summary>
        /// {0} is the key to press, and ~b~ colours the menu's short name blue up to ~s~.
        /// </summary>
        [IniReflectorValue(Section, null, "Press {0} to open ~b~PR~s~ menu.", null)]
        internal string OpenTrafficStopMenu;

        /// <summary>
        /// The occupant texts come as labels with descriptions: choose an occupant, then request
        /// information, speak, ask for the engine off, or ask the occupant to exit.
        /// </summary>
        [IniReflectorValue(Section, null, "Occupant", null)]
        internal string Occupant;
        [IniReflectorValue(Section, null, "Select the occupant you want to speak to.", null)]
        internal string OccupantDescription;
        [IniReflectorValue(Section, null, "Request Information", null)]
        internal string RequestInformation;
        [IniReflectorValue(Section, null, "Ask the occupant to show you their documents.", null)]
        internal string RequestInformationDescription;
        /// <summary>
        /// This is a driver-specific variant of RequestInformationDescription. The two sentences
        /// differ only in naming the driver instead of the occupant.
        /// </summary>
        [IniReflectorValue(Section, null, "Ask the driver to show you their documents.", null)]
        internal string RequestInformationDriverDescription;
        [IniReflectorValue(Section, null, "Speak To Occupant", null)]
        internal string SpeakToOccupant;
        [IniReflectorValue(Section, null, "Speak to this occupant of the vehicle.", null)]
        internal string SpeakToOccupantDescription;
        [IniReflectorValue(Section, null, "Ask Driver To Turn Off Engine", null)]
        internal string AskDriverToTurnOffEngine;
        [IniReflectorValue(Section, null, "Ask the driver to turn off their engine.", null)]
        internal string AskDriverToTurnOffEngineDescription;
        [IniReflectorValue(Section, null, "Ask Occupant To Exit Vehicle", null)]
        internal string AskOccupantToExitVehicle;
        [IniReflectorValue(Section, null, "Ask this occupant to step out of the vehicle.", null)]
        internal string AskOccupantToExitVehicleDescription;

        /* Vehicle Stop Related Variables */

        [IniReflectorValue(Section, null, "Tell the driver and other occupants that they are free to leave and end the traffic stop.", null)]
        internal string TrafficStopDismissDescription;
        /// <summary>
        /// VehicleDismissResult and VehicleLeaveConfirmation are worded for the end of a stop: the
        /// dismissal itself, and the reminder that the vehicle leaves only once the player is back
        /// in their own vehicle.
        /// </summary>
        [IniReflectorValue(Section, null, "~o~Vehicle~s~ was dismissed.", null)]
        internal string VehicleDismissResult;
        [IniReflectorValue(Section, null, "Return to ~y~your~s~ vehicle to allow the ~o~Vehicle~s~ to leave.", null)]
        internal string VehicleLeaveConfirmation;

        /// <summary>
        /// VehicleStopMenu is another menu title. The follow and pullover messages below carry the
        /// same ~o~Vehicle~s~ naming.
        /// </summary>
        [IniReflectorValue(Section, null, "Vehicle Stop Menu", null)]
        internal string VehicleStopMenu;
        [IniReflectorValue(Section, null, "~o~Vehicle~s~ is following you.", null)]
        internal string VehicleFollowInProgress;
        /// <summary>
        /// The quoted 'Stop Following' repeats the English of AskDriverToStopFollowing below as
        /// literal text. Translating that label does not change this sentence, so both need the
        /// same wording to keep the instruction accurate.
        /// </summary>
        [IniReflectorValue(Section, null, "To stop the ~o~Vehicle~s~ from following you you need to walk up to the driver, open the vehicle stop menu and ~g~press~s~ 'Stop Following'.", null)]
        internal string VehicleFollowStopInfo;
        [IniReflectorValue(Section, null, "~o~Vehicle~s~ is pulling over.", null)]
        internal string VehiclePulloverInProgress;
        /// <summary>
        /// Despite the Failed in its name, the text covers only one case, the vehicle ceasing to
        /// exist, and ~r~stopped~s~ is shown in red.
        /// </summary>
        [IniReflectorValue(Section, null, "~o~Vehicle~s~ has ~r~stopped~s~ existing.", null)]
        internal string VehiclePulloverFailed;
        [IniReflectorValue(Section, null, "~o~Vehicle~s~ has pulled over.", null)]
        internal string VehiclePulloverResult;
        /// <summary>
        /// The pullover, follow and stop-following options each come with a one-sentence
        /// description.
        /// </summary>
        [IniReflectorValue(Section, null, "Ask Driver to Pullover", null)]
        internal string AskDriverToPullover;
        [IniReflectorValue(Section, null, "Ask the driver to pull over to the side of the road and wait for you there.", null)]
        internal string AskDriverToPulloverDescription;
        [IniReflectorValue(Section, null, "Ask the driver to follow you with their vehicle.", null)]
        internal string AskDriverToFollowDescription;
        [IniReflectorValue(Section, null, "Stop Following", null)]
        internal string AskDriverToStopFollowing;
        [IniReflectorValue(Section, null, "Press to tell the driver to stop following you.", null)]
        internal string AskDriverToStopFollowingDescription;
        [IniReflectorValue(Section, null, "Initiate Traffic Stop", null)]
        internal string InitiateTrafficStop;
        /// <summary>
        /// ~n~ splits this into a main sentence and a note that only one foot traffic stop runs at
        /// a time. InitiateTrafficStopDescriptionUnavailable below is worded for hitting that
        /// limit.
        /// </summary>
        [IniReflectorValue(Section, null, "Initiates a traffic stop on foot using our custom system. This is not the same as initializing a traffic stop within LSPDFR.~n~Only one foot traffic stop can be performed per time.", null)]
        internal string InitiateTrafficStopDescription;
        [IniReflectorValue(Section, null, "Another foot traffic stop is already running. Please end that one first before you can start a new one.", null)]
        internal string InitiateTrafficStopDescriptionUnavailable;
        /// <summary>
        /// There are three alternative descriptions for the initiate option: another stop running,
        /// a pullover still in progress, or a pursuit active. InitiateTrafficStopResult is the
        /// success line.
        /// </summary>
        [IniReflectorValue(Section, null, "Please tell the driver to stop pulling over.", null)]
        internal string InitiateTrafficStopDescriptionStopPulloverTask;
        [IniReflectorValue(Section, null, "Foot traffic stops are currently unavailable because a pursuit is running in the background.", null)]
        internal string InitiateTrafficStopPursuitBlock;
        [IniReflectorValue(Section, null, "Initiated a traffic stop on ~o~Vehicle~s~.", null)]
        internal string InitiateTrafficStopResult;
        /// <summary>
        /// PulloverRoadside is a single location label. VehicleStopDismiss below holds a
        /// description-style sentence despite lacking the suffix.
        /// </summary>
        [IniReflectorValue(Section, null, "Roadside", null)]
        internal string PulloverRoadside;
        [IniReflectorValue(Section, null, "Tell the driver they are free to leave.", null)]
        internal string VehicleStopDismiss;




        /*
         * Dispatch Related Variables
         */

        /* Dispatch Menu */
        [IniReflectorValue(Section, null, "Dispatch Menu", null)]
        internal string DispatchMenu;
        /// <summary>
        /// BackupType labels the response-code choice. The code labels BackupCode1 to BackupCode3
        /// come later in the file, under Section.
        /// </summary>
        [IniReflectorValue(Section, null, "Backup Type", null)]
        internal string BackupType;
        [IniReflectorValue(Section, null, "Choose the respond code for requested backup units.", null)]
        internal string BackupTypeDescription;
        /// <summary>
        /// Each dispatch option is a label plus a description starting with Request or Calls. The
        /// female and K9 variants reuse the patrol sentence with one added clause.
        /// </summary>
        [IniReflectorValue(Section, null, "Patrol", null)]
        internal string DispatchPatrol;
        [IniReflectorValue(Section, null, "Request an additional police unit.", null)]
        internal string DispatchPatrolDescription;
        [IniReflectorValue(Section, null, "Female Patrol", null)]
        internal string DispatchFemalePatrol;
        [IniReflectorValue(Section, null, "Request an additional police unit with only female officers.", null)]
        internal string DispatchFemalePatrolDescription;
        [IniReflectorValue(Section, null, "K9 Patrol", null)]
        internal string DispatchK9Patrol;
        [IniReflectorValue(Section, null, "Request an additional police unit with a K9.", null)]
        internal string DispatchK9PatrolDescription;
        /// <summary>
        /// ~r~passenger side~s~ marks the seat side in red. The text points to the K9 unit's spawn
        /// configuration and is worded for a failed K9 patrol request.
        /// </summary>
        [IniReflectorValue(Section, null, "Please make sure your K9 Unit config allows the dog to spawn on the ~r~passenger side~s~ of the vehicle.", null)]
        internal string DispatchK9PatrolFailed;

        [IniReflectorValue(Section, null, "SWAT", null)]
        internal string DispatchSWAT;
        [IniReflectorValue(Section, null, "Request a SWAT unit.", null)]
        internal string DispatchSWATDescription;
        /// <summary>
        /// Traffic-stop backup comes in the same three variants as patrol, regular, female and K9,
        /// each with separate keys.
        /// </summary>
        [IniReflectorValue(Section, null, "Traffic Stop Backup", null)]
        internal string DispatchTrafficStop;
        [IniReflectorValue(Section, null, "Request an additional police unit to support your traffic stop.", null)]
        internal string DispatchTrafficStopDescription;
        [IniReflectorValue(Section, null, "Female Traffic Stop Backup", null)]
        internal string DispatchFemaleTrafficStop;
        [IniReflectorValue(Section, null, "Request an additional police unit with only female officers to support your traffic stop.", null)]
        internal string DispatchFemaleTrafficStopDescription;
        [IniReflectorValue(Section, null, "K9 Traffic Stop Backup", null)]
        internal string DispatchK9TrafficStop;
        [IniReflectorValue(Section, null, "Request an additional police unit with a K9 to support your traffic stop.", null)]
        internal string DispatchK9TrafficStopDescription;
        /// <summary>
        /// RequestPrisonerTransport here and BackupPrisonerTransport later both read Prisoner
        /// Transport in English, but they are separate keys.
        /// </summary>
        [IniReflectorValue(Section, null, "Prisoner Transport", null)]
        internal string RequestPrisonerTransport;
        [IniReflectorValue(Section, null, "Request a police unit from the local department to transport this suspect to a police station.", null)]
        internal string RequestPrisonerTransportDescription;
        /// <summary>
        /// Fire, ambulance, coroner, tow and animal control follow the same label-and-description
        /// layout.
        /// </summary>
        [IniReflectorValue(Section, null, "Fire Truck", null)]
        internal string DispatchFireTruck;
        [IniReflectorValue(Section, null, "Request a fire truck unit from the local fire department.", null)]
        internal string DispatchFireTruckDescription;
        [IniReflectorValue(Section, null, "Ambulance", null)]
        internal string DispatchAmbulance;
        [IniReflectorValue(Section, null, "Request an ambulance unit from the local hospital.", null)]
        internal string DispatchAmbulanceDescription;
        [IniReflectorValue(Section, null, "Coroner", null)]
        internal string DispatchCoroner;
        [IniReflectorValue(Section, null, "Request a coroner unit from the local county coroner.", null)]
        internal string DispatchCoronerDescription;
        [IniReflectorValue(Section, null, "Tow Truck", null)]
        internal string DispatchTowTruck;
        [IniReflectorValue(Section, null, "Calls a tow truck to the scene.", null)]
        internal string DispatchTowTruckDescription;
        [IniReflectorValue(Section, null, "Animal Control", null)]
        internal string DispatchAnimalControl;
        [IniReflectorValue(Section, null, "Request an animal control unit from the local animal control department.", null)]
        internal string DispatchAnimalControlDescription;
        [IniReflectorValue(Section, null, "Request Air", null)]
        internal string DispatchAir;
        [IniReflectorValue(Section, null, "Request a police helicopter unit.", null)]
        internal string DispatchAirDescription;
        /// <summary>
        /// {0} takes a unit name. Formatted with "SWAT", it reads "Request an additional SWAT
        /// unit."
        /// </summary>
        [IniReflectorValue(Section, null, "Request an additional {0} unit.", null)]
        internal string DispatchSpecialUnitDescription;
        [IniReflectorValue(Section, null, "Spikestrips", null)]
        internal string DispatchSpikestrips;
        /// <summary>
        /// Spike strip dispatch has two refusal texts elsewhere: BackupSpikeStripsFailed for foot
        /// pursuits and NoPursuitForSpikeStripsBackup for when no pursuit is running.
        /// </summary>
        [IniReflectorValue(Section, null, "Calls in Spike Strips to be deployed on the closest suspect vehicle.", null)]
        internal string DispatchSpikestripsDescription;
        [IniReflectorValue(Section, null, "Current Task", null)]
        internal string BackupCurrentTask;
        /// <summary>
        /// {0} is the key for the teleport. FastDispatchCompleted below is the confirmation, and
        /// both use ~b~ for the teleport wording.
        /// </summary>
        [IniReflectorValue(Section, null, "Press {0} to ~b~teleport~s~ the unit to their destination.", null)]
        internal string FastDispatchSuggestion;
        [IniReflectorValue(Section, null, "All dispatched units have been ~b~teleported~s~ to their destination.", null)]
        internal string FastDispatchCompleted;
        /// <summary>
        /// ~b~dismissed~s~ uses the same blue as the teleport messages above.
        /// </summary>
        [IniReflectorValue(Section, null, "All active units have been ~b~dismissed~s~.", null)]
        internal string DismissAllUnitsCompleted;

        /* Backup Manager */
        [IniReflectorValue(Section, null, "Backup Manager Menu", null)]
        internal string BackupManagerMenu;
        /// <summary>
        /// NoActiveUnits and its description are worded for an empty unit list.
        /// ActiveUnitDescription is the text for a listed unit.
        /// </summary>
        [IniReflectorValue(Section, null, "No Active Units", null)]
        internal string NoActiveUnits;
        [IniReflectorValue(Section, null, "There are no active backup units that can be managed.", null)]
        internal string NoActiveUnitsDescription;
        [IniReflectorValue(Section, null, "Press to manage the selected unit.", null)]
        internal string ActiveUnitDescription;
        /// <summary>
        /// PartnersDescription explains the Partners label among the unit types above.
        /// </summary>
        [IniReflectorValue(Section, null, "Spawns and manages partners.", null)]
        internal string PartnersDescription;
        /// <summary>
        /// This is worded for a unit that stopped being active after it was listed.
        /// </summary>
        [IniReflectorValue(Section, null, "The selected backup unit is no longer active. Please choose a different one from the backup manager.", null)]
        internal string BackupUnitInactive;

        /// <summary>
        /// ~n~ adds a second line warning about the ~r~Force~s~ option. That word is literal text
        /// here, separate from the Force label field.
        /// </summary>
        [IniReflectorValue(Section, null, "Dismiss this backup unit and mark it as inactive.~n~Note: Using ~r~Force~s~ might cause issues, use it at your own risk!", null)]
        internal string BackupUnitDismissDescription;
        /// <summary>
        /// This dismissal refusal is specific to felony stops. The FelonyStop texts in Section2
        /// cover the rest of that procedure.
        /// </summary>
        [IniReflectorValue(Section, null, "A traffic stop unit in an active felony stop cannot be dismissed.", null)]
        internal string BackupFelonyStopUnitDismissForbidden;
        [IniReflectorValue(Section, null, "The task that the backup unit is currently executing.", null)]
        internal string BackupUnitCurrentTaskDescription;
        /// <summary>
        /// There are three tow refusals: no empty vehicle found, a flatbed required, and a vehicle
        /// already assigned. Each highlights its key word with ~r~ or ~y~.
        /// </summary>
        [IniReflectorValue(Section, null, "Could ~r~not~s~ find any empty vehicle to tow. Please make sure you are ~y~facing~s~ it correctly.", null)]
        internal string BackupUnitTowNoVehicleFound;
        [IniReflectorValue(Section, null, "Only a ~y~FLATBED~s~ tow truck can be used to tow this vehicle.", null)]
        internal string BackupUnitTowFlatbedRequired;
        [IniReflectorValue(Section, null, "This vehicle is ~y~already~s~ being towed.", null)]
        internal string BackupUnitTowAlreadyAssigned;
        /// <summary>
        /// Manage texts follow for each unit kind, officer, fire fighter and medic, plus transport
        /// and K9 inspection actions.
        /// </summary>
        [IniReflectorValue(Section, null, "Manage Officer", null)]
        internal string PatrolUnitManageOfficer;
        [IniReflectorValue(Section, null, "Manages the selected officer.", null)]
        internal string PatrolUnitManageOfficerDescription;
        [IniReflectorValue(Section, null, "Transport Ped", null)]
        internal string PatrolUnitTransportPed;
        [IniReflectorValue(Section, null, "Takes the selected arrested ped to jail.", null)]
        internal string PatrolUnitTransportPedDescription;
        [IniReflectorValue(Section, null, "Manage Fire Fighter", null)]
        internal string FireUnitManageFireFighter;
        [IniReflectorValue(Section, null, "Manages the selected fire fighter.", null)]
        internal string FireUnitManageFireFighterDescription;
        [IniReflectorValue(Section, null, "Manage Medic", null)]
        internal string EMSUnitManageMedic;
        [IniReflectorValue(Section, null, "Manages the selected medic.", null)]
        internal string EMSUnitManageMedicDescription;
        /// <summary>
        /// EMSUnitTransportPed shares the English label Transport Ped with PatrolUnitTransportPed.
        /// Only the descriptions tell them apart: hospital versus jail.
        /// </summary>
        [IniReflectorValue(Section, null, "Transport Ped", null)]
        internal string EMSUnitTransportPed;
        [IniReflectorValue(Section, null, "Takes the selected stopped ped to a hospital.", null)]
        internal string EMSUnitTransportPedDescription;
        [IniReflectorValue(Section, null, "K9 Inspect Ped", null)]
        internal string K9PatrolUnitInspectPed;
        [IniReflectorValue(Section, null, "Makes the K9 inspect the selected ped.", null)]
        internal string K9PatrolUnitInspectPedDescription;
        [IniReflectorValue(Section, null, "K9 Inspect Vehicle", null)]
        internal string K9PatrolUnitInspectVehicle;
        [IniReflectorValue(Section, null, "Makes the K9 inspect the selected vehicle.", null)]
        internal string K9PatrolUnitInspectVehicleDescription;

        /* Partner Manager */
        [IniReflectorValue(Section, null, "Spawn Partner", null)]
        internal string SpawnPartner;
        [IniReflectorValue(Section, null, "Spawns a police partner.", null)]
        internal string SpawnPartnerDescription;
        /// <summary>
        /// The label shortens Partner to P. to stay brief, and the long description below explains
        /// the options.
        /// </summary>
        [IniReflectorValue(Section, null, "Spawn P. & Copy Clothes", null)]
        internal string SpawnPartnerPlayerClothes;
        /// <summary>
        /// Two ~n~ breaks make three lines: the main sentence, a note about masks and a note about
        /// SWAT. The options it mentions are labelled by SpawnPartnerDefault, SpawnPartnerIsSwat,
        /// SpawnPartnerHasMask and SpawnPartnerHasMaskAndIsSwat below.
        /// </summary>
        [IniReflectorValue(Section, null, "Spawns a partner with the same clothes as your MP ped.~n~Note: If your ped is wearing a mask, it is recommended to select that scroller option.~n~Including 'SWAT' will change the combat behavior of the partner.", null)]
        internal string SpawnPartnerPlayerClothesDescription;
        /// <summary>
        /// The four option labels run in the order Default, Is SWAT, Has Mask, Mask + SWAT, and the
        /// last combines the middle two.
        /// </summary>
        [IniReflectorValue(Section, null, "Default", null)]
        internal string SpawnPartnerDefault;
        [IniReflectorValue(Section, null, "Is SWAT", null)]
        internal string SpawnPartnerIsSwat;
        [IniReflectorValue(Section, null, "Has Mask", null)]
        internal string SpawnPartnerHasMask;
        [IniReflectorValue(Section, null, "Mask + SWAT", null)]
        internal string SpawnPartnerHasMaskAndIsSwat;
        /// <summary>
        /// ~y~MP~s~ highlights the abbreviation. The text is worded for a ped that is not MP.
        /// </summary>
        [IniReflectorValue(Section, null, "This feature is only available for ~y~MP~s~ peds.", null)]
        internal string SpawnPartnerPlayerClothesUnavailable;
        [IniReflectorValue(Section, null, "Spawn K9 Partner", null)]
        internal string SpawnK9Partner;
        [IniReflectorValue(Section, null, "Spawns a K9 partner.", null)]
        internal string SpawnK9PartnerDescription;
        [IniReflectorValue(Section, null, "Exit Vehicle", null)]
        internal string PartnerExitVehicle;
        [IniReflectorValue(Section, null, "Manage Partner", null)]
        internal string PartnerUnitManagePartner;
        [IniReflectorValue(Section, null, "Manages the selected partner.", null)]
        internal string PartnerUnitManagePartnerDescription;
        /// <summary>
        /// Unlike MaxStoppedVehiclesReached, this limit message carries no placeholder, so no
        /// number is shown in it.
        /// </summary>
        [IniReflectorValue(Section, null, "You have reached the ~y~maximum~s~ amount of partners.", null)]
        internal string PartnerReachedMaxCount;
        /// <summary>
        /// {0} holds the partner's name, wrapped in ~b~...~s~ so it shows blue. PartnerDismissed
        /// further down uses the same shape.
        /// </summary>
        [IniReflectorValue(Section, null, "~b~{0}~s~ has been recruited.", null)]
        internal string PartnerRecruited;
        [IniReflectorValue(Section, null, "Makes the officer no longer a partner and dismisses them.", null)]
        internal string PartnerDismissDescription;
        /// <summary>
        /// The limit of one K9 partner appears only as the word ~y~one~s~ in the text.
        /// </summary>
        [IniReflectorValue(Section, null, "You can only have ~y~one~s~ K9 partner at a time.", null)]
        internal string PartnerK9AlreadyExists;

        /* Tow Unit Manager */
        [IniReflectorValue(Section, null, "Tow Vehicle", null)]
        internal string TowUnitTowVehicle;
        /// <summary>
        /// The description says the unit is dismissed after towing. TowUnitTowing is the status
        /// line worded for the tow starting.
        /// </summary>
        [IniReflectorValue(Section, null, "Tow the closest vehicle your character is facing and dismiss the unit.", null)]
        internal string TowUnitTowVehicleDescription;
        [IniReflectorValue(Section, null, "~o~Vehicle~s~ will be towed.", null)]
        internal string TowUnitTowing;

        /* Backup Submenu */
        [IniReflectorValue(Section, null, "The selected backup ped is no longer available. Please choose a different one from the backup submenu.", null)]
        internal string BackupPedInactive;
        /// <summary>
        /// BackupPedCurrentTaskDescription mirrors BackupUnitCurrentTaskDescription, with one
        /// worded for a ped and the other for a unit.
        /// </summary>
        [IniReflectorValue(Section, null, "The task that the backup ped is currently executing.", null)]
        internal string BackupPedCurrentTaskDescription;
        /// <summary>
        /// This has the same English text as the Status label above but a separate key, so it can
        /// be translated independently.
        /// </summary>
        [IniReflectorValue(Section, null, "Status", null)]
        internal string BackupPedCurrentStatus;
        /// <summary>
        /// One ~n~ break separates the warning note. PolicePedStayInPlaceDescription mentions a
        /// ~r~Status~s~ button as literal text rather than reading this field.
        /// </summary>
        [IniReflectorValue(Section, null, "The current status of the backup ped. Activating this will forcefully reset the ped's status and tasks.~n~Note: Usually you should not have to do that unless the ped seems to have glitched (please report). Do ~r~not~s~ report issues caused by pressing this when it was not necessary!", null)]
        internal string BackupPedCurrentStatusDescription;
        /// <summary>
        /// BackupActionUnavailable and BackupPedNoEntitiesToSelect are the two general refusals
        /// worded for backup ped actions.
        /// </summary>
        [IniReflectorValue(Section, null, "Either the ped/unit is not available or this entity is no longer eligible for this action.", null)]
        internal string BackupActionUnavailable;
        [IniReflectorValue(Section, null, "There are no eligible entities for this action.", null)]
        internal string BackupPedNoEntitiesToSelect;

        /// <summary>
        /// The officer actions are recruit, arrest, search ped, search vehicle, CPR and stay in
        /// place, each a label with a description.
        /// </summary>
        [IniReflectorValue(Section, null, "Recruit As Partner", null)]
        internal string PolicePedRecruit;
        [IniReflectorValue(Section, null, "Recruits this officer as a partner.", null)]
        internal string PolicePedRecruitDescription;
        [IniReflectorValue(Section, null, "Arrest Ped", null)]
        internal string PolicePedArrest;
        [IniReflectorValue(Section, null, "Arrests the selected stopped ped.", null)]
        internal string PolicePedArrestDescription;
        [IniReflectorValue(Section, null, "Search Ped", null)]
        internal string PolicePedSearch;
        [IniReflectorValue(Section, null, "Searches the selected ped.", null)]
        internal string PolicePedSearchDescription;
        [IniReflectorValue(Section, null, "Search Vehicle", null)]
        internal string PolicePedVehicleSearch;
        [IniReflectorValue(Section, null, "Searches the selected vehicle.", null)]
        internal string PolicePedVehicleSearchDescription;
        [IniReflectorValue(Section, null, "Perform CPR", null)]
        internal string PolicePedPerformCPR;
        [IniReflectorValue(Section, null, "Performs CPR on the selected ped.", null)]
        internal string PolicePedPerformCPRDescription;
        [IniReflectorValue(Section, null, "Stay In Place", null)]
        internal string PolicePedStayInPlace;
        /// <summary>
        /// The two ~h~ tokens open and close the emphasised span. ~r~Status~s~ inside it is literal
        /// text matching the English of BackupPedCurrentStatus.
        /// </summary>
        [IniReflectorValue(Section, null, "Makes this officer stay in it's current place unless interrupted.~n~You can stop this task by ~h~pressing the ~r~Status~s~~h~ button at the top.", null)]
        internal string PolicePedStayInPlaceDescription;

        /// <summary>
        /// K9InspectResult is the heading. The Alert and None lines below use red for an alert and
        /// green for none.
        /// </summary>
        [IniReflectorValue(Section, null, "K9 Inspection", null)]
        internal string K9InspectResult;
        [IniReflectorValue(Section, null, "The K9 has ~r~alerted~s~ to something suspicious.", null)]
        internal string K9InspectResultAlert;
        [IniReflectorValue(Section, null, "The K9 has ~g~not~s~ alerted to anything.", null)]
        internal string K9InspectResultNone;
        /// <summary>
        /// MedicalPedEvaluate's two results, Hospital and Jail, use red and green to show the
        /// outcome.
        /// </summary>
        [IniReflectorValue(Section, null, "Evaluate Ped", null)]
        internal string MedicalPedEvaluate;
        [IniReflectorValue(Section, null, "Evaluates the selected stopped ped to determine whether it's safe to transport them to jail.", null)]
        internal string MedicalPedEvaluateDescription;
        [IniReflectorValue(Section, null, "Ped Evaluation", null)]
        internal string MedicalPedEvaluateResult;
        [IniReflectorValue(Section, null, "Based on the condition of ~o~Ped~s~, it is suggested they be transported to a ~r~hospital~s~.", null)]
        internal string MedicalPedEvaluateResultHospital;
        [IniReflectorValue(Section, null, "Based on the condition of ~o~Ped~s~, they are medically ~g~cleared~s~ to be transported to jail.", null)]
        internal string MedicalPedEvaluateResultJail;
        /// <summary>
        /// PartnerExitVehicleDescription explains the PartnerExitVehicle label from the Partner
        /// Manager group above.
        /// </summary>
        [IniReflectorValue(Section, null, "Makes the partner exits its current vehicle.", null)]
        internal string PartnerExitVehicleDescription;
        [IniReflectorValue(Section, null, "Enter Vehicle", null)]
        internal string PartnerEnterVehicle;
        [IniReflectorValue(Section, null, "Enters the vehicle you are currently sitting in.", null)]
        internal string PartnerEnterVehicleDescription;
        /// <summary>
        /// PartnerEnterNoPlayerVehicle and PartnerEnterSeatUnavailable are the two refusals worded
        /// for entering a vehicle.
        /// </summary>
        [IniReflectorValue(Section, null, "You are ~r~not~s~ in any vehicle.", null)]
        internal string PartnerEnterNoPlayerVehicle;
        [IniReflectorValue(Section, null, "The selected seat is either already ~r~occupied~s~ or another ped is ~y~entering~s~ it.", null)]
        internal string PartnerEnterSeatUnavailable;
        /// <summary>
        /// {0} is the partner's name in blue, the same form as PartnerRecruited.
        /// </summary>
        [IniReflectorValue(Section, null, "~b~{0}~s~ was dismissed.", null)]
        internal string PartnerDismissed;
        [IniReflectorValue(Section, null, "~b~Partner~s~ is entering your vehicle.", null)]
        internal string PartnerEnteringVehicle;
        [IniReflectorValue(Section, null, "~b~Partner~s~ is exiting their vehicle.", null)]
        internal string PartnerExitingVehicle;

        /// <summary>
        /// The description says this switches between two pages, labelled K9PartnerPageManage and
        /// K9PartnerPageAppearance.
        /// </summary>
        [IniReflectorValue(Section, null, "Page", null)]
        internal string K9PartnerPage;
        [IniReflectorValue(Section, null, "Chooses between managing the K9 or altering its appearance.", null)]
        internal string K9PartnerPageDescription;
        [IniReflectorValue(Section, null, "Manage", null)]
        internal string K9PartnerPageManage;
        [IniReflectorValue(Section, null, "Appearance", null)]
        internal string K9PartnerPageAppearance;
        /// <summary>
        /// The K9 exit and enter labels repeat the partner ones in English but are their own keys.
        /// The K9 enters the vehicle the player faces, while the partner's text speaks of the one
        /// the player sits in.
        /// </summary>
        [IniReflectorValue(Section, null, "Exit Vehicle", null)]
        internal string K9PartnerExitVehicle;
        [IniReflectorValue(Section, null, "Gets the K9 out of its current vehicle.", null)]
        internal string K9PartnerExitVehicleDescription;
        [IniReflectorValue(Section, null, "Enter Vehicle", null)]
        internal string K9PartnerEnterVehicle;
        [IniReflectorValue(Section, null, "Puts the K9 into the vehicle you are facing.", null)]
        internal string K9PartnerEnterVehicleDescription;
        [IniReflectorValue(Section, null, "Pet", null)]
        internal string K9PartnerPet;
        [IniReflectorValue(Section, null, "Pets the K9 to shows him he's such a good boy!", null)]
        internal string K9PartnerPetDescription;
        /// <summary>
        /// This names the two seats available for the K9, rear and front passenger-side, both in
        /// yellow.
        /// </summary>
        [IniReflectorValue(Section, null, "Neither the ~y~rear passenger-side seat~s~ nor the ~y~front passenger-side seat~s~ are available.", null)]
        internal string K9PartnerEnterVehicleSeatUnavailable;
        [IniReflectorValue(Section, null, "Dismisses the K9.", null)]
        internal string K9PartnerDismissDescription;
        [IniReflectorValue(Section, null, "The K9 is currently in a vehicle and needs to ~y~leave it~s~ first.", null)]
        internal string K9PartnerExitVehicleRequired;
        /// <summary>
        /// There are three appearance options, face, shirt and accessory texture, each with its own
        /// description.
        /// </summary>
        [IniReflectorValue(Section, null, "Face Texture", null)]
        internal string K9PartnerFaceTexture;
        [IniReflectorValue(Section, null, "Changes the texture of the K9's face component.", null)]
        internal string K9PartnerFaceTextureDescription;
        [IniReflectorValue(Section, null, "Shirt Texture", null)]
        internal string K9PartnerShirtTexture;
        [IniReflectorValue(Section, null, "Changes the texture of the K9's shirt component.", null)]
        internal string K9PartnerShirtTextureDescription;
        [IniReflectorValue(Section, null, "Accessory Texture", null)]
        internal string K9PartnerAccessoryTexture;
        [IniReflectorValue(Section, null, "Changes the texture of the K9's accessory component.", null)]
        internal string K9PartnerAccessoryTextureDescription;
        /// <summary>
        /// {0} is the key for the remote door, so formatted with "G" it reads "Press G in order to
        /// ~y~remotely~s~ open the K9's door and let it out." The targeting hints below use the
        /// same single-{0} shape.
        /// </summary>
        [IniReflectorValue(Section, null, "Press {0} in order to ~y~remotely~s~ open the K9's door and let it out.", null)]
        internal string K9PartnerRemoteOpenInfo;
        [IniReflectorValue(Section, null, "~b~K9~s~ has been let ~g~out~s~ remotely.", null)]
        internal string K9PartnerRemoteOpen;
        [IniReflectorValue(Section, null, "Press {0} while aiming at a ped to select it as target.", null)]
        internal string K9PartnerAttackInfo;
        /// <summary>
        /// Confirm and stop are worded as a pair, red for attack and green for stop.
        /// K9PartnerAttackStopInfo is worded to confirm the stop.
        /// </summary>
        [IniReflectorValue(Section, null, "Press {0} while aiming at this ped to ~r~attack~s~ it.", null)]
        internal string K9PartnerAttackConfirm;
        [IniReflectorValue(Section, null, "Press {0} while aiming at this ped to ~g~stop~s~ attacking it.", null)]
        internal string K9PartnerAttackStop;
        [IniReflectorValue(Section, null, "Ordered ~b~K9~s~ to ~g~stop~s~ attacking this ped.", null)]
        internal string K9PartnerAttackStopInfo;
        [IniReflectorValue(Section, null, "~b~K9~s~ is inspecting.", null)]
        internal string K9PartnerInspecting;

        /* Backup Ped Current Tasks */
        [IniReflectorValue(Section, null, "En Route", null)]
        internal string BTaskEnRoute;
        /// <summary>
        /// The BTask fields hold short task names. Several repeat wording from menu labels, such as
        /// Arrest, Search Ped, Search Vehicle, Perform CPR and Stay In Place, but each is a
        /// separate key.
        /// </summary>
        [IniReflectorValue(Section, null, "Enter Vehicle", null)]
        internal string BTaskEnterVehicle;
        [IniReflectorValue(Section, null, "Leave Vehicle", null)]
        internal string BTaskLeaveVehicle;
        [IniReflectorValue(Section, null, "Cruise", null)]
        internal string BTaskCruising;
        [IniReflectorValue(Section, null, "Tow Vehicle", null)]
        internal string BTaskTowingVehicle;
        [IniReflectorValue(Section, null, "Walk To Position", null)]
        internal string BTaskGoToPosition;
        [IniReflectorValue(Section, null, "Walk To Entity", null)]
        internal string BTaskGoToEntityOnFoot;
        [IniReflectorValue(Section, null, "Walk To Position, Aim", null)]
        internal string BTaskGoToPositionOnFootWhileAiming;
        [IniReflectorValue(Section, null, "Walk To Entity, Aim", null)]
        internal string BTaskGoToEntityOnFootWhileAiming;
        /// <summary>
        /// Walk To Pullover and Walk To Felony Stop further down are the two positioning task
        /// names.
        /// </summary>
        [IniReflectorValue(Section, null, "Walk To Pullover", null)]
        internal string BTaskAchieveTrafficStopBackupPosition;
        [IniReflectorValue(Section, null, "Put Into Vehicle", null)]
        internal string BTaskPutSuspectIntoVehicle;
        [IniReflectorValue(Section, null, "Arrest", null)]
        internal string BTaskArrestSuspect;
        [IniReflectorValue(Section, null, "Search Ped", null)]
        internal string BTaskSearchSuspect;
        [IniReflectorValue(Section, null, "Search Vehicle", null)]
        internal string BTaskSearchVehicle;
        [IniReflectorValue(Section, null, "Perform CPR", null)]
        internal string BTaskPerformCPR;
        [IniReflectorValue(Section, null, "Patient Into Ambulance", null)]
        internal string BTaskPutPatientIntoAmbulance;
        [IniReflectorValue(Section, null, "K9 Exit Vehicle", null)]
        internal string BTaskK9ExitVehicle;
        [IniReflectorValue(Section, null, "K9 Enter Vehicle", null)]
        internal string BTaskK9EnterVehicle;
        [IniReflectorValue(Section, null, "K9 Inspect Ped", null)]
        internal string BTaskK9InspectPed;
        [IniReflectorValue(Section, null, "K9 Inspect Vehicle", null)]
        internal string BTaskK9InspectVehicle;
        [IniReflectorValue(Section, null, "Pet K9", null)]
        internal string BTaskPetK9;
        [IniReflectorValue(Section, null, "Follow Entity", null)]
        internal string BTaskFollowEntity;
        [IniReflectorValue(Section, null, "Body Bag Into Vehicle", null)]
        internal string BTaskPutBodyBagIntoVehicle;
        [IniReflectorValue(Section, null, "Examine Dead Ped", null)]
        internal string BTaskExamineDeadPed;
        [IniReflectorValue(Section, null, "Catch Animal", null)]
        internal string BTaskCatchAnimal;
        [IniReflectorValue(Section, null, "Park", null)]
        internal string BTaskParkAtPosition;
        [IniReflectorValue(Section, null, "Walk To Felony Stop", null)]
        internal string BTaskAchieveFelonyStopBackupPosition;
        [IniReflectorValue(Section, null, "Clear Vehicle", null)]
        internal string BTaskClearVehicle;
        [IniReflectorValue(Section, null, "Spikestrip", null)]
        internal string BTaskSpikestrip;
        [IniReflectorValue(Section, null, "Treat Patient", null)]
        internal string BTaskTreatPatient;
        [IniReflectorValue(Section, null, "Stay In Place", null)]
        internal string BTaskStayInPlace;
        [IniReflectorValue(Section, null, "Evaluate Subject", null)]
        internal string BTaskEvaluateSubject;

        /* Additional Stuff */
        [IniReflectorValue(Section, null, "Questioning", null)]
        internal string Questioning;
        [IniReflectorValue(Section, null, "Select a category of conversations.", null)]
        internal string QuestioningDescription;
        /// <summary>
        /// This mentions .XML as the place to check, and it is worded for a ped with no answers for
        /// the chosen parameters.
        /// </summary>
        [IniReflectorValue(Section, null, "The ped does ~r~not~s~ have any viable answers for current parameters (double check your .XML).", null)]
        internal string NoQuestions;

        [IniReflectorValue(Section, null, "Choose an item to test.", null)]
        internal string TestingChooseItem;
        [IniReflectorValue(Section, null, "Narcotics Testing", null)]
        internal string TestingDrugs;
        [IniReflectorValue(Section, null, "Test found narcotics and find out what drugs they contain.", null)]
        internal string TestingDrugsPreDescription;
        [IniReflectorValue(Section, null, "Choose the drug category you want to test for.", null)]
        internal string TestingDrugsDescription;
        /// <summary>
        /// The text ends with a colon and no trailing space, so anything placed after it needs its
        /// own separator.
        /// </summary>
        [IniReflectorValue(Section, null, "Can be used to test:", null)]
        internal string TestingDrugsOptionsDescription;
        /// <summary>
        /// There are four drug test labels, listed in the same order as the categories Finish
        /// registers for observations: Opioid, Hallucinogen, Amphetamine, Antipsychotic.
        /// </summary>
        [IniReflectorValue(Section, null, "Opioid Test", null)]
        internal string TestingOpioids;
        [IniReflectorValue(Section, null, "Hallucinogen Test", null)]
        internal string TestingHallucinogens;
        [IniReflectorValue(Section, null, "Amphetamine Test", null)]
        internal string TestingAmphetamines;
        [IniReflectorValue(Section, null, "Antipsychotics Test", null)]
        internal string TestingAntipsychotics;

        /// <summary>
        /// TestingFirearms comes with its pre-description, and NoFirearmsFound is the empty-case
        /// text.
        /// </summary>
        [IniReflectorValue(Section, null, "Firearm Testing", null)]
        internal string TestingFirearms;
        [IniReflectorValue(Section, null, "Test found firearms and find out who they are registered to.", null)]
        internal string TestingFirearmsPreDescription;


        /*
         * Localization 2
         */


        [IniReflectorValue(Section2, null, "Small", null)]
        internal string SmallTowTruck;
        /// <summary>
        /// Small, Large and Flatbed are Section2 labels. Each description uses the same sentence
        /// frame with only the size word changed.
        /// </summary>
        [IniReflectorValue(Section2, null, "Calls a small tow truck to tow the vehicle in front of you.", null)]
        internal string CallSmallTowTruckDescription;

        [IniReflectorValue(Section2, null, "Large", null)]
        internal string LargeTowTruck;
        [IniReflectorValue(Section2, null, "Calls a large tow truck to tow the vehicle in front of you.", null)]
        internal string CallLargeTowTruckDescription;

        /// <summary>
        /// BackupUnitTowFlatbedRequired in Section writes ~y~FLATBED~s~ in capitals as literal
        /// text, separate from this label.
        /// </summary>
        [IniReflectorValue(Section2, null, "Flatbed", null)]
        internal string FlatbedTowTruck;
        [IniReflectorValue(Section2, null, "Calls a flatbed tow truck to tow the vehicle in front of you.", null)]
        internal string CallFlatbedTowTruckDescription;
        

        /// <summary>
        /// From here the fields use Section again, though Section2 fields sit above and below. The
        /// section argument, not the position in the file, decides where each field belongs.
        /// </summary>
        [IniReflectorValue(Section, null, "Backup", null)]
        internal string Backup;
        /// <summary>
        /// These are the three code labels for the BackupType response choice.
        /// </summary>
        [IniReflectorValue(Section, null, "Code 1", null)]
        internal string BackupCode1;
        [IniReflectorValue(Section, null, "Code 2", null)]
        internal string BackupCode2;
        [IniReflectorValue(Section, null, "Code 3", null)]
        internal string BackupCode3;
        [IniReflectorValue(Section, null, "Air Support", null)]
        internal string AirSupport;
        [IniReflectorValue(Section, null, "Local Patrol", null)]
        internal string BackupLocalPatrol;



        /// <summary>
        /// BackupPrisonerTransport is one more Prisoner Transport label, alongside
        /// RequestPrisonerTransport. BackupPrisonerTransportExistsForSuspect below is worded to
        /// refuse a second transport for the same suspect.
        /// </summary>
        [IniReflectorValue(Section, null, "Prisoner Transport", null)]
        internal string BackupPrisonerTransport;
        [IniReflectorValue(Section, null, "A prisoner transport is ~y~already~s~ being dispatched to this suspect.", null)]
        internal string BackupPrisonerTransportExistsForSuspect;
        /// <summary>
        /// Each prisoner transport failure names one reason: an entity ceased to exist, the vehicle
        /// is fully occupied, the suspect cannot be grabbed, or the vehicle is full or has no
        /// enterable seats.
        /// </summary>
        [IniReflectorValue(Section, null, "Your prisoner transport was ~r~canceled~s~ because the transport officer, the transport vehicle or the suspect ~y~ceased~s~ to exist.", null)]
        internal string BackupPrisonerTransportFailedEntities;
        [IniReflectorValue(Section, null, "Your prisoner transport was ~r~canceled~s~ because the transport vehicle is ~y~completely~s~ occupied.", null)]
        internal string BackupPrisonerTransportFailedSeats;
        [IniReflectorValue(Section, null, "Your prisoner transport was ~r~canceled~s~ because the transport officer is unable to ~y~grab~s~ the suspect.", null)]
        internal string BackupPrisonerTransportFailedGrab;
        /// <summary>
        /// FailedSeats and FailedSeat are distinct keys with overlapping meaning, and each is
        /// translated on its own.
        /// </summary>
        [IniReflectorValue(Section, null, "Your prisoner transport was ~r~canceled~s~ because the vehicle is full or the vehicle model does not have enterable seats.", null)]
        internal string BackupPrisonerTransportFailedSeat;



        /// <summary>
        /// {0} fills the parentheses. Formatted with "Code 3", the English reads "~g~Requesting~s~
        /// an additional backup unit from dispatch (Code 3)."
        /// </summary>
        [IniReflectorValue(Section, null, "~g~Requesting~s~ an additional backup unit from dispatch ({0}).", null)]
        internal string BackupDispatched;

        /// <summary>
        /// This is worded for the wait before a traffic-stop patrol unit is sent.
        /// </summary>
        [IniReflectorValue(Section, null, "A patrol unit will be dispatched as soon as the suspect ~y~stopped~s~ their vehicle.", null)]
        internal string BackupTrafficStopWaitForSuspect;



        /// <summary>
        /// BackupTowUnit, its failure line and BackupSpikeStripsFailed close this Section group.
        /// </summary>
        [IniReflectorValue(Section, null, "Tow Truck", null)]
        internal string BackupTowUnit;
        [IniReflectorValue(Section, null, "Your tow truck was ~r~canceled~s~ because the vehicle to tow ~y~ceased~s~ to exist.", null)]
        internal string BackupTowUnitFailedVehicle;

        [IniReflectorValue(Section, null, "Spike strips can ~r~not~s~ be dispatched to foot pursuits.", null)]
        internal string BackupSpikeStripsFailed;
        
        // COD

        [IniReflectorValue(Section, null, "Unknown", null)]
        internal string CodUnknown;
        /// <summary>
        /// The Cod fields hold short phrases describing how a ped died. CoronerCod and
        /// AnimalControlCod below each have one {0} slot suited to such a phrase.
        /// </summary>
        [IniReflectorValue(Section, null, "Explosion", null)]
        internal string CodExplosion;
        [IniReflectorValue(Section, null, "Wounded By Sharp Object", null)]
        internal string CodSharpObject;
        [IniReflectorValue(Section, null, "Killed By Some Axe", null)]
        internal string CodAxe;
        [IniReflectorValue(Section, null, "Killed By Blunt Force Trauma", null)]
        internal string CodBluntForceTrauma;
        [IniReflectorValue(Section, null, "Shot By Handgun", null)]
        internal string CodShotByHandgun;
        [IniReflectorValue(Section, null, "Shot By Rifle", null)]
        internal string CodShotByRifle;
        [IniReflectorValue(Section, null, "Shot By Shotgun", null)]
        internal string CodShotByShotgun;
        [IniReflectorValue(Section, null, "shot By Sniper", null)]
        internal string CodShotBySniper;
        [IniReflectorValue(Section, null, "Fell From Height", null)]
        internal string CodFall;
        [IniReflectorValue(Section, null, "Drowning", null)]
        internal string CodDrowning;
        [IniReflectorValue(Section, null, "Hit By Vehicle", null)]
        internal string CodHitByVehicle;
        [IniReflectorValue(Section, null, "Beaten To Death", null)]
        internal string CodBeatenToDeath;
        [IniReflectorValue(Section, null, "Bitten By Animal", null)]
        internal string CodBittenByAnimal;
        [IniReflectorValue(Section, null, "Burned To Death", null)]
        internal string CodBurnedToDeath;
        /// <summary>
        /// CodImpossibleToDetermine and CodUnknown are two different no-answer phrases with
        /// separate keys.
        /// </summary>
        [IniReflectorValue(Section, null, "Impossible To Determine", null)]
        internal string CodImpossibleToDetermine;

        /// <summary>
        /// {0} sits inside ~y~...~s~ so the phrase shows yellow, and ~n~ then starts a second line.
        /// Formatted with "Drowning", the first line reads "The cause of ~r~death~s~ seems to has
        /// been: ~y~Drowning~s~".
        /// </summary>
        [IniReflectorValue(Section, null, "The cause of ~r~death~s~ seems to has been: ~y~{0}~s~~n~An autopsy report might reveal a more ~g~specific~s~ COD.", null)]
        internal string CoronerCod;
        /// <summary>
        /// The # is literal text before {0}, so formatted with 12 it reads "Autopsy Report #12".
        /// </summary>
        [IniReflectorValue(Section, null, "Autopsy Report #{0}", null)]
        internal string CoronerAutopsyReport;
        /// <summary>
        /// This caption stays in capitals as written.
        /// </summary>
        [IniReflectorValue(Section, null, "COD", null)]
        internal string CoronerAutopsyReportCod;

        /// <summary>
        /// This has the same first sentence as CoronerCod without the autopsy line, so the two keys
        /// are translated separately.
        /// </summary>
        [IniReflectorValue(Section, null, "The cause of ~r~death~s~ seems to has been: ~y~{0}~s~", null)]
        internal string AnimalControlCod;
        /// <summary>
        /// There are two animal control outcomes: incapacitated and transported.
        /// </summary>
        [IniReflectorValue(Section, null, "The animal has been ~y~incapacitated~s~ and will be taken ~g~care~s~ of.", null)]
        internal string AnimalControlIncapacitatedAnimal;
        [IniReflectorValue(Section, null, "The animal will be ~g~transported~s~ to the local animal control center.", null)]
        internal string AnimalControlTransportAnimal;



        


        /// <summary>
        /// The felony stop texts use Section2 up to the Dispatch field further down. The spoken
        /// lines start with ~b~Officer~s~: as a blue speaker tag.
        /// </summary>
        [IniReflectorValue(Section2, null, "Felony Stop", null)]
        internal string FelonyStop;
        /// <summary>
        /// {0} is the person addressed. The text after it starts with a comma, so the filled value
        /// should not end with punctuation.
        /// </summary>
        [IniReflectorValue(Section2, null, "~b~Officer~s~: {0}, step out of the vehicle slowly!", null)]
        internal string FelonyStopStepOut;
        [IniReflectorValue(Section2, null, "~b~Officer~s~: Turn in a circle while lifting your shirt above your waist!", null)]
        internal string FelonyStopTurnAndLiftShirt;
        [IniReflectorValue(Section2, null, "~b~Officer~s~: Put your hands above your head!", null)]
        internal string FelonyStopHandsUp;
        [IniReflectorValue(Section2, null, "~b~Officer~s~: Walk backwards towards the sound of my voice!", null)]
        internal string FelonyStopWalkBackwards;
        [IniReflectorValue(Section2, null, "~b~Officer~s~: Stop right there!", null)]
        internal string FelonyStopStop;



        /// <summary>
        /// FelonyStopInitiate comes with its description. The description's Auto and Manual match
        /// the separate Auto and Manual fields only by wording.
        /// </summary>
        [IniReflectorValue(Section2, null, "Initiate Felony Stop", null)]
        internal string FelonyStopInitiate;
        /// <summary>
        /// Two ~n~ breaks make three lines: one per mode and a closing warning. The ~h~ pair around
        /// on-scene traffic stop backup marks emphasis.
        /// </summary>
        [IniReflectorValue(Section2, null, "- ~b~Auto~s~: Makes ~h~on-scene traffic stop backup~h~ execute the felony stop.~n~- ~b~Manual~s~: Gives you control over suspect and backup.~n~~y~Once a mode was selected, it cannot be changed or stopped.~y~", null)]
        internal string FelonyStopInitiateDescription;
        /// <summary>
        /// This is the label and description for a felony stop that backup is executing.
        /// </summary>
        [IniReflectorValue(Section2, null, "Executing Felony Stop", null)]
        internal string FelonyStopExecutingAI;
        [IniReflectorValue(Section2, null, "Backup is currently executing the felony stop.", null)]
        internal string FelonyStopExecutingAIDescription;



        /// <summary>
        /// FelonyStopManage heads manual control. The refusals below cover no active stop, an
        /// already active felony stop, no backup on scene and backup still responding.
        /// </summary>
        [IniReflectorValue(Section2, null, "Manage Felony Stop", null)]
        internal string FelonyStopManage;
        [IniReflectorValue(Section2, null, "Manage the felony stop by giving commands to backup and suspects.", null)]
        internal string FelonyStopManageDescription;
        [IniReflectorValue(Section2, null, "There is currently ~r~no~s~ LSPDFR traffic stop active.", null)]
        internal string FelonyStopNoPullover;
        [IniReflectorValue(Section2, null, "A felony stop is ~y~already~s~ active.", null)]
        internal string FelonyStopAlreadyActive;
        [IniReflectorValue(Section2, null, "You do not have any ~y~Traffic Stop Backup~s~ units on scene. You can request it via the dispatch menu.", null)]
        internal string FelonyStopNoPulloverBackup;
        [IniReflectorValue(Section2, null, "Please ~y~wait~s~ while backup units are still responding to the traffic stop.", null)]
        internal string FelonyStopManualRespondingUnits;
        /// <summary>
        /// The progress lines for the procedure are initiated, responding, positioning, no
        /// weapon-capable officer, finished, and two aborts for combat and pursuit.
        /// </summary>
        [IniReflectorValue(Section2, null, "The felony stop has been initiated and nearby traffic stopped. ~y~Be careful~s~ and good luck, officer!", null)]
        internal string FelonyStopInitiated;
        [IniReflectorValue(Section2, null, "~y~Wait~s~ while some backup is still responding.", null)]
        internal string FelonyStopResponding;
        [IniReflectorValue(Section2, null, "~y~Wait~s~ while backup is positioning itself.", null)]
        internal string FelonyStopPositioning;
        [IniReflectorValue(Section2, null, "No officer that ~r~can equip a weapon~s~ could be found, you must clear the vehicle ~y~yourself~s~!", null)]
        internal string FelonyStopAutoNoWeapon;
        [IniReflectorValue(Section2, null, "~r~Felony Stop~s~ was executed!", null)]
        internal string FelonyStopFinished;
        [IniReflectorValue(Section2, null, "~r~Felony Stop~s~ was aborted due to combat!", null)]
        internal string FelonyStopAbortedCombat;
        [IniReflectorValue(Section2, null, "~r~Felony Stop~s~ was aborted due to pursuit!", null)]
        internal string FelonyStopAbortedPursuit;
        /// <summary>
        /// This felony stop warning uses ~y~ twice to highlight what not to request and why.
        /// </summary>
        [IniReflectorValue(Section2, null, "Officers are getting into position now. You should ~y~no longer request~s~ police units ~y~for the procedure~s~ because they won't be able to join it properly. You should always plan ahead, officer!", null)]
        internal string FelonyStopAutoAdditionalUnitsWarning;



        /// <summary>
        /// The M fields label the manual felony stop menus: backup positioning, tactics, orders and
        /// terminate, each with a description.
        /// </summary>
        [IniReflectorValue(Section2, null, "Position Backup", null)]
        internal string FelonyStopMBackupPosition;
        [IniReflectorValue(Section2, null, "Command ~h~on-scene traffic stop backup~h~ to achieve tactical positions.", null)]
        internal string FelonyStopMBackupPositionDescription;



        [IniReflectorValue(Section2, null, "Tactics", null)]
        internal string FelonyStopMTactics;
        [IniReflectorValue(Section2, null, "Give felony stop orders to the selected officer.", null)]
        internal string FelonyStopMTacticsDescription;



        [IniReflectorValue(Section2, null, "Orders", null)]
        internal string FelonyStopMOrders;
        [IniReflectorValue(Section2, null, "Give orders to the selected suspect.", null)]
        internal string FelonyStopMOrdersDescription;


        [IniReflectorValue(Section2, null, "Terminate", null)]
        internal string FelonyStopMTerminate;
        /// <summary>
        /// ~n~ puts the warning that the traffic stop ends on its own line, in red up to ~s~.
        /// </summary>
        [IniReflectorValue(Section2, null, "Use this when you are done to terminate this felony stop.~n~~r~This will end the traffic stop!~s~", null)]
        internal string FelonyStopMTerminateDescription;
        [IniReflectorValue(Section2, null, "Orders to arrest the selected suspect.", null)]
        internal string FelonyStopMArrestDescription;
        [IniReflectorValue(Section2, null, "Clear Vehicle", null)]
        internal string FelonyStopMClearVehicle;
        [IniReflectorValue(Section2, null, "Orders to clear the vehicle.", null)]
        internal string FelonyStopMClearVehicleDescription;
        /// <summary>
        /// Most orders are written as spoken lines ending in !, with descriptions starting with
        /// Orders. Orders with two directions, namely lift shirt, hands, face and ground, have one
        /// label per direction and a single shared description.
        /// </summary>
        [IniReflectorValue(Section2, null, "Turn off the engine!", null)]
        internal string FelonyStopMEngineOff;
        [IniReflectorValue(Section2, null, "Orders the driver to turn off the vehicle's engine.", null)]
        internal string FelonyStopMEngineOffDescription;
        [IniReflectorValue(Section2, null, "Roll down the windows!", null)]
        internal string FelonyStopMRollDownWindows;
        [IniReflectorValue(Section2, null, "Orders the driver to roll down the vehicle's windows.", null)]
        internal string FelonyStopMRollDownWindowsDescription;
        [IniReflectorValue(Section2, null, "Exit the vehicle!", null)]
        internal string FelonyStopMExitVehicle;
        [IniReflectorValue(Section2, null, "Orders the occupant to exit the vehicle.", null)]
        internal string FelonyStopMExitVehicleDescription;
        [IniReflectorValue(Section2, null, "Lift your shirt above your waist!", null)]
        internal string FelonyStopMLiftShirt;
        [IniReflectorValue(Section2, null, "Stop lifting your shirt!", null)]
        internal string FelonyStopMLiftShirtStop;
        [IniReflectorValue(Section2, null, "Orders the occupant to start or stop lifting their shirt.", null)]
        internal string FelonyStopMLiftShirtDescription;
        [IniReflectorValue(Section2, null, "Turn in a full circle!", null)]
        internal string FelonyStopMTurnInCircle;
        [IniReflectorValue(Section2, null, "Orders the occupant to turn in a full circle.", null)]
        internal string FelonyStopMTurnInCircleDescription;
        [IniReflectorValue(Section2, null, "Put your hands up!", null)]
        internal string FelonyStopMPutHandsUp;
        [IniReflectorValue(Section2, null, "Put your hands down!", null)]
        internal string FelonyStopMPutHandsDown;
        [IniReflectorValue(Section2, null, "Orders the occupant to put their hands up or down.", null)]
        internal string FelonyStopMPutHandsDescription;
        [IniReflectorValue(Section2, null, "Face towards me!", null)]
        internal string FelonyStopMFaceTowardsMe;
        [IniReflectorValue(Section2, null, "Face away from me!", null)]
        internal string FelonyStopMFaceAway;
        [IniReflectorValue(Section2, null, "Orders the occupant to face towards you or away from you.", null)]
        internal string FelonyStopMFaceDescription;
        /// <summary>
        /// FelonyStopMStep holds Take one step. The four direction words below are lowercase
        /// fragments ending in !, worded to complete that phrase, so a translation should keep the
        /// two parts grammatically joinable.
        /// </summary>
        [IniReflectorValue(Section2, null, "Take one step", null)]
        internal string FelonyStopMStep;
        [IniReflectorValue(Section2, null, "back!", null)]
        internal string FelonyStopMStepBack;
        [IniReflectorValue(Section2, null, "forward!", null)]
        internal string FelonyStopMStepForward;
        [IniReflectorValue(Section2, null, "left!", null)]
        internal string FelonyStopMStepLeft;
        [IniReflectorValue(Section2, null, "right!", null)]
        internal string FelonyStopMStepRight;
        [IniReflectorValue(Section2, null, "Orders the occupant to take a step in the specified direction.", null)]
        internal string FelonyStopMStepDescription;
        [IniReflectorValue(Section2, null, "Get down on the ground!", null)]
        internal string FelonyStopMGroundDown;
        [IniReflectorValue(Section2, null, "Get off the ground!", null)]
        internal string FelonyStopMGroundUp;
        [IniReflectorValue(Section2, null, "Orders the occupant to get on or off the ground.", null)]
        internal string FelonyStopMGroundDescription;

        /// <summary>
        /// PedResisting is paired with PedResistingExtra, which suggests ~y~FORCE~s~.
        /// </summary>
        [IniReflectorValue(Section2, null, "~o~Ped~s~ is ~r~refusing~s~ to follow your orders.", null)]
        internal string PedResisting;
        [IniReflectorValue(Section2, null, "Use ~y~FORCE~s~ if required.", null)]
        internal string PedResistingExtra;
        /// <summary>
        /// {0} is the abort key, so with "X" it reads "Press X to abort."
        /// </summary>
        [IniReflectorValue(Section2, null, "Press {0} to abort.", null)]
        internal string PressToAbort;
        /// <summary>
        /// These are status lines for a ped dying, entering combat, fleeing or being arrested, with
        /// TaskAborted for a general cancellation.
        /// </summary>
        [IniReflectorValue(Section2, null, "~o~Ped~s~ has ~r~died~s~.", null)]
        internal string PedDied;
        [IniReflectorValue(Section2, null, "~o~Ped~s~ has entered ~r~combat~s~.", null)]
        internal string PedEnteredCombat;
        [IniReflectorValue(Section2, null, "~o~Ped~s~ is ~r~fleeing~s~.", null)]
        internal string PedEluding;
        [IniReflectorValue(Section2, null, "~o~Ped~s~ is being ~y~arrested~s~.", null)]
        internal string PedArrested;
        [IniReflectorValue(Section2, null, "Action has been ~y~cancelled~s~.", null)]
        internal string TaskAborted;



        /// <summary>
        /// A single dash marks an empty result. SearchItemsNoneText below is the full-sentence
        /// version.
        /// </summary>
        [IniReflectorValue(Section2, null, "-", null)]
        internal string SearchItemsNone;
        [IniReflectorValue(Section2, null, "Nothing could be found.", null)]
        internal string SearchItemsNoneText;
        [IniReflectorValue(Section2, null, "Search Results", null)]
        internal string SearchItemsResults;
        /// <summary>
        /// VehicleSearch differs from the General Menu's SearchVehicle only by word order, and they
        /// are separate keys.
        /// </summary>
        [IniReflectorValue(Section2, null, "Vehicle Search", null)]
        internal string VehicleSearch;
        /// <summary>
        /// This is the refusal for a locked vehicle, with ~y~locked~s~ in yellow.
        /// </summary>
        [IniReflectorValue(Section2, null, "You cannot search a ~y~locked~s~ vehicle.", null)]
        internal string SearchLockedVehicle;
        [IniReflectorValue(Section2, null, "Found On", null)]
        internal string FoundOn;
        /// <summary>
        /// DrugNotTested and DrugTestResult label a drug item's test state. Scratched and
        /// SerialNumber label firearm details.
        /// </summary>
        [IniReflectorValue(Section2, null, "Not Tested", null)]
        internal string DrugNotTested;
        [IniReflectorValue(Section2, null, "Test Result", null)]
        internal string DrugTestResult;
        [IniReflectorValue(Section2, null, "SCRATCHED", null)]
        internal string Scratched;
        [IniReflectorValue(Section2, null, "Serial Number", null)]
        internal string SerialNumber;

        /// <summary>
        /// This field uses Section, not Section2, even though its neighbours use Section2, and its
        /// text is written in capitals.
        /// </summary>
        [IniReflectorValue(Section, null, "DISPATCH", null)]
        internal string Dispatch;

        /// <summary>
        /// There are two placeholders: {0} for the name and {1} for the date of birth. A
        /// translation must keep both but may place them in either order, because each index names
        /// its argument.
        /// </summary>
        [IniReflectorValue(Section2, null, "~b~You:~s~ Dispatch, can you run a name for me, it's gonna be {0}, date of birth is {1}...", null)]
        internal string DispatchPedCheck;



        /* Name Check */
        [IniReflectorValue(Section2, null, "Ped Check", null)]
        internal string PedCheck;
        /// <summary>
        /// This refusal is worded for a ped that has not been identified or is too far away.
        /// </summary>
        [IniReflectorValue(Section2, null, "Please move closer to an identified ~y~Ped~s~ in order to perform a ped check.", null)]
        internal string PedCheckMoveCloser;
        /// <summary>
        /// {0}, {1} and {2} are filled by index, not by position. Formatted with "plate", "ABC123"
        /// and "sedan", the English reads "...can you run a plate for me, it's gonna be ABC123, the
        /// vehicle is a sedan...".
        /// </summary>
        [IniReflectorValue(Section2, null, "~b~You:~s~ Dispatch, can you run a {0} for me, it's gonna be {1}, the vehicle is a {2}...", null)]
        internal string DispatchVehicleCheck;



        /* Vehicle Check */
        [IniReflectorValue(Section2, null, "Vehicle Check", null)]
        internal string VehicleCheck;
        /// <summary>
        /// There are two move-closer refusals: a general one, and one that requires the player to
        /// be on foot.
        /// </summary>
        [IniReflectorValue(Section2, null, "Please move closer to a ~y~Vehicle~s~ in order to perform a vehicle check.", null)]
        internal string VehicleCheckMoveCloser;
        [IniReflectorValue(Section2, null, "Please move closer to the ~y~Vehicle~s~ on foot.", null)]
        internal string VehicleCheckMoveCloserOnFoot;

        /* Serial Number Check */
        [IniReflectorValue(Section2, null, "~b~You:~s~ Dispatch, can you run a weapon serial number for me, it's gonna be {0}...", null)]
        internal string DispatchSerialNumberCheck;
        /// <summary>
        /// SerialNumberCheck is the heading and SerialNumberCheckScratched the scratched-number
        /// case. The Scratched field above holds the short capitals form.
        /// </summary>
        [IniReflectorValue(Section2, null, "Serial Number Check", null)]
        internal string SerialNumberCheck;
        [IniReflectorValue(Section2, null, "The serial number on this weapon appears to be ~r~scratched~s~.", null)]
        internal string SerialNumberCheckScratched;

        /// <summary>
        /// This is the warrant status pair.
        /// </summary>
        [IniReflectorValue(Section2, null, "Active Warrant", null)]
        internal string ActiveWarrant;
        [IniReflectorValue(Section2, null, "No Active Warrant", null)]
        internal string NoActiveWarrant;
        /// <summary>
        /// The capitalised headings DocumentIdentification, DocumentPermit and DocumentVehicle
        /// title the document kinds, while mixed-case fields name the individual documents.
        /// </summary>
        [IniReflectorValue(Section2, null, "IDENTIFICATION", null)]
        internal string DocumentIdentification;


        [IniReflectorValue(Section2, null, "PERMIT", null)]
        internal string DocumentPermit;
        [IniReflectorValue(Section2, null, "Permits", null)]
        internal string Permits;
        [IniReflectorValue(Section2, null, "ID Card", null)]
        internal string DocumentIDCard;
        [IniReflectorValue(Section2, null, "Drivers License", null)]
        internal string DocumentDriversLicense;
        /// <summary>
        /// This uses Pedestrian where the permit refusals below use the orange ~o~Ped~s~ form.
        /// </summary>
        [IniReflectorValue(Section2, null, "This Pedestrian has ~r~no~s~ Drivers License.", null)]
        internal string DocumentNoDriversLicense;
        [IniReflectorValue(Section2, null, "Weapon Permit", null)]
        internal string DocumentWeaponPermit;
        /// <summary>
        /// Weapon, Hunting and Fishing are single words kept separate from the full permit names.
        /// </summary>
        [IniReflectorValue(Section2, null, "Weapon", null)]
        internal string Weapon;
        [IniReflectorValue(Section2, null, "This ~o~Ped~s~ does ~r~not~s~ have a weapon permit.", null)]
        internal string DocumentNoWeaponPermit;
        [IniReflectorValue(Section2, null, "Hunting Permit", null)]
        internal string DocumentHuntingPermit;
        [IniReflectorValue(Section2, null, "Hunting", null)]
        internal string Hunting;
        [IniReflectorValue(Section2, null, "This ~o~Ped~s~ does ~r~not~s~ have a hunting permit.", null)]
        internal string DocumentNoHuntingPermit;
        [IniReflectorValue(Section2, null, "Fishing Permit", null)]
        internal string DocumentFishingPermit;
        [IniReflectorValue(Section2, null, "Fishing", null)]
        internal string Fishing;
        [IniReflectorValue(Section2, null, "This ~o~Ped~s~ does ~r~not~s~ have a fishing permit.", null)]
        internal string DocumentNoFishingPermit;
        [IniReflectorValue(Section2, null, "Additional Information", null)]
        internal string AdditionalInformation;
        [IniReflectorValue(Section2, null, "Advisory", null)]
        internal string Advisory;
        [IniReflectorValue(Section2, null, "Ped is currently employed with the LSPD.", null)]
        internal string PedIsLspdCop;
        /// <summary>
        /// CCW Permit and FFL stay as written. Owner and Holder are captions that name whose
        /// document it is.
        /// </summary>
        [IniReflectorValue(Section2, null, "CCW Permit", null)]
        internal string DocumentCcwPermit;
        [IniReflectorValue(Section2, null, "FFL", null)]
        internal string DocumentFflPermit;
        [IniReflectorValue(Section2, null, "Owner", null)]
        internal string Owner;
        [IniReflectorValue(Section2, null, "Holder", null)]
        internal string Holder;



        /// <summary>
        /// These are record captions for address, plate, expiry, VIN, name, gender, date of birth,
        /// warrants and permit type. VinScratched is the only full sentence among them.
        /// </summary>
        [IniReflectorValue(Section2, null, "Address", null)]
        internal string Address;
        [IniReflectorValue(Section2, null, "License Plate", null)]
        internal string LicensePlate;
        [IniReflectorValue(Section2, null, "Expiration Date", null)]
        internal string ExpirationDate;
        [IniReflectorValue(Section2, null, "VIN", null)]
        internal string Vin;
        [IniReflectorValue(Section2, null, "This vehicle's ~y~VIN~s~ is ~r~scratched~s~.", null)]
        internal string VinScratched;
        [IniReflectorValue(Section2, null, "Name", null)]
        internal string Name;
        [IniReflectorValue(Section2, null, "Gender", null)]
        internal string Gender;


        [IniReflectorValue(Section2, null, "Date Of Birth", null)]
        internal string DateOfBirth;
        [IniReflectorValue(Section2, null, "Warrants", null)]
        internal string Warrants;
        [IniReflectorValue(Section2, null, "Permit Type", null)]
        internal string PermitType;
        /// <summary>
        /// Registration and insurance each have two refusals: the driver lacks proof with them, or
        /// the vehicle has none at all.
        /// </summary>
        [IniReflectorValue(Section2, null, "VEHICLE DOCUMENT", null)]
        internal string DocumentVehicle;
        [IniReflectorValue(Section2, null, "Registration", null)]
        internal string DocumentRegistration;
        [IniReflectorValue(Section2, null, "This driver does ~r~not~s~ have any proof of ~y~Registration~s~ with them.", null)]
        internal string DocumentDriverNoRegistration;
        [IniReflectorValue(Section2, null, "This vehicle ~r~does not~s~ have any ~y~Registration~s~.", null)]
        internal string DocumentNoRegistration;
        [IniReflectorValue(Section2, null, "Insurance", null)]
        internal string DocumentInsurance;
        [IniReflectorValue(Section2, null, "This driver does ~r~not~s~ have any proof of ~y~Insurance~s~ with them.", null)]
        internal string DocumentDriverNoInsurance;
        [IniReflectorValue(Section2, null, "This vehicle ~r~does not~s~ have any ~y~Insurance~s~.", null)]
        internal string DocumentNoInsurance;
        /// <summary>
        /// There are three pursuit-only refusals, for general pursuit backup, spike strips and air
        /// backup.
        /// </summary>
        [IniReflectorValue(Section2, null, "You must be in an ~r~active pursuit~s~ to request pursuit backup.", null)]
        internal string NoPursuitForBackup;
        [IniReflectorValue(Section2, null, "You must be in an ~r~active pursuit~s~ to request spike strips backup.", null)]
        internal string NoPursuitForSpikeStripsBackup;
        [IniReflectorValue(Section2, null, "You must be in an ~r~active pursuit~s~ to request air backup.", null)]
        internal string NoPursuitForAirBackup;


        /* Check Result Parsing */
        [IniReflectorValue(Section2, null, "Expired", null)]
        internal string Expired;
        /// <summary>
        /// These are status words in mixed case, and the Flag fields below give capitalised short
        /// phrases. For example, Expired and the three FlagExpired fields are separate keys.
        /// </summary>
        [IniReflectorValue(Section2, null, "Valid", null)]
        internal string Valid;
        [IniReflectorValue(Section2, null, "Suspended", null)]
        internal string Suspended;
        [IniReflectorValue(Section2, null, "Revoked", null)]
        internal string Revoked;
        [IniReflectorValue(Section2, null, "Unregistered", null)]
        internal string Unregistered;
        [IniReflectorValue(Section2, null, "Stolen", null)]
        internal string Stolen;
        [IniReflectorValue(Section2, null, "Flags", null)]
        internal string Flags;
        /// <summary>
        /// Each flag is an all-capitals short phrase. FlagRevokedOrNoIns reads UNINSURED.
        /// </summary>
        [IniReflectorValue(Section2, null, "UNREGISTERED", null)]
        internal string FlagUnregistered;
        [IniReflectorValue(Section2, null, "REVOKED REGISTRATION", null)]
        internal string FlagRevokedReg;
        [IniReflectorValue(Section2, null, "EXPIRED REGISTRATION", null)]
        internal string FlagExpiredReg;
        [IniReflectorValue(Section2, null, "NO LICENSE", null)]
        internal string FlagNoLicense;
        [IniReflectorValue(Section2, null, "SUSPENDED LICENSE", null)]
        internal string FlagSuspendedLicense;
        [IniReflectorValue(Section2, null, "EXPIRED LICENSE", null)]
        internal string FlagExpiredLicense;
        [IniReflectorValue(Section2, null, "UNINSURED", null)]
        internal string FlagRevokedOrNoIns;
        [IniReflectorValue(Section2, null, "EXPIRED INSURANCE", null)]
        internal string FlagExpiredIns;

        /*
         * Spike Strips related
         */

        

        [IniReflectorValue(Section2, null, "Press {0} to place a single spike strip.", null)]
        internal string SpikeStripsPlace;
        /// <summary>
        /// {0} and {1} are two keys joined by +. With "E" and "Shift", the English reads "Press E +
        /// Shift to place both spike strips."
        /// </summary>
        [IniReflectorValue(Section2, null, "Press {0} + {1} to place both spike strips.", null)]
        internal string SpikeStripsPlaceBoth;
        [IniReflectorValue(Section2, null, "Press {0} to remove a spike strip.", null)]
        internal string SpikeStripsRemove;
        [IniReflectorValue(Section2, null, "Press {0} to exit.", null)]
        internal string SpikeStripsExit;
        /// <summary>
        /// The limit appears as the word ~y~two~s~, not as a placeholder.
        /// </summary>
        [IniReflectorValue(Section2, null, "You can only have a maximum of ~y~two~s~ spike strips placed at a time.", null)]
        internal string MaxSpikeStripsReached;

        /*
         * Drag Dead Ped Related
         */

        [IniReflectorValue(Section2, null, "Picking up ~o~Ped~s~.", null)]
        internal string DragDeadPedStart;
        /// <summary>
        /// {0} is the stop key, and DragDeadPedStart above is the progress line worded for the
        /// pickup.
        /// </summary>
        [IniReflectorValue(Section2, null, "Press {0} to stop dragging.", null)]
        internal string DragDeadPedInProgress;


        /*
         * Grab Ped Related
         */

        [IniReflectorValue(Section2, null, "Press {0} to let go of the ped.", null)]
        internal string GrabPedInProgress;
        /// <summary>
        /// These are the grab hints, plus two door problems: the door blocked and the player
        /// standing too close.
        /// </summary>
        [IniReflectorValue(Section2, null, "If you are near a vehicle door the ped will enter that vehicle.", null)]
        internal string GrabPedInProgressExtra;
        [IniReflectorValue(Section2, null, "The door appears to be ~y~blocked~s~. Letting go of ped.", null)]
        internal string GrabPedLetGoDoorBlocked;
        [IniReflectorValue(Section2, null, "Please ~y~move~s~ away from the door.", null)]
        internal string GrabPedMakeSpace;

        /*
         * Observation Related
         */

        [IniReflectorValue(Section2, null, "Observation", null)]
        internal string Observation;

        /// <summary>
        /// Finish puts this line into the Hallucinogen and Amphetamine observation lists.
        /// </summary>
        [IniReflectorValue(Section2, null, "They seem to be ~y~tense~s~ and ~y~sweating~s~.", null)]
        internal string PedIntoxicationMessage1;
        /// <summary>
        /// Finish puts this line into all four drug lists, Opioid, Hallucinogen, Amphetamine and
        /// Antipsychotic, so a translation has to fit every one of them.
        /// </summary>
        [IniReflectorValue(Section2, null, "Their pupils appear to be ~y~dilated~s~.", null)]
        internal string PedIntoxicationMessage2;

        /// <summary>
        /// The five alcohol lines become ObservationManager.PedAlcoholMessages in this order, at
        /// indices 0 to 4.
        /// </summary>
        [IniReflectorValue(Section2, null, "They seem to be ~y~disoriented~s~.", null)]
        internal string PedAlcoholMessage1;
        [IniReflectorValue(Section2, null, "You can smell a strong ~y~odor of alcohol~s~ coming from their breath.", null)]
        internal string PedAlcoholMessage2;
        [IniReflectorValue(Section2, null, "Their speech seems to be ~y~slurred~s~.", null)]
        internal string PedAlcoholMessage3;
        [IniReflectorValue(Section2, null, "Their ~y~reaction time~s~ seems to be strongly limited.", null)]
        internal string PedAlcoholMessage4;
        [IniReflectorValue(Section2, null, "They seem to be having issues with their ~y~motor skills~s~.", null)]
        internal string PedAlcoholMessage5;

        /// <summary>
        /// For the Amphetamine list, Finish takes these three first and then
        /// PedIntoxicationMessage1 and 2, five in all.
        /// </summary>
        [IniReflectorValue(Section2, null, "They seem very ~y~restless~s~ and unable to stand still.", null)]
        internal string PedAmphetamineMessage1;
        [IniReflectorValue(Section2, null, "They seem to be ~y~very~s~ nervous.", null)]
        internal string PedAmphetamineMessage2;
        [IniReflectorValue(Section2, null, "Their breathing seems to be ~y~abnormally fast~s~.", null)]
        internal string PedAmphetamineMessage3;

        /// <summary>
        /// For the Opioid list, Finish takes PedIntoxicationMessage2 first and then these three,
        /// four in all.
        /// </summary>
        [IniReflectorValue(Section2, null, "They seem ~y~tired~s~ and ~y~lethargic~s~.", null)]
        internal string PedOpioidMessage1;
        [IniReflectorValue(Section2, null, "Their breathing appears to be ~y~abnormally slow~s~.", null)]
        internal string PedOpioidMessage2;
        [IniReflectorValue(Section2, null, "They appear to be ~y~drowsy~s~ and have ~y~slow response times~s~.", null)]
        internal string PedOpioidMessage3;

        /// <summary>
        /// For the Antipsychotic list, Finish takes PedIntoxicationMessage2 and then these two,
        /// three in all.
        /// </summary>
        [IniReflectorValue(Section2, null, "They appear to be ~y~confused~s~.", null)]
        internal string PedAntipsychoticMessage1;
        [IniReflectorValue(Section2, null, "They appear to be ~y~tense~s~ and ~y~shaky~s~.", null)]
        internal string PedAntipsychoticMessage2;

        /// <summary>
        /// This is the only hallucinogen-specific line. Finish places it after
        /// PedIntoxicationMessage1 and 2, three in all.
        /// </summary>
        [IniReflectorValue(Section2, null, "They appear to have a hard time ~y~focusing~s~.", null)]
        internal string PedHallucinogenMessage1;


        /// <summary>
        /// Finish builds VehicleAlcoholMessages from these two lines, in this order.
        /// </summary>
        [IniReflectorValue(Section2, null, "There's a strong ~y~odor of alcohol~s~ coming from the inside of the vehicle.", null)]
        internal string VehicleAlcoholMessage1;
        [IniReflectorValue(Section2, null, "There's ~y~slurred~s~ speech coming from the vehicle.", null)]
        internal string VehicleAlcoholMessage2;


        [IniReflectorValue(Section2, null, "There's a strong ~y~odor of weed~s~ coming from the inside of the vehicle.", null)]
        internal string VehicleDrugMessage1;       
        /// <summary>
        /// Finish puts this line and VehicleDrugMessage3 into the driver array, and messages 4 and
        /// 5 into a separate passenger array.
        /// </summary>
        [IniReflectorValue(Section2, null, "The driver seems to have ~y~dilated pupils.", null)]
        internal string VehicleDrugMessage2;
        [IniReflectorValue(Section2, null, "The driver appears to be ~y~sweating.", null)]
        internal string VehicleDrugMessage3;
        [IniReflectorValue(Section2, null, "The front passenger seems to have ~y~dilated pupils.", null)]
        internal string VehicleDrugMessage4;
        [IniReflectorValue(Section2, null, "The front passenger appears to be ~y~sweating.", null)]
        internal string VehicleDrugMessage5;

        /// <summary>
        /// The weapon observations are split by side, driver or passenger, with red for the weapon
        /// and yellow for the side.
        /// </summary>
        [IniReflectorValue(Section2, null, "You noticed there is a ~r~weapon~s~ on the ~y~driver~s~ side!", null)]
        internal string ObservationWeaponDriver;
        [IniReflectorValue(Section2, null, "You noticed there is a ~r~weapon~s~ on the ~y~passenger~s~ side!", null)]
        internal string ObservationWeaponPassenger;


        [IniReflectorValue(Section2, null, "Inventory", null)]
        internal string Inventory;
        /// <summary>
        /// {0} names the item, and the firearm version adds that it can be tested. With "Pistol",
        /// this one reads "Pistol has been picked up and secured."
        /// </summary>
        [IniReflectorValue(Section2, null, "{0} has been picked up and secured.", null)]
        internal string InventoryWeaponPickup;
        [IniReflectorValue(Section2, null, "{0} has been picked up, secured, and is ready to be tested.", null)]
        internal string InventoryFirearmPickup;





        /// <summary>
        /// The field name VehicleInventory and its English text, Bagged Evidence, are independent.
        /// Translating the text leaves the name as it is.
        /// </summary>
        [IniReflectorValue(Section2, null, "Bagged Evidence", null)]
        internal string VehicleInventory;
        [IniReflectorValue(Section2, null, "Hover over an item.", null)]
        internal string VehicleInventoryDescription;
        [IniReflectorValue(Section2, null, "Clear Inventory", null)]
        internal string ClearInventory;
        [IniReflectorValue(Section2, null, "Clear all bagged evidence.", null)]
        internal string ClearInventoryDescription;
        [IniReflectorValue(Section2, null, "Filter", null)]
        internal string Filter;
        [IniReflectorValue(Section2, null, "Select a category.", null)]
        internal string FilterDescription;
        /// <summary>
        /// The text ends with two ~n~ breaks, so anything placed after this value starts after an
        /// empty line.
        /// </summary>
        [IniReflectorValue(Section2, null, "Select the item to move it back into your inventory.~n~~n~", null)]
        internal string VehicleInventoryItemDescription;

        /* Tint Reader */
        [IniReflectorValue(Section2, null, "Checking window tint...", null)]
        internal string CheckingWindowTint;
        [IniReflectorValue(Section2, null, "Tint Reading", null)]
        internal string TintResultsNotifTitle;
        /// <summary>
        /// This ends with a colon and no value, a lead-in caption for a reading.
        /// </summary>
        [IniReflectorValue(Section2, null, "Vehicle Tint VLT:", null)]
        internal string WindowTintResults;

        /* Sobriety Test */
        [IniReflectorValue(Section2, null, "Field Sobriety Test", null)]
        internal string SobrietyTest;
        /// <summary>
        /// These are the progress, finish and failure lines for field sobriety tests.
        /// </summary>
        [IniReflectorValue(Section2, null, "~o~Ped~s~ is performing the test.", null)]
        internal string SobrietyTestInProgress;
        [IniReflectorValue(Section2, null, "~o~Ped~s~ has finished the test.", null)]
        internal string SobrietyTestResult;
        [IniReflectorValue(Section2, null, "~o~Ped~s~ could ~r~not~s~ finish the test.", null)]
        internal string SobrietyTestFailed;

        
        /// <summary>
        /// These are six exclamations that Finish copies into SobrietyTestManager.RagdollStrings in
        /// this order, at indices 0 to 5.
        /// </summary>
        [IniReflectorValue(Section2, null, "AHHHH! F*ck...", null)]
        internal string SobrietyTestRagdoll1;
        [IniReflectorValue(Section2, null, "Ohh my-...sh*t!", null)]
        internal string SobrietyTestRagdoll2;
        [IniReflectorValue(Section2, null, "Wait..my god...ouch!", null)]
        internal string SobrietyTestRagdoll3;
        [IniReflectorValue(Section2, null, "F*ck I can't stand..!", null)]
        internal string SobrietyTestRagdoll4;
        [IniReflectorValue(Section2, null, "Ouuuuchhh!?", null)]
        internal string SobrietyTestRagdoll5;
        [IniReflectorValue(Section2, null, "What is..happening!?...sh*t.", null)]
        internal string SobrietyTestRagdoll6;

        
        /// <summary>
        /// These four retry lines are copied into SobrietyTestManager.RetryStrings in this order,
        /// at indices 0 to 3.
        /// </summary>
        [IniReflectorValue(Section2, null, "Sh*t...wait...", null)]
        internal string SobrietyTestRetry1;
        [IniReflectorValue(Section2, null, "I'll try...again!", null)]
        internal string SobrietyTestRetry2;
        [IniReflectorValue(Section2, null, "One more time!", null)]
        internal string SobrietyTestRetry3;
        [IniReflectorValue(Section2, null, "Wait, I lost balance...", null)]
        internal string SobrietyTestRetry4;
        

        /// <summary>
        /// Finish puts this line into neither array, so it is reached only through this field.
        /// </summary>
        [IniReflectorValue(Section2, null, "Sorry, I can't do that...", null)]
        internal string SobrietyTestGiveUp;

        /// <summary>
        /// These are the Section2 versions of the three test names with their long descriptions.
        /// The Section labels TestHorizontalGaze, TestWalkAndTurn and TestOneLegStand are separate
        /// keys.
        /// </summary>
        [IniReflectorValue(Section2, null, "Horizontal Gaze", null)]
        internal string HorizontalGaze;
        /// <summary>
        /// ~n~ starts a second line holding the first-person view tip.
        /// </summary>
        [IniReflectorValue(Section2, null, "Watch closely how the ped follows your pencil. If the ped is unable to follow the pencil with just their eyes, it could be a sign of impairment.~n~Tip: Use first person view.", null)]
        internal string HorizontalGazeDescription;
        [IniReflectorValue(Section2, null, "Walk And Turn", null)]
        internal string WalkAndTurn;
        [IniReflectorValue(Section2, null, "Once the ~o~Ped~s~ has reached the starting location, watch closely and decide whether they show signs of impairment.", null)]
        internal string WalkAndTurnDescription;
        [IniReflectorValue(Section2, null, "One-Leg Stand", null)]
        internal string OneLegStand;
        [IniReflectorValue(Section2, null, "Watch and see if the ped is able to stand on one leg while also counting to ten. They should be able to complete both task simultaneously if they are not impaired.", null)]
        internal string OneLegStandDescription;
        

        /* Choose Ped Position */
        [IniReflectorValue(Section2, null, "Press {0} or {1} to change the direction for the ped to face.", null)]
        internal string ChoosePedPositionDirection;
        /// <summary>
        /// These are the key hints for placing a ped: {0} and {1} above for direction, {0} to exit
        /// and {0} to confirm, plus two distance refusals for the second marker.
        /// </summary>
        [IniReflectorValue(Section2, null, "Press {0} to exit and return to menu.", null)]
        internal string ChoosePedPositionExit;
        [IniReflectorValue(Section2, null, "Press {0} to confirm.", null)]
        internal string ChoosePedPositionConfirm;
        [IniReflectorValue(Section2, null, "The second marker is too close to the first marker. Please move further away.", null)]
        internal string ChoosePedPositionTooClose;
        [IniReflectorValue(Section2, null, "The second marker is too far from the first marker. Please move closer.", null)]
        internal string ChoosePedPositionTooFar;


        /* Vehicle Seat Text */
        [IniReflectorValue(Section2, null, "Driver", null)]
        internal string Driver;
        /// <summary>
        /// Driver, Passenger, FrontPassenger, LeftPassenger and RightPassenger feed the seat-name
        /// arrays that Finish builds.
        /// </summary>
        [IniReflectorValue(Section2, null, "Passenger", null)]
        internal string Passenger;
        [IniReflectorValue(Section2, null, "Front Passenger", null)]
        internal string FrontPassenger;
        [IniReflectorValue(Section2, null, "Left Passenger", null)]
        internal string LeftPassenger;
        [IniReflectorValue(Section2, null, "Right Passenger", null)]
        internal string RightPassenger;
        /// <summary>
        /// {0} is a passenger number, so with 2 it reads "Passenger No. 2".
        /// </summary>
        [IniReflectorValue(Section2, null, "Passenger No. {0}", null)]
        internal string FelonyStopAnyPassenger;
        /// <summary>
        /// These are two side-based passenger labels for felony stops, driver-side and
        /// passenger-side.
        /// </summary>
        [IniReflectorValue(Section2, null, "Driver-Side Passenger", null)]
        internal string FelonyStopDSidePassenger;
        [IniReflectorValue(Section2, null, "Passenger-Side Passenger", null)]
        internal string FelonyStopFSidePassenger;

        /// <summary>
        /// The body is empty: the path and a fixed false flag go straight to the PRSettings
        /// constructor, so any loading happens there.
        /// </summary>
        internal LocalizationSettings(string path) : base(path, false) { }

        /// <summary>
        /// This overrides the base hook to push strings into static members of other types. Each
        /// call allocates new arrays and a new dictionary, replacing the previous ones for the
        /// whole process, and reads the fields as they are at that moment. Later changes to a field
        /// do not reach these copies, because the arrays hold the string references taken here, and
        /// a null field becomes a null element.
        /// </summary>
        protected override void Finish()
        {
            // Element order defines the index mapping: 0 Driver, 1 FrontPassenger, 2
            // LeftPassenger, 3 RightPassenger. A reader taking element 2 gets "Left Passenger" in
            // English, and reordering the literal changes which label each index gets.
            VehicleExtensions.SeatNames = new[] { Driver, FrontPassenger, LeftPassenger, RightPassenger };
            // Bikes get a two-element array, Driver then Passenger rather than FrontPassenger, so
            // only indices 0 and 1 are valid and reading index 2 throws IndexOutOfRangeException.
            VehicleExtensions.BikeSeatNames = new[] { Driver, Passenger };

            // The ~r~ prefix makes the subtitle red. If Error were null, the interpolation would
            // yield just "~r~", since a null value formats as an empty string.
            BasicUI.ErrorSubtitle = $"~r~{Error}";

            // There are five alcohol lines for peds and two for vehicles. The vehicle drug lines
            // are split into a driver pair, messages 2 and 3, and a passenger pair, messages 4 and
            // 5.
            ObservationManager.PedAlcoholMessages = new[] { PedAlcoholMessage1, PedAlcoholMessage2, PedAlcoholMessage3, PedAlcoholMessage4, PedAlcoholMessage5 };
            ObservationManager.VehicleAlcoholMessages = new[] { VehicleAlcoholMessage1, VehicleAlcoholMessage2 };
            ObservationManager.VehicleDriverDrugInfluenceMessages = new[] { VehicleDrugMessage2, VehicleDrugMessage3 };
            ObservationManager.VehiclePassengerDrugInfluenceMessages = new[] { VehicleDrugMessage4, VehicleDrugMessage5 };

            // The capacity of 4 matches the four entries. The collection initializer calls Add for
            // each one, so repeating a category key would throw ArgumentException here. The list
            // sizes are Opioid 4, Hallucinogen 3, Amphetamine 5 and Antipsychotic 3.
            ObservationManager.DrugObservationDictionary = new Dictionary<EDrugCategory, string[]>(4)
            {
                {EDrugCategory.Opioid, new[] {PedIntoxicationMessage2, PedOpioidMessage1, PedOpioidMessage2, PedOpioidMessage3}},
                {EDrugCategory.Hallucinogen, new[] {PedIntoxicationMessage1, PedIntoxicationMessage2, PedHallucinogenMessage1}},
                {EDrugCategory.Amphetamine, new[] {PedAmphetamineMessage1, PedAmphetamineMessage2, PedAmphetamineMessage3, PedIntoxicationMessage1, PedIntoxicationMessage2}},
                {EDrugCategory.Antipsychotic, new[] {PedIntoxicationMessage2, PedAntipsychoticMessage1, PedAntipsychoticMessage2}}
            };

            // There are six ragdoll lines and four retry lines, each kept in field order;
            // SobrietyTestGiveUp stays out of both.
            SobrietyTestManager.RagdollStrings = new[] {SobrietyTestRagdoll1, SobrietyTestRagdoll2, SobrietyTestRagdoll3, SobrietyTestRagdoll4, SobrietyTestRagdoll5, SobrietyTestRagdoll6};
            SobrietyTestManager.RetryStrings = new[] {SobrietyTestRetry1, SobrietyTestRetry2, SobrietyTestRetry3, SobrietyTestRetry4};
        }
    }
}
