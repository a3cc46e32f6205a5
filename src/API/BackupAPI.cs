using PolicingRedefined.Backup.Customization;
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupUnits;
using PolicingRedefined.Backup.Modules.Dispatch;
using PolicingRedefined.Backup.Modules.Dispatch.APISelectorMenus;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Entities;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Sound;
using PolicingRedefined.Engine.Tasks.Animations;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using PolicingRedefined.Interaction.Modules.PedStop;
using PolicingRedefined.Interaction.Modules.TrafficStop;
using PolicingRedefined.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using Rage;
using LSPD_First_Response.Mod.API;
using PolicingRedefined.Engine.Utility.Helpers;

namespace PolicingRedefined.API
{
    /// <summary>
    /// Public entry points for backup requests. Each request validates its input, then plays its
    /// request feedback, then dispatches. A false return means nothing was shown or dispatched.
    /// </summary>
    public static class BackupAPI
    {
        /// <summary>
        /// Limit for the arrested-suspect search in RequestPoliceTransport. Read as a squared
        /// distance, 36 allows a suspect up to 6 units away.
        /// </summary>
        private const float TransportSuspectMaxDistSq = 36f;
        #region Request Main Units

        /// <summary>
        ///     Handles a backup request by dispatching a unit to the player.
        /// </summary>
        /// <param name="unit">Backup unit (any unit except air units and police transport).</param>
        /// <param name="responseCode">Priority level of the response (Code3, Code4, etc.).</param>
        /// <param name="dispatchNotif">
        ///     True/false whether the backup will dispatch with an animation notification (REMOVES ALL OTHER
        ///     NOTIFICATIONS), defaults to true.
        /// </param>
        /// <param name="dispatchAnim">
        ///     True/false whether the backup will dispatch with an animation, defaults to true. (NOTIFICATIONS
        ///     ARE DEPENDENT ON THIS BOOL)
        /// </param>
        /// <param name="dispatchAudio">True/false whether the backup will dispatch with audio, defaults to true.</param>
        /// <returns>True if the backup was successfully dispatched, false if unit or response code is invalid.</returns>
        public static bool RequestBackup(
            EBackupUnit unit,
            EBackupResponseCode responseCode,
            bool dispatchNotif = true,
            bool dispatchAnim = true,
            bool dispatchAudio = true)
        {
            // The player's position is read once, at the time of the call, and the unit is sent
            // there.
            return RequestBackup(unit, responseCode, Helper.MainPlayer.Position, dispatchNotif, dispatchAnim, dispatchAudio);
        }

        /// <summary>
        ///     Handles a backup request by dispatching a unit to the given destination.
        /// </summary>
        /// <param name="unit">Backup unit (any unit except air units and police transport).</param>
        /// <param name="destination">The position to be responded to.</param>
        /// <param name="responseCode">Priority level of the response (Code3, Code4, etc.).</param>
        /// <param name="dispatchNotif">
        ///     True/false whether the backup will dispatch with an animation notification (REMOVES ALL OTHER
        ///     NOTIFICATIONS), defaults to true.
        /// </param>
        /// <param name="dispatchAnim">
        ///     True/false whether the backup will dispatch with an animation, defaults to true. (NOTIFICATIONS
        ///     ARE DEPENDENT ON THIS BOOL)
        /// </param>
        /// <param name="dispatchAudio">True/false whether the backup will dispatch with audio, defaults to true.</param>
        /// <returns>True if the backup was successfully dispatched, false if unit or response code is invalid.</returns>
        public static bool RequestBackup(
            EBackupUnit unit,
            EBackupResponseCode responseCode,
            Vector3 destination,
            bool dispatchNotif = true,
            bool dispatchAnim = true,
            bool dispatchAudio = true)
        {
            // Callers can cast any integer to the enum, so undefined response codes are rejected
            // before any feedback or dispatch.
            if (!Enum.IsDefined(typeof(EBackupResponseCode), responseCode)) return false;
            // Air units and police transport have their own entry points, because they need an
            // active pursuit or an arrested suspect. They are rejected here.
            if (IsAirUnit(unit)) return false;
            if (unit == EBackupUnit.PoliceTransport) return false;

            string? backupTypeName = ToBackupType(unit);
            if (backupTypeName == null) return false;

            // All validation is done before this call, so a rejected request never plays an
            // animation, notification or audio.
            HandleDispatchRequestVisual(unit, responseCode, dispatchNotif, dispatchAnim, dispatchAudio);

            // Every unit that passes the checks above and has a name from ToBackupType has a case
            // here. A unit newly mapped there needs a case too, or the method returns true without
            // dispatching anything.
            switch (unit)
            {
                case EBackupUnit.LocalPatrol:
                case EBackupUnit.LocalFemalePatrol:
                case EBackupUnit.StatePatrol:
                case EBackupUnit.StateFemalePatrol:
                    DispatchController.DispatchPatrolToPosition(backupTypeName, destination, responseCode);
                    break;
                case EBackupUnit.LocalSWAT:
                case EBackupUnit.NooseSWAT:
                    DispatchController.DispatchSWATToPosition(backupTypeName, destination, responseCode);
                    break;
                case EBackupUnit.LocalK9Patrol:
                case EBackupUnit.StateK9Patrol:
                    DispatchController.DispatchK9PatrolToPosition(backupTypeName, destination, responseCode);
                    break;
                case EBackupUnit.Ambulance:
                    DispatchController.DispatchEMSToPosition(backupTypeName, destination, responseCode);
                    break;
                case EBackupUnit.FireDepartment:
                    DispatchController.DispatchFireTruckToPosition(backupTypeName, destination, responseCode);
                    break;
                case EBackupUnit.Coroner:
                    // Coroner, tow and animal control dispatches do not take the backup type name;
                    // the name is only used as a validity check for them.
                    DispatchController.DispatchCoronerToPosition(destination, responseCode);
                    break;
                case EBackupUnit.SmallTowTruck:
                case EBackupUnit.LargeTowTruck:
                case EBackupUnit.FlatbedTowTruck:
                    // ToTowType maps everything that is not small or large to Flatbed, so it must
                    // only be called with tow units.
                    DispatchController.DispatchTowTruckToPosition(destination, ToTowType(unit), responseCode);
                    break;
                case EBackupUnit.AnimalControl:
                    DispatchController.DispatchAnimalControlToPosition(destination, responseCode);
                    break;
            }

            return true;
        }
        #endregion Request Main Units

