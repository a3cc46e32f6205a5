/*
 * Requests a headshot of a ped from the game and waits for it. It then wraps the handle and
 * texture name until Dismiss unregisters the headshot.
 */
using PolicingRedefined.Engine;
using PolicingRedefined.Engine.Natives;
using Rage;

namespace PolicingRedefined.Interaction.Assets.PedAttributes
{
    /// <summary>
    /// Internal sealed class that returns ped mugshot textures from the game.
    /// </summary>
    internal sealed class PedMugshot
    {
        private int _handle;
        /// <summary>
        /// The headshot texture.
        /// </summary>
        internal readonly string Texture;
        /// <summary>
        /// A headshot of the specified ped.
        /// </summary>
        internal static bool FromPed(Ped ped, out PedMugshot pedMugshot)
        {
            pedMugshot = null;

            Logger.LogDebug($"PedHeadshot: Generating ({ped.Model.Name}).");

            var handle = NativeFunctions.RegisterHeadshot(ped);

            // Yields the current fiber for at most 5000 ms until the headshot is valid and ready,
            // so this must run inside a GameFiber.
            GameFiber.WaitWhile(() => !NativeFunctions.IsHeadshotValid(handle) || !NativeFunctions.IsHeadshotReady(handle), 5000);

            // The wait also ends on timeout, so the state is checked again. On failure pedMugshot
            // stays null.
            if (!NativeFunctions.IsHeadshotValid(handle) || !NativeFunctions.IsHeadshotReady(handle))
            {
                return false;
            }

            var texture = NativeFunctions.GetHeadshotTxdString(handle);
            pedMugshot = new PedMugshot(handle, texture);

            Logger.LogDebug($"PedHeadshot: Generated ({ped.Model.Name}).");
            return true;
        }
        private PedMugshot(int handle, string texture)
        {
            _handle = handle;
            Texture = texture;
        }
        internal void Dismiss()
        {
            // -1 marks a dismissed handle, so repeated calls do nothing.
            if (_handle == -1)
            {
                return;
            }

            NativeFunctions.UnregisterHeadshot(_handle);
            _handle = -1;
        }
    }
}
