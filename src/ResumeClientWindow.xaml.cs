/*
 * A client summary control that loads the client's Devis, Commandes, BLs, Factures, Reglements,
 * Avoirs and BRs for an optional date window through ClientMouvementsService. Each set goes into
 * its own bound collection, all sets are merged newest-first into Mouvements, and totals plus a
 * remaining balance are computed. The control is its own DataContext and raises PropertyChanged so
 * bindings follow. Moving the current row in any grid wired up on Loaded fills the detail grid
 * from database views keyed by the row's Type and Documentid, and Edit opens a modal editor for
 * that row. Selecting the second tab hosts a product journal view, which later refreshes re-filter
 * with the same client and dates.
 */
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Galvalia.Models;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Galvalia
{
    public partial class ResumeClientWindow : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set once by the constructor; each set raises PropertyChanged, and the value is also
        /// passed to the product journal view model when it is built or re-filtered.
        /// </summary>
        public string ClientName
        {
            get => _clientName;
            set
            {
                _clientName = value;
                OnPropertyChanged(nameof(ClientName));
            }
        }

        /// <summary>
        /// Null means no lower bound is passed to the service. Setting DateFrom or DateTo does not
        /// reload anything: new values take effect only at the next RefreshData, for example
        /// through Refresh_Click.
        /// </summary>
        public DateTime? DateFrom
        {
            get => _dateFrom;
            set
            {
                _dateFrom = value;
                OnPropertyChanged(nameof(DateFrom));
            }
        }

        public DateTime? DateTo
        {
            get => _dateTo;
            set
            {
                _dateTo = value;
                OnPropertyChanged(nameof(DateTo));
            }
        }

        /// <summary>
        /// remplirgriddet replaces this collection wholesale instead of editing it, so the setter's
        /// notification is what tells bindings that a new instance is in place.
        /// </summary>
        public ObservableCollection<Detailvente> Listedets
        {
            get => _Listedets;
            set
            {
                _Listedets = value;
                OnPropertyChanged(nameof(Listedets));
            }
        }

        /// <summary>
        /// These get-only collections are created once and never replaced; RefreshData clears and
        /// refills them in place, so anything bound to them keeps the same instance.
        /// </summary>
        public ObservableCollection<Mouvement> Devis { get; } = [];
        public ObservableCollection<Mouvement> Commandes { get; } = [];
        public ObservableCollection<Mouvement> BLs { get; } = [];
        public ObservableCollection<Mouvement> BRs { get; } = [];
        public ObservableCollection<Mouvement> Factures { get; } = [];
        public ObservableCollection<Mouvement> Reglements { get; } = [];
        public ObservableCollection<Mouvement> Avoirs { get; } = [];
        /// <summary>
        /// Mouvements holds the same Mouvement objects as the per-type collections, merged and
        /// sorted by date, not copies of them.
        /// </summary>
        public ObservableCollection<Mouvement> Mouvements { get; } = [];

        private decimal _TotalBRsTTC;
        /// <summary>
        /// Total TTC of the BRs whose Statut is not "Transferé"; RefreshData subtracts it in the
        /// remaining balance.
        /// </summary>
        public decimal TotalBRsTTC
        {
            get => _TotalBRsTTC;
            set
            {
                _TotalBRsTTC = value;
                OnPropertyChanged(nameof(TotalBRsTTC));
            }
        }

        private decimal _TotalBLsTTC;
        /// <summary>
        /// Total TTC of the BLs whose Statut is not "Facturé"; RefreshData adds it to the remaining
        /// balance.
        /// </summary>
        public decimal TotalBLsTTC
        {
            get => _TotalBLsTTC;
            set
            {
                _TotalBLsTTC = value;
                OnPropertyChanged(nameof(TotalBLsTTC));
            }
        }

        private decimal _totalFacturesTTC;
        public decimal TotalFacturesTTC
        {
            get => _totalFacturesTTC;
            set
            {
                _totalFacturesTTC = value;
                OnPropertyChanged(nameof(TotalFacturesTTC));
            }
        }

        private decimal _totalReglements;
        /// <summary>
        /// Sum of the Credit column of Reglements, not their TTC.
        /// </summary>
        public decimal TotalReglements
        {
            get => _totalReglements;
            set
            {
                _totalReglements = value;
                OnPropertyChanged(nameof(TotalReglements));
            }
        }

        private decimal _totalAvoirsTTC;
        /// <summary>
        /// Sum of the Credit column of Avoirs, despite the TTC in the name.
        /// </summary>
        public decimal TotalAvoirsTTC
        {
            get => _totalAvoirsTTC;
            set
            {
                _totalAvoirsTTC = value;
                OnPropertyChanged(nameof(TotalAvoirsTTC));
            }
        }

        private decimal _resteAPayer;
        /// <summary>
        /// Never negative: RefreshData clamps it at zero with Math.Max.
        /// </summary>
        public decimal ResteAPayer
        {
            get => _resteAPayer;
            set
            {
                _resteAPayer = value;
                OnPropertyChanged(nameof(ResteAPayer));
            }
        }

        /// <summary>
        /// Placeholder text shown only until the constructor assigns the real name.
        /// </summary>
        private string _clientName = "(client)";
        private DateTime? _dateFrom = null;
        private DateTime? _dateTo = null;
        private ObservableCollection<Detailvente> _Listedets = new();

        /// <summary>
        /// Fixed at construction; every service load, journal configuration and journal re-filter
        /// uses this id.
        /// </summary>
        private readonly long _clientId;
        /// <summary>
        /// A single service instance serves every refresh of this control.
        /// </summary>
        private readonly ClientMouvementsService _svc = new();

        /// <summary>
        /// Backing field for mycontext. It stays null until the first query needs a context.
        /// </summary>
        private departmentContext _context;

        private string _TableName;
        private Mouvement _currentRow;

        /// <summary>
        /// Lazily creates one departmentContext on first read and reuses it for every later detail
        /// and edit query of this control. The setter swaps in another context and raises a change
        /// named "mycontext".
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                _context ??= new departmentContext();
                return _context;
            }
            set
            {
                _context = value;
                OnPropertyChanged("mycontext");
            }
        }

        /// <summary>
        /// Order matters here: _clientId must be set before RefreshData, because Load uses it.
        /// DataContext is set to this before the data arrives, so the bound totals and collections
        /// pick up the first load. Any exception thrown here is swallowed, so the control may
        /// appear partly initialised. RefreshData catches its own errors and shows them.
        /// </summary>
        public ResumeClientWindow(long clientId, string clientName)
        {
            try
            {
                InitializeComponent();
                _clientId = clientId;
                ClientName = clientName;
                DataContext = this;
                RefreshData();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Builds a fresh view model and view each time it is called, configured with the current
        /// client and date window, and puts the view into framejournal. Any earlier journal view
        /// there is replaced.
        /// </summary>
        private void LoadJournalProduitView()
        {
            try
            {
                var journalProduitVM = journalproduitViewModel.Create();
                journalProduitVM.ConfigureForClient(_clientId, ClientName, DateFrom, DateTo);

                var journalProduitView = new Views.journalproduitView
                {
                    DataContext = journalProduitVM
                };

                framejournal.Content = journalProduitView;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Maps a Mouvement type string to the matching detail view, reads its lines for one
        /// document without change tracking, sorts them by ordre from highest to lowest, and
        /// converts them to Detailvente rows through the type-specific helper. For example, "BL"
        /// with id 42 reads detcblviews rows whose documentid is 42. A type with no case, such as
        /// "Reglement", "Retour Argent" or "Credit Client", ends with an empty list.
        /// </summary>
        public void remplirgriddet(string Mytype, long Mydocumentid)
        {
            try
            {
                // Reset first so a type with no matching case leaves the detail grid empty rather
                // than showing the previous document's lines.
                Listedets = [];

                switch (Mytype)
                {
                    case "Devis":
                        Listedets =
                            new ObservableCollection<Detailvente>(
                                Detailvente.GetInfocdevis(
                                mycontext.detcdevisviews
                                    .AsNoTracking()
                                    .Where(x => x.documentid == Mydocumentid)
                                    .OrderByDescending(x => x.ordre),
                                                            mydbinit.modeaffichedetdocument)
                            );
                        break;

                    case "Commande":
                        Listedets =
                            new ObservableCollection<Detailvente>(
                                Detailvente.GetInfocc(
                                    mycontext.detccviews
                                    .AsNoTracking()
                                    .Where(x => x.documentid == Mydocumentid)
                                    .OrderByDescending(x => x.ordre),
                                                            mydbinit.modeaffichedetdocument)
                                );
                        break;

                    case "BL":
                        Listedets =
                            new ObservableCollection<Detailvente>(
                                Detailvente.GetInfocbl(
                                    mycontext.detcblviews
                                    .AsNoTracking()
                                    .Where(x => x.documentid == Mydocumentid)
                                    .OrderByDescending(x => x.ordre),
                                                            mydbinit.modeaffichedetdocument)
                                );
                        break;

                    case "BR":
                        Listedets =
                            new ObservableCollection<Detailvente>(
                                Detailvente.GetInfocbr(
                                    mycontext.detcbrviews
                                    .AsNoTracking()
                                    .Where(x => x.documentid == Mydocumentid)
                                    .OrderByDescending(x => x.ordre),
                                                            mydbinit.modeaffichedetdocument)
                                );
                        break;

                    case "Facture":
                        Listedets =
                            new ObservableCollection<Detailvente>(
                                Detailvente.GetInfocfacture(
                                    mycontext.detcfactureviews
                                    .AsNoTracking()
                                    .Where(x => x.documentid == Mydocumentid)
                                    .OrderByDescending(x => x.ordre),
                                                            mydbinit.modeaffichedetdocument)
                                );
                        break;

                    case "Avoir":
                        Listedets =
                            new ObservableCollection<Detailvente>(
                                Detailvente.GetInfocavoir(
                                    mycontext.detcavoirviews
                                    .AsNoTracking()
                                    .Where(x => x.documentid == Mydocumentid)
                                    .OrderByDescending(x => x.ordre),
                                                            mydbinit.modeaffichedetdocument)
                                );
                        break;
                    // Ticket lines are converted with display mode 0 instead of
                    // mydbinit.modeaffichedetdocument, unlike every other case.
                    case "Ticket":
                        Listedets =
                           new ObservableCollection<Detailvente>(
                                Detailvente.GetInfocticket(
                                    mycontext.detcticketviews
                                    .AsNoTracking()
                                    .Where(x => x.documentid == Mydocumentid)
                                    .OrderByDescending(x => x.ordre), 0)
                                );
                        break;
                }
                // The grid's ItemsSource is also set directly to the new list. If a query above
                // throws, this line is skipped and the grid keeps whatever it was showing.
                griddet.ItemsSource = Listedets;
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Reloads with the current DateFrom and DateTo values.
        /// </summary>
        private void Refresh_Click(object sender, RoutedEventArgs e) => RefreshData();

        private void ExportExcel_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            PrintResume();
        }

        /// <summary>
        /// Reloads everything for _clientId and the date window, then recomputes the footer totals.
        /// Remaining balance = Factures TTC - Reglements - Avoirs + open BLs - open BRs. For
        /// example, 1000 - 600 - 100 + 200 - 50 = 450; with Reglements of 1500 the raw result is
        /// -250, which Math.Max turns into 0.
        /// </summary>
        private void RefreshData()
        {
            try
            {
                // The service returns a seven-item tuple. Item order is Devis, Commandes, BLs,
                // Factures, Reglements, Avoirs, then BRs last as Item7, so the mapping below must
                // follow that order.
                var data = _svc.Load(_clientId, DateFrom, DateTo);

                ReplaceCollection(Devis, data.Item1);
                ReplaceCollection(Commandes, data.Item2);
                ReplaceCollection(BLs, data.Item3);
                ReplaceCollection(Factures, data.Item4);
                ReplaceCollection(Reglements, data.Item5);
                ReplaceCollection(Avoirs, data.Item6);
                ReplaceCollection(BRs, data.Item7);

                Mouvements.Clear();
                // OrderByDescending is a stable sort, so movements with the same Date keep the
                // concatenation order, starting with Devis and ending with BRs.
                foreach (var m in Devis.Concat(Commandes).Concat(BLs).Concat(Factures).Concat(Reglements)
                                       .Concat(Avoirs).Concat(BRs)
                                       .OrderByDescending(m => m.Date))
                    Mouvements.Add(m);

                // Totaux affichés à l'écran
                TotalFacturesTTC = Factures.Sum(x => x.TTC);
                // Only BLs whose Statut is not exactly "Facturé" are counted. The comparison is
                // ordinal and case-sensitive, so any other spelling or accent is counted.
                TotalBLsTTC = BLs.Where(x => x.Statut != "Facturé").Sum(x => x.TTC);
                // Only BRs whose Statut is not exactly "Transferé" are counted, using the same
                // exact string comparison.
                TotalBRsTTC = BRs.Where(x => x.Statut != "Transferé").Sum(x => x.TTC);
                // Reglements and Avoirs are totalled from Credit, while Factures, BLs and BRs use
                // TTC.
                TotalReglements = Reglements.Sum(x => x.Credit);
                TotalAvoirsTTC = Avoirs.Sum(x => x.Credit);

                // Reste à payer pour le footer : Factures TTC + BLs TTC - BRs TTC - Règlements - Avoirs
                ResteAPayer = Math.Max(0, TotalFacturesTTC - TotalReglements - TotalAvoirsTTC + TotalBLsTTC - TotalBRsTTC);

                // Mettre à jour le journal produit s'il est affiché
                UpdateJournalProduitView();
            }
            catch (System.Exception ex)
            {
                // If the failure happens midway, the collections replaced before it keep their new
                // contents, while the totals keep their previous values.
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Re-filters the journal only when framejournal currently holds a journal view whose
        /// DataContext is its view model. Otherwise nothing happens, and the next selection of the
        /// tab builds a view with the current dates anyway.
        /// </summary>
        private void UpdateJournalProduitView()
        {
            try
            {
                if (framejournal.Content is Views.journalproduitView journalPrdtView && journalPrdtView.DataContext is journalproduitViewModel journalViewModel)
                {
                    journalViewModel.UpdateClientFilter(_clientId, ClientName, DateFrom, DateTo);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Clears the target and adds the source items one by one, so the bound instance stays the
        /// same and raises one notification per change. If source is null, the foreach throws after
        /// target has already been cleared.
        /// </summary>
        private static void ReplaceCollection(ObservableCollection<Mouvement> target, ObservableCollection<Mouvement> source)
        {
            target.Clear();
            foreach (var x in source) target.Add(x);
        }

        private void ExportToExcel(string filePath)
        {
        }

        private void PrintResume()
        {
        }

        private static string Sanitize(string s)
        {
            foreach (var c in System.IO.Path.GetInvalidFileNameChars())
                s = s.Replace(c, '_');
            return s.Trim();
        }
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null-conditional call means raising with no subscribers does nothing.
        /// </summary>
        private void OnPropertyChanged(string name)
              => PropertyChanged?.Invoke(this, new(name));

        /// <summary>
        /// Closes the hosting window only when this control is the direct Content of a Window.
        /// Hosted anywhere else, the click does nothing.
        /// </summary>
        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (Parent is Window window)
                {
                    var parentWindow = Parent as Window;
                    parentWindow?.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Caption text for the detail area, built from the selected movement's type, number and
        /// TTC. UserControl_Loaded resets it to an empty string.
        /// </summary>
        public string TableName
        {
            get => _TableName;
            set
            {
                _TableName = value;
                OnPropertyChanged(nameof(TableName));
            }
        }

        /// <summary>
        /// Plain property with no change notification. It is set by the grid handlers and read by
        /// Edit.
        /// </summary>
        public Mouvement CurrentRow { get => _currentRow; set => _currentRow = value; }

        /// <summary>
        /// Runs for every grid hooked in UserControl_Loaded. Senders that are not GridControl and
        /// current items that are not Mouvement are ignored, which covers the null item from the
        /// reset on load and the Detailvente rows of the detail grid.
        /// </summary>
        public void GridControl_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
        {
            try
            {
                if (sender is not GridControl gridControl)
                    return;

                object currentItem = gridControl.CurrentItem;
                if (currentItem is not Mouvement) return;

                CurrentRow = currentItem as Mouvement;
                if (CurrentRow == null) return;

                string typemvt = CurrentRow.Type;
                long documentid = CurrentRow.Documentid;

                // The custom format uses a literal space as the thousands mark, so a TTC of 1234.5
                // shows as "1 234.500", with the current culture's decimal separator.
                TableName = string.Format("{0} N° {1}  TotalTTC={2}", typemvt, CurrentRow.Numero, CurrentRow.TTC.ToString("# ##0.000"));
                remplirgriddet(typemvt, documentid);
            }
            catch (System.Exception)
            {
            }
        }

        private void Document_Closed(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Opens a modal editor for CurrentRow, chosen by its Type string. Nothing happens when no
        /// row is selected or when the type has no case. Each ShowDialog blocks until its window
        /// closes.
        /// </summary>
        public void Edit()
        {
            try
            {
                var projectionEntity = CurrentRow;
                if (projectionEntity == null) return;

                var LesRegleModes = (from x in mycontext.modereglements select x.libelle).Distinct().ToList<string>();

                if (projectionEntity != null)
                {
                    // The movement's Documentid is passed as the primary key, with no unit of work
                    // policy or factory. Every view-model-based case below shares this init info.
                    ViewModelInitInfo viewModelInitInfo = new()
                    {
                        UnitOfWorkPolicy = UnitOfWorkPolicy.None,
                        PrimaryKey = projectionEntity.Documentid,
                        UnitOfWorkFactory = null,
                        IsSharedTreeRoot = false
                    };
                    string mytitle = null;
                    Window wnContainer = null;

                    switch (projectionEntity.Type)
                    {
                        case "Facture":
                            mytitle = string.Format("cfacture {0}", projectionEntity.Documentid);
                            cfactureViewModel factureVM = cfactureViewModel.Create(null, viewModelInitInfo, mytitle);
                            factureVM.ParentViewModel = this;
                            wnContainer = new Window();

                            // mydbinit.saisiegridrow picks the row-entry window view over the
                            // standard view; only Facture, Ticket, BL and Commande make this
                            // choice, while Avoir and BR always use the standard view.
                            if (mydbinit.saisiegridrow)
                            {
                                wnContainer.Content = new Views.cfacturewindowView(factureVM)
                                {
                                    DataContext = factureVM
                                };
                            }
                            else
                            {
                                wnContainer.Content = new Views.cfactureView
                                {
                                    DataContext = factureVM
                                };
                            }
                            wnContainer.WindowState = WindowState.Maximized;
                            wnContainer.Title = $"Facture Client {projectionEntity.Documentid}";
                            wnContainer.Closed += Document_Closed;
                            wnContainer.ShowDialog();
                            break;

                        case "Ticket":
                            mytitle = string.Format("cticket {0}", projectionEntity.Documentid);
                            cticketViewModel ticketVM = cticketViewModel.Create(null, viewModelInitInfo, mytitle);
                            ticketVM.ParentViewModel = this;
                            wnContainer = new Window();
                            if (mydbinit.saisiegridrow)
                            {
                                wnContainer.Content = new Views.cticketwindowView(ticketVM)
                                {
                                    DataContext = ticketVM
                                };
                            }
                            else
                            {
                                wnContainer.Content = new Views.cticketView
                                {
                                    DataContext = ticketVM
                                };
                            }
                            wnContainer.WindowState = WindowState.Maximized;
                            wnContainer.Title = $"Ticket Client {projectionEntity.Documentid}";
                            wnContainer.Closed += Document_Closed;
                            wnContainer.ShowDialog();
                            break;

                        case "BL":
                            mytitle = string.Format("cbl {0}", projectionEntity.Documentid);
                            cblViewModel blVM = cblViewModel.Create(null, viewModelInitInfo, mytitle);
                            blVM.ParentViewModel = this;
                            wnContainer = new Window();
                            if (mydbinit.saisiegridrow)
                            {
                                wnContainer.Content = new Views.cblwindowView(blVM)
                                {
                                    DataContext = blVM
                                };
                            }
                            else
                            {
                                wnContainer.Content = new Views.cblView
                                {
                                    DataContext = blVM
                                };
                            }
                            wnContainer.WindowState = WindowState.Maximized;
                            wnContainer.Title = $"BL Client {projectionEntity.Documentid}";
                            wnContainer.Closed += Document_Closed;
                            wnContainer.ShowDialog();
                            break;

                        case "Commande":
                            mytitle = string.Format("ccommand {0}", projectionEntity.Documentid);
                            ccommandeViewModel ccommandeVM = ccommandeViewModel.Create(null, viewModelInitInfo, mytitle);
                            ccommandeVM.ParentViewModel = this;
                            wnContainer = new Window();
                            if (mydbinit.saisiegridrow)
                            {
                                wnContainer.Content = new Views.ccommandewindowView(ccommandeVM)
                                {
                                    DataContext = ccommandeVM
                                };
                            }
                            else
                            {
                                wnContainer.Content = new Views.ccommandeView
                                {
                                    DataContext = ccommandeVM
                                };
                            }
                            wnContainer.WindowState = WindowState.Maximized;
                            wnContainer.Title = $"Commande Client {projectionEntity.Documentid}";
                            wnContainer.Closed += Document_Closed;
                            wnContainer.ShowDialog();
                            break;

                        case "Avoir":
                            mytitle = string.Format("cavoir {0}", projectionEntity.Documentid);
                            cavoirViewModel cavoirVM = cavoirViewModel.Create(null, viewModelInitInfo, mytitle);
                            cavoirVM.ParentViewModel = this;
                            wnContainer = new Window();
                            wnContainer.Content = new Views.cavoirView
                            {
                                DataContext = cavoirVM
                            };
                            wnContainer.WindowState = WindowState.Maximized;
                            wnContainer.Title = $"Avoir Client {projectionEntity.Documentid}";
                            wnContainer.Closed += Document_Closed;
                            wnContainer.ShowDialog();
                            break;

                        case "BR":
                            mytitle = string.Format("cbr {0}", projectionEntity.Documentid);
                            cbrViewModel cbrVM = cbrViewModel.Create(null, viewModelInitInfo, mytitle);
                            cbrVM.ParentViewModel = this;
                            wnContainer = new Window();
                            wnContainer.Content = new Views.cbrView
                            {
                                DataContext = cbrVM
                            };
                            wnContainer.WindowState = WindowState.Maximized;
                            wnContainer.Title = $"BR Client {projectionEntity.Documentid}";
                            wnContainer.Closed += Document_Closed;
                            wnContainer.ShowDialog();
                            break;

                        // Payments open a dedicated window built from the creglement row, read
                        // without tracking. If no row has this id, Edit returns without opening
                        // anything.
                        case "Reglement":
                            var creglement = mycontext.creglements
                                .AsNoTracking()
                                .Where(x => x.creglementid == projectionEntity.Documentid)
                                .FirstOrDefault();
                            if (creglement == null)
                                return;
                            var creglementwindow = new Views.creglementwindow(creglement);
                            creglementwindow.Title = string.Format("Reglement CLient {0}", projectionEntity.Documentid);
                            creglementwindow.Closed += Document_Closed;
                            creglementwindow.ShowDialog();
                            break;

                        // "Retour Argent" and "Credit Client" both open the depense view model and
                        // view; they differ only in the window title.
                        case "Retour Argent":
                            mytitle = string.Format("depense {0}", projectionEntity.Documentid);
                            depenseViewModel depenseVM = depenseViewModel.Create(null, viewModelInitInfo, mytitle);
                            depenseVM.ParentViewModel = this;
                            Views.depenseView depensview = new Views.depenseView(depenseVM)
                            {
                                DataContext = depenseVM
                            };
                            depensview.Title = @"Retour Argent " + projectionEntity.Documentid.ToString();
                            depensview.Closed += Document_Closed;
                            depensview.ShowDialog();
                            break;

                        case "Credit Client":
                            mytitle = string.Format("depense {0}", projectionEntity.Documentid);
                            depenseViewModel depenseVM0 = depenseViewModel.Create(null, viewModelInitInfo, mytitle);
                            depenseVM0.ParentViewModel = this;
                            Views.depenseView depensview0 = new Views.depenseView(depenseVM0)
                            {
                                Title = @"Depense " + projectionEntity.Documentid.ToString()
                            };
                            depensview0.Closed += Document_Closed;
                            depensview0.ShowDialog();
                            break;
                    }
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Index 1 is the journal tab. Every time that tab is selected, LoadJournalProduitView
        /// rebuilds the journal view with the current filters.
        /// </summary>
        private void DXTabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                if (dxtab.SelectedIndex == 1) // Index 1 correspond à l'onglet "Mouvement Produit"
                {
                    LoadJournalProduitView();
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Opens the editor for whatever row the grids last made current.
        /// </summary>
        private void bconsulter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Edit();
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Walks the visual tree depth-first, yielding each matching child before its own
        /// descendants. A null root yields nothing. Only elements already in the visual tree when
        /// it runs are found.
        /// </summary>
        private IEnumerable<T> FindVisualChildren<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj != null)
            {
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                    if (child != null && child is T)
                    {
                        yield return (T)child;
                    }

                    foreach (T childOfChild in FindVisualChildren<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Dès que le UserControl est chargé, on branche ses GridControl internes
                foreach (var gc in FindVisualChildren<GridControl>(this))
                {
                    // on s’assure qu’on ne s’abonne pas deux fois
                    gc.CurrentItemChanged -= GridControl_CurrentItemChanged;
                    // Grids found here include the detail grid. Its Detailvente rows are filtered
                    // out by the handler's Mouvement check.
                    gc.CurrentItemChanged += GridControl_CurrentItemChanged;
                    // et on réinitialise le curseur sur ses tables
                    gc.CurrentItem = null;
                }

                // valeurs par défaut
                CurrentRow = null;
                // Clearing each grid's CurrentItem fires the handler with no Mouvement, which it
                // ignores, so CurrentRow and the caption are reset explicitly here.
                TableName = "";
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Double-clicking does the same as a current-row change: it refreshes the caption and
        /// detail grid for the clicked movement. It does not open the editor.
        /// </summary>
        private void GridControl_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (sender is not GridControl gridControl)
                    return;

                object currentItem = gridControl.CurrentItem;
                if (currentItem is not Mouvement) return;

                CurrentRow = currentItem as Mouvement;
                if (CurrentRow == null) return;

                string typemvt = CurrentRow.Type;
                long documentid = CurrentRow.Documentid;

                TableName = string.Format("{0} N° {1}  TotalTTC={2}", typemvt, CurrentRow.Numero, CurrentRow.TTC.ToString("# ##0.000"));
                remplirgriddet(typemvt, documentid);
            }
            catch (System.Exception)
            {
            }
        }
    }

}
