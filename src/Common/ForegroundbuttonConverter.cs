/*
 * Holds two unrelated conversions. The one-argument Convert picks Brushes.Blue for a famille or
 * sousfamille whose Isselected is true, and Brushes.Black otherwise. The IValueConverter Convert,
 * which XAML bindings call, turns a Color or color text into a SolidColorBrush just as
 * ColorToBrushConverter does. A binding through this converter therefore never reads Isselected;
 * only direct calls to the one-argument overload do.
 */
using Galvalia.Model;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;

namespace Galvalia.Common
{
    public class ForegroundbuttonConverter : MarkupExtension, IValueConverter
    {
        public object  Convert(object value)
        {
            Brush result = null;
            try
            {
                    // famille is tested before sousfamille. Any other type, or null, leaves result
                    // null, so the caller gets no brush.
                    if (value is famille)
                    {
                         // Brushes.Blue and Brushes.Black return shared frozen brushes, so no
                         // brush is allocated per call.
                         if ((value as famille).Isselected) { result = Brushes.Blue; } else { result = Brushes.Black; }
                    }
                    else if (value is sousfamille)
                    {
                       if ((value as sousfamille).Isselected) { result = Brushes.Blue; } else { result = Brushes.Black; }
                    }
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
            if (value is Color) { result = new SolidColorBrush((Color)value); }
             else { result = (SolidColorBrush) new BrushConverter().ConvertFrom(value); }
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
