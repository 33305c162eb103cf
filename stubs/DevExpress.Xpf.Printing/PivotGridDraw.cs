// Stand-in for DevExpress WPF pivot grid (not served by any registry here): how the pivot grid is drawn, with
// plain WPF and no theming. Its template holds a table: above, the field captions and the column headers (the
// column field values, totals and grand total, and the data field captions when there are several); below, one
// line per row of the data area (virtualized): the row field values, then one cell per column, the sum of the
// data field over the source rows behind it. FieldValueDisplayText / CustomValueAppearance are raised for each
// header value drawn, CustomCellDisplayText / CustomCellAppearance for each cell drawn. A click on a cell selects
// it, on a header its rows or columns (Selection, MultiSelection, CellSelectionChanged); a double-click on a cell
// raises CellDoubleClick.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.XtraPivotGrid.Selection;

namespace DevExpress.Xpf.PivotGrid
{
    public partial class PivotGridControl
    {
        const string TablePart = "PART_Table";
        static readonly Brush HeaderBackground = new SolidColorBrush(Color.FromRgb(0xF0, 0xF0, 0xF0));
        static readonly Brush SelectedBackground = new SolidColorBrush(Color.FromRgb(0xCC, 0xE4, 0xF7));
        static readonly Brush LineBrush = Brushes.LightGray;

        DockPanel table;
        bool drawPending;
        HashSet<int>[] columnRows;
        List<object> drawnSource;
        List<PivotAxisItem> drawnRows;
        // The data cells drawn, by row of the data area (rows scrolled out of view are dropped).
        readonly Dictionary<int, List<Border>> drawnCells = new Dictionary<int, List<Border>>();

