/*
 * A single menu for a vehicle held by VehicleStopController. Create builds the instance and the
 * roadside/follow options. Open binds a StoppedVehicle, sets item states, and starts a watcher
 * fiber. It also shows observations and lowers a window on cars that are not buses. The watcher
 * closes the menu when the player dies, the vehicle or driver is gone, or the player is more than
 * 6 units away. Each item handler works on its own named fiber. Initiate releases the vehicle and
 * starts an on-foot traffic stop unless a pursuit is active or the driver resists. Pullover starts
 * a roadside or follow pullover, or ends an active follow. Dismiss releases the vehicle with tasks
 * kept and raises the windows.
 */
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Managers;
using PolicingRedefined.Interaction.Modules.Resistance;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using PolicingRedefined.Settings;
using Rage;
using RAGENativeUI;
using RAGENativeUI.Elements;
using ThreadAbortException = System.Threading.ThreadAbortException;

namespace PolicingRedefined.Interaction.Modules.VehicleStop;

internal sealed class VehicleStopMenu
{
    internal static VehicleStopMenu Instance { get; private set; }

    internal static AuroraMenu Menu => Instance?._menu;
    /// <summary>
    /// Both static accessors return null until Create has run.
    /// </summary>
    internal static StoppedVehicle SuspectVehicle => Instance?._suspectVehicle;

    /// <summary>
    /// 36 is 6 units squared, matched against DistanceSquared in ProcessMenu.
    /// </summary>
    private const float MaxVehDistSq = 6f * 6f;

    private GameFiber _processFiber;

    private StoppedVehicle _suspectVehicle;

    private readonly AuroraItem _initiateTrafficStop = new(PRSettingsHolder.LSettings.InitiateTrafficStop, PRSettingsHolder.LSettings.InitiateTrafficStopDescription);
    private readonly AuroraListScrollerItem<string> _askDriverToPullover = new(PRSettingsHolder.LSettings.AskDriverToPullover, PRSettingsHolder.LSettings.AskDriverToPulloverDescription);
    private readonly AuroraItem _dismiss = new("~o~" + PRSettingsHolder.LSettings.Dismiss, PRSettingsHolder.LSettings.VehicleStopDismiss);

    private readonly AuroraMenu _menu = new(PRSettingsHolder.LSettings.VehicleStopMenu);

    private VehicleStopMenu()
    {
        Logger.LogDebug("Initialized: " + nameof(VehicleStopMenu) + ".");

        _menu.AddItems(
            _initiateTrafficStop,
            _askDriverToPullover,
            _dismiss
        );

        _menu.OnMenuClose += Menu_OnMenuClose;

        _initiateTrafficStop.Activated += InitiateTrafficStop_Activated;
        _askDriverToPullover.Activated += AskDriverToPullover_Activated;
        _dismiss.Activated += Dismiss_Activated;

        _askDriverToPullover.IndexChanged += AskDriverToPullover_OnIndexChanged;
    }

    internal static void Create()
    {
        Instance = new VehicleStopMenu();
        // Index 0 is roadside and index 1 is follow; the handlers and descriptions test for Index
        // == 1.
        Instance._askDriverToPullover.SetItems(
            PRSettingsHolder.LSettings.PulloverRoadside,
            PRSettingsHolder.LSettings.PedCommandFollow
        );
    }

    internal void Open(StoppedVehicle stoppedVehicle)
    {
        // When the requirements fail, the previous vehicle stays bound and no fiber starts.
        if (!BasicUI.MenuRequirements()) return;

        _suspectVehicle = stoppedVehicle;

        _menu.Open();
        // Runs after _suspectVehicle is assigned, because every item state reads it.
        SetMenuItemsState();

        _processFiber = GameFiber.StartNew(ProcessMenu);

        ObservationManager.DisplayObservation(_suspectVehicle);

        if (_suspectVehicle.IsCar &&	// Vehicle should be a car
            !_suspectVehicle.Model.IsBus)		// Vehicle should not be a bus
        {
            _suspectVehicle.Vehicle.RollDownWindowBasedOfPlayerSide();
        }
    }

