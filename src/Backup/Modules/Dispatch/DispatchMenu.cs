/*
 * Builds the in-game backup dispatch menu and turns each pick into a DispatchController request.
 * Create fills the static department arrays and then sets Instance to a new menu. The constructor
 * wires the close and response-scroller handlers and builds six shared item lists once. Open
 * offers Pursuit only while a pursuit is active, and every change of response type rebuilds the
 * visible items from the list that matches that type and whether a traffic stop is active. Each
 * activation handler reads the response type at click time, maps it to a response code and calls
 * one dispatch method.
 */
using System.Collections.Generic;
using System.Linq;
using RAGENativeUI;
using RAGENativeUI.Elements;

using PolicingRedefined.Backup.Customization;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Settings;

namespace PolicingRedefined.Backup.Modules.Dispatch
{
    internal sealed class DispatchMenu
    {
        /// <summary>
        /// Response choice shown in the scroller. Open adds Pursuit only while a pursuit is active
        /// and removes it otherwise. ResponseTypeToCode sends Pursuit as Code3.
        /// </summary>
        private enum EBackupResponseType
        {
            Code1,
            Code2,
            Code3,
            Pursuit
        }


        /// <summary>
        /// Set by Create. It stays null until Create has run.
        /// </summary>
        internal static DispatchMenu Instance { get; private set; }

        /// <summary>
        /// Reads Instance directly, so it throws if read before Create has run.
        /// </summary>
        internal static bool IsOpen => Instance._menu.Visible;



        /// <summary>
        /// Field initializers run when Create constructs the instance, so the localized settings
        /// must be loaded by then.
        /// </summary>
        private readonly AuroraMenu _menu = new AuroraMenu(PRSettingsHolder.LSettings.DispatchMenu) { ReselectLastItem = false };
        /// <summary>
        /// Starts with the values EnumHelper.ToArray returns for the enum, including Pursuit, which
        /// Open removes when no pursuit is active. ResponseTypeFormatter supplies the displayed
        /// text.
        /// </summary>
        private readonly AuroraListScrollerItem<EBackupResponseType> _backupType = new AuroraListScrollerItem<EBackupResponseType>(
            PRSettingsHolder.LSettings.BackupType,
            PRSettingsHolder.LSettings.BackupTypeDescription,
            EnumHelper.ToArray<EBackupResponseType>())
        {
            Formatter = ResponseTypeFormatter,
        };

        /// <summary>
        /// These six lists are filled once in SetupUnitItems and hold the same item objects in
        /// several lists. Switching response type reuses those objects, so a department chosen on
        /// the patrol scroller under Code1 is still selected under Code2 or Pursuit.
        /// </summary>
        private readonly List<UIMenuItem> _code1Units = new List<UIMenuItem>();
        private readonly List<UIMenuItem> _code2Units = new List<UIMenuItem>();
        private readonly List<UIMenuItem> _code3Units = new List<UIMenuItem>();
        private readonly List<UIMenuItem> _pursuitUnits = new List<UIMenuItem>();
        private readonly List<UIMenuItem> _trafficStopUnits = new List<UIMenuItem>();
        private readonly List<UIMenuItem> _felonyStopUnits = new List<UIMenuItem>();
        /// <summary>
        /// Shared by every department scroller. Index 0 is always the local department. Index 1 is
        /// the state department here and the NOOSE department in _specialDepartments, and the
        /// handlers map the index to a type string on that basis.
        /// </summary>
        private static string[] _departments;
        private static string[] _specialDepartments;


        /// <summary>
        /// The arrays must be assigned before the constructor runs, because SetupUnitItems passes
        /// them to the scrollers. Reversing the order would give those scrollers null arrays.
        /// </summary>
        internal static void Create()
        {
            _departments = new[]
            {
                PRSettingsHolder.LSettings.LocalDepartment,
                PRSettingsHolder.LSettings.StateDepartment
            };
            _specialDepartments = new[]
            {
                PRSettingsHolder.LSettings.LocalDepartment,
                PRSettingsHolder.LSettings.NooseDepartment
            };
            Instance = new DispatchMenu();
        }


