/*
 * Runs the action menu for a partner police ped, built on the base police ped submenu. On open it
 * adds one enter/exit vehicle scroller, chosen by whether the partner or the player is in a
 * vehicle, and then a dismiss item. ExtraProcess keeps the scroller's mode in step with the
 * current situation. It records the mode in _enterExitVehicleState: 0 means exit, 1 means enter
 * and -1 means neither. When the menu layout has to change, it closes and reopens the menu so that
 * OnOpen rebuilds it. Both item handlers do their work on a new GameFiber so that task waits don't
 * block the menu.
 */
using System;
using System.Threading;
using Rage;
using RAGENativeUI;
using RAGENativeUI.Elements;
using PolicingRedefined.Settings;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks;
using PolicingRedefined.Backup.Entities.BackupUnits;

namespace PolicingRedefined.Backup.Modules.Manager.PedSubmenus
{
    internal sealed class PartnerPolicePedSubmenu : PolicePedSubmenu
    {
        /// <summary>
        /// Stopping distance handed to GoToEntityOnFoot when the partner walks up to the player's
        /// vehicle.
        /// </summary>
        private const float VehOffset = 4.5f;
        /// <summary>
        /// Squared distance, so the partner walks first only when more than 10 units from the
        /// vehicle.
        /// </summary>
        private const float VehDistSq = 100f;

        private readonly AuroraListScrollerItem<int> _enterExitVehicle = new AuroraListScrollerItem<int>(PRSettingsHolder.LSettings.PartnerExitVehicle, PRSettingsHolder.LSettings.PartnerExitVehicleDescription);
        private readonly AuroraItem _dismiss = new AuroraItem($"~o~{PRSettingsHolder.LSettings.Dismiss}", PRSettingsHolder.LSettings.PartnerDismissDescription);

        /// <summary>
        /// Mode of the scroller. ExtraProcess compares against it to rebuild the item only when the
        /// mode actually changes.
        /// </summary>
        private int _enterExitVehicleState = -1;

        internal PartnerPolicePedSubmenu()
        {
            // The dismiss item is registered with the base class's ExclusiveItems list as well as
            // being added to the menu in OnOpen.
            ExclusiveItems.Add(_dismiss);
            _enterExitVehicle.Activated += EnterExitVehicle_Activated;
            _dismiss.Activated += Dismiss_Activated;
        }

        private protected override void OnOpen()
        {
            base.OnOpen();
            // The partner's own vehicle is checked first, so exit wins even when the player is
            // also in a vehicle.
            if (Reference.CurrentVehicle)
            {
                Submenu.AddItem(_enterExitVehicle);
                MakeExitVehicleItem(); // exit the partner's vehicle item is always enabled
            }
            else if (Helper.CurrentPlayerVehicle)
            {
                Submenu.AddItem(_enterExitVehicle);
                MakeEnterVehicleItem(); // enter a player's current vehicle item is always enabled
            }
            else
            {
                // With no scroller in the menu, the state is reset so the next vehicle change
                // counts as a mode change.
                _enterExitVehicleState = -1; // enter/exit vehicle not available, just reset this back to default
            }
            Submenu.AddItem(_dismiss);
        }

