/*
 * Runs one game fiber per duty shift that polls key bindings every tick and sends each press to
 * menus, ped and vehicle stops, backup control or gameplay shortcuts. Process checks input in a
 * fixed priority: pause or death first, then open menus, panic and group backup, the interaction
 * key, the manager key hold, the dispatch menu and finally the shortcuts. Hold-to-confirm actions
 * store a start timestamp in a static field and show a timer bar until the hold time is reached,
 * and -1 means no hold is running. Fast dispatch runs on a second fiber that lives only while
 * dispatched units are recorded, and it shares the dispatched-unit collections with
 * AddDispatchedUnit and RemoveDispatchedUnit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Backup;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Backup.Entities.BackupTasks;
using PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupPedTasks.K9Tasks;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;
using PolicingRedefined.Backup.Modules.Dispatch;
using PolicingRedefined.Backup.Modules.Manager;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Tasks;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Managers;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.UI.Aurora;
using PolicingRedefined.Interaction.Modules.General;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Interaction.Modules.VehicleStop;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using PolicingRedefined.Interaction.Modules.Resistance;
using PolicingRedefined.Settings;
using RAGENativeUI.PauseMenu;
using Rage;
using Timer = PolicingRedefined.Engine.Entities.Timer;


namespace PolicingRedefined.Engine.Core;

internal static class InputController
{
    #region Variables
    /// <summary>
    /// Time of the last interaction press that opened nothing, or -1 before the first one. The next
    /// press checks it against DoublePressDelay to decide whether to stop a ped or vehicle.
    /// </summary>
    private static long _lastPressedInteraction = -1;
    /// <summary>
    /// Start time of the current manager-key hold, or -1 when no hold is running. Process reads it
    /// after the key is released to tell a short press from a long one.
    /// </summary>
    private static long _lastPressedBackup = -1;
    /// <summary>
    /// Start time of the current dismiss-all hold, or -1 when the key is not held.
    /// </summary>
    private static long _lastPressedDismissUnits = -1;
    /// <summary>
    /// Time the sprint multiplier was last raised, or -1 when no speed boost is active.
    /// </summary>
    private static long _speedBoostActiveSince = -1;

    /// <summary>
    /// Window in milliseconds for a second interaction press to count as a double press.
    /// </summary>
    private const int DoublePressDelay = 700;

    /// <summary>
    /// Labels come from the language settings, with a fixed fallback text when those settings are
    /// not loaded.
    /// </summary>
    private static readonly AuroraTimerBar FastDispatchBar = new(PRSettingsHolder.LSettings?.FastDispatchBar ?? "Fast Dispatch");
    private static readonly AuroraTimerBar DismissAllUnitsBar = new(PRSettingsHolder.LSettings?.DismissUnitsBar ?? "Dismiss Units");
    private static readonly AuroraTimerBar OpenPedSubmenuBar = new(PRSettingsHolder.LSettings?.PedSubmenuBar ?? "Ped Submenu");

    /// <summary>
    /// Squared distances, so 16 means a 4 m radius without taking a square root.
    /// </summary>
    private const float StoppedVehMenuDistSq = 16f;
    private const float TrafficStopMenuDistSq = 16f;

    /// <summary>
    /// Hold durations in milliseconds, compared against the time since the first frame of the hold.
    /// </summary>
    private const int FastDispatchHold = 1500;
    private const int DismissAllUnitsHold = 1700;
    private const int OpenPedSubmenuHold = 600;

    /// <summary>
    /// Keeps units in the order they were dispatched, so ExecuteFastDispatch can walk them in a set
    /// order. AddDispatchedUnit and RemoveDispatchedUnit keep it in step with DispatchedUnits.
    /// </summary>
    private static readonly List<BackupUnit> DispatchedUnitsOrdered = [];
    /// <summary>
    /// Maps each dispatched unit to its destination, whether it should park at the road side, and
    /// its dispatch type.
    /// </summary>
    private static readonly Dictionary<BackupUnit, Tuple<Tuple<Vector3, bool>, EDispatchType>> DispatchedUnits = [];
    /// <summary>
    /// Raises the K9 target arrow 0.3 above the marked ped.
    /// </summary>
    private static readonly Vector3 K9MarkerOffset = new(0f, 0f, 0.3f);

    private static GameFiber _process;

    /// <summary>
    /// Milliseconds after which a K9 target marker can be dropped when the quick action is pressed
    /// without aiming at an entity.
    /// </summary>
    private const int TargetMarkerTime = 5000;
    private static readonly Timer K9TargetTimer = new();
    private static EntityMarker _k9TargetMarker;
    #endregion

    #region Initialize & End
    /// <summary>
    /// Must be called before input is handled, because the polling loop lives only in this fiber.
    /// </summary>
    internal static void Initialize()
    {
        Logger.LogDebug("Initialized: InputController.");
        _process = GameFiber.StartNew(Process, "InputController");
    }

    internal static void End()
    {
        Logger.LogDebug("End: InputController.");
        // Puts the sprint multiplier back to normal so an active speed boost does not carry over
        // after going off duty.
        NativeFunctions.SetRunSprintMultiplierForPlayer(Game.LocalPlayer, 1f);
        _process.AbortSafe();
    }
    #endregion

    #region Main Process
    private static void Process()
    {
        try
        {
            // The loop ends on its own when the player goes off duty.
            while (EntryPoint.IsOnDuty)
            {
                // Yields first so every pass, including the ones skipped by continue, gives the
                // game one tick.
                GameFiber.Yield();

                if (Game.IsPaused
                    || NativeFunctions.IsPauseMenuActive()
                    || TabView.IsAnyPauseMenuVisible
                    || Helper.IsMainPlayerDead)
                {
                    // An active boost is cancelled while paused or dead instead of running on
                    // through the pause.
                    if (_speedBoostActiveSince != -1)
                        ResetSprintBoost();

                    continue;
                }

                // The boost expires after SpeedBoostDuration seconds. For example, a setting of 10
                // ends it once more than 10000 ms have passed since it started.
                if (_speedBoostActiveSince != -1 &&
                    Helper.CurrentMillis() - _speedBoostActiveSince > PRSettingsHolder.ISettings.SpeedBoostDuration * 1000)
                {
                    ResetSprintBoost();
                }

                // While any menu is visible, all other input is ignored. The only exception is the
                // dispatch menu key, which closes the dispatch menu, so that key toggles the menu
                // together with the Open call further down.
                if (RAGENativeUI.UIMenu.IsAnyMenuVisible)
                {
                    if (!PRSettingsHolder.BSettings.IsOpenDispatchMenuPressed() || !DispatchMenu.IsOpen)
                        continue;

                    DispatchMenu.Instance.Close();
                }
                else if (PRSettingsHolder.BSettings.IsPanicButtonPressed())
                {
                    DispatchController.DispatchPanicBackupToPosition(true);
                }
                else if (PRSettingsHolder.BSettings.IsGroupBackupPressed())
                {
                    DispatchController.DispatchGroupBackupToPosition();
                }
                else
                {
                    // Menus need no blocking flag, no free aiming and no grab or drag task.
                    // Actions also need the player not to be ragdolled.
                    bool metMenuRequirements = MetMenuRequirements;
                    bool canPerformAction = metMenuRequirements && !Helper.MainPlayer.IsRagdoll;

                    if (PRSettingsHolder.ISettings.IsOpenMiscMenuPressed() && canPerformAction)
                    {
                        GeneralMenu.Instance.Open();
                        continue;
                    }
                    else if (PRSettingsHolder.ISettings.IsOpenMenuPressed() && canPerformAction && !Helper.MainPlayer.IsInAnyVehicle(false) && ProcessInteraction())
                    {
                        // Only a handled interaction skips the rest of the pass. If nothing was
                        // opened, backup and shortcut handling still run in the same tick.
                        continue;
                    }
                    else if (PRSettingsHolder.BSettings.IsOpenManagerMenuPressedRightNow())
                    {
                        // The manager key is tracked while held. If the player cannot act, the
                        // hold is cancelled and its bar removed.
                        if (!canPerformAction)
                        {
                            StopPedSubmenuBar();
                            continue;
                        }

                        // While the hold is shorter than OpenPedSubmenuHold the pass ends here.
                        // Once the hold reaches it, control falls through and ProcessBackup gets a
                        // long press.
                        if (!UpdatePedSubmenuBar())
                            continue;
                    }

                    // Reached either when a hold hits its threshold or on the first tick after the
                    // key is released. For example, releasing after 300 ms gives a short press,
                    // which opens the manager menu.
                    if (_lastPressedBackup != -1)
                    {
                        if (!canPerformAction)
                            StopPedSubmenuBar();
                        else
                            ProcessBackup(Helper.CurrentMillis() - _lastPressedBackup >= OpenPedSubmenuHold);
                    }
                    else if (PRSettingsHolder.BSettings.IsOpenDispatchMenuPressed() && metMenuRequirements)
                    {
                        DispatchMenu.Instance.Open();
                    }
                    else if (!Helper.BlockShortcuts)
                    {
                        // Shortcuts run only when nothing above consumed the tick and shortcuts
                        // are not blocked.
                        ProcessShortcuts();
                    }
                }
            }
        }
        catch (ThreadAbortException) { }
        catch (Exception ex)
        {
            // Any other exception is logged and ends the loop, so input handling stops until
            // Initialize starts a new fiber.
            Logger.LogException(ex, nameof(InputController) + ".cs: Process");
            BasicUI.DisplayErrorNotification();
        }
    }
    #endregion

    #region Interaction
    /// <summary>
    /// Returns true when the press was handled, so Process skips the rest of the tick. Checks run
    /// in order: stopped ped, active traffic stop, ped in a stopped vehicle within 4 m, then
    /// double-press detection for a new ped or vehicle stop.
    /// </summary>
    private static bool ProcessInteraction()
    {
        if (!EntityChoosingHelper.GetNearestPedPlayerIsFacing(out Ped ped, false))
        {
            // The press is still timestamped, so a press at a ped within DoublePressDelay
            // afterwards counts as the second press of a double press.
            _lastPressedInteraction = Helper.CurrentMillis();
            return false;
        }

        if (PedStopController.IsPedStopped(ped))
        {
            StoppedPed stoppedPed = PedStopController.AsStoppedPed(ped);

            // The menu is held back until the ped has finished clearing its scenario task, and the
            // press is still consumed.
            if (stoppedPed.IsClearingScenarioTask)
            {
                Logger.LogWarn($"{nameof(InputController)}: Stopped ped ({stoppedPed}) has to clear scenario task first.");
                BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.StoppedPedWaitLeaveTask);
                return true;
            }

            // The ped is turned toward the player only when it is idle: it has no action task, the
            // checked native task is not active, it is not leaning on a vehicle and it is not in a
            // vehicle.
            if (stoppedPed.ActiveActionTask == null && !NativeFunctions.GetIsTaskActive(stoppedPed.Ped, 225) && !stoppedPed.LeanVeh.IsLeaning && !stoppedPed.Ped.IsInAnyVehicle(true))
                NativeFunctions.TaskTurnToFaceEntity(stoppedPed.Ped, Helper.MainPlayer, FastDispatchHold);
            
            Logger.LogDebug($"{nameof(InputController)}: Opened Ped Stop Menu.");
            PedStopMenu.Instance.Open(stoppedPed);
            return true;
        }

        // An active traffic stop takes priority over stopping the faced ped again.
        if (HandleTrafficStop())
            return true;

        // Null when the ped is on foot or its vehicle is not a stopped vehicle.
        StoppedVehicle stoppedVeh = ped.CurrentVehicle?.AsStoppedVehicle();

        if (stoppedVeh.Exists() && stoppedVeh.DistanceSquared(Helper.MainPlayer) < StoppedVehMenuDistSq)
        {
            Logger.LogDebug($"{nameof(InputController)}: Opened Vehicle Stop Menu.");
            VehicleStopMenu.Instance.Open(stoppedVeh);
            return true;
        }

        // The first press only arms the double press.
        if (_lastPressedInteraction == -1)
        {
            _lastPressedInteraction = Helper.CurrentMillis();
            return false;
        }

        // For example, a first press at 1000 ms and a second at 1500 ms gives 500 < 700, so a stop
        // starts. A second press at 1800 ms gives 800, falls through and re-arms the timer
        // instead.
        if (Helper.CurrentMillis() - _lastPressedInteraction < DoublePressDelay)
        {
            // Tries a vehicle stop only for a slow (speed under 4), non-police vehicle.
            if (ped.CurrentVehicle.Exists() && ped.Speed < 4f && !ped.CurrentVehicle.Model.IsLawEnforcementVehicle)
            {
                Vehicle vehicle = ped.CurrentVehicle;
                Ped driver = vehicle.Driver;

                // The driver must be available, must not be backup or an LSPDFR cop, no pursuit
                // may be running, and the vehicle must be stoppable.
                if (driver.IsAvailable()
                    && !BackupController.IsPedBackupPed(driver)
                    && !driver.IsPedALspdfrCop()
                    && !PursuitHelper.IsPursuitActive
                    && VehicleStopController.CanVehicleBeStopped(vehicle))
                {
                    // The press is consumed even when the limit blocks the stop, so it does not
                    // fall through to a ped stop.
                    if (VehicleStopController.MaxStoppedVehiclesReached)
                    {
                        Logger.LogWarn($"{nameof(InputController)}: Maximum for stopped vehicles has been reached ({VehicleStopController.MaxStoppedVehicles}).");
                        BasicUI.DisplayFailSubtitle(string.Format(PRSettingsHolder.LSettings.MaxStoppedVehiclesReached, VehicleStopController.MaxStoppedVehicles));
                        return true;
                    }

                    StoppedVehicle vehicleStop = VehicleStopController.StopVehicle(vehicle);
                    VehicleStopMenu.Instance.Open(vehicleStop);

                    Logger.LogDebug($"{nameof(InputController)}: Stopped vehicle: ({vehicleStop.Model.Name}).");
                    return true;
                }

                // When the vehicle cannot be stopped and the ped limit is already reached, the
                // press is consumed without a message.
                if (PedStopController.MaxStoppedPedsReached)
                    return true;

                // The nearest available occupant is stopped in place of the faced ped. If none is
                // available, the faced ped is kept.
                ped = vehicle.GetVehicleOccupants().GetByShortestDistanceTo(Helper.MainPlayer, DelegateHelper.IsOccupantAvailable)?.Ped ?? ped;
            }

            if (PedStopController.MaxStoppedPedsReached)
            {
                Logger.LogWarn($"{nameof(InputController)}: Maximum for stopped peds has been reached ({PedStopController.MaxStoppedPeds}).");
                BasicUI.DisplayFailSubtitle(string.Format(PRSettingsHolder.LSettings.MaxStoppedPedsReached, PedStopController.MaxStoppedPeds));
                return true;
            }

            // The stop runs on its own fiber, so this method returns true at once while the
            // resistance check and the stop carry on.
            GameFiber.StartNew(() =>
            {
                // A ped that resists is never stopped, and no menu opens.
                if (ResistanceController.TryResisting(ped, false))
                    return;

                StoppedPed stoppedPed = PedStopController.StopPed(ped, true);

                Logger.LogDebug($"{nameof(InputController)}: Stopped ped: {stoppedPed}.");

                NativeFunctions.TaskTurnToFaceEntity(ped, Helper.MainPlayer, FastDispatchHold);

                // Skips opening the menu when the ped stop menu is already visible.
                if (!PedStopMenu.Menu.Visible)
                    PedStopMenu.Instance.Open(stoppedPed);
            }, $"{nameof(InputController)}: InitiatePedStop [{ped.Model.Name}]");

            return true;
        }

        // A second press outside the window starts a new double-press window.
        _lastPressedInteraction = Helper.CurrentMillis();
        return false;
    }
    #endregion

    #region Backup
    /// <summary>
    /// A short press always opens the backup manager menu. A long press opens the submenu for the
    /// faced backup ped, otherwise the K9 partner submenu when that partner is available, and falls
    /// back to the manager menu in every other case.
    /// </summary>
    private static void ProcessBackup(bool longPress)
    {
        // Resets the hold timestamp first, so the next Process tick does not call this method
        // again.
        StopPedSubmenuBar();

        if (!longPress)
        {
            BackupManagerMenu.Instance.Open();
            return;
        }
        if (!EntityChoosingHelper.GetNearestBackupPedPlayerIsFacing(out Ped ped))
        {
            if (BackupPedExtensions.IsAvailableSimple(PartnerUnit.K9Partner))
            {
                BackupPedSubmenu.PartnerK9Instance.Open(PartnerUnit.K9Partner, PRSettingsHolder.LSettings.K9);
                return;
            }

            BackupManagerMenu.Instance.Open();
            return;
        }

        var backupPed = BackupController.AsBackupPed(ped);

        // K9 dogs get the manager menu instead of the ped submenu.
        if (backupPed is K9Dog)
        {
            BackupManagerMenu.Instance.Open();
            return;
        }

        BackupPedSubmenu.Select(BackupController.AsBackupPed(ped));
    }
    #endregion

    #region Shortcuts
    /// <summary>
    /// Checks shortcuts in a fixed priority and returns after the first one that acts. Speed boost,
    /// grab, search, tackle and spikes need the player on foot and not ragdolled, and all except
    /// speed boost also need no grab or drag task running. K9, partner, pursuit, felony stop and
    /// dismiss-all shortcuts follow.
    /// </summary>
    private static void ProcessShortcuts()
    {
        bool notRagdolled = !Helper.MainPlayer.IsRagdoll;
        bool noPlayerVehicle = !Helper.MainPlayer.IsInAnyVehicle(true);

        bool noGrabInstanceInProgress = PedGrabTask.PlayerInstance == null && DragDeadPedTask.PlayerInstance == null;

        // Every press restarts the boost duration, because the start time is overwritten.
        if (PRSettingsHolder.ISettings.IsSpeedBoostPressed() && notRagdolled && noPlayerVehicle)
        {
            NativeFunctions.SetRunSprintMultiplierForPlayer(Game.LocalPlayer, SpeedBoost);

            _speedBoostActiveSince = Helper.CurrentMillis();
            return;
        }
        else if (notRagdolled && noPlayerVehicle && noGrabInstanceInProgress)
        {
            if (PRSettingsHolder.ISettings.IsGrabPressed())
            {
                // Only peds within 3 m can be grabbed.
                if (!EntityChoosingHelper.GetNearestGrabablePed(out Ped ped, 3f))
                    return;

                // Arrested peds are grabbed straight away. Anyone else may resist, and then the
                // grab is skipped.
                if (!PedStopController.IsPedArrested(ped) && ResistanceController.TryResisting(ped, false))
                    return;

                // Storing the task in PlayerInstance blocks menus and further grab-dependent
                // shortcuts until that field is null again.
                PedGrabTask.PlayerInstance = new(Helper.MainPlayer, ped);
                PedGrabTask.PlayerInstance.Start();
                return;
            }

            // Peds are searched within 5 m and empty vehicles within 4 m.
            const float SelectionRange = 5f;

            // Searching works only while the player is almost standing still.
            if (PRSettingsHolder.ISettings.IsSearchPressed() && Helper.MainPlayer.Speed < 1.5f) // Open near entities
            {
                if (EntityChoosingHelper.GetAnyNearestPedPlayerIsFacing(out Ped pedToSearch, SelectionRange, static p => p.CurrentVehicle == null && !p.IsInCombat && p.Speed < 1.5f))
                {
                    StoppedPed stoppedPed = pedToSearch.AsStoppedPed();

                    // Only dead or stopped peds can be searched. Any other faced ped falls through
                    // to the vehicle search.
                    if (pedToSearch.IsDead || stoppedPed != null)
                    {
                        // Here a live ped is always a stopped ped, so stoppedPed is not null. Such
                        // a ped may resist unless it is arrested.
                        if (pedToSearch.IsAlive && !stoppedPed.IsArrested && ResistanceController.TryResisting(pedToSearch, false))
                            return;

                        MenuHelper.BlockAndExecuteOfficerTask(Helper.MainPlayer, $"KeybindController.SearchPedShortcut[IsPedDead: {pedToSearch.IsDead}]", () =>
                        {
                            EntitySearchManager.PerformPedSearch(Helper.MainPlayer, pedToSearch);
                        });
                        return;
                    }
                }

                if (EntityChoosingHelper.GetNearestEmptyVehiclePlayerIsFacing(out Vehicle vehicleToSearch, SelectionRange - 1f, false))
                {
                    // Locked vehicles are refused with a notification instead of being searched.
                    if (vehicleToSearch.LockStatus == VehicleLockStatus.Locked)
                    {
                        BasicUI.DisplayNotification($"~y~{PRSettingsHolder.LSettings.SearchVehicle}", PRSettingsHolder.LSettings.SearchLockedVehicle, false);
                        return;
                    }

                    MenuHelper.BlockAndExecuteOfficerTask(Helper.MainPlayer, "KeybindController.SearchVehicleShortcut", () =>
                    {
                        EntitySearchManager.PerformVehicleSearch(Helper.MainPlayer, vehicleToSearch);
                    });
                    return;
                }
            }

            if (PRSettingsHolder.ISettings.IsTacklePressed())
            {
                const float TackleSelectionRange = 1.5f;

                // A tackle is possible only while the player is moving, and only against a ped on
                // foot within 1.5 m.
                if (Helper.MainPlayer.IsWalking || Helper.MainPlayer.IsRunning || Helper.MainPlayer.IsSprinting)
                {
                    if (!EntityChoosingHelper.GetNearestPedOnFootPlayerIsFacing(out Ped tackleTarget, TackleSelectionRange))
                        return;

                    // The player ragdolls and is pushed forward, which produces the dive.
                    NativeFunctions.SetPedToRagdoll(Helper.MainPlayer, 1500, 2000, 0);
                    Helper.MainPlayer.ApplyForce(new Vector3(0f, 5f, 0f), new Vector3(0f, -3f, 0.5f), true, true);

                    // The target ragdolls for a random multiple of ten milliseconds. For example,
                    // Next returning 200 gives 2000 ms.
                    NativeFunctions.SetPedToRagdoll(tackleTarget, Helper.Rndm.Next(190, 250) * 10, 2500, 0);
                    return;
                }
            }

            if (PRSettingsHolder.ISettings.IsQuickSpikesPressed())
            {
                // Spikes need a patrol vehicle within 8 m.
                if (!PatrolVehicle.GetClosestPatrolVehicleWithinDistance(out Vehicle policeVehicle, false, true, 8f))
                    return;

                policeVehicle.PlayerUseSpikeStrips();
                return;
            }
        }

        K9Partner k9Unit = PartnerUnit.K9Partner;

        // Shows the K9 attack hint once, the first time the player aims on foot while the dog is
        // available and outside a vehicle.
        if (Game.LocalPlayer.IsFreeAiming && noPlayerVehicle && k9Unit.IsAvailableSimple() && !k9Unit.DisplayedK9AttackInfo && !k9Unit.CurrentVehicle.Exists())
        {
            BasicUI.DisplayHelpMessage(string.Format(PRSettingsHolder.LSettings.K9PartnerAttackInfo, PRSettingsHolder.BSettings.GetK9QuickActionString()));
            PartnerUnit.K9Partner.DisplayedK9AttackInfo = true;
        }

        if (PRSettingsHolder.BSettings.IsK9QuickActionPressed() && k9Unit.IsAvailableSimple() && !k9Unit.IsK9TaskActive) // K9 quick command shortcut
        {
            // When the dog is in a vehicle, the quick action first makes it get out.
            if (k9Unit.CurrentVehicle.Exists())
            {
                BasicUI.DisplayHelpMessage(string.Format(PRSettingsHolder.LSettings.K9PartnerRemoteOpen, PRSettingsHolder.BSettings.GetK9QuickActionString()));
                k9Unit.TaskManager.StartTask(new K9ExitVehicle(false));
                return;
            }
            if (Game.LocalPlayer.IsFreeAimingAtAnyEntity && noPlayerVehicle)
            {
                Entity target = Game.LocalPlayer.GetFreeAimingTarget();

                // Valid targets are live peds on foot that are neither backup nor LSPDFR cops.
                if (target is Ped p && target.IsAlive && !p.IsInAnyVehicle(false) && !BackupController.IsPedBackupPed(p) && !p.IsPedALspdfrCop())
                {
                    // Attacking takes two presses. The first marks the aimed ped, and a second
                    // press on the same marked ped sends the dog. A ped the dog is already
                    // fighting skips this branch.
                    if (k9Unit.Status != EK9Status.Combat || p != k9Unit.GetTarget())
                    {
                        if (_k9TargetMarker == null || _k9TargetMarker.Entity != p)
                        {
                            UpdateK9TargetMarker(p);
                            return;
                        }

                        BasicUI.DisplayHelpMessage(string.Format(PRSettingsHolder.LSettings.K9PartnerAttackStop, PRSettingsHolder.BSettings.GetK9QuickActionString()));
                        k9Unit.CommandToAttackPed(p);

                        DeleteK9TargetMarker();
                        return;
                    }

                    // Pressing while the dog is already fighting the aimed ped calls off the
                    // attack.
                    BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.K9PartnerAttackStopInfo);
                    k9Unit.StopCommandToAttack();
                    return;
                }
            }
            else if (_k9TargetMarker != null && K9TargetTimer.Ago(TargetMarkerTime))
            {
                // Pressing without a valid aim clears a marker once K9TargetTimer has passed
                // TargetMarkerTime.
                DeleteK9TargetMarker();
            }
        }

        // Toggles human partners in or out of the vehicle, and K9 partners are ignored. On foot,
        // partners in a vehicle are told to leave it. In a vehicle, partners on foot are sent back
        // to it.
        if (PRSettingsHolder.BSettings.IsKeybindPartnerEnterExitVehiclePressed() && PartnerUnit.IsActive)
        {
            bool isPlayerInVehicle = Helper.CurrentPlayerVehicle.Exists();
            
            if (!isPlayerInVehicle)
            {
                if (PartnerUnit.Instance.Peds.Any(static p => p is not K9Base && p.CurrentVehicle.Exists()))
                {
                    PartnerUnit.Instance.TaskManager.StartTask(new LeaveVehicle());
                    BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.PartnerExitingVehicle);
                    return;
                }
            }
            else if (PartnerUnit.Instance.Peds.Any(static p => p is not K9Base && !p.CurrentVehicle.Exists()))
            {
                bool isDriver = Helper.CurrentPlayerVehicle.Driver == Helper.MainPlayer;
                // Partners run back 1.8 times faster during a pursuit.
                float speedMultiplier = PursuitHelper.IsPursuitActive ? 1.8f : 1f;

                PartnerUnit.Instance.TaskManager.StartTask(new ReturnToVehicle(Helper.CurrentPlayerVehicle, isDriver, true, speedMultiplier));
                BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.PartnerEnteringVehicle);
                return;
            }
        }

        if (PRSettingsHolder.ISettings.IsStartPursuitPressed() && Game.LocalPlayer.IsFreeAimingAtAnyEntity && noGrabInstanceInProgress) // Quick start pursuit
        {
            Entity target = Game.LocalPlayer.GetFreeAimingTarget();

            if (!target.Exists())
                return;

            if (target is Vehicle veh)
            {
                // Aiming at a vehicle adds every occupant that qualifies. If none qualify, nothing
                // happens.
                Ped[] peds = veh.Occupants.Where(DelegateHelper.CanQuickStartPursuit).ToArray();

                if (peds.Length == 0)
                    return;

                // The pursuit call is told whether an LSPDFR pullover is in progress.
                bool isPulloverActive = Functions.GetCurrentPullover() != null;

                PursuitHelper.StartOrAddToPursuit(isPulloverActive, true, peds);
                return;
            }
            else if (target is Ped ped)
            {
                if (!DelegateHelper.CanQuickStartPursuit(ped))
                    return;

                bool isPulloverActive = Functions.GetCurrentPullover() != null;
                
                PursuitHelper.StartOrAddToPursuit(isPulloverActive, true, ped);
                return;
            }
        }

        // Only acts when felony stops are set to manual handling.
        if (PRSettingsHolder.BSettings.IsFelonyStopMenuPressed() && TrafficStopController.FelonyStopType == EFelonyStopType.Manual)
        {
            TrafficStopController.ManageFelonyStop();
            return;
        }

        // Dismissing all units needs the key held for DismissAllUnitsHold ms, and at least one
        // active unit.
        if (PRSettingsHolder.BSettings.IsDismissAllUnitsPressedRightNow() && BackupController.ActiveUnits.Count != 0)
        {
            if (!UpdateDismissAllUnitsBar())
                return;

            DismissAllBackupUnits();
            return;
        }

        // Releasing the key early cancels the hold and removes its bar.
        if (_lastPressedDismissUnits != -1)
        {
            StopDismissAllUnitsBar();
        }
    }
    #endregion

    #region Traffic Stop
    /// <summary>
    /// Prefers the current LSPDFR pullover vehicle, then the suspect vehicle of an on-foot traffic
    /// stop. The menu opens only when an available occupant of that vehicle is within 4 m.
    /// </summary>
    private static bool HandleTrafficStop()
    {
        Vehicle trafficVeh = null;
        Occupant suspect = null;
        List<Occupant> occupants = null;

        bool isOnFoot = false;

        Vehicle pulloverVehicle = TrafficStopController.PulloverVehicle;
        Vehicle onFootSuspectVehicle = OnFootTrafficStopController.Current?.SuspectVehicle;

        if (Functions.GetCurrentPullover() != null && pulloverVehicle.Exists() && GetVehicleStopContext(pulloverVehicle, out suspect, out occupants))
            trafficVeh = TrafficStopController.PulloverVehicle;
        else if (onFootSuspectVehicle.Exists() && GetVehicleStopContext(onFootSuspectVehicle, out suspect, out occupants))
        {
            trafficVeh = onFootSuspectVehicle;
            isOnFoot = true;
        }

        if (!trafficVeh.Exists())
            return false;

        Logger.LogDebug($"{nameof(InputController)}: Opened Traffic Stop Menu (IsOnFoot: {isOnFoot}).");
        TrafficStopMenu.Instance.Open(trafficVeh, suspect, occupants, isOnFoot);
        return true;
    }

    /// <summary>
    /// Collects the vehicle's available occupants and picks the one nearest the player as suspect.
    /// Returns false when there are none, or when the nearest one is 4 m or farther away, which is
    /// 16 or more squared. The out values are still filled in that case.
    /// </summary>
    internal static bool GetVehicleStopContext(Vehicle vehicle, out Occupant suspect, out List<Occupant> occupants)
    {
        suspect = null;
        occupants = vehicle.GetVehicleOccupants().Where(DelegateHelper.IsOccupantAvailable).ToList();

        if (occupants.Count == 0)
            return false;

        suspect = occupants.GetByShortestDistanceTo(Helper.MainPlayer);

        if (suspect.DistanceSquared(Helper.MainPlayer) >= TrafficStopMenuDistSq)
            return false;

        return true;
    }
    #endregion

    #region Speed Boost
    /// <summary>
    /// Scales the sprint multiplier linearly. A setting of 100 gives 1.49, 50 gives 1.245 and 0
    /// gives 1.
    /// </summary>
    private static float SpeedBoost => 1f + (0.49f * PRSettingsHolder.ISettings.SpeedBoostMultiplier / 100f);

    private static void ResetSprintBoost()
    {
        _speedBoostActiveSince = -1;
        NativeFunctions.SetRunSprintMultiplierForPlayer(Game.LocalPlayer, 1f);
    }
    #endregion

    #region Dispatch
    internal enum EDispatchType
    {
        Default,
        TrafficStop
    }

    /// <summary>
    /// Records a unit for fast dispatch and shows the fast dispatch hint. The unit must not already
    /// be recorded, because Dictionary.Add throws an ArgumentException for a duplicate key.
    /// </summary>
    internal static void AddDispatchedUnit(BackupUnit unit, Vector3 destination, EDispatchType dispatchType, bool useRoadSide)
    {
        DispatchedUnitsOrdered.Add(unit);
        DispatchedUnits.Add(unit, new(new(destination, useRoadSide), dispatchType));

        // Traffic stop backup is also tracked as responding, so it can later move to the active
        // traffic stop list.
        if (dispatchType == EDispatchType.TrafficStop)
            DispatchController.RespondingTrafficStopBackup.Add(unit);

        BasicUI.DisplayHelpMessage(string.Format(PRSettingsHolder.LSettings.FastDispatchSuggestion, PRSettingsHolder.BSettings.GetFastDispatchString()));

        // One fiber serves every recorded unit. A new one starts only when none is running.
        if (_fastDispatchFiber == null || !_fastDispatchFiber.IsAlive)
            StartFastDispatchProcess();
    }

    /// <summary>
    /// Does nothing for a unit that was never recorded. Otherwise it removes the unit from both
    /// collections, and from the responding traffic stop list for traffic stop units.
    /// </summary>
    internal static void RemoveDispatchedUnit(BackupUnit unit)
    {
        if (!DispatchedUnits.TryGetValue(unit, out var destAndDispatchType))
            return;

        DispatchedUnits.Remove(unit);
        DispatchedUnitsOrdered.Remove(unit);

        if (destAndDispatchType.Item2 == EDispatchType.TrafficStop)
            DispatchController.RespondingTrafficStopBackup.Remove(unit);
    }

    private static GameFiber _fastDispatchFiber;

    /// <summary>
    /// Waits for the fast dispatch key to be held for FastDispatchHold ms while units are recorded.
    /// The loop ends when the player goes off duty or the last unit is removed.
    /// </summary>
    private static void StartFastDispatchProcess()
    {
        Logger.LogDebug($"{nameof(InputController)}: Started Fast-Dispatch process.");
        _fastDispatchFiber = GameFiber.StartNew(() =>
        {
            bool fastDispatchExecuted = false;
            long lastPressed = -1;

            while (EntryPoint.IsOnDuty && DispatchedUnits.Count != 0)
            {
                GameFiber.Yield();

                // For example, holding for 750 ms fills the bar halfway, and at 1500 ms the
                // dispatch runs.
                if (PRSettingsHolder.BSettings.IsFastDispatchPressedRightNow())
                {
                    if (UpdateFastDispatchBar(ref lastPressed))
                    {
                        ExecuteFastDispatch();
                        fastDispatchExecuted = true;
                    }
                }
                else
                {
                    // Releasing early removes the bar and resets the start time, so the next hold
                    // starts from zero.
                    if (lastPressed != -1)
                        StopFastDispatchBar();

                    lastPressed = -1;
                }
            }

            // After a fast dispatch, ExecuteFastDispatch has already called
            // StopFastDispatchProcess, so this call is only needed when the loop ended without
            // one.
            if (!fastDispatchExecuted)
                StopFastDispatchProcess();
        }, $"{nameof(InputController)}.FastDispatch");
    }

    /// <summary>
    /// Clears both collections, removes the bar and aborts the fast dispatch fiber. The responding
    /// traffic stop list is left as it is.
    /// </summary>
    internal static void StopFastDispatchProcess()
    {
        if (DispatchedUnits.Count != 0)
        {
            DispatchedUnits.Clear();
            DispatchedUnitsOrdered.Clear();
        }

        Logger.LogDebug($"{nameof(InputController)}: Stopped Fast-Dispatch process.");
        StopFastDispatchBar();
        _fastDispatchFiber.AbortSafe();
    }

    private static void ExecuteFastDispatch()
    {
        StopFastDispatchBar();

        Logger.LogDebug($"{nameof(InputController)}: Executing Fast-Dispatch.");
        // Walks the units from the most recently dispatched to the first.
        for (int i = DispatchedUnitsOrdered.Count - 1; i >= 0; i--)
        {
            BackupUnit unit = DispatchedUnitsOrdered[i];

            EBackupTask lastTask = unit.TaskManager.LastTask;

            // Skips units that have arrived or were given another task, since only an active
            // respond task is cut short.
            if (!unit.TaskManager.IsLastTaskActive || lastTask is not (EBackupTask.RespondToPosition or EBackupTask.RespondToTrafficStop))
                continue;

            Vehicle unitVehicle = unit.Vehicle.Entity;
            Ped driver = unit.Vehicle.Driver;

            (Vector3 dest, bool useRoadSide) = DispatchedUnits[unit].Item1;
            EDispatchType dispatchType = DispatchedUnits[unit].Item2;

            // Cancels the unit's tasks, marks the cancellation as caused by fast dispatch, halts
            // the vehicle and silences any siren before moving it.
            unit.TaskManager.Clear(false, true);
            unit.TaskManager.LastTaskStatus = EBackupTaskStatus.InterruptedByFastDispatch;

            unitVehicle.Velocity = Vector3.Zero;

            if (driver.Exists())
                driver.Tasks.PerformDrivingManeuver(VehicleManeuver.Wait);

            if (unitVehicle.IsSirenOn)
                unitVehicle.IsSirenSilent = true;

            // A default dispatch places the unit at its destination. A traffic stop dispatch parks
            // it behind the stopped vehicle.
            if (dispatchType == EDispatchType.Default)
            {
                bool isSpawned = false;

                if (useRoadSide)
                {
                    // Moves the destination to a suitable road-side parking spot and takes that
                    // spot's heading.
                    dest = BackupParkingSpot.TryGetSuitableRoadParkingPosition(dest, unitVehicle, out float heading);
                    unitVehicle.Heading = heading;
                }
                else
                {
                    unitVehicle.Heading = WorldHelper.GetPlayerVehicleWorldHeading();
                }

                Vehicle towedVehicle = null;
                Entity blockingEntity;

                // A tow unit that is towing a vehicle needs room for that vehicle too.
                if (unit is TowUnit towUnit && towUnit.VehicleToTow.Exists())
                {
                    towedVehicle = towUnit.VehicleToTow;
                    isSpawned = WorldHelper.EnsureClearanceAtPosition(unitVehicle, dest, out blockingEntity, towedVehicle);
                }
                else
                {
                    isSpawned = WorldHelper.EnsureClearanceAtPosition(unitVehicle, dest, out blockingEntity);
                }

                // Makes up to 5 attempts at random points around the blocking entity, or around
                // the destination when there is none. The radius is the larger of twice the
                // blocker's length and twice the unit's length. For example, a 5 m unit blocked by
                // a 12 m vehicle tries at 24 m.
                if (!isSpawned)
                {
                    const int attempts = 5;

                    float extendedDistance = unitVehicle.Length * 2f;

                    for (int j = 0; j < attempts; j++)
                    {
                        Vector3 offsetDest;

                        if (blockingEntity.Exists())
                        {
                            float offsetDistance = Math.Max(blockingEntity.Length * 2f, extendedDistance);

                            offsetDest = blockingEntity.Position.Around2D(offsetDistance);
                        }
                        else
                        {
                            offsetDest = dest.Around2D(extendedDistance);
                        }

                        isSpawned = towedVehicle.Exists()
                            ? WorldHelper.EnsureClearanceAtPosition(unitVehicle, offsetDest, out blockingEntity, towedVehicle)
                            : WorldHelper.EnsureClearanceAtPosition(unitVehicle, offsetDest, out blockingEntity);

                        if (isSpawned)
                        {
                            dest = offsetDest;
                            break;
                        }
                    }

                    // The message is logged after the attempts whether or not one succeeded. If
                    // all fail, dest keeps its earlier value and the vehicle is still placed
                    // there.
                    Logger.LogDebug($"{nameof(InputController)} - Fast Dispatch [{unit}]: Couldn't clear destination, updated to {dest}.");
                }

                unitVehicle.SetPositionWithSnap(dest);
                unitVehicle.Repair();

                // Gives the game a tick after each default placement before the next unit is
                // handled.
                GameFiber.Yield();
            }
            else
            {
                // Matches the parked reference vehicle's heading and parks directly behind it.
                Vehicle referenceVehicle = BackupParkingSpot.GetParkedReferenceVehicle(BackupParkingSpot.GetReferenceVehicle());

                unitVehicle.Heading = referenceVehicle.Heading;
                Vector3 pos = BackupParkingSpot.GetPositionToParkBehindVehicle(referenceVehicle, unitVehicle);

                // The clearance result is not used. The vehicle is placed behind the reference
                // vehicle either way.
                WorldHelper.EnsureClearanceAtPosition(unitVehicle, pos, out _);
                unitVehicle.Repair();
                unitVehicle.SetPositionWithSnap(pos);

                // The unit counts as active traffic stop backup right away instead of still
                // responding.
                DispatchController.RespondingTrafficStopBackup.Remove(unit);
                DispatchController.ActiveTrafficStopBackup.Add(unit);
            }
        }

        BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.FastDispatchCompleted);
        StopFastDispatchProcess();
    }
    #endregion

    #region Dismiss All Units
    private static void DismissAllBackupUnits()
    {
        StopDismissAllUnitsBar();

        DispatchController.DismissAllBackupUnits();

        BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.DismissAllUnitsCompleted);
    }
    #endregion

    #region Progress Bars
    // Open Ped Submenu
    private static bool UpdatePedSubmenuBar()
    {
        // For example, a 300 ms hold gives 300 / 600 = 0.5, and the method returns true from 600
        // ms on.
        if (_lastPressedBackup != -1)
        {
            long diff = Helper.CurrentMillis() - _lastPressedBackup;
            OpenPedSubmenuBar.Percentage = diff / (float) OpenPedSubmenuHold;

            return diff >= OpenPedSubmenuHold;
        }

        // The first call starts the hold and shows the bar at 0, so it never confirms on the same
        // tick.
        _lastPressedBackup = Helper.CurrentMillis();
        OpenPedSubmenuBar.Percentage = 0f;
        MenuController.TimerBarPool.Add(OpenPedSubmenuBar);

        return false;
    }

    private static void StopPedSubmenuBar()
    {
        _lastPressedBackup = -1;
        MenuController.TimerBarPool.Remove(OpenPedSubmenuBar);
    }

    // Dismiss All Units
    private static bool UpdateDismissAllUnitsBar()
    {
        // For example, holding for 850 ms gives 850 / 1700 = 0.5, and the method returns true from
        // 1700 ms on.
        if (_lastPressedDismissUnits != -1)
        {
            long diff = Helper.CurrentMillis() - _lastPressedDismissUnits;
            DismissAllUnitsBar.Percentage = diff / (float) DismissAllUnitsHold;

            return diff >= DismissAllUnitsHold;
        }

        _lastPressedDismissUnits = Helper.CurrentMillis();
        DismissAllUnitsBar.Percentage = 0f;
        MenuController.TimerBarPool.Add(DismissAllUnitsBar);

        return false;
    }

    private static void StopDismissAllUnitsBar()
    {
        _lastPressedDismissUnits = -1;
        MenuController.TimerBarPool.Remove(DismissAllUnitsBar);
    }

    // Fast Dispatch
    private static bool UpdateFastDispatchBar(ref long lastPressed)
    {
        // The start time belongs to the fast dispatch fiber and is passed by reference, so this
        // method can set it on the first call.
        if (lastPressed != -1)
        {
            long diff = Helper.CurrentMillis() - lastPressed;
            FastDispatchBar.Percentage = diff / (float)FastDispatchHold;

            return diff >= FastDispatchHold;
        }

        lastPressed = Helper.CurrentMillis();
        FastDispatchBar.Percentage = 0f;
        MenuController.TimerBarPool.Add(FastDispatchBar);

        return false;
    }

    private static void StopFastDispatchBar()
    {
        // Unlike the other Stop methods, this one does not reset a start time. The fiber resets
        // its own lastPressed.
        MenuController.TimerBarPool.Remove(FastDispatchBar);
    }
    #endregion

    #region K9 Target Marker
    /// <summary>
    /// Restarts the marker timer and asks for confirmation. The marker is created and drawn once,
    /// and after that it is only moved to a new target.
    /// </summary>
    private static void UpdateK9TargetMarker(Ped target)
    {
        K9TargetTimer.Reset();
        BasicUI.DisplayHelpMessage(string.Format(PRSettingsHolder.LSettings.K9PartnerAttackConfirm, PRSettingsHolder.BSettings.GetK9QuickActionString()));

        if (_k9TargetMarker == null)
        {
            _k9TargetMarker = EntityMarker.ArrowDown(target, System.Drawing.Color.Red, false, true, K9MarkerOffset);
            _k9TargetMarker.Draw();
        }
        else
        {
            _k9TargetMarker.Entity = target;
        }
    }

    private static void DeleteK9TargetMarker()
    {
        // Callers must make sure a marker exists, because this call dereferences it without a
        // check.
        _k9TargetMarker.Delete();
        _k9TargetMarker = null;
    }
    #endregion

    #region Misc
    /// <summary>
    /// Requires that menus are not blocked, the player is not free aiming, and no grab or drag task
    /// is running.
    /// </summary>
    private static bool MetMenuRequirements => !Helper.BlockAllMenusFromOpening && !Game.LocalPlayer.IsFreeAiming && PedGrabTask.PlayerInstance == null && DragDeadPedTask.PlayerInstance == null;
    #endregion
}
