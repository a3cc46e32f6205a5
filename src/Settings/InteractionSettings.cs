/*
 * Keeps the interaction options as attributed fields of a PRSettings subclass: key and controller
 * bindings with modifiers, percent chances, counts, timings, tint bands and on/off switches. A
 * region of Default constants gives a starting value for these fields. Each field carries an
 * IniReflectorValue attribute with a description text, and the class lists its section names in
 * IniReflectorSection attributes. The constructor passes a file path to the base class. The
 * Is...Pressed methods poll RAGE input against the current binding fields on every call, and
 * GetOpenMenuString passes the open-menu binding to BasicUI for display text.
 */
using System.Windows.Forms;

using Rage;

using PolicingRedefined.Engine.IO;

using Extension = PolicingRedefined.Engine.Utility.Extensions.UserInputExtensions;

namespace PolicingRedefined.Settings
{
    /// <summary>
    /// Binds the fields below to settings sections. Each binding is a pair of a main input and a
    /// modifier, with one pair for the keyboard and one for the controller, and the matching
    /// Is...Pressed method accepts either pair.
    /// </summary>
    [IniReflectorSection("Keybind")]
    [IniReflectorSection("Controller")]
    [IniReflectorSection("Vehicle")]
    [IniReflectorSection("TrafficControl")]
    [IniReflectorSection("PedResistance")]
    [IniReflectorSection("SearchItem")]
    [IniReflectorSection("Cheats")]
    [IniReflectorSection("Ambient")]
    [IniReflectorSection("Markers")]
    [IniReflectorSection("Observation")]
    [IniReflectorSection("Animation")]
    [IniReflectorSection("KeepCalm")]
    [IniReflectorSection("Ped")]
    [IniReflectorSection("Persist")]
    internal sealed class InteractionSettings : PRSettings
    {
        #region Defaults
        /// <summary>
        /// The open-menu, misc-menu and start-pursuit actions all default to T as their main key.
        /// Open menu and start pursuit also share the None modifier, so by default only the misc
        /// menu is told apart, by LControlKey; keep that in mind when changing any of these three
        /// pairs.
        /// </summary>
        internal const Keys DefaultKeybindOpenMenu = Keys.T;
        internal const Keys DefaultKeybindOpenMenuModifier = Keys.None;

        internal const Keys DefaultKeybindOpenMiscMenu = Keys.T;
        internal const Keys DefaultKeybindMiscMenuModifier = Keys.LControlKey;

        /// <summary>
        /// Keys.Return and Keys.Back are the WinForms names for Enter and Backspace; Keys.D7 is the
        /// 7 key on the top row, not the numeric pad.
        /// </summary>
        internal const Keys DefaultKeybindSpeedBoost = Keys.Return;
        internal const Keys DefaultKeybindSpeedBoostModifier = Keys.None;

        internal const Keys DefaultKeybindTackle = Keys.Back;
        internal const Keys DefaultKeybindTackleModifier = Keys.None;

        internal const Keys DefaultKeybindGrab = Keys.D7;
        internal const Keys DefaultKeybindGrabModifier = Keys.None;

        internal const Keys DefaultKeybindStartPursuit = Keys.T;
        internal const Keys DefaultKeybindStartPursuitModifier = Keys.None;

        /// <summary>
        /// Search and quick spikes both use LShiftKey as the default modifier but differ in main
        /// key (F10 versus G).
        /// </summary>
        internal const Keys DefaultKeybindSearch = Keys.F10;
        internal const Keys DefaultKeybindSearchModifier = Keys.LShiftKey;

        internal const Keys DefaultKeybindQuickSpikes = Keys.G;
        internal const Keys DefaultKeybindQuickSpikesModifier = Keys.LShiftKey;

        /// <summary>
        /// The controller defaults pair a main button with a modifier in the same way as the
        /// keyboard pairs above; ControllerButtons.None appears both as "no modifier" and, for some
        /// actions, as the main button.
        /// </summary>
        internal const ControllerButtons DefaultControllerOpenMenu = ControllerButtons.DPadRight;
        internal const ControllerButtons DefaultControllerOpenMenuModifier = ControllerButtons.None;

        /// <summary>
        /// Misc menu and speed boost both use A as the main button. Misc menu adds DPadLeft as a
        /// modifier; speed boost has none.
        /// </summary>
        internal const ControllerButtons DefaultControllerOpenMiscMenu = ControllerButtons.A;
        internal const ControllerButtons DefaultControllerMiscMenuModifier = ControllerButtons.DPadLeft;

        internal const ControllerButtons DefaultControllerSpeedBoost = ControllerButtons.A;
        internal const ControllerButtons DefaultControllerSpeedBoostModifier = ControllerButtons.None;

        /// <summary>
        /// Tackle and grab both default to B; grab adds DPadLeft as a modifier and tackle has none.
        /// </summary>
        internal const ControllerButtons DefaultControllerTackle = ControllerButtons.B;
        internal const ControllerButtons DefaultControllerTackleModifier = ControllerButtons.None;

