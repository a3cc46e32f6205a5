/*
 * Builds and drives the officer's general action menu from a single instance that Create makes,
 * whose constructor wires each item's Activated handler once. Open rebuilds the item list on every
 * call from the player's situation. In a police vehicle it offers long guns and occupant checks.
 * On foot it adds trunk gear near a patrol vehicle, plus dead-ped, bystander, empty-vehicle and
 * tow actions when matching targets are found. In any other vehicle only the three check items
 * appear. Each Open also starts a ProcessMenu fiber that disables the check items while a dispatch
 * check runs, and Close aborts it. Handlers either start their own game fiber or pass their work
 * to MenuHelper, usually closing the menu before acting.
 */
using PolicingRedefined.API;
using PolicingRedefined.Backup;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Backup.Modules.Dispatch;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Assets;
using PolicingRedefined.Interaction.Managers;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Interaction.Modules.TrafficControl;
using PolicingRedefined.Settings;
using LSPD_First_Response.Mod.API;
using Rage;
using RAGENativeUI;
using RAGENativeUI.Elements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Occupant = PolicingRedefined.Engine.Utility.Extensions.Occupant;
using PolicingRedefined.Engine.UI.Aurora;

namespace PolicingRedefined.Interaction.Modules.General
{
    /// <summary>
    /// A basic menu for general actions a cop can do
    /// </summary>
    internal sealed class GeneralMenu
    {
        #region Variables

        /// <summary>
        /// Fiber running ProcessMenu, started at the end of Open and aborted by Close, so its
        /// polling loop only lives while the menu is in use.
        /// </summary>
        private GameFiber _processFiber;

        /// <summary>
        /// Set only by Create. Menu dereferences it directly, while SelectTrafficControl checks it
        /// for null first.
        /// </summary>
        internal static GeneralMenu Instance { get; private set; }

        /// <summary>
        /// Its text is switched between OpenTrunk and CloseTrunk in Open to match the nearby patrol
        /// vehicle's current trunk state.
        /// </summary>
        private AuroraItem _openCloseTrunk = new(PRSettingsHolder.LSettings.OpenTrunk,
                                           PRSettingsHolder.LSettings.OpenCloseTrunkDescription);
        private AuroraItem _bagEvidence = new(PRSettingsHolder.LSettings.BagEvidence,
                                         PRSettingsHolder.LSettings.BagEvidenceDescription);

        /// <summary>
        /// Create fills this with five entries in a fixed order, and both MiscGear_IndexChanged and
        /// MiscGear_Activated switch on indexes 0 to 4. Reordering the list in Create means
        /// updating both switches.
        /// </summary>
        private AuroraListScrollerItem<string> _miscGear = new(PRSettingsHolder.LSettings.MiscGear,
                                                        PRSettingsHolder.LSettings.MiscGearAidKitDescription);

        private AuroraItem _deleteAllCones = new(PRSettingsHolder.LSettings.DeleteAllCones,
                                                 PRSettingsHolder.LSettings.DeleteAllConesDescription);

        /// <summary>
        /// The "&gt;" label goes with the submenu that the constructor binds to this item through
        /// DrugTestingSubmenu.Create.
        /// </summary>
        private AuroraItem _drugTesting = new(PRSettingsHolder.LSettings.TestingDrugs,
                                              PRSettingsHolder.LSettings.TestingDrugsPreDescription)
        { RightLabel = ">" };

        private AuroraItem _firearmTesting = new(PRSettingsHolder.LSettings.TestingFirearms,
                                                 PRSettingsHolder.LSettings.TestingFirearmsPreDescription)
        { RightLabel = ">" };

        private AuroraItem _patrolVehicleInventory = new(PRSettingsHolder.LSettings.ViewBaggedEvidence,
                                                         PRSettingsHolder.LSettings.ViewBaggedEvidenceDescription)
        { RightLabel = ">" };

        /// <summary>
        /// Refilled from LoadoutManager.AllPatrolVehicleWeapons on every Open.
        /// UpdateWeaponScrollerItem may replace this formatter with a blank one while a weapon is
        /// held.
        /// </summary>
        private AuroraListScrollerItem<LoadoutWeapon> _longGuns = new(PRSettingsHolder.LSettings.GrabWeapon,
                                                                 PRSettingsHolder.LSettings.GrabWeaponDescription)
        { Formatter = weapon => weapon.WeaponDisplayName };

        private AuroraItem _useSpikeStrips = new(PRSettingsHolder.LSettings.UseSpikeStrips,
                                                 PRSettingsHolder.LSettings.UseSpikeStripsDescription);

        private AuroraItem _useTintReader = new(PRSettingsHolder.LSettings.UseTintReader,
                                                PRSettingsHolder.LSettings.UseTintReaderDescription);

        private AuroraItem _searchVehicle = new(PRSettingsHolder.LSettings.SearchVehicle,
                                                PRSettingsHolder.LSettings.SearchVehicleDescription);

        private AuroraItem _searchDeadPed = new(PRSettingsHolder.LSettings.SearchDeadPed,
                                                PRSettingsHolder.LSettings.SearchDeadPedDescription);

        private AuroraItem _performCprOnDeadPed = new(PRSettingsHolder.LSettings.PerformCPR,
                                                      PRSettingsHolder.LSettings.PerformCPRDescription);

        private AuroraItem _dragDeadPed = new(PRSettingsHolder.LSettings.DragDeadPed,
                                              PRSettingsHolder.LSettings.DragDeadPedDescription);

        private AuroraItem _askPedToLeave = new(PRSettingsHolder.LSettings.AskPedToLeave,
                                                PRSettingsHolder.LSettings.AskPedToLeaveDescription);

