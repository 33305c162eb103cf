/*
 * Serves as its own binding source for a WPF window: it implements INotifyPropertyChanged and
 * exposes lookup lists, form fields and detail collections as properties. Lookup lists are read
 * lazily through one shared departmentContext with no-tracking queries, and each is cached until
 * it is replaced. Replacing any of the three selection lists reruns affetmontant, which totals the
 * selected rows' resteapaye and rs values into Mymontant0 and Mymontantrs0. Setting Mytype0id or
 * Mymode0id cascades into other state. The type drives Mytypeid, Showrs and which named controls
 * are visible, and the mode forces Mystatus0id and Showinfocheque.
 */
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.ViewModels;
using DevExpress.Xpf.Grid.LookUp;
using FastReport;
using FastReport.Export.Pdf;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour creglementwindow.xaml
    /// </summary>
    public partial class creglementwindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store for mycontext. It stays null until the first lookup or query reads
        /// mycontext, which then creates it.
        /// </summary>
        private departmentContext _context;
        private List<object> _SelectedItemavs;
        private List<object> _SelectedItemimps;
        /// <summary>
        /// Rows picked in the document grid. affetmontant casts each item to Detailreglements, so
        /// any other item type makes that computation fail.
        /// </summary>
        private List<object> _SelectedItems;
        /// <summary>
        /// Cached list behind Typeaffectations. If it is null or empty, the getter rebuilds it.
        /// </summary>
        private ObservableCollection<TypereglementObject> _Typeaffectations;
        private ObservableCollection<string> agenceCollection;
        private ObservableCollection<TypereglementObject> _Typereglements;
        private long? _Myreglementid;
        private int? _Myemployeeid;
        private int? _Mydeviseid;
        private ObservableCollection<agenceb> _Lookupagences;
        private ObservableCollection<modereglement> _Lookupmode;
        private ObservableCollection<statusreglement> _Lookupstatus;
        private ObservableCollection<client> _LookUpclients;
        private ObservableCollection<employee> _Lookupemployees;
        private ObservableCollection<devise> _Lookupdevises;
        private int _Mymode0id;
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
        private ObservableCollection<cretenue> _Listedetretenues;
        private ObservableCollection<rreglement> _Listedets;
        private ObservableCollection<Detailreglements> _Listedet1s;
        private ObservableCollection<Detailreglements> _Listedetaffectimps;
        private ObservableCollection<Detailreglements> _Listedetaffects;
        private ObservableCollection<Detailreglements> _Listedetaffectavs;
        private ObservableCollection<Detailreglements> _Listedet2s;
        private bool _Isedit;
        private decimal _Mytauxrs0;
        private long myclientid;
        private bool firstin;
        private int mytypeid;

        /// <summary>
        /// Every lookup property and AgenceCollection query this one context, so they all share one
        /// departmentContext instance. Assigning a new context does not refresh lookups that are
        /// already cached, because each of them is loaded only while its own field is null.
        /// </summary>
        protected Model.departmentContext mycontext
        {
            get { return _context ?? (_context = new Model.departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies binding listeners. Callers pass the property name as a literal string, so the
        /// string must match the property's exact name or the binding will not refresh.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Avoir/retour rows chosen for offsetting. The equality test compares list references, so
        /// only assigning a new list instance triggers affetmontant. Adding items to the current
        /// list changes nothing until the list is replaced.
        /// </summary>
        public virtual List<object> SelectedItemavs
        {
            get { return _SelectedItemavs; }
            set
            {
                if (_SelectedItemavs == value)
                {
                    return;
                }
                _SelectedItemavs = value;
                RaisePropertyChanged("SelectedItemavs");
                // Recomputes the amount each time the selection is replaced, so Mymontant0 follows
                // the grid choice without an explicit call.
                affetmontant();
            }
        }
        /// <summary>
        /// Read only inside affetmontant. Changing it does not recompute the amount until one of
        /// the selection lists is next replaced.
        /// </summary>
        public bool ISaffectationrs { get; set; }

        /// <summary>
        /// Running totals of the selected rows' resteapaye. affetmontant resets both to zero on
        /// each run before it sums again.
        /// </summary>
        private decimal Totalaffectav { get; set; }
        private decimal Totalaffectfact { get; set; }

        /// <summary>
        /// Derives Mymontant0 and Mymontantrs0 from the current selections and Mytype0id. For
        /// Impayé it sums only SelectedItemimps. For other types it sums SelectedItems, subtracts
        /// eligible rs values when ISaffectationrs is set, then subtracts the SelectedItemavs
        /// total. Example: rows with resteapaye 100 and 50, one of which has rs 10 and rspaye 0,
        /// give 150 − 10 = 140. Avoirs totalling 30 then leave 110.
        /// </summary>
        private void affetmontant()
        {
            // Any exception, such as an item that does not cast to Detailreglements, is swallowed.
            // Mymontant0 and Mymontantrs0 then keep their previous values, while the two totals
            // may already have been reset to zero.
            try
            {
                decimal mymontant = 0;
                decimal mymontantrs = 0;

                Totalaffectfact = 0;
                Totalaffectav = 0;

                // The Impayé type uses its own selection list, and the other two lists are
                // ignored.
                if (Mytype0id == (int)Typereglement.Impayé)
                {
                    if (SelectedItemimps != null && SelectedItemimps.Any())
                    {
                        var select = SelectedItemimps.Select(x => x as Common.Detailreglements).ToList();
                        // In this branch mymontantrs is still zero, so mymontant equals the summed
                        // resteapaye. For example, 80 + 20 gives 100.
                        Totalaffectfact = select.Sum(x => x.resteapaye);

                        // A non-positive total leaves mymontant at zero.
                        if (Totalaffectfact > 0)
                            mymontant = Totalaffectfact - mymontantrs;

                    }
                }
                else
                {

                    if (SelectedItems != null && SelectedItems.Any())
                    {
                        var select = SelectedItems.Select(x => x as Common.Detailreglements).ToList();
                        Totalaffectfact = select.Sum(x => x.resteapaye);

                        // Only rows with a positive rs that has not been paid yet (rspaye == 0)
                        // contribute. Rows whose rs is already partly or fully paid are skipped.
                        if (ISaffectationrs)
                            mymontantrs = select.Where(x => x.rs > 0 && x.rspaye == 0).Sum(v => v.rs);
                        // The rs amount is kept out of the main amount and reported separately
                        // through Mymontantrs0.
                        if (Totalaffectfact > 0)
                            mymontant = Totalaffectfact - mymontantrs;

                    }
                    // Selected avoirs are applied after the invoices. When no invoice row is
                    // selected, mymontant is still zero here and the subtraction makes it
                    // negative.
                    if (SelectedItemavs != null && SelectedItemavs.Any())
                    {
                        var select = SelectedItemavs.Select(x => x as Common.Detailreglements).ToList();
                        Totalaffectav = select.Sum(x => x.resteapaye);

                        // Only a positive avoir total is subtracted. For example, 110 − 30 leaves
                        // 80.
                        if (Totalaffectav > 0)
                            mymontant -= Totalaffectav;
                    }
                }
                // This floors the result at zero. Avoirs of 200 against invoices of 150 give −50,
                // which becomes 0.
                if (mymontant < 0)
                    mymontant = 0;
                // Both outputs are assigned even when unchanged, because their setters raise
                // PropertyChanged without comparing values.
                Mymontantrs0 = mymontantrs;
                Mymontant0 = mymontant;

            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Impayé rows chosen when Mytype0id is Impayé. Like the other selection lists, it
        /// recomputes only when a new list reference is assigned.
        /// </summary>
        public virtual List<object> SelectedItemimps
        {
            get { return _SelectedItemimps; }
            set
            {
                if (_SelectedItemimps == value)
                {
                    return;
                }
                _SelectedItemimps = value;
                RaisePropertyChanged("SelectedItemimps");
                affetmontant();
            }
        }
        /// <summary>
        /// Main document rows. Their resteapaye sum is the starting amount for every type except
        /// Impayé.
        /// </summary>
        public virtual List<object> SelectedItems
        {
            get { return _SelectedItems; }
            set
            {
                if (_SelectedItems == value)
                {
                    return;
                }
                _SelectedItems = value;
                RaisePropertyChanged("SelectedItems");
                affetmontant();

            }
        }

        /// <summary>
        /// Document types offered for affectation, seven entries in total. Assigning an empty
        /// collection does not clear the list, because the next read rebuilds the default seven.
        /// </summary>
        public ObservableCollection<TypereglementObject> Typeaffectations
        {
            get
            {
                if (_Typeaffectations == null || !_Typeaffectations.Any())
                {
                    _Typeaffectations = new ObservableCollection<TypereglementObject>
                    {
                        new TypereglementObject((int) Galvalia.Common.Typereglement.Facture,Galvalia.Common.Typereglement.Facture),
                     new TypereglementObject((int) Galvalia.Common.Typereglement.Ticket, Galvalia.Common.Typereglement.Ticket),
                      new TypereglementObject((int) Galvalia.Common.Typereglement.BL, Galvalia.Common.Typereglement.BL),
                      new TypereglementObject((int) Galvalia.Common.Typereglement.Commande, Galvalia.Common.Typereglement.Commande),
                    
                       new TypereglementObject((int) Galvalia.Common.Typereglement.Avoir, Galvalia.Common.Typereglement.Avoir),
                    new TypereglementObject((int) Galvalia.Common.Typereglement.Retour, Galvalia.Common.Typereglement.Retour),

                     new TypereglementObject((int) Galvalia.Common.Typereglement.Impayé, Galvalia.Common.Typereglement.Impayé)
                    };
                }
                return _Typeaffectations;
            }
            set
            {
                if (_Typeaffectations == value)
                {
                    return;
                }
                _Typeaffectations = value;
                RaisePropertyChanged("Typeaffectations");
            }
        }

        /// <summary>
        /// Suggestion list of every distinct, non-empty agencereglement already stored on
        /// creglements. It is queried once and kept until it is reassigned.
        /// </summary>
        public ObservableCollection<string> AgenceCollection
        {
            get
            {
                if (agenceCollection == null)
                {
                    // Null and empty values are filtered out, and Distinct is applied in the query
                    // before ToList materialises it.
                    agenceCollection = new ObservableCollection<string>(mycontext.creglements.Where(x => !string.IsNullOrEmpty(x.agencereglement)).Select(x => x.agencereglement).Distinct().ToList());

                }
                return agenceCollection;
            }
            set { agenceCollection = value; RaisePropertyChanged("AgenceCollection"); }
        }

        /// <summary>
        /// Payment types offered in the type selector, eight entries. Like Typeaffectations, an
        /// empty assignment is replaced by the defaults on the next read.
        /// </summary>
        public ObservableCollection<TypereglementObject> Typereglements
        {
            get
            {
                if (_Typereglements == null || !_Typereglements.Any())
                {
                    _Typereglements = new ObservableCollection<TypereglementObject>
                    {
                        new TypereglementObject((int) Galvalia.Common.Typereglement.Facture,Galvalia.Common.Typereglement.Facture),
                      new TypereglementObject((int) Galvalia.Common.Typereglement.Ticket, Galvalia.Common.Typereglement.Ticket),
                      new TypereglementObject((int) Galvalia.Common.Typereglement.BL, Galvalia.Common.Typereglement.BL),
                        new TypereglementObject((int) Galvalia.Common.Typereglement.Commande, Galvalia.Common.Typereglement.Commande),

                     new TypereglementObject((int) Galvalia.Common.Typereglement.Acomptesursolde, Galvalia.Common.Typereglement.Acomptesursolde),
                     new TypereglementObject((int) Galvalia.Common.Typereglement.RistourneAV, Galvalia.Common.Typereglement.RistourneAV),
                                  new TypereglementObject((int) Galvalia.Common.Typereglement.RistourneBR, Galvalia.Common.Typereglement.RistourneBR),

                     new TypereglementObject((int) Galvalia.Common.Typereglement.Impayé, Galvalia.Common.Typereglement.Impayé)
                    };
                }
                return _Typereglements;
            }
            set
            {
                if (_Typereglements == value)
                {
                    return;
                }
                _Typereglements = value;
                RaisePropertyChanged("Typereglements");
            }
        }

        /// <summary>
        /// Plain auto-property with no change notification. Bindings will not see a value assigned
        /// after they first read it.
        /// </summary>
        public long Myid { get; set; }

        public long? Myreglementid
        {
            get { return _Myreglementid; }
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
            get { return _Myemployeeid; }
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
            get { return _Mydeviseid; }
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

        /// <summary>
        /// Mydate and Mymultipleid are auto-properties that raise no PropertyChanged event.
        /// </summary>
        public DateTime Mydate { get; set; }

        public long Mymultipleid { get; set; }

        /// <summary>
        /// Agency lookup. It is loaded once through agenceb.GetInfo over an untracked query, so
        /// edits to these objects are not tracked by mycontext.
        /// </summary>
        public ObservableCollection<agenceb> Lookupagences
        {
            get
            {
                if (_Lookupagences == null)
                {
                    _Lookupagences = new ObservableCollection<Model.agenceb>(Galvalia.Model.agenceb.GetInfo(mycontext.agencebs.AsNoTracking()));
                }
                return _Lookupagences;
            }
            set
            {
                if (_Lookupagences == value)
                {
                    return;
                }
                _Lookupagences = value;
                RaisePropertyChanged("Lookupagences");
            }
        }

        /// <summary>
        /// Only modes whose hidevente is false are listed, and they are ordered by priorite. The
        /// Mymode0id setter's rules depend on the mode ids chosen from this list.
        /// </summary>
        public ObservableCollection<modereglement> Lookupmode
        {
            get
            {
                if (_Lookupmode == null)
                {
                    _Lookupmode = new ObservableCollection<Model.modereglement>(Galvalia.Model.modereglement.GetInfo(mycontext.modereglements.AsNoTracking().Where(x => x.hidevente == false)).OrderBy(v => v.priorite));
                }
                return _Lookupmode;
            }
            set
            {
                if (_Lookupmode == value)
                {
                    return;
                }
                _Lookupmode = value;
                RaisePropertyChanged("Lookupmode");
            }
        }

        /// <summary>
        /// Status lookup, read untracked. Mystatus0id is also set automatically by the Mymode0id
        /// setter.
        /// </summary>
        public ObservableCollection<statusreglement> Lookupstatus
        {
            get
            {
                if (_Lookupstatus == null)
                {
                    _Lookupstatus = new ObservableCollection<Model.statusreglement>(mycontext.statusreglements.AsNoTracking());
                }
                return _Lookupstatus;
            }
            set
            {
                if (_Lookupstatus == value)
                {
                    return;
                }
                _Lookupstatus = value;
                RaisePropertyChanged("Lookupstatus");
            }
        }

        /// <summary>
        /// Clients are queried ordered by nom and passed through client.GetclientInfo with false
        /// before caching.
        /// </summary>
        public ObservableCollection<client> LookUpclients
        {
            get
            {
                if (_LookUpclients == null)
                {
                    _LookUpclients = new ObservableCollection<Model.client>(Galvalia.Model.client.GetclientInfo(mycontext.clients.AsNoTracking().OrderBy(x => x.nom), false));
                }
                return _LookUpclients;
            }
            set
            {
                if (_LookUpclients == value)
                {
                    return;
                }
                _LookUpclients = value;
                RaisePropertyChanged("LookUpclients");
            }
        }

        /// <summary>
        /// Employee lookup, loaded untracked on first read and then cached.
        /// </summary>
        public ObservableCollection<employee> Lookupemployees
        {
            get
            {
                if (_Lookupemployees == null)
                {
                    _Lookupemployees = new ObservableCollection<Model.employee>(mycontext.employees.AsNoTracking());
                }
                return _Lookupemployees;
            }
            set
            {
                if (_Lookupemployees == value)
                {
                    return;
                }
                _Lookupemployees = value;
                RaisePropertyChanged("Lookupemployees");
            }
        }

        /// <summary>
        /// Only closes the window. It performs no save and no disposal of the context.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Currency lookup for Mydeviseid, loaded untracked on first read.
        /// </summary>
        public ObservableCollection<devise> Lookupdevises
        {
            get
            {
                if (_Lookupdevises == null)
                {
                    _Lookupdevises = new ObservableCollection<Model.devise>(mycontext.devises.AsNoTracking());
                }
                return _Lookupdevises;
            }
            set
            {
                if (_Lookupdevises == value)
                {
                    return;
                }
                _Lookupdevises = value;
                RaisePropertyChanged("Lookupdevises");
            }
        }

        /// <summary>
        /// Changing the mode also drives Mystatus0id and Showinfocheque. Assigning the current
        /// value does nothing and leaves the status as it is.
        /// </summary>
        public int Mymode0id
        {
            get
            {
                return _Mymode0id;
            }
            set
            {
                if (_Mymode0id == value)
                {
                    return;
                }
                _Mymode0id = value;
                RaisePropertyChanged("Mymode0id");
                // Modes 2 and 3 force status 1, and every other mode forces status 2. For example,
                // mode 3 gives status 1, while mode 1 or 4 gives status 2.
                if (Mymode0id != 2 && Mymode0id != 3)
                {
                    Mystatus0id = 2;
                    RaisePropertyChanged("Mystatus0id");
                }
                else
                {
                    Mystatus0id = 1;
                    RaisePropertyChanged("Mystatus0id");
                }
                // Cheque details are shown for any mode id above 1. For example, mode 1 hides
                // them, while mode 4 shows them even though its status is 2.
                Showinfocheque = Mymode0id > 1;
            }
        }

        /// <summary>
        /// Plain auto-property and not used by any shown calculation.
        /// </summary>
        public decimal Mysoldeclt { get; set; }

        /// <summary>
        /// Switching type updates Showrs, Mytypeid and the visibility of several named controls
        /// directly. Those controls must already exist when this setter runs. The setter does not
        /// rerun affetmontant, so Mymontant0 keeps the amount from the previous type until a
        /// selection list is replaced.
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
                // rs applies to Facture always, and to BL only when mydbinit.showrsbl is set.
                // Showrs has no notifying setter, so the next line raises its change itself.
                Showrs = Mytype0id == (int)Typereglement.Facture || (Mytype0id == (int)Typereglement.BL && mydbinit.showrsbl);
                RaisePropertyChanged("Showrs");
                // These three controls use Hidden, so they keep their layout space when not shown.
                lbrs.Visibility = Showrs ? Visibility.Visible : Visibility.Hidden;
                chrs.Visibility = Showrs ? Visibility.Visible : Visibility.Hidden;
                this.lbtauxrs.Visibility = this.Showrs ? Visibility.Visible : Visibility.Hidden;
                // Maps the type id to Mytypeid. 4 gives 0, 99 gives 5, 98 gives 6, and any other
                // value passes through unchanged. For example, type 2 gives Mytypeid 2.
                switch (value)
                {
                    case 4:
                        {
                            Mytypeid = 0;
                            RaisePropertyChanged("Mytypeid");
                            break;
                        }
                    case 99:
                        {
                            Mytypeid = 5;
                            RaisePropertyChanged("Mytypeid");
                            break;
                        }
                    case 98:
                        {
                            Mytypeid = 6;
                            RaisePropertyChanged("Mytypeid");
                            break;
                        }
                    default:
                        {
                            Mytypeid = value;
                            RaisePropertyChanged("Mytypeid");
                            break;
                        }
                }
                // The avoir/retour affectation field appears only for Facture, BL and Ticket.
                if (Mytype0id == (int)Typereglement.Facture || Mytype0id == (int)Typereglement.BL || Mytype0id == (int)Typereglement.Ticket)
                {
                    txtaffecationav.Visibility = Visibility.Visible;
                    // BL and Ticket are offset by retours and Facture by avoirs, so only the label
                    // changes.
                    if (Mytype0id == (int)Typereglement.BL || Mytype0id == (int)Typereglement.Ticket)
                        txtaffecationav.Label = "Retour";
                    else
                        txtaffecationav.Label = "Avoir";
                }
                else
                    txtaffecationav.Visibility = Visibility.Hidden;

                // Exactly one document picker is visible: the impayé picker for Impayé and the
                // normal picker otherwise. The hidden one is collapsed.
                lookdocument.Visibility = (Mytype0id != (int)Typereglement.Impayé ? Visibility.Visible : Visibility.Collapsed);
                lookdocumentimp.Visibility = (Mytype0id == (int)Typereglement.Impayé ? Visibility.Visible : Visibility.Collapsed);
            }
        }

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
            }
        }

        /// <summary>
        /// No equality check, so every assignment notifies, including affetmontant writing the same
        /// value again.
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
        /// rs portion computed by affetmontant. It is zero unless ISaffectationrs was set when the
        /// selection last changed, and always zero for Impayé.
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
        /// Usually written by the Mymode0id setter. Direct assignment is still possible and lasts
        /// until the mode changes again.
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

        /// <summary>
        /// Auto-property with no notification, so the window does not announce a replacement.
        /// </summary>
        public rreglement Myrreglement { get; set; }

        /// <summary>
        /// Detail collections such as this one are never loaded lazily and stay null until
        /// assigned. Their setters only notify when a new instance is assigned.
        /// </summary>
        public ObservableCollection<cretenue> Listedetretenues
        {
            get
            {
                return _Listedetretenues;
            }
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
            get
            {
                return _Listedets;
            }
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
            get
            {
                return _Listedet1s;
            }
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

        public ObservableCollection<Detailreglements> Listedetaffectimps
        {
            get
            {
                return _Listedetaffectimps;
            }
            set
            {

                if (_Listedetaffectimps == value)
                {
                    return;
                }
                _Listedetaffectimps = value;
                RaisePropertyChanged("Listedetaffectimps");
            }
        }

        public ObservableCollection<Detailreglements> Listedetaffects
        {
            get
            {
                return _Listedetaffects;
            }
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
            get
            {
                return _Listedetaffectavs;
            }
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

        /// <summary>
        /// Same pattern as the other detail lists: the value is stored and a notification is raised
        /// on a new reference.
        /// </summary>
        public ObservableCollection<Detailreglements> Listedet2s
        {
            get
            {
                return _Listedet2s;
            }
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
        /// Always notifies, even when the same value is assigned. The Mymode0id setter sets it on
        /// each mode change.
        /// </summary>
        public bool Showinfocheque
        {
            get { return _showinfocheque; }
            set
            {
                _showinfocheque = value;
                RaisePropertyChanged("Showinfocheque");
            }
        }

        /// <summary>
        /// Raises no notification itself. The Mytype0id setter raises Showrs manually after
        /// recomputing it.
        /// </summary>
        public bool Showrs { get; set; }

    }
}
