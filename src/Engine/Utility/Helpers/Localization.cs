using Rage.Native;

namespace PolicingRedefined.Engine.Utility.Helpers
{
    /// <summary>
    /// Reads the game's localized text labels (e.g. "WT_PIST" -> "Pistol").
    /// </summary>
    internal static class Localization
    {
        internal static bool DoesTextExist(string label)
        {
            return !string.IsNullOrEmpty(label) && NativeFunction.Natives.DOES_TEXT_LABEL_EXIST<bool>(label);
        }

        /// <summary>
        /// The text of the label in the game's language, or the label itself if the game has none.
        /// </summary>
        internal static string GetText(string label)
        {
            if (string.IsNullOrEmpty(label)) return string.Empty;

            // GET_FILENAME_FOR_AUDIO_CONVERSATION is the native that returns a label's text (a.k.a. GET_LABEL_TEXT).
            string text = NativeFunction.Natives.GET_FILENAME_FOR_AUDIO_CONVERSATION<string>(label);
            return string.IsNullOrEmpty(text) || text == "NULL" ? label : text;
        }
    }
}
