/*
 * Optional extra vehicle data that XmlSerializer reads as a polymorphic element, with the subtype
 * chosen by its XmlType name. Only the two subtypes set IsValidType in their constructors, so a
 * vehicle writes ExtraData only when it holds one of them. Each subtype stores float offsets with
 * defaults and exposes them as a Vector2 or Vector3.
 */
namespace PolicingRedefined.Backup.Customization.Models
{
    using System.Xml.Serialization;

    using Rage;

    /// <summary>
    /// A data class for extra vehicle data.
    /// </summary>
    [XmlInclude(typeof(AnimalControlData))]
    [XmlInclude(typeof(TowTruckData))]
    public class ExtraBackupVehicleData
    {
        #region Properties

        /// <summary>
        /// Only derived types in this assembly can set it; a bare base instance keeps false.
        /// </summary>
        [XmlIgnore]
        internal bool IsValidType { get; private protected set; }

        #endregion Properties
    }

    [XmlType("AnimalControlData")]
    public sealed class AnimalControlData : ExtraBackupVehicleData
    {
        #region Constructors

        public AnimalControlData()
        {
            this.IsValidType = true;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// With default fields this is (0, -1.7).
        /// </summary>
        [XmlIgnore]
        internal Vector2 Offset => new Vector2(this.OffsetX, this.OffsetY);

        #endregion Properties

        #region Fields

        [XmlAttribute("delete_animal")]
        public bool DeleteAnimal;

        [XmlAttribute("offset_x")]
        public float OffsetX = default;

        [XmlAttribute("offset_y")]
        public float OffsetY = -1.7F;

        #endregion Fields
    }

    [XmlType("TowTruckData")]
    public sealed class TowTruckData : ExtraBackupVehicleData
    {
        #region Constructors

        public TowTruckData()
        {
            this.IsValidType = true;
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// With default fields this is (0, -2.2, 1).
        /// </summary>
        [XmlIgnore]
        internal Vector3 Offset => new Vector3(this.OffsetX, this.OffsetY, this.OffsetZ);

        #endregion Properties

        #region Fields

        [XmlAttribute("offset_x")]
        public float OffsetX = default;

        [XmlAttribute("offset_y")]
        public float OffsetY = -2.2F;

        [XmlAttribute("offset_z")]
        public float OffsetZ = 1F;

        #endregion Fields
    }
}
