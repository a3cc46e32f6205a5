/*
 * Maps a three-way siren state onto a vehicle's emergency lights and siren sound.
 */
using Rage;
using System.Runtime.CompilerServices;

namespace PolicingRedefined.Engine.Utility.Extensions
{
    internal static class SirenExtensions
    {
        internal static void SetSiren(this Vehicle vehicle, ESirenState sirenState)
        {
            switch (sirenState)
            {
                case ESirenState.OnlyLights:
                    vehicle.SetSiren(true, false);
                    break;
                case ESirenState.On:
                    vehicle.SetSiren(true, true);
                    break;
                // Values other than OnlyLights and On, including undefined enum values, turn both
                // lights and sound off.
                default:
                case ESirenState.Off:
                    vehicle.SetSiren(false, false);
                    break;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static void SetSiren(this Vehicle vehicle, bool lightsOn, bool sirenOn)
        {
            // Lights map to IsSirenOn and sound to the inverse of IsSirenSilent; e.g. OnlyLights
            // sets IsSirenOn true and IsSirenSilent true.
            vehicle.IsSirenOn = lightsOn;
            vehicle.IsSirenSilent = !sirenOn;
        }
    }
}
