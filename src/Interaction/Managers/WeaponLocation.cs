namespace PolicingRedefined.Interaction.Managers
{
    /// <summary>
    /// This enum represents the favoured locations a weapon must / can be placed / discovered.
    /// </summary>
    public enum WeaponLocation
    {
        /// <summary>
        /// The implicit values are 0 to 2; FrontDoors is the default.
        /// </summary>
        FrontDoors,

        Trunk,

        Any
    }
}
