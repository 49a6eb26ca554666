// Stand-in for the configuration of the Lanvaria edit control: Configurator (EditControl.Configurator,
// reads the config file), ConfigLanguage (EditControl.Language) and ConfigLexem.
//
// The config file is the stand-in's own plain XML format:
//
//   <configuration>
//     <language name="ST" caseSensitive="false">             one element per language, applied by name
//       <format type="Keyword" foreColor="#0000FF" bold="true" />     look of one FormatType
//       <block begin="(*" end="*)" format="Comment" multiLine="true" /> text from begin to end; without
//       <block begin="//" format="Comment" />                           end it runs to the end of the line
//       <numbers format="Number" />                           numbers and typed literals (16#FF, T#5s)
//       <keywords format="Keyword">AND OR, NOT</keywords>     words split at blanks or commas, no id
//       <lexem id="6" begin="STRUCT" end="END_STRUCT" format="Keyword" />  a word (and its closing word)
//     </language>                                             with an id that Language.FindConfig finds
//   </configuration>
//
// FormatType names: Text, Keyword, Comment, String, Number, Operator, UserLexem1, UserLexem2, UserLexem3.
// Every keyword, lexem and block becomes one ConfigLexem in Language.Lexems. A ConfigLexem whose begin starts
// with a letter or '_' is a word (highlighted with its end word); any other begin starts a block. Words
// compare case-insensitively unless caseSensitive="true". A missing file gives no languages,
// and ApplyConfiguration then gives an empty language.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using Lanvaria.Windows.Forms.Edit.Enums;
using Lanvaria.Windows.Forms.Edit.Implementation.Config;
using Lanvaria.Windows.Forms.Edit.Interfaces;

namespace Lanvaria.Windows.Forms.Edit.Implementation.Config
{
    public class ConfigLexem : IConfigLexem
    {
        public ConfigLexem(string beginBlock, string endBlock, FormatType type, bool multiLine)
        {
            BeginBlock = beginBlock ?? string.Empty;
            EndBlock = endBlock ?? string.Empty;
            Type = type;
            MultiLine = multiLine;
        }

        /// <summary>Numeric id from the config file (0 for lexems made in code).</summary>
        internal int ID { get; set; }
        internal string BeginBlock { get; }
        internal string EndBlock { get; }
        internal FormatType Type { get; }
        internal bool MultiLine { get; }
        internal bool IsWord => BeginBlock.Length > 0 && (char.IsLetter(BeginBlock[0]) || BeginBlock[0] == '_');
    }

    public class ConfigLanguage
    {
        internal ConfigLanguage(bool caseSensitive)
        {
            CaseSensitive = caseSensitive;
            ResetCaches();
        }

        /// <summary>The IConfigLexem list the lexer works from; rebuilt caches take effect at ResetCaches.</summary>
        public ArrayList Lexems { get; } = new ArrayList();

        internal bool CaseSensitive { get; }
        internal FormatType NumberType { get; set; } = FormatType.Text;
        internal Dictionary<FormatType, KeyValuePair<Color, bool>> Formats { get; } = new Dictionary<FormatType, KeyValuePair<Color, bool>>();
        internal Dictionary<string, FormatType> Words { get; private set; }
        internal List<ConfigLexem> Blocks { get; private set; }
        internal int Version { get; private set; }
        internal event Action Changed;

        public IConfigLexem FindConfig(int id)
        {
            foreach (object o in Lexems.ToArray())
            {
                if (o is ConfigLexem lexem && lexem.ID == id)
                {
                    return lexem;
                }
            }
            return null;
        }

        /// <summary>Rebuilds the word and block tables from Lexems; the edit controls using it re-lex and repaint.</summary>
        public void ResetCaches()
        {
            var words = new Dictionary<string, FormatType>(CaseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);
            var blocks = new List<ConfigLexem>();
            foreach (object o in Lexems.ToArray())
            {
                if (!(o is ConfigLexem lexem) || lexem.BeginBlock.Length == 0)
                {
                    continue;
                }
                if (lexem.IsWord)
                {
                    words[lexem.BeginBlock] = lexem.Type;
                    if (lexem.EndBlock.Length > 0)
                    {
                        words[lexem.EndBlock] = lexem.Type;
                    }
                }
                else
                {
                    blocks.Add(lexem);
                }
            }
            blocks.Sort((a, b) => b.BeginBlock.Length.CompareTo(a.BeginBlock.Length));
            Words = words;
            Blocks = blocks;
            Version++;
            Changed?.Invoke();
        }
    }
}

namespace Lanvaria.Windows.Forms.Edit.Implementation.IO
{
    public class Configurator
    {
        private readonly Dictionary<string, XmlElement> _languages = new Dictionary<string, XmlElement>(StringComparer.OrdinalIgnoreCase);

        public void Open(string path)
        {
            _languages.Clear();
            // The caller builds the path with '\'; on other systems that separator is mapped.
            if (!File.Exists(path))
            {
                path = path.Replace('\\', Path.DirectorySeparatorChar);
            }
            if (!File.Exists(path))
            {
                return;
            }
            var doc = new XmlDocument();
            doc.Load(path);
            foreach (XmlNode node in doc.DocumentElement.ChildNodes)
            {
                if (node is XmlElement el && el.Name == "language")
                {
                    _languages[el.GetAttribute("name")] = el;
                }
            }
        }

        internal ConfigLanguage CreateLanguage(string name)
        {
            if (name == null || !_languages.TryGetValue(name, out XmlElement el))
            {
                return new ConfigLanguage(false);
            }
            var lang = new ConfigLanguage(el.GetAttribute("caseSensitive") == "true");
            foreach (XmlNode node in el.ChildNodes)
            {
                if (!(node is XmlElement item))
                {
                    continue;
                }
                FormatType type = ParseFormat(item.GetAttribute("format"));
                switch (item.Name)
                {
                    case "format":
                        Color color = item.HasAttribute("foreColor") ? ColorTranslator.FromHtml(item.GetAttribute("foreColor")) : Color.Black;
                        lang.Formats[ParseFormat(item.GetAttribute("type"))] = new KeyValuePair<Color, bool>(color, item.GetAttribute("bold") == "true");
                        break;
                    case "block":
                        lang.Lexems.Add(new ConfigLexem(item.GetAttribute("begin"), item.GetAttribute("end"), type, item.GetAttribute("multiLine") == "true"));
                        break;
                    case "numbers":
                        lang.NumberType = type;
                        break;
                    case "keywords":
                        foreach (string word in item.InnerText.Split(new[] { ' ', ',', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            lang.Lexems.Add(new ConfigLexem(word, string.Empty, type, false));
                        }
                        break;
                    case "lexem":
                        int.TryParse(item.GetAttribute("id"), out int id);
                        lang.Lexems.Add(new ConfigLexem(item.GetAttribute("begin"), item.GetAttribute("end"), type, false) { ID = id });
                        break;
                }
            }
            lang.ResetCaches();
            return lang;
        }

        private static FormatType ParseFormat(string text)
        {
            return Enum.TryParse(text, out FormatType type) ? type : FormatType.Text;
        }
    }
}
