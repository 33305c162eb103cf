/*
 * Turns an int into a bool that is true for values up to 1 and false above: 0 and 1 give true, and
 * 2 gives false. A value that is not a boxed int, such as a long or null, gives false.
 * ProvideValue returns the instance for inline XAML use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Galvalia.Common
{
    public class IntToBoolInvers : MarkupExtension, IValueConverter
    {
        #region Members
        #endregion
        #region Methods
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool result = false;
            try
            {
                // The pattern needs an exact boxed int, so a long 1 or the string "1" fails it and
                // falls through to false.
                if (value is int)
                {
                    // Negative values also fall into the true branch; for example, -3 gives true.
                    if ((int)value > 1)
                    {
                        result = false;
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            catch (Exception)
            {
           }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new InvalidOperationException("The method or operation is not implemented.");
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
        #endregion
    }
}