        /// <summary>
        /// No unit items are added to the menu here. The first rebuild happens in Open, either
        /// directly or through the scroller's IndexChanged event.
        /// </summary>
        private DispatchMenu()
        {
            Logger.LogDebug("Initialized: DispatchMenu.");


            _menu.OnMenuClose += Menu_OnMenuClose;

            // Any change of response type rebuilds the menu, so the listed units always match the
            // current selection.
            _backupType.IndexChanged += BackupResponse_IndexChanged;


            SetupUnitItems();
        }


        /// <summary>
        /// Call on Instance after Create. The checks run on every open because pursuit and traffic
        /// stop state can change while the menu is closed.
        /// </summary>
        internal void Open()
        {
            if (PursuitHelper.IsPursuitActive)
            {
                // Guards against adding a second Pursuit entry when the menu is reopened during
                // the same pursuit.
                if (!_backupType.Items.Contains(EBackupResponseType.Pursuit))
                    _backupType.Items.Add(EBackupResponseType.Pursuit);

                _backupType.SelectedItem = EBackupResponseType.Pursuit;
            }
            else
            {
                // Captured before the removal, because removing the entry changes what
                // SelectedItem reports.
                bool wasPursuitSelected = _backupType.SelectedItem == EBackupResponseType.Pursuit;

                _backupType.Items.Remove(EBackupResponseType.Pursuit);

                // When Pursuit had been selected, the selection moves back to the previous option.
                // Otherwise the list is rebuilt directly with -1 as both indices, so a traffic
                // stop that started or ended since the last open is reflected even though the
                // selection did not change.
                if (wasPursuitSelected)
                    _backupType.ScrollToPreviousOption(null);
                else
                    BackupResponse_IndexChanged(null, -1, -1);
            }

            _menu.Open();
        }
        internal void Close()
        {
            _menu.Close();
        }