        /// <summary>
        /// Create gives it two entries. Index 0 runs the check by plate, and any other index takes
        /// the non-plate path, which needs the player on foot.
        /// </summary>
        private AuroraListScrollerItem<string> _runVehicleCheck = new(PRSettingsHolder.LSettings.RunVehicleCheck,
                                                                 PRSettingsHolder.LSettings.RunVehicleCheckDescription);

        /// <summary>
        /// Filled only inside a police vehicle, with identified occupants other than the player,
        /// backup units and LSPDFR cops. When it is empty, the handler falls back to the ped the
        /// player is facing.
        /// </summary>
        private AuroraListScrollerItem<Occupant> _runPedCheck = new(PRSettingsHolder.LSettings.RunPedCheck,
                                                               PRSettingsHolder.LSettings.RunPedCheckDescription)
        { Formatter = occupant => occupant.SeatName };

        /// <summary>
        /// Create gives it Stop then SlowDown, so index 0 starts traffic control with the stop flag
        /// set to true.
        /// </summary>
        private AuroraListScrollerItem<string> _trafficControl = new(PRSettingsHolder.LSettings.TrafficControl,
                                                                PRSettingsHolder.LSettings.TrafficControlDescription);

        /// <summary>
        /// The tow type chosen here is passed both to the search for a vehicle to tow and to the
        /// dispatch call.
        /// </summary>
        private AuroraListScrollerItem<ETowTruckType> _callTowTruck = new(PRSettingsHolder.LSettings.CallTowTruck,
                                                                     PRSettingsHolder.LSettings.CallTowTruckDescription,
                                                                     EnumHelper.ToArray<ETowTruckType>())
        { Formatter = towType => towType.ToLocalizedString() };

        /// <summary>
        /// Cleared and refilled on every Open, so the item order and count depend on which branch
        /// Open takes.
        /// </summary>
        private AuroraMenu _menu = new(PRSettingsHolder.LSettings.GeneralMenu);

        #endregion Variables

        #region Constructors

        /// <summary>
        /// Private so that only Create builds the instance. Handlers are subscribed once here
        /// because the item fields are reused across opens; subscribing in Open would add a
        /// duplicate handler each time.
        /// </summary>
        private GeneralMenu()
        {
            Logger.LogDebug($"Initialized: {nameof(GeneralMenu)}.");

            // Any way the menu closes goes through Close, which also stops the process fiber.
            _menu.OnMenuClose += this.Menu_OnMenuClose;

            _openCloseTrunk.Activated += OpenCloseTrunk_Activated;
            _longGuns.Activated += LongGuns_Activated;
            _miscGear.Activated += MiscGear_Activated;
            _deleteAllCones.Activated += DeleteAllCones_Activated;
            _drugTesting.Activated += DrugTesting_Activated;
            _firearmTesting.Activated += FirearmTesting_Activated;
            _bagEvidence.Activated += BagEvidence_Activated;
            _patrolVehicleInventory.Activated += PatrolVehicleInventory_Activated;
            _runVehicleCheck.Activated += RunVehicleCheck_Activated;
            _runPedCheck.Activated += RunPedCheck_Activated;
            _trafficControl.Activated += TrafficControl_Activated;
            _useTintReader.Activated += UseTintReader_Activated;
            _searchVehicle.Activated += SearchVehicle_Activated;
            _searchDeadPed.Activated += SearchDeadPed_Activated;
            _performCprOnDeadPed.Activated += PerformCprOnDeadPed_Activated;
            _dragDeadPed.Activated += DragDeadPed_Activated;
            _useSpikeStrips.Activated += UseSpikeStrips_Activated;
            _askPedToLeave.Activated += AskPedToLeave_Activated;
            _callTowTruck.Activated += CallTowTruck_Activated;

            // Only these two scrollers react to scrolling. The others keep fixed text until Open
            // or a handler changes it.
            _miscGear.IndexChanged += MiscGear_IndexChanged;
            _longGuns.IndexChanged += LongGuns_IndexChanged;

            // Each submenu is attached to its parent item here. The handlers later close this menu
            // and open the submenu through its Instance.
            DrugTestingSubmenu.Create(_menu, _drugTesting);
            FirearmTestingSubmenu.Create(_menu, _firearmTesting);
            VehicleInventory.Create(_menu, _patrolVehicleInventory);
        }

        #endregion Constructors

        #region Events

        /// <summary>
        /// With LimitToOneLongGun off, the label depends on whether the player holds the newly
        /// selected weapon. Scrolling from a carried rifle to an uncarried shotgun flips the text
        /// from StoreWeapon to GrabWeapon.
        /// </summary>
        private void LongGuns_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
        {
            UpdateWeaponScrollerItem();
        }

        private static void MiscGear_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
        {
            // Indexes 0 to 2 get fixed texts. Indexes 3 and 4 are computed from the current
            // inventory and cone state, and any other index keeps the current description.
            sender.Description = newIndex switch
            {
                0 => PRSettingsHolder.LSettings.MiscGearAidKitDescription,
                1 => PRSettingsHolder.LSettings.MiscGearBodyArmorDescription,
                2 => PRSettingsHolder.LSettings.MiscGearAmmoDescription,
                3 => UpdateFireExtinguisherDescription(),
                4 => UpdateTrafficConesDescription(),
                _ => sender.Description
            };
        }

        #endregion Events

        #region Methods

