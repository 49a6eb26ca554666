using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

using DevExpress.Utils;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;

using PLCWinForm.Base;
using ScottPlot;
using ScottPlot.Drawing;
using ScottPlot.Plottable;



namespace PLCWinForm.TraceView
{
    public partial class XtraUserControl1 : DevExpress.XtraEditors.XtraUserControl
    {
        /// <summary>
        /// Shared x values of every signal plot, in TimeSpan ticks (raw PLC time × 10), valid from
        /// index 0 up to _nextPointIndex. It is allocated once with 600000 slots and never grown,
        /// so its Length is both the capacity the timer slides against and the row LIMIT of the
        /// database reloads.
        /// </summary>
        private double[] _times;
        /// <summary>
        /// One y array per series, parallel to _times and of the same length; array i feeds
        /// _listSignalPlot[i] and, for i of 1 or more, the signal on chart i. Arrays are only ever
        /// added, so after ReShowChart with fewer series the extra arrays remain.
        /// </summary>
        private List<double[]> _listV;

        double[] _fpsBuffer;
        long _lastIndex = 0;
        long _lastTime = 0;
        double _lastFPSUpdateTime;
        SqlDataReader _reader;
        /// <summary>
        /// Trace settings and series list. The order of ListSeries fixes the column order Value0,
        /// Value1 and so on in TestTable, the index into _listV and _listSignalPlot, and the chart
        /// index in multi mode.
        /// </summary>
        TRACE_INFO_PLC _info = new TRACE_INFO_PLC(String.Empty);

        /// <summary>
        /// Runs GeneratingLoop, the heartbeat, between Start0 and Stop0.
        /// </summary>
        Thread _generatingThread;
        /// <summary>
        /// Runs BufferLoop. Start1 creates it and Stop1 joins it and sets it to null, because a
        /// Thread that has finished cannot be started again.
        /// </summary>
        Thread _bufferThread;
        /// <summary>
        /// Runs DataSaveLoop, with the same lifetime as _bufferThread.
        /// </summary>
        Thread _dataSaveThread;

        /// <summary>
        /// Samples decoded by GetValueData that wait for the UI timer. It is guarded by _sync, and
        /// GetValueData keeps it to at most one more entry than _times can hold.
        /// </summary>
        List<SimpleDataPoint>                 _buffer      = new();
        /// <summary>
        /// Run flag of the buffer thread and the save thread. Both loops test it on every pass, and
        /// Stop1 clears it before it joins them.
        /// </summary>
        bool                           _generatingEnabled = false;
        /// <summary>
        /// Run flag of the heartbeat thread; Start0 starts a thread only while this flag is false.
        /// </summary>
        bool                           _bSendHeartBeat = false;
        /// <summary>
        /// True draws every shown series on formsPlot1; false gives each series its own chart,
        /// stacked by ChangeSize.
        /// </summary>
        bool                           _bSingleMode = true;
        /// <summary>
        /// Base name of the temp database file. While it is empty, CreateDb, Stop, ClearData, the
        /// save thread, both reloads, the statistics and the CSV export leave the database alone.
        /// </summary>
        string                         _sGuid = String.Empty;
        /// <summary>
        /// Trace name handed to getTraceData; SetGuid sets it together with _sGuid.
        /// </summary>
        string                         _sTitle = String.Empty;
        /// <summary>
        /// Samples waiting for the database, guarded by _syncData. GetValueData appends to it, and
        /// DataSaveLoop and Stop each take the whole list out in one step.
        /// </summary>
        List<SimpleDataPoint>          _bufferData = new();
        /// <summary>
        /// One tooltip helper per added chart; _listWplot[k] belongs to chart k + 1.
        /// </summary>
        List<WCLPlot>                  _listWplot = new();

        /// <summary>
        /// Guards _bufferData, which the buffer thread, the save thread and Stop all touch.
        /// </summary>
        object                         _syncData = new();
        /// <summary>
        /// Guards _buffer between the buffer thread and the UI timer; the write of _dLastTime
        /// happens under it as well.
        /// </summary>
        object                         _sync = new();
        /// <summary>
        /// Serializes the database work of CreateDb, Stop, DataSaveLoop, LoadDataFromDb,
        /// ReloadViewFromDb, SaveDataToDb, SaveDataToCsv and GetyStaticsInfo, so none of them opens
        /// the file while another one is writing it.
        /// </summary>
        object                         _syncDb = new();

        /// <summary>
        /// Signals on formsPlot1, one per series index, all reading _times and the matching _listV
        /// array. The constructor creates entry 0 and AddSeries creates the rest.
        /// </summary>
        List<ScottPlot.Plottable.SignalPlotXY> _listSignalPlot = new();
        /// <summary>
        /// Signals on the added charts. Entry k sits on chart k + 1 and reads the array of series k
        /// + 1, so series 0 has no entry here.
        /// </summary>
        List<ScottPlot.Plottable.SignalPlotXY> _listSignalPlotMulti = new();

        // 用于跟踪下一个要添加数据点的位置
        int _nextPointIndex = 0;
        /// <summary>
        /// While true the timer follows the newest sample and both database reloads return without
        /// reading. A left mouse press clears it; Start, AutoScroll and SetAutoScroll set it again.
        /// </summary>
        bool _bAutoScroll = true;
        /// <summary>
        /// Width of the followed window in ticks. It starts at 10 s (100,000,000 ticks), and each
        /// mouse-wheel turn replaces it with the width formsPlot1 then shows.
        /// </summary>
        double _dShowLength = TimeSpan.FromSeconds(10).Ticks;
        List<ScottPlot.Plottable.SignalPlotXY> _listSignalPlots = new(); // 添加数组

        double _dLeft = -1;
        double _dRight = -1;
        /// <summary>
        /// Raw time of the newest sample seen by GetValueData, not yet × 10; AutoScroll multiplies
        /// it by 10 to compare it with the axis.
        /// </summary>
        double _dLastTime = 0;

        /// <summary>
        /// Trigger lines of each chart, index-aligned with _listFormPlots, so that ClearData can
        /// take them off again.
        /// </summary>
        List<List<VLine>> _listVlines = new List<List<VLine>>();

        /// <summary>
        /// All charts. Entry 0 is formsPlot1, and in multi mode entry i shows series i.
        /// </summary>
        List<FormsPlot> _listFormPlots = new();

        /// <summary>
        /// Appended to every chart title while recording; Start sets it to a localized string and
        /// Stop empties it.
        /// </summary>
        String _sTitleSuffix = String.Empty;

        /// <summary>
        /// Last trigger time returned by getTraceData; UInt64.MaxValue stands for none yet. Stop
        /// and Stop0 put it back to that value, so the first trigger of the next run always draws
        /// its line.
        /// </summary>
        ulong _nRecordTime = UInt64.MaxValue;

        public XtraUserControl1()
        {
            // The 600000 slots are the whole in-memory capacity; neither the timer nor the reloads
            // ever grow these arrays.
            _times = new double[600000];
            _listV = new List<double[]>();

            InitializeComponent();
            _fpsBuffer = new double[10];

            // Array of series 0; ChangeView adds one more array per additional series through
            // AddSeries.
            _listV.Add(new double[600000]);

            // label1 is the hover tooltip and stays hidden until the mouse comes near a point.
            label1.Hide();

            // Signal of series 0, bound to the shared arrays, so new values only need a larger
            // MaxRenderIndex to appear.
            _listSignalPlot.Add(formsPlot1.Plot.AddSignalXY(_times, _listV[0]));

            
            // A one-point white signal at minus 100 days, far to the left of any sample time;
            // ChangeView adds the same point to every added chart.
            double[] xs = new double[] { -TimeSpan.FromDays(100).Ticks };
            double[] ys = new double[] { 0 };
            formsPlot1.Plot.AddSignalXY(xs, ys, Color.White);

            // Nothing is drawn until the timer or a reload raises MaxRenderIndex; Start or
            // ChangeView makes the signal visible.
            _listSignalPlot[0].MaxRenderIndex = 0;
            _listSignalPlot[0].IsVisible = false;
            formsPlot1.Configuration.DoubleClickBenchmark = false;

            // X values are ticks, so GetTickFormatM turns them into d, h, m, s and ms labels; Y
            // labels switch to exponent form from a magnitude of 100000 on.
            formsPlot1.Plot.XAxis.TickLabelFormat(GetTickFormatM);
            formsPlot1.Plot.YAxis.TickLabelFormat(GetTickFormatY);
            // Mouse pan and zoom move only the time axis; the y range comes from AxisAutoY after
            // each load and each timer tick.
            formsPlot1.Configuration.LockVerticalAxis = true;
            
            // The default right-click menu is removed from formsPlot1; AddFormPlot removes it from
            // the added charts too.
            formsPlot1.RightClicked -= formsPlot1.DefaultRightClickEvent; 
            

            // Sets the x scale to 100 units per pixel; SetAxisLimits then fixes the range at 0 to
            // 10 s, that is 0 to 100,000,000 ticks.
            formsPlot1.Plot.AxisScale(100, null);
            formsPlot1.Plot.SetAxisLimits(TimeSpan.FromSeconds(0).Ticks, TimeSpan.FromSeconds(10).Ticks);
            // Zoom is held between 100 s (1,000,000,000 ticks) wide and 25000 ticks, that is 2.5
            // ms, wide.
            formsPlot1.Plot.XAxis.SetZoomOutLimit(TimeSpan.FromSeconds(100).Ticks);
            formsPlot1.Plot.XAxis.SetZoomInLimit(25000);

            formsPlot1.MouseMove += FormsPlot1_MouseMove;

            // formsPlot1 is entry 0, so chart index and series index line up.
            _listFormPlots.Add(this.formsPlot1);

            // Trigger-line list of formsPlot1, keeping _listVlines aligned with _listFormPlots.
            _listVlines.Add(new List<VLine>());

            if (this._times.Length > 1)
            {
                // Puts the first time far to the left of any view; ClearData writes the same value
                // again after it empties the arrays.
                this._times[0] = -1e30;
            }

            // A wheel turn records the new width for following, a left press stops following and a
            // left release reloads the dragged window from the database.
            formsPlot1.MouseWheel += FormsPlot1_MouseWheel;
            formsPlot1.MouseDown += FormsPlot1_MouseDown;
            formsPlot1.MouseUp += FormsPlot1_MouseUp;
            
            DoubleBuffered = true;
            

            // 创建定时器
            synchronousTimer = new System.Windows.Forms.Timer();
            // A WinForms timer, so its Tick runs on the UI thread and may touch the charts
            // directly; it stays off until Start.
            synchronousTimer.Interval = 100; // 设置定时器间隔为100毫秒
            synchronousTimer.Tick += SynchronousTimer_Tick;
        }

        /// <summary>
        /// Creates a hidden chart with the same axis setup as formsPlot1 and appends it to
        /// _listFormPlots with an empty trigger-line list, so both lists stay index-aligned.
        /// ChangeView adds its signal and its tooltip helper, and ChangeSize places it and shows
        /// it.
        /// </summary>
        public void AddFormPlot()
        {
            var tmpChart = new FormsPlot();
            tmpChart.Location = new Point(0, 308);
            tmpChart.Margin = new Padding(3, 2, 3, 2);
            tmpChart.Name = "formsPlot2";
            tmpChart.Size = new Size(974, 277);

            tmpChart.Configuration.DoubleClickBenchmark = false;

            tmpChart.Plot.XAxis.TickLabelFormat(GetTickFormatM);
            tmpChart.Plot.YAxis.TickLabelFormat(GetTickFormatY);
            tmpChart.Configuration.LockVerticalAxis = true;

            tmpChart.RightClicked -= tmpChart.DefaultRightClickEvent;


            tmpChart.Plot.AxisScale(100, null);
            tmpChart.Plot.SetAxisLimits(TimeSpan.FromSeconds(0).Ticks, TimeSpan.FromSeconds(10).Ticks);
            tmpChart.Plot.XAxis.SetZoomOutLimit(TimeSpan.FromSeconds(100).Ticks);
            tmpChart.Plot.XAxis.SetZoomInLimit(25000);

            // Its wheel and mouse-up handlers reload using formsPlot1's window, not this chart's,
            // and mouse-up here reloads for any button, whereas formsPlot1 reacts to the left
            // button only.
            tmpChart.MouseWheel += AddedPlot_MouseWheel;
            tmpChart.MouseDown += FormsPlot1_MouseDown;
            tmpChart.MouseUp += ReloadViewFromDb;
            // TabIndex follows the number of charts already present.
            tmpChart.TabIndex = 2 + _listFormPlots.Count;

            // Stays hidden until ChangeSize shows it in multi mode.
            tmpChart.Hide();
            this.Controls.Add(tmpChart);

            this._listFormPlots.Add(tmpChart);
            _listVlines.Add(new List<VLine>());
        }