        private void EnterExitVehicle_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            // Leaving and entering wait on tasks, so the work runs off the menu's fiber.
            GameFiber.StartNew(() =>
            {
                try
                {
                    // State -1 matches no case, so activation does nothing then.
                    switch (_enterExitVehicleState)
                    {
                        case 0: // exit from vehicle
                            if (!Reference.CurrentVehicle)
                            {
                                return;
                            }
                            // The true/false InterruptByTask calls bracket the task. They are set
                            // back once the partner has left the vehicle or the 7000 ms wait has
                            // ended.
                            Reference.InterruptByTask(true);
                            Reference.ForcePartnerIntoVehicleDuringPursuit(false);
                            Reference.Entity.Tasks.LeaveVehicle(LeaveVehicleFlags.None).WaitForCompletion(7000);
                            Reference.InterruptByTask(false);
                            break;
                        case 1: // enter a player's current vehicle
                            var veh = Helper.CurrentPlayerVehicle;
                            if (!veh)
                            {
                                BasicUI.DisplayNotification($"~y~{PRSettingsHolder.LSettings.Partner}", PRSettingsHolder.LSettings.PartnerEnterNoPlayerVehicle, false);
                                break;
                            }
                            // The selected value is a seat index taken from the list built by
                            // GetFreePassengerSeats.
                            int seatIndex = _enterExitVehicle.SelectedItem;
                            // The seat is checked again, because it may have been taken since the
                            // list was built.
                            if (!NativeFunctions.IsVehicleSeatFree(veh, seatIndex, true))
                            {
                                BasicUI.DisplayNotification($"~y~{PRSettingsHolder.LSettings.Partner}", PRSettingsHolder.LSettings.PartnerEnterSeatUnavailable, false);
                                break;
                            }
                            Reference.InterruptByTask(true);
                            Reference.TaskManager.Clear(true, true);
                            if (Reference.DistanceSquared(veh) > VehDistSq)
                            {
                                Reference.TaskManager.StartTask(new GoToEntityOnFoot(veh, VehOffset, 1f), true, -1);
                                // If the walk failed, the interrupt flag is released and the
                                // handler quits without a notification.
                                if (Reference.TaskManager.HasLastTaskFailed)
                                {
                                    Reference.InterruptByTask(false);
                                    return;
                                }
                                // swapped to a different vehicle while walking, or the player's vehicle seat is no longer available.
                                var veh2 = Helper.CurrentPlayerVehicle;
                                // The partner only boards the same vehicle the player was in when
                                // the order was given.
                                if (veh != veh2 || !veh2)
                                {
                                    Reference.InterruptByTask(false);
                                    BasicUI.DisplayNotification($"~y~{PRSettingsHolder.LSettings.Partner}", PRSettingsHolder.LSettings.PartnerEnterNoPlayerVehicle, false);
                                    return;
                                }
                                veh = veh2;
                                // The seat may have been filled during the walk.
                                if (!veh.IsSeatFree(seatIndex))
                                {
                                    Reference.InterruptByTask(false);
                                    BasicUI.DisplayNotification($"~y~{PRSettingsHolder.LSettings.Partner}", PRSettingsHolder.LSettings.PartnerEnterSeatUnavailable, false);
                                    return;
                                }
                            }
                            // Boarding goes ahead only when this call returns true.
                            if (!Reference.ForcePartnerIntoVehicleDuringPursuit(true))
                            {
                                return;
                            }
                            // During a pursuit the partner boards at 1.8 times normal speed.
                            float speedMult = PursuitHelper.IsPursuitActive ? 1.8f : 1f;
                            // The partner has up to 30000 ms to enter the chosen seat.
                            Reference.Entity.TaskEnterVehicleSafe(veh, 30000, seatIndex, speedMult).WaitForCompletion();
                            Reference.InterruptByTask(false);
                            break;
                    }
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "PartnerPolicePedSubmenu.cs: EnterExitVehicle_Activated");
                    BasicUI.DisplayErrorNotification();
                }
            }, "PartnerPolicePedSubmenu.EnterExitVehicle_Activated");
        }

        private void Dismiss_Activated(UIMenu sender, UIMenuItem selectedItem)
        {
            GameFiber.StartNew(() =>
            {
                try
                {
                    // The menu is closed before the partner is dismissed. The help message puts
                    // the menu subtitle into the localized format string.
                    Close();
                    BasicUI.DisplayHelpMessage(string.Format(PRSettingsHolder.LSettings.PartnerDismissed, Submenu.SubtitleText));
                    PartnerUnit.Dismiss(Reference);
                }
                catch (ThreadAbortException) { }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "PartnerPolicePedSubmenu.cs: Dismiss_Activated");
                    BasicUI.DisplayErrorNotification();
                }
            }, "PartnerPolicePedSubmenu.Dismiss_Activated");
        }

        /// <summary>
        /// Switches the scroller between exit and enter as the partner's or player's vehicle state
        /// changes. It does nothing while the mode still matches, so the seat list isn't rebuilt
        /// each time.
        /// </summary>
        private protected override void ExtraProcess()
        {
            if (Reference.CurrentVehicle)
            {
                if (_enterExitVehicleState != 0)
                {
                    MakeExitVehicleItem();
                }
            }
            else if (Helper.CurrentPlayerVehicle)
            {
                if (_enterExitVehicleState != 1)
                {
                    MakeEnterVehicleItem();
                }
            }
            else if (_enterExitVehicle.Parent != null) // neither the cop's or player's vehicle is available, hide this menu
            {
                Close();
                Open(Reference, Submenu.SubtitleText);
            }
        }

        private void MakeExitVehicleItem()
        {
            // A null Parent means the scroller isn't in the menu yet. For example, the menu is
            // opened on foot and then a vehicle appears. Reopening makes OnOpen add the scroller
            // and call this method again, this time with Parent set.
            if (_enterExitVehicle.Parent == null)
            {
                Close();
                Open(Reference, Submenu.SubtitleText);
                return;
            }
            _enterExitVehicle.Text = PRSettingsHolder.LSettings.PartnerExitVehicle;
            _enterExitVehicle.Description = PRSettingsHolder.LSettings.PartnerExitVehicleDescription;
            // Exiting needs no seat choice, so the list is emptied and scrolling is turned off.
            _enterExitVehicle.Items.Clear();
            _enterExitVehicle.ScrollingEnabled = false;
            _enterExitVehicle.Enabled = true;
            _enterExitVehicleState = 0;
        }

        private void MakeEnterVehicleItem()
        {
            if (_enterExitVehicle.Parent == null)
            {
                Close();
                Open(Reference, Submenu.SubtitleText);
                return;
            }
            _enterExitVehicle.Text = PRSettingsHolder.LSettings.PartnerEnterVehicle;
            _enterExitVehicle.Description = PRSettingsHolder.LSettings.PartnerEnterVehicleDescription;
            // The seat list is filled from the player's current vehicle.
            GetFreePassengerSeats(Helper.CurrentPlayerVehicle);
            _enterExitVehicle.Enabled = true;
            _enterExitVehicleState = 1;
        }

        private void GetFreePassengerSeats(Vehicle vehicle)
        {
            _enterExitVehicle.Items.Clear();
            // Passenger seats are indexed from 0 to PassengerCapacity - 1. With a capacity of 3
            // and seat 1 taken, the list holds 0 and 2.
            for (int i = 0; i < vehicle.PassengerCapacity; i++)
            {
                if (NativeFunctions.IsVehicleSeatFree(vehicle, i, true))
                {
                    _enterExitVehicle.Items.Add(i);
                }
            }
            // With no free passenger seat, scrolling is turned off but the item stays enabled.
            _enterExitVehicle.ScrollingEnabled = !_enterExitVehicle.IsEmpty;
        }
    }
}
