/*
 * Parses color text such as "#FF336699" or "Red" into a Color for binding, and converts back with
 * ToString. Neither direction catches errors.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Galvalia.Common
{
    public class HexStringToColorConverter : MarkupExtension, IValueConverter
    {
        public HexStringToColorConverter()
        {
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-string value throws InvalidCastException on the cast, and unparsable text
            // makes ConvertFromString throw; both propagate to the binding.
            return ColorConverter.ConvertFromString((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value throws NullReferenceException here.
            return value.ToString();
        }
    }
}
