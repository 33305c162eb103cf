/*
 * Turns a Color, or anything BrushConverter accepts such as a color name or a hex string, into a
 * brush for binding. Any failure yields null instead of an exception. The one-argument overloads
 * repeat the IValueConverter pair for calls made directly from code.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Markup;

namespace Galvalia.Common
{

    public class ColorToBrushConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value)
        {
            Brush result = null;
            try
            {
                // A Color is wrapped in a new SolidColorBrush. Other input goes through
                // BrushConverter, and any exception it throws leaves result null.
                if (value is Color) { result = new SolidColorBrush((Color)value); }
                else { result = (Brush)new BrushConverter().ConvertFrom(value); }
            }
            catch (Exception)
            {
        
            }
       
            return result;
        }


        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Brush result = null;
            try
            {
                // Here the converted brush is cast to SolidColorBrush, so input that parses to
                // another brush type throws InvalidCastException. That exception is caught and the
                // method returns null.
                if (value is Color) { result = new SolidColorBrush((Color)value); }
                else { result = (SolidColorBrush)new BrushConverter().ConvertFrom(value); }
            }
            catch (Exception)
            {
            }
            return result;
        }

        public object ConvertBack(object value)
        {
            throw new InvalidOperationException("The method or operation is not implemented.");
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new InvalidOperationException("The method or operation is not implemented.");
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
      
    }

  
}
