// Stand-in for DevExpress WPF Grid tree list (not served by any registry here): the cell change arguments
// the program's view models take from a tree list view.
using System.Windows;

namespace DevExpress.Xpf.Grid.TreeList
{
    public class TreeListCellValueChangedEventArgs : RoutedEventArgs
    {
        public TreeListCellValueChangedEventArgs(object row, ColumnBase column, object value, object oldValue) { Row = row; Column = column; Value = value; OldValue = oldValue; }
        public object Row { get; }
        public ColumnBase Column { get; }
        public object Value { get; }
        public object OldValue { get; }
        public TreeListCell Cell => new TreeListCell(Row, Column?.FieldName);
    }

    /// <summary>A cell of a tree list: the row and the field.</summary>
    public class TreeListCell
    {
        public TreeListCell(object row, string property) { Row = row; Property = property; }
        public object Row { get; }
        public string Property { get; }
    }
}
