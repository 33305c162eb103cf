// Stand-in for DevExpress WPF pivot grid (not served by any registry here): holds its data source and
// fields and computes the data area the program reads back: the source rows grouped by the row and
// column fields (sorted values, a total after each group of more than one value, a grand total last),
// with one column per data field, so that RowCount, ColumnCount and CreateDrillDownDataSource give the
// source rows behind each cell. It draws that table (PivotGridDraw.cs) and exports the source rows of
// its fields to .xlsx (ClosedXML) or .csv.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DevExpress.Utils;
using DevExpress.XtraPivotGrid;
using DevExpress.XtraPivotGrid.Selection;

namespace DevExpress.XtraPivotGrid.Selection
{
    /// <summary>The selected cells of a pivot grid.</summary>
    public class ReadOnlyCells : ReadOnlyCollection<System.Drawing.Point>
    {
        public ReadOnlyCells(IList<System.Drawing.Point> cells) : base(cells) { }
    }
}

namespace DevExpress.Xpf.PivotGrid.Internal
{
    /// <summary>The data context of a cell drawn by a field's CellTemplate (no pivot field of the program has
    /// one, so none is drawn here: the program only tests an editor's data context for it).</summary>
    public class CellsAreaItem
    {
        public int ColumnIndex { get; set; }
        public int RowIndex { get; set; }
        public object RowValue { get; set; }
        public bool IsTotalAppearance { get; set; }
    }
}

namespace DevExpress.Xpf.PivotGrid
{
    public enum FieldArea { RowArea, ColumnArea, DataArea }
    public enum FieldValueType { Value, Total, GrandTotal }

    public class PivotGridField : FrameworkContentElement
    {
        // A change of what the field groups or sums makes its grid compute its data area again.
        static void OnLayoutChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) => ((PivotGridField)d).Owner?.InvalidateLayout();

        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register(nameof(FieldName), typeof(string), typeof(PivotGridField), new PropertyMetadata(null, OnLayoutChanged));
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(nameof(Caption), typeof(string), typeof(PivotGridField));
        public static readonly DependencyProperty AreaProperty = DependencyProperty.Register(nameof(Area), typeof(FieldArea), typeof(PivotGridField), new PropertyMetadata(FieldArea.RowArea, OnLayoutChanged));
        public static readonly DependencyProperty AreaIndexProperty = DependencyProperty.Register(nameof(AreaIndex), typeof(int), typeof(PivotGridField), new PropertyMetadata(0, OnLayoutChanged));
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register(nameof(Visible), typeof(bool), typeof(PivotGridField), new PropertyMetadata(true, OnLayoutChanged));
        public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register(nameof(CellTemplate), typeof(DataTemplate), typeof(PivotGridField));

        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public string Caption { get => (string)GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public FieldArea Area { get => (FieldArea)GetValue(AreaProperty); set => SetValue(AreaProperty, value); }
        public int AreaIndex { get => (int)GetValue(AreaIndexProperty); set => SetValue(AreaIndexProperty, value); }
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
        public DataTemplate CellTemplate { get => (DataTemplate)GetValue(CellTemplateProperty); set => SetValue(CellTemplateProperty, value); }

        internal PivotGridControl Owner { get; set; }

        internal object ValueOf(object row)
        {
            if (string.IsNullOrEmpty(FieldName) || row == null) return null;
            if (row is System.Data.DataRowView view)
                return view.Row.Table.Columns.Contains(FieldName) && !view.Row.IsNull(FieldName) ? view[FieldName] : null;
            return row.GetType().GetProperty(FieldName)?.GetValue(row);
        }

        /// <summary>The distinct values of the field in the source rows, sorted.</summary>
        public object[] GetVisibleValues() => Owner == null ? new object[0] : Owner.SourceRows().Select(ValueOf).Distinct().OrderBy(x => x, PivotValueComparer.Instance).ToArray();
    }

    public class PivotGridFieldCollection : ObservableCollection<PivotGridField>
    {
    }

    /// <summary>Orders field values as the grid sorts them: empty first, then by value (by text across types).</summary>
    sealed class PivotValueComparer : IComparer<object>
    {
        public static readonly PivotValueComparer Instance = new PivotValueComparer();

