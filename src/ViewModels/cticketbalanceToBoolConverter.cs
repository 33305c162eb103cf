/*
 * cticketbalanceToBoolConverter is a one-way WPF converter that turns a bound value into a
 * Visibility. Any cticketbalance instance gives Visible; anything else, including null, gives
 * Hidden, which in WPF keeps the element's layout space rather than collapsing it.
 */
using System;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataAnnotations;
using Syncfusion.Windows.Shared;
using System.Windows.Data;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm;
using System.Windows;
using Galvalia.Model;
using DevExpress.Xpf.Grid;
using System.Globalization;
using System.Windows.Media.Animation;
using DevExpress.Mvvm.Native;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevExpress.Xpf.Editors;
namespace Galvalia.ViewModels
{
    public class cticketbalanceToBoolConverter : IValueConverter
    {


        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Windows.Controls.BooleanToVisibilityConverter objNetVisibility = new System.Windows.Controls.BooleanToVisibilityConverter();
            // Starts as Visible, but both branches below overwrite it before it is returned.
            Object objReturn = Visibility.Visible;
            try
            {
                // A type test, so null or any other type falls to Hidden.
                if (value is cticketbalance)
                    objReturn = Visibility.Visible;
                else
                    objReturn = Visibility.Hidden;


                return objReturn;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Only the source-to-target direction is supported; a two-way binding that writes back
        /// will throw.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
