/*
 * Code-behind for a product grid with nested detail grids. The constructor expands the details
 * views, wires the detail grid's selection and double-tap events, and sets focus on the search box
 * once the control has loaded. Selection and double-tap are passed on to the articlelistViewModel
 * taken from DataContext, so that view model must be the DataContext before the user interacts.
 * Errors in those handlers are shown in a DXMessageBox. Expanding a product whose myproduit2s
 * collection is null is cancelled, so only products that have that collection open a details view.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

using DevExpress.Xpf.Grid;
using Galvalia.ViewModels;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Controls.DataPager;
using Galvalia.Model;
using System.Collections.ObjectModel;
using System.Windows.Controls;

namespace Galvalia.Views.Caisse
{
    /// <summary>
    /// Interaction logic for ListArticleAvecGroupView.xaml
    /// </summary>
    public partial class ListArticleAvecGroupView : UserControl
    {
        private ObservableCollection<produit> source;

        public ListArticleAvecGroupView()
        {
            try
            {
                InitializeComponent();
                // This call has to come after InitializeComponent, because prodprintGrid exists
                // only once the XAML has been loaded.
                prodprintGrid.ExpandAllDetailsView(0);
                // The selection handler reads e.OriginalSender to reach the DetailsViewDataGrid
                // that raised the event, rather than using sender.
                FirstDetailsViewGrid.SelectionChanged += FirstDetailsViewGrid_SelectionChanged;
                FirstDetailsViewGrid.CellDoubleTapped += FirstDetailsViewGrid_CellDoubleTapped;

                // Focus is set in Loaded rather than here, because the search box cannot take
                // keyboard focus before the control is in the visual tree.
                Loaded += OnLoaded;
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }
        private void FirstDetailsViewGrid_CellDoubleTapped(object sender, GridCellDoubleTappedEventArgs e)
        {
            try
            {
                (this.DataContext as articlelistViewModel).FirstDetailsViewGrid_CellDoubleTapped(e);
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }
        private void FirstDetailsViewGrid_SelectionChanged(object sender, Syncfusion.UI.Xaml.Grid.GridSelectionChangedEventArgs e)
        {
            try
            {
                // The cast uses as, so a sender of another type passes null on to
                // DataGrid_SelectionChanged1.
                DetailsViewDataGrid detailsViewDataGrid = e.OriginalSender as DetailsViewDataGrid;
                (this.DataContext as articlelistViewModel).DataGrid_SelectionChanged1(detailsViewDataGrid);
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }
        private void Mygriddeclinaisons_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                searchControl2.Focus();
            }
            catch (Exception ex) { }

        }

        private void prodprintGrid_DetailsViewExpanding(object sender, GridDetailsViewExpandingEventArgs e)
        {
            try
            {
                // A null myproduit2s cancels the expansion. If the record is not a produit,
                // dereferencing the null cast result throws. That exception is dropped and
                // e.Cancel stays false, so the expansion goes ahead.
                if ((e.Record as produit).myproduit2s == null)
                {
                    e.Cancel = true;
                }
            }
            catch (Exception ex) { }
        }

        private void dataPager_OnDemandLoading(object sender, OnDemandLoadingEventArgs args)
        {


            var viewModel= this.DataContext;
            // The source field keeps a reference to the view model's LookupProduits collection
            // itself, not a copy, so later changes through the view model are visible through
            // source.
            source = (this.DataContext as articlelistViewModel).LookupProduits;
        }

        private void ScrollContentPresenter_Scroll(object sender, System.Windows.Controls.Primitives.ScrollEventArgs e)
        {

        }

        private void buttonUP_Click(object sender, RoutedEventArgs e)
        {

        }

        private void buttondown_Click(object sender, RoutedEventArgs e)
        {

        }

        private void griddynamique_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void prodprintGrid_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void mygriddeclinaisons_CurrentCellBeginEdit(object sender, CurrentCellBeginEditEventArgs e)
        {

        }

        private void prodprintGrid_DetailsViewLoading(object sender, DetailsViewLoadingAndUnloadingEventArgs e)
        {

        }

        private void prodprintGrid_AutoGeneratingRelations(object sender, AutoGeneratingRelationsArgs e)
        {
        }

        private void griddynamique_AutoGeneratingColumn(object sender, AutoGeneratingColumnArgs e)
        {
        }
    }
}
