/*
 * Value converter that negates a decimal binding value; converting back throws.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace Galvalia
{
    public class RetourConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            decimal retvalue;
            retvalue = new decimal();

            try
            {
                if (value != null)
                {
                    // Only a boxed decimal unboxes here. Null, or a value of another type whose
                    // cast throws, yields 0.
                    retvalue = -(decimal)value;
                }



            }
            catch (Exception ex) { }


            return retvalue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        { throw new InvalidOperationException("The method or operation is not implemented."); }
        public override object ProvideValue(IServiceProvider serviceProvider) { return this; }


    }
}
