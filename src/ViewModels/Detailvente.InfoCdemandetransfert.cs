/*
 * Turns rows of the transfer-request detail view into Detailvente items through a LINQ projection,
 * with no filtering or ordering of its own.
 */
namespace Galvalia.ViewModels
{
    using System.Linq;
    using System.Linq.Expressions;
    using DevExpress.Mvvm;
    using Galvalia.Model;
    public partial class Detailvente : BindableBase
    {
        /// <summary>
        /// Null input is not checked; the result yields one item per row of the query.
        /// </summary>
        public static IQueryable<Detailvente> GetInfocdemandetransfert(IQueryable<detdemandetransfertsview> query)
        {
            // Most fields copy across by name, but barcode takes barcode2, the sale prices take
            // ht_vente and ttc_vente, the purchase prices take ht_achat and ttc_achat, and
            // isnewrow is false for every item.
            var iq = from x in query
                     select new Detailvente
                     {
                         id = x.detdemandetransfertid,
                         produitid = x.produitid,
                         libelle = x.produitlibelle,
                         code = x.produitcode,
                         reference = x.reference,
                         barcode = x.barcode2,
                         prixht = x.ht_vente,
                         prixttc = x.ttc_vente,
                         qte = x.qte,
                         qteenvoi = x.qteenvoi,
                         qterecu = x.qterecu,
                         qteecart = x.qteecart,
                         description    = x.description,
                         ordre = x.ordre,
                         produit2id = x.produit2id,
                         taillelibelle = x.taillelibelle,
                         couleurlibelle = x.couleurlibelle,
                         htachat = x.ht_achat,
                         ttcachat = x.ttc_achat,
                         isnewrow = false,
                         
                     };

            // The query is only built here and runs when the caller enumerates it, so later
            // filters join it first.
            return iq;

        }

    }
}
