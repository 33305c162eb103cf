// Stand-in for DevExpress WPF Grid (not served by any registry here): the views of a grid (TableView,
// CardView) hold the focused row (kept in step with the grid's current item), the display options the XAML
// sets, and the editing events (InitNewRow, ValidateRow, CellValueChanged, ...) raised by the view's own
// editing operations (AddNewRow, SetCellValue through the view, CommitEditing). A view draws its rows with a
// plain WPF DataGrid (Presenter.cs), whose cell and row edits go through those same operations.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace DevExpress.Xpf.Grid
{
    public enum GridViewNavigationStyle { None, Row, Cell }
    public enum ShowSearchPanelMode { Default, Always, Never, HotKey }
    public enum NewItemRowPosition { None, Top, Bottom }
    public enum EditorShowMode { Default, MouseDown, MouseUp }
    public enum EditorButtonShowMode { ShowOnlyInEditor }
    public enum ShowFilterPanelMode { Default, Never }
    public enum BestFitMode { Default, AllRows }
    public enum BestFitArea { None, Header, Rows, TotalSummary, GroupSummary, All }
    public enum UseLightweightTemplates { None, Row, FocusedRow, All }

    /// <summary>Base of the grid views.</summary>
    public abstract partial class DataViewBase : Control
    {
        public static readonly DependencyProperty FocusedRowHandleProperty = DependencyProperty.Register(nameof(FocusedRowHandle), typeof(int), typeof(DataViewBase),
            new FrameworkPropertyMetadata(DataControlBase.InvalidRowHandle, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DataViewBase)d).OnFocusedRowHandleChanged((int)e.OldValue, (int)e.NewValue)));
        public static readonly DependencyProperty FocusedRowProperty = DependencyProperty.Register(nameof(FocusedRow), typeof(object), typeof(DataViewBase),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((DataViewBase)d).OnFocusedRowChanged(e.NewValue)));
        public static readonly DependencyProperty AllowEditingProperty = DependencyProperty.Register(nameof(AllowEditing), typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));
        public static readonly DependencyProperty AllowSortingProperty = DependencyProperty.Register(nameof(AllowSorting), typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));
        public static readonly DependencyProperty NavigationStyleProperty = DependencyProperty.Register(nameof(NavigationStyle), typeof(GridViewNavigationStyle), typeof(DataViewBase), new PropertyMetadata(GridViewNavigationStyle.Cell));
        public static readonly DependencyProperty ShowSearchPanelModeProperty = DependencyProperty.Register(nameof(ShowSearchPanelMode), typeof(ShowSearchPanelMode), typeof(DataViewBase), new PropertyMetadata(ShowSearchPanelMode.Default));
        public static readonly DependencyProperty SearchPanelHorizontalAlignmentProperty = DependencyProperty.Register(nameof(SearchPanelHorizontalAlignment), typeof(HorizontalAlignment), typeof(DataViewBase), new PropertyMetadata(HorizontalAlignment.Right));
        public static readonly DependencyProperty SearchStringProperty = DependencyProperty.Register(nameof(SearchString), typeof(string), typeof(DataViewBase), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty SearchColumnsProperty = DependencyProperty.Register(nameof(SearchColumns), typeof(string), typeof(DataViewBase), new PropertyMetadata(null));
        public static readonly DependencyProperty SearchPanelAllowFilterProperty = DependencyProperty.Register(nameof(SearchPanelAllowFilter), typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowSearchPanelFindButtonProperty = DependencyProperty.Register(nameof(ShowSearchPanelFindButton), typeof(bool), typeof(DataViewBase), new PropertyMetadata(false));
        public static readonly DependencyProperty SearchControlProperty = DependencyProperty.Register(nameof(SearchControl), typeof(Control), typeof(DataViewBase), new PropertyMetadata(null));
        public static readonly DependencyProperty ShowTotalSummaryProperty = DependencyProperty.Register(nameof(ShowTotalSummary), typeof(bool), typeof(DataViewBase), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowFixedTotalSummaryProperty = DependencyProperty.Register(nameof(ShowFixedTotalSummary), typeof(bool), typeof(DataViewBase), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowColumnHeadersProperty = DependencyProperty.Register(nameof(ShowColumnHeaders), typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowFilterPanelModeProperty = DependencyProperty.Register(nameof(ShowFilterPanelMode), typeof(ShowFilterPanelMode), typeof(DataViewBase), new PropertyMetadata(ShowFilterPanelMode.Default));
        public static readonly DependencyProperty AllowColumnFilteringProperty = DependencyProperty.Register(nameof(AllowColumnFiltering), typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));
        public static readonly DependencyProperty AllowColumnMRUFilterListProperty = DependencyProperty.Register(nameof(AllowColumnMRUFilterList), typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));
        public static readonly DependencyProperty AllowFilterEditorProperty = DependencyProperty.Register(nameof(AllowFilterEditor), typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));
        public static readonly DependencyProperty AllowConditionalFormattingMenuProperty = DependencyProperty.Register(nameof(AllowConditionalFormattingMenu), typeof(bool), typeof(DataViewBase), new PropertyMetadata(false));
        public static readonly DependencyProperty AllowScrollAnimationProperty = DependencyProperty.Register(nameof(AllowScrollAnimation), typeof(bool), typeof(DataViewBase), new PropertyMetadata(false));
        public static readonly DependencyProperty EditorShowModeProperty = DependencyProperty.Register(nameof(EditorShowMode), typeof(EditorShowMode), typeof(DataViewBase), new PropertyMetadata(EditorShowMode.Default));
        public static readonly DependencyProperty EditorButtonShowModeProperty = DependencyProperty.Register(nameof(EditorButtonShowMode), typeof(EditorButtonShowMode), typeof(DataViewBase), new PropertyMetadata(EditorButtonShowMode.ShowOnlyInEditor));
        public static readonly DependencyProperty EnableImmediatePostingProperty = DependencyProperty.Register(nameof(EnableImmediatePosting), typeof(bool), typeof(DataViewBase), new PropertyMetadata(false));
        public static readonly DependencyProperty FadeSelectionOnLostFocusProperty = DependencyProperty.Register(nameof(FadeSelectionOnLostFocus), typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));
        public static readonly DependencyProperty ClipboardPasteModeProperty = DependencyProperty.Register(nameof(ClipboardPasteMode), typeof(ClipboardPasteMode), typeof(DataViewBase), new PropertyMetadata(ClipboardPasteMode.Default));
        public static readonly DependencyProperty CellStyleProperty = DependencyProperty.Register(nameof(CellStyle), typeof(Style), typeof(DataViewBase), new PropertyMetadata(null));
        public static readonly DependencyProperty FocusedColumnProperty = DependencyProperty.Register(nameof(FocusedColumn), typeof(GridColumn), typeof(DataViewBase), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        public static readonly DependencyProperty RowCellMenuCustomizationsProperty = DependencyProperty.Register(nameof(RowCellMenuCustomizations), typeof(ObservableCollection<object>), typeof(DataViewBase), new PropertyMetadata(null));
        public static readonly DependencyProperty UseAllFieldVisibilityControlsProperty = DependencyProperty.Register(nameof(UseAllFieldVisibilityControls), typeof(bool), typeof(DataViewBase), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowIndicatorLoadingFailedProperty = DependencyProperty.Register(nameof(ShowIndicatorLoadingFailed), typeof(bool), typeof(DataViewBase), new PropertyMetadata(false));
        public static readonly DependencyProperty FasterDetailMenuProperty = DependencyProperty.Register(nameof(FasterDetailMenu), typeof(bool), typeof(DataViewBase), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowAfterGroupingProperty = DependencyProperty.Register(nameof(ShowAfterGrouping), typeof(bool), typeof(DataViewBase), new PropertyMetadata(false));
        public static readonly DependencyProperty SearchButtonVisibilityProperty = DependencyProperty.Register(nameof(SearchButtonVisibility), typeof(string), typeof(DataViewBase), new PropertyMetadata(null));
        public static readonly DependencyProperty SearchButtonPositionProperty = DependencyProperty.Register(nameof(SearchButtonPosition), typeof(string), typeof(DataViewBase), new PropertyMetadata(null));

        public static readonly RoutedEvent CellValueChangedEvent = EventManager.RegisterRoutedEvent(nameof(CellValueChanged), RoutingStrategy.Direct, typeof(CellValueChangedEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent CellValueChangingEvent = EventManager.RegisterRoutedEvent(nameof(CellValueChanging), RoutingStrategy.Direct, typeof(CellValueChangedEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent ShowingEditorEvent = EventManager.RegisterRoutedEvent(nameof(ShowingEditor), RoutingStrategy.Direct, typeof(ShowingEditorEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent ShownEditorEvent = EventManager.RegisterRoutedEvent(nameof(ShownEditor), RoutingStrategy.Direct, typeof(EditorEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent InitNewRowEvent = EventManager.RegisterRoutedEvent(nameof(InitNewRow), RoutingStrategy.Direct, typeof(InitNewRowEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent ValidateRowEvent = EventManager.RegisterRoutedEvent(nameof(ValidateRow), RoutingStrategy.Direct, typeof(GridRowValidationEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent ValidateCellEvent = EventManager.RegisterRoutedEvent(nameof(ValidateCell), RoutingStrategy.Direct, typeof(GridCellValidationEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent InvalidRowExceptionEvent = EventManager.RegisterRoutedEvent(nameof(InvalidRowException), RoutingStrategy.Direct, typeof(InvalidRowExceptionEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent RowEditStartingEvent = EventManager.RegisterRoutedEvent(nameof(RowEditStarting), RoutingStrategy.Direct, typeof(RowEditStartingEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent RowEditStartedEvent = EventManager.RegisterRoutedEvent(nameof(RowEditStarted), RoutingStrategy.Direct, typeof(RowEditStartedEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent RowEditFinishedEvent = EventManager.RegisterRoutedEvent(nameof(RowEditFinished), RoutingStrategy.Direct, typeof(RowEditFinishedEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent RowDoubleClickEvent = EventManager.RegisterRoutedEvent(nameof(RowDoubleClick), RoutingStrategy.Direct, typeof(RowDoubleClickEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent FocusedRowHandleChangedEvent = EventManager.RegisterRoutedEvent(nameof(FocusedRowHandleChanged), RoutingStrategy.Direct, typeof(FocusedRowHandleChangedEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent CurrentItemChangedEvent = EventManager.RegisterRoutedEvent(nameof(CurrentItemChanged), RoutingStrategy.Direct, typeof(CurrentItemChangedEventHandler), typeof(DataViewBase));
        public static readonly RoutedEvent ShowGridMenuEvent = EventManager.RegisterRoutedEvent(nameof(ShowGridMenu), RoutingStrategy.Direct, typeof(GridMenuEventHandler), typeof(DataViewBase));

        private GridControl dataControl;
        private bool syncingFocus;
        private object editingRow;
        private bool editingNewRow;

        /// <summary>The row added by AddNewRow while it is being edited (the new item row).</summary>
        internal object NewItemRow => editingNewRow ? editingRow : null;

        protected DataViewBase()
        {
            SetCurrentValue(RowCellMenuCustomizationsProperty, new ObservableCollection<object>());
        }

        public int FocusedRowHandle { get => (int)GetValue(FocusedRowHandleProperty); set => SetValue(FocusedRowHandleProperty, value); }
        public object FocusedRow { get => GetValue(FocusedRowProperty); set => SetValue(FocusedRowProperty, value); }
        public bool AllowEditing { get => (bool)GetValue(AllowEditingProperty); set => SetValue(AllowEditingProperty, value); }
        public bool AllowSorting { get => (bool)GetValue(AllowSortingProperty); set => SetValue(AllowSortingProperty, value); }
        public GridViewNavigationStyle NavigationStyle { get => (GridViewNavigationStyle)GetValue(NavigationStyleProperty); set => SetValue(NavigationStyleProperty, value); }
        public ShowSearchPanelMode ShowSearchPanelMode { get => (ShowSearchPanelMode)GetValue(ShowSearchPanelModeProperty); set => SetValue(ShowSearchPanelModeProperty, value); }
        public HorizontalAlignment SearchPanelHorizontalAlignment { get => (HorizontalAlignment)GetValue(SearchPanelHorizontalAlignmentProperty); set => SetValue(SearchPanelHorizontalAlignmentProperty, value); }
        public string SearchString { get => (string)GetValue(SearchStringProperty); set => SetValue(SearchStringProperty, value); }
        public string SearchColumns { get => (string)GetValue(SearchColumnsProperty); set => SetValue(SearchColumnsProperty, value); }
        public bool SearchPanelAllowFilter { get => (bool)GetValue(SearchPanelAllowFilterProperty); set => SetValue(SearchPanelAllowFilterProperty, value); }
        public bool ShowSearchPanelFindButton { get => (bool)GetValue(ShowSearchPanelFindButtonProperty); set => SetValue(ShowSearchPanelFindButtonProperty, value); }
        public Control SearchControl { get => (Control)GetValue(SearchControlProperty); set => SetValue(SearchControlProperty, value); }
        public bool ShowTotalSummary { get => (bool)GetValue(ShowTotalSummaryProperty); set => SetValue(ShowTotalSummaryProperty, value); }
        public bool ShowFixedTotalSummary { get => (bool)GetValue(ShowFixedTotalSummaryProperty); set => SetValue(ShowFixedTotalSummaryProperty, value); }
        public bool ShowColumnHeaders { get => (bool)GetValue(ShowColumnHeadersProperty); set => SetValue(ShowColumnHeadersProperty, value); }
        public ShowFilterPanelMode ShowFilterPanelMode { get => (ShowFilterPanelMode)GetValue(ShowFilterPanelModeProperty); set => SetValue(ShowFilterPanelModeProperty, value); }
        public bool AllowColumnFiltering { get => (bool)GetValue(AllowColumnFilteringProperty); set => SetValue(AllowColumnFilteringProperty, value); }
        public bool AllowColumnMRUFilterList { get => (bool)GetValue(AllowColumnMRUFilterListProperty); set => SetValue(AllowColumnMRUFilterListProperty, value); }
        public bool AllowFilterEditor { get => (bool)GetValue(AllowFilterEditorProperty); set => SetValue(AllowFilterEditorProperty, value); }
        public bool AllowConditionalFormattingMenu { get => (bool)GetValue(AllowConditionalFormattingMenuProperty); set => SetValue(AllowConditionalFormattingMenuProperty, value); }
        public bool AllowScrollAnimation { get => (bool)GetValue(AllowScrollAnimationProperty); set => SetValue(AllowScrollAnimationProperty, value); }
        public EditorShowMode EditorShowMode { get => (EditorShowMode)GetValue(EditorShowModeProperty); set => SetValue(EditorShowModeProperty, value); }
        public EditorButtonShowMode EditorButtonShowMode { get => (EditorButtonShowMode)GetValue(EditorButtonShowModeProperty); set => SetValue(EditorButtonShowModeProperty, value); }
        public bool EnableImmediatePosting { get => (bool)GetValue(EnableImmediatePostingProperty); set => SetValue(EnableImmediatePostingProperty, value); }
        public bool FadeSelectionOnLostFocus { get => (bool)GetValue(FadeSelectionOnLostFocusProperty); set => SetValue(FadeSelectionOnLostFocusProperty, value); }
        public ClipboardPasteMode ClipboardPasteMode { get => (ClipboardPasteMode)GetValue(ClipboardPasteModeProperty); set => SetValue(ClipboardPasteModeProperty, value); }
        public Style CellStyle { get => (Style)GetValue(CellStyleProperty); set => SetValue(CellStyleProperty, value); }
        public GridColumn FocusedColumn { get => (GridColumn)GetValue(FocusedColumnProperty); set => SetValue(FocusedColumnProperty, value); }
        /// <summary>Bar items added to the row cell context menu.</summary>
        public ObservableCollection<object> RowCellMenuCustomizations => (ObservableCollection<object>)GetValue(RowCellMenuCustomizationsProperty);
        public bool UseAllFieldVisibilityControls { get => (bool)GetValue(UseAllFieldVisibilityControlsProperty); set => SetValue(UseAllFieldVisibilityControlsProperty, value); }
        public bool ShowIndicatorLoadingFailed { get => (bool)GetValue(ShowIndicatorLoadingFailedProperty); set => SetValue(ShowIndicatorLoadingFailedProperty, value); }
        public bool FasterDetailMenu { get => (bool)GetValue(FasterDetailMenuProperty); set => SetValue(FasterDetailMenuProperty, value); }
        public bool ShowAfterGrouping { get => (bool)GetValue(ShowAfterGroupingProperty); set => SetValue(ShowAfterGroupingProperty, value); }
        public string SearchButtonVisibility { get => (string)GetValue(SearchButtonVisibilityProperty); set => SetValue(SearchButtonVisibilityProperty, value); }
        public string SearchButtonPosition { get => (string)GetValue(SearchButtonPositionProperty); set => SetValue(SearchButtonPositionProperty, value); }

        public event CellValueChangedEventHandler CellValueChanged { add => AddHandler(CellValueChangedEvent, value); remove => RemoveHandler(CellValueChangedEvent, value); }
        public event CellValueChangedEventHandler CellValueChanging { add => AddHandler(CellValueChangingEvent, value); remove => RemoveHandler(CellValueChangingEvent, value); }
        public event ShowingEditorEventHandler ShowingEditor { add => AddHandler(ShowingEditorEvent, value); remove => RemoveHandler(ShowingEditorEvent, value); }
        public event EditorEventHandler ShownEditor { add => AddHandler(ShownEditorEvent, value); remove => RemoveHandler(ShownEditorEvent, value); }
        public event InitNewRowEventHandler InitNewRow { add => AddHandler(InitNewRowEvent, value); remove => RemoveHandler(InitNewRowEvent, value); }
        public event GridRowValidationEventHandler ValidateRow { add => AddHandler(ValidateRowEvent, value); remove => RemoveHandler(ValidateRowEvent, value); }
        public event GridCellValidationEventHandler ValidateCell { add => AddHandler(ValidateCellEvent, value); remove => RemoveHandler(ValidateCellEvent, value); }
        public event InvalidRowExceptionEventHandler InvalidRowException { add => AddHandler(InvalidRowExceptionEvent, value); remove => RemoveHandler(InvalidRowExceptionEvent, value); }
        public event RowEditStartingEventHandler RowEditStarting { add => AddHandler(RowEditStartingEvent, value); remove => RemoveHandler(RowEditStartingEvent, value); }
        public event RowEditStartedEventHandler RowEditStarted { add => AddHandler(RowEditStartedEvent, value); remove => RemoveHandler(RowEditStartedEvent, value); }
        public event RowEditFinishedEventHandler RowEditFinished { add => AddHandler(RowEditFinishedEvent, value); remove => RemoveHandler(RowEditFinishedEvent, value); }
        public event RowDoubleClickEventHandler RowDoubleClick { add => AddHandler(RowDoubleClickEvent, value); remove => RemoveHandler(RowDoubleClickEvent, value); }
        public event FocusedRowHandleChangedEventHandler FocusedRowHandleChanged { add => AddHandler(FocusedRowHandleChangedEvent, value); remove => RemoveHandler(FocusedRowHandleChangedEvent, value); }
        public event CurrentItemChangedEventHandler CurrentItemChanged { add => AddHandler(CurrentItemChangedEvent, value); remove => RemoveHandler(CurrentItemChangedEvent, value); }
        public event GridMenuEventHandler ShowGridMenu { add => AddHandler(ShowGridMenuEvent, value); remove => RemoveHandler(ShowGridMenuEvent, value); }

        /// <summary>The grid the view belongs to.</summary>
        public GridControl Grid => dataControl;
        public bool IsEditing => editingRow != null;
        /// <summary>The editor of the cell being edited (null when no cell is in edit).</summary>
        public object ActiveEditor => presenter?.ActiveEditor;
        /// <summary>The presenter of the scrolled rows (the inner DataGrid's).</summary>
        public ScrollContentPresenter ScrollContentPresenter => presenter?.FindScrollContentPresenter();
        /// <summary>The selected rows (the grid's selection).</summary>
        public IList SelectedRows => dataControl?.SelectedItems;

        /// <summary>Re-reads the rows from the data source.</summary>
        public System.Threading.Tasks.Task RefreshDataSourceAsync()
        {
            dataControl?.RefreshData();
            return System.Threading.Tasks.Task.CompletedTask;
        }
        public IList<GridColumn> VisibleColumns => dataControl == null ? new List<GridColumn>() : dataControl.Columns.Where(c => c.Visible).OrderBy(c => c.ActualVisibleIndex).ToList();

        internal void SetDataControl(GridControl control)
        {
            dataControl = control;
            presenter?.Attach(control);
        }

        // ---- focus: kept in step with the grid's current item ---------------------------------------------
        internal void SyncFocusedRowHandle()
        {
            if (dataControl == null || syncingFocus) return;
            syncingFocus = true;
            try
            {
                object current = dataControl.CurrentItem;
                FocusedRowHandle = editingNewRow && current != null && ReferenceEquals(current, editingRow) ? DataControlBase.NewItemRowHandle : dataControl.FindRow(current);
                FocusedRow = current;
            }
            finally { syncingFocus = false; }
        }

        private void OnFocusedRowHandleChanged(int oldHandle, int newHandle)
        {
            if (dataControl != null && !syncingFocus)
            {
                syncingFocus = true;
                try
                {
                    object row = newHandle == DataControlBase.NewItemRowHandle ? editingRow : dataControl.GetRow(newHandle);
                    FocusedRow = row;
                    if (newHandle != DataControlBase.NewItemRowHandle) dataControl.CurrentItem = row;
                }
                finally { syncingFocus = false; }
            }
            RaiseEvent(new FocusedRowHandleChangedEventArgs(this, newHandle) { RoutedEvent = FocusedRowHandleChangedEvent });
        }

        private void OnFocusedRowChanged(object row)
        {
            if (dataControl == null || syncingFocus) return;
            dataControl.CurrentItem = row;
        }

        internal void RaiseCurrentItemChanged(object oldItem, object newItem)
            => RaiseEvent(new CurrentItemChangedEventArgs(this, oldItem, newItem) { RoutedEvent = CurrentItemChangedEvent });

        public void MoveFirstRow() => MoveTo(0);
        /// <summary>
        /// MoveNextRow and MovePrevRow are internal in this stub, unlike DevExpress, where they are
        /// public methods of the view. Code outside this assembly can't call them here.
        /// </summary>
        internal void MoveNextRow() => MoveTo(FocusedRowHandle < 0 ? 0 : FocusedRowHandle + 1);
        internal void MovePrevRow() => MoveTo(FocusedRowHandle - 1);
        public void MoveNextCell() => MoveCell(1);
        public void MovePrevCell() => MoveCell(-1);

        private void MoveTo(int handle)
        {
            if (dataControl != null && dataControl.IsValidRowHandle(handle)) FocusedRowHandle = handle;
        }

        private void MoveCell(int step)
        {
            IList<GridColumn> cols = VisibleColumns.Where(c => c.TabStop && c.AllowFocus).ToList();
            if (cols.Count == 0) return;
            int index = cols.IndexOf(FocusedColumn) + step;
            if (index >= cols.Count) { index = 0; MoveNextRow(); }
            else if (index < 0) { index = cols.Count - 1; MovePrevRow(); }
            FocusedColumn = cols[index];
            if (dataControl != null) dataControl.CurrentColumn = cols[index];
        }

        public void ScrollIntoView(int rowHandle) => ScrollIntoView(dataControl?.GetRow(rowHandle));
        public void ScrollIntoView(object row) { if (row != null) presenter?.ScrollIntoView(row); }

        // ---- editing --------------------------------------------------------------------------------------
        /// <summary>Starts editing the focused cell; ShowingEditor (or RowEditStarting) may cancel it.</summary>
        internal bool ShowEditor()
        {
            GridColumn column = FocusedColumn ?? dataControl?.CurrentColumn;
            if (dataControl == null || !CanEditColumn(column)) return false;
            int handle = FocusedRowHandle;
            var showing = new ShowingEditorEventArgs(this, handle, column) { RoutedEvent = ShowingEditorEvent };
            RaiseEvent(showing);
            if (showing.Cancel) return false;
            if (!BeginRowEdit(handle)) return false;
            RaiseEvent(new EditorEventArgs(this, handle, column) { RoutedEvent = ShownEditorEvent });
            return true;
        }

        /// <summary>Whether a column's cells can be edited: the column's AllowEditing when set, else the view's,
        /// and never a ReadOnly column.</summary>
        internal bool CanEditColumn(GridColumn column)
        {
            if (column == null) return AllowEditing;
            if (column.ReadOnly || column.AllowEditing == DevExpress.Utils.DefaultBoolean.False) return false;
            return column.AllowEditing == DevExpress.Utils.DefaultBoolean.True || AllowEditing;
        }

        /// <summary>The inner grid added a row from its new item row: it is edited as the new item row
        /// (NewItemRowHandle) and InitNewRow lets the program fill it.</summary>
        internal void InitNewItemRow(object row)
        {
            editingRow = row;
            editingNewRow = true;
            RaiseEvent(new InitNewRowEventArgs(this, DataControlBase.NewItemRowHandle) { RoutedEvent = InitNewRowEvent });
        }
        /// <summary>
        /// Does nothing in this stub, unlike DevExpress, whose PostEditor posts the value in the
        /// active editor to the data source. In this file a cell value reaches the row only through
        /// SetCellValueByEditor, which writes it once ValidateCell passes.
        /// </summary>
        public void PostEditor() { }

        private bool BeginRowEdit(int handle)
        {
            if (editingRow != null) return true;
            object row = handle == DataControlBase.NewItemRowHandle ? editingRow : dataControl?.GetRow(handle);
            if (row == null) return false;
            var starting = new RowEditStartingEventArgs(this, handle, row) { RoutedEvent = RowEditStartingEvent };
            RaiseEvent(starting);
            if (starting.Cancel) return false;
            editingRow = row;
            (row as IEditableObject)?.BeginEdit();
            RaiseEvent(new RowEditStartedEventArgs(this, handle, row) { RoutedEvent = RowEditStartedEvent });
            return true;
        }

        /// <summary>Sets a cell as an editor would: CellValueChanging, ValidateCell, then CellValueChanged.
        /// False when ValidateCell marked the value invalid (the value is not written).</summary>
        internal bool SetCellValueByEditor(int rowHandle, GridColumn column, object value) => SetCellValueByEditor(rowHandle, column, value, out _);

        internal bool SetCellValueByEditor(int rowHandle, GridColumn column, object value, out object errorContent)
        {
            errorContent = null;
            if (dataControl == null || column == null) return false;
            BeginRowEdit(rowHandle);
            object row = rowHandle == DataControlBase.NewItemRowHandle ? editingRow : dataControl.GetRow(rowHandle);
            object oldValue = DataControlBase.ReadField(row, column.FieldName);
            RaiseEvent(new CellValueChangedEventArgs(this, rowHandle, column, value, oldValue) { RoutedEvent = CellValueChangingEvent });
            var validation = new GridCellValidationEventArgs(this, value, row, rowHandle, column) { RoutedEvent = ValidateCellEvent };
            RaiseEvent(validation);
            if (!validation.IsValid) { errorContent = validation.ErrorContent; return false; }
            DataControlBase.WriteField(row, column.FieldName, validation.Value);
            RaiseEvent(new CellValueChangedEventArgs(this, rowHandle, column, validation.Value, oldValue) { RoutedEvent = CellValueChangedEvent });
            return true;
        }

        /// <summary>Adds a new row to the rows (IBindingList / IList) and raises AddingNewRow and InitNewRow.</summary>
        public virtual void AddNewRow()
        {
            if (dataControl == null || !CommitEditing()) return;
            object source = dataControl.ItemsSource is IListSource ls ? ls.GetList() : dataControl.ItemsSource;
            object row = OnAddingNewRow();
            if (row == null && source is IBindingList bindingList && bindingList.AllowNew) row = bindingList.AddNew();
            else if (source is IList list && !list.IsFixedSize && !list.IsReadOnly)
            {
                if (row == null)
                {
                    Type itemType = source.GetType().GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))?.GetGenericArguments()[0];
                    if (itemType != null && itemType.GetConstructor(Type.EmptyTypes) != null) row = Activator.CreateInstance(itemType);
                }
                if (row != null) list.Add(row);
            }
            if (row == null) return;
            if (!(source is INotifyPropertyChanged) && !(source is System.Collections.Specialized.INotifyCollectionChanged)) dataControl.RefreshData();
            int handle = dataControl.FindRow(row);
            editingRow = null;
            editingNewRow = true;
            dataControl.CurrentItem = row;
            RaiseEvent(new InitNewRowEventArgs(this, handle) { RoutedEvent = InitNewRowEvent });
            BeginRowEdit(handle);
        }

        internal virtual object OnAddingNewRow() => null;

        /// <summary>The error of the row refused by the last CommitEditing, to display (InvalidRowException's DisplayError).</summary>
        internal string RowError { get; private set; }

        /// <summary>Ends editing the focused row: ValidateRow (InvalidRowException when invalid), then RowEditFinished.</summary>
        internal bool CommitEditing() => CommitEditing(false);
        internal bool CommitEditing(bool force)
        {
            if (editingRow == null) return true;
            object row = editingRow;
            int handle = HandleOf(row);
            var validation = new GridRowValidationEventArgs(this, row, handle) { RoutedEvent = ValidateRowEvent };
            RaiseEvent(validation);
            if (!validation.IsValid)
            {
                var invalid = new InvalidRowExceptionEventArgs(this, handle, row, new Exception(validation.ErrorContent?.ToString())) { RoutedEvent = InvalidRowExceptionEvent };
                RaiseEvent(invalid);
                if (invalid.ExceptionMode != ExceptionMode.Ignore && !force)
                {
                    RowError = invalid.ExceptionMode == ExceptionMode.DisplayError ? invalid.Exception?.Message : null;
                    return false;
                }
            }
            (row as IEditableObject)?.EndEdit();
            editingRow = null;
            editingNewRow = false;
            RaiseEvent(new RowEditFinishedEventArgs(this, handle, row) { RoutedEvent = RowEditFinishedEvent });
            return true;
        }

        public void CancelRowEdit()
        {
            if (editingRow == null) return;
            object row = editingRow;
            (row as IEditableObject)?.CancelEdit();
            int handle = HandleOf(row);
            editingRow = null;
            editingNewRow = false;
            RaiseEvent(new RowEditFinishedEventArgs(this, handle, row) { RoutedEvent = RowEditFinishedEvent });
        }
        public void CancelRowChanges() => CancelRowEdit();

        /// <summary>Removes the row from the rows.</summary>
        public void DeleteRow(int rowHandle)
        {
            object row = dataControl?.GetRow(rowHandle);
            if (row == null) return;
            object source = dataControl.ItemsSource is IListSource ls ? ls.GetList() : dataControl.ItemsSource;
            if (row is System.Data.DataRowView drv) drv.Delete();
            else if (source is IList list && !list.IsFixedSize && !list.IsReadOnly) list.Remove(row);
            if (!(source is System.Collections.Specialized.INotifyCollectionChanged)) dataControl.RefreshData();
        }

        /// <summary>A double click on the grid: RowDoubleClick for the row under the mouse (or the focused row).</summary>
        internal void OnGridMouseDoubleClick(MouseButtonEventArgs e)
        {
            int handle = GetRowHandleByTreeElement(e.OriginalSource as DependencyObject);
            if (handle == DataControlBase.InvalidRowHandle) handle = FocusedRowHandle;
            if (dataControl != null && handle != DataControlBase.InvalidRowHandle)
                RaiseEvent(new RowDoubleClickEventArgs(this, handle, e.ChangedButton) { RoutedEvent = RowDoubleClickEvent });
        }

        // ---- printing and export (plain stand-ins) -----------------------------------------------------------
        public void Print() { }
    }

    /// <summary>Base of the grid views (table, card).</summary>
    public abstract class GridViewBase : DataViewBase
    {
        public static readonly DependencyProperty ShowGroupPanelProperty = DependencyProperty.Register(nameof(ShowGroupPanel), typeof(bool), typeof(GridViewBase), new PropertyMetadata(true));
        public static readonly DependencyProperty AllowGroupingProperty = DependencyProperty.Register(nameof(AllowGrouping), typeof(bool), typeof(GridViewBase), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowGroupedColumnsProperty = DependencyProperty.Register(nameof(ShowGroupedColumns), typeof(bool), typeof(GridViewBase), new PropertyMetadata(false));
        public static readonly DependencyProperty AllowMergedGroupingProperty = DependencyProperty.Register(nameof(AllowMergedGrouping), typeof(bool), typeof(GridViewBase), new PropertyMetadata(false));
        public static readonly DependencyProperty AllowCascadeUpdateProperty = DependencyProperty.Register(nameof(AllowCascadeUpdate), typeof(bool), typeof(GridViewBase), new PropertyMetadata(false));
        public static readonly DependencyProperty NewItemRowPositionProperty = DependencyProperty.Register(nameof(NewItemRowPosition), typeof(NewItemRowPosition), typeof(GridViewBase), new PropertyMetadata(NewItemRowPosition.None));

        public bool ShowGroupPanel { get => (bool)GetValue(ShowGroupPanelProperty); set => SetValue(ShowGroupPanelProperty, value); }
        public bool AllowGrouping { get => (bool)GetValue(AllowGroupingProperty); set => SetValue(AllowGroupingProperty, value); }
        public bool ShowGroupedColumns { get => (bool)GetValue(ShowGroupedColumnsProperty); set => SetValue(ShowGroupedColumnsProperty, value); }
        public bool AllowMergedGrouping { get => (bool)GetValue(AllowMergedGroupingProperty); set => SetValue(AllowMergedGroupingProperty, value); }
        public bool AllowCascadeUpdate { get => (bool)GetValue(AllowCascadeUpdateProperty); set => SetValue(AllowCascadeUpdateProperty, value); }
        public NewItemRowPosition NewItemRowPosition { get => (NewItemRowPosition)GetValue(NewItemRowPositionProperty); set => SetValue(NewItemRowPositionProperty, value); }

        /// <summary>Raised when a row is added; a handler may supply the new object.</summary>
        public event AddingNewEventHandler AddingNewRow;

        internal override object OnAddingNewRow()
        {
            var args = new AddingNewEventArgs();
            AddingNewRow?.Invoke(this, args);
            return args.NewObject;
        }
    }

    /// <summary>The table view of a grid.</summary>
    public partial class TableView : GridViewBase
    {
        public static readonly DependencyProperty AutoWidthProperty = DependencyProperty.Register(nameof(AutoWidth), typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public static readonly DependencyProperty AutoColumnWidthProperty = DependencyProperty.Register(nameof(AutoColumnWidth), typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowAutoFilterRowProperty = DependencyProperty.Register(nameof(ShowAutoFilterRow), typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public static readonly DependencyProperty ShowIndicatorProperty = DependencyProperty.Register(nameof(ShowIndicator), typeof(bool), typeof(TableView), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowHorizontalLinesProperty = DependencyProperty.Register(nameof(ShowHorizontalLines), typeof(bool), typeof(TableView), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowVerticalLinesProperty = DependencyProperty.Register(nameof(ShowVerticalLines), typeof(bool), typeof(TableView), new PropertyMetadata(true));
        public static readonly DependencyProperty ShowCheckBoxSelectorColumnProperty = DependencyProperty.Register(nameof(ShowCheckBoxSelectorColumn), typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public static readonly DependencyProperty UseEvenRowBackgroundProperty = DependencyProperty.Register(nameof(UseEvenRowBackground), typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public static readonly DependencyProperty BestFitModeProperty = DependencyProperty.Register(nameof(BestFitMode), typeof(BestFitMode), typeof(TableView), new PropertyMetadata(BestFitMode.Default));
        public static readonly DependencyProperty BestFitAreaProperty = DependencyProperty.Register(nameof(BestFitArea), typeof(BestFitArea), typeof(TableView), new PropertyMetadata(BestFitArea.All));
        public static readonly DependencyProperty AllowBestFitProperty = DependencyProperty.Register(nameof(AllowBestFit), typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public static readonly DependencyProperty UseLightweightTemplatesProperty = DependencyProperty.Register(nameof(UseLightweightTemplates), typeof(UseLightweightTemplates), typeof(TableView), new PropertyMetadata(UseLightweightTemplates.All));
        public static readonly DependencyProperty FixedLineWidthProperty = DependencyProperty.Register(nameof(FixedLineWidth), typeof(double), typeof(TableView), new PropertyMetadata(2d));
        public static readonly DependencyProperty VerticalScrollbarVisibilityProperty = DependencyProperty.Register(nameof(VerticalScrollbarVisibility), typeof(ScrollBarVisibility), typeof(TableView), new PropertyMetadata(ScrollBarVisibility.Auto));
        public static readonly DependencyProperty HorizontalScrollbarVisibilityProperty = DependencyProperty.Register(nameof(HorizontalScrollbarVisibility), typeof(ScrollBarVisibility), typeof(TableView), new PropertyMetadata(ScrollBarVisibility.Auto));
        public static readonly DependencyProperty AllowPerPixelScrollingProperty = DependencyProperty.Register(nameof(AllowPerPixelScrolling), typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public static readonly DependencyProperty PrintAutoWidthProperty = DependencyProperty.Register(nameof(PrintAutoWidth), typeof(bool), typeof(TableView), new PropertyMetadata(true));
        public static readonly DependencyProperty GroupTextContentMarginProperty = DependencyProperty.Register(nameof(GroupTextContentMargin), typeof(Thickness), typeof(TableView), new PropertyMetadata(new Thickness()));
        public static readonly DependencyProperty GroupShowColumnHeadersProperty = DependencyProperty.Register(nameof(GroupShowColumnHeaders), typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public static readonly DependencyProperty RowStyleProperty = DependencyProperty.Register(nameof(RowStyle), typeof(Style), typeof(TableView), new PropertyMetadata(null));
        public static readonly DependencyProperty GroupRowStyleProperty = DependencyProperty.Register(nameof(GroupRowStyle), typeof(Style), typeof(TableView), new PropertyMetadata(null));
        public static readonly DependencyProperty RowDetailsVisibilityModeProperty = DependencyProperty.Register(nameof(RowDetailsVisibilityMode), typeof(DataGridRowDetailsVisibilityMode), typeof(TableView), new PropertyMetadata(DataGridRowDetailsVisibilityMode.Collapsed));
        public static readonly DependencyProperty VerticalDetailScrollBarMaxHeightProperty = DependencyProperty.Register(nameof(VerticalDetailScrollBarMaxHeight), typeof(double), typeof(TableView), new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty DetailHeightProperty = DependencyProperty.Register(nameof(DetailHeight), typeof(double), typeof(TableView), new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty AutoScrollOnSortingProperty = DependencyProperty.Register(nameof(AutoScrollOnSorting), typeof(bool), typeof(TableView), new PropertyMetadata(true));
        public static readonly DependencyProperty EnableSelectedRowAppearanceProperty = DependencyProperty.Register(nameof(EnableSelectedRowAppearance), typeof(bool), typeof(TableView), new PropertyMetadata(true));
        public static readonly DependencyProperty AllowDragDropProperty = DependencyProperty.Register(nameof(AllowDragDrop), typeof(bool), typeof(TableView), new PropertyMetadata(false));
        public static readonly DependencyProperty AllowResizingProperty = DependencyProperty.Register(nameof(AllowResizing), typeof(bool), typeof(TableView), new PropertyMetadata(true));
        public static readonly DependencyProperty FormatConditionsProperty = DependencyProperty.Register(nameof(FormatConditions), typeof(FormatConditionCollection), typeof(TableView), new PropertyMetadata(null));

        public static readonly RoutedEvent CustomCellAppearanceEvent = EventManager.RegisterRoutedEvent(nameof(CustomCellAppearance), RoutingStrategy.Direct, typeof(CustomCellAppearanceEventHandler), typeof(TableView));
        public static readonly RoutedEvent CustomRowAppearanceEvent = EventManager.RegisterRoutedEvent(nameof(CustomRowAppearance), RoutingStrategy.Direct, typeof(CustomRowAppearanceEventHandler), typeof(TableView));
        public static readonly RoutedEvent RowMouseOverEvent = EventManager.RegisterRoutedEvent(nameof(RowMouseOver), RoutingStrategy.Direct, typeof(MouseButtonEventHandler), typeof(TableView));

        public TableView()
        {
            SetCurrentValue(FormatConditionsProperty, new FormatConditionCollection());
        }

        public bool AutoWidth { get => (bool)GetValue(AutoWidthProperty); set => SetValue(AutoWidthProperty, value); }
        public bool AutoColumnWidth { get => (bool)GetValue(AutoColumnWidthProperty); set => SetValue(AutoColumnWidthProperty, value); }
        public bool ShowAutoFilterRow { get => (bool)GetValue(ShowAutoFilterRowProperty); set => SetValue(ShowAutoFilterRowProperty, value); }
        public bool ShowIndicator { get => (bool)GetValue(ShowIndicatorProperty); set => SetValue(ShowIndicatorProperty, value); }
        public bool ShowHorizontalLines { get => (bool)GetValue(ShowHorizontalLinesProperty); set => SetValue(ShowHorizontalLinesProperty, value); }
        public bool ShowVerticalLines { get => (bool)GetValue(ShowVerticalLinesProperty); set => SetValue(ShowVerticalLinesProperty, value); }
        public bool ShowCheckBoxSelectorColumn { get => (bool)GetValue(ShowCheckBoxSelectorColumnProperty); set => SetValue(ShowCheckBoxSelectorColumnProperty, value); }
        public bool UseEvenRowBackground { get => (bool)GetValue(UseEvenRowBackgroundProperty); set => SetValue(UseEvenRowBackgroundProperty, value); }
        public BestFitMode BestFitMode { get => (BestFitMode)GetValue(BestFitModeProperty); set => SetValue(BestFitModeProperty, value); }
        public BestFitArea BestFitArea { get => (BestFitArea)GetValue(BestFitAreaProperty); set => SetValue(BestFitAreaProperty, value); }
        public bool AllowBestFit { get => (bool)GetValue(AllowBestFitProperty); set => SetValue(AllowBestFitProperty, value); }
        public UseLightweightTemplates UseLightweightTemplates { get => (UseLightweightTemplates)GetValue(UseLightweightTemplatesProperty); set => SetValue(UseLightweightTemplatesProperty, value); }
        public double FixedLineWidth { get => (double)GetValue(FixedLineWidthProperty); set => SetValue(FixedLineWidthProperty, value); }
        public ScrollBarVisibility VerticalScrollbarVisibility { get => (ScrollBarVisibility)GetValue(VerticalScrollbarVisibilityProperty); set => SetValue(VerticalScrollbarVisibilityProperty, value); }
        public ScrollBarVisibility HorizontalScrollbarVisibility { get => (ScrollBarVisibility)GetValue(HorizontalScrollbarVisibilityProperty); set => SetValue(HorizontalScrollbarVisibilityProperty, value); }
        public bool AllowPerPixelScrolling { get => (bool)GetValue(AllowPerPixelScrollingProperty); set => SetValue(AllowPerPixelScrollingProperty, value); }
        public bool PrintAutoWidth { get => (bool)GetValue(PrintAutoWidthProperty); set => SetValue(PrintAutoWidthProperty, value); }
        public Thickness GroupTextContentMargin { get => (Thickness)GetValue(GroupTextContentMarginProperty); set => SetValue(GroupTextContentMarginProperty, value); }
        public bool GroupShowColumnHeaders { get => (bool)GetValue(GroupShowColumnHeadersProperty); set => SetValue(GroupShowColumnHeadersProperty, value); }
        public Style RowStyle { get => (Style)GetValue(RowStyleProperty); set => SetValue(RowStyleProperty, value); }
        public Style GroupRowStyle { get => (Style)GetValue(GroupRowStyleProperty); set => SetValue(GroupRowStyleProperty, value); }
        public DataGridRowDetailsVisibilityMode RowDetailsVisibilityMode { get => (DataGridRowDetailsVisibilityMode)GetValue(RowDetailsVisibilityModeProperty); set => SetValue(RowDetailsVisibilityModeProperty, value); }
        public double VerticalDetailScrollBarMaxHeight { get => (double)GetValue(VerticalDetailScrollBarMaxHeightProperty); set => SetValue(VerticalDetailScrollBarMaxHeightProperty, value); }
        public double DetailHeight { get => (double)GetValue(DetailHeightProperty); set => SetValue(DetailHeightProperty, value); }
        public bool AutoScrollOnSorting { get => (bool)GetValue(AutoScrollOnSortingProperty); set => SetValue(AutoScrollOnSortingProperty, value); }
        public bool EnableSelectedRowAppearance { get => (bool)GetValue(EnableSelectedRowAppearanceProperty); set => SetValue(EnableSelectedRowAppearanceProperty, value); }
        public bool AllowDragDrop { get => (bool)GetValue(AllowDragDropProperty); set => SetValue(AllowDragDropProperty, value); }
        public bool AllowResizing { get => (bool)GetValue(AllowResizingProperty); set => SetValue(AllowResizingProperty, value); }
        public FormatConditionCollection FormatConditions => (FormatConditionCollection)GetValue(FormatConditionsProperty);

        public event CustomCellAppearanceEventHandler CustomCellAppearance { add => AddHandler(CustomCellAppearanceEvent, value); remove => RemoveHandler(CustomCellAppearanceEvent, value); }
        public event CustomRowAppearanceEventHandler CustomRowAppearance { add => AddHandler(CustomRowAppearanceEvent, value); remove => RemoveHandler(CustomRowAppearanceEvent, value); }
        public event MouseButtonEventHandler RowMouseOver { add => AddHandler(RowMouseOverEvent, value); remove => RemoveHandler(RowMouseOverEvent, value); }

        /// <summary>The element the inner DataGrid shows for a cell (null when the row is not drawn).</summary>
        public FrameworkElement GetCellElementByRowHandleAndColumn(int rowHandle, ColumnBase column) => Presenter?.GetCellElement(rowHandle, column as GridColumn);
    }

    /// <summary>The card view of a grid.</summary>
    public partial class CardView : GridViewBase { }

    /// <summary>A conditional format of the table view (applied by the renderer; none here).</summary>
    public class FormatCondition : FrameworkContentElement
    {
        public static readonly DependencyProperty FieldNameProperty = DependencyProperty.Register(nameof(FieldName), typeof(string), typeof(FormatCondition), new PropertyMetadata(null));
        public static readonly DependencyProperty ExpressionProperty = DependencyProperty.Register(nameof(Expression), typeof(string), typeof(FormatCondition), new PropertyMetadata(null));
        public static readonly DependencyProperty PredefinedFormatNameProperty = DependencyProperty.Register(nameof(PredefinedFormatName), typeof(string), typeof(FormatCondition), new PropertyMetadata(null));
        public static readonly DependencyProperty Value1Property = DependencyProperty.Register(nameof(Value1), typeof(object), typeof(FormatCondition), new PropertyMetadata(null));
        public static readonly DependencyProperty ApplyToRowProperty = DependencyProperty.Register(nameof(ApplyToRow), typeof(bool), typeof(FormatCondition), new PropertyMetadata(false));
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register(nameof(Background), typeof(Brush), typeof(FormatCondition), new PropertyMetadata(null));
        public static readonly DependencyProperty ForegroundProperty = DependencyProperty.Register(nameof(Foreground), typeof(Brush), typeof(FormatCondition), new PropertyMetadata(null));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register(nameof(FontWeight), typeof(FontWeight), typeof(FormatCondition), new PropertyMetadata(FontWeights.Normal));

        public string FieldName { get => (string)GetValue(FieldNameProperty); set => SetValue(FieldNameProperty, value); }
        public string Expression { get => (string)GetValue(ExpressionProperty); set => SetValue(ExpressionProperty, value); }
        public string PredefinedFormatName { get => (string)GetValue(PredefinedFormatNameProperty); set => SetValue(PredefinedFormatNameProperty, value); }
        public object Value1 { get => GetValue(Value1Property); set => SetValue(Value1Property, value); }
        public bool ApplyToRow { get => (bool)GetValue(ApplyToRowProperty); set => SetValue(ApplyToRowProperty, value); }
        public Brush Background { get => (Brush)GetValue(BackgroundProperty); set => SetValue(BackgroundProperty, value); }
        public Brush Foreground { get => (Brush)GetValue(ForegroundProperty); set => SetValue(ForegroundProperty, value); }
        public FontWeight FontWeight { get => (FontWeight)GetValue(FontWeightProperty); set => SetValue(FontWeightProperty, value); }
    }

    public class FormatConditionCollection : ObservableCollection<FormatCondition> { }
}
