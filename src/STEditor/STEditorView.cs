/*
 * Hosts one POU's declaration page and body page in a horizontal split, and serves the calls those
 * pages make back to their view. The constructor runs the lexer setup once for all instances,
 * builds one blank image list that both pages share, and creates the declaration page before the
 * body page. Edits made for the pages go through the pages' own editing calls: UpdateDeclare
 * inserts declaration lines, ReplaceGlobalVar rewrites one body line, and JumpToVarLocation moves
 * the declaration caret. Requests that only the host can serve leave as HostRequest events.
 * _varTableModified is set by UpdateDeclare and cleared when either page opens its context choice.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PLCWinForm.STEditor
{
    /// <summary>What a POU view asks its host IDE to do.</summary>
    public enum HostRequestKind
    {
        JumpToDataType,
        JumpFBInstance,
        /// <summary>
        /// This is the only kind that fills DataType and Dialog; the two jump kinds carry null and
        /// false.
        /// </summary>
        ModifyVarValue
    }

    /// <summary>
    /// Plain public fields, filled by RaiseHostRequest with a new instance for each request.
    /// </summary>
    public class HostRequestEventArgs : EventArgs
    {
        public HostRequestKind Kind;
        public string Name;
        public string DataType;
        public bool Dialog;
    }

    /// <summary>
    /// The view of one POU: its declaration part above its body, each an StVarCodeDeclarePage.
    /// The pages call it for what they cannot do alone; what only the host IDE can do (open
    /// another view, write a live value) it hands on through HostRequest.
    /// </summary>
    public class STEditor : UserControl
    {
        /// <summary>
        /// Static, so StLexer.Init runs only for the first editor built.
        /// </summary>
        private static bool _lexerLoaded;
        private readonly SplitContainer _split;
        private bool _varTableModified;

        public STEditor(string pouName, StEditor.PouTypeFrame pouType)
        {
            ParentViewName = pouName;
            Dock = DockStyle.Fill;
            // Size is set before SplitterDistance in the initializer so the 220-pixel declaration
            // pane fits when it is assigned; Dock then stretches the container to the view.
            _split = new SplitContainer { Orientation = Orientation.Horizontal, Size = new Size(800, 600), SplitterDistance = 220, Dock = DockStyle.Fill };
            Controls.Add(_split);
            if (!_lexerLoaded)
            {
                StLexer.Init();
                _lexerLoaded = true;
            }

            // Blank icons: the completion keys the pages and the core use, then up to the menu's indexes 8-18.
            ImageList images = new ImageList();
            foreach (string key in new[] { "keyword", "Default", "Variable", "Global", "Program", "Function", "FunctionBlock", "Struct", "Type" })
            {
                images.Images.Add(key, new Bitmap(16, 16));
            }

            // The 9 keyed images take indexes 0-8, and this loop pads with 10 more for indexes
            // 9-18.
            while (images.Images.Count < 19)
            {
                images.Images.Add(new Bitmap(16, 16));
            }

            DeclarePage = AddPage(_split.Panel1, true, pouType, images);
            BodyPage = AddPage(_split.Panel2, false, pouType, images);
            // Only the body page triggers automatic declaration; ReplaceGlobalVar detaches this
            // handler around its own edit.
            BodyPage.CodePage.TextChanged += BodyPage.CodePage.TriggerAutoDeclaration;
        }

        /// <summary>
        /// Raised synchronously; with no subscriber the request is dropped.
        /// </summary>
        public event EventHandler<HostRequestEventArgs> HostRequest;

        public StVarCodeDeclarePage DeclarePage { get; }
        public StVarCodeDeclarePage BodyPage { get; }
        public string ParentViewName { get; }
        /// <summary>
        /// Reading Handle creates the window handle if it does not exist yet.
        /// </summary>
        public IntPtr ParentViewPtr => Handle;

        /// <summary>
        /// Write-only. False, or a view whose handle is not created yet, is ignored; BeginInvoke
        /// queues the repaint of both panels and their children on the UI thread without waiting.
        /// </summary>
        public bool NeedReFresh
        {
            set
            {
                // Set from the pages' loader thread.
                if (value && IsHandleCreated)
                {
                    BeginInvoke((Action)(() => _split.Invalidate(true)));
                }
            }
        }

        /// <summary>
        /// True while any visible modal form other than the one holding this view is open.
        /// </summary>
        public bool IsMessageBoxActive()
        {
            return Application.OpenForms.Cast<Form>().Any(f => f.Modal && f.Visible && f != FindForm());
        }

        public bool CanAutoDeclar()
        {
            return true;
        }

        /// <summary>Adds each new variable at the end of its block, or in a new block at the end.</summary>
        public void UpdateDeclare(List<PlcBridge.ManagedVariableInfo> listDeclare)
        {
            // Set even when the list is empty.
            _varTableModified = true;
            StEditor declare = DeclarePage.CodePage;
            foreach (var variable in listDeclare)
            {
                // Split again for each variable because the previous insert changed the text; Trim
                // drops the '\r' left by splitting on '\n'.
                string[] lines = declare.Text.Split('\n');
                // Exact trimmed match, so a "VAR" variable does not find a "VAR RETAIN" head.
                int head = Array.FindIndex(lines, l => l.Trim() == variable.BlockType);
                int end = head < 0 ? -1 : Array.FindIndex(lines, head, l => l.Trim() == "END_VAR");
                string line = "\t" + variable.Name + " : " + variable.DataType + ";";
                if (end < 0)
                {
                    declare.TextInsertInternal(lines.Length, lines[lines.Length - 1].Length + 1, "\r\n" + variable.BlockType + "\r\n" + line + "\r\nEND_VAR", true);
                }
                else
                {
                    declare.TextInsertInternal(end + 1, 1, line + "\r\n", true);
                }
            }

            DeclarePage.CodePage.UpdateHightLight();
            BodyPage.CodePage.UpdateHightLight();
        }

        public bool IsVarTableModify()
        {
            return _varTableModified;
        }

        public void ReplaceGlobalVar(Dictionary<string, string> mapRename, int line, ref string lineText)
        {
            string text = lineText;
            foreach (var pair in mapRename)
            {
                // Whole-name match, case-insensitive, not after a dot: {gCnt: gCount} turns "x :=
                // gCnt + a.gCnt;" into "x := gCount + a.gCnt;". The evaluator inserts the new name
                // literally, so '$' in it is not a substitution.
                text = Regex.Replace(text, @"(?<![\w.])" + Regex.Escape(pair.Key) + @"(?!\w)", m => pair.Value, RegexOptions.IgnoreCase);
            }

            if (text == lineText)
            {
                return;
            }

            // One undoable edit that does not ask to declare the line's names again.
            StEditor body = BodyPage.CodePage;
            Point caret = body.CurrentPosition;
            body.TextChanged -= body.TriggerAutoDeclaration;
            // Selects the whole line, column 1 to one past its last character.
            body.SetSelection(1, line, lineText.Length + 1, line);
            body.SelectedText = text;
            body.TextChanged += body.TriggerAutoDeclaration;
            // Only a caret on the edited line moves, by the length change: column 20, with a name
            // 2 characters longer, becomes 22.
            body.CurrentPosition = new Point(caret.Y == line ? caret.X + text.Length - lineText.Length : caret.X, caret.Y);
            lineText = text;
        }

        public void JumpToVarLocation(string varName)
        {
            // "Main.a.b[1]" and "a.b" both lead to the declaration of a.
            string name = varName ?? string.Empty;
            if (name.StartsWith(ParentViewName + "."))
            {
                name = name.Substring(ParentViewName.Length + 1);
            }

            // Keeps the leading word characters; a name that starts with anything else leaves
            // nothing and returns.
            name = Regex.Match(name, @"^\w+").Value;
            if (name.Length == 0)
            {
                return;
            }

            // The name, followed by optional spaces and ',' or ':', or by spaces and AT, so "a, b
            // : INT;" finds b as well.
            var regex = new Regex(@"(?<![\w.])" + Regex.Escape(name) + @"(?=\s*[,:]|\s+AT\b)", RegexOptions.IgnoreCase);
            StEditor declare = DeclarePage.CodePage;
            string[] lines = declare.Text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                Match match = regex.Match(lines[i]);
                int colon = lines[i].IndexOf(':');
                // The hit must come before the line's first colon: in "p : POINT := (a := 1);" the
                // "a" after the colon is skipped.
                if (match.Success && (colon < 0 || match.Index < colon))
                {
                    _split.Panel1Collapsed = false;
                    declare.Focus();
                    // The first matching line wins; column and line are 1-based.
                    declare.CurrentPosition = new Point(match.Index + 1, i + 1);
                    return;
                }
            }
        }

        public void ExportVariable()
        {
            using (var dialog = new SaveFileDialog { Filter = FileFilter, FileName = ParentViewName + ".st" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    File.WriteAllText(dialog.FileName, DeclarePage.CodePage.Text);
                }
            }
        }

        public void ImportVariable()
        {
            using (var dialog = new OpenFileDialog { Filter = FileFilter })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // In an undo group the load is one step that Undo takes back.
                    StEditor declare = DeclarePage.CodePage;
                    declare.UndoGroupOpen();
                    // Replaces the whole declaration text with the file's contents.
                    declare.Text = File.ReadAllText(dialog.FileName);
                    declare.UndoGroupClose();
                }
            }
        }

        public void JumpToDataTypeLocation(string typeName)
        {
            RaiseHostRequest(HostRequestKind.JumpToDataType, typeName, null, false);
        }

        public void JumpFBInstanceView(string instanceName)
        {
            RaiseHostRequest(HostRequestKind.JumpFBInstance, instanceName, null, false);
        }

        public void ModifyVarValue(string varName, string dataType, bool dialog)
        {
            RaiseHostRequest(HostRequestKind.ModifyVarValue, varName, dataType, dialog);
        }

        /// <summary>
        /// Two entries: .st files and all files.
        /// </summary>
        private const string FileFilter = "ST (*.st)|*.st|*.*|*.*";

        private StVarCodeDeclarePage AddPage(Control panel, bool bIsDeclar, StEditor.PouTypeFrame pouType, ImageList images)
        {
            var page = new StVarCodeDeclarePage { Dock = DockStyle.Fill };
            page.Init();
            page.CodePage.PouType = (int)pouType;
            panel.Controls.Add(page);
            page.CodePage.InitConfig(bIsDeclar, ParentViewName, images, true);
            // Runs after the page's own handler has rebuilt the list.
            page.CodePage.ContextChoiceOpen += controller => _varTableModified = false;
            return page;
        }

        private void RaiseHostRequest(HostRequestKind kind, string name, string dataType, bool dialog)
        {
            HostRequest?.Invoke(this, new HostRequestEventArgs { Kind = kind, Name = name, DataType = dataType, Dialog = dialog });
        }
    }
}