        private void Menu_OnMenuClose(UIMenu sender)
        {
            Close();
        }
        /// <summary>
        /// Clears the menu and adds the scroller first so it stays at the top, then appends one
        /// prepared list. For example, Code3 with a traffic stop active shows the pullover patrol
        /// items, the default service units and any specials flagged for felony stops.
        /// </summary>
        private void BackupResponse_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
        {
            _menu.Clear();

            _menu.AddItem(_backupType);

            switch (_backupType.SelectedItem)
            {
                case EBackupResponseType.Code2:
                    {
                        // While any traffic stop is active, Code2 shows the traffic stop list
                        // instead of the normal Code2 units.
                        _menu.AddItems(TrafficStopHelper.IsAnyActive ? _trafficStopUnits : _code2Units);
                        break;
                    }
                case EBackupResponseType.Code3:
                    {
                        _menu.AddItems(TrafficStopHelper.IsAnyActive ? _felonyStopUnits : _code3Units);
                        break;
                    }
                // Pursuit ignores the traffic stop state.
                case EBackupResponseType.Pursuit:
                    {
                        _menu.AddItems(_pursuitUnits);
                        break;
                    }
                case EBackupResponseType.Code1:
                // Any value not matched above falls back to the Code1 lists.
                default:
                    {
                        _menu.AddItems(TrafficStopHelper.IsAnyActive ? _trafficStopUnits : _code1Units);
                        break;
                    }
            }

            // Called after the item list has been swapped out.
            _menu.RefreshIndex();
        }
        /// <summary>
        /// Builds every menu item once and spreads them across the six lists. Handlers are attached
        /// by array position, so the position of each item in its array decides what it dispatches.
        /// </summary>
        private void SetupUnitItems()
        {
            // The first three items offer local or state departments. SWAT offers local or NOOSE.
            UIMenuItem[] defaultPatrolUnits =
            {
                new AuroraListScrollerItem<string>(
                    PRSettingsHolder.LSettings.DispatchPatrol,
                    PRSettingsHolder.LSettings.DispatchPatrolDescription,
                    _departments),

                new AuroraListScrollerItem<string>(
                    PRSettingsHolder.LSettings.DispatchFemalePatrol,
                    PRSettingsHolder.LSettings.DispatchFemalePatrolDescription,
                    _departments),

                new AuroraListScrollerItem<string>(
                   PRSettingsHolder.LSettings.DispatchK9Patrol,
                   PRSettingsHolder.LSettings.DispatchK9PatrolDescription,
                   _departments),

                new AuroraListScrollerItem<string>(
                    PRSettingsHolder.LSettings.DispatchSWAT,
                    PRSettingsHolder.LSettings.DispatchSWATDescription,
                    _specialDepartments)
            };
            // Indices 0 to 3 must stay in the same order as the array above, or an item would
            // dispatch the wrong unit type.
            defaultPatrolUnits[0].Activated += PatrolUnit_Activated;
            defaultPatrolUnits[1].Activated += PatrolFemaleUnit_Activated;
            defaultPatrolUnits[2].Activated += K9PatrolUnit_Activated;
            defaultPatrolUnits[3].Activated += SWATUnit_Activated;

            // Fire, EMS, coroner, tow and animal control items, shared by all six lists.
            UIMenuItem[] defaultUnits =
            {
                new AuroraItem(
                   PRSettingsHolder.LSettings.DispatchFireTruck,
                   PRSettingsHolder.LSettings.DispatchFireTruckDescription),

                new AuroraItem(
                    PRSettingsHolder.LSettings.DispatchAmbulance,
                    PRSettingsHolder.LSettings.DispatchAmbulanceDescription),

                new AuroraItem(
                    PRSettingsHolder.LSettings.DispatchCoroner,
                    PRSettingsHolder.LSettings.DispatchCoronerDescription),

                new AuroraListScrollerItem<ETowTruckType>(
                    PRSettingsHolder.LSettings.DispatchTowTruck,
                    PRSettingsHolder.LSettings.DispatchTowTruckDescription,
                    EnumHelper.ToArray<ETowTruckType>())
                {
                    Formatter = towType => towType.ToLocalizedString()
                },

                new AuroraItem(
                    PRSettingsHolder.LSettings.DispatchAnimalControl,
                    PRSettingsHolder.LSettings.DispatchAnimalControlDescription)
            };
            defaultUnits[0].Activated += FireUnit_Activated;
            defaultUnits[1].Activated += EMSUnit_Activated;
            defaultUnits[2].Activated += CoronerUnit_Activated;
            defaultUnits[3].Activated += TowUnit_Activated;
            defaultUnits[4].Activated += AnimalControlUnit_Activated;

            // Same layout as the patrol items, but the handlers below send units to the traffic
            // stop instead of to the player's position.
            UIMenuItem[] patrolPulloverUnits =
            {
                new AuroraListScrollerItem<string>(
                    PRSettingsHolder.LSettings.DispatchTrafficStop,
                    PRSettingsHolder.LSettings.DispatchTrafficStopDescription,
                    _departments),

                new AuroraListScrollerItem<string>(
                    PRSettingsHolder.LSettings.DispatchFemaleTrafficStop,
                    PRSettingsHolder.LSettings.DispatchFemaleTrafficStopDescription,
                    _departments),

                new AuroraListScrollerItem<string>(
                    PRSettingsHolder.LSettings.DispatchK9TrafficStop,
                    PRSettingsHolder.LSettings.DispatchK9TrafficStopDescription,
                    _departments),

                new AuroraListScrollerItem<string>(
                    PRSettingsHolder.LSettings.DispatchSWAT,
                    PRSettingsHolder.LSettings.DispatchSWATDescription,
                    _specialDepartments)
            };
            patrolPulloverUnits[0].Activated += TrafficStopUnit_Activated;
            patrolPulloverUnits[1].Activated += TrafficStopFemaleUnit_Activated;
            patrolPulloverUnits[2].Activated += K9TrafficStopUnit_Activated;
            patrolPulloverUnits[3].Activated += SWATTrafficStopUnit_Activated;

            // These two items are added only to the pursuit list.
            UIMenuItem spikestripUnit = new AuroraItem(
                    PRSettingsHolder.LSettings.DispatchSpikestrips,
                    PRSettingsHolder.LSettings.DispatchSpikestripsDescription);
            UIMenuItem airUnit = new AuroraListScrollerItem<string>(
                    PRSettingsHolder.LSettings.DispatchAir,
                    PRSettingsHolder.LSettings.DispatchAirDescription,
                    _specialDepartments);
            spikestripUnit.Activated += SpikestripUnit_Activated;
            airUnit.Activated += AirUnit_Activated;



            // The Code1, Code2 and Code3 lists start with identical items. Special units added
            // below can make them differ. The pursuit list puts the spike strip and air items
            // first.
            _code1Units.AddRange(defaultPatrolUnits);
            _code1Units.AddRange(defaultUnits);
            _code2Units.AddRange(defaultPatrolUnits);
            _code2Units.AddRange(defaultUnits);
            _code3Units.AddRange(defaultPatrolUnits);
            _code3Units.AddRange(defaultUnits);
            _pursuitUnits.Add(spikestripUnit);
            _pursuitUnits.Add(airUnit);
            _pursuitUnits.AddRange(defaultPatrolUnits);
            _pursuitUnits.AddRange(defaultUnits);
            _trafficStopUnits.AddRange(patrolPulloverUnits);
            _trafficStopUnits.AddRange(defaultUnits);
            _felonyStopUnits.AddRange(patrolPulloverUnits);
            _felonyStopUnits.AddRange(defaultUnits);



            // Each special unit gets one item for the Code1, Code2, Code3 and Pursuit lists
            // according to its flags, and a separate pullover item for the stop lists, so the same
            // unit can have a stop handler there and a position handler elsewhere.
            foreach (BackupSpecialUnitDefinition unit in BackupDefinitions.SpecialBackupUnits.SpecialUnits)
            {
                UIMenuItem specialUnit = new AuroraItem(
                    unit.Name,
                    string.Format(
                        PRSettingsHolder.LSettings.DispatchSpecialUnitDescription,
                        unit.Name));

                if (unit.IsCode1) _code1Units.Add(specialUnit);
                if (unit.IsCode2) _code2Units.Add(specialUnit);
                if (unit.IsCode3) _code3Units.Add(specialUnit);
                if (unit.IsPursuit) _pursuitUnits.Add(specialUnit);

                // Shared between the two stop branches. A unit flagged for both traffic and felony
                // stops gets one item in both lists, and a felony-only unit has its item built in
                // the second branch.
                UIMenuItem pulloverUnit = null;
                if (unit.IsTrafficStop)
                {
                    pulloverUnit = new AuroraItem(
                        unit.Name,
                        string.Format(
                            PRSettingsHolder.LSettings.DispatchSpecialUnitDescription,
                            unit.Name));

                    // Any role other than "swat", including medic or firefighter, gets a police
                    // pullover handler, and the K9 variant is chosen by HasK9.
                    if (unit.Role == "swat")
                        pulloverUnit.Activated += SWATRolePulloverUnit_Activated;
                    else
                        pulloverUnit.Activated += unit.HasK9 ? (ItemActivatedEvent)PoliceRolePulloverK9Unit_Activated : PoliceRolePulloverUnit_Activated;

                    _trafficStopUnits.Add(pulloverUnit);
                }
                if (unit.IsFelonyStop)
                {
                    // Built here only when the traffic stop branch above did not already create
                    // the item.
                    if (pulloverUnit == null)
                    {
                        pulloverUnit = new AuroraItem(
                            unit.Name,
                            string.Format(
                                PRSettingsHolder.LSettings.DispatchSpecialUnitDescription,
                                unit.Name));

                        if (unit.Role == "swat")
                            pulloverUnit.Activated += SWATRolePulloverUnit_Activated;
                        else
                            pulloverUnit.Activated += unit.HasK9 ? (ItemActivatedEvent)PoliceRolePulloverK9Unit_Activated : PoliceRolePulloverUnit_Activated;
                    }

                    _felonyStopUnits.Add(pulloverUnit);
                }


                // Roles other than these four get no Activated handler on their normal item, so
                // activating it dispatches nothing.
                switch (unit.Role)
                {
                    // The cast gives the conditional a common delegate type, because two bare
                    // method groups have none.
                    case "cop": specialUnit.Activated += unit.HasK9 ? (ItemActivatedEvent)PoliceRoleK9Unit_Activated : PoliceRoleUnit_Activated; break;
                    case "swat": specialUnit.Activated += SWATRoleUnit_Activated; break;
                    case "medic": specialUnit.Activated += EMSRoleUnit_Activated; break;
                    case "firefighter": specialUnit.Activated += FireRoleUnit_Activated; break;
                }
            }
        }


