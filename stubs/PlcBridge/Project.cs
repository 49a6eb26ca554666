// Stand-in for the native IDE core's project data (variable manager, data types, Ethernet link
// manager, Modbus map, trace sources): a small project read from one XML file.
//
// File: the path in the environment variable PLCBRIDGE_PROJECT, else "plcproject.xml" beside the
// program (AppDomain.CurrentDomain.BaseDirectory). It is read again whenever the setting names
// another file than the one loaded; variables created by the create dialog and Modbus map entries
// live in memory only. A missing file gives an empty project. Names are case-insensitive.
//
// <PlcProject monitoring="false" editMode="SIMPLE">      editMode: SIMPLE (0) or NORMAL (1)
//   <Memory I="1024" Q="1024" M="65536"/>               optional: bytes of the %I, %Q, %M areas
//   <Pou name="Main" kind="PROGRAM" comment="">          kind: PROGRAM, FUNCTION_BLOCK, FUNCTION
//                                                        (with returns="REAL") or GVL
//     <Var name="bRun" block="VAR" type="BOOL" init="FALSE" at="%MX0.0" comment="..."/>
//         block: VAR, VAR_INPUT, VAR_OUTPUT, VAR_IN_OUT, VAR_TEMP, VAR_GLOBAL (default VAR, in a
//         GVL VAR_GLOBAL); type: elementary, STRING(n), ARRAY[lo..hi(,lo..hi)] OF t, a struct or
//         a block; init, at and comment optional
//   </Pou>
//   <Struct name="ST_Pos" comment=""> <Var name="X" type="REAL" comment=""/> ... </Struct>
//   <Builtin name="LIMIT" kind="FUNCTION" returns="ANY" comment=""> <Var block="VAR_INPUT" .../> </Builtin>
//                                                        kind: FUNCTION or FUNCTION_BLOCK
//   <Link id="0" name="MB_TCP_MST_0" protocol="0" ip="192.168.1.10" port="502" conn="1"/>
//                                                        protocol: 0 master, 1 slave, 2 free slave
//   <Trace name="Trace1" sampleMs="10">                  one row per sample period
//     <Channel name="Main.bRun" type="BOOL" wave="square" periodMs="1000" amplitude="1" offset="0"/>
//         type: IEC type of the samples; wave: sine, square (1 then 0), ramp (0..1), triangle,
//         const (1); value = offset + amplitude * wave; BOOL is value >= 0.5
//     <Trigger channel="0" level="0.5" edge="rising"/>   optional; channel is the 0-based index,
//                                                        edge rising or falling
//   </Trace>
// </PlcProject>
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace PlcBridge
{
    internal class VarDecl
    {
        public string Name, Block, Type, Init, At, Comment;
    }

    internal class PouDef
    {
        public string Name, Kind, Returns, Comment;
        public bool Builtin;
        public List<VarDecl> Vars = new List<VarDecl>();
        public VarDecl Find(string name) => Vars.FirstOrDefault(v => Project.Eq(v.Name, name));
    }

    internal class LinkDef
    {
        public uint Id;
        public string Name, Ip;
        public int Protocol, Port, Conn;
    }

    internal class ChannelDef
    {
        public string Name, Type, Wave;
        public double PeriodMs, Amplitude, Offset;
    }

    internal class TraceDef
    {
        public string Name;
        public double SampleMs;
        public List<ChannelDef> Channels = new List<ChannelDef>();
        public int TrigChannel = -1;
        public double TrigLevel;
        public bool TrigFalling;
        // run state: clock from the first call, next sample index, last trigger time (µs)
        public Stopwatch Clock;
        public long Next;
        public long LastTrigger = -1;
        public double TrigPrev = double.NaN;
    }

    /// <summary>Result of resolving a variable path such as GVL.Regs[3] or Main.pos.X.</summary>
    internal class Resolved
    {
        public VarDecl Leaf;
        public string Path, Type;
        public bool Indexed;
        public long Remaining;   // elements from the index to the array's end
    }

    internal class Project
    {
        public static readonly object Sync = new object();
        static Project _current;
        static string _path;

        public bool Monitoring;
        public int EditMode;
        public Dictionary<char, long> Memory = new Dictionary<char, long> { { 'I', 1024 }, { 'Q', 1024 }, { 'M', 65536 } };
        public Dictionary<char, long> Devices = new Dictionary<char, long> { { 'D', 8000 }, { 'M', 8000 } };   // D registers, M relays
        public List<PouDef> Pous = new List<PouDef>();      // user POUs and structs (kind STRUCT)
        public List<PouDef> Builtins = new List<PouDef>();
        public List<LinkDef> Links = new List<LinkDef>();
        public List<TraceDef> Traces = new List<TraceDef>();
        public Dictionary<int, List<(string Name, string Type, int Addr)>> Maps = new Dictionary<int, List<(string, string, int)>>();
        public string ActivePou;

        public static Project Current
        {
            get
            {
                lock (Sync)
                {
                    string path = Environment.GetEnvironmentVariable("PLCBRIDGE_PROJECT");
                    if (string.IsNullOrEmpty(path))
                        path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "plcproject.xml");
                    if (_current == null || path != _path)
                    {
                        _path = path;
                        _current = Load(path);
                    }
                    return _current;
                }
            }
        }

        public static bool Eq(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        static string Attr(XmlElement e, string name, string def = "") => e.HasAttribute(name) ? e.GetAttribute(name) : def;
        static double Num(XmlElement e, string name, double def) =>
            double.TryParse(Attr(e, name), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : def;

        static PouDef ReadPou(XmlElement e, string kind, bool builtin)
        {
            var pou = new PouDef { Name = Attr(e, "name"), Kind = kind.ToUpperInvariant(), Returns = Attr(e, "returns"), Comment = Attr(e, "comment"), Builtin = builtin };
            foreach (XmlElement v in e.GetElementsByTagName("Var"))
                pou.Vars.Add(new VarDecl
                {
                    Name = Attr(v, "name"),
                    Block = Attr(v, "block", pou.Kind == "GVL" ? "VAR_GLOBAL" : "VAR").ToUpperInvariant(),
                    Type = Attr(v, "type"),
                    Init = Attr(v, "init"),
                    At = Attr(v, "at"),
                    Comment = Attr(v, "comment")
                });
            return pou;
        }

        static Project Load(string path)
        {
            var p = new Project();
            if (!File.Exists(path))
                return p;
            var doc = new XmlDocument();
            doc.Load(path);
            XmlElement root = doc.DocumentElement;
            p.Monitoring = Attr(root, "monitoring") == "true";
            p.EditMode = Eq(Attr(root, "editMode", "SIMPLE"), "SIMPLE") ? (int)PlcBridge.EditMode.EDIT_MODE_SIMPLE : 1;
            foreach (XmlElement e in root.ChildNodes.OfType<XmlElement>())
            {
                switch (e.Name)
                {
                    case "Memory":
                        foreach (char area in "IQM")
                            p.Memory[area] = (long)Num(e, area.ToString(), p.Memory[area]);
                        break;
                    case "Pou": p.Pous.Add(ReadPou(e, Attr(e, "kind", "PROGRAM"), false)); break;
                    case "Struct": p.Pous.Add(ReadPou(e, "STRUCT", false)); break;
                    case "Builtin": p.Builtins.Add(ReadPou(e, Attr(e, "kind", "FUNCTION"), true)); break;
                    case "Link":
                        p.Links.Add(new LinkDef
                        {
                            Id = (uint)Num(e, "id", 0), Name = Attr(e, "name"), Protocol = (int)Num(e, "protocol", 0),
                            Ip = Attr(e, "ip"), Port = (int)Num(e, "port", 502), Conn = (int)Num(e, "conn", 1)
                        });
                        break;
                    case "Trace":
                        var t = new TraceDef { Name = Attr(e, "name"), SampleMs = Num(e, "sampleMs", 10) };
                        foreach (XmlElement c in e.GetElementsByTagName("Channel"))
                            t.Channels.Add(new ChannelDef
                            {
                                Name = Attr(c, "name"), Type = Attr(c, "type", "INT").ToUpperInvariant(), Wave = Attr(c, "wave", "sine").ToLowerInvariant(),
                                PeriodMs = Num(c, "periodMs", 1000), Amplitude = Num(c, "amplitude", 1), Offset = Num(c, "offset", 0)
                            });
                        if (e["Trigger"] is XmlElement tr)
                        {
                            t.TrigChannel = (int)Num(tr, "channel", 0);
                            t.TrigLevel = Num(tr, "level", 0.5);
                            t.TrigFalling = Eq(Attr(tr, "edge"), "falling");
                        }
                        p.Traces.Add(t);
                        break;
                }
            }
            return p;
        }

        // ---------- lookups ----------

        public PouDef FindPou(string name) => Pous.FirstOrDefault(x => Eq(x.Name, name) && x.Kind != "STRUCT");
        public IEnumerable<PouDef> Gvls => Pous.Where(x => x.Kind == "GVL");

        /// <summary>A struct or block type (project or built-in) by name.</summary>
        public PouDef FindType(string name) =>
            Pous.FirstOrDefault(x => Eq(x.Name, name) && (x.Kind == "STRUCT" || x.Kind == "FUNCTION_BLOCK"))
            ?? Builtins.FirstOrDefault(x => Eq(x.Name, name) && x.Kind == "FUNCTION_BLOCK");

        /// <summary>Any project or built-in name that is not a variable.</summary>
        public PouDef FindName(string name) => Pous.FirstOrDefault(x => Eq(x.Name, name)) ?? Builtins.FirstOrDefault(x => Eq(x.Name, name));

        public VarDecl FindGlobal(string name, out PouDef owner)
        {
            foreach (PouDef g in Gvls)
            {
                VarDecl v = g.Find(name);
                if (v != null) { owner = g; return v; }
            }
            owner = null;
            return null;
        }

        // ---------- types ----------

        public static readonly Dictionary<string, int> Elementary = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "BOOL", 1 }, { "BYTE", 8 }, { "SINT", 8 }, { "USINT", 8 }, { "WORD", 16 }, { "INT", 16 }, { "UINT", 16 },
            { "DWORD", 32 }, { "DINT", 32 }, { "UDINT", 32 }, { "REAL", 32 }, { "TIME", 32 }, { "DATE", 32 },
            { "TIME_OF_DAY", 32 }, { "TOD", 32 }, { "DATE_AND_TIME", 32 }, { "DT", 32 },
            { "LWORD", 64 }, { "LINT", 64 }, { "ULINT", 64 }, { "LREAL", 64 }, { "LTIME", 64 },
            { "STRING", 81 * 8 }, { "WSTRING", 81 * 16 }
        };

        static readonly Regex ArrayRx = new Regex(@"^\s*ARRAY\s*\[(.*?)\]\s*OF\s+(.+?)\s*$", RegexOptions.IgnoreCase);

        public static bool ParseArray(string type, out List<(long Lo, long Hi)> dims, out string elem)
        {
            dims = new List<(long, long)>();
            elem = null;
            Match m = ArrayRx.Match(type ?? string.Empty);
            if (!m.Success)
                return false;
            foreach (string d in m.Groups[1].Value.Split(','))
            {
                string[] lh = d.Split(new[] { ".." }, StringSplitOptions.None);
                if (lh.Length != 2 || !long.TryParse(lh[0].Trim(), out long lo) || !long.TryParse(lh[1].Trim(), out long hi) || hi < lo)
                    return false;
                dims.Add((lo, hi));
            }
            elem = m.Groups[2].Value;
            return true;
        }

        /// <summary>Size in bits; 0 for an unknown type.</summary>
        public int Bits(string type, int depth = 0)
        {
            if (string.IsNullOrEmpty(type) || depth > 16)
                return 0;
            type = type.Trim();
            if (Elementary.TryGetValue(type, out int bits))
                return bits;
            Match s = Regex.Match(type, @"^(W?)STRING\s*[\(\[]\s*(\d+)\s*[\)\]]$", RegexOptions.IgnoreCase);
            if (s.Success)
                return (int.Parse(s.Groups[2].Value) + 1) * (s.Groups[1].Value.Length > 0 ? 16 : 8);
            if (ParseArray(type, out var dims, out string elem))
                return (int)dims.Aggregate(1L, (n, d) => n * (d.Hi - d.Lo + 1)) * Bits(elem, depth + 1);
            PouDef t = FindType(type);
            return t == null ? 0 : t.Vars.Where(v => v.Block != "VAR_TEMP").Sum(v => Bits(v.Type, depth + 1));
        }

        public bool IsKnownType(string type) => Bits(type) > 0 || FindType(type) != null;

        /// <summary>Members visible after "x." for a struct (all) or block type (inputs and outputs).</summary>
        public IEnumerable<VarDecl> Members(string type)
        {
            PouDef t = FindType(type);
            if (t == null)
                return Enumerable.Empty<VarDecl>();
            if (t.Kind == "STRUCT")
                return t.Vars;
            return t.Vars.Where(v => v.Block == "VAR_INPUT" || v.Block == "VAR_OUTPUT" || v.Block == "VAR_IN_OUT");
        }

        // ---------- paths ----------

        /// <summary>Splits "a.b[1,2].c" into "a", "b", "[1,2]", "c"; null when malformed.</summary>
        public static List<string> SplitPath(string path)
        {
            var segs = new List<string>();
            path = Regex.Replace(path ?? string.Empty, @"\s+", string.Empty);
            int i = 0;
            while (i < path.Length)
            {
                char c = path[i];
                if (c == '.' && segs.Count > 0 && i + 1 < path.Length && path[i + 1] != '.' && path[i + 1] != '[')
                {
                    i++;
                    continue;
                }
                if (c == '[' && segs.Count > 0)
                {
                    int depth = 0, j = i;
                    for (; j < path.Length; j++)
                    {
                        if (path[j] == '[') depth++;
                        else if (path[j] == ']' && --depth == 0) break;
                    }
                    if (j >= path.Length)
                        return null;
                    segs.Add(path.Substring(i, j - i + 1));
                    i = j + 1;
                    continue;
                }
                int k = i;
                while (k < path.Length && IsIdChar(path[k]))
                    k++;
                if (k == i || char.IsDigit(path[i]) || (segs.Count > 0 && path[i - 1] != '.'))
                    return null;
                segs.Add(path.Substring(i, k - i));
                i = k;
            }
            return segs.Count > 0 ? segs : null;
        }

        public static bool IsIdChar(char c) => char.IsLetterOrDigit(c) || c == '_';

        /// <summary>
        /// Resolves a variable path in the scope of a POU: "POU.name" (a GVL or a POU), then the
        /// POU's own variables, then the globals; then members and indices.
        /// </summary>
        public Resolved Resolve(PouDef context, string path)
        {
            List<string> segs = SplitPath(path);
            if (segs == null || segs[0].StartsWith("["))
                return null;
            int k = 0;
            PouDef owner = null;
            VarDecl root = null;
            PouDef named = FindPou(segs[0]);
            if (segs.Count > 1 && named != null && !segs[1].StartsWith("["))
            {
                if (named.Kind == "GVL") { owner = named; root = named.Find(segs[1]); k = 2; if (root == null) return null; }
                else { context = named; k = 1; }
            }
            if (root == null)
            {
                PouDef gvl = segs.Count > k + 1 ? FindPou(segs[k]) : null;
                if (gvl != null && gvl.Kind == "GVL" && !segs[k + 1].StartsWith("["))
                {
                    owner = gvl;
                    root = gvl.Find(segs[k + 1]);
                    k += 2;
                }
                else
                {
                    root = context?.Find(segs[k]);
                    owner = root != null ? context : null;
                    if (root == null)
                        root = FindGlobal(segs[k], out owner);
                    k++;
                }
            }
            if (root == null)
                return null;
            var r = new Resolved { Leaf = root, Path = owner.Name + "." + root.Name, Type = root.Type };
            for (; k < segs.Count; k++)
            {
                string seg = segs[k];
                if (seg.StartsWith("["))
                {
                    if (!ParseArray(r.Type, out var dims, out string elem))
                        return null;
                    string[] idx = seg.Substring(1, seg.Length - 2).Split(',');
                    if (idx.Length != dims.Count)
                        return null;
                    long linear = 0, total = 1;
                    for (int d = 0; d < dims.Count; d++)
                    {
                        long n = dims[d].Hi - dims[d].Lo + 1;
                        long at = dims[d].Lo;
                        if (long.TryParse(idx[d], out long v))
                        {
                            if (v < dims[d].Lo || v > dims[d].Hi)
                                return null;
                            at = v;
                        }
                        linear = linear * n + (at - dims[d].Lo);
                        total *= n;
                    }
                    r.Type = elem;
                    r.Indexed = true;
                    r.Remaining = total - linear;
                    r.Path += seg;
                }
                else
                {
                    VarDecl m = Members(r.Type).FirstOrDefault(x => Eq(x.Name, seg));
                    if (m == null)
                        return null;
                    r.Leaf = m;
                    r.Type = m.Type;
                    r.Indexed = false;
                    r.Path += "." + m.Name;
                }
            }
            return r;
        }

        static readonly Regex AddrRx = new Regex(@"^%([IQM])([XBWDL]?)(\d+)(?:\.(\d+))?$", RegexOptions.IgnoreCase);
        static readonly Regex DeviceRx = new Regex(@"^([DM])(\d+)$", RegexOptions.IgnoreCase);

        /// <summary>
        /// A direct address such as %IX0.1 or %MW10, or a PLC device: D200 a 16-bit register (like
        /// %MW), M0 a bit relay (like %MX). Gives its canonical form, IEC type, system type, own
        /// and remaining bits (to the end of its area).
        /// </summary>
        public bool ParseAddress(string text, out string canon, out string iecType, out string sysType, out int bits, out long remaining)
        {
            canon = iecType = sysType = null;
            bits = 0;
            remaining = 0;
            Match d = DeviceRx.Match((text ?? string.Empty).Trim());
            if (d.Success)
            {
                char device = char.ToUpperInvariant(d.Groups[1].Value[0]);
                long i = long.Parse(d.Groups[2].Value);
                bits = device == 'D' ? 16 : 1;
                remaining = (Devices[device] - i) * bits;
                if (remaining < bits)
                    return false;
                canon = device.ToString() + i;
                iecType = device == 'D' ? "WORD" : "BOOL";
                sysType = device == 'D' ? "WORD" : "BIT";
                return true;
            }
            Match m = AddrRx.Match((text ?? string.Empty).Trim());
            if (!m.Success)
                return false;
            char area = char.ToUpperInvariant(m.Groups[1].Value[0]);
            char size = m.Groups[2].Value.Length > 0 ? char.ToUpperInvariant(m.Groups[2].Value[0]) : 'X';
            long n = long.Parse(m.Groups[3].Value);
            bool hasBit = m.Groups[4].Success;
            if ((size == 'X') != hasBit)
                return false;
            int bit = hasBit ? int.Parse(m.Groups[4].Value) : 0;
            if (bit > 7)
                return false;
            bits = size == 'X' ? 1 : size == 'B' ? 8 : size == 'W' ? 16 : size == 'D' ? 32 : 64;
            long firstBit = size == 'X' ? n * 8 + bit : n * bits;
            remaining = Memory[area] * 8 - firstBit;
            if (remaining < bits)
                return false;
            canon = "%" + area + size + n + (hasBit ? "." + bit : string.Empty);
            iecType = size == 'X' ? "BOOL" : size == 'B' ? "BYTE" : size == 'W' ? "WORD" : size == 'D' ? "DWORD" : "LWORD";
            sysType = size == 'X' ? "BIT" : iecType;
            return true;
        }

        public static readonly HashSet<string> Keywords = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "ACTION", "END_ACTION", "AND", "ARRAY", "AT", "BY", "CASE", "END_CASE", "CONFIGURATION", "END_CONFIGURATION",
            "CONSTANT", "DO", "ELSE", "ELSIF", "EN", "ENO", "EXIT", "CONTINUE", "FALSE", "TRUE", "FOR", "END_FOR",
            "FUNCTION", "END_FUNCTION", "FUNCTION_BLOCK", "END_FUNCTION_BLOCK", "IF", "END_IF", "THEN", "MOD", "NOT",
            "OF", "OR", "XOR", "PROGRAM", "END_PROGRAM", "REPEAT", "END_REPEAT", "UNTIL", "RESOURCE", "RETAIN",
            "PERSISTENT", "RETURN", "STRUCT", "END_STRUCT", "TASK", "TO", "TYPE", "END_TYPE", "UNION", "END_UNION",
            "VAR", "VAR_INPUT", "VAR_OUTPUT", "VAR_IN_OUT", "VAR_TEMP", "VAR_GLOBAL", "VAR_EXTERNAL", "VAR_CONFIG",
            "END_VAR", "WHILE", "END_WHILE", "WITH", "POINTER", "REF_TO", "ANY", "ANY_NUM", "ANY_INT", "ANY_REAL", "ANY_BIT"
        };

        public bool IsReserved(string name) => Keywords.Contains(name) || Elementary.ContainsKey(name) || Builtins.Any(b => Eq(b.Name, name));

        /// <summary>IEC identifier rules; null when valid, else the reason.</summary>
        public string CheckIdentifier(string name)
        {
            if (string.IsNullOrEmpty(name))
                return "The name is empty.";
            if (name.Length > 256)
                return "The name is longer than 256 characters.";
            if (!(char.IsLetter(name[0]) || name[0] == '_') || !name.All(IsIdChar))
                return "'" + name + "' is not an identifier: letters, digits and '_', not starting with a digit.";
            if (name.Contains("__") || name.EndsWith("_"))
                return "'" + name + "' has a double or trailing '_'.";
            if (IsReserved(name))
                return "'" + name + "' is a reserved word.";
            return null;
        }
    }
}
