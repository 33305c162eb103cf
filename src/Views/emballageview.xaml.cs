/*
 * Code-behind for a user control that only loads its XAML, showing any load failure in a standard
 * WPF message box instead of letting it propagate.
 */
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour emballageview.xaml
    /// </summary>
    public partial class emballageView : UserControl
    {
        public emballageView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
