// Stand-in for Syncfusion SfDataGrid and tools (Syncfusion.SfGrid.WPF, Syncfusion.Shared.WPF, paid licence,
// not served here): how the grid and the drop-down button and colour picker are drawn and take input, with plain
// WPF controls and no theming. The grid's template is a WPF DataGrid over the view's records, one DataGrid column
// per grid column (MappingName, HeaderText, IsHidden, Width, AllowEditing, CellTemplate); its selection and current
// cell go to SelectedItem / SelectedItems / CurrentItem (and back), its cell edits through CurrentCellBeginEdit,
// CurrentCellValidating and CurrentCellEndEdit (BeginEdit / CommitEdit), a header click sorts the view, a
// record's details view (DetailsViewDefinition) shows under the selected record, RecordContextMenu on the records.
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
using Syncfusion.Data;

namespace Syncfusion.UI.Xaml.Grid
{
    public partial class SfDataGrid
    {
        internal const string DataGridPartName = "PART_DataGrid";

        static SfDataGrid()
        {
            // No theme: the template is a plain WPF DataGrid, wired to the grid by SfGridPresenter.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SfDataGrid), new FrameworkPropertyMetadata(typeof(SfDataGrid)));
            TemplateProperty.OverrideMetadata(typeof(SfDataGrid), new FrameworkPropertyMetadata(
                new ControlTemplate(typeof(SfDataGrid)) { VisualTree = new FrameworkElementFactory(typeof(DataGrid), DataGridPartName) }));
        }

        private SfGridPresenter presenter;

        /// <summary>True while a click in multiple selection changes the selection: the current item stays the clicked row.</summary>
        internal bool KeepCurrentItem;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            presenter?.Detach();
            presenter = GetTemplateChild(DataGridPartName) is DataGrid dataGrid ? new SfGridPresenter(this, dataGrid) : null;
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            presenter?.OnGridPropertyChanged(e.Property);
        }

        /// <summary>Moves the current cell to a record and column (as a click on the cell does).</summary>
        internal void SetCurrentCell(object record, GridColumn column)
        {
            CurrentColumn = column;
            if (!Equals(CurrentItem, record)) SetCurrentValue(CurrentItemProperty, record);
        }

        /// <summary>The child rows a details view shows for a record: DetailsViewExpanding may cancel or replace them.</summary>
        internal IEnumerable LoadDetailsItems(object record, GridViewDefinition definition, out bool cancel)
        {
            object items = new PropertyAccessProvider().GetValue(record, definition.RelationalColumn);
            var args = new GridDetailsViewExpandingEventArgs(this, record, definition.RelationalColumn, items as IEnumerable);
            DetailsViewExpanding?.Invoke(this, args);
            cancel = args.Cancel;
            return args.DetailsViewItemsSource.TryGetValue(definition.RelationalColumn, out IEnumerable source) ? source : items as IEnumerable;
        }

        /// <summary>A record's details grid: a copy of the definition's grid whose events are raised on the
        /// definition's grid (OriginalSender is the details grid).</summary>
        internal DetailsViewDataGrid CreateDetailsGrid(GridViewDefinition definition, IEnumerable items)
        {
            SfDataGrid source = definition.DataGrid ?? new SfDataGrid();
            var details = new DetailsViewDataGrid
            {
                AutoGenerateColumns = source.AutoGenerateColumns,
                AllowEditing = source.AllowEditing,
                AllowFiltering = source.AllowFiltering,
                SelectionMode = source.SelectionMode,
                ColumnSizer = source.ColumnSizer,
                AllowSorting = source.AllowSorting,
                MaxHeight = 320,
            };
            foreach (GridColumn column in source.Columns)
            {
                var copy = (GridColumn)column.Clone();
                copy.CellTemplate = column.CellTemplate;
                copy.DisplayBinding = column.DisplayBinding;
                copy.IsReadOnly = column.IsReadOnly;
                copy.TextAlignment = column.TextAlignment;
                copy.MinimumWidth = column.MinimumWidth;
                copy.AllowSorting = column.AllowSorting;
                details.Columns.Add(copy);
            }
            source.ForwardEventsOf(details);
            details.ItemsSource = items;
            return details;
        }

