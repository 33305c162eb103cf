/*
 * Lists the current user's tasks in a grid or a scheduler agenda, filtered by a date range, type,
 * status and priority, and mails reminder and status-change notices. The constructor sets the
 * current Monday-to-Sunday week, loads lookups and grid columns, and starts a ten-minute reminder
 * timer. It then runs a single filter pass once its initializing flag is cleared. After that,
 * filter edits and scheduler range changes reach ApplyFiltersAsync through a 200 ms debounce
 * timer, while editor windows, buttons and reminders call it directly; each pass replaces Taches
 * and rebinds the grid. Reads mostly share one lazily created context, while updates and deletes
 * open short-lived contexts of their own.
 */
using Galvalia.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using Colors = System.Windows.Media.Colors;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Model;
using Galvalia.ViewModels;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Scheduling;
using MailKit;
using Microsoft.EntityFrameworkCore;
using MimeKit;
using DXMessageBox = DevExpress.Xpf.Core.DXMessageBox;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour tacheCollectionView.xaml
    /// </summary>
    public partial class tacheCollectionView : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for mycontext; it stays null until the first read of that property.
        /// </summary>
        protected departmentContext _context;
        /// <summary>
        /// Created on first read and then reused, so lookup, filter, layout and mail-body queries
        /// all share one context for the life of the view; btclose_Click disposes it.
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

        public event PropertyChangedEventHandler? PropertyChanged;
        private void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Assigning the same instance is ignored, while a new instance raises a change notice. The
        /// grid's ItemsSource is assigned in code rather than bound, so ApplyFiltersAsync also
        /// reassigns it after each replacement.
        /// </summary>
        public ObservableCollection<tache> Taches
        {
            get => _Taches;
            set
            {
                if (ReferenceEquals(_Taches, value)) return;
                _Taches = value;
                this.RaisePropertyChanged(nameof(Taches));
            }
        }

        protected ObservableCollection<tache> _Taches = new ObservableCollection<tache>();

        /// <summary>
        /// Get-only, so anything bound to them keeps one instance; LoadLookups clears and refills
        /// both with wrappers that carry a brush built from each row's colour string.
        /// </summary>
        public ObservableCollection<typetacheView> Types { get; } = new ObservableCollection<typetacheView>();
        public ObservableCollection<statustacheView> Statuses { get; } = new ObservableCollection<statustacheView>();


        /// <summary>
        /// Backing field for Calendars, filled from the status table by LoadLookups.
        /// </summary>
        protected ObservableCollection<statustache> _Calendars = new ObservableCollection<statustache>();

        /// <summary>
        /// Assigned in InitTray; ShowBalloon writes its balloon title and text and shows it.
        /// </summary>
        private System.Windows.Forms.NotifyIcon _tray;
        private System.Windows.Threading.DispatcherTimer _notifTimer;
        /// <summary>
        /// Status rows loaded in UserControl_Loaded, used by Status_ItemClickAsync to give edited
        /// rows their new statustache object without another query.
        /// </summary>
        private List<statustache> liststatus = new List<statustache>();
        /// <summary>
        /// True while the constructor runs. ApplyFiltersAsync, both Filter_Changed overloads and
        /// the scheduler handler return early while it is set, so setting the default dates queries
        /// nothing until the single pass in the constructor's finally block.
        /// </summary>
        private bool _isInitializing = false;
        /// <summary>
        /// Set for the duration of a filter pass. A call that arrives meanwhile returns at once and
        /// is not queued, so newer filter values are applied only by the next trigger.
        /// </summary>
        private bool _isApplying = false;
        /// <summary>
        /// Restarted by each filter or scheduler change, so a burst of changes less than 200 ms
        /// apart produces one pass when the timer finally ticks.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _filterDebounce;
        private CancellationTokenSource _filterCts;
        /// <summary>
        /// Guards the VisibleIntervalsChanged subscription so the handler is attached once.
        /// </summary>
        private bool _schedulerEventsAttached = false;
        private ObservableCollection<Column> _Columns;

        public tacheCollectionView()
        {
            try
            {
                _isInitializing = true;
                DataContext = this; // ← indispensable pour @= et RaisePropertyChanged
                InitializeComponent();

                // DayOfWeek counts from Sunday=0, so adding 6 modulo 7 makes Monday 0. On a
                // Wednesday (3+6)%7=2 and monday is two days back; on a Sunday (0+6)%7=6, so the
                // range is the week that ends that day.
                var now = DateTime.Today;
                int diff = ((int)now.DayOfWeek + 6) % 7;          // lundi=0, ..., dimanche=6
                var monday = now.AddDays(-diff);
                var sunday = monday.AddDays(6);

                dateDu.EditValue = monday;
                dateAu.EditValue = sunday;
                // Reloads the list whenever tacheView reports a task added or changed.
                tacheView.TacheAjouteeOuModifiee += OnTacheAjouteeOuModifiee;

                scheduler.Views.WeekView.AllDayAppointmentMinHeight = 200;

                // The tick stops the timer before starting the pass, so each burst of changes
                // yields one reload and the timer does not repeat on its own.
                _filterDebounce = new System.Windows.Threading.DispatcherTimer
                {
                    Interval = TimeSpan.FromMilliseconds(200)
                };
                _filterDebounce.Tick += (s, e) =>
                {
                    _filterDebounce.Stop();
                    _ = ApplyFiltersAsync();
                };
                // Binds the initially empty collection; the first real rows arrive in the pass run
                // by the finally block.
                grid.ItemsSource = Taches;
                // Each of these steps catches its own errors, so a failure in one does not prevent
                // the next from running.
                LoadLookups();
                LoadTaches();
                InitFilters();
                InitNotifications();
                if (!_schedulerEventsAttached)
                {
                    scheduler.VisibleIntervalsChanged += Scheduler_VisibleIntervalChanged;
                    _schedulerEventsAttached = true;
                }
            }
            catch
            {
            }
            finally
            {
                _isInitializing = false;
                // Runs after the flag is cleared, so the first load happens even when a setup step
                // above threw.
                _ = ApplyFiltersAsync();
            }
        }
        /// <summary>
        /// Copies the scheduler's visible range into the date editors and then schedules a
        /// debounced reload. Navigating the agenda therefore moves the list's date filter too.
        /// </summary>
        private void Scheduler_VisibleIntervalChanged(object sender, EventArgs e)
        {
            try
            {
                var first = scheduler.VisibleIntervals.FirstOrDefault();
                var last = scheduler.VisibleIntervals.LastOrDefault();
                // FirstOrDefault on an empty interval list gives a default range, whose values are
                // then copied as they are.
                dateDu.EditValue = first.Start.Date;
                // A day is subtracted from the end of the last interval. For a week whose interval
                // ends at the Monday midnight after it, Au becomes the Sunday, and
                // ApplyFiltersAsync adds that day back as its exclusive upper bound.
                dateAu.EditValue = last.End.Date.AddDays(-1);
                // The editors are updated even during construction; only the reload is held back.
                if (_isInitializing) return;
                _filterDebounce.Stop();
                _filterDebounce.Start();
            }
            catch { }
        }

        public ObservableCollection<statustache> Calendars
        {
            get => _Calendars;
            set
            {
                if (ReferenceEquals(_Calendars, value)) return;
                _Calendars = value;
                this.RaisePropertyChanged(nameof(Calendars));
            }
        }

        /// <summary>
        /// Reloads at once, without going through the debounce timer.
        /// </summary>
        private void OnTacheAjouteeOuModifiee()
        {
            _ = ApplyFiltersAsync();
        }

        /// <summary>
        /// Builds a visible tray icon with the system information icon and an empty balloon-click
        /// handler.
        /// </summary>
        private void InitTray()
        {
            _tray = new System.Windows.Forms.NotifyIcon
            {
                Visible = true,
                Text = "Alertes tâches",
                Icon = System.Drawing.SystemIcons.Information // utilise ton icône si besoin
            };
            _tray.BalloonTipClicked += (s, e) =>
            {
            };
        }

        /// <summary>
        /// BrushConverter accepts colour names and hex strings; any value it rejects makes the
        /// exception path return gray, so a lookup row with a bad colour still gets a brush.
        /// </summary>
        private static SolidColorBrush HexToBrush(string hex)
        {
            try
            { return (SolidColorBrush)new BrushConverter().ConvertFrom(hex); }
            catch { return Brushes.Gray; }
        }
        /// <summary>
        /// Fills Calendars, the Types and Statuses wrappers and the two filter combo boxes.
        /// Everything after the first failure is skipped silently.
        /// </summary>
        private void LoadLookups()
        {
            try
            {
                // Statuses
                Calendars = new ObservableCollection<statustache>(mycontext.statustaches);

                // Types
                var tt = mycontext.typetaches.AsNoTracking().OrderBy(x => x.ordre).ToList();

                
                Types.Clear();
                foreach (var it in tt)
                {
                    Types.Add(new typetacheView
                    {
                        typetacheid = it.typetacheid,
                        libelle = it.libelle,
                        groupe = it.groupe,
                        couleur = HexToBrush(it.couleur)
                    });
                }
                // The combo box gets the raw entities, not the typetacheView wrappers.
                // ApplyFiltersAsync reads its EditValue with 'as int?', so anything other than a
                // boxed int, including null, means no type filter.
                cbType.ItemsSource = tt;
                // Statuts
                var sts = mycontext.statustaches.AsNoTracking()
                                    .OrderBy(x => x.ordre)
                                    .ToList();
                Statuses.Clear();
                foreach (var st in sts)
                {
                    Statuses.Add(new statustacheView
                    {
                        statustacheid = st.statustacheid,
                        libelle = st.libelle,
                        brush = HexToBrush(st.couleur)
                    });
                }
                // Same rule as the type box: only a boxed int EditValue becomes a status filter.
                cbStatus.ItemsSource = sts;
            }
            catch { }
        }
        /// <summary>
        /// Only builds the grid columns; rows are loaded by ApplyFiltersAsync.
        /// </summary>
        private void LoadTaches()
        {
            try
            {
                initcolumns();
            }
            catch { }
        }
        /// <summary>
        /// Has no body; the filter editors are read directly in ApplyFiltersAsync.
        /// </summary>
        private void InitFilters()
        {
        }
        /// <summary>
        /// Builds one query from the date, owner, type, status and priority filters, materializes
        /// it through tache.GetInfo, and swaps the result into the grid. Re-entry is refused rather
        /// than queued, and any failure leaves the previous rows on screen.
        /// </summary>
        private async Task ApplyFiltersAsync()
        {
            if (_isInitializing || _isApplying) return;                 // protection anti-réentrance
            // Cancels and replaces the previous token source before each pass.
            _filterCts?.Cancel();
            _filterCts = new CancellationTokenSource();
            _ = _filterCts.Token;

            try
            {

                _isApplying = true;

                // 'as DateTime?' turns an empty editor into null, which skips that bound.
                var du = dateDu.EditValue as DateTime?;
                var au = dateAu.EditValue as DateTime?;
                var typeId = cbType.EditValue as int?;
                var statusId = cbStatus.EditValue as int?;
                // The priority tag may be a string such as "2", parsed to 2, or a boxed int. Any
                // other tag, or no selection, leaves prio null and no priority filter.
                int? prio = null;

                // SelectedItem n'est pas un "change de loaded"
                if (cbPriorite.SelectedItem is ComboBoxEditItem item &&
                    item.Tag is string tag && int.TryParse(tag, out int p))
                    prio = p;

                // Idéalement récupérer tag sous forme int. Sinon:
                if (cbPriorite.SelectedItem is ComboBoxEditItem item2 &&
                    item2.Tag is int pval)
                    prio = pval;

                // A no-tracking base query with statustache included, so rows carry their status
                // object for display.
                IQueryable<tache> q = mycontext.taches
                    .AsNoTracking()
                    .Include(x => x.statustache);

                // Dates
                if (du.HasValue) q = q.Where(x => x.datedebut >= du.Value);
                // The owner filter applies to users with an employee id whose userdroitid is
                // other than 1.
                if ((mydbinit.CurrentUser.employeeid != null) && (mydbinit.CurrentUser.userdroitid != 1))
                {
                    // The cast is valid because the condition above has just checked that
                    // employeeid is not null.
                    var ownerid = (int)mydbinit.CurrentUser.employeeid;
                    q = q.Where(x => x.employeeid == ownerid);
                }
                // The upper bound is the midnight after the "Au" day, so tasks starting during
                // that day are included; the range filters on start date only, never on datefin.
                if (au.HasValue)
                {
                    var auFin = au.Value.Date.AddDays(1);
                    q = q.Where(x => x.datedebut < auFin);
                }

                // Type / Statut / Priorité
                if (typeId.HasValue) q = q.Where(x => x.typetacheid == typeId.Value);
                if (statusId.HasValue) q = q.Where(x => x.statustacheid == statusId.Value);
                if (prio.HasValue) q = q.Where(x => x.priorite == prio.Value);

                // GetInfo is applied to the fully filtered query; rows are then sorted newest
                // start first and materialized in one round trip.
                var list = tache.GetInfo(q).OrderByDescending(x => x.datedebut).ToList();

                // A new collection, not a refill of the old one, goes through the Taches setter
                // and raises its change notice.
                Taches = new ObservableCollection<tache>(list);

                // Needed because ItemsSource holds the previous collection instance.
                grid.ItemsSource = Taches;
                grid.RefreshData();
                // Redraws the agenda after the reload.
                scheduler.RefreshData();
            }
            catch (OperationCanceledException) { }
            catch { }
            finally
            {
                // Cleared in finally so a failed pass does not block every later call.
                _isApplying = false;
            }
        }
        /// <summary>
        /// Handler for routed events from the filter editors. Each call restarts the 200 ms
        /// countdown.
        /// </summary>
        private void Filter_Changed(object sender, RoutedEventArgs e)
        {
            if (_isInitializing) return;
            _filterDebounce.Stop();
            _filterDebounce.Start();
        }
        /// <summary>
        /// Returns the focused row as a tache, or null when there is no view or no focused row (a
        /// negative handle).
        /// </summary>
        private tache Selected()
        {
            var h = grid.View?.FocusedRowHandle ?? -1;
            if (h < 0) return null;
            return grid.GetRow(h) as tache;
        }
        /// <summary>
        /// Replaces the scheduler's own appointment dialog with tacheView. It opens an existing
        /// task when the id matches, or a new task prefilled with the clicked slot. The native
        /// window is cancelled on every path.
        /// </summary>
        private void scheduler_AppointmentWindowShowing(object sender, DevExpress.Xpf.Scheduling.AppointmentWindowShowingEventArgs e)
        {
            try
            {
                var ss = e.Appointment;
                if(ss!=null)
                {
                    // Convert.ToInt32 of a null string gives 0, so an appointment without an id
                    // follows the new-task branch. A non-numeric id throws, and the catch still
                    // ends at the cancel below.
                    var id = Convert.ToInt32( ss.Id?.ToString());
                    if(id > 0)
                    {
                        // Matched on tachenumero and read through mydbinit.mycontext, not this
                        // view's context. When nothing matches, the dialog is cancelled and no
                        // window opens.
                        var onetache = mydbinit.mycontext.taches.AsNoTracking().FirstOrDefault(x=>x.tachenumero==id);
                        if (onetache == null)
                        {
                            e.Cancel = true;    // <<< pas de fenêtre native
                            return;
                        }
                        var newtache = new tacheView(onetache);
                        newtache.Closed += Uu_Closed;
                        mydbinit.Showwindow(newtache);
                    }
                    else
                    {
                        // The new task takes the slot's start and end and starts as not complete;
                        // nothing is saved here.
                        tache tache = new tache() 
                        {
                            datedebut = ss.Start,
                            datefin = ss.End,
                            complete = false
                        };
                        var newtache = new tacheView(tache);
                        newtache.Closed += Uu_Closed;
                        mydbinit.Showwindow(newtache);
                    }
                    scheduler.RefreshData();
                }

            }
            catch { }
            // Runs after the try/catch as well, so the native dialog is suppressed even when
            // opening tacheView failed.
            e.Cancel = true;    // <<< pas de fenêtre native
        }
        /// <summary>
        /// Reloads when the window it is attached to closes.
        /// </summary>
        private void Cblcard_Closed(object sender, EventArgs e)
        {
            try
            {
                _ = ApplyFiltersAsync();
            }
            catch { }
        }
        private void scheduler_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
           
        }

        private void scheduler_AppointmentAdded(object sender, AppointmentAddedEventArgs e)
        {
           
        }

        private void scheduler_CustomAllowAppointmentCreate(object sender, AppointmentItemOperationEventArgs e)
        {
            
        }

        /// <summary>
        /// Checks reminders once at start-up and then on every ten-minute tick; the timer runs on
        /// the UI dispatcher, so the checks run on the UI thread.
        /// </summary>
        private void InitNotifications()
        {
            try
            {
                _notifTimer = new System.Windows.Threading.DispatcherTimer
                {
                    Interval = TimeSpan.FromMinutes(10) // inutile de faire à la seconde
                };
                _notifTimer.Tick += (s, e) =>
                {
                    CheckNotifications();
                };
                _notifTimer.Start();
                CheckNotifications(); // premier passage
            }
            catch { }
        }
        /// <summary>
        /// Mails one reminder and then stamps the task as notified in a fresh context. Any failure
        /// before the save, including in the send, skips the stamp, so the task stays eligible and
        /// is retried on the next pass.
        /// </summary>
        private async Task EnvoyerRappelEtSaveAsync(tache t)
        {
            try
            {

                // Recipients are the employee's address, the admin address, or both joined by ";".
                // For employee address E and admin address A, mydest is "E;A"; with only A it is
                // "A".
                var mydest=""; 
                if(!string.IsNullOrEmpty(t.employee.email))
                {
                    mydest = t.employee.email;

                }
                if(!string.IsNullOrEmpty(mydbinit.mailadminto))
                {
                    if(string.IsNullOrEmpty(mydest))
                    {
                        mydest = mydbinit.mailadminto;
                    }
                    else
                    {
                        mydest = mydest + ";" + mydbinit.mailadminto;
                    }
                }
                // Server, port, credentials and sender all come from mydbinit.mysociete; the body
                // is built by GenererBodyTache.
                await EmailService.SendEmailAsync(mydbinit.mysociete.emailadresse,
                                                   mydest,
                                                   "Rappel de tâche",
                                                   GenererBodyTache(t), mydbinit.mysociete.emailhost, mydbinit.mysociete.emailport, mydbinit.mysociete.emailusername,
                                                   mydbinit.mysociete.emailpassword
                                                   );

                // A separate tracked context loads the row by tacheid, so the no-tracking copy
                // used for the mail is not what gets saved.
                using (var ctx = new departmentContext())
                {
                    var db = ctx.taches.FirstOrDefault(x => x.tacheid == t.tacheid);
                    if (db != null)
                    {
                        // lastnotification now lies after daterappel, so CheckNotifications'
                        // condition excludes the task until daterappel is moved later than this
                        // moment.
                        db.lastnotification = DateTime.Now;
                        db.notificationvu   = false;
                        ctx.Entry(db).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        ctx.SaveChanges();
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Finds incomplete tasks whose reminder time has passed, mails them through
        /// EnvoyerRappelEtSaveAsync, and reloads the list when any were found. It is async void, so
        /// callers do not wait for the mails.
        /// </summary>
        private async void CheckNotifications()
        {
            try
            {
                // Taken once, so every row in this pass compares against the same instant.
                var now = DateTime.Now;
                // A task qualifies only if it has not been notified since its reminder date, so
                // each reminder is mailed once.
                var list = tache.GetInfo(mycontext.taches.AsNoTracking()
                                                 .Where(t => !t.complete &&
                                                             t.daterappel != null &&
                                                             t.daterappel <= now &&                                         // échéance passée ou maintenant
                                                             (t.lastnotification == null || t.lastnotification < t.daterappel)   // pas déjà notifiée récemment
                                                 ).OrderBy(x => x.daterappel).Take(5)).ToList();
                // At most five tasks, earliest daterappel first, are handled per pass; any others
                // wait for the next tick. Mails are sent one after another, not in parallel.
                foreach (var t in list)
                {
                    await EnvoyerRappelEtSaveAsync(t);
                    // Set on the in-memory copy only; the stored row keeps the false written by
                    // EnvoyerRappelEtSaveAsync.
                    t.notificationvu = true;
                }

                // Reloads only when something was mailed this pass.
                if (list.Count > 0)
                    _ = ApplyFiltersAsync();
            }
            catch { }
        }
        /// <summary>
        /// Fills the tray balloon from a task and shows it for 5000 ms. The reminder and location
        /// lines appear only when those values are set, and dates use the "g" short date-time
        /// pattern of the current culture.
        /// </summary>
        private void ShowBalloon(tache t)
        {
            try
            {
                _tray.BalloonTipTitle = $"Rappel: {t.libelle}";
                var dd = t.datedebut.ToString("g");
                _tray.BalloonTipText =
                    (t.daterappel.HasValue ? $"Échéance: {t.daterappel.Value:g}\n" : "") +
                    (t.location != null ? $"Lieu: {t.location}\n" : "") +
                    $"Début: {dd}";
                _tray.ShowBalloonTip(5000);
            }
            catch { }
        }

        /// <summary>
        /// Index 0 shows the grid; any other index shows the agenda and refreshes the scheduler.
        /// </summary>
        private void cbmode_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if(cbmode.SelectedIndex==0)
                {
                    grid.Visibility = Visibility.Visible;
                    gragenda.Visibility = Visibility.Collapsed;
                }
                else
                {
                    grid.Visibility = Visibility.Collapsed;
                    gragenda.Visibility = Visibility.Visible;
                    scheduler.RefreshData();
                }
            }
            catch { }
        }

        /// <summary>
        /// Passing null opens tacheView for a new task; closing it reloads the list through
        /// Uu_Closed.
        /// </summary>
        private void BtnNew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var newtache = new tacheView(null);
                newtache.Closed += Uu_Closed;
                mydbinit.Showwindow(newtache);
            }
            catch { }
        }

        /// <summary>
        /// Edits grid.CurrentItem and does nothing when no row is current.
        /// </summary>
        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var t = grid.CurrentItem as tache;
                if (t != null)
                {
                    var win = new tacheView(t);
                    win.Closed += Uu_Closed;
                    mydbinit.Showwindow(win);
                }
            }
            catch { }
        }


        /// <summary>
        /// Deletes the current row after a Yes/No prompt. The row is reloaded by id in its own
        /// context, and deletion is refused when the stored status id is above 5.
        /// </summary>
        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A direct cast, so a current item that is not a tache throws and ends in the
                // catch.
                var MyCurrentItem = (tache)grid.CurrentItem;
                if (MyCurrentItem == null) return;
                if (DXMessageBox.Show(ViewResources.Confirmation_Delete_row, "Confirmation", MessageBoxButton.YesNo) == MessageBoxResult.No) return;

                // The stored row is reloaded by tacheid, so the status check uses the database
                // value rather than the grid copy.
                using (var mycontext = new departmentContext())
                {
                    var mynewCurrentItem = mycontext.taches.FirstOrDefault(x => x.tacheid == MyCurrentItem.tacheid);
                    if (mynewCurrentItem != null)
                    {
                        // For example, a stored statustacheid of 6 shows the refusal message and
                        // removes nothing, while 5 or less proceeds to the delete.
                        if (mynewCurrentItem.statustacheid > 5)
                        {
                            DXMessageBox.Show("Suppression impossible ");
                            return;
                        }
                        mycontext.taches.Remove(mynewCurrentItem);
                        mycontext.SaveChanges();
                    }
                }
                // Reloads so the deleted row disappears from the grid.
                _ = ApplyFiltersAsync();
            }
            catch { }
        }

        /// <summary>
        /// Builds the grid columns once from the saved master views for this class. If no view
        /// exists and the class row is missing, it creates the class and a public Standard view
        /// first.
        /// </summary>
        private void initcolumns()
        {
            try
            {
                // ➜ Si les colonnes existent déjà, on n'a rien à faire
                if (grid.Columns != null && grid.Columns.Any())
                {
                    return;
                }
                // Reads through the shared view context.
                var masterviews = mydbinit.GetListMasterview("tacheCollectionView", mycontext);
                int myviewid = 0;
                if (masterviews.Any() == false)
                {
                    var myclasse = mycontext.masterviewclasses.AsNoTracking().FirstOrDefault(x => x.libelle == "tacheCollectionView");
                    if (myclasse == null)
                    {
                        try
                        {
                            using (departmentContext vcontext = new departmentContext())
                            {
                                // The class row and its Standard view are saved together in a
                                // separate context; if that save fails, the list re-read below
                                // stays empty.
                                vcontext.masterviewclasses.Add(new masterviewclasse() { libelle = "tacheCollectionView", tablename = "tache", titre = "TAches", isvisible = true });
                                vcontext.masterviews.Add(new masterview() { classename = "tacheCollectionView", libelle = "Standard", standard = true, ispublic = true });
                                vcontext.SaveChanges();
                            }
                        }
                        catch { }
                       
                        // Re-read after the insert so the new view's id can be taken.
                        masterviews = mydbinit.GetListMasterview("tacheCollectionView", mycontext);
                        if (masterviews != null)
                        {
                            if (masterviews.Any())
                            {
                                myviewid = masterviews.FirstOrDefault().masterviewid;
                            }
                        }
                    }
                }
                else
                {
                    myviewid = masterviews.FirstOrDefault().masterviewid;
                }
                // When views were missing but the class row already existed, myviewid stays 0 and
                // that value is passed on.
                Affectcolumns(myviewid, "tacheCollectionView");
            }
            catch { }
        }

        /// <summary>
        /// The setter always raises a change notice, even for the same instance.
        /// </summary>
        public ObservableCollection<Column> Columns
        {
            get => _Columns;
            set { _Columns = value; RaisePropertyChanged(nameof(Columns)); }
        }

        /// <summary>
        /// Applies a saved view to the grid: search panel, filter row, summaries, resizing, one
        /// column per visible detail row in ordree order, totals, sort order and a fixed first
        /// column. Every step after the first failure is skipped.
        /// </summary>
        public void Affectcolumns(int viewid, string classename)
        {
            try
            {
                var MyMasterviewget = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (MyMasterviewget != null)
                {
                    // Ligne de filtre/recherche
                    grid.View.ShowSearchPanelMode = MyMasterviewget.allowfiltermulticolumn
                                                    ? DevExpress.Xpf.Grid.ShowSearchPanelMode.Always
                                                    : DevExpress.Xpf.Grid.ShowSearchPanelMode.Never;

                    // filtermulticolumnposition maps 0 to Center, 1 to Stretch, 2 to Right and any
                    // other value to Left.
                    grid.View.SearchPanelHorizontalAlignment = (MyMasterviewget.filtermulticolumnposition == 0)
    ? HorizontalAlignment.Center
    : MyMasterviewget.filtermulticolumnposition == 1
        ? HorizontalAlignment.Stretch
        : MyMasterviewget.filtermulticolumnposition == 2
            ? HorizontalAlignment.Right
            : HorizontalAlignment.Left;


                    // Filtre colonne
                    (grid.View as TableView).ShowAutoFilterRow = !MyMasterviewget.hidefilterrow;


                    // Ligne de totaux
                    (grid.View as TableView).ShowTotalSummary = MyMasterviewget.showsummary;

                    // Redimension colonnes
                    (grid.View as TableView).AllowResizing = MyMasterviewget.allowresizecolumn;


                    // Colonnes visibles triées
                    var cols = mycontext.masterviewdets.AsNoTracking()
                                                       .Where(x => x.masterviewid == viewid && x.visible == true)
                                                       .OrderBy(x => x.ordree)
                                                       .ToList();
                    // The Columns property is replaced with an empty collection; the loop adds its
                    // columns straight to grid.Columns.
                    Columns = new ObservableCollection<Column>();

                    foreach (var _CurrentItem in cols)
                    {
                        // A width of 0 or less becomes 100 on the no-tracking copy only, so the
                        // stored row is unchanged.
                        if (_CurrentItem.minlargeur <= 0) _CurrentItem.minlargeur = 100;

                        // coltype is compared with .NET type names as strings; any other value,
                        // including null, uses the text column in the last branch.
                        if (_CurrentItem.coltype == "System.Int64")
                        {
                            // MaxWidth is the larger of the two widths: min 100 and max 0 give
                            // 100, min 80 and max 200 give 200. Every column gets the same
                            // 100-star width, so columns share space equally within those limits.
                            grid.Columns.Add(new GridColumn
                            {
                                FieldName = _CurrentItem.libelle,
                                Header = _CurrentItem.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = _CurrentItem.minlargeur,
                                MaxWidth = _CurrentItem.maxlargeur > _CurrentItem.minlargeur ? _CurrentItem.maxlargeur : _CurrentItem.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),     // ✨ largeur proportionnelle
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,  
                                EditSettings = new DevExpress.Xpf.Editors.Settings.TextEditSettings
                                {
                                    HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Left
                                }
                            });
                        }
                        else if (_CurrentItem.coltype == "System.Decimal")
                        {
                            // Decimal columns filter on the value rather than its text and fall
                            // back to a three-decimal format when displayformat is empty.
                            grid.Columns.Add(new GridColumn
                            {
                                FieldName = _CurrentItem.libelle,
                                Header = _CurrentItem.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.Value,
                                MinWidth = _CurrentItem.minlargeur,
                                MaxWidth = _CurrentItem.maxlargeur > _CurrentItem.minlargeur ? _CurrentItem.maxlargeur : _CurrentItem.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),     // ✨ largeur proportionnelle
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,  
                                EditSettings = new DevExpress.Xpf.Editors.Settings.SpinEditSettings
                                {
                                    DisplayFormat = !string.IsNullOrEmpty(_CurrentItem.displayformat) ? _CurrentItem.displayformat : "{0:### ### ##0.000}"
                                }
                            });
                        }
                        else if (_CurrentItem.coltype == "System.Boolean")
                        {
                            // Two-state check boxes that show a null value as unchecked.
                            grid.Columns.Add(new GridColumn
                            {
                                FieldName = _CurrentItem.libelle,
                                Header = _CurrentItem.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.Equals,
                                MinWidth = _CurrentItem.minlargeur,
                                MaxWidth = _CurrentItem.maxlargeur > _CurrentItem.minlargeur ? _CurrentItem.maxlargeur : _CurrentItem.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),     // ✨ largeur proportionnelle
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,  
                                EditSettings = new DevExpress.Xpf.Editors.Settings.CheckEditSettings
                                {
                                    IsThreeState = false,
                                    NullValue = false
                                }
                            });
                        }
                        else if (_CurrentItem.coltype == "System.DateTime")
                        {
                            // Date columns fall back to the day/month/year pattern when
                            // displayformat is empty.
                            grid.Columns.Add(new GridColumn
                            {
                                FieldName = _CurrentItem.libelle,
                                Header = _CurrentItem.caption,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = _CurrentItem.minlargeur,
                                MaxWidth = _CurrentItem.maxlargeur > _CurrentItem.minlargeur ? _CurrentItem.maxlargeur : _CurrentItem.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),     // ✨ largeur proportionnelle
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,  
                                EditSettings = new DevExpress.Xpf.Editors.Settings.DateEditSettings
                                {
                                    DisplayFormat = !string.IsNullOrEmpty(_CurrentItem.displayformat) ? _CurrentItem.displayformat : "dd/MM/yyyy"
                                }
                            });
                        }
                        else
                        {
                            // All other types filter by prefix (BeginsWith) and cap the editor at
                            // the same maximum width as the column.
                            grid.Columns.Add(new GridColumn
                            {
                                FieldName = _CurrentItem.libelle,
                                Header = _CurrentItem.caption,
                                AutoFilterCriteria = DevExpress.Data.Filtering.Helpers.ClauseType.BeginsWith,
                                ColumnFilterMode = DevExpress.Xpf.Grid.ColumnFilterMode.DisplayText,
                                MinWidth = _CurrentItem.minlargeur,
                                MaxWidth = _CurrentItem.maxlargeur > _CurrentItem.minlargeur ? _CurrentItem.maxlargeur : _CurrentItem.minlargeur,
                                Width = new DevExpress.Xpf.Grid.GridColumnWidth(100, DevExpress.Xpf.Grid.GridColumnUnitType.Star),     // ✨ largeur proportionnelle
                                ShowCriteriaInAutoFilterRow = true,
                                AllowConditionalFormattingMenu = true,  
                                EditSettings = new DevExpress.Xpf.Editors.Settings.TextEditSettings
                                {
                                    MaxWidth =  _CurrentItem.maxlargeur > _CurrentItem.minlargeur ? _CurrentItem.maxlargeur : _CurrentItem.minlargeur,
                                    HorizontalContentAlignment = DevExpress.Xpf.Editors.Settings.EditSettingsHorizontalAlignment.Left
                                }
                            });
                        }
                    }

                    // --- Totaux finaux ---
                    if (MyMasterviewget.showsummary)
                    {
                        // 1) Total COUNT sur la 1re colonne "non total"
                        var nonTotal = cols.FirstOrDefault(x => x.istotal == false);
                        // The count goes on the first column in ordree order whose istotal is
                        // false; with none, no count is added.
                        if (nonTotal != null)
                        {
                            grid.TotalSummary.Add(new GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = nonTotal.libelle,
                                DisplayFormat = "{0}"
                            });
                        }

                        // 2) Totaux SUM pour les colonnes marquées IsTotal=true
                        foreach (var t in cols.Where(x => x.istotal == true))
                        {
                            // One sum per column flagged istotal, formatted like the decimal
                            // columns when displayformat is empty.
                            grid.TotalSummary.Add(new GridSummaryItem
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                FieldName = t.libelle,
                                DisplayFormat = !string.IsNullOrEmpty(t.displayformat) ? t.displayformat : "{0:### ### ##0.000}"
                            });
                        }
                    }
                    // Tri si autorisé
                    if (MyMasterviewget.allowSorting)
                    {
                        // Existing sorting is cleared and replaced only when sorting is allowed
                        // and the view has sort rows.
                        var trie = MyMasterviewget.masterviewtrie;
                        if (trie != null)
                        {
                            grid.ClearSorting();
                            foreach (var t in trie.OrderBy(x => x.ordree))
                            {
                                // ✅ tritype est une string: "Ascending" / "Descending"
                                var dir = (t.tritype == "Ascending") ? System.ComponentModel.ListSortDirection.Ascending
                                                                     : System.ComponentModel.ListSortDirection.Descending;
                                grid.SortInfo.Add(new GridSortInfo(t.libelle, dir));
                            }
                        }
                    }
                    // Fixer sur la 1re colonne
                    if (grid.Columns.Count > 0)
                    {
                        // Pins the first column to the left edge, so it stays visible when
                        // scrolling horizontally.
                        grid.Columns[0].Fixed = FixedStyle.Left;
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Marks the current task complete in the database and on the grid copy, then reloads.
        /// </summary>
        private void BtnComplete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var MyCurrentItem = (tache)grid.CurrentItem;
                if (MyCurrentItem == null) return;
                using (var mycontext = new departmentContext())
                {
                    var mynewCurrentItem = mycontext.taches.FirstOrDefault(x => x.tacheid == MyCurrentItem.tacheid);
                    if (mynewCurrentItem != null)
                    {
                        // Updates the grid copy as well, so the row shows as complete even before
                        // the reload finishes.
                        MyCurrentItem.complete = true;
                        mynewCurrentItem.complete = true;
                        // The entity was already loaded, and therefore tracked, by this context;
                        // marking it Modified makes SaveChanges write all its columns.
                        mycontext.taches.Attach(mynewCurrentItem);
                        mycontext.Entry(mynewCurrentItem).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        mycontext.SaveChanges();
                    }
                }
                _ = ApplyFiltersAsync();
            }
            catch { }
        }

        /// <summary>
        /// Opens the editor for the current row, like BtnEdit_Click.
        /// </summary>
        private void Grid_RowDoubleClick(object sender, DevExpress.Xpf.Grid.RowDoubleClickEventArgs e)
        {
            try
            {
                var t = grid.CurrentItem as tache;
                if (t != null)
                {
                    var win = new tacheView(t);
                    win.Closed += Uu_Closed;
                    mydbinit.Showwindow(win);
                }
            }
            catch { }
        }

        /// <summary>
        /// Shared Closed handler for every tacheView this control opens, so any edit is reflected
        /// after its window closes.
        /// </summary>
        private void Uu_Closed(object sender, EventArgs e)
        {
            try
            {
                _ = ApplyFiltersAsync();
            }
            catch { }
        }
        private void brefrech_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _ = ApplyFiltersAsync();
            }
            catch { }
        }

        /// <summary>
        /// Opens the master-view editor for this class in a new tab, with this control as its
        /// parent view model. initcolumns returns early once columns exist, so a changed layout is
        /// not applied to this grid while it already has columns.
        /// </summary>
        private void btconfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string title = "EditMastertacheCollectionView";
                var viewmodel = detailMasterViewModel.Create(null, "tacheCollectionView", title);
                viewmodel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new EditMasterView(null) { DataContext = viewmodel }, "MasterViewtacheCollectionView", title, null));
            }
            catch { }
        }

        /// <summary>
        /// Passes the visible columns' field names and headers to the export form, along with the
        /// grid itself as the data source.
        /// </summary>
        private void btexport_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                exportinfo form2 = new exportinfo("taches");
                var grid2 = grid;
                // Falls back to an empty list when the view is not a TableView, so the form then
                // opens with no columns.
                var visibleCols = (grid.View as TableView)?.VisibleColumns
                         ?? new List<GridColumn>();   // vide si null

                var myGCol = new List<exportdata>();
                foreach (var _CurrentItem in visibleCols)
                {
                    exportdata item = new exportdata
                    {
                        colonne = _CurrentItem.FieldName,
                        libelle = _CurrentItem.Header?.ToString()
                    };
                    myGCol.Add(item);
                }
                form2.gridControl2.ItemsSource = myGCol;
                form2.gridcontrolfinal = grid2;
                form2.Show();
            }
            catch (Exception w)
            {
                DXMessageBox.Show(w.Message);
            }
        }

        /// <summary>
        /// Removes this control's tab from the menu and then disposes the shared context.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("tacheCollectionView");
                mycontext.Dispose();
            }
            catch { }
        }
        /// <summary>
        /// Opens the editor for a given task and ignores null.
        /// </summary>
        private void Editrow(tache tacheselectionnee)
        {
            try
            {
                if (tacheselectionnee != null)
                {
                    var newtache = new tacheView(tacheselectionnee);
                    newtache.Closed += Uu_Closed;
                    mydbinit.Showwindow(newtache);
                }
            }
            catch { }
        }

        /// <summary>
        /// Edits the current item through Editrow.
        /// </summary>
        private void gridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                var tacheselectionnee = grid.CurrentItem as tache;
                Editrow(tacheselectionnee);
            }
            catch { }
        }
        /// <summary>
        /// Same conversion as HexToBrush, but an unreadable colour gives null instead of gray.
        /// </summary>
        private System.Windows.Media.SolidColorBrush getcolor(string libcolor)
        {
            try
            {
                return (SolidColorBrush)new BrushConverter().ConvertFrom(libcolor);
            }
            catch { }
            return null;
        }
        /// <summary>
        /// Starts in list mode and builds one status menu button per status, in ordre order, each
        /// coloured like its status.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Sets the mode without relying on cbmode's change handler to switch the panels;
                // the two lines below do that directly.
                cbmode.SelectedIndex = 0;
                grid.Visibility = Visibility.Visible;
                gragenda.Visibility = Visibility.Collapsed;

                // The status list is kept in liststatus so the status menu can assign the
                // matching statustache object to rows without another query.
                liststatus = mydbinit.mycontext.statustaches.AsNoTracking()
                      .OrderBy(x => x.ordre).ToList();
                foreach (var item in liststatus)
                {
                    // Tag holds the status id that Status_ItemClickAsync parses back; getcolor
                    // returns null for an unreadable colour, leaving the default background.
                    BarButtonItem uu = new BarButtonItem { Content = item.libelle, Tag = item.statustacheid,Background=getcolor(item.couleur) };
                    uu.ItemClick += Status_ItemClickAsync;
                    brStatus.Items.Add(uu);
                }
            }
            catch { }
        }
        /// <summary>
        /// Applies the clicked status to the selected rows, or the current row, in one transaction,
        /// updates the grid copies, then mails a status notice per task. A failed update is shown,
        /// rolled back and rethrown into the outer catch, which skips the grid update and mails.
        /// </summary>
        private async void Status_ItemClickAsync(object? sender, ItemClickEventArgs e)
        {
            try
            {
                var item = e.Item?.Tag;
                if (item == null) return;

                // The tag is the status id set in UserControl_Loaded; its string form is parsed
                // back to an int.
                var currentstatusid = int.Parse(e.Item.Tag.ToString());

                // 1 - Déterminer les tâches sélectionnées (IDs)
                var listid = new List<long>();
                // More than one selected row uses every selected row; otherwise only the current
                // row is used.
                if (grid.SelectedItems != null && grid.SelectedItems.Count > 1)  // multi-sélection
                {
                    listid = grid.SelectedItems.Cast<tache>()
                                               .ToList()
                                               .Select(x => x.tacheid)
                                               .ToList();
                }
                else if (grid.CurrentItem != null)               // single sélection
                {
                    listid.Add((grid.CurrentItem as tache).tacheid);
                }
                try
                {
                    // 2 - MAJ DB
                    using (var ctx = new departmentContext())
                    {
                        try
                        {
                            // Every update in the loop commits together or not at all.
                            ctx.Database.BeginTransaction();

                            foreach (var taskId in listid)
                            {
                                // ExecuteSqlRaw sends {0} and {1} as database parameters rather
                                // than pasting the values into the SQL text.
                                ctx.Database.ExecuteSqlRaw("update taches set statustacheid={0} where tacheid={1}", currentstatusid, taskId);
                            }

                            ctx.Database.CommitTransaction();
                        }
                        catch (Exception ex)
                        {
                            // Shows the error after rolling back, then rethrows, which skips the
                            // grid update and the mails.
                            ctx.Database.RollbackTransaction();
                            DXMessageBox.Show(ex.Message);
                            throw;
                        }
                    }


                    // 3 -. Mise à jour UI locale des objets
                    if (grid.SelectedItems != null && grid.SelectedItems.Count > 0)    // multi
                    {
                        // The status object comes from liststatus, so the rows show the new label
                        // without a query; an id not found there leaves statustache null.
                        var newStatus = liststatus.FirstOrDefault(x => x.statustacheid == currentstatusid);
                        foreach (tache selectedItem in grid.SelectedItems)
                        {
                            selectedItem.statustacheid = currentstatusid;
                            selectedItem.statustache = newStatus;
                        }
                    }
                    else if (grid.CurrentItem != null)                                  // single
                    {
                        var newStatus = liststatus.FirstOrDefault(x => x.statustacheid == currentstatusid);
                        (grid.CurrentItem as tache).statustacheid = currentstatusid;
                        (grid.CurrentItem as tache).statustache = newStatus;
                    }
                    // Redraws the rows with the updated values.
                    grid.RefreshData();
                    // 4 - Notification mail
                    foreach (var taskId in listid)
                    {

                        // The mail body is read through this view's context so employee and
                        // lookups come from GetInfo.
                        var tacheinfo = tache.GetInfo(mycontext.taches).FirstOrDefault(x => x.tacheid == taskId);
                        // Tasks that can no longer be found send no mail.
                        if (tacheinfo == null) continue;
                        // Recipients are built as in EnvoyerRappelEtSaveAsync: the employee
                        // address, the admin address, or both joined by ";".
                        string maildest = "";
                        if (!string.IsNullOrEmpty(tacheinfo.employee.email))
                        {
                            maildest = tacheinfo.employee.email;
                        }
                        if (!string.IsNullOrEmpty(mydbinit.mailadminto))
                        {
                            if(string.IsNullOrEmpty(maildest))
                            {
                                maildest = mydbinit.mailadminto;
                            }
                            else
                            {
                                maildest = maildest + ";" + mydbinit.mailadminto;
                            }
                        }

                        // Sent one task at a time; a failure ends the loop in the outer catch, so
                        // the remaining tasks get no mail.
                        await EmailService.SendEmailAsync(mydbinit.mysociete.emailadresse, maildest, "Statut de la tâche modifié", GenererBodyTache(tacheinfo), mydbinit.mysociete.emailhost, mydbinit.mysociete.emailport, mydbinit.mysociete.emailusername, mydbinit.mysociete.emailpassword);
                    }
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Context-menu actions keyed by the item's Tag. "2" opens the description editor when at
        /// least one row is selected or current, and "3" opens the task editor for the current row;
        /// any other tag does nothing.
        /// </summary>
        private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            try
            {
                var item = e.Item?.Tag;
                if (item == null) return;
                var listid = new List<long>();
                if (grid.SelectedItems != null && grid.SelectedItems.Count > 0)  // multi-sélection
                {
                    listid = grid.SelectedItems.Cast<tache>()
                                               .Select(x => x.tacheid)
                                               .ToList();
                }
                else if (grid.CurrentItem != null)               // single sélection
                {
                    listid.Add((grid.CurrentItem as tache).tacheid);
                }
                // The tag is compared as a string, so an int 2 and a string "2" both match.
                switch (item.ToString())
                {
                    case "2":
                        if (listid != null && listid.Count > 0)
                        {
                            EditDescriptionPopup();
                        }
                            break;
                    case "3":
                        var MyCurrentItem = grid.CurrentItem as tache;
                        Editrow(MyCurrentItem);
                        break;
                }
            }
            catch { }
        }
        /// <summary>
        /// Builds a small modal window in code for editing the current task's description; only
        /// clicking the save button writes anything, and closing the window any other way leaves
        /// the task unchanged.
        /// </summary>
        private void EditDescriptionPopup()
        {
            try
            {
                var selectedTache = grid.CurrentItem as tache;
                if (selectedTache == null)
                {
                    DXMessageBox.Show("Sélectionnez une tâche.");
                    return;
                }

                // Création fenêtre simple en XAML-like
                var win = new Window
                {
                    Title = "Modifier la description",
                    Width = 400,
                    Height = 200,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ResizeMode = ResizeMode.NoResize
                };

                var panel = new StackPanel { Margin = new Thickness(20) };
                panel.Children.Add(new TextBlock { Text = "Description :", Margin = new Thickness(0, 0, 0, 10) });
                panel.Children.Add(new TextBox
                {
                    Name = "txtDesc",
                    Text = selectedTache.description ?? "",
                    AcceptsReturn = true,
                    Height = 80
                });

                var btn = new Button
                {
                    Content = "Enregistrer",
                    Margin = new Thickness(0, 10, 0, 0),
                    Width = 100,
                    HorizontalAlignment = HorizontalAlignment.Right,
                    IsDefault = true,
                    IsCancel = false
                };
                panel.Children.Add(btn);

                // panel.Children holds the label at 0, the TextBox at 1 and the button at 2; the
                // lookup below depends on that order, so adding a child before the TextBox changes
                // what index 1 returns.
                win.Content = panel;

                // Récupère le TextBox
                var txtDesc = (panel.Children[1] as TextBox);

                // Action sur le bouton
                btn.Click += (s, e) =>
                {
                    // Saves before closing, so the window stays open only until UpdateDescription
                    // returns.
                    UpdateDescription(selectedTache, txtDesc.Text);
                    win.Close();
                };

                // Blocks until the window closes.
                win.ShowDialog();
            }
            catch { }
        }

        /// <summary>
        /// Writes the description through a fresh context, then copies it to the grid row and
        /// redraws. A task not found in the database is left unchanged both in the database and on
        /// screen.
        /// </summary>
        private void UpdateDescription(tache t, string newDesc)
        {
            try
            {
                using (var ctx = new departmentContext())
                {
                    var dbTache = ctx.taches.FirstOrDefault(x => x.tacheid == t.tacheid);
                    if (dbTache != null)
                    {
                        dbTache.description = newDesc;
                        ctx.Entry(dbTache).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        ctx.SaveChanges();

                        // Mets à jour aussi en mémoire pour affichage direct
                        t.description = newDesc;
                        // Only runs after a successful save, so the grid never shows a description
                        // that was not stored.
                        grid.RefreshData();
                    }
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur lors de la mise à jour : " + ex.Message);
            }
        }

        /// <summary>
        /// Handler for EditValueChanged events from the filter editors; it shares the same debounce
        /// as the routed-event overload.
        /// </summary>
        private void Filter_Changed(object sender, EditValueChangedEventArgs e)
        {
            if (_isInitializing) return;
            _filterDebounce.Stop();
            _filterDebounce.Start();
        }
        /// <summary>
        /// Builds the plain-text mail body used for reminders and status notices. Type and status
        /// fall back to their ids when the related object was not loaded, and an empty string is
        /// returned on any exception.
        /// </summary>
        private string GenererBodyTache(tache t)
        {
            try
            { 

                // A verbatim interpolated string, so each line break inside it is part of the
                // body. Dates use day/month/year with 24-hour time, and a missing reminder date
                // leaves that line blank.
                var msg = $@"
Numéro : { t.tachenumero}
Libellé : { t.libelle}
Description : { t.description}
Début : { t.datedebut:dd/MM/yyyy HH:mm}
Fin : { t.datefin:dd/MM/yyyy HH:mm}
Type : { t.typetache?.libelle ?? t.typetacheid.ToString()}
Statut : { t.statustache?.libelle ?? t.statustacheid.ToString()}
Employé : { t.employee?.email }
Priorité : { t.priorite}
Lieu : { t.location}
Rappel : { (t.daterappel.HasValue ? t.daterappel.Value.ToString("dd/MM/yyyy HH:mm") : "")}
Terminée : { (t.complete ? "Oui" : "Non")}
";
                return msg;

            }
            catch { }
            // Reached only when building the body threw.
            return "";
        }



    }
}
