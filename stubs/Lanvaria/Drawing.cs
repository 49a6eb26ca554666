// Stand-in for Lanvaria.Drawing's BrushInfo and PatternStyle: the brush description the edit control
// paints its context tooltip with. Only the plain (pattern-less) brush is used: it fills with its back colour.
using System.Drawing;

namespace Lanvaria.Drawing
{
    public enum PatternStyle { None }

    public class BrushInfo
    {
        public BrushInfo(PatternStyle style, Color foreColor, Color backColor)
        {
            BackColor = backColor;
        }

        internal Color BackColor { get; }
    }
}
