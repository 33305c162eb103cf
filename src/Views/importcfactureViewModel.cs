/*
 * Finds cfacture and cavoir records of the current site that exist in the context built with true
 * but not in the context built with no argument, shows them in two grids, and copies the ticked
 * ones across. Consulter filters by site, date range, optional client and positive totalttc, and
 * leaves out ids the target already holds. It fills Data and its totals, then calls Consulterbr,
 * which does the same for cavoirs into Databr. Confirmer and Confirmerbr walk the ticked rows
 * inside one transaction on the target, copying any missing client, the header, any missing
 * product with its famille and sousfamille, and the detail lines. After a commit they call
 * Consulter again, so imported rows drop out of both grids.
 */
using System.Linq;
using System;
using System.Windows;
using DevExpress.Mvvm;
using System.Windows.Controls;
using System.Data;
using System.Collections.ObjectModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using System.Windows.Forms;
using Syncfusion.XlsIO;
using System.Data;
using FastReport;
using MimeKit;
using MimeKit.Text;
using MailKit.Net.Smtp;
using Microsoft.EntityFrameworkCore;


namespace Galvalia.Views
{
    public class importcfactureViewModel : DevExpress.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the first read.
        /// </summary>
        private Galvalia.Model.departmentContext _context;

        /// <summary>
        /// Created lazily with the true argument on first read; Consulter and LookUpclients query
        /// it, and MyClose disposes it.
        /// </summary>
        protected Model.departmentContext mycontext { get { return _context ?? (_context = new Galvalia.Model.departmentContext(true)); } set { _context = value; RaisePropertyChanged("mycontext"); } }

        #region Proprities
        /// <summary>
        /// Both bounds default to today in the constructor; Consulter compares them by date only
        /// and skips a bound that is null.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }

