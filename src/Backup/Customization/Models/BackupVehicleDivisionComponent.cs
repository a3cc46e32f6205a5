/*
 * Abstract base that makes every concrete subclass implement the internal Finish step.
 */
namespace PolicingRedefined.Backup.Customization.Models
{
    using System.Xml.Serialization;

    public abstract class BackupVehicleDivisionComponent
    {
        #region Methods

        internal abstract void Finish();

        #endregion Methods
    }
}
