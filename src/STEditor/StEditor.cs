/*
 * Implements the editor control for one part of a PLC program, either a declaration part or a
 * body, using the "ST" language settings loaded from config.xml. InitConfig stores the part kind
 * and the parent view name, and registers completion images and handlers. It then builds highlight
 * lexems on a worker thread from data returned by PlcBridge.ManageWrapper and posts a cache reset
 * back to the captured UI context. Hit tests on the lexems under the mouse or caret drive monitor
 * clicks, hover tooltips and the names passed to menu actions, most of which are forwarded to the
 * parent STEditor view. VarHasPoint hands _bHasPoint and _nestedType to the completion list
 * opener, and Find and Replace run a regex from CreateSearchRegex over Text split into lines.
 */
using PLCWinForm.Base;
using PlcBridge;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lanvaria.Drawing;
using Lanvaria.Windows.Forms;
using Lanvaria.Windows.Forms.Edit;
using Lanvaria.Windows.Forms.Edit.Enums;
using Lanvaria.Windows.Forms.Edit.Implementation;
using Lanvaria.Windows.Forms.Edit.Implementation.Config;
using Lanvaria.Windows.Forms.Edit.Implementation.IO;
using Lanvaria.Windows.Forms.Edit.Implementation.Parser;
using Lanvaria.Windows.Forms.Edit.Implementation.Streams;
using Lanvaria.Windows.Forms.Edit.Implementation.Text;
using Lanvaria.Windows.Forms.Edit.Implementation.View;
using Lanvaria.Windows.Forms.Edit.Interfaces;
using Lanvaria.Windows.Forms.Layout;
using Lanvaria.Windows.Forms.Rendering;
using Lanvaria.Windows.Forms.Rendering.Context;
using static PLCWinForm.STEditor.STCommon;
using Bitmap = System.Drawing.Bitmap;
using Cursor = System.Windows.Forms.Cursor;
using File = System.IO.File;
using Point = System.Drawing.Point;
using Rectangle = System.Drawing.Rectangle;

namespace PLCWinForm.STEditor
{
    /// <summary>
    /// Keeps per-editor state on top of EditControl: the base lexem set, the last custom completion
    /// list, and the caret points used by the completion handlers. InitializeComponent, called by
    /// the constructor, must run before InitConfig, because InitConfig relies on the lists and the
    /// configured language that it creates.
    /// </summary>
    public class StEditor : EditControl
    {
        #region members

        /// <summary>
        /// The numeric values are stored as a plain int in _pouType and compared after a cast. The
        /// same number also selects the keyword set in StLexer.ListKeyword, so the values are not a
        /// running sequence.
        /// </summary>
        public enum PouTypeFrame
        {
            PLC_FRAME_PROGRAM = 1,
            PLC_FRAME_FB = 8,
            PLC_FRAME_FC = 9,
            PLC_FRAME_CUSTOM_ST = 10,
            PLC_FRAME_CUSTOM_UN = 11,
            PLC_FRAME_GVL = 12
        };
        /// <summary>
        /// Invoked by VarSelectedToMonitor with the variable name, an empty string, 1 and false. It
        /// stays null until a caller assigns it, and the ?. call then does nothing.
        /// </summary>
        public VarSelectedDelegate OnVarSelected;
        /// <summary>
        /// Built from the directory of the running executable. Configurator.Open reads it in
        /// InitializeComponent, just before ApplyConfiguration("ST") loads the language lexems.
        /// </summary>
        private readonly string _configFile = Path.GetDirectoryName(Application.ExecutablePath) + "\\config.xml";
        /// <summary>
        /// Stays null until InitConfig sets it. While it is null, both highlight loaders return -1
        /// and a body completion list is left empty.
        /// </summary>
        private string _parentViewName = null;
        /// <summary>
        /// Set by VarHasPoint to the dotted expression before the caret, always ending in ".", such
        /// as "a.b.". StContextChoiceOpen passes it to the bridge to ask for the members of that
        /// expression.
        /// </summary>
        private string _nestedType = string.Empty;
        /// <summary>
        /// Caret target for the end of a completion insert. ProcessCursorAndInsertText moves it to
        /// the '^' marker, and StContextChoiceClose restores the caret to it while _isChangeCursor
        /// is set.
        /// </summary>
        private Point _currentPoint;
        /// <summary>
        /// Caret position at the moment the completion list last rebuilt its items.
        /// StContextChoiceUpdate compares the live caret with it to spot a backspace past the
        /// starting column.
        /// </summary>
        private Point _autoCrrPoint;
        /// <summary>
        /// Starts as true in InitializeComponent, and InitConfig then sets the real value. It
        /// selects declaration or body behaviour in completion, highlight queries and the context
        /// menu.
        /// </summary>
        private bool _bIsDeclar;
        private ImageList _imageList;
        /// <summary>
        /// True while an insert or a paste may move the caret. StContextChoiceClose reads it and
        /// then resets it, and ProcessCursorAndInsertText and Paste set it.
        /// </summary>
        private bool _isChangeCursor;
        /// <summary>
        /// When true, the next completion open rebuilds its list even if items already exist. The
        /// rebuild clears it, and VarHasPoint and ReceiveVarChange set it.
        /// </summary>
        private bool _bVarChange;
        private bool _bCanMonitor;
        /// <summary>
        /// True after VarHasPoint found a "." before the caret. The body branch of
        /// StContextChoiceOpen clears it again after it has fetched the member list.
        /// </summary>
        private bool _bHasPoint;
        /// <summary>
        /// Holds a PouTypeFrame value as an int. It is set only through the PouType property, and
        /// it is read when filtering lexems, keywords and menu items.
        /// </summary>
        private int _pouType;
        private int _tabIndex;
        private ContextMenuStrip _factorMenu;
        /// <summary>
        /// Tooltip initial values longer than this many characters are replaced with the resource
        /// text STR_36152.
        /// </summary>
        private int _maxTipInitLen = 1000; // 设置最大显示字数
        #endregion
        
        #region constructor
        /// <summary>
        /// InitializeComponent sets up all fields and the configured language, so every later call
        /// on this control depends on it having run.
        /// </summary>
        public StEditor()
        {
            InitializeComponent();
        }
        #endregion

        #region properties

        /// <summary>
        /// When true, the next completion open rebuilds the item list from the bridge.
        /// StContextChoiceOpen resets it to false after the rebuild.
        /// </summary>
        public bool IsReloadIntelligence { get; set; } = true;
        public int PouType
        {
            get { return _pouType; }
            set { _pouType = value; }
        }
        /// <summary>
        /// Gates the click and tooltip monitor hit test and the monitor menu items, and also
        /// mirrors the value into the base CanMonitor.
        /// </summary>
        public bool IsMonitor
        {
            get { return _bCanMonitor; }
            set
            {
                _bCanMonitor = value;
                CanMonitor = value;
            }
        }
        public IntPtr TableHwnd
        {
            get { return _tableHandle; }
            set { _tableHandle = value; }
        }
        /// <summary>
        /// Write-only access to _isChangeCursor, which steers how the caret is restored when a
        /// completion list closes.
        /// </summary>
        public bool ChangeCursor { set { _isChangeCursor = value; } }
        public string ParentViewName { get { return _parentViewName;} set { _parentViewName = value; } }

        #endregion

        #region
        // 信号处理
        private int _lastLineId = 1;	// 上一次触发行号
        /// <summary>
        /// Initialized to the caret position in InitializeComponent and exposed read-only as
        /// LastPosition.
        /// </summary>
        private Point _oldCursorPosition = new Point(1, 1);	// 上一步次光标位置
        private string _lastLineText = string.Empty;	// 上一次触发的文本
        private IntPtr _tableHandle;
        /// <summary>
        /// The enclosing STEditor view, looked up once by InitConfig with StCheck.FindParentOfType.
        /// Most forwarded actions cast it with "as" and do nothing when the cast gives null.
        /// </summary>
        private Control _parentForm;
        #endregion

        #region attribute
        /// <summary>
        /// The last custom completion list that was turned into lexems. LoadCustomHightLight
        /// compares a fresh query with it to skip unchanged rebuilds.
        /// </summary>
        private List<ManagedAutoCompeleteInfo> _listCompeleteInfo;
        /// <summary>
        /// The base lexem set. It starts as the configured Language.Lexems, gains the inner
        /// highlight items and loses the ID ranges dropped by ProcessViewLexems.
        /// LoadCustomHightLight copies it back into Language.Lexems before adding custom items.
        /// </summary>
        private ArrayList _listInitLexems;
        private List<LineSegment> _lineSegments;

        public List<LineSegment> LineSegments
        {
            get { return _lineSegments; }
        }
        public System.Drawing.Point LastPosition
        {
            get { return _oldCursorPosition; }
            private set { _oldCursorPosition = value; }
        }
        public string LastLineText
        {
            get { return _lastLineText; }
            private set { _lastLineText = value; }
        }
        public int LastLineIndex
        {
            get { return _lastLineId; }
            private set { _lastLineId = value; }
        }
        #endregion

        #region public

        //重新产生变量显示名称
        public void ProcessViewLexems()
        {
            // Only _listInitLexems changes here, and the effect appears when LoadCustomHightLight
            // copies it into Language.Lexems. A body editor drops IDs 1–9 and 30–37. A declaration
            // editor drops ranges that depend on its POU type, and a type not listed drops
            // nothing.
            if (!_bIsDeclar)
            {
                removeLexemOfIDRange(1, 9);
                removeLexemOfIDRange(30, 37);
                return;
            }

            // PROGRAM
            if (_pouType == (int)PouTypeFrame.PLC_FRAME_PROGRAM)
            {
                // 模板关键字
                removeLexemOfIDRange(2, 23);
                // For a PROGRAM this leaves IDs 1, 24–30, 33–35 and any ID above 36 in the base
                // set, because 2–23, 31–32 and 36 are removed.
                removeLexemOfIDRange(31, 32);
                removeLexemOfIDRange(36, 36);
            }
            if (_pouType == (int)PouTypeFrame.PLC_FRAME_FB)
            {
                // 模板关键字
                removeLexemOfIDRange(6, 23);
                removeLexemOfIDRange(30, 31);
                removeLexemOfIDRange(36, 36);
            }
            if (_pouType == (int)PouTypeFrame.PLC_FRAME_FC)
            {
                // 模板关键字
                removeLexemOfIDRange(5, 23);
                removeLexemOfIDRange(30, 34);
                removeLexemOfIDRange(37, 37);
            }
            if (_pouType == (int)PouTypeFrame.PLC_FRAME_CUSTOM_ST)
            {
                // 模板关键字
                removeLexemOfIDRange(1, 5);
                removeLexemOfIDRange(7, 23);
                removeLexemOfIDRange(30, 30);
                removeLexemOfIDRange(32, 37);
            }
            if (_pouType == (int)PouTypeFrame.PLC_FRAME_CUSTOM_UN)
            {
                // 模板关键字
                removeLexemOfIDRange(1, 6);
                removeLexemOfIDRange(8, 23);
                removeLexemOfIDRange(30, 30);
                removeLexemOfIDRange(32, 37);
            }
            if (_pouType == (int)PouTypeFrame.PLC_FRAME_GVL)
            {
                // 模板关键字
                removeLexemOfIDRange(1, 7);
                removeLexemOfIDRange(9, 23);
                removeLexemOfIDRange(30, 32);
                removeLexemOfIDRange(36, 36);
            }

        }

        //关闭智能提示
        public void CloseIntellisense()
        {
            // The prompt is closed only together with the choice list, so a prompt shown while the
            // list is hidden stays open.
            if (ContextChoiceController.IsVisible)		{
                CloseContextChoice();
                CloseContextPrompt();
            }
        }

        //初始化配置
        public int InitConfig(bool bIsDeclar, string sParentViewName, ImageList imageList,bool bInit)
        {
            // These fields must be set before the loaders run, because LoadInnerHightLight and
            // LoadCustomHightLight read _parentViewName and _bIsDeclar. Each call with bInit true
            // subscribes the completion handlers again. InitializeAsync is started without being
            // awaited, so this method returns 0 before the highlight lists are built.
            _bIsDeclar = bIsDeclar;
            _parentViewName = sParentViewName;
            _imageList = imageList;

            if (_parentForm == null)
            {
                _parentForm = StCheck.FindParentOfType<STEditor>(this);
            }
            
            LoadAutoImage(bInit);   // 添加自动补全列表icon
            LoadAutoComplete(bInit);    // 添加自动补全数据
            InitializeAsync(bInit,_bIsDeclar);
            return 0;
        }

        /// <summary>
        /// Captured at the end of InitializeComponent from the thread that creates the control. If
        /// that thread has no context, it is null and the posted cache resets are skipped by the ?.
        /// calls.
        /// </summary>
        private SynchronizationContext context;
        /// <summary>
        /// Runs the lexem work on the thread pool in a fixed order. First the ID ranges are removed
        /// for declarations, then inner items are appended to the base set, then Language.Lexems is
        /// rebuilt from it, and finally the parent view is flagged for refresh.
        /// ConfigureAwait(true) resumes on the captured context when one exists.
        /// </summary>
        public async Task InitializeAsync(bool bInit,bool bDeclar)
        {
            await Task.Run(() =>
            {
                if(bDeclar) ProcessViewLexems();
                LoadInnerHightLight(bInit); // 变量类型高亮处理
                bool bChanged = false;
                LoadCustomHightLight(ref bChanged); // 变量高亮处理
                (_parentForm as STEditor).NeedReFresh = true;
            }).ConfigureAwait(true);

            // Resets the language caches on the UI context. When the zoom is not 1, it sets the
            // zoom to 1 and back, so the editor lays out its text again at the same scale. For
            // example, a scale of 1.5 goes to 1 and then to 1.5, while a scale of 1 is left
            // untouched.
            context?.Post(_ =>
            {
                Language.ResetCaches();
                float scale = ZoomFactor;
                if (scale != 1.0f)
                {
                    ZoomFactor = 1;
                    ZoomFactor = scale;
                }
            }, null);


        }

