// Stand-in for Syncfusion SfDataGrid (Syncfusion.SfGrid.WPF, paid licence, not served here).
// A plain WPF control that holds what the program reads and writes: items, columns, the record
// view, selection, current item and details views, and raises the grid's events where its own
// behaviour would (selection and current item changes, items source changes, column generation,
// details view expansion). It shows its records in a plain WPF DataGrid (Presenter.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.ScrollAxis;

namespace Syncfusion.UI.Xaml.Grid
{
    public enum GridSelectionMode { None, Single, Multiple, Extended }
    public enum GridLengthUnitType { None, Auto, AutoWithLastColumnFill, AutoLastColumnFill, SizeToCells, SizeToHeader, Star }
    public enum FilterRowPosition { None, FixedTop, Top, Bottom }
    public enum RowType { DefaultRow, HeaderRow, AddNewRow, TopHeaderRow }

    /// <summary>The data grid.</summary>
    public partial class SfDataGrid : Control
    {
        private bool _syncingSelection;

        public SfDataGrid()
        {
            Columns = new Columns();
            SelectedItems = new ObservableCollection<object>();
            DetailsViewDefinition = new DetailsViewDefinition();
            SortColumnDescriptions = new SortColumnDescriptions();
            SortColumnDescriptions.CollectionChanged += (s, e) => SyncSorting();
            TableSummaryRows = new ObservableCollection<GridSummaryRow>();
            CellRenderers = new GridCellRendererCollection();
            SelectionController = new GridSelectionController(this);
            SearchHelper = new SearchHelper(this);
        }

