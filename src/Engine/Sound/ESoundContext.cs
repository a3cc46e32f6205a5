namespace PolicingRedefined.Engine.Sound
{
    /// <summary>
    /// Soundcontexts identifiy a play handle on a soundset for certain soundtypes.
    /// You only need soundsets when dealing with custom sounds.
    /// </summary>
    internal enum ESoundContext
    {
        /// <summary>
        /// The implicit values are 0 to 3; Cuffs is the default.
        /// </summary>
        Cuffs,

        RetrieveVehicleWeapon,

        Breathalyzer,

        PanicButton,
    }
}
