/*
 * Adds the rows picked in gridprod as new lines of an existing document, and keeps footer totals
 * for that same selection. save takes the selected MyDocumentInfodet rows and finds the target
 * document's highest line order. It prices each row against its produit record, then inserts one
 * detail entity per row into the table chosen by MyTypedocument, all in one transaction on a fresh
 * departmentContext. save relies on MyTypedocument, Mydocumentid, Mysiteid and Mysite2id already
 * holding the target document's values. calculTotal sums count, quantity and amounts over the
 * selection. SelectedTypeClon and lstMyDocumentInfodet announce their changes through
 * RaisePropertyChanged.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;

namespace Galvalia.Views
{
    public partial class clonageView : Window
    {

        /// <summary>
        /// Appends the rows selected in gridprod to the document given by MyTypedocument and
        /// Mydocumentid. Each new line is numbered after that document's current highest order, and
        /// its discount, tax and purchase-cost amounts are worked out before saving.
        /// </summary>
        public void save(GridControl obj)
        {
            try
            {
                // Reads the same gridprod selection that calculTotal sums, so the rows inserted
                // are the ones counted in the footer at the moment of the click.
                System.Collections.IList selectedItems = this.gridprod.SelectedItems;
                // With nothing selected the method returns before a context or transaction is
                // opened.
                if (selectedItems == null || selectedItems.Count == 0)
                { return; }


                // The new departmentContext owns both the transaction and every entity added
                // below. The using block disposes it after the commit or the rollback, so nothing
                // tracked here outlives this call.
                using (departmentContext context = new departmentContext())
                {

                    // Covers the order lookup, the pricing and the insert loop as well as
                    // SaveChanges, so a failure in any of those steps takes the rollback path
                    // below instead of reaching the outer message box.
                    try
                    {
                        // Set before any database work starts. It is cleared, with a notification,
                        // after the commit further down.
                        IsBusy = true;

                        // Every line added below is saved in one transaction. Either the whole
                        // batch is kept or none of it is.
                        context.Database.BeginTransaction();

                        // Stays 0 when the target document has no lines yet, so the first new line
                        // gets order 1. Otherwise numbering carries on from the highest existing
                        // order.
                        int ordre = 0;
                        // The document type string picks both the detail table and its foreign-key
                        // column. A type not listed here leaves the order at 0, and later no line
                        // is added.
                        switch (MyTypedocument)
                        {
                            // Each case runs the same filter twice, once for the check that
                            // mycalcul.Count is above zero and once for Max. Max only runs after
                            // that check, because Max over no rows has no int to return. These
                            // reads go through mycontext, a context separate from the local one
                            // that holds the transaction, so they are not part of it. Example:
                            // existing orders 1, 2 and 5 give ordre 5, and the first new line gets
                            // 6.
                            case "cfacture":
                                if (mycalcul.Count(mycontext.detcfactures.Where(x => x.cfactureid == Mydocumentid)) > 0) { ordre = mycontext.detcfactures.Where(x => x.cfactureid == Mydocumentid).Max(m => m.ordre); }
                                break;
                            // Numbering for cdevis reads detcdeviss. The matching insert branch
                            // below leaves siteid and date unset on these lines.
                            case "cdevis":
                                if (mycalcul.Count(mycontext.detcdeviss.Where(x => x.cdevisid == Mydocumentid)) > 0) { ordre = mycontext.detcdeviss.Where(x => x.cdevisid == Mydocumentid).Max(m => m.ordre); }
                                break;
                            case "cbl":
                                if (mycalcul.Count(mycontext.detcbls.Where(x => x.cblid == Mydocumentid)) > 0) { ordre = mycontext.detcbls.Where(x => x.cblid == Mydocumentid).Max(m => m.ordre); }
                                break;
                            // The table and key names do not always follow the type string (detccs
                            // for ccommande). Adding a type means naming its table and key column
                            // by hand in this switch and in the insert switch.
                            case "ccommande":
                                if (mycalcul.Count(mycontext.detccs.Where(x => x.ccommandeid == Mydocumentid)) > 0) { ordre = mycontext.detccs.Where(x => x.ccommandeid == Mydocumentid).Max(m => m.ordre); }
                                break;
                            // ffacture numbers its lines the same way as the other types. Its
                            // insert branch, like several others, stores no purchase amounts.
                            case "ffacture":
                                if (mycalcul.Count(mycontext.detffactures.Where(x => x.ffactureid == Mydocumentid)) > 0) { ordre = mycontext.detffactures.Where(x => x.ffactureid == Mydocumentid).Max(m => m.ordre); }
                                break;
                            case "fbl":
                                if (mycalcul.Count(mycontext.detfbls.Where(x => x.fblid == Mydocumentid)) > 0) { ordre = mycontext.detfbls.Where(x => x.fblid == Mydocumentid).Max(m => m.ordre); }
                                break;
                            // fdevis numbering reads detfdeviss. Its insert branch sets the fewest
                            // fields of all: no siteid, no date and no purchase amounts.
                            case "fdevis":
                                if (mycalcul.Count(mycontext.detfdeviss.Where(x => x.fdevisid == Mydocumentid)) > 0) { ordre = mycontext.detfdeviss.Where(x => x.fdevisid == Mydocumentid).Max(m => m.ordre); }
                                break;
                            // As with ccommande, the table name detfcs is shortened from the type
                            // string while the key column is fcommandeid.
                            case "fcommande":
                                if (mycalcul.Count(mycontext.detfcs.Where(x => x.fcommandeid == Mydocumentid)) > 0) { ordre = mycontext.detfcs.Where(x => x.fcommandeid == Mydocumentid).Max(m => m.ordre); }
                                break;
                            // The filter uses only the transfer document's id. The receiving site
                            // Mysite2id plays no part in numbering, so orders continue over all
                            // lines of that transfer.
                            case "bontransfert":
                                if (mycalcul.Count(mycontext.detbontransferts.Where(x => x.bontransfertid == Mydocumentid)) > 0) { ordre = mycontext.detbontransferts.Where(x => x.bontransfertid == Mydocumentid).Max(m => m.ordre); }
                                break;
                            case "cblt":
                                if (mycalcul.Count(mycontext.detcblts.Where(x => x.cbltid == Mydocumentid)) > 0) { ordre = mycontext.detcblts.Where(x => x.cbltid == Mydocumentid).Max(m => m.ordre); }
                                break;
                            case "cbr":
                                if (mycalcul.Count(mycontext.detcbrs.Where(x => x.cbrid == Mydocumentid)) > 0) { ordre = mycontext.detcbrs.Where(x => x.cbrid == Mydocumentid).Max(m => m.ordre); }
                                break;
                            case "cavoir":
                                if (mycalcul.Count(mycontext.detcavoirs.Where(x => x.cavoirid == Mydocumentid)) > 0) { ordre = mycontext.detcavoirs.Where(x => x.cavoirid == Mydocumentid).Max(m => m.ordre); }
                                break;
                            case "fbr":
                                if (mycalcul.Count(mycontext.detfbrs.Where(x => x.fbrid == Mydocumentid)) > 0) { ordre = mycontext.detfbrs.Where(x => x.fbrid == Mydocumentid).Max(m => m.ordre); }
                                break;
                            case "favoir":
                                if (mycalcul.Count(mycontext.detfavoirs.Where(x => x.favoirid == Mydocumentid)) > 0) { ordre = mycontext.detfavoirs.Where(x => x.favoirid == Mydocumentid).Max(m => m.ordre); }
                                break;
                            // The fifteen type strings here are the same fifteen that the insert
                            // switch handles. A type added to only one switch would either start
                            // numbering at 0 for a document that already has lines, or get an
                            // order number but no inserted line.
                            case "cticket":
                                if (mycalcul.Count(mycontext.detctickets.Where(x => x.cticketid == Mydocumentid)) > 0) { ordre = mycontext.detctickets.Where(x => x.cticketid == Mydocumentid).Max(m => m.ordre); }
                                break;

                        }

                        // Rows are handled in the order SelectedItems lists them, so their order
                        // numbers follow that order. For a type matched by neither switch, the
                        // loop still looks up each product and reports the missing ones, and then
                        // an empty batch is committed.
                        foreach (var selectedItem in selectedItems)
                        {
                            // Every selected grid row is expected to be a MyDocumentInfodet. The
                            // cast yields null for any other row type.
                            MyDocumentInfodet det = selectedItem as MyDocumentInfodet;

                            // The number is taken before the product lookup. A line whose product
                            // is missing still uses up a number, which leaves a gap in the order.
                            ordre = ordre + 1;
                            // The product is read through the local context that owns the
                            // transaction. If det is null, reading det.produitid throws, which
                            // goes to the rollback handler and drops every line of the batch, not
                            // just this row.
                            var prods = context.produits.Where(x => x.produitid == det.produitid).FirstOrDefault();
                            // A missing product is reported and skipped. The loop goes on and the
                            // other lines are still saved in the same transaction.
                            if (prods == null) { DXMessageBox.Show("Produit id " + det.produitid.ToString() + " n'existe pas"); }
                            else
                            {
                                // A transfer line always takes the product's current sale price.
                                // The price carried on the picked line is discarded, so every
                                // amount below is worked from ht_vente.
                                if (MyTypedocument == "bontransfert") {det.ht = prods.ht_vente;  }
                                // These values are worked out afresh for each row from det's own
                                // fields and its produit record. det is the grid row object
                                // itself, so the sale price written to it for a transfer stays on
                                // that row after saving. Example with a last purchase price:
                                // dernachat 48, dcachat 2 and fodecachat 1 give htachat 48 × 1.03
                                // = 49.44, and remise_achat plays no part.
                                decimal totht, tva, taxe1, taxe2,ttc,totttc, totalhtnet, totalttc, htachat, ttcachat;
                                // Line net before tax, with remise as a percentage off the unit
                                // price. Example: qte 2, ht 100, remise 10 gives 2 × 100 × 0.9 =
                                // 180.
                                totht = det.qte * det.ht * (1 - (det.remise / 100));
                                // VAT is charged on the net plus taxe1 and taxe2, not on the net
                                // alone. Example: net 180, taxe1 1, taxe2 0, tva 19 gives 180 ×
                                // 1.01 × 0.19 = 34.542.
                                tva = totht * (1 + (det.taxe1 + det.taxe2) / 100) * (det.tva / 100);
                                // Each extra tax is a percentage of the discounted net, not of the
                                // gross amount. Example: net 180 with taxe1 1 gives 1.8.
                                taxe1 = totht * (det.taxe1 / 100);
                                // Same base as taxe1, so taxe2 0 gives 0. Only taxe1, taxe2 and
                                // VAT get amounts here. The taxe3 and taxe4 amounts are copied
                                // from the picked row as vtaxe3 and vtaxe4, and remise2 enters
                                // none of these sums.
                                taxe2 = totht * (det.taxe2 / 100);

                                // Unit price including all taxes, with no discount applied.
                                // Example: ht 100, taxe1 1, taxe2 0, tva 19 gives 100 × 1.01 ×
                                // 1.19 = 120.19.
                                ttc = det.ht * (1 + (det.taxe1 + det.taxe2) / 100) * (1 + (det.tva / 100));
                                // Gross line amount before discount. It is stored in totalht,
                                // while the discounted amount totht goes to totalhtnet. Example: 2
                                // × 100 = 200.
                                totalhtnet =  det.qte * det.ht;
                                // Gross line amount before discount with all taxes. Example: 200 × 1.01 × 1.19 = 240.38.
                                totalttc = totalhtnet * (1 + (det.taxe1 + det.taxe2) / 100) * (1 + (det.tva / 100));
                                // Discounted line total including all taxes, with the same
                                // stacking as the VAT amount. Example: 180 × 1.01 × 1.19 =
                                // 216.342.
                                totttc = totht * (1 + (det.taxe1 + det.taxe2) / 100) * (1 + (det.tva / 100));
                                // Purchase cost before VAT. For typeproduitid 3 it is cout_revient
                                // as it stands, with no uplift. Otherwise the last purchase price
                                // is used when it is above zero, else the list purchase price less
                                // remise_achat. The dcachat and fodecachat percentages are then
                                // added on top. Example: ht_achat 50, remise_achat 10, dcachat 2,
                                // fodecachat 1 gives 45 × 1.03 = 46.35.
                                htachat = (prods.typeproduitid == 3) ? prods.cout_revient :    (prods.dernachat > 0 ? prods.dernachat : prods.ht_achat * (1- prods.remise_achat / 100)) * (1 + (prods.dcachat + prods.fodecachat) / 100) ;
                                // Same source price as htachat plus purchase VAT. Unlike htachat,
                                // the typeproduitid 3 branch also applies the dcachat and
                                // fodecachat uplift here. Example: 46.35 × 1.19 = 55.1565.
                                ttcachat = (prods.typeproduitid == 3) ? prods.cout_revient * (1 + (prods.dcachat + prods.fodecachat) / 100) * (1 + (prods.tvaachat / 100)) : (prods.dernachat > 0 ? prods.dernachat : prods.ht_achat * (1 - prods.remise_achat / 100)) * (1 + (prods.dcachat + prods.fodecachat) / 100)* (1 + (prods.tvaachat / 100));
                                 // The amounts above are computed once and reused by every branch.
                                 // The branches differ only in the target table, whether siteid,
                                 // date and the purchase amounts are set, and the receiving site
                                 // for transfers.
                                 switch (MyTypedocument)
                                {
                                    // This branch sets the full field set: siteid, a DateTime.Now
                                    // stamp, the running order and both purchase amounts. The
                                    // stamp is taken as each entity is built, so lines of one
                                    // batch can carry slightly different times. Example for
                                    // typeproduitid 3 with cout_revient 40, dcachat 2, fodecachat
                                    // 1 and tvaachat 19: htachat is 40 and ttcachat is 40 × 1.03 ×
                                    // 1.19 = 49.028.
                                    case "cfacture":
                                        context.detcfactures.Add(new detcfacture()
                                        {
                                            cfactureid = Mydocumentid,
                                            produitid = det.produitid,
                                            taxefamilleid = det.taxefamille,
                                            qte = det.qte,
                                            ht = det.ht,
                                            ttc = ttc,
                                            totalht = totalhtnet,
                                            totalhtnet = totht,
                                            totalttc = totalttc,
                                            totalttcnet = totttc,
                                            remise = det.remise,
                                            remise2 = det.remise2,
                                            tva = det.tva,
                                            vtva = tva,
                                            taxe1 = det.taxe1,
                                            vtaxe1 = taxe1,
                                            taxe2 = det.taxe2,
                                            vtaxe2 = taxe2,
                                            taxe3 = det.taxe3,
                                            vtaxe3 = det.vtaxe3,
                                            taxe4 = det.taxe4,
                                            vtaxe4 = det.vtaxe4,
                                            siteid = Mysiteid,
                                            date = DateTime.Now,
                                            ordre = ordre,
                                            description = det.description,
                                            htachat = htachat,
                                            ttcachat= ttcachat
                                        });
                                        break;
                                    // Stores htachat and ttcachat but leaves siteid and date
                                    // unset, so those fields keep whatever the new detcdevis
                                    // starts with.
                                    case "cdevis":
                                        context.detcdeviss.Add(new detcdevis()
                                        {
                                            cdevisid = Mydocumentid,
                                            produitid = det.produitid,
                                            taxefamilleid = det.taxefamille,
                                            qte = det.qte,
                                            ht = det.ht,
                                            ttc = ttc,
                                            totalht = totalhtnet,
                                            totalhtnet = totht,
                                            totalttc = totalttc,
                                            totalttcnet = totttc,
                                            remise = det.remise,
                                            remise2 = det.remise2,
                                            tva = det.tva,
                                            vtva = tva,
                                            taxe1 = det.taxe1,
                                            vtaxe1 = taxe1,
                                            taxe2 = det.taxe2,
                                            vtaxe2 = taxe2,
                                            taxe3 = det.taxe3,
                                            vtaxe3 = det.vtaxe3,
                                            taxe4 = det.taxe4,
                                            vtaxe4 = det.vtaxe4,
                                            ordre = ordre,
                                            description = det.description,
                                            htachat = htachat,
                                            ttcachat = ttcachat
                                        });
                                        break;
                                    // Same field set as cfacture, purchase amounts included. Only
                                    // the target table and the cblid key differ.
                                    case "cbl":
                                        context.detcbls.Add(new detcbl()
                                        {
                                            cblid = Mydocumentid,
                                            produitid = det.produitid,
                                            taxefamilleid = det.taxefamille,
                                            qte = det.qte,
                                            ht = det.ht,
                                            ttc = ttc,
                                            totalht = totalhtnet,
                                            totalhtnet = totht,
                                            totalttc = totalttc,
                                            totalttcnet = totttc,
                                            remise = det.remise,
                                            remise2 = det.remise2,
                                            tva = det.tva,
                                            vtva = tva,
                                            taxe1 = det.taxe1,
                                            vtaxe1 = taxe1,
                                            taxe2 = det.taxe2,
                                            vtaxe2 = taxe2,
                                            taxe3 = det.taxe3,
                                            vtaxe3 = det.vtaxe3,
                                            taxe4 = det.taxe4,
                                            vtaxe4 = det.vtaxe4,
                                            siteid = Mysiteid,
                                            date = DateTime.Now,
                                            ordre = ordre,
                                            description = det.description,
                                            htachat = htachat,
                                            ttcachat = ttcachat
                                        });
                                        break;
                                    // Same field set as cfacture, including siteid, date and both
                                    // purchase amounts. The key column on detcc is ccommandeid.
                                    case "ccommande":
                                        context.detccs.Add(new detcc()
                                        {
                                            ccommandeid = Mydocumentid,
                                            produitid = det.produitid,
                                            taxefamilleid = det.taxefamille,
                                            qte = det.qte,
                                            ht = det.ht,
                                            ttc = ttc,
                                            totalht = totalhtnet,
                                            totalhtnet = totht,
                                            totalttc = totalttc,
                                            totalttcnet = totttc,
                                            remise = det.remise,
                                            remise2 = det.remise2,
                                            tva = det.tva,
                                            vtva = tva,
                                            taxe1 = det.taxe1,
                                            vtaxe1 = taxe1,
                                            taxe2 = det.taxe2,
                                            vtaxe2 = taxe2,
                                            taxe3 = det.taxe3,
                                            vtaxe3 = det.vtaxe3,
                                            taxe4 = det.taxe4,
                                            vtaxe4 = det.vtaxe4,
                                            siteid = Mysiteid,
                                            date = DateTime.Now,
                                            ordre = ordre,
                                            description = det.description,
                                            htachat = htachat,
                                            ttcachat = ttcachat
                                        });
                                        break;
                                    // Stores siteid and date but no htachat or ttcachat, so the
                                    // purchase figures worked out above go unused for this type.
                                    // The same holds for fcommande, fbl, fbr, favoir, cbr, cavoir
                                    // and bontransfert.
                                    case "ffacture":
                                        context.detffactures.Add(new detffacture()
                                        {
                                            ffactureid = Mydocumentid,
                                            produitid = det.produitid,
                                            taxefamilleid = det.taxefamille,
                                            qte = det.qte,
                                            ht = det.ht,
                                            ttc = ttc,
                                            totalht = totalhtnet,
                                            totalhtnet = totht,
                                            totalttc = totalttc,
                                            totalttcnet = totttc,
                                            remise = det.remise,
                                            remise2 = det.remise2,
                                            tva = det.tva,
                                            vtva = tva,
                                            taxe1 = det.taxe1,
                                            vtaxe1 = taxe1,
                                            taxe2 = det.taxe2,
                                            vtaxe2 = taxe2,
                                            taxe3 = det.taxe3,
                                            vtaxe3 = det.vtaxe3,
                                            taxe4 = det.taxe4,
                                            vtaxe4 = det.vtaxe4,
                                            siteid = Mysiteid,
                                            date = DateTime.Now,
                                            ordre = ordre,
                                            description = det.description
                                        });
                                        break;
                                    // Field set matches ffacture: siteid and date are kept and the
                                    // purchase amounts are not stored.
                                    case "fcommande":
                                        context.detfcs.Add(new detfc()
                                        {
                                            fcommandeid = Mydocumentid,
                                            produitid = det.produitid,
                                            taxefamilleid = det.taxefamille,
                                            qte = det.qte,
                                            ht = det.ht,
                                            ttc = ttc,
                                            totalht = totalhtnet,
                                            totalhtnet = totht,
                                            totalttc = totalttc,
                                            totalttcnet = totttc,
                                            remise = det.remise,
                                            remise2 = det.remise2,
                                            tva = det.tva,
                                            vtva = tva,
                                            taxe1 = det.taxe1,
                                            vtaxe1 = taxe1,
                                            taxe2 = det.taxe2,
                                            vtaxe2 = taxe2,
                                            taxe3 = det.taxe3,
                                            vtaxe3 = det.vtaxe3,
                                            taxe4 = det.taxe4,
                                            vtaxe4 = det.vtaxe4,
                                            siteid = Mysiteid,
                                            date = DateTime.Now,
                                            ordre = ordre,
                                            description = det.description
                                        });
                                        break;
                                    // Field set matches ffacture. Only the detfbls table and the
                                    // fblid key differ.
                                    case "fbl":
                                        context.detfbls.Add(new detfbl()
                                        {
                                            fblid = Mydocumentid,
                                            produitid = det.produitid,
                                            taxefamilleid = det.taxefamille,
                                            qte = det.qte,
                                            ht = det.ht,
                                            ttc = ttc,
                                            totalht = totalhtnet,
                                            totalhtnet = totht,
                                            totalttc = totalttc,
                                            totalttcnet = totttc,
                                            remise = det.remise,
                                            remise2 = det.remise2,
                                            tva = det.tva,
                                            vtva = tva,
                                            taxe1 = det.taxe1,
                                            vtaxe1 = taxe1,
                                            taxe2 = det.taxe2,
                                            vtaxe2 = taxe2,
                                            taxe3 = det.taxe3,
                                            vtaxe3 = det.vtaxe3,
                                            taxe4 = det.taxe4,
                                            vtaxe4 = det.vtaxe4,
                                            siteid = Mysiteid,
                                            date = DateTime.Now,
                                            ordre = ordre,
                                            description = det.description
                                        });
                                        break;
                                    // Sets no siteid, no date and no purchase amounts. Beyond the
                                    // key and order, only the line's own prices, quantities and
                                    // tax fields are written.
                                    case "fdevis":
                                        context.detfdeviss.Add(new detfdevis()
                                        {
                                            fdevisid = Mydocumentid,
                                            produitid = det.produitid,
                                            taxefamilleid = det.taxefamille,
                                            qte = det.qte,
                                            ht = det.ht,
                                            ttc = ttc,
                                            totalht = totalhtnet,
                                            totalhtnet = totht,
                                            totalttc = totalttc,
                                            totalttcnet = totttc,
                                            remise = det.remise,
                                            remise2 = det.remise2,
                                            tva = det.tva,
                                            vtva = tva,
                                            taxe1 = det.taxe1,
                                            vtaxe1 = taxe1,
                                            taxe2 = det.taxe2,
                                            vtaxe2 = taxe2,
                                            taxe3 = det.taxe3,
                                            vtaxe3 = det.vtaxe3,
                                            taxe4 = det.taxe4,
                                            vtaxe4 = det.vtaxe4,
                                            ordre = ordre,
                                            description = det.description
                                        });
                                        break;
                                    // The only branch that sets siterecepteurid, from Mysite2id,
                                    // alongside siteid from Mysiteid. Its ht and every amount come
                                    // from the product's ht_vente assigned earlier. Example:
                                    // ht_vente 100, qte 2 and remise 10 give totalht 200 and
                                    // totalhtnet 180, whatever price the picked row carried.
                                    case "bontransfert":
                                        context.detbontransferts.Add(new detbontransfert()
                                        {
                                            bontransfertid = Mydocumentid,
                                            produitid = det.produitid,
                                            taxefamilleid = det.taxefamille,
                                            qte = det.qte,
                                            ht = det.ht,
                                            ttc = ttc,
                                            totalht = totalhtnet,
                                            totalhtnet = totht,
                                            totalttc = totalttc,
                                            totalttcnet = totttc,
                                            remise = det.remise,
                                            remise2 = det.remise2,
                                            tva = det.tva,
                                            vtva = tva,
                                            taxe1 = det.taxe1,
                                            vtaxe1 = taxe1,
                                            taxe2 = det.taxe2,
                                            vtaxe2 = taxe2,
                                            taxe3 = det.taxe3,
                                            vtaxe3 = det.vtaxe3,
                                            taxe4 = det.taxe4,
                                            vtaxe4 = det.vtaxe4,
                                            siteid = Mysiteid,
                                            siterecepteurid =Mysite2id,
                                            date = DateTime.Now,
                                            ordre = ordre,
                                            description = det.description
                                        });
                                        break;
                                    // Field set matches ffacture: siteid and date are kept and the
                                    // purchase amounts are not stored.
                                    case "fbr":
                                        context.detfbrs.Add(new detfbr()
                                        {
                                            fbrid = Mydocumentid,
                                            produitid = det.produitid,
                                            taxefamilleid = det.taxefamille,
                                            qte = det.qte,
                                            ht = det.ht,
                                            ttc = ttc,
                                            totalht = totalhtnet,
                                            totalhtnet = totht,
                                            totalttc = totalttc,
                                            totalttcnet = totttc,
                                            remise = det.remise,
                                            remise2 = det.remise2,
                                            tva = det.tva,
                                            vtva = tva,
                                            taxe1 = det.taxe1,
                                            vtaxe1 = taxe1,
                                            taxe2 = det.taxe2,
                                            vtaxe2 = taxe2,
                                            taxe3 = det.taxe3,
                                            vtaxe3 = det.vtaxe3,
                                            taxe4 = det.taxe4,
                                            vtaxe4 = det.vtaxe4,
                                            siteid = Mysiteid,
                                            date = DateTime.Now,
                                            ordre = ordre,
                                            description = det.description                                       
                                        });
                                        break;
                                    // Field set matches ffacture, keyed by favoirid on detfavoirs.
                                    case "favoir":
                                        context.detfavoirs.Add(new detfavoir()
                                        {
                                            favoirid = Mydocumentid,
                                            produitid = det.produitid,
                                            taxefamilleid = det.taxefamille,
                                            qte = det.qte,
                                            ht = det.ht,
                                            ttc = ttc,
                                            totalht = totalhtnet,
                                            totalhtnet = totht,
                                            totalttc = totalttc,
                                            totalttcnet = totttc,
                                            remise = det.remise,
                                            remise2 = det.remise2,
                                            tva = det.tva,
                                            vtva = tva,
                                            taxe1 = det.taxe1,
                                            vtaxe1 = taxe1,
                                            taxe2 = det.taxe2,
                                            vtaxe2 = taxe2,
                                            taxe3 = det.taxe3,
                                            vtaxe3 = det.vtaxe3,
                                            taxe4 = det.taxe4,
                                            vtaxe4 = det.vtaxe4,
                                            siteid = Mysiteid,
                                            date = DateTime.Now,
                                            ordre = ordre,
                                            description = det.description
                                        });
                                        break;
                                    // Field set matches ffacture, keyed by cbrid on detcbrs, with
                                    // no purchase amounts.
                                    case "cbr":
                                        context.detcbrs.Add(new detcbr()
                                        {
                                            cbrid = Mydocumentid,
                                            produitid = det.produitid,
                                            taxefamilleid = det.taxefamille,
                                            qte = det.qte,
                                            ht = det.ht,
                                            ttc = ttc,
                                            totalht = totalhtnet,
                                            totalhtnet = totht,
                                            totalttc = totalttc,
                                            totalttcnet = totttc,
                                            remise = det.remise,
                                            remise2 = det.remise2,
                                            tva = det.tva,
                                            vtva = tva,
                                            taxe1 = det.taxe1,
                                            vtaxe1 = taxe1,
                                            taxe2 = det.taxe2,
                                            vtaxe2 = taxe2,
                                            taxe3 = det.taxe3,
                                            vtaxe3 = det.vtaxe3,
                                            taxe4 = det.taxe4,
                                            vtaxe4 = det.vtaxe4,
                                            siteid = Mysiteid,
                                            date = DateTime.Now,
                                            ordre = ordre,
                                            description = det.description
                                        });
                                        break;
                                    // Field set matches ffacture, keyed by cavoirid on detcavoirs,
                                    // with no purchase amounts.
                                    case "cavoir":
                                        context.detcavoirs.Add(new detcavoir()
                                        {
                                            cavoirid = Mydocumentid,
                                            produitid = det.produitid,
                                            taxefamilleid = det.taxefamille,
                                            qte = det.qte,
                                            ht = det.ht,
                                            ttc = ttc,
                                            totalht = totalhtnet,
                                            totalhtnet = totht,
                                            totalttc = totalttc,
                                            totalttcnet = totttc,
                                            remise = det.remise,
                                            remise2 = det.remise2,
                                            tva = det.tva,
                                            vtva = tva,
                                            taxe1 = det.taxe1,
                                            vtaxe1 = taxe1,
                                            taxe2 = det.taxe2,
                                            vtaxe2 = taxe2,
                                            taxe3 = det.taxe3,
                                            vtaxe3 = det.vtaxe3,
                                            taxe4 = det.taxe4,
                                            vtaxe4 = det.vtaxe4,
                                            siteid = Mysiteid,
                                            date = DateTime.Now,
                                            ordre = ordre,
                                            description = det.description
                                        });
                                        break;
                                    // Same full field set as cfacture, including htachat and
                                    // ttcachat, keyed by cbltid.
                                    case "cblt":
                                        context.detcblts.Add(new detcblt()
                                        {
                                            cbltid = Mydocumentid,
                                            produitid = det.produitid,
                                            taxefamilleid = det.taxefamille,
                                            qte = det.qte,
                                            ht = det.ht,
                                            ttc = ttc,
                                            totalht = totalhtnet,
                                            totalhtnet = totht,
                                            totalttc = totalttc,
                                            totalttcnet = totttc,
                                            remise = det.remise,
                                            remise2 = det.remise2,
                                            tva = det.tva,
                                            vtva = tva,
                                            taxe1 = det.taxe1,
                                            vtaxe1 = taxe1,
                                            taxe2 = det.taxe2,
                                            vtaxe2 = taxe2,
                                            taxe3 = det.taxe3,
                                            vtaxe3 = det.vtaxe3,
                                            taxe4 = det.taxe4,
                                            vtaxe4 = det.vtaxe4,
                                            siteid = Mysiteid,
                                            date = DateTime.Now,
                                            ordre = ordre,
                                            description = det.description,
                                            htachat = htachat,
                                            ttcachat = ttcachat
                                        });
                                        break;
                                    // Last handled type, with the full field set like cfacture. A
                                    // type string matched by no case adds nothing for this row,
                                    // although an order number was still used for it.
                                    case "cticket":
                                        context.detctickets.Add(new detcticket()
                                        {
                                            cticketid = Mydocumentid,
                                            produitid = det.produitid,
                                            taxefamilleid = det.taxefamille,
                                            qte = det.qte,
                                            ht = det.ht,
                                            ttc = ttc,
                                            totalht = totalhtnet,
                                            totalhtnet = totht,
                                            totalttc = totalttc,
                                            totalttcnet = totttc,
                                            remise = det.remise,
                                            remise2 = det.remise2,
                                            tva = det.tva,
                                            vtva = tva,
                                            taxe1 = det.taxe1,
                                            vtaxe1 = taxe1,
                                            taxe2 = det.taxe2,
                                            vtaxe2 = taxe2,
                                            taxe3 = det.taxe3,
                                            vtaxe3 = det.vtaxe3,
                                            taxe4 = det.taxe4,
                                            vtaxe4 = det.vtaxe4,
                                            siteid = Mysiteid,
                                            date = DateTime.Now,
                                            ordre = ordre,
                                            description = det.description,
                                            htachat = htachat,
                                            ttcachat = ttcachat
                                        });
                                        break;
                                }
                            }

                        }

                        // All added lines are sent in a single SaveChanges. Nothing reaches the
                        // database before this point.
                        context.SaveChanges();
                        // The commit follows SaveChanges so the inserted rows become permanent
                        // together. If SaveChanges throws, this line is skipped and the handler
                        // below rolls back.
                        context.Database.CommitTransaction();


                        // Reached only after a successful commit. The flag is cleared and its
                        // change is announced here.
                        IsBusy = false; RaisePropertyChanged("IsBusy");

                    }
                    catch (Exception)
                    {

                        // Any error while building or saving lines ends up here. The whole batch
                        // is undone, and the exception does not reach the outer handler, so no
                        // message is shown for it.
                        context.Database.RollbackTransaction();
                    }
                }


            }
            catch (Exception ex)
            {
               
                // Shows only errors raised outside the transaction block, such as reading the grid
                // selection or creating the context.
                DXMessageBox.Show(ex.Message);
            }
            
        }
        private void buttonsave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The window closes after the save whether or not lines were written, because save
                // handles its own errors.
                save(null);  this.Close();
               

            }
            catch (Exception)
            {

            }
        }        
        /// <summary>
        /// Holds the chosen TypeDocumentclon for binding, backed by _selectedTypeClon. save does
        /// not read it: the target table comes from MyTypedocument.
        /// </summary>
        public TypeDocumentclon SelectedTypeClon
        {
            get { return _selectedTypeClon; }
            set
            {
                // Compares references, not values. Setting an equal but distinct instance still
                // raises the change notification.
                if (_selectedTypeClon == value) return;
                // The field is assigned before the notification, so a handler that reads the
                // property sees the new value.
                _selectedTypeClon = value;
                RaisePropertyChanged("SelectedTypeClon");
            }
        }
        /// <summary>
        /// Nullable auto-properties, together with datefin below. Assigning them raises no
        /// notification, and neither save nor calculTotal uses them.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        
        /// <summary>
        /// Each assignment replaces the whole list and notifies bindings. Changing the list's
        /// contents in place raises nothing.
        /// </summary>
        public List<MyDocumentInfodet> lstMyDocumentInfodet
        {
            get { return _lstMyDocumentInfodet; }
            // Unlike SelectedTypeClon there is no equality check, so assigning the same list again
            // still notifies bindings.
            set { _lstMyDocumentInfodet = value; RaisePropertyChanged("lstMyDocumentInfodet"); }
        }
        /// <summary>
        /// Plain auto-property that raises no notification. save and calculTotal read the gridprod
        /// selection, not this list.
        /// </summary>
        public List<object> SelectedValues { get; set; }
        /// <summary>
        /// Recomputes the footer totals from the current grid selection. Every total is reset
        /// first, so a null or empty selection shows zeros.
        /// </summary>
        public void calculTotal()
        {
            try
            {
                // Reset on every call, so totals never carry over from an earlier selection.
                // Example: rows with qte 2 and 3 and totalht 200 and 150 give lignetotal 2,
                // totalqte 5 and totalht 350.
                lignetotal = 0; totalqte = 0; totalht = 0; totalttc = 0;
                // Same gridprod selection that save inserts from.
                System.Collections.IList selectedItems = this.gridprod.SelectedItems; 
               if (selectedItems != null)
                {
                    foreach (var selectedItem in selectedItems)
                    {
                        // A row that is not a MyDocumentInfodet gives null here, and det.qte then
                        // throws. The catch at the end swallows it, which leaves the totals partly
                        // summed and raises no notification.
                        MyDocumentInfodet det = selectedItem as MyDocumentInfodet;
                        // Counts rows, not quantities: one line with qte 5 adds 1 here and 5 to
                        // totalqte.
                        lignetotal = lignetotal + 1;
                        totalqte = totalqte + det.qte;
                        // Adds up the amounts already on the picked lines. Nothing is recalculated
                        // here, so these totals can differ from what save later stores.
                        totalht = totalht + det.totalht;
                        totalttc = totalttc + det.totalttc;

                    }
                }
                    // Raised even when there is no selection, so the bound footer always shows the
                    // reset values.
                    RaisePropertyChanged("lignetotal");
                    RaisePropertyChanged("totalqte");
                    RaisePropertyChanged("totalht");
                    RaisePropertyChanged("totalttc");
                }
            catch(Exception) { }
        }
    }

}
