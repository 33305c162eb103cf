/*
 * Code-behind for the gamme1View user control; the constructor loads the paired XAML and ignores
 * any exception thrown while doing so.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace LorraFen.Views
{
    /// <summary>
    /// Logique d'interaction pour gamme1View.xaml
    /// </summary>
    public partial class gamme1View : UserControl
    {
        public gamme1View()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {   
            }
        }
    }
}
