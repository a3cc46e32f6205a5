/*
 * Lets the player send a medic backup ped to evaluate a nearby stopped ped, and shows that medic's
 * status. OnOpen fills the scroller once with stopped peds within 75 units of the medic that pass
 * CanPedBeEvaluated. OnShow starts ProcessMenu on its own fiber, which runs each frame while the
 * submenu is visible: it refreshes the status label, locks every item while a task is active or
 * the medic is stationed, pursuing or dismissed, and otherwise keeps the scroller's enabled state
 * and description current. A single yellow arrow marker, held in _entityMarker, follows the
 * selected ped and is removed when the cursor leaves the scroller, when controls lock, or on
 * close. Activating the scroller closes the menu and runs an EvaluateSubject task on a fiber
 * registered against that suspect.
 */
using System;
using System.Drawing;
using System.Threading;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupPeds;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Settings;
using Rage;
using RAGENativeUI;
using RAGENativeUI.Elements;

namespace PolicingRedefined.Backup.Modules.Manager.PedSubmenus
{
    // -------------------------------------------- //
    // MEDIC PED SUBMENU
    // -------------------------------------------- //
    /// <summary>
    /// Represents a submenu for <see cref="MedicPed"/> for the backup manager menu.
    /// </summary>
    internal sealed class MedicPedSubmenu : BackupPedSubmenu<MedicPed>
    {
        // ---------------------------------------- //
        // CONSTANTS
        // ---------------------------------------- //
        private const float MaxSearchDistSq = 75f * 75f;

        /// <summary>
        /// Vertical offset handed to the arrow marker, so the arrow sits 0.3 units higher than it
        /// would with no offset.
        /// </summary>
        private static readonly Vector3 PedMarkerOffset = new Vector3(0, 0, 0.3f);

        // ---------------------------------------- //
        // INSTANCE VARIABLES
        // ---------------------------------------- //
        private GameFiber _processFiber;
        /// <summary>
        /// Status last written to the CurrentStatus label, so ProcessMenu rewrites the label only
        /// when Reference.Status differs from it.
        /// </summary>
        private EMedicPedStatus _lastStatus;
        /// <summary>
        /// The one marker over the selected ped, or null when none is drawn; UpdateMarker creates
        /// or retargets it and DeleteMarker clears it.
        /// </summary>
        private EntityMarker _entityMarker;

        /// <summary>
        /// Entries show the stopped ped's last name, and scrolling stays on while the item is
        /// disabled, so the player can move past a ped that can't be evaluated.
        /// </summary>
        private readonly AuroraListScrollerItem<StoppedPed> _evaluatePed =
            new AuroraListScrollerItem<StoppedPed>(
                PRSettingsHolder.LSettings.MedicalPedEvaluate,
                PRSettingsHolder.LSettings.MedicalPedEvaluateDescription)
            {
                Formatter = DelegateHelper.StoppedPedGetLastname,
                ScrollingEnabledWhenDisabled = true
            };

        // ---------------------------------------- //
        // CONSTRUCTORS
        // ---------------------------------------- //
        internal MedicPedSubmenu()
        {
            // The menu cursor and the scroller each get a handler, so the marker follows both
            // moving onto the scroller and scrolling through it.
            Submenu.OnIndexChange += Submenu_OnIndexChange;
            _evaluatePed.IndexChanged += EvaluatePed_IndexChanged;
            _evaluatePed.Activated += EvaluatePed_Activated;
        }

        // ---------------------------------------- //
        // METHODS
        // ---------------------------------------- //
        private protected override void OnOpen()
        {
            base.OnOpen();

            // In this class the ped list is built only here, so peds stopped or moved after the
            // menu opens appear only after it is opened again.
            Submenu.AddItems(CurrentStatus, _evaluatePed);
            UpdateEntities();
        }

        private protected override void OnShow()
        {
            base.OnShow();

            UpdateStatus();
            // IsEmpty short-circuits, so SelectedItem is read only when the list has entries; this
            // sets the state before the fiber's first pass.
            _evaluatePed.Enabled = !_evaluatePed.IsEmpty && CanPedBeEvaluated(_evaluatePed.SelectedItem);

            // The handle is kept so OnClose can abort the fiber; the loop also ends by itself once
            // the submenu is no longer visible.
            _processFiber = GameFiber.StartNew(ProcessMenu, "MedicPedSubmenu.ProcessMenu");
        }

        private protected override void OnClose()
        {
            base.OnClose();

            // The marker is removed on close, so the arrow does not stay drawn over the ped.
            _entityMarker?.Delete();
            _entityMarker = null;

            _processFiber.AbortSafe();
        }

        // ---------------------------------------- //
        // EVENTS
        // ---------------------------------------- //
        private void EvaluatePed_Activated(UIMenu sender, UIMenuItem selectedItem) => CreateTask(
            _evaluatePed.SelectedItem,
            () => PerformTask(new EvaluateSubject(_evaluatePed.SelectedItem)),
            nameof(EvaluatePed_Activated));

        /// <summary>
        /// The marker is shown only while the cursor is on a non-empty, enabled scroller; any other
        /// item removes it.
        /// </summary>
        private void Submenu_OnIndexChange(UIMenu sender, int newIndex)
        {
            if (_evaluatePed.Selected && !_evaluatePed.IsEmpty && _evaluatePed.Enabled)
            {
                UpdateMarker(_evaluatePed.SelectedItem);
            }
            else if(_entityMarker != null)
            {
                DeleteMarker();
            }
        }

