/*
 * Turns the detail lines of purchase credit notes ("Avoir", "Achat") into journalproduit rows for
 * a product journal. The supplier's name comes from an in-memory supplier list that the caller
 * passes in. The method only builds a query, so nothing runs until the caller enumerates it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace Galvalia.Model
{
    public partial class journalproduit
    {
        /// <summary>
        /// cc may be null, in which case tiers is an empty string. If no supplier in cc matches the
        /// note's fournisseurid, tiers is null.
        /// </summary>
        public static IQueryable<journalproduit> GetProduitfavoir(IQueryable<detfavoir> query, ObservableCollection<fournisseur> cc)
        {
            try
            {

                // ttcnet is the net TTC per unit, rounded to three places, and is 0 when qte is 0
                // so there is no division by zero. For example, a totalttcnet of 10 with a qte of
                // 3 gives 3.333. transfere is true once qtetrans equals qte. Taille and Couleur
                // stay null when there is no produit2id.
                return query.Select(x => new journalproduit
                {
                    detid = x.detfavoirid,
                    produitid = x.produitid,
                    description = x.description,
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
                    date = x.favoir.favoirdate,
                    typeid = 18,
                    siteid = x.siteid,
                    fournisseurid= x.favoir.fournisseurid,
                    tiers = cc == null ? "" : cc.Where(v => v.fournisseurid== x.favoir.fournisseurid).Select(v => v.nom).FirstOrDefault(),
                    docid = x.favoirid,
                    docnumero = x.favoir.favoirnumero,
                    doclibelle = "Avoir",
                    doctype = "Achat",
                    produit2id = x.produit2id,
                    Taille = x.produit2id!=null? x.produit2.taille.taillelibelle==null? null : x.produit2.taille.taillelibelle:null,
                    Couleur = x.produit2id != null ? x.produit2.couleur.couleurlibelle == null ? null : x.produit2.couleur.couleurlibelle : null            });
            }
            catch (Exception)
            {
                // The caller must handle null, which is returned when building the projection
                // throws.
                return null;
            }
        }
    }
}
