// Stand-in for DevExpress WPF Grid (not served by any registry here): the event arguments and handler
// delegates of the grid, its views and columns.
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.XtraEditors.DXErrorProvider;

namespace DevExpress.Xpf.Grid
{
    /// <summary>
    /// Handler delegates and event-argument types are plain value holders here; most pass the
    /// sender as the routed Source with no routed event attached, and several fill in data
    /// themselves. RowEventArgs, when given no row object, fetches it by handle from the grid of a
    /// DataViewBase source or from a DataControlBase source. The editor arguments read the cell's
    /// current value the same way through DataControlBase.ReadField. GridCellValidationEventArgs
    /// keeps the new value in Value and the pre-edit value in CellValue, and its Row hides the base
    /// Row, which returns Value, with the row object passed in.
    /// </summary>
    public delegate void CurrentItemChangedEventHandler(object sender, CurrentItemChangedEventArgs e);
    public delegate void SelectedItemChangedEventHandler(object sender, SelectedItemChangedEventArgs e);
    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);
    public delegate void ItemsSourceChangedEventHandler(object sender, ItemsSourceChangedEventArgs e);
    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);
    public delegate void RowEventHandler(object sender, RowEventArgs e);
    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
    public delegate void ShowingEditorEventHandler(object sender, ShowingEditorEventArgs e);
    public delegate void EditorEventHandler(object sender, EditorEventArgs e);
    public delegate void InitNewRowEventHandler(object sender, InitNewRowEventArgs e);
    public delegate void GridRowValidationEventHandler(object sender, GridRowValidationEventArgs e);
    public delegate void GridCellValidationEventHandler(object sender, GridCellValidationEventArgs e);
    public delegate void InvalidRowExceptionEventHandler(object sender, InvalidRowExceptionEventArgs e);
    public delegate void RowEditStartingEventHandler(object sender, RowEditStartingEventArgs e);
    public delegate void RowEditStartedEventHandler(object sender, RowEditStartedEventArgs e);
    public delegate void RowEditFinishedEventHandler(object sender, RowEditFinishedEventArgs e);
    public delegate void RowDoubleClickEventHandler(object sender, RowDoubleClickEventArgs e);
    public delegate void FocusedRowHandleChangedEventHandler(object sender, FocusedRowHandleChangedEventArgs e);
    public delegate void CustomCellAppearanceEventHandler(object sender, CustomCellAppearanceEventArgs e);
    public delegate void CustomRowAppearanceEventHandler(object sender, CustomRowAppearanceEventArgs e);
    public delegate void GridMenuEventHandler(object sender, GridMenuEventArgs e);

    public enum ExceptionMode { DisplayError, NoAction, Ignore }

    public class CurrentItemChangedEventArgs : RoutedEventArgs
    {
        public CurrentItemChangedEventArgs(object source, object oldItem, object newItem) : base(null, source) { OldItem = oldItem; NewItem = newItem; }
        public object OldItem { get; }
        public object NewItem { get; }
    }

    public class SelectedItemChangedEventArgs : CurrentItemChangedEventArgs
    {
        public SelectedItemChangedEventArgs(object source, object oldItem, object newItem) : base(source, oldItem, newItem) { }
    }

    public class GridSelectionChangedEventArgs : RoutedEventArgs
    {
        public GridSelectionChangedEventArgs(object source, CollectionChangeAction action) : base(null, source) { Action = action; }
        public CollectionChangeAction Action { get; }
    }

    public class ItemsSourceChangedEventArgs : RoutedEventArgs
    {
        public ItemsSourceChangedEventArgs(object source, object newItemsSource) : base(null, source) { NewItemsSource = newItemsSource; }
        public object NewItemsSource { get; }
    }

    /// <summary>Arguments about a row of a view.</summary>
    public class RowEventArgs : RoutedEventArgs
    {
        public RowEventArgs(object source, int rowHandle) : this(source, rowHandle, null) { }
        public RowEventArgs(object source, int rowHandle, object row) : base(null, source)
        {
            RowHandle = rowHandle;
            Row = row ?? (source as DataViewBase)?.Grid?.GetRow(rowHandle) ?? (source as DataControlBase)?.GetRow(rowHandle);
        }
        public int RowHandle { get; }
        public object Row { get; }
    }

    public class InitNewRowEventArgs : RowEventArgs
    {
        public InitNewRowEventArgs(object source, int rowHandle) : base(source, rowHandle) { }
    }

    public class RowEditStartingEventArgs : RowEventArgs
    {
        public RowEditStartingEventArgs(object source, int rowHandle, object row) : base(source, rowHandle, row) { }
        public bool Cancel { get; set; }
    }

    public class RowEditStartedEventArgs : RowEventArgs
    {
        public RowEditStartedEventArgs(object source, int rowHandle, object row) : base(source, rowHandle, row) { }
    }

    public class RowEditFinishedEventArgs : RowEventArgs
    {
        public RowEditFinishedEventArgs(object source, int rowHandle, object row) : base(source, rowHandle, row) { }
    }

    public class FocusedRowHandleChangedEventArgs : RoutedEventArgs
    {
        public FocusedRowHandleChangedEventArgs(object source, int rowHandle) : base(null, source) { RowHandle = rowHandle; }
        public int RowHandle { get; }
        public RowData RowData => new RowData(RowHandle, (Source as DataViewBase)?.Grid?.GetRow(RowHandle));
    }

    /// <summary>A displayed row (handle and data object).</summary>
    public class RowData
    {
        public RowData(int rowHandle, object row) { RowHandle = new RowHandle(rowHandle); Row = row; }
        public IndicatorState IndicatorState => RowHandle.Value == DataControlBase.NewItemRowHandle ? IndicatorState.NewItemRow : IndicatorState.None;
        public RowHandle RowHandle { get; }
        public object Row { get; }
        public object DataContext => Row;
    }

    public class RowHandle
    {
        public RowHandle(int value) { Value = value; }
        public int Value { get; }
    }

    /// <summary>Arguments about a cell of a view.</summary>
    public class CellValueEventArgs : RowEventArgs
    {
        public CellValueEventArgs(object source, int rowHandle, GridColumn column, object value) : base(source, rowHandle) { Column = column; Value = value; }
        public GridColumn Column { get; }
        public object Value { get; set; }
        public string FieldName => Column?.FieldName;
    }

    public class CellValueChangedEventArgs : CellValueEventArgs
    {
        public CellValueChangedEventArgs(object source, int rowHandle, GridColumn column, object value, object oldValue) : base(source, rowHandle, column, value) { OldValue = oldValue; }
        public object OldValue { get; }
        public GridCell Cell => new GridCell(RowHandle, Column);
        /// <summary>The view that raised the change.</summary>
        public new DataViewBase Source => base.Source as DataViewBase;
    }

    public class GridCell
    {
        public GridCell(int rowHandle, GridColumn column) { RowHandle = rowHandle; Column = column; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
    }

    public class EditorEventArgs : CellValueEventArgs
    {
        public EditorEventArgs(object source, int rowHandle, GridColumn column) : base(source, rowHandle, column, DataControlBase.ReadField((source as DataViewBase)?.Grid?.GetRow(rowHandle), column?.FieldName)) { }
    }

    public class ShowingEditorEventArgs : CellValueEventArgs
    {
        public ShowingEditorEventArgs(object source, int rowHandle, GridColumn column) : base(source, rowHandle, column, DataControlBase.ReadField((source as DataViewBase)?.Grid?.GetRow(rowHandle), column?.FieldName)) { }
        public bool Cancel { get; set; }
    }

    /// <summary>Validation arguments: set IsValid = false and ErrorContent to refuse the value.</summary>
    public class GridRowValidationEventArgs : RoutedEventArgs
    {
        public GridRowValidationEventArgs(object source, object value, int rowHandle) : base(null, source) { Value = value; RowHandle = rowHandle; }
        public object Value { get; set; }
        public int RowHandle { get; }
        public object Row => Value;
        public bool IsValid { get; set; } = true;
        public object ErrorContent { get; set; }
        public ErrorType ErrorType { get; set; } = ErrorType.Default;
        public System.Globalization.CultureInfo Culture => System.Globalization.CultureInfo.CurrentCulture;
    }

    public class GridCellValidationEventArgs : GridRowValidationEventArgs
    {
        public GridCellValidationEventArgs(object source, object value, object row, int rowHandle, GridColumn column) : base(source, value, rowHandle)
        {
            RowObject = row; Column = column; CellValue = DataControlBase.ReadField(row, column?.FieldName);
        }
        private object RowObject { get; }
        public new object Row => RowObject;
        public GridColumn Column { get; }
        /// <summary>The value the cell holds before the edit.</summary>
        public object CellValue { get; }
    }

    public class InvalidRowExceptionEventArgs : RowEventArgs
    {
        public InvalidRowExceptionEventArgs(object source, int rowHandle, object row, Exception exception) : base(source, rowHandle, row) { Exception = exception; }
        public Exception Exception { get; }
        public ExceptionMode ExceptionMode { get; set; } = ExceptionMode.DisplayError;
    }

    public class RowDoubleClickEventArgs : RoutedEventArgs
    {
        public RowDoubleClickEventArgs(object source, int rowHandle, MouseButton changedButton) : base(null, source) { HitInfo = new TableViewHitInfo(rowHandle); ChangedButton = changedButton; }
        public GridViewHitInfoBase HitInfo { get; }
        public MouseButton ChangedButton { get; }
    }

    public class CustomColumnDisplayTextEventArgs : RoutedEventArgs
    {
        public CustomColumnDisplayTextEventArgs(GridColumn column, int rowHandle, object value, string displayText)
        {
            Column = column; RowHandle = rowHandle; Value = value; DisplayText = displayText;
        }
        public GridColumn Column { get; }
        public int RowHandle { get; }
        public object Value { get; }
        public string DisplayText { get; set; }
    }

    /// <summary>Appearance arguments: a handler sets Result for the requested Property.</summary>
    public class CustomRowAppearanceEventArgs : CustomAppearanceEventArgs
    {
        public CustomRowAppearanceEventArgs(object source, int rowHandle, object row, DependencyProperty property, object originalValue) : base(source, property, originalValue)
        {
            RowHandle = rowHandle; Row = row;
        }
        public int RowHandle { get; }
        public object Row { get; }
    }

    public class CustomCellAppearanceEventArgs : CustomRowAppearanceEventArgs
    {
        public CustomCellAppearanceEventArgs(object source, int rowHandle, object row, GridColumn column, DependencyProperty property, object originalValue) : base(source, rowHandle, row, property, originalValue) { Column = column; }
        public GridColumn Column { get; }
    }

    public class GridMenuEventArgs : RoutedEventArgs
    {
        public GridMenuEventArgs(object source) : base(null, source) { }
    }

    public class GridColumnDataEventArgs : EventArgs
    {
        public GridColumnDataEventArgs(GridColumn column, object value) { Column = column; Value = value; }
        public GridColumn Column { get; }
        public object Value { get; set; }
    }
}
