/*
 * Gives menu items a shared translucent blue background; the other Aurora item types call
 * ApplyStyle after their base constructor to get the same look.
 */
#region Usings

using System.Drawing;
using RAGENativeUI.Elements;

#endregion

namespace PolicingRedefined.Engine.UI.Aurora;

internal sealed class AuroraItem : UIMenuItem
{
	internal static readonly Color ItemTheme = Color.FromArgb(75, 0, 57, 116);

	internal AuroraItem(string text)
		: base(text)
	{
		ApplyStyle(this);
	}

	internal AuroraItem(string text, string description)
		: base(text, description)
	{
		ApplyStyle(this);
	}

	internal static void ApplyStyle(UIMenuItem menuItem)
	{
		menuItem.BackColor = ItemTheme;
	}
}
