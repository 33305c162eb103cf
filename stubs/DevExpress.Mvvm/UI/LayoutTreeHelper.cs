// Stand-in for the DevExpress MVVM library (DevExpress.Mvvm; not served by any registry here):
// LayoutTreeHelper.GetVisualChildren, all visual descendants of an element (depth first), also
// callable as an extension (element.GetVisualChildren()).
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace DevExpress.Mvvm.UI {
    public static class LayoutTreeHelper {
        public static IEnumerable<DependencyObject> GetVisualChildren(this DependencyObject parent) {
            if(parent == null)
                yield break;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for(int i = 0; i < count; i++) {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                yield return child;
                foreach(DependencyObject descendant in GetVisualChildren(child))
                    yield return descendant;
            }
        }
    }
}
