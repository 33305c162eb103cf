// Stand-in for the Syncfusion pivot grid (Syncfusion.PivotAnalysis.WPF and the cell grid under it;
// paid licence, not served here). A renderer is not rebuilt: the control, its engine and its cell
// grid hold the settings, items and cell values the program reads and writes. Cells are kept per
// position. The cell grid draws its cells as a plain WPF table (merged blocks spanning their cells),
// each cell drawn asking the program's cell events for its look; a click makes a cell current, a
// double-click edits a cell the handlers made an editable text box, and the typed text is committed
// through CommitCellInfo.
// The engine computes the table the program reads back (PivotEngine.Populate, run when the control's
// ItemSource is set and on Refresh): the items grouped by the pivot rows and columns (sorted values),
// one column per calculation under each column value, subtotals after the groups of fields that show
// them and grand totals last, each value cell summing its calculation over its items; the cell grid's
// model gets the same values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Syncfusion.PivotAnalysis.Base;
using Syncfusion.Windows.ComponentModel;
using Syncfusion.Windows.Controls.Cells;
using Syncfusion.Windows.Controls.Grid;

namespace Syncfusion.PivotAnalysis.Base
{
    public enum SummaryType { Sum, IntTotalSum }

    [Flags]
    public enum PivotCellType
    {
        None = 0,
        ValueCell = 1,
        ExpanderCell = 2,
        TopLeftCell = 4,
        RowHeaderCell = 8,
        ColumnHeaderCell = 16,
        GrandTotalCell = 32,
        TotalCell = 64,
        CalculationHeaderCell = 128,
        HeaderCell = 256,
    }

    /// <summary>A field laid out as pivot rows or columns.</summary>
    public class PivotItem
    {
        public string FieldMappingName { get; set; }
        public string FieldHeader { get; set; }
        public string TotalHeader { get; set; }
        public string Format { get; set; }
        public bool ShowSubTotal { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
        public bool AllowSort { get; set; } = true;
        public bool AllowRunTimeGroupByField { get; set; } = true;
    }

    /// <summary>A value computed over the pivot (Format, SummaryType...).</summary>
    public class PivotComputationInfo
    {
        public string CalculationName { get; set; }
        public string FieldName { get; set; }
        public string FieldHeader { get; set; }
        public string Format { get; set; }
        public SummaryType SummaryType { get; set; }
    }

    public abstract class SummaryBase
    {
        public abstract void Combine(object other);
        /// <summary>Adds the values another summary of the same kind has combined.</summary>
        public abstract void CombineSummary(SummaryBase other);
        /// <summary>A new, empty summary of the same kind.</summary>
        public abstract SummaryBase GetInstance();
        public abstract object GetResult();
        public abstract void Reset();
    }

    /// <summary>Named by the program, which tests a cell's summary for this kind; no calculation of the
    /// program uses it, so it computes nothing here.</summary>
    public abstract class DisplayIfDiscreteValuesEqual : SummaryBase
    {
    }

    /// <summary>The summary of a calculation (Sum, or IntTotalSum as a whole number) over the values it combines.</summary>
    sealed class FieldSummary : SummaryBase
    {
        private readonly SummaryType _type;
        private decimal _sum;

        public FieldSummary(SummaryType type) { _type = type; }

        public override void Combine(object other)
        {
            if (other == null || other is DBNull) return;
            try { _sum += Convert.ToDecimal(other, System.Globalization.CultureInfo.CurrentCulture); }
            catch (Exception) { }
        }

        public override void CombineSummary(SummaryBase other)
        {
            if (other is FieldSummary summary) _sum += summary._sum;
        }

        public override SummaryBase GetInstance() => new FieldSummary(_type);

        public override object GetResult() => _type == SummaryType.IntTotalSum ? (object)(int)_sum : (double)_sum;

        public override void Reset() => _sum = 0;
    }

    /// <summary>Reads a named value of an item (a property, or a column of a DataRowView) and orders values.</summary>
    static class PivotValues
    {
        public static object Of(object item, string name)
        {
            if (item == null || string.IsNullOrEmpty(name)) return null;
            if (item is System.Data.DataRowView view)
                return view.Row.Table.Columns.Contains(name) && !view.Row.IsNull(name) ? view[name] : null;
            return item.GetType().GetProperty(name)?.GetValue(item);
        }

        public static string Format(object value, string format)
            => value == null ? string.Empty : string.IsNullOrEmpty(format) ? value.ToString() : string.Format("{0:" + format + "}", value);

        /// <summary>Empty first, then by value (by text across types).</summary>
        public static readonly IComparer<object> Order = Comparer<object>.Create((x, y) =>
        {
            if (x == null) return y == null ? 0 : -1;
            if (y == null) return 1;
            if (x.GetType() == y.GetType() && x is IComparable comparable) return comparable.CompareTo(y);
            return string.Compare(Convert.ToString(x), Convert.ToString(y), StringComparison.CurrentCulture);
        });
    }

