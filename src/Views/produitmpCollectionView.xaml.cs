/*
 * Hosts a grid of product records whose data context is a collection view model created when the
 * control is built, and reports construction failures in a message box instead of throwing. When
 * the grid unloads, its rows are detached. The two print buttons ask the view model to print with
 * different mode strings. The export button copies the visible columns' field names and headers
 * into an export window, together with a reference to the live grid.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour produitmpCollectionView.xaml
    /// </summary>
    public partial class produitmpCollectionView : UserControl, System.IDisposable
    {
        public produitmpCollectionView()
        {
            try
            {
                this.InitializeComponent();
                // If InitializeComponent or Create throws, DataContext stays unset, and the print
                // handlers below then find no view model and return without acting.
                DataContext = ViewModels.produitmpCollectionViewModel.Create(null, 1);
            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        public void Dispose()
        {
        }

        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                var view = sender as DevExpress.Xpf.Grid.GridControl;
                if (view != null)
                {
                    // Clearing ItemsSource on unload detaches the grid from its rows, and both come
                    // back on the next Loaded. The field is cleared only when the sender really is
                    // a GridControl.
                    Util.RestoreOnNextLoad(view, g => gridControl = g);
                    view.ItemsSource = null;
                    gridControl = null;
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The handler returns quietly when DataContext is not this view model type, for
                // example after a failed construction, and any exception raised by Print is
                // swallowed.
                ViewModels.produitmpCollectionViewModel context = DataContext as ViewModels.produitmpCollectionViewModel;
                if (context == null)
                    return;
                context.Print("0");
            }
            catch (System.Exception)
            {
            }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModels.produitmpCollectionViewModel context = DataContext as ViewModels.produitmpCollectionViewModel;
                if (context == null)
                    return;
                // This works like the first print button but passes "1"; what the string selects
                // is decided inside Print.
                context.Print("1");
            }
            catch (System.Exception)
            {
            }
        }

        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                exportinfo doc = new exportinfo("produit");
                // The field is read at click time, and the unload handler sets it to null, so the
                // export window can receive null if the grid has not been loaded again.
                var mygridcontrol = gridControl;
                var cols = TableView.VisibleColumns;
                System.Collections.Generic.List<exportdata> mylist = new System.Collections.Generic.List<exportdata>();
                // Builds one entry per visible column, in VisibleColumns order; a column with no
                // header gets a null libelle.
                mylist.AddRange(
                    from DevExpress.Xpf.Grid.GridColumn col in cols
                    select new exportdata()
                    {
                        colonne = col.FieldName,
                        libelle = col.Header?.ToString()
                    });

                doc.gridControl2.ItemsSource = mylist;

                doc.gridcontrolfinal = mygridcontrol;
                doc.Show();
            }
            catch (System.Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
    }

}
