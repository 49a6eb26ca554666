// Stand-in for DevExpress XtraCharts event argument types, used only as handler parameter types.
using System;

namespace DevExpress.XtraCharts
{
    public class AxisRangeChangedEventArgs : EventArgs { }

    public class CustomPaintEventArgs : EventArgs { }
}
