/*
 * Maps a bool to Visibility the opposite way from the standard converter: true collapses the
 * element and false shows it. Input that is not a bool, such as null or an unset value, leaves the
 * element Visible. ProvideValue returns the instance, so the converter can be used inline in XAML.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Galvalia.Common
{
    public class BoolToVisibilityInvers : MarkupExtension, IValueConverter
    {
        #region Members
        #endregion
        #region Methods
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BooleanToVisibilityConverter converter = new BooleanToVisibilityConverter();
            // Visible is the fallback, so only an actual true hides the element. Collapsed, unlike
            // Hidden, also gives up the element's layout space.
            object result = Visibility.Visible;
            try
            {
                 if (value is bool)
                {
                    if ( (bool) value == true )
                    {
                        result = Visibility.Collapsed;
                    }
                    else 
                    {
                        result = Visibility.Visible;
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
            // Write-back always throws, so two-way bindings through this converter fail when they
            // push a value back.
            throw new InvalidOperationException("The method or operation is not implemented.");
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
        #endregion
    }
}
