/*
 * Code-behind for the product journal view. The print buttons pass a layout key to the view
 * model's MyPrint. Each export button first checks the "exportjournalproduit" right, then gives an
 * exportinfo window two things: the visible columns of a grid, as field name and header pairs, and
 * that grid as the export source. The main export uses the displayed journal grid. The other two
 * first fill a secondary grid, either with transfer detail lines linked to the journal or with a
 * recap the view model computes.
 */
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for journalproduitView.xaml
    /// </summary>
    public partial class journalproduitView : UserControl
    {
        public journalproduitView()
        {
            InitializeComponent();
        }

      
        private void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The pattern check means that a click with any other DataContext, or with none,
                // does nothing.
                if (DataContext is journalproduitViewModel vm)
                {
                    vm.MyPrint("1");
                }
            }
            catch (Exception ex)
            {
            }
        }
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (DataContext is journalproduitViewModel vm)
                {
                    vm.MyPrint("2");
                }
            }
            catch (Exception ex)
            {
            }
        }
      

        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    // A refused right and an exception during the check both end the export
                    // silently.
                    if (!mydbinit.verifdroitbyname("exportjournalproduit"))
                        return;
                }
                catch (Exception)
                {
                    return;
                }

                var info = new exportinfo("journalproduit");
                DevExpress.Xpf.Grid.GridControl gridcontrolmyexp = this.gridControl;
                // Only visible columns are offered, so columns hidden by the user are left out of
                // the export choices.
                var columns = TableView.VisibleColumns;
                List<exportdata> listexp = new List<exportdata>();
                foreach (var item in columns)
                {
                    listexp.Add(new exportdata { colonne = item.FieldName, libelle = item.Header.ToString() });
                }
                // exportinfo receives the column list to choose from and the grid whose rows it
                // exports.
                info.gridControl2.ItemsSource = listexp;
                info.gridcontrolfinal = gridcontrolmyexp;
                info.Show();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        private void btexport1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    if (!mydbinit.verifdroitbyname("exportjournalproduit"))
                        return;
                }
                catch (Exception)
                {
                    return;
                }

                var b2 = this.DataContext as journalproduitViewModel;
                // Only journal rows with typeid 15 are used. Their docid is later matched against
                // bontransfertid.
                var productsbon = b2.detjournalproduits.Where(x => x.typeid == 15);
                // When there are no such rows, the handler returns before any window opens.
                if ((productsbon == null) || (!productsbon.Any()))
                    return;
                // For example, rows (doc 5, prod 1), (doc 5, prod 2) and (doc 7, prod 1) give docs
                // [5, 7] and products [1, 2].
                var distdocid = productsbon.Select(x => x.docid).Distinct().ToList();
                var distprodid = productsbon.Select(x => x.produitid).Distinct().ToList();
                // The doc test and the product test are independent. With the lists above, a
                // transfer line (doc 7, prod 2) is included even though no journal row pairs them.
                // ToList runs the query once against the view model's context.
                var mygridsource=b2.mycontext.detbontransfertsviews
                    .Where(x =>distdocid.Any(v=>v==x.bontransfertid) && distprodid.Any(p=>p==x.produitid))
                    .ToList();

                // The grid is filled before its columns are read and before it is handed over as
                // the export source.
                mygrid1.ItemsSource = mygridsource;
                var info = new exportinfo("exportstocktransfert");
                DevExpress.Xpf.Grid.GridControl gridcontrolmyexp = this.mygrid1;
                var columns = TableView1.VisibleColumns;
                List<exportdata> listexp = new List<exportdata>();
                foreach (var item in columns)
                {
                    // A column without a header uses its field name as its label.
                    listexp.Add(new exportdata { colonne = item.FieldName, libelle = item.Header == null ? item.FieldName :item.Header.ToString() });
                }
                info.gridControl2.ItemsSource = listexp;
                info.gridcontrolfinal = gridcontrolmyexp;
                info.Closed += Info2_Closed;
                info.Show();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        private void btexport2_Click(object sender, RoutedEventArgs e)
        {
            // Declared outside the try so the catch block can close the dialog if a later step
            // fails.
            ProgressDialog MyProgress = null;
            try
            {
                try
                {
                    if (!mydbinit.verifdroitbyname("exportjournalproduit"))
                        return;
                }
                catch (Exception)
                {
                    return;
                }

                // The direct cast throws if DataContext is not the view model. The outer catch
                // then shows the message.
                var b2 = ((journalproduitViewModel)(this.DataContext));
                MyProgress = new ProgressDialog();
                // The range is 1 to 100. The updates at 10 and 50 bracket the recap calculation,
                // which runs synchronously inside this click handler.
                MyProgress.SetProgressProprity(1, 100, false);
                MyProgress.Show();
                MyProgress.UpdateProgress(10);
                List<synthesevente> synthesevente = b2.calcul_recapjournal();

                MyProgress.UpdateProgress(50);
                // Setting the reference to null after Close stops the catch block from closing the
                // dialog a second time if the grid or export setup throws.
                if (MyProgress != null) { MyProgress.Close(); MyProgress = null; }

                // The recap rows become the source of mygrid2, so the export covers the computed
                // summary and not the journal grid.
                mygrid2.ItemsSource = synthesevente;
                var info = new exportinfo("recapjournalproduit");
                DevExpress.Xpf.Grid.GridControl gridcontrolmyexp = this.mygrid2;
                var columns = TableView2.VisibleColumns;
                List<exportdata> listexp = new List<exportdata>();
                foreach (var item in columns)
                {
                    listexp.Add(new exportdata { colonne = item.FieldName, libelle = item.Header == null ? item.FieldName : item.Header.ToString() });
                }
                info.gridControl2.ItemsSource = listexp;
                info.gridcontrolfinal = gridcontrolmyexp;
                info.Closed += Info2_Closed;
                info.Show();
            }
            catch (Exception ex)
            {
                if (MyProgress != null) MyProgress.Close();
                DXMessageBox.Show(ex.Message);
            }

        }
        private void Info2_Closed(object sender, EventArgs e)
        {
        }
        private void btexport3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mydbinit.verifdroitbyname("exportjournalproduit"))
                    return;
            }
            catch (Exception)
            {
                return;
            }

        }
    }
}