        #region Special Requests
        /// <summary>
        ///     Requests a traffic stop backup unit to the player's current traffic stop, only works when a traffic stop is active.
        /// </summary>
        /// <param name="unit">Patrol, K9 or SWAT unit (LocalPatrol, LocalFemalePatrol, StatePatrol, StateFemalePatrol, LocalSWAT, NooseSWAT, LocalK9Patrol, StateK9Patrol).</param>
        /// <param name="responseCode">Priority level of the response (Code3, Code4, etc.).</param>
        /// <param name="dispatchNotif">
        ///     True/false whether the backup will dispatch with an animation notification (REMOVES ALL OTHER
        ///     NOTIFICATIONS), defaults to true.
        /// </param>
        /// <param name="dispatchAnim">
        ///     True/false whether the backup will dispatch with an animation, defaults to true. (NOTIFICATIONS
        ///     ARE DEPENDENT ON THIS BOOL)
        /// </param>
        /// <param name="dispatchAudio">True/false whether the backup will dispatch with audio, defaults to true.</param>
        /// <returns>True if the traffic stop exists and is valid, false if it does not.</returns>
        public static bool RequestTrafficStopBackup(
            EBackupUnit unit,
            EBackupResponseCode responseCode,
            bool dispatchNotif = true,
            bool dispatchAnim = true,
            bool dispatchAudio = true)
        {
            // The traffic stop is checked first; without one the call returns false and plays
            // nothing.
            if (!TrafficStopHelper.IsAnyActive) return false;
            if (!Enum.IsDefined(typeof(EBackupResponseCode), responseCode)) return false;

            if (!IsPatrolOrSwatUnit(unit)) return false;

            string? backupTypeName = ToBackupType(unit);
            if (backupTypeName == null) return false;

            HandleDispatchRequestVisual(unit, responseCode, dispatchNotif, dispatchAnim, dispatchAudio);

            switch (unit)
            {
                case EBackupUnit.LocalPatrol:
                case EBackupUnit.LocalFemalePatrol:
                case EBackupUnit.StatePatrol:
                case EBackupUnit.StateFemalePatrol:
                    // The request feedback for this call comes from HandleDispatchRequestVisual
                    // above, driven by the caller's flags, and playRequest is passed as false
                    // here.
                    DispatchController.DispatchPatrolToTrafficStop(backupTypeName, responseCode, playRequest: false);
                    break;
                case EBackupUnit.LocalSWAT:
                case EBackupUnit.NooseSWAT:
                    DispatchController.DispatchSWATToTrafficStop(backupTypeName, responseCode);
                    break;
                case EBackupUnit.LocalK9Patrol:
                case EBackupUnit.StateK9Patrol:
                    DispatchController.DispatchK9PatrolToTrafficStop(backupTypeName, responseCode);
                    break;
            }

            return true;
        }