        /// <summary>
        /// The cast holds because this handler is attached only to a string list scroller. An index
        /// other than 0 selects the state patrol.
        /// </summary>
        private void PatrolUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            UIMenuListScrollerItem<string> department = (UIMenuListScrollerItem<string>)selectedItem;

            string type = department.Index == 0 ? "LocalPatrol" : "StatePatrol";

            Logger.LogDebug($"DispatchMenu: Requesting patrol unit (Type: {type}; Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchPatrolToPosition(type, ResponseTypeToCode(_backupType.SelectedItem));
        }
        private void PatrolFemaleUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            UIMenuListScrollerItem<string> department = (UIMenuListScrollerItem<string>)selectedItem;

            string type = department.Index == 0 ? "LocalFemalePatrol" : "StateFemalePatrol";

            Logger.LogDebug($"DispatchMenu: Requesting female patrol unit (Type: {type}; Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchPatrolToPosition(type, ResponseTypeToCode(_backupType.SelectedItem));
        }
        private void K9PatrolUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            UIMenuListScrollerItem<string> department = (UIMenuListScrollerItem<string>)selectedItem;

            string type = department.Index == 0 ? "LocalK9Patrol" : "StateK9Patrol";

            Logger.LogDebug($"DispatchMenu: Requesting k9 patrol unit (Type: {type}; Code: {_backupType.SelectedItem}).");

