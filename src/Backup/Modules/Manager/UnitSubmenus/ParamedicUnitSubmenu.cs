/*
 * Three backup-unit submenus (EMS, fire and K9 patrol) fill a ped-manager scroller with the unit's
 * peds when opened and preselect the one nearest the player. Activating that scroller closes the
 * submenu on a new fiber and opens the matching per-ped submenu. The EMS and K9 menus also build
 * candidate lists of nearby stopped peds and vehicles at open time. While visible, each of those
 * two runs a per-frame fiber that enables, disables and re-describes the action items. Each also
 * keeps one yellow arrow marker over the highlighted candidate, which is removed on close or
 * whenever no usable action is highlighted.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading;

using Rage;
using RAGENativeUI;
using RAGENativeUI.Elements;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupPeds;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks.K9Tasks;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Settings;

namespace PolicingRedefined.Backup.Modules.Manager.UnitSubmenus
{
	/// <summary>
	/// Adds a patient-transport action. It seats a stopped ped and hands it to two medics of the
	/// unit.
	/// </summary>
	internal sealed class EMSUnitSubmenu : BackupUnitSubmenu<EMSUnit>
	{
		/// <summary>
		/// Compared with a squared distance so no square root is taken. A ped 70 units from the
		/// vehicle gives 4900 and is listed; one 80 units away gives 6400 and is not.
		/// </summary>
		private const float MaxSearchDistSq = 5625f; // 75^2
		private static readonly Vector3 PedMarkerOffset = new(0f, 0f, 0.3f);
		/// <summary>
		/// Started on every show and aborted on close; its loop also ends by itself once
		/// Submenu.Visible turns false.
		/// </summary>
		private GameFiber _processFiber;
		/// <summary>
		/// Null means no marker is drawn. Every removal goes through DeleteMarker, so the field and
		/// the drawn marker stay in step.
		/// </summary>
		private EntityMarker _entityMarker;
		/// <summary>
		/// Scrolling stays possible while disabled, so the player can step through candidates even
		/// when the selected one cannot be transported yet.
		/// </summary>
		private readonly AuroraListScrollerItem<StoppedPed> _transportPed = new(
			PRSettingsHolder.LSettings.EMSUnitTransportPed, PRSettingsHolder.LSettings.EMSUnitTransportPedDescription) {
			Formatter = DelegateHelper.StoppedPedGetLastname,
			ScrollingEnabledWhenDisabled = true
		};


		internal EMSUnitSubmenu()
		{
			ResetPedBlipColor = MedicPed.BlipColor;
			PedManager = new AuroraListScrollerItem<BackupPed>(
				PRSettingsHolder.LSettings.EMSUnitManageMedic, PRSettingsHolder.LSettings.EMSUnitManageMedicDescription);
			SetupPedManager();

			// Handlers are attached once in the constructor, so they stay attached across every
			// open and close.
			Submenu.OnIndexChange += Submenu_OnIndexChange;
			_transportPed.IndexChanged += TransportPed_IndexChanged;
			_transportPed.Activated += TransportPed_Activated;
		}


		private protected override void OnOpen()
		{
			base.OnOpen();
			Submenu.AddItems(PedManager, _transportPed);
			PedManager.SetItems(Reference.Peds);
			PedManager.SelectedItem = Reference.Peds.GetByShortestDistanceTo(Helper.MainPlayer);
			// The transport list is built only here, so a ped stopped after the menu opened
			// appears only after reopening.
			UpdateEntities();
		}

		private protected override void OnShow()
		{
			base.OnShow();
			// Sets the initial state before the fiber's first pass. An empty list disables the
			// item without calling CanPedBeTransported, which would read SelectedItem of an empty
			// list.
			_transportPed.Enabled = !_transportPed.IsEmpty && CanPedBeTransported(_transportPed.SelectedItem);
			_processFiber = GameFiber.StartNew(ProcessMenu, "EMSUnitSubmenu.ProcessMenu");
		}

		private protected override void OnClose()
		{
			base.OnClose();
			// Aborting raises ThreadAbortException inside ProcessMenu, which that loop swallows
			// silently.
			_processFiber.AbortSafe();
			if (_entityMarker is not null)
				DeleteMarker();
		}


		private protected override void PedManager_Activated(UIMenu sender, UIMenuItem selectedItem)
		{
			GameFiber.StartNew(() =>
			{
				Close();
				// The cast requires every ped of an EMS unit to be a MedicPed; any other type
				// throws here.
				BackupPedSubmenu.MedicInstance.Open((MedicPed)PedManager.SelectedItem, $"{PRSettingsHolder.LSettings.Medic} {PedManager.OptionText}");
			}, "EMSUnitSubmenu.PedManager_Activated");
		}


		private void TransportPed_Activated(UIMenu sender, UIMenuItem selectedItem)
		{
			GameFiber.StartNew(() =>
			{
				var stoppedSuspect = _transportPed.SelectedItem;
				var suspect = stoppedSuspect.Ped;

				// The rear medic is the unit ped nearest the suspect, and the front medic is the
				// first other ped. Transport is only enabled with at least two peds, so with two
				// medics each gets a distinct role.
				var rearMedic = (MedicPed)Reference.Peds.GetByShortestDistanceTo(suspect);
				var frontMedic = (MedicPed)Reference.Peds.FirstOrDefault(m => m != rearMedic);
				// The transport fiber is registered as the suspect's task with the rear medic.
				// While it runs, IsSuspectInTask makes CanPedBeTransported reject the ped, so no
				// second action can target it.
				PRTaskController.RegisterSuspectTask(suspect, rearMedic.Entity, GameFiber.StartNew(() =>
				{
					try
					{
						Close();
						suspect.KeepTasks = true;
						// The order matters: release the stop, seat the suspect, interrupt both
						// medics' current tasks, then start the transport that uses them.
						PedStopController.ReleaseStoppedPed(stoppedSuspect, false);
						SimplePedTasks.SitDown(suspect, true);
						rearMedic.InterruptByTask(true);
						frontMedic.InterruptByTask(true);
						Reference.StartPatientTransport(frontMedic, rearMedic, suspect);
					}
					catch (ThreadAbortException) { }
					catch (Exception e)
					{
						Logger.LogException(e, "EMSUnitSubmenu.cs: TransportPed_Activated");
						BasicUI.DisplayErrorNotification();
					}
				}, "EMSUnitSubmenu.TransportPed_Activated[Task]"));
			}, "EMSUnitSubmenu.TransportPed_Activated");
		}


		/// <summary>
		/// The marker follows the transport item only while it is highlighted, has entries and is
		/// enabled. Highlighting any other item removes it.
		/// </summary>
		private void Submenu_OnIndexChange(UIMenu sender, int newIndex)
		{
			if (_transportPed.Selected)
			{
				if (!_transportPed.IsEmpty && _transportPed.Enabled)
					UpdateMarker(_transportPed.SelectedItem);
				else if (_entityMarker is not null)
					DeleteMarker();
			}
			else if (_entityMarker is not null)
			{
				DeleteMarker();
			}
		}


		private void TransportPed_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
		{
			// Scrolling a disabled item still fires this event, so the guard keeps the marker off
			// candidates that cannot be acted on.
			if (!_transportPed.Selected || !_transportPed.Enabled)
				return;

			UpdateMarker(_transportPed.SelectedItem);
		}


		private void DeleteMarker()
		{
			_entityMarker.Delete();
			_entityMarker = null;
		}


		private void ProcessMenu()
		{
			try
			{
				// Runs once per frame. While the unit's last task is active, every item is
				// disabled and the marker removed. Otherwise only the highlighted transport item
				// is rechecked, and its description switches between the normal text,
				// "unavailable" and "nothing to select".
				while (Submenu.Visible)
				{
					if (Reference.TaskManager.IsLastTaskActive)
					{
						if (_entityMarker is not null)
							DeleteMarker();

						ToggleAllItems(false);
					}
					else if (_transportPed.Selected)
					{
						if (!_transportPed.IsEmpty)
						{
							_transportPed.Enabled = CanPedBeTransported(_transportPed.SelectedItem);
							_transportPed.Description = _transportPed.Enabled
								? PRSettingsHolder.LSettings.EMSUnitTransportPedDescription
								: PRSettingsHolder.LSettings.BackupActionUnavailable;
						}
						else
						{
							_transportPed.Enabled = false;
							_transportPed.Description = PRSettingsHolder.LSettings.BackupPedNoEntitiesToSelect;
						}
					}

					GameFiber.Yield();
				}
			}
			catch (ThreadAbortException) { }
			catch (Exception e)
			{
				Logger.LogException(e, "EMSUnitSubmenu.cs: ProcessMenu");
				BasicUI.DisplayErrorNotification();
			}
		}


		private bool CanPedBeTransported(StoppedPed stoppedPed)
		{
			var ped = stoppedPed.Ped;
			// Every condition must hold: at least two unit peds, the ped is available, it is not
			// already a registered suspect, it is still stopped, and it is neither grabbed nor on
			// a stretcher. The first failing check short-circuits the rest.
			return Reference.Peds.Count > 1 && stoppedPed.IsAvailable() && !PRTaskController.IsSuspectInTask(ped) &&
			       PedStopController.IsPedStopped(ped) && !PedGrabTask.IsPedInGrabTask(ped) && !StretcherTask.IsPedInStretcherTask(ped);
		}


		private void UpdateMarker(StoppedPed stoppedPed)
		{
			// The first call creates and draws the marker; later calls only retarget it, so at
			// most one marker exists.
			if (_entityMarker is null)
			{
				_entityMarker = EntityMarker.ArrowDown(stoppedPed, Color.Yellow, false, true, PedMarkerOffset);
				_entityMarker.Draw();
				return;
			}

			_entityMarker.Entity = stoppedPed;
		}


		private void UpdateEntities()
		{
			_transportPed.Items.Clear();
			// Without the unit vehicle the list stays empty, which leaves the transport item
			// disabled.
			if (!Reference.Vehicle.Exists())
				return;

			// Check for stopped peds that can be transported
			var stoppedPeds = PedStopController.StoppedPeds;
			foreach (var sp in stoppedPeds.Values)
			{
				// Both the distance and the transport conditions are checked only at open time;
				// ProcessMenu rechecks the selected ped later.
				if (sp.Ped.DistanceSquared(Reference.Vehicle) < MaxSearchDistSq && CanPedBeTransported(sp))
					_transportPed.Items.Add(sp);
			}
		}
	}


	/// <summary>
	/// The simplest variant: only the ped manager, opening the fire-fighter submenu for the chosen
	/// ped.
	/// </summary>
	internal sealed class FireUnitSubmenu : BackupUnitSubmenu<FireUnit>
	{
		internal FireUnitSubmenu()
		{
			ResetPedBlipColor = FirePed.BlipColor;
			PedManager = new AuroraListScrollerItem<BackupPed>(
				PRSettingsHolder.LSettings.FireUnitManageFireFighter, PRSettingsHolder.LSettings.FireUnitManageFireFighterDescription);
			SetupPedManager();
		}


		private protected override void OnOpen()
		{
			base.OnOpen();
			Submenu.AddItem(PedManager);
			PedManager.SetItems(Reference.Peds);
			PedManager.SelectedItem = Reference.Peds.GetByShortestDistanceTo(Helper.MainPlayer);
		}


		private protected override void PedManager_Activated(UIMenu sender, UIMenuItem selectedItem)
		{
			GameFiber.StartNew(() =>
			{
				Close();
				// The cast requires the unit's peds to be FirePed instances.
				BackupPedSubmenu.FireInstance.Open((FirePed)PedManager.SelectedItem, $"{PRSettingsHolder.LSettings.FireFighter} {PedManager.OptionText}");
			}, "FireUnitSubmenu.PedManager_Activated");
		}
	}


	/// <summary>
	/// Adds K9 inspection of a nearby stopped ped or an unoccupied vehicle, using the unit's dog
	/// and its handling officer.
	/// </summary>
	internal sealed class K9PatrolUnitSubmenu : BackupUnitSubmenu<K9PatrolUnit>
	{
		private const float MaxInspectDist = 40f;
		/// <summary>
		/// Same 40-unit radius as MaxInspectDist (40 × 40 = 1600). The squared form is used for
		/// peds; the plain form is passed to the vehicle helper.
		/// </summary>
		private const float MaxInspectDistSq = 1600f; // 40^2
		private static readonly Vector3 PedMarkerOffset = new(0f, 0f, 0.3f);
		/// <summary>
		/// The vehicle arrow sits 0.4 up, a little higher than the ped arrow's 0.3.
		/// </summary>
		private static readonly Vector3 VehicleMarkerOffset = new(0f, 0f, 0.4f);
		private GameFiber _processFiber;
		private EntityMarker _entityMarker;
		private readonly AuroraListScrollerItem<StoppedPed> _k9InspectPed = new(
			PRSettingsHolder.LSettings.K9PatrolUnitInspectPed, PRSettingsHolder.LSettings.K9PatrolUnitInspectPedDescription) {
			Formatter = DelegateHelper.StoppedPedGetLastname,
			ScrollingEnabledWhenDisabled = true
		};
		private readonly AuroraListScrollerItem<Vehicle> _k9InspectVehicle = new(
			PRSettingsHolder.LSettings.K9PatrolUnitInspectVehicle, PRSettingsHolder.LSettings.K9PatrolUnitInspectVehicleDescription) {
			Formatter = DelegateHelper.VehicleGetModelName,
			ScrollingEnabledWhenDisabled = true
		};


		internal K9PatrolUnitSubmenu()
		{
			ResetPedBlipColor = BasePolicePed.BlipColor;
			PedManager = new AuroraListScrollerItem<BackupPed>(
				PRSettingsHolder.LSettings.PatrolUnitManageOfficer, PRSettingsHolder.LSettings.PatrolUnitManageOfficerDescription);
			SetupPedManager();

			Submenu.OnIndexChange += Submenu_OnIndexChange;
			_k9InspectPed.IndexChanged += K9InspectPed_IndexChanged;
			_k9InspectVehicle.IndexChanged += K9InspectVehicle_IndexChanged;
			_k9InspectPed.Activated += K9InspectPed_Activated;
			_k9InspectVehicle.Activated += K9InspectVehicle_Activated;
		}
		

		private protected override void OnOpen()
		{
			base.OnOpen();
			Submenu.AddItems(PedManager);

			// The inspect items are only added when the dog is available at open time. Otherwise
			// the menu shows just the ped manager.
			if (Reference.Dog.IsAvailableSimple())
				Submenu.AddItems(_k9InspectPed, _k9InspectVehicle);

			PedManager.SetItems(Reference.Peds);
			PedManager.SelectedItem = Reference.Peds.GetByShortestDistanceTo(Helper.MainPlayer);
			UpdateEntities();
		}
		
		private protected override void OnShow()
		{
			base.OnShow();
			// Sets the initial enabled state of both inspect items before the per-frame fiber
			// starts.
			QuicklyUpdateItems();
			_processFiber = GameFiber.StartNew(ProcessMenu, "K9PatrolUnitSubmenu.ProcessMenu");
		}

		private protected override void OnClose()
		{
			base.OnClose();
			_processFiber.AbortSafe();
			_entityMarker?.Delete();
			_entityMarker = null;
		}


		private void K9InspectPed_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
		{
			if (!_k9InspectPed.Selected || !_k9InspectPed.Enabled)
				return;

			UpdateMarker(_k9InspectPed.SelectedItem);
		}


		private void K9InspectVehicle_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
		{
			if (!_k9InspectVehicle.Selected || !_k9InspectVehicle.Enabled)
				return;

			UpdateMarker(_k9InspectVehicle.SelectedItem);
		}


		/// <summary>
		/// When a usable inspect item is highlighted, the marker moves to its selection and the
		/// method returns. Every other case falls through to deleting the marker.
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
			else if (_k9InspectVehicle.Selected)
			{
				if (!_k9InspectVehicle.IsEmpty && _k9InspectVehicle.Enabled)
				{
					UpdateMarker(_k9InspectVehicle.SelectedItem);
					return;
				}
			}

			if (_entityMarker is not null)
				DeleteMarker();
		}


		private protected override void PedManager_Activated(UIMenu sender, UIMenuItem selectedItem)
		{
			GameFiber.StartNew(() =>
			{
				Close();
				BackupPedSubmenu.PoliceInstance.Open((PolicePed)PedManager.SelectedItem, $"{PRSettingsHolder.LSettings.Officer} {PedManager.OptionText}");
			}, "K9PatrolUnitSubmenu.PedManager_Activated");
		}
		


		private void K9InspectPed_Activated(UIMenu sender, UIMenuItem selectedItem)
		{
			// The ped is read before the fiber starts. The fiber is registered as the ped's
			// suspect task with the dog's officer, so CanPedBeInspected rejects the ped while
			// inspection runs.
			var stoppedPed = _k9InspectPed.SelectedItem.Ped;
			PRTaskController.RegisterSuspectTask(stoppedPed, Reference.Dog.Officer, GameFiber.StartNew(() =>
			{
				try
				{
					var k9Dog = Reference.Dog;
					Close();

					// Exit vehicle
					if (k9Dog.CurrentVehicle.Exists())
					{
						// If the dog is in a vehicle, the dog exits first. A reported exit failure
						// abandons the inspection with only a debug log. Otherwise a 100 ms wait
						// separates the exit from the inspect task.
						k9Dog.TaskManager.StartTask(new K9ExitVehicle(true));
						if (k9Dog.TaskManager.HasLastTaskFailed)
						{
							Logger.LogDebug($"K9InspectPed: Unit '{Reference}' failed to inspect ped because something went wrong while exiting the vehicle.");
							return;
						}

						GameFiber.Wait(100);
					}

					// Start Task
					k9Dog.TaskManager.StartTask(new K9InspectPed(stoppedPed));
				}
				catch (ThreadAbortException) { }
				catch (Exception e)
				{
					Logger.LogException(e, "K9PatrolUnitSubmenu.cs: K9InspectPed_Activated");
					BasicUI.DisplayErrorNotification();
				}
			}, "PolicePedSubmenu.K9InspectPed_Activated"));
		}


		private void K9InspectVehicle_Activated(UIMenu sender, UIMenuItem selectedItem)
		{
			// Unlike ped inspection, no suspect task is registered here. The vehicle is read from
			// the scroller inside the fiber, after Close.
			GameFiber.StartNew(() =>
			{
				try
				{
					var k9Dog = Reference.Dog;
					Close();

					// Exit vehicle
					if (k9Dog.CurrentVehicle.Exists())
					{
						k9Dog.TaskManager.StartTask(new K9ExitVehicle(true));
						if (k9Dog.TaskManager.HasLastTaskFailed)
						{
							Logger.LogDebug($"K9InspectVehicle: Unit '{Reference}' failed to to inspect vehicle because something went wrong while exiting the vehicle.");
							return;
						}

						GameFiber.Wait(100);
					}

					// Start Task
					k9Dog.TaskManager.StartTask(new K9InspectVehicle(_k9InspectVehicle.SelectedItem));
				}
				catch (ThreadAbortException) { }
				catch (Exception e)
				{
					Logger.LogException(e, "PolicePedSubmenu.cs: K9InspectVehicle_Activated");
					BasicUI.DisplayErrorNotification();
				}
			}, "PolicePedSubmenu.K9InspectVehicle_Activated");
		}
		

		private static bool CanPedBeInspected(StoppedPed stoppedPed)
		{
			var ped = stoppedPed.Ped;
			// The ped must be available and stopped. It must not be a registered suspect, must
			// have no active action task and must not be getting arrested.
			return ped.IsAvailable() && !PRTaskController.IsSuspectInTask(ped) && stoppedPed.ActiveActionTask is null &&
			       !PedStopController.IsPedGettingArrested(ped) && PedStopController.IsPedStopped(ped);
		}

		private static bool CanVehicleBeInspected(Vehicle vehicle)
			=> vehicle.Exists() && vehicle.PassengerCount == 0 && vehicle.LockStatus != VehicleLockStatus.Locked && !vehicle.IsEmergencyVehicle();
		
		private void DeleteMarker()
		{
			_entityMarker.Delete();
			_entityMarker = null;
		}


		private void QuicklyUpdateItems()
		{
			// Empty lists disable their item without evaluating SelectedItem.
			_k9InspectPed.Enabled = !_k9InspectPed.IsEmpty && CanPedBeInspected(_k9InspectPed.SelectedItem);
			_k9InspectVehicle.Enabled = !_k9InspectVehicle.IsEmpty && CanVehicleBeInspected(_k9InspectVehicle.SelectedItem);
		}


		private void ProcessMenu()
		{
			try
			{
				// Each frame first checks whether the unit is busy. That is the case when the dog
				// or the officer is unavailable, when any of the unit, dog or officer task
				// managers has an active last task, or when the officer's status is one of the
				// listed ones. A busy unit gets every item disabled and the marker removed, and
				// the frame ends early. Otherwise only the highlighted inspect item is rechecked.
				while (Submenu.Visible)
				{
					var k9Dog = Reference.Dog;
					if (!k9Dog.IsAvailableSimple() || !k9Dog.Officer.IsAvailable() || Reference.TaskManager.IsLastTaskActive ||
					    k9Dog.TaskManager.IsLastTaskActive || k9Dog.Officer.TaskManager.IsLastTaskActive ||
					    k9Dog.Officer.Status is EPolicePedStatus.Pursuit or EPolicePedStatus.Intervening or EPolicePedStatus.Searching or EPolicePedStatus.Backup or
					    EPolicePedStatus.PullOver or EPolicePedStatus.Dismiss)
					{
						if (_entityMarker is not null)
							DeleteMarker();

						ToggleAllItems(false);
						GameFiber.Yield();
						// The yield above already waited a frame, so continue restarts the loop
						// without skipping the visibility check.
						continue;
					}

					// K9 Inspect Ped
					if (_k9InspectPed.Selected)
					{
						if (!_k9InspectPed.IsEmpty)
						{
							_k9InspectPed.Enabled = CanPedBeInspected(_k9InspectPed.SelectedItem);
							_k9InspectPed.Description = _k9InspectPed.Enabled ? PRSettingsHolder.LSettings.K9PatrolUnitInspectPedDescription : PRSettingsHolder.LSettings.BackupActionUnavailable;
						}
						else
						{
							_k9InspectPed.Enabled = false;
							_k9InspectPed.Description = PRSettingsHolder.LSettings.BackupPedNoEntitiesToSelect;
						}
					}
					// K9 Inspect Vehicle
					else if (_k9InspectVehicle.Selected)
					{
						if (!_k9InspectVehicle.IsEmpty)
						{
							_k9InspectVehicle.Enabled = CanVehicleBeInspected(_k9InspectVehicle.SelectedItem);
							_k9InspectVehicle.Description = _k9InspectVehicle.Enabled ? PRSettingsHolder.LSettings.K9PatrolUnitInspectVehicleDescription : PRSettingsHolder.LSettings.BackupActionUnavailable;
						}
						else
						{
							_k9InspectVehicle.Enabled = false;
							_k9InspectVehicle.Description = PRSettingsHolder.LSettings.BackupPedNoEntitiesToSelect;
						}
					}
					
					GameFiber.Yield();
				}
			}
			catch (ThreadAbortException) { }
			catch (Exception e)
			{
				Logger.LogException(e, "K9PatrolUnitSubmenu.cs: ProcessMenu");
				BasicUI.DisplayErrorNotification();
			}
		}


		private void UpdateMarker(StoppedPed stoppedPed)
		{
			if (_entityMarker is null)
			{
				_entityMarker = EntityMarker.ArrowDown(stoppedPed, Color.Yellow, false, true, PedMarkerOffset);
				_entityMarker.Draw();
				return;
			}

			_entityMarker.Entity = stoppedPed;
		}

		private void UpdateMarker(Vehicle vehicle)
		{
			if (_entityMarker is null)
			{
				_entityMarker = EntityMarker.ArrowDown(vehicle, Color.Yellow, false, true, VehicleMarkerOffset);
				_entityMarker.Draw();
				return;
			}

			_entityMarker.Entity = vehicle;
		}


		private void UpdateEntities()
		{
			// Both lists are measured from the dog entity, not from the unit vehicle, and are
			// built only once per open.
			var k9Dog = Reference.Dog;
			// Check for peds that can be inspected
			_k9InspectPed.Items.Clear();
			var stoppedPeds = PedStopController.StoppedPeds;
			foreach (var sp in stoppedPeds.Values)
			{
				if (sp.Ped.DistanceSquared(k9Dog.Entity) < MaxInspectDistSq && CanPedBeInspected(sp))
					_k9InspectPed.Items.Add(sp);
			}

			// Check for vehicles that can be inspected
			_k9InspectVehicle.Items.Clear();
			// Scans every vehicle in the world, keeping those the helper reports within 40 units
			// of the dog that also pass CanVehicleBeInspected.
			var vehicles = World.GetAllVehicles();
			foreach (var v in vehicles)
			{
				if (EntityChoosingHelper.IsNearbyVehicle(v, k9Dog.Entity, MaxInspectDist) && CanVehicleBeInspected(v))
					_k9InspectVehicle.Items.Add(v);
			}
		}
	}
}
