/*
 * Builds the action menu for a police backup ped. It lists nearby peds and vehicles as targets for
 * arrest, search, vehicle search and CPR, and adds recruit-as-partner and stay-in-place actions.
 * OnOpen gathers targets once and adds the items, and OnShow sets their enabled states and starts
 * a fiber that runs ProcessMenu while the menu is visible. The event handlers, that fiber and
 * OnClose share the marker fields: a yellow arrow follows the highlighted target through a
 * position provider. Each action closes the menu on its own fiber and hands a BackupTask to the
 * ped's task manager; arrest, ped search and CPR are also registered against their suspect.
 */
using PolicingRedefined.API;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Settings;
using RAGENativeUI;
using RAGENativeUI.Elements;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using Rage;
using Rage.Native;
using PolicingRedefined.Backup.Entities.BackupUnits;

namespace PolicingRedefined.Backup.Modules.Manager.PedSubmenus
{
	internal class PolicePedSubmenu : BackupPedSubmenu<PolicePed>
	{
		/// <summary>
		/// Radius passed to the nearby checks in UpdateEntities. Targets are gathered only on open,
		/// so entities that come within range later are not listed until the menu is reopened.
		/// </summary>
		private const float MaxSearchDist = 40f;
		/// <summary>
		/// Vertical lifts added to the target's reference point: above the head for live peds,
		/// above the pelvis bone for dead peds (next line), and above the vehicle position.
		/// </summary>
		private static readonly Vector3 PedMarkerOffset = new Vector3(0f, 0f, 0.3f);
		private static readonly Vector3 DeadPedMarkerOffset = new Vector3(0f, 0f, 0.425f);
		private static readonly Vector3 VehicleMarkerOffset = new Vector3(0f, 0f, 0.4f);
		/// <summary>
		/// Runs ProcessMenu while the submenu is shown and is aborted in OnClose.
		/// </summary>
		private GameFiber _processFiber;
		/// <summary>
		/// Status last written to the CurrentStatus label, so ProcessMenu rewrites the label only
		/// when Reference.Status differs.
		/// </summary>
		private EPolicePedStatus _lastStatus;
		/// <summary>
		/// Both the marker and its position provider are null whenever no arrow is drawn.
		/// </summary>
		private PositionMarker _positionMarker;
		private Func<Vector3> _getPosition;

		private readonly AuroraItem _recruitAsPartner = new AuroraItem
		(
			PRSettingsHolder.LSettings.PolicePedRecruit, 
			PRSettingsHolder.LSettings.PolicePedRecruitDescription
		);

		/// <summary>
		/// Holds StoppedPed entries rather than Ped, because the arrest checks need the stop state.
		/// </summary>
		private readonly AuroraListScrollerItem<StoppedPed> _arrestPed = new AuroraListScrollerItem<StoppedPed>
		(
			PRSettingsHolder.LSettings.PolicePedArrest,
			PRSettingsHolder.LSettings.PolicePedArrestDescription
		)
		{
			Formatter = DelegateHelper.StoppedPedGetLastname,
			ScrollingEnabledWhenDisabled = true
		};

		private readonly AuroraListScrollerItem<Ped> _pedSearch = new AuroraListScrollerItem<Ped>
		(
			PRSettingsHolder.LSettings.PolicePedSearch,
			PRSettingsHolder.LSettings.PolicePedSearchDescription
		)
		{
			Formatter = DelegateHelper.PedGetLastname,
			ScrollingEnabledWhenDisabled = true
		};

		private readonly AuroraListScrollerItem<Vehicle> _vehicleSearch = new AuroraListScrollerItem<Vehicle>
		(
			PRSettingsHolder.LSettings.PolicePedVehicleSearch,
			PRSettingsHolder.LSettings.PolicePedVehicleSearchDescription
		)
		{
			Formatter = DelegateHelper.VehicleGetModelName,
			ScrollingEnabledWhenDisabled = true
		};