    /// <summary>One cell of the pivot: its value, shown text and kind.</summary>
    public class PivotCellInfo
    {
        public object Value { get; set; }
        public string FormattedText { get; set; }
        public PivotCellType CellType { get; set; }
        public string Format { get; set; }
        public string Key { get; set; }
        public SummaryBase Summary { get; set; }
        public IList RawValues { get; set; } = new List<object>();
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
        public object Tag { get; set; }
        /// <summary>The merged block this cell heads, or null.</summary>
        public CoveredCellRange CellRange { get; set; }

        /// <summary>The value as a number (0 when it is not one).</summary>
        public double DoubleValue
        {
            get
            {
                if (Value == null) return 0;
                try { return Convert.ToDouble(Value, System.Globalization.CultureInfo.CurrentCulture); }
                catch (Exception) { return 0; }
            }
        }
    }

    public class CoveredCellRange
    {
        public CoveredCellRange(int top, int left, int bottom, int right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public int Top { get; }
        public int Left { get; }
        public int Bottom { get; }
        public int Right { get; }
    }

    /// <summary>An ordered list kept sorted by its comparer.</summary>
    public class BinaryList : List<object>
    {
        public int AddIfUnique(object item)
        {
            int index = BinarySearch(item);
            if (index >= 0) return index;
            Insert(~index, item);
            return ~index;
        }
    }

    /// <summary>The pivot engine: holds the fields, calculations and items; cells are kept by position.
    /// Populate lays the table out: the header rows (one per pivot column, then one naming the
    /// calculations when there are several), then a row per value of the pivot rows; the row headers
    /// (one column per pivot row), then a column per calculation under each value of the pivot columns.
    /// A field that shows subtotals (not the innermost) has an expander header spanning its group and a
    /// total row or column after it; the grand totals come last. As the engine that is not indexed,
    /// RowCount and ColumnCount count one row and one column past the table.</summary>
    public class PivotEngine
    {
        private readonly Dictionary<(int, int), PivotCellInfo> _cells = new Dictionary<(int, int), PivotCellInfo>();
        private readonly Dictionary<(int, int), int[]> _rawItems = new Dictionary<(int, int), int[]>();
        private List<object> _items = new List<object>();

        /// <summary>A row or column of the table: its items, and whether it is a value, a subtotal or the grand total.</summary>
        private sealed class AxisEntry
        {
            public int[] Items;
            public PivotCellType Kind;
            public int Level;
            public object Value;
        }

        /// <summary>The header of a group: its field level, its first and last entries and its value.</summary>
        private sealed class AxisHeader
        {
            public int Level;
            public int First;
            public int Last;
            public object Value;
        }

        public List<PivotItem> PivotRows { get; } = new List<PivotItem>();
        public List<PivotItem> PivotColumns { get; } = new List<PivotItem>();
        public List<PivotComputationInfo> PivotCalculations { get; } = new List<PivotComputationInfo>();
        public object ItemSource { get; set; }
        public IList DataSourceList => ItemSource as IList ?? (ItemSource is IEnumerable e ? new List<object>(System.Linq.Enumerable.Cast<object>(e)) : new List<object>());
        public bool ShowCalculationsAsColumns { get; set; } = true;
        public bool UseIndexedEngine { get; set; }
        public bool ShowGrandTotals { get; set; } = true;
        public int RowCount { get; set; }
        public int ColumnCount { get; set; }

        public PivotCellInfo this[int row, int column]
        {
            get
            {
                if (row < 0 || column < 0) return null;
                if (!_cells.TryGetValue((row, column), out PivotCellInfo cell))
                    _cells[(row, column)] = cell = new PivotCellInfo { RowIndex = row, ColumnIndex = column, FormattedText = string.Empty };
                return cell;
            }
        }

        /// <summary>The items summed in a value cell (none for any other cell).</summary>
        public List<object> GetRawItemsFor(int row, int column)
            => _rawItems.TryGetValue((row, column), out int[] items) ? items.Select(i => _items[i]).ToList() : new List<object>();

        /// <summary>The field of the calculation shown in a value column.</summary>
        public string GetFieldNameAtIndex(int column)
        {
            if (PivotCalculations.Count == 0) return string.Empty;
            if (ShowCalculationsAsColumns) column -= PivotRows.Count;
            return PivotCalculations[Math.Abs(column) % PivotCalculations.Count].FieldName;
        }

        /// <summary>The rows and columns of the table laid out (past the header rows and columns).</summary>
        internal int TableRowCount => RowCount - (UseIndexedEngine || RowCount == 0 ? 0 : 1);
        internal int TableColumnCount => ColumnCount - (UseIndexedEngine || ColumnCount == 0 ? 0 : 1);
        internal IEnumerable<KeyValuePair<(int, int), PivotCellInfo>> Cells => _cells;

