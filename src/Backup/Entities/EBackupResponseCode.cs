namespace PolicingRedefined.Backup.Entities
{
    /// <summary>
    /// Response code for backup units.
    /// </summary>
    public enum EBackupResponseCode
    {
        /// <summary>
        /// Declared in ascending order, so Code1 has the lowest underlying value.
        /// </summary>
        Code1,
        Code2,
        Code3
    }
}