		private readonly AuroraListScrollerItem<Ped> _performCPR = new AuroraListScrollerItem<Ped>
		(
			PRSettingsHolder.LSettings.PolicePedPerformCPR,
			PRSettingsHolder.LSettings.PolicePedPerformCPRDescription
		)
		{
			Formatter = DelegateHelper.PedGetLastname,
			ScrollingEnabledWhenDisabled = true
		};

		private readonly AuroraItem _stayInPlace = new AuroraItem
		(
			PRSettingsHolder.LSettings.PolicePedStayInPlace,
			PRSettingsHolder.LSettings.PolicePedStayInPlaceDescription
		);

		/// <summary>
		/// Handlers are attached once here; the same item instances are reused every time the
		/// submenu opens.
		/// </summary>
		internal PolicePedSubmenu()
		{
			Submenu.OnIndexChange += Submenu_OnIndexChange;
			_arrestPed.IndexChanged += ArrestPed_IndexChanged;
			_pedSearch.IndexChanged += PedSearch_IndexChanged;
			_vehicleSearch.IndexChanged += VehicleSearch_IndexChanged;
			_performCPR.IndexChanged += PerformCPR_IndexChanged;

			_recruitAsPartner.Activated += RecruitAsPartner_Activated;
			_arrestPed.Activated += ArrestPed_Activated;
			_pedSearch.Activated += PedSearch_Activated;
			_vehicleSearch.Activated += VehicleSearch_Activated;
			_performCPR.Activated += PerformCPR_Activated;
			_stayInPlace.Activated += StayInPlace_Activated;
		}

		/// <summary>
		/// UpdateEntities runs before the items are added, so the scroller lists are already
		/// filled. The recruit item is offered only when the ped is not already a partner.
		/// </summary>
		private protected override void OnOpen()
		{
			base.OnOpen();

			UpdateEntities();

			// Actions

			Submenu.AddItem(CurrentStatus);

			if (!Reference.IsPartner)
				Submenu.AddItem(_recruitAsPartner);

			Submenu.AddItems
			(
				_arrestPed, 
				_pedSearch, 
				_vehicleSearch, 
				_performCPR, 
				_stayInPlace
			);
		}

		/// <summary>
		/// QuicklyUpdateItems sets every list's enabled state before the loop starts, because
		/// ProcessMenu re-checks only the highlighted item.
		/// </summary>
		private protected override void OnShow()
		{
			base.OnShow();

			QuicklyUpdateItems();

			_processFiber = GameFiber.StartNew(ProcessMenu, "PolicePedSubmenu.ProcessMenu");
		}

		/// <summary>
		/// Stops the fiber first, then clears the marker and its provider, so the next opening
		/// starts with no arrow.
		/// </summary>
		private protected override void OnClose()
		{
			_processFiber.AbortSafe();

			_positionMarker?.Delete();
			_positionMarker = null;

			_getPosition = null;
		}

		#region EVENTS

		#region ITEMS

		/// <summary>
		/// When the partner cap is reached, only a notification is shown and the menu stays open.
		/// Otherwise the menu closes, the ped leaves its current unit's list and is reset to idle,
		/// and then it is handed to PartnerUnit.
		/// </summary>
		private void RecruitAsPartner_Activated(UIMenu sender, UIMenuItem selectedItem)
		{
			GameFiber.StartNew(() =>
			{
				try
				{
					if (!PartnerUnit.CanAddPartner)
					{
						BasicUI.DisplayNotification(PRSettingsHolder.LSettings.Partners, PRSettingsHolder.LSettings.PartnerReachedMaxCount, false);
						return;
					}

					Close();

					Reference.CurrentUnit.Peds.Remove(Reference);
					Reference.ResetToIdle();

					PartnerUnit.AddOrCreate(Reference);

					// The submenu's subtitle text fills the placeholder in the recruited message.
					BasicUI.DisplayHelpMessage(string.Format(PRSettingsHolder.LSettings.PartnerRecruited, Submenu.SubtitleText));
				}
				catch (ThreadAbortException) { }
				catch (Exception ex)
				{
					Logger.LogException(ex, "PolicePedSubmenu.cs: RecruitAsPartner_Activated");
					BasicUI.DisplayErrorNotification();
				}

			}, "PolicePedSubmenu.RecruitAsPartner_Activated");
		}

