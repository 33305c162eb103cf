/*
 * Inverts a boolean for XAML bindings: a bool value comes back negated, and anything that is not a
 * bool, including null, yields false. ProvideValue returns the instance itself, so the class can
 * be written inline as a markup extension without declaring a resource. It can also be used
 * through a Converter resource.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;

namespace Galvalia.Common
{
    public class BoolToBoolInvers : MarkupExtension, IValueConverter
    {
        #region Members
        #endregion
        #region Methods

 

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BooleanToVisibilityConverter converter = new BooleanToVisibilityConverter();
            // This is the fallback for null or non-bool input, so such values map to false rather
            // than to true.
            bool result = false;
            try
            {
                if (value is bool)
                {
                    if ((bool)value == true)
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
            // Write-back always throws, so bindings using this converter must stay one-way.
            throw new InvalidOperationException("The method or operation is not implemented.");
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
        #endregion
    }
}
