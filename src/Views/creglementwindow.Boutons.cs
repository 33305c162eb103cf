/*
 * Button handlers for the client payment window: they validate and add payment lines, allocate a
 * payment's amount to open documents or remove an allocation, delete a whole payment with its
 * retentions, save the header fields onto every payment line, and open the retention dialog. They
 * share the window's state (Myentity, Myreglementid, Myclientid, Mytypeid and the Listedets,
 * Listedet1s and Listedet2s lists). Each database change opens its own departmentContext, and
 * deletions and allocations run inside an explicit transaction. After writing, each handler
 * rebuilds its grids, either through remplirgriddet or through rempliraffectation followed by
 * remplir_gridreglementdet(1), so what is shown comes from the reloaded data.
 */
using DevExpress.Data.Filtering;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.Localization;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Data;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.Grid.Helpers;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Linq;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour creglementwindow.xaml
    /// </summary>
    public partial class creglementwindow : Window
    {
        /// <summary>
        /// Checks the focused payment row, then calls validereglement(false) to record it. After
        /// reloading the detail grid, it reselects the row whose id equals the returned
        /// creglementid.
        /// </summary>
        private void btaddrowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // True when any document line has typelib "AV" or "BR". In that case the amount
                // check below locks the row to the payment's net amount instead of only requiring
                // a positive value.
                var ainner = Listedet1s.Where(x => x.typelib == "AV" || x.typelib == "BR").Any();

                // validation detail
                rreglement rr = griddet.GetRow(gridview.FocusedRowHandle) as rreglement;
                // When no row is focused, or the focused row is not an rreglement, nothing is
                // validated or saved.
                if (rr == null) return;
                // For modeid values from 2 to 3 inclusive, the number, bank and payer name must
                // all be filled in before the line can be recorded.
                if(rr.modeid>= 2 && rr.modeid <= 3)
                {
                    if (string.IsNullOrEmpty(rr.numero) || string.IsNullOrEmpty(rr.banque) || string.IsNullOrEmpty(rr.raison))
                    {
                        DXMessageBox.Show("Les champs : Numero ,Raison et Banque Sont obligatoire !", DXMessageBox.MessageBoxType.Error);
                        return;
                    } 
                }
                // Example: with montantnet 500, a row of 450 is rejected when ainner is true. When
                // ainner is false, any amount above 0 passes, and 0 or negative amounts are
                // refused.
                if(ainner)
                {
                    if (rr.montant!= this.Myentity.montantnet)
                    {
                        DXMessageBox.Show("Montant non modifiable");
                        return;
                    }
                }
                else
                {
                    if (rr.montant <= 0)
                    {
                        DXMessageBox.Show("Montant non Valide");
                        return;
                    }
                }

                //validation et insertion  d'un  reglement
                creglement v = validereglement(false);
                remplirgriddet();
                var b = Listedets.Where(x => x.id == v.creglementid).FirstOrDefault();
                griddet.SelectedItem = b;
            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Calls validereglement(true) for the current detail row and reloads the grid. It does
        /// nothing when no row is current.
        /// </summary>
        private void btaffectrowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                if (griddet.CurrentItem == null) return;
                validereglement(true);
                remplirgriddet();
            }
            catch (Exception ex)
            {

            }
        }

        private void gridview_InvalidRowException_1(object sender, DevExpress.Xpf.Grid.InvalidRowExceptionEventArgs e)
        {

        }

        private void btdeleterowClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Deletion needs a loaded payment id, the "deletereglementvente" right and a Yes
                // from the user, checked in that order.
                if (this.Myreglementid.HasValue == false) return;
               if(mydbinit.verifdroitbyname("deletereglementvente")==false)
                {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                    return;

                using (departmentContext context = new())
                {
                    try
                    {
                        // The retentions are deleted before the payment rows, inside one
                        // transaction. The payment delete also filters on Myclientid, so only rows
                        // of this client are removed. On any failure both deletes are rolled back
                        // together.
                        context.Database.BeginTransaction();
                        context.Database.ExecuteSqlRaw("delete from cretenues  where creglementid={0}  ", Myreglementid.Value);
                        context.Database.ExecuteSqlRaw("delete from creglements  where creglementid={0} and clientid={1} ", Myreglementid.Value, Myclientid);
                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {

                        context.Database.RollbackTransaction();
                    }
                }
                // The grid is reloaded whether the transaction committed or rolled back.
                remplirgriddet();

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Writes the window's date, employee, currency and cash journal onto every payment line
        /// that already exists in the database.
        /// </summary>
        private void btsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Listedets == null || Listedets.Count == 0) return;
                using (departmentContext context = new())
                {
                    try
                    {
                        long? jc = null;
                        // The journal id is taken from the first Listedet2s entry only when
                        // Mytypeid is 1 and that list is not empty. Otherwise jc stays null and
                        // null is written to every line.
                        if (Mytypeid == 1 && mycalcul.Count<Detailreglements>(this.Listedet2s)>0)
                        {
                            jc = Listedet2s.FirstOrDefault().journalcaisseid;

                        }
                        foreach (var item in Listedets)
                        {
                            // Lines without an id, and ids that no longer match a stored payment,
                            // are skipped.
                            if(item.id.HasValue==false) continue;
                            creglement Myentity = context.creglements.Where(x => x.creglementid == item.id).FirstOrDefault();
                            if (Myentity == null) continue;
                            Myentity.date = this.Mydate;
                            Myentity.employeeid = this.Myemployeeid;
                            Myentity.deviseid = this.Mydeviseid;
                            Myentity.journalcaisseid = jc;

                            context.creglements.Attach(Myentity);
                            context.Entry(Myentity).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            // Each line is saved on its own, without a transaction. If an
                            // exception occurs, the lines saved before it stay written, the loop
                            // stops and the message is shown.
                            context.SaveChanges();
                        }
                      
                    }
                    catch (Exception ex)
                    {
                        DXMessageBox.Show(ex.Message, DXMessageBox.MessageBoxType.Error);
                    }
                }


            }
            catch (Exception ex)
            {

            }
        }

        private void btnew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The current window closes before a fresh one, built with a null argument, is
                // opened modally.
                this.Close();
                creglementwindow r = new creglementwindow(null);
                r.Title = "Nouveau Reglement Client";
                r.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Attached to the retention dialog's Closed event, so the detail grid shows retention
        /// changes once that dialog closes.
        /// </summary>
        private void Rr_Closed(object? sender, EventArgs e)
        {
            try
            {
                remplirgriddet();
            }
            catch (Exception ex)
            {

            }
        }

        private void btaddrow_TouchEnter(object sender, TouchEventArgs e)
        {

        }

        /// <summary>
        /// Allocates part of the payment to the document selected in griddet2, capped by both the
        /// document's open balance and the payment's unallocated amount.
        /// </summary>
        private void btadd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                try
                {
                    if (Myentity == null) return;
                    if (griddet2.CurrentItem == null) return;
                    Detailreglements mydet = griddet2.CurrentItem as Detailreglements;
                    // When the payment has a montantrs above 0 and the document's rs is still
                    // unpaid (rspaye is 0), that rs is taken off the document's open balance.
                    bool aregle = this.Myentity.montantrs > 0;
                    decimal totalaffecte = Listedet1s.Sum(x => x.montantaffecte);
                    // Example: montantnet 1000 with 700 already allocated leaves 300. A document
                    // with resteapaye 500, an unpaid rs of 20 and aregle true gives 480, which is
                    // capped to 300.
                    var pmontantrs = this.Myentity.montantnet - totalaffecte;
                    if (pmontantrs <= 0) return;
                    var restep = mydet.resteapaye;
                    if (aregle && mydet.rspaye == 0) restep = restep - mydet.rs;
                    if (restep <= 0) return;
                    if (restep > pmontantrs)
                        restep = pmontantrs;

                    using (departmentContext context = new())
                    {
                        try
                        {
                            context.Database.BeginTransaction();
                            context.creglementdets.Add(new creglementdet()
                            {
                                clientid = Myclientid,
                                typeid = this.Mytypeid,
                                creglementid = this.Myentity.creglementid,
                                documentid = mydet.id,
                                montant = restep,
                                statusreglementid= this.Myentity.statusreglementid,
                            });
                            context.SaveChanges();
                            // The allocated total is recomputed from the database after the
                            // insert, so nonaffecte covers every stored allocation of this
                            // payment, not only the rows in Listedet1s. A negative remainder is
                            // stored as 0.
                            decimal ss = context.creglementdets.Where(x => x.creglementid == this.Myentity.creglementid).Sum(x => x.montant);
                            pmontantrs = this.Myentity.montantnet - ss;
                            if (pmontantrs <= 0) pmontantrs = 0;
                            creglement s1 = context.creglements.Where(x => x.creglementid == this.Myentity.creglementid).FirstOrDefault();
                            if (s1 != null)
                            {
                                // Both branches set documentid to 0 and nonaffecte to the
                                // recomputed remainder on the stored payment.
                                if(Myentity.typeid==99 || Myentity.typeid==98)
                                {
                                    s1.documentid = 0;
                                    s1.nonaffecte = pmontantrs;
                                    context.creglements.Attach(s1);
                                    context.Entry(s1).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                }
                                else
                                {
                                    s1.documentid = 0;
                                    s1.nonaffecte = pmontantrs;
                                    context.creglements.Attach(s1);
                                    context.Entry(s1).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                }
                                

                                context.SaveChanges();
                                // The window's copy of the payment is updated only after the save
                                // succeeds. Its nonaffecte is taken from s1.montantnet.
                                this.Myentity.documentid = 0;
                                this.Myentity.nonaffecte = s1.montantnet;
                            }
                            context.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {

                            context.Database.RollbackTransaction();
                            DXMessageBox.Show(ex.Message, DXMessageBox.MessageBoxType.Error);
                        }
                    }
                    // Both grids are rebuilt whether the transaction committed or rolled back.
                    rempliraffectation();
                    remplir_gridreglementdet(1);


                }
                catch (Exception)
                {
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Removes the allocation of the document selected in griddet1 from this payment and
        /// recomputes the payment's unallocated amount. It requires the same "deletereglementvente"
        /// right as deleting a payment.
        /// </summary>
        private void btdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Myentity == null) return;
                if (griddet1.CurrentItem == null) return;

                if (mydbinit.verifdroitbyname("deletereglementvente") == false)
                {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }

                Detailreglements mydet = griddet1.CurrentItem as Detailreglements;

                using (departmentContext context = new())
                {
                    try
                    {
                        
                        context.Database.BeginTransaction();
                        // Only the first allocation row matching this payment and document is
                        // removed. When none matches, the remainder is still recomputed and saved.
                        var s = context.creglementdets.Where(x => x.creglementid == this.Myentity.creglementid && x.documentid == mydet.id).FirstOrDefault();
                        if (s != null)
                        {
                            context.creglementdets.Remove(s);
                            context.SaveChanges();
                        }
                        // Example: montantnet 1000 with 400 still allocated after the removal
                        // gives a nonaffecte of 600. A total above montantnet gives 0.
                        decimal ss = context.creglementdets.Where(x => x.creglementid == this.Myentity.creglementid).Sum(x => x.montant);
                        var pmontantrs = this.Myentity.montantnet - ss;
                        if (pmontantrs <= 0) pmontantrs = 0;
                        creglement s1 = context.creglements.Where(x => x.creglementid == this.Myentity.creglementid).FirstOrDefault();
                        if (s1 != null)
                        {
                            s1.documentid = 0;
                            s1.nonaffecte = pmontantrs;
                            context.creglements.Attach(s1);
                            context.Entry(s1).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            context.SaveChanges();
                            this.Myentity.documentid = 0;
                            this.Myentity.nonaffecte = pmontantrs;
                        }
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {

                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message, DXMessageBox.MessageBoxType.Error);
                    }
                }


                rempliraffectation();
                remplir_gridreglementdet(1);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the retention dialog for the current payment line. The payment and its first
        /// retention are read through mycontext with AsNoTracking, so the dialog receives copies
        /// that mycontext does not track.
        /// </summary>
        private void btretenue_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (griddet.CurrentItem == null) return;
               
                rreglement currentrg = griddet.CurrentItem as rreglement;
                creglement mycreg = mycontext.creglements.AsNoTracking().Where(x => x.creglementid == currentrg.id).FirstOrDefault();
                // mycretenue is null when the payment has no retention yet, and it is passed to
                // the dialog that way.
                cretenue mycretenue = mycontext.cretenues.AsNoTracking().Where(x => x.creglementid ==currentrg.id).FirstOrDefault();
                cretenueView r = new cretenueView(mycretenue, mycreg);

                // The handler is attached before ShowDialog, so the grid reload runs once the
                // modal dialog closes.
                r.Closed += Rr_Closed;
                r.ShowDialog();

            }
            catch (Exception ex)
            {

            }
        }
    }
}
