/*
 * Holds a field name and a visibility flag, both freely settable.
 */
namespace Galvalia.ViewModels
{
    public class GridColumnDescriptor
    {
        public string FieldName { get; set; }
        public bool IsVisible { get; set; }
    }
}
