/*
 * Hosts a tab control where navigating from a grid cell, or clicking a button whose Tag holds a
 * product id, asks journalproductionViewModel to show that product's detail. Id and Title are
 * plain properties and State always reports the Syncfusion Document dock state. Errors are shown
 * in a DevExpress message box.
 */
using Dapper;
using DevExpress.Xpf.Core;
using Galvalia.ViewModels;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Windows;
using System.Windows.Controls;
using TextBox = System.Windows.Controls.TextBox;

namespace Galvalia.Views
{
    public partial class journalproductionView : UserControl
    {
        public journalproductionView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }

        }
        public string Id { get; set; }

        public string Title { get; set; }
        public   Syncfusion.Windows.Tools.Controls.DockState State
        {
            get { return Syncfusion.Windows.Tools.Controls.DockState.Document; }
        }

        private void sfgrid_CurrentCellRequestNavigate(object sender, CurrentCellRequestNavigateEventArgs e)
        {
            try
            {
                // RowData must be a journalproduit and DataContext a journalproductionViewModel;
                // otherwise the cast or the null context throws and the message is shown.
                var context = this.DataContext as journalproductionViewModel;
                // The view model reads a product id, so the row's produitid is passed.
                context.AfficherDetailProduit(((Galvalia.Model.journalproduit)e.RowData).produitid);
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }
        
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Controls.Button bt = (System.Windows.Controls.Button)sender;
                if (bt.Tag == null) return;
                
                // Tag must box a long, so an int Tag fails this unboxing cast. The second tab is
                // selected before the detail loads, so it stays selected even if the view-model
                // call fails.
                long id = (long) bt.Tag;
                var viewModel = this.DataContext as journalproductionViewModel;
                tabControl.SelectedIndex = 1;
                viewModel.AfficherDetailProduit(id);
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }
    }
}