        public int Compare(object x, object y)
        {
            if (x == null || x is DBNull) return y == null || y is DBNull ? 0 : -1;
            if (y == null || y is DBNull) return 1;
            if (x.GetType() == y.GetType() && x is IComparable comparable) return comparable.CompareTo(y);
            return string.Compare(Convert.ToString(x), Convert.ToString(y), StringComparison.CurrentCulture);
        }
    }

    public class PivotDrillDownDataRow
    {
        public PivotDrillDownDataRow(int listSourceRowIndex) { ListSourceRowIndex = listSourceRowIndex; }
        public int ListSourceRowIndex { get; private set; }
    }

    /// <summary>The source rows behind a cell.</summary>
    public class PivotDrillDownDataSource
    {
        readonly List<PivotDrillDownDataRow> rows;
        public PivotDrillDownDataSource(IEnumerable<PivotDrillDownDataRow> rows) { this.rows = rows.ToList(); }
        public int RowCount => rows.Count;
        public PivotDrillDownDataRow this[int index] => rows[index];
    }

    public class PivotGridXlsxExportOptions
    {
        public DefaultBoolean ExportColumnAreaHeaders { get; set; }
        public DefaultBoolean ExportRowAreaHeaders { get; set; }
        public DefaultBoolean ExportDataAreaHeaders { get; set; }
        public DefaultBoolean ExportFilterAreaHeaders { get; set; }
    }

    public class PivotMultiSelection
    {
        public ReadOnlyCells SelectedCells { get; internal set; } = new ReadOnlyCells(new System.Drawing.Point[0]);
    }

    public class PivotCellBaseEventArgs : RoutedEventArgs
    {
        public int ColumnIndex { get; set; }
        public int RowIndex { get; set; }
        public string DisplayText { get; set; }
        public PivotGridField DataField { get; set; }
        public PivotGridField RowField { get; set; }
        internal PivotGridControl Owner { get; set; }
        /// <summary>The value of a row or column field for this cell (null for a field the cell's row or column does not group by).</summary>
        public object GetFieldValue(PivotGridField field) => Owner?.FieldValueAt(field, ColumnIndex, RowIndex);
    }

    public class PivotCellEventArgs : PivotCellBaseEventArgs { }
    public class PivotCellDisplayTextEventArgs : PivotCellBaseEventArgs { }
    public class PivotCustomCellAppearanceEventArgs : PivotCellBaseEventArgs
    {
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
    }

    public class PivotFieldValueEventArgs : RoutedEventArgs
    {
        public PivotGridField Field { get; set; }
        public object Value { get; set; }
        public string DisplayText { get; set; }
        public bool IsColumn { get; set; }
        public FieldValueType ValueType { get; set; }
        // The fields of the same axis above this value, outermost first, and their values for it.
        internal PivotGridField[] HigherFields { get; set; } = new PivotGridField[0];
        internal object[] HigherValues { get; set; } = new object[0];
        public PivotGridField[] GetHigherLevelFields() => HigherFields;
        public object GetHigherLevelFieldValue(PivotGridField field) { int i = Array.IndexOf(HigherFields, field); return i < 0 ? null : HigherValues[i]; }
    }

    public class PivotFieldDisplayTextEventArgs : PivotFieldValueEventArgs { }
    public class PivotCustomValueAppearanceEventArgs : PivotFieldValueEventArgs
    {
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
    }

    public class PivotCustomFieldListSortEventArgs : RoutedEventArgs
    {
    }

    public delegate void PivotCellEventHandler(object sender, PivotCellEventArgs e);
    public delegate void PivotCellDisplayTextEventHandler(object sender, PivotCellDisplayTextEventArgs e);
    public delegate void PivotCustomCellAppearanceEventHandler(object sender, PivotCustomCellAppearanceEventArgs e);
    public delegate void PivotCustomValueAppearanceEventHandler(object sender, PivotCustomValueAppearanceEventArgs e);
    public delegate void PivotFieldDisplayTextEventHandler(object sender, PivotFieldDisplayTextEventArgs e);
    public delegate void PivotCustomFieldListSortEventHandler(object sender, PivotCustomFieldListSortEventArgs e);

