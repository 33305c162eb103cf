/*
 * Builds a deferred projection over a produit query in which each result is a new produit filled
 * from the listed columns and related objects of the source row. The second selling tier is reset
 * along the way: ht_vente2 and ttc_vente2 take the primary selling prices, and remise_vente2
 * becomes zero, while pmarge2 keeps the row's own value. Callers pass in an already filtered query
 * and enumerate the returned one. No work reaches the data source until that enumeration.
 */
using System;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace Galvalia.Model
{
    public partial class produit
    {
        /// <summary>
        /// Returns a query rather than results, so callers can still add Where, OrderBy or paging
        /// before it executes. Returns null if the projection cannot be built.
        /// </summary>
        public static IQueryable<produit> GetProduitInfosolde(IQueryable<produit> query)
        {

            // Queryable.Select only composes an expression tree, so this try covers building the
            // query, not running it. Exceptions the query provider raises while translating or
            // executing it surface later, where the caller enumerates the result.
            try
            {
                // Each source row yields a fresh produit, so changing scalar fields on a result
                // leaves the source object untouched. Reference properties such as groupe, famille
                // or fournisseur are assigned as-is rather than rebuilt. Example: a row with
                // ht_vente 100, ttc_vente 119 and remise_vente2 5 comes out with ht_vente2 100,
                // ttc_vente2 119 and remise_vente2 0. Its pmarge2 is unchanged, so it is not
                // recomputed from the reset prices.
                return query.Select(x => new produit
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
                    prefixelot = x.prefixelot,
                    debutlot = x.debutlot,
                    suffixelot = x.suffixelot,
                    tvaachat = x.tvaachat,
                    tvavente = x.tvavente,
                    qtestock = x.qtestock,
                    declinaison = x.declinaison,
                    dcachat = x.dcachat,
                    dcvente = x.dcvente,
                    fodecachat = x.fodecachat,
                    fodecvente = x.fodecvente,
                    isbloqueupdate = x.isbloqueupdate,
                    cout_revient = x.cout_revient,
                    dernachat = x.dernachat,
                    tarifid = x.tarifid,
                    tarif = x.tarif,
                    ht_vente2 = x.ht_vente,
                    remise_vente2 = 0,
                    pmarge2 = x.pmarge2,
                    ttc_vente2 = x.ttc_vente,
                    prixarrondi = x.prixarrondi,
                    qtecolisage = x.qtecolisage,
                    urlimage = x.urlimage,
                    datedebutlot = x.datedebutlot,
                    codepromoid = x.codepromoid,
                    codepromo = x.codepromo,
                    promoactif = x.promoactif,
                    remiseduau = x.remiseduau,
                    datedebutremise = x.datedebutremise,
                    datefinremise = x.datefinremise,
                    siteid = x.siteid,
                    site = x.site,
                    codebalance = x.codebalance,
                    favori = x.favori,
                    ispack = x.ispack,
                    dlcbalance = x.dlcbalance,
                    codesimilaire = x.codesimilaire,
                    nomchimique = x.nomchimique,
                    fonction = x.fonction
                });
            
            }
            catch (Exception ex)
            {

                // Reached when building the projection throws; for example, Queryable.Select
                // throws ArgumentNullException when query is null. Callers therefore need a null
                // check before chaining further operators or enumerating.
                return null;
            }

        }
    }
}
