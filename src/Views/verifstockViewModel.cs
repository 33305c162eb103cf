/*
 * Assembles, for the site and product held in the view model, one flat list of stock movements
 * taken from transfer slips, stock exit and entry slips, the purchase lines passed in and, when
 * production is on, production sheets. Each database source is filtered on site, product, optional
 * second product and date window, loaded with ToList, then projected into journalproduit rows
 * tagged with a typeid, a label and a document kind. Rows are appended source after source and
 * never sorted here, so they come back grouped by source. Mysiteid, Myproduitid, Myproduit2id and
 * modetransfertid are read from view model state and must hold the intended values before the
 * call.
 */
using DevExpress.Mvvm;
using Microsoft.EntityFrameworkCore;
using Microsoft.VisualBasic;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Json;
using System.Windows.Forms;

namespace Galvalia.Views
{
    public partial class verifstockViewModel : ViewModelBase
    {
        #region ReadData
        /// <summary>
        /// Builds the stock journal for one product at the current site. Quantities coming in go in
        /// qte and quantities going out go in qte2. Purchase lines are not queried here; they are
        /// taken from detventeachats, which must not be null, or the method ends up returning null.
        /// </summary>
        List<Model.journalproduit> getachat2(DateTime? datedepart, DateTime? datedebut = new DateTime?(), DateTime? datefin = new DateTime?(), bool isinterval = false, List<Model.vdetventeachat> detventeachats = null)
        {
            // The list is filled in a fixed order: outgoing transfers, incoming transfers, exits,
            // entries, the four purchase kinds, then production rows.
            var listjournal = new List<Model.journalproduit>();
            // Every step sits in one try block, so a failure at any source discards the rows
            // already gathered.
            try
            {
                // Outgoing transfers match on siteid, the sending site. When Myproduit2id is null
                // its test collapses to true and every variant of the product is kept. When
                // modetransfertid is above zero, only slips whose etatbontransfertid is above 1
                // count.
                var detres = Model.detbontransfert.GetProduitInfo(mycontext.detbontransferts.AsNoTracking().Where(x => x.siteid == this.Mysiteid && x.produitid == this.Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                && (modetransfertid > 0 ? x.etatbontransfertid > 1 : true) && ((!isinterval && datedepart != null) ? x.bontransfert.bontransfertdate >= datedepart : true)
                && (datedebut != null ? x.bontransfert.bontransfertdate >= datedebut : true)
                && (datefin != null ? x.bontransfert.bontransfertdate < datefin : true)
)).ToList().Select(l1 => new Model.journalproduit()
{
    qte2 = l1.qte,
    date = l1.bontransfert.bontransfertdate,
    typeid = 9,
    doclibelle = "SortieTransfert",
    doctype = "Stock",
    docnumero = l1.bontransfert.bontransfertnumero,
});
                // ToList runs the query and the projection before AddRange, so the rows are
                // already built when they join the list.
                listjournal.AddRange(detres.ToList());



                // Incoming transfers match on siterecepteurid instead. With modetransfertid above
                // zero they need etatbontransfertid exactly 3, which is stricter than the outgoing
                // test. Only this transfer side carries totalttcnet.
                var detres2 = Model.detbontransfert.GetProduitInfo(mycontext.detbontransferts.AsNoTracking().Where(x => x.siterecepteurid == this.Mysiteid && x.produitid == this.Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                && (modetransfertid > 0 ? x.etatbontransfertid == 3 : true) && ((!isinterval && datedepart != null) ? x.bontransfert.bontransfertdate >= datedepart : true)
                && (datedebut != null ? x.bontransfert.bontransfertdate >= datedebut : true)
                && (datefin != null ? x.bontransfert.bontransfertdate < datefin : true)
                )).ToList().Select(l1 => new Model.journalproduit()
                {
                    qte = l1.qte,
                    date = l1.bontransfert.bontransfertdate,
                    totalttcnet=l1.totalttcnet,
                    typeid = 9,
                    doclibelle = "EntreeTransfert",
                    doctype = "Stock",
                    docnumero = l1.bontransfert.bontransfertnumero,
                });
                // A slip sent between two sites shows up as a SortieTransfert in one site's
                // journal and as an EntreeTransfert in the other's.
                listjournal.AddRange(detres2.ToList());


                // Date rules, shared by every database source: datedepart is an inclusive lower
                // bound only when isinterval is false. datedebut is an inclusive lower bound
                // whenever it is given. datefin is an exclusive upper bound, so a document dated
                // exactly at datefin is left out.
                var detres3 = Model.detbonsortie.GetProduitInfo(mycontext.detbonsorties.AsNoTracking().Where(x => x.siteid == this.Mysiteid && x.produitid == this.Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                && ((!isinterval && datedepart != null) ? x.bonsortie.bonsortiedate >= datedepart : true)
                && (datedebut != null ? x.bonsortie.bonsortiedate >= datedebut : true)
                && (datefin != null ? x.bonsortie.bonsortiedate < datefin : true)
                )).ToList().Select(l1 => new Model.journalproduit()
                {
                    qte2 = l1.qte,
                    date = l1.bonsortie.bonsortiedate,
                    typeid = 7,
                    doclibelle = "Sortie",
                    doctype = "Stock",
                    docnumero = l1.bonsortie.bonsortienumero,
                });
                // Exit slip rows carry typeid 7 and only fill qte2.
                listjournal.AddRange(detres3.ToList());


                // Entry slips use the same filter shape as exits, but they fill qte and carry
                // typeid 8.
                var detres4 = Model.detbonentree.GetProduitInfo(mycontext.detbonentrees.AsNoTracking().Where(x => x.siteid == this.Mysiteid && x.produitid == this.Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                && ((!isinterval && datedepart != null) ? x.bonentree.bonentreedate >= datedepart : true)
                && (datedebut != null ? x.bonentree.bonentreedate >= datedebut : true)
                && (datefin != null ? x.bonentree.bonentreedate < datefin : true)
                )).ToList().Select(l1 => new Model.journalproduit()
                {
                    qte = l1.qte,
                    date = l1.bonentree.bonentreedate,
                    typeid = 8,
                    doclibelle = "Entree",
                    doctype = "Stock",
                    docnumero = l1.bonentree.bonentreenumero,
                });
                // The purchase rows below are not filtered by site, product or date here. The
                // caller's list is used as given, so it must already match the selection.
                listjournal.AddRange(detres4.ToList());



                // modedocid 6 gives BL Achat rows with typeid 2.
                var detbcsuph = detventeachats.Where(x => x.modedocid == 6).ToList();

                // This is worked out once and reused by all four purchase projections. When the
                // right check returns false, tiers is set to an empty string and no supplier name
                // is shown.
                bool notshowinfoachat = !mydbinit.verifdroitbyname("showinfoachat");


                // Purchase quantities and net totals come from the achat fields of vdetventeachat,
                // not from any sales field.
                var detres5 = detbcsuph.Select(l1 => new Model.journalproduit()
                {
                    qte = l1.qteachat,
                    date = l1.datedocument ,
                    totalttcnet=l1.totalttcnetachat,
                    typeid = 2,
                    doclibelle = "BL Achat",
                    doctype = "Achat",
                    docnumero = l1.documentnumero,
                    tiers = notshowinfoachat ? "" : l1.fournisseurlibelle
                });
                // A line whose modedocid is not 6, 7, 8 or 9 adds no row.
                listjournal.AddRange(detres5.ToList());



                // modedocid 8 gives Facture Achat rows with typeid 3.
                var detbcsuph2 = detventeachats.Where(x => x.modedocid == 8).ToList();

                // Invoice rows go in qte like delivery notes do, so a purchase found in both
                // document kinds gives two incoming rows.
                var detres6 = detbcsuph2.Select(l1 => new Model.journalproduit()
                {
                    qte = l1.qteachat,
                    date = l1.datedocument,
                    typeid = 3,
                    doclibelle = "Facture Achat",
                    doctype = "Achat",
                    totalttcnet=l1.totalttcnetachat,
                    docnumero = l1.documentnumero,
                    tiers = notshowinfoachat ? "" : l1.fournisseurlibelle
                });
                // The projection mirrors the BL Achat block apart from typeid and label.
                listjournal.AddRange(detres6.ToList());



                // modedocid 9 gives Avoir Achat rows.
                var detbcsuph3 = detventeachats.Where(x => x.modedocid == 9).ToList();

                // The quantity is negated into qte2, so a qteachat of 5 becomes a qte2 of -5.
                var detres7 = detbcsuph3.Select(l1 => new Model.journalproduit()
                {
                    qte2 = -l1.qteachat,
                    date = l1.datedocument,
                    typeid = 5,
                    totalttcnet=l1.totalttcnetachat,
                    doclibelle = "Avoir Achat",
                    doctype = "Achat",
                    docnumero = l1.documentnumero,
                    tiers = notshowinfoachat ? "" : l1.fournisseurlibelle
                });
                // Avoir Achat and Retour Achat both use typeid 5, so only doclibelle tells them
                // apart.
                listjournal.AddRange(detres7.ToList());



                // modedocid 7 gives Retour Achat rows.
                var detbcsuph4 = detventeachats.Where(x => x.modedocid == 7).ToList();

                // Same sign handling as the credit notes: qteachat is negated into qte2.
                var detres8 = detbcsuph4.Select(l1 => new Model.journalproduit()
                {
                    qte2 = -l1.qteachat,
                    date = l1.datedocument,
                    typeid = 5,
                    totalttcnet=l1.totalttcnetachat,
                    doclibelle = "Retour Achat",
                    doctype = "Achat",
                    docnumero = l1.documentnumero,
                    tiers = notshowinfoachat ? "" : l1.fournisseurlibelle
                });
                // Without production enabled, the list is complete at this point.
                listjournal.AddRange(detres8.ToList());

                // The three production sources are queried only when isproduction is true.
                if (mydbinit.isproduction==true)
                {
                    // Only confirmed sheets count. When qteunitaire is above zero, qtereel is
                    // divided by it, so 120 with a qteunitaire of 12 gives qte 10. Otherwise
                    // qtereel is used as is, which also avoids dividing by zero.
                    var detres9 = Model.fichesuiveuse.GetfichesuiveuseInfo(mycontext.fichesuiveuses.AsNoTracking().Where(x => x.siteid == this.Mysiteid && x.confirme && x.produitid == this.Myproduitid
                    && ((!isinterval && datedepart != null) ? x.fichesuiveusedate >= datedepart : true) && (datedebut != null ? x.fichesuiveusedate >= datedebut : true)
                    && (datefin != null ? x.fichesuiveusedate < datefin : true))).ToList().Select(l1 => new Model.journalproduit()
                    {
                        qte = l1.qteunitaire > 0 ? l1.qtereel / l1.qteunitaire : l1.qtereel,
                        date = l1.fichesuiveusedate,
                        typeid = 11,
                        doclibelle = "Prod.PF",
                        doctype = "Stock",
                        docnumero = l1.fichesuiveusenumero,
                    });
                    // The finished product enters stock as Prod.PF with typeid 11.
                    listjournal.AddRange(detres9.ToList());

                    // Material lines are filtered on their parent sheet's confirme flag and date,
                    // not on a date of their own.
                    var detres10 = Model.fichesuiveusedet.GetfichesuivedetInfo3(mycontext.fichesuiveusedets.AsNoTracking().Where(x => x.siteid == this.Mysiteid && x.produitid == this.Myproduitid && x.fichesuiveuse.confirme && ((!isinterval && datedepart != null) ? x.fichesuiveuse.fichesuiveusedate >= datedepart : true)
                    && (datedebut != null ? x.fichesuiveuse.fichesuiveusedate >= datedebut : true)
                    && (datefin != null ? x.fichesuiveuse.fichesuiveusedate < datefin : true)
                    ))
                   .ToList().Select(l1 => new Model.journalproduit()
                   {
                       qte2 = l1.qtereel,
                       date = l1.fichesuiveuse.fichesuiveusedate,
                       typeid = 14,
                       doclibelle = "Prod.MP",
                       doctype = "Stock",
                       docnumero = l1.fichesuiveuse.fichesuiveusenumero,
                   });
                    // Raw material used is an outgoing quantity, qtereel into qte2, with typeid
                    // 14.
                    listjournal.AddRange(detres10.ToList());

                    // Packaging rows follow the same parent-sheet filtering as material lines.
                    var detres11 = Model.emballage.GetfichesuivedetInfo(mycontext.emballages.AsNoTracking().Where(x => x.siteid == this.Mysiteid && x.fichesuiveuse.confirme && x.produitid == this.Myproduitid
                    && ((!isinterval && datedepart != null) ? x.fichesuiveuse.fichesuiveusedate >= datedepart : true)
                    && (datedebut != null ? x.fichesuiveuse.fichesuiveusedate >= datedebut : true)
                    && (datefin != null ? x.fichesuiveuse.fichesuiveusedate < datefin : true)
                    ))
                   .ToList().Select(l1 => new Model.journalproduit()
                   {
                       qte2 = l1.qte,
                       date = l1.fichesuiveuse.fichesuiveusedate,
                       typeid = 14,
                       doclibelle = "Prod.Emb",
                       doctype = "Stock",
                       docnumero = l1.fichesuiveuse.fichesuiveusenumero,
                   });
                    // Packaging shares typeid 14 with raw material, so doclibelle Prod.Emb is what
                    // sets it apart.
                    listjournal.AddRange(detres11.ToList());



                }
                
            }
            catch (Exception ex)
            {
                // Any exception, including a failed query or a null detventeachats, throws away the
                // partial list and gives back null rather than an empty list. Callers must handle
                // null.
                return null;
            }
            // On success the list can be empty but never null. A null comes back only from the
            // catch.
            return listjournal;
        }


        #endregion



    }
}
