/*
 * Window whose image editor myimage feeds the Myimage byte array. Both close buttons only close
 * the window, and the grid handlers do nothing.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Printing;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Editors;
using Syncfusion.UI.Xaml.Grid;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour scanretenueview.xaml
    /// </summary>
    public partial class scanretenueView : Window
    {
        /// <summary>
        /// Holds the bytes last taken from the myimage editor; null when the editor is missing or
        /// its value is not a byte array.
        /// </summary>
        public virtual byte[] Myimage { get; set; }
        public scanretenueView()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception ex)
            {
                // A failure while loading the XAML is shown in a message box rather than stopping
                // the caller.
                DXMessageBox.Show(ex.Message);
            }
        }





        private void ProdprintGrid2_QueryUnboundColumnValue(object sender, GridUnboundColumnEventsArgs e)
        {

        }

        private void ProdprintGrid2_SelectionChanging(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangingEventArgs e)
        {

        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void GridCheckBoxSelectorColumn_Changed(object sender, EventArgs e)
        {

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void myimage_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                // Checks the editor control itself, not its value; an empty editor goes through
                // the else branch.
                if (myimage==null)
                {
                    Myimage = null;
                }
                else
                    Myimage = this.myimage.EditValue as byte[];

            }
            catch (Exception ex)
            {
                
            }
        }
    }
}
