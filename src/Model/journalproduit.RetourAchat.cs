/*
 * Turns purchase return detail rows into journalproduit entries by projecting each row of the
 * given query, filling document fields from the parent fbr and taking supplier names from the
 * supplied collection.
 */
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace Galvalia.Model
{
    public partial class journalproduit
    {
        /// <summary>
        /// Returns an unexecuted query of one journalproduit per detfbr row, or null if building
        /// the query throws.
        /// </summary>
        public static IQueryable<journalproduit>? GetProduitfbr(IQueryable<detfbr> query, System.Collections.ObjectModel.ObservableCollection<fournisseur>cc)
        {
            // The query runs only when the caller enumerates it, so errors raised during
            // enumeration are not caught here.
            try
            {


                // The supplier name is looked up per row in the in-memory collection cc; a supplier
                // missing from it, or a null cc, gives no name.
                return
                   from x in query
                   select new journalproduit
                   {
                       // ttcnet is the net unit price, for example totalttcnet 30 and qte 4 give
                       // 7.5, and a zero qte gives 0 instead of dividing by zero; transfere is
                       // true once qtetrans equals qte; Taille and Couleur are null when
                       // produit2id is null.
                       detid = x.detfbrid,
                       produitid = x.produitid,
                       description = x.description,
                       ht = x.ht,
                       qte = x.qte,
                       qtetrans = x.qtetrans,
                       transfere = x.qte == x.qtetrans,
                       totalht = x.totalht,
                       ttc = x.ttc,
                       ttcnet = x.qte == 0 ? 0 : Math.Round((x.totalttcnet /(x.qte)), 3),
                       remise = x.remise,
                       totalhtnet = x.totalhtnet,
                       totalttc = x.totalttcnet,
                       tva = x.vtva,
                       date = x.fbr.fbrdate,
                       typeid = 17,
                       siteid = x.siteid,
                       fournisseurid = x.fbr.fournisseurid,
                       tiers = cc == null ? "" : cc.Where(v => v.fournisseurid == x.fbr.fournisseurid).Select(v => v.nom).FirstOrDefault(),
                       docid = x.fbrid,
                       docnumero = x.fbr.fbrnumero,
                       doclibelle = "Retour",
                       doctype = "Achat",
                       produit2id = x.produit2id,
                       Taille = x.produit2id != null ? x.produit2.taille.taillelibelle : null,
                       Couleur = x.produit2id != null ? x.produit2.couleur.couleurlibelle : null
                   }
                   ;
            }
            catch { return null; }
        }
    }
}
