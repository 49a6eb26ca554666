// The short example host: one window that opens each part of the library as the host IDE would.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using CsP6_EthernetStructDefine;
using PLCWinForm.EtherNet_LX6.EhternetOperCfg;
using PLCWinForm.EtherNet_LX6.EthernetCfg;
using PLCWinForm.STEditor;
using PLCWinForm.TraceView;

namespace PLCWinForm.Example
{
    /// <summary>
    /// Entry point; Application.Run returns when MainForm closes, and the process ends with it.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Windows Forms and its common file dialogs need a single-threaded apartment on the UI
        /// thread.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.Run(new MainForm());
        }
    }

    /// <summary>
    /// Keeps one link XML that both Ethernet dialogs read and update, plus a trace tab and an ST
    /// editor tab, with every result written to the bottom box.
    /// </summary>
    class MainForm : Form
    {
        /// <summary>
        /// WordWrap is off, so long XML lines scroll sideways instead of wrapping.
        /// </summary>
        readonly TextBox _output = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Bottom, Height = 110, WordWrap = false };
        /// <summary>
        /// Read each time a dialog opens, so a change affects only dialogs opened later.
        /// </summary>
        readonly CheckBox _readOnly = new CheckBox { Text = "Read-only", AutoSize = true };
        // The PLC's monitoring state, as the core reports it (the stand-in's project file).
        readonly CheckBox _monitoring = new CheckBox { Text = "Monitoring", AutoSize = true, AutoCheck = false, Checked = PlcBridge.ManageWrapper.PLCDataControl_IsPrgMonitoring() };
        readonly XtraUserControl1 _trace = new XtraUserControl1();
        readonly Panel _charts = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
        /// <summary>
        /// "Main" is also the POU name that Search passes to Find and Replace.
        /// </summary>
        readonly STEditor.STEditor _pou = new STEditor.STEditor("Main", StEditor.PouTypeFrame.PLC_FRAME_PROGRAM);
        readonly TextBox _find = new TextBox { Text = "nCount", Width = 120 };
        readonly TextBox _replace = new TextBox { Text = "nCycles", Width = 120 };
        /// <summary>
        /// Null until the first dialog returns OK; Store keeps it, and OpenOperations refuses to
        /// open while it is null.
        /// </summary>
        string _linkXml;

        public MainForm()
        {
            Text = "PLCWinForm example";
            Size = new Size(1100, 760);
            var tabs = new TabControl { Dock = DockStyle.Fill };
            // TracePage and EditorPage read trace.xml, Main.decl.st and Main.body.st from the
            // working directory, so those files must exist before the form can be built.
            tabs.TabPages.Add(TracePage());
            tabs.TabPages.Add(EditorPage());
            // The Fill control is added first: Windows Forms docks later-added controls first, so
            // the bar and the output box take their edges and the tabs fill what is left.
            Controls.Add(tabs);
            Controls.Add(_output);
            Controls.Add(Bar(Button("Link...", OpenLink), Button("Operations...", OpenOperations), _readOnly, _monitoring));
        }

        /// <summary>
        /// Wraps any parameterless method as a button; the button sizes itself to its text.
        /// </summary>
        static Button Button(string text, Action click)
        {
            var button = new Button { Text = text, AutoSize = true };
            button.Click += (s, e) => click();
            return button;
        }

        /// <summary>
        /// Docked to the top and sized to its contents; used for the form's bar and for each tab's
        /// bar.
        /// </summary>
        static FlowLayoutPanel Bar(params Control[] controls)
        {
            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            bar.Controls.AddRange(controls);
            return bar;
        }

        /// <summary>
        /// A multiline TextBox breaks lines only at CRLF, so each bare "\n" is widened.
        /// </summary>
        void Show(string text) => _output.Text = text.Replace("\n", Environment.NewLine);

        void OpenLink()
        {
            var form = new EthernetCfgForm();
            // The first time there is no link XML yet, so the dialog opens with its own defaults.
            if (_linkXml != null) form.LoadFormData(_linkXml);
            if (_readOnly.Checked) form.FormSetReadOnly(true);
            form.SetMonitoring(_monitoring.Checked);
            // Cancel leaves _linkXml as it was.
            if (form.ShowDialog(this) != DialogResult.OK) return;
            string xml = null;
            form.GetFormStructData(ref xml);
            Store(xml, FORM_TYPE.LINK_CFG_FORM);
        }

        void OpenOperations()
        {
            if (_linkXml == null)
            {
                Show("Make a Modbus-TCP master link first (Link...).");
                return;
            }
            var form = new EthernetOperCfgForm();
            // The dialog gets the whole link XML, not just its operation table.
            form.LoadFormData(_linkXml);
            if (_readOnly.Checked) form.FormSetReadOnly(true);
            form.SetMonitoring(_monitoring.Checked);
            if (form.ShowDialog(this) != DialogResult.OK) return;
            string xml = null;
            form.GetFormStructData(ref xml);
            Store(xml, FORM_TYPE.OPER_CFG_FORM);
        }

        // Keeps one whole link: a dialog's result is merged into it, the part it edits only.
        void Store(string xml, FORM_TYPE part)
        {
            // The first result becomes the link as it is; later results are parsed into a struct,
            // and GetXML writes only their part into the kept link. A Link result rewrites the
            // link attributes and keeps <OperCfg>; an Operations result rewrites Id and VarName
            // and replaces <OperCfg>, leaving Ip, Port and the rest untouched.
            if (_linkXml == null)
            {
                _linkXml = xml;
            }
            else
            {
                var link = new XmlDocument();
                link.LoadXml(_linkXml);
                var result = new XmlDocument();
                result.LoadXml(xml);
                // XMLToStruct sets every field, reading 0 or empty for missing attributes, so the
                // default starting value does not carry through.
                var data = default(Ethernet_LINK_T);
                XmlStructConverter.XMLToStruct(result, ref data);
                // Rewrites the parsed link document in place; its OuterXml becomes the kept link.
                XmlStructConverter.GetXML(ref link, ref data, part);
                _linkXml = link.OuterXml;
            }
            Show("Dialog result:\n" + xml + "\n\nLink:\n" + _linkXml);
        }

        TabPage TracePage()
        {
            var page = new TabPage("Trace");
            _trace.InitChart(File.ReadAllText("trace.xml"));
            // A new GUID for each run, written as 32 hex digits without hyphens.
            _trace.SetGuid("Trace1", Guid.NewGuid().ToString("N"));
            _charts.Controls.Add(_trace);
            // Each panel resize sizes the trace control again.
            _charts.Resize += (s, e) => LayOutCharts();
            page.Controls.Add(_charts);
            page.Controls.Add(Bar(
                Button("Start", _trace.Start),
                Button("Stop", _trace.Stop),
                Button("Clear", _trace.ClearData),
                Button("Reload trace.xml", () => _trace.ReShowChart(File.ReadAllText("trace.xml"))),
                Button("One chart", () => { _trace.SwitchChannel(true); LayOutCharts(); }),
                Button("Chart per series", () => { _trace.SwitchChannel(false); LayOutCharts(); }),
                Button("Auto-scroll", _trace.AutoScroll),
                Button("Save database...", () => SaveAs("SQLite|*.sqlite", f => _trace.SaveDataToDb(f))),
                Button("Load database...", LoadDatabase),
                Button("Export XML...", () => SaveAs("XML|*.xml", f => _trace.SaveDataToXml(f))),
                Button("Export PNG...", () => SaveAs("PNG|*.png", _trace.SaveDataToPng)),
                Button("Export CSV...", () => SaveAs("CSV|*.csv", _trace.SaveDataToCsv)),
                Button("Statistics", ShowStatistics)));
            return page;
        }

        // The control sizes itself from what it is given: in chart-per-series mode it grows
        // taller than the panel, which then scrolls.
        void LayOutCharts() => _trace.ChangeSize(_charts.ClientSize.Height, _charts.ClientSize.Width - SystemInformation.VerticalScrollBarWidth);

        TabPage EditorPage()
        {
            var page = new TabPage("ST editor");
            _pou.DeclarePage.CodePage.Text = File.ReadAllText("Main.decl.st");
            _pou.BodyPage.CodePage.Text = File.ReadAllText("Main.body.st");
            _pou.HostRequest += (s, e) => Show("The editor asks the host: " + e.Kind + " " + e.Name + " " + e.DataType);
            _pou.BodyPage.CodePage.OnVarSelected = (name, scope, action, flag) => Show("Add to monitor: " + name);
            // Read once, here.
            _pou.BodyPage.CodePage.IsMonitor = _monitoring.Checked;
            page.Controls.Add(_pou);
            page.Controls.Add(Bar(_find, Button("Find next", () => Search(false, false)), Button("Find all", () => Search(true, false)),
                _replace, Button("Replace", () => Search(false, true)), Button("Replace all", () => Search(true, true))));
            return page;
        }

        /// <summary>
        /// Searches the body page only, starting at its caret; all picks every hit over the next
        /// one, replace picks Replace over Find, and the other flags are fixed.
        /// </summary>
        void Search(bool all, bool replace)
        {
            StEditor body = _pou.BodyPage.CodePage;
            var results = new List<STCommon.SRResult>();
            STCommon.FindNextResult found = replace
                ? body.Replace("Main", false, _find.Text, _replace.Text, false, true, false, false, all, body.CurrentLine, body.CurrentColumn, results)
                : body.Find("Main", false, _find.Text, false, true, false, false, all, body.CurrentLine, body.CurrentColumn, results);
            // The first line is the outcome's name (Failed, Success or NotFound), then one line
            // per hit with its 1-based line and column.
            var lines = new List<string> { found.ToString() };
            foreach (var result in results) lines.Add("line " + result.LineNumber + ", column " + result.ColNumber + ": " + result.Text);
            Show(string.Join("\n", lines));
        }

        /// <summary>
        /// Cancel does nothing; otherwise save gets the chosen path, and the dialog is disposed
        /// either way.
        /// </summary>
        void SaveAs(string filter, Action<string> save)
        {
            using (var dialog = new SaveFileDialog { Filter = filter })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                save(dialog.FileName);
                Show("Saved " + dialog.FileName);
            }
        }

        void LoadDatabase()
        {
            using (var dialog = new OpenFileDialog { Filter = "SQLite|*.sqlite" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK) return;
                // Stops the trace first, then loads the chosen file, refreshes the view and hands
                // the same path to CopyDb, in that order.
                _trace.Stop();
                _trace.LoadDataFromXml(dialog.FileName);
                _trace.ChangeView();
                _trace.CopyDb(dialog.FileName);
                Show("Loaded " + dialog.FileName);
            }
        }

        void ShowStatistics()
        {
            // The summary below reads values[0], so the empty check comes first.
            if (_trace.IsEmptyData())
            {
                Show("No data.");
                return;
            }
            var info = new List<double>();
            _trace.GetyStaticsInfo(ref info);
            var values = new List<string>();
            _trace.GetStatistics(ref values);
            // Counts the returned lists and the comma-separated entries of the first one:
            // "0,10,20" gives 3.
            Show("GetyStaticsInfo: " + string.Join(", ", info) + "\nGetStatistics: " + values.Count + " lists, times " + values[0].Split(',').Length);
        }
    }
}
