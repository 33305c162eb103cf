// Stand-in for the Syncfusion SfDataGrid event arguments, delegates, cell index and helpers
// (Syncfusion.SfGrid.WPF, paid licence, not served here): what the program's handlers read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace Syncfusion.UI.Xaml.ScrollAxis
{
    /// <summary>A row and column position in the grid.</summary>
    public struct RowColumnIndex
    {
        public RowColumnIndex(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
        public override string ToString() => $"R{RowIndex}C{ColumnIndex}";
    }
}

namespace Syncfusion.UI.Xaml.Grid
{
    public class GridEventArgs : EventArgs
    {
        public GridEventArgs(object originalSource)
        {
            OriginalSender = originalSource;
        }

        public object OriginalSender { get; }
    }

    public class GridCancelEventArgs : CancelEventArgsBase
    {
        public GridCancelEventArgs(object originalSource)
        {
            OriginalSender = originalSource;
        }

        public object OriginalSender { get; }
    }

    public class CancelEventArgsBase : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class GridSelectionChangedEventArgs : GridEventArgs
    {
        public GridSelectionChangedEventArgs(object originalSource, IList<object> addedItems, IList<object> removedItems) : base(originalSource)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; }
        public IList<object> RemovedItems { get; }
    }

    public class GridSelectionChangingEventArgs : GridCancelEventArgs
    {
        public GridSelectionChangingEventArgs(object originalSource, IList<object> addedItems, IList<object> removedItems) : base(originalSource)
        {
            AddedItems = addedItems;
            RemovedItems = removedItems;
        }

        public IList<object> AddedItems { get; }
        public IList<object> RemovedItems { get; }
    }

    public class CurrentCellActivatedEventArgs : GridEventArgs
    {
        public CurrentCellActivatedEventArgs(object originalSource, RowColumnIndex current, RowColumnIndex previous) : base(originalSource)
        {
            CurrentRowColumnIndex = current;
            PreviousRowColumnIndex = previous;
        }

        public RowColumnIndex CurrentRowColumnIndex { get; }
        public RowColumnIndex PreviousRowColumnIndex { get; }
    }

    public class CurrentCellBeginEditEventArgs : GridCancelEventArgs
    {
        public CurrentCellBeginEditEventArgs(object originalSource, RowColumnIndex rowColumnIndex, GridColumn column) : base(originalSource)
        {
            RowColumnIndex = rowColumnIndex;
            Column = column;
        }

        public RowColumnIndex RowColumnIndex { get; }
        public GridColumn Column { get; }
    }

    public class CurrentCellEndEditEventArgs : GridEventArgs
    {
        public CurrentCellEndEditEventArgs(object originalSource, RowColumnIndex rowColumnIndex) : base(originalSource)
        {
            RowColumnIndex = rowColumnIndex;
        }

        public RowColumnIndex RowColumnIndex { get; }
    }

    public class CurrentCellDropDownSelectionChangedEventArgs : GridEventArgs
    {
        public CurrentCellDropDownSelectionChangedEventArgs(object originalSource, RowColumnIndex rowColumnIndex, int selectedIndex, object selectedItem) : base(originalSource)
        {
            RowColumnIndex = rowColumnIndex;
            SelectedIndex = selectedIndex;
            SelectedItem = selectedItem;
        }

        public RowColumnIndex RowColumnIndex { get; }
        public int SelectedIndex { get; }
        public object SelectedItem { get; }
    }

    public class CurrentCellRequestNavigateEventArgs : GridEventArgs
    {
        public CurrentCellRequestNavigateEventArgs(object originalSource, object rowData, RowColumnIndex rowColumnIndex) : base(originalSource)
        {
            RowData = rowData;
            RowColumnIndex = rowColumnIndex;
        }

        public object RowData { get; }
        public RowColumnIndex RowColumnIndex { get; }
        public bool Handled { get; set; }
    }

    public class GridDetailsViewExpandingEventArgs : GridCancelEventArgs
    {
        public GridDetailsViewExpandingEventArgs(object originalSource, object record, string relationalColumn, IEnumerable items) : base(originalSource)
        {
            Record = record;
            DetailsViewItemsSource = new Dictionary<string, IEnumerable>();
            if (relationalColumn != null)
                DetailsViewItemsSource[relationalColumn] = items;
        }

        public object Record { get; }
        public Dictionary<string, IEnumerable> DetailsViewItemsSource { get; }
    }

    public class DetailsViewLoadingAndUnloadingEventArgs : GridEventArgs
    {
        public DetailsViewLoadingAndUnloadingEventArgs(object originalSource, SfDataGrid detailsViewDataGrid) : base(originalSource)
        {
            DetailsViewDataGrid = detailsViewDataGrid;
        }

        public SfDataGrid DetailsViewDataGrid { get; }
    }

    public class AutoGeneratingColumnArgs : GridCancelEventArgs
    {
        public AutoGeneratingColumnArgs(GridColumn column, object originalSource) : base(originalSource)
        {
            Column = column;
        }

        public GridColumn Column { get; set; }
    }

    public class AutoGeneratingRelationsArgs : GridCancelEventArgs
    {
        public AutoGeneratingRelationsArgs(GridViewDefinition gridViewDefinition, object originalSource) : base(originalSource)
        {
            GridViewDefinition = gridViewDefinition;
        }

        public GridViewDefinition GridViewDefinition { get; set; }
    }

    public class QueryRowHeightEventArgs : GridEventArgs
    {
        public QueryRowHeightEventArgs(object originalSource, int rowIndex, double height) : base(originalSource)
        {
            RowIndex = rowIndex;
            Height = height;
        }

        public int RowIndex { get; }
        public double Height { get; set; }
        public bool Handled { get; set; }
    }

    public class GridItemsSourceChangedEventArgs : GridEventArgs
    {
        public GridItemsSourceChangedEventArgs(object originalSource, object oldItemsSource, object newItemsSource, Syncfusion.Data.ICollectionViewAdv view) : base(originalSource)
        {
            OldItemsSource = oldItemsSource;
            NewItemsSource = newItemsSource;
            NewView = view;
        }

        public object OldItemsSource { get; }
        public object NewItemsSource { get; }
        public Syncfusion.Data.ICollectionViewAdv NewView { get; }
    }

    public class GridCellDoubleTappedEventArgs : GridEventArgs
    {
        public GridCellDoubleTappedEventArgs(object originalSource, RowColumnIndex rowColumnIndex, GridColumn column, object record) : base(originalSource)
        {
            RowColumnIndex = rowColumnIndex;
            Column = column;
            Record = record;
        }

        public RowColumnIndex RowColumnIndex { get; }
        public GridColumn Column { get; }
        public object Record { get; }
    }

    public class GridUnboundColumnEventsArgs : GridEventArgs
    {
        public GridUnboundColumnEventsArgs(object originalSource, object value, GridColumn column, object record) : base(originalSource)
        {
            Value = value;
            Column = column;
            Record = record;
        }

        public object Value { get; set; }
        public GridColumn Column { get; }
        public object Record { get; }
    }

    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);
    public delegate void GridSelectionChangingEventHandler(object sender, GridSelectionChangingEventArgs e);
    public delegate void CurrentCellActivatedEventHandler(object sender, CurrentCellActivatedEventArgs e);
    public delegate void CurrentCellBeginEditEventHandler(object sender, CurrentCellBeginEditEventArgs e);
    public delegate void CurrentCellDropDownSelectionChangedEventHandler(object sender, CurrentCellDropDownSelectionChangedEventArgs e);
    public delegate void CurrentCellRequestNavigateEventHandler(object sender, CurrentCellRequestNavigateEventArgs e);
    public delegate void GridDetailsViewExpandingEventHandler(object sender, GridDetailsViewExpandingEventArgs e);
    public delegate void GridItemsSourceChangedEventHandler(object sender, GridItemsSourceChangedEventArgs e);
    public delegate void GridCellDoubleTappedEventHandler(object sender, GridCellDoubleTappedEventArgs e);
    public delegate void GridUnboundColumnEventsHandler(object sender, GridUnboundColumnEventsArgs e);

    // ---- rows, columns and renderers of the (undrawn) visual grid ----

    public interface IElement
    {
        FrameworkElement Element { get; }
    }

    /// <summary>A row of the grid (header or record).</summary>
    public class DataRowBase : IElement
    {
        public int RowIndex { get; internal set; }
        public object RowData { get; internal set; }
        public RowType RowType { get; internal set; }
        public bool IsSelectedRow { get; internal set; }
        /// <summary>
        /// Here Element is a new, empty ContentControl that is never shown. In Syncfusion's grid it
        /// is the control that draws the row.
        /// </summary>
        public FrameworkElement Element { get; } = new ContentControl();
    }

    /// <summary>The rows of the grid: the header row, then one row per record of the view.</summary>
    public class RowGenerator
    {
        private readonly SfDataGrid _grid;

        public RowGenerator(SfDataGrid grid)
        {
            _grid = grid;
        }

        /// <summary>
        /// Each read builds a new list, with a header row and then a row for every record of the
        /// view. Syncfusion's row generator keeps only the rows it has realized for the visible
        /// area.
        /// </summary>
        public List<DataRowBase> Items
        {
            get
            {
                var rows = new List<DataRowBase> { new DataRowBase { RowIndex = 0, RowType = RowType.HeaderRow } };
                if (_grid.View == null) return rows;
                int index = 1;
                foreach (Syncfusion.Data.RecordEntry record in _grid.View.Records)
                    rows.Add(new DataRowBase { RowIndex = index++, RowData = record.Data, RowType = RowType.DefaultRow, IsSelectedRow = _grid.SelectedItems.Contains(record.Data) });
                return rows;
            }
        }
    }

    /// <summary>A cell of a row: which column it shows.</summary>
    public class DataColumnBase
    {
        public GridColumn GridColumn { get; internal set; }
    }

    public class GridCell : ContentControl
    {
        public DataColumnBase ColumnBase { get; internal set; }
    }

    public class GridStackedHeaderCellControl : ContentControl { }

    public interface IGridCellRenderer { }

    public class GridCellRendererBase : IGridCellRenderer { }

    public class GridVirtualizingCellRenderer<TDisplay, TEdit> : GridCellRendererBase
        where TDisplay : FrameworkElement where TEdit : FrameworkElement
    {
        public virtual void OnInitializeEditElement(DataColumnBase dataColumn, TEdit uiElement, object dataContext) { }
    }

    public class GridCellRendererCollection : Dictionary<string, IGridCellRenderer>
    {
        public new void Add(string key, IGridCellRenderer renderer) => this[key] = renderer;
    }
}

