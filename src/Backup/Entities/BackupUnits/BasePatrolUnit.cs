/*
 * Police patrol unit that spawns a police car with a crew of PolicePed members and adapts how it
 * leaves to pursuits and traffic stops. Outside a pursuit, DismissAndCruise behaves as in the base
 * class. During a pursuit the unit is dismissed at once, peds not in the pursuit lose persistence,
 * and pursuing officers are left as they are. Dismissal also drops the unit from the dispatch list
 * of active traffic stop backups.
 */
namespace PolicingRedefined.Backup.Entities.BackupUnits
{
    using BackupPeds.Police;
    using Customization;
    using Customization.Models;
    using Engine;
    using Engine.Utility;
    using Engine.Utility.Extensions;
    using Engine.Utility.Helpers;
    using Modules.Dispatch;
    using Rage;

    using static LSPD_First_Response.Mod.API.Functions;

    internal class BasePatrolUnit : BackupUnit
    {
        internal bool IsTrafficStopBackup => DispatchController.ActiveTrafficStopBackup.Contains(this);

        /// <summary>
        /// Spawns nothing; meant for derived units that fill Vehicle and Peds themselves and then
        /// call FinalizeConstructor.
        /// </summary>
        private protected BasePatrolUnit(Vector3 position, string patrolType)
            : base(position, patrolType) { }

        /// <summary>
        /// Spawns around the player's current position.
        /// </summary>
        internal BasePatrolUnit(string patrolType)
            : this(Helper.MainPlayer.Position, patrolType, true) { }

        internal BasePatrolUnit(Vector3 position, string patrolType, bool useAroundPos)
            : base(position, patrolType)
        {
            SpawnUnit(position, useAroundPos);
            FinalizeConstructor();
        }

        internal override void PreCruiseAndDismiss()
        {
            base.PreCruiseAndDismiss();
            for (int i = Peds.Count - 1; i >= 0; i--)
            {
                // Only PolicePed members get the Dismiss status; other ped types are left
                // unchanged.
                if (Peds[i] is PolicePed ped)
                {
                    ped.Status = EPolicePedStatus.Dismiss;
                }
            }
        }

        internal override void DismissAndCruise(bool openManagerMenu = false, bool force = false)
        {
            if (!PursuitHelper.IsPursuitActive)
            {
                base.DismissAndCruise(openManagerMenu, force);
                return;
            }

            Logger.LogDebug($"[{this}]: Marking this unit as dismissed because DismissAndCruise was called during an active pursuit.");
            // Passing false keeps all peds persistent during teardown; the loop below then
            // releases only the peds not taking part in the pursuit.
            Dismiss(false);

            for (int i = Peds.Count - 1; i >= 0; i--)
            {
                BackupPed ped = Peds[i];
                if (ped.Exists() && !IsPedInPursuit(ped))
                {
                    ped.Entity.SetPersistent(false);
                }
            }
        }

        internal override void Dismiss(bool setPedsAsNonPersistent = true)
        {
            // Checked here because base.Dismiss clears IsValid, so a repeat call must not reach
            // the traffic stop cleanup.
            if (!IsValid)
            {
                return;
            }

            base.Dismiss(setPedsAsNonPersistent);

            if (IsTrafficStopBackup)
            {
                DispatchController.ActiveTrafficStopBackup.Remove(this);
            }
        }

        private void SpawnUnit(Vector3 position, bool useAroundPos)
        {
            Division.SpawnUnitVariation(
                position,
                out SpawnLocation,
                out Vehicle vehicle,
                out System.Collections.Generic.List<Ped> peds,
                useAroundPos,
                false,
                -1);

            Vehicle = BackupVehicle.PoliceCar(vehicle);
            Peds = new System.Collections.Generic.List<BackupPed>(peds.Count);

            foreach (Ped ped in peds)
            {
                Peds.Add(new PolicePed(ped, this, Division, ECombatAIType.Patrol));
            }
        }
    }
}
