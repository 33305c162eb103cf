using System;
using System.Windows;
using System.Windows.Controls;
using System.Printing;
using Galvalia.ViewModels;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour reglementcticketdetview.xaml
    /// </summary>
    public partial class reglementcticketdetView : UserControl
    {
        //method to initialize the form
        public reglementcticketdetView()
        {
            // A failure while loading the XAML is shown to the user instead of ending the
            // application.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }

        }


    }
}
