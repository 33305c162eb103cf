/*
 * Copies chosen lines from an existing document into the document this dialog is editing, and
 * fills the lists the dialog shows. Choosing a type through SelectedTypeClon runs
 * afficherdocument, which queries the documents of that type into ViewDocumentInfo, on the
 * purchase or sales side, filtered by third party and by a day range. A grid of MyDocumentInfodet
 * lines drives two commands: gridSelectionChanged2 rebuilds the footer totals from the current
 * selection, and save inserts the selected lines. save numbers the new lines after the target's
 * highest ordre, prices some of them from the product record and writes them in one transaction,
 * then closes the window. The target comes from the shared MyTypedocument, Mydocumentid, Mysiteid
 * and Mysite2id values, which must be set before save runs.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Galvalia.ViewModels
{
    public partial class clonageViewModel : ViewModelBase
    {
        /// <summary>
        /// Plain auto-properties with no change notification of their own, so gridSelectionChanged2
        /// raises PropertyChanged for each after recomputing them.
        /// </summary>
        public int lignetotal { get; set; }
        public decimal totalqte { get; set; }
        public decimal totalht { get; set; }
        public decimal totalttc { get; set; }
        /// <summary>
        /// Inserts the selected lines of obj into the target document named by MyTypedocument and
        /// Mydocumentid. Errors are handled in two layers. The inner try rolls back and rethrows.
        /// The outer try turns any exception into a message box, whether it comes from that
        /// rethrow, from reading the selection or from creating the context.
        /// </summary>
        [Command]
        public void save(GridControl obj)
        {
            try
            {
                // x serves only the empty check. The insert loop reads obj.SelectedItems again.
                var x = obj.SelectedItems;
                // An empty selection returns before any database work and leaves the dialog open.
                if (x.Count == 0) return;
                // A fresh departmentContext holds only the lines added by this call and the
                // product lookups. It is disposed when the block ends, after either the commit or
                // the rollback.
                using (var service = new departmentContext())
                {
                    try
                    {
                        // IsBusy is set before the numbering queries and inserts start. It is
                        // cleared on both the commit path and the rollback path.
                        IsBusy = true;
                        // The transaction is opened on the writing context so that all inserted
                        // lines are committed together or not at all.
                        service.Database.BeginTransaction();
                        // ordre holds the last number used in the target, and each selected line
                        // takes the next one. Example: if the target's lines reach ordre 4 and
                        // three lines are selected, the new lines get 5, 6 and 7.
                        var ordre = 0;
                        // MyTypedocument is matched against short codes such as cfacture or
                        // cdevis, not against the libelle labels that afficherdocument uses. The
                        // same codes drive the insert switch below, so a new document type needs a
                        // case in both switches.
                        switch (MyTypedocument)
                        {
                            case "cfacture":
                                // The new lines are numbered after the highest existing ordre of
                                // the target document. The count check comes first because Max on
                                // an empty sequence throws, so a document with no lines starts
                                // numbering at 1. This reads through mycontext, not the service
                                // context that writes the lines. An unknown MyTypedocument leaves
                                // ordre at 0.
                                if (mycalcul.Count(mycontext.detcfactures.Where(x => x.cfactureid == Mydocumentid)) > 0)
                                    ordre = mycontext.detcfactures.Where(x => x.cfactureid == Mydocumentid).Max(m => m.ordre);
                                break;
                            // Each case repeats the same count-then-max pattern over its own
                            // detail set, filtered by that table's own document id column.
                            case "cdevis":
                                if (mycalcul.Count(mycontext.detcdeviss.Where(x => x.cdevisid == Mydocumentid)) > 0)
                                    ordre = mycontext.detcdeviss.Where(x => x.cdevisid == Mydocumentid).Max(m => m.ordre);
                                break;
                            case "cbl":
                                if (mycalcul.Count(mycontext.detcbls.Where(x => x.cblid == Mydocumentid)) > 0)
                                    ordre = mycontext.detcbls.Where(x => x.cblid == Mydocumentid).Max(m => m.ordre);
                                break;
                            case "ccommande":
                                if (mycalcul.Count(mycontext.detccs.Where(x => x.ccommandeid == Mydocumentid)) > 0)
                                    ordre = mycontext.detccs.Where(x => x.ccommandeid == Mydocumentid).Max(m => m.ordre);
                                break;
                            case "ffacture":
                                if (mycalcul.Count(mycontext.detffactures.Where(x => x.ffactureid == Mydocumentid)) > 0)
                                    ordre = mycontext.detffactures.Where(x => x.ffactureid == Mydocumentid).Max(m => m.ordre);
                                break;
                            case "fbl":
                                if (mycalcul.Count(mycontext.detfbls.Where(x => x.fblid == Mydocumentid)) > 0)
                                    ordre = mycontext.detfbls.Where(x => x.fblid == Mydocumentid).Max(m => m.ordre);
                                break;
                            case "fdevis":
                                if (mycalcul.Count(mycontext.detfdeviss.Where(x => x.fdevisid == Mydocumentid)) > 0)
                                    ordre = mycontext.detfdeviss.Where(x => x.fdevisid == Mydocumentid).Max(m => m.ordre);
                                break;
                            case "fcommande":
                                if (mycalcul.Count(mycontext.detfcs.Where(x => x.fcommandeid == Mydocumentid)) > 0)
                                    ordre = mycontext.detfcs.Where(x => x.fcommandeid == Mydocumentid).Max(m => m.ordre);
                                break;
                            // Transfer lines are numbered within their own bontransfertid, in the
                            // same way as client and supplier documents.
                            case "bontransfert":
                                if (mycalcul.Count(mycontext.detbontransferts.Where(x => x.bontransfertid == Mydocumentid)) > 0)
                                    ordre = mycontext.detbontransferts.Where(x => x.bontransfertid == Mydocumentid).Max(m => m.ordre);
                                break;
                            case "cblt":
                                if (mycalcul.Count(mycontext.detcblts.Where(x => x.cbltid == Mydocumentid)) > 0)
                                    ordre = mycontext.detcblts.Where(x => x.cbltid == Mydocumentid).Max(m => m.ordre);
                                break;
                            case "cbr":
                                if (mycalcul.Count(mycontext.detcbrs.Where(x => x.cbrid == Mydocumentid)) > 0)
                                    ordre = mycontext.detcbrs.Where(x => x.cbrid == Mydocumentid).Max(m => m.ordre);
                                break;
                            case "cavoir":
                                if (mycalcul.Count(mycontext.detcavoirs.Where(x => x.cavoirid == Mydocumentid)) > 0)
                                    ordre = mycontext.detcavoirs.Where(x => x.cavoirid == Mydocumentid).Max(m => m.ordre);
                                break;
                            case "fbr":
                                if (mycalcul.Count(mycontext.detfbrs.Where(x => x.fbrid == Mydocumentid)) > 0)
                                    ordre = mycontext.detfbrs.Where(x => x.fbrid == Mydocumentid).Max(m => m.ordre);
                                break;
                            case "favoir":
                                if (mycalcul.Count(mycontext.detfavoirs.Where(x => x.favoirid == Mydocumentid)) > 0)
                                    ordre = mycontext.detfavoirs.Where(x => x.favoirid == Mydocumentid).Max(m => m.ordre);
                                break;
                            default:
                                break;
                        }
                        // Lines are inserted in the order SelectedItems lists them, so the new
                        // order numbers follow that sequence.
                        foreach (var item in obj.SelectedItems)
                        {
                            // A selected item that is not a MyDocumentInfodet becomes null here.
                            MyDocumentInfodet infodet = item as MyDocumentInfodet;

                            // ordre is incremented before the product lookup, so a selected line
                            // whose product is missing still uses up a number and leaves a gap in
                            // the numbering.
                            ordre = ordre + 1;
                            // The product is read through the writing context by the line's
                            // produitid. FirstOrDefault gives null when no row matches, and the
                            // branch below handles that case.
                            var myprd = service.produits.Where(x => x.produitid == infodet.produitid).FirstOrDefault();
                            // htachat and ttcachat are assigned only in the branch where the
                            // product is found, and that branch is the only place that reads them.
                            decimal htachat;
                            decimal ttcachat;
                            // A missing product only shows a message. That line is not added, and
                            // the loop goes on with the rest of the selection.
                            if (myprd == null)
                            {
                                // The message box is modal, so each missing product pauses the
                                // loop until it is dismissed, while the transaction stays open.
                                DXMessageBox.Show("Produit id " + infodet.produitid.ToString() + " n'existe pas");
                            }
                            else
                            {
                                // For typeproduitid 3 htachat is cout_revient, and the charge
                                // factor (1 + (dcachat + fodecachat) / 100) applies to both
                                // branches. Example: dernachat 0, ht_achat 100, remise_achat
                                // 10, dcachat 1, fodecachat 1 gives 100 * 0.9 * 1.02 = 91.8.
                                htachat = (myprd.typeproduitid == 3 ? myprd.cout_revient : (myprd.dernachat > 0 ? myprd.dernachat : myprd.ht_achat * (1 - myprd.remise_achat / 100))) * (1 + ((myprd.dcachat + myprd.fodecachat) / 100));
                                // As in htachat, the type 3 branch here applies the charge
                                // factor before VAT. Continuing the example with tvaachat 19: 91.8
                                // * 1.19 = 109.242. A non-zero dernachat replaces the discounted
                                // ht_achat in both prices.
                                ttcachat = myprd.typeproduitid == 3 ? myprd.cout_revient * (1 + ((myprd.dcachat + myprd.fodecachat) / 100)) * (1 + (myprd.tvaachat / 100)) : (myprd.dernachat > 0 ? myprd.dernachat : myprd.ht_achat * (1 - myprd.remise_achat / 100)) * (1 + ((myprd.dcachat + myprd.fodecachat) / 100)) * (1 + ((myprd.tvaachat) / 100));
                                // Every case copies the amounts and taxes from the source line
                                // unchanged. Only the document id, the order number and, where
                                // set, the site and date come from this dialog.
                                switch (MyTypedocument)
                                {
                                    case "cfacture":
                                        // Client invoice, quote, delivery note (plain and
                                        // transport) and order lines carry the computed purchase
                                        // prices htachat and ttcachat.
                                        // The supplier-side, transfer, return and credit cases
                                        // below do not set them.
                                        service.detcfactures.Add(new detcfacture { cfactureid = this.Mydocumentid, produitid = infodet.produitid, taxefamilleid= infodet.taxefamille, qte = infodet.qte, ht = infodet.ht, ttc = infodet.ttc,totalht= infodet.totalht, totalhtnet = infodet.totalhtnet, totalttc = infodet.totalttc, totalttcnet = infodet.totalttcnet,remise=infodet.remise, remise2 = infodet.remise2, tva = infodet.tva,vtva= infodet.vtva, taxe1 = infodet.taxe1,vtaxe1= infodet.vtaxe1, taxe2 = infodet.taxe2,vtaxe2= infodet.vtaxe2, taxe3 = infodet.taxe3,vtaxe3= infodet.vtaxe3, taxe4 = infodet.taxe4,vtaxe4= infodet.vtaxe4, siteid = this.Mysiteid, date = DateTime.Now, ordre = ordre, description = infodet.description, htachat = htachat, ttcachat = ttcachat });
                                        break;
                                    case "cdevis":
                                        // Quote lines get no siteid or date, unlike most other
                                        // document types.
                                        service.detcdeviss.Add(new detcdevis { cdevisid = this.Mydocumentid, produitid = infodet.produitid, taxefamilleid= infodet.taxefamille,qte = infodet.qte, ht = infodet.ht, ttc = infodet.ttc, totalht = infodet.totalht, totalhtnet = infodet.totalhtnet, totalttc = infodet.totalttc, totalttcnet = infodet.totalttcnet, remise = infodet.remise, remise2 = infodet.remise2, tva = infodet.tva, vtva = infodet.vtva, taxe1 = infodet.taxe1, vtaxe1 = infodet.vtaxe1, taxe2 = infodet.taxe2, vtaxe2 = infodet.vtaxe2, taxe3 = infodet.taxe3, vtaxe3 = infodet.vtaxe3, taxe4 = infodet.taxe4, vtaxe4 = infodet.vtaxe4, ordre = ordre, description = infodet.description, htachat = htachat, ttcachat = ttcachat });
                                        break;
                                    // Delivery note lines copy the same fields as invoice lines,
                                    // including site, insert time and both purchase prices.
                                    case "cbl":
                                        service.detcbls.Add(new detcbl { cblid = this.Mydocumentid, produitid = infodet.produitid, taxefamilleid = infodet.taxefamille,qte = infodet.qte, ht = infodet.ht, ttc = infodet.ttc, totalht = infodet.totalht, totalhtnet = infodet.totalhtnet, totalttc = infodet.totalttc, totalttcnet = infodet.totalttcnet, remise = infodet.remise, remise2 = infodet.remise2, tva = infodet.tva, vtva = infodet.vtva, taxe1 = infodet.taxe1, vtaxe1 = infodet.vtaxe1, taxe2 = infodet.taxe2, vtaxe2 = infodet.vtaxe2, taxe3 = infodet.taxe3, vtaxe3 = infodet.vtaxe3, taxe4 = infodet.taxe4, vtaxe4 = infodet.vtaxe4, siteid = this.Mysiteid, date = DateTime.Now, ordre = ordre, description = infodet.description, htachat = htachat, ttcachat = ttcachat });
                                        break;
                                    case "cblt":
                                        service.detcblts.Add(new detcblt { cbltid = this.Mydocumentid, produitid = infodet.produitid, taxefamilleid = infodet.taxefamille,qte = infodet.qte, ht = infodet.ht, ttc = infodet.ttc, totalht = infodet.totalht, totalhtnet = infodet.totalhtnet, totalttc = infodet.totalttc, totalttcnet = infodet.totalttcnet, remise = infodet.remise, remise2 = infodet.remise2, tva = infodet.tva, vtva = infodet.vtva, taxe1 = infodet.taxe1, vtaxe1 = infodet.vtaxe1, taxe2 = infodet.taxe2, vtaxe2 = infodet.vtaxe2, taxe3 = infodet.taxe3, vtaxe3 = infodet.vtaxe3, taxe4 = infodet.taxe4, vtaxe4 = infodet.vtaxe4, siteid = this.Mysiteid, date = DateTime.Now, ordre = ordre, description = infodet.description, htachat = htachat, ttcachat = ttcachat });
                                        break;
                                    // Client order lines are stored in detccs, with the target id
                                    // in ccommandeid.
                                    case "ccommande":
                                        service.detccs.Add(new detcc { ccommandeid = this.Mydocumentid, produitid = infodet.produitid, taxefamilleid = infodet.taxefamille,qte = infodet.qte, ht = infodet.ht, ttc = infodet.ttc, totalht = infodet.totalht, totalhtnet = infodet.totalhtnet, totalttc = infodet.totalttc, totalttcnet = infodet.totalttcnet, remise = infodet.remise, remise2 = infodet.remise2, tva = infodet.tva, vtva = infodet.vtva, taxe1 = infodet.taxe1, vtaxe1 = infodet.vtaxe1, taxe2 = infodet.taxe2, vtaxe2 = infodet.vtaxe2, taxe3 = infodet.taxe3, vtaxe3 = infodet.vtaxe3, taxe4 = infodet.taxe4, vtaxe4 = infodet.vtaxe4, siteid = this.Mysiteid, date = DateTime.Now, ordre = ordre, description = infodet.description, htachat = htachat, ttcachat = ttcachat });
                                        break;
                                    // date takes the local time of the insert, not the date of the
                                    // source line. The same holds for every case that sets a date.
                                    case "ffacture":
                                        service.detffactures.Add(new detffacture { ffactureid = this.Mydocumentid, produitid = infodet.produitid, taxefamilleid = infodet.taxefamille,qte = infodet.qte, ht = infodet.ht, ttc = infodet.ttc, totalht = infodet.totalht, totalhtnet = infodet.totalhtnet, totalttc = infodet.totalttc, totalttcnet = infodet.totalttcnet, remise = infodet.remise, remise2 = infodet.remise2, tva = infodet.tva, vtva = infodet.vtva, taxe1 = infodet.taxe1, vtaxe1 = infodet.vtaxe1, taxe2 = infodet.taxe2, vtaxe2 = infodet.vtaxe2, taxe3 = infodet.taxe3, vtaxe3 = infodet.vtaxe3, taxe4 = infodet.taxe4, vtaxe4 = infodet.vtaxe4, siteid = this.Mysiteid, date = DateTime.Now, ordre = ordre, description = infodet.description });
                                        break;
                                    case "fcommande":
                                        service.detfcs.Add(new detfc { fcommandeid = this.Mydocumentid, produitid = infodet.produitid, taxefamilleid = infodet.taxefamille,qte = infodet.qte, ht = infodet.ht, ttc = infodet.ttc, totalht = infodet.totalht, totalhtnet = infodet.totalhtnet, totalttc = infodet.totalttc, totalttcnet = infodet.totalttcnet, remise = infodet.remise, remise2 = infodet.remise2, tva = infodet.tva, vtva = infodet.vtva, taxe1 = infodet.taxe1, vtaxe1 = infodet.vtaxe1, taxe2 = infodet.taxe2, vtaxe2 = infodet.vtaxe2, taxe3 = infodet.taxe3, vtaxe3 = infodet.vtaxe3, taxe4 = infodet.taxe4, vtaxe4 = infodet.vtaxe4, siteid = this.Mysiteid, date = DateTime.Now, ordre = ordre, description = infodet.description });
                                        break;
                                    case "fbl":
                                        service.detfbls.Add(new detfbl { fblid = this.Mydocumentid, produitid = infodet.produitid, taxefamilleid = infodet.taxefamille,qte = infodet.qte, ht = infodet.ht, ttc = infodet.ttc, totalht = infodet.totalht, totalhtnet = infodet.totalhtnet, totalttc = infodet.totalttc, totalttcnet = infodet.totalttcnet, remise = infodet.remise,remise2 = infodet.remise2, tva = infodet.tva, vtva = infodet.vtva, taxe1 = infodet.taxe1, vtaxe1 = infodet.vtaxe1, taxe2 = infodet.taxe2, vtaxe2 = infodet.vtaxe2, taxe3 = infodet.taxe3, vtaxe3 = infodet.vtaxe3, taxe4 = infodet.taxe4, vtaxe4 = infodet.vtaxe4, siteid = this.Mysiteid, date = DateTime.Now, ordre = ordre, description = infodet.description });
                                        break;
                                    case "fdevis":
                                        // Supplier quote lines, like client quotes, get no siteid
                                        // or date.
                                        service.detfdeviss.Add(new detfdevis { fdevisid = this.Mydocumentid, produitid = infodet.produitid, taxefamilleid = infodet.taxefamille,qte = infodet.qte, ht = infodet.ht, ttc = infodet.ttc, totalht = infodet.totalht, totalhtnet = infodet.totalhtnet, totalttc = infodet.totalttc, totalttcnet = infodet.totalttcnet, remise = infodet.remise, remise2 = infodet.remise2, tva = infodet.tva, vtva = infodet.vtva, taxe1 = infodet.taxe1, vtaxe1 = infodet.vtaxe1, taxe2 = infodet.taxe2, vtaxe2 = infodet.vtaxe2, taxe3 = infodet.taxe3, vtaxe3 = infodet.vtaxe3, taxe4 = infodet.taxe4, vtaxe4 = infodet.vtaxe4, ordre = ordre, description = infodet.description});
                                        break;
                                    case "bontransfert":
                                        // A transfer line is the only kind that also records the
                                        // receiving site, taken from Mysite2id.
                                        service.detbontransferts.Add(new detbontransfert { bontransfertid = this.Mydocumentid, produitid = infodet.produitid, taxefamilleid = infodet.taxefamille, qte = infodet.qte, ht = infodet.ht, ttc = infodet.ttc, totalht = infodet.totalht, totalhtnet = infodet.totalhtnet, totalttc = infodet.totalttc, totalttcnet = infodet.totalttcnet, remise = infodet.remise, remise2 = infodet.remise2, tva = infodet.tva, vtva = infodet.vtva, taxe1 = infodet.taxe1, vtaxe1 = infodet.vtaxe1, taxe2 = infodet.taxe2, vtaxe2 = infodet.vtaxe2, taxe3 = infodet.taxe3, vtaxe3 = infodet.vtaxe3, taxe4 = infodet.taxe4, vtaxe4 = infodet.vtaxe4, siteid = Mysiteid, siterecepteurid= Mysite2id, date = DateTime.Now, ordre = ordre, description = infodet.description });
                                        break;
                                    // Return and credit lines on both sides copy qte and the
                                    // amounts with the signs they have on the source line. Nothing
                                    // here negates them.
                                    case "fbr":
                                        service.detfbrs.Add(new detfbr { fbrid = this.Mydocumentid, produitid = infodet.produitid, taxefamilleid = infodet.taxefamille,qte = infodet.qte, ht = infodet.ht, ttc = infodet.ttc, totalht = infodet.totalht, totalhtnet = infodet.totalhtnet, totalttc = infodet.totalttc, totalttcnet = infodet.totalttcnet, remise = infodet.remise, remise2 = infodet.remise2, tva = infodet.tva, vtva = infodet.vtva, taxe1 = infodet.taxe1, vtaxe1 = infodet.vtaxe1, taxe2 = infodet.taxe2, vtaxe2 = infodet.vtaxe2, taxe3 = infodet.taxe3, vtaxe3 = infodet.vtaxe3, taxe4 = infodet.taxe4, vtaxe4 = infodet.vtaxe4, siteid = this.Mysiteid, date = DateTime.Now, ordre = ordre, description = infodet.description });
                                        break;
                                    case "favoir":
                                        service.detfavoirs.Add(new detfavoir { favoirid = this.Mydocumentid, produitid = infodet.produitid, taxefamilleid = infodet.taxefamille,qte = infodet.qte, ht = infodet.ht, ttc = infodet.ttc, totalht = infodet.totalht, totalhtnet = infodet.totalhtnet, totalttc = infodet.totalttc, totalttcnet = infodet.totalttcnet, remise = infodet.remise, remise2 = infodet.remise2, tva = infodet.tva, vtva = infodet.vtva, taxe1 = infodet.taxe1, vtaxe1 = infodet.vtaxe1, taxe2 = infodet.taxe2, vtaxe2 = infodet.vtaxe2, taxe3 = infodet.taxe3, vtaxe3 = infodet.vtaxe3, taxe4 = infodet.taxe4, vtaxe4 = infodet.vtaxe4, siteid = this.Mysiteid, date = DateTime.Now, ordre = ordre, description = infodet.description });
                                        break;
                                    case "cbr":
                                        service.detcbrs.Add(new detcbr { cbrid = this.Mydocumentid, produitid = infodet.produitid, taxefamilleid = infodet.taxefamille,qte = infodet.qte, ht = infodet.ht, ttc = infodet.ttc, totalht = infodet.totalht, totalhtnet = infodet.totalhtnet, totalttc = infodet.totalttc, totalttcnet = infodet.totalttcnet, remise = infodet.remise, remise2 = infodet.remise2, tva = infodet.tva, vtva = infodet.vtva, taxe1 = infodet.taxe1, vtaxe1 = infodet.vtaxe1, taxe2 = infodet.taxe2, vtaxe2 = infodet.vtaxe2, taxe3 = infodet.taxe3, vtaxe3 = infodet.vtaxe3, taxe4 = infodet.taxe4, vtaxe4 = infodet.vtaxe4, siteid = this.Mysiteid, date = DateTime.Now, ordre = ordre, description = infodet.description });
                                        break;
                                    case "cavoir":
                                        service.detcavoirs.Add(new detcavoir { cavoirid = this.Mydocumentid, produitid = infodet.produitid, taxefamilleid = infodet.taxefamille,qte = infodet.qte, ht = infodet.ht, ttc = infodet.ttc, totalht = infodet.totalht, totalhtnet = infodet.totalhtnet, totalttc = infodet.totalttc, totalttcnet = infodet.totalttcnet, remise = infodet.remise, remise2 = infodet.remise2, tva = infodet.tva, vtva = infodet.vtva, taxe1 = infodet.taxe1, vtaxe1 = infodet.vtaxe1, taxe2 = infodet.taxe2, vtaxe2 = infodet.vtaxe2, taxe3 = infodet.taxe3, vtaxe3 = infodet.vtaxe3, taxe4 = infodet.taxe4, vtaxe4 = infodet.vtaxe4, siteid = this.Mysiteid, date = DateTime.Now, ordre = ordre, description = infodet.description });
                                        break;
                                    // An unknown MyTypedocument adds no line. SaveChanges and the
                                    // commit still run, and the window then closes as it does
                                    // after a real copy.
                                    default:
                                        break;
                                }
                            }
                        }
                        // All lines are saved in a single SaveChanges call, so one failing row
                        // aborts the whole batch and leads to the rollback below.
                        service.SaveChanges();
                        // The commit runs only after SaveChanges returns. An exception from either
                        // call goes to the catch, which rolls back.
                        service.Database.CommitTransaction();
                        // IsBusy is cleared and announced here so that the view leaves its busy
                        // state after a successful copy.
                        IsBusy = false;
                        RaisePropertyChanged("IsBusy");
                    }
                    catch (Exception)
                    {
                        // IsBusy is reset and the exception is passed on to the outer handler,
                        // which shows its message and leaves the window open.
                        service.Database.RollbackTransaction();
                        IsBusy = false;
                        RaisePropertyChanged("IsBusy");
                        // throw; keeps the original exception and its stack, so the outer handler
                        // shows the underlying message.
                        throw;
                    }
                }
                // The window closes after a commit. It stays open when the selection is empty or
                // an error reaches the outer handler.
                Close(mywindow);
               
            }
            catch (Exception ex)
            {
                // Only the exception's message text is shown. No lines are written, because the
                // inner block has already rolled back any work it started.
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Any failure while closing is reported in a message box rather than thrown back to the
        /// caller.
        /// </summary>
        [Command]
        public void Close(Window mywindow)
        {
            try
            {
                // mywindow is the Window the caller passes, and save passes its own mywindow
                // field. A null argument makes Close throw inside this try, and the catch shows
                // that as a message.
                mywindow.Close();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A new document type reloads the list through afficherdocument(0, 0). Setting the same
        /// value or null does not trigger a reload.
        /// </summary>
        public TypeDocumentclon SelectedTypeClon
        {
            get { return _selectedTypeClon; }
            set
            {
                // This equality check stops a repeated selection from raising the change event and
                // reloading the list.
                if (_selectedTypeClon == value)
                    return;
                // The field is stored before the change event and the reload, so afficherdocument
                // reads the new type through the property.
                _selectedTypeClon = value;
                RaisePropertyChanged(nameof(SelectedTypeClon));
                if (_selectedTypeClon != null)
                {

                    try
                    {
                        // Both ids are 0, so the only third-party filter that can apply comes from
                        // frsclt, if one is set.
                        afficherdocument(0, 0);

                    }
                    catch (Exception ex)
                    {
                        // afficherdocument catches its own errors, so this handler only sees what
                        // escapes that method.
                        DXMessageBox.Show(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Lists the documents of the selected type (SelectedTypeClon) that can be copied: the
        /// purchase ones when comboAVitem is "Achat", the sales ones otherwise, dated between
        /// datedebut and datefin (by day, an unset bound is open) and, when a third party is
        /// given (cltid for sales, frsid for purchases, else the one picked in frsclt), only
        /// theirs. typedoc carries the type's label, which gridSelectionChanged reads.
        /// </summary>
        public void afficherdocument(long cltid = 0, long frsid = 0)
        {
            try
            {
                // found stays null when no type is selected or when the label matches no case. The
                // list is then set to empty instead of failing.
                IQueryable<MyDocumentInfo> found = null;
                if (SelectedTypeClon != null)
                {
                    // The comparison is exact and case-sensitive. Any other value of comboAVitem,
                    // including null, selects the sales side.
                    bool isachat = comboAVitem == "Achat";
                    // An id passed in takes priority over frsclt. Example: a purchase search with
                    // frsid 0 and frsclt id 12 keeps only supplier 12, while frsid 5 keeps
                    // supplier 5 whatever frsclt holds. frsclt serves both sides, so on the sales
                    // side its id is compared with clientid.
                    long tiersid = isachat ? frsid : cltid;
                    if (tiersid == 0 && frsclt != null)
                        tiersid = frsclt.id;
                    // The bounds are cut to the day, and the document dates are also compared by
                    // day. A start time of 10:30 therefore still includes a document made at 08:00
                    // on the same day.
                    DateTime d1 = datedebut?.Date ?? DateTime.MinValue;
                    // MaxValue.Date keeps the open upper bound at midnight of the last
                    // representable day, which fits the day-only comparison.
                    DateTime d2 = datefin?.Date ?? DateTime.MaxValue.Date;
                    // typedoc is captured in a local, so every projection below copies the same
                    // label into each row.
                    string typedoc = SelectedTypeClon.libelle;
                    if (isachat)
                    {
                        switch (typedoc)
                        {
                        // Each purchase case filters on fournisseurid and shows the supplier's
                        // nom, and tiersid 0 keeps every supplier. The queries are only built
                        // here. They run later, when the list is filled.
                        case "Facture":
                            found = mycontext.ffactures.AsNoTracking().Where(x => (tiersid == 0 || x.fournisseurid == tiersid) && x.ffacturedate.Date >= d1 && x.ffacturedate.Date <= d2)
                                .Select(x => new MyDocumentInfo { id = x.ffactureid, typedoc = typedoc, numero = x.ffacturenumero, tiers = x.fournisseur.nom, date = x.ffacturedate, totalht = x.totalnetht, totalttc = x.totalttc });
                            break;
                        case "Bon de Livraison":
                            found = mycontext.fbls.AsNoTracking().Where(x => (tiersid == 0 || x.fournisseurid == tiersid) && x.fbldate.Date >= d1 && x.fbldate.Date <= d2)
                                .Select(x => new MyDocumentInfo { id = x.fblid, typedoc = typedoc, numero = x.fblnumero, tiers = x.fournisseur.nom, date = x.fbldate, totalht = x.totalnetht, totalttc = x.totalttc });
                            break;
                        case "Devis":
                            found = mycontext.fdeviss.AsNoTracking().Where(x => (tiersid == 0 || x.fournisseurid == tiersid) && x.fdevisdate.Date >= d1 && x.fdevisdate.Date <= d2)
                                .Select(x => new MyDocumentInfo { id = x.fdevisid, typedoc = typedoc, numero = x.fdevisnumero, tiers = x.fournisseur.nom, date = x.fdevisdate, totalht = x.totalnetht, totalttc = x.totalttc });
                            break;
                        case "Bon de commande":
                            found = mycontext.fcommandes.AsNoTracking().Where(x => (tiersid == 0 || x.fournisseurid == tiersid) && x.fcommandedate.Date >= d1 && x.fcommandedate.Date <= d2)
                                .Select(x => new MyDocumentInfo { id = x.fcommandeid, typedoc = typedoc, numero = x.fcommandenumero, tiers = x.fournisseur.nom, date = x.fcommandedate, totalht = x.totalnetht, totalttc = x.totalttc });
                            break;
                        case "Retour":
                            found = mycontext.fbrs.AsNoTracking().Where(x => (tiersid == 0 || x.fournisseurid == tiersid) && x.fbrdate.Date >= d1 && x.fbrdate.Date <= d2)
                                .Select(x => new MyDocumentInfo { id = x.fbrid, typedoc = typedoc, numero = x.fbrnumero, tiers = x.fournisseur.nom, date = x.fbrdate, totalht = x.totalnetht, totalttc = x.totalttc });
                            break;
                        case "Avoir":
                            found = mycontext.favoirs.AsNoTracking().Where(x => (tiersid == 0 || x.fournisseurid == tiersid) && x.favoirdate.Date >= d1 && x.favoirdate.Date <= d2)
                                .Select(x => new MyDocumentInfo { id = x.favoirid, typedoc = typedoc, numero = x.favoirnumero, tiers = x.fournisseur.nom, date = x.favoirdate, totalht = x.totalnetht, totalttc = x.totalttc });
                            break;
                        case "Bon Transfert":
                            // Transfer notes have no third party, so tiersid is ignored and tiers
                            // is set to an empty string.
                            found = mycontext.bontransferts.AsNoTracking().Where(x => x.bontransfertdate.Date >= d1 && x.bontransfertdate.Date <= d2)
                                .Select(x => new MyDocumentInfo { id = x.bontransfertid, typedoc = typedoc, numero = x.bontransfertnumero, tiers = "", date = x.bontransfertdate, totalht = x.totalnetht, totalttc = x.totalttc });
                            break;
                        }
                    }
                    else
                    {
                        switch (typedoc)
                        {
                        // The sales cases filter on clientid and show the client's nom. A label
                        // that exists only on the purchase side, such as Bon Transfert, leaves
                        // found null here.
                        case "Facture":
                            found = mycontext.cfactures.AsNoTracking().Where(x => (tiersid == 0 || x.clientid == tiersid) && x.cfacturedate.Date >= d1 && x.cfacturedate.Date <= d2)
                                .Select(x => new MyDocumentInfo { id = x.cfactureid, typedoc = typedoc, numero = x.cfacturenumero, tiers = x.client.nom, date = x.cfacturedate, totalht = x.totalnetht, totalttc = x.totalttc });
                            break;
                        case "Bon de Livraison":
                            found = mycontext.cbls.AsNoTracking().Where(x => (tiersid == 0 || x.clientid == tiersid) && x.cbldate.Date >= d1 && x.cbldate.Date <= d2)
                                .Select(x => new MyDocumentInfo { id = x.cblid, typedoc = typedoc, numero = x.cblnumero, tiers = x.client.nom, date = x.cbldate, totalht = x.totalnetht, totalttc = x.totalttc });
                            break;
                        case "Devis":
                            found = mycontext.cdeviss.AsNoTracking().Where(x => (tiersid == 0 || x.clientid == tiersid) && x.cdevisdate.Date >= d1 && x.cdevisdate.Date <= d2)
                                .Select(x => new MyDocumentInfo { id = x.cdevisid, typedoc = typedoc, numero = x.cdevisnumero, tiers = x.client.nom, date = x.cdevisdate, totalht = x.totalnetht, totalttc = x.totalttc });
                            break;
                        case "Bon de commande":
                            found = mycontext.ccommandes.AsNoTracking().Where(x => (tiersid == 0 || x.clientid == tiersid) && x.ccommandedate.Date >= d1 && x.ccommandedate.Date <= d2)
                                .Select(x => new MyDocumentInfo { id = x.ccommandeid, typedoc = typedoc, numero = x.ccommandenumero, tiers = x.client.nom, date = x.ccommandedate, totalht = x.totalnetht, totalttc = x.totalttc });
                            break;
                        // BL Transport exists only on the sales side.
                        case "BL Transport":
                            found = mycontext.cblts.AsNoTracking().Where(x => (tiersid == 0 || x.clientid == tiersid) && x.cbltdate.Date >= d1 && x.cbltdate.Date <= d2)
                                .Select(x => new MyDocumentInfo { id = x.cbltid, typedoc = typedoc, numero = x.cbltnumero, tiers = x.client.nom, date = x.cbltdate, totalht = x.totalnetht, totalttc = x.totalttc });
                            break;
                        case "Retour":
                            found = mycontext.cbrs.AsNoTracking().Where(x => (tiersid == 0 || x.clientid == tiersid) && x.cbrdate.Date >= d1 && x.cbrdate.Date <= d2)
                                .Select(x => new MyDocumentInfo { id = x.cbrid, typedoc = typedoc, numero = x.cbrnumero, tiers = x.client.nom, date = x.cbrdate, totalht = x.totalnetht, totalttc = x.totalttc });
                            break;
                        case "Avoir":
                            found = mycontext.cavoirs.AsNoTracking().Where(x => (tiersid == 0 || x.clientid == tiersid) && x.cavoirdate.Date >= d1 && x.cavoirdate.Date <= d2)
                                .Select(x => new MyDocumentInfo { id = x.cavoirid, typedoc = typedoc, numero = x.cavoirnumero, tiers = x.client.nom, date = x.cavoirdate, totalht = x.totalnetht, totalttc = x.totalttc });
                            break;
                        }
                    }
                }
                // ToList runs the query here, newest first, so any translation or database error
                // surfaces at this point and goes to the catch below. Each call replaces
                // ViewDocumentInfo with a new ObservableCollection, even when it is empty.
                ViewDocumentInfo = new System.Collections.ObjectModel.ObservableCollection<MyDocumentInfo>(found == null ? new List<MyDocumentInfo>() : found.OrderByDescending(x => x.date).ToList());
            }
            catch (Exception ex)
            {
                // ViewDocumentInfo is assigned only after the query succeeds, so an error leaves
                // it unchanged.
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Setting either date does not reload the list here. afficherdocument reads the values the
        /// next time it runs, and a null date leaves that bound open.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        /// <summary>
        /// Assigning a new list replaces the grid source entirely and raises the change event each
        /// time, even when the same list is assigned again.
        /// </summary>
        public List<MyDocumentInfodet> lstMyDocumentInfodet
        {
            get { return _lstMyDocumentInfodet; }
            set
            {
                _lstMyDocumentInfodet = value;
                RaisePropertyChanged(nameof(lstMyDocumentInfodet));
            }
        }

        public List<object> SelectedValues { get; set; }
        /// <summary>
        /// Recomputes the footer totals from the grid's current selection each time the selection
        /// changes.
        /// </summary>
        [Command]
        public void gridSelectionChanged2(GridControl obj)
        {
            try
            {
                // The totals are reset and rebuilt from the whole selection rather than adjusted
                // by the change, so they always reflect exactly what is selected now.
                lignetotal = 0;
                totalqte = 0;
                totalht = 0;
                totalttc = 0;
                foreach (var item in obj.SelectedItems)
                {
                    // An exception anywhere in this method goes to the empty catch below. The
                    // totals may then hold a partial sum, and no change event is raised.
                    MyDocumentInfodet i = item as MyDocumentInfodet;

                    // Example: selecting two lines with qte 2 and 3 and totalht 10 and 15 gives
                    // lignetotal 2, totalqte 5 and totalht 25.
                    lignetotal = lignetotal + 1;
                    // Sums use the source line's totalht and totalttc as stored, not qte times
                    // unit price.
                    totalqte = totalqte + i.qte;
                    totalht = totalht + i.totalht;
                    totalttc = totalttc + i.totalttc;
                }
                // Property names are passed as strings, so renaming one of the total properties
                // also requires updating these names.
                RaisePropertyChanged("lignetotal");
                RaisePropertyChanged("totalqte");
                RaisePropertyChanged("totalht");
                RaisePropertyChanged("totalttc");
            }
            catch (Exception) { }
        }
    }
}
