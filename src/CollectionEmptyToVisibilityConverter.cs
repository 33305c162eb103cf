/*
 * A one-way binding converter that collapses an element when the bound value is null or an empty
 * ICollection and shows it otherwise.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Galvalia
{
    public class CollectionEmptyToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type t, object p, CultureInfo c)
        {
            // A value that is not an ICollection, such as a lazy IEnumerable, also counts as
            // empty.
            var col = value as ICollection;
            return (col == null || col.Count == 0) ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type t, object p, CultureInfo c) =>
            Binding.DoNothing;
    }
}
