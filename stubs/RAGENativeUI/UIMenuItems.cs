// Stand-in for RAGENativeUI: menu items (plain, list scroller, numeric scroller) with their values and events.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RAGENativeUI.Elements;

public delegate void ItemScrollerEvent(UIMenuScrollerItem sender, int oldIndex, int newIndex);

public class UIMenuItem
{
    public UIMenuItem(string text)
        : this(text, string.Empty)
    {
    }

    public UIMenuItem(string text, string description)
    {
        Text = text;
        Description = description;
    }

    public event ItemActivatedEvent? Activated;

    public string Text { get; set; }
    public string? Description { get; set; }
    public bool Enabled { get; set; } = true;
    public bool Selected { get; set; }
    public string? RightLabel { get; set; }
    public Color BackColor { get; set; } = Color.Empty;
    public TextStyle TextStyle { get; set; } = new(TextFont.ChaletLondon, Color.WhiteSmoke, 0.35f, TextJustification.Left);

    /// <summary>The menu the item was added to, or null.</summary>
    public UIMenu? Parent { get; set; }

    /// <summary>Whether Up/Down can stop on the item: enabled, or a scroller that scrolls while disabled.</summary>
    public bool IsSelectable => Enabled || this is UIMenuScrollerItem { ScrollingEnabledWhenDisabled: true };

    public void RaiseActivated(UIMenu sender)
    {
        Activated?.Invoke(sender, this);
    }
}

public abstract class UIMenuScrollerItem : UIMenuItem
{
    private int _index;

    protected UIMenuScrollerItem(string text, string description)
        : base(text, description)
    {
    }

    public event ItemScrollerEvent? IndexChanged;

    public bool ScrollingEnabled { get; set; } = true;

    /// <summary>Whether Left/Right still change the option while the item is disabled (the item stays selectable then).</summary>
    public bool ScrollingEnabledWhenDisabled { get; set; }

    public abstract int OptionCount { get; }

    public bool IsEmpty => OptionCount == 0;

    public abstract string OptionText { get; }

    /// <summary>The selected option, -1 while there is none; setting it raises IndexChanged.</summary>
    public int Index
    {
        get => IsEmpty ? -1 : Math.Min(_index, OptionCount - 1);
        set => SetIndex(IsEmpty ? 0 : Math.Max(0, Math.Min(value, OptionCount - 1)), Index);
    }

    /// <summary>Right on the item: the next option, wrapping around.</summary>
    public void ScrollToNextOption(UIMenu? menu = null)
    {
        if (!IsEmpty)
        {
            SetIndex(_index >= OptionCount - 1 ? 0 : _index + 1, _index);
        }
    }

    /// <summary>Left on the item: the previous option, wrapping around (the last one if the index is past the end).</summary>
    public void ScrollToPreviousOption(UIMenu? menu = null)
    {
        if (!IsEmpty)
        {
            SetIndex(_index <= 0 ? OptionCount - 1 : Math.Min(_index - 1, OptionCount - 1), _index);
        }
    }

    /// <summary>Left (-1) or Right (+1) on the item in a menu.</summary>
    public void Scroll(UIMenu menu, int step)
    {
        if ((!Enabled && !ScrollingEnabledWhenDisabled) || !ScrollingEnabled)
        {
            return;
        }

        if (step < 0)
        {
            ScrollToPreviousOption(menu);
        }
        else
        {
            ScrollToNextOption(menu);
        }
    }

    private void SetIndex(int newIndex, int oldIndex)
    {
        _index = newIndex;
        if (newIndex != oldIndex)
        {
            IndexChanged?.Invoke(this, oldIndex, newIndex);
        }
    }
}

public class UIMenuListScrollerItem<T> : UIMenuScrollerItem
{
    private IList<T> _items = new List<T>();
    private Func<T, string> _formatter = DefaultFormatter;

    public UIMenuListScrollerItem(string text, string description, IEnumerable<T> items)
        : base(text, description)
    {
        _items = items.ToList();
    }

    public UIMenuListScrollerItem(string text, string description)
        : base(text, description)
    {
    }

    public IList<T> Items
    {
        get => _items;
        set
        {
            _items = value ?? new List<T>();
            Reformat();
        }
    }

    public Func<T, string> Formatter
    {
        get => _formatter;
        set
        {
            _formatter = value ?? DefaultFormatter;
            Reformat();
        }
    }

    public override int OptionCount => _items.Count;

    public override string OptionText => IsEmpty ? string.Empty : _formatter(_items[Index]);

    public T SelectedItem
    {
        get => IsEmpty ? default! : _items[Index];
        set
        {
            int index = _items.IndexOf(value);
            if (index >= 0)
            {
                Index = index;
            }
        }
    }

    /// <summary>Keeps the index within the current items.</summary>
    public void Reformat()
    {
        if (!IsEmpty && Index >= 0)
        {
            Index = Index;
        }
    }

    private static string DefaultFormatter(T item) => item?.ToString() ?? string.Empty;
}

public class UIMenuNumericScrollerItem<T> : UIMenuScrollerItem
    where T : struct, IComparable, IFormattable, IConvertible, IComparable<T>, IEquatable<T>
{
    public UIMenuNumericScrollerItem(string text, string description, T minimum, T maximum, T step)
        : base(text, description)
    {
        Minimum = minimum;
        Maximum = maximum;
        Step = step;
    }

    public T Minimum { get; set; }
    public T Maximum { get; set; }
    public T Step { get; set; }
    public Func<T, string> Formatter { get; set; } = v => v.ToString(null, null);

    /// <summary>The value: Minimum plus Index steps; setting it selects the nearest step within the range.</summary>
    public T Value
    {
        get => FromDecimal(ToDecimal(Minimum) + Math.Max(0, Index) * ToDecimal(Step));
        set
        {
            decimal step = ToDecimal(Step);
            Index = step <= 0 ? 0 : (int)Math.Round((ToDecimal(value) - ToDecimal(Minimum)) / step);
        }
    }

    public override int OptionCount
    {
        get
        {
            decimal step = ToDecimal(Step);
            decimal range = ToDecimal(Maximum) - ToDecimal(Minimum);
            return step <= 0 || range < 0 ? 0 : (int)Math.Floor(range / step) + 1;
        }
    }

    public override string OptionText => IsEmpty ? string.Empty : Formatter(Value);

    private static decimal ToDecimal(T value) => value.ToDecimal(null);

    private static T FromDecimal(decimal value) => (T)Convert.ChangeType(value, typeof(T));
}
