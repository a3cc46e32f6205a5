/*
 * Tracks the vehicle and human occupants of the current LSPD First Response pullover and holds one
 * felony stop reference built from them. Initialize subscribes handlers to pullover and pursuit
 * events. A started pullover records the suspect's vehicle and occupants and ends any on-foot stop
 * on that vehicle. An ended pullover clears this state and closes the menu, and a pursuit
 * force-aborts the felony stop. CreateFelonyStop should follow a started pullover, because it
 * hands the recorded participants and vehicle to the new stop.
 */
namespace PolicingRedefined.Interaction.Modules.TrafficStop
{
    using System.Collections.Generic;
    using System.Linq;
    using LSPD_First_Response.Mod.API;
    using PolicingRedefined.Backup.Entities;
    using PolicingRedefined.Backup.Entities.BackupTasks.FelonyStop;
    using PolicingRedefined.Engine;
    using PolicingRedefined.Engine.UI;
    using PolicingRedefined.Interaction.Assets.VehicleAttributes;
    using PolicingRedefined.Settings;
    using Rage;
    using Vehicle = Rage.Vehicle;

    internal static class TrafficStopController
    {
        #region Variables
        private static Vehicle _pulloverVehicle;
        private static FelonyStopBase _felonyStop;
        internal static Vehicle PulloverVehicle
        {
            get
            {
                // Once the vehicle no longer exists in the game, the cached reference is dropped,
                // so every later read returns null rather than a dead handle.
                if (!_pulloverVehicle.Exists())
                {
                    _pulloverVehicle = null;
                }
                return _pulloverVehicle;
            }
        }
        internal static List<Ped> PulloverParticipants { get; private set; } = new List<Ped>();
        internal static EFelonyStopType FelonyStopType { get; private set; }
        /// <summary>
        /// FelonyStopType is set only by CreateFelonyStop and reset to None by ClearFelonyStop.
        /// </summary>
        internal static bool IsFelonyStopActive => FelonyStopType != EFelonyStopType.None;
        #endregion Variables

        #region Main Methods
        internal static void CreateFelonyStop(EFelonyStopType type)
        {
            // Only Auto and Manual build a stop. Any other type returns early, leaving
            // FelonyStopType and the stored stop unchanged.
            switch (type)
            {
                case EFelonyStopType.Auto:
                {
                    _felonyStop = new FelonyStopAutomatic(PulloverParticipants, PulloverVehicle);
                    break;
                }
                case EFelonyStopType.Manual:
                {
                    _felonyStop = new FelonyStopManual(PulloverParticipants, PulloverVehicle);
                    break;
                }

                default:
                    return;
            }

            Logger.LogDebug($"{nameof(TrafficStopController)}: Created felony stop (Type: {type}).");
            FelonyStopType = type;

            // The stop runs once here. Manual stops are run again on each ManageFelonyStop call.
            _felonyStop?.Execute();
        }
        internal static void AddBackupUnit(BackupUnit backupUnit)
        {
            // Backup units join only while a felony stop is active.
            if (!IsFelonyStopActive)
            {
                return;
            }

            _felonyStop?.AddBackupUnit(backupUnit);
        }
        internal static void ManageFelonyStop()
        {
            // Only a manual stop is re-executed here. With an automatic stop or none, the call
            // does nothing.
            if (_felonyStop is not FelonyStopManual manualFelonyStop)
            {
                return;
            }

            manualFelonyStop.Execute();
        }
        internal static void ClearFelonyStop(bool tryAbort = true, bool forceAbort = false)
        {
            if (_felonyStop is null)
            {
                return;
            }

            // forceAbort takes precedence over tryAbort. If both are false, the stop is dropped
            // without being aborted. In every non-null case, the type and reference are reset.
            if (forceAbort)
            {
                _felonyStop.Abort(true);
            }
            else if (tryAbort)
            {
                _felonyStop.Abort();
            }

            FelonyStopType = EFelonyStopType.None;
            _felonyStop = null;
        }
        internal static void Initialize()
        {
            Logger.LogDebug($"Initialized: {nameof(TrafficStopController)}.");
            Events.OnPulloverStarted += Events_OnPulloverStarted;
            Events.OnPulloverOfficerApproachDriver += Events_OnPulloverOfficerApproachDriver;
            Events.OnPulloverEnded += Events_OnPulloverEnded;
            Events.OnPursuitStarted += OnPursuitStarted;
        }
        internal static void Clear()
        {
            Events.OnPulloverStarted -= Events_OnPulloverStarted;
            Events.OnPulloverOfficerApproachDriver -= Events_OnPulloverOfficerApproachDriver;
            Events.OnPulloverEnded -= Events_OnPulloverEnded;
            Events.OnPursuitStarted -= OnPursuitStarted;

            // Clear passes forceAbort, so any active stop gets Abort(true).
            ClearFelonyStop(true, true);

            Logger.LogDebug($"{nameof(TrafficStopController)}: Cleared.");
        }
        /// <summary>
        /// A null handle returns null without calling the API.
        /// </summary>
        internal static Ped GetDriver(LHandle handle) => handle == null ? null : Functions.GetPulloverSuspect(handle);
        #endregion Main Methods

