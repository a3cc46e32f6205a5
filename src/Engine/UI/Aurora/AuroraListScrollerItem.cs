/*
 * Wraps a list scroller menu item in the shared Aurora background and lets callers swap its option
 * list after construction.
 */
#region Usings

using System.Collections.Generic;
using RAGENativeUI.Elements;

#endregion

namespace PolicingRedefined.Engine.UI.Aurora;

internal sealed class AuroraListScrollerItem<T> : UIMenuListScrollerItem<T>
{
	internal new IList<T> Items
	{
		get => base.Items;
		private set => base.Items = value;
	}

	internal AuroraListScrollerItem(string text, string description, IEnumerable<T> items)
		: base(text, description, items)
	{
		AuroraItem.ApplyStyle(this);
	}

	internal AuroraListScrollerItem(string text, string description)
		: base(text, description)
	{
		AuroraItem.ApplyStyle(this);
	}

	internal void SetItems(IList<T> items)
	{
		// A null list is ignored, so the current options stay in place and no reformat happens.
		if (items == null)
		{
			return;
		}

		Items = items;
		Reformat();
	}

	internal void SetItems(params T[] items) => SetItems((IList<T>)items);
}
