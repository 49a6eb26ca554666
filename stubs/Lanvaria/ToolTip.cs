// Stand-in for the context tooltip of the Lanvaria edit control (EditControl.m_tip): a plain box drawn
// inside the edit control near the mouse, filled with ContextTooltipBackgroundBrush and framed with
// ContextTooltipBorderColor.
using System;
using System.Drawing;
using System.Windows.Forms;
using Lanvaria.Windows.Forms.Edit.Enums;

namespace Lanvaria.Windows.Forms.Rendering
{
    public class ContextToolTip
    {
        private readonly Control _host;
        private readonly Label _box = new Label { AutoSize = true, Visible = false, Padding = new Padding(4), UseMnemonic = false };
        private Color _border;

        internal ContextToolTip(Control host)
        {
            _host = host;
            _box.Paint += (s, e) =>
            {
                using (var pen = new Pen(_border)) e.Graphics.DrawRectangle(pen, 0, 0, _box.Width - 1, _box.Height - 1);
            };
            host.Controls.Add(_box);
        }

        public bool UseXPStyle { get; set; }
        public bool UseXPStyleBorder { get; set; }
        public EditControlStyle Style { get; set; }

        internal bool IsShown => _box.Visible;

        internal void Show(string text, Point at, Color back, Color border)
        {
            _border = border;
            _box.BackColor = back;
            _box.MaximumSize = new Size(Math.Max(100, _host.ClientSize.Width - 8), 0);
            _box.Text = text;
            Size client = _host.ClientSize;
            int x = Math.Max(0, Math.Min(at.X + 12, client.Width - _box.Width));
            int y = at.Y + 20 + _box.Height <= client.Height ? at.Y + 20 : Math.Max(0, at.Y - 4 - _box.Height);
            _box.Location = new Point(x, y);
            _box.Visible = true;
            _box.BringToFront();
        }

        internal void Hide() => _box.Visible = false;
    }
}
