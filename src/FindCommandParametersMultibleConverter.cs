/*
 * Packs the values of a WPF multi-binding into one object that a command gets as its parameter,
 * keeping only the first two values and dropping any others; conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Galvalia
{
    /// <summary>
    /// Bundles the values of a multi-binding, in order, into one command parameter: the first value
    /// becomes parametre1, the second parametre2.
    /// </summary>
    public class FindCommandParametersMultibleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // A null array gives a null parameter, not an empty bundle.
            if (values == null)
            {
                return null;
            }
            FindCommandParametersMultible command_parameters = new FindCommandParametersMultible();
            // With a single value only parametre1 is set, and parametre2 stays null.
            if (values.Length > 0) command_parameters.parametre1 = values[0];
            if (values.Length > 1) command_parameters.parametre2 = values[1];
            return command_parameters;
        }

        public class FindCommandParametersMultible
        {
            public object parametre1 { get; set; }
            public object parametre2 { get; set; }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
