// Stand-in for the native IDE core's ST parser: a small tokenizer and the few text rules the
// editor's calls need (the name at a column, the type an undeclared name is used with). No compiler.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace PlcBridge
{
    internal enum Tk { Ident, Number, Str, Addr, Op }

    internal class Token
    {
        public Tk Kind;
        public string Text;
        public int Line;   // 1-based
    }

    internal static class StSource
    {
        static readonly string[] TwoCharOps = { ":=", "=>", "<=", ">=", "<>", "**", ".." };

        /// <summary>Tokens of ST text; comments (* *), /* */ and // are skipped.</summary>
        public static List<Token> Tokenize(string text)
        {
            var list = new List<Token>();
            text = text ?? string.Empty;
            int line = 1, i = 0, n = text.Length;
            char At(int k) => k < n ? text[k] : '\0';
            while (i < n)
            {
                char c = text[i];
                if (c == '\n') { line++; i++; continue; }
                if (char.IsWhiteSpace(c)) { i++; continue; }
                string close = c == '(' && At(i + 1) == '*' ? "*)" : c == '/' && At(i + 1) == '*' ? "*/" : c == '/' && At(i + 1) == '/' ? "\n" : null;
                if (close != null)
                {
                    int end = text.IndexOf(close, i + 2, StringComparison.Ordinal);
                    end = end < 0 ? n : close == "\n" ? end : end + 2;
                    line += text.Substring(i, end - i).Count(ch => ch == '\n');
                    i = end;
                    continue;
                }
                int start = i;
                Tk kind;
                if (c == '\'' || c == '"')
                {
                    for (i++; i < n && text[i] != c; i++)
                        if (text[i] == '$') i++;
                    i = Math.Min(i + 1, n);
                    kind = Tk.Str;
                }
                else if (c == '%')
                {
                    for (i++; i < n && (char.IsLetterOrDigit(text[i]) || (text[i] == '.' && char.IsDigit(At(i + 1)))); i++) { }
                    kind = Tk.Addr;
                }
                else if (char.IsLetter(c) || c == '_' || char.IsDigit(c))
                {
                    kind = char.IsDigit(c) ? Tk.Number : Tk.Ident;
                    while (i < n && (Project.IsIdChar(text[i]) || (kind == Tk.Number && text[i] == '.' && char.IsDigit(At(i + 1)))
                        || (kind == Tk.Number && (text[i] == '-' || text[i] == '+') && (text[i - 1] == 'E' || text[i - 1] == 'e') && !text.Substring(start, i - start).Contains('#'))))
                        i++;
                    if (At(i) == '#')
                    {
                        // typed literal: 16#FF, T#1s, INT#5, DT#2024-01-01-12:00:00
                        bool date = char.ToUpperInvariant(c) == 'D';
                        for (i++; i < n && (Project.IsIdChar(text[i]) || text[i] == '.' || text[i] == ':' || (date && text[i] == '-')); i++) { }
                        kind = Tk.Number;
                    }
                }
                else
                {
                    string two = i + 1 < n ? text.Substring(i, 2) : string.Empty;
                    i += TwoCharOps.Contains(two) ? 2 : 1;
                    kind = Tk.Op;
                }
                list.Add(new Token { Kind = kind, Text = text.Substring(start, i - start), Line = line });
            }
            return list;
        }

        /// <summary>IEC type of a literal.</summary>
        public static string NumberType(string text)
        {
            text = text.Replace("_", string.Empty);
            int h = text.IndexOf('#');
            if (h > 0)
            {
                string prefix = text.Substring(0, h).ToUpperInvariant();
                switch (prefix)
                {
                    case "T": case "TIME": return "TIME";
                    case "LT": case "LTIME": return "LTIME";
                    case "D": case "DATE": return "DATE";
                    case "TOD": case "TIME_OF_DAY": return "TIME_OF_DAY";
                    case "DT": case "DATE_AND_TIME": return "DATE_AND_TIME";
                }
                if (Project.Elementary.ContainsKey(prefix))
                    return prefix;
                if (int.TryParse(prefix, out int radix) && (radix == 2 || radix == 8 || radix == 16))
                {
                    ulong v;
                    try { v = Convert.ToUInt64(text.Substring(h + 1), radix); } catch (Exception) { return "DWORD"; }
                    return v <= 0xFFFF ? "WORD" : v <= 0xFFFFFFFF ? "DWORD" : "LWORD";
                }
                return null;
            }
            if (text.IndexOfAny(new[] { '.', 'E', 'e' }) >= 0)
                return "REAL";
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long l))
                return l >= short.MinValue && l <= short.MaxValue ? "INT" : l >= int.MinValue && l <= int.MaxValue ? "DINT" : "LINT";
            return null;
        }

        /// <summary>
        /// The dotted or indexed name around the occurrence of lexem nearest to the column (taken
        /// as 1- or 0-based): qualifiers to the left ("a.b[i]." before it), and when right is set
        /// the index brackets after it. Null when lexem is not in the line.
        /// </summary>
        public static string PathAt(string line, string lexem, int column, bool right)
        {
            line = line ?? string.Empty;
            if (string.IsNullOrEmpty(lexem))
                return null;
            int best = -1, bestDist = int.MaxValue;
            for (int s = line.IndexOf(lexem, StringComparison.Ordinal); s >= 0; s = line.IndexOf(lexem, s + 1, StringComparison.Ordinal))
            {
                int e = s + lexem.Length;
                if ((s > 0 && Project.IsIdChar(line[s - 1]) && Project.IsIdChar(lexem[0])) || (e < line.Length && Project.IsIdChar(line[e]) && Project.IsIdChar(lexem[lexem.Length - 1])))
                    continue;
                int dist = new[] { column - 1, column }.Min(c => c < s ? s - c : c >= e ? c - e + 1 : 0);
                if (dist < bestDist) { bestDist = dist; best = s; }
            }
            if (best < 0)
                return null;
            int start = best, end = best + lexem.Length;
            while (start > 0 && line[start - 1] == '.')
            {
                int k = start - 2;
                while (k >= 0 && line[k] == ']')
                {
                    int depth = 0;
                    for (; k >= 0; k--)
                    {
                        if (line[k] == ']') depth++;
                        else if (line[k] == '[' && --depth == 0) break;
                    }
                    k--;
                }
                int idEnd = k;
                while (k >= 0 && Project.IsIdChar(line[k]))
                    k--;
                if (k == idEnd)
                    break;
                start = k + 1;
            }
            while (right && end < line.Length && line[end] == '[')
            {
                int close = line.IndexOf(']', end);
                if (close < 0)
                    break;
                end = close + 1;
            }
            return Regex.Replace(line.Substring(start, end - start), @"\s+", string.Empty);
        }

        static readonly HashSet<string> PartnerOps = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "=", "<>", "<", ">", "<=", ">=", "+", "-", "*", "/", "MOD" };
        static readonly HashSet<string> BoolWords = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "IF", "ELSIF", "WHILE", "UNTIL", "AND", "OR", "XOR", "NOT", "THEN", "DO" };

        /// <summary>The type an undeclared name at token i is used with: the other side of an
        /// assignment or comparison, else BOOL in a condition, else INT.</summary>
        public static string InferType(Project p, PouDef ctx, List<Token> toks, int i)
        {
            string Next(int k) => k + 1 < toks.Count ? toks[k + 1].Text : string.Empty;
            string Prev(int k) => k > 0 ? toks[k - 1].Text : string.Empty;
            string type = null;
            if (Next(i) == ":=")
                type = ExprType(p, ctx, toks, i + 2);
            if (type == null && Prev(i) == ":=" && i >= 3 && (toks[i - 3].Text == "(" || toks[i - 3].Text == ","))
                type = ParamType(p, ctx, toks, i - 2);
            if (type == null && (Prev(i) == ":=" || PartnerOps.Contains(Prev(i))))
                type = OperandBefore(p, ctx, toks, i - 2);
            if (type == null && PartnerOps.Contains(Next(i)))
                type = Operand(p, ctx, toks, i + 2);
            if (type != null)
                return type;
            if (BoolWords.Contains(Prev(i)) || BoolWords.Contains(Next(i)))
                return "BOOL";
            return "INT";
        }

        static readonly HashSet<string> BoolOps = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "=", "<>", "<", ">", "<=", ">=", "AND", "OR", "XOR", "NOT" };

        /// <summary>BOOL for a comparison or logic expression up to ';', else the type of its first operand.</summary>
        static string ExprType(Project p, PouDef ctx, List<Token> toks, int j)
        {
            int depth = 0;
            for (int k = j; k < toks.Count && !(depth == 0 && toks[k].Text == ";"); k++)
            {
                if (toks[k].Text == "(") depth++;
                else if (toks[k].Text == ")") depth--;
                else if (depth == 0 && BoolOps.Contains(toks[k].Text)) return "BOOL";
            }
            return Operand(p, ctx, toks, j);
        }

        /// <summary>Type of the formal parameter at k in a call "f(k := ...)" of a block instance or function.</summary>
        static string ParamType(Project p, PouDef ctx, List<Token> toks, int k)
        {
            int depth = 0, o = k - 1;
            for (; o >= 0; o--)
            {
                if (toks[o].Text == ")") depth++;
                else if (toks[o].Text == "(" && depth-- == 0) break;
            }
            if (o < 1 || toks[o - 1].Kind != Tk.Ident)
                return null;
            int start = o - 1;
            while (start >= 2 && toks[start - 1].Text == "." && toks[start - 2].Kind == Tk.Ident)
                start -= 2;
            string call = string.Concat(toks.Skip(start).Take(o - start).Select(x => x.Text));
            Resolved r = p.Resolve(ctx, call);
            VarDecl param = (r != null ? p.FindType(r.Type) : p.FindName(call))?.Find(toks[k].Text);
            return param == null || param.Type.StartsWith("ANY", StringComparison.OrdinalIgnoreCase) ? null : param.Type;
        }

        static string Operand(Project p, PouDef ctx, List<Token> toks, int j)
        {
            if (j < 0 || j >= toks.Count)
                return null;
            Token t = toks[j];
            if (t.Text == "-" || t.Text == "+" || t.Text == "(")
                return Operand(p, ctx, toks, j + 1);
            switch (t.Kind)
            {
                case Tk.Number: return NumberType(t.Text);
                case Tk.Str: return t.Text.StartsWith("\"") ? "WSTRING" : "STRING";
                case Tk.Addr: return p.ParseAddress(t.Text, out _, out string iec, out _, out _, out _) ? iec : null;
                case Tk.Ident:
                    if (Project.Eq(t.Text, "TRUE") || Project.Eq(t.Text, "FALSE") || Project.Eq(t.Text, "NOT"))
                        return "BOOL";
                    if (j + 1 < toks.Count && toks[j + 1].Text == "(")
                        return p.FindName(t.Text)?.Returns is string r && r.Length > 0 && !r.StartsWith("ANY") ? r : null;
                    int end = j + 1;
                    while (end + 1 < toks.Count && toks[end].Text == "." && toks[end + 1].Kind == Tk.Ident)
                        end += 2;
                    return p.Resolve(ctx, string.Concat(toks.Skip(j).Take(end - j).Select(x => x.Text)))?.Type;
            }
            return null;
        }

        static string OperandBefore(Project p, PouDef ctx, List<Token> toks, int j)
        {
            if (j < 0 || j >= toks.Count)
                return null;
            if (toks[j].Kind != Tk.Ident)
                return Operand(p, ctx, toks, j);
            int start = j;
            while (start >= 2 && toks[start - 1].Text == "." && toks[start - 2].Kind == Tk.Ident)
                start -= 2;
            return Operand(p, ctx, toks, start);
        }
    }
}