        /// <summary>
        /// Start pursuit, search and quick spikes have None as their default main controller button
        /// as well as their modifier.
        /// </summary>
        internal const ControllerButtons DefaultControllerStartPursuit = ControllerButtons.None;
        internal const ControllerButtons DefaultControllerStartPursuitModifier = ControllerButtons.None;

        internal const ControllerButtons DefaultControllerGrab = ControllerButtons.B;
        internal const ControllerButtons DefaultControllerGrabModifier = ControllerButtons.DPadLeft;

        internal const ControllerButtons DefaultControllerSearch = ControllerButtons.None;
        internal const ControllerButtons DefaultControllerSearchModifier = ControllerButtons.None;

        internal const ControllerButtons DefaultControllerQuickSpikes = ControllerButtons.None;
        internal const ControllerButtons DefaultControllerQuickSpikesModifier = ControllerButtons.None;

        /// <summary>
        /// True allows one long gun from a patrol vehicle at a time, as the field description below
        /// states.
        /// </summary>
        internal const bool DefaultLimitToOneLongGun = true;

        /// <summary>
        /// Percent values on a 0 to 100 scale, per the field descriptions: by default 30 in 100
        /// drivers lack registration and 30 in 100 lack insurance documents.
        /// </summary>
        internal const int DefaultVehicleRegNotWithDriverChance = 30;
        internal const int DefaultVehicleInsNotWithDriverChance = 30;

        /// <summary>
        /// The four tint bands follow each other without overlap on whole numbers: pure black 2 to
        /// 24, dark smoke 25 to 59, light smoke 60 to 79 and limo 80 to 95. A lower VLT figure sits
        /// in a darker band. Widening one band into its neighbour makes the two overlap.
        /// </summary>
        internal const float DefaultPureBlackTintMinVLT = 2f;
        internal const float DefaultPureBlackTintMaxVLT = 24f;
        internal const float DefaultDarkSmokeTintMinVLT = 25f;
        internal const float DefaultDarkSmokeTintMaxVLT = 59f;
        internal const float DefaultLightSmokeTintMinVLT = 60f;
        internal const float DefaultLightSmokeTintMaxVLT = 79f;
        internal const float DefaultLimoTintMinVLT = 80f;
        internal const float DefaultLimoTintMaxVLT = 95f;

        /// <summary>
        /// The zone radius (60) is larger than the distance at which the zone is lifted (45).
        /// Slowed vehicles in the zone use the speed 5.0.
        /// </summary>
        internal const float DefaultTrafficControlRadius = 60f;
        internal const float DefaultTrafficControlMaxDistance = 45f;
        internal const float DefaultTrafficControlSlowSpeed = 5.0f;

        /// <summary>
        /// The general resistance chance (8) is listed apart from the attack, flee and
        /// uncooperative chances (12, 17, 22), which the field descriptions place below it.
        /// </summary>
        internal const int DefaultPedResistanceChance = 8;
        internal const int DefaultPedResistanceAttackChance = 12;
        internal const int DefaultPedResistanceFleeChance = 17;
        internal const int DefaultPedResistanceUncooperativeChance = 22;
        internal const int DefaultPedSurrenderChance = 18;
        /// <summary>
        /// Ignore times are in seconds and form a minimum/maximum pair (3 to 8 by default); keep
        /// the minimum at or below the maximum when editing.
        /// </summary>
        internal const int DefaultPedResistanceMinIgnoreTime = 3;
        internal const int DefaultPedResistanceMaxIgnoreTime = 8;

        /// <summary>
        /// By default search results are not shown full screen. The pause and blur switches (both
        /// true) only matter for the full-screen view, per their field descriptions.
        /// </summary>
        internal const bool DefaultSearchItemsResultsFullScreen = false;
        internal const bool DefaultSearchItemsResultsFullScreenPauseGame = true;
        internal const bool DefaultSearchItemsResultsFullScreenBlur = true;

        /// <summary>
        /// The three colour chances add up to 100 by default (65 + 25 + 10), which the field
        /// descriptions require.
        /// </summary>
        internal const int DefaultSearchItemGreenChance = 65;
        internal const int DefaultSearchItemYellowChance = 25;
        internal const int DefaultSearchItemRedChance = 10;
        /// <summary>
        /// Item counts are minimum/maximum pairs: 1 to 6 per ped and 3 to 12 per vehicle by
        /// default.
        /// </summary>
        internal const int DefaultMinPedSearchItems = 1;
        internal const int DefaultMaxPedSearchItems = 6;
        internal const int DefaultMinVehSearchItems = 3;
        internal const int DefaultMaxVehSearchItems = 12;
        /// <summary>
        /// Separate percent chances for a seized weapon: scratched serial number 12, stolen 15 and
        /// unregistered 10.
        /// </summary>
        internal const int DefaultSearchItemWeaponScratchedSN = 12;
        internal const int DefaultSearchItemWeaponStolen = 15;
        internal const int DefaultSearchItemWeaponUnregistered = 10;

