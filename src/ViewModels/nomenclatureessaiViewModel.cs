/*
 * Edits one formula trial (nomenclatureessai) through the DevExpress single-object base, keyed by
 * nomenclatureessaiid. When an entity loads, its client and product ids are copied into local
 * properties. When an existing trial is saved, the quantities of its detail lines are rescaled by
 * percentage with raw SQL. Confirme turns the trial into a sale product plus a nomenclature with
 * lines, all inside one transaction on a separate departmentContext. Other commands open linked
 * tabs for trial sheets (fichesuiveuseversion), products, clients and clones, and build report
 * sources for printing. ViewLoaded must set Loadedcommande before EditOrder will navigate to
 * anything.
 */
using Dapper;
using DevExpress.Data.Async.Helpers;
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Galvalia.Localization;

namespace Galvalia.ViewModels {
    /// <summary>
    /// The base receives the nomenclatureessais collection and nomenclatureessaiid as the key
    /// selector, so Entity, IsNew and base.SaveCore all work on that set.
    /// </summary>
    public class nomenclatureessaiViewModel : SingleObjectViewModel<nomenclatureessai, int, IdepartmentContextUnitOfWork> {
        /// <summary>
        /// Backing field for MyRead. Setting Mystate rewrites it as the negation of Mystate.
        /// </summary>
        bool _MyRead;
      
        bool _detvisible;
        int _TabIndex;
        /// <summary>
        /// Cache for LookUpnomenclaturedets. The getter rebuilds it on every read.
        /// </summary>
        ObservableCollection<nomenclatureessaidet> _LookUpnomenclaturedets;
        int mynomenclatureessaiid;
        /// <summary>
        /// Ids bound to lookups. The setter of myclientid also writes its value into
        /// Entity.clientid.
        /// </summary>
        long myccid;
        long myclientid;
        long myproductid;
        /// <summary>
        /// Raw value from an async grid source. The setter of Selectedclient2 unwraps it into
        /// selectedclient.
        /// </summary>
        object selectedclient2;
        produit selectedProduct2;
        produit selectedProduct;
        client selectedclient;
        ccommande selectedcc;
        nomenclatureessai selectednomenclatureessai;
        List<fichesuiveuseversion> _LookUpEssais;
        /// <summary>
        /// Trials of the selected product, filtered in memory by getnomenclatureessai.
        /// </summary>
        IQueryable<nomenclatureessai> _LookUpnomenclatureessais2;
        /// <summary>
        /// Grid handed to GetgridEssai is kept here.
        /// </summary>
        SfDataGrid gridessai;
        /// <summary>
        /// Trial sheet row that EditEssai and DeleteEssai act on.
        /// </summary>
        fichesuiveuseversion myCurrentEssai;
        public WindowState WindowState { get; set; }


        [Command]
        public void Print() {

        }


        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO proxy, which generates commands for
        /// the [Command] methods and property notification. This is why the constructor is
        /// protected and callers go through Create.
        /// </summary>
        public static nomenclatureessaiViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null) {
            return ViewModelSource.Create(() => new nomenclatureessaiViewModel(unitOfWorkFactory, parametre, docid));
        }