        /// <summary>
        ///     Requests an air backup unit to the current pursuit, only works when a pursuit is active.
        /// </summary>
        /// <param name="unit">Air unit (LocalAir, NooseAir).</param>
        /// <param name="dispatchNotif">
        ///     True/false whether the backup will dispatch with an animation notification (REMOVES ALL OTHER
        ///     NOTIFICATIONS), defaults to true.
        /// </param>
        /// <param name="dispatchAnim">
        ///     True/false whether the backup will dispatch with an animation, defaults to true. (NOTIFICATIONS
        ///     ARE DEPENDENT ON THIS BOOL)
        /// </param>
        /// <param name="dispatchAudio">True/false whether the backup will dispatch with audio, defaults to true.</param>
        /// <returns>True if the pursuit exists and is valid, false if it does not.</returns>
        public static bool RequestAirBackup(EBackupUnit unit, bool dispatchNotif = true, bool dispatchAnim = true, bool dispatchAudio = true)
        {
            // Only LocalAir and NooseAir are accepted, and only while a pursuit is active.
            if (!IsAirUnit(unit)) return false;
            if (!PursuitHelper.IsPursuitActive) return false;

            // Air requests always use Code3 audio, whatever the situation.
            HandleDispatchAirRequestVisual(unit, dispatchNotif, dispatchAnim, dispatchAudio);
            // The null-forgiving operator holds because IsAirUnit above admits only LocalAir and
            // NooseAir, and ToBackupType maps both to non-null names.
            DispatchController.DispatchAirUnitToPursuit(ToBackupType(unit)!, false);

            return true;
        }

        /// <summary>
        ///     Requests a prisoner transport unit to the nearest arrested suspect around the player.
        /// </summary>
        /// <param name="responseCode">Priority level of the response (Code3, Code4, etc.).</param>
        /// <param name="dispatchNotif">
        ///     True/false whether the backup will dispatch with an animation notification (REMOVES ALL OTHER
        ///     NOTIFICATIONS), defaults to true.
        /// </param>
        /// <param name="dispatchAnim">
        ///     True/false whether the backup will dispatch with an animation, defaults to true. (NOTIFICATIONS
        ///     ARE DEPENDENT ON THIS BOOL)
        /// </param>
        /// <param name="dispatchAudio">True/false whether the backup will dispatch with audio, defaults to true.</param>
        /// <returns>True if a valid arrested suspect nearby exists, false if it does not.</returns>
        public static bool RequestPoliceTransport(
            EBackupResponseCode responseCode,
            bool dispatchNotif = true,
            bool dispatchAnim = true,
            bool dispatchAudio = true)
        {
            if (!Enum.IsDefined(typeof(EBackupResponseCode), responseCode)) return false;

            // Picks the nearest human who is arrested, is not already having a transport unit
            // created, and has no valid transport unit attached. This keeps a second transport
            // from being sent for the same suspect.
            Ped suspect = Helper.MainPlayer.GetNearbyPeds(16).GetByShortestDistanceTo(Helper.MainPlayer,
                TransportSuspectMaxDistSq,
                x =>
                    x.IsHuman &&
                    PedStopController.IsPedArrested(x) &&
                    !PedRuntimeDataController.GetPedRuntimeData(x).CreatingTransportUnit &&
                    !(PedRuntimeDataController.GetPedRuntimeData(x).AssociatedTransportUnit is { IsValid: true }));
            // If no suspect within range matches, the call returns false before any notification
            // or audio plays.
            if (!suspect.IsAvailable()) return false;

            // PoliceTransport is used here only to choose the request audio for the given response
            // code.
            HandleDispatchRequestVisual(EBackupUnit.PoliceTransport, responseCode, dispatchNotif, dispatchAnim, dispatchAudio);
            DispatchController.DispatchPrisonerTransportToSuspect(suspect, responseCode);

            return true;
        }

        /// <summary>
        ///     Requests panic backup, dispatching patrol units to the player's position.
        /// </summary>
        /// <param name="dispatchNotif">
        ///     True/false whether the backup will dispatch with a notification, defaults to true.
        /// </param>
        /// <param name="dispatchAudio">True/false whether the backup will dispatch with audio, defaults to true.</param>
        /// <returns>Should always return true.</returns>
        public static bool RequestPanicBackup(bool dispatchNotif = true, bool dispatchAudio = true)
        {
            // The destination is the player's position at the time of the call.
            return RequestPanicBackup(Helper.MainPlayer.Position, dispatchNotif, dispatchAudio);
        }

