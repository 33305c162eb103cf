/*
 * Code-behind for the prospect grid control: it loads the XAML layout and, from the export button,
 * hands the grid to mydbinit.exportgridtoxls. Load errors are shown in a message box, while export
 * errors go on to the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour prospectcollectionview.xaml
    /// </summary>
    public partial class prospectCollectionView : UserControl
    {


        public prospectCollectionView()
        {
            // If loading the XAML fails, the message is shown and the control is still returned to
            // its creator, possibly only partly built.
            try
            {
                this.InitializeComponent();

            }
            catch (Exception ex) { DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message); }
        }

        private void gridControl_CustomColumnDisplayText(object sender, DevExpress.Xpf.Grid.CustomColumnDisplayTextEventArgs e)
        {

        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The grid control itself goes to the helper, along with the "prospect" label.
                mydbinit.exportgridtoxls(this.gridControl, "prospect");
            }
            catch (Exception)
            {

                // A bare throw keeps the original stack trace as the exception leaves the click
                // handler.
                throw;
            }

        }


    }
}