            // K9 requests go through the separate K9 dispatch method with the same type-string
            // scheme.
            DispatchController.DispatchK9PatrolToPosition(type, ResponseTypeToCode(_backupType.SelectedItem));
        }
        private void SWATUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            UIMenuListScrollerItem<string> department = (UIMenuListScrollerItem<string>)selectedItem;

            // The SWAT scroller uses _specialDepartments, so index 1 means NOOSE, not the state
            // department.
            string type = department.Index == 0 ? "LocalSWAT" : "NooseSWAT";

            Logger.LogDebug($"DispatchMenu: Requesting SWAT unit (Type: {type}; Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchSWATToPosition(type, ResponseTypeToCode(_backupType.SelectedItem));
        }
        /// <summary>
        /// Fixed unit names are passed for the default fire and EMS units, while the role handlers
        /// further down pass the special unit's name instead.
        /// </summary>
        private void FireUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            Logger.LogDebug($"DispatchMenu: Requesting fire department unit (Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchFireTruckToPosition("FireDepartment", ResponseTypeToCode(_backupType.SelectedItem));
        }
        private void EMSUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            Logger.LogDebug($"DispatchMenu: Requesting EMS unit (Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchEMSToPosition("Ambulance", ResponseTypeToCode(_backupType.SelectedItem));
        }
        private void CoronerUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            Logger.LogDebug($"DispatchMenu: Requesting Coroner unit (Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchCoronerToPosition(ResponseTypeToCode(_backupType.SelectedItem));
        }
        private void TowUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            // The item can be cast because only the tow scroller built in SetupUnitItems uses this
            // handler.
            UIMenuListScrollerItem<ETowTruckType> towTypes = (UIMenuListScrollerItem<ETowTruckType>)selectedItem;
            ETowTruckType towType = towTypes.SelectedItem;