        /// <summary>
        ///     Requests panic backup, dispatching patrol units to the given destination.
        /// </summary>
        /// <param name="destination">The position to be responded to.</param>
        /// <param name="dispatchNotif">
        ///     True/false whether the backup will dispatch with a notification, defaults to true.
        /// </param>
        /// <param name="dispatchAudio">True/false whether the backup will dispatch with audio, defaults to true.</param>
        /// <returns>Should always return true.</returns>
        public static bool RequestPanicBackup(Vector3 destination, bool dispatchNotif = true, bool dispatchAudio = true)
        {
            // Panic always passes dispatchAnim as false. The animation branch of the helper takes
            // its text from the group response setting, so only the notification branch gives
            // panic its fixed Code3 text.
            HandleDispatchPanicOrGroupRequestVisual(true, dispatchNotif, false, dispatchAudio);
            DispatchController.DispatchPanicBackupToPosition(destination);
            return true;
        }

        /// <summary>
        ///     Requests group backup, dispatching patrol units based on settings to the player's position.
        /// </summary>
        /// <param name="dispatchNotif">
        ///     True/false whether the backup will dispatch with an animation notification (REMOVES ALL OTHER
        ///     NOTIFICATIONS), defaults to true.
        /// </param>
        /// <param name="dispatchAnim">
        ///     True/false whether the backup will dispatch with an animation, defaults to true. (NOTIFICATIONS
        ///     ARE DEPENDENT ON THIS BOOL)
        /// </param>
        /// <param name="dispatchAudio">True/false whether the backup will dispatch with audio, defaults to true.</param>
        /// <returns>Should always return true.</returns>
        public static bool RequestGroupBackup(bool dispatchNotif = true, bool dispatchAnim = true, bool dispatchAudio = true)
        {
            // The destination is the player's position at the time of the call.
            return RequestGroupBackup(Helper.MainPlayer.Position, dispatchNotif, dispatchAnim, dispatchAudio);
        }

        /// <summary>
        ///     Requests group backup, dispatching patrol units based on settings to the given destination.
        /// </summary>
        /// <param name="destination">The position to be responded to.</param>
        /// <param name="dispatchNotif">
        ///     True/false whether the backup will dispatch with an animation notification (REMOVES ALL OTHER
        ///     NOTIFICATIONS), defaults to true.
        /// </param>
        /// <param name="dispatchAnim">
        ///     True/false whether the backup will dispatch with an animation, defaults to true. (NOTIFICATIONS
        ///     ARE DEPENDENT ON THIS BOOL)
        /// </param>
        /// <param name="dispatchAudio">True/false whether the backup will dispatch with audio, defaults to true.</param>
        /// <returns>Should always return true.</returns>
        public static bool RequestGroupBackup(Vector3 destination, bool dispatchNotif = true, bool dispatchAnim = true, bool dispatchAudio = true)
        {
            HandleDispatchPanicOrGroupRequestVisual(false, dispatchNotif, dispatchAnim, dispatchAudio);
            DispatchController.DispatchGroupBackupToPosition(destination);
            return true;
        }

        /// <summary>
        ///     Requests spikestrips to the current pursuit, only works when a pursuit is active.
        /// </summary>
        /// <param name="dispatchNotif">
        ///     True/false whether the backup will dispatch with an animation notification (REMOVES ALL OTHER
        ///     NOTIFICATIONS), defaults to true.
        /// </param>
        /// <param name="dispatchAnim">
        ///     True/false whether the backup will dispatch with an animation, defaults to true. (NOTIFICATIONS
        ///     ARE DEPENDENT ON THIS BOOL)
        /// </param>
        /// <param name="dispatchAudio">True/false whether the backup will dispatch with audio, defaults to true.</param>
        /// <returns>True if the player is in a pursuit, false if not.</returns>
        public static bool RequestSpikeStripsBackup(bool dispatchNotif = true, bool dispatchAnim = true, bool dispatchAudio = true)
        {
            if (!PursuitHelper.IsPursuitActive) return false;

            // The unit type here only selects the request audio and visuals. The spikestrip
            // dispatch below does not take it, and the response is always Code3.
            EBackupUnit unitType = NativeFunctions.GetIsPlayerDrivingOnHighway(Game.LocalPlayer) ? EBackupUnit.StatePatrol : EBackupUnit.LocalPatrol;
            HandleDispatchRequestVisual(unitType, EBackupResponseCode.Code3, dispatchNotif, dispatchAnim, dispatchAudio);
            DispatchController.DispatchSpikestripUnitToPursuit(false);

            return true;
        }
        #endregion Special Requests

        #region Backup Selection menus

        /// <summary>
        ///     Opens the tow service selection menu, only works when menu is not currently open.
        /// </summary>
        /// <returns>True if the menu is not already open, false if it is.</returns>
        public static bool RequestTowServiceBackup()
        {
            // Opening is refused while the menu is already open, so repeated calls cannot stack
            // menus.
            if (TowServiceSelector.IsOpen) return false;

            TowServiceSelector.Instance.Open();
            return true;
        }

