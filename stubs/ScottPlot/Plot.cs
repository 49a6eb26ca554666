// Stand-in for ScottPlot 4's Plot (the figure a FormsPlot shows): plottables, title, axis limits,
// pixel/coordinate conversion, plain GDI+ rendering and SaveFig to PNG. Also AxisLimits and LineStyle.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using ScottPlot.Plottable;
using ScottPlot.Renderable;

namespace ScottPlot
{
    /// <summary>
    /// Keeps a list of signal curves and vertical lines and two axes, whose pixel offsets and sizes
    /// Layout recomputes from the figure size, the title and the label widths. All data-to-pixel
    /// conversion uses those offsets and sizes together with each axis's Min and Max. Zooming,
    /// panning, auto-scaling and SetAxisLimits change only Min and Max. Render first measures the Y
    /// tick labels and widens the left margin if they need more room. It then lays out again before
    /// drawing the grid, the title and the plottables clipped to the data area. SaveFig draws the
    /// same way into a bitmap. Each signal is drawn only between its First and Last indices,
    /// reduced to at most four points per pixel column.
    /// </summary>
    public enum LineStyle { Solid }

    public struct AxisLimits
    {
        public readonly double XMin, XMax;
        /// <summary>
        /// YMin and YMax are internal in this stub, while in ScottPlot 4 AxisLimits exposes all
        /// four limits as public fields.
        /// </summary>
        internal readonly double YMin, YMax;
        internal AxisLimits(double xMin, double xMax, double yMin, double yMax)
        {
            XMin = xMin; XMax = xMax; YMin = yMin; YMax = yMax;
        }
    }

    public class Plot
    {
        public readonly Axis XAxis = new Axis(24);
        public readonly Axis YAxis = new Axis(60);
        readonly List<IPlottable> _plottables = new List<IPlottable>();
        string _title = string.Empty;
        int _width = 800, _height = 600;
        static readonly Font TickFont = new Font(FontFamily.GenericSansSerif, 8.25f);
        static readonly Font TitleFont = new Font(FontFamily.GenericSansSerif, 11f, FontStyle.Bold);

        /// <summary>
        /// The constructor is internal here, so only this assembly can make a Plot, while ScottPlot
        /// 4's Plot has a public constructor taking a width and height.
        /// </summary>
        internal Plot() { Layout(); }

        internal void Resize(int width, int height)
        {
            _width = Math.Max(1, width);
            _height = Math.Max(1, height);
            Layout();
        }

        void Layout()
        {
            float top = 8 + (_title.Length > 0 ? 22 : 0);
            XAxis.Dims.DataOffsetPx = YAxis.LabelSizePx;
            XAxis.Dims.DataSizePx = Math.Max(1, _width - YAxis.LabelSizePx - 30);
            YAxis.Dims.DataOffsetPx = top;
            YAxis.Dims.DataSizePx = Math.Max(1, _height - top - XAxis.LabelSizePx);
        }

        public SignalPlotXY AddSignalXY(double[] xs, double[] ys, Color? color = null)
        {
            var sig = new SignalPlotXY(xs, ys, color ?? Color.Blue);
            _plottables.Add(sig);
            return sig;
        }

        public VLine AddVerticalLine(double x, Color? color = null, float width = 1, LineStyle style = LineStyle.Solid)
        {
            var line = new VLine(x, color ?? Color.Black, width, style);
            _plottables.Add(line);
            return line;
        }

        public void Remove(IPlottable plottable) => _plottables.Remove(plottable);

        public void Title(string label)
        {
            _title = label ?? string.Empty;
            Layout();
        }

        public AxisLimits GetAxisLimits() =>
            new AxisLimits(XAxis.Dims.Min, XAxis.Dims.Max, YAxis.Dims.Min, YAxis.Dims.Max);

        /// <summary>Sets the given limits; a null argument keeps that limit.</summary>
        public void SetAxisLimits(double? xMin = null, double? xMax = null, double? yMin = null, double? yMax = null)
        {
            XAxis.Dims.Min = xMin ?? XAxis.Dims.Min;
            XAxis.Dims.Max = xMax ?? XAxis.Dims.Max;
            YAxis.Dims.Min = yMin ?? YAxis.Dims.Min;
            YAxis.Dims.Max = yMax ?? YAxis.Dims.Max;
        }