        private void EvaluatePed_IndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
        {
            // A scroll that happens while the cursor is elsewhere or the item is disabled leaves
            // the marker as it is.
            if (!_evaluatePed.Selected || !_evaluatePed.Enabled)
            {
                return;
            }

            UpdateMarker(_evaluatePed.SelectedItem);
        }

        // ---------------------------------------- //
        // PROCESSING THREAD
        // ---------------------------------------- //
        private void ProcessMenu()
        {
            try
            {
                while (Submenu.Visible)
                {
                    if (_lastStatus != Reference.Status)
                    {
                        UpdateStatus();
                    }

                    // If we have an active task, we shouldn't be able to mess with the controls
                    if (Reference.TaskManager.IsLastTaskActive || Reference.Status is 
                            EMedicPedStatus.Stationed or 
                            EMedicPedStatus.InPursuit or 
                            EMedicPedStatus.Dismiss)
                    {
                        // The marker is removed while controls are locked, because a locked
                        // scroller can't be used to pick that ped.
                        if (_entityMarker != null)
                        {
                            DeleteMarker();
                        }

                        // Items are disabled again each frame while locked, and continue skips the
                        // scroller block below, so that block cannot enable it again.
                        ToggleAllItems(false);
                        GameFiber.Yield();
                        continue;
                    }

                    // Change/update the evaluate ped scroller Enabled and Description properties
                    if (_evaluatePed.Selected)
                    {
                        if (_evaluatePed.IsEmpty)
                        {
                            _evaluatePed.Enabled = false;
                            _evaluatePed.Description = PRSettingsHolder.LSettings.BackupPedNoEntitiesToSelect;
                        }
                        else
                        {
                            // The check is repeated each frame because the selected ped can be
                            // released, or taken by another task, while the menu is open.
                            _evaluatePed.Enabled = CanPedBeEvaluated(_evaluatePed.SelectedItem);
                            _evaluatePed.Description = _evaluatePed.Enabled ? PRSettingsHolder.LSettings.MedicalPedEvaluateDescription : PRSettingsHolder.LSettings.BackupActionUnavailable;
                        }
                    }

                    GameFiber.Yield();
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                Logger.LogException(ex, "MedicPedSubmenu.cs: ProcessMenu");
                BasicUI.DisplayErrorNotification();
            }
        }

        // ---------------------------------------- //
        // METHODS
        // ---------------------------------------- //
        private void CreateTask(Ped suspect, Action task, string source)
        {
            // The task lambda runs on this fiber after the menu closes, so the selected ped is
            // read at run time; aborts are ignored and other errors are logged and reported.
            var suspectFiber = GameFiber.StartNew(delegate
            {
                try
                {
                    Close();
                    task();
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, $"MedicPedSubmenu.cs: {source}");
                    BasicUI.DisplayErrorNotification();
                }
            }, $"MedicPedSubmenu.{source}");

            // The fiber is registered against the suspect in PRTaskController, which
            // CanPedBeEvaluated consults through IsSuspectInTask.
            PRTaskController.RegisterSuspectTask(suspect, Reference, suspectFiber);
        }

        private void PerformTask(BackupTask task)
        {
            // The medic is marked interrupted before the task starts, and the mark is cleared with
            // false only if the medic is available again after StartTask returns.
            Reference.InterruptByTask();
            Reference.TaskManager.StartTask(task, true);

            if (Reference.IsAvailable())
            {
                Reference.InterruptByTask(false);
            }
        }

        private static bool CanPedBeEvaluated(StoppedPed stoppedPed)
        {
            // A ped qualifies only if it is available, is not already in a suspect task, and
            // PedStopController still treats it as stopped.
            var stoppedPedEntity = stoppedPed.Ped;
            return stoppedPed.IsAvailable() && !PRTaskController.IsSuspectInTask(stoppedPedEntity) && PedStopController.IsPedStopped(stoppedPedEntity);
        }

        private void UpdateStatus()
        {
            _lastStatus = Reference.Status;
            CurrentStatus.RightLabel = _lastStatus.ToString();
        }

        private void UpdateMarker(StoppedPed stoppedPed)
        {
            if (_entityMarker == null)
            {
                // The marker is created and drawn only once; later selections just change its
                // Entity rather than building a new arrow.
                _entityMarker = EntityMarker.ArrowDown(stoppedPed, Color.Yellow, false, true, PedMarkerOffset);
                _entityMarker.Draw();
            }
            else
            {
                _entityMarker.Entity = stoppedPed;
            }
        }

        private void DeleteMarker()
        {
            // Delete is called without a null check, so callers test _entityMarker first.
            _entityMarker.Delete();
            _entityMarker = null;
        }

        private void UpdateEntities()
        {
            _evaluatePed.Items.Clear();
            var referenceEntity = Reference.Entity;
            var pedList = PedStopController.StoppedPeds.Values;

            foreach (var stoppedPed in pedList)
            {
                // Squared distances are compared, which avoids a square root: a ped 60 units away
                // gives 3600 < 5625 and is listed, while one 80 units away gives 6400 and is
                // skipped.
                if (stoppedPed.Ped.DistanceSquared(referenceEntity) < MaxSearchDistSq && CanPedBeEvaluated(stoppedPed))
                {
                    _evaluatePed.Items.Add(stoppedPed);
                }
            }
        }
    }
}