        /// <summary>
        /// Rebuilds only the custom lexems. The cache reset is posted only when
        /// LoadCustomHightLight set bChanged, so a -1 or -2 return leaves the view as it is.
        /// </summary>
        public async Task UpdateHightLight()
        {
            await Task.Run(() =>
            {
                bool bChanged = false;
                LoadCustomHightLight(ref bChanged); // 变量高亮处理
                if (bChanged)
                {
                    context?.Post(_ =>
                    {
                        Language.ResetCaches();
                        float scale = ZoomFactor;
                        if (scale != 1.0f)
                        {
                            ZoomFactor = 1;
                            ZoomFactor = scale;
                        }
                    }, null);
                }
            }).ConfigureAwait(true);
        }

        //添加变量高亮
        public int LoadCustomHightLight(ref bool bNeedFresh)
        {
            // Returns -1 without a view name and -2 when the fresh list equals the stored one. The
            // equality check runs only when a stored list exists, so the first call always
            // rebuilds even if the bridge returns nothing. On a rebuild it returns 0 and sets
            // bNeedFresh.
            List<ManagedAutoCompeleteInfo> listTempCompeleteInfo = new List<ManagedAutoCompeleteInfo>();

            if (_parentViewName == null)
            {
                return -1;
            }

            PlcBridge.ManageWrapper.getAutoCustomCompleteInfo(_parentViewName, _bIsDeclar, string.Empty, listTempCompeleteInfo);

            if (_listCompeleteInfo.Count != 0)
            {
                // SequenceEqual compares item by item in order with
                // ManagedAutoCompeleteInfoComparer, so the same items in a different order count
                // as a change.
                if(_listCompeleteInfo.SequenceEqual(listTempCompeleteInfo, new ManagedAutoCompeleteInfoComparer()))
                {
                    return -2;
                }
            }

            // Restoring the base set first means that lexems for removed variables disappear,
            // rather than piling up across repeated calls.
            Language.Lexems.Clear();
            Language.Lexems.AddRange(_listInitLexems);
            string strLexem = string.Empty;

            foreach(var item in listTempCompeleteInfo)
            {
                ConfigLexem cItem = null;

                // Operators and spaces are stripped so that only the name is highlighted. For
                // example, "MAX(a,b)" becomes "MAXab", and text containing '$' is kept as it is.
                strLexem = RemoveOperators(item.Text);
                //函数名
                if (item.Type == ClassType.VAR_TYPE_FUNCTION || item.Type == ClassType.VAR_TYPE_PRJ_FUNCTION)
                {
                    // Functions get UserLexem1, function blocks and structs get UserLexem2, and
                    // variables, globals, DUTs and enums get UserLexem3. Any other item type adds
                    // no lexem.
                    cItem = new ConfigLexem(strLexem, string.Empty, FormatType.UserLexem1, false);
                }
                else if (
                    item.Type == ClassType.VAR_TYPE_FB ||
                    item.Type == ClassType.VAR_TYPE_PRJ_FB ||
                    item.Type == ClassType.VAR_TYPE_STRUCT ||
                    item.Type == ClassType.VAR_TYPE_PRJ_STRUCT)
                {
                    cItem = new ConfigLexem(strLexem, string.Empty, FormatType.UserLexem2, false);
                }
                else if (item.Type == ClassType.VAR_TYPE_PLC_VAR
                    || item.Type == ClassType.VAR_TYPE_GLOBAL
                    || item.Type == ClassType.VAR_TYPE_DUT
                    || item.Type == ClassType.VAR_TYPE_PRJ_DUT
                    || item.Type == ClassType.VAR_TYPE_ENUM
                    || item.Type == ClassType.VAR_TYPE_PRJ_ENUM)
                {
                    cItem = new ConfigLexem(strLexem, string.Empty, FormatType.UserLexem3, false);
                }

                if (cItem != null)
                {
                    Language.Lexems.Add(cItem);
                }
            }

            // The stored list is replaced only after a full rebuild, so an early return keeps the
            // old list for the next comparison.
            _listCompeleteInfo = listTempCompeleteInfo;
            bNeedFresh = true;

            return 0;
        }

        //设置句柄ID
        public void SetHandleHwnd(IntPtr hwnd)
        {
            TableHwnd = hwnd;
        }
        //设置信号高亮
        public void SetLineSignal(int nHightType = 0,int nStyleMode = 0)
        {
            
        }

        //清除高亮
        public void RemoveLineSinal(Point startPoint, Point endPoint)
        {
            RemoveUnderline(startPoint, endPoint);
        }

        /// <summary>
        /// 获取或设置Tab索引
        /// </summary>
        public int TabIndex
        {
            get { return _tabIndex; }
            set { _tabIndex = value; }
        }

        /// <summary>
        /// The configuration file must be opened and applied before Language.Lexems is copied into
        /// _listInitLexems, because that copy becomes the base set for every later highlight
        /// rebuild. _varDefineData must exist before InitVarDefineDataTable adds its columns. The
        /// zoom, tooltip, key and menu handlers are wired here, and the synchronization context is
        /// captured last, on the creating thread.
        /// </summary>
        public void InitializeComponent()
        {
            _factorMenu = new ContextMenuStrip();
            ((ISupportInitialize)this).BeginInit();
            SuspendLayout();
            ShowHorizontalSplitters = false;
            ShowVerticalSplitters = false;
            Dock = DockStyle.Fill;
            AutoIndentMode = AutoIndentMode.Smart;
            EnableSmartInBlockIndent = true;
            ShowOutliningCollapsers = true;
            ShowIndicatorMargin = true;
            ShowSelectionMargin = false;
            WordWrap = false;
            ShowIndentationGuidelines = true;
            UseAutoreplaceTriggers = true;
            TabSize = 4;
            ContextChoiceController.SelectedMode = 1;
            AllowZoom = true;
            EnableRTL = false;
            MinimumZoomFactor = 0.5f;
            MaximumZoomFactor = 2f;
            HighlightCurrentLine = true;
            Color currentLineColor = ColorTranslator.FromHtml("#FFF29D");
            Color selectionColor = ColorTranslator.FromHtml("#d5dee6");
            CurrentLineHighlightColor = currentLineColor;
            SelectionTextColor = selectionColor;
            ShowOutliningTooltip = true;
            ShowContextTooltip = true;
            ContextTooltipBackgroundBrush = new BrushInfo(PatternStyle.None, Color.FromArgb(249, 249, 249), Color.FromArgb(249, 249, 249));
            ContextTooltipBorderColor = Color.FromArgb(212, 212, 212);
            ShowIndicatorMargin = true;
            MarkerAreaWidth = 25;
            FilterAutoCompleteItems = true;
            ContextChoiceBorderColor = Color.FromArgb(212, 212, 212);
            ContextChoiceSize = new Size(240, 166);
            ContextChoiceBackColor = Color.White;
            ContextChoiceForeColor = Color.Black;
            ContextChoiceFont = new Font("Consolas", 9f, FontStyle.Bold);
            ScrollVisualStyle = ScrollBarCustomDrawStyles.Office2019;
            ContextChoiceController.SelectedMode = 1;
            CurrentPosition = new Point(1, 1);
            Configurator.Open(_configFile);
            ApplyConfiguration("ST");
            Text = string.Empty;
            MenuFill += ContextFillMenu;
            KeyUp += KeyAccesstor;
            _currentPoint = CurrentPosition;
            _oldCursorPosition = CurrentPosition;
            _autoCrrPoint = new Point(1, 1);
            _bIsDeclar = true;
            _imageList = new ImageList();
            _listCompeleteInfo = new List<ManagedAutoCompeleteInfo>();
            _listInitLexems = new ArrayList();
            _lineSegments = new List<LineSegment>();
            _listInitLexems.AddRange(Language.Lexems);
            _isChangeCursor = false;
            _bVarChange = false;
            _bHasPoint = false;
            _lastLineText = string.Empty;
            _lastLineId = 1;
            _tableHandle = IntPtr.Zero;
            _tabIndex = 0;
            _nestedType = string.Empty;
            _parentForm = null;
            WrapAroundSearch = false;
            IsMonitor = false;
            LikeVisualStudioSearch = true;
            _varDefineData = new DataTable();
            InitVarDefineDataTable();
            m_tip.UseXPStyle = false;
            m_tip.UseXPStyleBorder = false;
            m_tip.Style = EditControlStyle.Office2019Colorful;
            UpdateContextToolTip += StUpdateContextToolTip;
            ToolTipDelay = 200;
            ZoomFactorChanged += OnZoomFactorChanged;
            ((ISupportInitialize)this).EndInit();
            ResumeLayout(false);
            context = SynchronizationContext.Current;
        }

        #endregion

        #region public method


        /// <summary>
        /// Works only when the event carries mouse coordinates. A double click in the monitor value
        /// area asks the parent view to modify the value with true as the last argument, while a
        /// single click passes false.
        /// </summary>
        private void StEditor_DoubleClick(object sender, EventArgs e)
        {
            // 处理变量赋值逻辑
            MouseEventArgs mouseArgs = e as MouseEventArgs;
            if (mouseArgs == null)
            {
                return;
            }

            string varName = string.Empty;
            string dataType = string.Empty;
            string varMTText = string.Empty;

            // 如果MT区域被按下
            if (!TestClickModifyVarValue(new Point(mouseArgs.X, mouseArgs.Y), ref varName, ref dataType, ref varMTText))
            {
                return;
            }

            // 找到父窗体
            var parentView = _parentForm as STEditor;
            if (parentView != null)
            {
                parentView.ModifyVarValue(varName, dataType, true);
            }
        }

        /// <summary>
        /// Same hit test as the double-click handler, but the parent view receives false as the
        /// last argument of ModifyVarValue.
        /// </summary>
        private void StEditor_Click(object sender, EventArgs e)
        {
            // 处理变量赋值逻辑
            MouseEventArgs mouseArgs = e as MouseEventArgs;
            if (mouseArgs == null)
            {
                return;
            }

            string varName = string.Empty;
            string dataType = string.Empty;
            string varMTText = string.Empty;

            // 如果MT区域被按下
            if (!TestClickModifyVarValue(new Point(mouseArgs.X, mouseArgs.Y), ref varName, ref dataType, ref varMTText))
            {
                return;
            }

            // 找到父窗体
            var parentView = _parentForm as STEditor;
            if (parentView != null)
            {
                parentView.ModifyVarValue(varName, dataType, false);
            }
        }

        /// <summary>
        /// Returns true and fills the three ref values only when monitoring is on and the point
        /// falls in the monitor text band drawn right after a lexem that has a name and a data
        /// type. The band runs from XOffset+Width to XOffset+Width+MTWidth. For example, XOffset
        /// 40, Width 30 and MTWidth 50 give hits from 70 to 120 pixels.
        /// </summary>
        private bool TestClickModifyVarValue(Point ptClick,ref string varName, ref string dataType, ref string varMTText)
        {
            // Callers pass empty strings, so null refs and an empty point are treated as no hit.
            if (!IsMonitor || varName == null || dataType == null || varMTText == null
                            || ptClick.IsEmpty)
            {
                return false;
            }

            // 获取点击位置信息，
            Point point = PointToVirtualPosition(ptClick);

            // 检查行范围
            if (point.Y <= 0 || point.Y > Parser.TotalLines)
            {
                return false;
            }

            // Shifts the pixel X by the scroll position and the text draw offset, so it can be
            // compared with the lexem's XOffset and Width values.
            ptClick.X -= AutoScrollPosition.X;
            ptClick.X -= TextDrawOffset;

            var line = GetLine(point.Y);
            // 当光标点击在某个变量上时查询变量名
            ILexem lexem = line?.FindLexemByColumn(point.X);
            // The loop runs at most twice. The first pass uses the clicked column, and the second
            // uses the column to its left.
            bool bIsMerge = true;
            while (true)
            {
                IRenderedLexem rdLexem = lexem as IRenderedLexem;
                if (lexem != null && rdLexem != null &&
                    !string.IsNullOrEmpty(rdLexem.VarShowName) && !string.IsNullOrEmpty(rdLexem.DataType))
                {
                    if (ptClick.X >= rdLexem.XOffset + rdLexem.Width && ptClick.X <= rdLexem.XOffset + rdLexem.Width + rdLexem.MTWidth)
                    {
                        varName = rdLexem.VarShowName;
                        dataType = rdLexem.DataType;
                        varMTText = rdLexem.MTText;
                        return true;
                    }
                }

                // Stops after the retry, or at column 1, where there is no column to the left.
                if (!bIsMerge || point.X <= 1)
                {
                    break;
                }

                // 实际测量时发现当点击位置在变量后边时候会找不到点击的光标位置，把变量偏移一个光标位置再次尝试
                lexem = line?.FindLexemByColumn(point.X - 1);
                bIsMerge = false;
            }

            return false;
        }

        /// <summary>
        /// Holds seven string columns for variable definitions. TriggerAutoDeclaration clears it
        /// before it works on a line.
        /// </summary>
        private DataTable _varDefineData;

        private void InitVarDefineDataTable()
        {
            _varDefineData.Columns.Add("ScopeCol", typeof(string));
            _varDefineData.Columns.Add("VarNameCol", typeof(string));
            _varDefineData.Columns.Add("TypeCol", typeof(string));
            _varDefineData.Columns.Add("InitCol", typeof(string));
            _varDefineData.Columns.Add("FlagCol", typeof(string));
            _varDefineData.Columns.Add("CommentCol", typeof(string));
            _varDefineData.Columns.Add("InitScopeCol", typeof(string));
        }

