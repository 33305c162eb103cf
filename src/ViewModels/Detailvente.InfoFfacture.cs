/*
 * Builds a query that turns invoice detail rows from the detffactureview source into Detailvente
 * line objects. Each output line copies the source values, gets a computed global discount
 * percentage and a labelled origin-document reference. With modeid 1 the lines are merged into one
 * line per product. The result is still an IQueryable, so nothing runs until the caller enumerates
 * it.
 */
using DevExpress.Mvvm;
using System.Linq;
using System.Windows;

namespace Galvalia.ViewModels
{
    public partial class Detailvente : BindableBase
    {
        /// <summary>
        /// modeid defaults to 0, which keeps one output line per source row; only the value 1 turns
        /// on grouping.
        /// </summary>
        public static IQueryable<Detailvente> GetInfoffacture(IQueryable<detffactureview> query,int modeid = 0)
        {
            IQueryable<Detailvente> result = from p in query
                             select new Detailvente
                             {
                                 id = p.id,
                                 produitid = p.produitid,
                                 libelle = p.libelle,
                                 code = p.code,
                                 reference = p.reference,
                                 barcode = p.barcode,
                                 prixht = p.prixht,
                                 prixttc = p.prixttc,
                                 qte = p.qte,
                                 qtestock = p.qtestock,
                                 qtetrans = p.qtetrans,
                                 totalht = p.totalht,
                                 totalhtnet = p.totalhtnet,
                                 remise = p.remise,
                                 remise2 = p.remise2,
                                 remise3 = p.remise3,
                                 remiseg = p.totalht > 0?(1 - (p.totalhtnet / p.totalht)) * 100 : 0,
                                 totalttc = p.totalttc,
                                 totalttcnet = p.totalttcnet,
                                 dc = p.dc,
                                 fodec = p.fodec,
                                 tva = p.tva,
                                 description = p.description,
                                 ordre = p.ordre,
                                 produit2id = p.produit2id,
                                 prodid = p.prodid,
                                 prixttcnet=p.prixttcnet,
                                 taillelibelle = p.taillelibelle,
                                 couleurlibelle = p.couleurlibelle,
                                 isnewrow = false,
                                 docorigine1 = p.docorigine1,
                                 docorigine2 = p.docorigine2,
                                 docorigine3 = p.docorigine3,
                                 docorigine = !string.IsNullOrEmpty(p.docorigine1)?string.Concat("BL ", p.docorigine1):(!string.IsNullOrEmpty(p.docorigine2)?string.Concat("BC ",p.docorigine2):(!string.IsNullOrEmpty(p.docorigine3)?string.Concat("DEV ",p.docorigine3):(""))),
                             };
            // Grouping runs on the projected lines, so the key and sums use the Detailvente values
            // built above.
            if (modeid == 1) result = from p in result
                          group p by p.produitid into grp
                          select new Detailvente
                          {
                              // Fields that are not summed come from whichever line the provider
                              // yields first in each group.
                              id = grp.FirstOrDefault().id,
                              produitid = grp.Key,
                              libelle = grp.FirstOrDefault().libelle,
                              code = grp.FirstOrDefault().code,
                              reference = grp.FirstOrDefault().reference,
                              barcode = grp.FirstOrDefault().barcode,
                              prixht = grp.FirstOrDefault().prixht,
                              prixttc = grp.FirstOrDefault().prixttc,
                              qte = grp.Sum(x => x.qte),
                              qtestock = grp.Sum(x => x.qtestock),
                              qtetrans = grp.Sum(x => x.qtetrans),
                              totalht = grp.Sum(x => x.totalht),
                              totalhtnet = grp.Sum(x => x.totalhtnet),
                              remise = grp.FirstOrDefault().remise,
                              remise2 = grp.FirstOrDefault().remise2,
                              totalttc = grp.Sum(x => x.totalttc),
                              totalttcnet = grp.Sum(x => x.totalttcnet),
                              dc = grp.FirstOrDefault().dc,
                              fodec = grp.FirstOrDefault().fodec,
                              tva = grp.FirstOrDefault().tva,
                              description = grp.FirstOrDefault().description,
                              ordre = grp.FirstOrDefault().ordre,
                              prixttcnet= grp.FirstOrDefault().prixttcnet,
                              isnewrow = false,
                              docorigine1 = grp.FirstOrDefault().docorigine1,
                              docorigine2 = grp.FirstOrDefault().docorigine2,
                              docorigine = !string.IsNullOrEmpty(grp.FirstOrDefault().docorigine1) ? string.Concat("BL ", grp.FirstOrDefault().docorigine1) : (!string.IsNullOrEmpty(grp.FirstOrDefault().docorigine4) ? string.Concat("TK ", grp.FirstOrDefault().docorigine4) : (!string.IsNullOrEmpty(grp.FirstOrDefault().docorigine2) ? string.Concat("BC ", grp.FirstOrDefault().docorigine2) : (!string.IsNullOrEmpty(grp.FirstOrDefault().docorigine3) ? string.Concat("DEV ", grp.FirstOrDefault().docorigine3) : ("")))),
                          };
            // The query is returned unexecuted, whether grouped or not.
            return result;
        }
    }
}
