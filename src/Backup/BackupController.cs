/*
 * Tracks the active backup units and their peds, and runs a background game fiber that refreshes
 * shared world data while the player is on duty. Units and peds come and go through paired add and
 * remove methods, which raise events only when the collections really change. The extension
 * lookups use those collections to tell whether a ped or vehicle belongs to backup. A counter of
 * police and K9 peds decides whether the world tracker is rebuilt, which happens on every third
 * unpaused tick while any unit exists. Initialize sets up relationship groups and starts the
 * fiber; End stops it, drops subscribers and dismisses every unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PolicingRedefined.Backup.Entities;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Backup.Entities.BackupPeds.Police.K9Peds;
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.UI;
using PolicingRedefined.Engine.Utility.Extensions;
using LSPD_First_Response.Mod.API;
using LSPDFR = LSPD_First_Response.Mod.API.Functions;
using Rage;

namespace PolicingRedefined.Backup
{
    internal static class BackupController
    {
        #region Settings

        private const float PedRadius = 78f;
        internal const float QueryRadius = 50f;
        /// <summary>
        /// UpdateTick becomes true once _tickCount passes this value, so with 2 the third counted
        /// tick in a row is an update tick.
        /// </summary>
        private const int MinTickCount = 2;

        #endregion

        #region Variables/Properties

        /// <summary>
        /// Keyed by the game ped, so AsBackupPed and IsPedBackupPed can map a Rage Ped back to its
        /// wrapper with a single dictionary lookup.
        /// </summary>
        private static readonly Dictionary<Ped, BackupPed> ActivePeds = new Dictionary<Ped, BackupPed>();
        /// <summary>
        /// Both radius constants above go only to this tracker's constructor; QueryRadius is
        /// internal so other code can read it too.
        /// </summary>
        internal static readonly BackupWorldTracker WorldTracker = new BackupWorldTracker(PedRadius, QueryRadius);
        internal static readonly List<BackupUnit> ActiveUnits = new List<BackupUnit>();
        /// <summary>
        /// Refreshed from LSPDFR on every unpaused tick of Process, so readers see at most one
        /// frame of lag.
        /// </summary>
        internal static LHandle ActivePursuit { get; private set; }

        private static GameFiber _process;
        private static int _tickCount;
        /// <summary>
        /// Example: ticks counted as 1, 2 and 3 make this true on the third. The next unpaused tick
        /// resets the count, so the value stays true while the game is paused.
        /// </summary>
        internal static bool UpdateTick => _tickCount > MinTickCount;
        /// <summary>
        /// Number of PolicePed and K9Partner entries added through AddPed minus those removed
        /// through RemovePed; while it is zero, Process skips the tracker rebuild.
        /// </summary>
        private static int _backupPedsUsingWorldTracker;

        #endregion

        #region Events

        internal static event ActiveUnitsChangedDelegate OnBackupUnitAdded;
        internal static event ActiveUnitsChangedDelegate OnBackupUnitRemoved;
        internal static event ActivePedsChangedDelegate OnBackupPedAdded;
        internal static event ActivePedsChangedDelegate OnBackupPedRemoved;

        #endregion

        #region Setup

        internal static void Initialize()
        {
            Logger.LogDebug($"Initialized: BackupController.");

            BackupPed.SetupRelationshipGroups();

            // The fiber runs Process until the player goes off duty or the fiber is aborted.
            _process = GameFiber.StartNew(Process, "BackupController");
        }

        internal static void End()
        {
            Logger.LogDebug($"End: BackupController.");

            // The fiber is stopped before the tracker is cleared, so no later tick can rebuild it
            // after the clear.
            _process.AbortSafe();
            WorldTracker.Clear();

            // Subscribers are dropped before the units are dismissed, so nothing is notified of
            // removals made during teardown.
            OnBackupUnitAdded = null;
            OnBackupUnitRemoved = null;
            OnBackupPedAdded = null;
            OnBackupPedRemoved = null;

            // Walking from the end keeps the indices valid if dismissing a unit removes it from
            // ActiveUnits during the loop.
            for (var i = ActiveUnits.Count - 1; i >= 0; i--)
            {
                var backupUnit = ActiveUnits[i];

                //Safety net if not cleared properly
                backupUnit.TaskManager.Clear(false, true);
                backupUnit.Peds.ForEach(p => p.TaskManager.Clear(false, true));

                // Dismiss
                backupUnit.Dismiss(true);
            }

            ActiveUnits.Clear();
            ActivePeds.Clear();
            // The counter is reset along with the collections, so a later Initialize starts
            // counting from zero.
            _backupPedsUsingWorldTracker = 0;
        }

        #endregion

        #region Public methods

        internal static void AddUnit(BackupUnit backupUnit)
        {
            // The duplicate guard keeps each unit listed once and raises OnBackupUnitAdded only
            // for a new unit.
            if (ActiveUnits.Contains(backupUnit)) return;
            ActiveUnits.Add(backupUnit);
            OnBackupUnitAdded?.Invoke(backupUnit);
        }

        internal static void RemoveUnit(BackupUnit backupUnit)
        {
            // List.Remove returns false when the unit is absent, so no event fires for a unit that
            // was never added.
            if (!ActiveUnits.Remove(backupUnit)) return;
            OnBackupUnitRemoved?.Invoke(backupUnit);
        }

        internal static void AddPed(BackupPed backupPed)
        {
            // Indexer assignment replaces any existing entry for the same entity instead of
            // throwing.
            ActivePeds[backupPed.Entity] = backupPed;
            OnBackupPedAdded?.Invoke(backupPed);

            // Only these two ped types count toward the world-tracker rebuild.
            if (backupPed is PolicePed || backupPed is K9Partner)
                _backupPedsUsingWorldTracker++;
        }

        internal static void RemovePed(BackupPed backupPed)
        {
            // The event and the counter change only when the entity was really registered.
            if (!ActivePeds.Remove(backupPed.Entity)) return;
            OnBackupPedRemoved?.Invoke(backupPed);

            if (backupPed is PolicePed || backupPed is K9Partner)
                _backupPedsUsingWorldTracker--;
        }

        internal static BackupPed AsBackupPed(this Ped ped)
        {
            if (ped == null) return null;
            // Returns null both for a null ped and for a ped that is not registered.
            return !ActivePeds.TryGetValue(ped, out var backupPed) ? null : backupPed;
        }

        internal static bool IsPedBackupPed(this Ped ped)
        {
            return ped != null && ActivePeds.ContainsKey(ped);
        }

        internal static bool IsVehicleBackupVehicle(this Vehicle vehicle)
        {
            // Linear scan over the units; the null-conditional skips units that have no vehicle.
            return vehicle != null && ActiveUnits.Any(b => b.Vehicle?.Entity == vehicle);
        }

        #endregion

        #region Process

        private static void Process()
        {
            try
            {
                bool wasSkipped = false;

                // Once the player goes off duty the loop ends and the fiber finishes.
                while (EntryPoint.IsOnDuty)
                {
                    // Yielding comes first, so the paused branch below still hands control back to
                    // the game every frame.
                    GameFiber.Yield();

                    // While the game is paused, the pursuit refresh and the tick counting are both
                    // skipped.
                    if (Game.IsPaused || NativeFunctions.IsPauseMenuActive()) continue;

                    //Used as a global reference
                    ActivePursuit = LSPDFR.GetActivePursuit();

                    // After an update tick the count starts again, so the next rebuild comes three
                    // counted ticks later.
                    if (wasSkipped)
                    {
                        _tickCount = 0;
                        wasSkipped = false;
                    }

                    if (ActiveUnits.Count > 0)
                    {
                        // Ticks are counted only while at least one unit exists; without units the
                        // count stays where it was.
                        if (++_tickCount > MinTickCount)
                        {
                            if (_backupPedsUsingWorldTracker > 0)
                                WorldTracker.Rebuild();

                            wasSkipped = true;
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception e)
            {
                // Any other exception is logged and shown to the player, and the loop is not
                // restarted, so the fiber ends.
                Logger.LogException(e, "BackupController.cs: Process");
                BasicUI.DisplayErrorNotification();
            }
        }

        #endregion
    }
}
