/*
 * Builds the submenu for a patrol unit at the scene: the player picks an officer to manage or
 * chooses an arrested, stopped ped for the unit to take away in its vehicle. On open, the
 * candidate suspects (within 75 m of the unit's vehicle and currently transportable) and the
 * unit's police peds are collected once. While the menu is visible, a fiber started in OnShow
 * re-checks the selected suspect every tick and disables every item when the unit is busy or
 * chasing. A yellow arrow marks the highlighted suspect and follows the scroller. Choosing
 * transport sends the nearest officer to load the suspect while the others walk back to the car.
 */
namespace PolicingRedefined.Backup.Modules.Manager.UnitSubmenus;

using Engine;
using Engine.Entities;
using Engine.Tasks;
using Engine.UI;
using Engine.UI.Aurora;
using Engine.Utility.Extensions;
using Engine.Utility.Helpers;
using Entities;
using Entities.BackupPeds.Police;
using Entities.BackupTasks;
using Entities.BackupUnits;
using Interaction.Assets.PedAttributes;
using Interaction.Modules.PedStop;
using Rage;
using RAGENativeUI;
using RAGENativeUI.Elements;
using Settings;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using PlayerHelper = PolicingRedefined.Engine.Utility.Helper;
using StoppedPed = Interaction.Modules.PedStop.StoppedPed;

internal sealed class PatrolUnitSubmenu : BackupUnitSubmenu<BasePatrolUnit>
{
    private static readonly Vector3 PedMarkerOffset = new(0f, 0f, 0.3f);
    /// <summary>
    /// Stored squared so it can be compared with DistanceSquared without taking a square root.
    /// </summary>
    private const float MaxSearchDistSq = 5625f; // 75 m

    private readonly AuroraListScrollerItem<StoppedPed> _transportPed =
        new(PRSettingsHolder.LSettings.PatrolUnitTransportPed, PRSettingsHolder.LSettings.PatrolUnitTransportPedDescription)
        {
            Formatter = DelegateHelper.StoppedPedGetLastname,
            ScrollingEnabledWhenDisabled = true
        };

    /// <summary>
    /// Started in OnShow and aborted in OnClose; it drives the per-tick checks in ProcessMenu.
    /// </summary>
    private GameFiber? _processFiber;
    /// <summary>
    /// Null while no suspect is highlighted; UpdateMarker creates it once and afterwards only
    /// changes its target.
    /// </summary>
    private EntityMarker? _entityMarker;

    /// <summary>
    /// A snapshot of the unit's police peds, taken on open, which ProcessMenu scans every tick for
    /// a pursuit.
    /// </summary>
    private readonly List<PolicePed> _policePeds = new();

    internal PatrolUnitSubmenu()
    {
        ResetPedBlipColor = BasePolicePed.BlipColor;
        PedManager = new AuroraListScrollerItem<BackupPed>(PRSettingsHolder.LSettings.PatrolUnitManageOfficer, PRSettingsHolder.LSettings.PatrolUnitManageOfficerDescription);
        SetupPedManager();

        Submenu.OnIndexChange += Submenu_OnIndexChange;
        _transportPed.IndexChanged += TransportPed_IndexChanged;
        _transportPed.Activated += TransportPed_Activated;
    }

    private protected override void OnOpen()
    {
        base.OnOpen();
        Submenu.AddItems(PedManager, _transportPed);

        PedManager.SetItems(Reference.Peds);
        PedManager.SelectedItem = Reference.Peds.GetByShortestDistanceTo(PlayerHelper.MainPlayer);

        // Candidates are gathered once per open, so suspects who become eligible later only appear
        // after the menu is reopened.
        UpdateEntities();
    }

    private protected override void OnShow()
    {
        base.OnShow();
        // An empty list leaves the item disabled; otherwise the initially selected suspect
        // decides.
        _transportPed.Enabled = !_transportPed.IsEmpty && CanPedBeTransported(_transportPed.SelectedItem);
        _processFiber = GameFiber.StartNew(ProcessMenu, $"{nameof(PatrolUnitSubmenu)}.{nameof(ProcessMenu)}");
    }