        private void ForwardEventsOf(SfDataGrid details)
        {
            details.SelectionChanged += (s, e) => SelectionChanged?.Invoke(this, e);
            details.CellDoubleTapped += (s, e) => CellDoubleTapped?.Invoke(this, e);
            details.CurrentCellActivated += (s, e) => CurrentCellActivated?.Invoke(this, e);
            details.CurrentCellBeginEdit += (s, e) => CurrentCellBeginEdit?.Invoke(this, e);
            details.CurrentCellValidating += (s, e) => CurrentCellValidating?.Invoke(this, e);
            details.CurrentCellEndEdit += (s, e) => CurrentCellEndEdit?.Invoke(this, e);
        }
    }

    /// <summary>Wires an SfDataGrid's DataGrid to the grid.</summary>
    internal sealed class SfGridPresenter
    {
        private readonly SfDataGrid grid;
        private readonly DataGrid dataGrid;
        private ICollectionViewAdv view;
        private Columns columns;
        private bool syncing;
        private bool editing;
        private bool rowsPending;
        private bool columnsPending;

        internal SfGridPresenter(SfDataGrid grid, DataGrid dataGrid)
        {
            this.grid = grid;
            this.dataGrid = dataGrid;
            dataGrid.AutoGenerateColumns = false;
            dataGrid.CanUserAddRows = false;
            dataGrid.CanUserDeleteRows = false;
            dataGrid.SelectionUnit = DataGridSelectionUnit.FullRow;
            dataGrid.BeginningEdit += OnBeginningEdit;
            dataGrid.PreparingCellForEdit += (s, e) => editing = true;
            dataGrid.CellEditEnding += OnCellEditEnding;
            dataGrid.RowEditEnding += OnRowEditEnding;
            dataGrid.CurrentCellChanged += OnCurrentCellChanged;
            dataGrid.Sorting += OnSorting;
            dataGrid.AddHandler(Selector.SelectionChangedEvent, new SelectionChangedEventHandler(OnDataGridSelectionChanged));
            dataGrid.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
            dataGrid.ContextMenuOpening += OnContextMenuOpening;
            grid.ItemsSourceChanged += OnItemsSourceChanged;
            grid.SelectionChanged += OnGridSelectionChanged;
            grid.CurrentCellActivated += OnGridCurrentCellActivated;
            SetColumns(grid.Columns);
            SetView(grid.View);
            ApplyOptions();
        }

        internal void Detach()
        {
            grid.ItemsSourceChanged -= OnItemsSourceChanged;
            grid.SelectionChanged -= OnGridSelectionChanged;
            grid.CurrentCellActivated -= OnGridCurrentCellActivated;
            SetColumns(null);
            SetView(null);
        }

        private void Post(Action action, DispatcherPriority priority = DispatcherPriority.DataBind) => dataGrid.Dispatcher.BeginInvoke(priority, action);

        internal void OnGridPropertyChanged(DependencyProperty property)
        {
            if (property == SfDataGrid.ColumnsProperty) SetColumns(grid.Columns);
            else if (property == SfDataGrid.AllowEditingProperty || property == SfDataGrid.SelectionModeProperty || property == SfDataGrid.ColumnSizerProperty
                || property == SfDataGrid.RecordContextMenuProperty || property == SfDataGrid.DetailsViewDefinitionProperty)
            {
                ApplyOptions();
                foreach (SfColumnAdapter adapter in dataGrid.Columns.OfType<SfColumnAdapter>()) adapter.Sync();
            }
        }

        private void ApplyOptions()
        {
            dataGrid.SelectionMode = grid.SelectionMode == GridSelectionMode.Multiple || grid.SelectionMode == GridSelectionMode.Extended
                ? DataGridSelectionMode.Extended : DataGridSelectionMode.Single;
            dataGrid.ContextMenu = grid.RecordContextMenu;
            var definitions = grid.DetailsViewDefinition?.OfType<GridViewDefinition>().Where(d => !string.IsNullOrEmpty(d.RelationalColumn)).ToList();
            if (definitions == null || definitions.Count == 0)
            {
                dataGrid.RowDetailsTemplate = null;
                dataGrid.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
                return;
            }
            var host = new FrameworkElementFactory(typeof(ContentControl));
            host.AddHandler(FrameworkElement.LoadedEvent, new RoutedEventHandler(OnDetailsHostLoaded));
            dataGrid.RowDetailsTemplate = new DataTemplate { VisualTree = host };
            // Details show only under selected rows, and no expander column is drawn. In
            // Syncfusion's grid, each record is expanded or collapsed by its own expander, and
            // several can be open at once.
            dataGrid.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.VisibleWhenSelected;
        }

        // ---- records ---------------------------------------------------------------------------------------
        private void OnItemsSourceChanged(object sender, GridItemsSourceChangedEventArgs e)
        {
            ApplyOptions();
            SetView(e.NewView);
        }

        private void SetView(ICollectionViewAdv newView)
        {
            if (view != null) view.CollectionChanged -= OnViewChanged;
            view = newView;
            if (view != null) view.CollectionChanged += OnViewChanged;
            ReloadRows();
        }

        private void OnViewChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (rowsPending) return;
            rowsPending = true;
            Post(ReloadRows);
        }

        /// <summary>The DataGrid shows the view's records (filtered and sorted); while a row is in edit, after it.</summary>
        private void ReloadRows()
        {
            if (editing) { rowsPending = true; return; }
            rowsPending = false;
            dataGrid.ItemsSource = view?.Records.Select(r => r.Data).ToList();
            SyncSelectionToDataGrid();
        }

        // ---- columns ---------------------------------------------------------------------------------------
        private void SetColumns(Columns newColumns)
        {
            if (columns != null)
            {
                columns.CollectionChanged -= OnColumnsChanged;
                foreach (GridColumn column in columns) column.Changed -= OnColumnChanged;
            }
            columns = newColumns;
            if (columns != null) columns.CollectionChanged += OnColumnsChanged;
            RebuildColumns();
        }

        private void OnColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (columnsPending) return;
            columnsPending = true;
            Post(RebuildColumns);
        }

        private void OnColumnChanged(object sender, EventArgs e)
            => dataGrid.Columns.OfType<SfColumnAdapter>().FirstOrDefault(a => a.Column == sender)?.Sync();

        private void RebuildColumns()
        {
            columnsPending = false;
            if (editing) dataGrid.CancelEdit();
            foreach (SfColumnAdapter adapter in dataGrid.Columns.OfType<SfColumnAdapter>()) adapter.Column.Changed -= OnColumnChanged;
            dataGrid.Columns.Clear();
            if (columns == null) return;
            foreach (GridColumn column in columns)
            {
                column.Changed += OnColumnChanged;
                dataGrid.Columns.Add(new SfColumnAdapter(this, column));
            }
        }

        internal SfDataGrid Grid => grid;

        internal bool CanEdit(GridColumn column) => grid.AllowEditing && column.AllowEditing && !column.IsReadOnly;

        /// <summary>A header click sorts the view (SortColumnDescriptions): ascending, then descending.</summary>
        private void OnSorting(object sender, DataGridSortingEventArgs e)
        {
            e.Handled = true;
            if (!(e.Column is SfColumnAdapter adapter) || !grid.AllowSorting || string.IsNullOrEmpty(adapter.Column.MappingName)) return;
            string name = adapter.Column.MappingName;
            SortColumnDescription existing = grid.SortColumnDescriptions.FirstOrDefault(d => d.ColumnName == name);
            var direction = existing != null && existing.SortDirection == ListSortDirection.Ascending ? ListSortDirection.Descending : ListSortDirection.Ascending;
            if (editing) dataGrid.CommitEdit(DataGridEditingUnit.Row, true);
            // A header click always replaces every sort with this one column, so the multi-column
            // sorting that Syncfusion's grid offers on Ctrl-click does not happen here.
            grid.SortColumnDescriptions.Clear();
            grid.SortColumnDescriptions.Add(new SortColumnDescription { ColumnName = name, SortDirection = direction });
            foreach (DataGridColumn column in dataGrid.Columns) column.SortDirection = null;
            e.Column.SortDirection = direction;
        }

        // ---- selection and current cell --------------------------------------------------------------------
        private void OnDataGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The DataGrid's (or a cell's combo box's) selection event goes no further: the grid raises its own.
            bool own = e.OriginalSource == dataGrid;
            e.Handled = true;
            if (!own || syncing || grid.SelectionMode == GridSelectionMode.None) return;
            syncing = true;
            try
            {
                if (dataGrid.SelectionMode == DataGridSelectionMode.Extended)
                {
                    var wanted = dataGrid.SelectedItems.Cast<object>().ToList();
                    foreach (object gone in grid.SelectedItems.Where(i => !wanted.Contains(i)).ToList()) grid.SelectedItems.Remove(gone);
                    foreach (object added in wanted.Where(i => !grid.SelectedItems.Contains(i))) grid.SelectedItems.Add(added);
                }
                else grid.SetCurrentValue(SfDataGrid.SelectedItemProperty, dataGrid.SelectedItem);
            }
            finally { syncing = false; }
        }

        /// <summary>A click on a cell makes its column the current one (before the selection changes); in multiple
        /// selection (SelectionMode Multiple) a click on a record selects or unselects it, as the grid's own does.</summary>
        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = FindAncestor<DataGridCell>(e.OriginalSource as DependencyObject);
            if (cell?.Column is SfColumnAdapter clicked && FindAncestor<DataGrid>(cell) == dataGrid) grid.SetCurrentCell(grid.CurrentItem, clicked.Column);
            if (grid.SelectionMode != GridSelectionMode.Multiple) return;
            DataGridRow row = FindAncestor<DataGridRow>(e.OriginalSource as DependencyObject);
            if (row == null || FindAncestor<DataGrid>(row) != dataGrid || FindAncestor<ButtonBase>(e.OriginalSource as DependencyObject) != null) return;
            grid.KeepCurrentItem = true;
            try
            {
                grid.SetCurrentCell(row.Item, (cell?.Column as SfColumnAdapter)?.Column);
                if (dataGrid.SelectedItems.Contains(row.Item)) dataGrid.SelectedItems.Remove(row.Item);
                else dataGrid.SelectedItems.Add(row.Item);
            }
            finally { grid.KeepCurrentItem = false; }
            cell?.Focus();
            e.Handled = true;
        }

        private void OnCurrentCellChanged(object sender, EventArgs e)
        {
            if (syncing) return;
            DataGridCellInfo cell = dataGrid.CurrentCell;
            if (cell.Item == null || cell.Item == CollectionView.NewItemPlaceholder) return;
            bool follows = !(dataGrid.SelectionMode == DataGridSelectionMode.Single && !ReferenceEquals(cell.Item, dataGrid.SelectedItem));
            syncing = true;
            try { grid.SetCurrentCell(follows ? cell.Item : grid.CurrentItem, (cell.Column as SfColumnAdapter)?.Column ?? grid.CurrentColumn); }
            finally { syncing = false; }
        }

        private void OnGridSelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            if (!syncing && ReferenceEquals(e.OriginalSender, grid)) SyncSelectionToDataGrid();
        }

        private void OnGridCurrentCellActivated(object sender, CurrentCellActivatedEventArgs e)
        {
            if (!syncing && ReferenceEquals(e.OriginalSender, grid)) SyncSelectionToDataGrid();
        }

        /// <summary>Shows the grid's selection and current record in the DataGrid.</summary>
        private void SyncSelectionToDataGrid()
        {
            if (syncing || dataGrid.ItemsSource == null) return;
            syncing = true;
            try
            {
                if (dataGrid.SelectionMode == DataGridSelectionMode.Extended)
                {
                    var wanted = new HashSet<object>(grid.SelectedItems.Where(i => i != null));
                    if (!wanted.SetEquals(dataGrid.SelectedItems.Cast<object>()))
                    {
                        dataGrid.UnselectAll();
                        foreach (object item in dataGrid.Items) if (wanted.Contains(item)) dataGrid.SelectedItems.Add(item);
                    }
                }
                else if (!ReferenceEquals(dataGrid.SelectedItem, grid.SelectedItem))
                    dataGrid.SelectedItem = grid.SelectedItem != null && dataGrid.Items.Contains(grid.SelectedItem) ? grid.SelectedItem : null;
                object current = grid.CurrentItem;
                if (current != null && !editing && dataGrid.Items.Contains(current)) dataGrid.ScrollIntoView(current);
            }
            finally { syncing = false; }
        }

        // ---- editing ---------------------------------------------------------------------------------------
        /// <summary>A cell is about to be edited: it becomes the current cell and CurrentCellBeginEdit may cancel.</summary>
        private void OnBeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (!(e.Column is SfColumnAdapter adapter)) return;
            syncing = true;
            try { grid.SetCurrentCell(e.Row.Item, adapter.Column); }
            finally { syncing = false; }
            if (!grid.BeginEdit()) e.Cancel = true;
        }

        /// <summary>A changed value goes through CurrentCellValidating, into the record, then CurrentCellEndEdit;
        /// a value refused keeps the cell in edit.</summary>
        private void OnCellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (!(e.Column is SfColumnAdapter adapter)) return;
            if (e.EditAction == DataGridEditAction.Commit && adapter.ReadEditor(e.EditingElement, out object value))
            {
                object record = e.Row.Item;
                bool valid;
                string error = null;
                grid.SetCurrentCell(record, adapter.Column);
                try { valid = grid.CommitEdit(value); }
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
                Post(() => RefreshRow(record), DispatcherPriority.Background);
            }
        }

        private void OnRowEditEnding(object sender, DataGridRowEditEndingEventArgs e)
        {
            editing = false;
            if (rowsPending) Post(ReloadRows, DispatcherPriority.Background);
        }

        /// <summary>A check box cell clicked: the value goes through BeginEdit / CommitEdit at once.</summary>
        internal void CommitCheck(CheckBox box, object record, GridColumn column)
        {
            bool ok = false;
            try
            {
                if (dataGrid.CommitEdit(DataGridEditingUnit.Row, true))
                {
                    grid.SetCurrentCell(record, column);
                    ok = grid.BeginEdit() && grid.CommitEdit(box.IsChecked ?? false);
                }
            }
            catch (Exception) { ok = false; }
            if (!ok) BindingOperations.GetBindingExpression(box, ToggleButton.IsCheckedProperty)?.UpdateTarget();
        }

        /// <summary>Redraws a record's cells (the record may not tell its changes).</summary>
        private void RefreshRow(object record)
        {
            foreach (DataGridColumn column in dataGrid.Columns)
            {
                FrameworkElement content = column.GetCellContent(record);
                if (content == null) continue;
                BindingOperations.GetBindingExpression(content, TextBlock.TextProperty)?.UpdateTarget();
                BindingOperations.GetBindingExpression(content, ToggleButton.IsCheckedProperty)?.UpdateTarget();
            }
        }

        // ---- record menu and details -----------------------------------------------------------------------
        /// <summary>RecordContextMenu opens on records only; the record right-clicked becomes the selected one.</summary>
        private void OnContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            DataGridRow row = FindAncestor<DataGridRow>(e.OriginalSource as DependencyObject);
            if (row == null || FindAncestor<DataGrid>(row) != dataGrid) { e.Handled = true; return; }
            if (!dataGrid.SelectedItems.Contains(row.Item)) dataGrid.SelectedItem = row.Item;
        }

        /// <summary>The details view of a selected record: one details grid per GridViewDefinition.</summary>
        private void OnDetailsHostLoaded(object sender, RoutedEventArgs e)
        {
            var host = (ContentControl)sender;
            if (host.Tag == null)
            {
                host.Tag = new object();
                host.DataContextChanged += (s, a) => FillDetails(host);
            }
            FillDetails(host);
        }

        private void FillDetails(ContentControl host)
        {
            object record = host.DataContext;
            if (record == null || (host.Content as FrameworkElement)?.Tag == record) return;
            var panel = new StackPanel { Tag = record, Margin = new Thickness(16, 2, 2, 2) };
            foreach (GridViewDefinition definition in grid.DetailsViewDefinition.OfType<GridViewDefinition>().Where(d => !string.IsNullOrEmpty(d.RelationalColumn)))
            {
                IEnumerable items = grid.LoadDetailsItems(record, definition, out bool cancel);
                if (!cancel) panel.Children.Add(grid.CreateDetailsGrid(definition, items));
            }
            host.Content = panel;
        }

        internal static T FindAncestor<T>(DependencyObject element) where T : DependencyObject
        {
            for (DependencyObject d = element; d != null; d = d is Visual || d is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d))
                if (d is T found) return found;
            return null;
        }

        /// <summary>The type of a record's field (a DataTable column's type, a property's type, a dynamic field's value type).</summary>
        internal static Type FieldTypeOf(object record, string name)
        {
            if (record == null || string.IsNullOrEmpty(name)) return typeof(object);
            if (record is DataRowView drv) return drv.Row.Table.Columns.Contains(name) ? drv.Row.Table.Columns[name].DataType : typeof(object);
            if (record is IDictionary<string, object> dict) return dict.TryGetValue(name, out object v) && v != null ? v.GetType() : typeof(object);
            PropertyDescriptor prop = TypeDescriptor.GetProperties(record)[name];
            return prop?.PropertyType ?? typeof(object);
        }
    }

    /// <summary>A DataGrid column showing a grid column: a check box (GridCheckBoxColumn), the CellTemplate (on the
    /// record), or the formatted value; edited in a text box (a date picker for GridDateTimeColumn).</summary>
    internal sealed class SfColumnAdapter : StandIns.Grids.FieldEditingColumn
    {
        private readonly SfGridPresenter presenter;

        internal SfColumnAdapter(SfGridPresenter presenter, GridColumn column)
        {
            this.presenter = presenter;
            Column = column;
            Sync();
        }

        internal GridColumn Column { get; }

        internal void Sync()
        {
            Header = Column.HeaderText;
            HeaderTemplate = Column.HeaderTemplate;
            Visibility = Column.IsHidden ? Visibility.Collapsed : Visibility.Visible;
            bool star = Column.ColumnSizer == GridLengthUnitType.Star || presenter.Grid.ColumnSizer == GridLengthUnitType.Star;
            Width = !double.IsNaN(Column.Width) ? new DataGridLength(Column.Width) : star ? new DataGridLength(1, DataGridLengthUnitType.Star) : DataGridLength.Auto;
            MinWidth = Math.Max(0, Column.MinimumWidth);
            if (!double.IsNaN(Column.MaximumWidth) && Column.MaximumWidth >= MinWidth) MaxWidth = Column.MaximumWidth;
            SortMemberPath = Column.MappingName;
            CanUserSort = Column.AllowSorting && !string.IsNullOrEmpty(Column.MappingName);
            CanUserResize = Column.AllowResizing;
            IsReadOnly = Column.CellTemplate != null || Column is GridCheckBoxColumn || string.IsNullOrEmpty(Column.MappingName) || !presenter.CanEdit(Column);
        }

        private Binding ValueBinding(object record)
        {
            if (Column.DisplayBinding is Binding display) return display;
            var binding = new Binding(record is DataRowView ? "[" + Column.MappingName + "]" : Column.MappingName) { Mode = BindingMode.OneWay };
            if (Column is GridNumericColumn numeric) binding.StringFormat = "N" + Math.Max(0, numeric.NumberDecimalDigits);
            else if (Column is GridDateTimeColumn date) binding.StringFormat = string.IsNullOrEmpty(date.CustomPattern) ? "d" : date.CustomPattern;
            return binding;
        }

        protected override FrameworkElement GenerateElement(DataGridCell cell, object dataItem)
        {
            if (Column.CellTemplate != null) return new ContentPresenter { Content = dataItem, ContentTemplate = Column.CellTemplate };
            if (string.IsNullOrEmpty(Column.MappingName) && Column.DisplayBinding == null) return new TextBlock();
            if (Column is GridCheckBoxColumn)
            {
                var box = new CheckBox { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center, Focusable = false, IsHitTestVisible = presenter.CanEdit(Column) };
                box.SetBinding(ToggleButton.IsCheckedProperty, new Binding(dataItem is DataRowView ? "[" + Column.MappingName + "]" : Column.MappingName) { Mode = BindingMode.OneWay });
                box.Click += (s, e) => presenter.CommitCheck(box, dataItem, Column);
                return box;
            }
            var text = new TextBlock { Margin = new Thickness(2, 0, 2, 0), VerticalAlignment = Column.VerticalAlignment };
            text.TextAlignment = Column is GridNumericColumn && Column.TextAlignment == TextAlignment.Left ? TextAlignment.Right : Column.TextAlignment;
            if (Column is GridTextColumn textColumn) text.TextWrapping = textColumn.TextWrapping;
            text.SetBinding(TextBlock.TextProperty, ValueBinding(dataItem));
            return text;
        }

        protected override FrameworkElement GenerateEditingElement(DataGridCell cell, object dataItem)
        {
            object value = new PropertyAccessProvider().GetValue(dataItem, Column.MappingName);
            if (value == DBNull.Value) value = null;
            Type type = SfGridPresenter.FieldTypeOf(dataItem, Column.MappingName);
            var state = new EditorState { Original = value, Type = type };
            FrameworkElement editor;
            if (Column is GridDateTimeColumn || (Nullable.GetUnderlyingType(type) ?? type) == typeof(DateTime))
                editor = DateEditor(value);
            else editor = TextEditor(value, state);
            editor.Tag = state;
            return editor;
        }

        /// <summary>The value an editing element holds (as the field's type when the text reads as one); false when unchanged.</summary>
        internal bool ReadEditor(FrameworkElement element, out object value)
        {
            value = null;
            return element.Tag is EditorState state && ReadField(element, state, out value);
        }
    }
}

