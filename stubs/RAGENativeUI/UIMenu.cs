// Stand-in for RAGENativeUI: the menu, its items, selection, child menus, events and text drawing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using Rage;
using RAGENativeUI.Elements;

namespace RAGENativeUI;

public delegate void ItemActivatedEvent(UIMenu sender, UIMenuItem selectedItem);
public delegate void ItemSelectEvent(UIMenu sender, UIMenuItem selectedItem, int index);
public delegate void IndexChangedEvent(UIMenu sender, int newIndex);
public delegate void MenuCloseEvent(UIMenu sender);

public class UIMenu
{
    private static readonly HashSet<UIMenu> VisibleMenus = new();
    private bool _visible;
    private int _currentSelection;
    private string? _lastDrawn;

    public UIMenu(string title, string subtitle)
        : this(title, subtitle, Point.Empty)
    {
    }

    public UIMenu(string title, string subtitle, Point offset)
    {
        TitleText = title;
        SubtitleText = subtitle;
        Offset = offset;
    }

    public UIMenu(string title, string subtitle, Point offset, Texture customBanner)
        : this(title, subtitle, offset)
    {
        CustomBanner = customBanner;
    }

    public UIMenu(string title, string subtitle, Point offset, string spriteLibrary, string spriteName)
        : this(title, subtitle, offset)
    {
        BannerSprite = (spriteLibrary, spriteName);
    }

    public static bool IsAnyMenuVisible => VisibleMenus.Count != 0;

    public event ItemSelectEvent? OnItemSelect;
    public event IndexChangedEvent? OnIndexChange;
    public event MenuCloseEvent? OnMenuClose;

    public string TitleText { get; set; }
    public string SubtitleText { get; set; }
    public string? FriendlyName { get; set; }
    public Point Offset { get; set; }
    public Texture? CustomBanner { get; set; }
    public (string Library, string Name)? BannerSprite { get; set; }
    public Color? BannerColor { get; private set; }
    public TextStyle TitleStyle { get; set; } = new(TextFont.HouseScript, Color.White, 1.025f, TextJustification.Center);
    public TextStyle SubtitleStyle { get; set; } = new(TextFont.ChaletLondon, Color.White, 0.35f, TextJustification.Left);
    public TextStyle DescriptionStyle { get; set; } = new(TextFont.ChaletLondon, Color.White, 0.35f, TextJustification.Left);
    public Color DescriptionSeparatorColor { get; set; } = Color.Black;
    public string? DescriptionOverride { get; set; }
    public string? CounterOverride { get; set; }
    public bool MouseControlsEnabled { get; set; } = true;
    public bool AllowCameraMovement { get; set; }
    public float Width { get; set; } = 0.225f;
    public float AdjustedWidth => Width;

    public List<UIMenuItem> MenuItems { get; } = new();
    public Dictionary<UIMenuItem, UIMenu> Children { get; } = new();
    public UIMenu? ParentMenu { get; set; }
    public UIMenuItem? ParentItem { get; set; }

    public bool HasSelection => _currentSelection >= 0 && _currentSelection < MenuItems.Count;

    public UIMenuItem? CurrentItem => HasSelection ? MenuItems[_currentSelection] : null;

    public int CurrentSelection
    {
        get => HasSelection ? _currentSelection : -1;
        set
        {
            _currentSelection = MenuItems.Count == 0 ? -1 : Math.Max(0, Math.Min(value, MenuItems.Count - 1));
            UpdateSelected();
        }
    }

    public bool Visible
    {
        get => _visible;
        set
        {
            _visible = value;
            if (value)
            {
                VisibleMenus.Add(this);
                UpdateSelected();
            }
            else
            {
                VisibleMenus.Remove(this);
                _lastDrawn = null;
            }
        }
    }

    /// <summary>
    /// Only stores the colour; RAGENativeUI shows it as a plain coloured banner in place of the
    /// banner sprite.
    /// </summary>
    public void SetBannerType(Color color)
    {
        BannerColor = color;
    }

    public void AddItem(UIMenuItem item)
    {
        item.Parent = this;
        MenuItems.Add(item);
        if (MenuItems.Count == 1)
        {
            _currentSelection = 0;
        }

        UpdateSelected();
    }

    public void AddItems(IEnumerable<UIMenuItem> items)
    {
        foreach (UIMenuItem item in items.ToList())
        {
            AddItem(item);
        }
    }

    public void AddItems(params UIMenuItem[] items)
    {
        AddItems((IEnumerable<UIMenuItem>)items);
    }

    public void RemoveItemAt(int index)
    {
        if (index < 0 || index >= MenuItems.Count)
        {
            return;
        }

        UIMenuItem item = MenuItems[index];
        MenuItems.RemoveAt(index);
        item.Parent = null;
        item.Selected = false;
        if (index < _currentSelection || _currentSelection >= MenuItems.Count)
        {
            _currentSelection--;
        }

        UpdateSelected();
    }

    public void Clear()
    {
        foreach (UIMenuItem item in MenuItems)
        {
            item.Parent = null;
            item.Selected = false;
        }

        MenuItems.Clear();
        _currentSelection = -1;
    }

    public void RefreshIndex()
    {
        _currentSelection = MenuItems.Count == 0 ? -1 : 0;
        UpdateSelected();
    }

