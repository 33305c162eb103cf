/*
 * Projects each detcavoir row of the given query into a journalproduit entry, tagging it with
 * typeid 6 and the labels "Avoir" and "Vente". Date, number, client and employee name come from
 * the parent cavoir, and the tiers name is looked up in the supplied client collection.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public partial class journalproduit
    {
        /// <summary>
        /// transfere is true when qte equals qtetrans. tiers is "" when cc is null, and null when
        /// no client in cc matches. Taille and Couleur are null when produit2id is null.
        /// </summary>
        public static IQueryable<journalproduit> GetProduitcavoir(IQueryable<detcavoir> query, System.Collections.ObjectModel.ObservableCollection<client> cc)
        {
            // Select only builds a deferred query, so errors raised while enumerating reach the
            // caller rather than this catch.
            try
            {
                // ttcnet is the net unit price with tax, e.g. totalttcnet 30 over qte 4 gives 7.5,
                // rounded to three decimals; a zero qte gives 0.
                return query.Select(x => new journalproduit()
                {
                    detid = x.detcavoirid,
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
                    date = x.cavoir.cavoirdate,
                    typeid = 6,
                    clientid = x.cavoir.clientid,
                    siteid = x.siteid,
                    tiers = cc == null ? "" : cc.Where(v => v.clientid == x.cavoir.clientid).Select(v => v.nom).FirstOrDefault(),
                    docid = x.cavoirid,
                    docnumero = x.cavoir.cavoirnumero,
                    commercial = x.cavoir.employee.name,
                    doclibelle = "Avoir",
                    doctype = "Vente",
                    produit2id = x.produit2id,
                    Taille = x.produit2id != null ? x.produit2.taille.taillelibelle : null,
                    Couleur = x.produit2id != null ? x.produit2.couleur.couleurlibelle : null,
                });
            }
            catch (Exception)
            {
                // Callers receive null instead of a query when projection setup fails.
                return null;
            }
        }

    }

}
