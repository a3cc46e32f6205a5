/*
 * Felony stop modes; None is 0 and the default, then Auto, Manual.
 */
namespace PolicingRedefined.Interaction.Modules.TrafficStop
{
    internal enum EFelonyStopType
    {
        None,

        Auto,
        
        Manual
    }
}
