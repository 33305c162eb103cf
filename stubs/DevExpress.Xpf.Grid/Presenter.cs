// Stand-in for DevExpress WPF Grid (not served by any registry here): how a grid is drawn and edited, with plain
// WPF controls and no theming. The GridControl's template shows its view; the view's template is a WPF DataGrid
// over the grid's rows, one DataGrid column per grid column (FieldName, Header, Visible, Width, ReadOnly /
// AllowEditing, CellTemplate, EditSettings). The DataGrid's selection and current cell go to the grid's
// CurrentItem / SelectedItems (and back); its cell edits go through the view's ShowingEditor, CellValueChanging,
// ValidateCell and CellValueChanged, its row edits through ValidateRow / RowEditFinished, its new item row through
// InitNewRow; RowCellMenuCustomizations become the rows' context menu; ShowTotalSummary shows the totals below.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using DevExpress.Utils;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Grid
{
    public abstract partial class DataViewBase
    {
        static DataViewBase()
        {
            // No theme: the template is a plain WPF DataGrid, wired to the view by TableViewPresenter.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DataViewBase), new FrameworkPropertyMetadata(typeof(DataViewBase)));
            TemplateProperty.OverrideMetadata(typeof(DataViewBase), new FrameworkPropertyMetadata(TableViewPresenter.CreateTemplate()));
        }

        private TableViewPresenter presenter;

        internal TableViewPresenter Presenter => presenter;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            presenter?.Detach();
            presenter = GetTemplateChild(TableViewPresenter.PartName) is DataGrid dataGrid
                ? new TableViewPresenter(this, dataGrid, GetTemplateChild(TableViewPresenter.SummaryPartName) as TextBlock)
                : null;
            presenter?.Attach(dataControl);
        }

        /// <summary>A property of one of the grid's columns changed: the drawn columns follow it.</summary>
        internal void OnColumnChanged(GridColumn column, DependencyProperty property) => presenter?.OnColumnChanged(column, property);

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            presenter?.OnViewPropertyChanged(e.Property);
        }

        /// <summary>The handle of a row: NewItemRowHandle for the row being added through the new item row.</summary>
        internal int HandleOf(object row)
            => row != null && ReferenceEquals(row, NewItemRow) ? DataControlBase.NewItemRowHandle : dataControl?.FindRow(row) ?? DataControlBase.InvalidRowHandle;
    }

    /// <summary>What a cell template shows: the row (Row, RowData.Row), the cell's Value, its column and view.
    /// Setting Value goes through the view's editing events as an editor would.</summary>
    public class EditGridCellData
    {
        internal EditGridCellData(DataViewBase view, GridColumn column, object row)
        {
            View = view;
            Column = column;
            Row = row == CollectionView.NewItemPlaceholder ? null : row;
        }

        public DataViewBase View { get; }
        public GridColumn Column { get; }
        public object Row { get; }
        public object Data => Row;
        public RowData RowData => new RowData(View?.HandleOf(Row) ?? DataControlBase.InvalidRowHandle, Row);

        public object Value
        {
            get => DataControlBase.ReadField(Row, Column?.FieldName);
            set { if (View != null && Row != null) View.SetCellValueByEditor(View.HandleOf(Row), Column, value); }
        }
    }

    /// <summary>Shows one element (the grid's view) as its only visual child; the element keeps its logical parent.</summary>
    internal sealed class ViewHost : FrameworkElement
    {
        internal const string PartName = "PART_ViewHost";
        private UIElement child;

        /// <summary>A border (the control's Background, BorderBrush, BorderThickness, Padding) that receives the host.</summary>
        internal static ControlTemplate CreateTemplate(Type owner)
        {
            var border = new FrameworkElementFactory(typeof(Border), PartName);
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
            border.SetValue(Border.PaddingProperty, new TemplateBindingExtension(Control.PaddingProperty));
            return new ControlTemplate(owner) { VisualTree = border };
        }

        internal UIElement Child
        {
            get => child;
            set
            {
                if (ReferenceEquals(child, value)) return;
                if (child != null) RemoveVisualChild(child);
                child = value;
                if (child != null)
                {
                    if (VisualTreeHelper.GetParent(child) is ViewHost other) other.Child = null;
                    AddVisualChild(child);
                }
                InvalidateMeasure();
            }
        }

        protected override int VisualChildrenCount => child == null ? 0 : 1;
        protected override Visual GetVisualChild(int index) => child;

        protected override Size MeasureOverride(Size availableSize)
        {
            if (child == null) return new Size();
            child.Measure(availableSize);
            return child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            child?.Arrange(new Rect(finalSize));
            return finalSize;
        }
    }

    /// <summary>Wires the view's DataGrid to the view and its grid.</summary>
    internal sealed class TableViewPresenter
    {
        internal const string PartName = "PART_DataGrid";
        internal const string SummaryPartName = "PART_Summary";

        private readonly DataViewBase view;
        private readonly DataGrid dataGrid;
        private readonly TextBlock summary;
        private readonly ContextMenu rowMenu = new ContextMenu();
        private GridControl grid;
        private bool syncing;
        private bool selectionPending;
        private bool optionsPending;
        private bool summaryPending;
        private bool columnsPending;
        private DependencyPropertyDescriptor selectionModeDescriptor;
        private DependencyPropertyDescriptor currentColumnDescriptor;
        private bool movePending;
        private object lastShown;

        /// <summary>A DockPanel: the totals line at the bottom, the DataGrid filling the rest.</summary>
        internal static ControlTemplate CreateTemplate()
        {
            var root = new FrameworkElementFactory(typeof(DockPanel));
            var totals = new FrameworkElementFactory(typeof(TextBlock), SummaryPartName);
            totals.SetValue(DockPanel.DockProperty, Dock.Bottom);
            totals.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
            totals.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 2, 4, 2));
            totals.SetValue(TextBlock.TextWrappingProperty, TextWrapping.Wrap);
            root.AppendChild(totals);
            root.AppendChild(new FrameworkElementFactory(typeof(DataGrid), PartName));
            return new ControlTemplate(typeof(DataViewBase)) { VisualTree = root };
        }

        internal TableViewPresenter(DataViewBase view, DataGrid dataGrid, TextBlock summary)
        {
            this.view = view;
            this.dataGrid = dataGrid;
            this.summary = summary;
            dataGrid.AutoGenerateColumns = false;
            dataGrid.CanUserAddRows = false;
            dataGrid.CanUserDeleteRows = false;
            dataGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
            dataGrid.RowStyle = InplaceCell.RowStyle;
            dataGrid.BeginningEdit += OnBeginningEdit;
            dataGrid.PreparingCellForEdit += (s, e) => ActiveEditor = e.EditingElement;
            dataGrid.CellEditEnding += OnCellEditEnding;
            dataGrid.RowEditEnding += OnRowEditEnding;
            dataGrid.AddingNewItem += OnAddingNewItem;
            dataGrid.InitializingNewItem += OnInitializingNewItem;
            dataGrid.CurrentCellChanged += OnCurrentCellChanged;
            dataGrid.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(OnDataGridSelectionChanged));
            dataGrid.ContextMenuOpening += OnContextMenuOpening;
            dataGrid.IsKeyboardFocusWithinChanged += OnKeyboardFocusWithinChanged;
            ((INotifyCollectionChanged)dataGrid.Items).CollectionChanged += (s, e) => { ScheduleSelectionSync(); ScheduleSummary(); };
            view.GotKeyboardFocus += OnHostGotKeyboardFocus;
        }

        internal DataViewBase View => view;
        internal GridControl Grid => grid;
        /// <summary>The element editing a cell; while the new item row is being set up, the DataGrid.</summary>
        internal object ActiveEditor { get; private set; }

        // ---- attaching to the grid ------------------------------------------------------------------------
        internal void Attach(GridControl control)
        {
            if (ReferenceEquals(grid, control)) return;
            if (grid != null)
            {
                grid.RemoveHandler(DataControlBase.CurrentItemChangedEvent, new CurrentItemChangedEventHandler(OnGridCurrentItemChanged));
                grid.RemoveHandler(DataControlBase.SelectionChangedEvent, new GridSelectionChangedEventHandler(OnGridSelectionChanged));
                grid.RemoveHandler(DataControlBase.ItemsSourceChangedEvent, new ItemsSourceChangedEventHandler(OnGridItemsSourceChanged));
                grid.GotKeyboardFocus -= OnHostGotKeyboardFocus;
                grid.Columns.CollectionChanged -= OnGridColumnsChanged;
                selectionModeDescriptor?.RemoveValueChanged(grid, OnGridSelectionModeChanged);
                currentColumnDescriptor?.RemoveValueChanged(grid, OnFocusedCellChanged);
                if (view.RowCellMenuCustomizations != null) view.RowCellMenuCustomizations.CollectionChanged -= OnMenuItemsChanged;
                BindingOperations.ClearBinding(dataGrid, ItemsControl.ItemsSourceProperty);
            }
            grid = control;
            dataGrid.Columns.Clear();
            if (grid == null) return;
            grid.AddHandler(DataControlBase.CurrentItemChangedEvent, new CurrentItemChangedEventHandler(OnGridCurrentItemChanged));
            grid.AddHandler(DataControlBase.SelectionChangedEvent, new GridSelectionChangedEventHandler(OnGridSelectionChanged));
            grid.AddHandler(DataControlBase.ItemsSourceChangedEvent, new ItemsSourceChangedEventHandler(OnGridItemsSourceChanged));
            grid.GotKeyboardFocus += OnHostGotKeyboardFocus;
            grid.Columns.CollectionChanged += OnGridColumnsChanged;
            selectionModeDescriptor = DependencyPropertyDescriptor.FromProperty(DataControlBase.SelectionModeProperty, typeof(DataControlBase));
            selectionModeDescriptor.AddValueChanged(grid, OnGridSelectionModeChanged);
            currentColumnDescriptor = DependencyPropertyDescriptor.FromProperty(DataControlBase.CurrentColumnProperty, typeof(DataControlBase));
            currentColumnDescriptor.AddValueChanged(grid, OnFocusedCellChanged);
            if (view.RowCellMenuCustomizations != null) view.RowCellMenuCustomizations.CollectionChanged += OnMenuItemsChanged;
            // The DataGrid shows the rows the grid's ItemsControl holds (a DataTable's default view, a list ...).
            dataGrid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = grid, Path = new PropertyPath(ItemsControl.ItemsSourceProperty), Mode = BindingMode.OneWay });
            ApplyViewOptions();
            RebuildColumns();
            OnMenuItemsChanged(null, null);
            SyncSelectionToDataGrid();
            UpdateSummary();
        }

        internal void Detach()
        {
            Attach(null);
            view.GotKeyboardFocus -= OnHostGotKeyboardFocus;
        }

        private void Post(Action action, DispatcherPriority priority = DispatcherPriority.DataBind)
            => dataGrid.Dispatcher.BeginInvoke(priority, action);

        // ---- view options ----------------------------------------------------------------------------------
        internal void OnViewPropertyChanged(DependencyProperty property)
        {
            if (!typeof(DataViewBase).IsAssignableFrom(property.OwnerType)) return;
            if (property == DataViewBase.FocusedColumnProperty || (property == DataViewBase.FocusedRowHandleProperty && view.FocusedRowHandle == DataControlBase.NewItemRowHandle))
                OnFocusedCellChanged(null, null);
            if (property == DataViewBase.FocusedRowHandleProperty || property == DataViewBase.FocusedRowProperty
                || property == DataViewBase.FocusedColumnProperty || property == DataViewBase.SearchStringProperty) return;
            if (optionsPending) return;
            optionsPending = true;
            Post(() =>
            {
                optionsPending = false;
                ApplyViewOptions();
                SyncColumns();
                UpdateSummary();
            });
        }

        private void ApplyViewOptions()
        {
            if (grid == null) return;
            var table = view as TableView;
            var gridView = view as GridViewBase;
            // Cells are edited through the rows' collection view: a plain enumerable (no IList) is shown read-only.
            dataGrid.IsReadOnly = !(dataGrid.ItemsSource is IList);
            dataGrid.CanUserAddRows = !dataGrid.IsReadOnly && view.AllowEditing && gridView != null && gridView.NewItemRowPosition != NewItemRowPosition.None;
            // Every MultiSelectMode other than None becomes an extended row selection here,
            // because the SelectionUnit is always FullRow. DevExpress's MultiSelectMode.Cell
            // selects single cells, but in this stub it still selects whole rows.
            dataGrid.SelectionMode = grid.SelectionMode != MultiSelectMode.None ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single;
            bool indicator = table?.ShowIndicator ?? false;
            dataGrid.HeadersVisibility = view.ShowColumnHeaders
                ? (indicator ? DataGridHeadersVisibility.All : DataGridHeadersVisibility.Column)
                : (indicator ? DataGridHeadersVisibility.Row : DataGridHeadersVisibility.None);
            dataGrid.CanUserSortColumns = view.AllowSorting;
            dataGrid.CanUserResizeColumns = table?.AllowResizing ?? true;
            if (table != null)
            {
                dataGrid.GridLinesVisibility = table.ShowHorizontalLines
                    ? (table.ShowVerticalLines ? DataGridGridLinesVisibility.All : DataGridGridLinesVisibility.Horizontal)
                    : (table.ShowVerticalLines ? DataGridGridLinesVisibility.Vertical : DataGridGridLinesVisibility.None);
                ScrollViewer.SetVerticalScrollBarVisibility(dataGrid, table.VerticalScrollbarVisibility);
                ScrollViewer.SetHorizontalScrollBarVisibility(dataGrid, table.AutoWidth ? ScrollBarVisibility.Disabled : table.HorizontalScrollbarVisibility);
            }
        }

        private void OnGridSelectionModeChanged(object sender, EventArgs e)
        {
            ApplyViewOptions();
            ScheduleSelectionSync();
        }

        private void OnGridItemsSourceChanged(object sender, ItemsSourceChangedEventArgs e)
        {
            if (e.OriginalSource != grid) return;
            ApplyViewOptions();
            // A column's kind (a check box for a bool field) is known once rows are there.
            Post(SyncColumns);
            ScheduleSelectionSync();
        }

        // ---- columns ---------------------------------------------------------------------------------------
        private void OnGridColumnsChanged(object sender, NotifyCollectionChangedEventArgs e) => ScheduleColumns();

        internal void OnColumnChanged(GridColumn column, DependencyProperty property)
        {
            if (property == ColumnBase.FieldNameProperty || property == ColumnBase.CellTemplateProperty || property == ColumnBase.EditSettingsProperty
                || property == ColumnBase.VisibleIndexProperty)
                ScheduleColumns();
            else if (property == BaseColumn.HeaderProperty || property == BaseColumn.VisibleProperty || property == ColumnBase.HeaderTemplateProperty
                || property == ColumnBase.WidthProperty || property == ColumnBase.MinWidthProperty || property == ColumnBase.MaxWidthProperty
                || property == ColumnBase.ReadOnlyProperty || property == ColumnBase.AllowEditingProperty || property == ColumnBase.AllowSortingProperty
                || property == ColumnBase.AllowResizingProperty || property == ColumnBase.FixedWidthProperty)
                dataGrid.Columns.OfType<GridColumnAdapter>().FirstOrDefault(a => a.Column == column)?.Sync();
        }

        private void ScheduleColumns()
        {
            if (columnsPending) return;
            columnsPending = true;
            Post(RebuildColumns);
        }

        private void RebuildColumns()
        {
            columnsPending = false;
            if (ActiveEditor != null) dataGrid.CancelEdit();
            dataGrid.Columns.Clear();
            if (grid == null) return;
            var ordered = grid.Columns.Select((c, i) => new { Column = c, Order = c.VisibleIndex >= 0 ? c.VisibleIndex : i })
                .OrderBy(c => c.Order).Select(c => c.Column).ToList();
            foreach (GridColumn column in ordered)
                dataGrid.Columns.Add(new GridColumnAdapter(this, column));
        }

        private void SyncColumns()
        {
            foreach (GridColumnAdapter adapter in dataGrid.Columns.OfType<GridColumnAdapter>()) adapter.Sync();
        }

        /// <summary>A column's DataGrid width: its pixel width, or a share of the view's width (AutoWidth), else sized to its cells.</summary>
        internal DataGridLength WidthOf(GridColumn column)
        {
            GridColumnWidth width = column.Width;
            bool set = column.ReadLocalValue(ColumnBase.WidthProperty) != DependencyProperty.UnsetValue;
            if (width.UnitType == GridColumnUnitType.Pixel) return new DataGridLength(width.Value);
            if (width.UnitType == GridColumnUnitType.Star && (set || (view as TableView)?.AutoWidth == true)) return new DataGridLength(width.Value, DataGridLengthUnitType.Star);
            return DataGridLength.Auto;
        }

        // ---- selection and current row ---------------------------------------------------------------------
        private static bool IsDataRow(object item) => item != null && item != CollectionView.NewItemPlaceholder;

        private void OnDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A selection changed inside the grid (the DataGrid's, or a combo box's in a cell) goes no further
            // than the grid: the grid raises its own SelectionChanged.
            bool own = e.OriginalSource == dataGrid;
            e.Handled = true;
            if (!own || syncing || grid == null) return;
            syncing = true;
            try
            {
                if (dataGrid.SelectionMode == DataGridSelectionMode.Extended) PushSelectionToGrid();
                object item = dataGrid.SelectedItem;
                if (IsDataRow(dataGrid.CurrentItem) && dataGrid.SelectedItems.Contains(dataGrid.CurrentItem)) item = dataGrid.CurrentItem;
                if (IsDataRow(item)) grid.CurrentItem = item;
            }
            finally { syncing = false; }
        }

        private void PushSelectionToGrid()
        {
            IList target = grid.SelectedItems;
            if (target == null) return;
            var wanted = dataGrid.SelectedItems.Cast<object>().Where(IsDataRow).ToList();
            if (target.Count == wanted.Count && wanted.All(target.Contains)) return;
            grid.BeginSelection();
            try
            {
                target.Clear();
                foreach (object item in wanted) target.Add(item);
            }
            catch (ArgumentException) { } // a bound selection list of another item type
            finally { grid.EndSelection(); }
        }

        private void OnCurrentCellChanged(object sender, EventArgs e)
        {
            if (syncing || grid == null) return;
            DataGridCellInfo cell = dataGrid.CurrentCell;
            syncing = true;
            try
            {
                if (cell.Column is GridColumnAdapter adapter)
                {
                    view.FocusedColumn = adapter.Column;
                    grid.CurrentColumn = adapter.Column;
                }
                if (IsDataRow(cell.Item) && !(dataGrid.SelectionMode == DataGridSelectionMode.Single && !ReferenceEquals(cell.Item, dataGrid.SelectedItem)))
                    grid.CurrentItem = cell.Item;
            }
            finally { syncing = false; }
        }

        private void OnGridCurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            if (e.OriginalSource == grid && !syncing) ScheduleSelectionSync();
        }

        private void OnGridSelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            if (e.OriginalSource == grid && !syncing) ScheduleSelectionSync();
        }

        private void ScheduleSelectionSync()
        {
            if (selectionPending) return;
            selectionPending = true;
            Post(() => { selectionPending = false; SyncSelectionToDataGrid(); });
        }

        /// <summary>Shows the grid's current item and selection in the DataGrid.</summary>
        private void SyncSelectionToDataGrid()
        {
            // While a cell is in edit the DataGrid keeps its row; the sync runs again when the row's edit ends.
            if (grid == null || syncing || ActiveEditor != null) return;
            syncing = true;
            try
            {
                object current = grid.CurrentItem;
                bool shown = current != null && dataGrid.Items.Contains(current);
                bool moved = shown && !ReferenceEquals(current, lastShown);
                if (shown) lastShown = current;
                if (dataGrid.SelectionMode == DataGridSelectionMode.Extended)
                {
                    var wanted = new HashSet<object>((grid.SelectedItems ?? new object[0]).Cast<object>().Where(i => i != null));
                    var have = new HashSet<object>(dataGrid.SelectedItems.Cast<object>());
                    if (!wanted.SetEquals(have))
                    {
                        dataGrid.UnselectAll();
                        foreach (object item in dataGrid.Items) if (wanted.Contains(item)) dataGrid.SelectedItems.Add(item);
                    }
                }
                else if (!ReferenceEquals(dataGrid.SelectedItem, current))
                    dataGrid.SelectedItem = shown ? current : null;
                if (shown && ActiveEditor == null)
                {
                    DataGridColumn column = dataGrid.CurrentCell.Column ?? dataGrid.Columns.FirstOrDefault(c => c.Visibility == Visibility.Visible);
                    if (column != null && !ReferenceEquals(dataGrid.CurrentCell.Item, current)) dataGrid.CurrentCell = new DataGridCellInfo(current, column);
                    if (moved) dataGrid.ScrollIntoView(current);
                }
            }
            finally { syncing = false; }
        }

        /// <summary>The program moved the focused column (CurrentColumn, FocusedColumn) or focused the new item row
        /// (FocusedRowHandle = NewItemRowHandle): the DataGrid's current cell follows, once any edit has ended.</summary>
        private void OnFocusedCellChanged(object sender, EventArgs e)
        {
            if (syncing || movePending) return;
            movePending = true;
            Post(() =>
            {
                movePending = false;
                // As the grid's own MoveNextCell does, the cell being edited is posted first.
                if (grid == null || (ActiveEditor != null && !dataGrid.CommitEdit(DataGridEditingUnit.Cell, true))) return;
                GridColumn column = grid.CurrentColumn ?? view.FocusedColumn;
                DataGridColumn target = dataGrid.Columns.OfType<GridColumnAdapter>().FirstOrDefault(a => a.Column == column)
                    ?? dataGrid.CurrentCell.Column ?? dataGrid.Columns.FirstOrDefault(c => c.Visibility == Visibility.Visible);
                object item = view.FocusedRowHandle == DataControlBase.NewItemRowHandle
                    ? view.NewItemRow ?? (dataGrid.Items.Contains(CollectionView.NewItemPlaceholder) ? CollectionView.NewItemPlaceholder : null)
                    : grid.CurrentItem;
                if (item == null || target == null || !dataGrid.Items.Contains(item)) return;
                syncing = true;
                try
                {
                    dataGrid.CurrentCell = new DataGridCellInfo(item, target);
                    dataGrid.ScrollIntoView(item, target);
                }
                finally { syncing = false; }
                if (dataGrid.IsKeyboardFocusWithin && target.GetCellContent(item)?.Parent is DataGridCell cell) cell.Focus();
            });
        }

        /// <summary>The element shown in a cell (the new item row's for NewItemRowHandle).</summary>
        internal FrameworkElement GetCellElement(int rowHandle, GridColumn column)
        {
            object item = rowHandle == DataControlBase.NewItemRowHandle ? view.NewItemRow ?? CollectionView.NewItemPlaceholder : grid?.GetRow(rowHandle);
            DataGridColumn target = dataGrid.Columns.OfType<GridColumnAdapter>().FirstOrDefault(a => a.Column == column);
            if (item == null || target == null || !dataGrid.Items.Contains(item)) return null;
            dataGrid.ScrollIntoView(item, target);
            dataGrid.UpdateLayout();
            return target.GetCellContent(item);
        }

        internal void ScrollIntoView(object row)
        {
            if (dataGrid.Items.Contains(row)) dataGrid.ScrollIntoView(row);
        }

        internal ScrollContentPresenter FindScrollContentPresenter() => FindChild<ScrollContentPresenter>(dataGrid);

        private static T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found) return found;
                T deeper = FindChild<T>(child);
                if (deeper != null) return deeper;
            }
            return null;
        }

        /// <summary>Focus given to the grid or the view (grid.Focus()) goes on to the current cell, so the keys reach the rows.</summary>
        private void OnHostGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!ReferenceEquals(e.NewFocus, sender)) return;
            Post(() =>
            {
                DataGridCellInfo cell = dataGrid.CurrentCell;
                if (cell.Column?.GetCellContent(cell.Item)?.Parent is DataGridCell container) container.Focus();
                else dataGrid.Focus();
            }, DispatcherPriority.Input);
        }

        // ---- editing ---------------------------------------------------------------------------------------
        /// <summary>A cell is about to be edited: the cell's row and column become the focused ones, then the
        /// view's ShowingEditor (and RowEditStarting) may refuse it.</summary>
        private void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (grid == null || !(e.Column is GridColumnAdapter adapter)) return;
            object row = e.Row.Item;
            if (!IsDataRow(row)) { e.Cancel = true; return; }
            syncing = true;
            try
            {
                grid.CurrentItem = row;
                view.FocusedColumn = adapter.Column;
                grid.CurrentColumn = adapter.Column;
                view.SyncFocusedRowHandle();
            }
            finally { syncing = false; }
            if (!view.ShowEditor()) e.Cancel = true;
        }

        /// <summary>A cell's edit ends: a changed value goes through CellValueChanging, ValidateCell and
        /// CellValueChanged; a value the program marks invalid keeps the cell in edit.</summary>
        private void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (!(e.Column is GridColumnAdapter adapter)) return;
            if (e.EditAction == DataGridEditAction.Commit && adapter.ReadEditor(e.EditingElement, out object value))
            {
                object row = e.Row.Item;
                bool valid;
                object error;
                try { valid = view.SetCellValueByEditor(view.HandleOf(row), adapter.Column, value, out error); }
                catch (Exception ex) { valid = false; error = ex.Message; }
                if (!valid)
                {
                    e.Cancel = true;
                    if (e.EditingElement is Control editor)
                    {
                        editor.BorderBrush = Brushes.Red;
                        editor.BorderThickness = new Thickness(1);
                        editor.ToolTip = error ?? "Invalid value";
                    }
                    return;
                }
                Post(() => RefreshRow(row), DispatcherPriority.Background);
                ScheduleSummary();
            }
            ActiveEditor = null;
        }

        /// <summary>A row's edit ends: ValidateRow (InvalidRowException) keeps an invalid row in edit; then
        /// RowEditFinished; a refresh asked for during the edit runs after it.</summary>
        private void OnRowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            if (grid == null) return;
            if (e.EditAction == DataGridEditAction.Commit)
            {
                if (!view.CommitEditing())
                {
                    e.Cancel = true;
                    if (!string.IsNullOrEmpty(view.RowError)) e.Row.ToolTip = view.RowError;
                    return;
                }
                e.Row.ClearValue(FrameworkElement.ToolTipProperty);
            }
            else view.CancelRowEdit();
            ActiveEditor = null;
            Post(() =>
            {
                view.SyncFocusedRowHandle();
                grid?.OnRowEditEnded();
                ScheduleSummary();
                ScheduleSelectionSync();
            }, DispatcherPriority.Background);
        }

        private void OnAddingNewItem(object sender, AddingNewItemEventArgs e)
        {
            object row = view.OnAddingNewRow();
            if (row != null) e.NewItem = row;
        }

        private void OnInitializingNewItem(object sender, InitializingNewItemEventArgs e)
        {
            // The editor of the new item row is about to open: ActiveEditor is not null while InitNewRow runs.
            ActiveEditor = dataGrid;
            view.InitNewItemRow(e.NewItem);
        }

        /// <summary>Focus leaving the grid posts the cell and row being edited, as the grid's own editors do.</summary>
        private void OnKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue || !IsRowInEdit) return;
            Post(() =>
            {
                if (dataGrid.IsKeyboardFocusWithin || !IsRowInEdit) return;
                try { dataGrid.CommitEdit(DataGridEditingUnit.Row, true); }
                catch (InvalidOperationException) { }
            }, DispatcherPriority.Input);
        }

        private bool IsRowInEdit => dataGrid.Items is IEditableCollectionView editable && (editable.IsEditingItem || editable.IsAddingNew);

        /// <summary>A check box cell clicked: the value goes through the view's editing events at once.</summary>
        internal void CommitCheck(CheckBox box, object row, GridColumn column)
        {
            bool ok = false;
            try
            {
                if (grid != null && dataGrid.CommitEdit(DataGridEditingUnit.Row, true))
                {
                    grid.CurrentItem = row;
                    view.FocusedColumn = column;
                    grid.CurrentColumn = column;
                    view.SyncFocusedRowHandle();
                    Type type = FieldTypeOf(row, column.FieldName);
                    object value = box.IsChecked == null && Nullable.GetUnderlyingType(type) == null && type != typeof(object) ? (object)false : box.IsChecked;
                    ok = view.ShowEditor() && view.SetCellValueByEditor(view.HandleOf(row), column, value);
                    if (ok && !view.CommitEditing()) { view.CancelRowEdit(); ok = false; }
                    else if (!ok) view.CancelRowEdit();
                }
            }
            catch (Exception) { ok = false; }
            if (!ok) BindingOperations.GetBindingExpression(box, ToggleButton.IsCheckedProperty)?.UpdateTarget();
            ScheduleSummary();
        }

        /// <summary>Redraws a row's cells (the program's handlers may have changed other fields of the row).</summary>
        private void RefreshRow(object row)
        {
            foreach (DataGridColumn column in dataGrid.Columns)
            {
                FrameworkElement content = column.GetCellContent(row);
                if (content == null) continue;
                BindingOperations.GetMultiBindingExpression(content, TextBlock.TextProperty)?.UpdateTarget();
                BindingOperations.GetBindingExpression(content, ToggleButton.IsCheckedProperty)?.UpdateTarget();
            }
        }

        /// <summary>The type of a row's field (a DataTable column's type, a property's type).</summary>
        internal static Type FieldTypeOf(object row, string fieldName)
        {
            if (row == null || string.IsNullOrEmpty(fieldName)) return typeof(object);
            if (row is DataRowView drv) return drv.Row.Table.Columns.Contains(fieldName) ? drv.Row.Table.Columns[fieldName].DataType : typeof(object);
            int dot = fieldName.LastIndexOf('.');
            object target = dot < 0 ? row : DataControlBase.ReadField(row, fieldName.Substring(0, dot));
            string member = dot < 0 ? fieldName : fieldName.Substring(dot + 1);
            if (target is IDictionary<string, object> dict) return dict.TryGetValue(member, out object v) && v != null ? v.GetType() : typeof(object);
            PropertyDescriptor prop = target == null ? null : TypeDescriptor.GetProperties(target)[member];
            return prop?.PropertyType ?? typeof(object);
        }

        // ---- row menu --------------------------------------------------------------------------------------
        private void OnMenuItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
            => dataGrid.ContextMenu = view.RowCellMenuCustomizations != null && view.RowCellMenuCustomizations.Count > 0 ? rowMenu : null;

        /// <summary>A right click on a row: the row becomes the current one, ShowGridMenu is raised, and the
        /// view's RowCellMenuCustomizations are shown; each item's click runs the item's ItemClick.</summary>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            if (!ReferenceEquals(dataGrid.ContextMenu, rowMenu)) return;
            DataGridRow row = FindAncestor<DataGridRow>(e.OriginalSource as DependencyObject);
            if (grid == null || row == null || FindAncestor<DataGrid>(row) != dataGrid || !IsDataRow(row.Item)) { e.Handled = true; return; }
            if (!(dataGrid.SelectionMode == DataGridSelectionMode.Extended && dataGrid.SelectedItems.Contains(row.Item)))
                dataGrid.SelectedItem = row.Item;
            grid.CurrentItem = row.Item;
            view.RaiseEvent(new GridMenuEventArgs(view) { RoutedEvent = DataViewBase.ShowGridMenuEvent });
            rowMenu.Items.Clear();
            foreach (object item in view.RowCellMenuCustomizations)
            {
                MenuItem menuItem = CreateMenuItem(item);
                if (menuItem != null) rowMenu.Items.Add(menuItem);
            }
            if (!rowMenu.Items.OfType<MenuItem>().Any(i => i.Visibility == Visibility.Visible)) e.Handled = true;
        }

        private static MenuItem CreateMenuItem(object item)
        {
            if (!(item is BarItem barItem)) return null;
            var menuItem = new MenuItem
            {
                Header = barItem.Content,
                HeaderTemplate = barItem.ContentTemplate,
                IsEnabled = barItem.IsEnabled,
                Visibility = barItem.IsVisible ? Visibility.Visible : Visibility.Collapsed,
            };
            if (barItem is BarSubItem subItem)
            {
                foreach (BarItem child in subItem.Items)
                {
                    MenuItem childItem = CreateMenuItem(child);
                    if (childItem != null) menuItem.Items.Add(childItem);
                }
            }
            else menuItem.Click += (s, e) => barItem.PerformClick();
            return menuItem;
        }

        private static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            for (DependencyObject d = element; d != null; d = d is Visual || d is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
                if (d is T found) return found;
            return null;
        }

        // ---- totals ----------------------------------------------------------------------------------------
        private void ScheduleSummary()
        {
            if (summaryPending || summary == null) return;
            summaryPending = true;
            Post(() => { summaryPending = false; UpdateSummary(); }, DispatcherPriority.Background);
        }

        /// <summary>The totals line: each visible total summary, with the header of its column.</summary>
        private void UpdateSummary()
        {
            if (summary == null) return;
            var items = grid == null || !view.ShowTotalSummary ? new List<GridSummaryItem>() : grid.TotalSummary.Where(i => i.Visible).ToList();
            summary.Visibility = items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            if (items.Count == 0) return;
            // The visible total summaries are joined into one line of text under the rows, each
            // captioned with its column's header (or its field name). DevExpress's TableView
            // instead shows each total in a footer cell under its own column.
            summary.Text = string.Join("     ", items.Select(item =>
            {
                object value = grid.GetTotalSummaryValue(item);
                GridColumn column = grid.Columns[item.ShowInColumn ?? item.FieldName];
                string caption = Convert.ToString(column?.Header ?? item.FieldName);
                string text;
                string format = item.DisplayFormat;
                try
                {
                    text = string.IsNullOrEmpty(format) ? item.SummaryType + "=" + Convert.ToString(value)
                        : format.Contains("{") ? string.Format(format, value) : (value is IFormattable f ? f.ToString(format, null) : Convert.ToString(value));
                }
                catch (FormatException) { text = Convert.ToString(value); }
                return string.IsNullOrEmpty(caption) ? text : caption + " : " + text;
            }));
        }
    }

    /// <summary>A cell of the DataGrid: the grid's in-place cell editor. The program tells a row committed from a
    /// cell editor (kept) from one committed because focus left the grid (undone) by the focused element's text
    /// (ValidateRow handlers of the document windows), so a cell reads as the grid's in-place editor type.</summary>
    internal sealed class InplaceCell : DataGridCell
    {
        /// <summary>
        /// Only the text reports the in-place editor type name. The cell is still a DataGridCell,
        /// so a type test such as `is` or GetType() never sees it as one of DevExpress's
        /// InplaceBaseEdit editors, as it would with the real grid's cells.
        /// </summary>
        public override string ToString() => "DevExpress.Xpf.Editors.InplaceBaseEdit";

        /// <summary>Rows whose cells are InplaceCells: the row header on the left, the details at the bottom.</summary>
        internal static readonly Style RowStyle = CreateRowStyle();

        private static Style CreateRowStyle()
        {
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(Control.BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(Control.BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(Control.BorderThicknessProperty));
            border.SetValue(UIElement.SnapsToDevicePixelsProperty, true);
            var panel = new FrameworkElementFactory(typeof(DockPanel));
            var header = new FrameworkElementFactory(typeof(DataGridRowHeader));
            header.SetValue(DockPanel.DockProperty, Dock.Left);
            header.SetBinding(UIElement.VisibilityProperty, new Binding(nameof(DataGrid.HeadersVisibility))
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof(DataGrid), 1),
                Converter = DataGrid.HeadersVisibilityConverter,
                ConverterParameter = DataGridHeadersVisibility.Row,
            });
            var details = new FrameworkElementFactory(typeof(DataGridDetailsPresenter));
            details.SetValue(DockPanel.DockProperty, Dock.Bottom);
            details.SetValue(UIElement.VisibilityProperty, new TemplateBindingExtension(DataGridRow.DetailsVisibilityProperty));
            var cells = new FrameworkElementFactory(typeof(InplaceCellsPresenter));
            cells.SetValue(ItemsControl.ItemsPanelProperty, new TemplateBindingExtension(DataGridRow.ItemsPanelProperty));
            panel.AppendChild(header);
            panel.AppendChild(details);
            panel.AppendChild(cells);
            border.AppendChild(panel);
            var style = new Style(typeof(DataGridRow));
            style.Setters.Add(new Setter(Control.TemplateProperty, new ControlTemplate(typeof(DataGridRow)) { VisualTree = border }));
            return style;
        }

        /// <summary>The cells of a row, made as InplaceCells.</summary>
        internal sealed class InplaceCellsPresenter : DataGridCellsPresenter
        {
            protected override DependencyObject GetContainerForItemOverride() => new InplaceCell();
        }
    }

    /// <summary>A DataGrid column showing a grid column: display and editing elements made from the column's
    /// CellTemplate or EditSettings (a check box for bool fields, a combo box for list settings, a date picker
    /// for dates, a text box otherwise).</summary>
    internal sealed class GridColumnAdapter : StandIns.Grids.FieldEditingColumn
    {
        private readonly TableViewPresenter presenter;

        internal GridColumnAdapter(TableViewPresenter presenter, GridColumn column)
        {
            this.presenter = presenter;
            Column = column;
            SortMemberPath = column.FieldName;
            Sync();
        }

        internal GridColumn Column { get; }

        internal void Sync()
        {
            Header = Column.Header ?? Column.FieldName;
            HeaderTemplate = Column.HeaderTemplate;
            Visibility = Column.Visible ? Visibility.Visible : Visibility.Collapsed;
            Width = presenter.WidthOf(Column);
            MinWidth = Math.Max(0, Column.MinWidth);
            if (!double.IsNaN(Column.MaxWidth) && Column.MaxWidth >= MinWidth) MaxWidth = Column.MaxWidth;
            CanUserSort = Column.AllowSorting != DefaultBoolean.False && !string.IsNullOrEmpty(Column.FieldName);
            CanUserResize = Column.AllowResizing != DefaultBoolean.False && !Column.FixedWidth;
            // Cell templates and check boxes take their input in place; other cells open an editor.
            IsReadOnly = Column.CellTemplate != null || string.IsNullOrEmpty(Column.FieldName) || IsCheck(presenter.Grid?.GetRow(0)) || !presenter.View.CanEditColumn(Column);
        }

        private bool IsCheck(object row)
        {
            if (Column.EditSettings is CheckEditSettings) return true;
            Type type = TableViewPresenter.FieldTypeOf(row, Column.FieldName);
            return (Nullable.GetUnderlyingType(type) ?? type) == typeof(bool);
        }

        private Binding FieldBinding(object row, BindingMode mode)
            => new Binding(row is DataRowView ? "[" + Column.FieldName + "]" : Column.FieldName) { Mode = mode };

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (Column.CellTemplate != null)
            {
                var content = new ContentPresenter { Content = new EditGridCellData(presenter.View, Column, dataItem), ContentTemplate = Column.CellTemplate };
                content.Loaded += (s, e) => BindCellEditor(content);
                return content;
            }
            if (dataItem == CollectionView.NewItemPlaceholder || string.IsNullOrEmpty(Column.FieldName)) return new TextBlock();
            if (IsCheck(dataItem))
            {
                var box = new CheckBox
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    Focusable = false,
                    IsThreeState = (Column.EditSettings as CheckEditSettings)?.IsThreeState ?? false,
                    IsHitTestVisible = presenter.View.CanEditColumn(Column),
                };
                box.SetBinding(ToggleButton.IsCheckedProperty, FieldBinding(dataItem, BindingMode.OneWay));
                box.Click += (s, e) => presenter.CommitCheck(box, dataItem, Column);
                return box;
            }
            var text = new TextBlock { Margin = new Thickness(2, 0, 2, 0), VerticalAlignment = VerticalAlignment.Center, TextTrimming = Column.TextTrimming };
            text.TextAlignment = AlignmentOf(TableViewPresenter.FieldTypeOf(dataItem, Column.FieldName));
            var binding = new MultiBinding { Mode = BindingMode.OneWay, Converter = new DisplayTextConverter(presenter, Column) };
            binding.Bindings.Add(FieldBinding(dataItem, BindingMode.OneWay));
            binding.Bindings.Add(new Binding());
            text.SetBinding(TextBlock.TextProperty, binding);
            return text;
        }

        /// <summary>An editor named PART_Editor in a cell template edits the cell: its EditValue (unless the template sets
        /// it) is bound two-way to the cell's Value, which goes through the view's editing events.</summary>
        private static void BindCellEditor(ContentPresenter content)
        {
            if (!(content.ContentTemplate?.FindName("PART_Editor", content) is DevExpress.Xpf.Editors.BaseEdit editor)) return;
            if (editor.ReadLocalValue(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty) != DependencyProperty.UnsetValue) return;
            editor.SetBinding(DevExpress.Xpf.Editors.BaseEdit.EditValueProperty, new Binding(nameof(EditGridCellData.Value)) { Mode = BindingMode.TwoWay });
        }

        /// <summary>The settings' alignment, else numbers to the right.</summary>
        private TextAlignment AlignmentOf(Type type)
        {
            switch (Column.EditSettings?.HorizontalContentAlignment ?? EditSettingsHorizontalAlignment.Default)
            {
                case EditSettingsHorizontalAlignment.Left: return TextAlignment.Left;
                case EditSettingsHorizontalAlignment.Right: return TextAlignment.Right;
                case EditSettingsHorizontalAlignment.Center: return TextAlignment.Center;
            }
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type == typeof(decimal) || type == typeof(double) || type == typeof(float) || type == typeof(int) || type == typeof(long) || type == typeof(short)
                ? TextAlignment.Right : TextAlignment.Left;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            object value = DataControlBase.ReadField(dataItem, Column.FieldName);
            if (value == DBNull.Value) value = null;
            Type type = TableViewPresenter.FieldTypeOf(dataItem, Column.FieldName);
            var state = new EditorState { Original = value, Type = type };
            Type plain = Nullable.GetUnderlyingType(type) ?? type;
            FrameworkElement editor;
            if (Column.EditSettings is LookUpEditSettingsBase lookup)
            {
                object items = lookup.ItemsSource is IListSource source ? source.GetList() : lookup.ItemsSource;
                var combo = new ComboBox { ItemsSource = items as IEnumerable ?? lookup.Items, DisplayMemberPath = lookup.DisplayMember, IsEditable = false };
                if (!string.IsNullOrEmpty(lookup.ValueMember)) { combo.SelectedValuePath = lookup.ValueMember; combo.SelectedValue = value; }
                else combo.SelectedItem = value;
                editor = combo;
            }
            else if (Column.EditSettings is DateEditSettings || plain == typeof(DateTime))
                editor = DateEditor(value);
            else
            {
                TextBox box = TextEditor(value, state);
                box.TextAlignment = AlignmentOf(type);
                box.MaxLength = (Column.EditSettings as TextEditSettings)?.MaxLength ?? 0;
                editor = box;
            }
            editor.Tag = state;
            return editor;
        }

        /// <summary>The value an editing element holds, as the field's type when the text reads as one; false when unchanged.</summary>
        internal bool ReadEditor(FrameworkElement element, out object value)
        {
            var state = element.Tag as EditorState;
            value = null;
            if (state == null) return false;
            if (element is ComboBox combo)
            {
                value = string.IsNullOrEmpty(combo.SelectedValuePath) ? combo.SelectedItem : combo.SelectedValue;
                return !Equals(value, state.Original);
            }
            return ReadField(element, state, out value);
        }

        /// <summary>A cell's text: the column's edit settings format it, CustomColumnDisplayText may replace it.</summary>
        private sealed class DisplayTextConverter : IMultiValueConverter
        {
            private readonly TableViewPresenter presenter;
            private readonly GridColumn column;

            public DisplayTextConverter(TableViewPresenter presenter, GridColumn column)
            {
                this.presenter = presenter;
                this.column = column;
            }

            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                object value = values.Length > 0 && values[0] != DependencyProperty.UnsetValue ? values[0] : null;
                object row = values.Length > 1 ? values[1] : null;
                GridControl grid = presenter.Grid;
                if (grid == null) return System.Convert.ToString(value, culture);
                return grid.GetDisplayText(presenter.View.HandleOf(row), column, value);
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) => throw new NotSupportedException();
        }
    }
}
