/*
 * Builds a query of stocked products, with each product's stock quantity taken either from a
 * separate stock source or from the product itself. When a stock query is given, products are
 * left-joined to stock rows on produitid, copied into new produit objects, and filtered to isstock
 * == true. Without one, the products are projected directly and filtered the same way. The result
 * is a composed IQueryable that the caller enumerates, or null if building it throws.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public partial class produit
    {
        /// <summary>
        /// Both branches return new produit instances built by projection rather than the source
        /// entities, so only the properties assigned in the final Select carry values in the
        /// results.
        /// </summary>
        public static IQueryable<produit> GetProduitInfo3(IQueryable<produit> query, IQueryable<stock> mystock = null)
        {

            // Holds the composed query for whichever branch runs; each branch returns it directly.
            IQueryable<produit> listproduit;


            try
            {
                // A null stock source means quantities come from the product's own qtestock column
                // and no join is done.
                if (mystock != null)
                {


                    // GroupJoin followed by SelectMany over DefaultIfEmpty is a left outer join:
                    // every product is kept even with no matching stock row. A product with
                    // several stock rows yields one produit per row. For example, product 5 with
                    // no stock row gives one item with qtestock 0, while product 7 with stock rows
                    // of 3 and 4 gives two items with qtestock 3 and 4.
                    listproduit = query.GroupJoin(mystock, x => x.produitid, detail => detail.produitid, (x, Details) => new { x, Details }).SelectMany(
              m => m.Details.DefaultIfEmpty(),
              (x, m) => new produit()
              {
                  produitid = x.x.produitid,
                  produitlibelle = x.x.produitlibelle,
                  produitcode = x.x.produitcode,
                  equivalentid = x.x.equivalentid,
                  reference = x.x.reference,
                  categoryid = x.x.categoryid,
                  category = x.x.category,
                  familleid = x.x.familleid,
                  famille = x.x.famille,
                  sousfamilleid = x.x.sousfamilleid,
                  sousfamille = x.x.sousfamille,
                  ht_achat = x.x.ht_achat,
                  ht_vente = x.x.ht_vente,
                  remise_achat = x.x.remise_achat,
                  ttc_achat = x.x.ttc_achat,
                  unite = x.x.unite,
                  uniteid = x.x.uniteid,
                  typeproduitid = x.x.typeproduitid,
                  isstock = x.x.isstock,
                  pamp = x.x.pamp,
                  suffixelot = x.x.suffixelot,
                  debutlot = x.x.debutlot,
                  prefixelot = x.x.prefixelot,
                  qtestock = m == null ? 0 : m.qtestock,
                  cout_revient = x.x.cout_revient,
                  ttc_vente = x.x.ttc_vente,
                  datedebutlot = x.x.datedebutlot,
                  codesimilaire=x.x.codesimilaire,
                  nomchimique=x.x.nomchimique,
                  fonction=x.x.fonction,
                  dernachat=x.x.dernachat,
                  dcachat = x.x.dcachat,
                  fodecachat = x.x.fodecachat,
                  tvaachat=x.x.tvaachat,
                  dcvente=x.x.dcvente,
                  fodecvente=x.x.fodecvente,
                  tvavente=x.x.tvavente,
                  fournisseurid = x.x.fournisseurid,
                  fournisseur=x.x.fournisseur,
                  frais=x.x.frais
              }).Select(x => new produit()
              {
                  produitid = x.produitid,
                  produitlibelle = x.produitlibelle,
                  produitcode = x.produitcode,
                  equivalentid = x.equivalentid,
                  reference = x.reference,
                  categoryid = x.categoryid,
                  category = x.category,
                  familleid = x.familleid,
                  famille = x.famille,
                  sousfamilleid = x.sousfamilleid,
                  sousfamille = x.sousfamille,
                  ht_achat = x.ht_achat,
                  remise_achat = x.remise_achat,
                  ttc_achat = x.ttc_achat,
                  ht_vente = x.ht_vente,
                  ttc_vente = x.ttc_vente,
                  unite = x.unite,
                  uniteid = x.uniteid,
                  typeproduitid = x.typeproduitid,
                  isstock = x.isstock,
                  pamp = x.pamp,
                  qtestock = x.qtestock,
                  cout_revient = x.cout_revient,
                  codesimilaire=x.codesimilaire,
                  nomchimique=x.nomchimique,
                  fonction=x.fonction,
                  dernachat=x.dernachat,
                  dcachat = x.dcachat,
                  fodecachat = x.fodecachat,
                  tvaachat=x.tvaachat,
                  dcvente=x.dcvente,
                  fodecvente=x.fodecvente,
                  tvavente=x.tvavente,
                  fournisseurid=x.fournisseurid,
                  fournisseur=x.fournisseur,
                  frais=x.frais

              }).Where(x => x.isstock == true);


                    // The isstock filter is applied after both projections, so products with
                    // isstock false or null are dropped whether or not they have stock rows.
                    return listproduit;
                }
                else
                {
                    // This projection copies qtestock from the product itself. It also copies
                    // barcode2, which the joined branch does not set.
                    listproduit = query.Select(x => new produit()
                    {
                        produitid = x.produitid,
                        produitlibelle = x.produitlibelle,
                        produitcode = x.produitcode,
                        equivalentid = x.equivalentid,
                        reference = x.reference,
                        barcode2 = x.barcode2,
                        categoryid = x.categoryid,
                        category = x.category,
                        familleid = x.familleid,
                        famille = x.famille,
                        sousfamilleid = x.sousfamilleid,
                        sousfamille = x.sousfamille,
                        ht_achat = x.ht_achat,
                        remise_achat = x.remise_achat,
                        ttc_achat = x.ttc_achat,
                        ht_vente = x.ht_vente,
                        ttc_vente = x.ttc_vente,
                        unite = x.unite,
                        uniteid = x.uniteid,
                        typeproduitid = x.typeproduitid,
                        isstock = x.isstock,
                        pamp = x.pamp,
                        qtestock = x.qtestock,
                        cout_revient = x.cout_revient,
                        codesimilaire=x.codesimilaire,
                        nomchimique=x.nomchimique,
                        fonction=x.fonction,
                        dernachat=x.dernachat,
                        dcachat = x.dcachat,
                        fodecachat = x.fodecachat,
                        tvaachat=x.tvaachat,
                        dcvente=x.dcvente,
                        fodecvente=x.fodecvente,
                        tvavente=x.tvavente,
                        fournisseurid = x.fournisseurid,
                        fournisseur=x.fournisseur,
                        frais = x.frais

                    }).Where(x => x.isstock == true);

                    // Like the joined branch, only products whose isstock is true remain.
                    return listproduit;
                }
            }
            catch (Exception)
            {

                // Returns null when composing the query throws, so callers must check for null
                // before enumerating the result.
                return null;
            }

        }
    }
}
