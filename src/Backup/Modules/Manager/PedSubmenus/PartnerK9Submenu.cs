/*
 * Builds the in-game menu for managing a K9 partner, with two pages chosen by a scroller. The
 * manage page lists nearby stopped peds and vehicles the dog can inspect, plus commands to enter
 * or exit a vehicle, pet the dog and dismiss it. The appearance page sets the face, shirt and
 * accessory textures. Opening the menu fills the candidate lists once, showing it starts a fiber
 * that re-checks which items are usable each tick, and closing it stops that fiber and removes the
 * yellow arrow marker. Every command runs through MenuHelper's blocking helpers, which close the
 * menu and hand a task to the partner's task manager.
 */
using PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks.K9Tasks;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Modules.General;
using PolicingRedefined.Interaction.Modules.PedStop;
using RAGENativeUI;
using RAGENativeUI.Elements;
using Rage;
using PolicingRedefined.Settings;
using System;
using System.Drawing;
using System.Threading;

namespace PolicingRedefined.Backup.Modules.Manager.PedSubmenus
{
    /// <summary>
    /// Represents <see cref="Partner"/>'s K9 submenu allowing them to manage current task with <see cref="K9Partner"/>.
    /// </summary>
    internal sealed class PartnerK9Submenu : BackupPedSubmenu<K9Partner>
    {
        /// <summary>
        /// Determines the maximum distance that suspects and vehicles can be inspected at.
        /// </summary>
        private const float MaxInspectDist = 40f;
        /// <summary>
        /// Determines the maximum squared distance that suspects and vehicles can be inspected at.
        /// </summary>
        private const float MaxInspectDistSq = MaxInspectDist * MaxInspectDist;

        /// <summary>
        /// Wires every menu item to its handler and builds the two page arrays that
        /// Page_IndexChanged swaps into the submenu.
        /// </summary>
        internal PartnerK9Submenu() : base()
        {
            _k9EnterExitVehicle.Activated += K9EnterExitVehicle_Activated;
            _k9Pet.Activated += K9Pet_Activated;
            _dismiss.Activated += Dismiss_Activated;

            // The dismiss item and each appearance item go into ExclusiveItems, while the other
            // manage items stay out of it.
            ExclusiveItems.Add(_dismiss);
            // Both page arrays begin with _page so the page switcher stays on screen whichever
            // page is shown.
            _pageManage = [_page, _k9InspectPed, _k9InspectVehicle, _k9EnterExitVehicle, _k9Pet, _dismiss];
            _pageAppearance = [_page, _texFace, _texShirt, _texAccessory];
            foreach (UIMenuItem element in _pageAppearance)
            {
                ExclusiveItems.Add(element);
            }

            // Changing the highlighted row moves or removes the marker; changing an inspect
            // scroller's value retargets it.
            Submenu.OnIndexChange += Submenu_OnIndexChange;
            _page.IndexChanged += Page_IndexChanged;
            _k9InspectPed.IndexChanged += K9InspectPed_IndexChanged;
            _k9InspectPed.Activated += K9InspectPed_Activated;
            _k9InspectVehicle.IndexChanged += K9InspectVehicle_IndexChanged;
            _k9InspectVehicle.Activated += K9InspectVehicle_Activated;
            _texFace.IndexChanged += TexFace_IndexChanged;
            _texShirt.IndexChanged += TexShirt_IndexChanged;
            _texAccessory.IndexChanged += TexAccessory_IndexChanged;
        }

        /// <summary>
        /// Page_IndexChanged is called with newIndex -1, so it appends the current page's items
        /// without clearing the submenu. The candidate lists are then built once for this opening.
        /// </summary>
        private protected override void OnOpen()
        {
            base.OnOpen();
            Page_IndexChanged(null, -1, -1);

            UpdateEntities();
        }
        /// <summary>
        /// QuicklyUpdateItems sets the enabled states, labels and texture scrollers before the
        /// fiber starts, so the first frame drawn is already correct.
        /// </summary>
        private protected override void OnShow()
        {
            base.OnShow();
            QuicklyUpdateItems();

            _processFiber = GameFiber.StartNew(ProcessMenu, nameof(PartnerK9Submenu) + "." + nameof(ProcessMenu));
        }
        /// <summary>
        /// The marker is deleted only when one exists, because DeleteMarker dereferences the field
        /// without a null check.
        /// </summary>
        private protected override void OnClose()
        {
            base.OnClose();
            if (_entityMarker != null)
            {
                DeleteMarker();
            }
            _processFiber.AbortSafe();
        }

