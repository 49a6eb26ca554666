/*
 * Dialog that edits one Ethernet link as a Modbus TCP master, Modbus TCP slave or Modbus free-TCP
 * slave (the PTOTOCOL_TYPE values), with IP, port, timeout, connection count and an optional BOOL
 * control variable. LoadFormData fills the controls from the link's XML and sets _bIsLoad, and
 * GetFormStructData turns the controls back into XML. On OK, Button2Click checks conflicts through
 * PlcBridge.ManageWrapper, then runs CheckData, and closes with DialogResult.OK only when every
 * check passes. While typing, the TextChanged, KeyPress and paste handlers clamp the numeric
 * fields and set _dataChange, which Cancel and FormClosing use to ask before discarding edits.
 * _protocolType holds the last accepted combo index and drives both the field layout and the link
 * name that CreateLinkVarName generates.
 */
using CsP6_EthernetStructDefine;
using PLCWinForm.EtherNet_LX6.EhternetOperCfg;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using PlcBridge;
using PLCWinForm.Base;

namespace PLCWinForm.EtherNet_LX6.EthernetCfg
{
	public class EthernetCfgForm : Form
	{
		/// <summary>
		/// Identifies this dialog as the link configuration form; GetFormStructData passes the same
		/// FORM_TYPE value to XmlStructConverter.GetXML when editing a loaded link.
		/// </summary>
		public const FORM_TYPE _formType = FORM_TYPE.LINK_CFG_FORM;

		/// <summary>
		/// Set by every edit handler and cleared at the end of LoadFormData; OK, Cancel and
		/// FormClosing read it to decide whether to ask the user before continuing.
		/// </summary>
		private bool _dataChange;

		/// <summary>
		/// Keeps the XML string last passed to LoadFormData.
		/// </summary>
		private string _originalData = string.Empty;

		/// <summary>
		/// Parsed by LoadFormData and replaced with a fresh document in each GetFormStructData
		/// call, so it holds whichever XML was handled last.
		/// </summary>
		private XmlDocument _xmlDoc;

		/// <summary>
		/// -1 until LoadFormData sets it from the loaded struct; it is passed to the bridge count
		/// and repetition checks and written back as the link Id.
		/// </summary>
		private int _linkId;

		/// <summary>
		/// True when the OK or Cancel button started the close, so FormClosing skips its own
		/// discard prompt.
		/// </summary>
		private bool _isBtuClick;

		private string _linkVarName;

		/// <summary>
		/// Last combo index the selection handler accepted; comparing against it lets the handler
		/// ignore re-selection of the same protocol and programmatic resets.
		/// </summary>
		private int _protocolType;

		private bool _isMonitoring;

		/// <summary>
		/// Set only when the user confirms saving changes while the program is being monitored;
		/// exposed through GetIsChangeInMonitoring.
		/// </summary>
		private bool _dataIsChangedInMonitoring;

		private IContainer components;

		private CheckBox _chkElement;

		private Button _btnElement;

		private Label _sttIp;

		private Label _sttPort;

		private TextBox _edtPort;

		private TextBox _edtTimeOut;

		private TextBox _edtElement;

		private Label _sttTimeOut;

		private ComboBox _cmbProtocolType;

		private Label _sttProtocolType;

		private Button _butOK;

		private Button _butCancel;

		private Label _sttMaxNet;

		private TextBox _edtMaxNet;

		private GroupBox _groupBox1;

		private SaveFileDialog _saveFileDialog1;

		private BackgroundWorker _backgroundWorker1;

		/// <summary>
		/// False for a new link and true after LoadFormData; it selects the FORM_TYPE used for XML,
		/// the id given to the bridge checks, and whether switching from master asks for
		/// confirmation.
		/// </summary>
		private bool _bIsLoad;

		/// <summary>
		/// Custom IP editor built at run time by InitSubIPBox inside _panelIpAddress, not by
		/// InitializeComponent.
		/// </summary>
		private SubIPBox _edtIp = null;

		private Panel _panelIpAddress;
        public EthernetCfgForm()
		{
			// InitSubIPBox must run after InitializeComponent because it needs _panelIpAddress to
			// exist.
			InitializeComponent();
			InitSubIPBox();
			ShowInTaskbar = false;
			// _protocolType starts at 0, so the SelectedIndexChanged event raised here returns at
			// once and leaves the designer defaults in place.
			_cmbProtocolType.SelectedIndex = 0;
			_bIsLoad = false;
			StartPosition = FormStartPosition.CenterScreen;
			_butOK.Focus();
			_xmlDoc = new XmlDocument();
			_linkId = -1;
			_dataChange = false;
		}

		public string GetIpText()
		{
			// Removes every space character from the IP editor's text before returning it.
			return _edtIp.Text.Replace(" ", string.Empty);
		}

		public void SetIpText(string strTemp)
		{
			_edtIp.Text = strTemp;
		}

		public bool GetIsChangeInMonitoring()
		{
			return _dataIsChangedInMonitoring;
		}

		public int GetProtocolType()
		{
			// Returns the combo index (0 master, 1 slave, 2 free-TCP slave), not the PTOTOCOL_TYPE
			// value.
			return _cmbProtocolType.SelectedIndex;
		}

		public string GetPortText()
		{
			return _edtPort.Text;
		}

		public int LoadFormData(string sXMLData)
		{
			_originalData = sXMLData;
			Ethernet_LINK_T sLinkData = default(Ethernet_LINK_T);
			// LoadXml throws on malformed XML, so an invalid string leaves the form without
			// _linkId or _bIsLoad set.
			_xmlDoc.LoadXml(sXMLData);
			XmlStructConverter.XMLToStruct(_xmlDoc, ref sLinkData);
			_linkId = (int)sLinkData.Id;
			_linkVarName = sLinkData.VarName;
			base.Text = Languange.GetString("STR_36050", "PLCWinForm", "STR") + _linkVarName;
			if (sLinkData.Protocol == PTOTOCOL_TYPE.MODBUSTCP_MASTER)
			{
				// Setting the index raises ComboBox1SelectedIndexChanged, which may write defaults
				// into the fields; the assignments that follow overwrite those defaults with the
				// loaded values.
				_cmbProtocolType.SelectedIndex = 0;
				_edtIp.Enabled = true;
				_edtIp.Text = sLinkData.Ip;
				SetEnabled(_edtPort, enable: true);
				_edtPort.Text = sLinkData.Port.ToString();
				_chkElement.Enabled = true;
				SetEnabled(_edtTimeOut, enable: true);
				SetEnabled(_edtMaxNet, enable: false);
				_edtTimeOut.Text = sLinkData.Timeout.ToString();
				_edtElement.Text = sLinkData.CtrlVarReal;
				_chkElement.Checked = sLinkData.EnCtrl;
			}
			else if (sLinkData.Protocol == PTOTOCOL_TYPE.MODBUSTCP_SLAVE || sLinkData.Protocol == PTOTOCOL_TYPE.MODBUSFREETCP_SLAVE)
			{
				if (sLinkData.Protocol == PTOTOCOL_TYPE.MODBUSTCP_SLAVE)
				{
					_cmbProtocolType.SelectedIndex = 1;
				}
				else if (sLinkData.Protocol == PTOTOCOL_TYPE.MODBUSFREETCP_SLAVE)
				{
					_cmbProtocolType.SelectedIndex = 2;
				}
				// Slave links have no remote IP or timeout, so those boxes are emptied and
				// disabled, while the connection count box is enabled and filled.
				_edtIp.Enabled = false;
				_edtIp.Clear();
				SetEnabled(_edtPort, enable: true);
				_edtPort.Text = sLinkData.Port.ToString();
				_edtElement.Text = sLinkData.CtrlVarReal;
				_edtTimeOut.Clear();
				_chkElement.Enabled = true;
				SetEnabled(_edtTimeOut, enable: false);
				_chkElement.Checked = sLinkData.EnCtrl;
				SetEnabled(_edtMaxNet, enable: true);
				_edtMaxNet.Text = sLinkData.ConnNum.ToString();
			}
			// Set only after the fields are filled, so protocol changes raised during loading
			// never show the switch-from-master confirmation.
			_bIsLoad = true;
			// Cleared last because the selection, text and checkbox events raised above all set
			// it.
			_dataChange = false;
			return 0;
		}

