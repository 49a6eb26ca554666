// Stand-in for the context-menu manager of the Lanvaria edit control: the sender of EditControl.MenuFill.
// It fills the control's ContextMenuStrip (items, separators, sub-items, enabled state, images, shortcut
// texts) each time the menu opens.
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Lanvaria.Windows.Forms.Edit.Interfaces;

namespace Lanvaria.Windows.Forms.Rendering.Context
{
    public class ContextMenuManager
    {
        private readonly ContextMenuStrip _strip;

        internal ContextMenuManager(ContextMenuStrip strip)
        {
            _strip = strip;
            ContextMenuProvider = new MenuItemProvider(strip);
        }

        public IContextMenuProvider ContextMenuProvider { get; }

        public void ClearMenu() => _strip.Items.Clear();
        public void AddMenuItem(string text, EventHandler click) => _strip.Items.Add(new ToolStripMenuItem(text, null, click));
        public void AddSeparator() => _strip.Items.Add(new ToolStripSeparator());
    }

    internal class MenuItemProvider : IContextMenuProvider
    {
        private readonly ContextMenuStrip _strip;

        internal MenuItemProvider(ContextMenuStrip strip)
        {
            _strip = strip;
        }

        private static ToolStripMenuItem Find(ToolStripItemCollection items, string text)
        {
            foreach (ToolStripItem item in items)
            {
                if (item is ToolStripMenuItem menuItem)
                {
                    if (menuItem.Text == text)
                    {
                        return menuItem;
                    }
                    ToolStripMenuItem found = Find(menuItem.DropDownItems, text);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        private static ToolStripItemCollection Owner(ToolStripItem item)
        {
            return item.OwnerItem is ToolStripMenuItem parent ? parent.DropDownItems : item.Owner?.Items;
        }

        public void AddContextMenuItem(string parentText, string text, EventHandler click)
        {
            ToolStripMenuItem parent = string.IsNullOrEmpty(parentText) ? null : Find(_strip.Items, parentText);
            var item = new ToolStripMenuItem(text, null, click);
            if (parent != null)
            {
                parent.DropDownItems.Add(item);
            }
            else
            {
                _strip.Items.Add(item);
            }
        }

        public void SetContextMenuItemSeparator(string text, bool separator)
        {
            ToolStripMenuItem item = Find(_strip.Items, text);
            ToolStripItemCollection items = item == null ? null : Owner(item);
            if (items == null)
            {
                return;
            }
            int index = items.IndexOf(item);
            bool has = index > 0 && items[index - 1] is ToolStripSeparator;
            if (separator && !has)
            {
                items.Insert(index, new ToolStripSeparator());
            }
            else if (!separator && has)
            {
                items.RemoveAt(index - 1);
            }
        }

        public void SetContextMenuItemEnabled(string text, bool enabled)
        {
            ToolStripMenuItem item = Find(_strip.Items, text);
            if (item != null)
            {
                item.Enabled = enabled;
            }
        }

        public void SetVisualStyle(VisualStyle style)
        {
            _strip.RenderMode = ToolStripRenderMode.Professional;
        }

        public void SetContextMenuItemImage(string text, ImageList images, int index)
        {
            ToolStripMenuItem item = Find(_strip.Items, text);
            if (item != null && images != null && index >= 0 && index < images.Images.Count)
            {
                item.Image = images.Images[index];
            }
        }

        public void SetContextMenuItemShortcut(string text, Keys keys)
        {
            ToolStripMenuItem item = Find(_strip.Items, text);
            if (item != null)
            {
                // shown only: the edit control itself handles the keys
                item.ShortcutKeyDisplayString = TypeDescriptor.GetConverter(typeof(Keys)).ConvertToString(keys);
            }
        }
    }
}
