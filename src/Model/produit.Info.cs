/*
 * Builds a query of product rows, with a stock quantity attached from the stock table when the
 * shared settings call for it, from a product query passed in by the caller. A single static
 * method first decides, from flags on mydbinit and its showstock argument, whether stock is
 * needed. If it is, it loads stock rows from mydbinit.mycontext into memory, either summed across
 * all sites or limited to the current site, and left-joins them onto the products. Otherwise it
 * only filters and projects. Both paths apply the same optional product-type filter, and an
 * exception raised while building the query or loading stock yields null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Model
{
    public partial class produit
    {
        /// <summary>
        /// Returns a deferred query, so nothing on the product side runs until the caller
        /// enumerates it, and the caller may keep composing on it. A typeprodid of 0 or below means
        /// every product type. showstock can request stock in addition to mydbinit.showstockinart
        /// but cannot override mydbinit.ischiffrage.
        /// </summary>
        public static IQueryable<produit> GetProduitInfo(IQueryable<produit> query,bool showstock=false,int typeprodid=0) {

            // Only the stock ToList calls and the building of the query run inside this block.
            // Errors raised later, when the caller enumerates the returned query, happen outside
            // it and are not turned into null.
            try
            {
                // Stock is attached only when ischiffrage is false and at least one of the two
                // flags is on. Example: with ischiffrage false, showstockinart false and showstock
                // true, this takes the stock branch. With ischiffrage true it takes the plain
                // branch whatever the flags are.
                if (!mydbinit.ischiffrage && (mydbinit.showstockinart || showstock))
                {
                    // Holds the stock rows in memory. Both branches below fill it before the join,
                    // so it is not null when the join uses it.
                    List<stock>? stocks = null;
                    // The global setting chooses between one total per product across every site
                    // and the raw rows of the current site only.
                    if (mydbinit.showstockglobal)
                    {
                        // Only rows with no produit2id count. Rows are grouped by produitid and
                        // their quantities summed, and each result is a new stock object that
                        // carries just produitid and qtestock. Example: product 42 with 5 at one
                        // site and 7 at another becomes one entry with qtestock 12. ToList runs
                        // this query immediately.
                        stocks = mydbinit.mycontext.stocks.AsNoTracking().Where(x => x.produit2id == null).GroupBy(v => new { produitid = v.produitid }).Select(x => new stock { produitid = x.Key.produitid, qtestock = x.Sum(j => j.qtestock) }).ToList();
                    }
                    else
                    {
                        // Keeps the rows of mydbinit.mysite.siteid that have no produit2id,
                        // without summing them. A product with more than one such row at the site
                        // matches each of them in the join below, so it appears once per row.
                        stocks = mydbinit.mycontext.stocks.AsNoTracking().Where(x => x.produit2id == null && x.siteid == mydbinit.mysite.siteid).ToList();
                    }


                    // The GroupJoin followed by SelectMany with DefaultIfEmpty is a left outer
                    // join. Every product that passes the type filter is kept, and m is null when
                    // no stock entry has its produitid. Each product field is copied into a fresh
                    // produit except qtestock, which takes the joined stock quantity, or 0 when
                    // there is no match. The product's own qtestock column is therefore ignored in
                    // this branch. Example: a product with no stock row gets qtestock 0 even if
                    // its stored column holds a value.
                    return query.Where(x => typeprodid > 0 ? x.typeproduitid == typeprodid : true).GroupJoin(stocks, prod => prod.produitid, detail => detail.produitid, (prod, Details) => new { prod, Details }).SelectMany(x => x.Details.DefaultIfEmpty(), (h, m) => new { h.prod, m }).Select(x => new produit
                    {
                        produitid = x.prod.produitid,
                        produitlibelle = x.prod.produitlibelle,
                        produitcode = x.prod.produitcode,
                        produitlibellecourt = x.prod.produitlibellecourt,
                        description = x.prod.description,
                        reference = x.prod.reference,
                        barcode2 = x.prod.barcode2,
                        groupeid = x.prod.groupeid,
                        groupe = x.prod.groupe,
                        familleid = x.prod.familleid,
                        famille = x.prod.famille,
                        sousfamille = x.prod.sousfamille,
                        sousfamilleid = x.prod.sousfamilleid,
                        category = x.prod.category,
                        category2 = x.prod.category2,
                        category3 = x.prod.category3,
                        category4 = x.prod.category4,
                        categoryid = x.prod.categoryid,
                        category2id = x.prod.category2id,
                        category3id = x.prod.category3id,
                        category4id = x.prod.category4id,
                        uniteid = x.prod.uniteid,
                        unite = x.prod.unite,
                        typeproduitid = x.prod.typeproduitid,
                        typeproduit = x.prod.typeproduit,
                        ht_achat = x.prod.ht_achat,
                        ht_vente = x.prod.ht_vente,
                        remise_vente = x.prod.remise_vente,
                        remise_achat = x.prod.remise_achat,
                        remise_max = x.prod.remise_max,
                        stock_min = x.prod.stock_min,
                        pamp = x.prod.pamp,
                        pmarge = x.prod.pmarge,
                        pmarque = x.prod.pmarque,
                        coefficient = x.prod.coefficient,
                        frais = x.prod.frais,
                        prix_revient = x.prod.prix_revient,
                        ttc_achat = x.prod.ttc_achat,
                        ttc_vente = x.prod.ttc_vente,
                        fournisseurid = x.prod.fournisseurid,
                        fournisseur = x.prod.fournisseur,
                        taxefamilleid = x.prod.taxefamilleid,
                        taxefamille = x.prod.taxefamille,
                        ismasque = x.prod.ismasque,
                        isfidelite = x.prod.isfidelite,
                        isvente = x.prod.isvente,
                        isachat = x.prod.isachat,
                        isstock = x.prod.isstock,
                        islotachat = x.prod.islotachat,
                        islotvente = x.prod.islotvente,
                        isserial = x.prod.isserial,
                        ispesable = x.prod.ispesable,
                        isbloqueremachat = x.prod.isbloqueremachat,
                        isbloqueremvente = x.prod.isbloqueremvente,
                        valstock = x.prod.valstock,
                        periodepamp = x.prod.periodepamp,
                        equivalentid = x.prod.equivalentid,
                        datecreation = x.prod.datecreation,
                        datemodification = x.prod.datemodification,
                        productiondate = x.prod.productiondate,
                        prefixelot = x.prod.prefixelot,
                        debutlot = x.prod.debutlot,
                        suffixelot = x.prod.suffixelot,
                        tvaachat = x.prod.tvaachat,
                        tvavente = x.prod.tvavente,
                        qtestock = x.m!=null? x.m.qtestock:0,
                        declinaison = x.prod.declinaison,
                        dcachat = x.prod.dcachat,
                        dcvente = x.prod.dcvente,
                        fodecachat = x.prod.fodecachat,
                        fodecvente = x.prod.fodecvente,
                        isbloqueupdate = x.prod.isbloqueupdate,
                        cout_revient = x.prod.cout_revient,
                        dernachat = x.prod.dernachat,
                        tarifid = x.prod.tarifid,
                        tarif = x.prod.tarif,
                        ht_vente2 = x.prod.ht_vente2,
                        remise_vente2 = x.prod.remise_vente2,
                        pmarge2 = x.prod.pmarge2,
                        ttc_vente2 = x.prod.ttc_vente2,
                        prixarrondi = x.prod.prixarrondi,
                        qtecolisage = x.prod.qtecolisage,
                        urlimage = x.prod.urlimage,
                        datedebutlot= x.prod.datedebutlot,
                        codepromoid = x.prod.codepromoid,
                        codepromo = x.prod.codepromo,
                        promoactif = x.prod.promoactif,
                        remiseduau = x.prod.remiseduau,
                        datedebutremise = x.prod.datedebutremise,
                        datefinremise = x.prod.datefinremise,
                        siteid = x.prod.siteid,
                        site = x.prod.site,
                        codebalance = x.prod.codebalance,
                        favori=x.prod.favori,
                        ispack=x.prod.ispack,
                        dlcbalance = x.prod.dlcbalance,
                        codesimilaire = x.prod.codesimilaire,
                        nomchimique = x.prod.nomchimique,
                        fonction = x.prod.fonction,
                        typefactureid = x.prod.typefactureid,
                        typefacture = x.prod.typefacture,
                        hideinweb=x.prod.hideinweb,
                        echantillonid = x.prod.echantillonid,
                        echantillon = x.prod.echantillon,
                        periodegarantie = x.prod.periodegarantie,
                        sku = x.prod.sku,
                        tauxrisque = x.prod.tauxrisque,
                        tauxperte = x.prod.tauxperte,
                    });
                }
                else
                {
                    // Without stock, the same type filter applies and the projection copies the
                    // product's columns as they are, including its stored qtestock. The stock
                    // table is not queried at all on this path.
                    return query.Where(x => typeprodid > 0 ? x.typeproduitid == typeprodid : true).Select(x => new produit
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
                        ht_vente2 = x.ht_vente2,
                        remise_vente2 = x.remise_vente2,
                        pmarge2 = x.pmarge2,
                        ttc_vente2 = x.ttc_vente2,
                        prixarrondi = x.prixarrondi,
                        qtestock = x.qtestock,
                        qtecolisage = x.qtecolisage,
                        urlimage = x.urlimage,
                        codepromoid = x.codepromoid,
                        codepromo = x.codepromo,
                        promoactif = x.promoactif,
                        remiseduau = x.remiseduau,
                        datedebutlot = x.datedebutlot,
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
                        fonction = x.fonction,
                        typefactureid = x.typefactureid,
                        typefacture = x.typefacture,
                        hideinweb = x.hideinweb,
                        echantillonid = x.echantillonid,
                        periodegarantie = x.periodegarantie,
                        sku = x.sku,
                        tauxrisque = x.tauxrisque,
                        tauxperte = x.tauxperte,
                    });
                }

            }
            catch (Exception)
            {

                // Any exception from the stock loading or from building the query yields null
                // instead of a query, so callers must check the result before composing on it or
                // enumerating it.
                return null;
            }
                
            
        }
    }
}