        /// <summary>
        /// 显示显示变量ToolTip
        /// </summary>
        void StUpdateContextToolTip(object sender, UpdateTooltipEventArgs e)
        {
            // Text that another handler has already set is left alone, and no tooltip is built
            // while the parent view shows a message box. A hover over a monitor value band shows
            // that value, and any other hover shows the declaration of the variable found by the
            // bridge.
            if (e.Text != string.Empty)
            {
                return;
            }

            if ((_parentForm as STEditor)?.IsMessageBoxActive() == true)
            {
                return;
            }

            string varName = string.Empty;
            string dataType = string.Empty;
            string varMTText = string.Empty;
            if (TestClickModifyVarValue(new Point(e.X, e.Y), ref varName, ref dataType, ref varMTText))
            {
                e.Text = varMTText;
                return;
            }

            // 获取点击位置信息，
            Point point = PointToVirtualPosition(new Point(e.X, e.Y));
            // 检查行范围
            if (point.Y <= 0 || point.Y > Parser.TotalLines)
            {
                return ;
            }

            // Lines without lexems, and columns without a lexem or with empty text, produce no
            // tooltip.
            ILexemLine currentLine = GetLine(point.Y);
            // 当前行无数据
            if (currentLine == null || currentLine.LineLexems.Count == 0)
            {
                return;
            }

            ILexem currLexem = currentLine.FindLexemByColumn(point.X);
            if (currLexem == null)
            {
                return;
            }

            // 点击位置无数据
            if (string.IsNullOrEmpty(currLexem.Text))
            {
                return;
            }

            // The whole line is rebuilt from its lexem texts, so the bridge sees the same text the
            // lexer split.
            string strAllLexem = string.Join("", currentLine.LineLexems.OfType<ILexem>().Select(lex => lex.Text));

            //获取偏移量信息
            int offsetLine = 0;
            string strChecktext = GetCheckString(Text, point.Y, ref offsetLine);
            int innerLineId = point.Y - offsetLine;

            //获取完整表达式
            string strLastString = string.Empty;
            ManagedVariableInfo cVarInfo = null;
            // Without a match from the bridge, or with an empty name, no tooltip is shown.
            if (PlcBridge.ManageWrapper.getVarInfoOfOffset(_parentViewName, strChecktext, strAllLexem, currLexem.Text, innerLineId, point.X, ref cVarInfo) < 0 ||
                cVarInfo == null || string.IsNullOrEmpty(cVarInfo.Name))
            {
                return;
            }

            // A negative ReadCount makes the tooltip fetch the comment from the device data by
            // name instead.
            if (cVarInfo.ReadCount < 0)
            {
                PlcBridge.ManageWrapper.getDevComment(cVarInfo.Name, ref cVarInfo.Comment);
            }

            // 变量类型:全局变量，输出变量，局部变量，函数内部变量
            if (!string.IsNullOrEmpty(cVarInfo.BlockType))
            {
                // Builds text such as "VAR x : INT", followed by one labelled line each for the
                // initial value, address map, comment and default-parameter flag, when each is
                // present.
                e.Text += string.Format("{0} ", cVarInfo.BlockType.Trim());
            }

            // 变量名字
            e.Text += cVarInfo.Name;
            
            // 变量类型
            if (!string.IsNullOrEmpty(cVarInfo.DataType))
            {
                e.Text += string.Format(" : {0}", cVarInfo.DataType);
            }

            // 变量初值
            if (!string.IsNullOrEmpty(cVarInfo.InitValue))
            {
                // 如果初值长度超过规定的长度，使用指定字符串代替
                if (cVarInfo.InitValue.Length > _maxTipInitLen)
                {
                    // The replacement is written into cVarInfo, so the long value is not shown in
                    // the tooltip.
                    cVarInfo.InitValue = Languange.GetString("STR_36152", "PLCWinForm", "STR");
                }

                e.Text += string.Format("\n{0}:{1}", Languange.GetString("STR_36137", "PLCWinForm", "STR"), cVarInfo.InitValue);
            }

            // 变量映射地址
            if (!string.IsNullOrEmpty(cVarInfo.AddrMap))
            {
                e.Text += string.Format("\n{0}:{1}", Languange.GetString("STR_36139", "PLCWinForm", "STR"), cVarInfo.AddrMap);
            }

            // 变量注释
            if (!string.IsNullOrEmpty(cVarInfo.Comment))
            {
                e.Text += string.Format("\n{0}:{1}", Languange.GetString("STR_36138", "PLCWinForm", "STR"), cVarInfo.Comment);
            }

            // 是否默认参数
            if (cVarInfo.SupportEmptyParam > 0)
            {
                // A value of 1 shows text STR_7013, and any larger value shows STR_7014.
                e.Text += string.Format("\n{0}:{1}", Languange.GetString("STR_7017", "InstructEditWnd", "STR"),
                    cVarInfo.SupportEmptyParam == 1 ?
                    Languange.GetString("STR_7013", "InstructEditWnd", "STR") : Languange.GetString("STR_7014", "InstructEditWnd", "STR"));
            }

            // 数据类型
            if (cVarInfo.MemberList != null && cVarInfo.MemberList.Count > 0)
            {
                // At most 20 members are listed. With 25 members, 20 lines are shown and the 21st
                // pass adds "  ..." and stops.
                int maxNum = 20; // 值能显示20个
                e.Text += string.Format("\n{0}:", Languange.GetString("STR_36140", "PLCWinForm", "STR"));
                for (int i = 0; i < cVarInfo.MemberList.Count; i++)
                {
                    if (i >= maxNum)
                    {
                        e.Text += "\n";
                        e.Text += "  ...";
                        break;
                    }

                    e.Text += "\n";
                    string strMemberInfo = string.Empty;
                    strMemberInfo += "  ";

                    ManagedVariableInfo memberInfo = cVarInfo.MemberList[i];

                    // 变量类型:全局变量，输出变量，局部变量，函数内部变量
                    if (!string.IsNullOrEmpty(memberInfo.BlockType))
                    {
                        // Each member line reads like "  VAR_INPUT a : INT; //comment", and empty
                        // parts are left out.
                        strMemberInfo += string.Format("{0} ", memberInfo.BlockType.Trim());
                    }

                    // 变量名字
                    if (!string.IsNullOrEmpty(memberInfo.Name))
                    {
                        strMemberInfo += string.Format("{0} ", memberInfo.Name);
                    }

                    // 变量类型
                    if (!string.IsNullOrEmpty(memberInfo.DataType))
                    {
                        strMemberInfo += string.Format(": {0}; ", memberInfo.DataType);
                    }

                    // 变量注释
                    if (!string.IsNullOrEmpty(memberInfo.Comment))
                    {
                        strMemberInfo += string.Format("//{0}", memberInfo.Comment);
                    }

                    // 是否默认参数
                    if (memberInfo.SupportEmptyParam > 0)
                    {
                        strMemberInfo += string.Format(" ({0}:{1})", Languange.GetString("STR_7017", "InstructEditWnd", "STR"),
                            memberInfo.SupportEmptyParam == 1 ?
                            Languange.GetString("STR_7013", "InstructEditWnd", "STR") : Languange.GetString("STR_7014", "InstructEditWnd", "STR"));
                    }

                    e.Text += strMemberInfo;
                }
            }
            
        }

        /// <summary>
        /// The zoom handler is removed before the base dispose, so a zoom change raised during
        /// teardown no longer reaches this control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            ZoomFactorChanged -= OnZoomFactorChanged;
            base.Dispose(disposing);
        }

        public void TriggerAutoDeclaration(object sender,TextChangedEventArgs e)
        {
            // Works only on a line the parser knows and only when the parent view allows auto
            // declaration.
            if (e.StartLine > Parser.TotalLines)
            {
                return;
            }

            if ((_parentForm as STEditor)?.CanAutoDeclar() != true)
            {
                return;
            }

            string lineText = GetLineText(e.StartLine);
            if (string.IsNullOrEmpty(lineText))
            {
                return;
            }

            //获取偏移量信息
            int offsetLine = 0;
            // The bridge gets the statement snippet, not the whole text. innerLineID is the
            // changed line counted within that snippet.
            string strChecktext = GetCheckString(Text, e.StartLine, ref offsetLine);

            _varDefineData.Clear();

            List<ManagedVariableInfo> listAutoDefine = new List<ManagedVariableInfo>();

            int innerLineID = e.StartLine - offsetLine;

            // 插入DataTable
            if (PlcBridge.ManageWrapper.getSTAutoCreateVarinfo(_parentViewName, strChecktext, listAutoDefine) >= 0)
            {
                string strMultiDefine = string.Empty;
                List<ManagedVariableInfo> listLineDefine = new List<ManagedVariableInfo>();
                
                // Keeps only the candidates on the changed line whose names the bridge accepts.
                // The break assumes the list is ordered by StartLineNumber.
                foreach (var piece in listAutoDefine)
                {
                    if (piece.StartLineNumber < innerLineID)
                    {
                        continue;
                    }

                    if (piece.StartLineNumber > innerLineID)
                    {
                        break;
                    }

                    string strValid = string.Empty;
                    if (PlcBridge.ManageWrapper.CVarDataMgr_isValidVarName(piece.Name, ref strValid) < 0)
                    {
                        continue;
                    }

                    listLineDefine.Add(piece);
                }

                if (strMultiDefine.Length > 0)
                {
                    strMultiDefine.Remove(strMultiDefine.Length - 1, 1);
                    string strTitle = Languange.GetString("MSG_12046", "PLCEditor", "MSG");
                    if (strTitle.Contains("%s"))
                    {
                        strTitle = strTitle.Replace("%s", strMultiDefine);
                    }

                    PlcBridge.ManageWrapper.showMessageBox(strTitle, (int)MessageType.MT_WARNING);
                    return;
                }

                bool bModified = false;
                var mapRename = new Dictionary<string, string>();
                var listDeclare = new List<ManagedVariableInfo>();
                foreach (var variable in listLineDefine)
                {
                    // A candidate without a block type is offered as a local "VAR".
                    if (variable.BlockType.Length == 0)
                    {
                        variable.BlockType = "VAR";
                    }

                    string strGroupName = (_parentForm as STEditor)?.ParentViewName ?? string.Empty;
                    string strSaveGroup = string.Empty;
                    string strSaveType = string.Empty;

                    // 第一个是原类型，第二个是传出参数
                    string strDataType = variable.DataType;
                    string strVarName = variable.Name;

                    // A block type such as "VAR_GLOBAL G1" gives the group "G1" and the block
                    // "VAR_GLOBAL", and the dialog then shows "G1.x". Without a space, the group
                    // defaults to "GVL".
                    if (variable.BlockType.Contains("VAR_GLOBAL"))
                    {
                        strGroupName = "GVL";
                        int index = variable.BlockType.IndexOf(" ");
                        if (index >= 0)
                        {
                            strGroupName = variable.BlockType.Substring(index + 1);
                            variable.BlockType = "VAR_GLOBAL";
                        }

                        strVarName = strGroupName + "." + strVarName;
                    }

                    IntPtr parentWndPtr = (_parentForm as STEditor)?.ParentViewPtr ?? IntPtr.Zero;
                    // The dialog returns the chosen block type, group and data type through the
                    // refs. A negative return skips this variable and leaves bModified unchanged.
                    if (PlcBridge.ManageWrapper.showCVarAutoCreateDlg(parentWndPtr, strVarName, ref strSaveType, ref strSaveGroup, ref strDataType) >= 0)
                    {
                        //需要重命名
                        if (variable.BlockType != strSaveType ||
                            strGroupName != strSaveGroup)
                        {
                            // Builds the old and new names for the rename map. For example, moving
                            // x from global group G1 to a local VAR maps "G1.x" to "x".
                            string strKey = string.Empty;
                            if (variable.BlockType.Contains("VAR_GLOBAL"))
                            {
                                strKey = strGroupName + "." + variable.Name;
                            }
                            else
                            {
                                strKey = variable.Name;
                            }

                            string strValue = string.Empty;
                            if (strSaveType.Contains("VAR_GLOBAL"))
                            {
                                strValue = strSaveGroup + "." + variable.Name;
                            }
                            else
                            {
                                strValue = variable.Name;
                            }

                            // Dictionary.Add throws on a repeated key, so two candidates with the
                            // same old name in one line would stop the loop.
                            mapRename.Add(strKey, strValue);
                        }

                        // A variable of this POU goes to its declaration part; a global one stays in its GVL.
                        if (strSaveGroup == _parentViewName)
                        {
                            listDeclare.Add(new ManagedVariableInfo { Name = variable.Name, BlockType = strSaveType, DataType = strDataType });
                        }

                        // Set for every accepted dialog, even one that needs no declaration and no
                        // rename.
                        bModified = true;
                    }
                }

                if (bModified)
                {
                    var pouView  = _parentForm as STEditor;
                    if (pouView != null)
                    {
                        pouView.UpdateDeclare(listDeclare);
                        // Declarations are updated first, and then names in the changed line are
                        // rewritten. lineText is passed by ref, so the parent can write back the
                        // new line.
                        pouView.ReplaceGlobalVar(mapRename, e.StartLine, ref lineText);
                    }
                }

                // Focus returns to the parent view whenever the bridge query succeeded, whether or
                // not any variable was declared.
                _parentForm.Focus();
            }
        }
        /// <summary>
        /// 注释当前选中内容
        /// </summary>
        public void CommentSelBlock()
        {
            // All inserts form one undo group, so a single undo removes every "//" added here.
            var ptCurrent = CurrentPosition;

            UndoGroupOpen();
            if(Selection != null)
            {
                // Ordering by VirtualLine lets the selection run either way. When start and end
                // are on one line, both refer to that line.
                var start = Selection.Start.VirtualLine < Selection.End.VirtualLine? Selection.Start : Selection.End;
                var end = Selection.Start.VirtualLine > Selection.End.VirtualLine ? Selection.Start : Selection.End;
                //for 循环每一行添加//
                for(int i = start.VirtualLine; i <= end.VirtualLine; i++)
                {
                    // Inserts at column 1 of each line, before any indentation, so "  x;" becomes
                    // "//  x;".
                    TextInsertInternal(i, 1, "//", true);
                }
            }
            else
            {
                TextInsertInternal(CurrentLine, 1, "//", true);
            }
            UndoGroupClose();
            // The caret moves two columns right, to stay after the same character on its own line.
            ptCurrent.X += 2;
            CurrentPosition = ptCurrent;
        }
        /// <summary>
        /// 取消注释选择块
        /// </summary>
        public void CancelCommentBlock()
        {
            // Removes one leading "//" from each line within a single undo group. Block comment
            // marks inside a selection are stripped as well.
            var ptCurrent = CurrentPosition;

            UndoGroupOpen();
            if (Selection != null)
            {
                var start = Selection.Start.VirtualLine < Selection.End.VirtualLine ? Selection.Start : Selection.End;
                var end = Selection.Start.VirtualLine > Selection.End.VirtualLine ? Selection.Start : Selection.End;
                
                // Only when the selection holds both "(*" and "*)" are the marks stripped and the
                // selection rewritten, before the per-line pass.
                string str = SelectedText;
                if(str.Contains("(*") && str.Contains("*)"))
                {
                    str = RemoveMutiComment(str);
                    SelectedText = str;
                }
                //for 循环每一行删除//
                int index = -1;
                for (int i = start.VirtualLine; i <= end.VirtualLine; i++)
                {
                    // Only a "//" that begins the line, after any indent, is removed; a comment
                    // after code stays.
                    index = GetLineText(i).IndexOf("//");
                    if (index != -1 && GetLineText(i).TrimStart().StartsWith("//"))
                    {

                        //列号+1 为删除的起始位置，+3 为删除的结束位置
                        TextDeleteInternal(i, index + 1, i, index + 3,true);
                    }
                }
                // In the selection case the caret always moves left two columns, while in the
                // single-line case it moves only when a mark was removed.
                ptCurrent.X -= 2;
            }
            else
            {
                int indexCurrent = -1;
                // IndexOf finds the first "//", and the TrimStart check makes sure that this is
                // the one at the start of the line.
                indexCurrent = GetLineText(CurrentLine).IndexOf("//");
                if (indexCurrent != -1 && GetLineText(CurrentLine).TrimStart().StartsWith("//"))
                {

                    //列号+1 为删除的起始位置，+3 为删除的结束位置
                    TextDeleteInternal(CurrentLine, indexCurrent + 1, CurrentLine, indexCurrent + 3,true);
                    ptCurrent.X -= 2;

                }
            }
            UndoGroupClose();
            CurrentPosition = ptCurrent;
        }


