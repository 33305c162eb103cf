/*
 * Runs the detail screen of one fichesuiveuseversion. The screen lists the version's lines, where
 * each line is either a product component or an echantillon with a percentage, quantity, phase and
 * priority, and lets the user add, edit, delete, rescale, print and confirm them. The line
 * collection is read straight from the database on every access through a lazily created
 * departmentContext, and it is seeded from the matching nomenclatureessai lines when the version
 * has none. Selecting a grid row goes through MyCurrentItem, which copies the row into the editing
 * properties, while null returns the form to add mode. Writes use their own short-lived
 * departmentContext, and once the header's confirme flag is set, saving and lot generation are
 * refused until the confirmation is cancelled.
 */
using DevExpress.Xpf.Grid;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI.Interactivity;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Web.WebView2.Core;
using MimeKit;
using Newtonsoft.Json;
using Org.BouncyCastle.Asn1.X509;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.ScrollAxis;
using Syncfusion.XlsIO;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Diagnostics.Metrics;
using System.Drawing.Text;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Resources;
using System.Runtime.Intrinsics.Arm;
using System.Transactions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using System.Windows.Xps.Packaging;
using Galvalia.Localization;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;

namespace Galvalia.ViewModels {
    // You can extend the "fichesuiveuseversiondet" entity by adding new properties or by handling available events in the generated "fichesuiveuseversiondetViewModel" class: 
    // 
    // 1. Use the Properties region to specify how the "fichesuiveuseversiondet" DevExpress.Mvvm.POCO.EntityMessenger entity messages (https://documentation.devexpress.com/WPF/116108/Business-Model-Design-Orm/POCO-View-Models/Entity-Messages) processed by Views and ViewModels behave.
    // 2. Use the Commands region to append custom logic to Commands or create new Commands.
    // 
    // Refer to the How to: Extend an Entity with New Properties (http://documentation.devexpress.com/#WPF/DevExpressMvvmPOCOExtendEntityPOCOWithNewProperties)
    // and How to: Handle Entity Events in a Projection View Model (http://documentation.devexpress.com/#WPF/DevExpressMvvmPOCOEntityViewModelHandleEvents)
    // help topics for more information.
    public class fichesuiveuseversiondetViewModel : Galvalia.Common.SingleObjectViewModel<Galvalia.Model.fichesuiveuseversion, long, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> {
        /// <summary>
        /// Backing field of mycontext: created on first use, it serves the lookup, equivalent and
        /// line queries, and Genererlot replaces it after its SQL updates.
        /// </summary>
        private Galvalia.Model.departmentContext _context;
        private int _TabIndex;
        /// <summary>
        /// Grid handed over by the view through Getgridfichesuiveuseversiondet; it is null until
        /// that command runs and is used only for captions, the summary title and group expansion.
        /// </summary>
        Syncfusion.UI.Xaml.Grid.SfDataGrid gridfichesuiveuseversiondet;
        /// <summary>
        /// Starts true here, but the constructor sets ShowProductsPanel to false, so the panel
        /// opens hidden.
        /// </summary>
        bool _showProductsPanel = true;
        bool _detenabled = true;
        bool _ISCORRECTION;
        /// <summary>
        /// Re-entrancy guards for the quantity and percentage pair: changep is true while
        /// Mypourcentage pushes a quantity, changeq while Myqte pushes a percentage, and each
        /// setter's finally clears its own flag.
        /// </summary>
        bool changep = false;
        bool changeq = false;
        /// <summary>
        /// Stock quantity of the selected equivalent, shown beside it; 0 when no equivalent is
        /// selected.
        /// </summary>
        decimal myqteequivalent;
        decimal myqte;
        decimal myqtereel;
        bool stockclient;
        bool confirme;
        decimal mypourcentage;
        long myProductid = 0;
        long myEquivalentid = 0;
        Galvalia.Model.detfbl selecteddetfbl;
        Galvalia.Model.stock selectedequivalent2;
        Galvalia.Model.stock selectedequivalent;
        Galvalia.Model.produit selectedProduct2;
        Galvalia.Model.produit selectedProduct;

        int? myPhaseid = 0;
        /// <summary>
        /// Phase given to a blank line when the form resets; it starts at 1 and takes the phase of
        /// each saved line, so consecutive additions keep the same phase.
        /// </summary>
        int? lastphase = 1;
        /// <summary>
        /// Last condition checked by SavefichesuiveuseversiondetCanExecute; the save sets it to
        /// true both in its finally and after it.
        /// </summary>
        bool Busy = true;
        int mypriorite;
        private Galvalia.Model.phaseproduction selectedPhase;

        long myEchantillonid;
        Galvalia.Model.echantillon selectedEchantillon;
        /// <summary>
        /// Lazily creates the shared context on first read; assigning a new context, as Genererlot
        /// does, makes later queries use it.
        /// </summary>
        protected Galvalia.Model.departmentContext mycontext { get => _context ?? (_context = new Galvalia.Model.departmentContext()); set => _context = value; }
        /// <summary>
        /// ViewModelSource.Create builds a runtime subclass of this type, which is why the
        /// constructor is protected and why virtual auto-properties such as ISADD and TileEdit
        /// raise change notifications without code. Passing null uses the default unit-of-work
        /// factory.
        /// </summary>
        public static fichesuiveuseversiondetViewModel Create(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
            return ViewModelSource.Create(() => new fichesuiveuseversiondetViewModel(unitOfWorkFactory));
        }