        /// <summary>
        /// A null factory falls back to UnitOfWorkSource.GetUnitOfWorkFactory(). The init parameter
        /// is applied before Docid is stored.
        /// </summary>
        protected nomenclatureessaiViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.nomenclatureessais, x => x.nomenclatureessaiid) {
            OnParameterChanged(parametre);
            Docid = docid;
        }

        protected override string GetTitle() {
            return "Formule";
        }
        /// <summary>
        /// Starts true, so MyRead starts false.
        /// </summary>
        bool _Mystate = true;
        public bool MyRead {
            get { return _MyRead; }
            set {
                _MyRead = value;
                this.RaisePropertyChanged(vm => vm.MyRead);
            }
        }
        /// <summary>
        /// Setting Mystate also sets MyRead to its opposite and raises both properties. For
        /// example, a new record (Mystate true) gives MyRead false. Setting MyRead alone leaves
        /// Mystate unchanged.
        /// </summary>
        public bool Mystate {
            get { return _Mystate; }
            set {
                _Mystate = value;
                this.RaisePropertyChanged(vm => vm.Mystate);

                _MyRead = !Mystate;
                this.RaisePropertyChanged(vm => vm.MyRead);
            }
        }

        protected override void OnParameterChanged(object parameter) {
            base.OnParameterChanged(parameter);
        }



        public bool Detvisible {
            get { return _detvisible; }
            set {
                _detvisible = value;
            }
        }
        public bool ISADD { get; set; }

        /// <summary>
        /// Raises a change so the bound tab selection follows. initindex resets it to the first
        /// tab.
        /// </summary>
        public int TabIndex {
            get { return _TabIndex; }
            set {
                _TabIndex = value;
                this.RaisePropertyChanged(vm => vm.TabIndex);
            }
        }

        /// <summary>
        /// Opens a modal dialog on the current Entity. Any exception from building or showing it is
        /// swallowed.
        /// </summary>
        [Command]
        public void Loadfichetechnique(object obj) {
            try {
                fichetechniqueessaiView fa = new fichetechniqueessaiView(Entity);

                fa.ShowDialog();
            }
            catch (Exception) {

            }

        }
        /// <summary>
        /// Clears Loadeddetail so the next EditOrder(0) navigates the detail frame again.
        /// </summary>
        public void initindex() {
            Loadeddetail = false;
            TabIndex = 0;
        }
        /// <summary>
        /// Runs after the base swaps Entity. Mystate is refreshed from IsNew, and only saved
        /// entities (those with a primary key) get their ids copied and the detail view requested.
        /// </summary>
        protected override void OnEntityChanged() {
            base.OnEntityChanged();
            Update();
            Mystate = IsNew();
            this.RaisePropertyChanged(vm => vm.Mystate);
            if (Entity != null && Repository.HasPrimaryKey(Entity)) {
                // Does nothing until ViewLoaded has set Loadedcommande, and does nothing again
                // while Loadeddetail is already true.
                EditOrder(0);
                if (Entity.clientid != null) {
                    // A null clientid maps to 0. The Myclientid setter skips equal values, so when
                    // it is already 0 nothing is raised and Entity.clientid is not written back.
                    Myclientid = (long)Entity.clientid;
                }
                else {
                    Myclientid = 0;
                }
                if (Entity.produitid != null) {
                    Myproductid = (long)Entity.produitid;
                }
                else {
                    Myproductid = 0;
                }
                // Raised again here because the setter stays silent when the value did not change.
                this.RaisePropertyChanged(x => x.Myproductid);


            }


        }
        /// <summary>
        /// Refreshes from the same entity instance, not from the database. Setting Entity to null
        /// and back makes the base see a change of Entity.
        /// </summary>
        void ChildViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            nomenclatureessai OldValue = Entity;
            //Forces data to be refreshed
            Entity = null;
            Entity = OldValue;

            //Notifies the View that the ViewModel properties have changed.
            this.RaisePropertiesChanged();
        }


        /// <summary>
        /// First validates and fills the entity. Exceptions in that block are swallowed, so a
        /// failed number generation still lets the save go on. The base save then runs, and for an
        /// existing record the detail quantities are rescaled.
        /// </summary>
        protected override bool SaveCore() {
            try {
                // A null or empty label stops the save with a message and returns false.
                if (Entity.libelle == null || Entity.libelle == "") {
                    DXMessageBox.Show("libelle vide");
                    return false;
                }
                // Any quantity of zero or less is rejected, because details are scaled from this
                // quantity after saving.
                if (Entity.qte <= 0) {
                    DXMessageBox.Show("Quantite zero");
                    return false;
                }
                // A number is assigned only to new records. If Getnumber throws, the number stays
                // as it was.
                if (IsNew()) {
                    try {
                        Entity.nomenclatureessainumero = nomenclatureessai.Getnumber();
                    }
                    catch (Exception) {

                    }

                }
                if (SelectedProduct != null)
                {
                    Entity.produitid = SelectedProduct.produitid;
                }
                if(Selectednomenclatureessai != null)
                {
                    Entity.nomenclatureessaiid = Selectednomenclatureessai.nomenclatureessaiid;
                }
                // Only positive client ids are written, since 0 stands for no client.
                if(Myclientid > 0)
                {
                    Entity.clientid = Myclientid;
                }
              

            }
            catch (Exception) {

            }
            // Defaults to false so that any exception from the base save returns false.
            bool res = false;
            try {
               
                // Captured before base.SaveCore, because saving gives the entity a key and it then
                // stops counting as new.
                bool res2 = IsNew();
                res = base.SaveCore();
              
                // Only an update of an existing record that succeeded rescales its details.
                // Loadeddetail is cleared so EditOrder(0) reloads the detail view with the new
                // quantities.
                if (!res2 && res) {
                    Loadeddetail = false;
                    // Uses its own context and transaction. If the update fails it is rolled back,
                    // but the entity save already made stays.
                    using (departmentContext mycontext = new departmentContext()) {
                        try {
                            mycontext.Database.BeginTransaction();

                            // Each detail quantity becomes the trial quantity times its percentage
                            // over 100. For example, qte 200 and pourcentage 15 give 30. The {0}
                            // and {1} placeholders are passed to ExecuteSqlRaw as parameters.
                            mycontext.Database.ExecuteSqlRaw("update nomenclatureessaidets set qte={0}*pourcentage / 100  where nomenclatureessaiid = {1}", Entity.qte, Entity.nomenclatureessaiid);
                           
                            mycontext.Database.CommitTransaction();
                        }
                        catch (Exception) {
                            mycontext.Database.RollbackTransaction();
                        }
                    }
                   
                    EditOrder(0);
                }

            }
            catch (Exception) {
            }
            return res;
        }

        /// <summary>
        /// Sets Loadedcommande before EditOrder so the guard lets navigation through. It is set
        /// again at the end so new records, or a failed navigation, still leave it true.
        /// </summary>
        [Command]
        public void ViewLoaded() {
            try {
                if (!IsNew()) {
                    Loadedcommande = true;
                    EditOrder(0);
                }
            }
            catch (Exception) {

            }
            Loadedcommande = true;
        }

        /// <summary>
        /// One-time guard for the detail navigation in EditOrder(0). initindex and a successful
        /// update in SaveCore clear it.
        /// </summary>
        public bool Loadeddetail { get; set; }
        public bool Loadeddetail2 { get; set; }
        /// <summary>
        /// Set after the nomenclature clone view is opened.
        /// </summary>
        public bool Loadeddetail3 { get; set; }
        public bool Loadedcommande { get; set; }
        /// <summary>
        /// Does nothing if the trial is already confirmed or the user does not answer Yes.
        /// Otherwise it creates a sale product and a nomenclature named after the trial, then adds
        /// one nomenclature line per detail. Details with a sample get a new purchase product;
        /// details with a product reuse it. The samples, details and trial are flagged, the
        /// transaction is committed, and the entity is saved again through SaveCore.
        /// </summary>
        [Command]
        public void Confirme() {
            // Created before the try so the finally block disposes it on every path, early returns
            // included.
            MySplashScreen frm = new MySplashScreen();
            try {
                if (Entity.confirme) {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", "Vous souhaitez Confirmer l'essai?", MessageBoxButton.YesNo) != MessageBoxResult.Yes) {
                  
                    return;
                }
                frm.Show();
                // A deferred query on mycontext. It is enumerated in the loop below and reads
                // details outside db's transaction.
                IQueryable<nomenclatureessaidet> lstdet = mycontext.nomenclatureessaidets.Where(x=>x.nomenclatureessaiid== Entity.nomenclatureessaiid);
                List<echantillon> lstechantillons = new List<echantillon>();
                // All samples are loaded once and looked up in memory for each detail.
                lstechantillons = mycontext.echantillons.ToList();
                using (departmentContext db = new departmentContext()) {
                    try {
                        // Every write below shares this transaction. Each rollback-and-return path
                        // leaves none of them stored, and it shows no message.
                        db.Database.BeginTransaction();

                        // The new code is generated against mycontext.produits and used as the
                        // sale product's code.
                        string myprod = produit.Getcode(mycontext.produits, "", 0, 0, "", "", 0, "", 0,"");
                        db.produits.Add(new produit() {
                            produitlibelle = Entity.libelle,
                            produitcode = myprod,
                            typeproduitid = 3,
                            isvente=true
                        });
                        // Saves inside the transaction so the product gets an id, which is then
                        // read back by its code.
                        db.SaveChanges();
                        produit produitcree= db.produits.Where(x=>x.produitcode==myprod).FirstOrDefault();
                        if (produitcree == null) {
                            db.Database.RollbackTransaction();
                            return;
                        }
                        // Built from the trial number. For example, numero 12 gives "Essai 12".
                        string libelleessai = "Essai "+ Entity.numero;
                        db.nomenclatures.Add(new nomenclature() {
                            produitid=produitcree.produitid,
                            qte = Entity.qte,
                            libelle = libelleessai,
                            ph=Entity.ph,
                            modeoperatoire=Entity.modeoperatoire,
                            description = Entity.description

                        }); ;
                        db.SaveChanges();

                        // The nomenclature is found again through the product just created for it.
                        nomenclature mynom = db.nomenclatures.Where(x => x.produitid == produitcree.produitid).FirstOrDefault();
                        if (mynom == null) {
                            db.Database.RollbackTransaction();
                            return;
                        }
                        // For each detail, echantillonid is checked before produitid. A detail
                        // with neither is not copied into the nomenclature.
                        foreach (nomenclatureessaidet item in lstdet) {
                            if(item.echantillonid != null) {
                                // If no cached sample matches, myechan is null. The lines below
                                // then throw, and the catch rolls back the whole confirmation.
                                echantillon myechan = lstechantillons.Where(x => x.echantillonid == item.echantillonid).FirstOrDefault();
                                // Sample products are written with the code myprod, which the essai's
                                // product already has, so the newest row with that code is read back;
                                // azz is computed but not stored.
                                string azz = produit.Getcode(mycontext.produits, "", 0, 0, "", "", 0, "", 0,"");
                                db.produits.Add(new produit() {
                                    produitlibelle = myechan.libelle,
                                    produitcode = myprod,
                                    typeproduitid = 1,
                                    fournisseurid= myechan.fournisseurid,
                                    reference = myechan.reference,
                                    isvente = false
                                });
                                db.SaveChanges();

                                produit mypp = db.produits.Where(x => x.produitcode == myprod).OrderByDescending(x => x.produitid).FirstOrDefault();
                                if (mypp == null) {
                                    db.Database.RollbackTransaction();
                                    return;
                                }
                                // Links the sample and the trial detail to the new purchase
                                // product and marks the sample confirmed, inside the same
                                // transaction.
                                db.Database.ExecuteSqlRaw("update  echantillons set confirme='True',produitid={0} where echantillonid={1}",
                                        mypp.produitid, myechan.echantillonid);
                                db.Database.ExecuteSqlRaw("update  nomenclatureessaidets set produitid={0} where nomenclatureessaidetid={1}",
                                        mypp.produitid, item.nomenclatureessaidetid);
                                db.nomenclaturedets.Add(new nomenclaturedet() {
                                    nomenclatureid = mynom.nomenclatureid,
                                    produitid = mypp.produitid,
                                    qte = item.qte,
                                    pourcentage = item.pourcentage,
                                    cout = item.cout,
                                    coutreel = item.cout,
                                    coutureel = item.coutureel,
                                    phaseproductionid = item.phaseproductionid,
                                    priorite = item.priorite
                                });
                            }
                            else if (item.produitid != null) {
                                // A detail that already points to a product is copied as a line
                                // without creating a product.
                                db.nomenclaturedets.Add(new nomenclaturedet() {
                                    nomenclatureid = mynom.nomenclatureid,
                                    produitid = item.produitid.Value,
                                    qte = item.qte,
                                    pourcentage = item.pourcentage,
                                    cout = item.cout,
                                    coutreel = item.cout,
                                    coutureel = item.coutureel,
                                    phaseproductionid = item.phaseproductionid,
                                    priorite = item.priorite
                                });
                            }

                        }
                        // Flushes the queued nomenclature lines before the trial is flagged.
                        db.SaveChanges(); 
                        db.Database.ExecuteSqlRaw("update  nomenclatureessais set confirme='True'" +
                                " where nomenclatureessaiid={0}", Entity.nomenclatureessaiid);
                        db.Database.CommitTransaction();
                        // Runs after commit so the entity in memory matches the row. SaveCore then
                        // takes its update branch, which also rescales the detail quantities and
                        // reloads the detail view.
                        Entity.confirme = true;
                        SaveCore();
                        frm.Close();
                        DXMessageBox.Show("Confirmation Effectuée avec succès");
                    }
                    catch (Exception) {
                        // Any failure inside the confirmation undoes all of its writes. No message
                        // is shown.
                        db.Database.RollbackTransaction();
                    }


                }
            }
            catch (Exception) {
            }
            finally {
                // Disposes the splash on every exit, including the early returns.
                frm.Dispose();
                frm.Close();
            }
        }
        /// <summary>
        /// Each read queries the trial's details without tracking, passes them through
        /// GetfichesuivedetInfo2 with 0, and sorts them by pourcentage, highest first. If the query
        /// throws, the previous collection is returned. A value given to the setter lasts only
        /// until the next read.
        /// </summary>
        public ObservableCollection<nomenclatureessaidet> LookUpnomenclaturedets {
            get {
                try {
                    _LookUpnomenclaturedets = new ObservableCollection<nomenclatureessaidet>(nomenclatureessaidet.GetfichesuivedetInfo2(mycontext.nomenclatureessaidets.AsNoTracking().Where(x => x.nomenclatureessaiid == Entity.nomenclatureessaiid),0).OrderByDescending(x=>x.pourcentage));

                }
                catch (Exception) {

                }

                return _LookUpnomenclaturedets;
            }
            set {
                _LookUpnomenclaturedets = value;
                this.RaisePropertyChanged(x => x.LookUpnomenclaturedets);
            }
        }
        /// <summary>
        /// Does nothing before ViewLoaded. The parameter is unboxed as int, and a non-int value
        /// throws into the swallowed catch. Mode 0 loads the detail frame once, 2 opens the trial
        /// clone, 3 opens the nomenclature clone, 4 reloads the trial sheets, and any other number
        /// does nothing.
        /// </summary>
        [Command]
        public virtual void EditOrder(object parameter) {

            try {
                if (!Loadedcommande) {
                    return;
                }
                if (parameter != null) {
                    int mymode = (int)parameter;
                    if (mymode == 0) {
                        if (!Loadeddetail)
                        {
                            if (this == null || Entity == null || IsNew()) {
                                return;
                            }
                            // Passes the trial key as the navigation parameter and this view model
                            // as the parent.
                            this.GetService<INavigationService>("dxFrameNavigationServicedetail").Navigate("nomenclatureessaidetView", Entity.nomenclatureessaiid, this);

                            Loadeddetail = true;
                        }

                    }
                    else if (mymode == 2) {
                        if (this == null || Entity == null || IsNew()) {
                            return;
                        }
                        Dictionary<string, object> parameters = new Dictionary<string, object>();

                        parameters.Add("essaiid", Entity.nomenclatureessaiid);
                        INavigationService NavigationService = this.GetService<INavigationService>("dxFrameNavigationServiceessaiclone");
                        NavigationService.Navigate("nomenclatureessaicloneView", parameters, this);

                    }
                    else if(mymode == 3) {
                        if (this == null || Entity == null || IsNew()) {
                            return;
                        }
                        Dictionary<string, object> parameters = new Dictionary<string, object>();

                        // A nomenclatureid of 0 is sent together with the trial id to the clone
                        // view.
                        parameters.Add("nomenclatureid", 0);
                        parameters.Add("essaiid", Entity.nomenclatureessaiid);

                        INavigationService NavigationService = this.GetService<INavigationService>("dxFrameNavigationServiceclone");
                        NavigationService.Navigate("nomenclaturecloneView", parameters, this);
                        Loadeddetail3 = true;

                    }
                    else if (mymode == 4) {
                        // Reloads the sheet list and keeps the stored grid.
                        GetgridEssai(null);
                    }

                }

            }
            catch (Exception) {

            }

        }



        [Command]
        public virtual void Transfert(object parameter) {




        }

        /// <summary>
        /// Equal values return early, so no notification fires when nothing changed.
        /// </summary>
        public int Mynomenclatureessaiid {
            get {
                return mynomenclatureessaiid;
            }
            set {
                if (mynomenclatureessaiid == value) {
                    return;
                }
                mynomenclatureessaiid = value;
                this.RaisePropertyChanged(x => x.Mynomenclatureessaiid);
            }
        }
        public long Myccid {
            get {
                return  myccid;
            }
            set {
                if (myccid == value) {
                    return;
                }
                myccid = value;
                this.RaisePropertyChanged(x => x.Myccid);
            }
        }
        /// <summary>
        /// Writes through to Entity.clientid, so choosing a client edits the entity directly.
        /// Because equal values return early, an unchanged id does not write.
        /// </summary>
        public long Myclientid {
            get {
                return myclientid;
            }
            set {
                if (myclientid == value) {
                    return;
                }
                myclientid = value;
                this.RaisePropertyChanged(x => x.Myclientid);
                Entity.clientid = Myclientid;

            }
        }
        public long Myproductid {
            get {
                return myproductid;
            }
            set {
                if (myproductid == value) {
                    return;
                }
                myproductid = value;
                this.RaisePropertyChanged(x => x.Myproductid);
            }
        }
        /// <summary>
        /// An async DevExpress source delivers rows wrapped in
        /// ReadonlyThreadSafeProxyForObjectFromAnotherThread, and OriginalRow is unwrapped into
        /// Selectedclient. A non-null value of any other type throws InvalidCastException from this
        /// setter. The notification fires even when the value is unchanged.
        /// </summary>
        public object Selectedclient2 {
            get { return selectedclient2; }
            set {
                if (selectedclient2 != value) {
                    selectedclient2 = value;
                }
                this.RaisePropertyChanged(x => x.Selectedclient2);

                if (value != null) {
                    ReadonlyThreadSafeProxyForObjectFromAnotherThread newvalue = (ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                    if (newvalue.OriginalRow != null) {
                        Selectedclient = (client)newvalue.OriginalRow;
                    }
                    else {
                        Selectedclient = null;
                    }
                }

                else {
                    if (Selectedclient != value) {
                        Selectedclient = null;
                    }

                }
            }
        }
        /// <summary>
        /// Forwards to SelectedProduct, which then refreshes the product's trial lookup.
        /// </summary>
        public produit SelectedProduct2 {
            get { return selectedProduct2; }
            set {
                if (selectedProduct2 != value) {
                    selectedProduct2 = value;
                }
                this.RaisePropertyChanged(x => x.SelectedProduct2);

                if (value != null) {
                    SelectedProduct = value;
                }
                else {

                    SelectedProduct = null;

                }
            }
        }
        /// <summary>
        /// Calls getnomenclatureessai on every set, even when the value is unchanged. A null
        /// product clears the lookup.
        /// </summary>
        public produit SelectedProduct {
            get { return selectedProduct; }
            set {
                if (selectedProduct != value) {
                    selectedProduct = value;
                }
                this.RaisePropertyChanged(x => x.SelectedProduct);

                if (SelectedProduct != null) {
                    getnomenclatureessai(SelectedProduct.produitid);
                }
                else {
                    getnomenclatureessai(null);
                }
            }
        }
        public client Selectedclient {
            get { return selectedclient; }
            set {
                if (selectedclient == value) return;
                selectedclient = value;
                this.RaisePropertyChanged(x => x.Selectedclient);
            }
        }
        public ccommande Selectedcc {
            get { return selectedcc; }
            set {
                if (selectedcc == value) return;
                selectedcc = value;
                this.RaisePropertyChanged(x => x.Selectedcc);
            }
        }
        public nomenclatureessai Selectednomenclatureessai {
            get { return selectednomenclatureessai; }
            set {
                if (selectednomenclatureessai == value) return;
                selectednomenclatureessai = value;
                this.RaisePropertyChanged(x => x.Selectednomenclatureessai);
            }
        }
        /// <summary>
        /// GetgridEssai and DeleteEssai fill the field directly and raise this property.
        /// </summary>
        public List<fichesuiveuseversion> LookUpEssais {
            get {

                return _LookUpEssais;
            }
            set {
                _LookUpEssais = value;
                this.RaisePropertyChanged(x => x.LookUpEssais);
            }
        }
     

        /// <summary>
        /// Loads every trial from mycontext into memory, then keeps those whose produitid equals
        /// myprod. The boxed argument must be a long for the unboxing cast. For example, 5L keeps
        /// the trials of product 5. A null argument clears the lookup, and any exception leaves the
        /// previous lookup.
        /// </summary>
        void getnomenclatureessai(object myprod) {
            try {

                if (myprod != null) {
                    ObservableCollection<nomenclatureessai> myres = new ObservableCollection<nomenclatureessai>(mycontext.nomenclatureessais);

                    // AsQueryable wraps the in-memory result, so later operators on this property
                    // run in memory, not in the database.
                    _LookUpnomenclatureessais2 = myres.Where(x => x.produitid == (long)myprod).AsQueryable();
                }
                else {
                    _LookUpnomenclatureessais2 = null;
                }
                this.RaisePropertyChanged(x => x.LookUpnomenclatureessais2);
            }
            catch (Exception) {

            }




        }
        public IQueryable<nomenclatureessai> LookUpnomenclatureessais2 {
            get {

                return _LookUpnomenclatureessais2;
            }
            set {
                _LookUpnomenclatureessais2 = value;
                this.RaisePropertyChanged(x => x.LookUpnomenclatureessais2);
            }
        }
       

        /// <summary>
        /// Lookup collections are supplied by the base's GetLookUpEntitiesViewModel, with no
        /// filter.
        /// </summary>
        public IEntitiesViewModel<ccommande> LookUpccommandes {
            get { return GetLookUpEntitiesViewModel(x => x.LookUpccommandes, x => x.ccommandes, null); }
        }
        public IEntitiesViewModel<client> LookUpclients {
            get { return GetLookUpEntitiesViewModel(x => x.LookUpclients, x => x.clients, null); }
        }




        /// <summary>
        /// The argument is expected to be a FindCommandParameters, and a different type throws into
        /// the swallowed catch. An id of 0 opens nothing. Mymodel "produit" or "client" opens the
        /// existing document by id, and any other model is ignored.
        /// </summary>
        public void EditDocument(object arg) {
            try {
                if (arg == null) {
                    return;
                }
                FindCommandParametersConverter.FindCommandParameters parameters = arg as FindCommandParametersConverter.FindCommandParameters;
                if(parameters.Myid == 0) {
                    return;
                }

                switch (parameters.Mymodel) {

                    case "produit": {
                            DocumentManagerService.ShowExistingEntityDocument<produit, long>(this, parameters.Myid);
                        }
                        break;
                 
                    case "client": {
                            DocumentManagerService.ShowExistingEntityDocument<client, long>(this, parameters.Myid);
                        }
                        break;


                    
                    
                }

            }
            catch (Exception) {

            }

        }
        /// <summary>
        /// A non-null argument replaces the stored grid. The sheet list is reloaded only for a
        /// saved entity, using a no-tracking query filtered by the trial id.
        /// </summary>
        [Command]
        public void GetgridEssai(object obj) {
            try {
                if (obj != null) {
                    gridessai = obj as SfDataGrid;
                }

                if (Entity != null && !IsNew()) {
                    _LookUpEssais = fichesuiveuseversion.GetfichesuiveuseversionInfo(mycontext.fichesuiveuseversions.AsNoTracking().Where(x=>x.nomenclatureessaiid== Entity.nomenclatureessaiid)).ToList();
                    this.RaisePropertyChanged(x => x.LookUpEssais);
                }
            }
            catch (Exception) {


            }

        }

        public fichesuiveuseversion MyCurrentEssai {
            get => myCurrentEssai;
            set {
                if (myCurrentEssai == value) {
                    return;
                }
                myCurrentEssai = value;
                this.RaisePropertyChanged(x => x.MyCurrentEssai);

            }
        }
        /// <summary>
        /// Only saved trials can get a new sheet. The new view model receives the trial id so the
        /// sheet is linked to it. The tab name is a fixed prefix plus the current long date.
        /// </summary>
        [Command]
        public void AddEssai(object obj) {
            try {
                if (IsNew()) {
                    return;
                }
                ViewModelInitInfo view = new ViewModelInitInfo {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.ExistingOrNew,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                string searchName = "fichesuiveuseversionViewNew" + DateTime.Now.ToLongDateString();
                fichesuiveuseversionViewModel rr = fichesuiveuseversionViewModel.Create(parametre: view, docid: searchName, nomenclatureessaiid: Entity.nomenclatureessaiid);
                rr.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.fichesuiveuseversionView() {
                    DataContext = rr
                }, "Nouveau FichesuiveuseEssai", searchName));
            }
            catch (Exception) {

            }
        
        }
        /// <summary>
        /// Opens the selected sheet by primary key. The tab name is built from its id, so id 7
        /// gives "fichesuiveuseversion 7". Showdetail is used here instead of Adddetail.
        /// </summary>
        [Command]
        public void EditEssai(object obj) {
            try {
                if (MyCurrentEssai == null) {
                    return;
                }

                ViewModelInitInfo view = new ViewModelInitInfo {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.ExistingOrNew,
                    PrimaryKey = MyCurrentEssai.fichesuiveuseversionid,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };

                string searchName = string.Format("fichesuiveuseversion {0}", MyCurrentEssai.fichesuiveuseversionid);
                fichesuiveuseversionViewModel rr = fichesuiveuseversionViewModel.Create(parametre: view, docid: searchName);
                rr.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.fichesuiveuseversionView() {
                    DataContext = rr
                }, string.Format("FicheSuiveuseEssai N° {0}", MyCurrentEssai.numero), searchName));
            }
            catch (Exception) {

            }
        }
        /// <summary>
        /// Asks for confirmation, then removes the selected row through a fresh context, where
        /// Remove attaches it and marks it deleted. A failed delete shows its message, and the list
        /// is reloaded in both cases.
        /// </summary>
        [Command]
        public void DeleteEssai(object obj) {
            try {
                if (MyCurrentEssai == null) {
                    return;
                }
                if (DXMessageBox.Show("Confirmation", ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No) {
                    return;
                }
                using (departmentContext db = new departmentContext()) {
                    try {
                        db.fichesuiveuseversions.Remove(MyCurrentEssai);
                        db.SaveChanges();

                    }
                    catch (Exception err) {
                        DXMessageBox.Show(err.Message);
                    }
                }

                _LookUpEssais = fichesuiveuseversion.GetfichesuiveuseversionInfo(mycontext.fichesuiveuseversions.AsNoTracking().Where(x => x.nomenclatureessaiid == Entity.nomenclatureessaiid)).ToList();
                this.RaisePropertyChanged(x => x.LookUpEssais);
            }
            catch (Exception) {

            }
        }
     

        /// <summary>
        /// The argument string chooses what to create. "produit" opens a new product with
        /// typeproduitid 1, and "client" opens a new client. "nomenclatureessai" first closes this
        /// view and then opens a blank trial. Any other value does nothing, and errors are shown in
        /// a message box.
        /// </summary>
        public void CreateDocument(object arg) {
            try {


                
                string searchName = "produitViewNew";
                ViewModelInitInfo view = new ViewModelInitInfo {
                    UnitOfWorkPolicy = UnitOfWorkPolicy.ExistingOrNew,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
              
                switch (arg as string) {
                  
                    case "produit": {
                            ProduitViewModel rp = ProduitViewModel.Create(parametre: view, docid: searchName,typeproduitid:1);
                            rp.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.produitView() { DataContext = rp }, "Nouveau Produit", searchName));

                        }
                        break;
                
                    case "client": {
                            searchName = "clientViewNew";
                            view = new ViewModelInitInfo {
                                UnitOfWorkPolicy = UnitOfWorkPolicy.ExistingOrNew,
                                UnitOfWorkFactory = null,
                                IsSharedTreeRoot = false
                            };
                            clientViewModel rc = clientViewModel.Create(parametre: view, docid: searchName);
                            rc.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.clientView() { DataContext = rc }, "Nouveau Client", searchName));
                        }


                        break;
                 
                    case "nomenclatureessai": {
                            this.MyClose();
                            searchName = "nomenclatureessaiNew";
                            view = new ViewModelInitInfo {
                                UnitOfWorkPolicy = UnitOfWorkPolicy.ExistingOrNew,
                                UnitOfWorkFactory = null,
                                IsSharedTreeRoot = false
                            };
                            nomenclatureessaiViewModel ru = nomenclatureessaiViewModel.Create(parametre: view, docid: searchName);
                            ru.ParentViewModel = this;

                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.nomenclatureessaiView() { DataContext = ru }, "Nouveau FormuleEssai", searchName));
                        }
                        break;
                        
                }

            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        public string Filed_name { get; set; }
        public string Sort_type { get; set; }

        /// <summary>
        /// Stores the field and sort direction for printing and raises both properties.
        /// </summary>
        public void MySortingToPrint(string filted_name, string sort_type) {
            try {
                this.Filed_name = filted_name;
                this.Sort_type = sort_type;
                this.RaisePropertyChanged(x => x.Filed_name);
                this.RaisePropertyChanged(x => x.Sort_type);
            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// A null argument throws on ToString, and the message is shown. "0" prints details taken
        /// through GetfichesuivedetInfo with the "nomenclatureessai" report. "4" prints the
        /// pourcentage-sorted LookUpnomenclaturedets with "nomenclatureessai4". Other values print
        /// nothing.
        /// </summary>
        [Command]
        public void MyPrint(object obj) {
            try {

                if (Entity != null) {
                    MyMasterObjectSource CurrDs = new MyMasterObjectSource();


                    ObservableCollection<nomenclatureessai> lstmaster2 = new ObservableCollection<nomenclatureessai>();
                    switch (obj.ToString()) {
                        case "0": {
                               
                                lstmaster2.Add(Entity);
                                CurrDs.nomenclatureessais = lstmaster2;

                                CurrDs.nomenclatureessaidets = new ObservableCollection<nomenclatureessaidet>(nomenclatureessaidet.GetfichesuivedetInfo(mycontext.nomenclatureessaidets.AsNoTracking().Where(x => x.nomenclatureessaiid == Entity.nomenclatureessaiid)));
                                CurrDs.mysociete = mydbinit.mysociete;


                                mycalcul.ShowReport(CurrDs, "nomenclatureessai");
                            }
                            break;
                        case "4": {
                                lstmaster2.Add(Entity);
                                CurrDs.nomenclatureessais = lstmaster2;

                                // Reading LookUpnomenclaturedets runs its query again, so the
                                // printed lines are current.
                                CurrDs.nomenclatureessaidets = LookUpnomenclaturedets ;
                                CurrDs.mysociete = mydbinit.mysociete;


                                mycalcul.ShowReport(CurrDs, "nomenclatureessai4");
                            }
                            break;
                    }
                }
            }
            catch (Exception ex) {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
    }
}
