/*
 * Builds a commission report for a window of sales, then publishes it as a list of journalproduit
 * rows sorted by net amount before tax, largest first. The afficher command first turns the date,
 * hour, site, zone, client and employee choices into filters. It then loads matching invoices
 * (cfacture) or delivery documents (cbl) with their lines and groups those lines by product. When
 * the chosen employee has a zero rate, each product's discount is looked up in its
 * detmodecommission scale. Otherwise one flat rate is applied, with SelectedMode0Index choosing
 * invoices, delivery documents, or delivery documents merged per product.
 */
#region Using Directives

using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Linq;

#endregion

namespace Galvalia.ViewModels
{
    public partial class produitcommissionViewModel : ViewModelBase
    {

        /// <summary>
        /// Runs the whole query and rebuild on each call and keeps no state between calls except
        /// llfacturecloture and the published collection, so it can be run again after any filter
        /// changes. All filter values are read once at the start, so changes made while it runs are
        /// not seen.
        /// </summary>
        [Command]

        public void afficher()
        {
            // Any exception from building the filters, querying the database or grouping is caught
            // at the bottom and shown in a DXMessageBox. In that case _detjournalproduits keeps
            // its previous contents and no change notification is raised.
            try
            {
                // Only the time of day is kept from heuredebut. A default TimeSpan is zero, and it
                // is used only when heuredebut is set.
                TimeSpan heuredebutmin = new TimeSpan();
                if (heuredebut != null)
                {
                    heuredebutmin = ((DateTime)heuredebut).TimeOfDay;
                }

                // The end hour is built the same way as the start hour and is likewise used only
                // when heurefin is set.
                TimeSpan heurefinmin = new TimeSpan();
                if (heurefin != null)
                {
                    heurefinmin = ((DateTime)heurefin).TimeOfDay;
                }
                // Lower bound for the document date: null means no lower limit. With a date alone
                // it is midnight of that day. With an hour as well, the hour's offset is added,
                // for example 08:30 gives a bound at 08:30 of that day.
                DateTime? datedepart = datedebut;
                if (datedebut != null)
                {
                    datedepart = ((DateTime)datedebut).Date;
                    if (heuredebut != null)
                    {
                        // Adds the offset to datedebut itself, not to its Date, so any time part
                        // already in datedebut stays and the hour is added on top of it.
                        datedepart = ((DateTime)datedebut).Add(heuredebutmin);
                    }
                }
                // Upper bound for the document date, built in the same way as the lower bound;
                // null leaves the range open at the end.
                DateTime? mydatefin = datefin;
                if (datefin != null)
                {

                    // With no end hour, the bound is one tick before the next midnight,
                    // 23:59:59.9999999, so every document dated on the end day passes the
                    // inclusive <= test below.
                    mydatefin = ((DateTime)datefin).Date.AddDays(1).AddTicks(-1);
                    if (heurefin != null)
                    {
                        // With an end hour, the bound becomes datefin plus that offset, for
                        // example 18:00, which replaces the end-of-day value set just above.
                        mydatefin = ((DateTime)datefin).Add(heurefinmin);
                    }
                }
                // Collects the ids of the selected sites so the database query can test them with
                // Contains, which Entity Framework sends as an IN list.
                List<int> distsiteid = new List<int>();
                // issite decides whether the site filter applies at all. It is reset just below
                // when the selection would not narrow anything.
                bool issite = true;
                if (Selectedsites != null)
                {
                    foreach (site item in Selectedsites)
                    {
                        distsiteid.Add(item.siteid);
                    }
                }
                // Zone ids come from clientcategorie2 items and are later matched against the
                // client's clientcategorie2id.
                List<int> distzoneid = new List<int>();
                bool iszone = true;
                if (Selectedzones != null)
                {
                    foreach (clientcategorie2 item in Selectedzones)
                    {
                        distzoneid.Add(item.clientcategorie2id);
                    }
                }
                // Selecting no site or every site has the same effect: the filter is turned off.
                // For example, with 3 sites and all 3 selected, issite becomes false and documents
                // from any site, including ones outside the list, pass.
                if (distsiteid.Count == 0 || distsiteid.Count == sites.Count)
                {
                    issite = false;
                }
                // Zones follow the same rule, compared against the size of Lookupzones rather than
                // sites.
                if (distzoneid.Count == 0 || distzoneid.Count == Lookupzones.Count)
                {
                    iszone = false;
                }
                // isclient only switches the client test on. The value compared in the query is
                // Myclientid, not Selectedclient.
                bool isclient = false;
                if (Selectedclient != null)
                {
                    isclient = true;
                }
                // iscommercial works in the same way, and the query compares employeeid with
                // Myemployeeid.
                bool iscommercial = false;
                if (Selectedemployee != null)
                {
                    iscommercial = true;
                }
                Stopwatch stopwatch = Stopwatch.StartNew();
                // Loads every product once, untracked, so the in-memory joins below can attach the
                // product entity to each line without one query per line.
                List<produit> produitss = (mycontext.produits.AsNoTracking()).ToList();
                // Selects invoices with totalnetht above zero, netapayer at most 0.01 and
                // etatfactureid other than 2, within the date bounds. Each optional filter is
                // written as (!flag || test), so a false flag makes that test always true. The
                // whole predicate goes through Entity Framework to the database, and the rows are
                // then passed through cfacture.GetfactureInfo. The invoices are loaded in every
                // mode, even when only delivery documents are reported.
                List<cfacture> factures = cfacture.GetfactureInfo((mycontext.cfactures.AsNoTracking()).Where(x => (((x.totalnetht > 0))
                                                                                                && (x.netapayer <= 0.01m)
                                                                                                && (x.etatfactureid != 2)
                                                                                                && ((datedepart == null) || (x.cfacturedate >= datedepart))
                                                                                                && ((mydatefin == null) || (x.cfacturedate <= mydatefin))
                                                                                                && (!issite || (distsiteid.Contains(x.siteid)))
                                                                                                && (!isclient || (x.clientid == Myclientid))
                                                                                                && (!iscommercial || (x.employeeid == Myemployeeid))
                                                                                                && (!iszone || (distzoneid.Contains((int)x.client.clientcategorie2id)))
                                                                                                ))).ToList();
                // Keeps only the invoice ids, both for the line query and for llfacturecloture.
                List<long> disttfactiid = factures.Select(x => x.cfactureid).ToList();

                // Stores the ids of the invoices found by this run in llfacturecloture. This
                // happens whichever mode is chosen later, so in the delivery-document modes it
                // still holds invoice ids.
                llfacturecloture = disttfactiid;
                // Fetches the lines of the selected invoices in one query (Contains becomes IN).
                // The joins below then run in memory, using LINQ to Objects.
                List<detcfacture> detcfactures = (mycontext.detcfactures.AsNoTracking().Where(x => disttfactiid.Contains(x.cfactureid))).ToList();
                List<journalproduit> detjournalproduit = new List<journalproduit>();
                List<journalproduit> detjournalproduitArticle = new List<journalproduit>();
                // The scale-based path runs only when an employee is selected and that employee's
                // tauxcommission is exactly 0. Every other case, including no employee at all,
                // takes the flat-rate path in the else branch.
                if(Selectedemployee != null && Selectedemployee.tauxcommission == 0)
                {
                    // Joins each invoice line to its product and its invoice, then groups by
                    // product, discount and invoice. Lines of the same product at different
                    // discounts therefore stay apart, so each can fall into its own scale tranche.
                    // For example, two lines of one product at 5% and 12% in one invoice give two
                    // rows.
                    detjournalproduitArticle = (from l1 in detcfactures
                                            join l2 in produitss on l1.produitid equals l2.produitid
                                            join l3 in factures on l1.cfactureid equals l3.cfactureid
                                            group new journalproduit()
                                            {
                                                produitid = l1.produitid,
                                                produit = l2,
                                                docnumero = l3.cfacturenumero,
                                                description = l1.description,
                                                docid = l3.cfactureid,
                                                detid = l1.detcfactureid,
                                                clientid = l3.clientid,
                                                familleid = l2.familleid,
                                                sousfamilleid = l2.sousfamilleid,
                                                categoryid = l2.categoryid,
                                                qte = l1.qte,
                                                qtetrans = l1.qtetrans,
                                                transfere = false,
                                                totalht = l1.totalht,
                                                ht = l1.ht,
                                                ttc = l1.ttc,
                                                remise = l1.remise,
                                                totalhtnet = l1.totalhtnet,
                                                totalttc = l1.totalttcnet,
                                                tva = l1.vtva,
                                                siteid = l1.siteid,
                                                date = l3.cfacturedate,
                                                totalttcnet = l1.totalttcnet,
                                                typeid = 3,
                                                doclibelle = "Facture",
                                                doctype = "Vente",
                                                tiers = l3.client.nom,
                                                commercial = l3.employee != null ? l3.employee.name : ""

                                            } by new { produit = l2.produitid, remise = l1.remise, docs = l3.cfactureid } into x

                                            select new journalproduit()
                                            {
                                                // Quantities and amounts are summed across the
                                                // group. Descriptive fields such as ht, ttc, tva,
                                                // siteid and date are taken from the group's first
                                                // line. Fields set on the element but not copied
                                                // here, such as tiers, commercial, description and
                                                // detid, keep their defaults in the result.
                                                produitid = x.Key.produit,
                                                remise = x.Key.remise,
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
                                                typeid= x.Select(j => j.typeid).FirstOrDefault(),
                                                clientid = x.Select(j => j.clientid).FirstOrDefault(),
                                                siteid = x.Select(j => j.siteid).FirstOrDefault(),
                                                familleid = x.Select(j => j.familleid).FirstOrDefault(),
                                                sousfamilleid = x.Select(j => j.sousfamilleid).FirstOrDefault(),
                                                categoryid = x.Select(j => j.categoryid).FirstOrDefault(),
                                                docid = x.Key.docs,
                                                docnumero = x.Select(j => j.docnumero).FirstOrDefault(),
                                                date = x.Select(j => j.date).FirstOrDefault(),
                                                doclibelle = x.Select(j => j.doclibelle).FirstOrDefault(),
                                                doctype = x.Select(j => j.doctype).FirstOrDefault(),
                                            }).ToList();
                    // detjournalproduit is empty at this point, so after this line it holds
                    // exactly the grouped invoice rows.
                    detjournalproduit.AddRange(detjournalproduitArticle);
                    // This stays an IQueryable, so each FirstOrDefault in the loop below sends its
                    // own query to the database, one per row that has a scale.
                    IQueryable<detmodecommission> baremes = mycontext.detmodecommissions.AsNoTracking();
                    foreach (journalproduit cc in detjournalproduit)
                    {
                        // Products without a modecommissionid keep tauxcommission and
                        // valcommission at their defaults and still appear in the report.
                        if (cc.produit.modecommissionid!=null)
                        {
                            // Finds a tranche of the product's scale whose bounds include the
                            // row's discount at both ends. For example, a discount of 12 matches a
                            // tranche from 10 to 15. No ordering is given, so when tranches
                            // overlap, the one returned is whichever the query yields first.
                            var tranche = baremes.Where(x=>x.modecommissionid== cc.produit.modecommissionid && x.remise1<= cc.remise && x.remise2 >=  cc.remise).FirstOrDefault();
                            // If no tranche covers the discount, the row keeps no commission.
                            if (tranche != null)
                            {
                                cc.tauxcommission = tranche.commission;
                                // The commission is the net amount before tax times the rate as a
                                // percentage. For example, totalhtnet 500 at a tranche rate of 3
                                // gives 500 * 3 / 100 = 15.
                                cc.valcommission = cc.totalhtnet * cc.tauxcommission / 100;
                            }
                        }

                    }
                }
                else
                {
                    // A single rate applies to every row in this branch. It starts at 0, so if no
                    // rate is found, every valcommission below comes out as 0.
                    decimal tauxcommission = 0;
                    if (Selectedemployee != null)
                    {
                        // Reached only when the selected employee's rate is non-zero, because a
                        // zero rate took the scale-based branch.
                        tauxcommission = Selectedemployee.tauxcommission;
                    }
                    else
                    {
                        // With no employee selected, the rate is taken from the first employee the
                        // query returns with a positive rate. No ordering is given, so which
                        // employee is used depends on the database.
                        employee cc = mycontext.employees.AsNoTracking().Where(x => x.tauxcommission > 0).FirstOrDefault();
                        if (cc != null)
                        {
                            tauxcommission = cc.tauxcommission;
                        }
                    }


                    // SelectedMode0Index picks the source: 0 for invoice lines per invoice, 1 for
                    // delivery-document lines per document, 2 for delivery-document lines merged
                    // per product. Any other value leaves the list empty, and the report is empty.
                    if (SelectedMode0Index == 0)
                    {

                        // Groups invoice lines by product and invoice only, so lines at different
                        // discounts merge into one row. The per-line tauxcommission and
                        // valcommission set here are replaced by the group-level values in the
                        // select.
                        detjournalproduitArticle = (from l1 in detcfactures
                                                    join l2 in produitss on l1.produitid equals l2.produitid
                                                    join l3 in factures on l1.cfactureid equals l3.cfactureid
                                                    group new journalproduit()
                                                    {
                                                        produitid = l1.produitid,
                                                        produit = l2,
                                                        docnumero = l3.cfacturenumero,
                                                        description = l1.description,
                                                        docid = l3.cfactureid,
                                                        detid = l1.detcfactureid,
                                                        clientid = l3.clientid,
                                                        familleid = l2.familleid,
                                                        sousfamilleid = l2.sousfamilleid,
                                                        categoryid = l2.categoryid,
                                                        qte = l1.qte,
                                                        qtetrans = l1.qtetrans,
                                                        transfere = false,
                                                        totalht = l1.totalht,
                                                        ht = l1.ht,
                                                        ttc = l1.ttc,
                                                        remise = l1.remise,
                                                        totalhtnet = l1.totalhtnet,
                                                        totalttc = l1.totalttcnet,
                                                        tva = l1.vtva,
                                                        siteid = l1.siteid,
                                                        date = l3.cfacturedate,
                                                        totalttcnet = l1.totalttcnet,
                                                        typeid = 3,
                                                        doclibelle = "Facture",
                                                        doctype = "Vente",
                                                        tiers = l3.client.nom,
                                                        commercial = l3.employee != null ? l3.employee.name : "",
                                                        tauxcommission = tauxcommission,
                                                        valcommission = l1.totalhtnet * tauxcommission / 100

                                                    } by new { produit = l2.produitid, docs = l3.cfactureid } into x

                                                    select new journalproduit()
                                                    {
                                                        // Because the discount is no longer part of the key,
                                                        // an overall discount is rebuilt from the totals.
                                                        // For example, totalht 200 and totalhtnet 170 give
                                                        // (1 - 170/200) * 100 = 15. A zero gross total gives
                                                        // 0 and avoids dividing by zero.
                                                        produitid = x.Key.produit,
                                                        remise = x.Sum(j => j.totalht) > 0 ? (1 - x.Sum(j => j.totalhtnet) / x.Sum(j => j.totalht)) * 100 : 0,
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
                                                        docid = x.Key.docs,
                                                        docnumero = x.Select(j => j.docnumero).FirstOrDefault(),
                                                        date = x.Select(j => j.date).FirstOrDefault(),
                                                        doclibelle = x.Select(j => j.doclibelle).FirstOrDefault(),
                                                        doctype = x.Select(j => j.doctype).FirstOrDefault(),
                                                        tauxcommission = tauxcommission,
                                                        valcommission = x.Sum(j => j.totalhtnet) * tauxcommission / 100

                                                    }).ToList();

                    }
                    else if (SelectedMode0Index == 1)
                    {
                        // Selects delivery documents with the same amount, date, site, client,
                        // employee and zone filters as the invoices. Instead of the etatfactureid
                        // test, it keeps only documents whose transfere flag is false. The rows
                        // are passed through cbl.GetblInfo.
                        List<cbl> bls = cbl.GetblInfo((mycontext.cbls.AsNoTracking()).Where(x => (((x.totalnetht > 0))
                                                                                                && (x.netapayer <= 0.01m)
                                                                                                && (x.transfere == false)
                                                                                                && ((datedepart == null) || (x.cbldate >= datedepart))
                                                                                                && ((mydatefin == null) || (x.cbldate <= mydatefin))
                                                                                                && (!issite || (distsiteid.Contains(x.siteid)))
                                                                                                && (!isclient || (x.clientid == Myclientid))
                                                                                                && (!iscommercial || (x.employeeid == Myemployeeid))
                                                                                                && (!iszone || (distzoneid.Contains((int)x.client.clientcategorie2id)))
                                                                                                ))).ToList();
                        // These ids drive the line query just below.
                        List<long> disttbliid = bls.Select(x => x.cblid).ToList();
                        // Loads the lines of those delivery documents and materialises them with
                        // ToList before the joins, so the joins and grouping run in memory. Lines
                        // are grouped by product and document, as in mode 0.
                        detjournalproduitArticle = (from l1 in mycontext.detcbls.AsNoTracking().Where(x => disttbliid.Contains(x.cblid)).ToList()
                                                    join l2 in produitss on l1.produitid equals l2.produitid
                                                    join l3 in bls on l1.cblid equals l3.cblid
                                                    group new journalproduit()
                                                    {
                                                        produitid = l1.produitid,
                                                        produit = l2,
                                                        docnumero = l3.cblnumero,
                                                        description = l1.description,
                                                        docid = l3.cblid,
                                                        detid = l1.detcblid,
                                                        clientid = l3.clientid,
                                                        familleid = l2.familleid,
                                                        sousfamilleid = l2.sousfamilleid,
                                                        categoryid = l2.categoryid,
                                                        qte = l1.qte,
                                                        qtetrans = l1.qtetrans,
                                                        transfere = false,
                                                        totalht = l1.totalht,
                                                        ht = l1.ht,
                                                        ttc = l1.ttc,
                                                        remise = l1.remise,
                                                        totalhtnet = l1.totalhtnet,
                                                        totalttc = l1.totalttcnet,
                                                        tva = l1.vtva,
                                                        siteid = l1.siteid,
                                                        date = l3.cbldate,
                                                        totalttcnet = l1.totalttcnet,
                                                        typeid = 2,
                                                        doclibelle = "BL",
                                                        doctype = "Vente",
                                                        tiers = l3.client.nom,
                                                        commercial = l3.employee != null ? l3.employee.name : "",
                                                        tauxcommission = tauxcommission,
                                                        valcommission = l1.totalhtnet * tauxcommission / 100
                                                    } by new { produit = l2.produitid, docs = l3.cblid } into x

                                                    select new journalproduit()
                                                    {
                                                        // Builds the same row layout as mode 0, including
                                                        // the discount rebuilt from the gross and net totals
                                                        // and the commission taken on the summed net amount.
                                                        produitid = x.Key.produit,
                                                        remise = x.Sum(j => j.totalht) > 0 ? (1 - x.Sum(j => j.totalhtnet) / x.Sum(j => j.totalht)) * 100 : 0,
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
                                                        docid = x.Key.docs,
                                                        docnumero = x.Select(j => j.docnumero).FirstOrDefault(),
                                                        date = x.Select(j => j.date).FirstOrDefault(),
                                                        doclibelle = x.Select(j => j.doclibelle).FirstOrDefault(),
                                                        doctype = x.Select(j => j.doctype).FirstOrDefault(),
                                                        tauxcommission = tauxcommission,
                                                        valcommission = x.Sum(j => j.totalhtnet) * tauxcommission / 100
                                                    }).ToList();
                    }
                    else if (SelectedMode0Index == 2)
                    {
                        // Mode 2 starts with the same delivery-document selection as mode 1.
                        List<cbl> bls = cbl.GetblInfo((mycontext.cbls.AsNoTracking()).Where(x => (((x.totalnetht > 0))
                                                                                                && (x.netapayer <= 0.01m)
                                                                                                && (x.transfere == false)
                                                                                                && ((datedepart == null) || (x.cbldate >= datedepart))
                                                                                                && ((mydatefin == null) || (x.cbldate <= mydatefin))
                                                                                                && (!issite || (distsiteid.Contains(x.siteid)))
                                                                                                && (!isclient || (x.clientid == Myclientid))
                                                                                                && (!iscommercial || (x.employeeid == Myemployeeid))
                                                                                                && (!iszone || (distzoneid.Contains((int)x.client.clientcategorie2id)))
                                                                                                ))).ToList();
                        List<long> disttbliid = bls.Select(x => x.cblid).ToList();
                        // This first stage groups lines by product and document into a separate
                        // list, which is then merged by product.
                        List<journalproduit> detjournalproduits = (from l1 in mycontext.detcbls.AsNoTracking().Where(x => disttbliid.Contains(x.cblid)).ToList()
                                                               join l2 in produitss on l1.produitid equals l2.produitid
                                                               join l3 in bls on l1.cblid equals l3.cblid
                                                               group new journalproduit()
                                                               {
                                                                   produitid = l1.produitid,
                                                                   produit = l2,
                                                                   docnumero = l3.cblnumero,
                                                                   description = l1.description,
                                                                   docid = l3.cblid,
                                                                   detid = l1.detcblid,
                                                                   clientid = l3.clientid,
                                                                   familleid = l2.familleid,
                                                                   sousfamilleid = l2.sousfamilleid,
                                                                   categoryid = l2.categoryid,
                                                                   qte = l1.qte,
                                                                   qtetrans = l1.qtetrans,
                                                                   transfere = false,
                                                                   totalht = l1.totalht,
                                                                   ht = l1.ht,
                                                                   ttc = l1.ttc,
                                                                   remise = l1.remise,
                                                                   totalhtnet = l1.totalhtnet,
                                                                   totalttc = l1.totalttcnet,
                                                                   tva = l1.vtva,
                                                                   siteid = l1.siteid,
                                                                   date = l3.cbldate,
                                                                   totalttcnet = l1.totalttcnet,
                                                                   typeid = 2,
                                                                   doclibelle = "BL",
                                                                   doctype = "Vente",
                                                                   tiers = l3.client.nom,
                                                                   commercial = l3.employee != null ? l3.employee.name : "",
                                                                   tauxcommission = tauxcommission,
                                                                   valcommission = l1.totalhtnet * tauxcommission / 100
                                                               } by new { produit = l2.produitid, docs = l3.cblid } into x

                                                               select new journalproduit()
                                                               {
                                                                   // Each stage's rows carry their own rebuilt discount
                                                                   // and commission. Both are worked out again after
                                                                   // the merge below.
                                                                   produitid = x.Key.produit,
                                                                   remise = x.Sum(j => j.totalht) > 0 ? (1 - x.Sum(j => j.totalhtnet) / x.Sum(j => j.totalht)) * 100 : 0,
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
                                                                   docid = x.Key.docs,
                                                                   docnumero = x.Select(j => j.docnumero).FirstOrDefault(),
                                                                   date = x.Select(j => j.date).FirstOrDefault(),
                                                                   doclibelle = x.Select(j => j.doclibelle).FirstOrDefault(),
                                                                   doctype = x.Select(j => j.doctype).FirstOrDefault(),
                                                                   tauxcommission = tauxcommission,
                                                                   valcommission = x.Sum(j => j.totalhtnet) * tauxcommission / 100
                                                               }).ToList();
                        // detjournalproduitArticle is still empty here, so after this it holds
                        // exactly the per-document rows.
                        detjournalproduitArticle.AddRange(detjournalproduits);
                        // Merges the per-document rows across all documents, keyed by product
                        // only. For example, one product delivered on three documents becomes a
                        // single row whose quantities and amounts are the sums of the three.
                        detjournalproduitArticle = (from v in detjournalproduitArticle
                                             group v by new { produit = v.produitid } into x
                                             select new journalproduit()
                                             {
                                                 // docid is set to 0 because a merged row belongs to
                                                 // no single document. The date and other descriptive
                                                 // fields come from the group's first row, and fields
                                                 // not copied here keep their defaults.
                                                 produitid = x.Key.produit,
                                                 remise = x.Sum(j => j.totalht) > 0 ? (1 - x.Sum(j => j.totalhtnet) / x.Sum(j => j.totalht)) * 100 : 0,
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
                                                 tauxcommission = tauxcommission,
                                                 valcommission = x.Sum(j => j.totalhtnet) * tauxcommission / 100
                                             }).ToList();
                    }
                    // Copies whichever mode's rows were built into the list that will be
                    // published.
                    detjournalproduit.AddRange(detjournalproduitArticle);
                }
                // Writes the backing field directly with a new collection sorted by totalhtnet,
                // largest first. Any property setter logic for detjournalproduits is bypassed, and
                // the notification is raised by hand on the next line.
                _detjournalproduits = new ObservableCollection<journalproduit>(detjournalproduit.OrderByDescending(x => x.totalhtnet).ToList());
                // Must come after the assignment, so bound views read the new collection. Without
                // it the display keeps showing the previous result.
                RaisePropertyChanged(nameof(detjournalproduits));
            }
            catch (Exception ex) { DXMessageBox.Show(ex.Message); }
        }
    }
}
