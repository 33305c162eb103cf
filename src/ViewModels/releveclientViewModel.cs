/*
 * Holds the state behind a client statement screen: the chosen client, a date range, totals,
 * display flags and the statement lines in Detreleves. The constructor reads the "modereleve"
 * configuration entry once to decide whether delivery notes and invoices are shown. Assigning
 * Selectedclient empties the lines, copies the client's balance and due amount, and calls Afficher
 * with null. Regler opens a modal payment window for the selected client. Database reads go
 * through one lazily created departmentContext.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Syncfusion.UI.Xaml.Grid;
using System.Data;
using System.Windows.Controls;
using Galvalia.Views;
using System.Windows;

using DevExpress.Data.Filtering;
using Microsoft.EntityFrameworkCore;

using System.Net.Http;
using System.Windows.Media.Media3D;
using System.Drawing.Printing;
using System.Net.Http.Headers;
using Syncfusion.XlsIO;
using System.Windows.Interactivity;
using DevExpress.Xpf.Grid;
using Syncfusion.Data;

namespace Galvalia.ViewModels
{
    public partial class releveclientViewModel : DevExpress.Mvvm.ViewModelBase
    {

        private departmentContext _context;
        private client selectedclient;
        private ListView mylistview;
        private SfDataGrid mygridglobal;
        private ObservableCollection<client> _LookUpclients;
        /// <summary>
        /// Returns the backing collection that the Selectedclient setter clears in place, so views
        /// bound to it keep the same instance.
        /// </summary>
        public ObservableCollection<detreleveclient> Detreleves {
            get
            {
                try
                {

                    return _detreleves;
                }
                catch (Exception ee) { }
                return null;
            }
            set
            {
                _detreleves = value;
                RaisePropertyChanged("Detreleves");
            }
        }
        /// <summary>
        /// Myecheance and Mysolde do not raise change notifications themselves, so code that
        /// assigns them raises "Myecheance" or "Mysolde" by hand afterwards.
        /// </summary>
        public decimal Myecheance { get; set; } = 0;
        public decimal Mysolde { get; set; } = 0;
        protected IDocumentManagerService DocumentManagerService { get { return this.GetService<IDocumentManagerService>(); } }
        /// <summary>
        /// The context is created on first access and then reused for every later query until it is
        /// replaced through the setter.
        /// </summary>
        protected departmentContext mycontext
        {
            get => _context ?? (_context = new departmentContext());
            set { _context = value; this.RaisePropertyChanged("mycontext"); }
        }
        private bool affichbl = true;
        private bool affichfacture = true;
        public releveclientViewModel()
        {

            try
            {
                // With the "modereleve" value v, delivery notes show when v >= 1 and invoices when
                // v <= 1. So 0 shows only invoices, 1 shows both and 2 shows only delivery notes.
                // With no entry, only invoices show.
                Affichbl = ((mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "modereleve").FirstOrDefault() != null))
                   ? (mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "modereleve").FirstOrDefault().paramintvalue >= 1)
                   : false;
                Affichfacture = ((mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "modereleve").FirstOrDefault() != null))
                   ? (mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "modereleve").FirstOrDefault().paramintvalue <= 1)
                   : true;
                RaisePropertyChanged("Affichfacture");
                RaisePropertyChanged("Affichbl");

            }
            catch (Exception)
            {
            }

        }
        public virtual long Myclientid { get; set; }
        public bool Affichbl
        {
            get
            {
                return affichbl;
            }
            set
            {
                // Assigning the current value returns early, so bound views get no redundant
                // notification.
                if (affichbl == value)
                {
                    return;
                }

                affichbl = value;
                this.RaisePropertyChanged("Affichbl");
            }
        }
        public bool Affichfacture
        {
            get
            {
                return affichfacture;
            }
            set
            {
                if (affichfacture == value)
                {
                    return;
                }

                affichfacture = value;
                this.RaisePropertyChanged("Affichfacture");
            }
        }
        public virtual Nullable<System.DateTime> datedebut { get; set; }
        public virtual Nullable<System.DateTime> datefin { get; set; }
        public virtual string Mytitle { get; set; }
        public virtual decimal Mysoldedepart { get; set; } = 0;
        public virtual decimal Mysoldefinal { get; set; } = 0;

        public virtual decimal Mytotalfacture { get; set; } = 0;
        public virtual decimal Mytotalbl { get; set; } = 0;
        public virtual decimal Mytotalreglement { get; set; } = 0;
        public virtual decimal Mytotalavoir { get; set; } = 0;


        private bool affichaffectation = true;
        public bool Affichaffectation
        {
            get
            {
                return affichaffectation;
            }
            set
            {
                if (affichaffectation == value)
                {
                    return;
                }

                affichaffectation = value;
                this.RaisePropertyChanged("Affichaffectation");
            }
        }

        public client Selectedclient
        {
            get { return selectedclient; }

            set
            {
                // Assigning the same client again returns here, so the lines are not cleared and
                // reloaded.
                if (selectedclient == value)
                {
                    return;
                }

                selectedclient = value;
                // The collection is emptied before the new client is checked, so a null client
                // leaves an empty statement.
                _detreleves.Clear();
                this.RaisePropertyChanged("Detreleves");
                if (selectedclient != null)
                {
                    // The client's stored balance and due amount are copied before Afficher runs.
                    Mysolde = selectedclient.solde;
                    Myecheance = selectedclient.echeance;
                    Afficher(null);
                }
                else
                {
                    // Without a client, the balance and due amount are reset to zero.
                    Mysolde = 0;
                    Myecheance = 0;
                    this.RaisePropertyChanged("Myecheance");

                }
                this.RaisePropertyChanged("Mysolde");
                this.RaisePropertyChanged("Selectedclient");

            }
        }

        private ObservableCollection<detreleveclient> _detreleves = new ObservableCollection<detreleveclient>();
        private ObservableCollection<detreleveclient> _detreleve2s = new ObservableCollection<detreleveclient>();
        private bool firstaff = true;

        private ObservableCollection<echeancier> _journaldoc = new ObservableCollection<echeancier>();
        private ObservableCollection<echeancier> _journalclt = new ObservableCollection<echeancier>();
   

        public void getecheancecleint()
        {
            try
            {
                // Adds up montantnet over the selected client's payments that have status 1 and a
                // payment mode other than 1. The query uses AsNoTracking, so no rows are tracked
                // in the shared context. For example, rows of 100 and 50 with mode 2 give 150, and
                // a row with mode 1 is left out of the sum.
                Myecheance = mycontext.creglements.AsNoTracking().Where(x => x.clientid == Selectedclient.clientid && x.statusreglementid == 1 && x.modereglementid != 1).Sum(x => x.montantnet);
                this.RaisePropertyChanged("Myecheance");
            }
            catch (Exception ex)
            {

                // Any exception from the query is shown to the user, and Myecheance keeps its
                // previous value.
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The attribute exposes this method to the view as a command, so XAML binds to it rather
        /// than calling it directly.
        /// </summary>
        [Command]
        public void Regler()
        {
            try
            {
                // With no client selected, the command does nothing and no window opens.
                if (Selectedclient == null)
                {
                    return;
                }

                // The payment window is modal. Reglement_Closed is attached before ShowDialog so that
                // it runs when the dialog closes. The client id is set before showing, so the new
                // payment is tied to the selected client.
                creglementwindow wcontrat = new creglementwindow(null);
                wcontrat.Title = "Nouveau Reglement Client";
                wcontrat.Closed += Reglement_Closed;
                wcontrat.Myclientid = Selectedclient.clientid;
                wcontrat.ShowDialog();

            }
            catch (Exception ex)
            {

                // Errors raised while building or showing the window are shown in a message box
                // instead of reaching the caller.
                DXMessageBox.Show(ex.Message);
            }

        }
    }


}