        // ---- dependency properties that XAML sets or binds ----

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(object), typeof(SfDataGrid), new PropertyMetadata(null, (d, e) => ((SfDataGrid)d).OnItemsSourceChanged(e.OldValue, e.NewValue)));
        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem), typeof(object), typeof(SfDataGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SfDataGrid)d).OnSelectedItemChanged(e.OldValue, e.NewValue)));
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register(
            nameof(SelectedIndex), typeof(int), typeof(SfDataGrid),
            new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SfDataGrid)d).OnSelectedIndexChanged((int)e.NewValue)));
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }

        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(
            nameof(SelectedItems), typeof(ObservableCollection<object>), typeof(SfDataGrid), new PropertyMetadata(null, (d, e) => ((SfDataGrid)d).OnSelectedItemsReplaced(e)));
        public ObservableCollection<object> SelectedItems { get => (ObservableCollection<object>)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }

        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register(
            nameof(CurrentItem), typeof(object), typeof(SfDataGrid),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SfDataGrid)d).OnCurrentItemChanged(e.OldValue, e.NewValue)));
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }

        public static readonly DependencyProperty ColumnsProperty = DependencyProperty.Register(
            nameof(Columns), typeof(Columns), typeof(SfDataGrid), new PropertyMetadata(null));
        public Columns Columns { get => (Columns)GetValue(ColumnsProperty); set => SetValue(ColumnsProperty, value); }

        public static readonly DependencyProperty AutoGenerateColumnsProperty = DependencyProperty.Register(
            nameof(AutoGenerateColumns), typeof(bool), typeof(SfDataGrid), new PropertyMetadata(true));
        public bool AutoGenerateColumns { get => (bool)GetValue(AutoGenerateColumnsProperty); set => SetValue(AutoGenerateColumnsProperty, value); }

        public static readonly DependencyProperty AutoGenerateRelationsProperty = DependencyProperty.Register(
            nameof(AutoGenerateRelations), typeof(bool), typeof(SfDataGrid), new PropertyMetadata(false));
        public bool AutoGenerateRelations { get => (bool)GetValue(AutoGenerateRelationsProperty); set => SetValue(AutoGenerateRelationsProperty, value); }

        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register(
            nameof(AllowEditing), typeof(bool), typeof(SfDataGrid), new PropertyMetadata(false));
        public bool AllowEditing { get => (bool)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }

        public static readonly DependencyProperty AllowFilteringProperty = DependencyProperty.Register(
            nameof(AllowFiltering), typeof(bool), typeof(SfDataGrid), new PropertyMetadata(false));
        public bool AllowFiltering { get => (bool)GetValue(AllowFilteringProperty); set => SetValue(AllowFilteringProperty, value); }

        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register(
            nameof(SelectionMode), typeof(GridSelectionMode), typeof(SfDataGrid), new PropertyMetadata(GridSelectionMode.Single));
        public GridSelectionMode SelectionMode { get => (GridSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }

        public static readonly DependencyProperty ColumnSizerProperty = DependencyProperty.Register(
            nameof(ColumnSizer), typeof(GridLengthUnitType), typeof(SfDataGrid), new PropertyMetadata(GridLengthUnitType.None));
        public GridLengthUnitType ColumnSizer { get => (GridLengthUnitType)GetValue(ColumnSizerProperty); set => SetValue(ColumnSizerProperty, value); }

        public static readonly DependencyProperty DetailsViewDefinitionProperty = DependencyProperty.Register(
            nameof(DetailsViewDefinition), typeof(DetailsViewDefinition), typeof(SfDataGrid), new PropertyMetadata(null));
        public DetailsViewDefinition DetailsViewDefinition { get => (DetailsViewDefinition)GetValue(DetailsViewDefinitionProperty); set => SetValue(DetailsViewDefinitionProperty, value); }

        public static readonly DependencyProperty RecordContextMenuProperty = DependencyProperty.Register(
            nameof(RecordContextMenu), typeof(ContextMenu), typeof(SfDataGrid), new PropertyMetadata(null));
        public ContextMenu RecordContextMenu { get => (ContextMenu)GetValue(RecordContextMenuProperty); set => SetValue(RecordContextMenuProperty, value); }

        // ---- plain properties ----

        public ICollectionViewAdv View { get; private set; }
        public SortColumnDescriptions SortColumnDescriptions { get; }
        public ObservableCollection<GridSummaryRow> TableSummaryRows { get; }
        public GridCellRendererCollection CellRenderers { get; }
        public GridSelectionController SelectionController { get; set; }
        public SearchHelper SearchHelper { get; set; }
        public GridColumn CurrentColumn { get; private set; }
        public double RowHeight { get; set; } = 24;
        public bool AllowSorting { get; set; } = true;
        public bool AllowResizingColumns { get; set; }
        public string GroupCaptionTextFormat { get; set; }
        public Style TableSummaryCellStyle { get; set; }
        public System.Windows.Media.Brush RowSelectionBrush { get; set; }
        public System.Windows.Media.Brush SelectionForegroundBrush { get; set; }
        public FilterRowPosition FilterRowPosition { get; set; }
        public GridCellInfo CurrentCellInfo => new GridCellInfo(CurrentColumn, CurrentItem);

        // ---- events ----

        public event GridSelectionChangedEventHandler SelectionChanged;
        public event GridSelectionChangingEventHandler SelectionChanging;
        public event CurrentCellActivatedEventHandler CurrentCellActivated;
        public event CurrentCellBeginEditEventHandler CurrentCellBeginEdit;
        public event EventHandler<CurrentCellEndEditEventArgs> CurrentCellEndEdit;
        // Raised by a drop-down cell (a combo box column); no grid of the program has one, so nothing raises it.
        public event CurrentCellDropDownSelectionChangedEventHandler CurrentCellDropDownSelectionChanged;
        public event CurrentCellRequestNavigateEventHandler CurrentCellRequestNavigate;
        public event GridDetailsViewExpandingEventHandler DetailsViewExpanding;
        public event GridItemsSourceChangedEventHandler ItemsSourceChanged;
        public event GridCellDoubleTappedEventHandler CellDoubleTapped;
        public event GridUnboundColumnEventsHandler QueryUnboundColumnValue;
        public event EventHandler<CurrentCellValidatingEventArgs> CurrentCellValidating;

        // ---- behaviour ----

        private void OnItemsSourceChanged(object oldValue, object newValue)
        {
            (View as CollectionViewAdv)?.Detach();
            var view = newValue is IEnumerable items ? new CollectionViewAdv(items) : null;
            View = view;
            SyncSorting();
            if (AutoGenerateColumns && newValue is IEnumerable source)
                GenerateColumns(source);
            // The selection keeps the items that are still in the new list.
            _syncingSelection = true;
            try
            {
                foreach (object gone in SelectedItems.Where(i => IndexOf(i) < 0).ToList())
                    SelectedItems.Remove(gone);
                if (SelectedItem != null && IndexOf(SelectedItem) < 0)
                    SetCurrentValue(SelectedItemProperty, SelectedItems.FirstOrDefault());
                if (CurrentItem != null && IndexOf(CurrentItem) < 0)
                    SetCurrentValue(CurrentItemProperty, SelectedItem);
                SetCurrentValue(SelectedIndexProperty, IndexOf(SelectedItem));
            }
            finally { _syncingSelection = false; }
            ItemsSourceChanged?.Invoke(this, new GridItemsSourceChangedEventArgs(this, oldValue, newValue, view));
        }

        private void GenerateColumns(IEnumerable source)
        {
            Type itemType = ItemType(source);
            if (itemType == null) return;
            foreach (GridColumn old in Columns.Where(c => c.IsAutoGenerated).ToList())
                Columns.Remove(old);
            if (source.Cast<object>().FirstOrDefault() is IDictionary<string, object> dynamicRow)
            {
                foreach (KeyValuePair<string, object> field in dynamicRow)
                    AddGeneratedColumn(field.Key, field.Value?.GetType() ?? typeof(string));
                return;
            }
            foreach (PropertyInfo property in itemType.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0 || Columns.Any(c => c.MappingName == property.Name))
                    continue;
                Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                if (type != typeof(string) && !type.IsValueType)
                {
                    if (AutoGenerateRelations && typeof(IEnumerable).IsAssignableFrom(type))
                    {
                        DetailsViewDefinition.Add(new GridViewDefinition { RelationalColumn = property.Name, DataGrid = new SfDataGrid() });
                    }
                    continue;
                }
                AddGeneratedColumn(property.Name, type);
            }
        }

        /// <summary>Adds a generated column of the kind that suits the type.</summary>
        private void AddGeneratedColumn(string name, Type type)
        {
            if (Columns.Any(c => c.MappingName == name)) return;
            type = Nullable.GetUnderlyingType(type) ?? type;
            GridColumn column = type == typeof(bool) ? new GridCheckBoxColumn()
                : type == typeof(DateTime) ? new GridDateTimeColumn()
                : type.IsPrimitive || type == typeof(decimal) ? new GridNumericColumn()
                : (GridColumn)new GridTextColumn();
            column.MappingName = name;
            column.HeaderText = name;
            column.IsAutoGenerated = true;
            Columns.Add(column);
        }

        internal static Type ItemType(IEnumerable source)
        {
            Type enumerable = source.GetType().GetInterfaces().Concat(new[] { source.GetType() })
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>));
            Type type = enumerable?.GetGenericArguments()[0];
            if (type == null || type == typeof(object))
                type = source.Cast<object>().FirstOrDefault()?.GetType();
            return type;
        }

        private void SyncSorting()
        {
            if (View == null) return;
            View.SortDescriptionsAdv.Clear();
            foreach (SortColumnDescription sort in SortColumnDescriptions)
                View.SortDescriptionsAdv.Add(sort);
        }

        private void OnSelectedItemChanged(object oldValue, object newValue)
        {
            if (_syncingSelection) return;
            var removed = SelectedItems.ToList();
            var changing = new GridSelectionChangingEventArgs(this, newValue == null ? new List<object>() : new List<object> { newValue }, removed);
            SelectionChanging?.Invoke(this, changing);
            if (changing.Cancel)
            {
                _syncingSelection = true;
                try { SetCurrentValue(SelectedItemProperty, oldValue); }
                finally { _syncingSelection = false; }
                return;
            }
            _syncingSelection = true;
            try
            {
                SelectedItems.Clear();
                if (newValue != null)
                    SelectedItems.Add(newValue);
                SetCurrentValue(SelectedIndexProperty, IndexOf(newValue));
                SetCurrentValue(CurrentItemProperty, newValue);
            }
            finally { _syncingSelection = false; }
            RaiseSelectionChanged(newValue == null ? new List<object>() : new List<object> { newValue }, removed);
        }

        private void OnSelectedIndexChanged(int index)
        {
            if (_syncingSelection) return;
            SelectedItem = View != null && index >= 0 && index < View.Records.Count ? View.Records[index].Data : null;
        }

        private void OnSelectedItemsReplaced(DependencyPropertyChangedEventArgs e)
        {
            if (e.OldValue is ObservableCollection<object> oldItems)
                oldItems.CollectionChanged -= OnSelectedItemsChanged;
            if (e.NewValue is ObservableCollection<object> newItems)
            {
                newItems.CollectionChanged += OnSelectedItemsChanged;
                OnSelectedItemsChanged(newItems, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }
        }

        private void OnSelectedItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_syncingSelection) return;
            _syncingSelection = true;
            try
            {
                object first = SelectedItems.FirstOrDefault();
                SetCurrentValue(SelectedItemProperty, first);
                SetCurrentValue(SelectedIndexProperty, IndexOf(first));
                // A row clicked in multiple selection keeps the current cell, selected or not.
                if (!KeepCurrentItem) SetCurrentValue(CurrentItemProperty, first);
            }
            finally { _syncingSelection = false; }
            var added = e.Action == NotifyCollectionChangedAction.Reset ? SelectedItems.ToList() : e.NewItems?.Cast<object>().ToList() ?? new List<object>();
            RaiseSelectionChanged(added, e.OldItems?.Cast<object>().ToList() ?? new List<object>());
        }

        private void OnCurrentItemChanged(object oldValue, object newValue)
        {
            int column = CurrentColumn == null ? 0 : Columns.IndexOf(CurrentColumn);
            var previous = new RowColumnIndex(RowIndexOf(oldValue), column);
            var current = new RowColumnIndex(RowIndexOf(newValue), column);
            CurrentCellActivated?.Invoke(this, new CurrentCellActivatedEventArgs(this, current, previous));
        }

        private void RaiseSelectionChanged(IList<object> added, IList<object> removed)
        {
            SelectionChanged?.Invoke(this, new GridSelectionChangedEventArgs(this,
                added.Select(i => (object)new GridRowInfo(RowIndexOf(i), i)).ToList(),
                removed.Select(i => (object)new GridRowInfo(RowIndexOf(i), i)).ToList()));
        }

        /// <summary>Row index of a record: row 0 is the header row, so the first record is row 1.</summary>
        internal int RowIndexOf(object item)
        {
            int index = IndexOf(item);
            return index < 0 ? -1 : index + 1;
        }

        internal int IndexOf(object item)
        {
            if (item == null || View == null) return -1;
            return View.Records.FindIndex(r => Equals(r.Data, item));
        }

        /// <summary>Selects every record (multiple or extended selection).</summary>
        public void SelectAll()
        {
            // SelectionMode is not checked, so this stub selects every record even in Single or
            // None mode, whereas Syncfusion's SelectAll selects all rows only in Multiple or
            // Extended mode.
            if (View == null) return;
            var before = SelectedItems.ToList();
            _syncingSelection = true;
            try
            {
                SelectedItems.Clear();
                foreach (RecordEntry record in View.Records)
                    SelectedItems.Add(record.Data);
                object first = SelectedItems.FirstOrDefault();
                SetCurrentValue(SelectedItemProperty, first);
                SetCurrentValue(SelectedIndexProperty, IndexOf(first));
            }
            finally { _syncingSelection = false; }
            RaiseSelectionChanged(SelectedItems.Except(before).ToList(), new List<object>());
        }

        /// <summary>Selects every record, as SelectAll().</summary>
        public void SelectAll(bool canFocusGrid) => SelectAll();

        public void ClearSelections(bool exceptCurrentRow)
        {
            var before = SelectedItems.ToList();
            _syncingSelection = true;
            try
            {
                // SelectedItems is emptied and SelectedItem and SelectedIndex are reset even when
                // exceptCurrentRow is true, and only CurrentItem is kept. Syncfusion instead
                // leaves the current row selected in that case.
                SelectedItems.Clear();
                SetCurrentValue(SelectedItemProperty, null);
                SetCurrentValue(SelectedIndexProperty, -1);
                if (!exceptCurrentRow)
                    SetCurrentValue(CurrentItemProperty, null);
            }
            finally { _syncingSelection = false; }
            if (before.Count > 0)
                RaiseSelectionChanged(new List<object>(), before);
        }

        /// <summary>The selected cells: with row selection, one per visible column of each selected record.</summary>
        public List<GridCellInfo> GetSelectedCells()
        {
            var cells = new List<GridCellInfo>();
            foreach (object item in SelectedItems)
                foreach (GridColumn column in Columns.Where(c => !c.IsHidden))
                    cells.Add(new GridCellInfo(column, item));
            return cells;
        }

        /// <summary>
        /// Does nothing in this stub, whereas Syncfusion's ExpandAllGroup expands every group of a
        /// grouped grid.
        /// </summary>
        public void ExpandAllGroup() { }

        // ---- the current cell and its edit cycle (there is no cell editor: code drives it) ----

        /// <summary>Starts editing the current cell: CurrentCellBeginEdit may cancel.</summary>
        public bool BeginEdit()
        {
            if (CurrentItem == null || CurrentColumn == null || !AllowEditing || !CurrentColumn.AllowEditing) return false;
            var args = new CurrentCellBeginEditEventArgs(this, CurrentRowColumnIndex(), CurrentColumn);
            CurrentCellBeginEdit?.Invoke(this, args);
            return !args.Cancel;
        }

        /// <summary>Commits a value to the current cell: CurrentCellValidating may refuse it; then the record is updated and CurrentCellEndEdit is raised.</summary>
        public bool CommitEdit(object newValue)
        {
            if (CurrentItem == null || CurrentColumn == null) return false;
            var accessor = new PropertyAccessProvider();
            object oldValue = accessor.GetValue(CurrentItem, CurrentColumn.MappingName);
            var validating = new CurrentCellValidatingEventArgs(this, CurrentColumn, CurrentItem, oldValue, newValue);
            CurrentCellValidating?.Invoke(this, validating);
            if (!validating.IsValid) return false;
            accessor.SetValue(CurrentItem, CurrentColumn.MappingName, validating.NewValue);
            CurrentCellEndEdit?.Invoke(this, new CurrentCellEndEditEventArgs(this, CurrentRowColumnIndex()));
            return true;
        }

        private RowColumnIndex CurrentRowColumnIndex() => new RowColumnIndex(RowIndexOf(CurrentItem), CurrentColumn == null ? -1 : Columns.IndexOf(CurrentColumn));

        public void ClearSorting() => SortColumnDescriptions.Clear();

        /// <summary>Expands each record's details view: raises DetailsViewExpanding (which may cancel or change the items) and fills the definition's grid.</summary>
        public void ExpandAllDetailsView()
        {
            if (View == null) return;
            foreach (RecordEntry record in View.Records)
                ExpandDetailsView(record.Data);
        }

        /// <summary>Expands the details views down to the given level (0 = the first level under the records).</summary>
        public void ExpandAllDetailsView(int level)
        {
            // Any level of 0 or more expands only the first level of details views here, because
            // ExpandDetailsView never reaches into the nested grids' own definitions. Syncfusion
            // expands nested details views down to the given level.
            if (level >= 0) ExpandAllDetailsView();
        }

        private bool ExpandDetailsView(object record)
        {
            bool expanded = false;
            foreach (GridViewDefinition definition in DetailsViewDefinition.OfType<GridViewDefinition>())
            {
                object items = new PropertyAccessProvider().GetValue(record, definition.RelationalColumn);
                var args = new GridDetailsViewExpandingEventArgs(this, record, definition.RelationalColumn, items as IEnumerable);
                DetailsViewExpanding?.Invoke(this, args);
                if (args.Cancel) continue;
                if (definition.DataGrid != null)
                {
                    // Every record writes into the one grid held by the definition, so after
                    // ExpandAllDetailsView that grid shows only the last expanded record's items.
                    // Syncfusion instead gives each record its own DetailsViewDataGrid, copied
                    // from the definition's grid.
                    definition.DataGrid.ItemsSource = args.DetailsViewItemsSource.TryGetValue(definition.RelationalColumn, out IEnumerable source) ? source : items;
                }
                expanded = true;
            }
            return expanded;
        }

        /// <summary>Double click on a record: raises CellDoubleTapped for the current record.</summary>
        protected override void OnMouseDoubleClick(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (CurrentItem != null)
                CellDoubleTapped?.Invoke(this, new GridCellDoubleTappedEventArgs(this, new RowColumnIndex(RowIndexOf(CurrentItem), Columns.IndexOf(CurrentColumn)), CurrentColumn, CurrentItem));
        }
    }

    /// <summary>Drop-down whose list is a data grid: selection, display and value members, and a text filter over the records.</summary>
    /// <summary>The grid of a record's details view (a copy of the definition's grid).</summary>
    public class DetailsViewDataGrid : SfDataGrid { }

    public class SfMultiColumnDropDownControl : Control
    {
        private readonly SfDataGrid _grid = new SfDataGrid { SelectionMode = GridSelectionMode.Single };

        public SfMultiColumnDropDownControl()
        {
            _grid.SelectionChanged += (s, e) => SelectedItem = _grid.SelectedItem;
        }

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            nameof(ItemsSource), typeof(IEnumerable), typeof(SfMultiColumnDropDownControl),
            new PropertyMetadata(null, (d, e) => ((SfMultiColumnDropDownControl)d).OnItemsSourceChanged()));
        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem), typeof(object), typeof(SfMultiColumnDropDownControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SfMultiColumnDropDownControl)d).OnSelectedItemChanged(e)));
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }

        public static readonly DependencyProperty SelectedValueProperty = DependencyProperty.Register(
            nameof(SelectedValue), typeof(object), typeof(SfMultiColumnDropDownControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((SfMultiColumnDropDownControl)d).OnSelectedValueChanged()));
        public object SelectedValue { get => GetValue(SelectedValueProperty); set => SetValue(SelectedValueProperty, value); }

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(SfMultiColumnDropDownControl),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }

        public string DisplayMember { get; set; }
        public string ValueMember { get; set; }
        public Columns Columns => _grid.Columns;
        public bool AutoGenerateColumns { get => _grid.AutoGenerateColumns; set => _grid.AutoGenerateColumns = value; }
        public bool AllowIncrementalFiltering { get; set; } = true;
        /// <summary>
        /// This can only be read from outside and is changed only by a click, whereas Syncfusion's
        /// IsDropDownOpen can also be set to open or close the drop-down.
        /// </summary>
        public bool IsDropDownOpen { get; private set; }
        public double PopupWidth { get; set; }
        /// <summary>The text typed to filter the list.</summary>
        public string SearchText { get; protected set; } = string.Empty;

        public event SelectionChangedEventHandler SelectionChanged;
        public event EventHandler<PopupOpeningEventArgs> PopupOpening;
        public event EventHandler<PopupOpenedEventArgs> PopupOpened;

        public SfDataGrid GetDropDownGrid() => _grid;

        /// <summary>A click opens the drop-down (PopupOpening may cancel, then PopupOpened) or closes it.</summary>
        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (IsDropDownOpen)
            {
                IsDropDownOpen = false;
                return;
            }
            var opening = new PopupOpeningEventArgs();
            PopupOpening?.Invoke(this, opening);
            if (opening.Cancel) return;
            IsDropDownOpen = true;
            PopupOpened?.Invoke(this, new PopupOpenedEventArgs());
        }

        /// <summary>Whether a record stays in the list for the current SearchText (default: its display text contains it).</summary>
        protected virtual bool FilterRecord(object item)
        {
            if (string.IsNullOrEmpty(SearchText)) return true;
            object shown = string.IsNullOrEmpty(DisplayMember) ? item : new PropertyAccessProvider().GetValue(item, DisplayMember);
            return shown?.ToString()?.IndexOf(SearchText, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>Filters the list as typing would.</summary>
        public void Search(string text)
        {
            SearchText = text ?? string.Empty;
            if (_grid.View == null) return;
            _grid.View.Filter = FilterRecord;
            _grid.View.RefreshFilter();
        }

        private void OnItemsSourceChanged()
        {
            _grid.ItemsSource = ItemsSource;
            if (_grid.View != null && AllowIncrementalFiltering)
                _grid.View.Filter = FilterRecord;
            OnSelectedValueChanged();
        }

        private void OnSelectedItemChanged(DependencyPropertyChangedEventArgs e)
        {
            object item = e.NewValue;
            if (!Equals(_grid.SelectedItem, item))
                _grid.SelectedItem = item;
            var accessor = new PropertyAccessProvider();
            object value = item == null || string.IsNullOrEmpty(ValueMember) ? item : accessor.GetValue(item, ValueMember);
            if (!Equals(SelectedValue, value))
                SetCurrentValue(SelectedValueProperty, value);
            object shown = item == null || string.IsNullOrEmpty(DisplayMember) ? item : accessor.GetValue(item, DisplayMember);
            SetCurrentValue(TextProperty, shown?.ToString() ?? string.Empty);
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(System.Windows.Controls.Primitives.Selector.SelectionChangedEvent,
                e.OldValue == null ? new object[0] : new[] { e.OldValue }, item == null ? new object[0] : new[] { item }));
        }

        private void OnSelectedValueChanged()
        {
            if (ItemsSource == null || string.IsNullOrEmpty(ValueMember)) return;
            var accessor = new PropertyAccessProvider();
            object item = ItemsSource.Cast<object>().FirstOrDefault(i => Equals(accessor.GetValue(i, ValueMember), SelectedValue));
            if (!Equals(item, SelectedItem))
                SetCurrentValue(SelectedItemProperty, item);
        }
    }

    public class PopupOpeningEventArgs : System.ComponentModel.CancelEventArgs { }
    public class PopupOpenedEventArgs : EventArgs { }

    public class CurrentCellValidatingEventArgs : GridEventArgs
    {
        public CurrentCellValidatingEventArgs(object originalSource, GridColumn column, object rowData, object oldValue, object newValue) : base(originalSource)
        {
            Column = column;
            RowData = rowData;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public GridColumn Column { get; }
        public object RowData { get; }
        public object OldValue { get; }
        public object NewValue { get; set; }
        public bool IsValid { get; set; } = true;
        public string ErrorMessage { get; set; }
    }

    /// <summary>Converts between record positions and row positions (row 0 is the header row).</summary>
    public static class GridIndexResolver
    {
        public static int ResolveToRowIndex(this SfDataGrid grid, object record) => grid.RowIndexOf(record);
    }

    public class GridRowInfo
    {
        public GridRowInfo(int rowIndex, object rowData)
        {
            RowIndex = rowIndex;
            RowData = rowData;
        }

        public int RowIndex { get; }
        public object RowData { get; }
    }

    public class GridCellInfo
    {
        public GridCellInfo(GridColumn column, object rowData)
        {
            Column = column;
            RowData = rowData;
        }

        public GridColumn Column { get; }
        public object RowData { get; }
    }

    public class GridSelectionController
    {
        private readonly SfDataGrid _grid;

        public GridSelectionController(SfDataGrid grid)
        {
            _grid = grid;
        }

        public GridCurrentCellManager CurrentCellManager => new GridCurrentCellManager(_grid);
        public List<GridRowInfo> SelectedRows => _grid.SelectedItems.Select(i => new GridRowInfo(_grid.RowIndexOf(i), i)).ToList();
    }

    public class GridCurrentCellManager
    {
        private readonly SfDataGrid _grid;

        public GridCurrentCellManager(SfDataGrid grid)
        {
            _grid = grid;
        }

        public RowColumnIndex CurrentRowColumnIndex => new RowColumnIndex(_grid.RowIndexOf(_grid.CurrentItem), _grid.CurrentColumn == null ? -1 : _grid.Columns.IndexOf(_grid.CurrentColumn));
    }

    /// <summary>Search over the grid's records: with AllowFiltering, only records with a column value containing the text stay.</summary>
    public class SearchHelper
    {
        public SearchHelper(SfDataGrid grid)
        {
            DataGrid = grid;
        }

        protected SfDataGrid DataGrid { get; }
        public bool AllowFiltering { get; set; }
        public string SearchText { get; private set; }

        public virtual void Search(string text)
        {
            SearchText = text;
            if (!AllowFiltering || DataGrid.View == null) return;
            DataGrid.View.Filter = string.IsNullOrEmpty(text) ? null : (Predicate<object>)FilterRecords;
        }

        /// <summary>Whether a record matches SearchText.</summary>
        protected virtual bool FilterRecords(object dataRow)
        {
            var comparison = StringComparison.OrdinalIgnoreCase;
            var accessor = DataGrid.View.GetPropertyAccessProvider();
            return DataGrid.Columns.Any(c => accessor.GetValue(dataRow, c.MappingName)?.ToString()?.IndexOf(SearchText, comparison) >= 0);
        }
    }
}
