// Stand-in for the ObjectListView library's column: a Windows Forms ColumnHeader that names the
// property its cells show.
using System.Drawing;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public class OLVColumn : ColumnHeader
    {
        public string AspectName { get; set; }

        public Font HeaderFont { get; set; }

        public HorizontalAlignment HeaderTextAlign { get; set; }

        public bool IsEditable { get; set; } = true;
    }
}
