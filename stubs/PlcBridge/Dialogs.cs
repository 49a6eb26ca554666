// Stand-in for the native IDE core's variable dialogs: the input assistant (variable picker) and
// the auto-declare dialog, as plain modal WinForms dialogs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PlcBridge
{
    internal static class DialogLayout
    {
        public static void Buttons(Form form, int y)
        {
            var ok = new Button { Name = "btnOK", Text = "OK", Location = new Point(form.ClientSize.Width - 170, y), Width = 75, DialogResult = DialogResult.OK };
            var cancel = new Button { Name = "btnCancel", Text = "Cancel", Location = new Point(form.ClientSize.Width - 85, y), Width = 75, DialogResult = DialogResult.Cancel };
            form.Controls.Add(ok);
            form.Controls.Add(cancel);
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.StartPosition = FormStartPosition.CenterScreen;
            form.MinimizeBox = form.MaximizeBox = form.ShowInTaskbar = false;
        }

        public static T Row<T>(Form form, string label, T control, ref int y) where T : Control
        {
            form.Controls.Add(new Label { Text = label, Location = new Point(10, y + 3), AutoSize = true });
            control.Location = new Point(110, y);
            control.Width = form.ClientSize.Width - 120;
            form.Controls.Add(control);
            y += 30;
            return control;
        }
    }

    /// <summary>Lists POU.name of the variables offered.</summary>
    internal class VarInputHelpForm : Form
    {
        readonly ListBox _list = new ListBox { Name = "lstVars", Height = 220 };

        public string Selected => _list.SelectedItem as string;

        public VarInputHelpForm(List<string> items, string current)
        {
            Name = "VarInputHelpForm";
            Text = "Input Assistant";
            ClientSize = new Size(420, 280);
            int y = 10;
            DialogLayout.Row(this, "Variables", _list, ref y);
            DialogLayout.Buttons(this, y + _list.Height - 20);
            _list.DoubleClick += (s, e) => { if (Selected != null) DialogResult = DialogResult.OK; };
            _list.Items.AddRange(items.ToArray());
            _list.SelectedItem = items.FirstOrDefault(x => Project.Eq(x, current));
        }
    }

    /// <summary>Declares one new variable: block type, the POU it goes to (group) and data type.</summary>
    internal class VarCreateForm : Form
    {
        static readonly string[] Blocks = { "VAR", "VAR_INPUT", "VAR_OUTPUT", "VAR_IN_OUT", "VAR_TEMP", "VAR_GLOBAL" };
        readonly string _varName;
        readonly ComboBox _block = new ComboBox { Name = "cmbBlockType", DropDownStyle = ComboBoxStyle.DropDownList };
        readonly ComboBox _group = new ComboBox { Name = "cmbGroup", DropDownStyle = ComboBoxStyle.DropDownList };
        readonly ComboBox _type = new ComboBox { Name = "cmbDataType" };
        readonly Label _error = new Label { Name = "lblError", ForeColor = Color.Red, AutoSize = false, Height = 20 };
        readonly string _preferredGroup;

        public string BlockType => _block.Text;
        public string Group => _group.Text;
        public string DataType => _type.Text.Trim();

        static bool Allows(string kind, string block)
        {
            switch (kind)
            {
                case "GVL": return block == "VAR_GLOBAL";
                case "PROGRAM": return block == "VAR" || block == "VAR_INPUT" || block == "VAR_OUTPUT" || block == "VAR_TEMP";
                case "FUNCTION_BLOCK": return block != "VAR_GLOBAL";
                case "FUNCTION": return block != "VAR_GLOBAL" && block != "VAR_OUTPUT";
                default: return false;
            }
        }

        public VarCreateForm(string name, string blockType, string group, string dataType, bool typeIsList, bool typeEditable)
        {
            name = name ?? string.Empty;
            int dot = name.LastIndexOf('.');
            _varName = name.Substring(dot + 1);
            Project p = Project.Current;
            PouDef target;
            lock (Project.Sync)
            {
                target = p.FindPou(group) ?? (dot > 0 ? p.FindPou(name.Substring(0, dot)) : null) ?? p.FindPou(p.ActivePou) ?? p.Gvls.FirstOrDefault();
                _type.Items.AddRange(typeIsList
                    ? (dataType ?? string.Empty).Split(',').Select(x => x.Trim()).Where(x => x.Length > 0).ToArray()
                    : Project.Elementary.Keys.Concat(p.Pous.Concat(p.Builtins).Where(x => x.Kind == "STRUCT" || x.Kind == "FUNCTION_BLOCK").Select(x => x.Name)).ToArray());
            }
            _preferredGroup = target?.Name;
            Name = "VarCreateForm";
            Text = "Auto Declare";
            ClientSize = new Size(400, 210);
            int y = 10;
            DialogLayout.Row(this, "Name", new TextBox { Name = "txtName", Text = name, ReadOnly = true }, ref y);
            DialogLayout.Row(this, "Scope", _block, ref y);
            DialogLayout.Row(this, "Group (POU)", _group, ref y);
            DialogLayout.Row(this, "Data type", _type, ref y);
            DialogLayout.Row(this, string.Empty, _error, ref y);
            DialogLayout.Buttons(this, y);
            FormClosing += OnClosing;

            _block.Items.AddRange(Blocks);
            _block.SelectedIndexChanged += (s, e) => FillGroups();
            string kind = target?.Kind ?? "GVL";
            _block.SelectedItem = Blocks.Contains(blockType) && Allows(kind, blockType) ? blockType : kind == "GVL" ? "VAR_GLOBAL" : "VAR";
            if (typeIsList)
            {
                _type.DropDownStyle = ComboBoxStyle.DropDownList;
                if (_type.Items.Count > 0)
                    _type.SelectedIndex = 0;
            }
            else
            {
                _type.Text = dataType ?? string.Empty;
                _type.Enabled = typeEditable;
            }
        }

        void FillGroups()
        {
            string keep = _group.Text.Length > 0 ? _group.Text : _preferredGroup;
            _group.Items.Clear();
            lock (Project.Sync)
                _group.Items.AddRange(Project.Current.Pous.Where(x => Allows(x.Kind, _block.Text)).Select(x => x.Name).ToArray());
            var names = _group.Items.Cast<string>().ToList();
            _group.SelectedItem = names.FirstOrDefault(x => Project.Eq(x, keep)) ?? names.FirstOrDefault(x => Project.Eq(x, _preferredGroup));
            if (_group.SelectedIndex < 0 && _group.Items.Count > 0)
                _group.SelectedIndex = 0;
        }

        /// <summary>Closing with OK checks the entry; a fault keeps the dialog open and shows in lblError.</summary>
        void OnClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK)
                return;
            string error;
            lock (Project.Sync)
            {
                Project p = Project.Current;
                PouDef target = p.FindPou(Group);
                error = p.CheckIdentifier(_varName);
                if (error == null && target == null)
                    error = "Choose the POU the variable goes to.";
                else if (error == null && !p.IsKnownType(DataType))
                    error = "'" + DataType + "' is not a known data type.";
                else if (error == null && (target.Find(_varName) != null || (target.Kind == "GVL" && p.FindGlobal(_varName, out _) != null)))
                    error = "'" + _varName + "' is already declared in " + target.Name + ".";
            }
            _error.Text = error ?? string.Empty;
            if (error != null)
            {
                e.Cancel = true;
                DialogResult = DialogResult.None;
            }
        }

        /// <summary>Adds the checked variable to its POU.</summary>
        public void Commit()
        {
            lock (Project.Sync)
                Project.Current.FindPou(Group)?.Vars.Add(new VarDecl { Name = _varName, Block = BlockType, Type = DataType, Init = string.Empty, At = string.Empty, Comment = string.Empty });
        }
    }
}
