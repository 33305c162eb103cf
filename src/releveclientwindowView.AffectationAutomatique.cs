/*
 * Allocates a selected client's outstanding payments to that client's open documents after the
 * user confirms. Payments with more than 0.1 left are read through mycontext, and each one goes to
 * affecttodocuments together with a separate context, a delegate that returns candidate documents
 * oldest first, a type number and, in the last two passes, an update statement for the payment.
 * Type 0 payments are matched against invoices, type 2 against cbls rows, and type 4 against cbls
 * rows first, then invoices. A progress dialog follows the passes, and the statement is refilled
 * at the end.
 */
using System;
using System.Linq;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using DevExpress.Xpf.Core;
using Galvalia.Model;


namespace Galvalia
{
    /// <summary>
    /// Interaction logic for releveclientwindowView.xaml
    /// </summary>
    public partial class releveclientwindowView : Window
    {
        private void btaffect_Click(object sender, RoutedEventArgs e)
        {
            ProgressDialog progress = null;

            try
            {
                // With no client selected, the click does nothing.
                if (Selectedclient == null)
                {
                    return;
                }

                // Only entries with more than 0.1 left are taken, so rounding leftovers are
                // ignored. Type 4 entries are handled in the two passes below.
                var rglaffects = mycontext.vcreglementgraffect.AsNoTracking().Where(x => x.clientid == Selectedclient.clientid && x.diff > (decimal)0.1
                ).ToList();
                // An empty result ends here with a message, before any confirmation or progress
                // dialog appears.
                if (rglaffects == null || !rglaffects.Any())
                {
                    DXMessageBox.Show("Aucune donnée à affecter.");
                    return;
                }

                var boxres = DXMessageBox.Show("Confirmation", "Voulez vous Continuer affectation Automatique ?", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (boxres != MessageBoxResult.Yes)
                {
                    return;
                }

                progress = new ProgressDialog();
                // The range allows ten units per payment found, and each processed payment
                // advances the bar by 10; for example, 3 payments give a maximum of 30.
                progress.SetProgressProprity(1, rglaffects.Count() * 10, false);
                progress.Show();

                int dx = 0;

                // This one context is shared by all four passes and disposed when the method
                // returns, while payments are still read through mycontext.
                using var ctx = new Model.departmentContext();
                try
                {


                    //Factures Graf
                    foreach (var item in rglaffects.Where(x => x.typeid == 0))
                    {
                        dx++;
                        progress.UpdateProgress(dx * 10);
                        // The documents are passed as a delegate, so the query runs only when
                        // affecttodocuments invokes it.
                        this.affecttodocuments(ctx, item, () =>
                        {
                            // Only invoices with more than 0.1 left to pay are candidates, ordered
                            // by date and then by number so older ones come first.
                            return ctx.vcfacturegraffect.Where(x => x.clientid == Selectedclient.clientid
                            && x.resteapayer > (decimal)0.1).OrderBy(x => x.documentdate).ThenBy(x => x.documentnumero).ToList();
                        }, 0);


                    }

                    //Avoir sur facture
                    foreach (var item in rglaffects.Where(x => x.typeid == 2))
                    {
                        dx++;
                        progress.UpdateProgress(dx * 10);
                        this.affecttodocuments(ctx, item, () =>
                        {
                            // Candidates are cbls rows not marked transfere whose netapayer is
                            // above 0.1, ordered by cbldate and then cblnumero.
                            return ctx.cbls.AsNoTracking().Where(x => x.clientid == Selectedclient.clientid && x.transfere == false
                            && x.netapayer > (decimal)0.1).OrderBy(x => x.cbldate).ThenBy(x => x.cblnumero).ToList();
                        }, 2);
                    }

                    //Avoir sur montant

                    var rglavs = mycontext.vcreglementgraffect.AsNoTracking().Where(x => x.clientid == Selectedclient.clientid
                    && x.diff > (decimal)0.1 && x.montantav == 0).ToList();
                    foreach (var item in rglavs.Where(x => x.typeid == 4))
                    {
                        dx++;
                        progress.UpdateProgress(dx * 10);
                        this.affecttodocuments(ctx, item, () =>
                        {
                            return ctx.cbls.AsNoTracking().Where(x => x.clientid == Selectedclient.clientid && x.transfere == false
                            && x.netapayer > (decimal)0.1).OrderBy(x => x.cbldate).ThenBy(x => x.cblnumero).ToList();
                        }, 2, $"update creglements set typeid=2 where creglementid=" + item.creglementid.ToString());
                    }


                    //Factures 
                    rglavs = mycontext.vcreglementgraffect.AsNoTracking().Where(x => x.clientid == Selectedclient.clientid
                   && x.diff > (decimal)0.1 && x.montantav == 0).ToList();
                    foreach (var item in rglavs.Where(x => x.typeid == 4))
                    {
                        dx++;
                        progress.UpdateProgress(dx * 10);
                        this.affecttodocuments(ctx, item, () =>
                        {
                            return ctx.vcfacturegraffect.Where(x => x.clientid == Selectedclient.clientid
                            && x.resteapayer > (decimal)0.1).OrderBy(x => x.documentdate).ThenBy(x => x.documentnumero).ToList();
                        }, 0, $"update creglements set typeid=0 where creglementid=" + item.creglementid.ToString());
                    }
                }
                catch (Exception ex)
                {
                    // A failure in any pass closes the dialog and shows the error, and the
                    // remaining passes are skipped, but execution still reaches the refresh below.
                    if (progress != null) { progress.Close(); }
                    DXMessageBox.Show(ex.Message);
                }
                if (progress != null) { progress.Close(); }
                // The statement is refilled whether or not the passes succeeded.
                Remplir_releve(Selectedclient);
            }
            catch (Exception ex)
            {
                // This catches failures from the first query, the dialogs, or creating the
                // context.
                if (progress != null) { progress.Close(); }
                DXMessageBox.Show(ex.Message);
            }


        }
    }
}
