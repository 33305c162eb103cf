/*
 * Builds deferred LINQ queries over products: one left-joins them to stock rows to attach a stock
 * quantity, the other maps each product into a Detailitems row of sale prices. Both return
 * IQueryable, so nothing runs until the caller enumerates it. The try/catch only covers building
 * the query, not errors raised during enumeration.
 */
using System;
using System.Linq;
using System.Security.Policy;

namespace Galvalia.Model
{
    public partial class produit
    {
        public static IQueryable<produit> GetProduitInfoestock(IQueryable<produit> query , IQueryable<stock> querystock)
        {
            try
            {
                // The left join keeps products with no stock row, and a product with several stock
                // rows appears once per row.
                var result = from x in query
                             join detail in querystock on x.produitid equals detail.produitid into Details
                             from m in Details.DefaultIfEmpty()
                             select new { produitid = x.produitid, qtestock = m.qtestock, produitlibelle = x.produitlibelle, fournisseurid = x.fournisseurid, fournisseur = x.fournisseur, produitcode = x.produitcode, reference = x.reference };
                // Only the copied fields are set on each new produit; any other produit members
                // keep their default values.
                return result.Select(x => new produit { produitid = x.produitid, produitlibelle = x.produitlibelle, fournisseurid = x.fournisseurid, fournisseur = x.fournisseur, produitcode = x.produitcode, reference = x.reference, qtestock = x.qtestock});
            }
            catch (Exception)
            {
                // Callers must handle a null result as well as an empty one.
                return null;
            }
        }

        public static IQueryable<Galvalia.Common.Detailitems> GetTarifInfo(IQueryable<produit> query)
        {
            try
            {
                var result = from x in query
                             select new Galvalia.Common.Detailitems
                             {
                                 // Net price takes remise_vente as a percentage off ht_vente, and
                                 // each field ending in 2 starts with the same value as its
                                 // counterpart.
                                 id = x.produitid,
                                 code = x.produitcode,
                                 produit = x,
                                 htvente = x.ht_vente,
                                 htnetvente = x.ht_vente * (1 - x.remise_vente / 100),
                                 remisevente = x.remise_vente,
                                 margevente = x.pmarge,
                                 ttcvente = x.ttc_vente,
                                 htvente2 = x.ht_vente,
                                 htnetvente2 = x.ht_vente * (1 - x.remise_vente / 100),
                                 remisevente2 = x.remise_vente,
                                 margevente2 = x.pmarge,
                                 ttcvente2 = x.ttc_vente
                             };
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
