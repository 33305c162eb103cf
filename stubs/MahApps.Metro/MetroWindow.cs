// Stand-in for MahApps.Metro (not served by any registry here): the main window's base class and the
// visual-tree helper the program calls. MetroWindow is a plain WPF Window (no chrome, no theming);
// TreeHelper.FindChild walks the visual tree for real.
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]
[assembly: XmlnsPrefix("http://metro.mahapps.com/winfx/xaml/controls", "mah")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }

    public static class TreeHelper
    {
        /// <summary>
        /// The first descendant of type T below parent (depth first) whose Name is childName, or the
        /// first of type T at all when childName is null or empty; null when there is none.
        /// </summary>
        public static T FindChild<T>(this DependencyObject parent, string childName) where T : DependencyObject
        {
            if (parent == null) return null;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T typed)
                {
                    if (string.IsNullOrEmpty(childName)) return typed;
                    if (child is FrameworkElement fe && fe.Name == childName) return typed;
                }
                var found = FindChild<T>(child, childName);
                if (found != null) return found;
            }
            return null;
        }
    }
}