        /// <summary>
        /// Client id that Consulter and Consulterbr filter on, but only while Selectedclient is
        /// non-null.
        /// </summary>
        public virtual Int64 Myclientid { get; set; }
        Model.client _Selectedclient;
        /// <summary>
        /// The setter returns early when the same instance is assigned again, so no change
        /// notification is raised in that case.
        /// </summary>
        public Model.client Selectedclient { get { return _Selectedclient; } set { if (_Selectedclient == value) return; _Selectedclient = value; RaisePropertyChanged("Selectedclient"); } }
        public Decimal Myvalmin { get; set; }
        public Decimal Myvalmax { get; set; }
        /// <summary>
        /// Row count and sums for the cfacture grid, recomputed by Consulter; the three ending in
        /// br are the same for the cavoir grid, set by Consulterbr. They are plain properties, so
        /// those methods raise the change notifications themselves.
        /// </summary>
        public Decimal Mytotligne { get; set; }
        public Decimal Mytotht { get; set; }
        public Decimal Mytotttc { get; set; }
        public Decimal Mytotlignebr { get; set; }
        public Decimal Mytothtbr { get; set; }
        public Decimal Mytotttcbr { get; set; }
        #endregion
        #region CTOR
        /// <summary>
        /// Holds whatever is assigned to LookUpclients; the getter of that property does not read
        /// it.
        /// </summary>
        ObservableCollection<Model.client> _LookUpclients = new ObservableCollection<Model.client>();
        public importcfactureViewModel()
        {
            // Both search bounds start at today's date with no time part, so the first search
            // covers today only.
            datedebut = DateTime.Now.Date; datefin = DateTime.Now.Date;
            // A configured value of zero or less falls back to 4990 for the maximum and 100 for
            // the minimum.
            Myvalmax = mydbinit.maxcfacture > 0 ? mydbinit.maxcfacture : 4990;
            Myvalmin = mydbinit.mincfacture > 0 ? mydbinit.mincfacture : 100;


        }
        #endregion
        #region Commands
        /// <summary>
        /// Imports the ticked rows of Data as cfacture records with their detail lines into a new
        /// context built with no argument, reading source rows from a context built with true.
        /// Nothing happens when Data is null or empty, when no row is ticked, or when the user
        /// answers No.
        /// </summary>
        [Command]
        public void Confirmer(object args)
        {

            try
            {
                if (Data == null || !Data.Any()) return;
                if (!Data.Where(x => x.IsSelected).Any()) return;
                // The prompt comes after the selection checks, so it appears only when there is
                // something to import.
                if (DXMessageBox.Show("Confirmation", "Voulez vous confirmer ?", MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                // The progress maximum is the number of rows in Data, ticked or not; i counts only
                // the rows processed.
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, Data.Count, false);
                pb.Show();
                int i = 0;
                // Source context for clients, products, familles and detail lines; it is opened
                // outside the using block.
                var dbold = new Model.departmentContext(true);
                using (var db = new Model.departmentContext())
                {

                    try
                    {
                        // All documents selected in this run share one transaction. If one insert
                        // fails, everything already written in the run is rolled back and the
                        // error is shown.
                        db.Database.BeginTransaction();
                        // Rows are processed in Data order; each row's id is the cfacture id in
                        // the source.
                        foreach (var ff in Data.Where(x => x.IsSelected))
                        {
                            pb.UpdateProgress(i);
                            // The client is inserted and saved before the header that refers to it
                            // by clientid. If the source has no such client either, nothing is
                            // copied and the header is still added with that clientid.
                            if (db.clients.Where(x => x.clientid == ff.clientid).FirstOrDefault() == null)
                            {
                                var cltfact = dbold.clients.Where(x => x.clientid == ff.clientid).FirstOrDefault();
                                if (cltfact != null)
                                {
                                    db.clients.Add(new Model.client { clientid = cltfact.clientid, clientcode = cltfact.clientcode, nom = cltfact.nom, mf = cltfact.mf, rc = cltfact.rc, tel = cltfact.tel, adressefacturation = cltfact.adressefacturation, adresselivraison = cltfact.adresselivraison, fax = cltfact.fax, modepieceid = cltfact.modepieceid });
                                    db.SaveChanges();
                                }
                            }
                            // The header keeps the source id and takes the current site; among the
                            // totals only totalbrutht is set, from the row's totalht, which
                            // Consulter filled from the source totalbrutht.
                            db.cfactures.Add(new Galvalia.Model.cfacture { cfactureid = ff.id, clientid = ff.clientid, cfacturenumero = ff.numero, cfacturedate = ff.date, totalbrutht = ff.totalht, siteid = mydbinit.mysite.siteid, droittimbre = ff.droittimbre });
                            db.SaveChanges();
                            // Detail lines are read from the source by the same id and the current
                            // site; a header with no lines is still imported.
                            foreach (var dd in dbold.detcfactures.Where(x => x.cfactureid == ff.id && x.siteid == mydbinit.mysite.siteid))
                            {
                                // A product missing from the target is copied after its famille
                                // and sousfamille and saved before the line that refers to it; if
                                // the source lacks it too, the line is added anyway.
                                if (db.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault() == null)
                                {
                                    var produitorigine = dbold.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                    if (produitorigine != null)
                                    {
                                        CopierFamilleSousfamille(db, dbold, produitorigine);
                                        db.produits.Add(new Model.produit { produitid = produitorigine.produitid, produitcode = produitorigine.produitcode, produitlibelle = produitorigine.produitlibelle, produitlibellecourt = produitorigine.produitlibellecourt, typeproduitid = produitorigine.typeproduitid, familleid = produitorigine.familleid, sousfamilleid = produitorigine.sousfamilleid, reference = produitorigine.reference, uniteid = produitorigine.uniteid, ht_achat = produitorigine.ht_achat, ttc_achat = produitorigine.ttc_achat, ht_vente = produitorigine.ht_vente, ht_vente2 = produitorigine.ht_vente2, ttc_vente = produitorigine.ttc_vente, ttc_vente2 = produitorigine.ttc_vente2, fodecachat = produitorigine.fodecachat, dcachat = produitorigine.dcachat, fodecvente = produitorigine.fodecvente, dcvente = produitorigine.dcvente, tvaachat = produitorigine.tvaachat, tvavente = produitorigine.tvavente, taxefamilleid = produitorigine.taxefamilleid, barcode2 = produitorigine.barcode2 });
                                        db.SaveChanges();

                                    }
                                }
                                // Amounts are copied, but vtaxe1, vtaxe2 and vtva are recomputed
                                // from totalhtnet. Example: totalhtnet 100, taxe1 1, taxe2 0, tva
                                // 19 gives vtaxe1 1, vtaxe2 0 and vtva 100 × 1.01 × 0.19 = 19.19,
                                // so tva applies to the amount already raised by taxe1 and taxe2.
                                db.detcfactures.Add(new Model.detcfacture
                                {
                                    cfactureid = ff.id,
                                    siteid = dd.siteid,
                                    produitid = dd.produitid,
                                    description = dd.description,
                                    ht = dd.ht,
                                    ttc = dd.ttc,
                                    qte = dd.qte,
                                    remise = dd.remise,
                                    taxe1 = dd.taxe1,
                                    vtaxe1 = (dd.totalhtnet * dd.taxe1) / 100,
                                    taxe2 = dd.taxe2,
                                    vtaxe2 = (dd.totalhtnet * dd.taxe2) / 100,
                                    tva = dd.tva,
                                    vtva = dd.totalhtnet * (1 + (dd.taxe1 + dd.taxe2) / 100) * (dd.tva / 100),
                                    taxefamilleid = dd.taxefamilleid,
                                    totalht = dd.totalht,
                                    totalhtnet = dd.totalhtnet,
                                    totalttc = dd.totalttc,
                                    totalttcnet = dd.totalttcnet
                                });


                            }
                            // One save writes all detail lines of the current document.
                            db.SaveChanges();
                            i++;
                        }
                        // Reached only when every ticked row was written; the reload then hides
                        // the imported rows because their ids now exist in the target.
                        db.Database.CommitTransaction();
                        DXMessageBox.Show("Information", "Import Terminé avec sussés");
                        Consulter(null);
                    }
                    catch (Exception ex)
                    {

                        // Any failing row undoes the whole run, including clients and products
                        // copied earlier, and the error text is shown; the grid is not reloaded.
                        db.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }





                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs on every exit path; the null check covers an early return before any dialog
                // was ever created.
                if (pb != null) pb.Close();
            }

        }
        /// <summary>
        /// Same import as Confirmer for the ticked rows of Databr: cavoir headers and detcavoir
        /// lines, with missing clients, products, familles and sousfamilles copied from the source,
        /// all in one transaction on the target.
        /// </summary>
        [Command]
        public void Confirmerbr(object args)
        {

            try
            {
                if (Databr == null || !Databr.Any()) return;
                if (!Databr.Where(x => x.IsSelected).Any()) return;
                // Answering No leaves both contexts untouched, since neither has been opened yet.
                if (DXMessageBox.Show("Confirmation", "Voulez vous générer des avoirs ?", MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                pb = new ProgressDialog();
                pb.SetProgressProprity(1, Databr.Count, false);
                pb.Show();
                int i = 0;
                var dbold = new Model.departmentContext(true);
                using (var db = new Model.departmentContext())
                {

                    try
                    {
                        db.Database.BeginTransaction();
                        foreach (var ff in Databr.Where(x => x.IsSelected))
                        {
                            pb.UpdateProgress(i);
                            if (db.clients.Where(x => x.clientid == ff.clientid).FirstOrDefault() == null)
                            {
                                var cltfact = dbold.clients.Where(x => x.clientid == ff.clientid).FirstOrDefault();
                                if (cltfact != null)
                                {
                                    db.clients.Add(new Model.client { clientid = cltfact.clientid, clientcode = cltfact.clientcode, nom = cltfact.nom, mf = cltfact.mf, rc = cltfact.rc, tel = cltfact.tel, adressefacturation = cltfact.adressefacturation, adresselivraison = cltfact.adresselivraison, fax = cltfact.fax, modepieceid = cltfact.modepieceid });
                                    db.SaveChanges();
                                }
                            }
                            // Header keyed by the source cavoir id; as for cfacture, the grid's
                            // totalht goes into totalbrutht and the current site is used.
                            db.cavoirs.Add(new Galvalia.Model.cavoir { cavoirid = ff.id, clientid = ff.clientid, cavoirnumero = ff.numero, cavoirdate = ff.date, totalbrutht = ff.totalht, siteid = mydbinit.mysite.siteid, droittimbre = ff.droittimbre });
                            db.SaveChanges();
                            // Only lines of the current site are copied, matched by the cavoir id.
                            foreach (var dd in dbold.detcavoirs.Where(x => x.cavoirid == ff.id && x.siteid == mydbinit.mysite.siteid))
                            {
                                if (db.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault() == null)
                                {
                                    var produitorigine = dbold.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                    if (produitorigine != null)
                                    {
                                       
                                        CopierFamilleSousfamille(db, dbold, produitorigine);
                                        // The product is copied together with its family and
                                        // sub-family when they are missing.
                                        db.produits.Add(new Model.produit { produitid = produitorigine.produitid, produitcode = produitorigine.produitcode, produitlibelle = produitorigine.produitlibelle, produitlibellecourt = produitorigine.produitlibellecourt, typeproduitid = produitorigine.typeproduitid, familleid = produitorigine.familleid, sousfamilleid = produitorigine.sousfamilleid, reference = produitorigine.reference, uniteid = produitorigine.uniteid, ht_achat = produitorigine.ht_achat, ttc_achat = produitorigine.ttc_achat, ht_vente = produitorigine.ht_vente, ht_vente2 = produitorigine.ht_vente2, ttc_vente = produitorigine.ttc_vente, ttc_vente2 = produitorigine.ttc_vente2, fodecachat = produitorigine.fodecachat, dcachat = produitorigine.dcachat, fodecvente = produitorigine.fodecvente, dcvente = produitorigine.dcvente, tvaachat = produitorigine.tvaachat, tvavente = produitorigine.tvavente, taxefamilleid = produitorigine.taxefamilleid, barcode2 = produitorigine.barcode2 });
                                        db.SaveChanges();

                                    }
                                }
                                // vtaxe1, vtaxe2 and vtva are recomputed with the same formulas as
                                // in Confirmer rather than copied from the source line.
                                db.detcavoirs.Add(new Model.detcavoir
                                {
                                    cavoirid = ff.id,
                                    siteid = dd.siteid,
                                    produitid = dd.produitid,
                                    description = dd.description,
                                    ht = dd.ht,
                                    ttc = dd.ttc,
                                    qte = dd.qte,
                                    remise = dd.remise,
                                    taxe1 = dd.taxe1,
                                    vtaxe1 = (dd.totalhtnet * dd.taxe1) / 100,
                                    taxe2 = dd.taxe2,
                                    vtaxe2 = (dd.totalhtnet * dd.taxe2) / 100,
                                    tva = dd.tva,
                                    vtva = dd.totalhtnet * (1 + (dd.taxe1 + dd.taxe2) / 100) * (dd.tva / 100),
                                    taxefamilleid = dd.taxefamilleid,
                                    totalht = dd.totalht,
                                    totalhtnet = dd.totalhtnet,
                                    totalttc = dd.totalttc,
                                    totalttcnet = dd.totalttcnet
                                });


                            }
                            // One save writes all detail lines of the current cavoir.
                            db.SaveChanges();
                            i++;
                        }
                        // Commit happens only after every ticked row succeeded; Consulter then
                        // refreshes both grids.
                        db.Database.CommitTransaction();
                        DXMessageBox.Show("Information", "Import avoir Terminé avec sussés");
                        Consulter(null);
                    }
                    catch (Exception ex)
                    {

                        // Rolls back everything written in this run; the grids keep their previous
                        // rows.
                        db.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }





                }
            }
            catch (Exception)
            {
            }
            finally
            {
                if (pb != null) pb.Close();
            }

        }

        // Copies the product's family and sub-family from dbold into db when db does not have them.
        private static void CopierFamilleSousfamille(Model.departmentContext db, Model.departmentContext dbold, Model.produit produitorigine)
        {
            // Added entities are not saved here; the caller's next SaveChanges, after adding the
            // product, writes them together with it.
            if (db.familles.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault() == null)
            {
                var fam = dbold.familles.Where(x => x.familleid == produitorigine.familleid).FirstOrDefault();
                if (fam != null)
                {
                    // The instance read from dbold is added itself, not a new object built from
                    // its fields as the callers do for clients and products.
                    db.familles.Add(fam);
                }

            }
            // Checked independently of the famille, so either, both or neither may be copied.
            if (db.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault() == null)
            {
                var sousfam = dbold.sousfamilles.Where(x => x.sousfamilleid == produitorigine.sousfamilleid).FirstOrDefault();
                if (sousfam != null)
                {
                    db.sousfamilles.Add(sousfam);
                }

            }
        }

        /// <summary>
        /// Removes the view's menu entry by its id and disposes mycontext; any error is swallowed,
        /// so closing never shows a message.
        /// </summary>
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid("importcfactureView");
                mycontext.Dispose();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Static, so one reference is shared by every instance of this view model; each confirm
        /// replaces it and closes it in its finally block.
        /// </summary>
        static ProgressDialog pb;
       

        /// <summary>
        /// Loads from mycontext the cfactures of the current site not yet present in a context
        /// built with no argument, then calls Consulterbr so both grids refresh together. Any error
        /// is shown in a message box and the previous rows stay.
        /// </summary>
        [Command]
        public void Consulter(object args)
        {
            try
            {
                // Bounds are cut to the date and the query compares cfacturedate.Date, so both
                // ends are inclusive and a document late on the last day still passes.
                DateTime? datedepart = datedebut; if (datedebut.HasValue) datedepart = datedebut.Value.Date;
                DateTime? mydatefin = datefin; if (datefin.HasValue) mydatefin = datefin.Value.Date;
                var lsclt = mycontext.clients.AsNoTracking().Select(x => new Model.client { clientid = x.clientid, nom = x.nom, clientcode = x.clientcode }).ToList();
                bool isclient = false;
                // Only the presence of Selectedclient switches the client filter on; the id
                // compared is Myclientid.
                if (Selectedclient != null) { isclient = true; }
                var dbold = new Model.departmentContext();
                // Every cfacture id already in the target is loaded into memory and used in a
                // Contains test, so this list grows with the target table.
                var lsfbls2 = dbold.cfactures.AsNoTracking().Select(x => x.cfactureid).ToList();
                // Rows need totalttc above zero, and a null bound skips its date test.
                // GetfactureInfo receives the filtered query before the projection into grid rows.
                var facturelst = Model.cfacture.GetfactureInfo(mycontext.cfactures.AsNoTracking().Where(x => true && x.siteid == mydbinit.mysite.siteid && !lsfbls2.Contains(x.cfactureid) && x.totalttc > 0 && (datedepart.HasValue ? x.cfacturedate.Date >= datedepart : true) && (mydatefin.HasValue ? x.cfacturedate.Date <= mydatefin : true) && (isclient ? x.clientid == this.Myclientid : true))).Select(l1 => new ParentTestData
                {
                    id = l1.cfactureid,
                    totalht = l1.totalbrutht,
                    totalhtnet = l1.totalnetht,
                    remise = l1.remise,
                    totaltva = l1.totaltva,
                    totalfodec = l1.totalfodec,
                    totaldc = l1.totaldc,
                    totalttc = l1.totalttc,
                    date = l1.cfacturedate,
                    raison = l1.client.nom,
                    clientid = l1.clientid,
                    clientcode = l1.client.clientcode,
                    numero = l1.cfacturenumero,
                    droittimbre = l1.droittimbre
                });



              
                // Data is a plain property, so the grid is told of the new collection explicitly.
                Data = new ObservableCollection<ParentTestData>(facturelst);
                RaisePropertyChanged("Data");
                // An empty result sets all three totals to zero instead of leaving the previous
                // search's values.
                if (Data != null && Data.Any())
                {
                    Mytotligne = mycalcul.Count(Data);
                    // The amount total sums totalhtnet, not totalht.
                    Mytotht = Data.Sum(x => x.totalhtnet);
                    Mytotttc = Data.Sum(x => x.totalttc);

                }
                else
                {
                    Mytotligne = 0;
                    Mytotht = 0; Mytotttc = 0;
                }
                RaisePropertyChanged("Mytotligne");
                RaisePropertyChanged("Mytotht");
                RaisePropertyChanged("Mytotttc");

                // Chained here, so a search or a completed import also refreshes the cavoir grid.
                Consulterbr(null);
            }
            catch (Exception w) { DXMessageBox.Show(w.Message); }



        }
        /// <summary>
        /// Same search as Consulter over cavoirs, filling Databr and the br totals; it has no
        /// Command attribute and is reached through Consulter.
        /// </summary>
        public void Consulterbr(object args)
        {
            try
            {
                DateTime? datedepart = datedebut; if (datedebut.HasValue) datedepart = datedebut.Value.Date;
                DateTime? mydatefin = datefin; if (datefin.HasValue) mydatefin = datefin.Value.Date;
                var lsclt = mycontext.clients.AsNoTracking().Select(x => new Model.client { clientid = x.clientid, nom = x.nom, clientcode = x.clientcode }).ToList();
                bool isclient = false;
                if (Selectedclient != null) { isclient = true; }
                var dbold = new Model.departmentContext();
                // Ids of cavoirs already in the target context are excluded from the search.
                var lsfbls2 = dbold.cavoirs.AsNoTracking().Select(x => x.cavoirid).ToList();
                var facturelst = Model.cavoir.GetfactureInfo(mycontext.cavoirs.AsNoTracking().Where(x => true && x.siteid == mydbinit.mysite.siteid && !lsfbls2.Contains(x.cavoirid) && x.totalttc>0 && (datedepart.HasValue ? x.cavoirdate.Date >= datedepart : true) && (mydatefin.HasValue ? x.cavoirdate.Date <= mydatefin : true) && (isclient ? x.clientid == this.Myclientid : true))).Select(l1 => new ParentTestData
                {
                    id = l1.cavoirid,
                    totalht = l1.totalbrutht,
                    totalhtnet = l1.totalnetht,
                    remise = l1.remise,
                    totaltva = l1.totaltva,
                    totalfodec = l1.totalfodec,
                    totaldc = l1.totaldc,
                    totalttc = l1.totalttc,
                    date = l1.cavoirdate,
                    raison = l1.client.nom,
                    clientid = l1.clientid,
                    clientcode = l1.client.clientcode,
                    numero = l1.cavoirnumero,
                    droittimbre = l1.droittimbre
                });



              
                Databr = new ObservableCollection<ParentTestData>(facturelst);
                RaisePropertyChanged("Databr");
                if (Databr != null && Databr.Any())
                {
                    Mytotlignebr = mycalcul.Count(Databr);
                    Mytothtbr = Databr.Sum(x => x.totalhtnet);
                    Mytotttcbr = Databr.Sum(x => x.totalttc);

                }
                else
                {
                    Mytotlignebr = 0;
                    Mytothtbr = 0; Mytotttcbr = 0;
                }
                RaisePropertyChanged("Mytotlignebr");
                RaisePropertyChanged("Mytothtbr");
                RaisePropertyChanged("Mytotttcbr");

                
            }
            catch (Exception w) { DXMessageBox.Show(w.Message); }



        }

        #endregion
        #region COllections
        /// <summary>
        /// Each read rebuilds the list from mycontext through GetclientInfo; a failure returns
        /// null, and a value assigned here is kept in _LookUpclients but never returned.
        /// </summary>
        public ObservableCollection<Model.client> LookUpclients { get { try { return new ObservableCollection<Model.client>(Model.client.GetclientInfo(mycontext.clients, false)); } catch (Exception) { } return null; } set { _LookUpclients = value; RaisePropertyChanged("LookUpclients"); } }
       
        /// <summary>
        /// Filled by Consulter; each row's IsSelected flag decides what Confirmer imports.
        /// </summary>
        public ObservableCollection<ParentTestData> Data { get; set; }
        /// <summary>
        /// Filled by Consulterbr; its rows' IsSelected flags drive Confirmerbr in the same way.
        /// </summary>
        public ObservableCollection<ParentTestData> Databr { get; set; }
        
        #endregion
        #region Selected Items
        ObservableCollection<TestData> _SelectedItems;
        /// <summary>
        /// Plain notifying property; the import methods read IsSelected on the rows, not this
        /// collection.
        /// </summary>
        public ObservableCollection<TestData> SelectedItems
        {
            get => _SelectedItems; set
            {
                _SelectedItems = value; RaisePropertyChanged("SelectedItems");
            }
        }
        ObservableCollection<TestData> _SelectedbrItems;
        /// <summary>
        /// Same as SelectedItems, for the cavoir grid.
        /// </summary>
        public ObservableCollection<TestData> SelectedbrItems
        {
            get => _SelectedbrItems; set
            {
                _SelectedbrItems = value; RaisePropertyChanged("SelectedbrItems");
            }
        }
        bool selectAllItems;
        public bool SelectAllItems
        {
            get => selectAllItems;
            set
            {
                selectAllItems = value;
                RaisePropertyChanged("SelectAllItems");
                // Every row in Data is set, whatever grid filter is applied. Before a search loads
                // Data, there are no rows to update.
                foreach (var item in Data ?? Enumerable.Empty<ParentTestData>())
                    item.IsSelected = value;
            }
        }
        bool selectbrAllItems;
        /// <summary>
        /// Setting false clears every row of Databr, including rows ticked one by one.
        /// </summary>
        public bool SelectbrAllItems
        {
            get => selectbrAllItems;
            set
            {
                selectbrAllItems = value;
                RaisePropertyChanged("SelectbrAllItems");
                foreach (var item in Databr ?? Enumerable.Empty<ParentTestData>())
                    item.IsSelected = value;
            }
        }
        ObservableCollection<ParentTestData> _SelectedfactItems ;
        /// <summary>
        /// Notifying holder for selected cfacture rows, replaced as a whole when assigned.
        /// </summary>
        public ObservableCollection<ParentTestData> SelectedfactItems { get => _SelectedfactItems; set { _SelectedfactItems = value;RaisePropertyChanged("SelectedfactItems"); } }
        #endregion
    }
}
