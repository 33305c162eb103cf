/*
 * Loads the payment rows from creglements and freglements for one year, optionally narrowed to
 * chosen months and payment modes, and exposes them with their totals and the difference between
 * them. The constructor picks the current year and offers it plus the five previous years.
 * Afficher runs remplir_encaissement, which reads the month and mode selections, queries both sets
 * without tracking, maps them through GetfichesuivedetInfo and sums montantnet, then raises
 * notifications for both lists. A single departmentContext is created on first use and shared by
 * the mode list and both queries. MyClose removes this view's entry from the shared menu.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Galvalia.ViewModels
{
    public class balanceViewModel : ViewModelBase
    {
        #region private area

        /// <summary>
        /// Looked up through GetService on every read rather than cached.
        /// </summary>
        protected IDocumentManagerService DocumentManagerService
        {
            get { return this.GetService<IDocumentManagerService>(); }
        }

        departmentContext _context;
        /// <summary>
        /// Creates one departmentContext on first read and keeps it. Because modes is cached after
        /// its first load, assigning a new context only affects later queries in
        /// remplir_encaissement.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }

            set
            {
                _context = value;
                this.RaisePropertyChanged(nameof(mycontext));
            }
        }
        /// <summary>
        /// Filled by the constructor in descending order. If the current year is Y, it holds Y down
        /// to Y-5.
        /// </summary>
        public List<int> Listeannes { get; set; }
        bool ignorerespeces;
        public bool Ignorerespeces
        {
            get { return ignorerespeces; }
            set
            {
                if (ignorerespeces == value)
                    return;
                ignorerespeces = value;
                this.RaisePropertyChanged(nameof(Ignorerespeces));
            }
        }

        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        public virtual string Mytitle { get; set; }

        /// <summary>
        /// Set only by remplir_encaissement. These are plain auto-properties, so that method raises
        /// their notifications itself.
        /// </summary>
        public virtual decimal Myencaissement { get; set; }
        public virtual decimal Mydecaissement { get; set; }
        public virtual decimal Mysolde { get; set; }

        private bool affichaffectation = true;


        #endregion
        #region Constructor
		
        public balanceViewModel()
        {
            try
            {
                Selectedannee = DateTime.Now.Year;
                this.RaisePropertyChanged("Selectedannee");
                Listeannes = new List<int>();
                // The loop runs six times, from Selectedannee down to Selectedannee - 5 inclusive.
                for (int i = Selectedannee; i >= Selectedannee - 5; i--)
                {
                    Listeannes.Add(i);
                }
            }
            catch (Exception e)
            {
            }
        }
        #endregion
        #region public variables 

        public bool Affichaffectation
        {
            get { return affichaffectation; }
            set
            {
                if (affichaffectation == value)
                    return;
                affichaffectation = value;
                this.RaisePropertyChanged(nameof(Affichaffectation));
            }
        }

        /// <summary>
        /// Each element is cast to indicateurstat in remplir_encaissement. Any other element type
        /// throws there and ends the load in its catch.
        /// </summary>
        private List<object> selectedmois;
        public List<object> SelectedMois
        {
            get { return selectedmois; }
            set
            {
                if (selectedmois == value)
                    return;
                selectedmois = value;
                this.RaisePropertyChanged(nameof(SelectedMois));
            }
        }

        /// <summary>
        /// 0 means no year has been chosen. remplir_encaissement then uses the current year
        /// instead.
        /// </summary>
        private int selectedannee = 0;
        public int Selectedannee
        {
            get { return selectedannee; }
            set
            {
                if (selectedannee == value)
                    return;
                selectedannee = value;
                this.RaisePropertyChanged(nameof(Selectedannee));
            }
        }

        private ObservableCollection<indicateurstat> _listemois;
        /// <summary>
        /// Each id is compared with echeance.Month, so ids 1 to 12 must stay equal to the calendar
        /// month numbers.
        /// </summary>
        public ObservableCollection<indicateurstat> listemois
        {
            get
            {
                try
                {
                    if (_listemois == null)
                    {
                        _listemois = new ObservableCollection<indicateurstat>() {
                                 new indicateurstat(){id=1,libelle="Janvier",priorite=1 },
                                 new indicateurstat(){id=2,libelle="Février",priorite=2 },
                                 new indicateurstat(){id=3,libelle="Mars",priorite=3 },
                                 new indicateurstat(){id=4,libelle="Avril",priorite=4 },
                                 new indicateurstat(){id=5,libelle="Mai",priorite=5 },
                                 new indicateurstat(){id=6,libelle="Juin",priorite=6 },
                                 new indicateurstat(){id=7,libelle="Juillet",priorite=7 },
                                 new indicateurstat(){id=8,libelle="Aout",priorite=8 },
                                 new indicateurstat(){id=9,libelle="Septembre",priorite=9 },
                                 new indicateurstat(){id=10,libelle="Otobre",priorite=10 },
                                 new indicateurstat(){id=11,libelle="Novembre",priorite=11 },
                                 new indicateurstat(){id=12,libelle="Decembre",priorite=12 },
                                };
                        // Sorts by priorite, which here equals id, so the order stays January to
                        // December.
                        _listemois = new ObservableCollection<indicateurstat>(_listemois.OrderBy(x => x.priorite));
                    }
                    return _listemois;
                }
                catch (Exception e)
                {
                }
                return null;
            }
            set
            {
                _listemois = value;
                RaisePropertyChanged(nameof(listemois));
            }
        }

        private List<object> selectedmodes;
        /// <summary>
        /// Unlike SelectedMois, each element here is cast to int and matched directly against
        /// modereglementid.
        /// </summary>
        public List<object> Selectedmodes
        {
            get { return selectedmodes; }
            set
            {
                selectedmodes = value;
                this.RaisePropertyChanged(nameof(Selectedmodes));
            }
        }

        private ObservableCollection<modereglement> _modes;
        /// <summary>
        /// Loads every modereglement row once. Its count decides whether the mode filter applies.
        /// </summary>
        public ObservableCollection<modereglement> modes
        {
            get
            {
                try
                {
                    if (_modes == null)
                    {
                        _modes = new ObservableCollection<Model.modereglement>(mycontext.modereglements);
                    }
                    return _modes;
                }
                catch (Exception e)
                {
                }
                return null;
            }
            set
            {
                _modes = value;
                RaisePropertyChanged(nameof(modes));
            }
        }
        /// <summary>
        /// Rebuilds both detail lists and the three totals from the current selections. It writes
        /// the backing fields directly, so Afficher must raise the list notifications afterwards.
        /// An exception stops the load silently, and any field already assigned keeps its new
        /// value.
        /// </summary>
        void remplir_encaissement()
        {
            try
            {
                bool ismois = true;
                var distmoisid = new List<int>();
                if (this.SelectedMois != null)
                    foreach (indicateurstat item in this.SelectedMois)
                    {
                        distmoisid.Add(item.id);
                    }
                // The month filter is off when no month or every month is selected. For example,
                // picking 3 of the 12 keeps only rows whose echeance falls in those 3 months;
                // picking all 12 matches any month.
                if (distmoisid.Count == 0 || distmoisid.Count == listemois.Count)
                    ismois = false;
                var myannee = Selectedannee > 0 ? Selectedannee : DateTime.Now.Year;
                int annee = Convert.ToInt32(myannee);
                bool ismode = true;
                var distmodeid = new List<int>();
                if (this.Selectedmodes != null)
                    foreach (int item in this.Selectedmodes)
                    {
                        distmodeid.Add(item);
                    }
                // The same rule applies to modes, compared with the number of loaded modes.
                // Selecting every mode removes the mode condition, so rows with any
                // modereglementid are kept.
                if (distmodeid.Count == 0 || distmodeid.Count == modes.Count)
                    ismode = false;

                // The query runs without change tracking, filters on the flags built above and on
                // the echeance year, and orders by echeance then modereglementid.
                // GetfichesuivedetInfo maps the query to creglement items, and ToList materializes
                // them before they are wrapped in the collection.
                _encaissementdets = new ObservableCollection<creglement>(
                    creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => (ismois == true ? (distmoisid.Contains(x.echeance.Month)) : true) && (ismode == true ? (distmodeid.Contains(x.modereglementid)) : true) && x.echeance.Date.Year == annee).OrderBy(x => x.echeance).ThenBy(x => x.modereglementid))
                    .ToList());

                // Uses the same filters and order as the query above, applied to freglements.
                _decaissementdets = new ObservableCollection<freglement>(
                    freglement.GetfichesuivedetInfo(mycontext.freglements.AsNoTracking().Where(x => (ismois == true ? (distmoisid.Contains(x.echeance.Month)) : true) && (ismode == true ? (distmodeid.Contains(x.modereglementid)) : true) && x.echeance.Date.Year == annee).OrderBy(x => x.echeance).ThenBy(x => x.modereglementid))
                    .ToList());
                Myencaissement = _encaissementdets.Sum(x => x.montantnet);
                Mydecaissement = _decaissementdets.Sum(x => x.montantnet);
                // For example, receipts of 1500 and disbursements of 400 give a Mysolde of 1100; a
                // larger disbursement total gives a negative value.
                Mysolde = Myencaissement - Mydecaissement;
                RaisePropertyChanged(nameof(Myencaissement));
                RaisePropertyChanged(nameof(Mydecaissement));
                RaisePropertyChanged(nameof(Mysolde));
            }
            catch (Exception e)
            {

            }
        }

        #endregion
        #region Command

        [Command]
        public void MyClose(object obj)
        {
            try
            {
                // DefaultMenu is a static member of DevAVDbViewModel. The removal is attempted
                // only when that menu exists.
                if (DevAVDbViewModel.DefaultMenu != null)
                {
                    DevAVDbViewModel.DefaultMenu.RemoveByid("balanceView");
                }
            }
            catch (Exception e)
            {

            }

        }

        /// <summary>
        /// Called with any parameter, which is ignored. The list notifications come after the load
        /// because remplir_encaissement bypasses the Decaissements and Encaissements setters.
        /// </summary>
        [Command]
        public void Afficher(object obj)
        {
            try
            {
                remplir_encaissement();
                RaisePropertyChanged(nameof(Decaissements));
                RaisePropertyChanged(nameof(Encaissements));
            }
            catch (Exception e)
            {


            }
        }

        #endregion

        /// <summary>
        /// Starts as an empty collection, so bindings show no rows before the first Afficher.
        /// remplir_encaissement replaces it with a new collection on each run.
        /// </summary>
        private ObservableCollection<freglement> _decaissementdets = new ObservableCollection<freglement>();
        public ObservableCollection<freglement> Decaissements
        {
            get
            {
                try
                {
                    return _decaissementdets;
                }
                catch (Exception e)
                {
                }
                return null;
            }
            set
            {
                _decaissementdets = value;
                RaisePropertyChanged(nameof(Decaissements));
            }
        }
        /// <summary>
        /// Starts empty like the disbursement list and is replaced in the same way on each run of
        /// remplir_encaissement.
        /// </summary>
        private ObservableCollection<creglement> _encaissementdets = new ObservableCollection<creglement>();
        public ObservableCollection<creglement> Encaissements
        {
            get
            {
                try
                {
                    return _encaissementdets;
                }
                catch (Exception e)
                {
                }
                return null;
            }
            set
            {
                _encaissementdets = value;
                RaisePropertyChanged(nameof(Encaissements));
            }
        }
    }
}
