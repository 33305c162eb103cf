/*
 * Builds, for a chosen day or date range, the list of unbilled sales tickets grouped by client,
 * and turns checked groups into invoices, or checked return rows into credit notes, inside one
 * database transaction. Consulter picks the query by Mymodeid: consulterpassager for modes 0 and
 * 1, and Consulterclient for higher modes. Both queries fill Data with one ParentTestData per
 * client, whose DetData holds per-product lines and whose DetDataid holds the ticket ids.
 * Confirmer then routes to Confirmerpassager or Confirmerclient, which write cfacture and
 * detcfacture rows from the checked lines and flag the source tickets as transferred, so later
 * queries drop them. Setcfactureid preloads the view for one client and day and ticks rows with a
 * positive total, while the selection properties and commands keep parent and detail check boxes
 * in step.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.CodeGenerators;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core.Native;
using FastReport;
using FastReport.Preview;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Collections.ObjectModel;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Galvalia.Views
{
    /// <summary>
    /// View model for the daily billing screen. It keeps one lazily created context for read
    /// queries and opens a separate short-lived context for each confirmation, so that writes run
    /// in their own transaction.
    /// </summary>
    public class facturationjournalierViewModel : ViewModelBase
    {
        /// <summary>
        /// Sets both dates to yesterday, the amount bounds from mydbinit (0 and 50000 when the
        /// stored value is not positive), the three filter modes and the site used for new
        /// invoices. Any exception is swallowed, so a failure part way leaves the later fields at
        /// their defaults, for instance Mysiteid at 0.
        /// </summary>
        public facturationjournalierViewModel()
        {
            try
            {
                // Both dates start on the same day: with today being day D, each becomes D minus
                // one day at midnight, so the first query covers only yesterday.
                datefin = (datedebut = System.DateTime.Now.Date.AddDays(-1));
                Myvalmax = mydbinit.maxcfacture > 0 ? mydbinit.maxcfacture : 50000;
                Myvalmin = mydbinit.mincfacture > 0 ? mydbinit.mincfacture : 0;
                // The ids matter elsewhere. Consulter and Confirmer treat 0 and 1 as the counter
                // path and anything above 1 as the client path, and id 0 makes Consulter pass
                // isall=true to consulterpassager.
                ListeModes = new List<typeprod>()
                {
                    new typeprod()
                    {
                        typeprodid=0,
                        libelle="Tous"
                    },
                      new typeprod()
                    {
                        typeprodid=1,
                        libelle="Passager"
                    },
                     new typeprod()
                    {
                        typeprodid=2,
                        libelle="Client"
                    },
                };
                // A config row named site1id overrides the current site. Its paramvalue must parse
                // as an integer; otherwise int.Parse throws, and the catch below leaves Mysiteid
                // unset.
                Mysiteid = mydbinit.Getrowconfig("site1id") != null ? int.Parse( mydbinit.Getrowconfig("site1id").paramvalue) : mydbinit.mysite.siteid;
            }
            catch (Exception )
            {

             
            }
        }

        /// <summary>
        /// Shared context for read queries. It is created on first access and kept for the life of
        /// the view model; the queries use AsNoTracking, so it holds no tracked entities from them.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("ctx");
            }
        }
        #region controle


        private departmentContext _context;
        public long Cfactureid { get; set; }
        /// <summary>
        /// Prepares the screen for one invoice id, client and day. Both dates become dtdebut, the
        /// matching query runs, and each resulting client row with a positive total is checked. A
        /// positive cfactureid changes how the confirmation methods ask and finish, and wpp is the
        /// window they close afterwards.
        /// </summary>
        public void Setcfactureid(long cfactureid,long cltid, DateTime dtdebut, Window wpp=null)
        {
            try
            {
                datedebut = dtdebut;
                datefin = dtdebut;
                this.Cfactureid = cfactureid;
                // The client becomes Myclientid, and the mode is set to 1, only when the client
                // exists and its clientfamilleid is above 100. Otherwise Myclientid keeps whatever
                // value it already had.
                if (cltid > 0)
                {
                    var myfclt = mycontext.clients.AsNoTracking().Where(x => x.clientid == cltid).FirstOrDefault();
                    if (myfclt != null && myfclt.clientfamilleid > 100)
                    {
                        Myclientid = myfclt.clientid;
                        RaisePropertyChanged("Myclientid");
                        Mymodeid = 1;
                        RaisePropertyChanged("Mymodeid");
                    }
                }
                // With a client chosen, Consulterclient runs. Otherwise consulterpassager runs
                // with isall left false.
                if (Myclientid>0)
                {
                    Consulterclient();
                }
                else
                {
                    consulterpassager();
                }
                // Rows with a zero or negative total are left unchecked, which matches the
                // totalttc > 0 filter used when invoices are written.
                foreach (var item in Data.Where(x => x.totalttc > 0))
                {
                    item.IsSelected = true;
                }
                // Set last, so it is stored only when the steps above complete. After a
                // confirmation with a positive Cfactureid, this window is closed instead of the
                // list being refreshed.
                this._windowparent = wpp;
                

            }
            catch (Exception )
            {

             
            }
        }
        /// <summary>
        /// Window closed after a confirmation tied to an existing invoice id. It is null when the
        /// view was not prepared through Setcfactureid with a window.
        /// </summary>
        private Window _windowparent;
        /// <summary>
        /// Choices for Mymodeid, filled in the constructor with ids 0, 1 and 2.
        /// </summary>
        public List<typeprod>? ListeModes { get; set; }
        /// <summary>
        /// Selected mode id. Values 0 and 1 use the counter query and confirmation; any higher
        /// value uses the client query and confirmation.
        /// </summary>
        public int Mymodeid
        {
            get;set;

        }
        #endregion
        #region props
        /// <summary>
        /// Start of the ticket date filter. Null removes this condition, and only the date part is
        /// compared.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        /// <summary>
        /// End of the ticket date filter, compared on the date part as an inclusive upper bound.
        /// Null removes the bound.
        /// </summary>
        public virtual DateTime? datefin { get; set; }
        /// <summary>
        /// Sites picked in the UI, held as objects and cast to Model.site when the queries build
        /// their list of site ids.
        /// </summary>
        List<object> selectedsites;
        public List<object> Selectedsites
        {
            get { return selectedsites; }
            set
            {
                selectedsites = value;
                RaisePropertyChanged("Selectedsites");
            }
        }
        ObservableCollection<Model.site> _sites;
        /// <summary>
        /// All sites, loaded once on first read and cached. A load error makes the getter return
        /// null. The queries compare the number of picked sites with this count to decide whether a
        /// site condition is needed.
        /// </summary>
        public ObservableCollection<Model.site> sites
        {
            get
            {
                try
                {
                    if (_sites == null)
                    {
                        _sites = new ObservableCollection<Model.site>(mycontext.sites.AsNoTracking());
                    }

                    return _sites;
                }
                catch (Exception )
                {
                }
                return null;
            }
            set
            {
                _sites = value;
                RaisePropertyChanged("sites");
            }
        }
        private long? _Myclientid { get; set; }
        /// <summary>
        /// Client the queries are restricted to; null means no client restriction.
        /// </summary>
        public long? Myclientid
        {
            get { return _Myclientid; }
            set
            {
                _Myclientid = value;
                RaisePropertyChanged("Myclientid");
            }
        }
        /// <summary>
        /// Site written on each new invoice and credit note, and used in Confirmerbr to pick which
        /// return lines are copied.
        /// </summary>
        public int Mysiteid { get; set; }
        /// <summary>
        /// Lower bound on a ticket's net total including tax. Tickets below it are dropped while
        /// the per-ticket totals are grouped.
        /// </summary>
        public decimal Myvalmin { get; set; }
        public decimal Myvalmax { get; set; }
        /// <summary>
        /// Totals shown for the current Data: the count from mycalcul.Count, the sum of net amounts
        /// before tax and the sum of totals with tax. They are recomputed at the end of each query.
        /// </summary>
        public decimal Mytotligne { get; set; }
        public decimal Mytotht { get; set; }
        public decimal Mytotttc { get; set; }

        public decimal Mytotlignebr { get; set; }
        public decimal Mytothtbr { get; set; }
        public decimal Mytotttcbr { get; set; }
        #endregion
        #region Methods
        /// <summary>
        /// Progress dialog shared by the three confirmation methods. Each method creates a new one,
        /// and its finally block closes whichever one is current.
        /// </summary>
        static ProgressDialog pb;
        /// <summary>
        /// Command behind the confirm action. Modes 0 and 1 write counter invoices through
        /// Confirmerpassager; any other mode writes client invoices through Confirmerclient.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Confirmer(object args)
        {
            try
            {
                if (this.Mymodeid <= 1)
                {
                    this.Confirmerpassager(null);

                }
                else
                {
                    this.Confirmerclient(null);

                }

            }
            catch (Exception )
            {

             
            }
        }
        /// <summary>
        /// Writes one new invoice per checked client row with a positive total, holding that row's
        /// checked product lines, then flags the row's tickets as transferred. Nothing is written
        /// when Data is empty, nothing is checked or the user answers No. The wording of the
        /// question depends on whether Cfactureid is set.
        /// </summary>
        void Confirmerclient(object args)
        {
            try
            {
                if (this.Data == null || !this.Data.Any())
                {
                    return;
                }
                if (!this.Data.Where(x => x.IsSelected).Any())
                {
                    return;
                }
                if (this.Cfactureid > 0)
                {
                    if (DXMessageBox.Show("Confirmation", "Voulez vous confirmer ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        return;
                    }
                }
                else if (DXMessageBox.Show("Confirmation", "Voulez vous générer des factures ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }

                // The progress range is the full Data count, while mytotal advances only for rows
                // that produce an invoice.
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, Data.Count);
                pb.Show();
                int mytotal = 0;
                // A separate context owns the transaction, so the rollback below undoes every
                // invoice, line and ticket update made in this run and leaves the shared query
                // context untouched.
                using (departmentContext myctx = new departmentContext())
                {

                    try
                    {
                        // The transaction covers each SaveChanges and the raw ticket updates
                        // below, because they all run on this same context.
                        myctx.Database.BeginTransaction();

                        foreach (var item in this.Data.Where(x => x.IsSelected && x.totalttc > 0))
                        {
                            pb.UpdateProgress(mytotal);
                            List<Model.detcticket> myLsdetail = new List<Model.detcticket>();
                            // The invoice number is computed from the invoices already saved,
                            // using the year of the row's date. Each new invoice is saved before
                            // the next number is taken, so later numbers in the same transaction
                            // take account of it.
                            var numefacturebr = cfacture.Getnumber(myctx.cfactures.AsNoTracking(), item.date.Year);
                            // Only checked product lines are billed. A row with none checked
                            // creates no invoice, and its tickets stay untransferred.
                            var ticketscoches = item.DetData.Where(x => x.IsSelected);
                            if (ticketscoches != null && ticketscoches.Any())
                            {
                                cfacture ff = null;
                                // droittimbre is copied from the company settings onto each new
                                // invoice.
                                ff = myctx.cfactures.Add(new Model.cfacture()
                                {
                                    clientid = item.clientid,
                                    cfacturenumero = numefacturebr,
                                    cfacturedate = item.date,
                                    siteid = Mysiteid,
                                    droittimbre = mydbinit.mysociete.droittimbre

                                }).Entity;
                                // Saved at once so that ff.cfactureid holds the key assigned on
                                // save before the detail lines reference it.
                                myctx.SaveChanges();
                                foreach (var it in ticketscoches)
                                {
                                    // Taxes are recomputed from the net amount before tax. taxe1
                                    // and taxe2 are percentages of totalhtnet, and TVA is charged
                                    // on that amount raised by both. Example with totalhtnet 100,
                                    // dc 0, fodec 1 and tva 19: vtaxe1 is 0, vtaxe2 is 1, and vtva
                                    // is 100 × 1.01 × 0.19 = 19.19.
                                    myctx.detcfactures.Add(new Model.detcfacture()
                                    {
                                        cfactureid = ff.cfactureid,
                                        siteid = ff.siteid,
                                        produitid = it.produitid,
                                        ht = it.ht,
                                        ttc = it.ttc,
                                        qte = it.qte,
                                        remise = it.remise,
                                        taxe1 = it.dc,
                                        vtaxe1 = it.totalhtnet * it.dc / 100,
                                        taxe2 = it.fodec,
                                        vtaxe2 = it.totalhtnet * it.fodec / 100,
                                        tva = it.tva,
                                        vtva = it.totalhtnet * (1 + (it.dc + it.fodec) / 100) * ((it.tva) / 100),
                                        taxefamilleid = it.taxefamilleid,
                                        totalht = it.totalht,
                                        totalhtnet = it.totalhtnet,
                                        totalttc = it.totalttc,
                                        totalttcnet = it.totalttcnet,
                                        date=ff.cfacturedate

                                    });
                                    myctx.SaveChanges();
                                }
                                //update tickets
                                foreach (var it in item.DetDataid)
                                {
                                    // Each ticket id in DetDataid is flagged, including tickets
                                    // whose product lines were unchecked. Both queries skip
                                    // tickets with transfere set, so these tickets do not come
                                    // back. The id is passed as a SQL parameter through the {0}
                                    // placeholder.
                                    myctx.Database.ExecuteSqlRaw("update ctickets set transfere=true where cticketid={0}", it);
                                    myctx.SaveChanges();
                                }
                                mytotal++;
                            }
                        }
                        // Committed only after every checked row is written. Any exception before
                        // this point reaches the rollback below.
                        myctx.Database.CommitTransaction();
                        // When confirming for a given invoice id from a parent window, that window
                        // is closed. Otherwise a success message is shown and the list is
                        // reloaded, which drops the tickets just transferred.
                        if (this.Cfactureid>0 && this._windowparent!=null)
                        {
                            this._windowparent.Close();
                        }
                        else
                        {
                            DXMessageBox.Show("Information", "Import Terminé avec sussés");
                            Consulter(null);
                        }
                    }
                    catch (Exception exp)
                    {
                        // The rollback is followed by an error message, and the progress
                        // dialog is still closed in the finally block.
                        myctx.Database.RollbackTransaction();
                        DXMessageBox.Show(exp.Message);
                    }
                }
            }
            catch (Exception )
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
        /// Command that turns checked rows of Databr into credit notes: one cavoir per checked row,
        /// with lines copied from the return document of each checked detail. It asks for
        /// confirmation, runs in its own transaction and calls Consulter on success.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Confirmerbr(object args)
        {
            try
            {
                if (this.Databr == null || !this.Databr.Any())
                {
                    return;
                }
                if (!this.Databr.Where(x => x.IsSelected).Any())
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", "Voulez vous générer des avoirs ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }

                pb = new ProgressDialog();
                pb.SetProgressProprity(1, Databr.Count);
                pb.Show();
                int mytotal = 0;
                using (departmentContext myctx = new departmentContext())
                {

                    try
                    {
                        myctx.Database.BeginTransaction();

                        // Unlike invoicing, there is no totalttc filter here. Each checked row
                        // that has checked details is processed.
                        foreach (var item in this.Databr.Where(x => x.IsSelected))
                        {
                            pb.UpdateProgress(mytotal);
                            var myclt = myctx.clients.Where(x => x.clientid == item.clientid).FirstOrDefault();
                            // A credit note is numbered from the saved credit notes of the year of
                            // the row's date.
                            var numefacturebr = Galvalia.Model.cavoir.Getnumber(myctx.cavoirs.AsNoTracking(), item.date.Year);
                            // Each checked detail line stands for a return document whose id is
                            // it.id; that document's lines are fetched below.
                            var retourscoches = item.DetData.Where(x => x.IsSelected);
                            if (retourscoches != null && retourscoches.Any())
                            {
                                Model.cavoir ff = null;
                                ff = myctx.cavoirs.Add(new Model.cavoir()
                                {
                                    // The id of the first selected detail line becomes cbrid,
                                    // the return document linked to the credit note.
                                    cbrid = retourscoches.First().id,
                                    clientid = item.clientid,
                                    cavoirnumero = numefacturebr,
                                    cavoirdate = item.date,
                                    siteid = Mysiteid,
                                    droittimbre = mydbinit.mysociete.droittimbre

                                }).Entity;
                                // Saved before the lines so that ff.cavoirid is set for them.
                                myctx.SaveChanges();
                                foreach (var it in retourscoches)
                                {
                                    // Return lines are copied as they are, with their stored tax
                                    // values, but only those on Mysiteid. detcbrid links each
                                    // credit note line back to its source line.
                                    foreach (var c in myctx.detcbrs.Where(x => x.cbrid == it.id && x.siteid == Mysiteid))
                                    {
                                        myctx.detcavoirs.Add(new Model.detcavoir()
                                        {
                                            detcbrid = c.detcbrid,
                                            cavoirid = ff.cavoirid,
                                            siteid = c.siteid,
                                            produitid = c.produitid,
                                            description = c.description,
                                            ht = c.ht,
                                            ttc = c.ttc,
                                            qte = c.qte,
                                            remise = c.remise,
                                            taxe1 = c.taxe1,
                                            vtaxe1 = c.vtaxe1,
                                            taxe2 = c.taxe2,
                                            vtaxe2 = c.vtaxe2,
                                            tva = c.tva,
                                            vtva = c.vtva,
                                            taxefamilleid = c.taxefamilleid,
                                            totalht = c.totalht,
                                            totalhtnet = c.totalhtnet,
                                            totalttc = c.totalttc,
                                            totalttcnet = c.totalttcnet

                                        });
                                    }
                                    // One save per return document, after all its lines are added.
                                    myctx.SaveChanges();
                                }
                                mytotal++;
                            }
                        }
                        // The commit happens after every checked row is written. The user is then
                        // told, and Consulter(null) reloads the list for the current mode.
                        myctx.Database.CommitTransaction();
                        DXMessageBox.Show("Information", "Import avoir Terminé avec sussés");
                        Consulter(null);
                    }
                    catch (Exception exp)
                    {
                        myctx.Database.RollbackTransaction();
                        DXMessageBox.Show(exp.Message);
                    }
                }
            }
            catch (Exception )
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
        /// Counter counterpart of Confirmerclient. A positive Cfactureid makes it append the
        /// checked lines to that existing invoice instead of creating one, so no number is taken
        /// and no invoice header is written.
        /// </summary>
        public void Confirmerpassager(object args)
        {
            try
            {
                if (this.Data == null || !this.Data.Any())
                {
                    return;
                }
                if (!this.Data.Where(x => x.IsSelected).Any())
                {
                    return;
                }
                if (this.Cfactureid > 0)
                {
                    if (DXMessageBox.Show("Confirmation", "Voulez vous confirmer ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                    {
                        return;
                    }
                }
                else if (DXMessageBox.Show("Confirmation", "Voulez vous générer des factures ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }

                pb = new ProgressDialog();
                pb.SetProgressProprity(1, Data.Count*100);
                pb.Show();
                int mytotal = 0;
                using (departmentContext myctx = new departmentContext())
                {

                    try
                    {
                        myctx.Database.BeginTransaction();

                        foreach (var item in this.Data.Where(x => x.IsSelected && x.totalttc > 0))
                        {
                            pb.UpdateProgress(mytotal);
                            var myclt = myctx.clients.Where(x => x.clientid == item.clientid).FirstOrDefault();
                            List<Model.detcticket> myLsdetail = new List<Model.detcticket>();
                            var ticketscoches = item.DetData.Where(x => x.IsSelected);
                            if (ticketscoches != null && ticketscoches.Any())
                            {
                                cfacture ff = null;
                                // The existing invoice is read without tracking, and only its
                                // cfactureid, siteid and cfacturedate are used for the new lines.
                                // If no invoice has that id, ff is null, the first line throws and
                                // the whole run rolls back.
                                if (this.Cfactureid > 0)
                                {
                                    ff = myctx.cfactures.AsNoTracking().Where(x => x.cfactureid == this.Cfactureid).FirstOrDefault();
                                }
                                else
                                {
                                    // Numbered from the saved invoices of the row's year, as in
                                    // Confirmerclient. Saving right away lets the next row's
                                    // number account for this one and gives ff its key.
                                    var numefacturebr = Galvalia.Model.cfacture.Getnumber(myctx.cfactures.AsNoTracking(), item.date.Year);
                                    ff = myctx.cfactures.Add(new Model.cfacture()
                                    {
                                        clientid = item.clientid,
                                        cfacturenumero = numefacturebr,
                                        cfacturedate = item.date,
                                        siteid = Mysiteid,
                                        droittimbre = mydbinit.mysociete.droittimbre

                                    }).Entity;
                                    myctx.SaveChanges();
                                }
                                foreach (var it in ticketscoches)
                                {
                                    myctx.detcfactures.Add(new Model.detcfacture()
                                    {
                                        cfactureid = ff.cfactureid,
                                        siteid = ff.siteid,
                                        produitid = it.produitid,
                                        ht = it.ht,
                                        ttc = it.ttc,
                                        qte = it.qte,
                                        remise = it.remise,
                                        taxe1 = it.dc,
                                        vtaxe1 = it.totalhtnet * it.dc / 100,
                                        taxe2 = it.fodec,
                                        vtaxe2 = it.totalhtnet * it.fodec / 100,
                                        tva = it.tva,
                                        vtva = it.totalhtnet * (1 + (it.dc + it.fodec) / 100) * ((it.tva) / 100),
                                        taxefamilleid = it.taxefamilleid,
                                        totalht = it.totalht,
                                        totalhtnet = it.totalhtnet,
                                        totalttc = it.totalttc,
                                        totalttcnet = it.totalttcnet,
                                        date = ff.cfacturedate

                                    });
                                    myctx.SaveChanges();
                                }
                                // mytotal counts invoiced rows and drives the progress bar.
                                mytotal++;
                                //update tickets
                                foreach (var it in item.DetDataid)
                                {
                                    // Here all ticket updates for a row are followed by a single
                                    // SaveChanges, not one per ticket.
                                    myctx.Database.ExecuteSqlRaw("update ctickets set transfere=true where cticketid={0}", it);
                                }
                                myctx.SaveChanges();
                            }
                        }
                        myctx.Database.CommitTransaction();
                        if (this.Cfactureid > 0 && this._windowparent!=null)
                        {
                            this._windowparent.Close();
                        }
                        else
                        {
                            DXMessageBox.Show("Information", "Import Terminé avec sussés");

                            Consulter(null);
                        }
                    }
                    catch (Exception exp)
                    {
                        myctx.Database.RollbackTransaction();
                        DXMessageBox.Show(exp.Message);
                    }
                }
            }
            catch (Exception )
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
        /// Query for the counter modes. It gathers untransferred, non-return tickets with a
        /// positive total, groups their lines per ticket and then per client, and rebuilds
        /// per-product lines with recalculated prices and discounts. isall is true in mode 0. Every
        /// client group goes into Data; groups whose total is not positive get no DetData and are
        /// skipped when invoicing.
        /// </summary>
        void consulterpassager(bool isall =false )
        {
            try
            {
                // Site filter: when nothing is picked, or every site is picked, issite becomes
                // false and no site condition applies. Otherwise only tickets of the picked sites
                // match.
                var issite = true;
                var distsiteid = new List<int>();
                if (this.Selectedsites != null)
                {
                    distsiteid = new List<int>();
                    foreach (var item in this.Selectedsites)
                    {
                        distsiteid.Add((item as Model.site).siteid);
                    }
                }
                if (distsiteid.Count == 0 || distsiteid.Count == this.sites.Count)
                {
                    issite = false;
                }
                // Dates are cut to midnight so that comparisons with cticketdate.Date match whole
                // days.
                var datedepart = this.datedebut;
                {
                    if (this.datedebut.HasValue)
                    {
                        datedepart = this.datedebut.Value.Date;
                    }

                    var mydatefin = this.datefin;
                    if (this.datefin.HasValue)
                    {
                        mydatefin = this.datefin.Value.Date;
                    }

                    // A client flagged isventecomptoir must exist. Without one the user is told,
                    // and the method returns before Data is touched.
                    var cltpassager = mycontext.clients.AsNoTracking().Where(x => x.isventecomptoir).FirstOrDefault();
                    if (cltpassager == null)
                    {
                        DXMessageBox.Show("Client Passager non existant");
                        return;
                    }
                    var lsclientprin = mycontext.clients.AsNoTracking().Where(x=>x.isventecomptoir==false).ToList();
                    // Filter: untransferred, not a return and totalttc above zero, then the
                    // optional site list and the dates. When isall is true and a client is chosen,
                    // tickets of the counter client are excluded. When Myclientid is set, only
                    // that client's tickets match.
                    var ticketsfiltres = mycontext.ctickets.AsNoTracking().Where(x => x.transfere == false
                    && x.totalttc > 0 &&  x.retour==false
                    && (issite == false || distsiteid.Any(vv => vv == x.siteid))
                    && (this.datedebut == null || x.cticketdate.Date == datedepart)
                    && (this.datefin == null || x.cticketdate.Date <= mydatefin)
                    && (isall==false || Myclientid==null || x.clientid!=cltpassager.clientid)
                    && ( Myclientid == null || x.clientid == this.Myclientid)
                    ).ToList();
                    // Ticket ids used to load all their detail lines in one query.
                    var lsctickets=ticketsfiltres.Select(x=>x.cticketid).ToList();

                    List<detcticket> detctickets = new List<detcticket>();
                    List<ParentTestData> mylstkel = new List<ParentTestData>();
                    Data = new ObservableCollection<ParentTestData>();
                    // The grouping below reads produit and cticket from these lines, so
                    // GetProduitInfo must return them filled; otherwise the query throws and its
                    // message is shown.
                    detctickets = Galvalia.Model.detcticket.GetProduitInfo(mycontext.detctickets.AsNoTracking().Where(x => lsctickets.Contains(x.cticketid))).ToList();
                    // Per-ticket totals. Lines are summed by ticket, with vtaxe1, vtaxe2 and vtva
                    // giving the tax totals and totalttcnet giving the total. Tickets below
                    // Myvalmin are then dropped, and each remaining one is joined to its ticket
                    // and client for number, date and name. remise here is the amount totalht
                    // minus totalhtnet, not a percentage.
                    var mydataz = (from x in (from v in detctickets.Where(x => true)
                                              group v by new
                                              {
                                                  v.cticketid,
                                              } into x
                                              select new ParentTestData()
                                              {
                                                  id = x.Key.cticketid,
                                                  totalht = x.Sum(j => j.totalht),
                                                  totalhtnet = x.Sum(j => j.totalhtnet),
                                                  date = x.FirstOrDefault().cticket.cticketdate,
                                                  totaldc = x.Sum(j => j.vtaxe1),
                                                  totalfodec = x.Sum(j => j.vtaxe2),
                                                  totaltva = x.Sum(j => j.vtva),
                                                  totalttc = x.Sum(j => j.totalttcnet),
                                              }).Where(x => x.totalttc >= this.Myvalmin)
                                   join l in mycontext.ctickets.AsNoTracking() on x.id equals l.cticketid
                                   join d in mycontext.clients.AsNoTracking() on l.clientid equals d.clientid
                                   select new ParentTestData
                                   {
                                       id = x.id,
                                       totalht = x.totalht,
                                       totalhtnet = x.totalhtnet,
                                       remise = x.totalht - x.totalhtnet,
                                       totaltva = x.totaltva,
                                       totalfodec = x.totalfodec,
                                       totaldc = x.totaldc,
                                       totalttc = x.totalttc,
                                       date = l.cticketdate,
                                       raison = d.nom,
                                       clientid = d.clientid,
                                       clientcode = d.clientcode,
                                       numero = l.cticketnumero
                                   });

                    // One row per client summing its tickets, dated by the client's first ticket.
                    // totalht, totalhtnet, totalttc and totaltva are replaced below by the
                    // product-level recomputation.
                    var datas2 = (from x in mydataz

                                  group x by new
                                  {
                                      x.clientid
                                  } into x
                                  select new ParentTestData()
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
                                  }).ToList();

                    foreach (var c in datas2)
                    {
                        // Ids of this client's tickets that passed the Myvalmin filter. They
                        // become DetDataid and are all flagged as transferred on confirmation.
                        var disttkid = mydataz.Where(x => x.clientid == c.clientid).Select(x => x.id).ToList();
                        // Lines of those tickets dated the same day as the client row are merged
                        // per product. Quantities and net amounts are summed, while the gross
                        // totals are list price times quantity, from ht_vente and ttc_vente, and
                        // the tax rates come from the product's sale rates.
                        var a1 = (from x in detctickets.Where(x => x.cticket.cticketdate.Date == c.date.Date && disttkid.Any(vv => vv == x.cticketid)).ToList()
                                 group x by new
                                 {
                                     x.produitid,
                                 } into x
                                 select new TestData()
                                 {
                                     produitid = x.Key.produitid,
                                     produitcode = x.FirstOrDefault().produit.produitcode,
                                     reference = x.FirstOrDefault().produit.reference,

                                     produitlibelle = x.FirstOrDefault().produit.produitlibelle,
                                     prixht = x.FirstOrDefault().produit.ht_vente,
                                     prixttc = x.FirstOrDefault().produit.ttc_vente,
                                     totalttc = x.FirstOrDefault().produit.ttc_vente * x.Sum(j => j.qte),
                                     totalht = x.FirstOrDefault().produit.ht_vente * x.Sum(j => j.qte),
                                     totalhtnet = x.Sum(j => j.totalhtnet),
                                     totalttcnet = x.Sum(j => j.totalttcnet),
                                     date = x.FirstOrDefault().cticket.cticketdate,
                                     qte = x.Sum(j => j.qte),

                                     dc = x.FirstOrDefault().produit.dcvente,
                                     fodec = x.FirstOrDefault().produit.fodecvente,
                                     tva = x.FirstOrDefault().produit.tvavente,
                                     taxefamilleid = x.FirstOrDefault().produit.taxefamilleid
                                 }).ToList();


                        foreach (var t in a1)
                        {
                            // Lines without a positive quantity are left as grouped and later kept
                            // out of DetData, which also avoids dividing by qte.
                            if (t.qte > 0)
                            {
                                decimal remise = 0;
                                if (t.totalttcnet < t.totalttc)
                                {

                                    // Discount percentage from the gross and net totals. Example:
                                    // ttc_vente 60 and qte 2 give totalttc 120; with totalttcnet
                                    // 108, remise = (1 − 108/120) × 100 = 10. A net above the
                                    // gross raises the gross to the net, so the discount stays at
                                    // 0 rather than going negative.
                                    remise = t.totalttc > 0 ? (1 - t.totalttcnet / t.totalttc) * 100 : 0;

                                }
                                else if (t.totalttcnet > t.totalttc)
                                {
                                    t.totalttc = t.totalttcnet;
                                }
                                // Amounts before tax are backed out of the totals with tax by
                                // dividing by (1 + (fodec+dc)/100) × (1 + tva/100). Continuing the
                                // example with fodec 1, dc 0 and tva 19, the divisor is 1.01 ×
                                // 1.19 = 1.2019. That gives totalhtnet ≈ 89.86 and totalht ≈
                                // 99.84, then ttc = 60 and ht ≈ 49.92 per unit. Without a
                                // discount, totalht equals totalhtnet.
                                t.totalhtnet = t.totalttcnet / ((1 + (t.fodec + t.dc) / 100) * (1 + (t.tva) / 100));
                                t.totalht = remise > 0 ? t.totalttc / ((1 + (t.fodec + t.dc) / 100) * (1 + (t.tva) / 100)) : t.totalhtnet;
                                t.ttc = t.totalttc / t.qte;
                                t.ht = t.totalht / t.qte;
                                t.remise = remise;
                            }
                        }
                        // Client totals come from the recomputed product lines. totalttc sums the
                        // net amounts with tax, and TVA is summed as totalhtnet × tva / 100 per
                        // line.
                        c.totalht = a1.Sum(x => x.totalht);
                        c.totalhtnet = a1.Sum(x => x.totalhtnet);
                        c.totalttc = a1.Sum(x => x.totalttcnet);
                        c.totaltva = a1.Sum(x => x.totalhtnet * x.tva / 100);
                        if (c.totalttc > 0)
                        {
                            c.DetData = new ObservableCollection<TestData>(a1.Where(x => x.qte > 0).ToList());
                            c.DetDataid = disttkid;


                        }
                    }
                    // Data is replaced by a new collection here rather than filled in place. If an
                    // exception stops the query before this point, the view keeps the empty
                    // collection assigned earlier.
                    mylstkel.AddRange(datas2);



                    this.Data = new ObservableCollection<ParentTestData>(mylstkel);

                    this.RaisePropertyChanged("Data");
                    // Totals are set to zero when no rows are found. Each property is announced by
                    // name because these auto-properties raise no change notification themselves.
                    if (this.Data != null && this.Data.Any())
                    {
                        Mytotligne = mycalcul.Count(this.Data);
                        Mytotht = this.Data.Sum(x => x.totalhtnet);
                        Mytotttc = this.Data.Sum(x => x.totalttc);
                    }
                    else
                    {
                        Mytotligne = 0;
                        Mytotht = 0;
                        Mytotttc = 0;

                    }
                    this.RaisePropertyChanged("Mytotligne");
                    this.RaisePropertyChanged("Mytotht");
                    this.RaisePropertyChanged("Mytotttc");
                }
            }
            catch (Exception exp)
            {
                // Query errors are shown to the user, and Data keeps whatever it held when the
                // error occurred.
                DXMessageBox.Show(exp.Message);
            }
        }
        /// <summary>
        /// Command behind the search. Mode 0 runs the counter query with isall true, mode 1 runs it
        /// with isall false, and higher modes run the client query.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Consulter(object args)
        {
            try
            {
                if (this.Mymodeid <= 1)
                {
                    consulterpassager(Mymodeid==0);

                }
                else
                {
                    Consulterclient();

                }

            }
            catch (Exception )
            {

             
            }
        }

        /// <summary>
        /// Query for the client mode. It follows consulterpassager but always excludes the counter
        /// client's tickets, treats datedebut as the lower bound of a range, and adds a client row
        /// to Data only when its recomputed total is positive.
        /// </summary>
        void Consulterclient()
        {
            try
            {
                var issite = true;
                var distsiteid = new List<int>();
                if (this.Selectedsites != null)
                {
                    distsiteid = new List<int>();
                    foreach (var item in this.Selectedsites)
                    {
                        distsiteid.Add((item as Model.site).siteid);
                    }
                }
                if (distsiteid.Count == 0 || distsiteid.Count == this.sites.Count)
                {
                    issite = false;
                }
                var datedepart = this.datedebut;
                {
                    if (this.datedebut.HasValue)
                    {
                        datedepart = this.datedebut.Value.Date;
                    }

                    var mydatefin = this.datefin;
                    if (this.datefin.HasValue)
                    {
                        mydatefin = this.datefin.Value.Date;
                    }

                    // isclient mirrors Myclientid being set; the filter below restricts tickets to
                    // that client only in that case.
                    bool isclient = false;
                    if (this.Myclientid != null)
                    {
                        isclient = true;
                    }
                    var cltpassager = mycontext.clients.AsNoTracking().Where(x => x.isventecomptoir).FirstOrDefault();
                    if (cltpassager == null)
                    {
                        DXMessageBox.Show("Client Passager non existant");
                        return;
                    }
                    var lsclientpassagers = mycontext.clients.AsNoTracking().Where(x => x.clientcode.StartsWith(mydbinit.mystrpassager)).ToList();
                    var lsclientpassagersid = lsclientpassagers.Select(x => x.clientid).ToList();
                    var ticketsfiltres = mycontext.ctickets.AsNoTracking().Where(x => x.transfere == false
                    && x.totalttc > 0 && x.retour == false
                    && (issite == false || distsiteid.Any(vv => vv == x.siteid))
                    && x.clientid != cltpassager.clientid
                    && (this.datedebut == null || x.cticketdate.Date >= datedepart)
                    && (this.datefin == null || x.cticketdate.Date <= mydatefin)
                    && (isclient == false || Myclientid == null || x.clientid == this.Myclientid)
                    ).ToList();
                    var lsctickets = ticketsfiltres.Select(x => x.cticketid).ToList();

                    Data = new ObservableCollection<ParentTestData>();
                    List<detcticket> detctickets = new List<detcticket>();

                    detctickets = Galvalia.Model.detcticket.GetProduitInfo(mycontext.detctickets.AsNoTracking().Where(x => lsctickets.Contains(x.cticketid))).ToList();
                    // Per-ticket totals as in consulterpassager, but the joins are split: tickets
                    // here, and clients in mydata2.
                    var mydataz = (from x in (from v in detctickets.Where(x => true)
                                              group v by new
                                              {
                                                  v.cticketid,
                                              } into x
                                              select new ParentTestData()
                                              {
                                                  id = x.Key.cticketid,
                                                  totalht = x.Sum(j => j.totalht),
                                                  totalhtnet = x.Sum(j => j.totalhtnet),
                                                  date = x.FirstOrDefault().cticket.cticketdate,
                                                  totaldc = x.Sum(j => j.vtaxe1),
                                                  totalfodec = x.Sum(j => j.vtaxe2),
                                                  totaltva = x.Sum(j => j.vtva),
                                                  totalttc = x.Sum(j => j.totalttcnet),
                                              }).Where(x => x.totalttc >= this.Myvalmin)
                                   join l in mycontext.ctickets.AsNoTracking() on x.id equals l.cticketid

                                   select new
                                   {
                                       Tk = x,
                                       ct = l,
                                   });
                    var mydata2 = from a in mydataz

                                  join d in mycontext.clients.AsNoTracking() on a.ct.clientid equals d.clientid
                                  select new ParentTestData
                                  {
                                      id = a.Tk.id,
                                      totalht = a.Tk.totalht,
                                      totalhtnet = a.Tk.totalhtnet,
                                      remise = a.Tk.totalht - a.Tk.totalhtnet,
                                      totaltva = a.Tk.totaltva,
                                      totalfodec = a.Tk.totalfodec,
                                      totaldc = a.Tk.totaldc,
                                      totalttc = a.Tk.totalttc,
                                      date = a.ct.cticketdate,
                                      raison = d.nom,
                                      clientid = d.clientid,
                                      clientcode = d.clientcode,
                                      numero = a.ct.cticketnumero
                                  };

                    // mydata3 is not materialized, so the foreach below runs the grouping once.
                    // mydata2 is enumerated again, with its joins, for each client when collecting
                    // that client's ticket ids.
                    var mydata3 = (from x in mydata2
                                   group x by new
                                   {
                                       x.clientid
                                   } into x
                                   select new ParentTestData()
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


                    foreach (var c in mydata3)
                    {
                        var disttkid = mydata2.Where(x => x.clientid == c.clientid).Select(x => x.id).ToList();
                        // Lines are merged per product across all of the client's tickets,
                        // whatever their date.
                        var a1 = (from x in detctickets.Where(x => disttkid.Any(vv => vv == x.cticketid)).ToList()
                                 group x by new
                                 {
                                     x.produitid,
                                 } into x
                                 select new TestData()
                                 {
                                     produitid = x.Key.produitid,
                                     produitcode = x.FirstOrDefault().produit.produitcode,
                                     reference = x.FirstOrDefault().produit.reference,

                                     produitlibelle = x.FirstOrDefault().produit.produitlibelle,
                                     prixht = x.FirstOrDefault().produit.ht_vente,
                                     prixttc = x.FirstOrDefault().produit.ttc_vente,
                                     totalttc = x.FirstOrDefault().produit.ttc_vente * x.Sum(j => j.qte),
                                     totalht = x.FirstOrDefault().produit.ht_vente * x.Sum(j => j.qte),
                                     totalhtnet = x.Sum(j => j.totalhtnet),
                                     totalttcnet = x.Sum(j => j.totalttcnet),
                                     date = x.FirstOrDefault().cticket.cticketdate,
                                     qte = x.Sum(j => j.qte),

                                     dc = x.FirstOrDefault().produit.dcvente,
                                     fodec = x.FirstOrDefault().produit.fodecvente,
                                     tva = x.FirstOrDefault().produit.tvavente,
                                     taxefamilleid = x.FirstOrDefault().produit.taxefamilleid
                                 }).ToList();


                        // Same discount and back-calculation as in consulterpassager, with the
                        // same worked example: gross 120, net 108 and a divisor of 1.2019 give a
                        // 10 percent discount.
                        foreach (var t in a1)
                        {
                            if (t.qte > 0)
                            {
                                decimal remise = 0;
                                if (t.totalttcnet < t.totalttc)
                                {

                                    remise = t.totalttc > 0 ? (1 - t.totalttcnet / t.totalttc) * 100 : 0;

                                }
                                else if (t.totalttcnet > t.totalttc)
                                {
                                    t.totalttc = t.totalttcnet;
                                }
                                t.totalhtnet = t.totalttcnet / ((1 + (t.fodec + t.dc) / 100) * (1 + (t.tva) / 100));
                                t.totalht = remise > 0 ? t.totalttc / ((1 + (t.fodec + t.dc) / 100) * (1 + (t.tva) / 100)) : t.totalhtnet;
                                t.ttc = t.totalttc / t.qte;
                                t.ht = t.totalht / t.qte;
                                t.remise = remise;
                            }
                        }
                        c.totalht = a1.Sum(x => x.totalht);
                        c.totalhtnet = a1.Sum(x => x.totalhtnet);
                        c.totalttc = a1.Sum(x => x.totalttcnet);
                        c.totaltva = a1.Sum(x => x.totalhtnet * x.tva / 100);
                        if (c.totalttc > 0)
                        {
                            c.DetData = new ObservableCollection<TestData>(a1.Where(x => x.qte > 0).ToList());
                            c.DetDataid = disttkid;
                            // Rows are added one by one to the collection created above, so only
                            // clients with a positive total appear, and Data is never null after
                            // this query starts filling it.
                            Data.Add(c);
                        }


                    }

                    this.RaisePropertyChanged("Data");
                    if (this.Data != null && this.Data.Any())
                    {
                        Mytotligne = mycalcul.Count(this.Data);
                        Mytotht = this.Data.Sum(x => x.totalhtnet);
                        Mytotttc = this.Data.Sum(x => x.totalttc);
                    }
                    else
                    {
                        Mytotligne = 0;
                        Mytotht = 0;
                        Mytotttc = 0;

                    }
                    this.RaisePropertyChanged("Mytotligne");
                    this.RaisePropertyChanged("Mytotht");
                    this.RaisePropertyChanged("Mytotttc");
                }
            }
            catch (Exception exp)
            {
                DXMessageBox.Show(exp.Message);
            }
        }
        #endregion
        #region Datasource
        private ObservableCollection<client> _LookUpclients = new ObservableCollection<client>();
        /// <summary>
        /// Client lookup list. Each read returns a fresh collection built by client.GetclientInfo
        /// on the shared context, and a failure returns null.
        /// </summary>
        public ObservableCollection<client> LookUpclients
        {
            get
            {
                try
                {

                    return new ObservableCollection<client>(client.GetclientInfo(mycontext.clients,false));
                }
                catch (Exception )
                {
                }
                return null;
            }
            set
            {
                _LookUpclients = value;
                this.RaisePropertyChanged("LookUpclients");
            }
        }
        /// <summary>
        /// Client rows from the last query, each with product lines in DetData and ticket ids in
        /// DetDataid. The confirmation methods read IsSelected on the rows and on their lines.
        /// </summary>
        public ObservableCollection<ParentTestData> Data { get; set; }
        /// <summary>
        /// Return rows for Confirmerbr, where each detail id is a return document id.
        /// </summary>
        public ObservableCollection<ParentTestData> Databr { get; set; }
        #endregion
        #region mydata
        private ObservableCollection<TestData> _SelectedItems;
        public ObservableCollection<TestData> SelectedItems
        {
            get => _SelectedItems;
            set
            {
                _SelectedItems = value;
                RaisePropertyChanged("SelectedItems");
            }
        }
        private ObservableCollection<TestData> _SelectedbrItems;
        public ObservableCollection<TestData> SelectedbrItems
        {
            get => _SelectedbrItems;
            set
            {
                _SelectedbrItems = value;
                RaisePropertyChanged("SelectedbrItems");
            }
        }
        #endregion
        #region Méhodes
        private bool _SelectAlldetails;
        /// <summary>
        /// Copies a client row's own check state into its IsdetSelected flag, which Affectdetails
        /// then pushes down to the product lines.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Affectdetail2s(object arg)
        {
            try
            {
                
                if (arg!=null && arg is ParentTestData)
                {
                    var selected = arg as ParentTestData;
                    if (selected != null)
                    {
                        selected.IsdetSelected = selected.IsSelected;
                    }
                }
            }
            catch (Exception )
            {
            }
        }
        /// <summary>
        /// Sets every product line of the given client row to that row's IsdetSelected value;
        /// arguments that are not a ParentTestData are ignored. Only checked lines are billed, so
        /// this decides which products go on the invoice.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Affectdetails(object arg)
        {
            try
            {
                if (arg != null && arg is ParentTestData)
                {
                    var selected = arg as ParentTestData;
                    if (selected!=null)
                    {
                        var myDetData = selected.DetData;
                        if (myDetData != null)
                        {
                            foreach (var item in myDetData)
                            {
                                item.IsSelected = selected.IsdetSelected;
                            }
                        }
                    }
                }
               
            }
            catch (Exception )
            {
            }
        }
        /// <summary>
        /// Select-all flag for detail lines; the setter only stores and announces the value.
        /// </summary>
        public bool SelectAlldetails
        {
            get { return _SelectAlldetails; }
            set
            {
                _SelectAlldetails = value;
                RaisePropertyChanged("SelectAlldetails");
            }
        }
        private bool selectAllItems;
        /// <summary>
        /// Setting this checks or unchecks each client row in Data and sets its IsdetSelected flag
        /// to the same value, then announces the change.
        /// </summary>
        public bool SelectAllItems
        {
            get { return selectAllItems; }
            set
            {
                selectAllItems = value;
                RaisePropertyChanged("SelectAllItems");
                foreach (var item in this.Data)
                {
                    item.IsSelected = value;
                    item.IsdetSelected = value;
                }
            }
        }
        private bool selectbrAllItems;
        /// <summary>
        /// Same for Databr, setting only IsSelected on each return row.
        /// </summary>
        public bool SelectbrAllItems
        {
            get { return selectbrAllItems; }
            set
            {
                selectbrAllItems = value;
                RaisePropertyChanged("SelectbrAllItems");
                foreach (var item in this.Databr)
                {
                    item.IsSelected = value;
                }
            }
        }
        #endregion
        private ObservableCollection<ParentTestData> _SelectedfactItems;
        public ObservableCollection<ParentTestData> SelectedfactItems
        {
            get => _SelectedfactItems;
            set
            {
                _SelectedfactItems = value;
                RaisePropertyChanged("SelectedfactItems");
            }
        }
    }
}