        /// <inheritdoc cref="AuroraMenu.Open"/>
        internal void Open()
        {
            // If the requirements fail, nothing is rebuilt, the menu stays closed and no process
            // fiber starts.
            if (!BasicUI.MenuRequirements()) return;

            // The menu and the occupant list are emptied first so items from the previous open do
            // not carry over. Occupant scrolling stays off unless the police-vehicle branch finds
            // occupants.
            _menu.Clear();
            _runPedCheck.Items.Clear();
            _runPedCheck.ScrollingEnabled = false;

            // Labels are refreshed before any item is added, so the items appear with current
            // text.
            UpdateTrafficControlItem();
            UpdateFireExtinguisherDescription();
            // Loading the weapon list must come before UpdateWeaponScrollerItem, which reads
            // _longGuns.SelectedItem from that list.
            UpdateWeaponScrollerItems();

            // Three exclusive cases follow: inside a police vehicle, fully on foot, or in some
            // other vehicle. The last case adds nothing here and gets only the three items
            // appended below.
            if (Helper.MainPlayer.IsInAnyPoliceVehicle)
            {
                UpdateWeaponScrollerItem();
                // A car with the player driving and one identified suspect in the back yields a
                // single entry, shown by the suspect's seat name. Unidentified passengers and
                // backup officers are filtered out.
                _runPedCheck.SetItems(Helper.MainPlayer.CurrentVehicle.GetVehicleOccupants()
                                                                      .Where(o => o.Ped != Helper.MainPlayer &&
                                                                                  !BackupController.IsPedBackupPed(o.Ped) &&
                                                                                  !o.Ped.IsPedALspdfrCop() &&
                                                                                   Functions.HasPedBeenIdentified(o.Ped))
                                                                      .ToList());
                // When no occupant passes the filter, the scroller is locked and the handler
                // targets the ped the player faces instead.
                _runPedCheck.ScrollingEnabled = _runPedCheck.Items.Count != 0;
                _menu.AddItems(_longGuns);
            }
            else if (!Helper.MainPlayer.IsInAnyVehicle(true))
            {
                // Only a patrol vehicle with a "boot" bone gets trunk items. A nearby patrol
                // vehicle without one adds nothing here, and because the spike-strip branch is an
                // else of this search, it is skipped too.
                if (PatrolVehicle.GetClosestPatrolVehicleWithinDistance(out Vehicle patrolVehicle))
                {
                    if (patrolVehicle.HasBone("boot"))
                    {
                        // The label shows the action the next press will perform, based on whether
                        // the trunk is open now.
                        _openCloseTrunk.Text = patrolVehicle.IsTrunkOpen() ? PRSettingsHolder.LSettings.CloseTrunk : PRSettingsHolder.LSettings.OpenTrunk;

                        // An open trunk offers the full gear set. A closed trunk offers only the
                        // toggle and the long gun scroller.
                        if (patrolVehicle.IsTrunkOpen())
                        {
                            UpdateWeaponScrollerItem();
                            _menu.AddItems(_openCloseTrunk, _longGuns, _miscGear);
                            // The delete option is offered only while at least one placed cone is
                            // tracked in Cones.ConeList.
                            if (Cones.ConeList.Count != 0) _menu.AddItem(_deleteAllCones);
                            _menu.AddItems(_useSpikeStrips, _drugTesting, _firearmTesting, _bagEvidence, _patrolVehicleInventory);
                        }
                        else
                        {
                            UpdateWeaponScrollerItem();
                            _menu.AddItems(_openCloseTrunk, _longGuns);
                        }
                    }
                }
                else if (SpikeStrips.CurrentAmount > 0)
                {
                    _menu.AddItem(_useSpikeStrips);
                }

                // The three dead-ped handlers repeat this search with the same 6f radius, so a
                // shown item matches what its handler will look for.
                if (EntityChoosingHelper.GetNearestDeadPedForPlayer(out Ped deadPed, 6f))
                    _menu.AddItems(_searchDeadPed, _performCprOnDeadPed, _dragDeadPed);

                if (EntityChoosingHelper.GetNearestNonStoppedPedPlayerIsFacing(out _))
                    _menu.AddItem(_askPedToLeave);

                // Tint reader and search use the same 5f, false arguments that their handlers
                // repeat. The tow item below uses the default arguments instead.
                if (EntityChoosingHelper.GetNearestEmptyVehiclePlayerIsFacing(out Vehicle emptyVehicle, 5f, false))
                {
                    // The tint reader is withheld for bicycles, bikes, boats and planes, while a
                    // vehicle search is still offered for them.
                    if (!emptyVehicle.IsBicycle && !emptyVehicle.IsBike && !emptyVehicle.IsBoat && !emptyVehicle.IsPlane)
                        _menu.AddItems(_useTintReader);

                    _menu.AddItem(_searchVehicle);
                }

                if (EntityChoosingHelper.GetNearestEmptyVehiclePlayerIsFacing(out Vehicle emptyVehicleToTow))
                    _menu.AddItem(_callTowTruck);
            }

            // These three items are appended in every branch, so they always close out the list.
            _menu.AddItems(_runVehicleCheck, _runPedCheck, _trafficControl);

            // The index is refreshed after the rebuild so the selection points at an item that
            // exists in the new list.
            _menu.RefreshIndex();
            _menu.Open();

            // Started after the menu opens, because ProcessMenu exits as soon as it sees the menu
            // not visible.
            _processFiber = GameFiber.StartNew(ProcessMenu);
        }

        /// <summary>
        /// The menu is closed before the fiber is aborted. Handlers call this before starting long
        /// actions so the menu is not visible during them.
        /// </summary>
        private void Close()
        {
            _menu.Close();
            _processFiber.AbortSafe();
        }

        private void Menu_OnMenuClose(UIMenu sender)
        {
            this.Close();
        }

