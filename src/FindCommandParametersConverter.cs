/*
 * Packs the values of a multi-binding into one FindCommandParameters object so a command can
 * receive them as a single parameter. Each value is routed by its runtime type: string, int, date
 * or long, and values of other types are ignored.
 */
using System;
using System.Globalization;
using System.Windows.Controls;       // for TextBox
using System.Windows.Data;           // for IMultiValueConverter
using System.Windows.Media;          // for Brushes

namespace Galvalia
{
    /// <summary>
    /// This convert multi parameter en un seul parametre qui le contient sous forme d'objet
    /// </summary>
    public class FindCommandParametersConverter : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(
          object[] values, Type targetType,
          object parameter, System.Globalization.CultureInfo culture)
        {
            FindCommandParameters command_parameters = new FindCommandParameters();
            try
            {
                // A null array gives null rather than an empty parameters object.
                if (values == null)
                {
                    return null;
                }
                // Counts only dates: the first date fills Mydate and any later one Mydate2, so
                // [string, date, date] fills Mydate and Mydate2.
                int compteurDate = 0;
                foreach (var f in values)
                {
                    // A later string overwrites an earlier one, and the same applies to ints and
                    // longs.
                    if (f is string)
                    {
                        command_parameters.Mymodel = (string)f;
                    }
                    else if (f is int)
                    {
                        string name = targetType.Name;
                        command_parameters.Myid = (int)f;
                    }
                    else if (f is DateTime?)
                    {
                        if (compteurDate == 0)
                        {
                            command_parameters.Mydate = (DateTime?)f;
                        }
                        else
                        {
                            command_parameters.Mydate2 = (DateTime?)f;
                        }
                        compteurDate = compteurDate + 1;
                    }
                    else if (f is long)
                    {
                        // Boxed int and long are distinct types, so an int fills only Myid and a
                        // long fills only Myidlong.
                        command_parameters.Myidlong = (long)f;
                    }
                }
            }
            catch (Exception) { }
            return command_parameters;
        }

        /// <summary>
        /// Mydate and Mydate2 are nullable, and Myid and Myidlong stay 0 when no matching value
        /// arrives.
        /// </summary>
        public class FindCommandParameters
        {
            public string Mymodel { get; set; }
            public int    Myid    { get; set; }
            public long   Myidlong{ get; set; }
            public DateTime? Mydate { get; set; }
            public DateTime? Mydate2 { get; set; }
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
          object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
