/*
 * Drives a form that edits one depense record through a DevExpress single-object view model backed
 * by a unit of work. Wrapper properties named My... hold the form values. Each one raises its own
 * change notification and writes straight into Entity, and OnEntityChanged fills them from a
 * loaded record. Mymodeid and Selectedagence drive the cheque list that remplir_cheque fetches.
 * Lookup lists come from a second, lazily created departmentContext. SaveCore checks the amount,
 * the client or employee and the cheque number before the base save, and CreateDocument starts a
 * new record that keeps the previous one's mode, agency, status, family and dates.
 */
#nullable enable
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;

using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ViewModel;

using Microsoft.EntityFrameworkCore;

using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Common;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// The base class is given the depenses set and the depenseid key in the constructor, so
    /// Entity, Repository, IsNew and Reload all refer to that set.
    /// </summary>
    public class depenseViewModel : SingleObjectViewModel<depense, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Backing field for mycontext. It holds a context separate from the unit of work; the
        /// lookup getters read through it.
        /// </summary>
        protected departmentContext _context;

        /// <summary>
        /// The getter creates a departmentContext on first use and reuses it afterwards. Assigning
        /// the setter replaces that instance for every later lookup query.
        /// </summary>
        protected departmentContext mycontext
        {
            set
            {
                _context = value;
            }
            get
            {
                if (_context == null)
                    _context = new departmentContext();
                return _context;
            }
        }

        private bool _showDetails;

        public bool ShowDetails
        {
            get
            {
                return _showDetails;
            }
            set
            {
                _showDetails = value;
            }
        }

        public bool IsEnabledCondition
        {
            get;
            set;
        }

        RelayCommand _savedepenseCommand;

        public RelayCommand SavedepenseCommand
        {
            get
            {
                return _savedepenseCommand;
            }
            set
            {
                _savedepenseCommand = value;
            }
        }

        public string Mytitle { get; set; }

        /// <summary>
        /// The equality guard skips both the notification and the entity write. A positive id is
        /// copied to Entity.clientid; zero or null stores null. For example, 5 gives clientid 5,
        /// while 0 clears the link, but only if the field did not already hold 0.
        /// </summary>
        public long? Myclientid
        {
            get
            {
                return myclientid;
            }
            set
            {
                if (myclientid == value)
                    return;
                myclientid = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, long?>>)(x => this.Myclientid));
                if (myclientid > 0L)
                    Entity.clientid = Myclientid;
                else
                    Entity.clientid = null;
            }
        }
        /// <summary>
        /// Starts at 0, so a first assignment of 0 returns early and leaves Entity.clientid
        /// untouched.
        /// </summary>
        private long? myclientid = 0L;

        client selectedclient;

        /// <summary>
        /// Only raises a notification and never touches Entity. The record's client link changes
        /// only through Myclientid.
        /// </summary>
        public client Selectedclient
        {
            get
            {
                return selectedclient;
            }

            set
            {
                if (selectedclient == value)
                    return;
                selectedclient = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, client?>>)(x => this.Selectedclient));
            }
        }

        /// <summary>
        /// Follows the same rule as Myclientid: a positive id is written to Entity.employeeid, and
        /// zero or null stores null.
        /// </summary>
        public int? Myemployeeid
        {
            get
            {
                return myemployeeid;
            }
            set
            {
                if (myemployeeid == value)
                    return;
                myemployeeid = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, int?>>)(x => this.Myemployeeid));
                if (myemployeeid > 0)
                    Entity.employeeid = Myemployeeid;
                else
                    Entity.employeeid = null;
            }
        }
        private int? myemployeeid = 0;

        int mymodeid;

        /// <summary>
        /// Sets Entity.modereglementid and the cheque panels. With ISchequier and mode 2, the
        /// cheque picker is shown and filled: a new record gets the available cheques, and an
        /// existing one gets its linked cheque. Any other mode hides the picker, and the info panel
        /// shows for every mode above 1. For example, mode 3 gives Showcheque false and
        /// Showinfocheque true.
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
                    return;
                mymodeid = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, int>>)(x => this.Mymodeid));
                Entity.modereglementid = value;
                // The backing fields are written directly because the Showinfocheque and
                // Showcheque setters raise nothing. The notifications further down refresh the
                // view.
                _showinfocheque = value > 1;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, bool>>)(x => this.Showinfocheque));
                if (ISchequier && value == 2)
                {
                    _showcheque = true;
                    _showinfocheque = true;
                    // ISNEW is the snapshot that OnEntityChanged takes before it assigns Mymodeid.
                    // That order lets this branch pick between the cheque list and the stored
                    // cheque.
                    if (ISNEW)
                        remplir_cheque(null);
                    else if (Entity.fchequeid.HasValue)
                        remplir_cheque(Entity.fchequeid);
                }
                else
                {
                    _showcheque = false;
                    _showinfocheque = (value > 1);
                }
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, bool>>)(x => this.Showcheque));
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, bool>>)(x => this.Showinfocheque));
                // The status is adjusted only after ViewLoaded. Mode changes made while a record
                // is being loaded therefore leave its stored status alone. Once loaded, modes 2
                // and 3 set status 1, and any other mode sets status 2.
                if (Loadedcommande)
                {
                    if (Mymodeid == 2 || Mymodeid == 3)
                    {
                        Mystatus0id = 1;
                        this.RaisePropertyChanged((Expression<Func<depenseViewModel, int>>)(x => this.Mystatus0id));
                    }
                    else
                    {
                        Mystatus0id = 2;
                        this.RaisePropertyChanged((Expression<Func<depenseViewModel, int>>)(x => this.Mystatus0id));
                    }
                }
            }
        }
        int myagencebid;

        /// <summary>
        /// Writes Entity.agencebid. The cheque list follows Selectedagence instead, so the two must
        /// be kept in step for a new cheque payment.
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
                    return;
                myagencebid = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, int>>)(x => this.Myagencebid));
                Entity.agencebid = value;
            }
        }

        int _Mystatus0id;

        /// <summary>
        /// Writes Entity.statusreglementid. Mymodeid sets this property itself once the view has
        /// loaded.
        /// </summary>
        public int Mystatus0id
        {
            get
            {
                return _Mystatus0id;
            }
            set
            {
                if (_Mystatus0id == value)
                    return;
                _Mystatus0id = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, int>>)(x => this.Mystatus0id));
                Entity.statusreglementid = value;
            }
        }
        int myfamilledepenseid;

        /// <summary>
        /// Family 11 shows the client picker, and families 6 and 7 show the employee picker.
        /// SaveCore reads the same flags to decide which of the two ids reach the saved record.
        /// </summary>
        public int Myfamilledepenseid
        {
            get
            {
                return myfamilledepenseid;
            }
            set
            {
                if (myfamilledepenseid == value)
                    return;
                myfamilledepenseid = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, int>>)(x => this.Myfamilledepenseid));
                Showclient = (Myfamilledepenseid == 11);
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, bool>>)(x => this.Showclient));
                Showemployee = ((Myfamilledepenseid == 7) | (Myfamilledepenseid == 6));
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, bool>>)(x => this.Showemployee));
                Entity.familledepenseid = value;
            }
        }

        decimal _Mymontant;

        /// <summary>
        /// SaveCore refuses to save while this is zero or negative.
        /// </summary>
        public decimal Mymontant
        {
            get
            {
                return _Mymontant;
            }
            set
            {
                if (_Mymontant == value)
                    return;
                _Mymontant = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, decimal>>)(x => this.Mymontant));
                Entity.montant = Mymontant;
            }
        }

        List<agenceb> _Lookupagences;

        /// <summary>
        /// Every get queries the agencies again through agenceb.GetInfo on mycontext. A list given
        /// to the setter is replaced at the next read. The other lookups below work the same way,
        /// except Lookupstatus.
        /// </summary>
        public List<agenceb> Lookupagences
        {
            get
            {
                _Lookupagences = agenceb.GetInfo(mycontext.agencebs).ToList();
                return _Lookupagences;
            }
            set
            {
                _Lookupagences = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, List<agenceb>>>)(x => this.Lookupagences));
            }
        }
        List<modereglement> _Lookupmode;

        public List<modereglement> Lookupmode
        {
            get
            {
                _Lookupmode = modereglement.GetInfo(mycontext.modereglements).ToList();
                return _Lookupmode;
            }
            set
            {
                _Lookupmode = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, List<modereglement>>>)(x => this.Lookupmode));
            }
        }

        /// <summary>
        /// Copied from mydbinit.ISchequier when the view model is built. It decides whether cheques
        /// are picked from a stored list at all.
        /// </summary>
        bool _ischequier = mydbinit.ISchequier;

        public bool ISchequier
        {
            get
            {
                return _ischequier;
            }
            set
            {
                _ischequier = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, bool>>)(vm => vm.ISchequier));
            }
        }

        modereglement selectedmode;

        /// <summary>
        /// Only raises a notification. remplir_cheque needs this set, with modereglementid 2,
        /// before it loads cheques for a new record.
        /// </summary>
        public modereglement Selectedmode
        {

            get
            {
                return selectedmode;
            }

            set
            {
                if (selectedmode == value)
                    return;
                selectedmode = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, modereglement?>>)(x => this.Selectedmode));
            }
        }

        /// <summary>
        /// remplir_cheque clears this collection and may swap in a new instance. It then raises
        /// Detcheques so the bound list follows the replacement.
        /// </summary>
        ObservableCollection<cheque> _detcheques = new ObservableCollection<cheque>();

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
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, ObservableCollection<cheque>>>)(x => this.Detcheques));
            }
        }

        int? _Mychequeid;

        /// <summary>
        /// There is no equality guard, so every assignment writes Entity.fchequeid, including null,
        /// which removes the cheque link.
        /// </summary>
        public int? Mychequeid
        {
            get
            {
                return _Mychequeid;
            }
            set
            {
                _Mychequeid = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, int?>>)(x => this.Mychequeid));
                Entity.fchequeid = value;
            }
        }

        cheque _Selectedcheque;

        /// <summary>
        /// For a new record with the picker visible, SaveCore takes the saved cheque number from
        /// this cheque.
        /// </summary>
        public cheque Selectedcheque
        {
            get
            {
                return _Selectedcheque;
            }
            set
            {
                _Selectedcheque = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, cheque>>)(x => this.Selectedcheque));
            }
        }

        public virtual bool ISNEW
        {
            get;
            set;
        }

        /// <summary>
        /// Empties the list and refills it only when ISchequier is set. For an existing record and
        /// a non-null obj, it loads the cheque whose id matches obj, untracked, and selects the
        /// first result. For a new record with an agency and a mode-2 Selectedmode, it loads that
        /// agency's cheques whose statuschequeid is 4, ordered by numero. In every other case the
        /// list stays empty.
        /// </summary>
        private void remplir_cheque(object obj)
        {
            try
            {
                _detcheques.Clear();
                if (ISchequier)
                {
                    if (!ISNEW && obj != null)
                    {
                        _detcheques = new ObservableCollection<cheque>(cheque.GetInfo(mycontext.cheques.AsNoTracking<cheque>().Where<cheque>((System.Linq.Expressions.Expression<Func<cheque, bool>>)(x => x.chequeid == obj.GetHashCode())).OrderBy<cheque, string>((System.Linq.Expressions.Expression<Func<cheque, string>>)(x => x.numero))));
                        Selectedcheque = _detcheques.FirstOrDefault();
                        this.RaisePropertyChanged((Expression<Func<depenseViewModel, cheque>>)(x => this.Selectedcheque));
                    }
                    else if (ISNEW && Selectedagence != null && (Selectedmode != null && Selectedmode.modereglementid == 2))
                        _detcheques = new ObservableCollection<cheque>(cheque.GetInfo(mycontext.cheques.Where(x => (x.agencebid == Selectedagence.agencebid && x.statuschequeid == 4)).OrderBy<cheque, string>(x => x.numero)));
                }
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, ObservableCollection<cheque>>>)(x => this.Detcheques));
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// The setter raises no notification. Mymodeid writes the field and raises the event
        /// itself.
        /// </summary>
        bool _showcheque = true;

        public bool Showcheque
        {
            get
            {
                return _showcheque;
            }
            set
            {
                _showcheque = value;
            }
        }

        /// <summary>
        /// Also changed without notification here. Mymodeid sets it for each mode and raises the
        /// event.
        /// </summary>
        bool _showinfocheque = true;

        public bool Showinfocheque
        {
            get
            {
                return _showinfocheque;
            }
            set
            {
                _showinfocheque = value;
            }
        }

        /// <summary>
        /// Set, and announced, by Myfamilledepenseid. SaveCore keeps Myclientid only while this is
        /// true.
        /// </summary>
        public bool Showclient
        {
            get;
            set;
        }

        /// <summary>
        /// Set, and announced, by Myfamilledepenseid. SaveCore keeps Myemployeeid only while this
        /// is true.
        /// </summary>
        public bool Showemployee
        {
            get;
            set;
        }

        agenceb selectedagence;

        /// <summary>
        /// Raises a notification even when the value is unchanged. For a record not yet saved it
        /// reloads the available cheques for the chosen agency.
        /// </summary>
        public agenceb Selectedagence
        {
            get
            {
                return selectedagence;
            }

            set
            {
                if (selectedagence != value)
                    selectedagence = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, agenceb?>>)(x => this.Selectedagence));
                if (IsNew())
                {
                    remplir_cheque(null);
                }
            }
        }

        familledepense selectedfamilledepense;

        /// <summary>
        /// Holds the selection only. The family written to the record comes from
        /// Myfamilledepenseid.
        /// </summary>
        public familledepense Selectedfamilledepense
        {
            get
            {
                return selectedfamilledepense;
            }

            set
            {
                if (selectedfamilledepense != value)
                    selectedfamilledepense = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, familledepense?>>)(x => this.Selectedfamilledepense));
            }
        }

        List<familledepense> _Lookupfamilledepense;

        /// <summary>
        /// Unlike the other lookups, this query runs with tracking, so the families stay attached
        /// to mycontext.
        /// </summary>
        public List<familledepense> Lookupfamilledepense
        {
            get
            {
                _Lookupfamilledepense = familledepense.GetInfo(mycontext.familledepenses.AsTracking<familledepense>()).ToList();
                return _Lookupfamilledepense;
            }
            set
            {
                _Lookupfamilledepense = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, List<familledepense>>>)(x => this.Lookupfamilledepense));
            }
        }

        List<client> _LookUpclients;

        /// <summary>
        /// Queried again through client.GetclientInfo on every read, untracked.
        /// </summary>
        public List<client> LookUpclients
        {
            get
            {
                _LookUpclients = client.GetclientInfo(mycontext.clients.AsNoTracking<client>(), false).ToList();
                return _LookUpclients;
            }
            set
            {
                _LookUpclients = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, List<client>>>)(x => this.LookUpclients));
            }
        }

        List<employee> _LookUpemployees;

        /// <summary>
        /// Reads the whole employees table, untracked, on every get.
        /// </summary>
        public List<employee> LookUpemployees
        {
            get
            {
                _LookUpemployees = mycontext.employees.AsNoTracking<employee>().ToList<employee>();
                return _LookUpemployees;
            }
            set
            {
                _LookUpemployees = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, List<employee>>>)(x => this.LookUpemployees));
            }
        }

        [Command]
        public void Printdepense(object obj)
        {
            try
            {
                mycalcul.Printdepense(Entity);
            }
            catch (Exception EX)
            {
                DXMessageBox.Show(EX.Message);
            }
        }

        public bool Isretourargent
        {
            get;
            set;
        }

        /// <summary>
        /// When cbrid has a value, SaveCore refreshes the parent cbrViewModel after saving.
        /// </summary>
        cbr Mycurrentcbr;
        long? cbrid;

        /// <summary>
        /// Keeps the record that was on screen while CreateDocument loads a fresh one, so its
        /// values can be copied over.
        /// </summary>
        depense Anciendepense
        {
            get;
            set;
        }

        [Command]
        public void CreateDocument(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (obj.ToString() == "depense")
                    {
                        // Must be captured before Entity is cleared, because Reload replaces it.
                        Anciendepense = Entity;
                        Entity = null;
                        Reload();
                        // Covers the case where Reload leaves no entity, so the setters below
                        // never write into a null Entity.
                        if (Entity != null)
                        {
                            if (Anciendepense != null)
                            {
                                // The fields still hold the previous expense's values; cleared, each
                                // setter below writes its copy to the new entity.
                                mymodeid = myagencebid = _Mystatus0id = myfamilledepenseid = 0;
                                _Myecheance = _Mydate = default(DateTime);
                                Mymodeid = Anciendepense.modereglementid;
                                Myagencebid = Anciendepense.agencebid;
                                Mystatus0id = Anciendepense.statusreglementid;
                                Myfamilledepenseid = Anciendepense.familledepenseid;
                                Myecheance = Anciendepense.echeance;
                                Mydate = Anciendepense.date;
                                // A zero amount means SaveCore blocks saving until a positive
                                // amount is entered. Client and employee 0 store null, unless the
                                // field already held 0.
                                Mymontant = 0;
                                Myclientid = 0L;
                                Myemployeeid = 0;
                                Mychequeid = null;
                                // Calls the base directly, skipping this class's override. The
                                // values just copied are therefore not read back from Entity, and
                                // ISNEW keeps its current value.
                                base.OnEntityChanged();

                            }
                        }
                    }
                }
            }
            catch (Exception EX)
            {

            }
        }

        ObservableCollection<statusreglement> _Lookupstatus;

        /// <summary>
        /// Unlike the other lookups, this list is loaded once, on the first read, and then cached.
        /// </summary>
        public ObservableCollection<statusreglement> Lookupstatus
        {
            get
            {
                if (_Lookupstatus == null)
                {
                    _Lookupstatus = new ObservableCollection<statusreglement>(mycontext.statusreglements.AsNoTracking<statusreglement>());
                }
                return _Lookupstatus;
            }
            set
            {
                if (_Lookupstatus == value)
                    return;
                _Lookupstatus = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, ObservableCollection<statusreglement>>>)(x => this.Lookupstatus));
            }
        }

        bool Busy;

        [Command]
        protected override bool SaveCore()
        {
            bool isNew = this.IsNew();
            bool flag = false;
            try
            {
                if (Mymontant <= 0)
                {
                    DXMessageBox.Show("Montant non Valide");
                    return false;
                }
                int? empid = new int?();
                long? cli = new long?();
                // A client id counts only while the client picker is shown. An employee id shown
                // in its picker wins and clears the client.
                if (Myclientid > 0L && Showclient)
                {
                    cli = Myclientid;
                }
                if (Myemployeeid > 0 && Showemployee)
                {
                    empid = Myemployeeid;
                    cli = new long?();
                }
                // Families 6 and 7 reject an employee id that is present but not positive. For
                // example, Myemployeeid 0 shows "Employee non valide".
                if (Myfamilledepenseid == 7 || Myfamilledepenseid == 6)
                {
                    int? myemployeeid = Myemployeeid;
                    int num1 = 0;
                    if (myemployeeid.GetValueOrDefault() <= num1 & myemployeeid.HasValue)
                    {
                        MessageBox.Show("Employee non valide");
                        return false;
                    }
                }
                // Family 11 applies the same check to the client id. For example, Myclientid 0
                // stops the save with "Client non valide".
                if (Myfamilledepenseid == 11)
                {
                    long? myclientid = Myclientid;
                    long num2 = 0;
                    if (myclientid.GetValueOrDefault() <= num2 & myclientid.HasValue)
                    {
                        MessageBox.Show("Client non valide");
                        return false;
                    }
                }
                // Overwrites whatever the wrapper setters wrote, so ids from a hidden picker never
                // reach the saved record.
                Entity.clientid = cli;
                Entity.employeeid = empid;
                // Only a new record gets the cash journal link and a cheque number. A failure
                // while reading the current journal is ignored, and the save goes on.
                if (ISNEW)
                {
                    string ncheq = Entity.numero;
                    try
                    {
                        if (mydbinit.iscaisse)
                        {
                            Entity.journalcaisseid = new long?(mydbinit.CurrentJournalCaisse.journalcaisseid);
                        }
                    }
                    catch (Exception)
                    {

                    }

                    if (ISchequier)
                    {
                        if (Selectedcheque != null && Showcheque)
                        {
                            long Chequeid = Selectedcheque.chequeid;
                            ncheq = Selectedcheque.numero;
                        }
                    }
                    // Modes 2 and 3 need a non-empty number, either the typed Entity.numero or the
                    // picked cheque's numero.
                    if (Mymodeid == 2 || Mymodeid == 3)
                    {
                        if (ncheq == null || ncheq == "")
                        {
                            MessageBox.Show("Numero de cheque non valide");
                            return false;
                        }
                    }

                    Entity.numero = ncheq;
                }
                // The base class persists the record; its result becomes the return value.
                flag = base.SaveCore();
                if (cbrid.HasValue)
                {
                    (((ISupportParentViewModel)this).ParentViewModel as cbrViewModel).myrefresh();
                }
            }

            catch (Exception EX)
            {
                MessageBox.Show(EX.Message);
            }
            return flag;
        }


        public bool Loadeddetail { get; set; }

        /// <summary>
        /// Starts false and is set by ViewLoaded. While false, Mymodeid leaves the status alone and
        /// EditOrder returns at once.
        /// </summary>
        public bool Loadedcommande { get; set; }

        [Command]
        public void ViewLoaded()
        {
            try
            {
                if (!IsNew())
                {
                    Loadedcommande = true;
                    EditOrder(0);
                }
            }
            catch (Exception)
            {


            }
            Loadedcommande = true;
        }

        [Command]
        public virtual void EditOrder(
            object parameter)
        {
            try
            {
                // Returns early until ViewLoaded has run.
                if (Loadedcommande == false) return;
                if (this != null && Entity != null)
                {
                    IsNew();
                }
            }
            catch (Exception e)
            {
            }
        }

        DateTime _Myecheance;

        /// <summary>
        /// Writes Entity.echeance. CreateDocument clears the field first so the copied date is
        /// always written.
        /// </summary>
        public DateTime Myecheance
        {
            get
            {
                return _Myecheance;
            }
            set
            {
                if (_Myecheance == value)
                    return;
                _Myecheance = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, DateTime>>)(x => this.Myecheance));
                Entity.echeance = value;
            }
        }

        DateTime _Mydate;

        /// <summary>
        /// Writes Entity.date, under the same equality guard as Myecheance.
        /// </summary>
        public DateTime Mydate
        {
            get
            {
                return _Mydate;
            }
            set
            {
                if (_Mydate == value)
                    return;
                _Mydate = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, DateTime>>)(x => this.Mydate));
                Entity.date = value;
            }
        }

        depense Mydepense
        {
            get;
            set;
        }

        /// <summary>
        /// ISNEW must be set before Mymodeid is assigned, because that setter reads it to choose
        /// between the cheque list and the stored cheque. For a record with a key, each field is
        /// copied into its wrapper, which writes the same value back. Status is assigned after
        /// mode, so the stored status is the one kept.
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();
                ISNEW = IsNew();
                Isenabled = !IsNew();
                if (Entity != null && Repository.HasPrimaryKey(Entity))
                {
                    Mymodeid = Entity.modereglementid;
                    Myclientid = Entity.clientid;
                    Myemployeeid = Entity.employeeid;
                    Myagencebid = Entity.agencebid;
                    Mymontant = Entity.montant;
                    Mychequeid = Entity.fchequeid;
                    Myfamilledepenseid = Entity.familledepenseid;
                    Mystatus0id = Entity.statusreglementid;
                    Mydate = Entity.date;
                    Myecheance = Entity.echeance;
                    // The setters raise events only when a value changes. These calls refresh the
                    // bindings even when a wrapper already held the loaded value.
                    this.RaisePropertyChanged((Expression<Func<depenseViewModel, decimal>>)(x => this.Mymontant));
                    this.RaisePropertyChanged((Expression<Func<depenseViewModel, int>>)(x => this.Myfamilledepenseid));
                    this.RaisePropertyChanged((Expression<Func<depenseViewModel, int>>)(x => this.Mymodeid));
                    this.RaisePropertyChanged((Expression<Func<depenseViewModel, long?>>)(x => this.Myclientid));
                    this.RaisePropertyChanged((Expression<Func<depenseViewModel, int?>>)(x => this.Myemployeeid));

                    EditOrder(0);
                }
            }
            catch (Exception EX)
            {
                DXMessageBox.Show(EX.Message);
            }
        }

        bool _isenabled;

        /// <summary>
        /// OnEntityChanged sets this to true for an existing record and false for a new one.
        /// </summary>
        public bool Isenabled
        {

            get
            {
                return _isenabled;
            }

            set
            {
                _isenabled = value;
                this.RaisePropertyChanged((Expression<Func<depenseViewModel, bool>>)(x => this.Isenabled));
            }
        }

        public ObservableCollection<produit> Selected { get; set; } = new ObservableCollection<produit>();

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }

        /// <summary>
        /// ViewModelSource.Create builds the DevExpress runtime subclass that turns the [Command]
        /// methods into commands. That is also why the constructor is protected.
        /// </summary>
        public static depenseViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork>? unitOfWorkFactory = null, ViewModelInitInfo? parametre = null, string? docid = null)
        {
            return ViewModelSource.Create<depenseViewModel>(() => new depenseViewModel(unitOfWorkFactory, parametre, docid));
        }
        /// <summary>
        /// Uses the given unit-of-work factory, or UnitOfWorkSource's default when none is passed.
        /// The init info is then forwarded to OnParameterChanged.
        /// </summary>
        protected depenseViewModel(
            IUnitOfWorkFactory<IdepartmentContextUnitOfWork>? unitOfWorkFactory = null, ViewModelInitInfo? parametre = null, string? docid = null )
          : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.depenses, x => x.depenseid)
        {
            try
            {
                OnParameterChanged(parametre);
            }
            catch (Exception EX)
            {

            }

        }
    }
}
