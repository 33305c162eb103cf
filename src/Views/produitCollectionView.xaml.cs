/*
 * A WPF product-list control built on a DevExpress grid. The constructor picks a local view model
 * only when no web API address is configured, then sets button visibility and enabled state from
 * configuration and user rights. The print buttons pass a print code to whichever of the two
 * product view model types is the DataContext. The export button collects the visible columns and
 * opens an export window on this grid. Unloading clears the grid's data.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// produitCollectionView.xaml 的交互逻辑
    /// </summary>
    public partial class produitCollectionView : UserControl, IDisposable
    {
        #region Methodes

        public produitCollectionView()
        {
            try
            {
                InitializeComponent();
                // With an empty or null UrlwebApi the local produit0CollectionViewModel is used;
                // otherwise the constructor leaves DataContext unchanged.
                if (string.IsNullOrEmpty(mydbinit.UrlwebApi) == true)
                {
                    DataContext = Galvalia.ViewModels.produit0CollectionViewModel.Create();
                }

                btexportbalance.Visibility = mydbinit.Isbalance ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                // Each right is checked by its own name, and a missing right only disables its
                // button; nothing here re-enables one.
                if (!mydbinit.verifdroitbyname("addproduit"))
                {
                    btnew.IsEnabled = false;
                }

                if (!mydbinit.verifdroitbyname("updateproduit"))
                {
                    btedit.IsEnabled = false;
                }

                if (!mydbinit.verifdroitbyname("deleteproduit"))
                {
                    btdelete.IsEnabled = false;
                }

            }
            catch (Exception ex)
            {
                // Any failure, including in InitializeComponent, skips the remaining setup steps
                // and is shown in a message box instead of escaping the constructor.
                _ = DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }

        #region IDisposable Methodes
        /// <summary>
        /// The body is empty, so calling Dispose has no effect.
        /// </summary>
        public void Dispose()
        {
        }
        #endregion


        #endregion


        #region EventHandlers
        /// <summary>
        /// Exceptions raised while detaching the grid are caught and ignored.
        /// </summary>
        void gridControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Both come back on the next Loaded, so the grid and the export button work when
                // the view is shown again.
                Util.RestoreOnNextLoad((DevExpress.Xpf.Grid.GridControl)sender, g => gridControl = g);
                ((DevExpress.Xpf.Grid.GridControl)sender).ItemsSource = null;
                // The field is cleared only after ItemsSource is set to null on the sender.
                gridControl = null;
            }
            catch (Exception )
            {
            }
        }
        private void btprint1_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The local list (produit0CollectionViewModel) and the web API one both print; any
                // print error is swallowed.
                (DataContext as Galvalia.ViewModels.produit0CollectionViewModel)?.Print("0");
                // If DataContext is neither view model type, nothing prints and no error is shown.
                var dc = DataContext as Galvalia.ViewModels.produitCollectionViewModel;
                if (dc == null)
                {
                    return;
                }
                dc.Print("0");
            }
            catch (Exception )
            {
            }
        }

        /// <summary>
        /// Same flow as btprint1_Click, with print code "1".
        /// </summary>
        private void btprint2_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                (DataContext as Galvalia.ViewModels.produit0CollectionViewModel)?.Print("1");
                var dc = DataContext as Galvalia.ViewModels.produitCollectionViewModel;
                if (dc == null)
                {
                    return;
                }
                dc.Print("1");
            }
            catch (Exception )
            {
            }
        }

        private void btexport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The export window is opened with the key "produit".
                exportinfo myexport = new exportinfo("produit");

                var v1 = gridControl;
                var v2 = TableView.VisibleColumns;
                List<exportdata> lsexport = new List<exportdata>();
                // Each visible column becomes one exportdata row holding its FieldName and header
                // text; a column with a null Header throws, and the catch shows that error as a
                // message.
                foreach (var item in v2)
                {
                    lsexport.Add(new exportdata() { colonne = item.FieldName, libelle = item.Header.ToString() });
                }

                myexport.gridControl2.ItemsSource = lsexport;
              
                var dc = TableView.DataContext;

                // The export window receives the grid itself, not a copy of its rows.
                myexport.gridcontrolfinal = v1;
                myexport.Show();
            }
            catch (Exception ex)
            {
                _ = DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same flow as the other print handlers, with print code "3".
        /// </summary>
        private void btprint3_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                (DataContext as Galvalia.ViewModels.produit0CollectionViewModel)?.Print("3");
                var dc = DataContext as Galvalia.ViewModels.produitCollectionViewModel;
                if (dc == null)
                {
                    return;
                }
                dc.Print("3");
            }
            catch (Exception )
            {
            }
        }

        #endregion
    }
}
