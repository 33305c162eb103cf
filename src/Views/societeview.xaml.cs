/*
 * Shows root-only features based on mydbinit.isroot: the constructor shows the btarmoire button
 * and the Loaded handler collapses tabdemo for other users. The button renumbers the ordre field
 * of each detchiffrage, per chiffrage, in product-reference order, saving every change in one
 * database transaction.
 */
using DevExpress.Mvvm.Native;
using System;
using System.Linq;
using Galvalia.Model;
using System.Windows;
using DevExpress.Xpf.Core;
using System.Windows.Controls;
using DevExpress.Mvvm;
using Microsoft.Win32;
namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour societeview.xaml
    /// </summary>
    public partial class societeView : UserControl
    {
        public societeView()
        {
            try
            {
                InitializeComponent();
                // Hidden still keeps the button's layout space.
                btarmoire.Visibility = mydbinit.isroot ? Visibility.Visible : Visibility.Hidden;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        private void DXTabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mydbinit.isroot)
                {
                    // Collapsed removes the tab from layout, unlike the Hidden used for the
                    // button.
                    tabdemo.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void btarmoire_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                departmentContext c = new departmentContext();
                // Product info is read through a separate context, and d then loads its own
                // tracked rows by id.
                var x = detchiffrage.GetProduitInfo(c.detchiffrages).OrderBy(x=>x.produit.reference).ToList();

                using (departmentContext d = new departmentContext())
                {
                    try
                    {
                        var dd = d.chiffrages.ToList();
                        d.Database.BeginTransaction();
                        foreach (var item in dd)
                        {
                            // Numbering restarts at 1 for each chiffrage, so lines with references
                            // B, A, C get ordre 2, 1, 3.
                            int i = 1;

                            foreach (var rr in x.Where(x => x.chiffrageid == item.chiffrageid).OrderBy(x=>x.produit.reference))
                            {
                                // Also updates the in-memory item, so x matches the saved rows.
                                rr.ordre = i;
                                var r = d.detchiffrages.Where(x => x.detchiffrageid == rr.detchiffrageid).FirstOrDefault();
                                r.ordre = i;
                                d.Entry(r).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                                i++;
                            }

                        }
                         // One save after all chiffrages, then commit; an exception rolls
                         // everything back, leaving no chiffrage partly renumbered.
                         d.SaveChanges();
                        d.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        d.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
