// Stand-in for the parser side of the Lanvaria edit control: EditControl.Parser (line count, BaseStream
// positions) and the lexems of each line (EditControl.GetLine). A line is cut into blanks, blocks from the
// config (comments, strings; multi-line blocks carry over), numbers and typed literals, words (formatted
// when a config word matches) and operators (":=", "=>", "<=", ">=", "<>", "**" or one character).
// The rendered-lexem values of live monitoring (VarShowName, DataType, MTText, MTWidth) stay empty.
using System;
using System.Collections;
using System.Collections.Generic;
using Lanvaria.Windows.Forms.Edit;
using Lanvaria.Windows.Forms.Edit.Enums;
using Lanvaria.Windows.Forms.Edit.Implementation.Config;
using Lanvaria.Windows.Forms.Edit.Implementation.Streams;
using Lanvaria.Windows.Forms.Edit.Implementation.Text;
using Lanvaria.Windows.Forms.Edit.Interfaces;

namespace Lanvaria.Windows.Forms.Edit.Implementation.Text
{
    public class Lexem : IRenderedLexem
    {
        internal Lexem(string text, int column, FormatType type, int visualColumn, int visualLength, float charWidth)
        {
            Text = text;
            Column = column;
            Type = type;
            VisualColumn = visualColumn;
            XOffset = (int)Math.Round(visualColumn * charWidth);
            Width = (int)Math.Round((visualColumn + visualLength) * charWidth) - XOffset;
        }

        public string Text { get; }
        public int Column { get; }
        public int Length => Text.Length;
        public string VarShowName => null;
        public string DataType => null;
        public string MTText => null;
        public int XOffset { get; }
        public int Width { get; }
        public int MTWidth => 0;
        internal FormatType Type { get; }
        internal int VisualColumn { get; }
    }

    public class LexemLine : ILexemLine
    {
        public ArrayList LineLexems { get; } = new ArrayList();

        public ILexem FindLexemByColumn(int column)
        {
            foreach (Lexem lexem in LineLexems)
            {
                if (column >= lexem.Column && column < lexem.Column + lexem.Length)
                {
                    return lexem;
                }
            }
            return null;
        }
    }
}

namespace Lanvaria.Windows.Forms.Edit.Implementation.Parser
{
    public class LexemParser
    {
        private static readonly string[] Operators2 = { ":=", "=>", "<=", ">=", "<>", "**" };
        private readonly EditControl _owner;
        private LexemLine[] _cache;
        private ConfigLanguage _cacheLanguage;
        private int _cacheVersion;
        private float _cacheCharWidth;
        private int _cacheTab;

        internal LexemParser(EditControl owner)
        {
            _owner = owner;
            BaseStream = new ParseStream(owner);
        }

        public int TotalLines => _owner.Lines.Count;
        public ParseStream BaseStream { get; }

        internal void Invalidate() => _cache = null;

        internal LexemLine GetLine(int line)
        {
            if (line < 1 || line > _owner.Lines.Count)
            {
                return null;
            }
            ConfigLanguage lang = _owner.Language;
            if (_cache == null || _cache.Length != _owner.Lines.Count || _cacheLanguage != lang || _cacheVersion != lang.Version
                || _cacheCharWidth != _owner.CharWidth || _cacheTab != _owner.TabSize)
            {
                _cacheLanguage = lang;
                _cacheVersion = lang.Version;
                _cacheCharWidth = _owner.CharWidth;
                _cacheTab = _owner.TabSize;
                _cache = Lex(_owner.Lines, lang, _cacheCharWidth, Math.Max(1, _cacheTab));
            }
            return _cache[line - 1];
        }

