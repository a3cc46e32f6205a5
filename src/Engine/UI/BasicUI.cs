/*
 * Collects small helpers that show subtitles, help text and notifications with the plugin's
 * formatting. It also builds instructional key markup for the player's current input device and
 * checks whether a new menu may open.
 */
using System.Windows.Forms;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Settings;
using Rage;
using RAGENativeUI;
using RAGENativeUI.PauseMenu;

namespace PolicingRedefined.Engine.UI;

internal static class BasicUI
{
	internal static string ErrorSubtitle;

	internal static void ClearHelpMessage()
	{
		NativeFunctions.ClearHelpMessage();
	}

	internal static void DisplayFailSubtitle(string text)
	{
		// The localized tag in brackets comes from the language settings and is followed by the
		// message text.
		Game.DisplaySubtitle($"~s~[~r~{PRSettingsHolder.LSettings.UIFail}~s~] " + text);
	}

	internal static void DisplaySuccessSubtitle(string text)
	{
		Game.DisplaySubtitle($"~s~[~r~{PRSettingsHolder.LSettings.UISuccess}~s~] " + text);
	}

	internal static void DisplayHelpMessage(string text)
	{
		Game.DisplayHelp($"~BLIP_INFO_ICON~  {text}");
	}

	internal static void DisplayHelpMessage(string text, int duration)
	{
		Game.DisplayHelp($"~BLIP_INFO_ICON~  {text}", duration);
	}

	internal static void DisplayLoadingMessage(string text, bool forever = false)
	{
		// Loading uses the instructional id of InstructionalKey.Loading wrapped in tildes, like
		// the other markup tokens.
		Game.DisplayHelp($"~{InstructionalKeyExtensions.GetId(InstructionalKey.Loading)}~ {text}", forever);
	}

	internal static void DisplayNotification(string subtitle, string text, bool isWarning = false, bool timed = true)
	{
		// Warnings swap to a different texture pair, while the sender title stays the same.
		string textureDict = isWarning ? "helicopterhud" : "3dtextures";
		string textureName = isWarning ? "targetlost" : "mpgroundlogo_cops";
		Game.DisplayNotification(textureDict, textureName, "Policing Redefined", subtitle, text);
	}

	internal static void DisplayErrorNotification()
	{
		// Uses the stored ErrorSubtitle together with the localized default error description.
		DisplayNotification(ErrorSubtitle, PRSettingsHolder.LSettings.ErrorDescription, true);
	}

	internal static void DisplayErrorNotification(string text)
	{
		DisplayNotification(ErrorSubtitle, text, true);
	}

	internal static string GetKeybindId(Keys keyboard, ControllerButtons controller)
	{
		// Keyboard markup is used if any of the three indices reports keyboard-and-mouse input
		// last; otherwise controller markup is used.
		string id = NativeFunctions.WasLastInputKeyboardAndMouse(0)
		            || NativeFunctions.WasLastInputKeyboardAndMouse(1)
		            || NativeFunctions.WasLastInputKeyboardAndMouse(2)
			? keyboard.GetInstructionalId()
			: controller.GetInstructionalId();
		return $"~{id}~";
	}

	internal static string GetKeybindId(Keys keyboard, ControllerButtons controller,
		Keys? keyboardMod, ControllerButtons? controllerMod)
	{
		bool didKeyboard = NativeFunctions.WasLastInputKeyboardAndMouse(0)
		                   || NativeFunctions.WasLastInputKeyboardAndMouse(1)
		                   || NativeFunctions.WasLastInputKeyboardAndMouse(2);

		if (didKeyboard)
		{
			string idKeyboard = keyboard.GetInstructionalId();

			// Example: with a modifier set the result is ~modId~ + ~keyId~, while a null or None
			// modifier gives just ~keyId~.
			return keyboardMod is null or Keys.None
				? $"~{idKeyboard}~"
				// KM + KM
				: $"~{keyboardMod.Value.GetInstructionalId()}~ + ~{idKeyboard}~";
		}

		string idController = controller.GetInstructionalId();

		return controllerMod is null or ControllerButtons.None
			? $"~{idController}~"
			: $"~{controllerMod.Value.GetInstructionalId()}~ + ~{idController}~";
	}

	internal static bool MenuRequirements()
	{
		// A menu may open only when no menu or pause menu is visible and the global block flag is
		// off.
		return !UIMenu.IsAnyMenuVisible
		       && !TabView.IsAnyPauseMenuVisible
		       && !Utility.Helper.BlockAllMenusFromOpening;
	}
}
