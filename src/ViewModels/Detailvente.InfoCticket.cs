/*
 * Turns ticket detail view rows into Detailvente items as a deferred query that the caller
 * enumerates. Each row is copied field by field with a derived origin label. Mode 1 then merges
 * the rows of each product into one line.
 */
using DevExpress.Mvvm;
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;

namespace Galvalia.ViewModels
{
    public partial class Detailvente : BindableBase
    {
        /// <summary>
        /// Returns null if building the query throws. Because IQueryable execution is deferred,
        /// errors raised while running it surface only when the caller enumerates the result.
        /// </summary>
        public static IQueryable<Detailvente> GetInfocticket(IQueryable<detcticketview> query, int modeid = 0)
        {
            try
            {
                // The origin label prefers docorigine1 as "BC " plus its value, then docorigine2
                // as "DEV " plus its value, else an empty string. So docorigine1 "12" gives "BC
                // 12" even when docorigine2 is set.
                var fquery = query.Select(x => new Detailvente { id = x.id, produitid = x.produitid, libelle = x.libelle, code = x.code, reference = x.reference, barcode = x.barcode, prixht = x.prixht, prixttc = x.prixttc, qte = x.qte, qtestock = x.qtestock, qtetrans = x.qtetrans, totalht = x.totalht, totalhtnet = x.totalhtnet, remise = x.remise, remise2 = x.remise2, totalttc = x.totalttc, totalttcnet = x.totalttcnet, dc = x.dc, fodec = x.fodec, tva = x.tva, description = x.description, ordre = x.ordre, produit2id = x.produit2id, prodid = x.prodid, prixttcnet = x.prixttcnet, taillelibelle = x.taillelibelle, couleurlibelle = x.couleurlibelle, htachat = x.htachat, ttcachat = x.ttcachat, isnewrow = false, docorigine1 = x.docorigine1, docorigine2 = x.docorigine2, docorigine = (!string.IsNullOrEmpty(x.docorigine1)) ? string.Concat("BC ", x.docorigine1) : ((!string.IsNullOrEmpty(x.docorigine2)) ? string.Concat("DEV ", x.docorigine2) : ""), largeur = x.largeur, longueur = x.longueur });
                // Any modeid other than 1 keeps one item per source row.
                if (modeid == 1)
                {
                    // Quantities, totals and margeht/margettc are summed per produitid, and the
                    // other fields come from the group's first row. For example, two rows of
                    // product 5 with qte 2 and 3 become one item with qte 5 and the first row's
                    // prixht. Fields not listed here, such as largeur, keep their defaults.
                    fquery = fquery.GroupBy(x => x.produitid).Select(x => new Detailvente { id = x.FirstOrDefault().id, produitid = x.Key, libelle = x.FirstOrDefault().libelle, code = x.FirstOrDefault().code, reference = x.FirstOrDefault().reference, barcode = x.FirstOrDefault().barcode, prixht = x.FirstOrDefault().prixht, prixttc = x.FirstOrDefault().prixttc, qte = x.Sum(x => x.qte), qtestock = x.Sum(x => x.qtestock), qtetrans = x.Sum(x => x.qtetrans), totalht = x.Sum(x => x.totalht), totalhtnet = x.Sum(x => x.totalhtnet), remise = x.FirstOrDefault().remise, remise2 = x.FirstOrDefault().remise2, totalttc = x.Sum(x => x.totalttc), totalttcnet = x.Sum(x => x.totalttcnet), dc = x.FirstOrDefault().dc, fodec = x.FirstOrDefault().fodec, tva = x.FirstOrDefault().tva, description = x.FirstOrDefault().description, ordre = x.FirstOrDefault().ordre, prixttcnet = x.FirstOrDefault().prixttcnet, htachat = x.FirstOrDefault().htachat, ttcachat = x.FirstOrDefault().ttcachat, margeht = x.Sum(x => x.margeht), margettc = x.Sum(x => x.margettc), margeuht = x.FirstOrDefault().margeuht, margeuttc = x.FirstOrDefault().margeuttc, pmargeht = x.FirstOrDefault().pmargeht, pmargettc = x.FirstOrDefault().pmargettc, isnewrow = false, docorigine1 = x.FirstOrDefault().docorigine1, docorigine2 = x.FirstOrDefault().docorigine2, docorigine = (!string.IsNullOrEmpty(x.FirstOrDefault().docorigine1)) ? string.Concat("BC ", x.FirstOrDefault().docorigine1) : ((!string.IsNullOrEmpty(x.FirstOrDefault().docorigine2)) ? string.Concat("DEV ", x.FirstOrDefault().docorigine2) : "") });
                }
                return fquery;
            }
            catch (Exception)
            {
				// Callers must handle a null result.
				return null;
            }
        }
    }
}
