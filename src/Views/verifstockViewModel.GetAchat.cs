/*
 * Builds one product's stock journal for the current site by collecting movement lines from
 * transfers, stock exits, stock receipts, purchase documents and, when production is enabled,
 * production sheets. Each source is filtered by the shared fields Mysiteid, Myproduitid and
 * Myproduit2id, and by the same date rules, then mapped to journalproduit rows. Incoming
 * quantities go into qte and outgoing ones into qte2. Rows are appended source by source and are
 * not sorted here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm;
using Galvalia.Model;

namespace Galvalia.Views
{
    public partial class verifstockViewModel : ViewModelBase
    {
        /// <summary>
        /// Date rules used by every database query below: datedepart is a lower bound only when
        /// isinterval is false, while datedebut and datefin are inclusive bounds applied whenever
        /// they are non-null. With isinterval true and only datedepart given, no date filter
        /// applies. Purchase rows come from the detventeachats list already in memory, not from a
        /// query. When Myproduit2id is non-null, queries keep only that produit2id.
        /// </summary>
        private List<journalproduit> getachat(DateTime? datedepart, TimeSpan? myheuredeb, DateTime? datedebut = null, DateTime? datefin = null, bool isinterval = false, List<vdetventeachat> detventeachats = null)
        {
            // Every AddRange appends to this list, so the result keeps source order: outgoing
            // transfers, incoming transfers, exits, receipts, purchases, then production.
            List<journalproduit> lstjourproduit = new List<journalproduit>();
            try
            {

                // Evaluated once for all purchase rows. Without the showinfoachat right, the
                // supplier name is replaced by an empty string in the tiers column.
                var notshowinfoachat = !mydbinit.verifdroitbyname( "showinfoachat");


                //bons de transfer pour journal
                lstjourproduit.AddRange(detbontransfert.GetProduitInfo(mycontext.detbontransferts.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid
                                    && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                     && (modetransfertid > 0 ? x.etatbontransfertid > 1 : true)
                    && (!isinterval && datedepart != null ? x.bontransfert.bontransfertdate >= datedepart : true)
                    && (datedebut != null ? x.bontransfert.bontransfertdate >= datedebut : true)
                    && (datefin != null ? x.bontransfert.bontransfertdate <= datefin : true)
                    ), null

                  ).ToList().Select(l1 => new journalproduit { qte2 = l1.qte, date = l1.bontransfert.bontransfertdate, typeid = 9, doclibelle = "SortieTransfert", doctype = "Stock", docnumero = l1.bontransfert.bontransfertnumero }));

                // Incoming transfers match on siterecepteurid, whereas outgoing ones match on
                // siteid. When modetransfertid > 0, outgoing lines count from etatbontransfertid 2
                // upward, but incoming lines count only at state 3. A transfer in state 2
                // therefore already reduces the sender's journal but does not yet appear for the
                // receiver. Only incoming transfer rows carry totalttcnet.
                lstjourproduit.AddRange(detbontransfert.GetProduitInfo(mycontext.detbontransferts.AsNoTracking().Where(x => x.siterecepteurid == Mysiteid && x.produitid == Myproduitid
                                && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                     && (modetransfertid > 0 ? x.etatbontransfertid == 3 : true)
                    && (!isinterval && datedepart != null ? x.bontransfert.bontransfertdate >= datedepart : true)
                     && (datedebut != null ? x.bontransfert.bontransfertdate >= datedebut : true)
                    && (datefin != null ? x.bontransfert.bontransfertdate <= datefin : true)
                    ), null

                  ).ToList().Select(l1 => new journalproduit { qte = l1.qte, date = l1.bontransfert.bontransfertdate, typeid = 9, doclibelle = "EntreeTransfert", doctype = "Stock", docnumero = l1.bontransfert.bontransfertnumero, totalttcnet = l1.totalttcnet }));

                // Stock exits are outgoing (qte2, typeid 7), and the receipts below are incoming
                // (qte, typeid 8). Neither applies a state filter.
                lstjourproduit.AddRange(detbonsortie.GetProduitInfo(mycontext.detbonsorties.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid
                                 && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                    && (!isinterval && datedepart != null ? x.bonsortie.bonsortiedate >= datedepart : true)
                     && (datedebut != null ? x.bonsortie.bonsortiedate >= datedebut : true)
                    && (datefin != null ? x.bonsortie.bonsortiedate <= datefin : true)
                  ))

                  .ToList().Select(l1 => new journalproduit { qte2 = l1.qte, date = l1.bonsortie.bonsortiedate, typeid = 7, doclibelle = "Sortie", doctype = "Stock", docnumero = l1.bonsortie.bonsortienumero }));

                //bons de reception
                lstjourproduit.AddRange(detbonentree.GetProduitInfo(mycontext.detbonentrees.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid
                                 && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                    && (!isinterval && datedepart != null ? x.bonentree.bonentreedate >= datedepart : true)
                     && (datedebut != null ? x.bonentree.bonentreedate >= datedebut : true)
                    && (datefin != null ? x.bonentree.bonentreedate <= datefin : true)
                  ))

                  .ToList().Select(l1 => new journalproduit { qte = l1.qte, date = l1.bonentree.bonentreedate, typeid = 8, doclibelle = "Entree", doctype = "Stock", docnumero = l1.bonentree.bonentreenumero }));

                // Supplier query built for this context but not enumerated by the rows that
                // follow.
                var fr = mycontext.fournisseurs.AsNoTracking();

                // detventeachats is read without a null check even though it defaults to null; if it
                // is null, the resulting exception is caught and the method returns null, so
                // purchase rows depend on the caller always passing this list.
                lstjourproduit.AddRange(detventeachats.Where(x => x.modedocid == 6).ToList().Select(l1 => new journalproduit { qte = l1.qteachat, date = l1.datedocument, totalttcnet = l1.totalttcnetachat, typeid = 2, doclibelle = "BL Achat", doctype = "Achat", docnumero = l1.documentnumero,tiers = notshowinfoachat  ? "" : l1.fournisseurlibelle }));
                // modedocid selects the purchase document kind: 6 delivery note (typeid 2) and 8
                // invoice (typeid 3). Both add qteachat as incoming quantity with totalttcnetachat
                // as amount.
                lstjourproduit.AddRange(detventeachats.Where(x => x.modedocid == 8).ToList().Select(l1 => new journalproduit { qte = l1.qteachat, date = l1.datedocument, totalttcnet = l1.totalttcnetachat, typeid = 3, doclibelle = "Facture Achat", doctype = "Achat", docnumero = l1.documentnumero, tiers = notshowinfoachat  ? "" : l1.fournisseurlibelle }));
                // Purchase credit notes (modedocid 9) and returns (modedocid 7) share typeid 5 and
                // put the negated qteachat into the outgoing column. For example, qteachat 4 gives
                // qte2 = -4.
                lstjourproduit.AddRange(detventeachats.Where(x => x.modedocid == 9).ToList().Select(l1 => new journalproduit { qte2 = -l1.qteachat, date = l1.datedocument,totalttcnet = l1.totalttcnetachat, typeid = 5, doclibelle = "Avoir Achat", doctype = "Achat", docnumero = l1.documentnumero, tiers = notshowinfoachat  ? "" : l1.fournisseurlibelle }));
                lstjourproduit.AddRange(detventeachats.Where(x => x.modedocid == 7).ToList().Select(l1 => new journalproduit { qte2 =  -l1.qteachat , date = l1.datedocument, totalttcnet = l1.totalttcnetachat, typeid = 5, doclibelle = "Retour Achat", doctype = "Achat", docnumero = l1.documentnumero, tiers = notshowinfoachat  ? "" : l1.fournisseurlibelle }));

                // Production rows are added only when the production setting is on, and only for
                // confirmed sheets.
                if (mydbinit.isproduction)
                {

                    // Finished output is stated in units: qtereel is divided by qteunitaire when
                    // that is positive. For example, qtereel 120 with qteunitaire 12 gives qte 10.
                    // A zero or negative qteunitaire keeps qtereel unchanged, which avoids
                    // dividing by zero.
                    lstjourproduit.AddRange(fichesuiveuse.GetfichesuiveuseInfo(mycontext.fichesuiveuses.AsNoTracking().Where(x => x.siteid == Mysiteid && x.confirme == true && x.produitid == Myproduitid
                    && (!isinterval && datedepart != null ? x.fichesuiveusedate >= datedepart : true)
                     && (datedebut != null ? x.fichesuiveusedate >= datedebut : true)
                    && (datefin != null ? x.fichesuiveusedate <= datefin : true)
                 )).ToList().Select(l1 => new journalproduit { qte = l1.qteunitaire > 0 ? l1.qtereel / l1.qteunitaire : l1.qtereel, date = l1.fichesuiveusedate, typeid = 11, doclibelle = "Prod.PF", doctype = "Stock", docnumero = l1.fichesuiveusenumero }));

                    // Raw-material consumption is read at lot level only when both lot-mandatory
                    // and group-by-chemical-name are set. The lot is then appended to the label,
                    // as in "Prod.MP " plus the lot. Otherwise per-detail quantities are used with
                    // a plain "Prod.MP" label.
                    if (mydbinit.lotprodobligatoire && mydbinit.mpgroupebynomchimique)
                    {

                        lstjourproduit.AddRange(detlotfichesuiveuse.GetdetlotInfo(mycontext.detlotfichesuiveuses.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && x.fichesuiveuse.confirme == true
                        && (!isinterval && datedepart != null ? x.fichesuiveuse.fichesuiveusedate >= datedepart : true)
                     && (datedebut != null ? x.fichesuiveuse.fichesuiveusedate >= datedebut : true)
                    && (datefin != null ? x.fichesuiveuse.fichesuiveusedate <= datefin : true)
                    )).ToList().Select(l1 => new journalproduit { qte2 = l1.qte, date = l1.fichesuiveuse.fichesuiveusedate, typeid = 14, doclibelle = "Prod.MP " + l1.lot, doctype = "Stock", docnumero = l1.fichesuiveuse.fichesuiveusenumero }));

                    }
                    else
                    {

                        // This branch takes qtereel from each sheet detail as the consumed
                        // quantity, with typeid 14 like the lot branch.
                        lstjourproduit.AddRange(fichesuiveusedet.GetfichesuivedetInfo3(mycontext.fichesuiveusedets.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && x.fichesuiveuse.confirme == true && (!isinterval && datedepart != null ? x.fichesuiveuse.fichesuiveusedate >= datedepart : true)
                        && (datedebut != null ? x.fichesuiveuse.fichesuiveusedate >= datedebut : true)
                    && (datefin != null ? x.fichesuiveuse.fichesuiveusedate <= datefin : true)
                )).ToList().Select(l1 => new journalproduit { qte2 = l1.qtereel, date = l1.fichesuiveuse.fichesuiveusedate, typeid = 14, doclibelle = "Prod.MP", doctype = "Stock", docnumero = l1.fichesuiveuse.fichesuiveusenumero }));


                    }

                    // Packaging used by confirmed sheets is also consumption, so it is outgoing
                    // with typeid 14 and labelled "Prod.Emb".
                    lstjourproduit.AddRange(emballage.GetfichesuivedetInfo(mycontext.emballages.AsNoTracking().Where(x => x.siteid == Mysiteid && x.fichesuiveuse.confirme == true && x.produitid == Myproduitid
                       && (!isinterval && datedepart != null ? x.fichesuiveuse.fichesuiveusedate >= datedepart : true)
                   && (datedebut != null ? x.fichesuiveuse.fichesuiveusedate >= datedebut : true)
                    && (datefin != null ? x.fichesuiveuse.fichesuiveusedate <= datefin : true)
                )).ToList().Select(l1 => new journalproduit { qte2 = l1.qte, date = l1.fichesuiveuse.fichesuiveusedate, typeid = 14, doclibelle = "Prod.Emb", doctype = "Stock", docnumero = l1.fichesuiveuse.fichesuiveusenumero }));
                }




            }
            catch (Exception error)
            {
                // Any failure in any source discards the rows already collected. Callers get null
                // instead of a partial journal and must check for it.
                return null;
            }
            // Reached only when every source succeeded. The list is never null here, but it can be
            // empty.
            return lstjourproduit;
        }
    }
}
