// Stand-in for DevExpress WPF (not served by any registry here): types of the core/data/utils namespaces that
// the grid stand-in (DevExpress.Xpf.Grid) needs; written by the grid's helper, not redefined elsewhere.
using System.Runtime.CompilerServices;

// The grid's multi-select look-up style settings override the editors' internal IsMultiSelect.
[assembly: InternalsVisibleTo("DevExpress.Xpf.Grid")]

namespace DevExpress.Utils
{
    public enum DefaultBoolean { True, False, Default }
}

namespace DevExpress.Data
{
    public enum UnboundColumnType { Bound, Decimal, DateTime, String, Boolean, Object }
    public enum SummaryItemType { Sum, Min, Max, Count, Average, Custom, None }
}

namespace DevExpress.Xpf.Core.ConditionalFormatting
{
    /// <summary>Appearance arguments: a handler sets Result for the requested Property.</summary>
    public class CustomAppearanceEventArgs : System.Windows.RoutedEventArgs
    {
        public CustomAppearanceEventArgs(object source, System.Windows.DependencyProperty property, object originalValue) : base(null, source)
        {
            Property = property; Result = originalValue;
        }
        public System.Windows.DependencyProperty Property { get; }
        public object ConditionalValue { get; set; }
        public object Result { get; set; }
    }
}

// Imported by a piece of the program (tree list data namespace) without naming any of its types.
namespace DevExpress.Data.TreeList { internal static class NamespaceMarker { } }
