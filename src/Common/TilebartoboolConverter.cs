/*
 * Converts a bound value to a boolean that is true only when the value's text is exactly
 * "Classification". Because it is also a markup extension, XAML can use it inline as a converter
 * without declaring a resource.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DevExpress.Mvvm.Native;

namespace Galvalia.Common
{
    public class TilebartoboolConverter : System.Windows.Markup.MarkupExtension, System.Windows.Data.IValueConverter
    {
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var state = true;
            // If value.ToString() throws, the exception is discarded and the initial true is
            // returned.
            try
            {

                // The comparison is exact and case-sensitive: "Classification" gives true, while
                // "classification" or null gives false.
                if (value != null && value.ToString() == "Classification")
                {
                    state = true;
                }
                else
                {
                    state = false;
                }
            }
            catch (Exception)
            {
            }

            return state;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported; converting back always throws.
            throw new InvalidOperationException("The method or operation is not implemented.");
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning the instance itself lets XAML use this object directly as the converter.
            return this;
        }
    }
}
