/*
 * Internal string keys for the eighteen standard backup kinds. Each constant's value is its own
 * identifier, and each spells the matching EBackupUnit member name, in the same order.
 */
namespace PolicingRedefined.Backup.Customization
{
    internal static class DefaultBackupTypes
    {
        /// <summary>
        /// Keep these strings in step with EBackupUnit when adding or renaming a unit, since
        /// matching spelling is the only link shown between the two lists.
        /// </summary>
        internal const string LocalPatrol = "LocalPatrol";
        internal const string LocalFemalePatrol = "LocalFemalePatrol";
        internal const string StatePatrol = "StatePatrol";
        internal const string StateFemalePatrol = "StateFemalePatrol";
        internal const string LocalSWAT = "LocalSWAT";
        internal const string NooseSWAT = "NooseSWAT";
        internal const string LocalK9Patrol = "LocalK9Patrol";
        internal const string StateK9Patrol = "StateK9Patrol";
        internal const string LocalAir = "LocalAir";
        internal const string NooseAir = "NooseAir";
        internal const string PoliceTransport = "PoliceTransport";
        internal const string Ambulance = "Ambulance";
        internal const string FireDepartment = "FireDepartment";
        internal const string Coroner = "Coroner";
        internal const string SmallTowTruck = "SmallTowTruck";
        internal const string LargeTowTruck = "LargeTowTruck";
        internal const string FlatbedTowTruck = "FlatbedTowTruck";
        internal const string AnimalControl = "AnimalControl";
    }
}
