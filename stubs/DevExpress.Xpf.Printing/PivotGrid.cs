// Stand-in for DevExpress WPF pivot grid (not served by any registry here): holds its data source and
// fields, offers the selection/drill-down members the program calls (empty: nothing is summarised or
// drawn) and exports the source rows of its fields to .xlsx (ClosedXML) or .csv.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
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
    /// <summary>The data context of a cell of the data area.</summary>
    public class CellsAreaItem
    {
        public int ColumnIndex { get; set; }
        public int RowIndex { get; set; }
        public object Value { get; set; }
        public object RowValue { get; set; }
        public string DisplayText { get; set; }
        public bool IsTotalAppearance { get; set; }
    }
}

namespace DevExpress.Xpf.PivotGrid
{
    public enum FieldArea { RowArea, ColumnArea, FilterArea, DataArea }
    public enum FieldValueType { Value, Total, GrandTotal, CustomTotal }

    public class PivotGridField : FrameworkContentElement
    {
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register(nameof(FieldName), typeof(string), typeof(PivotGridField));
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(nameof(Caption), typeof(string), typeof(PivotGridField));
        public static readonly DependencyProperty AreaProperty = DependencyProperty.Register(nameof(Area), typeof(FieldArea), typeof(PivotGridField));
        public static readonly DependencyProperty AreaIndexProperty = DependencyProperty.Register(nameof(AreaIndex), typeof(int), typeof(PivotGridField));
        public static readonly DependencyProperty VisibleProperty = DependencyProperty.Register(nameof(Visible), typeof(bool), typeof(PivotGridField), new PropertyMetadata(true));
        public static readonly DependencyProperty CellTemplateProperty = DependencyProperty.Register(nameof(CellTemplate), typeof(DataTemplate), typeof(PivotGridField));

        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public string Caption { get => (string)GetValue(CaptionProperty); set => SetValue(CaptionProperty, value); }
        public FieldArea Area { get => (FieldArea)GetValue(AreaProperty); set => SetValue(AreaProperty, value); }
        public int AreaIndex { get => (int)GetValue(AreaIndexProperty); set => SetValue(AreaIndexProperty, value); }
        public bool Visible { get => (bool)GetValue(VisibleProperty); set => SetValue(VisibleProperty, value); }
        public DataTemplate CellTemplate { get => (DataTemplate)GetValue(CellTemplateProperty); set => SetValue(CellTemplateProperty, value); }

        internal PivotGridControl Owner { get; set; }

        internal object ValueOf(object row) => string.IsNullOrEmpty(FieldName) || row == null ? null : row.GetType().GetProperty(FieldName)?.GetValue(row);

        /// <summary>The distinct values of the field in the source rows, sorted.</summary>
        public object[] GetVisibleValues() => Owner == null ? new object[0] : Owner.SourceRows().Select(ValueOf).Distinct().OrderBy(x => x).ToArray();
    }

    public class PivotGridFieldCollection : ObservableCollection<PivotGridField>
    {
    }

    public class PivotDrillDownDataRow
    {
        public PivotDrillDownDataRow(int listSourceRowIndex, object row) { ListSourceRowIndex = listSourceRowIndex; Row = row; }
        public int ListSourceRowIndex { get; private set; }
        public object Row { get; private set; }
    }

    /// <summary>The source rows behind a cell.</summary>
    public class PivotDrillDownDataSource : IEnumerable<PivotDrillDownDataRow>
    {
        readonly List<PivotDrillDownDataRow> rows;
        public PivotDrillDownDataSource(IEnumerable<PivotDrillDownDataRow> rows) { this.rows = rows.ToList(); }
        public int RowCount => rows.Count;
        public PivotDrillDownDataRow this[int index] => rows[index];
        public IEnumerator<PivotDrillDownDataRow> GetEnumerator() => rows.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => rows.GetEnumerator();
    }

    public class PivotGridXlsxExportOptions
    {
        public DefaultBoolean ExportColumnAreaHeaders { get; set; }
        public DefaultBoolean ExportRowAreaHeaders { get; set; }
        public DefaultBoolean ExportDataAreaHeaders { get; set; }
        public DefaultBoolean ExportFilterAreaHeaders { get; set; }
        public string SheetName { get; set; }
    }

    public class PivotMultiSelection
    {
        public ReadOnlyCells SelectedCells { get; internal set; } = new ReadOnlyCells(new System.Drawing.Point[0]);
    }

