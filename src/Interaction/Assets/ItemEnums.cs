using PolicingRedefined.Interaction.Assets;

namespace PolicingRedefined.Interaction.Assets
{
    /// <summary>
    /// The weights sum to 100 (2 + 8 + 17 + 26 + 47), so each one reads as a percentage share.
    /// </summary>
    public enum EItemChance
    {
        VeryRare = 2,

        Rare = 8,

        Normal = 17,

        Often = 26,

        VeryOften = 47
    }

    internal enum EItemColor
    {
        Green,

        Yellow,

        Red
    }

    /// <summary>
    /// This enum represents possible locations for (drug baggies e.g.) spawning.
    /// </summary>
    public enum EItemLocation
    {
        /// <summary>
        /// None = 0 is the default location.
        /// </summary>
        None,

        Anywhere,

        DriverSeat,

        PassengerSeat,

        BackLeftSeat,

        BackRightSeat,

        Trunk
    }
}
