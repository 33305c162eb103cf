// Stand-in for DevExpress WPF property grid (not served by any registry here): a plain control;
// no property editors are drawn.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.PropertyGrid
{
    public class PropertyGridControl : Control
    {
    }
}
