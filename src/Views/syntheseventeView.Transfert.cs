/*
 * Creates transfer vouchers from the rows of the synthesis grid. The handler collects the rows,
 * keeps those with a positive transfer quantity and groups them by receiving site. For each
 * receiving site it writes one voucher header and ordered detail lines priced from the product
 * record, all inside a single database transaction. A progress dialog is shown during the work and
 * closed on both success and failure. Two small helpers map a ticket row to its week number
 * through GetWeekNumber.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Syncfusion.Windows.Shared;
using Syncfusion.XlsIO;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for syntheseventeview.xaml
    /// </summary>
    public partial class syntheseventeView : UserControl, INotifyPropertyChanged
    {
        private void bttransfert_Click(object sender, RoutedEventArgs e)
        {
            var pBar = new ProgressDialog();
            try
            {
                pBar.UpdateProgress(10);
                List<synthesevente> mycaplus = new List<synthesevente>();

                // A count greater than one is required, so a single selected row is treated like
                // no selection and every visible row is used instead.
                if (gridControl.SelectedItems != null && gridControl.SelectedItems.Count > 1)
                {
                    mycaplus = (gridControl.SelectedItems as ObservableCollection<object>).Select(x => x as synthesevente).ToList();
                }
                else
                {
                    mycaplus = (gridControl.VisibleItems as ObservableCollection<object>).Select(x => x as synthesevente).ToList();
                }
                // Rows with qtetrans of zero or less are dropped here, and the sort by site then
                // product fixes the order in which vouchers and lines are built.
                mycaplus = mycaplus.Where(x => x.qtetrans > 0).OrderBy(x => x.siteid).ThenBy(x => x.produitid).ThenBy(x => x.produit2id).ToList();


                if (mycaplus == null || !mycaplus.Any())
                {
                    // Returning here happens before pBar.Show, so there is no visible dialog to
                    // close.
                    return;
                }

                // Any row without a receiving site aborts the whole operation before anything is
                // written.
                if (mycaplus.Where(x => x.siteid <= 0).FirstOrDefault() != null)
                {
                    DXMessageBox.Show("Veuillez choisir Site");
                    return;
                }
                pBar.SetProgressProprity(1, 100, false);
                pBar.Show();
                // The sending site is the current site from mydbinit, and each voucher goes from
                // it to one distinct row site.
                int siteid = mydbinit.mysite.siteid;
                List<int> lstsites = mycaplus.Select(x => x.siteid).Distinct().ToList();
                pBar.UpdateProgress(30);
                using (departmentContext db = new departmentContext())
                {
                    try
                    {
                        db.Database.BeginTransaction();
                        foreach (var sites in lstsites)
                        {
                            int siterecep = sites;


                            var enretrans = db.bontransferts.Add(new bontransfert { siteid = siteid, siterecepteurid = siterecep, datedebut = DateTime.Now, datefin = DateTime.Now, bontransfertdate = DateTime.Now, bontransfertnumero = bontransfert.Getnumber(db.bontransferts, DateTime.Now.Year, siterecep), etatbontransfertid = 2 });
                            // Saving at this point makes the generated bontransfertid available to
                            // the detail lines added below.
                            db.SaveChanges();
                            // Line order restarts at 1 for every voucher.
                            int ordre = 1;
                            foreach (var item in mycaplus.Where(x => x.siteid == siterecep).OrderBy(x => x.produitid).ThenBy(x => x.produit2id).ToList())
                            {
                                var ff = db.produits.Where(x => x.produitid == item.produitid).FirstOrDefault();
                                decimal ht = ff.ht_vente; decimal ttc = ff.ttc_vente; decimal qte = item.qtetrans; decimal tht = ff.ht_vente; decimal tva = ff.tvavente; decimal t1 = ff.dcvente; decimal t2 = ff.fodecvente; decimal vt1 = tht * qte * (ff.dcvente / 100);
                                decimal vt2 = ht * qte * (ff.fodecvente / 100);
                                // VAT applies to the amount after both percentage taxes. For
                                // example, with ht 10, qte 2, dcvente 1, fodecvente 1 and tvavente
                                // 19, vt1 = 0.2, vt2 = 0.2 and vtva = 20 × 1.02 × 0.19 = 3.876.
                                decimal vtva = ht * qte * (1 + (ff.dcvente + ff.fodecvente) / 100) * (ff.tvavente / 100);
                                decimal tht2 = ht * qte;
                                // With the same figures, ttc3 = 20 × 1.02 × 1.19 = 24.276, and
                                // that value is stored as both the gross and the net total.
                                decimal ttc3 = ht * qte * (1 + (ff.dcvente + ff.fodecvente) / 100) * (1 + (ff.tvavente / 100));
                                db.detbontransferts.Add(new detbontransfert { bontransfertid = enretrans.Entity.bontransfertid, etatbontransfertid = 2, qteenvoi = item.qtetrans, siteid = siteid, siterecepteurid = item.siteid, date = enretrans.Entity.bontransfertdate, qte = item.qtetrans, produitid = item.produitid, produit2id = item.produit2id, taxefamilleid = ff.taxefamilleid, ht = tht, ttc = ttc, tva = tva, taxe1 = t1, taxe2 = t2, vtva = vtva, vtaxe1 = vt1, vtaxe2 = vt2, remise = 0, totalht = tht2, totalhtnet = tht2, totalttc = ttc3, totalttcnet = ttc3, ordre = ordre });
                                ordre++;
                            }
                            db.SaveChanges();
                        }
                        db.SaveChanges();
                        db.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        // Rolling back undoes every voucher from this click. The rethrow then
                        // reaches the outer catch, which closes the dialog and shows the message.
                        db.Database.RollbackTransaction();
                        throw;
                    }
                }
                pBar.UpdateProgress(80);
                pBar?.Close();
                DXMessageBox.Show("Transferts crées");
                Afficher(null);
            }
            catch (Exception ex)
            {
                pBar?.Close();
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Both helpers return the same value: the week number of the ticket's date.
        /// </summary>
        private int GetTicketWeek(statdetcticketview x)
        {
            return GetWeekNumber(x.date);
        }

        private int GetTicketWeekForGroup(statdetcticketview x)
        {
            return GetWeekNumber(x.date);
        }
    }
}
