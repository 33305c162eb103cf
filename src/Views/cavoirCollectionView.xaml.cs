using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using System;

using System.Windows;
using System.Windows.Controls;


namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for cavoirCollectionView.xaml
    /// </summary>
    public partial class cavoirCollectionView : UserControl
    {
        

        /// <summary>
        /// A failed InitializeComponent is shown to the user, then the control is kept without its
        /// content.
        /// </summary>
        public cavoirCollectionView()
        {
            try
            {
                this.InitializeComponent();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return;
            }
        }

        public string Title { get; set; }
        
        /// <summary>
        /// Clears the grid's source and drops the field so the grid stops holding the bound rows
        /// after unload; both are restored when the grid is loaded again.
        /// </summary>
        private void gridControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Util.RestoreOnNextLoad(sender as GridControl, g => gridControl = g);
                (sender as GridControl).ItemsSource = null;
                gridControl = null;
            }
            catch (Exception ex)
            {

            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.mypopup1.IsDropDownOpen = false;
        }

        /// <summary>
        /// Applies the conditional-format value as the cell's final look and marks it handled so
        /// the default appearance does not override it.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            e.Result = e.ConditionalValue;
            e.Handled = true;
        }
    }
}