            Logger.LogDebug($"DispatchMenu: Requesting tow truck unit (Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchTowTruckToPosition(towType, ResponseTypeToCode(_backupType.SelectedItem));
        }
        private void AnimalControlUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            Logger.LogDebug($"DispatchMenu: Requesting animal control unit (Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchAnimalControlToPosition(ResponseTypeToCode(_backupType.SelectedItem));
        }
        /// <summary>
        /// Same type mapping as PatrolUnit_Activated, but routed to the traffic stop dispatch.
        /// </summary>
        private void TrafficStopUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            UIMenuListScrollerItem<string> department = (UIMenuListScrollerItem<string>)selectedItem;

            string type = department.Index == 0 ? "LocalPatrol" : "StatePatrol";

            Logger.LogDebug($"DispatchMenu: Requesting patrol unit to traffic stop (Type: {type}; Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchPatrolToTrafficStop(type, ResponseTypeToCode(_backupType.SelectedItem), true);
        }
        private void TrafficStopFemaleUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            UIMenuListScrollerItem<string> department = (UIMenuListScrollerItem<string>)selectedItem;

            string type = department.Index == 0 ? "LocalFemalePatrol" : "StateFemalePatrol";

            Logger.LogDebug($"DispatchMenu: Requesting female patrol unit to traffic stop (Type: {type}; Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchPatrolToTrafficStop(type, ResponseTypeToCode(_backupType.SelectedItem), true);
        }
        private void K9TrafficStopUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            UIMenuListScrollerItem<string> department = (UIMenuListScrollerItem<string>)selectedItem;

            string type = department.Index == 0 ? "LocalK9Patrol" : "StateK9Patrol";

            Logger.LogDebug($"DispatchMenu: Requesting k9 patrol unit to traffic stop (Type: {type}; Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchK9PatrolToTrafficStop(type, ResponseTypeToCode(_backupType.SelectedItem));
        }
        private void SWATTrafficStopUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            UIMenuListScrollerItem<string> department = (UIMenuListScrollerItem<string>)selectedItem;

            string type = department.Index == 0 ? "LocalSWAT" : "NooseSWAT";

            Logger.LogDebug($"DispatchMenu: Requesting SWAT unit to traffic stop (Type: {type}; Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchSWATToTrafficStop(type, ResponseTypeToCode(_backupType.SelectedItem));
        }
        /// <summary>
        /// Index 1 maps to NOOSE because this scroller uses _specialDepartments. No response code
        /// is passed for the air unit.
        /// </summary>
        private void AirUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            UIMenuListScrollerItem<string> department = (UIMenuListScrollerItem<string>)selectedItem;

            string type = department.Index == 0 ? "LocalAir" : "NooseAir";

            Logger.LogDebug($"DispatchMenu: Requesting air unit for pursuit (Type: {type}).");