        /// <summary>
        /// Falls back to the shared unit-of-work factory when none is given, and hands the base the
        /// fichesuiveuseversions repository selector and the numero selector.
        /// </summary>
        protected fichesuiveuseversiondetViewModel(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? Galvalia.departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fichesuiveuseversions, x => x.numero) {
            // Wires the save to SavefichesuiveuseversiondetCanExecute, which requires a product or
            // an echantillon, a positive quantity and a positive percentage.
            SavefichesuiveuseversiondetCommand = new RelayCommand(ExecuteSavefichesuiveuseversiondet, SavefichesuiveuseversiondetCanExecute);

            ShowProductsPanel = false;
            Detenabled = true;
            // Cost is visible only to users whose userdroitid is 1. ShowCout and the other
            // non-virtual properties get no automatic notification from the generated subclass,
            // hence the explicit RaisePropertyChanged calls.
            ShowCout = mydbinit.CurrentUser.userdroitid == 1;
            this.RaisePropertyChanged(vm => vm.ShowCout);
            // The cost field names are filled only when cost is shown; for other users FieldCout
            // and FieldCoutunitaire stay null.
            if (ShowCout) {
                FieldCout = "cout";
                FieldCoutunitaire = "coutunitaire";
                this.RaisePropertyChanged(vm => vm.FieldCout);
                this.RaisePropertyChanged(vm => vm.FieldCoutunitaire);
            }
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            this.RaisePropertyChanged(vm => vm.Detenabled);


        }
        public string FieldCout { get; set; }
        public string FieldCoutunitaire { get; set; }
        public bool ShowCout { get; set; }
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
        /// <summary>
        /// Plain setter with no notification; every writer in this class raises ShowProductsPanel
        /// itself after assigning.
        /// </summary>
        public bool ShowProductsPanel {
            get => _showProductsPanel;
            set {
                _showProductsPanel = value;
            }
        }
        /// <summary>
        /// Stores the value only; no change notification is raised.
        /// </summary>
        public int TabIndex {
            get => _TabIndex;
            set {
                _TabIndex = value;
            }
        }
        public bool Detenabled {
            get => _detenabled;
            set {
                _detenabled = value;
            }
        }


        public ICommand GetOrderCommand {
            get;
            private set;
        }

        [Command]
        public void Getgridfichesuiveuseversiondet(object obj) {
            try {
                if (obj != null) {
                    gridfichesuiveuseversiondet = obj as Syncfusion.UI.Xaml.Grid.SfDataGrid;
                    Selectedfichesuiveuseversiondet = new fichesuiveuseversiondet();
                    ISADD = true;
                    MyCurrentItem = null;
                    // {Key} makes each group caption show only the group key.
                    gridfichesuiveuseversiondet.GroupCaptionTextFormat = "{Key}";
                    // The first summary row's title is replaced only when cost is hidden; its
                    // {ProductCount} and {Pourcentage} placeholders are resolved against summary
                    // columns of those names defined by the view.
                    if (gridfichesuiveuseversiondet.TableSummaryRows.Count > 0 && !ShowCout) {
                        gridfichesuiveuseversiondet.TableSummaryRows[0].Title = "Nombre Lignes: {ProductCount}" +
                       "                        Pourcentage : {Pourcentage}";
                    }

                    this.gridfichesuiveuseversiondet.ExpandAllGroup();
                }

            }
            catch (Exception e) {
            }
        }

        /// <summary>
        /// In correction mode, Myqte changes stop updating the percentage, and the save turns the
        /// edited quantity into a new global quantity instead of updating the line.
        /// </summary>
        public bool ISCORRECTION {
            get => _ISCORRECTION;
            set {
                _ISCORRECTION = value;
                this.RaisePropertyChanged(vm => vm.ISCORRECTION);
            }

        }

        /// <summary>
        /// Set from Selectedequivalent whenever an equivalent is chosen or cleared.
        /// </summary>
        public decimal Myqteequivalent {
            get { return myqteequivalent; }
            set {
                if (this.myqteequivalent != value) {
                    this.myqteequivalent = value;
                    this.RaisePropertyChanged(x => x.Myqteequivalent);
                }
            }
        }
        /// <summary>
        /// Editing the quantity recomputes the percentage against the header quantity Entity.qte,
        /// unless correction mode is on or Mypourcentage is itself writing the quantity. Example:
        /// Entity.qte = 200 and Myqte set to 50 give 50 / 200 * 100 = 25. With Entity.qte at 0 or
        /// below, the percentage becomes 0.
        /// </summary>
        public decimal Myqte {
            get { return myqte; }
            set {

                try {
                    if (this.myqte != value) {
                        this.myqte = value;
                        this.RaisePropertyChanged(x => x.Myqte);
                        if (this.ISCORRECTION) return;
                        if (this.changep) return;
                        this.changeq = true;
                        if (this.Entity.qte > 0) {
                            // The backing field is written directly, so the Mypourcentage setter
                            // and its own quantity update do not run.
                            this.mypourcentage = value / Entity.qte * 100;
                        }
                        else {

                            this.mypourcentage = 0;
                        }
                        this.RaisePropertyChanged(x => x.Mypourcentage);


                    }
                }
                finally {
                    // Runs even on the early returns, so changeq never stays set after this
                    // setter.
                    this.changeq = false;
                }
            }
        }

        /// <summary>
        /// Like the similar setters below, this raises a notification even when the value is
        /// unchanged.
        /// </summary>
        public decimal Myqtereel {
            get { return myqtereel; }
            set {
                if (this.myqtereel != value) {
                    this.myqtereel = value;
                }
                this.RaisePropertyChanged(x => x.Myqtereel);
            }
        }

        public bool Stockclient {
            get { return stockclient; }
            set {
                if (this.stockclient != value) {
                    this.stockclient = value;
                }
                this.RaisePropertyChanged(x => x.Stockclient);
            }
        }
        public bool Confirme {
            get { return confirme; }
            set {
                if (this.confirme != value) {
                    this.confirme = value;
                }
                this.RaisePropertyChanged(x => x.Confirme);
            }
        }

