/*
 * Defines the XML shape of the custom backup definitions: a root element named PolicingRedefined
 * holding one list per backup division, from patrol and SWAT units through air, transport,
 * medical, fire, coroner, tow trucks and animal control. Each public field maps to a wrapper
 * element of the same name, and every entry inside it is read from a CustomRegion element as a
 * BackupVehicleDivisionCustomMapping. Because XmlSerializer fills these fields directly, any
 * wrapper element missing from the file leaves its field at its default, null, so readers must
 * check for that before iterating.
 */
namespace PolicingRedefined.Backup.Customization;

using System.Xml.Serialization;

using PolicingRedefined.Backup.Customization.Models;

/// <summary>
/// IsNullable = false means the serializer never writes the root as an xsi:nil element; the root
/// name must match exactly or deserialization fails.
/// </summary>
[XmlRoot("PolicingRedefined", IsNullable = false)]
public class BackupCustomDefinitions
{
    /// <summary>
    /// Every division array uses the same CustomRegion item name, so changing the item name here
    /// without changing it on the other fields would make one division's entries unreadable from
    /// existing files.
    /// </summary>
    [XmlArray("LocalPatrol")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] LocalPatrol;

    [XmlArray("LocalFemalePatrol")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] LocalFemalePatrol;

    [XmlArray("StatePatrol")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] StatePatrol;

    [XmlArray("StateFemalePatrol")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] StateFemalePatrol;

    [XmlArray("LocalSWAT")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] LocalSWAT;

    [XmlArray("NooseSWAT")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] NooseSWAT;

    [XmlArray("LocalK9Patrol")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] LocalK9Patrol;

    [XmlArray("StateK9Patrol")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] StateK9Patrol;

    [XmlArray("LocalAir")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] LocalAir;

    [XmlArray("NooseAir")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] NooseAir;

    [XmlArray("PoliceTransport")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] PoliceTransport;

    [XmlArray("Ambulance")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] Ambulance;

    [XmlArray("FireDepartment")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] FireDepartment;

    [XmlArray("Coroner")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] Coroner;

    [XmlArray("SmallTowTruck")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] SmallTowTruck;

    [XmlArray("LargeTowTruck")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] LargeTowTruck;

    [XmlArray("FlatbedTowTruck")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] FlatbedTowTruck;

    [XmlArray("AnimalControl")]
    [XmlArrayItem("CustomRegion")]
    public BackupVehicleDivisionCustomMapping[] AnimalControl;
}