            DispatchController.DispatchAirUnitToPursuit(type, true);
        }
        /// <summary>
        /// No response code is passed, since this item appears only in the pursuit list.
        /// </summary>
        private void SpikestripUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            Logger.LogDebug("DispatchMenu: Requesting spikestrip unit for pursuit.");

            DispatchController.DispatchSpikestripUnitToPursuit(true);
        }


        /// <summary>
        /// The item text set from unit.Name is passed as the unit identifier, so these special
        /// units are dispatched by their display name.
        /// </summary>
        private void PoliceRoleUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            Logger.LogDebug($"DispatchMenu: Requesting special police unit (Name: {selectedItem.Text}; Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchPatrolToPosition(selectedItem.Text, ResponseTypeToCode(_backupType.SelectedItem));
        }
        private void PoliceRoleK9Unit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            Logger.LogDebug($"DispatchMenu: Requesting special police k9 unit (Name: {selectedItem.Text}; Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchK9PatrolToPosition(selectedItem.Text, ResponseTypeToCode(_backupType.SelectedItem));
        }
        /// <summary>
        /// Used for special pullover items of any non-swat role without K9.
        /// </summary>
        private void PoliceRolePulloverUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            Logger.LogDebug($"DispatchMenu: Requesting special police unit (Name: {selectedItem.Text}; Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchPatrolToTrafficStop(selectedItem.Text, ResponseTypeToCode(_backupType.SelectedItem), true);
        }
        private void PoliceRolePulloverK9Unit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            Logger.LogDebug($"DispatchMenu: Requesting special police unit (Name: {selectedItem.Text}; Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchK9PatrolToTrafficStop(selectedItem.Text, ResponseTypeToCode(_backupType.SelectedItem));
        }
        private void SWATRoleUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            Logger.LogDebug($"DispatchMenu: Requesting special swat unit (Name: {selectedItem.Text}; Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchSWATToPosition(selectedItem.Text, ResponseTypeToCode(_backupType.SelectedItem));
        }
        private void SWATRolePulloverUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            Logger.LogDebug($"DispatchMenu: Requesting special swat unit (Name: {selectedItem.Text}; Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchSWATToTrafficStop(selectedItem.Text, ResponseTypeToCode(_backupType.SelectedItem));
        }
        private void EMSRoleUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            Logger.LogDebug($"DispatchMenu: Requesting special EMS unit (Name: {selectedItem.Text}; Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchEMSToPosition(selectedItem.Text, ResponseTypeToCode(_backupType.SelectedItem));
        }
        private void FireRoleUnit_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            Logger.LogDebug($"DispatchMenu: Requesting special fire unit (Name: {selectedItem.Text}; Code: {_backupType.SelectedItem}).");

            DispatchController.DispatchFireTruckToPosition(selectedItem.Text, ResponseTypeToCode(_backupType.SelectedItem));
        }


        /// <summary>
        /// Gives the localized label for each response type. A value outside the four cases shows
        /// the not-applicable text.
        /// </summary>
        private static string ResponseTypeFormatter(EBackupResponseType responseType)
        {
            string name;
            switch (responseType)
            {
                case EBackupResponseType.Code1: name = PRSettingsHolder.LSettings.BackupCode1; break;
                case EBackupResponseType.Code2: name = PRSettingsHolder.LSettings.BackupCode2; break;
                case EBackupResponseType.Code3: name = PRSettingsHolder.LSettings.BackupCode3; break;
                case EBackupResponseType.Pursuit: name = PRSettingsHolder.LSettings.Pursuit; break;
                default: name = PRSettingsHolder.LSettings.NotApplicable; break;
            }
            return name;
        }
        /// <summary>
        /// Pursuit is sent as Code3. Any value outside the four cases falls back to Code1.
        /// </summary>
        private static EBackupResponseCode ResponseTypeToCode(EBackupResponseType responseType)
        {
            EBackupResponseCode responseCode;
            switch (responseType)
            {
                case EBackupResponseType.Code1: responseCode = EBackupResponseCode.Code1; break;
                case EBackupResponseType.Code2: responseCode = EBackupResponseCode.Code2; break;
                case EBackupResponseType.Code3: responseCode = EBackupResponseCode.Code3; break;
                case EBackupResponseType.Pursuit: responseCode = EBackupResponseCode.Code3; break;
                default: responseCode = EBackupResponseCode.Code1; break;
            }
            return responseCode;
        }
    }
}
