/*
 * Spawns a transport unit for one suspect, wraps its vehicle as a police car and its peds as
 * patrol officers, and links the suspect's runtime data to the new unit. The constructor order
 * matters: the suspect is stored first, then the unit is spawned, then PrepareSuspect runs, and
 * FinalizeConstructor runs last. PrepareSuspect can therefore point the suspect's data at a unit
 * that already has its vehicle and peds.
 */
using Rage;
using PolicingRedefined.Backup.Entities.BackupPeds.Police;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Interaction.Assets.PedAttributes;
using System;
using System.Collections.Generic;

namespace PolicingRedefined.Backup.Entities.BackupUnits
{
    internal sealed class PrisonerTransportUnit : BackupUnit
    {
        private readonly Ped _suspect;

        internal PrisonerTransportUnit(Ped suspect) : this(Helper.MainPlayer.Position, suspect) { }

        internal PrisonerTransportUnit(Vector3 position, Ped suspect) : base(position, "PoliceTransport")
        {
            _suspect = suspect;

            SpawnUnit(position);
            PrepareSuspect();

            FinalizeConstructor();
        }

        private void SpawnUnit(Vector3 aroundPosition)
        {
            Division.SpawnUnitVariation(aroundPosition, out SpawnLocation, out Vehicle vehicle, out List<Ped> peds, true, false, 0);
            Vehicle = BackupVehicle.PoliceCar(vehicle);
            Peds = new List<BackupPed>(peds.Count);
            foreach (Ped ped in peds)
            {
                Peds.Add(new BasePolicePed(ped, this, Division, ECombatAIType.Patrol, "Police Officer"));
            }
        }

        private void PrepareSuspect()
        {
            // The suspect's runtime data is looked up from _suspect, so the field must be set
            // before this runs.
            PedRuntimeData pedData = PedRuntimeDataController.GetPedRuntimeData(_suspect);
            // The pending flag is cleared in the same step that the link is set, so the suspect's
            // data goes straight from "transport being created" to linked to this unit.
            pedData.CreatingTransportUnit = false;
            pedData.AssociatedTransportUnit = this;
        }
    }
}
