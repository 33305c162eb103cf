/*
 * Builds journal rows for products from two sources: an in-memory list of fichesuiveuse records
 * and a deferred query over inventory detail lines. Each row copies the source's ids, dates and
 * product data and derives quantities and totals from them. Either method returns null when the
 * mapping throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galvalia.Model
{
    public partial class journalproduit
    {

        /// <summary>
        /// Quantity is qtereel when it is positive, otherwise qte. For example, qtereel 0, qte 5,
        /// coututotal 2 and ht_vente 3 give ttc 10, totalttc 15 and totalht 5 × (3 − 2) = 5.
        /// </summary>
        public static List<journalproduit> GetProduitfichesuiveuse(List<fichesuiveuse> query)
        {
            try
            {
                // The list is enumerated here, so any exception from the projection is caught
                // below.
                return query.Select(x => new journalproduit()
                {
                    detid = x.fichesuiveuseid,
                    produitid = x.produitid,
                    produit = x.produit,
                    description = x.description,
                    qte = x.qtereel > 0 ? x.qtereel : x.qte,
                    qtetrans = 0,
                    ttc = x.coututotal * (x.qtereel > 0 ? x.qtereel : x.qte),
                    totalttc = (x.qtereel > 0 ? x.qtereel : x.qte) * x.produit.ht_vente,
                    date = x.fichesuiveusedate,
                    totalht = (x.qtereel > 0 ? x.qtereel : x.qte) * (x.produit.ht_vente - x.coututotal),
                    tiers = x.client != null ? x.client.nom : "",
                    docnumero = x.fichesuiveusenumero,
                    doctype = x.fichesuiveusedate.ToString("MM/yyyy"),
                    docid = x.fichesuiveusedate.Month,
                    ht = x.produit.cout_revient * x.produit.ht_vente,
                    remise = x.coututotal,
                    tva = x.produit.ht_vente,
                    siteid=x.siteid
                }).ToList();
            }
            catch (Exception)
            {
                // Callers must handle a null result, not an empty list.
                return null;
            }
        }


        /// <summary>
        /// The result is a deferred projection, so errors raised when the caller enumerates it are
        /// not caught by this try.
        /// </summary>
        public static IQueryable<journalproduit> GetProduitinventaire(IQueryable<detinventaire> query, System.Collections.ObjectModel.ObservableCollection<fournisseur> cc)
        {
            try
            {
                // The totals scale with ecart, which can be negative. For example, an ecart of −2
                // and an ht_vente of 10 give a totalht of −20.
                return query.Select(x => new journalproduit()
                {
                    detid = x.detinventaireid,
                    produitid = x.produitid,
                    ht = x.produit.ht_vente,
                    qte = x.ecart,
                    qtetrans = 0,
                    totalht = x.ecart * x.produit.ht_vente,
                    ttc = x.produit.ttc_vente,
                    remise = 0,
                    totalhtnet = x.ecart * x.produit.ht_vente,
                    totalttc = x.ecart * x.produit.ttc_vente,
                    tva = x.produit.tvavente,
                    date = x.inventaire.datevalidation,
                    typeid = 17,                                    
                    siteid=x.siteid,
                    docid = x.inventaireid,
                    fournisseurid = (long)(x.produit.fournisseurid !=null? x.produit.fournisseurid: 0),
                    tiers = cc == null ? "" : cc.Where(v=>v.fournisseurid == x.produit.fournisseurid).Select(v => v.nom).FirstOrDefault(),
                    docnumero = x.inventaire.inventairenumero,
                    description = "Qte Actuelle = " + x.stockactuelle.ToString("0.###") + "  Qte Reel = " + x.stockreel.ToString("0.###"),
                    doclibelle = "Inventaire",
                    doctype = "Stock",
                    produit2id = x.produit2id,
                    produit2 = x.produit2,
                    Taille =x.produit2id!= null ?  x.produit2.taille.taillelibelle:null,
                    Couleur = x.produit2id!=null?x.produit2.couleur.couleurlibelle:null
                });

            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