        /// <summary>Computes the table from ItemSource, the pivot rows and columns and the calculations.</summary>
        public void Populate()
        {
            _cells.Clear();
            _rawItems.Clear();
            _items = DataSourceList.Cast<object>().ToList();
            int[] all = Enumerable.Range(0, _items.Count).ToArray();
            var rowHeaders = new List<AxisHeader>();
            var columnHeaders = new List<AxisHeader>();
            List<AxisEntry> rows = Axis(PivotRows, all, rowHeaders);
            List<AxisEntry> columns = Axis(PivotColumns, all, columnHeaders);

            int fieldRows = PivotRows.Count;
            int fieldColumns = PivotColumns.Count;
            int calculations = Math.Max(1, PivotCalculations.Count);
            bool calculationRow = PivotCalculations.Count > 1 || fieldColumns == 0;
            int headerRows = fieldColumns + (calculationRow ? 1 : 0);
            int tableRows = headerRows + rows.Count;
            int tableColumns = fieldRows + columns.Count * calculations;

            // The top left block; its last row names the pivot rows.
            for (int r = 0; r < headerRows; r++)
                for (int c = 0; c < fieldRows; c++)
                {
                    if (r == headerRows - 1)
                        SetCell(r, c, PivotRows[c].FieldHeader ?? PivotRows[c].FieldMappingName, PivotCellType.HeaderCell | PivotCellType.RowHeaderCell, null, null);
                    else
                        SetCell(r, c, null, PivotCellType.TopLeftCell, null, null);
                }

            // The column headers, the subtotal and grand total headers and the calculation names.
            for (int r = 0; r < headerRows; r++)
                for (int c = fieldRows; c < tableColumns; c++)
                    SetCell(r, c, null, r == headerRows - 1 && calculationRow ? PivotCellType.CalculationHeaderCell : PivotCellType.ColumnHeaderCell, null, null);
            foreach (var header in columnHeaders)
            {
                int first = fieldRows + header.First * calculations;
                int last = fieldRows + header.Last * calculations + calculations - 1;
                bool expander = header.Level < fieldColumns - 1 && PivotColumns[header.Level].ShowSubTotal;
                var cell = SetCell(header.Level, first, header.Value, PivotCellType.ColumnHeaderCell | (expander ? PivotCellType.ExpanderCell : PivotCellType.None), PivotColumns[header.Level].Format, null);
                if (last > first) cell.CellRange = new CoveredCellRange(header.Level, first, header.Level, last);
            }
            for (int e = 0; e < columns.Count; e++)
            {
                if (columns[e].Kind != PivotCellType.None && fieldColumns > 0)
                    SetCell(columns[e].Level, fieldRows + e * calculations, TotalLabel(columns[e], PivotColumns), columns[e].Kind | PivotCellType.ColumnHeaderCell, null, null);
                if (calculationRow)
                    for (int k = 0; k < calculations && k < PivotCalculations.Count; k++)
                        SetCell(headerRows - 1, fieldRows + e * calculations + k, CalculationHeader(PivotCalculations[k]), PivotCellType.CalculationHeaderCell, null, null);
            }

            // The row headers: each value on the first row of its group, the subtotal and grand total labels.
            for (int r = 0; r < rows.Count; r++)
                for (int c = 0; c < fieldRows; c++)
                    SetCell(headerRows + r, c, null, PivotCellType.RowHeaderCell | rows[r].Kind, null, null);
            foreach (var header in rowHeaders)
            {
                bool expander = header.Level < fieldRows - 1 && PivotRows[header.Level].ShowSubTotal;
                var cell = SetCell(headerRows + header.First, header.Level, header.Value, PivotCellType.RowHeaderCell | (expander ? PivotCellType.ExpanderCell : PivotCellType.None), PivotRows[header.Level].Format, null);
                if (header.Last > header.First) cell.CellRange = new CoveredCellRange(headerRows + header.First, header.Level, headerRows + header.Last, header.Level);
            }
            for (int r = 0; r < rows.Count; r++)
                if (rows[r].Kind != PivotCellType.None && fieldRows > 0)
                    SetCell(headerRows + r, rows[r].Level, TotalLabel(rows[r], PivotRows), rows[r].Kind | PivotCellType.RowHeaderCell, null, null);

            // The value cells: each calculation summed over the items of its row and its column.
            for (int e = 0; e < columns.Count; e++)
            {
                var inColumn = new HashSet<int>(columns[e].Items);
                for (int r = 0; r < rows.Count; r++)
                {
                    int[] items = rows[r].Items.Where(inColumn.Contains).ToArray();
                    for (int k = 0; k < calculations; k++)
                    {
                        var calculation = k < PivotCalculations.Count ? PivotCalculations[k] : null;
                        SummaryBase summary = calculation == null ? null : new FieldSummary(calculation.SummaryType);
                        var raw = new List<object>();
                        if (summary != null)
                            foreach (int i in items)
                            {
                                object value = PivotValues.Of(_items[i], calculation.FieldName);
                                raw.Add(value);
                                summary.Combine(value);
                            }
                        object result = summary == null || items.Length == 0 ? null : summary.GetResult();
                        var cell = SetCell(headerRows + r, fieldRows + e * calculations + k, result, PivotCellType.ValueCell | rows[r].Kind | columns[e].Kind, calculation?.Format, summary);
                        cell.RawValues = raw;
                        _rawItems[(cell.RowIndex, cell.ColumnIndex)] = items;
                    }
                }
            }

            RowCount = tableRows + (UseIndexedEngine || tableRows == 0 ? 0 : 1);
            ColumnCount = tableColumns + (UseIndexedEngine || tableColumns == 0 ? 0 : 1);
        }

