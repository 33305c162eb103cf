/*
 * Manages the payments recorded against one supplier document, the fbl entity loaded by the base
 * view model: it lists them, adds or edits one, deletes one and prints a receipt or a
 * traite/cheque. The grid reads freglements whose typeid is 2 and whose documentid equals
 * Entity.fblid. Picking a row through MyCurrentItem copies its mode, status, agency and amount
 * into Mymodeid, Mystatusid, Myagencebid and Montantnet, while setting MyCurrentItem to null
 * switches to entry of a new payment with ISADD true. Saving reads those editable properties,
 * checks the running total against Entity.totalttc and writes through a fresh departmentContext,
 * then refreshes the grid, the parent fblViewModel and the entity. Several setters branch on
 * ISADD, so it has to be set before the mode, agency or status is changed.
 */
using System;
using System.Collections.Generic;
using Galvalia.ViewModels;
using Galvalia.Model;
using Galvalia.Common;
using FastReport;
using FastReport.Export;


using System.Data;
using System.Linq;
using System.IO;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;


using System.Windows;
using System.Windows.Input;

using Syncfusion.UI.Xaml.Grid;

using System.Windows.Forms;

using System.Data.Common;


using Galvalia.departmentContextDataModel;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;


using Microsoft.EntityFrameworkCore;
using System.ComponentModel;
using EntityState = Microsoft.EntityFrameworkCore.EntityState;


