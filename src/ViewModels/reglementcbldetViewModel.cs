/*
 * Lets the user list, add, edit, delete and print payments (creglement rows) tied to one cbl
 * entity, which SingleObjectViewModel loads from the cbls set by its cblnumero key. The grid reads
 * LookUpreglementdets, which queries the database on every access and merges payments attached
 * directly to the entity with payments linked to it through creglementdet rows of typeid 2.
 * MyCurrentItem drives the form. Null switches to add mode with a blank payment, and a grid row
 * switches to edit mode and copies its values into Mymodeid, Mystatusid, Myagencebid and
 * Montantglobal. Saving runs on a worker thread with its own departmentContext and is guarded by
 * Busy. A successful save or delete reloads the list, refreshes the parent cblViewModel and the
 * entity, then returns the form to add mode.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using FastReport;
using FastReport.Utils;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;
namespace Galvalia.ViewModels {
    public class reglementcbldetViewModel : SingleObjectViewModel<cbl, long, departmentContextDataModel.IdepartmentContextUnitOfWork> { 
        int _TabIndex;
        Syncfusion.UI.Xaml.Grid.SfDataGrid gridreglementdet;
        /// <summary>
        /// Backing fields for the ids the form edits; they are written into a new or attached
        /// creglement only when saving.
        /// </summary>
        int mymodeid;
        int myagencebid;
        int mystatusid;
        modereglement selectedmode;
        statusreglement selectedstatus;
        agenceb selectedagence;
        creglement myCurrentItem;
        /// <summary>
        /// Cache that LookUpreglementdets returns when its query throws or finds no matching linked
        /// payments, and that remplir_gridreglementdet fills directly.
        /// </summary>
        List<creglement> _LookUpreglementdets;
        creglement selectedreglementdet;
        decimal montantglobal;
        cblViewModel ParentViewModel;
        /// <summary>
        /// True while no save is running; SavereglementdetCanExecute disables the save command
        /// while it is false.
        /// </summary>
        bool Busy = true;
       

        #region Constructors and destructor

        public static reglementcbldetViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new reglementcbldetViewModel(unitOfWorkFactory));
        }

        /// <summary>
        /// Uses the shared unit-of-work factory when none is passed. The save command is a
        /// RelayCommand so SavereglementdetCanExecute can enable or disable it. IUpdateDate is
        /// turned off for users whose rights carry notupdatereglement.
        /// </summary>
        protected reglementcbldetViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) : base(unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cbls, x => x.cblnumero)
        {
            SavereglementdetCommand = new RelayCommand(ExecuteSavereglementdet, SavereglementdetCanExecute);
            this.ShowProductsPanel = false;
            Detenabled = true;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            this.RaisePropertyChanged(vm => vm.Detenabled);
            IUpdateDate = !mydbinit.CurrentUserdroit.notupdatereglement;
            this.RaisePropertyChanged(vm => vm.IUpdateDate);
        }

        #endregion

        #region ICommands for the panel
        /// <summary>
        /// Set once in the constructor from the current user's rights and not changed afterwards.
        /// </summary>
        public bool IUpdateDate { get; set; }
        [Command]
        public void OpenSearchPanel()
        {
            ShowProductsPanel = true;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }

        [Command]
        public void CloseSearchPanel()
        {
            ShowProductsPanel = false;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }

        #endregion
        bool _showProductsPanel = true;
        public bool ShowProductsPanel { get { return _showProductsPanel; } set { _showProductsPanel = value; } }
        bool _showinfocheque = true;
        public bool Showinfocheque { get { return _showinfocheque; } set { _showinfocheque = value; } }
        public int TabIndex { get { return _TabIndex; } set {  _TabIndex = value; } }
        bool _detenabled = true;
        public bool Detenabled { get { return _detenabled; } set { _detenabled = value; } }
       
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
        /// <summary>
        /// Receives the Syncfusion grid from the view, keeps a reference to it, loads the payment
        /// list and puts the form in add mode. A null argument does nothing, and any exception is
        /// swallowed.
        /// </summary>
        [Command]
        public void Getgridreglementdet(object obj)
        {
            try
            {
                if (obj != null){
                    gridreglementdet = obj as Syncfusion.UI.Xaml.Grid.SfDataGrid;
                    remplir_gridreglementdet();
                
                Selectedreglementdet = new creglement();
            
                ISADD = true;
               
                this.RaisePropertyChanged(vm => vm.ISADD);
                MyCurrentItem = null;
            }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// In add mode, choosing mode 1 sets the status to 2 and any other mode sets it to 1; in
        /// edit mode the stored status is kept. Example: a new payment switched to mode 3 gets
        /// Mystatusid 1.
        /// </summary>
        public int Mymodeid
        {
            get => mymodeid;
            set
            {
                if (mymodeid == value)
                {
                    return;
                }
                mymodeid = value;
                this.RaisePropertyChanged(x => x.Mymodeid);
                if (this.ISADD)
                {
                    if (Mymodeid == 1)
                    {
                        Mystatusid = 2;
                        this.RaisePropertyChanged(x => x.Mystatusid);
                    }
                    else
                    {
                        Mystatusid = 1;
                        this.RaisePropertyChanged(x => x.Mystatusid);
                    }
                }
            }
        }
        public int Myagencebid
        {
            get => myagencebid;
            set
            {
                if (myagencebid == value)
                {
                    return;
                }
                myagencebid = value;
                this.RaisePropertyChanged(x => x.Myagencebid);
            }
        }

        public int Mystatusid
        {
            get => mystatusid;
            set
            {
                if (mystatusid == value)
                {
                    return;
                }
                mystatusid = value;
                this.RaisePropertyChanged(x => x.Mystatusid);
            }
        }
        /// <summary>
        /// Showinfocheque becomes true only for modes whose modereglementid is above 1; setting
        /// null leaves it as it was.
        /// </summary>
        public modereglement Selectedmode
        {
            get => selectedmode;
            set
            {
                if (this.selectedmode == value)
                {
                    return;
                }
                this.selectedmode = value;
                this.RaisePropertyChanged(x => x.Selectedmode);
                if (value != null)
                {
                    _showinfocheque = value.modereglementid > 1;
                    this.RaisePropertyChanged(x => x.Showinfocheque);
                }

            }
        }
        public statusreglement Selectedstatus
        {
            get => selectedstatus;
            set
            {
                if (this.selectedstatus == value)
                {
                    return;
                }
                this.selectedstatus = value;
                this.RaisePropertyChanged(x => x.Selectedstatus);
            }
        }
        /// <summary>
        /// Unlike the other setters, this one raises the change notification even when the value is
        /// unchanged.
        /// </summary>
        public agenceb Selectedagence
        {
            get => selectedagence;
            set
            {
                if (this.selectedagence != value)
                {
                    this.selectedagence = value;
                }
                this.RaisePropertyChanged(x => x.Selectedagence);
            }
        }

       
        
        /// <summary>
        /// Null resets the form for a new payment: a blank creglement, add mode, the "Nouveau"
        /// title and ids taken from the blank object. This reset runs even when the item was
        /// already null, before the equality check returns. A non-null item puts the form into edit
        /// mode and copies its amount and ids into the form properties. Selectedreglementdet then
        /// shares the grid row's object, so edits bound to it change that row directly.
        /// </summary>
        public creglement MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {
                if (value == null)
                {
                    Selectedreglementdet = new creglement();
                    // The default amount for a new payment is the entity's netapayer value.
                    Montantglobal = Entity.netapayer;
                    this.RaisePropertyChanged(x => x.Montantglobal);
                    ISADD = true;
                    this.RaisePropertyChanged(x => x.ISADD);
                    TileEdit = "Saisie Reglement:Nouveau";
                    Mystatusid = Selectedreglementdet.statusreglementid;
                    this.RaisePropertyChanged(x => x.Mystatusid);
                    Mymodeid = Selectedreglementdet.modereglementid;
                    Myagencebid = Selectedreglementdet.agencebid;
                    this.RaisePropertyChanged(x => x.Mymodeid);
                    this.RaisePropertyChanged(x => x.Myagencebid);
                }
                if (this.myCurrentItem == value)
                {
                    return;
                }
                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);
                if (MyCurrentItem != null)
                {
                    Selectedreglementdet = myCurrentItem;
                    Montantglobal = Selectedreglementdet.montant;
                    this.RaisePropertyChanged(x => x.Montantglobal);
                    ISADD = false;
                    this.RaisePropertyChanged(x => x.ISADD);
                    Mymodeid = Selectedreglementdet.modereglementid;
                    Mystatusid = Selectedreglementdet.statusreglementid;
                    Myagencebid = Selectedreglementdet.agencebid;
                    this.RaisePropertyChanged(x => x.Mymodeid);
                    this.RaisePropertyChanged(x => x.Mystatusid);
                    this.RaisePropertyChanged(x => x.Myagencebid);
                    TileEdit = "Détails reglement:" + Selectedreglementdet.creglementid.ToString();
                }


            }
        }

        /// <summary>
        /// Raises this class's own PropertyChanged event; the lambda-based RaisePropertyChanged
        /// calls elsewhere go through DevExpress.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, e);
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reloads only the payments attached directly to the entity (typeid 2, documentid equal to
        /// cblid) into the cache. It then notifies the grid, whose binding reads the full
        /// LookUpreglementdets getter again, and returns the form to add mode. Errors are ignored.
        /// </summary>
        void remplir_gridreglementdet()
        {
            try
            {
                _LookUpreglementdets = creglement.GetfichesuivedetInfo(mycontext.creglements.Where(x => x.typeid == 2 && x.documentid == this.Entity.cblid)).ToList();
               
                this.RaisePropertyChanged(x => x.LookUpreglementdets);
                MyCurrentItem = null;
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Opens the edit panel without touching MyCurrentItem, so the form keeps the selected row.
        /// </summary>
        [Command]
        public void Editreglementdet()
        {
            try
            {
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            }
            catch (Exception ex) { MessageBoxService.ShowMessage(ex.Message, "", MessageButton.OK, MessageIcon.Error); }
        }
        /// <summary>
        /// Clearing MyCurrentItem puts the form into add mode before the panel opens; the argument
        /// is not used.
        /// </summary>
        [Command]
        public void Addreglementdet(object arr)
        {
            try
            {
                MyCurrentItem = null;
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            }
            catch (Exception ex) { MessageBoxService.ShowMessage(ex.Message, "", MessageButton.OK, MessageIcon.Error); }
        }

        /// <summary>
        /// Prints a receipt only for a saved payment in edit mode. It rereads the payment without
        /// tracking and turns its montantnet, rounded to three decimals, into text with
        /// ConvertisseurNombreEnLettre. It then passes a one-item collection plus that text to
        /// mycalcul.ShowReport under the report name recucreglement.
        /// </summary>
        [Command]
        public void Printrecu(object obj)
        {
            try
            {
                if (ISADD) { return; }
                if (Selectedreglementdet == null) { return; }
                var listrec = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.creglementid == Selectedreglementdet.creglementid));
                string mygetlibellegetlibelle = ConvertisseurNombreEnLettre.NumberConverted(Decimal.Round(listrec.FirstOrDefault().montantnet, 3));

                Report Frep = new Report();
                MyMasterObjectSource msc = new MyMasterObjectSource();
                
                ObservableCollection<creglement> sc = new ObservableCollection<creglement>();
                sc.Add(listrec.FirstOrDefault());
                msc.creglements = sc;
                msc.paramstring = mygetlibellegetlibelle;
                mycalcul.ShowReport(msc, "recucreglement");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }



        /// <summary>
        /// The getter queries the database on every read, including each read made during a save.
        /// It first gathers the creglementid values of detail rows of typeid 2 that assign part of
        /// a payment to this entity. If there are any and matching payments exist, the list holds
        /// typeid 2 payments that are either attached directly or among those ids. If there are
        /// none, it holds only direct payments. If ids exist but no payment matches, or a query
        /// throws, the previous cache is returned.
        /// </summary>
        public List<creglement> LookUpreglementdets
        {

            get
            {
                try
                {
                    List<long> listreg = mycontext.creglementdets.Where(x => x.typeid == 2 && x.documentid == this.Entity.cblid).Select(x => x.creglementid).ToList();
                    if (listreg != null && listreg.Any())
                    {
                        var regview = mycontext.creglements.Where(x => listreg.Contains(x.creglementid));
                        if (regview != null && regview.Any())
                        {
                            _LookUpreglementdets = creglement.GetfichesuivedetInfo(mycontext.creglements.Where(x => x.typeid == 2 && (x.documentid == this.Entity.cblid || listreg.Contains(x.creglementid)))).ToList();
                        }
                    }
                    else
                    {
                        _LookUpreglementdets = creglement.GetfichesuivedetInfo(mycontext.creglements.Where(x => x.typeid == 2 && x.documentid == this.Entity.cblid)).ToList();
                    }
                }
                catch (Exception) { }
                return _LookUpreglementdets;

            }
            // Replaces the cached list and notifies the grid; the next read still queries the
            // database again.
            set
            {
                this._LookUpreglementdets = value;
                this.RaisePropertyChanged(x => x.LookUpreglementdets);
            }
        }



       
       
        public creglement Selectedreglementdet
        {
            get => selectedreglementdet;
            set
            {
                if (this.selectedreglementdet == value)
                {
                    return;
                }
                this.selectedreglementdet = value;
                this.RaisePropertyChanged(x => x.Selectedreglementdet);
            }
        }
        /// <summary>
        /// Form title, set by MyCurrentItem to the new-payment text or to the selected payment's
        /// id.
        /// </summary>
        public virtual string TileEdit { get; set; }
        public virtual string Tilereglementdet { get; set; }
        public bool ISADD { get; set; }
        public virtual bool ISADD2 { get; set; }


        public ICommand SavereglementdetCommand { get; set; }

        /// <summary>
        /// Reloads the DevExpress lookup collections (agencies, modes, statuses); the argument is
        /// not used.
        /// </summary>
        [Command]
        public void Afficherreglementdet(object obj) {
            try
            {

                RefreshLookUpCollections(true);
            }
            catch (Exception) { }
        }

       

        /// <summary>
        /// Amount typed in the form. For a new payment it becomes montant and montantnet, and in
        /// edit mode it replaces both on the existing row.
        /// </summary>
        public decimal Montantglobal
        {
            get => montantglobal;
            set
            {
                if (montantglobal != value)
                {
                    montantglobal = value;
                    this.RaisePropertyChanged(x => x.Montantglobal);
                }
            }
        }

      
        /// <summary>
        /// Returns the part of payment x counted against this entity. A payment attached directly
        /// counts with its whole montant; otherwise its typeid 2 detail rows for this entity are
        /// summed. Example: a 500 payment split as 400 here and 100 unassigned counts 400.
        /// </summary>
        private decimal Montantaffecte(creglement x)
        {
            if (x.documentid == Entity.cblid) { return x.montant; }
            return mycontext.creglementdets.Where(d => d.creglementid == x.creglementid && d.typeid == 2 && d.documentid == Entity.cblid).AsEnumerable().Sum(d => d.montant);
        }

        /// <summary>
        /// Clears Busy first so the command disables itself while the save runs. isexec records
        /// success, and the refresh steps after the await run only when it is true. A rights
        /// refusal, a failed amount check or an exception leaves it false.
        /// </summary>
        async void ExecuteSavereglementdet(object o)
        {
            bool isexec = false;
            Busy = false;
          
            await Task.Run(() =>
            {
                Thread.Sleep(100);
                try
                {
                    // Changing an existing payment is refused for users whose rights carry
                    // notupdatereglement; adding a new one is still allowed.
                    if (!ISADD && mydbinit.CurrentUserdroit.notupdatereglement)
                    {
                        Util.ShowOnUi("Modification non autorisé");

                        return;
                    }
                  

                    #region Test au debut

                  

                    if (ISADD)
                    {
                       
                        // remain is how far the new amount would push the total applied to this
                        // entity above totalttc. Example: totalttc 1000, 600 already applied and a
                        // new 500 give remain = 600 + 500 - 1000 = 100.
                        decimal remain = LookUpreglementdets.Sum(x => Montantaffecte(x)) + this.Montantglobal - Entity.totalttc;
                        ;
                        using (departmentContext dbContext = new departmentContext())
                        {
                            // When the amount overshoots, the payment is stored unattached
                            // (documentid 0) with the excess in nonaffecte. Detail rows then split
                            // it: typeid 2 for this entity and typeid 4 with documentid 0 for the
                            // excess. With the example above, the rows hold 400 and 100 while the
                            // payment keeps 500.
                            if (remain > 0)
                            {
                                var reg = dbContext.creglements.Add(new creglement { clientid = Entity.clientid, siteid = mydbinit.mysite.siteid,date =Selectedreglementdet.date, echeance=Selectedreglementdet.echeance, 
                                    montant = Montantglobal, montantnet = Montantglobal, nonaffecte = remain, modereglementid = Mymodeid, statusreglementid = Mystatusid,
                                    numero = Selectedreglementdet.numero, raisonreglement = Selectedreglementdet.raisonreglement, agencereglement = Selectedreglementdet.agencereglement, 
                                    telreglement = Selectedreglementdet.telreglement, observation = Selectedreglementdet.observation, description = Selectedreglementdet.description,
                                    documentid = 0, typeid = 2, agencebid = Myagencebid });



                                // The detail rows point at the new payment itself, so the one
                                // SaveChanges below stores its key in them.
                                // After this, Montantglobal holds only the part applied to the
                                // note; the payment row above keeps the full amount.
                                Montantglobal = Montantglobal - remain;

                                dbContext.creglementdets.Add(new creglementdet { clientid = reg.Entity.clientid, montant = Montantglobal, creglement = reg.Entity, documentid = this.Entity.cblid, typeid = 2 });


                                dbContext.creglementdets.Add(new creglementdet { clientid = reg.Entity.clientid, montant = remain, creglement = reg.Entity, documentid = 0, typeid = 4 });




                            }
                            else
                            {




                                // The whole amount fits within totalttc here, so the payment is
                                // attached directly to the entity and needs no detail rows.
                                dbContext.creglements.Add(new creglement { clientid = Entity.clientid, siteid = mydbinit.mysite.siteid, date = Selectedreglementdet.date, echeance = Selectedreglementdet.echeance,
                                    montant = Montantglobal, montantnet = Montantglobal,  modereglementid = Mymodeid, statusreglementid = Mystatusid, numero = Selectedreglementdet.numero,
                                    raisonreglement = Selectedreglementdet.raisonreglement, agencereglement = Selectedreglementdet.agencereglement, telreglement = Selectedreglementdet.telreglement,
                                    observation = Selectedreglementdet.observation, description = Selectedreglementdet.description,
                                    documentid = this.Entity.cblid, typeid = 2,agencebid=Myagencebid });


                            }


                            // A single SaveChanges writes the payment together with any detail
                            // rows added above.
                            dbContext.SaveChanges();


                        }
                    }


                    else
                    {
                        if (LookUpreglementdets != null)
                        {
                            // Leaves the edited payment out of the sum and adds its new amount, so
                            // the would-be total is compared with totalttc. Example: totalttc
                            // 1000, other payments 700 and a new amount of 350 give 1050, which is
                            // rejected; 300 is accepted.
                            if (LookUpreglementdets.Where(x => !x.creglementid.Equals(Selectedreglementdet.creglementid)).Sum(x => Montantaffecte(x)) + this.Montantglobal > Entity.totalttc)
                            {
                                Util.ShowOnUi("Montant non valide");
                                return;
                            }
                        }

                        using (departmentContext dbContext = new departmentContext()) {

                            // Attaches the grid's own object, loaded through another context, and
                            // marks it Modified so every column is written, including fields
                            // edited through the form bindings.
                            dbContext.creglements.Attach(Selectedreglementdet);

                           
                            Selectedreglementdet.modereglementid= Mymodeid;
                            Selectedreglementdet.statusreglementid = Mystatusid;
                            Selectedreglementdet.agencebid = Myagencebid;
                            Selectedreglementdet.montant = Montantglobal;
                            Selectedreglementdet.montantnet = Montantglobal;
                            dbContext.Entry(Selectedreglementdet).State = EntityState.Modified;
                            dbContext.SaveChanges();

                        }
                         

                    }

                    #endregion
                    // Reached only when no early return and no exception occurred, which lets the
                    // UI-side refresh run.
                    isexec = true;
                    return;
                }

                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    Busy = true;
                }
            });
            // Busy is reset again after the await so the command re-enables on the calling side.
            Busy = true;

            if (isexec)
            {
                // Reloads the direct payments, asks the parent cblViewModel to refresh, and
                // reloads the entity so netapayer and totalttc come from the database for the next
                // entry.
                remplir_gridreglementdet();
                
                ParentViewModel = this.ParentViewModel;
                (((ISupportParentViewModel)this).ParentViewModel as cblViewModel).myrefresh();

                base.LoadEntityByKey(Entity.cblid);

                // Returns the form to add mode with the panel open, ready for the next payment.
                Addreglementdet(null);
            }
            

        }



        /// <summary>
        /// Saving needs a selected payment with a positive amount and no save running. In edit
        /// mode, a payment whose documentid is 0, meaning it reaches documents only through detail
        /// rows, cannot be saved from this form.
        /// </summary>
        bool SavereglementdetCanExecute(object o)
        {
            if (this.Selectedreglementdet == null) { return false; }
            if (Montantglobal <= 0) { return false; }
            if (!ISADD && Selectedreglementdet.documentid==0) { return false; }
            if (!Busy) { return false; }
            return true;
        }

        /// <summary>
        /// Reloads the list and clears the selection, leaving the form in add mode; errors are
        /// shown in a message box.
        /// </summary>
        [Command]
        public void Refreshreglementdet(object arr)
        {
            try
            {

                remplir_gridreglementdet();
                MyCurrentItem = null;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error); }

        }


        /// <summary>
        /// Deletes the selected payment after a rights check and a Yes/No confirmation. It uses a
        /// fresh context and fetches the row again by creglementid, so a row that no longer exists
        /// is skipped. Only the creglement row is removed here.
        /// </summary>
        [Command]
        public void Deletereglementdet(object arr)
        {
            try
            {
                if (myCurrentItem == null) { return; }

                if (mydbinit.CurrentUserdroit.notdeletereglement)
                {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }

                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) { return; }
                using (departmentContext dbContext = new departmentContext())
                {



                    var reg = dbContext.creglements.Where(x => x.creglementid == myCurrentItem.creglementid).FirstOrDefault();
                    if (reg != null)
                    {




                        dbContext.creglements.Remove(reg);


                        dbContext.SaveChanges();
                    }

                }

                // Follows the same refresh order as a successful save: list, parent view model,
                // then the entity itself.
                remplir_gridreglementdet();
                MyCurrentItem = null;
                ParentViewModel = this.ParentViewModel;
                (((ISupportParentViewModel)this).ParentViewModel as cblViewModel).myrefresh();
                base.LoadEntityByKey(Entity.cblid);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message,"",MessageBoxButton.OK,MessageBoxImage.Error); }


        }

        /// <summary>
        /// DevExpress lookup view models over agencebs, modereglements and statusreglements that
        /// supply the choices for the selected agency, mode and status.
        /// </summary>
        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<agenceb> Lookupagences { get { return this.GetLookUpEntitiesViewModel(x => x.Lookupagences, x => x.agencebs); } }

        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<modereglement> Lookupmode { get { return this.GetLookUpEntitiesViewModel(x => x.Lookupmode, x => x.modereglements); } }
        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<statusreglement> Lookupstatus { get { return this.GetLookUpEntitiesViewModel(x => x.Lookupstatus, x => x.statusreglements); } }
    }
}