		/// <summary>
		/// SelectedItem is read twice: once now for registration, and again inside the lambda when
		/// the task fiber runs.
		/// </summary>
		private void ArrestPed_Activated(UIMenu sender, UIMenuItem selectedItem)
		{
			CreateTask(_arrestPed.SelectedItem, () => PerformTask(new ArrestSuspect(_arrestPed.SelectedItem, ECuffsLocation.Rear)), "ArrestPed_Activated");
		}

		private void PedSearch_Activated(UIMenu sender, UIMenuItem selectedItem)
		{
			CreateTask(_pedSearch.SelectedItem, () => PerformTask(new SearchSuspect(_pedSearch.SelectedItem)), "PedSearch_Activated");
		}

		/// <summary>
		/// No suspect ped is involved, so this action starts its own fiber and is not registered
		/// with PRTaskController; the same holds for StayInPlace_Activated.
		/// </summary>
		private void VehicleSearch_Activated(UIMenu sender, UIMenuItem selectedItem)
		{
			GameFiber.StartNew(() =>
			{
				try
				{
					Close();
					PerformTask(new SearchVehicle(_vehicleSearch.SelectedItem));
				}
				catch (ThreadAbortException) { }
				catch (Exception ex)
				{
					Logger.LogException(ex, "PolicePedSubmenu.cs: VehicleSearch_Activated");
					BasicUI.DisplayErrorNotification();
				}

			}, "PolicePedSubmenu.VehicleSearch_Activated");
		}

		private void PerformCPR_Activated(UIMenu sender, UIMenuItem selectedItem)
		{
			CreateTask(_performCPR.SelectedItem, () => PerformTask(new PerformCPR(_performCPR.SelectedItem, true, false)), "PerformCPR_Activated");
		}

		private void StayInPlace_Activated(UIMenu sender, UIMenuItem selectedItem)
		{
			GameFiber.StartNew(() =>
			{
				try
				{
					Close();
					PerformTask(new StayInPlace(Reference.CopIdleAnim));
				}
				catch (ThreadAbortException) { }
				catch (Exception ex)
				{
					Logger.LogException(ex, "PolicePedSubmenu.cs: StayInPlace_Activated");
					BasicUI.DisplayErrorNotification();
				}

			}, "PolicePedSubmenu.StayInPlace_Activated");
		}

		#endregion

		#region LISTS

		/// <summary>
		/// The marker moves only while this item is highlighted and enabled. Scrolling a disabled
		/// item leaves the arrow where it was.
		/// </summary>
		private void ArrestPed_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
		{
			if (!_arrestPed.Selected || !_arrestPed.Enabled)
				return;

			UpdateMarker(_arrestPed.SelectedItem);
		}

		private void PedSearch_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
		{
			if (!_pedSearch.Selected || !_pedSearch.Enabled)
				return;

			UpdateMarker(_pedSearch.SelectedItem);
		}

		private void VehicleSearch_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
		{
			if (!_vehicleSearch.Selected || !_vehicleSearch.Enabled)
				return;

			UpdateMarker(_vehicleSearch.SelectedItem);
		}

		private void PerformCPR_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
		{
			if (!_performCPR.Selected || !_performCPR.Enabled)
				return;

			UpdateMarker(_performCPR.SelectedItem);
		}

		#endregion

		/// <summary>
		/// When the highlight lands on a list item that has targets and is enabled, the arrow
		/// points at its current selection. Every other case, including the status and recruit
		/// items, falls through and removes an existing arrow.
		/// </summary>
		private void Submenu_OnIndexChange(UIMenu sender, int newIndex)
		{
			if (_arrestPed.Selected)
			{
				if (!_arrestPed.IsEmpty && _arrestPed.Enabled)
				{
					UpdateMarker(_arrestPed.SelectedItem);
					return;
				}
			}
			else if (_pedSearch.Selected)
			{
				if (!_pedSearch.IsEmpty && _pedSearch.Enabled)
				{
					UpdateMarker(_pedSearch.SelectedItem);
					return;
				}
			}
			else if (_vehicleSearch.Selected)
			{
				if (!_vehicleSearch.IsEmpty && _vehicleSearch.Enabled)
				{
					UpdateMarker(_vehicleSearch.SelectedItem);
					return;
				}
			}
			else if (_performCPR.Selected && !_performCPR.IsEmpty && _performCPR.Enabled)
			{
				UpdateMarker(_performCPR.SelectedItem);
				return;
			}

			if (_positionMarker != null)
				DeleteMarker();
		}

