// Stand-in for PlcBridge.ManageWrapper, the managed bridge to the IDE's native core (variable
// manager, Ethernet link manager, ST parser, Modbus map) and to the PLC (monitoring, trace samples).
// Everything is computed from the arguments and the small project in Project.cs.
// Completion items carry an icon key in DataType: Variable, Global, Program, Function,
// FunctionBlock, Struct or Type.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;

namespace PlcBridge
{
    public static class ManageWrapper
    {
        // ---------------- variables ----------------

        /// <summary>
        /// Resolves "POU.name", "GVL.name" or a global "name" (with members and indices), or a direct
        /// address. name becomes the canonical form (owner POU prefix, declared case). isVariable is
        /// false for a direct address. types gets { data type, system type }: the system type is
        /// BIT/BYTE/WORD/DWORD/LWORD for an address and empty for a variable. mode 0 takes the name
        /// as one value (declared type, its size); mode 1 as a memory area: an array gives its
        /// element type and whole size, an element the bits from it to the array's (area's) end.
        /// </summary>
        public static int getVarInfoByName(ref string name, ref bool isVariable, ref List<string> types, ref int sizeBits, int mode)
        {
            lock (Project.Sync)
            {
                Project p = Project.Current;
                if (types == null)
                    types = new List<string>();
                if (p.ParseAddress(name, out string canon, out string iec, out string sys, out int bits, out long remaining))
                {
                    name = canon;
                    isVariable = false;
                    types.Clear();
                    types.Add(iec);
                    types.Add(sys);
                    sizeBits = (int)Math.Min(int.MaxValue, mode == 1 ? remaining : bits);
                    return 0;
                }
                Resolved r = p.Resolve(null, name);
                if (r == null)
                    return -1;
                string type = r.Type;
                int size = p.Bits(type);
                if (mode == 1)
                {
                    if (Project.ParseArray(type, out _, out string elem))
                        type = elem;
                    else if (r.Indexed)
                        size = (int)(r.Remaining * size);
                }
                name = r.Path;
                isVariable = true;
                types.Clear();
                types.Add(type);
                types.Add(string.Empty);
                sizeBits = size;
                return 0;
            }
        }

        public static int CVarDataMgr_isValidVarName(string name, ref string error)
        {
            lock (Project.Sync)
            {
                error = Project.Current.CheckIdentifier(name) ?? string.Empty;
                return error.Length == 0 ? 0 : -1;
            }
        }

        public static bool isValidVarName(string name)
        {
            string error = string.Empty;
            return CVarDataMgr_isValidVarName(name, ref error) == 0;
        }

        public static int CVarDataMgr_isGlobalPou(string name)
        {
            lock (Project.Sync)
                return Project.Current.FindPou(name)?.Kind == "GVL" ? 0 : -1;
        }

        /// <summary>The first GVL of the project.</summary>
        public static int CVarDataMgr_getDefGlobalPou(ref string name)
        {
            lock (Project.Sync)
            {
                PouDef g = Project.Current.Gvls.FirstOrDefault();
                if (g == null)
                    return -1;
                name = g.Name;
                return 0;
            }
        }

        /// <summary>Valid when an identifier that no POU, type, built-in or link uses.</summary>
        public static int CVarDataMgr_isValidPOUName(string name, ref string error)
        {
            lock (Project.Sync)
            {
                Project p = Project.Current;
                error = p.CheckIdentifier(name) ?? string.Empty;
                if (error.Length == 0 && (p.FindName(name) != null || p.Links.Any(l => Project.Eq(l.Name, name))))
                    error = "'" + name + "' is already used.";
                return error.Length == 0 ? 0 : -1;
            }
        }

