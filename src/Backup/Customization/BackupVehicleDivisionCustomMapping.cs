/*
 * Describes the XML shape of one named distribution: a name attribute, a Zones list of Zone
 * strings, and the VehicleDivision items the weighted picker is built from.
 */
namespace PolicingRedefined.Backup.Customization;

using System.Xml.Serialization;

using PolicingRedefined.Backup.Customization.Models;

public sealed class BackupVehicleDivisionCustomMapping
{
    [XmlAttribute("name")]
    public string Name;

    [XmlArray("Zones")]
    [XmlArrayItem("Zone")]
    public string[] Zones;

    [XmlArrayItem("VehicleDivision")]
    public BackupVehicleDivision[] VehicleDivisions;
}
