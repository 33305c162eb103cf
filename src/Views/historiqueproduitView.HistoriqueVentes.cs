/*
 * Builds a sales journal for one product from several document kinds and publishes it as a sorted
 * collection. When the purchase flag is set, the work goes to afficherachat instead. Otherwise
 * each selected document kind is read in two steps: the header rows are filtered by date, time of
 * day and client, then that kind's line rows are filtered by the same bounds plus the product. The
 * line rows are joined in memory with the product rows and the headers and flattened into
 * journalproduit entries. All kinds are appended to one list, which is ordered by day, newest
 * first, and exposed through detjournalproduits with a change notification.
 */
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public partial class historiqueproduitView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Fills detjournalproduits with the sales journal of Myproduitid. It reads its filters
        /// from shared members: datedebut, datefin, heuredebut, heurefin, Selectedventes, ventes,
        /// ISALL and Myclientid. It also reads isachat and mydbinit.ignoreticket. The argument is
        /// never read. Each document kind runs the same pattern: a header query through its
        /// Get...Info helper, then a line query, then two joins. Its rows are appended in the fixed
        /// order the blocks appear, and that order matters for the final sort.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Afficher(object objj)
        {
            // Every exit from this block, including the early returns and a caught exception, runs
            // the finally clause, so the first tab ends up selected whatever happens.
            try
            {


                // A product id of zero or below means no product is chosen. The method leaves the
                // current rows untouched and only the finally clause runs.
                if (Myproduitid <= 0) return;

                // With the purchase flag set, the whole sales path is skipped and afficherachat
                // builds the rows instead.
                if (isachat)
                {
                    afficherachat();
                    // The first tab is selected here and again by the finally clause on the way
                    // out.
                    dxtab1.SelectedIndex = 0;
                    return;

                }

                // Holds the rows from every document block until the final sort turns them into
                // the bound collection.
                List<journalproduit> journalproduit = new List<journalproduit>();
                // Stays empty. Because issite is set to false below, the site conditions that test
                // it reduce to true and never filter anything.
                var distsiteid = new List<int>();


                // Receives the numeric document-kind codes the user picked in Selectedventes.
                var ventesid = new List<int>();

                // Only read when isdeclinaison is true, which never happens here, so the
                // produit2id conditions are disabled.
                long Myproduit2id = 0;

                // Kept false, so the produit2id test in each line query evaluates to true.
                bool isdeclinaison = false;


                // Starts as true but is overwritten with false before any query reads it.
                bool issite = true;

                // The previous collection is emptied before anything is queried. If a later step
                // throws, it stays empty and the old rows are not left on screen.
                if (_detjournalproduits != null)
                {
                    _detjournalproduits.Clear();
                }

                // The start bound is cut to midnight so it compares against the date part of each
                // document. A start picked at 10:30 on some day still includes documents from
                // 00:00 of that day.
                DateTime? datedepart = datedebut;

                if (datedebut.HasValue)
                {
                    // Together with the Date comparison in the queries, this makes the start bound
                    // inclusive of the whole day.
                    datedepart = datedebut.Value.Date;
                }

                // The end bound is also cut to its date, and the queries compare with <= on the
                // date part. Documents from any hour of the end day are kept.
                DateTime? mydatefin = datefin;
                if (datefin.HasValue)
                {
                    mydatefin = datefin.Value.Date;
                }

                // The time-of-day bounds apply on every day in the range, independently of the
                // dates. With 08:00 and 12:00, only documents stamped between 08:00 and 12:00
                // inclusive pass, on each day. If the start is later than the end, both tests
                // cannot hold and no document passes.
                TimeSpan? myheuredeb = null;
                if (heuredebut.HasValue)
                {
                    myheuredeb = heuredebut.Value.TimeOfDay;
                }

                TimeSpan? myheurefin = null;
                if (heurefin.HasValue)
                {
                    // A null time bound turns its condition into true in every query.
                    myheurefin = heurefin.Value.TimeOfDay;
                }

                // Disables the site filter for every block below.
                issite = false;

                // Kept true, so every line query requires produitid to equal Myproduitid.
                bool isproduit = true;

                // A null selection adds nothing, and the list stays empty.
                if (Selectedventes is not null)
                    foreach (int vente in Selectedventes)
                    {
                        ventesid.Add(vente);
                    }

                // "All kinds" applies in three cases: no selection, an empty selection, or a
                // selection as large as the ventes list. For example, if ventes holds 7 entries
                // and 7 are selected, istous is true and every block runs.
                bool istous = Selectedventes is null || ventesid.Count == 0 || ventesid.Count == ventes.Count;

                // Unless ISALL is set, every header and line query is limited to Myclientid.
                bool isclient = !ISALL;

                // Each selection code matches the typeid written into that block's rows. 0 runs
                // the cdevis block and 1 the ccommande block. 2 runs the cbl block, 3 the cfacture
                // block, 4 the cticket block, 6 the cavoir block and 5 the cbr block. For example,
                // selecting only code 2 yields rows labelled "BL" and nothing else.
                bool iscdevis = istous || ventesid.Contains(0);
                bool isdevis = istous || ventesid.Contains(1);
                bool iscommande = istous || ventesid.Contains(2);
                bool isfacture = istous || ventesid.Contains(3);
                bool isavoir = istous || ventesid.Contains(6);
                bool isbl = istous || ventesid.Contains(5);
                bool ispos = istous || ventesid.Contains(4);

                // An untracked product query shared by every block. Its rows are attached to each
                // journal entry through the in-memory join, and the whole set is read on each
                // join.
                var produits = mycontext.produits.AsNoTracking();



                // The first block appended. Its rows sit first among rows of the same day after
                // the stable sort at the end.
                if (iscdevis)
                {
                    // The headers are filtered and then loaded into a list. Only lines whose
                    // header appears in this list survive the second join.
                    var devis = cdevis.GetdevisInfo(mycontext.cdeviss.AsNoTracking().Where(x =>
                       (datedepart.HasValue ? x.cdevisdate.Date >= datedepart : true) &&
                       (mydatefin.HasValue ? x.cdevisdate.Date <= mydatefin : true) &&
                       (myheuredeb.HasValue ? x.cdevisdate.TimeOfDay >= myheuredeb : true) &&
                       (myheurefin.HasValue ? x.cdevisdate.TimeOfDay <= myheurefin : true) &&


                       (issite ? distsiteid.Contains(x.siteid) : true) &&

                       (isclient ? x.clientid == Myclientid : true)
                       )).ToList();


                    // When no header matches, the line query is skipped entirely.
                    if (devis.Any())
                    {
                        // The line filter repeats the header's date, time and client conditions so
                        // the database returns only lines that can match a header. ToList loads
                        // the lines, so both joins run in memory. A line whose product or header
                        // is missing from the joined sets is dropped. The unit net price is the
                        // line's net total divided by its quantity.
                        var r = mycontext.detcdeviss.AsNoTracking().Where(x =>
                       (isproduit ? x.produitid == Myproduitid : true) &&
                       (isdeclinaison ? x.produit2id == Myproduit2id : true) &&
                        (datedepart.HasValue ? x.cdevis.cdevisdate.Date >= datedepart : true) &&
                       (mydatefin.HasValue ? x.cdevis.cdevisdate.Date <= mydatefin : true) &&
                       (myheuredeb.HasValue ? x.cdevis.cdevisdate.TimeOfDay >= myheuredeb : true) &&
                       (myheurefin.HasValue ? x.cdevis.cdevisdate.TimeOfDay <= myheurefin : true) &&


                       (issite ? distsiteid.Contains(x.cdevis.siteid) : true) &&

                       (isclient ? x.cdevis.clientid == Myclientid : true)

                       ).ToList()
                        .Join(produits, l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new { l1, l2 })
                        .Join(devis, a => a.l1.cdevisid, l3 => l3.cdevisid, (a, l3) => new journalproduit()
                        {
                            produitid = a.l1.produitid,

                            produit = a.l2,
                            docnumero = l3.cdevisnumero,
                            description = a.l1.description,

                            docid = l3.cdevisid,
                            detid = a.l1.detcdevisid,
                            clientid = l3.clientid,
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
                            date = l3.cdevisdate,
                            totalttcnet = a.l1.totalttcnet,
                            typeid = 0,
                            doclibelle = "Devis",
                            doctype = "Vente",
                            tiers = l3.client.nom,
                            commercial = l3.employee != null ? l3.employee.name : "",

                        });

                        // The cdevis rows are added to the shared list with typeid 0.
                        journalproduit.AddRange(r);
                    }
                }


                // Selection code 1 runs the ccommande block, and its rows carry typeid 1 and the
                // "Commande" label.
                if (isdevis)
                {
                    // Only ccommande headers with a null cdevisid are read, so orders linked to a
                    // cdevis record are excluded from this block.
                    var devis = ccommande.GetcommandeInfo(mycontext.ccommandes.AsNoTracking().Where(x =>
                       x.cdevisid == null &&
                       (datedepart.HasValue ? x.ccommandedate.Date >= datedepart : true) &&
                       (mydatefin.HasValue ? x.ccommandedate.Date <= mydatefin : true) &&
                       (myheuredeb.HasValue ? x.ccommandedate.TimeOfDay >= myheuredeb : true) &&
                       (myheurefin.HasValue ? x.ccommandedate.TimeOfDay <= myheurefin : true) &&


                       (issite ? distsiteid.Contains(x.siteid) : true) &&

                       (isclient ? x.clientid == Myclientid : true)
                       )).ToList();


                    if (devis.Any())
                    {
                        // The same two-step pattern, keyed on ccommandeid. For these rows siteid
                        // is taken from the line rather than the header.
                        var r = mycontext.detccs.AsNoTracking().Where(x =>
                       (isproduit ? x.produitid == Myproduitid : true) &&
                       (isdeclinaison ? x.produit2id == Myproduit2id : true) &&
                         (datedepart.HasValue ? x.ccommande.ccommandedate.Date >= datedepart : true) &&
                       (mydatefin.HasValue ? x.ccommande.ccommandedate.Date <= mydatefin : true) &&
                       (myheuredeb.HasValue ? x.ccommande.ccommandedate.TimeOfDay >= myheuredeb : true) &&
                       (myheurefin.HasValue ? x.ccommande.ccommandedate.TimeOfDay <= myheurefin : true) &&



                       (issite ? distsiteid.Contains(x.ccommande.siteid) : true) &&

                       (isclient ? x.ccommande.clientid == Myclientid : true)

                       ).ToList()
                            .Join(produits, l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new { l1, l2 })
                            .Join(devis, a => a.l1.ccommandeid, l3 => l3.ccommandeid, (a, l3) => new journalproduit()
                            {
                                produitid = a.l1.produitid,

                                produit = a.l2,
                                docnumero = l3.ccommandenumero,
                                description = a.l1.description,

                                docid = l3.ccommandeid,
                                detid = a.l1.detccid,
                                clientid = l3.clientid,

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
                                date = l3.ccommandedate,
                                totalttcnet = a.l1.totalttcnet,
                                typeid = 1,
                                doclibelle = "Commande",
                                doctype = "Vente",
                                tiers = l3.client.nom,
                                commercial = l3.employee != null ? l3.employee.name : "",

                            });


                        // The ccommande rows are appended after the cdevis rows.
                        journalproduit.AddRange(r);
                    }
                }
                // Selection code 2 runs the cbl block, and its rows carry typeid 2 and the "BL"
                // label.
                if (iscommande)
                {
                    var devis = cbl.GetblInfo(mycontext.cbls.AsNoTracking().Where(x =>

                       (datedepart.HasValue ? x.cbldate.Date >= datedepart : true) &&
                       (mydatefin.HasValue ? x.cbldate.Date <= mydatefin : true) &&
                       (myheuredeb.HasValue ? x.cbldate.TimeOfDay >= myheuredeb : true) &&
                       (myheurefin.HasValue ? x.cbldate.TimeOfDay <= myheurefin : true) &&


                       (issite ? distsiteid.Contains(x.siteid) : true) &&

                       (isclient ? x.clientid == Myclientid : true)

                       )).ToList();


                    // When no cbl header matches, no cbl lines are queried.
                    if (devis.Any())
                    {
                        // Only lines with qtetrans below qte are kept. For example, a line of 5
                        // with 5 transferred is excluded, while one with 3 transferred stays.
                        // Because of this, transfere, computed as qte == qtetrans, comes out false
                        // for every row of this block.
                        var r = mycontext.detcbls.AsNoTracking().Where(x =>
                         x.qtetrans < x.qte &&

                         (isproduit ? x.produitid == Myproduitid : true) &&

                         (datedepart.HasValue ? x.cbl.cbldate.Date >= datedepart : true) &&
                       (mydatefin.HasValue ? x.cbl.cbldate.Date <= mydatefin : true) &&
                       (myheuredeb.HasValue ? x.cbl.cbldate.TimeOfDay >= myheuredeb : true) &&
                       (myheurefin.HasValue ? x.cbl.cbldate.TimeOfDay <= myheurefin : true) &&


                       (issite ? distsiteid.Contains(x.cbl.siteid) : true) &&

                       (isclient ? x.cbl.clientid == Myclientid : true)
                       ).ToList()
                            .Join(produits, l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new { l1, l2 })
                            .Join(devis, a => a.l1.cblid, l3 => l3.cblid, (a, l3) => new journalproduit()
                            {
                                produitid = a.l1.produitid,

                                produit = a.l2,
                                docnumero = l3.cblnumero,
                                description = a.l1.description,

                                docid = l3.cblid,
                                detid = a.l1.detcblid,
                                clientid = l3.clientid,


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
                                date = l3.cbldate,
                                totalttcnet = a.l1.totalttcnet,
                                typeid = 2,
                                doclibelle = "BL",
                                doctype = "Vente",
                                tiers = l3.client.nom,
                                commercial = l3.employee != null ? l3.employee.name : "",

                            });


                        // The cbl rows are appended after the ccommande rows.
                        journalproduit.AddRange(r);
                    }
                }
                // Tickets need both selection code 4 (or all kinds) and the ignoreticket setting
                // to be off. With that setting on, no ticket rows appear even when all kinds are
                // selected.
                if (!mydbinit.ignoreticket && ispos)
                {
                    // The ticket headers are filtered the same way as the other kinds before the
                    // line query runs.
                    var devis = cticket.GetblInfo(mycontext.ctickets.AsNoTracking().Where(x =>

                       (datedepart.HasValue ? x.cticketdate.Date >= datedepart : true) &&
                       (mydatefin.HasValue ? x.cticketdate.Date <= mydatefin : true) &&

                       (myheuredeb.HasValue ? x.cticketdate.TimeOfDay >= myheuredeb : true) &&
                       (myheurefin.HasValue ? x.cticketdate.TimeOfDay <= myheurefin : true) &&


                       (issite ? distsiteid.Contains(x.siteid) : true) &&

                       (isclient ? x.clientid == Myclientid : true)
                       )).ToList();


                    // When no ticket header matches, the ticket lines are not queried.
                    if (devis.Any())
                    {
                        // Ticket lines carry a return flag that turns the quantity negative. For a
                        // return line with qte 3, qtevendu is 0, qteretour is -3 and qte is -3.
                        // For a sale line with qte 2, qtevendu is 2, qteretour is 0 and qte is 2.
                        // ttcnet still divides by the stored, unsigned qte. These rows set no
                        // commercial name, and like cbl they keep only lines with qtetrans below
                        // qte.
                        var r = mycontext.detctickets.AsNoTracking().Where(x =>
                         x.qtetrans < x.qte &&

                         (isproduit ? x.produitid == Myproduitid : true) &&
                       (isdeclinaison ? x.produit2id == Myproduit2id : true) &&
                         (datedepart.HasValue ? x.cticket.cticketdate.Date >= datedepart : true) &&
                       (mydatefin.HasValue ? x.cticket.cticketdate.Date <= mydatefin : true) &&
                       (myheuredeb.HasValue ? x.cticket.cticketdate.TimeOfDay >= myheuredeb : true) &&
                       (myheurefin.HasValue ? x.cticket.cticketdate.TimeOfDay <= myheurefin : true) &&


                       (issite ? distsiteid.Contains(x.cticket.siteid) : true) &&

                       (isclient ? x.cticket.clientid == Myclientid : true)
                       ).ToList()
                            .Join(produits, l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new { l1, l2 })
                            .Join(devis, a => a.l1.cticketid, l3 => l3.cticketid, (a, l3) => new journalproduit()
                            {
                                produitid = a.l1.produitid,

                                produit = a.l2,
                                docnumero = l3.cticketnumero,
                                description = a.l1.description,

                                docid = l3.cticketid,
                                detid = a.l1.detcticketid,
                                clientid = l3.clientid,

                                familleid = a.l2.familleid,
                                sousfamilleid = a.l2.sousfamilleid,

                                qtevendu = !a.l1.retour ? a.l1.qte : 0,
                                qteretour = a.l1.retour ? -a.l1.qte : 0,
                                qte = !a.l1.retour ? a.l1.qte : -a.l1.qte,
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
                                date = l3.cticketdate,
                                totalttcnet = a.l1.totalttcnet,
                                typeid = 4,
                                doclibelle = "Ticket",
                                doctype = "Vente",
                                tiers = l3.client.nom,

                            });

                        // The ticket rows are appended with typeid 4.
                        journalproduit.AddRange(r);
                    }
                }
                // Selection code 3 runs the cfacture block, and its rows carry typeid 3 and the
                // "Facture" label.
                if (isfacture)
                {
                    // The cfacture headers are read with no transfer condition.
                    var devis = cfacture.GetfactureInfo(mycontext.cfactures.AsNoTracking().Where(x =>

                       (datedepart.HasValue ? x.cfacturedate.Date >= datedepart : true) &&
                       (mydatefin.HasValue ? x.cfacturedate.Date <= mydatefin : true) &&
                       (myheuredeb.HasValue ? x.cfacturedate.TimeOfDay >= myheuredeb : true) &&
                       (myheurefin.HasValue ? x.cfacturedate.TimeOfDay <= myheurefin : true) &&


                       (issite ? distsiteid.Contains(x.siteid) : true) &&

                       (isclient ? x.clientid == Myclientid : true)
                       )).ToList();


                    if (devis.Any())
                    {
                        // The cfacture lines have no qtetrans filter, and every resulting row gets
                        // transfere set to false whatever its quantities.
                        var r = mycontext.detcfactures.AsNoTracking().Where(x =>

                         (isproduit ? x.produitid == Myproduitid : true) &&
                       (isdeclinaison ? x.produit2id == Myproduit2id : true) &&

                         (datedepart.HasValue ? x.cfacture.cfacturedate.Date >= datedepart : true) &&
                       (mydatefin.HasValue ? x.cfacture.cfacturedate.Date <= mydatefin : true) &&
                       (myheuredeb.HasValue ? x.cfacture.cfacturedate.TimeOfDay >= myheuredeb : true) &&
                       (myheurefin.HasValue ? x.cfacture.cfacturedate.TimeOfDay <= myheurefin : true) &&


                       (issite ? distsiteid.Contains(x.cfacture.siteid) : true) &&

                       (isclient ? x.cfacture.clientid == Myclientid : true)
                       ).ToList()
                            .Join(produits, l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new { l1, l2 })
                            .Join(devis, a => a.l1.cfactureid, l3 => l3.cfactureid, (a, l3) => new journalproduit()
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
                                date = l3.cfacturedate,
                                totalttcnet = a.l1.totalttcnet,
                                typeid = 3,
                                doclibelle = "Facture",
                                doctype = "Vente",
                                tiers = l3.client.nom,
                                commercial = l3.employee != null ? l3.employee.name : "",

                            });

                        // The cfacture rows are appended after the ticket rows.
                        journalproduit.AddRange(r);
                    }
                }

                // Selection code 6 runs the cavoir block, and its rows carry typeid 6 and the
                // "Avoir" label.
                if (isavoir)
                {
                    // The headers are loaded through cavoir.GetfactureInfo, then matched on
                    // cavoirid in the second join.
                    var devis = cavoir.GetfactureInfo(mycontext.cavoirs.AsNoTracking().Where(x =>

                       (datedepart.HasValue ? x.cavoirdate.Date >= datedepart : true) &&
                       (mydatefin.HasValue ? x.cavoirdate.Date <= mydatefin : true) &&
                       (myheuredeb.HasValue ? x.cavoirdate.TimeOfDay >= myheuredeb : true) &&
                       (myheurefin.HasValue ? x.cavoirdate.TimeOfDay <= myheurefin : true) &&


                       (issite ? distsiteid.Contains(x.siteid) : true) &&

                       (isclient ? x.clientid == Myclientid : true)


                      )).ToList();


                    if (devis.Any())
                    {
                        // The cavoir lines have no qtetrans filter, and transfere is computed from
                        // qte == qtetrans. Quantities keep the sign stored on the line.
                        var r = mycontext.detcavoirs.AsNoTracking().Where(x =>

                         (isproduit ? x.produitid == Myproduitid : true) &&
                       (isdeclinaison ? x.produit2id == Myproduit2id : true) &&

                         (datedepart.HasValue ? x.cavoir.cavoirdate.Date >= datedepart : true) &&
                       (mydatefin.HasValue ? x.cavoir.cavoirdate.Date <= mydatefin : true) &&
                       (myheuredeb.HasValue ? x.cavoir.cavoirdate.TimeOfDay >= myheuredeb : true) &&
                       (myheurefin.HasValue ? x.cavoir.cavoirdate.TimeOfDay <= myheurefin : true) &&


                       (issite ? distsiteid.Contains(x.cavoir.siteid) : true) &&

                       (isclient ? x.cavoir.clientid == Myclientid : true)

                      ).ToList()
                            .Join(produits, l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new { l1, l2 })
                            .Join(devis, a => a.l1.cavoirid, l3 => l3.cavoirid, (a, l3) => new journalproduit()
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
                                date = l3.cavoirdate,
                                totalttcnet = a.l1.totalttcnet,
                                typeid = 6,
                                doclibelle = "Avoir",
                                doctype = "Vente",
                                tiers = l3.client.nom,
                                commercial = l3.employee != null ? l3.employee.name : "",

                            });

                        // The cavoir rows are appended after the cfacture rows.
                        journalproduit.AddRange(r);
                    }
                }

                // Selection code 5 runs the cbr block, and its rows carry typeid 5 and the
                // "Retour" label.
                if (isbl)
                {
                    // The cbr headers are filtered by date, time of day and client, then loaded
                    // into a list.
                    var devis = cbr.GetblInfo(mycontext.cbrs.AsNoTracking().Where(x =>

                       (datedepart.HasValue ? x.cbrdate.Date >= datedepart : true) &&
                       (mydatefin.HasValue ? x.cbrdate.Date <= mydatefin : true) &&
                       (myheuredeb.HasValue ? x.cbrdate.TimeOfDay >= myheuredeb : true) &&
                       (myheurefin.HasValue ? x.cbrdate.TimeOfDay <= myheurefin : true) &&


                       (issite ? distsiteid.Contains(x.siteid) : true) &&

                       (isclient ? x.clientid == Myclientid : true)

                       )).ToList();


                    // When no cbr header matches, the line query is skipped.
                    if (devis.Any())
                    {
                        // As with cbl and tickets, only lines with qtetrans below qte are kept, so
                        // transfere is false for each row here.
                        var r = mycontext.detcbrs.AsNoTracking().Where(x =>
                        x.qtetrans < x.qte &&

                             (isproduit ? x.produitid == Myproduitid : true) &&
                       (isdeclinaison ? x.produit2id == Myproduit2id : true) &&
                        (datedepart.HasValue ? x.cbr.cbrdate.Date >= datedepart : true) &&
                       (mydatefin.HasValue ? x.cbr.cbrdate.Date <= mydatefin : true) &&
                       (myheuredeb.HasValue ? x.cbr.cbrdate.TimeOfDay >= myheuredeb : true) &&
                       (myheurefin.HasValue ? x.cbr.cbrdate.TimeOfDay <= myheurefin : true) &&


                       (issite ? distsiteid.Contains(x.cbr.siteid) : true) &&

                       (isclient ? x.cbr.clientid == Myclientid : true)
                       ).ToList()
                            .Join(produits, l1 => l1.produitid, l2 => l2.produitid, (l1, l2) => new { l1, l2 })
                            .Join(devis, a => a.l1.cbrid, l3 => l3.cbrid, (a, l3) => new journalproduit()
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
                                date = l3.cbrdate,
                                totalttcnet = a.l1.totalttcnet,
                                typeid = 5,
                                doclibelle = "Retour",
                                doctype = "Vente",
                                tiers = l3.client.nom,
                                commercial = l3.employee != null ? l3.employee.name : "",

                            });

                        // The cbr rows are the last appended, so they come last among rows of the
                        // same day.
                        journalproduit.AddRange(r);
                    }

                }

                // The sort uses only the day. OrderByDescending is stable, so rows from the same
                // day keep their append order: cdevis, ccommande, cbl, ticket, cfacture, cavoir,
                // then cbr. A morning cfacture can therefore appear after an evening cdevis of the
                // same day.
                detjournalproduits = new ObservableCollection<journalproduit>(journalproduit.OrderByDescending(x => x.date.Date));
                // A new collection instance replaces the old one, so a notification is raised
                // explicitly for bindings to pick up the new reference.
                RaisePropertyChanged("detjournalproduits");
            }
            catch (Exception ex)
            {
                // Any failure in a query, a join or the division for ttcnet lands here. Only the
                // message is shown, and the emptied collection is not replaced.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // This runs after the early returns, the purchase path, success or an exception,
                // so the first tab is always selected when the method ends.
                dxtab1.SelectedIndex = 0;
            }

        }

    }
}