        private PivotCellInfo SetCell(int row, int column, object value, PivotCellType type, string format, SummaryBase summary)
        {
            var cell = new PivotCellInfo
            {
                RowIndex = row,
                ColumnIndex = column,
                Value = value,
                FormattedText = PivotValues.Format(value, format),
                CellType = type,
                Format = format,
                Summary = summary,
            };
            _cells[(row, column)] = cell;
            return cell;
        }

        private static string CalculationHeader(PivotComputationInfo calculation)
            => calculation.FieldHeader ?? calculation.CalculationName ?? calculation.FieldName;

        private static string TotalLabel(AxisEntry entry, List<PivotItem> fields)
            => entry.Kind == PivotCellType.GrandTotalCell ? "Grand Total" : entry.Value + " " + (fields[entry.Level].TotalHeader ?? "Total");

        /// <summary>The entries of one axis: the groups of its fields, then the grand total.</summary>
        private List<AxisEntry> Axis(List<PivotItem> fields, int[] all, List<AxisHeader> headers)
        {
            var entries = new List<AxisEntry>();
            if (fields.Count == 0)
            {
                entries.Add(new AxisEntry { Items = all, Kind = PivotCellType.None });
                return entries;
            }
            AddGroups(fields, all, 0, entries, headers);
            if (ShowGrandTotals)
                entries.Add(new AxisEntry { Items = all, Kind = PivotCellType.GrandTotalCell, Level = 0 });
            return entries;
        }

        private void AddGroups(List<PivotItem> fields, int[] items, int level, List<AxisEntry> entries, List<AxisHeader> headers)
        {
            if (level == fields.Count)
            {
                entries.Add(new AxisEntry { Items = items, Kind = PivotCellType.None, Level = level });
                return;
            }
            var groups = items.GroupBy(i => PivotValues.Of(_items[i], fields[level].FieldMappingName)).OrderBy(g => g.Key, PivotValues.Order);
            foreach (var group in groups)
            {
                int first = entries.Count;
                AddGroups(fields, group.ToArray(), level + 1, entries, headers);
                headers.Add(new AxisHeader { Level = level, First = first, Last = entries.Count - 1, Value = group.Key });
                if (level < fields.Count - 1 && fields[level].ShowSubTotal)
                    entries.Add(new AxisEntry { Items = group.ToArray(), Kind = PivotCellType.TotalCell, Level = level, Value = group.Key });
            }
        }
    }
}

namespace Syncfusion.Windows.ComponentModel
{
    public class SyncfusionRoutedEventArgs : RoutedEventArgs
    {
    }

    public class SyncfusionCancelRoutedEventArgs : SyncfusionRoutedEventArgs
    {
        public bool Cancel { get; set; }
    }

    public delegate void SyncfusionCancelRoutedEventHandler(object sender, SyncfusionCancelRoutedEventArgs e);
}

namespace Syncfusion.Windows.Controls.Cells
{
    /// <summary>A row and column position in the cell grid.</summary>
    public struct RowColumnIndex
    {
        public RowColumnIndex(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
    }
}

namespace Syncfusion.Windows.Controls.Grid
{
    public enum GridCellActivateAction { DblClickOnCell }

    /// <summary>The look and value of one cell.</summary>
    public class GridStyleInfo
    {
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
        public object CellValue { get; set; }
        public string CellType { get; set; }
        public bool ReadOnly { get; set; }
        public string FormattedText { get; set; }
    }

    public class GridModelOptions
    {
        public GridCellActivateAction ActivateCurrentCellBehavior { get; set; } = GridCellActivateAction.DblClickOnCell;
    }

    /// <summary>The grid's cells, kept by position.</summary>
    public class GridModel
    {
        private readonly Dictionary<(int, int), GridStyleInfo> _cells = new Dictionary<(int, int), GridStyleInfo>();

        public GridStyleInfo this[int row, int column]
        {
            get
            {
                if (!_cells.TryGetValue((row, column), out GridStyleInfo style))
                    _cells[(row, column)] = style = new GridStyleInfo { RowIndex = row, ColumnIndex = column };
                return style;
            }
        }

        public GridModelOptions Options { get; } = new GridModelOptions();
        public int RowCount { get; set; }
        public int ColumnCount { get; set; }

        internal void Clear() => _cells.Clear();
    }

    public struct GridRangeInfo
    {
        public int Top { get; private set; }
        public int Left { get; private set; }
        public int Bottom { get; private set; }
        public int Right { get; private set; }

