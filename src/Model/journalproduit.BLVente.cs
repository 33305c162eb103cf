/*
 * Turns delivery-note lines into journalproduit rows for sales reporting, and numbers a date's
 * week within its month. GetProduitcbl only builds the query, so the data is read later, when the
 * caller enumerates it.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;

namespace Galvalia.Model
{
    public partial class journalproduit
    {
        public static IQueryable<journalproduit> GetProduitcbl(IQueryable<detcbl> query,ObservableCollection<client>? cc)
        {
            try
            {
                // Select is deferred on IQueryable, so this try covers only building the query;
                // errors raised while the query runs reach the caller instead.
                return query.Select(x => new journalproduit
                {
                    detid = x.detcblid,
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
                    date = x.cbl.cbldate,
                    typeid = 2,
                    clientid = x.cbl.clientid,
                    siteid = x.siteid,
                    familleid = x.produit == null ? 0  : x.produit.familleid,
                    sousfamilleid = x.produit == null ? 0 : x.produit.sousfamilleid,
                    tiers = cc == null? "" : cc.Where(v => v.clientid == x.cbl.clientid).Select(v => v.nom).FirstOrDefault(),
                    docid = x.cblid,
                    docnumero = x.cbl.cblnumero,
                    commercial = x.cbl.employee.name,
                    doclibelle = "BL",
                    doctype = "Vente",
                    produit2id = x.produit2id,
                    Taille = x.produit2id != null ? x.produit2.taille.taillelibelle : null,
                    Couleur = x.produit2id != null ? x.produit2.couleur.couleurlibelle : null,
                });
            }
            catch (Exception e) { return null; }
        }
        public static int GetWeekOfMonth(DateTime date)
        {
            DateTime beginningOfMonth = new DateTime(date.Year, date.Month, 1);

            // Moves the date forward to the last day of its week under the current culture.
            while (date.Date.AddDays(1).DayOfWeek != CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek)
                date = date.AddDays(1);

            // For example, if the 1st is a Monday and the culture's week starts on Monday, the
            // 10th moves to the 14th: 13 days / 7 truncates to 1, plus 1 gives week 2.
            return (int)Math.Truncate((double)date.Subtract(beginningOfMonth).TotalDays / 7f) + 1;
        }
    }
}