    internal void Close()
    {
        _menu.Close();
        _processFiber.AbortSafe();
    }

    private void InitiateTrafficStop_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        // The work runs on a separate named fiber with its own exception handling, so a failure is
        // logged and shown instead of reaching the menu callback.
        GameFiber.StartNew(delegate
        {
            try
            {
                // Checked before Close, so the menu stays open and only a notification appears.
                if (PursuitHelper.IsPursuitActive)
                {
                    BasicUI.DisplayNotification("~b~" + PRSettingsHolder.LSettings.VehicleStopMenu, PRSettingsHolder.LSettings.InitiateTrafficStopPursuitBlock);
                    return;
                }

                Close();

                // If the driver resists, the vehicle stays stopped and no traffic stop is created.
                if (ResistanceController.TryResisting(_suspectVehicle.Driver)) return;

                // Dismiss false keeps the vehicle and occupants persistent for the on-foot stop
                // created next.
                VehicleStopController.ReleaseStoppedVehicle(_suspectVehicle, false);
                
                OnFootTrafficStopController.Create(_suspectVehicle.Vehicle);

                BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.InitiateTrafficStopResult);
            }
            catch (ThreadAbortException)
            {
                //Ignore
            }
            catch(System.Exception ex)
            {
                Logger.LogException(ex, "TrafficStopMenu.cs: AskDriverToTurnOffEngine_Activated");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(VehicleStopMenu)}.{nameof(InitiateTrafficStop_Activated)}");
    }
    
    private void AskDriverToPullover_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(delegate
        {
            try
            {
                if (_suspectVehicle.IsPullingOver)
                {
                    // While a pullover is running, activating the item only ends a follow task; a
                    // roadside pullover is left alone and the menu stays open.
                    if (_suspectVehicle.PulloverTask.Value.Type != StoppedVehicle.EVehiclePulloverTaskType.Follow) return;

                    _suspectVehicle.EndPulloverFollow();
                    return;
                }

                Close();

                if (ResistanceController.TryResisting(_suspectVehicle.Driver)) return;

                // Index 1, the follow option, passes true.
                _suspectVehicle.Pullover(_askDriverToPullover.Index == 1);
            }
            catch (ThreadAbortException)
            {
                //Ignore
            }
            catch(System.Exception ex)
            {
                Logger.LogException(ex, $"TrafficStopMenu.cs: {nameof(AskDriverToPullover_Activated)}");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(VehicleStopMenu)}.{nameof(AskDriverToPullover_Activated)}");
    }

    private void Dismiss_Activated(UIMenu sender, UIMenuItem selectedItem)
    {
        GameFiber.StartNew(delegate
        {
            try
            {
                Close();

                BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.VehicleDismissResult);
                // KeepTasks is set so the occupants keep their current tasks once persistence is
                // dropped.
                VehicleStopController.ReleaseStoppedVehicle(_suspectVehicle, keepTasks: true);
                
                if (_suspectVehicle.IsCar &&	// Vehicle should be a car
                    !_suspectVehicle.Model.IsBus)		// Vehicle should not be a bus
                {
                    // Raises windows 0 and 1 again, using the same car and non-bus check as the
                    // roll-down in Open.
                    _suspectVehicle.Vehicle.RollWindow(0, false);
                    _suspectVehicle.Vehicle.RollWindow(1, false);
                }
            }
            catch (ThreadAbortException)
            {
                //Ignore
            }
            catch(System.Exception ex)
            {
                Logger.LogException(ex, $"TrafficStopMenu.cs: {nameof(Dismiss_Activated)}");
                BasicUI.DisplayErrorNotification();
            }
        }, $"{nameof(VehicleStopMenu)}.{nameof(Dismiss_Activated)}");
    }

