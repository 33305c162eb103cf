/*
 * Drives the editing screen for one client payment (creglement). It loads the client's open
 * documents for the chosen payment type into itemsreglement, and credit documents into itemsavoir.
 * The user can tick documents and allocate amounts by hand or automatically, and the class keeps
 * Montantnet, Montantrs (retenue), Totalavoir and Montantglobal consistent with one another. Item
 * edits reach calcultotal through PropertyChanged handlers that the two CollectionChanged handlers
 * attach, while islockedreglement silences those handlers during bulk edits and ischangetotal
 * stops the Montantnet setter from re-adjusting Montantrs during a recompute. Saving a new payment
 * runs the SaveCore override, which validates, derives the stored amounts, saves the entity and,
 * for several allocations, writes creglementdet rows in a separate departmentContext transaction;
 * a saved payment is rebuilt by remplir_gridreglementdet(0), usually from Getgridreglementdet.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Mvvm.POCO;
using Galvalia.departmentContextDataModel;
using DevExpress.Mvvm;
using System.Windows;
using Microsoft.EntityFrameworkCore;
using Galvalia.Common;
using System.Windows.Threading;
using FastReport;
using System.Collections.ObjectModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using System.ComponentModel.DataAnnotations;
using Galvalia.Model;
using DevExpress.Mvvm.UI;
using System.Windows.Data;
using DevExpress.Data.Helpers;
using System.IO;
using DevExpress.Mvvm.Native;
using Galvalia.Views;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Creglement View Model description
    /// </summary>
    public class creglementViewModel : SingleObjectViewModel<creglement, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Backing list for Typereglements. The getter refills it with the five fixed payment types
        /// (ids 0 to 4) whenever it is read while null or empty.
        /// </summary>
        private ObservableCollection<TypereglementObject> _Typereglements;
        /// <summary>
        /// Client id passed to Create. Getgridreglementdet copies it into Myclientid when the grid
        /// of a new payment is attached, so the new payment opens on that client.
        /// </summary>
        private long? defaultclientid;
        /// <summary>
        /// Mymode0id, Mytype0id, Mybanque0id and Mystatus0id feed the rreglement row helpers
        /// (setmode0id, affectrow0 and the like). They are separate from the Entity-bound Mymodeid,
        /// Mytypeid, Myagencebid and Mystatusid, and changing them never touches Entity.
        /// </summary>
        private int? _Mymode0id;
        private int? _Mytype0id;
        private int? _Mybanque0id;
        private int? _Mystatus0id;

        public System.Windows.WindowState WindowState { get; set; }

        [Command]
        public void Print()
        {
        }



        /// <summary>
        /// Each read builds a new ListCollectionView over the same backing collection, so views
        /// read at different times are different objects but show the same items that the
        /// allocation code edits.
        /// </summary>
        public ListCollectionView Viewreglement => new ListCollectionView(itemsreglement);
        public ListCollectionView Viewavoir => new ListCollectionView(itemsavoir);
        public ListCollectionView Viewtypereglement => new ListCollectionView(Typereglements);


        /// <summary>
        /// These ids are the SelectedType.typeid values the whole class switches on: 0 Facture, 1
        /// Ticket, 2 BL, 3 Commande, 4 Acomptesursolde. Getgridreglementdet picks index 2 by
        /// position, so reordering this list changes that default.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<TypereglementObject> Typereglements
        {
            get
            {

                // The lazy fill also runs after an empty list has been assigned, so a read through
                // this getter never returns an empty list.
                if ((_Typereglements == null || _Typereglements.Any() == false))
                {
                    _Typereglements = new ObservableCollection<TypereglementObject>
                    {
                        new TypereglementObject(0, Typereglement.Facture),
                        new TypereglementObject(1, Typereglement.Ticket),
                        new TypereglementObject(2, Typereglement.BL),
                        new TypereglementObject(3, Typereglement.Commande),
                        new TypereglementObject(4, Typereglement.Acomptesursolde)
                    };
                }
                return _Typereglements;
            }
            set
            {
                if (_Typereglements == value) return;
                _Typereglements = value;
                this.RaisePropertyChanged(x => x.Typereglements);
            }
        }


        /// <summary> 
        /// Factory method. Use it to create new instance of the creglementViewModel POCO view model 
        /// </summary> 
        public static creglementViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string? docid = null, long? clientid = null)
        {

            // ViewModelSource.Create builds the DevExpress POCO runtime type, which turns the
            // [Command] methods into bindable commands and adds change notification. The
            // constructor is protected so that instances come through here.
            return ViewModelSource.Create(() => new creglementViewModel(unitOfWorkFactory, parametre, docid, clientid));

        }
        /// <summary>
        /// Rows shown by remplirgriddet. OnEntityChanged keeps a saved payment editable only when
        /// this list is non-null and holds rows.
        /// </summary>
        private ObservableCollection<rreglement> _Listedets;
        private ObservableCollection<creglement> _Listedet2s;
        /// <summary>
        /// Open documents (invoices, tickets, BLs or orders, by SelectedType) that the payment can
        /// be allocated to. Each item's iselected and montantaffecte drive calcultotal through
        /// NewItem_PropertyChanged.
        /// </summary>
        private ObservableCollection<Detailreglements> itemsreglement = new ObservableCollection<Detailreglements>();
        /// <summary>
        /// Credit documents (cavoirs for type 0, cbrs for type 2) whose ticked amounts reduce the
        /// net payment. The totals read them only while Showavoir is true.
        /// </summary>
        private ObservableCollection<Detailreglements> itemsavoir = new ObservableCollection<Detailreglements>();
        private long? _Myreglementid;
        /// <summary>
        /// True means editable entry mode. MyRead always mirrors its negation through the Mystate
        /// setter.
        /// </summary>
        private bool _Mystate = true;
        private bool _Isedit;
        private bool _showinfocheque = true;
        private bool _Showtypefacture = true;
        private devise? selecteddevise;
        /// <summary> 
        /// This constructor is declared protected to avoid undesired instantiation via the 'new' operator. 
        /// Instead, the Create static factory method should be used. 
        /// </summary> 
        protected creglementViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string? docid = null, long? mycltid = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.creglements, x => x.creglementid)
        {
            // Passes parametre through the override below to the DevExpress base handler before
            // any property here is touched.
            OnParameterChanged(parametre);
            Docid = docid;
            // Subscribing here means every item later added to either collection gets its
            // PropertyChanged handler hooked. That hook is what makes ticking a document update
            // the totals.
            itemsavoir.CollectionChanged += Itemsavoir_CollectionChanged;
            itemsreglement.CollectionChanged += Itemsreglement_CollectionChanged;
            defaultclientid= mycltid;
            // A new record takes its default payment type from mydbinit.doccreglementid. The
            // Mytypeid setter also writes Entity.typeid and calls remplir_gridreglementdet(1),
            // which returns at once while SelectedType is still null.
            if (IsNew())
            {
                Mytypeid = mydbinit.doccreglementid;
                RaisePropertyChanged(vm => vm.Mytypeid);
            }
            // Date editing is enabled unless the current user's rights carry notupdatereglement.
            // The explicit raise is needed because IUpdateDate is an auto-property with no
            // notification of its own.
            IUpdateDate = !mydbinit.CurrentUserdroit.notupdatereglement;
            RaisePropertyChanged(vm => vm.IUpdateDate);
        }

        public int? Mymode0id
        {
            get { return _Mymode0id; }
            set
            {
                if (_Mymode0id == value) return;
                _Mymode0id = value;
                this.RaisePropertyChanged(x => x.Mymode0id);
            }
        }
        public decimal Mysoldeclt { get; set; }
        public int? Mytype0id
        {
            get { return _Mytype0id; }
            set
            {
                if (_Mytype0id == value) return;
                _Mytype0id = value;
                this.RaisePropertyChanged(x => x.Mytype0id);
            }
        }
        public int? Mybanque0id
        {
            get { return _Mybanque0id; }
            set
            {
                if (_Mybanque0id == value) return;
                _Mybanque0id = value;
                this.RaisePropertyChanged(x => x.Mybanque0id);
            }
        }
        public int? Mystatus0id
        {
            get { return _Mystatus0id; }
            set
            {
                if (_Mystatus0id == value) return;
                _Mystatus0id = value;
                this.RaisePropertyChanged(x => x.Mystatus0id);
            }
        }

        /// <summary>
        /// Sets the type on a rreglement row. Only while Myreglementid is null and client
        /// Myclientid exists, it also fills defaults: type 5 forces modeid 99 and statusid 2; any
        /// other type pre-fills montant with the client's solde when positive, else 0. Example:
        /// solde 350.5 gives montant 350.5, and solde -20 gives 0. A missing client leaves every
        /// field but typeid unchanged, and any exception is swallowed.
        /// </summary>
        public void settype0id(int? id, in rreglement vv)
        {
            try
            {
                if (vv is null) { return; }
                vv.typeid = id;
                // This is an AsNoTracking read, because the client is only inspected for its solde
                // and is never saved back through this context.
                var c = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                if (c != null)
                {
                    if (Myreglementid == null)
                    {
                        if (vv.typeid == 5)
                        {
                            vv.modeid = 99;
                            vv.statusid = 2;
                        }
                        else if (c.solde > 0)
                        {
                            vv.montant = c.solde;
                        }
                        else
                        {
                            vv.montant = 0;
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Modes 2 and 3 put the row in status 1; every other mode, null included, gives status 2.
        /// This is the same rule the Mymodeid setter applies to the entity. The result is mirrored
        /// into Mystatus0id so the bound status selector follows. Example: id 3 gives statusid 1,
        /// and id 1 gives 2.
        /// </summary>
        public void setmode0id(int? id, in rreglement vv)
        {
            try
            {
                if (vv is null) { return; }
                vv.modeid = id;
                vv.statusid = (vv.modeid == 2 || vv.modeid == 3) ? 1 : 2;
                Mystatus0id = vv.statusid;
            }
            catch { }
        }

        /// <summary>
        /// These are plain copies. Unlike setmode0id, changing the status or the bank does not
        /// derive any other field, and a null row is ignored.
        /// </summary>
        public void setstatus0id(int? id, in rreglement vv)
        {
            try
            {
                if (vv is null) { return; }
                vv.statusid = id;
            }
            catch { }
        }

        public void setbanque0id(int? id, in rreglement vv)
        {
            try
            {
                if (vv is null) { return; }
                vv.banqueid = id;
            }
            catch { }
        }

        /// <summary>
        /// Resets the row selectors to type 0 and to the mode, bank agency and status defaults that
        /// a newly constructed creglement carries. It then stores the client's solde in Mysoldeclt
        /// when positive, otherwise 0. If the client is not found, Mysoldeclt keeps its previous
        /// value.
        /// </summary>
        public void affectrow0()
        {
            try
            {
                Mytype0id = 0;
                var nouveau = new creglement();
                Mymode0id = nouveau.modereglementid;
                Mybanque0id = nouveau.agencebid;
                Mystatus0id = nouveau.statusreglementid;
                var c = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                if (c != null)
                {
                    if (c.solde > 0)
                    {
                        Mysoldeclt = c.solde;
                    }
                    else
                    {
                        Mysoldeclt = 0;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Applies the same defaults as affectrow0, but writes them straight into the given row,
        /// and the positive solde goes to the row's montant instead of Mysoldeclt.
        /// </summary>
        public void remplirrow0(in rreglement vv)
        {
            try
            {
                if (vv is null) { return; }
                vv.typeid = 0;
                var nouveau = new creglement();
                vv.modeid = nouveau.modereglementid;
                vv.banqueid = nouveau.agencebid;
                vv.statusid = nouveau.statusreglementid;
                var c = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                if (c != null)
                {
                    if (c.solde > 0)
                    {
                        vv.montant = c.solde;
                    }
                    else
                    {
                        vv.montant = 0;
                    }
                }
            }
            catch { }
        }

        public rreglement Myrreglement { get; set; }

        public ObservableCollection<rreglement> Listedets
        {
            get { return _Listedets; }
            set
            {
                if (_Listedets == value) return;
                _Listedets = value;
                this.RaisePropertyChanged(x => x.Listedets);
            }
        }

        public ObservableCollection<creglement> Listedet2s
        {
            get { return _Listedet2s; }
            set
            {
                if (_Listedet2s == value) return;
                _Listedet2s = value;
                this.RaisePropertyChanged(x => x.Listedet2s);
            }
        }

        /// <summary>
        /// While Mystate is true the filter matches no row, so the list ends empty and Mystate is
        /// then set false. Otherwise it loads every creglement that shares this entity's id or its
        /// multipleid, ordered by id, and Mystate becomes true only if any row came back.
        /// </summary>
        public void remplirgriddet()
        {
            try
            {
                // Assigning an empty list first raises Listedets once, so the bound grid is
                // cleared even when the query below throws and the catch swallows it.
                Listedets = new ObservableCollection<rreglement>();
                if (Mystate)
                {
                    Listedets = new ObservableCollection<rreglement>(creglement.getinfo(mycontext.creglements.AsNoTracking().Where(x => false).OrderBy(x => x.creglementid)));
                }
                else
                {
                    Listedets = new ObservableCollection<rreglement>(creglement.getinfo(mycontext.creglements.AsNoTracking().Where(x => x.creglementid == Entity.creglementid || x.multipleid == Entity.multipleid).OrderBy(x => x.creglementid)));
                }
                Mystate = Listedets.Any();
                this.RaisePropertyChanged(vm => vm.Mystate);
            }
            catch { }
        }

        public long? Myreglementid
        {
            get { return _Myreglementid; }
            set
            {
                if (_Myreglementid == value) return;
                _Myreglementid = value;
                this.RaisePropertyChanged(x => x.Myreglementid);
            }
        }

        /// <summary>
        /// Group key shown for this payment. OnEntityChanged sets it to Entity.multipleid when that
        /// is positive, and to the payment's own creglementid otherwise.
        /// </summary>
        public long Mymultipleid { get; set; }

        /// <summary>
        /// The getter recomputes the flag from IsNew() on every read, so the value seen by bindings
        /// always follows whether the entity is persisted, whatever was last assigned.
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
                if (_Isedit == value) return;
                _Isedit = value;
                this.RaisePropertyChanged(x => x.Isedit);
            }
        }

        public bool IUpdateDate { get; set; }

        public IEntitiesViewModel<devise> Lookupdevises
        {
            // The DevExpress base helper creates this lookup over the devises set and returns it
            // for binding. Selecteddevise is kept separately here and is not copied into Entity by
            // any method of this class.
            get { return GetLookUpEntitiesViewModel((creglementViewModel x) => x.Lookupdevises, x => x.devises); }
        }
        public devise? Selecteddevise
        {
            get => selecteddevise;
            set
            {
                if (selecteddevise == value) return;
                selecteddevise = value;
                RaisePropertyChanged(x => x.Selecteddevise);
            }
        }
        [Command]
        public void AutoCompleteLoaded(object obj)
        {
            // Hooks CustomFilter into the Syncfusion text box passed as the command parameter. Any
            // other object is ignored.
            var autoCompleteBox = obj as Syncfusion.Windows.Controls.Input.SfTextBoxExt;
            if (autoCompleteBox != null)
            {
                autoCompleteBox.Filter = CustomFilter;
            }
        }

        private ObservableCollection<string> agenceCollection;

        /// <summary>
        /// Case-insensitive substring match for string suggestions: the search "cen" matches
        /// "Agence Centre". Non-string items never match, and a null search makes ToLower throw,
        /// which the catch turns into false.
        /// </summary>
        public bool CustomFilter(string search, object item)
        {
            try
            {
                if ((item as string) != null)
                {
                    if ((item as string).ToLower().Contains(search.ToLower()))
                    {
                        return true;
                    }
                }
            }
            catch { return false; }
            return false;


        }

        public ObservableCollection<string> AgenceCollection
        {
            get
            {
                if (agenceCollection == null)
                {
                    // Built once, on first read, from every distinct non-empty agencereglement
                    // stored in creglements. Names typed into later payments appear only after the
                    // collection is reassigned or the view model is recreated.
                    agenceCollection = new ObservableCollection<string>((mycontext.creglements.Where(x => !string.IsNullOrEmpty(x.agencereglement)).Select(x => x.agencereglement).Distinct()).ToList());

                }
                return agenceCollection;
            }
            set
            {
                agenceCollection = value;
                this.RaisePropertyChanged(vm => vm.AgenceCollection);
            }
        }

        private bool islockedavoir;
        /// <summary>
        /// Re-entrancy guard shared by both item handlers, Affectautodocument, Affectdocument and
        /// remplir_gridreglementdet. While it is true, item PropertyChanged events are ignored, so
        /// bulk changes to iselected or montantaffecte do not each recompute totals or move
        /// Montantrs.
        /// </summary>
        private bool islockedreglement;

        /// <summary>
        /// Attaches the avoir handler to items arriving in NewItems and detaches it from items
        /// listed in OldItems, so every avoir in the list reports its edits.
        /// </summary>
        private void Itemsavoir_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.NewItems != null)
                {
                    foreach (var i in e.NewItems)

                        ((Detailreglements)i).PropertyChanged += NewItemavoir_PropertyChanged;
                }
                if (e.OldItems != null)
                {
                    foreach (var i in e.OldItems)

                        ((Detailreglements)i).PropertyChanged -= NewItemavoir_PropertyChanged;
                }
            }
            catch { }
        }

        /// <summary>
        /// Does the same for document items with NewItem_PropertyChanged. Unlike the avoir version
        /// there is no try block, so a non-Detailreglements item would throw from here.
        /// </summary>
        private void Itemsreglement_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (var i in e.NewItems)

                    ((Detailreglements)i).PropertyChanged += NewItem_PropertyChanged;
            }
            if (e.OldItems != null)
            {
                foreach (var i in e.OldItems)

                    ((Detailreglements)i).PropertyChanged -= NewItem_PropertyChanged;
            }
        }
        /// <summary>
        /// Ticking an avoir pre-fills its allocated amount with its full resteapaye, and any
        /// property change on an avoir then recomputes totals. The lock is raised before that
        /// assignment so the montantaffecte change it causes does not re-enter here. The handler is
        /// ignored outside entry mode (Mystate false) and while another bulk edit holds the lock.
        /// </summary>
        private void NewItemavoir_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (islockedreglement) { return; }
            if (Mystate == false) { return; }
            var c = sender as Detailreglements;
            if (c != null)
            {
                islockedreglement = true;

                if (c.iselected == true)
                    if (e.PropertyName == "iselected")
                    {
                        c.montantaffecte = c.resteapaye;
                    }
                calcultotal();
            }
            islockedreglement = false;

        }

        /// <summary>
        /// When an item is ticked and its retenue was already paid (rspaye &gt; 0), the full
        /// resteapaye is allocated. Otherwise, with ISRS on, the retenue is left out of the
        /// allocation and added to Montantrs instead. Example: resteapaye 1000, rs 15, rspaye 0 and
        /// ISRS on give montantaffecte 985 and Montantrs +15. Unticking with ISRS on removes rs
        /// again; montantaffecte keeps its value but stops counting, because calcultotal sums only
        /// ticked items.
        /// </summary>
        private void NewItem_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (islockedreglement) { return; }
            if (Mystate == false) { return; }
            var c = sender as Detailreglements;
            if (c != null)
            {
                islockedreglement = true;

                if (e.PropertyName == "iselected")
                {
                    if (c.iselected == true)
                    {
                        if (c.rspaye > 0)
                        {
                            c.montantaffecte = c.resteapaye;
                        }
                        else
                        {
                            if (ISRS)
                            {
                                c.montantaffecte = c.resteapaye - c.rs;
                            }
                            else
                            {
                                c.montantaffecte = c.resteapaye;
                            }
                        }
                        if (ISRS)
                        {
                            if (c.rspaye == 0)
                            {
                                // The Montantrs setter then recomputes Montantglobal as Montantnet
                                // + Montantrs + Totalavoir, so the header total grows by the same
                                // rs.
                                Montantrs += c.rs;
                            }
                        }

                    }
                    else
                    if (ISRS)
                    {
                        if (c.rspaye == 0)
                        {
                            Montantrs -= c.rs;
                            // The floor at zero keeps the retenue total from going negative when
                            // more rs is removed than had been added.
                            if (Montantrs < 0) { Montantrs = 0; }
                        }
                    }

                }
                calcultotal();
            }
            islockedreglement = false;
        }

        /// <summary>
        /// Set only while calcultotal or Affectautodocument write Montantnet. During those
        /// recomputes the Montantnet setter skips its Montantrs back-adjustment, so a recompute
        /// never changes the retenue typed by the user.
        /// </summary>
        private bool ischangetotal;
        private decimal montantglobal;

        /// <summary>
        /// For a new payment: Totalaffect is the sum of the ticked items' montantaffecte;
        /// Montantnet is that sum minus the ticked avoirs (when Showavoir); Totalaffectgeneral =
        /// Totalaffect + Montantrs; Resteaffect = Montantnet - Totalaffect. Example: items 100 and
        /// 50 ticked, no avoir, Montantrs 5 give Montantnet 150, Montantglobal 155,
        /// Totalaffectgeneral 155 and Resteaffect 0. Exceptions are shown in a message box, and
        /// ischangetotal is cleared in the finally either way.
        /// </summary>
        private void calcultotal()
        {
            try
            {
                ischangetotal = true;
                var C = itemsreglement.Where(x => x.iselected).Sum(x => x.montantaffecte);
                Totalavoir = 0;
                if (Showavoir) Totalavoir = itemsavoir.Where(x => x.iselected).Sum(x => x.montantaffecte);
                Totalaffect = C;
                if (Resteaffect < 0) Resteaffect = 0;
                if (IsNew())
                {
                    Montantnet = C - Totalavoir;
                }
                if (IsNew())
                {
                    Totalaffectrs = Montantrs;
                    Totalaffectgeneral = Totalaffect + Montantrs;
                    Resteaffect = Montantnet - Totalaffect;
                }
                else
                {
                    // A saved payment is not re-derived from the items. Its stored montantnet and
                    // montantrs are shown as they are, and nothing is left to allocate.
                    Totalaffect = Entity.montantnet;
                    Totalaffectrs = Entity.montantrs;
                    Totalaffectgeneral = Totalaffect + Totalaffectrs;
                    Resteaffect = 0;
                    // Switching ISRS off here also zeroes Montantrs through the ISRS setter. The
                    // item deselection in that setter runs only for new payments, so it does not
                    // apply here.
                    ISRS = Montantrs > 0;
                }

            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            finally
            {
                ischangetotal = false;
            }



        }
        private bool _MyRead;
        private bool _Valideretenue;
        public bool MyRead
        {
            get { return _MyRead; }
            set
            {
                _MyRead = value;
                this.RaisePropertyChanged(vm => vm.MyRead);
            }
        }

        public bool Valideretenue
        {
            get { return _Valideretenue; }
            set
            {
                _Valideretenue = value;
                this.RaisePropertyChanged(vm => vm.Valideretenue);
            }
        }
        /// <summary>
        /// Each assignment also sets MyRead to the opposite value, so read-only bindings follow the
        /// editable state without being updated separately.
        /// </summary>
        public bool Mystate
        {
            get { return _Mystate; }
            set
            {
                _Mystate = value;
                this.RaisePropertyChanged(vm => vm.Mystate);
                MyRead = !Mystate;
                this.RaisePropertyChanged(vm => vm.MyRead);
            }
        }
        /// <summary>
        /// The setter raises no notification. Selectedmode writes the backing field and raises the
        /// change itself.
        /// </summary>
        public bool Showinfocheque
        {
            get { return _showinfocheque; }
            set
            {
                _showinfocheque = value;
            }
        }
        private bool _ISRS;
        /// <summary>
        /// Switching ISRS off zeroes Montantrs, which recomputes Montantglobal. For a new payment
        /// any change also zeroes and unticks every ticked document, so allocations are redone
        /// under the new retenue rule. Each of those edits passes through NewItem_PropertyChanged;
        /// with ISRS now on, an untick there subtracts the item's unpaid rs from Montantrs.
        /// </summary>
        public bool ISRS
        {
            get { return _ISRS; }
            set
            {
                if (_ISRS == value) return;
                _ISRS = value;
                this.RaisePropertyChanged(vm => vm.ISRS);
                try
                {
                    if (ISRS == false)
                    {
                        Montantrs = 0;
                    }
                    if (IsNew())
                    {


                        foreach (var t in itemsreglement.Where(x => x.iselected))
                        {
                            t.montantaffecte = 0;
                            t.iselected = false;
                        }
                    }
                }
                catch { }

            }
        }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
        public bool Showtypefacture
        {
            get { return _Showtypefacture; }
            set
            {
                _Showtypefacture = value;
                this.RaisePropertyChanged(vm => vm.Showtypefacture);
            }
        }
        private ObservableCollection<Detailreglements> _Selected = new ObservableCollection<Detailreglements>();
        /// <summary>
        /// After the base bookkeeping, a parent releveclientViewModel is asked to RefreshClient
        /// with this entity through dynamic dispatch, so that call is resolved only at run time.
        /// Myclientid is then set to 0 and back so every binding on the client re-reads, and a new
        /// entity gets the chosen client's employee again. The catch swallows any failure after the
        /// base save.
        /// </summary>
        protected override void OnEntitySaved(long primaryKey, creglement entity, bool isNewEntity)
        {
            base.OnEntitySaved(primaryKey, entity, isNewEntity);
            try
            {
                if (ParentViewModel != null)
                {
                    if (ParentViewModel is releveclientViewModel)
                    {
                        dynamic my = null;
                        my = ((ISupportParentViewModel)this).ParentViewModel;
                        my.RefreshClient(Entity);
                    }
                }
                if (Myclientid > 0)
                {
                    var a = Myclientid;
                    // Going through 0 is needed because the setter ignores an unchanged value. The
                    // first step also briefly writes Entity.clientid = 0, and each step re-queries
                    // the client.
                    Myclientid = 0;
                    this.RaisePropertyChanged(x => x.Myclientid);
                    Myclientid = a;
                    this.RaisePropertyChanged(x => x.Myclientid);
                    if (IsNew()) { if (Selectedclient != null) { Entity.employeeid = Selectedclient.employeeid; this.RaisePropertyChanged(x => x.Entity); } }
                }

               

            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Runs whenever the base loads or replaces Entity. A new entity is editable (Mystate
        /// true). A persisted one is mirrored into the My* properties, whose setters write the
        /// values back into Entity, and its stored amounts are copied into the totals.
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();

                Mystate = IsNew();
                Valideretenue = mydbinit.IScontrolretenue;
                // The invoice-type selector shows only when a type setting exists (typefactureid >
                // 0) and the current payment type is 0 (Facture).
                Showtypefacture = (mydbinit.typefactureid > 0 && SelectedType != null && SelectedType.typeid == 0);
                this.RaisePropertyChanged(vm => vm.Showtypefacture);
                this.RaisePropertyChanged(vm => vm.Valideretenue);
                this.RaisePropertyChanged(vm => vm.Mystate);

                if (Entity != null && Repository.HasPrimaryKey(Entity))
                {
                    // EditOrder acts only on parameter 1, so 0 here leaves the attachment frame
                    // untouched.
                    EditOrder(0);
                    // A saved payment stays editable only when Listedets already holds rows. Until
                    // remplirgriddet has filled it, the screen opens read-only.
                    Mystate = Listedets != null && Listedets.Any();
                    this.RaisePropertyChanged(vm => vm.Mystate);
                    Isedit = !IsNew();
                    this.RaisePropertyChanged(vm => vm.Isedit);
                    Mymultipleid = Entity.multipleid > 0 ? Entity.multipleid : Entity.creglementid;
                    this.RaisePropertyChanged(vm => vm.Myreglementid);
                    Myclientid = Entity.clientid;
                    this.RaisePropertyChanged(vm => vm.Myclientid);

                    Mymodeid = Entity.modereglementid;
                    this.RaisePropertyChanged(vm => vm.Mymodeid);

                    Mytypeid = Entity.typeid;
                    this.RaisePropertyChanged(vm => vm.Mytypeid);

                    Myagencebid = Entity.agencebid;
                    this.RaisePropertyChanged(vm => vm.Myagencebid);

                    Mystatusid = Entity.statusreglementid;
                    this.RaisePropertyChanged(vm => vm.Mystatusid);

                    // Montantglobal is set first, but the Montantrs and Montantnet setters
                    // recompute it as Montantnet + Montantrs + Totalavoir whenever their value
                    // changes. With montantnet 120, montantrs 5 and no avoir it ends at 125. Only
                    // when neither value changes does Entity.montant stay shown.
                    Montantglobal = Entity.montant;
                    Montantrs = Entity.montantrs;
                    Montantnet = Entity.montantnet;
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Setting Entity to null and back makes the base raise its entity change, so bindings
        /// re-read every field, and RaisePropertiesChanged then refreshes every property of this
        /// view model.
        /// </summary>
        private void ChildViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            var item = Entity;
            Entity = null;
            Entity = item;
            RaisePropertiesChanged();
        }
        public int SelectedIndex { get; set; }


        /// <summary>
        /// Calls the base saved hook directly, skipping this class's parent and client refresh,
        /// then reloads the entity from storage and returns to the first tab (SelectedIndex 0). A
        /// null Entity throws, and the catch leaves everything as it was.
        /// </summary>
        public void myrefresh()
        {
            try
            {


                base.OnEntitySaved(Entity.creglementid, Entity, false);
                LoadEntityByKey(Entity.creglementid);
                SelectedIndex = 0;
                this.RaisePropertyChanged(vm => vm.SelectedIndex);

            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Works only for saved payments. Clearing Loadedpiece lets EditOrder(1) navigate the
        /// attachment frame again, and the view then switches to tab index 1.
        /// </summary>
        [Command]
        public void Validerretenue(object obj)
        {
            try
            {
                if (IsNew()) { return; }
                Loadedpiece = false;
                EditOrder(1);
                SelectedIndex = 1;
                this.RaisePropertyChanged(vm => vm.SelectedIndex);

            }
            catch { }
        }
        /// <summary>
        /// This save path calls base.SaveCore directly, so the validations, amount derivation and
        /// retenue image handling of the SaveCore override do not run here. With exactly one loaded
        /// document, its id goes to Entity.documentid whether ticked or not. With more, the entity
        /// is saved and reloaded, and one creglementdet per ticked document is added with montant =
        /// montantaffecte.
        /// </summary>
        [Command]
        public void Savereglement(object obj)
        {
            try
            {
                if (Selectedclient != null) { Entity.clientid = Selectedclient.clientid; }
                if (Selectedstatus != null) { Entity.statusreglementid = Selectedstatus.statusreglementid; }
                if (Selectedmode != null) { Entity.modereglementid = Selectedmode.modereglementid; }
                if (IsNew())
                {
                    Entity.siteid = mydbinit.mysite.siteid;
                    Entity.typeid = SelectedType.typeid;
                }
                if (itemsreglement.Count == 1)
                {
                    Entity.documentid = itemsreglement.FirstOrDefault().id;
                    base.SaveCore();

                }
                else if (itemsreglement.Count > 1)
                {
                    if (!base.SaveCore()) return;
                    // Reloading by key after the save gives Entity the generated creglementid that
                    // the detail rows reference.
                    LoadEntityByKey(Repository.GetPrimaryKey(Entity));
                    var creglementid = Entity.creglementid;
                    // The detail rows go through their own context and transaction, so a failure
                    // rolls back only those rows; the payment itself has already been saved by
                    // then.
                    using (departmentContext ctxx = new())
                    {
                        try
                        {
                            ctxx.Database.BeginTransaction();
                            foreach (var dd in itemsreglement.Where(x => x.iselected))
                            {
                                ctxx.creglementdets.Add(new creglementdet { creglementid = creglementid, typeid = Entity.typeid, documentid = dd.id, montant = dd.montantaffecte });
                            }
                            ctxx.SaveChanges();
                            ctxx.Database.CommitTransaction();
                        }
                        catch (Exception ex) { ctxx.Database.RollbackTransaction(); MessageBox.Show(ex.Message); }
                    }
                }
                else
                {
                    base.SaveCore();
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }

        }
        /// <summary>
        /// Scanned retenue image that the scan dialog captures during SaveCore. It is reset to null
        /// at the start of every save and attached as a piecejointe after a successful one.
        /// </summary>
        public virtual byte[] Myimage { get; set; }
        /// <summary>
        /// Validates the payment and, for a new one, derives the stored amounts and decides how
        /// allocations are kept: zero or one document goes on the entity itself (documentid and
        /// documentavid), several go into creglementdet rows. An existing payment gets only the
        /// validations and the retenue check before the base save. Returns true only when the base
        /// save succeeded and, where used, the detail-row transaction committed; any exception in
        /// the outer block ends in false with no message.
        /// </summary>
        protected override bool SaveCore()
        {
            bool vv=false;
            try
            {
                // A negative retenue is refused only on a new payment whose retenue column is
                // shown and switched on.
                if(IsNew() && ShowRS && ISRS && Montantrs <0) {
                    DXMessageBox.Show("Montant retenue non valide");
                    return false;
                }
                // Modes 2 and 3 require numero, agencereglement and raisonreglement to be
                // non-empty before any save, new or existing.
                if (Entity.modereglementid >= 2 && Entity.modereglementid <= 3)
                {
                    if (string.IsNullOrEmpty(Entity.numero) || string.IsNullOrEmpty(Entity.agencereglement) || string.IsNullOrEmpty(Entity.raisonreglement))
                    {
                        DXMessageBox.Show("Les champs : Numero ,Propriétaire et Banque Sont obligatoire !",
                             DXMessageBox.MessageBoxType.Error);
                        return false;
                    }
                }
                Myimage = null;
                // The retenue control applies only when it is enabled in mydbinit and ISRS is on.
                // A payment whose stored row already has retenuevalide true skips the check on
                // later saves.
                if (mydbinit.IScontrolretenue)
                {
                    if (ISRS)
                    {
                        string stringmessage = $@"Retenue non validé  Voulez vous continuer ? ";
                        bool showverif = true;
                        if (!IsNew())
                        {
                            var CC = (mycontext.creglements.Where(x => x.creglementid == Entity.creglementid)).FirstOrDefault();
                            if (CC != null)
                            {
                                if (CC.retenuevalide == true) { showverif = false; }
                            }
                        }
                        if (showverif == true)
                        {
                            // When the retenue is flagged as valid, a scan is mandatory: the
                            // Closed handler of the modal scan view copies its image, and no image
                            // means the save is refused. Without the flag, the user must answer
                            // Yes to save an unvalidated retenue.
                            if (Entity.retenuevalide)
                            {
                                Galvalia.Views.scanretenueView scanretenueview = new Galvalia.Views.scanretenueView();
                                scanretenueview.WindowState = System.Windows.WindowState.Maximized;
                                scanretenueview.Closed += delegate
                                {
                                    Myimage = scanretenueview.Myimage;
                                };
                                scanretenueview.ShowDialog();
                                if (Myimage == null)
                                {
                                    DXMessageBox.Show("Scan Retenue non valide");
                                    return false;
                                }
                                Entity.retenuevalide = true;
                            }
                            else
                            if (DXMessageBox.Show("Attention", stringmessage, MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                                return false;
                        }
                    }
                }
                // A saved payment keeps its stored amounts and allocation; only the base save runs
                // for it.
                if (IsNew() == false)
                {
                    return base.SaveCore();
                }
                else
                {
                    // A new payment needs a positive net amount. Zero or a negative value returns
                    // false with no message.
                    if (Montantnet <= 0) { return false; }
                    // bcalcul is the value mycalcul.Count returns for ticked documents with a
                    // positive amount. The branches below treat 1 as a single allocation and
                    // larger values as several.
                    var bcalcul = mycalcul.Count(itemsreglement.Where(x => x.iselected && x.montantaffecte > 0));
                    // When nothing is allocated and the type is not 4 (Acomptesursolde),
                    // Affectdocument spreads Montantnet + Totalavoir automatically and the count
                    // is taken again.
                    if (bcalcul == 0 && SelectedType.typeid != 4)
                    {
                        Affectdocument(null);
                        bcalcul = mycalcul.Count(itemsreglement.Where(x => x.iselected && x.montantaffecte > 0));
                    }
                    // Something must be allocated or left as acompte, except for type 4, which
                    // carries no documents.
                    if (Totalaffect +Acomptesursolde <= 0 && SelectedType.typeid != 4) { DXMessageBox.Show("Affectation non valide"); return false; }
                    // With retenue on, allocation plus retenue must equal Montantglobal, and one
                    // automatic re-allocation is tried before refusing. Example: Montantglobal
                    // 1515 with Totalaffect 1500 and Montantrs 15 passes; Totalaffect 1490
                    // triggers the retry.
                    if (ShowRS && ISRS && Totalaffectgeneral!=Montantglobal)
                    {
                        Affectdocument(null);
                        bcalcul = mycalcul.Count(itemsreglement.Where(x => x.iselected && x.montantaffecte > 0));
                        if (Totalaffectgeneral != Montantglobal) { DXMessageBox.Show("Affectation non valide"); return false; }
                        
                    }
                    // Avoirs may not exceed the whole payment amount.
                    if (Totalavoir > Montantglobal && Showavoir) { DXMessageBox.Show("Affectation avoir non valide"); return false; }

                    var acalcul = 0;
                    // Type 4 stores only the net amount with no retenue. With avoirs: montantav =
                    // Totalavoir, montant = Montantglobal - Totalavoir, and montantnet = that
                    // minus Montantrs; global 155, avoir 30 and retenue 5 give montant 125 and
                    // montantnet 120. Otherwise montant = Montantglobal + Acomptesursolde and
                    // montantnet = Montantnet + Acomptesursolde.
                    if (SelectedType.typeid == 4)
                    {
                        Entity.montant = Montantnet;
                        Entity.montantrs =0;
                        Entity.montantnet = Montantnet;
                    }
                    else
                    if (Showavoir && Totalavoir >0)
                    {
                        acalcul = mycalcul.Count(itemsavoir.Where(x => x.iselected));
                        Entity.montantav = Totalavoir;
                        Entity.montant = Montantglobal-Totalavoir;
                        Entity.montantrs = Montantrs;
                        Entity.montantnet = Montantglobal- Totalavoir - Montantrs;
                    }
                    else
                    {
                        Entity.montant = Montantglobal+Acomptesursolde;
                        Entity.montantrs = Montantrs;
                        Entity.montantnet = Montantnet+Acomptesursolde;
                    }
                    // Lookups chosen in the view override whatever the My* setters had written
                    // into these Entity fields.
                    if (Selectedclient != null) { Entity.clientid = Selectedclient.clientid; }
                    if (Selectedstatus != null) { Entity.statusreglementid = Selectedstatus.statusreglementid; }
                    if (Selectedmode != null) { Entity.modereglementid = Selectedmode.modereglementid; }
                    if (Selectedagence != null) { Entity.agencebid = Selectedagence.agencebid; }
                    bool novo = IsNew();
                    if (novo)
                    {
                        Entity.siteid = mydbinit.mysite.siteid;
                        Entity.typeid = SelectedType.typeid;
                        Entity.userid = mydbinit.userid;
                    }
                    // Whatever Montantnet exceeds the ticked allocations becomes Acomptesursolde.
                    // Montantnet 2000 with 1800 allocated leaves 200.
                    if (itemsreglement.Where(x => x.iselected && x.montantaffecte > 0).Sum(x => x.montantaffecte) <Montantnet)
                    {
                        Acomptesursolde =Montantnet - itemsreglement.Where(x => x.iselected && x.montantaffecte > 0).Sum(x => x.montantaffecte);
                    }
                    // A single document still needs detail rows when more than one avoir is
                    // involved or an acompte remains. bcalcul is then raised to 5, which takes the
                    // multi-document branch below.
                    if (bcalcul == 1 )
                    {
                        if (acalcul>1) { bcalcul = 5; }
                        if (Acomptesursolde >0) { bcalcul = 5; }
                    }
                    // nonaffecte stores the unallocated remainder on the entity itself, whichever
                    // branch follows.
                    Entity.nonaffecte = Acomptesursolde;
                    // Single allocation: the document id, and the avoir id when one is ticked, are
                    // stored on the entity, and no detail rows are written.
                    if (bcalcul == 1)
                    {
                        Entity.documentid = itemsreglement.Where(x => x.iselected && x.montantaffecte > 0).FirstOrDefault().id;
                        if (acalcul > 0)
                        {
                            Entity.documentavid = itemsavoir.Where(x => x.iselected && x.montantaffecte > 0).FirstOrDefault().id;
                        }
                        vv = base.SaveCore();
                        // When the entity was not new, any detail rows left from an earlier
                        // multi-document allocation are deleted, so documentid becomes the only
                        // allocation.
                        if (novo == false)
                        {
                            using (departmentContext ctx = new departmentContext())
                            {
                                if (ctx.creglementdets.Where(x => x.creglementid == Entity.creglementid).FirstOrDefault() != null)
                                {
                                    try

                                    {
                                        ctx.Database.BeginTransaction();
                                        ctx.Database.ExecuteSqlRaw("delete from creglementdets where creglementid={0}", Entity.creglementid);
                                        ctx.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        ctx.Database.RollbackTransaction();
                                    }
                                }
                            }
                        }
                    }
                    else
                    if (bcalcul > 1)
                    {
                        // Several allocations: documentid is 0 and the split lives in
                        // creglementdet rows. They are written after the entity is saved and
                        // reloaded, so its generated id is known.
                        Entity.documentid = 0;

                        decimal utilisetoutret = 0;
                        // The assignment inside the condition records the base save result in vv,
                        // and detail rows are written only when that save succeeded.
                        if (vv = base.SaveCore())
                        {
                            LoadEntityByKey(Repository.GetPrimaryKey(Entity));
                            var creglementid = Entity.creglementid;
                            using (departmentContext ctx = new departmentContext())
                            {
                                try
                                {
                                    ctx.Database.BeginTransaction();
                                    if (novo == false)
                                    {
                                        ctx.Database.ExecuteSqlRaw("delete from creglementdets where creglementid={0}", Entity.creglementid);
                                    }
                                    if (acalcul > 0)
                                    {
                                        // Ids of documents already paired with an avoir, so each
                                        // document absorbs at most one avoir.
                                        var idavdet = new List<long>();
                                        foreach (var dd in itemsavoir.Where(x => x.iselected && x.montantaffecte > 0))
                                        {
                                            // Each ticked avoir is paired with the first ticked
                                            // document whose allocation plus rs covers the avoir.
                                            // The row stores montant = allocation + retenue used -
                                            // avoir. Example: a document allocated 985 with unpaid
                                            // rs 15 and an avoir of 30 give montant 970, montantrs
                                            // 15, montantav 30. An avoir that no document covers
                                            // gets no row.
                                            var av = itemsreglement.Where(x => (x.iselected && ((x.montantaffecte + x.rs) >= dd.montantaffecte) && !idavdet.Contains(x.id)))
                                                .FirstOrDefault();
                                            if (av != null)
                                            {
                                                if (ISRS && Entity.montantrs > 0 && av.rspaye == 0)
                                                {
                                                    utilisetoutret = av.rs;
                                                }
                                                else
                                                {
                                                    utilisetoutret = 0;
                                                }
                                                ctx.creglementdets.Add(new creglementdet { creglementid = creglementid, typeid = Entity.typeid, documentid = av.id, montant = av.montantaffecte+ utilisetoutret-dd.montantaffecte, montantrs = utilisetoutret, montantav = dd.montantaffecte, documentavid=dd.id });
                                                idavdet.Add(av.id);
                                            }

                                        }
                                        // The remaining documents consume the payment in list
                                        // order. totalamount starts at Montantglobal and totalret
                                        // at Montantrs; each row's amount is capped by what is
                                        // left, its retenue by the remaining totalret, and amount
                                        // plus retenue may not exceed resteapaye.
                                        var totalret = Montantrs;
                                        var totalamount = Montantglobal;
                                        foreach (var dd in itemsreglement.Where(x => x.iselected && x.montantaffecte > 0 && !idavdet.Contains(x.id)))
                                        {
                                            utilisetoutret = 0;
                                            decimal g = dd.montantaffecte;
                                            if (g > totalamount)
                                            {
                                                g = totalamount;
                                            }
                                            if (ISRS && ShowRS)
                                            {

                                                if (ISRS && Entity.montantrs > 0 && dd.rspaye == 0)
                                                {
                                                    utilisetoutret = dd.rs;
                                                }
                                                else
                                                {
                                                    utilisetoutret = 0;
                                                }
                                                if (totalret - utilisetoutret < 0)
                                                {
                                                    utilisetoutret = totalret;
                                                }
                                                totalret -= utilisetoutret;
                                                if (g + utilisetoutret > dd.resteapaye)
                                                {
                                                    g = dd.resteapaye - utilisetoutret;
                                                }
                                            }
                                            totalamount -= g;
                                            // The stored montant includes the retenue, which
                                            // remplir_gridreglementdet(0) subtracts again when it
                                            // rebuilds montantaffecte.
                                            ctx.creglementdets.Add(new creglementdet { creglementid = creglementid, typeid = Entity.typeid, documentid = dd.id, montant = g + utilisetoutret, montantrs = utilisetoutret });
                                        }
                                        if (Acomptesursolde >0)
                                        {
                                            // The unallocated remainder is stored as a type-4 row
                                            // with documentid 0, which remplir_gridreglementdet(0)
                                            // reads back into Acomptesursolde.
                                            ctx.creglementdets.Add(new creglementdet { creglementid = creglementid, typeid = 4, documentid = 0, montant =Acomptesursolde, montantrs = 0 });
                                        }
                                    }
                                    else
                                    {
                                        var totalret = Montantrs;
                                        var totalamount = Montantglobal;

                                        // Same allocation without avoirs. Example with retenue on:
                                        // Montantglobal 1515 and Montantrs 15; document A
                                        // allocated 985, unpaid rs 15, resteapaye 1000 gives a row
                                        // of 1000 with montantrs 15; document B allocated 515, rs
                                        // 0, gives a row of 515.
                                        foreach (var dd in itemsreglement.Where(x => x.iselected && x.montantaffecte > 0))
                                        {
                                            utilisetoutret = 0;
                                            decimal g = dd.montantaffecte;
                                            if (g > totalamount)
                                            {
                                                g = totalamount;
                                            }
                                            if (ISRS && ShowRS)
                                            {

                                                if (ISRS && Entity.montantrs > 0 && dd.rspaye == 0)
                                                {
                                                    utilisetoutret = dd.rs;
                                                }
                                                else
                                                {
                                                    utilisetoutret = 0;
                                                }
                                                if (totalret - utilisetoutret < 0)
                                                {
                                                    utilisetoutret = totalret;
                                                }
                                                totalret -= utilisetoutret;
                                                if (g + utilisetoutret > dd.resteapaye)
                                                {
                                                    g = dd.resteapaye - utilisetoutret;
                                                }
                                            }
                                            totalamount -= g;
                                            ctx.creglementdets.Add(new creglementdet { creglementid = creglementid, typeid = Entity.typeid, documentid = dd.id, montant = g + utilisetoutret, montantrs = utilisetoutret });
                                        }
                                        if (Acomptesursolde > 0)
                                        {
                                            ctx.creglementdets.Add(new creglementdet { creglementid = creglementid, typeid = 4, documentid = 0, montant = Acomptesursolde, montantrs = 0 });
                                        }
                                    }
                                    // All detail rows commit together. On failure they are rolled
                                    // back, the message is shown and false is returned, while the
                                    // payment row saved above stays stored.
                                    ctx.SaveChanges();
                                    ctx.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    ctx.Database.RollbackTransaction();
                                    MessageBox.Show(ex.Message);
                                    vv = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // No allocated document (type 4 included): the payment is saved with
                        // documentid 0 and no detail rows.
                        Entity.documentid = 0;
                        if (vv = base.SaveCore())
                        {

                            if (novo == false)
                            {
                                using (departmentContext ctx = new departmentContext())
                                {
                                    if (ctx.creglementdets.Where(x => x.creglementid == Entity.creglementid).FirstOrDefault() != null)
                                    {
                                        try

                                        {
                                            ctx.Database.BeginTransaction();
                                            ctx.Database.ExecuteSqlRaw("delete from creglementdets where creglementid={0}", Entity.creglementid);
                                            ctx.Database.CommitTransaction();
                                        }
                                        catch (Exception ex)
                                        {
                                            ctx.Database.RollbackTransaction();
                                        }
                                    }
                                }
                            }
                        }

                    }

                }
                // After a successful save, the allocation grid is rebuilt from what was stored.
                if (vv)
                {
                    try
                    {
                        remplir_gridreglementdet(0);
                        if (mydbinit.IScontrolretenue && ISRS && Myimage != null) {
                            using (departmentContext ctx = new departmentContext())
                            {
                                // The attachment is linked to this client's payment with the
                                // highest creglementid.
                                var lastrecu = ctx.creglements.Where(x => x.clientid == Myclientid).OrderByDescending(x => x.creglementid).FirstOrDefault();

                                if (lastrecu == null) {return vv; }
                                // When that payment points at a single document, that cfacture is
                                // flagged retenuevalide by raw SQL (ExecuteSqlRaw passes {0} as a
                                // parameter) and the image is attached, both in one transaction.
                                // Otherwise only the image is attached, with the documentid as
                                // stored.
                                if (lastrecu.documentid > 0)
                                {
                                    try {
                                        ctx.Database.BeginTransaction();
                                        ctx.Database.ExecuteSqlRaw("update cfactures set retenuevalide=true where cfactureid={0}", lastrecu.documentid);
                                        ctx.SaveChanges();
                                        ctx.piecejointes.Add(new piecejointe
                                        {
                                            clientid = Entity.clientid,
                                            typeid = 500,

                                            libelle = "Retenue",
                                            image = Myimage,
                                            documentid = lastrecu.documentid,
                                            reglementid = lastrecu.creglementid,
                                        });
                                        ctx.SaveChanges();
                                        ctx.Database.CommitTransaction();
                                    } 
                                    catch(Exception ex)
                                    {ctx.Database.RollbackTransaction();
                                    }
                                }
                                else
                                {
                                    ctx.piecejointes.Add(new piecejointe
                                    {
                                        clientid = Entity.clientid,
                                        typeid = 500,

                                        libelle = "Retenue",
                                        image = Myimage,
                                        documentid = lastrecu.documentid,
                                        reglementid = lastrecu.creglementid,
                                    });
                                    ctx.SaveChanges();
                                }

                            }
                        }
                    }
                    catch (Exception ex) { }
                }


            }
            catch (Exception ex) { }
            return vv;
        }
        public ObservableCollection<Detailreglements> Selected { get; set; }
        /// <summary>
        /// Rebuilds the grid from the stored allocations (mode 0), replacing any unsaved selection.
        /// </summary>
        [Command]
        public void Afficherdocument(object obj)
        {
            try
            {
                remplir_gridreglementdet(1);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Header total. The Montantrs and Montantnet setters keep it at Montantnet + Montantrs +
        /// Totalavoir, and SaveCore compares it with Totalaffectgeneral when retenue is on.
        /// </summary>
        public decimal Montantglobal
        {
            get { return montantglobal; }
            set
            {
                if (montantglobal != value)
                {
                    montantglobal = value;
                   this.RaisePropertyChanged(x=>x.Montantglobal);
                }
            }
        }
        private decimal montantrs;
        private decimal acomptesursolde;
        /// <summary>
        /// Any change recomputes Montantglobal = Montantnet + Montantrs + Totalavoir; net 150,
        /// retenue 5 and no avoir give 155.
        /// </summary>
        public decimal Montantrs
        {
            get { return montantrs; }
            set
            {
                if (montantrs != value)
                {
                    montantrs = value;
                    this.RaisePropertyChanged(x => x.Montantrs);
                    Montantglobal = Montantnet + Montantrs + Totalavoir;
                    this.RaisePropertyChanged(x => x.Montantglobal);
                }
            }
        }
        /// <summary>
        /// Part of the payment left unallocated. remplir_gridreglementdet resets it to 0, the
        /// allocation commands set it to the leftover, and SaveCore stores it as nonaffecte.
        /// </summary>
        public decimal Acomptesursolde
        {
            get { return acomptesursolde; }
            set
            {
                if (acomptesursolde != value)
                {
                    acomptesursolde = value;
                    this.RaisePropertyChanged(x => x.Acomptesursolde);
                }
            }
        }
        private decimal montantnet;
        /// <summary>
        /// Besides recomputing Montantglobal, a user edit on a new payment with retenue on pulls
        /// Montantrs down so Montantglobal does not exceed Totalaffectgeneral. Example:
        /// Totalaffectgeneral 155, Montantrs 5, no avoir; typing 152 gives Montantglobal 157, so
        /// Montantrs becomes 155 - 152 - 0 = 3 and Montantglobal returns to 155. This is skipped
        /// while ischangetotal is set.
        /// </summary>
        public decimal Montantnet
        {
            get { return montantnet; }
            set
            {
                if (montantnet != value)
                {
                    montantnet = value;
                    this.RaisePropertyChanged(x => x.Montantnet);
                    Montantglobal = Montantnet + Montantrs + Totalavoir;
                    this.RaisePropertyChanged(x => x.Montantglobal);

                    if (!ischangetotal)
                    {
                        if (IsNew())
                        {
                            if (ISRS)
                            {
                                if (Montantglobal > Totalaffectgeneral)
                                {
                                    Montantrs = Totalaffectgeneral - Montantnet - Totalavoir;
                                    this.RaisePropertyChanged(x => x.Montantnet);
                                }

                            }
                        }
                    }


                }

            }
        }
        private decimal totalavoir;
        public decimal Totalavoir
        {
            get { return totalavoir; }
            set
            {
                if (totalavoir != value)
                {
                    totalavoir = value;
                    this.RaisePropertyChanged(x => x.Totalavoir);
                }
            }
        }
        /// <summary>
        /// Sum of the ticked documents' montantaffecte for a new payment, and Entity.montantnet for
        /// a saved one.
        /// </summary>
        private decimal totalaffect;
        public decimal Totalaffect
        {
            get { return totalaffect; }
            set
            {
                if (totalaffect != value)
                {
                    totalaffect = value;
                    this.RaisePropertyChanged(x => x.Totalaffect);
                }
            }
        }
        private decimal totalaffectrs;
        public decimal Totalaffectrs
        {
            get { return totalaffectrs; }
            set
            {
                if (totalaffectrs != value)
                {
                    totalaffectrs = value;
                    this.RaisePropertyChanged(x => x.Totalaffectrs);
                }
            }
        }
        /// <summary>
        /// Allocation plus retenue (Totalaffect + Montantrs, or the stored amounts for a saved
        /// payment).
        /// </summary>
        private decimal totalaffectgeneral;
        public decimal Totalaffectgeneral
        {
            get { return totalaffectgeneral; }
            set
            {
                if (totalaffectgeneral != value)
                {
                    totalaffectgeneral = value;
                    this.RaisePropertyChanged(x => x.Totalaffectgeneral);
                }
            }
        }

        private decimal resteaffect;
        /// <summary>
        /// Net amount not yet allocated: Montantnet - Totalaffect for a new payment, and always 0
        /// for a saved one.
        /// </summary>
        public decimal Resteaffect
        {
            get { return resteaffect; }
            set
            {
                if (resteaffect != value)
                {
                    resteaffect = value;
                    this.RaisePropertyChanged(x => x.Resteaffect);
                }
            }
        }
        /// <summary>
        /// Discards the current selection and spreads Montantnet + Totalavoir over all documents in
        /// list order. A fully covered document gets its resteapaye, minus its rs when retenue is
        /// on and that rs is unpaid; the first document not fully covered takes what is left.
        /// Example with retenue on: 1500 over A (resteapaye 1000, unpaid rs 15) and B (800) gives A
        /// 985, B 515, Montantrs 15. Anything left after the last document becomes Acomptesursolde.
        /// </summary>
        [Command]
        public void Affectautodocument(object obj)
        {
            try
            {

                decimal mymontant = Montantnet + Totalavoir;
                if (mymontant <= 0) { return; }
                // Locks the item handlers so the loop's changes do not each trigger calcultotal or
                // move Montantrs; the totals are recomputed once below.
                islockedreglement = true;
                decimal totalmontant = mymontant;
                decimal totalmontant2 = 0; decimal somme = 0;
                foreach (var j in itemsreglement)
                {
                    j.iselected = false;
                    j.montantaffecte = 0;
                }
                
                foreach (var ddr in itemsreglement)
                {
                    if (ddr.resteapaye > 0)
                    {
                        somme = totalmontant - totalmontant2;
                        if (somme >= ddr.resteapaye)
                        {
                            if (ISRS)
                            {
                                if (ddr.rs > 0)
                                {
                                    if (ddr.rspaye == 0)
                                    {
                                        somme = ddr.resteapaye - ddr.rs;
                                    }
                                    else
                                    {
                                        somme = ddr.resteapaye;
                                    }
                                }
                                else
                                {
                                    somme = ddr.resteapaye;
                                }
                            }
                            else
                            {
                                somme = ddr.resteapaye;
                            }
                        }
                        ddr.montantaffecte = somme;
                        ddr.iselected = true;
                        totalmontant2 = totalmontant2 + somme;
                    }
                    // Stops as soon as the amount is used up exactly, leaving later documents
                    // unticked.
                    if (totalmontant2 == totalmontant)
                    {
                        break;
                    }
                }
                if (totalmontant2 <totalmontant)
                {
                    Acomptesursolde = totalmontant - totalmontant2;
                }
                // Inline copy of calcultotal with one addition: for type 0 with retenue on,
                // Montantrs is reset to the sum of unpaid rs on the ticked documents.
                try
                {
                    ischangetotal = true;
                    var C = itemsreglement.Where(x => x.iselected).Sum(x => x.montantaffecte);
                    Totalavoir = 0;
                    if (Showavoir) Totalavoir = itemsavoir.Where(x => x.iselected).Sum(x => x.montantaffecte);
                    Totalaffect = C;
                    if (Resteaffect < 0) Resteaffect = 0;
                    if (IsNew()) { Montantnet = C - Totalavoir; }
                    if (IsNew() && ISRS && SelectedType.typeid == 0) { Montantrs = itemsreglement.Where(x => (x.iselected && x.rspaye == 0)).Sum(x => x.rs); }
                    if (IsNew())
                    {
                        Totalaffectrs = Montantrs;
                        Totalaffectgeneral = Totalaffect + Montantrs;
                        Resteaffect = Montantnet - Totalaffect;
                    }
                    else
                    {
                        Totalaffect = Entity.montantnet;
                        Totalaffectrs = Entity.montantrs;
                        Totalaffectgeneral = Totalaffect + Totalaffectrs;
                        Resteaffect = 0;
                        ISRS = Montantrs > 0;
                    }
                }
                catch (Exception ex) { MessageBox.Show(ex.Message); }
                finally
                {
                    ischangetotal = false;
                }

                return;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            finally
            {
                // The finally releases the lock even on the early return taken when the amount is
                // zero or negative.
                islockedreglement = false;
            }

        }
        /// <summary>
        /// Allocates Montantnet + Totalavoir. When documents are already ticked, only those are
        /// filled; when none are, it works like Affectautodocument over the whole list. Any
        /// leftover becomes Acomptesursolde, and the totals are recomputed through calcultotal.
        /// </summary>
        [Command]
        public void Affectdocument(object obj)
        {
            try
            {
                decimal mymontant = Montantnet + Totalavoir;
                if (mymontant <= 0) { return; }
                islockedreglement = true;
                decimal totalmontant = mymontant;
                decimal totalmontant2 = 0; decimal somme = 0;
                // Ticked documents with retenue on take two passes. The first hands Montantrs out
                // as each document's unpaid rs, capped by resteapaye, and parks it in dejapaye.
                // The second tops each document up to resteapaye less its retenue. Example: amount
                // 1500, Montantrs 15, ticked A with resteapaye 1000 and unpaid rs 15: pass one
                // gives A 15, pass two adds 970, so A ends at 985 and 515 stays as acompte.
                if (itemsreglement.Where(x => x.iselected).Any())
                {
                    if (ISRS)
                    {
                        foreach (var j in itemsreglement.Where(x => x.iselected))
                        {
                            if (j.resteapaye > 0)
                            {
                                j.montantaffecte = 0;
                                // dejapaye is reused here as this pass's retenue share, replacing
                                // the acompte value loaded with the document.
                                j.dejapaye = 0;
                            }
                        }
                        foreach (var ddr in itemsreglement.Where(x => x.iselected && x.resteapaye>0 && x.rspaye==0))
                        {
                            
                                somme = Montantrs - totalmontant2;
                                if (somme >= ddr.rs)
                                {
                                    somme = ddr.rs;
                                    if(somme> ddr.resteapaye)
                                {
                                    somme = ddr.resteapaye;
                                }
                                }
                                ddr.montantaffecte = somme;
                                ddr.dejapaye = somme;
                                totalmontant2 += somme;
                                if (totalmontant2 == Montantrs)
                                {
                                    break;
                                }
                           

                        }
                        // The second pass spreads only what remains after the retenue share has
                        // been taken out.
                        totalmontant-= totalmontant2;
                        somme = 0;
                        totalmontant2 = 0;
                        foreach (var ddr in itemsreglement.Where(x => x.iselected && x.resteapaye > 0))
                        {
                            somme = totalmontant - totalmontant2;
                            if (somme >= (ddr.resteapaye-ddr.dejapaye))
                            {
                                somme = ddr.resteapaye - ddr.dejapaye;
                                if (ISRS)
                                {
                                    if (ddr.rs > 0)
                                    {
                                        if (ddr.rspaye == 0)
                                        {
                                            if (ddr.dejapaye > 0) { somme -=  ddr.dejapaye; } else { somme -= ddr.rs; }
                                            
                                        }
                                       
                                    }
                                    
                                }
                            }
                            ddr.montantaffecte =ddr.montantaffecte+ somme;
                            totalmontant2 += somme;
                            if (totalmontant2 == totalmontant)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                    // Without retenue, only documents that the remaining amount covers in full are
                    // allocated, and a partly covered one stays at 0. Example: 1200 over ticked A
                    // (1000) and B (500) gives A 1000, B 0 and an acompte of 200.
                    foreach (var j in itemsreglement.Where(x => x.iselected)) { j.montantaffecte = 0; }
                    foreach (var ddr in itemsreglement.Where(x => x.iselected && x.resteapaye > 0))
                    {
                        somme = totalmontant - totalmontant2;
                        if (somme >= ddr.resteapaye)
                        {
                            somme = ddr.resteapaye;
                            ddr.montantaffecte = somme;
                            ddr.iselected = true;
                            totalmontant2 += somme;
                        }
                        if (totalmontant2 == totalmontant)
                        {
                            break;
                        }
                    }
                }
                }
                else
                {
                    // With nothing ticked, everything is cleared and the amount is allocated
                    // across all documents, the last one possibly in part, as in
                    // Affectautodocument.
                    foreach (var j in itemsreglement)
                    {
                        j.iselected = false;
                        j.montantaffecte = 0;
                    }
                    foreach (var ddr in itemsreglement.Where(x => x.resteapaye > 0))
                    {
                        somme = totalmontant - totalmontant2;
                        if (somme >= ddr.resteapaye)
                        {
                            if (ISRS)
                            {
                                if (ddr.rs > 0)
                                {
                                    if (ddr.rspaye == 0)
                                    {
                                        somme = ddr.resteapaye - ddr.rs;
                                    }
                                    else
                                    {
                                        somme = ddr.resteapaye;
                                    }
                                    
                                }
                                else
                                {
                                    somme = ddr.resteapaye;
                                }
                            }
                            else
                            {
                                somme = ddr.resteapaye;
                            }
                        }
                        ddr.montantaffecte = somme;
                        ddr.iselected = true;
                        totalmontant2 = totalmontant2 + somme;
                        if (totalmontant2 == totalmontant)
                        {
                            break;
                        }
                    }
                }
                if (totalmontant2 < totalmontant)
                {
                    Acomptesursolde = totalmontant - totalmontant2;
                }
                calcultotal();
                return;
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
            finally
            {
                islockedreglement = false;
            }

        }

        /// <summary>
        /// Works only for a saved payment. It opens the modal creglementaffectreste dialog with
        /// this payment's type and id and this view model as parent. On close, the base saved hook
        /// runs, the entity is reloaded by key and through base Reload, and the allocation grid is
        /// rebuilt from storage.
        /// </summary>
        [Command]
        public void affectacomptedocument(object obj)
        {
            try
            {
                if (IsNew()) { return; }
                Views.creglementaffectreste creglementaffectreste = new Views.creglementaffectreste(SelectedType.typeid, Entity.creglementid);
                creglementaffectreste.DataContext.SetParentViewModel(this);
                creglementaffectreste.Closed += delegate { base.OnEntitySaved(Entity.creglementid, Entity, false);
                    LoadEntityByKey(Entity.creglementid);
                    base.Reload();
                    remplir_gridreglementdet(0); };
                creglementaffectreste.ShowDialog();

            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }

        }
        /// <summary>
        /// Same flow as affectacomptedocument, using the creglementaffect dialog.
        /// </summary>
        [Command]
        public void Desaffectdocument(object obj)
        {
            try
            {
                if (IsNew()) { return; }
                Views.creglementaffect creglementaffect = new Views.creglementaffect(SelectedType.typeid, Entity.creglementid);
                creglementaffect.DataContext.SetParentViewModel(this);
                creglementaffect.Closed += delegate { base.OnEntitySaved(Entity.creglementid, Entity, false);
                    LoadEntityByKey(Entity.creglementid);
                    base.Reload();
                    remplir_gridreglementdet(0); };               
                creglementaffect.ShowDialog();

            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }

        }

        private int mytypeid;
        /// <summary>
        /// Writes the type into Entity. For a new payment it then reloads that type's open
        /// documents (mode 1), discarding any selection and amounts.
        /// </summary>
        public int Mytypeid
        {
            get { return mytypeid; }
            set
            {
                if (mytypeid == value) return;
                if (mytypeid != value)
                {
                    firstin = true;
                }
                else
                {
                    firstin = false;
                }
                mytypeid = value;

                this.RaisePropertyChanged(x => x.Mytypeid);
                Entity.typeid = Mytypeid;
                if (IsNew() && firstin)
                {
                    remplir_gridreglementdet(1);


                }
            }

        }
        /// <summary>
        /// Reloads the open documents for the current type and client (mode 1), dropping any
        /// selection.
        /// </summary>
        [Command]
        public void Refreshdocument(object obj)
        {
            try
            {
                remplir_gridreglementdet(1);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Loadedpiece records that the attachment frame has been navigated, so EditOrder(1)
        /// navigates only once until Validerretenue clears it. Loadedcommande holds EditOrder back
        /// until ViewLoaded has run.
        /// </summary>
        public bool Loadeddetail { get; set; }
        public bool Loadedpiece { get; set; }
        public bool Loadedcommande { get; set; } = false;


        /// <summary>
        /// Opens the EditOrder gate; Loadedcommande ends true even when the saved-payment branch
        /// throws.
        /// </summary>
        [Command]
        public void ViewLoaded()
        {
            try
            {
                if (IsNew() == false)
                {
                    Loadedcommande = true;
                    EditOrder(0);
                }
            }
            catch { }
            Loadedcommande = true;
        }
        /// <summary>
        /// Does nothing before ViewLoaded. Only parameter 1 is handled: for a saved payment it
        /// navigates the frame service named "dxFrameNavigationpiece" to piecejointeView, passing
        /// typeid 20, this payment's id as documentid and its client. A non-int parameter fails the
        /// cast and is swallowed.
        /// </summary>
        [Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {


                if (Loadedcommande == false) { return; }
                if (parameter != null)
                {
                    int tiparam = (int)parameter;
                    switch (tiparam)
                    {
                        case 1:
                            if (Loadedpiece == false)
                            {
                                if (this == null) return;
                                if (Entity == null) return;
                                if (IsNew()) { return; }
                                var navigationService = this.GetService<INavigationService>("dxFrameNavigationpiece");
                                Dictionary<string, object> hh = new Dictionary<string, object>();
                                hh.Add("typeid", 20);
                                if (Entity != null)
                                {
                                    hh.Add("documentid", Entity.creglementid);
                                    hh.Add("clientid", Entity.clientid);
                                }
                                navigationService.Navigate("piecejointeView", hh, this);
                                Loadedpiece = true;
                            }
                            break;
                    }
                }
            }
            catch { }

        }
        private long myclientid;
        private client selectedclient;
        /// <summary>
        /// Writes the id into Entity. For a positive id it copies the client's employee onto Entity
        /// and, on a new payment, the client's name into raisonreglement. It does not reload the
        /// document grid; that happens through Mytypeid or the refresh commands.
        /// </summary>
        public long Myclientid
        {
            get { return myclientid; }
            set
            {

                if (myclientid == value) return;
                myclientid = value;
                this.RaisePropertyChanged(x => x.Myclientid);
                Entity.clientid = Myclientid;
                if (Myclientid > 0)
                {
                    var c = mycontext.clients.Where(x => x.clientid == Myclientid).FirstOrDefault();
                    if (c != null)
                    {
                        Entity.employeeid = c.employeeid;
                        this.RaisePropertyChanged(x => x.Entity);
                        if (IsNew())
                        { Entity.raisonreglement = c.nom; }
                    }
                }
            }
        }
        /// <summary>
        /// Copies the chosen client's employee onto Entity. Entity.clientid itself is taken from
        /// Selectedclient only when saving.
        /// </summary>
        public client Selectedclient
        {
            get => selectedclient;
            set
            {
                if (selectedclient == value) return;
                selectedclient = value;
                this.RaisePropertyChanged(x => x.Selectedclient);
                if (Selectedclient != null) { Entity.employeeid = Selectedclient.employeeid; this.RaisePropertyChanged(x => x.Entity); 
                }
            }
        }
        private Syncfusion.UI.Xaml.Grid.SfDataGrid gridreglementdet;
        private Detailreglements Selectedreglementdet;

        /// <summary>
        /// Fills itemsreglement and itemsavoir. Mode 1 lists the client's open documents for
        /// SelectedType with montantaffecte 0; any other mode rebuilds a saved payment's allocation
        /// as ticked items. It uses a fresh departmentContext, keeps the item handlers locked while
        /// filling, resets Showavoir and Acomptesursolde, and ends with calcultotal. Returns at
        /// once when SelectedType is null.
        /// </summary>
        private void remplir_gridreglementdet(int modeaffcihage)
        {

            try
            {
                if (SelectedType == null) { return; }
                // A new context means the documents are read from the database rather than from
                // entities an earlier context tracked.
                mycontext = new departmentContext();
                islockedreglement = true;
                Showavoir = false;
                string libelle = "";
                Acomptesursolde = 0;
                if (modeaffcihage == 1)
                {
                    if (itemsreglement.Count > 0)
                    {
                        itemsreglement.Clear();
                    }
                    if (itemsavoir.Count > 0)
                    {
                        itemsavoir.Clear();
                    }
                    switch (SelectedType.typeid)
                    {

                        case 0:
                            // Open means netapayer rounded to 3 decimals is above zero, so
                            // residues below 0.0005 count as settled. resteapaye = totalttc -
                            // acompte: totalttc 1180 with acompte 180 gives 1000.
                            foreach (Galvalia.Model.cfacture ccfacture in cfacture.GetfactureInfo(mycontext.cfactures.Where(x => x.clientid == Myclientid && (decimal.Round(x.netapayer,3)) > 0).OrderBy(x => x.cfacturedate).ThenBy(x => x.cfacturenumero)))
                            {
                                if (ccfacture.typefacture != null)
                                { libelle = ccfacture.typefacture.libelle; }
                                else { libelle = ""; }
                                itemsreglement.Add(new Detailreglements {
                                    id = ccfacture.cfactureid, numero = ccfacture.cfacturenumero,libelle=libelle,
                                    date=ccfacture.cfacturedate,totalttc=ccfacture.totalttc,rs=ccfacture.totalrs,rspaye=ccfacture.rspaye,
                                    dejapaye=ccfacture.acompte,resteapaye=(ccfacture.totalttc-ccfacture.acompte),montantaffecte=0});
                            }
                            // The same client's credit notes become avoir candidates and make the
                            // avoir column visible.
                            foreach (Galvalia.Model.cavoir ccavoir in mycontext.cavoirs.Where(x => x.clientid == Myclientid && (decimal.Round(x.netapayer,3)) > 0).OrderBy(x => x.cavoirdate).ThenBy(x => x.cavoirnumero))
                            {
                                itemsavoir.Add(new Detailreglements
                                {
                                    id = ccavoir.cavoirid,
                                    numero = ccavoir.cavoirnumero,
                                    date = ccavoir.cavoirdate,
                                    totalttc = ccavoir.totalttc,
                                    rs = ccavoir.totalrs,
                                    rspaye = ccavoir.rspaye,
                                    dejapaye = ccavoir.acompte,
                                    resteapaye = (ccavoir.totalttc - ccavoir.acompte),
                                    montantaffecte = 0
                                });
                                Showavoir = true;
                            }
                            break;
                        case 1:
                            // Tickets, BLs and orders marked transfere are left out of the
                            // candidates.
                            foreach (Galvalia.Model.cticket cticket in mycontext.ctickets.Where(x => x.clientid == Myclientid && (decimal.Round(x.netapayer,3)) > 0 && x.transfere == false).OrderBy(x => x.cticketdate).ThenBy(x => x.cticketnumero))
                            {
                                itemsreglement.Add(new Detailreglements
                                {
                                    id = cticket.cticketid,
                                    numero = cticket.cticketnumero,
                                    date = cticket.cticketdate,
                                    totalttc = cticket.totalttc,
                                    dejapaye = cticket.acompte,
                                    resteapaye = (cticket.totalttc - cticket.acompte),
                                    montantaffecte=0
                                });
                            }
                            break;
                        case 2:
                            foreach (Galvalia.Model.cbl cbl in mycontext.cbls.Where(x => x.clientid == Myclientid && (decimal.Round(x.netapayer,3)) > 0 && x.transfere == false).OrderBy(x => x.cbldate).ThenBy(x => x.cbldate))
                            {
                                itemsreglement.Add(new Detailreglements
                                {
                                    id = cbl.cblid,
                                    numero = cbl.cblnumero,
                                    date = cbl.cbldate,
                                    totalttc = cbl.totalttc,
                                    dejapaye = cbl.acompte,
                                    resteapaye = (cbl.totalttc - cbl.acompte),
                                    montantaffecte = 0
                                });
                            }
                            foreach (Galvalia.Model.cbr cbr in mycontext.cbrs.Where(x => x.clientid == Myclientid && (decimal.Round(x.netapayer,3)) > 0).OrderBy(x => x.cbrdate).ThenBy(x => x.cbrnumero))
                            {
                                itemsavoir.Add(new Detailreglements
                                {
                                    id = cbr.cbrid,
                                    numero = cbr.cbrnumero,
                                    date = cbr.cbrdate,
                                    totalttc = cbr.totalttc,
                                    rs = 0,
                                    rspaye = 0,
                                    dejapaye = cbr.acompte,
                                    resteapaye = (cbr.totalttc- cbr.acompte),
                                    montantaffecte = 0
                                });
                                Showavoir = true;
                            }
                            break;
                        case 3:
                            foreach (Galvalia.Model.ccommande ccommande in mycontext.ccommandes.Where(x => x.clientid == Myclientid && (decimal.Round(x.netapayer,3)) > 0 && x.transfere == false).OrderBy(x => x.ccommandedate).ThenBy(x => x.ccommandenumero))
                            {
                                itemsreglement.Add(new Detailreglements
                                {
                                    id = ccommande.ccommandeid,
                                    numero = ccommande.ccommandenumero,
                                    date= ccommande.ccommandedate,
                                    totalttc=ccommande.totalttc,
                                    dejapaye=ccommande.acompte,
                                    resteapaye=(ccommande.totalttc-ccommande.acompte),
                                    montantaffecte = 0
                                });
                            }
                            break;
                        default:
                            break;
                    }

                }
                else
                {
                    itemsreglement.Clear();
                    itemsavoir.Clear();
                    // Type 4 carries no document allocations, so nothing is rebuilt and
                    // calcultotal is skipped; the finally still releases the lock.
                    if (SelectedType.typeid == 4) { return; }
                    // Detail rows of this payment; listid holds their distinct document ids for
                    // the lookups below.
                    var ccdets = mycontext.creglementdets.Where(x => x.creglementid == Entity.creglementid);
                    var listid = ccdets.Select(p => p.documentid).Distinct();
                    switch (SelectedType.typeid)
                    {

                        case 0:
                            // A single allocation stored on the entity gives one ticked item
                            // carrying the whole montantnet, plus the avoir named by documentavid
                            // with amount montantav.
                            if (Entity.documentid > 0)
                            {
                                var ccfacture = cfacture.GetfactureInfo(mycontext.cfactures.Where(x => x.clientid == Myclientid && x.cfactureid == Entity.documentid)).
                                    FirstOrDefault();
                                if (ccfacture != null)
                                {
                                    if (ccfacture.typefacture != null)
                                    { libelle = ccfacture.typefacture.libelle; }
                                    else { libelle = ""; }
                                    itemsreglement.Add(new Detailreglements
                                    {
                                        id = ccfacture.cfactureid,
                                        numero = ccfacture.cfacturenumero,
                                        libelle = libelle,
                                        date = ccfacture.cfacturedate,
                                        totalttc = ccfacture.totalttc,
                                        rs = ccfacture.totalrs,
                                        rspaye = ccfacture.rspaye,
                                        dejapaye = ccfacture.acompte,
                                        resteapaye = (ccfacture.totalttc - ccfacture.acompte),
                                        montantaffecte = Entity.montantnet,
                                        iselected = true
                                    });
                                }
                                if (Entity.documentavid > 0)
                                {
                                    var ccavoir = mycontext.cavoirs.Where(x => x.clientid == Myclientid && x.cavoirid == Entity.documentavid).FirstOrDefault();

                                    itemsavoir.Add(new Detailreglements
                                    {
                                        id = ccavoir.cavoirid,
                                        numero = ccavoir.cavoirnumero,
                                        date = ccavoir.cavoirdate,
                                        totalttc = ccavoir.totalttc,
                                        rs = ccavoir.totalrs,
                                        rspaye = ccavoir.rspaye,
                                        dejapaye = ccavoir.acompte,
                                        resteapaye = (ccavoir.totalttc - ccavoir.acompte),
                                        montantaffecte = Entity.montantav,
                                        iselected = true
                                    });
                                    Showavoir = true;
                                }
                            } else
                            {
                                // Multiple allocation: each detail row with a document gives a
                                // ticked item whose montantaffecte is montant - montantrs, so a
                                // row of 1000 with montantrs 15 shows 985. The row with documentid
                                // 0 supplies Acomptesursolde.
                                var l = cfacture.GetfactureInfo(mycontext.cfactures.Where(x => x.clientid == Myclientid && (listid).Contains(x.cfactureid)).OrderBy(x => x.cfacturedate).ThenBy(x => x.cfacturenumero));
                                foreach (var ccdet in ccdets)
                                {
                                    if (ccdet.documentid > 0)
                                    {
                                        var ccfacture = l.Where(x => x.cfactureid == ccdet.documentid).FirstOrDefault();
                                        if (ccfacture != null)
                                        {
                                            if (ccfacture.typefacture != null)
                                            { libelle = ccfacture.typefacture.libelle; }
                                            else { libelle = ""; }
                                            itemsreglement.Add(new Detailreglements
                                            {
                                                id = ccfacture.cfactureid,
                                                numero = ccfacture.cfacturenumero,
                                                libelle = libelle,
                                                date = ccfacture.cfacturedate,
                                                totalttc = ccfacture.totalttc,
                                                rs = ccfacture.totalrs,
                                                rspaye = ccfacture.rspaye,
                                                dejapaye = ccfacture.acompte,
                                                resteapaye = (ccfacture.totalttc - ccfacture.acompte),
                                                montantaffecte = ccdet.montant - ccdet.montantrs,
                                                iselected = true
                                            });
                                        }
                                    }
                                    else
                                    {
                                        Acomptesursolde = ccdet.montant;
                                    }
                                }
                                // Each distinct avoir id becomes one item carrying the sum of
                                // montantav over its rows.
                                foreach (var idavoir in mycontext.creglementdets.Where(x => x.creglementid == Entity.creglementid).Select(p => p.documentavid).Distinct())
                                {
                                    if (idavoir > 0)
                                    {
                                        if (itemsavoir.Where(x => x.id == idavoir).FirstOrDefault() == null)
                                        {
                                            var ccavoir = mycontext.cavoirs.Where(x => x.clientid == Myclientid && x.cavoirid == idavoir).FirstOrDefault();
                                            decimal montantav = ccdets.Where(x => x.documentavid == idavoir)
                                                .Sum(x => x.montantav);
                                            itemsavoir.Add(new Detailreglements
                                            {
                                                id = ccavoir.cavoirid,
                                                numero = ccavoir.cavoirnumero,
                                                date = ccavoir.cavoirdate,
                                                totalttc = ccavoir.totalttc,
                                                rs = ccavoir.totalrs,
                                                rspaye = ccavoir.rspaye,
                                                dejapaye = ccavoir.acompte,
                                                resteapaye = (ccavoir.totalttc - ccavoir.acompte),
                                                montantaffecte = montantav,
                                                iselected = true
                                            });
                                            Showavoir = true;
                                        }
                                    }
                                }
                            }
                            break;
                        case 1:
                            if (Entity.documentid > 0)
                            {
                                var cticket = mycontext.ctickets.Where(x => x.clientid == Myclientid && x.cticketid == Entity.documentid).FirstOrDefault();
                                itemsreglement.Add(new Detailreglements
                                {
                                    id = cticket.cticketid,
                                    numero = cticket.cticketnumero,
                                    date = cticket.cticketdate,
                                    totalttc = cticket.totalttc,
                                    dejapaye = cticket.acompte,
                                    resteapaye = (cticket.totalttc - cticket.acompte),
                                    montantaffecte = Entity.montantnet,
                                    iselected = true
                                });
                            }
                            else
                            {
                                var l = mycontext.ctickets.Where(x => x.clientid == Myclientid && (listid).Contains(x.cticketid)).OrderBy(x => x.cticketdate).ThenBy(x => x.cticketnumero);
                                foreach (var ccdet in ccdets)
                                {
                                    if (ccdet.documentid == 0) { Acomptesursolde = ccdet.montant; continue; }
                                    var cticket = l.Where(x => x.cticketid == ccdet.documentid).FirstOrDefault();
                                    itemsreglement.Add(new Detailreglements
                                    {
                                        id = cticket.cticketid,
                                        numero = cticket.cticketnumero,
                                        date = cticket.cticketdate,
                                        totalttc = cticket.totalttc,
                                        dejapaye = cticket.acompte,
                                        resteapaye = (cticket.totalttc - cticket.acompte),
                                        montantaffecte = ccdet.montant- ccdet.montantrs,
                                        iselected = true
                                    });
                                }
                            }
                            break;

                        case 2:
                            if (Entity.documentid > 0)
                            {
                                var cbl = mycontext.cbls.Where(x => x.clientid == Myclientid && x.cblid == Entity.documentid).FirstOrDefault();
                                itemsreglement.Add(new Detailreglements
                                {
                                    id = cbl.cblid,
                                    numero = cbl.cblnumero,
                                    date = cbl.cbldate,
                                    totalttc = cbl.totalttc,
                                    dejapaye = cbl.acompte,
                                    resteapaye = (cbl.totalttc - cbl.acompte),
                                    montantaffecte = Entity.montantnet,
                                    iselected = true
                                });
                                if (Entity.documentavid > 0)
                                {
                                    var cbr = mycontext.cbrs.Where(x => x.clientid == Myclientid && x.cbrid == Entity.documentavid).FirstOrDefault();
                                    itemsavoir.Add(new Detailreglements
                                    {
                                        id = cbr.cbrid,
                                        numero = cbr.cbrnumero,
                                        date = cbr.cbrdate,
                                        totalttc = cbr.totalttc,
                                        rs = 0,
                                        rspaye = 0,
                                        dejapaye = cbr.acompte,
                                        resteapaye = (cbr.totalttc - cbr.acompte),
                                        montantaffecte = Entity.montantav,
                                        iselected = true
                                    });
                                    Showavoir = true;
                                }

                            } else
                            {
                                var l = mycontext.cbls.Where(x => x.clientid == Myclientid && (listid).Contains(x.cblid)).OrderBy(x => x.cbldate).ThenBy(x => x.cblnumero);
                                foreach (var ccdet in ccdets)
                                {
                                    if(ccdet.documentid>0)
                                    {
                                        var cbl = l.Where(x => x.cblid == ccdet.documentid).FirstOrDefault();
                                        itemsreglement.Add(new Detailreglements
                                        {
                                            id = cbl.cblid,
                                            numero = cbl.cblnumero,
                                            date = cbl.cbldate,
                                            totalttc = cbl.totalttc,
                                            dejapaye = cbl.acompte,
                                            resteapaye = (cbl.totalttc - cbl.acompte),
                                            montantaffecte = ccdet.montant - ccdet.montantrs,
                                            iselected = true
                                        });
                                    }
                                    else
                                    {
                                        Acomptesursolde = ccdet.montant;
                                    }
                                }
                            }
                            break;
                        case 3:
                            if (Entity.documentid > 0)
                            {
                                var cbl = mycontext.ccommandes.Where(x => x.clientid == Myclientid && x.ccommandeid == Entity.documentid).FirstOrDefault();
                                itemsreglement.Add(new Detailreglements
                                {
                                    id = cbl.ccommandeid,
                                    numero = cbl.ccommandenumero,
                                    date = cbl.ccommandedate,
                                    totalttc = cbl.totalttc,
                                    dejapaye = cbl.acompte,
                                    resteapaye = (cbl.totalttc - cbl.acompte),
                                    montantaffecte = Entity.montantnet,
                                    iselected = true
                                });
                            }
                            else
                            {
                                var l = mycontext.ccommandes.Where(x => x.clientid == Myclientid && (listid).Contains(x.ccommandeid)).OrderBy(x => x.ccommandedate).ThenBy(x => x.ccommandenumero);
                                foreach (var ccdet in ccdets)
                                {
                                    if (ccdet.documentid == 0) { Acomptesursolde = ccdet.montant; continue; }
                                    var cbl = l.Where(x => x.ccommandeid == ccdet.documentid).FirstOrDefault();
                                    itemsreglement.Add(new Detailreglements
                                    {
                                        id = cbl.ccommandeid,
                                        numero = cbl.ccommandenumero,
                                        date = cbl.ccommandedate,
                                        totalttc = cbl.totalttc,
                                        dejapaye = cbl.acompte,
                                        resteapaye = (cbl.totalttc - cbl.acompte),
                                        montantaffecte = ccdet.montant - ccdet.montantrs,
                                        iselected = true
                                    });
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
                RaisePropertyChanged(x => x.Showavoir);
                calcultotal();
            }
            catch (Exception EX) { MessageBox.Show(EX.Message); }
            finally
            {
                islockedreglement = false;
            }

        }
        /// <summary>
        /// Called with the detail grid once the view has it. A saved payment rebuilds its stored
        /// allocation. A new one defaults the type to BL when mydbinit.cfacturefictif is set and
        /// the screen is editable, then preselects the client passed to Create.
        /// </summary>
        [Command]
        public void Getgridreglementdet(object obj)
        {
            try
            {
                if (obj != null)
                {
                    gridreglementdet = obj as Syncfusion.UI.Xaml.Grid.SfDataGrid;
                    if (IsNew() == false) { remplir_gridreglementdet(0); }
                    else
                    {
                        if (Mystate && mydbinit.cfacturefictif)
                        {
                            if ((Typereglements == null || Typereglements.Count == 0))
                            {
                                Typereglements = new ObservableCollection<TypereglementObject>
                                {
                                    new TypereglementObject(0, Typereglement.Facture),
                                    new TypereglementObject(1, Typereglement.Ticket),
                                    new TypereglementObject(2, Typereglement.BL),
                                    new TypereglementObject(3, Typereglement.Commande),
                                    new TypereglementObject(4, Typereglement.Acomptesursolde)
                                };
                            }

                            // Index 2 is the BL entry (typeid 2) of the list built above.
                            SelectedType = Typereglements[2];
                            this.RaisePropertyChanged(x => x.SelectedType);
                        }
                        if (defaultclientid != null)
                        {
                            Myclientid = defaultclientid.Value;
                            this.RaisePropertyChanged(vm => vm.Myclientid);
                            this.RaisePropertyChanged(vm => vm.Selectedclient);
                            if (Myclientid > 0)
                            {
                                var c = mycontext.clients.Where(x => x.clientid == Myclientid).FirstOrDefault();
                                if (c != null)
                                {
                                    Entity.employeeid = c.employeeid;
                                    this.RaisePropertyChanged(x => x.Entity);
                                    if (IsNew())
                                    { Entity.raisonreglement = c.nom; }
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex) { }

        }
        bool firstin;
        private modereglement? selectedmode;
        /// <summary>
        /// Hiding the retenue column also switches retenue off, which clears Montantrs and, for a
        /// new payment, the selection.
        /// </summary>
        public bool ShowRS
        {
            get { return _showRS; }
            set
            {
                if (_showRS == value) return;
                _showRS = value;
                this.RaisePropertyChanged(vm => vm.ShowRS);
                if (!ShowRS)
                {
                    ISRS = false;
                    this.RaisePropertyChanged(vm => vm.ISRS);
                }
            }
        }
        /// <summary>
        /// Any mode id above 1 shows the extra fields bound to Showinfocheque.
        /// </summary>
        public modereglement? Selectedmode
        {
            get => selectedmode;
            set
            {
                if (selectedmode == value) return;
                selectedmode = value;
                this.RaisePropertyChanged(x => x.Selectedmode);
                if (value != null)
                {
                    _showinfocheque = (value.modereglementid > 1);
                    this.RaisePropertyChanged(x => x.Showinfocheque);
                }
            }
        }
        bool _showRS = true;
        private bool _showavoir;
        /// <summary>
        /// The setter raises no notification; remplir_gridreglementdet raises it once after
        /// filling.
        /// </summary>
        public bool Showavoir
        {
            get => _showavoir;
            set => _showavoir = value;
        }
        private TypereglementObject selectedType;

        /// <summary>
        /// Decides which columns apply. Type 0, or no type, shows retenue and, when a type setting
        /// exists, the invoice-type selector. Type 2 shows retenue only when mydbinit.showrsbl is
        /// set. Every other type hides both, which also switches retenue off through ShowRS.
        /// </summary>
        public TypereglementObject SelectedType
        {
            get => selectedType;
            set
            {
                if (selectedType == value) return;
                selectedType = value;
                this.RaisePropertyChanged(x => x.SelectedType);
                Showavoir = false;
                if (SelectedType != null)
                {
                    if (SelectedType.typeid != 0)
                    {
                        if (SelectedType.typeid == 2 && mydbinit.showrsbl)
                        {
                            ShowRS = true;
                            this.RaisePropertyChanged(vm => vm.ShowRS);
                        }
                        else
                        {
                            ShowRS = false;
                            this.RaisePropertyChanged(vm => vm.ShowRS);
                        }
                        Showtypefacture = false;
                        this.RaisePropertyChanged(vm => vm.Showtypefacture);
                    }
                    else
                    {
                        ShowRS = true;
                        this.RaisePropertyChanged(vm => vm.ShowRS);
                        Showtypefacture = mydbinit.typefactureid > 0;
                        this.RaisePropertyChanged(vm => vm.Showtypefacture);
                    }
                }
                else
                {
                    ShowRS = true;
                    this.RaisePropertyChanged(vm => vm.ShowRS);
                    Showtypefacture = mydbinit.typefactureid > 0;
                    this.RaisePropertyChanged(vm => vm.Showtypefacture);
                }
            }
        }
        private int mymodeid;
        /// <summary>
        /// Writes the mode into Entity. In entry mode, modes 2 and 3 set the status to 1 and every
        /// other mode sets 2, matching setmode0id.
        /// </summary>
        public int Mymodeid
        {
            get { return mymodeid; }
            set
            {
                if (mymodeid == value) return;
                mymodeid = value;
                this.RaisePropertyChanged(x => x.Mymodeid);

                Entity.modereglementid = Mymodeid;
                if (Mystate == true)
                {
                    if (Mymodeid == 2 || Mymodeid == 3)
                    {
                        Mystatusid = 1;
                        this.RaisePropertyChanged(x => x.Mystatusid);
                        return;
                    }
                    Mystatusid = 2;
                    this.RaisePropertyChanged(x => x.Mystatusid);
                }
            }

        }
        private int myagencebid;
        /// <summary>
        /// Writes the bank agency straight into Entity on each change.
        /// </summary>
        public int Myagencebid
        {
            get { return myagencebid; }
            set
            {
                if (myagencebid == value) return;
                myagencebid = value;
                this.RaisePropertyChanged(x => x.Myagencebid);

                Entity.agencebid = Myagencebid;
            }

        }
        private int mystatusid;
        /// <summary>
        /// Writes the status straight into Entity on each change; the Mymodeid setter also drives
        /// it in entry mode.
        /// </summary>
        public int Mystatusid
        {
            get { return mystatusid; }
            set
            {
                if (mystatusid == value) return;
                mystatusid = value;
                this.RaisePropertyChanged(x => x.Mystatusid);

                Entity.statusreglementid = Mystatusid;
            }

        }

        private statusreglement? selectedstatus;

        public statusreglement? Selectedstatus
        {
            get => selectedstatus;
            set
            {
                if (selectedstatus == value) return;
                selectedstatus = value;
                this.RaisePropertyChanged(x => x.Selectedstatus);
            }
        }
        private agenceb? selectedagence;

        /// <summary>
        /// Raises a change on every assignment, even an unchanged one. Its value reaches
        /// Entity.agencebid only in SaveCore for new payments.
        /// </summary>
        public agenceb? Selectedagence
        {
            get => selectedagence;
            set
            {
                if (selectedagence != value) { selectedagence = value; }
                this.RaisePropertyChanged(x => x.Selectedagence);
            }
        }
        private ObservableCollection<agenceb> lookupagences;
        private employee? selectedemployee;

        public ObservableCollection<agenceb> Lookupagences
        {
            // Cached after the first read from an untracked query, so later database changes
            // appear only after the list is reassigned.
            get { if (lookupagences == null) lookupagences = new ObservableCollection<agenceb>(agenceb.GetInfo(mycontext.agencebs.AsNoTracking())); return lookupagences; }
            set
            {
                if (lookupagences == value) return;
                lookupagences = value;
                this.RaisePropertyChanged(x => x.Lookupagences); ;
            }
        }
        public IEntitiesViewModel<employee> Lookupemployees
        {
            get { return GetLookUpEntitiesViewModel((creglementViewModel x) => x.Lookupemployees, x => x.employees); }
        }
        public employee? Selectedemployee
        {
            get => selectedemployee;
            set
            {
                if (selectedemployee == value) return;
                selectedemployee = value;
                this.RaisePropertyChanged(x => x.Selectedemployee);
            }
        }
        private ObservableCollection<modereglement> lookupmode;

        public ObservableCollection<modereglement> Lookupmode
        {
            // Only modes not hidden for sales (hidevente false), ordered by priorite.
            get { if (lookupmode == null) lookupmode = new ObservableCollection<modereglement>(modereglement.GetInfo(mycontext.modereglements.AsNoTracking().Where(x => x.hidevente == false)).OrderBy(v => v.priorite)); return lookupmode; }
            set
            {
                if (lookupmode == value) return;
                lookupmode = value;
                this.RaisePropertyChanged(x => x.Lookupmode); ;
            }
        }
        private ObservableCollection<statusreglement> lookupstatus;

        public ObservableCollection<statusreglement> Lookupstatus
        {
            get { if (lookupstatus == null) lookupstatus = new ObservableCollection<statusreglement>(mycontext.statusreglements.AsNoTracking()); return lookupstatus; }
            set
            {
                if (lookupstatus == value) return;
                lookupstatus = value;
                this.RaisePropertyChanged(x => x.Lookupstatus); ;
            }
        }

        public IEntitiesViewModel<client> LookUpclients
        {
            get
            {
                // Client lookup projected through client.GetclientInfo and sorted by name length,
                // so shorter names come first.
                return GetLookUpEntitiesViewModel((creglementViewModel x) => x.LookUpclients, x => x.clients, x => { return client.GetclientInfo(x, false).OrderBy(v => v.nom.Length); });
            }
        }

        /// <summary>
        /// Expects a FindCommandParameters and opens the existing produit or client with Myid
        /// through the document manager. An id of 0 or any other model does nothing, and any other
        /// argument type ends in the swallowed exception.
        /// </summary>
        public void EditDocument(object arg)
        {
            try
            {
                if (arg == null) { return; }
                FindCommandParametersConverter.FindCommandParameters ff = arg as FindCommandParametersConverter.FindCommandParameters;
                if (ff.Myid == 0) { return; }
                switch (ff.Mymodel)
                {
                    case "produit":
                        DocumentManagerService.ShowExistingEntityDocument<produit, long>(this, ff.Myid);
                        break;
                    case "client":
                        DocumentManagerService.ShowExistingEntityDocument<client, long>(this, ff.Myid);
                        break;

                    default:
                        break;

                }
            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Opens a new tab for a new produit, client or payment, each with this view model as
        /// parent and a document name suffixed with the current long date. The "creglement" case
        /// closes this screen first and passes the current Myclientid to the new payment, whose
        /// Getgridreglementdet then preselects that client.
        /// </summary>
        public void CreateDocument(object arg)
        {
            try
            {
                var Mydocumentname = "produitViewNew";
                ViewModelInitInfo parametre = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseConfiguredUnitOfWorkFactory };
                if (arg is string)
                {
                    switch (arg)
                    {
                        case "produit":
                            parametre = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseConfiguredUnitOfWorkFactory };
                            Mydocumentname = "produitViewNew" + DateTime.Now.ToLongDateString();
                            ProduitViewModel itemsViewModel = ProduitViewModel.Create(null, parametre, Mydocumentname);
                            itemsViewModel.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.produitView(0) { DataContext = itemsViewModel }, "Nouveau Produit", Mydocumentname));

                            break;
                        case "client":

                            parametre = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseConfiguredUnitOfWorkFactory };
                            Mydocumentname = "clientViewNew" + DateTime.Now.ToLongDateString();
                            clientViewModel zsViewModel = clientViewModel.Create(null, parametre, Mydocumentname);
                            zsViewModel.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.clientView(0) { DataContext = zsViewModel }, "Nouveau Client", Mydocumentname));

                            break;
                        case "creglement":
                            MyClose();
                            parametre = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseConfiguredUnitOfWorkFactory };
                            Mydocumentname = "creglementViewNew" + DateTime.Now.ToLongDateString();
                            creglementViewModel creglementViewModeld = creglementViewModel.Create(null, parametre, Mydocumentname, Myclientid);
                            creglementViewModeld.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.creglementView() { DataContext = creglementViewModeld }, "Nouveau Reglement Client", Mydocumentname));

                            break;
                    }
                }
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Works only for a saved payment. It builds the "recucreglement" receipt from the payment
        /// info and its net amount in words, with the amount rounded to 3 decimals first.
        /// </summary>
        [Command]
        public void Printrecu(object obj)
        {
            try
            {
                if (IsNew()) { return; }
                var UpCommandes = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.creglementid == Entity.creglementid));
                string argentenletters = ConvertisseurNombreEnLettre.NumberConverted(decimal.Round(UpCommandes.FirstOrDefault().montantnet, 3));
                Report rep = new Report();
                MyMasterObjectSource myobjsource = new MyMasterObjectSource();
                myobjsource.creglements = new ObservableCollection<creglement>() { UpCommandes.FirstOrDefault() };
                myobjsource.paramstring = argentenletters;
                mycalcul.ShowReport(myobjsource, "recucreglement");
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }

        /// <summary>
        /// Only saved payments of type 0 (Facture) print a retenue document.
        /// </summary>
        [Command]
        public void Printretenue(object obj)
        {
            try
            {
                if (IsNew()) { return; }
                if (Entity.typeid != 0) { return; }
                mycalcul.PrintMyCretenue(Entity);
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
    }
}
