/*
 * Partial window class that acts as its own data-binding source: every bound value lives in a
 * field here and its setter raises PropertyChanged. Lookup lists for agences, modes, statuses,
 * fournisseurs, employees, devises and agence names are loaded on first read from one shared
 * departmentContext and then cached. Changing the selected rows recomputes the amount fields
 * through affetmontant. The mode, bank and type setters also show or hide named controls and
 * reload the cheque lookup, so those setters need the window's controls to exist before they run.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Editors;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour freglementwindow.xaml
    /// </summary>
    public partial class freglementwindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext. It is created on first use, and every lookup query in this
        /// class then runs against that one instance.
        /// </summary>
        private Model.departmentContext _context;
        /// <summary>
        /// Selected rows whose remaining amounts are subtracted from the total in affetmontant.
        /// </summary>
        private List<object> _SelectedItemavs;
        private decimal _Mytauxrs0;
        /// <summary>
        /// Selected rows whose remaining amounts form the starting total in affetmontant.
        /// </summary>
        private List<object> _SelectedItems;
        private ObservableCollection<TypereglementObject> _Typeaffectations;
        ObservableCollection<string> agenceCollection;
        private ObservableCollection<TypereglementObject> _Typereglements;
        private long? _Myreglementid;
        private int? _Myemployeeid;
        private int? _Mydeviseid;
        private ObservableCollection<agenceb> _Lookupagences;
        private ObservableCollection<modereglement> _Lookupmode;
        private ObservableCollection<statusreglement> _Lookupstatus;
        private ObservableCollection<fournisseur> _LookUpfournisseurs;
        private ObservableCollection<employee> _Lookupemployees;

        private ObservableCollection<devise> _Lookupdevises;
        private int _Mymode0id;
        private int _Mychequeid;
        private cheque _Selectedcheque;
        private int _Mytype0id;
        private int _Mybanque0id;
        private decimal _Mymontant0;
        private string _Mybanque0;
        private string _Myraison0;
        private string _Mynumero0;
        private string _Mydescription0;
        private decimal _Mymontantrs0;
        private DateTime _Myecheance0;
        private int _Mystatus0id;
        private ObservableCollection<fretenue> _Listedetretenues;

        private ObservableCollection<rreglement> _Listedets;
        private ObservableCollection<Detailreglements> _Listedet1s;
        private ObservableCollection<Detailreglements> _Listedetaffects;
        private ObservableCollection<Detailreglements> _Listedetaffectavs;
        private ObservableCollection<Detailreglements> _Listedet2s;
        private bool _Isedit;
        private long myfournisseurid = 0;
        private bool firstin = false;
        private int mytypeid;

        /// <summary>
        /// Lazily creates the context on first read, so lookups can be read before anything assigns
        /// one. Assigning a new context does not clear the cached lookup collections, which keep
        /// the rows loaded through the old context.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                this.RaisePropertyChanged("mycontext");
            }
        }

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is copied to a local first, so a subscriber removed between the null check
        /// and the call cannot cause a null invocation.
        /// </summary>
        private void RaisePropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler temp = PropertyChanged;
            if (temp != null)
            {
                temp(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        /// <summary>
        /// Bound list of rows subtracted in the amount calculation. Items are expected to be
        /// Detailreglements.
        /// </summary>
        public virtual System.Collections.Generic.List<object> SelectedItemavs
        {
            get
            {
                return _SelectedItemavs;
            }
            set
            {
                // Only a new list instance passes this check. Adding items to the same list in
                // place neither notifies nor recomputes.
                if (object.ReferenceEquals(_SelectedItemavs, value))
                {
                    return;
                }

                _SelectedItemavs = value;
                this.RaisePropertyChanged("SelectedItemavs");
                // Recomputes Mymontant0 and Mymontantrs0 from both selections whenever this list
                // is replaced.
                affetmontant();
            }
        }
        /// <summary>
        /// Decides whether affetmontant also counts the rs amounts. It raises no notification and
        /// triggers no recompute, so a change takes effect only at the next selection change.
        /// </summary>
        public bool ISaffectationrs
        {
            get;set;
        }
        public decimal Mytauxrs0
        {
            get
            {

                return _Mytauxrs0; }
            set { _Mytauxrs0 = value;
                RaisePropertyChanged("Mytauxrs0");
            }
        }
        /// <summary>
        /// Sums of resteapaye over each selection. They are reset and refilled on every
        /// affetmontant call.
        /// </summary>
        private decimal Totalaffectav { get; set; } = 0;
        private decimal Totalaffectfact { get; set; } = 0;
        /// <summary>
        /// Derives the amount to pay from the two selections. Example with ISaffectationrs true:
        /// main rows resteapaye 1000 and 500, where the first has rs 50 and rspaye 0, give
        /// Totalaffectfact 1500, rs 50 and ret 1450. Subtracted rows resteapaye 300 with rs 20
        /// unpaid give Totalaffectav 300, rsav 20 and ret 1150. Then Mymontantrs0 is 50 - 20 = 30
        /// and Mymontant0 is 1150 + 20 = 1170. An item that is not a Detailreglements becomes null
        /// and throws here. The catch then leaves both amounts at their previous values.
        /// </summary>
        void affetmontant() {
            try
            {
                decimal ret=0;
                decimal rs = 0;
                decimal rsav = 0;
                this.Totalaffectfact = 0;
                this.Totalaffectav = 0;
                // With no main rows selected, ret stays 0, so only rsav can end up in Mymontant0.
                if (SelectedItems != null && SelectedItems.Any())
                {
                    var freglements = (from x in SelectedItems select x as Detailreglements).ToList();
                  this.Totalaffectfact=  freglements.Sum(x => x.resteapaye);
                    if (this.ISaffectationrs)
                    {
                      // Counts only rows that carry a positive rs and have none of it paid yet,
                      // that is rspaye equal to 0.
                      rs=  freglements.Where(x => x.rs>0 && x.rspaye==0).Sum(v => v.rs);
                    }
                    // ret is set only from a positive total. A zero or negative sum leaves ret at
                    // 0.
                    if (this.Totalaffectfact > 0 )
                    {
                        ret =  this.Totalaffectfact -rs;
                    }
                }
                if (SelectedItemavs != null && SelectedItemavs.Any())
                {
                    var freglements = (from x in SelectedItemavs select x as Detailreglements).ToList();
                   this.Totalaffectav = freglements.Sum(x => x.resteapaye);
                    if (this.ISaffectationrs)
                    {
                       // Same filter as above, applied to the subtracted rows.
                       rsav= freglements.Where(x => x.rs>0 && x.rspaye==0).Sum(v => v.rs);
                    }

                    if (this.Totalaffectav > 0)
                    {
                        // A selection larger than the main total drives ret below zero here. For
                        // example, 500 minus 800 gives -300, which the clamp below turns into 0.
                        ret -= this.Totalaffectav;
                    }
                }
                // ret never goes below zero. The rs difference, however, is not clamped and can be
                // negative.
                if (ret < 0)
                    ret = 0;
                // The net rs is the unpaid rs on main rows minus the unpaid rs on subtracted rows.
                // It is 0 for both when ISaffectationrs is false.
                this.Mymontantrs0= rs- rsav;
                // rsav is added back, so the rs on subtracted rows is not removed twice from the
                // payable amount.
                this.Mymontant0 =  ret + rsav;
              
            }
            catch (Exception)
            {
               
            }
        }
        /// <summary>
        /// Bound list of the main selected rows, with the same reference-change rule and recompute
        /// as SelectedItemavs.
        /// </summary>
        public virtual System.Collections.Generic.List<object> SelectedItems
        {
            get
            {
                return _SelectedItems;
            }
            set
            {
                if (object.ReferenceEquals(_SelectedItems, value))
                {
                    return;
                }

                _SelectedItems = value;
                this.RaisePropertyChanged("SelectedItems");
                affetmontant();
            }
        }

        /// <summary>
        /// Types offered for affectation, with codes 0, 2, 3, 5 and 6. Codes 5 and 6 are the values
        /// that Mytype0id maps 99 and 98 onto.
        /// </summary>
        public ObservableCollection<TypereglementObject> Typeaffectations
        {
            get {
                // The list is rebuilt whenever it is null or has been emptied, so clearing it from
                // outside restores the defaults on the next read.
                if (_Typeaffectations == null || !_Typeaffectations.Any())
                {
                    _Typeaffectations = new ObservableCollection<TypereglementObject>()
                    {
                        new TypereglementObject(0, Typereglement.Facture),
                        new TypereglementObject(2, Typereglement.BL),
                        new TypereglementObject(3, Typereglement.Commande),
                        new TypereglementObject(5, Typereglement.Avoir),
                         new TypereglementObject(6, Typereglement.Retour)
                    };
                }
                return _Typeaffectations;
            }
            set
            {
                if (object.ReferenceEquals(_Typeaffectations, value))
                {
                    return;
                }

                _Typeaffectations = value;
                this.RaisePropertyChanged("Typeaffectations");
            }
        }
        /// <summary>
        /// Distinct non-empty agencereglement values already stored in freglements. They are
        /// queried once and cached until the property is reassigned.
        /// </summary>
        public ObservableCollection<string> AgenceCollection
        {
            get
            {
                if (agenceCollection == null)
                {
                    agenceCollection = new ObservableCollection<string>(
                        mycontext.freglements.Where(x => !string.IsNullOrEmpty(x.agencereglement))
                                            .Select(x => x.agencereglement).Distinct().ToList());
                }
                return agenceCollection;
            }
            set
            {
                this.agenceCollection = value;
                RaisePropertyChanged("AgenceCollection");
            }
        }

        /// <summary>
        /// Types offered for the payment itself. Codes 4, 99 and 98 are translated to affectation
        /// codes in the Mytype0id setter.
        /// </summary>
        public ObservableCollection<TypereglementObject> Typereglements
        {
            get
            {
                // Same refill-on-empty rule as Typeaffectations.
                if (_Typereglements == null || !_Typereglements.Any())
                {
                    _Typereglements = new ObservableCollection<TypereglementObject>()
                    {
                        new TypereglementObject(0, Typereglement.Facture),
                        new TypereglementObject(2, Typereglement.BL),
                        new TypereglementObject(3, Typereglement.Commande),
                        new TypereglementObject(4, Typereglement.Acomptesursolde),
                        new TypereglementObject(99, Typereglement.RistourneAV),
                        new TypereglementObject(98, Typereglement.RistourneBR)
                    };
                }
                return _Typereglements;
            }
            set
            {
                if (object.ReferenceEquals(_Typereglements, value))
                {
                    return;
                }

                _Typereglements = value;
                this.RaisePropertyChanged("Typereglements");
            }
        }
        /// <summary>
        /// Plain auto-properties such as this one raise no change notification, so bindings see
        /// only the value present when they first read it.
        /// </summary>
        public long Myid { get; set; }

        public long? Myreglementid
        {
            get
            {
                return _Myreglementid;
            }
            set
            {
                if (_Myreglementid == value)
                {
                    return;
                }

                _Myreglementid = value;
                RaisePropertyChanged("Myreglementid");
            }
        }

        public int? Myemployeeid
        {
            get
            {
                return _Myemployeeid;
            }
            set
            {
                if (_Myemployeeid == value)
                {
                    return;
                }

                _Myemployeeid = value;
                RaisePropertyChanged("Myemployeeid");
            }
        }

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
                RaisePropertyChanged("Mydeviseid");
            }
        }

        public DateTime Mydate { get; set; }

        public long Mymultipleid { get; set; }

        /// <summary>
        /// Every lookup below follows one pattern: load once through the shared context without
        /// change tracking, then keep the cached collection until a different instance is assigned.
        /// </summary>
        public ObservableCollection<agenceb> Lookupagences
        {
            get
            {
                if (_Lookupagences == null)
                {
                    _Lookupagences = new ObservableCollection<agenceb>(agenceb.GetInfo(mycontext.agencebs.AsNoTracking()));
                }
                return _Lookupagences;
            }
            set
            {
                if (object.ReferenceEquals(_Lookupagences, value))
                {
                    return;
                }

                _Lookupagences = value;
                this.RaisePropertyChanged("Lookupagences");
            }
        }

        public ObservableCollection<modereglement> Lookupmode
        {
            get
            {
                if (_Lookupmode == null)
                {
                    // Only modes with hidevente false are listed. Sorting by priorite happens on
                    // the result of GetInfo, not in the database query.
                    _Lookupmode = new ObservableCollection<modereglement>(modereglement.GetInfo(mycontext.modereglements.AsNoTracking().Where(x => x.hidevente == false)).OrderBy(v => v.priorite));
                }
                return _Lookupmode;
            }
            set
            {
                if (object.ReferenceEquals(_Lookupmode, value))
                {
                    return;
                }

                _Lookupmode = value;
                this.RaisePropertyChanged("Lookupmode");
            }
        }

        public ObservableCollection<statusreglement> Lookupstatus
        {
            get
            {
                if (_Lookupstatus == null)
                {
                    _Lookupstatus = new ObservableCollection<statusreglement>(mycontext.statusreglements.AsNoTracking());
                }
                return _Lookupstatus;
            }
            set
            {
                if (object.ReferenceEquals(_Lookupstatus, value))
                {
                    return;
                }

                _Lookupstatus = value;
                this.RaisePropertyChanged("Lookupstatus");
            }
        }

        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                if (_LookUpfournisseurs == null)
                {
                    // Fournisseurs are ordered by nom in the query before GetfournisseurInfo runs.
                    _LookUpfournisseurs = new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs.AsNoTracking().OrderBy(x => x.nom)));
                }
                return _LookUpfournisseurs;
            }
            set
            {
                if (object.ReferenceEquals(_LookUpfournisseurs, value))
                {
                    return;
                }

                _LookUpfournisseurs = value;
                this.RaisePropertyChanged("LookUpfournisseurs");
            }
        }

        public ObservableCollection<employee> Lookupemployees
        {
            get
            {
                if (_Lookupemployees == null)
                {
                    _Lookupemployees = new ObservableCollection<employee>(mycontext.employees.AsNoTracking());
                }
                return _Lookupemployees;
            }
            set
            {
                if (object.ReferenceEquals(_Lookupemployees, value))
                {
                    return;
                }

                _Lookupemployees = value;
                this.RaisePropertyChanged("Lookupemployees");
            }
        }

        public ObservableCollection<devise> Lookupdevises
        {
            get
            {
                if (_Lookupdevises == null)
                {
                    _Lookupdevises = new ObservableCollection<devise>(mycontext.devises.AsNoTracking());
                }
                return _Lookupdevises;
            }
            set
            {
                if (object.ReferenceEquals(_Lookupdevises, value))
                {
                    return;
                }

                _Lookupdevises = value;
                this.RaisePropertyChanged("Lookupdevises");
            }
        }

        /// <summary>
        /// Selecting a mode also sets the default status, the cheque panel, the labels for the
        /// cheque number and the cheque list, in that order.
        /// </summary>
        public int Mymode0id
        {
            get
            {
                return _Mymode0id;
            }
            set
            {
                // An unchanged mode returns early, so none of the side effects below run again.
                if (_Mymode0id == value)
                {
                    return;
                }
                _Mymode0id = value;
                RaisePropertyChanged("Mymode0id");
                // Modes 2 and 3 set status 1, and every other mode sets status 2.
                if (Mymode0id != 2 && Mymode0id != 3)
                {
                    this.Mystatus0id = 2;
                    // This raise still notifies when the Mystatus0id setter returned early because
                    // the status was already equal.
                    RaisePropertyChanged("Mystatus0id");
                }
                else
                {
                    this.Mystatus0id = 1;
                    RaisePropertyChanged("Mystatus0id");
                }

                // Cheque details are shown for every mode above 1.
                this.Showinfocheque = Mymode0id > 1;
                // The free-entry number label is shown for modes above 2, or for mode 2 when no
                // chequier is used. The chequier label below is shown only for mode 2 with a
                // chequier, so for mode 2 at most one of the two is visible.
                this.lbnumcheque.Visibility = (Mymode0id > 2 || (Mymode0id == 2 && !this.ISchequier)) ? Visibility.Visible : Visibility.Hidden;
                this.lbnumcheque2.Visibility = (Mymode0id == 2 && this.ISchequier) ? Visibility.Visible : Visibility.Hidden;
                // Runs after the mode is stored, because remplir_cheque reads Mymode0id to decide
                // whether to load cheques.
                remplir_cheque(null);
            }
        }

       

        /// <summary>
        /// This setter and Selectedcheque raise on every assignment, even when the value is
        /// unchanged.
        /// </summary>
        public int Mychequeid
        {
            get
            {
                return _Mychequeid;
            }
            set
            {
                _Mychequeid = value;
                RaisePropertyChanged("Mychequeid");
            }
        }

        public cheque Selectedcheque
        {
            get
            {
                return _Selectedcheque;
            }
            set
            {
                _Selectedcheque = value;
                RaisePropertyChanged("Selectedcheque");
            }
        }

        /// <summary>
        /// Does not reload the cheque list by itself. The list refreshes at the next mode or bank
        /// change.
        /// </summary>
        public bool ISchequier {
            get { return _ischequier; }
            set { _ischequier = value;
                RaisePropertyChanged("ISchequier");
            }
        }
        /// <summary>
        /// Rebuilds the cheque lookup. The list is emptied first and is filled only for a chequier
        /// with a bank selected and mode 2.
        /// </summary>
        void remplir_cheque(object obj)
        {
            try
            {
                // _detcheques must already be non-null. Otherwise Clear throws, the catch discards
                // the exception, and the lookup source is left unchanged.
                _detcheques.Clear();
                if (ISchequier && Mybanque0id > 0 && Mymode0id == 2)
                {
                    // Loads cheques of the selected bank with statuschequeid 4, ordered by numero.
                    // The field is replaced directly, so no PropertyChanged is raised for
                    // Detcheques.
                    _detcheques =new ObservableCollection<cheque>( cheque.GetInfo(mycontext.cheques.Where(x => x.agencebid == this.Mybanque0id && x.statuschequeid == 4).OrderBy(x => x.numero)));
                }
                // The lookup is pointed at the collection explicitly, because the field
                // replacement above does not notify bindings.
                lookcheque.ItemsSource = Detcheques;
            }
            catch (Exception)
            {
             
            }
        }

        /// <summary>
        /// The getter just returns the field. Only the setter raises a notification.
        /// </summary>
        public ObservableCollection<cheque> Detcheques
        {
            get {
                try
                {
                    return _detcheques;
                }
                catch (Exception)
                {

                }
              return  null; }
            set { _detcheques = value;
                RaisePropertyChanged("Detcheques");
            }
        }

        public decimal Mysoldeclt { get; set; }

        /// <summary>
        /// The type drives whether the rs controls are shown, the affectation code in Mytypeid, and
        /// the label and visibility of txtaffecationav.
        /// </summary>
        public int Mytype0id
        {
            get
            {
                return _Mytype0id;
            }
            set
            {
                if (_Mytype0id == value)
                {
                    return;
                }
                _Mytype0id = value;
                RaisePropertyChanged("Mytype0id");
                // && binds tighter than ||, so type 0 always shows rs, and type 2 shows it only
                // when mydbinit.showrsbl is true. Showrs has no notifying setter, hence the
                // explicit raise.
                Showrs = Mytype0id == 0 || Mytype0id == 2 && mydbinit.showrsbl;
                RaisePropertyChanged("Showrs");
                this.lbrs.Visibility = Showrs ? Visibility.Visible : Visibility.Hidden;
                this.chrs.Visibility = Showrs ? Visibility.Visible : Visibility.Hidden;
                // Translates payment codes to affectation codes: 4 becomes 0, 99 becomes 5 and 98
                // becomes 6. Any other code is copied as is, for example 2 stays 2.
                switch (value)
                {
                    case 4:
                        Mytypeid = 0;
                        RaisePropertyChanged("Mytypeid");
                        break;
                    case 99:
                        Mytypeid = 5;
                        RaisePropertyChanged("Mytypeid");
                        break;
                    case 98:
                        Mytypeid = 6;
                        RaisePropertyChanged("Mytypeid");
                        break;
                    default:
                        Mytypeid = value;
                        RaisePropertyChanged("Mytypeid");
                        break;
                }
                // The field for the subtracted selection is shown only for types 0, 1 and 2. It
                // reads "Retour" for 1 and 2 and "Avoir" for 0.
                if (Mytype0id == 0 || Mytype0id == 2 || Mytype0id == 1)
                {
                    this.txtaffecationav.Visibility = Visibility.Visible;
                    if (Mytype0id == 2 || Mytype0id == 1)
                    {
                        this.txtaffecationav.Label = "Retour";
                    }
                    else
                    {
                        this.txtaffecationav.Label = "Avoir";
                    }
                }
                else
                {
                    txtaffecationav.Visibility = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Changing the bank reloads the cheque lookup, because the cheques are filtered by
        /// agencebid.
        /// </summary>
        public int Mybanque0id
        {
            get
            {
                return _Mybanque0id;
            }
            set
            {
                if (_Mybanque0id == value)
                {
                    return;
                }

                _Mybanque0id = value;
                RaisePropertyChanged("Mybanque0id");
                remplir_cheque(null);
            }
        }

        /// <summary>
        /// Raises on every assignment, so each affetmontant run notifies bindings even when the
        /// amount is unchanged.
        /// </summary>
        public decimal Mymontant0
        {
            get
            {
                return _Mymontant0;
            }
            set
            {
                _Mymontant0 = value;
                RaisePropertyChanged("Mymontant0");
            }
        }

        public string Mybanque0
        {
            get
            {
                return _Mybanque0;
            }
            set
            {
                if (_Mybanque0 == value)
                {
                    return;
                }

                _Mybanque0 = value;
                RaisePropertyChanged("Mybanque0");
            }
        }

        public string Myraison0
        {
            get
            {
                return _Myraison0;
            }
            set
            {
                if (_Myraison0 == value)
                {
                    return;
                }

                _Myraison0 = value;
                RaisePropertyChanged("Myraison0");
            }
        }

        public string Mynumero0
        {
            get
            {
                return _Mynumero0;
            }
            set
            {
                if (_Mynumero0 == value)
                {
                    return;
                }

                _Mynumero0 = value;
                RaisePropertyChanged("Mynumero0");
            }
        }

        public string Mydescription0
        {
            get
            {
                return _Mydescription0;
            }
            set
            {
                if (_Mydescription0 == value)
                {
                    return;
                }

                _Mydescription0 = value;
                RaisePropertyChanged("Mydescription0");
            }
        }

        /// <summary>
        /// Holds the net rs computed by affetmontant, which can be negative.
        /// </summary>
        public decimal Mymontantrs0
        {
            get
            {
                return _Mymontantrs0;
            }
            set
            {
                _Mymontantrs0 = value;
                RaisePropertyChanged("Mymontantrs0");
            }
        }

        public DateTime Myecheance0
        {
            get
            {
                return _Myecheance0;
            }
            set
            {
                if (_Myecheance0 == value)
                {
                    return;
                }

                _Myecheance0 = value;
                RaisePropertyChanged("Myecheance0");
            }
        }

        /// <summary>
        /// Also set indirectly by the Mymode0id setter. An equal value returns early without
        /// notifying.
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
                {
                    return;
                }

                _Mystatus0id = value;
                RaisePropertyChanged("Mystatus0id");
            }
        }

        public rreglement Myrreglement { get; set; }

        /// <summary>
        /// Liste Retenue
        /// </summary>
        public ObservableCollection<fretenue> Listedetretenues
        {
            get { return _Listedetretenues; }
            // == on two collections compares references, so only a different instance notifies.
            // The same applies to the list properties below.
            set
            {
                if (_Listedetretenues == value)
                {
                    return;
                }

                _Listedetretenues = value;
                RaisePropertyChanged("Listedetretenues");
            }
        }

        public ObservableCollection<rreglement> Listedets
        {
            get { return _Listedets; }
            set
            {
                if (_Listedets == value)
                {
                    return;
                }

                _Listedets = value;
                RaisePropertyChanged("Listedets");
            }
        }

        public ObservableCollection<Detailreglements> Listedet1s
        {
            get { return _Listedet1s; }
            set
            {
                if (_Listedet1s == value)
                {
                    return;
                }

                _Listedet1s = value;
                RaisePropertyChanged("Listedet1s");
            }
        }

        public ObservableCollection<Detailreglements> Listedetaffects
        {
            get { return _Listedetaffects; }
            set
            {
                if (_Listedetaffects == value)
                {
                    return;
                }

                _Listedetaffects = value;
                RaisePropertyChanged("Listedetaffects");
            }
        }

        public ObservableCollection<Detailreglements> Listedetaffectavs
        {
            get { return _Listedetaffectavs; }
            set
            {
                if (_Listedetaffectavs == value)
                {
                    return;
                }

                _Listedetaffectavs = value;
                RaisePropertyChanged("Listedetaffectavs");
            }
        }

        public ObservableCollection<Detailreglements> Listedet2s
        {
            get { return _Listedet2s; }
            set
            {
                if (_Listedet2s == value)
                {
                    return;
                }

                _Listedet2s = value;
                RaisePropertyChanged("Listedet2s");
            }
        }

        /// <summary>
        /// Set from the Mymode0id setter, true for modes above 1. It raises on every assignment.
        /// </summary>
        public bool Showinfocheque
        {
            get
            {
                return _showinfocheque;
            }
            set
            {
                _showinfocheque = value;
                RaisePropertyChanged("Showinfocheque");
            }
        }

        /// <summary>
        /// Has no notification of its own. The Mytype0id setter assigns it and raises "Showrs"
        /// explicitly.
        /// </summary>
        public bool Showrs
        {
            get;set;
        }
    }
}
