/*
 * Turns a grid cell value into a SolidColorBrush built from a colour code string. The code comes
 * from a couleur's couleurcode, from a ccommande's etatcommande.couleurcode, or from the
 * "couleurcode" key of a dictionary row such as the ExpandoObject rows built in
 * tailleCouleurDecliaison. Null values, summary rows, other types, the code "0" and any exception
 * all give null, so no brush is applied. The converter only works one way.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.ComponentModel;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Data;
using Galvalia.Model;

namespace Galvalia.Views
{
    public class MyColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                TypeConverter converter;
                string strcolor;

                // Syncfusion summary rows carry no colour data, so they are treated like null.
                if (!(value == null || value is SummaryRecordEntry))
                {
                    if (value is couleur)
                    {
                        converter = new BrushConverter();
                        strcolor = (value as couleur).couleurcode;
                        // The code "0" means no colour, and null is returned instead of trying to
                        // parse it.
                        if (strcolor != "0")
                        {
                            // BrushConverter parses colour strings such as "#FF0000" or named
                            // colours; an unparsable string throws and ends in the catch below.
                            return (SolidColorBrush)converter.ConvertFrom(strcolor as string) as SolidColorBrush;
                        }
                        else
                            return null;
                    }
                    else if (value is ccommande)
                    {
                        converter = new BrushConverter();
                        strcolor = (value as ccommande).etatcommande.couleurcode;
                        if (strcolor != "0")
                        {
                            return (SolidColorBrush)converter.ConvertFrom(strcolor as string) as SolidColorBrush;
                        }
                        else
                            return null;
                    }
                    else
                    {
                        var row = value as IDictionary<string, object>;
                        if (row != null)
                        {
                            converter = new BrushConverter();
                            // ExpandoObject rows from remplir_declinaisons only get this key when
                            // the colour id was found, so a missing key throws and the catch turns
                            // it into null.
                            strcolor = row["couleurcode"].ToString();
                            if (strcolor != "0")
                            {
                                return (SolidColorBrush)converter.ConvertFrom(strcolor as string) as SolidColorBrush;
                            }
                            else
                                return null;
                        }
                        else
                            return null;
                    }

                }
                else
                    return null;
            }
            catch (Exception ex)
            {
                // Any failure while reading or parsing gives null, so the cell shows no colour.
                return null;
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Brushes are never turned back into codes.
            throw new NotSupportedException();
        }
    }
}
