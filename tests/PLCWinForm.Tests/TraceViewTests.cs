/*
 * These tests drive the trace-view control on a real WinForms form and check its recording,
 * reloading, layout, trigger lines, hover labels, exports, statistics, value decoding and tick
 * labels. Each test builds its view through View(), records with Start/Stop while Modal.Pump runs
 * messages, then reads the in-memory samples back by parsing GetStatistics. The tests share three
 * pieces of state: the PLCBRIDGE_PROJECT environment variable, the thread culture and a list of
 * temp files that Dispose deletes. The constructor must run before any view exists, because the
 * control finds its project through that variable. Times are in ticks of 100 ns, so the 10 ms
 * sampling period is 100000 ticks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using PLCWinForm.TraceView;
using ScottPlot;
using Xunit;

namespace PLCWinForm.Tests
{
    /// <summary>
    /// Trace view jobs 11-19 through the real control on the PlcBridge stand-in's traces in
    /// TestProject.xml. Each test reads its own copy of that file, so every trace clock starts at 0.
    /// TraceFast samples every 10 ms: BOOL square 200 ms (rising edge = trigger), INT sine 400 ms
    /// amplitude 1000, REAL triangle 300 ms 20..70, LREAL ramp 500 ms -10..113.456.
    /// </summary>
    public class TraceViewTests : IDisposable
    {
        /// <summary>
        /// The folder of the test assembly, where TestProject.xml sits beside the built tests.
        /// </summary>
        static readonly string Dir = Path.GetDirectoryName(new Uri(typeof(TraceViewTests).Assembly.CodeBase).LocalPath);
        static readonly string[] Names = { "Main.bStart", "Main.nCount", "Main.rSpeed", "Main.lrPosition" };
        readonly Form _form = new Form { Width = 1000, Height = 640 };
        readonly List<string> _files = new List<string>();
        /// <summary>
        /// The variable's value before the test, put back in Dispose so tests don't leak their
        /// project path into each other.
        /// </summary>
        readonly string _oldProject = Environment.GetEnvironmentVariable("PLCBRIDGE_PROJECT");

        public TraceViewTests()
        {
            // Invariant culture makes string.Join and ToString write doubles with '.', which the
            // XML and CSV comparisons below rely on.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            NewProject();
        }

        /// <summary>A fresh copy of the project, as after a restart of the PLC: every trace clock starts at 0 again.</summary>
        void NewProject()
        {
            string project = Temp(".xml");
            // File.Copy without overwrite is fine here because Temp returns a fresh GUID name each
            // time.
            File.Copy(Path.Combine(Dir, "TestProject.xml"), project);
            Environment.SetEnvironmentVariable("PLCBRIDGE_PROJECT", project);
        }

        public void Dispose()
        {
            _form.Dispose();
            Environment.SetEnvironmentVariable("PLCBRIDGE_PROJECT", _oldProject);
            // File.Delete ignores a file that is not there, so a path registered but never written
            // needs no check.
            foreach (string f in _files) File.Delete(f);
        }

        string Temp(string ext)
        {
            string path = Path.Combine(Path.GetTempPath(), "trace_" + System.Guid.NewGuid().ToString("N") + ext);
            _files.Add(path);
            return path;
        }

        /// <summary>A new name for a view's temp database, which is deleted after the test.</summary>
        string Guid()
        {
            string guid = System.Guid.NewGuid().ToString("N");
            // The database file is registered for deletion under the temp subfolder, but only the
            // bare GUID is returned because SetGuid takes the name, not the path.
            _files.Add(Path.GetTempPath() + "\\lanvariaTemp\\" + guid + ".sqlite");
            return guid;
        }

        /// <summary>Trace XML as the host passes it: one Variables element per (name, DataType, drawColor, Show).</summary>
        static string TraceXml(params (string name, int type, int color, bool show)[] series)
        {
            // Interpolating the bool writes "True" or "False", the same text SaveDataToData must
            // give back for Show.
            string vars = string.Concat(series.Select(s =>
                $"<Variables><VariableName>{s.name}</VariableName><VariableRealName>{s.name}</VariableRealName><DataType>{s.type}</DataType>" +
                $"<drawColor>{s.color}</drawColor><MinWarnEnable>False</MinWarnEnable><LowerLimit>0</LowerLimit><LowerLimitWarnningColor>0</LowerLimitWarnningColor>" +
                $"<MaxWarnEnable>False</MaxWarnEnable><UpperLimit>0</UpperLimit><UpperLimitWarnningColor>0</UpperLimitWarnningColor><Show>{s.show}</Show><Gain>1</Gain><Offset>0</Offset></Variables>"));
            return "<root><version>1000</version><id>1</id><taskID>0</taskID><conditionEnable>False</conditionEnable><ConditionMode>0</ConditionMode>" +
                   "<ConditionValue>0</ConditionValue><ConditionType>0</ConditionType><TraceCount>0</TraceCount><ConditionVarName></ConditionVarName>" +
                   "<ConditionRealVarName></ConditionRealVarName><RecordVarName></RecordVarName><RecordRealVarName></RecordRealVarName><ValBufSize>100</ValBufSize>" +
                   vars + "</root>";
        }

        /// <summary>
        /// Four shown series: BOOL, INT, REAL and LREAL with colour codes 1, 2, 3 and 5.
        /// </summary>
        static readonly string FastXml = TraceXml((Names[0], 0, 1, true), (Names[1], 1, 2, true), (Names[2], 3, 3, true), (Names[3], 4, 5, true));

        XtraUserControl1 View(string xml = null, string trace = "TraceFast")
        {
            // Every view follows the same order: it joins the shown form, InitChart sets up its
            // series, ChangeSize sets its layout and SetGuid binds the trace and its temp
            // database.
            var view = new XtraUserControl1();
            _form.Controls.Add(view);
            _form.Show();
            view.InitChart(xml ?? FastXml);
            view.ChangeSize(600, 980);
            view.SetGuid(trace, Guid());
            return view;
        }

        /// <summary>
        /// Runs messages until the condition holds and fails the test with "timed out" after maxMs,
        /// 5 s by default.
        /// </summary>
        static void Pump(Func<bool> until, int maxMs = 5000) => Assert.True(Modal.Pump(until, maxMs), "timed out");

        /// <summary>In-memory samples: times (ticks) and one value list per series.</summary>
        static (double[] t, double[][] v) Samples(XtraUserControl1 view)
        {
            var list = new List<string>();
            view.GetStatistics(ref list);
            // An empty string would split into one empty token that double.Parse rejects, so it
            // maps to an empty array.
            double[] Parse(string s) => s == "" ? new double[0] : s.Split(',').Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
            // The first entry holds the comma-separated times and each later entry holds one
            // series' values.
            return (Parse(list[0]), list.Skip(1).Select(Parse).ToArray());
        }

        /// <summary>Records until at least n samples are plotted, then stops.</summary>
        static XtraUserControl1 Record(XtraUserControl1 view, int n)
        {
            view.Start();
            // The condition re-reads the statistics on every check, so it sees samples as the
            // control plots them.
            Pump(() => Samples(view).t.Length >= n);
            view.Stop();
            return view;
        }

        static FormsPlot Chart(XtraUserControl1 view) => Modal.Find<FormsPlot>(view, "formsPlot1");

        /// <summary>Pixel columns of a saved chart that hold the colour.</summary>
        static HashSet<int> Columns(string png, Color color)
        {
            var cols = new HashSet<int>();
            // The comparison is an exact ARGB match, and the inner loop stops at the first hit, so
            // each column is counted once.
            using (var bmp = new Bitmap(png))
                for (int x = 0; x < bmp.Width; x++)
                    for (int y = 0; y < bmp.Height; y++)
                        if (bmp.GetPixel(x, y).ToArgb() == color.ToArgb()) { cols.Add(x); break; }
            return cols;
        }

        [Fact]
        public void InitChartConfiguresSeriesColoursAndVisibilityAndReShowChartReplacesThem()
        {
            // The third series is hidden, so only the three shown series may leave their colours
            // in the PNG.
            var view = View(TraceXml((Names[0], 0, 1, true), (Names[1], 1, 2, true), (Names[2], 3, 4, false), (Names[3], 4, 3, true)));
            Record(view, 40);
            string png = Temp(".png");
            view.SaveDataToPng(png);
            Assert.NotEmpty(Columns(png, Color.Blue));
            Assert.NotEmpty(Columns(png, Color.Green));
            Assert.NotEmpty(Columns(png, Color.Red));
            Assert.Empty(Columns(png, Color.Gray));

            // ReShowChart swaps four series for two, and the saved definition must list exactly
            // the new names, types, colours and Show flags in order.
            view.ReShowChart(TraceXml(("A.x", 4, 0, true), ("A.y", 1, 5, false)));
            string data = null;
            Assert.Equal(0, view.SaveDataToData(ref data));
            var doc = new XmlDocument();
            doc.LoadXml(data);
            var vars = doc.GetElementsByTagName("Variables").Cast<XmlElement>().ToList();
            Assert.Equal(new[] { "A.x", "A.y" }, vars.Select(v => v["VariableName"].InnerText));
            Assert.Equal(new[] { "4", "1" }, vars.Select(v => v["DataType"].InnerText));
            Assert.Equal(new[] { "0", "5" }, vars.Select(v => v["drawColor"].InnerText));
            Assert.Equal(new[] { "True", "False" }, vars.Select(v => v["Show"].InnerText));
        }

        [Fact]
        public void StartPlotsSamplesDecodedPerTypeScrollsAndStopAndClearDataEndIt()
        {
            var view = View();
            FormsPlot chart = Chart(view);
            // A 2400 wheel delta is 20 notches at the pixel of time 0. The span must then lie
            // between 25000 ticks (2.5 ms) and 2e7 ticks (2 s).
            Modal.Mouse(chart, "OnMouseWheel", MouseButtons.None, (int)chart.Plot.GetPixelX(0), 300, 120 * 20);
            double span = chart.Plot.GetAxisLimits().XMax - chart.Plot.GetAxisLimits().XMin;
            Assert.InRange(span, 25000, 2e7);

            Record(view, 250);
            var (t, v) = Samples(view);
            Assert.Equal(4, v.Length);
            for (int i = 0; i < t.Length; i++)
            {
                // Ticks divided by 10 give microseconds. For example, t = 1500000 gives 150000 µs,
                // which is past half of the 200000 µs BOOL period, so the value is 0.
                double us = t[i] / 10;
                Assert.Equal(us % 200000 < 100000 ? 1 : 0, v[0][i]);
                // Sine over 400000 µs: at 300000 µs, sin(1.5π) = -1, which gives -1000.
                Assert.Equal(Math.Round(1000 * Math.Sin(2 * Math.PI * ((us % 400000) / 400000))), v[1][i]);
                double tri = (us % 300000) / 300000;
                // REAL is single precision, so the expected triangle passes through float. At
                // 150000 µs, tri = 0.5, which gives the peak of 70.
                Assert.Equal((double)(float)(20 + 50 * (tri < 0.5 ? 2 * tri : 2 - 2 * tri)), v[2][i], 1e-9);
                // Ramp over 500000 µs: at 250000 µs, -10 + 123.456 * 0.5 = 51.728.
                Assert.Equal(-10 + 123.456 * ((us % 500000) / 500000), v[3][i], 1e-9);
            }
            var limits = chart.Plot.GetAxisLimits();
            Assert.True(limits.XMax >= t.Last() && limits.XMin > 0, "the view follows the newest sample");
            // While following live data, the window keeps the zoomed span widened by exactly 1000
            // ticks.
            Assert.Equal(span, limits.XMax - limits.XMin - 1000, 0);

            // After Stop, running messages and waiting 100 ms must add no samples.
            Pump(() => true);
            Thread.Sleep(100);
            Application.DoEvents();
            Assert.Equal(t.Length, Samples(view).t.Length);

            view.ClearData();
            Assert.True(view.IsEmptyData());
            Assert.Equal(0, chart.Plot.GetAxisLimits().XMin);
            // A cleared chart falls back to a 0 to 10 s window, which is 100,000,000 ticks.
            Assert.Equal(TimeSpan.FromSeconds(10).Ticks, chart.Plot.GetAxisLimits().XMax);
        }

        [Fact]
        public void RecordingSavedWithSaveDataToDbReloadsIntoAFreshView()
        {
            var view = Record(View(), 60);
            var (t, v) = Samples(view);
            string db = Temp(".sqlite");
            File.WriteAllText(db, "");      // a name already taken: the save replaces that file
            Assert.Equal(0, view.SaveDataToDb(db));

            var fresh = new XtraUserControl1();
            _form.Controls.Add(fresh);
            fresh.SetGuid("TraceFast", Guid());
            Assert.Equal(0, fresh.LoadDataFromXml(db));
            // The fresh view is loaded and its view is changed before CopyDb fills it from the
            // saved database.
            fresh.ChangeView();
            Assert.Equal(0, fresh.CopyDb(db));

            Assert.False(fresh.IsEmptyData());
            // The reload bounds are exclusive, so the sample at 0 s, the view's left edge, stays out.
            var (t2, v2) = Samples(fresh);
            // Only the first t.Length - 1 reloaded samples are compared, because the reload can
            // hold more than the original after its first sample is dropped.
            Assert.Equal(t.Skip(1), t2.Take(t.Length - 1));
            Assert.Equal(v[1].Skip(1), v2[1].Take(t.Length - 1));
            Assert.Equal(v[3].Skip(1), v2[3].Take(t.Length - 1));
            string data = null;
            fresh.SaveDataToData(ref data);
            Assert.Contains("<VariableName>Main.lrPosition</VariableName><VariableRealName>Main.lrPosition</VariableRealName><DataType>4</DataType>", data);

            // Recording on after a PLC restart repeats the loaded times; the samples after them are still stored.
            var s = new List<double>();
            fresh.GetyStaticsInfo(ref s);
            // s[7] is the last of the five general entries that follow the three gap figures.
            double loaded = s[7];
            NewProject();
            // Recording stops at t2.Length + 2 * t.Length samples, so the clock, restarted at 0,
            // runs past the last loaded time.
            Record(fresh, t2.Length + 2 * t.Length);
            s.Clear();
            fresh.GetyStaticsInfo(ref s);
            Assert.True(s[7] > loaded, "samples past the loaded ones are stored");
        }

        [Fact]
        public void DragAndWheelBackInTimeReloadHistoryAndAutoScrollReturnsToLive()
        {
            var view = View();
            FormsPlot chart = Chart(view);
            view.Start();
            Pump(() => Samples(view).t.Length >= 100);

            // Dragging right by 50 px turns off following, so later wheel and drag moves show
            // stored history.
            Modal.Mouse(chart, "OnMouseDown", MouseButtons.Left, 500, 300);
            Modal.Mouse(chart, "OnMouseMove", MouseButtons.Left, 550, 300);
            Modal.Mouse(chart, "OnMouseUp", MouseButtons.Left, 550, 300);
            Assert.False(view.GetAutoScroll());
            int all = Samples(view).t.Length;
            // Zooming in at time 0 must drop to a reloaded subset: at least 2 samples, and at
            // least 20 fewer than were plotted.
            Modal.Mouse(chart, "OnMouseWheel", MouseButtons.None, (int)chart.Plot.GetPixelX(0), 300, 120 * 20);
            var limits = chart.Plot.GetAxisLimits();
            var (t, _) = Samples(view);
            Assert.InRange(t.Length, 2, all - 20);
            // Every reloaded time lies in the visible window, with a margin of 10000 ticks (1 ms)
            // on the right.
            Assert.All(t, x => Assert.InRange(x, limits.XMin, limits.XMax + 10000));
            // Recording goes on, but the shown samples must not change while following is off.
            Pump(() => { Thread.Sleep(20); return true; });
            Assert.Equal(t, Samples(view).t);

            // Dragging left by 300 px moves the window to later times, so samples newer than the
            // zoomed set are reloaded.
            Modal.Mouse(chart, "OnMouseDown", MouseButtons.Left, 500, 300);
            Modal.Mouse(chart, "OnMouseMove", MouseButtons.Left, 200, 300);
            Modal.Mouse(chart, "OnMouseUp", MouseButtons.Left, 200, 300);
            limits = chart.Plot.GetAxisLimits();
            var (t2, _) = Samples(view);
            Assert.True(t2.Last() > t.Last(), "later samples reloaded");
            Assert.All(t2, x => Assert.InRange(x, limits.XMin, limits.XMax + 10000));

            // AutoScroll turns following back on, and the newest samples reach the view again
            // while recording continues.
            view.AutoScroll();
            Assert.True(view.GetAutoScroll());
            int n = Samples(view).t.Length;
            Pump(() => Samples(view).t.Length > n + 10);
            view.Stop();
            Assert.True(chart.Plot.GetAxisLimits().XMax >= Samples(view).t.Last(), "back to live");
        }

        [Fact]
        public void SwitchChannelPutsEachShownSeriesOnItsOwnChartAndBack()
        {
            var view = View(TraceXml((Names[0], 0, 1, true), (Names[1], 1, 2, true), (Names[2], 3, 3, false), (Names[3], 4, 5, true)));
            var charts = view.Controls.OfType<FormsPlot>().ToList();
            // Four series give four charts, even though one series is hidden.
            Assert.Equal(4, charts.Count);

            // After splitting, the height of 600 is shared by the three shown series at 200 px
            // each, and the hidden series' chart is not visible.
            view.SwitchChannel(false);
            view.ChangeSize(600, 980);
            Assert.Equal(new[] { true, true, false, true }, charts.Select(c => c.Visible));
            Assert.Equal(new[] { 0, 200, 400 }, charts.Where(c => c.Visible).Select(c => c.Top));
            Assert.All(charts.Where(c => c.Visible), c => Assert.Equal(200, c.Height));

            // After merging back, only the first chart is visible, and it takes the full 600 px
            // height.
            view.SwitchChannel(true);
            view.ChangeSize(600, 980);
            Assert.Equal(new[] { true, false, false, false }, charts.Select(c => c.Visible));
            Assert.Equal(600, charts[0].Height);
        }

        [Fact]
        public void TriggerDrawsAVerticalLineOnEachChartUntilClearData()
        {
            var view = View();
            view.SwitchChannel(false);
            view.Start();
            Thread.Sleep(400);              // the buffer thread sees the trigger at 200 ms; its lines wait for this thread
            string early = Temp(".png");
            Chart(view).Plot.SaveFig(early);
            // Without running messages, no trigger line has been drawn yet.
            Assert.Empty(Columns(early, Color.DarkSeaGreen));
            Pump(() => Samples(view).t.Length >= 50);
            view.Stop();
            // Reaching 400 ms (4000000 ticks) ensures the trigger time of 200 ms (2000000 ticks)
            // lies inside the recorded range.
            Assert.True(Samples(view).t.Last() >= 4000000);
            foreach (FormsPlot chart in view.Controls.OfType<FormsPlot>())
            {
                string png = Temp(".png");
                chart.Plot.SaveFig(png);
                // Each split chart must have the line at the pixel column of 2000000 ticks.
                Assert.Contains((int)chart.Plot.GetPixelX(2000000), Columns(png, Color.DarkSeaGreen));
            }
            view.ClearData();
            string after = Temp(".png");
            view.SaveDataToPng(after);
            // ClearData also removes the trigger line from the exported image.
            Assert.Empty(Columns(after, Color.DarkSeaGreen));
        }

        [Fact]
        public void HoverNearASampleShowsSeriesTimeAndValue()
        {
            var view = Record(View(), 60);
            FormsPlot chart = Chart(view);
            // The axis is fixed to 0 to 600 ms, so the pixel positions below stay stable.
            chart.Plot.SetAxisLimits(0, 6000000);
            var (t, v) = Samples(view);
            int i = Array.IndexOf(t, 3000000.0);    // nCount is at its minimum at 300 ms
            Assert.Equal(-1000, v[1][i]);
            int x = (int)chart.Plot.GetPixelX(t[i]), y = (int)chart.Plot.GetPixelY(v[1][i]);
            Label label = Modal.Find<Label>(view, "label1");

            // A cursor 5 px from the sample shows the series name and the time and value of that
            // sample. At 40 px, the label hides.
            Modal.Mouse(chart, "OnMouseMove", MouseButtons.None, x, y + 5);
            Assert.True(label.Visible);
            Assert.Equal("Main.nCount\nT:0s300.000ms,V:-1000", label.Text);
            Modal.Mouse(chart, "OnMouseMove", MouseButtons.None, x, y + 40);
            Assert.False(label.Visible);
            // Y tick labels use scientific notation with six decimals. On the X axis, 50070 ticks
            // is 5.007 ms, the same in both classes.
            Assert.Equal("1.234560e+005", view.GetTickFormatY(123456));
            Assert.Equal("0s5.007ms", view.GetTickFormat(50070));
            Assert.Equal("0s5.007ms", new WCLPlot().GetTickFormat(50070));
        }

        [Fact]
        public void ExportsWriteXmlDataPngAndCsv()
        {
            var view = Record(View(), 40);
            var (t, v) = Samples(view);

            string xml = Temp(".xml");
            Assert.Equal(0, view.SaveDataToXml(xml));
            var doc = new XmlDocument();
            doc.Load(xml);
            var vars = doc.GetElementsByTagName("Variables").Cast<XmlElement>().ToList();
            Assert.Equal(Names, vars.Select(e => e["VariableName"].InnerText));
            // The time stamps are written as comma-joined doubles and compared with the
            // invariant-culture join of the sampled times.
            Assert.Equal(string.Join(",", t), vars[0]["TimeStamps"].InnerText);
            Assert.Equal(string.Join(",", v[2]), vars[2]["Values"].InnerText);

            string data = null;
            Assert.Equal(0, view.SaveDataToData(ref data));
            doc.LoadXml(data);
            Assert.Equal(4, doc.GetElementsByTagName("Variables").Count);
            // SaveDataToData keeps all four series definitions, but each Values element is empty.
            Assert.All(doc.GetElementsByTagName("Values").Cast<XmlElement>(), e => Assert.Equal("", e.InnerText));

            string png = Temp(".png");
            view.SaveDataToPng(png);
            using (var bmp = new Bitmap(png))
                Assert.Equal(Chart(view).Size, bmp.Size);

            string csv = Temp(".csv");
            view.SaveDataToCsv(csv);
            string[] lines = File.ReadAllLines(csv);
            // The CSV header is "Time" followed by each series name. Each row holds the time and
            // then the four values, matched against the in-memory samples.
            Assert.Equal("Time," + string.Join(",", Names), lines[0]);
            Assert.True(lines.Length - 1 >= t.Length);
            for (int i = 0; i < t.Length; i++)
            {
                double[] row = lines[i + 1].Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                Assert.Equal(new[] { t[i], v[0][i], v[1][i], v[2][i], v[3][i] }, row);
            }
        }

        [Fact]
        public void ExportAfterReShowChartWithFewerSeriesHoldsTheCurrentSeries()
        {
            // After recording four series, the chart is cut to three and recording continues. The
            // XML export must then hold only the three current series, each with values.
            var view = Record(View(), 20);
            view.ReShowChart(TraceXml((Names[0], 0, 1, true), (Names[1], 1, 2, true), (Names[2], 3, 3, true)));
            Record(view, 20);
            string xml = Temp(".xml");
            Assert.Equal(0, view.SaveDataToXml(xml));
            var doc = new XmlDocument();
            doc.Load(xml);
            var vars = doc.GetElementsByTagName("Variables").Cast<XmlElement>().ToList();
            Assert.Equal(Names.Take(3), vars.Select(e => e["VariableName"].InnerText));
            Assert.All(vars, e => Assert.NotEqual("", e["Values"].InnerText));
        }

        [Fact]
        public void StatisticsAnswerFromTheRecordedSamples()
        {
            var view = View();
            Assert.True(view.IsEmptyData());
            Record(view, 50);
            Assert.False(view.IsEmptyData());
            var (t, v) = Samples(view);

            var s = new List<double>();
            view.GetyStaticsInfo(ref s);
            // The list has 3 gap figures, 5 general entries and a block of 5 entries for each of
            // the 4 series, 28 in all.
            Assert.Equal(3 + 5 + 4 * 5, s.Count);
            // The gaps include the first one, measured from 0 to t[0].
            double[] gaps = t.Select((x, i) => x - (i > 0 ? t[i - 1] : 0)).ToArray();
            Assert.Equal(100000, s[0]);
            Assert.Equal(100000, s[1]);
            // The population standard deviation of those gaps, compared to six decimals.
            Assert.Equal(Math.Sqrt(gaps.Sum(g => Math.Pow(g - gaps.Average(), 2)) / gaps.Length), s[2], 6);
            double n = s[3];
            Assert.True(n >= t.Length);
            Assert.Equal(0, s[4]);
            // Each series block starts with the count. Its second and fifth entries are 0 and 1
            // for the BOOL, and -1000 and 1000 for the INT.
            Assert.Equal(new double[] { n, 0, 1 }, new[] { s[8], s[9], s[12] });
            Assert.Equal(new double[] { n, -1000, 1000 }, new[] { s[13], s[14], s[17] });
            Assert.Equal(n, s[23]);

            view.ClearData();
            Assert.True(view.IsEmptyData());
            s.Clear();
            view.GetyStaticsInfo(ref s);
            // After ClearData the count is 0, and a new recording is counted in full again.
            Assert.Equal(0, s[3]);
            Thread.Sleep(100);
            Record(view, 20);
            s.Clear();
            view.GetyStaticsInfo(ref s);
            Assert.True(s[3] >= Samples(view).t.Length, "every plotted sample is recorded after statistics of an empty trace");
        }

        // Decoding rules of GetValueData: column j of a PLC row is series j-1, decoded by its DataType.
        [Theory]
        [InlineData(0, 1, -7d)]                       // INT as signed value
        [InlineData(1, 2, 1e19)]                      // ULINT bits read unsigned
        [InlineData(2, 3, (double)3.3f)]              // REAL from the low 32 bits
        [InlineData(3, 4, 12345.678901234)]           // LREAL bits
        [InlineData(4, 4, 1e306)]                     // clamped to 1e306
        [InlineData(5, 4, 0d)]                        // magnitudes up to 1e-306 flushed to 0
        public void RawPlcWordsAreDecodedPerDataType(int channel, int dataType, double expected)
        {
            // Six INT series, except for the one under test, which takes the chosen DataType. The
            // TraceDecode trace feeds their raw words.
            var series = Enumerable.Range(0, 6).Select(i => ("c" + i, i == channel ? dataType : 1, 0, true)).ToArray();
            var view = View(TraceXml(series), "TraceDecode");
            // A single GetValueData call reads one PLC row, and 0 means success.
            Assert.Equal(0, view.GetValueData());
            view.Stop();
            string csv = Temp(".csv");
            view.SaveDataToCsv(csv);
            string[] row = File.ReadAllLines(csv)[1].Split(',');
            // Column 0 is Time, so series j is column j + 1. The tolerance is relative, which
            // makes a 0 expected value an exact match.
            Assert.Equal(expected, double.Parse(row[channel + 1], CultureInfo.InvariantCulture), Math.Abs(expected) * 1e-12);
        }

        // Axis labels: detail below the second depends on the visible span.
        [Theory]
        [InlineData(10, 15000000d, "1s500ms")]
        [InlineData(0.5, 15000000d, "1s500.000ms")]
        [InlineData(0.5, 50070d, "5.007ms")]
        [InlineData(20, 15000000d, "1s")]
        [InlineData(10, -2500000d, "-250ms")]
        [InlineData(10, 0d, "0s")]
        [InlineData(60, 905000000d, "1m30s")]
        [InlineData(60, 36000000000d, "1h0m")]
        public void TickLabelsFollowTheVisibleSpan(double spanSeconds, double ticks, string expected)
        {
            var view = View();
            // The visible span picks the detail. For example, 15000000 ticks is 1.5 s, which shows
            // as "1s500ms" in a 10 s span, as "1s500.000ms" in a 0.5 s span and as "1s" in a 20 s
            // span.
            Chart(view).Plot.SetAxisLimits(0, TimeSpan.FromSeconds(spanSeconds).Ticks);
            Assert.Equal(expected, view.GetTickFormatM(ticks));
            // WCLPlot bound to the same chart must give the same labels.
            Assert.Equal(expected, new WCLPlot { formsPlot1 = Chart(view) }.GetTickFormatM(ticks));
        }

        [Fact]
        public void LoadingOrCopyingAMissingOrEmptyFileFails()
        {
            var view = View();
            string empty = Temp(".sqlite");
            File.WriteAllText(empty, "");
            // An empty file is rejected and leaves the view without data.
            Assert.Equal(-1, view.LoadDataFromXml(empty));
            Assert.True(view.IsEmptyData());
            // Temp only makes a name, so this file does not exist.
            Assert.Equal(-1, view.LoadDataFromXml(Temp(".sqlite")));
            Assert.Equal(-1, view.CopyDb(Temp(".sqlite")));
            // The parent is a name that was never created, so the database cannot be written
            // there.
            Assert.Equal(-1, view.SaveDataToDb(Path.Combine(Temp(""), "trace.sqlite")));
        }
    }
}
