/*
 * Formats a bound value with the ConverterParameter as a composite format string. It falls back to
 * the raw value when there is no parameter or when formatting fails.
 */
using System;
using System.Windows;
using System.Windows.Data;


namespace Galvalia.Common
{
    public class CustomConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                if (parameter != null)
                {
                    // For example, parameter "Qty {0}" with value 5 gives "Qty 5". A malformed
                    // format string throws FormatException, which is caught so the raw value is
                    // returned.
                    return string.Format(parameter.ToString(), value);
                }

            }
            catch { }
            return value;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
