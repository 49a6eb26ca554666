using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace PLCWinForm.EtherNet_LX6.EthernetCfg
{
	/// <summary>
	/// IPv4 editor made of four octet boxes with dots between them, built inside a host panel.
	/// Text reads and writes "a.b.c.d"; it is empty when all four boxes are empty. Each octet box
	/// takes digits only, at most three; '.' moves to the next box. TextChangeEvent is raised for
	/// every octet change, typed or set in code.
	/// </summary>
	public class SubIPBox
	{
		private readonly TextBox[] _octets = new TextBox[4];

		private Panel _host;

		public event EventHandler TextChangeEvent;

		public string Text
		{
			get
			{
				if (_octets.All(t => t.Text.Length == 0))
				{
					return string.Empty;
				}
				return string.Join(".", _octets.Select(t => t.Text));
			}
			set
			{
				string[] parts = (value ?? string.Empty).Split('.');
				for (int i = 0; i < 4; i++)
				{
					string part = i < parts.Length ? new string(parts[i].Where(char.IsDigit).ToArray()) : string.Empty;
					_octets[i].Text = part.Length > 3 ? part.Substring(0, 3) : part;
				}
			}
		}

		public bool Enabled
		{
			get { return _host.Enabled; }
			set
			{
				_host.Enabled = value;
				Color back = value ? Color.White : (_host.Parent?.BackColor ?? SystemColors.Control);
				_host.BackColor = back;
				foreach (TextBox t in _octets)
				{
					t.BackColor = back;
				}
			}
		}

		/// <summary>
		/// Fills host with the four octet boxes. readOnly makes the boxes read-only (the
		/// plainest reading of the flag; the link dialog passes false).
		/// </summary>
		public void InitSubIpTxtBox(Panel host, bool readOnly)
		{
			_host = host;
			int width = (host.ClientSize.Width - 3 * 6) / 4;
			int x = 0;
			for (int i = 0; i < 4; i++)
			{
				TextBox box = new TextBox
				{
					BorderStyle = BorderStyle.None,
					TextAlign = HorizontalAlignment.Center,
					MaxLength = 3,
					ReadOnly = readOnly,
					BackColor = Color.White,
					Location = new Point(x, (host.ClientSize.Height - 14) / 2),
					Width = width,
					TabIndex = i
				};
				int index = i;
				box.KeyPress += (s, e) => OctetKeyPress(index, e);
				box.TextChanged += (s, e) => TextChangeEvent?.Invoke(this, EventArgs.Empty);
				_octets[i] = box;
				host.Controls.Add(box);
				x += width;
				if (i < 3)
				{
					host.Controls.Add(new Label { Text = ".", AutoSize = false, Location = new Point(x, 2), Size = new Size(6, host.ClientSize.Height - 2), TextAlign = ContentAlignment.MiddleCenter });
					x += 6;
				}
			}
		}

		public void Clear()
		{
			foreach (TextBox t in _octets)
			{
				t.Clear();
			}
		}

		public bool Focus()
		{
			return _octets[0].Focus();
		}

		public void Select()
		{
			_octets[0].SelectAll();
		}

		private void OctetKeyPress(int index, KeyPressEventArgs e)
		{
			if (e.KeyChar == '.')
			{
				e.Handled = true;
				if (index < 3 && _octets[index].Text.Length > 0)
				{
					_octets[index + 1].Focus();
					_octets[index + 1].SelectAll();
				}
				return;
			}
			if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar))
			{
				e.Handled = true;
			}
		}
	}
}