        /// <summary>The comment of a variable, or for a direct address that of the variable mapped AT it.</summary>
        public static int getDevComment(string name, ref string comment)
        {
            lock (Project.Sync)
            {
                Project p = Project.Current;
                if (p.ParseAddress(name, out string canon, out _, out _, out _, out _))
                {
                    foreach (PouDef pou in p.Pous)
                        foreach (VarDecl v in pou.Vars)
                            if (p.ParseAddress(v.At, out string at, out _, out _, out _, out _) && at == canon)
                            {
                                comment = v.Comment;
                                return 0;
                            }
                    return -1;
                }
                Resolved r = p.Resolve(p.FindPou(p.ActivePou), name);
                if (r == null)
                    return -1;
                comment = r.Leaf.Comment;
                return 0;
            }
        }

        // ---------------- dialogs ----------------

        /// <summary>Picker of the project's variables whose type (or array element type) is in types; name becomes the chosen POU.name.</summary>
        public static int showVarInputHelp(ref string name, List<string> types)
        {
            var items = new List<string>();
            lock (Project.Sync)
            {
                Project p = Project.Current;
                foreach (PouDef pou in p.Pous.Where(x => x.Kind == "GVL" || x.Kind == "PROGRAM"))
                    foreach (VarDecl v in pou.Vars)
                    {
                        string t = Project.ParseArray(v.Type, out _, out string elem) ? elem : v.Type;
                        if (types == null || types.Any(x => Project.Eq(x, t)))
                            items.Add(pou.Name + "." + v.Name);
                    }
            }
            using (var dlg = new VarInputHelpForm(items, name))
            {
                if (dlg.ShowDialog() != DialogResult.OK || dlg.Selected == null)
                    return -1;
                name = dlg.Selected;
                return 0;
            }
        }

        /// <summary>Create dialog as the ST editor calls it: the data type is proposed and may be changed.</summary>
        public static int showCVarAutoCreateDlg(IntPtr parent, string name, ref string blockType, ref string group, ref string dataType)
        {
            return showCVarAutoCreateDlg(parent, name, ref blockType, ref group, ref dataType, false, true);
        }

        /// <summary>
        /// Create dialog for name ("POU.var" or "var"). typeIsList: dataType is a comma-separated
        /// choice; else typeEditable says whether the given type may be changed. On OK the variable
        /// joins the project and blockType, group (the POU) and dataType give what was chosen.
        /// </summary>
        public static int showCVarAutoCreateDlg(IntPtr parent, string name, ref string blockType, ref string group, ref string dataType, bool typeIsList, bool typeEditable)
        {
            using (var dlg = new VarCreateForm(name, blockType, group, dataType, typeIsList, typeEditable))
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                    return -1;
                dlg.Commit();
                blockType = dlg.BlockType;
                group = dlg.Group;
                dataType = dlg.DataType;
                return 0;
            }
        }

        public static int showMessageBox(string text, int type)
        {
            return (int)MessageBox.Show(text, "PLC", MessageBoxButtons.OK, type == (int)MessageType.MT_WARNING ? MessageBoxIcon.Warning : MessageBoxIcon.Information);
        }

        // ---------------- Ethernet links ----------------

        static string NormIp(string ip)
        {
            string s = (ip ?? string.Empty).Replace(" ", string.Empty);
            string[] parts = s.Split('.');
            return parts.Length == 4 && parts.All(x => int.TryParse(x, out _)) ? string.Join(".", parts.Select(x => int.Parse(x).ToString())) : s;
        }

        static string LinkIp(LinkDef l) => l.Protocol == 0 ? NormIp(l.Ip) : string.Empty;

        /// <summary>-1 when another link (not linkId; a link never loaded excludes none) has the same IP (empty for slaves) and port.</summary>
        public static int CEthernet_IPAndPortRepetition(string ip, uint port, uint linkId, bool isLoaded)
        {
            lock (Project.Sync)
            {
                string norm = NormIp(ip);
                return Project.Current.Links.Any(l => (!isLoaded || l.Id != linkId) && l.Port == port && LinkIp(l) == norm) ? -1 : 0;
            }
        }

        /// <summary>-1 when the links of that protocol, other than linkId, leave no room under max.</summary>
        public static int CEther_linkCountIfOverflowByProtocol(int protocol, ref int max, int linkId)
        {
            lock (Project.Sync)
            {
                int count = Project.Current.Links.Count(l => l.Protocol == protocol && l.Id != (uint)linkId);
                return count + 1 > max ? -1 : 0;
            }
        }

