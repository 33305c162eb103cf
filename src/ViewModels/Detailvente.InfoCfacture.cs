/*
 * Builds a deferred query that turns invoice detail view rows into Detailvente line items,
 * optionally merging lines of the same product. GetInfocfacture first copies each row field by
 * field and labels its source document, then, when modeid is above 1, groups the projected items
 * by produitid. Nothing runs until the caller enumerates the returned IQueryable, so callers can
 * still add filters, sorting or paging.
 */
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Mvvm;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Windows.Input;
using static Dapper.SqlMapper;

namespace Galvalia.ViewModels
{
    public partial class Detailvente : BindableBase
    {
        /// <summary>
        /// The default modeid of 0, and also 1, keep one output item per input row; any value above
        /// 1 merges rows per product.
        /// </summary>
        public static IQueryable<Galvalia.ViewModels.Detailvente> GetInfocfacture(IQueryable<detcfactureview> query, int modeid = 0)
        {
            IQueryable<detcfactureview> q = query;
            // Every item is marked isnewrow = false, since it comes from stored data. The
            // docorigine label takes the first non-empty reference in a fixed priority:
            // docorigine1 as BL, then docorigine4 as TK, then docorigine2 as BC, then docorigine3
            // as DEV, else an empty string. For example, with docorigine1 empty and docorigine4
            // set to 123, the label is "TK 123" even if docorigine2 is also filled.
            IQueryable < Galvalia.ViewModels.Detailvente> queryResult = q
              .Select(
              x => new Galvalia.ViewModels.Detailvente()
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
                  docorigine = !string.IsNullOrEmpty(x.docorigine1) ? $"BL {x.docorigine1}" :
                                                                       !string.IsNullOrEmpty(x.docorigine4) ? $"TK {x.docorigine4}" :
                                                                       !string.IsNullOrEmpty(x.docorigine2) ? $"BC {x.docorigine2}" :
                                                                       !string.IsNullOrEmpty(x.docorigine3) ? $"DEV {x.docorigine3}" : "",
              });

            // The check is a strict greater-than, so modeid 1 still returns the per-row projection
            // unchanged.
            if (modeid > 1)
            {
                // Quantities, totals and the margeht and margettc margins are summed over the
                // group, while prices, discounts, taxes, descriptions and origin labels come from
                // the group's first item as the query yields it. For example, two rows of one
                // product with qte 2 and 3 give a single item with qte 5 and the first row's
                // prixht. produit2id, prodid, taillelibelle, couleurlibelle, docorigine3 and
                // docorigine4 are not assigned here.
                queryResult = queryResult.GroupBy(x => x.produitid)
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
                        isnewrow = false,
                        docorigine1 = x.FirstOrDefault().docorigine1,
                        docorigine2 = x.FirstOrDefault().docorigine2,
                        docorigine = x.FirstOrDefault().docorigine,
                        margeht = x.Sum(x => x.margeht),
                        margettc = x.Sum(x => x.margettc),
                        margeuht = x.FirstOrDefault().margeuht,
                        margeuttc = x.FirstOrDefault().margeuttc,
                        pmargeht = x.FirstOrDefault().pmargeht,
                        pmargettc = x.FirstOrDefault().pmargettc,
                    });
            }

            // The query is returned without being executed, so a database error only appears when
            // the caller enumerates it.
            return queryResult;
        }
    }
}
