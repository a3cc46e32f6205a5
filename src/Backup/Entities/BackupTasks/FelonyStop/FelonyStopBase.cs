/*
 * Holds the shared state and setup for felony stops. This covers the suspects, each made
 * persistent and given a list of aiming officers, the backup vehicles and police officers
 * involved, and the patrol vehicles parked for the stop. Subclasses call Prepare to register the
 * active backup units, then AchieveBackupPosition to park the units and wait for their positioning
 * tasks. Abort dismisses the officers and clears the felony stop from the traffic stop controller.
 * FelonyStopParked records a patrol vehicle's enterable doors and a list of officers for each
 * seat.
 */
using System.Collections.Generic;
using System.Linq;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Backup.Entities.BackupTasks.BackupUnitTasks;
using PolicingRedefined.Backup.Modules.Dispatch;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Engine.Utility.Helpers;
using PolicingRedefined.Interaction.Modules.TrafficControl;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using PolicingRedefined.Settings;
using Rage;

namespace PolicingRedefined.Backup.Entities.BackupTasks.FelonyStop;

internal abstract class FelonyStopBase
{
    internal readonly List<Ped> Suspects;

    internal readonly Vehicle? SuspectVehicle;

    private Vehicle? _playerVehicle;

    internal abstract void Execute();

    private protected readonly List<Vehicle> AllVehicles = [];

    private protected readonly List<PolicePed> AllOfficers = [];

    internal readonly List<FelonyStopParked> ParkedVehicles = [];

    /// <summary>
    /// A key is created for every suspect when the object is built. Reassignment later removes the
    /// keys of arrested suspects.
    /// </summary>
    internal readonly Dictionary<Ped, List<BackupPed>> BackupPerSuspect = [];

    internal FelonyStopBase(List<Ped> suspects, Vehicle? suspectVehicle)
    {
        Suspects = suspects;
        SuspectVehicle = suspectVehicle;
        foreach (Ped s in Suspects)
        {
            s.SetPersistent();
            BackupPerSuspect[s] = [];
        }
    }

    /// <summary>
    /// The unit's vehicle is always recorded. Only members that are PolicePed join AllOfficers and
    /// are flagged as part of the felony stop.
    /// </summary>
    internal void AddBackupUnit(BackupUnit unit)
    {
        AllVehicles.Add(unit.Vehicle.Entity);
        foreach (BackupPed ped in unit.Peds)
        {
            if (ped is PolicePed o)
            {
                o.AddToFelonyStop();
                AllOfficers.Add(o);
            }
        }
    }

    /// <summary>
    /// Unless forced, the abort is refused while no pursuit is running and at least one suspect is
    /// still available. In that case nothing is dismissed.
    /// </summary>
    internal virtual bool Abort(bool force = false)
    {
        if (!force && !PursuitHelper.IsPursuitActive && Suspects.Any((Ped p) => p.IsAvailable()))
        {
            return false;
        }

        Logger.LogDebug("FelonyStop: Aborted.");
        DismissOfficers();
        TrafficStopController.ClearFelonyStop(tryAbort: false);
        return true;
    }

    private protected void Prepare()
    {
        BasicUI.DisplayNotification("~r~" + PRSettingsHolder.LSettings.FelonyStop, PRSettingsHolder.LSettings.FelonyStopInitiated);
        TrafficHandler.Stop();
        TrafficHandler.Start();
        foreach (BackupUnit backupUnit in DispatchController.ActiveTrafficStopBackup)
        {
            AddBackupUnit(backupUnit);
        }
    }

