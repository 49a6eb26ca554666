// Stand-in for ScottPlot 4's Renderable.Axis (the X or Y axis of a Plot: limits, pixel scale,
// tick label formatter, mouse zoom limits) and its Dims. Tick positions come from ScottPlot.Drawing.Ticks.
using System;
using System.Collections.Generic;

namespace ScottPlot.Renderable
{
    public class AxisDimensions
    {
        internal double Min = -10, Max = 10;
        internal float DataSizePx = 1, DataOffsetPx;
        internal double Span => Max - Min;
        public double PxPerUnit => DataSizePx / Span;
    }

    public class Axis
    {
        public readonly AxisDimensions Dims = new AxisDimensions();
        internal Func<double, string> Formatter = v => v.ToString("G5");
        internal double ZoomInLimit = 0, ZoomOutLimit = double.MaxValue;
        internal float LabelSizePx, DefaultLabelSizePx;

        internal Axis(float labelSizePx) { LabelSizePx = DefaultLabelSizePx = labelSizePx; }

        public void TickLabelFormat(Func<double, string> tickFormatter) => Formatter = tickFormatter;

        /// <summary>Smallest span the mouse wheel may zoom in to.</summary>
        public void SetZoomInLimit(double minimumSpan) => ZoomInLimit = minimumSpan;

        /// <summary>Largest span the mouse wheel may zoom out to.</summary>
        public void SetZoomOutLimit(double maximumSpan) => ZoomOutLimit = maximumSpan;

        /// <summary>Shrinks the tick label area back to its default; the next render widens it again as the labels need.</summary>
        public void ResetLayout() => LabelSizePx = DefaultLabelSizePx;
    }
}

namespace ScottPlot.Drawing
{
    internal static class Ticks
    {
        /// <summary>Positions of 1/2/5 x 10^n spaced ticks inside [min, max], about one per pxPerTick pixels.</summary>
        internal static List<double> Get(double min, double max, float sizePx, float pxPerTick)
        {
            var list = new List<double>();
            double span = max - min;
            if (!(span > 0) || double.IsInfinity(span)) return list;
            double rough = span / Math.Max(1, sizePx / pxPerTick);
            double mag = Math.Pow(10, Math.Floor(Math.Log10(rough)));
            double step = mag * (rough / mag < 2 ? 2 : rough / mag < 5 ? 5 : 10);
            for (double t = Math.Ceiling(min / step) * step; t <= max && list.Count < 100; t += step)
                list.Add(Math.Abs(t) < step * 1e-9 ? 0 : t);
            return list;
        }
    }
}
