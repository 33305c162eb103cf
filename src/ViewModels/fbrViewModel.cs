/*
 * Edits one fbr record and its detail lines in detfbrs; the record's own captions call it "Retour
 * Achat". The base class loads and saves the header through the unit of work. The line grid, tax
 * recalculation, renumbering, deletion and conversion into a favoir write straight to the database
 * through short-lived departmentContext instances, and myrefresh then rereads the record. A lazily
 * created departmentContext (mycontext) serves lookups such as products, sites and line rows. The
 * Loadeddetail and Loadecommandebl flags make EditOrder load each pane once, so callers clear
 * Loadeddetail before calling EditOrder(0) to force a reload; dialogs opened from here reread the
 * record when they close.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using FastReport;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;
using Galvalia.Views.Production;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Dynamic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Numerics;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Single-record view model over the fbrs set with long keys and the department unit of work.
    /// The base class owns Entity, IsNew, saving and loading by key.
    /// </summary>
    public  class fbrViewModel : SingleObjectViewModel<Galvalia.Model.fbr, long, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        public System.Windows.WindowState WindowState { get; set; }
        /// <summary>
        /// After Remplirtotal runs this holds exactly one row, a copy of the header totals for the
        /// totals grid.
        /// </summary>
        private ObservableCollection<Galvalia.Common.Detailtotal> itemstotal = new ObservableCollection<Galvalia.Common.Detailtotal>();
        public System.Windows.Data.ListCollectionView Viewtotal
        {

            // Builds a new view over itemstotal on every read, so each binding gets its own view
            // over the same shared collection.
            get { return new System.Windows.Data.ListCollectionView(itemstotal); }
        }


        [DevExpress.Mvvm.DataAnnotations.Command]
        public void Print()
        {
          
        }

        /// <summary>
        /// Creating through ViewModelSource makes virtual properties such as TileEdit raise change
        /// notifications. docid is passed on to the constructor unchanged.
        /// </summary>
        public static new fbrViewModel Create(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, DevExpress.Mvvm.ViewModel.ViewModelInitInfo parametre = null,string docid=null)
        {
            return ViewModelSource.Create(() => new fbrViewModel(unitOfWorkFactory, parametre, docid));
        }
        /// <summary>
        /// True when mydbinit.heightrow2 is positive; it is set once, in the constructor.
        /// </summary>
        public bool? Mywidhrow2 { get; set; }
        
     

       

       
      
        /// <summary>
        /// Uses the shared factory from UnitOfWorkSource when none is given. fbrs is the set being
        /// edited, and fbrnumero is handed to the base as the entity's display value.
        /// </summary>
        protected fbrViewModel(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null, DevExpress.Mvvm.ViewModel.ViewModelInitInfo parametre = null,string docid = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fbrs, x => x.fbrnumero)
        {
             // The override only forwards to the base, so this runs the base class's parameter
             // handling before the other fields are set.
             OnParameterChanged(parametre);
            // Receives the tab key that callers such as CreateDocument build for this view.
            this.Docid = docid;
            // Starts on the first tab; myrefreshTab resets it the same way.
            this.SelectedIndex = 0;

            Mywidhrow2 = mydbinit.heightrow2 > 0;
        }
        /// <summary>
        /// Rebuilds the totals row; a null argument does nothing.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command()]

        public void Getgridtotal(object obj)
        {
            if (obj != null)
            {
                Remplirtotal(obj);
            }
        }

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }

        /// <summary>
        /// Opens the clonage window maximized and passes this record's fbrid under the key "fbr".
        /// When it closes, myrefreshTab rereads the record and reloads its detail pane. Errors
        /// while opening it are shown in a message box.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command()]
        public void Cloner(object obj)
        {
            try
            {
                Views.clonageView d = new Views.clonageView(new Dictionary<string, object?> { { "fbr", Entity.fbrid } })
                {
                    WindowState = WindowState.Maximized
                };
                d.Closed += (sender, e) => { myrefreshTab(); };
                d.ShowDialog();
            }
            catch (Exception ex)
            {
                _ = DXMessageBox.Show("Erreur", ex.Message);
            }
        }
       
       
      
        /// <summary>
        /// Collects the header totals, works out the discount amount with taxes and opens the
        /// masterremise dialog with them. Rr_Closed rereads the record and reloads the detail pane
        /// when the dialog closes.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command()]
        public void ShowMasterremise()
        {
            try
            {
                long myno = 0;
                decimal? netht = 0;
                decimal? Mybrutnet = 0;
                decimal? Myacompte = 0;
                decimal? Myhtnet = 0;
                decimal? Mypremise = 0;
                decimal? Myvremise = 0;
                decimal? Mytimbre = 0;
                decimal? Myvremisettc = 0;
                decimal? Myhtbrut = 0;
                string mytitle = null;

                {
                    // The header values are read before the line query. Note that netht holds the
                    // header's totalttc, not its net HT.
                    var withBlock = Entity;
                    myno = withBlock.fbrnumero;
                    netht = withBlock.totalttc;
                    Myhtnet = withBlock.totalnetht;
                    Mypremise = withBlock.remise;
                    Myvremise = withBlock.vremise;
                    Myhtbrut = withBlock.totalbrutht;
                }
                // Lines are read without tracking from mycontext, filtered to this record; they
                // are summed only in the discount case below.
                var detlist = mycontext.detfbrs.AsNoTracking().Where(x => x.fbrid == Entity.fbrid); ;
                // When the header has a discount, the undiscounted amount is rebuilt from the
                // lines' totalttc plus Mytimbre. Without a discount the header totalttc is used as
                // it is. Example: lines summing to 120, a header totalttc of 108 and Mytimbre 0
                // give Mybrutnet 120.
                if (Mypremise > 0)
                {
                    Mybrutnet = detlist.Sum(x => x.totalttc) + Mytimbre;
                }
                else
                {
                    Mybrutnet = netht;
                }
                // Continuing the example, 120 - 108 - 0 gives a discount with taxes of 12. When
                // there is no discount, Mybrutnet equals netht, so this comes out as 0.
                Myvremisettc = Mybrutnet - netht - Mytimbre;
                mytitle = "Retour";

                // A record whose fbrnumero is still 0 opens no dialog. SaveCore is where a new
                // record gets its number.
                if (myno == 0)
                {
                    return;
                }

                var remisemasterv = new Views.masterremise();
                {
                    var withBlock = new Views.masterremiseViewModel(remisemasterv);
                    // Every value reaches the dialog's view model through this dictionary and
                    // getparams; typeid 17 is the same value that EditOrder and SendEmail pass.
                    var withBlock1 = new Dictionary<string, object>();
                    withBlock1.Add("documentid", Entity.fbrid);
                    withBlock1.Add("Mytitle", mytitle + " Achat N° : " + myno);
                    withBlock1.Add("Myinitnet", netht);
                    withBlock1.Add("Myinitbrutnet", Mybrutnet);
                    withBlock1.Add("Myinithtnet", Myhtnet);
                    withBlock1.Add("Myinitpremise", Mypremise);
                    withBlock1.Add("Myinitvremise", Myvremise);
                    withBlock1.Add("Myvremisettc", Myvremisettc);
                    withBlock1.Add("typeid", 17);
                    withBlock1.Add("Myinittimbre", Mytimbre);
                    withBlock1.Add("Myinitht", Myhtbrut);
                    withBlock1.Add("Mycorrection", Entity.correction);
                    withBlock.getparams(withBlock1);
                    remisemasterv.DataContext = withBlock;
                }
                remisemasterv.Closed += Rr_Closed;
                remisemasterv.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Rereads the record after lines were written through other contexts. OnEntitySaved tells
        /// the base that the current entity was saved, and LoadEntityByKey then loads it again by
        /// fbrid. That reload re-enters OnEntityChanged, as the comment in that method notes.
        /// Exceptions are dropped, which leaves the current entity in place.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                base.OnEntitySaved(Entity.fbrid, Entity, false);
                base.LoadEntityByKey(Entity.fbrid);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Keeps exactly one row, coded "total", that copies the header totals. On later calls the
        /// row is replaced rather than added, so the grid never holds two. Only the replace path
        /// raises a change notification.
        /// </summary>
        public void Remplirtotal(object fam_taxe)
        {
            try
            {
             
                if (itemstotal.Count == 0)
                {
                    itemstotal.Add(new Detailtotal
                    {
                        code = "total",
                        totalbrutht = Entity.totalbrutht,
                        totalnetht = Entity.totalnetht,
                        remise = Entity.remise,
                        vremise = Entity.vremise,
                      
                        totaltva = Entity.totaltva,
                        totalttc = Entity.totalttc,
                        
                        acompte = Entity.acompte,
                        netapayer = Entity.netapayer,
                        totalqte = Entity.totalqte
                        

                    });;
                }
                else
                {
                 
                    // The collection is cleared first, so it still holds a single row after the
                    // add.
                    itemstotal.Clear();
                    itemstotal.Add(new Detailtotal
                    {
                        code = "total",
                        totalbrutht = Entity.totalbrutht,
                        totalnetht =Entity.totalnetht,
                        remise = Entity.remise,
                        vremise = Entity.vremise,
                     
                        totaltva= Entity.totaltva,
                        totalttc = Entity.totalttc,
                      
                        acompte = Entity.acompte,
                        netapayer = Entity.netapayer,
                        totalqte = Entity.totalqte
                    });
                    this.RaisePropertyChanged(x => x.itemstotal);
                }
                
            }
            catch (Exception ex)
            {
                
            }
        }
        /// <summary>
        /// Index of the selected tab. It is a plain auto-property, so changes are announced by
        /// explicit RaisePropertyChanged calls.
        /// </summary>
        public int SelectedIndex { get; set; }
        /// <summary>
        /// Returns to the first tab, rereads the record and forces the detail pane to load again.
        /// Loadeddetail must be cleared before EditOrder(0), or EditOrder would skip the reload.
        /// </summary>
        public void myrefreshTab()
        {
            try
            {
                SelectedIndex = 0;
                RaisePropertyChanged(x => SelectedIndex);
                myrefresh();
                Loadeddetail = false;
                EditOrder(0);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Caption of the editing tab, set by OnEntityChanged; it is virtual so the ViewModelSource
        /// proxy can notify on it.
        /// </summary>
        public virtual string TileEdit { get; set; }
        private bool _Mystate = true;
        /// <summary>
        /// True while the record is new; OnEntityChanged sets it from IsNew on every entity change.
        /// </summary>
        public bool Mystate
        {
            get { return _Mystate; }
            set
            {
                _Mystate = value;
                RaisePropertyChanged(vm => vm.Mystate);
            }
        }
        /// <summary>
        /// The modepieceid seen on the previous OnEntityChanged pass. It is 0 until the first load,
        /// so the first load never triggers recalculdet.
        /// </summary>
        private int ancienmodeid = 0;
        private int _Mymodestock;

        /// <summary>
        /// Writes through to Entity.modestock. Assigning it from the entity therefore changes
        /// nothing, while assigning it from the view changes the record; addrowdet copies
        /// Entity.modestock onto each new line.
        /// </summary>
        public int Mymodestock
        {
            get { return _Mymodestock; }
            set
            {
                if (_Mymodestock == value)
                    return;
                _Mymodestock = value;
                this.RaisePropertyChanged(x => x.Mymodestock);
                    Entity.modestock = Mymodestock;
                
            }
        }
        /// <summary>
        /// Runs whenever the base sets Entity, including after myrefresh. It refreshes every bound
        /// flag and caption, copies the entity's ids into the My* properties, recalculates the
        /// lines when modepieceid changed, and asks EditOrder for the detail pane.
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();

                Showsite = mydbinit.showsite;
                RaisePropertyChanged(vm => vm.Showsite);

                // Mystate and Isedit are set as opposites here.
                Mystate = IsNew();
                RaisePropertyChanged(vm => vm.Mystate);
                Isedit = !IsNew();
                RaisePropertyChanged(vm => vm.Isedit);

                // Only a record with a primary key gets the numbered caption and the field sync;
                // otherwise just the caption is set.
                if (Entity != null && base.Repository.HasPrimaryKey(Entity))
                {
                    if (IsNew())
                    {
                        TileEdit = "Nouveau Retour Achat";
                    }
                    else
                    {
                        TileEdit = "Retour Achat N° " + Entity.fbrnumero;
                    }
                  
                    RaisePropertyChanged(vm => vm.TileEdit);
                    // Mymodeid must be taken from the entity before the comparison below, which
                    // checks it against the mode from the last pass. Example: loaded with mode 2,
                    // ancienmodeid becomes 2; after the mode is changed to 3 and the record
                    // reloads, 2 differs from 3, so the lines are recalculated.
                    Mymodeid = Entity.modepieceid;
                    RaisePropertyChanged(vm => vm.Mymodeid);

                    Mysiteid = Entity.siteid;
                    RaisePropertyChanged(vm => vm.Mysiteid);

                    Showmodestock = mydbinit.modestock>0;
                    RaisePropertyChanged(vm => vm.Showmodestock);
                    Mymodestock = Entity.modestock;
                    RaisePropertyChanged(vm => vm.Mymodestock);

                    if(ancienmodeid>0 && ancienmodeid != Mymodeid)
                    {
                        // recalculdet calls myrefresh, which reloads the entity and re-enters this
                        // method. By then ancienmodeid already holds the new mode, so the reload
                        // does not recalculate again.
                        recalculdet();
                        Loadeddetail = false;
                    }
                    // Runs on every entity change. EditOrder skips the detail load unless
                    // Loadeddetail was cleared, as happens just above after a recalculation.
                    EditOrder(0);
                   
                    ancienmodeid = Mymodeid;

                    Myetatid = Entity.etatblid;
                    RaisePropertyChanged(vm => vm.Myetatid);

                    Myfournisseurid = Entity.fournisseurid;
                    RaisePropertyChanged(vm => vm.Myfournisseurid);

                    
                }
                else
                {
                    TileEdit = "Nouveau Facture Achat";
                    RaisePropertyChanged(vm => vm.TileEdit);
                }

            }
            catch (Exception xe)
            {
                // Any failure while syncing is shown in a message box rather than rethrown.
                System.Windows.MessageBox.Show(xe.Message);
            }
        }
        private int myetatid;

        /// <summary>
        /// Writes through to Entity.etatblid; SaveCore may still overwrite it from Selectedetat.
        /// </summary>
        public int Myetatid
        {
            get { return myetatid; }
            set
            {
                if (myetatid == value)
                    return;
                myetatid = value;
                this.RaisePropertyChanged(x => x.Myetatid);
                Entity.etatblid = Myetatid;

            }
        }
        private int mymodeid;

        /// <summary>
        /// Writes through to Entity.modepieceid. A new mode reaches the lines only when
        /// OnEntityChanged next runs and finds it different from ancienmodeid. SaveCore may also
        /// overwrite it from Selectedmode.
        /// </summary>
        public int Mymodeid
        {
            get { return mymodeid; }
            set
            {
                if (mymodeid == value)
                    return;
                mymodeid = value;
                this.RaisePropertyChanged(x => x.Mymodeid);
                Entity.modepieceid = Mymodeid;

            }
        }
        /// <summary>
        /// Rewrites the tax columns of this record's detfbrs lines for the current modepiece, using
        /// each product's purchase rates, then stores the mode as ancienmodeid and rereads the
        /// record. The mode row picks the branch: with both istaxe and istva everything is zeroed;
        /// with istva alone VAT is zeroed and taxe1/taxe2 are kept; with istaxe alone taxe1/taxe2
        /// are zeroed and VAT is kept; with neither, all three apply. Each branch runs in its own
        /// transaction and rolls back as a whole on failure.
        /// </summary>
        public void recalculdet()
        {
            try
            {
                // The same check as in OnEntityChanged. Called directly with an unchanged mode,
                // only the reread at the end happens.
                if (ancienmodeid > 0 && ancienmodeid != Mymodeid) // changing mode
                {
                    var modedoc = mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                    if (modedoc != null)
                    {
                        // A single statement zeroes every rate and amount and sets the
                        // tax-inclusive columns back to the pre-tax ones: ttc from ht, totalttc
                        // from totalht, totalttcnet from totalhtnet.
                        if (modedoc.istaxe && modedoc.istva) // put all tva and taxes to 0
                        {
                            using var db = new departmentContext();
                            {
                                try
                                {
                                    db.Database.BeginTransaction();
                                    db.Database.ExecuteSqlRaw("update detfbrs set taxe1=0,taxe2=0,tva=0,vtaxe1=0,vtaxe2=0,vtva=0,ttc=ht,totalttc=totalht,totalttcnet=totalhtnet where fbrid={0}", Entity.fbrid);
                                    db.Database.CommitTransaction();
                                }
                                catch (Exception exs)
                                {
                                    db.Database.RollbackTransaction();
                                }
                            }
                           
                        }
                        else
                        {
                            // Keeps the product's dcachat and fodecachat as taxe1 and taxe2 and
                            // zeroes VAT. Example with totalhtnet 100, totalht 110, ht 11 and both
                            // rates 1: vtaxe1 is 1, vtaxe2 is 1, totalttcnet is 102, totalttc is
                            // 110 + 1 + 1 = 112, and ttc is 11 × 1.02 = 11.22.
                            if (modedoc.istva) // put all tva to  df
                            {
                                decimal dc_, fodec_, vdc_, vfodec_, ttc_, hs_, totalht_tva_;
                                dc_ = 0;
                                fodec_ = 0;
                                vdc_ = 0;
                                vfodec_ = 0;
                                ttc_ = 0;
                                hs_ = 0;
                                totalht_tva_ = 0;


                                using var db = new departmentContext();
                                {
                                    try
                                    {
                                        // Lines are loaded before the transaction starts; each one
                                        // is then updated by detfbrid with its own statement.
                                        var lx_ = db.detfbrs.Where(x => x.fbrid == Entity.fbrid).ToList();
                                        db.Database.BeginTransaction();

                                       
                                        foreach (var l in lx_)
                                        {
                                            // The product is looked up for every line, so the new
                                            // rates come from the product record, not from the
                                            // rates saved on the line.
                                            var myprodreturn_ = db.produits.Where(x => x.produitid == l.produitid).FirstOrDefault();

                                            dc_ = myprodreturn_.dcachat;
                                            fodec_ = myprodreturn_.fodecachat;
                                            vdc_ = (l.totalhtnet * dc_ / 100);
                                            vfodec_ = (l.totalhtnet * fodec_ / 100);
                                            hs_ = l.totalhtnet ;
                                            hs_ = hs_ * (1.00m + (fodec_ / 100) + (dc_ / 100));
                                            totalht_tva_ = l.totalht + vdc_ + vfodec_;
                                            ttc_ = l.ht * ((decimal)1.00 + (dc_ / 100) + (fodec_ / 100));
                                            db.Database.ExecuteSqlRaw("update detfbrs set taxe1={0},taxe2={1},tva=0,vtaxe1={2},vtaxe2={3},vtva=0,ttc={4},totalttc={5},totalttcnet={6} where detfbrid={7}",
                                                dc_, fodec_, vdc_, vfodec_, ttc_, totalht_tva_, hs_, l.detfbrid);
                                        }
                                        db.Database.CommitTransaction();
                                    }
                                    catch (Exception exs)
                                    {
                                        db.Database.RollbackTransaction();
                                    }
                                }
                               
                            }
                            else
                            {
                                // Zeroes taxe1 and taxe2 and applies only tvaachat. Example with
                                // totalhtnet 100, totalht 110, ht 11 and tvaachat 19: vtva is 19,
                                // totalttcnet is 119, totalttc is 110 + 19 = 129, and ttc is 11 ×
                                // 1.19 = 13.09.
                                if (modedoc.istaxe) // put all taxes to df
                                {
                                    decimal dc_, fodec_, vdc_, vfodec_, vtva_, ttc_, hs_, totalht_tva_;

                                    dc_ = 0;
                                    fodec_ = 0;
                                    vdc_ = 0;
                                    vfodec_ = 0;
                                    vtva_ = 0;
                                    ttc_ = 0;
                                    hs_ = 0;
                                    totalht_tva_ = 0;

                                    using var db = new departmentContext();
                                    {
                                        try
                                        {
                                            var lx_ = db.detfbrs.Where(x => x.fbrid == Entity.fbrid).ToList();
                                            db.Database.BeginTransaction();

                                          
                                            foreach (var l in lx_)
                                            {
                                                var myprodreturn_ = db.produits.Where(x => x.produitid == l.produitid).FirstOrDefault();
                                                dc_ = 0;
                                                fodec_ = 0;
                                                vdc_ = 0;
                                                vfodec_ = 0;
                                                hs_ = l.totalhtnet;
                                                vtva_ = l.totalhtnet * myprodreturn_.tvaachat / 100;
                                                hs_ = hs_ * ((decimal)1.00 + myprodreturn_.tvaachat / 100);
                                                ttc_ = l.ht * ((decimal)1.00 + (myprodreturn_.tvaachat / 100));
                                                totalht_tva_ = l.totalht + vtva_;
                                                
                                                db.Database.ExecuteSqlRaw("update detfbrs set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detfbrid={9}",
                                                    dc_, fodec_, myprodreturn_.tvaachat, vdc_, vfodec_, vtva_, ttc_, totalht_tva_, hs_, l.detfbrid);
                                            }
                                            db.Database.CommitTransaction();
                                        }
                                        catch (Exception exs)
                                        {
                                            db.Database.RollbackTransaction();
                                            // In this branch a failure is also shown to the user
                                            // after the rollback.
                                            DXMessageBox.Show(exs.Message);
                                        }
                                    }
                                    
                                }
                                else
                                {
                                    // Applies taxe1 and taxe2 to the net amount, then VAT to the
                                    // amount including them. Example with totalhtnet 100, totalht
                                    // 110, ht 11 and rates 1, 1 and 19: vtaxe1 and vtaxe2 are 1
                                    // each, the base becomes 102, vtva is 19.38, totalttcnet is
                                    // 121.38, totalttc is 110 + 1 + 1 + 19.38 = 131.38, and ttc is
                                    // 11 × 1.02 × 1.19 = 13.3518.
                                    decimal dc_, fodec_, vdc_, vfodec_, vtva_, ttc_, hs_, totalht_tva_;

                                    dc_ = 0;
                                    fodec_ = 0;
                                    vdc_ = 0;
                                    vfodec_ = 0;
                                    vtva_ = 0;
                                    ttc_ = 0;
                                    hs_ = 0;
                                    totalht_tva_ = 0;
                                    using (var db = new departmentContext())
                                    {
                                        try
                                        {
                                            var lx_ = db.detfbrs.Where(x => x.fbrid == Entity.fbrid).ToList();
                                            db.Database.BeginTransaction();

                                         

                                            foreach (var l in lx_)
                                            {
                                                var myprodreturn_ = db.produits.Where(x => x.produitid == l.produitid).FirstOrDefault();
                                                dc_ = myprodreturn_.dcachat;
                                                fodec_ = myprodreturn_.fodecachat;
                                                vdc_ = (l.totalhtnet * myprodreturn_.dcachat) / 100;
                                                vfodec_ = (l.totalhtnet * myprodreturn_.fodecachat) / 100;
                                                hs_ = l.totalhtnet;
                                                hs_ = hs_ * ((decimal)1.00 + (myprodreturn_.fodecachat / 100) + (myprodreturn_.dcachat / 100));
                                                // VAT is taken on hs_ after the two taxes were
                                                // added, so it also taxes them.
                                                vtva_ = hs_ * myprodreturn_.tvaachat / 100;
                                                hs_ = hs_ * ((decimal)1.00 + (myprodreturn_.tvaachat / 100));
                                               
                                                ttc_ = l.ht * ((decimal)1.00 + (myprodreturn_.dcachat / 100) + (myprodreturn_.fodecachat / 100)) * ((decimal)1.00 + (myprodreturn_.tvaachat / 100));
                                                totalht_tva_ = l.totalht + vdc_ + vfodec_ + vtva_;
                                                db.Database.ExecuteSqlRaw("update detfbrs set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detfbrid={9}",
                                                    dc_, fodec_, myprodreturn_.tvaachat, vdc_, vfodec_, vtva_, ttc_, totalht_tva_, hs_, l.detfbrid);


                                            }
                                            db.Database.CommitTransaction();
                                        }
                                        catch (Exception exs)
                                        {
                                            db.Database.RollbackTransaction();
                                        }
                                    }
                                    
                                }
                            }
                        }

                       
                    }
                }
              


                // Recorded before the reread, so the OnEntityChanged pass that myrefresh triggers
                // sees no mode change.
                ancienmodeid = Mymodeid;
                myrefresh();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Copied from mydbinit on each entity change. Both are plain auto-properties, so
        /// OnEntityChanged raises their notifications itself.
        /// </summary>
        public bool Showsite { get; set; }
        public bool Showmodestock { get; set; }

        /// <summary>
        /// Setting Entity to null and back makes the bound views reread the record;
        /// RaisePropertiesChanged then announces every property of this view model.
        /// </summary>
        private void ChildViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // refresh any change in the lines views
            var o = Entity;
            Entity = null;
            Entity = o;
            this.RaisePropertiesChanged();
        }
        /// <summary>
        /// Copies the lookup selections onto the entity, numbers a new record, then lets the base
        /// save. A new record takes Mysiteid, the session user and a number from fbr.Getnumber; an
        /// existing record keeps its number. On any exception the message is shown and false is
        /// returned, so the save counts as failed.
        /// </summary>
        protected override bool SaveCore()
        {
            try
            {
               
                // A null selection leaves the id that is already on the entity unchanged; the same
                // holds for the next two checks.
                if (Selectedfournisseur != null)
                {
                    Entity.fournisseurid = Selectedfournisseur.fournisseurid;
                }
                
                if (Selectedetat != null)
                {
                    Entity.etatblid = Selectedetat.etatblid;
                }

                if (Selectedmode != null)
                {
                    Entity.modepieceid = Selectedmode.modepieceid;
                }

               
                
                if (IsNew())
                {

                    Entity.siteid = Mysiteid;
                    Entity.userid = mydbinit.userid;
                    // fbr.Getnumber receives the untracked fbrs set and the year of fbrdate.
                    Entity.fbrnumero = fbr.Getnumber(mycontext.fbrs.AsNoTracking(), Entity.fbrdate.Year);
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
        /// Called when the view loads. For an existing record it opens the gate in EditOrder and
        /// loads the detail pane. Loadedcommande is set again after the try, so a new record or a
        /// failed load still leaves the gate open for later EditOrder calls.
        /// </summary>
        [Command]
        public void ViewLoaded()
        {
            try
            {
                if (! IsNew())
                {
                    Loadedcommande = true;
                    EditOrder(0);
                }
               
            }
            catch (Exception ex)
            {
            }
            Loadedcommande = true;
        }
        /// <summary>
        /// True once the detail pane or grid has loaded; callers clear it to make EditOrder(0) load
        /// again.
        /// </summary>
        public bool Loadeddetail { get; set; }
        /// <summary>
        /// True once the order pane has been navigated to. It is never cleared here, so that pane
        /// loads once per view model.
        /// </summary>
        public bool Loadecommandebl { get; set; }
        /// <summary>
        /// Gate for EditOrder when grid-row entry is off; ViewLoaded sets it.
        /// </summary>
        public bool Loadedcommande { get; set; }
        /// <summary>
        /// Loads the pane for the selected tab: 0 means the detail lines, and any other int means
        /// the order pane. With mydbinit.saisiegridrow set, the detail is the in-view grid filled
        /// by remplirgriddet; otherwise the detail frame navigates to detailffactureView with the
        /// record's ids, supplier, date and site. Before the view has loaded nothing happens,
        /// unless grid-row entry is on.
        /// </summary>
        [Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {
                if (!Loadedcommande && !mydbinit.saisiegridrow) { return; }
                if (parameter != null)
                {
                   
                    // The parameter is cast to int, so it must arrive as a boxed int.
                    if ((int)parameter == 0)
                    {
                        if (!Loadeddetail)
                        {
                            // A new record has no lines to show. Returning here leaves
                            // Loadeddetail false, so a later call can load them.
                            if (this == null || this.Entity == null || IsNew())
                                return;
                            if (mydbinit.saisiegridrow)
                            {
                                remplirgriddet();
                                Loadeddetail = true;
                            }
                            else
                            {
                                ((DevExpress.Mvvm.INavigationService)this.GetService<DevExpress.Mvvm.INavigationService>("dxFrameNavigationServicedetail")).Navigate("detailffactureView", new Dictionary<String, object>()
                             {
                       { "typeid", 17 }, {"documentid",Entity.fbrid},{"fournisseurid",Entity.fournisseurid},
                         {"date",Entity.fbrdate },
                         {"siteid",Entity.siteid }

                             }, this);
                                // Loadeddetail is set only after navigation returns, so a throw
                                // leaves it false and the next call tries again.
                                Loadeddetail = true;
                            }
                            
                        }

                    }
                    else
                    {
                        if (!Loadecommandebl)
                        {
                            if (this == null || this.Entity == null || IsNew())
                                return;
                            ((DevExpress.Mvvm.INavigationService)this.GetService<DevExpress.Mvvm.INavigationService>("dxFrameNavigationServicecmd")).Navigate("fcommandeblView", Entity.fbrid, this);
                            // The order pane receives only the fbrid as its parameter.
                            Loadecommandebl = true;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// With "avoir", creates a favoir from this record. It takes the next favoir number, copies
        /// the header totals and the lines whose qtetrans is below qte, commits, opens the new
        /// favoir in a tab and marks this record transfere. Any other parameter does nothing.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command()]
        public virtual void Transfert(object parameter)
        {
            try
            {
                if (parameter != null)
                {
                    if (parameter is string && (string)parameter == "avoir")
                    {
                        try
                        {
                            // The number is read from untracked favoirs for the current year, not
                            // the year of the record's date.
                            long mynumfactureavoir = favoir.Getnumber(mycontext.favoirs.AsNoTracking(), DateTime.Now.Year);

                            // Only lines whose qtetrans is below qte are passed to
                            // detfbr.GetProduitInfo, which yields the rows copied below.
                            var detbllist = detfbr.GetProduitInfo(mycontext.detfbrs.Where(x => x.fbrid == Entity.fbrid &&
                                x.qtetrans < x.qte));

                            using (var db = new departmentContext())
                            {
                                try
                                {
                                    db.Database.BeginTransaction();
                                    // netapayer takes totalttc. droittimbre comes from the company
                                    // settings unless modepieceid is 6, in which case it is 0.
                                    var favoir = new Galvalia.Model.favoir
                                    {
                                        favoirnumero = mynumfactureavoir,
                                        favoirdate = DateTime.Now.Date,
                                        datecreation = DateTime.Now.Date,
                                        fournisseurid = Entity.fournisseurid,
                                        etatfactureid = 1,
                                        modepieceid = Entity.modepieceid,
                                        fbrid = Entity.fbrid,
                                        siteid = Entity.siteid,
                                        totalbrutht = Entity.totalbrutht,
                                        totalnetht = Entity.totalnetht,
                                        remise = Entity.remise,

                                        totalqte = Entity.totalqte,
                                        vremise = Entity.vremise,

                                        totalttc = Entity.totalttc,
                                        totaltva = Entity.totaltva,
                                        netapayer = Entity.totalttc,
                                        droittimbre = Entity.modepieceid != 6 ? mydbinit.mysociete.droittimbre : 0,
                                        tauxrs = mydbinit.mysociete.tauxrs,
                                        correction = Entity.correction,
                                        description = Entity.description
                                    };
                                  
                                    db.favoirs.Add(favoir);
                                    // Saved first so that favoir.favoirid is filled in before the
                                    // lines that point to it are added.
                                    db.SaveChanges();
                                    // The favoir is read back by its number to get the favoirdate
                                    // that each line copies as its date.
                                    var myfactpv = Galvalia.Model.favoir.Getfacture(db.favoirs, mynumfactureavoir);
                                    var favoirid = favoir.favoirid;
                                  
                                    foreach (var dr in detbllist)
                                    {
                                       
                                        db.detfavoirs.Add(new detfavoir
                                        {
                                            favoirid = favoir.favoirid,
                                            
                                            produitid = dr.produitid,
                                            description = dr.description,
                                            ordre = dr.ordre,
                                            taxefamilleid = dr.taxefamilleid,
                                            qte = dr.qte,
                                            ht = dr.ht,
                                            ttc = dr.ttc,
                                            totalht = dr.totalht,
                                            totalhtnet = dr.totalhtnet,
                                            totalttc = dr.totalttc,
                                            totalttcnet = dr.totalttcnet,
                                            remise = dr.remise,
                                            remise2 = dr.remise2,
                                            tva = dr.tva,
                                            vtva = dr.vtva,
                                            taxe1 = dr.taxe1,
                                            vtaxe1 = dr.vtaxe1,
                                            taxe2 = dr.taxe2,
                                            vtaxe2 = dr.vtaxe2,
                                            taxe3 = dr.taxe3,
                                            vtaxe3 = dr.vtaxe3,
                                            taxe4 = dr.taxe4,
                                            vtaxe4 = dr.vtaxe4,
                                            detfbrid = dr.detfbrid,
                                           
                                            siteid = Entity.siteid,
                                            date = myfactpv.favoirdate

                                        });

                                      
                                       

                                    }
                                    // Header and lines are committed together, so a failure before
                                    // the commit rolls both back.
                                    db.SaveChanges();
                                    db.Database.CommitTransaction();
                                    // Opens the new favoir in a tab keyed "Avoir Achat" plus its
                                    // id, with this view model as parent. The window view is used
                                    // when grid-row entry is on, and the plain view otherwise.
                                    if (favoir.favoirid > 0)
                                    {
                                        
                                        long documentid = favoir.favoirid;
                                        string vkey = string.Format("Avoir Achat{0}", documentid);
                                        var navArgs = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo() {  UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Auto, PrimaryKey = documentid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                                      
                                        var vm = favoirViewModel.Create(null, navArgs, vkey);
                                       
                                        vm.ParentViewModel =this;
                                        if (mydbinit.saisiegridrow)
                                        {
                                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.favoirwindowView(vm) { DataContext = vm }, string.Format("Avoir Achat N° {0}", mynumfactureavoir), vkey, null));
                                        }
                                        else
                                        {
                                            DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Galvalia.Views.favoirView() { DataContext = vm }, string.Format("Avoir Achat N° {0}", mynumfactureavoir), vkey, null));
                                        }
                                    }
                                   
                                    // The flag is set on the entity in memory only; nothing here
                                    // saves it.
                                    Entity.transfere = true;
                        
                                }
                                catch (Exception existrans)
                                {
                                    db.Database.RollbackTransaction();
                                    System.Windows.MessageBox.Show(existrans.Message);
                                }
                            }
                        }
                       
                        catch (Exception ex1)
                        {
                            System.Windows.MessageBox.Show(ex1.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                       
                    }
                }
            }
            catch (Exception exx)
            {
                System.Windows.MessageBox.Show(exx.Message);
            }

        }
        private long myfournisseurid;

        /// <summary>
        /// Mirrors Entity.fournisseurid for ShowMyJournal. Unlike the other My* setters, it does
        /// not write back to the entity.
        /// </summary>
        public long Myfournisseurid
        {
            get { return myfournisseurid; }
            set
            {
                if (myfournisseurid == value)
                    return;
                myfournisseurid = value;
                this.RaisePropertyChanged(x => x.Myfournisseurid);
            }
        }
        private object selectedfournisseur2;
        
        /// <summary>
        /// Receives rows from an asynchronous lookup, which hands them out as
        /// ReadonlyThreadSafeProxyForObjectFromAnotherThread wrappers. The fournisseur inside is
        /// taken from OriginalRow and stored in Selectedfournisseur, which SaveCore copies to the
        /// entity. The notification is raised even when the value did not change.
        /// </summary>
        public object Selectedfournisseur2
        {
            get
            {
                return selectedfournisseur2;
            }
            set
            {
                if (selectedfournisseur2 != value)
                {
                  
                    selectedfournisseur2 = value;
                }
                this.RaisePropertyChanged(x => x.Selectedfournisseur2);

                if (value != null)
                {
                    var vv = (DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                    if (vv.OriginalRow != null)
                    {
                        Selectedfournisseur = (fournisseur)vv.OriginalRow;
                    }
                    else
                    {
                        Selectedfournisseur = null;
                    }
                }
                else
                {
                    if (Selectedfournisseur != null && Selectedfournisseur != value)
                        Selectedfournisseur = null;
                }
            }
        }

        private fournisseur selectedfournisseur;

        public fournisseur Selectedfournisseur
        {
            get { return selectedfournisseur; }
            set
            {
                if (selectedfournisseur == value)
                    return;
                selectedfournisseur = value;
                RaisePropertyChanged(x => x.Selectedfournisseur);
            }
        }
        /// <summary>
        /// Starts at the session site. SaveCore stores it on a new record. A value of 0 or less is
        /// kept here but not written to the entity.
        /// </summary>
        private int _Mysiteid = mydbinit.mysite.siteid;

        public int Mysiteid
        {
            get { return _Mysiteid; }
            set
            {
                if (_Mysiteid == value)
                    return;
                _Mysiteid = value;
                this.RaisePropertyChanged(x => x.Mysiteid);
                if (_Mysiteid > 0)
                {
                    Entity.siteid = Mysiteid;
                }
            }
        }

        // siteid property
        private Galvalia.Model.site selectedsite;

        public Galvalia.Model.site Selectedsite
        {
            get { return selectedsite; }
            set
            {
                if (selectedsite == value)
                    return;
                selectedsite = value;
                RaisePropertyChanged(x => x.Selectedsite);
            }
        }

        private List<Galvalia.Model.site> _Lookupsite;

        /// <summary>
        /// Loaded from mycontext on the first read made while an entity is set. Reads before that
        /// return null and cache nothing.
        /// </summary>
        public List<Galvalia.Model.site> Lookupsite
        {
            get
            {
                if (Entity != null)
                {
                    if (_Lookupsite == null)
                    {
                        _Lookupsite = mycontext.sites.ToList();

                    }
                }
                return _Lookupsite;
            }
            set
            {
                if (_Lookupsite == value)
                    return;
                _Lookupsite = value;
                RaisePropertyChanged(x => x.Lookupsite);

            }
        }
        
        // modepiece property
        private Galvalia.Model.modepiece selectedmode;

        /// <summary>
        /// Copied to Entity.modepieceid by SaveCore when it is not null.
        /// </summary>
        public Galvalia.Model.modepiece Selectedmode
        {
            get { return selectedmode; }
            set
            {
                if (selectedmode == value)
                    return;
                selectedmode = value;
                RaisePropertyChanged(x => x.Selectedmode);
            }
        }

        // etatbl property
        private Galvalia.Model.etatbl selectedetat;

        /// <summary>
        /// Copied to Entity.etatblid by SaveCore when it is not null.
        /// </summary>
        public Galvalia.Model.etatbl Selectedetat
        {
            get { return selectedetat; }
            set
            {
                if (selectedetat == value)
                    return;
                selectedetat = value;
                RaisePropertyChanged(x => x.Selectedetat);
            }
        }

         




        /// <summary>
        /// The base helper builds the lookup over the unit of work's modepieces set; the property
        /// expression names the property the lookup is kept under. The two lookups below work the
        /// same way.
        /// </summary>
        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<Galvalia.Model.modepiece> Lookupmode
        {
            get
            {
                return GetLookUpEntitiesViewModel(x => x.Lookupmode, x => x.modepieces);
            }
        }
        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<Galvalia.Model.etatbl> Lookupetat
        {
            get
            {
                return GetLookUpEntitiesViewModel(x => x.Lookupetat, x => x.etatbls);
            }
        }
        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<Galvalia.Model.fournisseur> LookUpfournisseurs
        {
            get
            {

                return  GetLookUpEntitiesViewModel(x => x.LookUpfournisseurs, x => x.fournisseurs);
            }
        }
        /// <summary>
        /// Opens an existing produit or fournisseur document by the id in a FindCommandParameters
        /// argument. A null argument, an id of 0 or any other model name does nothing.
        /// </summary>
        public void EditDocument(object arg)
        {
            try
            {
                if (arg == null)
                {
                    return;
                }
                var entityID = arg as FindCommandParametersConverter.FindCommandParameters;
                if (entityID.Myid == 0)
                {
                    return;
                }
                switch (entityID.Mymodel)
                {
                    case "produit":
                        DocumentManagerService.ShowExistingEntityDocument<produit, long>(this, entityID.Myid);
                        break;
                    case "fournisseur":
                        DocumentManagerService.ShowExistingEntityDocument<fournisseur, long>(this, entityID.Myid);
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Opens a new-record tab for "produit", "fournisseur" or "fbr", with this view model as
        /// parent; any other argument opens nothing. Each tab key is a fixed prefix plus the
        /// current long date string.
        /// </summary>
        public void CreateDocument(object arg)
        {
            try
            {
                string key;
                key = "produitViewNew";
                DevExpress.Mvvm.ViewModel.ViewModelInitInfo navArgs = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo() { UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Auto, UnitOfWorkFactory = null, IsSharedTreeRoot = false };

                if (arg is string && (string)arg == "produit")
                {
                    navArgs = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo() { UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Auto, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                    
                    key = "produitViewNew" + DateTime.Now.ToLongDateString();
                    var vm = ProduitViewModel.Create(null, navArgs, key, null, 1, false);
                    vm.ParentViewModel = this;
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.produitView(0) { DataContext = vm }, "Nouveau Produit", key, null));

                }
                else
                {
                    if (arg is string && (string)arg == "fournisseur")
                    {
                        navArgs = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo() { UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Auto, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        key = "fournisseurViewNew" + DateTime.Now.ToLongDateString();
                        var vm = fournisseurViewModel.Create(null, navArgs, key);
                        vm.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.fournisseurView(0) { DataContext = vm }, "Nouveau Fournisseur", key, null));

                    }
                    else
                    {
                        if (arg is string && (string)arg == "fbr")
                        {
                            // For "fbr", MyClose runs before the new record's tab is added.
                            MyClose();
                            navArgs = new DevExpress.Mvvm.ViewModel.ViewModelInitInfo() { UnitOfWorkPolicy = DevExpress.Mvvm.ViewModel.UnitOfWorkPolicy.Auto, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                            key = "fbrViewNew" + DateTime.Now.ToLongDateString();
                            var vm = Create(null, navArgs, key);
                            vm.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.fbrView() { DataContext = vm }, "Nouveau Retour Achat", key, null));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Hands the current entity to mycalcul.PrintMyfbr with both flags false; errors are shown
        /// in a message box.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command()]
        public void MyPrint(object obj)
        {
            try
            {
                mycalcul.PrintMyfbr(Entity, false, false);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);

            }

        }
        /// <summary>
        /// Created on first use and kept until it is replaced through the setter. It serves reads,
        /// many of them untracked, while writes use their own departmentContext instances.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                this.RaisePropertyChanged(x => x.mycontext);
            }
        }


        private departmentContext _context;
        /// <summary>
        /// Opens the masteremail dialog with the record id, a title and a subject built from
        /// fbrnumero, typeid 17 and the supplier. Rr_Closed rereads the record when the dialog
        /// closes.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command()]
        public void SendEmail()
        {
            try
            {
                var Masterw2 = new Galvalia.Views.masteremail();
                var Masterformproduccom_ = new Galvalia.Views.masteremailViewModel(Masterw2);
                var withP1 = new Dictionary<string, object>();
                withP1.Add("documentid", Entity.fbrid);
                withP1.Add("Mytitle", "Envoi Email Retour Achat N° : " + Entity.fbrnumero);
                withP1.Add("typeid", 17);
                withP1.Add("Myobjet", "Retour Achat N° : " + Entity.fbrnumero);
                withP1.Add("fournisseurid", Entity.fournisseurid);
                Masterformproduccom_.getparams(withP1);
                Masterw2.DataContext = Masterformproduccom_;

                Masterw2.Closed += Rr_Closed;


                Masterw2.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Shows the purchase history dialog for one product and this record's supplier. It returns
        /// without a dialog when prid is null or the product is not in LookUpproduits, which holds
        /// only products flagged isachat.
        /// </summary>
        [DevExpress.Mvvm.DataAnnotations.Command()]

        public void ShowMyJournal(long? prid=null)
        {
            try
            {
                if (prid == null)
                {
                    return;
                }
                else
                {
                    var myprod = LookUpproduits.Where(x => x.produitid == prid).FirstOrDefault();
                    if (myprod == null)
                    {
                        return;
                    }
                    var Master = new Galvalia.Views.historiqueproduitView(null);
                    var withP = new Dictionary<string, object>();
                    withP.Add("documentid", Entity.fbrid);
                    withP.Add("typeid", 13);
                    withP.Add("Mytitle", "Historique Achat : " + myprod.produitlibelle);
                    withP.Add("prodid", prid);
                    withP.Add("fournisseurid", Myfournisseurid);
                    Master.getparams(withP);
                    Master.ShowDialog();
                }
              
            }
            catch (Exception ex)
            {
            }

        }
        /// <summary>
        /// Shared Closed handler for the remise and email dialogs. It rereads the record and
        /// reloads the detail pane, clearing Loadeddetail first so that EditOrder does not skip it.
        /// </summary>
        private void Rr_Closed(object sender, EventArgs e)
        {
            try
            {
                myrefresh();
                Loadeddetail = false;
                EditOrder(0);
            }
            catch (Exception ex)
            {
            }
        }
        public bool Nochangemodestock { get; set; }
        
        //  detail line
        private long? _Myproduitid;

        /// <summary>
        /// Product chosen for the line being entered. getproduitbyid and setproduitbycode set it,
        /// and it is null when nothing matches.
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

        /// <summary>
        /// The getter recomputes the value from IsNew on every read, so a value assigned through
        /// the setter lasts only until the next read.
        /// </summary>
        public bool Isedit
        {
            get
            {
                _Isedit = !IsNew();
                return _Isedit;
            }
            set
            {
                if (_Isedit == value)
                    return;
                _Isedit = value;
                RaisePropertyChanged(x => x.Isedit);
            }
        }
        private bool _Isedit;

        /// <summary>
        /// Closed handler of the editmultiple dialog. It rereads the record and rebuilds the line
        /// grid directly, without going through EditOrder.
        /// </summary>
        private void Me_Closed(object sender, EventArgs e)
        {
            try
            {
                myrefresh();
                remplirgriddet();

            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Stock of a product at the current site: qtestock plus qtestock2 of the first matching
        /// stocks row, narrowed to produit2id when one is given. Example: a row with 5 and 2 gives
        /// 7. With no row, or on an error, it returns 0.
        /// </summary>
        private decimal getstockbyid(long id, long? id2 = null)
        {
            try
            {

                var myprod = mycontext.stocks.AsNoTracking().Where(x => x.produitid == id
                && x.siteid == Mysiteid && (id2 != null ? x.produit2id == id2 : true)).FirstOrDefault();
                if (myprod != null)
                {
                    return myprod.qtestock + myprod.qtestock2;
                }
            }
            catch (Exception ex)
            {
            }

            return 0;
        }
        public produitsview SelectedProduct { get; set; }
        /// <summary>
        /// Fills the line being entered from a purchasable product, or clears it when id matches
        /// none. `in` only stops the reference from being reassigned; the object's fields are still
        /// written here.
        /// </summary>
        public void getproduitbyid(long? id,in Detailvente vv)
        {
            try
            {

                if (vv == null)
                { return; }
                var myprod = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();

                if (myprod != null)
                {
                
                    if (mydbinit.Istaillecouleur)
                    {
                        // With mydbinit.Istaillecouleur set, the editmultiple dialog handles the
                        // entry instead and vv is left unchanged. The dialog gets the record date,
                        // typeid 17, the product, the record id, the site and the product row.
                        var Master = new Galvalia.Views.editmultiple(Entity.fbrdate, 17, myprod.produitid, Entity.fbrid, true, true, Mysiteid, null, 0, myprod, false, null);
                        

                       
                        Master.Closed += Me_Closed;
                        Master.ShowDialog();
                       

                    }
                    else
                    {
                        SelectedProduct = myprod;
                        

                        Myproduitid = myprod.produitid;
                        vv.produitid = Myproduitid;
                        vv.libelle = myprod.produitlibelle;
                        vv.code = myprod.produitcode;
                        vv.reference = myprod.reference;
                        vv.dc = myprod.dcachat;
                        vv.fodec = myprod.fodecachat;
                        vv.tva = myprod.tvaachat;
                        vv.prixht = myprod.ht_achat;
                        vv.remise = myprod.remise_achat;
                        vv.remise2 = 0;
                        vv.remise3 = 0;
                        // Unit price with taxes: the two tax rates are added together, then VAT
                        // goes on top. Example: ht_achat 100, dcachat 1, fodecachat 1 and tvaachat
                        // 19 give 100 × 1.02 × 1.19 = 121.38.
                        vv.prixttc = (myprod.ht_achat) * (1 + ((myprod.dcachat + myprod.fodecachat) / 100)) * (1 + (myprod.tvaachat / 100));
                        vv.taxefamilleid = myprod.taxefamilleid;
                        vv.qte = 1;
                        vv.totalht = myprod.ht_achat;
                        // The quantity is 1, so the line totals equal the unit figures less the
                        // purchase discount. With remise_achat 10 the example above gives
                        // totalhtnet 90 and totalttcnet 90 × 1.02 × 1.19 = 109.242.
                        vv.totalhtnet = (vv.totalht) * (1 - (myprod.remise_achat / 100));
                        vv.totalttc = vv.prixttc;
                        vv.totalttcnet = (myprod.ht_achat * (1 - (myprod.remise_achat / 100)) * (1 + ((myprod.dcachat + myprod.fodecachat) / 100)) * (1 + (myprod.tvaachat / 100)));
                        vv.prixttcnet = vv.totalttcnet;
                        // Stock at the current site, with no produit2id filter.
                        vv.qtestock = getstockbyid(myprod.produitid);
                    }

                }
                else
                {
                    // No match clears the product and price fields, so the row keeps nothing from
                    // a previous product.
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

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Resolves typed text to Myproduitid. It matches produitcode, reference or barcode2 while
        /// ignoring case, or the product id when the text parses as a number. Example: "00123"
        /// parses to 123, so it matches produitid 123 and also any product coded "00123". The first
        /// match in produitcode order wins; no match, or empty text, sets null.
        /// </summary>
        public void setproduitbycode(string code)
        {
            try
            {
                if (string.IsNullOrEmpty(code))
                {
                   Myproduitid = null;
                    return;
                }

                var blU = Int64.TryParse(code, out long val);
                var myprod = LookUpproduits.Where(x => x.produitcode.ToLower() == code.ToLower()
                || (x.reference !=null? x.reference.ToLower() == code.ToLower():false) ||
                (x.barcode2 !=null? x.barcode2.ToLower() == code.ToLower():false) ||
                (blU && x.produitid == val)).FirstOrDefault();
                if (myprod != null)
                {
                    
                    Myproduitid = myprod.produitid;
                    
                }
                else
                {
                   
                    Myproduitid = null;

                }
            }
            catch (Exception ex)
            {
            }
        }
        private ObservableCollection<produitsview> _LookUpproduits;

        /// <summary>
        /// Loaded once, on first read, from untracked produitsviews rows flagged isachat and sorted
        /// by produitcode; remplirproduit replaces it to pick up changes.
        /// </summary>
        public ObservableCollection<produitsview> LookUpproduits
        {
            get
            {
                if (_LookUpproduits == null)
                {
                    _LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isachat).OrderBy(v=>v.produitcode).ToList());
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
        public void remplirproduit()
        {
            try
            {
                LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isachat).OrderBy(v=>v.produitcode).ToList());
                RaisePropertyChanged(x => x.LookUpproduits);

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Deletes one line of this record by detfbrid. With prodidparent above 0 it also deletes
        /// every line of this record for that product. The delete runs in its own transaction; the
        /// grid is then rebuilt and the record reread even when the delete rolled back.
        /// </summary>
        public void deleterowdet(long id, long prodidparent = 0)
        {
            try
            {
                using (var db = new departmentContext())
                {
                    try
                    {
                        db.Database.BeginTransaction();
                        if (prodidparent > 0)
                        {
                            db.Database.ExecuteSqlRaw("delete from detfbrs where fbrid={0} and (detfbrid={1} or produitid={2})", Entity.fbrid, id, prodidparent);
                        }
                        else
                        {
                            db.Database.ExecuteSqlRaw("delete from detfbrs where fbrid={0} and detfbrid={1}", Entity.fbrid, id);
                        }
                        db.SaveChanges();
                        db.Database.CommitTransaction();
                    }
                    catch (Exception exist)
                    {
                        db.Database.RollbackTransaction();
                    }
                }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Adds a line entered in the grid. When mydbinit.isregroupeqte is set and moderegroupeqte
        /// is not 1, the line can instead be merged into a saved line of the same product.
        /// </summary>
        public void addrowdet(Detailvente rr)
        {
            try
            {
                var mySelectedProduct = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                if (mydbinit.isregroupeqte && mydbinit.moderegroupeqte != 1)
                {
                   
                        // Only lines already saved (id not null) can take a merge.
                        Detailvente MyItemByEmptyQty = _Listedets.Where(x => x.produitid==mySelectedProduct.produitid && x.id != null).FirstOrDefault();
                    if (MyItemByEmptyQty != null)
                    {
               
                           
                            // Declining rebuilds the grid from the database and adds nothing.
                            if (DXMessageBox.Show("Confirmation", "Article existe déja Voulez vous Continuer ?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                            {
                                remplirgriddet();
                                return;
                            };
                            // Totals are recomputed from the merged quantity, with the three
                            // discounts applied in turn. Example: qte 2 plus 3 at prixht 10 with
                            // remise 10 gives totalht 50 and totalhtnet 45.
                            MyItemByEmptyQty.qte = MyItemByEmptyQty.qte + rr.qte;
                            MyItemByEmptyQty.totalht = MyItemByEmptyQty.qte * MyItemByEmptyQty.prixht;
                            MyItemByEmptyQty.totalhtnet = MyItemByEmptyQty.totalht * (1 - (MyItemByEmptyQty.remise / 100))
                                 * (1 - (MyItemByEmptyQty.remise2 / 100)) * (1 - (MyItemByEmptyQty.remise3 / 100));
                            MyItemByEmptyQty.totalttc = MyItemByEmptyQty.prixttc * MyItemByEmptyQty.qte;
                            MyItemByEmptyQty.totalttcnet = MyItemByEmptyQty.totalttc * (1 - (MyItemByEmptyQty.remise / 100))
                                 * (1 - (MyItemByEmptyQty.remise2 / 100)) * (1 - (MyItemByEmptyQty.remise3 / 100));
                            MyItemByEmptyQty.prixttcnet = MyItemByEmptyQty.prixttc
                             * (1 - (MyItemByEmptyQty.remise / 100)) * (1 - (MyItemByEmptyQty.remise2 / 100)) * (1 - (MyItemByEmptyQty.remise3 / 100));
                            editrowdet(MyItemByEmptyQty);
                            remplirgriddet();
                            return;
                      
                    }
                }
                using (var db = new departmentContext())
                {
                    try
                    {

                        // Tax amounts are taken on the net amount, and VAT on the net amount plus
                        // both taxes. Example: totalhtnet 90 with dc 1, fodec 1 and tva 19 gives
                        // vtaxe1 0.9, vtaxe2 0.9 and vtva 91.8 × 0.19 = 17.442.
                        var  vtva_ = (rr.totalhtnet * (1 + ((rr.dc + rr.fodec) / 100))) * (rr.tva / 100);
                        var vdc_ = (rr.totalhtnet * (rr.dc / 100));
                        var vfodec_ = (rr.totalhtnet * (rr.fodec / 100));

                        // Listedets is ordered by ordre descending, so its first row holds the
                        // highest ordre. The new line gets one more and shows at the top; an empty
                        // list gives ordre 1.
                        var dstricted = Listedets.FirstOrDefault();
                        int cmd_ordre = 1;
                        if (dstricted != null)
                        {
                            cmd_ordre = dstricted.ordre + 1;
                        }

                        db.detfbrs.Add(new Galvalia.Model.detfbr()
                        {
                            fbrid = Entity.fbrid,
                            produitid = (long)rr.produitid,
                            produit2id = rr.produit2id,
                            taxefamilleid = rr.taxefamilleid,
                            qte = rr.qte,
                            ht = rr.prixht,
                            ttc = rr.prixttc,
                            totalht = rr.totalht,
                            totalhtnet = rr.totalhtnet,
                            totalttc = rr.totalttc,
                            totalttcnet = rr.totalttcnet,
                            remise = rr.remise,
                            remise2 = rr.remise2,
                            remise3 = rr.remise3,
                            tva = rr.tva,
                            vtva = vtva_,
                            taxe1 = rr.dc,
                            vtaxe1 = vdc_,
                            taxe2 = rr.fodec,
                            vtaxe2 = vfodec_,
                            siteid = Mysiteid,
                            date = Entity.fbrdate, description = rr.description,
                            ordre = cmd_ordre,
                            prodid=rr.prodid,
                            modestock=Entity.modestock
                        });
                        // A single insert without an explicit transaction; SaveChanges commits it
                        // on its own.
                        db.SaveChanges();

                    }
                    catch (Exception eex)
                    {
                    }
                }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Writes the grid values of one saved line back to detfbrs, recomputing the tax amounts
        /// with the same formulas as addrowdet. The line is matched on both detfbrid and this
        /// fbrid, so an id from another record updates nothing. It rereads the record but does not
        /// rebuild the grid; callers such as addrowdet call remplirgriddet themselves.
        /// </summary>
        public void editrowdet(Detailvente rr)
        {
            try
            {
                using (var db = new departmentContext())
                {
                    try
                    {

                        var vtva_ = (rr.totalhtnet * ((decimal)1.00 + ((rr.dc + rr.fodec) / 100))) * (rr.tva / 100);
                        var vdc_ = (rr.totalhtnet * (rr.dc / 100));
                        var vfodec_ = (rr.totalhtnet * (rr.fodec / 100));

                        var myf = db.detfbrs.Where(x => x.detfbrid == rr.id && x.fbrid == Entity.fbrid).FirstOrDefault();
                        if (myf != null)
                        {
                            myf.vtva = vtva_;
                            myf.vtaxe1 = vdc_;
                            myf.vtaxe2 = vfodec_;
                            myf.qte = rr.qte;
                            myf.ht = rr.prixht;
                            myf.ttc = rr.prixttc;
                            myf.totalht = rr.totalht;
                            myf.totalhtnet = rr.totalhtnet;
                            myf.totalttc = rr.totalttc;
                            myf.totalttcnet = rr.totalttcnet;
                            myf.ttcnet = rr.prixttcnet;
                            myf.remise = rr.remise;
                            myf.remise2 = rr.remise2;
                            myf.remise3 = rr.remise3;
                            myf.remiseglobal = rr.remiseg;
                            myf.description = rr.description;
                            // The row is already tracked from the query. Setting Modified marks
                            // every column as changed, so all of them are written.
                            db.detfbrs.Attach(myf);
                            db.Entry(myf).State = EntityState.Modified;
                            db.SaveChanges();
                        }
                    }
                    catch (Exception eex)
                    {
                    }
                }
                myrefresh();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Renumbers the lines so that ordre runs from the line count down to 1, in the order
        /// Listedets holds them, then rebuilds the grid. Example: three lines shown as A, B, C get
        /// ordre 3, 2 and 1, which closes any gaps and keeps the displayed order. An empty list
        /// changes nothing.
        /// </summary>
        public void Rorder(int Mytypeid)
        {
            try
            {
         
                
                if (!Listedets.Any())
                {
                    return;
                }
                using (var db = new departmentContext())
                {
                    try
                    {
                        int cmd_ordre = Listedets.Count();
                        db.Database.BeginTransaction();
                        foreach (var dl in Listedets)
                        {
                            // Each update is a separate statement inside one transaction, and any
                            // failure rolls all of them back.
                            db.Database.ExecuteSqlRaw("update detfbrs set ordre={0} where detfbrid={1} ", cmd_ordre, dl.id);
                            cmd_ordre = cmd_ordre - 1;
                        }
                        db.Database.CommitTransaction();
                    }
                   
                    catch (Exception exert)
                    {
                        db.Database.RollbackTransaction();
                    }
                }
                remplirgriddet();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        private ObservableCollection<Detailvente> _Listedets;

        /// <summary>
        /// Line rows shown in the grid. remplirgriddet replaces the whole collection on each
        /// rebuild instead of editing it in place.
        /// </summary>
        public ObservableCollection<Detailvente> Listedets
        {
            get { return _Listedets; }
            set
            {
                if (_Listedets == value)
                    return;
                _Listedets = value;
                this.RaisePropertyChanged(x => x.Listedets);
            }
        }
      

        /// <summary>
        /// Replaces the grid rows with this record's lines, read untracked from detfbrviews with
        /// the highest ordre first and shaped by Detailvente.GetInfofbr according to
        /// mydbinit.modeaffichedetdocument. A new record gets an empty grid. An error also leaves
        /// the grid empty, because the empty collection is assigned first.
        /// </summary>
        public void remplirgriddet()
        {
            try
            {
                Listedets = new ObservableCollection<Detailvente>();
                if (IsNew())
                { return; }
                Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfofbr(mycontext.detfbrviews.AsNoTracking().
                    Where(x => x.documentid == Entity.fbrid).OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));
               
              
            }
            catch (Exception ex)
            {

            }
        }

       



    }
}
