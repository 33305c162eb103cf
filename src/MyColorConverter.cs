/*
 * Turns a row object into the background brush named by its colour code, taking the code from
 * couleur, ccommande, creglement or freglement, or from a dictionary's "couleurcode" entry. A code
 * of "0", an empty code where checked, or any failure gives null, meaning no brush.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Galvalia
{
    public class MyColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // Summary rows get no brush.
                if (value == null || value is Syncfusion.Data.SummaryRecordEntry) { return null; }
                if (value is Model.couleur)
                {
                    string cellula = (value as Model.couleur).couleurcode;
                    if (cellula != "0")
                    {
                        // BrushConverter accepts names such as "Red" or hex such as "#FF0000"; an
                        // unparsable code throws, and the catch returns null.
                        return (SolidColorBrush)new BrushConverter().ConvertFrom(cellula);
                    }
                        return null;
                }
                else if (value is Model.ccommande)
                {
                    // A null etatcommande throws here, and the catch also turns that into null.
                    string cellula = (value as Model.ccommande).etatcommande.couleurcode;
                    if (!string.IsNullOrEmpty(cellula) && cellula != "0")
                    {
                        return (SolidColorBrush)new BrushConverter().ConvertFrom(cellula);
                    }
                        return null;
                }
                else if (value is Model.creglement)
                {
                    string cellula = (value as Model.creglement).statusreglement.couleur;
                    if (!string.IsNullOrEmpty(cellula) && cellula  != "0")
                    {
                        return (SolidColorBrush)new BrushConverter().ConvertFrom(cellula);
                    }
                        return null;
                }
                else if (value is Model.freglement)
                {
                    string cellula = (value as Model.freglement).statusreglement.couleur;
                    if (!string.IsNullOrEmpty(cellula) && cellula != "0")
                    {
                        return (SolidColorBrush)new BrushConverter().ConvertFrom(cellula);
                    }
                    return null;
                }


                // Dictionary fallback: a missing "couleurcode" key throws KeyNotFoundException,
                // which gives null.
                if (!(value is System.Collections.Generic.IDictionary<string, Object>))
                { return null; }
                string cellul = (value as System.Collections.Generic.IDictionary<string, Object>)["couleurcode"].ToString();
                if (cellul != "0")
                {
                    return (SolidColorBrush)new BrushConverter().ConvertFrom(cellul);
                }
            }
            catch (Exception)
            {

                return null;
            }
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
