/*
 * Three siren states from Off (0, the default) through On (2).
 */
namespace PolicingRedefined.Engine.Utility.Extensions
{
    internal enum ESirenState
    {
        Off,

        OnlyLights,

        On
    }
}
