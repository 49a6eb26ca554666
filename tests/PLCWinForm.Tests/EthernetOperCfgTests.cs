using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using PLCWinForm.Base;
using PLCWinForm.EtherNet_LX6.EhternetOperCfg;
using Xunit;

namespace PLCWinForm.Tests
{
    public class EthernetOperCfgTests : EthernetTestBase
    {
        // Row 1 reads 8 holding registers from 4096 into GVL.gaHolding every 500 ms; row 2
        // broadcasts 16 coils (slave 0) on an edge of GVL.gbEmergency.
        private const string Table = "<EthernetLink Id=\"0\" VarName=\"MB_TCP_MST_0\" Protocol=\"0\" Ip=\"192.168.1.1\" Port=\"502\" Timeout=\"500\"><OperCfg ScaleType=\"{0}\">"
            + "<Oper ID=\"1\" Name=\"readHold\" SlaveID=\"1\" TriggerMode=\"0\" TriggerTime=\"500\" TriggerElemReal=\"\" FunctionCode=\"3\" SlaveAddress=\"4096\" Count=\"8\" MapAddressReal=\"GVL.gaHolding\" ResendSum=\"2\" FinishFlagReal=\"\" />"
            + "<Oper ID=\"2\" Name=\"bcast\" SlaveID=\"0\" TriggerMode=\"1\" TriggerTime=\"0\" TriggerElemReal=\"GVL.gbEmergency\" FunctionCode=\"15\" SlaveAddress=\"10\" Count=\"16\" MapAddressReal=\"GVL.gaCoils\" ResendSum=\"0\" FinishFlagReal=\"GVL_IO.gbSensor\" />"
            + "</OperCfg></EthernetLink>";

        private EthernetOperCfgForm _form;

        private DataGridView Grid;

        private EthernetOperCfgForm Open(string scale = null)
        {
            _form = new EthernetOperCfgForm();
            Grid = Modal.Find<DataGridView>(_form, "_dataGridView1");
            if (scale != null) _form.LoadFormData(string.Format(Table, scale));
            _form.Show();
            Application.DoEvents();
            return _form;
        }

        private void Click(string item) => Modal.Find<ToolStrip>(_form, "_toolStrip1").Items[item].PerformClick();