        /// <summary>
        /// Each image is copied under its key. Completion items later look images up by "keyword",
        /// "Default" or their data type name, so the list given to InitConfig needs those keys.
        /// </summary>
        public int LoadAutoImage(bool bInit)
        {
            if (!bInit)
            {
                return -1;
            }

            for (int i = 0; i < _imageList.Images.Count; i++)
            {
                string strKey = _imageList.Images.Keys[i];
                ContextChoiceController.Images.AddImage(strKey, _imageList.Images[strKey]);
            }

            return 0;
        }

        /// <summary>
        /// Without bInit the handlers are not attached and -1 is returned. A second call with bInit
        /// true attaches every handler a second time.
        /// </summary>
        public int LoadAutoComplete(bool bInit)
        {
            if(!bInit)
            {
                return -1;
            }

            ContextChoiceOpen += StContextChoiceOpen;
            ContextChoiceClose += StContextChoiceClose;
            ContextChoiceBeforeOpen += StContextChoiceBeforeOpen;
            ContextChoiceItemSelected += StContextChoiceSelected;
            ContextChoiceSelectedTextInsert += StContextChoiceInsert;

            ContextChoiceUpdate += StContextChoiceUpdate;

            return 0;
        }

        /// <summary>
        /// Closes the list when nothing is selected. It also closes when the caret sits one column
        /// left of where the list was filled on the same line; for example, filling at column 8 and
        /// then a backspace to column 7 closes it.
        /// </summary>
        public void StContextChoiceUpdate(IContextChoiceController controller)
        {
            // 没有选中项时关闭智能提示
            if (controller.SelectedItem == null)
            {
                CloseContextChoice();
                return;
            }

            // 当前是不是用户输入变量
            if (CurrentPosition.X == _autoCrrPoint.X - 1)
            {
                if (CurrentPosition.Y == _autoCrrPoint.Y)
                {
                    CloseContextChoice();
                }
            }
        }

        public void StContextChoiceInsert(IContextChoiceController sender, ContextChoiceTextInsertEventArgs e)
        {
            string str = e.InsertText;
            // The caret is saved first, so ProcessCursorAndInsertText can offset it from here and
            // StContextChoiceClose can put it there.
            _currentPoint = CurrentPosition;

            // Declaration parts look the word up in DicUpAutoComplete and body parts in
            // DicDownAutoComplete. A fragment replaces the inserted word with its expanded text,
            // and the caret target moves to its '^' marker.
            if (_bIsDeclar)
            {
                if(StLexer.DicUpAutoComplete.TryGetValue(str, out FragmentInfo sInfo))
                {
                    // STRUCT expands only in a custom ST frame and UNION only in a custom UN
                    // frame. Otherwise the plain word is inserted.
                    if (str.Equals("STRUCT") && _pouType != (int)PouTypeFrame.PLC_FRAME_CUSTOM_ST)
                    {
                        return;
                    }

                    if (str.Equals("UNION") && _pouType != (int)PouTypeFrame.PLC_FRAME_CUSTOM_UN)
                    {
                        return;
                    }
                    
                    string strAuto = string.Join(string.Empty, sInfo.ListAutoCompelete);
                    ProcessCursorAndInsertText(ref strAuto);
                    e.InsertText = strAuto;
                }
            }
            else
            {
                if (StLexer.DicDownAutoComplete.TryGetValue(str, out FragmentInfo dInfo))
                {

                    string strAuto = string.Join(string.Empty, dInfo.ListAutoCompelete);
                    ProcessCursorAndInsertText(ref strAuto);
                    e.InsertText = strAuto;
                }
                else
                {
                    // In a body, a word without a fragment falls back to the item's own
                    // InsertContent, when that is not empty.
                    if (!string.IsNullOrEmpty(e.SelectedItem.InsertContent))
                    {
                        e.InsertText = e.SelectedItem.InsertContent;
                    }
                }
            }
        }

        public void StContextChoiceSelected(IContextChoiceController sender, ContextChoiceItemSelectedEventArgs e)
        {
        }
        /// <summary>
        /// 判断是否禁用的菜单项，灰化显示，不对应真正的菜单项是否创建显示
        /// </summary>
        /// <param name="contextMenuProvider"></param>
        public void IsEnableItem(IContextMenuProvider contextMenuProvider)
        {
            // Only disables items, never enables them. Items are found by their localized caption,
            // so these strings must match the ones ContextFillMenu adds; for example, STR_36009 is
            // the undo item.
            bool bExistedSel = !string.IsNullOrEmpty(SelectedText);
            if (!CanUndo || ReadOnly)
            {
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36009", "PLCWinForm", "STR"), false);
            }

            if (!CanRedo || ReadOnly)
            {
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36010", "PLCWinForm", "STR"), false);
            }

            if (!bExistedSel || ReadOnly || !CanCut)
            {
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36011", "PLCWinForm", "STR"), false);
            }

            if (!bExistedSel || !CanCopy)
            {
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36012", "PLCWinForm", "STR"), false);
            }

            if (ReadOnly || !CanPaste)
            {
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36013", "PLCWinForm", "STR"), false);
            }

            // The monitor actions, such as add to monitor and jump to FB instance, are greyed out
            // unless monitoring is on.
            if (!IsMonitor || CurrentPosition.IsEmpty)
            {
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36015", "PLCWinForm", "STR"), false);
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36029", "PLCWinForm", "STR"), false);
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36026", "PLCWinForm", "STR"), false);
            }

            if (ReadOnly)
            {
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36016", "PLCWinForm", "STR"), false);
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36017", "PLCWinForm", "STR"), false);
            }

            // Import and export are offered only for GVL, PROGRAM, FB and FC parts that are not
            // read-only. Export is also greyed out when the text is blank.
            if ((_pouType != (int)PouTypeFrame.PLC_FRAME_GVL 
                && _pouType != (int)PouTypeFrame.PLC_FRAME_PROGRAM
                && _pouType != (int)PouTypeFrame.PLC_FRAME_FB
                && _pouType != (int)PouTypeFrame.PLC_FRAME_FC) || ReadOnly)
            {
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36030", "PLCWinForm", "STR"), false);
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36031", "PLCWinForm", "STR"), false);
            }

            if (string.IsNullOrEmpty(Text.Trim()))
            {
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36031", "PLCWinForm", "STR"), false);
            }

            if(CurrentPosition.IsEmpty)
            {
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36027", "PLCWinForm", "STR"), false);
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36028", "PLCWinForm", "STR"), false);
            }
        }

        /// <summary>
        /// 查找变量
        /// </summary>
        /// <param name="pouName">POU名称</param>
        /// <param name="declar">是否声明查找</param>
        /// <param name="text">查找内容</param>
        /// <param name="caseSensitive">区分大小写</param>
        /// <param name="wholeWord">整词匹配</param>
        /// <param name="searchInHidden">搜索隐藏文本(?)</param>
        /// <param name="searchUp">向上查找</param>
        /// <param name="findAll">全匹配</param>
        /// <param name="preLineNumber">之前查找的行号</param>
        /// <param name="preColNumber">之前查找的列号</param>
        /// <param name="results">结果集</param>
        /// <returns></returns>
        public FindNextResult Find(string pouName, bool declar, string text, bool caseSensitive, bool wholeWord, bool searchInHidden, bool searchUp, bool findAll, int preLineNumber, int preColNumber, List<SRResult> results)
        {
            // With findAll, every match is appended to results and Success is returned even when
            // none is found. Otherwise the search starts at the previous position, marks the first
            // match and returns Success or Failed.
            if(text.Length == 0)
            {
                return FindNextResult.Failed;
            }

            // TextToFind is set before the regex is built, so the base control keeps the last
            // search string.
            TextToFind = text;

            // 构造正则表达式
            Regex regex = CreateSearchRegex(text, caseSensitive, wholeWord, searchUp);
            if (regex == null)
            {
                return FindNextResult.Failed;
            }

            // 备份文本用于查找
            string[] items = Text.Split(new string[] { "\n" }, StringSplitOptions.None);
            if (items.Count() == 0)
            {
                return FindNextResult.Failed;
            }

            // 全匹配查找
            if (findAll)
            {
                // Walks the lines from the last one upward or from the first one downward. Lines
                // are 0-based here and 1-based in results.
                int lineIndex = searchUp ? items.Count() - 1 : 0;
                while (lineIndex >= 0 && lineIndex < items.Count())
                {
                    MatchCollection mc = regex.Matches(items[lineIndex]);
                    string strnewtxt = string.Empty;
                    for (int i = 0; i < mc.Count; i++)
                    {
                        strnewtxt = mc[i].Value;

                        ILexemLine txtline = GetLine(lineIndex + 1);
                        if (txtline != null)
                        {
                            string lexemText = string.Empty;

                            // 返回的结果要是词素对应的Text
                            foreach (ILexem lex in txtline.LineLexems)
                            {
                                // Collects the lexems from the one holding the match start onward
                                // until the text is at least as long as the match. For example,
                                // "count" found in "cnt := count1;" reports "count1".
                                if (lex.Column + lex.Length - 1 >= mc[i].Index + 1)
                                {
                                    lexemText = lexemText + lex.Text;
                                    if (lexemText.Length >= strnewtxt.Length)
                                    {
                                        break;
                                    }
                                }
                            }

                            if (!string.IsNullOrEmpty(lexemText))
                            {
                                strnewtxt = lexemText;
                            }
                        }

                        results.Add(new SRResult(lineIndex + 1, mc[i].Index + 1, 0, declar ? (int)STCommon.PouType.PT_DECL_SEARCH :
                            (int)STCommon.PouType.PT_BODY_SEARCH, text.Length, pouName, strnewtxt, string.Empty));
                    }

                    // 移动到下一行
                    if (searchUp)
                    {
                        lineIndex--;
                    }
                    else
                    {
                        lineIndex++;
                    }
                }
            }
            // 翻页查找
            else
            {
                // preLineNumber and preColNumber are 1-based, and zero or less means the search
                // starts at the edge of the text. Only the first line is cut at maxIndex; setting
                // it to -1 afterwards makes later lines be searched whole.
                int lineIndex = preLineNumber <= 0 ? (searchUp ? items.Count() - 1 : 0) : preLineNumber - 1;
                int maxIndex = preColNumber <= 0 ? 0 : preColNumber - 1;
                while (lineIndex >= 0 && lineIndex < items.Count())
                {
                    string strItem = items[lineIndex];
                    // Searching down keeps the text from the previous column, and searching up
                    // keeps the text before it. With RightToLeft, Match then returns the rightmost
                    // match in the kept part.
                    if (maxIndex >= 0 && maxIndex <= strItem.Length)
                    {
                        strItem = searchUp ? strItem.Substring(0, maxIndex) : strItem.Substring(maxIndex, strItem.Length - maxIndex);
                    }

                    Match mc = regex.Match(strItem);
                    if (mc.Success)
                    {
                        // When searching down, the line was cut at maxIndex, so the match index is
                        // shifted back by maxIndex. Example: preColNumber 5 gives maxIndex 4, and
                        // a match at index 2 of the cut string is column 2 + 1 + 4 = 7. When
                        // searching up, or when the line was searched whole, the kept part starts at
                        // column 1, so no shift is needed.
                        int nResultCol = !searchUp && maxIndex >= 0 && maxIndex <= items[lineIndex].Length ? (mc.Index + 1 + maxIndex) : (mc.Index + 1);
                        results.Add(new SRResult(lineIndex + 1, nResultCol, 0, declar ? (int)STCommon.PouType.PT_DECL_SEARCH :
                            (int)STCommon.PouType.PT_BODY_SEARCH, text.Length, pouName, mc.Value, string.Empty));

                        // The marked span is text.Length long, starting at the result column.
                        // MarkSearchResult receives the search direction.
                        FindResult searchResult = new FindResult();

                        searchResult.Result = mc;
                        searchResult.StartPoint = Parser.BaseStream.GetParsePoint(lineIndex + 1, nResultCol, true);
                        searchResult.EndPoint = Parser.BaseStream.GetParsePoint(lineIndex + 1, nResultCol + text.Length, true);

                        MarkSearchResult(searchResult,searchUp);
                        return FindNextResult.Success;
                    }

                    // 移动到下一行
                    if (searchUp)
                    {
                        lineIndex--;
                    }
                    else
                    {
                        lineIndex++;
                    }

                    maxIndex = -1;
                }

                // When no line matches, the selection is cleared, so an earlier match is no longer
                // highlighted.
                SelectionCancel();
                return FindNextResult.Failed;
            }

            return FindNextResult.Success;
        }