    /// <summary>A row or a column of the data area: the source rows it holds, the values of its axis fields
    /// from the outermost (all of them for a value, the group's for a total, none for the grand total).</summary>
    sealed class PivotAxisItem
    {
        public PivotAxisItem(int[] rows, object[] values, FieldValueType type) { Rows = rows; Values = values; Type = type; }
        public int[] Rows { get; }
        public object[] Values { get; }
        public FieldValueType Type { get; }
    }

    /// <summary>A pivot grid: keeps DataSource and Fields, computes its data area (rows, columns and the
    /// source rows behind each cell) and draws it.</summary>
    public partial class PivotGridControl : Control
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(nameof(DataSource), typeof(object), typeof(PivotGridControl),
            new PropertyMetadata(null, (d, e) => ((PivotGridControl)d).OnDataSourceChanged(e.OldValue, e.NewValue)));

        // The data area: the source row indexes behind each row and each column group, and the data fields.
        List<PivotAxisItem> layoutRows;
        List<PivotAxisItem> layoutColumns;
        List<PivotGridField> rowFields, columnFields, dataFields;
        int dataFieldCount;

        public PivotGridControl()
        {
            Fields.CollectionChanged += (s, e) => { foreach (var field in Fields) field.Owner = this; InvalidateLayout(); };
        }

        public object DataSource { get => GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public PivotGridFieldCollection Fields { get; } = new PivotGridFieldCollection();
        /// <summary>The selected cells of the data area (X column, Y row), set by a click in the drawn table.</summary>
        public System.Drawing.Rectangle Selection { get; private set; }
        public PivotMultiSelection MultiSelection { get; } = new PivotMultiSelection();
        /// <summary>The columns of the data area: one per data field under each column value, total and the grand total.</summary>
        public int ColumnCount { get { EnsureLayout(); return layoutColumns.Count * dataFieldCount; } }
        /// <summary>The rows of the data area: each row value, the totals and the grand total.</summary>
        public int RowCount { get { EnsureLayout(); return layoutRows.Count; } }

        public event PivotCellEventHandler CellDoubleClick;
        public event RoutedEventHandler CellSelectionChanged;
        public event PivotCustomCellAppearanceEventHandler CustomCellAppearance;
        public event PivotCellDisplayTextEventHandler CustomCellDisplayText;
        public event PivotCustomFieldListSortEventHandler CustomFieldListSort;
        public event PivotCustomValueAppearanceEventHandler CustomValueAppearance;
        public event PivotFieldDisplayTextEventHandler FieldValueDisplayText;

        public void RefreshData() => InvalidateLayout();

        internal IEnumerable<object> SourceRows()
        {
            var source = DataSource is IListSource listSource ? listSource.GetList() : DataSource as IEnumerable;
            return source?.Cast<object>() ?? Enumerable.Empty<object>();
        }

        /// <summary>The source rows behind a cell of the data area (with their index in the data source);
        /// none outside the data area.</summary>
        public PivotDrillDownDataSource CreateDrillDownDataSource(int columnIndex, int rowIndex)
        {
            EnsureLayout();
            if (rowIndex < 0 || rowIndex >= layoutRows.Count || columnIndex < 0 || columnIndex >= layoutColumns.Count * dataFieldCount)
                return new PivotDrillDownDataSource(Enumerable.Empty<PivotDrillDownDataRow>());
            var inColumn = new HashSet<int>(layoutColumns[columnIndex / dataFieldCount].Rows);
            return new PivotDrillDownDataSource(layoutRows[rowIndex].Rows.Where(inColumn.Contains).Select(i => new PivotDrillDownDataRow(i)));
        }