        private void ClickMenu(string item) =>
            ((ContextMenuStrip)typeof(EthernetOperCfgForm).GetField("_contextMenuStrip1", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(_form)).Items[item].PerformClick();

        private void SelectRow(int row)
        {
            Grid.ClearSelection();
            Grid.Rows[row].Selected = true;
        }

        private void NewRow(int row)
        {
            Click("_btuNew");
            Grid["mapAddrColunm", row].Value = "GVL.gaHolding";
        }

        private List<Oper> Result()
        {
            Grid.Refresh();
            string xml = string.Empty;
            _form.GetFormStructData(ref xml);
            return Xml(xml).GetElementsByTagName("Oper").Cast<XmlElement>().Select(e => new Oper(e)).ToList();
        }

        /// <summary>Types text into the cell (or picks a list item) and leaves it, which checks it.</summary>
        private List<string> Edit(int row, string column, string text, params Action<Form>[] answers) => Modal.Run(() =>
        {
            ClickCell(row, column);
            if (!Grid.IsCurrentCellInEditMode) Grid.BeginEdit(true);
            if (Grid.EditingControl is ComboBox combo)
            {
                combo.SelectedItem = text;
                typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(combo, new object[] { EventArgs.Empty });
            }
            else
            {
                Grid.EditingControl.Text = text;
            }
            Grid.CurrentCell = Grid[0, row];
            Application.DoEvents();
        }, answers);

        /// <summary>Clicks the cell: it alone becomes selected and current, then the grid's CellClick runs.</summary>
        private DataGridViewCell ClickCell(int row, string column)
        {
            DataGridViewCell cell = Grid.Rows[row].Cells[column];
            Grid.ClearSelection();
            Grid.CurrentCell = cell;
            typeof(DataGridView).GetMethod("OnCellClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Grid, new object[] { new DataGridViewCellEventArgs(cell.ColumnIndex, row) });
            return cell;
        }

        /// <summary>Presses the "…" button of a variable cell, as a click on the cell and then on its button does.</summary>
        private List<string> PressButton(int row, string column, params Action<Form>[] answers) => Modal.Run(() =>
        {
            DataGridViewCell cell = ClickCell(row, column);
            var handler = (EventHandler)typeof(EthernetOperCfgForm.ButtonTextBoxCell).GetField("TableButtonClicked", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cell);
            handler(cell, EventArgs.Empty);
            Application.DoEvents();
        }, answers);

        private bool Red(int row, string column) => Grid[column, row].Style.ForeColor == Color.Red;

        private static string Str(string id) => Languange.GetString(id, "PLCWinForm", "STR");

        private class Oper
        {
            public readonly string Name, Slave, Mode, Cycle, Trigger, Code, Addr, Count, Map, Finish;

            public Oper(XmlElement e)
            {
                string A(string n) => e.GetAttribute(n);
                (Name, Slave, Mode, Cycle, Trigger, Code, Addr, Count, Map, Finish) =
                    (A("Name"), A("SlaveID"), A("TriggerMode"), A("TriggerTime"), A("TriggerElemReal"), A("FunctionCode"), A("SlaveAddress"), A("Count"), A("MapAddressReal"), A("FinishFlagReal"));
            }
        }

        // A link's table is loaded into the grid, hex addresses shown as hex, nothing red.
        [Fact]
        public void TableIsLoadedIntoTheGrid()
        {
            Open("0");
            Assert.Equal(Str("STR_36082") + "MB_TCP_MST_0 (192.168.1.1:502)", _form.Text);
            Assert.Equal(2, Grid.RowCount);
            Assert.Equal(new object[] { "readHold", "1", Str("STR_36061"), "500", Str("STR_36067"), "1000", "8", "GVL.gaHolding" },
                new[] { 1, 2, 3, 4, 6, 7, 8, 9 }.Select(c => Grid[c, 0].Value?.ToString()));
            Assert.Equal(new object[] { "0", Str("STR_36062"), "", Str("STR_36071"), "0A", "GVL.gbEmergency", "GVL_IO.gbSensor" },
                new[] { 2, 3, 4, 6, 7, 5, 11 }.Select(c => Grid[c, 1].Value?.ToString()));
            Assert.True(Grid[4, 1].ReadOnly);
            // Slave 0 broadcasts, so its row offers only the four write functions.
            Assert.Equal(4, ((DataGridViewComboBoxCell)Grid[6, 1]).Items.Count);
            Assert.DoesNotContain(Grid.Rows.Cast<DataGridViewRow>().SelectMany(r => r.Cells.Cast<DataGridViewCell>()), c => c.Style.ForeColor == Color.Red);
        }

        // New, Insert, Up, Down, Delete and Clear.
        [Fact]
        public void RowsAreMadeMovedAndRemoved()
        {
            Open();
            NewRow(0);
            NewRow(1);
            Grid[1, 0].Value = "A";
            Grid[1, 1].Value = "B";
            SelectRow(0);
            Click("_btuInster");
            Grid[1, 1].Value = "C";
            Assert.Equal(new[] { "A", "C", "B" }, Result().Select(o => o.Name));
            SelectRow(2);
            Click("_btuUp");
            SelectRow(0);
            Click("_btuDown");
            Assert.Equal(new[] { "B", "A", "C" }, Result().Select(o => o.Name));
            SelectRow(1);
            Click("_btuDelete");
            Assert.Equal(new[] { "B", "C" }, Result().Select(o => o.Name));
            Assert.Equal(new[] { "1", "2" }, Grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value.ToString()));
            Click("_btuClear");
            Assert.Empty(Result());
        }

        // The pickers of the trigger, map and finish cells, the size check of the map
        // variable, and the auto-create of an unknown name.
        [Fact]
        public void VariableCellsUsePickersAndAutoCreate()
        {
            Open();
            NewRow(0);
            Assert.Equal(new[] { "Input Assistant" }, PressButton(0, "triggerConditionColunm", Pick("GVL.gbEmergency")));
            Assert.Equal("GVL.gbEmergency", Grid["triggerConditionColunm", 0].Value);
            Edit(0, "operNumColumn", "8");
            // 8 registers need 128 bits; GVL_IO.gwStatus is one WORD.
            Assert.Equal(new[] { "Input Assistant", Msg("MSG_36019") }, PressButton(0, "mapAddrColunm", Pick("GVL_IO.gwStatus"), Modal.Reply(DialogResult.OK)));
            Assert.True(Red(0, "mapAddrColunm"));
            PressButton(0, "mapAddrColunm", Pick("GVL.gaHolding"));
            Assert.False(Red(0, "mapAddrColunm"));
            Assert.Equal(new[] { "Auto Declare" }, Edit(0, "completionMarkColumn", "bDone", CreateOk));
            Assert.Equal("GVL.bDone", Grid["completionMarkColumn", 0].Value);
            Oper o = Result().Single();
            Assert.Equal(new[] { "GVL.gbEmergency", "GVL.gaHolding", "8", "GVL.bDone" }, new[] { o.Trigger, o.Map, o.Count, o.Finish });
        }

        // The register column switches between Hex and Dec; the value stays the same.
        [Fact]
        public void RegisterAddressesSwitchBetweenHexAndDec()
        {
            Open("1");
            Assert.Equal(new[] { "4096", "10" }, Grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[7].Value.ToString()));
            ClickMenu("_ToolStripMenuItem1");
            Assert.Equal(Str("STR_36073"), Grid.Columns[7].HeaderText);
            Assert.Equal(new[] { "1000", "0A" }, Grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[7].Value.ToString()));
            Assert.Equal(new[] { "4096", "10" }, Result().Select(o => o.Addr));
            ClickMenu("_ToolStripMenuItem2");
            Assert.Equal(new[] { "4096", "10" }, Grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[7].Value.ToString()));
        }

        // OK is refused while a cell is red, and otherwise gives the table's XML.
        [Fact]
        public void OkRefusedWhileACellIsRedElseGivesTheTable()
        {
            Open("1");
            Assert.Equal(new[] { Msg("MSG_36050") }, Edit(0, "mapAddrColunm", "GVL.gbEmergency", Modal.Reply(DialogResult.OK)));
            Assert.Equal(new[] { Msg("MSG_36023") }, Modal.Run(Modal.Find<Button>(_form, "_buttonOk").PerformClick, Modal.Reply(DialogResult.OK)));
            Assert.True(_form.Visible);
            Assert.Same(Grid["mapAddrColunm", 0], Grid.CurrentCell);
            Edit(0, "mapAddrColunm", "GVL.gaInput");
            // A shown (not modal) form is disposed on closing: its table is read as it closes.
            List<Oper> table = null;
            _form.FormClosed += (s, e) => table = Result();
            Assert.Empty(Modal.Run(Modal.Find<Button>(_form, "_buttonOk").PerformClick));
            Assert.Equal(DialogResult.OK, _form.DialogResult);
            Assert.Equal(new[] { "readHold", "1", "0", "500", "", "3", "4096", "8", "GVL.gaInput", "" },
                new[] { table[0].Name, table[0].Slave, table[0].Mode, table[0].Cycle, table[0].Trigger, table[0].Code, table[0].Addr, table[0].Count, table[0].Map, table[0].Finish });
            Assert.Equal(new[] { "bcast", "0", "1", "0", "GVL.gbEmergency", "15", "10", "16", "GVL.gaCoils", "GVL_IO.gbSensor" },
                new[] { table[1].Name, table[1].Slave, table[1].Mode, table[1].Cycle, table[1].Trigger, table[1].Code, table[1].Addr, table[1].Count, table[1].Map, table[1].Finish });
        }

        // Cell checks: a bad value is kept but marked red, with its message. preset gives cell
        // values set before the edit ("column=value;...", STR_ ids stand for their texts).
        [Theory]
        [InlineData("", "mapAddrColunm", "", "MSG_36031")]
        [InlineData("", "mapAddrColunm", "GVL.gbEmergency", "MSG_36050")]
        [InlineData("funCodeColumn=STR_36065", "mapAddrColunm", "Main.rSpeed", "MSG_36044")]
        [InlineData("", "operNumColumn", "0", "MSG_36040")]
        [InlineData("", "triggerConditionColunm", "GVL.gnMode", "MSG_36029")]
        [InlineData("", "triggerConditionColunm", "Nope.bX", "MSG_36029")]
        [InlineData("completionMarkColumn=GVL.gbEmergency", "triggerConditionColunm", "GVL.gbEmergency", "MSG_36020")]
        [InlineData("tiggerModeColumn=STR_36062;triggerConditionColunm=GVL.gbEmergency", "triggerConditionColunm", "", "MSG_36028")]
        [InlineData("", "completionMarkColumn", "Main.nCount", "MSG_36035")]
        public void CellCheckMarksRedWithItsMessage(string preset, string column, string text, string msg)
        {
            Open();
            NewRow(0);
            foreach (string[] kv in preset.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=')))
                Grid[kv[0], 0].Value = kv[1].StartsWith("STR_") ? Str(kv[1]) : kv[1];
            Assert.Equal(new[] { Msg(msg) }, Edit(0, column, text, Modal.Reply(DialogResult.OK)));
            Assert.True(Red(0, column));
        }

        // A new function code re-checks the count against its limit; a map picked afterwards
        // leaves it red.
        [Fact]
        public void FunctionChangeRechecksTheCount()
        {
            Open("1");
            Assert.Equal(new[] { Msg("MSG_36042") }, Edit(0, "funCodeColumn", Str("STR_36070"), Modal.Reply(DialogResult.OK)));
            Assert.True(Red(0, "operNumColumn"));
            PressButton(0, "mapAddrColunm", Pick("GVL.gaHolding"));
            Assert.True(Red(0, "operNumColumn"));
        }

        // One click on a function cell opens it for editing with its value kept (Mono).
        [Fact]
        public void OneClickOpensTheFunctionCellWithItsValue()
        {
            Open();
            Click("_btuNew");
            Assert.Empty(Modal.Run(() => ClickCell(0, "funCodeColumn")));
            Assert.Equal(Str("STR_36067"), Grid["funCodeColumn", 0].Value);
        }

        // A press on the "…" of the current map cell opens the picker (Mono's grid begins
        // editing the current cell on the press, before the cell sees it).
        [Fact]
        public void PressOnTheCurrentCellsButtonOpensThePicker()
        {
            Open();
            Click("_btuNew");
            ClickCell(0, "mapAddrColunm");
            Grid.Refresh();
            Rectangle cell = Grid.GetCellDisplayRectangle(9, 0, false);
            var press = new Point(cell.Right - cell.Width / 8, cell.Y + cell.Height / 2);
            Cursor.Position = Grid.PointToScreen(press);
            Assert.Equal(new[] { "Input Assistant" }, Modal.Run(() => Modal.Mouse(Grid, "OnMouseDown", MouseButtons.Left, press.X, press.Y), Pick("GVL.gaHolding")));
            Assert.Equal("GVL.gaHolding", Grid["mapAddrColunm", 0].Value);
        }

        // The PLC's devices: a new row's D200 and an edge trigger's M0 pass OK; a count past the
        // end of the D area turns red, and a map then picked clears it.
        [Fact]
        public void DefaultDevicesPassAndAPickedMapClearsARedCount()
        {
            Open();
            Click("_btuNew");
            Click("_btuNew");
            Edit(1, "tiggerModeColumn", Str("STR_36062"));
            Edit(1, "mapAddrColunm", "D7999");
            Assert.Equal(new[] { Msg("MSG_36045") }, Edit(1, "operNumColumn", "8", Modal.Reply(DialogResult.OK)));
            Assert.True(Red(1, "operNumColumn"));
            PressButton(1, "mapAddrColunm", Pick("GVL.gaHolding"));
            Assert.False(Red(1, "operNumColumn"));
            List<Oper> table = null;
            _form.FormClosed += (s, e) => table = Result();
            Assert.Empty(Modal.Run(Modal.Find<Button>(_form, "_buttonOk").PerformClick));
            Assert.Equal(new[] { "D200", "", "GVL.gaHolding", "M0", "8" }, new[] { table[0].Map, table[0].Trigger, table[1].Map, table[1].Trigger, table[1].Count });
        }

        // Slave ID 0 is a broadcast: its row offers only the write functions until the ID changes.
        // A function chosen there keeps its kind: 0x0F writes coils, so a BOOL map passes.
        [Fact]
        public void SlaveIdZeroOffersOnlyWriteFunctions()
        {
            Open();
            NewRow(0);
            Grid["funCodeColumn", 0].Value = Str("STR_36072");
            Edit(0, "slaveIDColumn", "0");
            Assert.Equal(4, ((DataGridViewComboBoxCell)Grid["funCodeColumn", 0]).Items.Count);
            Assert.Equal(12, Grid.Rows[0].Cells.Count);
            Grid["mapAddrColunm", 0].Value = "GVL.gaCoils";
            Assert.Empty(Edit(0, "funCodeColumn", Str("STR_36071")));
            Assert.False(Red(0, "mapAddrColunm"));
            Edit(0, "slaveIDColumn", "7");
            Assert.Equal(8, ((DataGridViewComboBoxCell)Grid["funCodeColumn", 0]).Items.Count);
            Assert.Equal(Str("STR_36071"), Grid["funCodeColumn", 0].Value);
        }

        // Key filters of the cell editors; the register column follows Hex or Dec.
        [Theory]
        [InlineData("slaveRegisterAddrColumn", false, 'A', false)]
        [InlineData("slaveRegisterAddrColumn", true, 'A', true)]
        [InlineData("slaveRegisterAddrColumn", true, 'G', false)]
        [InlineData("slaveIDColumn", false, '5', true)]
        [InlineData("slaveIDColumn", false, 'x', false)]
        [InlineData("nameColumn", false, '_', true)]
        [InlineData("nameColumn", false, '-', false)]
        public void CellKeyFilters(string column, bool hex, char key, bool passes)
        {
            Open();
            NewRow(0);
            if (hex) ClickMenu("_ToolStripMenuItem1");
            Grid.CurrentCell = Grid[column, 0];
            Grid.BeginEdit(true);
            Assert.Equal(passes, Type(Grid.EditingControl, key));
        }

        // Typed values are cut to the column's length and clamped to its largest value.
        [Theory]
        [InlineData("slaveIDColumn", "300", "255")]
        [InlineData("cycleLengthColumn", "40000", "32767")]
        [InlineData("operNumColumn", "200", "125")]
        [InlineData("retranNumColumn", "20", "15")]
        [InlineData("slaveRegisterAddrColumn", "99999", "65535")]
        [InlineData("slaveRegisterAddrColumn", "007", "7")]
        [InlineData("nameColumn", "a b-c", "abc")]
        public void TypedCellValuesAreClamped(string column, string typed, string shown)
        {
            Open();
            NewRow(0);
            Grid.CurrentCell = Grid[column, 0];
            Grid.BeginEdit(true);
            Grid.EditingControl.Text = typed;
            Assert.Equal(shown, Grid.EditingControl.Text);
        }

        // The table holds at most 255 operations: New and Insert refuse the 256th.
        [Fact]
        public void TableHoldsAtMost255Rows()
        {
            Open();
            for (int i = 0; i < 255; i++) Click("_btuNew");
            Assert.Equal(new[] { Msg("MSG_36017") }, Modal.Run(() => Click("_btuNew"), Modal.Reply(DialogResult.OK)));
            SelectRow(3);
            Assert.Equal(new[] { Msg("MSG_36021") }, Modal.Run(() => Click("_btuInster"), Modal.Reply(DialogResult.OK)));
            Assert.Equal(255, Grid.RowCount);
        }
    }
}