        /// <summary>
        /// Speed boost uses a multiplier of 50 (described as 0 to 100) for a duration of 3 seconds.
        /// </summary>
        internal const int DefaultSpeedBoostMultiplier = 50;
        internal const int DefaultSpeedBoostDuration = 3;
        /// <summary>
        /// A double factor rather than a percentage; 1.0 is the neutral value for the PIT
        /// difficulty multiplier.
        /// </summary>
        internal const double DefaultPitDifficultyMultiplier = 1.0;

        /// <summary>
        /// Caps on how many drunk and drugged ambient peds exist at once, 4 each by default.
        /// </summary>
        internal const int DefaultAmbientMaxDrunkPeds = 4;
        internal const int DefaultAmbientMaxHighPeds = 4;
        /// <summary>
        /// Timings in seconds, each as a minimum/maximum pair: 20 to 45 between new ambient peds
        /// and 20 to 45 between newly tinted vehicles, with at most 20 tinted vehicles.
        /// </summary>
        internal const int DefaultMinTimeBetweenNewPed = 20;
        internal const int DefaultMaxTimeBetweenNewPed = 45;
        internal const int DefaultMaxVehiclesWithTint = 20;
        internal const int DefaultMinTimeBetweenNewVehicleTint = 20;
        internal const int DefaultMaxTimeBetweenNewVehicleTint = 45;
        /// <summary>
        /// The four tint-type chances add up to 100 by default (30 + 30 + 25 + 15), matching the
        /// field descriptions.
        /// </summary>
        internal const int DefaultLimoTintChance = 30;
        internal const int DefaultLightSmokeTintChance = 30;
        internal const int DefaultDarkSmokeTintChance = 25;
        internal const int DefaultPureBlackTintChance = 15;

        /// <summary>
        /// Percent chance (45) that a dismissed ped goes back to its earlier action.
        /// </summary>
        internal const int DefaultDismissedPedContinueActionChance = 45;

        /// <summary>
        /// Both ped markers are shown by default.
        /// </summary>
        internal const bool DefaultEnableStoppedPedMarkers = true;
        internal const bool DefaultEnableTrafficStopPedMarkers = true;

        /// <summary>
        /// Menus reopen after an action by default, and mouse control in menus is off.
        /// </summary>
        internal const bool DefaultAutoReopenMenus = true;
        internal const bool DefaultAllowMenuMouseControl = false;

        /// <summary>
        /// Observation chances as percentages: 5 for missing any observation and 25 for not
        /// noticing a weapon in a vehicle.
        /// </summary>
        internal const int DefaultObservationMissedChance = 5;
        internal const int DefaultObservationWeaponChance = 25;

        /// <summary>
        /// First-person view is not switched on automatically for the gaze test. Drug and alcohol
        /// tests each have a 5 percent chance to go wrong.
        /// </summary>
        internal const bool DefaultAutoFPVHorizontalGaze = false;
        internal const int DefaultFailedDrugTestChance = 5;
        internal const int DefaultFailedAlcoholTestChance = 5;

        /// <summary>
        /// Back is one of the two values the field description lists (Back, Front).
        /// </summary>
        internal const Engine.Tasks.ECuffGrabLocation DefaultAnimationGrabCuffs = Engine.Tasks.ECuffGrabLocation.Back;

        /// <summary>
        /// Keeping peds calm is off by default. The radius of 250 applies only when the feature is
        /// enabled.
        /// </summary>
        internal const bool DefaultKeepCalmEnabled = false;
        internal const int DefaultKeepCalmRadius = 250;

        /// <summary>
        /// ID and driver's licence are not treated separately by default.
        /// </summary>
        internal const bool DefaultPedSeparateIdentification = false;
        /// <summary>
        /// The five mood chances add up to 100 by default (5 + 20 + 20 + 50 + 5), which the field
        /// descriptions say they should.
        /// </summary>
        internal const int DefaultSadMoodChance = 5;
        internal const int DefaultNervousMoodChance = 20;
        internal const int DefaultMadMoodChance = 20;
        internal const int DefaultNeutralMoodChance = 50;
        internal const int DefaultSovereignMoodChance = 5;

        /// <summary>
        /// Dead peds and empty vehicles nearby are persisted by default.
        /// </summary>
        internal const bool DefaultPersistDeadPedsEnabled = true;
        internal const bool DefaultPersistEmptyVehiclesEnabled = true;

        /// <summary>
        /// Dispatch repeats the license plate during a vehicle check by default.
        /// </summary>
        internal const bool DefaultDispatchRepeatLicensePlate = true;
        internal const string DefaultUpdateAddress = "";
        #endregion

        /// <summary>
        /// The first attribute argument is null on most fields and a name on some. The last
        /// argument is the description text shown with the setting.
        /// </summary>
        [IniReflectorValue(null, null, null, "Key for stopping peds, vehicles, and more.")]
        internal Keys KeybindOpenMenu;
        [IniReflectorValue(null, null, null, "Key modifier for stopping peds, vehicles, and more.")]
        internal Keys KeybindOpenMenuModifier;

