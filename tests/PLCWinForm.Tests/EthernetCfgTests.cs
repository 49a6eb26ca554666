/*
 * Runs the Ethernet link dialog as a shown form and drives its controls by name. EthernetTestBase
 * gives each test its own temporary copy of TestProject.xml, named through the PLCBRIDGE_PROJECT
 * environment variable. Afterwards it disposes every open form, restores the variable and deletes
 * the copy. A test opens the form, optionally loading link XML, sets fields and presses a button
 * through Modal.Run, which answers the windows that open with the given actions. The list
 * Modal.Run returns is compared with the expected message texts or window names. The link XML is
 * read back with GetFormStructData.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using PLCWinForm.Base;
using PLCWinForm.EtherNet_LX6.EthernetCfg;
using Xunit;

namespace PLCWinForm.Tests
{
    /// <summary>Each test gets its own copy of TestProject.xml, so variables it creates go with it.</summary>
    public abstract class EthernetTestBase : IDisposable
    {
        /// <summary>
        /// Saved so Dispose can put it back; when the variable was unset this is null, and setting
        /// null removes it again.
        /// </summary>
        private readonly string _oldProject = Environment.GetEnvironmentVariable("PLCBRIDGE_PROJECT");
        /// <summary>
        /// Path of the current copy, replaced on each UseProject call.
        /// </summary>
        private string _copy;

        /// <summary>
        /// Every test starts from the unedited project; a test that needs an edit calls UseProject
        /// again, which replaces this first copy.
        /// </summary>
        protected EthernetTestBase() => UseProject(null);

        protected void UseProject(Func<string, string> edit)
        {
            // CodeBase is a file URI of the test assembly; LocalPath turns it into a folder path,
            // so TestProject.xml is read from beside the built assembly.
            string dir = Path.GetDirectoryName(new Uri(GetType().Assembly.CodeBase).LocalPath);
            string text = File.ReadAllText(Path.Combine(dir, "TestProject.xml"));
            // Removes the earlier copy, so each test leaves at most one file behind.
            if (_copy != null) File.Delete(_copy);
            // The GUID in "N" format is 32 hex digits without hyphens, giving each copy its own
            // file name.
            _copy = Path.Combine(Path.GetTempPath(), "eth_" + Guid.NewGuid().ToString("N") + ".xml");
            // edit receives the whole project text and returns the text to write; the tests use
            // string.Replace to change or add elements.
            File.WriteAllText(_copy, edit == null ? text : edit(text));
            Environment.SetEnvironmentVariable("PLCBRIDGE_PROJECT", _copy);
        }

        public void Dispose()
        {
            // ToList takes a snapshot first, because disposing a form removes it from
            // Application.OpenForms during the loop.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                Modal.Run(f.Dispose);
            Environment.SetEnvironmentVariable("PLCBRIDGE_PROJECT", _oldProject);
            File.Delete(_copy);
        }

        /// <summary>
        /// Gets the message text for the id and fills its placeholders; for example,
        /// Msg("MSG_36016", 5) puts 5 into the text.
        /// </summary>
        protected static string Msg(string id, params object[] args) => string.Format(Languange.GetString(id, "PLCWinForm", "MSG"), args);

        protected static XmlElement Xml(string xml)
        {
            var doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.DocumentElement;
        }

        /// <summary>Raises KeyPress on the box as a typed key would; true when the key got through.</summary>
        protected static bool Type(Control box, char c)
        {
            var e = new KeyPressEventArgs(c);
            // OnKeyPress is protected, so it is called by reflection; the control's KeyPress
            // handlers refuse a key by setting Handled. The call does not insert the character
            // into Text.
            typeof(Control).GetMethod("OnKeyPress", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box, new object[] { e });
            return !e.Handled;
        }

        /// <summary>An answer for the variable picker: choose that entry and press OK.</summary>
        protected static Action<Form> Pick(string name) => f =>
        {
            Modal.Find<ListBox>(f, "lstVars").SelectedItem = name;
            Modal.Find<Button>(f, "btnOK").PerformClick();
        };

        protected static readonly Action<Form> CreateOk = f => Modal.Find<Button>(f, "btnOK").PerformClick();
    }

    public class EthernetCfgTests : EthernetTestBase
    {
        /// <summary>
        /// A protocol 0 link with Id 0, timeout 800 and the enable variable on; tests derive other
        /// links from it by replacing the EnCtrl or Protocol attribute text.
        /// </summary>
        private const string MasterLink = "<EthernetLink Id=\"0\" VarName=\"MB_TCP_MST_0\" Protocol=\"0\" Ip=\"192.168.1.1\" Port=\"502\" Timeout=\"800\" ConnNum=\"0\" CtrlVarReal=\"GVL.gbLinkEnable\" EnCtrl=\"true\" />";

        /// <summary>
        /// The form opened last; Open overwrites it without disposing, and the base Dispose closes
        /// every form still open.
        /// </summary>
        private EthernetCfgForm _form;

        private EthernetCfgForm Open(string xml = null)
        {
            _form = new EthernetCfgForm();
            // The XML is loaded before Show, so the fields are already filled when the form first
            // appears.
            if (xml != null) _form.LoadFormData(xml);
            _form.Show();
            Application.DoEvents();
            return _form;
        }

        private T Get<T>(string name) where T : Control => Modal.Find<T>(_form, name);

        private string Result()
        {
            string xml = string.Empty;
            // GetFormStructData writes the link XML into the ref string, which starts empty.
            _form.GetFormStructData(ref xml);
            return xml;
        }

        /// <summary>
        /// Presses OK; answers are handed to Modal.Run for the windows the press opens.
        /// </summary>
        private System.Collections.Generic.List<string> ClickOk(params Action<Form>[] answers) => Modal.Run(Get<Button>("_butOK").PerformClick, answers);

        // A new link of each protocol with its defaults; OK gives its XML.
        [Theory]
        [InlineData(0, "0", "192.168.1.2", "502", "500", "0", "MB_TCP_MST_1")]
        [InlineData(1, "1", "", "10500", "0", "1", "MB_TCP_SLV_1")]
        [InlineData(2, "2", "", "10500", "0", "1", "MB_FREE_TCP_SLV_1")]
        public void NewLinkOfEachProtocolGivesItsXml(int index, string protocol, string ip, string port, string timeout, string conn, string name)
        {
            Open();
            Get<ComboBox>("_cmbProtocolType").SelectedIndex = index;
            // Slave protocols get port 10500; OkCheckRefusesWithItsMessage shows that port 502 is
            // refused with MSG_36003 for protocol 1.
            if (index > 0) Get<TextBox>("_edtPort").Text = "10500";
            Assert.Empty(ClickOk());
            Assert.Equal(DialogResult.OK, _form.DialogResult);
            XmlElement link = Xml(Result());
            // 4294967295 is uint.MaxValue (2^32 − 1), the Id given to a new link, unlike the
            // loaded link's "0" checked later.
            Assert.Equal(new[] { protocol, ip, port, timeout, conn, name, "4294967295" },
                new[] { "Protocol", "Ip", "Port", "Timeout", "ConnNum", "VarName", "Id" }.Select(link.GetAttribute));
            // A new link carries an OperCfg child, while a loaded link without one gives none back
            // (see LoadedLinkIsShownEditedAndGivenBack).
            Assert.NotNull(link["OperCfg"]);
        }

        // A loaded link is shown, changed and given back as its link part.
        [Fact]
        public void LoadedLinkIsShownEditedAndGivenBack()
        {
            Open(MasterLink);
            // The IP is read through GetIpText because it is spread over the octet boxes inside
            // _panelIpAddress.
            Assert.Equal("192.168.1.1", _form.GetIpText());
            Assert.Equal("800", Get<TextBox>("_edtTimeOut").Text);
            Assert.Equal("GVL.gbLinkEnable", Get<TextBox>("_edtElement").Text);
            _form.SetIpText("192.168.1.7");
            Get<TextBox>("_edtTimeOut").Text = "1500";
            Assert.Empty(ClickOk());
            XmlElement link = Xml(Result());
            Assert.Equal(new[] { "0", "192.168.1.7", "502", "1500", "GVL.gbLinkEnable", "true" },
                new[] { "Id", "Ip", "Port", "Timeout", "CtrlVarReal", "EnCtrl" }.Select(link.GetAttribute));
            Assert.Null(link["OperCfg"]);
        }

        // Each OK check refuses with its message and keeps the dialog open.
        [Theory]
        [InlineData(0, "", "500", "192.168.1.2", "MSG_36002")]
        [InlineData(0, "0", "500", "192.168.1.2", "MSG_36011")]
        [InlineData(0, "502", "50", "192.168.1.2", "MSG_36012", 100, 10000)]
        [InlineData(0, "502", "", "192.168.1.2", "MSG_36051", 100, 10000)]
        [InlineData(0, "502", "500", "192.168.1", "MSG_36013")]
        [InlineData(0, "502", "500", "192.168.1.1", "MSG_36003")]
        [InlineData(1, "502", "", "", "MSG_36003")]
        [InlineData(2, "9999", "", "", "MSG_36015")]
        public void OkCheckRefusesWithItsMessage(int index, string port, string timeout, string ip, string msg, params object[] args)
        {
            // args fills the message's placeholders; for example, a timeout of 50 is outside 100
            // to 10000, so MSG_36012 is expected with those two numbers.
            Open();
            Get<ComboBox>("_cmbProtocolType").SelectedIndex = index;
            Get<TextBox>("_edtPort").Text = port;
            // Timeout and IP are set only for the master protocol, since slave protocols disable
            // those boxes.
            if (index == 0)
            {
                Get<TextBox>("_edtTimeOut").Text = timeout;
                _form.SetIpText(ip);
            }
            Assert.Equal(new[] { Msg(msg, args) }, ClickOk());
            // Still visible means the refusal kept the dialog open.
            Assert.True(_form.Visible);
        }

        // The link count per protocol and the slaves' shared connection budget.
        [Fact]
        public void LinkCountAndConnectionBudgetAreChecked()
        {
            Open();
            Get<ComboBox>("_cmbProtocolType").SelectedIndex = 1;
            Get<TextBox>("_edtPort").Text = "10500";
            // The project's other slave links use 2 + 3 = 5 connections; 28 + 5 = 33 is one more
            // than 32, the largest value this box accepts (see TypedValuesAreClamped).
            Get<TextBox>("_edtMaxNet").Text = "28";
            // The other slave links of the project use 2 + 3 connections.
            Assert.Equal(new[] { Msg("MSG_36016", 5) }, ClickOk());
            // Disposed before UseProject, so the next Open works against the edited project.
            _form.Dispose();
            // Enumerable.Range(10, 31) adds 31 protocol 0 links with ids 10 to 40, after which a
            // new default link is refused with MSG_36004 and 32.
            UseProject(t => t.Replace("</PlcProject>", string.Concat(Enumerable.Range(10, 31).Select(i =>
                "<Link id=\"" + i + "\" name=\"M" + i + "\" protocol=\"0\" ip=\"10.0.0." + i + "\" port=\"502\" />")) + "</PlcProject>"));
            Open();
            Assert.Equal(new[] { Msg("MSG_36004", 32) }, ClickOk());
        }

        // The "..." picker fills the enable variable; an unknown name is offered for
        // creation, then accepted on the next OK.
        [Fact]
        public void EnableVariableFromPickerAndAutoCreate()
        {
            Open();
            // With EnCtrl off, the element box and its button are disabled (see
            // LoadedLinkEnablesTheBoxesOfItsProtocol), so the check box is set first.
            Get<CheckBox>("_chkElement").Checked = true;
            Assert.Equal(new[] { "Input Assistant" }, Modal.Run(Get<Button>("_btnElement").PerformClick, Pick("GVL.gbEmergency")));
            Assert.Equal("GVL.gbEmergency", Get<TextBox>("_edtElement").Text);
            // An undeclared name without a prefix: OK offers "Auto Declare", and after CreateOk
            // the box holds it with "GVL." in front.
            Get<TextBox>("_edtElement").Text = "bNewEnable";
            Assert.Equal(new[] { "Auto Declare" }, ClickOk(CreateOk));
            Assert.Equal("GVL.bNewEnable", Get<TextBox>("_edtElement").Text);
            // The first OK only creates the variable and keeps the dialog open, so a second OK is
            // needed to finish.
            Assert.True(_form.Visible);
            Assert.Empty(ClickOk());
            XmlElement link = Xml(Result());
            Assert.Equal("GVL.bNewEnable", link.GetAttribute("CtrlVarReal"));
            Assert.Equal("true", link.GetAttribute("EnCtrl"));
        }

        // Cancel and the title-bar close ask before discarding a change.
        [Fact]
        public void CancelAndCloseAskBeforeDiscarding()
        {
            Open(MasterLink);
            // An unchanged loaded link closes on Cancel without any question.
            Assert.Empty(Modal.Run(Get<Button>("_butCancel").PerformClick));
            Open(MasterLink);
            // The change is made by a typed key, which counts as an edit for the discard question.
            Type(Get<TextBox>("_edtPort"), '3');
            Assert.Equal(new[] { Msg("MSG_36006") }, Modal.Run(Get<Button>("_butCancel").PerformClick, Modal.Reply(DialogResult.Cancel)));
            Assert.True(_form.Visible);
            Assert.Equal(new[] { Msg("MSG_36006") }, Modal.Run(_form.Close, Modal.Reply(DialogResult.Cancel)));
            Assert.True(_form.Visible);
            // Confirming the discard closes the dialog with DialogResult.Cancel.
            Assert.Equal(new[] { Msg("MSG_36006") }, Modal.Run(_form.Close, Modal.Reply(DialogResult.OK)));
            Assert.Equal(DialogResult.Cancel, _form.DialogResult);
            Assert.False(_form.Visible);
        }

        // Read-only mode locks every field and OK.
        [Fact]
        public void ReadOnlyLocksTheDialog()
        {
            Open(MasterLink);
            _form.FormSetReadOnly(true);
            Assert.All(new Control[] { Get<ComboBox>("_cmbProtocolType"), Get<TextBox>("_edtPort"), Get<TextBox>("_edtTimeOut"), Get<Panel>("_panelIpAddress"), Get<Button>("_btnElement"), Get<Button>("_butOK") },
                c => Assert.False(c.Enabled));
        }

        // Opened as the host opens an unlocked dialog (no FormSetReadOnly call), a loaded
        // link enables the boxes of its protocol only.
        [Fact]
        public void LoadedLinkEnablesTheBoxesOfItsProtocol()
        {
            // Compared in this order; the second link keeps EnCtrl="true", so its element box and
            // button are on.
            string[] boxes = { "_panelIpAddress", "_edtTimeOut", "_edtMaxNet", "_edtElement", "_btnElement" };
            Open(MasterLink.Replace("EnCtrl=\"true\"", "EnCtrl=\"false\""));
            Assert.Equal(new[] { true, true, false, false, false }, boxes.Select(b => Get<Control>(b).Enabled));
            Open(MasterLink.Replace("Protocol=\"0\"", "Protocol=\"1\""));
            Assert.Equal(new[] { false, false, true, true, true }, boxes.Select(b => Get<Control>(b).Enabled));
        }

        // While monitoring, a changed link needs confirmation; Cancel keeps the dialog.
        [Fact]
        public void MonitoringAsksBeforeApplyingAChange()
        {
            // Monitoring is switched on in the project before the form opens.
            UseProject(t => t.Replace("monitoring=\"false\"", "monitoring=\"true\""));
            Open(MasterLink);
            Get<TextBox>("_edtTimeOut").Text = "900";
            // The key goes only through KeyPress, so the timeout text stays "900" while the link
            // counts as changed.
            Type(Get<TextBox>("_edtTimeOut"), '0');
            Assert.Equal(new[] { Msg("MSG_36001") }, ClickOk(Modal.Reply(DialogResult.Cancel)));
            Assert.True(_form.Visible);
            // Answering Cancel leaves no change-in-monitoring flag and keeps the dialog open; OK
            // sets the flag and closes with OK.
            Assert.False(_form.GetIsChangeInMonitoring());
            Assert.Equal(new[] { Msg("MSG_36001") }, ClickOk(Modal.Reply(DialogResult.OK)));
            Assert.True(_form.GetIsChangeInMonitoring());
            Assert.Equal(DialogResult.OK, _form.DialogResult);
        }

        // Key filters: digits only in the number boxes and the IP octets, names take letters,
        // digits, '_', '.', '[' and ']'.
        [Theory]
        [InlineData("_edtPort", '7', true)]
        [InlineData("_edtPort", 'a', false)]
        [InlineData("_edtTimeOut", '-', false)]
        [InlineData("_edtMaxNet", '.', false)]
        [InlineData("_edtElement", '_', true)]
        [InlineData("_edtElement", '-', false)]
        [InlineData("ip", '9', true)]
        [InlineData("ip", 'x', false)]
        public void KeyFilters(string box, char key, bool passes)
        {
            Open();
            // "ip" stands for the first TextBox inside _panelIpAddress, the first octet.
            Control target = box == "ip" ? Get<Panel>("_panelIpAddress").Controls.OfType<TextBox>().First() : Get<Control>(box);
            Assert.Equal(passes, Type(target, key));
        }

        // Typed values are clamped to the protocol's maximum; the enable name drops characters
        // that cannot be typed.
        [Theory]
        [InlineData(0, "_edtPort", "70000", "65535")]
        [InlineData(1, "_edtPort", "12000", "11000")]
        [InlineData(0, "_edtTimeOut", "20000", "10000")]
        [InlineData(1, "_edtMaxNet", "40", "32")]
        [InlineData(0, "_edtElement", "GVL.a-b c", "GVL.abc")]
        public void TypedValuesAreClamped(int index, string box, string typed, string shown)
        {
            Open();
            Get<ComboBox>("_cmbProtocolType").SelectedIndex = index;
            Get<CheckBox>("_chkElement").Checked = true;
            // Setting Text runs the box's change handling; for example, 70000 becomes 65535 for
            // the master port, and 12000 becomes 11000 for a slave port.
            Get<TextBox>(box).Text = typed;
            Assert.Equal(shown, Get<TextBox>(box).Text);
        }
    }
}