        internal static int VisualColumn(string text, int index, int tab)
        {
            int v = 0;
            for (int i = 0; i < index && i < text.Length; i++)
            {
                v += text[i] == '\t' ? tab - v % tab : 1;
            }
            return v;
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_';

        private static LexemLine[] Lex(IList<string> lines, ConfigLanguage lang, float cw, int tab)
        {
            var result = new LexemLine[lines.Count];
            StringComparison cmp = lang.CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            ConfigLexem open = null;
            for (int n = 0; n < lines.Count; n++)
            {
                string s = lines[n];
                var line = new LexemLine();
                int i = 0, v = 0;
                while (i < s.Length)
                {
                    int start = i;
                    FormatType type = FormatType.Text;
                    char c = s[i];
                    ConfigLexem block = open;
                    if (block == null && !char.IsWhiteSpace(c))
                    {
                        block = lang.Blocks.Find(b => string.Compare(s, i, b.BeginBlock, 0, b.BeginBlock.Length, cmp) == 0);
                        if (block != null)
                        {
                            i += block.BeginBlock.Length;
                        }
                    }
                    if (block != null)
                    {
                        type = block.Type;
                        int end = block.EndBlock.Length == 0 ? -1 : s.IndexOf(block.EndBlock, i, cmp);
                        open = end < 0 && block.MultiLine ? block : null;
                        i = end < 0 ? s.Length : end + block.EndBlock.Length;
                    }
                    else if (char.IsWhiteSpace(c))
                    {
                        while (i < s.Length && char.IsWhiteSpace(s[i])) i++;
                    }
                    else if (char.IsDigit(c))
                    {
                        type = lang.NumberType;
                        while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '_')) i++;
                        if (i < s.Length && s[i] == '#')
                        {
                            for (i++; i < s.Length && IsWordChar(s[i]); i++) { }
                        }
                        else
                        {
                            if (i + 1 < s.Length && s[i] == '.' && char.IsDigit(s[i + 1]))
                            {
                                for (i++; i < s.Length && char.IsDigit(s[i]); i++) { }
                            }
                            if (i + 1 < s.Length && (s[i] == 'e' || s[i] == 'E') && (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                            {
                                for (i += 2; i < s.Length && char.IsDigit(s[i]); i++) { }
                            }
                        }
                    }
                    else if (IsWordChar(c))
                    {
                        while (i < s.Length && IsWordChar(s[i])) i++;
                        if (i < s.Length && s[i] == '#')
                        {
                            // typed literal such as T#5s, TIME#1h2m, DT#2020-01-01-10:00:00
                            type = lang.NumberType;
                            for (i++; i < s.Length && (IsWordChar(s[i]) || s[i] == '.' || s[i] == ':' || s[i] == '-'); i++) { }
                        }
                        else if (!lang.Words.TryGetValue(s.Substring(start, i - start), out type))
                        {
                            type = FormatType.Text;
                        }
                    }
                    else
                    {
                        type = FormatType.Operator;
                        i += Array.Exists(Operators2, o => string.CompareOrdinal(s, i, o, 0, 2) == 0) ? 2 : 1;
                    }
                    int vEnd = v;
                    for (int k = start; k < i; k++)
                    {
                        vEnd += s[k] == '\t' ? tab - vEnd % tab : 1;
                    }
                    line.LineLexems.Add(new Lexem(s.Substring(start, i - start), start + 1, type, v, vEnd - v, cw));
                    v = vEnd;
                }
                result[n] = line;
            }
            return result;
        }
    }
}

namespace Lanvaria.Windows.Forms.Edit.Implementation.Streams
{
    public class ParsePoint
    {
        internal ParsePoint(int line, int column)
        {
            VirtualLine = line;
            VirtualColumn = column;
        }

        public int VirtualLine { get; }
        public int VirtualColumn { get; }
    }

    public class ParseStream
    {
        private readonly EditControl _owner;

        internal ParseStream(EditControl owner)
        {
            _owner = owner;
        }

        /// <summary>Position at a 1-based line and column; with <paramref name="clamp"/> it is kept inside the text.</summary>
        public ParsePoint GetParsePoint(int line, int column, bool clamp)
        {
            if (clamp)
            {
                line = Math.Max(1, Math.Min(_owner.Lines.Count, line));
                column = Math.Max(1, Math.Min(_owner.Lines[line - 1].Length + 1, column));
            }
            return new ParsePoint(line, column);
        }
    }
}
