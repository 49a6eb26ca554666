/*
 * Drives the ST editor end to end on a shown WinForms form. Each test gets its own fixture
 * instance: it installs a WindowsForms synchronization context, makes the output folder the
 * working directory, copies the project to a unique temp file and points PLCBRIDGE_PROJECT at it,
 * and Dispose undoes all of this. View builds an editor, fills both pages and pumps the message
 * loop until project names reach the highlighter. Input goes through Control's protected handlers,
 * dialogs are answered by Modal, and the static StLexer tables are read and, once, changed and
 * restored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Lanvaria.Windows.Forms.Edit.Implementation.Config;
using PLCWinForm.STEditor;
using PlcBridge;
using Xunit;
using static PLCWinForm.STEditor.STCommon;

namespace PLCWinForm.Tests
{
    /// <summary>
    /// ST editor jobs 20-28 through the POU view STEditor in a form, on a fresh copy of TestProject.xml
    /// (PROGRAM Main, FUNCTION_BLOCK FB_Motor, FUNCTION FC_Scale, GVL, a Modbus slave link). Keys
    /// reach the editor as the control's own key handlers get them.
    /// </summary>
    public class StEditorTests : IDisposable
    {
        /// <summary>
        /// CodeBase is a URI, so its LocalPath is taken; this folder holds TestProject.xml and
        /// becomes the working directory.
        /// </summary>
        static readonly string Dir = Path.GetDirectoryName(new Uri(typeof(StEditorTests).Assembly.CodeBase).LocalPath);
        const string MainDecl = "PROGRAM Main\r\nVAR\r\n\tbStart AT %MX0.0 : BOOL;\r\n\tnCount : INT := 0;\r\n\tstTarget : ST_Pos;\r\nEND_VAR";
        const string MainBody = "nCount := nCount + 1;\r\nIF nCount > 10 THEN\r\n\tnCount := 0;\r\nEND_IF;";
        readonly Form _form = new Form { Width = 900, Height = 600 };
        /// <summary>
        /// A GUID in "N" form gives each test its own copy, so File.Copy, which does not overwrite,
        /// never meets an existing file.
        /// </summary>
        readonly string _project = Path.Combine(Path.GetTempPath(), "st_" + Guid.NewGuid().ToString("N") + ".xml");
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the context from
        /// before the constructor replaces it; Dispose restores it.
        /// </summary>
        readonly SynchronizationContext _context = SynchronizationContext.Current;

        public StEditorTests()
        {
            // What a WinForms host's UI thread has: the pages post their highlight refresh to it.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Directory.SetCurrentDirectory(Dir);
            File.Copy(Path.Combine(Dir, "TestProject.xml"), _project);
            // Set to the copy's path before any editor is built; the copy is deleted again in
            // Dispose.
            Environment.SetEnvironmentVariable("PLCBRIDGE_PROJECT", _project);
        }

        public void Dispose()
        {
            _form.Dispose();
            File.Delete(_project);
            SynchronizationContext.SetSynchronizationContext(_context);
        }

        /// <summary>
        /// Defaults open Main as a program with MainDecl and MainBody. Each call adds one more
        /// editor to the same form, and the texts are set before the form is shown.
        /// </summary>
        STEditor.STEditor View(string pou = "Main", StEditor.PouTypeFrame type = StEditor.PouTypeFrame.PLC_FRAME_PROGRAM, string decl = MainDecl, string body = MainBody)
        {
            var view = new STEditor.STEditor(pou, type);
            _form.Controls.Add(view);
            view.DeclarePage.CodePage.Text = decl;
            view.BodyPage.CodePage.Text = body;
            _form.Show();
            // Waits up to five seconds for both pages to know FB_Motor. Pump's result is ignored,
            // so a timeout shows only as later failed asserts.
            Pump(() => Lexems(view.DeclarePage.CodePage).Contains("FB_Motor") && Lexems(view.BodyPage.CodePage).Contains("FB_Motor"));
            // A condition that never holds makes Pump run the loop for a fixed 100 ms, so work
            // still posted to the context can finish.
            Pump(() => false, 100);
            return view;
        }

        static void Pump(Func<bool> until, int maxMs = 5000) => Modal.Pump(until, maxMs);

        static readonly PropertyInfo BeginBlock = typeof(ConfigLexem).GetProperty("BeginBlock", BindingFlags.NonPublic | BindingFlags.Instance);

        /// <summary>
        /// Snapshots the lexems with ToArray, keeps the ConfigLexem ones and reads each non-public
        /// BeginBlock, giving the words the editor knows.
        /// </summary>
        static List<string> Lexems(StEditor editor) =>
            editor.Language.Lexems.ToArray().OfType<ConfigLexem>().Select(l => (string)BeginBlock.GetValue(l)).ToList();

        /// <summary>
        /// Invoke dispatches virtually, so the editor's own override runs as if Windows had
        /// delivered the message.
        /// </summary>
        static void Raise(Control control, string method, EventArgs e) =>
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });

        static void Type(StEditor editor, string text)
        {
            // Only KeyPress is raised, one character at a time, so lists that open on a character
            // open mid-typing.
            foreach (char c in text) Raise(editor, "OnKeyPress", new KeyPressEventArgs(c));
        }

        static void Key(StEditor editor, Keys keys)
        {
            // The modifiers are part of the key data, e.g. Control|Space; no KeyPress is raised.
            Raise(editor, "OnKeyDown", new KeyEventArgs(keys));
            Raise(editor, "OnKeyUp", new KeyEventArgs(keys));
        }

        static string Str(string id) => Base.Languange.GetString(id, "PLCWinForm", "STR");

        /// <summary>Opens the editor's context menu as a right click does and gives its item of that text.</summary>
        static ToolStripMenuItem MenuItem(StEditor editor, string id)
        {
            // Show raises the menu's opening events and the menu is closed at once. The item is
            // then found by its shown text, or null if absent.
            ContextMenuStrip menu = editor.ContextMenuStrip;
            menu.Show(editor, new Point(40, 5));
            menu.Close();
            return Flatten(menu.Items).FirstOrDefault(i => i.Text == Str(id));
        }

        static IEnumerable<ToolStripMenuItem> Flatten(ToolStripItemCollection items) =>
            items.OfType<ToolStripMenuItem>().SelectMany(i => new[] { i }.Concat(Flatten(i.DropDownItems)));

        [Fact]
        public void OpensPouWithTemplateKeywordsAndProjectNames()
        {
            // Declaration templates follow the POU type: the program has 30 but not 32, and
            // FB_Motor below the reverse.
            STEditor.STEditor program = View();
            StEditor decl = program.DeclarePage.CodePage;
            Assert.NotNull(decl.Language.FindConfig(30));     // PROGRAM
            Assert.Null(decl.Language.FindConfig(32));        // FUNCTION_BLOCK
            Assert.Null(decl.Language.FindConfig(8));         // VAR_GLOBAL
            List<string> body = Lexems(program.BodyPage.CodePage);
            Assert.Contains("TON", body);
            Assert.Contains("FC_Scale", body);
            Assert.Contains("nCount", body);
            // gbEmergency and FC_Scale are in neither MainDecl nor MainBody.
            Assert.Contains("gbEmergency", body);

            STEditor.STEditor fb = View("FB_Motor", StEditor.PouTypeFrame.PLC_FRAME_FB, "FUNCTION_BLOCK FB_Motor", "bRunning := bEnable;");
            Assert.NotNull(fb.DeclarePage.CodePage.Language.FindConfig(32));
            Assert.Null(fb.DeclarePage.CodePage.Language.FindConfig(30));
            // rActSpeed is in neither page's text of this view.
            Assert.Contains("rActSpeed", Lexems(fb.BodyPage.CodePage));
        }

        [Fact]
        public void CompletesVariablesSnippetsMembersAndKeywords()
        {
            STEditor.STEditor view = View();
            StEditor body = view.BodyPage.CodePage;
            // Ctrl+Space lists names for the prefix "nCo", and Enter replaces the prefix, leaving
            // exactly "nCount".
            body.Text = string.Empty;
            Type(body, "nCo");
            Key(body, Keys.Control | Keys.Space);
            Assert.True(body.ContextChoiceController.IsVisible);
            Key(body, Keys.Enter);
            Assert.Equal("nCount", body.Text);

            body.Text = string.Empty;
            Type(body, "WHI");
            Key(body, Keys.Control | Keys.Space);
            Key(body, Keys.Enter);
            Assert.Equal("WHILE  DO\r\n\t\r\nEND_WHILE;", body.Text);
            Assert.Equal(new Point(7, 1), body.CurrentPosition);

            body.Text = string.Empty;
            Type(body, "stTarget.");
            Assert.True(body.ContextChoiceController.IsVisible);
            Type(body, "Y");
            Key(body, Keys.Enter);
            Assert.Equal("stTarget.Y", body.Text);

            // A one-line snippet after indented text is put at the caret without the indent.
            StLexer.DicDownAutoComplete.Add("EI", new FragmentInfo("END_IF", "EI", new List<string> { "END_IF;" }));
            // The table is static and shared by all tests, hence the finally: a leftover key would
            // also break the exact key list checked in the lexer test.
            try
            {
                body.Text = "\tEI";
                body.CurrentPosition = new Point(4, 1);
                Key(body, Keys.Control | Keys.Space);
                Key(body, Keys.Enter);
                Assert.Equal("\tEND_IF;", body.Text);
            }
            finally
            {
                StLexer.DicDownAutoComplete.Remove("EI");
            }

            // The dot of an initial value opens no list; the next list on a line without one is whole.
            StEditor decl = view.DeclarePage.CodePage;
            decl.Text = "PROGRAM Main\r\n";
            decl.CurrentPosition = new Point(1, 2);
            Type(decl, "x : REAL := 1.");
            Assert.False(decl.ContextChoiceController.IsVisible);
            decl.Text = "PROGRAM Main\r\n";
            decl.CurrentPosition = new Point(1, 2);
            Type(decl, "VAR_O");
            Key(decl, Keys.Control | Keys.Space);
            Key(decl, Keys.Enter);
            Assert.Equal("PROGRAM Main\r\nVAR_OUTPUT\r\n\t\r\nEND_VAR", decl.Text);
            Assert.Equal(new Point(2, 3), decl.CurrentPosition);
        }

        [Fact]
        public void HoverShowsTheDeclaration()
        {
            STEditor.STEditor view = View();
            StEditor body = view.BodyPage.CodePage;
            string shown = null;
            body.UpdateContextToolTip += (s, e) => shown = e.Text;
            var over = new Point(body.TextDrawOffset + 2, 2);
            Raise(body, "OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, over.X, over.Y, 0));
            Raise(body, "OnMouseHover", EventArgs.Empty);
            Assert.StartsWith("VAR nCount : INT", shown);
            Assert.Contains("Cycle counter", shown);
        }

        [Fact]
        public void DeclaresANewNameAsGlobalAndRenamesItOnTheLine()
        {
            STEditor.STEditor view = View();
            StEditor body = view.BodyPage.CodePage;
            body.Text = "nCount := 1;\r\n";
            // The line uses the undeclared nNew. Its one dialog is answered with VAR_GLOBAL and
            // OK, run from that dialog's own loop.
            List<string> seen = Modal.Run(() => body.TextInsertInternal(2, 1, "nNew := nCount + 1;", true), form =>
            {
                Modal.Find<ComboBox>(form, "cmbBlockType").SelectedItem = "VAR_GLOBAL";
                Modal.Find<Button>(form, "btnOK").PerformClick();
            });
            Assert.Equal(new[] { "Auto Declare" }, seen);
            // Declaring globally rewrites the use as GVL.nNew and leaves the declaration page
            // untouched.
            Assert.Equal("GVL.nNew := nCount + 1;", body.GetLineText(2));
            Assert.Equal(MainDecl, view.DeclarePage.CodePage.Text);
            string name = "GVL.nNew";
            bool isVariable = false;
            var types = new List<string>();
            int bits = 0;
            // The bridge is asked for the new global by name; this test takes 0 as found and
            // expects INT as the first type.
            Assert.Equal(0, ManageWrapper.getVarInfoByName(ref name, ref isVariable, ref types, ref bits, 0));
            Assert.Equal("INT", types[0]);
            Assert.True(view.IsVarTableModify());
            // The test pumps first, since nNew need not be among the body's lexems at once.
            Pump(() => Lexems(body).Contains("nNew"));
            Assert.Contains("nNew", Lexems(body));
        }

        [Fact]
        public void DeclaresANewLocalInTheDeclarationPart()
        {
            STEditor.STEditor view = View(body: string.Empty);
            // Accepting the dialog's defaults adds "\tnNew : INT;" just before END_VAR.
            Modal.Run(() => Type(view.BodyPage.CodePage, "nNew := nCount + 1;"), Modal.Reply(DialogResult.OK));
            Assert.Equal(MainDecl.Replace("END_VAR", "\tnNew : INT;\r\nEND_VAR"), view.DeclarePage.CodePage.Text);
        }

        [Fact]
        public void CommentsAndUncommentsByKeysAndMenu()
        {
            StEditor body = View().BodyPage.CodePage;
            body.SetSelection(1, 2, 3, 3);
            Key(body, Keys.Control | Keys.K);
            Assert.Equal("nCount := nCount + 1;\r\n//IF nCount > 10 THEN\r\n//\tnCount := 0;\r\nEND_IF;", body.Text);
            body.SelectAll();
            Key(body, Keys.Control | Keys.U);
            Assert.Equal(MainBody, body.Text);
            body.CurrentPosition = new Point(1, 4);
            MenuItem(body, "STR_36016").PerformClick();
            Assert.Equal("//END_IF;", body.GetLineText(4));
            MenuItem(body, "STR_36017").PerformClick();
            Assert.Equal(MainBody, body.Text);

            // A comment after code stays when its line is uncommented, with or without a selection.
            body.Text = "//nCount := 0;\r\nnCount := 1; // reset";
            body.SelectAll();
            Key(body, Keys.Control | Keys.U);
            Assert.Equal("nCount := 0;\r\nnCount := 1; // reset", body.Text);
            body.CurrentPosition = new Point(1, 2);
            Key(body, Keys.Control | Keys.U);
            Assert.Equal("nCount := 0;\r\nnCount := 1; // reset", body.Text);
        }

        [Fact]
        public void FindsAndReplacesWithResults()
        {
            STEditor.STEditor view = View();
            StEditor body = view.BodyPage.CodePage;
            var all = new List<SRResult>();
            // The search is for "NCOUNT", yet every match reads "nCount", so this flag set ignores
            // case. Results are 1-based line:column, e.g. 1:11 because "nCount := " is ten
            // characters.
            Assert.Equal(FindNextResult.Success, body.Find("Main", false, "NCOUNT", false, true, false, false, true, 0, 0, all));
            Assert.Equal(new[] { "1:1", "1:11", "2:4", "3:2" }, all.Select(r => r.LineNumber + ":" + r.ColNumber));
            Assert.All(all, r => Assert.Equal("nCount", r.Text));

            var next = new List<SRResult>();
            Assert.Equal(FindNextResult.Success, body.Find("Main", false, "nCount", true, true, false, false, false, 1, 2, next));
            Assert.Equal(11, next.Single().ColNumber);
            Assert.Equal("nCount", body.SelectedText);
            var up = new List<SRResult>();
            Assert.Equal(FindNextResult.Success, body.Find("Main", false, "nCount", true, true, false, true, false, 2, 1, up));
            Assert.Equal("1:11", up.Select(r => r.LineNumber + ":" + r.ColNumber).Single());
            Assert.Equal(FindNextResult.Failed, body.Find("Main", false, "nCount", true, true, false, false, false, 4, 1, new List<SRResult>()));

            var one = new List<SRResult>();
            Assert.Equal(FindNextResult.Success, body.Replace("Main", false, "nCount", "nCnt", true, true, false, false, false, 2, 1, one));
            Assert.Equal("IF nCnt > 10 THEN", body.GetLineText(2));
            var rest = new List<SRResult>();
            // The undeclared n is offered for declaration; the dialog is cancelled.
            Assert.Equal(new[] { "Auto Declare" }, Modal.Run(() => Assert.Equal(FindNextResult.Success, body.Replace("Main", false, "nCount", "n", true, true, false, false, true, 0, 0, rest))));
            Assert.Equal("n := n + 1;\r\nIF nCnt > 10 THEN\r\n\tn := 0;\r\nEND_IF;", body.Text);
            Assert.Equal(new[] { "1:1", "1:6", "3:2" }, rest.Select(r => r.LineNumber + ":" + r.ColNumber));
            Assert.Equal(FindNextResult.NotFound, body.Replace("Main", false, "nCount", "n", true, true, false, false, true, 0, 0, rest));
            body.Undo();
            Assert.Equal("IF nCnt > 10 THEN", body.GetLineText(2));
            Assert.Equal("nCount := nCount + 1;", body.GetLineText(1));
            // A previous column past the line's end: the line is searched whole.
            var past = new List<SRResult>();
            Assert.Equal(FindNextResult.Success, body.Replace("Main", false, "nCnt", "nCount", true, true, false, false, false, 2, 30, past));
            Assert.Equal("2:4", past.Select(r => r.LineNumber + ":" + r.ColNumber).Single());
            Assert.Equal(MainBody, body.Text);
        }

        [Fact]
        public void ContextMenuGoesToVariableMonitorsMapsAndAsksTheHost()
        {
            STEditor.STEditor view = View();
            StEditor body = view.BodyPage.CodePage;
            var requests = new List<string>();
            // Host requests are logged as kind and name, and IsMonitor is set before the monitor
            // item is clicked.
            view.HostRequest += (s, e) => requests.Add(e.Kind + " " + e.Name);
            string monitored = null;
            body.OnVarSelected = (name, scope, action, flag) => monitored = name;
            body.IsMonitor = true;
            body.CurrentPosition = new Point(2, 3);

            MenuItem(body, "STR_36027").PerformClick();
            Assert.Equal(new Point(2, 4), view.DeclarePage.CodePage.CurrentPosition);
            MenuItem(body, "STR_36015").PerformClick();
            Assert.Equal("nCount", monitored);
            MenuItem(body, "STR_36028").PerformClick();
            MenuItem(body, "STR_36026").PerformClick();
            Assert.Equal(new[] { "JumpToDataType nCount", "JumpFBInstance nCount" }, requests);

            Assert.False(MenuItem(body, "STR_36033").Enabled);
            ToolStripMenuItem holding = MenuItem(body, "STR_36036");
            Assert.True(holding.Enabled);
            // The bridge's count of holding-register maps is read before and after the click,
            // which adds exactly one.
            int mapped = ManageWrapper.plcCore_getAllSingleMapVarsAddrInfo((int)_SingleVarMap_Type.TYPE_MODBUS_HOLDING_REGISTERS);
            holding.PerformClick();
            Assert.Equal(mapped + 1, ManageWrapper.plcCore_getAllSingleMapVarsAddrInfo((int)_SingleVarMap_Type.TYPE_MODBUS_HOLDING_REGISTERS));

            // The item is absent from the body's menu, so MenuItem gives null, yet the declaration
            // page offers it.
            Assert.Null(MenuItem(body, "STR_36030"));
            Assert.True(MenuItem(view.DeclarePage.CodePage, "STR_36030").Enabled);
            Assert.True(MenuItem(view.DeclarePage.CodePage, "STR_36031").Enabled);
        }

        static int Check(string type, string value, out string msg)
        {
            // msg is reset first so a validator that writes nothing leaves empty text; unlisted
            // names, the integer types among them, go to the integer check.
            msg = string.Empty;
            switch (type)
            {
                case "BOOL": return StCheck.IsValidBOOL(ref type, ref value, ref msg);
                case "REAL": case "LREAL": return StCheck.IsValidFloatVal(ref type, ref value, ref msg);
                case "TIME": case "TIME_OF_DAY": case "DATE": case "DATE_AND_TIME": case "LTIME": return StCheck.IsValidTimeVal(ref type, ref value, ref msg);
                default: return StCheck.IsValidIntegerVal(ref type, ref value, ref msg);
            }
        }

        /// <summary>
        /// Each row gives a type, a text and the expected return; 0 accepts, and, for example, 128
        /// for SINT gives -3 while 1.5 for DINT gives -2.
        /// </summary>
        [Theory]
        [InlineData("BOOL", "TRUE", 0)]
        [InlineData("BOOL", "true", -2)]
        [InlineData("SINT", "-128", 0)]
        [InlineData("SINT", "128", -3)]
        [InlineData("USINT", "2#11111111", 0)]
        [InlineData("WORD", "65536", -3)]
        [InlineData("BYTE", "-5", -2)]
        [InlineData("DWORD", "16#FFFFFFFF", 0)]
        [InlineData("DINT", "1.5", -2)]
        [InlineData("INT", "99999999999999999999", -3)]
        [InlineData("LWORD", "18446744073709551616", -3)]
        [InlineData("REAL", "-1.5", 0)]
        [InlineData("REAL", "-0", 0)]
        [InlineData("REAL", "3.4E+38", 0)]
        [InlineData("REAL", "1e39", -3)]
        [InlineData("REAL", "-1e-39", -3, "请输入±3.402823E+38~±1.175495E-38之间的浮点数")]
        [InlineData("REAL", "1,5", -2)]
        [InlineData("LREAL", "-2.5e300", 0)]
        [InlineData("LREAL", "1e-310", -3)]
        [InlineData("TIME", "TIME#1500ms", 0)]
        [InlineData("TIME", "TIME#4294967296ms", -2)]
        [InlineData("TIME", "TIME#99999999999999999999ms", -2)]
        [InlineData("TIME_OF_DAY", "TOD#24:00:00.000", -2)]
        [InlineData("DATE", "DATE#2024-02-30", -2)]
        [InlineData("DATE_AND_TIME", "DT#2024-1-2-3:4:5", 0)]
        [InlineData("LTIME", "LTIME#5ns", 0)]
        [InlineData("LTIME", "LTIME#18446744073709551616ns", -3)]
        public void StCheckAcceptsAndRejectsInitialValues(string type, string value, int expected, string message = null)
        {
            Assert.Equal(expected, Check(type, value, out string msg));
            // With no message given, message ?? msg is msg itself, so only the row that supplies
            // one checks the text.
            Assert.Equal(message ?? msg, msg);
        }

        [Fact]
        public void EveryDefaultValuePassesItsCheck()
        {
            foreach (string type in StCheck.ValidTypes.Where(t => t != "STRING"))
            {
                // The type is the assert message, so a failing default names its type.
                Assert.True(Check(type, StCheck.GetDefaultReadlyVal(type), out _) == 0, type);
            }
        }

        [Fact]
        public void LexerInitLoadsKeywordsSnippetsFoldsAndStyles()
        {
            View();
            Assert.Equal(new[] { "1", "8", "9", "10", "11", "12" }, StLexer.ListKeyword.Select(k => k.SetId));
            Assert.Contains("VAR_GLOBAL", StLexer.ListKeyword.Single(k => k.SetId == "12").SetKeyword);
            Assert.Equal("VAR\n\t^\nEND_VAR", string.Concat(StLexer.DicUpAutoComplete["VAR"].ListAutoCompelete));
            // The keys are checked in order, which holds only while the entry added in the
            // completion test has been removed again.
            Assert.Equal(new[] { "IF", "CASE", "FOR", "WHILE", "REPEAT" }, StLexer.DicDownAutoComplete.Keys);
            Assert.Equal("REPEAT\n\t^\nUNTIL FALSE\nEND_REPEAT;", string.Concat(StLexer.DicDownAutoComplete["REPEAT"].ListAutoCompelete));
            Assert.Contains("END_IF", StLexer.ListFoldEnd);
            Assert.Contains("THEN", StLexer.ListFoldBegin);
            StyleInfo comment = StLexer.ListThemeStyles[0].StyleList.Single(s => s.StyleId == StLexer.StyleComments.ToString());
            Assert.Equal("#008000", comment.ForeColor);
        }
    }
}
