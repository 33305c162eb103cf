/*
 * Fills the multi-edit window's detail list with one document's lines for one product, and
 * computes a product's stock at a site as of a date. remplir_griddet reads the shared fields
 * Mytypeid, Mydocumentid and Myproduitid, picks the matching detail table in mycontext and stores
 * the rows in Listedets. getstockactuel opens its own departmentContext and either asks a database
 * function for the stock or sums signed quantities from the movement tables dated before the given
 * date. It copies its siteid argument into the shared Mysiteid field, which its queries then read.
 * Both methods swallow exceptions, so failures leave no trace beyond an emptied list or a zero
 * stock.
 */
using DevExpress.Data;
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.VisualBasic;
using Syncfusion.Windows.Controls.Input;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour editmultiple.xaml
    /// </summary>
    /// 

    public partial class editmultiple : Window
    {
        /// <summary>
        /// Document type ids of Mytypeid, numbered as editmultiple2 numbers them: sales 0 to 6
        /// (20 for cblt), stock exits 7, entries 8, transfers 9, purchases 12 to 18, inventory 99.
        /// </summary>
        enum _mytypedoc
        {
            /// <summary>
            /// Each value is cast to int and compared with Mytypeid in remplir_griddet; ids with no
            /// member here, such as 10, 11, 14 or 19, match no case there.
            /// </summary>
            dvtevente = 0,
            vcom = 1,
            outb = 2,
            outf = 3,
            outl = 4,
            outr = 5,
            outz = 6,
            outs = 7,
            ine = 8,
            OBT = 9,
            dvtea = 12,
            vfa = 13,
            inpb = 15,
            inff = 16,
            inr = 17,
            inz = 18,
            outt = 20,
            inventaire = 99
        }

        /// <summary>
        /// Rebuilds Listedets from the database for the current document type, document and
        /// product; a type id with no case leaves the list cleared, or null if it was null.
        /// </summary>
        private void remplir_griddet()
        {
            try
            {
                // While iseditcolor is set, the method returns before touching Listedets, so the
                // current rows stay as they are.
                if (iseditcolor)
                    return;
                // Clearing first means a failed query or an unmatched type id leaves an empty list
                // rather than the previous document's rows.
                if (Listedets != null)
                    Listedets.Clear();
                if (Listedets != null && Listedets.Any())
                    return;

                // Every case follows one pattern: filter the detail table by the document's id
                // column and Myproduitid, sort by ordre descending, convert the rows with that
                // entity's GetProduitInfo, and wrap the result in a new
                // ObservableCollection<object>.
                switch (Mytypeid)
                {

                    case (int)_mytypedoc.dvtevente:

                        // A new collection replaces the old instance instead of refilling it, so
                        // anything holding the previous Listedets reference does not see these
                        // rows.
                        Listedets = new ObservableCollection<object>(detcdevis.GetProduitInfo(mycontext.detcdeviss.Where(x => x.cdevisid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));

                        break;




                    case (int)_mytypedoc.vcom:

                        Listedets = new ObservableCollection<object>(detcc.GetProduitInfo(mycontext.detccs.Where(x => x.ccommandeid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));

                        break;




                    case (int)_mytypedoc.outb:
                        Listedets = new ObservableCollection<object>(detcbl.GetProduitInfo(mycontext.detcbls.Where(x => x.cblid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));
                        break;
                    // outt has the value 20, outside the 0 to 6 block, yet it is handled like the
                    // other sales documents, reading detcblts by cbltid.
                    case (int)_mytypedoc.outt:
                        Listedets = new ObservableCollection<object>(detcblt.GetProduitInfo(mycontext.detcblts.Where(x => x.cbltid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));
                        break;

                    case (int)_mytypedoc.outf:
                        Listedets = new ObservableCollection<object>(detcfacture.GetProduitInfo(mycontext.detcfactures.Where(x => x.cfactureid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));


                        break;

                    case (int)_mytypedoc.outr:
                        Listedets = new ObservableCollection<object>(detcbr.GetProduitInfo(mycontext.detcbrs.Where(x => x.cbrid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));

                        break;

                    case (int)_mytypedoc.outz:
                        Listedets = new ObservableCollection<object>(detcavoir.GetProduitInfo(mycontext.detcavoirs.Where(x => x.cavoirid
                        == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));

                        break;


                    case (int)_mytypedoc.outl:
                        Listedets = new ObservableCollection<object>(detcticket.GetProduitInfo(mycontext.detctickets.Where(x => x.cticketid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));

                        break;

                    case (int)_mytypedoc.dvtea:

                        Listedets = new ObservableCollection<object>(detfdevis.GetProduitInfo(mycontext.detfdeviss.Where(x => x.fdevisid
                        == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));

                        break;

                    case (int)_mytypedoc.vfa:

                        Listedets = new ObservableCollection<object>(detfc.GetProduitInfo(mycontext.detfcs.Where(x => x.fcommandeid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));

                        break;

                    case (int)_mytypedoc.inpb:
                        Listedets = new ObservableCollection<object>(detfbl.GetProduitInfo(mycontext.detfbls.Where(x => x.fblid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));
                        break;

                    case (int)_mytypedoc.inff:
                        // Only this query uses AsNoTracking, so these detffacture rows are not
                        // tracked by mycontext and edits made to them are not picked up by a later
                        // save on that context.
                        Listedets = new ObservableCollection<object>(detffacture.GetProduitInfo(mycontext.detffactures.AsNoTracking().Where(x => x.ffactureid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));


                        break;

                    case (int)_mytypedoc.inr:
                        Listedets = new ObservableCollection<object>(detfbr.GetProduitInfo(mycontext.detfbrs.Where(x => x.fbrid == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));

                        break;


                    case (int)_mytypedoc.inz:
                        Listedets = new ObservableCollection<object>(detfavoir.GetProduitInfo(mycontext.detfavoirs.Where(x => x.favoirid
                        == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));

                        break;

                    case (int)_mytypedoc.outs:
                        Listedets = new ObservableCollection<object>(detbonsortie.GetProduitInfo(mycontext.detbonsorties.Where(x => x.bonsortieid
                        == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));

                        break;

                    case (int)_mytypedoc.ine:
                        Listedets = new ObservableCollection<object>(detbonentree.GetProduitInfo(mycontext.detbonentrees.Where(x => x.bonentreeid
                        == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));

                        break;

                    case (int)_mytypedoc.OBT:
                        Listedets = new ObservableCollection<object>(detbontransfert.GetProduitInfo(mycontext.detbontransferts.Where(x => x.bontransfertid
                        == Mydocumentid && x.produitid == Myproduitid).OrderByDescending(x => x.ordre)));

                        break;

                    // Inventory lines go through GetdetinventaireInfo and, unlike every other
                    // case, are not sorted by ordre.
                    case (int)_mytypedoc.inventaire:
                        Listedets = new ObservableCollection<object>(detinventaire.GetdetinventaireInfo(mycontext.detinventaires.Where(x => x.inventaireid
                        == Mydocumentid && x.produitid == Myproduitid)));

                        break;
                }



            }
            catch (Exception)
            {


            }

        }


        /// <summary>
        /// Returns the quantity of prodid held at siteid from movements dated strictly before
        /// dateaffectation; movements on that exact instant are excluded, and any exception gives 0
        /// because result is only assigned after a query completes.
        /// </summary>
        decimal getstockactuel(long prodid, int siteid, DateTime dateaffectation, long produit2id = 0)
        {
            var result = 0m;

            try
            {
                // The LINQ filters below compare against the Mysiteid field, not the parameter, so
                // it must be set before they run; it stays changed after the call returns.
                Mysiteid = siteid;
                // A fresh context is created and disposed on every call, independent of mycontext
                // used by remplir_griddet.
                using (var db = new departmentContext())
                {
                    // With usestockdepart set, the stock comes from the database function
                    // getstockbydateid; the size and colour variant passes produit2id as an extra
                    // argument. FirstOrDefault yields 0 when no row comes back.
                    if (mydbinit.usestockdepart)
                    {

                        if (mydbinit.Istaillecouleur)
                            result = db.Database.SqlQuery<decimal>($"select getstockbydateid({prodid},{produit2id},{siteid},{dateaffectation})").AsEnumerable().FirstOrDefault();
                        else
                            result = db.Database.SqlQuery<decimal>($"select getstockbydateid({prodid},{siteid},{dateaffectation})").AsEnumerable().FirstOrDefault();

                    }
                    else
                    {
                        // Each movement sum is signed by the direction it moves stock: outgoing
                        // lines are negated, incoming ones kept positive. A produit2id of 0 (the
                        // default) makes the ternary true, so all variants count; a positive value
                        // keeps only that variant. Example: 100 from detfbls, 30 from detcbls and
                        // 5 from ticket lines with retour true gives 100 - 30 + 5 = 75.
                        var v10 = -db.detcbls.Where(x => x.produitid == prodid && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.cbl.cbldate < dateaffectation).Sum(x => x.qte);
                        // Ticket lines are split on retour: normal lines subtract (v9), lines
                        // flagged as returns add back (v12).
                        var v9 = -db.detctickets.Where(x => x.produitid == prodid && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.retour == false && x.cticket.cticketdate < dateaffectation).Sum(x => x.qte);
                        var v12 = db.detctickets.Where(x => x.produitid == prodid && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.retour == true && x.cticket.cticketdate < dateaffectation).Sum(x => x.qte);
                        // Only invoice lines with no detcblid are counted; lines carrying a
                        // detcblid add nothing here. The same rule holds for detcavoirs,
                        // detfavoirs and detffactures with their own link columns.
                        var v15 = -db.detcfactures.Where(x => x.produitid == prodid && (produit2id > 0 ? x.produit2id == produit2id : true) && x.detcblid == null && x.siteid == Mysiteid && x.cfacture.cfacturedate < dateaffectation).Sum(x => x.qte);
                        var v22 = db.detfbls.Where(x => x.produitid == prodid && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.fbl.fbldate < dateaffectation).Sum(x => x.qte);
                        var v23 = db.detffactures.Where(x => x.produitid == prodid && (produit2id > 0 ? x.produit2id == produit2id : true) && x.detfblid == null && x.siteid == Mysiteid && x.ffacture.ffacturedate < dateaffectation).Sum(x => x.qte);
                        var v24 = db.detcbrs.Where(x => x.produitid == prodid && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.cbr.cbrdate < dateaffectation).Sum(x => x.qte);

                        var v27 = -db.detfbrs.Where(x => x.produitid == prodid && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.fbr.fbrdate < dateaffectation).Sum(x => x.qte);

                        var v30 = db.detcavoirs.Where(x => x.produitid == prodid && (produit2id > 0 ? x.produit2id == produit2id : true) && x.detcbrid == null && x.siteid == Mysiteid && x.cavoir.cavoirdate < dateaffectation).Sum(x => x.qte);
                        var v33 = -db.detfavoirs.Where(x => x.produitid == prodid && (produit2id > 0 ? x.produit2id == produit2id : true) && x.detfbrid == null && x.siteid == Mysiteid && x.favoir.favoirdate < dateaffectation).Sum(x => x.qte);

                        var v36 = -db.detbonsorties.Where(x => x.produitid == prodid && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.bonsortie.bonsortiedate < dateaffectation).Sum(x => x.qte);
                        var v39 = db.detbonentrees.Where(x => x.produitid == prodid && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.bonentree.bonentreedate < dateaffectation).Sum(x => x.qte);

                        // A transfer line counts twice in the system: negative at its siteid (v40)
                        // and positive at siterecepteurid (v41), so a 10-unit move from site 1 to
                        // site 2 lowers site 1 by 10 and raises site 2 by 10.
                        var v40 = -db.detbontransferts.Where(x => x.produitid == prodid && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.bontransfert.bontransfertdate < dateaffectation).Sum(x => x.qte);
                        var v41 = db.detbontransferts.Where(x => x.produitid == prodid && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siterecepteurid == Mysiteid && x.bontransfert.bontransfertdate < dateaffectation).Sum(x => x.qte);


                        // Only validated inventory lines count, and their ecart is added as a
                        // correction rather than a quantity; the date column used is
                        // dateaffectaion.
                        var v43 = db.detinventaires.Where(x => x.produitid == prodid && (produit2id > 0 ? x.produit2id == produit2id : true) && x.siteid == Mysiteid && x.validee == true && x.dateaffectaion < dateaffectation).Sum(x => x.ecart);

                        // Each confirmed fiche adds qtereel divided by qteunitaire, or by 1 when
                        // qteunitaire is 0 or less; qtereel 50 with qteunitaire 10 adds 5. This
                        // sum and the two after it ignore produit2id.
                        var v59 = db.fichesuiveuses.Where(x => x.confirme && x.produitid == prodid && x.siteid == Mysiteid && x.fichesuiveusedate < dateaffectation).Sum(x => x.qtereel / (x.qteunitaire > 0 ? x.qteunitaire : 1));

                        // Confirmed detail lines of a fiche subtract their qtereel, dated by the
                        // parent fiche's date.
                        var v60 = -db.fichesuiveusedets.Where(x => x.confirme && x.produitid == prodid && x.siteid == Mysiteid && x.fichesuiveuse.fichesuiveusedate < dateaffectation).Sum(x => x.qtereel);

                        var v61 = -db.emballages.Where(x => x.confirme && x.produitid == prodid && x.siteid == Mysiteid && x.fichesuiveuse.fichesuiveusedate < dateaffectation).Sum(x => x.qte);

                        // The final stock is the plain sum of all eighteen signed terms; the order
                        // of the additions does not change the result.
                        result = v10 + v9 + v12 + v15 + v22 + v23 + v30 + v24 + v27 + v33 + v36 + v40 + v41 + v39 + v43 + v59 + v60 + v61;














                    }
                }
            }
            catch (Exception ex)
            {
            }
            // Reached both after success and after a caught exception, in which case the value is
            // still 0.
            return result;
        }
    }
}
