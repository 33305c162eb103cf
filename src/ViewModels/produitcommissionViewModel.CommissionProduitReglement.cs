/*
 * Builds two product commission reports for the view model, each returned as a list of
 * journalproduit rows. commissionproduit reads invoice lines whose invoice date falls between
 * dtDocDateDebut and dtDocDateFin and totals them per product. commissionreglement reads invoice
 * payments and scales each paid invoice's lines by the share of the invoice that the payment
 * covers, then totals them per product and payment. Both methods open their own XPOClass session
 * on each call, narrow the data by the usersitemodel and zonemodel selections, join lines to the
 * produits collection, and set commission to the summed net pre-tax total times tauxcommission
 * divided by 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using Galvalia.Model;

namespace Galvalia.ViewModels
{
    public partial class produitcommissionViewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Returns one row per product sold on invoices dated within the chosen range, with
        /// quantities and totals summed and the commission computed from the summed net pre-tax
        /// amount.
        /// </summary>
        public List<journalproduit> commissionproduit()
        {


            DateTime? datedepart = dtDocDateDebut;
            DateTime? mydatefin = dtDocDateFin;

            var DBXPO           = new XPOClass();
            bool issite = false;
            List<int> distsiteid = new List<int>();
            // Only selected sites with siteid above 1 are collected, so site 1 is never used as a
            // filter. If nothing qualifies, issite stays false and no site filter is applied at
            // all, which means every site is included.
            foreach (site site in DBXPO.DB.sites)
                if (usersitemodel.IsSelected(site) && site.siteid > 1)
                {
                    distsiteid.Add(site.siteid);
                    issite = true;
                }
            // The criterion is built even for an empty list, but it is only used when issite is
            // true.
            var sitec = CriteriaOperator.Parse("[siteid] IN (?)", distsiteid.ToList());
            bool isclient = false;




            bool iscommercial = false;

            bool iszone = false;

            List<int> distzoneid = new List<int>();
            // Zones are collected the same way as sites, except that there is no id threshold.
            foreach (zone c in DBXPO.DB.zones)
                if (zonemodel.IsSelected(c))
                {
                    distzoneid.Add(c.zoneid);
                    iszone = true;
                }
            // Zone is matched through the invoice's client, so an invoice is kept when its
            // client's zone is selected.
            var zonec = CriteriaOperator.Parse("[client.zoneid] IN (?)", distzoneid.ToList());

            List<long> disttfactiid = new List<long>();
            // Stays null when neither sites nor zones are selected, and the XPCollection below
            // then loads every invoice.
            CriteriaOperator cofiltres = null;

            if (issite == true)
                cofiltres = CriteriaOperator.And(sitec);



            // Combines the zone criterion with whatever site criterion exists, so with both
            // selected an invoice must match a chosen site and a chosen zone.
            if (iszone == true)
                cofiltres = CriteriaOperator.And(cofiltres, zonec);


            // Invoices are filtered only by site and zone here. The date range is applied to the
            // lines on the next line, so an invoice dated outside the range contributes no rows.
            var cps = new XPCollection<cfacture>(DBXPO.DB, cofiltres);
            var dets = new XPCollection<detcfacture>(DBXPO.DB, CriteriaOperator.Parse("[cfacture.cfacturedate] >= ? and [cfacture.cfacturedate] <= ?", datedepart, mydatefin));


            var journalList = new List<journalproduit>();

            // For each invoice, the date-filtered lines joined to their product are scanned again
            // and only that invoice's lines are kept. Header fields such as number, date, client
            // name and employee come from the invoice, and amounts come from the line.
            foreach (var l3 in cps)
            {
                // Per-line commission is net pre-tax total times rate over 100, for example 180 at
                // a rate of 5 gives 9. The employee name falls back to an empty string when no
                // employee is set.
                journalList.AddRange(dets.Join(produits, l1 => l1.produitid, l2 => l2.produitid, (a, l1) => new cp<detcfacture, produit> { l1 = a, l2 = l1 }).Where(a => a.l1.cfactureid == l3.cfactureid).ToList().Select(a =>
                    new journalproduit()
                    {
                        produitid = a.l1.produitid,
                        produit = a.l2,
                        docnumero = l3.cfacturenumero,
                        description = a.l1.description,
                        docid = l3.cfactureid,
                        detid = a.l1.detcfactureid,
                        clientid = l3.clientid,
                        familleid = a.l2.familleid,
                        sousfamilleid = a.l2.sousfamilleid,
                        categoryid = a.l2.categoryid,
                        qte = a.l1.qte,
                        qtetrans = a.l1.qtetrans,
                        transfere = false,
                        totalht = a.l1.totalht,
                        ht = a.l1.ht,
                        ttc = a.l1.ttc,
                        remise = a.l1.remise,
                        totalhtnet = a.l1.totalhtnet,
                        totalttc = a.l1.totalttcnet,
                        tva = a.l1.vtva,
                        siteid = a.l1.siteid,
                        date = l3.cfacturedate,
                        totalttcnet = a.l1.totalttcnet,
                        typeid = 3,
                        doclibelle = "Facture",
                        doctype = "Vente",
                        tiers = l3.client.nom,
                        commercial = l3.employee != null ? l3.employee.name : "",
                        tauxcommission=tauxcommission,
                        valcommission=a.l1.totalhtnet*tauxcommission/100
                    }));

            }


            // Groups by product only, so a product on several invoices becomes one row. Because
            // rows are ordered by date first, each FirstOrDefault field takes the earliest line's
            // value. The remise is the overall discount percentage, for example totalht 200 and
            // totalhtnet 180 give (1 - 0.9) * 100 = 10, and it is 0 when totalht sums to 0 or
            // less. docid is set to 0 because a row can span several invoices.
            return journalList.OrderBy(a => a.date).GroupBy(c => new { c.produitid })
                .Select(x => new journalproduit
                {
                    produitid = x.Key.produitid,
                    remise = (x.Sum(j => j.totalht) > 0 ? (1 - (x.Sum(j => j.totalhtnet) / x.Sum(j => j.totalht))) * 100 : 0),
                    produit = x.Select(j => j.produit).FirstOrDefault(),
                    ht = x.Select(j => j.ht).FirstOrDefault(),
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    qtetrans = x.Sum(j => j.qtetrans),
                    totalht = x.Sum(j => j.totalht),
                    ttc = x.Select(j => j.ttc).FirstOrDefault(),
                    tva = x.Select(j => j.tva).FirstOrDefault(),
                    typeid = x.Select(j => j.typeid).FirstOrDefault(),
                    clientid = x.Select(j => j.clientid).FirstOrDefault(),
                    siteid = x.Select(j => j.siteid).FirstOrDefault(),
                    familleid = x.Select(j => j.familleid).FirstOrDefault(),
                    sousfamilleid = x.Select(j => j.sousfamilleid).FirstOrDefault(),
                    categoryid = x.Select(j => j.categoryid).FirstOrDefault(),
                    docid = 0,
                    date = x.Select(j => j.date).FirstOrDefault(),
                    tauxcommission=tauxcommission,
                    valcommission= x.Sum(j => j.totalhtnet) * tauxcommission / 100

                }).ToList();
        }



        /// <summary>
        /// Returns one row per product per payment, with each invoice line's amounts scaled by the
        /// fraction of the invoice that the payment settles.
        /// </summary>
        public List<journalproduit> commissionreglement()
        {


            DateTime? datedepart = dtDocDateDebut;
            DateTime? mydatefin = dtDocDateFin;

            var DBXPO           = new XPOClass();
            bool issite = false;
            List<int> distsiteid = new List<int>();
            foreach (site site in DBXPO.DB.sites)
                if (usersitemodel.IsSelected(site) && site.siteid > 1)
                {
                    distsiteid.Add(site.siteid);
                    issite = true;
                }
            // Site and zone are reached through the payment's encaisement, not through the
            // invoice.
            var sitec = CriteriaOperator.Parse("[encaisement.siteid] IN (?)", distsiteid.ToList());
            bool isclient = false;




            bool iscommercial = false;

            bool iszone = false;

            List<int> distzoneid = new List<int>();
            foreach (zone c in DBXPO.DB.zones)
                if (zonemodel.IsSelected(c))
                {
                    distzoneid.Add(c.zoneid);
                    iszone = true;
                }
            var zonec = CriteriaOperator.Parse("[encaisement.client.zoneid] IN (?)", distzoneid.ToList());

            List<long> disttfactiid = new List<long>();
            CriteriaOperator cofiltres = null;

            if (issite == true)
                cofiltres = CriteriaOperator.And(sitec);



            if (iszone == true)
                cofiltres = CriteriaOperator.And(cofiltres, zonec);


            // Payments are filtered only by site and zone, and no date criterion is applied to
            // them.
            var credits = new XPCollection<factureregelment>(DBXPO.DB, cofiltres);
            // Loads every invoice line without a filter, and each payment then picks the lines of
            // its own invoice.
            var dets = new XPCollection<detcfacture>(DBXPO.DB);


            var journalList = new List<journalproduit>();

            foreach (var credit in credits)
            {
                decimal montantttcregle = credit.montantttc;
                // Takes the smaller of the payment amount and the invoice's net TTC total, so a
                // payment larger than its invoice is capped at the invoice total.
                if (credit.encaisement.cfacture.montantttcnet  > credit.montantttc)
                    montantttcregle = credit.montantttc;
                else montantttcregle = credit.encaisement.cfacture.montantttcnet;
                // Serves as the denominator of the proration ratio below.
                decimal totalrsitesttcnet = credit.encaisement.cfacture.montantttcnet;
                decimal reglement = montantttcregle;
                // Skipping zero or negative amounts also keeps the division below from dividing by
                // zero. If the invoice total is 0, the capped amount is at most 0 and the payment
                // is skipped. Example: an invoice total of 1000 and a payment of 250 give a ratio
                // of 0.25, so a line with totalhtnet 400 becomes 100 and a quantity of 8 becomes
                // 2. qtetrans, unit prices and remise are copied unscaled.
                if (reglement > 0)
                    journalList.AddRange(dets.Join(produits, l1 => l1.produitid, l2 => l2.produitid, (a, l1) => new cp<detcfacture, produit> { l1 = a, l2 = l1 }).Where(a => a.l1.cfactureid == credit.encaisement.factureid).ToList().Select(a =>
                   new journalproduit()
                   {
                       produitid = a.l1.produitid,
                       produit = a.l2,
                       docnumero = credit.encaisement.reglementid,
                       docid = credit.factureregelmentid,
                       detid = a.l1.detcfactureid,
                       clientid = credit.encaisement.clientid,
                       familleid = a.l2.familleid,
                       sousfamilleid = a.l2.sousfamilleid,
                       categoryid = a.l2.categoryid,
                       qte = a.l1.qte * reglement / totalrsitesttcnet,
                       qtetrans = a.l1.qtetrans,
                       transfere = false,
                       totalht = a.l1.totalht * reglement / totalrsitesttcnet,
                       ht = a.l1.ht,
                       ttc = a.l1.ttc,
                       remise = a.l1.remise,
                       totalhtnet = a.l1.totalhtnet * reglement / totalrsitesttcnet,
                       totalttc = a.l1.totalttc * reglement / totalrsitesttcnet,
                       tva = a.l1.vtva,
                       siteid = a.l1.siteid,
                       date = credit.cencaissementdate,
                       totalttcnet = a.l1.totalttcnet * reglement / totalrsitesttcnet,
                       typeid = 4,
                       doclibelle = "Reglement",
                       doctype = "Reglement",

                       tiers = credit.encaisement.client.nom,
                       commercial = credit.encaisement.user,
                        tauxcommission = tauxcommission,
                        valcommission = a.l1.totalhtnet * tauxcommission / 100
                   }));
            }



            // Groups by product and payment id, so the same product paid in two payments yields
            // two rows. valcommission here is recomputed from the summed prorated totalhtnet,
            // which replaces the unscaled per-line value set above. For example, a prorated 100 at
            // a rate of 5 gives 5. docnumero holds the encaisement's reglementid.
            return journalList.OrderBy(a => a.date).GroupBy(c => new { c.produitid, c.docid })
                .Select(x => new journalproduit
                {
                    produitid = x.Key.produitid,
                    remise = (x.Sum(j => j.totalht) > 0 ? (1 - (x.Sum(j => j.totalhtnet) / x.Sum(j => j.totalht))) * 100 : 0),
                    produit = x.Select(j => j.produit).FirstOrDefault(),
                    ht = x.Select(j => j.ht).FirstOrDefault(),
                    qte = x.Sum(j => j.qte),
                    totalttc = x.Sum(j => j.totalttc),
                    totalttcnet = x.Sum(j => j.totalttcnet),
                    totalhtnet = x.Sum(j => j.totalhtnet),
                    qtetrans = x.Sum(j => j.qtetrans),
                    totalht = x.Sum(j => j.totalht),
                    ttc = x.Select(j => j.ttc).FirstOrDefault(),
                    tva = x.Select(j => j.tva).FirstOrDefault(),
                    typeid = x.Select(j => j.typeid).FirstOrDefault(),
                    clientid = x.Select(j => j.clientid).FirstOrDefault(),
                    siteid = x.Select(j => j.siteid).FirstOrDefault(),
                    familleid = x.Select(j => j.familleid).FirstOrDefault(),
                    sousfamilleid = x.Select(j => j.sousfamilleid).FirstOrDefault(),
                    categoryid = x.Select(j => j.categoryid).FirstOrDefault(),
                    docid = x.Key.docid,
                    docnumero = x.Select(j => j.docnumero).FirstOrDefault(),
                    date = x.Select(j => j.date).FirstOrDefault(),
                    doclibelle = x.Select(j => j.doclibelle).FirstOrDefault(),
                    doctype = x.Select(j => j.doctype).FirstOrDefault(),
                    tauxcommission = tauxcommission,
                    valcommission = x.Sum(j => j.totalhtnet) * tauxcommission / 100

                }).ToList();
        }
    }
}
