/*
 * Turns sales order lines into journal rows marked "Commande", "Vente" and type 1, taking the
 * date, client, number and employee name from each line's parent order. The client name comes from
 * the given client collection: a null collection gives an empty string, and no match gives null.
 */
using DevExpress.Mvvm;
using FastReport;
using FastReport.Utils;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Galvalia.Model
{
    public partial class journalproduit
    {
        /// <summary>
        /// The projection is deferred and runs only when the caller enumerates it. A line counts as
        /// transferred only when the transferred quantity equals the ordered one: 5 of 5 is true, 3
        /// of 5 is false. Size and colour labels are filled only when a second product id is set.
        /// </summary>
        public static IQueryable<journalproduit> GetProduitcc(IQueryable<detcc> query, ObservableCollection<client> cc)
        {
            // Select only builds the query here, so this guard covers building it, not errors
            // raised later during enumeration.
            try
            {
                // Net unit price is the net line total divided by quantity, rounded to 3 decimals:
                // 10.000 over 3 gives 3.333. A line with zero quantity gives 0.
                return query.Select(x => new journalproduit()
                {
                    detid = x.detccid,
                    produitid = x.produitid,
                    description = x.description,

                    ht = x.ht,
                    qte = x.qte,
                    qtetrans = x.qtetrans,
                    transfere = x.qte == x.qtetrans,
                    totalht = x.totalht,
                    ttc = x.ttc,
                    ttcnet = x.qte == 0 ? 0 : Math.Round((x.totalttcnet / x.qte), 3),
                    remise = x.remise,
                    totalhtnet = x.totalhtnet,
                    totalttc = x.totalttcnet,
                    tva = x.vtva,
                    date = x.ccommande.ccommandedate,
                    typeid = 1,
                    clientid = x.ccommande.clientid,
                    siteid = x.siteid,
                    tiers = cc == null ? "" : cc.Where(v => v.clientid == x.ccommande.clientid).Select(v => v.nom).FirstOrDefault(),
                    docid = x.ccommandeid,
                    docnumero = x.ccommande.ccommandenumero,
                    commercial = x.ccommande.employee.name,
                    doclibelle = "Commande",
                    doctype = "Vente",
                    produit2id = x.produit2id,
                    Taille = x.produit2id == null ? null : x.produit2.taille.taillelibelle,
                    Couleur = x.produit2id == null ? null : x.produit2.couleur.couleurlibelle

                });
            }
            catch (Exception)
            {
                // On failure callers get null instead of a query, so they must check for null
                // before enumerating.
                return null;
            }
        }
    }
}
