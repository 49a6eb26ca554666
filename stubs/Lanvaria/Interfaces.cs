// Stand-in for the interfaces of the Lanvaria edit control (Lanvaria.Windows.Forms.Edit.Interfaces):
// configured lexems, parsed lexems and lines, the completion list and the context-menu provider.
using System;
using System.Collections;
using System.Windows.Forms;
using Lanvaria.Windows.Forms.Edit;

namespace Lanvaria.Windows.Forms.Edit.Interfaces
{
    /// <summary>One configured lexem (see ConfigLexem).</summary>
    public interface IConfigLexem
    {
    }

    public interface ILexem
    {
        string Text { get; }
        /// <summary>1-based column of the first character.</summary>
        int Column { get; }
        int Length { get; }
    }

    public interface IRenderedLexem : ILexem
    {
        string VarShowName { get; }
        string DataType { get; }
        string MTText { get; }
        /// <summary>Pixel offset from the start of the text area (tab-expanded, current zoom).</summary>
        int XOffset { get; }
        int Width { get; }
        int MTWidth { get; }
    }

    public interface ILexemLine
    {
        /// <summary>All lexems of the line in order (blanks included); their texts joined give the line.</summary>
        ArrayList LineLexems { get; }
        ILexem FindLexemByColumn(int column);
    }

    public interface IContextChoiceController
    {
        ContextChoiceItemCollection Items { get; }
        ContextChoiceImages Images { get; }
        ContextChoiceItem SelectedItem { get; }
        bool IsVisible { get; }
        int SelectedMode { get; set; }
        bool UseAutocomplete { get; set; }
    }

    public interface IContextMenuProvider
    {
        /// <summary>Adds an item under the item with text <paramref name="parentText"/>, or at top level when it is empty.</summary>
        void AddContextMenuItem(string parentText, string text, EventHandler click);
        /// <summary>Puts (true) or removes (false) a separator right before the item.</summary>
        void SetContextMenuItemSeparator(string text, bool separator);
        void SetContextMenuItemEnabled(string text, bool enabled);
        void SetVisualStyle(VisualStyle style);
        void SetContextMenuItemImage(string text, ImageList images, int index);
        void SetContextMenuItemShortcut(string text, Keys keys);
    }
}