        /// <summary>Fits Y to the visible signals' drawn samples inside the X limits, with a 10% margin.</summary>
        public void AxisAutoY()
        {
            double lo = double.PositiveInfinity, hi = double.NegativeInfinity;
            foreach (var s in _plottables.OfType<SignalPlotXY>().Where(p => p.IsVisible))
            {
                for (int i = s.LowerBound(XAxis.Dims.Min); i <= s.Last && s.Xs[i] <= XAxis.Dims.Max; i++)
                {
                    lo = Math.Min(lo, s.Ys[i]);
                    hi = Math.Max(hi, s.Ys[i]);
                }
            }
            if (lo > hi) return;
            double pad = hi > lo ? (hi - lo) * 0.1 : (lo != 0 ? Math.Abs(lo) * 0.1 : 1);
            YAxis.Dims.Min = lo - pad;
            YAxis.Dims.Max = hi + pad;
        }

        /// <summary>Zooms about the centre: a fraction above 1 zooms in, below 1 out.</summary>
        public void AxisZoom(double xFrac = 1, double yFrac = 1)
        {
            Zoom(XAxis.Dims, (XAxis.Dims.Min + XAxis.Dims.Max) / 2, xFrac);
            Zoom(YAxis.Dims, (YAxis.Dims.Min + YAxis.Dims.Max) / 2, yFrac);
        }

        /// <summary>Sets the span of each given axis to units-per-pixel times its pixel size, about the centre.</summary>
        public void AxisScale(double? unitsPerPixelX = null, double? unitsPerPixelY = null)
        {
            if (unitsPerPixelX.HasValue)
                Zoom(XAxis.Dims, (XAxis.Dims.Min + XAxis.Dims.Max) / 2, XAxis.Dims.Span / (unitsPerPixelX.Value * XAxis.Dims.DataSizePx));
            if (unitsPerPixelY.HasValue)
                Zoom(YAxis.Dims, (YAxis.Dims.Min + YAxis.Dims.Max) / 2, YAxis.Dims.Span / (unitsPerPixelY.Value * YAxis.Dims.DataSizePx));
        }

        static void Zoom(AxisDimensions d, double center, double frac)
        {
            d.Min = center - (center - d.Min) / frac;
            d.Max = center + (d.Max - center) / frac;
        }

        public float GetPixelX(double x) => (float)(XAxis.Dims.DataOffsetPx + (x - XAxis.Dims.Min) * XAxis.Dims.PxPerUnit);
        public float GetPixelY(double y) => (float)(YAxis.Dims.DataOffsetPx + (YAxis.Dims.Max - y) * YAxis.Dims.PxPerUnit);
        public double GetCoordinateX(float px) => XAxis.Dims.Min + (px - XAxis.Dims.DataOffsetPx) / XAxis.Dims.PxPerUnit;
        public double GetCoordinateY(float py) => YAxis.Dims.Max - (py - YAxis.Dims.DataOffsetPx) / YAxis.Dims.PxPerUnit;

        /// <summary>Mouse drag: moves the view by a pixel offset (Y only when not locked).</summary>
        internal void Pan(AxisLimits start, float dxPx, float dyPx, bool lockY)
        {
            double dx = dxPx / XAxis.Dims.PxPerUnit;
            SetAxisLimits(start.XMin - dx, start.XMax - dx);
            if (!lockY)
            {
                double dy = dyPx / YAxis.Dims.PxPerUnit;
                SetAxisLimits(null, null, start.YMin + dy, start.YMax + dy);
            }
        }

        /// <summary>Mouse wheel: zooms about a pixel, keeping each span within the axis zoom limits.</summary>
        internal void ZoomAt(float px, float py, double frac, bool lockY)
        {
            Zoom(XAxis.Dims, GetCoordinateX(px), LimitFrac(XAxis, frac));
            if (!lockY) Zoom(YAxis.Dims, GetCoordinateY(py), LimitFrac(YAxis, frac));
        }

        static double LimitFrac(Axis a, double frac)
        {
            double span = Math.Min(a.ZoomOutLimit, Math.Max(a.ZoomInLimit, a.Dims.Span / frac));
            return a.Dims.Span / span;
        }

        /// <summary>Writes the figure, as drawn on screen, to a PNG file.</summary>
        public void SaveFig(string filePath)
        {
            using (var bmp = new Bitmap(_width, _height))
            {
                using (var g = Graphics.FromImage(bmp)) Render(g);
                bmp.Save(filePath, ImageFormat.Png);
            }
        }

