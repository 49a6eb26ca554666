using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace PLCWinForm.Base
{
    /// <summary>
    /// The texts of all dialogs, read from Base/Language/&lt;module&gt;.ini beside the library:
    /// "[SECTION]" lines open a section, "KEY=Text" lines follow, ';' starts a comment line and
    /// "\n" in a text is a line break. Each file is read once.
    /// </summary>
    public static class Languange
    {
        private static readonly Dictionary<string, Dictionary<string, string>> _modules = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>The text of key id in that module's section; an unknown key comes back as the key itself.</summary>
        public static string GetString(string id, string module, string section)
        {
            Dictionary<string, string> texts;
            lock (_modules)
            {
                if (!_modules.TryGetValue(module, out texts))
                {
                    texts = Load(module);
                    _modules[module] = texts;
                }
            }
            return texts.TryGetValue(section + "/" + id, out string text) ? text : id;
        }

        private static Dictionary<string, string> Load(string module)
        {
            var texts = new Dictionary<string, string>();
            // CodeBase names the library's own folder even when a test runner shadow-copies it.
            string dir = Path.GetDirectoryName(new Uri(typeof(Languange).Assembly.CodeBase).LocalPath);
            string file = Path.Combine(dir, "Base", "Language", module + ".ini");
            if (!File.Exists(file))
            {
                return texts;
            }
            string section = string.Empty;
            foreach (string raw in File.ReadAllLines(file, Encoding.UTF8))
            {
                string line = raw.TrimStart();
                if (line.Length == 0 || line[0] == ';')
                {
                    continue;
                }
                if (line[0] == '[' && line.TrimEnd().EndsWith("]"))
                {
                    section = line.Trim().Trim('[', ']');
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    texts[section + "/" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Replace("\\n", "\n");
                }
            }
            return texts;
        }
    }
}