namespace Syncfusion.Windows.Tools.Controls
{
    public partial class DropDownButtonAdv
    {
        internal const string ToggleName = "PART_Toggle";

        /// <summary>A toggle button (Label, ▼) that opens a drop-down showing the Content.</summary>
        static DropDownButtonAdv()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButtonAdv), new FrameworkPropertyMetadata(typeof(DropDownButtonAdv)));
            var root = new FrameworkElementFactory(typeof(Grid));
            var toggle = new FrameworkElementFactory(typeof(ToggleButton), ToggleName);
            var label = new FrameworkElementFactory(typeof(TextBlock));
            label.SetBinding(TextBlock.TextProperty, new Binding(nameof(Label)) { RelativeSource = RelativeSource.TemplatedParent, StringFormat = "{0} ▼", TargetNullValue = "▼" });
            toggle.AppendChild(label);
            toggle.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(IsDropDownOpen)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            toggle.SetValue(Control.PaddingProperty, new Thickness(6, 2, 6, 2));
            var popup = new FrameworkElementFactory(typeof(Popup));
            popup.SetValue(Popup.StaysOpenProperty, false);
            popup.SetValue(Popup.PlacementProperty, PlacementMode.Bottom);
            popup.SetBinding(Popup.PlacementTargetProperty, new Binding { ElementName = ToggleName });
            popup.SetBinding(Popup.IsOpenProperty, new Binding(nameof(IsDropDownOpen)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay });
            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            border.SetValue(Border.BorderBrushProperty, SystemColors.ActiveBorderBrush);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            popup.AppendChild(border);
            root.AppendChild(toggle);
            root.AppendChild(popup);
            TemplateProperty.OverrideMetadata(typeof(DropDownButtonAdv), new FrameworkPropertyMetadata(new ControlTemplate(typeof(DropDownButtonAdv)) { VisualTree = root }));
        }
    }
}