        /// <summary>
        /// Called with -1 from OnOpen, which only appends items. A real page change clears the
        /// submenu, adds CurrentTask back first, then adds the chosen page's items. After a clear,
        /// selection 1 lands on _page, which sits just after CurrentTask, so the player stays on
        /// the switcher they were scrolling. Index 0 of _page means the manage page; any other
        /// index shows appearance.
        /// </summary>
        private void Page_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
        {
            bool cleared = newIndex != -1;
            if (cleared)
            {
                Submenu.Clear();
                Submenu.AddItem(CurrentTask);
            }
            Submenu.AddItems(_page.Index == 0 ? _pageManage : _pageAppearance);
            Submenu.RefreshIndex();
            if (cleared)
            {
                Submenu.CurrentSelection = 1;
            }
        }
        /// <summary>
        /// Moves the marker to the newly chosen ped, but only while this row is highlighted and
        /// enabled.
        /// </summary>
        private void K9InspectPed_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
        {
            if (!_k9InspectPed.Selected || !_k9InspectPed.Enabled)
            {
                return;
            }
            UpdateMarker(_k9InspectPed.SelectedItem);
        }
        private void K9InspectVehicle_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
        {
            if (!_k9InspectVehicle.Selected || !_k9InspectVehicle.Enabled)
            {
                return;
            }
            UpdateMarker(_k9InspectVehicle.SelectedItem);
        }
        /// <summary>
        /// The scroller is 1-based and texture indices are 0-based. With three face textures the
        /// scroller runs 1–3, and a value of 2 applies texture 1 of drawable 0.
        /// </summary>
        private void TexFace_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
        {
            if (!_texFace.Selected)
            {
                return;
            }
            Reference.Entity.SetVariation(PedClothingComp.Head, 0, _texFace.Value - 1);
        }
        /// <summary>
        /// Same 1-based to 0-based mapping as the face, applied to the torso component.
        /// </summary>
        private void TexShirt_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
        {
            if (!_texShirt.Selected)
            {
                return;
            }
            Reference.Entity.SetVariation(PedClothingComp.Torso, 0, _texShirt.Value - 1);
        }
        /// <summary>
        /// Same mapping, applied to the special component.
        /// </summary>
        private void TexAccessory_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
        {
            if (!_texAccessory.Selected)
            {
                return;
            }
            Reference.Entity.SetVariation(PedClothingComp.Special, 0, _texAccessory.Value - 1);
        }
        /// <summary>
        /// Keeps one marker on whichever inspect target is highlighted. If the ped row is
        /// highlighted but empty or disabled, the vehicle branch is skipped and the marker is
        /// deleted.
        /// </summary>
        private void Submenu_OnIndexChange(UIMenu sender, int newIndex)
        {
            if (_k9InspectPed.Selected)
            {
                if (!_k9InspectPed.IsEmpty && _k9InspectPed.Enabled)
                {
                    UpdateMarker(_k9InspectPed.SelectedItem);
                    return;
                }
            }
            else if (_k9InspectVehicle.Selected && !_k9InspectVehicle.IsEmpty && _k9InspectVehicle.Enabled)
            {
                UpdateMarker(_k9InspectVehicle.SelectedItem);
                return;
            }

            if (_entityMarker != null)
            {
                DeleteMarker();
            }
        }
        /// <summary>
        /// The suspect is read here, when the item is activated, and passed to the suspect-blocking
        /// helper. The dog must be out of its vehicle; otherwise the menu closes and a notification
        /// explains why.
        /// </summary>
        private void K9InspectPed_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            Ped suspect = _k9InspectPed.SelectedItem.Ped;
            MenuHelper.BlockAndExecuteSuspectTask(suspect, Reference.GetOfficer(), nameof(PartnerK9Submenu) + "." + nameof(K9InspectPed), () =>
            {
                Close();
                if (Reference.CurrentVehicle.Exists())
                {
                    BasicUI.DisplayNotification("~y~" + PRSettingsHolder.LSettings.K9, PRSettingsHolder.LSettings.K9PartnerExitVehicleRequired);
                    return;
                }
                Reference.TaskManager.StartTask(new K9InspectPed(suspect), true);
            });
        }
        /// <summary>
        /// Blocks only on the officer. The target vehicle is read from the scroller inside the
        /// callback, when the helper runs it.
        /// </summary>
        private void K9InspectVehicle_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            MenuHelper.BlockAndExecuteOfficerTask(Reference.GetOfficer(), nameof(PartnerK9Submenu) + "." + nameof(K9InspectVehicle), () =>
            {
                Close();
                if (Reference.CurrentVehicle.Exists())
                {
                    BasicUI.DisplayNotification("~y~" + PRSettingsHolder.LSettings.K9, PRSettingsHolder.LSettings.K9PartnerExitVehicleRequired);
                    return;
                }
                Reference.TaskManager.StartTask(new K9InspectVehicle(_k9InspectVehicle.SelectedItem), true);
            });
        }
        /// <summary>
        /// One item toggles between exiting and entering. If the dog is in a vehicle it exits.
        /// Otherwise the patrol vehicle the player faces is looked up, and seat index 2 is tried
        /// before seat 0. When neither seat is free, or no vehicle is found, the menu stays open
        /// and a notification is shown.
        /// </summary>
        private void K9EnterExitVehicle_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            MenuHelper.BlockAndExecuteOfficerTask(Reference.GetOfficer(), nameof(PartnerK9Submenu) + ".K9EnterExitVehicle", () =>
            {
                if (Reference.CurrentVehicle.Exists())
                {
                    Close();
                    Reference.TaskManager.StartTask(new K9ExitVehicle(), true);
                    return;
                }
                if (!PatrolVehicle.GetClosestPatrolVehiclePlayerIsFacing(out Vehicle patrolVehicle))
                {
                    BasicUI.DisplayNotification("~y~" + PRSettingsHolder.LSettings.K9, PRSettingsHolder.LSettings.NoNearbyPatrolVehicle);
                    return;
                }
                int seat;
                if (patrolVehicle.IsSeatFree(2))
                {
                    seat = 2;
                }
                else if (patrolVehicle.IsSeatFree(0))
                {
                    seat = 0;
                }
                else
                {
                    BasicUI.DisplayNotification("~y~" + PRSettingsHolder.LSettings.K9, PRSettingsHolder.LSettings.K9PartnerEnterVehicleSeatUnavailable);
                    return;
                }
                Close();
                Reference.TaskManager.StartTask(new K9EnterVehicle(patrolVehicle, seat), true);
            });
        }
        /// <summary>
        /// Blocks on the player, not on the officer as the other commands do, then starts the
        /// petting task.
        /// </summary>
        private void K9Pet_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            MenuHelper.BlockAndExecuteOfficerTask(Helper.MainPlayer, nameof(PartnerK9Submenu) + ".K9Pet", () =>
            {
                Close();
                Reference.TaskManager.StartTask(new PetK9(), true);
            });
        }
        /// <summary>
        /// Runs on its own fiber. An abort of that fiber is swallowed silently; any other exception
        /// is logged and shown as an error notification. The submenu's subtitle text is put into
        /// the dismissal message before PartnerUnit.DismissK9 runs.
        /// </summary>
        private void Dismiss_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            _ = GameFiber.StartNew(() =>
            {
                try
                {
                    Close();
                    BasicUI.DisplayHelpMessage(string.Format(PRSettingsHolder.LSettings.PartnerDismissed, Submenu.SubtitleText));
                    PartnerUnit.DismissK9();
                }
                catch (ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"{nameof(PartnerK9Submenu)}.cs: {nameof(Dismiss_Activated)}");
                    BasicUI.DisplayErrorNotification();
                }
            }, nameof(PartnerK9Submenu) + "." + nameof(Dismiss_Activated));
        }

        /// <summary>
        /// A stopped ped qualifies only when it is available, is not in a controller task, has no
        /// active action task, is not being arrested and is still stopped.
        /// </summary>
        private static bool CanPedBeInspected(StoppedPed stoppedPed)
        {
            Ped suspect = stoppedPed.Ped;
            return suspect.IsAvailable() && !PRTaskController.IsSuspectInTask(suspect) && stoppedPed.ActiveActionTask == null
                && !PedStopController.IsPedGettingArrested(suspect) && PedStopController.IsPedStopped(suspect);
        }
        /// <summary>
        /// A vehicle qualifies only when it exists, has no passengers, is not locked and is not an
        /// emergency vehicle.
        /// </summary>
        private static bool CanVehicleBeInspected(Vehicle vehicle)
        {
            return vehicle.Exists() && vehicle.PassengerCount == 0 && vehicle.LockStatus != VehicleLockStatus.Locked
                && !vehicle.IsEmergencyVehicle();
        }
        /// <summary>
        /// Nulling the field after Delete makes the next UpdateMarker call create a fresh marker
        /// instead of retargeting a deleted one.
        /// </summary>
        private void DeleteMarker()
        {
            _entityMarker.Delete();
            _entityMarker = null;
        }
        /// <summary>
        /// Unlike ProcessMenu, this sets both inspect items' enabled states, not just the
        /// highlighted one, and leaves their descriptions alone. Petting is allowed only when
        /// neither the player nor the dog is in a vehicle.
        /// </summary>
        private void QuicklyUpdateItems()
        {
            _k9InspectPed.Enabled = !_k9InspectPed.IsEmpty && CanPedBeInspected(_k9InspectPed.SelectedItem);
            _k9InspectVehicle.Enabled = !_k9InspectVehicle.IsEmpty && CanVehicleBeInspected(_k9InspectVehicle.SelectedItem);

            _k9EnterExitVehicle.Enabled = true;
            bool exists = Reference.CurrentVehicle.Exists();
            _k9EnterExitVehicle.Text = exists ? PRSettingsHolder.LSettings.K9PartnerExitVehicle : PRSettingsHolder.LSettings.K9PartnerEnterVehicle;
            _k9EnterExitVehicle.Description = exists ? PRSettingsHolder.LSettings.K9PartnerExitVehicleDescription : PRSettingsHolder.LSettings.K9PartnerEnterVehicleDescription;
            _k9Pet.Enabled = !Helper.MainPlayer.IsInAnyVehicle(true) && !exists;

            // Each texture scroller's maximum is the texture count of drawable 0, and its value is
            // the current texture plus one. For example, a current texture of 0 shows as 1.
            Reference.Entity.GetVariation(PedClothingComp.Head, out _, out int selectedHead);
            _texFace.Maximum = Reference.Entity.GetTextureVariationCount(PedClothingComp.Head, 0);
            _texFace.Value = selectedHead + 1;

            Reference.Entity.GetVariation(PedClothingComp.Torso, out _, out int selectedShirt);
            _texShirt.Maximum = Reference.Entity.GetTextureVariationCount(PedClothingComp.Torso, 0);
            _texShirt.Value = selectedShirt + 1;

            Reference.Entity.GetVariation(PedClothingComp.Special, out _, out int selectedAccessory);
            _texAccessory.Maximum = Reference.Entity.GetTextureVariationCount(PedClothingComp.Special, 0);
            _texAccessory.Value = selectedAccessory + 1;
        }
        /// <summary>
        /// Runs once per tick while the submenu is visible. If the dog has a K9 task or is in
        /// combat or pursuit, every item is disabled and the marker removed, and nothing else is
        /// checked that tick. Otherwise, on the manage page, only the highlighted inspect item is
        /// rechecked, because candidates chosen at open can stop qualifying later. The appearance
        /// page gets no per-tick changes.
        /// </summary>
        private void ProcessMenu()
        {
            try
            {
                while (Submenu.Visible)
                {
                    if (Reference.IsK9TaskActive || Reference.Status is EK9Status.Combat or EK9Status.Pursuit)
                    {
                        if (_entityMarker != null)
                        {
                            DeleteMarker();
                        }
                        // ToggleAllItems(false) turns off every item. Later ticks on the manage
                        // page turn on again only the highlighted inspect item, enter/exit and
                        // pet.
                        ToggleAllItems(false);
                        GameFiber.Yield();
                        continue;
                    }

                    if (_page.Index == 0)
                    {
                        if (_k9InspectPed.Selected)
                        {
                            // An empty list disables the item and swaps in the no-entities
                            // description. A non-empty list shows the unavailable text whenever
                            // the selected ped fails CanPedBeInspected.
                            if (!_k9InspectPed.IsEmpty)
                            {
                                _k9InspectPed.Enabled = CanPedBeInspected(_k9InspectPed.SelectedItem);
                                _k9InspectPed.Description = _k9InspectPed.Enabled
                                    ? PRSettingsHolder.LSettings.K9PatrolUnitInspectPedDescription : PRSettingsHolder.LSettings.BackupActionUnavailable;
                            }
                            else
                            {
                                _k9InspectPed.Enabled = false;
                                _k9InspectPed.Description = PRSettingsHolder.LSettings.BackupPedNoEntitiesToSelect;
                            }
                        }
                        else if (_k9InspectVehicle.Selected)
                        {
                            if (!_k9InspectVehicle.IsEmpty)
                            {
                                _k9InspectVehicle.Enabled = CanVehicleBeInspected(_k9InspectVehicle.SelectedItem);
                                _k9InspectVehicle.Description = _k9InspectVehicle.Enabled
                                    ? PRSettingsHolder.LSettings.K9PatrolUnitInspectVehicleDescription : PRSettingsHolder.LSettings.BackupActionUnavailable;
                            }
                            else
                            {
                                _k9InspectVehicle.Enabled = false;
                                _k9InspectVehicle.Description = PRSettingsHolder.LSettings.BackupPedNoEntitiesToSelect;
                            }
                        }

                        // The label follows the dog's vehicle state every tick, so it flips
                        // between enter and exit without reopening the menu.
                        _k9EnterExitVehicle.Enabled = true;
                        if (Reference.CurrentVehicle.Exists())
                        {
                            _k9EnterExitVehicle.Text = PRSettingsHolder.LSettings.K9PartnerExitVehicle;
                            _k9EnterExitVehicle.Description = PRSettingsHolder.LSettings.K9PartnerExitVehicleDescription;
                        }
                        else
                        {
                            _k9EnterExitVehicle.Text = PRSettingsHolder.LSettings.K9PartnerEnterVehicle;
                            _k9EnterExitVehicle.Description = PRSettingsHolder.LSettings.K9PartnerEnterVehicleDescription;
                        }
                        _k9Pet.Enabled = !Helper.MainPlayer.IsInAnyVehicle(true) && !Reference.CurrentVehicle.Exists();
                    }
                    GameFiber.Yield();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, $"K9PatrolUnitSubmenu.cs: {nameof(ProcessMenu)}");
                BasicUI.DisplayErrorNotification();
            }
        }
        /// <summary>
        /// The first call creates the arrow above the ped with a 0.3 upward offset and starts
        /// drawing it. Later calls only retarget the same marker, so no more than one marker is
        /// kept in the field.
        /// </summary>
        private void UpdateMarker(StoppedPed stoppedPed)
        {
            if (_entityMarker == null)
            {
                _entityMarker = EntityMarker.ArrowDown(stoppedPed, Color.Yellow, addOffset: PedMarkerOffset);
                _entityMarker.Draw();
            }
            else
            {
                _entityMarker.Entity = stoppedPed;
            }
        }
        /// <summary>
        /// Same as the ped overload, but with a 0.4 upward offset suited to vehicles.
        /// </summary>
        private void UpdateMarker(Vehicle vehicle)
        {
            if (_entityMarker == null)
            {
                _entityMarker = EntityMarker.ArrowDown(vehicle, Color.Yellow, addOffset: VehicleMarkerOffset);
                _entityMarker.Draw();
            }
            else
            {
                _entityMarker.Entity = vehicle;
            }
        }
        /// <summary>
        /// Rebuilds both candidate lists only when the menu opens, not while it stays open.
        /// </summary>
        private void UpdateEntities()
        {
            _k9InspectPed.Items.Clear();
            foreach (StoppedPed stoppedPed in PedStopController.StoppedPeds.Values)
            {
                // Peds are limited by squared distance against MaxInspectDistSq, which is 40 × 40
                // = 1600, so no square root is needed. They must also pass CanPedBeInspected.
                if (stoppedPed.Ped.DistanceSquared(Reference.Entity) < MaxInspectDistSq && CanPedBeInspected(stoppedPed))
                {
                    _k9InspectPed.Items.Add(stoppedPed);
                }
            }
            _k9InspectVehicle.Items.Clear();
            // Every world vehicle is scanned and kept only if it is within 40 units of the dog, as
            // judged by IsNearbyVehicle, and passes CanVehicleBeInspected.
            foreach (Vehicle vehicle in World.GetAllVehicles())
            {
                if (vehicle.IsNearbyVehicle(Reference.Entity, MaxInspectDist) && CanVehicleBeInspected(vehicle))
                {
                    _k9InspectVehicle.Items.Add(vehicle);
                }
            }
        }

        /// <summary>
        /// The thread executing <see cref="PartnerK9Submenu.ProcessMenu"/>.
        /// </summary>
        private GameFiber _processFiber;

        /// <summary>
        /// Used by <see cref="PartnerK9Submenu.Page_IndexChanged(UIMenuScrollerItem, int, int)"/> to display manage items.
        /// </summary>
        private readonly UIMenuItem[] _pageManage;
        /// <summary>
        /// Used by <see cref="PartnerK9Submenu.Page_IndexChanged(UIMenuScrollerItem, int, int)"/> to display appearance items.
        /// </summary>
        private readonly UIMenuItem[] _pageAppearance;

        /// <summary>
        /// Used by <see cref="PartnerK9Submenu.K9InspectPed_IndexChanged(UIMenuScrollerItem, int, int)"/>,
        /// <see cref="PartnerK9Submenu.K9InspectVehicle_IndexChanged(UIMenuScrollerItem, int, int)"/>,
        /// and <see cref="PartnerK9Submenu.Submenu_OnIndexChange(UIMenu, int)"/> for drawing entity markers.
        /// </summary>
        private EntityMarker _entityMarker;

        /// <summary>
        /// A manage/appearance page switcher.
        /// </summary>
        private readonly AuroraListScrollerItem<string> _page = new(PRSettingsHolder.LSettings.K9PartnerPage, PRSettingsHolder.LSettings.K9PartnerPageDescription, new string[] { PRSettingsHolder.LSettings.K9PartnerPageManage, PRSettingsHolder.LSettings.K9PartnerPageAppearance });
        /// <summary>
        /// Determines which stopped ped that can be inspected.
        /// </summary>
        private readonly AuroraListScrollerItem<StoppedPed> _k9InspectPed = new(PRSettingsHolder.LSettings.K9PatrolUnitInspectPed, PRSettingsHolder.LSettings.K9PatrolUnitInspectPedDescription) { Formatter = DelegateHelper.StoppedPedGetLastname, ScrollingEnabledWhenDisabled = true };
        /// <summary>
        /// Determines which vehicle that can be inspected.
        /// </summary>
        private readonly AuroraListScrollerItem<Vehicle> _k9InspectVehicle = new(PRSettingsHolder.LSettings.K9PatrolUnitInspectVehicle, PRSettingsHolder.LSettings.K9PatrolUnitInspectVehicleDescription) { Formatter = DelegateHelper.VehicleGetModelName, ScrollingEnabledWhenDisabled = true };
        /// <summary>
        /// Allows <see cref="K9Partner"/> to enter or exit a nearby <see cref="PatrolVehicle"/>.
        /// </summary>
        private readonly AuroraItem _k9EnterExitVehicle = new(PRSettingsHolder.LSettings.K9PartnerExitVehicle, PRSettingsHolder.LSettings.K9PartnerExitVehicleDescription);
        /// <summary>
        /// Allows the local <see cref="Player"/> to pet <see cref="K9Partner"/> if not in a vehicle.
        /// </summary>
        private readonly AuroraItem _k9Pet = new(PRSettingsHolder.LSettings.K9PartnerPet, PRSettingsHolder.LSettings.K9PartnerPetDescription);
        /// <summary>
        /// Dismisses the <see cref="K9Partner"/> when selected.
        /// </summary>
        private readonly AuroraItem _dismiss = new("~o~" + PRSettingsHolder.LSettings.Dismiss, PRSettingsHolder.LSettings.K9PartnerDismissDescription);
        /// <summary>
        /// Determines which variation to use for the face.
        /// </summary>
        private readonly AuroraNumericScrollerItem<int> _texFace = new(PRSettingsHolder.LSettings.K9PartnerFaceTexture, PRSettingsHolder.LSettings.K9PartnerFaceTextureDescription, 1, 1, 1);
        /// <summary>
        /// Determines which variation to use for the shirt.
        /// </summary>
        private readonly AuroraNumericScrollerItem<int> _texShirt = new(PRSettingsHolder.LSettings.K9PartnerShirtTexture, PRSettingsHolder.LSettings.K9PartnerShirtTextureDescription, 1, 1, 1);
        /// <summary>
        /// Determines which variation to use for the accessory.
        /// </summary>
        private readonly AuroraNumericScrollerItem<int> _texAccessory = new(PRSettingsHolder.LSettings.K9PartnerAccessoryTexture, PRSettingsHolder.LSettings.K9PartnerAccessoryTextureDescription, 1, 1, 1);

        /// <summary>
        /// Determines the position offset that should be used when a marker represents a <see cref="StoppedPed"/>.
        /// </summary>
        private static readonly Vector3 PedMarkerOffset = new(0f, 0f, 0.3f);
        /// <summary>
        /// Determines the position offset that should be used when a marker represents a <see cref="Vehicle"/>.
        /// </summary>
        private static readonly Vector3 VehicleMarkerOffset = new(0f, 0f, 0.4f);
    }
}
