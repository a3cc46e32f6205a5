/*
 * Spawns a helicopter backup unit near a position, wraps its vehicle and crew, and ties its
 * lifetime to the pursuit-ended event. The constructor spawns the unit, subscribes to
 * OnPursuitEnded and then calls FinalizeConstructor. When any pursuit ends, the handler ignores
 * the handle and calls Dismiss, which also unsubscribes. AttachToPursuit adds the helicopter's
 * occupants to the currently active pursuit and does nothing when no pursuit is active.
 */
using LSPD_First_Response.Mod.API;
using Rage;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Engine.Utility;
using System;
using System.Collections.Generic;

namespace PolicingRedefined.Backup.Entities.BackupUnits
{
    internal sealed class PoliceHelicopter : BackupUnit
    {
        /// <summary>
        /// Without an explicit position, the unit spawns around the main player's current position.
        /// </summary>
        internal PoliceHelicopter(string heliType) : this(Helper.MainPlayer.Position, heliType) { }
        
        internal PoliceHelicopter(Vector3 position, string heliType) : base(position, heliType)
        {
            SpawnUnit(position);

            Events.OnPursuitEnded += Events_OnPursuitEnded;

            FinalizeConstructor();
        }

        private void Events_OnPursuitEnded(LHandle handle)
        {
            Dismiss();
        }

        private void SpawnUnit(Vector3 aroundPosition)
        {
            Division.SpawnUnitVariation(aroundPosition, out SpawnLocation, out Vehicle vehicle, out List<Ped> peds);
            Vehicle = BackupVehicle.PoliceHelicopter(vehicle);
            Peds = new List<BackupPed>(peds.Count);
            foreach (Ped ped in peds)
            {
                BasePolicePed basePolicePed = new BasePolicePed(ped, this, Division);
                Peds.Add(basePolicePed);
                // Each crew ped's blip is deleted right after its wrapper is made, so the crew
                // carries no blip of its own; the null check covers a ped with no blip.
                basePolicePed.Blip?.Delete();
            }
        }

        internal void AttachToPursuit()
        {
            LHandle pursuit = Functions.GetActivePursuit();
            if (pursuit == null)
            {
                return;
            }
            // This loops over the vehicle's current occupants rather than Peds, so only whoever is
            // seated in the helicopter when this is called joins the pursuit.
            foreach (var heliCop in Vehicle.Entity.Occupants)
            {
                Functions.AddCopToPursuit(pursuit, heliCop);
            }
        }
        
        internal override void Dismiss(bool setPedsAsNonPersistent = true)
        {
            base.Dismiss(setPedsAsNonPersistent);
            // Unsubscribing here keeps a later pursuit end from calling Dismiss again on an
            // already dismissed unit.
            Events.OnPursuitEnded -= Events_OnPursuitEnded;
        }
    }
}
