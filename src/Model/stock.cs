/*
 * Holds stock rows per product and site, with static helpers that turn a query of those rows into
 * projected stock lines for different lists. Each helper adds Where, Select or grouping steps to
 * the incoming query and returns the composed query; all but GetstockctInfo return null if
 * building it throws. Rows with produit2id null are product-level rows: GetstockInfo and
 * Getstockreassort read only those, while GetstockctInfo reads only the variant rows. Prices and
 * stock values come from the linked produit, and the many NotMapped properties carry those derived
 * or copied values. GetstockInfo chooses between per-site lines and cross-site totals by reading
 * the static mydbinit.showstockglobal flag on each call.
 */
using System;
using System.Linq;

namespace Galvalia.Model
{
    public class stock
    {
        /// <summary>
        /// Starts each new row on siteid 100 with zero quantities, values, pamp and equivalentid;
        /// the DefaultValue attributes on the properties below are metadata and do not assign these
        /// values themselves.
        /// </summary>
        public stock()
        {
            
            siteid = 100;
            qtestock = 0;
            stockvirtuel = 0;
            stockreserve = 0;
            valeurachatht = 0;
            valeurachatttc = 0;
            valeurventeht = 0;
            valeurstockht = 0;
            valeurstockttc = 0;
            pamp = 0;
            equivalentid = 0;
        }
        /// <summary>
        /// Projects identity, product, variant, site and the three quantity columns, plus pamp
        /// rounded to 3 places: the product's pamp when above zero, else its ht_achat. For example,
        /// pamp 0 and ht_achat 12.3456 give 12.346. No value columns are filled, and both product
        /// and variant rows pass through, since there is no produit2id filter.
        /// </summary>
        public static IQueryable<stock> GetstockInfo2(IQueryable<stock> query)
        {
            try
            {
                return (from x in query
                        select new stock
                        {
                            stockid = x.stockid,
                            produitid = x.produitid,
                            produit = x.produit,
                            produit2id = x.produit2id,
                            produit2 = x.produit2,
                            siteid = x.siteid,
                            site = x.site,
                            qtestock = x.qtestock,
                            stockvirtuel = x.stockvirtuel,
                            stockreserve = x.stockreserve,
                            pamp = Math.Round(x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat,3)
                        });
            }
            catch (Exception ex)
            {
               

                // Callers receive null instead of a query when building the projection throws, so
                // they must check for null before enumerating.
                return null;
            }
        }
        /// <summary>
        /// Projects only identity, product, variant and site, plus the supplier taken from the
        /// row's product; no quantity, pamp or value column is assigned here.
        /// </summary>
        public static IQueryable<stock> GetstockInfofrs(IQueryable<stock> query)
        {
            try
            {
                return query.Select(x => new stock
                {
                  
                    stockid = x.stockid,
                    produitid = x.produitid,
                    produit = x.produit,
                    produit2id = x.produit2id,
                    produit2 = x.produit2,
                    siteid = x.siteid,
                    site = x.site,
                    fournisseur = x.produit.fournisseur,

                });
            }
            catch (Exception ex)
            {
              

                return null;
            }
        }
        /// <summary>
        /// Keeps the stock lines whose product carries the given equivalentid, with quantities,
        /// supplier and pamp (pamp when above zero, else ht_achat, to 3 places). The Where runs
        /// after the projection on the copied equivalentid, so it really compares
        /// x.produit.equivalentid: for 42, only lines of products carrying 42 remain, from every
        /// site and from both product and variant rows.
        /// </summary>
        public static IQueryable<stock> GetstockInfoequivalence(IQueryable<stock> query, long equivalentid)
        {
            try
            {
                return query.Select(x => new stock
                {
                    stockid = x.stockid,
                    produitid = x.produitid,
                    produit = x.produit,
                    produit2id = x.produit2id,
                    produit2 = x.produit2,
                    equivalentid = x.produit.equivalentid,
                    siteid = x.siteid,
                    site = x.site,
                    pamp = Math.Round(x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat,3),
                    qtestock = x.qtestock,
                    stockvirtuel = x.stockvirtuel,
                    stockreserve = x.stockreserve,
                    fournisseur = x.produit.fournisseur
                }).Where(x => x.equivalentid == equivalentid);
            }
            catch (Exception ex)
            {
               

                return null;
            }
        }
        /// <summary>
        /// Product-level rows only (produit2id null), one line per row and site, carrying just the
        /// on-hand qtestock with product and site; variant rows are left out.
        /// </summary>
        public static IQueryable<stock> Getstockreassort(IQueryable<stock> query)
        {
            try
            {
                return query.Where(vv => vv.produit2id == null).Select(x => new stock
                {
                    stockid = x.stockid,
                    produitid = x.produitid,
                    produit = x.produit,
                    siteid = x.siteid,
                    site = x.site,
                    qtestock = x.qtestock
                });
            }
            catch (Exception ex)
            {


                return null;
            }
        }
        /// <summary>
        /// Size/colour stock: one line per product and site, its quantities summed over the rows of
        /// its variants (produit2id set), which are kept in stock2s for the size/colour grid. The
        /// rows are read into memory to be grouped, so the result is an in-memory query.
        /// </summary>
        public static IQueryable<stock> GetstockctInfo(IQueryable<stock> query)
        {
            // GetstockInfo2 composes the projection on the query source; ToList executes it, so
            // the grouping, sums and ObservableCollection build that follow run in memory.
            var rows = GetstockInfo2(query.Where(x => x.produit2id != null)).ToList();
            // For example, variant rows for product 7 at site 1 with qtestock 4 and 6 become one
            // line with qtestock 10 and stock2s holding both rows. The line's produit, site and
            // pamp come from the group's first row, and stockid is not assigned.
            return rows.GroupBy(x => new { x.produitid, x.siteid }).Select(g => new stock
            {
                produitid = g.Key.produitid,
                produit = g.First().produit,
                siteid = g.Key.siteid,
                site = g.First().site,
                qtestock = g.Sum(x => x.qtestock),
                stockvirtuel = g.Sum(x => x.stockvirtuel),
                stockreserve = g.Sum(x => x.stockreserve),
                pamp = g.First().pamp,
                stock2s = new System.Collections.ObjectModel.ObservableCollection<stock>(g)
            }).AsQueryable();
        }
        /// <summary>
        /// Builds stock lists with quantities and valuations, using only product-level rows in both
        /// modes. The unit cost for valeurstockht and valeurstockttc is cout_revient for product
        /// types 3 and 5; for other types it is pamp when above zero, else ht_achat, rounded to 6
        /// places. The purchase and sale value columns multiply qtestock by the product's ht_achat,
        /// ttc_achat, ht_vente or ttc_vente, each rounded to 6 places.
        /// </summary>
        public static IQueryable<stock> GetstockInfo(IQueryable<stock> query)
        {
            try
            {
                // Global mode groups by produitid and sums every quantity column across sites, over
                // the product rows alone (produit2id null), which already count their variants'
                // lines. The result has no stockid or site. Its siteid keeps the constructor
                // default of 100.
                if (mydbinit.showstockglobal)
                {
                    // The quantity columns are summed per product across all sites first. Then
                    // GroupJoin followed by SelectMany with DefaultIfEmpty left-joins each total
                    // to the distinct products seen in the query, so every summed line gets its
                    // product entity for the price, valuation and classification fields.
                    // Valuations here use the summed qtestock, so a product with 3 units at one
                    // site and 5 at another is valued on 8.
                    return
                        query
                        .Where(vv => vv.produit2id == null)
                        .GroupBy(v => new { v.produitid })
                        .Select(x => new
                        {
                            produitid = x.Key.produitid,
                            qtestock = x.Sum(j => j.qtestock),
                            stockvirtuel = x.Sum(j => j.stockvirtuel),
                            stockreserve = x.Sum(j => j.stockreserve),
                            qteentree = x.Sum(j => j.qteentree),
                            sorieencour = x.Sum(j => j.sorieencour),
                            qtesortie = x.Sum(j => j.qtesortie),
                            entreeencour = x.Sum(j => j.entreeencour),
                            qtestockcalcule = x.Sum(j => j.qtestockcalcule),
                            stockvirtuelcalcule = x.Sum(j => j.stockvirtuelcalcule),
                            sorieencourcalcule = x.Sum(j => j.sorieencourcalcule),
                            entreeencourcalcule = x.Sum(j => j.entreeencourcalcule),
                        })
                        .GroupJoin(
                    query.Select(x => x.produit).Distinct(),
                    eventDocument => eventDocument.produitid,
                    prod => prod.produitid,
                    (eventDocument, Details) => new { eventDocument, Details })
                .SelectMany(
                    joined => joined.Details.DefaultIfEmpty(),
                    (joined, m) => new { joined.eventDocument, m }
                )
                .Select(x => new stock()
                {
                    produitid = x.eventDocument.produitid,
                    produit = x.m,
                    pamp = Math.Round(x.m.pamp > 0 ? x.m.pamp : x.m.ht_achat,3),
                    qtestock = x.eventDocument.qtestock,
                    stockvirtuel = x.eventDocument.stockvirtuel,
                    stockreserve = x.eventDocument.stockreserve,
                    valeurstockht = Math.Round(x.eventDocument.qtestock, 6) * ((x.m.typeproduitid == 3 || x.m.typeproduitid == 5) ? x.m.cout_revient : Math.Round(x.m.pamp > 0 ? x.m.pamp : x.m.ht_achat, 6)),
                    valeurstockttc= Math.Round(Math.Round(x.eventDocument.qtestock, 6) * ((x.m.typeproduitid == 3 || x.m.typeproduitid == 5) ? x.m.cout_revient : Math.Round(x.m.pamp > 0 ? x.m.pamp : x.m.ht_achat, 6))   *(1+ (x.m.fodecachat + x.m.dcachat)/100)*(1+x.m.tvaachat/100),6),
                    valeurachatht = Math.Round(x.eventDocument.qtestock, 6) * Math.Round(x.m.ht_achat, 6),
                    valeurachatttc = Math.Round(x.eventDocument.qtestock, 6) * Math.Round(x.m.ttc_achat, 6),
                    valeurventeht = Math.Round(x.eventDocument.qtestock, 6) * Math.Round(x.m.ht_vente, 6),
                    valeurventettc = Math.Round(x.eventDocument.qtestock, 6) * Math.Round(x.m.ttc_vente, 6),
                    fournisseur = x.m.fournisseur,
                    famille = x.m.famille,
                    sousfamille = x.m.sousfamille,
                    category = x.m.category,
                    category2 = x.m.category2,
                    category3 = x.m.category3,
                    category4 = x.m.category4,
                    unite = x.m.unite,
                    codesimilaire = x.m.codesimilaire,
                    sorieencour = x.eventDocument.sorieencour,
                    entreeencour = x.eventDocument.entreeencour,
                    qteentree = x.eventDocument.qteentree,
                    qtesortie = x.eventDocument.qtesortie,
                    stockvirtuelcalcule = x.eventDocument.stockvirtuelcalcule,
                    qtestockcalcule = x.eventDocument.qtestockcalcule,
                    entreeencourcalcule = x.eventDocument.entreeencourcalcule,
                    sorieencourcalcule = x.eventDocument.sorieencourcalcule,
                    valeurstockhtnet = x.m.prix_revient * x.eventDocument.qtestock,
                    prixrevient = x.m.prix_revient,

                });
                }
                // Per-site mode gives one line per product-level row and keeps stockid and site.
                // Its pamp column takes the purchase discount off the ht_achat fallback: pamp 0,
                // ht_achat 100 and remise_achat 10 give 90.000, while valeurstockht takes ht_achat
                // 100 as it is. valeurstockttc adds the fodecachat plus dcachat percentage and
                // then tvaachat: 10 units at cost 5 with 1, 0 and 19 give 50 × 1.01 × 1.19 =
                // 60.095.
                return query
                    .Where(vv => vv.produit2id == null)
                    .Select(x => new stock
                    {
                        stockid = x.stockid,
                        produitid = x.produitid,
                        produit = x.produit,
                        siteid = x.siteid,
                        site = x.site,
                        pamp = Math.Round((x.produit.typeproduitid == 3 || x.produit.typeproduitid == 5) ? x.produit.cout_revient : (x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat*(1-x.produit.remise_achat/100)),3),
                        qtestock = x.qtestock,
                        qtestock2 = x.qtestock2,
                        qteglobal = x.qtestock + x.qtestock2,
                        stockvirtuel = x.stockvirtuel,
                        stockreserve = x.stockreserve,
                        datedepart = x.datedepart,
                        qtedepart = x.qtedepart,
                        qteentree = x.qteentree,
                        qtesortie = x.qtesortie,
                        valeurstockht = Math.Round(x.qtestock, 6) * (((x.produit.typeproduitid == 3 || x.produit.typeproduitid == 5) ? x.produit.cout_revient : Math.Round(x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat, 6))),
                        valeurstockttc = Math.Round(Math.Round(x.qtestock, 6)*((x.produit.typeproduitid == 3 || x.produit.typeproduitid == 5) ? x.produit.cout_revient : Math.Round(x.produit.pamp > 0 ? x.produit.pamp : x.produit.ht_achat, 6)) * (1 + (x.produit.fodecachat + x.produit.dcachat) / 100) * (1 + x.produit.tvaachat / 100), 6),
                        valeurachatht = Math.Round(Math.Round(x.qtestock, 6),6) * (Math.Round(x.produit.ht_achat, 6)),
                        valeurachatttc = Math.Round(Math.Round(x.qtestock, 6), 6) * (Math.Round(x.produit.ttc_achat, 6)),
                        valeurventeht = Math.Round(Math.Round(x.qtestock, 6), 6) * (Math.Round(x.produit.ht_vente, 6)),
                        valeurventettc = Math.Round(Math.Round(x.qtestock, 6), 6) * (Math.Round(x.produit.ttc_vente, 6)),
                        fournisseur = x.produit.fournisseur,
                        famille = x.produit.famille,
                        sousfamille = x.produit.sousfamille,
                        category = x.produit.category,
                        category2 = x.produit.category2,
                        category3 = x.produit.category3,
                        category4 = x.produit.category4,
                        unite = x.produit.unite,
                        codesimilaire = x.produit.codesimilaire,
                        entreeencour = x.entreeencour,
                        sorieencour = x.sorieencour,
                        stockvirtuelcalcule = x.stockvirtuelcalcule,
                        qtestockcalcule = x.qtestockcalcule,
                        entreeencourcalcule = x.entreeencourcalcule,
                        sorieencourcalcule = x.sorieencourcalcule,
                        valeurstockhtnet = x.produit.prix_revient * x.qtestock,
                        prixrevient = x.produit.prix_revient,
                        
                    });
            }
            catch (Exception ex)
            {
               

                return null;
            }
        }

