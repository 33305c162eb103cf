/*
 * Turns a query over detfdevisview rows into a query of Detailvente objects, copying each row's
 * product, price, quantity, discount, tax and total fields one to one.
 */
using System.Linq;
using DevExpress.Mvvm;

namespace Galvalia.ViewModels;

public partial class Detailvente: BindableBase
{
    /// <summary>
    /// Returns a composed query rather than a list, so nothing runs until the result is enumerated.
    /// </summary>
    public static IQueryable<Detailvente> GetInfofdevis(IQueryable<detfdevisview> query, int modeid = 0)
    {
        // Every projected item gets isnewrow set to false, since that value is not read from the
        // source row.
        return query.Select(x => new Detailvente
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
            isnewrow = false,
            docorigine1 = x.docorigine1,
        });
    }
}
