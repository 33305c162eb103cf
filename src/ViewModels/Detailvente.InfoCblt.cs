/*
 * Turns detcbltview rows into Detailvente lines, adding computed purchase margins and a
 * document-origin label. The result is a deferred IQueryable, so the mapping and any grouping run
 * only when the caller enumerates it. When modeid is 1, the mapped lines are merged into one line
 * per product.
 */
using System;
using DevExpress.Mvvm;

using System.Linq;

namespace Galvalia.ViewModels
{
    public partial class Detailvente:BindableBase
    {
        /// <summary>
        /// modeid 1 selects the per-product grouping; every other value, including the default 0,
        /// returns one line per source row.
        /// </summary>
        public static IQueryable<Detailvente> GetInfocblt(IQueryable<detcbltview> query, int modeid = 0)
        {
            // Margins use the net totals. Example: qte 4, totalhtnet 100, htachat 20 gives margeht
            // 100 - 80 = 20, unit margin 25 - 20 = 5 and pmargeht 5 / 20 * 100 = 25. A zero qte
            // makes the unit price 0 instead of dividing by zero, and a htachat or ttcachat of
            // zero or less sets the percentage to 100. Unit and percent values are rounded to 6
            // decimals. docorigine is "BC " plus docorigine1 when that is non-empty, else "DEV "
            // plus docorigine2 when that is non-empty, else an empty string.
            var q = from x in query
                    select new Detailvente()
                    {
                        // Fields from id down to ttcachat are copied unchanged from the view row.
                        id = x.id,
                        produitid = x.produitid,
                        libelle = x.libelle,
                        code = x.code,
                        reference = x.reference,
                        barcode = x.barcode,
                        prixht = x.prixht,
                        prixttc = x.prixttc,
                        qte = x.qte,
                        qtestock = x.qtestock,
                        qtetrans = x.qtetrans,
                        totalht = x.totalht,
                        totalhtnet = x.totalhtnet,
                        remise = x.remise,
                        remise2 = x.remise2,
                        totalttc = x.totalttc,
                        totalttcnet = x.totalttcnet,
                        dc = x.dc,
                        fodec = x.fodec,
                        tva = x.tva,
                        description = x.description,
                        ordre = x.ordre,
                        produit2id = x.produit2id,
                        prodid = x.prodid,
                        prixttcnet = x.prixttcnet,
                        taillelibelle = x.taillelibelle,
                        couleurlibelle = x.couleurlibelle,
                        htachat = x.htachat,
                        ttcachat = x.ttcachat,
                        margeht = x.totalhtnet - (x.htachat * x.qte),
                        margettc = x.totalttcnet - (x.ttcachat * x.qte),
                        margeuht = decimal.Round((x.qte != 0 ? x.totalhtnet / x.qte : 0)- x.htachat, 6),
                        margeuttc = decimal.Round((x.qte != 0 ? x.totalttcnet / x.qte : 0) - x.ttcachat, 6),
                        pmargeht = decimal.Round(x.htachat > 0 ? ((((x.qte != 0 ? x.totalhtnet / x.qte : 0) - x.htachat) / x.htachat) * 100) : 100, 6),
                        pmargettc = decimal.Round(x.ttcachat > 0 ? ((((x.qte != 0 ? x.totalttcnet / x.qte : 0) - x.ttcachat) / x.ttcachat) * 100) : 100, 6),
                        isnewrow = false,
                        docorigine1 = x.docorigine1,
                        docorigine2 = x.docorigine2,
                        docorigine = !(string.IsNullOrEmpty(x.docorigine1)) ? System.String.Concat("BC ", x.docorigine1) : (!(string.IsNullOrEmpty(x.docorigine2)) ? System.String.Concat("DEV ", x.docorigine2):"")

                    };
            // Grouping is applied to the already-mapped lines, so it can sum the computed margeht
            // and margettc.
            if (modeid == 1)
            {
                // Quantities, totals and total margins are summed per product, while prices,
                // discounts, unit margins and percentages come from a single row of the group and
                // are not recomputed from the sums. produit2id, prodid, taillelibelle and
                // couleurlibelle are not assigned here, so they keep their defaults.
                var qr = from x in q.GroupBy(x => new { x.produitid })
                         select new Detailvente()
                    {
                        // No ordering is applied before grouping, so the query provider decides
                        // which row FirstOrDefault returns, and that row supplies id.
                        id = x.FirstOrDefault().id,
                        produitid = x.Key.produitid,
                        libelle = x.FirstOrDefault().libelle,
                        code = x.FirstOrDefault().code,
                        reference = x.FirstOrDefault().reference,
                        barcode = x.FirstOrDefault().barcode,
                        prixht = x.FirstOrDefault().prixht,
                        prixttc = x.FirstOrDefault().prixttc,
                        qte = x.Sum(x => x.qte),
                        qtestock = x.Sum(x => x.qtestock),
                        qtetrans = x.Sum(x => x.qtetrans),
                        totalht = x.Sum(x => x.totalht),
                        totalhtnet = x.Sum(x => x.totalhtnet),
                        remise = x.FirstOrDefault().remise,
                        remise2 = x.FirstOrDefault().remise2,
                        totalttc = x.Sum(x => x.totalttc),
                        totalttcnet = x.Sum(x => x.totalttcnet),
                        dc = x.FirstOrDefault().dc,
                        fodec = x.FirstOrDefault().fodec,
                        tva = x.FirstOrDefault().tva,
                        description = x.FirstOrDefault().description,
                        ordre = x.FirstOrDefault().ordre,
                        prixttcnet = x.FirstOrDefault().prixttcnet,
                        htachat = x.FirstOrDefault().htachat,
                        ttcachat = x.FirstOrDefault().ttcachat,
                        margeht = x.Sum(x => x.margeht),
                        margettc = x.Sum(x => x.margettc),
                        margeuht = x.FirstOrDefault().margeuht,
                        margeuttc = x.FirstOrDefault().margeuttc,
                        pmargeht = x.FirstOrDefault().pmargeht,
                        pmargettc = x.FirstOrDefault().pmargettc,
                        isnewrow = false,
                        docorigine1 = x.FirstOrDefault().docorigine1,
                        docorigine2 = x.FirstOrDefault().docorigine2,
                        docorigine = !(string.IsNullOrEmpty(x.FirstOrDefault().docorigine1)) ? System.String.Concat("BC ", x.FirstOrDefault().docorigine1) : (!(string.IsNullOrEmpty(x.FirstOrDefault().docorigine2)) ? System.String.Concat("DEV ", x.FirstOrDefault().docorigine2):"")
                    };
                // The grouped query is returned unexecuted.
                return qr;
            }
            // For any mode other than 1, the flat mapped query is returned unexecuted.
            return q;
        }
    }
}
