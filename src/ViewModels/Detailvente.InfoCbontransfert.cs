/*
 * Turns rows of detbontransfertsview into Detailvente objects through one query projection,
 * without running anything until the result is enumerated. modeid picks between one object per
 * source row and one object per product with its quantities and totals summed.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm;
using Galvalia.Model;
using System.Linq;

namespace Galvalia.ViewModels
{
    public partial class Detailvente : BindableBase
    {
        /// <summary>
        /// Returns a deferred query built on the caller's query, so filtering or ordering applied
        /// beforehand carries through. A modeid of exactly 0, the default, gives per-row output;
        /// any other value groups by product.
        /// </summary>
        public static IQueryable<Detailvente> GetInfocbontransfert(IQueryable<detbontransfertsview> query, int modeid = 0)
        {
            if (modeid == 0)
            {
                // Copies each row one to one, including produit2id, taillelibelle and
                // couleurlibelle, which only this branch assigns; isnewrow is set false here and
                // in the grouped branch.
                return query.Select(x => new Detailvente()
                {
                    id = x.detbontransfertid,
                    produitid = x.produitid,
                    libelle = x.produitlibelle,
                    code = x.produitcode,
                    reference=x.reference,
                    barcode= x.barcode2,
                    prixht= x.ht_vente,
                    prixttc= x.ttc_vente,
                    qte = x.qte,
                    qtestock = x.qtestock,
                    qtestock2 = x.qtestock2,
                    qteenvoi=x.qteenvoi,
                    qterecu=x.qterecu,
                    qteecart=x.qteecart,

                    description = x.description,
                    ordre = x.ordre,
                    produit2id = x.produit2id,
                    taillelibelle= x.taillelibelle,
                    couleurlibelle= x.couleurlibelle,
                    htachat = x.ht_achat,
                    ttcachat = x.ttc_achat,
                    etatbontransfertid=x.etatbontransfertid,

                    isnewrow = false,

                    totalht = x.totalht,
                    totalhtnet = x.totalhtnet,
                    totalttc = x.totalttc,
                    totalttcnet = x.totalttcnet,


                });
            }
            else
            {
                // Non-quantity fields come from FirstOrDefault of each group, which, with no
                // ordering, is whichever row comes first. For example, two rows of product 7 with
                // qte 3 and 2 give one object with qte 5, and id, prices and ordre are taken from
                // one of those two rows.
                return query.GroupBy(x => x.produitid).Select(x => new Detailvente()
                {
                    id = x.FirstOrDefault().detbontransfertid,
                    produitid = x.Key,
                    libelle = x.FirstOrDefault().produitlibelle,
                    code = x.FirstOrDefault().produitcode,
                    reference = x.FirstOrDefault().reference,
                    barcode = x.FirstOrDefault().barcode2,
                    prixht = x.FirstOrDefault().ht_vente,
                    prixttc = x.FirstOrDefault().ttc_vente,
                    qte = x.Sum(x => x.qte),
                    qtestock = x.Sum(x => x.qtestock),
                    qtestock2 = x.Sum(x => x.qtestock2),
                    qteenvoi = x.Sum(x => x.qteenvoi),
                    qterecu = x.Sum(x => x.qterecu),
                    qteecart = x.Sum(x => x.qteecart),

                    description = x.FirstOrDefault().description,
                    ordre = x.FirstOrDefault().ordre,
                    htachat = x.FirstOrDefault().ht_achat,
                    ttcachat = x.FirstOrDefault().ttc_achat,
                    etatbontransfertid = x.FirstOrDefault().etatbontransfertid,

                    isnewrow = false,

                    totalht = x.Sum(x=>x.totalht),
                    totalhtnet = x.Sum(x => x.totalhtnet),
                    totalttc = x.Sum(x => x.totalttc),
                    totalttcnet = x.Sum(x => x.totalttcnet),


                });
            }
        }


    }


}
