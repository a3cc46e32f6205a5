/*
 * Checks whether a configured key or controller button is held this frame. None counts as pressed,
 * so an unset binding never makes the check fail.
 */
using Rage;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace PolicingRedefined.Engine.Utility.Extensions
{
    internal static class UserInputExtensions
    {
        #region Keys
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool IsPressedRightNowOrNone(this Keys key) => key == Keys.None || Game.IsKeyDownRightNow(key);
        #endregion

        #region ControllerButtons
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static bool IsPressedRightNowOrNone(this ControllerButtons button) => button == ControllerButtons.None || Game.IsControllerButtonDownRightNow(button);
        #endregion
    }
}
