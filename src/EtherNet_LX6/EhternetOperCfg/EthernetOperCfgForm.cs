/*
 * Edits one link's table of Modbus operations in a twelve-column grid: LoadFormData parses the
 * link's XML into an Ethernet_LINK_T and adds one row per operation, and GetFormStructData reads
 * every row back into a new struct and serializes it. Keystroke, paste and text-change filters
 * bound what can be typed, CellValidating sends each changed value to a per-column Check method
 * that marks bad cells red, and OK reruns ChechDataGridView and stays open while any cell is red.
 * Three button columns open PlcBridge's variable picker, whose lookups and auto-creation also back
 * the checks. The register column's header caption records hex or decimal mode.
 */
namespace PLCWinForm.EtherNet_LX6.EhternetOperCfg
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml;

    using Base;

    /// <summary>
    /// Callers construct the form, call LoadFormData, optionally FormSetReadOnly or SetMonitoring,
    /// show it, and after an OK result read GetFormStructData and GetIsChangeInMonitoring. The
    /// grid's column order, fixed by InitializeCustomColumns, is relied on by index throughout, so
    /// cell offsets such as "map address minus 3" always mean a fixed neighbouring column.
    /// </summary>
    public class EthernetOperCfgForm : Form
    {
        #region ********************* 变量
        /// <summary>
        /// Set by the row commands, the hex/decimal switch, picker writes and any CellValidating
        /// that sees a changed value. The constructor and LoadFormData clear it last, after their
        /// own PerformClick calls have set it. When true, Cancel and FormClosing ask before
        /// discarding, and OK asks first while PlcBridge reports monitoring.
        /// </summary>
        private bool _dataChange;               // 记录界面中数据项的变化

        /// <summary>
        /// Replaced by a configured instance in Form1Load; CellMouseEnter creates a plain one again
        /// if it is ever null.
        /// </summary>
        private ToolTip _toolTip = new ToolTip();
        /// <summary>
        /// Delays the button-cell tooltip: CellMouseEnter starts it, its single Tick handler shows
        /// the text and stops it, and leaving the cell stops it before it fires.
        /// </summary>
        private Timer _tooltipTimer = new Timer();
        /// <summary>
        /// Kept so each CellMouseEnter can detach the previous closure before attaching one for the
        /// new cell; without it every entered cell would add a handler and one tick would show
        /// every earlier text.
        /// </summary>
        private EventHandler _tooltipTick;      // the timer's one Tick handler, for the cell last entered

        /// <summary>
        /// Set by the OK and Cancel handlers before Close so FormClosing skips its own discard
        /// prompt, which is left for Escape and the title-bar close button.
        /// </summary>
        private bool _isBtuClick;               // 点击按钮关闭界面

        private bool _isMonitoring;             // 监控状态下监控新界面

        /// <summary>
        /// True only after OK was confirmed while monitoring is reported and data changed; a
        /// declined confirmation sets it false again.
        /// </summary>
        private bool _isDataChangeInMonitoring;

        private System.ComponentModel.IContainer components;

        // 窗体类型
        public const CsP6_EthernetStructDefine.FORM_TYPE formType = CsP6_EthernetStructDefine.FORM_TYPE.OPER_CFG_FORM;

        /// <summary>
        /// Reassigned by both LoadFormData and GetFormStructData, so it holds only the document
        /// last parsed or produced.
        /// </summary>
        private XmlDocument xmlDoc;

        /// <summary>
        /// Not shown in the grid: LoadFormData seeds the struct with it before parsing and keeps
        /// the Id the XML yields, and GetFormStructData writes it back into the struct it
        /// serializes.
        /// </summary>
        private uint _linkId;           // 连接ID

        /// <summary>
        /// Kept from the loaded XML because no column holds it; it goes into the window title and
        /// back into the saved struct.
        /// </summary>
        private string _linkVarName;   // 连接名称

        // 设置节点id
        public int nXmlId { private get; set; }
        #endregion

        #region ********************自定义控件的声明
        /// <summary>
        /// Created and inserted by InitializeCustomColumns; the rest of the code reaches these
        /// columns by name and index, not through these fields.
        /// </summary>
        private ButtonTextBoxColumn triggerConditonColumn;      //触发条件
        private ButtonTextBoxColumn completionMarkColumn;       //完成标志
        private ButtonTextBoxColumn mapAddrColumn;              //映射地址

        // 自定义单元格类
        public class ButtonTextBoxCell : DataGridViewTextBoxCell
        {
            #region ***************************************方法
            /// <summary>
            /// Raised by OnMouseDown for a press on the painted button. Subscriptions are made per
            /// cell in DataGridView1Click, so a cell reaches Cell_ButtonClicked only once a
            /// CellClick on it has passed through that handler.
            /// </summary>
            public event EventHandler TableButtonClicked;
            /// <summary>
            /// Bounds from the last Paint, in grid client coordinates, which is also the space
            /// OnMouseDown converts the cursor into. Until the cell has been painted they are empty
            /// and no press counts as a button press.
            /// </summary>
            private Rectangle _cellBounds;

            /// <summary>
            /// Draws the text in the left three quarters and a gray framed ellipsis in the right
            /// quarter. With a 130-pixel cell the text area is 97 pixels wide, the frame starts 97
            /// pixels in and is 27 wide and Height−4 high, while OnMouseDown hit-tests a 32-pixel
            /// strip over the same quarter.
            /// </summary>
            protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
            {
                // The whole cell is whitened first because the base paint below covers only the
                // narrowed rectangle, and the button quarter would otherwise keep stale pixels.
                graphics.FillRectangle(Brushes.White, cellBounds);
                _cellBounds = cellBounds;
                base.Paint(graphics, clipBounds, new Rectangle(cellBounds.X, cellBounds.Y, cellBounds.Width * 3 / 4, cellBounds.Height), rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);
                int buttonX = cellBounds.X + cellBounds.Width * 3 / 4;

                // 绘制文本框外边框
                Rectangle buttonRec = new Rectangle(buttonX, cellBounds.Y, cellBounds.Width / 4 - 5, cellBounds.Height - 4);
                graphics.DrawRectangle(Pens.Gray, buttonRec);

                // 设置扩展区域的内容
                string toolString = "…";
                Rectangle textRectangle = new Rectangle(
                    buttonX + 1,
                    cellBounds.Y + 1,
                    cellBounds.Width / 4 - 3,
                    cellBounds.Height - 2);
                TextRenderer.DrawText(graphics, toolString, cellStyle.Font, textRectangle, Color.Black, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }

            /// <summary>
            /// Hit-tests the live cursor position rather than the event's location, converted to
            /// grid client coordinates so it can be compared with _cellBounds.
            /// </summary>
            protected override void OnMouseDown(DataGridViewCellMouseEventArgs e)
            {
                base.OnMouseDown(e);

                Point pos = this.DataGridView.PointToClient(Cursor.Position);
                Rectangle buttonRect = new Rectangle(_cellBounds.X + _cellBounds.Width * 3 / 4,
                                                     _cellBounds.Y,
                                                     _cellBounds.Width / 4,
                                                     _cellBounds.Height);

                // A press inside a cell that is already being edited belongs to its text box, so
                // the picker is not opened. Mono's grid, though, begins editing the current cell
                // on the press itself, before this runs: a press on the button ends that edit.
                if (this.DataGridView.CurrentCell == this
                    && this.DataGridView.IsCurrentCellInEditMode
                    && !(buttonRect.Contains(pos) && this.DataGridView.EndEdit()))
                {
                    return;
                }

                // A press on the text part raises nothing; only the button strip opens the picker.
                if (buttonRect.Contains(pos))
                {
                    // With no handler attached the press does nothing.
                    this.TableButtonClicked?.Invoke(this, EventArgs.Empty);
                }
            }
            #endregion
        }

        // 自定义列类
        public class ButtonTextBoxColumn : DataGridViewColumn
        {
            #region ***************************************构造与析构
            /// <summary>
            /// The template makes every row the grid creates, through Rows.Add or Rows.Insert,
            /// carry a ButtonTextBoxCell in this column.
            /// </summary>
            public ButtonTextBoxColumn()
                : base(new ButtonTextBoxCell())
            {
            }
            #endregion
        }
        #endregion

        #region **************************************构造函数
        ///<summary>
        /// EthernetOperCfgForm 构造函数
        ///</summary>
        public EthernetOperCfgForm()
        {
            // Designer setup must come first: InitializeCustomColumns inserts three button columns
            // among the designer's nine, and every index used later assumes that final order.
            InitializeComponent();
            InitializeCustomColumns();
            ShowInTaskbar = false;
            // These handlers are wired here; CellClick, CellMouseDown and MouseClick are wired in
            // InitializeComponent, and FormSetReadOnly later detaches CellClick.
            _dataGridView1.RowPostPaint += DataGridView1_RowPostPaint;
            _dataGridView1.EditingControlShowing += DataGridView1_EditingControlShowing;
            _dataGridView1.CellValidating += DataGridView1_CellValidating;
            _dataGridView1.ColumnHeaderMouseClick += DataGridView1ColumnHeaderMouseClick;
            _dataGridView1.SelectionChanged += DataGridView1SelectionChanged;
            _dataGridView1.CellMouseEnter += DataGridView1CellMouseEnter;
            _dataGridView1.CellMouseLeave += DataGridView1CellMouseLeave;

            // Form1Load configures the tooltip and clears the initial selection once the form is
            // loaded.
            Load += Form1Load;

            foreach (DataGridViewColumn dataGridViewColumn in _dataGridView1.Columns)
            {
                // DataGridView1_CellMouseDown switches the grid to ColumnHeaderSelect, which the
                // grid refuses while any column sorts automatically; this loop runs after the
                // inserts so the three button columns are covered too.
                dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            }

            // Index 7 is the register-address column after the inserts; it sizes to its content
            // and keeps its header on one line while the caption switches between the hex and
            // decimal texts.
            _dataGridView1.Columns[7].HeaderCell.Style.WrapMode = DataGridViewTriState.False;
            _dataGridView1.Columns[7].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;

            _dataGridView1.BackgroundColor = Color.White;
            // CellMouseEnter turns ShowCellToolTips off again when it shows its own tip for a long
            // button-cell text.
            _dataGridView1.ShowCellToolTips = true;

            StartPosition = FormStartPosition.CenterScreen;



            // The designer gives the register column the STR_36073 caption; clicking the second
            // menu item switches it to STR_36074 while the grid is still empty, so decimal is the
            // starting mode and only the header changes. LoadFormData switches to hex afterwards
            // when the XML asks for it.
            _ToolStripMenuItem2.PerformClick();

            // Cleared after the PerformClick above, which marks the form as changed.
            _dataChange = false;


        }

        #endregion
        #region *************************************公共方法

        /// <summary>
        /// Returns the position of the cell's value in its column's item list, or -1 for a null cell or
        /// a value that is not found. When a DataSource is set, items are compared through the
        /// ValueMember property ("Value" when ValueMember is null), read by reflection.
        /// </summary>
        static public int GetSelectedComboBoxIndex(DataGridViewComboBoxCell comboCell)
        {
            if (comboCell == null)
            {
                return -1;
            }
            if (comboCell.DataSource == null)
            {
                // Looks in the owning column's Items, not the cell's own list, so a slave-0 cell
                // offering four write functions still yields the eight-item position: the
                // STR_36072 text gives 7, not 3.
                return ((DataGridViewComboBoxColumn)comboCell.OwningColumn).Items.IndexOf(comboCell.Value);
            }

            IEnumerable itemSource = comboCell.DataSource as IEnumerable;
            string valueMember = comboCell.ValueMember ?? "Value";

            int index = 0;
            foreach (var item in itemSource)
            {
                // An item lacking the property gives null through ?. and is skipped, but it still
                // advances the index.
                var value = item.GetType().GetProperty(valueMember)?.GetValue(item);
                if (value != null && value.Equals(comboCell.Value))
                {
                    return index;
                }
                index++;
            }
            return -1;
        }

        /// <summary>
        /// 将XML数据加载到界面
        /// 1、将XML字符数据转换为结构体格式，调用XmlStructConverter的XMLToStruct方法
        /// 2、将CSP6_EthernetStructDefine.Ethernet_LINK_T结构体格式的数据加载到界面
        /// </summary>
        /// <param name="sXMLData"></param>
        /// <returns></returns>
        public int LoadFormData(string sXMLData)
        {
            // A fresh struct is filled from the XML; rows are appended to whatever the grid
            // already holds, so the grid is expected to be empty when this is called.
            CsP6_EthernetStructDefine.Ethernet_LINK_T data = new CsP6_EthernetStructDefine.Ethernet_LINK_T();

            // Seeds Id with the stored link id before parsing; whatever XMLToStruct leaves in it
            // becomes the new _linkId.
            data.Id = _linkId;

            //数据加载
            //将XML字符串装载到XMLDocument对象
            xmlDoc = new XmlDocument();
            // Malformed text makes LoadXml throw before anything in the grid changes.
            xmlDoc.LoadXml(sXMLData);

            //从XmlDocument对象获得结构体

            CsP6_EthernetStructDefine.XmlStructConverter.XMLToStruct(xmlDoc, ref data);

            _linkId = data.Id;
            _linkVarName = data.VarName;

            // The title is a localized prefix, the link name, then Ip and Port in parentheses
            // separated by a colon.
            Text = $"{Languange.GetString("STR_36082", "PLCWinForm", "STR")}{data.VarName} ({data.Ip}:{data.Port})";
            //判断是否存在，若不存在则返回0
            if (data.EthernetOperCfg.DicOpet == null || data.EthernetOperCfg.DicOpet.Count == 0)
            {
                // With no operations only the header caption is set, no rows are added, and the
                // method returns 0 like the full path.
                if (data.EthernetOperCfg.ScaleType == CsP6_EthernetStructDefine.SCALE_TYPE.HEXADECIMAL)
                {
                    slaveRegisterAddrColumn.HeaderText = Languange.GetString("STR_36074", "PLCWinForm", "STR");
                }
                else if (data.EthernetOperCfg.ScaleType == CsP6_EthernetStructDefine.SCALE_TYPE.DECIMALISM)
                {
                    slaveRegisterAddrColumn.HeaderText = Languange.GetString("STR_36074", "PLCWinForm", "STR");
                    //从站寄存器地址(Dec)
                }
                _dataChange = false;
                return 0;
            }

            // Reads keys 1 through Count, so the dictionary must hold exactly those keys; a gap
            // makes the indexer throw KeyNotFoundException. Rows therefore appear in key order.
            for (uint i = 1; data.EthernetOperCfg.DicOpet.Count() >= i; ++i)
            {
                CsP6_EthernetStructDefine.Ethernet_OPER_T dataItem = data.EthernetOperCfg.DicOpet[i];

                string sFunctionCode = string.Empty;

                // Codes become the same localized texts the function column lists; a code matching
                // none of the eight cases leaves the function cell empty.
                switch (dataItem.FunctionCode)
                {
                    case CsP6_EthernetStructDefine.FUNCTION_CODE.READ_COIL:
                        sFunctionCode = Languange.GetString("STR_36065", "PLCWinForm", "STR");  //读线圈状态（0x01）
                        break;

                    case CsP6_EthernetStructDefine.FUNCTION_CODE.READ_DISCRETE_INPUTS:
                        sFunctionCode = Languange.GetString("STR_36066", "PLCWinForm", "STR");  //读离散量输入状态（0x02）
                        break;

                    case CsP6_EthernetStructDefine.FUNCTION_CODE.READ_HOLDING_REGISTERS:
                        sFunctionCode = Languange.GetString("STR_36067", "PLCWinForm", "STR");  //读保存寄存器（0x03）
                        break;

                    case CsP6_EthernetStructDefine.FUNCTION_CODE.READ_INPUT_REGISTERS:
                        sFunctionCode = Languange.GetString("STR_36068", "PLCWinForm", "STR");  //读输入寄存器（0x04）
                        break;

                    case CsP6_EthernetStructDefine.FUNCTION_CODE.WRIET_SINGLE_COIL:
                        sFunctionCode = Languange.GetString("STR_36069", "PLCWinForm", "STR");  //写线圈状态（0x05）
                        break;

                    case CsP6_EthernetStructDefine.FUNCTION_CODE.WTITE_SINGLE_REGISTER:
                        sFunctionCode = Languange.GetString("STR_36070", "PLCWinForm", "STR");  //写单个保存寄存器（0x06）
                        break;

                    case CsP6_EthernetStructDefine.FUNCTION_CODE.WRITE_MULTIPLE_COILS:
                        sFunctionCode = Languange.GetString("STR_36071", "PLCWinForm", "STR");  //写多个线圈状态（0x0F）
                        break;

                    case CsP6_EthernetStructDefine.FUNCTION_CODE.WRITE_MULTIPLE_REGISTERS:
                        sFunctionCode = Languange.GetString("STR_36072", "PLCWinForm", "STR");  //写多个保持寄存器（0x10）
                        break;
                }

                // Values go in column order: sequence, name, slave ID, trigger mode, cycle,
                // trigger condition, function, register address, count, map address, resends,
                // completion flag. The register address goes in as the stored number in decimal
                // whatever the XML scale; the hex switch further down converts it.
                int index = _dataGridView1.Rows.Add(new object[]
                    {
                        i.ToString(),                       //序号
                        dataItem.Name,                      //名称
                        dataItem.SlaveID, // 从站站号
                        dataItem.TriggerMode == CsP6_EthernetStructDefine.TRIGGER_MODE.CIRCULATION ? Languange.GetString("STR_36061", "PLCWinForm", "STR")
                                                           : Languange.GetString("STR_36062", "PLCWinForm", "STR"), // 触发模式
                        dataItem.TriggerTime.ToString(),    //触发周期(ms)
                        dataItem.TriggerElemReal,           // 触发条件
                        sFunctionCode,                      //功能码
                        dataItem.SlaveAddress,              //从站寄存器起始地址
                        dataItem.Count.ToString(),          //操作点数
                        dataItem.MapAddressReal,            // 映射地址
                        dataItem.ResendSum.ToString(),      //重传测试次数
                        dataItem.FinishFlagReal             //完工标志
                    }
                    );
                // Slave ID 0 rows get a function cell of their own; CheckSlaveID builds the same
                // cell when a user types 0.
                if (dataItem.SlaveID.ToString() == "0")
                {
                    // The standalone cell carries its own four-item list, while
                    // GetSelectedComboBoxIndex and CheckFunCode still index the column's eight.
                    DataGridViewComboBoxCell cell = new DataGridViewComboBoxCell { DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing };

                    cell.Items.AddRange(
                        Languange.GetString("STR_36069", "PLCWinForm", "STR"),  //写线圈状态（0x05）
                        Languange.GetString("STR_36070", "PLCWinForm", "STR"),  //写单个保存寄存器（0x06）
                        Languange.GetString("STR_36071", "PLCWinForm", "STR"),  //写多个线圈状态（0x0F）
                        Languange.GetString("STR_36072", "PLCWinForm", "STR")   //写多个保持寄存器（0x10）
                        );
                    // Text containing the XML_36000 string is replaced by the STR_36072 text; any
                    // other non-empty text is copied into the new cell, and empty text leaves it
                    // without a value.
                    if (_dataGridView1.Rows[index].Cells[6].Value.ToString().Contains(Languange.GetString("XML_36000", "PLCWinForm", "XML")))//STR_PLC_PRG_XML
                    {
                        cell.Value = Languange.GetString("STR_36072", "PLCWinForm", "STR");     //写多个保持寄存器（0x10）
                    }
                    else if (!string.IsNullOrEmpty(_dataGridView1.Rows[index].Cells[6].Value.ToString()))
                    {
                        cell.Value = _dataGridView1.Rows[index].Cells[6].Value;
                    }
                    _dataGridView1.Rows[index].Cells[6] = cell;
                    // Mono's cell setter inserts the new cell before the old one instead of replacing it; drop the old one.
                    if (_dataGridView1.Rows[index].Cells.Count > _dataGridView1.ColumnCount) _dataGridView1.Rows[index].Cells.RemoveAt(7);
                }
                // Only CIRCULATION rows keep a cycle time; other rows get an empty, read-only,
                // gray cycle cell, the same state ComboBox_SelectedIndexChanged sets for index 1.
                if (dataItem.TriggerMode != CsP6_EthernetStructDefine.TRIGGER_MODE.CIRCULATION)
                {
                    _dataGridView1.Rows[index].Cells[4].Value = string.Empty;
                    _dataGridView1.Rows[index].Cells[4].ReadOnly = true;
                    _dataGridView1.Rows[index].Cells[4].Style.BackColor = Color.LightGray;
                }
            }
            // Rows were filled with decimal addresses; clicking the hex item switches the caption
            // and converts each one, e.g. 4096 becomes "1000" and 10 becomes "0A".
            if (data.EthernetOperCfg.ScaleType == CsP6_EthernetStructDefine.SCALE_TYPE.HEXADECIMAL)
            {
                _ToolStripMenuItem1.PerformClick();
            }
            else
            {
                slaveRegisterAddrColumn.HeaderText = Languange.GetString("STR_36074", "PLCWinForm", "STR");    //从站寄存器地址(Dec)
            }

            // Each cell is checked so stored rows with unknown or mistyped variables show red at
            // once; ChechDataGridView colors only the trigger, completion and map columns and
            // turns null values into empty strings.
            foreach (DataGridViewRow row in _dataGridView1.Rows)
            {
                foreach (DataGridViewCell cell in row.Cells)
                {
                    ChechDataGridView(cell);
                }
            }

            // Cleared last because the hex PerformClick above sets it, and loading is not an edit.
            _dataChange = false;
            return 0;
        }


        /// <summary>
        /// Read-only mode locks the grid, the toolbar and OK, and records the flag in
        /// _isMonitoring; passing false re-enables the grid, toolbar and OK.
        /// </summary>
        public void FormSetReadOnly(bool isReadOnly)
        {
            _dataGridView1.ReadOnly = isReadOnly;
            _toolStrip1.Enabled = !isReadOnly;
            _buttonOk.Enabled = !isReadOnly;
            _isMonitoring = isReadOnly;
            if (isReadOnly)
            {
                // Detaching CellClick keeps cells from being wired to the picker and combo cells
                // from being opened on a click.
                _dataGridView1.CellClick -= DataGridView1Click;
            }
        }

        /// <summary>
        /// Only records the flag; unlike FormSetReadOnly it locks nothing.
        /// </summary>
        public void SetMonitoring(bool isMonitoring)
        {
            _isMonitoring = isMonitoring;
        }

        /// <summary>
        /// Set by Button1Click when the user confirmed saving changes while monitoring was
        /// reported.
        /// </summary>
        public bool GetIsChangeInMonitoring()
        {
            return _isDataChangeInMonitoring;
        }

        /// <summary>
        /// 将界面的数据写到XML
        ///	1、将界面数据封装到结构体中，将结构体中的数据写到字符串中
        /// </summary>
        /// <param name="sXMLData"></param>
        /// <returns></returns>
        public int GetFormStructData(ref string sXMLData)
        {
            // Builds a fresh struct from the grid alone; nothing parsed by LoadFormData is reused
            // except _linkId and _linkVarName.
            CsP6_EthernetStructDefine.Ethernet_LINK_T data = new CsP6_EthernetStructDefine.Ethernet_LINK_T();

            data.EthernetOperCfg.DicOpet = new Dictionary<uint, CsP6_EthernetStructDefine.Ethernet_OPER_T>();

            // The scale is read from the caption, the form's only record of the mode; any caption
            // other than STR_36074 saves as HEXADECIMAL.
            if (slaveRegisterAddrColumn.HeaderText == Languange.GetString("STR_36074", "PLCWinForm", "STR"))
            {
                data.EthernetOperCfg.ScaleType = CsP6_EthernetStructDefine.SCALE_TYPE.DECIMALISM;
            }
            else
            {
                data.EthernetOperCfg.ScaleType = CsP6_EthernetStructDefine.SCALE_TYPE.HEXADECIMAL;
            }


            // Every cell must hold a non-null value, since each column is read with ToString();
            // LoadFormData and the OK check turn nulls into empty strings.
            for (int i = 0; i < _dataGridView1.RowCount; ++i)        // 遍历行
            {
                CsP6_EthernetStructDefine.Ethernet_OPER_T dataItem = new CsP6_EthernetStructDefine.Ethernet_OPER_T();
                // The ID comes from the sequence column, which DataGridView1_RowPostPaint rewrites
                // to 1..N in screen order at each row paint.
                uint.TryParse(_dataGridView1[0, i].Value.ToString(), out dataItem.ID);
                dataItem.Name = _dataGridView1[1, i].Value.ToString();
                // uint.TryParse leaves 0 in the field when the text does not parse, so an empty or
                // non-numeric cell is saved as 0 instead of failing.
                uint.TryParse(_dataGridView1[2, i].Value.ToString(), out dataItem.SlaveID);

                // Any mode text other than the STR_36061 entry saves as EDGE_TAIGGER.
                if (_dataGridView1[3, i].Value.ToString() == Languange.GetString("STR_36061", "PLCWinForm", "STR"))//STR_ETHERNET_CIRCLE 周期触发
                {
                    dataItem.TriggerMode = CsP6_EthernetStructDefine.TRIGGER_MODE.CIRCULATION;
                }
                else
                {
                    dataItem.TriggerMode = CsP6_EthernetStructDefine.TRIGGER_MODE.EDGE_TAIGGER;
                }
                // Edge-triggered rows have an empty, read-only cycle cell, so their TriggerTime
                // comes out 0.
                uint.TryParse(_dataGridView1[4, i].Value.ToString(), out dataItem.TriggerTime);
                object value = _dataGridView1[5, i].Value;
                // A null or empty trigger condition is saved as an empty string.
                if (value != null && !string.IsNullOrEmpty(value.ToString()))
                {
                    dataItem.TriggerElemReal = value.ToString();
                }
                else
                {
                    dataItem.TriggerElemReal = string.Empty;
                }


                // Function text is matched against the eight localized texts; text matching none
                // leaves FunctionCode at the struct's default.
                string functionCode = _dataGridView1[6, i].Value.ToString();
                if (functionCode == Languange.GetString("STR_36065", "PLCWinForm", "STR"))
                {
                    dataItem.FunctionCode = CsP6_EthernetStructDefine.FUNCTION_CODE.READ_COIL;
                }
                else if (functionCode == Languange.GetString("STR_36066", "PLCWinForm", "STR"))
                {
                    dataItem.FunctionCode = CsP6_EthernetStructDefine.FUNCTION_CODE.READ_DISCRETE_INPUTS;
                }
                else if (functionCode == Languange.GetString("STR_36067", "PLCWinForm", "STR"))
                {
                    dataItem.FunctionCode = CsP6_EthernetStructDefine.FUNCTION_CODE.READ_HOLDING_REGISTERS;
                }
                else if (functionCode == Languange.GetString("STR_36068", "PLCWinForm", "STR"))
                {
                    dataItem.FunctionCode = CsP6_EthernetStructDefine.FUNCTION_CODE.READ_INPUT_REGISTERS;
                }
                else if (functionCode == Languange.GetString("STR_36069", "PLCWinForm", "STR"))
                {
                    dataItem.FunctionCode = CsP6_EthernetStructDefine.FUNCTION_CODE.WRIET_SINGLE_COIL;
                }
                else if (functionCode == Languange.GetString("STR_36070", "PLCWinForm", "STR"))
                {
                    dataItem.FunctionCode = CsP6_EthernetStructDefine.FUNCTION_CODE.WTITE_SINGLE_REGISTER;
                }
                else if (functionCode == Languange.GetString("STR_36071", "PLCWinForm", "STR"))
                {
                    dataItem.FunctionCode = CsP6_EthernetStructDefine.FUNCTION_CODE.WRITE_MULTIPLE_COILS;
                }
                else if (functionCode == Languange.GetString("STR_36072", "PLCWinForm", "STR"))
                {
                    dataItem.FunctionCode = CsP6_EthernetStructDefine.FUNCTION_CODE.WRITE_MULTIPLE_REGISTERS;
                }
                // In hex mode the text is parsed as base 16 and passed on through a decimal
                // string: "1F" gives 31. Convert.ToInt32 throws on empty or non-hex text, and text
                // such as "FFFFFFFF" gives −1, fails uint.TryParse and is saved as 0.
                if (data.EthernetOperCfg.ScaleType == CsP6_EthernetStructDefine.SCALE_TYPE.HEXADECIMAL)
                {
                    uint.TryParse(Convert.ToInt32(_dataGridView1[7, i].Value.ToString(), 16).ToString(), out dataItem.SlaveAddress);
                }
                else
                {
                    // In decimal mode the cell may hold an int placed there by the decimal switch;
                    // ToString gives the same digits.
                    uint.TryParse(_dataGridView1[7, i].Value.ToString(), out dataItem.SlaveAddress);
                }
                uint.TryParse(_dataGridView1[8, i].Value.ToString(), out dataItem.Count);
                // Map address and completion flag are saved as the texts shown; Button1Click is
                // what keeps red rows from being accepted.
                dataItem.MapAddressReal = _dataGridView1[9, i].Value.ToString();
                uint.TryParse(_dataGridView1[10, i].Value.ToString(), out dataItem.ResendSum);
                dataItem.FinishFlagReal = _dataGridView1[11, i].Value.ToString();
                // Add throws on a repeated ID, which the sequence column's renumbering keeps from
                // happening.
                data.EthernetOperCfg.DicOpet.Add(dataItem.ID, dataItem);
            }

            // Protocol, Id and VarName come from a constant and the form's fields; Ip and Port are
            // not filled here.
            data.Protocol = CsP6_EthernetStructDefine.PTOTOCOL_TYPE.MODBUSTCP_MASTER;
            data.Id = _linkId;
            data.VarName = _linkVarName;
            //转成XML数据
            xmlDoc = new XmlDocument();
            // The struct is written into a new XmlDocument with FORM_TYPE.ALL_CFG, and its
            // OuterXml becomes the output; the return value is always 0.
            CsP6_EthernetStructDefine.XmlStructConverter.GetXML(ref xmlDoc, ref data, CsP6_EthernetStructDefine.FORM_TYPE.ALL_CFG);
            sXMLData = xmlDoc.OuterXml;
            return 0;
        }
        #endregion

        #region ************************其他
        /// <summary>
        /// 处理快捷键，ESC键关闭
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="keyData"></param>
        /// <returns></returns>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape closes through Close, so FormClosing runs with _isBtuClick false and asks
            // before discarding changes; every other key goes to the base handling.
            if (keyData == Keys.Escape)
            {
                Close();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Appends a default row at the end: slave 255, cyclic trigger every 1000, the STR_36067
        /// function, address 0, one point mapped to D200, one resend. The 255-row cap is checked
        /// first and refused with a message.
        /// </summary>
        private void ToolStripButton1Click(object sender, EventArgs e)
        {
            // 判断datagridview是否到达上限，到达则不加入新的行
            if (_dataGridView1.RowCount == 255)
            {
                MessageBox.Show(Languange.GetString("MSG_36017", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            _dataChange = true;
            // The "1" sequence is a placeholder: DataGridView1_RowPostPaint rewrites column 0 to
            // the row's position.
            int index = _dataGridView1.Rows.Add(new object[]
                         {
                                 "1",							        //序号
                                 "slave",						        //名称
                                 "255",						            //从站站号
                                 Languange.GetString("STR_36061", "PLCWinForm", "STR"),	    //触发模式
                                 "1000",						        //触发周期
                                 string.Empty,						    //触发条件
                                 Languange.GetString("STR_36067", "PLCWinForm", "STR"),	    //功能码
                                 "0",					                //从站寄存器起始地址
                                 "1",							        //操作点数
                                 "D200",						        //映射地址
                                 "1",							        //重传测试次数
                                 string.Empty						    //完工标志
                         });
            if (index >= 0)
            {
                _dataGridView1.ClearSelection();
                // Returns the grid to row-header selection, which DataGridView1_CellMouseDown may
                // have switched to column-header selection, before the new row is selected as a
                // whole.
                _dataGridView1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                _dataGridView1.Rows[index].Selected = true;
            }
        }

        /// <summary>
        /// Runs on CellClick. For a button column it attaches Cell_ButtonClicked to the clicked
        /// cell, detaching first so repeated clicks keep one subscription; for a combo column it
        /// starts editing at once.
        /// </summary>
        private void DataGridView1Click(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks carry a −1 index and are ignored.
            if (e.RowIndex <= -1 || e.ColumnIndex <= -1)
            {
                return;
            }
            if (_dataGridView1.Columns[e.ColumnIndex] is ButtonTextBoxColumn && e.RowIndex >= 0)
            {
                if (_dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex] is ButtonTextBoxCell buttonCell)
                {
                    buttonCell.TableButtonClicked -= Cell_ButtonClicked;
                    buttonCell.TableButtonClicked += Cell_ButtonClicked;
                }
            }
            else if (_dataGridView1.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn && e.RowIndex >= 0)
            {
                DataGridViewComboBoxCell comboCell = _dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex] as DataGridViewComboBoxCell;
                // Combo cells enter edit on a single click.
                // Mono makes the BindingContext on a combo's first edit and its rebind commits the cell empty; make it before.
                _ = _dataGridView1.BindingContext;
                if (!_dataGridView1.IsCurrentCellInEditMode)
                {
                    _dataGridView1.BeginEdit(false);
                }
                _dataGridView1.CurrentCell = comboCell;
            }
        }

        /// <summary>
        /// Handles the ellipsis press of a button cell: opens the variable picker filtered to the
        /// column's allowed types, checks the chosen variable and writes it back, then clears
        /// CurrentCell whenever a cell is selected.
        /// </summary>
        private void Cell_ButtonClicked(object sender, EventArgs e)
        {
            // Without a selected cell nothing happens, not even the CurrentCell reset at the end.
            if (_dataGridView1.SelectedCells.Count > 0)
            {
                DataGridViewCell selectedCell = _dataGridView1.CurrentCell;
                // Only the current cell counts, and only when it is the cell whose button was
                // pressed. (Mono updates the selection only after the cell's mouse-down.)
                if (selectedCell == sender)
                {
                    string sVarName = string.Empty;
                    // A null value opens the picker with an empty name.
                    if (selectedCell.Value != null)
                    {
                        sVarName = selectedCell.Value.ToString();
                    }

                    // Column 9 is the map address; its function cell is 9−3 = 6 and its count cell
                    // 9−1 = 8.
                    if (selectedCell.ColumnIndex == 9)//映射地址
                    {
                        int rowIndex = selectedCell.RowIndex;
                        int columnIndex = selectedCell.ColumnIndex;
                        string functionCode = _dataGridView1.Rows[rowIndex].Cells[columnIndex - 3].Value.ToString();
                        List<string> vartypes = new List<string>() { "BOOL", "BYTE", "WORD", "DWORD", "LWORD", "SINT", "USINT", "INT", "UINT", "DINT", "UDINT", "LINT", "TIME", "TIME_OF_DAY", "DATE", "DATE_AND_TIME", "LTIME", "REAL", "LREAL" };
                        bool isRegister = false;

                        // The position comes from GetSelectedComboBoxIndex, which indexes the
                        // column's eight-item list even for slave-0 rows.
                        int nIndex = GetSelectedComboBoxIndex(_dataGridView1.Rows[rowIndex].Cells[columnIndex - 3] as DataGridViewComboBoxCell);

                        // These indices are positions in the function column's item list. In the
                        // eight-item list, 2, 3, 5 and 7 are the register functions (0x03, 0x04,
                        // 0x06, 0x10). Register functions accept no BOOL or BYTE variable, and
                        // coil functions accept no REAL or LREAL.
                        if (nIndex == 2 || nIndex == 3 || nIndex == 5 || nIndex == 7)
                        {
                            vartypes.Add("REAL");
                            vartypes.RemoveAll(item => item == "BOOL");
                            vartypes.RemoveAll(item => item == "BYTE");
                            isRegister = true;
                        }
                        else
                        {
                            vartypes.RemoveAll(item => item == "REAL");
                            vartypes.RemoveAll(item => item == "LREAL");
                            isRegister = false;
                        }
                        // showVarInputHelp edits sVarName in place; a negative return leaves the
                        // cell unchanged and skips all checks.
                        int ret = PlcBridge.ManageWrapper.showVarInputHelp(ref sVarName, vartypes);
                        if (ret >= 0)
                        {
                            bool bInput = true;//true,输入变量；false,输出变量
                            List<string> vType = new List<string>();//顺序为变量类型，变量系统类型
                            int nSizeBits = 0;
                            // A variable the lookup rejects is still written, but red; the write
                            // is posted, and the method returns before the count and size checks.
                            if (PlcBridge.ManageWrapper.getVarInfoByName(ref sVarName, ref bInput, ref vType, ref nSizeBits, 1) < 0)
                            {
                                _dataGridView1.Rows[selectedCell.RowIndex].Cells[selectedCell.ColumnIndex].Style.ForeColor = Color.Red;
                                _dataGridView1.BeginInvoke(new Action(() =>
                                {
                                    _dataGridView1.Rows[selectedCell.RowIndex].Cells[selectedCell.ColumnIndex].Value = sVarName;
                                }));
                                return;
                            }
                            int nOperNum = 0;
                            // The count must parse before sizes are compared; if not, the count
                            // cell turns red, focus to it is posted and the chosen name is still
                            // written.
                            if (!int.TryParse(_dataGridView1.Rows[selectedCell.RowIndex].Cells[selectedCell.ColumnIndex - 1].Value.ToString(), out nOperNum))
                            {
                                MessageBox.Show(Languange.GetString("MSG_36018", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                _dataGridView1.Rows[selectedCell.RowIndex].Cells[selectedCell.ColumnIndex - 1].Style.ForeColor = Color.Red;
                                _dataGridView1.BeginInvoke(new Action(() =>
                                {
                                    _dataGridView1.CurrentCell = _dataGridView1.Rows[selectedCell.RowIndex].Cells[selectedCell.ColumnIndex - 1];
                                }));
                                _dataGridView1.Rows[selectedCell.RowIndex].Cells[selectedCell.ColumnIndex].Value = sVarName;
                                return;
                            }
                            int totalNum = 0;
                            if (isRegister)
                            {
                                // For register functions, each register counts as 16 against the
                                // nSizeBits that getVarInfoByName returned, because a Modbus
                                // register is 16 bits wide. Example: 10 registers give 160. Coil
                                // functions count one per point, so 10 coils give 10.
                                totalNum = nOperNum * 16;
                            }
                            else
                            {
                                totalNum = nOperNum;
                            }
                            // A count too large for the chosen variable keeps the name in the cell
                            // but marks it red.
                            if (totalNum > nSizeBits)
                            {
                                MessageBox.Show(Languange.GetString("MSG_36019", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                _dataGridView1.Rows[selectedCell.RowIndex].Cells[selectedCell.ColumnIndex].Style.ForeColor = Color.Red;
                                _dataGridView1.Rows[selectedCell.RowIndex].Cells[selectedCell.ColumnIndex].Value = sVarName;
                                return;
                            }
                            // On success the name is written in black, the count is rechecked by
                            // CheckMapOperNum against the row's function, and the cell is made
                            // editable again.
                            selectedCell.Value = sVarName;
                            selectedCell.Style.ForeColor = Color.Black;
                            CheckMapOperNum(selectedCell);
                            selectedCell.ReadOnly = false;
                            _dataChange = true;
                        }
                    }
                    else
                    {
                        // Trigger condition and completion flag offer only BOOL variables; a
                        // cancelled picker leaves the cell as it was.
                        List<string> vartypes = new List<string>() { "BOOL" };
                        int ret = PlcBridge.ManageWrapper.showVarInputHelp(ref sVarName, vartypes);
                        if (ret < 0)
                        {
                            return;
                        }
                        selectedCell.Value = sVarName;
                        selectedCell.Style.ForeColor = Color.Black;
                        selectedCell.ReadOnly = false;
                        _dataChange = true;
                        // Trigger condition (column 5) and completion flag (column 11) must
                        // differ. The comparison runs after the write, so a duplicate name stays
                        // in the cell, red.
                        if (_dataGridView1.Rows[selectedCell.RowIndex].Cells[5].Value.ToString() == _dataGridView1.Rows[selectedCell.RowIndex].Cells[11].Value.ToString())
                        {
                            selectedCell.Style.ForeColor = Color.Red;
                            MessageBox.Show(Languange.GetString("MSG_36020", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            _dataGridView1.Rows[selectedCell.RowIndex].Cells[selectedCell.ColumnIndex].Value = sVarName;
                        }
                    }
                }
                // Clears the current cell whenever a cell is selected, also when sender was not
                // the current cell; this ends any edit begun by the press.
                _dataGridView1.CurrentCell = null;
            }
        }

        /// <summary>
        /// Inserts a copy of the selected row below it, or appends a default row when the selected
        /// row has a red cell, so a known-bad row is not duplicated. The 255-row cap is checked
        /// first.
        /// </summary>
        private void BtuInsterClick(object sender, EventArgs e)
        {
            // 判断datagridview是否到达上限，到达则不加入新的行
            if (_dataGridView1.RowCount == 255)
            {
                MessageBox.Show(Languange.GetString("MSG_36021", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (_dataGridView1.SelectedCells.Count > 0)
            {
                _dataChange = true;
                // The row is taken from the first selected cell.
                int nRowIndex = _dataGridView1.SelectedCells[0].OwningRow.Index;
                if (nRowIndex < _dataGridView1.Rows.Count)
                {
                    DataGridViewRow insertRow = _dataGridView1.Rows[nRowIndex];
                    bool isErrorRow = false;
                    // Any red cell counts, whichever checker marked it.
                    foreach (DataGridViewCell cell in insertRow.Cells)
                    {
                        if (cell.Style.ForeColor == Color.Red)
                        {
                            isErrorRow = true;
                            break;
                        }
                    }
                    if (isErrorRow)
                    {
                        _dataGridView1.Rows.Add(new object[]
                         {
                             "1",							        //序号
                             "slave",						        //名称
                             "255",						            //从站站号
                             Languange.GetString("STR_36061", "PLCWinForm", "STR"),	    //触发模式
                             "1000",						        //触发周期
                             string.Empty,						    //触发条件
                             Languange.GetString("STR_36067", "PLCWinForm", "STR"),	    //功能码
                             "0",					                //从站寄存器起始地址
                             "1",							        //操作点数
                             "D200",						        //映射地址
                             "1",							        //重传测试次数
                             string.Empty						    //完工标志
                         });
                    }
                    else
                    {
                        // The copy is built from values, so its cells come from the column
                        // templates: the slave-0 four-item function cell, cell colors and
                        // read-only flags are not carried over, which is why the next lines copy
                        // the cycle cell's state.
                        _dataGridView1.Rows.Insert(nRowIndex + 1, new object[]
                        {

                                insertRow.Cells[0].Value,						   //序号
                                insertRow.Cells[1].Value,						   //名称
                                insertRow.Cells[2].Value,						   //从站站号
                                insertRow.Cells[3].Value,						   //触发模式
                                insertRow.Cells[4].Value,						   //触发周期
                                insertRow.Cells[5].Value,						   //触发条件
                                insertRow.Cells[6].Value,						   //功能码
                                insertRow.Cells[7].Value,						   //从站寄存器起始地址
                                insertRow.Cells[8].Value,						   //操作点数
                                insertRow.Cells[9].Value,						   //映射地址
                                insertRow.Cells[10].Value,						   //重传测试次数
                                insertRow.Cells[11].Value,						   //完工标志

                        });
                        _dataGridView1.Rows[nRowIndex + 1].Cells[4].ReadOnly = _dataGridView1.Rows[nRowIndex].Cells[4].ReadOnly;
                        _dataGridView1.Rows[nRowIndex + 1].Cells[4].Style.BackColor = _dataGridView1.Rows[nRowIndex].Cells[4].Style.BackColor;
                        // A copy of a slave-0 row gets ID 1, since its function cell is the plain
                        // eight-item one.
                        if (_dataGridView1.Rows[nRowIndex + 1].Cells[2].Value.ToString() == "0")
                        {
                            _dataGridView1.Rows[nRowIndex + 1].Cells[2].Value = "1";
                        }
                        _dataGridView1.ClearSelection();
                        _dataGridView1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                        _dataGridView1.Rows[nRowIndex + 1].Selected = true;
                    }
                }
                else
                {
                    _dataGridView1.Rows.Add(new object[]
                        {
                                "1",							        //序号
                                "slave",						        //名称
                                "255",						            //从站站号
                                Languange.GetString("STR_36061", "PLCWinForm", "STR"),	    //触发模式
                                "1000",						        //触发周期
                                string.Empty,						    //触发条件
                                Languange.GetString("STR_36067", "PLCWinForm", "STR"),	    //功能码
                                "0",					                //从站寄存器起始地址
                                "1",							        //操作点数
                                "D200",						        //映射地址
                                "1",							        //重传测试次数
                                string.Empty						    //完工标志
                        });
                }
            }
        }

        //上移按钮点击执行的函数
        private void BtuUpClick(object sender, EventArgs e)
        {
            if (_dataGridView1.SelectedCells.Count > 0)
            {
                int nRowIndex = _dataGridView1.SelectedCells[0].OwningRow.Index;
                // Row 0 cannot move up.
                if (nRowIndex > 0 && nRowIndex < _dataGridView1.RowCount)
                {
                    _dataChange = true;
                    DataGridViewRow insertRow = _dataGridView1.Rows[nRowIndex];

                    // The same row object is removed and reinserted one place up, so its cell
                    // styles, red marks and any replaced function cell move with it. Sequence
                    // numbers follow at the next row paint.
                    _dataGridView1.Rows.Remove(insertRow);
                    _dataGridView1.Rows.Insert(nRowIndex - 1, insertRow);
                    _dataGridView1.ClearSelection();
                    _dataGridView1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                    _dataGridView1.Rows[nRowIndex - 1].Selected = true;
                }
            }
        }

        private void BtuDownClick(object sender, EventArgs e)
        {
            if (_dataGridView1.SelectedCells.Count > 0)
            {
                _dataChange = true;
                int nRowIndex = _dataGridView1.SelectedCells[0].OwningRow.Index;
                // Rows.Count − 2 is the last row that still has a row below it: with 3 rows, rows
                // 0 and 1 can move down.
                if (nRowIndex <= _dataGridView1.Rows.Count - 2)
                {
                    DataGridViewRow insertRow = _dataGridView1.Rows[nRowIndex];

                    _dataGridView1.Rows.Remove(insertRow);
                    _dataGridView1.Rows.Insert(nRowIndex + 1, insertRow);
                    _dataGridView1.ClearSelection();
                    _dataGridView1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
                    _dataGridView1.Rows[nRowIndex + 1].Selected = true;
                }
            }
        }

        private void BtuDeleteClick(object sender, EventArgs e)
        {
            if (_dataGridView1.SelectedCells.Count > 0)
            {
                _dataChange = true;
                int nRowIndex = _dataGridView1.SelectedCells[0].OwningRow.Index;
                DataGridViewRow removeRow = _dataGridView1.Rows[nRowIndex];

                // Deleting leaves no gap: the next row paint renumbers column 0.
                _dataGridView1.Rows.Remove(removeRow);
            }
        }

        private void BtuClearClick(object sender, EventArgs e)
        {
            _dataChange = true;
            // Clears every row without asking; _dataChange makes closing ask later.
            _dataGridView1.Rows.Clear();
        }

        private void DataGridView1_RowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            if (sender is DataGridView dataGridView)
            {
                for (int i = 0; i < _dataGridView1.Rows.Count; i++)
                {
                    // Every row paint rewrites all sequence numbers, so inserting, moving and
                    // deleting rows never leaves gaps in column 0. Only a changed number is written:
                    // under Mono every write repaints the row, which would paint again without end.
                    if (_dataGridView1.Rows[i].Cells[0].Value?.ToString() != (i + 1).ToString()) _dataGridView1.Rows[i].Cells[0].Value = (i + 1).ToString();
                }
            }
        }

        private void DataGridView1ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            try
            {
                // With RowIndex −1 the rectangle is the header cell's, and the menu opens under
                // its lower-left corner.
                Rectangle cellRect = _dataGridView1.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                if (e.RowIndex == -1 && e.ColumnIndex >= 0)
                    if (e.ColumnIndex == 7)
                    {
                        // Only column 7's header, the register-address column, opens the
                        // hex/decimal menu.
                        Point point = new Point(cellRect.Left, cellRect.Bottom);
                        _contextMenuStrip1.Show(_dataGridView1, point);
                    }
            }
            catch (ArgumentOutOfRangeException ex)
            {
                // Reports the exception text in a box instead of letting it leave the handler.
                MessageBox.Show("Error: " + ex.Message, Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void DataGridView1_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            // The grid reuses its editing controls between cells, so every handler is detached
            // before being attached: a control that last edited another column must not keep that
            // column's filters.
            DataGridView dtDataGridView = sender as DataGridView;
            if (e.Control is ComboBox combo)
            {
                combo.DropDown -= ComboBoxDropDown;
                combo.DropDown += ComboBoxDropDown;

                // SelectionChangeCommitted drives the cycle and condition cells, so it stays
                // attached only while the trigger-mode cell is edited and is removed for any other
                // combo.
                if (_dataGridView1.Columns.Contains("tiggerModeColumn"))
                {
                    if (dtDataGridView.CurrentCell.ColumnIndex == dtDataGridView.Columns["tiggerModeColumn"].Index)
                    {
                        combo.SelectionChangeCommitted -= ComboBox_SelectedIndexChanged;
                        combo.SelectionChangeCommitted += ComboBox_SelectedIndexChanged;
                    }
                    else
                    {
                        combo.SelectionChangeCommitted -= ComboBox_SelectedIndexChanged;
                    }
                }
            }

            // The three button columns edit through DataGridViewTextBoxCell, so their text boxes
            // take the else branch with the other text columns.
            if (_dataGridView1.CurrentCell.ColumnIndex == _dataGridView1.Columns["slaveRegisterAddrColumn"].Index)        //从站寄存器
            {
                // Register addresses get TxtKeyPress, whose digit filter follows the hex/decimal
                // caption, instead of ElseTxtKeyPress.
                if (e.Control is TextBox textBox)
                {
                    textBox.KeyPress -= ElseTxtKeyPress;
                    textBox.KeyPress -= TxtKeyPress;
                    textBox.KeyPress += TxtKeyPress;
                    textBox.TextChanged -= TxtTextChanged;
                    textBox.TextChanged += TxtTextChanged;
                    textBox.KeyDown -= TextBox_KeyDown;
                    textBox.KeyDown += TextBox_KeyDown;
                }
            }
            else
            {
                // Other text columns get ElseTxtKeyPress, which tests each typed character with
                // IsValidText.
                if (e.Control is TextBox textBox)
                {
                    textBox.KeyPress -= TxtKeyPress;
                    textBox.KeyPress -= ElseTxtKeyPress;
                    textBox.KeyPress += ElseTxtKeyPress;
                    textBox.TextChanged -= TxtTextChanged;
                    textBox.TextChanged += TxtTextChanged;
                    textBox.KeyDown -= TextBox_KeyDown;
                    textBox.KeyDown += TextBox_KeyDown;
                }
            }

        }

        /// <summary>
        /// Ctrl+V is judged by the text the paste would produce: the clipboard text replaces the
        /// current selection, so "12" with "2" selected and "34" on the clipboard gives "134".
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (sender is TextBox textBox)
            {
                // 监听粘贴动作
                if (e.Control && e.KeyCode == Keys.V)
                {
                    // 获取粘贴板中的值
                    string clipboardText = Clipboard.GetText();
                    int selectionStart = textBox.SelectionStart;
                    int selectionLength = textBox.SelectionLength;
                    string newText = textBox.Text.Remove(selectionStart, selectionLength);
                    newText = newText.Insert(selectionStart, clipboardText);
                    if (!IsValidText(textBox, newText))
                    {
                        // SuppressKeyPress is set only for an invalid result; TxtTextChanged still
                        // trims whatever text reaches the box.
                        e.SuppressKeyPress = true;
                        MessageBox.Show(Languange.GetString("MSG_36000", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }
        }

        bool IsValidChar(char c)
        {
            // 允许字母、数字、下划线、点和方括号
            return char.IsDigit(c) || char.IsLetter(c) || c == '_' || c == '.' || c == '[' || c == ']';
        }

        /// <summary>
        /// Normalizes the editing text box after every change, by the current cell's column. Each
        /// assignment to Text raises TextChanged again, so the rules run repeatedly until the text
        /// stops changing: "007" becomes "07" and then "7".
        /// </summary>
        private void TxtTextChanged(object sender, EventArgs e)
        {
            // The row's function text is read up front; it only chooses the count column's limit.
            string functionCode = _dataGridView1.Rows[_dataGridView1.CurrentCell.RowIndex].Cells[6].Value.ToString();
            if (sender is TextBox textBox)
            {
                // 获取当前列名称
                string columnName = _dataGridView1.CurrentCell.OwningColumn.Name;
                // Register address: at most 4 characters in hex and 5 in decimal, only digits of
                // the current mode, never empty and without a leading zero.
                if (columnName == "slaveRegisterAddrColumn")                                //从站寄存器地址
                {
                    int nLength = slaveRegisterAddrColumn.HeaderText == Languange.GetString("STR_36073", "PLCWinForm", "STR") ? 4 : 5;
                    // Deleting everything leaves "0" with the caret after it, so typing 5 next
                    // gives "05" and then "5".
                    if (textBox.Text.Length == 0)
                    {
                        textBox.Text = "0";
                        textBox.SelectionStart = textBox.Text.Length;
                    }
                    // 切断前面多余 0
                    if (textBox.Text.Length > 1 && textBox.Text[0] == '0')
                    {
                        textBox.Text = textBox.Text.Substring(1);
                        textBox.SelectionStart = textBox.Text.Length;
                    }
                    //字符数限制
                    if (textBox.Text.Length > nLength)
                    {
                        textBox.Text = textBox.Text.Substring(0, nLength);
                        textBox.SelectionStart = textBox.Text.Length;
                    }
                    //敏感字符
                    string newText = string.Empty;
                    // Characters IsHexDigit rejects are dropped, and the caret stays where it was,
                    // clamped to the new length.
                    foreach (char c in textBox.Text)
                    {
                        if (IsHexDigit(c))
                        {
                            newText += c.ToString();
                        }
                    }
                    if (newText != textBox.Text)
                    {
                        int selectionStart = textBox.SelectionStart;
                        textBox.Text = newText;
                        textBox.SelectionStart = Math.Min(selectionStart, newText.Length);
                    }
                    if (slaveRegisterAddrColumn.HeaderText == Languange.GetString("STR_36073", "PLCWinForm", "STR"))
                    {
                        if (int.TryParse(textBox.Text, NumberStyles.HexNumber, null, out int nNum) && nNum > 65535)
                        {
                            textBox.Text = "FFFF";
                            textBox.SelectionStart = textBox.Text.Length;
                        }
                    }
                    else
                    {
                        // In decimal mode five digits allow up to 99999; typing 70000 replaces the
                        // text with 65535.
                        if (int.TryParse(textBox.Text, out int nNum) && nNum > 65535)
                        {
                            textBox.Text = "65535";
                            textBox.SelectionStart = textBox.Text.Length;
                        }
                    }
                }
                else if (columnName == "slaveIDColumn" || columnName == "cycleLengthColumn" || columnName == "operNumColumn" || columnName == "retranNumColumn")
                {
                    // A count cell whose function text matches none of the eight keeps the 255
                    // limit set here.
                    int nLength = 1;
                    int nNumLimit = 255;
                    switch (columnName)
                    {
                        case "slaveIDColumn":
                            nLength = 3;
                            nNumLimit = 255;
                            break;
                        case "cycleLengthColumn":
                            nLength = 5;
                            nNumLimit = 32767;
                            break;
                        // The count limit follows the row's function: 200 typed in an STR_36067
                        // row is cut to 125, and in an STR_36069 or STR_36070 row anything above 1
                        // becomes 1.
                        case "operNumColumn":
                            {
                                nLength = 4;
                                if (functionCode == Languange.GetString("STR_36065", "PLCWinForm", "STR") || functionCode == Languange.GetString("STR_36066", "PLCWinForm", "STR"))
                                {
                                    nNumLimit = 2000;
                                }
                                else if (functionCode == Languange.GetString("STR_36071", "PLCWinForm", "STR"))   //写多个线圈状态（0x0F）
                                {
                                    nNumLimit = 1968;
                                }
                                else if (functionCode == Languange.GetString("STR_36067", "PLCWinForm", "STR") || functionCode == Languange.GetString("STR_36068", "PLCWinForm", "STR"))
                                {
                                    nNumLimit = 125;
                                }
                                else if (functionCode == Languange.GetString("STR_36072", "PLCWinForm", "STR"))   //写多个保持寄存器（0x10）
                                {
                                    nNumLimit = 123;
                                }
                                else if (functionCode == Languange.GetString("STR_36069", "PLCWinForm", "STR") || functionCode == Languange.GetString("STR_36070", "PLCWinForm", "STR"))
                                {
                                    nNumLimit = 1;
                                }
                            }
                            break;
                        case "retranNumColumn":
                            nLength = 2;
                            nNumLimit = 15;
                            break;
                    }
                    // 切断前面多余 0
                    if (textBox.Text.Length == 0)
                    {
                        textBox.Text = "0";
                        textBox.SelectionStart = textBox.Text.Length;
                    }
                    if (textBox.Text.Length > 1 && textBox.Text[0] == '0')
                    {
                        textBox.Text = textBox.Text.Substring(1);
                        textBox.SelectionStart = textBox.Text.Length;
                    }
                    //敏感字符
                    string newText = string.Empty;
                    foreach (char c in textBox.Text)
                    {
                        if (char.IsDigit(c))
                        {
                            newText += c.ToString();
                        }
                    }
                    if (newText != textBox.Text)
                    {
                        int selectionStart = textBox.SelectionStart;
                        textBox.Text = newText;
                        textBox.SelectionStart = Math.Min(selectionStart, newText.Length);
                    }
                    //字符数限制
                    if (textBox.Text.Length > nLength)
                    {
                        // The length cut comes after the digit filter: "12a34" in the resend
                        // column becomes "1234", then "12", and 12 stays because it is within 15.
                        textBox.Text = textBox.Text.Substring(0, nLength);
                        textBox.SelectionStart = textBox.Text.Length;
                    }
                    //数字限制
                    if (int.TryParse(textBox.Text, out int nNum) && nNum > nNumLimit)
                    {
                        // Values over the column's limit become the limit itself, e.g. 300 in the
                        // slave-ID column becomes 255 and 40000 in the cycle column becomes 32767.
                        textBox.Text = nNumLimit.ToString();
                        textBox.SelectionStart = textBox.Text.Length;
                    }
                }
                else if (columnName == "nameColumn")
                {
                    // Names are cut to 10 characters.
                    int nLength = 10;
                    //字符数限制
                    if (textBox.Text.Length > nLength)
                    {
                        textBox.Text = textBox.Text.Substring(0, nLength);
                        textBox.SelectionStart = textBox.Text.Length;
                    }

                    //敏感字符
                    string pattern = @"^[\u4E00-\u9FA5a-zA-Z0-9_.]*$"; // 只允许中文、英文、数字和下划线.
                    // Characters outside the pattern are deleted instead of the edit being
                    // refused, and the caret moves to the end.
                    if (!System.Text.RegularExpressions.Regex.IsMatch(textBox.Text, pattern))
                    {
                        textBox.Text = System.Text.RegularExpressions.Regex.Replace(textBox.Text, @"[^\u4E00-\u9FA5a-zA-Z0-9_.]", "");
                        textBox.SelectionStart = textBox.Text.Length;
                    }
                }
                else
                {
                    // Every other text column, the three button columns included, is only cut to
                    // 256 characters.
                    int nLength = 256;
                    //字符数限制
                    if (textBox.Text.Length > nLength)
                    {
                        textBox.Text = textBox.Text.Substring(0, nLength);
                        textBox.SelectionStart = textBox.Text.Length;
                    }
                }

            }
        }

        /// <summary>
        /// Applies TxtTextChanged's rules as a yes/no test without changing the text.
        /// TextBox_KeyDown passes the whole text a paste would produce, while ElseTxtKeyPress
        /// passes only the one typed character, so for a keystroke the length and range tests see
        /// just that character and the full text is left to TxtTextChanged.
        /// </summary>
        bool IsValidText(TextBox textBox, string newText)
        {
            string columnName = _dataGridView1.CurrentCell.OwningColumn.Name;

            if (columnName == "slaveRegisterAddrColumn")
            {
                // 限制字符数
                int nLength = slaveRegisterAddrColumn.HeaderText == Languange.GetString("STR_36073", "PLCWinForm", "STR") ? 4 : 5;
                if (newText.Length > nLength)
                    return false;

                // 敏感字符
                foreach (char c in newText)
                {
                    if (!IsHexDigit(c))
                        return false;
                }
                //数字限制
                if (slaveRegisterAddrColumn.HeaderText == Languange.GetString("STR_36073", "PLCWinForm", "STR"))
                {
                    if (int.TryParse(newText, NumberStyles.HexNumber, null, out int nNum) && nNum > 65535)
                        return false;
                }
                else
                {
                    if (int.TryParse(newText, out int nNum) && nNum > 65535)
                    {
                        return false;
                    }
                }

            }
            else if (columnName == "slaveIDColumn" || columnName == "cycleLengthColumn" || columnName == "operNumColumn" || columnName == "retranNumColumn")                          //从站ID
            {
                // 限制字符数
                int nLength = 1;
                int nNumLimit = 255;
                // The count limit follows the row's function text, as in TxtTextChanged; the other
                // columns keep fixed limits.
                string functionCode = _dataGridView1.Rows[_dataGridView1.CurrentCell.RowIndex].Cells[6].Value.ToString();
                switch (columnName)
                {
                    case "slaveIDColumn":
                        nLength = 3;
                        nNumLimit = 255;
                        break;
                    case "cycleLengthColumn":
                        nLength = 5;
                        nNumLimit = 32767;
                        break;
                    case "operNumColumn":
                        {
                            nLength = 4;
                            if (functionCode == Languange.GetString("STR_36065", "PLCWinForm", "STR") || functionCode == Languange.GetString("STR_36066", "PLCWinForm", "STR"))
                            {
                                nNumLimit = 2000;
                            }
                            else if (functionCode == Languange.GetString("STR_36071", "PLCWinForm", "STR"))       //写多个线圈状态（0x0F）
                            {
                                nNumLimit = 1968;
                            }
                            else if (functionCode == Languange.GetString("STR_36067", "PLCWinForm", "STR") || functionCode == Languange.GetString("STR_36068", "PLCWinForm", "STR"))
                            {
                                nNumLimit = 125;
                            }
                            else if (functionCode == Languange.GetString("STR_36072", "PLCWinForm", "STR"))       //写多个保持寄存器（0x10）
                            {
                                nNumLimit = 123;
                            }
                            else if (functionCode == Languange.GetString("STR_36069", "PLCWinForm", "STR") || functionCode == Languange.GetString("STR_36070", "PLCWinForm", "STR"))
                            {
                                nNumLimit = 1;
                            }
                        }
                        break;
                    case "retranNumColumn":
                        nLength = 2;
                        nNumLimit = 15;
                        break;
                }
                if (newText.Length > nLength)
                    return false;
                foreach (char c in newText)
                {
                    if (!char.IsDigit(c))
                        return false;
                }
                //数字限制
                if (int.TryParse(newText, out int nNum) && nNum > nNumLimit)
                {
                    return false;
                }
            }
            else if (columnName == "nameColumn")
            {
                int nLength = 10;
                //字符数限制
                if (newText.Length > nLength)
                {
                    return false;
                }
                //敏感字符
                string pattern = @"^[\u4E00-\u9FA5a-zA-Z0-9_.]*$"; // 只允许中文、英文、数字和下划线.
                if (!System.Text.RegularExpressions.Regex.IsMatch(newText, pattern))
                {
                    return false;
                }
            }
            else
            {
                // Columns without a rule accept any text up to 256 characters.
                int nLength = 256;
                //字符数限制
                if (newText.Length > nLength)
                {
                    return false;
                }
            }
            return true;
        }

        private void ComboBoxDropDown(object sender, EventArgs e)
        {
            // Restores the normal text color when the list opens, since a red-marked cell passes
            // its color on to the editing combo.
            if (sender is ComboBox comboBox)
            {
                comboBox.ForeColor = SystemColors.ControlText;
            }
        }

        /// <summary>
        /// Dispatches each committed change to the checker of its column. The checkers' results are
        /// not used and e.Cancel is never set, so the edit always commits; a bad value stays in the
        /// cell marked red, and Button1Click refuses OK while any cell is red.
        /// </summary>
        private void DataGridView1_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (e.FormattedValue == null)
            {
                return;
            }
            // A null value becomes an empty string so the comparison below can call ToString.
            if (_dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Value == null)
            {
                _dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = string.Empty;
            }
            // Unchanged text runs no checker and does not set _dataChange.
            if (e.FormattedValue.ToString() == _dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString())
            {
                return;
            }
            _dataChange = true;
            // Columns without a case, such as sequence, name and trigger mode, only set
            // _dataChange.
            switch (_dataGridView1.Columns[e.ColumnIndex].Name)
            {
                case "slaveIDColumn":
                    CheckSlaveID(e);
                    break;
                case "cycleLengthColumn":
                    CheckCycleLength(e);
                    break;
                case "triggerConditionColunm":
                    CheckTriggerConditon(e);
                    break;
                case "funCodeColumn":
                    CheckFunCode(e);
                    break;
                case "slaveRegisterAddrColumn":
                    CheckSlaveRigisterAddr(e);
                    break;
                case "operNumColumn":
                    CheckOperNum(e);
                    break;
                case "mapAddrColunm":
                    CheckMapAddr(e);
                    break;
                case "retranNumColumn":
                    CheckRetranNum(e);
                    break;
                case "completionMarkColumn":
                    CheckCompletionMark(e);
                    break;
            }
        }

        /// <summary>
        /// Attached to SelectionChangeCommitted of the trigger-mode editor only. Indexes follow
        /// that column's list: 0 is the STR_36061 entry, which GetFormStructData saves as
        /// CIRCULATION, and 1 the STR_36062 entry.
        /// </summary>
        private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            comboBox.SelectedItem.ToString();
            int nIndex = comboBox.SelectedIndex;
            int nRow = _dataGridView1.CurrentCell.RowIndex;
            int nColumn = _dataGridView1.CurrentCell.ColumnIndex;

            // The cycle cell is one column right of the trigger mode and the condition cell two.
            DataGridViewCell cycleCell = _dataGridView1.Rows[nRow].Cells[nColumn + 1];
            // Switching to cyclic resets the cycle to 1000 and reopens it; an existing condition
            // is kept and an empty one stays empty.
            if (nIndex == 0)
            {
                cycleCell.ReadOnly = false;
                cycleCell.Value = "1000";
                cycleCell.Style.BackColor = Color.White;
                cycleCell.Style.ForeColor = Color.Black;
                DataGridViewCell conditionCell = _dataGridView1.Rows[nRow].Cells[nColumn + 2];
                if (conditionCell.Value == null || conditionCell.Value.ToString() == string.Empty)
                {
                    conditionCell.Value = string.Empty;
                    conditionCell.Style.ForeColor = Color.Black;
                }
            }
            else if (nIndex == 1)
            {
                // Switching to edge clears and locks the cycle, and an empty condition is given
                // M0, matching CheckTriggerConditon, which refuses an empty condition in edge
                // mode.
                cycleCell.Value = string.Empty;
                cycleCell.ReadOnly = true;
                cycleCell.Style.BackColor = Color.LightGray;
                DataGridViewCell conditionCell = _dataGridView1.Rows[nRow].Cells[nColumn + 2];
                if (conditionCell.Value == null || conditionCell.Value.ToString() == string.Empty)
                {
                    conditionCell.Value = "M0";
                    conditionCell.Style.ForeColor = Color.Black;
                }
            }
        }

        private void MenuStrip1ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {

        }

        private void ContextMenuStrip1Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {

        }

        /// <summary>
        /// Switches the register column to hex: returns if the caption is already hex, else sets it
        /// and rewrites each address as uppercase hex of at least two digits, e.g. 10 becomes "0A",
        /// 255 becomes "FF" and 4096 becomes "1000".
        /// </summary>
        private void ToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (slaveRegisterAddrColumn.HeaderText == Languange.GetString("STR_36073", "PLCWinForm", "STR")) //"Hex(十六进制)"
            {
                return;
            }
            _dataChange = true;
            //Hex(十六进制)_ScaleType
            slaveRegisterAddrColumn.HeaderText = Languange.GetString("STR_36073", "PLCWinForm", "STR");//"从站寄存器地址(Hex)";
            foreach (DataGridViewRow row in _dataGridView1.Rows)
            {
                var dtCell = row.Cells["slaveRegisterAddrColumn"];
                if (dtCell.Value != null && !string.IsNullOrEmpty(dtCell.Value.ToString()))
                {
                    // Only text that parses as a decimal int is converted; anything else is left
                    // as it is.
                    if (int.TryParse(dtCell.Value.ToString(), out int nNum))
                    {
                        string hexStr = nNum.ToString("X");
                        if (hexStr.Length == 1)
                        {
                            hexStr = "0" + hexStr;
                        }
                        dtCell.Value = hexStr;
                    }
                }
            }
        }

        /// <summary>
        /// Switches to decimal, storing each address as an int parsed from hex, e.g. "0A" becomes
        /// 10; the cell then holds a number, which ToString reads back as the same digits.
        /// </summary>
        private void ToolStripMenuItem2_Click(object sender, EventArgs e)
        {
            if (slaveRegisterAddrColumn.HeaderText == Languange.GetString("STR_36074", "PLCWinForm", "STR")) //"Dec(十进制)"
            {
                return;
            }
            _dataChange = true;
            //Dec(十进制)_ScaleType
            slaveRegisterAddrColumn.HeaderText = Languange.GetString("STR_36074", "PLCWinForm", "STR");//"从站寄存器地址(Dec)";

            foreach (DataGridViewRow row in _dataGridView1.Rows)
            {
                var dtCell = row.Cells["slaveRegisterAddrColumn"];
                if (dtCell.Value != null && !string.IsNullOrEmpty(dtCell.Value.ToString()))
                {
                    // Any non-empty text that is not hex makes Convert.ToInt32 throw here.
                    dtCell.Value = Convert.ToInt32(dtCell.Value.ToString(), 16);
                }
            }
        }

        /// <summary>
        /// Accepts the dialog only when no cell is red: it rechecks cells row by row, stops at the
        /// first red one, makes it current and shows one message.
        /// </summary>
        private void Button1Click(object sender, EventArgs e)
        {
            bool bError = false;
            foreach (DataGridViewRow dGVRow in _dataGridView1.Rows)
            {
                foreach (DataGridViewCell dGVCell in dGVRow.Cells)
                {
                    // ChechDataGridView recolors only the variable columns, but the red test also
                    // sees marks left by every other checker, such as an out-of-range slave ID.
                    ChechDataGridView(dGVCell);
                    if (dGVCell.Style.ForeColor == Color.Red)
                    {
                        bError = true;
                        // Making the red cell current also brings it into view.
                        _dataGridView1.CurrentCell = dGVCell;
                        break;
                    }
                }
                if (bError)
                {
                    break;
                }
            }
            if (bError)
            {
                MessageBox.Show(Languange.GetString("MSG_36023", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // With PlcBridge's PLCDataControl_IsPrgMonitoring true and unsaved edits, OK asks
            // first: confirming sets _isDataChangeInMonitoring and closes with OK, declining
            // leaves the form open.
            if (PlcBridge.ManageWrapper.PLCDataControl_IsPrgMonitoring() && _dataChange)
            {
                if (MessageBox.Show(Languange.GetString("MSG_36001", "PLCWinForm","MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
                {
                    _isDataChangeInMonitoring = true;
                    // _isBtuClick is set before Close so FormClosing does not ask a second time.
                    _isBtuClick = true;
                    DialogResult = DialogResult.OK;
                    Close();
                }
                else
                {
                    _isDataChangeInMonitoring = false;
                    return;
                }
            }
            else
            {
                _isBtuClick = true;
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void Form_Click(object sender, EventArgs e)
        {
            // A click on the form's own surface clears the current cell, ending any edit.
            _dataGridView1.CurrentCell = null;
        }

        private void DataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0 && _dataGridView1.Columns[e.ColumnIndex] is DataGridViewComboBoxColumn)
            {
                _dataGridView1.BeginEdit(true);
                if (_dataGridView1.EditingControl is ComboBox comboBox)
                {
                    comboBox.DroppedDown = true;
                }
            }
        }

        private void DataGridView1_MouseDown(object sender, MouseEventArgs e)
        {
            // 获取当前鼠标位置所在的单元格
            DataGridView.HitTestInfo hitTest = _dataGridView1.HitTest(e.X, e.Y);

            // 如果点击的是空白区域，取消选中
            if (hitTest.Type == DataGridViewHitTestType.None)
            {
                if (_dataGridView1.IsCurrentCellInEditMode)
                {
                    _dataGridView1.CurrentCell = null; // 取消单元格选中状态
                }
            }
        }

        /// <summary>
        /// Replaces the ToolTip created with the field so the delays below apply; the timer's 1000
        /// ms interval is the wait before a long button-cell text is shown.
        /// </summary>
        void Form1Load(object sender, EventArgs e)
        {
            // 初始化一个新的ToolTip实例
            _toolTip = new ToolTip
            {
                AutoPopDelay = 5000,
                InitialDelay = 1000,
                ReshowDelay = 100,
                ShowAlways = true
            };

            // 设置Timer的间隔（例如，1秒）
            _tooltipTimer.Interval = 1000;

            // Clearing the selection leaves the row commands disabled until the user selects a
            // cell.
            _dataGridView1.ClearSelection();
        }

        /// <summary>
        /// Shows the full text of a button cell whose text is wider than its text area, after the
        /// timer's delay.
        /// </summary>
        private void DataGridView1CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            // 确保不是表头
            if (e.RowIndex >= 0 && e.ColumnIndex >= 0)
            {
                if (_dataGridView1.Rows[e.RowIndex].Cells[e.ColumnIndex] is ButtonTextBoxCell cell)
                {
                    string cellText = cell.Value?.ToString();
                    if (!string.IsNullOrEmpty(cellText))
                    {
                        // 使用Graphics.MeasureString来测量文本宽度
                        using (Graphics g = _dataGridView1.CreateGraphics())
                        {
                            // Text is measured with the grid font against three quarters of the
                            // column width, the part Paint gives to text: in a 130-pixel column a
                            // string measuring over 97 pixels gets the tip.
                            SizeF textSize = g.MeasureString(cellText, _dataGridView1.Font);

                            // 获取当前列的宽度
                            int columnWidth = _dataGridView1.Columns[e.ColumnIndex].Width * 3 / 4;

                            // 如果文本宽度大于列宽，则显示提示
                            if (textSize.Width > columnWidth)
                            {
                                // 获取单元格的显示矩形
                                Rectangle cellDisplayRect = _dataGridView1.GetCellDisplayRectangle(e.ColumnIndex, e.RowIndex, true);
                                if (_toolTip == null)
                                {
                                    _toolTip = new ToolTip();
                                }

                                // The grid's own cell tooltip is turned off so it does not compete
                                // with this one.
                                _dataGridView1.ShowCellToolTips = false;

                                // 设置ToolTip的显示时间、默认延迟和自动消失时间
                                _tooltipTimer.Tick -= _tooltipTick;
                                // The closure captures this cell's text and rectangle; the tip
                                // appears 6 and 13 pixels into the cell and stays up to 10
                                // seconds.
                                _tooltipTick = (s, args) =>
                                {
                                    _toolTip.Show(cellText, _dataGridView1, cellDisplayRect.X + 6, cellDisplayRect.Y + 13, 10000);// 10秒后自动关闭Tooltip
                                    _tooltipTimer.Stop();
                                };
                                _tooltipTimer.Tick += _tooltipTick;
                                _tooltipTimer.Start();

                            }
                            else
                            {
                                // 文本未超出列宽时，隐藏Tooltip
                                _toolTip.Hide(_dataGridView1);
                                // Short text hides any tip and cancels a pending one.
                                _tooltipTimer.Stop();
                            }
                        }


                    }
                }
            }
        }

        private void DataGridView1CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            // Stopping the timer first cancels a tip that has not appeared yet.
            _tooltipTimer.Stop();
            _toolTip.Hide(_dataGridView1);
        }

        private void DataGridView1MouseClick(object sender, MouseEventArgs e)
        {
            // A click outside every cell clears the current cell.
            DataGridView.HitTestInfo hitTest = _dataGridView1.HitTest(e.X, e.Y);
            if (hitTest.Type == DataGridViewHitTestType.None)
            {
                //选中单元格取消
                _dataGridView1.CurrentCell = null;
            }
        }

        private void Button2Click(object sender, EventArgs e)
        {
            // Cancel asks only when something changed; declining keeps the form open.
            if (_dataChange)
            {
                if (MessageBox.Show(Languange.GetString("MSG_36006", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
                {
                    _isBtuClick = true;
                    DialogResult = DialogResult.Cancel;
                    Close();
                }
                else
                {
                    return;
                }
            }
            DialogResult = DialogResult.Cancel;
            _isBtuClick = true;
            Close();
        }

        /// <summary>
        /// Rechecks one cell without messages, coloring it red or black. Trigger and completion
        /// cells need a BOOL input or a BIT output and must differ from each other; the map cell
        /// needs a known variable of an allowed type large enough for the count. Callers read the
        /// colors, not the result.
        /// </summary>
        private bool ChechDataGridView(DataGridViewCell cell)
        {
            //为空性判断处理.........
            if (cell.Value == null)
            {
                cell.Value = string.Empty;
            }
            // The row's trigger (5) and completion (11) values are made non-null because the
            // duplicate test compares them.
            if (_dataGridView1.Rows[cell.RowIndex].Cells[5].Value == null)
            {
                _dataGridView1.Rows[cell.RowIndex].Cells[5].Value = string.Empty;
            }
            if (_dataGridView1.Rows[cell.RowIndex].Cells[11].Value == null)
            {
                _dataGridView1.Rows[cell.RowIndex].Cells[11].Value = string.Empty;
            }

            if (_dataGridView1.Columns[cell.ColumnIndex].Name == "triggerConditionColunm" || _dataGridView1.Columns[cell.ColumnIndex].Name == "completionMarkColumn")          //触发条件,完成标志
            {
                string sVarName = cell.FormattedValue.ToString();
                if (sVarName == string.Empty)
                {
                    // An empty trigger condition or completion flag passes without a lookup.
                    return true;
                }
                bool bInput = true;//true,输入变量；false,输出变量
                List<string> vType = new List<string>();//顺序为变量类型，变量系统类型
                int nSizeBits = 0;
                // The lookup passes 0 as its last argument, as CheckTriggerConditon and
                // CheckCompletionMark do, while the map checks pass 1.
                int ret = PlcBridge.ManageWrapper.getVarInfoByName(ref sVarName, ref bInput, ref vType, ref nSizeBits, 0);
                if (ret < 0)
                {
                    _dataGridView1.Rows[cell.RowIndex].Cells[cell.ColumnIndex].Style.ForeColor = Color.Red;
                    return false;
                }
                // An input must have BOOL as its first type; an output must report BIT as its
                // second type, and an output with fewer than two type entries fails.
                if (bInput && vType.Count > 0 && vType[0] != "BOOL")
                {
                    _dataGridView1.Rows[cell.RowIndex].Cells[cell.ColumnIndex].Style.ForeColor = Color.Red;
                    return false;
                }
                if ((!bInput && vType.Count > 1 && vType[1] != "BIT") || (!bInput && vType.Count <= 1))
                {
                    _dataGridView1.Rows[cell.RowIndex].Cells[cell.ColumnIndex].Style.ForeColor = Color.Red;
                    return false;
                }
                // The same name in both columns marks the checked cell red; the other cell is
                // marked when its own turn comes.
                if (_dataGridView1.Rows[cell.RowIndex].Cells[5].Value.ToString() == _dataGridView1.Rows[cell.RowIndex].Cells[11].Value.ToString())
                {
                    _dataGridView1.Rows[cell.RowIndex].Cells[cell.ColumnIndex].Style.ForeColor = Color.Red;
                    return false;
                }
                _dataGridView1.Rows[cell.RowIndex].Cells[cell.ColumnIndex].Style.ForeColor = Color.Black;
                return true;
            }
            else if (_dataGridView1.Columns[cell.ColumnIndex].Name == "mapAddrColunm")//映射地址
            {
                int nRowIndex = cell.RowIndex;
                int nColumnIndex = cell.ColumnIndex;
                List<string> vartypes = new List<string>() { "BOOL", "BYTE", "WORD", "DWORD", "LWORD", "SINT", "USINT", "INT", "UINT", "DINT", "UDINT", "LINT", "TIME", "TIME_OF_DAY", "DATE", "DATE_AND_TIME", "LTIME", "REAL", "LREAL" };
                bool isRegister = false;
                // Register or coil is decided by the function position, as in Cell_ButtonClicked.
                int nIndex = GetSelectedComboBoxIndex(_dataGridView1.Rows[nRowIndex].Cells[nColumnIndex - 3] as DataGridViewComboBoxCell);
                if (nIndex == 2 || nIndex == 3 || nIndex == 5 || nIndex == 7)
                {
                    vartypes.RemoveAll(item => item == "BOOL");
                    vartypes.RemoveAll(item => item == "BYTE");
                    isRegister = true;
                }
                else
                {
                    vartypes.RemoveAll(item => item == "REAL");
                    vartypes.RemoveAll(item => item == "LREAL");
                    isRegister = false;
                }
                string sVarName = cell.FormattedValue.ToString();

                bool bInput = true;//true,输入变量；false,输出变量
                List<string> vType = new List<string>();//顺序为变量类型，变量系统类型
                int nSizeBits = 0;
                int ret = PlcBridge.ManageWrapper.getVarInfoByName(ref sVarName, ref bInput, ref vType, ref nSizeBits, 1);
                if (ret < 0)
                {
                    vType.Add(string.Empty);
                    _dataGridView1.Rows[cell.RowIndex].Cells[cell.ColumnIndex].Style.ForeColor = Color.Red;
                    return false;
                }
                int nOperNum = 0;
                // An unparsable count fails the map cell too; the count cell turns red and focus
                // to it is posted.
                if (!int.TryParse(_dataGridView1.Rows[cell.RowIndex].Cells[cell.ColumnIndex - 1].Value.ToString(), out nOperNum))
                {
                    _dataGridView1.Rows[cell.RowIndex].Cells[cell.ColumnIndex - 1].Style.ForeColor = Color.Red;
                    _dataGridView1.BeginInvoke(new Action(() =>
                    {
                        _dataGridView1.CurrentCell = _dataGridView1.Rows[cell.RowIndex].Cells[cell.ColumnIndex - 1];
                    }));
                    return false;
                }
                // Size check as in Cell_ButtonClicked: with nSizeBits 32, two registers (32) pass
                // and three (48) fail, while a coil row passes up to 32 points.
                int totalNum = 0;
                if (isRegister)
                {
                    totalNum = nOperNum * 16;
                }
                else
                {
                    totalNum = nOperNum;
                }
                if (totalNum > nSizeBits)
                {
                    _dataGridView1.Rows[cell.RowIndex].Cells[cell.ColumnIndex].Style.ForeColor = Color.Red;
                    return false;
                }
                // An input whose first type is in the filtered list passes.
                foreach (string item in vartypes)
                {
                    if (bInput && vType.Count > 0 && item == vType[0])
                    {
                        _dataGridView1.Rows[cell.RowIndex].Cells[cell.ColumnIndex].Style.ForeColor = Color.Black;
                        return true;
                    }
                }
                // Otherwise any variable with a non-empty second type passes in coil rows, and in
                // register rows unless that type is BIT.
                if (vType.Count > 1 && vType[1] != string.Empty)
                {
                    if ((!isRegister) || (isRegister && vType[1] != "BIT"))
                    {
                        // The name returned by the lookup is written back in this path only.
                        _dataGridView1.Rows[cell.RowIndex].Cells[cell.ColumnIndex].Value = sVarName;
                        _dataGridView1.Rows[cell.RowIndex].Cells[cell.ColumnIndex].Style.ForeColor = Color.Black;
                        return true;
                    }
                }
                _dataGridView1.Rows[cell.RowIndex].Cells[cell.ColumnIndex].Style.ForeColor = Color.Red;
            }
            // Other columns fall through to false with their color untouched.
            return false;
        }

        private void DataGridView1SelectionChanged(object sender, EventArgs e)
        {
            // Up needs a row above and Down a row below: with 4 rows and row 3 selected, Up is
            // enabled and Down is not.
            if (_dataGridView1.SelectedCells.Count > 0)
            {
                int nRowIndex = _dataGridView1.SelectedCells[0].OwningRow.Index;
                int nRowCount = _dataGridView1.RowCount;
                _btuUp.Enabled = (nRowIndex > 0);
                _btuDown.Enabled = (nRowIndex < nRowCount - 1);
                _btuDelete.Enabled = true;
                _btuInster.Enabled = true;
            }
            else
            {
                _btuDelete.Enabled = false;
                _btuInster.Enabled = false;
                _btuDown.Enabled = false;
                _btuUp.Enabled = false;
            }
        }

        private void TxtKeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters such as Backspace pass; other keys must be digits of the current
            // mode, with a–f and A–F added in hex mode.
            if (char.IsControl(e.KeyChar))
            {
                return;
            }
            if (!IsHexDigit(e.KeyChar))
            {
                e.Handled = true; // 阻止输入
            }
        }

        /// <summary>
        /// Tests only the single typed character with IsValidText; length and range are enforced
        /// afterwards by TxtTextChanged.
        /// </summary>
        private void ElseTxtKeyPress(object sender, KeyPressEventArgs e)
        {
            if (char.IsControl(e.KeyChar))
            {
                return;
            }
            TextBox tb = sender as TextBox;
            if (!IsValidText(tb, e.KeyChar.ToString()))
            {
                e.Handled = true; // 阻止输入
            }
        }

        /// <summary>
        /// Accepts 0–9 and, only while the caption is the STR_36073 text, a–f and A–F; any other
        /// caption is treated like decimal.
        /// </summary>
        bool IsHexDigit(char c)
        {

            if (slaveRegisterAddrColumn.HeaderText == Languange.GetString("STR_36073", "PLCWinForm", "STR")) //"Hex(十六进制)"
            {
                return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F');
            }
            else if (slaveRegisterAddrColumn.HeaderText == Languange.GetString("STR_36074", "PLCWinForm", "STR"))
            {
                return c >= '0' && c <= '9';
            }
            else
            {
                return c >= '0' && c <= '9';
            }
        }

        /// <summary>
        /// Validates the slave ID as 0–255 and switches the row's function cell between the
        /// four-item list for ID 0 and the full list otherwise.
        /// </summary>
        private bool CheckSlaveID(DataGridViewCellValidatingEventArgs updateCellEven)
        {
            // An out-of-range ID marks the cell red and returns before the function cell is
            // touched; the value still commits.
            if (_dataGridView1.Columns[updateCellEven.ColumnIndex].Name == "slaveIDColumn")
            {
                if (!int.TryParse(updateCellEven.FormattedValue.ToString(), out int nSlaveId) || (nSlaveId > 255 || nSlaveId < 0))
                {
                    //| 36024 | STR_ID_36024 | 从站ID必须为整数且范围为0~255 |
                    MessageBox.Show(Languange.GetString("MSG_36024", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                    _dataGridView1.InvalidateCell(_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex]);
                    return false;
                }
            }
            _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
            //对应的功能码处理
            if (updateCellEven.FormattedValue.ToString() == "0")
            {
                // Entering 0 gives the row the four-item cell, as LoadFormData does for stored ID
                // 0 rows.
                DataGridViewComboBoxCell cell = new DataGridViewComboBoxCell { DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing };
                cell.Items.AddRange(
                    Languange.GetString("STR_36069", "PLCWinForm", "STR"),    //写线圈状态（0x05）
                    Languange.GetString("STR_36070", "PLCWinForm", "STR"),    //写单个保存寄存器（0x06）
                    Languange.GetString("STR_36071", "PLCWinForm", "STR"),    //写多个线圈状态（0x0F）
                    Languange.GetString("STR_36072", "PLCWinForm", "STR")     //写多个保持寄存器（0x10）
                    );
                if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells[6].Value.ToString().Contains(Languange.GetString("XML_36000", "PLCWinForm", "XML")))//STR_PLC_PRG_XML
                {
                    cell.Value = Languange.GetString("STR_36072", "PLCWinForm", "STR");       //写多个保持寄存器（0x10）
                }
                else if (!string.IsNullOrEmpty(_dataGridView1.Rows[updateCellEven.RowIndex].Cells[6].Value.ToString()))
                {
                    cell.Value = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[6].Value;
                }
                _dataGridView1.Rows[updateCellEven.RowIndex].Cells[6] = cell;
                if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells.Count > _dataGridView1.ColumnCount) _dataGridView1.Rows[updateCellEven.RowIndex].Cells.RemoveAt(7);
            }
            else
            {
                // During validation column 2 still holds the old value, so this spots a change
                // away from 0 and puts back a full eight-item cell keeping the current function
                // text.
                if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells[2].Value.ToString() == "0" && updateCellEven.FormattedValue.ToString() != "0")
                {
                    DataGridViewComboBoxCell cell = new DataGridViewComboBoxCell { DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing };
                    cell.Items.AddRange(
                        Languange.GetString("STR_36065", "PLCWinForm", "STR"),    //读线圈状态（0x01）
                        Languange.GetString("STR_36066", "PLCWinForm", "STR"),    //读离散量输入状态（0x02）
                        Languange.GetString("STR_36067", "PLCWinForm", "STR"),    //读保存寄存器（0x03）
                        Languange.GetString("STR_36068", "PLCWinForm", "STR"),    //读输入寄存器（0x04）
                        Languange.GetString("STR_36069", "PLCWinForm", "STR"),    //写线圈状态（0x05）
                        Languange.GetString("STR_36070", "PLCWinForm", "STR"),    //写单个保存寄存器（0x06）
                        Languange.GetString("STR_36071", "PLCWinForm", "STR"),    //写多个线圈状态（0x0F）
                        Languange.GetString("STR_36072", "PLCWinForm", "STR")     //写多个保持寄存器（0x10）
                        );
                    cell.Value = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[6].Value;
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[6] = cell;
                    if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells.Count > _dataGridView1.ColumnCount) _dataGridView1.Rows[updateCellEven.RowIndex].Cells.RemoveAt(7);
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts 0 to 32767; anything else shows a message and marks the cell red, but the value
        /// still commits.
        /// </summary>
        private bool CheckCycleLength(DataGridViewCellValidatingEventArgs updateCellEven)
        {
            if (_dataGridView1.Columns[updateCellEven.ColumnIndex].Name == "cycleLengthColumn")
            {

                if (!int.TryParse(updateCellEven.FormattedValue.ToString(), out int nCycleLength) || (nCycleLength > 32767 || nCycleLength < 0))
                {
                    //| 36025 | STR_ID_36025 | 操作周期必须为整数且范围为0~32767                               |
                    MessageBox.Show(Languange.GetString("MSG_36025", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                    _dataGridView1.InvalidateCell(_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex]);
                    return false;
                }
            }
            _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
            return true;
        }

        /// <summary>
        /// Accepts 0 to 15, with the same red marking on failure.
        /// </summary>
        private bool CheckRetranNum(DataGridViewCellValidatingEventArgs updateCellEven)
        {
            if (_dataGridView1.Columns[updateCellEven.ColumnIndex].Name == "retranNumColumn")
            {
                if (!int.TryParse(updateCellEven.FormattedValue.ToString(), out int nRetranNum) || (nRetranNum > 15 || nRetranNum < 0))
                {
                    //| 36026 | STR_ID_36026 | 重传测试次数必须为整数且范围为0~15                              |
                    MessageBox.Show(Languange.GetString("MSG_36026", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                    _dataGridView1.InvalidateCell(_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex]);
                    return false;
                }
            }
            _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
            return true;
        }

        /// <summary>
        /// Parses the address in the caption's mode: in hex "FFFF" is 65535 and passes while
        /// "10000" is 65536 and fails; in decimal 65536 fails. Text that hex-parses to a negative
        /// int, such as "FFFFFFFF", fails the lower bound.
        /// </summary>
        private bool CheckSlaveRigisterAddr(DataGridViewCellValidatingEventArgs updateCellEven)
        {
            int nSlaveRigisterAddr = 0;
            if (_dataGridView1.Columns[updateCellEven.ColumnIndex].Name == "slaveRegisterAddrColumn")
            {
                if (
                    (slaveRegisterAddrColumn.HeaderText == Languange.GetString("STR_36074", "PLCWinForm", "STR") &&
                     !int.TryParse(updateCellEven.FormattedValue.ToString(), out nSlaveRigisterAddr)) ||
                    (slaveRegisterAddrColumn.HeaderText != Languange.GetString("STR_36074", "PLCWinForm", "STR") &&
                     !int.TryParse(updateCellEven.FormattedValue.ToString(), NumberStyles.HexNumber, null, out nSlaveRigisterAddr))
                    || (nSlaveRigisterAddr > 65535 || nSlaveRigisterAddr < 0))
                {
                    //| 36027 | STR_ID_36027 | 从站寄存器地址必须为整数且范围为0~65535                        |
                    MessageBox.Show(Languange.GetString("MSG_36027", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                    _dataGridView1.InvalidateCell(_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex]);
                    return false;
                }
            }
            _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
            return true;
        }

        /// <summary>
        /// Checks a new trigger condition against the row's trigger mode, the completion flag and
        /// the PLC variables, offering to create an unknown variable. Names are written back
        /// through BeginInvoke because the grid commits the edited text after this validation runs.
        /// </summary>
        private bool CheckTriggerConditon(DataGridViewCellValidatingEventArgs updateCellEven)
        {
            if (_dataGridView1.Columns[updateCellEven.ColumnIndex].Name == "triggerConditionColunm")
            {
                // The trigger mode is two columns left: a cyclic row may leave the condition
                // empty.
                if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 2].Value.ToString() == Languange.GetString("STR_36061", "PLCWinForm", "STR")  //STR_ETHERNET_CIRCLE 周期触发
                    && updateCellEven.FormattedValue.ToString() == string.Empty)
                {
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
                    return true;
                }
                else if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 2].Value.ToString() == Languange.GetString("STR_36062", "PLCWinForm", "STR")//STR_ETHERNET_EDGE 边沿触发
                    && updateCellEven.FormattedValue.ToString() == string.Empty)
                {
                    // An edge row needs a condition; empty text is refused with a message.
                    MessageBox.Show(Languange.GetString("MSG_36028", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                    return false;
                }
                else if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Value.ToString() == updateCellEven.FormattedValue.ToString()
                    && updateCellEven.FormattedValue.ToString() != string.Empty)
                {
                    return false;
                }
                else if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 6].Value == null)
                {
                    // The completion flag, six columns right, is made non-null so it can be
                    // compared.
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 6].Value = string.Empty;
                }
                else if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 6].Value.ToString() == updateCellEven.FormattedValue.ToString()
                    && updateCellEven.FormattedValue.ToString() != string.Empty)
                {
                    // The condition may not name the same variable as the completion flag.
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                    MessageBox.Show(Languange.GetString("MSG_36020", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
                string sErrMsg = string.Empty;
                PlcBridge.ManageWrapper.CVarDataMgr_isValidVarName(updateCellEven.FormattedValue.ToString(), ref sErrMsg);
                if (updateCellEven.FormattedValue.ToString().Length != 0)
                {
                    string sVarName = updateCellEven.FormattedValue.ToString();
                    bool bInput = true;//true,输入变量；false,输出变量
                    List<string> vType = new List<string>();//顺序为变量类型，变量系统类型
                    int nSizeBits = 0;
                    // The lookup passes 0 as its last argument, as ChechDataGridView does for this
                    // column.
                    int ret = PlcBridge.ManageWrapper.getVarInfoByName(ref sVarName, ref bInput, ref vType, ref nSizeBits, 0);
                    if (ret < 0)
                    {
                        string newVarName = string.Empty;
                        string sPouName = string.Empty;
                        // An unknown name may be qualified: the text before the first dot must
                        // name a global POU, and the rest is the variable.
                        if (sVarName.IndexOf('.') > 0)
                        {
                            sPouName = sVarName.Substring(0, sVarName.IndexOf('.'));
                            if (PlcBridge.ManageWrapper.CVarDataMgr_isGlobalPou(sPouName) < 0)
                            {
                                MessageBox.Show(Languange.GetString("MSG_36029", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                                _dataGridView1.BeginInvoke(new Action(() =>
                                {
                                    _dataGridView1.CurrentCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex];
                                }));
                                return false;
                            }

                            // Example: "A..c" keeps "A" and leaves ".c", which the leading-dot
                            // test below refuses; "A.b.c" leaves "b.c" for
                            // CVarDataMgr_isValidVarName.
                            sVarName = sVarName.Substring(sVarName.IndexOf('.') + 1);

                        }
                        else
                        {
                            // Unqualified names go to the default global POU the bridge returns.
                            PlcBridge.ManageWrapper.CVarDataMgr_getDefGlobalPou(ref sPouName);

                        }

                        if (sVarName.IndexOf('.') == 0 ||
                             PlcBridge.ManageWrapper.CVarDataMgr_isValidVarName(sVarName, ref sErrMsg) < 0)
                        {
                            MessageBox.Show(Languange.GetString("MSG_36029", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                            _dataGridView1.BeginInvoke(new Action(() =>
                            {
                                _dataGridView1.CurrentCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex];
                            }));
                            return false;
                        }

                        string sDefVarType = string.Empty;
                        string sVarType = "BOOL";
                        newVarName = sPouName + "." + sVarName;

                        // The creation dialog is offered BOOL only; it may change sPouName, which
                        // is why the full name is rebuilt after it.
                        int result = PlcBridge.ManageWrapper.showCVarAutoCreateDlg(IntPtr.Zero, newVarName, ref sDefVarType, ref sPouName, ref sVarType, false, false);
                        if (result < 0)
                        {
                            MessageBox.Show(Languange.GetString("MSG_36029", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;

                            return false;
                        }
                        newVarName = sPouName + "." + sVarName;
                        // Posted so the write lands after the grid commits the typed text, which
                        // would otherwise replace it.
                        _dataGridView1.BeginInvoke(new Action(() =>
                        {
                            _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Value = newVarName;
                        }));
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
                        return true;
                    }
                    else if (bInput && vType.Count > 0 && vType[0] != "BOOL")
                    {
                        // A known input variable must be BOOL.
                        MessageBox.Show(Languange.GetString("MSG_36029", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                        return false;
                    }
                    else if ((!bInput && vType.Count > 1 && vType[1] != "BIT") || (!bInput && vType.Count <= 1))
                    {
                        // A known output must report BIT as its second type.
                        MessageBox.Show(Languange.GetString("MSG_36029", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                        return false;
                    }
                    // The name as returned by the lookup replaces the typed text once the commit
                    // is done.
                    _dataGridView1.BeginInvoke(new Action(() =>
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Value = sVarName;
                    }));
                    // Compared with the completion flag again after lookup, since the returned
                    // name may differ from the typed text.
                    if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 6].Value.ToString() == sVarName
                    && updateCellEven.FormattedValue.ToString() != string.Empty)//mapAddrColunm
                    {
                        MessageBox.Show(Languange.GetString("MSG_36020", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                        _dataGridView1.BeginInvoke(new Action(() =>
                        {
                            _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Value = sVarName;
                        }));
                        return false;

                    }

                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
                    // Posts a self-assignment of the completion cell's value once the edit
                    // settles.
                    _dataGridView1.BeginInvoke(new Action(() =>
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 6].Value = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 6].Value;
                    }));
                    return true;
                }
                else
                {

                    // Empty text reaches here only when the mode cell matches neither trigger
                    // text; it is refused and marked red.
                    if (updateCellEven.FormattedValue.ToString() == _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 6].Value.ToString()
                     || updateCellEven.FormattedValue.ToString() == string.Empty)
                    {
                        MessageBox.Show(Languange.GetString("MSG_36030", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    else
                    {
                        MessageBox.Show(Languange.GetString("MSG_36010", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                    _dataGridView1.InvalidateCell(_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex]);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Checks a new map address: looks the variable up, offers to create it with the types the
        /// row's function allows, then checks its type, its size against the count and the count's
        /// range. Each failure shows a message and marks a cell red.
        /// </summary>
        private bool CheckMapAddr(DataGridViewCellValidatingEventArgs updateCellEven)
        {
            // An empty map address is always refused.
            if (updateCellEven.FormattedValue.ToString() == string.Empty)
            {
                MessageBox.Show(Languange.GetString("MSG_36031", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                return false;
            }
            int nRowIndex = updateCellEven.RowIndex;
            int nColumnIndex = updateCellEven.ColumnIndex;
            List<string> vartypes = new List<string>() { "BOOL", "BYTE", "WORD", "DWORD", "LWORD", "SINT", "USINT", "INT", "UINT", "DINT", "UDINT", "LINT", "TIME", "TIME_OF_DAY", "DATE", "DATE_AND_TIME", "LTIME", "REAL", "LREAL" };
            bool isRegister = false;
            string typeResource;
            // typeResource picks the message for type failures: MSG_36050 for register rows and
            // MSG_36044 for coil rows.
            int nIndex = GetSelectedComboBoxIndex(_dataGridView1.Rows[nRowIndex].Cells[nColumnIndex - 3] as DataGridViewComboBoxCell);
            if (nIndex == 2 || nIndex == 3 || nIndex == 5 || nIndex == 7)
            {
                vartypes.RemoveAll(item => item == "BOOL");
                vartypes.RemoveAll(item => item == "BYTE");
                vartypes.Add("REAL");
                isRegister = true;
                typeResource = "MSG_36050";//REAL寄存器 REAL类型
            }
            else
            {
                vartypes.RemoveAll(item => item == "REAL");
                vartypes.RemoveAll(item => item == "LREAL");
                isRegister = false;
                typeResource = "MSG_36044";//bool类型
            }
            if (updateCellEven.FormattedValue.ToString().Length != 0)
            {
                string sVarName = updateCellEven.FormattedValue.ToString();

                bool bInput = true;//true,输入变量；false,输出变量
                List<string> vType = new List<string>();//顺序为变量类型，变量系统类型
                int nSizeBits = 0;
                // The lookup passes 1 as its last argument, as the other map checks do.
                int ret = PlcBridge.ManageWrapper.getVarInfoByName(ref sVarName, ref bInput, ref vType, ref nSizeBits, 1);
                string sErrMsg = string.Empty;
                if (ret < 0)
                {
                    string newVarName = string.Empty;
                    string sPouName = string.Empty;
                    // Qualified names are split at the first dot as in CheckTriggerConditon; an
                    // unknown POU is refused.
                    if (sVarName.IndexOf('.') > 0)
                    {
                        sPouName = sVarName.Substring(0, sVarName.IndexOf('.'));
                        if (PlcBridge.ManageWrapper.CVarDataMgr_isGlobalPou(sPouName) < 0)
                        {
                            MessageBox.Show(Languange.GetString(typeResource, "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                            _dataGridView1.BeginInvoke(new Action(() =>
                            {
                                _dataGridView1.CurrentCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex];
                            }));
                            return false;
                        }

                        sVarName = sVarName.Substring(sVarName.IndexOf('.') + 1);

                    }
                    else
                    {
                        PlcBridge.ManageWrapper.CVarDataMgr_getDefGlobalPou(ref sPouName);
                    }

                    if (sVarName.IndexOf('.') == 0 ||
                         PlcBridge.ManageWrapper.CVarDataMgr_isValidVarName(sVarName, ref sErrMsg) < 0)
                    {
                        MessageBox.Show(Languange.GetString(typeResource, "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                        _dataGridView1.BeginInvoke(new Action(() =>
                        {
                            _dataGridView1.CurrentCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex];
                        }));
                        return false;
                    }

                    string sDefVarType = string.Empty;
                    string sVarType = string.Empty;
                    // The creation dialog gets the allowed types as one comma-joined string, and
                    // register rows also leave out BYTE, SINT and USINT: a coil row sends
                    // "BOOL,BYTE,WORD,…", a register row starts "WORD,DWORD,LWORD,INT,", and every
                    // entry ends with a comma, the last included.
                    foreach (string item in vartypes)
                    {
                        if (!isRegister || (isRegister && item != "BYTE" && item != "SINT" && item != "USINT"))
                        {
                            sVarType += item + ",";
                        }
                    }
                    newVarName = sPouName + "." + sVarName;

                    // The dialog may change sPouName, so the full name is rebuilt from it
                    // afterwards.
                    int result = PlcBridge.ManageWrapper.showCVarAutoCreateDlg(IntPtr.Zero, newVarName, ref sDefVarType, ref sPouName, ref sVarType, true, false);
                    if (result < 0)
                    {
                        vType.Add(string.Empty);
                        MessageBox.Show(Languange.GetString(typeResource, "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;

                        return false;
                    }
                    newVarName = sPouName + "." + sVarName;
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
                    // Posted so the full name lands after the grid commits the typed text.
                    _dataGridView1.BeginInvoke(new Action(() =>
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Value = newVarName;
                    }));
                    // The new variable is looked up again to get its types and nSizeBits for the
                    // checks that follow; its full name is the one a later write puts in the cell.
                    if (PlcBridge.ManageWrapper.getVarInfoByName(ref newVarName, ref bInput, ref vType, ref nSizeBits, 1) < 0)
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                        return false;
                    }
                    sVarName = newVarName;
                }
                // Type rule: an input whose first type is in the list passes, and any variable
                // with a non-empty second type passes in coil rows or, in register rows, when that
                // type is not BIT.
                bool isTypeValid = false;
                foreach (string item in vartypes)
                {
                    if (bInput && vType.Count > 0 && item == vType[0])
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
                        isTypeValid = true;
                        break;
                    }
                }
                if (vType.Count > 1 && vType[1] != string.Empty)
                {
                    if ((!isRegister) || (isRegister && vType[1] != "BIT"))
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
                        isTypeValid = true;
                        _dataGridView1.BeginInvoke(new Action(() =>
                        {
                            _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Value = sVarName;
                        }));
                    }
                }
                if (!isTypeValid)
                {
                    MessageBox.Show(Languange.GetString(typeResource, "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                    return false;
                }
                int nOperNum = 0;
                // A count that does not parse is refused here, with focus posted to the count
                // cell.
                if (!int.TryParse(_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 1].Value.ToString(), out nOperNum))
                {
                    MessageBox.Show(Languange.GetString("MSG_36018", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 1].Style.ForeColor = Color.Red;
                    _dataGridView1.BeginInvoke(new Action(() =>
                    {
                        _dataGridView1.CurrentCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 1];
                    }));
                    return false;
                }
                int totalNum = 0;
                if (isRegister)
                {
                    totalNum = nOperNum * 16;
                }
                else
                {
                    totalNum = nOperNum;
                }
                // Example: a register row with count 3 needs 48 bits, so a variable reported at 32
                // is refused with MSG_36019.
                if (totalNum > nSizeBits)
                {
                    MessageBox.Show(Languange.GetString("MSG_36019", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                    return false;
                }
                _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
                // The map cell is accepted, and the result is CheckMapOperNum's verdict on the
                // count, which colors the count cell.
                return CheckMapOperNum(_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex]);
            }
            MessageBox.Show(Languange.GetString("MSG_36010", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
            _dataGridView1.InvalidateCell(_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex]);
            return false;
        }

        /// <summary>
        /// The per-function count limits of the count cell left of the map cell; an out-of-range
        /// count is marked red, a good one black.
        /// </summary>
        private bool CheckMapOperNum(DataGridViewCell mapCell)
        {
            // The function text is three columns left of the map cell and the count one column
            // left; an empty or non-numeric count fails every known function.
            int nNum = -1;
            if (_dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 3].Value.ToString() == Languange.GetString("STR_36065", "PLCWinForm", "STR")  //读线圈状态（0x01）
                || _dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 3].Value.ToString() == Languange.GetString("STR_36066", "PLCWinForm", "STR"))//读离散量输入状态（0x02）
            {
                if (!int.TryParse(_dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 1].Value.ToString(), out nNum) || nNum > 2000 || nNum < 1)
                {
                    _dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 1].Style.ForeColor = Color.Red;
                    return false;
                }
            }
            else if (_dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 3].Value.ToString() == Languange.GetString("STR_36071", "PLCWinForm", "STR"))   //写多个线圈状态（0x0F）
            {
                if (!int.TryParse(_dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 1].Value.ToString(), out nNum) || nNum > 1968 || nNum < 1)
                {
                    _dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 1].Style.ForeColor = Color.Red;
                    return false;
                }
            }
            else if (_dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 3].Value.ToString() == Languange.GetString("STR_36067", "PLCWinForm", "STR")       //读保存寄存器（0x03）
                || _dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 3].Value.ToString() == Languange.GetString("STR_36068", "PLCWinForm", "STR"))   //读输入寄存器（0x04）
            {
                if (!int.TryParse(_dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 1].Value.ToString(), out nNum) || nNum > 125 || nNum < 1)
                {
                    _dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 1].Style.ForeColor = Color.Red;
                    return false;
                }
            }
            else if (_dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 3].Value.ToString() == Languange.GetString("STR_36072", "PLCWinForm", "STR"))   //写多个保持寄存器（0x10）
            {
                if (!int.TryParse(_dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 1].Value.ToString(), out nNum) || nNum > 123 || nNum < 1)
                {
                    _dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 1].Style.ForeColor = Color.Red;
                    return false;
                }
            }
            else if (_dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 3].Value.ToString() == Languange.GetString("STR_36069", "PLCWinForm", "STR")   //写线圈状态（0x05）
                || _dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 3].Value.ToString() == Languange.GetString("STR_36070", "PLCWinForm", "STR")) //写单个保存寄存器（0x06）
            {
                if (!int.TryParse(_dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 1].Value.ToString(), out nNum) || nNum != 1)
                {
                    _dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 1].Style.ForeColor = Color.Red;
                    return false;
                }
            }
            // A function text matching none of the eight leaves the count black and passes.
            _dataGridView1.Rows[mapCell.RowIndex].Cells[mapCell.ColumnIndex - 1].Style.ForeColor = Color.Black;
            return true;
        }

        /// <summary>
        /// Mirrors CheckTriggerConditon for the completion flag, which may be empty in any trigger
        /// mode; the trigger condition it must differ from is six columns left.
        /// </summary>
        private bool CheckCompletionMark(DataGridViewCellValidatingEventArgs updateCellEven)
        {
            if (updateCellEven.FormattedValue.ToString() == string.Empty)
            {
                _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
                return true;
            }
            // A null trigger condition is made an empty string for the comparisons.
            if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 6].Value == null)
            {
                _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 6].Value = string.Empty;
            }
            else if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 6].Value.ToString() == updateCellEven.FormattedValue.ToString()
                    && updateCellEven.FormattedValue.ToString() != string.Empty)
            {
                MessageBox.Show(Languange.GetString("MSG_36020", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                return false;
            }
            string sErrMsg = string.Empty;
            PlcBridge.ManageWrapper.CVarDataMgr_isValidVarName(updateCellEven.FormattedValue.ToString(), ref sErrMsg);
            if (updateCellEven.FormattedValue.ToString().Length != 0)
            {
                string sVarName = updateCellEven.FormattedValue.ToString();
                bool bInput = true;//true,输入变量；false,输出变量
                List<string> vType = new List<string>();//顺序为变量类型，变量系统类型
                int nSizeBits = 0;
                // Unknown names go through the same POU split, name validation and BOOL creation
                // dialog as the trigger condition, with MSG_36035 as the message.
                int ret = PlcBridge.ManageWrapper.getVarInfoByName(ref sVarName, ref bInput, ref vType, ref nSizeBits, 0);
                if (ret < 0)
                {
                    string newVarName = string.Empty;
                    string sPouName = string.Empty;
                    if (sVarName.IndexOf('.') > 0)
                    {
                        sPouName = sVarName.Substring(0, sVarName.IndexOf('.'));
                        if (PlcBridge.ManageWrapper.CVarDataMgr_isGlobalPou(sPouName) < 0)
                        {
                            MessageBox.Show(Languange.GetString("MSG_36035", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                            _dataGridView1.BeginInvoke(new Action(() =>
                            {
                                _dataGridView1.CurrentCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex];
                            }));
                            return false;
                        }

                        sVarName = sVarName.Substring(sVarName.IndexOf('.') + 1);

                    }
                    else
                    {
                        PlcBridge.ManageWrapper.CVarDataMgr_getDefGlobalPou(ref sPouName);
                    }

                    if (sVarName.IndexOf('.') == 0 ||
                         PlcBridge.ManageWrapper.CVarDataMgr_isValidVarName(sVarName, ref sErrMsg) < 0)
                    {
                        MessageBox.Show(Languange.GetString("MSG_36035", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                        _dataGridView1.BeginInvoke(new Action(() =>
                        {
                            _dataGridView1.CurrentCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex];
                        }));
                        return false;
                    }

                    string sDefVarType = string.Empty;
                    string sVarType = "BOOL";
                    newVarName = sPouName + "." + sVarName;

                    int result = PlcBridge.ManageWrapper.showCVarAutoCreateDlg(IntPtr.Zero, newVarName, ref sDefVarType, ref sPouName, ref sVarType, false, false);
                    if (result < 0)
                    {
                        MessageBox.Show(Languange.GetString("MSG_36035", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;

                        return false;
                    }
                    newVarName = sPouName + "." + sVarName;
                    _dataGridView1.BeginInvoke(new Action(() =>
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Value = newVarName;
                    }));
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
                    return true;
                }
                else if (bInput && vType.Count > 0 && vType[0] != "BOOL")
                {
                    MessageBox.Show(Languange.GetString("MSG_36035", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                    return false;
                }
                else if ((!bInput && vType.Count > 1 && vType[1] != "BIT") || (!bInput && vType.Count <= 1))
                {
                    MessageBox.Show(Languange.GetString("MSG_36035", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                    return false;
                }
                // The returned name is posted back and then compared with the trigger condition.
                _dataGridView1.BeginInvoke(new Action(() =>
                {
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Value = sVarName;
                }));
                if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 6].Value.ToString() == sVarName
                    && updateCellEven.FormattedValue.ToString() != string.Empty)
                {
                    MessageBox.Show(Languange.GetString("MSG_36020", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                    _dataGridView1.BeginInvoke(new Action(() =>
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Value = sVarName;
                    }));
                    return false;

                }

                _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
                // Posts a self-assignment of the trigger condition's value, as
                // CheckTriggerConditon does for this column.
                _dataGridView1.BeginInvoke(new Action(() =>
                {
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 6].Value = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 6].Value;
                }));
                return true;
            }
            else
            {
                MessageBox.Show(Languange.GetString("MSG_36010", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                _dataGridView1.InvalidateCell(_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex]);
                return false;
            }
        }

        /// <summary>
        /// Rechecks a row's count and map variable against a newly chosen function. Unlike the
        /// other checkers it collects every message into one box and moves focus to the last
        /// failing cell; the new function text commits either way.
        /// </summary>
        private bool CheckFunCode(DataGridViewCellValidatingEventArgs updateCellEven)
        {
            int nCount = 0;
            DataGridViewCell selectCell = null;
            string errorString = string.Empty;
            if (_dataGridView1.Columns[updateCellEven.ColumnIndex].Name == "funCodeColumn")
            {
                // The text checked is the new one from the editor; the function cell itself still
                // holds the old value during validation.
                string functionCode = updateCellEven.FormattedValue.ToString();
                List<string> vartypes = new List<string>() { "BOOL", "BYTE", "WORD", "DWORD", "LWORD", "SINT", "USINT", "INT", "UINT", "DINT", "UDINT", "LINT", "TIME", "TIME_OF_DAY", "DATE", "DATE_AND_TIME", "LTIME", "REAL", "LREAL" };
                bool isRegister = false;

                // 功能码索引
                int nIndex = funCodeColumn.Items.IndexOf(functionCode);
                // The index comes from the column's eight-item list, also for slave 0 rows, whose
                // cell lists only the four write functions.
                if (nIndex == 2 || nIndex == 3 || nIndex == 5 || nIndex == 7)
                {
                    vartypes.Add("REAL");
                    vartypes.RemoveAll(item => item == "BOOL");
                    vartypes.RemoveAll(item => item == "BYTE");
                    isRegister = true;
                }
                else
                {
                    vartypes.RemoveAll(item => item == "REAL");
                    vartypes.RemoveAll(item => item == "LREAL");
                    isRegister = false;
                }
                string sVarName = string.Empty;
                // The map name is read three columns right; a null cell is looked up as an empty
                // name.
                if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 3].Value != null)
                {
                    sVarName = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 3].Value.ToString();
                }

                bool bInput = true;//true,输入变量；false,输出变量
                List<string> vType = new List<string>();//顺序为变量类型，变量系统类型
                int nSizeBits = 0;
                bool isMapVarValid = true;
                // The count cell, two columns right, starts black and is reddened only if the new
                // function's range refuses it.
                _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2].Style.ForeColor = Color.Black;

                // Ranges per function: 1–2000 for STR_36065 and STR_36066, 1–1968 for STR_36071,
                // 1–125 for STR_36067 and STR_36068, 1–123 for STR_36072, exactly 1 for STR_36069
                // and STR_36070. Switching a row with count 10 to STR_36069 reddens the count and
                // adds MSG_36042.
                if (updateCellEven.FormattedValue.ToString() == Languange.GetString("STR_36065", "PLCWinForm", "STR")  //读线圈状态（0x01）
                    || updateCellEven.FormattedValue.ToString() == Languange.GetString("STR_36066", "PLCWinForm", "STR"))//读离散量输入状态（0x02）
                {
                    if (!int.TryParse(_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2].Value.ToString(), out nCount) || nCount > 2000 || nCount < 1)
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2].Style.ForeColor = Color.Red;
                        errorString += Languange.GetString("MSG_36038", "PLCWinForm", "MSG");
                        selectCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2];
                    }
                }
                else if (updateCellEven.FormattedValue.ToString() == Languange.GetString("STR_36071", "PLCWinForm", "STR"))   //写多个线圈状态（0x0F）
                {
                    if (!int.TryParse(_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2].Value.ToString(), out nCount) || nCount > 1968 || nCount < 1)
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2].Style.ForeColor = Color.Red;
                        errorString += Languange.GetString("MSG_36039", "PLCWinForm", "MSG");
                        selectCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2];
                    }
                }
                else if (updateCellEven.FormattedValue.ToString() == Languange.GetString("STR_36067", "PLCWinForm", "STR")//读保存寄存器（0x03）
                    || updateCellEven.FormattedValue.ToString() == Languange.GetString("STR_36068", "PLCWinForm", "STR"))//读输入寄存器（0x04）
                {
                    if (!int.TryParse(_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2].Value.ToString(), out nCount) || nCount > 125 || nCount < 1)
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2].Style.ForeColor = Color.Red;
                        errorString += Languange.GetString("MSG_36040", "PLCWinForm", "MSG");
                        selectCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2];
                    }
                }
                else if (updateCellEven.FormattedValue.ToString() == Languange.GetString("STR_36072", "PLCWinForm", "STR"))   //写多个保持寄存器（0x10）
                {
                    if (!int.TryParse(_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2].Value.ToString(), out nCount) || nCount > 123 || nCount < 1)
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2].Style.ForeColor = Color.Red;
                        errorString += Languange.GetString("MSG_36041", "PLCWinForm", "MSG");
                        selectCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2];
                    }
                }
                else if (updateCellEven.FormattedValue.ToString() == Languange.GetString("STR_36069", "PLCWinForm", "STR")//写线圈状态（0x05）
                    || updateCellEven.FormattedValue.ToString() == Languange.GetString("STR_36070", "PLCWinForm", "STR"))//写单个保存寄存器（0x06）
                {
                    if (!int.TryParse(_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2].Value.ToString(), out nCount) || nCount != 1)
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2].Style.ForeColor = Color.Red;
                        errorString += Languange.GetString("MSG_36042", "PLCWinForm", "MSG");
                        selectCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2];
                    }
                }
                else
                {
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2].Style.ForeColor = Color.Black;
                }
                // A failed lookup marks the map cell red and makes it the focus target.
                int ret = PlcBridge.ManageWrapper.getVarInfoByName(ref sVarName, ref bInput, ref vType, ref nSizeBits, 1);
                if (ret < 0)
                {
                    isMapVarValid = false;
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 3].Style.ForeColor = Color.Red;
                    selectCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 3];
                }
                bool result = false;
                // Same type rule as CheckMapAddr; this loop does not stop at the first match.
                foreach (string item in vartypes)
                {
                    if (bInput && vType.Count > 0 && item == vType[0])
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 3].Style.ForeColor = Color.Black;
                        result = true;
                    }
                }
                if ((!result) && (vType.Count > 1 && vType[1] != string.Empty))
                {
                    if ((!isRegister) || (isRegister && vType[1] != "BIT"))
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 3].Style.ForeColor = Color.Black;
                        result = true;
                    }
                }
                if (!result)
                {
                    isMapVarValid = false;
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 3].Style.ForeColor = Color.Red;
                    selectCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 3];
                }

                int nOperNum = 0;
                // An unparsable count adds MSG_36018 after the range message already added for it.
                if (!int.TryParse(_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2].Value.ToString(), out nOperNum))
                {
                    errorString += Languange.GetString("MSG_36018", "PLCWinForm", "MSG");
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2].Style.ForeColor = Color.Red;
                    selectCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2];
                }

                int totalNum = 0;
                if (isRegister)
                {
                    totalNum = nOperNum * 16;
                }
                else
                {
                    totalNum = nOperNum;
                }
                // This compares against nSizeBits as returned for the mapped variable. Example: 8
                // registers need 128, while 8 coils need 8.
                if (totalNum > nSizeBits)
                {
                    errorString += Languange.GetString("MSG_36019", "PLCWinForm", "MSG");
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 3].Style.ForeColor = Color.Red;
                    selectCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 3];
                }
                // One type message is added for an invalid map variable, chosen by register or
                // coil.
                if (!isMapVarValid)
                {
                    if (isRegister)
                    {
                        errorString += Languange.GetString("MSG_36050", "PLCWinForm", "MSG");
                    }
                    else
                    {
                        errorString += Languange.GetString("MSG_36044", "PLCWinForm", "MSG");
                    }
                }
                // Any failure leaves selectCell set; the last assignment wins, so a map problem
                // takes focus over a count problem. Messages are joined without separators.
                if (selectCell != null)
                {
                    if (errorString != string.Empty)
                    {
                        MessageBox.Show(errorString, Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    // Focus moves after validation ends, because changing CurrentCell inside
                    // CellValidating is a reentrant change the grid refuses.
                    _dataGridView1.BeginInvoke(new Action(() =>
                    {
                        _dataGridView1.CurrentCell = selectCell;
                    }));
                    return false;
                }

                // Success clears red from the function, count and map cells together.
                _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
                _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 2].Style.ForeColor = Color.Black;
                _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 3].Style.ForeColor = Color.Black;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks a new count against the map variable's size and the row's function range. The
        /// function is two columns left and the map address one column right.
        /// </summary>
        private bool CheckOperNum(DataGridViewCellValidatingEventArgs updateCellEven)
        {
            int nOperNum = 0;
            int nRowIndex = updateCellEven.RowIndex;
            int nColumnIndex = updateCellEven.ColumnIndex;
            List<string> vartypes = new List<string>() { "BOOL", "BYTE", "WORD", "DWORD", "LWORD", "SINT", "USINT", "INT", "UINT", "DINT", "UDINT", "LINT", "TIME", "TIME_OF_DAY", "DATE", "DATE_AND_TIME", "LTIME", "REAL", "LREAL" };
            bool isRegister = false;
            string typeResource;
            int nIndex = GetSelectedComboBoxIndex(_dataGridView1.Rows[nRowIndex].Cells[nColumnIndex - 2] as DataGridViewComboBoxCell);
            if (nIndex == 2 || nIndex == 3 || nIndex == 5 || nIndex == 7)
            {
                vartypes.RemoveAll(item => item == "BOOL");
                vartypes.RemoveAll(item => item == "BYTE");
                vartypes.Add("REAL");
                isRegister = true;
                typeResource = "MSG_36050";//REAL寄存器 REAL类型
            }
            else
            {
                vartypes.RemoveAll(item => item == "REAL");
                vartypes.RemoveAll(item => item == "LREAL");
                isRegister = false;
                typeResource = "MSG_36044";//bool类型
            }
            if (updateCellEven.FormattedValue.ToString().Length != 0)
            {
                // The size check uses the current map variable even though only the count changed.
                string sVarName = _dataGridView1.Rows[nRowIndex].Cells[nColumnIndex + 1].Value.ToString();

                bool bInput = true;//true,输入变量；false,输出变量
                List<string> vType = new List<string>();//顺序为变量类型，变量系统类型
                int nSizeBits = 0;
                int ret = PlcBridge.ManageWrapper.getVarInfoByName(ref sVarName, ref bInput, ref vType, ref nSizeBits, 1);
                string sErrMsg = string.Empty;
                // Refused here only when the lookup fails and the name is not even a valid
                // variable name; a valid but unknown name goes on to the size check.
                if (ret < 0 && PlcBridge.ManageWrapper.CVarDataMgr_isValidVarName(sVarName, ref sErrMsg) < 0)
                {
                    MessageBox.Show(Languange.GetString(typeResource, "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 1].Style.ForeColor = Color.Red;
                    _dataGridView1.BeginInvoke(new Action(() =>
                    {
                        _dataGridView1.CurrentCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 1];
                    }));
                    return false;
                }
                int totalNum = 0;
                // Non-numeric text is refused before the range checks; the map cell is the one
                // marked red and focused.
                if (!int.TryParse(updateCellEven.FormattedValue.ToString(), out nOperNum))
                {
                    MessageBox.Show(Languange.GetString("MSG_36018", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 1].Style.ForeColor = Color.Red;
                    _dataGridView1.BeginInvoke(new Action(() =>
                    {
                        _dataGridView1.CurrentCell = _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex + 1];
                    }));
                    return false;
                }
                if (isRegister)
                {
                    totalNum = nOperNum * 16;
                }
                else
                {
                    totalNum = nOperNum;
                }
                // Example: 5 registers need 80 bits, so a map variable reported at 64 refuses the
                // count with MSG_36045 before the function ranges are checked.
                if (totalNum > nSizeBits)
                {
                    MessageBox.Show(Languange.GetString("MSG_36045", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                    return false;
                }
            }
            // The ranges are the same per-function limits as in CheckFunCode, checked against the
            // typed count.
            if (_dataGridView1.Columns[updateCellEven.ColumnIndex].Name == "operNumColumn")                                     //操作点数
            {
                int nCount = 0;
                if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 2].Value.ToString() == Languange.GetString("STR_36065", "PLCWinForm", "STR")   //读线圈状态（0x01）
                    || _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 2].Value.ToString() == Languange.GetString("STR_36066", "PLCWinForm", "STR"))    //读离散量输入状态（0x02）
                {
                    if (!int.TryParse(updateCellEven.FormattedValue.ToString(), out nCount) || nCount > 2000 || nCount < 1)
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                        MessageBox.Show(Languange.GetString("MSG_36038", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                else if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 2].Value.ToString() == Languange.GetString("STR_36071", "PLCWinForm", "STR"))//写多个线圈状态（0x0F）
                {
                    if (!int.TryParse(updateCellEven.FormattedValue.ToString(), out nCount) || nCount > 1968 || nCount < 1)
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                        MessageBox.Show(Languange.GetString("MSG_36039", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                else if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 2].Value.ToString() == Languange.GetString("STR_36067", "PLCWinForm", "STR")  //读保存寄存器（0x03）
                    || _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 2].Value.ToString() == Languange.GetString("STR_36068", "PLCWinForm", "STR")) //读输入寄存器（0x04）
                {
                    if (!int.TryParse(updateCellEven.FormattedValue.ToString(), out nCount) || nCount > 125 || nCount < 1)
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                        MessageBox.Show(Languange.GetString("MSG_36040", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                else if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 2].Value.ToString() == Languange.GetString("STR_36072", "PLCWinForm", "STR"))//写多个保持寄存器（0x10）
                {
                    if (!int.TryParse(updateCellEven.FormattedValue.ToString(), out nCount) || nCount > 123 || nCount < 1)
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                        MessageBox.Show(Languange.GetString("MSG_36041", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                else if (_dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 2].Value.ToString() == Languange.GetString("STR_36069", "PLCWinForm", "STR")   //写线圈状态（0x05）
                    || _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 2].Value.ToString() == Languange.GetString("STR_36070", "PLCWinForm", "STR")) //写单个保存寄存器（0x06）
                {
                    if (!int.TryParse(updateCellEven.FormattedValue.ToString(), out nCount) || nCount != 1)
                    {
                        _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Red;
                        MessageBox.Show(Languange.GetString("MSG_36042", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return false;
                    }
                }
                else
                {
                    // Unknown function text accepts any count and clears red from the count and
                    // function cells.
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
                    _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 2].Style.ForeColor = Color.Black;
                    return true;
                }
                _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex].Style.ForeColor = Color.Black;
                _dataGridView1.Rows[updateCellEven.RowIndex].Cells[updateCellEven.ColumnIndex - 2].Style.ForeColor = Color.Black;
                return true;
            }
            return true;
        }

        /// <summary>
        /// Guards every close that did not come from OK or Cancel, such as Escape or the title bar.
        /// </summary>
        private void EthernetCfgForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Clearing the current cell ends an open edit, so it is validated and committed before
            // _dataChange is read.
            if (_dataGridView1.IsCurrentCellInEditMode)
            {
                _dataGridView1.CurrentCell = null;
            }
            if (!_isBtuClick)
            {
                if (_dataChange)
                {
                    // Confirming discards: DialogResult becomes Cancel and the close goes on.
                    if (MessageBox.Show(Languange.GetString("MSG_36006", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OKCancel, MessageBoxIcon.Information) == DialogResult.OK)
                    {
                        DialogResult = DialogResult.Cancel;
                        return;
                    }

                    // 取消关闭
                    e.Cancel = true;
                    // Declining cancels the close; the form stays open with its edits.
                    _isBtuClick = false;
                }
                else
                {
                    // An unchanged form closes with Cancel as its result.
                    DialogResult = DialogResult.Cancel;
                }
            }
        }

        private void DataGridView1_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
        {
            // A header press clears the current cell and switches to column-header selection; a
            // cell press restores row-header selection, which the row commands also set before
            // selecting a row.
            if (e.RowIndex < 0) // 如果是点击表头
            {
                // 禁止 DataGridView 选中当前单元格
                _dataGridView1.CurrentCell = null;

                // 这样可以保持列的选中状态
                _dataGridView1.SelectionMode = DataGridViewSelectionMode.ColumnHeaderSelect;
            }
            else
            {
                // 允许正常行为
                _dataGridView1.SelectionMode = DataGridViewSelectionMode.RowHeaderSelect;
            }
        }

        private void DataGridView1_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // 点击可见列范围之外时取消所有选中项
            if (e.ColumnIndex < _dataGridView1.FirstDisplayedScrollingColumnIndex ||
                e.ColumnIndex >= _dataGridView1.FirstDisplayedScrollingColumnIndex + _dataGridView1.DisplayedColumnCount(true))
            {
                _dataGridView1.ClearSelection();
            }
        }

        /// <summary>
        /// Inserting at 5, then 9, then 11 into the designer's nine columns gives the order every
        /// index relies on: 0 sequence, 1 name, 2 slave ID, 3 trigger mode, 4 cycle, 5 trigger
        /// condition, 6 function, 7 register address, 8 count, 9 map address, 10 resends, 11
        /// completion flag. Each insert shifts the columns after it, so the call order matters.
        /// </summary>
        private void InitializeCustomColumns()
        {
            // 创建自定义列
            triggerConditonColumn = new ButtonTextBoxColumn();
            completionMarkColumn = new ButtonTextBoxColumn();
            mapAddrColumn = new ButtonTextBoxColumn();
            // 将自定义列插入到指定位置
            _dataGridView1.Columns.Insert(5, triggerConditonColumn);
            // 将自定义列插入到指定位置
            _dataGridView1.Columns.Insert(9, mapAddrColumn);
            // 将自定义列插入到指定位置
            _dataGridView1.Columns.Insert(11, completionMarkColumn);
            //触发条件
            triggerConditonColumn.HeaderText = Languange.GetString("STR_36083", "PLCWinForm", "STR");
            // These names are matched as written in CellValidating and ChechDataGridView; a
            // renamed column would no longer reach its checks.
            triggerConditonColumn.Name = "triggerConditionColunm";//列名不可改
            triggerConditonColumn.Width = 130;
            //映射地址
            mapAddrColumn.HeaderText = Languange.GetString("STR_36084", "PLCWinForm", "STR");
            mapAddrColumn.Name = "mapAddrColunm";//列名不可改
            mapAddrColumn.Width = 130;
            //完成标志
            completionMarkColumn.HeaderText = Languange.GetString("STR_36085", "PLCWinForm", "STR");
            completionMarkColumn.Name = "completionMarkColumn"; //列名不可改
            completionMarkColumn.Width = 130;
        }
        #endregion

        /// <summary>
        /// 释放窗体占用的资源
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Disposing components releases the context menu created with it.
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }

        // 工具栏
        private System.Windows.Forms.ToolStrip _toolStrip1;
        private System.Windows.Forms.ToolStripButton _btuNew;
        private System.Windows.Forms.ToolStripButton _btuInster;
        private System.Windows.Forms.ToolStripButton _btuUp;
        private System.Windows.Forms.ToolStripButton _btuDown;
        private System.Windows.Forms.ToolStripButton _btuDelete;
        private System.Windows.Forms.ToolStripSeparator _toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton _btuClear;

        // 表格
        private System.Windows.Forms.DataGridView _dataGridView1;

        /// <summary>
        /// The export and import buttons are hidden and have no click handler attached.
        /// </summary>
        private System.Windows.Forms.Button _buttonExpotr;
        private System.Windows.Forms.Button _buttonImport;
        private System.Windows.Forms.Button _buttonCancel;
        private System.Windows.Forms.Button _buttonOk;
        /// <summary>
        /// Opened under the register-address header; its first item switches to hex, its second to
        /// decimal.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip _contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem _ToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem _ToolStripMenuItem2;
        private System.Windows.Forms.DataGridViewTextBoxColumn sortNumColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn nameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn slaveIDColumn;
        private System.Windows.Forms.DataGridViewComboBoxColumn tiggerModeColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn cycleLengthColumn;
        /// <summary>
        /// Its eight-item list is the reference for every function-position check, slave-0 rows
        /// included.
        /// </summary>
        private System.Windows.Forms.DataGridViewComboBoxColumn funCodeColumn;
        /// <summary>
        /// Its HeaderText is compared against STR_36073 and STR_36074 throughout to tell hex mode
        /// from decimal mode.
        /// </summary>
        private System.Windows.Forms.DataGridViewTextBoxColumn slaveRegisterAddrColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn operNumColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn retranNumColumn;


        /// <summary>
        /// 初始化窗体组件
        /// </summary>
        private void InitializeComponent()
        {
            this.components  = new System.ComponentModel.Container();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1  = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2  = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3  = new System.Windows.Forms.DataGridViewCellStyle();
            this._toolStrip1 = new System.Windows.Forms.ToolStrip();
            this._btuNew = new System.Windows.Forms.ToolStripButton();
            this._btuInster = new System.Windows.Forms.ToolStripButton();
            this._btuUp = new System.Windows.Forms.ToolStripButton();
            this._btuDown = new System.Windows.Forms.ToolStripButton();
            this._btuDelete = new System.Windows.Forms.ToolStripButton();
            this._toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this._btuClear = new System.Windows.Forms.ToolStripButton();
            this._dataGridView1 = new System.Windows.Forms.DataGridView();
            this.sortNumColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.nameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.slaveIDColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tiggerModeColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.cycleLengthColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.funCodeColumn = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.slaveRegisterAddrColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.operNumColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.retranNumColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this._buttonExpotr = new System.Windows.Forms.Button();
            this._buttonImport = new System.Windows.Forms.Button();
            this._buttonCancel = new System.Windows.Forms.Button();
            this._buttonOk = new System.Windows.Forms.Button();
            this._contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._ToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this._ToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this._toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._dataGridView1)).BeginInit();
            this._contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            //
            // _toolStrip1
            //
            this._toolStrip1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(231)))), ((int)(((byte)(234)))), ((int)(((byte)(242)))));
            this._toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                                    this._btuNew,
                                    this._btuInster,
                                    this._btuUp,
                                    this._btuDown,
                                    this._btuDelete,
                                    this._toolStripSeparator1,
                                    this._btuClear});
            this._toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.Flow;
            this._toolStrip1.Location = new System.Drawing.Point(0, 0);
            this._toolStrip1.Name = "_toolStrip1";
            this._toolStrip1.Size = new System.Drawing.Size(1167, 24);
            this._toolStrip1.TabIndex = 8;
            this._toolStrip1.Text = "toolStrip1";
            //
            // _btuNew
            //
            this._btuNew.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._btuNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._btuNew.Name = "_btuNew";
            this._btuNew.Size = new System.Drawing.Size(36, 21);
            this._btuNew.Text = Languange.GetString("STR_36051", "PLCWinForm", "STR");
            this._btuNew.Click += new System.EventHandler(this.ToolStripButton1Click);
            //
            // _btuInster
            //
            this._btuInster.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._btuInster.Enabled = false;
            this._btuInster.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._btuInster.Name = "_btuInster";
            this._btuInster.Size = new System.Drawing.Size(36, 21);
            this._btuInster.Text = Languange.GetString("STR_36052", "PLCWinForm", "STR");
            this._btuInster.Click += new System.EventHandler(this.BtuInsterClick);
            //
            // _btuUp
            //
            this._btuUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._btuUp.Enabled = false;
            this._btuUp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._btuUp.Name = "_btuUp";
            this._btuUp.Size = new System.Drawing.Size(36, 21);
            this._btuUp.Text = Languange.GetString("STR_36053", "PLCWinForm", "STR");
            this._btuUp.Click += new System.EventHandler(this.BtuUpClick);
            //
            // _btuDown
            //
            this._btuDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._btuDown.Enabled = false;
            this._btuDown.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._btuDown.Name = "_btuDown";
            this._btuDown.Size = new System.Drawing.Size(36, 21);
            this._btuDown.Text = Languange.GetString("STR_36054", "PLCWinForm", "STR");
            this._btuDown.Click += new System.EventHandler(this.BtuDownClick);
            //
            // _btuDelete
            //
            this._btuDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._btuDelete.Enabled = false;
            this._btuDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._btuDelete.Name = "_btuDelete";
            this._btuDelete.Size = new System.Drawing.Size(36, 21);
            this._btuDelete.Text = Languange.GetString("STR_36055", "PLCWinForm", "STR");
            this._btuDelete.Click += new System.EventHandler(this.BtuDeleteClick);
            //
            // _toolStripSeparator1
            //
            this._toolStripSeparator1.Name = "_toolStripSeparator1";
            this._toolStripSeparator1.Size = new System.Drawing.Size(6, 23);
            //
            // _btuClear
            //
            this._btuClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this._btuClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this._btuClear.Name = "_btuClear";
            this._btuClear.Size = new System.Drawing.Size(36, 21);
            this._btuClear.Text = Languange.GetString("STR_36056", "PLCWinForm", "STR");
            this._btuClear.Click += new System.EventHandler(this.BtuClearClick);
            //
            // _dataGridView1
            //
            this._dataGridView1.AllowUserToAddRows = false;
            this._dataGridView1.AllowUserToResizeRows = false;
            this._dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this._dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
                                    this.sortNumColumn,
                                    this.nameColumn,
                                    this.slaveIDColumn,
                                    this.tiggerModeColumn,
                                    this.cycleLengthColumn,
                                    this.funCodeColumn,
                                    this.slaveRegisterAddrColumn,
                                    this.operNumColumn,
                                    this.retranNumColumn});
            this._dataGridView1.GridColor = System.Drawing.SystemColors.ButtonFace;
            this._dataGridView1.Location = new System.Drawing.Point(0, 27);
            this._dataGridView1.Name = "_dataGridView1";
            this._dataGridView1.RowTemplate.Height = 23;
            this._dataGridView1.Size = new System.Drawing.Size(1166, 400);
            this._dataGridView1.TabIndex = 9;
            this._dataGridView1.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.DataGridView1Click);
            this._dataGridView1.CellMouseDown += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.DataGridView1_CellMouseDown);
            this._dataGridView1.MouseClick += new System.Windows.Forms.MouseEventHandler(this.DataGridView1MouseClick);
            //
            // sortNumColumn
            //
            this.sortNumColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("楷体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.sortNumColumn.DefaultCellStyle = dataGridViewCellStyle1;
            this.sortNumColumn.HeaderText = Languange.GetString("STR_36057", "PLCWinForm", "STR"); //序号
            this.sortNumColumn.Name = "sortNumColumn";
            this.sortNumColumn.ReadOnly = true;
            this.sortNumColumn.Width = 60;
            //
            // nameColumn
            //
            this.nameColumn.HeaderText = Languange.GetString("STR_36058", "PLCWinForm", "STR");   //名称
            this.nameColumn.Name = "nameColumn";
            this.nameColumn.Width = 80;
            //
            // slaveIDColumn
            //
            this.slaveIDColumn.HeaderText = Languange.GetString("STR_36059", "PLCWinForm", "STR");    //从站站号
            this.slaveIDColumn.Name = "slaveIDColumn";
            this.slaveIDColumn.Width = 60;
            //
            // tiggerModeColumn
            //
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.tiggerModeColumn.DefaultCellStyle = dataGridViewCellStyle2;
            this.tiggerModeColumn.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.Nothing;
            this.tiggerModeColumn.HeaderText = Languange.GetString("STR_36060", "PLCWinForm", "STR");  //触发模式
            this.tiggerModeColumn.Items.AddRange(new object[] {
                                    Languange.GetString("STR_36061", "PLCWinForm", "STR"),   	//周期触发
                                    Languange.GetString("STR_36062", "PLCWinForm", "STR")  		//边沿触发
                                });
            this.tiggerModeColumn.Name = "tiggerModeColumn";
            this.tiggerModeColumn.Width = 60;
            //
            // cycleLengthColumn
            //
            this.cycleLengthColumn.HeaderText = Languange.GetString("STR_36063", "PLCWinForm", "STR");    //触发周期
            this.cycleLengthColumn.Name = "cycleLengthColumn";
            //
            // funCodeColumn
            //
            this.funCodeColumn.DisplayStyle = System.Windows.Forms.DataGridViewComboBoxDisplayStyle.Nothing;
            this.funCodeColumn.HeaderText = Languange.GetString("STR_36064", "PLCWinForm", "STR");    //功能码
            this.funCodeColumn.Items.AddRange(new object[] {
                                    Languange.GetString("STR_36065", "PLCWinForm", "STR"),    //读线圈状态（0x01）
                                    Languange.GetString("STR_36066", "PLCWinForm", "STR"),    //读离散量输入状态（0x02）
                                    Languange.GetString("STR_36067", "PLCWinForm", "STR"),    //读保存寄存器（0x03）
                                    Languange.GetString("STR_36068", "PLCWinForm", "STR"),    //读输入寄存器（0x04）
                                    Languange.GetString("STR_36069", "PLCWinForm", "STR"),    //写线圈状态（0x05）
                                    Languange.GetString("STR_36070", "PLCWinForm", "STR"),    //写单个保存寄存器（0x06）
                                    Languange.GetString("STR_36071", "PLCWinForm", "STR"),    //写多个线圈状态（0x0F）
                                    Languange.GetString("STR_36072", "PLCWinForm", "STR")     //写多个保持寄存器（0x10）
                                });
            this.funCodeColumn.Name = "funCodeColumn";
            this.funCodeColumn.Width = 110;
            //
            // slaveRegisterAddrColumn
            //
            dataGridViewCellStyle3.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.slaveRegisterAddrColumn.DefaultCellStyle = dataGridViewCellStyle3;
            this.slaveRegisterAddrColumn.HeaderText = Languange.GetString("STR_36073", "PLCWinForm", "STR");    //从站寄存器地址
            this.slaveRegisterAddrColumn.Name = "slaveRegisterAddrColumn";
            this.slaveRegisterAddrColumn.ToolTipText = Languange.GetString("STR_36075", "PLCWinForm", "STR");   //右键菜单切换Hex和Dec
            this.slaveRegisterAddrColumn.Width = 140;
            //
            // operNumColumn
            //
            this.operNumColumn.HeaderText = Languange.GetString("STR_36076", "PLCWinForm", "STR");    //操作点数
            this.operNumColumn.Name = "operNumColumn";
            this.operNumColumn.Width = 60;
            //
            // retranNumColumn
            //
            this.retranNumColumn.HeaderText = Languange.GetString("STR_36077", "PLCWinForm", "STR");    //重传测试次数
            this.retranNumColumn.Name = "retranNumColumn";
            this.retranNumColumn.Width = 60;
            //
            // _buttonExpotr
            //
            this._buttonExpotr.Location = new System.Drawing.Point(126, 445);
            this._buttonExpotr.Name = "_buttonExpotr";
            this._buttonExpotr.Size = new System.Drawing.Size(78, 33);
            this._buttonExpotr.TabIndex = 13;
            this._buttonExpotr.Text = Languange.GetString("STR_36081", "PLCWinForm", "STR");
            this._buttonExpotr.UseVisualStyleBackColor = true;
            this._buttonExpotr.Visible = false;
            //
            // _buttonImport
            //
            this._buttonImport.Location = new System.Drawing.Point(29, 445);
            this._buttonImport.Name = "_buttonImport";
            this._buttonImport.Size = new System.Drawing.Size(77, 33);
            this._buttonImport.TabIndex = 12;
            this._buttonImport.Text = Languange.GetString("STR_36080", "PLCWinForm", "STR");
            this._buttonImport.UseVisualStyleBackColor = true;
            this._buttonImport.Visible = false;
            //
            // _buttonCancel
            //
            this._buttonCancel.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(214)))), ((int)(((byte)(219)))), ((int)(((byte)(233)))));
            this._buttonCancel.Location = new System.Drawing.Point(1053, 445);
            this._buttonCancel.Name = "_buttonCancel";
            this._buttonCancel.Size = new System.Drawing.Size(80, 33);
            this._buttonCancel.TabIndex = 11;
            this._buttonCancel.Text = Languange.GetString("STR_36041", "PLCWinForm", "STR");
            this._buttonCancel.UseVisualStyleBackColor = false;
            this._buttonCancel.Click += new System.EventHandler(this.Button2Click);
            //
            // _buttonOk
            //
            this._buttonOk.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(214)))), ((int)(((byte)(219)))), ((int)(((byte)(233)))));
            this._buttonOk.Location = new System.Drawing.Point(950, 445);
            this._buttonOk.Name = "_buttonOk";
            this._buttonOk.Size = new System.Drawing.Size(78, 33);
            this._buttonOk.TabIndex = 10;
            this._buttonOk.Text = Languange.GetString("STR_36040", "PLCWinForm", "STR");
            this._buttonOk.UseVisualStyleBackColor = false;
            this._buttonOk.Click += new System.EventHandler(this.Button1Click);
            //
            // _contextMenuStrip1
            //
            this._contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                                    this._ToolStripMenuItem1,
                                    this._ToolStripMenuItem2});
            this._contextMenuStrip1.Name = "contextMenuStrip1";
            this._contextMenuStrip1.Size = new System.Drawing.Size(125, 48);
            this._contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.ContextMenuStrip1Opening);
            //
            // _ToolStripMenuItem1
            //
            this._ToolStripMenuItem1.Name = "_ToolStripMenuItem1";
            this._ToolStripMenuItem1.Size = new System.Drawing.Size(124, 22);
            this._ToolStripMenuItem1.Text = Languange.GetString("STR_36078", "PLCWinForm", "STR");
            this._ToolStripMenuItem1.Click += new System.EventHandler(this.ToolStripMenuItem1_Click);
            //
            // _ToolStripMenuItem2
            //
            this._ToolStripMenuItem2.Name = "_ToolStripMenuItem2";
            this._ToolStripMenuItem2.Size = new System.Drawing.Size(124, 22);
            this._ToolStripMenuItem2.Text = Languange.GetString("STR_36079", "PLCWinForm", "STR");
            this._ToolStripMenuItem2.Click += new System.EventHandler(this.ToolStripMenuItem2_Click);
            //
            // EthernetOperCfgForm
            //
            this.AcceptButton = this._buttonOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(231)))), ((int)(((byte)(234)))), ((int)(((byte)(242)))));
            this.ClientSize = new System.Drawing.Size(1167, 497);
            this.Controls.Add(this._buttonExpotr);
            this.Controls.Add(this._buttonImport);
            this.Controls.Add(this._buttonCancel);
            this.Controls.Add(this._buttonOk);
            this.Controls.Add(this._dataGridView1);
            this.Controls.Add(this._toolStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EthernetOperCfgForm";
            this.ShowIcon = false;
            this.Text = Languange.GetString("STR_36082", "PLCWinForm", "STR");
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.EthernetCfgForm_FormClosing);
            this.Click += new System.EventHandler(this.Form_Click);
            this._toolStrip1.ResumeLayout(false);
            this._toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._dataGridView1)).EndInit();
            this._contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
