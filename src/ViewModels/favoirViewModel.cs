/*
 * Edits one favoir record through the DevExpress single-object view model, which is keyed by a
 * long favoirid and displays favoirnumero. Its detail rows (detfavoirs) are shown in one of two
 * ways. When mydbinit.saisiegridrow is set, they sit in the Listedets grid and are changed by
 * addrowdet, editrowdet, deleterowdet and Rorder. Each of these writes through its own short-lived
 * departmentContext, then reloads the grid with remplirgriddet and the header with myrefresh.
 * Otherwise the details load into a navigation frame. Reads go through one lazily created
 * mycontext. A payment-mode change, detected by comparing ancienmodeid with Mymodeid in
 * OnEntityChanged, makes recalculdet rewrite the tax columns of every row. The Loaded* flags stop
 * EditOrder from loading a tab twice.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using Galvalia.Common;
using Microsoft.Win32;
using DevExpress.Mvvm;
using System.Windows;
using System.Collections.ObjectModel;
using Galvalia.Views;
using DevExpress.Mvvm.POCO;
using Galvalia.departmentContextDataModel;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.POCO.Internal;
using DevExpress.Mvvm.UI.Interactivity;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;
namespace Galvalia.ViewModels
{
    /// <summary>
    /// The base class supplies Entity, Repository, IsNew, LoadEntityByKey, OnEntitySaved and
    /// SaveCore, which every member below relies on.
    /// </summary>
    public class favoirViewModel : SingleObjectViewModel<favoir
        , long,
        IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Holds the modepieceid seen at the last entity load. OnEntityChanged and recalculdet
        /// compare it with Mymodeid. While it is zero, as on the first load, no tax recalculation
        /// happens.
        /// </summary>
        private int ancienmodeid = 0;
        /// <summary>
        /// A plain property with no change notification.
        /// </summary>
        public WindowState WindowState { get; set; }
        [Command]
        public void Print()
        {

        }
        /// <summary>
        /// Built through ViewModelSource.Create so the generated POCO subclass turns the [Command]
        /// methods into commands and adds notification to virtual properties. This is why the
        /// constructor is protected.
        /// </summary>
        public static favoirViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        {
            return DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new favoirViewModel(unitOfWorkFactory, parametre, docid));
        }


        /// <summary>
        /// Falls back to the default unit-of-work factory when none is given. favoirs is the
        /// repository, and favoirnumero is passed as the display expression.
        /// </summary>
        protected favoirViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null) :
            base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.favoirs, x => x.favoirnumero)
        {
            // The override below only forwards to the base, so the init info is handled entirely
            // by the base class.
            OnParameterChanged(parametre);
            this.Docid = docid;
            // True only when the configured row height is positive.
            this.Mywidhrow2 = mydbinit.heightrow2 > 0;
        }
        /// <summary>
        /// The setter has no equality check, so every assignment raises a notification, even an
        /// unchanged value.
        /// </summary>
        public bool Showtypefacture
        {
            get { return _Showtypefacture; }
            set
            {
                _Showtypefacture = value;
                this.RaisePropertyChanged(vm => vm.Showtypefacture);
            }
        }

        public bool Mywidhrow2 { get; set; } = false;

        /// <summary>
        /// Opens clonageView modally and maximised, passing the current favoirid under the key
        /// "favoir". The obj argument is ignored.
        /// </summary>
        [Command]
        public void Cloner(object obj)
        {
            try
            {
                var rr = new clonageView(new Dictionary<string, object>
                {
                    {"favoir",this.Entity.favoirid },
                });
                rr.WindowState = WindowState.Maximized;
                // Runs after the dialog closes, so myrefreshTab reloads the header and detail grid
                // from the database and picks up whatever the clone dialog wrote.
                rr.Closed += delegate
                {
                    myrefreshTab();
                };
                rr.ShowDialog();
            }
            catch (Exception e)
            {
                DXMessageBox.Show("Erreur", e.Message);
            }
        }
        /// <summary>
        /// Adds nothing to the base handling of the parameter.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
        /// <summary>
        /// Reloads the header from the database after detail rows were changed by other contexts or
        /// raw SQL, then refreshes the supplier balance shown.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                // recalculdet ends by calling this method. Copying the current mode into
                // ancienmodeid first means the OnEntityChanged raised by the reload sees no mode
                // change, so recalculdet does not run again.
                this.ancienmodeid = this.Mymodeid;
                // Announces the entity as changed rather than new before it is reloaded by key.
                this.OnEntitySaved(this.Entity.favoirid, this.Entity, false);
                this.LoadEntityByKey(this.Entity.favoirid);
                // Uses a no-tracking query, so solde and echeance come from the database and not
                // from an instance cached in mycontext.
                if (Myfournisseurid > 0)
                {

                    var mh = this.mycontext.fournisseurs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid).FirstOrDefault();
                    if (mh != null)
                    {
                        this.MySolde = mh.solde;
                        this.RaisePropertyChanged(x => x.MySolde);
                        this.MyEcheance = mh.echeance;
                        this.RaisePropertyChanged(x => x.MyEcheance);

                    }
                }
            }
            catch (Exception)
            {

            }
        }
        public bool Showsite { get; set; } = false;
        public bool Showmodestock { get; set; } = false;
        /// <summary>
        /// A private auto-property used as the backing store for Showtypefacture.
        /// </summary>
        private bool _Showtypefacture { get; set; } = false;
        private bool _Mystate { get; set; } = true;
        /// <summary>
        /// OnEntityChanged sets this to true for an unsaved entity and false once it has a stored
        /// record.
        /// </summary>
        public bool Mystate
        {
            get { return _Mystate; }
            set
            {
                _Mystate = value;
                this.RaisePropertyChanged(vm => vm.Mystate);
            }
        }
        /// <summary>
        /// Gathers the header totals, works out the amount before the global discount, and opens
        /// the masterremise dialog with them. When the dialog closes, Rr_Closed reloads everything.
        /// </summary>
        [Command]
        public void ShowMasterremise()
        {
            try
            {
                long numpiece = 0;
                decimal totalinit = 0, totalinitbrut = 0, Myinithtnet = 0, Myinitpremise = 0, Myinitvremise = 0, Myinittimbre = 0, Myvremisettc = 0, Myinitht = 0;
                string title = null;
                numpiece = this.Entity.favoirnumero;
                totalinit = this.Entity.totalttc;
                Myinithtnet = this.Entity.totalnetht;
                Myinittimbre = this.Entity.droittimbre;
                Myinitpremise = this.Entity.remise;
                Myinitvremise = this.Entity.vremise;
                Myinitht = this.Entity.totalbrutht;
                // The query is deferred and runs only inside the Sum below, when a discount
                // percentage is present.
                var alldets = this.mycontext.detfavoirs.AsNoTracking().Where(x => x.favoirid == this.Entity.favoirid);
                // Example with remise > 0: the detail totalttc values sum to 1200, the stamp duty
                // is 1 and the header totalttc is 1081. Then totalinitbrut is 1201 and
                // Myvremisettc is 1201 − 1081 − 1 = 119. With remise zero, totalinitbrut equals
                // totalttc, so Myvremisettc becomes minus the stamp duty.
                if (Myinitpremise > decimal.Zero)
                    totalinitbrut = alldets.Sum(x => x.totalttc) + Myinittimbre;
                else
                    totalinitbrut = totalinit;
                Myvremisettc = totalinitbrut - totalinit - Myinittimbre;

                title = "Avoir";
                // An unsaved record still has number zero, so no dialog opens. The values computed
                // above are discarded.
                if (numpiece == 0)
                {
                    return;
                }
                var rr2 = new Views.masterremise();
                var vm2 = new Views.masterremiseViewModel(rr2);
                var param2 = new Dictionary<string, object>();
                param2.Add("documentid", this.Entity.favoirid);
                // Produces a title such as "Avoir Achat N° : 12".
                param2.Add("Mytitle", title + " Achat N° : " + numpiece.ToString());
                param2.Add("Myinitnet", totalinit);
                param2.Add("Myinitbrutnet", totalinitbrut);
                param2.Add("Myinithtnet", Myinithtnet);
                param2.Add("Myinitpremise", Myinitpremise);
                param2.Add("Myinitvremise", Myinitvremise);
                param2.Add("Myvremisettc", Myvremisettc);
                // 18 is the same type value that EditOrder, SendEmail and getproduitbyid pass for
                // this document.
                param2.Add("typeid", 18);
                param2.Add("Myinittimbre", Myinittimbre);
                param2.Add("Myinitht", Myinitht);
                param2.Add("Mycorrection", this.Entity.correction);
                // Parameters are handed over before the DataContext is set and the dialog is
                // shown, so the dialog has them when it loads.
                vm2.getparams(param2);
                rr2.DataContext = vm2;
                rr2.Closed += Rr_Closed;
                rr2.ShowDialog();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Shared close handler for the discount and email dialogs. It reloads the header, then
        /// clears Loadeddetail so EditOrder(0) fetches the detail rows again instead of skipping
        /// the tab.
        /// </summary>
        private void Rr_Closed(object sender, EventArgs e)
        {
            try
            {
                myrefresh();
                Loadeddetail = false;

                EditOrder(0);
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// When the payment mode differs from the one seen at the last load, rewrites the tax
        /// columns of every detfavoirs row of this record. The new mode's istaxe and istva flags
        /// pick one of four formulas. Each branch runs in one transaction on a fresh context, and
        /// the header is then reloaded.
        /// </summary>
        public void recalculdet()
        {
            try
            {


                // A zero ancienmodeid means no earlier mode was recorded, so a first load never
                // recalculates.
                if (this.ancienmodeid > 0 && ancienmodeid != this.Mymodeid)
                {
                    // Reads the mode through mycontext using Entity.modepieceid, which the
                    // Mymodeid setter keeps equal to Mymodeid.
                    var monmodepiene = this.mycontext.modepieces.Where(x => x.modepieceid == this.Entity.modepieceid).FirstOrDefault();
                    if (monmodepiene != null)
                    {
                        // With both flags set, every tax and tax amount becomes zero and each TTC
                        // column is copied from its HT column, so a row with ht 50 ends with ttc
                        // 50.
                        if (monmodepiene.istaxe == true && monmodepiene.istva == true)
                        {
                            // A separate context keeps these raw updates and their transaction
                            // apart from whatever mycontext is tracking.
                            using (var context = new Galvalia.Model.departmentContext())
                            {
                                try
                                {
                                    context.Database.BeginTransaction();
                                    // ExecuteSqlRaw turns the {0} placeholder into a database
                                    // parameter, so favoirid is not concatenated into the SQL.
                                    context.Database.ExecuteSqlRaw("update detfavoirs set taxe1=0,taxe2=0,tva=0,vtaxe1=0,vtaxe2=0,vtva=0,ttc=ht,totalttc=totalht,totalttcnet=totalhtnet where favoirid={0}", this.Entity.favoirid);
                                    context.Database.CommitTransaction();
                                }
                                catch (Exception)
                                {
                                    context.Database.RollbackTransaction();
                                }
                            }
                        }
                        else
                            if (monmodepiene.istva == true && monmodepiene.istaxe == false)
                        {
                            decimal taxe1_ = decimal.Zero, taxe2_ = decimal.Zero, tva_ = decimal.Zero, vtaxe1_ = decimal.Zero
                               , vtaxe2_ = decimal.Zero, vhtnet_ = decimal.Zero, vhtnetbrut = decimal.Zero, ttcnet = decimal.Zero;
                            using (var context = new Galvalia.Model.departmentContext())
                            {
                                try
                                {
                                    // All rows of this record are read before the transaction
                                    // begins, and each is then updated by id.
                                    var mydets = context.detfavoirs.Where(x => x.favoirid == this.Entity.favoirid).ToList();
                                    context.Database.BeginTransaction();
                                    foreach (var item in mydets)
                                    {
                                        // One product query per row. A row whose product is
                                        // missing makes the next line throw, which rolls back the
                                        // updates of every row.
                                        var mypro = context.produits.Where(x => x.produitid == item.produitid).FirstOrDefault();
                                        taxe1_ = mypro.dcachat;
                                        taxe2_ = mypro.fodecachat;
                                        tva_ = 0;
                                        // Example: totalhtnet 100 with dcachat 1 and fodecachat 1
                                        // gives vtaxe1 1, vtaxe2 1 and a totalttcnet of 102. A
                                        // unit ht of 20 gives ttc 20.4.
                                        vtaxe1_ = (item.totalhtnet) * (taxe1_) / 100;
                                        vhtnet_ = item.totalhtnet;
                                        vtaxe2_ = vhtnet_ * (taxe2_) / (100);
                                        vhtnetbrut = vhtnet_ * (1 + taxe2_ / 100 + taxe1_ / 100);
                                        ttcnet = item.ht * (1 + taxe1_ / 100 + taxe2_ / 100);
                                        // Argument order matters: ttcnet fills ttc, totalht plus
                                        // both tax amounts fills totalttc, and vhtnetbrut fills
                                        // totalttcnet.
                                        context.Database.ExecuteSqlRaw("update detfavoirs set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva=0,ttc={5},totalttc={6},totalttcnet={7} where detfavoirid={8}",
                                            taxe1_, taxe2_, tva_, vtaxe1_, vtaxe2_,
                                            ttcnet, item.totalht + vtaxe1_ + vtaxe2_, vhtnetbrut, item.detfavoirid);
                                    }
                                    context.Database.CommitTransaction();
                                }
                                catch (Exception)
                                {
                                    context.Database.RollbackTransaction();
                                }
                            }
                        }
                        else
                            if (monmodepiene.istva == false && monmodepiene.istaxe == true)
                        {
                            decimal taxe1_ = decimal.Zero, taxe2_ = decimal.Zero, tva_ = decimal.Zero, vtaxe1_ = decimal.Zero
                                   , vtaxe2_ = decimal.Zero, vhtnet_ = decimal.Zero, vtva_ = decimal.Zero, ttcnet = decimal.Zero,
                                   vhtnetbrut = decimal.Zero;
                            using (var context = new Galvalia.Model.departmentContext())
                            {
                                try
                                {
                                    var mydets = context.detfavoirs.Where(x => x.favoirid == this.Entity.favoirid).ToList();
                                    context.Database.BeginTransaction();
                                    foreach (var item in mydets)
                                    {
                                        var mypro = context.produits.Where(x => x.produitid == item.produitid).FirstOrDefault();
                                        taxe1_ = 0;
                                        taxe2_ = 0;
                                        tva_ = mypro.tvaachat;
                                        vtaxe1_ = 0;
                                        vhtnet_ = item.totalhtnet;
                                        vtaxe2_ = 0;
                                        // Example: totalhtnet 100 with tva 19 gives vtva 19 and
                                        // totalttcnet 119. A unit ht of 10 gives ttc 11.9.
                                        vtva_ = vhtnet_ * (tva_) / (100);
                                        vhtnetbrut = vhtnet_ * (1 + tva_ / 100);
                                        ttcnet = item.ht * (1 + tva_ / 100);
                                        context.Database.ExecuteSqlRaw("update detfavoirs set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detfavoirid={9}",
                                            taxe1_, taxe2_, tva_, vtaxe1_, vtaxe2_,
                                            vtva_,
                                            ttcnet, item.totalht + vtaxe1_ + vtaxe2_ + vtva_, vhtnetbrut, item.detfavoirid);
                                    }
                                    context.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    // Only this branch reports the error to the user after rolling
                                    // back; the other branches roll back silently.
                                    context.Database.RollbackTransaction();
                                    DXMessageBox.Show(ex.Message);
                                }
                            }

                        }
                        else
                        {
                            decimal taxe1_ = decimal.Zero, taxe2_ = decimal.Zero, tva_ = decimal.Zero, vtaxe1_ = decimal.Zero
                            , vtaxe2_ = decimal.Zero, vhtnet_ = decimal.Zero, vtva_ = decimal.Zero, ttcnet = decimal.Zero,
                            vhtnetbrut = decimal.Zero;
                            using (var context = new Galvalia.Model.departmentContext())
                            {
                                try
                                {
                                    var mydets = context.detfavoirs.Where(x => x.favoirid == this.Entity.favoirid).ToList();
                                    context.Database.BeginTransaction();
                                    foreach (var item in mydets)
                                    {
                                        var mypro = context.produits.Where(x => x.produitid == item.produitid).FirstOrDefault();
                                        taxe1_ = mypro.dcachat;
                                        taxe2_ = mypro.fodecachat;
                                        tva_ = mypro.tvaachat;
                                        vtaxe1_ = (item.totalhtnet) * (taxe1_) / 100;
                                        vhtnet_ = item.totalhtnet;
                                        vtaxe2_ = vhtnet_ * (taxe2_) / (100);
                                        // Example: totalhtnet 100, dc 1, fodec 1, tva 19. The base
                                        // becomes 102, vtva is 19.38 and totalttcnet is 121.38,
                                        // while totalttc is totalht plus 1 + 1 + 19.38.
                                        vhtnetbrut = vhtnet_ * (1 + taxe2_ / 100 + taxe1_ / 100) * (1 + tva_ / 100);
                                        vtva_ = vhtnet_ * (1 + taxe2_ / 100 + taxe1_ / 100) * (tva_) / (100);
                                        ttcnet = item.ht * (1 + taxe1_ / 100 + taxe2_ / 100) * (1 + tva_ / 100);
                                        context.Database.ExecuteSqlRaw("update detfavoirs set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detfavoirid={9}",
                                            taxe1_, taxe2_, tva_, vtaxe1_, vtaxe2_,
                                            vtva_,
                                            ttcnet, item.totalht + vtaxe1_ + vtaxe2_ + vtva_, vhtnetbrut, item.detfavoirid);
                                    }
                                    context.Database.CommitTransaction();
                                }
                                catch (Exception)
                                {
                                    context.Database.RollbackTransaction();
                                }
                            }

                        }

                    }
                }
                // Always reloads, whether or not a branch ran, and this also aligns ancienmodeid
                // with the current mode.
                myrefresh();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);

            }
        }

        /// <summary>
        /// Shown stock mode. The setter copies the value into Entity.modestock, so Entity must
        /// exist whenever this is assigned.
        /// </summary>
        public int Mymodestock
        {
            get
            {
                return this._Mymodestock;
            }
            set
            {
                if (this._Mymodestock == value)
                    return;
                this._Mymodestock = value;
                this.RaisePropertyChanged(x => x.Mymodestock);
                this.Entity.modestock = this.Mymodestock;
            }
        }

        /// <summary>
        /// Declared virtual so the generated POCO subclass can notify on changes. OnEntityChanged
        /// also raises the notification explicitly.
        /// </summary>
        public virtual string TileEdit { get; set; }
        /// <summary>
        /// Runs each time the base assigns Entity, including after LoadEntityByKey. It copies
        /// header fields into the My* properties, triggers recalculdet on a mode change and loads
        /// the detail tab.
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();
                this.Showsite = mydbinit.showsite;
                this.RaisePropertyChanged(vm => vm.Showsite);
                // Mystate and Isedit are opposites: Mystate is true for an unsaved record, Isedit
                // for a stored one.
                this.Mystate = this.IsNew();
                this.RaisePropertyChanged(vm => vm.Mystate);
                this.Isedit = !this.IsNew();
                this.RaisePropertyChanged(vm => vm.Isedit);
                // Fields are copied only for a non-null entity that the repository reports as
                // having a key. Otherwise only the title is set.
                if (this.Entity != null && this.Repository.HasPrimaryKey(this.Entity))
                {
                    if (this.IsNew())
                    {
                        this.TileEdit = "Nouveau Avoir Achat";
                    }
                    else
                    {
                        this.TileEdit = "Avoir Achat N° " + this.Entity.favoirnumero.ToString();
                    }
                    this.RaisePropertyChanged(vm => vm.TileEdit);
                    // Assigning the entity's own mode back through the setter writes the same
                    // value into Entity, so the entity is not altered.
                    this.Mymodeid = this.Entity.modepieceid;
                    this.RaisePropertyChanged(vm => vm.Mymodeid);
                    this.Mysiteid = this.Entity.siteid;
                    this.RaisePropertyChanged(vm => vm.Mysiteid);
                    this.Showmodestock = mydbinit.modestock > 0;
                    this.RaisePropertyChanged(vm => vm.Showmodestock);
                    this.Mymodestock = this.Entity.modestock;
                    this.RaisePropertyChanged(vm => vm.Mymodestock);
                    // Must run before ancienmodeid is updated below, or the old mode would already
                    // be overwritten and the change never detected.
                    if (this.ancienmodeid > 0 && ancienmodeid != this.Mymodeid)
                    {
                        recalculdet();
                        // recalculdet reloaded the header. Clearing the flag makes the
                        // EditOrder(0) call below refetch rows carrying the new tax values.
                        Loadeddetail = false;
                    }
                    // Does nothing until ViewLoaded has set Loadedcommande, unless grid entry mode
                    // is on.
                    EditOrder(0);
                    // Records the mode for comparison on the next load.
                    this.ancienmodeid = this.Mymodeid;
                    this.Myetatid = this.Entity.etatfactureid;
                    this.RaisePropertyChanged(vm => vm.Myetatid);
                    // The setter also refreshes the supplier's solde and echeance when the id
                    // changes and is positive.
                    this.Myfournisseurid = this.Entity.fournisseurid;
                    this.RaisePropertyChanged(vm => vm.Myfournisseurid);
                }
                else
                {
                    this.TileEdit = "Nouveau Facture Achat";
                    this.RaisePropertyChanged(vm => vm.TileEdit);
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private int mymodeid;
        /// <summary>
        /// Payment mode edited in the view. Every distinct value is written at once into
        /// Entity.modepieceid, which is what recalculdet reads.
        /// </summary>
        public int Mymodeid
        {
            get
            {
                return this.mymodeid;
            }
            set
            {
                if (this.mymodeid == value)
                    return;
                this.mymodeid = value;
                this.RaisePropertyChanged(x => x.Mymodeid);
                this.Entity.modepieceid = this.Mymodeid;
            }
        }
        private int myetatid;
        /// <summary>
        /// Status edited in the view. Each distinct value is copied into Entity.etatfactureid.
        /// </summary>
        public int Myetatid
        {
            get
            {
                return this.myetatid;
            }
            set
            {
                if (this.myetatid == value)
                    return;
                this.myetatid = value;
                this.RaisePropertyChanged(x => x.Myetatid);
                this.Entity.etatfactureid = this.Myetatid;
            }
        }

        /// <summary>
        /// Starts from the current site in mydbinit, before any entity is loaded.
        /// </summary>
        private int _Mysiteid { get; set; } = mydbinit.mysite.siteid;
        public int Mysiteid
        {
            get { return _Mysiteid; }
            set
            {
                if (_Mysiteid == value)
                    return;
                _Mysiteid = value;
                this.RaisePropertyChanged(x => x.Mysiteid);
                // Zero or negative values are kept in the view model but never copied to the
                // entity. SaveCore then falls back to the current site for a new record.
                if (_Mysiteid > 0)
                    this.Entity.siteid = this.Mysiteid;
            }
        }
        private Galvalia.Model.site selectedsite;
        /// <summary>
        /// Only stored and announced; nothing here copies it into the entity.
        /// </summary>
        public Galvalia.Model.site Selectedsite
        {
            get
            {
                return this.selectedsite;
            }
            set
            {
                if (selectedsite == value)
                    return;
                this.selectedsite = value;
                this.RaisePropertyChanged(x => x.Selectedsite);
            }
        }
        private List<Galvalia.Model.site> _Lookupsite;
        /// <summary>
        /// Loads every site from mycontext on the first read made after Entity exists, then returns
        /// that cached list. While Entity is null it returns null.
        /// </summary>
        public List<Galvalia.Model.site> Lookupsite
        {
            get
            {
                if (Entity != null && _Lookupsite == null)
                {
                    _Lookupsite = this.mycontext.sites.ToList();

                }
                return _Lookupsite;
            }
            set
            {
                if (_Lookupsite == value)
                    return;
                _Lookupsite = value;
                this.RaisePropertyChanged(x => x.Lookupsite);
            }
        }
        /// <summary>
        /// Assigning null and then the same instance makes both assignments real changes, so the
        /// base reruns its entity-change handling. Notifications are then raised for every
        /// property.
        /// </summary>
        private void ChildViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            Galvalia.Model.favoir cc = this.Entity;
            this.Entity = null;
            this.Entity = cc;
            this.RaisePropertiesChanged();
        }
        /// <summary>
        /// Copies the lookup selections into the entity, sets stamp duty, and gives a new record
        /// its site, user and number before the base save. An error is shown and reported as a
        /// failed save.
        /// </summary>
        protected override bool SaveCore()
        {
            try
            {
                if (this.Selectedfournisseur != null) { this.Entity.fournisseurid = this.Selectedfournisseur.fournisseurid; }
                if (this.Selectedetat != null) { this.Entity.etatfactureid = this.Selectedetat.etatfactureid; }
                if (this.Selectedmode != null) { this.Entity.modepieceid = this.Selectedmode.modepieceid; }
                // A selected mode with istimbre set gives a stamp duty of 0. With no mode
                // selected, or istimbre clear, the company's droittimbre is used.
                if (Selectedmode != null && Selectedmode.istimbre)
                    this.Entity.droittimbre = decimal.Zero;
                else
                    this.Entity.droittimbre = mydbinit.mysociete.droittimbre;
                if (IsNew())
                {
                    // Only for a record being created; stored records keep their site, user and
                    // number.
                    if (this.Mysiteid <= 0) { this.Entity.siteid = mydbinit.mysite.siteid; }
                    this.Entity.userid = mydbinit.userid;
                    // The number comes from favoir.Getnumber over a no-tracking query of favoirs
                    // for the year of favoirdate. It is taken right before the base save.
                    this.Entity.favoirnumero = favoir.Getnumber(this.mycontext.favoirs.AsNoTracking(), this.Entity.favoirdate.Year);
                }
                return base.SaveCore();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Called when the view loads. For a stored record it opens the gate and loads the detail
        /// tab at once. The gate is opened again after the try, so a new record unlocks EditOrder
        /// as well.
        /// </summary>
        [Command]
        public void ViewLoaded()
        {
            try
            {
                if (this.IsNew() == false)
                {
                    // Must precede EditOrder, which returns early while Loadedcommande is false
                    // and grid entry mode is off.
                    this.Loadedcommande = true;
                    this.EditOrder(0);
                }
            }
            catch (Exception)
            {

            }
            this.Loadedcommande = true;
        }



        /// <summary>
        /// Once a tab has loaded, its flag makes EditOrder skip it. Callers set Loadeddetail back
        /// to false to force the detail tab to reload.
        /// </summary>
        public bool Loadeddetail { get; set; } = false;
        public bool Loadedcommande { get; set; } = false;
        /// <summary>
        /// Index of the selected tab; myrefreshTab moves it back to the first tab.
        /// </summary>
        public int SelectedIndex { get; set; } = 0;
        /// <summary>
        /// Returns to the first tab, reloads the header and forces the detail tab to refetch.
        /// </summary>
        public void myrefreshTab()
        {
            try
            {
                this.SelectedIndex = 0;
                this.RaisePropertyChanged(x => x.SelectedIndex);
                myrefresh();
                Loadeddetail = false;
                EditOrder(0);

            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Balance of the current supplier, filled by the Myfournisseurid setter and by myrefresh.
        /// </summary>
        private decimal _MySolde { get; set; } = decimal.Zero;
        public decimal MySolde
        {
            get
            {
                return this._MySolde;
            }
            set
            {
                if (_MySolde == value)
                    return;
                this._MySolde = value;
                this.RaisePropertyChanged(x => x.MySolde);
            }
        }


        /// <summary>
        /// Due amount of the current supplier, filled alongside MySolde.
        /// </summary>
        private decimal _MyEcheance { get; set; } = decimal.Zero;
        public decimal MyEcheance
        {
            get
            {
                return this._MyEcheance;
            }
            set
            {
                if (_MyEcheance == value)
                    return;
                this._MyEcheance = value;
                this.RaisePropertyChanged(x => x.MyEcheance);
            }
        }

        /// <summary>
        /// Nothing in this class resets these two flags, so tabs 2 and 4 navigate only once for a
        /// given view model.
        /// </summary>
        public bool Loadedbls { get; set; } = false;
        private bool Loadedreglement { get; set; } = false;
        /// <summary>
        /// The parameter is a tab index: 0 loads the details, 2 the bls view and 4 the payments
        /// view, and any other value does nothing. A parameter that is not a boxed int fails the
        /// cast and is silently ignored.
        /// </summary>
        [Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {
                // Returns early before ViewLoaded has opened the gate, unless grid entry mode is
                // on.
                if (!this.Loadedcommande && mydbinit.saisiegridrow==false) return;
                if (parameter != null)
                {


                    switch (((int)parameter))
                    {
                        case (0):
                            {
                                if (Loadeddetail == false)
                                {
                                    // A missing or unsaved record has no rows to show. The method
                                    // returns with the flag still false, so a later call can try
                                    // again.
                                    if (this == null || this.Entity == null || this.IsNew()) return;
                                    // Grid entry mode fills Listedets directly. Otherwise the
                                    // detail view is navigated inside the frame service registered
                                    // under the given key.
                                    if (mydbinit.saisiegridrow == true)
                                    {
                                        remplirgriddet();
                                        Loadeddetail = true;
                                    }
                                    else
                                    {
                                        var frame5 = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
                                        var builder5 = new Dictionary<string, object>();
                                        builder5.Add("typeid", 18);
                                        builder5.Add("documentid", this.Entity.favoirid);
                                        builder5.Add("fournisseurid", this.Entity.fournisseurid);
                                        builder5.Add("date", this.Entity.favoirdate);
                                        builder5.Add("siteid", this.Entity.siteid);
                                        // This view model is passed as the parent of the navigated
                                        // view, together with the record's id, supplier, date and
                                        // site.
                                        frame5.Navigate("detailffactureView", builder5, this);
                                        Loadeddetail = true;
                                    }


                                }
                                break;
                            }
                        case (2):
                            {
                                if (Loadedbls == false)
                                {
                                    if (this == null || this.Entity == null || this.IsNew()) return;
                                    var frame6 = this.GetService<INavigationService>("dxFrameNavigationServicebls");
                                    // Unlike the detail tab, the navigation parameter here is just
                                    // the favoirid.
                                    frame6.Navigate("fblFacturationView", this.Entity.favoirid, this);
                                    Loadedbls = true;
                                }
                                break;
                            }
                        case (4):
                            {
                                if (Loadedreglement == false)
                                {
                                    if (this == null || this.Entity == null || this.IsNew()) return;
                                    var frame5 = this.GetService<INavigationService>("dxFrameNavigationServicedetail4");
                                    frame5.Navigate("reglementfavoirdetView", this.Entity.favoirid, this);
                                    Loadedreglement = true;
                                }
                                break;
                            }
                    }
                }
            }
            catch (Exception)
            {

            }
        }
        [Command]
        public virtual void Transfert(object parameter)
        {

        }
        private long myfournisseurid { get; set; }
        /// <summary>
        /// The setter refreshes solde and echeance from the supplier table. Unlike Mymodeid, it
        /// does not write Entity.fournisseurid; SaveCore takes that from Selectedfournisseur.
        /// </summary>
        public long Myfournisseurid
        {
            get
            {
                return this.myfournisseurid;
            }
            set
            {
                if (this.myfournisseurid == value)
                    return;
                this.myfournisseurid = value;
                this.RaisePropertyChanged(x => x.Myfournisseurid);
                if (Myfournisseurid > 0)
                {

                    // One no-tracking query per distinct value. A zero or unknown id leaves the
                    // previous balance on screen.
                    var mh = this.mycontext.fournisseurs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid).FirstOrDefault();
                    if (mh != null)
                    {
                        this.MySolde = mh.solde;
                        this.RaisePropertyChanged(x => x.MySolde);
                        this.MyEcheance = mh.echeance;
                        this.RaisePropertyChanged(x => x.MyEcheance);

                    }
                }
            }
        }
        private Galvalia.Model.fournisseur selectedfournisseur;
        /// <summary>
        /// For a new record only, copies the supplier's tauxrs into the entity and falls back to
        /// the company rate when the supplier's rate is zero or below. For example, a supplier rate
        /// of 0 with a company rate of 1.5 gives 1.5.
        /// </summary>
        public Galvalia.Model.fournisseur Selectedfournisseur
        {
            get
            {
                return this.selectedfournisseur;
            }
            set
            {
                if (selectedfournisseur == value)
                    return;
                this.selectedfournisseur = value;
                this.RaisePropertyChanged(x => x.Selectedfournisseur);
                if (this.IsNew() && Selectedfournisseur != null)
                {
                    var rr = Selectedfournisseur.tauxrs;
                    this.Entity.tauxrs = rr > 0 ? rr : mydbinit.mysociete.tauxrs;
                }


            }
        }
        private Galvalia.Model.modepiece selectedmode;
        /// <summary>
        /// Read by SaveCore to set modepieceid and to choose the stamp duty.
        /// </summary>
        public Galvalia.Model.modepiece Selectedmode
        {
            get
            {
                return this.selectedmode;
            }
            set
            {
                if (selectedmode == value)
                    return;
                this.selectedmode = value;
                this.RaisePropertyChanged(x => x.Selectedmode);

            }
        }

        private Galvalia.Model.etatfacture selectedetat;
        /// <summary>
        /// Read by SaveCore to set etatfactureid.
        /// </summary>
        public Galvalia.Model.etatfacture Selectedetat
        {
            get
            {
                return this.selectedetat;
            }
            set
            {
                if (selectedetat == value)
                    return;
                this.selectedetat = value;
                this.RaisePropertyChanged(x => x.Selectedetat);

            }
        }





        /// <summary>
        /// GetLookUpEntitiesViewModel builds a lookup collection from the unit of work's modepieces
        /// and caches it per property, so repeated reads return the same instance.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.modepiece> Lookupmode { get { return this.GetLookUpEntitiesViewModel<favoirViewModel, Galvalia.Model.modepiece, int>(x => x.Lookupmode, x => x.modepieces); } }

        public IEntitiesViewModel<Galvalia.Model.etatfacture> Lookupetat { get { return this.GetLookUpEntitiesViewModel<favoirViewModel, Galvalia.Model.etatfacture, int>(x => x.Lookupetat, x => x.etatfactures); } }

        public IEntitiesViewModel<Galvalia.Model.fournisseur> LookUpfournisseurs { get { return this.GetLookUpEntitiesViewModel<favoirViewModel, Galvalia.Model.fournisseur, long>(x => x.LookUpfournisseurs, x => x.fournisseurs); } }

        /// <summary>
        /// Opens an existing product or supplier document by id. Other model names are ignored, as
        /// is an id of zero. An argument of another type becomes null after the cast, and the
        /// resulting exception is swallowed.
        /// </summary>
        public void EditDocument(object arg)
        {
            try
            {
                if (arg == null)
                    return;
                FindCommandParametersConverter.FindCommandParameters mypar = arg as FindCommandParametersConverter.FindCommandParameters;
                if (mypar.Myid == 0)
                    return;
                switch (mypar.Mymodel)
                {
                    case "produit":
                        DocumentManagerService.ShowExistingEntityDocument<produit, long>(this, mypar.Myid, null);
                        break;
                    case "fournisseur":
                        DocumentManagerService.ShowExistingEntityDocument<fournisseur, long>(this, mypar.Myid, null);
                        break;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Opens a new tab for a product, supplier or favoir. Each uses an Individual unit-of-work
        /// policy, so the new document saves independently of this one. Each tab id is a prefix
        /// followed by the current long date string.
        /// </summary>
        public void CreateDocument(object arg)
        {
            try
            {
                string idd = "produitViewNew";
                ViewModelInitInfo info = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                switch (arg as string)
                {
                    case "produit":
                        info = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        idd = "produitViewNew" + System.DateTime.Now.ToLongDateString();
                        // The new product view model gets this view model as its parent, so it can
                        // refer back to this document.
                        var produitvm = ProduitViewModel.Create(null, info, idd, null, 1, false);
                        produitvm.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new produitView(0) { DataContext = produitvm }, "Nouveau Produit", idd));
                        break;

                    case "fournisseur":
                        info = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        idd = "fournisseurViewNew" + System.DateTime.Now.ToLongDateString();
                        var fournisseurvm = fournisseurViewModel.Create(null, info, idd);
                        fournisseurvm.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fournisseurView(0) { DataContext = fournisseurvm }, "Nouveau Fournisseur", idd));
                        break;

                    case "favoir":
                        // For a new favoir, MyClose runs before the replacement tab is built.
                        MyClose();
                        info = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Individual, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        idd = "favoirViewNew" + System.DateTime.Now.ToLongDateString();
                        var avoirvm = favoirViewModel.Create(null, info, idd);
                        avoirvm.ParentViewModel = this;
                        // Grid entry mode opens the window view, which also receives the view
                        // model in its constructor; otherwise the standard view is used.
                        if (mydbinit.saisiegridrow == true)
                        {
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new favoirwindowView(avoirvm) { DataContext = avoirvm }, "Nouveau Avoir Achat", idd));
                        }
                        else
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new favoirView() { DataContext = avoirvm }, "Nouveau Avoir achat", idd));
                        break;


                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// Hands the current entity to mycalcul.PrintMyfavoir with both flags false. Errors appear
        /// in a message box.
        /// </summary>
        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                mycalcul.PrintMyfavoir(Entity, false, false);

            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message);
            }
        }
        /// <summary>
        /// A single long-lived context created on first use. It serves lookups, supplier balances
        /// and the detail grid, while writes go through short-lived contexts.
        /// </summary>
        private Galvalia.Model.departmentContext _context;
        protected departmentContext mycontext
        {
            // Lazily creates the context, so nothing touches the database until the first read.
            get { return _context ?? (_context = new Galvalia.Model.departmentContext()); }
            set
            {
                _context = value;
                this.RaisePropertyChanged(x => x.mycontext);
            }
        }

        /// <summary>
        /// Opens the masteremail dialog prefilled with the record id, supplier, title and subject.
        /// On close, Rr_Closed reloads the header and the detail tab.
        /// </summary>
        [Command]
        public void SendEmail()
        {
            try
            {
                var rr2 = new Views.masteremail();
                var vm2 = new Views.masteremailViewModel(rr2);
                var param2 = new Dictionary<string, object>();
                param2.Add("documentid", this.Entity.favoirid);
                param2.Add("Mytitle", "Envoi Email Avoir Achat N° : " + this.Entity.favoirnumero.ToString());
                param2.Add("typeid", 18);
                param2.Add("Myobjet", "Avoir Achat N° : " + this.Entity.favoirnumero.ToString());
                param2.Add("fournisseurid", this.Entity.fournisseurid);
                vm2.getparams(param2);
                rr2.DataContext = vm2;
                rr2.Closed += Rr_Closed;
                rr2.ShowDialog();
            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Opens the product's purchase history for the current supplier. A null id, or a product
        /// absent from LookUpproduits, opens nothing. This call passes type 13, not the 18 used
        /// elsewhere.
        /// </summary>
        [Command]
        public void ShowMyJournal(long? prid = default)
        {
            try
            {
                if (prid == null)
                    return;
                var pro = LookUpproduits.Where(x => x.produitid == prid).FirstOrDefault();
                if (pro == null)
                    return;
                var rr2 = new historiqueproduitView(null);
                var param2 = new Dictionary<string, object>();
                param2.Add("documentid", this.Entity.favoirid);
                param2.Add("typeid", 13);
                param2.Add("Mytitle", "Historique Achat : " + pro.produitlibelle);
                param2.Add("prodid", prid);
                param2.Add("fournisseurid", this.Myfournisseurid);
                rr2.getparams(param2);
                rr2.ShowDialog();
            }
            catch (Exception)
            {

            }
        }

        private int _Mymodestock = 0;
        public bool Nochangemodestock { get; set; } = false;

        private long? _Myproduitid { get; set; }
        /// <summary>
        /// The product picked by setproduitbycode or getproduitbyid. A null value means no product
        /// matched.
        /// </summary>
        public long? Myproduitid
        {
            get { return _Myproduitid; }
            set
            {
                if (_Myproduitid == value)
                    return;
                _Myproduitid = value;
                this.RaisePropertyChanged(x => x.Myproduitid);
            }
        }
        private bool _Isedit { get; set; }
        /// <summary>
        /// The getter always recomputes the value from IsNew, so anything assigned through the
        /// setter is replaced on the next read. The setter only decides whether to raise a
        /// notification.
        /// </summary>
        public bool Isedit
        {
            get
            {
                this._Isedit = !this.IsNew();
                return _Isedit;
            }
            set
            {
                if (_Isedit == value)
                    return;
                _Isedit = value;
                this.RaisePropertyChanged(x => x.Isedit);
            }
        }

        /// <summary>
        /// After the multiple-entry dialog closes, reloads the header and the grid to show the rows
        /// it wrote.
        /// </summary>
        private void Me_Closed(object? sender, EventArgs e)
        {
            try
            {
                myrefresh();
                remplirgriddet();
            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Returns qtestock plus qtestock2 of the first stock row for the product at the current
        /// site, narrowed to produit2id when one is given. For example, 5 and 3 give 8. With no
        /// row, or on an error, it returns 0.
        /// </summary>
        decimal getstockbyid(long id, long? id2 = null)
        {
            try
            {
                // With id2 null, the ternary reduces to true, so the product and site filters
                // alone decide the match.
                var ee = this.mycontext.stocks.AsNoTracking().Where(x => x.produitid == id && x.siteid == this.Mysiteid && (id2 != null ? (x.produit2id == (long)id2) : true)).FirstOrDefault();
                if (ee != null)
                {
                    return ee.qtestock + ee.qtestock2;
                }
            }
            catch (Exception)
            {
            }
            return 0;
        }

        public produitsview SelectedProduct { get; set; }
        /// <summary>
        /// Fills the grid row vv from the product with that id. With mydbinit.Istaillecouleur set,
        /// it opens the editmultiple dialog instead and leaves vv untouched. An unknown id clears
        /// the row's product fields. The in modifier stops vv being replaced but still allows its
        /// properties to change.
        /// </summary>
        public void getproduitbyid(long? id, in Detailvente vv)
        {
            try
            {
                if (vv == null)
                    return;
                var pro = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();

                if (pro != null)
                {
                    if (mydbinit.Istaillecouleur)
                    {
                        var fenetremultiple = new editmultiple(this.Entity.favoirdate, 18, pro.produitid, this.Entity.favoirid, true, true, Mysiteid, null, 0, pro, false, null);
                        fenetremultiple.Closed += Me_Closed;
                        fenetremultiple.ShowDialog();

                    }
                    else
                    {
                        SelectedProduct = pro;
                        this.Myproduitid = pro.produitid;
                        vv.produitid = Myproduitid;
                        vv.libelle = pro.produitlibelle;
                        vv.code = pro.produitcode;
                        vv.reference = pro.reference;
                        vv.dc = pro.dcachat;
                        vv.fodec = pro.fodecachat;
                        vv.tva = pro.tvaachat;
                        vv.prixht = pro.ht_achat;
                        vv.remise = pro.remise_achat;
                        vv.remise2 = decimal.Zero;
                        vv.remise3 = decimal.Zero;
                        // Example: ht_achat 100, dcachat 1, fodecachat 1, tvaachat 19 and
                        // remise_achat 10 give prixttc 121.38, totalhtnet 90 and totalttcnet 100 ×
                        // 0.9 × 1.02 × 1.19 = 109.242.
                        vv.prixttc = pro.ht_achat * (1 + (pro.dcachat + pro.fodecachat) / 100) * (1 + (pro.tvaachat / 100));
                        vv.taxefamilleid = pro.taxefamilleid;
                        // The quantity starts at 1, so the HT and TTC totals start equal to their
                        // unit prices.
                        vv.qte = 1;
                        vv.totalht = pro.ht_achat;
                        vv.totalhtnet = vv.totalht * (1 - pro.remise_achat / 100);
                        vv.totalttc = vv.prixttc;
                        vv.totalttcnet = pro.ht_achat * (1 - pro.remise_achat / 100) * (1 + (pro.dcachat + pro.fodecachat) / 100) * (1 + (pro.tvaachat / 100));
                        vv.prixttcnet = vv.totalttcnet;
                        // Stock is read without a produit2id filter, for the current site.
                        vv.qtestock = getstockbyid(pro.produitid);

                    }

                }
                else
                {
                    Myproduitid = null;
                    vv.produitid = null;
                    vv.libelle = "";
                    vv.code = "";
                    vv.reference = "";
                    vv.dc = decimal.Zero;
                    vv.fodec = decimal.Zero;
                    vv.tva = decimal.Zero;
                    vv.prixht = decimal.Zero;
                    vv.remise = decimal.Zero;
                    vv.remise2 = decimal.Zero;
                    vv.remise3 = decimal.Zero;
                    vv.prixttc = decimal.Zero;
                    vv.taxefamilleid = 0;
                    vv.totalht = decimal.Zero;
                    vv.totalhtnet = decimal.Zero;
                    vv.totalttc = decimal.Zero;
                    vv.totalttcnet = decimal.Zero;
                    vv.qtestock = decimal.Zero;
                    vv.prixttcnet = decimal.Zero;
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Finds a purchasable product whose code, reference or barcode2 matches the text
        /// regardless of case, or whose id equals the text when it parses as a number. Only
        /// Myproduitid is set; the grid row is not filled here.
        /// </summary>
        public void setproduitbycode(string code)
        {
            Int64 n;
            // Parsed before the try block. A null or non-numeric code makes isNumeric false, so
            // the id comparison never matches.
            bool isNumeric = Int64.TryParse(code, out n);
            try
            {
                if (string.IsNullOrEmpty(code))
                {
                    Myproduitid = null;
                }
                else
                {


                    // Runs in memory over the cached list, which is ordered by code, so the lowest
                    // code wins when several products match. For example, "123" matches code "123"
                    // or product id 123. An exception is swallowed and leaves Myproduitid
                    // unchanged.
                    var pro = LookUpproduits.Where(x => x.produitcode.ToLower() == code.ToLower() || x.reference != null && x.reference.ToLower() == code.ToLower() || x.barcode2 != null && x.barcode2.ToLower() == code.ToLower() || (isNumeric == true && x.produitid == n))
                    .FirstOrDefault();
                    if (pro != null)
                    {
                        this.Myproduitid = pro.produitid;

                    }
                    else
                    {
                        Myproduitid = null;
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        private ObservableCollection<produitsview> _LookUpproduits;
        /// <summary>
        /// Lazily loads, once, the no-tracking product views flagged isachat, ordered by
        /// produitcode. remplirproduit replaces the list when a fresh one is needed.
        /// </summary>
        public ObservableCollection<produitsview> LookUpproduits
        {
            get
            {
                if (_LookUpproduits == null)
                {
                    _LookUpproduits = new ObservableCollection<produitsview>(this.mycontext.produitsviews.AsNoTracking().Where(x => x.isachat == true).OrderBy(v => v.produitcode));

                }
                return _LookUpproduits;
            }
            set
            {
                if (_LookUpproduits == value)
                    return;
                _LookUpproduits = value;
                this.RaisePropertyChanged(x => x.LookUpproduits);
            }
        }
        /// <summary>
        /// Rebuilds the product list from the database, for example after a new product was created
        /// from CreateDocument.
        /// </summary>
        public void remplirproduit()
        {
            try
            {
                LookUpproduits = new ObservableCollection<produitsview>(this.mycontext.produitsviews.AsNoTracking().Where(x => x.isachat == true).OrderBy(v => v.produitcode));
                this.RaisePropertyChanged(x => x.LookUpproduits);
            }
            catch (Exception)
            {

            }
        }


        /// <summary>
        /// Deletes one detail row by id. When prodidparent is positive, it also deletes every row
        /// of this record whose produitid equals prodidparent. It then reloads the grid and the
        /// header.
        /// </summary>
        public void deleterowdet(long id, long prodidparent = 0)
        {
            try
            {
                using (var context = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        // Both statements are scoped to this favoirid, so rows of other records
                        // are never touched.
                        if (prodidparent > 0)
                            context.Database.ExecuteSqlRaw("delete from detfavoirs where favoirid={0} and (detfavoirid={1} or produitid={2})", this.Entity.favoirid, id, prodidparent);
                        else
                            context.Database.ExecuteSqlRaw("delete from detfavoirs where favoirid={0} and detfavoirid={1}", this.Entity.favoirid, id);
                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        context.Database.RollbackTransaction();

                    }
                }

                // The grid reload runs even when the delete was rolled back, so the grid always
                // matches the database.
                remplirgriddet();
                this.myrefresh();
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Inserts a new detail row built from the grid row rr. Under the grouping setting, it
        /// instead adds the quantity to an existing saved row of the same product after the user
        /// confirms.
        /// </summary>
        public void addrowdet(Detailvente rr)
        {
            try
            {
                var SelectedProduct = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                // Merging happens only when grouping is on and moderegroupeqte is anything other
                // than 1.
                if (mydbinit.isregroupeqte == true && mydbinit.moderegroupeqte != 1)
                {
                    // Only saved rows, those with an id, are candidates. A product missing from
                    // LookUpproduits makes this lookup throw, and nothing is added.
                    var ligneexistante = _Listedets.Where(x => x.produitid == SelectedProduct.produitid && x.id != null).FirstOrDefault();
                    if (ligneexistante != null)
                    {
                        // Answering anything but Yes reloads the grid from the database, which
                        // discards the unsaved row.
                        if (DXMessageBox.Show("Confirmation", "Article existe déja Voulez vous Continuer ?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            remplirgriddet();
                            return;
                        }
                        // Example: an existing qte of 2 plus 3 at prixht 10 with remise 10 and no
                        // other discounts gives qte 5, totalht 50 and totalhtnet 45. The three
                        // discounts compound.
                        ligneexistante.qte = ligneexistante.qte + rr.qte;
                        ligneexistante.totalht = ligneexistante.qte * ligneexistante.prixht;
                        ligneexistante.totalhtnet = ligneexistante.totalht * (1 - ligneexistante.remise / 100) * (1 - ligneexistante.remise2 / 100) * (1 - ligneexistante.remise3 / 100);
                        ligneexistante.totalttc = ligneexistante.prixttc * ligneexistante.qte;
                        ligneexistante.totalttcnet = ligneexistante.totalttc * (1 - ligneexistante.remise / 100) * (1 - ligneexistante.remise2 / 100) * (1 - ligneexistante.remise3 / 100);
                        ligneexistante.prixttcnet = ligneexistante.prixttc * (1 - ligneexistante.remise / 100) * (1 - ligneexistante.remise2 / 100) * (1 - ligneexistante.remise3 / 100);
                        // editrowdet saves the merged row and reloads the header; the grid is then
                        // rebuilt from the database.
                        editrowdet(ligneexistante);
                        remplirgriddet();
                        return;
                    }
                }
                using (var context = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        // Example: totalhtnet 100, dc 1, fodec 1, tva 19 gives vtva 19.38, vtaxe1
                        // 1 and vtaxe2 1. VAT applies to the amount that includes both taxes, as
                        // in recalculdet.
                        decimal vtva = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                        decimal taxe1_ = rr.totalhtnet * (rr.dc / 100), taxe2_ = rr.totalhtnet * (rr.fodec / 100);
                        // Listedets is sorted by descending ordre, so its first row holds the
                        // highest order. A new row gets one more, for example 4 becomes 5; an
                        // empty grid gives 1.
                        var maxordre = _Listedets.FirstOrDefault();
                        int ordree = 1;
                        if (maxordre != null)
                            ordree = maxordre.ordre + 1;

                        // The row takes its site, date and stock mode from the header, not from
                        // the grid row.
                        context.detfavoirs.Add(new detfavoir() { favoirid = this.Entity.favoirid, produitid = (long)rr.produitid, produit2id = rr.produit2id, taxefamilleid = rr.taxefamilleid
                            , qte = rr.qte, ht = rr.prixht, ttc = rr.prixttc
                            , totalht = rr.totalht, totalhtnet = rr.totalhtnet, totalttc = rr.totalttc, totalttcnet = rr.totalttcnet
                            , remise = rr.remise, remise2 = rr.remise2, remise3 = rr.remise3, tva = rr.tva
                            , vtva = vtva, taxe1 = rr.dc, vtaxe1 = taxe1_ 
                            , taxe2 = rr.fodec, vtaxe2 = taxe2_,siteid= this.Mysiteid,date= this.Entity.favoirdate, description = rr.description, ordre = ordree,prodid= rr.prodid, modestock = Entity.modestock });

                        // A failed insert is swallowed. The grid and header reloads below still
                        // run and show the database as it is.
                        context.SaveChanges();
                    }
                    catch (Exception)
                    {
                    }
                }
                remplirgriddet();
                this.myrefresh();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Writes the grid row's quantities, prices, discounts and freshly computed tax amounts
        /// onto the stored row with the same id in this record. When no such row exists, nothing is
        /// written; the header is still reloaded.
        /// </summary>
        public void editrowdet(Detailvente rr)
        {
            try
            {

                using (var context = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        decimal vtva = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                        decimal taxe1_ = rr.totalhtnet * (rr.dc / 100), taxe2_ = rr.totalhtnet * (rr.fodec / 100);
                        // Filtering on favoirid as well keeps an id from another record from being
                        // updated.
                        var mm = context.detfavoirs.Where(x => x.detfavoirid == rr.id && x.favoirid == this.Entity.favoirid).FirstOrDefault();

                        if (mm != null)
                        {

                            mm.vtva = vtva;
                            mm.vtaxe1 = taxe1_;
                            mm.vtaxe2 = taxe2_;
                            mm.qte = rr.qte;
                            mm.ht = rr.prixht;
                            mm.ttc = rr.prixttc;
                            mm.totalht = rr.totalht;
                            mm.totalhtnet = rr.totalhtnet;
                            mm.totalttc = rr.totalttc;
                            mm.totalttcnet = rr.totalttcnet;
                            mm.ttcnet = rr.prixttcnet;

                            mm.remise = rr.remise;
                            mm.remise2 = rr.remise2;
                            mm.remise3 = rr.remise3;
                            mm.remiseglobal = rr.remiseg;
                            mm.description = rr.description;
                            // The row is marked Modified, so SaveChanges writes every mapped
                            // column, not only those assigned above.
                            context.detfavoirs.Attach(mm);
                            context.Entry(mm).State = EntityState.Modified;
                            context.SaveChanges();
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // Only the header is reloaded here. addrowdet rebuilds the grid after calling this
                // method, and in grid editing the edited row already shows its values.
                this.myrefresh();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Renumbers ordre from the row count down to 1, following the current order of Listedets.
        /// A three-row grid gives 3, 2, 1. Because the grid sorts by descending ordre, the
        /// on-screen order is kept after reloading.
        /// </summary>
        public void Rorder(int Mytypeid)
        {
            try
            {
                // An empty grid needs no renumbering. A null list throws and is reported in the
                // message box.
                if (_Listedets.Any() == false) return;
                using (var context = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        int ordr = Listedets.Count;
                        context.Database.BeginTransaction();
                        foreach (var item in Listedets)
                        {
                            context.Database.ExecuteSqlRaw("update detfavoirs set ordre={0} where detfavoirid={1}", ordr, item.id);
                            ordr--;
                        }
                        context.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {
                        context.Database.RollbackTransaction();

                    }
                }
                remplirgriddet();
            }
            catch (Exception e)
            {
                System.Windows.MessageBox.Show(e.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private ObservableCollection<Detailvente> _Listedets;
        /// <summary>
        /// Always replaced with a new collection rather than changed in place, so the notification
        /// fires on every reload.
        /// </summary>
        public ObservableCollection<Detailvente> Listedets
        {
            get
            {
                return _Listedets;
            }
            set
            {
                if (_Listedets == value)
                    return;
                _Listedets = value;
                this.RaisePropertyChanged(x => x.Listedets);
            }
        }
        /// <summary>
        /// Rebuilds the grid: it empties the list first, so an unsaved record shows no rows. It
        /// then converts this record's detfavoirviews, highest ordre first, through
        /// Detailvente.GetInfofavoir using the configured display mode.
        /// </summary>
        public void remplirgriddet()
        {
            try
            {
                Listedets = new ObservableCollection<Detailvente>();
                if (this.IsNew()) return;
                Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfofavoir(this.mycontext.detfavoirviews.AsNoTracking()
                    .Where(x => x.documentid == this.Entity.favoirid)
                    .OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));
            }
            catch (Exception)
            {

            }
        }
    }
}
