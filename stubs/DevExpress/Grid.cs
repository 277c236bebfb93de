// Stand-in for the DevExpress WinForms grid (not served by any registry): a GridControl shows the
// rows of its data source in a DataGridView, as its GridView's columns say; only the members the
// database receiver's configuration control uses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public class GridControl : UserControl, ISupportInitialize
    {
        private readonly BindingSource _bindingSource = new BindingSource();
        private readonly List<BaseView> _views = new List<BaseView>();
        private GridView _mainView;

        public GridControl()
        {
            Grid = new DataGridView
            {
                Dock = DockStyle.Fill, AutoGenerateColumns = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                SelectionMode = DataGridViewSelectionMode.CellSelect, RowHeadersWidth = 24
            };
            Controls.Add(Grid);
            // A plain control that is never added to the grid, so no record navigator appears and
            // nothing set on it shows, unlike the DevExpress navigator.
            EmbeddedNavigator = new Control();
        }

        internal DataGridView Grid { get; private set; }

        internal BindingSource BindingSource
        {
            get { return _bindingSource; }
        }

        public Control EmbeddedNavigator { get; private set; }

        public List<BaseView> ViewCollection
        {
            get { return _views; }
        }

        public GridView MainView
        {
            get { return _mainView; }
            set
            {
                _mainView = value;
                _mainView.GridControl = this;
            }
        }

        public object DataSource
        {
            get { return _bindingSource.DataSource; }
            set
            {
                _bindingSource.DataSource = value;
                // Binding goes through MainView, so in this stub MainView must be set before
                // DataSource, and every assignment rebuilds all columns.
                _mainView.Bind();
            }
        }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn : Component
    {
        public GridColumn()
        {
            Visible = true;
            Width = 75;
        }

        public string Name { get; set; }
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public bool Visible { get; set; }
        public int VisibleIndex { get; set; }
        public int Width { get; set; }
        public RepositoryItem ColumnEdit { get; set; }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public class BaseView : Component, ISupportInitialize
    {
        public string Name { get; set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(int rowHandle, GridColumn column, object value)
        {
            RowHandle = rowHandle;
            Column = column;
            Value = value;
        }

        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }
        public object Value { get; private set; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);

    public class RowCellCustomDrawEventArgs : EventArgs
    {
        public RowCellCustomDrawEventArgs(int rowHandle, GridColumn column)
        {
            RowHandle = rowHandle;
            Column = column;
        }

        public int RowHandle { get; private set; }
        public GridColumn Column { get; private set; }

        /// <summary>
        /// Set by the handler to suppress the cell's content.
        /// </summary>
        public bool Handled { get; set; }
    }

    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum GroupFooterShowMode
    {
        Hidden,
        VisibleIfExpanded,
        VisibleAlways
    }

    public enum NewItemRowPosition
    {
        None,
        Top,
        Bottom
    }

    public class OptionsBehavior
    {
        public DefaultBoolean AllowAddRows { get; set; }
        public DefaultBoolean AllowDeleteRows { get; set; }
    }

    public class OptionsDetail
    {
        public bool AllowZoomDetail { get; set; }
        public bool SmartDetailExpand { get; set; }
    }

    public class OptionsMenu
    {
        public bool EnableColumnMenu { get; set; }
        public bool EnableFooterMenu { get; set; }
        public bool EnableGroupPanelMenu { get; set; }
        public bool ShowGroupSortSummaryItems { get; set; }
    }

    public class OptionsView
    {
        public NewItemRowPosition NewItemRowPosition { get; set; }
        public bool RowAutoHeight { get; set; }
        public bool ShowGroupPanel { get; set; }
    }

    /// <summary>
    /// The rows of the grid's data source in the grid's columns. Row handles are list indexes.
    /// </summary>
    public class GridView : BaseView
    {
        private readonly List<GridColumn> _columns = new List<GridColumn>();
        private GridControl _gridControl;

        public GridView()
        {
            OptionsBehavior = new OptionsBehavior();
            OptionsDetail = new OptionsDetail();
            OptionsMenu = new OptionsMenu();
            OptionsView = new OptionsView();
        }

        public List<GridColumn> Columns
        {
            get { return _columns; }
        }

        public GroupFooterShowMode GroupFooterShowMode { get; set; }
        /// <summary>
        /// Only stored; Bind reads none of these options, so add-row, group panel, menu and detail
        /// settings have no effect in this stub.
        /// </summary>
        public OptionsBehavior OptionsBehavior { get; private set; }
        public OptionsDetail OptionsDetail { get; private set; }
        public OptionsMenu OptionsMenu { get; private set; }
        public OptionsView OptionsView { get; private set; }

        public event RowCellCustomDrawEventHandler CustomDrawCell;
        public event CellValueChangedEventHandler CellValueChanging;
        public event KeyEventHandler KeyDown;

        public GridControl GridControl
        {
            get { return _gridControl; }
            set
            {
                if (_gridControl == value)
                    return;
                _gridControl = value;
                var grid = value.Grid;
                grid.CellContentClick += (s, e) => ToggleCheck(e.RowIndex, e.ColumnIndex);
                // Text cells raise CellValueChanging here only after the edit is committed, while
                // DevExpress raises it during editing before the value is posted.
                grid.CellValueChanged += (s, e) => RaiseCellValueChanging(e.RowIndex, e.ColumnIndex);
                grid.CellPainting += PaintCell;
                grid.KeyDown += (s, e) =>
                {
                    if (KeyDown != null)
                        KeyDown(this, e);
                };
            }
        }

        private IList Rows
        {
            get { return _gridControl.BindingSource.List; }
        }

        /// <summary>
        /// The row with the focused cell; negative without one.
        /// </summary>
        public int FocusedRowHandle
        {
            get { return _gridControl.Grid.CurrentCell == null ? -1 : _gridControl.Grid.CurrentCell.RowIndex; }
            set
            {
                var grid = _gridControl.Grid;
                grid.CurrentCell = grid.Rows[value].Cells.Cast<DataGridViewCell>().First(c => c.Visible);
            }
        }

        internal void Bind()
        {
            var grid = _gridControl.Grid;
            grid.Columns.Clear();
            foreach (var column in _columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex))
            {
                var isCheck = column.ColumnEdit is RepositoryItemCheckEdit;
                DataGridViewColumn gridColumn = isCheck ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
                gridColumn.Name = column.Name;
                gridColumn.DataPropertyName = column.FieldName;
                gridColumn.HeaderText = column.Caption ?? column.FieldName;
                // The column's Width becomes a relative fill weight among the columns, not a width
                // in pixels as in DevExpress.
                gridColumn.FillWeight = column.Width;
                gridColumn.Tag = column;
                // A check box changes only through ToggleCheck, so its editor can refuse the change.
                gridColumn.ReadOnly = isCheck;
                grid.Columns.Add(gridColumn);
            }
            // The stand-in has no new-item row: WinForms would add an empty data object as soon as
            // the focus reaches it.
            grid.AllowUserToAddRows = false;
            // Rows are deleted through DeleteRow, which the view's owner calls on the Delete key.
            grid.AllowUserToDeleteRows = false;
            grid.DataSource = _gridControl.BindingSource;
        }

        /// <summary>
        /// The data source's row, or null for a handle that names none (such as the new-item row).
        /// </summary>
        public object GetRow(int rowHandle)
        {
            return rowHandle >= 0 && rowHandle < Rows.Count ? Rows[rowHandle] : null;
        }

        public void DeleteRow(int rowHandle)
        {
            if (rowHandle >= 0 && rowHandle < Rows.Count)
                Rows.RemoveAt(rowHandle);
        }

        /// <summary>
        /// Shows the data source's current values again.
        /// </summary>
        public void RefreshData()
        {
            _gridControl.BindingSource.ResetBindings(false);
            _gridControl.Grid.Invalidate();
        }

        /// <summary>
        /// Changes a check box cell as a click does: its editor may refuse, the view raises
        /// CellValueChanging, then the value is written.
        /// </summary>
        public void ToggleCheck(int rowHandle, int columnIndex)
        {
            var row = GetRow(rowHandle);
            var grid = _gridControl.Grid;
            if (row == null || columnIndex < 0)
                return;
            var column = (GridColumn)grid.Columns[columnIndex].Tag;
            var checkEdit = column.ColumnEdit as RepositoryItemCheckEdit;
            if (checkEdit == null)
                return;
            var property = TypeDescriptor.GetProperties(row)[column.FieldName];
            var oldValue = (bool)property.GetValue(row);
            if (!checkEdit.RaiseEditValueChanging(oldValue, !oldValue))
                return;
            if (CellValueChanging != null)
                CellValueChanging(this, new CellValueChangedEventArgs(rowHandle, column, !oldValue));
            property.SetValue(row, !oldValue);
            RefreshData();
        }

        private void RaiseCellValueChanging(int rowHandle, int columnIndex)
        {
            var row = GetRow(rowHandle);
            if (row == null || columnIndex < 0 || CellValueChanging == null)
                return;
            var column = (GridColumn)_gridControl.Grid.Columns[columnIndex].Tag;
            CellValueChanging(this, new CellValueChangedEventArgs(rowHandle, column, TypeDescriptor.GetProperties(row)[column.FieldName].GetValue(row)));
        }

        private void PaintCell(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if (e.RowIndex < 0 || e.ColumnIndex < 0 || CustomDrawCell == null)
                return;
            var args = new RowCellCustomDrawEventArgs(e.RowIndex, (GridColumn)_gridControl.Grid.Columns[e.ColumnIndex].Tag);
            CustomDrawCell(this, args);
            // In DevExpress a handler that sets Handled draws the cell itself; these args carry no
            // graphics, so Handled here only paints the cell without its content.
            if (args.Handled)
            {
                e.Paint(e.ClipBounds, DataGridViewPaintParts.All & ~DataGridViewPaintParts.ContentForeground);
                e.Handled = true;
            }
        }
    }
}
