/*
 * Holds the backup module's keyboard and controller bindings, plus its panic, group, felony-stop,
 * K9, coroner and external-dispatch options, which are read from an INI file through the
 * IniReflector attributes on the class and its fields. The constructor passes the path to
 * PRSettings. Finish then turns the raw comma-separated unit lists and the group response string
 * into the typed PanicBackupUnits, GroupBackupUnits and GroupBackupResponse fields, dropping unit
 * names that BackupDefinitions does not know. Callers poll the Is...Pressed methods, each of which
 * pairs a controller binding with its modifier and a keyboard binding with its modifier, so either
 * device can trigger the action.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PolicingRedefined.Backup.Customization;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.IO;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility.Extensions;
using Rage;

namespace PolicingRedefined.Settings
{
    /// <summary>
    /// The class-level attributes name the Keybind, Controller, K9, Coroner and ExternalDispatch
    /// sections. The PanicBackup, GroupBackup and FelonyStop fields further down name their
    /// sections in their own attributes instead.
    /// </summary>
    [IniReflectorSection("Keybind")]
    [IniReflectorSection("Controller")]
    [IniReflectorSection("K9")]
    [IniReflectorSection("Coroner")]
    [IniReflectorSection("ExternalDispatch")]
    internal sealed class BackupSettings : PRSettings
    {
        /// <summary>
        /// Keyboard defaults come in pairs of a main key and a modifier. The dispatch menu and the
        /// unit manager share B, and the manager adds LControlKey as its modifier.
        /// </summary>
        internal const Keys DefaultKeybindOpenDispatchMenu = Keys.B;
        internal const Keys DefaultKeybindOpenDispatchMenuModifier = Keys.None;
        internal const Keys DefaultKeybindOpenManagerMenu = Keys.B;
        internal const Keys DefaultKeybindOpenManagerMenuModifier = Keys.LControlKey;
        internal const Keys DefaultKeybindOpenFelonyStopMenu = Keys.U;
        internal const Keys DefaultKeybindOpenFelonyStopMenuModifier = Keys.None;
        internal const Keys DefaultKeybindFastDispatch = Keys.Back;
        internal const Keys DefaultKeybindFastDispatchModifier = Keys.None;
        internal const Keys DefaultKeybindDismissAllUnits = Keys.Return;
        internal const Keys DefaultKeybindDismissAllUnitsModifier = Keys.None;
        internal const Keys DefaultKeybindK9QuickAction = Keys.X;
        internal const Keys DefaultKeybindK9QuickActionModifier = Keys.None;
        internal const Keys DefaultKeybindPartnerEnterExitVehicle = Keys.C;
        internal const Keys DefaultKeybindPartnerEnterExitVehicleModifier = Keys.None;
        /// <summary>
        /// For panic, RControlKey is the main key and NumPad0 is the modifier. This is the reverse
        /// of the group backup pair below, where O is the main key and RControlKey is the modifier.
        /// </summary>
        internal const Keys DefaultKeybindPanicButton = Keys.RControlKey;
        internal const Keys DefaultKeybindPanicButtonModifier = Keys.NumPad0;
        internal const Keys DefaultKeybindGroupBackup = Keys.O;
        internal const Keys DefaultKeybindGroupBackupModifier = Keys.RControlKey;

        /// <summary>
        /// Controller defaults follow the same main/modifier pairing as the keyboard ones. From
        /// DismissAllUnits onward, both the button and the modifier are ControllerButtons.None.
        /// </summary>
        internal const ControllerButtons DefaultControllerOpenDispatchMenu = ControllerButtons.RightThumb;
        internal const ControllerButtons DefaultControllerOpenDispatchMenuModifier = ControllerButtons.None;
        /// <summary>
        /// The manager menu shares RightThumb with the dispatch menu and adds DPadLeft as its
        /// modifier.
        /// </summary>
        internal const ControllerButtons DefaultControllerOpenManagerMenu = ControllerButtons.RightThumb;
        internal const ControllerButtons DefaultControllerOpenManagerMenuModifier = ControllerButtons.DPadLeft;
        internal const ControllerButtons DefaultControllerOpenFelonyStopMenu = ControllerButtons.DPadDown;
        internal const ControllerButtons DefaultControllerOpenFelonyStopMenuModifier = ControllerButtons.None;
        internal const ControllerButtons DefaultControllerFastDispatch = ControllerButtons.LeftThumb;
        internal const ControllerButtons DefaultControllerFastDispatchModifier = ControllerButtons.None;
        internal const ControllerButtons DefaultControllerDismissAllUnits = ControllerButtons.None;
        internal const ControllerButtons DefaultControllerDismissAllUnitsModifier = ControllerButtons.None;
        internal const ControllerButtons DefaultControllerK9QuickAction = ControllerButtons.None;
        internal const ControllerButtons DefaultControllerK9QuickActionModifier = ControllerButtons.None;
        internal const ControllerButtons DefaultControllerPartnerEnterExitVehicle = ControllerButtons.None;
        internal const ControllerButtons DefaultControllerPartnerEnterExitVehicleModifier = ControllerButtons.None;
        internal const ControllerButtons DefaultControllerPanicButton = ControllerButtons.None;
        internal const ControllerButtons DefaultControllerPanicButtonModifier = ControllerButtons.None;
        internal const ControllerButtons DefaultControllerGroupBackup = ControllerButtons.None;
        internal const ControllerButtons DefaultControllerGroupBackupModifier = ControllerButtons.None;

        internal const EIndicationType DefaultK9IndicationType = EIndicationType.Sit;
        /// <summary>
        /// 40000 milliseconds is 40 seconds.
        /// </summary>
        internal const int DefaultCoronerAutopsyReportTime = 40000;
        /// <summary>
        /// This array is built from a constant declared on the next line. Constants are
        /// compile-time values, so their textual order does not affect this static initializer. The
        /// split gives five entries: LocalPatrol three times and StatePatrol twice. These default
        /// arrays are the fallback when parsing leaves no valid unit, and they are never checked
        /// against BackupDefinitions.
        /// </summary>
        private static readonly string[] DefaultPanicBackupUnitsArray = DefaultPanicBackupUnits.Split(',');
        internal const string DefaultPanicBackupUnits = "LocalPatrol,LocalPatrol,LocalPatrol,StatePatrol,StatePatrol";
        /// <summary>
        /// Splitting gives two entries, "Ambulance" and "LocalPatrol", in that order.
        /// </summary>
        private static readonly string[] DefaultGroupBackupUnitsArray = DefaultGroupBackupUnits.Split(',');
        internal const string DefaultGroupBackupUnits = "Ambulance,LocalPatrol";
        /// <summary>
        /// The string form is the INI default and also serves as a case label in ParseGroupBackup,
        /// so it has to stay a constant. The enum constant below holds the same response as a typed
        /// value.
        /// </summary>
        internal const string DefaultGroupBackupResponse = "Code3";
        internal const EBackupResponseCode DefaultGroupBackupResponseEnum = EBackupResponseCode.Code3;
        internal const int DefaultFelonyStopAutoDispatchUnits = 0;
        internal const EBackupResponseCode DefaultExternalDispatchTowTruck = EBackupResponseCode.Code1;
        internal const EBackupResponseCode DefaultExternalDispatchPrisonerTransport = EBackupResponseCode.Code1;

        /// <summary>
        /// Unlike the panic and group entries further down, these attributes pass null for the
        /// first three arguments and supply only a description.
        /// </summary>
        [IniReflectorValue(null, null, null, "Key to open the backup menu.")]
        internal Keys KeybindOpenDispatchMenu;
        [IniReflectorValue(null, null, null, "Key modifier to open the backup menu.")]
        internal Keys KeybindOpenDispatchMenuModifier;

        [IniReflectorValue(null, null, null, "Key to open the unit manager menu.")]
        internal Keys KeybindOpenManagerMenu;
        [IniReflectorValue(null, null, null, "Key modifier to open the unit manager menu.")]
        internal Keys KeybindOpenManagerMenuModifier;

        [IniReflectorValue(null, null, null, "Key to hold to teleport all dispatched units to their destination.")]
        internal Keys KeybindFastDispatch;
        [IniReflectorValue(null, null, null, "Key modifier to hold to teleport all dispatched units to their destination.")]
        internal Keys KeybindFastDispatchModifier;

        [IniReflectorValue(null, null, null, "Key to hold to quickly dismiss all active units (except prisoner transports and tow trucks with a vehicle assigned).")]
        internal Keys KeybindDismissAllUnits;
        [IniReflectorValue(null, null, null, "Key modifier to hold to quickly dismiss all active units (except prisoner transports and tow trucks with a vehicle assigned).")]
        internal Keys KeybindDismissAllUnitsModifier;

        [IniReflectorValue(null, null, null, "Key to open the door for the K9 remotely or make it attack a certain ped.")]
        internal Keys KeybindK9QuickAction;
        [IniReflectorValue(null, null, null, "Key modifier to open the door for the K9 remotely or make it attack a certain ped.")]
        internal Keys KeybindK9QuickActionModifier;

        [IniReflectorValue(null, null, null, "Key to make (non-K9) partners enter or exit a vehicle.")]
        internal Keys KeybindPartnerEnterExitVehicle;
        [IniReflectorValue(null, null, null, "Key modifier to make (non-K9) partners enter or exit a vehicle.")]
        internal Keys KeybindPartnerEnterExitVehicleModifier;

        [IniReflectorValue(null, null, null, "Key to quick access the felony stop menu (only in manual mode).")]
        internal Keys KeybindOpenFelonyStopMenu;
        [IniReflectorValue(null, null, null, "Key modifier to quick access the felony stop menu (only in manual mode).")]
        internal Keys KeybindOpenFelonyStopMenuModifier;

        [IniReflectorValue(null, null, null, "Key to request panic backup (look below for configuration).")]
        internal Keys KeybindPanicButton;
        [IniReflectorValue(null, null, null, "Key modifier to request panic backup.")]
        internal Keys KeybindPanicButtonModifier;

        [IniReflectorValue(null, null, null, "Key to request group backup (look below for configuration).")]
        internal Keys KeybindGroupBackup;
        [IniReflectorValue(null, null, null, "Key modifier to request group backup.")]
        internal Keys KeybindGroupBackupModifier;

        [IniReflectorValue(null, null, null, "Button to open the backup menu.")]
        internal ControllerButtons ControllerOpenDispatchMenu;
        [IniReflectorValue(null, null, null, "Button modifier to open the backup menu.")]
        internal ControllerButtons ControllerOpenDispatchMenuModifier;

        [IniReflectorValue(null, null, null, "Button to open the unit manager menu.")]
        internal ControllerButtons ControllerOpenManagerMenu;
        [IniReflectorValue(null, null, null, "Button modifier to open the unit manager menu.")]
        internal ControllerButtons ControllerOpenManagerMenuModifier;

        [IniReflectorValue(null, null, null, "Button to hold to teleport all dispatched units to their destination.")]
        internal ControllerButtons ControllerFastDispatch;
        [IniReflectorValue(null, null, null, "Button modifier to hold to teleport all dispatched units to their destination.")]
        internal ControllerButtons ControllerFastDispatchModifier;

        [IniReflectorValue(null, null, null, "Button to hold to quickly dismiss all active units (except prisoner transports and tow trucks with a vehicle assigned).")]
        internal ControllerButtons ControllerDismissAllUnits;
        [IniReflectorValue(null, null, null, "Button modifier to hold to quickly dismiss all active units (except prisoner transports and tow trucks with a vehicle assigned).")]
        internal ControllerButtons ControllerDismissAllUnitsModifier;

        [IniReflectorValue(null, null, null, "Button to open the door for the K9 remotely or make it attack a certain ped.")]
        internal ControllerButtons ControllerK9QuickAction;
        [IniReflectorValue(null, null, null, "Button modifier to open the door for the K9 remotely or make it attack a certain ped.")]
        internal ControllerButtons ControllerK9QuickActionModifier;

        [IniReflectorValue(null, null, null, "Button to make (non-K9) partners enter or exit a vehicle.")]
        internal ControllerButtons ControllerPartnerEnterExitVehicle;
        [IniReflectorValue(null, null, null, "Button modifier to make (non-K9) partners enter or exit a vehicle.")]
        internal ControllerButtons ControllerPartnerEnterExitVehicleModifier;

        [IniReflectorValue(null, null, null, "Button to quick access the felony stop menu (only in manual mode).")]
        internal ControllerButtons ControllerOpenFelonyStopMenu;
        [IniReflectorValue(null, null, null, "Button modifier to quick access the felony stop menu (only in manual mode).")]
        internal ControllerButtons ControllerOpenFelonyStopMenuModifier;

        [IniReflectorValue(null, null, null, "Button to request panic backup (look below for configuration).")]
        internal ControllerButtons ControllerPanicButton;
        [IniReflectorValue(null, null, null, "Button modifier to request panic backup.")]
        internal ControllerButtons ControllerPanicButtonModifier;

        [IniReflectorValue(null, null, null, "Button to request group backup (look below for configuration).")]
        internal ControllerButtons ControllerGroupBackup;
        [IniReflectorValue(null, null, null, "Button modifier to request group backup.")]
        internal ControllerButtons ControllerGroupBackupModifier;

        [IniReflectorValue(null, null, null, "Sets whether the K9 should sit down or bark when it detected something on a ped or a vehicle. (Sit, Bark)")]
        internal EIndicationType K9IndicationType;

        [IniReflectorValue(null, null, null, "Time after a coroner unit left the scene to receive autopsy reports. (milliseconds)")]
        internal int CoronerAutopsyReportTime;

        /// <summary>
        /// This field holds the raw INI text, and Finish parses it into PanicBackupUnits. Because
        /// it is private, other code sees only the parsed array.
        /// </summary>
        [IniReflectorValue("PanicBackup", "PanicBackupUnits", DefaultPanicBackupUnits, "The units from your .xml configs (names MUST match!) that should be dispatched upon requesting panic backup. (separated by comma)")]
        private string _panicBackupUnits;
        /// <summary>
        /// This field is assigned only in ParsePanicBackup, so it is null until Finish has run.
        /// </summary>
        internal string[] PanicBackupUnits;

        [IniReflectorValue("GroupBackup", "GroupBackupUnits", DefaultGroupBackupUnits, "The units from your .xml configs (names MUST match!) that should be dispatched upon requesting group backup. (separated by comma)")]
        private string _groupBackupUnits;
        internal string[] GroupBackupUnits;
        /// <summary>
        /// The value is kept as text and matched case-sensitively in ParseGroupBackup. A value such
        /// as "code2", or a missing one, therefore ends up as Code3.
        /// </summary>
        [IniReflectorValue("GroupBackup", "GroupBackupResponse", DefaultGroupBackupResponse, "The response code of the group backup. (Code1, Code2, Code3)")]
        private string _groupBackupResponse;
        internal EBackupResponseCode GroupBackupResponse;

        [IniReflectorValue("FelonyStop", null, null, "Amount of units to dispatch when starting a felony stop in auto mode and no units are on scene. (0 = disabled, 2 = recommended, if at all)")]
        internal int FelonyStopAutoDispatchUnits;

        [IniReflectorValue(null, null, null, "The response code a tow truck should use when requested outside the dispatch menu. (Code1, Code2, Code3)")]
        internal EBackupResponseCode ExternalDispatchTowTruck;
        [IniReflectorValue(null, null, null, "The response code a prisoner transport should use. (Code1, Code2, Code3)")]
        internal EBackupResponseCode ExternalDispatchPrisonerTransport;

        /// <summary>
        /// The constructor passes the file path and true to PRSettings. Finish is an override of a
        /// PRSettings member, so the base class decides when it runs.
        /// </summary>
        internal BackupSettings(string path) : base(path, true)
        {
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the result is (button down and its modifier
        /// satisfied) or (key down and its modifier satisfied). The controller and keyboard sides
        /// are checked independently. The main input is read with IsControllerButtonDown and
        /// IsKeyDown, while the modifier always goes through IsPressedRightNowOrNone.
        /// </summary>
        internal bool IsOpenDispatchMenuPressed()
        {
            return Game.IsControllerButtonDown(ControllerOpenDispatchMenu) && ControllerOpenDispatchMenuModifier.IsPressedRightNowOrNone() || Game.IsKeyDown(KeybindOpenDispatchMenu) && KeybindOpenDispatchMenuModifier.IsPressedRightNowOrNone();
        }
        /// <summary>
        /// Unlike the dispatch menu check, this reads the main button and key with the RightNow
        /// variants.
        /// </summary>
        internal bool IsOpenManagerMenuPressedRightNow()
        {
            return Game.IsControllerButtonDownRightNow(ControllerOpenManagerMenu) && ControllerOpenManagerMenuModifier.IsPressedRightNowOrNone() || Game.IsKeyDownRightNow(KeybindOpenManagerMenu) && KeybindOpenManagerMenuModifier.IsPressedRightNowOrNone();
        }
        /// <summary>
        /// Fast dispatch and dismiss-all are hold actions and use the RightNow variants. A caller
        /// polling every tick sees true for as long as the binding is held.
        /// </summary>
        internal bool IsFastDispatchPressedRightNow()
        {
            return Game.IsControllerButtonDownRightNow(ControllerFastDispatch) && ControllerFastDispatchModifier.IsPressedRightNowOrNone() || Game.IsKeyDownRightNow(KeybindFastDispatch) && KeybindFastDispatchModifier.IsPressedRightNowOrNone();
        }
        /// <summary>
        /// This follows the same pattern as fast dispatch. Its default controller button and
        /// modifier are both None.
        /// </summary>
        internal bool IsDismissAllUnitsPressedRightNow()
        {
            return Game.IsControllerButtonDownRightNow(ControllerDismissAllUnits) && ControllerDismissAllUnitsModifier.IsPressedRightNowOrNone() || Game.IsKeyDownRightNow(KeybindDismissAllUnits) && KeybindDismissAllUnitsModifier.IsPressedRightNowOrNone();
        }
        /// <summary>
        /// Like the dispatch menu, the K9, partner, felony stop, panic and group checks read the
        /// main input with IsControllerButtonDown and IsKeyDown rather than the RightNow variants.
        /// </summary>
        internal bool IsK9QuickActionPressed()
        {
            return Game.IsControllerButtonDown(ControllerK9QuickAction) && ControllerK9QuickActionModifier.IsPressedRightNowOrNone() || Game.IsKeyDown(KeybindK9QuickAction) && KeybindK9QuickActionModifier.IsPressedRightNowOrNone();
        }
        internal bool IsKeybindPartnerEnterExitVehiclePressed()
        {
            return Game.IsControllerButtonDown(ControllerPartnerEnterExitVehicle) && ControllerPartnerEnterExitVehicleModifier.IsPressedRightNowOrNone() || Game.IsKeyDown(KeybindPartnerEnterExitVehicle) && KeybindPartnerEnterExitVehicleModifier.IsPressedRightNowOrNone();
        }
        internal bool IsFelonyStopMenuPressed()
        {
            return Game.IsControllerButtonDown(ControllerOpenFelonyStopMenu) && ControllerOpenFelonyStopMenuModifier.IsPressedRightNowOrNone() || Game.IsKeyDown(KeybindOpenFelonyStopMenu) && KeybindOpenFelonyStopMenuModifier.IsPressedRightNowOrNone();
        }
        /// <summary>
        /// With the default keys, RControlKey is read as the main key and NumPad0 through the
        /// modifier helper.
        /// </summary>
        internal bool IsPanicButtonPressed()
        {
            return Game.IsControllerButtonDown(ControllerPanicButton) && ControllerPanicButtonModifier.IsPressedRightNowOrNone() || Game.IsKeyDown(KeybindPanicButton) && KeybindPanicButtonModifier.IsPressedRightNowOrNone();
        }
        /// <summary>
        /// With the default keys, O is the main key and RControlKey goes through the modifier
        /// helper.
        /// </summary>
        internal bool IsGroupBackupPressed()
        {
            return Game.IsControllerButtonDown(ControllerGroupBackup) && ControllerGroupBackupModifier.IsPressedRightNowOrNone() || Game.IsKeyDown(KeybindGroupBackup) && KeybindGroupBackupModifier.IsPressedRightNowOrNone();
        }

        /// <summary>
        /// The arguments go to BasicUI.GetKeybindId in this order: key, button, key modifier,
        /// button modifier. Only fast dispatch and the K9 quick action have a display-string helper
        /// here.
        /// </summary>
        internal string GetFastDispatchString()
        {
            return BasicUI.GetKeybindId(KeybindFastDispatch, ControllerFastDispatch, KeybindFastDispatchModifier, ControllerFastDispatchModifier);
        }
        internal string GetK9QuickActionString()
        {
            return BasicUI.GetKeybindId(KeybindK9QuickAction, ControllerK9QuickAction, KeybindK9QuickActionModifier, ControllerK9QuickActionModifier);
        }

        /// <summary>
        /// Panic parsing runs first, then group parsing. The two are independent and each reads
        /// only its own raw fields. Before Finish runs, the unit arrays are null and
        /// GroupBackupResponse holds its enum default.
        /// </summary>
        protected override void Finish()
        {
            ParsePanicBackup();
            ParseGroupBackup();
        }

        private void ParsePanicBackup()
        {
            // ParseUnitsFromString drops unknown names. An empty result therefore means the entry
            // was missing or empty, or held no known unit.
            var buffer = ParseUnitsFromString(_panicBackupUnits);
            // The fallback assigns the shared static array itself, not a copy, so every instance
            // that falls back refers to the same array object. For example, "Foo,Bar" with neither
            // name defined gives length 0 and the five-entry default.
            PanicBackupUnits = buffer.Length > 0 ? buffer : DefaultPanicBackupUnitsArray;
        }
        private void ParseGroupBackup()
        {
            // Group parsing uses the same fallback as panic. For example, "Ambulance, Foo" with
            // Foo unknown yields just "Ambulance" and not the default, because one valid entry is
            // enough.
            var buffer = ParseUnitsFromString(_groupBackupUnits);
            GroupBackupUnits = buffer.Length > 0 ? buffer : DefaultGroupBackupUnitsArray;
            // Matching is exact and case-sensitive. A null string falls through to the default
            // branch. Every unmatched value, including null and "code1", becomes Code3, so the
            // DefaultGroupBackupResponse case and the default branch give the same result.
            switch (_groupBackupResponse)
            {
                case "Code1":
                    GroupBackupResponse = EBackupResponseCode.Code1;
                    break;
                case "Code2":
                    GroupBackupResponse = EBackupResponseCode.Code2;
                    break;
                case DefaultGroupBackupResponse:
                    GroupBackupResponse = EBackupResponseCode.Code3;
                    break;
                default:
                    GroupBackupResponse = EBackupResponseCode.Code3;
                    break;
            }
        }

        /// <summary>
        /// Names come back in input order, and duplicates are kept, so a unit listed twice stays
        /// listed twice, as in the default panic list. Each entry is trimmed before lookup, so
        /// "Ambulance , LocalPatrol" yields "Ambulance" and "LocalPatrol".
        /// </summary>
        private static string[] ParseUnitsFromString(string str)
        {
            List<string> buffer = new List<string>();
            // Null or empty input returns an empty array rather than null, which keeps the Length
            // checks in both callers valid.
            if (string.IsNullOrEmpty(str)) return buffer.ToArray();
            string[] split = str.Split(',');
            foreach (string entry in split)
            {
                string unitName = entry.Trim();
                // Each name is looked up in BackupDefinitions at the moment Finish runs, so its
                // contents at that point decide which names survive. An unknown name is logged and
                // skipped rather than failing the whole list.
                if (!BackupDefinitions.HasBackupType(unitName))
                {
                    // Panic and group parsing both log this same message text, whichever list the
                    // name came from.
                    Logger.LogWarn("ParsePanicBackupUnits: Could not find backup type '" + unitName + "'.");
                    continue;
                }
                buffer.Add(unitName);
            }
            return buffer.ToArray();
        }
    }
}
