/*
 * Previews one sales document as a FastReport report and emails it as a PDF, or emails a set of
 * documents picked from a list filtered by client and date. A caller first passes its settings
 * through getparams: document type, document id, client and subject. The view then hands its
 * PreviewControl to ViewLoaded, which builds the report for that document and shows it. DateChange
 * refills ViewDocumentInfo from the shared, lazily created EF Core context. Sending runs through
 * InstigateWorkCommand: a BackgroundWorker steps a progress counter and calls valider halfway, and
 * on completion a successful send closes the window.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;
using Galvalia.Common;
using FastReport;
using FastReport.Preview;
using FastReport.Export.Pdf;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using MahApps.Metro.Controls;
using DevExpress.Data;
using FastReport.Export.Email;
namespace Galvalia.Views
{
    /// <summary>
    /// Holds one email dialog's state as bindable properties that raise change notifications by
    /// name: the inputs for selecting documents, the preview report and the outgoing message
    /// fields.
    /// </summary>
    public class masteremailViewModel : ViewModelBase
    {
        departmentContext _context;
        /// <summary>
        /// The context is created on the first read and then reused, so every lookup and query in
        /// this view model runs against one departmentContext. Assigning a new context through the
        /// setter makes later reads use that one.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return this._context ?? (this._context = new departmentContext());
            }
            set
            {
                this._context = value;
                this.RaisePropertyChanged("mycontext");
            }
        }

        ObservableCollection<MyDocumentInfo> _ViewDocumentInfo;
        /// <summary>
        /// Rows listed for selection. afficherdocument replaces the whole collection on each
        /// refresh, and valider sends only the rows whose isSelected is true, and only when ISOPEN
        /// is set.
        /// </summary>
        public ObservableCollection<MyDocumentInfo> ViewDocumentInfo
        {
            get { return _ViewDocumentInfo; }
            set
            {
                this._ViewDocumentInfo = value;
                this.RaisePropertyChanged("ViewDocumentInfo");
            }
        }

        /// <summary>
        /// Window hosting the view, given to the constructor and closed by CloseWindow after a
        /// successful send.
        /// </summary>
        private Window window;

        private ObservableCollection<MyDocumentInfo> itemDocumentInfo = new ObservableCollection<MyDocumentInfo>();
        /// <summary>
        /// Only the ISBUSY setter uses this field, to skip repeat notifications; the getter reads
        /// the worker instead.
        /// </summary>
        private bool _ISBUSY = true;
        /// <summary>
        /// Starts at 0, which afficherdocument treats the same as having no client, so no client
        /// filter is applied.
        /// </summary>
        private long? myclientid = 0;
        private ObservableCollection<client> _LookUpclients = new ObservableCollection<client>();

        /// <summary>
        /// Chooses the initial column layout, then wires up the background send. Lookupviews
        /// queries the views saved for Classename, so Classename is set first. A row marked
        /// isdefault wins; otherwise the first standard row is used; if neither exists, Myviewid
        /// stays 0. Because _is_first is still true here, setting Myviewid does not broadcast the
        /// refresh message.
        /// </summary>
        public masteremailViewModel(Window mywindows)
        {
            try
            {
                window = mywindows;
                // True only when a default invoice type is configured, that is when
                // mydbinit.typefactureid is greater than 0.
                Showtypefacture = mydbinit.typefactureid>0;
                RaisePropertyChanged("Showtypefacture");
                Classename = "detailcfactureView";
                RaisePropertyChanged("Classename");
                var viewrow = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
                if (viewrow != null)
                {
                    Myviewid = viewrow.masterviewid;
                }
                else
                {
                    var viewrow1 = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                    if (viewrow1 != null)
                    {
                        Myviewid = viewrow1.masterviewid;
                        RaisePropertyChanged("Myviewid");
                    }
                }

                // The lambda reads the worker field when the command runs, not now, so assigning
                // worker a few lines below is in time. RunWorkerAsync throws
                // InvalidOperationException if the worker is already running, which is the state
                // ISBUSY reports.
                instigateWorkCommand = new RelayCommand((o) =>
                {
                    worker.RunWorkerAsync();
                });

                worker = new BackgroundWorker();
                // DoWork writes _currentProgress and raises the notification itself rather than
                // calling ReportProgress.
                worker.WorkerSupportsCancellation = true;
                worker.DoWork += new DoWorkEventHandler(DoWork);
                worker.ProgressChanged += new ProgressChangedEventHandler(ProgressChanged);
                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
                // The progress bar starts hidden; DoWork shows it and Worker_RunWorkerCompleted
                // hides it again.
                ProgressVisibility = false;
                RaisePropertyChanged("ProgressVisibility");
            }
            catch (Exception ex)
            {
                
            }
        }
        /// <summary>
        /// Runs DoWork off the UI thread; it is created once in the constructor and reused for each
        /// send.
        /// </summary>
        private readonly BackgroundWorker worker;
        private readonly ICommand instigateWorkCommand;
        /// <summary>
        /// valider sets this to false when it starts and to true only when it reaches its end
        /// without throwing. Worker_RunWorkerCompleted reads it to choose between closing the
        /// window and leaving it open.
        /// </summary>
        bool isvalide = false;
        public ICommand InstigateWorkCommand
        {
            get { return instigateWorkCommand; }
        }
        /// <summary>
        /// Runs after DoWork finishes. It hides and zeroes the progress bar and re-notifies ISBUSY
        /// so bound controls update. Only when valider succeeded does it show the confirmation box
        /// and close the window. After a failed send the window stays open, and valider has already
        /// shown the error.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                _ProgressVisibility = false;
                RaisePropertyChanged("ProgressVisibility");
                CurrentProgress = 0;
                RaisePropertyChanged("CurrentProgress");
                _ISBUSY = true;
                this.RaisePropertyChanged("ISBUSY");
                if (isvalide)
                {
                    DXMessageBox.Show("Envoi effectué avec succès");
                    CloseWindow();
                }
            }
            catch (Exception exception)
            {
                ISBUSY = true;
                this.RaisePropertyChanged("ISBUSY");

            }
        }
        /// <summary>
        /// Reports true while no send is running, computed from worker.IsBusy, or true when the
        /// worker is null. The value the setter stores does not change what the getter returns; it
        /// only decides whether a notification is raised.
        /// </summary>
        public Boolean ISBUSY
        {
            get { return worker == null || !worker.IsBusy; }
            set
            {
                if (_ISBUSY == value) return;
                _ISBUSY = value;
                this.RaisePropertyChanged("ISBUSY");
            }
        }

        private int _currentProgress;
        private bool _ProgressVisibility;
        private client selectedclient;

        /// <summary>
        /// Holds values from 0 to 99 during a send; the setter notifies only when the value
        /// changes.
        /// </summary>
        public int CurrentProgress
        {
            get { return _currentProgress; }
            set
            {

                if (_currentProgress != value)
                {
                    _currentProgress = value;
                    RaisePropertyChanged("CurrentProgress");
                }
            }
        }
        

        public bool ProgressVisibility
        {
            get { return _ProgressVisibility; }
            set
            {

                if (_ProgressVisibility != value)
                {
                    this._ProgressVisibility = value;
                    RaisePropertyChanged("ProgressVisibility");
                }
            }
        }

        /// <summary>
        /// Copies the worker's reported percentage into CurrentProgress, whose setter already
        /// notifies on change.
        /// </summary>
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            CurrentProgress = e.ProgressPercentage;
            RaisePropertyChanged("CurrentProgress");
        }

        /// <summary>
        /// Runs on the worker thread. It marks the view busy and shows the progress bar, then
        /// counts i from 0 to 99 with a pause of at least 2 ms per step. At i equal to 50 it calls
        /// valider synchronously, so the counter waits at 50 until the email is sent or fails, then
        /// runs on to 99. valider catches its own errors, so its result reaches
        /// Worker_RunWorkerCompleted only through isvalide.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                ISBUSY = false;
                RaisePropertyChanged("ISBUSY");
                _ProgressVisibility = true;
                RaisePropertyChanged("ProgressVisibility");
                for (int i = 0; i < 100; i++)
                {
                    System.Threading.Thread.Sleep(2);
                    // Writing the field and raising the notification by hand updates the bar on
                    // every step, without going through the setter's equality check.
                    _currentProgress = i;
                    RaisePropertyChanged("CurrentProgress");
                    if (i == 50)
                    {
                        valider(null);

                    }
                }
            }
            catch (Exception exception)
            {
                ISBUSY = true;
                this.RaisePropertyChanged("ISBUSY");
                
            }
            
        }
        /// <summary>
        /// Client filter that DateChange passes to afficherdocument; getparams sets it from the
        /// clientid entry.
        /// </summary>
        public long? Myclientid
        {
            get
            {
                return this.myclientid;
            }
            set
            {
                long? nullable = this.myclientid;
                long? nullable2 = value;
                // Two values count as equal only when both are null, or both have a value and the
                // values match. For example, null against 0 gives equal GetValueOrDefault results
                // but different HasValue, so the new value is kept and notified.
                if ((nullable.GetValueOrDefault() == nullable2.GetValueOrDefault()) && (nullable.HasValue == nullable2.HasValue))
                {
                    return;
                }
                this.myclientid = value;
                base.RaisePropertyChanged("Myclientid");
            }
        }
        public client Selectedclient
        {
            get { return selectedclient; }
            set
            {
                if (selectedclient == value)
                    return;

                selectedclient = value;
                RaisePropertyChanged("Selectedclient");
            }
        }
        /// <summary>
        /// Each read runs client.GetclientInfo against the shared context and wraps the result in a
        /// new collection, so bindings see fresh data on every read; a failing query yields null.
        /// The setter stores into _LookUpclients, which the getter does not return.
        /// </summary>
        public ObservableCollection<client> LookUpclients
        {
            get
            {
                try
                {
                    return new ObservableCollection<client>(client.GetclientInfo(mycontext.clients, false));
                }
                catch (Exception exception)
                {
                }
                return null;
            }
            set
            {
                this._LookUpclients = value;
                base.RaisePropertyChanged("LookUpclients");
            }
        }
        /// <summary>
        /// Optional bounds for the document list; a null bound leaves that side open. getparams
        /// sets datedebut to the current time.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        /// <summary>
        /// _is_first stays true until loadgrid runs, which stops Myviewid changes made during
        /// construction from broadcasting a refresh.
        /// </summary>
        private bool _is_first = true;
        private bool refrechcolumns = true;
        /// <summary>
        /// Reloads the list for the current Myclientid when the date bounds change; errors are
        /// shown in a message box.
        /// </summary>
        [Command]
        public void DateChange()
        {
            try
            {
                afficherdocument(Myclientid);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Set to true by the refresh for each of the four listed types and false otherwise; it is
        /// notified at the end of afficherdocument.
        /// </summary>
        public bool ShowClient {get;set;}
        /// <summary>
        /// Rebuilds ViewDocumentInfo for the document type in Mytypeid. Each branch builds an EF
        /// predicate in one of four shapes, depending on which date bounds are set. Every shape
        /// requires totalqte above 0 and, when cltid is above 0, that the document belongs to that
        /// client. Matching rows are then mapped into MyDocumentInfo. A Mytypeid outside the four
        /// cases leaves the list empty. Date bounds are inclusive and compare calendar dates only.
        /// </summary>
        public void afficherdocument(long? cltid=0)
        {
            try
            {
                // A null client id is turned into 0, so both null and 0 select all clients.
                if (cltid == null)
                {
                    cltid = 0;
                }
                ShowClient = false;
                // The collection is replaced before the query runs, so a failed query leaves an
                // empty or partly filled list rather than the previous one.
                ViewDocumentInfo = new ObservableCollection<MyDocumentInfo>();
                switch (Mytypeid)
                {
                    case 3: //facture
                        ShowClient = true;
                        Expression<Func<cfacture, bool>> expression;
                        if (datedebut != null)
                        {
                            if (datefin != null)
                            {
                                // Both bounds are set here. Keeps documents dated from datedebut
                                // through datefin inclusive, comparing dates only. For example, a
                                // document at 09:00 on the same day as a datedebut of 15:00 is
                                // kept, because both reduce to that day.
                                expression = m => (m.totalqte > 0)
                                    && (((cltid > 0) ? m.clientid == cltid : true) &&
                                ((m.cfacturedate.Date >= Convert.ToDateTime(datedebut).Date) && (m.cfacturedate.Date <= Convert.ToDateTime(datefin).Date)));
                            }
                            else
                            {
                                expression = m => (m.totalqte > 0)
                                   && (((cltid > 0) ? m.clientid == cltid : true) &&
                                ((m.cfacturedate.Date >= Convert.ToDateTime(datedebut).Date) ));
                            }
                        }
                        else if (datefin != null)
                        {
                            expression = m => (m.totalqte > 0)
                                   && (((cltid > 0) ? m.clientid == cltid : true) &&
                                ((m.cfacturedate.Date <= Convert.ToDateTime(datefin).Date)));

                        }
                        else
                            expression = m => (m.totalqte > 0) && ((cltid > 0) ? m.clientid == cltid : true);

                        foreach (var item in cfacture.GetfactureInfo(mycontext.cfactures.Where(expression)))
                        {
                            // tiers reads item.client.nom. The ! only silences the nullable
                            // warning, so a row whose client is null throws
                            // NullReferenceException, and the catch below shows that message.
                            ViewDocumentInfo.Add(new MyDocumentInfo
                            {
                                id = item.cfactureid,
                                numero = item.cfacturenumero,
                                date = item.cfacturedate,
                                totalht = item.totalnetht,
                                totalttc = item.totalttc,
                                tiers = item.client!.nom
                            });
                        }
                        break;
                    // Same four filter shapes as the invoice branch, applied to cbl by cbldate.
                    case 2://Bl
                        ShowClient = true;
                        Expression<Func<cbl, bool>> expression1;
                        if (datedebut != null)
                        {
                            if (datefin != null)
                            {
                                expression1 = m => (m.totalqte > 0)
                                    && (((cltid > 0) ? m.clientid == cltid : true) &&
                                ((m.cbldate.Date >= Convert.ToDateTime(datedebut).Date) && (m.cbldate.Date <= Convert.ToDateTime(datefin).Date)));
                            }
                            else
                            {
                                expression1 = m => (m.totalqte > 0)
                                   && (((cltid > 0) ? m.clientid == cltid : true) &&
                                ((m.cbldate.Date >= Convert.ToDateTime(datedebut).Date) ));
                            }
                        }
                        else if (datefin != null)
                        {
                            expression1 = m => (m.totalqte > 0)
                                   && (((cltid > 0) ? m.clientid == cltid : true) &&
                                ((m.cbldate.Date <= Convert.ToDateTime(datefin).Date)));

                        }
                        else
                            expression1 = m => (m.totalqte > 0) && ((cltid > 0) ? m.clientid == cltid : true);

                        foreach (var item in cbl.GetblInfo(mycontext.cbls.Where(expression1)))
                        {
                            ViewDocumentInfo.Add(new MyDocumentInfo
                            {
                                id = item.cblid,
                                numero = item.cblnumero,
                                date = item.cbldate,
                                totalht = item.totalnetht,
                                totalttc = item.totalttc,
                                tiers = item.client!.nom
                            });
                        }
                        break;
                    // Same pattern applied to cdevis by cdevisdate.
                    case 0://Devis
                        ShowClient = true;
                        Expression<Func<cdevis, bool>> expression2;
                        if (datedebut != null)
                        {
                            if (datefin != null)
                            {
                                expression2 = m => (m.totalqte > 0)
                                    && (((cltid > 0) ? m.clientid == cltid : true) &&
                                ((m.cdevisdate.Date >= Convert.ToDateTime(datedebut).Date) && (m.cdevisdate.Date <= Convert.ToDateTime(datefin).Date)));
                            }
                            else
                            {
                                expression2 = m => (m.totalqte > 0)
                                   && (((cltid > 0) ? m.clientid == cltid : true) &&
                                ((m.cdevisdate.Date >= Convert.ToDateTime(datedebut).Date) ));
                            }
                        }
                        else if (datefin != null)
                        {
                            expression2 = m => (m.totalqte > 0)
                                   && (((cltid > 0) ? m.clientid == cltid : true) &&
                                ((m.cdevisdate.Date <= Convert.ToDateTime(datefin).Date)));

                        }
                        else
                            expression2 = m => (m.totalqte > 0) && ((cltid > 0) ? m.clientid == cltid : true);

                        foreach (var item in cdevis.GetdevisInfo(mycontext.cdeviss.Where(expression2)))
                        {
                            ViewDocumentInfo.Add(new MyDocumentInfo
                            {
                                id = item.cdevisid,
                                numero = item.cdevisnumero,
                                date = item.cdevisdate,
                                totalht = item.totalnetht,
                                totalttc = item.totalttc,
                                tiers = item.client!.nom
                            });
                        }
                        break;
                        
                    // Same pattern applied to ccommande by ccommandedate.
                    case 1: //commande
                        ShowClient = true;
                        Expression<Func<ccommande, bool>> expression3;
                        if (datedebut != null)
                        {
                            if (datefin != null)
                            {
                                expression3 = m => (m.totalqte > 0)
                                    && (((cltid > 0) ? m.clientid == cltid : true) &&
                                ((m.ccommandedate.Date >= Convert.ToDateTime(datedebut).Date) && (m.ccommandedate.Date <= Convert.ToDateTime(datefin).Date)));
                            }
                            else
                            {
                                expression3 = m => (m.totalqte > 0)
                                   && (((cltid > 0) ? m.clientid == cltid : true) &&
                                ((m.ccommandedate.Date >= Convert.ToDateTime(datedebut).Date) ));
                            }
                        }
                        else if (datefin != null)
                        {
                            expression3 = m => (m.totalqte > 0)
                                   && (((cltid > 0) ? m.clientid == cltid : true) &&
                                ((m.ccommandedate.Date <= Convert.ToDateTime(datefin).Date)));

                        }
                        else
                            expression3 = m => (m.totalqte > 0) && ((cltid > 0) ? m.clientid == cltid : true);

                        foreach (var item in ccommande.GetcommandeInfo(mycontext.ccommandes.Where(expression3)))
                        {
                            ViewDocumentInfo.Add(new MyDocumentInfo
                            {
                                id = item.ccommandeid,
                                numero = item.ccommandenumero,
                                date = item.ccommandedate,
                                totalht = item.totalnetht,
                                totalttc = item.totalttc,
                                tiers = item.client!.nom
                            });
                        }
                        break;
                }
                // Raised here because ShowClient is an auto-property that never notifies, and
                // because the list has just been filled.
                RaisePropertyChanged("ViewDocumentInfo");
                RaisePropertyChanged("ShowClient");
            }
            catch (Exception exx)
            {
                DXMessageBox.Show(exx.Message);
            }

            
        }
        
        /// <summary>
        /// Receives the view's preview control and builds the report only once that control
        /// arrives. showapercu reads Mytypeid and Mydocumentid, so getparams must have set them
        /// before this runs.
        /// </summary>
        [Command]
        public void ViewLoaded(object obj)
        {
            try
            {
                if (obj != null)
                {
                    _myreviewcontrol = obj as PreviewControl;
                    showapercu();
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        private PreviewControl _myreviewcontrol;
        /// <summary>
        /// Report built by showapercu and shown in the preview. valider emails and disposes it when
        /// it is not sending a multi-selection.
        /// </summary>
        Report m_FReport;
        protected Report CurrentReport
        {
            get
            {
                return m_FReport;
            }
        }
        /// <summary>
        /// Loads the single document Mydocumentid for Mytypeid without change tracking. If the
        /// document's client has an email, that becomes the default recipient. It then builds the
        /// matching report through mycalcul and names it after the document number. Finally it
        /// attaches the report to the preview control and shows it. The five cases cover cfacture,
        /// cbl, cblt, cticket and cdevis.
        /// </summary>
        private void showapercu()
        {
            try
            {

                switch (Mytypeid)
                {
                    case 3:
                        cfacture myenvoi = cfacture.GetfactureInfo(mycontext.cfactures.AsNoTracking().Where(x => x.cfactureid == Mydocumentid)).FirstOrDefault();
                        // A null or empty email leaves Mydestination as it was, so a recipient set
                        // earlier survives. FirstOrDefault returns null when no row has this id;
                        // the property access here then throws, and the catch shows the message.
                        if (!String.IsNullOrEmpty(myenvoi.client.email))
                        {
                            Mydestination = myenvoi.client.email;
                            RaisePropertyChanged("Mydestination");
                        }

                        m_FReport = mycalcul.PrintMycfacture(myenvoi, false,false,true,false);
                        // The base name and file name come from the document number; for example,
                        // invoice number 12 gives "Facture 12".
                        m_FReport.BaseName = "Facture " + myenvoi.cfacturenumero.ToString();
                        m_FReport.FileName = "Facture " + myenvoi.cfacturenumero.ToString();
                        break;
                    case 2:
                        cbl myenvoibl = cbl.GetblInfo(mycontext.cbls.AsNoTracking().Where(x => x.cblid == Mydocumentid)).FirstOrDefault();
                        if (!String.IsNullOrEmpty(myenvoibl.client.email))
                        {
                            Mydestination = myenvoibl.client.email;
                            RaisePropertyChanged("Mydestination");
                        }
                        m_FReport = mycalcul.PrintMycbl(myenvoibl, false,true,false,false);
                        m_FReport.BaseName = "BL " + myenvoibl.cblnumero.ToString();
                        m_FReport.FileName = "BL " + myenvoibl.cblnumero.ToString();
                        break;
                    case 7:
                        cblt myenvoiblt = cblt.GetblInfo(mycontext.cblts.AsNoTracking().Where(x => x.cbltid == Mydocumentid)).FirstOrDefault();
                        if (!String.IsNullOrEmpty(myenvoiblt.client.email))
                        {
                            Mydestination = myenvoiblt.client.email;
                            RaisePropertyChanged("Mydestination");
                        }
                        m_FReport = mycalcul.PrintMycblt(myenvoiblt, false, true);
                        m_FReport.BaseName = "BL Transport " + myenvoiblt.cbltnumero.ToString();
                        m_FReport.FileName = "BL Transport " + myenvoiblt.cbltnumero.ToString();
                        break;
                    case 4:
                        cticket myenvoiticket = cticket.GetblInfo(mycontext.ctickets.AsNoTracking().Where(x => x.cticketid == Mydocumentid)).FirstOrDefault();
                        if (!String.IsNullOrEmpty(myenvoiticket.client.email))
                        {
                            Mydestination = myenvoiticket.client.email;
                            RaisePropertyChanged("Mydestination");
                        }
                        m_FReport = mycalcul.PrintMycticket(myenvoiticket, false, false, true);
                        m_FReport.BaseName = "Ticket " + myenvoiticket.cticketnumero.ToString();
                        m_FReport.FileName = "Ticket " + myenvoiticket.cticketnumero.ToString();
                        break;
                    case 0:
                        cdevis myenvoidevis = cdevis.GetdevisInfo(mycontext.cdeviss.AsNoTracking().Where(x => x.cdevisid == Mydocumentid)).FirstOrDefault();
                        if (!String.IsNullOrEmpty(myenvoidevis.client.email))
                        {
                            Mydestination = myenvoidevis.client.email;
                            RaisePropertyChanged("Mydestination");
                        }
                        m_FReport = mycalcul.PrintMycdevis(myenvoidevis,false, true);
                        m_FReport.BaseName = "Devis " + myenvoidevis.cdevisnumero.ToString();
                        m_FReport.FileName = "Devis " + myenvoidevis.cdevisnumero.ToString();
                        break;

                }
                // Attaching the control before Show makes the report display inside the view's
                // control.
                CurrentReport.Preview = _myreviewcontrol;
                CurrentReport.Show();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Grid captured by loadgrid on the first non-null call and kept after that.
        /// </summary>
        public SfDataGrid? grid_detail { get; set; }

        /// <summary>
        /// Stores the grid only the first time a non-null object arrives. It then clears _is_first
        /// whether or not a grid was passed, which from then on lets Myviewid changes broadcast a
        /// refresh.
        /// </summary>
        [Command]
        public virtual void loadgrid(object obj)
        {
            try
            {
                if (obj != null)
                {
                    if (grid_detail == null)
                    {
                        grid_detail = (SfDataGrid)obj;
                    }
                }
                _is_first = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Notifies on every assignment, even of the same value. Once loadgrid has run and
        /// refrechcolumns is true, it also sends the string message "Myviewrefrech" through the
        /// DevExpress messenger to any registered listener.
        /// </summary>
        public int Myviewid
        {
            get { return this._Myviewid; }
            set
            {
                this._Myviewid = value;
                this.RaisePropertyChanged("Myviewid");
                if (!_is_first && refrechcolumns)
                {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        private int _Myviewid;
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                this.RaisePropertyChanged("Selectedview");
            }
        }
        private masterview _Selectedview;
        /// <summary>
        /// Re-queries mydbinit.GetListMasterview for Classename on every read and keeps nothing
        /// between reads. An empty Classename or a failed query gives null, which the constructor's
        /// ?. handles. A value assigned through the setter is replaced on the next read.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    if (string.IsNullOrEmpty(this.Classename))
                    {
                        this._view = null;
                    }
                    else
                    {
                        this._view = mydbinit.GetListMasterview(this.Classename, this.mycontext);
                    }
                    return this._view;
                }
                catch (Exception exception)
                {
                }
                return null;
            }
            set
            {
                this._view = value;
                base.RaisePropertyChanged("Lookupviews");
            }
        }

        private List<masterview> _view;
        public string Classename { get; set; }
        public Boolean Showtypefacture
        {
            get { return _Showtypefacture; }
            set
            {
                _Showtypefacture = value;
                this.RaisePropertyChanged("Showtypefacture");
            }
        }
        private bool _Showtypefacture = true;
        /// <summary>
        /// Called after a successful send; does nothing when the constructor received no window.
        /// </summary>
        public void CloseWindow()
        {
            try
            {
                if (window != null)
                {
                    window.Close();
                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Copies the known keys from the caller's dictionary and ignores any others. Values are
        /// unboxed, so each must hold exactly the expected type: typeid, typefactureid and
        /// typetransfertid need an int, and documentid and clientid need a long. A boxed int under
        /// documentid, for example, throws InvalidCastException. The catch absorbs it, so that key
        /// and any keys after it are not applied.
        /// </summary>
        public void getparams(Dictionary<string, object> parameter)
        {
            try
            {
                if (parameter != null)
                {
                    foreach (var item in parameter)
                    {
                        if (item.Key == "typeid")
                        {
                            Mytypeid = (int)item.Value;
                        }
                        else if (item.Key == "Mytitle")
                        {
                            Mytitle = item.Value.ToString();
                        }
                        else if (item.Key == "Myobjet")
                        {
                            Myobjet = item.Value.ToString();
                        }
                        else if (item.Key == "documentid")
                        {
                            Mydocumentid = (long)item.Value;
                        }
                        else if (item.Key == "clientid")
                        {
                            Myclientid = (long)item.Value;
                        }
                        else if (item.Key == "typefactureid")
                        {
                            Mytypefactureid = (int)item.Value;
                            RaisePropertyChanged("Mytypefactureid");
                        }
                        else if (item.Key == "typetransfertid")
                        {
                            Mytypetransfertid= (int)item.Value;
                        }
                    }

                    // Sets the start date to now and leaves datefin null, so the list shows
                    // documents from today onward until the user changes the bounds. The time part
                    // does not matter because afficherdocument compares dates only.
                    Mydate = DateTime.Now;
                    datedebut = Mydate;
                    RaisePropertyChanged("Mydate");
                    RaisePropertyChanged("Myclientid");
                    RaisePropertyChanged("datedebut");
                    // Falls back to the configured default invoice type only when the caller
                    // passed none, or passed 0.
                    if (Mytypefactureid == 0 && mydbinit.typefactureid > 0)
                    {
                        Mytypefactureid = mydbinit.typefactureid;
                        RaisePropertyChanged("Mytypefactureid");
                    }

                }
            }
            catch (Exception ex)
            {

            }
        }
        private bool _isopen=false;
        /// <summary>
        /// When this is true and at least one row is selected, valider sends the selected rows
        /// instead of the previewed report.
        /// </summary>
        public bool ISOPEN
        {
            get
            {
                return this._isopen;
            }
            set
            {
                this._isopen = value;
                this.RaisePropertyChanged("ISOPEN");
            }
        }
        int mymodeid;
        public int Mymodeid
        {
            get { return mymodeid; }
            set
            {
                if (mymodeid == value)
                    return;

                mymodeid = value;
                RaisePropertyChanged("Mymodeid");
            }
        }
        int _Mytypefactureid;
        public int Mytypefactureid
        {
            get { return _Mytypefactureid; }
            set
            {
                if (_Mytypefactureid == value)
                    return;

                _Mytypefactureid = value;
                RaisePropertyChanged("Mytypefactureid");
            }
        }

        List<typefacture> _Lookuptype;
        /// <summary>
        /// Loaded from the context on the first read and cached; assigning null makes the next read
        /// load it again.
        /// </summary>
        public List<typefacture> Lookuptype
        {
            get
            {
                if (_Lookuptype == null)
                {
                    _Lookuptype = mycontext.typefactures.ToList();
                }
                return _Lookuptype;
            }
            set
            {
                if (_Lookuptype == value)
                    return;

                _Lookuptype = value;
                RaisePropertyChanged("Lookuptype");
            }
        }
        public virtual DateTime Mydate { get; set; }
        public int Mytypetransfertid { get; set; }
        /// <summary>
        /// Document type code set by getparams. afficherdocument, showapercu and valider each
        /// switch on it with their own set of cases.
        /// </summary>
        public int Mytypeid { get; set; }
        public Int64 Mydocumentid { get; set; }
        public string Myreportname { get; set; }
        public string Mytitle { get; set; }
        /// <summary>
        /// Recipient address; showapercu fills it in from the client's email when there is one.
        /// </summary>
        public string Mydestination { get; set; }
        public string Mycc { get; set; }
        /// <summary>
        /// Myobjet becomes the email subject and Mymessage the body in valider.
        /// </summary>
        public string Myobjet { get; set; }
        public string Mymessage { get; set; }
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }

        /// <summary>
        /// Emails one or more reports as PDF attachments. It copies the sender account from
        /// mydbinit.mysociete into both FastReport's global email settings and the export's own
        /// account, with SSL on. It then addresses the message from Mydestination, Myobjet and
        /// Mymessage. With ISOPEN set and rows selected, it builds and prepares one report per
        /// selected row and sends them together; otherwise it sends CurrentReport. Reports are
        /// disposed after sending, and isvalide becomes true only if nothing threw.
        /// </summary>
        [Command]
        public void valider(object objj)
        {
            try
            {
                // Reset first so that a failure in this call is not read as the result of an
                // earlier success.
                isvalide = false;
                // Hides FastReport's progress window while reports are prepared on the worker
                // thread.
                FastReport.Utils.Config.ReportSettings.ShowProgress = false;
                // Attachments go through this PDF export, which uses JPEG compression for images.
                PDFExport pdf_export = new PDFExport();
                pdf_export.JpegCompression = true;
                pdf_export.PrintOptimized = false;

                EmailExport email_exp = new EmailExport();
                FastReport.Utils.Config.EmailSettings.Address = mydbinit.mysociete.emailadresse;
                FastReport.Utils.Config.EmailSettings.Name = mydbinit.mysociete.emailname;
                FastReport.Utils.Config.EmailSettings.Host = mydbinit.mysociete.emailhost;
                FastReport.Utils.Config.EmailSettings.Port = mydbinit.mysociete.emailport;
                FastReport.Utils.Config.EmailSettings.UserName = mydbinit.mysociete.emailusername;
                FastReport.Utils.Config.EmailSettings.Password = mydbinit.mysociete.emailpassword;
                FastReport.Utils.Config.EmailSettings.EnableSSL = true;

                email_exp.Account.Address = mydbinit.mysociete.emailadresse;
                email_exp.Account.Name = mydbinit.mysociete.emailname;
                email_exp.Account.Host = mydbinit.mysociete.emailhost;
                email_exp.Account.Port = mydbinit.mysociete.emailport;
                email_exp.Account.UserName = mydbinit.mysociete.emailusername;
                email_exp.Account.Password = mydbinit.mysociete.emailpassword;
                email_exp.Account.MessageTemplate = "Test";
                email_exp.Account.EnableSSL = true;

                email_exp.Address = Mydestination;
                email_exp.Subject = Myobjet;
                email_exp.MessageBody = Mymessage;
                email_exp.Export = pdf_export;

                // Because && short-circuits, ViewDocumentInfo is read only when ISOPEN is true.
                // The selection is counted here, counted again for the array size and enumerated
                // once more per case, so it must not change during the send.
                if (ISOPEN && ViewDocumentInfo.Where(x => (x.isSelected == true)).Count() > 0)
                {
                    // One slot per selected row, with i moving on as each report is stored; for
                    // example, three selected invoices fill slots 0, 1 and 2.
                    var reports = new Report[ViewDocumentInfo.Where(x => (x.isSelected == true)).Count()];
                    int i = 0;
                    switch (Mytypeid)
                    {
                        case 0:
                            foreach (MyDocumentInfo item in ViewDocumentInfo.Where(x => (x.isSelected == true)))
                            {
                                // Each row is loaded straight from the DbSet by id without change
                                // tracking, whereas showapercu goes through GetdevisInfo.
                                cdevis myenvoidevis = mycontext.cdeviss.AsNoTracking().Where(x => x.cdevisid == item.id).FirstOrDefault();
                                Report m_FReports = mycalcul.PrintMycdevis(myenvoidevis,false, true);
                                m_FReports.BaseName = "Devis " + myenvoidevis.cdevisnumero.ToString();
                                m_FReports.FileName = "Devis " + myenvoidevis.cdevisnumero.ToString();
                                // Prepare renders the pages now, so the email export receives
                                // reports that are already built.
                                m_FReports.Prepare();
                                reports[i] = m_FReports;
                                i++;
                            }
                            break;
                        case 2:
                            foreach (MyDocumentInfo item in ViewDocumentInfo.Where(x => (x.isSelected == true)))
                            {
                                cbl myenvoidbl = mycontext.cbls.AsNoTracking().Where(x => x.cblid == item.id).FirstOrDefault();
                                Report m_FReports = mycalcul.PrintMycbl(myenvoidbl, false,true,false,false);
                                m_FReports.BaseName = "BL " + myenvoidbl.cblnumero.ToString();
                                m_FReports.FileName = "BL " + myenvoidbl.cblnumero.ToString();
                                m_FReports.Prepare();
                                reports[i] = m_FReports;
                                i++;
                            }
                            break;
                        case 3:
                            foreach(MyDocumentInfo item in ViewDocumentInfo.Where(x => (x.isSelected == true)))
                            {
                                cfacture myenvoi = mycontext.cfactures.AsNoTracking().Where(x => x.cfactureid == item.id).FirstOrDefault();
                                Report m_FReports = mycalcul.PrintMycfacture(myenvoi,false,false,true,false);
                                m_FReports.BaseName = "Facture " + myenvoi.cfacturenumero.ToString();
                                m_FReports.FileName = "Facture " + myenvoi.cfacturenumero.ToString();
                                m_FReports.Prepare();
                                reports[i] = m_FReports;
                                i++;
                            }
                            break;
                    }
                    // All prepared reports go into one message, and each is disposed afterwards.
                    email_exp.SendEmail(reports);
                    foreach(var item in reports)
                    {
                        item.Dispose();
                    }
                }
                else
                {
                    // Single-document path: sends the report built by showapercu and then disposes
                    // it, so another send needs ViewLoaded to build the report again.
                    email_exp.SendEmail(CurrentReport);
                    CurrentReport.Dispose();
                }
                isvalide=true;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        [Command]
        public void MyClose(object obj)
        {
          
        }
        private void CustomMethod(string Data)
        {
            try
            {
                if (Data == null)
                    return;
            }
            catch (Exception)
            {
            }
        }
    }
}
