/*
 * Public list of the eighteen standard backup unit kinds: police patrols, SWAT, K9 and air units,
 * then transport, medical, fire, coroner, towing and animal control.
 */
namespace PolicingRedefined.API
{
    /// <summary>
    /// Types of standard backup units.
    /// </summary>
    public enum EBackupUnit
    {
        /// <summary>
        /// The string constants in DefaultBackupTypes match these member names exactly.
        /// </summary>
        LocalPatrol,
        LocalFemalePatrol,
        StatePatrol,
        StateFemalePatrol,
        LocalSWAT,
        NooseSWAT,
        LocalK9Patrol,
        StateK9Patrol,
        LocalAir,
        NooseAir,
        PoliceTransport,
        Ambulance,
        FireDepartment,
        Coroner,
        SmallTowTruck,
        LargeTowTruck,
        FlatbedTowTruck,
        AnimalControl
    }
}
