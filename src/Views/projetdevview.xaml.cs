/*
 * Drives the screen that edits one projetdev held by a projetdevViewModel in DataContext, together
 * with its list of nomenclatureessai rows in gridControl. Handlers read the view model and the
 * grid's current row, then either open a child window (addformuleessaiView, clientView,
 * prospectView, addtypeemballageView), send a report to mycalcul.ShowReport, or write a delete, a
 * description edit or the archive flag through a short-lived departmentContext. After a change
 * they call back into the view model (rempliressais, myrefresh, LookUptypeemballages) so its lists
 * reload. Opening an essai for editing always goes through affectframe, which reveals the edit tab
 * and loads formuleessaiView into Frame3.
 */
using Galvalia.Localization;
using DevExpress.Mvvm.ViewModel;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Interaction logic for projetdevview.xaml
    /// </summary>
    public partial class projetdevView : UserControl
    {
        /// <summary>
        /// Backing field for mycontext; stays null until the property is first read.
        /// </summary>
        private departmentContext _context;
           protected departmentContext mycontext
        {
            // Lazy creation: the first read builds a departmentContext and every later read
            // returns that same instance, so both print handlers share one context for the life of
            // the view unless the setter replaces it.
            get { return this._context ?? (this._context = new departmentContext()); }
            set
            {
                this._context = value;
                this.RaisePropertyChanged("mycontext");
            }
        }
        /// <summary>
        /// Raised only through RaisePropertyChanged, currently just from the mycontext setter.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies listeners only when at least one handler is attached; with none, the call does
        /// nothing.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// A failure while loading the XAML is shown in a DevExpress message box instead of
        /// propagating, so construction still returns a control.
        /// </summary>
        public projetdevView()
        {
            try
            {
                InitializeComponent();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Opens an essai in the edit tab: a null argument does nothing, otherwise tabedit is shown
        /// and selected (index 3), its header is built from the code, and a fresh formuleessaiView
        /// replaces whatever Frame3 held. For a code "E12" the header reads "Essai E12". Any error
        /// is ignored.
        /// </summary>
        public void affectframe(nomenclatureessai ett = null)
        {
            try
            {
                if (ett != null)
                {
                    tabedit.Visibility = Visibility.Visible;
                    // Changing the index fires DXTabControl_SelectionChanged, which does nothing
                    // for index 3, so opening an essai triggers no list reload.
                    this.tabgeneral.SelectedIndex = 3;
                    tabedit.Header = "Essai " + ett.nomenclatureessaicode;
                    Frame3.Content = new formuleessaiView(ett);
                }
            }
            catch (Exception)
            {
            }
        }

        private void DXTabControl_SelectionChanged(object sender, TabControlSelectionChangedEventArgs e)
        {
            try
            {
                // Tabs 1 and 2 reload the essai list from the view model each time they are
                // selected, so rows added or changed elsewhere appear; indexes 0 and 3 leave data
                // as is. Without a projetdevViewModel nothing happens.
                switch (tabgeneral.SelectedIndex)
                {
                    case 1:
                    case 2:
                        projetdevViewModel tps = this.DataContext as projetdevViewModel;
                        if (tps != null)
                        {
                            tps.rempliressais();
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// When the user types a value not in the lookup list, only the popup is closed. The sender
        /// is cast without a check, so this handler is meant for LookUpEdit controls.
        /// </summary>
        private void LookUpEdit_ProcessNewValue(DependencyObject sender, ProcessNewValueEventArgs e)
        {
            (sender as LookUpEdit).ClosePopup();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
        }


        /// <summary>
        /// Enter behaves like Tab: focus moves to the next element in tab order. Marking the event
        /// handled stops the Enter key from being processed further by the focused control.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    TraversalRequest focus = new TraversalRequest(FocusNavigationDirection.Next);
                    UIElement to_focus = Keyboard.FocusedElement as UIElement;
                    if (to_focus != null)
                    {
                        to_focus.MoveFocus(focus);
                    }
                    e.Handled = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The archive button label follows the saved entity's flag: it is reset to "Archiver"
        /// first, then changed to "Annuler archivage" only for an existing entity whose archive is
        /// true; new entities always show "Archiver".
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                btarchivage.Content = "Archiver";
                projetdevViewModel tps = this.DataContext as projetdevViewModel;
                if (tps != null && !tps.IsNew() && tps.Entity.archive)
                {
                    this.btarchivage.Content = "Annuler archivage";
                }
            }
            catch (Exception)
            {
            }
        }

        private void ComboBoxEdit_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                // combotype index 0, or -1 when nothing is selected, shows lbclt; index 1 and
                // above show lbprospect. The two conditions are complementary, so exactly one
                // label is visible.
                this.lbclt.Visibility = combotype.SelectedIndex <=0 ? Visibility.Visible : Visibility.Collapsed;
                this.lbprospect.Visibility = combotype.SelectedIndex > 0 ? Visibility.Visible : Visibility.Collapsed;
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Prints the selected essai: instead of the grid object, the header and its detail rows
        /// are re-read by id from the database without tracking, wrapped in a MyMasterObjectSource
        /// with mydbinit.mysociete, and passed to the "nomenclatureessai" report. With no current
        /// row nothing happens; errors are shown.
        /// </summary>
        private void btprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                nomenclatureessai _pr = gridControl.CurrentItem as nomenclatureessai;
                if (_pr != null)
                {
                    MyMasterObjectSource Myobj = new MyMasterObjectSource();
                    ObservableCollection<nomenclatureessai> _nomenclatureessais = new ObservableCollection<nomenclatureessai>();
                    // Only the first item of the converted header query is kept, so the report
                    // receives a one-item header collection.
                    _nomenclatureessais.Add(nomenclatureessai.GetnomenclatureessaiInfo(this.mycontext.nomenclatureessais
                                          .AsNoTracking().Where(x => x.nomenclatureessaiid == _pr.nomenclatureessaiid)).FirstOrDefault());
                    Myobj.nomenclatureessais = _nomenclatureessais;

                    // Detail rows are filtered by the same nomenclatureessaiid as the header,
                    // keeping header and lines of the report consistent.
                    Myobj.nomenclatureessaidets = new ObservableCollection<nomenclatureessaidet>(nomenclatureessaidet.GetfichesuivedetInfo(this.mycontext.nomenclatureessaidets
                                    .AsNoTracking().Where(x => x.nomenclatureessaiid == _pr.nomenclatureessaiid)));

                    Myobj.mysociete = mydbinit.mysociete;
                    mycalcul.ShowReport(Myobj, "nomenclatureessai");

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Same data gathering as btprint_Click; the only difference is the report name
        /// "nomenclatureessainv".
        /// </summary>
        private void btprint2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                nomenclatureessai _pr = gridControl.CurrentItem as nomenclatureessai;
                if (_pr != null)
                {
                    MyMasterObjectSource Myobj = new MyMasterObjectSource();
                    ObservableCollection<nomenclatureessai> _nomenclatureessais = new ObservableCollection<nomenclatureessai>();
                    _nomenclatureessais.Add(nomenclatureessai.GetnomenclatureessaiInfo(this.mycontext.nomenclatureessais
                        .AsNoTracking().Where(x => x.nomenclatureessaiid == _pr.nomenclatureessaiid)).FirstOrDefault());
                    Myobj.nomenclatureessais = _nomenclatureessais;
                    Myobj.nomenclatureessais = _nomenclatureessais;
                    Myobj.nomenclatureessaidets =
                        new ObservableCollection<nomenclatureessaidet>(nomenclatureessaidet
                        .GetfichesuivedetInfo(this.mycontext.nomenclatureessaidets
                        .AsNoTracking().Where(x => x.nomenclatureessaiid == _pr.nomenclatureessaiid))); ;

                    Myobj.mysociete = mydbinit.mysociete;
                    mycalcul.ShowReport(Myobj, "nomenclatureessainv");

                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Copy of the view model's entity, refreshed by buttonnew_Click, griddet_MouseDoubleClick
        /// and btedit_Click before use; it is only assigned when a view model exists and its entity
        /// is already saved.
        /// </summary>
        private projetdev Entity { get; set; }
        private void buttonnew_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                projetdevViewModel tps = this.DataContext as projetdevViewModel;
                // An unsaved project returns early, so essais can only be added to, or opened
                // from, a project that already exists.
                if (tps != null && !tps.IsNew())
                {
                    this.Entity = tps.Entity;
                }
                else
                {
                    return;
                }

                if (this.Entity != null)
                {
                    var cc = new addformuleessaiView(this.Entity);
                    // Subscribing before the window is shown lets Cc_Closed read the dialog result
                    // once the user closes it.
                    cc.Closed += Cc_Closed;
                    mydbinit.Showwindow(cc);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the new essai in the edit tab only when the dialog returned true and produced
        /// MyEssai; a cancelled or empty dialog leaves the view unchanged.
        /// </summary>
        private void Cc_Closed(object sender, EventArgs e)
        {
            try
            {
                addformuleessaiView ep = sender as addformuleessaiView;
                if (ep.DialogResult.GetValueOrDefault() && ep.MyEssai != null)
                {
                    this.affectframe(ep.MyEssai);
                }
            }
            catch (Exception)
            {
            }

        }


        /// <summary>
        /// Double-clicking a row opens the current essai through affectframe, with the same
        /// saved-project check as btedit_Click.
        /// </summary>
        private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                projetdevViewModel tps = this.DataContext as projetdevViewModel;
                if (tps != null && !tps.IsNew())
                {
                    this.Entity = tps.Entity;
                }
                else
                {
                    return;
                }

                if (this.Entity != null)
                {
                    nomenclatureessai _pr = gridControl.CurrentItem as nomenclatureessai;
                    if (_pr != null)
                    {
                        this.affectframe(_pr);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the current grid row for editing; with no row selected, or an unsaved project,
        /// nothing happens.
        /// </summary>
        private void btedit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                projetdevViewModel tps = this.DataContext as projetdevViewModel;
                if (tps != null && !tps.IsNew())
                {
                    this.Entity = tps.Entity;
                }
                else
                {
                    return;
                }

                if (this.Entity != null)
                {
                    nomenclatureessai _pr = gridControl.CurrentItem as nomenclatureessai;
                    if (_pr != null)
                    {
                        this.affectframe(_pr);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes the current essai after a Yes/No confirmation; answering No or having no current
        /// row returns before any database work.
        /// </summary>
        private void bdelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                nomenclatureessai _pra = gridControl.CurrentItem as nomenclatureessai;
                if (_pra == null)
                {
                    return;
                }
                if (DXMessageBox.Show("Confirmation",
                    ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }

                using (departmentContext cont = new departmentContext())
                {
                    try
                    {
                        // The grid row is not tracked by this new context; EF Core's Remove
                        // attaches it in the Deleted state so SaveChanges deletes it by key.
                        cont.nomenclatureessais.Remove(_pra);
                        cont.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        // A save error is shown but not rethrown, so the reload below still runs
                        // and the grid shows what the database currently holds.
                        DXMessageBox.Show(ex.Message);
                    }
                }

                projetdevViewModel tps = this.DataContext as projetdevViewModel;
                if (tps != null )
                {
                    tps.rempliressais();
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Opens a modal, maximized window to create a client: the view model gets no primary key,
        /// and its identifier is built from the current long date string. ShowDialog blocks until
        /// the window closes.
        /// </summary>
        private void btnewclt_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModelInitInfo initInfo = new ViewModelInitInfo { UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                string stableIdentifier = "clientViewNew" + DateTime.Now.ToLongDateString();
                clientViewModel viewModel = clientViewModel.Create(null, initInfo, stableIdentifier);
                viewModel.ParentViewModel = this;
                System.Windows.Window wdd = new Window { DataContext = viewModel };
                // The new-record handlers pass 1 to clientView and prospectView, while the edit
                // handlers pass 2.
                wdd.Content = new clientView(1) { DataContext = viewModel };
                wdd.WindowState = WindowState.Maximized;
                wdd.Title = String.Format("Nouveau Client");
                wdd.Closed += Wdd_Closed;
                wdd.ShowDialog();
            }
            catch (Exception)
            {

            }
        }
        private void Wdd_Closed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Same flow as btnewclt_Click for a prospect, with identifier prefix "prospectViewNew" and
        /// title "Nouveau Prospect".
        /// </summary>
        private void btnewprospect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModelInitInfo initInfo = new ViewModelInitInfo { UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                string stableIdentifier = "prospectViewNew" + DateTime.Now.ToLongDateString();
                prospectViewModel viewModel = prospectViewModel.Create(null, initInfo, stableIdentifier);
                viewModel.ParentViewModel = this;
                System.Windows.Window wdd = new Window
                {
                    DataContext = viewModel
                };
                wdd.Content =
                    new prospectView(1)
                    {
                        DataContext = viewModel
                    };
                wdd.WindowState = WindowState.Maximized;
                wdd.Title = String.Format("Nouveau Prospect");
                wdd.Closed += Wdd_Closed;
                wdd.ShowDialog();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Edits the project's current prospect: it returns silently when there is no view model,
        /// no Myprospectid, or no matching entry in LookUpprospects. The lookup entry is only
        /// needed for the window title (its libelle).
        /// </summary>
        private void bteditprospect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                projetdevViewModel tps = this.DataContext as projetdevViewModel;
                if (tps == null)
                {
                    return;
                }
                long? prospectid = tps.Myprospectid;
                if (prospectid == null)
                {
                    return;
                }
                prospect prospectcourant = tps.LookUpprospects.Entities.Where(x => x.prospectid == prospectid).FirstOrDefault();
                if (prospectcourant == null)
                {
                    return;
                }

                ViewModelInitInfo initInfo = new ViewModelInitInfo
                {
                    PrimaryKey = prospectid,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                // PrimaryKey makes the view model work on the existing record; the identifier is
                // "prospectView" plus the id, for example id 42 gives "prospectView42".
                prospectViewModel viewModel = prospectViewModel.Create(null, initInfo, "prospectView" + prospectid);

                viewModel.ParentViewModel = this;
                System.Windows.Window wdd = new Window { DataContext = viewModel };
                wdd.Content = new prospectView(2) { DataContext = viewModel };
                wdd.WindowState = WindowState.Maximized;
                wdd.Title = String.Format("Prospect {0}", prospectcourant.libelle);
                wdd.Closed += Wdd_Closed;
                wdd.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Mirror of bteditprospect_Click for the client: Myclientid is looked up in LookUpclients,
        /// and the window is titled with the client's nom.
        /// </summary>
        private void bteditclt_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                projetdevViewModel tps = this.DataContext as projetdevViewModel;
                if (tps == null)
                {
                    return;
                }
                long? clientid = tps.Myclientid;
                if (clientid == null)
                {
                    return;
                }
                client clientcourant = tps.LookUpclients.Entities.Where(x => x.clientid == clientid).FirstOrDefault();
                if (clientcourant == null)
                {
                    return;
                }

                ViewModelInitInfo initInfo = new ViewModelInitInfo
                {
                    PrimaryKey = clientid,
                    UnitOfWorkFactory = null,
                    IsSharedTreeRoot = false
                };
                clientViewModel viewModel = clientViewModel.Create(null, initInfo, "clientView" + clientid);


                viewModel.ParentViewModel = this;
                System.Windows.Window wdd = new Window { DataContext = viewModel };
                wdd.Content = new clientView(2) { DataContext = viewModel };
                wdd.WindowState = WindowState.Maximized;
                wdd.Title = String.Format("Client {0}", clientcourant.nom);
                wdd.Closed += Wdd_Closed;
                wdd.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Opens the window for adding a packaging type; Pp_Closed reloads the list when it closes.
        /// </summary>
        private void btnewemballage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var cc = new addtypeemballageView();
                cc.Closed += Pp_Closed;
                mydbinit.Showwindow(cc);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reloads every typeemballage, untracked, whenever the add window closes, whatever its
        /// result, so a newly saved type becomes selectable at once.
        /// </summary>
        private void Pp_Closed(object sender, EventArgs e)
        {
            try
            {
                projetdevViewModel tps = this.DataContext as projetdevViewModel;
                if (tps == null)
                {
                    return;
                }
                tps.LookUptypeemballages =
                tps.mycontext.typeemballages.AsNoTracking().ToList();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Saves description edits as soon as a cell is validated; other columns are not written
        /// here. The row is re-read by id in a fresh context, updated inside an explicit
        /// transaction, and only after commit is the grid object changed. A null or empty value is
        /// stored as "". If no row matches, nothing is saved and the grid keeps its value.
        /// </summary>
        private void TableViewsuibi_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                try
                {
                    nomenclatureessai rr = (nomenclatureessai)e.Row;
                    if (e.Column.FieldName == "description")
                    {
                        string valnom = (e.Value == null || string.IsNullOrEmpty(e.Value.ToString())) ? "" : e.Value.ToString();

                        using (departmentContext cont = new departmentContext())
                        {
                            try
                            {
                                nomenclatureessai nomenclatureenbase = (from ps in cont.nomenclatureessais
                                          where ps.nomenclatureessaiid == rr.nomenclatureessaiid
                                          select ps).FirstOrDefault();
                                if (nomenclatureenbase != null)
                                {
                                    cont.Database.BeginTransaction();
                                    nomenclatureenbase.description = valnom;
                                    // Setting the entry to Modified marks all of its properties
                                    // modified, so the UPDATE writes every column of the re-read
                                    // row.
                                    cont.nomenclatureessais.Attach(nomenclatureenbase);
                                    cont.Entry(nomenclatureenbase).State = EntityState.Modified;
                                    cont.SaveChanges();
                                    cont.Database.CommitTransaction();
                                    rr.description = valnom;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failure marks the cell invalid with the exception text,
                                // keeping the editor open, and rolls back the transaction.
                                e.IsValid = false;
                                e.ErrorContent = ex.Message;
                                cont.Database.RollbackTransaction();
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }
            
        }

        /// <summary>
        /// Toggles the project's archive flag. _ok is the value to store: true when the project is
        /// currently not archived, false when it is, and the confirmation text is chosen to match.
        /// Answering No or having no view model changes nothing.
        /// </summary>
        private void btarchivage_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                projetdevViewModel vm = this.DataContext as projetdevViewModel;
                if (vm == null)
                {
                    return;
                }
                bool _ok = true;
                string message = "Voulez vous archiver ce projet ?";
                if (vm.Entity.archive)
                {
                    message = "Voulez vous annuler archivage de ce projet ?";
                    _ok = false;
                }


                if (DXMessageBox.Show("Confirmation", message, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }


                try
                {
                    using (departmentContext cont = new departmentContext())
                    {
                        try
                        {
                            // The flag is written on a row re-read in a fresh context, inside an
                            // explicit transaction, rather than on the view model's entity.
                            projetdev projetenbase = (from ps in cont.projetdevs
                                                   where ps.projetdevid == vm.Entity.projetdevid
                                                   select ps).FirstOrDefault();
                            if (projetenbase != null)
                            {
                                cont.Database.BeginTransaction();
                                // Example: archive is false, so _ok is true, true is stored, and
                                // below the button becomes "Annuler archivage".
                                projetenbase.archive = _ok;
                                cont.projetdevs.Attach(projetenbase);
                                cont.Entry(projetenbase).State = EntityState.Modified;
                                cont.SaveChanges();
                                cont.Database.CommitTransaction();
                            }
                        }
                        catch (Exception ex)
                        {
                            DXMessageBox.Show(ex.Message);
                            cont.Database.RollbackTransaction();
                            // On a save error the transaction is rolled back and the method
                            // returns, so the label and view model keep their previous state.
                            return;
                        }
                    }

                    if (_ok)
                    {
                        this.btarchivage.Content = "Annuler archivage";
                    }
                    else
                    {
                        this.btarchivage.Content = "Archiver";
                    }
                    // Asks the view model to refresh so its entity picks up the new archive value
                    // and the next toggle reads the right state.
                    vm.myrefresh();
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
