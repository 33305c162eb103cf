/*
 * Extends a product query with each product's stock quantity, taken from a summarized stock query
 * and matched on product id through a left join. Products without stock entries stay in the result
 * with a quantity of zero. The result is only a composed query and is not run here.
 */
using System.Linq;

namespace Galvalia.Model
{
    public partial class produit
    {
        #region tormemex2023

        public static IQueryable<produit> GetProduitInfoequivalentstock(IQueryable<produit> query, IQueryable<stock> querystock)
        {
            try
            {
                // Summarizes the given stock rows into entries that carry produitid and qtestock.
                var querystockinfo = stock.GetstockInfo2(querystock);

                // This is a left join, so a product with no matching stock entry still yields one
                // row with m empty, and a product matching two entries yields two rows. The
                // nullable cast on qtestock lets the unmatched case carry null.
                var query1 = from x in query
                             join detail in querystockinfo
                               on x.produitid equals detail.produitid
                             into Details
                             from m in Details.DefaultIfEmpty()
                             select new
                             {
                                 produitid = x.produitid,
                                 qtestock = (decimal?)m.qtestock,
                                 produitlibelle = x.produitlibelle,
                                 fournisseurid = x.fournisseurid,
                                 fournisseur = x.fournisseur,
                                 produitcode = x.produitcode,
                                 reference = x.reference,
                                 categoryid = x.categoryid,
                                 category = x.category,
                                 ht_achat = x.ht_achat,
                                 unite = x.unite,
                                 uniteid = x.uniteid,
                                 typeproduitid = x.typeproduitid,
                                 isstock = x.isstock,
                                 pamp = x.pamp
                             };

                // Rebuilds produit objects from the joined rows and turns a null quantity into 0,
                // so an unstocked product reads as qtestock 0.
                var query2 = from x in query1
                             select new produit
                             {
                                 produitid = x.produitid,
                                 produitlibelle = x.produitlibelle,
                                 fournisseurid = x.fournisseurid,
                                 fournisseur = x.fournisseur,
                                 produitcode = x.produitcode,
                                 reference = x.reference,
                                 categoryid = x.categoryid,
                                 category = x.category,
                                 ht_achat = x.ht_achat,
                                 unite = x.unite,
                                 uniteid = x.uniteid,
                                 typeproduitid = x.typeproduitid,
                                 isstock = x.isstock,
                                 pamp = x.pamp,
                                 qtestock = x.qtestock ?? 0
                             };

                return query2;
            }
            catch
            {
                // An exception while composing the query returns null, so callers must check for
                // null. Errors raised later, when the query is enumerated, are not caught here.
                return null;
            }
        }
        #endregion
    }
}
