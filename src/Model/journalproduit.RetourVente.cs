/*
 * Turns sales-return detail rows into journal product entries as a query that runs only when
 * enumerated. Each row carries its return document's date, number, client and salesperson, and is
 * tagged as a return on the sale side.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;

namespace Galvalia.Model
{
    public partial class journalproduit
    {
        /// <summary>
        /// The client name comes from matching the return's clientid in cc; it is an empty string
        /// when cc is null and null when no client matches.
        /// </summary>
        public static IQueryable<journalproduit> GetProduitcbr(IQueryable<detcbr> query, ObservableCollection<client> cc)
        {
            try
            {
                // Unit net TTC is the total net TTC divided by the quantity, rounded to 3 places:
                // 12.5 over 4 gives 3.125, and a zero quantity gives 0 instead of dividing.
                var td = query.Select(x => new journalproduit

                {
                    detid = x.detcbrid,
                    produitid = x.produitid,
                    description = x.description,
                    ht = x.ht,
                    qte = x.qte,
                    qtetrans = x.qtetrans,
                    transfere = x.qte == x.qtetrans,
                    totalht = x.totalht,
                    ttc = x.ttc,
                    ttcnet = x.qte == 0 ? 0 : Math.Round(x.totalttcnet / x.qte, 3),                   
                    remise = x.remise,
                    totalhtnet = x.totalhtnet,
                    totalttc = x.totalttcnet,
                    tva = x.vtva,
                    date = x.cbr.cbrdate,
                    typeid = 5,//vente
                    clientid = x.cbr.clientid,
                    tiers = cc == null ? "" : cc.Where(v => v.clientid == x.cbr.clientid).Select(v => v.nom).FirstOrDefault(),
                    siteid = x.siteid,
                    docid = x.cbrid,
                    docnumero = x.cbr.cbrnumero,
                    commercial = x.cbr.employee.name,
                    doclibelle = "Retour",
                    
                    doctype = "Vente",
                    produit2id = x.produit2id,
                    Taille = x.produit2id != null ? x.produit2.taille.taillelibelle : null,
                    Couleur = x.produit2id != null ? x.produit2.couleur.couleurlibelle : null
                });
                return td;
            }
            catch (Exception ) { return null; }
        }
    }
}
