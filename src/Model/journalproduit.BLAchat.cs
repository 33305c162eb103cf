/*
 * Turns purchase delivery-note lines into stock journal rows. Each line is tagged as a purchase
 * "BL" document with type 15. Its note's date, number and supplier are copied onto it, and the
 * supplier's name is looked up in a collection the caller supplies.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.ObjectModel;

namespace Galvalia.Model
{
    public partial class journalproduit
    {
        /// <summary>
        /// Returns a query that projects each detfbl line to a journalproduit. The supplier name
        /// comes from the first match in cc, is empty when cc is null, and is null when no supplier
        /// matches.
        /// </summary>
        public static IQueryable<journalproduit> GetProduitfbl(IQueryable<detfbl> query,ObservableCollection<fournisseur> cc)
        {
            try
            {
                // ttcnet is the unit net price, totalttcnet divided by qte and rounded to three
                // decimals (10 over 3 gives 3.333). A quantity of zero gives 0 instead of
                // dividing.
                return query
                .Select(x =>
                new journalproduit
                {
                    detid = x.detfblid,
                    produitid = x.produitid,
                    description = (x.description),
                    ht = x.ht,
                    qte = x.qte,
                    qtetrans = x.qtetrans,
                    transfere = x.qte == x.qtetrans,
                    totalht = x.totalht,
                    ttc = x.ttc,
                    ttcnet = x.qte == 0 ? 0 : Math.Round(x.totalttcnet / x.qte, 3),
                    remise = x.remise,
                    totalhtnet = x.totalhtnet,
                    totalttc = x.totalttcnet,
                    tva = x.vtva,
                    date = x.fbl.fbldate,
                    typeid = 15,
                    siteid = x.siteid,
                    fournisseurid = x.fbl.fournisseurid,
                    tiers = cc == null ? "" : cc!.Where(v => v.fournisseurid == x.fbl.fournisseurid).Select(v => v.nom).FirstOrDefault(),
                    docid = x.fblid,
                    docnumero = x.fbl.fblnumero,
                    doclibelle = "BL",
                    doctype = "Achat",
                    produit2id = x.produit2id,
                    Taille = x.produit2id == null ? null : x.produit2.taille.taillelibelle,
                    Couleur = x.produit2id == null ? null : x.produit2.couleur.couleurlibelle,
                    familleid = x.produit == null ? 0 : x.produit.familleid,
                    sousfamilleid = x.produit == null ? 0 : x.produit.sousfamilleid,

                });
            }
            catch (Exception)
            {
                // A failure while building the projection yields null rather than an exception.
                return null;
            }
        }

    }

}