        public static GridRangeInfo Cell(int row, int column) => new GridRangeInfo { Top = row, Left = column, Bottom = row, Right = column };
    }

    /// <summary>A block of merged cells.</summary>
    public class CoveredCellInfo
    {
        public CoveredCellInfo(int top, int left, int bottom, int right)
        {
            Top = top;
            Left = left;
            Bottom = bottom;
            Right = right;
        }

        public int Top { get; }
        public int Left { get; }
        public int Bottom { get; }
        public int Right { get; }
    }

    public class GridCellRendererBase
    {
        public bool IsModified { get; set; }
        public object ControlValue { get; set; }
    }

    /// <summary>The current cell of the grid.</summary>
    public class GridCurrentCell
    {
        public int RowIndex { get; private set; } = -1;
        public int ColumnIndex { get; private set; } = -1;
        public bool IsEditing { get; private set; }
        public GridCellRendererBase Renderer { get; } = new GridCellRendererBase();

        /// <summary>Raised with the old position when the current cell moves.</summary>
        internal event Action<int, int> Moved;
        /// <summary>Raised when an edit is cancelled, so the grid closes its editor.</summary>
        internal event Action EditCancelled;

        public bool MoveTo(int rowIndex, int columnIndex)
        {
            int oldRow = RowIndex, oldColumn = ColumnIndex;
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
            Moved?.Invoke(oldRow, oldColumn);
            return true;
        }

        public bool MoveTo(RowColumnIndex index) => MoveTo(index.RowIndex, index.ColumnIndex);

        internal void BeginEdit() => IsEditing = true;

        internal void EndEdit()
        {
            IsEditing = false;
            Renderer.IsModified = false;
        }

        public void CancelEdit()
        {
            bool editing = IsEditing;
            EndEdit();
            if (editing) EditCancelled?.Invoke();
        }

        public void Deactivate()
        {
            CancelEdit();
            MoveTo(-1, -1);
        }
    }

    public class GridCellEventArgs : EventArgs
    {
        public GridCellEventArgs(RowColumnIndex cell, GridStyleInfo style)
        {
            Cell = cell;
            Style = style;
        }

        public RowColumnIndex Cell { get; }
        public GridStyleInfo Style { get; }
    }

    public class GridQueryCellInfoEventArgs : GridCellEventArgs
    {
        public GridQueryCellInfoEventArgs(RowColumnIndex cell, GridStyleInfo style) : base(cell, style) { }
    }

    public class GridCommitCellInfoEventArgs : GridCellEventArgs
    {
        public GridCommitCellInfoEventArgs(RowColumnIndex cell, GridStyleInfo style) : base(cell, style) { }
    }

    public class GridPrepareRenderCellEventArgs : GridCellEventArgs
    {
        public GridPrepareRenderCellEventArgs(RowColumnIndex cell, GridStyleInfo style) : base(cell, style) { }
    }

    public class GridCellTextEventArgs : GridCellEventArgs
    {
        public GridCellTextEventArgs(RowColumnIndex cell, GridStyleInfo style) : base(cell, style) { }
    }

    public class GridCellClickEventArgs : GridCellEventArgs
    {
        public GridCellClickEventArgs(RowColumnIndex cell, GridStyleInfo style) : base(cell, style) { }
    }

    public class GridCellKeyEventArgs : SyncfusionRoutedEventArgs
    {
        public GridCellKeyEventArgs(Key key)
        {
            Key = key;
        }

        public Key Key { get; }
    }

    public delegate void GridQueryCellInfoEventHandler(object sender, GridQueryCellInfoEventArgs e);
    public delegate void GridCommitCellInfoEventHandler(object sender, GridCommitCellInfoEventArgs e);
    public delegate void GridPrepareRenderCellEventHandler(object sender, GridPrepareRenderCellEventArgs e);
    public delegate void GridCellTextEventHandler(object sender, GridCellTextEventArgs e);
    public delegate void GridCellClickEventHandler(object sender, GridCellClickEventArgs e);
    public delegate void GridCellKeyEventHandler(object sender, GridCellKeyEventArgs e);

    /// <summary>The cell grid: a model of cells drawn as a plain WPF table (a merged block spans its cells), a
    /// current cell and the cell events. Each cell drawn asks QueryCellInfo, QueryCellFormattedText and
    /// PrepareRenderCell for its look and shows the text and colours they leave. A click makes a cell the
    /// current cell and raises CellClick; a double-click on a cell the handlers made a "TextBox" and left
    /// editable asks CurrentCellStartEditing (which may cancel) and opens a text box on it. Enter or leaving
    /// it stores the typed text, when changed, as the cell's value and raises CommitCellInfo; Escape cancels.
    /// Keys on the current cell raise CurrentCellKeyDown.</summary>
    public class GridControlBase : ContentControl
    {
        private readonly Dictionary<(int, int), CoveredCellInfo> _covered = new Dictionary<(int, int), CoveredCellInfo>();
        private readonly Dictionary<(int, int), Border> _drawn = new Dictionary<(int, int), Border>();
        private readonly System.Windows.Controls.Grid _table = new System.Windows.Controls.Grid();
        private TextBox _editor;
        private string _editorText;
        private bool _layOutPending;