        [IniReflectorValue(null, null, null, "Key for opening the miscellaneous menu.")]
        internal Keys KeybindOpenMiscMenu;
        [IniReflectorValue(null, null, null, "Key modifier for opening the miscellaneous menu.")]
        internal Keys KeybindMiscMenuModifier;

        [IniReflectorValue(null, null, null, "Key for activating speed boost.")]
        internal Keys KeybindSpeedBoost;
        [IniReflectorValue(null, null, null, "Key modifier for activating speed boost.")]
        internal Keys KeybindSpeedBoostModifier;

        [IniReflectorValue(null, null, null, "Key for tackling a nearby ped while running.")]
        internal Keys KeybindTackle;
        [IniReflectorValue(null, null, null, "Key modifier for tackling a nearby ped while running.")]
        internal Keys KeybindTackleModifier;

        [IniReflectorValue(null, null, null, "Key for grabbing any nearby ped.")]
        internal Keys KeybindGrab;
        [IniReflectorValue(null, null, null, "Key modifier for grabbing any nearby ped.")]
        internal Keys KeybindGrabModifier;

        [IniReflectorValue(null, null, null, "Key for starting a pursuit on the aimed at ped.")]
        internal Keys KeybindStartPursuit;
        [IniReflectorValue(null, null, null, "Key modifier for starting a pursuit on the aimed at ped.")]
        internal Keys KeybindStartPursuitModifier;

        [IniReflectorValue(null, null, null, "Key for searching any nearby ped or vehicle.")]
        internal Keys KeybindSearch;
        [IniReflectorValue(null, null, null, "Key modifier for searching any nearby ped or vehicle.")]
        internal Keys KeybindSearchModifier;

        [IniReflectorValue(null, null, null, "Key for quickly grabbing spikes from a nearby patrol vehicle.")]
        internal Keys KeybindQuickSpikes;
        [IniReflectorValue(null, null, null, "Key modifier for quickly grabbing spikes from a nearby patrol vehicle.")]
        internal Keys KeybindQuickSpikesModifier;

        /// <summary>
        /// Controller bindings mirror the keyboard fields above action for action, each with its
        /// own modifier field.
        /// </summary>
        [IniReflectorValue(null, null, null, "Button for stopping peds, vehicles, and more.")]
        internal ControllerButtons ControllerOpenMenu;
        [IniReflectorValue(null, null, null, "Button modifier for stopping peds, vehicles, and more.")]
        internal ControllerButtons ControllerOpenMenuModifier;

        [IniReflectorValue(null, null, null, "Button for opening the miscellaneous menu.")]
        internal ControllerButtons ControllerOpenMiscMenu;
        [IniReflectorValue(null, null, null, "Button modifier for opening the miscellaneous menu.")]
        internal ControllerButtons ControllerMiscMenuModifier;

        [IniReflectorValue(null, null, null, "Button for activating speed boost.")]
        internal ControllerButtons ControllerSpeedBoost;
        [IniReflectorValue(null, null, null, "Button modifier for activating speed boost.")]
        internal ControllerButtons ControllerSpeedBoostModifier;

        [IniReflectorValue(null, null, null, "Button for tackling a nearby ped while running.")]
        internal ControllerButtons ControllerTackle;
        [IniReflectorValue(null, null, null, "Button modifier for tackling a nearby ped while running.")]
        internal ControllerButtons ControllerTackleModifier;

        [IniReflectorValue(null, null, null, "Button for grabbing any nearby ped.")]
        internal ControllerButtons ControllerGrab;
        [IniReflectorValue(null, null, null, "Button modifier for grabbing any nearby ped.")]
        internal ControllerButtons ControllerGrabModifier;

        [IniReflectorValue(null, null, null, "Button for starting a pursuit on the aimed at ped.")]
        internal ControllerButtons ControllerStartPursuit;
        [IniReflectorValue(null, null, null, "Button modifier for starting a pursuit on the aimed at ped.")]
        internal ControllerButtons ControllerStartPursuitModifier;

        [IniReflectorValue(null, null, null, "Button for searching any nearby ped or vehicle.")]
        internal ControllerButtons ControllerSearch;
        [IniReflectorValue(null, null, null, "Button modifier for searching any nearby ped or vehicle.")]
        internal ControllerButtons ControllerSearchModifier;

        [IniReflectorValue(null, null, null, "Button for quickly grabbing spikes from a nearby patrol vehicle.")]
        internal ControllerButtons ControllerQuickSpikes;
        [IniReflectorValue(null, null, null, "Button modifier for quickly grabbing spikes from a nearby patrol vehicle.")]
        internal ControllerButtons ControllerQuickSpikesModifier;

        /// <summary>
        /// This attribute names Weapons as its first argument; it is the only field in this class
        /// that does.
        /// </summary>
        [IniReflectorValue("Weapons", null, null, "Whether only one long-gun is allowed to be taken from a patrol vehicle at a time. (True/False)")]
        internal bool LimitToOneLongGun;