		#endregion

		/// <summary>
		/// Hook for subclasses, called once per frame after the built-in checks and marker update.
		/// </summary>
		private protected virtual void ExtraProcess()
		{
		}

		/// <summary>
		/// Loops once per game frame until the submenu is hidden. A thrown exception ends the loop
		/// for the rest of this showing.
		/// </summary>
		private void ProcessMenu()
		{
			try
			{
				while (Submenu.Visible)
				{
					if (_lastStatus != Reference.Status)
						UpdateStatus();

					// While the ped runs a task or is in any of these statuses, the arrow is
					// removed and the items are toggled off. The continue also skips the marker
					// update and ExtraProcess for that frame.
					if (Reference.TaskManager.IsLastTaskActive || Reference.Status is EPolicePedStatus.Pursuit or
					    EPolicePedStatus.EnteringCombat or EPolicePedStatus.Combat or
					    EPolicePedStatus.ApproachingAttacker or EPolicePedStatus.ApproachingDeadAttacker or
					    EPolicePedStatus.InterruptedByTask or EPolicePedStatus.Dismiss)
					{
						if (_positionMarker != null)
							DeleteMarker();

						ToggleAllItems(false);

						GameFiber.Yield();
						continue;
					}

					// Only the highlighted list is re-validated, and its description is switched
					// between the normal text, an unavailable notice and an empty-list notice. The
					// other lists keep their last state.
					if (_arrestPed.Selected)
					{
						if (!_arrestPed.IsEmpty)
						{
							_arrestPed.Enabled = CanPedBeArrested(_arrestPed.SelectedItem);
							_arrestPed.Description = _arrestPed.Enabled
								? PRSettingsHolder.LSettings.PolicePedArrestDescription
								: PRSettingsHolder.LSettings.BackupActionUnavailable;
						}
						else
						{
							_arrestPed.Enabled = false;
							_arrestPed.Description = PRSettingsHolder.LSettings.BackupPedNoEntitiesToSelect;
						}
					}
					else if (_pedSearch.Selected)
					{
						if (!_pedSearch.IsEmpty)
						{
							_pedSearch.Enabled = CanPedBeSearched(_pedSearch.SelectedItem);
							_pedSearch.Description = _pedSearch.Enabled
								? PRSettingsHolder.LSettings.PolicePedSearchDescription
								: PRSettingsHolder.LSettings.BackupActionUnavailable;
						}
						else
						{
							_pedSearch.Enabled = false;
							_pedSearch.Description = PRSettingsHolder.LSettings.BackupPedNoEntitiesToSelect;
						}
					}
					else if (_vehicleSearch.Selected)
					{
						if (!_vehicleSearch.IsEmpty)
						{
							_vehicleSearch.Enabled = CanVehicleBeSearched(_vehicleSearch.SelectedItem);
							_vehicleSearch.Description = _vehicleSearch.Enabled
								? PRSettingsHolder.LSettings.PolicePedVehicleSearchDescription
								: PRSettingsHolder.LSettings.BackupActionUnavailable;
						}
						else
						{
							_vehicleSearch.Enabled = false;
							_vehicleSearch.Description = PRSettingsHolder.LSettings.BackupPedNoEntitiesToSelect;
						}
					}
					else if (_performCPR.Selected)
					{
						if (!_performCPR.IsEmpty)
						{
							_performCPR.Enabled = CanPedBeRevived(_performCPR.SelectedItem);
							_performCPR.Description = _performCPR.Enabled
								? PRSettingsHolder.LSettings.PolicePedPerformCPRDescription
								: PRSettingsHolder.LSettings.BackupActionUnavailable;
						}
						else
						{
							_performCPR.Enabled = false;
							_performCPR.Description = PRSettingsHolder.LSettings.BackupPedNoEntitiesToSelect;
						}
					}

					// Moves the arrow to the target every frame. The provider returns Vector3.Zero
					// once the entity no longer exists.
					if (_positionMarker != null && _getPosition != null)
						_positionMarker.Position = _getPosition();

					ExtraProcess();
					GameFiber.Yield();
				}
			}
			catch (ThreadAbortException) { }
			catch (Exception ex)
			{
				Logger.LogException(ex, "PolicePedSubmenu.cs: ProcessMenu");
				BasicUI.DisplayErrorNotification();
			}
		}

