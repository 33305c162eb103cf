/*
 * Builds a twelve-month cash schedule from two kinds of settlement: customer receipts (creglement)
 * and supplier payments (freglement). The view model queries both by due date through a lazily
 * created departmentContext, narrows them by the selected payment modes, statuses and banks, and
 * groups them into one encaissement row per month, with detail lines for two consecutive years.
 * Afficher builds the rows for the current year and publishes them through Encaissements; MyPrint
 * then passes those same rows and a date-range title to a report. The lookup lists behind the
 * filter selections are loaded once from the same context and cached. Most commands and getters
 * swallow exceptions, so a failure shows up as empty or null data rather than an error.
 */
using DevExpress.Data.Filtering;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Native;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.UI;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Threading;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// One receipt line of a monthly row, built by getdetencaissement from a customer settlement:
    /// it copies the customer name, the payment mode label, the document number, the due date and
    /// the net amount.
    /// </summary>
    public class encaissementdet
    {
        public int priorite { get;set; }
        /// <summary>
        /// Row number set by remplir_encaissement (1 to 12). It equals the calendar month only when
        /// the shift is 0; the two-argument getdetencaissement uses it as the calendar month
        /// itself.
        /// </summary>
        public int moisid { get; set; }
        public string client { get; set; }

        public string mode { get; set; }
        public string info { get; set; }

        public DateTime echeance { get; set; }
        public decimal montant { get; set; } = 0;




    }
    /// <summary>
    /// Supplier counterpart of encaissementdet, filled by getdetdecaissement from a supplier
    /// settlement, with the supplier name in place of the customer.
    /// </summary>
    public class decaissementdet
    {
        public int priorite { get; set; }
        public int moisid { get; set; }
        public string fournisseur { get; set; }

        public string mode { get; set; }
        public string info { get; set; }

        public DateTime echeance { get; set; }
        public decimal montant { get; set; } = 0;




    }
    /// <summary>
    /// One month of the schedule: libelle and libelle2 name the month in the first and second year,
    /// and each pair of lists holds that year's receipts and payments.
    /// </summary>
    public class encaissement
    {
        public int moisid { get; set; }
        public string libelle { get; set; }
        public string libelle2 { get; set; }


        public decimal totalencaissement { get; set; } = 0;
        public decimal totaldecaissement { get; set; } = 0;
        /// <summary>
        /// Receipts minus payments of the first year, e.g. 5000 in and 3200 out give 1800; it can
        /// be negative.
        /// </summary>
        public decimal resultat { get; set; } = 0;

        List<decaissementdet> decaissementdets;
        public List<decaissementdet> Decaissementdets { get => decaissementdets; set => decaissementdets = value; }

        List<encaissementdet> encaissementdets;

        public List<encaissementdet> Encaissementdets { get => encaissementdets; set => encaissementdets = value; }

        /// <summary>
        /// Second-year lists, filled by remplir_encaissement for year an + 1 without being added to
        /// the three totals.
        /// </summary>
        List<decaissementdet> decaissementdet2s;
        public List<decaissementdet> Decaissementdet2s { get => decaissementdet2s; set => decaissementdet2s = value; }

        List<encaissementdet> encaissementdet2s;

        public List<encaissementdet> Encaissementdet2s { get => encaissementdet2s; set => encaissementdet2s = value; }
    }

    public partial class echeanceViewModel : ViewModelBase
    {

        /// <summary>
        /// Looked up from the attached services on every access rather than cached.
        /// </summary>
        protected IDocumentManagerService DocumentManagerService { get { return GetService<IDocumentManagerService>(); } }


        private departmentContext _context;
        /// <summary>
        /// Created on first read and then reused, so the lookup lists and remplir_encaissement all
        /// query the same context. Assigning a new one raises a notification but does not reload
        /// lists that are already cached.
        /// </summary>
        protected departmentContext mycontext { get => _context == null ? _context = new departmentContext() : _context; set { _context = value; RaisePropertyChanged("mycontext"); } }

        bool affichbl = true;

        public bool Affichbl
        {
            get { return affichbl; }
            // Returns early on an unchanged value so bindings get no redundant notification.
            set { if (affichbl == value) return; affichbl = value; RaisePropertyChanged("Affichbl"); }
        }

        object selectedtypes;



        public object Selectedtypes
        {
            get => selectedtypes; set
            {
                selectedtypes = value;

                base.RaisePropertyChanged<object>(() => selectedtypes);


            }
        }

        /// <summary>
        /// Filter selections are plain objects: remplir_encaissement accepts either the lookup
        /// entity itself or a value convertible to its integer id.
        /// </summary>
        List<object> selectedmodes;
        ObservableCollection<modereglement> _modes;

        public List<object> Selectedmodes { get => selectedmodes; set { selectedmodes = value; RaisePropertyChanged("Selectedmodes"); } }
        /// <summary>
        /// Loaded once from the context and cached. If loading throws, null is returned and the
        /// cache stays empty, so the next read tries again.
        /// </summary>
        public ObservableCollection<modereglement> modes
        {
            get
            {
                try
                {
                    if (_modes == null)
                        _modes = new ObservableCollection<modereglement>(mycontext.modereglements);
                    return _modes;


                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _modes = value;
                RaisePropertyChanged("modes");
            }
        }

        List<object> selectedstatuss;
        ObservableCollection<statusreglement> _status;

        public List<object> Selectedstatuss { get => selectedstatuss; set { selectedstatuss = value; RaisePropertyChanged("Selectedstatuss"); } }
        /// <summary>
        /// Same lazy, retry-on-failure caching as modes, over the payment statuses.
        /// </summary>
        public ObservableCollection<statusreglement> status
        {
            get
            {
                try
                {
                    if (_status == null)
                        _status = new ObservableCollection<statusreglement>(mycontext.statusreglements);
                    return _status;


                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _status = value;
                RaisePropertyChanged("status");
            }
        }

        List<object> selectedbanques;
        ObservableCollection<agenceb> _banques;

        public List<object> Selectedbanques { get => selectedbanques; set { selectedbanques = value; RaisePropertyChanged("Selectedbanques"); } }
        /// <summary>
        /// Same lazy, retry-on-failure caching as modes, over the bank branches (agenceb).
        /// </summary>
        public ObservableCollection<agenceb> banques
        {
            get
            {
                try
                {
                    if (_banques == null)
                        _banques = new ObservableCollection<agenceb>(mycontext.agencebs);
                    return _banques;


                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _banques = value;
                RaisePropertyChanged("banques");
            }
        }

        ObservableCollection<encaissement> _encaissements = new ObservableCollection<encaissement>();

       

        /// <summary>
        /// Defaults the start of the period to day 1 of the current month and year; datefin is left
        /// null.
        /// </summary>
        public echeanceViewModel()
        {
          
            try
            {

                datedebut = new DateTime(DateTime.Now.Year,DateTime.Now.Month,1);
                RaisePropertyChanged("datedebut");
            }
            catch (Exception)
            {
                
            }
            
        }

       


      

        /// <summary>
        /// Prints the rows currently in Encaissements, so Afficher must run first for the report to
        /// have data. The title gets a date range only when at least one bound is set, with a
        /// dashed placeholder for the missing bound.
        /// </summary>
        [Command]
        public void MyPrint(object obj )
        {
            try
            {
                MyMasterObjectSource v = new MyMasterObjectSource();

               

                v.encaissements = Encaissements;

                string p = "Suivi Echéancier ";


                // With only datedebut set, the title reads "Suivi Echéancier  DU : <short date> AU
                // : -------------------", the date formatted by the current culture; with both
                // bounds null it stays "Suivi Echéancier ".
                if (datedebut != null || datefin != null)
                {
                    if (datedebut != null)
                    {
                        p += " DU : " + ((DateTime)datedebut).ToShortDateString();
                    }
                    else { p += " DU : -------------------"; }
                    if (datefin != null)
                    {
                        p += " AU : " + ((DateTime)datefin).ToShortDateString();
                    }
                    else { p += " AU : -------------------"; }
                }


                v.paramstring = p;

                // The report named suivieecheancier receives the rows and the title; any exception
                // from building or showing it is swallowed.
                mycalcul.ShowReport(v, "suivieecheancier");




            }
            catch (Exception)
            {


            }
        }
        /// <summary>
        /// Nullable so either end of the period can stay open; these dates feed only the print
        /// title and do not restrict the rows built by remplir_encaissement.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        public virtual String Mytitle { get; set; }
        public virtual Decimal Mysoldedepart { get; set; }
        public virtual Decimal Mysoldefinal { get; set; }
        public virtual Decimal Mytotalfacture { get; set; }
        public virtual Decimal Mytotalbl { get; set; }
        public virtual Decimal Mytotalreglement { get; set; }
        public virtual Decimal Mytotalavoir { get; set; }

        bool affichaffectation = true;

        public bool Affichaffectation
        {
            get { return affichaffectation; }
            set { if (affichaffectation == value) return; affichaffectation = value; RaisePropertyChanged("Affichaffectation"); }
        }



        client selectedclient;

        public client Selectedclient { get => selectedclient; set { if (selectedclient == value) return; selectedclient = value; RaisePropertyChanged("Selectedclient"); } }
        /// <summary>
        /// Matches on calendar month alone, so settlements from that month in every year of the
        /// list are merged, and moisid serves both as that month and as the row id. A null supplier
        /// or payment mode makes the member access throw, and the catch returns the lines gathered
        /// before it.
        /// </summary>
        List<decaissementdet> getdetdecaissement(int moisid, List<freglement> myfreglement)
        {
            List<decaissementdet> df = new List<decaissementdet>();
            try
            {


                foreach (freglement k in myfreglement.Where(x => x.echeance.Date.Month == moisid))
                {
                    df.Add(new decaissementdet() { moisid = moisid, echeance = k.echeance, fournisseur = k.fournisseur.nom, mode = k.modereglement.libelle, info = k.numero, montant = k.montantnet });
                }


            }
            catch (Exception)
            {


            }
            return df;
        }

        /// <summary>
        /// Year-aware variant called by remplir_encaissement: mois and annee pick the calendar
        /// month, while moisid only stamps each line with its row number.
        /// </summary>
        List<decaissementdet> getdetdecaissement(int moisid, int mois, int annee, List<freglement> myfreglement)
        {
            List<decaissementdet> df = new List<decaissementdet>();
            try
            {


                foreach (freglement k in myfreglement.Where(x => x.echeance.Date.Month == mois && x.echeance.Date.Year==annee))
                {
                    df.Add(new decaissementdet() { moisid = moisid, echeance = k.echeance, fournisseur = k.fournisseur.nom, mode = k.modereglement.libelle, info = k.numero, montant = k.montantnet });
                }


            }
            catch (Exception)
            {


            }
            return df;
        }

        /// <summary>
        /// Customer counterpart of the month-only overload, with the same merging across years and
        /// the same partial result on failure.
        /// </summary>
        List<encaissementdet> getdetencaissement(int moisid, List<creglement> mycreglement)
        {
            List<encaissementdet> df = new List<encaissementdet>();
            try
            {


                foreach (creglement k in mycreglement.Where(x => x.echeance.Date.Month == moisid))
                {
                    df.Add(new encaissementdet() { moisid = moisid, echeance = k.echeance, client = k.client.nom, mode = k.modereglement.libelle, info = k.numero, montant = k.montantnet });
                }


            }
            catch (Exception)
            {

            
            }
            return df;
        }
        echeance rowfreglements = new echeance();

        /// <summary>
        /// Customer counterpart of the year-aware overload; yearid is the year whose month mois is
        /// collected.
        /// </summary>
        List<encaissementdet> getdetencaissement(int moisid, int mois, int yearid, List<creglement> mycreglement)
        {
            List<encaissementdet> df = new List<encaissementdet>();
            try
            {


                foreach (creglement k in mycreglement.Where(x => x.echeance.Date.Month == mois && x.echeance.Date.Year== yearid))
                {
                    df.Add(new encaissementdet() { moisid = moisid, echeance = k.echeance, client = k.client.nom, mode = k.modereglement.libelle, info = k.numero, montant = k.montantnet });
                }


            }
            catch (Exception)
            {


            }
            return df;
        }

        /// <summary>
        /// Builds the twelve month rows of the schedule from the due dates (echeance) of customer
        /// receipts (creglements) and supplier payments (freglements). Row i (moisid 1 to 12)
        /// covers the month decalage + i of year annee (0 gives January to December); its detail
        /// lists hold that month of annee and, for the second year column, of annee + 1. The rows
        /// keep the totals of the first year and their difference. The selected modes, statuses
        /// and banks narrow both sides; an empty selection keeps everything.
        /// </summary>
        ObservableCollection<encaissement> remplir_encaissement(int annee, int decalage)
        {
            var result = new ObservableCollection<encaissement>();
            try
            {
                // Each selection becomes a list of ids. An entity gives its key and anything else
                // goes through Convert.ToInt32, which throws on a value it cannot convert, leaving
                // the method to return an empty collection.
                List<int> modeids = Selectedmodes?.Select(x => x is modereglement m ? m.modereglementid : Convert.ToInt32(x)).ToList() ?? new List<int>();
                List<int> statusids = Selectedstatuss?.Select(x => x is statusreglement st ? st.statusreglementid : Convert.ToInt32(x)).ToList() ?? new List<int>();
                List<int> banqueids = Selectedbanques?.Select(x => x is agenceb b ? b.agencebid : Convert.ToInt32(x)).ToList() ?? new List<int>();
                // Last year any row can reach: the twelfth row sits (decalage + 11) / 12 years
                // after annee, and its second-year lists one year later. With decalage 0 this is
                // annee + 1; with decalage 3 the twelfth row is March of annee + 1, so the query
                // must reach annee + 2.
                int derniere = annee + 1 + (decalage + 11) / 12;
                // Both queries run with AsNoTracking and are materialised once by ToList, so the
                // twelve rows are sliced in memory rather than by further database calls.
                var mycreglements = creglement.GetfichesuivedetInfo(mycontext.creglements.AsNoTracking().Where(x => x.echeance.Year >= annee && x.echeance.Year <= derniere
                    && (modeids.Count == 0 || modeids.Contains(x.modereglementid))
                    && (statusids.Count == 0 || statusids.Contains(x.statusreglementid))
                    && (banqueids.Count == 0 || banqueids.Contains(x.agencebid)))).ToList();
                var myfreglements = freglement.GetfichesuivedetInfo(mycontext.freglements.AsNoTracking().Where(x => x.echeance.Year >= annee && x.echeance.Year <= derniere
                    && (modeids.Count == 0 || modeids.Contains(x.modereglementid))
                    && (statusids.Count == 0 || statusids.Contains(x.statusreglementid))
                    && (banqueids.Count == 0 || banqueids.Contains(x.agencebid)))).ToList();
                var culture = System.Globalization.CultureInfo.CurrentCulture;
                for (int i = 1; i <= 12; i++)
                {
                    // Shifts the window: with decalage 3, row 1 is April of annee and row 10 is
                    // January of annee + 1.
                    int mois = (i - 1 + decalage) % 12 + 1;
                    int an = annee + (i - 1 + decalage) / 12;
                    var row = new encaissement
                    {
                        moisid = i,
                        libelle = culture.DateTimeFormat.GetMonthName(mois) + " " + an,
                        libelle2 = culture.DateTimeFormat.GetMonthName(mois) + " " + (an + 1),
                        Encaissementdets = getdetencaissement(i, mois, an, mycreglements),
                        Decaissementdets = getdetdecaissement(i, mois, an, myfreglements),
                        Encaissementdet2s = getdetencaissement(i, mois, an + 1, mycreglements),
                        Decaissementdet2s = getdetdecaissement(i, mois, an + 1, myfreglements)
                    };
                    row.totalencaissement = row.Encaissementdets.Sum(x => x.montant);
                    row.totaldecaissement = row.Decaissementdets.Sum(x => x.montant);
                    row.resultat = row.totalencaissement - row.totaldecaissement;
                    result.Add(row);
                }
            }
            catch (Exception)
            {
            }
            // A failure part-way keeps the rows already added, so the caller can receive fewer
            // than twelve.
            return result;
        }

        /// <summary>
        /// Asks the shared default menu to remove the entry with id echeanceView; errors are
        /// ignored.
        /// </summary>
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("echeanceView");
            }
            catch (Exception) { }
        }

        /// <summary>
        /// The setters of ShowYear2, Year2 and Year1 notify even when the value is unchanged.
        /// </summary>
        private bool _showyear2;

        public bool ShowYear2
        {
            get => _showyear2; set
            {
                _showyear2 = value;
                RaisePropertyChanged("ShowYear2");
            }
        }


        private int _year2;

        public int Year2
        {
            get => _year2; set
            {
                _year2 = value;
                RaisePropertyChanged("Year2");
            }
        }


        private int _year1;

        public int Year1
        {
            get => _year1; set
            {
                _year1 = value;
                RaisePropertyChanged("Year1");
            }
        }

        


        echeance rowcreglement = new echeance();

       

        /// <summary>
        /// Always builds the schedule for the current calendar year with no month shift, so rows
        /// run January to December and Year2 names the following year. datedebut and datefin play
        /// no part here.
        /// </summary>
        [Command]
        public void Afficher(object obj)
        {
            try
            {
                Year1 = DateTime.Now.Year;
                Year2 = Year1 + 1;

                // Assigns the field directly and raises the notification by hand, which has the
                // same effect as going through the Encaissements setter.
                _encaissements = remplir_encaissement(Year1, 0);

                RaisePropertyChanged("Encaissements");

            }
            catch (Exception)
            {

            }


        }


        ObservableCollection<encaissement> _encaissement2s = new ObservableCollection<encaissement>();
        /// <summary>
        /// Holds its own collection, separate from Encaissements; the setter replaces it and
        /// notifies the view.
        /// </summary>
        public ObservableCollection<encaissement> Encaissement2s
        {
            get
            {
                try
                {
                    

                    return _encaissement2s;


                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _encaissement2s = value;
                RaisePropertyChanged("Encaissement2s");
            }
        }


        ObservableCollection<encaissementdet> _encaissementdets = new ObservableCollection<encaissementdet>();

        ObservableCollection<encaissementdet> _encaissementdet2s = new ObservableCollection<encaissementdet>();
        /// <summary>
        /// Rows shown on screen and printed by MyPrint; Afficher replaces the whole collection on
        /// each run rather than updating it in place.
        /// </summary>
        public ObservableCollection<encaissement> Encaissements
        {
            get
            {
                try
                {
                    
                    return _encaissements;


                }
                catch (Exception) { }
                return null;
            }
            set
            {
                _encaissements = value;
                RaisePropertyChanged("Encaissements");
            }
        }
    }
}
