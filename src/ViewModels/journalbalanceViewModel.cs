/*
 * Backs a screen that lists cash journals (journalcaisse), selects one, and builds per-product
 * tables and totals from that journal's detbalance rows. Setting Myjourneeid drives the screen: it
 * reloads MyCurrentItem and calls showrecap, which rebuilds the product collections and the My*
 * totals. SendEmailBalance later reads those same collections and totals to build its HTML report,
 * so it reflects whatever showrecap last computed. One lazily created departmentContext serves
 * every query; Refresch replaces it and MyClose disposes it. Commands open dialogs for expenses,
 * offers, closing and view setup, and a BackgroundWorker runs a short timed progress loop.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.Windows.Tools.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Windows;
using System.Windows.Input;

namespace Galvalia.ViewModels
{
    public class journalbalanceViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing store for mycontext; stays null until the first read of mycontext creates a
        /// context.
        /// </summary>
        private departmentContext _context;
        protected IDocumentManagerService DocumentManagerService => GetService<IDocumentManagerService>();
        protected departmentContext mycontext
        {
            // Lazy creation: the first read builds a departmentContext and later reads return that
            // same instance until the setter replaces it.
            get => _context ?? (_context = new departmentContext());
            set
            {
                _context = value;
                RaisePropertyChanged(nameof(mycontext));
            }
        }
        private readonly BackgroundWorker worker;
        private readonly ICommand instigateWorkCommand;
        /// <summary>
        /// Written by the ISBUSY setter and by the worker handlers; the ISBUSY getter reads the
        /// worker state instead of this field.
        /// </summary>
        private bool _ISBUSY = true;
        private bool _isfirst = true;
        /// <summary>
        /// Starts true so that the Myviewid assignment made in the constructor does not send the
        /// refresh message; loadgrid and loadgrid2 clear it once a grid is attached.
        /// </summary>
        private bool _is_first = true;
        private int _currentProgress;
        private bool _ProgressVisibility;
        /// <summary>
        /// Starts true and is not changed in this class, so the Myviewid setter depends only on
        /// _is_first.
        /// </summary>
        private bool refrechcolumns = true;
        public journalbalanceViewModel()
        {
            try
            {
                // Both dates start at today's date with the time part cleared.
                datedebut = DateTime.Now.Date;
                datefin = DateTime.Now.Date;
                // When mydbinit reports a closed day, the FondCaisse dialog opens modally, so the
                // journal list loads only after the user closes it.
                if (mydbinit.IsClosedJournee)
                {
                    FondCaisse fondCaisse = new FondCaisse();
                    fondCaisse.ShowDialog();
                }
                // Loads the journal list and selects the newest journal; that selection runs
                // showrecap through the Myjourneeid setter before the view is chosen.
                remplir_griddet();
                // Each read of Lookupviews queries the database again, so this line and the
                // fallback below each run a separate query.
                var vv1 = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
                if (vv1 != null)
                {
                    Myviewid = vv1.masterviewid;
                }
                else
                {
                    // Fallback used when no view is marked isdefault: the first view marked
                    // standard is taken; if neither exists, Myviewid keeps its default of 0.
                    var vv2 = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                    if (vv2 != null)
                    {
                        Myviewid = vv2.masterviewid;
                        RaisePropertyChanged(nameof(Myviewid));
                    }
                }
                // The lambda reads the worker field only when the command runs, so assigning
                // worker a few lines later is enough for it to work.
                instigateWorkCommand = new RelayCommand(o =>
                {
                    worker.RunWorkerAsync();
                });
                // Any exception earlier in this try block is swallowed and worker stays null;
                // ISBUSY then reports true and MyReset fails silently.
                worker = new BackgroundWorker();
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += DoWork;
                worker.ProgressChanged += ProgressChanged;
                worker.RunWorkerCompleted += Worker_RunWorkerCompleted;
            }
            catch (Exception ex)
            {

            }
        }
        public ICommand InstigateWorkCommand
        {
            get { return instigateWorkCommand; }
        }
        /// <summary>
        /// Runs when DoWork finishes; it hides the progress display, resets the progress to 0 and
        /// raises ISBUSY so bindings see the worker as idle again.
        /// </summary>
        void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                _ProgressVisibility = false;
                RaisePropertyChanged(nameof(ProgressVisibility));
                CurrentProgress = 0;
                RaisePropertyChanged(nameof(CurrentProgress));
                _ISBUSY = true;
                RaisePropertyChanged(nameof(ISBUSY));
                RaisePropertyChanged();
            }
            catch (Exception ex)
            {
                // Fallback path, used only if raising the notifications above throws.
                ISBUSY = true;
                RaisePropertyChanged(nameof(ISBUSY));
            }
        }
        public bool ISBUSY
        {
            get
            {
                // Reports true when no worker exists or the worker is idle, and false while DoWork
                // is running.
                return worker == null || !worker.IsBusy;
            }
            set
            {
                if (_ISBUSY == value)
                    return;
                _ISBUSY = value;
                RaisePropertyChanged(nameof(ISBUSY));
            }
        }
        public int CurrentProgress
        {
            get
            {
                return _currentProgress;
            }
            private set
            {
                if (_currentProgress != value)
                {
                    _currentProgress = value;
                    RaisePropertyChanged(nameof(CurrentProgress));
                }
            }
        }
        public bool ProgressVisibility
        {
            get
            {
                return _ProgressVisibility;
            }
            private set
            {
                if (_ProgressVisibility != value)
                {
                    _ProgressVisibility = value;
                    RaisePropertyChanged(nameof(ProgressVisibility));
                }
            }
        }
       
        /// <summary>
        /// Copies the reported percentage into CurrentProgress through its private setter, which
        /// raises the change only when the value differs.
        /// </summary>
        void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            CurrentProgress = e.ProgressPercentage;
        }
        /// <summary>
        /// Runs on the worker's thread: it shows the progress display, then counts i from 0 to 99
        /// with a 2 ms pause per step, publishing i as the progress value.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ISBUSY = false;
                RaisePropertyChanged(nameof(ISBUSY));
                _ProgressVisibility = true;
                RaisePropertyChanged(nameof(ProgressVisibility));
                for (int i = 0; i < 100; i++)
                {    
                    System.Threading.Thread.Sleep(2);
                    // Writes the field directly and raises the notification by hand, bypassing the
                    // private setter's equality check.
                    _currentProgress = i;
                    RaisePropertyChanged(nameof(CurrentProgress));
                    // Valider runs once per worker run, at the step where the displayed progress
                    // is 30.
                    if (i == 30)
                    {
                        Valider();
                    }
                }
                // After the loop the last published value is 99; Worker_RunWorkerCompleted then
                // resets it to 0.
                return;

            }
            catch (Exception ex)
            {
                // If anything in the loop throws, ISBUSY is raised again so bindings reread the
                // worker state.
                ISBUSY = true;
                RaisePropertyChanged(nameof(ISBUSY));
            }
        }
        [Command]
        public void ConfigMasterView(string classename)
        {
            try
            {
                string masterviewname = "EditMasterjournalproduitView";
                detailMasterViewModel vm = detailMasterViewModel.Create(null, "journalproduitView", masterviewname);
                // Links the editor back to this view model through ParentViewModel.
                vm.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new EditMasterView(null)
                {
                    DataContext = vm,
                },
                    "MasterViewjournalproduit", masterviewname, null));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        [Command]
        public void ViewLoaded(object obj)
        {
            try
            {
                
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        protected override void OnParameterChanged(object parameter)
        {
            // The base handler runs first; nothing else happens for a non-null parameter.
            base.OnParameterChanged(parameter);
            try
            {
                if (parameter != null)
                {

                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
        [Command]
        public void Cloturer()
        {
            try
            {
                if (mydbinit.CurrentJournalCaisse != null)
                {
                    if (!mydbinit.verifdroitcaisse("041")) return;
                    ClotureCaisse clotureCaisse = new ClotureCaisse();
                    clotureCaisse.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                throw;
            }
        }
       
        /// <summary>
        /// Busy flag for the email send, separate from ISBUSY, which follows the background worker.
        /// </summary>
        public bool IsBusy { get; set; }
        [Command]
        public void SendEmailBalance()
        {
            try
            {
                // With no selected journal (id 0 or negative) the method does nothing.
                if (Myjourneeid <= 0)
                {
                    return;
                }
                // If no journal matches, myjournal is null and the first use of it below throws
                // inside the send block, which ends up as the failure message.
                var myjournal= mycontext.journalcaisses.Where(x => x.journalcaisseid == Myjourneeid).FirstOrDefault();
                IsBusy = true;
                this.RaisePropertyChanged(x => x.IsBusy);
                try
                {
                    bool result = true;
                    IsBusy = true;
                    this.RaisePropertyChanged(x => x.IsBusy);
                    try
                    {
                        // poids sums qte and poidsvide sums qtetrans over detjournalproduit2s, the
                        // rows built from modeid 100 with qtetrans copied from the matching modeid
                        // 101 rows.
                        var poids=detjournalproduit2s.Sum(x=>x.qte);
                        var poidsvide=detjournalproduit2s.Sum(x=>x.qtetrans);
                        var vd=poids-poidsvide;
                        // The difference is clamped at zero, for example poids 40 and poidsvide 45
                        // give -5, which is reported as 0.
                        if (vd <0) vd = 0;
                        // A missing site or employee leaves sitess or empl null, and the string
                        // building below then throws into the failure path.
                        var sitess= mycontext.sites.Where(x => x.siteid == myjournal.siteid).FirstOrDefault();
                        var empl= mycontext.employees.Where(x => x.employeeid == myjournal.employeeid).FirstOrDefault();
                        // This string is both the report heading and the email subject.
                        string s1 = "Clôture de " + mydbinit.mysociete.raison + " " + sitess.libelle;
                        string b = "<table border=" + 0 + " cellpadding=" + 0 + " cellspacing=" + 0 + " width = "+800+">";
                        b = b + "<tr><th><h2><center>" + s1 + "</center></h2></th></tr>";
                        b = b + "<tr><td><b> Ouvert :" + myjournal.dateouverture.ToString()+ "</b></td></tr>";
                        b = b + "<tr><td><b> Clôturé :" + myjournal.datecloture.ToString() + "</b></td></tr>";
                        b = b + "<tr><td><b> Caissier :" + empl.name + "</b></td></tr>";
                        b+="</tr>";
                        b += "</tr>";
                        b = b + "<tr><td><b> Entrée  Plein : " + poids.ToString("0.000") + "</b></td></tr>";
                        b = b + "<tr><td><b> Entrée  Vide : " + poidsvide.ToString("0.000") + "</b></td></tr>";
                        b = b + "<tr><td><b> Poids Consommés : " + vd.ToString("0.000") + "</b></td></tr>"; b += "</tr>";
                        b += "</tr>";
                        b = b + "<tr><td><b> Poids Brut vendu : " + MypoidsVente.ToString("0.000") + "</b></td></tr>";
                        b = b + "<tr><td><b> Poids Perte : " + Mypoidsperte.ToString("0.000") + "</b></td></tr>";
                        b = b + "<tr><td><b> Poids Net : " + Mypoidsnet.ToString("0.000") + "</b></td></tr>";
                        b += "</tr>";
                        b += "</tr>";
                        b = b + "<tr><td><b> Recette Brut : " + Mytotalventebrut.ToString("0.000") + "</b></td></tr>";
                        b = b + "<tr><td><b> Recette Perte : " + Mytotalreduction.ToString("0.000") + "</b></td></tr>";
                        b = b + "<tr><td><b> Recette Net : " + Mytotalventenet.ToString("0.000") + "</b></td></tr>"; b += "</tr>";
                        b += "</tr>";
                        b = b + "<tr><td><b> Offre : " + Mytotaloffre.ToString("0.000") + "</b></td></tr>";

                        b += "</tr>";
                        b += "</tr>";
                        b += "</tr>";
                        b = b + "<tr><td><b> Détails Ventes </b></td></tr>";
                        b += "</tr>";
                        b += "</tr>";
                        b += "</tr>";
                        b += "</tr>";
                        // One line per product in detjournalproduits, showing its name and
                        // qtevendu formatted with up to three decimals.
                        foreach (var item in detjournalproduits)
                        {
                            b += "</tr>";
                            b = b + "<tr><td><b> "+ item.produitlibelle + "    Poids : " + item.qtevendu.ToString("0.###") + " </b></td></tr>";
                            
                        }
                        b = b + "<table" + " width = " + 1000 + " border=" + 3 + ">";
                        b = b + "</table>";
                        // Sends through smtp.office365.com on port 587 with SSL, signing in with
                        // the sender address from mydbinit.MailClotureFrom and the password from
                        // mydbinit.MailCloturePwd.
                        SmtpClient client = new SmtpClient("smtp.office365.com");
                        MailMessage message = new MailMessage();
                        message.From = new MailAddress(mydbinit.MailClotureFrom.Trim());
                        // MailClotureTo is a comma-separated list; empty entries are skipped and
                        // each remaining address is trimmed before it is added.
                        var li = mydbinit.MailClotureTo.Split(',');
                        foreach (var item in li)
                        {
                            if (!string.IsNullOrEmpty(item))
                            {
                                message.To.Add(item.Trim());
                            }
                        }
                        message.Subject = s1;
                        message.Body = b;
                        message.IsBodyHtml = true;
                        client.Port = 587;
                        client.Credentials = new NetworkCredential(mydbinit.MailClotureFrom.Trim(), mydbinit.MailCloturePwd);
                        client.EnableSsl = true;
                        client.Send(message);
                        result = true;
                    }
                    catch (Exception ex)
                    {
                        // Any failure from building the report through sending is caught here, so
                        // the .txt files below are still deleted and the error message is shown.
                        result = false;
                    }
                    IsBusy = false;
                    this.RaisePropertyChanged(x => x.IsBusy);
                    // Deletion runs whether or not the send succeeded; if the folder cannot be
                    // read, the outer catch skips both message boxes.
                    string[] files = System.IO.Directory.GetFiles(mydbinit.cheminimportbalance, "*.txt");
                    foreach (string s in files)
                    {
                        System.IO.File.Delete(s);
                    }
                    if (result)
                    {
                        DXMessageBox.Show("Information", "L'email a été envoyé avec succès");
                    }
                    else
                    {
                        DXMessageBox.Show("Erreur", "Problèmes d'envoi de l'email");
                    }
                }
                catch (Exception ex)
                {
                }
                // Clears IsBusy on every path that reaches this line, including when the file
                // deletion throws.
                IsBusy = false;
                RaisePropertyChanged(nameof(IsBusy));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }
        [Command]
        public void Adddepense(object obj)
        {
            try
            {
                if (MyCurrentItem.isclosed) return;
                MydepenseEditor m = new MydepenseEditor();
                // The false flag is what separates this expense dialog from the offer dialog
                // opened by Addoffre, which passes true.
                MyPopupdepenseViewModel dd = new MyPopupdepenseViewModel(m, false);
                dd.Mytitle = "Saisie Depense";
                m.DataContext = dd;
                // The handler is attached before the modal ShowDialog, so showrecap reloads the
                // totals as soon as the dialog closes.
                m.Closed += Dd_Closed;
                m.ShowDialog();
            }
            catch (Exception ex)
            {
            }

            
        }

        /// <summary>
        /// Figures that showrecap fills and raises by hand; their auto-setters raise no
        /// notification, so assigning one elsewhere does not update bindings.
        /// </summary>
        public decimal MypoidsPlein { get; set; }
        public decimal MypoidsVide { get; set; }
        public decimal MypoidsVente { get; set; }
        public decimal Mypoidsperte { get; set; }
        public decimal Mypoidsnet { get; set; }
        public decimal MypoidsReste { get; set; }
        public decimal Mytotalventebrut { get; set; }
        public decimal Mytotalreduction { get; set; }
        public decimal Mytotaloffre { get; set; }
        public decimal Mytotalventenet { get; set; }
        public decimal Mytotaldepense { get; set; }
        public decimal Mytotalrecette { get; set; }
        [Command]
        public void Addoffre(object obj)
        {
            try
            {
                if (MyCurrentItem.isclosed) return;
                MydepenseEditor m = new MydepenseEditor();
                MyPopupdepenseViewModel dd = new MyPopupdepenseViewModel(m,true);
                // If Mycurrentjournal is null, this line throws and the exception is swallowed
                // before any dialog opens.
                dd.Mytitle = "Saisie Offre Montant Net="+Mycurrentjournal.totalnet.ToString("0.000");
                m.DataContext = dd;
                // The st1 and st2 panels of the editor are hidden only in this offer variant.
                m.st1.Visibility = Visibility.Hidden;
                m.st2.Visibility = Visibility.Hidden;
                dd.MyCurrentArticle = Mycurrentjournal;
                dd.Montant = Mycurrentjournal.totalnet;
                m.Closed += Dd2_Closed;
                m.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Close handler for the offer dialog; it recomputes the summary so the new offer shows up
        /// in the totals.
        /// </summary>
        private void Dd2_Closed(object sender, EventArgs e)
        {
            try
            {
                showrecap();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Close handler for the expense dialog; like Dd2_Closed, it reruns showrecap and ignores
        /// any error it throws.
        /// </summary>
        private void Dd_Closed(object sender, EventArgs e)
        {
            try
            {
                showrecap();
            }
            catch (Exception ex)
            {
            }
        }

        private detbalance _Mycurrentjournal;
        public detbalance Mycurrentjournal
        {
            get => _Mycurrentjournal;
            set
            {
                // Null and unchanged values are ignored, so once a row has been selected this
                // property cannot be cleared back to null.
                if (value == null || value == _Mycurrentjournal) return;
                _Mycurrentjournal = value;
                RaisePropertyChanged(nameof(Mycurrentjournal));
            }
        }
        




        private long _Myjourneeid;
        /// <summary>
        /// The selected journal id; a new value loads the matching journalcaisse into MyCurrentItem
        /// and rebuilds the summary through showrecap.
        /// </summary>
        public long Myjourneeid
        {
            get => _Myjourneeid;
            set
            {
                if (value != _Myjourneeid)
                {
                    _Myjourneeid = value;
                    RaisePropertyChanged(nameof(Myjourneeid));
                    // This query is tracked, unlike the AsNoTracking lists; if it finds nothing,
                    // the MyCurrentItem setter ignores the null and the previous journal stays
                    // selected.
                    MyCurrentItem = mycontext.journalcaisses.Where(x => x.journalcaisseid == Myjourneeid).FirstOrDefault();
                    RaisePropertyChanged(nameof(MyCurrentItem));
                    try
                    {
                        // Errors from the summary rebuild are swallowed so that changing the id
                        // never throws to the binding.
                        showrecap();
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }
        }
        private journalcaisse _MyCurrentItem;
        public journalcaisse MyCurrentItem
        {
            get => _MyCurrentItem;
            set
            {
                // Ignores null, which is how a failed lookup in the Myjourneeid setter leaves the
                // previous journal in place.
                if (value == null || value == _MyCurrentItem) return;
                _MyCurrentItem = value;
                RaisePropertyChanged(nameof(MyCurrentItem));
                
            }
        }
        
        TaskBar mytask;
        [Command]
        public void loadtask(object obj)
        {
            try
            {
                // Only the first non-null control passed in is kept; later calls leave mytask
                // unchanged.
                if (obj != null && mytask == null)
                {
                    mytask = (TaskBar)obj;

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        SfDataGrid mygrid;
        SfDataGrid mygrid2;
        SfDataGrid mygrid3;
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                
                // Keeps the first grid the view hands over; a non-grid object makes the cast
                // throw, which shows a message box.
                if (obj != null && mygrid == null)
                {
                    mygrid = (SfDataGrid)obj;
                 
                }
                // Cleared even when obj is null, so from then on every Myviewid assignment sends
                // the refresh message.
                _is_first = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void loadgrid2(object obj)
        {
            try
            {
                // Same rule as loadgrid for the second grid, and it also clears _is_first.
                if (obj != null && mygrid2 == null)
                {
                    mygrid2 = (SfDataGrid)obj;

                }
                _is_first = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void loadgrid3(object obj)
        {
            try
            {
                // Third grid; unlike the first two, it leaves _is_first unchanged.
                if (obj != null && mygrid3 == null)
                {
                    mygrid3 = (SfDataGrid)obj;

                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                var ob = MyCurrentItem;
               
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        
        
        private void remplir_griddet()
        {
            // Reloads all journals without tracking, ordered by opening date (date part only,
            // newest first), then selects the journal with the highest id.
            try
            {
                _Listejournees = new ObservableCollection<journalcaisse>(mycontext.journalcaisses.AsQueryable().AsNoTracking().OrderByDescending(x=>x.dateouverture.Date));
                RaisePropertyChanged(nameof(Listejournees));
                // The id is taken by the highest journalcaisseid, not by the first row of the
                // date-sorted list; on an empty list FirstOrDefault returns null, the access
                // throws and the catch leaves Myjourneeid unchanged.
                Myjourneeid = Listejournees.OrderByDescending(x=>x.journalcaisseid).FirstOrDefault().journalcaisseid;
                RaisePropertyChanged(nameof(Myjourneeid));
            }
            catch (Exception ex)
            {
            }
        }
        private ObservableCollection<journalcaisse> _Mycurrentjournee;
        public ObservableCollection<journalcaisse> Mycurrentjournee
        {
            get
            {
                try
                {
                    return _Mycurrentjournee;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _Mycurrentjournee = value;
                RaisePropertyChanged(nameof(Mycurrentjournee));
            }
        }
        private ObservableCollection<journalcaisse> _Listejournees;
        public ObservableCollection<journalcaisse> Listejournees
        {
            get
            {
                try
                {
                    return _Listejournees;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _Listejournees = value;
                RaisePropertyChanged(nameof(Listejournees));
            }
        }

        /// <summary>
        /// Exposed for binding; it is not filled anywhere in this class.
        /// </summary>
        private ObservableCollection<journalproduit> _Recapdepenses;
        public ObservableCollection<journalproduit> Recapdepenses
        {
            get
            {
                try
                {
                    return _Recapdepenses;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _Recapdepenses = value;
                RaisePropertyChanged(nameof(Recapdepenses));
            }
        }
        private ObservableCollection<journalproduit> _detjournalproduits;
        /// <summary>
        /// Per-product sales rows from modeid 102, rebuilt by showrecap; SendEmailBalance lists
        /// these in its detail section.
        /// </summary>
        public ObservableCollection<journalproduit> detjournalproduits
        {
            get
            {
                try
                {
                    return _detjournalproduits;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _detjournalproduits = value;
                RaisePropertyChanged(nameof(detjournalproduits));
            }
        }
        private ObservableCollection<journalproduit> _detjournalproduit2s;
        /// <summary>
        /// Per-product rows from modeid 100 with matching modeid 101 quantities merged in;
        /// SendEmailBalance sums them for its weight lines.
        /// </summary>
        public ObservableCollection<journalproduit> detjournalproduit2s
        {
            get
            {
                try
                {
                    return _detjournalproduit2s;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _detjournalproduit2s = value;
                RaisePropertyChanged(nameof(detjournalproduit2s));
            }
        }
        private ObservableCollection<detbalance> _detjournalbalances;
        /// <summary>
        /// Raw balance rows of the selected journal, passed through detbalance.GetProduitInfo and
        /// ordered by detbalanceid.
        /// </summary>
        public ObservableCollection<detbalance> detjournalbalances
        {
            get
            {
                try
                {
                    return _detjournalbalances;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _detjournalbalances = value;
                RaisePropertyChanged(nameof(detjournalbalances));
            }
        }
        private ObservableCollection<depense> _detdepenses;
        public ObservableCollection<depense> detdepenses
        {
            get
            {
                try
                {
                    return _detdepenses;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _detdepenses = value;
                RaisePropertyChanged(nameof(detdepenses));
            }
        }
        public SfDataGrid grid_detail2
        {
            get;
            set;
        }
        private int _Myviewid;
        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }
            set
            {
                // The setter does not check for equality, so assigning the same id still raises
                // the change and may send the refresh message again.
                _Myviewid = value;
                this.RaisePropertyChanged(x => x.Myviewid);
                if (!_is_first && refrechcolumns)
                {
                    // Sent only after a grid has been attached through loadgrid or loadgrid2.
                    Messenger.Default.Send<string>("Myviewrefrech");
                }

            }
        }
        private masterview _Selectedview;
        public masterview Selectedview
        {
            get
            {
                return _Selectedview;
            }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged(x => x.Selectedview);
            }
        }
        private List<masterview> _view;
        public List<masterview> Lookupviews
        {
            // Every read queries mydbinit.GetListMasterview again, so a list assigned through the
            // setter is replaced on the next read; on error the getter returns null.
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("journalproduitView", mycontext);
                    return _view;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _view = value;
                this.RaisePropertyChanged(x => x.Lookupviews);
            }
        }
        /// <summary>
        /// Rebuilds the summary for Myjourneeid: it loads the journal and its detbalance rows,
        /// groups them by the product's short label in three passes by modeid, merges the weights,
        /// then derives all the sale totals.
        /// </summary>
        private void showrecap()
        {
            try
            {
               
                Mycurrentjournee = new ObservableCollection<journalcaisse>(mycontext.journalcaisses.AsQueryable().AsNoTracking().Where(x => x.journalcaisseid == Myjourneeid));
                RaisePropertyChanged(nameof(Mycurrentjournee));
                detjournalbalances = new ObservableCollection<detbalance>(detbalance.GetProduitInfo(mycontext.detbalances.AsQueryable().AsNoTracking().Where(x => x.journalcaisseid == Myjourneeid).OrderBy(x => x.detbalanceid)));
                RaisePropertyChanged(nameof(detjournalbalances));
                detjournalproduits = new ObservableCollection<journalproduit>();
                List<journalproduit> mk = new List<journalproduit>();
                // Sales pass: only rows with modeid 102 and poidsnet above zero count; per label,
                // ttc is taken from the first row and the amounts, poids, emballage and offre are
                // summed.
                var m1 = detjournalbalances.Where(x => x.modeid == 102&&x.poidsnet>0).Select(l1 => new journalproduit()
                {
                    produitlibelle = l1.produit.produitlibellecourt,
                    ttc = l1.puttc,
                    qtevendu = l1.poids,
                    totalbrutttc = l1.totalttc,
                    vremise = l1.reduction,
                    totalttcnet = l1.totalnet,
                    qteretour = l1.emballage,
                    totalmargettc = l1.offre
                }).GroupBy(x => new { x.produitlibelle }).Select(x =>
                        new journalproduit()
                        {
                            produitlibelle = x.Key.produitlibelle,
                            ttc = x.Select(j => j.ttc).FirstOrDefault(),
                            qtevendu = x.Sum(j => j.qtevendu),
                            totalbrutttc = x.Sum(j => j.totalbrutttc),
                            totalttcnet = x.Sum(j => j.totalttcnet),
                            vremise = x.Sum(j => j.vremise),
                            totalmargettc = x.Sum(j => j.totalmargettc),
                            qteretour = x.Sum(j => j.qteretour)
                         }).ToList();
                // Weight pass over modeid 100 rows, summing poidsnet into qte per label.
                var m2 = detjournalbalances.Where(x => x.modeid == 100&&x.poidsnet>0).Select(l1 => new journalproduit()
                {
                    produitlibelle = l1.produit.produitlibellecourt,
                    qte = l1.poidsnet,
                }).GroupBy(x => new { x.produitlibelle }).Select(x =>
                        new journalproduit()
                        {
                            produitlibelle = x.Key.produitlibelle,
                            qte = x.Sum(j => j.qte),
                        }).ToList();
                // Weight pass over modeid 101 rows, summing poidsnet into qtetrans per label;
                // labels that do not appear in the modeid 100 pass are not carried forward.
                var m3 = detjournalbalances.Where(x => x.modeid == 101&&x.poidsnet>0).Select(l1 => new journalproduit()
                {
                    produitlibelle = l1.produit.produitlibellecourt,
                    qtetrans = l1.poidsnet
                }).GroupBy(x => new { x.produitlibelle }).Select(x =>
                        new journalproduit()
                        {
                            produitlibelle = x.Key.produitlibelle,
                            qtetrans = x.Sum(j => j.qtetrans)
                        }).ToList();
                // Matching is by label text; for example qte 50 with a modeid 101 total of 12
                // gives qtereduction 38, and a label with no modeid 101 match keeps the qtetrans
                // its new journalproduit started with.
                foreach (var item in m2)
                {
                    var kl2 = m3.Where(x => x.produitlibelle == item.produitlibelle).FirstOrDefault();
                    if (kl2 != null)
                    {
                        item.qtetrans = kl2.qtetrans;
                    }
                    item.qtereduction = item.qte- item.qtetrans;
                }
                detjournalproduits = new ObservableCollection<journalproduit>(m1);
                RaisePropertyChanged(nameof(detjournalproduits));
                detjournalproduit2s = new ObservableCollection<journalproduit>(m2);
                RaisePropertyChanged(nameof(detjournalproduit2s));
                Mytotalventebrut = detjournalproduits.Sum(x => x.totalbrutttc);
                RaisePropertyChanged(nameof(Mytotalventebrut));
                Mytotalreduction = detjournalproduits.Sum(x => x.vremise);
                RaisePropertyChanged(nameof(Mytotalreduction));
                // Net sales are gross minus discounts, for example 1000 - 50 = 950.
                Mytotalventenet= Mytotalventebrut-Mytotalreduction;
                RaisePropertyChanged(nameof(Mytotalventenet));
                Mytotaloffre = detjournalproduits.Sum(x => x.totalmargettc);
                RaisePropertyChanged(nameof(Mytotaloffre));
                // Receipts also subtract offers, so with an offre total of 20 the same figures
                // give 1000 - 50 - 20 = 930.
                Mytotalrecette = Mytotalventebrut - Mytotalreduction - Mytotaloffre;
                RaisePropertyChanged(nameof(Mytotalrecette));
                MypoidsVente = detjournalproduits.Sum(x => x.qtevendu);
                RaisePropertyChanged(nameof(MypoidsVente));
                Mypoidsperte = detjournalproduits.Sum(x => x.qteretour);
                RaisePropertyChanged(nameof(Mypoidsperte));
                // Net weight is the summed poids minus the summed emballage of the sales rows.
                Mypoidsnet = MypoidsVente - Mypoidsperte;
                RaisePropertyChanged(nameof(Mypoidsnet));
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Variant of showrecap that reads qtevendu from poidsnet instead of poids and merges the
        /// modeid 100 and 101 weights into the sales rows; it sets no totals and does not touch
        /// detjournalproduit2s.
        /// </summary>
        private void showrecap2()
        {
            try
            {
                Mycurrentjournee = new ObservableCollection<journalcaisse>(mycontext.journalcaisses.AsQueryable().AsNoTracking().Where(x => x.journalcaisseid == Myjourneeid));
                RaisePropertyChanged(nameof(Mycurrentjournee));
                detjournalbalances = new ObservableCollection<detbalance>(detbalance.GetProduitInfo(mycontext.detbalances.AsQueryable().AsNoTracking().Where(x => x.journalcaisseid == Myjourneeid).OrderBy(x => x.detbalanceid)));
                RaisePropertyChanged(nameof(detjournalbalances));
                detjournalproduits = new ObservableCollection<journalproduit>();
                List<journalproduit> mk = new List<journalproduit>();
                var m1 = detjournalbalances.Where(x => x.modeid == 102 && x.poidsnet > 0).Select(l1 => new journalproduit()
                {
                    produitlibelle = l1.produit.produitlibellecourt,
                    ttc = l1.puttc,
                    qtevendu = l1.poidsnet,
                    totalbrutttc = l1.totalttc,
                    vremise = l1.reduction,
                    totalttcnet = l1.totalnet,
                    qteretour = l1.emballage,
                    totalmargettc = l1.offre
                }).GroupBy(x => new { x.produitlibelle }).Select(x =>
                        new journalproduit()
                        {
                            produitlibelle = x.Key.produitlibelle,
                            ttc = x.Select(j => j.ttc).FirstOrDefault(),
                            qtevendu = x.Sum(j => j.qtevendu),
                            totalbrutttc = x.Sum(j => j.totalbrutttc),
                            totalttcnet = x.Sum(j => j.totalttcnet),
                            vremise = x.Sum(j => j.vremise),
                            totalmargettc = x.Sum(j => j.totalmargettc),
                            qteretour = x.Sum(j => j.qteretour)
                        }).ToList();
                var m2 = detjournalbalances.Where(x => x.modeid == 100 && x.poidsnet > 0).Select(l1 => new journalproduit()
                {
                    produitlibelle = l1.produit.produitlibellecourt,
                    qte = l1.poidsnet,
                }).GroupBy(x => new { x.produitlibelle }).Select(x =>
                        new journalproduit()
                        {
                            produitlibelle = x.Key.produitlibelle,
                            qte = x.Sum(j => j.qte),
                        }).ToList();
                var m3 = detjournalbalances.Where(x => x.modeid == 101 && x.poidsnet > 0).Select(l1 => new journalproduit()
                {
                    produitlibelle = l1.produit.produitlibellecourt,
                    qtetrans = l1.poidsnet
                }).GroupBy(x => new { x.produitlibelle }).Select(x =>
                        new journalproduit()
                        {
                            produitlibelle = x.Key.produitlibelle,
                            qtetrans = x.Sum(j => j.qtetrans)
                        }).ToList();
                foreach (var item in m1)
                {
                    var kl = m2.Where(x => x.produitlibelle == item.produitlibelle).FirstOrDefault();
                    if (kl != null)
                    {
                        item.qte = kl.qte;
                    }
                    var kl2 = m3.Where(x => x.produitlibelle == item.produitlibelle).FirstOrDefault();
                    if (kl2 != null)
                    {
                        item.qtetrans = kl2.qtetrans;
                    }
                    // For example qte 50, qtetrans 12 and qtevendu 30 give qtereduction 8.
                    item.qtereduction = item.qte - item.qtetrans - item.qtevendu;
                }
                detjournalproduits = new ObservableCollection<journalproduit>(m1);
                RaisePropertyChanged(nameof(detjournalproduits));
            }
            catch (Exception ex)
            {

            }
        }
        [Command]
        public void Consulter()
        {
            try
            {
            }
            catch (Exception ex)
            {
            }
        }
        [Command]
        public void Valider()
        {
            try
            {
                Consulter();


            }
            catch (Exception ex)
            {
            }
        }
        [Command]
        public void MyReset(object obj)
        {
            try
            {
                // BackgroundWorker throws InvalidOperationException when a run is already in
                // progress; here that exception is swallowed, so a second click during a run does
                // nothing.
                worker.RunWorkerAsync();
            }
            catch (Exception ex)
            {
            }
        }
        [Command]
        public void Refresch()
        {
            try
            {
                // A new context replaces the current one through the mycontext setter, so the
                // reloaded list and the summaries use fresh data.
                mycontext= new departmentContext();
                remplir_griddet();
            }
            catch (Exception ex)
            {
            }
        }
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                // The tab is removed first and the shared context is disposed afterwards.
                DevAVDbViewModel.DefaultMenu.RemoveByid("journalbalanceView");
                mycontext.Dispose();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Set to today in the constructor; the virtual auto-properties raise no change
        /// notification of their own.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        public virtual DateTime? heuredebut { get; set; }
        public virtual DateTime? heurefin { get; set; }
    }
}
