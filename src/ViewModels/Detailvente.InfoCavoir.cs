/*
 * Converts rows of the detcavoirview query into Detailvente view models for display, optionally
 * merging rows that share a product. GetInfocavoir first builds a per-row projection, then, only
 * when modeid is 1, wraps that projection in a second grouped projection. Both steps only compose
 * the IQueryable, so nothing runs against the source until the caller enumerates the result.
 */
using DevExpress.Mvvm;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Windows;

namespace Galvalia.ViewModels
{
    public partial class Detailvente : BindableBase
    {

        /// <summary>
        /// Any modeid other than 1, including the default 0, returns one view model per source row.
        /// Every result row gets isnewrow set to false.
        /// </summary>
        public static IQueryable<Detailvente> GetInfocavoir(IQueryable<detcavoirview> query, int modeid = 0)
        {
            // Copies the view's columns field by field. docorigine is the empty string when
            // docorigine1 is null or empty; otherwise it is "BR " plus docorigine1, so a
            // docorigine1 of "123" gives "BR 123". Margin fields are not set here, so they keep
            // the values Detailvente gives a new instance.
            var x = query.Select(x => new Galvalia.ViewModels.Detailvente()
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
                isnewrow = false,
                docorigine1 = x.docorigine1,
                docorigine2 = x.docorigine2,
                docorigine3 = x.docorigine3,
                docorigine4 = x.docorigine4,
                docorigine = x.docorigine1 == null || x.docorigine1 == "" ? "" : "BR " + x.docorigine1,
            });
            // Grouped mode puts all rows with the same produitid into one result row.
            if (modeid == 1)
            {
                // Quantities, totals and the two margin totals are summed across the group. Every
                // other listed field comes from the group's first row, and no ordering is applied
                // before that. For example, rows for product 5 with qte 2 and 3 become one row
                // with qte 5, and prixht comes from whichever row comes first. Fields left out of
                // this projection, such as prodid or taillelibelle, keep their default values.
                x = x.GroupBy(x => x.produitid).Select(x => new Galvalia.ViewModels.Detailvente()
                {
                    id = x.FirstOrDefault().id,
                    produitid = x.Key,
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
                    docorigine = x.FirstOrDefault().docorigine1 == null || x.FirstOrDefault().docorigine1 == "" ? "" : "BR " + x.FirstOrDefault().docorigine1,

                });
            }

            // The caller receives an unexecuted query.
            return x;
        }
    }

}