        /// <summary>Connections used by the slave links other than linkId.</summary>
        public static int CEther_getSlaveConnNumCount(int linkId, ref int count)
        {
            lock (Project.Sync)
                count = Project.Current.Links.Where(l => l.Protocol != 0 && l.Id != (uint)linkId).Sum(l => l.Conn);
            return 0;
        }

        /// <summary>Raises the last byte of ip until no master link uses it.</summary>
        public static int CEther_getIPNotRepeated(ref string ip)
        {
            lock (Project.Sync)
            {
                var used = new HashSet<string>(Project.Current.Links.Where(l => l.Protocol == 0).Select(LinkIp));
                string[] parts = NormIp(ip).Split('.');
                if (parts.Length != 4 || !int.TryParse(parts[3], out int last))
                    return -1;
                for (int i = 0; i < 254; i++)
                {
                    string candidate = string.Join(".", parts.Take(3)) + "." + last;
                    if (!used.Contains(candidate))
                    {
                        ip = candidate;
                        return 0;
                    }
                    last = last % 254 + 1;
                }
                return -1;
            }
        }

        // ---------------- ST source ----------------

        static ManagedAutoCompeleteInfo Item(string text, ClassType type, string icon, string tip, string insert = "") =>
            new ManagedAutoCompeleteInfo { Text = text, Type = type, DataType = icon, Tip = tip, InsertData = insert };

        static string Decl(VarDecl v) =>
            (v.Block + " " + v.Name + " : " + v.Type + (v.At.Length > 0 ? " AT " + v.At : string.Empty)
            + (v.Init.Length > 0 ? " := " + v.Init : string.Empty) + (v.Comment.Length > 0 ? " // " + v.Comment : string.Empty)).Trim();

        static string Signature(PouDef f) =>
            f.Kind + " " + f.Name + (f.Returns.Length > 0 ? " : " + f.Returns : string.Empty)
            + "(" + string.Join(", ", f.Vars.Where(v => v.Block == "VAR_INPUT").Select(v => v.Name + " : " + v.Type)) + ")"
            + (f.Comment.Length > 0 ? "\n" + f.Comment : string.Empty);

        static ManagedAutoCompeleteInfo PouItem(PouDef f)
        {
            switch (f.Kind)
            {
                case "FUNCTION":
                    return Item(f.Name, f.Builtin ? ClassType.VAR_TYPE_FUNCTION : ClassType.VAR_TYPE_PRJ_FUNCTION, "Function", Signature(f),
                        f.Name + "(" + string.Join(", ", f.Vars.Where(v => v.Block == "VAR_INPUT").Select(v => v.Name + " := ")) + ")");
                case "FUNCTION_BLOCK":
                    return Item(f.Name, f.Builtin ? ClassType.VAR_TYPE_FB : ClassType.VAR_TYPE_PRJ_FB, "FunctionBlock", Signature(f));
                case "STRUCT":
                    return Item(f.Name, ClassType.VAR_TYPE_PRJ_STRUCT, "Struct", "STRUCT " + f.Name + (f.Comment.Length > 0 ? "\n" + f.Comment : string.Empty));
                default:
                    return Item(f.Name, ClassType.VAR_TYPE_GLOBAL, "Program", f.Kind + " " + f.Name);
            }
        }

        static IEnumerable<ManagedAutoCompeleteInfo> VarItems(IEnumerable<VarDecl> vars, ClassType type) =>
            vars.Select(v => Item(v.Name, type, type == ClassType.VAR_TYPE_GLOBAL ? "Global" : "Variable", Decl(v)));

        static IEnumerable<ManagedAutoCompeleteInfo> Globals(Project p) => p.Gvls.SelectMany(g => VarItems(g.Vars, ClassType.VAR_TYPE_GLOBAL));