		/// <summary>
		/// The fiber handle is registered with PRTaskController against the suspect and this ped.
		/// IsSuspectInTask is what the availability checks below test to exclude suspects already
		/// in a task.
		/// </summary>
		private void CreateTask(Ped suspect, Action task, string source)
		{
			PRTaskController.RegisterSuspectTask(suspect, Reference, GameFiber.StartNew(() =>
			{
				try
				{
					Close();
					task();
				}
				catch (ThreadAbortException) { }
				catch (Exception ex)
				{
					Logger.LogException(ex, $"PolicePedSubmenu.cs: {source}");
					BasicUI.DisplayErrorNotification();
				}

			}, $"PolicePedSubmenu.{source}"));
		}

		/// <summary>
		/// The ped is interrupted before the task starts. If it still reports available afterwards,
		/// the interruption flag is cleared again.
		/// </summary>
		private void PerformTask(BackupTask task)
		{
			Reference.InterruptByTask();
			Reference.TaskManager.StartTask(task, true);

			if (Reference.IsAvailable())
				Reference.InterruptByTask(false);
		}

		/// <summary>
		/// Requires that the ped is available, not already arrested, has no action task, is not
		/// being arrested, is not a suspect in a registered task, and is currently stopped.
		/// </summary>
		private static bool CanPedBeArrested(StoppedPed stoppedPed)
		{
			Ped ped = stoppedPed.Ped;

			return ped.IsAvailable() && !stoppedPed.IsArrested && stoppedPed.ActiveActionTask == null && !PedStopController.IsPedGettingArrested(ped) &&
			       !PRTaskController.IsSuspectInTask(ped) && PedStopController.IsPedStopped(ped);
		}

		/// <summary>
		/// A dead ped only has to exist and be free of registered tasks. A live ped must also
		/// convert to a stopped ped that passes the overload below.
		/// </summary>
		private static bool CanPedBeSearched(Ped ped)
		{
			return ped.Exists() && !PRTaskController.IsSuspectInTask(ped) && (ped.IsDead || CanPedBeSearched(PedStopController.AsStoppedPed(ped)));
		}

		/// <summary>
		/// AsStoppedPed can yield null for a ped that was never stopped, which counts as not
		/// searchable.
		/// </summary>
		private static bool CanPedBeSearched(StoppedPed stoppedPed)
		{
			if (stoppedPed == null)
				return false;

			Ped ped = stoppedPed.Ped;

			return stoppedPed.ActiveActionTask == null && !PedStopController.IsPedGettingArrested(ped) && PedStopController.IsPedStopped(ped);
		}

		/// <summary>
		/// Only empty, unlocked, non-emergency vehicles qualify; a vehicle with any passenger is
		/// rejected.
		/// </summary>
		private static bool CanVehicleBeSearched(Vehicle vehicle)
		{
			return vehicle.Exists() && vehicle.PassengerCount == 0 && vehicle.LockStatus != VehicleLockStatus.Locked &&
			       !vehicle.IsEmergencyVehicle();
		}

		/// <summary>
		/// CPR targets must be dead, so the CPR list holds only peds that were dead when gathered.
		/// </summary>
		private static bool CanPedBeRevived(Ped ped)
		{
			return ped.Exists() && ped.IsDead && !PRTaskController.IsSuspectInTask(ped);
		}

