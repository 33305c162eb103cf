// Stand-in for DevExpress WPF Grid (not served by any registry here): the data control (GridControl) holds
// its rows (ItemsSource through the WPF ItemsControl), the current item, the selection and the columns, and
// raises CurrentItemChanged / SelectedItemChanged / SelectionChanged when they change. Its view draws the rows
// (a plain WPF DataGrid, see Presenter.cs).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Grid
{
    public enum MultiSelectMode { None, Row, MultipleRow, Cell }
    public enum AutoGenerateColumnsMode { None, AddNew, KeepOld }
    public enum ClipboardPasteMode { Default, None, Append, ReplaceSelectedCells, Update }

    /// <summary>Base of the data-bound controls: rows, current item, selection and columns.</summary>
    public abstract class DataControlBase : ItemsControl
    {
        public const int InvalidRowHandle = int.MinValue;
        public const int NewItemRowHandle = int.MinValue + 1;
        /// <summary>
        /// In this stub nothing reads this flag, so setting it has no effect; the real grid uses it
        /// to allow being placed in a container that gives it infinite size, which it otherwise
        /// refuses.
        /// </summary>
        public static bool AllowInfiniteGridSize { get; set; }

        /// <summary>The rows: any list, IListSource (DataTable) or enumerable (object, as the program assigns).</summary>
        public static new readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(DataControlBase),
            new FrameworkPropertyMetadata(null, (d, e) => ((DataControlBase)d).OnItemsSourceObjectChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty CurrentItemProperty = DependencyProperty.Register(nameof(CurrentItem), typeof(object), typeof(DataControlBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DataControlBase)d).OnCurrentItemChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(DataControlBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DataControlBase)d).OnSelectedItemChanged(e.OldValue, e.NewValue)));
        public static readonly DependencyProperty SelectedItemsProperty = DependencyProperty.Register(nameof(SelectedItems), typeof(IList), typeof(DataControlBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DataControlBase)d).OnSelectedItemsChanged(e.OldValue as IList, e.NewValue as IList)));
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register(nameof(SelectionMode), typeof(MultiSelectMode), typeof(DataControlBase), new PropertyMetadata(MultiSelectMode.None));
        public static readonly DependencyProperty CurrentColumnProperty = DependencyProperty.Register(nameof(CurrentColumn), typeof(GridColumn), typeof(DataControlBase), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty AutoGenerateColumnsProperty = DependencyProperty.Register(nameof(AutoGenerateColumns), typeof(AutoGenerateColumnsMode), typeof(DataControlBase),
            new PropertyMetadata(AutoGenerateColumnsMode.None, (d, e) => ((DataControlBase)d).GenerateColumnsIfNeeded()));
        /// <summary>
        /// EnableSmartColumnsGeneration, ClipboardPasteMode, AllowLiveDataShaping, ShowBorder,
        /// ImmediateUpdateForCurrentItem and DetailDescriptor are only stored in this stub and
        /// nothing here reads them, while the real grid acts on each of them (for example, drawing
        /// or hiding its border, or showing detail rows).
        /// </summary>
        public static readonly DependencyProperty EnableSmartColumnsGenerationProperty = DependencyProperty.Register(nameof(EnableSmartColumnsGeneration), typeof(bool), typeof(DataControlBase), new PropertyMetadata(false));
        public static readonly DependencyProperty ColumnsSourceProperty = DependencyProperty.Register(nameof(ColumnsSource), typeof(IEnumerable), typeof(DataControlBase), new PropertyMetadata(null, (d, e) => ((DataControlBase)d).OnColumnsSourceChanged()));
        public static readonly DependencyProperty ColumnGeneratorTemplateProperty = DependencyProperty.Register(nameof(ColumnGeneratorTemplate), typeof(DataTemplate), typeof(DataControlBase), new PropertyMetadata(null));
        public static readonly DependencyProperty ColumnGeneratorStyleProperty = DependencyProperty.Register(nameof(ColumnGeneratorStyle), typeof(Style), typeof(DataControlBase), new PropertyMetadata(null));
        public static readonly DependencyProperty ClipboardPasteModeProperty = DependencyProperty.Register(nameof(ClipboardPasteMode), typeof(ClipboardPasteMode), typeof(DataControlBase), new PropertyMetadata(ClipboardPasteMode.Default));
        public static readonly DependencyProperty AllowLiveDataShapingProperty = DependencyProperty.Register(nameof(AllowLiveDataShaping), typeof(bool), typeof(DataControlBase), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowBorderProperty = DependencyProperty.Register(nameof(ShowBorder), typeof(bool), typeof(DataControlBase), new PropertyMetadata(true));
        public static readonly DependencyProperty ImmediateUpdateForCurrentItemProperty = DependencyProperty.Register(nameof(ImmediateUpdateForCurrentItem), typeof(bool), typeof(DataControlBase), new PropertyMetadata(false));
        public static readonly DependencyProperty DetailDescriptorProperty = DependencyProperty.Register(nameof(DetailDescriptor), typeof(DetailDescriptorBase), typeof(DataControlBase), new PropertyMetadata(null));

        public static readonly RoutedEvent CurrentItemChangedEvent = EventManager.RegisterRoutedEvent(nameof(CurrentItemChanged), RoutingStrategy.Direct, typeof(CurrentItemChangedEventHandler), typeof(DataControlBase));
        public static readonly RoutedEvent SelectedItemChangedEvent = EventManager.RegisterRoutedEvent(nameof(SelectedItemChanged), RoutingStrategy.Direct, typeof(SelectedItemChangedEventHandler), typeof(DataControlBase));
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(nameof(SelectionChanged), RoutingStrategy.Direct, typeof(GridSelectionChangedEventHandler), typeof(DataControlBase));
        public static readonly RoutedEvent AutoGeneratedColumnsEvent = EventManager.RegisterRoutedEvent(nameof(AutoGeneratedColumns), RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(DataControlBase));
        public static readonly RoutedEvent ItemsSourceChangedEvent = EventManager.RegisterRoutedEvent(nameof(ItemsSourceChanged), RoutingStrategy.Direct, typeof(ItemsSourceChangedEventHandler), typeof(DataControlBase));

        private bool syncing;
        private int selectionLock;
        private bool selectionChangedPending;
        private readonly ObservableCollection<object> ownSelection = new ObservableCollection<object>();

        static DataControlBase()
        {
            // No theme: the template (GridControl) shows the view, which draws the rows; the ItemsControl itself
            // generates no row containers.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DataControlBase), new FrameworkPropertyMetadata(typeof(DataControlBase)));
        }

        protected DataControlBase()
        {
            SetCurrentValue(SelectedItemsProperty, ownSelection);
            ((INotifyCollectionChanged)Items).CollectionChanged += (s, e) => OnRowsChanged();
        }

        public new object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public IList SelectedItems { get => (IList)GetValue(SelectedItemsProperty); set => SetValue(SelectedItemsProperty, value); }
        public MultiSelectMode SelectionMode { get => (MultiSelectMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public GridColumn CurrentColumn { get => (GridColumn)GetValue(CurrentColumnProperty); set => SetValue(CurrentColumnProperty, value); }
        public AutoGenerateColumnsMode AutoGenerateColumns { get => (AutoGenerateColumnsMode)GetValue(AutoGenerateColumnsProperty); set => SetValue(AutoGenerateColumnsProperty, value); }
        public bool EnableSmartColumnsGeneration { get => (bool)GetValue(EnableSmartColumnsGenerationProperty); set => SetValue(EnableSmartColumnsGenerationProperty, value); }
        public IEnumerable ColumnsSource { get => (IEnumerable)GetValue(ColumnsSourceProperty); set => SetValue(ColumnsSourceProperty, value); }
        public DataTemplate ColumnGeneratorTemplate { get => (DataTemplate)GetValue(ColumnGeneratorTemplateProperty); set => SetValue(ColumnGeneratorTemplateProperty, value); }
        public Style ColumnGeneratorStyle { get => (Style)GetValue(ColumnGeneratorStyleProperty); set => SetValue(ColumnGeneratorStyleProperty, value); }
        public ClipboardPasteMode ClipboardPasteMode { get => (ClipboardPasteMode)GetValue(ClipboardPasteModeProperty); set => SetValue(ClipboardPasteModeProperty, value); }
        public bool AllowLiveDataShaping { get => (bool)GetValue(AllowLiveDataShapingProperty); set => SetValue(AllowLiveDataShapingProperty, value); }
        public bool ShowBorder { get => (bool)GetValue(ShowBorderProperty); set => SetValue(ShowBorderProperty, value); }
        public bool ImmediateUpdateForCurrentItem { get => (bool)GetValue(ImmediateUpdateForCurrentItemProperty); set => SetValue(ImmediateUpdateForCurrentItemProperty, value); }
        public DetailDescriptorBase DetailDescriptor { get => (DetailDescriptorBase)GetValue(DetailDescriptorProperty); set => SetValue(DetailDescriptorProperty, value); }

        public event CurrentItemChangedEventHandler CurrentItemChanged { add => AddHandler(CurrentItemChangedEvent, value); remove => RemoveHandler(CurrentItemChangedEvent, value); }
        public event SelectedItemChangedEventHandler SelectedItemChanged { add => AddHandler(SelectedItemChangedEvent, value); remove => RemoveHandler(SelectedItemChangedEvent, value); }
        public event GridSelectionChangedEventHandler SelectionChanged { add => AddHandler(SelectionChangedEvent, value); remove => RemoveHandler(SelectionChangedEvent, value); }
        /// <summary>Raised after the columns were generated from the rows.</summary>
        public event RoutedEventHandler AutoGeneratedColumns { add => AddHandler(AutoGeneratedColumnsEvent, value); remove => RemoveHandler(AutoGeneratedColumnsEvent, value); }
        public event ItemsSourceChangedEventHandler ItemsSourceChanged { add => AddHandler(ItemsSourceChangedEvent, value); remove => RemoveHandler(ItemsSourceChangedEvent, value); }

        /// <summary>The view of the control (TableView, CardView, TreeListView).</summary>
        public abstract DataViewBase DataView { get; }

        // ---- rows -------------------------------------------------------------------------------------
        /// <summary>The rows, in display order (the ItemsControl's view of ItemsSource). Declared as an IList,
        /// as the real grid declares it; the list is the ObservableCollection the program casts it to.</summary>
        public IList VisibleItems => new ObservableCollection<object>(Rows);
        public int VisibleRowCount => RowCount;

        /// <summary>The rows of the view, without the new item placeholder the drawn grid adds at the end
        /// while it offers a new item row.</summary>
        internal IEnumerable<object> Rows => Items.Cast<object>().Where(i => i != System.Windows.Data.CollectionView.NewItemPlaceholder);
        internal int RowCount => Items.Count > 0 && Items[Items.Count - 1] == System.Windows.Data.CollectionView.NewItemPlaceholder ? Items.Count - 1 : Items.Count;

        internal bool IsValidRowHandle(int rowHandle) => rowHandle >= 0 && rowHandle < RowCount;
        public object GetRow(int rowHandle) => IsValidRowHandle(rowHandle) ? Items[rowHandle] : rowHandle == NewItemRowHandle ? DataView?.NewItemRow : null;
        /// <summary>
        /// The stub hands back the visible index itself as the row handle whenever it is in range.
        /// In the real grid, row handles and visible indices can differ, for example when rows are
        /// grouped and group rows get their own handles.
        /// </summary>
        public int GetRowHandleByVisibleIndex(int visibleIndex) => IsValidRowHandle(visibleIndex) ? visibleIndex : InvalidRowHandle;
        internal int FindRow(object item) => item == null || item == System.Windows.Data.CollectionView.NewItemPlaceholder ? InvalidRowHandle : (Items.IndexOf(item) is int i && i >= 0 ? i : InvalidRowHandle);

        public virtual object GetCellValue(int rowHandle, string fieldName) => ReadField(GetRow(rowHandle), fieldName);
        public object GetCellValue(int rowHandle, GridColumn column) => column == null ? null : GetCellValue(rowHandle, column.FieldName);
        public object GetFocusedRowCellValue(string fieldName) => ReadField(CurrentItem, fieldName);
        public object GetFocusedRowCellValue(GridColumn column) => column == null ? null : ReadField(CurrentItem, column.FieldName);


        public virtual void SetCellValue(int rowHandle, string fieldName, object value) => WriteField(GetRow(rowHandle), fieldName, value);
        public void SetCellValue(int rowHandle, GridColumn column, object value) { if (column != null) SetCellValue(rowHandle, column.FieldName, value); }

        /// <summary>Re-reads the rows from ItemsSource. While the drawn grid holds a row in edit (the view
        /// refuses a refresh then), the refresh waits until that row's edit has ended.</summary>
        public virtual void RefreshData()
        {
            if (Items is System.ComponentModel.IEditableCollectionView editable && (editable.IsAddingNew || editable.IsEditingItem))
            {
                refreshPending = true;
                return;
            }
            refreshPending = false;
            Items.Refresh();
            OnRowsChanged();
        }

        private bool refreshPending;

        /// <summary>The drawn grid ended a row's edit: a refresh asked for meanwhile is done now.</summary>
        internal void OnRowEditEnded()
        {
            if (refreshPending) RefreshData();
        }
        /// <summary>
        /// The row handle is ignored here and the whole grid is re-read through RefreshData, while
        /// the real grid refreshes only the given row.
        /// </summary>
        public void RefreshRow(int rowHandle) => RefreshData();
        /// <summary>
        /// BeginDataUpdate has an empty body in this stub, while the real grid holds back updates
        /// until the matching EndDataUpdate. Here EndDataUpdate only calls RefreshData, so changes
        /// made between the two calls still reach the drawn grid as they happen.
        /// </summary>
        public void BeginDataUpdate() { }
        public void EndDataUpdate() => RefreshData();

        internal static object ReadField(object row, string fieldName)
        {
            if (row == null || string.IsNullOrEmpty(fieldName)) return null;
            object current = row;
            foreach (string part in fieldName.Split('.'))
            {
                if (current == null) return null;
                if (current is System.Data.DataRowView drv) { current = drv.Row.Table.Columns.Contains(part) ? drv[part] : null; continue; }
                if (current is IDictionary<string, object> dict) { dict.TryGetValue(part, out current); continue; }
                PropertyDescriptor prop = TypeDescriptor.GetProperties(current)[part];
                if (prop == null) return null;
                current = prop.GetValue(current);
            }
            return current;
        }

        internal static void WriteField(object row, string fieldName, object value)
        {
            if (row == null || string.IsNullOrEmpty(fieldName)) return;
            int dot = fieldName.LastIndexOf('.');
            object target = dot < 0 ? row : ReadField(row, fieldName.Substring(0, dot));
            string member = dot < 0 ? fieldName : fieldName.Substring(dot + 1);
            if (target == null) return;
            if (target is System.Data.DataRowView drv) { drv[member] = value ?? DBNull.Value; return; }
            if (target is IDictionary<string, object> dict) { dict[member] = value; return; }
            PropertyDescriptor prop = TypeDescriptor.GetProperties(target)[member];
            if (prop == null || prop.IsReadOnly) return;
            prop.SetValue(target, ConvertTo(value, prop.PropertyType));
        }

        internal static object ConvertTo(object value, Type type)
        {
            if (value == null || value == DBNull.Value) return null;
            if (type.IsInstanceOfType(value)) return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            try { return target.IsEnum ? Enum.Parse(target, value.ToString()) : Convert.ChangeType(value, target); }
            catch (Exception) { return value; }
        }

        // ---- columns ----------------------------------------------------------------------------------
        internal abstract IEnumerable<GridColumn> ColumnsCore { get; }
        internal abstract void AddGeneratedColumn(GridColumn column);
        internal abstract void ClearColumnsCore();

        /// <summary>Creates a column for each public property of the rows that has none yet.</summary>
        public void PopulateColumns()
        {
            PropertyDescriptorCollection props = RowProperties();
            if (props == null) return;
            foreach (PropertyDescriptor prop in props)
                if (!ColumnsCore.Any(c => c.FieldName == prop.Name))
                    AddGeneratedColumn(new GridColumn { FieldName = prop.Name, Header = prop.DisplayName, IsAutoGenerated = true });
        }

        private PropertyDescriptorCollection RowProperties()
        {
            if (ItemsSource is ITypedList typed) return typed.GetItemProperties(null);
            if (ItemsSource is IListSource source && source.GetList() is ITypedList typed2) return typed2.GetItemProperties(null);
            object first = Rows.FirstOrDefault();
            if (first != null) return TypeDescriptor.GetProperties(first);
            Type itemType = ItemsSource?.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IEnumerable<>))?.GetGenericArguments()[0];
            return itemType == null ? null : TypeDescriptor.GetProperties(itemType);
        }

        private void GenerateColumnsIfNeeded()
        {
            if (ItemsSource == null) return;
            switch (AutoGenerateColumns)
            {
                case AutoGenerateColumnsMode.AddNew: PopulateColumns(); break;
                case AutoGenerateColumnsMode.KeepOld: if (!ColumnsCore.Any()) PopulateColumns(); break;
                default: return;
            }
            RaiseEvent(new RoutedEventArgs(AutoGeneratedColumnsEvent, this));
        }

        private void OnColumnsSourceChanged()
        {
            if (ColumnsSource == null) return;
            ClearColumnsCore();
            foreach (object item in ColumnsSource)
            {
                GridColumn column = item as GridColumn;
                if (column == null)
                {
                    column = ColumnGeneratorTemplate?.LoadContent() as GridColumn ?? new GridColumn();
                    if (ColumnGeneratorStyle != null) column.Style = ColumnGeneratorStyle;
                    column.DataContext = item;
                }
                AddGeneratedColumn(column);
            }
        }

        /// <summary>Hands the rows on to the ItemsControl (a DataTable through its default view).</summary>
        private void OnItemsSourceObjectChanged(object oldValue, object value)
        {
            IEnumerable rows = value is IListSource listSource ? listSource.GetList() : value as IEnumerable;
            base.ItemsSource = rows;
            RaiseEvent(new ItemsSourceChangedEventArgs(this, value) { RoutedEvent = ItemsSourceChangedEvent });
        }

        // ---- current item and selection --------------------------------------------------------------
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            GenerateColumnsIfNeeded();
            BeginSelection();
            try
            {
                ownSelectionClear();
                object first = Rows.FirstOrDefault();
                if (!Equals(CurrentItem, first)) CurrentItem = first;
                else SelectCurrent(first);
            }
            finally { EndSelection(); }
        }

        private void ownSelectionClear() { if (SelectedItems != null && SelectedItems.Count > 0) SelectedItems.Clear(); }

        /// <summary>Keeps the current item on a row that still exists after the rows changed.</summary>
        protected virtual void OnRowsChanged()
        {
            if (CurrentItem != null && !Items.Contains(CurrentItem))
                CurrentItem = Rows.FirstOrDefault();
            else if (CurrentItem == null && RowCount > 0 && ItemsSource != null)
                CurrentItem = Items[0];
            DataView?.SyncFocusedRowHandle();
        }

        protected virtual void OnCurrentItemChanged(object oldItem, object newItem)
        {
            DataView?.SyncFocusedRowHandle();
            RaiseEvent(new CurrentItemChangedEventArgs(this, oldItem, newItem) { RoutedEvent = CurrentItemChangedEvent });
            DataView?.RaiseCurrentItemChanged(oldItem, newItem);
            SelectCurrent(newItem);
        }

        /// <summary>The focused row is the selected one (in multiple selection, when nothing else is selected).</summary>
        private void SelectCurrent(object item)
        {
            if (syncing) return;
            syncing = true;
            try
            {
                if (SelectionMode != MultiSelectMode.None)
                {
                    if (item != null && SelectedItems != null && SelectedItems.Count == 0) { SelectedItems.Add(item); SelectedItem = item; }
                }
                else
                {
                    SelectedItem = item;
                    SetSingleSelection(item);
                }
            }
            finally { syncing = false; }
        }

        protected virtual void OnSelectedItemChanged(object oldItem, object newItem)
        {
            RaiseEvent(new SelectedItemChangedEventArgs(this, oldItem, newItem) { RoutedEvent = SelectedItemChangedEvent });
            if (syncing) return;
            syncing = true;
            try
            {
                if (newItem != null) CurrentItem = newItem;
                if (SelectedItems != null && !(newItem != null && SelectedItems.Contains(newItem) && (SelectionMode == MultiSelectMode.MultipleRow || SelectionMode == MultiSelectMode.Row))) SetSingleSelection(newItem);
            }
            finally { syncing = false; }
        }

        private void SetSingleSelection(object item)
        {
            IList list = SelectedItems;
            if (list == null) return;
            if (list.Count == 1 && Equals(list[0], item)) return;
            BeginSelection();
            try
            {
                list.Clear();
                if (item != null) list.Add(item);
            }
            catch (ArgumentException) { } // a bound selection list of another item type
            finally { EndSelection(); }
        }

        private void OnSelectedItemsChanged(IList oldList, IList newList)
        {
            if (oldList is INotifyCollectionChanged oldNotify) oldNotify.CollectionChanged -= OnSelectionCollectionChanged;
            if (newList is INotifyCollectionChanged newNotify) newNotify.CollectionChanged += OnSelectionCollectionChanged;
            OnSelectionCollectionChanged(newList, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private void OnSelectionCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (selectionLock > 0) { selectionChangedPending = true; return; }
            RaiseSelectionChanged(e.Action == NotifyCollectionChangedAction.Add ? CollectionChangeAction.Add : e.Action == NotifyCollectionChangedAction.Remove ? CollectionChangeAction.Remove : CollectionChangeAction.Refresh);
        }

        private void RaiseSelectionChanged(CollectionChangeAction action)
        {
            if (!syncing && SelectedItems != null)
            {
                syncing = true;
                try
                {
                    if (SelectedItems.Count == 0) SelectedItem = null;
                    else if (SelectedItem == null || !SelectedItems.Contains(SelectedItem)) SelectedItem = SelectedItems[0];
                }
                finally { syncing = false; }
            }
            RaiseEvent(new GridSelectionChangedEventArgs(this, action) { RoutedEvent = SelectionChangedEvent });
        }

        internal void BeginSelection() => selectionLock++;
        internal void EndSelection()
        {
            if (selectionLock > 0) selectionLock--;
            if (selectionLock == 0 && selectionChangedPending)
            {
                selectionChangedPending = false;
                RaiseSelectionChanged(CollectionChangeAction.Refresh);
            }
        }

        public void SelectItem(int rowHandle)
        {
            object row = GetRow(rowHandle);
            if (row != null && SelectedItems != null && !SelectedItems.Contains(row)) SelectedItems.Add(row);
        }
        public void UnselectItem(int rowHandle)
        {
            object row = GetRow(rowHandle);
            if (row != null && SelectedItems != null) SelectedItems.Remove(row);
        }
        public void SelectAll()
        {
            if (SelectedItems == null) return;
            BeginSelection();
            try { foreach (object row in Rows) if (!SelectedItems.Contains(row)) SelectedItems.Add(row); }
            finally { EndSelection(); }
        }
        public void UnselectAll() { if (SelectedItems != null && SelectedItems.Count > 0) SelectedItems.Clear(); }
    }
}
