using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour backconfView.xaml
    /// </summary>
    public partial class backconfView : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing stores for the lookup item sources. They start empty rather than null. familles
        /// and sousfamilles treat an empty collection as not yet loaded, while the other getters
        /// replace their store on every read.
        /// </summary>
        private ObservableCollection<famille> _familles = new ObservableCollection<famille>();
        private ObservableCollection<typecommande> _typecommandes = new ObservableCollection<typecommande>();
        private ObservableCollection<taxefamille> _taxefamilles = new ObservableCollection<taxefamille>();
        private ObservableCollection<sousfamille> _sousfamilles = new ObservableCollection<sousfamille>();
        private ObservableCollection<unite> _unites = new ObservableCollection<unite>();
        private ObservableCollection<typeproduit> _typeproduits = new ObservableCollection<typeproduit>();
        private ObservableCollection<typefacture> _typefactures = new ObservableCollection<typefacture>();
        /// <summary>
        /// _lsttext holds the page rows with typeaffichage 0. The bound path is the lsttext
        /// property, whose setter notifies the view.
        /// </summary>
        public ObservableCollection<TodoItem> _lsttext;
        /// <summary>
        /// vis is a plain auto-property, so each change is followed by an explicit
        /// OnPropertyChanged call. It starts Visible, and suivant, precedent and the nav buttons
        /// set it Visible on page 1 and Hidden elsewhere.
        /// </summary>
        public Visibility vis { get; set; }
        /// <summary>
        /// Current page id, compared with backconfig.pageid. Pages start at 1, and suivant stops at
        /// the highest pageid found in the table.
        /// </summary>
        public int pagination { get; set; } = 1;
        /// <summary>
        /// _lstbool receives typevalueid 2 rows, _lstspinEdit typevalueid 1 and _lstspineditdecimal
        /// typevalueid 3. alllist clears _lstcombo but adds nothing to it, and valider does not
        /// read it.
        /// </summary>
        public ObservableCollection<TodoItem> _lstbool;
        public ObservableCollection<TodoItem> _lstspinEdit;
        public ObservableCollection<TodoItem> _lstspineditdecimal;
        public ObservableCollection<TodoItem> _lstcombo;
        /// <summary>
        /// Failure flag set by valider when a required lookup is empty or the save block throws.
        /// Callers read it right after valider and reset it to false, so the next attempt starts
        /// clean.
        /// </summary>
        public bool err { get; set; }

        /// <summary>
        /// Raised through OnPropertyChanged. The XAML bindings listen to it because DataContext is
        /// the window itself.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Builds the window, highlights the page 1 button, restores the saved default lookups from
        /// backconfigs, creates the bound lists and loads page 1's rows into them.
        /// </summary>
        public backconfView()
        {
            try
            {
                InitializeComponent();
                // Binding to the window itself lets the XAML reach lsttext, vis, page and the
                // lookup sources as properties of this class.
                DataContext = this;
                // vis starts Visible because the window opens on page 1.
                vis = Visibility.Visible;
                OnPropertyChanged(nameof(vis));
                // #1F4788 marks the active page button and #89C4F4 the others. gen is the page 1
                // button, so it starts highlighted. NavButton_Click_1 later swaps only the
                // Background values, so the Foreground set here stays.
                gen.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#1F4788");
                gen.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");
                Géneral.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                Géneral.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");
                Stock.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                Stock.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");
                Production.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                Production.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");
                Balance.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                Balance.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");
                Import.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                Import.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");
                Impression.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                Impression.Foreground = (SolidColorBrush)new BrushConverter().ConvertFrom("#000000");
                // This context lives only for the restore. The lookup item sources come from the
                // separate mycontext property.
                using (var context = new departmentContext())
                {
                    // Each default is restored in its own try block, so a failure in one leaves
                    // that lookup empty while the rest still load.
                    try
                    {
                        // The row is matched by tablename only, with no page filter, so the first
                        // matching row returned wins. Its value is the famille id that valider
                        // stored as text.
                        var famillemybalance = context.backconfigs.Where(x => x.tablename == "famille").FirstOrDefault();
                        if (famillemybalance != null)
                        {
                            // Convert.ToInt64 turns the stored text back into an id, and a
                            // non-numeric value throws into the empty catch. Example: value "12"
                            // selects the famille whose familleid is 12.
                            famille fm = context.familles.Where(x => x.familleid == Convert.ToInt64(famillemybalance.value)).FirstOrDefault();
                            // SelectedItem is assigned even when fm is null, which leaves the
                            // lookup without a selection. Text is filled only when a record was
                            // found.
                            lookfm.SelectedItem = fm;
                            if (fm != null)
                            {
                                lookfm.Text = fm.famillelibelle;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        // When no sousfamille row exists, sousfamillemybalance is null and reading
                        // its value throws. The empty catch then leaves the lookup blank. The
                        // blocks below behave the same way.
                        var sousfamillemybalance = context.backconfigs.Where(x => x.tablename == "sousfamille").FirstOrDefault();
                        var item = context.sousfamilles.Where(x => x.sousfamilleid == Convert.ToInt64(sousfamillemybalance.value)).FirstOrDefault();
                        looksousfm.SelectedItem = item;
                        if (item != null)
                        {
                            looksousfm.Text = item.sousfamillelibelle;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        // The unite lookup shows the unitestockage field as its text, not a
                        // libelle field.
                        var umybalance = context.backconfigs.Where(x => x.tablename == "unite").FirstOrDefault();
                        var item = context.unites.Where(x => x.uniteid == Convert.ToInt64(umybalance.value)).FirstOrDefault();
                        lookunite.SelectedItem = item;
                        if (item != null)
                        {
                            lookunite.Text = item.unitestockage;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        // Same pattern for taxe famille: the stored id text is parsed and the
                        // matching record selected.
                        var tfmybalance = context.backconfigs.Where(x => x.tablename == "taxefamille").FirstOrDefault();
                        var item = context.taxefamilles.Where(x => x.taxefamilleid == Convert.ToInt64(tfmybalance.value)).FirstOrDefault();
                        looktaxefamilles.SelectedItem = item;
                        if (item != null)
                        {
                            looktaxefamilles.Text = item.taxefamillelibelle;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        // Same pattern for type produit.
                        var tpybalance = context.backconfigs.Where(x => x.tablename == "typeproduit").FirstOrDefault();
                        var item = context.typeproduits.Where(x => x.typeproduitid == Convert.ToInt64(tpybalance.value)).FirstOrDefault();
                        looktypeproduit.SelectedItem = item;
                        if (item != null)
                        {
                            looktypeproduit.Text = item.typeproduitlibelle;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        // typecommande and typecommande2 both read from the typecommandes table,
                        // so the two lookups choose from the same records. valider stores "0" when
                        // either is left empty, and a stored "0" finds a record only if a
                        // typecommande with id 0 exists; otherwise the lookup restores as blank.
                        var tcmybalance = context.backconfigs.Where(x => x.tablename == "typecommande").FirstOrDefault();
                        var item = context.typecommandes.Where(x => x.typecommandeid == Convert.ToInt64(tcmybalance.value)).FirstOrDefault();
                        looktypecommand.SelectedItem = item;
                        if (item != null)
                        {
                            looktypecommand.Text = item.libelle;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        // Type facture is also optional, so a stored "0" usually restores as no
                        // selection.
                        var tfmybalance = context.backconfigs.Where(x => x.tablename == "typefacture").FirstOrDefault();
                        var item = context.typefactures.Where(x => x.typefactureid == Convert.ToInt64(tfmybalance.value)).FirstOrDefault();
                        looktypefacture.SelectedItem = item;
                        if (item != null)
                        {
                            looktypefacture.Text = item.libelle;
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {

                        // typecommande2 has its own backconfig row but points into the
                        // typecommandes table as well.
                        var tfmybalance = context.backconfigs.Where(x => x.tablename == "typecommande2").FirstOrDefault();
                        var item = context.typecommandes.Where(x => x.typecommandeid == Convert.ToInt64(tfmybalance.value)).FirstOrDefault();
                        looktypecommande2.SelectedItem = item;
                        if (item != null)
                        {
                            looktypecommande2.Text = item.libelle;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // The lists are created through the property setters, so the bindings receive the
                // new instances before alllist fills them. alllist calls Clear on them and would
                // throw if they were still null.
                lsttext = new ObservableCollection<TodoItem>();
                lstspinEdit = new ObservableCollection<TodoItem>();
                lstbool = new ObservableCollection<TodoItem>();
                lstspineditdecimal = new ObservableCollection<TodoItem>();
                lstcombo = new ObservableCollection<TodoItem>();
                // pagination is still 1 here, so page 1 is loaded.
                alllist(pagination);
            }
            catch (Exception ex)
            {
                // Any failure outside the inner blocks, including one in InitializeComponent, is
                // only shown, and the window may then be partly set up.
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The setter notifies the view, so an assigned collection rebinds. The
        /// ObservableCollection itself announces the in-place changes alllist makes.
        /// </summary>
        public ObservableCollection<TodoItem> lsttext
        {
            get
            {
                return _lsttext;
            }

            set
            {
                _lsttext = value;
                OnPropertyChanged(nameof(lsttext));
            }
        }
        /// <summary>
        /// Holds the rows with typevalueid 2. Its setter notifies like the others.
        /// </summary>
        public ObservableCollection<TodoItem> lstbool
        {
            get
            {
                return _lstbool;
            }

            set
            {
                _lstbool = value;
                OnPropertyChanged(nameof(lstbool));
            }
        }

        /// <summary>
        /// Holds the rows with typevalueid 1.
        /// </summary>
        public ObservableCollection<TodoItem> lstspinEdit
        {
            get
            {
                return _lstspinEdit;
            }

            set
            {
                _lstspinEdit = value;
                OnPropertyChanged(nameof(lstspinEdit));
            }
        }

        /// <summary>
        /// Holds the rows with typevalueid 3.
        /// </summary>
        public ObservableCollection<TodoItem> lstspineditdecimal
        {
            get
            {
                return _lstspineditdecimal;
            }

            set
            {
                _lstspineditdecimal = value;
                OnPropertyChanged(nameof(lstspineditdecimal));
            }
        }

        public ObservableCollection<TodoItem> lstcombo
        {
            get
            {
                return _lstcombo;
            }

            set
            {
                _lstcombo = value;
                OnPropertyChanged(nameof(lstcombo));
            }
        }

        /// <summary>
        /// Title of the current page, taken from the first row's pagelibelle. alllist leaves it
        /// unchanged when a page has no rows, so the previous title stays on screen.
        /// </summary>
        public string page { get; set; }
        /// <summary>
        /// Every call here passes nameof explicitly, so the CallerMemberName default is not relied
        /// on. With no subscribers, the null-conditional call does nothing.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        #region CMD
        /// <summary>
        /// Close handler that removes the menu entry with id "Back config" from the shared default
        /// menu. It does not call valider, so edits on the current page are not written here. Any
        /// exception is swallowed.
        /// </summary>
        private void fermer(object sender, RoutedEventArgs e)
        {
            try
            {
                ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid("Back config");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Item source read from mycontext once and then reused. Because Count == 0 is the load
        /// test, an empty familles table is queried again on every read. On failure the getter
        /// returns null.
        /// </summary>
        public ObservableCollection<famille> familles
        {
            get
            {
                try
                {
                    // Example: the first read loads, say, 5 familles, and later reads return those
                    // same 5 without a query.
                    if (_familles.Count == 0)
                    {
                        _familles = new ObservableCollection<famille>(mycontext.familles);
                    }
                    return _familles;
                }
                catch (Exception)
                {
                }
                return null;
            }
            // The setter replaces the cached collection and notifies. A non-empty value then stops
            // the getter from reloading.
            set
            {
                _familles = value;
                OnPropertyChanged(nameof(familles));
            }
        }

        /// <summary>
        /// Unlike familles, this getter builds a new collection from mycontext on every read, so
        /// each binding read re-queries typecommandes. Errors give null without a message.
        /// </summary>
        public ObservableCollection<typecommande> typecommandes
        {
            get
            {
                try
                {
                    _typecommandes = new ObservableCollection<typecommande>(mycontext.typecommandes);
                    return _typecommandes;
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _typecommandes = value;
                OnPropertyChanged(nameof(typecommandes));
            }
        }

        /// <summary>
        /// Re-queried on every read. An error is shown and null returned, which leaves any bound
        /// control without items.
        /// </summary>
        public ObservableCollection<taxefamille> taxefamilles
        {
            get
            {
                try
                {
                    _taxefamilles = new ObservableCollection<taxefamille>(mycontext.taxefamilles);
                    return _taxefamilles;
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(ex.Message);
                }
                return null;
            }
            set
            {
                _taxefamilles = value;
                OnPropertyChanged(nameof(taxefamilles));
            }
        }

        /// <summary>
        /// Cached like familles: loaded while empty, then reused. It lists every sous famille, not
        /// only those of the chosen famille. Compatibility is kept by the selection handlers and
        /// checked by valider.
        /// </summary>
        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {
                try
                {
                    if (_sousfamilles.Count == 0)
                    {
                        _sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles);
                    }
                    return _sousfamilles;
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(ex.Message);
                }
                return null;
            }
            set
            {
                _sousfamilles = value;
                OnPropertyChanged(nameof(sousfamilles));
            }
        }

        /// <summary>
        /// Re-queried on every read, with any error shown before null is returned.
        /// </summary>
        public ObservableCollection<unite> unites
        {
            get
            {
                try
                {
                    _unites = new ObservableCollection<unite>(mycontext.unites);
                    return _unites;
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(ex.Message);
                }
                return null;
            }
            set
            {
                _unites = value;
                OnPropertyChanged(nameof(unites));
            }
        }

        /// <summary>
        /// Re-queried on every read. The setter's value is overwritten by the next get.
        /// </summary>
        public ObservableCollection<typeproduit> typeproduits
        {
            get
            {
                try
                {
                    _typeproduits = new ObservableCollection<typeproduit>(mycontext.typeproduits);
                    return _typeproduits;
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(ex.Message);
                }
                return null;
            }
            set
            {
                _typeproduits = value;
                OnPropertyChanged(nameof(typeproduits));
            }
        }

        /// <summary>
        /// Re-queried on every read, like typeproduits.
        /// </summary>
        public ObservableCollection<typefacture> typefactures
        {
            get
            {
                try
                {
                    _typefactures = new ObservableCollection<typefacture>(mycontext.typefactures);
                    return _typefactures;
                }
                catch (Exception ex)
                {
                    DXMessageBox.Show(ex.Message);
                }
                return null;
            }
            set
            {
                _typefactures = value;
                OnPropertyChanged(nameof(typefactures));
            }
        }
        /// <summary>
        /// Backing field for mycontext. It stays null until the first read.
        /// </summary>
        departmentContext _context;
        /// <summary>
        /// Long-lived context created on first use and kept for the window's lifetime. It supplies
        /// the lookup item sources and the selection handlers' queries, while loads and saves each
        /// open their own short-lived departmentContext. valider reads only ids from its entities.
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
                OnPropertyChanged(nameof(mycontext));
            }
        }

        /// <summary>
        /// Reloads the bound lists for one page. It clears them, reads that page's backconfig rows
        /// ordered by ordreaffichage, routes each row to a list, then shows or hides each list's
        /// container depending on whether it got rows.
        /// </summary>
        private void alllist(int pagination)
        {
            try
            {
                // Cleared in place rather than replaced, so the bound collections stay the same
                // instances. A null list here throws into the catch.
                lsttext.Clear();
                lstspinEdit.Clear();
                lstbool.Clear();
                lstspineditdecimal.Clear();
                lstcombo.Clear();
                using (var context = new departmentContext())
                {
                    // ToList runs the query once, and each list keeps ordreaffichage order.
                    // Example: rows with ordreaffichage 3, 1, 2 are added as 1, 2, 3.
                    var bc = context.backconfigs.Where(x => x.pageid == pagination).OrderBy(x => x.ordreaffichage).ToList();
                    if (bc.Count > 0)
                    {
                        // The page title comes from the first row only. Other rows' pagelibelle
                        // values are not checked.
                        page = bc.FirstOrDefault().pagelibelle;
                        OnPropertyChanged(nameof(page));
                    }
                    foreach (backconfig item in bc)
                    {
                        if (item.typeaffichage == 0)
                        {
                            TodoItem a = new TodoItem();
                            a.id = item.backconfigid;
                            a.Title = item.caption;
                            a.value = item.value;
                            a.tool = item.libelletooltip;
                            lsttext.Add(a);
                        }
                        // A row with typevalueid 1 goes to the spin editor list whatever its
                        // typeaffichage.
                        if (item.typevalueid == 1)
                        {
                            TodoItem a = new TodoItem();
                            a.id = item.backconfigid;
                            a.Title = item.caption;
                            a.value = item.value;
                            a.tool = item.libelletooltip;
                            lstspinEdit.Add(a);
                        }
                        // typevalueid 2 rows feed the boolean list.
                        if (item.typevalueid == 2)
                        {
                            TodoItem a = new TodoItem();
                            a.id = item.backconfigid;
                            a.Title = item.caption;
                            a.value = item.value;
                            a.tool = item.libelletooltip;
                            lstbool.Add(a);
                        }
                        // typevalueid 3 rows feed the decimal spin list. Any other typevalueid,
                        // such as 4, is skipped unless typeaffichage is 0.
                        if (item.typevalueid == 3)
                        {
                            TodoItem a = new TodoItem();
                            a.id = item.backconfigid;
                            a.Title = item.caption;
                            a.value = item.value;
                            a.tool = item.libelletooltip;
                            lstspineditdecimal.Add(a);
                        }
                    }
                    // Hidden, unlike Collapsed, keeps the container's layout space when its list
                    // is empty.
                    if (lsttext.Count > 0)
                    {
                        lsttext1.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        lsttext1.Visibility = System.Windows.Visibility.Hidden;
                    }
                    // Raising the change after the in-place fill also refreshes bindings that read
                    // the property itself rather than the collection events.
                    OnPropertyChanged(nameof(lsttext));
                    if (lstspinEdit.Count > 0)
                    {
                        lstspinedit1.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        lstspinedit1.Visibility = System.Windows.Visibility.Hidden;
                    }
                    OnPropertyChanged(nameof(lstspinEdit));
                    if (lstbool.Count > 0)
                    {
                        lstbool1.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        lstbool1.Visibility = System.Windows.Visibility.Hidden;
                    }
                    OnPropertyChanged(nameof(lstbool));
                    if (lstspineditdecimal.Count > 0)
                    {
                        lstspineditdecimal1.Visibility = System.Windows.Visibility.Visible;
                    }
                    else
                    {
                        lstspineditdecimal1.Visibility = System.Windows.Visibility.Hidden;
                    }
                    OnPropertyChanged(nameof(lstspineditdecimal));
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Next page handler. It saves the current page first and moves on only if valider left err
        /// false.
        /// </summary>
        private void suivant(object sender, RoutedEventArgs e)
        {
            try
            {
                // valider runs before the page number changes, so it writes the page being left.
                valider(null, null);
                if (!err)
                {
                    using (var context = new departmentContext())
                    {
                        // Loads every backconfig row only to find the highest pageid. With an
                        // empty table nothing happens.
                        var bc = context.backconfigs.ToList();
                        if (bc.Count > 0)
                        {
                            // Example: pageids 1 to 7 give max 7. On page 7 the method returns; on
                            // page 3 it moves to page 4. Pages are stepped by one, so a missing
                            // pageid is still visited and simply shows no rows.
                            var max = bc.Max(x => x.pageid);
                            if (pagination == max)
                            {
                                return;
                            }
                            else
                            {
                                pagination++;
                                // Any page after the first hides the vis-bound content.
                                vis = Visibility.Hidden;
                                OnPropertyChanged(nameof(vis));
                                alllist(pagination);
                            }
                        }
                    }
                }
                // Reset even after a failed save, so the next click starts clean. The early return
                // above skips this line, but err is already false on that path.
                err = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Previous page handler. On page 1 it returns at once without saving; otherwise it saves
        /// and steps back only if the save succeeded.
        /// </summary>
        private void precedent(object sender, RoutedEventArgs e)
        {
            try
            {
                if (pagination == 1)
                {
                    return;
                }

                // Saving happens while pagination still names the current page, so that page's
                // rows are the ones written.
                valider(null, null);
                if (!err)
                {
                    pagination--;
                    // Returning to page 1 shows the vis-bound content again.
                    if (pagination == 1)
                    {
                        vis = Visibility.Visible;
                        OnPropertyChanged(nameof(vis));
                    }

                    alllist(pagination);
                }
                // A failed save leaves the page unchanged, and err is cleared for the next
                // attempt.
                err = false;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Writes the current page back in one transaction. On page 1 it writes the eight lookup
        /// settings first, then each list item's value into its row. It signals failure only
        /// through err and message boxes. The event arguments are ignored, so callers pass null.
        /// </summary>
        private void valider(object sender, RoutedEventArgs e)
        {
            try
            {
                // These locals shadow the properties and capture the current list instances for
                // the loops below.
                ObservableCollection<TodoItem> lsttext = this.lsttext;
                ObservableCollection<TodoItem> lstspinEdit = this.lstspinEdit;
                ObservableCollection<TodoItem> lstbool = this.lstbool;
                ObservableCollection<TodoItem> lstspineditdecimal = this.lstspineditdecimal;
                using (var context = new departmentContext())
                {
                    try
                    {
                        // The transaction belongs to this short-lived context, which the using
                        // block disposes on every exit, including the early returns.
                        context.Database.BeginTransaction();
                        // Lookup defaults are handled only on page 1. Other pages save just their
                        // list items.
                        if (pagination == 1)
                        {
                            try
                            {
                                // Each lookup row is found by page and tablename. When none exists
                                // it is created with fixed metadata (pageid 1, page title Géneral,
                                // typeaffichage and typevalueid 4), which keeps it out of
                                // alllist's lists.
                                var famillemybalance = context.backconfigs.Where(x => x.pageid == pagination && x.tablename == "famille").FirstOrDefault();
                                var item = lookfm.SelectedItem as famille;
                                // An empty required selection sets err and returns before
                                // SaveChanges, so nothing queued in this context is written and
                                // the caller stays on the page.
                                if (item == null)
                                {
                                    DXMessageBox.Show("famille obligatoire");
                                    err = true;
                                    return;
                                }
                                if (famillemybalance != null)
                                {
                                    // The id is stored as text, and the constructor parses it back
                                    // with Convert.ToInt64. Example: familleid 12 is stored as
                                    // "12".
                                    famillemybalance.value = item.familleid.ToString();
                                    context.backconfigs.Update(famillemybalance);
                                }
                                else
                                {
                                    backconfig famillemybalance1 = new backconfig();
                                    famillemybalance1.libelle = "famille";
                                    famillemybalance1.caption = "famille";
                                    famillemybalance1.value = item.familleid.ToString();
                                    famillemybalance1.typeaffichage = 4;
                                    famillemybalance1.typevalueid = 4;
                                    famillemybalance1.pagelibelle = "Géneral";
                                    famillemybalance1.tablename = "famille";
                                    famillemybalance1.tablelibelle = "famille";
                                    // ordreaffichage orders these rows: famille 1, sousfamille 2,
                                    // unite 3, taxefamille 4, typecommande and typecommande2 both
                                    // 5, typefacture 6, typeproduit 7.
                                    famillemybalance1.ordreaffichage = 1;
                                    famillemybalance1.pageid = 1;
                                    famillemybalance1.libelletooltip = "famille par default";
                                    context.backconfigs.Add(famillemybalance1);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Errors inside a lookup block are shown but do not set err, so
                                // the save continues with the next block.
                                DXMessageBox.Show(ex.Message);
                            }
                            try
                            {
                                var sousfamillemybalance = context.backconfigs.Where(x => x.pageid == pagination && x.tablename == "sousfamille").FirstOrDefault();
                                // The sous famille is required in the same way as the famille.
                                var item = looksousfm.SelectedItem as sousfamille;
                                if (item == null)
                                {
                                    DXMessageBox.Show("sous famille obligatoire");
                                    err = true;
                                    return;
                                }
                                if (sousfamillemybalance != null)
                                {
                                    sousfamillemybalance.value = item.sousfamilleid.ToString();
                                    context.backconfigs.Update(sousfamillemybalance);
                                }
                                else
                                {
                                    backconfig sousfamillemybalance1 = new backconfig();
                                    sousfamillemybalance1.libelle = "sousfamille";
                                    sousfamillemybalance1.caption = "sousfamille";
                                    sousfamillemybalance1.typevalueid = 4;
                                    sousfamillemybalance1.pagelibelle = "Géneral";
                                    sousfamillemybalance1.value = item.sousfamilleid.ToString();
                                    sousfamillemybalance1.typeaffichage = 4;
                                    sousfamillemybalance1.tablename = "sousfamille";
                                    sousfamillemybalance1.tablelibelle = "sousfamille";
                                    sousfamillemybalance1.ordreaffichage = 2;
                                    sousfamillemybalance1.pageid = 1;
                                    sousfamillemybalance1.libelletooltip = "sous famille par default";
                                    context.backconfigs.Add(sousfamillemybalance1);
                                }
                            }
                            catch (Exception ex)
                            {
                                DXMessageBox.Show(ex.Message);
                            }
                            // Checked after both required blocks, where each selection is normally
                            // non-null because an empty one returned earlier. If an earlier block
                            // threw before its null check, a null here throws and the outer catch
                            // sets err and rolls back.
                            var s = looksousfm.SelectedItem as sousfamille;
                            var f = lookfm.SelectedItem as famille;
                            // Example: famille 3 with a sous famille whose familleid is 5 is
                            // refused, err is set and nothing is saved.
                            if (s.familleid != f.familleid)
                            {
                                DXMessageBox.Show("famille et sous famille non compatible");
                                err = true;
                                return;
                            }
                            try
                            {
                                // Unite is required, as are taxe famille and type produit below.
                                var umybalance = context.backconfigs.Where(x => x.pageid == pagination && x.tablename == "unite").FirstOrDefault();
                                var item = lookunite.SelectedItem as unite;
                                if (item == null)
                                {
                                    DXMessageBox.Show("unite obligatoire");
                                    err = true;
                                    return;
                                }
                                if (umybalance != null)
                                {
                                    umybalance.value = item.uniteid.ToString();
                                    context.backconfigs.Update(umybalance);
                                }
                                else
                                {
                                    backconfig umybalance1 = new backconfig();
                                    umybalance1.libelle = "unite";
                                    umybalance1.caption = "unite";
                                    umybalance1.value = item.uniteid.ToString();
                                    umybalance1.typeaffichage = 4;
                                    umybalance1.typevalueid = 4;
                                    umybalance1.pagelibelle = "Géneral";
                                    umybalance1.tablename = "unite";
                                    umybalance1.tablelibelle = "unite";
                                    umybalance1.ordreaffichage = 3;
                                    umybalance1.pageid = 1;
                                    umybalance1.libelletooltip = "unite par default";
                                    context.backconfigs.Add(umybalance1);
                                }
                            }
                            catch (Exception ex)
                            {
                                DXMessageBox.Show(ex.Message);
                            }
                            try
                            {
                                var tfmybalance = context.backconfigs.Where(x => x.pageid == pagination && x.tablename == "taxefamille").FirstOrDefault();
                                // Taxe famille follows the same find-or-create and required rule.
                                var item = looktaxefamilles.SelectedItem as taxefamille;
                                if (item == null)
                                {
                                    DXMessageBox.Show("taxe famille obligatoire");
                                    err = true;
                                    return;
                                }
                                if (tfmybalance != null)
                                {
                                    tfmybalance.value = item.taxefamilleid.ToString();
                                    context.backconfigs.Update(tfmybalance);
                                }
                                else
                                {
                                    backconfig tfmybalance1 = new backconfig();
                                    tfmybalance1.libelle = "taxefamille";
                                    tfmybalance1.caption = "taxefamille";
                                    tfmybalance1.value = item.taxefamilleid.ToString();
                                    tfmybalance1.typeaffichage = 4;
                                    tfmybalance1.tablename = "taxefamille";
                                    tfmybalance1.tablelibelle = "taxefamille";
                                    tfmybalance1.ordreaffichage = 4;
                                    tfmybalance1.libelletooltip = "taxefamille par default";
                                    tfmybalance1.typevalueid = 4;
                                    tfmybalance1.pageid = 1;
                                    tfmybalance1.pagelibelle = "Géneral";
                                    context.backconfigs.Add(tfmybalance1);
                                }
                            }
                            catch (Exception ex)
                            {
                                DXMessageBox.Show(ex.Message);
                            }

                            try
                            {
                                var tfmybalance = context.backconfigs.Where(x => x.pageid == pagination && x.tablename == "typeproduit").FirstOrDefault();
                                // Type produit is the last required lookup.
                                var item = looktypeproduit.SelectedItem as typeproduit;
                                if (item == null)
                                {
                                    DXMessageBox.Show("type produit obligatoire");
                                    err = true;
                                    return;
                                }
                                if (tfmybalance != null)
                                {
                                    tfmybalance.value = item.typeproduitid.ToString();
                                    context.backconfigs.Update(tfmybalance);
                                }
                                else
                                {
                                    backconfig tfmybalance1 = new backconfig();
                                    tfmybalance1.libelle = "typeproduit";
                                    tfmybalance1.caption = "typeproduit";
                                    tfmybalance1.value = item.typeproduitid.ToString();
                                    tfmybalance1.typeaffichage = 4;
                                    tfmybalance1.tablename = "typeproduit";
                                    tfmybalance1.tablelibelle = "typeproduit";
                                    tfmybalance1.ordreaffichage = 7;
                                    tfmybalance1.pageid = 1;
                                    tfmybalance1.libelletooltip = "typeproduit par default";
                                    tfmybalance1.typevalueid = 4;
                                    tfmybalance1.pagelibelle = "Géneral";
                                    context.backconfigs.Add(tfmybalance1);
                                }
                            }
                            catch (Exception ex)
                            {
                                DXMessageBox.Show(ex.Message);
                            }

                            //commande 
                            try
                            {
                                // typecommande, typecommande2 and typefacture are optional: an
                                // empty lookup is stored as "0" instead of stopping the save.
                                var tfmybalance = context.backconfigs.Where(x => x.pageid == pagination && x.tablename == "typecommande").FirstOrDefault();
                                var item = looktypecommand.SelectedItem as typecommande;
                                if (tfmybalance != null)
                                {
                                    if (item == null)
                                    {
                                        tfmybalance.value = "0";
                                    }
                                    else
                                    {
                                        tfmybalance.value = item.typecommandeid.ToString();
                                    }
                                    context.backconfigs.Update(tfmybalance);
                                }
                                else
                                {
                                    backconfig tfmybalance1 = new backconfig();
                                    tfmybalance1.libelle = "typecommande";
                                    tfmybalance1.caption = "typecommande";
                                    if (item == null)
                                    {
                                        tfmybalance1.value = "0";
                                    }
                                    else
                                    {
                                        tfmybalance1.value = item.typecommandeid.ToString();
                                    }
                                    tfmybalance1.typeaffichage = 4;
                                    tfmybalance1.tablename = "typecommande";
                                    tfmybalance1.tablelibelle = "typecommande";
                                    tfmybalance1.ordreaffichage = 5;
                                    tfmybalance1.pageid = 1;
                                    tfmybalance1.libelletooltip = "typecommande par default";
                                    tfmybalance1.typevalueid = 4;
                                    tfmybalance1.pagelibelle = "Géneral";
                                    context.backconfigs.Add(tfmybalance1);
                                }
                            }
                            catch (Exception ex)
                            {
                                DXMessageBox.Show(ex.Message);
                            }
                            //typecommande2
                            try
                            {

                                var tfmybalance = context.backconfigs.Where(x => x.pageid == pagination && x.tablename == "typecommande2").FirstOrDefault();
                                // The second type commande lookup is saved under its own
                                // tablename, typecommande2.
                                var item = looktypecommande2.SelectedItem as typecommande;
                                if (tfmybalance != null)
                                {
                                    if (item == null)
                                    {
                                        tfmybalance.value = "0";
                                    }
                                    else
                                    {
                                        tfmybalance.value = item.typecommandeid.ToString();
                                    }
                                    context.backconfigs.Update(tfmybalance);
                                }
                                else
                                {
                                    backconfig tfmybalance1 = new backconfig();
                                    // The new row's libelle and caption are typecommande2id while
                                    // its tablename is typecommande2. Both this method and the
                                    // constructor find it by tablename.
                                    tfmybalance1.libelle = "typecommande2id";
                                    tfmybalance1.caption = "typecommande2id";
                                    if (item == null)
                                    {
                                        tfmybalance1.value = "0";
                                    }
                                    else
                                    {
                                        tfmybalance1.value = item.typecommandeid.ToString();
                                    }
                                    tfmybalance1.typeaffichage = 4;
                                    tfmybalance1.tablename = "typecommande2";
                                    tfmybalance1.tablelibelle = "typecommande2";
                                    tfmybalance1.ordreaffichage = 5;
                                    tfmybalance1.pageid = 1;
                                    tfmybalance1.libelletooltip = "typecommande2id par default";
                                    tfmybalance1.typevalueid = 4;
                                    tfmybalance1.pagelibelle = "Géneral";
                                    context.backconfigs.Add(tfmybalance1);
                                }
                            }
                            catch (Exception ex)
                            {
                                DXMessageBox.Show(ex.Message);
                            }
                            //typefacture
                            try
                            {
                                var tfmybalance = context.backconfigs.Where(x => x.pageid == pagination && x.tablename == "typefacture").FirstOrDefault();
                                // Type facture is optional and is saved the same way.
                                var item = looktypefacture.SelectedItem as typefacture;
                                if (tfmybalance != null)
                                {
                                    if (item == null)
                                    {
                                        tfmybalance.value = "0";
                                    }
                                    else
                                    {
                                        tfmybalance.value = item.typefactureid.ToString();
                                    }
                                    context.backconfigs.Update(tfmybalance);
                                }
                                else
                                {
                                    backconfig tfmybalance1 = new backconfig();
                                    tfmybalance1.libelle = "typefacture";
                                    tfmybalance1.caption = "typefacture";
                                    if (item == null)
                                    {
                                        tfmybalance1.value = "0";
                                    }
                                    else
                                    {
                                        tfmybalance1.value = item.typefactureid.ToString();
                                    }
                                    tfmybalance1.typeaffichage = 4;
                                    tfmybalance1.tablename = "typefacture";
                                    tfmybalance1.tablelibelle = "typefacture";
                                    tfmybalance1.ordreaffichage = 6;
                                    tfmybalance1.pageid = 1;
                                    tfmybalance1.libelletooltip = "typefacture par default";
                                    tfmybalance1.typevalueid = 4;
                                    tfmybalance1.pagelibelle = "Géneral";
                                    context.backconfigs.Add(tfmybalance1);
                                }
                            }
                            catch (Exception ex)
                            {
                                DXMessageBox.Show(ex.Message);
                            }
                        }
                        // Each item's row is found by page and backconfigid. If the row is gone, v
                        // is null, the assignment throws, and the outer catch sets err and rolls
                        // back.
                        foreach (TodoItem item in lsttext)
                        {
                            var v = context.backconfigs.Where(x => x.pageid == pagination && x.backconfigid == item.id).FirstOrDefault();
                            v.value = item.value;
                            context.backconfigs.Update(v);
                        }
                        // When a row sits in two lists, both loops update the same tracked entity,
                        // so the later loop's value is kept. Only lsttext can overlap with another
                        // list. Example: a row with typeaffichage 0 and typevalueid 1 keeps the
                        // lstspinEdit value.
                        foreach (TodoItem item in lstspinEdit)
                        {
                            var v = context.backconfigs.Where(x => x.pageid == pagination && x.backconfigid == item.id).FirstOrDefault();
                            v.value = item.value;
                            context.backconfigs.Update(v);
                        }
                        foreach (TodoItem item in lstbool)
                        {
                            var v = context.backconfigs.Where(x => x.pageid == pagination && x.backconfigid == item.id).FirstOrDefault();
                            v.value = item.value;
                            context.backconfigs.Update(v);
                        }
                        foreach (TodoItem item in lstspineditdecimal)
                        {
                            var v = context.backconfigs.Where(x => x.pageid == pagination && x.backconfigid == item.id).FirstOrDefault();
                            v.value = item.value;
                            context.backconfigs.Update(v);
                        }
                        context.Database.CommitTransaction();
                        // SaveChanges writes every Update and Add queued above, and err stays
                        // false on this path.
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        // On any failure in this block the error is shown, err is set so the
                        // caller stays on the page, and the transaction is rolled back.
                        err = true;
                        DXMessageBox.Show(ex.Message);
                        context.Database.RollbackTransaction();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached only when something outside the inner block fails, such as creating the
                // context. err is not set on this path.
                DXMessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Message handler that jumps to the page whose id is in PageName; for example, "3" loads
        /// page 3. It does not call valider or change vis or the button colours. It returns true
        /// even when parsing fails, after showing the error.
        /// </summary>
        private object ReceiveMessage(GoToPageMessage action)
        {
            try
            {
                // A non-numeric PageName throws FormatException here, and pagination stays
                // unchanged.
                int page = (int)Convert.ToInt64(action.PageName);
                this.pagination = page;
                alllist(page);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
            return true;
        }

        #endregion


        #region
        /// <summary>
        /// Page button handler. It maps the clicked button's text to a page id and highlights that
        /// button, then saves the current page. The new page is loaded only if the save succeeded.
        /// </summary>
        private void NavButton_Click_1(object sender, EventArgs e)
        {
            try
            {
                // A sender that is not a NavButton, or Content that is not a string, leaves s
                // null, and the Equals call below throws into the catch.
                var s = ((sender as DevExpress.Xpf.Navigation.NavButton).Content) as string;
                // Each branch overwrites s with its page number, so the later tests cannot match
                // again. Labels map as Géneral to 1 (button gen), Géneral 2 to 2 (button Géneral),
                // Stock 3, Production 4, Balance 5, Import 6, Impression 7.
                if (s.Equals("Géneral"))
                {
                    gen.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#1F4788");
                    Géneral.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Stock.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Production.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Balance.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Import.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Impression.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    s = "1";
                }
                // The button named Géneral carries the label "Géneral 2" and stands for page 2.
                if (s.Equals("Géneral 2"))
                {
                    Géneral.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#1F4788");
                    gen.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Stock.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Production.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Balance.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Import.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Impression.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    s = "2";
                }
                if (s.Equals("Stock"))
                {
                    Stock.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#1F4788");
                    Géneral.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    gen.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Production.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Balance.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Import.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Impression.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    s = "3";
                }
                if (s.Equals("Production"))
                {
                    Production.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#1F4788");
                    Géneral.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Stock.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Impression.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Balance.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Import.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    gen.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    s = "4";
                }
                if (s.Equals("Balance"))
                {
                    Balance.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#1F4788");
                    Géneral.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Stock.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Production.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    gen.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Import.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Impression.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    s = "5";
                }
                if (s.Equals("Import"))
                {
                    Import.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#1F4788");
                    Géneral.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Stock.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Production.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Balance.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    gen.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Impression.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    s = "6";
                }
                if (s.Equals("Impression"))
                {
                    Impression.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#1F4788");
                    Géneral.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Stock.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Production.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Balance.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    Import.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    gen.Background = (SolidColorBrush)new BrushConverter().ConvertFrom("#89C4F4");
                    s = "7";
                }
                // A label that matches no branch reaches this line unchanged and fails to parse,
                // so nothing is saved or loaded.
                int page = (int)Convert.ToInt64(s);
                // The new button is already highlighted at this point, while valider still saves
                // the page being left because pagination has not changed yet.
                valider(null, null);
                if (err)
                {
                    err = false;
                    return;
                }
                // pagination changes only after a successful save.
                pagination = page;
                // vis is Visible only when the target is page 1, the page that holds the lookups.
                if (pagination == 1)
                {
                    vis = Visibility.Visible;
                    OnPropertyChanged(nameof(vis));
                }
                else
                {
                    vis = Visibility.Hidden;
                    OnPropertyChanged(nameof(vis));
                }
                alllist(page);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        #endregion
        #region change filter
        /// <summary>
        /// When the famille changes, this keeps the sous famille consistent. If none is selected,
        /// or the selected one belongs to another famille, the first sous famille of the new
        /// famille is chosen, or null if it has none.
        /// </summary>
        private void lookfm_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var context = new departmentContext())
                {
                    if (lookfm.SelectedItem != null)
                    {
                        var item = lookfm.SelectedItem as famille;
                        var yy = looksousfm.SelectedItem as sousfamille;
                        if (yy != null)
                        {
                            if (yy.familleid != item.familleid)
                            {
                                // The candidates come from mycontext, the same context that fed
                                // the sousfamilles item source, so its tracked instances are
                                // returned.
                                ObservableCollection<sousfamille> oc = new ObservableCollection<sousfamille>(mycontext.sousfamilles.Where(x => x.familleid == item.familleid).ToList());
                                // If setting this raises looksousfm_SelectedIndexChanged, that
                                // handler finds the famille ids equal and changes nothing, so the
                                // two handlers do not loop.
                                looksousfm.SelectedItem = oc.FirstOrDefault();
                            }
                        }
                        else
                        {
                            // With no sous famille chosen yet, the first one of the famille is
                            // picked so the pair starts consistent.
                            ObservableCollection<sousfamille> oc = new ObservableCollection<sousfamille>(mycontext.sousfamilles.Where(x => x.familleid == item.familleid).ToList());
                            looksousfm.SelectedItem = oc.FirstOrDefault();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Mirror of lookfm_SelectedIndexChanged: choosing a sous famille selects its parent
        /// famille when no famille is selected or the selected one differs. Example: picking a sous
        /// famille with familleid 5 while famille 3 is selected switches the famille lookup to 5.
        /// </summary>
        private void looksousfm_SelectedIndexChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                using (var context = new departmentContext())
                {
                    if (looksousfm.SelectedItem != null)
                    {
                        var item = looksousfm.SelectedItem as sousfamille;
                        var yy = lookfm.SelectedItem as famille;
                        if (yy != null)
                        {
                            if (yy.familleid != item.familleid)
                            {
                                // FirstOrDefault gives the famille with that id, or null if none
                                // exists, which clears the famille selection.
                                ObservableCollection<famille> oc = new ObservableCollection<famille>(mycontext.familles.Where(x => x.familleid == item.familleid).ToList());
                                lookfm.SelectedItem = oc.FirstOrDefault();
                            }
                        }
                        else
                        {
                            ObservableCollection<famille> oc = new ObservableCollection<famille>(mycontext.familles.Where(x => x.familleid == item.familleid).ToList());
                            lookfm.SelectedItem = oc.FirstOrDefault();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