        /// <summary>
        /// Percent values from 0 to 100; 0 means every driver has the document.
        /// </summary>
        [IniReflectorValue(null, null, null, "The probability for a driver to not have their vehicle registration documents on them. (0-100)")]
        internal int VehicleRegNotWithDriverChance;
        [IniReflectorValue(null, null, null, "The probability for a driver to not have their vehicle insurance documents on them. (0-100)")]
        internal int VehicleInsNotWithDriverChance;

        /// <summary>
        /// The eight VLT fields form four min/max pairs that should keep the ordering and band
        /// boundaries described for the defaults.
        /// </summary>
        [IniReflectorValue("Vehicle", null, null, "The minimum VLT value for pure black window tint, if you don't know what this is, best to leave it at default.")]
        internal float PureBlackTintMinVLT;
        [IniReflectorValue("Vehicle", null, null, "The maximum VLT value for pure black window tint, if you don't know what this is, best to leave it at default.")]
        internal float PureBlackTintMaxVLT;
        [IniReflectorValue("Vehicle", null, null, "The minimum VLT value for darksmoke window tint, if you don't know what this is, best to leave it at default.")]
        internal float DarkSmokeTintMinVLT;
        [IniReflectorValue("Vehicle", null, null, "The maximum VLT value for darksmoke window tint, if you don't know what this is, best to leave it at default.")]
        internal float DarkSmokeTintMaxVLT;
        [IniReflectorValue("Vehicle", null, null, "The minimum VLT value for lightsmoke window tint, if you don't know what this is, best to leave it at default.")]
        internal float LightSmokeTintMinVLT;
        [IniReflectorValue("Vehicle", null, null, "The maximum VLT value for lightsmoke window tint, if you don't know what this is, best to leave it at default.")]
        internal float LightSmokeTintMaxVLT;
        [IniReflectorValue("Vehicle", null, null, "The minimum VLT value for limo window tint, if you don't know what this is, best to leave it at default.")]
        internal float LimoTintMinVLT;
        [IniReflectorValue("Vehicle", null, null, "The maximum VLT value for limo window tint, if you don't know what this is, best to leave it at default.")]
        internal float LimoTintMaxVLT;

        /// <summary>
        /// Float distances and a speed for traffic control.
        /// </summary>
        [IniReflectorValue(null, null, null, "The radius of a traffic control zone.")]
        internal float TrafficControlRadius;
        [IniReflectorValue(null, null, null, "The maximum distance to you before a traffic control zone is automatically lifted.")]
        internal float TrafficControlMaxDistance;
        [IniReflectorValue(null, null, null, "The speed of vehicles within a slowed traffic control zone.")]
        internal float TrafficControlSlowSpeed;

        /// <summary>
        /// Integer percentages on a 0 to 100 scale.
        /// </summary>
        [IniReflectorValue(null, null, null, "The general probability for a ped to perform any of the resistance actions below. (0-100)")]
        internal int PedResistanceChance;
        [IniReflectorValue(null, null, null, "The probability for a ped to attack you. (0-100)")]
        internal int PedResistanceAttackChance;
        [IniReflectorValue(null, null, null, "The probability for a ped to flee from you. (0-100)")]
        internal int PedResistanceFleeChance;
        [IniReflectorValue(null, null, null, "The probability for a ped to act like a Karen. (0-100)")]
        internal int PedResistanceUncooperativeChance;
        [IniReflectorValue("PedResistance", null, null, "The probability for a ped to surrender after being tazed. (0-100)")]
        internal int PedSurrenderChance;
        /// <summary>
        /// Seconds: a min/max pair that bounds the wait before a resistance action starts.
        /// </summary>
        [IniReflectorValue(null, null, null, "Minimum time a ped should wait before starting a resistance action. (seconds)")]
        internal int PedResistanceMinIgnoreTime;
        [IniReflectorValue(null, null, null, "Maximum time a ped should wait before starting a resistance action. (seconds)")]
        internal int PedResistanceMaxIgnoreTime;

        [IniReflectorValue(null, null, null, "Whether to display search results in a full screen view. (True/False)")]
        internal bool SearchItemsResultsFullScreen;
        [IniReflectorValue(null, null, null, "Whether to pause the game when displaying search results in a full screen view. (True/False)")]
        internal bool SearchItemsResultsFullScreenPauseGame;
        [IniReflectorValue(null, null, null, "Whether to blur the game when displaying search results in a full screen view. (True/False)")]
        internal bool SearchItemsResultsFullScreenBlur;