    private void AskDriverToPullover_OnIndexChanged(UIMenuScrollerItem sender, int oldIndex, int newIndex)
    {
        // Uses the same description choice as SetMenuItemsState, so scrolling updates the text
        // right away.
        _askDriverToPullover.Description = _askDriverToPullover.Index == 1 ? PRSettingsHolder.LSettings.AskDriverToFollowDescription : PRSettingsHolder.LSettings.AskDriverToPulloverDescription;
    }

    internal void SetMenuItemsState()
    {
        // Dismiss is disabled while pulling over and then loses the orange colour prefix.
        _dismiss.Enabled = !_suspectVehicle.IsPullingOver;
        _dismiss.Text = (_dismiss.Enabled ? "~o~" : "") + PRSettingsHolder.LSettings.Dismiss;

        // A running pullover takes priority over an existing on-foot stop when choosing the
        // disabled reason.
        if (_suspectVehicle.IsPullingOver)
        {
            _initiateTrafficStop.Enabled = false;
            _initiateTrafficStop.Description = PRSettingsHolder.LSettings.InitiateTrafficStopDescriptionStopPulloverTask;
        }
        else if (OnFootTrafficStopController.Current != null)
        {
            _initiateTrafficStop.Enabled = false;
            _initiateTrafficStop.Description = PRSettingsHolder.LSettings.InitiateTrafficStopDescriptionUnavailable;
        }
        else
        {
            _initiateTrafficStop.Enabled = true;
            _initiateTrafficStop.Description = PRSettingsHolder.LSettings.InitiateTrafficStopDescription;
        }

        if (!_suspectVehicle.IsPullingOver)
        {
            _askDriverToPullover.Enabled = true;
            _askDriverToPullover.ScrollingEnabled = true;
	
            _askDriverToPullover.Text = PRSettingsHolder.LSettings.AskDriverToPullover;
            _askDriverToPullover.Description = _askDriverToPullover.Index == 1 ? PRSettingsHolder.LSettings.AskDriverToFollowDescription : PRSettingsHolder.LSettings.AskDriverToPulloverDescription;
        }
        else if (_suspectVehicle.PulloverTask.Value.Type != StoppedVehicle.EVehiclePulloverTaskType.Follow)
        {
            _askDriverToPullover.Enabled = false;
            _askDriverToPullover.ScrollingEnabled = false;
        }
        else
        {
            // During a follow, the item stays enabled as a stop-following action, with scrolling
            // locked.
            _askDriverToPullover.Enabled = true;
            _askDriverToPullover.ScrollingEnabled = false;
        
            _askDriverToPullover.Text = PRSettingsHolder.LSettings.AskDriverToStopFollowing;
            _askDriverToPullover.Description = PRSettingsHolder.LSettings.AskDriverToStopFollowingDescription;
        }
    }

    private void Menu_OnMenuClose(UIMenu sender)
    {
        // A menu closed by the user also aborts the watcher fiber through Close.
        Close();
    }

    private void ProcessMenu()
    {
        try
        {
            while(_menu.Visible)
            {
                // These checks run every frame while the menu is visible; either exit closes it.
                if(Helper.IsMainPlayerDead || !_suspectVehicle.Exists() || _suspectVehicle.IsDriverAvailable == false)
                {
                    Close();
                    break;
                }

                if(Helper.MainPlayer.DistanceSquared(_suspectVehicle.Position) > MaxVehDistSq)
                {
                    Close();
                    break;
                }

                GameFiber.Yield();
            }
        }
        catch (ThreadAbortException)
        {
            //Ignore
        }
        catch(System.Exception ex)
        {
            Logger.LogException(ex, $"{nameof(VehicleStopMenu)}.cs: {nameof(ProcessMenu)}");
            BasicUI.DisplayErrorNotification();
        }
    }
}
