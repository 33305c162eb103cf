/*
 * Runs the edit screen for one purchase invoice (ffacture) and its detail lines (detffactures).
 * Header properties write straight into Entity, and SaveCore checks the piece number, stamp duty
 * and totals before calling the base save. Detail lines are read into Listedets through
 * detffactureviews and written with short-lived departmentContext instances, mostly as raw SQL
 * inside transactions. After each write, remplirgriddet refills the grid and myrefresh reloads the
 * header so that stored totals reappear. Adding or editing a line can also push new costs, margins
 * and sale prices into the product row, following modeupdateproduit, and side tabs are opened
 * lazily through navigation services guarded by Loaded flags.
 */
using System.ComponentModel;
using DevExpress.Mvvm;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;
using Microsoft.EntityFrameworkCore;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ViewModel;
using System.Collections.Generic;
using System.Linq;
using System;
using System.IO;
using Galvalia.Common;
using DevExpress.Mvvm.POCO;
using Galvalia.Views;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Grid;
using System.Windows;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;
namespace Galvalia.ViewModels {
    /// <summary>
    /// Single-record view model keyed by a long id over the shared unit of work. The header lives
    /// in Entity, the lines in Listedets, and most handlers swallow exceptions so that the screen
    /// stays open when a step fails.
    /// </summary>
    public class ffactureViewModel : Galvalia.Common.SingleObjectViewModel<ffacture, long, IdepartmentContextUnitOfWork> {
        /// <summary>
        /// Stays false until the first OnLoaded call. That first call only sets the flag, so the
        /// detail frame is opened again only on later loads.
        /// </summary>
        private bool _isloaded;
        /// <summary>
        /// Payment mode id as it stood after the last OnEntityChanged or myrefresh. OnEntityChanged
        /// compares it with Mymodeid to decide whether recalculdet must rewrite the line taxes;
        /// zero means there is no earlier value and no recalculation.
        /// </summary>
        private int ancienmodeid;
        /// <summary>
        /// Site id as it stood after the last OnEntityChanged or myrefresh. A positive value that
        /// differs from Mysiteid triggers recalculsite, and SaveCore uses it to refuse a site
        /// change on an invoice linked to a delivery note.
        /// </summary>
        private int anciensiteid;
        public WindowState WindowState { get; set; }
        [Command]
        public void Print() {
        }
        /// <summary>
        /// ViewModelSource.Create builds a runtime descendant, so [Command] methods become bindable
        /// commands and virtual properties such as TileEdit raise change notifications. Callers
        /// should use this factory rather than the protected constructor.
        /// </summary>
        public static ffactureViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null) {
            return ViewModelSource.Create(() => new ffactureViewModel(unitOfWorkFactory, parametre, docid));
        }
        private bool _Showtypefacture = true;
        private bool _Mystate = true;
        /// <summary>
        /// Copied from mydbinit once, at construction. updateprixprod reads this copy, so a change
        /// to the global setting is not seen by a screen that is already open.
        /// </summary>
        private int modeupdateproduit = mydbinit.modeupdateproduit;
        /// <summary>
        /// Starts at the workstation's current site. OnEntityChanged replaces it with the invoice's
        /// own siteid once an entity is loaded.
        /// </summary>
        private int _Mysiteid = mydbinit.mysite.siteid;
        private bool _ISnotimport = true;
        /// <summary>
        /// Uses the default factory from UnitOfWorkSource when none is passed, and hands the base
        /// class the ffactures set and the ffacturenumero selector. Docid is stored after the
        /// parameter is processed.
        /// </summary>
        protected ffactureViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null) : base(unitOfWorkFactory ?? Galvalia.departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.ffactures, x => x.ffacturenumero) {
            OnParameterChanged(parameter: parametre);
            Docid = docid;          
            // True only when the configured heightrow2 is positive. A zero or negative value gives
            // false.
            Mywidhrow2 = mydbinit.heightrow2 > 0;
        }
        public bool Mywidhrow2 { get; set; }
        [Command]
        public void ShowMyJournal(long? prid = null) {
            try {
                if (prid == null) {
                    return;
                }

                var Lepro = LookUpproduits.Where(x => x.produitid == prid).FirstOrDefault();
                if (Lepro == null) {
                    return;
                }
                var pp = new historiqueproduitView(null);
                // The dialog receives the invoice id, the fixed type id 16, a title built from the
                // product label, the product id and the current supplier id.
                pp.getparams(new Dictionary<string, object>() { { "documentid", Entity.ffactureid }, { "typeid", 16 }, { "Mytitle", "Historique Achat : " + Lepro.produitlibelle }, { "prodid", prid }, { "fournisseurid", Myfournisseurid } });
                pp.ShowDialog();
            } catch (Exception ex) {
            }
        }
        [Command]
        public void Cloner(object obj) {
            try {
                if (mydbinit.isdbcompta) {
                    return;
                }

                if (Entity.fblid != null) {
                    return;
                }

                var pp = new clonageView(new Dictionary<string, object>() { { "ffacture", Entity.ffactureid } }) {
                    WindowState = WindowState.Maximized
                };
                // When the dialog closes, myrefreshTab returns to the first tab, reloads the
                // header and navigates the detail frame again, so that cloned lines show up.
                pp.Closed += delegate {
                    myrefreshTab();
                };
                pp.ShowDialog();
            } catch (Exception ex) {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }
        /// <summary>
        /// The first load only sets _isloaded. Each later load navigates the detail frame to
        /// detailffactureView with the invoice keys, adding fblid when the invoice comes from a
        /// delivery note.
        /// </summary>
        public override void OnLoaded() {
            base.OnLoaded();
            try {
                if (!_isloaded) {
                    _isloaded = true;
                    return;
                }
                INavigationService nav = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
                var param = new Dictionary<string, object>() { { "typeid", 16 }, { "documentid", Entity.ffactureid }, { "fournisseurid", Entity.fournisseurid }, { "date", Entity.ffacturedate }, { "siteid", Entity.siteid } };
                if (Entity.fblid != null) {
                    param.Add("fblid", Entity.fblid);
                }
                nav.Navigate("detailffactureView", param, this);
            } catch (Exception exc) {
            }
        }
        [Command]
        public void ShowMasterremise() {
            try {
                long myn = 0;
                decimal T1 = 0;
                decimal T2 = 0;
                decimal T3 = 0;
                decimal T4 = 0;
                decimal G1 = 0;
                decimal G2 = 0;
                decimal G3 = 0;
                decimal tht = 0;
                string Mytype = "";
                var L1 = Entity;
                myn = L1.ffacturenumero;
                T1 = L1.totalttc;
                T3 = L1.totalnetht;
                T4 = L1.droittimbre;
                G1 = L1.remise;
                G2 = L1.vremise;
                tht = L1.totalbrutht;
                var L2 = mycontext.detffactures.Where(x => x.ffactureid == Entity.ffactureid);
                // With a discount rate set, the gross TTC is rebuilt from the line totals plus
                // stamp duty. For example, lines summing to 1200 with stamp 1 give T2 = 1201; with
                // T1 = 1081, G3 = 1201 - 1081 - 1 = 119 is the discount amount. Without a rate, T2
                // equals T1 and G3 is minus the stamp.
                if (G1 > 0) {
                    T2 = L2.Sum(x => x.totalttc) + T4;
                } else {
                    T2 = T1;
                }

                G3 = T2 - T1 - T4;
                Mytype = "Facture";
                // The sum query has already run by this point. A header number of zero still stops
                // the dialog from opening.
                if (myn == 0) {
                    return;
                }

                var mw = new masterremise();
                var vm = new masterremiseViewModel(mw);
                vm.getparams(new Dictionary<string, object>() { { "documentid", Entity.ffactureid }, { "Mytitle", Mytype + " Achat N° : " + myn.ToString() }, { "Myinitnet", T1 }, { "Myinitbrutnet", T2 }, { "Myinithtnet", T3 }, { "Myinitpremise", G1 }, { "Myinitvremise", G2 }, { "Myvremisettc", G3 }, { "typeid", 16 }, { "Myinittimbre", T4 }, { "Myinitht", tht } ,{ "Mycorrection", Entity.correction } });
                mw.DataContext = vm;
                mw.Closed += new EventHandler(Rr_Closed);
                mw.ShowDialog();
            } catch (Exception ex) {
            }
        }
        /// <summary>
        /// Reloads the header, then clears Loadeddetail so that EditOrder(0) navigates or refills
        /// the detail lines again instead of keeping the stale view.
        /// </summary>
        void Rr_Closed(object sender, EventArgs e) {
            try {
                myrefresh();
                Loadeddetail = false;
                this.EditOrder(0);
            } catch (Exception ex) {
            }
        }
        protected override void OnParameterChanged(object parameter) {
            base.OnParameterChanged(parameter);
        }
        public virtual string TileEdit { get; set; }
        /// <summary>
        /// Reloads the stored header for an existing invoice and refreshes the supplier balance and
        /// due amount. It does nothing for a new, unsaved invoice.
        /// </summary>
        public void myrefresh() {
            try {
                if (IsNew()) {
                    return;
                }
                // The current mode and site are recorded before the reload. Any comparison against
                // the reloaded entity in OnEntityChanged then starts from the values shown just
                // before, not from older ones.
                anciensiteid = Mysiteid;
                ancienmodeid = Mymodeid;
                // Both base calls use the current key. LoadEntityByKey replaces Entity with the
                // stored row, so totals written by the line-level SQL become visible.
                OnEntitySaved(Entity.ffactureid, Entity, false);
                LoadEntityByKey(Entity.ffactureid);
                // The supplier row is read without tracking, so the balance and due amount shown
                // are the values stored now.
                if (Myfournisseurid > 0) {
                    var LookUpfournisseur = mycontext.fournisseurs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid).FirstOrDefault();
                    if (LookUpfournisseur != null) {
                        MySolde = LookUpfournisseur.solde;
                        this.RaisePropertyChanged(x => x.MySolde);
                        MyEcheance = LookUpfournisseur.echeance;
                        this.RaisePropertyChanged(x => x.MyEcheance);
                    }
                }
            } catch (Exception) {
            }
        }
        /// <summary>
        /// When the payment mode has changed since the last snapshot, rewrites the tax columns of
        /// every line of the invoice. The new mode's istaxe and istva flags select one of four
        /// rules. Each rule runs in its own context and transaction and is rolled back on failure;
        /// the header is then reloaded.
        /// </summary>
        public void recalculdet() {
            try {
                // Only a known earlier mode (positive) that differs from the current one triggers
                // the rewrite. On a first load the snapshot is zero and nothing is recalculated.
                if (ancienmodeid > 0 && ancienmodeid != Mymodeid) {
                    var MymodeD = mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                    if (MymodeD != null) {
                        // With both flags set, every tax rate and amount is zeroed, and TTC values
                        // are copied from the HT ones in a single statement.
                        if (MymodeD.istaxe && MymodeD.istva) {
                            using (departmentContext context = new departmentContext()) {
                                try {
                                    context.Database.BeginTransaction();
                                    context.Database.ExecuteSqlInterpolated($"update detffactures set taxe1=0,taxe2=0,tva=0,vtaxe1=0,vtaxe2=0,vtva=0,ttc=ht,totalttc=totalht,totalttcnet=totalhtnet where ffactureid={Entity.ffactureid}");
                                    context.Database.CommitTransaction();
                                } catch (Exception ex) {
                                    context.Database.RollbackTransaction();
                                }
                            }
                        } else if (MymodeD.istva) {
                            decimal tx1, tx2, tv, vt1, vt2, TT, ts;
                            tx1 = 0;
                            tx2 = 0;
                            tv = 0;
                            vt1 = 0;
                            vt2 = 0;
                            TT = 0;
                            ts = 0;
                            using (departmentContext context = new departmentContext()) {
                                try {
                                    var Listdet = context.detffactures.Where(x => x.ffactureid == Entity.ffactureid).ToList();
                                    context.Database.BeginTransaction();
                                    foreach (var detz in Listdet) {
                                        // Rates come from the product's current purchase settings,
                                        // not from the values stored on the line.
                                        var lepro = context.produits.Where(x => x.produitid == detz.produitid).FirstOrDefault();
                                        tx1 = lepro.dcachat;
                                        tx2 = lepro.fodecachat;
                                        vt1 = (detz.totalhtnet * tx1) / 100;
                                        ts = detz.totalhtnet;
                                        vt2 = (ts * tx2) / 100;
                                        ts = ts * (1 + (tx2 / 100) + (tx1 / 100));
                                        TT = detz.totalht + vt1 + vt2;
                                        decimal ttc = (detz.ht) * (1 + tx1 / 100 + tx2 / 100);
                                        context.Database.ExecuteSqlInterpolated($"update detffactures set taxe1={tx1},taxe2={tx2},tva=0,vtaxe1={vt1},vtaxe2={vt2},vtva=0,ttc={ttc},totalttc={TT},totalttcnet={ts} where detffactureid={detz.detffactureid} ");
                                    }

                                    context.Database.CommitTransaction();
                                } catch (Exception) {
                                    context.Database.RollbackTransaction();
                                }
                            }
                        } else if (MymodeD.istaxe) {
                            decimal tv, tx1, tx2, tv1, vt1, vt2, TT, ts;
                            tv = 0;
                            tx1 = 0;
                            tx2 = 0;
                            tv1 = 0;
                            vt1 = 0;
                            vt2 = 0;
                            TT = 0;
                            ts = 0;
                            using (departmentContext context = new departmentContext()) {
                                try {
                                    var Listdet = context.detffactures.Where(x => x.ffactureid == Entity.ffactureid).ToList();
                                    context.Database.BeginTransaction();
                                    foreach (var detz in Listdet) {
                                        var lepro = context.produits.Where(x => x.produitid == detz.produitid).FirstOrDefault();
                                        tv = 0;
                                        tx1 = 0;
                                        tx2 = 0;
                                        ts = detz.totalhtnet;
                                        vt1 = 0;
                                        tv1 = lepro.tvaachat;
                                        vt2 = ts * tv1 / 100;
                                        ts = ts * (1 + tv1 / 100);
                                        TT = detz.totalht + vt2;
                                        decimal ttc = (detz.ht) * (1 + tv1 / 100);
                                        context.Database.ExecuteSqlInterpolated($"update detffactures set taxe1={tv},taxe2={tx1},tva={tv1},vtaxe1={vt1},vtaxe2={tx2},vtva={vt2},ttc={ttc},totalttc={TT},totalttcnet={ts} where detffactureid={detz.detffactureid} ");
                                    }

                                    context.Database.CommitTransaction();
                                } catch (Exception ex) {
                                    context.Database.RollbackTransaction();
                                    // Unlike the other branches, a failure here is also shown to
                                    // the user after the rollback.
                                    DXMessageBox.Show(ex.Message);
                                }
                            }
                        } else {
                            // Neither flag is set: dc and fodec apply first and tva is charged on
                            // the result. For totalhtnet 100, dc 1, fodec 1 and tva 19, the base
                            // becomes 102, vtva = 102 × 19% = 19.38, totalttcnet = 121.38 and
                            // totalttc = totalht + 21.38.
                            decimal tx1, tx2, tv, vt1, vt2, TT, tv1, vt22, ts;
                            tx1 = 0;
                            tx2 = 0;
                            tv = 0;
                            vt1 = 0;
                            vt2 = 0;
                            vt22 = 0;
                            TT = 0;
                            tv1 = 0;
                            ts = 0;
                            using (departmentContext context = new departmentContext()) {
                                try {
                                    var Listdet = context.detffactures.Where(x => x.ffactureid == Entity.ffactureid).ToList();
                                    context.Database.BeginTransaction();
                                    foreach (var detz in Listdet) {
                                        var lepro = context.produits.Where(x => x.produitid == detz.produitid).FirstOrDefault();
                                        tx1 = lepro.dcachat;
                                        tx2 = lepro.fodecachat;
                                        tv1 = lepro.tvaachat;
                                        vt1 = (detz.totalhtnet * tx1) / 100;
                                        vt2 = (detz.totalhtnet * tx2) / 100;
                                        ts = detz.totalhtnet;
                                        ts = ts * (1 + (tx2 / 100) + (tx1 / 100));
                                        vt22 = (ts * tv1) / 100;
                                        ts = ts * (1 + tv1 / 100);
                                        TT = detz.totalht + vt1 + vt2 + vt22;
                                        // Unit TTC compounds the same way. For ht 10 with the
                                        // rates above, 10 × 1.02 × 1.19 = 12.138.
                                        decimal ttc = (detz.ht) * (1 + tx1 / 100 + tx2 / 100) * (1 + tv1 / 100);
                                        context.Database.ExecuteSqlInterpolated($"update detffactures set taxe1={tx1},taxe2={tx2},tva={tv1},vtaxe1={vt1},vtaxe2={vt2},vtva={vt22},ttc={ttc},totalttc={TT},totalttcnet={ts} where detffactureid={detz.detffactureid} ");
                                    }

                                    context.Database.CommitTransaction();
                                } catch (Exception ex) {
                                    context.Database.RollbackTransaction();
                                }
                            }
                        }
                    }
                }

                // The header is reloaded even when the mode did not change, so its totals reflect
                // any rewritten lines.
                myrefresh();
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        public bool Showsite { get; set; }
        /// <summary>
        /// Shows the invoice-type selector. OnEntityChanged sets it from whether a default
        /// typefactureid is configured.
        /// </summary>
        public bool Showtypefacture {
            get {
                return _Showtypefacture;
            }

            set {
                _Showtypefacture = value;
                this.RaisePropertyChanged(vm => vm.Showtypefacture);
            }
        }
        /// <summary>
        /// True while the invoice is new. OnEntityChanged resets it on every entity change.
        /// </summary>
        public bool Mystate {
            get {
                return _Mystate;
            }

            set {
                _Mystate = value;
                this.RaisePropertyChanged(vm => vm.Mystate);
            }
        }
        private bool _Calcfraistva = false;
        /// <summary>
        /// Decides whether fraistva enters the global landed amount. Setting a new value recomputes
        /// Mymontantglobal, and its setter then updates the global coefficient.
        /// </summary>
        public bool Calcfraistva {
            get {
                return _Calcfraistva;
            }

            set {
                if (_Calcfraistva == value) {
                    return;
                }

                _Calcfraistva = value;
                this.RaisePropertyChanged(vm => vm.Calcfraistva);
                try {
                    // Global amount = foreign-currency TTC × exchange rate + the selected charges.
                    // For totalttcdevise 1000, cours 3.2 and charges of 400, the result is 3600.
                    Mymontantglobal = Entity.totalttcdevise * Entity.cours + ((Calcavanceimpot ? Entity.avanceimpot : 0) + Entity.fraisdivers + Entity.fraisdouane + Entity.fraistransit + Entity.fraistransport + (Calcfraistva ? Entity.fraistva : 0));
                    this.RaisePropertyChanged(vm => vm.Mymontantglobal);
                } catch (Exception) {
                }
            }
        }
        private bool _Calcavanceimpot = false;
        /// <summary>
        /// Decides whether avanceimpot enters the global landed amount. The recomputation follows
        /// the same rule as Calcfraistva.
        /// </summary>
        public bool Calcavanceimpot {
            get {
                return _Calcavanceimpot;
            }

            set {
                if (_Calcavanceimpot == value) {
                    return;
                }

                _Calcavanceimpot = value;
                this.RaisePropertyChanged(vm => vm.Calcavanceimpot);
                try {
                    Mymontantglobal = Entity.totalttcdevise * Entity.cours + ((Calcavanceimpot ? Entity.avanceimpot : 0) + Entity.fraisdivers + Entity.fraisdouane + Entity.fraistransit + Entity.fraistransport + (Calcfraistva ? Entity.fraistva : 0));
                    this.RaisePropertyChanged(vm => vm.Mymontantglobal);
                } catch (Exception) {
                }
            }
        }
        public GridControl Mygriddet { get; set; }
        private long? _Myproduitid = default;
        public long? Myproduitid {
            get {
                return _Myproduitid;
            }

            set {
                if (_Myproduitid == value) {
                    return;
                }

                _Myproduitid = value;
                this.RaisePropertyChanged(x => x.Myproduitid);
            }
        }
        private bool _Isedit;
        /// <summary>
        /// The getter recomputes the value from IsNew on every read, so the stored field only
        /// matters for the change check in the setter.
        /// </summary>
        public bool Isedit {
            get {
                _Isedit = !IsNew();
                return _Isedit;
            }

            set {
                if (_Isedit == value) {
                    return;
                }

                _Isedit = value;
                this.RaisePropertyChanged(x => x.Isedit);
            }
        }
        public bool Isnondeclare { get; set; }
        /// <summary>
        /// Returns the stock quantity of a product at the current site as qtestock plus qtestock2,
        /// or 0 when no row is found or the query fails. When id2 is given, the match is also
        /// restricted to that produit2id.
        /// </summary>
        private decimal getstockbyid(long id, long? id2 = null) {
            try {
                var Myst = mycontext.stocks.AsNoTracking().Where(x => x.produitid == id && x.siteid == Mysiteid && (id2 != null ? x.produit2id == id2 : true)).FirstOrDefault();
                if (Myst != null) {
                    return Myst.qtestock + Myst.qtestock2;
                }
            } catch (Exception) { }
            return 0;
        }
        public produitsview SelectedProduct { get; set; }
        /// <summary>
        /// Fills an entry row vv from a purchasable product. The path depends on the settings: the
        /// size/colour editor, the plain fill with an optional packaging dialog, or a reset of vv
        /// when the id is not in LookUpproduits.
        /// </summary>
        public void getproduitbyid(long? id, in Detailvente vv) {
            try {
                if (vv == null) {
                    return;
                }

                var Lepro = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();
                if (Lepro != null) {
                    // In last-supplier-price mode, the newest purchase of this product from this
                    // supplier (remise below 100, modedocid 6 or 8) overrides the cached purchase
                    // price and discount.
                    if (mydbinit.modedernierprixfrs == 1) {
                        var Mydernier = mycontext.vdetventeachats.Where(x => x.produitid == id && x.fournisseurid == Myfournisseurid && x.remise < 100 && (x.modedocid == 6 || x.modedocid == 8)).OrderByDescending(x => x.datedocument).FirstOrDefault();
                        if (Mydernier != null) {
                            decimal ht = 0, rem = 0;
                            // The unit price is the line total over its quantity, for example 500
                            // / 5 = 100. A zero quantity gives 0, and the override is skipped when
                            // the price is not positive.
                            ht = Mydernier.qteachat > 0 ? Mydernier.totalhtachat / Mydernier.qteachat : 0;
                            rem = Mydernier.remise;
                            if (ht > 0) {
                                // The override is written into the cached produitsview object, so
                                // it persists in LookUpproduits for later lookups on this screen.
                                Lepro.ht_achat = ht;
                                Lepro.remise_achat = rem;
                            }
                        }
                    }
                    // With size/colour management on, the multi-entry editor handles the product
                    // and vv is not filled. When the editor closes, Me_Closed refills the grid and
                    // reloads the header.
                    if (mydbinit.Istaillecouleur) {
                        var pp = new editmultiple(Entity.ffacturedate, 16, Lepro.produitid, Entity.ffactureid, true, true, Mysiteid, null, 0, Lepro, false, null);
                        pp.Closed += Me_Closed;
                        pp.ShowDialog();
                        return;
                    } else {
                        SelectedProduct = Lepro;                      
                        if (!mydbinit.Istaillecouleur) {
                            var myst = mycontext.stocks.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.siteid == Mysiteid).FirstOrDefault();
                            if (myst != null) {
                                vv.qtestock = myst.qtestock;
                            }
                        }
                        Myproduitid = Lepro.produitid;
                        vv.produitid = Myproduitid ?? null;
                        vv.libelle = Lepro.produitlibelle;
                        vv.code = Lepro.produitcode;
                        vv.reference = Lepro.reference;
                        vv.dc = Lepro.dcachat;
                        vv.fodec = Lepro.fodecachat;
                        vv.tva = Lepro.tvaachat;
                        vv.prixht = Lepro.ht_achat;
                        vv.remise = Lepro.remise_achat;
                        vv.remise2 = 0;
                        vv.remise3 = 0;
                        // Gross TTC price: ht × (1 + (dc + fodec)/100) × (1 + tva/100). For ht
                        // 100, dc 1, fodec 1 and tva 19, that is 100 × 1.02 × 1.19 = 121.38.
                        vv.prixttc = Lepro.ht_achat * (1 + (Lepro.dcachat + Lepro.fodecachat) / 100) * (1 + Lepro.tvaachat / 100);
                        vv.taxefamilleid = Lepro.taxefamilleid;
                        vv.qte = 1;
                        vv.totalht = Lepro.ht_achat;
                        // The quantity starts at 1, so the totals equal the unit prices. With
                        // remise_achat 10, totalhtnet = 90 and totalttcnet = 90 × 1.02 × 1.19 =
                        // 109.242.
                        vv.totalhtnet = vv.totalht * (1 - Lepro.remise_achat / 100);
                        vv.totalttc = vv.prixttc;
                        vv.totalttcnet = Lepro.ht_achat * (1 - Lepro.remise_achat / 100) * (1 + (Lepro.dcachat + Lepro.fodecachat) / 100) * (1 + Lepro.tvaachat / 100);
                        vv.prixttcnet = vv.totalttcnet;
                        // This replaces the stock read a few lines above with the sum of both
                        // stock quantities for the site.
                        vv.qtestock = getstockbyid(Lepro.produitid);
                        // A positive packing quantity opens the discount dialog with it. The
                        // dialog's Closed event refills the grid and the header.
                        if (Lepro.qtecolisage > 0) {
                            var d = new editremiseView(Entity, vv, this, 16, true, Lepro.qtecolisage);
                            d.Closed += Me_Closed;
                            mydbinit.Showwindow(d);
                        }
                    }
                } else {
                    // An unknown id clears the selected product and zeroes every field of vv.
                    Myproduitid = null;
                    vv.produitid = null;
                    vv.libelle = "";
                    vv.code = "";
                    vv.reference = "";
                    vv.dc = 0;
                    vv.fodec = 0;
                    vv.tva = 0;
                    vv.prixht = 0;
                    vv.remise = 0;
                    vv.remise2 = 0;
                    vv.remise3 = 0;
                    vv.prixttc = 0;
                    vv.taxefamilleid = 0;
                    vv.totalht = 0;
                    vv.totalhtnet = 0;
                    vv.totalttc = 0;
                    vv.totalttcnet = 0;
                    vv.qtestock = 0;
                    vv.prixttcnet = 0;
                }
            } catch (Exception) {
            }
        }
        /// <summary>
        /// Shared close handler for the line dialogs: the grid is refilled first, then the header
        /// is reloaded.
        /// </summary>
        private void Me_Closed(object sender, EventArgs e) {
            try {
                remplirgriddet();
                myrefresh();
            } catch (Exception) {
            }
        }
        /// <summary>
        /// Resolves typed text to Myproduitid. Empty text clears the selection, and text that
        /// matches nothing leaves the previous selection in place.
        /// </summary>
        public void setproduitbycode(string code) {
            bool resutlT;
            try {
                if (string.IsNullOrEmpty(code)) {
                    Myproduitid = null;
                } else {
                    resutlT = long.TryParse(code, out long resuclt);
                    // Matches case-insensitively on product code, reference or barcode2. When the
                    // text parses as a number, it also matches the product id, so "42" can hit
                    // code "42" or id 42.
                    var Lepro = LookUpproduits.Where(x => x.produitcode.ToLower() == code.ToLower() || (x.reference != null && x.reference.ToLower() == code.ToLower()) || (x.barcode2 != null && x.barcode2.ToLower() == code.ToLower()) || (resutlT && x.produitid == resuclt)).FirstOrDefault();
                    if (Lepro != null) {
                        Myproduitid = Lepro.produitid;
                    }
                }
            } catch (Exception) {
            }
        }
        private System.Collections.ObjectModel.ObservableCollection<produitsview> _LookUpproduits;
        /// <summary>
        /// Loaded lazily on first read with all isachat products ordered by code, without tracking.
        /// The list stays cached until remplirproduit replaces it.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<produitsview> LookUpproduits {
            get {
                if (_LookUpproduits == null) {
                    _LookUpproduits = new System.Collections.ObjectModel.ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isachat).OrderBy(v => v.produitcode));
                }

                return _LookUpproduits;
            }

            set {
                if (_LookUpproduits == value) {
                    return;
                }

                _LookUpproduits = value;
                this.RaisePropertyChanged(x => x.LookUpproduits);
            }
        }
        /// <summary>
        /// Rebuilds the purchasable product list from the database, for example after a product has
        /// been created from this screen.
        /// </summary>
        public void remplirproduit() {
            try {
                LookUpproduits = new System.Collections.ObjectModel.ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isachat).OrderBy(v => v.produitcode));
                this.RaisePropertyChanged(x => x.LookUpproduits);
            } catch (Exception ex) {
            }
        }
        /// <summary>
        /// Deletes one detail line of this invoice by raw SQL in a transaction, then refills the
        /// grid and reloads the header. Nothing is deleted in accounting-database mode.
        /// </summary>
        public void deleterowdet(long id, long prodidparent = 0) {
            try {
                if (mydbinit.isdbcompta) {
                    return;
                }

                using (departmentContext context = new departmentContext ()) {
                    try {
                        context.Database.BeginTransaction();
                        // With a parent product id, every line of that product in the invoice is
                        // removed along with the given line.
                        if (prodidparent > 0) {
                            context.Database.ExecuteSqlInterpolated($"delete from detffactures where ffactureid={Entity.ffactureid} and (detffactureid={id} or produitid={prodidparent})");
                        } else {
                            context.Database.ExecuteSqlInterpolated($"delete from detffactures where ffactureid={Entity.ffactureid} and detffactureid={id}");
                        }

                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    } catch (Exception ex) {
                        context.Database.RollbackTransaction();
                    }
                }

                remplirgriddet();
                myrefresh();
            } catch (Exception) {
            }
        }
        /// <summary>
        /// Adds a detail line. When quantity grouping is on and the product is already present, it
        /// asks to merge; otherwise it inserts a new row and then pushes prices to the product.
        /// Nothing is written in accounting-database mode.
        /// </summary>
        public void addrowdet(Detailvente rr) {
            try {
                if (mydbinit.isdbcompta) {
                    return;
                }

                // Grouping applies unless moderegroupeqte is 1. Only rows that already have a
                // database id count as existing.
                if (mydbinit.isregroupeqte && mydbinit.moderegroupeqte != 1) {
                    var Mydet = Listedets.Where(x => x.produitid == rr.produitid && x.id != null).FirstOrDefault();
                    if (Mydet != null) {
                        if (DXMessageBox.Show("Confirmation", "Article existe déja Voulez vous Continuer ?", MessageBoxButton.YesNo) != MessageBoxResult.Yes) {
                            remplirgriddet();
                            return;
                        }

                        // The merged quantity drives every total. For an existing qte of 2 plus 3
                        // at prixht 10 with remise 10, totalht = 50 and totalhtnet = 45; remise3
                        // does not enter these totals.
                        Mydet.qte = Mydet.qte + rr.qte;
                        Mydet.totalht = Mydet.qte * Mydet.prixht;
                        Mydet.totalhtnet = Mydet.totalht * (1 - Mydet.remise / 100) * (1 - Mydet.remise2 / 100);
                        Mydet.totalttc = Mydet.prixttc * Mydet.qte;
                        Mydet.totalttcnet = Mydet.totalttc * (1 - Mydet.remise / 100) * (1 - Mydet.remise2 / 100);
                        Mydet.prixttcnet = Mydet.prixttc * (1 - Mydet.remise / 100) * (1 - Mydet.remise2 / 100);
                        // The merged row is saved through editrowdet, which also reloads the
                        // header and may update the product prices.
                        editrowdet(Mydet);
                        remplirgriddet();
                        return;
                    }
                }
                bool saved = false;
                using (departmentContext context = new departmentContext()) {
                    try {
                        // Tax amounts follow the compound rule. For totalhtnet 90, dc 1, fodec 1
                        // and tva 19: Vtaxe1 = 0.9, Vtaxe2 = 0.9 and Vtva = 90 × 1.02 × 0.19 =
                        // 17.442.
                        decimal Vtva = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                        decimal Vtaxe1 = rr.totalhtnet * (rr.dc / 100);
                        decimal Vtaxe2 = rr.totalhtnet * (rr.fodec / 100);
                        // Listedets is sorted by ordre descending, so its first row holds the
                        // highest order. The new line gets that value + 1, or 1 on an empty list,
                        // which places it at the top.
                        var Dlt = Listedets.FirstOrDefault();
                        int Mmax = 1;
                        if (Dlt != null) {
                            Mmax = Dlt.ordre + 1;
                        }

                        // rr.produitid.Value throws when no product was chosen, and that exception
                        // is reported by the inner catch.
                        context.detffactures.Add(new detffacture() { ffactureid = Entity.ffactureid, produitid = rr.produitid.Value, produit2id = rr.produit2id, taxefamilleid = rr.taxefamilleid, qte = rr.qte, ht = rr.prixht, ttc = rr.prixttc, totalht = rr.totalht, totalhtnet = rr.totalhtnet, totalttc = rr.totalttc, totalttcnet = rr.totalttcnet, remise = rr.remise, remise2 = rr.remise2, remise3 = rr.remise3, tva = rr.tva, vtva = Vtva, taxe1 = rr.dc, vtaxe1 = Vtaxe1, taxe2 = rr.fodec, vtaxe2 = Vtaxe2, siteid = Mysiteid, date = Entity.ffacturedate, description = rr.description, ordre = Mmax, prodid= rr.prodid });
                        context.SaveChanges();
                        saved = true;
                    }
                    catch (Exception ex) {
                        DXMessageBox.Show(ex.Message);
                    }
                }

                remplirgriddet();
                myrefresh();
                // Product prices are updated only after the grid and the header have been
                // refreshed, and only when the line was stored.
                if (saved) {
                    updateprixprod(rr);
                }
            } catch (Exception) {
            }
        }
        /// <summary>
        /// Writes an entry row back to its stored detail line, recomputing the three tax amounts
        /// with the same compound rule as addrowdet. It then reloads the header and passes the row
        /// to updateprixprod. Nothing is written in accounting-database mode.
        /// </summary>
        public void editrowdet(Detailvente rr) {
            try {
                if (mydbinit.isdbcompta) {
                    return;
                }

                using (departmentContext context = new departmentContext()) {
                    try {
                        decimal Vtva = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                        decimal Vtaxe1 = rr.totalhtnet * (rr.dc / 100);
                        decimal Vtaxe2 = rr.totalhtnet * (rr.fodec / 100);
                        // The line must belong to this invoice. An id from another invoice finds
                        // nothing, and nothing is saved.
                        var Ldet = context.detffactures.Where(x => x.detffactureid == rr.id && x.ffactureid == Entity.ffactureid).FirstOrDefault();
                        if (Ldet != null) {
                            Ldet.vtva = Vtva;
                            Ldet.vtaxe1 = Vtaxe1;
                            Ldet.vtaxe2 = Vtaxe2;
                            Ldet.qte = rr.qte;
                            Ldet.ht = rr.prixht;
                            Ldet.ttc = rr.prixttc;
                            Ldet.totalht = rr.totalht;
                            Ldet.totalhtnet = rr.totalhtnet;
                            Ldet.totalttc = rr.totalttc;
                            Ldet.totalttcnet = rr.totalttcnet;
                            Ldet.ttcnet = rr.prixttcnet;
                            Ldet.remise = rr.remise;
                            Ldet.remise2 = rr.remise2;
                            Ldet.remise3 = rr.remise3;
                            Ldet.remiseglobal = rr.remiseg;
                            Ldet.description = rr.description;
                            // Setting the state to Modified makes SaveChanges write every mapped
                            // column of the row, not only the ones assigned above.
                            context.detffactures.Attach(Ldet);
                            context.Entry(Ldet).State = EntityState.Modified;
                            context.SaveChanges();
                        }
                    }
                    catch (Exception) {
                    }
                }
                myrefresh();
                updateprixprod(rr);
            } catch (Exception) {
            }
        }
        /// <summary>
        /// Renumbers ordre from the grid order: with three rows shown, the first gets 3, the next 2
        /// and the last 1. The displayed order therefore becomes the stored order; the grid is then
        /// refilled.
        /// </summary>
        public void Rorder(int Mytypeid) {
            try {
                if (!Listedets.Any()) {
                    return;
                }

                using (departmentContext context = new departmentContext()) {
                    try {
                        var Mylist = Listedets;
                        int imax = Mylist.Count;
                        context.Database.BeginTransaction();
                        foreach (var xx in Mylist) {
                            context.Database.ExecuteSqlInterpolated($"update detffactures set ordre={imax} where detffactureid={xx.id} ");
                            imax = imax - 1;
                        }

                        context.Database.CommitTransaction();
                    } catch (Exception) {
                        context.Database.RollbackTransaction();
                    }
                }

                remplirgriddet();
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private System.Collections.ObjectModel.ObservableCollection<Detailvente> _Listedets;
        public System.Collections.ObjectModel.ObservableCollection<Detailvente> Listedets {
            get {
                return _Listedets;
            }

            set {
                if (_Listedets == value) {
                    return;
                }

                _Listedets = value;
                this.RaisePropertyChanged(x => x.Listedets);
            }
        }
        /// <summary>
        /// For a new invoice, binds an empty list. Otherwise it reloads the lines from
        /// detffactureviews, shaped by Detailvente.GetInfoffacture and the display mode, and sorts
        /// them by ordre descending.
        /// </summary>
        public void remplirgriddet() {
            try {
                if (IsNew()) {
                    Listedets = new System.Collections.ObjectModel.ObservableCollection<Detailvente>();
                    Mygriddet.ItemsSource = Listedets;
                    return;
                } else {
                    if (Mygriddet != null) {
                        // The grid is unbound before the collection is replaced, then bound to the
                        // new instance.
                        Mygriddet.ItemsSource = null;
                    }

                    Listedets = new System.Collections.ObjectModel.ObservableCollection<Detailvente>(Detailvente.GetInfoffacture(mycontext.detffactureviews.AsNoTracking().Where(x => x.documentid == Entity.ffactureid), mydbinit.modeaffichedetdocument).OrderByDescending(x => x.ordre).ToList());
                    if (Mygriddet != null) {
                        Mygriddet.ItemsSource = Listedets;
                    }
                }
            } catch (Exception) {
            }
        }
        /// <summary>
        /// Pushes the purchase price of a line into the product record; how depends on
        /// modeupdateproduit. Lines with a discount of 100 or more and unknown products are
        /// skipped. Each mode writes in its own transaction.
        /// </summary>
        private void updateprixprod(Detailvente rr) {
            try {
                if (rr == null) {
                    return;
                }
                if (rr.remise >= 100) {
                    return;
                }
                var Lepro = mycontext.produits.AsNoTracking().Where(x => x.produitid == rr.produitid).FirstOrDefault();
                if (Lepro == null) {
                    return;
                }
                decimal Ch, Ch2;
                Ch = 0;
                Ch2 = 0;
                // Ch is the net cost after the three cascading discounts, plus dc and fodec. For
                // prixht 100, remise 10, remise2 10 and dc + fodec = 2: r = 81 and Ch = 82.62.
                Ch = rr.prixht * (1 - rr.remise / 100) * (1 - rr.remise2 / 100) * (1 - rr.remise3 / 100) * (1 + (rr.dc + rr.fodec) / 100);
                var r = rr.prixht * (1 - rr.remise / 100) * (1 - rr.remise2 / 100) * (1 - rr.remise3 / 100);
                decimal ht = rr.prixht;
                decimal Ch1 = rr.prixttc;
                // The three discounts are folded into one equivalent rate. With r = 81 on ht 100,
                // remise = (1 - 0.81) × 100 = 19; a zero ht gives 0.
                decimal remise = ht > 0 ? (1 - r / ht) * 100 : 0;
                // With modemarge 2, margins and sale prices are based on the gross purchase price
                // instead of the net cost.
                if (mydbinit.modemarge == 2) {
                    Ch2 = rr.prixht;
                }
                else {
                    Ch2 = Ch;
                }

                if (modeupdateproduit > 0) {
                    // Mode 1 keeps the sale prices and recomputes both margins from them. The
                    // supplier is also written when modeupdatefrsproduit is positive.
                    if (modeupdateproduit == 1) {
                        using (departmentContext context = new departmentContext()) {
                            try {
                                decimal Chttc = ht * (1 - remise / 100) * (1 + (Lepro.dcachat + Lepro.fodecachat) / 100) * (1 + Lepro.tvaachat / 100);
                                // With prixrevientttc, both the cost and the margin base become
                                // the TTC purchase price.
                                if (mydbinit.prixrevientttc) {
                                    Ch = Chttc;
                                    Ch2 = Chttc;
                                }

                                // Margin % = (net sale price - base) / base × 100. For ht_vente
                                // 120 with no sale discount and base 100, p7 = 20; a zero base
                                // gives 0.
                                decimal m1 = (Lepro.ht_vente * (1 - Lepro.remise_vente / 100)) - Ch2;
                                decimal p7 = 0;
                                if (Ch2 != 0) {
                                    p7 = m1 / Ch2 * 100;
                                } else {
                                    p7 = 0;
                                }

                                decimal m2 = (Lepro.ht_vente2 * (1 - Lepro.remise_vente2 / 100)) - Ch2;
                                decimal p8 = 0;
                                if (Ch != 0) {
                                    p8 = m2 / Ch2 * 100;
                                } else {
                                    p8 = 0;
                                }

                                context.Database.BeginTransaction();
                                if (mydbinit.modeupdatefrsproduit > 0) {
                                    context.Database.ExecuteSqlInterpolated($"update produits set fournisseurid={Myfournisseurid},cout_revient={Ch},prix_revient={Ch},ht_achat={ht},pmarge2={p8},pmarge={p7},remise_achat={remise},ttc_achat={Chttc} where produitid={Lepro.produitid}");
                                } else {
                                    context.Database.ExecuteSqlInterpolated($"update produits set cout_revient={Ch},prix_revient={Ch},ht_achat={ht},pmarge2={p8},pmarge={p7},remise_achat={remise},ttc_achat={Chttc} where produitid={Lepro.produitid}");
                                }

                                context.Database.CommitTransaction();
                            } catch (Exception) {
                                context.Database.RollbackTransaction();
                            }
                        }
                    } else if (modeupdateproduit == 3) {
                        using (departmentContext context = new departmentContext()) {
                            try {
                                decimal Chttc = ht * (1 - remise / 100) * (1 + (Lepro.dcachat + Lepro.fodecachat) / 100) * (1 + Lepro.tvaachat / 100);
                                if (mydbinit.prixrevientttc) {
                                    Ch = Chttc;
                                }

                                // Negative stored margins are treated as zero, so the sale price
                                // is never set below cost by this rule.
                                decimal p1 = Lepro.pmarge;
                                if (p1 <= 0) {
                                    p1 = 0;
                                }

                                decimal p2 = Lepro.pmarge2;
                                if (p2 <= 0) {
                                    p2 = 0;
                                }

                                // Sale HT = cost × (1 + margin/100). For Ch 80 and pmarge 25, VH1
                                // = 100, and TTC then applies the sale discount and the sale
                                // taxes.
                                decimal pp1 = Ch * p1 / 100;
                                decimal pp2 = Ch * p2 / 100;
                                decimal VH1 = Ch + pp1;
                                decimal VT1 = VH1 * (1 - Lepro.remise_vente / 100) * (1 + (Lepro.dcvente + Lepro.fodecvente) / 100) * (1 + Lepro.tvavente / 100);
                                decimal VH2 = Ch + pp2;
                                decimal VT2 = VH2 * (1 - Lepro.remise_vente2 / 100) * (1 + (Lepro.dcvente + Lepro.fodecvente) / 100) * (1 + Lepro.tvavente / 100);
                                context.Database.BeginTransaction();
                                context.Database.ExecuteSqlInterpolated($"update produits set fournisseurid={Myfournisseurid},cout_revient={Ch},prix_revient={Ch},ht_achat={ht},pmarge={p1},pmarge2={p2},remise_achat={remise},ttc_achat={Chttc},ht_vente={VH1},ttc_vente={VT1},ht_vente2={VH2},ttc_vente2={VT2} where produitid={Lepro.produitid}");
                                context.Database.CommitTransaction();
                            } catch (Exception) {
                                context.Database.RollbackTransaction();
                            }
                        }
                    } else if (modeupdateproduit == 33) {
                        using (departmentContext context = new departmentContext()) {
                            try {
                                decimal Chttc = ht * (1 + (Lepro.dcachat + Lepro.fodecachat) / 100) * (1 + Lepro.tvaachat / 100);
                                decimal p1 = Lepro.pmarge;
                                if (p1 <= 0) {
                                    p1 = 0;
                                }

                                decimal p2 = Lepro.pmarge2;
                                if (p2 <= 0) {
                                    p2 = 0;
                                }

                                decimal pp1 = Ch2 * p1 / 100;
                                decimal pp2 = Ch2 * p2 / 100;
                                decimal VH1 = Ch2 + pp1;
                                decimal VT1 = VH1 * (1 - Lepro.remise_vente / 100) * (1 + Lepro.dcvente / 100) * (1 + Lepro.fodecvente / 100) * (1 + Lepro.tvavente / 100);
                                // For products flagged prixarrondi, when mycalcul.arrondi005
                                // changes the TTC price, the rounded TTC is kept to three
                                // decimals. HT and the margin are then derived back from it, so
                                // the stored margin matches the rounded price.
                                if (Lepro.prixarrondi) {
                                    decimal T1 = mycalcul.arrondi005(VT1);

                                    if (T1 != VT1) {
                                        VT1 = Math.Round(T1, 3);
                                        VH1 = VT1 / ((1 - Lepro.remise_vente / 100) * (1 + Lepro.dcvente / 100) * (1 + Lepro.fodecvente / 100) * (1 + Lepro.tvavente / 100));
                                        decimal marge = VH1 * (1 - Lepro.remise_vente / 100) - Ch2;
                                        p1 = Ch2 > 0 ? marge / Ch2 * 100 : 0;
                                    }
                                }

                                decimal VH2 = Ch2 + pp2;
                                decimal VT2 = VH2 * (1 - Lepro.remise_vente2 / 100) * (1 + Lepro.dcvente / 100) * (1 + Lepro.fodecvente / 100) * (1 + Lepro.tvavente / 100);
                                if (Lepro.prixarrondi) {
                                    decimal T1 = mycalcul.arrondi005(VT2);

                                    if (T1 != VT2) {
                                        VT2 = Math.Round(T1, 3);
                                        VH2 = VT2 / ((1 - Lepro.remise_vente2 / 100) * (1 + Lepro.dcvente / 100) * (1 + Lepro.fodecvente / 100) * (1 + Lepro.tvavente / 100));
                                        decimal marge = VH2 * (1 - Lepro.remise_vente2 / 100) - Ch2;
                                        p2 = Ch2 > 0 ? marge / Ch2 * 100 : 0;
                                    }
                                }

                                context.Database.BeginTransaction();
                                context.Database.ExecuteSqlInterpolated($"update produits set fournisseurid={Myfournisseurid},cout_revient={Ch},prix_revient={Ch},ht_achat={ht},pmarge={p1},pmarge2={p2},remise_achat=0,ttc_achat={Chttc},ht_vente={VH1},ttc_vente={VT1},ht_vente2={VH2},ttc_vente2={VT2} where produitid={Lepro.produitid}");
                                context.Database.CommitTransaction();
                            } catch (Exception) {
                                context.Database.RollbackTransaction();
                            }
                        }
                    } else if (modeupdateproduit == 4) {
                        if (DXMessageBox.Show("Confirmation", "Voulez vous mettre à jour les Prix dans Fiche article ?", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                            using (departmentContext context = new departmentContext()) {
                                try {
                                    decimal Chttc = ht * (1 - remise / 100) * (1 + (Lepro.dcachat + Lepro.fodecachat) / 100) * (1 + Lepro.tvaachat / 100);
                                    decimal p1 = Lepro.pmarge;
                                    if (p1 <= 0) {
                                        p1 = 0;
                                    }

                                    decimal p2 = Lepro.pmarge2;
                                    if (p2 <= 0) {
                                        p2 = 0;
                                    }

                                    decimal pp1 = Ch * p1 / 100;
                                    decimal pp2 = Ch * p2 / 100;
                                    decimal VH1 = Ch + pp1;
                                    decimal VT1 = VH1 * (1 - Lepro.remise_vente / 100) * (1 + (Lepro.dcvente + Lepro.fodecvente) / 100) * (1 + Lepro.tvavente / 100);
                                    decimal VH2 = Ch + pp2;
                                    decimal VT2 = VH2 * (1 - Lepro.remise_vente2 / 100) * (1 + (Lepro.dcvente + Lepro.fodecvente) / 100) * (1 + Lepro.tvavente / 100);
                                    context.Database.BeginTransaction();
                                    context.Database.ExecuteSqlInterpolated($"update produits set fournisseurid={Myfournisseurid},cout_revient={Ch},prix_revient={Ch},ht_achat={ht},pmarge={p1},pmarge2={p2},remise_achat={remise},ttc_achat={Chttc},ht_vente={VH1},ttc_vente={VT1},ht_vente2={VH2},ttc_vente2={VT2} where produitid={Lepro.produitid}");
                                    context.Database.CommitTransaction();
                                } catch (Exception) {
                                    context.Database.RollbackTransaction();
                                }
                            }
                        }
                    }
                    else if (modeupdateproduit == 2) {
                        if (DXMessageBox.Show("Confirmation", "Voulez vous mettre à jour les Prix dans Fiche article ?", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                            using (departmentContext context = new departmentContext()) {
                                try {
                                    decimal Chttc = ht * (1 - remise / 100) * (1 + (Lepro.dcachat + Lepro.fodecachat) / 100) * (1 + Lepro.tvaachat / 100);
                                    decimal m1 = (Lepro.ht_vente * (1 - Lepro.remise_vente / 100)) - Ch;
                                    decimal p7 = 0;
                                    if (Ch != 0) {
                                        p7 = m1 / Ch * 100;
                                    } else {
                                        p7 = 0;
                                    }

                                    decimal m2 = (Lepro.ht_vente2 * (1 - Lepro.remise_vente2 / 100)) - Ch;
                                    decimal p8 = 0;
                                    if (Ch != 0) {
                                        p8 = m2 / Ch * 100;
                                    } else {
                                        p8 = 0;
                                    }

                                    context.Database.BeginTransaction();
                                    context.Database.ExecuteSqlInterpolated($"update produits set fournisseurid={Myfournisseurid},cout_revient={Ch},prix_revient={Ch},ht_achat={ht},pmarge={p7},pmarge2={p8},remise_achat={remise},ttc_achat={Chttc} where produitid={Lepro.produitid}");
                                    context.Database.CommitTransaction();
                                } catch (Exception) {
                                    context.Database.RollbackTransaction();
                                }
                            }
                        }
                    }
                }
            } catch (Exception) {
            }
        }
        public bool Showmodestock { get; set; }
        private int _Mymodestock;
        /// <summary>
        /// Mirrors Entity.modestock. A new value is written into the entity at once.
        /// </summary>
        public int Mymodestock {
            get {
                return _Mymodestock;
            }

            set {
                if (_Mymodestock == value) {
                    return;
                }

                _Mymodestock = value;
                this.RaisePropertyChanged(x => x.Mymodestock);
                Entity.modestock = Mymodestock;
            }
        }
        /// <summary>
        /// Re-syncs every header mirror property from the newly loaded Entity and sets the flags
        /// and title. It then runs the line recalculations when the mode or site changed since the
        /// last snapshot. Any failure is shown in a message box.
        /// </summary>
        protected override void OnEntityChanged() {
            try {
                base.OnEntityChanged();
                Showtypefacture = mydbinit.typefactureid > 0;
                this.RaisePropertyChanged(vm => vm.Showtypefacture);
                Isedit = !IsNew();
                this.RaisePropertyChanged(vm => vm.Isedit);
                Showsite = mydbinit.showsite;
                this.RaisePropertyChanged(vm => vm.Showsite);
                Mystate = IsNew();
                this.RaisePropertyChanged(vm => vm.Mystate);
                // Only an entity that already has a primary key value gets the full sync;
                // otherwise only the new-invoice title is set.
                if (Entity != default(ffacture) && base.Repository.HasPrimaryKey(Entity)) {
                    if (IsNew()) {
                        TileEdit = "Nouveau Facture Achat";
                    } else {
                        TileEdit = "Facture Achat N° " + Entity.ffacturenumero.ToString();
                    }

                    this.RaisePropertyChanged(vm => vm.TileEdit);
                    Mymontantglobal = Entity.totalttcdevise * Entity.cours + ((Calcavanceimpot ? Entity.avanceimpot : 0) + Entity.fraisdivers + Entity.fraisdouane + Entity.fraistransit + Entity.fraistransport + (Calcfraistva ? Entity.fraistva : 0));
                    this.RaisePropertyChanged(vm => vm.Mymontantglobal);
                    // When a default invoice type is configured, only saved, undeclared invoices
                    // of that type count. Otherwise every saved, undeclared invoice does.
                    Isnondeclare = mydbinit.typefactureid > 0 ? !IsNew() && !Entity.declare && Entity.typefactureid == mydbinit.typefactureid : !IsNew() && !Entity.declare;
                    this.RaisePropertyChanged(vm => vm.Isnondeclare);
                    // Mymodeid's setter also writes modepieceid and ISimport, so the import flag
                    // is read again just after.
                    Mymodeid = Entity.modepieceid;
                    this.RaisePropertyChanged(vm => vm.Mymodeid);
                    Mysiteid = Entity.siteid;
                    this.RaisePropertyChanged(vm => vm.Mysiteid);
                    Mymodalitereglementid = Entity.modalitereglementid;
                    this.RaisePropertyChanged(vm => vm.Mymodalitereglementid);
                    Showmodestock = mydbinit.modestock > 0;
                    this.RaisePropertyChanged(vm => vm.Showmodestock);
                    Mymodestock = Entity.modestock;
                    this.RaisePropertyChanged(vm => vm.Mymodestock);
                    ISimport = mycontext.modepieces.Where(x => x.modepieceid == Mymodeid && x.isimport).FirstOrDefault() != null;
                    this.RaisePropertyChanged(vm => vm.ISimport);
                    // The site comparison is taken before either snapshot is updated, so the mode
                    // recalculation, which reloads the entity, cannot hide a site change.
                    bool sitechanged = anciensiteid > 0 && anciensiteid != Mysiteid;
                    if (ancienmodeid > 0 && ancienmodeid != Mymodeid) {
                        recalculdet();
                        Loadeddetail = false;
                    }

                    if (sitechanged) {
                        recalculsite();
                        Loadeddetail = false;
                    }

                    // Clearing Loadeddetail before this call makes the detail lines load again
                    // after a recalculation.
                    EditOrder(0);
                    // The snapshots are updated only after the checks, so each change triggers one
                    // recalculation.
                    ancienmodeid = Mymodeid;
                    anciensiteid = Mysiteid;
                    if (Entity.typefactureid != null) {
                        Mytypefactureid = Convert.ToInt32(Entity.typefactureid);
                    } else {
                        Mytypefactureid = 0;
                    }

                    Myetatid = Entity.etatfactureid;
                    this.RaisePropertyChanged(vm => vm.Myetatid);
                    Myfournisseurid = Entity.fournisseurid;
                    this.RaisePropertyChanged(vm => vm.Myfournisseurid);
                } else {
                    TileEdit = "Nouveau Facture Achat";
                    this.RaisePropertyChanged(vm => vm.TileEdit);
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Re-reads the stored invoice by key without touching the supplier figures or the
        /// snapshots.
        /// </summary>
        public void reload() {
            try {
                OnEntitySaved(Entity.ffactureid, Entity, false);
                LoadEntityByKey(Entity.ffactureid);
            } catch (Exception ex) {
            }
        }
        /// <summary>
        /// Moves every detail line of the invoice to the current site in one statement, then
        /// reloads the header.
        /// </summary>
        public void recalculsite() {
            try {
                using (departmentContext context = new departmentContext()) {
                    try {
                        context.Database.BeginTransaction();
                        context.Database.ExecuteSqlInterpolated($"update detffactures set siteid={Mysiteid} where ffactureid={Entity.ffactureid}");
                        context.Database.CommitTransaction();
                    } catch (Exception ex) {
                        context.Database.RollbackTransaction();
                    }
                }

                myrefresh();
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }
        private int _Mytypefactureid;
        /// <summary>
        /// Mirrors the invoice type. Only positive values reach Entity.typefactureid, so 0 leaves
        /// the stored type unchanged.
        /// </summary>
        public int Mytypefactureid {
            get {
                return _Mytypefactureid;
            }

            set {
                if (_Mytypefactureid == value) {
                    return;
                }

                _Mytypefactureid = value;
                this.RaisePropertyChanged(x => x.Mytypefactureid);
                if (_Mytypefactureid > 0) {
                    Entity.typefactureid = Mytypefactureid;
                }
            }
        }
        /// <summary>
        /// Mirrors the invoice site. Only positive values are written to Entity.siteid.
        /// </summary>
        public int Mysiteid {
            get {
                return _Mysiteid;
            }

            set {
                if (_Mysiteid == value) {
                    return;
                }

                _Mysiteid = value;
                this.RaisePropertyChanged(x => x.Mysiteid);
                if (_Mysiteid > 0) {
                    Entity.siteid = Mysiteid;
                }
            }
        }
        private bool _ISimport = false;
        /// <summary>
        /// Setting the import flag also updates ISnotimport, which the view uses for the opposite
        /// visibility.
        /// </summary>
        public bool ISimport {
            get {
                return _ISimport;
            }

            set {
                if (_ISimport == value) {
                    return;
                }

                _ISimport = value;
                this.RaisePropertyChanged(x => x.ISimport);
                ISnotimport = !ISimport;
                this.RaisePropertyChanged(x => x.ISnotimport);
            }
        }
        /// <summary>
        /// The getter is derived from ISimport, so the two values cannot disagree when read.
        /// </summary>
        public bool ISnotimport {
            get {
                return !(ISimport);
            }

            set {
                if (_ISnotimport == value) {
                    return;
                }

                _ISnotimport = value;
                this.RaisePropertyChanged(x => x.ISnotimport);
            }
        }
        private decimal _Mycoefglobal;
        /// <summary>
        /// Cost coefficient applied to the invoice. A new value is written straight into
        /// Entity.coefglobal.
        /// </summary>
        public decimal Mycoefglobal {
            get {
                return _Mycoefglobal;
            }

            set {
                if (_Mycoefglobal == value) {
                    return;
                }

                _Mycoefglobal = value;
                this.RaisePropertyChanged(x => x.Mycoefglobal);
                Entity.coefglobal = Mycoefglobal;
            }
        }
        private decimal _Mymontantglobal = 0;
        /// <summary>
        /// The getter always recomputes from Entity and the two flags. The setter stores the value
        /// and derives the coefficient: 3600 over totalttcdevise 1000 gives 3.6, and a non-positive
        /// totalttcdevise gives 0.
        /// </summary>
        public decimal Mymontantglobal {
            get {
                return Entity.totalttcdevise * Entity.cours + ((Calcavanceimpot ? Entity.avanceimpot : 0) + Entity.fraisdivers + Entity.fraisdouane + Entity.fraistransit + Entity.fraistransport + (Calcfraistva ? Entity.fraistva : 0));
            }

            set {
                if (_Mymontantglobal == value) {
                    return;
                }

                _Mymontantglobal = value;
                this.RaisePropertyChanged(x => x.Mymontantglobal);
                Mycoefglobal = Entity.totalttcdevise > 0 ? _Mymontantglobal / Entity.totalttcdevise : 0;
                this.RaisePropertyChanged(x => x.Mycoefglobal);
            }
        }
        private int mymodeid;
        /// <summary>
        /// Mirrors the payment mode. A new value is written into the entity, and the import flag is
        /// set from that mode's isimport.
        /// </summary>
        public int Mymodeid {
            get {
                return mymodeid;
            }

            set {
                if (mymodeid == value) {
                    return;
                }

                mymodeid = value;
                this.RaisePropertyChanged(x => x.Mymodeid);
                Entity.modepieceid = Mymodeid;
                ISimport = mycontext.modepieces.Where(x => x.modepieceid == Mymodeid && x.isimport).FirstOrDefault() != null;
                this.RaisePropertyChanged(x => x.ISimport);
            }
        }
        private int myetatid;
        /// <summary>
        /// Mirrors the invoice state into Entity.etatfactureid.
        /// </summary>
        public int Myetatid {
            get {
                return myetatid;
            }

            set {
                if (myetatid == value) {
                    return;
                }

                myetatid = value;
                this.RaisePropertyChanged(x => x.Myetatid);
                Entity.etatfactureid = Myetatid;
            }
        }
        /// <summary>
        /// Setting Entity to null and back forces every binding on the entity to refresh; the
        /// remaining properties are then raised too.
        /// </summary>
        void ChildViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            ffacture LatestEntity = Entity;
            Entity = null;
            Entity = LatestEntity;
            this.RaisePropertiesChanged();
        }
        /// <summary>
        /// Validates and completes the header, then runs the base save. It returns false in
        /// accounting-database mode, when the piece number is empty or duplicated for the supplier,
        /// or when the base save fails.
        /// </summary>
        protected override bool SaveCore() {
            if (mydbinit.isdbcompta) {
                return false;
            }

            bool IsNewv = IsNew();
            bool Ok = false;
            try {
                if (string.IsNullOrEmpty(Entity.numerointerne)) {
                    DXMessageBox.Show("N° Pièce obligatoire");
                    return false;
                }

                // Values chosen in the combo boxes override the mirrored ids just before saving.
                if (Selectedfournisseur != null) {
                    Entity.fournisseurid = Selectedfournisseur.fournisseurid;
                }

                if (Selectedetat != null) {
                    Entity.etatfactureid = Selectedetat.etatfactureid;
                }

                if (Selectedmode != null) {
                    Entity.modepieceid = Selectedmode.modepieceid;
                }

                // A mode flagged istimbre clears the stamp duty; otherwise the company's stamp
                // amount is applied.
                if (Selectedmode != null && Selectedmode.istimbre) {
                    Entity.droittimbre = 0;
                } else {
                    Entity.droittimbre = mydbinit.mysociete.droittimbre;
                }

                // A new invoice gets the current user and, when no positive site is set, the
                // current site. It is numbered by ffacture.Getnumber for its year and invoice
                // type.
                if (IsNew()) {
                    if (!string.IsNullOrEmpty(Entity.numerointerne)) {
                        var LeJuscom = mycontext.ffactures.AsNoTracking().Where(x => x.numerointerne == Entity.numerointerne && x.fournisseurid == Entity.fournisseurid).FirstOrDefault();
                        if (LeJuscom != null) {
                            DXMessageBox.Show("Numero Facture existe déja");
                            return false;
                        }
                    }

                    if (Mysiteid <= 0) {
                        Entity.siteid = mydbinit.mysite.siteid;
                    }

                    Entity.userid = mydbinit.userid;
                    Entity.ffacturenumero = ffacture.Getnumber(mycontext.ffactures.AsNoTracking(), Entity.ffacturedate.Year, Mytypefactureid);
                } else {
                    // An invoice built from a delivery note cannot change site. The change is
                    // undone by reloading the header.
                    if (Entity.fblid != null && anciensiteid > 0 && anciensiteid != Mysiteid) {
                        DXMessageBox.Show("Modification site Impossible");
                        myrefresh();
                        return false;
                    }

                    if (!string.IsNullOrEmpty(Entity.numerointerne)) {
                        // On update, the duplicate check excludes the invoice itself.
                        var LeJuscom = mycontext.ffactures.AsNoTracking().Where(x => (x.ffactureid != Entity.ffactureid) && x.numerointerne == Entity.numerointerne && x.fournisseurid == Entity.fournisseurid).FirstOrDefault();
                        if (LeJuscom != null) {
                            DXMessageBox.Show("Numero Facture existe déja");
                            return false;
                        }
                    }

                    // Withholding applies to the TTC without stamp duty. For totalttc 1000,
                    // droittimbre 1 and tauxrs 1.5, totalrs = 999 × 1.5 / 100 = 14.985; a
                    // non-positive base gives 0.
                    Entity.totalrs = (Entity.totalttc - Entity.droittimbre) > 0 ? (Entity.totalttc - Entity.droittimbre) * Entity.tauxrs / 100 : 0;
                }

                Entity.coefglobal = (Entity.totalttcdevise) > 0 ? Mymontantglobal / Entity.totalttcdevise : 0;
                Ok = base.SaveCore();
            } catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
                Ok = false;
            }

            // After saving an existing import invoice, the detail view is reopened so that it
            // receives the new coefglobal.
            if (Ok && !IsNewv && ISimport) {
                Loadeddetail = false;
                EditOrder(0);
            }

            return Ok;
        }
        [Command]
        public void ViewLoaded() {
            try {
                if (!IsNew()) {
                    Loadedcommande = true;
                    EditOrder(0);
                }
            } catch (Exception) {
            }

            Loadedcommande = true;
        }
        public bool Loadeddetail { get; set; }
        public bool Loadedcommande { get; set; }
        public int SelectedIndex { get; set; }
        /// <summary>
        /// Selects the first tab, reloads the header and navigates the detail frame to the standard
        /// detail view.
        /// </summary>
        public void myrefreshTab() {
            try {
                SelectedIndex = 0;
                this.RaisePropertyChanged(x => x.SelectedIndex);
                myrefresh();
                INavigationService nav = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
                nav.Navigate("detailffactureView", new Dictionary<string, object>() { { "typeid", 16 }, { "documentid", Entity.ffactureid }, { "fournisseurid", Entity.fournisseurid }, { "date", Entity.ffacturedate }, { "siteid", Entity.siteid } }, this);
            } catch (Exception exc) {
                MessageBox.Show(exc.Message);
            }
        }
        public bool Loadedbls { get; set; }
        private bool Loadedreglement {
            get;
            set;
        }
        private bool Loadednote {
            get;
            set;
        }
        public bool Loadedpiece { get; set; }
        [Command]
        public virtual void EditOrder(object parameter) {
            try {
                // Before ViewLoaded has run, only grid-entry mode may proceed.
                if (!Loadedcommande && !mydbinit.saisiegridrow) {
                    return;
                }

                if (parameter != null) {
                    switch ((int)parameter) {
                        case 0:
                            if (!Loadeddetail) {
                                if (this == null || Entity == null || IsNew()) {
                                    return;
                                }
                                if (mydbinit.saisiegridrow) {
                                    remplirgriddet();
                                    Loadeddetail = true;
                                }
                                else {
                                    INavigationService nav = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
                                    var Mymode = Selectedmode;
                                    // When the selected mode is missing or stale, the mode is read
                                    // from the database by the invoice's modepieceid.
                                    if (Mymode == null || Mymode.modepieceid != Entity.modepieceid) {
                                        Mymode = mydbinit.mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                                    }
                                    var param = new Dictionary<string, object>() { { "typeid", 16 }, { "documentid", Entity.ffactureid }, { "fournisseurid", Entity.fournisseurid }, { "date", Entity.ffacturedate }, { "siteid", Entity.siteid }, { "Mymode", Mymode } };
                                    if (Entity.fblid != null) {
                                        param.Add("fblid", Entity.fblid);
                                    }
                                    // Import modes open the import detail view and pass it the
                                    // global coefficient.
                                    if (Mymode.isimport) {
                                        param.Add("coefglobal", Entity.coefglobal);
                                        nav.Navigate("detailfimportView", param, this);
                                    } else {
                                        nav.Navigate("detailffactureView", param, this);
                                    }
                                    Loadeddetail = true;
                                }
                            }

                            break;
                        case 2:
                            if (!Loadedbls) {
                                if (this == null || Entity == null || IsNew()) {
                                    return;
                                }

                                INavigationService nav2 = this.GetService<INavigationService>("dxFrameNavigationServicebls");
                                nav2.Navigate("fblFacturationView", Entity.ffactureid, this);
                                Loadedbls = true;
                            }

                            break;
                        case 3:
                            if (!Loadedpiece) {
                                if (Entity == null || IsNew()) {
                                    return;
                                }

                                INavigationService nav3 = this.GetService<INavigationService>("dxFrameNavigationpiece");
                                nav3.Navigate("piecejointeView", new Dictionary<string, object>() { { "typeid", 16 }, { "documentid", Entity.ffactureid }, { "fournisseurid", Entity.fournisseurid } }, this);
                                Loadedpiece = true;
                            }

                            break;
                        case 4:
                            if (!Loadednote) {
                                if (Entity == null || IsNew()) {
                                    return;
                                }

                                INavigationService nav4 = this.GetService<INavigationService>("dxFrameNavigationnote");
                                nav4.Navigate("noteView", new Dictionary<string, object>() { { "typeid", 16 }, { "documentid", Entity.ffactureid }, { "fournisseurid", Entity.fournisseurid } }, this);
                                Loadednote = true;
                            }

                            break;
                    }
                }
            } catch (Exception) {
            }
        }
        [Command]
        public virtual void Transfert(object parameter) {
        }
        private long myfournisseurid;
        /// <summary>
        /// Mirrors the supplier into Entity.fournisseurid and loads the supplier's balance and due
        /// amount when the id is positive.
        /// </summary>
        public long Myfournisseurid {
            get {
                return myfournisseurid;
            }

            set {
                if (myfournisseurid == value) {
                    return;
                }

                myfournisseurid = value;
                this.RaisePropertyChanged(x => x.Myfournisseurid);
                Entity.fournisseurid = Myfournisseurid;
                if (Myfournisseurid > 0) {
                    var LookUpfournisseur = mycontext.fournisseurs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid).FirstOrDefault();
                    if (LookUpfournisseur != null) {
                        MySolde = LookUpfournisseur.solde;
                        this.RaisePropertyChanged(x => x.MySolde);
                        MyEcheance = LookUpfournisseur.echeance;
                        this.RaisePropertyChanged(x => x.MyEcheance);
                    }
                }

            }
        }
        private fournisseur selectedfournisseur;
        /// <summary>
        /// For a new invoice, picking a supplier sets the withholding rate and the payment terms. A
        /// rate of 0 falls back to the company rate, so a supplier at 0 and a company at 1.5 gives
        /// 1.5.
        /// </summary>
        public fournisseur Selectedfournisseur {
            get {
                return selectedfournisseur;
            }

            set {
                if (selectedfournisseur == value) {
                    return;
                }
                selectedfournisseur = value;
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
                if (IsNew() && Selectedfournisseur != null) {
                    decimal y = Selectedfournisseur.tauxrs;
                    Entity.tauxrs = (y > 0) ? y : mydbinit.mysociete.tauxrs;
                    Mymodalitereglementid = Selectedfournisseur.modalitereglementid;
                }
            }
        }
        private modepiece selectedmode;
        /// <summary>
        /// The import flag follows the selected mode, and clearing the selection sets it to false.
        /// </summary>
        public modepiece Selectedmode {
            get {
                return selectedmode;
            }

            set {
                if (selectedmode == value) {
                    return;
                }

                selectedmode = value;
                this.RaisePropertyChanged(x => x.Selectedmode);
                if (Selectedmode != null) {
                    ISimport = Selectedmode.isimport;
                    this.RaisePropertyChanged(x => x.ISimport);
                } else {
                    ISimport = false;
                    this.RaisePropertyChanged(x => x.ISimport);
                }

            }
        }
        private site selectedsite;
        public site Selectedsite {
            get {
                return selectedsite;
            }

            set {
                if (selectedsite == value) {
                    return;
                }
                selectedsite = value;
                this.RaisePropertyChanged(x => x.Selectedsite);
            }
        }
        private typefacture selectedtypefacture;
        public typefacture Selectedtypefacture {
            get {
                return selectedtypefacture;
            }

            set {
                if (selectedtypefacture == value) {
                    return;
                }

                selectedtypefacture = value;
                this.RaisePropertyChanged(x => x.Selectedtypefacture);
            }
        }
        private etatfacture selectedetat;
        public etatfacture Selectedetat {
            get {
                return selectedetat;
            }

            set {
                if (selectedetat == value) {
                    return;
                }
                selectedetat = value;
                this.RaisePropertyChanged(x => x.Selectedetat);
            }
        }
        private List<typefacture> _Lookuptype;
        /// <summary>
        /// Loaded lazily once, and only after Entity exists. Before that the getter returns null.
        /// </summary>
        public List<typefacture> Lookuptype {
            get {
                if (Entity != null && _Lookuptype == null) {
                    _Lookuptype = mycontext.typefactures.ToList();
                }

                return _Lookuptype;
            }

            set {
                if (_Lookuptype == value) {
                    return;
                }

                _Lookuptype = value;
                this.RaisePropertyChanged(x => x.Lookuptype);
            }
        }
        private List<site> _Lookupsite;
        /// <summary>
        /// Loaded lazily once, and only after Entity exists.
        /// </summary>
        public List<site> Lookupsite {
            get {
                if (Entity != null && _Lookupsite == null) {
                    _Lookupsite = mycontext.sites.ToList();
                }

                return _Lookupsite;
            }

            set {
                if (_Lookupsite == value) {
                    return;
                }

                _Lookupsite = value;
                this.RaisePropertyChanged(x => x.Lookupsite);
            }
        }
        private int? mymodalitereglementid;
        /// <summary>
        /// Mirrors the payment terms into Entity.modalitereglementid, including null.
        /// </summary>
        public int? Mymodalitereglementid {
            get {
                return mymodalitereglementid;
            }

            set {
                if (mymodalitereglementid == value) {
                    return;
                }

                mymodalitereglementid = value;
                this.RaisePropertyChanged(x => x.Mymodalitereglementid);
                Entity.modalitereglementid = Mymodalitereglementid;
            }
        }
        private List<modalitereglement> _Lookupmodalitereglements;
        /// <summary>
        /// Loaded once without tracking, whether or not an entity exists.
        /// </summary>
        public List<modalitereglement> Lookupmodalitereglements {
            get {
                if (_Lookupmodalitereglements == null) {
                    _Lookupmodalitereglements = mycontext.modalitereglements.AsNoTracking().ToList();
                }

                return _Lookupmodalitereglements;
            }

            set {
                if (_Lookupmodalitereglements == value) {
                    return;
                }

                _Lookupmodalitereglements = value;
                this.RaisePropertyChanged(x => x.Lookupmodalitereglements);
            }
        }
        /// <summary>
        /// Lookup collections come from the base helper: payment modes and states unfiltered, and
        /// suppliers shaped by GetfournisseurInfo and ordered by name.
        /// </summary>
        public IEntitiesViewModel<modepiece> Lookupmode => GetLookUpEntitiesViewModel((ffactureViewModel x) => x.Lookupmode, db => db.modepieces, null);
        public IEntitiesViewModel<etatfacture> Lookupetat => GetLookUpEntitiesViewModel((ffactureViewModel x) => x.Lookupetat, db => db.etatfactures, null);
        public IEntitiesViewModel<fournisseur> LookUpfournisseurs => GetLookUpEntitiesViewModel((ffactureViewModel x) => x.LookUpfournisseurs, db => db.fournisseurs, query => fournisseur.GetfournisseurInfo(query).OrderBy(v => v.nom));
        private decimal _MySolde;
        public decimal MySolde {
            get {
                return _MySolde;
            }
            set {
                if (_MySolde == value) {
                    return;
                }

                _MySolde = value;
                this.RaisePropertyChanged(x => x.MySolde);
            }
        }
        private decimal _MyEcheance;
        public decimal MyEcheance {
            get {
                return _MyEcheance;
            }
            set {
                if (_MyEcheance == value) {
                    return;
                }

                _MyEcheance = value;
                this.RaisePropertyChanged(x => x.MyEcheance);
            }
        }
        /// <summary>
        /// Opens an existing product or supplier record from a find-command parameter. A null
        /// argument or an id of 0 does nothing.
        /// </summary>
        public void EditDocument(object arg) {
            try {
                if (arg == null) {
                    return;
                }

                var arg11 = arg as FindCommandParametersConverter.FindCommandParameters;
                if (arg11.Myid == 0) {
                    return;
                }

                switch (arg11.Mymodel) {
                    case "produit":
                        this.DocumentManagerService.ShowExistingEntityDocument<produit, long>(this, arg11.Myid, null);
                        break;
                    case "fournisseur":
                        this.DocumentManagerService.ShowExistingEntityDocument<fournisseur, long>(this, arg11.Myid, null);
                        break;
                }
            } catch (Exception exc) {
            }
        }
        /// <summary>
        /// Handles the toolbar actions: transfer note, new product, new supplier, new invoice, and
        /// next or previous invoice. Nothing runs in accounting-database mode.
        /// </summary>
        public void CreateDocument(object arg) {
            try {
                if (mydbinit.isdbcompta) {
                    return;
                }

                string strdoc = "produitViewNew";
                ViewModelInitInfo parametre;
                switch (arg as string) {
                    case "bontransfert":
                        if (IsNew()) {
                            return;
                        }

                        var win = new Galvalia.Views.Stock.fbltransfert(16, Entity.ffactureid);
                        win.ShowDialog();
                        break;
                    case "produit":
                        parametre = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        // The tab key includes the long date string, so tabs opened on different
                        // days get different keys.
                        strdoc = "produitViewNew" + DateTime.Now.ToLongDateString();
                        ProduitViewModel produitViewNew = ProduitViewModel.Create(null, parametre, strdoc, null, 1, false);
                        produitViewNew.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new produitView(0) { DataContext = produitViewNew }, "Nouveau Produit", strdoc));
                        break;
                    case "fournisseur":
                        parametre = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        strdoc = "fournisseurViewNew" + DateTime.Now.ToLongDateString();
                        fournisseurViewModel fournisseursViewNew = fournisseurViewModel.Create(null, parametre, strdoc);
                        fournisseursViewNew.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fournisseurView(0) { DataContext = fournisseursViewNew }, "Nouveau Fournisseur", strdoc));
                        break;
                    case "ffacture":
                        // This tab is closed before the new blank invoice opens. The grid-entry
                        // window or the standard view is chosen from the saisiegridrow setting.
                        MyClose();
                        parametre = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        strdoc = "ffactureViewNew" + DateTime.Now.ToLongDateString();
                        ffactureViewModel ffactureViewNew = Create(null, parametre, strdoc);
                        ffactureViewNew.ParentViewModel = this;
                        if (mydbinit.saisiegridrow)
                        {
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new ffacturewindowView(ffactureViewNew) { DataContext = ffactureViewNew }, "Nouveau Facture Achat", strdoc));
                        }
                        else
                        {
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new ffactureView { DataContext = ffactureViewNew }, "Nouveau Facture Achat", strdoc));
                        }
                        break;
                    case "next":
                        if (IsNew()) {
                            return;
                        }

                        // The next invoice is the one with number + 1 in the same year and site.
                        // If it is missing, nothing happens and this tab stays open.
                        var item = mycontext.ffactures.AsNoTracking().Where(x => x.ffacturedate.Date.Year == Entity.ffacturedate.Date.Year && x.siteid == Entity.siteid && x.ffacturenumero == Entity.ffacturenumero + 1).FirstOrDefault();
                        if (item == null) {
                            return;
                        }

                        strdoc = string.Format("ffacture {0}", item.ffactureid);
                        MyClose();
                        parametre = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, PrimaryKey = item.ffactureid, IsSharedTreeRoot = false };
                        ffactureViewModel ffactureDetail = Create(null, parametre, strdoc);
                        ffactureDetail.ParentViewModel = this.ParentViewModel;
                        if (mydbinit.saisiegridrow)
                        {
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new ffacturewindowView(ffactureDetail) { DataContext = ffactureDetail }, string.Format("Facture Fournisseur {0}", item.ffacturenumero), strdoc));
                        }
                        else
                        {
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new ffactureView { DataContext = ffactureDetail }, string.Format("Facture Fournisseur {0}", item.ffacturenumero), strdoc));
                        }
                        break;
                    case "previous":
                        if (IsNew()) {
                            return;
                        }

                        // The previous invoice is the one with number - 1 in the same year and
                        // site. The tab key is built from its id.
                        var item2 = mycontext.ffactures.AsNoTracking().Where(x => x.ffacturedate.Year == Entity.ffacturedate.Year && x.siteid == Entity.siteid && x.ffacturenumero == Entity.ffacturenumero - 1).FirstOrDefault();
                        if (item2 == null) {
                            return;
                        }

                        strdoc = string.Format("ffacture {0}", item2.ffactureid);
                        MyClose();
                        parametre = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, PrimaryKey = item2.ffactureid, IsSharedTreeRoot = false };
                        ffactureViewModel ffactureDetail2 = Create(null, parametre, strdoc);
                        ffactureDetail2.ParentViewModel = ParentViewModel;
                        if (mydbinit.saisiegridrow)
                        {
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new ffacturewindowView(ffactureDetail2) { DataContext = ffactureDetail2 }, string.Format("Facture Fournisseur {0}", item2.ffacturenumero), strdoc));
                        }
                        else
                        {
                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new ffactureView { DataContext = ffactureDetail2 }, string.Format("Facture Fournisseur {0}", item2.ffacturenumero), strdoc));
                        }
                        break;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void MyPrint(object obj) {
            try {
                if (Entity == null) {
                    return;
                }

                switch (obj as string) {
                    case "ffacture":
                    case "ffacture_sansprix":
                        mycalcul.PrintMyffacture(Entity, false, false);
                        break;
                    case "Retenue":
                        mycalcul.PrintMyffretenue(Entity);
                        break;
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
