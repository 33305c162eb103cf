/*
 * Builds a query of the products of one product type, projecting each into a new produit. When the
 * shared mydbinit.showstock flag is set and a stock list is supplied, each product's stock
 * quantity comes from that list through a left join. Otherwise the quantity comes from the product
 * itself. If building the query throws, the caller gets null instead of a query.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Collections.Generic;
using Galvalia.Model;

namespace Galvalia.Model
{
    public partial class produit
    {
        /// <summary>
        /// typeprodid defaults to 3. Passing no mystock (null) always takes the branch without the
        /// stock join, whatever the flag says.
        /// </summary>
        public static IQueryable<produit> GetProduitInfo4(IQueryable<produit> query, int typeprodid = 3, List<stock> mystock = null)
        {
            try
            {
                var result = query.Where(x => x.typeproduitid == typeprodid); //IQueryable


                // Both conditions must hold to use the stock list, so a null list can never reach
                // the join below.
                if (mydbinit.showstock && mystock != null)
                {
                    // The group join followed by DefaultIfEmpty is a left outer join, so products
                    // with no stock row are kept. For example, a product with no entry in mystock
                    // gets qtestock 0, while one with two matching entries appears twice.
                    result = from x in query.Where(x => x.typeproduitid == typeprodid)
                             join m in mystock on x.produitid equals m.produitid into Details
                             from m in Details.DefaultIfEmpty()
                             select new produit
                             {
                                 // Every field is copied from the product except qtestock, which
                                 // is taken from the matched stock row, or 0 when there is none.
                                 produitid = x.produitid,
                                 produitlibelle = x.produitlibelle,
                                 produitcode = x.produitcode,
                                 equivalentid = x.equivalentid,
                                 reference = x.reference,
                                 categoryid = x.categoryid,
                                 category = x.category,
                                 ht_achat = x.ht_achat,
                                 ttc_achat = x.ttc_achat,
                                 unite = x.unite,
                                 uniteid = x.uniteid,
                                 typeproduitid = x.typeproduitid,
                                 isstock = x.isstock,
                                 pamp = x.pamp,
                                 suffixelot = x.suffixelot,
                                 debutlot = x.debutlot,
                                 prefixelot = x.prefixelot,
                                 qtestock = (m == null) ? 0 : m.qtestock,
                                 cout_revient = x.cout_revient,
                                 ht_vente = x.ht_vente,
                                 ttc_vente = x.ttc_vente,
                                 datedebutlot = x.datedebutlot,
                                 frais = x.frais
                             };
                }
                else
                {
                    // Uses the same projection but keeps the product's own qtestock, and returns
                    // directly without reaching the return below.
                    return query.Where(x => x.typeproduitid == typeprodid).Select(x => new produit
                    {
                        produitid = x.produitid,
                        produitlibelle = x.produitlibelle,
                        produitcode = x.produitcode,
                        equivalentid = x.equivalentid,
                        reference = x.reference,
                        categoryid = x.categoryid,
                        category = x.category,
                        ht_achat = x.ht_achat,
                        ttc_achat = x.ttc_achat,
                        unite = x.unite,
                        uniteid = x.uniteid,
                        typeproduitid = x.typeproduitid,
                        isstock = x.isstock,
                        pamp = x.pamp,
                        suffixelot = x.suffixelot,
                        debutlot = x.debutlot,
                        prefixelot = x.prefixelot,
                        qtestock = x.qtestock,
                        cout_revient = x.cout_revient,
                        ht_vente = x.ht_vente,
                        ttc_vente = x.ttc_vente,
                        datedebutlot = x.datedebutlot,
                        frais = x.frais
                    });
                }

                // Reached only from the stock-join branch.
                return result;
            }
            catch (Exception ex)
            {
                // Only errors raised while composing the query land here. Since LINQ runs lazily,
                // errors during later enumeration reach the caller, who must also check for null.
                return null;
            }
        }
    }
}