        static PivotGridControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PivotGridControl), new FrameworkPropertyMetadata(typeof(PivotGridControl)));
            TemplateProperty.OverrideMetadata(typeof(PivotGridControl), new FrameworkPropertyMetadata(CreateTemplate()));
        }

        /// <summary>A border (the control's Background and BorderBrush) around a horizontal scroller of the table.</summary>
        static ControlTemplate CreateTemplate()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            var scroller = new FrameworkElementFactory(typeof(ScrollViewer));
            scroller.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scroller.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            var dock = new FrameworkElementFactory(typeof(DockPanel), TablePart);
            dock.SetValue(Grid.IsSharedSizeScopeProperty, true);
            dock.SetValue(DockPanel.LastChildFillProperty, true);
            scroller.AppendChild(dock);
            border.AppendChild(scroller);
            return new ControlTemplate(typeof(PivotGridControl)) { VisualTree = border };
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            table = GetTemplateChild(TablePart) as DockPanel;
            ScheduleDraw();
        }

        /// <summary>Draws the table again once the current changes are done (data source, fields, RefreshData).</summary>
        void ScheduleDraw()
        {
            if (drawPending || table == null) return;
            drawPending = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(Draw));
        }

        void Draw()
        {
            drawPending = false;
            if (table == null) return;
            EnsureLayout();
            drawnSource = SourceRows().ToList();
            columnRows = layoutColumns.Select(c => new HashSet<int>(c.Rows)).ToArray();
            drawnRows = layoutRows;
            drawnCells.Clear();
            table.Children.Clear();
            var header = DrawHeader();
            DockPanel.SetDock(header, Dock.Top);
            table.Children.Add(header);
            table.Children.Add(new PivotRowsPresenter(this) { ItemsSource = Enumerable.Range(0, layoutRows.Count).ToList() });
        }

        int HeaderColumnCount => Math.Max(1, rowFields.Count);

        /// <summary>A grid with the shared column widths of the table (row headers, then the data columns).</summary>
        Grid TableGrid()
        {
            var grid = new Grid();
            for (int i = 0; i < HeaderColumnCount; i++)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "H" + i });
            for (int i = 0; i < layoutColumns.Count * dataFieldCount; i++)
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto, SharedSizeGroup = "C" + i });
            return grid;
        }

        static void Place(Grid grid, UIElement element, int row, int column, int rowSpan = 1, int columnSpan = 1)
        {
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            Grid.SetRowSpan(element, Math.Max(1, rowSpan));
            Grid.SetColumnSpan(element, Math.Max(1, columnSpan));
            grid.Children.Add(element);
        }

        static Border Cell(string text, Brush background, Brush foreground, bool bold, TextAlignment alignment)
        {
            var block = new TextBlock { Text = text ?? "", TextAlignment = alignment, FontWeight = bold ? FontWeights.Bold : FontWeights.Normal };
            if (foreground != null) block.Foreground = foreground;
            return new Border { Child = block, Background = background, BorderBrush = LineBrush, BorderThickness = new Thickness(0, 0, 1, 1), Padding = new Thickness(4, 1, 4, 1) };
        }

        static bool SharesOuterValues(PivotAxisItem a, PivotAxisItem b, int level)
        {
            if (a == null || a.Values.Length <= level || b.Values.Length <= level) return false;
            for (int i = 0; i <= level; i++)
                if (!Equals(a.Values[i], b.Values[i])) return false;
            return true;
        }

        /// <summary>How many items from index share the values of the item at index down to level (the group's own
        /// total, which has its header beside it, not included).</summary>
        static int RunLength(List<PivotAxisItem> items, int index, int level)
        {
            int n = 1;
            while (index + n < items.Count && SharesOuterValues(items[index], items[index + n], level)
                && (items[index + n].Type == FieldValueType.Value || items[index + n].Values.Length > level + 1)) n++;
            return n;
        }

        /// <summary>A row or column header value: its text and colours from FieldValueDisplayText and CustomValueAppearance;
        /// a click selects the cells under it.</summary>
        Border ValueCell(List<PivotGridField> fields, PivotAxisItem item, int level, bool isColumn, System.Drawing.Rectangle cells)
        {
            var field = item.Type == FieldValueType.GrandTotal ? null : fields[level];
            var value = item.Type == FieldValueType.GrandTotal ? null : item.Values[level];
            var text = item.Type == FieldValueType.GrandTotal ? "Grand Total" : item.Type == FieldValueType.Total ? Convert.ToString(value) + " Total" : Convert.ToString(value);
            var higherFields = fields.Take(item.Type == FieldValueType.GrandTotal ? 0 : level).ToArray();
            var higherValues = item.Values.Take(higherFields.Length).ToArray();
            var display = new PivotFieldDisplayTextEventArgs { Field = field, Value = value, DisplayText = text, IsColumn = isColumn, ValueType = item.Type, HigherFields = higherFields, HigherValues = higherValues };
            FieldValueDisplayText?.Invoke(this, display);
            var appearance = new PivotCustomValueAppearanceEventArgs { Field = field, Value = value, DisplayText = display.DisplayText, IsColumn = isColumn, ValueType = item.Type, HigherFields = higherFields, HigherValues = higherValues };
            CustomValueAppearance?.Invoke(this, appearance);
            var border = Cell(display.DisplayText, appearance.Background ?? HeaderBackground, appearance.Foreground, item.Type != FieldValueType.Value, TextAlignment.Left);
            border.PreviewMouseLeftButtonDown += (s, e) => Select(cells);
            return border;
        }

        /// <summary>The field captions line, the column header values (with their totals) and the data field captions.</summary>
        Grid DrawHeader()
        {
            var grid = TableGrid();
            int levels = columnFields.Count, hc = HeaderColumnCount, dc = layoutColumns.Count * dataFieldCount;
            bool captionRow = dataFields.Count > 1 || levels == 0;
            int rows = 1 + levels + (captionRow ? 1 : 0);
            for (int i = 0; i < rows; i++) grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            var grey = Brushes.DimGray;
            Place(grid, Cell(string.Join(" | ", dataFields.Select(f => f.Caption ?? f.FieldName)), HeaderBackground, grey, false, TextAlignment.Left), 0, 0, 1, hc);
            Place(grid, Cell(string.Join(" | ", columnFields.Select(f => f.Caption ?? f.FieldName)), HeaderBackground, grey, false, TextAlignment.Left), 0, hc, 1, dc);
            if (rows > 2) Place(grid, Cell("", HeaderBackground, null, false, TextAlignment.Left), 1, 0, rows - 2, hc);
            for (int i = 0; i < hc; i++)
                Place(grid, Cell(i < rowFields.Count ? rowFields[i].Caption ?? rowFields[i].FieldName : "", HeaderBackground, grey, false, TextAlignment.Left), rows - 1, i);
            for (int c = 0; c < layoutColumns.Count; c++)
            {
                var item = layoutColumns[c];
                var previous = c > 0 ? layoutColumns[c - 1] : null;
                if (item.Type == FieldValueType.Value)
                {
                    for (int level = 0; level < levels; level++)
                    {
                        if (SharesOuterValues(previous, item, level)) continue;
                        int run = RunLength(layoutColumns, c, level);
                        Place(grid, ValueCell(columnFields, item, level, true, new System.Drawing.Rectangle(c * dataFieldCount, 0, run * dataFieldCount, RowCount)), 1 + level, hc + c * dataFieldCount, 1, run * dataFieldCount);
                    }
                }
                else if (levels > 0)
                {
                    int level = item.Type == FieldValueType.Total ? item.Values.Length - 1 : 0;
                    Place(grid, ValueCell(columnFields, item, level, true, new System.Drawing.Rectangle(c * dataFieldCount, 0, dataFieldCount, RowCount)), 1 + level, hc + c * dataFieldCount, levels - level, dataFieldCount);
                }
                if (!captionRow) continue;
                for (int d = 0; d < dataFieldCount; d++)
                {
                    var caption = Cell(d < dataFields.Count ? dataFields[d].Caption ?? dataFields[d].FieldName : "", HeaderBackground, null, item.Type != FieldValueType.Value, TextAlignment.Right);
                    var column = c * dataFieldCount + d;
                    caption.PreviewMouseLeftButtonDown += (s, e) => Select(new System.Drawing.Rectangle(column, 0, 1, RowCount));
                    Place(grid, caption, rows - 1, hc + column);
                }
            }
            return grid;
        }

        /// <summary>One row of the data area: its header values (an outer value only where it changes) and its cells.</summary>
        internal UIElement DrawRow(int r)
        {
            // The data area changed since the table was drawn: it is drawn again (ScheduleDraw), this line stays empty.
            if (layoutRows == null || !ReferenceEquals(layoutRows, drawnRows) || r >= layoutRows.Count) return new Grid();
            var grid = TableGrid();
            var item = layoutRows[r];
            var previous = r > 0 ? layoutRows[r - 1] : null;
            int dc = layoutColumns.Count * dataFieldCount, hc = HeaderColumnCount;
            int labelLevel = item.Type == FieldValueType.Value ? rowFields.Count : item.Type == FieldValueType.Total ? item.Values.Length - 1 : 0;
            for (int level = 0; level < hc; level++)
            {
                if (level < labelLevel)
                {
                    Place(grid, SharesOuterValues(previous, item, level) ? Cell("", HeaderBackground, null, false, TextAlignment.Left)
                        : ValueCell(rowFields, item, level, false, new System.Drawing.Rectangle(0, r, dc, RunLength(layoutRows, r, level))), 0, level);
                    continue;
                }
                if (item.Type != FieldValueType.Value || rowFields.Count == 0)
                    Place(grid, ValueCell(rowFields, item, level, false, new System.Drawing.Rectangle(0, r, dc, 1)), 0, level, 1, hc - level);
                break;
            }
            var cells = new List<Border>();
            for (int column = 0; column < dc; column++)
            {
                var cell = DataCell(column, r);
                cells.Add(cell);
                Place(grid, cell, 0, hc + column);
            }
            drawnCells[r] = cells;
            return grid;
        }

        internal void ForgetRow(int r) => drawnCells.Remove(r);

        static bool IsNumber(object value) => value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
            || value is long || value is ulong || value is float || value is double || value is decimal;

        /// <summary>The summary of a cell: the sum of its data field over the source rows behind it (the count where the
        /// values are not numbers); null where no row has a value.</summary>
        object CellValue(int column, int row)
        {
            if (dataFields.Count == 0) return null;
            var field = dataFields[column % dataFieldCount];
            var values = layoutRows[row].Rows.Where(columnRows[column / dataFieldCount].Contains).Select(i => field.ValueOf(drawnSource[i]))
                .Where(v => v != null && !(v is DBNull)).ToList();
            if (values.Count == 0) return null;
            return values.All(IsNumber) ? values.Sum(v => Convert.ToDecimal(v)) : (object)values.Count;
        }

        T CellArgs<T>(int column, int row, string text) where T : PivotCellBaseEventArgs, new()
        {
            var item = layoutRows[row];
            var rowField = item.Type == FieldValueType.Value ? rowFields.LastOrDefault() : item.Type == FieldValueType.Total ? rowFields[item.Values.Length - 1] : null;
            return new T { Owner = this, ColumnIndex = column, RowIndex = row, DisplayText = text, DataField = dataFields.Count > 0 ? dataFields[column % dataFieldCount] : null, RowField = rowField };
        }

        /// <summary>The value of a row or column field for a cell of the data area.</summary>
        internal object FieldValueAt(PivotGridField field, int column, int row)
        {
            EnsureLayout();
            int level = rowFields.IndexOf(field);
            if (level >= 0)
                return row >= 0 && row < layoutRows.Count && level < layoutRows[row].Values.Length ? layoutRows[row].Values[level] : null;
            level = columnFields.IndexOf(field);
            int c = column / dataFieldCount;
            return level >= 0 && column >= 0 && c < layoutColumns.Count && level < layoutColumns[c].Values.Length ? layoutColumns[c].Values[level] : null;
        }

        /// <summary>A data cell: its text from CustomCellDisplayText, its colours from CustomCellAppearance; a click
        /// selects it, a double-click raises CellDoubleClick.</summary>
        Border DataCell(int column, int row)
        {
            var value = CellValue(column, row);
            var text = value is decimal number ? number.ToString("#,0.###", CultureInfo.CurrentCulture) : Convert.ToString(value, CultureInfo.CurrentCulture);
            var display = CellArgs<PivotCellDisplayTextEventArgs>(column, row, text);
            CustomCellDisplayText?.Invoke(this, display);
            var appearance = CellArgs<PivotCustomCellAppearanceEventArgs>(column, row, display.DisplayText);
            CustomCellAppearance?.Invoke(this, appearance);
            bool total = layoutRows[row].Type != FieldValueType.Value || layoutColumns[column / dataFieldCount].Type != FieldValueType.Value;
            var border = Cell(display.DisplayText, appearance.Background ?? Brushes.Transparent, appearance.Foreground, total, TextAlignment.Right);
            border.Tag = new CellMark(column, row, border.Background);
            if (Selection.Contains(column, row)) border.Background = SelectedBackground;
            border.PreviewMouseLeftButtonDown += (s, e) =>
            {
                Select(new System.Drawing.Rectangle(column, row, 1, 1));
                if (e.ClickCount == 2)
                    CellDoubleClick?.Invoke(this, CellArgs<PivotCellEventArgs>(column, row, display.DisplayText));
            };
            return border;
        }

        sealed class CellMark
        {
            public CellMark(int column, int row, Brush background) { Column = column; Row = row; Background = background; }
            public int Column { get; }
            public int Row { get; }
            public Brush Background { get; }
        }

        /// <summary>Selects cells of the data area: Selection, MultiSelection.SelectedCells, the drawn highlight, then CellSelectionChanged.</summary>
        void Select(System.Drawing.Rectangle cells)
        {
            Selection = cells;
            var points = new List<System.Drawing.Point>();
            for (int y = cells.Top; y < cells.Bottom; y++)
                for (int x = cells.Left; x < cells.Right; x++)
                    points.Add(new System.Drawing.Point(x, y));
            MultiSelection.SelectedCells = new ReadOnlyCells(points);
            foreach (var border in drawnCells.Values.SelectMany(b => b))
                if (border.Tag is CellMark mark)
                    border.Background = cells.Contains(mark.Column, mark.Row) ? SelectedBackground : mark.Background;
            CellSelectionChanged?.Invoke(this, new RoutedEventArgs());
        }
    }

    /// <summary>The rows of a pivot grid's table, drawn as they scroll into view.</summary>
    sealed class PivotRowsPresenter : ItemsControl
    {
        readonly PivotGridControl owner;

        public PivotRowsPresenter(PivotGridControl owner)
        {
            this.owner = owner;
            VirtualizingPanel.SetIsVirtualizing(this, true);
            ScrollViewer.SetCanContentScroll(this, true);
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(VirtualizingStackPanel)));
            var scroller = new FrameworkElementFactory(typeof(ScrollViewer));
            scroller.SetValue(ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto);
            scroller.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            scroller.SetValue(ScrollViewer.CanContentScrollProperty, true);
            scroller.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            Template = new ControlTemplate(typeof(ItemsControl)) { VisualTree = scroller };
        }

        protected override bool IsItemItsOwnContainerOverride(object item) => false;
        protected override DependencyObject GetContainerForItemOverride() => new ContentPresenter();
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item) => ((ContentPresenter)element).Content = owner.DrawRow((int)item);

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            owner.ForgetRow((int)item);
            ((ContentPresenter)element).Content = null;
        }
    }
}
