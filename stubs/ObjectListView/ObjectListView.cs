// Stand-in for the ObjectListView library's table control, which no registry reachable here
// serves: a Windows Forms ListView in virtual mode that shows one row per object, each cell the
// property that its column's AspectName names, and edits a cell in place. Only the members that
// the contact manager calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public class ObjectListView : ListView, ISupportInitialize
    {
        public enum CellEditActivateMode
        {
            None,
            SingleClick,
            DoubleClick,
            F2Only
        }

        private ArrayList objects = new ArrayList();
        private TextBox cellEditor;
        private object editedObject;
        private OLVColumn editedColumn;

        public List<OLVColumn> AllColumns { get; } = new List<OLVColumn>();

        public CellEditActivateMode CellEditActivation { get; set; }

        /// <summary>
        /// The objects that the rows show, in table order.
        /// </summary>
        public IEnumerable Objects
        {
            get { return objects; }
        }

        public void SetObjects(IEnumerable collection)
        {
            objects = new ArrayList();
            foreach (object rowObject in collection)
            {
                objects.Add(rowObject);
            }
            VirtualListSize = objects.Count;
            Invalidate();
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }

        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e)
        {
            object rowObject = objects[e.ItemIndex];
            ListViewItem item = new ListViewItem(GetCellText(rowObject, 0));
            for (int i = 1; i < Columns.Count; i++)
            {
                item.SubItems.Add(GetCellText(rowObject, i));
            }
            e.Item = item;
            base.OnRetrieveVirtualItem(e);
        }

        /// <summary>
        /// Opens a text box over an editable cell, holding the cell's text.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            ListViewHitTestInfo hit = HitTest(e.Location);
            if (CellEditActivation != CellEditActivateMode.DoubleClick || hit.Item == null || hit.SubItem == null)
                return;
            OLVColumn column = (OLVColumn)Columns[hit.Item.SubItems.IndexOf(hit.SubItem)];
            if (!column.IsEditable)
                return;
            editedObject = objects[hit.Item.Index];
            editedColumn = column;
            cellEditor = new TextBox();
            cellEditor.Bounds = hit.SubItem.Bounds;
            cellEditor.Text = hit.SubItem.Text;
            cellEditor.KeyDown += CellEditor_KeyDown;
            cellEditor.Leave += (sender, args) => FinishCellEdit(true);
            Controls.Add(cellEditor);
            cellEditor.Focus();
        }

        private void CellEditor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                FinishCellEdit(e.KeyCode == Keys.Enter);
            }
        }

        /// <summary>
        /// Writes the editor's text into the edited object's property, or drops it, and closes the editor.
        /// </summary>
        private void FinishCellEdit(bool accept)
        {
            TextBox editor = cellEditor;
            if (editor == null)
                return;
            cellEditor = null;
            if (accept)
            {
                PropertyInfo property = editedObject.GetType().GetProperty(editedColumn.AspectName);
                property.SetValue(editedObject, Convert.ChangeType(editor.Text, property.PropertyType));
            }
            Controls.Remove(editor);
            editor.Dispose();
            Invalidate();
            Focus();
        }

        private string GetCellText(object rowObject, int columnIndex)
        {
            return rowObject.GetType().GetProperty(((OLVColumn)Columns[columnIndex]).AspectName).GetValue(rowObject)?.ToString();
        }
    }
}