		/// <summary>
		/// Builds the XML for the current control values and always returns 0; the string is
		/// emptied first, so callers never see stale content.
		/// </summary>
		public int GetFormStructData(ref string sXMLData)
		{
			sXMLData = string.Empty;
			Ethernet_LINK_T struData = default(Ethernet_LINK_T);
			if (_cmbProtocolType.SelectedIndex == 0)
			{
				struData.Protocol = PTOTOCOL_TYPE.MODBUSTCP_MASTER;
				struData.Ip = _edtIp.Text;
				// uint.TryParse writes 0 on failure, so an empty or non-numeric port or timeout is
				// stored as 0.
				uint.TryParse(_edtPort.Text, out struData.Port);
				uint.TryParse(_edtTimeOut.Text, out struData.Timeout);
				struData.CtrlVarReal = _edtElement.Text;
				struData.EnCtrl = _chkElement.Checked;
			}
			else if (1 == _cmbProtocolType.SelectedIndex || 2 == _cmbProtocolType.SelectedIndex)
			{
				if (1 == _cmbProtocolType.SelectedIndex)
				{
					struData.Protocol = PTOTOCOL_TYPE.MODBUSTCP_SLAVE;
				}
				else if (2 == _cmbProtocolType.SelectedIndex)
				{
					struData.Protocol = PTOTOCOL_TYPE.MODBUSFREETCP_SLAVE;
				}
				uint.TryParse(_edtPort.Text, out struData.Port);
				uint.TryParse(_edtMaxNet.Text, out struData.ConnNum);
				struData.CtrlVarReal = _edtElement.Text;
				struData.EnCtrl = _chkElement.Checked;
			}
			// The operation dictionary is always written empty here.
			struData.EthernetOperCfg.DicOpet = new Dictionary<uint, Ethernet_OPER_T>();
			// Regenerates the link name from _protocolType, so the name read by LoadFormData is
			// replaced on every call.
			CreateLinkVarName();
			struData.VarName = _linkVarName;
			struData.Id = (uint)_linkId;
			_xmlDoc = new XmlDocument();
			// A loaded link is written with LINK_CFG_FORM and a new one with ALL_CFG.
			if (_bIsLoad)
			{
				XmlStructConverter.GetXML(ref _xmlDoc, ref struData, FORM_TYPE.LINK_CFG_FORM);
			}
			else
			{
				XmlStructConverter.GetXML(ref _xmlDoc, ref struData, FORM_TYPE.ALL_CFG);
			}
			sXMLData = _xmlDoc.OuterXml;
			return 0;
		}

		/// <summary>
		/// Enables or disables every editable control together; OK is disabled too, so a read-only
		/// dialog can only be cancelled or closed.
		/// </summary>
		public void FormSetReadOnly(bool isReadOnly)
		{
			_cmbProtocolType.Enabled = !isReadOnly;
			SetEnabled(_cmbProtocolType, !isReadOnly);
			_edtIp.Enabled = !isReadOnly;
			SetEnabled(_edtPort, !isReadOnly);
			SetEnabled(_edtTimeOut, !isReadOnly);
			SetEnabled(_edtMaxNet, !isReadOnly);
			_chkElement.Enabled = !isReadOnly;
			SetEnabled(_edtElement, !isReadOnly);
			_btnElement.Enabled = !isReadOnly;
			_butOK.Enabled = !isReadOnly;
		}

		public void SetMonitoring(bool isMonitoring)
		{
			_isMonitoring = isMonitoring;
		}

		public Form GetForm()
		{
			return this;
		}

		/// <summary>
		/// Escape closes the form without marking a button click, so FormClosing still asks about
		/// unsaved edits.
		/// </summary>
		protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
		{
			if (keyData == Keys.Escape)
			{
				Close();
				return true;
			}
			return base.ProcessCmdKey(ref msg, keyData);
		}

		private void TextBox1TextChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Clamps the port while typing: master allows 0–65535 and both slave types allow 0–11000.
		/// Writing Text raises this handler again, so an invalid value loses its last character on
		/// each pass until it parses. Example: master "70000" parses as 70000 &gt; 65535 and
		/// becomes "65535"; slave "12000" becomes "11000".
		/// </summary>
		private void PortTextBox1TextChanged(object sender, EventArgs e)
		{
			if (!(sender is TextBox textBox))
			{
				return;
			}
			string text = textBox.Text;
			if (_cmbProtocolType.SelectedIndex == 0)
			{
				if (!int.TryParse(text, out var result) || result < 0 || result > 65535 || text.Length > 5)
				{
					// When TryParse fails, result is 0, so only a real over-range number takes
					// this clamp branch.
					if (result > 65535)
					{
						textBox.Text = "65535";
					}
					else if (text.Length > 1)
					{
						textBox.Text = text.Substring(0, text.Length - 1);
					}
					else
					{
						textBox.Text = string.Empty;
					}
					textBox.SelectionStart = textBox.Text.Length;
					return;
				}
			}
			else if ((_cmbProtocolType.SelectedIndex == 1 || _cmbProtocolType.SelectedIndex == 2) && (!int.TryParse(text, out var result2) || result2 < 0 || result2 > 11000 || text.Length > 5))
			{
				if (result2 > 11000)
				{
					textBox.Text = "11000";
				}
				else if (text.Length > 1)
				{
					textBox.Text = text.Substring(0, text.Length - 1);
				}
				else
				{
					textBox.Text = string.Empty;
				}
				textBox.SelectionStart = textBox.Text.Length;
			}
		}