        public long stockid { get; set; }


        public long produitid { get; set; }
        public virtual produit produit { get; set; }
        /// <summary>
        /// Null on a product-level row and set on a variant row; GetstockctInfo groups variant rows
        /// under their product, while GetstockInfo and Getstockreassort skip them.
        /// </summary>
        public long? produit2id { get; set; }
        public virtual produit2 produit2 { get; set; }

        public int siteid { get; set; }
        public virtual site site { get; set; }
        public decimal qtestock { get; set; }
        public decimal qtestock2 { get; set; }
        /// <summary>
        /// Not stored with the row. GetstockInfo's per-site mode fills it with qtestock plus
        /// qtestock2, so 8 and 2 give 10, and the other helpers leave it at zero.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public decimal qteglobal { get; set; }
        public DateTime datedepart { get; set; }
        public decimal qtedepart { get; set; }
        public decimal qteentree { get; set; }
        public decimal qtesortie { get; set; }
        public decimal entreeencour { get; set; }
        public decimal sorieencour { get; set; }
        [System.ComponentModel.DefaultValue(0)]
        public decimal stockvirtuel { get; set; }
        [System.ComponentModel.DefaultValue(0)]
        public decimal stockreserve { get; set; }
        [System.ComponentModel.DefaultValue(0)]
        public decimal valeurachatht { get; set; }
        [System.ComponentModel.DefaultValue(0)]
        public decimal valeurachatttc { get; set; }
        [System.ComponentModel.DefaultValue(0)]
        public decimal valeurventeht { get; set; }
        [System.ComponentModel.DefaultValue(0)]
        public decimal valeurventettc { get; set; }
        [System.ComponentModel.DefaultValue(0)]
        public decimal valeurstockht { get; set; }
        [System.ComponentModel.DefaultValue(0)]
        public decimal valeurstockttc { get; set; }
        [System.ComponentModel.DefaultValue(0)]
        public decimal pamp { get; set; }
        /// <summary>
        /// The four calcule columns are only copied by GetstockInfo's per-site mode and summed per
        /// product in its global mode; no helper here computes them.
        /// </summary>
        [System.ComponentModel.DefaultValue(0)]
        public decimal stockvirtuelcalcule { get; set; }
        [System.ComponentModel.DefaultValue(0)]
        public decimal qtestockcalcule { get; set; }
        [System.ComponentModel.DefaultValue(0)]
        public decimal entreeencourcalcule { get; set; }
        [System.ComponentModel.DefaultValue(0)]
        public decimal sorieencourcalcule { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public decimal prixht { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public decimal coutht { get; set; }
      
        /// <summary>
        /// These classification properties are not stored with the row. GetstockInfo copies each of
        /// them from the linked product, and fournisseur is also copied by GetstockInfofrs and
        /// GetstockInfoequivalence.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public virtual fournisseur fournisseur { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public virtual famille famille { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public virtual sousfamille sousfamille { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public virtual category category { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public virtual category2 category2 { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public virtual category3 category3 { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public virtual category4 category4 { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public virtual unite unite { get; set; }
        /// <summary>
        /// Set to 0 by the constructor and filled from the product only by GetstockInfoequivalence,
        /// which then filters on it.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public virtual long equivalentid { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public System.Collections.ObjectModel.ObservableCollection<object> detailstocktc { get; set; }
        /// <summary>
        /// In GetstockctInfo's output, holds the variant rows that were summed into this
        /// product-and-site line.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public System.Collections.ObjectModel.ObservableCollection<stock> stock2s { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public System.Collections.ObjectModel.ObservableCollection<detcbl> dtcts { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string taillelibelle { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public string couleurlibelle { get; set; }
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        public int codesimilaire { get; set; }

        /// <summary>
        /// Computed in GetstockInfo as prix_revient times qtestock with no rounding, unlike
        /// valeurstockht, which uses cout_revient or pamp. For example, 3 units at prix_revient 2.5
        /// give 7.5.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        [System.ComponentModel.DefaultValue(0)]
        public decimal valeurstockhtnet { get; set; }

        /// <summary>
        /// The product's prix_revient, copied by GetstockInfo in both modes; it is the unit price
        /// behind valeurstockhtnet.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.NotMapped]
        [System.ComponentModel.DefaultValue(0)]
        public decimal prixrevient { get; set; }
    }
}