    public void BindMenuToItem(UIMenu menuToBind, UIMenuItem itemToBindTo)
    {
        menuToBind.ParentMenu = this;
        menuToBind.ParentItem = itemToBindTo;
        Children[itemToBindTo] = menuToBind;
    }

    /// <summary>Each item with whether it is the selected one and its index in <see cref="MenuItems" />.</summary>
    public IEnumerable<(UIMenuItem item, bool isFocused, int visibleIndex)> IterateVisibleItems()
    {
        for (int i = 0; i < MenuItems.Count; i++)
        {
            yield return (MenuItems[i], i == _currentSelection, i);
        }
    }

    public void MoveToNextItem() => MoveSelection(1);

    public void MoveToPreviousItem() => MoveSelection(-1);

    /// <summary>Moves the selection over the selectable items, wrapping around, and raises OnIndexChange.</summary>
    private void MoveSelection(int step)
    {
        int count = MenuItems.Count;
        if (count == 0)
        {
            return;
        }

        int index = HasSelection ? _currentSelection : (step > 0 ? -1 : count);
        for (int i = 0; i < count; i++)
        {
            index = ((index + step) % count + count) % count;
            if (MenuItems[index].IsSelectable)
            {
                CurrentSelection = index;
                OnIndexChange?.Invoke(this, index);
                return;
            }
        }
    }

    /// <summary>Enter on the selected item: opens its bound child menu, raises its Activated and OnItemSelect.</summary>
    public void SelectItem()
    {
        UIMenuItem? item = CurrentItem;
        if (item == null || !item.Enabled)
        {
            return;
        }

        int index = _currentSelection;
        if (Children.TryGetValue(item, out UIMenu child))
        {
            Visible = false;
            child.Visible = true;
        }

        item.RaiseActivated(this);
        OnItemSelect?.Invoke(this, item, index);
    }

    /// <summary>Back: closes the menu, reopens its parent if any, raises OnMenuClose.</summary>
    public void GoBack()
    {
        Visible = false;
        if (ParentMenu != null)
        {
            ParentMenu.Visible = true;
        }

        OnMenuClose?.Invoke(this);
    }

    /// <summary>Handles this frame's Up/Down/Left/Right/Return/Back key presses; true if any was handled.</summary>
    public bool ProcessControl()
    {
        // Only keyboard keys are read, and at most one acts per frame in this order, so Up wins
        // over Return; RAGENativeUI reads the game's controls, gamepad included.
        if (Game.IsKeyDown(System.Windows.Forms.Keys.Up))
        {
            MoveToPreviousItem();
        }
        else if (Game.IsKeyDown(System.Windows.Forms.Keys.Down))
        {
            MoveToNextItem();
        }
        else if (Game.IsKeyDown(System.Windows.Forms.Keys.Left))
        {
            (CurrentItem as UIMenuScrollerItem)?.Scroll(this, -1);
        }
        else if (Game.IsKeyDown(System.Windows.Forms.Keys.Right))
        {
            (CurrentItem as UIMenuScrollerItem)?.Scroll(this, 1);
        }
        else if (Game.IsKeyDown(System.Windows.Forms.Keys.Return))
        {
            SelectItem();
        }
        else if (Game.IsKeyDown(System.Windows.Forms.Keys.Back))
        {
            GoBack();
        }
        else
        {
            return false;
        }

        return true;
    }

    /// <summary>Prints the menu as <c>[menu]</c> lines when it differs from what was last printed.</summary>
    public void Draw()
    {
        if (!Visible)
        {
            return;
        }

        // RAGENativeUI draws banner, items and description with sprites and rectangles; this
        // prints plain text, again only after a change or after hiding, which clears _lastDrawn.
        var text = new StringBuilder();
        text.Append("[menu] ").Append(TitleText);
        if (!string.IsNullOrEmpty(SubtitleText))
        {
            text.Append(" | ").Append(SubtitleText);
        }

        for (int i = 0; i < MenuItems.Count; i++)
        {
            UIMenuItem item = MenuItems[i];
            text.AppendLine().Append("[menu] ").Append(i == _currentSelection ? "> " : "  ").Append(item.Text);
            if (item is UIMenuScrollerItem scroller)
            {
                text.Append(" < ").Append(scroller.OptionText).Append(" >");
            }

            if (!string.IsNullOrEmpty(item.RightLabel))
            {
                text.Append(" [").Append(item.RightLabel).Append(']');
            }

            if (!item.Enabled)
            {
                text.Append(" (disabled)");
            }
        }

        string result = text.ToString();
        if (result != _lastDrawn)
        {
            _lastDrawn = result;
            Console.WriteLine(result);
        }
    }

    /// <summary>
    /// An empty body: no description is drawn, unlike RAGENativeUI, which draws the selected item's
    /// description under the menu.
    /// </summary>
    protected virtual void DrawDescription(float x, ref float y)
    {
    }

    private void UpdateSelected()
    {
        for (int i = 0; i < MenuItems.Count; i++)
        {
            MenuItems[i].Selected = i == _currentSelection;
        }
    }

    // Looked up by name through reflection by the plug-in's RNUINative: there is no screen to draw on.
    private static void DrawSprite(string txd, string texName, float x, float y, float w, float h, Color c)
    {
    }

    private static void DrawRect(float x, float y, float w, float h, Color c)
    {
    }
}
