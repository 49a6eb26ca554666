/*
 * Wraps a ScottPlot FormsPlot, one SignalPlotXY and a WinForms Label to format axis ticks and show
 * a hover tooltip. X values are read as TimeSpan ticks (100 ns units) and written as day, hour,
 * minute, second and millisecond text. Y values switch to exponential notation when they are
 * large. The caller must assign formsPlot1, label1, plotxy and sName before FormsPlot_MouseMove
 * runs. GetTickFormatM also reads the plot's current X limits, so its output changes with zoom.
 */
using ScottPlot.Plottable;
using System;

namespace PLCWinForm.TraceView
{
    public class WCLPlot
    {
        public ScottPlot.FormsPlot formsPlot1;
        public System.Windows.Forms.Label label1;
        public SignalPlotXY plotxy;
        /// <summary>
        /// Vertical offset subtracted when the tooltip label is positioned in FormsPlot_MouseMove.
        /// </summary>
        public int nTop = 0;
        public string sName;// 曲线标注名字&Comments

        /// <summary>
        /// Gives fixed-precision time text for the tooltip. Larger units appear only when non-zero,
        /// while seconds and milliseconds with three fractional digits are always appended. For
        /// example, 15,012,345 ticks gives Seconds 1, Milliseconds 501 and 15,012,345 % 10000 / 10
        /// = 234, so the result is "1s501.234ms".
        /// </summary>
        public string GetTickFormat(double dTime)
        {
            System.TimeSpan t = new System.TimeSpan((long)dTime);

            var day = t.Days;//天
            var hh = t.Hours; //小时
            var mm = t.Minutes;  //分钟
            var ss = t.Seconds; //秒
            var ms = t.Milliseconds; //毫秒
            var ticks = t.Ticks; //总100纳秒数
            string retStr = string.Empty;

            if (day > 0)
            {
                retStr += day.ToString() + "d" + hh.ToString() + "h" + mm + "min";
            }
            else if (hh > 0)
            {
                retStr += hh.ToString() + "h" + mm + "min";
            }
            else if (mm > 0)
            {
                retStr += mm + "min";
            }

            retStr += t.Seconds + "s" + ms + "." + (ticks % 10000 / 10).ToString("000") + "ms";

            return retStr;
        }

        public string GetTickFormatY(double dTime)
        {
            string retStr = string.Empty;
            // Magnitudes of 100000 or more use six-digit exponential form, so 123456 becomes
            // 1.234560e+005. Smaller values use the default culture-dependent ToString.
            if (dTime >= 100000 || dTime <= -100000)
            {
                retStr = dTime.ToString("e6");
            }
            else
            {
                retStr = dTime.ToString();
            }

            return retStr;
        }

        public string GetTickFormatM(double dTime)
        {
            string retStr = string.Empty;

            // The sign is written once as a prefix and the rest is formatted from the absolute
            // value, because TimeSpan components of a negative span are themselves negative.
            if (dTime < 0.0)
            {
                dTime = -dTime;
                retStr = retStr + "-";
            }

            if (0 == dTime)
            {
                retStr = "0s";
                return retStr;
            }

            System.TimeSpan t = new System.TimeSpan((long)dTime);
            var day = t.Days;//天
            var hh = t.Hours; //小时
            var mm = t.Minutes;  //分钟
            var ss = t.Seconds; //秒
            var ms = t.Milliseconds; //毫秒
            var ticks = t.Ticks; //总100纳秒数

            if (day > 0)
            {
                retStr += day.ToString() + "d" + hh.ToString() + "h" + mm + "m";
            }
            else if (hh > 0)
            {
                retStr += hh.ToString() + "h" + mm + "m";
            }
            else if (mm > 0)
            {
                retStr += mm + "m";
            }


            double right = formsPlot1.Plot.GetAxisLimits().XMax;
            double left = formsPlot1.Plot.GetAxisLimits().XMin;
            double span = right - left;

            // Seconds are shown only when non-zero here, unlike GetTickFormat, which always prints
            // them.
            if (ss >= 1)
            {
                retStr += t.Seconds + "s";
            }

            // Millisecond detail follows the visible X span measured in ticks: under 1 s it prints
            // fractional ms, under 15 s whole ms, and otherwise none. For 15,012,345 ticks that
            // gives "1s501.234ms", "1s501ms" or "1s" respectively.
            if (span < System.TimeSpan.FromSeconds(1).Ticks)
            {
                retStr += ms + "." + (ticks % 10000 / 10).ToString("000") + "ms";
            }
            else if (span < System.TimeSpan.FromSeconds(15).Ticks)
            {
                retStr += ms + "ms";
            }
            else
            {
                retStr = retStr ?? "";
            }
            return retStr;
        }

        public void FormsPlot_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {

            // Any exception thrown in this block is swallowed, and the label stays in whatever
            // state it had reached.
            try
            {
                var (mouseCoordX, mouseCoordY) = formsPlot1.GetMouseCoordinates();

                double xyRatio = formsPlot1.Plot.XAxis.Dims.PxPerUnit / formsPlot1.Plot.YAxis.Dims.PxPerUnit;

                double XRet = 0.0;
                double YRet = 0.0;

                double spacingMin = 1E+38;

                // The single series is searched by X only. The point's vertical gap to the mouse
                // is then compared against the large starting minimum, so the found point becomes
                // the chosen one.
                var (x, y, index) = plotxy.GetPointNearestX(mouseCoordX);
                {
                    double distance = Math.Abs(y - mouseCoordY);

                    if (spacingMin.CompareTo(distance) >= 0)
                    {
                        spacingMin = distance;
                        YRet = y;
                        XRet = x;
                    }
                }

                string info = string.Empty;

                {
                    // The series name goes into the tooltip only when a second nearest-X lookup
                    // returns the same Y as the chosen point.
                    var (_, nearestY, _) = plotxy.GetPointNearestX(mouseCoordX);
                    if (YRet.CompareTo(nearestY) == 0)
                    {
                        info += sName;
                    }
                }

                label1.Visible = false;//隐藏提示框

                var mousePixel = e.Location;
                double posX = formsPlot1.Plot.GetCoordinateX(mousePixel.X);
                double posY = formsPlot1.Plot.GetCoordinateY(mousePixel.Y);

                int pixelY = (int)formsPlot1.Plot.GetPixelY(YRet);
                int pixelX = (int)formsPlot1.Plot.GetPixelX(XRet);

                // The tooltip appears only when the mouse is within 16 pixels of the point's pixel
                // position on both axes. The label is placed 16 px to the right and one label
                // height lower, plus formsPlot1.Top minus nTop.
                if (Math.Abs(mousePixel.Y - pixelY) < 16 && Math.Abs(mousePixel.X - pixelX) < 16)
                {
                    label1.Text = info + "\n" + "T:" + GetTickFormat(XRet) + ",V:" + GetTickFormatY(YRet);
                    mousePixel.Y += label1.Height;
                    mousePixel.Y += formsPlot1.Top - nTop;
                    mousePixel.X += 16;
                    label1.Location = mousePixel;
                    label1.Visible = true;
                }
                else
                {
                    label1.Visible = false;//隐藏提示框
                }


            }
            catch (Exception)
            {

            }
        }
    }
}
