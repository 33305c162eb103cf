/*
 * Edits the per-client tariff lines of one client. Each line stores an HT price, a TTC price, a
 * discount percentage and a net TTC price for one product, plus an optional sale unit. Choosing a
 * product or a line fills three grid collections through Remplirprix: four price rows, six
 * product-info rows and the product's sale-tax rows. Editing a price row runs calcul_prix, which
 * recomputes the other rows from the product's rates, while the IsLockedPrix flag stops those
 * writes from re-entering it. ISADD, Selectedtarifclientdet and MyCurrentItem carry add or edit
 * mode, and save and delete each open a short-lived departmentContext, then reload the lookup and
 * return to add mode.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;



namespace Galvalia.ViewModels {
    /// <summary>
    /// View model whose entity is the client; every tariff line listed, checked for duplicates or
    /// inserted is tied to Entity.clientid.
    /// </summary>
    public class tarifclientdetViewModel : SingleObjectViewModel<client, long, IdepartmentContextUnitOfWork> {
        departmentContext _context;
        /// <summary>
        /// Created on first read and then kept for the view model's lifetime; it serves the loads
        /// for Products, detts and Lookupunitevente, while save and delete open their own contexts.
        /// </summary>
        protected departmentContext mycontext {
            get { return _context ?? (_context = new departmentContext()); }
        }




        /// <summary>
        /// Starts true, but the constructor sets it to false.
        /// </summary>
        bool _showProductsPanel = true;

        public virtual System.Collections.Generic.Dictionary<string, System.Collections.Generic.Dictionary<string, string>> ColumnsList { get; set; }

        /// <summary>
        /// Not virtual, so the POCO proxy raises no notification for it; each assignment in this
        /// class is followed by an explicit RaisePropertyChanged.
        /// </summary>
        public bool ShowProductsPanel {
            get {
                return _showProductsPanel;
            }
            set {
                _showProductsPanel = value;
            }
        }

        public WindowState WindowState { get; set; }

        /// <summary>
        /// Once Remplirprix has run it holds four rows with the codes ht, ttc, remise and ttcnet;
        /// they are created once and later updated in place, and calcul_prix and the save method
        /// find them by code.
        /// </summary>
        ObservableCollection<Detailitems> itemsprix = new ObservableCollection<Detailitems>();

        /// <summary>
        /// Each read builds a new ListCollectionView over the same collection, so each binding gets
        /// its own sort and current item while the row objects are shared.
        /// </summary>
        public ListCollectionView Viewprix {
            get {
                return new ListCollectionView(itemsprix);
            }
        }

        /// <summary>
        /// Tax rows of the selected product, cleared and rebuilt on each Remplirprix call.
        /// </summary>
        ObservableCollection<Detailitemsremise> itemsremise = new ObservableCollection<Detailitemsremise>();

        public ListCollectionView Viewremise {
            get {
                return new ListCollectionView(itemsremise);
            }
        }
        /// <summary>
        /// Six label and value rows describing the selected product, found by their id.
        /// </summary>
        ObservableCollection<Detailart> itemsart = new ObservableCollection<Detailart>();
        public ListCollectionView Viewart {
            get {
                return new ListCollectionView(itemsart);
            }
        }

        [Command]
        public void OpenSearchPanel() {
            ShowProductsPanel = true;
          this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }

        [Command]
        public void CloseSearchPanel() {
            ShowProductsPanel = false;
          this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }

        public bool Showunitevente { get; set; }

        /// <summary>
        /// ViewModelSource builds a generated subclass so virtual properties such as ISADD,
        /// TileEdit and Selectedtarifclientdet raise change notifications; the constructor is
        /// protected, so code outside the class hierarchy creates instances here.
        /// </summary>
        public static tarifclientdetViewModel Create(DevExpress.Mvvm.DataModel.IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, DevExpress.Mvvm.ViewModel.ViewModelInitInfo parametre = null) {
            return ViewModelSource.Create(() => new tarifclientdetViewModel(unitOfWorkFactory, parametre));
        }

        public ObservableCollection<produit> Products { get; set; }

        /// <summary>
        /// Without a factory argument the shared one from UnitOfWorkSource is used.
        /// </summary>
        protected tarifclientdetViewModel(DevExpress.Mvvm.DataModel.IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, DevExpress.Mvvm.ViewModel.ViewModelInitInfo parametre = null)
                : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.clients, x => x.nom) {
            this.OnParameterChanged(parametre);
          

            // Only products not flagged ismasque, in id order, loaded through the cached context.
            this.Products = new ObservableCollection<produit>(mycontext.produits.Where(x => x.ismasque == false).OrderBy(x => x.produitid));
            GetLookUpEditCommand = new DelegateCommand<object>(ExecuteGetLookUpEditCommand);
            // The save command is enabled only while SelectedProduct is set, as
            // SavetarifclientdetCanExecute decides.
            SavetarifclientdetCommand = new RelayCommand(ExecuteSavetarifclientdet, SavetarifclientdetCanExecute);

            // Hooked before any row exists, so each row Remplirprix adds later gets its
            // PropertyChanged handler through these collection handlers.
            itemsprix.CollectionChanged += Itemsprix_CollectionChanged;
            itemsremise.CollectionChanged += Itemsremise_CollectionChanged;
            itemsart.CollectionChanged += Itemsart_CollectionChanged;
            this.ShowProductsPanel = false;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);

            // Copies the global sale-unit flag; the same flag makes a sale unit mandatory on save
            // and adds the unit to the duplicate check.
            this.Showunitevente = mydbinit.useunitevente;
            this.RaisePropertyChanged(vm => vm.Showunitevente);
        }

        /// <summary>
        /// Keeps subscriptions in step with the product-info collection: added rows get the handler
        /// and rows removed one by one lose it.
        /// </summary>
        private void Itemsart_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            if(e.NewItems != null) {
                foreach(Detailart newItem in e.NewItems) {
                    newItem.PropertyChanged += OnItemremisePropertyChanged;
                }
            }

            if(e.OldItems != null) {
                foreach(Detailart oldItem in e.OldItems) {
                    oldItem.PropertyChanged -= OnItemremisePropertyChanged;
                }
            }




        }

        private void Itemsremise_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            if(e.NewItems != null) {
                foreach(Detailitemsremise newItem in e.NewItems) {
                    newItem.PropertyChanged += OnItemremisePropertyChanged;
                }
            }

            // OldItems is null for a Reset notification, such as Clear raises, so this loop only
            // runs for individual removals.
            if(e.OldItems != null) {
                foreach(Detailitemsremise oldItem in e.OldItems) {
                    oldItem.PropertyChanged -= OnItemremisePropertyChanged;
                }
            }
        }

        /// <summary>
        /// Routes every price row's changes to OnItemprixPropertyChanged.
        /// </summary>
        private void Itemsprix_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) {
            if(e.NewItems != null) {
                foreach(Detailitems newItem in e.NewItems) {
                    newItem.PropertyChanged += OnItemprixPropertyChanged;
                }
            }

            if(e.OldItems != null) {
                foreach(Detailitems oldItem in e.OldItems) {
                    oldItem.PropertyChanged -= OnItemprixPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Re-entrancy guard shared by both row handlers and Remplirprix: while it is true, row
        /// notifications are ignored, so values written by calcul_prix or Remplirprix do not start
        /// another recomputation.
        /// </summary>
        bool IsLockedPrix = false;
        clientViewModel ParentViewModel;
        /// <summary>
        /// Recomputes the dependent price rows after the user changes one; the row's code, not the
        /// property name, picks the branch in calcul_prix.
        /// </summary>
        private void OnItemprixPropertyChanged(object sender, PropertyChangedEventArgs e) {
            if(IsLockedPrix) {
                return;

            }
            Detailitems itemprix = sender as Detailitems;
            if(itemprix != null) {

                // Set before the call so that calcul_prix's writes to the other rows, if they
                // notify, return at the top of this handler.
                IsLockedPrix = true;
                calcul_prix(true, itemprix.code, e.PropertyName);

            }
            // Cleared after the call, and also when the sender is not a price row.
            IsLockedPrix = false;

        }

        /// <summary>
        /// Same guarded pattern for tax and product-info rows; it passes the row's code, and
        /// calcul_prix only acts on the codes ht, ttc, remise and ttcnet.
        /// </summary>
        private void OnItemremisePropertyChanged(object sender, PropertyChangedEventArgs e) {
            if(IsLockedPrix) {
                return;
            }
            var itemremise = sender as Detailitemsremise;
            if(itemremise != null) {
                IsLockedPrix = true;
                calcul_prix(true, itemremise.code, e.PropertyName);
            }
            IsLockedPrix = false;
        }

        /// <summary>
        /// Keeps the four price rows consistent after one changes: TTC = HT × (1 + (dcvente +
        /// fodecvente)/100) × (1 + tvavente/100), and net TTC is the same with HT first reduced by
        /// the discount percentage. When Entity.modepieceid is 2 these factors are skipped.
        /// Exceptions, for example from a missing row or a null SelectedProduct, are swallowed;
        /// is_modif_achat and nameproperty are not read.
        /// </summary>
        private void calcul_prix(bool is_modif_achat, string itemcode, string nameproperty) {
            decimal prixhtdecimal = 0;
            decimal montanthtdecimal = 0;
            decimal montantdecimal = 0;
            try {
                // BeginDataUpdate batches the row writes so the price grid refreshes once, and the
                // finally block ends the update begun here.
                if(gridprix != null) {
                        gridprix.BeginDataUpdate();

                }

                // HT changed. With HT 100, dcvente plus fodecvente 1 and tvavente 19, TTC = 100 ×
                // 1.01 × 1.19 = 120.19, and with a discount of 10, net TTC = 100 × 0.90 × 1.01 ×
                // 1.19 = 108.171.
                if(itemcode == "ht") {
                    montanthtdecimal = itemsprix.Where(item => item.code == "ht").FirstOrDefault().valeur;
                    decimal montantttcdecimal = montanthtdecimal;
                    prixhtdecimal = montanthtdecimal;
                    // When modepieceid is 2, TTC stays equal to HT.
                    if(Entity.modepieceid!= 2) {
                        montantttcdecimal = montanthtdecimal * (1 + (SelectedProduct.dcvente + SelectedProduct.fodecvente) / 100) * (1 + (SelectedProduct.tvavente / 100));
                    }
                    montantdecimal = montantttcdecimal;
                    itemsprix.Where(item => item.code == "ttc").FirstOrDefault().valeur = montantdecimal;
                    decimal remisedecimal = itemsprix.Where(item => item.code == "remise").FirstOrDefault().valeur;
                    prixhtdecimal = montanthtdecimal;
                    if(Entity.modepieceid != 2) {
                        // When modepieceid is 2 this step is skipped and net TTC also takes the HT
                        // value unchanged.
                        montantttcdecimal = montanthtdecimal * (1 - (remisedecimal / 100)) * (1 + (SelectedProduct.dcvente + SelectedProduct.fodecvente) / 100) * (1 + (SelectedProduct.tvavente / 100));

                    }
                    montantdecimal = montantttcdecimal;
                    itemsprix.Where(item => item.code == "ttcnet").FirstOrDefault().valeur = montantdecimal;
                } else if(itemcode == "remise") {
                    // Discount changed: HT and TTC stay as they are and only net TTC is rebuilt
                    // from HT and the new percentage.
                    montanthtdecimal = itemsprix.Where(item => item.code == "ht").FirstOrDefault().valeur;
                    var remisedecimal = itemsprix.Where(item => item.code == "remise").FirstOrDefault();
                    decimal montantttcdecimal = montanthtdecimal;
                    prixhtdecimal = montanthtdecimal;
                    decimal remiseValue = remisedecimal.valeur;
                    if(Entity.modepieceid != 2) {
                        montantttcdecimal = montanthtdecimal * (1 - (remiseValue / 100)) * (1 + (SelectedProduct.dcvente + SelectedProduct.fodecvente) / 100) * (1 + (SelectedProduct.tvavente / 100));

                    }
                    montantdecimal = montantttcdecimal;
                    itemsprix.Where(item => item.code == "ttcnet").FirstOrDefault().valeur = montantdecimal;

                } else if(itemcode == "ttc") {
                    // TTC changed: HT is found by dividing out both factors, e.g. 120.19 / 1.19 =
                    // 101, then 101 / 1.01 = 100; net TTC is then rebuilt from that HT and the
                    // unchanged discount.
                    montantdecimal = itemsprix.Where(item => item.code == "ttc").FirstOrDefault().valeur;
                    prixhtdecimal = montantdecimal;
                    if(Entity.modepieceid != 2) {
                        prixhtdecimal = prixhtdecimal / (1 + SelectedProduct.tvavente / 100);
                        prixhtdecimal = prixhtdecimal / (1 + ((SelectedProduct.dcvente + SelectedProduct.fodecvente) / 100));
                    }

                    itemsprix.Where(item => item.code == "ht").FirstOrDefault().valeur = prixhtdecimal;
                    montanthtdecimal = prixhtdecimal;
                    var remisedecimal = itemsprix.Where(item => item.code == "remise").FirstOrDefault();
                    decimal montantttcdecimal = montanthtdecimal;
                    prixhtdecimal = montanthtdecimal;
                    decimal remiseValue = remisedecimal.valeur;
                    if(Entity.modepieceid != 2) {
                        montantttcdecimal = montanthtdecimal * (1 - (remiseValue / 100)) * (1 + (SelectedProduct.dcvente + SelectedProduct.fodecvente) / 100) * (1 + (SelectedProduct.tvavente / 100));
                    }
                    montantdecimal = montantttcdecimal;
                    itemsprix.Where(item => item.code == "ttcnet").FirstOrDefault().valeur = montantdecimal;

                } else if(itemcode == "ttcnet") {
                    // Net TTC changed: here the discount is derived from the price, not the price
                    // from the discount.
                    var ttcnet = itemsprix.Where(item => item.code == "ttcnet").FirstOrDefault();
                    decimal montanttdecimalnet = ttcnet.valeur;
                    ttcnet = itemsprix.Where(item => item.code == "ttc").FirstOrDefault();
                    montantdecimal = ttcnet.valeur;
                    var remisedecimal = itemsprix.Where(item => item.code == "remise").FirstOrDefault();
                    // A net price at or above the TTC price cannot be a discount. The discount is
                    // reset to 0, TTC takes the net value and HT is recomputed from it.
                    if(montanttdecimalnet >= montantdecimal) {
                        remisedecimal.valeur = 0;
                        ttcnet.valeur = montanttdecimalnet;
                        prixhtdecimal = montanttdecimalnet;
                        if(Entity.modepieceid != 2) {
                            prixhtdecimal = prixhtdecimal / (1 + SelectedProduct.tvavente / 100);
                            prixhtdecimal = prixhtdecimal / (1 + ((SelectedProduct.dcvente + SelectedProduct.fodecvente) / 100));
                        }

                        ttcnet = itemsprix.Where(item => item.code == "ht").FirstOrDefault();
                        ttcnet.valeur = prixhtdecimal;
                        montanthtdecimal = prixhtdecimal;
                    } else {

                        // Guards the division; when TTC is 0 or less and the net value is lower,
                        // nothing changes.
                        if(montantdecimal > 0) {
                            var difference = montantdecimal - montanttdecimalnet;
                            // Under the formulas above net TTC equals TTC × (1 − remise/100), so
                            // the ratio alone gives the discount: TTC 120 and net 108 give (1 −
                            // 0.9) × 100 = 10. HT and TTC are left as they are.
                            decimal taux = (1 - (montanttdecimalnet / montantdecimal)) * 100;
                            remisedecimal.valeur = taux;
                        }
                    }

                }
            }



            catch(Exception err) {


            } finally {
                // Runs even after a swallowed exception, so the grid is not left inside a data
                // update.
                if(gridprix != null) {
                        gridprix.EndDataUpdate();

                }
            }

        }
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e) {

        }

        /// <summary>
        /// Reloads the view model's lookup collections, among them LookUptarifclientdets, so the
        /// list shows saved changes; any failure is swallowed.
        /// </summary>
        void remplir_griddet() {
            try {
                RefreshLookUpCollections(true);

            } catch(Exception err) {

            }
        }

        /// <summary>
        /// Untracked query over all tarifclientdet rows, not limited to this client.
        /// </summary>
        public IQueryable detts {
            get {
                return mycontext.tarifclientdets.AsNoTracking();
            }
        }

        /// <summary>
        /// Lines of the current client only, projected through tarifclientdet.GetProduitInfo; lines
        /// without a product are left out, and the MyCurrentItem setter reads produitid.Value,
        /// which needs a value.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.tarifclientdet> LookUptarifclientdets {
            get {
                return this.GetLookUpProjectionsViewModel(x => x.LookUptarifclientdets, x => x.tarifclientdets, query => from info in Galvalia.Model.tarifclientdet.GetProduitInfo(query)
                                                                                                                         where info.clientid == Entity.clientid & info.produitid != null
                                                                                                                         select info);
            }
        }

        /// <summary>
        /// Receives the detail grid from the view and puts the form in add mode; assigning null to
        /// MyCurrentItem also clears the product, unit and title.
        /// </summary>
        [Command]
        public void Getgriddet(object obj) {
            try {
                if(obj != null) {
                    griddet = obj as GridControl;
                    Selectedtarifclientdet = new tarifclientdet();
                    ISADD = true;
                    MyCurrentItem = null;

                }
            } catch(Exception err) {

            }

        }
        GridControl griddet;
        string mydescription;
        /// <summary>
        /// Raises a change notification on every assignment, even when the value is unchanged.
        /// </summary>
        public string Mydescription {
            get {
                return this.mydescription;
            }
            set {
                if(this.mydescription != value) {
                    this.mydescription = value;

                }
                this.RaisePropertyChanged(x => x.Mydescription);
            }
        }
        /// <summary>
        /// Set by Getgridprix; until then calcul_prix writes rows without batching grid updates.
        /// </summary>
        GridControl gridprix;

        public ICommand GetLookUpEditCommand { get; private set; }

        /// <summary>
        /// Starts a new line: clearing MyCurrentItem resets the form, then the product panel opens
        /// and the description is emptied.
        /// </summary>
        [Command]
        public void Adddetail() {
            try {
                MyCurrentItem = null;
                ShowProductsPanel = true;

               this.RaisePropertyChanged(vm => vm.ShowProductsPanel);


                Mydescription = "";
                this.RaisePropertyChanged(x => x.Mydescription);
            } catch(Exception err) {
                MessageBoxService.ShowMessage(err.Message, "", MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Only opens the product panel; the line to edit was loaded when MyCurrentItem was set.
        /// </summary>
        [Command]
        public void Editdetail() {

            try {
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);

            } catch(Exception err) {

                MessageBoxService.ShowMessage(err.Message, "", MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Deletes the current line after a yes/no confirmation, then reloads the list and returns
        /// to add mode.
        /// </summary>
        [Command]
        public void Deletedetail() {
            try {
                if(myCurrentItem == null) {
                    return;
                }
                var result = MessageBox.Show(Galvalia.Localization.ViewResources.Confirmation_Delete_row, "Confirmation", MessageBoxButton.YesNo);
                if(result == MessageBoxResult.No) {
                    return;
                }

                // A short-lived context whose local name hides the cached mycontext property; the
                // row is looked up by id, so a line that no longer exists is skipped without an
                // error.
                using(var mycontext = new departmentContext()) {
                    var mydetail = mycontext.tarifclientdets.Where(x => x.tarifclientdetid == myCurrentItem.tarifclientdetid).FirstOrDefault();
                    if(mydetail != null) {
                        mycontext.tarifclientdets.Remove(mydetail);
                        mycontext.SaveChanges();
                    }
                }
                remplir_griddet();
                MyCurrentItem = null;
            } catch(Exception err) {
                MessageBox.Show(err.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        [Command]
        public void Refreshdetail() {
            try {
                remplir_griddet();
            } catch(Exception err) {

            }
        }

        /// <summary>
        /// Fills or refreshes the three row collections for the current SelectedProduct and mode.
        /// Price rows take the product's sale prices with no discount in add mode, the stored line
        /// values in edit mode, and zero when add mode has no product. fam_taxe is not read. ISADD
        /// and Selectedtarifclientdet must be set before the product changes, because edit mode
        /// reads the line's stored values.
        /// </summary>
        public void Remplirprix(object fam_taxe) {

            try {
                // Held while rows are written so the row handlers do not run calcul_prix for each
                // value.
                IsLockedPrix = true;
                decimal montantdecimal = 0;
                // Rows are created only when the collection is empty; later calls overwrite valeur
                // in place, matched by code.
                if(itemsprix.Count == 0) {
                    if(SelectedProduct != null) {
                        montantdecimal = SelectedProduct.ht_vente;
                        if(this.ISADD) {
                            itemsprix.Add(new Detailitems { code = "ht", libelle = "Prix Unitaire HT", valeur = SelectedProduct.ht_vente });
                            itemsprix.Add(new Detailitems { code = "ttc", libelle = "Prix Unitaire TTC", valeur = SelectedProduct.ttc_vente });
                            itemsprix.Add(new Detailitems { code = "remise", libelle = "%remise", valeur = 0 });
                            itemsprix.Add(new Detailitems { code = "ttcnet", libelle = "PRix Net TTC", valeur = SelectedProduct.ttc_vente });

                        } else {
                            itemsprix.Add(new Detailitems { code = "ht", libelle = "Prix Unitaire HT", valeur = Selectedtarifclientdet.ht });
                            itemsprix.Add(new Detailitems { code = "ttc", libelle = "Prix Unitaire TTC", valeur = Selectedtarifclientdet.ttc });
                            itemsprix.Add(new Detailitems { code = "remise", libelle = "%remise", valeur = Selectedtarifclientdet.remise });
                            itemsprix.Add(new Detailitems { code = "ttcnet", libelle = "PRix Net TTC", valeur = Selectedtarifclientdet.ttcnet });

                        }
                    } else {
                        itemsprix.Add(new Detailitems { code = "ht", libelle = "Prix Unitaire HT", valeur = 0 });
                        itemsprix.Add(new Detailitems { code = "ttc", libelle = "Prix Unitaire TTC", valeur = 0 });
                        itemsprix.Add(new Detailitems { code = "remise", libelle = "%remise", valeur = 0 });
                        itemsprix.Add(new Detailitems { code = "ttcnet", libelle = "PRix Net TTC", valeur = 0 });
                    }
                } else {

                    if(ISADD) {
                        if(SelectedProduct!=null)
                        {
                            foreach (var item in this.itemsprix)
                            {
                          
                                switch (item.code)
                                {
                                    case "ht":
                                  
                                        item.valeur = SelectedProduct.ht_vente;
                                        break;
                                    case "ttc":
                                
                                        item.valeur = SelectedProduct.ttc_vente;
                                        break;
                                    case "remise":
                                
                                        item.valeur = 0;
                                        break;
                                    case "ttcnet":
                                   
                                        item.valeur = SelectedProduct.ttc_vente;
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Add mode without a product puts every price row back to 0.
                            foreach (var item in this.itemsprix)
                            {
                          
                                switch (item.code)
                                {
                                    case "ht":
                                  
                                        item.valeur = 0;
                                        break;
                                    case "ttc":
                                
                                        item.valeur = 0;
                                        break;
                                    case "remise":
                                
                                        item.valeur = 0;
                                        break;
                                    case "ttcnet":
                                   
                                        item.valeur = 0;
                                        break;
                                }
                            }                        
                        }
                       
                    } else {
                        // Edit mode takes the line's stored values even when SelectedProduct is
                        // null.
                        foreach(var item in this.itemsprix) {
                            switch(item.code) {
                                case "ht":

                                    item.valeur = Selectedtarifclientdet.ht;
                                    break;
                                case "ttc":

                                    item.valeur = Selectedtarifclientdet.ttc;
                                    break;
                                case "remise":

                                    item.valeur = Selectedtarifclientdet.remise;
                                    break;
                                case "ttcnet":

                                    item.valeur = Selectedtarifclientdet.ttcnet;
                                    break;
                            }
                        }



                    }
                }
                // Product-info rows are built once in a fixed order, and later calls replace their
                // libelle by id; prices are shown with three decimals.
                if(SelectedProduct != null) {
                    if(itemsart.Count == 0) {
                        itemsart.Add(new Detailart { id = "libelle", code = "Désignation", libelle = SelectedProduct.produitlibelle });
                        itemsart.Add(new Detailart { id = "code", code = "Code", libelle = SelectedProduct.produitcode });
                        itemsart.Add(new Detailart { id = "reference", code = "Reference", libelle = SelectedProduct.reference });
                        itemsart.Add(new Detailart { id = "unite", code = "Unite", libelle = SelectedProduct.uniteid.ToString() });
                        itemsart.Add(new Detailart { id = "ht_vente", code = "Vente HT", libelle = SelectedProduct.ht_vente.ToString("0.000") });
                        itemsart.Add(new Detailart { id = "ttc_vente", code = "Vente TTC", libelle = SelectedProduct.ttc_vente.ToString("0.000") });
                    } else {
                        itemsart.Where(item => item.id == "libelle").FirstOrDefault().libelle = SelectedProduct.produitlibelle;
                        itemsart.Where(item => item.id == "code").FirstOrDefault().libelle = SelectedProduct.produitcode;
                        itemsart.Where(item => item.id == "reference").FirstOrDefault().libelle = SelectedProduct.reference;
                        itemsart.Where(item => item.id == "unite").FirstOrDefault().libelle = SelectedProduct.uniteid.ToString();
                        itemsart.Where(item => item.id == "ht_vente").FirstOrDefault().libelle = SelectedProduct.ht_vente.ToString("0.000");
                        itemsart.Where(item => item.id == "ttc_vente").FirstOrDefault().libelle = SelectedProduct.ttc_vente.ToString("0.000");
                    }
                } else {

                    // With no product the rows are created without values, or emptied when they
                    // already exist.
                    if(itemsart.Count == 0) {
                        itemsart.Add(new Detailart { id = "libelle", code = "Désignation"});
                        itemsart.Add(new Detailart { id = "code", code = "Code" });
                        itemsart.Add(new Detailart { id = "reference", code = "Reference" });
                        itemsart.Add(new Detailart { id = "unite", code = "Unite"});
                        itemsart.Add(new Detailart { id = "ht_vente", code = "Vente HT" });
                        itemsart.Add(new Detailart { id = "ttc_vente", code = "Vente TTC" });
                    } else {
                        itemsart.Where(item => item.id == "libelle").FirstOrDefault().libelle ="";
                        itemsart.Where(item => item.id == "code").FirstOrDefault().libelle = "" ;
                        itemsart.Where(item => item.id == "reference").FirstOrDefault().libelle ="" ;
                        itemsart.Where(item => item.id == "unite").FirstOrDefault().libelle ="" ;
                        itemsart.Where(item => item.id == "ht_vente").FirstOrDefault().libelle ="";
                        itemsart.Where(item => item.id == "ttc_vente").FirstOrDefault().libelle = "";
                    }
                }
      
                // Tax rows are always rebuilt and stay empty when no product is selected.
                itemsremise.Clear();

                if(SelectedProduct == null) {
                    return;
                }

                // Distinct priority levels of the product's tax family that apply to sales; each
                // level is applied in turn below.
                var mes_taxes_vente = this.UnitOfWork.taxeconfigs.Where(item => item.isvente == true && item.taxefamilleid == SelectedProduct.taxefamilleid).OrderBy(item => item.priorite).Select(p => p.priorite).Distinct();
                var taxes = this.UnitOfWork.taxeconfigs.Where(item => item.taxefamilleid == SelectedProduct.taxefamilleid);

                decimal montanttaxedecimal = 0;
                // Running base: it starts at the HT sale price and grows by each level's total
                // rate, so a later level taxes an amount that includes earlier ones. HT 100 with a
                // 1% level then a 19% level gives rows of 1 and 19.19 and a final base of 120.19.
                decimal mtvente = SelectedProduct.ht_vente;
                decimal taux = 0;
                // When modepieceid is 2 no tax rows are listed.
                if(Entity.modepieceid != 2) {
                    foreach(var i in mes_taxes_vente) {
                        montanttaxedecimal = 0;
                        foreach(var item in taxes.Where(item => item.isvente == true && item.priorite == i)) {
                            // taux receives this tax's amount on the running base, while
                            // montanttaxedecimal adds up the rates within the current level.
                            taux = mtvente * item.taux / 100;
                            montanttaxedecimal = montanttaxedecimal + item.taux;
                            itemsremise.Add(new Detailitemsremise { code = item.taxeid.ToString(), libelle = item.taxeconfiglibelle, taux = item.taux, valeur = taux, priorite = item.priorite, isenabled = true });

                        }
                        mtvente = mtvente * (1 + montanttaxedecimal / 100);
                    }
                }
                // In add mode TTC and net TTC are recomputed from the product's HT and rates,
                // replacing the ttc_vente values written above.
                if(ISADD) {
                    calcul_prix(true, "ht", "ht");
                }
                IsLockedPrix = false;
            } catch(Exception err) {
                IsLockedPrix = false;
            }
        }

        public bool Loadeddetcommande {
            get;
            set;
        }

        /// <summary>
        /// Receives the price grid from the view, keeps it for batched updates and fills the rows.
        /// </summary>
        [Command]
        public void Getgridprix(object obj) {
            if(obj != null) {
                gridprix = obj as GridControl;
                Remplirprix(obj);

            }
        }

        [Command]
        public void Getgridremise(object obj) {

        }

        private void ExecuteGetLookUpEditCommand(object obj) {
        }
        produit selectedProduct2;
        /// <summary>
        /// Second product selector that forwards to SelectedProduct; a null value clears
        /// SelectedProduct only when one is set, so no extra refill runs when both are already
        /// empty.
        /// </summary>
        public produit SelectedProduct2 {
            get { return selectedProduct2; }
            set {
                if(selectedProduct2 != value) {
                    this.selectedProduct2 = value;
                }
                this.RaisePropertyChanged(x => x.SelectedProduct2);
                if(value != null) {
                    SelectedProduct = value;
                } else {
                    if(SelectedProduct != value) {
                        SelectedProduct = null;
                    }

                }
            }
        }
        DevExpress.Xpf.Grid.LookUp.LookUpEdit mylook;
        produit selectedProduct;
        /// <summary>
        /// Each assignment refills all three row collections through Remplirprix, even when the
        /// same product is assigned again.
        /// </summary>
        public produit SelectedProduct {
            get {
                return selectedProduct;
            }
            set {
                if(selectedProduct != value)
                    this.selectedProduct = value;
                this.RaisePropertyChanged(x => x.SelectedProduct);
                Remplirprix(null);
            }
        }

        /// <summary>
        /// Product id for binding: taken from the line in edit mode and reset to 0 in add mode.
        /// </summary>
        public long Myproduitid { get; set; }
        tarifclientdet myCurrentItem;

        public tarifclientdet MyCurrentItem {
            get { return myCurrentItem; }
            set {
                // Null resets the form to add mode every time, even when MyCurrentItem is already
                // null; ISADD is set before the products are cleared, so Remplirprix takes the add
                // branch and zeroes the price rows.
                if(value == null) {
                    Selectedtarifclientdet = new tarifclientdet();
                    ISADD = true;
                    SelectedProduct2 = null;
                    SelectedProduct = null;
                    Myuniteventeid = null;
                    Myproduitid = 0;
                    this.RaisePropertyChanged(x => x.Myproduitid);
                    TileEdit = "Ligne Tarif: Nouveau";

                }
                if(this.myCurrentItem == value) {
                    return;
                }

                myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);

                // Edit mode: the chosen line becomes Selectedtarifclientdet itself, so later edits
                // and the Attach on save act on this same object.
                if(myCurrentItem != null) {
                    Selectedtarifclientdet = myCurrentItem;
                    ISADD = false;
                    Myuniteventeid = myCurrentItem.uniteventeid;
                    this.RaisePropertyChanged(x => x.Myuniteventeid);
                    // Throws if the line has no product; LookUptarifclientdets leaves such lines
                    // out.
                    Myproduitid = myCurrentItem.produitid.Value;
                    this.RaisePropertyChanged(x => x.Myproduitid);
                    TileEdit = "Ligne Tarif : " + Selectedtarifclientdet.tarifclientdetid.ToString();

                }

            }
        }

        /// <summary>
        /// Raises this class's own PropertyChanged event; the delegate is copied to a local first
        /// so it cannot turn null between the check and the call.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e) {
            var changed = PropertyChanged;
            if(changed != null)
                changed(this, e);
        }

        protected void OnPropertyChanged(string propertyName) {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Same reset as Adddetail, without opening the product panel.
        /// </summary>
        public void Addtarifclientdet(object arr) {
            try {

                MyCurrentItem = null;

                Mydescription = "";
                this.RaisePropertyChanged(x => x.Mydescription);

            } catch(Exception err) {
                MessageBoxService.ShowMessage(err.Message, "", MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// The line being edited; in add mode a fresh empty instance that only carries the prices
        /// into the new row on save.
        /// </summary>
        public virtual tarifclientdet Selectedtarifclientdet { get; set; }

        public virtual string TileEdit { get; set; }

        /// <summary>
        /// True for a new line and false while editing one; it chooses insert or update on save and
        /// the values Remplirprix loads.
        /// </summary>
        public virtual bool ISADD { get; set; }

        RelayCommand _savetarifclientdetCommand;
        public RelayCommand SavetarifclientdetCommand {
            get { return _savetarifclientdetCommand; }
            set { _savetarifclientdetCommand = value; }
        }

        int? _Myuniteventeid;
        /// <summary>
        /// Sale unit of the line; it notifies only on a change and is required on save when sale
        /// units are in use.
        /// </summary>
        public int? Myuniteventeid {
            get { return _Myuniteventeid; }
            set {
                if(_Myuniteventeid == value) {
                    return;
                }

                _Myuniteventeid = value;
                this.RaisePropertyChanged(x => x.Myuniteventeid);
            }
        }

        ObservableCollection<unitevente> _Lookupunitevente;
        /// <summary>
        /// Loaded once, untracked, through the cached context; after a failed load the getter
        /// returns null and tries again on the next read.
        /// </summary>
        public ObservableCollection<unitevente> Lookupunitevente {
            get {
                try {
                    if(_Lookupunitevente != null) {
                        return _Lookupunitevente;
                    }
                    _Lookupunitevente = new ObservableCollection<unitevente>(mycontext.uniteventes.AsNoTracking());
                    return _Lookupunitevente;
                } catch(Exception err) {

                }
                return null;
            }
            set {
                _Lookupunitevente = value;
                this.RaisePropertyChanged(a => a.Lookupunitevente);
            }
        }
        /// <summary>
        /// Validates, copies the four price rows into Selectedtarifclientdet, inserts or updates
        /// through a new context, then reloads the list and returns to add mode; errors appear in a
        /// message box.
        /// </summary>
        private void ExecuteSavetarifclientdet(object o) {


            try {
                if(mydbinit.useunitevente) {
                    if(!Myuniteventeid.HasValue) {
                        DXMessageBox.Show("Erreur ,Unite Vente obligatoire");
                        return;
                    }
                }

                // In add mode a product may appear once per client, or once per product and unit
                // when units are in use; the check runs against the lookup's loaded entities.
                if(this.ISADD && this.SelectedProduct != null) {
                    if(mydbinit.useunitevente) {
                        if(LookUptarifclientdets.Entities.Where(x => x.produitid == SelectedProduct.produitid && x.uniteventeid == Myuniteventeid).FirstOrDefault() != null) {
                            MessageBox.Show("Article Existe déja !");
                            return;
                        }
                    } else if(LookUptarifclientdets.Entities.Where(x => x.produitid == SelectedProduct.produitid).FirstOrDefault() != null) {
                        MessageBox.Show("Article Existe déja !");
                        return;
                    }
                }

                // Without an HT row above 0 the save stops without a message.
                var variable = itemsprix.Where(item => item.code == "ht").FirstOrDefault();
                if(variable == null || variable.valeur <= 0) {
                    return;

                }
                Selectedtarifclientdet.ht = variable.valeur;
                variable = itemsprix.Where(item => item.code == "ttc").FirstOrDefault();
                Selectedtarifclientdet.ttc = variable.valeur;
                variable = itemsprix.Where(item => item.code == "remise").FirstOrDefault();
                Selectedtarifclientdet.remise = variable.valeur;
                variable = itemsprix.Where(item => item.code == "ttcnet").FirstOrDefault();
                Selectedtarifclientdet.ttcnet = variable.valeur;

                // The insert builds a new entity from the copied values instead of adding
                // Selectedtarifclientdet itself.
                if(ISADD) {
                    using(var mycontext = new departmentContext()) {
                        mycontext.tarifclientdets.Add(new tarifclientdet {

                            clientid = Entity.clientid,
                            produitid = SelectedProduct.produitid,
                            ht = Selectedtarifclientdet.ht,
                            ttc = Selectedtarifclientdet.ttc,
                            remise = Selectedtarifclientdet.remise,
                            ttcnet = Selectedtarifclientdet.ttcnet,

                            uniteventeid = Myuniteventeid

                        });
                        mycontext.SaveChanges();
                    }


                } else {
                    using(var mycontext = new departmentContext()) {


                        // Reads SelectedProduct, which the command's CanExecute requires to be
                        // set.
                        Selectedtarifclientdet.produit = SelectedProduct;
                        Selectedtarifclientdet.produitid = SelectedProduct.produitid;
                        Selectedtarifclientdet.uniteventeid = Myuniteventeid;


                        // The edited object is attached to the fresh context and marked Modified,
                        // so all its columns are written, not only the changed ones.
                        mycontext.tarifclientdets.Attach(Selectedtarifclientdet);
                        mycontext.Entry(Selectedtarifclientdet).State = EntityState.Modified;
                        mycontext.SaveChanges();

                    }


                }
                // After either path the list reloads, the form returns to add mode and the product
                // is cleared, which empties the rows.
                remplir_griddet();
                MyCurrentItem = null;
                SelectedProduct = null;
            } catch(DevExpress.Mvvm.DataModel.DbException dbErr) {
                // Data-layer errors show their HResult in the caption.
                MessageBox.Show(dbErr.Message, "Erreur: " + dbErr.HResult.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            } catch(Exception err) {
                MessageBox.Show(err.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private bool SavetarifclientdetCanExecute(object o) {
            if(SelectedProduct == null) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reloads the list and returns to add mode, showing any error in a message box.
        /// </summary>
        public void Refreshtarifclientdet(object arr) {
            try {

                remplir_griddet();
                MyCurrentItem = null;

            } catch(Exception err) {
                MessageBox.Show(err.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }

        public IEntitiesViewModel<Galvalia.Model.taxefamille> Taxesfamilles {
            get {
                return this.GetLookUpEntitiesViewModel(x => x.Taxesfamilles, x => x.taxefamilles);
            }
        }

        /// <summary>
        /// The product lookup offers only products flagged isvente.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.produit> LookUpproduits {
            get {
                return
GetLookUpEntitiesViewModel(x => x.LookUpproduits, x => x.produits, query => from item in Galvalia.Model.produit.GetProduitInfo(query.Where(x => x.isvente == true), false, 0) select item);


            }
        }

        /// <summary>
        /// Same client filter as LookUptarifclientdets, written as a standalone query.
        /// </summary>
        IQueryable<Galvalia.Model.tarifclientdet> tarifsduclient(DevExpress.Mvvm.DataModel.IRepositoryQuery<Galvalia.Model.tarifclientdet> query) {
            return from info in Galvalia.Model.tarifclientdet.GetProduitInfo(query)
                   where info.clientid == Entity.clientid & info.produitid != null
                   select info;
        }
    }
}