        public GridControlBase()
        {
            Content = new ScrollViewer { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Content = _table };
            CurrentCell.Moved += (row, column) =>
            {
                MarkCurrent(row, column);
                if (CurrentCell.RowIndex >= 0 && CurrentCell.ColumnIndex >= 0)
                    DrawCell(CurrentCell.RowIndex, CurrentCell.ColumnIndex);
            };
            CurrentCell.EditCancelled += () => EndEdit(false);
        }

        public GridModel Model { get; } = new GridModel();
        public GridCurrentCell CurrentCell { get; } = new GridCurrentCell();

        public event GridQueryCellInfoEventHandler QueryCellInfo;
        public event GridCommitCellInfoEventHandler CommitCellInfo;
        public event GridPrepareRenderCellEventHandler PrepareRenderCell;
        public event GridCellTextEventHandler QueryCellFormattedText;
        public event GridCellClickEventHandler CellClick;
        public event GridCellKeyEventHandler CurrentCellKeyDown;
        public event SyncfusionCancelRoutedEventHandler CurrentCellStartEditing;

        /// <summary>The merged block a cell belongs to (the cell alone when it is not merged).</summary>
        public CoveredCellInfo GetCoveredCell(RowColumnIndex index)
            => _covered.TryGetValue((index.RowIndex, index.ColumnIndex), out CoveredCellInfo covered) ? covered
               : new CoveredCellInfo(index.RowIndex, index.ColumnIndex, index.RowIndex, index.ColumnIndex);

        internal void ClearCovered() => _covered.Clear();

        internal void Cover(CoveredCellInfo block)
        {
            for (int r = block.Top; r <= block.Bottom; r++)
                for (int c = block.Left; c <= block.Right; c++)
                    _covered[(r, c)] = block;
        }

        /// <summary>Draws the cells again, as the grid redraws them.</summary>
        public void InvalidateCell(GridRangeInfo range)
        {
            for (int r = range.Top; r <= range.Bottom; r++)
                for (int c = range.Left; c <= range.Right; c++)
                    DrawCell(r, c);
        }

        public void InvalidateCells()
        {
            foreach (var key in _drawn.Keys.ToList())
                DrawCell(key.Item1, key.Item2);
        }

        /// <summary>Fills a cell's style from the grid's source before the handlers see it (nothing here).</summary>
        private protected virtual void FillStyle(GridStyleInfo style) { }

        /// <summary>Whether a cell is a header or a total (drawn grey or bold).</summary>
        private protected virtual bool IsHeaderCell(int row, int column) => false;
        private protected virtual bool IsTotalCell(int row, int column) => false;

        /// <summary>Lays the model's cells out again once the handlers hooked beside the change are in place
        /// (the program hooks some after giving the grid its data).</summary>
        internal void LayOut()
        {
            if (_layOutPending) return;
            _layOutPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
            {
                _layOutPending = false;
                EndEdit(false);
                _drawn.Clear();
                _table.Children.Clear();
                _table.RowDefinitions.Clear();
                _table.ColumnDefinitions.Clear();
                for (int r = 0; r < Model.RowCount; r++)
                    _table.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                for (int c = 0; c < Model.ColumnCount; c++)
                    _table.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
                for (int r = 0; r < Model.RowCount; r++)
                    for (int c = 0; c < Model.ColumnCount; c++)
                    {
                        CoveredCellInfo block = GetCoveredCell(new RowColumnIndex(r, c));
                        if (block.Top != r || block.Left != c) continue;
                        var border = new Border { BorderThickness = new Thickness(0.5), Tag = new RowColumnIndex(r, c) };
                        System.Windows.Controls.Grid.SetRow(border, r);
                        System.Windows.Controls.Grid.SetColumn(border, c);
                        System.Windows.Controls.Grid.SetRowSpan(border, Math.Min(block.Bottom, Model.RowCount - 1) - r + 1);
                        System.Windows.Controls.Grid.SetColumnSpan(border, Math.Min(block.Right, Model.ColumnCount - 1) - c + 1);
                        border.MouseLeftButtonDown += Cell_MouseLeftButtonDown;
                        _table.Children.Add(border);
                        _drawn[(r, c)] = border;
                        DrawCell(r, c);
                    }
            }));
        }

