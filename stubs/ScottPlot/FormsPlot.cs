// Stand-in for ScottPlot 4's WinForms FormsPlot (a UserControl that owns and paints a Plot, with
// left-drag pan and wheel zoom) and its Control.Configuration.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ScottPlot.Control
{
    public class Configuration
    {
        public bool DoubleClickBenchmark = true;
        /// <summary>Keeps Y out of mouse pan and zoom.</summary>
        public bool LockVerticalAxis;
    }
}

namespace ScottPlot
{
    public class FormsPlot : UserControl
    {
        public Plot Plot { get; } = new Plot();
        public Control.Configuration Configuration { get; } = new Control.Configuration();
        public event EventHandler RightClicked;

        Point _mouse, _downAt;
        AxisLimits _dragStart;
        bool _dragging;

        public FormsPlot()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            Plot.Resize(Width, Height);
        }

        /// <summary>The plot coordinates under the mouse's last position over this control.</summary>
        public (double x, double y) GetMouseCoordinates() =>
            (Plot.GetCoordinateX(_mouse.X), Plot.GetCoordinateY(_mouse.Y));

        /// <summary>The built-in right-click menu, which the view takes off.</summary>
        public void DefaultRightClickEvent(object sender, EventArgs e) { }

        protected override void OnSizeChanged(EventArgs e)
        {
            Plot.Resize(Width, Height);
            base.OnSizeChanged(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Plot.Render(e.Graphics);
            base.OnPaint(e);
        }

        // The view's handlers run in base.OnMouseXxx, after the limits have changed here.
        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            _mouse = _downAt = e.Location;
            if (e.Button == MouseButtons.Left)
            {
                _dragging = true;
                _dragStart = Plot.GetAxisLimits();
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            _mouse = e.Location;
            if (_dragging)
            {
                Plot.Pan(_dragStart, e.X - _downAt.X, e.Y - _downAt.Y, Configuration.LockVerticalAxis);
                Refresh();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _mouse = e.Location;
            if (e.Button == MouseButtons.Left && _dragging)
            {
                Plot.Pan(_dragStart, e.X - _downAt.X, e.Y - _downAt.Y, Configuration.LockVerticalAxis);
                _dragging = false;
                Refresh();
            }
            base.OnMouseUp(e);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            _mouse = e.Location;
            Plot.ZoomAt(e.X, e.Y, Math.Pow(1.15, e.Delta / 120.0), Configuration.LockVerticalAxis);
            Refresh();
            base.OnMouseWheel(e);
        }
    }
}
