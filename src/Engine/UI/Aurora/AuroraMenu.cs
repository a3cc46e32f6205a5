/*
 * Builds themed menus that add themselves to the shared menu pool when constructed and draw their
 * own description panel. Open and Close are the only ways this class changes visibility. Close
 * records the highlighted item and Open restores it when it is still present, so reopening returns
 * to the same row.
 */
#region Usings

using System.Drawing;
using PolicingRedefined.Engine.Natives;
using PolicingRedefined.Engine.Utility;
using PolicingRedefined.Engine.Utility.Extensions;
using PolicingRedefined.Settings;
using Rage;
using RAGENativeUI;
using RAGENativeUI.Elements;

#endregion

namespace PolicingRedefined.Engine.UI.Aurora;

internal sealed class AuroraMenu : UIMenu
{
	private const string CommonTxd = "commonmenu";
	private const string BackgroundTextureName = "gradient_bgd";

	private static readonly Color MenuTheme = Color.FromArgb(255, 0, 57, 116);

	private static readonly Color MenuBackground = Color.FromArgb(186, 0, 0, 0);
	private UIMenuItem? _lastSelectedItem;

	internal new bool Visible
	{
		get => base.Visible;
		private set => base.Visible = value;
	}

	/// <summary>
	/// When false, Close records no selection and Open leaves the current selection alone.
	/// </summary>
	internal bool ReselectLastItem = true;

	internal AuroraMenu(string subtitle)
		: this("Policing Redefined", subtitle)
	{
	}

	internal AuroraMenu(string title, string subtitle)
		: base(title, subtitle)
	{
		Construct();
	}

	internal AuroraMenu(string title, string subtitle, Point offset)
		: base(title, subtitle, offset)
	{
		Construct();
	}

	internal AuroraMenu(string title, string subtitle, Point offset, Texture customBanner)
		: base(title, subtitle, offset, customBanner)
	{
		Construct();
	}

	internal AuroraMenu(string title, string subtitle, Point offset, string? spriteLibrary, string? spriteName)
		: base(title, subtitle, offset, spriteLibrary!, spriteName!)
	{
		Construct();
	}

	internal void Open()
	{
		this.ResizeMenu();
		Visible = true;
		// The saved item may have been removed since Close, so it is looked up in MenuItems before
		// its index is used.
		if (ReselectLastItem && _lastSelectedItem != null && MenuItems.Contains(_lastSelectedItem))
		{
			CurrentSelection = MenuItems.IndexOf(_lastSelectedItem);
		}
	}

	internal void Close()
	{
		if (Visible)
		{
			Visible = false;
		}

		if (ReselectLastItem)
		{
			// Recorded even when the menu was already hidden.
			_lastSelectedItem = CurrentItem;
		}
	}

	protected override void DrawDescription(float x, ref float y)
	{
		if (DescriptionOverride == null && !HasSelection)
		{
			return;
		}

		// An override takes precedence over the highlighted item's own description.
		string description = DescriptionOverride ?? MenuItems[CurrentSelection].Description!;
		if (string.IsNullOrWhiteSpace(description))
		{
			return;
		}

		y += 0.00555552f;
		float width = AdjustedWidth;
		float textLeft = x + 0.0046875f;
		float textRight = x + width - 0.0046875f;
		TextStyle descriptionStyle = DescriptionStyle;
		descriptionStyle.Wrap = (textLeft, textRight);
		int lineCount = RNUINative.TxtGetLineCount(description, descriptionStyle, textLeft, y + 0.00277776f);
		// Worked example: two lines with character height h give 2h + 0.018055439 + 0.0069444,
		// which is 2h plus about 0.025.
		float height = descriptionStyle.CharacterHeight * (float)lineCount + 0.018055439f + 0.0069444f * (float)(lineCount - 1);

		// The gradient sprite is drawn first, then the translucent item color over it, then the
		// separator strip along the top edge, then the text, so each layer paints over the
		// previous one.
		RNUINative.DrawSprite(CommonTxd, BackgroundTextureName, x + width * 0.5f, y + height * 0.5f - 0.00138888f, width, height, MenuBackground);
		RNUINative.DrawRect(x + width * 0.5f, y + height * 0.5f - 0.00138888f, width, height, AuroraItem.ItemTheme);

		RNUINative.DrawRect(x + width * 0.5f, y - 0.00138888f, width, 0.00277776f, DescriptionSeparatorColor);

		RNUINative.TxtDisplay(description, descriptionStyle, textLeft, y + 0.00277776f);
		// Advancing y lets anything drawn after the description start below the panel.
		y += height;
	}

	private void Construct()
	{
		// Mouse control and camera movement are set as opposites from the same setting.
		MouseControlsEnabled = PRSettingsHolder.ISettings.AllowMenuMouseControl;
		AllowCameraMovement = !PRSettingsHolder.ISettings.AllowMenuMouseControl;
		TitleStyle = new TextStyle(TextFont.FontThree, TitleStyle.Current.Color, 1f, TextJustification.Left);
		FriendlyName = nameof(AuroraMenu) + ":" + TitleText;
		SetBannerType(MenuTheme);
		DescriptionSeparatorColor = MenuTheme;
		CounterOverride = "V" + Helper.PluginVersion;
		MenuController.MenuPool.Add(this);
	}
}
