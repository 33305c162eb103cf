/*
 * Turns rows of a sales-detail view into Detailvente objects with computed margins, and can fold
 * them into one row per product. The method composes a projection, and for mode 1 a grouping, onto
 * the incoming IQueryable without running it, so the query provider evaluates everything only when
 * the caller enumerates the result. Grouping works on the already projected lines and recomputes
 * margins from the group totals.
 */
using DevExpress.Mvvm;
using System;
using System.Linq;

namespace Galvalia.ViewModels
{
    public partial class Detailvente : BindableBase
    {
        /// <summary>
        /// The origin label puts "BC " before docorigine1 when it is non-empty. Otherwise it puts
        /// "DEV " before docorigine2, or is empty when both are empty. For example, docorigine1
        /// null and docorigine2 "X" give "DEV X".
        /// </summary>
        public static IQueryable<Detailvente> GetInfocbr(IQueryable<detcbrview> query, int modeid=0)
        {
            // Unit margins divide by qte; a line with qte 0 takes a unit price of 0, and a null qte
            // gives a null. When the purchase cost is 0 or less, the margin
            // percentage is fixed at 100 instead of dividing by it. Example: totalhtnet 150, qte
            // 3, htachat 40 gives unit margin 10 and pmargeht 25.
            var q = query.Select(x => new Detailvente
            {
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
                margeuht = Math.Round((x.qte != 0 ? x.totalhtnet / x.qte : 0) - x.htachat, 6),
                margeuttc = Math.Round((x.qte != 0 ? x.totalttcnet / x.qte : 0) - x.ttcachat, 6),
                pmargeht = Math.Round(x.htachat > 0 ? (((x.qte != 0 ? x.totalhtnet / x.qte : 0) - x.htachat) / x.htachat) * 100 : 100, 6),
                pmargettc = Math.Round(x.ttcachat > 0 ? (((x.qte != 0 ? x.totalttcnet / x.qte : 0) - x.ttcachat) / x.ttcachat) * 100 : 100, 6),
                isnewrow = false,
                docorigine1 = x.docorigine1,
                docorigine2 = x.docorigine2,
                docorigine = string.IsNullOrEmpty(x.docorigine1) ? (string.IsNullOrEmpty(x.docorigine2) ? "" : string.Concat("DEV ",x.docorigine2)) : string.Concat("BC ", x.docorigine1)
            });
            // Only modeid 1 groups the lines. Any other value, including the default 0, returns
            // one row per detail line.
            if (modeid == 1)
            {
                // In each produitid group, qte, qtestock, qtetrans and the four totals are summed.
                // Prices, discounts, taxes, purchase costs, texts and origins come from the first
                // row the provider yields for the group. Margins are not summed from the per-line
                // values: they are rebuilt from the summed totals and that first row's purchase
                // cost, keeping the zero-quantity and non-positive-cost rules. Example: two lines
                // with qte 2 and 3, totalhtnet 100 and 150, htachat 40. They give qte 5 and
                // totalhtnet 250, so the unit price is 50, margeuht is 10, margeht is 250 - 200 =
                // 50 and pmargeht is 25.
                q = q.GroupBy(x => x.produitid).Select(x => new Detailvente
                {
                    id = x.Select(y => y.id).FirstOrDefault(),
                    produitid = x.Key,
                    libelle = x.Select(y => y.libelle).FirstOrDefault(),
                    code = x.Select(y => y.code).FirstOrDefault(),
                    reference = x.Select(y => y.reference).FirstOrDefault(),
                    barcode = x.Select(y => y.barcode).FirstOrDefault(),
                    prixht = x.Select(y => y.prixht).FirstOrDefault(),
                    prixttc = x.Select(y => y.prixttc).FirstOrDefault(),
                    qte = x.Sum(x => x.qte),
                    qtestock = x.Sum(x => x.qtestock),
                    qtetrans = x.Sum(x => x.qtetrans),
                    totalht = x.Sum(x => x.totalht),
                    totalhtnet = x.Sum(x => x.totalhtnet),
                    remise = x.Select(x => x.remise).FirstOrDefault(),
                    remise2 = x.Select(x => x.remise2).FirstOrDefault(),
                    totalttc = x.Sum(x => x.totalttc),
                    totalttcnet = x.Sum(x => x.totalttcnet),
                    dc = x.Select(y => y.dc).FirstOrDefault(),
                    fodec = x.Select(y => y.fodec).FirstOrDefault(),
                    tva = x.Select(y => y.tva).FirstOrDefault(),
                    description = x.Select(y => y.description).FirstOrDefault(),
                    ordre = x.Select(y => y.ordre).FirstOrDefault(),
                    prixttcnet = x.Select(y => y.prixttcnet).FirstOrDefault(),
                    htachat = x.Select(y => y.htachat).FirstOrDefault(),
                    ttcachat = x.Select(y => y.ttcachat).FirstOrDefault(),
                    margeht = x.Sum(x => x.totalhtnet) - (x.Select(y => y.htachat).FirstOrDefault() * x.Sum(x => x.qte)),
                    margettc = x.Sum(x => x.totalttcnet) - (x.Select(y => y.ttcachat).FirstOrDefault() * x.Sum(x => x.qte)),
                    margeuht = Math.Round((x.Sum(x => x.qte) != 0 ? x.Sum(x => x.totalhtnet) / x.Sum(x => x.qte) : 0) - x.Select(y => y.htachat).FirstOrDefault(), 6),
                    margeuttc = Math.Round((x.Sum(x => x.qte) != 0 ? x.Sum(x => x.totalttcnet) / x.Sum(x => x.qte) : 0) - x.Select(y => y.ttcachat).FirstOrDefault(), 6),
                    pmargeht = Math.Round(x.Select(x => x.htachat).FirstOrDefault() > 0 ? (((x.Sum(x => x.qte) != 0 ? x.Sum(x => x.totalhtnet) / x.Sum(x => x.qte) : 0) - x.Select(y => y.htachat).FirstOrDefault()) / x.Select(x => x.htachat).FirstOrDefault()) * 100 : 100, 6),
                    pmargettc = Math.Round(x.Select(x => x.ttcachat).FirstOrDefault() > 0 ? (((x.Sum(x => x.qte) != 0 ? x.Sum(x => x.totalttcnet) / x.Sum(x => x.qte) : 0) - x.Select(x => x.ttcachat).FirstOrDefault()) / x.Select(x => x.ttcachat).FirstOrDefault()) * 100 : 100, 6),
                    isnewrow = false,
                    docorigine1 = x.Select(x => x.docorigine1).FirstOrDefault(),
                    docorigine2 = x.Select(x => x.docorigine2).FirstOrDefault(),
                    docorigine = string.IsNullOrEmpty(x.Select(x => x.docorigine1).FirstOrDefault()) ? (string.IsNullOrEmpty(x.Select(x => x.docorigine2).FirstOrDefault()) ? "" : string.Concat("DEV ", x.Select(x => x.docorigine2).FirstOrDefault())) : string.Concat("BC ", x.Select(x => x.docorigine1).FirstOrDefault())
                });
            }
            // The result is still a deferred query. Callers can add filters, ordering or paging
            // before it runs, and each enumeration runs it again against the source.
            return q;
        }
    }
}