        /// <summary>
        /// Inverse of Myqte: a new percentage sets the quantity to Entity.qte * value / 100, so 200
        /// with 10 gives 20, unless Myqte is the caller. Unlike Myqte, this also runs in correction
        /// mode.
        /// </summary>
        public decimal Mypourcentage {
            get { return mypourcentage; }
            set {
                try {

                    if (this.mypourcentage != value) {
                        this.mypourcentage = value;
                        this.RaisePropertyChanged(x => x.Mypourcentage);
                        if (this.changeq) return;
                        this.changep = true;
                        // Written to the backing field so that the Myqte setter does not compute
                        // the percentage back.
                        this.myqte = this.Entity.qte * value / 100;

                        this.RaisePropertyChanged(x => x.Myqte);
                    }
                }
                finally {
                    // This also clears the changep that MyCurrentItem sets before it zeroes the
                    // percentage.
                    this.changep = false;
                }
            }
        }
        public long MyProductid {
            get { return myProductid; }
            set {
                if (this.myProductid != value) {
                    this.myProductid = value;
                }
                this.RaisePropertyChanged(x => x.MyProductid);
            }
        }
        public long MyEquivalentid {
            get { return myEquivalentid; }
            set {
                if (this.myEquivalentid != value) {
                    this.myEquivalentid = value;
                }
                this.RaisePropertyChanged(x => x.MyEquivalentid);
            }
        }
        public Galvalia.Model.detfbl Selecteddetfbl {
            get { return selecteddetfbl; }
            set {
                if (this.selecteddetfbl != value) {
                    this.selecteddetfbl = value;
                }
                this.RaisePropertyChanged(x => x.Selecteddetfbl);
            }
        }
        /// <summary>
        /// Selection from the equivalents lookup, forwarded to Selectedequivalent, which loads its
        /// stock quantity. Clearing it clears Selectedequivalent only when that is not already
        /// null.
        /// </summary>
        public Galvalia.Model.stock Selectedequivalent2 {
            get { return selectedequivalent2; }
            set {
                if (this.selectedequivalent2 != value) {
                    this.selectedequivalent2 = value;

                }
                this.RaisePropertyChanged(x => x.Selectedequivalent2);
                if (value != null) {
                    this.Selectedequivalent = value;

                }
                else {
                    if (this.Selectedequivalent != value) {

                        this.Selectedequivalent = null;
                    }
                }

            }
        }
        /// <summary>
        /// Every assignment, even an unchanged one, refreshes Myqteequivalent from the row's
        /// qtestock, or sets it to 0 when cleared. A non-null value at save time in edit mode
        /// triggers the replace prompt.
        /// </summary>
        public Galvalia.Model.stock Selectedequivalent {
            get { return selectedequivalent; }
            set {

                if (this.selectedequivalent != value) {
                    this.selectedequivalent = value;

                }
                this.RaisePropertyChanged(x => x.Selectedequivalent);
                try {

                    if (this.selectedequivalent != null) {
                        this.Myqteequivalent = this.selectedequivalent.qtestock;
                    }
                    else {
                        this.Myqteequivalent = 0;
                    }
                }
                catch (Exception ex) {

                }


            }
        }
        /// <summary>
        /// Product chosen in the lookup; it is forwarded to SelectedProduct so that the equivalents
        /// list is rebuilt.
        /// </summary>
        public Galvalia.Model.produit SelectedProduct2 {
            get { return selectedProduct2; }
            set {
                if (this.selectedProduct2 != value) {
                    this.selectedProduct2 = value;
                }
                this.RaisePropertyChanged(x => x.SelectedProduct2);
                if (value != null) {
                    this.SelectedProduct = value;
                }
                else {
                    if (this.SelectedProduct != value) {
                        SelectedProduct = null;
                    }
                }
            }
        }
        /// <summary>
        /// Every assignment rebuilds LookUpequivalents for the product, or clears it when null. The
        /// product's pamp or ht_achat supplies the cost at save time, and its produitid is checked
        /// for duplicates in add mode.
        /// </summary>
        public Galvalia.Model.produit SelectedProduct {
            get { return selectedProduct; }
            set {
                if (this.selectedProduct != value) {
                    this.selectedProduct = value;
                }
                this.RaisePropertyChanged(x => x.SelectedProduct);
                try {

                    if (this.selectedProduct != null) {
                        this.remplirequivalent(this.selectedProduct.produitid);

                    }
                    else {
                        this.remplirequivalent(null);
                    }
                }
                catch (Exception ex) {

                }
            }
        }

        /// <summary>
        /// Phase id written on the line; it is reset to lastphase when the form returns to add
        /// mode.
        /// </summary>
        public int? MyPhaseid {
            get { return myPhaseid; }
            set {
                if (this.myPhaseid != value) {
                    this.myPhaseid = value;
                }
                this.RaisePropertyChanged(x => x.MyPhaseid);
            }
        }
        /// <summary>
        /// Line priority; 0 in add mode means the line goes after the existing ones.
        /// </summary>
        public int Mypriorite {
            get { return mypriorite; }
            set {
                if (this.mypriorite != value) {
                    this.mypriorite = value;
                }
                this.RaisePropertyChanged(x => x.Mypriorite);
            }
        }

        /// <summary>
        /// Navigation written to the line together with MyPhaseid in edit mode.
        /// </summary>
        public Galvalia.Model.phaseproduction SelectedPhase {
            get { return selectedPhase; }
            set {
                if (this.selectedPhase != value) {
                    this.selectedPhase = value;
                }
                this.RaisePropertyChanged(x => x.SelectedPhase);
            }
        }

        public long MyEchantillonid {
            get {
                return myEchantillonid;
            }
            set {
                if (this.myEchantillonid != value) {
                    this.myEchantillonid = value;
                }
                this.RaisePropertyChanged(x => x.MyEchantillonid);

            }
        }

