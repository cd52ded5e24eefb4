// Stand-in for the Paravit list control library, which is not served here: a column of an
// ObjectListView, naming the field or property of the row objects that its cells show.
using System.Windows.Forms;

namespace Paravit
{
    public class OLVColumn : ColumnHeader
    {
        // Name of the public field or property read from each row object for this column.
        public string AspectName { get; set; }

        // Only kept; the stand-in does not resize columns.
        public bool FillsFreeSpace { get; set; }
    }
}
