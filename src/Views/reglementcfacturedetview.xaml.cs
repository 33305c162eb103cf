/*
 * Code-behind for a detail user control. Its constructor loads the XAML and shows any load error
 * in a message box instead of letting it propagate.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public partial class reglementcfacturedetView : UserControl
    {
        public reglementcfacturedetView()
        {
            try
            {
                InitializeComponent();
                
            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }


    }
}
