// Stand-in for DevExpress WPF core (not served by any registry here): an SVG image element that keeps the path of
// its picture; SVG is not rendered here.
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Core
{
    public class SvgImageControl : Control
    {
        public static readonly DependencyProperty ResourcePathProperty = DependencyProperty.Register(nameof(ResourcePath), typeof(string), typeof(SvgImageControl), new FrameworkPropertyMetadata(null));
        public string ResourcePath { get => (string)GetValue(ResourcePathProperty); set => SetValue(ResourcePathProperty, value); }
    }
}