        /// <summary>
        /// These three colour chances are described as having to add up to exactly 100.
        /// </summary>
        [IniReflectorValue(null, null, null, "Probability for a green search item. (color chances MUST add up to 100!)")]
        internal int SearchItemGreenChance;
        [IniReflectorValue(null, null, null, "Probability for a yellow search item. (color chances MUST add up to 100!)")]
        internal int SearchItemYellowChance;
        [IniReflectorValue(null, null, null, "Probability for a red search item (color chances MUST add up to 100!).")]
        internal int SearchItemRedChance;
        /// <summary>
        /// Min/max pairs for item counts; the minimum should not exceed its maximum.
        /// </summary>
        [IniReflectorValue("SearchItem", null, null, "Minimum amount of items per ped.")]
        internal int MinPedSearchItems;
        [IniReflectorValue("SearchItem", null, null, "Maximum amount of items per ped.")]
        internal int MaxPedSearchItems;
        [IniReflectorValue("SearchItem", null, null, "Minimum amount of items per vehicle.")]
        internal int MinVehSearchItems;
        [IniReflectorValue("SearchItem", null, null, "Maximum amount of items per vehicle.")]
        internal int MaxVehSearchItems;
        [IniReflectorValue(null, null, null, "Probability for a seized weapon to have a scratched serial number. (0-100)")]
        internal int SearchItemWeaponScratchedSN;
        [IniReflectorValue(null, null, null, "Probability for a seized weapon to be stolen. (0-100)")]
        internal int SearchItemWeaponStolen;
        [IniReflectorValue(null, null, null, "Probability for a seized weapon to be unregistered. (0-100)")]
        internal int SearchItemWeaponUnregistered;

        /// <summary>
        /// Listed under Cheats: a multiplier described as 0 to 100 and a duration in seconds.
        /// </summary>
        [IniReflectorValue("Cheats", null, null, "Multiplier for speed boost. (0-100)")]
        internal int SpeedBoostMultiplier;
        [IniReflectorValue("Cheats", null, null, "Time of how long the speed boost should last once activated. (seconds)")]
        internal int SpeedBoostDuration;
        /// <summary>
        /// Declared as a double so fractional factors such as 0.5 or 1.5 can be stored.
        /// </summary>
        [IniReflectorValue("Cheats", null, null, "Multiplier on how easy or difficult the enhanced PIT maneuver should be. (NOT 0-100, instead a factor)")]
        internal double PitDifficultyMultiplier;

        /// <summary>
        /// Ambient caps and timing pairs; times are in seconds, and the description asks for the
        /// four tint chances to add up to 100.
        /// </summary>
        [IniReflectorValue("Ambient", null, null, "Maximum amount of drunk peds that can exist at a time.")]
        internal int AmbientMaxDrunkPeds;
        [IniReflectorValue("Ambient", null, null, "Maximum amount of peds on drugs that can exist at a time.")]
        internal int AmbientMaxHighPeds;
        [IniReflectorValue("Ambient", null, null, "Minimum time before a new ped is set as an ambient event. (seconds)")]
        internal int MinTimeBetweenNewPed;
        [IniReflectorValue("Ambient", null, null, "Maximum time before a new ped is set as an ambient event. (seconds)")]
        internal int MaxTimeBetweenNewPed;
        [IniReflectorValue("Ambient", null, null, "Maximum amount of vehicles with vehicle tint")]
        internal int MaxVehiclesWithTint;
        [IniReflectorValue("Ambient", null, null, "Minimum time before a new vehicle is given tint")]
        internal int MinTimeBetweenNewVehicleTint;
        [IniReflectorValue("Ambient", null, null, "Maximum time before a new vehicle is given tint")]
        internal int MaxTimeBetweenNewVehicleTint;
        /// <summary>
        /// Each tint chance picks one of the VLT bands defined under Vehicle.
        /// </summary>
        [IniReflectorValue("Ambient", null, null, "Chance of the window tint being limo tint, all chances of tint types combined should equal 100")]
        internal int LimoTintChance;
        [IniReflectorValue("Ambient", null, null, "Chance of the window tint being Light Smoke tint, all chances of tint types combined should equal 100")]
        internal int LightSmokeTintChance;
        [IniReflectorValue("Ambient", null, null, "Chance of the window tint being Dark Smoke tint, all chances of tint types combined should equal 100")]
        internal int DarkSmokeTintChance;
        [IniReflectorValue("Ambient", null, null, "Chance of the window tint being Pure Black tint, all chances of tint types combined should equal 100")]
        internal int PureBlackTintChance;
        [IniReflectorValue("Ambient", null, null, "Chance of peds to return to what they were doing before they were stopped; under certain conditions. (0-100)")]
        internal int DismissedPedContinueActionChance;

        /// <summary>
        /// Marker and menu behaviour switches that share Menus as their first attribute argument.
        /// </summary>
        [IniReflectorValue("Menus", null, null, "Whether to show a marker above the stopped ped you are currently talking to. (True/False)")]
        internal bool EnableStoppedPedMarkers;
        [IniReflectorValue("Menus", null, null, "Whether to show a marker above the selected occupant on a traffic stop. (True/False)")]
        internal bool EnableTrafficStopPedMarkers;

