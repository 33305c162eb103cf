/*
 * Lets a user pick ticket records (ctickets) and their lines, read through a departmentContext
 * built with true, and turn them into invoices and credit notes (avoirs) written through a
 * departmentContext built with the parameterless constructor. Consulter fills Data through
 * consulterpassager in mode 0, which gives one row per day for the walk-in client, or through
 * Consulterclient in mode 1, which gives one row per account client with its tickets as child
 * rows. Each of these then calls Consulterbr to fill Databr with return lines that have not been
 * imported yet. Confirmer sends the checked Data rows to Confirmerpassager or Confirmerclient, and
 * Confirmerbr handles Databr; each one copies missing clients and products, writes its documents
 * in one transaction, then refreshes the grids or closes the parent window. All of these methods
 * share the date range, the client filter (SelectedClient with Myclientid), Mymodeid, Mysiteid and
 * the static progress dialog.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Galvalia.Views
{
    /// <summary>
    /// Holds the filters, the two result grids (Data for sales, Databr for returns) and their
    /// totals. Both the consult methods and the confirm methods read these filters, so a confirm
    /// works on the rows the last consult built and not on a fresh query.
    /// </summary>
    public class importticketViewModel : ViewModelBase
    {
        /// <summary>
        /// The source context is created on the first read and then kept, so every consult and
        /// LookUpclients share one instance until MyClose disposes it. The setter replaces the
        /// instance and raises change notification. Writes never go through it; each confirm method
        /// opens its own parameterless context.
        /// </summary>
        protected departmentContext mycontext
        {
            get => _context ?? (_context = new departmentContext(true));
            set
            {
                _context = value;
                RaisePropertyChanged(nameof(mycontext));
            }
        }
        departmentContext? _context;
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        /// <summary>
        /// This id is used as a filter only when SelectedClient is non-null, in both
        /// Consulterclient and Consulterbr. Setcfactureid sets it, and it also decides which
        /// consult Setcfactureid runs.
        /// </summary>
        public virtual long Myclientid { get; set; }
        #region clientselec
        /// <summary>
        /// The setter returns early when the same reference is assigned again, so no notification
        /// is raised for it. Only the null or non-null state of this client is read: the consult
        /// methods filter on Myclientid, not on this object's clientid.
        /// </summary>
        public client SelectedClient
        {
            get { return _SelectedClient; }
            set
            {
                if (_SelectedClient == value)
                    return;
                _SelectedClient = value;
                RaisePropertyChanged(nameof(SelectedClient));
            }
        }
        client _SelectedClient;
        #endregion
        #region valcalc
        /// <summary>
        /// Mysiteid filters ticket lines in the walk-in consult and import. Myvalmin is the minimum
        /// TTC a single ticket needs in Consulterclient. The Mytot* values are grid totals: the
        /// plain ones describe Data and the br ones describe Databr.
        /// </summary>
        public int Mysiteid { get; set; }
        public decimal Myvalmin { get; set; }
        public decimal Myvalmax { get; set; }
        /// <summary>
        /// These are plain auto-properties, so the consult methods raise change notification for
        /// them explicitly after each recalculation.
        /// </summary>
        public decimal Mytotligne { get; set; }
        public decimal Mytotht { get; set; }
        public decimal Mytotttc { get; set; }
        public decimal Mytotlignebr { get; set; }
        public decimal Mytothtbr { get; set; }
        public decimal Mytotttcbr { get; set; }
        #endregion
        /// <summary>
        /// Set only by Setcfactureid. When it is non-null, MyClose closes this window instead of
        /// removing the menu tab, and a confirm with Cfactureid above zero closes it instead of
        /// showing a message.
        /// </summary>
        private Window? _windowparent = null;
        private ObservableCollection<client> _LookUpclients = new ObservableCollection<client>();
        public importticketViewModel()
        {
            // Both ends default to the previous day, so the first consult covers exactly one day.
            datedebut = DateTime.Now.Date.AddDays(-1);
            datefin = DateTime.Now.Date.AddDays(-1);
            // A configured maximum or minimum of zero or below falls back to 50000 or 0. Only
            // Myvalmin is read later, as the per-ticket TTC threshold in Consulterclient.
            Myvalmax = mydbinit.maxcfacture > 0 ? mydbinit.maxcfacture : 50000;
            Myvalmin = mydbinit.mincfacture > 0 ? mydbinit.mincfacture : 0;

            // Ids 0 and 1 match the Mymodeid checks in Confirmer and Consulter: 0 takes the
            // walk-in (passager) path and any other value takes the client path.
            ListeModes = new List<typeprod>()
            {
                new typeprod(){typeprodid=0,libelle="Passager" },
                new typeprod(){typeprodid=1,libelle="Client" }

            };

            // If a site1id config row exists, its paramvalue must parse as an integer. Otherwise
            // int.Parse throws, and since the constructor has no try block, the view model cannot
            // be built. Without the row, the current site's id is used.
            Mysiteid = mydbinit.Getrowconfig("site1id") != null ? int.Parse(mydbinit.Getrowconfig("site1id").paramvalue) : mydbinit.mysite.siteid;
        }
        /// <summary>
        /// When it is above zero, Confirmerpassager adds its lines to this existing invoice instead
        /// of numbering a new one. Confirmerclient still creates new invoices and uses the value
        /// only to pick the confirmation text and to decide whether to close the parent window.
        /// </summary>
        public long Cfactureid { get; set; }
        /// <summary>
        /// Prepares the screen for one target invoice in order: dates, optional client, consult,
        /// preselection, then the parent window. The window is stored last, so if anything earlier
        /// throws, the exception is swallowed and _windowparent keeps its previous value.
        /// </summary>
        public void Setcfactureid(long cfactureid, long cltid, DateTime dtdebut, Window wpp = null)
        {
            try
            {
                datedebut = dtdebut;
                // Both ends take the given day, so the consult covers only that single day.
                datefin = dtdebut;
                Cfactureid = cfactureid;
                if (cltid > 0)
                {
                    var clt = mycontext.clients.AsNoTracking().Where(x => x.clientid == cltid).FirstOrDefault();
                    // The client is adopted only when its family id is above 100, the same rule
                    // Consulterclient uses for account clients. Otherwise Myclientid and Mymodeid
                    // keep whatever values they already had.
                    if (clt != null && clt.clientfamilleid > 100)
                    {
                        Myclientid = clt.clientid;
                        RaisePropertyChanged(nameof(Myclientid));

                        Mymodeid = 1;
                        RaisePropertyChanged(nameof(Mymodeid));
                    }

                }

                // The consult is chosen by Myclientid, not by Mymodeid. Consulterclient filters on
                // Myclientid only when SelectedClient is set, and this method does not set it.
                if (Myclientid > 0)
                {
                    Consulterclient();
                }
                else
                { consulterpassager(); }
                // Only parent rows with a positive total are checked, which matches the filter
                // both confirm paths apply. Child ticket rows are not touched here.
                foreach (var item in Data.Where(x => x.totalttc > 0))
                {
                    item.IsSelected = true;
                }

                _windowparent = wpp;
            }
            catch (Exception)
            {
            }
        }
        public List<typeprod> ListeModes { get; set; }
        /// <summary>
        /// Holds 0 for the walk-in mode and 1 for the client mode; Setcfactureid sets it to 1 when
        /// it adopts an account client.
        /// </summary>
        public int Mymodeid { get; set; }



        /// <summary>
        /// Dispatches on Mymodeid, where 0 is the walk-in import and every other value is the
        /// client import. Any exception that escapes either path is swallowed here.
        /// </summary>
        [Command]
        public void Confirmer(object args)
        {
            try
            {
                if (Mymodeid == 0)
                {
                    Confirmerpassager(null);
                }
                else
                { Confirmerclient(null); }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Imports the selected account-customer tickets into the accounting context and creates
        /// one sales invoice per selected client row. All of this runs in a single transaction, so
        /// any exception rolls back every ticket, product and invoice written so far, and its
        /// message is shown.
        /// </summary>
        private void Confirmerclient(object args)
        {
            try
            {
                // Nothing happens, and no question is asked, when the grid is empty or no parent
                // row is checked.
                if (Data == null || !Data.Any())
                    return;
                if (!Data.Where(x => x.IsSelected).Any())
                {
                    return;
                }

                // The existence of a target invoice changes only the wording of the question here.
                // Every row imported below still gets its own new invoice.
                if (Cfactureid > 0)
                {

                    if (DXMessageBox.Show("Confirmation", "Voulez vous confirmer ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        return;
                    }

                }
                else
                {
                    if (DXMessageBox.Show("Confirmation", "Voulez vous générer des factures ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        return;
                    }
                }
                // The bar's maximum is the number of parent rows, and k advances once per imported
                // row, so rows filtered out below leave the bar short of its end.
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, Data.Count(), false);
                pb.Show();

                var k = 0;
                // nouvcontext reads source clients, lines, products and families outside the
                // transaction. context receives every write and owns the transaction, and the
                // using block disposes it afterwards.
                departmentContext nouvcontext = new departmentContext(true);
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        // A row is imported only when it is checked, has a positive TTC and has at
                        // least one checked child ticket. The child check also keeps the
                        // FirstOrDefault below from returning null.
                        foreach (var ff in Data.Where(x => x.IsSelected && x.totalttc > 0 && x.DetData.Any(d => d.IsSelected)))
                        {


                            pb.UpdateProgress(k);
                            // The client is copied only when the target does not have it; this
                            // path copies clientfamilleid along with the other fields. If the
                            // source has no such client either, nothing is added and the ticket is
                            // written with that clientid anyway.
                            if (context.clients.Where(x => x.clientid == ff.clientid).FirstOrDefault() == null)
                            {
                                var cll = nouvcontext.clients.Where(x => x.clientid == ff.clientid).FirstOrDefault();
                                if (cll != null)
                                {
                                    context.clients.Add(new client
                                    {
                                        clientid = cll.clientid,
                                        clientcode = cll.clientcode,
                                        nom = cll.nom,
                                        mf = cll.mf,
                                        rc = cll.rc,
                                        tel = cll.tel,
                                        adressefacturation = cll.adressefacturation,
                                        adresselivraison = cll.adresselivraison,
                                        fax = cll.fax,
                                        modepieceid = cll.modepieceid,
                                        tarifid = cll.tarifid,
                                        clientfamilleid = cll.clientfamilleid
                                    });
                                    context.SaveChanges();
                                }

                            }
                            foreach (var cc in ff.DetData.Where(x => x.IsSelected))
                            {
                                // The header keeps the source ticket id as cticketid.
                                // Consulterclient later leaves out any source ticket whose id
                                // already exists in the target's ctickets, and that is how an
                                // imported ticket disappears after the refresh. Only the header
                                // fields shown are copied, and the site becomes the current site.
                                context.ctickets.Add(new cticket
                                {
                                    cticketid = cc.id,
                                    clientid = cc.clientid,
                                    cticketnumero = cc.numero,
                                    cticketdate = cc.date,
                                    totalbrutht = cc.totalht,
                                    siteid = mydbinit.mysite.siteid
                                });
                                // The header is saved before its lines are added, within the same
                                // transaction.
                                context.SaveChanges();

                                // All lines of the source ticket are read, with no site filter.
                                // ToList fetches them before the loop starts adding rows to the
                                // target context.
                                foreach (var dd in nouvcontext.detctickets.Where(x => x.cticketid == cc.id).ToList())
                                {
                                    // A product is copied only when it is missing from the target.
                                    // Its famille and sousfamille are added first when they are
                                    // missing, and they are persisted by the SaveChanges that
                                    // follows the product.
                                    if (context.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault() == null)
                                    {
                                        var produitorigine = nouvcontext.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                        if (produitorigine != null)
                                        {
                                            // The famille and sousfamille objects are the ones
                                            // read from the source context, added directly rather
                                            // than rebuilt as new objects the way clients and
                                            // products are.
                                            if (context.familles.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault() == null)
                                            {
                                                var fambg = nouvcontext.familles.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault();
                                                if (fambg != null)
                                                {
                                                    context.familles.Add(fambg);
                                                }
                                            }
                                            if (context.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault() == null)
                                            {
                                                var famsbg = nouvcontext.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault();
                                                if (famsbg != null)
                                                {
                                                    context.sousfamilles.Add(famsbg);
                                                }
                                            }
                                            context.produits.Add(new produit
                                            {
                                                produitid = produitorigine.produitid,
                                                produitcode = produitorigine.produitcode,
                                                produitlibelle = produitorigine.produitlibelle,
                                                produitlibellecourt = produitorigine.produitlibellecourt,
                                                typeproduitid = produitorigine.typeproduitid,
                                                familleid = produitorigine.familleid,
                                                sousfamilleid = produitorigine.sousfamilleid,
                                                reference = produitorigine.reference,
                                                uniteid = produitorigine.uniteid,
                                                ht_achat = produitorigine.ht_achat,
                                                ttc_achat = produitorigine.ttc_achat,
                                                ht_vente = produitorigine.ht_vente,
                                                ht_vente2 = produitorigine.ht_vente2,
                                                ttc_vente = produitorigine.ttc_vente,
                                                ttc_vente2 = produitorigine.ttc_vente2,
                                                fodecachat = produitorigine.fodecachat,
                                                dcachat = produitorigine.dcachat,
                                                fodecvente = produitorigine.fodecvente,
                                                dcvente = produitorigine.dcvente,
                                                tvaachat = produitorigine.tvaachat,
                                                tvavente = produitorigine.tvavente,
                                                taxefamilleid = produitorigine.taxefamilleid,
                                                barcode2 = produitorigine.barcode2,
                                            });
                                            context.SaveChanges();
                                        }

                                    }

                                    // The copied line's siteid is forced to the current site. The
                                    // read-back at the invoice step filters on that site, so a
                                    // line saved with any other site would get no invoice line.
                                    context.detctickets.Add(new detcticket
                                    {
                                        cticketid = cc.id,
                                        siteid = mydbinit.mysite.siteid,
                                        produitid = dd.produitid,
                                        description = dd.description,
                                        ht = dd.ht,
                                        ttc = dd.ttc,
                                        qte = dd.qte,
                                        remise = dd.remise,
                                        taxe1 = dd.taxe1,
                                        vtaxe1 = dd.vtaxe1,
                                        taxe2 = dd.taxe2,
                                        vtaxe2 = dd.vtaxe2,
                                        tva = dd.tva,
                                        vtva = dd.vtva,
                                        taxefamilleid = dd.taxefamilleid,
                                        totalht = dd.totalht,
                                        totalhtnet = dd.totalhtnet,
                                        totalttc = dd.totalttc,
                                        totalttcnet = dd.totalttcnet,
                                    });
                                }
                                // Flushes the lines of this ticket, so they can be read back by
                                // query when the invoice lines are built.
                                context.SaveChanges();


                            }
                            // The invoice number is taken for the year of the row's date, as in
                            // the walk-in path.
                            var numfacture = cfacture.Getnumber(context.cfactures.AsNoTracking(), ff.date.Year, 0);
                            // The first selected ticket becomes the invoice's cticketid. Rows
                            // with no selected child ticket are skipped by the loop above.
                            var premierticketid = ff.DetData.Where(x => x.IsSelected).FirstOrDefault().id;
                            // Add returns an entry whose Entity receives the database-generated
                            // cfactureid when the following SaveChanges runs, and the invoice
                            // lines below read it from there.
                            var facture = context.cfactures.Add(new cfacture
                            {
                                cticketid = premierticketid,
                                clientid = ff.clientid,
                                cfacturenumero = numfacture,
                                cfacturedate = ff.date,
                                siteid = mydbinit.mysite.siteid,
                                droittimbre = mydbinit.mysociete.droittimbre
                            });
                            context.SaveChanges();

                            foreach (var cc in ff.DetData.Where(x => x.IsSelected))
                            {
                                // The lines just saved are read back from the target, so each
                                // invoice line can carry the detcticketid the database generated
                                // for it. For example, a ticket with three lines gives three
                                // detcfacture rows pointing to those three detcticketids.
                                foreach (var bb in context.detctickets.Where(x => x.cticketid == cc.id && x.siteid == mydbinit.mysite.siteid).ToList())
                                {
                                    context.detcfactures.Add(new detcfacture()
                                    {
                                        detcticketid = bb.detcticketid,
                                        cfactureid = facture.Entity.cfactureid,
                                        siteid = bb.siteid,
                                        produitid = bb.produitid,
                                        description = bb.description,
                                        ht = bb.ht,
                                        ttc = bb.ttc,
                                        qte = bb.qte,
                                        remise = bb.remise,
                                        taxe1 = bb.taxe1,
                                        vtaxe1 = bb.vtaxe1,
                                        taxe2 = bb.taxe2,
                                        vtaxe2 = bb.vtaxe2,
                                        tva = bb.tva,
                                        vtva = bb.vtva,
                                        taxefamilleid = bb.taxefamilleid,
                                        totalht = bb.totalht,
                                        totalhtnet = bb.totalhtnet,
                                        totalttc = bb.totalttc,
                                        totalttcnet = bb.totalttcnet
                                    });
                                }
                                context.SaveChanges();
                            }
                            // The counter moves only for rows that passed the filter, so the bar
                            // shows imported rows, not rows examined.
                            k++;
                        }
                        // The commit happens only after every row succeeds. After it, a call made
                        // for an existing invoice that has a parent window closes that window;
                        // otherwise a message is shown and Consulter rebuilds both grids.
                        context.Database.CommitTransaction();
                        if (Cfactureid > 0 && _windowparent != null)
                        {
                            _windowparent.Close();
                        }
                        else
                        {
                            DXMessageBox.Show("Information", "Import Terminé avec sussés");
                            Consulter(null);
                        }
                    }
                    catch (Exception exp)
                    {
                        // Any failure inside the loop undoes every client, ticket, product and
                        // invoice written in this run, then shows the exception text. The finally
                        // block still closes the progress dialog.
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(exp.Message);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // pb is static, so this closes whichever dialog the field holds at this moment.
                if (pb != null)
                {
                    pb.Close();
                }
            }
        }

        /// <summary>
        /// Builds credit notes from the checked return rows in Databr. Unlike the sales import, it
        /// has no TTC filter and no Cfactureid handling, and it always ends with a message and a
        /// refresh.
        /// </summary>
        [Command]
        public void Confirmerbr(object args)
        {
            try
            {
                if (Databr == null || !Databr.Any())
                    return;
                if (!Databr.Where(x => x.IsSelected).Any())
                {
                    return;
                }

                // One confirmation is asked for the whole batch; answering No leaves every table
                // untouched.
                if (DXMessageBox.Show("Confirmation", "Voulez vous générer des avoirs ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, Databr.Count(), false);
                pb.Show();

                var k = 0;
                departmentContext nouvcontext = new departmentContext(true);
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        // A row needs a check mark and at least one checked child. The child check
                        // also keeps the FirstOrDefault used for cbrid from returning null.
                        foreach (var ff in Databr.Where(x => x.IsSelected && x.DetData.Any(d => d.IsSelected)))
                        {


                            pb.UpdateProgress(k);
                            // The client copy here does not set clientfamilleid, unlike the copy
                            // in Confirmerclient.
                            if (context.clients.Where(x => x.clientid == ff.clientid).FirstOrDefault() == null)
                            {
                                var cll = nouvcontext.clients.Where(x => x.clientid == ff.clientid).FirstOrDefault();
                                if (cll != null)
                                {
                                    context.clients.Add(new client
                                    {
                                        clientid = cll.clientid,
                                        clientcode = cll.clientcode,
                                        nom = cll.nom,
                                        mf = cll.mf,
                                        rc = cll.rc,
                                        tel = cll.tel,
                                        adressefacturation = cll.adressefacturation,
                                        adresselivraison = cll.adresselivraison,
                                        fax = cll.fax,
                                        modepieceid = cll.modepieceid,
                                        tarifid = cll.tarifid,
                                    });
                                    context.SaveChanges();
                                }

                            }
                            foreach (var cc in ff.DetData.Where(x => x.IsSelected))
                            {
                                // The return header keeps the source ticket id as cbrid.
                                // Consulterbr leaves out any source ticket whose id already
                                // appears in the target's cbrs, so an imported return disappears
                                // from Databr after the refresh.
                                context.cbrs.Add(new cbr
                                {
                                    cbrid = cc.id,
                                    clientid = cc.clientid,
                                    cbrnumero = cc.numero,
                                    cbrdate = cc.date,
                                    totalbrutht = cc.totalht,
                                    siteid = mydbinit.mysite.siteid
                                });
                                context.SaveChanges();

                                // Only lines marked retour, belonging to this ticket and to the
                                // current site, are copied. Any sale lines on the same ticket are
                                // left out.
                                foreach (var dd in nouvcontext.detctickets.Where(x => x.retour && x.cticketid == cc.id && x.siteid == mydbinit.mysite.siteid).ToList())
                                {
                                    // Missing products are copied with their field values, but
                                    // their famille and sousfamille are not checked or copied in
                                    // this path.
                                    if (context.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault() == null)
                                    {
                                        var produitorigine = nouvcontext.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                        if (produitorigine != null)
                                        {

                                            context.produits.Add(new produit
                                            {
                                                produitid = produitorigine.produitid,
                                                produitcode = produitorigine.produitcode,
                                                produitlibelle = produitorigine.produitlibelle,
                                                produitlibellecourt = produitorigine.produitlibellecourt,
                                                typeproduitid = produitorigine.typeproduitid,
                                                familleid = produitorigine.familleid,
                                                sousfamilleid = produitorigine.sousfamilleid,
                                                reference = produitorigine.reference,
                                                uniteid = produitorigine.uniteid,
                                                ht_achat = produitorigine.ht_achat,
                                                ttc_achat = produitorigine.ttc_achat,
                                                ht_vente = produitorigine.ht_vente,
                                                ht_vente2 = produitorigine.ht_vente2,
                                                ttc_vente = produitorigine.ttc_vente,
                                                ttc_vente2 = produitorigine.ttc_vente2,
                                                fodecachat = produitorigine.fodecachat,
                                                dcachat = produitorigine.dcachat,
                                                fodecvente = produitorigine.fodecvente,
                                                dcvente = produitorigine.dcvente,
                                                tvaachat = produitorigine.tvaachat,
                                                tvavente = produitorigine.tvavente,
                                                taxefamilleid = produitorigine.taxefamilleid,
                                                barcode2 = produitorigine.barcode2,
                                            });
                                            context.SaveChanges();
                                        }

                                    }

                                    // The siteid and date come from the source line. The filter
                                    // above already limits siteid to the current site, which the
                                    // read-back at the credit-note step relies on.
                                    context.detcbrs.Add(new detcbr
                                    {
                                        cbrid = cc.id,
                                        siteid = dd.siteid,
                                        produitid = dd.produitid,
                                        description = dd.description,
                                        ht = dd.ht,
                                        ttc = dd.ttc,
                                        qte = dd.qte,
                                        remise = dd.remise,
                                        taxe1 = dd.taxe1,
                                        vtaxe1 = dd.vtaxe1,
                                        taxe2 = dd.taxe2,
                                        vtaxe2 = dd.vtaxe2,
                                        tva = dd.tva,
                                        vtva = dd.vtva,
                                        date = dd.date,
                                        taxefamilleid = dd.taxefamilleid,
                                        totalht = dd.totalht,
                                        totalhtnet = dd.totalhtnet,
                                        totalttc = dd.totalttc,
                                        totalttcnet = dd.totalttcnet,
                                    });
                                }
                                context.SaveChanges();


                            }
                            // Credit note numbers use their own sequence on cavoirs, for the
                            // year of the credit note's date.
                            var numfacture = cavoir.Getnumber(context.cavoirs.AsNoTracking(), ff.date.Year, 0);
                            // Same first-selected-ticket rule as the invoices. Rows with no
                            // selected child are skipped by the loop above.
                            var premierretourid = ff.DetData.Where(x => x.IsSelected).FirstOrDefault().id;
                            // The entry's Entity receives the generated cavoirid on the next
                            // SaveChanges, and every detcavoir below is linked to that id.
                            var facture = context.cavoirs.Add(new cavoir()
                            {
                                cbrid = premierretourid,
                                clientid = ff.clientid,
                                cavoirnumero = numfacture,
                                cavoirdate = ff.date,
                                siteid = mydbinit.mysite.siteid,
                                droittimbre = mydbinit.mysociete.droittimbre
                            });
                            context.SaveChanges();

                            foreach (var cc in ff.DetData.Where(x => x.IsSelected))
                            {
                                // Reads back the saved return lines for this ticket and the
                                // current site, so each credit-note line can reference its
                                // generated detcbrid.
                                foreach (var bb in context.detcbrs.Where(x => x.cbrid == cc.id && x.siteid == mydbinit.mysite.siteid).ToList())
                                {
                                    context.detcavoirs.Add(new detcavoir()
                                    {
                                        detcbrid = bb.detcbrid,
                                        cavoirid = facture.Entity.cavoirid,
                                        siteid = bb.siteid,
                                        produitid = bb.produitid,
                                        description = bb.description,
                                        ht = bb.ht,
                                        ttc = bb.ttc,
                                        qte = bb.qte,
                                        remise = bb.remise,
                                        taxe1 = bb.taxe1,
                                        vtaxe1 = bb.vtaxe1,
                                        taxe2 = bb.taxe2,
                                        vtaxe2 = bb.vtaxe2,
                                        tva = bb.tva,
                                        vtva = bb.vtva,
                                        taxefamilleid = bb.taxefamilleid,
                                        totalht = bb.totalht,
                                        totalhtnet = bb.totalhtnet,
                                        totalttc = bb.totalttc,
                                        totalttcnet = bb.totalttcnet
                                    });
                                }
                                context.SaveChanges();
                            }
                            k++;
                        }
                        // After the commit, a message is always shown and Consulter rebuilds Data
                        // and Databr, whatever the value of Cfactureid.
                        context.Database.CommitTransaction();

                        DXMessageBox.Show("Information", "Import avoir Terminé avec sussés");
                        Consulter(null);
                    }
                    catch (Exception exp)
                    {
                        // A failure undoes every return, product, client and credit note written
                        // in this run, and the finally block below closes the progress dialog.
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(exp.Message);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (pb != null)
                {
                    pb.Close();
                }
            }
        }
        /// <summary>
        /// Closes the screen in one of two ways. Opened with a parent window, it closes that
        /// window. Opened as a menu tab, it removes the importticketView entry from the default
        /// menu and disposes the shared source context. Errors are swallowed.
        /// </summary>
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                if (_windowparent != null)
                {
                    _windowparent.Close();
                }
                else
                {
                    DevAVDbViewModel.DefaultMenu.RemoveByid("importticketView");
                    mycontext.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Imports walk-in sales. Each checked day row becomes invoice lines aggregated per
        /// product, added to the invoice Cfactureid when it is above zero, or else to a new invoice
        /// created for each row.
        /// </summary>
        public void Confirmerpassager(object args)
        {
            try
            {
                if (Data == null || !Data.Any())
                    return;
                if (!Data.Where(x => x.IsSelected).Any())
                {
                    return;
                }
                // As in the client path, Cfactureid decides which question is asked. Here it also
                // decides below whether the lines go to an existing invoice.
                if (Cfactureid > 0)
                {

                    if (DXMessageBox.Show("Confirmation", "Voulez vous confirmer ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        return;
                    }

                }
                else
                {
                    if (DXMessageBox.Show("Confirmation", "Voulez vous générer des factures ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        return;
                    }
                }
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, Data.Count() * 100, false);
                pb.Show();

                var k = 0;

                // The source context reads lines and products, while the using context receives
                // all writes inside one transaction.
                departmentContext nouvcontext = new departmentContext(true);
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        // There is no check for a checked child here. A row whose children are all
                        // unchecked yields no lines, yet when Cfactureid is 0 it still gets a new
                        // invoice header with no lines.
                        foreach (var ff in Data.Where(x => x.IsSelected && x.totalttc > 0))
                        {
                            pb.UpdateProgress(k);
                            // The client is copied without clientfamilleid, as in the return
                            // import.
                            var clii = context.clients.Where(x => x.clientid == ff.clientid).FirstOrDefault();
                            if (clii == null)
                            {
                                var cll = nouvcontext.clients.Where(x => x.clientid == ff.clientid).FirstOrDefault();
                                if (cll != null)
                                {
                                    context.clients.Add(new client
                                    {
                                        clientid = cll.clientid,
                                        clientcode = cll.clientcode,
                                        nom = cll.nom,
                                        mf = cll.mf,
                                        rc = cll.rc,
                                        tel = cll.tel,
                                        adressefacturation = cll.adressefacturation,
                                        adresselivraison = cll.adresselivraison,
                                        fax = cll.fax,
                                        modepieceid = cll.modepieceid,
                                        tarifid = cll.tarifid
                                    });
                                    context.SaveChanges();
                                }

                            }
                            // This is a deferred projection over the checked children, used only
                            // inside the Contains of the next query, so only checked tickets
                            // contribute lines.
                            var lsctickets = ff.DetData.Where(x => x.IsSelected).Select(x => x.id);
                            // Source lines of the checked tickets at Mysiteid and on the row's day
                            // are grouped by product into unsaved detcfacture objects. For
                            // example, lines of one product with totalhtnet 30 and qte 2, and 50
                            // and qte 3, give qte 5, totalht 80 and ht 80/5 = 16. The tax rates
                            // come from the product's current sale rates on the first line, not
                            // from the ticket lines' own tax values.
                            var detctikdestocks = nouvcontext.detctickets.Where(x => x.cticket.cticketdate.Date == ff.date.Date && x.siteid == Mysiteid && (lsctickets.Contains(x.cticketid)))
                        .GroupBy(v => new { v.produitid })
                        .Select(x => new detcfacture()
                        {
                            produitid = x.Key.produitid,
                            ht = x.Sum(j => j.totalhtnet) / x.Sum(j => j.qte),
                            totalht = x.Sum(j => j.totalhtnet),
                            totalhtnet = x.Sum(j => j.totalhtnet),
                            date = x.FirstOrDefault().cticket.cticketdate.Date,
                            qte = x.Sum(j => j.qte),
                            taxe1 = x.FirstOrDefault().produit.dcvente,
                            taxe2 = x.FirstOrDefault().produit.fodecvente,
                            tva = x.FirstOrDefault().produit.tvavente,
                            taxefamilleid = x.FirstOrDefault().produit.taxefamilleid,
                            siteid = mydbinit.mysite.siteid
                        }).ToList();
                            // Any product in the aggregate that is missing from the target is
                            // copied, its famille and sousfamille first, in the same way
                            // Confirmerclient does it.
                            foreach (var dd in detctikdestocks)
                            {
                                if (context.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault() == null)
                                {
                                    var produitorigine = nouvcontext.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                    if (produitorigine != null)
                                    {
                                        if (context.familles.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault() == null)
                                        {
                                            var fambg = nouvcontext.familles.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault();
                                            if (fambg != null)
                                            {
                                                context.familles.Add(fambg);
                                            }
                                        }
                                        if (context.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault() == null)
                                        {
                                            var famsbg = nouvcontext.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault();
                                            if (famsbg != null)
                                            {
                                                context.sousfamilles.Add(famsbg);
                                            }
                                        }
                                        context.produits.Add(new produit
                                        {
                                            produitid = produitorigine.produitid,
                                            produitcode = produitorigine.produitcode,
                                            produitlibelle = produitorigine.produitlibelle,
                                            produitlibellecourt = produitorigine.produitlibellecourt,
                                            typeproduitid = produitorigine.typeproduitid,
                                            familleid = produitorigine.familleid,
                                            sousfamilleid = produitorigine.sousfamilleid,
                                            reference = produitorigine.reference,
                                            uniteid = produitorigine.uniteid,
                                            ht_achat = produitorigine.ht_achat,
                                            ttc_achat = produitorigine.ttc_achat,
                                            ht_vente = produitorigine.ht_vente,
                                            ht_vente2 = produitorigine.ht_vente2,
                                            ttc_vente = produitorigine.ttc_vente,
                                            ttc_vente2 = produitorigine.ttc_vente2,
                                            fodecachat = produitorigine.fodecachat,
                                            dcachat = produitorigine.dcachat,
                                            fodecvente = produitorigine.fodecvente,
                                            dcvente = produitorigine.dcvente,
                                            tvaachat = produitorigine.tvaachat,
                                            tvavente = produitorigine.tvavente,
                                            taxefamilleid = produitorigine.taxefamilleid,
                                            barcode2 = produitorigine.barcode2,
                                        });
                                        context.SaveChanges();
                                    }

                                }
                            }
                            // Flushes any pending rows before the invoice is looked up or created.
                            context.SaveChanges();
                            cfacture facture = null;
                            if (Cfactureid > 0)
                            {
                                // The existing invoice is loaded without tracking, only for its
                                // id, site and date. If no invoice has that id, facture stays
                                // null, the first line below throws, and the whole run is rolled
                                // back.
                                facture = context.cfactures.AsNoTracking().Where(x => x.cfactureid == Cfactureid).FirstOrDefault();
                            }
                            else
                            {
                                // A new invoice is numbered by cfacture.Getnumber for the year of
                                // the row's date. Unlike the client path, no cticketid is set on
                                // it.
                                var numfacture = cfacture.Getnumber(context.cfactures.AsNoTracking(), ff.date.Year, 0);
                                var facturee = context.cfactures.Add(new cfacture()
                                {
                                    clientid = ff.clientid,
                                    cfacturenumero = numfacture,
                                    cfacturedate = ff.date,
                                    siteid = mydbinit.mysite.siteid,
                                    droittimbre = mydbinit.mysociete.droittimbre
                                });
                                context.SaveChanges();
                                facture = facturee.Entity;

                            }
                            foreach (var item in detctikdestocks)
                            {
                                // TTC is built in two stages: taxe1 and taxe2 are applied to the
                                // net HT, then TVA is applied on top of that. For example,
                                // totalhtnet 100 with taxe1 1, taxe2 1 and tva 19 gives 100 × 1.02
                                // × 1.19 = 121.38.
                                decimal netl = item.totalhtnet * (1 + (item.taxe1 + item.taxe2) / 100) * (1 + (item.tva) / 100);
                                // The unit TTC is the line TTC divided by the summed quantity; for
                                // example, 121.38 over qte 2 gives 60.69.
                                decimal ttk = netl / item.qte;

                                // Each tax amount is recomputed from the aggregated net HT: vtaxe1
                                // = 100 × 1/100 = 1, vtaxe2 = 1, and vtva is charged on the base
                                // including both taxes, 102 × 0.19 = 19.38. So 100 + 1 + 1 + 19.38
                                // gives back the 121.38 total. The discount is always 0, and the
                                // line takes the invoice's date and site.
                                context.detcfactures.Add(new detcfacture()
                                {
                                    cfactureid = facture.cfactureid,
                                    siteid = facture.siteid,
                                    produitid = item.produitid,
                                    ht = item.ht,
                                    ttc = ttk,
                                    qte = item.qte,
                                    remise = 0,
                                    taxe1 = item.taxe1,
                                    vtaxe1 = item.totalhtnet * item.taxe1 / 100,
                                    taxe2 = item.taxe2,
                                    vtaxe2 = item.totalhtnet * item.taxe2 / 100,
                                    tva = item.tva,
                                    vtva = item.totalhtnet * (1 + (item.taxe1 + item.taxe2) / 100) * (item.tva / 100),
                                    taxefamilleid = item.taxefamilleid,
                                    totalht = item.totalht,
                                    totalhtnet = item.totalhtnet,
                                    totalttc = netl,
                                    totalttcnet = netl,
                                    date = facture.cfacturedate,
                                });
                                // Each invoice line is saved on its own, inside the open
                                // transaction.
                                context.SaveChanges();
                            }

                            k++;
                        }
                        // After the commit, the same close-or-refresh rule as in the client path
                        // applies. On refresh, consulterpassager skips any day for which the
                        // target already holds a walk-in invoice with a positive totalttc.
                        context.Database.CommitTransaction();
                        if (Cfactureid > 0 && _windowparent != null)
                        {
                            _windowparent.Close();
                        }
                        else
                        {
                            DXMessageBox.Show("Information", "Import Terminé avec sussés");
                            Consulter(null);
                        }
                    }
                    catch (Exception exp)
                    {
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(exp.Message);
                    }
                }

            }
            catch (Exception)
            {
            }
            finally
            {
                if (pb != null)
                {
                    pb.Close();
                }
            }
        }

        /// <summary>
        /// Copies every supplier, client and product present in the context built with true but
        /// missing, by id, from the parameterless context. The three tables are written in that
        /// order within one transaction, and a failure rolls all of them back and shows the
        /// message.
        /// </summary>
        public void verifartcltfrs()
        {
            try
            {

                departmentContext nouvcontext = new departmentContext();
                var _frss = nouvcontext.fournisseurs.AsNoTracking();
                var _prods = nouvcontext.produits.AsNoTracking();
                var _clts = nouvcontext.clients.AsNoTracking();

                departmentContext nouvcontext2 = new departmentContext(true);
                var _frss2 = nouvcontext2.fournisseurs.AsNoTracking();
                var _prods2 = nouvcontext2.produits.AsNoTracking();
                var _clts2 = nouvcontext2.clients.AsNoTracking();
                // The ids already in the target are fetched into memory first, then sent as a list
                // in a NOT-Contains filter, so the queries for missing rows run against the
                // source.
                var fra_l = _frss.Select(x => x.fournisseurid).ToList();
                var _frssm = _frss2.Where(x => !fra_l.Contains(x.fournisseurid));
                var prd_l = _prods.Select(x => x.produitid).ToList();
                var _prodsm = _prods2.Where(x => !prd_l.Contains(x.produitid));
                var clt_l = _clts.Select(x => x.clientid).ToList();
                var _cltsm = _clts2.Where(x => !clt_l.Contains(x.clientid));
                using (var context = new departmentContext())
                {

                    try
                    {
                        context.Database.BeginTransaction();
                        // Any() runs the query once and the foreach runs it again. The untracked
                        // source entities are then added to the target as new rows carrying their
                        // original ids.
                        if (_frssm != null && _frssm.Any())
                        {
                            foreach (var item in _frssm)
                            {
                                context.fournisseurs.Add(item);
                            }
                            context.SaveChanges();
                        }
                        if (_cltsm != null && _cltsm.Any())
                        {
                            foreach (var item in _cltsm)
                            {
                                context.clients.Add(item);
                            }
                            context.SaveChanges();
                        }
                        if (_prodsm != null && _prodsm.Any())
                        {
                            foreach (var item in _prodsm)
                            {
                                context.produits.Add(item);
                            }
                            context.SaveChanges();
                        }
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {

                // Catches failures raised outside the transaction, such as errors while building
                // the contexts or queries, and shows their message.
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Builds one parent row per day for the walk-in client and lists that day's tickets as its
        /// children. It then refreshes the returns grid.
        /// </summary>
        private void consulterpassager()
        {
            try
            {
                DateTime? datedepart = datedebut;
                if (datedebut.HasValue)
                {
                    datedepart = datedebut.Value.Date;
                }
                DateTime? datefn = datefin;
                if (datefin.HasValue)
                {
                    datefn = datefin.Value.Date;
                }
                // Both ends are required in this mode, since the day loop needs a start and an
                // end. Only the date part of each end is kept.
                if (!datedepart.HasValue || !datefn.HasValue)
                {
                    DXMessageBox.Show("verifeir date debut et date fin");
                    return;
                }
                // The walk-in client is the first source client flagged isventecomptoir. Without
                // one, the grid is left as it was and a message is shown.
                var clt = mycontext.clients.AsNoTracking().Where(x => x.isventecomptoir).FirstOrDefault();
                if (clt == null)
                {
                    DXMessageBox.Show("Client Passager non existant");
                    return;
                }
                List<cticket> lsctickets = new List<cticket>();
                departmentContext context = new departmentContext();
                List<ParentTestData> pTestData = new List<ParentTestData>();
                // Walks the range one day at a time, both ends included, so a three-day range
                // makes three passes, each adding at most one parent row.
                while (datedepart <= datefn)
                {

                    // A day is skipped when the target already has an invoice for the walk-in
                    // client on that date with a positive totalttc, so days that are already
                    // invoiced do not show up again.
                    var facture = context.cfactures.AsNoTracking().Where(x => x.clientid == clt.clientid && x.cfacturedate.Date == datedepart.Value.Date && x.totalttc > 0).FirstOrDefault();
                    if (facture != null)
                    {
                        datedepart = datedepart.Value.AddDays(1);
                        continue;
                    }

                    // The day's tickets are those with a positive total that are not returns,
                    // belonging to the walk-in client or to any client in family 100. They are
                    // kept in lsctickets so the child rows can be built after the loop.
                    var lsjour = cticket.GetblInfo(mycontext.ctickets.AsNoTracking().Where(x => x.totalttc > 0 && x.retour == false && x.cticketdate.Date == datedepart.Value.Date && (x.clientid == clt.clientid || x.client.clientfamilleid == 100))).ToList();
                    lsctickets.AddRange(lsjour);
                    List<long> lsctickets1 = lsjour.Select(x => x.cticketid).ToList();
                    // The lines of those tickets at Mysiteid are loaded, then grouped by ticket
                    // date, which gives a single row for the day, or none when no line matches the
                    // site. Net HT is summed into both totalht and totalhtnet, and the row carries
                    // id 0 with the walk-in client's name and code.
                    var detctikdestocks = detcticket.GetProduitInfo(mycontext.detctickets.AsNoTracking().Where(x => (lsctickets1.Contains(x.cticketid)) && x.siteid == Mysiteid))
                        .ToList()
                        .GroupBy(v => new { v.cticket.cticketdate.Date })
                        .Select(x => new ParentTestData()
                        {
                            id = 0,
                            raison = clt.nom,
                            clientid = clt.clientid,
                            clientcode = clt.clientcode,
                            totalht = x.Sum(j => j.totalhtnet),
                            totalhtnet = x.Sum(j => j.totalhtnet),
                            date = x.FirstOrDefault().cticket.cticketdate,
                            totaldc = x.Sum(j => j.vtaxe1),
                            totalfodec = x.Sum(j => j.vtaxe2),
                            totaltva = x.Sum(j => j.vtva),
                            totalttc = x.Sum(j => j.totalttcnet)
                        }).ToList();
                    datedepart = datedepart.Value.AddDays(1);
                    pTestData.AddRange(detctikdestocks);
                }
                foreach (var item in pTestData)
                {
                    // Children are matched to their parent by calendar date, so every ticket
                    // gathered for that day becomes a child, even one whose lines were all at
                    // another site.
                    var aa = lsctickets.Where(x => x.cticketdate.Date == item.date.Date).Select(x => new TestData()
                    {
                        id = x.cticketid,
                        raison = x.client.nom,
                        clientid = x.clientid,
                        numero = x.cticketnumero,
                        totalht = x.totalbrutht,
                        remise = x.remise,
                        totalhtnet = x.totalnetht,
                        date = x.cticketdate,
                        totaltva = x.totaltva,
                        totalttc = x.totalttc
                    });
                    item.DetData = new ObservableCollection<TestData>(aa);
                }
                // Data is replaced as a whole, which is why the notification is raised explicitly.
                Data = new ObservableCollection<ParentTestData>(pTestData);
                RaisePropertyChanged(nameof(Data));
                if (Data != null && Data.Any())
                {
                    // Totals are taken over the parent rows, the net HT total and the TTC total,
                    // and reset to zero when the grid is empty.
                    Mytotligne = mycalcul.Count(Data);
                    Mytotht = Data.Sum(x => x.totalhtnet);
                    Mytotttc = Data.Sum(x => x.totalttc);
                }
                else
                {
                    Mytotligne = 0;
                    Mytotht = 0;
                    Mytotttc = 0;
                }
                RaisePropertyChanged(nameof(Mytotligne));
                RaisePropertyChanged(nameof(Mytotht));
                RaisePropertyChanged(nameof(Mytotttc));
                // Returns are refreshed after every sales consult, so both grids always reflect
                // the same dates and client filter.
                Consulterbr(null);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Runs the consult that matches Mymodeid: 0 for walk-in days, any other value for account
        /// clients. Exceptions are swallowed here, though both consults already show their own
        /// errors.
        /// </summary>
        [Command]
        public void Consulter(object args)
        {
            try
            {
                if (Mymodeid == 0)
                {
                    consulterpassager();
                }
                else
                {
                    Consulterclient();
                }
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Lists account-client tickets that have not been imported yet, one parent row per client
        /// with its tickets as children. A null date leaves that side of the range open, since this
        /// method does not require both dates.
        /// </summary>
        private void Consulterclient()
        {
            try
            {
                DateTime? datedepart = datedebut;
                if (datedebut.HasValue)
                {
                    datedepart = datedebut.Value.Date;
                }
                DateTime? datefn = datefin;
                if (datefin.HasValue)
                {
                    datefn = datefin.Value.Date;
                }
                // Account clients are those with a family id above 100. Only id, name and code are
                // projected, for the in-memory join below.
                var clts = mycontext.clients.AsNoTracking().Where(x => x.clientfamilleid > 100).Select(x => new client() { clientid = x.clientid, nom = x.nom, clientcode = x.clientcode }).ToList();
                var isclient = false;
                if (SelectedClient != null)
                {
                    isclient = true;
                }


                departmentContext context = new departmentContext();
                // Every ticket id already in the target is loaded into memory and then used as a
                // NOT-Contains filter. This exclusion is what hides tickets that Confirmerclient
                // has already copied.
                List<long> lsctickets2 = context.ctickets.AsNoTracking().Select(x => x.cticketid).ToList();
                // The source tickets kept are those not yet imported, with a positive total, not a
                // return, belonging to an account client, within the dates, and for Myclientid
                // when a client is selected. The query stays deferred.
                var lsctickets11 = mycontext.ctickets.AsNoTracking().Where(x => true
                && !lsctickets2.Contains(x.cticketid)
                && x.totalttc > 0
                && x.retour == false
                && x.client.clientfamilleid > 100
                && (datedepart.HasValue ? x.cticketdate.Date >= datedepart : true)
                  && (datefn.HasValue ? x.cticketdate.Date <= datefn : true)
                    && (isclient ? x.clientid == Myclientid : true));
                var lsctickets = lsctickets11.Select(x => x.cticketid).ToList();

                Data = new ObservableCollection<ParentTestData>();
                // Source lines are summed per ticket, so each ParentTestData here carries a ticket
                // id and its HT, net HT, taxe1, taxe2, TVA and TTC totals.
                var detctikdestocks = mycontext.detctickets.AsNoTracking().Where(x => lsctickets.Contains(x.cticketid))
                      .GroupBy(v => new { v.cticketid })
                      .Select(x => new ParentTestData()
                      {
                          id = x.Key.cticketid,
                          totalht = x.Sum(j => j.totalht),
                          totalhtnet = x.Sum(j => j.totalhtnet),
                          date = x.FirstOrDefault().cticket.cticketdate,
                          totaldc = x.Sum(j => j.vtaxe1),
                          totalfodec = x.Sum(j => j.vtaxe2),
                          totaltva = x.Sum(j => j.vtva),
                          totalttc = x.Sum(j => j.totalttcnet)
                      });
                // The Myvalmin threshold is applied to each ticket's TTC, not to each client. The
                // remaining tickets are joined in memory with the ticket query and with the client
                // list, and remise is derived as totalht minus totalhtnet, for example 120 − 100 =
                // 20. The result is not materialized, so each enumeration below runs the ticket
                // query again.
                var last = detctikdestocks.Where(x => x.totalttc >= Myvalmin).ToList()
                    .Join(lsctickets11, l1 => l1.id,
                       l2 => l2.cticketid, (l1, l2) => new { l1, l2 })
                        .Join(clts, h => h.l2.clientid, l3 => l3.clientid, (a, l3) => new ParentTestData
                        {
                            id = a.l1.id,
                            totalht = a.l1.totalht,
                            totalhtnet = a.l1.totalhtnet,
                            remise = a.l1.totalht - a.l1.totalhtnet,
                            totaltva = a.l1.totaltva,
                            totalfodec=a.l1.totalfodec,
                            totaldc = a.l1.totaldc,
                            totalttc = a.l1.totalttc,
                            date = a.l2.cticketdate,
                            raison = l3.nom,
                            clientid = l3.clientid,
                            clientcode = l3.clientcode,
                            numero = a.l2.cticketnumero
                        });
                // Tickets are grouped per client into parent rows whose amounts are sums over the
                // client's tickets. The date shown is the first ticket's date.
                var groupes = last.GroupBy(v => new { v.clientid }).
                    Select(x => new ParentTestData()
                    {
                        clientid = x.Key.clientid,
                        raison = x.FirstOrDefault().raison,
                        clientcode = x.FirstOrDefault().clientcode,
                        totalht = x.Sum(j => j.totalht),
                        remise = x.Sum(j => j.remise),
                        totalhtnet = x.Sum(j => j.totalhtnet),
                        date = x.FirstOrDefault().date,     
                        totaldc=x.Sum(j => j.totaldc),
                        totalfodec=x.Sum(j => j.totalfodec),
                        totaltva=x.Sum(j => j.totaltva),
                        totalttc = x.Sum(j => j.totalttc)
                    });

                foreach (var c in groupes)
                {
                    // Each ticket of the client becomes a child row whose id is the source ticket
                    // id. Confirmerclient later uses that id as the new cticketid.
                    var aa = last.Where(x => x.clientid == c.clientid).Select(x => new TestData()
                    {
                        id = x.id,
                        clientid = x.clientid,
                        raison = x.raison,
                        clientcode = x.clientcode,
                        numero = x.numero,
                        totalht = x.totalht,
                        remise = x.remise,
                        totalhtnet = x.totalhtnet,
                        date = x.date,
                        totaldc=x.totaldc,
                        totalfodec=x.totalfodec,
                        totaltva=x.totaltva,
                        totalttc = x.totalttc
                    });
                    c.DetData = new ObservableCollection<TestData>(aa);
                    Data.Add(c);
                }

                RaisePropertyChanged(nameof(Data));
                if (Data != null && Data.Any())
                {
                    // Grid totals are computed the same way as in the walk-in consult: net HT and
                    // TTC summed over the parent rows, or zero when there are none.
                    Mytotligne = mycalcul.Count(Data);
                    Mytotht = Data.Sum(x => x.totalhtnet);
                    Mytotttc = Data.Sum(x => x.totalttc);
                }
                else
                {
                    Mytotligne = 0;
                    Mytotht = 0;
                    Mytotttc = 0;
                }
                RaisePropertyChanged(nameof(Mytotligne));
                RaisePropertyChanged(nameof(Mytotht));
                RaisePropertyChanged(nameof(Mytotttc));
                Consulterbr(null);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Lists return lines that have not been imported yet, one parent row per client with one
        /// child per ticket, into Databr.
        /// </summary>
        public void Consulterbr(object args)
        {
            try
            {
                DateTime? datedepart = datedebut;
                if (datedebut.HasValue)
                {
                    datedepart = datedebut.Value.Date;
                }
                DateTime? datefn = datefin;
                if (datefin.HasValue)
                {
                    datefn = datefin.Value.Date;
                }
                // All source clients are projected here, with no family filter, so returns from
                // walk-in and account clients alike can be listed.
                var clts = mycontext.clients.AsNoTracking().Select(x => new client() { clientid = x.clientid, nom = x.nom, clientcode = x.clientcode }).ToList();
                var isclient = false;
                if (SelectedClient != null)
                {
                    isclient = true;
                }


                departmentContext context = new departmentContext();
                // Ids already used as cbrid in the target mark tickets whose returns have been
                // imported; they are excluded both from the tickets and from the lines below.
                List<long> lsctickets2 = context.cbrs.AsNoTracking().Select(x => x.cbrid).Distinct().ToList();
                // This ticket query has no retour or total filter; it only supplies the number,
                // date and client for joining. The retour condition is applied on the lines.
                var lsctickets11 = mycontext.ctickets.AsNoTracking().Where(x => true
                && !lsctickets2.Contains(x.cticketid)
                && (datedepart.HasValue ? x.cticketdate.Date >= datedepart : true)
                  && (datefn.HasValue ? x.cticketdate.Date <= datefn : true)
                    && (isclient ? x.clientid == Myclientid : true));

                // Lines are kept when they are flagged retour, not yet imported, at the current
                // site (mydbinit.mysite.siteid here rather than Mysiteid), and dated within the
                // range by the line's own date. They are summed per ticket.
                var detctikdestocks = mycontext.detctickets.AsNoTracking().Where(x => x.retour && !lsctickets2.Contains(x.cticketid) && x.siteid == mydbinit.mysite.siteid && (datedepart.HasValue ? x.date.Date >= datedepart : true)
                  && (datefn.HasValue ? x.date.Date <= datefn : true))
                      .GroupBy(v => new { v.cticketid })
                      .Select(x => new ParentTestData()
                      {
                          id = x.Key.cticketid,
                          totalht = x.Sum(j => j.totalht),
                          totalhtnet = x.Sum(j => j.totalhtnet),
                          date = x.FirstOrDefault().cticket.cticketdate,
                          totaldc = x.Sum(j => j.vtaxe1),
                          totalfodec = x.Sum(j => j.vtaxe2),
                          totaltva = x.Sum(j => j.vtva),
                          totalttc = x.Sum(j => j.totalttcnet)
                      });
                // The client filter is applied again on the client list, so the join below keeps
                // only that client's returns when one is selected.
                var clts2 = clts.Where(x => (isclient ? x.clientid == Myclientid : true));
                // The line totals are joined with the tickets and the clients, and remise is
                // derived as totalht minus totalhtnet, just as in Consulterclient.
                var last = detctikdestocks.Join(lsctickets11, l1 => l1.id,
                       l2 => l2.cticketid, (l1, l2) => new { l1, l2 })
                        .Join(clts2, h => h.l2.clientid, l3 => l3.clientid, (a, l3) => new ParentTestData
                        {
                            id = a.l1.id,
                            totalht = a.l1.totalht,
                            totalhtnet = a.l1.totalhtnet,
                            remise = a.l1.totalht - a.l1.totalhtnet,
                            totaltva = a.l1.totaltva,
                            totalfodec=a.l1.totalfodec,
                            totaldc = a.l1.totaldc,
                            totalttc = a.l1.totalttc,
                            date = a.l2.cticketdate,
                            raison = l3.nom,
                            clientid = l3.clientid,
                            clientcode = l3.clientcode,
                            numero = a.l2.cticketnumero
                        });
                var groupes = last.GroupBy(v => new { v.clientid }).
                    Select(x => new ParentTestData()
                    {
                        clientid = x.Key.clientid,
                        raison = x.FirstOrDefault().raison,
                        clientcode = x.FirstOrDefault().clientcode,
                        totalht = x.Sum(j => j.totalht),
                        remise = x.Sum(j => j.remise),
                        totalhtnet = x.Sum(j => j.totalhtnet),
                        date = x.FirstOrDefault().date,
                        totaldc = x.Sum(j => j.totaldc),
                        totalfodec = x.Sum(j => j.totalfodec),
                        totaltva = x.Sum(j => j.totaltva),
                        totalttc = x.Sum(j => j.totalttc)
                    });

                Databr = new ObservableCollection<ParentTestData>();
                // ToList runs the grouping once; the children of each client are then taken from
                // last, which is enumerated again for every client.
                foreach (var c in groupes.ToList())
                {
                    var aa = last.Where(x => x.clientid == c.clientid).Select(x => new TestData()
                    {
                        id = x.id,
                        clientid = x.clientid,
                        raison = x.raison,
                        clientcode = x.clientcode,
                        numero = x.numero,
                        totalht = x.totalht,
                        remise = x.remise,
                        totalhtnet = x.totalhtnet,
                        date = x.date,
                        totaldc = x.totaldc,
                        totalfodec = x.totalfodec,
                        totaltva = x.totaltva,
                        totalttc = x.totalttc
                    });
                    c.DetData = new ObservableCollection<TestData>(aa);
                    Databr.Add(c);

                }

                RaisePropertyChanged(nameof(Databr));
                if (Databr != null && Databr.Any())
                {
                    // The return totals feed the br fields only, leaving the sales totals as they
                    // were.
                    Mytotlignebr = mycalcul.Count(Databr);
                    Mytothtbr = Databr.Sum(x => x.totalhtnet);
                    Mytotttcbr = Databr.Sum(x => x.totalttc);
                }
                else
                {
                    Mytotlignebr = 0;
                    Mytothtbr = 0;
                    Mytotttcbr = 0;
                }
                RaisePropertyChanged(nameof(Mytotlignebr));
                RaisePropertyChanged(nameof(Mytothtbr));
                RaisePropertyChanged(nameof(Mytotttcbr));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// A new collection is built from the source clients on every read, and null is returned
        /// when that fails.
        /// </summary>
        public ObservableCollection<client> LookUpclients { get
            { try
                {
                    return new ObservableCollection<client>(client.GetclientInfo(mycontext.clients, false));
                }
                catch (Exception)
                {

                }
                return null; 
            } 
            set { _LookUpclients = value;
                RaisePropertyChanged(nameof(LookUpclients)); } 
        }
        /// <summary>
        /// The consult methods replace these collections as a whole and raise the notification
        /// themselves, because the properties have no setter logic.
        /// </summary>
        public ObservableCollection<ParentTestData> Data { get; set; }
        public ObservableCollection<ParentTestData> Databr { get; set; }
        public ObservableCollection<TestData> SelectedItems
        {
            get { return _SelectedItems; }
            set
            {
                _SelectedItems = value;
                RaisePropertyChanged(nameof(SelectedItems));
            }
        }
        public ObservableCollection<TestData> SelectedbrItems
        {
            get { return _SelectedbrItems; }
            set
            {
                _SelectedbrItems = value;
                RaisePropertyChanged(nameof(SelectedbrItems));
            }
        }
        ObservableCollection<TestData> _SelectedItems;
        ObservableCollection<TestData> _SelectedbrItems;
        bool selectAllItems;
        bool selectbrAllItems;
        /// <summary>
        /// Checks or unchecks every parent row in Data; a null Data is treated as empty. Child rows
        /// are not changed here.
        /// </summary>
        public bool SelectAllItems
        {
            get
            {
                return selectAllItems;
            }
            set
            {
                selectAllItems = value;
                RaisePropertyChanged(nameof(SelectAllItems));
                foreach (var e in Data ?? Enumerable.Empty<ParentTestData>())
                    e.IsSelected = value;

            }
        }
        /// <summary>
        /// Does the same for the return rows in Databr.
        /// </summary>
        public bool SelectbrAllItems
        {
            get
            {
                return selectbrAllItems;
            }
            set
            {
                selectbrAllItems = value;
                RaisePropertyChanged(nameof(SelectbrAllItems));
                foreach (var e in Databr ?? Enumerable.Empty<ParentTestData>())
                    e.IsSelected = value;

            }
        }
        /// <summary>
        /// Being static, this single field is shared by every instance of this view model; each
        /// confirm method assigns a new dialog to it and closes it in its finally block.
        /// </summary>
        private static ProgressDialog pb;
        public ObservableCollection<ParentTestData> SelectedfactItems
        {
            get { return _SelectedfactItems; }
            set
            {
                _SelectedfactItems = value;
                RaisePropertyChanged(nameof(SelectedfactItems));
            }
        }
        ObservableCollection<ParentTestData> _SelectedfactItems;




    }
}
