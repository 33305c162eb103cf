/*
 * Loads the detail rows of one product within one document into Listedets, and computes a
 * product's stock at a site as of a date. remplir_griddet reads the window's Mytypeid,
 * Mydocumentid and Myproduitid and queries through the shared mycontext. getstockactuel instead
 * opens its own departmentContext, overwrites Mysiteid, and adds up signed quantities from every
 * movement table. Both methods swallow exceptions. A failed load can leave Listedets cleared or
 * half-built, and a failed stock query returns 0.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Syncfusion.Windows.Controls.Grid;
using Syncfusion.Windows.Shared;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.Native;
using System.Collections.ObjectModel;
using System.ComponentModel.DataAnnotations;
using Syncfusion.UI.Xaml.Grid;
using DevExpress.Mvvm.UI.Interactivity;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour editmultiple2.xaml
    /// </summary>
    public partial class editmultiple2 : Window
    {
        /// <summary>
        /// Bound source for the detail grid. Each remplir_griddet call clears the current instance
        /// and then assigns a new one, so code still holding the old collection sees it emptied
        /// rather than refilled.
        /// </summary>
        public ObservableCollection<object> Listedets { get; set; }

        /// <summary>
        /// Picks the detail entity set from Mytypeid and filters it to rows whose document id
        /// equals Mydocumentid and whose produitid equals Myproduitid. The matching GetProduitInfo
        /// shapes the result, and it becomes the new Listedets.
        /// </summary>
        private void remplir_griddet()
        {
            try
            {
                // Listedets is null before the first load, so Clear is skipped then.
                if (Listedets != null)
                {
                    Listedets.Clear();
                }
                // Most cases order rows by ordre descending, so the highest ordre comes first. A
                // Mytypeid with no case leaves Listedets cleared, or still null on a first call.
                switch (Mytypeid)
                {
                    case 0:
                        Listedets = new ObservableCollection<object>(Model.detcdevis.GetProduitInfo(mycontext.detcdeviss.Where(x => x.cdevisid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));
                        break;
                    case 1:
                        Listedets = new ObservableCollection<object>(Model.detcc.GetProduitInfo(mycontext.detccs.Where(x => x.ccommandeid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));

                        break;
                    case 2:
                        Listedets = new ObservableCollection<object>(Model.detcbl.GetProduitInfo(mycontext.detcbls.Where(x => x.cblid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));
                        break;
                    case 20:
                        Listedets = new ObservableCollection<object>(Model.detcblt.GetProduitInfo(mycontext.detcblts.Where(x => x.cbltid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));
                        break;
                    case 3:
                        Listedets = new ObservableCollection<object>(Model.detcfacture.GetProduitInfo(mycontext.detcfactures.Where(x => x.cfactureid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));
                        break;
                    case 5:
                        Listedets = new ObservableCollection<object>(Model.detcbr.GetProduitInfo(mycontext.detcbrs.Where(x => x.cbrid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));
                        break;
                    case 6:
                        Listedets = new ObservableCollection<object>(Model.detcavoir.GetProduitInfo(mycontext.detcavoirs.Where(x => x.cavoirid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));
                        break;
                    case 4:
                        Listedets = new ObservableCollection<object>(Model.detcticket.GetProduitInfo(mycontext.detctickets.Where(x => x.cticketid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));
                        break;
                    case 12:
                        Listedets = new ObservableCollection<object>(Model.detfdevis.GetProduitInfo(mycontext.detfdeviss.Where(x => x.fdevisid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));
                        break;
                    case 13:
                        Listedets = new ObservableCollection<object>(Model.detfc.GetProduitInfo(mycontext.detfcs.Where(x => x.fcommandeid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));

                        break;
                    case 15:
                        Listedets = new ObservableCollection<object>(Model.detfbl.GetProduitInfo(mycontext.detfbls.Where(x => x.fblid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));
                        break;
                    case 16:
                        // Only this case uses AsNoTracking. The supplier-invoice rows it returns
                        // are not tracked by mycontext, so edits to them are not picked up by a
                        // later SaveChanges on that context.
                        Listedets = new ObservableCollection<object>(Model.detffacture.GetProduitInfo(mycontext.detffactures.AsNoTracking().Where(x => x.ffactureid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));
                        break;
                    case 17:
                        Listedets = new ObservableCollection<object>(Model.detfbr.GetProduitInfo(mycontext.detfbrs.Where(x => x.fbrid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));
                        break;
                    case 18:
                        Listedets = new ObservableCollection<object>(Model.detfavoir.GetProduitInfo(mycontext.detfavoirs.Where(x => x.favoirid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));
                        break;
                    case 7:
                        Listedets = new ObservableCollection<object>(Model.detbonsortie.GetProduitInfo(mycontext.detbonsorties.Where(x => x.bonsortieid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));
                        break;
                    case 8:
                        Listedets = new ObservableCollection<object>(Model.detbonentree.GetProduitInfo(mycontext.detbonentrees.Where(x => x.bonentreeid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));
                        break;
                    case 9:
                        // The transfer cases (9 and 10) call GetProduitInfo with a second
                        // argument, passed here as null.
                        Listedets = new ObservableCollection<object>(Model.detbontransfert.GetProduitInfo(mycontext.detbontransferts.Where(x => x.bontransfertid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre), null));
                        break;
                    case 10:
                        Listedets = new ObservableCollection<object>(Model.detdemandetransfert.GetProduitInfo(mycontext.detdemandetransferts.Where(x => x.demandetransfertid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre), null));
                        break;
                    case 99:
                        // Inventory uses GetdetinventaireInfo and applies no ordering, so row
                        // order is whatever the query returns.
                        Listedets = new ObservableCollection<object>(Model.detinventaire.GetdetinventaireInfo(mycontext.detinventaires.Where(x => x.inventaireid == Mydocumentid && x.produitid == Myproduitid)));
                        break;


                    // Cases 11, 14 and 19 load nothing, so the grid stays empty for those types.
                    case 11:
                        break;
                    case 14:
                        break;
                    case 19:
                        break;



                }
            }
            catch (Exception ex)
            {

            }



        }

        /// <summary>
        /// Returns the stock of prodid at siteid from movements dated strictly before
        /// dateaffectation. Rows on that exact date and time are excluded. A produit2id of 0
        /// matches every produit2id, and any other value restricts the sales, purchase, return,
        /// credit, slip, transfer and inventory sums to that produit2id.
        /// </summary>
        private decimal getstockactuel(long prodid, int siteid, DateTime dateaffectation, long produit2id = 0)
        {
            // myres is assigned only after every query has succeeded, so any exception in a query
            // returns 0, not a partial total.
            decimal myres = 0;
            try
            {
                // Side effect: the window's Mysiteid field is overwritten, and the queries read
                // the site from that field rather than from the parameter.
                Mysiteid = siteid;
                // A separate context scoped to this call, so the stock figure does not depend on
                // entities loaded or modified in mycontext.
                using (Model.departmentContext db1 = new Model.departmentContext())
                {
                    // Sign convention: results of negated sums lower stock and the others raise
                    // it. Here detcbls quantities are subtracted.
                    var mybls = -db1.detcbls.Where(x => x.produitid == prodid && (produit2id != 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.cbl.cbldate < dateaffectation).Sum(x => x.qte);
                    // Tickets are split by retour: lines with retour false are subtracted, and
                    // lines with retour true are added back in the next query.
                    var mytickets = -db1.detctickets.Where(x => x.produitid == prodid && (produit2id != 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.retour == false && x.cticket.cticketdate < dateaffectation).Sum(x => x.qte);
                    var myretourtickets = db1.detctickets.Where(x => x.produitid == prodid && (produit2id != 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.retour == true && x.cticket.cticketdate < dateaffectation).Sum(x => x.qte);
                    // Only customer invoice lines with no detcblid count. Invoice lines that carry
                    // a detcblid are left out of this sum.
                    var factures = -db1.detcfactures.Where(x => x.produitid == prodid && (produit2id != 0 ? x.produit2id == produit2id : true) && x.detcblid == null && x.siteid == Mysiteid && x.cfacture.cfacturedate < dateaffectation).Sum(x => x.qte);
                    var fbls = db1.detfbls.Where(x => x.produitid == prodid && (produit2id != 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.fbl.fbldate < dateaffectation).Sum(x => x.qte);
                    // Same rule on the purchase side: only supplier invoice lines with no detfblid
                    // are added.
                    var ffactures = db1.detffactures.Where(x => x.produitid == prodid && (produit2id != 0 ? x.produit2id == produit2id : true) && x.detfblid == null && x.siteid == Mysiteid && x.ffacture.ffacturedate < dateaffectation).Sum(x => x.qte);
                    var mydetcbrs = db1.detcbrs.Where(x => x.produitid == prodid && (produit2id != 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.cbr.cbrdate < dateaffectation).Sum(x => x.qte);
                    var mydetfbrs = -db1.detfbrs.Where(x => x.produitid == prodid && (produit2id != 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.fbr.fbrdate < dateaffectation).Sum(x => x.qte);
                    // Only detcavoirs lines without a detcbrid are added. The same filter on
                    // detfbrid applies to detfavoirs below, which are subtracted.
                    var mydetcavoirs = db1.detcavoirs.Where(x => x.produitid == prodid && (produit2id != 0 ? x.produit2id == produit2id : true) && x.detcbrid == null && x.siteid == Mysiteid && x.cavoir.cavoirdate < dateaffectation).Sum(x => x.qte);
                    var mydetfavoirs = -db1.detfavoirs.Where(x => x.produitid == prodid && (produit2id != 0 ? x.produit2id == produit2id : true) && x.detfbrid == null && x.siteid == Mysiteid && x.favoir.favoirdate < dateaffectation).Sum(x => x.qte);
                    var mybonsorties = -db1.detbonsorties.Where(x => x.produitid == prodid && (produit2id != 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.bonsortie.bonsortiedate < dateaffectation).Sum(x => x.qte);
                    var mybonentrees = db1.detbonentrees.Where(x => x.produitid == prodid && (produit2id != 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.bonentree.bonentreedate < dateaffectation).Sum(x => x.qte);
                    // Transfers are counted twice: subtracted when this site is siteid and added
                    // when it is siterecepteurid. For a 5-unit transfer from site 2 to site 3,
                    // site 2 gets −5 and site 3 gets +5. If both ids are the same site, the net is
                    // 0.
                    var mybontransfertssource = -db1.detbontransferts.Where(x => x.produitid == prodid && (produit2id != 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.bontransfert.bontransfertdate < dateaffectation).Sum(x => x.qte);
                    var mybontransfertsdest = db1.detbontransferts.Where(x => x.produitid == prodid && (produit2id != 0 ? x.produit2id == produit2id : true) && x.siterecepteurid == Mysiteid && x.bontransfert.bontransfertdate < dateaffectation).Sum(x => x.qte);
                    
                    //Inventaire
                    var myinventaire = db1.detinventaires.Where(x => x.produitid == prodid && (produit2id != 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.validee == true && x.dateaffectaion < dateaffectation).Sum(x => x.ecart);

                    // Adds confirmed fichesuiveuses as qtereel divided by qteunitaire, using 1
                    // when qteunitaire is 0 or negative so the division cannot fail. For qtereel
                    // 120 and qteunitaire 12, this adds 10. This and the next two queries ignore
                    // produit2id.
                    var myedecc = db1.fichesuiveuses.Where(x => x.confirme == true && x.produitid == prodid && x.siteid == Mysiteid && x.fichesuiveusedate < dateaffectation).Sum(x => x.qtereel / (x.qteunitaire > 0 ? x.qteunitaire : 1));
                    // Confirmed fichesuiveusedets lines are subtracted, dated by their parent
                    // fichesuiveuse.
                    var myecart = -db1.fichesuiveusedets.Where(x => x.confirme == true && x.produitid == prodid && x.siteid == Mysiteid && x.fichesuiveuse.fichesuiveusedate < dateaffectation).Sum(x=>x.qtereel);
                    // Confirmed emballages are subtracted, also dated by their linked
                    // fichesuiveuse.
                    var emb = -db1.emballages.Where(x => x.confirme == true && x.produitid == prodid && x.siteid == Mysiteid && x.fichesuiveuse.fichesuiveusedate < dateaffectation).Sum(z=>z.qte);
                    // Every sum already carries its sign, so the total is a plain addition. For
                    // example, bonentrees 100, bls −30, transfers in 10, and inventory ecart −2
                    // with every other sum at 0 gives 78.
                    myres = mybls + mytickets + myretourtickets + factures + fbls + ffactures + myedecc + mydetcbrs + mydetfbrs + mydetfavoirs + mybonsorties + mybonentrees + mybontransfertssource + mybontransfertsdest+myinventaire + myecart + emb +mydetcavoirs;


                }
            }
            catch (Exception ex)
            {

            }
            // Stays 0 when there are no matching rows, or when any query throws.
            return myres;
        }
    }
}
