namespace PLCWinForm.STEditor
{
    /// <summary>
    /// Types shared by the ST editor pages and the hosts of their find/replace and monitor calls.
    /// </summary>
    public class STCommon
    {
        /// <summary>Which part of a POU a search result lies in.</summary>
        public enum PouType
        {
            PT_DECL_SEARCH,
            PT_BODY_SEARCH
        }

        /// <summary>Outcome of a Find or Replace call.</summary>
        public enum FindNextResult
        {
            Failed,
            Success,
            NotFound
        }

        /// <summary>Raised with a variable the user picked, e.g. to add it to the monitor.</summary>
        public delegate void VarSelectedDelegate(string varName, string scope, int action, bool flag);

        /// <summary>One find or replace hit, 1-based line and column.</summary>
        public class SRResult
        {
            public int LineNumber;
            public int ColNumber;
            public int Index;
            public int PouKind;
            public int Length;
            public string PouName;
            public string Text;
            public string ReplaceText;

            public SRResult(int line, int col, int index, int pouKind, int length, string pouName, string text, string replaceText)
            {
                LineNumber = line;
                ColNumber = col;
                Index = index;
                PouKind = pouKind;
                Length = length;
                PouName = pouName;
                Text = text;
                ReplaceText = replaceText;
            }
        }
    }

    /// <summary>A text style read from stStyles.xml.</summary>
    public class StyleInfo
    {
        public string StyleId;
        public string StyleName;
        public string FontName;
        public string FontStyle;
        public string BackColor;
        public string ForeColor;
    }
}