        /// <summary>
        /// Declaration part: the data types. Body: the POU's variables, globals, POU names,
        /// functions and blocks. With nestedType "a.b." the members of that path's type.
        /// </summary>
        public static int getAutoCompleteInfo(string pou, bool isDeclar, string nestedType, List<ManagedAutoCompeleteInfo> list)
        {
            lock (Project.Sync)
            {
                Project p = Project.Current;
                p.ActivePou = pou;
                PouDef ctx = p.FindPou(pou);
                string path = (nestedType ?? string.Empty).TrimEnd('.');
                if (path.Length > 0)
                {
                    PouDef named = p.FindPou(path);
                    if (named != null && (named.Kind == "GVL" || named.Kind == "PROGRAM" || named == ctx))
                        list.AddRange(VarItems(named.Vars, named.Kind == "GVL" ? ClassType.VAR_TYPE_GLOBAL : ClassType.VAR_TYPE_PLC_VAR));
                    else if (p.Resolve(ctx, path) is Resolved r && !Project.ParseArray(r.Type, out _, out _))
                        list.AddRange(VarItems(p.Members(r.Type), ClassType.VAR_TYPE_PLC_VAR));
                    return list.Count;
                }
                if (isDeclar)
                {
                    list.AddRange(Project.Elementary.Keys.Select(t => Item(t, ClassType.VAR_TYPE_DUT, "Type", t + " (" + Project.Elementary[t] + " bit)")));
                    list.AddRange(p.Pous.Concat(p.Builtins).Where(x => x.Kind == "STRUCT" || x.Kind == "FUNCTION_BLOCK").Select(PouItem));
                    return list.Count;
                }
                if (ctx != null && ctx.Kind != "GVL")
                    list.AddRange(VarItems(ctx.Vars, ClassType.VAR_TYPE_PLC_VAR));
                list.AddRange(Globals(p));
                list.AddRange(p.Pous.Concat(p.Builtins).Where(x => x.Kind != "STRUCT").Select(PouItem));
                return list.Count;
            }
        }

        /// <summary>The project's own names for highlighting: the POU's variables, globals and user POUs and types.</summary>
        public static int getAutoCustomCompleteInfo(string pou, bool isDeclar, string nestedType, List<ManagedAutoCompeleteInfo> list)
        {
            lock (Project.Sync)
            {
                Project p = Project.Current;
                PouDef ctx = p.FindPou(pou);
                if (ctx != null && ctx.Kind != "GVL")
                    list.AddRange(VarItems(ctx.Vars, ClassType.VAR_TYPE_PLC_VAR));
                list.AddRange(Globals(p));
                list.AddRange(p.Pous.Select(PouItem));
                return list.Count;
            }
        }

        /// <summary>The built-in functions and blocks, and the project's functions.</summary>
        public static int getAutoInnerCompleteInfo(string pou, bool isDeclar, string nestedType, List<ManagedAutoCompeleteInfo> list)
        {
            lock (Project.Sync)
            {
                list.AddRange(Project.Current.Builtins.Concat(Project.Current.Pous.Where(x => x.Kind == "FUNCTION")).Select(PouItem));
                return list.Count;
            }
        }

        static ManagedVariableInfo VarInfo(Project p, VarDecl v, string name, string type, PouDef owner)
        {
            return new ManagedVariableInfo
            {
                Name = name, BlockType = owner?.Kind == "STRUCT" ? string.Empty : v.Block, DataType = type,
                InitValue = v.Init, AddrMap = v.At, Comment = v.Comment,
                SupportEmptyParam = v.Block == "VAR_INPUT" && owner != null && owner.Kind != "PROGRAM" ? (v.Init.Length > 0 ? 1 : 2) : 0
            };
        }

        static List<ManagedVariableInfo> MemberInfos(Project p, PouDef t, IEnumerable<VarDecl> vars) =>
            vars.Select(m => VarInfo(p, m, m.Name, m.Type, t)).ToList();

