/*
 * Handles the button clicks of the supplier payment window, moving data between the grids
 * (gridview, griddet, griddet1, griddet2), the window's lists and state (Listedets, Listedet1s,
 * Listedet2s, Myentity, Myreglementid, Myfournisseurid) and the database. Most writes open their
 * own departmentContext, many of them in an explicit transaction, and then call remplirgriddet or
 * rempliraffectation with remplir_gridreglementdet to redraw. btadd_Click and btdelete_Click add
 * or remove one allocation line and then recompute the payment's unallocated amount from every
 * saved line. Exceptions in the outer handlers are swallowed, so a failed click leaves the window
 * unchanged and shows nothing.
 */
using Galvalia.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Mvvm.UI;
using Galvalia;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.Views;

public partial class freglementwindow : System.Windows.Window
{

    /// <summary>
    /// Checks the focused payment row, then saves it through validereglement(false) and selects the
    /// saved payment in griddet.
    /// </summary>
    private void btaddrowClick(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            // modif is true when any allocation in Listedet1s has typelib "AV" or "BR"; in that
            // case the amount is locked to the payment's net amount instead of merely having to be
            // positive.
            var modif = Listedet1s.Where(x => (x.typelib == "AV" || x.typelib == "BR")).Any();

            var row = (rreglement)gridview.Grid.GetRow(gridview.FocusedRowHandle);
            if (row == null)
                return;
            // Modes 2 and 3 are the only ones that require a number; any other modeid passes this
            // check with an empty numero.
            if (row.modeid>=2 && row.modeid <= 3)
            {
                if (String.IsNullOrEmpty(row.numero) )
                {
                    DXMessageBox.Show("Numero  obligatoire !", DXMessageBox.MessageBoxType.Error);
                    return;
                }

            }
            if (modif)
            {
                // Example: with montantnet 1200, a row of 1150 is rejected here even though it is
                // positive.
                if (row.montant != Myentity.montantnet)
                {
                    DXMessageBox.Show("Montant non modifiable");
                    return;
                }
                
            }
            else
            {
                if (row.montant <= 0)
                {
                    DXMessageBox.Show("Montant non Valide");
                    return;
                }
                
                
                
            }

            var reglementenregistre = validereglement(false);
            remplirgriddet();
            // The lookup runs after remplirgriddet, so it searches Listedets as that call leaves
            // it; if no id matches, rr is null and nothing is selected.
            var rr = Listedets.Where(x => x.id == reglementenregistre.freglementid).FirstOrDefault();
            griddet.SelectedItem = rr;


        }
        catch (Exception)
        {
        }

    }

    /// <summary>
    /// Does nothing unless a row is current in griddet, then calls validereglement(true) and
    /// redraws.
    /// </summary>
    private void btaffectrowClick(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            if (griddet.CurrentItem == null)
            {
                return;
            }


            validereglement(true);
            remplirgriddet();
        }
        catch (Exception)
        {
        }

    }

    private void gridview_InvalidRowException_1(object sender, DevExpress.Xpf.Grid.InvalidRowExceptionEventArgs e)
    {

    }

    /// <summary>
    /// Deletes the payment held in Myreglementid after a permission check on "deletereglementachat"
    /// and a Yes/No confirmation.
    /// </summary>
    private void btdeleterowClick(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            if (!Myreglementid.HasValue)
            {
                return;

            }
            
            if (!mydbinit.verifdroitbyname("deletereglementachat"))
            {
                DXMessageBox.Show("Suppression non autorisé");
                return;
            }
            if (
                DXMessageBox.Show("Confirmation",
                    ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo) ==
                System.Windows.MessageBoxResult.No)
                return;

            using (var ctx = new departmentContext())
            {
                try
                {
                    freglement source = ctx.freglements.Where(x => x.freglementid == this.Myreglementid).FirstOrDefault();
                   
                    // The cheque is released and the withholding rows deleted before the payment
                    // row, all inside one transaction, so either every statement applies or the
                    // rollback undoes them together.
                    ctx.Database.BeginTransaction();
                    if (source.fchequeid != null)
                    {
                        // ExecuteSqlInterpolated sends the interpolated values as SQL parameters,
                        // not as inlined text.
                        ctx.Database.ExecuteSqlInterpolated(
                        $"update cheques set freglementid=null where chequeid={source.fchequeid}");
                    }
                    // Both deletes match on the supplier as well as the payment id, so a payment
                    // id paired with another supplier deletes nothing.
                    ctx.Database.ExecuteSqlInterpolated(
                        $"delete from fretenues  where freglementid={this.Myreglementid} and fournisseurid={this.Myfournisseurid} ");
                    ctx.Database.ExecuteSqlInterpolated(
                        $"delete from freglements  where freglementid={this.Myreglementid} and fournisseurid={this.Myfournisseurid} ");
                    
                    ctx.SaveChanges();

                    ctx.Database.CommitTransaction();
                }
                catch (Exception)
                {
                    ctx.Database.RollbackTransaction();
                }

            }
            // Runs whether the transaction committed or rolled back; a rollback shows no message.
            remplirgriddet();


        }
        catch (Exception)
        {
        }


    }
    /// <summary>
    /// Copies the window's date and currency onto every saved payment listed in Listedets.
    /// </summary>
    private void btsave_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            if (Listedets == null || (Listedets.Count == 0))
            {
                return;
            }
            using (var ctx = new departmentContext())
            {
                try
                {
                    if (Mytypeid==1 && mycalcul.Count(Listedet2s) > 0)
                    {
                        var dd=Listedet2s.FirstOrDefault();
                        var journalcaisseid = dd.journalcaisseid;
                    }
                    // Items with a null id are skipped; each match is saved by its own SaveChanges
                    // with no transaction, so items saved before an error stay saved.
                    foreach (var item in Listedets)
                    {
                        if (item.id != null)
                        {
                            var rr= ctx.freglements.Where(x => x.freglementid == item.id).FirstOrDefault();
                            if (rr != null)
                            {

                                rr.date = this.Mydate;
                                rr.deviseid = this.Mydeviseid;
                              

                                ctx.freglements.Attach(rr);
                                ctx.Entry(rr).State = EntityState.Modified;
                                ctx.SaveChanges();
                            }
                        }
                    }


                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(ex.Message, DXMessageBox.MessageBoxType.Error);
                }
            }


        }
        catch (Exception)
        {
        }

    }

    /// <summary>
    /// Closes the current window first, then opens a blank freglementwindow modally in its place.
    /// </summary>
    private void btnew_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            this.Close();
            freglementwindow rr = new freglementwindow(null);
            rr.Title = "Nouveau Reglement fournisseur";
            rr.ShowDialog();

        }
        catch (Exception)
        {
        }


    }





    #region FR

    /// <summary>
    /// Closed handler for the withholding window opened in btretenue_Click; redraws the payment
    /// grid when that window shuts.
    /// </summary>
    private void Rr_Closed(object sender, System.EventArgs e)
    {
        try
        {
            remplirgriddet();
        }
        catch (Exception)
        {
        }

    }
    #endregion

    private void btaddrow_TouchEnter(object sender, System.Windows.Input.TouchEventArgs e)
    {

    }
    #region Liste Bl

    /// <summary>
    /// Allocates part of the current payment (Myentity) to the document selected in griddet2.
    /// </summary>
    private void btadd_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            if (Myentity == null)
                return;

            if (griddet2.CurrentItem == null)
                return;


            var item = griddet2.CurrentItem as Detailreglements;
            bool modif = Myentity.montantrs > 0;

            // Example: montantnet 1000 with 600 already allocated in Listedet1s leaves montant 400
            // to place; at 0 or below the click does nothing.
            decimal sum = Listedet1s.Sum(x => x.montantaffecte);
            decimal montant = Myentity.montantnet - sum;
            if (montant <= 0)
                return;
            var montantreste = item.resteapaye;
            // When the payment carries a withholding (montantrs > 0) and the document's
            // withholding is not yet paid, that withholding is taken off the document's balance:
            // resteapaye 500 with rs 50 gives 450.
            if (modif && item.rspaye == 0)
            {
                montantreste = montantreste - item.rs;
            }
            if (montantreste <= 0)
                return;
            // The allocation is capped at what is left on the payment, so 450 becomes 400 in the
            // example above.
            if (montantreste > montant)
            {
                montantreste = montant;
            }



            using (var ctx = new departmentContext())
            {
                try
                {
                    ctx.Database.BeginTransaction();

                    freglementdet mybln = new freglementdet()
                    {
                        
                        fournisseurid = this.Myfournisseurid,
                        typeid = this.Mytypeid,
                        freglementid = Myentity.freglementid,
                        documentid = item.id,
                        montant = montantreste,
                        statusreglementid = Myentity.statusreglementid




                    };
                    ctx.freglementdets.Add(mybln);
                    ctx.SaveChanges();
                    // The unallocated amount is recomputed from every line saved for this payment,
                    // including the one just added, not from Listedet1s; it is clamped at zero.
                    var sum2 = ctx.freglementdets.Where(x => x.freglementid == Myentity.freglementid).Sum(x => x.montant);
                    montant = Myentity.montantnet - sum2;
                    if (montant <= 0)
                        montant = 0;

                    var reglement = ctx.freglements.Where(x => x.freglementid == Myentity.freglementid).FirstOrDefault();

                    if (reglement != null)
                    {
                        // Both branches set the same two fields, so types 99 and 98 end up the
                        // same as every other type.
                        if ((Myentity.typeid == 99) || (Myentity.typeid == 98))
                        {
                            reglement.documentid = 0;
                            reglement.nonaffecte = montant;

                            ctx.freglements.Attach(reglement);
                            ctx.Entry(reglement).State = EntityState.Modified;

                        }
                        else
                        {

                            reglement.documentid = 0;
                            reglement.nonaffecte = montant;

                            ctx.freglements.Attach(reglement);
                            ctx.Entry(reglement).State = EntityState.Modified;
                        }
                        ctx.SaveChanges();
                        // Myentity is updated only after SaveChanges succeeds, keeping the
                        // in-memory payment in step with the stored row.
                        Myentity.documentid = 0;
                        Myentity.nonaffecte = montant;
                    }

                    


                    ctx.Database.CommitTransaction();
                }
                catch (Exception ex)
                {
                    ctx.Database.RollbackTransaction();
                    DXMessageBox.Show(ex.Message, DXMessageBox.MessageBoxType.Error);
                }
            }

            // Both grids are refilled even when the transaction rolled back, so they show whatever
            // is actually stored.
            rempliraffectation();
            this.remplir_gridreglementdet(1);
        }
        catch (Exception)
        {
        }
    }
    #endregion

    #region Liste Affectation
    /// <summary>
    /// Removes the allocation of the current payment to the document selected in griddet1, after
    /// the same permission check as payment deletion.
    /// </summary>
    private void btdelete_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            if (Myentity == null)
                return;
            if (griddet1.CurrentItem == null)
                return;

            if (!mydbinit.verifdroitbyname("deletereglementachat"))
            {
                DXMessageBox.Show("Suppression non autorisé");
                return;
            }

            var dd = griddet1.CurrentItem as Detailreglements;
            using (var ctx = new departmentContext())
            {
                try
                {
                    ctx.Database.BeginTransaction();

                    // Only the first line matching payment and document is removed; if there is
                    // none, the unallocated amount is still recomputed and saved.
                    var lg = ctx.freglementdets.Where(x => x.freglementid == Myentity.freglementid && x.documentid == dd.id)
                        .FirstOrDefault();
                    if (lg != null)
                    {
                        ctx.freglementdets.Remove(lg);
                        ctx.SaveChanges();
                    }

                    var sum2 = ctx.freglementdets.Where(x => x.freglementid == Myentity.freglementid).Sum(x => x.montant);
                    // Same recomputation as btadd_Click: net amount minus the sum of the remaining
                    // lines, floored at 0; e.g. 1000 net with 300 left allocated gives 700.
                    var montant = Myentity.montantnet - sum2;
                    if (montant <= 0)
                        montant = 0;

                    var reglement = ctx.freglements.Where(x => x.freglementid == Myentity.freglementid).FirstOrDefault();

                    if (reglement != null)
                    {
                        reglement.documentid = 0;
                        reglement.nonaffecte = montant;

                        ctx.freglements.Attach(reglement);
                        ctx.Entry(reglement).State = EntityState.Modified;
                        ctx.SaveChanges();
                        Myentity.documentid = 0;
                        Myentity.nonaffecte = montant;
                    }


                    ctx.Database.CommitTransaction();
                }
                catch (Exception ex)
                {
                    ctx.Database.RollbackTransaction();
                    DXMessageBox.Show(ex.Message, DXMessageBox.MessageBoxType.Error);
                }
            }

            rempliraffectation();
            this.remplir_gridreglementdet(1);
        }
        catch (Exception)
        {
        }
    }
    #endregion

    /// <summary>
    /// Opens the withholding window for the payment selected in griddet.
    /// </summary>
    private void btretenue_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            if (griddet.CurrentItem == null)
            {
                return;
            }
            
            var rg = griddet.CurrentItem as rreglement;
            // Both reads use the shared mycontext with AsNoTracking, so the records handed to
            // fretenueView are not tracked by that context; either may be null when no row exists.
            var fact = mycontext.freglements.Where(x => x.freglementid == rg.id).AsNoTracking().FirstOrDefault();
           
            var rt = mycontext.fretenues.Where(x => x.freglementid == rg.id).AsNoTracking().FirstOrDefault();
            fretenueView ww = new fretenueView(rt,fact);
            // The handler is attached before ShowDialog so the grid is redrawn once the modal
            // window closes.
            ww.Closed += Rr_Closed;
            ww.ShowDialog();


        }
        catch (Exception)
        {
        }
    }
}
