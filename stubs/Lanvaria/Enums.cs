// Stand-in for the enums of the Lanvaria edit control that StEditor sets: menu and scroll bar looks,
// the indent mode, the edit control style, and the format types of lexems (colours come from the config file).
namespace Lanvaria.Windows.Forms
{
    public enum VisualStyle { Metro }
}

namespace Lanvaria.Windows.Forms.Layout
{
    public enum ScrollBarCustomDrawStyles { None, Office2019 }
}

namespace Lanvaria.Windows.Forms.Edit.Enums
{
    /// <summary>None: Enter starts the new line at column 1; Smart: it keeps the indentation of the line.</summary>
    public enum AutoIndentMode { None, Smart }

    public enum EditControlStyle { Default, Office2019Colorful }

    public enum FormatType { Text, Keyword, Comment, String, Number, Operator, UserLexem1, UserLexem2, UserLexem3 }
}
