// Stand-in for the Janus GridEX control (Janus.Windows.GridEX): a small replacement built on the
// Windows Forms DataGridView, holding only the members that this project calls. Not the real library.
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace Janus.Windows.GridEX
{
    public enum RowType { Record, GroupHeader, GroupFooter, NewRecord, TotalRow }
    public enum UpdateMode { CellUpdate, RowUpdate }
    public enum VisualStyle { Standard, Office2003, Office2007 }
    public enum NumericEditValueType { Decimal, Int32, Int64, Double }

    public class GridEXLayout
    {
        public string LayoutString { get; set; }
    }

    public class GridEXCell
    {
        public object Value { get; set; }
    }

    public class GridEXRow
    {
        private readonly DataRow row;

        public GridEXRow(DataRow row, RowType rowType)
        {
            this.row = row;
            RowType = rowType;
        }

        public RowType RowType { get; private set; }

        public GridEXCellCollection Cells { get { return new GridEXCellCollection(row); } }
    }

    public class GridEXCellCollection
    {
        private readonly DataRow row;

        public GridEXCellCollection(DataRow row) { this.row = row; }

        public GridEXCell this[string column]
        {
            get { return new GridEXCell { Value = row == null ? null : row[column] }; }
        }
    }

    /// <summary>A grid bound to a DataTable; edits go straight into the bound rows.</summary>
    public class GridEX : DataGridView, ISupportInitialize
    {
        public GridEX()
        {
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            CellValueChanged += (s, e) => CommitCell();
            CurrentCellDirtyStateChanged += (s, e) =>
            {
                if (IsCurrentCellDirty && CurrentCell is DataGridViewCheckBoxCell) CommitEdit(DataGridViewDataErrorContexts.Commit);
            };
            DataError += (s, e) => e.ThrowException = false;
        }

        public GridEXLayout DesignTimeLayout { get; set; }
        public bool GroupByBoxVisible { get; set; }
        public bool RecordNavigator { get; set; }
        public Color TreeLineColor { get; set; }
        public UpdateMode UpdateMode { get; set; }

        public new object DataSource
        {
            get { return base.DataSource; }
            set { base.DataSource = value; }
        }

        /// <summary>The row under the cursor, or null when the grid has none.</summary>
        public new GridEXRow CurrentRow
        {
            get
            {
                DataGridViewRow r = base.CurrentRow;
                DataRowView view = r == null ? null : r.DataBoundItem as DataRowView;
                return view == null ? null : new GridEXRow(view.Row, RowType.Record);
            }
        }

        // With UpdateMode.CellUpdate a changed cell is written into its DataRow at once, so the
        // table's ColumnChanged event sees it.
        private void CommitCell()
        {
            if (UpdateMode != UpdateMode.CellUpdate || base.CurrentRow == null) return;
            DataRowView view = base.CurrentRow.DataBoundItem as DataRowView;
            if (view != null && view.IsEdit) view.EndEdit();
        }

        public void BeginInit() { }
        public void EndInit() { }
    }
}
