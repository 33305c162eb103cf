/*
 * Code-behind for a view that only builds its XAML content. If construction fails, the exception
 * message is shown in a message box and the view is still created.
 */
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Windows;
using System.Windows.Controls;


namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour formuleemballagecltView.xaml
    /// </summary>
    public partial class formuleemballagecltView : System.Windows.Controls.UserControl
    {
        public formuleemballagecltView()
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
