using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;

namespace Galvalia
{
    /// <summary>
    /// The value of one field of a dynamic grid row: values[0] is the row (an ExpandoObject of the
    /// variants grid), values[1] the field's name (the cell's column mapping name). Used by
    /// App.xaml's MyCellTemplate, which the variants grid gives each size column; null when either
    /// is missing.
    /// </summary>
    public class RowFieldConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Length > 1 && values[0] is IDictionary<string, object> row && values[1] is string name && row.TryGetValue(name, out object value))
                return value;
            return null;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
