/*
 * View model for a stock-check screen, built on DevExpress MVVM with Entity Framework Core for
 * data access. A host hands it a product, a second product and a site through getparams, which
 * copies those values into properties and then runs Consulter. MyPrint turns the optional date
 * range into a caption and sends the journal lines to a report. The product and site lookups both
 * read from one lazily created context, and generer runs a confirmed transaction on a separate
 * short-lived context. loadgrid keeps a reference to the grid control that the view passes in.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using FastReport.Export.Email;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Internal;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using Syncfusion.XlsIO;
using MailKit.Security;
using MimeKit;
using MailKit;
using MimeKit.Cryptography;
using System.Net.Http;
using System.Windows.Controls;
using Microsoft.EntityFrameworkCore.Metadata;
using static MimeKit.ContentDisposition;
using System.Data.SqlTypes;
using System.Windows.Input;
namespace Galvalia.Views
{
    public partial class verifstockViewModel : ViewModelBase
    {
        departmentContext _context = null;

        /// <summary>
        /// Creates the shared context on first read and reuses it afterwards. Assigning a new
        /// context replaces it for all later lookups and raises a change notification.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ??= new departmentContext(); }
            set
            {
                _context = value;
                RaisePropertyChanged(nameof(mycontext));

            }
        }
        /// <summary>
        /// The optional start and end dates for the printed period. MyPrint uses them only to build
        /// the caption text.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }

        public virtual long Myclientid { get; set; }

      
        private int _selectedannee;

        public int Selectedannee
        {
            get { return _selectedannee;}
            set
            {
                // The guard means assigning the same year again raises no notification.
                if (_selectedannee == value) return;
                _selectedannee = value;
                RaisePropertyChanged(nameof(Selectedannee));
            }
        }

        [Command]
        public void MyPrint(object obj) {
            try
            {
                var parm = "";
                MyMasterObjectSource source = new MyMasterObjectSource();
                var produitinfos = new ObservableCollection<produit>(produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => x.produitid == Myproduitid), false, 0));
                
                if (datedebut.HasValue)
                {
                    // ToShortDateString follows the current culture, so the date format in the
                    // caption depends on the machine's settings.
                    parm += "Periode DU : " + datedebut.Value.ToShortDateString();
                }
                else
                {
                    parm += "Periode DU : .................";
                }
                if (datefin.HasValue)
                {
                    parm += " AU : " + datefin.Value.ToShortDateString();
                }
                else
                {
                    parm += " AU : .................";
                }
                source.journalproduits = detjournalproduits;
                source.paramstring = parm;
                mycalcul.ShowReport(source, "journalstock");


            }
            catch (Exception)
            {

            }
        }
        private int _selectedtrimestre;

        public int Selectedtrimestre
        {
            get { return _selectedtrimestre; }
            set
            {
                if (_selectedtrimestre == value) return;
                _selectedtrimestre = value;
                RaisePropertyChanged(nameof(Selectedtrimestre));
            }
        }


        private client _SelectedClient;

        public client SelectedClient
        {
            get { return _SelectedClient; }
            set
            {
                if (_SelectedClient == value)
                {
                    return;
                }
                _SelectedClient = value;
                RaisePropertyChanged(nameof(SelectedClient));
            }
        }
        private List<int> _listeannees = new List<int>();

        public List<int> Listeannees
        {
            get { return _listeannees; }
            // The guard compares references, so assigning a different list with the same years
            // still raises the notification.
            set { if (value == _listeannees) return;
                _listeannees = value;
                RaisePropertyChanged(nameof(Listeannees));
            }
        }
        private List<int> _listetrims = new List<int>();

        public List<int> Listetrims
        {
            get { return _listetrims; }
            set
            {
                if (value == _listetrims) return;
                _listetrims = value;
                RaisePropertyChanged(nameof(Listetrims));
            }
        }
        /// <summary>
        /// Takes the site from the current session. Correction mode is enabled only when
        /// showcorrection is true and the user is root or logs in as "Admin". If the session data
        /// cannot be read, the exception is caught and the defaults stay in place.
        /// </summary>
        public verifstockViewModel(bool showcorrection = false)
        {
            try
            {
             
                Mysiteid = mydbinit.mysite.siteid;
                RaisePropertyChanged(nameof(Mysiteid));
                Iscorrection = showcorrection && (mydbinit.isroot  || mydbinit.CurrentUser.login == "Admin");
                
            }
            catch (Exception)
            {
                
            }
            
        }
       
       

        public virtual long Myproduitid { get; set; }
        public virtual long? Myproduit2id { get; set; }

        private int _Mysiteid;
        public int Mysiteid
        {
            get { return _Mysiteid; }
            set { if (_Mysiteid == value) return;
                _Mysiteid = value;
                RaisePropertyChanged(nameof(Mysiteid));
            }
        }

        private ObservableCollection<site> _Lookupsite;
        public ObservableCollection<site> Lookupsite
        {
            get
            {
                try
                {
                    // Each read queries all sites through the shared context and returns a new
                    // collection. A value assigned through the setter is replaced on the next
                    // read.
                    _Lookupsite = new ObservableCollection<site>(mycontext.sites);

                    return _Lookupsite;
                }
                catch (Exception)
                {
                }

                return null;
            }
            set { _Lookupsite = value;
                RaisePropertyChanged(nameof(Lookupsite));
            }
        }
        public decimal Myqtestock { get; set; }

        private static ProgressDialog pb;
        DevExpress.Xpf.Grid.GridControl mygrid;
        ObservableCollection<produit> _LookUpproduits = new ObservableCollection<produit>();
        private ObservableCollection<journalproduit> _detjournalproduits;
        public ObservableCollection<produit> LookUpproduits
        {
            get
            {
                try
                {
                    // While the backing field is not null, each read re-queries the stock products
                    // that are not hidden. Once the setter assigns null, later reads return null
                    // without querying.
                    if (_LookUpproduits != null)
                    {
                        _LookUpproduits = new ObservableCollection<produit>(produit.GetProduitInfo2(mycontext.produits.AsNoTracking().Where(x => x.isstock && x.ismasque == false)));

                    }
                    return _LookUpproduits;
                }
                catch (Exception)
                {
                }

                return null;
            }
            set { _LookUpproduits = value; RaisePropertyChanged(nameof(LookUpproduits)); }
        }
        [Command]
        public void generer(object obj)
        {
            try
            {
                if (Mysiteid == 0)
                {
                    return;
                }
                MessageBoxResult result = DXMessageBox.Show("Voulez vous générer bon transfert ?", "Confirmation", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.No)
                {
                    return;
                }

                // The using block disposes this context when the block ends. It does not touch the
                // shared mycontext.
                using (departmentContext ctx = new departmentContext())
                {
                    try
                    {
                        ctx.Database.BeginTransaction();

                        ctx.SaveChanges();
                        ctx.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                        ctx.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                        return;
                    }
                }
                DXMessageBox.Show("Operation effctuée  avec sussés");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void Remplir(object obj)
        {
           

        }
        public virtual DateTime? Mydatelivraison { get; set; }
        [Command]
        public void MyClose(object obj)
        {
            try
            {

                DevAVDbViewModel.DefaultMenu.RemoveByid("verifstockView");
            }

            catch (Exception ex)
            {

            }
        }
        [Command]
        public void loadgrid(object obj)
        {
            try
            {

                // Only the first non-null grid is kept, so later calls with another control leave
                // the stored reference unchanged.
                if (obj != null && mygrid==null)
                {

                    mygrid = (DevExpress.Xpf.Grid.GridControl)obj;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        public int SelectedModeIndex { get; set; }
        /// <summary>
        /// This field is set from the session's transfer mode when the view model is built.
        /// </summary>
        int modetransfertid = mydbinit.modebontransfert;
        List<string> exeltype = new List<string>();
        public virtual DateTime? heuredebut { get; set; }
        public virtual DateTime? heurefin { get; set; }
        ObservableCollection<TestData> _SelectedItems;
        ObservableCollection<TestData> _SelectedbrItems;

        public void getparams(Dictionary<string, object> parameter)
        {
            try
            {
                if (parameter != null)
                {
                    RaisePropertyChanged(nameof(LookUpproduits));
                    foreach (var item in parameter)
                    {
                        if (item.Key == "produitid")
                        { Myproduitid = (long)item.Value; }
                        else if (item.Key == "siteid")
                        { Mysiteid = (int)item.Value; }

                        else if (item.Key == "produit2id")
                        { Myproduit2id = (long)item.Value; }
                    }
                    // The ids are assigned through auto-properties, so these explicit
                    // notifications push them to the bound controls.
                    RaisePropertyChanged(nameof(Myproduitid));
                    RaisePropertyChanged(nameof(Mysiteid));
                    RaisePropertyChanged(nameof(Myproduit2id));
                    
                }
                // Runs on every call, including when parameter is null, in which case the existing
                // ids are used.
                Consulter(null);
            }
            catch (Exception)
            {

            } }

      bool selectAllItems;
      bool selectbrAllItems;
        ObservableCollection<ParentTestData> _SelectedfactItems;
    }
}
