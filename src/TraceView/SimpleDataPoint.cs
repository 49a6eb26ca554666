using System.Collections.Generic;

namespace PLCWinForm.TraceView
{
    /// <summary>
    /// One sample row: its time and one value per series. The value list is kept as given.
    /// </summary>
    public class SimpleDataPoint
    {
        public long Time;
        public List<double> ListValues;

        public SimpleDataPoint(long time, List<double> values)
        {
            Time = time;
            ListValues = values;
        }
    }
}