namespace Syncfusion.Windows.Shared
{
    public partial class ColorPicker
    {
        /// <summary>A swatch of the colour and its #AARRGGBB text, which can be typed.</summary>
        static ColorPicker()
        {
            // The template is only the swatch and the text box. No palette or drop-down opens, as
            // it does in Syncfusion's ColorPicker.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
            var root = new FrameworkElementFactory(typeof(DockPanel));
            var swatch = new FrameworkElementFactory(typeof(Border));
            swatch.SetValue(FrameworkElement.WidthProperty, 20d);
            swatch.SetValue(FrameworkElement.MarginProperty, new Thickness(0, 0, 2, 0));
            swatch.SetValue(DockPanel.DockProperty, Dock.Left);
            swatch.SetBinding(Border.BackgroundProperty, new Binding(nameof(Color)) { RelativeSource = RelativeSource.TemplatedParent, Converter = new ColorTextConverter(true) });
            var text = new FrameworkElementFactory(typeof(TextBox));
            text.SetBinding(TextBox.TextProperty, new Binding(nameof(Color)) { RelativeSource = RelativeSource.TemplatedParent, Mode = BindingMode.TwoWay, Converter = new ColorTextConverter(false) });
            root.AppendChild(swatch);
            root.AppendChild(text);
            TemplateProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(new ControlTemplate(typeof(ColorPicker)) { VisualTree = root }));
        }

        private sealed class ColorTextConverter : IValueConverter
        {
            private readonly bool brush;
            public ColorTextConverter(bool brush) { this.brush = brush; }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
                => value is Color color ? (brush ? new SolidColorBrush(color) : (object)color.ToString(CultureInfo.InvariantCulture)) : null;

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                try { return ColorConverter.ConvertFromString(value as string ?? string.Empty); }
                catch (Exception) { return DependencyProperty.UnsetValue; }
            }
        }
    }
}
