// Stand-in for RAGENativeUI: the pool of menus that reads the keyboard and draws the visible menu.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace RAGENativeUI;

public class MenuPool : IEnumerable<UIMenu>
{
    private readonly List<UIMenu> _menus = new();

    public void Add(UIMenu menu)
    {
        if (!_menus.Contains(menu))
        {
            _menus.Add(menu);
        }
    }

    public void Remove(UIMenu menu)
    {
        _menus.Remove(menu);
    }

    public void Clear()
    {
        _menus.Clear();
    }

    public bool IsAnyMenuOpen() => _menus.Any(m => m.Visible);

    public void CloseAllMenus()
    {
        foreach (UIMenu menu in _menus.ToList())
        {
            menu.Visible = false;
        }
    }

    /// <summary>Handles this frame's keys for the first visible menu (one key, one menu), then draws.</summary>
    public void ProcessMenus()
    {
        foreach (UIMenu menu in _menus.Where(m => m.Visible).ToList())
        {
            if (menu.Visible && menu.ProcessControl())
            {
                break;
            }
        }

        Draw();
    }

    public void Draw()
    {
        foreach (UIMenu menu in _menus.Where(m => m.Visible).ToList())
        {
            menu.Draw();
        }
    }

    public IEnumerator<UIMenu> GetEnumerator() => _menus.ToList().GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