        /// <summary>The declaration of the name under the cursor (lexem in lineText near column), with members for a struct or block.</summary>
        public static int getVarInfoOfOffset(string pou, string checkText, string lineText, string lexem, int lineInCheck, int column, ref ManagedVariableInfo info)
        {
            lock (Project.Sync)
            {
                Project p = Project.Current;
                p.ActivePou = pou;
                PouDef ctx = p.FindPou(pou);
                if (p.ParseAddress(lexem, out string canon, out string iec, out _, out _, out _))
                {
                    info = new ManagedVariableInfo { Name = canon, DataType = iec, ReadCount = -1 };
                    return 0;
                }
                if (!isValidVarName(lexem) && p.FindName(lexem) == null)
                    return -1;
                string path = StSource.PathAt(lineText, lexem, column, false) ?? lexem;
                Resolved r = p.Resolve(ctx, path) ?? p.Resolve(ctx, lexem);
                if (r != null)
                {
                    PouDef owner = p.Pous.Concat(p.Builtins).FirstOrDefault(x => x.Vars.Contains(r.Leaf));
                    info = VarInfo(p, r.Leaf, path, r.Type, owner);
                    PouDef t = p.FindType(r.Type);
                    if (t != null)
                        info.MemberList = MemberInfos(p, t, p.Members(r.Type));
                    return 0;
                }
                PouDef named = p.FindName(lexem);
                if (named == null)
                    return -1;
                info = new ManagedVariableInfo
                {
                    Name = named.Name, BlockType = named.Kind, DataType = named.Returns, Comment = named.Comment,
                    MemberList = MemberInfos(p, named, named.Kind == "FUNCTION" ? named.Vars.Where(v => v.Block != "VAR" && v.Block != "VAR_TEMP")
                        : named.Kind == "FUNCTION_BLOCK" ? p.Members(named.Name) : named.Vars)
                };
                return 0;
            }
        }

        /// <summary>The names that the statement uses but nothing declares, each with the 1-based line of its first use and the type it is used with, in order of lines.
        /// Only statements ended by ';' count: the one still being typed is left out, as a parser would reject it.</summary>
        public static int getSTAutoCreateVarinfo(string pou, string text, List<ManagedVariableInfo> list)
        {
            lock (Project.Sync)
            {
                Project p = Project.Current;
                p.ActivePou = pou;
                PouDef ctx = p.FindPou(pou);
                List<Token> toks = StSource.Tokenize(text);
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                int depth = 0;
                int end = toks.FindLastIndex(t => t.Text == ";");
                for (int i = 0; i < end; i++)
                {
                    Token t = toks[i];
                    if (t.Text == "(") depth++;
                    else if (t.Text == ")") depth--;
                    if (t.Kind != Tk.Ident || p.IsReserved(t.Text))
                        continue;
                    string prev = i > 0 ? toks[i - 1].Text : string.Empty;
                    string next = i + 1 < toks.Count ? toks[i + 1].Text : string.Empty;
                    if (prev == "." || next == "(" || next == ":" || (depth > 0 && (next == ":=" || next == "=>")))
                        continue;
                    if (p.FindName(t.Text) != null || p.Resolve(ctx, t.Text) != null || !seen.Add(t.Text))
                        continue;
                    list.Add(new ManagedVariableInfo { Name = t.Text, BlockType = "VAR", DataType = StSource.InferType(p, ctx, toks, i), StartLineNumber = t.Line });
                }
                return list.Count;
            }
        }

        /// <summary>The full dotted or indexed name around lexem at column of lineText.</summary>
        public static int getSTVarNameOfPos(string pou, string lineText, string lexem, int column, ref string varName)
        {
            if (!isValidVarName(lexem))
                return -1;
            string path = StSource.PathAt(lineText, lexem, column, true);
            if (path == null)
                return -1;
            varName = path;
            return 0;
        }

        // ---------------- Modbus map ----------------

        /// <summary>Entries in the map of that type; -1 for an unknown type or when the project has no Modbus slave link.</summary>
        public static int plcCore_getAllSingleMapVarsAddrInfo(int type)
        {
            lock (Project.Sync)
            {
                Project p = Project.Current;
                if (!Enum.IsDefined(typeof(_SingleVarMap_Type), type) || !p.Links.Any(l => l.Protocol != 0))
                    return -1;
                return p.Maps.TryGetValue(type, out var map) ? map.Count : 0;
            }
        }