        /// <summary>
        /// Unlike the other selections, an unchanged assignment is ignored without a notification.
        /// </summary>
        public Galvalia.Model.echantillon SelectedEchantillon {
            get {
                return selectedEchantillon;
            }
            set {
                if (this.selectedEchantillon == value)
                    return;
                this.selectedEchantillon = value;
                this.RaisePropertyChanged(x => x.SelectedEchantillon);

            }
        }
        Galvalia.Model.fichesuiveuseversiondet myCurrentItem;
        /// <summary>
        /// Grid row under edit and the switch between add and edit mode. Null resets the form to a
        /// blank add-mode line with zero percentage, the last used phase and component mode, and
        /// this reset runs even when the item was already null. A non-null row is copied into the
        /// editing properties and switches to edit mode. Failures are swallowed.
        /// </summary>
        public Galvalia.Model.fichesuiveuseversiondet MyCurrentItem {
            get { return myCurrentItem; }
            set {

                try {
                    if (value == null) {

                        this.Selectedfichesuiveuseversiondet = new fichesuiveuseversiondet();
                        this.SelectedProduct2 = null;
                        this.ISADD = true;
                        this.TileEdit = "Détails fichesuiveuseversiondet:Nouveau";
                        // Zeroing Mypourcentage also sets the quantity to 0 when the percentage
                        // was non-zero, and its finally clears the changep set here.
                        this.changep = true;
                        this.Mypourcentage = 0;
                        this.ISCORRECTION = false;
                        this.Myqtereel = 0;
                        this.Stockclient = false;
                        this.Confirme = false;
                        MyPhaseid = lastphase;
                        // The backing field is set directly, so IsEchantillon keeps its previous
                        // value on this path.
                        _IsComposant = true;
                        this.RaisePropertyChanged(x => x.IsComposant);

                    }

                    // An equal item stops here, so reselecting the current row does not reload it.
                    if (this.myCurrentItem == value)
                        return;

                    this.myCurrentItem = value;
                    this.RaisePropertyChanged(x => x.MyCurrentItem);
                    if (this.MyCurrentItem != null) {

                        this.Selectedfichesuiveuseversiondet = myCurrentItem;
                        // Loading the percentage through Mypourcentage also rewrites the displayed
                        // quantity as Entity.qte * pourcentage / 100 instead of reading the line's
                        // stored qte; for example, header 200 with 12.5 gives 25. If the
                        // percentage equals the previous one, the quantity is left as it was.
                        this.Mypourcentage = this.Selectedfichesuiveuseversiondet.pourcentage;
                        this.Myqtereel = this.Selectedfichesuiveuseversiondet.qtereel;
                        MyProductid = 0;
                        MyEchantillonid = 0;
                        this.SelectedProduct2 = null;
                        this.SelectedEchantillon = null;
                        // A line without produitid is an echantillon line: the form switches to
                        // echantillon mode and loads the sample, its id and the panel title.
                        if (!Selectedfichesuiveuseversiondet.produitid.HasValue) {
                            _IsComposant = false;
                            this.RaisePropertyChanged(x => x.IsComposant);
                            IsEchantillon = true;
                            this.RaisePropertyChanged(x => x.IsEchantillon);
                            this.SelectedEchantillon = Selectedfichesuiveuseversiondet.echantillon;
                            this.MyEchantillonid = SelectedEchantillon.echantillonid;
                            this.TileEdit = "Détails fichesuiveuseversiondet:" + this.Selectedfichesuiveuseversiondet.fichesuiveuseversiondetid.ToString() + " " + this.SelectedEchantillon.libelle;

                        }
                        else {
                            _IsComposant = true;
                            this.RaisePropertyChanged(x => x.IsComposant);
                            IsEchantillon = false;
                            this.RaisePropertyChanged(x => x.IsEchantillon);
                            // Going through SelectedProduct2 also sets SelectedProduct, which
                            // rebuilds the equivalents list before the product id is read back.
                            this.SelectedProduct2 = Selectedfichesuiveuseversiondet.produit;
                            if (this.SelectedProduct != null) {

                                MyProductid = this.SelectedProduct.produitid;
                            }
                            this.TileEdit = "Détails fichesuiveuseversiondet:" + this.Selectedfichesuiveuseversiondet.fichesuiveuseversiondetid.ToString() + " " + selectedProduct.produitlibelle;
                        }
                        this.SelectedPhase = this.Selectedfichesuiveuseversiondet.phaseproduction;
                        this.MyPhaseid = Selectedfichesuiveuseversiondet.phaseproductionid;
                        this.Mypriorite = this.Selectedfichesuiveuseversiondet.priorite;
                        this.RaisePropertyChanged(x => x.SelectedPhase);
                        // Loading a row always leaves correction mode off; it must be switched on
                        // afterwards for a correction save.
                        this.ISADD = false;
                        this.ISCORRECTION = false;

                    }
                }
                catch (Exception e) {

                }
            }
        }