        [IniReflectorValue("Menus", null, null, "Whether to automatically reopen menus after an item was selected and the action performed. (True/False)")]
        internal bool AutoReopenMenus;
        [IniReflectorValue("Menus", null, null, "Whether mouse control is enabled in menus. (True/False)")]
        internal bool AllowMenuMouseControl;

        /// <summary>
        /// Percent chances on a 0 to 100 scale for missing things during observation.
        /// </summary>
        [IniReflectorValue(null, null, null, "The general probability for you to miss any observation. (0-100)")]
        internal int ObservationMissedChance;
        [IniReflectorValue(null, null, null, "The probability for you to not notice a weapon in a vehicle. (0-100)")]
        internal int ObservationWeaponChance;

        /// <summary>
        /// Intoxication test options, all sharing IntoxicationTests as their first attribute
        /// argument.
        /// </summary>
        [IniReflectorValue("IntoxicationTests", null, null, "Whether to automatically switch into first-person when conducting a horizontal gaze test. (True/False)")]
        internal bool AutoFPVHorizontalGaze;
        [IniReflectorValue("IntoxicationTests", null, null, "The probability for a drug test to return incorrect results. (0-100)")]
        internal int FailedDrugTestChance;
        [IniReflectorValue("IntoxicationTests", null, null, "The probability for a alcohol test to fail to return a result. (0-100)")]
        internal int FailedAlcoholTestChance;

        /// <summary>
        /// Typed as the ECuffGrabLocation enum, so stored values must be one of its member names.
        /// </summary>
        [IniReflectorValue(null, null, null, "Sets whether cuffs should be grabbed from the front or from the back. (Back, Front)")]
        internal Engine.Tasks.ECuffGrabLocation AnimationGrabCuffs;

        [IniReflectorValue(null, null, null, "Makes peds not go insane when e.g. gun shots are fired. (True/False)")]
        internal bool KeepCalmEnabled;
        [IniReflectorValue(null, null, null, "The radius around you in which peds should be kept calm.")]
        internal int KeepCalmRadius;

        /// <summary>
        /// Described as separating ID and driver's licence as in non-US countries.
        /// </summary>
        [IniReflectorValue(null, null, null, "Treats ID's and driver's licenses separately like in the EU and other non-US countries. (True/False)")]
        internal bool PedSeparateIdentification;
        /// <summary>
        /// The description asks for the five mood chances to add up to 100 together.
        /// </summary>
        [IniReflectorValue("Ped", null, null, "Chance that a peds mood when you interact will be sad. This affects answers to questions. all chances of moods combined should equal 100")]
        internal int SadMoodChance;
        [IniReflectorValue("Ped", null, null, "Chance that a peds mood when you interact will be nervous. This affects answers to questions. all chances of moods combined should equal 100")]
        internal int NervousMoodChance;
        [IniReflectorValue("Ped", null, null, "Chance that a peds mood when you interact will be mad. This affects answers to questions. all chances of moods combined should equal 100")]
        internal int MadMoodChance;
        [IniReflectorValue("Ped", null, null, "Chance that a peds mood when you interact will be neutral. This affects answers to questions. all chances of moods combined should equal 100")]
        internal int NeutralMoodChance;
        [IniReflectorValue("Ped", null, null, "Chance that a peds mood when you interact will be sovereign. This affects answers to questions. all chances of moods combined should equal 100")]
        internal int SovereignMoodChance;

        /// <summary>
        /// Switches that keep nearby dead peds and empty vehicles from being removed easily by the
        /// game.
        /// </summary>
        [IniReflectorValue(null, null, null, "Persists nearby dead peds to prevent the game from deleting them easily. (True/False)")]
        internal bool PersistDeadPedsEnabled;
        [IniReflectorValue(null, null, null, "Persists nearby empty vehicles to prevent the game from deleting them easily. (True/False)")]
        internal bool PersistEmptyVehiclesEnabled;

        /// <summary>
        /// Stored under the Dispatch name given as the first attribute argument.
        /// </summary>
        [IniReflectorValue("Dispatch", null, null, "Whether dispatch should repeat the license plate back to you during a vehicle check. (True/False)")]
        internal bool DispatchRepeatLicensePlate;

        [IniReflectorValue("Update", null, null, "The address asked for the latest version (plain text, e.g. 1.2.0). Empty skips the update check.")]
        internal string UpdateAddress;

        /// <summary>
        /// Passes the settings path to PRSettings together with a fixed true flag. The body adds no
        /// setup, so the fields get their values only through the base class.
        /// </summary>
        internal InteractionSettings(string path) : base(path, true)
        {
        }

