/*
 * Value converter that returns the logical negation of a bool binding value. ProvideValue returns
 * the instance itself, so it can be written directly as a markup extension in XAML. Converting
 * back throws.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Controls;

namespace Galvalia
{
    public class BoolInvers : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Any value that is not a bool, null included, yields true.
            object myresturn = true;

            try
            {
                if (value is bool)
                {

                    if ((bool)value == true)
                        myresturn = false;


                    else
                        myresturn = true;


                }
            }
            catch (Exception ex) { }


            return myresturn;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        { throw new InvalidOperationException("The method or operation is not implemented."); }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }


    }
}