namespace Syncfusion.UI.Xaml.Grid.Cells
{
    public class GridStackedHeaderCellRenderer : GridVirtualizingCellRenderer<GridStackedHeaderCellControl, GridStackedHeaderCellControl>
    {
        public override void OnInitializeEditElement(DataColumnBase dataColumn, GridStackedHeaderCellControl uiElement, object dataContext) { }
    }
}

namespace Syncfusion.UI.Xaml.Grid.Helpers
{
    /// <summary>The grid's scrolling area (the stand-in draws no rows: it only keeps the offsets).</summary>
    public class VisualContainer
    {
        public double VerticalOffset { get; private set; }
        public void SetVerticalOffset(double offset) => VerticalOffset = Math.Max(0, offset);
    }

    public static class SelectionHelper
    {
        /// <summary>The record shown at a row (row 0 is the header row), or null.</summary>
        public static Syncfusion.Data.NodeEntry GetNodeEntry(SfDataGrid grid, int rowIndex)
            => grid.View?.GetRecordAt(rowIndex - 1);
    }

    public static class GridHelper
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<SfDataGrid, VisualContainer> Containers = new();

        public static VisualContainer GetVisualContainer(this SfDataGrid grid) => Containers.GetValue(grid, g => new VisualContainer());

        public static RowGenerator GetRowGenerator(this SfDataGrid grid) => new RowGenerator(grid);

        /// <summary>Re-lays the columns after changes (nothing to do: no columns are drawn).</summary>
        public static void RefreshColumns(this SfDataGrid grid) { }
    }
}