        #region Events
        private static void Events_OnPulloverStarted(LHandle pullover)
        {
            Logger.LogDebug($"{nameof(TrafficStopController)}: Traffic stop initiated.");

            Vehicle vehicle = GetVehicle(pullover);
            _pulloverVehicle = vehicle;

            // Only human occupants present when the pullover starts become participants.
            PulloverParticipants = _pulloverVehicle.Occupants.Where(o => o.IsHuman).ToList();

            // Runtime data is generated once per vehicle and reused if the same vehicle is stopped
            // again.
            if (!VehicleRuntimeDataController.HasVehicleRuntimeData(vehicle))
            {
                VehicleRuntimeDataController.GenerateAndRegisterVehicleRuntimeData(vehicle);
            }

            // An on-foot stop already running on this vehicle is ended with a false argument, and
            // the player is notified.
            if (vehicle == OnFootTrafficStopController.Current?.SuspectVehicle)
            {
                OnFootTrafficStopController.EndCurrent(false);
                BasicUI.DisplayNotification("~b~" + PRSettingsHolder.LSettings.FootTrafficStop,
                                            PRSettingsHolder.LSettings.FootTrafficStopWarning);
            }
        }
        private static void Events_OnPulloverEnded(LHandle pullover, bool normalEnding)
        {
            Logger.LogDebug($"{nameof(TrafficStopController)}: Traffic stop ended.");

            // The default arguments attempt an ordinary, non-forced abort.
            ClearFelonyStop();
            
            _pulloverVehicle = null;
            // A fresh list replaces the old one, so a list already handed to a felony stop is not
            // emptied.
            PulloverParticipants = new List<Ped>();

            TrafficStopMenu.Instance.Close();
        }
        private static void Events_OnPulloverOfficerApproachDriver(LHandle handle)
            => BasicUI.DisplayHelpMessage(string.Format(PRSettingsHolder.LSettings.OpenTrafficStopMenu,
                                                        PRSettingsHolder.ISettings.GetOpenMenuString()));

        private static void OnPursuitStarted(LHandle pursuit)
        {
            // Without a felony stop, a pursuit needs no handling here.
            if (_felonyStop is null)
            {
                return;
            }

            Logger.LogDebug($"{nameof(TrafficStopController)}: Pursuit started, aborting active felony stop.");

            BasicUI.DisplayHelpMessage(PRSettingsHolder.LSettings.FelonyStopAbortedPursuit);
            ClearFelonyStop(true, true);
        }
        #endregion Events

        #region Methods
        private static Vehicle GetVehicle(LHandle handle)
        {
            Ped driver = GetDriver(handle);
            if (!driver.Exists())
            {
                return null;
            }

            // A driver who has left the vehicle has no current vehicle, so their last vehicle is
            // used instead. If neither exists, null is returned.
            Vehicle vehicle = driver.CurrentVehicle.Exists() ? driver.CurrentVehicle : driver.LastVehicle;
            if (!vehicle.Exists())
            {
                return null;
            }

            return vehicle;
        }
        #endregion Methods
    }
}
