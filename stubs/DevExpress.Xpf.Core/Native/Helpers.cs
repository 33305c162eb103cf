// Stand-in for DevExpress WPF helpers (not served by any registry here): visual-tree search, value conversion and
// criteria helpers that do their work with plain WPF and LINQ.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Xpf.Core.Native
{
    public static class LayoutHelper
    {
        /// <summary>The first element under root (root included) whose Name is name, searched through the visual tree.</summary>
        public static FrameworkElement FindElementByName(DependencyObject root, string name)
        {
            if (root == null) return null;
            if (root is FrameworkElement fe && fe.Name == name) return fe;
            if (root is FrameworkElement templated && templated.TemplatedParent == null && root is System.Windows.Controls.Control c && c.Template != null)
                c.ApplyTemplate();
            int count = root is Visual || root is System.Windows.Media.Media3D.Visual3D ? VisualTreeHelper.GetChildrenCount(root) : 0;
            for (int i = 0; i < count; i++)
            {
                var found = FindElementByName(VisualTreeHelper.GetChild(root, i), name);
                if (found != null) return found;
            }
            return null;
        }
    }
}

namespace DevExpress.Xpf.Editors.Helpers
{
    public static class ObjectToDecimalConverter
    {
        /// <summary>The value as a decimal (0 when it is empty or not a number).</summary>
        public static decimal TryConvertToDecimal(object value)
        {
            if (value == null || value is DBNull) return 0m;
            if (value is decimal d) return d;
            if (value is string s)
            {
                if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.CurrentCulture, out var r)) return r;
                if (decimal.TryParse(s, NumberStyles.Any, CultureInfo.InvariantCulture, out r)) return r;
                return 0m;
            }
            try { return Convert.ToDecimal(value, CultureInfo.CurrentCulture); }
            catch (Exception) { return 0m; }
        }
    }
}
