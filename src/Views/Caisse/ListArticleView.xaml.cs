/*
 * Code-behind for a product list control that draws its paged data from the articlelistViewModel
 * set as its DataContext. The constructor loads the XAML and subscribes OnLoaded. A failure in
 * either step is shown in a DXMessageBox instead of being thrown, so the control is still created.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

using DevExpress.Xpf.Grid;
using Galvalia.ViewModels;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Controls.DataPager;
using Galvalia.Model;
using System.Collections.ObjectModel;

namespace Galvalia.Views.Caisse
{
    /// <summary>
    /// Interaction logic for ListArticleView.xaml
    /// </summary>
    public partial class ListArticleView : UserControl
    {
        private ObservableCollection<produit> source;

        public ListArticleView()
        {
            try
            {
                InitializeComponent();
                var k = DataContext;
                Loaded += OnLoaded;
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {

        }

        private void dataPager_OnDemandLoading(object sender, OnDemandLoadingEventArgs args)
        {


            var viewModel= this.DataContext;
            // The source field holds a reference to the view model's LookupProduits collection.
            // This handler has no try block, so a DataContext that is not an articlelistViewModel
            // makes the cast yield null and the member access throw.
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

        private void PART_Clear_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