        /// <summary>Asks the handlers for a cell's look and value and shows what they leave.</summary>
        private void DrawCell(int r, int c)
        {
            var index = new RowColumnIndex(r, c);
            GridStyleInfo style = Model[r, c];
            FillStyle(style);
            QueryCellInfo?.Invoke(this, new GridQueryCellInfoEventArgs(index, style));
            QueryCellFormattedText?.Invoke(this, new GridCellTextEventArgs(index, style));
            // A handler may change the source's own text (read again).
            FillStyle(style);
            PrepareRenderCell?.Invoke(this, new GridPrepareRenderCellEventArgs(index, style));

            if (!_drawn.TryGetValue((r, c), out Border border) || (_editor != null && border.Child == _editor)) return;
            bool header = IsHeaderCell(r, c);
            border.Background = header ? Brushes.Gainsboro : style.CellType == "TextBox" && !style.ReadOnly ? Brushes.White : Brushes.WhiteSmoke;
            border.Child = new TextBlock
            {
                Text = style.FormattedText ?? style.CellValue?.ToString() ?? string.Empty,
                Foreground = Brushes.Black,
                FontWeight = header || IsTotalCell(r, c) ? FontWeights.Bold : FontWeights.Normal,
                TextAlignment = header ? TextAlignment.Left : TextAlignment.Right,
                Margin = new Thickness(4, 1, 4, 1),
            };
            MarkCurrent(r, c);
        }

        private void MarkCurrent(int r, int c)
        {
            if (!_drawn.TryGetValue((r, c), out Border border)) return;
            bool current = GetCoveredCell(new RowColumnIndex(CurrentCell.RowIndex, CurrentCell.ColumnIndex)).Top == r
                && GetCoveredCell(new RowColumnIndex(CurrentCell.RowIndex, CurrentCell.ColumnIndex)).Left == c && CurrentCell.RowIndex >= 0;
            border.BorderBrush = current ? Brushes.RoyalBlue : Brushes.LightGray;
            border.BorderThickness = new Thickness(current ? 1.5 : 0.5);
        }

        private void Cell_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var border = (Border)sender;
            if (_editor != null && border.Child == _editor) return;
            var index = (RowColumnIndex)border.Tag;
            Focus();
            CurrentCell.MoveTo(index);
            CellClick?.Invoke(this, new GridCellClickEventArgs(index, Model[index.RowIndex, index.ColumnIndex]));
            if (e.ClickCount == 2)
                BeginEdit(index);
            e.Handled = true;
        }

        /// <summary>Opens a text box on a cell the handlers (asked again now) made an editable text box.</summary>
        private void BeginEdit(RowColumnIndex index)
        {
            DrawCell(index.RowIndex, index.ColumnIndex);
            GridStyleInfo style = Model[index.RowIndex, index.ColumnIndex];
            if (style.CellType != "TextBox" || style.ReadOnly || !_drawn.TryGetValue((index.RowIndex, index.ColumnIndex), out Border border)) return;
            var starting = new SyncfusionCancelRoutedEventArgs();
            CurrentCellStartEditing?.Invoke(this, starting);
            if (starting.Cancel) return;
            CurrentCell.BeginEdit();
            _editorText = style.FormattedText ?? style.CellValue?.ToString() ?? string.Empty;
            _editor = new TextBox { Text = _editorText, Tag = index, MinWidth = 40, TextAlignment = TextAlignment.Right };
            _editor.KeyDown += (s, e) =>
            {
                if (e.Key == Key.Enter) { EndEdit(true); e.Handled = true; }
                else if (e.Key == Key.Escape) { CurrentCell.CancelEdit(); e.Handled = true; }
            };
            _editor.LostKeyboardFocus += (s, e) => EndEdit(true);
            border.Child = _editor;
            _editor.Focus();
            _editor.SelectAll();
        }

        /// <summary>Closes the editor; a changed text becomes the cell's value and is committed.</summary>
        private void EndEdit(bool commit)
        {
            TextBox editor = _editor;
            if (editor == null) return;
            _editor = null;
            var index = (RowColumnIndex)editor.Tag;
            if (commit && CurrentCell.IsEditing && editor.Text != _editorText)
            {
                GridStyleInfo style = Model[index.RowIndex, index.ColumnIndex];
                CurrentCell.Renderer.ControlValue = editor.Text;
                CurrentCell.Renderer.IsModified = true;
                style.CellValue = editor.Text;
                CommitCellInfo?.Invoke(this, new GridCommitCellInfoEventArgs(index, style));
            }
            CurrentCell.EndEdit();
            if (editor.IsKeyboardFocusWithin) Focus();
            DrawCell(index.RowIndex, index.ColumnIndex);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (CurrentCell.RowIndex >= 0)
                CurrentCellKeyDown?.Invoke(this, new GridCellKeyEventArgs(e.Key));
        }
    }
}

namespace Syncfusion.Windows.Controls.PivotGrid
{
    public enum PivotGridVisualStyle { Office2019Colorful }

    /// <summary>The cell grid inside a pivot grid.</summary>
    public class PivotGridControlBase : GridControlBase
    {
        public PivotGridControlBase(PivotGridControl owner)
        {
            Owner = owner;
        }

        public PivotGridControl Owner { get; }
        public PivotEngine PivotEngine => Owner.PivotEngine;

