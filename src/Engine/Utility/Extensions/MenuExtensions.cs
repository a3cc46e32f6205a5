/*
 * Helpers for RAGENativeUI menus: removing an item while keeping focus valid, testing membership,
 * widening a menu to fit its longest text, and clearing every menu in a pool. Widths come from the
 * game's text-width natives, measured after each text's style is applied.
 */
using PolicingRedefined.Engine.Natives;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PolicingRedefined.Engine.Utility.Extensions
{
    internal static class MenuExtensions
    {
        #region UIMenu
        internal static void RemoveItem(this RAGENativeUI.UIMenu menu, RAGENativeUI.Elements.UIMenuItem item)
        {
            // Only visible items are searched, and removal uses the item's visible index; an item
            // that is absent or not visible leaves the menu unchanged.
            var visibleMenuItems = menu.IterateVisibleItems().ToList();
            foreach (var menuItem in visibleMenuItems)
            {
                if (menuItem.item.Equals(item))
                {
                    // When the removed item holds focus, focus moves up one before the removal.
                    if (menuItem.isFocused)
                    {
                        menu.MoveToPreviousItem();
                    }
                    menu.RemoveItemAt(menuItem.visibleIndex);
                    return;
                }
            }
        }

        internal static bool HasItem(this RAGENativeUI.UIMenu menu, RAGENativeUI.Elements.UIMenuItem item) => menu.MenuItems.Contains(item);

        /// <summary>
        /// Width starts at a 0.225 minimum and grows to the widest item or subtitle text plus a
        /// fixed 0.0078125 margin; e.g. text of width 0.25 makes the menu 0.2578125 wide.
        /// </summary>
        internal static void ResizeMenu(this RAGENativeUI.UIMenu menu)
        {
            float width = 0.225f;
            foreach (var menuItem in menu.MenuItems)
            {
                // The item's style is applied before measuring so the width reflects that item's
                // own text style.
                menuItem.TextStyle.Apply();
                float textWidth = GetStyledTextWidth(menuItem.Text);
                width = Math.Max(textWidth + 0.0078125f, width);
            }

            menu.SubtitleStyle.Apply();
            float subtitleWidth = GetStyledTextWidth(menu.SubtitleText);
            width = Math.Max(subtitleWidth + 0.0078125f, width);
            menu.Width = width;
        }

        private static float GetStyledTextWidth(string text)
        {
            // The begin, add and end calls form one sequence and must run in this order.
            NativeFunctions.BeginTextCommandGetScreenWidthOfDisplayText("STRING");
            NativeFunctions.AddTextComponentSubstringPlayerName(text);
            return NativeFunctions.EndTextCommandGetScreenWidthOfDisplayText(true);
        }
        #endregion

        #region MenuPool
        internal static void ClearAllMenus(this RAGENativeUI.MenuPool menuPool)
        {
            foreach (var menu in menuPool)
            {
                menu.Clear();
            }
        }
        #endregion
    }
}