        /// <summary>
        /// Whether <see cref="KeybindOpenMenu"/>, or the <see cref="ControllerOpenMenu"/>,
        /// in combination with <see cref="KeybindOpenMenuModifier"/> or <see cref="ControllerOpenMenuModifier"/> is pressed.
        /// </summary>
        internal bool IsOpenMenuPressed()
        {
            // The controller pair is tested first; if it matches, the keyboard check is skipped.
            // Because && short-circuits, the modifier is only tested while the main button is
            // down.
            if (Game.IsControllerButtonDown(ControllerOpenMenu) && Extension.IsPressedRightNowOrNone(ControllerOpenMenuModifier))
                return true;
            // If the controller pair does not match, the keyboard pair gets its own chance, so
            // either device alone can open the menu.
            if (Game.IsKeyDown(KeybindOpenMenu) && Extension.IsPressedRightNowOrNone(KeybindOpenMenuModifier))
                return true;

            // Reached only when neither pair matched on this call; nothing is cached, so the next
            // call polls input again.
            return false;
        }

        /// <summary>
        /// Same controller-then-keyboard test as IsOpenMenuPressed, using the misc-menu pairs. By
        /// default its keyboard pair is T with LControlKey.
        /// </summary>
        internal bool IsOpenMiscMenuPressed()
        {
            if (Game.IsControllerButtonDown(ControllerOpenMiscMenu) && Extension.IsPressedRightNowOrNone(ControllerMiscMenuModifier))
                return true;
            if (Game.IsKeyDown(KeybindOpenMiscMenu) && Extension.IsPressedRightNowOrNone(KeybindMiscMenuModifier))
                return true;

            return false;
        }

        /// <summary>
        /// Same two-device test for speed boost; the default keyboard main key is Return, with no
        /// modifier.
        /// </summary>
        internal bool IsSpeedBoostPressed()
        {
            if (Game.IsControllerButtonDown(ControllerSpeedBoost) && Extension.IsPressedRightNowOrNone(ControllerSpeedBoostModifier))
                return true;
            if (Game.IsKeyDown(KeybindSpeedBoost) && Extension.IsPressedRightNowOrNone(KeybindSpeedBoostModifier))
                return true;

            return false;
        }

        /// <summary>
        /// Tackle check: controller B or keyboard Backspace by default, both without a modifier.
        /// </summary>
        internal bool IsTacklePressed()
        {
            if (Game.IsControllerButtonDown(ControllerTackle) && Extension.IsPressedRightNowOrNone(ControllerTackleModifier))
                return true;
            if (Game.IsKeyDown(KeybindTackle) && Extension.IsPressedRightNowOrNone(KeybindTackleModifier))
                return true;

            return false;
        }

        /// <summary>
        /// Start pursuit check. Its default controller main button is None, and its default
        /// keyboard pair is T with no modifier, the same pair as open menu.
        /// </summary>
        internal bool IsStartPursuitPressed()
        {
            if (Game.IsControllerButtonDown(ControllerStartPursuit) && Extension.IsPressedRightNowOrNone(ControllerStartPursuitModifier))
                return true;
            if (Game.IsKeyDown(KeybindStartPursuit) && Extension.IsPressedRightNowOrNone(KeybindStartPursuitModifier))
                return true;

            return false;
        }

        /// <summary>
        /// Grab check: the controller needs B with DPadLeft, and the keyboard needs D7 with no
        /// modifier, by default.
        /// </summary>
        internal bool IsGrabPressed()
        {
            if (Game.IsControllerButtonDown(ControllerGrab) && Extension.IsPressedRightNowOrNone(ControllerGrabModifier))
                return true;
            if (Game.IsKeyDown(KeybindGrab) && Extension.IsPressedRightNowOrNone(KeybindGrabModifier))
                return true;

            return false;
        }

        /// <summary>
        /// Search check. It uses the fully qualified Rage.Game, which names the same Game type
        /// imported at the top. The default keyboard pair is F10 with LShiftKey.
        /// </summary>
        internal bool IsSearchPressed()
        {
            if (Rage.Game.IsControllerButtonDown(ControllerSearch) && Extension.IsPressedRightNowOrNone(ControllerSearchModifier))
                return true;
            if (Rage.Game.IsKeyDown(KeybindSearch) && Extension.IsPressedRightNowOrNone(KeybindSearchModifier))
                return true;

            return false;
        }

        /// <summary>
        /// Quick spikes check: G with LShiftKey on the keyboard by default; both controller
        /// defaults are None.
        /// </summary>
        internal bool IsQuickSpikesPressed()
        {
            if (Rage.Game.IsControllerButtonDown(ControllerQuickSpikes) && Extension.IsPressedRightNowOrNone(ControllerQuickSpikesModifier))
                return true;
            if (Rage.Game.IsKeyDown(KeybindQuickSpikes) && Extension.IsPressedRightNowOrNone(KeybindQuickSpikesModifier))
                return true;

            return false;
        }

        /// <summary>
        /// Returns a string for the key and button combination for opening the interaction menu.
        /// </summary>
        internal string GetOpenMenuString() => Engine.UI.BasicUI.GetKeybindId(KeybindOpenMenu, ControllerOpenMenu, KeybindOpenMenuModifier, ControllerOpenMenuModifier);

        /// <summary>
        /// Overrides the base class's abstract or virtual Finish with an empty body, so this class
        /// runs no work of its own at that point.
        /// </summary>
        protected override void Finish()
        {
        }
    }
}