        /// <summary>A cell's value (the text it shows, never null) and text come from the engine's cell.</summary>
        private protected override void FillStyle(GridStyleInfo style)
        {
            PivotCellInfo cell = PivotEngine[style.RowIndex, style.ColumnIndex];
            if (cell == null) return;
            style.CellValue = cell.FormattedText ?? string.Empty;
            style.FormattedText = cell.FormattedText;
        }

        private protected override bool IsHeaderCell(int row, int column)
            => (PivotEngine[row, column].CellType & PivotCellType.ValueCell) == 0;

        private protected override bool IsTotalCell(int row, int column)
            => (PivotEngine[row, column].CellType & (PivotCellType.TotalCell | PivotCellType.GrandTotalCell)) != 0;
    }

    /// <summary>Applies the value edits of a pivot grid.</summary>
    public class PivotEditingManager
    {
        public PivotEditingManager(PivotGridControl pivotGrid)
        {
            PivotGrid = pivotGrid;
        }

        public PivotGridControl PivotGrid { get; }

        /// <summary>Stores an edited value in the pivot cell and the grid cell.</summary>
        protected virtual void ChangeValue(object oldValue, object newValue, int row1, int col1, PivotCellInfo pi)
        {
            if (pi != null)
            {
                pi.Value = newValue;
                pi.FormattedText = newValue?.ToString() ?? string.Empty;
            }
            PivotGrid.InternalGrid.Model[row1, col1].CellValue = newValue;
        }
    }

    public class HyperlinkCellClickEventArgs : EventArgs
    {
        public HyperlinkCellClickEventArgs(RowColumnIndex rowColumnIndex)
        {
            RowColumnIndex = rowColumnIndex;
        }

        public RowColumnIndex RowColumnIndex { get; }
    }

    /// <summary>The pivot grid: its engine's fields and calculations, its items and its cell grid, which it shows.</summary>
    public class PivotGridControl : ContentControl
    {
        public PivotGridControl()
        {
            PivotEngine = new PivotEngine();
            InternalGrid = new PivotGridControlBase(this);
            EditManager = new PivotEditingManager(this);
            Content = InternalGrid;
        }

        public static readonly DependencyProperty ItemSourceProperty = DependencyProperty.Register(
            nameof(ItemSource), typeof(object), typeof(PivotGridControl), new PropertyMetadata(null, (d, e) =>
            {
                var grid = (PivotGridControl)d;
                grid.PivotEngine.ItemSource = e.NewValue;
                grid.Refresh();
            }));
        public object ItemSource { get => GetValue(ItemSourceProperty); set => SetValue(ItemSourceProperty, value); }

        public static readonly DependencyProperty ShowGrandTotalsProperty = DependencyProperty.Register(
            nameof(ShowGrandTotals), typeof(bool), typeof(PivotGridControl), new PropertyMetadata(true, (d, e) => ((PivotGridControl)d).PivotEngine.ShowGrandTotals = (bool)e.NewValue));
        public bool ShowGrandTotals { get => (bool)GetValue(ShowGrandTotalsProperty); set => SetValue(ShowGrandTotalsProperty, value); }

        public PivotEngine PivotEngine { get; }
        public PivotGridControlBase InternalGrid { get; }
        public PivotEditingManager EditManager { get; set; }
        public List<PivotItem> PivotRows => PivotEngine.PivotRows;
        public List<PivotItem> PivotColumns => PivotEngine.PivotColumns;
        public List<PivotComputationInfo> PivotCalculations => PivotEngine.PivotCalculations;
        public bool ShowCalculationsAsColumns { get => PivotEngine.ShowCalculationsAsColumns; set => PivotEngine.ShowCalculationsAsColumns = value; }
        public bool EnableValueEditing { get; set; }
        public bool EnableSpecificColumnEditing { get; set; }
        public List<string> EditColumnList { get; set; } = new List<string>();
        public bool EnableUpdating { get; set; }
        public bool ShowFieldList { get; set; }
        public bool ShowPivotValueChooser { get; set; }
        public PivotGridVisualStyle VisualStyle { get; set; }

        /// <summary>Computes the pivot again, gives the cell grid's model its cells (each one's value is the
        /// text it shows, as the program reads them back) and merged blocks, and draws the table again.</summary>
        public void Refresh()
        {
            PivotEngine.Populate();
            GridModel model = InternalGrid.Model;
            model.Clear();
            InternalGrid.ClearCovered();
            model.RowCount = PivotEngine.TableRowCount;
            model.ColumnCount = PivotEngine.TableColumnCount;
            foreach (var pair in PivotEngine.Cells)
            {
                GridStyleInfo style = model[pair.Key.Item1, pair.Key.Item2];
                style.CellValue = pair.Value.FormattedText ?? string.Empty;
                style.FormattedText = pair.Value.FormattedText;
                if (pair.Value.CellRange is CoveredCellRange range)
                    InternalGrid.Cover(new CoveredCellInfo(range.Top, range.Left, range.Bottom, range.Right));
            }
            InternalGrid.LayOut();
        }
    }
}
