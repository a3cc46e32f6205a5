// Stand-in for RAGENativeUI: the pause-menu page (TabView) with text tabs, printed as [menu] lines.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Rage;
using RAGENativeUI.Elements;

namespace RAGENativeUI.PauseMenu;

public abstract class TabItem
{
    protected TabItem(string name)
    {
        Title = name;
    }

    public string Title { get; set; }
}

public class TabTextItem : TabItem
{
    public TabTextItem(string name, string title, string text)
        : base(name)
    {
        TextTitle = title;
        Text = text;
    }

    public string TextTitle { get; set; }
    public string Text { get; set; }
}

public class TabView
{
    private static readonly HashSet<TabView> VisibleViews = new();
    private bool _visible;
    private string? _lastDrawn;

    public TabView(string title)
    {
        Title = title;
    }

    public static bool IsAnyPauseMenuVisible => VisibleViews.Count != 0;

    public event EventHandler? OnMenuClose;

    public string Title { get; set; }
    public string? Name { get; set; }
    public Sprite? Photo { get; set; }
    public bool PauseGame { get; set; }
    public bool PlayBackgroundEffect { get; set; } = true;
    public List<TabItem> Tabs { get; } = new();
    public int Index { get; set; }

    public bool Visible
    {
        get => _visible;
        set
        {
            _visible = value;
            if (value)
            {
                VisibleViews.Add(this);
            }
            else
            {
                VisibleViews.Remove(this);
                _lastDrawn = null;
            }
        }
    }

    public void AddTab(TabItem item)
    {
        Tabs.Add(item);
    }

    public void Clear()
    {
        Tabs.Clear();
        Index = 0;
    }

    public void RefreshIndex()
    {
        Index = 0;
    }

    /// <summary>One frame: Left/Right change the tab, Back closes (raising OnMenuClose); then draws.</summary>
    public void Update()
    {
        if (!Visible)
        {
            return;
        }

        ProcessControls();
        if (Visible)
        {
            DrawTextures();
        }
    }

    public void ProcessControls()
    {
        // Only the keyboard keys Back, Left and Right are read here; RAGENativeUI reads the game's
        // frontend controls, so a gamepad works there too.
        if (Game.IsKeyDown(System.Windows.Forms.Keys.Back))
        {
            Visible = false;
            OnMenuClose?.Invoke(this, EventArgs.Empty);
        }
        else if (Tabs.Count != 0 && Game.IsKeyDown(System.Windows.Forms.Keys.Left))
        {
            Index = (Index + Tabs.Count - 1) % Tabs.Count;
        }
        else if (Tabs.Count != 0 && Game.IsKeyDown(System.Windows.Forms.Keys.Right))
        {
            Index = (Index + 1) % Tabs.Count;
        }
    }

    /// <summary>Prints the page (title, tabs with the current one marked, its text) when it changed.</summary>
    public void DrawTextures()
    {
        // RAGENativeUI draws the page on screen, but this stub builds console text and prints it
        // only when it changed, so an open page prints once.
        var lines = new List<string> { "[menu] " + Title + (string.IsNullOrEmpty(Name) ? string.Empty : " | " + Name) };
        for (int i = 0; i < Tabs.Count; i++)
        {
            lines.Add("[menu] " + (i == Index ? "> " : "  ") + Tabs[i].Title);
        }

        if (Index >= 0 && Index < Tabs.Count && Tabs[Index] is TabTextItem textTab)
        {
            if (!string.IsNullOrEmpty(textTab.TextTitle))
            {
                lines.Add("[menu] " + textTab.TextTitle);
            }

            lines.AddRange(textTab.Text.Split('\n').Select(l => "[menu] " + l.TrimEnd('\r')));
        }

        string result = string.Join(Environment.NewLine, lines);
        if (result != _lastDrawn)
        {
            _lastDrawn = result;
            Console.WriteLine(result);
        }
    }
}
