/*
 * Builds a query of product rows shaped for barcode output, from a product query and an optional
 * list of detfbl lines. When the list is given, each product is left-joined to its lines on
 * produitid, which supplies a quantity (qtebarcode) and a sort position (ordre). Without the list,
 * both values are 0. In both cases, each row's description is replaced by
 * mydbinit.mysociete.raison, and a missing barcode2 falls back to the product id. The rows come
 * back sorted by ordre, or the method returns null if building the query throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galvalia.Model
{
    public partial class produit
    {
        /// <summary>
        /// Returns a new projection rather than the tracked products, so the replaced description
        /// and barcode fields never write back into the source entities. The query stays deferred:
        /// nothing runs until the caller enumerates it. The mydet argument decides the branch. A
        /// null list gives one row per product. A non-null list, even an empty one, goes through
        /// the join, and every product then gets 0 for quantity and order.
        /// </summary>
        public static IQueryable<produit> GetProduitbarcode(IQueryable<produit> query, List<detfbl> mydet = null)
        {
            // The try only covers building the query expression. Because LINQ execution is
            // deferred, an exception raised while the caller enumerates the result reaches the
            // caller, not the catch below.
            try
            {
                // The join is a group join flattened with DefaultIfEmpty, which makes it a left
                // outer join. A product with no matching detfbl line still appears once, with m
                // null. A product with several matching lines appears once per line. For example,
                // two lines for produitid 5 with qte 3 and 2 give two rows for product 5, with
                // qtebarcode 3 and 2.
                if(mydet!=null)
                query = from prod in query
                        join detail in mydet on prod.produitid equals detail.produitid into Details
                        from m in Details.DefaultIfEmpty()
                        select new produit
                        {
                            // The projection copies the product fields one by one. Only
                            // description, barcode2, qtebarcode and ordre are computed. For
                            // barcode2, a null or empty value becomes the id as text: produitid 42
                            // yields "42", so each row carries some barcode value. The m != null
                            // checks below are needed because unmatched products have no detail
                            // line; they give those rows 0 for both qtebarcode and ordre.
                            produitid = prod.produitid,
                            produitlibelle = prod.produitlibelle,
                            produitcode = prod.produitcode,
                            produitlibellecourt = prod.produitlibellecourt,
                            description = mydbinit.mysociete.raison,
                            reference = prod.reference,
                            barcode2 = string.IsNullOrEmpty(prod.barcode2) ? prod.produitid.ToString() : prod.barcode2,
                            groupeid = prod.groupeid,
                            groupe = prod.groupe,
                            familleid = prod.familleid,
                            famille = prod.famille,
                            sousfamille = prod.sousfamille,
                            sousfamilleid = prod.sousfamilleid,
                            category = prod.category,
                            category2 = prod.category2,
                            category3 = prod.category3,
                            category4 = prod.category4,
                            categoryid = prod.categoryid,
                            category2id = prod.category2id,
                            category3id = prod.category3id,
                            category4id = prod.category4id,
                            uniteid = prod.uniteid,
                            unite = prod.unite,
                            typeproduitid = prod.typeproduitid,
                            typeproduit = prod.typeproduit,
                            ht_achat = prod.ht_achat,
                            ht_vente = prod.ht_vente,
                            remise_vente = prod.remise_vente,
                            remise_achat = prod.remise_achat,
                            remise_max = prod.remise_max,
                            stock_min = prod.stock_min,
                            pamp = prod.pamp,
                            pmarge = prod.pmarge,
                            pmarque = prod.pmarque,
                            coefficient = prod.coefficient,
                            frais = prod.frais,
                            prix_revient = prod.prix_revient,
                            ttc_achat = prod.ttc_achat,
                            ttc_vente = prod.ttc_vente,
                            fournisseurid = prod.fournisseurid,
                            fournisseur = prod.fournisseur,
                            taxefamilleid = prod.taxefamilleid,
                            taxefamille = prod.taxefamille,
                            ismasque = prod.ismasque,
                            isfidelite = prod.isfidelite,
                            isvente = prod.isvente,
                            isachat = prod.isachat,
                            isstock = prod.isstock,
                            islotachat = prod.islotachat,
                            islotvente = prod.islotvente,
                            isserial = prod.isserial,
                            ispesable = prod.ispesable,
                            isbloqueremachat = prod.isbloqueremachat,
                            isbloqueremvente = prod.isbloqueremvente,
                            valstock = prod.valstock,
                            periodepamp = prod.periodepamp,
                            equivalentid = prod.equivalentid,
                            datecreation = prod.datecreation,
                            datemodification = prod.datemodification,
                            productiondate = prod.productiondate,
                            prefixelot = prod.prefixelot,
                            debutlot = prod.debutlot,
                            suffixelot = prod.suffixelot,
                            tvaachat = prod.tvaachat,
                            tvavente = prod.tvavente,
                            qtebarcode = m != null ? m.qte : 0,
                            ordre = m != null ? m.ordre : 0,
                            isbloqueupdate = prod.isbloqueupdate,
                            cout_revient = prod.cout_revient,
                            dernachat = prod.dernachat,
                            tarifid = prod.tarifid,
                            tarif = prod.tarif,
                            ht_vente2 = prod.ht_vente2,
                            remise_vente2 = prod.remise_vente2,
                            pmarge2 = prod.pmarge,
                            ttc_vente2 = prod.ttc_vente2,
                            prixarrondi = prod.prixarrondi,
                            qtecolisage = prod.qtecolisage,
                            taillelibelle = prod.taillelibelle,
                            couleurlibelle = prod.couleurlibelle,
                            urlimage = prod.urlimage,
                            declinaison = prod.declinaison
                        };

                else
                query = from x in query
                        select new produit
                        {
                            // The field list here mirrors the join branch, except that no detail
                            // line exists, so qtebarcode and ordre are fixed at 0. Any field added
                            // to the output has to be added to both projections, or it will be
                            // left at its default in one of the two paths.
                            produitid = x.produitid,
                            produitlibelle = x.produitlibelle,
                            produitcode = x.produitcode,
                            produitlibellecourt = x.produitlibellecourt,
                            description = mydbinit.mysociete.raison,
                            reference = x.reference,
                            barcode2 = string.IsNullOrEmpty(x.barcode2) ? x.produitid.ToString() : x.barcode2,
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
                            qtebarcode = 0,
                            ordre = 0,
                            isbloqueupdate = x.isbloqueupdate,
                            cout_revient = x.cout_revient,
                            dernachat = x.dernachat,
                            tarifid = x.tarifid,
                            tarif = x.tarif,
                            ht_vente2 = x.ht_vente2,
                            remise_vente2 = x.remise_vente2,
                            pmarge2 = x.pmarge,
                            ttc_vente2 = x.ttc_vente2,
                            prixarrondi = x.prixarrondi,
                            qtecolisage = x.qtecolisage,
                            taillelibelle = x.taillelibelle,
                            couleurlibelle = x.couleurlibelle,
                            urlimage = x.urlimage,
                            declinaison = x.declinaison
                        };

                // Sorts by the ordre taken from the detail lines. Rows without a line have ordre
                // 0, so with lines ordered 1, 2, 3 the unmatched products come first. In the
                // branch without a list, every row has ordre 0, so this sort leaves the relative
                // order to the underlying query.
                return query.OrderBy(x => x.ordre);
            }
            catch(Exception ex)
            {
                // On any exception while composing the query, the method returns null instead of
                // rethrowing, so callers must check for null before enumerating the result.
                return null;
            }
        }
    }
    
}
