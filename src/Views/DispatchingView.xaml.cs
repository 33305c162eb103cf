/*
 * Sets up a WPF user control that serves as its own binding source and publishes a lazily created
 * data context and several lazily created observable collections, with change notification on each
 * property setter. The constructor first builds the control, then sets a date range covering
 * today. It then looks up the latest-ending active promotion whose end is not before today and
 * fills listeremises with that promotion's distinct positive discount rates, after a leading 0.
 * Any exception during construction is caught, leaving whatever state was reached.
 */
using DevExpress.Xpf.CodeView;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Controls;

namespace Galvalia.Views
{
    public partial class dispatchingView : UserControl, INotifyPropertyChanged
    {

        #region Declarations
        /// <summary>
        /// Null until mycontext is first read.
        /// </summary>
        private Model.departmentContext _context;
        public Model.departmentContext mycontext
        {
            // The first read creates a departmentContext and caches it, so every later read,
            // including each constructor query, uses that same instance until the setter replaces
            // it.
            get { return _context ?? (_context = new Model.departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        Model.fournisseur _SelectedFournisseur;

        /// <summary>
        /// The constructor sets these to midnight and 23:59 of the current day.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        private List<object> selectedsaisons;

        private List<object> selectedremise;
        private List<object> selectedrayon;
        private List<object> selectedfamilles;
        private List<object> selectedsousfamilles;

        ProgressDialog pb;
        private ObservableCollection<Model.dispatching> _Listedet2s;


        private ObservableCollection<Model.detdispatchingsview> _Listedet3s;



        private ObservableCollection<dispatchingdata> _Listedets;
        /// <summary>
        /// Returns the cached collection and creates an empty one on first read; the null after the
        /// catch is returned only if that creation throws.
        /// </summary>
        public ObservableCollection<Galvalia.Model.dispatching> Listedet2s
        {
            get
            {
                try
                {
                    if (_Listedet2s == null)
                    {
                        _Listedet2s = new ObservableCollection<dispatching>(); ;
                    }
                    return _Listedet2s;
                }
                catch (Exception ex) { }
                return null;
            }
            set
            {
                _Listedet2s = value;
                RaisePropertyChanged("Listedet2s");
            }
        }
        /// <summary>
        /// Same lazy pattern as Listedet2s: an empty collection is created on first read and then
        /// reused.
        /// </summary>
        public ObservableCollection<Galvalia.Model.detdispatchingsview> Listedet3s
        {
            get
            {
                try
                {
                    if (_Listedet3s == null)
                    {
                        _Listedet3s = new ObservableCollection<detdispatchingsview>();
                    }
                    return _Listedet3s;
                }
                catch (Exception ex) { }
                return null;
            }
            set
            {
                _Listedet3s = value;
                RaisePropertyChanged("Listedet3s");
            }
        }
        /// <summary>
        /// Same lazy pattern: an empty collection is created on first read and then reused.
        /// </summary>
        public ObservableCollection<dispatchingdata> Listedets
        {
            get
            {
                try
                {
                    if (_Listedets == null)
                    {
                        _Listedets = new ObservableCollection<dispatchingdata>();
                    }

                    return _Listedets;
                }
                catch (Exception ex) { }
                return null;
            }
            set
            {
                _Listedets = value;
                RaisePropertyChanged("Listedets");
            }
        }

        private ObservableCollection<Model.sousfamille> _sousfamilles;
        private ObservableCollection<Model.famille> _familles;
        private ObservableCollection<decimal> _listeremises;
        /// <summary>
        /// On first read the list is seeded with a single 0, so it holds a zero-discount entry even
        /// when no promotion is found.
        /// </summary>
        public ObservableCollection<decimal> listeremises
        {
            get
            {
                try
                {
                    if (_listeremises == null)
                    {
                        _listeremises = new ObservableCollection<decimal>() { 0 };
                    }
                    return _listeremises;
                }
                catch (Exception ex) { }
                return null;
            }
            set
            {
                _listeremises = value;
                RaisePropertyChanged("listeremises");
            }
        }
        private ObservableCollection<Model.category4> _saisons;
        private ObservableCollection<Model.category> _rayons;
        private ObservableCollection<Model.fournisseur> _LookUpfournisseurs;

        private List<object> selectedsites;
        private ObservableCollection<Model.site> _sites;

        private ObservableCollection<Model.taille> _tailles;
        private ObservableCollection<Model.couleur> _couleurs;
        private List<object> selectedtailles;
        private List<object> selectedcouleurs;

        private DevExpress.Xpf.PivotGrid.PivotGridField fieldCompanyName;
        private List<object> companies;
        ProgressDialog pb2;

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Notifies only when a handler is attached; the string passed must match the property name
        /// exactly or bindings will not refresh.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public int Modeid { get; set; }

        /// <summary>
        /// Holds the id of the promotion chosen in the constructor, and stays 0 when none matches.
        /// </summary>
        int Mycodepromoid { get; set; }
        public dispatchingView()
        {
            // Created before the try block, so this collection exists even if construction fails.
            _LookUpfournisseurs = new ObservableCollection<Model.fournisseur>();

            try
            {
                Model.codesoldepromo lastremise;


                // Runs before DataContext is set, so XAML bindings resolve against this control's
                // own properties.
                InitializeComponent();
                DataContext = this;

                datedebut = DateTime.Now.Date;
                // Example: at 14:30 on any day, datedebut is 00:00 that day and datefin is 23:59
                // that day.
                datefin = DateTime.Now.Date.AddHours(23).AddMinutes(59);

                // Going through the setter resets the list to just 0 and raises a change
                // notification.
                listeremises = new ObservableCollection<decimal> { 0 };

                // An active promotion qualifies if it ends at or after today's midnight, so one
                // that ended yesterday is excluded. The latest-ending one wins, and if none
                // qualifies, null skips the discount loading entirely.
                lastremise = mycontext.codesoldepromos.Where(x => x.isactif == true && x.datefin >= datedebut).OrderByDescending(x => x.datefin).FirstOrDefault();


                if (lastremise != null)
                {
                    Mycodepromoid = lastremise.codesoldepromoid;
                    List<decimal> mylistremise= new List<decimal>();

                    // Each of the five discount columns is queried separately and keeps only its
                    // own distinct values above zero, so zeros never reach the list and cannot
                    // duplicate the leading 0.
                    var listeremising = mycontext.detcodesoldepromos.Where(x => x.codesoldepromoid == lastremise.codesoldepromoid && x.remise > 0)
                                                 .Select(x => x.remise).Distinct().ToList();
                    if (listeremising != null && listeremising.Any())
                    {
                        mylistremise.AddRange(listeremising);
                    }

                    var listeremisein = mycontext.detcodesoldepromos.Where(x => x.codesoldepromoid == lastremise.codesoldepromoid && x.remise2 > 0)
                                                .Select(x => x.remise2).Distinct().ToList();
                    if (listeremisein != null && listeremisein.Any())
                    {
                        mylistremise.AddRange(listeremisein);
                    }

                    var listeremisin = mycontext.detcodesoldepromos.Where(x => x.codesoldepromoid == lastremise.codesoldepromoid && x.remise3 > 0)
                                               .Select(x => x.remise3).Distinct().ToList();
                    if (listeremisin != null && listeremisin.Any())
                    {
                        mylistremise.AddRange(listeremisin);
                    }

                    var listeremise4 = mycontext.detcodesoldepromos.Where(x => x.codesoldepromoid == lastremise.codesoldepromoid && x.remise4 > 0)
                                              .Select(x => x.remise4).Distinct().ToList();
                    if (listeremise4 != null && listeremise4.Any())
                    {
                        mylistremise.AddRange(listeremise4);
                    }

                    var listeremise5 = mycontext.detcodesoldepromos.Where(x => x.codesoldepromoid == lastremise.codesoldepromoid && x.remise5 > 0)
                                              .Select(x => x.remise5).Distinct().ToList();
                    if (listeremise5 != null && listeremise5.Any())
                    {
                        mylistremise.AddRange(listeremise5);
                    }

                    // Duplicates across columns are removed before appending. Example: remise
                    // gives 10,20 and remise2 gives 20,30, which combine to 10,20,20,30 and become
                    // 10,20,30. The list then reads 0,10,20,30.
                    if (mylistremise != null && mylistremise.Any())
                    {
                        mylistremise=mylistremise.Distinct().ToList();
                        // Values are appended in column order and first-seen order, not sorted.
                        listeremises.AddRange(mylistremise);
                    }
               
                }
            }
            catch (Exception ex)
            {

            }
        }




    }
}
