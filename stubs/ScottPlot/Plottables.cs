// Stand-in for ScottPlot 4's Plottable types used by the trace view: SignalPlotXY (a curve over
// caller-owned X/Y arrays, drawn between MinRenderIndex and MaxRenderIndex) and VLine (a vertical line).
using System;
using System.Drawing;

namespace ScottPlot.Plottable
{
    public interface IPlottable { }

    public class SignalPlotXY : IPlottable
    {
        internal readonly double[] Xs, Ys;
        public Color Color;
        public bool IsVisible = true;
        public int MinRenderIndex;
        public int MaxRenderIndex;

        internal SignalPlotXY(double[] xs, double[] ys, Color color)
        {
            Xs = xs; Ys = ys; Color = color;
            MaxRenderIndex = Math.Min(xs.Length, ys.Length) - 1;
        }

        internal int First => Math.Max(0, MinRenderIndex);
        internal int Last => Math.Min(MaxRenderIndex, Math.Min(Xs.Length, Ys.Length) - 1);

        /// <summary>First index in First..Last whose X is >= x (Last + 1 if none); Xs must ascend.</summary>
        internal int LowerBound(double x)
        {
            int lo = First, hi = Last + 1;
            while (lo < hi)
            {
                int mid = lo + (hi - lo) / 2;
                if (Xs[mid] < x) lo = mid + 1; else hi = mid;
            }
            return lo;
        }

        /// <summary>The drawn sample whose X is closest to x.</summary>
        public (double x, double y, int index) GetPointNearestX(double x)
        {
            if (Last < First) throw new InvalidOperationException("no points to search");
            int i = LowerBound(x);
            if (i > Last || (i > First && x - Xs[i - 1] <= Xs[i] - x)) i--;
            return (Xs[i], Ys[i], i);
        }
    }

    public class VLine : IPlottable
    {
        internal double X;
        internal Color Color;
        internal float LineWidth;
        internal LineStyle LineStyle;

        internal VLine(double x, Color color, float width, LineStyle style)
        {
            X = x; Color = color; LineWidth = width; LineStyle = style;
        }
    }
}
