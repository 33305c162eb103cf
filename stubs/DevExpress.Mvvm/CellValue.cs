// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm; not served by any registry here): the
// value of a grid cell that a grid hands to a view model command (the row, the field name, the value).
namespace DevExpress.Mvvm
{
    public class CellValue
    {
        public CellValue(object row, string property, object value)
        {
            Row = row; Property = property; Value = value;
        }

        public object Row { get; }
        public string Property { get; }
        public object Value { get; }
    }
}