        /// <summary>
        /// 替换操作如果findAll为true，那么全匹配替换，否则由preLineNumber和preColNumber计算出开始位置然后替换为第一个匹配项
        /// </summary>
        /// <param name="pouName">POU名称</param>
        /// <param name="declar">声明替换或程序替换</param>
        /// <param name="findText">查找文本</param>
        /// <param name="replaceText">替换文本</param>
        /// <param name="caseSensitive">大小写敏感</param>
        /// <param name="wholeWord">整词匹配</param>
        /// <param name="searchInHidden">向上匹配(?)</param>
        /// <param name="searchUp">向上查找</param>
        /// <param name="replaceAll">全部替换</param>
        /// <param name="preLineNumber">之前替换的行号</param>
        /// <param name="preColNumber">之前替换的列号</param>
        /// <param name="results">返回带替换的集合</param>
        /// <returns></returns>
        public FindNextResult Replace(string pouName, bool declar, string findText, string replaceText, bool caseSensitive, bool wholeWord, bool searchInHidden, bool searchUp,
            bool replaceAll, int preLineNumber, int preColNumber, List<SRResult> results)
        {
            // Every change happens inside one undo group, which is closed on success and cancelled
            // when nothing matched. Replace-all rewrites the lines and assigns Text once, and a
            // single replace changes only the first match from the previous position.
            if(findText.Length == 0)
            {
                return FindNextResult.Failed;
            }
            
            TextToFind = findText;

            // 构造正则表达式
            Regex regex = CreateSearchRegex(findText, caseSensitive, wholeWord, searchUp);
            if (regex == null)
            {
                return FindNextResult.Failed;
            }

            // 备份文本用于查找
            string[] items = Text.Split(new string[] { "\n" }, StringSplitOptions.None);
            if(items.Count() == 0)
            {
                return FindNextResult.Failed;
            }

            // 标注替换步骤为一次撤销
            UndoGroupOpen();

            // 全部替换
            if (replaceAll)
            {
                bool bMatch = false;
                List<SRResult> tempResults = new List<SRResult>();
                int lineIndex = searchUp ? items.Count() - 1 : 0;
                while (lineIndex >= 0 && lineIndex < items.Count())
                {
                    // Each line is replaced in memory. The full text is assigned only after all
                    // lines are done.
                    MatchCollection mc = regex.Matches(items[lineIndex]);
                    if (mc.Count > 0)
                    {
                        bMatch = true;
                        string strnewtxt = items[lineIndex];
                        int offset = 0;
                        for (int i = 0; i < mc.Count; i++)
                        {
                            // Searching down, each replacement shifts later matches by the length
                            // difference. For example, replacing "ab" with "xyz" in "ab ab" uses
                            // columns 1 and then 3+1, giving "xyz xyz" with results at columns 1
                            // and 5.
                            int nResultCol = mc[i].Index + offset;
                            strnewtxt = strnewtxt.Substring(0, nResultCol) + replaceText + strnewtxt.Substring(nResultCol + mc[i].Value.Length);
                            tempResults.Add(new SRResult(lineIndex + 1, nResultCol + 1, 0, declar ? (int)STCommon.PouType.PT_DECL_SEARCH :
                                (int)STCommon.PouType.PT_BODY_SEARCH, replaceText.Length, pouName, mc[i].Value, replaceText));
                            // Searching up, matches come rightmost first, so replacing them leaves
                            // earlier indexes unchanged and the offset stays 0.
                            offset = searchUp ? offset : offset + replaceText.Length - findText.Length;
                        }
                        items[lineIndex] = strnewtxt;
                    }
                    if (searchUp)
                    {
                        lineIndex--;
                    }
                    else
                    {
                        lineIndex++;
                    }
                }

                if (bMatch && tempResults.Count > 0)
                {
                    // 补偿置换文本折字数
                    if (searchUp)
                    {
                        // Searching up, the recorded columns are the ones from before the
                        // replacement. Each result on a line is shifted by the number of matches
                        // to its left times the length difference.
                        int currentOutLineNum = -1;
                        var colNumberList = new List<SRResult>();
                        foreach (var value in tempResults)
                        {
                            if (currentOutLineNum != value.LineNumber)
                            {
                                if (colNumberList.Count > 1)
                                {
                                    foreach (var (lineResult, indexInList) in colNumberList.Select((item, i) => (item, i)))
                                    {
                                        // For "ab" replaced by "xyz" in "ab ab" searching up, the
                                        // results come as column 4 and then column 1. With a count
                                        // of 2, the first becomes 4+1×1=5 and the second stays 1,
                                        // which matches the new text.
                                        lineResult.ColNumber += (colNumberList.Count - indexInList - 1) * (replaceText.Length - findText.Length);
                                    }
                                }

                                colNumberList.Clear();
                                colNumberList.Add(value);
                            }
                            else
                            {
                                colNumberList.Add(value);
                            }

                            currentOutLineNum = value.LineNumber;
                        }

                        // 处理最后一行的残余
                        if (colNumberList.Count > 1)
                        {
                            foreach (var (lineResult, indexInList) in colNumberList.Select((value, i) => (value, i)))
                            {
                                lineResult.ColNumber += (colNumberList.Count - indexInList - 1) * (replaceText.Length - findText.Length);
                            }
                        }
                    }

                    results.AddRange(tempResults);
                    // Setting Text once puts the whole replacement inside the open undo group.
                    Text = string.Join("\n", items);
                }

                if (bMatch)
                {
                    UndoGroupClose();
                    return FindNextResult.Success;
                }

                // Nothing matched, so the undo group is dropped and NotFound is returned.
                UndoGroupCancel();
                return FindNextResult.NotFound;
            }
            // 首次替换
            else
            {
                // 起始行
                int lineIndex = preLineNumber <= 0 ? (searchUp ? items.Count() - 1 : 0) : preLineNumber - 1;
                // 起始位置
                int maxIndex = preColNumber <= 0 ? 0 : preColNumber - 1;

                // Finds the first match with the same start rules and column shift as Find.
                while (lineIndex >= 0 && lineIndex < items.Count())
                {
                    string item = items[lineIndex];
                    if(maxIndex >= 0 && maxIndex <= item.Length)
                    {
                        item = searchUp ? item.Substring(0, maxIndex) : item.Substring(maxIndex, item.Length - maxIndex);
                    }

                    Match mc = regex.Match(item);
                    if (mc.Success)
                    {
                        int nResultCol = !searchUp && maxIndex >= 0 && maxIndex <= items[lineIndex].Length ? (mc.Index + 1 + maxIndex) : (mc.Index + 1);
                        results.Add(new SRResult(lineIndex + 1, nResultCol, 0, declar ? (int)STCommon.PouType.PT_DECL_SEARCH :
                            (int)STCommon.PouType.PT_BODY_SEARCH, replaceText.Length, pouName, mc.Value, replaceText));

                        // nResultCol is 1-based, so 1 is subtracted for Substring, and the matched
                        // text is replaced by its real length.
                        items[lineIndex] = items[lineIndex].Substring(0, nResultCol - 1) + replaceText + items[lineIndex].Substring(nResultCol - 1 + mc.Value.Length);
                        Text = string.Join("\n", items);

                        FindResult searchResult = new FindResult();

                        searchResult.Result = mc;
                        searchResult.StartPoint = Parser.BaseStream.GetParsePoint(lineIndex + 1, nResultCol, true);
                        // The marked span covers the replacement text, not the old match.
                        searchResult.EndPoint = Parser.BaseStream.GetParsePoint(lineIndex + 1, nResultCol + replaceText.Length, true);

                        MarkSearchResult(searchResult, searchUp);
                        UndoGroupClose();
                        return FindNextResult.Success;
                    }
                    // 移动到下一行
                    if (searchUp)
                    {
                        lineIndex--;
                    }
                    else
                    {
                        lineIndex++;
                    }
                    maxIndex = -1;
                }

                UndoGroupCancel();
                SelectionCancel();
                return FindNextResult.NotFound;
            }
        }

        /// <summary>
        /// A declaration editor always forces the next completion rebuild, whatever flag is passed.
        /// </summary>
        public void ReceiveVarChange(bool bIsVarChange)
        {
            _bVarChange = bIsVarChange;
            if (_bIsDeclar)
            {
                _bVarChange = true;
            }
        }

        #endregion
        #region override

        /// <summary>
        /// _isChangeCursor is true for the duration of the base paste, so a completion close raised
        /// meanwhile restores the saved caret. It is then cleared.
        /// </summary>
        public override void Paste()
        {
            _isChangeCursor = true;
            base.Paste();
            _isChangeCursor = false;
        }

        #endregion

        #region
        /// <summary>
        /// Converts a pixel point to a line and column. Points outside the parsed lines, and the
        /// current position itself, leave the caret alone.
        /// </summary>
        public void SetCursorPos(Point pt)
        {
            Point virtualPt = PointToVirtualPosition(pt);
            if ((virtualPt.Y <= 0 || virtualPt.Y > Parser.TotalLines) || CurrentPosition == virtualPt)
            {
                return;
            }

            CurrentPosition = virtualPt;
        }

        /// <summary>
        /// 发送监控消息
        /// </summary>
        /// <param name="sVarName"></param>
        protected void VarSelectedToMonitor(string sVarName)
        {
            OnVarSelected?.Invoke(sVarName, string.Empty, 1, false);
        }
        #endregion

        #region private method

        private void StEditor_SizeChanged(object sender, EventArgs e)
        {
            Console.WriteLine("111");
        }

        /// <summary>
        /// 从给定的文本和搜索条件构造正则表达式
        /// </summary>
        /// <param name="text">查找文本</param>
        /// <param name="matchCase">是否区分大小写</param>
        /// <param name="wholeWord">全字匹配</param>
        /// <param name="searchUp">是否向上查找(?)</param>
        /// <returns>正则表达式</returns>
        private Regex CreateSearchRegex(string text, bool matchCase, bool wholeWord, bool searchUp)
        {
            // Returns null for an empty string. Otherwise the text is escaped, so it matches
            // literally.
            string findString = text;
            if (findString == string.Empty)
            {
                return null;
            }

            RegexOptions rgOptions = RegexOptions.None;
            findString = Regex.Escape(findString);

            if (!matchCase)
            {
                rgOptions |= RegexOptions.IgnoreCase;
            }

            // RightToLeft makes Match return the last occurrence in a string, which Find and
            // Replace rely on when searching up.
            if (searchUp)
            {
                rgOptions |= RegexOptions.RightToLeft;
            }

            // ExplicitCapture keeps the unnamed groups in the lookarounds from capturing, so only
            // the named group remains.
            RegexOptions options = rgOptions | RegexOptions.ExplicitCapture;

            if (wholeWord)
            {
                // A whole word must have a non-word character or a line edge on both sides. For
                // example, "cnt" matches in "a:=cnt;" but not in "cnt1".
                findString = string.Format(@"(?<=(^|\W))(?<{0}>{1})(?=(\W|$))", "Grp_4A719BA8B7594cb08B1779B91851604D", findString);
            }

            return new Regex(findString, options);
        }

        /// <summary>
        /// Runs on key up and matches the Ctrl+K and Ctrl+U shortcuts shown in the context menu.
        /// </summary>
        private void KeyAccesstor(Object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.K && e.Control)
            {
                CommentSelBlock();
            }