        /// <summary>
        /// Starts a fresh database file for _sGuid with three tables: TestTable for the samples,
        /// SerierTable with one row per series and ConfigTable with the single row of trace
        /// settings. Without a guid it does nothing, and any failure is only printed.
        /// </summary>
        public void CreateDb()
        {
            if (_sGuid == String.Empty)
            {
                return;
            }
            // The temp subfolder may not exist yet on first use.
            if (!System.IO.Directory.Exists(System.IO.Path.GetTempPath() + "\\lanvariaTemp"))
            {
                System.IO.Directory.CreateDirectory(System.IO.Path.GetTempPath() + "\\lanvariaTemp");
            }

            try
            {
                // The lock is held for the whole build, so the save thread or a reload cannot open
                // a file that is only half made.
                lock (_syncDb)
                {

                    String sFilePrefix = System.IO.Path.GetTempPath() + "\\lanvariaTemp\\";
                    // The number of Value columns is fixed below from the series count at this
                    // moment, while Stop and DataSaveLoop build their inserts from the count at
                    // their own time; the series must therefore be loaded before SetGuid or
                    // ClearData calls this method.
                    string filePath = sFilePrefix + _sGuid + ".sqlite";

                    //连接字符串
                    int nSeriesCount = this._info.ListSeries.Count;
                    // CreateFile makes a new, empty file at the path; ClearData deletes the old
                    // file before it calls this method.
                    SQLiteConnection.CreateFile(filePath);
                    string connectionString = "Data Source=" + filePath + ";Version=3;";
                    using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                    {
                        conn.Open();
                        DbTransaction trans = conn.BeginTransaction();

                        // Timestamp is the primary key, so there is one row per distinct time.
                        // With two series the finished statement reads CREATE TABLE TestTable
                        // (Timestamp REAL PRIMARY KEY, Value0 REAL, Value1 REAL, Level INTEGER).
                        string sSql = "CREATE TABLE TestTable (Timestamp REAL PRIMARY KEY,";
                        //创建表的sql语句
                        for (int i = 0; i < nSeriesCount; i++)
                        {
                            sSql += (" Value" + i + " REAL,");
                        }
                        // Level is always the last column; the readers rely on that and stop
                        // reading values one column before FieldCount.
                        sSql += " Level INTEGER)";

                        //创建表
                        using (SQLiteCommand cmd = new SQLiteCommand(sSql, conn))
                        {
                            //创建表的命令
                            cmd.ExecuteNonQuery();
                        }

                        //提交事务
                        trans.Commit();
                        conn.Close();
                    }

                    // Each table gets its own connection and transaction, all while the one lock
                    // is held.
                    using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                    {
                        conn.Open();
                        DbTransaction trans = conn.BeginTransaction();

                        //创建表的命令
                        using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE SerierTable (ID INTEGER PRIMARY KEY, Name TEXT, RealName TEXT,DataType INTEGER,DrawColor INTEGER,Show INTEGER)", conn))
                        {
                            // 创建表
                            cmd.ExecuteNonQuery();
                        }

                        //提交事务
                        trans.Commit();
                        conn.Close();
                    }

                    using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                    {
                        conn.Open();
                        DbTransaction transaction;
                        using (SQLiteCommand command = new SQLiteCommand("PRAGMA synchronous = OFF;", conn))
                        {
                            command.ExecuteNonQuery();
                        }

                        // 开始事务
                        transaction = conn.BeginTransaction();
                        // 批量插入数据到表格                        
                        for (int i = 0; i < this._info.ListSeries.Count; i++)
                        {
                            // SQL插入语句
                            string sql = "INSERT INTO SerierTable (ID, Name, RealName,DataType,DrawColor,Show) VALUES (@ID, @Name, @RealName,@DataType,@DrawColor,@Show)";

                            using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                            {
                                // ID is the list position, so row order matches _info.ListSeries
                                // and the Value column numbers.
                                cmd.Parameters.AddWithValue("@ID", i);
                                cmd.Parameters.AddWithValue("@Name", this._info.ListSeries[i].Name);
                                cmd.Parameters.AddWithValue("@RealName", this._info.ListSeries[i].RealName);
                                // DataType and DrawColor hold the codes that GetValueData and
                                // ChangeView switch on; Show holds the visibility.
                                cmd.Parameters.AddWithValue("@DataType", this._info.ListSeries[i].DataType);
                                cmd.Parameters.AddWithValue("@DrawColor", this._info.ListSeries[i].DrawColor);
                                cmd.Parameters.AddWithValue("@Show", this._info.ListSeries[i].Show);
                                // 执行SQL插入命令
                                cmd.ExecuteNonQuery();
                            }
                        }
                        // 提交事务
                        transaction.Commit();
                        conn.Close();
                    }

                    // ConfigTable's column order is the one LoadInfoFromDb reads by index 0 to 10,
                    // so a change here must also change there.
                    using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                    {
                        conn.Open();
                        // 开始事务
                        DbTransaction transaction = conn.BeginTransaction();


                        //创建表的命令
                        using (SQLiteCommand cmd = new SQLiteCommand("CREATE TABLE ConfigTable (ID INTEGER PRIMARY KEY, Name TEXT,TaskID INTEGER, Enable INTEGER, ConditionMode INTEGER, ConditionValue REAL, TraceCount INTEGER, ConditionVarName TEXT, ConditionRealVarName TEXT, RecordVarName TEXT, RecordRealVarName TEXT)", conn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                        //提交事务
                        transaction.Commit();
                        conn.Close();
                    }

                    using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                    {
                        conn.Open();
                        DbTransaction transaction;
                        using (SQLiteCommand command = new SQLiteCommand("PRAGMA synchronous = OFF;", conn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // 开始事务
                        transaction = conn.BeginTransaction();
                        // 批量插入数据到表格                        
                        using (SQLiteCommand cmd = new SQLiteCommand("INSERT INTO ConfigTable (ID, Name, TaskID,Enable,ConditionMode,ConditionValue,TraceCount,ConditionVarName,ConditionRealVarName,RecordVarName,RecordRealVarName) VALUES (@ID, @Name,@TaskID,@Enable,@ConditionMode,@ConditionValue,@TraceCount,@ConditionVarName,@ConditionRealVarName,@RecordVarName,@RecordRealVarName)", conn))
                        {
                            // Exactly one settings row is written for the trace.
                            cmd.Parameters.AddWithValue("@ID", this._info.ID);
                            cmd.Parameters.AddWithValue("@Name", this._info.Name);
                            cmd.Parameters.AddWithValue("@TaskID", this._info.TaskID);
                            cmd.Parameters.AddWithValue("@Enable", this._info.Enable);
                            cmd.Parameters.AddWithValue("@ConditionMode", this._info.ConditionMode);
                            cmd.Parameters.AddWithValue("@ConditionValue", this._info.ConditionValue);
                            cmd.Parameters.AddWithValue("@TraceCount", this._info.TraceCount);
                            cmd.Parameters.AddWithValue("@ConditionVarName", this._info.ConditionVarName);
                            cmd.Parameters.AddWithValue("@ConditionRealVarName", this._info.ConditionRealVarName);
                            cmd.Parameters.AddWithValue("@RecordVarName", this._info.RecordVarName);
                            cmd.Parameters.AddWithValue("@RecordRealVarName", this._info.RecordRealVarName);
                            // 执行SQL插入命令
                            cmd.ExecuteNonQuery();
                        }

                        // 提交事务
                        transaction.Commit();
                        conn.Close();
                    }
                }
            }
            catch
            {
                Console.WriteLine("errrro");
            }
            return;
        }

        /// <summary>
        /// Formats a tick count for the hover tooltip, always down to the microsecond. For
        /// 12,345,678 ticks it gives 1s234.567ms, because ticks % 10000 / 10 turns the 5678 ticks
        /// below the millisecond into 567 µs. Days, hours and minutes are written only when the
        /// largest of them is not zero.
        /// </summary>
        public string GetTickFormat(double dTime)
        {
            TimeSpan ts = new TimeSpan((long)dTime);
            int dDays = ts.Days;
            int dHours = ts.Hours;
            int dMinutes = ts.Minutes;
            int dSecond = ts.Seconds;
            int dMilisecond = ts.Milliseconds;
            long dTicks = ts.Ticks;


            string sTick_left = String.Empty;

            //分秒格式
            if (dDays > 0)
            {
                sTick_left += dDays.ToString() + "d" + dHours.ToString() + "h" + dMinutes + "min";
            }
            else if (dHours > 0)
            {
                sTick_left += dHours.ToString() + "h" + dMinutes + "min";
            }
            else if (dMinutes > 0)
            {
                sTick_left += dMinutes + "min";
            }
            sTick_left += ts.Seconds.ToString() + "s" + dMilisecond.ToString() + "." + (dTicks % 10000 / 10).ToString("000") + "ms";

            return sTick_left;
        }
        /// <summary>
        /// Formats y values for the axis and the tooltip. A magnitude of 100000 or more uses
        /// exponent form with six decimals, so 123456 becomes 1.234560e+005; smaller values use the
        /// default ToString of the current culture.
        /// </summary>
        public string GetTickFormatY(double dTime)
        {
            string trick = string.Empty;
            if (dTime >= 100000 || dTime <= -100000)
            {
                trick = dTime.ToString("e6");
            }
            else
            {
                trick = dTime.ToString();
            }
            return trick;
        }

        /// <summary>
        /// X-axis label for a tick count. How much detail it shows depends on the width of
        /// formsPlot1's current window, which it reads for every chart that uses it: under 1 s it
        /// adds ms with three µs digits, under 15 s whole ms, and at 15 s or more nothing below the
        /// second.
        /// </summary>
        public string GetTickFormatM(double dTime)
        {
            string trick = string.Empty;
            if (dTime < 0)
            {
                dTime = -dTime;
                // The sign is written first and the magnitude formatted after it.
                trick += "-";
            }
            if (0 == dTime)
            {
                // Zero gets the fixed label 0s.
                trick = "0s";
                return trick;
            }
            TimeSpan ts = new TimeSpan((long)dTime);
            int dDays = ts.Days;
            int dHours = ts.Hours;
            int dMinutes = ts.Minutes;
            int dSecond = ts.Seconds;
            int dMilisecond = ts.Milliseconds;
            long dTicks = ts.Ticks;


            if (dDays > 0)
            {
                trick += dDays.ToString() + "d" + dHours.ToString() + "h" + dMinutes + "m";
            }
            else if (dHours > 0)
            {
                trick += dHours.ToString() + "h" + dMinutes + "m";
            }
            else if (dMinutes > 0)
            {
                trick += dMinutes + "m";
            }

            double dRightValue = this.formsPlot1.Plot.GetAxisLimits().XMax;
            double dLeftValue = this.formsPlot1.Plot.GetAxisLimits().XMin;
            double dLength = dRightValue - dLeftValue;
            // Seconds appear only when there is at least one. So in a 10 s window 5,000,000 ticks
            // reads 500ms and 15,000,000 reads 1s500ms, while in a 20 s window 5,000,000 ticks
            // yields an empty label.
            if (dSecond >= 1)
            {
                trick += (ts.Seconds).ToString() + "s";
            }
            if (dLength < TimeSpan.FromSeconds(1).Ticks)
            {
                trick = trick +  dMilisecond.ToString() + "." + (dTicks % 10000 / 10).ToString("000") + "ms";
            }
            else if (dLength < TimeSpan.FromSeconds(15).Ticks)
            {
                trick = trick + dMilisecond.ToString() + "ms";
            }
            return trick;
        }

        /// <summary>
        /// Adds an array and a signal on formsPlot1 for one more series, bound to the shared
        /// _times. The signal starts hidden with render index 0, so nothing is drawn until data
        /// arrive; ChangeView calls this once for each series index that has no signal yet.
        /// </summary>
        public void AddSeries(int pointsCount, bool showProgressPanel)
        {
            _listV.Add(new double[600000]);

            _listSignalPlot.Add(this.formsPlot1.Plot.AddSignalXY(this._times, this._listV[this._listV.Count-1]));

            _listSignalPlot[_listSignalPlot.Count - 1].IsVisible = false;

            if (this._nextPointIndex - 1 > 0)
            {
                _listSignalPlot[_listSignalPlot.Count - 1].MinRenderIndex = 0;
                _listSignalPlot[_listSignalPlot.Count - 1].MaxRenderIndex = 0;
            }
            else
            {
                _listSignalPlot[_listSignalPlot.Count - 1].MinRenderIndex = 0;
                _listSignalPlot[_listSignalPlot.Count - 1].MaxRenderIndex = 0;
            }

            return;

        }

        /// <summary>
        /// Returns to live following. It moves formsPlot1's window to end 1000 ticks after the
        /// newest sample, refreshes, reloads and then sets _bAutoScroll. LoadDataFromDb runs before
        /// the flag is set, so it still reads the window from the database when the caller had
        /// stopped following.
        /// </summary>
        public void AutoScroll()
        {
            double dRightValue = this.formsPlot1.Plot.GetAxisLimits().XMax;
            double dLeftValue = this.formsPlot1.Plot.GetAxisLimits().XMin;
            // _dLastTime is raw, hence the × 10. With _dLastTime 20,000,000 the sample lies at
            // 200,000,000 ticks (20 s), and a 10 s width gives the window 100,000,000 to
            // 200,001,000. With 2,000,000 (2 s) the width does not fit, so only the right edge
            // moves, to 20,001,000. An exact fit changes nothing, and nothing moves while the
            // newest sample is still left of the right edge.
            if (_dLastTime*10 > dRightValue)
            {
                if (_dLastTime*10 - _dShowLength > 0)
                {
                    this.formsPlot1.Plot.SetAxisLimits(_dLastTime*10- _dShowLength, _dLastTime*10+1000);
                }
                else if (_dLastTime*10 - _dShowLength < 0)
                {
                    this.formsPlot1.Plot.SetAxisLimits(null, _dLastTime*10+1000);
                }
            }
            Console.WriteLine("_dLastTime：" + _dLastTime);
            formsPlot1.Refresh();
            
            LoadDataFromDb();

            this._bAutoScroll = true;
        }

        public bool GetAutoScroll()
        {
            return this._bAutoScroll;
        }
        /// <summary>
        /// Only sets the flag; unlike AutoScroll it neither moves the view nor reloads.
        /// </summary>
        public void SetAutoScroll(bool bEnable)
        {
            this._bAutoScroll = bEnable;
        }

        /// <summary>
        /// Begins a recording run. Stop runs first, so any earlier buffer and save threads are
        /// joined and their last samples saved; otherwise Start1 would call Start on Thread objects
        /// that already ran, which throws. After that it sets visibility and titles for the current
        /// mode and starts the heartbeat, the buffer and save threads and the timer.
        /// </summary>
        public void Start()
        {
            lock (_sync)
            {
                // Samples left over from a previous run are dropped from the drawing queue;
                // _bufferData is left to Stop, which writes it to the database.
                _buffer.Clear();
            }
            _dLastTime = 0;
            Stop();
            _bAutoScroll = true;

            // Signals of the added charts become visible whatever their Show setting, at most one
            // per loaded series.
            for (int i = 0; i < _listSignalPlotMulti.Count; i++)
            {
                if (i >= _info.ListSeries.Count)
                {
                    break;
                }
                _listSignalPlotMulti[i].IsVisible = true;
            }
            if (_bSingleMode)
            {
                for (int i = 0; i < _listSignalPlot.Count; i++)
                {
                    if (i < _info.ListSeries.Count)
                    {
                        _listSignalPlot[i].IsVisible = _info.ListSeries[i].Show;
                    }
                    else
                    {
                        break;
                    }
                }
            }
            else
            {
                // In multi mode formsPlot1 keeps only series 0 and every other series is drawn on
                // its own chart; the visibility of series 0 is left unchanged here.
                for (int i = 1; i < _listSignalPlot.Count; i++)
                {
                    _listSignalPlot[i].IsVisible = false;
                }
            }

            // Titles become the series name plus a colon plus the localized suffix; chart 0 in
            // single mode gets the suffix alone because it holds every series.
            _sTitleSuffix = Languange.GetString("STR_36090", "PLCWinForm", "STR");
            for (int i = 0; i < _info.ListSeries.Count; i++)
            {
                if (i < _listFormPlots.Count)
                {
                    String sTitle = _info.ListSeries[i].Name + ":";
                    if (i == 0 && this._bSingleMode)
                    {
                        sTitle = String.Empty;
                    }
                    this._listFormPlots[i].Plot.Title(sTitle + this._sTitleSuffix);

                    this._listFormPlots[i].Refresh();
                }
            }

            // Heartbeat first, then the buffer and save threads, then the timer that draws what
            // those threads queue.
            Start0();
            Start1();

            synchronousTimer.Enabled = true;
        }

        /// <summary>
        /// Ends recording. It stops the timer, joins the buffer and save threads, polls the PLC
        /// once more, writes everything still queued for the database in one transaction, then
        /// strips the colon and the suffix from the titles. The heartbeat thread keeps running;
        /// only Stop0 ends it.
        /// </summary>
        public void Stop()
        {
            synchronousTimer.Enabled = false;
            // Resetting the trigger time lets the next run draw a line even for a trigger at the
            // same time.
            this._nRecordTime = UInt64.MaxValue;
            // After the join, the poll below cannot run at the same time as the buffer thread's.
            // The save thread may have handed unsaved samples back to _bufferData on its way out,
            // and they are written below.
            Stop1();
            List<SimpleDataPoint> tmpBufferData = new();
            try
            {
                // One last poll, so samples the PLC holds at the moment of stopping still reach
                // the database; any exception from it is ignored.
                GetValueData();
            }
            catch
            {
            }
            lock (_syncData)
            {
                // The whole batch is taken under the lock and written outside it, so GetValueData
                // is not blocked during the write.
                tmpBufferData.AddRange(this._bufferData);
                this._bufferData.Clear();
            }

            if (_sGuid != String.Empty)
            {                

                try
                {
                    int nSeriesCount = this._info.ListSeries.Count;

                    lock (_syncDb)
                    {
                        string filePath = System.IO.Path.GetTempPath() + "\\lanvariaTemp\\" + _sGuid + ".sqlite";

                        //连接字符串
                        string connectionString = "Data Source=" + filePath + ";Version=3;";
                        using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                        {
                            conn.Open();
                            DbTransaction transaction;
                            using (SQLiteCommand command = new SQLiteCommand("PRAGMA synchronous = OFF;", conn))
                            {
                                command.ExecuteNonQuery();
                            }
                            // 开始事务
                            transaction = conn.BeginTransaction();
                            // 批量插入数据到表格                        
                            for (int i = 0; i < tmpBufferData.Count; i++)
                            {
                                // SQL插入语句
                                string insertQuery = "INSERT OR IGNORE INTO TestTable (Timestamp,"; 
                                // With N the series count now, the insert names Timestamp, Value0
                                // to ValueN-1 and Level; with two series it reads INSERT OR IGNORE
                                // INTO TestTable (Timestamp, Value0, Value1, Level)
                                // VALUES(@timestamp, @value0, @value1, @Level). OR IGNORE drops a
                                // sample whose Timestamp is already stored.
                                string valuesClause = " VALUES(@timestamp,";
                                for (int j = 0; j < nSeriesCount; j++)
                                {
                                    insertQuery += (" Value" + j + ",");
                                    valuesClause += (" @value" + j + ",");
                                }
                                insertQuery += " Level)";
                                valuesClause += (" @Level)");

                                using (SQLiteCommand cmd = new SQLiteCommand(insertQuery + valuesClause, conn))
                                {
                                    // Samples without any values are not stored.
                                    if (tmpBufferData[i].ListValues.Count <= 0) continue;
                                    cmd.Parameters.AddWithValue("@TestTable", i % 2);
                                    // Stored × 10, in ticks, the same unit as _times and the axis.
                                    cmd.Parameters.AddWithValue("@timestamp", tmpBufferData[i].Time* 10);
                                    for (int j = 0; j < nSeriesCount; j++)
                                    {
                                        if (j < tmpBufferData[i].ListValues.Count)
                                        {
                                            cmd.Parameters.AddWithValue("@value" + j, tmpBufferData[i].ListValues[j]);
                                        }
                                    }
                                    // Level alternates 0, 1, 0 and so on by position in this
                                    // batch.
                                    cmd.Parameters.AddWithValue("@Level", i % 2);
                                    // 执行SQL插入命令
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            // 提交事务
                            transaction.Commit();
                            conn.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine("save errrrror");
                }
                
            }
            try
            {
                // Clearing the suffix before retitling leaves the plain series names.
                this._sTitleSuffix = "";
                for (int i = 0; i < this._info.ListSeries.Count; i++)
                {
                    if (i < this._listFormPlots.Count)
                    {
                        String sTitle = this._info.ListSeries[i].Name;
                        if (i == 0 && this._bSingleMode)
                        {
                            sTitle = String.Empty;
                        }

                        this._listFormPlots[i].Plot.Title(sTitle + this._sTitleSuffix);

                        this._listFormPlots[i].Refresh();
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("save redraw errrror: " + ex.Message);
            }

            return;
        }
        /// <summary>
        /// Sets the database name and the trace name for getTraceData, then builds the database
        /// from the current _info; InitChart must come first for TestTable to get one Value column
        /// per series.
        /// </summary>
        public void SetGuid(String sTitle, String sGuid)
        {
            _sGuid = sGuid;
            this._sTitle = sTitle;
            CreateDb();
        }

        
        /// <summary>
        /// Stops everything and empties the in-memory data by resetting _nextPointIndex and the
        /// render indices, then replaces the database file with an empty one built from the current
        /// series. Trigger lines, axis ranges and the follow width go back to their start values.
        /// Stop writes the pending samples first, into the very file that is then deleted.
        /// </summary>
        public void ClearData()
        {
            Stop0();
            Stop();
            // The arrays keep their old contents; only the count and the render indices go back to
            // 0.
            _nextPointIndex = 0;
            if (_times.Length > 1)
            {
                _times[0] = -1e30;
            }
            for (int i = 0; i < _listSignalPlot.Count; i++)
            {
                _listSignalPlot[i].MaxRenderIndex = 0;
            }

            for (int i = 0; i < _listSignalPlotMulti.Count; i++)
            {
                _listSignalPlotMulti[i].MaxRenderIndex = 0;
            }

            if (_sGuid != String.Empty)
            {
                try
                {

                    //字符串创建DB        
                    string filePath = System.IO.Path.GetTempPath() + "\\lanvariaTemp\\" + _sGuid + ".sqlite";
                    // A failed delete is only printed; CreateDb still runs afterwards.
                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.File.Delete(filePath);
                    }

                }
                catch
                {
                    Console.WriteLine("errrror");
                }
                CreateDb();
            }
            _dLastTime = 0;

            // 清除元素
            for (int i = 0; i < this._listVlines.Count; i++)
            {
                if (i < this._listFormPlots.Count)
                {
                    for (int j = 0; j < this._listVlines[i].Count; j++)
                    {
                        this._listFormPlots[i].Plot.Remove(this._listVlines[i][j]);
                    }
                    this._listVlines[i].Clear();
                }
            }

            // Every chart goes back to the 0 to 10 s window.
            for (int i = 0; i < _listFormPlots.Count; i++)
            {
                this._listFormPlots[i].Plot.SetAxisLimits(TimeSpan.FromSeconds(0).Ticks, TimeSpan.FromSeconds(10).Ticks);

            }

            _dShowLength = TimeSpan.FromSeconds(10).Ticks;
            return;
        }

        /// <summary>
        /// Parses a settings XML string into _info with LoadData, then creates or updates the
        /// signals and charts for its series with ChangeView.
        /// </summary>
        public void InitChart(String sData)
        {
            LoadData(sData, ref this._info);
            ChangeView();
        }

        /// <summary>
        /// Like InitChart, but the series list is emptied first; signals, charts and arrays past
        /// the new series count are kept, and ChangeView hides them.
        /// </summary>
        public void ReShowChart(String sData)
        {
            _info.ListSeries.Clear();

            LoadData(sData, ref this._info);
            ChangeView();
        }



        /// <summary>
        /// Writes the settings and, for each series, its options plus the in-memory samples from
        /// GetStatistics to sFileName. Only the first Variables element gets TimeStamps, which
        /// holds every in-memory time, while each Values element holds at most the last 1000
        /// samples of its series, so beyond 1000 samples the two lists differ in length. Always
        /// returns 0; exceptions from GetStatistics or Save reach the caller.
        /// </summary>
        public int SaveDataToXml(String sFileName)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlDeclaration dec = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
            xmlDoc.AppendChild(dec);

            XmlElement rootNode = xmlDoc.CreateElement("root");
            xmlDoc.AppendChild(rootNode);
            
            XmlElement child = xmlDoc.CreateElement("version");
            // Format marker 1000, written by both XML exports; LoadData does not read it.
            child.InnerText = "1000";
            rootNode.AppendChild(child);

            XmlElement child_id = xmlDoc.CreateElement("id");
            child_id.InnerText = this._info.ID.ToString();
            rootNode.AppendChild(child_id);

            XmlElement child_taskid = xmlDoc.CreateElement("taskID");
            child_taskid.InnerText = this._info.TaskID.ToString();
            rootNode.AppendChild(child_taskid);

            XmlElement child_condition = xmlDoc.CreateElement("conditionEnable");
            child_condition.InnerText = this._info.Enable.ToString();
            rootNode.AppendChild(child_condition);

            XmlElement child_mode = xmlDoc.CreateElement("ConditionMode");
            child_mode.InnerText = this._info.ConditionMode.ToString();
            rootNode.AppendChild(child_mode);

            XmlElement child_value = xmlDoc.CreateElement("ConditionValue");
            child_value.InnerText = this._info.ConditionValue.ToString();
            rootNode.AppendChild(child_value);

            XmlElement child_Type = xmlDoc.CreateElement("ConditionType");
            child_Type.InnerText = this._info.ConditionType.ToString();
            rootNode.AppendChild(child_Type);

            XmlElement child_TraceCount = xmlDoc.CreateElement("TraceCount");
            child_TraceCount.InnerText = this._info.TraceCount.ToString();
            rootNode.AppendChild(child_TraceCount);

            XmlElement child_ConditionVarName = xmlDoc.CreateElement("ConditionVarName");
            child_ConditionVarName.InnerText = this._info.ConditionVarName;
            rootNode.AppendChild(child_ConditionVarName);

            XmlElement child_ConditionRealVarName = xmlDoc.CreateElement("ConditionRealVarName");
            child_ConditionRealVarName.InnerText = this._info.ConditionRealVarName;
            rootNode.AppendChild(child_ConditionRealVarName);

            XmlElement child_RecordVarName = xmlDoc.CreateElement("RecordVarName");
            child_RecordVarName.InnerText = this._info.RecordVarName;
            rootNode.AppendChild(child_RecordVarName);

            XmlElement child_RecordRealVarName = xmlDoc.CreateElement("RecordRealVarName");
            child_RecordRealVarName.InnerText = this._info.RecordRealVarName;
            rootNode.AppendChild(child_RecordRealVarName);

            XmlElement child_ValBufSize = xmlDoc.CreateElement("ValBufSize");
            child_ValBufSize.InnerText = this._info.ValBufSize.ToString();
            rootNode.AppendChild(child_ValBufSize);

            int nCount = 0;
            List<string> listVal = new();
            // listVal[0] holds the times and listVal[i + 1] the values of series i.
            this.GetStatistics(ref listVal);

            foreach (var s in this._info.ListSeries)
            {
                XmlElement childPLC = xmlDoc.CreateElement("Variables");
                XmlElement child_VariableName = xmlDoc.CreateElement("VariableName");
                child_VariableName.InnerText = s.Name;
                childPLC.AppendChild(child_VariableName);

                XmlElement child_VariableRealName = xmlDoc.CreateElement("VariableRealName");
                child_VariableRealName.InnerText = s.RealName;
                childPLC.AppendChild(child_VariableRealName);

                XmlElement child_DataType = xmlDoc.CreateElement("DataType");
                child_DataType.InnerText = s.DataType.ToString();
                childPLC.AppendChild(child_DataType);

                XmlElement child_DrawColor = xmlDoc.CreateElement("drawColor");
                child_DrawColor.InnerText = s.DrawColor.ToString();
                childPLC.AppendChild(child_DrawColor);

                XmlElement child_MinWarnEnable = xmlDoc.CreateElement("MinWarnEnable");
                child_MinWarnEnable.InnerText = s.MinWarnEnable.ToString();
                childPLC.AppendChild(child_MinWarnEnable);

                XmlElement child_LowerLimit = xmlDoc.CreateElement("LowerLimit");
                child_LowerLimit.InnerText = s.LowerLimit.ToString();
                childPLC.AppendChild(child_LowerLimit);

                XmlElement child_LowerLimitWarnningColor = xmlDoc.CreateElement("LowerLimitWarnningColor");
                child_LowerLimitWarnningColor.InnerText = s.LowerLimitWarnningColor.ToString();
                childPLC.AppendChild(child_LowerLimitWarnningColor);

                XmlElement child_MaxWarnEnable = xmlDoc.CreateElement("MaxWarnEnable");
                child_MaxWarnEnable.InnerText = s.MaxWarnEnable.ToString();
                childPLC.AppendChild(child_MaxWarnEnable);

                XmlElement child_UpperLimit = xmlDoc.CreateElement("UpperLimit");
                child_UpperLimit.InnerText = s.UpperLimit.ToString();
                childPLC.AppendChild(child_UpperLimit);

                XmlElement child_UpperLimitWarnningColor = xmlDoc.CreateElement("UpperLimitWarnningColor");
                child_UpperLimitWarnningColor.InnerText = s.UpperLimitWarnningColor.ToString();
                childPLC.AppendChild(child_UpperLimitWarnningColor);

                XmlElement child_Show = xmlDoc.CreateElement("Show");
                child_Show.InnerText = s.Show.ToString();
                childPLC.AppendChild(child_Show);

                XmlElement child_Gain = xmlDoc.CreateElement("Gain");
                child_Gain.InnerText = s.Gain.ToString();
                childPLC.AppendChild(child_Gain);

                XmlElement child_Offset = xmlDoc.CreateElement("Offset");
                child_Offset.InnerText = s.Offset.ToString();
                childPLC.AppendChild(child_Offset);

                if (nCount == 0)
                {
                    if (listVal.Count > 0)
                    {
                        XmlElement child_TimeStamps = xmlDoc.CreateElement("TimeStamps");
                        child_TimeStamps.InnerText = listVal[0];
                        childPLC.AppendChild(child_TimeStamps);
                    }
                }

                XmlElement child_Values = xmlDoc.CreateElement("Values");
                // GetStatistics adds one entry per series after the time entry, so this test
                // passes for every series and each Variables element is appended.
                if (listVal.Count > nCount + 1)
                {
                    child_Values.InnerText = listVal[nCount + 1];
                    childPLC.AppendChild(child_Values);
                    rootNode.AppendChild(childPLC);
                }
                nCount++;
            }
            xmlDoc.Save(sFileName);


            return 0;
        }


        /// <summary>
        /// Builds the same XML as SaveDataToXml but with empty TimeStamps and Values elements and
        /// returns it in sConfigData. The result is 0 on success, or -1 after an exception is
        /// printed, in which case sConfigData is left unchanged.
        /// </summary>
        public int SaveDataToData(ref String sConfigData)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlDeclaration dec = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                xmlDoc.AppendChild(dec);

                XmlElement rootNode = xmlDoc.CreateElement("root");
                xmlDoc.AppendChild(rootNode);

                XmlElement child = xmlDoc.CreateElement("version");
                child.InnerText = "1000";
                rootNode.AppendChild(child);

                XmlElement child_id = xmlDoc.CreateElement("id");
                child_id.InnerText = this._info.ID.ToString();
                rootNode.AppendChild(child_id);

                XmlElement child_taskid = xmlDoc.CreateElement("taskID");
                child_taskid.InnerText = this._info.TaskID.ToString();
                rootNode.AppendChild(child_taskid);

                XmlElement child_condition = xmlDoc.CreateElement("conditionEnable");
                child_condition.InnerText = this._info.Enable.ToString();
                rootNode.AppendChild(child_condition);

                XmlElement child_mode = xmlDoc.CreateElement("ConditionMode");
                child_mode.InnerText = this._info.ConditionMode.ToString();
                rootNode.AppendChild(child_mode);

                XmlElement child_value = xmlDoc.CreateElement("ConditionValue");
                child_value.InnerText = this._info.ConditionValue.ToString();
                rootNode.AppendChild(child_value);

                XmlElement child_Type = xmlDoc.CreateElement("ConditionType");
                child_Type.InnerText = this._info.ConditionType.ToString();
                rootNode.AppendChild(child_Type);

                XmlElement child_TraceCount = xmlDoc.CreateElement("TraceCount");
                child_TraceCount.InnerText = this._info.TraceCount.ToString();
                rootNode.AppendChild(child_TraceCount);

                XmlElement child_ConditionVarName = xmlDoc.CreateElement("ConditionVarName");
                child_ConditionVarName.InnerText = this._info.ConditionVarName;
                rootNode.AppendChild(child_ConditionVarName);

                XmlElement child_ConditionRealVarName = xmlDoc.CreateElement("ConditionRealVarName");
                child_ConditionRealVarName.InnerText = this._info.ConditionRealVarName;
                rootNode.AppendChild(child_ConditionRealVarName);

                XmlElement child_RecordVarName = xmlDoc.CreateElement("RecordVarName");
                child_RecordVarName.InnerText = this._info.RecordVarName;
                rootNode.AppendChild(child_RecordVarName);

                XmlElement child_RecordRealVarName = xmlDoc.CreateElement("RecordRealVarName");
                child_RecordRealVarName.InnerText = this._info.RecordRealVarName;
                rootNode.AppendChild(child_RecordRealVarName);

                XmlElement child_ValBufSize = xmlDoc.CreateElement("ValBufSize");
                child_ValBufSize.InnerText = this._info.ValBufSize.ToString();
                rootNode.AppendChild(child_ValBufSize);

                int nCount = 0;
                List<string> listVal = new();

                foreach (var s in this._info.ListSeries)
                {
                    XmlElement childPLC = xmlDoc.CreateElement("Variables");
                    XmlElement child_VariableName = xmlDoc.CreateElement("VariableName");
                    child_VariableName.InnerText = s.Name;
                    childPLC.AppendChild(child_VariableName);

                    XmlElement child_VariableRealName = xmlDoc.CreateElement("VariableRealName");
                    child_VariableRealName.InnerText = s.RealName;
                    childPLC.AppendChild(child_VariableRealName);

                    XmlElement child_DataType = xmlDoc.CreateElement("DataType");
                    child_DataType.InnerText = s.DataType.ToString();
                    childPLC.AppendChild(child_DataType);

                    XmlElement child_DrawColor = xmlDoc.CreateElement("drawColor");
                    child_DrawColor.InnerText = s.DrawColor.ToString();
                    childPLC.AppendChild(child_DrawColor);

                    XmlElement child_MinWarnEnable = xmlDoc.CreateElement("MinWarnEnable");
                    child_MinWarnEnable.InnerText = s.MinWarnEnable.ToString();
                    childPLC.AppendChild(child_MinWarnEnable);

                    XmlElement child_LowerLimit = xmlDoc.CreateElement("LowerLimit");
                    child_LowerLimit.InnerText = s.LowerLimit.ToString();
                    childPLC.AppendChild(child_LowerLimit);

                    XmlElement child_LowerLimitWarnningColor = xmlDoc.CreateElement("LowerLimitWarnningColor");
                    child_LowerLimitWarnningColor.InnerText = s.LowerLimitWarnningColor.ToString();
                    childPLC.AppendChild(child_LowerLimitWarnningColor);

                    XmlElement child_MaxWarnEnable = xmlDoc.CreateElement("MaxWarnEnable");
                    child_MaxWarnEnable.InnerText = s.MaxWarnEnable.ToString();
                    childPLC.AppendChild(child_MaxWarnEnable);

                    XmlElement child_UpperLimit = xmlDoc.CreateElement("UpperLimit");
                    child_UpperLimit.InnerText = s.UpperLimit.ToString();
                    childPLC.AppendChild(child_UpperLimit);

                    XmlElement child_UpperLimitWarnningColor = xmlDoc.CreateElement("UpperLimitWarnningColor");
                    child_UpperLimitWarnningColor.InnerText = s.UpperLimitWarnningColor.ToString();
                    childPLC.AppendChild(child_UpperLimitWarnningColor);

                    XmlElement child_Show = xmlDoc.CreateElement("Show");
                    child_Show.InnerText = s.Show.ToString();
                    childPLC.AppendChild(child_Show);

                    XmlElement child_Gain = xmlDoc.CreateElement("Gain");
                    child_Gain.InnerText = s.Gain.ToString();
                    childPLC.AppendChild(child_Gain);

                    XmlElement child_Offset = xmlDoc.CreateElement("Offset");
                    child_Offset.InnerText = s.Offset.ToString();
                    childPLC.AppendChild(child_Offset);

                    if (nCount == 0)
                    {
                        XmlElement child_TimeStamps = xmlDoc.CreateElement("TimeStamps");
                        child_TimeStamps.InnerText = "";
                        childPLC.AppendChild(child_TimeStamps);
                    }
                    XmlElement child_Values = xmlDoc.CreateElement("Values");

                    child_Values.InnerText = "";
                    childPLC.AppendChild(child_Values);
                    rootNode.AppendChild(childPLC);
                }
                sConfigData = xmlDoc.InnerXml;
            }
            catch (Exception ex)
            {
                Console.WriteLine("save data errrror: " + ex.Message);
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Copies the temp database to sFileName, replacing a file of that name. Returns -1 when
        /// the temp file is missing or the copy fails.
        /// </summary>
        public int SaveDataToDb(String sFileName)
        {
            try
            {
                
                string filePath = System.IO.Path.GetTempPath() + "\\lanvariaTemp\\" + _sGuid + ".sqlite";
                if (System.IO.File.Exists(filePath))
                {
                    // Under the lock the save thread cannot write while the file is copied, so the
                    // copy holds whole transactions.
                    lock (_syncDb) System.IO.File.Copy(filePath, sFileName, true);
                }
                else
                {
                    return -1;
                }
                
            }
            catch
            {
                return -1;
            }
            return 0;
        }
        /// <summary>
        /// Writes the samples recorded in the temp database as CSV: a header of Time and each
        /// series' name, then one row per sample in time order. Time is in ticks like the other
        /// exports; numbers use the invariant culture so the separator stays unambiguous.
        /// </summary>
        public void SaveDataToCsv(String sFileName)
        {
            var inv = System.Globalization.CultureInfo.InvariantCulture;
            StringBuilder sb = new StringBuilder("Time");
            foreach (var s in this._info.ListSeries)
            {
                sb.Append("," + s.Name);
            }
            sb.AppendLine();
            if (_sGuid != String.Empty)
            {
                try
                {
                    lock (_syncDb)
                    {
                        string filePath = System.IO.Path.GetTempPath() + "\\lanvariaTemp\\" + _sGuid + ".sqlite";
                        using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + filePath + ";Version=3;"))
                        {
                            conn.Open();
                            using (SQLiteCommand cmd = new SQLiteCommand("SELECT * FROM TestTable ORDER BY Timestamp", conn))
                            using (SQLiteDataReader reader = cmd.ExecuteReader())
                            {
                                while (reader.Read())
                                {
                                    // Timestamp is column 0.
                                    sb.Append(reader.GetDouble(0).ToString(inv));
                                    // Subtracting one from FieldCount leaves out the trailing
                                    // Level column: with two series FieldCount is 4 and j runs
                                    // over 0 and 1. A row with fewer Value columns than series
                                    // ends early, and an empty cell stands for NULL.
                                    for (int j = 0; j < this._info.ListSeries.Count && j + 1 < reader.FieldCount - 1; j++)
                                    {
                                        sb.Append("," + (reader.IsDBNull(j + 1) ? "" : reader.GetDouble(j + 1).ToString(inv)));
                                    }
                                    sb.AppendLine();
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("save csv errrror: " + ex.Message);
                }
            }
            // The file is written even without a database or after a failed read, and then holds
            // just the header or the rows read so far.
            File.WriteAllText(sFileName, sb.ToString(), Encoding.UTF8);
        }
        public void SaveDataToPng( String sFileName)
        {
            // Saves formsPlot1 only; the added charts of multi mode are not part of the image.
            this.formsPlot1.Plot.SaveFig(sFileName);
        }

        /// <summary>
        /// Reads the trace settings and the series list from a saved database into info. Returns -1
        /// when the file cannot be opened, no ConfigTable row with at least 11 columns is found or a
        /// series row cannot be read. Only the fields CreateDb stores come back; all other fields
        /// keep their current values.
        /// </summary>
        private int LoadInfoFromDb(String sFileName,ref TRACE_INFO_PLC info)
        {
            try
            {
                //连接字符串
                string connectionString = "Data Source=" + sFileName + ";Version=3;";
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();
                    DbTransaction transaction;
                    using (SQLiteCommand command = new SQLiteCommand("PRAGMA synchronous = OFF;", conn))
                    {
                        command.ExecuteNonQuery();
                    }

                    transaction = conn.BeginTransaction();
                    // 执行SQL查询
                    string sql = "SELECT * FROM ConfigTable";
                    bool bConfigRead = false;
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                    {
                        Console.WriteLine("SELECT * FROM ConfigTable is done!");
                        
                        try
                        {
                            SQLiteDataReader reader = cmd.ExecuteReader();
                            while (reader.Read())
                            {
                                // A row with 10 or fewer columns ends the loop; bConfigRead is set
                                // only after a usable row.
                                if (10 >= reader.FieldCount)
                                {
                                    break;
                                }
                                bConfigRead = true;

                                // Indices 0 to 10 follow the ConfigTable column order that
                                // CreateDb creates.
                                info.ID = reader.GetInt32(0); 
                                info.Name = reader.GetString(1);
                                info.TaskID = reader.GetInt32(2);
                                info.Enable = reader.GetInt32(3) != 0;
                                Console.WriteLine("info.enable:" + info.Enable);
                                info.ConditionMode = reader.GetInt32(4);
                                info.ConditionValue = reader.GetFloat(5);
                                info.TraceCount = reader.GetInt32(6);
                                info.ConditionVarName = reader.GetString(7);
                                info.ConditionRealVarName = reader.GetString(8);
                                info.RecordVarName = reader.GetString(9);
                                info.RecordRealVarName = reader.GetString(10);
                            }
                            reader.Close();
                        }
                        catch (Exception ex)
                        {
                            
                        }

                    }
                    if (bConfigRead == false)
                    {
                        return -1;
                    }
                    // 提交事务
                    transaction.Commit();
                    conn.Close();
                }
                // 执行SQL查询
                using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                {
                    conn.Open();

                    using (SQLiteCommand command = new SQLiteCommand("PRAGMA synchronous = OFF;", conn))
                    {
                        command.ExecuteNonQuery();
                    }

                    string sql = "SELECT * FROM SerierTable";
                    using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                    {
                        try
                        {
                            SQLiteDataReader reader = cmd.ExecuteReader();
                            // Series are appended to info.ListSeries without emptying it first;
                            // LoadDataFromXml empties it before calling. Column 0, the ID, is not
                            // read, so the series keep the order in which the query returns the
                            // rows.
                            while (reader.Read())
                            {
                                SERIRES_INFO_PLC temp = new SERIRES_INFO_PLC();
                                temp.Name = reader.GetString(1);
                                temp.RealName = reader.GetString(2);
                                temp.DataType = reader.GetInt32(3);
                                temp.DrawColor = reader.GetInt32(4);
                                temp.Show = reader.GetInt32(5) != 0;
                                Console.WriteLine("show:" + temp.Show + " reader:" + reader.GetInt32(5));
                                info.ListSeries.Add(temp);
                            }
                            Console.WriteLine("reader close");
                        }
                        catch (Exception ex)
                        {
                            // A row that cannot be read ends with -1, but the series read before
                            // it stay in info.
                            return -1;
                        }

                    }
                    Console.WriteLine("trans.Commit();");
                    Console.WriteLine("conn.Close();");
                    conn.Close();
                    Console.WriteLine("!!!!");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Replaces the temp database with sFileName and shows the data in the current view window.
        /// Returns -1 when sFileName is missing or the copy fails; then nothing is reloaded.
        /// </summary>
        public int CopyDb(String sFileName)
        {

            try
            {
                Console.WriteLine("copy db");
                if (!System.IO.File.Exists(sFileName))
                {
                    return -1;
                }

                //字符串创建DB        
                Console.WriteLine("copy:" + sFileName + "-" + System.IO.Path.GetTempPath() + "\\lanvariaTemp\\" + _sGuid + ".sqlite");
                string filePath = System.IO.Path.GetTempPath() + "\\lanvariaTemp\\" + _sGuid + ".sqlite";
                if (System.IO.File.Exists(filePath))
                {
                    // The old temp file is deleted first, because File.Copy without overwrite
                    // fails on an existing target.
                    System.IO.File.Delete(filePath);
                }
                System.IO.File.Copy(sFileName, System.IO.Path.GetTempPath() + "\\lanvariaTemp\\" + _sGuid + ".sqlite");

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine("errrrr:" + sFileName + "-" + System.IO.Path.GetTempPath() + "\\lanvariaTemp\\" + _sGuid + ".sqlite");
                return -1;
            }
            // LoadDataFromDb returns without reading while following is on, so following is
            // switched off first.
            _bAutoScroll = false;
            this.LoadDataFromDb();
            return 0;
        }
        /// <summary>
        /// Reads sFileName as an SQLite database, not as XML. It empties the series list, rejects a
        /// missing or empty file with -1, then reads settings and series through LoadInfoFromDb. No
        /// samples are loaded and no view is rebuilt; callers run ChangeView or CopyDb for that.
        /// </summary>
        public int LoadDataFromXml(String sFileName)
        {

            Console.WriteLine("LoadDataFromXml");
            _info.ListSeries.Clear();
            FileInfo fi = new System.IO.FileInfo(sFileName);
            if (fi.Exists)
            {
                long size = fi.Length;
                if (size == 0)
                {
                    return -1;
                }
                Console.WriteLine(string.Format("File size: {0} bytes", size));
            }
            else
            {
                return -1;
            }


            return LoadInfoFromDb(sFileName,ref _info);
        }

        public bool IsEmptyData()
        {
            // True with no series or no samples in memory; samples that exist only in the database
            // do not count.
            if (_info.ListSeries.Count == 0) return true;
            if (_nextPointIndex == 0) return true;
            return false;
        }

        /// <summary>
        /// Appends statistics to listData. First come the minimum, the maximum and the population
        /// standard deviation of the sampling intervals in memory; then, from the database, COUNT,
        /// MIN, AVG, SUM and MAX of Timestamp, followed by the same five for each Value column. A
        /// query whose read throws adds nothing, so every later entry moves up one place; without a
        /// database name only the first three are added.
        /// </summary>
        public void GetyStaticsInfo(ref List<double> listData)
        {
            List<string> listSql = new List<string>();
            listSql.Add("SELECT COUNT(timestamp) FROM TestTable;");
            listSql.Add("SELECT MIN(timestamp) FROM TestTable;");
            listSql.Add("SELECT AVG(timestamp) FROM TestTable;");
            listSql.Add("SELECT SUM(timestamp) FROM TestTable;");
            listSql.Add("SELECT MAX(timestamp) FROM TestTable;");
            for (int i = 0; i < _info.ListSeries.Count; i++)
            {
                listSql.Add("SELECT COUNT(Value" + i + ") FROM TestTable;");
                listSql.Add("SELECT MIN(Value" + i + ") FROM TestTable;");
                listSql.Add("SELECT AVG(Value" + i + ") FROM TestTable;");
                listSql.Add("SELECT SUM(Value" + i + ") FROM TestTable;");
                listSql.Add("SELECT MAX(Value" + i + ") FROM TestTable;");
            }

            double dAve = 0, dSum = 0,  dMax = 0, dMin = 100000000, dPrevTime = 0,dTemp=0, dDev=0;
            // The differences telescope: dSum ends as _times[n-1], because the first interval is
            // measured from 0, so dAve is the last time divided by the count. For times 10, 30 and
            // 60 the intervals are 10, 20 and 30 and dAve is 20.
            for (int i = 0; i < _nextPointIndex; i++)
            {
                dSum += _times[i] - (i > 0 ? _times[i - 1] : dPrevTime);
            }
            if (_nextPointIndex != 0)
            {
                dAve = dSum / _nextPointIndex;
            }
            // The intervals again: max 30, min 10, squared deviations 100 + 0 + 100 = 200,
            // standard deviation sqrt(200 / 3), about 8.16, all in ticks. Zero intervals do not
            // count for the minimum, and with no non-zero interval the minimum keeps its start
            // value 100000000.
            for (int i = 0; i < _nextPointIndex; i++)
            {
                double tmp = _times[i] - dPrevTime;
                dPrevTime = _times[i];

                dTemp += tmp;
                dMax = Math.Max(dMax, tmp);
                if (tmp != 0)
                {
                    dMin = Math.Min(dMin, tmp);
                }
                dDev += Math.Pow(tmp - dAve,2);
            }

            double dStandDev = 0;
            if (_nextPointIndex != 0)
            {
                dStandDev = Math.Sqrt(dDev / _nextPointIndex);
            }
            listData.Add(dMin);
            listData.Add(dMax);
            listData.Add(dStandDev);



            try
            {
                lock (_syncDb)
                {
                    if (_sGuid == String.Empty)
                    {
                        return;
                    }
                    string filePath = System.IO.Path.GetTempPath() + "\\lanvariaTemp\\" + _sGuid + ".sqlite";

                    //连接字符串
                    string connectionString = "Data Source=" + filePath + ";Version=3;";

                    DateTime time1 = DateTime.Now;
                    using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                    {
                        conn.Open();
                        DbTransaction transaction;
                        using (SQLiteCommand command = new SQLiteCommand("PRAGMA synchronous = OFF;", conn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // 开始事务
                        transaction = conn.BeginTransaction();
                        // All queries share one connection and one transaction while _syncDb is
                        // held, so the save thread cannot insert rows between them.
                        for (int i = 0; i < listSql.Count; i++)
                        {
                            using (SQLiteCommand cmd = new SQLiteCommand(listSql[i], conn))
                            {
                                // 执行SQL查询
                                try
                                {
                                    using SQLiteDataReader reader = cmd.ExecuteReader();
                                    while (reader.Read())
                                    {
                                        Console.WriteLine("statics:" + reader.GetFloat(0));
                                        listData.Add(reader.GetDouble(0));
                                    }
                                    reader.Close();
                                }
                                catch (Exception ex)
                                {

                                }
                            }
                        }
                        // 提交事务
                        transaction.Commit();
                        conn.Close();
                    }

                    DateTime time2 = DateTime.Now;

                    TimeSpan time3 = time2.Subtract(time1);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("static:" + ex.Message);
            }
        }
        /// <summary>
        /// listData[0] holds all in-memory times joined with commas. listData[i + 1] holds the last
        /// 1000 samples, at most, of _listV[i], for each series of _info; arrays of series that a
        /// ReShowChart dropped are left out.
        /// </summary>
        public void GetStatistics(ref List<string> listData)
        {
            // 统计时间序列
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();
            string strTime = string.Empty;
            // Times go out in ticks, formatted with the default ToString of the current culture.
            for (int i = 0; i < _nextPointIndex; ++i)
            {
                if (strTime != string.Empty)
                {
                    strTime += ",";
                }
                strTime += _times[i].ToString();
            }
            listData.Add(strTime);
            // 统计值
            for (int i = 0; i < _info.ListSeries.Count; i++)
            {
                listData.Add(string.Empty);
            }
            for (int i = 0; i < _info.ListSeries.Count; i++)
            {
                // The start index is _nextPointIndex - 1000 once more than 1000 samples are held;
                // with 1500 samples it takes indices 500 to 1499.
                for (int j = _nextPointIndex > 1000 ? _nextPointIndex - 1000 : 0; j < _nextPointIndex; ++j)
                {
                    
                    if (listData[i+1] != string.Empty)
                    {
                        listData[i + 1] += ",";
                    }
                    listData[i + 1] += _listV[i][j].ToString();
                }
            }
            stopwatch.Stop();
            Console.WriteLine("耗时: " + stopwatch.Elapsed);


        }

        /// <summary>
        /// Sizes the control and lays out the charts for the current mode. In single mode
        /// formsPlot1 fills the control, the added charts are hidden and formsPlot1 shows each
        /// series whose Show is set. In multi mode the chart of each shown series is stacked from
        /// the top with height / nSize, nSize being the number of shown series capped at 3, and the
        /// control becomes 6 × height tall once 3 or more are shown.
        /// </summary>
        public void ChangeSize(int height, int width)
        {
            try
            {
                this.Height = height;
                this.Width = width;

                if (_bSingleMode)
                {
                    formsPlot1.Height = this.Height;
                    formsPlot1.Width = this.Width;
                    formsPlot1.Left = this.Left;
                    
                    _listFormPlots[0].Show();

                    for (int i = 1; i < _listFormPlots.Count; i++)
                    {
                        _listFormPlots[i].Hide();
                    }
                    // Series 0 is left as it is; Start and ChangeView set its visibility.
                    for (int i = 1; i < _listSignalPlot.Count; i++)
                    {
                        if (i >= _info.ListSeries.Count) break;

                        _listSignalPlot[i].IsVisible =_info.ListSeries[i].Show;
                    }
                }
                else
                {
                    int nTop = 0;
                    int nSize = 3;
                    int nShown = 0;
                    for (int i = 0; i < _info.ListSeries.Count; ++i)
                    {
                        if (_info.ListSeries[i].Show)
                        {
                            nShown++;
                        }
                    }
                    // Example with height 600: two shown series give two charts of 300 px at tops
                    // 0 and 300; five give five charts of 200 px at tops 0 to 800 in a control
                    // 3600 px tall. With none shown nSize becomes 0, but no chart reaches the
                    // division.
                    if (nShown < nSize)
                    {
                        nSize = nShown;
                    }
                    else
                    {
                        this.Height = 6 * height;
                    }
                    // formsPlot1 then carries series 0 only.
                    for (int i = 1; i < _listSignalPlot.Count; i++)
                    {
                        _listSignalPlot[i].IsVisible =false;
                    }
                    for (int i = 0; i < _info.ListSeries.Count; i++)
                    {
                        if (i < _listFormPlots.Count)
                        {
                            // Hidden charts take no space, so the shown ones close up below each
                            // other.
                            if (!_info.ListSeries[i].Show)
                            {
                                _listFormPlots[i].Hide();
                            }
                            else
                            {
                                _listFormPlots[i].Top = nTop;
                                _listFormPlots[i].Left = this.Left;
                                nTop += height / nSize;
                                Console.WriteLine("1 this._listFormPlots[i].Height = height / nSize" + i + " size:" + nSize + " this._listFormPlots.Count:" + this._listFormPlots.Count);
                                try
                                {
                                    _listFormPlots[i].Height = height / nSize;
                                }
                                catch (Exception ex)
                                {
                                    Console.WriteLine(ex.Message);
                                }
                                Console.WriteLine("2 this._listFormPlots[i].Height = height / nSize");
                                _listFormPlots[i].Width = this.Width;
                                _listFormPlots[i].Show();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(" public void ChangeSize(int height, int width):" +ex.Message);
            }
            // The repaint also follows a caught exception.
            this.Refresh();
        }

        /// <summary>
        /// Brings signals and charts in line with _info. For each series it creates whatever is
        /// missing, then sets the title, color and visibility; signals past the series count are
        /// hidden and emptied, and every chart is refreshed.
        /// </summary>
        public void ChangeView()
        {
            Console.WriteLine("this._info size is " + this._info.ListSeries.Count);
            Stopwatch stopwatch = new Stopwatch();

            stopwatch.Start();

            for(int i = 0; i < this._info.ListSeries.Count; i++)
            {
                Console.WriteLine("ChangeView:" + this._info.ListSeries[i].Name);
                // AddSeries runs before AddFormPlot in the same pass, so the last array in _listV
                // is series i's when the new chart's signal is bound to it below; that pairing
                // holds as long as the two are always called together.
                if (i + 1 > this._listSignalPlot.Count)
                {
                    this.AddSeries(0, false);
                }
                Console.WriteLine("this._times[0]:" + this._times[0]);
                if (i + 1 > this._listFormPlots.Count)
                {
                    this.AddFormPlot();
                    // Chart 0 is formsPlot1, which already has its signals; charts from 1 on get a
                    // signal on their series' array and a WCLPlot for tooltips.
                    if (i != 0 && this._listFormPlots.Count > i)
                    {
                        Console.WriteLine("add:"  + i + " listV" + (_listV.Count-1));
                        this._listSignalPlotMulti.Add(this._listFormPlots[i].Plot.AddSignalXY(this._times, this._listV[_listV.Count - 1]));
                        WCLPlot tmp = new WCLPlot();
                        tmp.formsPlot1 = this._listFormPlots[i];
                        tmp.plotxy = _listSignalPlotMulti[_listSignalPlotMulti.Count - 1];
                        tmp.nTop = this.formsPlot1.Top;
                        if (i < this._listFormPlots.Count)
                        {
                            tmp.sName = this._info.ListSeries[i].Name;
                        }
                        tmp.label1 = this.label1;
                        _listWplot.Add(tmp);
                        // The WCLPlot's own handler serves mouse moves on this chart.
                        this._listFormPlots[i].MouseMove += tmp.FormsPlot_MouseMove;

                        double[] xs = new double[] { -TimeSpan.FromDays(100).Ticks };
                        double[] ys = new double[] { 0 };
                        // The same far-left white point as in the constructor.
                        this._listFormPlots[i].Plot.AddSignalXY(xs, ys, Color.White);

                        int nRIndex = 0;
                        if (nRIndex < 0)
                        {
                            nRIndex = 0;
                        }
                        _listSignalPlotMulti[_listSignalPlotMulti.Count - 1].MaxRenderIndex = nRIndex;
                        _listSignalPlotMulti[_listSignalPlotMulti.Count - 1].IsVisible = false;
                    }

                }
                if (i < this._listFormPlots.Count)
                {
                    String sTemp = this._info.ListSeries[i].Name;
                    if (i == 0 && this._bSingleMode)
                    {
                        sTemp = String.Empty;
                    }
                    // _listWplot[i - 1] belongs to chart i, so its tooltip name follows the title.
                    if (this._listWplot.Count >= i && i >=1)
                    {
                        this._listWplot[i-1].sName = sTemp;
                    }
                    Console.WriteLine("sname----:" + sTemp);
                    this._listFormPlots[i].Plot.Title(sTemp + _sTitleSuffix);
                }
                // formsPlot1 gets the Show setting of every series even in multi mode; ChangeSize
                // hides series 1 and later there again.
                this._listSignalPlot[i].IsVisible = this._info.ListSeries[i].Show;

                Color tmpColor = Color.Black;
                // DrawColor codes 0 to 5 pick black, blue, green, red, gray and yellow; any other
                // code stays black.
                switch (this._info.ListSeries[i].DrawColor)
                {
                    case 0:
                        tmpColor = Color.Black;
                        break;
                    case 1:
                        tmpColor = Color.Blue;
                        break;
                    case 2:
                        tmpColor = Color.Green;
                        break;
                    case 3:
                        tmpColor = Color.Red;
                        break;
                    case 4:
                        tmpColor = Color.Gray;
                        break;
                    case 5:
                        tmpColor = Color.Yellow;
                        break;
                    default:
                        break;
                }

                _listSignalPlot[i].Color = tmpColor;
                if (i != 0)
                {
                    Console.WriteLine("set:" + i + " _listSignalPlotMulti" + _listSignalPlotMulti.Count);
                    // The signal of chart i sits at _listSignalPlotMulti[i - 1]; it gets the same
                    // color and Show setting as on formsPlot1.
                    if (_listSignalPlotMulti.Count > i - 1 && _info.ListSeries.Count > i)
                    {
                        this._listSignalPlotMulti[i - 1].IsVisible = this._info.ListSeries[i].Show;
                        _listSignalPlotMulti[i - 1].Color = tmpColor;
                    }
                }
            }
            // After ReShowChart with fewer series, the leftover signals are hidden and limited to
            // render index 0.
            for (int i = this._info.ListSeries.Count; i < this._listSignalPlot.Count; i++)
            {
                this._listSignalPlot[i].MaxRenderIndex = 0;
                this._listSignalPlot[i].IsVisible = false;
            }
            stopwatch.Stop();
            Console.WriteLine("Change View耗时: " + stopwatch.ElapsedMilliseconds);
            Console.WriteLine("change view ");

            Stopwatch stopwatch2 = new Stopwatch();

            stopwatch2.Stop();
            Console.WriteLine("Change View耗时: " + stopwatch2.ElapsedMilliseconds);
            Console.WriteLine("change view ");

            for (int i = 0; i < _listFormPlots.Count; ++i)
            {
                _listFormPlots[i].Refresh();
            }
        }

        /// <summary>
        /// Lays out and retitles again for the current mode.
        /// </summary>
        public void SwitchChannel()
        {
            SwitchChannel(this._bSingleMode);
        }

        /// <summary>
        /// Switches between single and multi mode, lays out again and retitles. The colon after the
        /// series name appears only while a suffix is set, that is while recording.
        /// </summary>
        public void SwitchChannel(bool bSingle)
        {
            Console.WriteLine("switch channel:" + bSingle);
            this._bSingleMode = bSingle;
            ChangeSize(this.Height, this.Width);
            for (int i = 0; i < this._info.ListSeries.Count; i++)
            {
                if (i < this._listFormPlots.Count)
                {
                    String sTemp = this._info.ListSeries[i].Name;
                    if (this._sTitleSuffix != String.Empty)
                    {
                        sTemp += ":";
                    }
                    if (i == 0 && this._bSingleMode)
                    {
                        sTemp = String.Empty;
                    }
                    this._listFormPlots[i].Plot.Title(sTemp + this._sTitleSuffix);

                    this._listFormPlots[i].Refresh();
                }
            }
        }

        /// <summary>
        /// Starts the heartbeat thread unless it already runs; the flag keeps a second call from
        /// starting the same Thread twice.
        /// </summary>
        public void Start0()
        {
            Console.WriteLine("start0:" + this._bSendHeartBeat);
            if (this._bSendHeartBeat == false)
            {
                this._bSendHeartBeat = true;

                if (this._generatingThread == null)
                {
                    this._generatingThread = new Thread(GeneratingLoop);
                }
                Console.WriteLine("1");

                this._generatingThread.Start();
                Console.WriteLine("2");
            }
        }

        /// <summary>
        /// Stops the timer, resets the trigger time and ends the heartbeat. Join waits for the pass
        /// in progress, at most one heartBeat call and one 100 ms sleep.
        /// </summary>
        public void Stop0()
        {
            synchronousTimer.Enabled = false;
            this._nRecordTime = UInt64.MaxValue;
            _bSendHeartBeat = false;

            if (_generatingThread != null)
            {
                _generatingThread.Join();
                Console.WriteLine(" this._generatingThread.Join()");
            }
            _generatingThread = null;
        }

        /// <summary>
        /// New threads are made only when Stop1 has dropped the old ones. Calling this twice
        /// without Stop1 would start a started Thread, which throws ThreadStateException; Start
        /// avoids that by calling Stop first.
        /// </summary>
        public void Start1()
        {

            if (_bufferThread == null)
                _bufferThread = new Thread(BufferLoop);

            if (_dataSaveThread == null)
                _dataSaveThread = new Thread(DataSaveLoop);

            // The flag is set before the threads start, so each loop runs at least one pass.
            _generatingEnabled = true;
            _bufferThread.Start();
            _dataSaveThread.Start();
        }

        /// <summary>
        /// Both loops see the cleared flag at their next test; each Join waits for the pass in
        /// progress, including a database write.
        /// </summary>
        public void Stop1()
        {
            _generatingEnabled = false;

            if (_bufferThread != null)
                _bufferThread.Join();
            _bufferThread = null;

            if (_dataSaveThread != null)
            {
                _dataSaveThread.Join();
                Console.WriteLine("stop:" + this._generatingEnabled);
            }
            _dataSaveThread = null;

        }
        public void GeneratingLoop()
        {

            do
            {
                // Sends a heartbeat with the database name every 100 ms; the do-while sends at
                // least one even when a stop has already begun.
                PlcBridge.ManageWrapper.heartBeat(this._sGuid);
                Thread.Sleep(100);
            } while (_bSendHeartBeat);
            Console.WriteLine("GeneratingLoop break");

        }

        /// <summary>
        /// Stops recording, saves what is queued and ends the heartbeat before the window handle
        /// goes, so none of the three threads outlives the control.
        /// </summary>
        protected override void OnHandleDestroyed(EventArgs e)
        {
            Console.WriteLine("close");
            this.Stop();
            this.Stop0();
            base.OnHandleDestroyed(e);
        }

        public void SaveDbData()
        {

        }
        /// <summary>
        /// Body of the save thread. Each pass moves _bufferData into tmpBufferData, inserts it in
        /// one transaction under _syncDb, empties it and sleeps 10 ms. If the write throws, the
        /// rows stay in tmpBufferData and are tried again with the next batch, without the pause;
        /// the series count used for the inserts is read once when the thread starts.
        /// </summary>
        public void DataSaveLoop()
        {
            List<SimpleDataPoint> tmpBufferData = new();
            int nSeriesCount = this._info.ListSeries.Count;

            while (this._generatingEnabled)
            {
                List<SimpleDataPoint> tmpData = new();
                lock (_syncData)
                {
                    tmpData.AddRange(this._bufferData);
                    this._bufferData.Clear();
                }
                // Rows whose insert failed on an earlier pass are still here, ahead of the new
                // ones.
                tmpBufferData.AddRange(tmpData);

                DateTime time1 = DateTime.Now;
                //插入数据
                if (_sGuid != String.Empty)
                {


                    try
                    {
                        lock (_syncDb)
                        {
                            string filePath = System.IO.Path.GetTempPath() + "\\lanvariaTemp\\" + _sGuid + ".sqlite";

                            //连接字符串
                            string connectionString = "Data Source=" + filePath + ";Version=3;";
                            using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                            {
                                conn.Open();
                                DbTransaction transaction;
                                using (SQLiteCommand command = new SQLiteCommand("PRAGMA synchronous = OFF;", conn))
                                {
                                    command.ExecuteNonQuery();
                                }
                                // 开始事务
                                transaction = conn.BeginTransaction();
                                // 批量插入数据到表格                        
                                for (int i = 0; i < tmpBufferData.Count; i++)
                                {
                                    // SQL插入语句
                                    string insertQuery = "INSERT OR IGNORE INTO TestTable (Timestamp,";
                                    string valuesClause = " VALUES(@timestamp,";
                                    for (int j = 0; j < nSeriesCount; j++)
                                    {
                                        insertQuery += (" Value" + j + ",");
                                        valuesClause += (" @value" + j + ",");
                                    }
                                    insertQuery += " Level)";
                                    valuesClause += (" @Level)");
                                    // A stop request in the middle of a batch hands the unwritten
                                    // rest back to the front of _bufferData, ahead of samples
                                    // queued since, and the commit below keeps what is already
                                    // inserted.
                                    if (!this._generatingEnabled)
                                    {
                                        lock (_syncData) _bufferData.InsertRange(0, tmpBufferData.GetRange(i, tmpBufferData.Count - i)); // Stop writes the rest
                                        break;
                                    }
                                    using (SQLiteCommand cmd = new SQLiteCommand(insertQuery + valuesClause, conn))
                                    {
                                        if (tmpBufferData[i].ListValues.Count <= 0) continue;
                                        cmd.Parameters.AddWithValue("@TestTable", i % 2);
                                        // The timestamp is stored ×10 like the plot arrays, so
                                        // database ranges and axis limits compare directly.
                                        // Timestamp is the primary key, so a sample with a
                                        // repeated time is left out and the first one kept.
                                        cmd.Parameters.AddWithValue("@timestamp", tmpBufferData[i].Time * 10);
                                        for (int j = 0; j < nSeriesCount; j++)
                                        {
                                            if (j < tmpBufferData[i].ListValues.Count)
                                            {
                                                cmd.Parameters.AddWithValue("@value" + j, tmpBufferData[i].ListValues[j]);
                                            }
                                        }
                                        // Level alternates by position in the batch, as in Stop.
                                        cmd.Parameters.AddWithValue("@Level", i % 2);
                                        // 执行SQL插入命令
                                        cmd.ExecuteNonQuery();
                                    }
                                }
                                // 提交事务
                                transaction.Commit();
                                conn.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                        continue;
                    }

                    DateTime time2 = DateTime.Now;

                    TimeSpan time3 = time2.Subtract(time1);
                    // Emptied only after a successful commit.
                    tmpBufferData.Clear();
                    
                    // A stop seen after the commit ends the loop without the 10 ms sleep.
                    if (!this._generatingEnabled)
                    {
                        break;
                    }
                    Thread.Sleep(10);
                }
            }
        }

        /// <summary>
        /// Polls getTraceData once, draws a trigger line when the trigger time changes, decodes
        /// each returned sample and queues it for both the database and the drawing timer. Each
        /// inner list holds the raw time at index 0 and one raw 64-bit value per series from index
        /// 1. Returns -1 when the PLC gave no samples and 0 otherwise; an exception while decoding
        /// ends the batch silently, keeping the samples queued before it.
        /// </summary>
        public unsafe int GetValueData()
        {

            List<List<long>> listData = new List<List<long>>();

            long recordTime = 0;
            PlcBridge.ManageWrapper.getTraceData(this._sTitle,ref listData,ref recordTime);
            // A recordTime of -1 casts to UInt64.MaxValue, the value that means no trigger.
            UInt64 triggerTime = (UInt64)recordTime;
            if (triggerTime != UInt64.MaxValue)
            {
                // A line is drawn only when the trigger time changes, so repeated polls of the
                // same trigger add one line per chart, not one per poll.
                if (this._nRecordTime != triggerTime)
                {
                    this._nRecordTime = triggerTime;

                    for (int i = 0; i < this._listVlines.Count; i++)
                    {

                        if (i < this._listFormPlots.Count)
                        {
                            // One 5 px line per chart, kept in _listVlines so that ClearData can
                            // remove it again. The charts belong to the UI thread, so the buffer
                            // thread hands the line over to it.
                            int n = i;
                            Action addLine = () => this._listVlines[n].Add(this._listFormPlots[n].Plot.AddVerticalLine(triggerTime * 10, System.Drawing.Color.DarkSeaGreen, 5, ScottPlot.LineStyle.Solid));
                            if (this.InvokeRequired) this.BeginInvoke(addLine); else addLine();

                        }
                    }
                }

            }
            // Without samples nothing is queued, though a trigger line may already have been added
            // above.
            if (listData.Count == 0)
            {
                return -1;
            }
            try
            {
                for (int i = 0; i < listData.Count; ++i)
                {
                    // 应为第1 ~ n列，因为第0列为时间
                    List<double> list = new List<double>();
                    for (int j = 1; j < listData[i].Count; j++)
                    {                       
                        // By default the signed raw value becomes a double, exact up to 2^53 in
                        // magnitude; the type branches below replace it.
                        double data = listData[i][j];
                        Int64 rawValue = listData[i][j];
                        if (j - 1 >= 0 && j-1<this._info.ListSeries.Count)
                        {
                            if (this._info.ListSeries[j - 1].DataType == 0)
                            {
                                // Type 0 keeps the lowest bit: 6 gives 0 and 7 gives 1, while a
                                // negative odd value gives -1 because the C# % operator keeps the
                                // sign.
                                data = rawValue % 2;
                            }
                            else if (this._info.ListSeries[j - 1].DataType == (int)EnumDataType.enumDtUInt64)
                            {
                                UInt64 ulongVal;
                                UInt64* pToUInt64 = &ulongVal;
                                // The same 64 bits read as unsigned, so a raw -1 becomes
                                // 18446744073709551615.
                                Buffer.MemoryCopy(&rawValue, pToUInt64, sizeof(Int64), sizeof(UInt64));
                                data = ulongVal;
                            }
                            else if (this._info.ListSeries[j - 1].DataType == (int)EnumDataType.enumDtReal)
                            {
                                float floatVal;
                                float* pToFloat = &floatVal;
                                // Only the first 4 bytes in memory are read as a float; on a
                                // little-endian machine those are the low 32 bits of rawValue.
                                Buffer.MemoryCopy(&rawValue, pToFloat, sizeof(float), sizeof(float));
                                data = floatVal;
                            }
                            else if (this._info.ListSeries[j - 1].DataType == (int)EnumDataType.enumDtLReal)
                            {

                                double doubleVal;
                                double* pToDouble = &doubleVal;
                                // All 8 bytes are read as a double.
                                Buffer.MemoryCopy(&rawValue, pToDouble, sizeof(Int64), sizeof(double));
                                data = doubleVal;
                            }
                        }
                        
                        // Magnitudes of 1e306 or more are clamped to ±1e306, and non-zero
                        // magnitudes up to 1e-306 become 0; GetNewValue applies the same rule to
                        // values read from the database.
                        if (data.CompareTo(1e306) >= 0)
                        {
                            data = 1e306;
                        }
                        else if (data.CompareTo(-1e306) <= 0)
                        {
                            data = -1e306;
                        }
                        else if ((data.CompareTo(1e-306) <= 0 && data.CompareTo(0d) > 0)
                              || (data.CompareTo(-1e-306) >= 0 && data.CompareTo(0d) < 0))
                        {
                            data = 0d;
                        }
                        else if (double.IsNaN(data) || double.IsInfinity(data) || double.IsNegativeInfinity(data) || double.IsPositiveInfinity(data))
                        {
                            data = 0d;
                        }
                        list.Add(data);
                    }
                    // Empty entries carry no time and are skipped.
                    if (listData[i].Count >  0)
                    {
                        lock (_syncData)
                        {
                            // Queued for DataSaveLoop, or for Stop when recording ends.
                            _bufferData.Add(new SimpleDataPoint(listData[i][0], list));
                        }

                        lock (_sync)
                        {
                            // While the timer does not drain the queue, it keeps at most
                            // _times.Length + 1 samples and drops the oldest first.
                            if (_buffer.Count > this._times.Length)
                            {
                                _buffer.RemoveAt(0);
                            }
                            // Raw time of the newest sample, read by AutoScroll.
                            _dLastTime = listData[i][0];
                            _buffer.Add(new SimpleDataPoint(listData[i][0], list));
                        }
                    }
                }
            }
            catch
            {

            }
            return 0;
        }

        /// <summary>
        /// The same clamping as in GetValueData, applied by both reloads to each value read from
        /// the database.
        /// </summary>
        public void GetNewValue(ref double value)
        {
            if (value.CompareTo(1e306) >= 0)
            {
                value = 1e306;
            }
            else if (value.CompareTo(-1e306) <= 0)
            {
                value = -1e306;
            }
            else if ((value.CompareTo(1e-306) <= 0 && value.CompareTo(0d) > 0)
                  || (value.CompareTo(-1e-306) >= 0 && value.CompareTo(0d) < 0))
            {
                value = 0d;
            }
            else if (double.IsNaN(value) || double.IsInfinity(value) || double.IsNegativeInfinity(value) || double.IsPositiveInfinity(value))
            {
                value = 0d;
            }
        }

        public void BufferLoop()
        {
            while (_generatingEnabled)
            {

                // A poll without samples is simply followed by the next one after the pause.
                this.GetValueData();
                if (!this._generatingEnabled) break;

                // The test above skips this sleep once a stop has been requested.
                Thread.Sleep(10);
            }
        }



        
        public void Chart_AxisVisualRangeChanged(object sender, DevExpress.XtraCharts.AxisRangeChangedEventArgs e)
        {
        }


        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
        }


        private void FormsPlot1_test1(object sender, DragEventArgs e)
        {
            Console.WriteLine("FormsPlot1_test1");
        }
        /// <summary>
        /// Refills the in-memory arrays from the database for formsPlot1's current window and
        /// redraws every chart with a fitted y range. It reads nothing while following is on, or
        /// when the samples in memory already span the window. Up to _times.Length rows strictly
        /// inside the window are copied from index 0, and _nextPointIndex and every render index
        /// follow the row count; with no rows found, the arrays stay as they were.
        /// </summary>
        public void LoadDataFromDb()
        {

            if (this._sGuid == String.Empty)
            {
                return;
            }

            // formsPlot1's window decides the range for all charts.
            double dRightValue = this.formsPlot1.Plot.GetAxisLimits().XMax;
            double dLeftValue = this.formsPlot1.Plot.GetAxisLimits().XMin;
            String sFilePrefix = System.IO.Path.GetTempPath() + "\\lanvariaTemp\\";

            //字符串创建DB        
            string filePath = sFilePrefix + this._sGuid + ".sqlite";



            //连接字符串
            string connectionString = "Data Source=" + filePath + ";Version=3;";

            // 执行SQL查询            
            DataTable table = new DataTable();
            // 或者右侧在边界，左侧也在边界
            if (this._bAutoScroll || this._times[0] < dLeftValue && this._nextPointIndex > 1 && this._times[this._nextPointIndex-1] > dRightValue)
            {
                // && binds tighter than ||, so the read is skipped when following is on, or when
                // the first time lies left of the window, more than one sample is held and the
                // last time lies right of it.
                return;
            }

            
            // One list per _listV array, including arrays past the current series count, which
            // then get fewer values or none.
            List<double> listTime = new List<double>();
            List<List<double>> listData = new List<List<double>>();
            for (int i = 0; i < this._listV.Count; i++)
            {
                listData.Add(new List<double>());
            }
            try
            {
                lock (_syncDb)
                {

                    DateTime time1 = DateTime.Now;
                    using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                    {
                        conn.Open();
                        DbTransaction transaction;
                        using (SQLiteCommand command = new SQLiteCommand("PRAGMA synchronous = OFF;", conn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // 开始事务
                        transaction = conn.BeginTransaction();
                        // Both bounds are exclusive, and the right bound is pulled in by 1000
                        // ticks, the margin the timer and AutoScroll leave past the newest sample;
                        // the LIMIT caps the rows at the 600000 array slots.
                        string sql = "SELECT * FROM TestTable WHERE Timestamp > @left AND   Timestamp < @right";
                        if (dRightValue - dLeftValue > TimeSpan.FromSeconds(10).Ticks)
                        {
                            sql += " LIMIT " + this._times.Length;
                        }
                        else
                        {
                            sql += " LIMIT " + this._times.Length;
                        }
                        Console.WriteLine(sql);
                        using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                        {
                            cmd.Parameters.AddWithValue("@left", dLeftValue);
                            cmd.Parameters.AddWithValue("@right", dRightValue - 1000.0);
                            // 执行SQL查询
                            try
                            {
                                SQLiteDataReader reader = cmd.ExecuteReader();
                                int i = 0;
                                while (reader.Read())
                                {
                                    double t = reader.GetDouble(0);
                                    if (t == 0 || t < dLeftValue)
                                    {
                                        Console.WriteLine("get info : " + t + "  " + dLeftValue);
                                    }
                                    listTime.Add(reader.GetDouble(0));
                                    for (int j = 0; j < listData.Count; ++j)
                                    {
                                        // The last column is Level, so values stop one column
                                        // before FieldCount.
                                        if (j + 1 >= reader.FieldCount - 1)
                                        {
                                            break;
                                        }
                                        double val = reader.GetDouble(j + 1);
                                        GetNewValue(ref val);
                                        listData[j].Add(val);
                                    }
                                    i++;
                                }
                                reader.Close();
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        // 提交事务
                        transaction.Commit();
                        conn.Close();
                    }
                    int nCount = listTime.Count;
                    DateTime time2 = DateTime.Now;
                    TimeSpan time3 = time2.Subtract(time1);
                    if (listTime.Count > 0)
                    {
                        // 复制
                        double[] T = listTime.ToArray();

                        List<double[]> tmpListV = new List<double[]>();
                        for (int i = 0; i < this._listV.Count; i++)
                        {
                            tmpListV.Add(listData[i].ToArray());
                        }
                        // Rows are copied over the start of the arrays; older contents past the
                        // new count remain, but beyond the render index.
                        Array.Copy(T, _times, T.Length);
                        
                        Console.WriteLine("time is " + T[0]);
                        for (int i = 0; i < this._listV.Count; i++)
                        {
                            Array.Copy(tmpListV[i], this._listV[i], tmpListV[i].Length);
                            // With 5000 rows, _nextPointIndex becomes 5000 and each signal draws
                            // indices 0 to 4999.
                            this._nextPointIndex = nCount;
                            int nIndex = this._nextPointIndex - 1;
                            if (nIndex < 0)
                            {
                                nIndex = 0;
                            }
                            this._listSignalPlot[i].MaxRenderIndex = nIndex;
                        }
                        for (int i = 0; i < this._listSignalPlotMulti.Count; i++)
                        {
                            int nIndex = this._nextPointIndex - 1;
                            if (nIndex < 0)
                            {
                                nIndex = 0;
                            }
                            this._listSignalPlotMulti[i].MaxRenderIndex = nIndex;
                        }
                    }

                    DateTime time4 = DateTime.Now;
                    TimeSpan time5 = time4.Subtract(time2);
                }
            }
            catch (Exception ex)
            {
                // A failure ends the method without refreshing the charts.
                return;
            }
            try
            {
                for (int i = 0; i < this._listFormPlots.Count; i++)
                {
                    // Y is refitted on every chart, since LockVerticalAxis leaves the y range to
                    // the code.
                    this._listFormPlots[i].Plot.AxisAutoY();
                    this._listFormPlots[i].Refresh();
                }
            }
            catch
            {

            }

            return;
        }
        /// <summary>
        /// Mouse-up and wheel handler that reloads like LoadDataFromDb, always for formsPlot1's
        /// window whichever chart raised the event. It first checks that the file exists, uses
        /// inclusive bounds that reach 10000 ticks past the right edge, and still refreshes the
        /// charts after a failure.
        /// </summary>
        private void ReloadViewFromDb(object sender, EventArgs e)
        {
            // Code which will run after the scroll. Eg. Loading data, and refreshing plot
            double dRightValue = this.formsPlot1.Plot.GetAxisLimits().XMax;
            double dLeftValue = this.formsPlot1.Plot.GetAxisLimits().XMin;

            if (this._sGuid == String.Empty)
            {
                return;
            }
            if (!System.IO.File.Exists(System.IO.Path.GetTempPath() + "\\lanvariaTemp\\" + this._sGuid + ".sqlite"))
            {
                return;
            }

            //字符串创建DB        
            string filePath = System.IO.Path.GetTempPath() + "\\lanvariaTemp\\" + _sGuid + ".sqlite";



            //连接字符串
            string connectionString = "Data Source=" + filePath + ";Version=3;";

            // 执行SQL查询            
            DataTable table = new DataTable();
            // 或者右侧在边界，左侧也在边界
            if (this._bAutoScroll || this._times[0] < dLeftValue && this._nextPointIndex > 1 && this._times[this._nextPointIndex - 1] > dRightValue)
            {
                // The same skip test as in LoadDataFromDb: following is on, or memory already
                // spans the whole window.
                return;
            }

            List<double> listTime = new List<double>();
            List<List<double>> listData = new List<List<double>>();
            for (int i = 0; i < this._listV.Count; i++)
            {
                listData.Add(new List<double>());
            }
            try
            {
                lock (_syncDb)
                {

                    DateTime time1 = DateTime.Now;
                    using (SQLiteConnection conn = new SQLiteConnection(connectionString))
                    {
                        conn.Open();
                        DbTransaction transaction;
                        using (SQLiteCommand command = new SQLiteCommand("PRAGMA synchronous = OFF;", conn))
                        {
                            command.ExecuteNonQuery();
                        }
                        // 开始事务
                        transaction = conn.BeginTransaction();

                        // Example: a window from 0 to 100,000,000 ticks reads the rows with
                        // Timestamp from 0 up to and including 100,010,000.
                        string sql = "SELECT * FROM TestTable WHERE Timestamp >= @left AND   Timestamp <= @right";
                        if (dRightValue - dLeftValue > TimeSpan.FromSeconds(10).Ticks)
                        {
                            sql += " LIMIT " + this._times.Length;
                        }
                        else
                        {
                            sql += " LIMIT " + this._times.Length;
                        }

                        using (SQLiteCommand cmd = new SQLiteCommand(sql, conn))
                        {
                            cmd.Parameters.AddWithValue("@left", dLeftValue);
                            cmd.Parameters.AddWithValue("@right", dRightValue + 10000.0);
                            // 执行SQL查询
                            try
                            {
                                SQLiteDataReader reader = cmd.ExecuteReader();
                                int i = 0;
                                while (reader.Read())
                                {
                                    listTime.Add(reader.GetDouble(0));
                                    for (int j = 0; j < listData.Count; ++j)
                                    {
                                        if (j + 1 >= reader.FieldCount - 1)
                                        {
                                            break;
                                        }
                                        double val = reader.GetDouble(j + 1);
                                        GetNewValue(ref val);
                                        listData[j].Add(val);
                                    }
                                    i++;
                                }
                                reader.Close();
                            }
                            catch (Exception ex)
                            {

                            }
                        }
                        // 提交事务
                        transaction.Commit();
                        conn.Close();
                    }
                    int nCount = listTime.Count;
                    DateTime time2 = DateTime.Now;
                    TimeSpan time3 = time2.Subtract(time1);
                    if (listTime.Count > 0)
                    {
                        // 复制
                        double[] T = listTime.ToArray();

                        List<double[]> tmpListV = new List<double[]>();
                        for (int i = 0; i < this._listV.Count; i++)
                        {
                            tmpListV.Add(listData[i].ToArray());
                        }
                        Array.Copy(T, _times, T.Length);
                        for (int i = 0; i < this._listV.Count; i++)
                        {
                            Array.Copy(tmpListV[i], this._listV[i], tmpListV[i].Length);
                            // The sample count comes from the time column, the same for every
                            // series.
                            this._nextPointIndex = nCount;
                            int nIndex = this._nextPointIndex - 1;
                            if (nIndex < 0)
                            {
                                nIndex = 0;
                            }
                            this._listSignalPlot[i].MaxRenderIndex = nIndex;
                        }
                        for (int i = 0; i < this._listSignalPlotMulti.Count; i++)
                        {
                            int nIndex = this._nextPointIndex - 1;
                            if (nIndex < 0)
                            {
                                nIndex = 0;
                            }
                            this._listSignalPlotMulti[i].MaxRenderIndex = nIndex;
                        }
                    }


                    DateTime time4 = DateTime.Now;
                    TimeSpan time5 = time4.Subtract(time2);
                }
            }
            catch (Exception ex)
            {
            }
            try
            {
                for (int i = 0; i < this._listFormPlots.Count; i++)
                {
                    this._listFormPlots[i].Plot.AxisAutoY();
                    this._listFormPlots[i].Refresh();
                }
            }
            catch
            {

            }

            return;
        }



        /// <summary>
        /// A left press on any chart stops following, so the reload after the drag can read the
        /// database.
        /// </summary>
        private void FormsPlot1_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                _bAutoScroll = false;
            }
        }

        private void FormsPlot1_MouseUp(object sender, MouseEventArgs e)
        {
            // On formsPlot1 only a left release reloads the view.
            if (e.Button != MouseButtons.Left)
            {
                return;
            }
            this.ReloadViewFromDb(sender, e);
        }

        /// <summary>
        /// Stores the width formsPlot1 now shows as the follow width, then reloads. While
        /// following, the reload returns at once, so a wheel turn during recording only changes how
        /// wide the followed window is.
        /// </summary>
        private void FormsPlot1_MouseWheel(object sender, MouseEventArgs e)
        {
            double dRightValue = this.formsPlot1.Plot.GetAxisLimits().XMax;
            double dLeftValue = this.formsPlot1.Plot.GetAxisLimits().XMin;
            double dLength = dRightValue - dLeftValue;
            this._dShowLength = dLength;
            Console.WriteLine("wheel length:" + dLength);
            this.ReloadViewFromDb(sender, e);
        }



        /// <summary>
        /// The same as formsPlot1's wheel handler, and it also measures formsPlot1's window, not
        /// the window of the chart turned.
        /// </summary>
        private void AddedPlot_MouseWheel(object sender, MouseEventArgs e)
        {
            double dRightValue = this.formsPlot1.Plot.GetAxisLimits().XMax;
            double dLeftValue = this.formsPlot1.Plot.GetAxisLimits().XMin;
            double dLength = dRightValue - dLeftValue;
            this._dShowLength = dLength;

            this.ReloadViewFromDb(sender, e);
        }

        /// <summary>
        /// Hover tooltip for formsPlot1. Among the visible series it takes each one's sample
        /// nearest the mouse's x, keeps the one whose y is closest to the mouse and names every
        /// visible series whose nearest sample has exactly that y. label1 is shown only when the
        /// mouse is within 16 px of the point vertically and less than 1 px horizontally, that is,
        /// in the point's pixel column.
        /// </summary>
        private void FormsPlot1_MouseMove(object sender, MouseEventArgs e)
        {
            if (this._info.ListSeries.Count == 0 || this._nextPointIndex == 0)
            {
                this.label1.Visible = false;
                return;
            }

            (double mouseCoordX, double mouseCoordY) = formsPlot1.GetMouseCoordinates();
            double xyRatio = formsPlot1.Plot.XAxis.Dims.PxPerUnit / formsPlot1.Plot.YAxis.Dims.PxPerUnit;
            double valX = 0;
            double valY = 0;
            // The start distance of 1e38 lets any visible point win the first comparison.
            double distance = 1e38;
            for (int i = 0; i < _listSignalPlot.Count; i++)
            {
                if (_listSignalPlot[i].IsVisible)
                {
                    // 获取最近的
                    (double pointX, double pointY, int pointIndex) = this._listSignalPlot[i].GetPointNearestX(mouseCoordX);

                    // Using >= lets a later series at an equal distance take the point.
                    if (distance.CompareTo(Math.Abs(pointY - mouseCoordY)) >= 0)
                    {
                        distance = Math.Abs(pointY - mouseCoordY);
                        valY = pointY;
                        valX = pointX;
                    }
                }
            }

            string sData = string.Empty;
            for (int i = 0; i < _listSignalPlot.Count; i++)
            {
                if (_listSignalPlot[i].IsVisible)
                {
                    (double pointX, double pointY, int pointIndex) = this._listSignalPlot[i].GetPointNearestX(mouseCoordX);
                    // Exact equality: series sharing the value under the cursor are named
                    // together, joined by 、.
                    if (valY.CompareTo(pointY) == 0 && this._info.ListSeries.Count > i)
                    {
                        if (sData != string.Empty)
                        {
                            sData += "、";
                        }
                        sData += _info.ListSeries[i].Name;
                    }
                }
            }

            this.label1.Visible = false;

            Point mousePoint = e.Location;

            double mouseTime = formsPlot1.Plot.GetCoordinateX(mousePoint.X);
            double mouseValue = formsPlot1.Plot.GetCoordinateY(mousePoint.Y);
            int nTopValue = (int)formsPlot1.Plot.GetPixelY(valY);
            int nLeftTime = (int)formsPlot1.Plot.GetPixelX((float)(valX));

            if (Math.Abs(mousePoint.Y - nTopValue) < 16 && Math.Abs(mousePoint.X - nLeftTime) < 1)
            {
                label1.Text = sData + "\nT:" + GetTickFormat(valX) + ",V:" + GetTickFormatY(valY);
                // The label sits one label height below and 16 px to the right of the mouse.
                mousePoint.Y += label1.Height;
                mousePoint.X += 16;
                label1.Location = mousePoint;
                this.label1.Visible = true;
            }
            else
            {
                this.label1.Visible = false;
            }
        }

        /// <summary>
        /// Tooltip for chart 1 alone. It uses only the signal _listSignalPlotMulti[0] and the name
        /// of series 1, with a 16 px tolerance in both directions.
        /// </summary>
        private void FormsPlot2_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (this._info.ListSeries.Count == 0 || this._nextPointIndex == 0)
                {
                    this.label1.Visible = false;
                    return;
                }

                // Without an added chart signal there is nothing to point at.
                if (this._listSignalPlotMulti.Count < 1) return;

                (double mouseCoordX, double mouseCoordY) = this._listFormPlots[1].GetMouseCoordinates();
                double xyRatio = this._listFormPlots[1].Plot.XAxis.Dims.PxPerUnit / this._listFormPlots[1].Plot.YAxis.Dims.PxPerUnit;
                double valX = 0;
                double valY = 0;
                double distance = 1e38;
                {
                    // 获取最近的
                    (double pointX, double pointY, int pointIndex) = this._listSignalPlotMulti[0].GetPointNearestX(mouseCoordX);

                    if (distance.CompareTo(Math.Abs(pointY - mouseCoordY)) >= 0)
                    {
                        distance = Math.Abs(pointY - mouseCoordY);
                        valY = pointY;
                        valX = pointX;
                    }
                }

                string sData = string.Empty;
                {
                    (double pointX, double pointY, int pointIndex) = this._listSignalPlotMulti[0].GetPointNearestX(mouseCoordX);
                    if (valY.CompareTo(pointY) == 0 && this._info.ListSeries.Count > 1)
                    {
                        sData += _info.ListSeries[1].Name;
                    }
                }

                this.label1.Visible = false;

                Point mousePoint = e.Location;

                double mouseTime = this._listFormPlots[1].Plot.GetCoordinateX(mousePoint.X);
                double mouseValue = _listFormPlots[1].Plot.GetCoordinateY(mousePoint.Y);
                int nTopValue = (int)_listFormPlots[1].Plot.GetPixelY(valY);
                int nLeftTime = (int)_listFormPlots[1].Plot.GetPixelX((float)(valX));

                if (Math.Abs(mousePoint.Y - nTopValue) < 16 && Math.Abs(mousePoint.X - nLeftTime) < 16)
                {
                    label1.Text = sData + "\nT:" + GetTickFormat(valX) + ",V:" + GetTickFormatY(valY);
                    mousePoint.Y += label1.Height;
                    // label1 belongs to the control, so chart 1's offset from formsPlot1 is added
                    // to place the label over chart 1.
                    mousePoint.Y += this._listFormPlots[1].Top - this.formsPlot1.Top;
                    mousePoint.X += 16;
                    label1.Location = mousePoint;
                    this.label1.Visible = true;
                }
                else
                {
                    this.label1.Visible = false;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        


        #region Timer code

        /// <summary>
        /// Runs every 100 ms on the UI thread while recording and empties _buffer. While following,
        /// it appends the samples to the arrays, sliding them left when full, raises every render
        /// index and scrolls the windows to the newest sample. While not following, the drained
        /// samples are dropped from the view; they still reach the database through _bufferData and
        /// come back when the window is reloaded.
        /// </summary>
        void SynchronousTimer_Tick(object? sender, EventArgs e)
        {
            // Code which will be called every X interval

            //Checks for new data
            List<SimpleDataPoint> tmpData = new();
            lock (_sync)
            {
                tmpData.AddRange(this._buffer);
                this._buffer.Clear();
            }
            // An empty queue costs no redraw.
            if (tmpData.Count == 0) return;

            if (_bAutoScroll)
            {
                double dTime = 0;

                int nCount = tmpData.Count;
                // A batch that would fill the arrays is cut to _times.Length - 1 samples, oldest
                // first, and the rest of the batch is not drawn.
                if(this._times.Length <= tmpData.Count)
                {
                    nCount = this._times.Length - 1;
                }

                // out of length
                // 左平移数组 nCount
                if(this._nextPointIndex + nCount > this._times.Length)
                {
                    // Sliding left by the batch size frees room at the end. With 600000 slots,
                    // _nextPointIndex 599990 and 20 new samples, everything moves down 20, the
                    // index becomes 599970 and the batch fills the slots up to 599990. The oldest
                    // samples leave memory but stay in the database.
                    Array.Copy(_times, nCount, _times, 0, this._times.Length - nCount);
                    for (int i = 0; i < this._listV.Count; i++)
                    {
                        Array.Copy(this._listV[i], nCount, this._listV[i], 0, this._listV[i].Length - nCount);
                    }
                    this._nextPointIndex -= nCount;
                }
                if(this._nextPointIndex <= 0 || this._nextPointIndex >= this._times.Length)
                {
                    this._nextPointIndex = 0;
                }
                for (int i = 0; i < nCount; i++)
                {
                    dTime = tmpData[i].Time;

                    if (this._times.Length > this._nextPointIndex && i < tmpData.Count)
                    {
                        // The raw time × 10 gives ticks.
                        this._times[this._nextPointIndex] = tmpData[i].Time * 10;
                    }
                

                    for (int j = 0; j < this._listV.Count; j++)
                    {
                        // A series without a value in this sample keeps whatever its slot held
                        // before.
                        if (this._listV[j].Length > this._nextPointIndex && j < tmpData[i].ListValues.Count)
                        {
                            this._listV[j][this._nextPointIndex] = tmpData[i].ListValues[j];
                        }
                    }
                    
                    this._nextPointIndex++;
                }

                for (int i = 0; i < this._listSignalPlot.Count; i++)
                {
                    // The index of the last written slot, so the signals end at the newest sample.
                    int tmpIndex = this._nextPointIndex - 1;
                    if(tmpIndex < 0)
                    {
                        tmpIndex = 0;
                    }
                    this._listSignalPlot[i].MaxRenderIndex = tmpIndex;
                }

                for (int i = 0; i < this._listSignalPlotMulti.Count; i++)
                {
                    int tmpIndex = this._nextPointIndex - 1;
                    if (tmpIndex < 0)
                    {
                        tmpIndex = 0;
                    }
                    
                    this._listSignalPlotMulti[i].MaxRenderIndex = tmpIndex;
                }

                double dRightValue = this.formsPlot1.Plot.GetAxisLimits().XMax;
                this.formsPlot1.Plot.AxisZoom(1, 1);
                // Follows only once the newest sample passes formsPlot1's right edge. For a sample
                // at raw 12,000,000, which is 120,000,000 ticks or 12 s, and a 10 s width, the
                // window becomes 20,000,000 to 120,001,000 ticks. When the samples cover less than
                // the width only the right edge moves, and an exact fit changes nothing.
                if (dTime*10 > dRightValue)
                {
                    if (dTime*10 - this._dShowLength > 0)
                    {
                        this.formsPlot1.Plot.SetAxisLimits(dTime*10 - _dShowLength, dTime*10+1000);
                    }
                    else if (dTime*10 - this._dShowLength < 0)
                    {
                        this.formsPlot1.Plot.SetAxisLimits(null, dTime * 10 + 1000);
                    }
                }
                int nAll = this._nextPointIndex;
                try
                {
                    // Every chart, including formsPlot1 again as entry 0, runs the same test
                    // against formsPlot1's right edge from before the move, so all charts show one
                    // time range.
                    for (int i = 0; i < this._listFormPlots.Count; i++)
                    {
                        if (dTime*10 > dRightValue)
                        {
                            if (dTime*10 - this._dShowLength > 0)
                            {
                                this._listFormPlots[i].Plot.SetAxisLimits(dTime*10 - _dShowLength, dTime*10 + 1000);
                            }
                            else if (dTime*10 - this._dShowLength < 0)
                            {

                                this._listFormPlots[i].Plot.SetAxisLimits(null, dTime * 10 + 1000);
                            }
                        }
                        // Y is refitted on each tick so new values stay in view.
                        this._listFormPlots[i].Plot.YAxis.ResetLayout();
                        this._listFormPlots[i].Plot.AxisAutoY();
                        this._listFormPlots[i].Refresh();
                    }
                }
                catch
                {

                }
                // formsPlot1 is refreshed once more after the loop, also when the loop threw.
                this.formsPlot1.Refresh();
            }
        }
        #endregion

        private void Chart_CustomPaint(object sender, DevExpress.XtraCharts.CustomPaintEventArgs e)
        {
            
        }

        #region 私有函数成员

        /// <summary>
        /// Fills info from a settings XML string after ReInit. Each setting is searched by name
        /// anywhere in the document: an element present but empty keeps the current value, while a
        /// missing one yields null, which Convert turns into 0, false or 0.0. An unparsable value
        /// throws, and the catch stops loading there, keeping the fields and series read before it;
        /// the result is 0 either way.
        /// </summary>
        private int LoadData(String sData,ref TRACE_INFO_PLC info)
        {
            try
            {
                info.ReInit();

                // 加载xml
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(sData);

                XmlNode rootNode = doc.DocumentElement;
                // //id matches the first id element anywhere in the document, not just under the
                // root.
                String sid = rootNode.SelectSingleNode("//id")?.InnerText;
                if (sid != String.Empty)
                {
                    info.ID = Convert.ToInt32(sid);
                }

                String staskID = rootNode.SelectSingleNode("//taskID")?.InnerText;
                if (staskID != String.Empty)
                {
                    info.TaskID = Convert.ToInt32(staskID);
                }

                String scondition = rootNode.SelectSingleNode("//conditionEnable")?.InnerText;
                if (scondition != String.Empty)
                {
                    info.Enable = Convert.ToBoolean(scondition);
                }

                // A file without ConditionMode is read through nConditionMode instead; when
                // neither exists Convert.ToInt32(null) gives 0.
                if (rootNode.SelectSingleNode("//ConditionMode") != null)
                {
                    string? smode = rootNode.SelectSingleNode("//ConditionMode")?.InnerText;// 0: > 1: <
                    info.ConditionMode = Convert.ToInt32(smode);
                }
                else
                {
                    String sModeNew = rootNode.SelectSingleNode("//nConditionMode")?.InnerText;// 0: > 1: <
                    info.ConditionMode = Convert.ToInt32(sModeNew);
                }
                
                String svalue = rootNode.SelectSingleNode("//ConditionValue")?.InnerText;
                if (svalue != String.Empty)
                {
                    info.ConditionValue = Convert.ToDouble(svalue);
                }


                String sConditionType = rootNode.SelectSingleNode("//ConditionType")?.InnerText;
                if (sConditionType != String.Empty)
                {
                    info.ConditionType = Convert.ToInt32(sConditionType);
                }

                String sTraceCount = rootNode.SelectSingleNode("//TraceCount")?.InnerText;
                if (sTraceCount!= String.Empty)
                {
                    info.TraceCount = Convert.ToInt32(sTraceCount);
                }

                // String settings are taken as found, null when missing.
                info.ConditionVarName = rootNode.SelectSingleNode("//ConditionVarName")?.InnerText;
                
                info.ConditionRealVarName = rootNode.SelectSingleNode("//ConditionRealVarName")?.InnerText;
                
                info.RecordVarName = rootNode.SelectSingleNode("//RecordVarName")?.InnerText;

                info.RecordRealVarName = rootNode.SelectSingleNode("//RecordRealVarName")?.InnerText;

                String sValSize = rootNode.SelectSingleNode("//ValBufSize")?.InnerText;
                if (sValSize != String.Empty)
                {
                    info.ValBufSize = Convert.ToInt32(sValSize);
                }
                

                // Every Variables element in the document adds one series, in document order,
                // which fixes the series index and the Value column order.
                XmlNodeList nodePLCList = doc.GetElementsByTagName("Variables");
                int nCount = 0;
               
                String strData = string.Empty;
                foreach (XmlNode node in nodePLCList)
                {
                    nCount++;
                    SERIRES_INFO_PLC temp = new SERIRES_INFO_PLC(String.Empty);



                    temp.Name = node["VariableName"]?.InnerText;
                    temp.RealName = node["VariableRealName"]?.InnerText;
                    String sDataType = node["DataType"]?.InnerText;//数据类型
                    // Inside a Variables element the same rule holds: empty text keeps the
                    // SERIRES_INFO_PLC default, and a missing child becomes 0 or false.
                    if (sDataType != String.Empty)
                    {
                        temp.DataType = Convert.ToInt32(sDataType);
                    }
                    String sDrawColor = node["drawColor"]?.InnerText;//颜色
                    if (sDrawColor != String.Empty)
                    {
                        temp.DrawColor = Convert.ToInt32(sDrawColor);
                    }
                    String sMinWarnEnable = node["MinWarnEnable"]?.InnerText;
                    if (sMinWarnEnable != String.Empty)
                    {
                        temp.MinWarnEnable = Convert.ToBoolean(sMinWarnEnable);
                    }
                    String sLowerLimit = node["LowerLimit"]?.InnerText;
                    if (sLowerLimit != String.Empty)
                    {
                        temp.LowerLimit = Convert.ToDouble(sLowerLimit);
                    }
                    String sLowerLimitWarnningColor = node["LowerLimitWarnningColor"]?.InnerText;
                    if (sLowerLimitWarnningColor != String.Empty)
                    {
                        temp.LowerLimitWarnningColor = Convert.ToInt32(sLowerLimitWarnningColor);
                    }
                    String sMaxWarnEnable = node["MaxWarnEnable"]?.InnerText;
                    if (sMaxWarnEnable != String.Empty)
                    {
                        temp.MaxWarnEnable = Convert.ToBoolean(sMaxWarnEnable);
                    }
                    String sUpperLimit = node["UpperLimit"]?.InnerText;
                    if (sUpperLimit != String.Empty)
                    {
                        temp.UpperLimit = Convert.ToDouble(sUpperLimit);
                    }
                    String sUpperLimitWarnningColor = node["UpperLimitWarnningColor"]?.InnerText;
                    if (sUpperLimitWarnningColor != String.Empty)
                    {
                        temp.UpperLimitWarnningColor = Convert.ToInt32(sUpperLimitWarnningColor);
                    }
                    String sShow = node["Show"]?.InnerText;
                    if (sShow != String.Empty)
                    {
                        temp.Show = Convert.ToBoolean(sShow);
                    }
                    String sGain = node["Gain"]?.InnerText;
                    if (sGain != String.Empty)
                    {
                        temp.Gain = Convert.ToDouble(sGain);
                    }
                    String sOffset = node["Offset"]?.InnerText;
                    if (sOffset != String.Empty)
                    {
                        temp.Offset = Convert.ToDouble(sOffset);
                    }
                    temp.Name = node["VariableName"]?.InnerText;

                    // The series is added even when some of its fields stayed at their defaults.
                    info.ListSeries.Add(temp);
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return 0;
        }


        #endregion

        

    }
}
