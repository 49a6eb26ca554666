// Stand-in for Syncfusion's TabPageAdv: a plain tab page.
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    public class TabPageAdv : TabPage { }
}