		/// <summary>
		/// On Ctrl+V, inserts the clipboard text at the caret and warns if the result would not be
		/// a port within the current protocol's range.
		/// </summary>
		private void EdtPort_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if (sender is TextBox textBox && e.Control && e.KeyCode == Keys.V)
			{
				string clipboardText = Clipboard.GetText();
				string pastedText = textBox.Text.Insert(textBox.SelectionStart, clipboardText);
				if (!int.TryParse(pastedText, out var result) || result < 0 || (((_cmbProtocolType.SelectedIndex == 1 || _cmbProtocolType.SelectedIndex == 2) && result > 11000) || (_cmbProtocolType.SelectedIndex == 0 && result > 65535)))
				{
					e.IsInputKey = false;
					MessageBox.Show(Languange.GetString("MSG_36000", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
		}

		/// <summary>
		/// Opens the variable input helper limited to BOOL variables; a non-negative return means a
		/// choice was made, which is copied into the box and counts as an edit.
		/// </summary>
		private void Button3Click(object sender, EventArgs e)
		{
			string text = _edtElement.Text;
			List<string> list = new List<string> { "BOOL" };
			if (PlcBridge.ManageWrapper.showVarInputHelp(ref text, list) >= 0)
			{
				_edtElement.Text = text;
				_dataChange = true;
			}
		}

		/// <summary>
		/// OK handler. Checks run in this order: port present, IP/port not repeated, link count
		/// within the protocol's limit, total slave connections within 32, then CheckData. Each
		/// failure shows a message, focuses a control and keeps the dialog open.
		/// </summary>
		private void Button2Click(object sender, EventArgs e)
		{
			// The connection box is empty for a master, so connNum is 0 there.
			int.TryParse(_edtMaxNet.Text, out var connNum);
			int valSrv = 0;
			int maxLinks = 0;
			if (_cmbProtocolType.SelectedIndex == 0)
			{
				// maxLinks is passed by ref to the overflow check below, and its value after that
				// call is the number shown in the limit message.
				maxLinks = 32;
			}
			else if (_cmbProtocolType.SelectedIndex == 1 || _cmbProtocolType.SelectedIndex == 2)
			{
				maxLinks = 64;
			}
			// A loaded link passes its own id, while a new link passes -1.
			if (_bIsLoad)
			{
				PlcBridge.ManageWrapper.CEther_getSlaveConnNumCount(_linkId, ref valSrv);
			}
			else
			{
				PlcBridge.ManageWrapper.CEther_getSlaveConnNumCount(-1, ref valSrv);
			}
			if (string.IsNullOrEmpty(_edtPort.Text) || !uint.TryParse(_edtPort.Text, out var port))
			{
				MessageBox.Show(Languange.GetString("MSG_36002", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				_edtPort.Focus();
				_edtPort.Select();
			}
			else
			{
				// Only enType is used; for an unexpected index the helper falls back to
				// MODBUSTCP_MASTER.
				GetProtocolEnumByComboxIndex(_cmbProtocolType.SelectedIndex, out var enType);
				if (PlcBridge.ManageWrapper.CEthernet_IPAndPortRepetition(_edtIp.Text, port, (uint)_linkId, _bIsLoad) < 0)
				{
					MessageBox.Show(Languange.GetString("MSG_36003", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					_edtPort.Focus();
					_edtPort.Select();
				}
				else if (PlcBridge.ManageWrapper.CEther_linkCountIfOverflowByProtocol((int)enType, ref maxLinks, _linkId) < 0)
				{
					if (_cmbProtocolType.SelectedIndex == 0)
					{
						MessageBox.Show(string.Format(Languange.GetString("MSG_36004", "PLCWinForm", "MSG"), maxLinks), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					if (_cmbProtocolType.SelectedIndex == 1 || _cmbProtocolType.SelectedIndex == 2)
					{
						MessageBox.Show(string.Format(Languange.GetString("MSG_36005", "PLCWinForm", "MSG"), maxLinks), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					_butCancel.Focus();
					_butCancel.Select();
				}
				else if (connNum + valSrv > 32)
				{
					MessageBox.Show(string.Format(Languange.GetString("MSG_36016", "PLCWinForm", "MSG"), valSrv), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					_edtMaxNet.Focus();
					_edtMaxNet.Select();
				}
				else
				{
					if (CheckData() != 0)
					{
						return;
					}
					string sXMLData = string.Empty;
					// Building the XML also refreshes _linkVarName and _xmlDoc as side effects.
					GetFormStructData(ref sXMLData);
					// During monitoring, changed data needs explicit confirmation; choosing Cancel
					// keeps the dialog open and clears the monitoring flag.
					if (PlcBridge.ManageWrapper.PLCDataControl_IsPrgMonitoring() && _dataChange)
					{
						if (MessageBox.Show(Languange.GetString("MSG_36001", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) == DialogResult.OK)
						{
							_dataIsChangedInMonitoring = true;
							// _isBtuClick is set before Close so FormClosing does not show the
							// discard prompt again.
							_isBtuClick = true;
							base.DialogResult = DialogResult.OK;
							Close();
						}
						else
						{
							_dataIsChangedInMonitoring = false;
						}
					}
					else
					{
						_isBtuClick = true;
						base.DialogResult = DialogResult.OK;
						Close();
					}
				}
			}
		}

		/// <summary>
		/// Cancel handler: with unsaved edits it asks first, and a refusal returns and keeps the
		/// dialog open.
		/// </summary>
		private void Button1Click(object sender, EventArgs e)
		{
			if (_dataChange)
			{
				if (MessageBox.Show(Languange.GetString("MSG_36006", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) != DialogResult.OK)
				{
					return;
				}
				_isBtuClick = true;
				base.DialogResult = DialogResult.Cancel;
				Close();
			}
			base.DialogResult = DialogResult.Cancel;
			_isBtuClick = true;
			Close();
		}

		/// <summary>
		/// Ticking the checkbox enables the variable box and helper button; unticking clears the
		/// variable and disables both.
		/// </summary>
		private void ChkElementCheckedChanged(object sender, EventArgs e)
		{
			_dataChange = true;
			if (_chkElement.Checked)
			{
				_btnElement.Enabled = true;
				SetEnabled(_edtElement, enable: true);
				return;
			}
			_edtElement.Clear();
			_btnElement.Enabled = false;
			SetEnabled(_edtElement, enable: false);
		}

		private void EdtIpMaskInputRejected(object sender, MaskInputRejectedEventArgs e)
		{
		}

		/// <summary>
		/// Protocol change handler. It returns early when the index matches _protocolType, so the
		/// programmatic reset below, which runs while _protocolType is still 0, re-enters and
		/// returns without changing anything.
		/// </summary>
		private void ComboBox1SelectedIndexChanged(object sender, EventArgs e)
		{
			if (_protocolType == _cmbProtocolType.SelectedIndex)
			{
				return;
			}
			_dataChange = true;
			if (_cmbProtocolType.SelectedIndex == 0)
			{
				_edtIp.Enabled = true;
				SetEnabled(_edtPort, enable: true);
				_chkElement.Enabled = true;
				SetEnabled(_edtTimeOut, enable: true);
				SetEnabled(_edtMaxNet, enable: false);
				_edtMaxNet.Text = string.Empty;
				// Choosing master resets timeout to "500" and the IP to the default, then asks the
				// bridge for an IP through CEther_getIPNotRepeated and shows what it returns.
				_edtTimeOut.Text = "500";
				_edtIp.Text = "192.168.1.1";
				string ptrIpaddr = _edtIp.Text;
				PlcBridge.ManageWrapper.CEther_getIPNotRepeated(ref ptrIpaddr);
				_edtIp.Text = ptrIpaddr;
				_protocolType = _cmbProtocolType.SelectedIndex;
			}
			else if (_cmbProtocolType.SelectedIndex == 1 || _cmbProtocolType.SelectedIndex == 2)
			{
				// The confirmation appears only for a loaded master being switched to a slave
				// type; switching between slave types or on a new link goes through without
				// asking.
				if (_bIsLoad && _protocolType == 0 && MessageBox.Show(Languange.GetString("MSG_36007", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) != DialogResult.OK)
				{
					_cmbProtocolType.SelectedIndex = 0;
					_protocolType = _cmbProtocolType.SelectedIndex;
					return;
				}
				_edtIp.Enabled = false;
				_edtIp.Clear();
				_edtTimeOut.Clear();
				_edtMaxNet.Clear();
				_chkElement.Enabled = true;
				SetEnabled(_edtTimeOut, enable: false);
				SetEnabled(_edtMaxNet, enable: true);
				// A slave type starts with one connection.
				_edtMaxNet.Text = "1";
				_protocolType = _cmbProtocolType.SelectedIndex;
			}
		}

		/// <summary>
		/// Limits the control variable to 256 characters, then removes any character not allowed in
		/// a variable path. Writing the filtered text raises this handler again, but that pass has
		/// nothing left to remove. Example: "a-b.c" becomes "ab.c" and the caret is capped at the
		/// new length.
		/// </summary>
		private void EdtElementTextChanged(object sender, EventArgs e)
		{
			if (!(sender is TextBox textBox))
			{
				return;
			}
			string text = textBox.Text;
			if (text.Length > 256)
			{
				textBox.Text = text.Substring(0, 256);
				textBox.SelectionStart = textBox.Text.Length;
				MessageBox.Show(Languange.GetString("MSG_36008", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
			}
			string currentText = textBox.Text;
			string filteredText = string.Empty;
			foreach (char c in currentText)
			{
				bool isNameChar = char.IsControl(c) || char.IsDigit(c) || char.IsLetter(c) || c == '_' || c == '.' || c == '[' || c == ']';
				bool isOtherLetter = char.GetUnicodeCategory(c) == UnicodeCategory.OtherLetter;
				if (isNameChar || isOtherLetter)
				{
					filteredText += c;
				}
			}
			if (filteredText != currentText)
			{
				int selectionStart = textBox.SelectionStart;
				textBox.Text = filteredText;
				textBox.SelectionStart = Math.Min(selectionStart, filteredText.Length);
			}
		}

		/// <summary>
		/// Form Load handler that puts focus on OK.
		/// </summary>
		private void InitModbusTcpLoad(object sender, EventArgs e)
		{
			_butOK.Select();
			_butOK.Focus();
		}

		private void InitSubIPBox()
		{
			_edtIp = new SubIPBox();
			_edtIp.TextChangeEvent += delegate
			{
				_dataChange = true;
			};
			_edtIp.InitSubIpTxtBox(_panelIpAddress, false);
			_edtIp.Text = "192.168.1.1";
			// Clears the active control after building the IP editor, leaving no control focused
			// at this point.
			ActiveControl = null;
			string ptrIpaddr = _edtIp.Text;
			PlcBridge.ManageWrapper.CEther_getIPNotRepeated(ref ptrIpaddr);
			_edtIp.Text = ptrIpaddr;
		}

		/// <summary>
		/// Returns the index of the last digit in text, or -1 when there is none; for "ab3c" it
		/// returns 2.
		/// </summary>
		private int FindLastDigitIndex(string text)
		{
			for (int i = text.Length - 1; i >= 0; i--)
			{
				if (char.IsDigit(text[i]))
				{
					return i;
				}
			}
			return -1;
		}

		private bool IsValidIPv4(string ipAddress)
		{
			if (string.IsNullOrWhiteSpace(ipAddress))
			{
				return false;
			}
			Regex regex = new Regex("^\\s*((25[0-5]|2[0-4]\\d|1\\d{2}|[1-9]?\\d)\\s*\\.\\s*){3}(25[0-5]|2[0-4]\\d|1\\d{2}|[1-9]?\\d)\\s*$");
			return regex.IsMatch(ipAddress);
		}

		/// <summary>
		/// Validates the fields for the selected protocol and returns 0 when all pass, or -1 after
		/// showing a message and focusing the failing field. Any index other than 0, 1 or 2 returns
		/// -1.
		/// </summary>
		private int CheckData()
		{
			if (_cmbProtocolType.SelectedIndex == 0)
			{
				if (_edtElement.Text == null)
				{
					_edtElement.Text = string.Empty;
				}
				if (_edtPort.Text == null)
				{
					_edtPort.Text = string.Empty;
				}
				string varName = _edtElement.Text;
				List<string> types = new List<string>();
				bool isLoadNameSpace = true;
				int startLoc = 0;
				// Looks up the typed name through the bridge; varName, isLoadNameSpace and types
				// are all updated by ref and used by the checks below.
				int returnVal = PlcBridge.ManageWrapper.getVarInfoByName(ref varName, ref isLoadNameSpace, ref types, ref startLoc, 0);
				string m_serror = string.Empty;
				// For an unknown name, a "prefix.name" form must start with a global POU; a name
				// without a dot goes into the default global POU, and a leading dot is rejected.
				if (_chkElement.Checked && _edtElement.Text.Length != 0 && returnVal < 0)
				{
					string qualifiedName = string.Empty;
					string shortName = varName;
					string pouName = string.Empty;
					if (varName.IndexOf('.') > 0)
					{
						string prefix = varName.Substring(0, varName.IndexOf('.'));
						if (PlcBridge.ManageWrapper.CVarDataMgr_isGlobalPou(prefix) >= 0)
						{
							shortName = varName.Substring(varName.IndexOf('.') + 1);
							pouName = prefix;
						}
						else
						{
							MessageBox.Show(Languange.GetString("MSG_36009", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
							_edtElement.Focus();
							_edtElement.Select();
							return -1;
						}
					}
					else
					{
						PlcBridge.ManageWrapper.CVarDataMgr_getDefGlobalPou(ref pouName);
					}
					if (varName.IndexOf('.') == 0 || PlcBridge.ManageWrapper.CVarDataMgr_isValidVarName(shortName, ref m_serror) < 0)
					{
						MessageBox.Show(Languange.GetString("MSG_36009", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						_edtElement.Focus();
						_edtElement.Select();
						return -1;
					}
					types.Add(string.Empty);
					string blockType = string.Empty;
					string dataType = "BOOL";
					qualifiedName = pouName + "." + shortName;
					// Offers to create the missing variable as BOOL. Even after it is created, the
					// method returns -1 with the qualified name in the box, so OK must be pressed
					// again.
					if (PlcBridge.ManageWrapper.showCVarAutoCreateDlg(IntPtr.Zero, qualifiedName, ref blockType, ref pouName, ref dataType, false, false) >= 0)
					{
						qualifiedName = pouName + "." + shortName;
						_edtElement.Text = qualifiedName;
						varName = qualifiedName;
						types[0] = "BOOL";
						return -1;
					}
					_edtElement.Focus();
					_edtElement.Select();
					return -1;
				}
				if (_chkElement.Checked && _edtElement.Text.Length != 0 && PlcBridge.ManageWrapper.CVarDataMgr_isValidVarName(varName, ref m_serror) < 0)
				{
					_edtElement.Text = varName;
					// For a resolved name: when isLoadNameSpace stays true the first type must be
					// BOOL; otherwise there must be at least two types and the second must be BIT.
					if (isLoadNameSpace && types.Count() > 0 && types[0] != "BOOL")
					{
						MessageBox.Show(Languange.GetString("MSG_36009", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						_edtElement.Focus();
						_edtElement.Select();
						return -1;
					}
					if (!isLoadNameSpace && types.Count() > 1 && types[1] != "BIT")
					{
						MessageBox.Show(Languange.GetString("MSG_36009", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						_edtElement.Focus();
						_edtElement.Select();
						return -1;
					}
					if (!isLoadNameSpace && types.Count() <= 1)
					{
						MessageBox.Show(Languange.GetString("MSG_36009", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						_edtElement.Focus();
						_edtElement.Select();
						return -1;
					}
				}
				if (_chkElement.Checked && _edtElement.Text.Length == 0)
				{
					MessageBox.Show(Languange.GetString("MSG_36010", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					_edtElement.Focus();
					_edtElement.Select();
					return -1;
				}
				// Master port must be 1–65535; an empty box and an out-of-range value show
				// different messages.
				if (_edtPort.Text.Length == 0 || !int.TryParse(_edtPort.Text, out var port) || port > 65535 || port < 1)
				{
					if (_edtPort.Text.Length == 0)
					{
						MessageBox.Show(Languange.GetString("MSG_36048", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					else
					{
						MessageBox.Show(Languange.GetString("MSG_36011", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					}
					_edtPort.Focus();
					_edtPort.Select();
					return -1;
				}
				if (_edtTimeOut.Text.Length == 0)
				{
					MessageBox.Show(string.Format(Languange.GetString("MSG_36051", "PLCWinForm", "MSG"), 100, 10000), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					_edtTimeOut.Focus();
					_edtTimeOut.Select();
					return -1;
				}
				// Master timeout must lie between 100 and 10000 inclusive; for example 50 or 12000
				// is rejected.
				if (!int.TryParse(_edtTimeOut.Text, out var timeout) || _edtTimeOut.Text.Length == 0 || timeout > 10000 || timeout < 100 || (_cmbProtocolType.SelectedIndex == 0 && _edtTimeOut.Text.Length == 0))
				{
					MessageBox.Show(string.Format(Languange.GetString("MSG_36012", "PLCWinForm", "MSG"), 100, 10000), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					_edtTimeOut.Focus();
					_edtTimeOut.Select();
					return -1;
				}
				if (!IsValidIPv4(_edtIp.Text) && _cmbProtocolType.SelectedIndex == 0)
				{
					MessageBox.Show(Languange.GetString("MSG_36013", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					_edtIp.Focus();
					_edtIp.Select();
					return -1;
				}
				return 0;
			}
			if (_cmbProtocolType.SelectedIndex == 1 || _cmbProtocolType.SelectedIndex == 2)
			{
				if (_edtPort.Text == null)
				{
					_edtPort.Text = string.Empty;
				}
				if (_edtElement.Text == null)
				{
					_edtElement.Text = string.Empty;
				}
				string varName = _edtElement.Text;
				List<string> types = new List<string>();
				bool isLoadNameSpace = true;
				int startLoc = 0;
				int returnVal = PlcBridge.ManageWrapper.getVarInfoByName(ref varName, ref isLoadNameSpace, ref types, ref startLoc, 0);
				if (_chkElement.Checked && _edtElement.Text.Length != 0 && returnVal < 0)
				{
					string m_serror = string.Empty;
					// Slave path: an unknown name must be a valid variable name, and it is
					// qualified with "GVL." unless it already starts with it before the
					// auto-create dialog is offered.
					if (returnVal < 0 && PlcBridge.ManageWrapper.CVarDataMgr_isValidVarName(varName, ref m_serror) < 0)
					{
						MessageBox.Show(Languange.GetString("MSG_36009", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						_edtElement.Focus();
						_edtElement.Select();
						return -1;
					}
					types.Add(string.Empty);
					string dataType = "BOOL";
					string qualifiedName;
					if (varName.StartsWith("GVL."))
					{
						qualifiedName = varName;
					}
					else
					{
						qualifiedName = "GVL." + varName;
					}
					string m_sProject = string.Empty;
					string blockType = string.Empty;
					if (PlcBridge.ManageWrapper.CVarDataMgr_isValidVarName(varName, ref m_serror) < 0)
					{
						MessageBox.Show(Languange.GetString("MSG_36009", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						_edtElement.Focus();
						_edtElement.Select();
						return -1;
					}
					if (PlcBridge.ManageWrapper.showCVarAutoCreateDlg(IntPtr.Zero, qualifiedName, ref blockType, ref m_sProject, ref dataType, false, false) >= 0)
					{
						_edtElement.Text = qualifiedName;
						varName = qualifiedName;
						types[0] = "BOOL";
						// As in the master path, creation still returns -1 so the user confirms
						// the new name with a second OK.
						return -1;
					}
					_edtElement.Focus();
					_edtElement.Select();
					return -1;
				}
				if (_chkElement.Checked && _edtElement.Text.Length != 0)
				{
					_edtElement.Text = varName;
					if (isLoadNameSpace && types.Count() > 0 && types[0] != "BOOL")
					{
						MessageBox.Show(Languange.GetString("MSG_36009", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						_edtElement.Focus();
						_edtElement.Select();
						return -1;
					}
					if (!isLoadNameSpace && types.Count() > 1 && types[1] != "BIT")
					{
						MessageBox.Show(Languange.GetString("MSG_36009", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						_edtElement.Focus();
						_edtElement.Select();
						return -1;
					}
					if (!isLoadNameSpace && types.Count() <= 1)
					{
						MessageBox.Show(Languange.GetString("MSG_36009", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						_edtElement.Focus();
						_edtElement.Select();
						return -1;
					}
				}
				// A ticked checkbox with no variable shows a message and falls through to the
				// final return of -1.
				if (_chkElement.Checked && _edtElement.Text.Length == 0)
				{
					MessageBox.Show(Languange.GetString("MSG_36010", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
					_edtElement.Focus();
					_edtElement.Select();
				}
				else
				{
					// Slave port must be 502 or in 10000–11000; for example 10500 and 502 pass,
					// 9000 fails.
					if (_edtPort.Text.Length == 0 || !int.TryParse(_edtPort.Text, out var port) || ((port > 11000 || port < 10000) && port != 502))
					{
						if (_edtPort.Text.Length == 0)
						{
							MessageBox.Show(Languange.GetString("MSG_36049", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
						else
						{
							MessageBox.Show(Languange.GetString("MSG_36015", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						}
						_edtPort.Focus();
						_edtPort.Select();
						return -1;
					}
					// Slave connection count must be 0–32.
					if (_edtMaxNet.Text.Length == 0 || !int.TryParse(_edtMaxNet.Text, out var connNum) || connNum > 32 || connNum < 0)
					{
						MessageBox.Show(Languange.GetString("MSG_36016", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
						_edtMaxNet.Focus();
						_edtMaxNet.Select();
						return -1;
					}
					return 0;
				}
			}
			return -1;
		}

		/// <summary>
		/// Any typed character counts as an edit, even one that is rejected; only control
		/// characters and digits reach the box.
		/// </summary>
		private void EdtPortKeyPress(object sender, KeyPressEventArgs e)
		{
			_dataChange = true;
			if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
			{
				e.Handled = true;
			}
		}

		private void EdtTimeoutKeyPress(object sender, KeyPressEventArgs e)
		{
			_dataChange = true;
			if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
			{
				e.Handled = true;
			}
		}

		private void EdtMaxNetKeyPress(object sender, KeyPressEventArgs e)
		{
			_dataChange = true;
			if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Lets through letters, digits, control keys and the path characters '_', '.', '[' and
		/// ']'; EdtElementTextChanged filters pasted text by the same rules.
		/// </summary>
		private void EdtElementKeyPress(object sender, KeyPressEventArgs e)
		{
			_dataChange = true;
			if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && !char.IsLetter(e.KeyChar) && e.KeyChar != '_' && e.KeyChar != '.' && e.KeyChar != '[' && e.KeyChar != ']')
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Caps the timeout at 10000 while typing; the 100 lower bound is enforced only in
		/// CheckData. Example: "12000" becomes "10000".
		/// </summary>
		private void EdtTimeOutTextChanged(object sender, EventArgs e)
		{
			if (sender is TextBox textBox)
			{
				string text = textBox.Text;
				if (!int.TryParse(text, out var result) || result > 10000 || text.Length > 5)
				{
					if (result > 10000)
					{
						textBox.Text = "10000";
					}
					else if (text.Length > 1)
					{
						textBox.Text = text.Substring(0, text.Length - 1);
					}
					else
					{
						textBox.Text = string.Empty;
					}
					textBox.SelectionStart = textBox.Text.Length;
				}
			}
		}

		/// <summary>
		/// On Ctrl+V, replaces the current selection with the clipboard text and warns if the
		/// result is not a number up to 10000 in at most five characters. Example: "500" with "00"
		/// selected and "000" pasted gives "5000", which passes.
		/// </summary>
		private void EdtTiemOut_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if (sender is TextBox textBox && e.Control && e.KeyCode == Keys.V)
			{
				string str = Clipboard.GetText();
				int selectionStart = textBox.SelectionStart;
				int selectionLength = textBox.SelectionLength;
				string text = textBox.Text.Remove(selectionStart, selectionLength);
				text = text.Insert(selectionStart, str);
				if (!int.TryParse(text, out var result) || result > 10000 || text.Length > 5)
				{
					e.IsInputKey = false;
					MessageBox.Show(Languange.GetString("MSG_36000", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
		}

		/// <summary>
		/// Blank text returns early so the box can be emptied; otherwise the count is held to 0–32,
		/// so "45" becomes "32".
		/// </summary>
		private void EdtMaxNetTextChanged(object sender, EventArgs e)
		{
			if (!(sender is TextBox textBox))
			{
				return;
			}
			string text = textBox.Text;
			if (string.IsNullOrWhiteSpace(text))
			{
				return;
			}
			if (!int.TryParse(text, out var result) || result < 0 || result > 32)
			{
				if (result > 32)
				{
					textBox.Text = "32";
				}
				else if (text.Length > 1)
				{
					textBox.Text = text.Substring(0, text.Length - 1);
				}
				else
				{
					textBox.Text = string.Empty;
				}
				textBox.SelectionStart = textBox.Text.Length;
			}
		}

		/// <summary>
		/// On Ctrl+V, inserts the clipboard text at the caret and warns if the result is not a
		/// count from 0 to 32.
		/// </summary>
		private void EdtMaxNet_PreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
		{
			if (sender is TextBox textBox && e.Control && e.KeyCode == Keys.V)
			{
				string clipboardText = Clipboard.GetText();
				string pastedText = textBox.Text.Insert(textBox.SelectionStart, clipboardText);
				if (!int.TryParse(pastedText, out var result) || result < 0 || result > 32)
				{
					e.IsInputKey = false;
					MessageBox.Show(Languange.GetString("MSG_36000", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			}
		}

		/// <summary>
		/// Handles closes that did not come from OK or Cancel, such as Escape or the title bar:
		/// unsaved edits trigger the discard prompt, and refusing it cancels the close.
		/// </summary>
		private void EthernetCfgForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (!_isBtuClick)
			{
				if (_dataChange)
				{
					if (MessageBox.Show(Languange.GetString("MSG_36006", "PLCWinForm", "MSG"), Languange.GetString("57344", "PLCEditor", "Num"), MessageBoxButtons.OKCancel, MessageBoxIcon.Asterisk) == DialogResult.OK)
					{
						base.DialogResult = DialogResult.Cancel;
						return;
					}
					e.Cancel = true;
					_isBtuClick = false;
				}
				else
				{
					base.DialogResult = DialogResult.Cancel;
				}
			}
		}

		/// <summary>
		/// Enabled controls get a white background, while disabled ones take the form's background
		/// colour.
		/// </summary>
		private void SetEnabled(Control control, bool enable)
		{
			if (enable)
			{
				control.Enabled = enable;
				control.BackColor = Color.White;
			}
			else
			{
				control.Enabled = enable;
				control.BackColor = BackColor;
			}
		}

		/// <summary>
		/// Picks a link name prefix from _protocolType and tries numeric suffixes until the
		/// bridge's POU-name check returns non-negative. Any other _protocolType leaves the current
		/// name unchanged.
		/// </summary>
		private void CreateLinkVarName()
		{
			if (_protocolType == 0)
			{
				_linkVarName = "MB_TCP_MST_0";
				string m_sError = string.Empty;
				int suffix = 0;
				while (PlcBridge.ManageWrapper.CVarDataMgr_isValidPOUName(_linkVarName, ref m_sError) < 0)
				{
					_linkVarName = "MB_TCP_MST_" + suffix;
					suffix++;
				}
			}
			else if (_protocolType == 1)
			{
				_linkVarName = "MB_TCP_SLV_0";
				string m_sError = string.Empty;
				int suffix = 0;
				while (PlcBridge.ManageWrapper.CVarDataMgr_isValidPOUName(_linkVarName, ref m_sError) < 0)
				{
					_linkVarName = "MB_TCP_SLV_" + suffix;
					suffix++;
				}
			}
			else if (_protocolType == 2)
			{
				_linkVarName = "MB_FREE_TCP_SLV_0";
				string m_sError = string.Empty;
				int suffix = 0;
				while (PlcBridge.ManageWrapper.CVarDataMgr_isValidPOUName(_linkVarName, ref m_sError) < 0)
				{
					_linkVarName = "MB_FREE_TCP_SLV_" + suffix;
					suffix++;
				}
			}
		}

		/// <summary>
		/// Maps a combo index to its protocol and returns 0; any other index yields
		/// MODBUSTCP_MASTER and -1.
		/// </summary>
		private int GetProtocolEnumByComboxIndex(int index, out PTOTOCOL_TYPE enType)
		{
			int result = 0;
			if (index == 0)
			{
				enType = PTOTOCOL_TYPE.MODBUSTCP_MASTER;
			}
			else if (1 == index)
			{
				enType = PTOTOCOL_TYPE.MODBUSTCP_SLAVE;
			}
			else if (2 == index)
			{
				enType = PTOTOCOL_TYPE.MODBUSFREETCP_SLAVE;
			}
			else
			{
				enType = PTOTOCOL_TYPE.MODBUSTCP_MASTER;
				result = -1;
			}
			return result;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds and lays out the controls. OK is wired to Button2Click and is the AcceptButton,
		/// so Enter runs the full validation; Cancel is wired to Button1Click, and "..." to
		/// Button3Click. The IP panel belongs to the form rather than the group box, and the
		/// variable and connection boxes start disabled to match the master layout.
		/// </summary>
		private void InitializeComponent()
		{
			this._chkElement = new System.Windows.Forms.CheckBox();
			this._btnElement = new System.Windows.Forms.Button();
			this._sttIp = new System.Windows.Forms.Label();
			this._sttPort = new System.Windows.Forms.Label();
			this._edtPort = new System.Windows.Forms.TextBox();
			this._edtTimeOut = new System.Windows.Forms.TextBox();
			this._edtElement = new System.Windows.Forms.TextBox();
			this._sttTimeOut = new System.Windows.Forms.Label();
			this._cmbProtocolType = new System.Windows.Forms.ComboBox();
			this._sttProtocolType = new System.Windows.Forms.Label();
			this._butOK = new System.Windows.Forms.Button();
			this._butCancel = new System.Windows.Forms.Button();
			this._sttMaxNet = new System.Windows.Forms.Label();
			this._edtMaxNet = new System.Windows.Forms.TextBox();
			this._groupBox1 = new System.Windows.Forms.GroupBox();
			this._saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this._backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
			this._panelIpAddress = new System.Windows.Forms.Panel();
			this._groupBox1.SuspendLayout();
			base.SuspendLayout();
			this._butOK.BackColor = System.Drawing.Color.FromArgb(214, 219, 233);
			this._butOK.FlatAppearance.BorderColor = System.Drawing.SystemColors.Highlight;
			this._butOK.FlatAppearance.BorderSize = 2;
			this._butOK.ForeColor = System.Drawing.Color.Black;
			this._butOK.Location = new System.Drawing.Point(107, 256);
			this._butOK.Name = "_butOK";
			this._butOK.Size = new System.Drawing.Size(75, 23);
			this._butOK.TabIndex = 8;
			this._butOK.Text = PLCWinForm.Base.Languange.GetString("STR_36040", "PLCWinForm", "STR");
			this._butOK.UseVisualStyleBackColor = false;
			this._butOK.Click += new System.EventHandler(Button2Click);
			this._butCancel.BackColor = System.Drawing.Color.FromArgb(214, 219, 233);
			this._butCancel.ForeColor = System.Drawing.SystemColors.InfoText;
			this._butCancel.Location = new System.Drawing.Point(188, 256);
			this._butCancel.Name = "_butCancel";
			this._butCancel.Size = new System.Drawing.Size(75, 23);
			this._butCancel.TabIndex = 9;
			this._butCancel.Text = PLCWinForm.Base.Languange.GetString("STR_36041", "PLCWinForm", "STR");
			this._butCancel.UseVisualStyleBackColor = false;
			this._butCancel.Click += new System.EventHandler(Button1Click);
			this._panelIpAddress.BackColor = System.Drawing.Color.White;
			this._panelIpAddress.Location = new System.Drawing.Point(129, 49);
			this._panelIpAddress.Name = "_panelIpAddress";
			this._panelIpAddress.Size = new System.Drawing.Size(109, 21);
			this._panelIpAddress.TabIndex = 0;
			this._chkElement.AutoSize = true;
			this._chkElement.Location = new System.Drawing.Point(15, 206);
			this._chkElement.Name = "_chkElement";
			this._chkElement.Size = new System.Drawing.Size(114, 16);
			this._chkElement.TabIndex = 3;
			this._chkElement.Text = PLCWinForm.Base.Languange.GetString("STR_36042", "PLCWinForm", "STR");
			this._chkElement.UseVisualStyleBackColor = true;
			this._chkElement.CheckedChanged += new System.EventHandler(ChkElementCheckedChanged);
			this._btnElement.BackColor = System.Drawing.Color.FromArgb(231, 234, 242);
			this._btnElement.Enabled = false;
			this._btnElement.Location = new System.Drawing.Point(206, 201);
			this._btnElement.Name = "_btnElement";
			this._btnElement.Size = new System.Drawing.Size(35, 23);
			this._btnElement.TabIndex = 6;
			this._btnElement.Text = "...";
			this._btnElement.UseVisualStyleBackColor = false;
			this._btnElement.Click += new System.EventHandler(Button3Click);
			this._sttIp.AutoSize = true;
			this._sttIp.Location = new System.Drawing.Point(33, 62);
			this._sttIp.Name = "_sttIp";
			this._sttIp.Size = new System.Drawing.Size(59, 12);
			this._sttIp.TabIndex = 7;
			this._sttIp.Text = PLCWinForm.Base.Languange.GetString("STR_36043", "PLCWinForm", "STR");
			this._sttPort.AutoSize = true;
			this._sttPort.Location = new System.Drawing.Point(33, 98);
			this._sttPort.Name = "_sttPort";
			this._sttPort.Size = new System.Drawing.Size(59, 12);
			this._sttPort.TabIndex = 8;
			this._sttPort.Text = PLCWinForm.Base.Languange.GetString("STR_36044", "PLCWinForm", "STR");
			this._edtPort.BackColor = System.Drawing.Color.White;
			this._edtPort.Location = new System.Drawing.Point(131, 93);
			this._edtPort.Name = "_edtPort";
			this._edtPort.Size = new System.Drawing.Size(110, 21);
			this._edtPort.TabIndex = 9;
			this._edtPort.Text = "502";
			this._edtPort.TextChanged += new System.EventHandler(PortTextBox1TextChanged);
			this._edtPort.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EdtPortKeyPress);
			this._edtTimeOut.BackColor = System.Drawing.Color.White;
			this._edtTimeOut.Location = new System.Drawing.Point(131, 129);
			this._edtTimeOut.Name = "_edtTimeOut";
			this._edtTimeOut.Size = new System.Drawing.Size(110, 21);
			this._edtTimeOut.TabIndex = 10;
			this._edtTimeOut.Text = "500";
			this._edtTimeOut.TextChanged += new System.EventHandler(EdtTimeOutTextChanged);
			this._edtTimeOut.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EdtTimeoutKeyPress);
			this._edtElement.BackColor = System.Drawing.Color.FromArgb(231, 234, 242);
			this._edtElement.Enabled = false;
			this._edtElement.Location = new System.Drawing.Point(131, 202);
			this._edtElement.Name = "_edtElement";
			this._edtElement.Size = new System.Drawing.Size(77, 21);
			this._edtElement.TabIndex = 11;
			this._edtElement.TextChanged += new System.EventHandler(EdtElementTextChanged);
			this._edtElement.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EdtElementKeyPress);
			this._sttTimeOut.AutoSize = true;
			this._sttTimeOut.Location = new System.Drawing.Point(33, 135);
			this._sttTimeOut.Name = "_sttTimeOut";
			this._sttTimeOut.Size = new System.Drawing.Size(95, 12);
			this._sttTimeOut.TabIndex = 12;
			this._sttTimeOut.Text = PLCWinForm.Base.Languange.GetString("STR_36045", "PLCWinForm", "STR");
			this._cmbProtocolType.BackColor = System.Drawing.Color.FromArgb(231, 234, 242);
			this._cmbProtocolType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this._cmbProtocolType.FormattingEnabled = true;
			this._cmbProtocolType.Items.AddRange(new object[3]
			{
				PLCWinForm.Base.Languange.GetString("STR_36046", "PLCWinForm", "STR"),
				PLCWinForm.Base.Languange.GetString("STR_36047", "PLCWinForm", "STR"),
				PLCWinForm.Base.Languange.GetString("STR_36086", "PLCWinForm", "STR")
			});
			this._cmbProtocolType.Location = new System.Drawing.Point(131, 22);
			this._cmbProtocolType.Name = "_cmbProtocolType";
			this._cmbProtocolType.Size = new System.Drawing.Size(110, 20);
			this._cmbProtocolType.TabIndex = 14;
			this._cmbProtocolType.SelectedIndexChanged += new System.EventHandler(ComboBox1SelectedIndexChanged);
			this._sttProtocolType.AutoSize = true;
			this._sttProtocolType.Location = new System.Drawing.Point(33, 28);
			this._sttProtocolType.Name = "_sttProtocolType";
			this._sttProtocolType.Size = new System.Drawing.Size(71, 12);
			this._sttProtocolType.TabIndex = 15;
			this._sttProtocolType.Text = PLCWinForm.Base.Languange.GetString("STR_36048", "PLCWinForm", "STR");
			this._sttMaxNet.AutoSize = true;
			this._sttMaxNet.Location = new System.Drawing.Point(33, 171);
			this._sttMaxNet.Name = "_sttMaxNet";
			this._sttMaxNet.Size = new System.Drawing.Size(83, 12);
			this._sttMaxNet.TabIndex = 17;
			this._sttMaxNet.Text = PLCWinForm.Base.Languange.GetString("STR_36049", "PLCWinForm", "STR");
			this._edtMaxNet.BackColor = System.Drawing.Color.FromArgb(231, 234, 242);
			this._edtMaxNet.Enabled = false;
			this._edtMaxNet.Location = new System.Drawing.Point(131, 164);
			this._edtMaxNet.Name = "_edtMaxNet";
			this._edtMaxNet.Size = new System.Drawing.Size(110, 21);
			this._edtMaxNet.TabIndex = 18;
			this._edtMaxNet.TextChanged += new System.EventHandler(EdtMaxNetTextChanged);
			this._edtMaxNet.KeyPress += new System.Windows.Forms.KeyPressEventHandler(EdtMaxNetKeyPress);
			this._groupBox1.Controls.Add(this._edtMaxNet);
			this._groupBox1.Controls.Add(this._sttMaxNet);
			this._groupBox1.Controls.Add(this._sttProtocolType);
			this._groupBox1.Controls.Add(this._cmbProtocolType);
			this._groupBox1.Controls.Add(this._sttTimeOut);
			this._groupBox1.Controls.Add(this._edtElement);
			this._groupBox1.Controls.Add(this._edtTimeOut);
			this._groupBox1.Controls.Add(this._edtPort);
			this._groupBox1.Controls.Add(this._sttPort);
			this._groupBox1.Controls.Add(this._sttIp);
			this._groupBox1.Controls.Add(this._btnElement);
			this._groupBox1.Controls.Add(this._chkElement);
			this._groupBox1.Location = new System.Drawing.Point(-3, -7);
			this._groupBox1.Name = "_groupBox1";
			this._groupBox1.Size = new System.Drawing.Size(325, 374);
			this._groupBox1.TabIndex = 10;
			this._groupBox1.TabStop = false;
			base.AcceptButton = this._butOK;
			base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.FromArgb(231, 234, 242);
			base.ClientSize = new System.Drawing.Size(271, 305);
			base.Controls.Add(this._panelIpAddress);
			base.Controls.Add(this._butOK);
			base.Controls.Add(this._butCancel);
			base.Controls.Add(this._groupBox1);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "EthernetCfgForm";
			base.ShowIcon = false;
			this.Text = PLCWinForm.Base.Languange.GetString("STR_36050", "PLCWinForm", "STR");
			base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(EthernetCfgForm_FormClosing);
			base.Load += new System.EventHandler(InitModbusTcpLoad);
			this._groupBox1.ResumeLayout(false);
			this._groupBox1.PerformLayout();
			base.ResumeLayout(false);
		}
	}
}
