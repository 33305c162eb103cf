/*
 * A UserControl hosts a grid. Right after the XAML loads, the grid's search is replaced with a
 * SearchHelperExt built around that same grid. Any construction error appears in a message box
 * instead of propagating.
 */
using System;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Controls.Grid;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour journalbalanceView.xaml
    /// </summary>
    public partial class journalbalanceView : UserControl
    {
        public journalbalanceView()
        {
            try
            {
                InitializeComponent();
                prodprintGrid.SearchHelper = new SearchHelperExt(prodprintGrid);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }
}
