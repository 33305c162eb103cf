/*
 * Builds the purchase-side journal of one product for this history window, reading quotes, orders,
 * delivery notes, invoices, credit notes and returns from the database context. afficherachat
 * reads the window's filter state (product id, date and hour bounds, selected document kinds,
 * supplier), runs the same two-step query for each selected kind, and merges the rows into one
 * list of journalproduit. For each kind, it first loads the matching document headers through the
 * type's Get...Info helper, then loads the detail lines and inner-joins them to products and to
 * those headers. The merged list replaces detjournalproduits, and change notifications go to the
 * view. ISOPEN is reset when the method ends, whether it ends normally, returns early or fails.
 */
using System;
using DevExpress.Data.Filtering;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Galvalia;
using Galvalia.Model;
using MahApps.Metro.Controls;
using DevExpress.Xpf.Grid;
using System.Collections.ObjectModel;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour historiqueproduitView.xaml
    /// </summary>
    public partial class historiqueproduitView : Window
    {
        /// <summary>
        /// Fills detjournalproduits with every purchase line of product Myproduitid that passes the
        /// current filters, newest day first. Each row carries document number, quantities, prices,
        /// supplier name and a typeid/doclibelle pair naming the kind of document. Errors are shown
        /// in a message box instead of being thrown. The finally block always clears ISOPEN.
        /// </summary>
        private void afficherachat()
        {
            try
            {
                // With no product selected, the method leaves at once. The finally block still
                // runs, so ISOPEN is cleared even on this path.
                if (Myproduitid <= 0)
                {
                    return;
                }
                // detould collects the rows from every section. Of the other lists, the ones read
                // later are Distventeid2, which holds the selected document kinds, and distsiteid,
                // which is only consulted when issite is true.
                var detdevisachats = new List<journalproduit>();
                var detfcachats = new List<journalproduit>();
                var detould = new List<journalproduit>();
                var distsiteid = new List<int>();
                var Distventeid = new List<int>();
                var Distventeid2 = new List<int>();
                var distdoctype = new List<int>();
                var distfamilleid = new List<int>();
                var distsousfamilleid = new List<int>();
                var distfournisseurid = new List<int>();
                long Myproduit2id = 0;
                var isdeclinaison = false;
                var issite = true;
                // The old rows are cleared before querying. If the queries fail, the grid keeps
                // this cleared collection, because detjournalproduits is only reassigned after all
                // sections succeed.
                if (_detjournalproduits != null)
                    _detjournalproduits.Clear();
                // Dates are cut to their day part and hours to their time of day, and the two are
                // filtered independently. For example, 1–3 March with hours 08:00–12:00 keeps a
                // document dated 2 March 09:30 but drops one dated 2 March 14:00, so the range is
                // never one continuous interval.
                DateTime? datedepart = datedebut;
                if (datedepart != null) datedepart = datedepart.Value.Date;
                DateTime? mydatefin = datefin;
                if (mydatefin != null) mydatefin = mydatefin.Value.Date;
                // A null bound means no limit on that side. Each query condition falls back to
                // true when HasValue is false.
                TimeSpan? myheuredeb = null;
                if (heuredebut != null) myheuredeb = heuredebut.Value.TimeOfDay;
                TimeSpan? myheurefin = null;
                if (heurefin != null) myheurefin = heurefin.Value.TimeOfDay;

                // With issite false, the site condition in every query evaluates to true, so no
                // site filtering is applied. With isdeclinaison false, the produit2id condition
                // also evaluates to true.
                issite = false;
                var iscli = false;
                var isproduit = true;
                // Copies the selected document-kind codes into Distventeid2. A null selection
                // leaves the list empty.
                if (Selectedventes != null)
                {
                    foreach (

                        int x in Selectedventes)
                    {
                        Distventeid2.Add(x);
                    }
                }
                // No selection, or a selection as large as the ventes list, counts as all kinds.
                // For example, Selectedventes {1, 3} with a longer ventes list gives only orders
                // and invoices, while an empty selection enables all six sections.
                if (Distventeid2.Count == 0 || Distventeid2.Count == ventes.Count)
                {
                    iscli = true;
                }

                // Code mapping used by the sections: 0 quote, 1 order, 2 delivery note, 3 invoice,
                // 6 credit note, 5 return. When iscli is true, every flag is true regardless of
                // the codes.
                var isdevis = iscli || Distventeid2.Contains(0);
                var isbc = iscli || Distventeid2.Contains(1);
                var isbl = iscli || Distventeid2.Contains(2);
                var isfac = iscli || Distventeid2.Contains(3);
                var isavoir = iscli || Distventeid2.Contains(6);
                var isret = iscli || Distventeid2.Contains(5);

                // The supplier filter only applies when ISALL is false and a positive supplier id
                // is set. Otherwise, lines from every supplier are returned.
                var isfournisseur = !ISALL && Myfournisseurid > 0;

                // An untracked product set is used as the inner side of each in-memory Join below.
                // Because the detail lines have already been materialised with ToList,
                // Enumerable.Join enumerates this whole set for every section that reaches its
                // join.
                var prods = mycontext.produits.AsNoTracking();

                #region devis
                if (isdevis)
                {
                    // Loads the quote headers matching the date, hour, site and supplier filters.
                    // The returned list is used both to skip the section when empty and as the
                    // join target that supplies number, date, site and supplier name.
                    List<fdevis> devisach = fdevis.GetdevisInfo(mycontext.fdeviss.AsNoTracking().Where(x => true
                 && (datedepart.HasValue ? x.fdevisdate.Date >= datedepart : true)
                 && (mydatefin.HasValue ? x.fdevisdate.Date <= mydatefin : true)
                 && (myheuredeb.HasValue ? x.fdevisdate.TimeOfDay >= myheuredeb : true)
                 && (myheurefin.HasValue ? x.fdevisdate.TimeOfDay <= myheurefin : true)
                 && (issite ? distsiteid.Contains(x.siteid) : true)
                 && (isfournisseur ? x.fournisseurid == Myfournisseurid : true)
                 )).ToList();
                    // When no header matches, no line query is sent for this kind.
                    if (devisach.Any())
                    {
                        // The detail lines repeat the header filters through the fdevis navigation
                        // and add the product filter, then are joined to products and headers.
                        // Both joins are inner, so a line whose product or header is not found is
                        // dropped. Quote rows take siteid from the header; the other sections take
                        // it from the line. ttcnet is the net unit price, for example totalttcnet
                        // 120 with qte 4 gives 30. transfere is true only when the whole quantity
                        // has been transferred.
                        var distdevisacht = mycontext.detfdeviss.AsNoTracking().Where(x => true
                   && (isproduit ? x.produitid == Myproduitid : true)
                    && (isdeclinaison ? x.produit2id==Myproduit2id : true)
                    && (datedepart.HasValue ? x.fdevis.fdevisdate.Date >= datedepart : true)
                 && (mydatefin.HasValue ? x.fdevis.fdevisdate.Date <= mydatefin : true)
                 && (myheuredeb.HasValue ? x.fdevis.fdevisdate.TimeOfDay >= myheuredeb : true)
                 && (myheurefin.HasValue ? x.fdevis.fdevisdate.TimeOfDay <= myheurefin : true)
                 && (issite ? distsiteid.Contains(x.fdevis.siteid) : true)
                 && (isfournisseur ? x.fdevis.fournisseurid == Myfournisseurid : true)
                   ).AsNoTracking().ToList().Join(prods, l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new cp<detfdevis, produit>(l1, l2)).Join(devisach, a => a.l1.fdevisid, l3 => l3.fdevisid, (a, l3) => new journalproduit()
                   {
                       produitid = a.l1.produitid,
                       produit = a.l2,
                       docnumero = l3.fdevisnumero,
                       description = a.l1.description,
                       docid = l3.fdevisid,
                       detid = a.l1.detfdevisid,
                       fournisseurid=l3.fournisseurid,
                       familleid = a.l2.familleid,
                       sousfamilleid = a.l2.sousfamilleid,
                       qte = a.l1.qte,
                       qtetrans = a.l1.qtetrans,
                       transfere = a.l1.qte == a.l1.qtetrans,
                       ht = a.l1.ht,
                       totalht = a.l1.totalht,
                       ttc = a.l1.ttc,
                       ttcnet = a.l1.totalttcnet / a.l1.qte,
                       remise = a.l1.remise,
                       totalhtnet = a.l1.totalhtnet,
                       totalttc = a.l1.totalttc,
                       tva = a.l1.vtva,
                       siteid = l3.siteid,
                       date = l3.fdevisdate,
                       totalttcnet = a.l1.totalttcnet,
                       typeid = (int)typemvt.devisachat,
                       doclibelle = "Devis",
                       doctype = "Achat",
                       tiers = l3.fournisseur.nom,
                   });
                        // Quote rows are added first, which matters for the final ordering within
                        // a single day.
                        detould.AddRange(distdevisacht);
                    }
                }
                #endregion
                #region
                // Purchase orders, added only when code 1 is selected or all kinds are enabled.
                if (isbc)
                {
                    // Order headers use the same filter set as quotes, applied to fcommandedate,
                    // siteid and fournisseurid.
                    List<fcommande> fcline = fcommande.GetcommandeInfo(
                   mycontext.fcommandes.AsNoTracking().Where(x => true
                  && (datedepart.HasValue ? x.fcommandedate.Date >= datedepart : true)
                 && (mydatefin.HasValue ? x.fcommandedate.Date <= mydatefin : true)
                 && (myheuredeb.HasValue ? x.fcommandedate.TimeOfDay >= myheuredeb : true)
                 && (myheurefin.HasValue ? x.fcommandedate.TimeOfDay <= myheurefin : true)
                 && (issite ? distsiteid.Contains(x.siteid) : true)
                 && (isfournisseur ? x.fournisseurid == Myfournisseurid : true)
                   )).ToList();
                    if (fcline.Any())
                    {
                        // Order lines are filtered through the fcommande navigation, then joined
                        // to products and to the fcline headers on fcommandeid. Rows get typeid
                        // bcachat and the label "Commande".
                        var detfcachat = mycontext.detfcs.AsNoTracking().Where(x => true
                  && (isproduit ? x.produitid == Myproduitid : true)
                   && (isdeclinaison ? x.produit2id == Myproduit2id : true)
                   && (datedepart.HasValue ? x.fcommande.fcommandedate.Date >= datedepart : true)
                 && (mydatefin.HasValue ? x.fcommande.fcommandedate.Date <= mydatefin : true)
                 && (myheuredeb.HasValue ? x.fcommande.fcommandedate.TimeOfDay >= myheuredeb : true)
                 && (myheurefin.HasValue ? x.fcommande.fcommandedate.TimeOfDay <= myheurefin : true)
                 && (issite ? distsiteid.Contains(x.fcommande.siteid) : true)
                 && (isfournisseur ? x.fcommande.fournisseurid == Myfournisseurid : true)
                  ).AsNoTracking().ToList().Join(prods, l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new cp<detfc, produit>(l1, l2)).Join(fcline, a => a.l1.fcommandeid, l3 => l3.fcommandeid, (a, l3) => new journalproduit()
                  {
                      produitid = a.l1.produitid,
                      produit = a.l2,
                      docnumero = l3.fcommandenumero,
                      description = a.l1.description,
                      docid = l3.fcommandeid,
                      detid = a.l1.detfcid,
                      fournisseurid = l3.fournisseurid,
                      familleid = a.l2.familleid,
                      sousfamilleid = a.l2.sousfamilleid,
                      qte = a.l1.qte,
                      qtetrans = a.l1.qtetrans,
                      transfere = a.l1.qte == a.l1.qtetrans,
                      ht = a.l1.ht,
                      totalht = a.l1.totalht,
                      ttc = a.l1.ttc,
                      ttcnet = a.l1.totalttcnet / a.l1.qte,
                      remise = a.l1.remise,
                      totalhtnet = a.l1.totalhtnet,
                      totalttc = a.l1.totalttc,
                      tva = a.l1.vtva,
                      siteid = a.l1.siteid,
                      date = l3.fcommandedate,
                      totalttcnet = a.l1.totalttcnet,
                      typeid = (int)typemvt.bcachat,
                      doclibelle = "Commande",
                      doctype = "Achat",
                      tiers = l3.fournisseur.nom,
                  });
                        // Order rows follow the quote rows in detould.
                        detould.AddRange(detfcachat);
                    }
                }
                #endregion
                #region
                // Delivery notes, added only when code 2 is selected or all kinds are enabled.
                if (isbl)
                {

                    // GetblInfo receives the filtered query plus a second argument of 0, and its
                    // result is the header list for the join.
                    List<fbl> blline = fbl.GetblInfo(mycontext.fbls.AsNoTracking().Where(x => true
                   && (datedepart.HasValue ? x.fbldate.Date >= datedepart : true)
                 && (mydatefin.HasValue ? x.fbldate.Date <= mydatefin : true)
                 && (myheuredeb.HasValue ? x.fbldate.TimeOfDay >= myheuredeb : true)
                 && (myheurefin.HasValue ? x.fbldate.TimeOfDay <= myheurefin : true)
                 && (issite ? distsiteid.Contains(x.siteid) : true)
                 && (isfournisseur ? x.fournisseurid == Myfournisseurid : true)
                  ), 0).ToList();
                    if (blline.Any())
                    {
                        // Only lines with qtetrans < qte are kept, so every delivery-note row gets
                        // transfere = false. For example, qte 10 with qtetrans 10 is excluded,
                        // while qte 10 with qtetrans 4 stays.
                        var detblouls = mycontext.detfbls.AsNoTracking().Where(x => true
                  && x.qtetrans < x.qte
                    && (isproduit ? x.produitid == Myproduitid : true)
                   && (isdeclinaison ? x.produit2id == Myproduit2id : true)
                   && (datedepart.HasValue ? x.fbl.fbldate.Date >= datedepart : true)
                 && (mydatefin.HasValue ? x.fbl.fbldate.Date <= mydatefin : true)
                 && (myheuredeb.HasValue ? x.fbl.fbldate.TimeOfDay >= myheuredeb : true)
                 && (myheurefin.HasValue ? x.fbl.fbldate.TimeOfDay <= myheurefin : true)
                 && (issite ? distsiteid.Contains(x.fbl.siteid) : true)
                 && (isfournisseur ? x.fbl.fournisseurid == Myfournisseurid : true)
                  ).AsNoTracking().ToList().Join(prods, l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new cp<detfbl, produit>(l1, l2)).Join(blline, a => a.l1.fblid, l3 => l3.fblid, (a, l3) => new journalproduit()
                  {
                      produitid = a.l1.produitid,
                      produit = a.l2,
                      docnumero = l3.fblnumero,
                      description = a.l1.description,
                      docid = l3.fblid,
                      detid = a.l1.detfblid,
                      fournisseurid = l3.fournisseurid,
                      familleid = a.l2.familleid,
                      sousfamilleid = a.l2.sousfamilleid,
                      qte = a.l1.qte,
                      qtetrans = a.l1.qtetrans,
                      transfere = a.l1.qte == a.l1.qtetrans,
                      ht = a.l1.ht,
                      totalht = a.l1.totalht,
                      ttc = a.l1.ttc,
                      ttcnet = a.l1.totalttcnet / a.l1.qte,
                      remise = a.l1.remise,
                      totalhtnet = a.l1.totalhtnet,
                      totalttc = a.l1.totalttc,
                      tva = a.l1.vtva,
                      siteid = a.l1.siteid,
                      date = l3.fbldate,
                      totalttcnet = a.l1.totalttcnet,
                      typeid = (int)typemvt.blachat,
                      doclibelle = "BL",
                      doctype = "Achat",
                      tiers = l3.fournisseur.nom,
                  });
                        // Delivery-note rows are appended after orders.
                        detould.AddRange(detblouls);
                    }
                }
                #endregion
                #region
                // Purchase invoices, added only when code 3 is selected or all kinds are enabled.
                if (isfac)
                {
                    // Invoice headers are filtered on ffacturedate, siteid and fournisseurid, the
                    // same way as the other kinds.
                    List<ffacture> facline = ffacture.GetfactureInfo(mycontext.ffactures.AsNoTracking().Where(x => true
                     && (datedepart.HasValue ? x.ffacturedate.Date >= datedepart : true)
                 && (mydatefin.HasValue ? x.ffacturedate.Date <= mydatefin : true)
                 && (myheuredeb.HasValue ? x.ffacturedate.TimeOfDay >= myheuredeb : true)
                 && (myheurefin.HasValue ? x.ffacturedate.TimeOfDay <= myheurefin : true)
                 && (issite ? distsiteid.Contains(x.siteid) : true)
                 && (isfournisseur ? x.fournisseurid == Myfournisseurid : true)
                  )).ToList();
                    if (facline.Any())
                    {
                        // Invoice lines have no qtetrans filter, and transfere is set to false for
                        // every invoice row instead of comparing quantities. Rows get typeid
                        // factureachat and the label "Facture".
                        var detfs = mycontext.detffactures.AsNoTracking().Where(x => true
                 && (isproduit ? x.produitid == Myproduitid : true)
                  && (isdeclinaison ? x.produit2id == Myproduit2id : true)
                   && (datedepart.HasValue ? x.ffacture.ffacturedate.Date >= datedepart : true)
                 && (mydatefin.HasValue ? x.ffacture.ffacturedate.Date <= mydatefin : true)
                 && (myheuredeb.HasValue ? x.ffacture.ffacturedate.TimeOfDay >= myheuredeb : true)
                 && (myheurefin.HasValue ? x.ffacture.ffacturedate.TimeOfDay <= myheurefin : true)
                 && (issite ? distsiteid.Contains(x.ffacture.siteid) : true)
                  && (isfournisseur ? x.ffacture.fournisseurid == Myfournisseurid : true)
                    ).AsNoTracking().ToList().Join(prods, l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new cp<detffacture, produit>(l1, l2)).Join(facline, a => a.l1.ffactureid, l3 => l3.ffactureid, (a, l3) => new journalproduit()
                    {
                        produitid = a.l1.produitid,
                        produit = a.l2,
                        docnumero = l3.ffacturenumero,
                        description = a.l1.description,
                        docid = l3.ffactureid,
                        detid = a.l1.detffactureid,
                        fournisseurid = l3.fournisseurid,
                        familleid = a.l2.familleid,
                        sousfamilleid = a.l2.sousfamilleid,
                        qte = a.l1.qte,
                        qtetrans = a.l1.qtetrans,
                        transfere = false,
                        ht = a.l1.ht,
                        totalht = a.l1.totalht,
                        ttc = a.l1.ttc,
                        ttcnet = a.l1.totalttcnet / a.l1.qte,
                        remise = a.l1.remise,
                        totalhtnet = a.l1.totalhtnet,
                        totalttc = a.l1.totalttc,
                        tva = a.l1.vtva,
                        siteid = a.l1.siteid,
                        date = l3.ffacturedate,
                        totalttcnet = a.l1.totalttcnet,
                        typeid = (int)typemvt.factureachat,
                        doclibelle = "Facture",
                        doctype = "Achat",
                        tiers = l3.fournisseur.nom,
                    });
                        // Invoice rows are appended after delivery notes.
                        detould.AddRange(detfs);
                    }
                }
                #endregion
                #region
                // Credit notes, added only when code 6 is selected or all kinds are enabled.
                if (isavoir)
                {

                    // Credit-note headers come from favoir.GetfactureInfo, with the same date,
                    // hour, site and supplier filters applied to favoirdate.
                    List<favoir> favline = favoir.GetfactureInfo(mycontext.favoirs.AsNoTracking().Where(x => true
         && (datedepart.HasValue ? x.favoirdate.Date >= datedepart : true)
         && (mydatefin.HasValue ? x.favoirdate.Date <= mydatefin : true)
         && (myheuredeb.HasValue ? x.favoirdate.TimeOfDay >= myheuredeb : true)
         && (myheurefin.HasValue ? x.favoirdate.TimeOfDay <= myheurefin : true)
         && (issite ? distsiteid.Contains(x.siteid) : true)
         && (isfournisseur ? x.fournisseurid == Myfournisseurid : true)
          )).ToList();
                    if (favline.Any())
                    {
                        // Credit-note lines are joined on favoirid and tagged with typeid
                        // bravachat and the label "Avoir". As in the other sections, the
                        // quantities and amounts are copied unchanged from the line.
                        var detavs = mycontext.detfavoirs.AsNoTracking().Where(x => true
                  && (isproduit ? x.produitid == Myproduitid : true)
                   && (isdeclinaison ? x.produit2id == Myproduit2id : true)
                   && (datedepart.HasValue ? x.favoir.favoirdate.Date >= datedepart : true)
                 && (mydatefin.HasValue ? x.favoir.favoirdate.Date <= mydatefin : true)
                 && (myheuredeb.HasValue ? x.favoir.favoirdate.TimeOfDay >= myheuredeb : true)
                 && (myheurefin.HasValue ? x.favoir.favoirdate.TimeOfDay <= myheurefin : true)
                 && (issite ? distsiteid.Contains(x.favoir.siteid) : true)
                  && (isfournisseur ? x.favoir.fournisseurid == Myfournisseurid : true)
                    ).AsNoTracking().ToList().Join(prods, l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new cp<detfavoir, produit>(l1, l2)).Join(favline, a => a.l1.favoirid, l3 => l3.favoirid, (a, l3) => new journalproduit()
                    {
                        produitid = a.l1.produitid,
                        produit = a.l2,
                        docnumero = l3.favoirnumero,
                        description = a.l1.description,
                        docid = l3.favoirid,
                        detid = a.l1.detfavoirid,
                        fournisseurid = l3.fournisseurid,
                        familleid = a.l2.familleid,
                        sousfamilleid = a.l2.sousfamilleid,
                        qte = a.l1.qte,
                        qtetrans = a.l1.qtetrans,
                        transfere = a.l1.qte == a.l1.qtetrans,
                        ht = a.l1.ht,
                        totalht = a.l1.totalht,
                        ttc = a.l1.ttc,
                        ttcnet = a.l1.totalttcnet / a.l1.qte,
                        remise = a.l1.remise,
                        totalhtnet = a.l1.totalhtnet,
                        totalttc = a.l1.totalttc,
                        tva = a.l1.vtva,
                        siteid = a.l1.siteid,
                        date = l3.favoirdate,
                        totalttcnet = a.l1.totalttcnet,
                        typeid = (int)typemvt.bravachat,
                        doclibelle = "Avoir",
                        doctype = "Achat",
                        tiers = l3.fournisseur.nom,
                    });
                        // Credit-note rows are appended after invoices.
                        detould.AddRange(detavs);
                    }
                }
                // Returns, added only when code 5 is selected or all kinds are enabled.
                if (isret)
                {

                    // Return headers come from fbr.GetblInfo, which is called here with the query
                    // only.
                    List<fbr> retline = fbr.GetblInfo(mycontext.fbrs.AsNoTracking().Where(x => true
                   && (datedepart.HasValue ? x.fbrdate.Date >= datedepart : true)
                 && (mydatefin.HasValue ? x.fbrdate.Date <= mydatefin : true)
                 && (myheuredeb.HasValue ? x.fbrdate.TimeOfDay >= myheuredeb : true)
                 && (myheurefin.HasValue ? x.fbrdate.TimeOfDay <= myheurefin : true)
                 && (issite ? distsiteid.Contains(x.siteid) : true)
                 && (isfournisseur ? x.fournisseurid == Myfournisseurid : true)
                  )).ToList();
                    if (retline.Any())
                    {
                        // Like delivery notes, only partly transferred return lines (qtetrans <
                        // qte) are kept, so transfere is always false here. Rows are joined on
                        // fbrid and tagged with typeid bratt and the label "Retour".
                        var detretouls = mycontext.detfbrs.AsNoTracking().Where(x => true
                 && x.qtetrans < x.qte
                   && (isproduit ? x.produitid == Myproduitid : true)
                  && (isdeclinaison ? x.produit2id == Myproduit2id : true)
                  && (datedepart.HasValue ? x.fbr.fbrdate.Date >= datedepart : true)
                 && (mydatefin.HasValue ? x.fbr.fbrdate.Date <= mydatefin : true)
                 && (myheuredeb.HasValue ? x.fbr.fbrdate.TimeOfDay >= myheuredeb : true)
                 && (myheurefin.HasValue ? x.fbr.fbrdate.TimeOfDay <= myheurefin : true)
                 && (issite ? distsiteid.Contains(x.fbr.siteid) : true)
                  && (isfournisseur ? x.fbr.fournisseurid == Myfournisseurid : true)
                    ).AsNoTracking().ToList().Join(prods, l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new cp<detfbr, produit>(l1, l2)).Join(retline, a => a.l1.fbrid, l3 => l3.fbrid, (a, l3) => new journalproduit()
                    {
                        produitid = a.l1.produitid,
                        produit = a.l2,
                        docnumero = l3.fbrnumero,
                        description = a.l1.description,
                        docid = l3.fbrid,
                        detid = a.l1.detfbrid,
                        fournisseurid = l3.fournisseurid,
                        familleid = a.l2.familleid,
                        sousfamilleid = a.l2.sousfamilleid,
                        qte = a.l1.qte,
                        qtetrans = a.l1.qtetrans,
                        transfere = a.l1.qte == a.l1.qtetrans,
                        ht = a.l1.ht,
                        totalht = a.l1.totalht,
                        ttc = a.l1.ttc,
                        ttcnet = a.l1.totalttcnet / a.l1.qte,
                        remise = a.l1.remise,
                        totalhtnet = a.l1.totalhtnet,
                        totalttc = a.l1.totalttc,
                        tva = a.l1.vtva,
                        siteid = a.l1.siteid,
                        date = l3.fbrdate,
                        totalttcnet = a.l1.totalttcnet,
                        typeid = (int)typemvt.bratt,
                        doclibelle = "Retour",
                        doctype = "Achat",
                        tiers = l3.fournisseur.nom,
                    });
                        // Return rows are the last ones added to detould.
                        detould.AddRange(detretouls);
                    }
                }
                #endregion
                // Rows are sorted by day only, newest first. OrderByDescending is stable, so rows
                // from the same day keep their insertion order: quotes, orders, delivery notes,
                // invoices, credit notes, then returns.
                detjournalproduits = new ObservableCollection<journalproduit>(detould.OrderByDescending(x => x.date.Date));
                // A new collection instance is assigned, so the view is told that the property
                // itself changed.
                RaisePropertyChanged("detjournalproduits");
                return;
            }
            catch (Exception ex)
            {
                // Any failure while querying or joining is shown to the user and swallowed, and
                // the caller gets no error. The previously cleared rows stay empty.
                MessageBox.Show(ex.Message);
                
            }
            finally
            {
                // Runs after the normal return, the early return and the catch alike, so the busy
                // flag is always turned off and the view is notified.
                ISOPEN = false;
                RaisePropertyChanged("ISOPEN");
            }
        }
    }
}
