/*
 * A one-way converter that collapses an element when the bound value is exactly the string
 * "Passager" and shows it for any other value, including null and non-strings. Because it is also
 * a MarkupExtension, it can be used inline in XAML without a resource entry.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Galvalia
{
    public class VisibilityConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Visible is the fallback when the value is not a string.
            object retour = Visibility.Visible;
            try
            {
                if (value is string)
                {
                    // The comparison is ordinal and case-sensitive, so "passager" stays visible.
                    if (((string)value) == "Passager")
                    {
                        retour = Visibility.Collapsed;
                    }
                    else
                    {
                        retour = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex) { }

            return retour;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any two-way binding through this converter throws when the target value is written
            // back.
            throw new InvalidOperationException("The method or operation is not implemented.");
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Returning itself means each inline XAML use creates its own converter instance.
            return this;
        }
    }

   

  
}
