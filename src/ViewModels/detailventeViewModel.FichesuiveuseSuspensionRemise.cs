/*
 * Adds three commands to the sale-detail view model. One opens a tracking-sheet tab for the
 * selected order line, either creating a new sheet or reopening the one already stored for that
 * line. The other two read the current document's header and open a suspension dialog or a
 * discount dialog, passing values in a string-keyed dictionary through getparams. Both dialogs
 * attach Rr_Closed, so the parent is refreshed once the modal window closes. Every command catches
 * and discards exceptions, so a failed lookup simply ends the command with nothing shown.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Galvalia.ViewModels
{
    public partial class detailventeViewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Works only for documents with Mytypeid 1, which is the order case in ShowMasterremise,
        /// and only when a line is selected outside add mode. It searches fichesuiveuses by the
        /// line's detccid to decide whether to build a new sheet or open the stored one.
        /// </summary>
        [Command]
        public void Createfichesuiveuse()
        {
            try
            {
                if (Mytypeid != 1)
                    return;

                // While ISADD is true, or with no selected line, no sheet can be attached, so the
                // command stops here.
                if (Selecteddet == null || ISADD == true)
                    return;
                var detccid = (long)Selecteddet.detccid;
                // AsNoTracking reads the row only to test existence and get its id and number; the
                // sheet view model loads its own copy.
                var det = mycontext.fichesuiveuses.AsNoTracking().Where(x => x.detccid == detccid).FirstOrDefault();
                if (det == null)
                {
                    // No PrimaryKey is given here, so the view model starts a new record, unlike
                    // the branch below.
                    var parameters = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo() { UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Developer, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                    var Vname = "fichesuiveuseView";
                    var win = fichesuiveuseViewModel.Create(null, parameters, Vname, Myclientid, detccid);
                    win.ParentViewModel = this;
                    win.Myclientid = Myclientid;
                    win.Myccid = Mydocumentid;
                    win.Mydetccid = detccid;
                    win.Myproduitid = SelectedProduct.produitid;
                    win.Myuniteventeid = Myuniteventeid;
                    win.Myqte = Myqte;
                    // The real quantities start equal to the ordered ones (Myqte, Mynbrunite)
                    // until the sheet changes them.
                    win.Myqtereel = Myqte;
                    win.Myqtevente = Mynbrunite;
                    win.Myqteventereel = Mynbrunite;

                    // The tab name is fixed for new sheets, so removing it first keeps at most one
                    // "new sheet" tab open.
                    DevAVDbViewModel.DefaultMenu.RemoveByid(Vname);

                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fichesuiveuseView() { DataContext = win }, $"Nouveau Fiche Suiveuse", Vname));

                }
                else
                {
                    var parameters = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo() { UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Developer, PrimaryKey = det.fichesuiveuseid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                    // The name includes the sheet id, so each stored sheet gets its own tab, and
                    // reopening replaces that same tab.
                    var Vname = $"fichesuiveuse {det.fichesuiveuseid}";
                    var win = fichesuiveuseViewModel.Create(null, parameters, Vname, Myclientid, detccid); win.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.RemoveByid(Vname);
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new fichesuiveuseView() { DataContext = win }, $"Fiche Suiveuse {det.fichesuiveusenumero}", Vname));

                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Always reads the invoice table with Mydocumentid and titles the dialog "Facture",
        /// whatever Mytypeid holds.
        /// </summary>
        [Command]
        public void Showmastersuspension()
        {
            try
            {
                long key = 0;
                string data = null;

                // If no invoice matches, FirstOrDefault yields null, the property access throws
                // and the catch ends the command.
                key = mycontext.cfactures.AsNoTracking().Where(x => x.cfactureid == Mydocumentid).FirstOrDefault().cfacturenumero;
                // A document number of 0 is taken to mean no saved document, so no dialog opens.
                if (key == 0)
                    return;
                var rr = new mastersuspension();
                var ssv = new mastersuspensionViewModel(rr);
                Dictionary<string, object> mylist = new Dictionary<string, object>();
                mylist.Add("documentid", Mydocumentid);
                data = "Facture";
                mylist.Add("Mytitle", $"{data} de Vente en suspension N° : {key}");
                mylist.Add("modeid", Mymode.modepieceid);
                mylist.Add("typeid", Mytypeid);

                ssv.getparams(mylist);
                rr.DataContext = ssv;
                rr.Closed += Rr_Closed;
                // ShowDialog blocks until the window closes; Rr_Closed then refreshes the parent.
                rr.ShowDialog();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Picks the header table by Mytypeid: 0 quote, 1 order, 2 delivery note, 3 invoice, 4
        /// ticket. Any other value leaves key at 0 and returns before any dialog opens.
        /// </summary>
        [Command]
        public void ShowMasterremise()
        {
            try
            {
            long key=0;
            decimal totalttc=0;
            decimal mixttc = 0;
            decimal totalht=0;
            decimal droittimbre=0;
            decimal remise=0;
            decimal vremise=0;
            decimal vremisettc=0;
            decimal totalbrutht = 0;
            string data = null;
                switch (Mytypeid)
                {
                    case 0:
                        var devis = mycontext.cdeviss.AsNoTracking().Where(x=>x.cdevisid==Mydocumentid).FirstOrDefault();
                        key = devis.cdevisnumero;
                        totalttc = devis.totalttc;
                        totalht = devis.totalnetht;
                        droittimbre = devis.droittimbre;
                        remise = devis.remise;
                        vremise = devis.vremise;
                        totalbrutht = devis.totalbrutht;
                        // With a positive discount rate, mixttc is rebuilt from the line totals,
                        // giving the TTC before the global discount; with no discount it equals
                        // the header total.
                        if (remise > 0)
                        {
                            // Every item in Listedets must be a detcdevis; otherwise the "as" cast
                            // yields null, the Sum throws and the catch ends the command. The
                            // stamp duty is added back so mixttc is on the same footing as
                            // totalttc.
                            mixttc = Listedets.Select(s => s as detcdevis).ToList().Sum(x => x.totalttc) + droittimbre;
                        }
                        else mixttc = totalttc;
                        data = "Devis";
                        break;
                    case 1:
                        var commande = mycontext.ccommandes.AsNoTracking().Where(x=>x.ccommandeid == Mydocumentid).FirstOrDefault();
                        key = commande.ccommandenumero;
                        totalttc = commande.totalttc;
                        totalht = commande.totalnetht;
                        remise = commande.remise;
                        vremise = commande.vremise;
                        // The order header's stamp duty is not read, so droittimbre stays 0 and no
                        // vremisettc is computed here.
                        totalbrutht = commande.totalbrutht;

                        data = "Commande";
                        if (remise > 0)
                        {
                            mixttc = Listedets.Select(s => s as detcc).ToList().Sum(x => x.totalttc);
                        }
                        else mixttc = totalttc;

                        break;
                    case 2:
                        var bl = mycontext.cbls.AsNoTracking().Where(x => x.cblid == Mydocumentid).FirstOrDefault();
                        key = bl.cblnumero;
                        totalttc = bl.totalttc;
                        totalht = bl.totalnetht;
                        remise = bl.remise;
                        vremise = bl.vremise;
                        totalbrutht = bl.totalbrutht;
                        if (remise > 0)
                        {
                            mixttc = Listedets.Select(s => s as detcbl).ToList().Sum(x => x.totalttc);
                        }
                        else mixttc = totalttc;

                        // The stamp is never read in this case, so droittimbre is 0 and this
                        // reduces to mixttc minus totalttc.
                        vremisettc = mixttc-totalttc-droittimbre;
                        data = "Bon de Livraison";
                        break;
                    case 3:
                        var facture = mycontext.cfactures.AsNoTracking().Where(x => x.cfactureid == Mydocumentid).FirstOrDefault();
                        key = facture.cfacturenumero;
                        totalttc = facture.totalttc;
                        totalht = facture.totalnetht;
                        droittimbre = facture.droittimbre;
                        remise = facture.remise;
                        vremise = facture.vremise;
                        totalbrutht = facture.totalbrutht;
                        if (remise > 0)
                        {
                            mixttc = Listedets.Select(s => s as detcfacture).ToList().Sum(x => x.totalttc) + droittimbre;
                        }
                        else mixttc = totalttc;

                        // Example: lines summing to 1000, stamp 1 and header totalttc 901 give
                        // mixttc 1001 and vremisettc 1001 - 901 - 1 = 99, the TTC value of the
                        // global discount.
                        vremisettc = mixttc - totalttc - droittimbre;
                        data = "Facture";
                        break;
                    case 4:
                        var ticket = mycontext.ctickets.AsNoTracking().Where(x => x.cticketid == Mydocumentid).FirstOrDefault();
                        key = ticket.cticketnumero;
                        totalttc = ticket.totalttc;
                        totalht = ticket.totalnetht;
                        remise = ticket.remise;
                        vremise = ticket.vremise;
                        totalbrutht = ticket.totalbrutht;

                        if (remise > 0)
                        {
                            mixttc = Listedets.Select(s => s as detcticket).ToList().Sum(x => x.totalttc);
                        }
                        else mixttc = totalttc;

                        // No stamp duty is read for tickets, so the subtraction of droittimbre
                        // removes 0.
                        vremisettc = mixttc - totalttc - droittimbre;
                        data = "Ticket";
                        break;

                }
                // This catches both an unhandled Mytypeid and a header whose number is 0.
                if (key == 0)
                    return;
                var rr = new masterremise();
                var ssv = new masterremiseViewModel(rr);
                Dictionary<string, object> mylist = new Dictionary<string, object>();

                mylist.Add("documentid", Mydocumentid);
                mylist.Add("Mytitle", $"{data} de Vente N° : {key}");
                // Myinitnet carries the discounted TTC, Myinitbrutnet the pre-discount mixttc, and
                // Myinitht the gross HT. The dialog reads these by key, so the key strings must
                // match what getparams expects.
                mylist.Add("Myinitnet", totalttc);
                mylist.Add("Myinitbrutnet", mixttc);
                mylist.Add("Myinithtnet", totalht);
                mylist.Add("Myinitpremise", remise);
                mylist.Add("Myinitvremise", vremise);
                mylist.Add("Myvremisettc", vremisettc);
                mylist.Add("typeid", Mytypeid);
                mylist.Add("Myinittimbre", droittimbre);
                mylist.Add("Myinitht", totalbrutht);

                ssv.getparams(mylist);
                rr.DataContext = ssv;
                rr.Closed += Rr_Closed;
                rr.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Shared by the suspension and discount dialogs so the detail view reloads after either
        /// one closes. A failure in Refreshparent is swallowed.
        /// </summary>
        private void Rr_Closed(object sender, EventArgs e)
        {
            try
            {
                Refreshparent();
            }
            catch (Exception)
            {
            }
        }

        public decimal Mytauxfodec { get; set; }
        public decimal Mytauxdc { get; set; }
        public decimal Mytauxtva { get; set; }
    }
}
