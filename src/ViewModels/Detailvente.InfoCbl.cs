/*
 * Turns rows of a detcblview query into Detailvente objects and adds margin figures and an origin
 * label to each. When asked, it then merges the rows into one per product. Nothing runs here: the
 * result is a query that the caller enumerates.
 */
using DevExpress.Mvvm;
using Dapper;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System;
using DevExpress.Mvvm.Xpf;
using Galvalia;

namespace Galvalia.ViewModels
{
    public partial class Detailvente : BindableBase
    {
        /// <summary>
        /// With any modeid other than 1, the result has one row per source row. With modeid 1, rows
        /// are merged by product.
        /// </summary>
        public static IQueryable<Detailvente> GetInfocbl(IQueryable<detcblview> query, int modeid = 0)
        {
            // Worked margin example, with qte 4, totalhtnet 100 and htachat 20. margeht is 100 −
            // 80 = 20, and margeuht is 100/4 − 20 = 5. pmargeht is 5/20 × 100 = 25. When qte is 0,
            // the unit price counts as 0, so margeuht becomes −htachat. When the purchase price is
            // 0 or less, the percentage is set to 100. docorigine1 wins over docorigine2, and with
            // neither set the label is empty.
            var queryres = query.Select(x => new Detailvente()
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
                taillelibelle=x.taillelibelle,             
                couleurlibelle=x.couleurlibelle,
                htachat = x.htachat,
                ttcachat = x.ttcachat,
                margeht = x.totalhtnet - (x.htachat * x.qte),
                margettc = x.totalttcnet - (x.ttcachat * x.qte),
                margeuht = Math.Round((x.qte != 0 ? x.totalhtnet / x.qte : 0) - x.htachat, 6),
                margeuttc = Math.Round((x.qte != 0 ? x.totalttcnet / x.qte : 0) - x.ttcachat, 6),
                pmargeht = Math.Round(x.htachat > 0 ? ((((x.qte != 0 ? x.totalhtnet / x.qte : 0) - x.htachat) / x.htachat) * 100) : 100, 6),
                pmargettc = Math.Round(x.ttcachat > 0 ? ((((x.qte != 0 ? x.totalttcnet / x.qte : 0) - x.ttcachat) / x.ttcachat) * 100) : 100, 6),
                isnewrow = false,
                docorigine1 = x.docorigine1,
                docorigine2 = x.docorigine2,
                docorigine = !string.IsNullOrEmpty(x.docorigine1) ? "BC " + x.docorigine1
                : (!string.IsNullOrEmpty(x.docorigine2) ? "DEV " + x.docorigine2 : "")
            });
            // This block runs only for modeid 1. The GroupBy works on the projected rows, so the
            // margin values computed above are already in place.
            if (modeid == 1)
            {
                // qte, qtestock, qtetrans, the four totals and margeht/margettc are summed over
                // the group. Every other field is copied from whichever row the group yields
                // first. So the unit margins and percentages are not recomputed from the summed
                // totals. produit2id, prodid, taillelibelle and couleurlibelle are left unset in
                // this mode.
                queryres = queryres.GroupBy(x => x.produitid)
            .Select(x => new Detailvente()
            {
                id = x.FirstOrDefault().id,
                produitid = x.Key,
                libelle = x.FirstOrDefault().libelle,
                code = x.FirstOrDefault().code,
                reference = x.FirstOrDefault().reference,
                barcode = x.FirstOrDefault().barcode,
                prixht = x.FirstOrDefault().prixht,
                prixttc = x.FirstOrDefault().prixttc,
                qte = x.Sum(y => y.qte),
                qtestock = x.Sum(y => y.qtestock),
                qtetrans = x.Sum(y => y.qtetrans),
                totalht = x.Sum(y => y.totalht),
                totalhtnet = x.Sum(y => y.totalhtnet),
                remise = x.FirstOrDefault().remise,
                remise2 = x.FirstOrDefault().remise2,
                totalttc = x.Sum(y => y.totalttc),
                totalttcnet = x.Sum(y => y.totalttcnet),
                dc = x.FirstOrDefault().dc,
                fodec = x.FirstOrDefault().fodec,
                tva = x.FirstOrDefault().tva,
                description = x.FirstOrDefault().description,
                ordre = x.FirstOrDefault().ordre,
                prixttcnet = x.FirstOrDefault().prixttcnet,
                htachat = x.FirstOrDefault().htachat,
                ttcachat = x.FirstOrDefault().ttcachat,
                margeht = x.Sum(y => y.margeht),
                margettc = x.Sum(y => y.margettc),
                margeuht = x.FirstOrDefault().margeuht,
                margeuttc = x.FirstOrDefault().margeuttc,
                pmargeht = x.FirstOrDefault().pmargeht,
                pmargettc = x.FirstOrDefault().pmargettc,
                isnewrow = false,
                docorigine1 = x.FirstOrDefault().docorigine1,
                docorigine2 = x.FirstOrDefault().docorigine2,
                docorigine = !string.IsNullOrEmpty(x.FirstOrDefault().docorigine1) ? "BC " + x.FirstOrDefault().docorigine1
                : (!string.IsNullOrEmpty(x.FirstOrDefault().docorigine2) ? "DEV " + x.FirstOrDefault().docorigine2 : "")
            });
            }
            // The query runs only when the caller enumerates it, so a failure in the translated
            // query shows up at that point.
            return queryres;

        }


    }
}
