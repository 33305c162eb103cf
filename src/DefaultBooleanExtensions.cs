using DevExpress.Utils;

namespace Galvalia
{
    /// <summary>
    /// Reads a three-state DefaultBoolean setting as a plain bool. Default means the column
    /// follows its view, which allows editing, so only an explicit False gives false.
    /// </summary>
    public static class DefaultBooleanExtensions
    {
        public static bool Value(this DefaultBoolean value)
        {
            return value != DefaultBoolean.False;
        }
    }
}