        private void OpenCloseTrunk_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            // Declared outside the lambdas so that onSuccessCallback can inspect the vehicle that
            // doWork found.
            Vehicle patrolVehicle = null;

            MenuHelper.BlockAndExecute($"{nameof(GeneralMenu)}.OpenCloseTrunk",
              doWork: () =>
              {
                  if (!PatrolVehicle.GetClosestPatrolVehicleWithinDistance(out patrolVehicle))
                  {
                      BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.GeneralMenu}", PRSettingsHolder.LSettings.NoNearbyPatrolVehicle, false);
                      return;
                  }

                  patrolVehicle.OpenCloseTrunk(Helper.MainPlayer, true);
              },
              onSuccessCallback: () =>
              {
                  // Reopens only when the trunk ended up open, so the player sees the full trunk
                  // gear list. Closing the trunk leaves the menu shut.
                  if (patrolVehicle.Exists() && patrolVehicle.IsTrunkOpen())
                      this.Open();
              });
        }

        private void LongGuns_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            // The outcome depends on two facts. If the weapon is held and the player is in a
            // police vehicle, it is removed directly. If held and on foot, it is stored at the
            // trunk. If not held and in a police vehicle, it is given directly. If not held and on
            // foot, it is grabbed from the trunk.
            MenuHelper.BlockAndExecute($"{nameof(GeneralMenu)}.LongGuns",
              doWork: () =>
              {
                  this.Close();

                  if (!PatrolVehicle.GetClosestPatrolVehicleWithinDistance(out Vehicle patrolVehicle, false, false))
                  {
                      BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.GeneralMenu}", PRSettingsHolder.LSettings.NoNearbyPatrolVehicle, false);
                      return;
                  }

                  // Read after Close, which still leaves the scroller's last selection in place.
                  LoadoutWeapon selectedWeapon = _longGuns.SelectedItem;

                  if (PatrolVehicle.DoesPlayerHaveWeapon(selectedWeapon))
                  {
                      if (Helper.MainPlayer.IsInAnyPoliceVehicle)
                          PatrolVehicle.RemoveWeapon(selectedWeapon);
                      else
                          PatrolVehicle.GrabStoreWeapon(patrolVehicle, selectedWeapon, false);
                  }
                  else
                  {
                      if (Helper.MainPlayer.IsInAnyPoliceVehicle)
                          PatrolVehicle.GiveWeapon(selectedWeapon);
                      else
                          PatrolVehicle.GrabStoreWeapon(patrolVehicle, selectedWeapon, true);
                  }
              });
        }

        /// <summary>
        /// The menu is closed before handing off to MenuHelper, so the gear animations play with no
        /// menu visible.
        /// </summary>
        private void MiscGear_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            this.Close();

            MenuHelper.BlockAndExecute($"{nameof(GeneralMenu)}.MiscGear",
              doWork: () =>
              {
                  // The cases follow the order Create used for the scroller entries.
                  switch (_miscGear.Index)
                  {
                      // Use medical kit
                      case 0:
                          // Health is refilled only after this grab animation call returns.
                          GeneralAnimations.GrabFromVehicle(Helper.MainPlayer, 4000, true);
                          Helper.MainPlayer.Health = Helper.MainPlayer.MaxHealth;
                          break;

                      // Equip body armor
                      case 1:
                          // The animation is given up to 10000 ms and waited on for the same time
                          // before armor is set to 100.
                          Helper.MainPlayer.TaskPlayAnim(new AnimationDictionary("anim@gangops@van@drive_grab@"), "grab_drive",
                                                         10000, 1f, -1f, 0f, AnimationFlags.None).WaitForCompletion(10000);

                          Helper.MainPlayer.Armor = 100;
                          break;

                      // Refill all ammo for equipped weapons
                      case 2:
                          // The ammo refill runs after the grab animation plus a fixed 2000 ms
                          // wait.
                          GeneralAnimations.GrabFromVehicle(Helper.MainPlayer, true);
                          GameFiber.Wait(2000);
                          PatrolVehicle.RefillPlayerWeaponAmmo();
                          break;

                      // Use fire extinguisher
                      case 3:
                          GeneralAnimations.GrabFromVehicle(Helper.MainPlayer, 4000, true);

                          // Toggles the extinguisher: it is given with 1000 rounds when missing
                          // and removed when present, matching the grab or store text that
                          // UpdateFireExtinguisherDescription shows.
                          if (!Helper.MainPlayer.DoesPedHaveFireExtinguisher())
                          {
                              Helper.MainPlayer.Inventory.GiveNewWeapon("WEAPON_FIREEXTINGUISHER", 1000, true);
                          }
                          else
                          {
                              Helper.MainPlayer.Inventory.Weapons.Remove("WEAPON_FIREEXTINGUISHER");
                          }
                          break;

                      // Use traffic cones
                      case 4:
                          // While cones are equipped, scrolling is locked on the cones entry and
                          // the label reads unequip, so the next press can only unequip them.
                          if (!Cones.ConesEquipped)
                          {
                              _miscGear.ScrollingEnabled = false;
                              _miscGear.Text = PRSettingsHolder.LSettings.MiscGearUnequipTrafficCones;
                              _miscGear.Description = UpdateTrafficConesDescription();
                              Cones.EquipCones();
                          }
                          else
                          {
                              // Unequipping restores scrolling and the default MiscGear label so
                              // the other gear entries can be reached again.
                              _miscGear.ScrollingEnabled = true;
                              _miscGear.Text = PRSettingsHolder.LSettings.MiscGear;
                              _miscGear.Description = UpdateTrafficConesDescription();
                              Cones.UnequipCones();
                          }
                          break;
                  }
              });
        }

        private void DeleteAllCones_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            // Runs on its own fiber. A ThreadAbortException ends the fiber quietly, while any
            // other exception is logged and reported to the player.
            GameFiber.StartNew(delegate
            {
                try
                {
                    Cones.DeleteAllCones(false);
                    this.Close();
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"{nameof(GeneralMenu)}.cs: {nameof(DrugTesting_Activated)}");
                    BasicUI.DisplayErrorNotification();
                }
            }, $"{nameof(GeneralMenu)}.{nameof(DeleteAllCones_Activated)}");
        }

        private void DrugTesting_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            GameFiber.StartNew(delegate
            {
                try
                {
                    // The empty check comes before Close, so the menu stays open when there is
                    // nothing to test.
                    if (PlayerInventory.DrugItems.Count == 0)
                    {
                        BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.Inventory}", PRSettingsHolder.LSettings.NoNarcoticsFound, false);
                        return;
                    }

                    // This menu is closed before the submenu opens, so only one of them is
                    // visible.
                    this.Close();
                    DrugTestingSubmenu.Instance.Open();
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"{nameof(GeneralMenu)}.cs: {nameof(DrugTesting_Activated)}");
                    BasicUI.DisplayErrorNotification();
                }
            }, $"{nameof(GeneralMenu)}.{nameof(DrugTesting_Activated)}");
        }

        private void FirearmTesting_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            GameFiber.StartNew(delegate
            {
                try
                {
                    if (PlayerInventory.FirearmItems.Count == 0)
                    {
                        BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.Inventory}", PRSettingsHolder.LSettings.NoFirearmsFound, false);
                        return;
                    }

                    this.Close();
                    FirearmTestingSubmenu.Instance.Open();
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"{nameof(GeneralMenu)}.cs: {nameof(FirearmTesting_Activated)}");
                    BasicUI.DisplayErrorNotification();
                }
            }, $"{nameof(GeneralMenu)}.{nameof(FirearmTesting_Activated)}");
        }

        private void BagEvidence_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            // Runs as an officer task with ReopenCallback, so with AutoReopenMenus on the menu can
            // come back once the evidence is stored.
            MenuHelper.BlockAndExecuteOfficerTask(Helper.MainPlayer, $"{nameof(GeneralMenu)}.BagEvidence",
              doWork: () =>
              {
                  // With no patrol vehicle in range the menu is closed. With no evidence held it
                  // stays open and only the notification shows.
                  if (!PatrolVehicle.GetClosestPatrolVehicleWithinDistance(out Vehicle patrolVehicle))
                  {
                      this.Close();
                      BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.GeneralMenu}", PRSettingsHolder.LSettings.NoNearbyPatrolVehicle, false);
                      return;
                  }

                  if (!PlayerInventory.HasAnyItems)
                  {
                      BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.GeneralMenu}", PRSettingsHolder.LSettings.NoEvidenceFound, false);
                      return;
                  }

                  this.Close();
                  // The abort listener is started before the walk to the trunk, so it is already
                  // active during GoToTrunk and StoreAllEvidence.
                  PRTaskController.StartPlayerAbortListener();
                  PatrolVehicle.GoToTrunk(Helper.MainPlayer, patrolVehicle, 1f, 1f);
                  PlayerInventory.StoreAllEvidence(true);
                  BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.Inventory}", PRSettingsHolder.LSettings.EvidenceStoredResult, false);
              }, ReopenCallback(), false);
        }

        private void PatrolVehicleInventory_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            GameFiber.StartNew(delegate
            {
                try
                {
                    // Same pattern as the testing items: an empty inventory gives a notification
                    // and leaves the menu open.
                    if (VehicleInventory.Inventory.Count == 0)
                    {
                        BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.Inventory}", PRSettingsHolder.LSettings.NoEvidenceStored, false);
                        return;
                    }

                    this.Close();
                    VehicleInventory.Instance.Open();
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"{nameof(GeneralMenu)}.cs: {nameof(PatrolVehicleInventory_Activated)}");
                    BasicUI.DisplayErrorNotification();
                }
            }, $"{nameof(GeneralMenu)}.{nameof(PatrolVehicleInventory_Activated)}");
        }

        private void RunVehicleCheck_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            GameFiber.StartNew(delegate
            {
                try
                {
                    // On foot, a vehicle within 6f counts; from a vehicle the reach is 16f.
                    float dispatchDistance = Helper.MainPlayer.IsOnFoot ? 6f : 16f;

                    if (!EntityChoosingHelper.GetAnyNearestVehiclePlayerIsFacing(out Vehicle veh, dispatchDistance))
                    {
                        BasicUI.DisplayNotification($"~y~{PRSettingsHolder.LSettings.VehicleCheck}", PRSettingsHolder.LSettings.VehicleCheckMoveCloser, false);
                        return;
                    }

                    // Index 0 checks by plate. Any other index is refused unless the player is on
                    // foot, so choosing it from a car 10 m away gives the on-foot notice even
                    // though the vehicle is in range.
                    bool usePlate = _runVehicleCheck.Index == 0;
                    if (!usePlate && !Helper.MainPlayer.IsOnFoot)
                    {
                        BasicUI.DisplayNotification($"~y~{PRSettingsHolder.LSettings.VehicleCheck}", PRSettingsHolder.LSettings.VehicleCheckMoveCloserOnFoot, false);
                        return;
                    }

                    BasicInfo.RunVehicleThroughDispatch(veh, usePlate, true, true);
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"{nameof(GeneralMenu)}.cs: {nameof(RunVehicleCheck_Activated)}");
                    BasicUI.DisplayErrorNotification();
                }
            }, $"{nameof(GeneralMenu)}.{nameof(RunVehicleCheck_Activated)}");
        }

        private void RunPedCheck_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            GameFiber.StartNew(delegate
            {
                try
                {
                    Ped pedToCheck;
                    // Occupants listed in the scroller take priority. Otherwise the target is the
                    // nearest identified ped the player faces within 5f.
                    if (_runPedCheck.Items.Count != 0)
                    {
                        pedToCheck = _runPedCheck.SelectedItem.Ped;
                    }
                    else if (!EntityChoosingHelper.GetAnyNearestPedPlayerIsFacing(out pedToCheck, 5f, Functions.HasPedBeenIdentified))
                    {
                        BasicUI.DisplayNotification($"~y~{PRSettingsHolder.LSettings.PedCheck}", PRSettingsHolder.LSettings.PedCheckMoveCloser, false);
                        return;
                    }

                    // Only in the fallback path: if the faced ped sits in a vehicle, the check
                    // goes to that vehicle's occupant closest to the player, which may be a
                    // different ped.
                    if (_runPedCheck.Items.Count == 0 && pedToCheck.IsInAnyVehicle(false))
                        pedToCheck = pedToCheck.CurrentVehicle
                                               .GetVehicleOccupants()
                                               .GetByShortestDistanceTo(Helper.MainPlayer).Ped;

                    BasicInfo.RunPedThroughDispatch(pedToCheck, true, true);
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"{nameof(GeneralMenu)}.cs: {nameof(RunPedCheck_Activated)}");
                    BasicUI.DisplayErrorNotification();
                }
            }, $"{nameof(GeneralMenu)}.{nameof(RunPedCheck_Activated)}");
        }

        private void TrafficControl_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            GameFiber.StartNew(delegate
            {
                try
                {
                    // Acts as a toggle. While traffic control is running, a press stops it
                    // whatever index is selected.
                    if (TrafficHandler.IsRunning)
                    {
                        TrafficHandler.Stop();
                        return;
                    }

                    // Index 0 (Stop) passes true and index 1 (SlowDown) passes false;
                    // OnTrafficControlStarted receives the same flag to pick its text.
                    TrafficHandler.Start(_trafficControl.Index == 0);
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"{nameof(GeneralMenu)}.cs: {nameof(TrafficControl_Activated)}");
                    BasicUI.DisplayErrorNotification();
                }
            }, $"{nameof(GeneralMenu)}.{nameof(TrafficControl_Activated)}");
        }

        private void UseTintReader_Activated(UIMenu sender, UIMenuItem selecteditem)
        {
            MenuHelper.BlockAndExecuteOfficerTask(Helper.MainPlayer, $"{nameof(GeneralMenu)}.UseTintReader",
              doWork: () =>
              {
                  // The search from Open is repeated with the same arguments because the vehicle
                  // may have left or become occupied since the menu was built.
                  if (!EntityChoosingHelper.GetNearestEmptyVehiclePlayerIsFacing(out Vehicle vehicle, 5f, false))
                  {
                      BasicUI.DisplayNotification($"~y~{PRSettingsHolder.LSettings.TintResultsNotifTitle}", PRSettingsHolder.LSettings.NoNearbyUnoccupiedVehicle, false);
                      return;
                  }

                  this.Close();
                  TintReader.UseTintReader(vehicle);
              },
              ReopenCallback(), false);
        }

        private void SearchVehicle_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            MenuHelper.BlockAndExecuteOfficerTask(Helper.MainPlayer, $"{nameof(GeneralMenu)}.SearchVehicle",
              doWork: () =>
              {
                  if (!EntityChoosingHelper.GetNearestEmptyVehiclePlayerIsFacing(out Vehicle vehicle, 5f, false))
                  {
                      BasicUI.DisplayNotification($"~y~{PRSettingsHolder.LSettings.VehicleSearch}", PRSettingsHolder.LSettings.NoNearbyUnoccupiedVehicle, false);
                      return;
                  }

                  // A locked vehicle is refused before Close, so the menu stays open with the
                  // notice.
                  if (vehicle.LockStatus == VehicleLockStatus.Locked)
                  {
                      BasicUI.DisplayNotification($"~y~{PRSettingsHolder.LSettings.VehicleSearch}", PRSettingsHolder.LSettings.SearchLockedVehicle, false);
                      return;
                  }

                  this.Close();
                  EntitySearchManager.PerformVehicleSearch(Helper.MainPlayer, vehicle);
              },
              ReopenCallback(), false);
        }

        private void SearchDeadPed_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            // Unlike the other officer-task handlers, this one passes true as its last argument to
            // BlockAndExecuteOfficerTask.
            MenuHelper.BlockAndExecuteOfficerTask(Helper.MainPlayer, $"{nameof(GeneralMenu)}.SearchDeadPed",
              doWork: () =>
              {
                  if (!EntityChoosingHelper.GetNearestDeadPedForPlayer(out Ped ped, 6f))
                  {
                      BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.SearchDeadPed}", PRSettingsHolder.LSettings.NoNearbyDeadPed, false);
                      return;
                  }

                  this.Close();
                  EntitySearchManager.PerformPedSearch(Helper.MainPlayer, ped);
              },
              ReopenCallback(), true);
        }

        private void PerformCprOnDeadPed_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            MenuHelper.BlockAndExecute($"{nameof(GeneralMenu)}.PerformCprOnDeadPed",
              doWork: () =>
              {
                  if (!EntityChoosingHelper.GetNearestDeadPedForPlayer(out Ped deadPed, 6f))
                  {
                      BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.PerformCPR}", PRSettingsHolder.LSettings.NoNearbyDeadPed, false);
                      return;
                  }

                  this.Close();
                  // CPR is awaited inside doWork, so the blocked action lasts until the CPR task
                  // completes.
                  CPRTask cprTask = new(Helper.MainPlayer, deadPed, true);
                  cprTask.Start();
                  cprTask.WaitForCompletion();
              });
        }

        private void DragDeadPed_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            MenuHelper.BlockAndExecute($"{nameof(GeneralMenu)}.DragDeadPed",
              doWork: () =>
              {
                  // If the player already has a drag task, a press only closes the menu and no
                  // second drag starts.
                  if (DragDeadPedTask.PlayerInstance != null)
                  {
                      this.Close();
                      return;
                  }

                  if (!EntityChoosingHelper.GetNearestDeadPedForPlayer(out Ped deadPed, 6f))
                  {
                      BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.DragDeadPed}", PRSettingsHolder.LSettings.NoNearbyDeadPed, false);
                      return;
                  }

                  this.Close();
                  DragDeadPedTask dragDeadPedTask = new(Helper.MainPlayer, deadPed);
                  // Started without waiting, unlike CPR, so doWork returns while the drag
                  // continues.
                  dragDeadPedTask.Start();
              });
        }

        private void UseSpikeStrips_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            MenuHelper.BlockAndExecute($"{nameof(GeneralMenu)}.UseSpikeStrips",
              doWork: () =>
              {
                  this.Close();
                  SpikeStrips.PlayerUseSpikeStrips();
              });
        }

        /// <summary>
        /// Polite replies, one of which is picked at random whenever the insult branch is not
        /// chosen.
        /// </summary>
        private static readonly string[] AskPedToLeaveSpeech = { "GENERIC_BYE", "GENERIC_WHATEVER" };

        private void AskPedToLeave_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            GameFiber.StartNew(delegate
            {
                try
                {
                    if (!EntityChoosingHelper.GetNearestNonStoppedPedPlayerIsFacing(out Ped ped))
                    {
                        BasicUI.DisplayNotification($"~y~{PRSettingsHolder.LSettings.AskPedToLeave}", PRSettingsHolder.LSettings.NoNearbyNonStoppedPed, false);
                        return;
                    }

                    // The player speaks first, then the ped is told to wander, replies, and is
                    // dismissed, in that order.
                    Helper.MainPlayer.PlayAmbientSpeech("WON_DISPUTE");
                    ped.Tasks.Wander();
                    // Random chance for them to be mad at your request
                    ped.PlayAmbientSpeech(Helper.GetRandomChance(17) ? "GENERIC_INSULT_HIGH" : AskPedToLeaveSpeech.Random());
                    ped.Dismiss();
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"{nameof(GeneralMenu)}.cs: {nameof(AskPedToLeave_Activated)}");
                    BasicUI.DisplayErrorNotification();
                }
            }, $"{nameof(GeneralMenu)}.{nameof(AskPedToLeave_Activated)}");
        }

        private void CallTowTruck_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            // Has no try/catch. When no vehicle to tow is found it returns before Close, so the
            // menu remains open.
            GameFiber.StartNew(delegate
            {
                if (!TowUnit.GetNearestVehicleToTowFromMenu(_callTowTruck.SelectedItem, out Vehicle vehicleToTow))
                    return;

                this.Close();
                // The tow truck is sent to a point 5f around the player in 2D, together with the
                // chosen tow type and the vehicle found above.
                DispatchController.DispatchTowTruckToPositionAndTowVehicle(Helper.MainPlayer.Position.Around2D(5f),
                                                                           _callTowTruck.SelectedItem,
                                                                           PRSettingsHolder.BSettings.ExternalDispatchTowTruck,
                                                                           vehicleToTow);
            }, $"{nameof(GeneralMenu)}.{nameof(CallTowTruck_Activated)}");
        }

        #endregion Methods

        #region Functions

        /// <summary>
        /// Returns the store text when the player already carries the extinguisher and the grab
        /// text otherwise. The text is read fresh each time it is called.
        /// </summary>
        private static string UpdateFireExtinguisherDescription()
        {
            return Helper.MainPlayer.Inventory.Weapons.Contains("WEAPON_FIREEXTINGUISHER")
                ? PRSettingsHolder.LSettings.MiscGearFireExtinguisherDescriptionStore
                : PRSettingsHolder.LSettings.MiscGearFireExtinguisherDescriptionGrab;
        }

        /// <summary>
        /// Returns the equip text while no cones are equipped and the unequip text while they are.
        /// </summary>
        private static string UpdateTrafficConesDescription()
        {
            return !Cones.ConesEquipped
                ? PRSettingsHolder.LSettings.MiscGearEquipTrafficCones
                : PRSettingsHolder.LSettings.MiscGearUnequipTrafficCones;
        }

        /// <summary>
        /// Replaces the scroller's items with every weapon available from the patrol vehicle
        /// loadout.
        /// </summary>
        private void UpdateWeaponScrollerItems()
        {
            _longGuns.SetItems(LoadoutManager.AllPatrolVehicleWeapons);
        }

        /// <summary>
        /// With LimitToOneLongGun on, holding any long gun turns the item into a single store
        /// action: scrolling is locked and the value is blanked. Holding none restores grab text,
        /// scrolling and names. With the setting off, only the label follows the selected weapon.
        /// </summary>
        private void UpdateWeaponScrollerItem()
        {
            if (PRSettingsHolder.ISettings.LimitToOneLongGun)
            {
                if (!PatrolVehicle.DoesPlayerHaveAnyWeapon())
                {
                    _longGuns.Text = PRSettingsHolder.LSettings.GrabWeapon;
                    _longGuns.ScrollingEnabled = true;
                    _longGuns.Formatter = weapon => weapon.WeaponDisplayName;
                }
                else
                {
                    _longGuns.Text = PRSettingsHolder.LSettings.StoreWeapon;
                    _longGuns.ScrollingEnabled = false;
                    _longGuns.Formatter = _ => "";
                }
            }
            else
            {
                _longGuns.Text = !PatrolVehicle.DoesPlayerHaveWeapon(_longGuns.SelectedItem)
                    ? PRSettingsHolder.LSettings.GrabWeapon
                    : PRSettingsHolder.LSettings.StoreWeapon;
            }
        }

        // Switches the traffic control item between starting and clearing traffic control
        private void UpdateTrafficControlItem()
        {
            // Not running shows the start text with a Stop/SlowDown choice. Running locks
            // scrolling and shows the clear texts, matching the toggle in
            // TrafficControl_Activated.
            if (!TrafficHandler.IsRunning)
            {
                _trafficControl.ScrollingEnabled = true;
                _trafficControl.Text = PRSettingsHolder.LSettings.TrafficControl;
                _trafficControl.Description = PRSettingsHolder.LSettings.TrafficControlDescription;
            }
            else
            {
                _trafficControl.ScrollingEnabled = false;
                _trafficControl.Text = PRSettingsHolder.LSettings.TrafficControlClear;
                _trafficControl.Description = PRSettingsHolder.LSettings.TrafficControlClearDescription;
            }
        }

        private void ProcessMenu()
        {
            try
            {
                // Polls once per tick, yielding first, and ends as soon as the menu is hidden.
                while (_menu.Visible)
                {
                    GameFiber.Yield();

                    // Enables or disables the "Vehicle Check" scroller when the action is running
                    _runVehicleCheck.Enabled = !BasicInfo.IsAnyDispatchCheckRunning;
                    // The vehicle-check scroller also stops scrolling while disabled. The
                    // ped-check scroller's scrolling is left as Open set it from the occupant
                    // count.
                    _runVehicleCheck.ScrollingEnabled = _runVehicleCheck.Enabled;

                    // Same as VehicleCheckScroller but for pedestrians
                    _runPedCheck.Enabled = !BasicInfo.IsAnyDispatchCheckRunning;
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Logger.LogException(ex, $"{nameof(GeneralMenu)}.cs: {nameof(ProcessMenu)}");
                BasicUI.DisplayErrorNotification();
            }
        }

        /// <summary>
        /// Called when a global traffic control action is stopped
        /// </summary>
        internal void OnTrafficControlCleared()
        {
            // The item is refreshed only while the menu is shown, but the notification appears
            // either way.
            if (_menu.Visible) UpdateTrafficControlItem();

            BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.TrafficControl}", PRSettingsHolder.LSettings.TrafficControlCleared, false);
        }

        /// <summary>
        /// Called when a global traffic control action is started
        /// </summary>
        internal void OnTrafficControlStarted(bool stop)
        {
            if (_menu.Visible) UpdateTrafficControlItem();

            // The same stop flag that chose the traffic mode selects the Stopped or SlowedDown
            // notification text.
            BasicUI.DisplayNotification($"~b~{PRSettingsHolder.LSettings.TrafficControl}", stop ? PRSettingsHolder.LSettings.TrafficControlStopped : PRSettingsHolder.LSettings.TrafficControlSlowedDown, false);
        }

        /// <summary>
        /// Returns null when AutoReopenMenus is off, so callers get no reopen step. Otherwise the
        /// callback reopens the menu unless it is already visible or the player is dead.
        /// </summary>
        private Action ReopenCallback()
        {
            if (!PRSettingsHolder.ISettings.AutoReopenMenus) return null;

            return () =>
            {
                if (_menu.Visible || Helper.IsMainPlayerDead) return;

                this.Open();
            };
        }

        #endregion Functions

        #region Singletonish

        /// <summary>
        /// The menu of the current <see cref="GeneralMenu"/>
        /// </summary>
        internal static AuroraMenu Menu => Instance._menu;

        /// <summary>
        /// Creates a new <see cref="GeneralMenu"/>
        /// </summary>
        internal static void Create()
        {
            // The scroller entries are set after construction, and their order fixes the indexes
            // that the handlers and switches above rely on.
            Instance = new GeneralMenu();
            Instance._miscGear.SetItems(PRSettingsHolder.LSettings.MiscGearAidKit,
                                        PRSettingsHolder.LSettings.MiscGearBodyArmor,
                                        PRSettingsHolder.LSettings.MiscGearAmmo,
                                        PRSettingsHolder.LSettings.MiscGearFireExtinguisher,
                                        PRSettingsHolder.LSettings.MiscGearTrafficCones);
            Instance._runVehicleCheck.SetItems(PRSettingsHolder.LSettings.LicensePlate,
                                               PRSettingsHolder.LSettings.Vin);
            Instance._trafficControl.SetItems(PRSettingsHolder.LSettings.Stop,
                                              PRSettingsHolder.LSettings.SlowDown);
        }

        /// <summary>
        /// Sets the selected index of <see cref="Menu"/> to <see cref="_trafficControl"/>
        /// </summary>
        internal static void SelectTrafficControl()
        {
            // Does nothing when the menu was never created, is hidden, or does not hold the
            // traffic control item in its current list.
            if (Instance == null || !Menu.Visible) return;
            int index = Menu.MenuItems.IndexOf(Instance._trafficControl);
            if (index == -1) return;
            Menu.CurrentSelection = index;
        }

        #endregion Singletonish
    }
}