        /// <summary>
        ///     Opens the felony stop selection menu, only works when a pullover is active, felony stop is not active and the menu
        ///     is not currently open.
        /// </summary>
        /// <returns>True if the menu is not already open, false if it is.</returns>
        public static bool InitiateFelonyStop()
        {
            // A null current pullover means no traffic stop is active, so the felony stop menu is
            // not offered.
            if (LSPD_First_Response.Mod.API.Functions.GetCurrentPullover() == null) return false;
            // A felony stop that is already running also blocks the menu, as does the menu already
            // being open.
            if (TrafficStopController.IsFelonyStopActive) return false;
            if (FelonyStopSelector.IsOpen) return false;

            FelonyStopSelector.Instance.Open();
            return true;
        }

        #endregion Backup Selection menus

        #region Miscellaneous

        /// <summary>
        ///     Mass dismisses all existing active BackupUnits - can be forced.
        /// </summary>
        /// <param name="force">True/false whether the units will be forcefully removed, false by default.</param>
        public static void DismissAllBackupUnits(bool force = false)
        {
            // The first argument is always true here; only the force flag comes from the caller.
            DispatchController.DismissAllBackupUnits(true, force);
        }

        /// <summary>
        /// Spawns a local backup <see cref="Vehicle"/> with some <see cref="Ped"/>s around the specified position.
        /// </summary>
        /// <param name="unit">The BackupType to spawn.</param>
        /// <param name="position">The spawn position.</param>
        /// <param name="unitVehicle">The returned Vehicle.</param>
        /// <param name="unitPeds">The returned Peds.</param>
        /// <returns>True when the BackupType is valid, otherwise false.</returns>
        public static bool SpawnLocalBackup(EBackupUnit unit, Vector3 position, out Vehicle unitVehicle, out List<Ped> unitPeds)
        {
            string? backupTypeName = ToBackupType(unit);
            // The out parameters must be assigned on every path. Callers must check the return
            // value before using them, because they are null on failure.
            if (backupTypeName == null)
            {
                unitVehicle = null!;
                unitPeds = null!;
                return false;
            }

            // The variation is chosen by position. Its second output is discarded.
            BackupVehicleDivision localVariation = BackupDefinitions.GetLocalBackupVariation(backupTypeName, position, out _);
            localVariation.SpawnUnitVariation(position, out _, out unitVehicle, out unitPeds);
            return true;
        }

        /// <summary>
        /// Spawns a local backup <see cref="Vehicle"/> with some <see cref="Ped"/>s around the specified position.
        /// </summary>
        /// <param name="unit">The BackupType to spawn.</param>
        /// <param name="position">The position where the backup-variation is chosen.</param>
        /// <param name="spawnPosition">The spawn position.</param>
        /// <param name="unitVehicle">The returned Vehicle.</param>
        /// <param name="unitPeds">The returned Peds.</param>
        /// <returns>True when the BackupType is valid, otherwise false.</returns>
        public static bool SpawnLocalBackup(EBackupUnit unit, Vector3 position, Vector3 spawnPosition, out Vehicle unitVehicle, out List<Ped> unitPeds)
        {
            string? backupTypeName = ToBackupType(unit);
            if (backupTypeName == null)
            {
                unitVehicle = null!;
                unitPeds = null!;
                return false;
            }

            // The variation is chosen at position while the unit spawns at spawnPosition. This
            // lets one area's variation spawn somewhere else.
            BackupVehicleDivision localVariation = BackupDefinitions.GetLocalBackupVariation(backupTypeName, position, out _);
            localVariation.SpawnUnitVariation(spawnPosition, out _, out unitVehicle, out unitPeds);
            return true;
        }

        /// <summary>
        /// Tries to spawn a local backup vehicle based on the BackupType and position.
        /// </summary>
        /// <param name="unit">The BackupType to spawn.</param>
        /// <param name="position">The spawn position and where the backup-variation is chosen.</param>
        /// <param name="heading">The spawn heading.</param>
        /// <returns>The spawned Vehicle; or null if the BackupType is not valid.</returns>
        public static Vehicle? SpawnLocalBackupVehicle(EBackupUnit unit, Vector3 position, float heading)
        {
            string? backupTypeName = ToBackupType(unit);
            if (backupTypeName == null) return null;

            BackupVehicleDivision localVariation = BackupDefinitions.GetLocalBackupVariation(backupTypeName, position, out _);
            return localVariation.RandomVehicle().Spawn(new Location(position, heading)!);
        }