            if (e.KeyCode == Keys.U && e.Control)
            {
                CancelCommentBlock();
            }
        }

        /// <summary>
        /// The menu is rebuilt each time it opens, so the item states reflect the caret, the
        /// selection and the bridge at that moment.
        /// </summary>
        private void ContextFillMenu(Object sender, EventArgs e)
        {
            ContextMenuManager manager = (ContextMenuManager)sender;

            // 清除菜单内容
            manager.ClearMenu();
            // 显示默认菜单
            manager.AddMenuItem(Languange.GetString("STR_36009", "PLCWinForm", "STR"), new EventHandler(OpUndo));
            manager.AddMenuItem(Languange.GetString("STR_36010", "PLCWinForm", "STR"), new EventHandler(OpRedo));
            manager.AddSeparator();
            manager.AddMenuItem(Languange.GetString("STR_36011", "PLCWinForm", "STR"), new EventHandler(OpCut));
            manager.AddMenuItem(Languange.GetString("STR_36012", "PLCWinForm", "STR"), new EventHandler(OpCopy));
            manager.AddMenuItem(Languange.GetString("STR_36013", "PLCWinForm", "STR"), new EventHandler(OpPaste));
            manager.AddSeparator();
            manager.AddMenuItem(Languange.GetString("STR_36014", "PLCWinForm", "STR"), new EventHandler(OpSelAll));
            manager.AddMenuItem(Languange.GetString("STR_36018", "PLCWinForm", "STR"), new EventHandler(OpExpendAll));
            manager.AddMenuItem(Languange.GetString("STR_36019", "PLCWinForm", "STR"), new EventHandler(OpCollapseAll));
            manager.AddMenuItem(Languange.GetString("STR_36016", "PLCWinForm", "STR"), new EventHandler(AnnotateSelBlock));
            manager.AddMenuItem(Languange.GetString("STR_36017", "PLCWinForm", "STR"), new EventHandler(CancelNoteSelBlock));
            manager.AddSeparator();
            manager.AddMenuItem(Languange.GetString("STR_36027", "PLCWinForm", "STR"), new EventHandler(JumpToVarLocation));
            manager.AddMenuItem(Languange.GetString("STR_36028", "PLCWinForm", "STR"), new EventHandler(JumpToDataTypeLocation));
            manager.AddSeparator();
            manager.AddMenuItem(Languange.GetString("STR_36015", "PLCWinForm", "STR"), new EventHandler(AddVarToMonitorForm));
            manager.AddMenuItem(Languange.GetString("STR_36026", "PLCWinForm", "STR"), new EventHandler(JumpToFBInstanceMonitorView));


            IContextMenuProvider contextMenuProvider = manager.ContextMenuProvider;
            // Adds the submenu node that the four register items are placed under. Its click does
            // nothing.
            contextMenuProvider.AddContextMenuItem(string.Empty, Languange.GetString("STR_36032", "PLCWinForm", "STR"), new EventHandler(NullEventHandler));     // 添加modbus独立节点
            contextMenuProvider.SetContextMenuItemSeparator(Languange.GetString("STR_36032", "PLCWinForm", "STR"), true);         // 添加一个子集分隔符

            // The name comes from the selection, or from the caret when nothing is selected. It is
            // qualified with the parent view name, as in "Main.x", before the bridge looks up its
            // type.
            string strExternVarName = string.IsNullOrEmpty(SelectedText) ? GetVarNameOfPos(CurrentPosition) : SelectedText;
            strExternVarName = ((_parentForm as STEditor)?.ParentViewName ?? string.Empty) + "." + strExternVarName;
            bool bIsAddress = false;
            List<string> lstVarType = new List<string>();
            int gIsArray = 0;
            PlcBridge.ManageWrapper.getVarInfoByName(ref strExternVarName, ref bIsAddress, ref lstVarType, ref gIsArray, 0);

            // Types that can be mapped to registers. BOOL is handled apart, for coils and discrete
            // inputs.
            HashSet<string> hashSupportTypes = new HashSet<string>()
            {
                "WORD","DWORD","LWORD","INT","UINT","DINT","UDINT","LINT","REAL","LREAL","TIME","TIME_OF_DAY","DATE","DATE_AND_TIME","LTIME"
            };

            string strExternVarType = string.Empty;
            if (lstVarType.Count() > 0)
            {
                strExternVarType = lstVarType[0];
            }

            contextMenuProvider.AddContextMenuItem(Languange.GetString("STR_36032", "PLCWinForm", "STR"), Languange.GetString("STR_36033", "PLCWinForm", "STR"), new EventHandler(AddToModbusList_Coil));
            contextMenuProvider.AddContextMenuItem(Languange.GetString("STR_36032", "PLCWinForm", "STR"), Languange.GetString("STR_36034", "PLCWinForm", "STR"), new EventHandler(AddToModbusList_DiscreteInput));
            contextMenuProvider.AddContextMenuItem(Languange.GetString("STR_36032", "PLCWinForm", "STR"), Languange.GetString("STR_36035", "PLCWinForm", "STR"), new EventHandler(AddToModbusList_InputRegister));
            contextMenuProvider.AddContextMenuItem(Languange.GetString("STR_36032", "PLCWinForm", "STR"), Languange.GetString("STR_36036", "PLCWinForm", "STR"), new EventHandler(AddToModbusList_HoldingRegister));
            bool bEnableMapCoil = false;
            bool bEnableMapRegister = false;

            // FB, FC and custom type parts never get map items. In other parts, a BOOL enables
            // coil and discrete input, and a listed numeric type enables input and holding
            // registers.
            if (strExternVarName == "" || strExternVarType == ""
                || _pouType == (int)PouTypeFrame.PLC_FRAME_FB || _pouType == (int)PouTypeFrame.PLC_FRAME_FC
                || _pouType == (int)PouTypeFrame.PLC_FRAME_CUSTOM_ST || _pouType == (int)PouTypeFrame.PLC_FRAME_CUSTOM_UN)
            {
                bEnableMapCoil = false;
                bEnableMapRegister = false;
            }
            else
            {
                if ("BOOL" == strExternVarType)
                {
                    bEnableMapCoil = true;
                    bEnableMapRegister = false;
                }
                else if(hashSupportTypes.Contains(strExternVarType))
                {
                    bEnableMapCoil = false;
                    bEnableMapRegister = true;
                }
            }
            
            // Outside the simple edit mode every map item is disabled, whatever the type.
            if (PlcBridge.ManageWrapper.plcDataConter_GetPrgEditMode() != (int)EditMode.EDIT_MODE_SIMPLE)
            {
                bEnableMapCoil = false;
                bEnableMapRegister = false;
            }

            // A failing holding register query disables all four items. The queries that follow
            // disable single items for their own map kind.
            if (PlcBridge.ManageWrapper.plcCore_getAllSingleMapVarsAddrInfo((int)_SingleVarMap_Type.TYPE_MODBUS_HOLDING_REGISTERS) < 0)
            {
                bEnableMapCoil = false;
                bEnableMapRegister = false;
            }

            contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36033", "PLCWinForm", "STR"), bEnableMapCoil);
            contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36034", "PLCWinForm", "STR"), bEnableMapCoil);
            contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36035", "PLCWinForm", "STR"), bEnableMapRegister);
            contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36036", "PLCWinForm", "STR"), bEnableMapRegister);

            if (PlcBridge.ManageWrapper.plcCore_getAllSingleMapVarsAddrInfo((int)_SingleVarMap_Type.TYPE_MODBUS_HOLDING_REGISTERS) < 0)
            {
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36036", "PLCWinForm", "STR"), false);
            }

            if (PlcBridge.ManageWrapper.plcCore_getAllSingleMapVarsAddrInfo((int)_SingleVarMap_Type.TYPE_MODBUS_INPUT_REGISTERS) < 0)
            {
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36035", "PLCWinForm", "STR"), false);
            }

            if (PlcBridge.ManageWrapper.plcCore_getAllSingleMapVarsAddrInfo((int)_SingleVarMap_Type.TYPE_MODBUS_COILS) < 0)
            {
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36033", "PLCWinForm", "STR"), false);
            }

            if (PlcBridge.ManageWrapper.plcCore_getAllSingleMapVarsAddrInfo((int)_SingleVarMap_Type.TYPE_MODBUS_DISCRETE_INPUTS) < 0)
            {
                contextMenuProvider.SetContextMenuItemEnabled(Languange.GetString("STR_36034", "PLCWinForm", "STR"), false);
            }

            // Import and export are added only in declaration parts. IsEnableItem may still grey
            // them out afterwards.
            if (_bIsDeclar)
            {
                manager.AddSeparator();
                manager.AddMenuItem(Languange.GetString("STR_36030", "PLCWinForm", "STR"), new EventHandler(VariableImport));
                manager.AddMenuItem(Languange.GetString("STR_36031", "PLCWinForm", "STR"), new EventHandler(VariableExport));
            }

            contextMenuProvider.SetVisualStyle(VisualStyle.Metro);  // 设置右键菜单样式效果
            // Images are taken by index from the list given to InitConfig, up to index 18, so that
            // list needs at least 19 images.
            contextMenuProvider.SetContextMenuItemImage(Languange.GetString("STR_36009", "PLCWinForm", "STR"), _imageList, 8);
            contextMenuProvider.SetContextMenuItemImage(Languange.GetString("STR_36010", "PLCWinForm", "STR"), _imageList, 9);
            contextMenuProvider.SetContextMenuItemImage(Languange.GetString("STR_36011", "PLCWinForm", "STR"), _imageList, 10);
            contextMenuProvider.SetContextMenuItemImage(Languange.GetString("STR_36012", "PLCWinForm", "STR"), _imageList, 11);
            contextMenuProvider.SetContextMenuItemImage(Languange.GetString("STR_36013", "PLCWinForm", "STR"), _imageList, 12);
            contextMenuProvider.SetContextMenuItemImage(Languange.GetString("STR_36014", "PLCWinForm", "STR"), _imageList, 14);
            contextMenuProvider.SetContextMenuItemImage(Languange.GetString("STR_36018", "PLCWinForm", "STR"), _imageList, 15);
            contextMenuProvider.SetContextMenuItemImage(Languange.GetString("STR_36019", "PLCWinForm", "STR"), _imageList, 16);
            contextMenuProvider.SetContextMenuItemImage(Languange.GetString("STR_36016", "PLCWinForm", "STR"), _imageList, 17);
            contextMenuProvider.SetContextMenuItemImage(Languange.GetString("STR_36017", "PLCWinForm", "STR"), _imageList, 18);

            contextMenuProvider.SetContextMenuItemShortcut(Languange.GetString("STR_36009", "PLCWinForm", "STR"), Keys.Control | Keys.Z);
            contextMenuProvider.SetContextMenuItemShortcut(Languange.GetString("STR_36010", "PLCWinForm", "STR"), Keys.Control | Keys.Y);
            contextMenuProvider.SetContextMenuItemShortcut(Languange.GetString("STR_36011", "PLCWinForm", "STR"), Keys.Control | Keys.X);
            contextMenuProvider.SetContextMenuItemShortcut(Languange.GetString("STR_36012", "PLCWinForm", "STR"), Keys.Control | Keys.C);
            contextMenuProvider.SetContextMenuItemShortcut(Languange.GetString("STR_36013", "PLCWinForm", "STR"), Keys.Control | Keys.V);
            contextMenuProvider.SetContextMenuItemShortcut(Languange.GetString("STR_36014", "PLCWinForm", "STR"), Keys.Control | Keys.A);
            contextMenuProvider.SetContextMenuItemShortcut(Languange.GetString("STR_36016", "PLCWinForm", "STR"), Keys.Control | Keys.K);
            contextMenuProvider.SetContextMenuItemShortcut(Languange.GetString("STR_36017", "PLCWinForm", "STR"), Keys.Control | Keys.U);

            // Runs last, so the grey-out applies to the items that were just added.
            IsEnableItem(contextMenuProvider);          // 判断是否灰化处理
        }

        private void VariableExport(Object sender, EventArgs e)
        {
            STEditor view = _parentForm as STEditor;
            view?.ExportVariable();
        }

        private void VariableImport(Object sender, EventArgs e)
        {
            STEditor view = _parentForm as STEditor;
            view?.ImportVariable();
        }

        private void AddToModbusList_Coil(Object sender, EventArgs e)
        {
            AddToModbusList((int)_SingleVarMap_Type.TYPE_MODBUS_COILS);
        }
        private void AddToModbusList_DiscreteInput(Object sender, EventArgs e)
        {
            AddToModbusList((int)_SingleVarMap_Type.TYPE_MODBUS_DISCRETE_INPUTS);
        }
        private void AddToModbusList_InputRegister(Object sender, EventArgs e)
        {
            AddToModbusList((int)_SingleVarMap_Type.TYPE_MODBUS_INPUT_REGISTERS);
        }
        private void AddToModbusList_HoldingRegister(Object sender, EventArgs e)
        {
            AddToModbusList((int)_SingleVarMap_Type.TYPE_MODBUS_HOLDING_REGISTERS);
        }

        /// <summary>
        /// Resolves and qualifies the name the same way the menu did, then asks the bridge to add a
        /// map entry of the given kind. A negative result shows warning MSG_40006.
        /// </summary>
        private void AddToModbusList(int nType)
        {
            string strExternVarName = string.IsNullOrEmpty(SelectedText) ? GetVarNameOfPos(CurrentPosition) : SelectedText;
            strExternVarName = ((_parentForm as STEditor)?.ParentViewName ?? string.Empty) + "." + strExternVarName;
            bool bIsAddress = false;
            List<string> lstVarType = new List<string>();
            int gIsArray = 0;
            PlcBridge.ManageWrapper.getVarInfoByName(ref strExternVarName, ref bIsAddress, ref lstVarType, ref gIsArray, 0);


            string strExternVarType = string.Empty;
            if (lstVarType.Count() > 0)
            {
                strExternVarType = lstVarType[0];
            }

            if (PlcBridge.ManageWrapper.plcCore_addDefaultSingleMapVarsAddrInfo(nType, strExternVarName, strExternVarType) < 0)
            {
                PlcBridge.ManageWrapper.showMessageBox(Languange.GetString("MSG_40006", "PLCWinForm", "MSG"), (int)MessageType.MT_WARNING);
            }
        }

        /// <summary>
        /// Click handler for the submenu node, which has no action of its own.
        /// </summary>
        private void NullEventHandler(Object sender, EventArgs e)
        {
        }

        private void AnnotateSelBlock(Object sender, EventArgs e)
        {
            CommentSelBlock();
        }

        private void CancelNoteSelBlock(Object sender, EventArgs e)
        {
            CancelCommentBlock();
        }

        /// <summary>
        /// A selection is sent as raw text, while the jump actions parse the name at the end of the
        /// selection.
        /// </summary>
        private void AddVarToMonitorForm(Object sender, EventArgs e)
        {
            // 如果有选择文字，定位到选择文字，否则处理当前光标位置变量
            string strExternVarName = string.IsNullOrEmpty(SelectedText) ? GetVarNameOfPos(CurrentPosition) : SelectedText;
            VarSelectedToMonitor(strExternVarName);
        }

        // 跳转到FB实例
        private void JumpToFBInstanceMonitorView(Object sender, EventArgs e)
        {
            // 如果有选择文字，定位到选择文字，否则处理当前光标位置变量
            var view = _parentForm as STEditor;
            if (view != null)
            {
                // With a selection, the name is parsed at the selection's end through
                // GetVarNameOfSelText. Otherwise it is taken at the caret.
                string strExternVarName = string.IsNullOrEmpty(SelectedText) ? GetVarNameOfPos(CurrentPosition) : GetVarNameOfSelText();
                view.JumpFBInstanceView(strExternVarName);
            }
        }

        private void JumpToVarLocation(Object sender, EventArgs e)
        {
            // 如果有选择文字，定位到选择文字，否则处理当前光标位置变量
            var view = _parentForm as STEditor;
            if (view != null)
            {
                 string strExternVarName = string.IsNullOrEmpty(SelectedText) ? GetVarNameOfPos(CurrentPosition) : GetVarNameOfSelText();
                 view.JumpToVarLocation(strExternVarName);
            }
        }

        private void JumpToDataTypeLocation(Object sender, EventArgs e)
        {
            // 如果有选择文字，定位到选择文字，否则处理当前光标位置变量
            var view = _parentForm as STEditor;
            if (view != null)
            {
                string strTypeName = string.IsNullOrEmpty(SelectedText) ? GetVarNameOfPos(CurrentPosition) : GetVarNameOfSelText();
                view.JumpToDataTypeLocation(strTypeName);
            }
        }

        /// <summary>
        /// Passes an empty name and data type with true as the last argument.
        /// </summary>
        private void ModifyVarValue(Object sender, EventArgs e)
        {
            var view = _parentForm as STEditor;
            if (view != null)
            {
                string varName = string.Empty;
                string dataType = string.Empty;
                view.ModifyVarValue(varName, dataType, true);
            }
        }

        private void OpUndo(Object sender, EventArgs e)
        {
            Undo();
        }

        private void OpRedo(Object sender, EventArgs e)
        {
            Redo();
        }

        private void OpCut(Object sender, EventArgs e)
        {
            Cut();
        }
        private void OpCopy(Object sender, EventArgs e)
        {
            Copy();
        }
        private void OpPaste(Object sender, EventArgs e)
        {
            Paste();
        }
        private void OpDel(Object sender, EventArgs e)
        {
            DeleteAll();
        }
        private void OpSelAll(Object sender, EventArgs e)
        {
            SelectAll();
        }

        private void OpExpendAll(Object sender, EventArgs e)
        {
            ExpandAll();
        }
        private void OpCollapseAll(Object sender, EventArgs e)
        {
            CollapseAll();
        }

        private void StContextChoiceBeforeOpen(object sender, CancelEventArgs e)
        {
            // Declaration parts never cancel opening, even when read-only. Body parts cancel when
            // read-only.
            e.Cancel = false;

            // 声明不开启智能提示
            if (_bIsDeclar)
            {
                return;
            }

            // 只读不开启智能提示
            if (ReadOnly)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Read-only parts get an empty list. Otherwise the list is kept or rebuilt depending on
        /// the caret context and on pending changes.
        /// </summary>
        void StContextChoiceOpen(IContextChoiceController controller)
        {
            if(ReadOnly)
            {
                controller.Items.Clear();
                return;
            }

            // VarHasPoint runs first on every open, and it sets _bHasPoint, _nestedType and
            // _bVarChange. The old list is kept only when no dot precedes the caret, no reload was
            // asked for, items exist, the parent's table is unchanged and no variable change is
            // pending.
            if (!VarHasPoint() && !IsReloadIntelligence && controller.Items.Count != 0 && !IsTableVarModify() && !_bVarChange)
            {
                // 没有选择，优化,保存时不要重新加载智能提示列表
                return;
            }

            controller.Items.Clear();
            controller.UseAutocomplete = true;
            IsReloadIntelligence = false;
            _bVarChange = false;

            // Records where the list was filled, for the backspace check in StContextChoiceUpdate.
            _autoCrrPoint = CurrentPosition;

            List<ManagedAutoCompeleteInfo> listCompeleteInfo = new List<ManagedAutoCompeleteInfo>();
            if (_bIsDeclar)
            {
                // In a declaration, typing after a dot gives an empty list. Otherwise the list
                // holds the keywords for this POU type and the declaration items from the bridge.
                if (!_bHasPoint)
                {
                    // 处理声明界面代码提示
                    if (_parentViewName != null)
                    {
                        PlcBridge.ManageWrapper.getAutoCompleteInfo(_parentViewName, true, string.Empty, listCompeleteInfo);
                    }

                    // 添加关键字
                    foreach (KeywordInfo kwInfo in StLexer.ListKeyword)
                    {
                        // SetId must parse as an integer, since int.Parse throws otherwise. Only
                        // the set whose number equals _pouType is added.
                        if (int.Parse(kwInfo.SetId) == _pouType)
                        {
                            foreach (var key in kwInfo.SetKeyword)
                            {
                                controller.Items.Add(key, key, ContextChoiceController.Images["keyword"]);
                            }
                        }
                    }

                    // 添加智能提示信息
                    foreach (var item in listCompeleteInfo)
                    {
                        controller.Items.Add(item.Text, item.Tip, item.InsertData, ContextChoiceController.Images[item.DataType]);
                    }
                }
            }
            else
            {
                if (_parentViewName == null)
                    return;

                // After a dot, members of _nestedType are fetched. In an FB, DUT or GVL part whose
                // own name is the prefix, as in "Main." inside Main, nothing is fetched. The flags
                // are then reset, so the next open reloads.
                if (_bHasPoint)
                {
                    // FB_QW FB_QW.N 属于同一种方式
                    if (!(_parentViewName + ".").Equals(_nestedType) 
                        || _pouType == (int)PouTypeFrame.PLC_FRAME_FC 
                        || _pouType == (int)PouTypeFrame.PLC_FRAME_PROGRAM)
                    {
                        //程序相关代码提示
                        PlcBridge.ManageWrapper.getAutoCompleteInfo(_parentViewName, false, _nestedType, listCompeleteInfo);
                        _bHasPoint = false;
                        _bVarChange = true;
                    }
                }
                else
                {
                    // Without a dot, the list holds the body items from the bridge, the fragment
                    // keywords and the fold end and begin words.
                    PlcBridge.ManageWrapper.getAutoCompleteInfo(_parentViewName, false, string.Empty, listCompeleteInfo);

                    // 添加智能提示
                    foreach (var pair in StLexer.DicDownAutoComplete)
                    {
                        controller.Items.Add(pair.Key, pair.Value.Decl, ContextChoiceController.Images["keyword"]);
                    }
                    // 添加尾部内容
                    foreach (var end in StLexer.ListFoldEnd)
                    {
                        controller.Items.Add(end, end, ContextChoiceController.Images["keyword"]);
                    }
                    // 添加头部内容
                    foreach (var begin in StLexer.ListFoldBegin)
                    {
                        controller.Items.Add(begin, begin, ContextChoiceController.Images["keyword"]);
                    }
   
                }

                // 添加智能提示信息
                foreach (var item in listCompeleteInfo)
                {
                    // 文本为空与‘MOD’忽略
                    if (item.Text == string.Empty || item.Text == "MOD")
                    {
                        // Items with empty text or "MOD" are not offered.
                        continue;
                    }

                    // Items whose data type has no image use the "Default" image.
                    controller.Items.Add(item.Text, item.Tip, item.InsertData, ContextChoiceController.Images[item.DataType] != null ? 
                        ContextChoiceController.Images[item.DataType] : ContextChoiceController.Images["Default"]);
                }
            }
        }
        void StContextChoiceClose(IContextChoiceController controller, DialogResult dialogresult)
        {
            // After an expansion or a paste, the caret goes to the saved target, such as the '^'
            // position, instead of the end of the inserted text.
            if (_isChangeCursor && CurrentPosition != _currentPoint)
            {
                CurrentPosition = _currentPoint;
            }

            SelectionCancel();
            _isChangeCursor = false;
        }


        /// <summary>
        /// Selects the lexem just left of the caret while _isChangeCursor is set. For example,
        /// caret column 10 with a lexem of length 4 selects columns 6 to 10. It returns -2 when the
        /// start would fall before column 1.
        /// </summary>
        private int SetSelecttionText()
        {
            if (!_isChangeCursor)
            {
                return -1;
            }

            ILexem lexem = GetLine(CurrentLine).FindLexemByColumn(CurrentColumn - 1);

            if (CurrentColumn - lexem.Length < 1)
            {
                return -2;
            }

            SetSelection(CurrentColumn - lexem.Length, CurrentLine, CurrentColumn, CurrentLine);
            return 0;
        }

        //判断当前光标所在行是否含有“.” 有，则根据结构体名字加载项目、POU、GVL、DUT成员提示
        private bool VarHasPoint()
        {
            // 当前行
            var currentLine = GetLine(CurrentLine);

            //“.” 独占一个长度，则nestedIndex    初始位置为 1+1，
            int nestedIndex = 1 + 1;

            // lexer is the lexem just left of the caret, and preLexer is the one before it. A dot
            // in either means the caret follows a member access, and the expression before that
            // dot is collected.
            IRenderedLexem lexer = currentLine.FindLexemByColumn(CurrentColumn - 1) as IRenderedLexem;
            IRenderedLexem preLexer = lexer?.Column > 1 ? currentLine.FindLexemByColumn(lexer.Column - 1) as IRenderedLexem : null;

            bool bExistPoint = false; //(lexer!=null && lexer.Text.Equals(".")) 表示：光标位于 “.”处
            bExistPoint = lexer != null && lexer.Text.Equals(".") || preLexer?.Text.Contains(".") == true ;
            
            //nestedIndex 代表进行每个变量判断之前，减去的个数,初始为2，表示从光标位置向前偏移两个字符，即排除了”.“以及光标段于变量后
            if (preLexer!=null && preLexer.Text.Contains("."))
            {
                // When a partial word has been typed after the dot, the step back grows by that
                // word's length. For example, "fb.x" with the caret at column 5 gives 2+(5−4)=3,
                // which lands on "fb".
                nestedIndex += CurrentColumn - lexer.Column;
            }
            if (bExistPoint)
            {
                StringBuilder sb = new StringBuilder();
                IRenderedLexem exprLexem = null;
                if (lexer!=null && lexer.Text.Equals("."))
                {
                    exprLexem = lexer;
                }
                else
                {
                    exprLexem = preLexer;
                }

                //找到需要完整表达式
                MergeNestedVar(ref exprLexem, currentLine, ref nestedIndex, ref sb);
                // Each "." returned by MergeNestedVar is prepended, and the next name to its left
                // is merged. For example, "a.b." with the caret at column 5 yields "a.b", so
                // _nestedType becomes "a.b.".
                while (exprLexem != null && exprLexem.Text.Equals("."))
                {
                    sb.Insert(0, exprLexem.Text);
                    if (MergeNestedVar(ref exprLexem, currentLine, ref nestedIndex, ref sb) < 0)
                    {
                        break;
                    }
                }

                _nestedType = sb.ToString() + ".";
                _bHasPoint = true;
                _bVarChange = true;

                return true;
            }

            // Only _bHasPoint is cleared. _nestedType keeps its last value.
            _bHasPoint = false;
            return false;
        }

        /// <summary>
        /// Reads leftward from CurrentColumn minus nestedIndex, prepending to sb and advancing
        /// nestedIndex past each lexem it takes. It returns 1 with lexem set to the next "." when
        /// the chain goes on, or -1 when it ends.
        /// </summary>
        private int MergeNestedVar(ref IRenderedLexem lexem, ILexemLine line, ref int nestedIndex, ref StringBuilder sb)
        {
            int nBracketCount = 0;
            IRenderedLexem lexemTemp = GetLexemAtCurrentColumn(line, nestedIndex);
            IRenderedLexem LexemPrevious = GetLexemAtCurrentColumn(line, nestedIndex - 1);
            // A "^" right before a "." or "[" is kept as part of a pointer expression. For
            // example, "p^." yields "p^". Here nestedIndex advances by the length of the lexem
            // passed in.
            if ((LexemPrevious != null && LexemPrevious.Text.Contains(".")) 
                || (LexemPrevious != null && LexemPrevious.Text.Contains("[")))  // 为指针类型变量增加PLC_Pointer^;
            {
                if (lexemTemp != null && lexemTemp.Text.Contains("^"))   // PLC_Pointer^情况
                {
                    sb.Insert(0, lexemTemp.Text);
                    nestedIndex += lexem?.Length ?? 0;
                    lexemTemp = GetLexemAtCurrentColumn(line, nestedIndex);
                }
            }

            // A "]" starts a bracket scan that counts "]" up and "[" down until they balance. For
            // example, "arr[i]." yields "arr[i]" when each bracket is its own lexem.
            if (lexemTemp != null && lexemTemp.Text.Contains("]"))
            {
                nBracketCount++;
                sb.Insert(0, lexemTemp.Text);
                nestedIndex += 1;

                while (nBracketCount > 0)
                {
                    // Stops when the scan would go past column 1.
                    if (CurrentColumn - nestedIndex < 1)
                    {
                        break;
                    }

                    lexemTemp = GetLexemAtCurrentColumn(line, nestedIndex);
                    if (lexemTemp == null)
                    {
                        break;
                    }
                    //统计括号数量，是为了确定变量完整表达式
                    nBracketCount = lexemTemp.Text.Equals("]") ? ++nBracketCount :
                        lexemTemp.Text.Equals("[") ? --nBracketCount : nBracketCount;

                    sb.Insert(0, lexemTemp.Text);
                    nestedIndex += lexemTemp.Length;
                }
            }

            LexemPrevious = GetLexemAtCurrentColumn(line, nestedIndex - 1);
            if ((LexemPrevious != null && LexemPrevious.Text.Contains(".")) 
                || (LexemPrevious != null && LexemPrevious.Text.Contains("[")))  // 为指针类型变量增加PLC_Pointer^;
            {
                if (lexemTemp != null && lexemTemp.Text.Contains("^"))   // PLC_Pointer^情况
                {
                    sb.Insert(0, lexemTemp.Text);
                    nestedIndex += lexem?.Length ?? 0;
                }
            }


            // 找到对应的变量名
            lexem = GetLexemAtCurrentColumn(line, nestedIndex);
            // The lexem at the final step is taken as the name, even when it is null, in which
            // case Insert adds nothing.
            sb.Insert(0, lexem?.Text);
            nestedIndex += lexem?.Length ?? 0;
            IRenderedLexem previousLexem = GetLexemAtCurrentColumn(line, nestedIndex);

            // A "." further left means a longer chain. nestedIndex moves one more column past it
            // for the next call.
            if (previousLexem != null && previousLexem.Text.Equals("."))
            {
                nestedIndex++;
                lexem = previousLexem;      // 对lexem重新赋值，变为“.”，进入下轮循环
                return 1;
            }
            
            return -1;
        }

        /// <summary>
        /// Columns are counted back from the live caret, so callers must not move the caret during
        /// a scan.
        /// </summary>
        private IRenderedLexem GetLexemAtCurrentColumn(ILexemLine line, int nestedIndex, int offset = 0)
        {
            // 点击在“.”上，返回前一个变量
            return line.FindLexemByColumn(CurrentColumn - nestedIndex + offset) as IRenderedLexem;
        }

        /// <summary>
        /// Looks the parent up on every call instead of using _parentForm.
        /// </summary>
        private bool IsTableVarModify()
        {
            STEditor pouView = StCheck.FindParentOfType<STEditor>(this);
            return pouView != null && pouView.IsVarTableModify();
        }

        /// <summary>
        /// removeOperators 用于去掉字符串的运算符
        /// </summary>
        /// <param name="str">str 是要处理的字符串，strresult 的初始值和str相同。</param>
        /// <returns>字符串去掉（ +，-，*，/，>，<，=，（，））以及空格</returns>
        private string RemoveOperators(string str)
        {
            // Text containing '$' is returned unchanged. Otherwise every listed operator, the
            // comma and the space are dropped; for example, "MAX(a,b)" becomes "MAXab".
            if (str.Contains("$"))
            {
                return str;
            }

            char[] operators = { '+', '-', '*', '/', '>', '<', '=', '(', ')', ',', ' ' }; // 声明要去掉的运算符
            return new string(str.Where(c => !operators.Contains(c)).ToArray()); // 返回去掉运算符后的字符串
        }


        /// <summary>
        /// 去掉一个字符串中的 "(*" 和 "*)" 符号，但不去掉它们之间的任何字符
        /// </summary>
        /// <param name="input">输入字符串</param>
        /// <returns>不包含 "(*" 和 "*)" 符号的字符串</returns>
        private string RemoveMutiComment(string input)
        {
            // count tracks open "(*" marks, and a "*)" is dropped only when one is open. For
            // example, "(* a *) *)" becomes " a  *)", since the last "*)" has no match.
            StringBuilder sb = new StringBuilder();
            int count = 0;

            for (int i = 0; i < input.Length; i++)
            {
                if (i < input.Length - 1 && input[i] == '(' && input[i + 1] == '*')
                {
                    count++;
                    i++; // 跳过这两个字符
                }
                else if (i < input.Length - 1 && input[i] == '*' && input[i + 1] == ')' && count > 0)
                {
                    count--;
                    i++; // 跳过这两个字符
                }
                else
                {
                    sb.Append(input[i]);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// The layout is recomputed for the visible lines and everything is repainted at the new
        /// zoom.
        /// </summary>
        private void OnZoomFactorChanged(object sender, ValueChangedEventArgs e)
        {
            RecalculateSpaces(VisibleLineCount);
            InvalidateAll();
        }

        #endregion

        #region Init
        /// <summary>
        /// The lexem left of the caret is the typed word being expanded. The continuation lines are
        /// indented to where that word starts, the caret target moves to the '^' marker, and the
        /// marker is removed from strAuto.
        /// </summary>
        private string ProcessCursorAndInsertText(ref string strAuto)
        {
            _isChangeCursor = true;
            _currentPoint.X = CurrentColumn;

            ILexem lexem = GetLine(CurrentLine).FindLexemByColumn(CurrentColumn - 1);
            int moveX = 0;
            int moveY = 0;
            int moveIndex = 0;
            int indexFlag = 0;
            string[] str = strAuto.Split('\n');

            // At column 1 no indent is added. The first line is never indented, since it replaces
            // the typed word in place.
            if (CurrentColumn != 1 && str.Length != 0)
            {
                // 如果在行首的位置，则不需要处理自动补齐缩进
                string strIndent = string.Empty;
                if (CurrentColumn - 1 - lexem.Length > 0)
                {
                    strIndent = GetLineText(CurrentLine).Substring(0, CurrentColumn - 1 - lexem.Length);
                }

                // Every character before the word except a tab becomes a space, so the indent
                // keeps tab columns and reaches the same width.
                strIndent = Regex.Replace(strIndent, "[^\t]", " ");
                if (str.Length > 1)
                {
                    str[str.Length - 1] = strIndent + str[str.Length - 1];
                }
                for (int i = 1; i < str.Length - 1; i++)
                {
                    str[i] = strIndent + str[i];
                }

                strAuto = string.Join("\n", str);
            }
            //计算光标位置
            foreach (string strLine in str)
            {
                // Only the first '^' counts. X moves by its index in its line minus the word
                // length, and Y moves by the number of lines before it. For example, "IF" typed at
                // columns 5–6 (caret 7) with "IF ^ THEN" gives X 7+3−2=8.
                if (strLine.Contains('^'))
                {
                    indexFlag = strAuto.IndexOf('^');
                    moveIndex = strLine.IndexOf('^');
                    moveX += ((moveIndex - (lexem?.Length ?? 0)));

                    strAuto = strAuto.Remove(indexFlag, 1);
                    _currentPoint.X += moveX;
                    _currentPoint.Y += moveY;
                    break;
                }
                moveY++;

            }
            return strAuto;
        }

        /// <summary>
        /// Appends one lexem per inner item to the base set, only when bInit is true, so each such
        /// call adds the items again. Unlike the custom loader, item types outside the first two
        /// groups default to UserLexem3, and "MOD" is skipped.
        /// </summary>
        private int LoadInnerHightLight(bool bInit)
        {
            List<ManagedAutoCompeleteInfo> listCompeleteInfo = new List<ManagedAutoCompeleteInfo>();
            if (_parentViewName == null)
            {
                return -1;
            }

            if (!bInit)
            {
                return -2;
            }
            if (_parentViewName != null)
            {
                // This check always passes, because a null view name has already returned -1.
                PlcBridge.ManageWrapper.getAutoInnerCompleteInfo(_parentViewName, _bIsDeclar, string.Empty, listCompeleteInfo);
            }


            string str = string.Empty;

            // 添加智能提示信息
            foreach (var item in listCompeleteInfo)
            {
                str = RemoveOperators(item.Text);
                if (str == "MOD")
                {
                    continue;
                }

                ConfigLexem ConfigItem;
                if(
                    item.Type == ClassType.VAR_TYPE_FUNCTION
                    || item.Type == ClassType.VAR_TYPE_PRJ_FUNCTION)
                {
                    ConfigItem = new ConfigLexem(str, string.Empty, FormatType.UserLexem1, false);
                }
                else if (
                    item.Type == ClassType.VAR_TYPE_FB
                    || item.Type == ClassType.VAR_TYPE_PRJ_FB
                    || item.Type == ClassType.VAR_TYPE_STRUCT
                    || item.Type == ClassType.VAR_TYPE_PRJ_STRUCT)
                {
                    ConfigItem = new ConfigLexem(str, string.Empty, FormatType.UserLexem2, false);
                }
                else
                {
                    ConfigItem = new ConfigLexem(str, string.Empty, FormatType.UserLexem3, false);
                }

                _listInitLexems.Add(ConfigItem);
            }

            return 0;
        }

        /// <summary>
        /// Returns the text from the last statement end before the given line up to that line, and
        /// sets offsetLine to the number of lines before the snippet. It returns an empty string
        /// for empty text, a line of 0 or below, or a line past the end.
        /// </summary>
        private string GetCheckString(string text,int line,ref int offsetLine)
        {
            if (string.IsNullOrEmpty(text) || line <= 0)
            {
                return string.Empty;
            }

            // 按照平台设定截取字符
            string[] items = text.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            if (items.Count() < line)
            {
                return string.Empty;
            }

            // The lines before the target are joined with a trailing "\r\n", so the target line
            // can be appended directly.
            string[] truncates = items.Where((s, index) => index < line - 1).ToArray() ?? Array.Empty<string>();
            string strPrefix = truncates.Count() > 0 ? string.Join("\r\n", truncates) + "\r\n" : string.Empty;

            // 从最后一个注释结束处截取
            int pos = strPrefix.LastIndexOf("*)");
            // Cutting after the last "*)" makes sure a closed comment never counts as part of the
            // statement.
            if (pos >= 0)
            {
                strPrefix = strPrefix.Substring(pos + 2);
            }

            // 不在注释内时，从最后一个语句结束处截取
            pos = strPrefix.LastIndexOf(";");
            // A ";" ends the previous statement only when no "(*" is still open in the prefix,
            // since a ";" inside an open comment is not a statement end.
            if (strPrefix.LastIndexOf("(*") < 0 && pos >= 0)
            {
                strPrefix = strPrefix.Substring(pos + 1);
            }

            string strEvaluateText = strPrefix + items[line - 1];

            string[] strParts = strEvaluateText.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            offsetLine = (truncates.Count() + 1) - strParts.Count();
            return strEvaluateText;
        }

        /// <summary>
        /// Walks left from pos until it reaches a lexem the bridge accepts as a name, then asks the
        /// bridge for the full name at that spot. It returns an empty string on an empty line, on a
        /// lexem with empty text or when column 1 is passed.
        /// </summary>
        private string GetVarNameOfPos(Point pos)
        {

            var line = GetLine(pos.Y);
            if (line == null || line.LineLexems.Count == 0)
            {
                return string.Empty;
            }

            ILexem lexem = null;
            while (true)
            {
                if (pos.X < 1)
                {
                    return string.Empty;
                }

                lexem = line.FindLexemByColumn(pos.X);
                if (lexem == null)
                {
                    // A column without a lexem moves one column left.
                    pos.X -= 1;
                    continue;
                }

                if (string.IsNullOrEmpty(lexem.Text))
                {
                    return string.Empty;
                }

                if (PlcBridge.ManageWrapper.isValidVarName(lexem.Text))
                {
                    break;
                }

                // A lexem that is not a name jumps to the column before that lexem's start, so a
                // caret on an operator resolves to the name on its left.
                pos.X = lexem.Column - 1;

            }

            string valueCompare = string.Join("", line.LineLexems.OfType<ILexem>().Select(lex => lex.Text));

            string varName = string.Empty;
            // The bridge gets the whole line rebuilt from lexems, the lexem text and the column.
            // The column passed is where the name was found, not the original one.
            if (PlcBridge.ManageWrapper.getSTVarNameOfPos(_parentViewName, valueCompare, lexem.Text, pos.X, ref varName) < 0)
            {
                return string.Empty;
            }

            return varName;
        }
        private string GetVarNameOfSelText()
        {
            // 鼠标右键查找变量，从选择文本区域的末尾开始解析变量
            Point pos = CurrentPosition;
            if (!string.IsNullOrEmpty(SelectedText) && Selection != null)
            {
                // Selection.Bottom is used, so a selection made in either direction parses the
                // name at its end.
                pos.X = Selection.Bottom.VirtualColumn;
                pos.Y = Selection.Bottom.VirtualLine;
            }

            return GetVarNameOfPos(pos);
        }

        /// <summary>
        /// The range is inclusive. Negative or reversed ranges do nothing, and IDs that
        /// Language.FindConfig does not resolve are skipped.
        /// </summary>
        private void removeLexemOfIDRange(int nMinID, int nMaxID)
        {
            if (nMinID < 0 || nMaxID < 0 || nMaxID < nMinID || _listInitLexems == null)
            {
                return;
            }

            for (int nID = nMinID; nID <= nMaxID; nID++)
            {
                IConfigLexem lexem = Language.FindConfig(nID);
                if (lexem != null)
                {
                    // The config object itself is removed from the base set. Repeated calls are
                    // harmless, since removing an absent item changes nothing.
                    _listInitLexems.Remove(lexem);
                }
            }
        }

        #endregion

    }
}