    /// <summary>
    /// The player's current or last vehicle becomes the first parked entry, with the player at seat
    /// -1. With more than one active unit, the last unit parks beside the player, or behind the
    /// suspect if the player has no vehicle. With more than two, unit index 1 is listed too, so 3
    /// units → player, unit 2, unit 1. Every unit then gets a positioning task, and the method
    /// blocks until none of those tasks is active.
    /// </summary>
    private protected void AchieveBackupPosition(bool showAutoUnitsWarning)
    {
        BasicUI.DisplayLoadingMessage(PRSettingsHolder.LSettings.FelonyStopPositioning);
        _playerVehicle = (Helper.CurrentPlayerVehicle.Exists() ? Helper.CurrentPlayerVehicle : Helper.MainPlayer.LastVehicle);
        if (_playerVehicle.Exists())
        {
            ParkedVehicles.Add(new FelonyStopParked(_playerVehicle, Helper.MainPlayer, -1));
        }

        if (DispatchController.ActiveTrafficStopBackup.Count > 1)
        {
            BackupUnit backupUnit = DispatchController.ActiveTrafficStopBackup.Last();
            backupUnit.Vehicle.Entity.SetSiren(ESirenState.On);
            if (_playerVehicle.Exists())
            {
                ParkLastNextToPlayer(backupUnit, _playerVehicle);
            }
            else
            {
                ParkLastBehindSuspect(backupUnit);
            }

            if (backupUnit.IsValid && backupUnit.Vehicle.Exists())
            {
                ParkedVehicles.Add(new FelonyStopParked(backupUnit.Vehicle.Entity));
            }
        }

        if (DispatchController.ActiveTrafficStopBackup.Count > 2)
        {
            BackupUnit secondUnit = DispatchController.ActiveTrafficStopBackup[1];
            ParkedVehicles.Add(new FelonyStopParked(secondUnit.Vehicle.Entity));
        }

        if (showAutoUnitsWarning)
        {
            BasicUI.DisplayNotification("~r~" + PRSettingsHolder.LSettings.FelonyStop + "~s~", PRSettingsHolder.LSettings.FelonyStopAutoAdditionalUnitsWarning);
        }

        List<AchieveFelonyStopBackupPosition> tasks = [];
        foreach (BackupUnit backupUnit in DispatchController.ActiveTrafficStopBackup)
        {
            backupUnit.Vehicle.Entity.SetSiren(ESirenState.On);
            AchieveFelonyStopBackupPosition achieveFelonyStopBackupPosition = new(this, _playerVehicle);
            backupUnit.TaskManager.StartTask(achieveFelonyStopBackupPosition, false);
            tasks.Add(achieveFelonyStopBackupPosition);
        }

        GameFiber.WaitWhile(() => tasks.Any((AchieveFelonyStopBackupPosition t) => t.IsActive));
    }

    private void DismissOfficers()
    {
        foreach (PolicePed o in AllOfficers)
        {
            if (o.IsAvailable())
            {
                o.ResetToIdle();
            }
        }
    }

    private static void ParkLastNextToPlayer(BackupUnit backupUnit, Vehicle playerVehicle)
    {
        // A negative right offset places the unit on the player vehicle's left, one vehicle width
        // plus 2.5 units away.
        Vector3 offsetPosition = playerVehicle.GetOffsetPositionRight(0f - (playerVehicle.Width + 2.5f));
        backupUnit.TaskManager.StartTask(new ParkAtPosition(offsetPosition, playerVehicle.Heading, 1));
    }

    private void ParkLastBehindSuspect(BackupUnit backupUnit)
    {
        Vehicle entity = backupUnit.Vehicle.Entity;
        // The spot is to the left by the unit's width plus 0.75, and behind by twice the suspect
        // car's length plus 0.5. For example, a length of 5 gives 10.5 units back.
        Vector3 parkPosition = SuspectVehicle.GetOffsetPosition(new Vector3(0f - (entity.Width + 0.75f), 0f - (SuspectVehicle.Length * 2f + 0.5f), 0f));
        backupUnit.TaskManager.StartTask(new ParkAtPosition(parkPosition, SuspectVehicle.Heading, 1));
    }

    internal sealed class FelonyStopParked
    {
        internal readonly List<VehDoor> Doors;

        internal readonly Vehicle PatrolVehicle;

        internal readonly List<Ped>[] Officers;

        internal FelonyStopParked(Vehicle patrolVehicle)
        {
            PatrolVehicle = patrolVehicle;
            Doors = patrolVehicle.GetEnterableDoors();
            Officers = SetupOfficers(PatrolVehicle);
        }

        internal FelonyStopParked(Vehicle patrolVehicle, Ped officer, int seat)
        {
            PatrolVehicle = patrolVehicle;
            Doors = patrolVehicle.GetEnterableDoors();
            Officers = SetupOfficers(PatrolVehicle);
            GetOfficersAt(seat).Add(officer);
        }

        /// <summary>
        /// Seat numbers start at -1 for the driver, so seat -1 maps to index 0 and seat 0 to index
        /// 1.
        /// </summary>
        internal List<Ped> GetOfficersAt(int seat)
        {
            return Officers[seat + 1];
        }

        private static List<Ped>[] SetupOfficers(Vehicle vehicle)
        {
            // One list per seat, so valid seats run from -1 to NumberOfSeats - 2.
            List<Ped>[] officersPerSeat = new List<Ped>[vehicle.Model.NumberOfSeats];
            for (int i = 0; i < officersPerSeat.Length; i++)
            {
                officersPerSeat[i] = [];
            }

            return officersPerSeat;
        }
    }
}
