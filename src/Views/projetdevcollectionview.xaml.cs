/*
 * Code-behind for a DevExpress grid of projetdev records. It exports the grid to a spreadsheet,
 * passes the state combo's selection to the view model as a filter, and sets or clears the archive
 * flag on the chosen rows through a bar button whose Tag picks the value. After archiving, it
 * reloads the data by calling Refresh on the projetdevCollectionViewModel found in DataContext.
 */
using DevExpress.Xpf.Bars;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour projetdevCollectionView.xaml
    /// </summary>
    public partial class projetdevCollectionView : UserControl
    {
        public projetdevCollectionView()
        {
            
            // If InitializeComponent throws, the message is shown and the control is still
            // created, possibly with only some of its parts built.
            try
            {
                InitializeComponent();
            }
            catch (Exception ex) 
            {
                DXMessageBox.Show(ex.Message);
            }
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
                mydbinit.exportgridtoxls(gridControl, "Projetdev");
            }
            catch (Exception)
            {

                // Rethrowing with a bare throw keeps the original stack trace.
                throw;
            }
        }

        private void ComboBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                var mode = this.DataContext as Galvalia.ViewModels.projetdevCollectionViewModel;
                // When DataContext is not the expected view model, the filter change is ignored.
                if (mode != null)
                {
                    mode.Validerfiltre(comboetat.SelectedIndex);
                }
            }
            catch (Exception)
            {

                
            }
        }

        private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                object tag = ((BarButtonItem)e.Item).Tag;
                if (tag == null)
                {
                    // Untagged bar items do nothing, not even refresh.
                    return;
                }
                List<long> lsdata = new List<long>();
                // A multi-row selection wins; otherwise only the focused row is used, and with
                // neither the list stays empty so only the refresh below runs.
                if (gridControl.SelectedItems != null && gridControl.SelectedItems.Count > 0)
                {
                    lsdata = gridControl.SelectedItems.Cast<projetdev>().Select(x => x).Select(x => x.projetdevid).ToList();
                }
                else if (gridControl.CurrentItem != null)
                {
                    lsdata.Add((gridControl.CurrentItem as projetdev).projetdevid);
                }
                // Tag "1" archives and "2" unarchives; any other tag keeps the default true, so it
                // archives too.
                bool el = true;
                switch (tag.ToString())
                {

                    case "1":
                        el = true;
                        break;
                    case "2":
                        el = false;
                        break;
                    default:
                        break;
                }
                if (lsdata != null && lsdata.Count > 0)
                {
                    using (departmentContext db = new departmentContext())
                    {
                        try
                        {
                            // Ids with no matching row in the database are skipped.
                            var ls = db.projetdevs.Where(x => lsdata.Any(vv => vv == x.projetdevid)).ToList();
                            db.Database.BeginTransaction();
                            foreach (var item in ls)
                            {
                                item.archive = el;
                                db.projetdevs.Attach(item);
                                // Marking the entry Modified makes SaveChanges write every column
                                // of each row, not only archive.
                                db.Entry(item).State = EntityState.Modified;
                            }
                            // The save runs inside the transaction, so a failure rolls back every
                            // row in the batch together.
                            db.SaveChanges();
                            db.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            db.Database.RollbackTransaction();
                            DXMessageBox.Show(ex.Message);
                        }
                    }
                }
                // Refresh runs even when nothing was saved or the save failed.
                var viewModel = this.DataContext as Galvalia.ViewModels.projetdevCollectionViewModel;
                if (viewModel != null) 
                {
                    viewModel.Refresh();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);


            }
        }
    }
}