namespace Galvalia.ViewModels
{
    public class reglementfbldetViewModel : SingleObjectViewModel<fbl, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Read-only queries for the grid, lookups and printing use this context; saves and deletes
        /// open their own short-lived departmentContext instead.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Creates the context on first read and reuses it afterwards, so queries made through it
        /// share one context for the life of the view model unless the setter replaces it.
        /// </summary>
        protected departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; } }
        /// <summary>
        /// These three flags are plain fields; callers must raise PropertyChanged themselves, as
        /// the Selectedmode setter and the panel commands do.
        /// </summary>
        private bool _showProductsPanel = true;
        /// <summary>
        /// Set false by the Selectedmode setter when the chequebook picker replaces the free cheque
        /// fields, and true for modes above 1 outside that case.
        /// </summary>
        private bool _showinfocheque = true;
        /// <summary>
        /// True only while the chequebook feature is on and the payment mode id is 2; Save uses it
        /// to decide whether the picked cheque's id and number are stored.
        /// </summary>
        private bool _showcheque = true;
        public bool ShowProductsPanel {
            get { return _showProductsPanel; }
            set { _showProductsPanel = value; } 
        }
       
        public bool Showinfocheque { get { return _showinfocheque; } set { _showinfocheque = value; } }

        public bool Showcheque { get { return _showcheque; } set { _showcheque = value; } }

        private int _TabIndex;
        public int TabIndex { get { return _TabIndex; } set { _TabIndex = value; } }
        private SfDataGrid  gridreglementdet;

        /// <summary>
        /// Goes through ViewModelSource so the DevExpress POCO runtime can add its generated
        /// members, such as commands for the [Command] methods.
        /// </summary>
        public static reglementfbldetViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new reglementfbldetViewModel(unitOfWorkFactory));
        }
        /// <summary>
        /// With no factory passed, the shared UnitOfWorkSource factory is used; the two lambdas
        /// hand the base class the fbls set and the fblnumero selector.
        /// </summary>
        protected reglementfbldetViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fbls, x => x.fblnumero)
        {
            // The CanExecute delegate turns the save command off while a save is running or while
            // no positive amount is entered.
            SavereglementdetCommand = new RelayCommand(ExecuteSavereglementdet, SavereglementdetCanExecute);
            // The side panel starts closed and detail editing starts enabled; the explicit
            // notifications make bindings that were already attached pick up both values.
            ShowProductsPanel = false;
            Detenabled = true;
            RaisePropertyChanged(vm => vm.ShowProductsPanel);
            RaisePropertyChanged(vm => vm.Detenabled);
        }
        [Command]
        public void OpenSearchPanel()
        {
            // The property has no change notification of its own, so every command that toggles
            // the panel raises it by hand.
            ShowProductsPanel = true;
            RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }
        [Command]
        public void CloseSearchPanel()
        {
            ShowProductsPanel = false;
            RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }

        private bool _detenabled = true;
        /// <summary>
        /// Plain field with no notification; the constructor raises its change once.
        /// </summary>
        public bool Detenabled { get { return _detenabled; } set { _detenabled = value; } }
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            return;

        }
        [Command]
        public void Printrecu(object obj)
        {
            try
            {

                // No receipt is printed while the view model reports a new entity.
                if (IsNew()) return;
                // Reloads by freglementid without tracking, so the printed amounts come from the
                // database and not from unsaved edits on screen.
                var retenues = freglement.GetfichesuivedetInfo(mycontext.freglements
                        .AsNoTracking().Where(x => x.freglementid == Selectedreglementdet.freglementid));
                // FirstOrDefault throws when no row matches; the catch below turns that into a
                // message box.
                string ss = ConvertisseurNombreEnLettre.NumberConverted(System.Math.Round(retenues.FirstOrDefault().montantnet, 3));
                Report dd = new Report();
                MyMasterObjectSource dt = new MyMasterObjectSource();


                ObservableCollection<freglement> dts = new ObservableCollection<freglement>();
                dts.Add(retenues.FirstOrDefault());

                dt.freglements = dts;
                dt.paramstring = ss;

                mycalcul.ShowReport(dt, "recufreglement");


            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);

            }
        }

        [Command]
        public void Printretenue(object obj)
        {
            try
            {
                // Nothing is printed while a new payment is being entered, when no payment is
                // selected or when no mode is chosen.
                if (ISADD) return;


                if (Selectedreglementdet is null) return;
                if (this.Selectedmode is null) return;

                var idmode = this.Selectedmode.modereglementid;
                // obj must be non-null; a null parameter throws here and ends in the message box
                // of the catch block.
                switch (obj.ToString())
                {

                    case "fretenue":




                        mycalcul.PrintMyFretenue(Selectedreglementdet);
                        break;


                    case "TraiteCheque":
                        // GetInfoRetenue2 gathers the print data for the selected payment; only
                        // its first item is used for the amounts below.
                        var dd1 = freglement.GetInfoRetenue2(Selectedreglementdet);

                        Report dd = new Report();



                        // Rounding to 3 decimals before converting keeps the words consistent with
                        // the three decimal places of the numeric form below.
                        string ss = ConvertisseurNombreEnLettre.NumberConverted(System.Math.Round(dd1.FirstOrDefault().montantnet, 3));

                        // The custom format keeps exactly three decimals and the # characters on
                        // both ends frame the figure on the printed document.
                        string ss1 = "#" + (System.Convert.ToDecimal(dd1.FirstOrDefault().montantnet)).ToString("# ### ###.000") + "#";

                        // This changes the shared mydbinit.mysociete object in place. Its
                        // description, activite and adresse are put back after printing.
                        mycalcul.imprimeravecsociete(societe =>
                        {
                        // The amount in words and the framed figure travel to the report in the
                        // society's description and activite fields.
                        societe.description = ss;
                        societe.activite = ss1;



                        // When a second address is set it is printed in place of the main one.
                        if (!string.IsNullOrEmpty(mydbinit.mysociete.adresse2)) societe.adresse = mydbinit.mysociete.adresse2;
                        // Mode 2 loads a report layout file from the application folder and shows
                        // it with the payment data and a one-item society list; any other mode
                        // uses the traite report through ShowReport.
                        if (idmode == 2)
                        {


                            ObservableCollection<Galvalia.Model.societe> sc = new ObservableCollection<Galvalia.Model.societe>();
                            sc.Add(societe);


                            // The names given to RegisterData are the data source names the layout
                            // file refers to.
                            dd.RegisterData(dd1, "fchequeUBCI");
                            dd.RegisterData(sc, "societe");

                            // The path is built from the application base directory, so the layout
                            // files must sit next to the executable.
                            var filepath = System.AppDomain.CurrentDomain.BaseDirectory + "\\Traite.frx";
                            if (Selectedmode.modereglementid == 3) filepath = System.AppDomain.CurrentDomain.BaseDirectory + "\\Traite.frx";
                            else if (selectedmode.modereglementid == 2) filepath = System.AppDomain.CurrentDomain.BaseDirectory + "\\UBCI.frx";
                            else return;
                            dd.Load(filepath);
                            dd.Show();
                        }
                        else
                        {
                            // Outside mode 2 the payment and the modified society go into the same
                            // MyMasterObjectSource container the receipt uses, and the traite
                            // report is shown.
                            MyMasterObjectSource dt = new MyMasterObjectSource();


                            ObservableCollection<freglement> dts = new ObservableCollection<freglement>();
                            dts.Add(dd1.FirstOrDefault());

                            dt.freglements = dts;
                            dt.mysociete = societe;
                            mycalcul.ShowReport(dt, "traite");
                        }
                        });
                        break;
                }
            }
            catch (System.Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }

        }

        [Command]
        public void Getgridreglementdet(object obj)
        {
            try
            {
                if (obj != null)
                {
                    gridreglementdet = obj as SfDataGrid;
                    remplir_gridreglementdet();
                    // Starts with an empty payment and ISADD true, and clearing MyCurrentItem then
                    // runs the new-entry reset in its setter.
                    Selectedreglementdet = new Galvalia.Model.freglement();

                    ISADD = true;
                    RaisePropertyChanged(vm => vm.ISADD);
                    MyCurrentItem = null;
                }


            }
            catch (Exception dd)
            {

            }
        }
        /// <summary>
        /// Starts from the application-wide chequebook setting in mydbinit.
        /// </summary>
        private bool _ischequier = mydbinit.ISchequier;
        public bool ISchequier
        {

            get { return _ischequier; }
            set
            {
                _ischequier = value;
                RaisePropertyChanged(vm => vm.ISchequier);
            }





        }

        ObservableCollection<cheque> _detcheques = new ObservableCollection<cheque>();
        /// <summary>
        /// Holds the cheques the user can pick; remplir_cheque replaces the whole collection and
        /// raises this property, so bindings must follow the property rather than one collection
        /// instance.
        /// </summary>
        public ObservableCollection<cheque> Detcheques
        {

            get
            {
                try
                {
                    return _detcheques;
                }
                catch (Exception ex)
                {
                }

                return null;
            }
            set
            {
                _detcheques = value;
                RaisePropertyChanged((reglementfbldetViewModel x) => x.Detcheques);
            }
        }


        /// <summary>
        /// Id of the cheque linked to the selected payment; it is filled when an existing payment
        /// with a cheque is shown and reset to 0 for a new entry.
        /// </summary>
        int _Mychequeid;

        public int Mychequeid
        {
            get
            {
                return _Mychequeid;
            }
            set
            {

                _Mychequeid = value;
                RaisePropertyChanged((reglementfbldetViewModel x) => x.Mychequeid);
            }
        }
        private cheque _Selectedcheque;
        public cheque Selectedcheque
        {
            get
            {
                return this._Selectedcheque;
            }
            set
            {

                _Selectedcheque = value;
                RaisePropertyChanged((reglementfbldetViewModel x) => x.Selectedcheque);
            }
        }




        /// <summary>
        /// Fills the cheque list only when the chequebook feature is on. For an existing payment it
        /// loads the cheque matching the passed id and selects it; for a new payment in mode 2 with
        /// an agency chosen it loads that agency's cheques with status 4, ordered by number.
        /// </summary>
        private void remplir_cheque(object obj)
        {
            try
            {
                // The old list is cleared first, so when no branch applies the picker ends up
                // empty.
                this._detcheques.Clear();
                if (ISchequier)
                {
                    if (!ISADD && obj != null)
                    {
                        // The lookup key is the GetHashCode value of the object passed in,
                        // compared with chequeid.
                        _detcheques = new ObservableCollection<cheque>(cheque.GetInfo(mycontext.cheques
                                                                                      .AsNoTracking()
                                                                                      .Where(x => x.chequeid == obj.GetHashCode()).OrderBy(x => x.numero)));



                        // Showing an existing payment selects its cheque automatically.
                        this.Selectedcheque = this._detcheques.FirstOrDefault();
                        RaisePropertyChanged((reglementfbldetViewModel x) => x.Selectedcheque);


                    }
                    else if (ISADD && this.Selectedagence != null && this.Selectedmode != null)
                    {

                        if (this.Selectedmode.modereglementid == 2)
                        {
                            // Only cheques of the selected agency with statuschequeid 4 are
                            // offered for a new payment.
                            _detcheques = new ObservableCollection<cheque>(cheque.GetInfo(mycontext.cheques
                                                                                          .AsNoTracking()
                                                                                          .Where(x => x.agencebid == this.Selectedagence.agencebid && x.statuschequeid == 4).OrderBy(x => x.numero)));

                        }




                    }

                }
                // Raised in every case, since the field may now point at a new collection.
                RaisePropertyChanged((reglementfbldetViewModel x) => x.Detcheques);



            }

            catch (Exception ex)
            {

            }
        }



        private int mymodeid;
        private int myagencebid;
        private int mystatusid;
        private Galvalia.Model.modereglement selectedmode;
        private Galvalia.Model.statusreglement selectedstatus;
        private Galvalia.Model.agenceb selectedagence;
        /// <summary>
        /// Setting the payment mode while entering a new payment also picks its default status:
        /// mode 1 gives status 2 and any other mode gives status 1. For example, choosing mode 2
        /// sets Mystatusid to 1.
        /// </summary>
        public int Mymodeid
        {
            get { return this.mymodeid; }
            set
            {
                // Assigning the same mode again does nothing, so the default status is not
                // reapplied and a status the user changed by hand is kept.
                if (this.mymodeid == value)
                    return;
                mymodeid = value;
                RaisePropertyChanged(x => x.Mymodeid);
                if (ISADD)
                {
                    if (Mymodeid == 1)

                    {
                        this.Mystatusid = 2;
                        RaisePropertyChanged(x => x.Mystatusid);
                    }
                    else
                    {
                        this.Mystatusid = 1;
                        RaisePropertyChanged(x => x.Mystatusid);
                    }
                }
            }
        }
        public int Myagencebid
        {
            get { return this.myagencebid; }
            set
            {
                if (this.myagencebid == value)
                    return;
                myagencebid = value;
                RaisePropertyChanged(x => x.Myagencebid);

            }
        }
        public int Mystatusid
        {
            get { return this.mystatusid; }
            set
            {
                if (this.mystatusid == value)
                    return;
                mystatusid = value;
                RaisePropertyChanged(x => x.Mystatusid);

            }
        }
        /// <summary>
        /// The mode decides which cheque fields appear. With the chequebook feature on and mode 2,
        /// the cheque picker shows, the free cheque fields hide and, for a new payment, the
        /// agency's cheques are loaded; otherwise the picker hides and the free fields show for any
        /// mode id above 1.
        /// </summary>
        public Galvalia.Model.modereglement Selectedmode
        {
            get
            {
                return this.selectedmode;
            }
            set
            {
                if (this.selectedmode == value)
                    return;
                this.selectedmode = value;
                RaisePropertyChanged(x => x.Selectedmode);
                // When the mode is cleared to null both flags keep their last values, but their
                // notifications below are still raised.
                if (value != null)
                    if (ISchequier && value.modereglementid == 2)
                    {
                        _showcheque = true;
                        _showinfocheque = false;
                        if (ISADD)
                            remplir_cheque(null);

                    }
                    else
                    {
                        _showcheque = false;
                        _showinfocheque = value.modereglementid > 1 ? true : false;
                    }
                RaisePropertyChanged(x => x.Showcheque);
                RaisePropertyChanged(x => x.Showinfocheque);



            }
        }


        public Galvalia.Model.statusreglement Selectedstatus
        {
            get
            {
                return this.selectedstatus;
            }
            set
            {
                if (this.selectedstatus == value)
                    return;
                this.selectedstatus = value;
                RaisePropertyChanged(x => x.Selectedstatus);
            }
        }
        /// <summary>
        /// Notifies and, while a new payment is being entered, reloads the offered cheques even if
        /// the same agency is assigned again.
        /// </summary>
        public Galvalia.Model.agenceb Selectedagence
        {
            get
            {
                return this.selectedagence;
            }
            set
            {
                if (this.selectedagence != value)
                    this.selectedagence = value;
                RaisePropertyChanged(x => x.Selectedagence);
                if (this.ISADD) remplir_cheque(null);

            }
        }
        private freglement myCurrentItem;
        /// <summary>
        /// Null switches the form to entry of a new payment; any other payment loads that payment
        /// for editing.
        /// </summary>
        public freglement MyCurrentItem
        {
            get { return this.myCurrentItem; }
            // A null value resets the form before the equality check, so clearing an already empty
            // selection still resets the fields and reloads the document.
            set
            {
                if (value == null)
                {
                   

                    Selectedreglementdet = new Galvalia.Model.freglement();
                   
                    ISADD = true;
                   
                    RaisePropertyChanged(x => x.ISADD);
                   
                    TileEdit = "Saisie Reglement:Nouveau";

                    // Reloads the document so its netapayer is current; that amount becomes the
                    // suggested payment, with a negative value raised to 0. For example, a
                    // netapayer of -15 gives 0.
                    this.LoadEntityByKey(Entity.fblid);
                    Montantnet=Entity.netapayer;
                    if (Montantnet<0)
                    {
                        Montantnet = 0;
                    }
                    Mychequeid = 0;
                    this.Selectedcheque = null;
                    RaisePropertyChanged(x => x.Mychequeid);
                    RaisePropertyChanged(x => x.Selectedcheque);
                    // The mode, status and agency are copied from the blank payment, so they hold
                    // that new object's default values.
                    this.Mystatusid = Selectedreglementdet.statusreglementid;
                    RaisePropertyChanged(x => x.Mystatusid);
                    // ISADD is already true here, so the Mymodeid setter may replace the status
                    // just copied with the default for that mode.
                    this.Mymodeid = Selectedreglementdet.modereglementid;
                    this.Myagencebid = Selectedreglementdet.agencebid;
                    RaisePropertyChanged(x => x.Mymodeid);
                    RaisePropertyChanged(x => x.Myagencebid);
                   
                }
                // Reached after a reset as well; when the stored item already equals the new value
                // nothing more happens.
                if (this.myCurrentItem == value)
                    return;
                this.myCurrentItem = value;
                RaisePropertyChanged(x => x.MyCurrentItem);

                if (MyCurrentItem != null)
                {
                    // ISADD is cleared before the mode is copied, so the Mymodeid setter keeps the
                    // saved status instead of applying a default.
                    ISADD = false;
                    Selectedreglementdet = myCurrentItem;

                    Montantnet = Selectedreglementdet.montantnet;
                    RaisePropertyChanged(x => x.ISADD);
                   
                    this.Mymodeid = Selectedreglementdet.modereglementid;
                    this.Mystatusid = Selectedreglementdet.statusreglementid;
                    this.Myagencebid = Selectedreglementdet.agencebid;
                    RaisePropertyChanged(x => x.Mymodeid);
                    RaisePropertyChanged(x => x.Mystatusid);
                    RaisePropertyChanged(x => x.Myagencebid);
                    TileEdit = "Détails reglement:" + Selectedreglementdet.freglementid;
                    // Only a payment linked to a cheque fills the cheque list; its id is cast to
                    // int for Mychequeid.
                    if (Selectedreglementdet.fchequeid != null)
                    {
                        this.remplir_cheque(Selectedreglementdet.fchequeid);
                        this.Mychequeid = (int)Selectedreglementdet.fchequeid;
                        RaisePropertyChanged(vm => vm.Mychequeid);

                    }
                }
            }
        }


        #region INotifyPropertyChange Members

        /// <summary>
        /// The handler is copied to a local before the null test, so a subscriber leaving between
        /// the test and the call cannot cause a null call.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {

                handler(this, e);
            }
        }

        /// <summary>
        /// Wraps the property name in event arguments and raises the PropertyChanged event declared
        /// below.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
        #endregion



        /// <summary>
        /// Reloads the payments of type 2 for the current document, raises the list property and
        /// resets the form to a new entry; errors are swallowed and leave the old list in place.
        /// </summary>
        private void remplir_gridreglementdet()
        {
            try
            {



                // This query uses the tracked shared context, unlike the no-tracking queries used
                // for printing and cheques.
                this._LookUpreglementdets = freglement.GetfichesuivedetInfo(mycontext
                      .freglements
                     .Where(x=>x.typeid==2&& x.documentid==Entity.fblid)).ToList();

                RaisePropertyChanged((x => x.LookUpreglementdets));
                // The bound getter queries again when the notification is handled, so the list
                // field is rebuilt at that point.
                MyCurrentItem = null;
            }
            catch (Exception dd)
            {

            }
        }
        [Command]
        public void Editreglementdet()
        {
            try
            {
                ShowProductsPanel = true;
                RaisePropertyChanged(vm => vm.ShowProductsPanel);

            }
            catch (Exception ex)
            {
                this.MessageBoxService.ShowMessage(ex.Message, "", MessageButton.OK, MessageIcon.Error);
            }
        }
        [Command]
        public void Addreglementdet(object arr)
        {
            try
            {

                MyCurrentItem = null;
                ShowProductsPanel = true;



                RaisePropertyChanged(vm => vm.ShowProductsPanel);



            }
            catch (Exception ex)
            {
                this.MessageBoxService.ShowMessage(ex.Message, "", MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Amount being entered or edited; it is saved into both montant and montantnet, and a
        /// value of 0 or less keeps the save command disabled.
        /// </summary>
        private decimal montantnet = 0;
        public decimal Montantnet
        {
            get { return montantnet; }
            set

            {
                if (montantnet != value)
                {
                    montantnet = value;
                    RaisePropertyChanged(x => x.Montantnet);
                }


            }
        }

        List<freglement> _LookUpreglementdets;
       

        /// <summary>
        /// Every read queries the database again for the current document's payments, so the totals
        /// that Save checks reflect saved rows and not only what the grid shows. When the query
        /// fails, the last list read is returned.
        /// </summary>
        public List<freglement> LookUpreglementdets
        {
            get
            {
                try
                {
                    _LookUpreglementdets = freglement.GetfichesuivedetInfo(mycontext
                        .freglements
                       .Where(x => x.typeid == 2 && x.documentid == Entity.fblid)).ToList();

                    return _LookUpreglementdets;
                }
                catch (Exception ex)
                {
                }

                return this._LookUpreglementdets;
            }
            // Assigning a list only lasts until the next read, because the getter replaces the
            // field.
            set
            {

                this._LookUpreglementdets = value;
                RaisePropertyChanged((x => x.LookUpreglementdets));
            }
        }



        private freglement selectedreglementdet;
        /// <summary>
        /// The payment shown in the form: a blank object during new entry, or the selected row when
        /// editing. Save sends the edited row back to the database as this same object.
        /// </summary>
        public freglement Selectedreglementdet
        {
            get
            {
                return this.selectedreglementdet;
            }
            set
            {
                if (this.selectedreglementdet == value)
                    return;
                this.selectedreglementdet = value;
                RaisePropertyChanged(x => x.Selectedreglementdet);
            }
        }



        public virtual string TileEdit { get; set; }
        public virtual string Tilereglementdet { get; set; } 

        /// <summary>
        /// Plain auto-property with no notification; code that changes it raises ISADD itself. The
        /// mode, agency and MyCurrentItem setters all branch on it.
        /// </summary>
        public bool ISADD { get; set; }
        public virtual bool ISADD2 { get; set; }
        fblViewModel ParentViewModel;


        public ICommand SavereglementdetCommand { get; set; }
        [Command]
        public void Afficherreglementdet(object obj)
        {
            try
            {
                RefreshLookUpCollections(true);
            }
            catch (Exception dd)
            {

            }
        }
        /// <summary>
        /// False while a save is running; SavereglementdetCanExecute reads it to keep the command
        /// disabled and stop a second save from starting.
        /// </summary>
        bool Busy = true;
        /// <summary>
        /// Validates and writes the current form on a worker thread, then refreshes the grid, the
        /// parent view model and the document on the calling thread when the write worked.
        /// </summary>
        private async void ExecuteSavereglementdet(object o)
        {
            bool isexec = false;
            Busy = false;
            // The whole save body runs on a worker thread, so it reads the view-model state as it
            // stands when the task starts and shows its DevExpress message boxes through the UI dispatcher.
            await Task.Run(() =>
            {
                // The worker pauses briefly before validating.
                Thread.Sleep(100);
            try
            {
               
                // Editing an existing payment is refused for users who have the notupdatereglement
                // right set; adding is still allowed.
                if (!ISADD && mydbinit.CurrentUserdroit.notupdatereglement)
                {
                    Util.ShowOnUi("Modification non autorisé");
                    return;
                }
                // A mode 2 payment needs either a typed cheque number or a cheque picked from the
                // chequebook.
                if (this.Selectedmode != null && this.Selectedmode.modereglementid == 2 && string.IsNullOrEmpty(Selectedreglementdet.numero) &&this.Selectedcheque==null)
                {
                    Util.ShowOnUi("Numero chèque non valide");
                    return;

                }
                if (ISADD)
                {

                    if (LookUpreglementdets != null)
                    {
                        // A new payment may not push the total past the document's TTC. For
                        // example, with totalttc 1000 and saved payments of 600, an amount of 500
                        // gives 1100 and is refused, while 400 gives exactly 1000 and is accepted.
                        if ((this.LookUpreglementdets.Sum(x => x.montant) + Montantnet) > Entity.totalttc)
                        {
                            Util.ShowOnUi("Montant non valide");
                            return;
                        }
                    }




                    string Numero = Selectedreglementdet.numero;
                    int? idcheque=null;
                    // When the chequebook picker is in use, the picked cheque's id and number
                    // replace the typed number.
                    if (ISchequier && Selectedcheque!=null && Showcheque)
                    {
                        idcheque = Selectedcheque.chequeid;
                        Numero = Selectedcheque.numero;
                    }
                    using (departmentContext mycontex = new departmentContext())
                    {
                        // The new row is tied to the document by documentid and typeid 2, the same
                        // filter the grid uses, so it appears there after the refresh.
                        mycontex.freglements.Add(new freglement
                        {

                            fournisseurid=Entity.fournisseurid,
                            siteid=mydbinit.mysite.siteid,
                            date = Selectedreglementdet.date,
                            echeance = Selectedreglementdet.echeance,
                            montant = Montantnet,
                            modereglementid = Mymodeid,
                            statusreglementid = Mystatusid,
                            numero = Numero,
                            fchequeid = idcheque,
                            raisonreglement=Selectedreglementdet.raisonreglement,
                            agencereglement=Selectedreglementdet.agencereglement,
                            telreglement=Selectedreglementdet.telreglement,
                            observation=Selectedreglementdet.observation,
                              description=Selectedreglementdet.description,
                              documentid=Entity.fblid,
                              typeid=2,  montantnet=Montantnet,
                              agencebid=Myagencebid
                            
                        }
                        );
                        mycontex.SaveChanges();
                    }

                }
                else
                {


                    if (LookUpreglementdets != null)
                    {
                        // When editing, the payment's own old amount is left out of the sum before
                        // the new amount is added. For example, with totalttc 1000, rows of 300
                        // and 400 with the edited one being the 400, an amount of 700 gives 300 +
                        // 700 = 1000 and passes.
                        if ((this.LookUpreglementdets.Where(x => !x.freglementid.Equals(Selectedreglementdet.freglementid)).Sum(x => x.montant) + Montantnet) > Entity.totalttc)
                        {
                            Util.ShowOnUi("Montant non valide");
                            return;
                        }
                    }

                    // A second check adds the new amount to the document's acompte after removing
                    // this payment's old amount, and refuses the change when the result exceeds
                    // totalttc.
                    if ((Entity.acompte + Montantnet - Selectedreglementdet.montant) > Entity.totalttc)
                    {
                        System.Windows.MessageBox.Show("Montant non valide");
                        return;
                    }


                    using (departmentContext mycontex = new departmentContext())
                    {
                        // Attaches the object shown in the form to a fresh context and marks it
                        // Modified, so every column of the row is written, not only the ones set
                        // here.
                        mycontex.freglements.Attach(Selectedreglementdet);


                        Selectedreglementdet.modereglementid = Mymodeid;
                        Selectedreglementdet.statusreglementid = Mystatusid;
                        Selectedreglementdet.agencebid = Myagencebid;
                        Selectedreglementdet.montant = Montantnet;
                                Selectedreglementdet.montantnet = Montantnet;

                        mycontex.Entry(Selectedreglementdet).State = EntityState.Modified;

                        mycontex.SaveChanges();

                    }

                }

                    // Only a save that reaches this point sets isexec, so the refresh after the
                    // await runs only when the write succeeded.
                    isexec = true;


                   

                  
                    return;


            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
             

            }
                finally
                {
                    // Busy is restored in finally, so the save command becomes available again
                    // even after an early return or an error.
                    Busy = true;

                }
            });
            Busy = true;
            if (isexec)
            {
                // Back on the calling thread: reloads the payments, asks the parent fblViewModel
                // to refresh, reloads the document so its totals change, and resets the form for a
                // new entry.
                remplir_gridreglementdet();
                ParentViewModel = this.ParentViewModel;
                (((ISupportParentViewModel)this).ParentViewModel as fblViewModel).myrefresh();


                this.LoadEntityByKey(Entity.fblid);

                MyCurrentItem = null;


            }



        }

        /// <summary>
        /// The save command is off with no payment in the form, a zero or negative amount, or a
        /// save already running.
        /// </summary>
        private bool SavereglementdetCanExecute(object o)
        {

            if (Selectedreglementdet == null || Montantnet <= 0 || !Busy)
                return false;
            return true;
        }
        [Command]
        public void Refreshreglementdet(object arr)
        {
            try
            {
                remplir_gridreglementdet();
                MyCurrentItem = null;
            }
            catch (Exception dd)
            {
                System.Windows.MessageBox.Show(dd.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
        }
        [Command]
        public void Deletereglementdet(object arr)
        {

            try
            {


                // Works from the selected row; a new entry that is not saved yet has nothing to
                // delete.
                if (myCurrentItem == null) return;

                if (!mydbinit.verifdroitbyname("deletereglementachat")) { DXMessageBox.Show("Suppression non autorisé"); return; }


                var res = DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, System.Windows.MessageBoxButton.YesNo);
                if (res == System.Windows.MessageBoxResult.No) return;




                using (departmentContext mycontex = new departmentContext())
                {
                    var osindet = mycontex.freglements.Where(x => x.freglementid == myCurrentItem.freglementid).FirstOrDefault();


                    try
                    {
                        // The cheque unlink and the row removal run in one transaction, so either
                        // both are kept or both are undone.
                        mycontex.Database.BeginTransaction();
                        if (osindet != null)
                        {
                            // With the chequebook feature on, the linked cheque's freglementid is
                            // cleared through SQL before the payment row is removed.
                            if (mydbinit.ISchequier)
                            {
                                if (osindet.fchequeid != null)
                                {
                                    mycontex.Database.ExecuteSqlRaw("update cheques set freglementid=null where chequeid={0}", osindet.fchequeid);
                                }
                            }
                            mycontex.freglements.Remove(osindet);

                            int rtt=mycontex.SaveChanges();

                        }
                        mycontex.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                        // A failure rolls back without a message, and the refresh below still runs
                        // and shows the row that was kept.
                        mycontex.Database.RollbackTransaction();
                    }



                }

                // Same refresh order as after a save: grid, parent view model, document, then a
                // reset to a new entry.
                remplir_gridreglementdet();
                MyCurrentItem = null;
                ParentViewModel = this.ParentViewModel;
                (((ISupportParentViewModel)this).ParentViewModel as fblViewModel).myrefresh();


                this.LoadEntityByKey(Entity.fblid);

                MyCurrentItem = null;

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }

        }

        /// <summary>
        /// Agency lookup taken from the agencebs set through the base class's lookup helper, keyed
        /// by an int id.
        /// </summary>
        public IEntitiesViewModel<agenceb> Lookupagences
        {
            get
            {
                return GetLookUpEntitiesViewModel<reglementfbldetViewModel, agenceb, int>(
                x => x.Lookupagences, x => x.agencebs);
            }
        }
        /// <summary>
        /// Payment mode lookup taken from the modereglements set; mode ids 1 and 2 change status
        /// defaults and cheque handling elsewhere in this class.
        /// </summary>
        public IEntitiesViewModel<modereglement> Lookupmode
        {
            get
            {
                return GetLookUpEntitiesViewModel<reglementfbldetViewModel, modereglement, int>(
                x => x.Lookupmode, x => x.modereglements);
            }
        }
        /// <summary>
        /// Payment status lookup taken from the statusreglements set.
        /// </summary>
        public IEntitiesViewModel<statusreglement> Lookupstatus
        {
            get
            {
                return GetLookUpEntitiesViewModel<reglementfbldetViewModel, statusreglement, int>(
                x => x.Lookupstatus, x => x.statusreglements);
            }
        }
    }
}