        /// <summary>
        /// Tries to spawn a local backup vehicle based on the BackupType and position.
        /// </summary>
        /// <param name="unit">The BackupType to spawn.</param>
        /// <param name="position">The position where the backup-variation is chosen.</param>
        /// <param name="spawnPosition">The spawn position.</param>
        /// <param name="heading">The spawn heading.</param>
        /// <returns>The spawned Vehicle; or null if the BackupType is not valid.</returns>
        public static Vehicle? SpawnLocalBackupVehicle(EBackupUnit unit, Vector3 position, Vector3 spawnPosition, float heading)
        {
            string? backupTypeName = ToBackupType(unit);
            if (backupTypeName == null) return null;

            // The variation comes from position and the vehicle spawns at spawnPosition. Each call
            // picks a random vehicle from that variation.
            BackupVehicleDivision localVariation = BackupDefinitions.GetLocalBackupVariation(backupTypeName, position, out _);
            return localVariation.RandomVehicle().Spawn(new Location(spawnPosition, heading)!);
        }

        /// <summary>
        /// Tries to spawn some local backup peds based on the BackupType and position.
        /// </summary>
        /// <param name="unit">The BackupType to spawn.</param>
        /// <param name="position">The spawn position and where the backup-variation is chosen.</param>
        /// <param name="heading">The spawn heading.</param>
        /// <param name="amount">The amount of peds to spawn.</param>
        /// <param name="equipWeapons">Whether the peds will be equipped with weapons.</param>
        /// <returns>An array with the spawned peds.</returns>
        public static Ped[] SpawnLocalBackupPeds(EBackupUnit unit, Vector3 position, float heading, int amount, bool equipWeapons = false)
        {
            string? backupTypeName = ToBackupType(unit);
            // An invalid unit gives an empty array rather than null, unlike the vehicle and model
            // methods.
            if (backupTypeName == null) return [];

            // An amount of zero returns an empty array. A negative amount makes the array
            // allocation throw OverflowException before anything spawns.
            Ped[] peds = new Ped[amount];
            BackupVehicleDivision localVariation = BackupDefinitions.GetLocalBackupVariation(backupTypeName, position, out _);

            for (var i = 0; i < amount; i++)
            {
                // Each ped is a fresh random pick from the same variation. All of them spawn at
                // the same location and heading.
                Ped ped = localVariation.RandomPed().Spawn(new Location(position, heading)!);
                if (equipWeapons)
                {
                    // Weapons are given after spawning and only when requested; by default the
                    // peds are unarmed.
                    localVariation.GiveWeaponsToPed(ped);
                }

                peds[i] = ped;
            }

            return peds;
        }

        /// <summary>
        /// Tries to spawn some local backup peds based on the BackupType and position.
        /// </summary>
        /// <param name="unit">The BackupType to spawn.</param>
        /// <param name="position">The position where the backup-variation is chosen.</param>
        /// <param name="spawnPosition">The spawn position.</param>
        /// <param name="heading">The spawn heading.</param>
        /// <param name="amount">The amount of peds to spawn.</param>
        /// <param name="equipWeapons">Whether the peds will be equipped with weapons.</param>
        /// <returns>An array with the spawned peds.</returns>
        public static Ped[] SpawnLocalBackupPeds(EBackupUnit unit, Vector3 position, Vector3 spawnPosition, float heading, int amount, bool equipWeapons = false)
        {
            string? backupTypeName = ToBackupType(unit);
            if (backupTypeName == null) return [];

            Ped[] peds = new Ped[amount];
            BackupVehicleDivision localVariation = BackupDefinitions.GetLocalBackupVariation(backupTypeName, position, out _);

            for (var i = 0; i < amount; i++)
            {
                Ped ped = localVariation.RandomPed().Spawn(new Location(spawnPosition, heading)!);
                if (equipWeapons)
                {
                    localVariation.GiveWeaponsToPed(ped);
                }

                peds[i] = ped;
            }

            return peds;
        }

        /// <summary>
        /// Gets all possible models that may spawn at your given local backup vehicle.
        /// </summary>
        /// <param name="unit">The BackupType to get data from.</param>
        /// <param name="position">The position where the backup-variation is chosen.</param>
        /// <returns>An array of all possible models that may spawn or null if the BackupType is not valid.</returns>
        public static Model[]? GetLocalBackupVehicleModels(EBackupUnit unit, Vector3 position)
        {
            string? backupTypeName = ToBackupType(unit);
            if (backupTypeName == null) return null;

            BackupVehicleDivision localVariation = BackupDefinitions.GetLocalBackupVariation(backupTypeName, position, out _);
            // The result depends on which variation position selects, so different positions can
            // yield different model lists for the same unit.
            return localVariation.Vehicles.Select(v => new Model(v.ModelName)).ToArray();
        }