        void OnDataSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldNotify) oldNotify.CollectionChanged -= OnSourceCollectionChanged;
            if (newValue is INotifyCollectionChanged notify) notify.CollectionChanged += OnSourceCollectionChanged;
            InvalidateLayout();
        }

        void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => InvalidateLayout();

        internal void InvalidateLayout()
        {
            layoutRows = null;
            ScheduleDraw();
        }

        List<PivotGridField> AreaFields(FieldArea area) => Fields.Where(f => f.Visible && f.Area == area).OrderBy(f => f.AreaIndex).ToList();

        /// <summary>Groups the source rows by the row fields and by the column fields (once per change).</summary>
        void EnsureLayout()
        {
            if (layoutRows != null) return;
            var rows = SourceRows().ToList();
            var all = Enumerable.Range(0, rows.Count).ToArray();
            rowFields = AreaFields(FieldArea.RowArea);
            columnFields = AreaFields(FieldArea.ColumnArea);
            dataFields = AreaFields(FieldArea.DataArea);
            dataFieldCount = Math.Max(1, dataFields.Count);
            layoutColumns = Groups(rows, all, columnFields);
            layoutRows = Groups(rows, all, rowFields);
        }

        /// <summary>The groups of one axis in order: each value of the innermost field under its outer values,
        /// sorted; after a group the total of its values when it holds more than one; the grand total last.</summary>
        static List<PivotAxisItem> Groups(List<object> rows, int[] all, List<PivotGridField> fields)
        {
            var groups = new List<PivotAxisItem>();
            if (fields.Count > 0) AddGroups(rows, all, fields, new object[0], groups);
            groups.Add(new PivotAxisItem(all, new object[0], FieldValueType.GrandTotal));
            return groups;
        }

        static void AddGroups(List<object> rows, int[] indexes, List<PivotGridField> fields, object[] outer, List<PivotAxisItem> groups)
        {
            int level = outer.Length;
            if (level == fields.Count)
            {
                groups.Add(new PivotAxisItem(indexes, outer, FieldValueType.Value));
                return;
            }
            var values = indexes.GroupBy(i => fields[level].ValueOf(rows[i])).OrderBy(g => g.Key, PivotValueComparer.Instance).ToList();
            foreach (var value in values)
                AddGroups(rows, value.ToArray(), fields, outer.Append(value.Key).ToArray(), groups);
            if (level > 0 && values.Count > 1)
                groups.Add(new PivotAxisItem(indexes, outer, FieldValueType.Total));
        }

        IEnumerable<PivotGridField> ExportFields() => Fields.Where(f => f.Visible).OrderBy(f => f.Area == FieldArea.DataArea).ThenBy(f => f.AreaIndex);

        /// <summary>Writes the source rows (one column per field) to an .xlsx file.</summary>
        public void ExportToXlsx(string filePath) => ExportToXlsx(filePath, null);

        public void ExportToXlsx(string filePath, PivotGridXlsxExportOptions options)
        {
            var fields = ExportFields().ToList();
            using (var workbook = new ClosedXML.Excel.XLWorkbook())
            {
                var sheet = workbook.Worksheets.Add("Sheet1");
                for (int c = 0; c < fields.Count; c++)
                    sheet.Cell(1, c + 1).Value = fields[c].Caption ?? fields[c].FieldName;
                int r = 2;
                foreach (var row in SourceRows())
                {
                    for (int c = 0; c < fields.Count; c++)
                        sheet.Cell(r, c + 1).Value = ClosedXML.Excel.XLCellValue.FromObject(fields[c].ValueOf(row));
                    r++;
                }
                workbook.SaveAs(filePath);
            }
        }

        /// <summary>Writes the source rows (one column per field) to a .csv file.</summary>
        public void ExportToCsv(string filePath)
        {
            var fields = ExportFields().ToList();
            string Quote(object value) { var text = Convert.ToString(value) ?? ""; return text.IndexOfAny(new[] { ';', '"', '\n' }) >= 0 ? "\"" + text.Replace("\"", "\"\"") + "\"" : text; }
            var csv = new StringBuilder();
            csv.AppendLine(string.Join(";", fields.Select(f => Quote(f.Caption ?? f.FieldName))));
            foreach (var row in SourceRows())
                csv.AppendLine(string.Join(";", fields.Select(f => Quote(f.ValueOf(row)))));
            File.WriteAllText(filePath, csv.ToString(), Encoding.UTF8);
        }
    }
}