        /// <summary>
        /// Raises the PropertyChanged event declared below with the given arguments; the string
        /// overload wraps a property name.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e) {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, e);
        }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }


        /// <summary>
        /// Only raises a change for LookUpfichesuiveuseversiondets; because that getter queries the
        /// database on every read, the bound grid then reloads the lines.
        /// </summary>
        private void remplir_gridfichesuiveuseversiondet() {
            try {

                this.RaisePropertyChanged(x => x.LookUpfichesuiveuseversiondets);

            }
            catch (Exception e) {
            }
        }
           /// <summary>
           /// Opens the panel on the line MyCurrentItem already loaded, leaving edit mode as it is.
           /// </summary>
           [Command]
        public void Editfichesuiveuseversiondet() {
            try {
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);

            }
            catch (Exception e) {
                MessageBox.Show(e.Message);
            }
        }
        [Command]
        public void Addfichesuiveuseversiondet(object arr) {
            try {
                MyCurrentItem = null;
                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            }
            catch (Exception e) {
                MessageBox.Show(e.Message);
            }
        }
        public IEntitiesViewModel<Galvalia.Model.phaseproduction> LookUpPhases {
            get {
                return GetLookUpEntitiesViewModel((nomenclaturedetViewModel x) => x.LookUpPhases, x => x.phaseproductions, null);
            }
        }
        /// <summary>
        /// Products shaped by produit.GetProduitInfo3 for the component picker.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.produit> LookUpproduits {
            get {
                return GetLookUpProjectionsViewModel((fichesuiveuseversiondetViewModel x) => x.LookUpproduits, x => x.produits,
                       (query) => Galvalia.Model.produit.GetProduitInfo3(query));
            }
        }
        /// <summary>
        /// Echantillons shaped by echantillon.GetProduitInfo for the sample picker.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.echantillon> LookUpechantillons {
            get {
                return GetLookUpProjectionsViewModel((nomenclatureessaidetViewModel x) => x.LookUpechantillons, x => x.echantillons, query => Galvalia.Model.echantillon.GetProduitInfo(query));
            }
        }
        /// <summary>
        /// Query rebuilt by remplirequivalent; null when the product has no equivalence group.
        /// </summary>
        private IQueryable<Galvalia.Model.stock> _LookUpequivalents;
        /// <summary>
        /// Builds the equivalents of the selected product: stock rows with positive qtestock that
        /// belong to other products, narrowed by stock.GetstockInfoequivalence to the product's
        /// equivalentid. An equivalentid of 0 or less, or a null idprod, clears the list. idprod is
        /// tested only for null; the product itself is read from SelectedProduct. The IQueryable
        /// runs against mycontext only when the lookup enumerates it.
        /// </summary>
        private void remplirequivalent(object idprod) {
            try {
                if (idprod != null) {

                    if (this.SelectedProduct.equivalentid > 0) {

                        this._LookUpequivalents = Galvalia.Model.stock.GetstockInfoequivalence(mycontext.stocks.Where(x => x.qtestock > 0 && x.produitid != this.SelectedProduct.produitid), SelectedProduct.equivalentid);
                    }
                    else {
                        this._LookUpequivalents = null;
                    }
                }
                else {
                    this._LookUpequivalents = null;
                }
                this.RaisePropertyChanged(x => x.LookUpequivalents);

            }
            catch (Exception e) {
            }
        }
        /// <summary>
        /// Setting this directly replaces the query and notifies the bound lookup.
        /// </summary>
        public IQueryable<Galvalia.Model.stock> LookUpequivalents {
            get { return this._LookUpequivalents; }
            set {
                this._LookUpequivalents = value;
                this.RaisePropertyChanged(x => x.LookUpequivalents);
            }

        }
        ObservableCollection<Galvalia.Model.fichesuiveuseversiondet> _LookUpfichesuiveuseversiondets;
        /// <summary>
        /// Every read queries the version's lines again through mycontext and returns a new
        /// collection, so each use of this property in the save and generation code is a separate
        /// database query.
        /// </summary>
        public ObservableCollection<Galvalia.Model.fichesuiveuseversiondet> LookUpfichesuiveuseversiondets {
            get {

                try {

                    var list = Galvalia.Model.fichesuiveuseversiondet.GetfichesuiveversiondetInfo(mycontext.fichesuiveuseversiondets.Where(x => x.fichesuiveuseversionid == this.Entity.fichesuiveuseversionid)).ToList();
                    // A version with no lines is seeded from its nomenclatureessai on the first
                    // read that finds it empty.
                    if (list == null || !list.Any()) {

                        var nom = mycontext.nomenclatureessais.Where(x => x.nomenclatureessaiid == this.Entity.nomenclatureessaiid).FirstOrDefault();
                        if (nom != null) {
                            var list2 = mycontext.nomenclatureessaidets.Where(x => x.nomenclatureessaiid == this.Entity.nomenclatureessaiid);
                            // rap scales nomenclature quantities to this version's quantity.
                            // Example: nomenclature qte 100 and version qte 250 give rap = 2.5, so
                            // a nomenclature line of 4 becomes 10. If either quantity is 0 or
                            // less, rap stays 0 and every seeded line gets qte 0.
                            decimal rap = 0;
                            if (nom.qte > 0 && this.Entity.qte > 0) {
                                rap = this.Entity.qte / nom.qte;
                            }
                            // Seeding uses its own context and transaction, so either all
                            // nomenclature lines are inserted or none are.
                            using (var context = new departmentContext()) {
                                try {

                                    context.Database.BeginTransaction();

                                    foreach (var nomdet in list2) {


                                        // Percentage, phase, priority and the product or
                                        // echantillon are copied unchanged; the real and stock
                                        // quantities start at 0.
                                        context.fichesuiveuseversiondets.Add(new Model.fichesuiveuseversiondet {
                                            fichesuiveuseversionid = this.Entity.fichesuiveuseversionid,
                                            produitid = nomdet.produitid,
                                            pourcentage = nomdet.pourcentage,
                                            qte = nomdet.qte * rap,
                                            qtereel = 0,
                                            qtestock = 0,
                                            phaseproductionid = nomdet.phaseproductionid,
                                            priorite = nomdet.priorite,
                                            echantillonid = nomdet.echantillonid
                                        });

                                    }
                                    context.SaveChanges();
                                    context.Database.CommitTransaction();
                                }
                                catch (Exception e) {
                                    context.Database.RollbackTransaction();
                                    MessageBox.Show(e.InnerException.Message);
                                }
                                // The lines are re-read through the seeding context after the
                                // commit or rollback, so the result reflects what was actually
                                // stored.
                                list = Galvalia.Model.fichesuiveuseversiondet.GetfichesuiveversiondetInfo(context.fichesuiveuseversiondets.Where(x => x.fichesuiveuseversionid == this.Entity.fichesuiveuseversionid)).ToList();


                            }

                        }
                        this._LookUpfichesuiveuseversiondets = new System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.fichesuiveuseversiondet>(list);
                        // If seeding produced nothing, for example because no nomenclature
                        // matched, the property returns null although the backing field holds an
                        // empty collection.
                        if (this._LookUpfichesuiveuseversiondets.FirstOrDefault() == null) {
                            return null;
                        }
                    }
                    else {
                        this._LookUpfichesuiveuseversiondets = new System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.fichesuiveuseversiondet>(list);
                    }
                }
                catch (Exception e) {
                    // A query failure also returns null; the save code tests for null before
                    // summing or counting.
                    return null;
                }
                return this._LookUpfichesuiveuseversiondets;


            }
            // Stores the collection and raises the change; the next read ignores the stored value
            // and queries again.
            set {

                try {

                    this._LookUpfichesuiveuseversiondets = value;
                    this.RaisePropertyChanged(x => x.LookUpfichesuiveuseversiondets);
                }
                catch (Exception ex) {

                }
            }
        }

        Galvalia.Model.fichesuiveuseversiondet selectedfichesuiveuseversiondet;
        /// <summary>
        /// The line being edited: a new blank object in add mode, or the grid row itself in edit
        /// mode, so the save's edits land on that row object.
        /// </summary>
        public Galvalia.Model.fichesuiveuseversiondet Selectedfichesuiveuseversiondet {
            get { return selectedfichesuiveuseversiondet; }
            set {
                if (this.selectedfichesuiveuseversiondet == value)
                    return;
                this.selectedfichesuiveuseversiondet = value;
                this.RaisePropertyChanged(x => x.Selectedfichesuiveuseversiondet);

            }
        }

        /// <summary>
        /// Title of the edit panel; it is virtual, so the generated subclass notifies its changes.
        /// </summary>
        public virtual string TileEdit { get; set; }
        public virtual string Tilefichesuiveuseversiondet { get; set; }

        public virtual bool ISADD { get; set; } //if true then add new mode else edit mode
        public virtual bool ISADD2 { get; set; }

        #region Properties
        public ICommand SavefichesuiveuseversiondetCommand { get; set; }

        #endregion
        #region Commands

        [Command]
        public void Afficherfichesuiveuseversiondet(object obj) {
            try {

                RefreshLookUpCollections(true);
            }
            catch (Exception e) {
            }
        }
        /// <summary>
        /// Non-virtual, so writers outside the IsComposant setter raise its notification
        /// themselves.
        /// </summary>
        public bool IsEchantillon { get; set; }
        bool _IsComposant { get; set; }
        /// <summary>
        /// Chooses between a product component and an echantillon line; setting it always makes
        /// IsEchantillon the opposite and notifies both.
        /// </summary>
        public bool IsComposant {
            get => _IsComposant;
            set {

                _IsComposant = value;
                this.IsEchantillon = !_IsComposant;
                this.RaisePropertyChanged(x => x.IsComposant);
                this.RaisePropertyChanged(x => x.IsEchantillon);
            }
        }
        /// <summary>
        /// Validates and writes the edited line. In add mode it inserts a new line; in edit mode it
        /// either updates the line, optionally swapping in the selected equivalent, or, in
        /// correction mode, rescales every line through Genererlot. Validation returns skip the
        /// reload that follows the try block, so the form keeps its values; a caught exception
        /// shows its message and still reaches the reload.
        /// </summary>
        private void ExecuteSavefichesuiveuseversiondet(object o) {
            try {
                if (this.Entity.confirme) {
                    DXMessageBox.Show("Fiche confirme");
                    return;
                }
                decimal ht = 0;
                // A component line's cost is its quantity times pamp, or times ht_achat when pamp
                // is 0; for example, pamp 2.5 and Myqte 40 give 100. Echantillon lines keep a cost
                // of 0.
                if (IsComposant) {

                    if (this.SelectedProduct.pamp != 0) {

                        ht = this.SelectedProduct.pamp * this.Myqte;
                    }
                    else {
                        ht = this.SelectedProduct.ht_achat * this.Myqte;

                    }
                }
                if (ISADD) {
                    if (this.LookUpfichesuiveuseversiondets != null) {
                        // Existing percentages plus the new one may not exceed 100: with 60 and 30
                        // already used, adding 15 gives 105 and is refused.
                        if (this.LookUpfichesuiveuseversiondets.Sum(x => x.pourcentage) + this.Mypourcentage > 100) {
                            DXMessageBox.Show("Pourcentage non valide");
                            return;
                        }

                    }
                    // Priority 0 means append: with 4 existing lines, the new one gets 5.
                    var sorder = this.Mypriorite;
                    if (sorder == 0) {
                        sorder = (this.LookUpfichesuiveuseversiondets?.Count() ?? 0) + 1;
                    }

                    // A product may appear only once per version; echantillon lines are not
                    // checked for duplicates.
                    if (IsComposant && this.LookUpfichesuiveuseversiondets?.Where(x => x.produitid == this.SelectedProduct.produitid).FirstOrDefault() != null) {

                        DXMessageBox.Show("Composant Existe déja");

                        return;
                    }
                    using (var context = new departmentContext()) {
                        if (IsComposant) {
                            context.fichesuiveuseversiondets.Add(new Model.fichesuiveuseversiondet {
                                fichesuiveuseversionid = this.Entity.fichesuiveuseversionid, 
                                produitid = this.SelectedProduct.produitid,
                                echantillonid = null,
                                qte = this.Myqte, 
                                pourcentage = this.Mypourcentage, 
                                cout = ht, 
                                qtereel = this.Myqtereel,
                                phaseproductionid = this.MyPhaseid,
                                priorite = sorder
                            });

                        }
                        else {
                            context.fichesuiveuseversiondets.Add(new Model.fichesuiveuseversiondet {
                                fichesuiveuseversionid = this.Entity.fichesuiveuseversionid, 
                                echantillonid = this.SelectedEchantillon.echantillonid,
                                produitid = null,
                                qte = this.Myqte, 
                                pourcentage = this.Mypourcentage, 
                                cout = ht, 
                                qtereel = this.Myqtereel, 
                                phaseproductionid = this.MyPhaseid,
                                priorite = sorder
                            });

                        }
                        context.SaveChanges();
                    }
                    // Remembered so the next blank line starts in the same phase.
                    this.lastphase = this.MyPhaseid;

                }
                else {
                    if (this.LookUpfichesuiveuseversiondets != null) {
                        // The edited line's old percentage is left out of the total: with lines at
                        // 40, 30 and 20, changing the 30 to 35 checks 60 + 35 = 95, which is
                        // accepted.
                        if (this.LookUpfichesuiveuseversiondets.Where(x => !x.fichesuiveuseversiondetid.Equals(Selectedfichesuiveuseversiondet.fichesuiveuseversiondetid)).Sum(x => x.pourcentage) + this.Mypourcentage > 100) {
                            DXMessageBox.Show("Pourcentage non valide");
                            return;
                        }

                    }
                    if (this.ISCORRECTION) {
                        // The stored percentage is the divisor below, so zero or negative values
                        // are refused.
                        if (this.Selectedfichesuiveuseversiondet.pourcentage <= decimal.Zero) {
                            DXMessageBox.Show("Pourcentage non valide");
                            return;
                        }

                        // Global quantity at which the edited quantity matches the line's stored
                        // percentage: Myqte 30 at 15 gives 30 * 100 / 15 = 200. decimal.Round
                        // without digits rounds to a whole number, with midpoints going to the
                        // even neighbour.
                        var qteglobal = decimal.Round((this.Myqte * 100 / this.Selectedfichesuiveuseversiondet.pourcentage));

                        if (DXMessageBox.Show("Vous souhaitez appliquer Correction sur qte global? qtetotal=" + qteglobal.ToString("0.000"), "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                            // Genererlot then writes 200 as the header quantity and recomputes
                            // every line from its percentage; answering No saves nothing.
                            Genererlot(null, true, qteglobal);
                        }



                    }
                    else {
                        bool ischange = false;
                        // A selected equivalent is only a proposal; the user decides whether it
                        // replaces the component.
                        if (this.Selectedequivalent != null)
                            if (DXMessageBox.Show("Vous Souhaitez Remplacer le composant par son equivalent selectionné ?", "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.Yes) {
                                ischange = true;

                            }
                        using (var context = new departmentContext()) {
                            if (IsComposant) {

                                // The id and the navigation are set together so that both point to
                                // the same product.
                                if (ischange) {
                                    this.Selectedfichesuiveuseversiondet.produitid = this.Selectedequivalent.produitid;
                                    this.Selectedfichesuiveuseversiondet.produit = this.Selectedequivalent.produit;

                                }
                                else {
                                    this.Selectedfichesuiveuseversiondet.produit = this.SelectedProduct;
                                    this.Selectedfichesuiveuseversiondet.produitid = this.SelectedProduct.produitid;
                                }

                            }
                            else
                                this.Selectedfichesuiveuseversiondet.echantillonid = this.SelectedEchantillon.echantillonid;
                            this.Selectedfichesuiveuseversiondet.qte = this.Myqte;
                            this.Selectedfichesuiveuseversiondet.qtereel = this.Myqtereel;
                            this.Selectedfichesuiveuseversiondet.pourcentage = this.Mypourcentage;
                            this.Selectedfichesuiveuseversiondet.cout = ht;
                            this.Selectedfichesuiveuseversiondet.priorite = Mypriorite;
                            this.Selectedfichesuiveuseversiondet.phaseproduction = this.SelectedPhase;
                            Selectedfichesuiveuseversiondet.phaseproductionid = this.MyPhaseid;

                            // When an equivalent replaces the component, the line also takes its
                            // stock quantity before being saved.
                            if (ischange)
                                Selectedfichesuiveuseversiondet.qtestock = this.Selectedequivalent.qtestock;
                            // The row came from another context, so it is attached to this new one
                            // and marked Modified, which makes SaveChanges update all its columns.
                            context.fichesuiveuseversiondets.Attach(Selectedfichesuiveuseversiondet);
                            context.Entry(Selectedfichesuiveuseversiondet).State = EntityState.Modified;
                            context.SaveChanges();


                        }
                        this.lastphase = this.MyPhaseid;
                    }
                }

            }
            catch (Exception e) {
                // The error is shown, but the reload below still runs.
                DXMessageBox.Show(e.Message);
            }
            finally {
                Busy = true;
            }


            // Reached after a completed save or a caught error, but not after a validation return,
            // because those returns leave the method once the finally has run.
            Busy = true;
            try {
                // After a correction, the header quantity has changed in the database, so the
                // parent list is refreshed and the entity is reloaded by key.
                if (ISCORRECTION) {
                    this.ParentViewModel = this.ParentViewModel as fichesuiveuseversionViewModel;
                    (this.ParentViewModel as fichesuiveuseversionViewModel).myrefresh();
                    base.LoadEntityByKey(this.Entity.fichesuiveuseversionid);
                }
                this.remplir_gridfichesuiveuseversiondet();
                // Back to add mode, with the product and its equivalents cleared.
                this.MyCurrentItem = null;
                SelectedProduct = null;


            }
            catch (Exception ex) {


            }
        }


        /// <summary>
        /// A component needs a product and an echantillon line needs a sample, each with quantity
        /// and percentage above 0; when neither mode is set, only Busy decides.
        /// </summary>
        private bool SavefichesuiveuseversiondetCanExecute(object o) {
            if (IsComposant && (this.SelectedProduct == null || this.Myqte <= 0 || this.Mypourcentage <= 0)) {
                return false;
            }
            else {
                if (IsEchantillon && (this.SelectedEchantillon == null || this.Myqte <= 0 || this.Mypourcentage <= 0)) {
                    return false;

                }
                else
                    if (!Busy)
                    return false;
            }
            return true;
        }

        [Command]
        public void Refreshfichesuiveuseversiondet(object arr) {
            try {
                remplir_gridfichesuiveuseversiondet();
                this.MyCurrentItem = null;
            }
            catch (Exception e) {
                MessageBox.Show(e.Message);
            }
        }
        [Command]
        public void PrintSortie(object arr) {
            try {
                Galvalia.Model.MyMasterObjectSource data = new Galvalia.Model.MyMasterObjectSource();
                data.fichesuiveuseversions = new ObservableCollection<fichesuiveuseversion> { Entity };
                data.fichesuiveuseversiondets = new ObservableCollection<Model.fichesuiveuseversiondet>(Galvalia.Model.fichesuiveuseversiondet.GetfichesuiveversiondetInfo(mycontext.fichesuiveuseversiondets.AsNoTracking().Where(x => x.fichesuiveuseversionid == this.Entity.fichesuiveuseversionid)).ToList());
                data.mysociete = mydbinit.mysociete;
                mycalcul.ShowReport(data, "sortieessai");
            }
            catch (Exception e) {
                MessageBox.Show(e.Message);
            }
        }
        [Command]
        public void Annulerconfirmation(object arr) {
            try {
                if (!Entity.confirme) {
                    return;
                }
                if (System.Windows.MessageBox.Show("Voulez vous annuler  confirmation stock?", "Confirmation", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                    return;
                using (var context = new departmentContext()) {
                    try {
                        context.Database.BeginTransaction();
                        context.Database.ExecuteSqlRaw("update  fichesuiveuseversions set confirme=false where fichesuiveuseversionid={0}", Entity.fichesuiveuseversionid);
                        context.Database.ExecuteSqlRaw("update  detlotfichesuiveuseversions set confirme=false where fichesuiveuseversionid={0}", Entity.fichesuiveuseversionid);
                        context.Database.ExecuteSqlRaw("update  fichesuiveuseversiondets set confirme=false where fichesuiveuseversionid={0}", Entity.fichesuiveuseversionid);

                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }

                    catch (Exception e) {
                            context.Database.RollbackTransaction();
                            MessageBox.Show(e.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                    }


                }
                // The in-memory flag is cleared only after the transaction has committed.
                Entity.confirme = false;
                ParentViewModel = ParentViewModel as fichesuiveuseversionViewModel;
                (this.ParentViewModel as fichesuiveuseversionViewModel).myrefresh();
                MyCurrentItem = null;

                Refreshfichesuiveuseversiondet(null);
                MessageBox.Show("Annulation Confirmation effectuée avec succés");
            }
            catch (Exception e) {

            }
        }
        [Command]
        public void Confirmerlot(object arr) {
            try {
                if (Entity.confirme) {
                    MessageBox.Show("Fiche confirme");
                    return;
                }

                if (System.Windows.MessageBox.Show("Voulez vous confirmer sortie stock?", "Confirmation", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                    return;
                using (var context = new departmentContext()) {
                    try {
                        context.Database.BeginTransaction();
                        context.Database.ExecuteSqlRaw("update  fichesuiveuseversions set confirme=true where fichesuiveuseversionid={0}", Entity.fichesuiveuseversionid);
                        context.Database.ExecuteSqlRaw("update  detlotfichesuiveuseversions set confirme=true where fichesuiveuseversionid={0}", Entity.fichesuiveuseversionid);
                        context.Database.ExecuteSqlRaw("update  fichesuiveuseversiondets set confirme=true where fichesuiveuseversionid={0}", Entity.fichesuiveuseversionid);

                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }

                    catch (Exception e) {
                            context.Database.RollbackTransaction();
                            MessageBox.Show(e.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                            return;
                    }


                }
                // The in-memory flag follows the committed database state, so the checks in the
                // save and in Genererlot see the confirmation at once.
                Entity.confirme = true;
                ParentViewModel = ParentViewModel as fichesuiveuseversionViewModel;
                (this.ParentViewModel as fichesuiveuseversionViewModel).myrefresh();
                MyCurrentItem = null;

                Refreshfichesuiveuseversiondet(null);

                DXMessageBox.Show("Confirmation effectuée avec succés");
            }
            catch (Exception e) {

            }
        }
        [Command]
        public void GenererMylot(object arr) {


            try {
                Genererlot(null, false, 0);


            }
            catch (Exception e) {
                MessageBox.Show(e.Message);
            }
        }
        bool isgenerate;
        /// <summary>
        /// Rewrites every line of the version in one transaction. With iscorrection, it first sets
        /// the header quantity to qteglobal and then gives each line qteglobal * pourcentage / 100,
        /// so 200 and 25 give 50. In both modes, each line's qtereel becomes 0 in the database and
        /// on the object. arr is not read.
        /// </summary>
        public void Genererlot(object arr, bool iscorrection, decimal qteglobal) {
            try {
                if (Entity.confirme) {
                    MessageBox.Show("Fiche confirme");
                    return;
                }
                decimal total = 0;
                using (var context = new departmentContext()) {
                    try {
                        context.Database.BeginTransaction();
                        if (iscorrection) {
                            context.Database.ExecuteSqlRaw("update fichesuiveuseversions set qte={0} where fichesuiveuseversionid={1}", qteglobal, Entity.fichesuiveuseversionid);

                        }
                        // The lines come from a new query through the lookup property; the new
                        // values are set on those objects and written with raw SQL keyed by each
                        // line's id.
                        foreach (var fichesuiveuseversiondet in this.LookUpfichesuiveuseversiondets) {



                            if (iscorrection) {
                                fichesuiveuseversiondet.qte = qteglobal * fichesuiveuseversiondet.pourcentage / 100;
                                fichesuiveuseversiondet.qtereel = decimal.Zero;
                            }
                            total = 0;
                            context.Database.ExecuteSqlRaw("update fichesuiveuseversiondets set qtereel={0},qte={1} where fichesuiveuseversiondetid={2}", total, fichesuiveuseversiondet.qte, fichesuiveuseversiondet.fichesuiveuseversiondetid);
                            fichesuiveuseversiondet.qtereel = total;

                        }
                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }
                    catch (Exception e) {

                        // Any failure undoes the header update and all line updates together.
                        context.Database.RollbackTransaction();
                        MessageBox.Show(e.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    finally {
                        isgenerate = false;
                    }
                }

                // The next line query runs on this new context instead of the one that read the
                // lines before these SQL updates.
                mycontext = new Galvalia.Model.departmentContext();



            }
            catch (Exception e) {
                MessageBox.Show(e.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally {
                isgenerate = false;
            }
        }
        [Command]
        public void Deletefichesuiveuseversiondet(object arr) {
            try {
                if (this.myCurrentItem == null)
                    return;

                if (System.Windows.MessageBox.Show(ViewResources.Confirmation_Delete_row, "Confirmation", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.No)
                    return;
                using (var context = new departmentContext()) {

                    var o = context.fichesuiveuseversiondets.Where(x => x.fichesuiveuseversiondetid == myCurrentItem.fichesuiveuseversiondetid).FirstOrDefault();

                    if (o != null) {
                        context.fichesuiveuseversiondets.Remove(o);
                        context.SaveChanges();
                    }

                }

                remplir_gridfichesuiveuseversiondet();
                MyCurrentItem = null;
            }
            catch (Exception e) {
                MessageBox.Show(e.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }



        #endregion
    }
}