        /// <summary>Maps a resolved variable at the next free address of that map; returns the address, -1 when already mapped or not possible.</summary>
        public static int plcCore_addDefaultSingleMapVarsAddrInfo(int type, string name, string dataType)
        {
            lock (Project.Sync)
            {
                Project p = Project.Current;
                if (plcCore_getAllSingleMapVarsAddrInfo(type) < 0 || string.IsNullOrEmpty(dataType) || p.Resolve(null, name) == null)
                    return -1;
                if (!p.Maps.TryGetValue(type, out var map))
                    p.Maps[type] = map = new List<(string, string, int)>();
                if (map.Any(m => Project.Eq(m.Name, name)))
                    return -1;
                bool registers = type == (int)_SingleVarMap_Type.TYPE_MODBUS_HOLDING_REGISTERS || type == (int)_SingleVarMap_Type.TYPE_MODBUS_INPUT_REGISTERS;
                int Units(string t) => registers ? Math.Max(1, (p.Bits(t) + 15) / 16) : Math.Max(1, p.Bits(t));
                int addr = map.Count == 0 ? 0 : map.Max(m => m.Addr + Units(m.Type));
                map.Add((name, dataType, addr));
                return addr;
            }
        }

        public static int plcDataConter_GetPrgEditMode()
        {
            lock (Project.Sync)
                return Project.Current.EditMode;
        }

        // ---------------- PLC ----------------

        public static bool PLCDataControl_IsPrgMonitoring()
        {
            lock (Project.Sync)
                return Project.Current.Monitoring;
        }

        /// <summary>Answers the heartbeat of the trace session of guid: 0, or -1 without a guid.</summary>
        public static int heartBeat(string guid)
        {
            return string.IsNullOrEmpty(guid) ? -1 : 0;
        }

        /// <summary>
        /// Rows the named trace produced since the last call: [time µs, one raw word per channel],
        /// one per sample period of real time since the first call. recordTime is the time of the
        /// last trigger, -1 when none. Returns the number of rows, -1 for an unknown trace.
        /// </summary>
        public static int getTraceData(string name, ref List<List<long>> rows, ref long recordTime)
        {
            lock (Project.Sync)
            {
                TraceDef t = Project.Current.Traces.FirstOrDefault(x => Project.Eq(x.Name, name));
                recordTime = -1;
                if (t == null)
                    return -1;
                if (rows == null)
                    rows = new List<List<long>>();
                if (t.Clock == null)
                    t.Clock = Stopwatch.StartNew();
                long sampleUs = Math.Max(1, (long)Math.Round(t.SampleMs * 1000));
                long nowUs = t.Clock.ElapsedTicks * 1000000 / Stopwatch.Frequency;
                long last = nowUs / sampleUs;
                // after a long pause only the newest samples are given
                if (last - t.Next >= 10000)
                {
                    t.Next = last - 9999;
                    t.TrigPrev = double.NaN;
                }
                int count = 0;
                for (; t.Next <= last; t.Next++, count++)
                {
                    long us = t.Next * sampleUs;
                    var row = new List<long> { us };
                    foreach (ChannelDef c in t.Channels)
                        row.Add(TraceWave.Encode(c.Type, TraceWave.Value(c, us)));
                    rows.Add(row);
                    if (t.TrigChannel >= 0 && t.TrigChannel < t.Channels.Count)
                    {
                        double v = TraceWave.Value(t.Channels[t.TrigChannel], us);
                        if (!double.IsNaN(t.TrigPrev) && (t.TrigFalling ? t.TrigPrev > t.TrigLevel && v <= t.TrigLevel : t.TrigPrev < t.TrigLevel && v >= t.TrigLevel))
                            t.LastTrigger = us;
                        t.TrigPrev = v;
                    }
                }
                recordTime = t.LastTrigger;
                return count;
            }
        }
    }
}