		private void UpdateStatus()
		{
			_lastStatus = Reference.Status;

			CurrentStatus.RightLabel = _lastStatus.ToString();
		}

		#region MARKER

		/// <summary>
		/// Alive or dead is decided once, when the target is chosen. If the ped dies later, the
		/// provider still uses the above-head position. For example, AbovePosition (10, 20, 31)
		/// places the arrow at (10, 20, 31.3). An existing marker is not recreated; only its
		/// provider changes, and ProcessMenu moves it on the next frame.
		/// </summary>
		private void UpdateMarker(Ped ped)
		{
			if (ped.IsAlive)
				_getPosition = () => ped.Exists() ? ped.AbovePosition + PedMarkerOffset : Vector3.Zero;
			else
				_getPosition = () => ped.Exists() ? ped.GetBonePosition(PedBoneId.Pelvis) + DeadPedMarkerOffset : Vector3.Zero;

			if (_positionMarker == null)
			{
				_positionMarker = PositionMarker.ArrowDown(_getPosition(), Color.Yellow);
				_positionMarker.Draw();
			}
		}

		private void UpdateMarker(Vehicle vehicle)
		{
			_getPosition = () => vehicle.Exists() ? vehicle.Position + VehicleMarkerOffset : Vector3.Zero;

			if (_positionMarker == null)
			{
				_positionMarker = PositionMarker.ArrowDown(_getPosition(), Color.Yellow);
				_positionMarker.Draw();
			}
		}

		/// <summary>
		/// Assumes a marker exists; every caller checks _positionMarker for null first.
		/// </summary>
		private void DeleteMarker()
		{
			_positionMarker.Delete();
			_positionMarker = null;
			_getPosition = null;
		}

		#endregion

		/// <summary>
		/// Sets enabled state only. Descriptions are left as they are until ProcessMenu reaches the
		/// highlighted item.
		/// </summary>
		private void QuicklyUpdateItems()
		{
			UpdateStatus();

			_arrestPed.Enabled = !_arrestPed.IsEmpty && CanPedBeArrested(_arrestPed.SelectedItem);
			_pedSearch.Enabled = !_pedSearch.IsEmpty && CanPedBeSearched(_pedSearch.SelectedItem);
			_vehicleSearch.Enabled = !_vehicleSearch.IsEmpty && CanVehicleBeSearched(_vehicleSearch.SelectedItem);
			_performCPR.Enabled = !_performCPR.IsEmpty && CanPedBeRevived(_performCPR.SelectedItem);
		}

		/// <summary>
		/// Rebuilds all four lists. Peds in any vehicle are skipped. Dead peds go to the search and
		/// CPR lists only, and live peds are listed only when they are stopped peds passing the
		/// search or arrest checks. Vehicles are gathered in a separate pass.
		/// </summary>
		private void UpdateEntities()
		{
			_arrestPed.Items.Clear();
			_pedSearch.Items.Clear();
			_performCPR.Items.Clear();

			foreach (var ped in World.GetAllPeds())
			{
				if (!ped.IsExistingNearbyPed(Reference.Entity, MaxSearchDist) || ped.IsInAnyVehicle(false))
					continue;

				if (ped.IsDead)
				{
					_pedSearch.Items.Add(ped);
					_performCPR.Items.Add(ped);
					continue;
				}

				StoppedPed stoppedPed = PedStopController.AsStoppedPed(ped);
				if (stoppedPed == null)
					continue;

				if (CanPedBeSearched(stoppedPed))
					_pedSearch.Items.Add(ped);

				if (CanPedBeArrested(stoppedPed))
					_arrestPed.Items.Add(stoppedPed);
			}

			_vehicleSearch.Items.Clear();

			foreach (var vehicle in World.GetAllVehicles())
			{
				if (vehicle.IsNearbyVehicle(Reference.Entity, MaxSearchDist) && CanVehicleBeSearched(vehicle))
					_vehicleSearch.Items.Add(vehicle);
			}
		}
	}
}