    public class PivotCellBaseEventArgs : RoutedEventArgs
    {
        public int ColumnIndex { get; set; }
        public int RowIndex { get; set; }
        public object Value { get; set; }
        public string DisplayText { get; set; }
        public PivotGridField DataField { get; set; }
        public PivotGridField RowField { get; set; }
        public PivotGridField ColumnField { get; set; }
        public object GetFieldValue(PivotGridField field) => null;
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
        public PivotGridField[] GetHigherLevelFields() => new PivotGridField[0];
        public object GetHigherLevelFieldValue(PivotGridField field) => null;
    }

    public class PivotFieldDisplayTextEventArgs : PivotFieldValueEventArgs { }
    public class PivotCustomValueAppearanceEventArgs : PivotFieldValueEventArgs
    {
        public Brush Background { get; set; }
        public Brush Foreground { get; set; }
    }

    public class PivotCustomFieldListSortEventArgs : RoutedEventArgs
    {
        public PivotGridField Field { get; set; }
        public int Result { get; set; }
        public bool Handled { get; set; }
    }

    public delegate void PivotCellEventHandler(object sender, PivotCellEventArgs e);
    public delegate void PivotCellDisplayTextEventHandler(object sender, PivotCellDisplayTextEventArgs e);
    public delegate void PivotCustomCellAppearanceEventHandler(object sender, PivotCustomCellAppearanceEventArgs e);
    public delegate void PivotCustomValueAppearanceEventHandler(object sender, PivotCustomValueAppearanceEventArgs e);
    public delegate void PivotFieldDisplayTextEventHandler(object sender, PivotFieldDisplayTextEventArgs e);
    public delegate void PivotCustomFieldListSortEventHandler(object sender, PivotCustomFieldListSortEventArgs e);

    /// <summary>A pivot grid: keeps DataSource and Fields; no summary is computed or drawn.</summary>
    public class PivotGridControl : Control
    {
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register(nameof(DataSource), typeof(object), typeof(PivotGridControl));

        public PivotGridControl()
        {
            Fields.CollectionChanged += (s, e) => { foreach (var field in Fields) field.Owner = this; };
        }

        public object DataSource { get => GetValue(DataSourceProperty); set => SetValue(DataSourceProperty, value); }
        public PivotGridFieldCollection Fields { get; } = new PivotGridFieldCollection();
        public System.Drawing.Rectangle Selection { get; set; }
        public PivotMultiSelection MultiSelection { get; } = new PivotMultiSelection();
        public int ColumnCount => 0;
        public int RowCount => 0;

        public event PivotCellEventHandler CellDoubleClick;
        public event RoutedEventHandler CellSelectionChanged;
        public event PivotCustomCellAppearanceEventHandler CustomCellAppearance;
        public event PivotCellDisplayTextEventHandler CustomCellDisplayText;
        public event PivotCustomFieldListSortEventHandler CustomFieldListSort;
        public event PivotCustomValueAppearanceEventHandler CustomValueAppearance;
        public event PivotFieldDisplayTextEventHandler FieldValueDisplayText;

        public void BeginUpdate() { }
        public void EndUpdate() { }
        public void RefreshData() { }

        internal IEnumerable<object> SourceRows() => (DataSource as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();

        /// <summary>The source rows behind a cell: none, as no cells are summarised.</summary>
        public PivotDrillDownDataSource CreateDrillDownDataSource(int columnIndex, int rowIndex) => new PivotDrillDownDataSource(Enumerable.Empty<PivotDrillDownDataRow>());

        IEnumerable<PivotGridField> ExportFields() => Fields.Where(f => f.Visible).OrderBy(f => f.Area == FieldArea.DataArea).ThenBy(f => f.AreaIndex);

        /// <summary>Writes the source rows (one column per field) to an .xlsx file.</summary>
        public void ExportToXlsx(string filePath) => ExportToXlsx(filePath, null);

        public void ExportToXlsx(string filePath, PivotGridXlsxExportOptions options)
        {
            var fields = ExportFields().ToList();
            using (var workbook = new ClosedXML.Excel.XLWorkbook())
            {
                var sheet = workbook.Worksheets.Add(string.IsNullOrEmpty(options?.SheetName) ? "Sheet1" : options.SheetName);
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
