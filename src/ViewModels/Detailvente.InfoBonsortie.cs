/*
 * Turns rows of detbonsortieview into Detailvente objects as an IQueryable, so the mapping becomes
 * part of the caller's query and runs only when the result is enumerated. When grouping is
 * requested, a second projection is layered on the first, merging rows that share a produitid.
 */
using DevExpress.Mvvm;
using System.Linq;

namespace Galvalia.ViewModels
{
    public partial class Detailvente : BindableBase
    {
        /// <summary>
        /// modeid 1 groups the rows by product; any other value, including the default 0, returns
        /// one Detailvente per source row.
        /// </summary>
        public static IQueryable<Detailvente> GetInfobonsortie(IQueryable<detbonsortieview> query, int modeid = 0)
        {
            // remiseg is the overall discount as a percentage. For example, totalht 200 and
            // totalhtnet 150 give (1 - 0.75) * 100 = 25. When totalht is zero or less it is 0,
            // which avoids dividing by zero.
            var retour = query.Select(x => new Detailvente()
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
                totalht = x.totalht,
                totalttc = x.totalttc,
                totalhtnet = x.totalhtnet,
                remise = x.remise,
                remiseg = x.totalht > 0 ? (1 - (x.totalhtnet / x.totalht)) * 100 : 0,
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
                isnewrow = false,
                docorigine1 = x.docorigine1,
                docorigine2 = x.docorigine2
            });

            if (modeid == 1) //grouper
            {
                // Quantities and totals are summed per produitid: rows with qte 2 and 3 give 5.
                // Other fields come from FirstOrDefault, and with no ordering that is whichever
                // row the provider yields first. Fields not set here, such as remiseg,
                // taillelibelle and couleurlibelle, keep their defaults.
                retour = retour.GroupBy(x => x.produitid).Select(x => new Detailvente()
                {
                    id = x.FirstOrDefault().id,
                    produitid = x.Key,
                    libelle = x.FirstOrDefault().libelle,
                    code = x.FirstOrDefault().code,
                    reference = x.FirstOrDefault().reference,
                    barcode = x.FirstOrDefault().barcode,
                    prixht = x.FirstOrDefault().prixht,
                    prixttc = x.FirstOrDefault().prixttc,
                    qte = x.Sum(k => k.qte),
                    qtestock = x.Sum(k => k.qtestock),
                    totalht = x.Sum(k => k.totalht),
                    totalttc = x.Sum(k => k.totalttc),
                    totalhtnet = x.Sum(k => k.totalhtnet),
                    remise = x.FirstOrDefault().remise,
                    remise2 = x.FirstOrDefault().remise2,
                    totalttcnet = x.Sum(k => k.totalttcnet),
                    dc = x.FirstOrDefault().dc,
                    fodec = x.FirstOrDefault().fodec,
                    tva = x.FirstOrDefault().tva,
                    description = x.FirstOrDefault().description,
                    ordre = x.FirstOrDefault().ordre,
                    prixttcnet = x.FirstOrDefault().prixttcnet,
                    isnewrow = false,
                    docorigine1 = x.FirstOrDefault().docorigine1,
                    docorigine2 = x.FirstOrDefault().docorigine2


                });
            }
            // Nothing has run against the data source yet; filters or ordering the caller adds are
            // composed into the same query.
            return retour;

        }
    }
}
