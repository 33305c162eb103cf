/*
 * Edits the payment lines (freglement rows with typeid 0 and documentid equal to the loaded
 * ffacture's ffactureid) of one ffacture entity. The view hands over its grid through
 * Getgridreglementdet, which loads the list and resets the editor to a new entry. Selecting a row
 * through MyCurrentItem copies its ids and amounts into bindable properties, while setting it to
 * null starts a new entry whose net amount is derived from the invoice. The amount setters are
 * chained: Montantrs recomputes Montantnet while adding, and Montantnet keeps Montantglobal equal
 * to net plus withholding. The ISADD flag is shared state read by most setters to choose between
 * add and edit behaviour. Saving runs on a background task that checks totals against the invoice,
 * writes through a fresh departmentContext, then reloads the list, refreshes the parent
 * ffactureViewModel and reloads the entity.
 */
using DevExpress.Mvvm;
using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Xpf.Core;
using Galvalia.Common;
using Galvalia.Model;
using DevExpress.Mvvm.POCO;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// The base class loads ffacture entities from the ffactures repository of the unit of work;
    /// LoadEntityByKey is called with Entity.ffactureid whenever the invoice totals must be re-read
    /// after a payment change.
    /// </summary>
    public class reglementffacturedetViewModel : SingleObjectViewModel<Galvalia.Model.ffacture, long, Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// A single context is kept for the no-tracking reads and the list query, while inserts,
        /// updates and deletes each open their own short-lived departmentContext.
        /// </summary>
        private Galvalia.Model.departmentContext _context;
        protected Galvalia.Model.departmentContext mycontext
        {
            get
            {
                // The context is created on first read and reused afterwards, unless a caller
                // replaces it through the setter.
                return this._context ?? (this._context = new Galvalia.Model.departmentContext());
            }
            set
            {
                this._context = value;
            }
        }

        int _TabIndex;
        SfDataGrid? gridreglementdet;
        bool _showProductsPanel = true;
        bool _showinfocheque = true;
        bool _showcheque = true;
        int _Mychequeid;
        Galvalia.Model.cheque _Selectedcheque;
        bool _detenabled = true;
        /// <summary>
        /// Read once from mydbinit when the view model is built; Deletereglementdet reads
        /// mydbinit.ISchequier directly instead of this copy.
        /// </summary>
        bool _ischequier = mydbinit.ISchequier;
        System.Collections.ObjectModel.ObservableCollection<Model.cheque> _detcheques = new System.Collections.ObjectModel.ObservableCollection<Model.cheque>();
        int mymodeid = 0, myagencebid = 0;
        private int? _Mydeviseid;
        int mystatusid = 0;
        modereglement selectedmode = null;
        statusreglement selectedstatus = null;
        agenceb selectedagence = null;
        freglement myCurrentItem = null;
        /// <summary>
        /// Montantglobal is kept equal to Montantnet plus Montantrs by the Montantnet setter; these
        /// three back the amount fields of the editor.
        /// </summary>
        decimal montantglobal = 0, montantrs = 0, montantnet = 0;
        /// <summary>
        /// Busy is true when no save is running; SavereglementdetCanExecute refuses to run while it
        /// is false.
        /// </summary>
        bool _ISRS = false, Busy = true; List<Galvalia.Model.freglement>? _LookUpreglementdets;
        Galvalia.Model.freglement? selectedreglementdet;
        Galvalia.Model.devise? selecteddevise;
        private ffactureViewModel? ParentViewModel;
        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO proxy, which generates commands for
        /// the [Command] methods and change notification for the virtual auto properties such as
        /// TileEdit.
        /// </summary>
        public static reglementffacturedetViewModel Create(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new reglementffacturedetViewModel(unitOfWorkFactory));
        }

        /// <summary>
        /// Falls back to the unit of work factory from UnitOfWorkSource when none is passed.
        /// </summary>
        protected reglementffacturedetViewModel(IUnitOfWorkFactory<Galvalia.departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null) :
            base(unitOfWorkFactory ?? Galvalia.departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.ffactures, x => x.ffacturenumero)
        {
            // The save command is a RelayCommand whose enablement comes from
            // SavereglementdetCanExecute, so it stays disabled until an entry exists with a
            // positive total and no save is running.
            this.SavereglementdetCommand = new Galvalia.Common.RelayCommand(new Action<object>(this.ExecuteSavereglementdet), new Func<object, bool>(this.SavereglementdetCanExecute));
            // The property setter does not raise change notification, so the raise right after it
            // is what updates the view.
            ShowProductsPanel = false;
            Detenabled = true;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);

            this.RaisePropertyChanged(vm => vm.Detenabled);


        }

        [Command]
        public void OpenSearchPanel()
        {
            // ShowProductsPanel has a plain setter, so every caller raises the notification itself
            // after changing it.
            ShowProductsPanel = true;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }


        [Command]
        public void CloseSearchPanel()
        {
            ShowProductsPanel = false;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }

        /// <summary>
        /// Plain backing-field properties: none of these setters raises a notification, so code
        /// that changes them must call RaisePropertyChanged afterwards, as Selectedmode does for
        /// Showcheque and Showinfocheque.
        /// </summary>
        public bool ShowProductsPanel
        {
            get
            {


                return this._showProductsPanel;
            }
            set
            {


                this._showProductsPanel = value;
            }
        }

        public bool Showinfocheque
        {
            get
            {


                return this._showinfocheque;
            }
            set
            {


                this._showinfocheque = value;
            }
        }

        public bool Showcheque
        {
            get
            {


                return this._showcheque;
            }
            set
            {


                this._showcheque = value;

            }
        }

        public int TabIndex
        {
            get
            {


                return this._TabIndex;
            }
            set
            {


                this._TabIndex = value;

            }
        }

        public bool Detenabled
        {
            get
            {


                return this._detenabled;
            }
            set
            {


                this._detenabled = value;

            }
        }
        private void Inpc_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {

        }

        /// <summary>
        /// Prints a receipt for the selected payment line; nothing is printed for a new entity, and
        /// any failure, such as no selection or no matching row, ends in the message box of the
        /// catch.
        /// </summary>
        [Command]
        public void Printrecu(object obj)
        {
            try
            {


                if (IsNew())
                {
                    return;
                }

                // The row is reloaded without tracking so the receipt reflects the stored values,
                // not unsaved edits in the editor.
                var mylist = freglement.GetfichesuivedetInfo(mycontext.freglements.AsNoTracking().Where(x => x.freglementid == Selectedreglementdet.freglementid));
                // The net amount is rounded to 3 decimals before being converted to words, and the
                // words travel to the report through paramstring.
                string myref = ConvertisseurNombreEnLettre.NumberConverted(Math.Round(mylist.FirstOrDefault().montantnet, 3));


                var report = new FastReport.Report();
                MyMasterObjectSource mymainlist = new MyMasterObjectSource()
                {
                    freglements = new
                    System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.freglement>() { mylist.FirstOrDefault() },
                    paramstring = myref
                };

                // The report is chosen by the name "recufreglement" and receives a one-item
                // freglements collection.
                mycalcul.ShowReport(mymainlist, "recufreglement");

            }
            catch (Exception e)
            {

                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// The argument selects the document: "fretenue" or "TraiteCheque"; any other string prints
        /// nothing. Printing is skipped in add mode, without a selected row or without a selected
        /// mode.
        /// </summary>
        [Command]
        public void Printretenue(object obj)
        {
            try
            {


                if (ISADD)
                {
                    return;
                }
                if (Selectedreglementdet == null)
                {
                    return;
                }
                if (Selectedmode == null) return;
                // The mode id is captured before the lambda so the branch inside
                // imprimeravecsociete uses the mode selected when the command started.
                var idmode = Selectedmode.modereglementid;

                switch (obj.ToString())
                {
                    case "fretenue":
                        mycalcul.PrintMyFretenue(Selectedreglementdet);


                        break;
                    case "TraiteCheque":
                        // Only the first row returned by GetInfoRetenue2 is printed; if none comes
                        // back, reading montantnet fails and the catch shows the message.
                        var myfact = freglement.GetInfoRetenue2(Selectedreglementdet).FirstOrDefault();
                        var report = new FastReport.Report();
                        string myref = ConvertisseurNombreEnLettre.NumberConverted(Math.Round(myfact.montantnet, 3));
                        // The net amount, rounded to 3 decimals, is formatted with three decimals
                        // and spaces placed between digit groups, then wrapped with a # on each
                        // side before going to the report as paramstring2.
                        var montantnumerique = "#" + Math.Round(myfact.montantnet, 3).ToString("# ### ###.000") + "#";
                        // The amount in words reaches the bill report through the company's
                        // description field; it is put back after printing.
                        mycalcul.imprimeravecsociete(soc =>
                        {
                        soc.description = myref;
                        // For mode id 2 the row's agenceb is looked up and its chequemodel names
                        // the report; if the agency is missing or its chequemodel is empty,
                        // nothing is printed.
                        if (idmode == 2)
                        {

                            var modechq = mycontext.agencebs.AsNoTracking().Where(x => x.agencebid == myfact.agencebid).FirstOrDefault();
                            if (modechq != null)
                            {
                                MyMasterObjectSource mymainlist = new MyMasterObjectSource()
                                {
                                    freglements = new
                                    System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.freglement>() { myfact },
                                    paramstring = myref,
                                    paramstring2 = montantnumerique
                                };
                                if (!string.IsNullOrEmpty(modechq.chequemodel))
                                    mycalcul.ShowReport(mymainlist, modechq.chequemodel);

                            }
                        }
                        else
                        {

                            // For every other mode the company object handed in by
                            // imprimeravecsociete is passed along with the row, and the report is
                            // "traite".
                            MyMasterObjectSource mymainlist = new MyMasterObjectSource()
                            {
                                freglements = new
                                System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.freglement>() { myfact },
                                mysociete = soc
                            };

                            // When mydbinit.modeprinttraite is 1, a choixprintView dialog asks for
                            // a print choice; its choixprintid reaches the report as paramint only
                            // when the dialog returns true, otherwise paramint keeps its default.
                            if (mydbinit.modeprinttraite == 1)
                            {
                                var mywindow = new Galvalia.Views.choixprintView();
                                var result = mywindow.ShowDialog();

                                if (result != null && result == true)
                                {
                                    mymainlist.paramint = mywindow.choixprintid;
                                }

                            }

                            mycalcul.ShowReport(mymainlist, "traite");

                        }
                        });
                        break;


                }

            }
            catch (Exception e)
            {

                System.Windows.MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Called by the view with its SfDataGrid; a null argument does nothing and any exception
        /// is swallowed without a message.
        /// </summary>
        [Command]
        public void Getgridreglementdet(object obj)
        {
            try
            {

                if (obj != null)
                {
                    gridreglementdet = obj as SfDataGrid;
                    // Loading the list already resets the editor through MyCurrentItem = null; the
                    // lines below repeat the new-entry state explicitly.
                    remplir_gridreglementdet();
                    Selectedreglementdet = new Galvalia.Model.freglement();
                    ISADD = true;
                    this.RaisePropertyChanged(vm => vm.ISADD);
                    MyCurrentItem = null;

                }

            }
            catch (Exception e)
            {


            }
        }



        /// <summary>
        /// Unlike the other flags, this setter raises its own notification.
        /// </summary>
        public bool ISchequier
        {
            get
            {
                return this._ischequier;
            }
            set
            {
                this._ischequier = value;
                this.RaisePropertyChanged(vm => vm.ISchequier);
            }
        }

        /// <summary>
        /// The getter only returns the field, so the catch never changes the result in practice and
        /// null is not returned.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Model.cheque> Detcheques
        {
            get
            {
                try
                {

                    return this._detcheques;

                }
                catch (Exception)
                {



                }
                return null;
            }
            set
            {
                this._detcheques = value;
                this.RaisePropertyChanged(x => x.Detcheques);



            }
        }
        /// <summary>
        /// Holds the chosen cheque id; it is only filled from an existing row's fchequeid in
        /// MyCurrentItem and reset to 0 for a new entry.
        /// </summary>
        public int Mychequeid
        {
            get
            {
                return this._Mychequeid;
            }
            set
            {
                this._Mychequeid = value;
                this.RaisePropertyChanged(x => x.Mychequeid);


            }
        }

        public Galvalia.Model.cheque Selectedcheque
        {
            get
            {
                return this._Selectedcheque;
            }
            set
            {
                this._Selectedcheque = value;
                this.RaisePropertyChanged(x => x.Selectedcheque);


            }
        }

        /// <summary>
        /// Rebuilds the cheque list, but only when ISchequier is true; in every other case
        /// Detcheques ends up empty. In edit mode obj is the row's fchequeid, and in add mode the
        /// list depends on the selected agency and mode.
        /// </summary>
        void remplir_cheque(object obj)
        {
            try
            {
                // The old collection is cleared first, so the view sees an empty list when no
                // branch below replaces it.
                _detcheques.Clear();

                if (ISchequier == true)
                {
                    if (!ISADD && obj != null)
                    {
                        // obj arrives as a boxed int, whose GetHashCode is the int value itself,
                        // so this filter selects the cheque with that id. The first match also
                        // becomes Selectedcheque.
                        this._detcheques = new System.Collections.ObjectModel.ObservableCollection<Model.cheque>(Model.cheque.GetInfo(mycontext.cheques.AsNoTracking().Where(x => x.chequeid == obj.GetHashCode()).OrderBy(x=>x.numero)));
                        Selectedcheque = this._detcheques.FirstOrDefault();
                        this.RaisePropertyChanged(x => x.Selectedcheque);
                    }
                    else
                    {
                        // In add mode with an agency selected and mode id 2, the list offers that
                        // agency's cheques whose statuschequeid is 4, ordered by numero.
                        if (ISADD && Selectedagence != null && Selectedmode != null && Selectedmode.modereglementid == 2)
                            this._detcheques = new System.Collections.ObjectModel.ObservableCollection<Model.cheque>(Model.cheque.GetInfo(mycontext.cheques.AsNoTracking().Where(x => x.agencebid == Selectedagence.agencebid && x.statuschequeid == 4).OrderBy(x=>x.numero)));
                    }
                }
                // The field was replaced by a new collection rather than refilled, so the view
                // must be told to read Detcheques again.
                this.RaisePropertyChanged(x => x.Detcheques);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// The equality check stops repeated assignments from re-running the status rule below.
        /// </summary>
        public int Mymodeid
        {
            get
            {

                return mymodeid;
            }
            set
            {
                if (mymodeid == value)
                {
                    return;
                }


                mymodeid = value;
                this.RaisePropertyChanged(x => x.Mymodeid);

                // While adding, the mode drives the status: mode 1 sets status 2, any other mode
                // sets status 1; for example choosing mode 3 gives Mystatusid 1. In edit mode the
                // stored status is left alone.
                if (ISADD)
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

        /// <summary>
        /// Holds the agency id written to agencebid when saving; it is separate from
        /// Selectedagence, which drives the cheque list.
        /// </summary>
        public int Myagencebid
        {
            get
            {

                return myagencebid;
            }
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
        /// <summary>
        /// Nullable so a payment can be saved without a currency; MyCurrentItem sets it to null for
        /// a new entry.
        /// </summary>
        public int? Mydeviseid
        {
            get
            {
                return _Mydeviseid;
            }
            set
            {
                if (_Mydeviseid == value)
                {
                    return;
                }
                _Mydeviseid = value;
                this.RaisePropertyChanged(x => x.Mydeviseid);
            }
        }


        public int Mystatusid
        {
            get
            {

                return mystatusid;
            }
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
        /// Besides storing the mode, the setter decides which cheque fields are visible, writing
        /// the backing fields directly and raising both notifications at the end. A null value
        /// leaves the flags unchanged but still raises them.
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
                {
                    return;
                }

                this.selectedmode = value;
                this.RaisePropertyChanged(x => x.Selectedmode);
                if (value != null)
                {
                    // With cheque-book support on and mode id 2, the cheque picker is shown
                    // instead of the free-text cheque fields, and in add mode the picker list is
                    // reloaded.
                    if (this.ISchequier == true && value.modereglementid == 2)
                    {
                        this._showcheque = true;
                        this._showinfocheque = false;
                        if (this.ISADD)
                        {
                            remplir_cheque(null);
                        }

                    }
                    else
                    {

                        this._showcheque = false;
                        // Without the picker, the free-text fields are shown for any mode id above
                        // 1: mode 1 hides them, mode 3 shows them.
                        this._showinfocheque = value.modereglementid > 1 ? true : false;
                    }
                }
                this.RaisePropertyChanged(x => x.Showcheque);
                this.RaisePropertyChanged(x => x.Showinfocheque);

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
                {
                    return;
                }

                this.selectedstatus = value;
                this.RaisePropertyChanged(x => x.Selectedstatus);


            }
        }

        /// <summary>
        /// There is no early return here, so every assignment, even of the same agency, raises the
        /// notification and, in add mode, reloads the cheque list for that agency.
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
                {

                    this.selectedagence = value;
                }
                this.RaisePropertyChanged(x => x.Selectedagence);
                if (ISADD)
                {
                    remplir_cheque(null);
                }
            }
        }



        /// <summary>
        /// Null starts a new entry and a row switches to editing it. The null branch runs even when
        /// the current item is already null, because the equality check only comes after it.
        /// </summary>
        public freglement MyCurrentItem
        {
            get
            {
                return myCurrentItem;
            }
            set
            {

                if (value == null)
                {

                    Selectedreglementdet = new Galvalia.Model.freglement();
                    ISADD = true;
                    this.RaisePropertyChanged(x => x.ISADD);
                    TileEdit = "Saisie Reglement:Nouveau";
                    // The invoice is reloaded so that netapayer and totalrs reflect payments saved
                    // since the view opened.
                    this.LoadEntityByKey(Entity.ffactureid);
                    // Turning ISRS off sets Montantrs to 0, which in add mode recomputes
                    // Montantnet; the lines below set the same value again.
                    ISRS = false;
                    this.RaisePropertyChanged(x => x.ISRS);
                    // Net to pay is the invoice's netapayer minus the withholding, floored at
                    // zero: netapayer 500 with Montantrs 0 gives 500, and Montantglobal becomes
                    // 500 through the Montantnet setter.
                    Montantnet = Entity.netapayer - Montantrs;
                    if (Montantnet < 0)
                    {
                        Montantnet = 0;
                    }
                    Mychequeid = 0;
                    Selectedcheque = null;
                    this.RaisePropertyChanged(x => x.Mychequeid);
                    this.RaisePropertyChanged(x => x.Selectedcheque);
                    // The ids come from the freshly built freglement; because Mymodeid is assigned
                    // after Mystatusid, a changed mode id re-applies the mode-to-status rule and
                    // overwrites this status.
                    Mystatusid = Selectedreglementdet.statusreglementid;
                    this.RaisePropertyChanged(x => x.Mystatusid);
                    Mymodeid = Selectedreglementdet.modereglementid;
                    Myagencebid = Selectedreglementdet.agencebid;
                    this.RaisePropertyChanged(x => x.Mymodeid);
                    this.RaisePropertyChanged(x => x.Myagencebid);
                    Mydeviseid = null;
                    this.RaisePropertyChanged(x => x.Mydeviseid);


                }
                if (this.myCurrentItem == value)
                {
                    return;
                }

                this.myCurrentItem = value;
                this.RaisePropertyChanged(x => x.MyCurrentItem);



                // ISADD is cleared before the amounts are copied, so the Montantrs setter does not
                // recompute the net from the invoice and the row's stored net is kept.
                if (MyCurrentItem != null)
                {

                    ISADD = false;
                    Selectedreglementdet = this.myCurrentItem;
                    Montantrs = Selectedreglementdet.montantrs;
                    // The withholding switch follows the stored amount: a row with montantrs 15
                    // turns ISRS on, and the ISRS setter then re-reads the same 15 from the row.
                    ISRS = Montantrs > 0 ? true : false;
                    Montantnet = Selectedreglementdet.montantnet;


                    this.RaisePropertyChanged(x => x.ISADD);
                    // Mode is set before status; in edit mode the Mymodeid setter leaves the
                    // status alone, so the row's own status stays.
                    Mymodeid = Selectedreglementdet.modereglementid;
                    Mystatusid = Selectedreglementdet.statusreglementid;
                    Myagencebid = Selectedreglementdet.agencebid;
                    Mydeviseid = Selectedreglementdet.deviseid;
                    this.RaisePropertyChanged(x => x.Mydeviseid);
                    this.RaisePropertyChanged(x => x.Mymodeid);
                    this.RaisePropertyChanged(x => x.Mystatusid);
                    this.RaisePropertyChanged(x => x.Myagencebid);
                    TileEdit = "Détails reglement:" + Selectedreglementdet.freglementid.ToString();
                    // The cheque list and Mychequeid are reloaded only for rows linked to a
                    // cheque.
                    if (Selectedreglementdet.fchequeid.HasValue)
                    {
                        remplir_cheque(Selectedreglementdet.fchequeid.Value);
                        Mychequeid = Selectedreglementdet.fchequeid.Value;
                        this.RaisePropertyChanged(vm => vm.Mychequeid);
                    }

                }




            }
        }



        /// <summary>
        /// Raises the PropertyChanged event declared in this class when a handler is attached; the
        /// property setters above use RaisePropertyChanged instead.
        /// </summary>
        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, e);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Reloads the payment lines of the current invoice through the shared context and resets
        /// the editor to a new entry; if the query fails the previous list is kept and no message
        /// is shown.
        /// </summary>
        void remplir_gridreglementdet()
        {

            try
            {

                this._LookUpreglementdets = freglement.GetfichesuivedetInfo(mycontext.freglements.Where(x => x.typeid == 0 && x.documentid == Entity.ffactureid)).ToList();
                this.RaisePropertyChanged(x => x.LookUpreglementdets);
                MyCurrentItem = null;



            }
            catch (Exception)
            {


            }
        }




        /// <summary>
        /// Only opens the editing panel; which row is edited depends on the current MyCurrentItem
        /// selection.
        /// </summary>
        [Command]
        public void Editreglementdet()
        {

            try
            {

                ShowProductsPanel = true;
                this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            }
            catch (Exception es)
            {
                this.MessageBoxService.ShowMessage(es.Message, "", MessageButton.OK, MessageIcon.Error);
            }
        }

        /// <summary>
        /// Resets the editor to a new entry before opening the panel, so any previously selected
        /// row is left.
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
            catch (Exception es)
            {
                this.MessageBoxService.ShowMessage(es.Message, "", MessageButton.OK, MessageIcon.Error);
            }
        }
        public decimal Montantglobal
        {
            get
            {
                return this.montantglobal;
            }
            set
            {
                if (this.montantglobal != value)
                {
                    this.montantglobal = value;
                    this.RaisePropertyChanged(x => x.Montantglobal);

                }
            }
        }
        /// <summary>
        /// Switching the withholding off clears Montantrs. Switching it on in add mode takes
        /// Entity.totalrs only when Entity.rspaye is 0, otherwise 0; in edit mode it takes the
        /// row's montantrs. Example in add mode: netapayer 485 and totalrs 15 give Montantrs 15,
        /// net 470 and total 485.
        /// </summary>
        public bool ISRS
        {
            get
            {
                return this._ISRS;
            }
            set
            {
                this._ISRS = value;
                this.RaisePropertyChanged(vm => vm.ISRS);
                // Exceptions from a missing Entity or selection are swallowed, leaving Montantrs
                // unchanged.
                try
                {
                    if (!ISRS)
                    {
                        Montantrs = 0;
                    }
                    else
                    {
                        if (ISADD)
                        {
                            if (Entity.rspaye == 0)
                            {
                                Montantrs = Entity.totalrs;

                            }
                            else
                            {
                                Montantrs = 0;
                            }
                        }
                        else
                        {
                            Montantrs = Selectedreglementdet.montantrs;
                        }
                    }
                }
                catch (Exception)
                {


                }

            }
        }
        /// <summary>
        /// In add mode a new withholding recomputes the net from the invoice, floored at zero:
        /// netapayer 1000 and Montantrs 15 give net 985 and total 1000, while netapayer 10 and
        /// Montantrs 15 give net 0 and total 15. In edit mode the net is left untouched.
        /// </summary>
        public decimal Montantrs
        {
            get
            {
                return this.montantrs;
            }
            set
            {
                if (this.montantrs != value)
                {
                    this.montantrs = value;
                    this.RaisePropertyChanged(x => x.Montantrs);
                    if (ISADD)
                    {
                        Montantnet = Entity.netapayer - Montantrs;
                        if (Montantnet < 0)
                        {
                            Montantnet = 0;
                        }
                        this.RaisePropertyChanged(x => x.Montantnet);
                    }




                }
            }
        }

        /// <summary>
        /// Montantglobal is only recomputed when the net actually changes.
        /// </summary>
        public decimal Montantnet
        {
            get
            {
                return this.montantnet;
            }
            set
            {
                if (this.montantnet != value)
                {
                    this.montantnet = value;
                    this.RaisePropertyChanged(x => x.Montantnet);
                    this.Montantglobal = this.Montantnet + Montantrs;
                    this.RaisePropertyChanged(x => x.Montantglobal);


                }
            }
        }

        /// <summary>
        /// The getter queries the database again on every read, so binding reads and the checks in
        /// ExecuteSavereglementdet see the stored lines. On failure it returns the last loaded
        /// list, and a value passed to the setter is replaced by the next read.
        /// </summary>
        public List<Galvalia.Model.freglement>? LookUpreglementdets
        {
            get
            {
                try
                {

                    this._LookUpreglementdets = freglement.GetfichesuivedetInfo(mycontext.freglements.Where(x => x.typeid == 0 && x.documentid == Entity.ffactureid)).ToList();


                }
                catch (Exception)
                {


                }
                return this._LookUpreglementdets;
            }
            set
            {
                this._LookUpreglementdets = value;
                this.RaisePropertyChanged(x => x.LookUpreglementdets);


            }
        }

        /// <summary>
        /// The early return compares references, so assigning another freglement instance with the
        /// same key still counts as a change.
        /// </summary>
        public Galvalia.Model.freglement? Selectedreglementdet
        {
            get
            {
                return this.selectedreglementdet;
            }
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
        /// The POCO proxy raises change notification for these virtual properties; ISADD is not
        /// virtual, so every place that changes it raises the notification explicitly.
        /// </summary>
        public virtual string TileEdit { get; set; }
        public virtual string Tilereglementdet { get; set; }

        public bool ISADD { get; set; }
        public virtual bool ISADD2 { get; set; }

        public System.Windows.Input.ICommand SavereglementdetCommand { get; set; }




        /// <summary>
        /// Delegates to the base class to reload its lookup collections, with any exception
        /// swallowed.
        /// </summary>
        [Command]
        public void Afficherreglementdet(object obj)
        {

            try
            {

                RefreshLookUpCollections(true);

            }
            catch (Exception e)
            {

            }
        }


        /// <summary>
        /// Lookup lists for the currency, agency, mode and status pickers are provided by the base
        /// class's GetLookUpEntitiesViewModel over the matching collections of the unit of work.
        /// </summary>
        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<Galvalia.Model.devise> Lookupdevises
        {
            get
            {
                return this.GetLookUpEntitiesViewModel<reglementffacturedetViewModel, Galvalia.Model.devise, int>(x => x.Lookupdevises, x => x.devises, null);
            }
        }

        public Galvalia.Model.devise? Selecteddevise
        {
            get
            {
                return this.selecteddevise;
            }
            set
            {
                if (this.selecteddevise == value)
                {
                    return;
                }

                this.selecteddevise = value;
                this.RaisePropertyChanged(x => x.Selecteddevise);




            }
        }




        /// <summary>
        /// Busy is cleared first so the command disables itself while the background task runs.
        /// isexec becomes true only when a write reaches its end; every early return or exception
        /// leaves it false, so no refresh happens.
        /// </summary>
        async void ExecuteSavereglementdet(object o)
        {

            bool isexec = false;
            this.Busy = false;
            await System.Threading.Tasks.Task.Run(() =>
            {

                System.Threading.Thread.Sleep(100);

                try
                {

                    if (!ISADD)
                    {
                        // Editing an existing line is refused when the current user's right
                        // notupdatereglement is set; adding is not affected.
                        if (mydbinit.CurrentUserdroit.notupdatereglement)
                        {
                            Util.ShowOnUi("Modification non autorisé");
                            return;
                        }
                    }
                    {
                        // For mode id 2, a save needs either a typed cheque number or a cheque
                        // chosen from the picker, both when adding and when editing.
                        if (Selectedmode != null && Selectedmode.modereglementid == 2 && string.IsNullOrEmpty(Selectedreglementdet.numero) && Selectedcheque == null)
                        {
                            Util.ShowOnUi("Numero chèque non valide");
                            return;
                        }



                        if (ISADD)
                        {
                            {
                                if (LookUpreglementdets != null)
                                {
                                    // When adding, existing lines plus the new total must not
                                    // exceed the invoice's totalttc: with lines of 600 and a new
                                    // total of 500 against 1000, the save is refused.
                                    if (LookUpreglementdets.Sum(x => x.montant) + Montantglobal > Entity.totalttc)
                                    {
                                        Util.ShowOnUi("Montant non valide");
                                        return;
                                    }
                                }
                                string myref = Selectedreglementdet.numero;

                                int? myid = null;
                                // When the picker is in use, the chosen cheque's id and numero
                                // replace any typed number.
                                if (ISchequier && Selectedcheque != null && Showcheque)
                                {
                                    myid = Selectedcheque.chequeid;
                                    myref = Selectedcheque.numero;
                                }
                                using (var myuni = new Galvalia.Model.departmentContext())
                                {

                                    freglement ft = new freglement();

                                    ft.fournisseurid = Entity.fournisseurid;
                                    ft.siteid = 100;
                                    ft.date = Selectedreglementdet.date;
                                    ft.echeance = Selectedreglementdet.echeance;
                                    ft.montant = Montantglobal;


                                    ft.modereglementid = Mymodeid;
                                    ft.statusreglementid = Mystatusid;


                                    ft.numero = myref;
                                    ft.fchequeid = myid;
                                    ft.raisonreglement = Selectedreglementdet.raisonreglement;
                                    ft.agencereglement = Selectedreglementdet.agencereglement;
                                    ft.telreglement = Selectedreglementdet.telreglement;
                                    ft.observation = Selectedreglementdet.observation;
                                    ft.description = Selectedreglementdet.description;
                                    // documentid and typeid 0 tie the new row to this invoice,
                                    // matching the filter used to load the list.
                                    ft.documentid = Entity.ffactureid;
                                    ft.typeid = 0;

                                    ft.montantrs = Montantrs;

                                    ft.montantnet = Montantnet;
                                    ft.agencebid = Myagencebid;

                                    ft.deviseid = Mydeviseid;
                                    myuni.freglements.Add(ft);

                                    myuni.SaveChanges();
                                }
                            }
                        }
                        else
                        {
                            {
                                if (LookUpreglementdets != null)
                                {
                                    // When editing, the row itself is left out of the sum: with
                                    // totalttc 1000 and other lines of 400, raising this line to
                                    // 650 gives 1050 and is refused.
                                    if (LookUpreglementdets.Where(x => x.freglementid != Selectedreglementdet.freglementid).Sum(x => x.montant) + Montantglobal > Entity.totalttc)
                                    {
                                        Util.ShowOnUi("Montant non valide");
                                        return;
                                    }
                                }
                                // A second check uses the invoice's acompte, swapping the line's
                                // old amount for the new one: acompte 900, old amount 300 and new
                                // total 450 give 1050 against 1000, which is refused.
                                if (Entity.acompte + Montantglobal - Selectedreglementdet.montant > Entity.totalttc)
                                {
                                    MessageBox.Show("Montant non valide");
                                    return;
                                }
                                using (var myuni = new Galvalia.Model.departmentContext())
                                {

                                    // The edited row is attached to a fresh context and marked
                                    // Modified, so every column, including fields edited directly
                                    // through bindings, is written back.
                                    myuni.freglements.Attach(Selectedreglementdet);
                                    Selectedreglementdet.modereglementid = Mymodeid;
                                    Selectedreglementdet.statusreglementid = Mystatusid;


                                    Selectedreglementdet.agencebid = Myagencebid;
                                    Selectedreglementdet.montant = Montantglobal;
                                    Selectedreglementdet.montantrs = Montantrs;
                                    Selectedreglementdet.montantnet = Montantnet;
                                    Selectedreglementdet.deviseid = Mydeviseid;
                                    myuni.Entry(Selectedreglementdet).State = Microsoft.EntityFrameworkCore.EntityState.Modified;

                                    myuni.SaveChanges();
                                }
                            }
                        }

                        isexec = true;
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
                finally { this.Busy = true; }

            });
            // Busy is also restored in the task's finally block; setting it here again covers the
            // return to the calling context.
            this.Busy = true;
            if (isexec)
            {

                // After a successful write the list is reloaded, the parent view model refreshes
                // itself, the invoice is re-read and the editor returns to a new entry, in that
                // order.
                remplir_gridreglementdet();

                // The parent is reached through ISupportParentViewModel.
                (((DevExpress.Mvvm.ISupportParentViewModel)this).ParentViewModel as Galvalia.ViewModels.ffactureViewModel).myrefresh();
                this.LoadEntityByKey(Entity.ffactureid);
                this.MyCurrentItem = null;

            }
        }
        /// <summary>
        /// Disabled without an entry, with a total of 0 or less, or while a save is running; for
        /// example Montantglobal 0 after clearing the amounts disables the save.
        /// </summary>
        bool SavereglementdetCanExecute(object o)
        {
            if (this.Selectedreglementdet == null || this.Montantglobal <= 0 || this.Busy == false)
            {
                return false;
            }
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
            catch (Exception es)
            {
                MessageBox.Show(es.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);

            }
        }
        /// <summary>
        /// Deletes the selected line after the user-right check and a Yes/No confirmation. The
        /// cheque link and the row removal run in one transaction.
        /// </summary>
        [Command]
        public void Deletereglementdet(object arr)
        {
            try
            {
                if (this.myCurrentItem == null)
                {
                    return;
                }

                if (mydbinit.CurrentUserdroit.notdeletereglement)
                {
                    DXMessageBox.Show("Suppression non autorisé");
                    return;
                }
                if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                using (var myuni = new Galvalia.Model.departmentContext())
                {
                    // The row is reloaded in the new context by id so that Remove works on an
                    // instance tracked by that context.
                    var val = myuni.freglements.Where(x => x.freglementid == myCurrentItem.freglementid).FirstOrDefault();


                    try
                    {
                        myuni.Database.BeginTransaction();

                        if (val != null)
                        {
                            if (mydbinit.ISchequier)
                            {
                                if (val.fchequeid != null)
                                {
                                    // ExecuteSqlRaw turns the {0} placeholder into a database
                                    // parameter, so the cheque id is not spliced into the SQL
                                    // text.
                                    myuni.Database.ExecuteSqlRaw("update cheques set freglementid=null where chequeid={0}", val.fchequeid.Value);

                                }

                            }
                            myuni.freglements.Remove(val);
                            myuni.SaveChanges();
                        }
                        // The commit also runs when the row no longer exists, in which case
                        // nothing was changed.
                        myuni.Database.CommitTransaction();
                    }
                    catch (Exception)
                    {

                        // A failure inside the transaction is rolled back without a message, and
                        // the refresh below still runs.
                        myuni.Database.RollbackTransaction();
                    }

                }
                // The list, the parent view model and the invoice are refreshed in the same order
                // as after a save.
                remplir_gridreglementdet();
                MyCurrentItem = null;
                (((DevExpress.Mvvm.ISupportParentViewModel)this).ParentViewModel as Galvalia.ViewModels.ffactureViewModel).myrefresh();
                this.LoadEntityByKey(Entity.ffactureid);
                this.MyCurrentItem = null;

            }
            catch (Exception es)
            {
                MessageBox.Show(es.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);

            }




        }



        /// <summary>
        /// Agency, mode and status lookups come from the agencebs, modereglements and
        /// statusreglements collections of the unit of work.
        /// </summary>
        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<Galvalia.Model.agenceb> Lookupagences
        {
            get
            {
                return this.GetLookUpEntitiesViewModel<reglementffacturedetViewModel, Galvalia.Model.agenceb, int>(x => x.Lookupagences, x => x.agencebs, null);
            }
        }

        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<Galvalia.Model.modereglement> Lookupmode
        {
            get
            {
                return this.GetLookUpEntitiesViewModel<reglementffacturedetViewModel, Galvalia.Model.modereglement, int>(x => x.Lookupmode, x => x.modereglements, null);
            }
        }

        public DevExpress.Mvvm.ViewModel.IEntitiesViewModel<Galvalia.Model.statusreglement> Lookupstatus
        {
            get
            {
                return this.GetLookUpEntitiesViewModel<reglementffacturedetViewModel, Galvalia.Model.statusreglement, int>(x => x.Lookupstatus, x => x.statusreglements, null);
            }
        }

    }


}
