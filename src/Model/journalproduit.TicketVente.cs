/*
 * Turns ticket sale detail lines into product journal rows tagged as type 4, "Ticket", "Vente".
 * The single method receives a query of detail lines and an optional client collection that
 * supplies each row's tiers name. It returns a composed query that the caller enumerates later.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Galvalia.Model
{
    public partial class journalproduit
    {
        /// <summary>
        /// When cc is null, tiers is an empty string. Otherwise it is the nom of the first client
        /// whose clientid matches the ticket's. familleid and sousfamilleid fall back to 0 without
        /// a produit. Taille and Couleur stay null without produit2id.
        /// </summary>
        public static IQueryable<journalproduit> GetProduitcticket(IQueryable<detcticket> query, ObservableCollection<client> cc)
        {
            // ttcnet is the net unit price: totalttcnet 9 over qte 2 gives 4.5, and qte 0 gives 0
            // rather than dividing by zero. totalbrutttc adds the discount value back to the net
            // total, then negates it for returns.
            try
            {
                // Returned lines are negated in quantity, totals and TVA, so summing a column nets
                // returns against sales. For example, vremise with ttc 10, qte 2 and remise 5
                // gives 10*2*5/100 = 1.
                return query.Select(x => new journalproduit
                {
                    detid = x.detcticketid,
                    produitid = x.produitid,
                    description = x.description,
                    ht = x.ht,
                    qtevendu = x.retour == false ? x.qte : 0m,
                    qteretour = x.retour == true ? -x.qte : 0m,
                    qte = x.retour == false ? x.qte : -x.qte,
                    qtetrans = x.qtetrans,
                    totalht = x.retour == false ? x.totalht : -x.totalht,
                    ttc = x.ttc,
                    ttcnet = x.qte == 0 ? 0 : Math.Round(x.totalttcnet / x.qte, 3),
                    remise = x.remise,
                    vremise = x.ttc * x.qte * x.remise / 100m,
                    totalhtnet = x.retour == false ? x.totalhtnet : -x.totalhtnet,
                    totalttc = x.retour == false ? x.totalttcnet : -x.totalttcnet,
                    totalbrutttc = x.retour == false
                        ? x.totalttcnet + x.ttc * x.qte * x.remise / 100m
                        : -(x.totalttcnet + x.ttc * x.qte * x.remise / 100m),
                    tva = x.retour == false ? x.vtva : -x.vtva,
                    date = x.cticket.cticketdate,
                    typeid = 4,
                    clientid = x.cticket.clientid,
                    siteid = x.siteid,
                    familleid = x.produit == null ? 0 : x.produit.familleid,
                    sousfamilleid = x.produit == null ? 0 : x.produit.sousfamilleid,
                    tiers = cc == null ? "" : cc.Where(v => v.clientid == x.cticket.clientid).Select(v => v.nom).FirstOrDefault(),
                    docid = x.cticketid,
                    docnumero = x.cticket.cticketnumero,
                    doclibelle = "Ticket",
                    doctype = "Vente",
                    valeurht = x.produit.ht_achat,
                    valeurttc = x.produit.ttc_achat,
                    week = GetWeekOfMonth(x.cticket.cticketdate),
                    produit2id = x.produit2id,
                    Taille = x.produit2id != null ? x.produit2.taille.taillelibelle : null,
                    Couleur = x.produit2id != null ? x.produit2.couleur.couleurlibelle : null
                });
            }
            catch (Exception)
            {
                // Callers must check for null before enumerating the result.
                return null;
            }
        }
    }
}