        internal void Render(Graphics g)
        {
            g.Clear(Color.White);
            var yTicks = Drawing.Ticks.Get(YAxis.Dims.Min, YAxis.Dims.Max, YAxis.Dims.DataSizePx, 40);
            var yLabels = yTicks.Select(YAxis.Formatter).ToList();
            float need = yLabels.Select(s => g.MeasureString(s, TickFont).Width).DefaultIfEmpty(0).Max() + 10;
            if (need > YAxis.LabelSizePx)
                YAxis.LabelSizePx = need;
            Layout();
            var area = new RectangleF(XAxis.Dims.DataOffsetPx, YAxis.Dims.DataOffsetPx, XAxis.Dims.DataSizePx, YAxis.Dims.DataSizePx);
            var xTicks = Drawing.Ticks.Get(XAxis.Dims.Min, XAxis.Dims.Max, XAxis.Dims.DataSizePx, 110);

            using (var grid = new Pen(Color.FromArgb(230, 230, 230)))
            {
                foreach (double t in xTicks)
                {
                    float px = GetPixelX(t);
                    g.DrawLine(grid, px, area.Top, px, area.Bottom);
                    string s = XAxis.Formatter(t);
                    float w = g.MeasureString(s, TickFont).Width;
                    g.DrawString(s, TickFont, Brushes.Black, px - w / 2, area.Bottom + 4);
                }
                for (int i = 0; i < yTicks.Count; i++)
                {
                    float py = GetPixelY(yTicks[i]);
                    g.DrawLine(grid, area.Left, py, area.Right, py);
                    var sz = g.MeasureString(yLabels[i], TickFont);
                    g.DrawString(yLabels[i], TickFont, Brushes.Black, area.Left - sz.Width - 4, py - sz.Height / 2);
                }
            }
            if (_title.Length > 0)
            {
                float w = g.MeasureString(_title, TitleFont).Width;
                g.DrawString(_title, TitleFont, Brushes.Black, area.Left + (area.Width - w) / 2, 6);
            }

            var state = g.Save();
            g.SetClip(area);
            foreach (var p in _plottables.ToArray()) // the view may add lines from its poll thread
            {
                if (p is SignalPlotXY s && s.IsVisible) DrawSignal(g, s);
                else if (p is VLine v)
                    using (var pen = new Pen(v.Color, v.LineWidth))
                        g.DrawLine(pen, Clamp(GetPixelX(v.X)), area.Top, Clamp(GetPixelX(v.X)), area.Bottom);
            }
            g.Restore(state);
            g.DrawRectangle(Pens.Black, area.X, area.Y, area.Width, area.Height);
        }

        static float Clamp(float px) => float.IsNaN(px) ? 0 : Math.Max(-1e5f, Math.Min(1e5f, px));

        /// <summary>Polyline through the samples in view (plus one each side), reduced to first/min/max/last per pixel column.</summary>
        void DrawSignal(Graphics g, SignalPlotXY s)
        {
            if (s.Last < s.First) return;
            int i0 = Math.Max(s.First, s.LowerBound(XAxis.Dims.Min) - 1);
            int i1 = Math.Min(s.Last, s.LowerBound(XAxis.Dims.Max));
            var pts = new List<PointF>();
            int col = int.MinValue;
            float first = 0, min = 0, max = 0, last = 0;
            for (int i = i0; i <= i1 + 1; i++)
            {
                int c = i <= i1 ? (int)Clamp(GetPixelX(s.Xs[i])) : int.MaxValue;
                if (c != col && col != int.MinValue)
                {
                    pts.Add(new PointF(col, first));
                    if (min != first && min != last) pts.Add(new PointF(col, min));
                    if (max != first && max != last) pts.Add(new PointF(col, max));
                    if (last != first) pts.Add(new PointF(col, last));
                }
                if (i > i1) break;
                float py = Clamp(GetPixelY(s.Ys[i]));
                if (c != col) { col = c; first = min = max = py; }
                min = Math.Min(min, py); max = Math.Max(max, py); last = py;
            }
            using (var pen = new Pen(s.Color, 1.5f))
            {
                if (pts.Count > 1) g.DrawLines(pen, pts.ToArray());
                else if (pts.Count == 1) g.DrawRectangle(pen, pts[0].X - 1, pts[0].Y - 1, 2, 2);
            }
        }
    }
}