        /// <summary>
        /// Gets all possible models that may spawn at your given local backup ped.
        /// </summary>
        /// <param name="unit">The BackupType to get data from.</param>
        /// <param name="position">The position where the backup-variation is chosen.</param>
        /// <returns>An array of all possible models that may spawn or null if the BackupType is not valid.</returns>
        public static Model[]? GetLocalBackupPedModels(EBackupUnit unit, Vector3 position)
        {
            string? backupTypeName = ToBackupType(unit);
            if (backupTypeName == null) return null;

            BackupVehicleDivision localVariation = BackupDefinitions.GetLocalBackupVariation(backupTypeName, position, out _);
            // As with vehicles, the ped model list reflects the variation chosen at position.
            return localVariation.Peds.Select(p => new Model(p.ModelName)).ToArray();
        }

        #endregion Miscellaneous

        #region Helpers

        private static void HandleDispatchRequestVisual(EBackupUnit unit, EBackupResponseCode responseCode, bool dispatchNotif, bool dispatchAnim, bool dispatchAudio)
        {
            if (dispatchAnim)
            {
                // A notification only appears alongside the animation when both flags are set.
                // With the animation on and the notification off, null is passed so the animation
                // runs without text.
                string? updatedRequest = dispatchNotif ? DispatchVisualController.GetDispatchRequest(responseCode) : null;
                GeneralAnimations.DispatchRequestAnimation(updatedRequest, 4500);
            }
            else if (dispatchNotif)
            {
                Game.DisplayNotification(DispatchVisualController.GetDispatchRequest(responseCode));
            }

            if (dispatchAudio)
            {
                DispatchAudio.PlayDispatchAudio(GetBackupAudio(responseCode, unit));
            }
        }

        private static void HandleDispatchAirRequestVisual(EBackupUnit airUnit, bool dispatchNotif, bool dispatchAnim, bool dispatchAudio)
        {
            if (dispatchAnim)
            {
                string? updatedRequest = dispatchNotif ? DispatchVisualController.GetDispatchRequestAir() : null;
                GeneralAnimations.DispatchRequestAnimation(updatedRequest, 4500);
            }
            else if (dispatchNotif)
            {
                Game.DisplayNotification(DispatchVisualController.GetDispatchRequestAir());
            }

            if (dispatchAudio)
            {
                DispatchAudio.PlayDispatchAudio(GetBackupAudio(EBackupResponseCode.Code3, airUnit));
            }
        }

        private static void HandleDispatchPanicOrGroupRequestVisual(bool isPanicElseGroup, bool dispatchNotif, bool dispatchAnim, bool dispatchAudio)
        {
            if (dispatchAnim)
            {
                // Both panic and group use the group response setting here. Panic never reaches
                // this branch because it always passes dispatchAnim as false.
                string? updatedRequest = dispatchNotif ? DispatchVisualController.GetDispatchRequest(PRSettingsHolder.BSettings.GroupBackupResponse) : null;
                GeneralAnimations.DispatchRequestAnimation(updatedRequest, 4500);
            }
            else if (dispatchNotif)
            {
                // The notification for panic is always Code3; the one for group follows the
                // settings value.
                EBackupResponseCode responseCode = isPanicElseGroup ? EBackupResponseCode.Code3 : PRSettingsHolder.BSettings.GroupBackupResponse;
                Game.DisplayNotification(DispatchVisualController.GetDispatchRequest(responseCode));
            }

            if (dispatchAudio)
            {
                // Panic uses a fixed audio line; the group audio follows the configured group
                // response code.
                string audioFile = isPanicElseGroup
                    ? "PR_AttentionAllUnits PR_AllUnitsRespond"
                    : DispatchVisualController.GetDispatchGroupRequestAudio(PRSettingsHolder.BSettings.GroupBackupResponse);
                DispatchAudio.PlayDispatchAudio(audioFile);
            }
        }

        /// <summary>
        /// Air units are excluded from the main and traffic stop requests and are the only units
        /// RequestAirBackup accepts.
        /// </summary>
        private static bool IsAirUnit(EBackupUnit unit)
        {
            // Only these two units take the air request path.
            return unit is EBackupUnit.LocalAir or EBackupUnit.NooseAir;
        }

        private static bool IsPatrolOrSwatUnit(EBackupUnit unit)
        {
            // Relies on the declaration order of EBackupUnit: every member up to and including
            // StateK9Patrol counts as a patrol, SWAT or K9 unit. A new member declared before
            // StateK9Patrol would pass this check. Undefined values below it also pass, and
            // callers reject those through the null from ToBackupType.
            return unit <= EBackupUnit.StateK9Patrol;
        }

