/*
 * Builds a product query that carries a stock quantity for each product. When no stock rows are
 * supplied, it hands the product query to GetProduitInfo. Otherwise it left-joins the products to
 * the stock rows on produitid, so products without stock stay in the result with quantity 0. Each
 * joined row is then copied back into a produit. The returned IQueryable is not yet executed, so
 * the join runs when the caller enumerates it.
 */
using System;
using System.Linq;
using System.Windows.Controls;

namespace Galvalia.Model
{
    public partial class produit
    {
        #region produitstkdb
        /// <summary>
        /// Returns a produit query shaped like query but with qtestock taken from myquery, or null
        /// if building the query throws. Both inputs are composed rather than materialised, apart
        /// from the Any and mycalcul.Count calls, so their provider decides when and where the work
        /// happens.
        /// </summary>
        public static IQueryable<produit> GetProduitstkInfo(IQueryable<produit> query, IQueryable<stock> myquery)
        {
            IQueryable<stock> mq;
            IQueryable<produit> q;
            try
            {
                // A null or empty stock source takes the same path, so callers can pass either to
                // mean no stock filter. Any() runs against the source immediately, which is why an
                // unreachable stock source can land in the catch below.
                if (myquery == null || myquery.Any() == false)
                {
                    // The arguments false and 0 are passed as they stand; what they select is
                    // decided inside GetProduitInfo.
                    q = GetProduitInfo(query, false, 0);
                }
                else
                {
                    // The ordering by produitid only survives into the join when the count check
                    // below is not positive, because the filter there starts again from myquery.
                    mq = myquery.OrderBy(x => x.produitid);
                    // When the count reported for the ordered rows is positive, the stock rows are
                    // narrowed to those whose produit2id is null; otherwise every supplied stock
                    // row takes part in the join.
                    if (mycalcul.Count(mq) > 0)
                    {
                        // Rows with a non-null produit2id are dropped here, so only stock lines
                        // without that second product link can contribute a quantity.
                        mq = myquery.Where(x => x.produit2id == null);
                    }



                    // A group join followed by DefaultIfEmpty is the LINQ form of a left outer
                    // join: every product in query is kept, and m is null when no stock row shares
                    // its produitid. A product matching several stock rows appears once per match.
                    // For example, product 5 with two qualifying stock rows yields two output
                    // rows.
                    var stk = from x in query
                        join detail in mq on x.produitid equals detail.produitid into Details
                        from m in Details.DefaultIfEmpty()
                        select new
                        {
                            // Every product column is copied unchanged except qtestock, which
                            // comes from the joined stock row. It falls back to 0 when m is null,
                            // so product 7 with no stock row gets qtestock 0 rather than failing
                            // on a null member access.
                            x.produitid,
                            x.produitlibelle,
                            x.produitcode,
                            x.produitlibellecourt,
                            x.description,
                            x.reference,
                            x.barcode2,
                            x.groupeid,
                            x.groupe,
                            x.familleid,
                            x.famille,
                            x.sousfamille,
                            x.sousfamilleid,
                            x.category,
                            x.category2,
                            x.category3,
                            x.category4,
                            x.categoryid,
                            x.category2id,
                            x.category3id,
                            x.category4id,
                            x.uniteid,
                            x.unite,
                            x.typeproduitid,
                            x.typeproduit,
                            x.ht_achat,
                            x.ht_vente,
                            x.remise_vente,
                            x.remise_achat,
                            x.remise_max,
                            x.stock_min,
                            x.pamp,
                            x.pmarge,
                            x.pmarque,
                            x.coefficient,
                            x.frais,
                            x.prix_revient,
                            x.ttc_achat,
                            x.ttc_vente,
                            x.fournisseurid,
                            x.fournisseur,
                            x.taxefamilleid,
                            x.taxefamille,
                            x.ismasque,
                            x.isfidelite,
                            x.isvente,
                            x.isachat,
                            x.isstock,
                            x.islotachat,
                            x.islotvente,
                            x.isserial,
                            x.ispesable,
                            x.isbloqueremachat,
                            x.isbloqueremvente,
                            x.valstock,
                            x.periodepamp,
                            x.equivalentid,
                            x.datecreation,
                            x.datemodification,
                            x.productiondate,
                            x.prefixelot,
                            x.debutlot,
                            x.suffixelot,
                            x.tvaachat,
                            x.tvavente,
                            x.dcachat,
                            x.dcvente,
                            x.fodecachat,
                            x.fodecvente,
                            qtestock = m == null ? 0 : m.qtestock,
                            x.codebalance,
                            x.dlcbalance,
                            x.declinaison,
                            x.cout_revient,
                            x.dernachat,
                            x.qtecolisage,
                            x.periodegarantie,
                            x.sku,
                            x.tauxperte,
                            x.tauxrisque,
                        };
                    // The second projection turns the anonymous rows back into produit instances
                    // so the method's return type matches the input query. Each field is copied by
                    // name, and qtestock is the join's value, not the product's own. A column
                    // added to produit must be added to both projections to reach the result.
                    q = stk.Select(x => new produit
                    {
                        produitid = x.produitid,
                        produitlibelle = x.produitlibelle,
                        produitcode = x.produitcode,
                        produitlibellecourt = x.produitlibellecourt,
                        description = x.description,
                        reference = x.reference,
                        barcode2 = x.barcode2,
                        groupeid = x.groupeid,
                        groupe = x.groupe,
                        familleid = x.familleid,
                        famille = x.famille,
                        sousfamille = x.sousfamille,
                        sousfamilleid = x.sousfamilleid,
                        category = x.category,
                        category2 = x.category2,
                        category3 = x.category3,
                        category4 = x.category4,
                        categoryid = x.categoryid,
                        category2id = x.category2id,
                        category3id = x.category3id,
                        category4id = x.category4id,
                        uniteid = x.uniteid,
                        unite = x.unite,
                        typeproduitid = x.typeproduitid,
                        typeproduit = x.typeproduit,
                        ht_achat = x.ht_achat,
                        ht_vente = x.ht_vente,
                        remise_vente = x.remise_vente,
                        remise_achat = x.remise_achat,
                        remise_max = x.remise_max,
                        stock_min = x.stock_min,
                        pamp = x.pamp,
                        pmarge = x.pmarge,
                        pmarque = x.pmarque,
                        coefficient = x.coefficient,
                        frais = x.frais,
                        prix_revient = x.prix_revient,
                        ttc_achat = x.ttc_achat,
                        ttc_vente = x.ttc_vente,
                        fournisseurid = x.fournisseurid,
                        fournisseur = x.fournisseur,
                        taxefamilleid = x.taxefamilleid,
                        taxefamille = x.taxefamille,
                        ismasque = x.ismasque,
                        isfidelite = x.isfidelite,
                        isvente = x.isvente,
                        isachat = x.isachat,
                        isstock = x.isstock,
                        islotachat = x.islotachat,
                        islotvente = x.islotvente,
                        isserial = x.isserial,
                        ispesable = x.ispesable,
                        isbloqueremachat = x.isbloqueremachat,
                        isbloqueremvente = x.isbloqueremvente,
                        valstock = x.valstock,
                        periodepamp = x.periodepamp,
                        equivalentid = x.equivalentid,
                        datecreation = x.datecreation,
                        datemodification = x.datemodification,
                        productiondate = x.productiondate,
                        qtestock = x.qtestock,
                        tvaachat = x.tvaachat,
                        tvavente = x.tvavente,
                        dcachat = x.dcachat,
                        dcvente = x.dcvente,
                        fodecachat = x.fodecachat,
                        fodecvente = x.fodecvente,
                        prefixelot = x.prefixelot,
                        debutlot = x.debutlot,
                        suffixelot = x.suffixelot,
                        codebalance = x.codebalance,
                        dlcbalance = x.dlcbalance,
                        declinaison = x.declinaison,
                        cout_revient = x.cout_revient,
                        dernachat = x.dernachat,
                        qtecolisage = x.qtecolisage,
                        periodegarantie = x.periodegarantie,
                        sku = x.sku,
                        tauxperte = x.tauxperte,
                        tauxrisque = x.tauxrisque,
                    });
                }
                // The query is returned without being enumerated, so exceptions raised later while
                // the caller executes it are not caught by this method.
                return q;
            }
            catch (Exception)
            {
                // Any exception while composing the query, for example from Any() or the count
                // call, is swallowed and reported to the caller only as a null result.
                q = null;
            }
            // Only the failure path reaches here, so this return always yields null; callers must
            // check for null before using the query.
            return q;
        }
        #endregion
    }
}
