/*
 * Numeric scroller menu item for value types with a minimum, maximum and step, given the shared
 * Aurora background when constructed.
 */
#region Usings

using System;
using RAGENativeUI.Elements;

#endregion

namespace PolicingRedefined.Engine.UI.Aurora;

internal sealed class AuroraNumericScrollerItem<T> : UIMenuNumericScrollerItem<T>
	where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>
{
	public AuroraNumericScrollerItem(string text, string description, T minimum, T maximum, T step)
		: base(text, description, minimum, maximum, step)
	{
		AuroraItem.ApplyStyle(this);
	}
}