    private protected override void OnClose()
    {
        base.OnClose();
        // Stops the tick loop before the marker is removed, so the loop cannot recreate or use it
        // afterwards.
        _processFiber.AbortSafe();

        if (_entityMarker != null)
        {
            DeleteMarker();
        }
    }

    #region Event/Task handler

    private protected override void PedManager_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(() =>
        {
            Close();
            BackupPedSubmenu.PoliceInstance.Open((PolicePed)PedManager.SelectedItem, $"{PRSettingsHolder.LSettings.Officer} {PedManager.OptionText}");
        }, $"{nameof(PatrolUnitSubmenu)}.{nameof(PedManager_Activated)}");
    }

    /// <summary>
    /// The officer nearest the suspect does the loading. The loading work runs on an inner fiber,
    /// which is registered as a suspect task for that suspect and officer.
    /// </summary>
    private void TransportPed_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(() =>
        {
            StoppedPed stoppedPed = _transportPed.SelectedItem;
            var suspect = stoppedPed.Ped;

            var officer = Reference.Peds.GetByShortestDistanceTo(suspect);
            PRTaskController.RegisterSuspectTask(suspect, officer.Entity, GameFiber.StartNew(() =>
            {
                try
                {
                    Close();
                    var vehicle = Reference.Vehicle.Entity;

                    foreach (var ped in Reference.Peds)
                    {
                        var policePed = (PolicePed)ped;
                        // Every ped's current tasks are cleared and interrupted first, so the new
                        // tasks are not queued behind old ones.
                        policePed.TaskManager.Clear();
                        policePed.InterruptByTask();

                        if (ped != officer)
                        {
                            // The 7f argument is passed to GoToEntityOnFoot along with the unit's
                            // vehicle.
                            policePed.TaskManager.StartTask(new Entities.BackupTasks.BackupPedTasks.GoToEntityOnFoot(vehicle, 7f), false);
                        }
                    }

                    var task = new Entities.BackupTasks.BackupPedTasks.PutSuspectIntoVehicle(suspect, vehicle);
                    officer.TaskManager.StartTask(task, true);

                    // The status is read once StartTask returns. The unit is dismissed to cruise
                    // only when the suspect still exists and the task reports Success; otherwise
                    // the unit stays on scene.
                    if (!suspect.Exists() || task.Status != EBackupTaskStatus.Success)
                    {
                        return;
                    }

                    Reference.DismissAndCruise();
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"{nameof(PatrolUnitSubmenu)}.cs: {nameof(TransportPed_Activated)}");
                    BasicUI.DisplayErrorNotification();
                }
            }, $"{nameof(PatrolUnitSubmenu)}.{nameof(TransportPed_Activated)}[Task]"));
        }, $"{nameof(PatrolUnitSubmenu)}.{nameof(TransportPed_Activated)}");
    }

    /// <summary>
    /// The marker is shown only while the transport item is highlighted, has entries and is
    /// enabled; moving to any other item removes it.
    /// </summary>
    private void Submenu_OnIndexChange(UIMenu sender, int newIndex)
    {
        if (_transportPed.Selected && !_transportPed.IsEmpty && _transportPed.Enabled)
        {
            UpdateMarker(_transportPed.SelectedItem);
        }
        else if (_entityMarker != null)
        {
            DeleteMarker();
        }
    }

    /// <summary>
    /// Scrolling while the item is disabled leaves the marker alone, so a marker is never drawn
    /// over a suspect who cannot be transported.
    /// </summary>
    private void TransportPed_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
    {
        if (!_transportPed.Selected || !_transportPed.Enabled)
        {
            return;
        }

        UpdateMarker(_transportPed.SelectedItem);
    }
    #endregion

    #region Private methods
    private void DeleteMarker()
    {
        // Callers check for null first; the null-forgiving operator relies on that.
        _entityMarker!.Delete();
        _entityMarker = null;
    }

    private void ProcessMenu()
    {
        try
        {
            while (Submenu.Visible)
            {
                // A running unit task or any police ped in pursuit turns every item off and
                // removes the marker, whichever item is highlighted.
                if (Reference.TaskManager.IsLastTaskActive || _policePeds.Any(p => p.Status == EPolicePedStatus.Pursuit))
                {
                    if (_entityMarker != null)
                    {
                        DeleteMarker();
                    }

                    ToggleAllItems(false);
                }
                else if (_transportPed.Selected)
                {
                    if (!_transportPed.IsEmpty)
                    {
                        // The selected suspect is checked again every tick, because arrest, grab
                        // or stretcher state can change while the menu is open.
                        _transportPed.Enabled = CanPedBeTransported(_transportPed.SelectedItem);
                        _transportPed.Description = _transportPed.Enabled ? PRSettingsHolder.LSettings.PatrolUnitTransportPedDescription : PRSettingsHolder.LSettings.BackupActionUnavailable;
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
        catch (Exception ex)
        {
            Logger.LogException(ex, $"{nameof(PatrolUnitSubmenu)}.cs: {nameof(ProcessMenu)}");
            BasicUI.DisplayErrorNotification();
        }
    }

    /// <summary>
    /// The seat check counts the unit's peds plus the suspect. For example, 2 officers in a 4-seat
    /// car give 3 &lt;= 4, which passes, but 4 officers give 5 &lt;= 4, which fails.
    /// </summary>
    private bool CanPedBeTransported(StoppedPed stoppedPed)
    {
        var ped = stoppedPed.Ped;
        var pedRD = stoppedPed.GetPedData();

        return
            // There should be available seats for the ped
            Reference.Peds.Count + 1 <= Reference.Vehicle.Entity.Model.NumberOfSeats
            // The stopped ped must be available
            && stoppedPed.IsAvailable()
            // Ped must be arrested
            && stoppedPed.IsArrested
            // The ped must not be selected for another transportation unit
            && !pedRD.CreatingTransportUnit
            && pedRD.AssociatedTransportUnit == null
            // Suspect must not be used for task, nor being carried or dragged
            && !PRTaskController.IsSuspectInTask(ped)
            && PedStopController.IsPedStopped(ped)
            && !PedGrabTask.IsPedInGrabTask(ped)
            && !StretcherTask.IsPedInStretcherTask(ped);
    }

    /// <summary>
    /// Reusing one marker and only changing its target avoids drawing a second arrow when the
    /// selection moves.
    /// </summary>
    private void UpdateMarker(StoppedPed stoppedPed)
    {
        if (_entityMarker == null)
        {
            _entityMarker = EntityMarker.ArrowDown(stoppedPed.Ped, Color.Yellow, false, true, PedMarkerOffset);
            _entityMarker.Draw();
        }
        else
        {
            _entityMarker.Entity = stoppedPed.Ped;
        }
    }

    private void UpdateEntities()
    {
        _transportPed.Items.Clear();

        // Without the unit's vehicle no candidates are collected, because both the distance test
        // and the seat check depend on it.
        if (Reference.Vehicle.Exists())
        {
            foreach (var stoppedPed in PedStopController.StoppedPeds.Values)
            {
                if (stoppedPed.Ped.DistanceSquared(Reference.Vehicle) < MaxSearchDistSq && CanPedBeTransported(stoppedPed))
                {
                    _transportPed.Items.Add(stoppedPed);
                }
            }
        }

        _policePeds.Clear();

        foreach (var ped in Reference.Peds)
        {
            // Non-police backup peds are skipped, so they never block the menu by being in
            // pursuit.
            if (ped is PolicePed policePed)
            {
                _policePeds.Add(policePed);
            }
        }
    }
    #endregion
}
