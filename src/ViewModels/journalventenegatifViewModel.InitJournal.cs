/*
 * Builds a product journal for one date range: sales invoices with a negative total, credit notes,
 * orders and quotes, each optionally narrowed to one product, with invoices also narrowed to one
 * site. The constructor only stores the filters. InitializeAsync, or Init called directly, then
 * reads the rows into m_lstJournal one document type after another and appends per-product summary
 * rows at three points. Summary rows are tracked by object identity in a set, so later groupings
 * skip them. The finished buffer is published once through the bindable _lstJournal property,
 * sorted by date.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Galvalia.ViewModels
{
    public partial class journalventenegatifViewModel : ViewModelBase
    {
        #region :::::::: Variables ::::::::
        /// <summary>
        /// Working buffer that Init fills in steps. Each grouping step reads what it holds at
        /// that point, less the summary rows in lstResume where that filter is applied, so the
        /// order of the AddRange calls below decides which rows feed which summary.
        /// </summary>
        public List<journalproduit> m_lstJournal = new List<journalproduit>();
        /// <summary>
        /// Bindable result list, stored through ViewModelBase GetValue/SetValue, which raise change
        /// notification. In this code it is only assigned at the end of Init, with a sorted copy,
        /// so a view bound to it never sees m_lstJournal while it is still being filled.
        /// </summary>
        public List<journalproduit> _lstJournal
        { get => GetValue<List<journalproduit>>(); set => SetValue(value); }
        public event EventHandler CloseJournalEventNegatif;
        /// <summary>
        /// Inclusive lower bound. Every query compares only the date part on both sides, so the
        /// time of day is ignored. If it is later than _DateFin, no document matches and the
        /// journal stays empty.
        /// </summary>
        public DateTime _DateDebut { get => GetValue<DateTime>(); set { SetValue(value); } }
        /// <summary>
        /// Inclusive upper bound. Because only the date part is compared, a document stamped at any
        /// hour of this day still matches.
        /// </summary>
        public DateTime _DateFin { get => GetValue<DateTime>(); set { SetValue(value); } }
        /// <summary>
        /// With 0, invoices are not filtered by site. With any other value, only invoices whose
        /// header siteid equals it are kept. Credit notes, orders and quotes are read for every
        /// site either way, through paired queries on != and == this value.
        /// </summary>
        public int _siteid { get => GetValue<int>(); set { SetValue(value); } }
        /// <summary>
        /// Null or "Tout" matches every product. Any other value is compared with
        /// produits.description, and the inner join with produits then drops lines of all other
        /// products.
        /// </summary>
        public string _prod { get => GetValue<string>(); set { SetValue(value); } }

        #endregion

        #region :::::::: Constructeur ::::::::
        /// <summary>
        /// Only stores the four filters. No database work happens until InitializeAsync or Init is
        /// called.
        /// </summary>
        public journalventenegatifViewModel(DateTime DateDebut, DateTime DateFin,int siteid, string prod)
        {
            _DateDebut = DateDebut;
            _DateFin = DateFin;
            _siteid = siteid;
            _prod = prod;
        }

        /// <summary>
        /// Runs Init on a thread-pool thread via Task.Run, so the caller's thread is not blocked by
        /// the queries. An exception thrown by Init surfaces when this task is awaited.
        /// </summary>
        public async Task InitializeAsync()
        {
            await Task.Run(() => Init());
        }

        /// <summary>
        /// Order of work: invoices, first summary, credit notes, orders, second summary, quotes,
        /// final summary, then publish. A summary only covers rows appended before it, so moving a
        /// block changes which totals include it.
        /// </summary>
        public void Init()
        {

            // One context serves every query. Each query is materialised inside this block, by
            // ToList or by AddRange enumerating it, so none of them runs after the context is
            // disposed.
            using (MyDBContext ctx = new MyDBContext())
            {
                // When the configuration loads as null, no query runs. m_lstJournal keeps whatever
                // it already held, which is empty on the first call, and is still published by the
                // last line.
                var param = Galvalia.Config.Configuration.Load();
                if (param != null)
                {

                    // When not null, this product id is excluded from every document type read
                    // below. When null, the (prd == null || ...) test lets every product through.
                    var prd = param.P_NumProduitDivers;
                    // The two branches differ in two ways. The else branch joins only invoice
                    // headers of _siteid and reduces totalttcnet by a share of the line discount.
                    // The 0 branch keeps every site and copies totalttcnet unchanged.
                    if (_siteid == 0)
                    {
                        // Invoice lines are kept only when their header date is in range and the
                        // header total is below zero (a zero-total invoice is dropped). The header
                        // must also have a number, a type other than 99999 and a status id other
                        // than the configured one, be neither "Annulée" nor "Supprimée", and have
                        // dOrigine other than 1. The header is joined again from cfactures to read
                        // its number, date, client and employee. Both joins are inner, so lines
                        // without a matching product or header are dropped. transfere is true when
                        // qte equals qtetrans.
                        m_lstJournal = ctx.detcfactures
                            .Where(l1 => l1.cfacture.cfacturedate.Date >= _DateDebut.Date
                                             && l1.cfacture.cfacturedate.Date <= _DateFin.Date
                                             && l1.cfacture.typeid != 99999
                                             && l1.cfacture.totalttc < 0
                                             && l1.cfacture.cfstatutid != param.P_CfactureAnnuleStatut
                                             && l1.cfacture.cfacturenumero != null
                                             && l1.cfacture.cfacturestatut != "Annulée"
                                             && l1.cfacture.dOrigine != 1
                                             && l1.cfacture.cfacturestatut != "Supprimée"

                                             && (prd == null || l1.produitid != prd))
                            .Join(ctx.produits
                                .Where(l2 => _prod == null || _prod == "Tout" || l2.description == _prod),
                                l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new { l1, l2 })
                            .Join(ctx.cfactures, a => a.l1.cfactureid, l3 => l3.cfactureid, (a, l3) =>
                           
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
                                transfere = a.l1.qte == a.l1.qtetrans ? true : false,
                                totalht = a.l1.totalht,
                                ht = a.l1.ht,
                                ttc = a.l1.ttc,
                                remise = a.l1.remise,
                                totalhtnet = a.l1.totalhtnet,
                                totalttc = (a.l1.totalttcnet),
                                tva = a.l1.vtva,
                                siteid = a.l1.siteid,
                                date = l3.cfacturedate,
                                totalttcnet = a.l1.totalttcnet,
                                typeid = 1,
                                doclibelle = "BON Vente",
                                doctype = "Vente",
                                tiers = l3.client.nom,
                                commercial = l3.employee != null ? l3.employee.name : ""
                            }).ToList();
                    }
                    else
                    {
                        // Same invoice filters, but the cfactures join keeps only headers of
                        // _siteid, so lines of other sites' invoices drop out of the inner join.
                        // totalttcnet is reduced by remise scaled by totalttcnet/totalttc. For
                        // example, totalttcnet 120, totalttc 150 and remise 10 give 120 - 0.8 * 10
                        // = 112. When totalttc is 0, the division is skipped and totalttcnet is
                        // copied.
                        m_lstJournal = ctx.detcfactures
                            .Where(l1 => l1.cfacture.cfacturedate.Date >= _DateDebut.Date
                                             && l1.cfacture.cfacturedate.Date <= _DateFin.Date
                                             && l1.cfacture.typeid != 99999
                                             && l1.cfacture.totalttc < 0
                                             && l1.cfacture.cfstatutid != param.P_CfactureAnnuleStatut
                                             && l1.cfacture.cfacturenumero != null
                                             && l1.cfacture.cfacturestatut != "Annulée"
                                             && l1.cfacture.dOrigine != 1
                                             && l1.cfacture.cfacturestatut != "Supprimée"

                                             && (prd == null || l1.produitid != prd))
                            .Join(ctx.produits
                                .Where(l2 => _prod == null || _prod == "Tout" || l2.description == _prod),
                                l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new { l1, l2 })
                            .Join(ctx.cfactures.Where(s => s.siteid == _siteid), a => a.l1.cfactureid, l3 => l3.cfactureid, (a, l3) =>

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
                                transfere = a.l1.qte == a.l1.qtetrans ? true : false,
                                totalht = a.l1.totalht,
                                ht = a.l1.ht,
                                ttc = a.l1.ttc,
                                remise = a.l1.remise,
                                totalhtnet = a.l1.totalhtnet,
                                totalttc = (a.l1.totalttcnet),
                                tva = a.l1.vtva,
                                siteid = a.l1.siteid,
                                date = l3.cfacturedate,
                                totalttcnet = (a.l1.totalttc == 0 ? a.l1.totalttcnet : (a.l1.totalttcnet - ((a.l1.totalttcnet / a.l1.totalttc) * a.l1.remise))),
                                typeid = 1,
                                doclibelle = "BON Vente",
                                doctype = "Vente",
                                tiers = l3.client.nom,
                                commercial = l3.employee != null ? l3.employee.name : ""
                            }).ToList();
                    }

                    // Groups the invoice rows in memory by produitid. qte, totalttc, totalhtnet,
                    // qtetrans and totalht are summed. Every other copied field comes from the
                    // first row of the group in list order. Fields not listed, such as
                    // totalttcnet, remise, tiers, commercial, description, detid and transfere,
                    // keep their defaults. For example, two invoice rows of one product with qte
                    // -2 and -3 give one summary row with qte -5 and typeid 1.
                    List<journalproduit> lstG = m_lstJournal.GroupBy(x => x.produitid).Select(x =>
                    {
                        // qte is summed here, as in the later summaries.
                        return new journalproduit()
                        {
                            produitid = x.Key,
                            produit = x.Select(j => j.produit).FirstOrDefault(),
                            ht = x.Select(j => j.ht).FirstOrDefault(),
                            qte = x.Sum(j => j.qte),
                            totalttc = x.Sum(j => j.totalttc),
                            totalhtnet = x.Sum(j => j.totalhtnet),
                            qtetrans = x.Sum(j => j.qtetrans),
                            totalht = x.Sum(j => j.totalht),
                            ttc = x.Select(j => j.ttc).FirstOrDefault(),
                            tva = x.Select(j => j.tva).FirstOrDefault(),
                            typeid = x.Select(j => j.typeid).FirstOrDefault(),
                            clientid = x.Select(j => j.clientid).FirstOrDefault(),
                            siteid = x.Select(j => j.siteid).FirstOrDefault(),
                            sitelibelle = x.Select(j => j.sitelibelle).FirstOrDefault(),
                            familleid = x.Select(j => j.familleid).FirstOrDefault(),
                            sousfamilleid = x.Select(j => j.sousfamilleid).FirstOrDefault(),
                            categoryid = x.Select(j => j.categoryid).FirstOrDefault(),
                            docid = x.Select(j => j.docid).FirstOrDefault(),
                            docnumero = x.Select(j => j.docnumero).FirstOrDefault(),
                            date = x.Select(j => j.date).FirstOrDefault(),
                            doclibelle = x.Select(j => j.doclibelle).FirstOrDefault(),
                            doctype = x.Select(j => j.doctype).FirstOrDefault()
                        };
                    }).ToList();
                    
                    // Summary rows are appended to the same list as the details. They are also
                    // kept in lstResume so the later groupings that are appended leave them out.
                    m_lstJournal.AddRange(lstG);
                    // The set uses reference equality, so a row is skipped only when it is the
                    // exact summary object. This does not depend on how journalproduit compares
                    // values, and a detail row whose values equal a summary's still counts.
                    HashSet<journalproduit> lstResume = new HashSet<journalproduit>(lstG, ReferenceEqualityComparer.Instance);
                    // Credit notes over the whole range whose header site differs from _siteid.
                    // They get typeid 6 and are labelled "Avoir". Only the date, product,
                    // excluded-product and site filters apply; there is no status or sign check
                    // as there is for invoices.
                    m_lstJournal.AddRange(
                      ctx.detcavoirs
                         .Where(l1 => l1.cavoir.cavoirdate.Date >= _DateDebut.Date
                                          && l1.cavoir.cavoirdate.Date <= _DateFin.Date
                                          && l1.cavoir.siteid != _siteid
                                          && (prd == null || l1.produitid != prd))
                         .Join(ctx.produits
                                 .Where(l2 => _prod == null || _prod == "Tout" || l2.description == _prod),
                         l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new { l1, l2 })
                         .Join(ctx.cavoirs, a => a.l1.cavoirid, l3 => l3.cavoirid, (a, l3) => new journalproduit()
                         {
                             produitid = a.l1.produitid,
                             produit = a.l2,
                             docnumero = l3.cavoirnumero,
                             description = a.l1.description,
                             docid = l3.cavoirid,
                             detid = a.l1.detcavoirid,
                             clientid = l3.clientid,
                             familleid = a.l2.familleid,
                             sousfamilleid = a.l2.sousfamilleid,
                             categoryid = a.l2.categoryid,
                             qte = a.l1.qte,
                             qtetrans = a.l1.qtetrans,
                             transfere = a.l1.qte == a.l1.qtetrans ? true : false,
                             totalht = a.l1.totalht,
                             ht = a.l1.ht,
                             ttc = a.l1.ttc,
                             remise = a.l1.remise,
                             totalhtnet = a.l1.totalhtnet,
                             totalttc = a.l1.totalttcnet,
                             tva = a.l1.vtva,
                             siteid = a.l1.siteid,
                             date = l3.cavoirdate,
                             totalttcnet = a.l1.totalttcnet,
                             typeid = 6,
                             doclibelle = "Avoir",
                             doctype = "Vente",
                             tiers = l3.client.nom,
                             commercial = l3.employee != null ? l3.employee.name : ""
                         }));

                    // Credit notes for the chosen site, filtered on the header's site. This runs
                    // whatever _siteid is, in addition to the query above for the other sites. With _siteid
                    // 0, only headers whose site is 0 match.
                    m_lstJournal.AddRange(
                       ctx.detcavoirs
                            .Where(l1 => l1.cavoir.cavoirdate.Date >= _DateDebut.Date
                                             && l1.cavoir.cavoirdate.Date <= _DateFin.Date
                                             && l1.cavoir.siteid == _siteid
                                             && (prd == null || l1.produitid != prd))
                            .Join(ctx.produits
                                    .Where(l2 => _prod == null || _prod == "Tout" || l2.description == _prod),
                            l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new { l1, l2 })
                            .Join(ctx.cavoirs, a => a.l1.cavoirid, l3 => l3.cavoirid, (a, l3) => new journalproduit()
                            {
                                produitid = a.l1.produitid,
                                produit = a.l2,
                                docnumero = l3.cavoirnumero,
                                description = a.l1.description,
                                docid = l3.cavoirid,
                                detid = a.l1.detcavoirid,
                                clientid = l3.clientid,
                                familleid = a.l2.familleid,
                                sousfamilleid = a.l2.sousfamilleid,
                                categoryid = a.l2.categoryid,
                                qte = a.l1.qte,
                                qtetrans = a.l1.qtetrans,
                                transfere = a.l1.qte == a.l1.qtetrans ? true : false,
                                totalht = a.l1.totalht,
                                ht = a.l1.ht,
                                ttc = a.l1.ttc,
                                remise = a.l1.remise,
                                totalhtnet = a.l1.totalhtnet,
                                totalttc = a.l1.totalttcnet,
                                tva = a.l1.vtva,
                                siteid = a.l1.siteid,
                                date = l3.cavoirdate,
                                totalttcnet = a.l1.totalttcnet,
                                typeid = 6,
                                doclibelle = "Avoir",
                                doctype = "Vente",
                                tiers = l3.client.nom,
                                commercial = l3.employee != null ? l3.employee.name : ""
                            }));

                    lstG = m_lstJournal.GroupBy(x => x.produitid).Select(x =>
                    {
                        return new journalproduit()
                        {
                            produitid = x.Key,
                            produit = x.Select(j => j.produit).FirstOrDefault(),
                            ht = x.Select(j => j.ht).FirstOrDefault(),
                            qte = x.Sum(j => j.qte),
                            totalttc = x.Sum(j => j.totalttc),
                            totalhtnet = x.Sum(j => j.totalhtnet),
                            qtetrans = x.Sum(j => j.qtetrans),
                            totalht = x.Sum(j => j.totalht),
                            ttc = x.Select(j => j.ttc).FirstOrDefault(),
                            tva = x.Select(j => j.tva).FirstOrDefault(),
                            typeid = x.Select(j => j.typeid).FirstOrDefault(),
                            clientid = x.Select(j => j.clientid).FirstOrDefault(),
                            siteid = x.Select(j => j.siteid).FirstOrDefault(),
                            sitelibelle = x.Select(j => j.sitelibelle).FirstOrDefault(),
                            familleid = x.Select(j => j.familleid).FirstOrDefault(),
                            sousfamilleid = x.Select(j => j.sousfamilleid).FirstOrDefault(),
                            categoryid = x.Select(j => j.categoryid).FirstOrDefault(),
                            docid = x.Select(j => j.docid).FirstOrDefault(),
                            docnumero = x.Select(j => j.docnumero).FirstOrDefault(),
                            date = x.Select(j => j.date).FirstOrDefault(),
                            doclibelle = x.Select(j => j.doclibelle).FirstOrDefault(),
                            doctype = x.Select(j => j.doctype).FirstOrDefault()
                        };
                    }).ToList();
                    // Orders whose header site differs from _siteid. qte is read from qtecommande,
                    // transfere compares qtecommande with qtetrans, and rows get typeid 14. As
                    // with credit notes, only the date, product, excluded-product and site filters
                    // apply; there is no status or sign check.
                    m_lstJournal.AddRange(
                      ctx.detcbrs
                            .Where(l1 => l1.cbr.cbrdate.Date >= _DateDebut.Date
                                             && l1.cbr.cbrdate.Date <= _DateFin.Date
                                             && l1.cbr.siteid != _siteid
                                             && (prd == null || l1.produitid != prd))
                            .Join(ctx.produits
                                    .Where(l2 => _prod == null || _prod == "Tout" || l2.description == _prod),
                            l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new { l1, l2 })
                            .Join(ctx.cbrs, a => a.l1.cbrid, l3 => l3.cbrid, (a, l3) =>
                            new journalproduit()
                            {
                                produitid = a.l1.produitid,
                                produit = a.l2,
                                docnumero = l3.cbrnumero,
                                description = a.l1.description,
                                docid = l3.cbrid,
                                detid = a.l1.detcbrid,
                                clientid = l3.clientid,
                                familleid = a.l2.familleid,
                                sousfamilleid = a.l2.sousfamilleid,
                                categoryid = a.l2.categoryid,
                                qte = a.l1.qtecommande,
                                qtetrans = a.l1.qtetrans,
                                transfere = a.l1.qtecommande == a.l1.qtetrans ? true : false,
                                totalht = a.l1.totalht,
                                ht = a.l1.ht,
                                ttc = a.l1.ttc,
                                remise = a.l1.remise,
                                totalhtnet = a.l1.totalhtnet,
                                totalttc = a.l1.totalttcnet,
                                tva = a.l1.vtva,
                                siteid = a.l1.siteid,
                                date = l3.cbrdate,
                                totalttcnet = a.l1.totalttcnet,
                                typeid = 14,
                                doclibelle = "BON COMMANDE",
                                doctype = "Vente",
                                tiers = l3.client.nom,
                                commercial = l3.employee != null ? l3.employee.name : ""
                            }));

                    // Orders for the chosen site, filtered on the header's site, appended after
                    // the orders of the other sites.
                    m_lstJournal.AddRange(
                       ctx.detcbrs
                            .Where(l1 => l1.cbr.cbrdate.Date >= _DateDebut.Date
                                             && l1.cbr.cbrdate.Date <= _DateFin.Date
                                             && l1.cbr.siteid == _siteid
                                             && (prd == null || l1.produitid != prd))
                            .Join(ctx.produits
                                    .Where(l2 => _prod == null || _prod == "Tout" || l2.description == _prod),
                            l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new { l1, l2 })
                            .Join(ctx.cbrs, a => a.l1.cbrid, l3 => l3.cbrid, (a, l3) =>
                            new journalproduit()
                            {
                                produitid = a.l1.produitid,
                                produit = a.l2,
                                docnumero = l3.cbrnumero,
                                description = a.l1.description,
                                docid = l3.cbrid,
                                detid = a.l1.detcbrid,
                                clientid = l3.clientid,
                                familleid = a.l2.familleid,
                                sousfamilleid = a.l2.sousfamilleid,
                                categoryid = a.l2.categoryid,
                                qte = a.l1.qtecommande,
                                qtetrans = a.l1.qtetrans,
                                transfere = a.l1.qtecommande == a.l1.qtetrans ? true : false,
                                totalht = a.l1.totalht,
                                ht = a.l1.ht,
                                ttc = a.l1.ttc,
                                remise = a.l1.remise,
                                totalhtnet = a.l1.totalhtnet,
                                totalttc = a.l1.totalttcnet,
                                tva = a.l1.vtva,
                                siteid = a.l1.siteid,
                                date = l3.cbrdate,
                                totalttcnet = a.l1.totalttcnet,
                                typeid = 14,
                                doclibelle = "BON COMMANDE",
                                doctype = "Vente",
                                tiers = l3.client.nom,
                                commercial = l3.employee != null ? l3.employee.name : ""
                            }));

                    // Groups the invoices, the credit notes and the orders gathered so far. The
                    // earlier summary rows are left out, so their totals are not counted again.
                    lstG = m_lstJournal.Where(x => !lstResume.Contains(x)).GroupBy(x => x.produitid).Select(x =>
                    {
                        // Summaries here are cumulative over every detail row so far, not just the
                        // orders. For example, a product with one invoice line qte -2 and one
                        // order line qte 4 gets qte -2 in the first summary and 2 in this one.
                        // First-of-group fields such as typeid and docid come from the earliest
                        // appended row, so they come from an invoice line when the product has
                        // one.
                        return new journalproduit()
                        {
                            produitid = x.Key,
                            produit = x.Select(j => j.produit).FirstOrDefault(),
                            ht = x.Select(j => j.ht).FirstOrDefault(),
                            qte = x.Sum(j => j.qte),
                            totalttc = x.Sum(j => j.totalttc),
                            totalhtnet = x.Sum(j => j.totalhtnet),
                            qtetrans = x.Sum(j => j.qtetrans),
                            totalht = x.Sum(j => j.totalht),
                            ttc = x.Select(j => j.ttc).FirstOrDefault(),
                            tva = x.Select(j => j.tva).FirstOrDefault(),
                            typeid = x.Select(j => j.typeid).FirstOrDefault(),
                            clientid = x.Select(j => j.clientid).FirstOrDefault(),
                            siteid = x.Select(j => j.siteid).FirstOrDefault(),
                            sitelibelle = x.Select(j => j.sitelibelle).FirstOrDefault(),
                            familleid = x.Select(j => j.familleid).FirstOrDefault(),
                            sousfamilleid = x.Select(j => j.sousfamilleid).FirstOrDefault(),
                            categoryid = x.Select(j => j.categoryid).FirstOrDefault(),
                            docid = x.Select(j => j.docid).FirstOrDefault(),
                            docnumero = x.Select(j => j.docnumero).FirstOrDefault(),
                            date = x.Select(j => j.date).FirstOrDefault(),
                            doclibelle = x.Select(j => j.doclibelle).FirstOrDefault(),
                            doctype = x.Select(j => j.doctype).FirstOrDefault()
                        };
                    }).ToList();
                    // Appends these summaries; the final grouping below leaves them out.
                    m_lstJournal.AddRange(lstG);
                    // Adds this level's summaries to the skip set, alongside the first-level ones,
                    // so the final grouping sums detail rows only.
                    lstResume.UnionWith(lstG);

                    // Quotes whose header site differs from _siteid. qte is read from qtedevis,
                    // transfere compares qtedevis with qtetrans, and rows get typeid 15. Only the
                    // date, product, excluded-product and site filters apply.
                    m_lstJournal.AddRange(
                       ctx.detfdevis
                            .Where(l1 => l1.fdevis.fdevisdate.Date >= _DateDebut.Date
                                             && l1.fdevis.fdevisdate.Date <= _DateFin.Date
                                             && l1.fdevis.siteid != _siteid
                                             && (prd == null || l1.produitid != prd))
                            .Join(ctx.produits
                                    .Where(l2 => _prod == null || _prod == "Tout" || l2.description == _prod),
                            l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new { l1, l2 })
                            .Join(ctx.fdevis, a => a.l1.fdevisid, l3 => l3.fdevisid, (a, l3) => new journalproduit()
                            {
                                produitid = a.l1.produitid,
                                produit = a.l2,
                                docnumero = l3.fdevisnumero,
                                description = a.l1.description,
                                docid = l3.fdevisid,
                                detid = a.l1.detfdevisid,
                                clientid = l3.clientid,
                                familleid = a.l2.familleid,
                                sousfamilleid = a.l2.sousfamilleid,
                                categoryid = a.l2.categoryid,
                                qte = a.l1.qtedevis,
                                qtetrans = a.l1.qtetrans,
                                transfere = a.l1.qtedevis == a.l1.qtetrans ? true : false,
                                totalht = a.l1.totalht,
                                ht = a.l1.ht,
                                ttc = a.l1.ttc,
                                remise = a.l1.remise,
                                totalhtnet = a.l1.totalhtnet,
                                totalttc = a.l1.totalttcnet,
                                tva = a.l1.vtva,
                                siteid = a.l1.siteid,
                                date = l3.fdevisdate,
                                totalttcnet = a.l1.totalttcnet,
                                typeid = 15,
                                doclibelle = "Devis Client",
                                doctype = "Vente",
                                tiers = l3.client.nom,
                                commercial = l3.employee != null ? l3.employee.name : ""
                            }));

                    // Quotes for the chosen site, filtered on the header's site, appended after
                    // the quotes of the other sites.
                    m_lstJournal.AddRange(
                      ctx.detfdevis
                           .Where(l1 => l1.fdevis.fdevisdate.Date >= _DateDebut.Date
                                            && l1.fdevis.fdevisdate.Date <= _DateFin.Date
                                            && l1.fdevis.siteid == _siteid
                                            && (prd == null || l1.produitid != prd))
                           .Join(ctx.produits
                                   .Where(l2 => _prod == null || _prod == "Tout" || l2.description == _prod),
                           l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new { l1, l2 })
                           .Join(ctx.fdevis, a => a.l1.fdevisid, l3 => l3.fdevisid, (a, l3) => new journalproduit()
                           {
                               produitid = a.l1.produitid,
                               produit = a.l2,
                               docnumero = l3.fdevisnumero,
                               description = a.l1.description,
                               docid = l3.fdevisid,
                               detid = a.l1.detfdevisid,
                               clientid = l3.clientid,
                               familleid = a.l2.familleid,
                               sousfamilleid = a.l2.sousfamilleid,
                               categoryid = a.l2.categoryid,
                               qte = a.l1.qtedevis,
                               qtetrans = a.l1.qtetrans,
                               transfere = a.l1.qtedevis == a.l1.qtetrans ? true : false,
                               totalht = a.l1.totalht,
                               ht = a.l1.ht,
                               ttc = a.l1.ttc,
                               remise = a.l1.remise,
                               totalhtnet = a.l1.totalhtnet,
                               totalttc = a.l1.totalttcnet,
                               tva = a.l1.vtva,
                               siteid = a.l1.siteid,
                               date = l3.fdevisdate,
                               totalttcnet = a.l1.totalttcnet,
                               typeid = 15,
                               doclibelle = "Devis Client",
                               doctype = "Vente",
                               tiers = l3.client.nom,
                               commercial = l3.employee != null ? l3.employee.name : ""
                           }));

                    // Final grouping over the detail rows added so far, including the quote lines
                    // but not the earlier summary rows.
                    lstG = m_lstJournal.Where(x => !lstResume.Contains(x)).GroupBy(x => x.produitid).Select(x =>
                    {
                        // Continuing the example above, a quote line of qte 1 for the same product
                        // makes this summary qte 3. For a product with no invoice line, typeid and
                        // the other first-of-group fields come from its first credit note, order
                        // or quote row, in that append order.
                        return new journalproduit()
                        {
                            produitid = x.Key,
                            produit = x.Select(j => j.produit).FirstOrDefault(),
                            ht = x.Select(j => j.ht).FirstOrDefault(),
                            qte = x.Sum(j => j.qte),
                            totalttc = x.Sum(j => j.totalttc),
                            totalhtnet = x.Sum(j => j.totalhtnet),
                            qtetrans = x.Sum(j => j.qtetrans),
                            totalht = x.Sum(j => j.totalht),
                            ttc = x.Select(j => j.ttc).FirstOrDefault(),
                            tva = x.Select(j => j.tva).FirstOrDefault(),
                            typeid = x.Select(j => j.typeid).FirstOrDefault(),
                            clientid = x.Select(j => j.clientid).FirstOrDefault(),
                            siteid = x.Select(j => j.siteid).FirstOrDefault(),
                            sitelibelle = x.Select(j => j.sitelibelle).FirstOrDefault(),
                            familleid = x.Select(j => j.familleid).FirstOrDefault(),
                            sousfamilleid = x.Select(j => j.sousfamilleid).FirstOrDefault(),
                            categoryid = x.Select(j => j.categoryid).FirstOrDefault(),
                            docid = x.Select(j => j.docid).FirstOrDefault(),
                            docnumero = x.Select(j => j.docnumero).FirstOrDefault(),
                            date = x.Select(j => j.date).FirstOrDefault(),
                            doclibelle = x.Select(j => j.doclibelle).FirstOrDefault(),
                            doctype = x.Select(j => j.doctype).FirstOrDefault()
                        };
                    }).ToList();
                    // These summaries are not added to lstResume, since no grouping follows. The
                    // buffer thus holds up to three summary rows per product. The first exists
                    // only for a product with an invoice line, the second for one with an invoice,
                    // credit note or order line, and the third for any product with a line of any
                    // of these types.
                    m_lstJournal.AddRange(lstG);
                }
            }
            // OrderBy is stable, so rows with equal dates keep their append order. A summary row
            // carries the date of the first row in its group, so it sorts after detail rows of
            // that date that were appended before it. ToList gives a new list, so later changes to
            // m_lstJournal do not reach the published one.
            _lstJournal = m_lstJournal.OrderBy(x => x.date).ToList();
        }




        #endregion
    }
}
