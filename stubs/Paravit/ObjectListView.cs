// Stand-in for the Paravit list control library, which is not served here: a ListView whose rows
// are the objects given to AddObject, each cell read by reflection from the public field or
// property that the column's AspectName names. Works with VirtualMode = true, as both lists in the
// program set it. Use it on the UI thread only (callers on other threads go through Invoke).
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Paravit
{
    public class ObjectListView : ListView, ISupportInitialize
    {
        private readonly List<object> objects = new List<object>();

        public enum ColumnSelectBehaviour
        {
            Submenu
        }

        public List<OLVColumn> AllColumns { get; } = new List<OLVColumn>();

        // Only kept, for the designer code; they change nothing in the stand-in.
        public bool CellEditUseWholeCell { get; set; }
        public bool HeaderUsesThemes { get; set; }
        public bool HeaderWordWrap { get; set; }
        public bool IncludeColumnHeadersInCopy { get; set; }
        public bool ShowImagesOnSubItems { get; set; }
        public bool UseExplorerTheme { get; set; }
        public bool UseFiltering { get; set; }
        public Color HighlightBackgroundColor { get; set; }
        public Color HighlightForegroundColor { get; set; }
        public ColumnSelectBehaviour SelectColumnsOnRightClickBehaviour { get; set; }

        void ISupportInitialize.BeginInit()
        {
        }

        void ISupportInitialize.EndInit()
        {
        }

        // Appends obj as the last row (the same object may be added more than once).
        public void AddObject(object obj)
        {
            objects.Add(obj);
            VirtualListSize = objects.Count;
        }

        // Reads the cells of every row showing obj again and redraws them.
        public void RefreshObject(object obj)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (ReferenceEquals(objects[i], obj) && IsHandleCreated)
                {
                    RedrawItems(i, i, false);
                }
            }
        }

        public int GetItemCount()
        {
            return objects.Count;
        }

        public void ClearObjects()
        {
            // Mono keeps the scroll offset when a virtual list shrinks, which would hide the rows
            // added next; scrolling to the top first avoids that.
            if (VirtualListSize > 0 && IsHandleCreated)
            {
                EnsureVisible(0);
            }
            objects.Clear();
            VirtualListSize = 0;
            Invalidate();
        }

        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e)
        {
            if (e.ItemIndex >= 0 && e.ItemIndex < objects.Count)
            {
                e.Item = BuildItem(objects[e.ItemIndex]);
            }
            else
            {
                e.Item = BuildItem(null);
            }
            base.OnRetrieveVirtualItem(e);
        }

        // One ListViewItem with a cell per column, read from obj at the time of the call.
        private ListViewItem BuildItem(object obj)
        {
            ListViewItem item = new ListViewItem(CellText(obj, 0));
            for (int c = 1; c < Columns.Count; c++)
            {
                item.SubItems.Add(CellText(obj, c));
            }
            item.Tag = obj;
            return item;
        }

        // The column's aspect read from obj; a missing member, a null value or a column without an
        // aspect gives "".
        private string CellText(object obj, int column)
        {
            OLVColumn olvColumn = column < Columns.Count ? Columns[column] as OLVColumn : null;
            if (obj == null || olvColumn == null || string.IsNullOrEmpty(olvColumn.AspectName))
            {
                return "";
            }
            object value = null;
            PropertyInfo property = obj.GetType().GetProperty(olvColumn.AspectName, BindingFlags.Public | BindingFlags.Instance);
            if (property != null && property.GetIndexParameters().Length == 0)
            {
                value = property.GetValue(obj, null);
            }
            else
            {
                FieldInfo field = obj.GetType().GetField(olvColumn.AspectName, BindingFlags.Public | BindingFlags.Instance);
                if (field != null)
                {
                    value = field.GetValue(obj);
                }
            }
            return value == null ? "" : value.ToString();
        }
    }
}