        private static ETowTruckType ToTowType(EBackupUnit towUnit)
        {
            // Flatbed is the fallback, so any non-tow unit would map to it.
            return towUnit switch
            {
                EBackupUnit.SmallTowTruck => ETowTruckType.Small,
                EBackupUnit.LargeTowTruck => ETowTruckType.Large,
                _ => ETowTruckType.Flatbed
            };
        }

        /// <summary>
        /// These strings are the names handed to BackupDefinitions and DispatchController, so
        /// renaming an enum member must not change them. Any undefined value maps to null, and
        /// every caller treats that as a rejected unit.
        /// </summary>
        private static string? ToBackupType(EBackupUnit unit)
        {
            return unit switch
            {
                EBackupUnit.LocalPatrol => "LocalPatrol",
                EBackupUnit.LocalFemalePatrol => "LocalFemalePatrol",
                EBackupUnit.StatePatrol => "StatePatrol",
                EBackupUnit.StateFemalePatrol => "StateFemalePatrol",
                EBackupUnit.LocalSWAT => "LocalSWAT",
                EBackupUnit.NooseSWAT => "NooseSWAT",
                EBackupUnit.LocalK9Patrol => "LocalK9Patrol",
                EBackupUnit.StateK9Patrol => "StateK9Patrol",
                EBackupUnit.LocalAir => "LocalAir",
                EBackupUnit.NooseAir => "NooseAir",
                EBackupUnit.PoliceTransport => "PoliceTransport",
                EBackupUnit.Ambulance => "Ambulance",
                EBackupUnit.FireDepartment => "FireDepartment",
                EBackupUnit.Coroner => "Coroner",
                EBackupUnit.SmallTowTruck => "SmallTowTruck",
                EBackupUnit.LargeTowTruck => "LargeTowTruck",
                EBackupUnit.FlatbedTowTruck => "FlatbedTowTruck",
                EBackupUnit.AnimalControl => "AnimalControl",
                _ => null
            };
        }

        private static string? GetBackupAudio(EBackupResponseCode responseCode, EBackupUnit unit)
        {
            // Air units get a fixed audio line whatever the response code. SWAT passes no unit
            // clip but sets the extra flag, and any unlisted unit falls back to the generic unit
            // clip.
            return unit switch
            {
                EBackupUnit.LocalPatrol => DispatchVisualController.GetDispatchRequestAudio(responseCode, "PR_UnitPolice"),
                EBackupUnit.LocalFemalePatrol => DispatchVisualController.GetDispatchRequestAudio(responseCode, "PR_UnitPolice"),
                EBackupUnit.StatePatrol => DispatchVisualController.GetDispatchRequestAudio(responseCode, "PR_UnitPolice"),
                EBackupUnit.StateFemalePatrol => DispatchVisualController.GetDispatchRequestAudio(responseCode, "PR_UnitPolice"),
                EBackupUnit.LocalSWAT => DispatchVisualController.GetDispatchRequestAudio(responseCode, null, true),
                EBackupUnit.NooseSWAT => DispatchVisualController.GetDispatchRequestAudio(responseCode, null, true),
                EBackupUnit.LocalK9Patrol => DispatchVisualController.GetDispatchRequestAudio(responseCode, "PR_UnitPolice"),
                EBackupUnit.StateK9Patrol => DispatchVisualController.GetDispatchRequestAudio(responseCode, "PR_UnitPolice"),
                EBackupUnit.LocalAir => "PR_DispatchingAirUnit",
                EBackupUnit.NooseAir => "PR_DispatchingAirUnit",
                EBackupUnit.PoliceTransport => DispatchVisualController.GetDispatchRequestAudio(responseCode, "PR_UnitPrisonerTransport"),
                EBackupUnit.Ambulance => DispatchVisualController.GetDispatchRequestAudio(responseCode, "PR_UnitEMS"),
                EBackupUnit.FireDepartment => DispatchVisualController.GetDispatchRequestAudio(responseCode, "PR_UnitFire"),
                EBackupUnit.Coroner => DispatchVisualController.GetDispatchRequestAudio(responseCode, "PR_UnitGeneric"),
                EBackupUnit.SmallTowTruck => DispatchVisualController.GetDispatchRequestAudio(responseCode, "PR_UnitTowTruck"),
                EBackupUnit.LargeTowTruck => DispatchVisualController.GetDispatchRequestAudio(responseCode, "PR_UnitTowTruck"),
                EBackupUnit.FlatbedTowTruck => DispatchVisualController.GetDispatchRequestAudio(responseCode, "PR_UnitTowTruck"),
                EBackupUnit.AnimalControl => DispatchVisualController.GetDispatchRequestAudio(responseCode, "PR_UnitGeneric"),
                _ => DispatchVisualController.GetDispatchRequestAudio(responseCode, "PR_UnitGeneric")
            };
        }
        #endregion Helpers
    }
}
