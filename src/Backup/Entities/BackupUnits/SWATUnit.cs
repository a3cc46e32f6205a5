/*
 * Spawns a SWAT unit for a named type, wrapping its vehicle as a police car and each ped as a
 * PolicePed with SWAT combat AI. The useAroundPos flag defaults to true and is passed straight to
 * SpawnUnitVariation. The one-argument constructor uses the player's position.
 */
using PolicingRedefined.Backup.Customization.Models;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Engine.Utility;
using Rage;
using System;
using System.Collections.Generic;

namespace PolicingRedefined.Backup.Entities.BackupUnits
{
    internal sealed class SWATUnit : BasePatrolUnit
    {
        internal SWATUnit(string swatType) : this(Helper.MainPlayer.Position, swatType) { }

        internal SWATUnit(Vector3 position, string swatType, bool useAroundPos = true) : base(position, swatType)
        {
            SpawnUnit(position, useAroundPos);
            FinalizeConstructor();
        }

        private void SpawnUnit(Vector3 position, bool useAroundPos)
        {
            Division.SpawnUnitVariation(position, out SpawnLocation, out Vehicle vehicle, out List<Ped> peds, useAroundPos);
            Vehicle = BackupVehicle.PoliceCar(vehicle);
            Peds = new List<BackupPed>(peds.Count);
            foreach (Ped ped in peds)
            {
                Peds.Add(new PolicePed(ped, this, Division, ECombatAIType.Swat));
            }
        }
    }
}
