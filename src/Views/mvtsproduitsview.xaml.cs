/*
 * Shows product stock movements (mvtsproduits) for a chosen filter in a DevExpress grid, with the
 * grid layout read from a saved masterview configuration. The control is its own DataContext, and
 * its lookup properties load families, sub-families, categories, sites, products, clients and
 * suppliers from one lazily created departmentContext. Filtrer opens a dialog whose choices feed
 * Consulter. Consulter turns those choices into a filterproduit, awaits
 * ProduitService.Getmvtsproduits, deserializes the JSON reply and replaces detmvtsproduits, sorted
 * by date. When the grid loads, loadgrid2 applies the columns, summaries and sort order of the
 * view picked in the constructor, and after that any change to Myviewid broadcasts a refresh
 * message; btprint1_Click prints the rows the grid currently shows through a named report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Input.Manipulations;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using Galvalia.Model;
using Galvalia.Services;
using System.Windows.Media;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Core;
using System.IO;
using DevExpress.Xpf.Editors;
using Galvalia.ViewModels;
using DevExpress.Xpf.Grid;
using System.Windows.Controls.Primitives;
using Syncfusion.Windows.Controls;
using System.Drawing.Printing;
using DevExpress.Mvvm;
using Newtonsoft.Json;
using System.Windows.Media.Effects;
using System.Net.Mail;
using MimeKit;
using MimeKit.Text;
using MailKit.Net.Smtp;
using MailKit.Security;
using System.Net.Mime;
using DevExpress.Mvvm.DataAnnotations;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour mvtsproduitsview.xaml
    /// </summary>
    public partial class mvtsproduitsView : UserControl, INotifyPropertyChanged
    {


        #region "Declaration Context and localized Variable "
        /// <summary>
        /// Backing field for mycontext; the getter creates a departmentContext on first read, and
        /// every lookup, masterview query and product search in this control then shares that one
        /// instance.
        /// </summary>
        private departmentContext _context;
        public departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        /// <summary>
        /// Progress state written by the background-worker handlers and exposed to bindings through
        /// CurrentProgress and ProgressVisibility.
        /// </summary>
        private int _currentProgress;
        private bool _ProgressVisibility;

        /// <summary>
        /// Filter selections from the filter dialog; they hold the picked entity objects, and
        /// Consulter casts them back to famille, sousfamille, category and category4 to read their
        /// ids.
        /// </summary>
        private ObservableCollection<object> selectedfamilles;
        private ObservableCollection<object> selectedsousfamilles;
        private ObservableCollection<object> selectedcategorys;
        private ObservableCollection<object> selectedcategory4s;
        private produit _SelectedProduct;
        private fournisseur _SelectedFournisseur;
        private List<object> selectedsites;

        /// <summary>
        /// Result rows bound to the grid; Consulter replaces this field with a new collection and
        /// then raises detmvtsproduits.
        /// </summary>
        private ObservableCollection<mvtsproduits> _detmvtsproduits;

        /// <summary>
        /// Id of the masterview whose column layout is applied to the grid.
        /// </summary>
        private int _Myviewid;
        private masterview _Selectedview;
        private List<masterview> _view;
        /// <summary>
        /// Stays null until loadgrid2 first runs; it then marks that the columns have already been
        /// applied.
        /// </summary>
        private DevExpress.Xpf.Grid.GridControl mygrid;
        private bool _ISBUSY = true;
        private ObservableCollection<site> _sites;
        private ObservableCollection<category> _categorys;
        private ObservableCollection<category4> _category4s;
        private ObservableCollection<sousfamille> _sousfamilles;
        private ObservableCollection<famille> _familles;
        private readonly BackgroundWorker worker;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Stays true until loadgrid2 has run once, so Myviewid changes made by the constructor
        /// send no refresh message.
        /// </summary>
        bool _is_first = true;
        /// <summary>
        /// Second condition for Myviewid to broadcast a refresh; nothing in this control changes it
        /// from true.
        /// </summary>
        bool refrechcolumns = true;
        #endregion

        /// <summary>
        /// Raises PropertyChanged for the given name, but only when a handler is attached.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region "localized local variable"
        private ObservableCollection<client> _LookUpclients = new ObservableCollection<client>();
        private ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        private ObservableCollection<produit> _LookUpproduits = new ObservableCollection<produit>();

        #endregion

        #region "LocalyzedLookUpTables"
        /// <summary>
        /// Each read queries the context again through client.GetclientInfo and wraps the result in
        /// a new collection. The setter fills a backing field that this getter does not read. Any
        /// exception is swallowed and returns null.
        /// </summary>
        public ObservableCollection<client> LookUpclients
        {
            get
            {
                try
                {
                    return new ObservableCollection<client>(client.GetclientInfo(mycontext.clients));
                }
                catch (Exception ex) { }

                return null;
            }
            set
            {
                _LookUpclients = value;
                RaisePropertyChanged("LookUpclients");
            }
        }
        /// <summary>
        /// Follows the same pattern as LookUpclients: it is rebuilt from mycontext.fournisseurs
        /// through GetfournisseurInfo on each read and returns null on any exception.
        /// </summary>
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {
                    return new ObservableCollection<fournisseur>(fournisseur.GetfournisseurInfo(mycontext.fournisseurs));
                }
                catch (Exception ex) { }

                return null;
            }
            set
            {
                _LookUpfournisseurs = value;
                RaisePropertyChanged("LookUpfournisseurs");
            }
        }
        /// <summary>
        /// Product list for the filter dialog, rebuilt from mycontext.produits through
        /// GetProduitInfo2 on each read; returns null on any exception.
        /// </summary>
        public ObservableCollection<produit> LookUpproduits
        {
            get
            {
                try
                {
                    return new ObservableCollection<produit>(Galvalia.Model.produit.GetProduitInfo2(mycontext.produits));
                }
                catch (Exception ex) { }

                return null;
            }
            set
            {
                _LookUpproduits = value;
                RaisePropertyChanged("LookUpproduits");
            }
        }


        #endregion
        /// <summary>
        /// Busy window shown during the service call; Consulter replaces it with a new instance on
        /// each run.
        /// </summary>
        productupdateIndicator Progressindicator = new productupdateIndicator();
        /// <summary>
        /// Loads the XAML and picks the initial view: the first masterview flagged isdefault,
        /// otherwise the first flagged standard. With neither, Myviewid stays 0. Any exception here
        /// is swallowed so the control still builds.
        /// </summary>
        public mvtsproduitsView()
        {
            try
            {
                this.InitializeComponent();
                // Binding to the control itself lets the XAML reach these properties and the
                // [Command] methods directly.
                this.DataContext = this;
                // Lookupviews queries the database on each read, so this line and the fallback
                // below each run a query; a null list from a failed query leaves item null.
                var item = Lookupviews?.Where(x => x.isdefault).FirstOrDefault();
                if (item != null)
                {
                    Myviewid = item.masterviewid;
                }
                else
                {
                    var item1 = Lookupviews?.Where(x => x.standard).FirstOrDefault();
                    if (item1 != null)
                    {
                        Myviewid = item1.masterviewid;
                        RaisePropertyChanged("Myviewid");
                    }
                }

            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Set while Consulter runs; a call that finds it set returns at once.
        /// </summary>
        bool isloading = false;
        private readonly ICommand instigateWorkCommand;

        public ICommand InstigateWorkCommand
        {
            get { return instigateWorkCommand; }
        }



        /// <summary>
        /// When the background work ends, resets progress to 0, hides the progress indicator and
        /// marks the control free; the catch only re-raises ISBUSY.
        /// </summary>
        private void Worker_RunWorkerCompleted(object sender,
           RunWorkerCompletedEventArgs e)
        {
            try
            {
                _ProgressVisibility = false;
                RaisePropertyChanged("ProgressVisibility");
                CurrentProgress = 0;
                RaisePropertyChanged("CurrentProgress");
                this._ISBUSY = true;
                RaisePropertyChanged("ISBUSY");
            }
            catch (Exception ex)
            {
                this.ISBUSY = true;
                RaisePropertyChanged("ISBUSY");
            }
        }

        private static object SyncRoot = new object();
        private static ProgressDialog pb = null;
        /// <summary>
        /// The getter derives the value from the worker (true when there is no worker or it is
        /// idle), so the field written by the setter does not change what bindings read.
        /// </summary>
        public bool ISBUSY
        {
            get
            {
                return worker == null || !worker.IsBusy;
            }
            set
            {
                if (_ISBUSY != value)
                {
                    _ISBUSY = value;
                    RaisePropertyChanged("ISBUSY");
                }
            }
        }
        public int CurrentProgress
        {
            get { return this._currentProgress; }
            private set
            {
                if (this._currentProgress != value)
                {
                    this._currentProgress = value;
                    this.RaisePropertyChanged("CurrentProgress");
                }
            }
        }
        public bool ProgressVisibility
        {
            get { return this._ProgressVisibility; }
            private set
            {
                if (this._ProgressVisibility != value)
                {
                    this._ProgressVisibility = value;
                    this.RaisePropertyChanged("ProgressVisibility");
                }
            }
        }
        /// <summary>
        /// Forwards the worker's percentage to CurrentProgress, which raises a change only when the
        /// value differs.
        /// </summary>
        private void ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            this.CurrentProgress = e.ProgressPercentage;
        }


        /// <summary>
        /// Null and empty selections are both stored as null, so Consulter only has to test the
        /// field against null to know whether a family filter is set.
        /// </summary>
        public ObservableCollection<object> Selectedfamilles
        {
            get { return this.selectedfamilles; }
            set
            {
                if (value == null || value.Count() == 0)
                {
                    this.selectedfamilles = null;
                    this.RaisePropertyChanged("Selectedfamilles");
                    return;
                }
                if (value.Count() != 0)
                {

                    this.selectedfamilles = value;
                    this.RaisePropertyChanged("Selectedfamilles");
                }
            }
        }
        public ObservableCollection<object> Selectedsousfamilles
        {
            get { return this.selectedsousfamilles; }
            set
            {
                if (value == null || value.Count() == 0)
                {
                    this.selectedsousfamilles = null;
                    this.RaisePropertyChanged("Selectedsousfamilles");
                    return;
                }
                if (value.Count() != 0)
                {

                    this.selectedsousfamilles = value;
                    this.RaisePropertyChanged("Selectedsousfamilles");
                }
            }
        }
        /// <summary>
        /// Unlike the other selection setters, this one ignores a non-null empty collection and
        /// keeps the previous value. Filtrer turns an empty dialog selection into null before
        /// assigning, so clearing still works from the dialog.
        /// </summary>
        public ObservableCollection<object> Selectedcategorys
        {
            get { return this.selectedcategorys; }
            set
            {
                if (value == null)
                {
                    this.selectedcategorys = value;
                    this.RaisePropertyChanged("Selectedcategorys");
                    return;
                }
                if (value.Count() != 0)
                {

                    this.selectedcategorys = value;
                    this.RaisePropertyChanged("Selectedcategorys");
                }
            }
        }
        /// <summary>
        /// Follows the same rule as Selectedfamilles: null or empty is stored as null.
        /// </summary>
        public ObservableCollection<object> Selectedcategory4s
        {
            get { return this.selectedcategory4s; }
            set
            {
                if (value == null || value.Count() == 0)
                {
                    this.selectedcategory4s = null;
                    this.RaisePropertyChanged("Selectedcategory4s");
                    return;
                }
                if (value.Count() != 0)
                {

                    this.selectedcategory4s = value;
                    this.RaisePropertyChanged("Selectedcategory4s");
                }
            }
        }


        /// <summary>
        /// Uses reference comparison, so assigning the same object raises nothing.
        /// </summary>
        public produit SelectedProduct
        {
            get { return _SelectedProduct; }
            set
            {
                if (_SelectedProduct == value)
                {
                    return;
                }
                _SelectedProduct = value;
                RaisePropertyChanged("SelectedProduct");
            }
        }
        public fournisseur SelectedFournisseur
        {
            get { return _SelectedFournisseur; }
            set
            {
                if (_SelectedFournisseur == value)
                {
                    return;
                }
                _SelectedFournisseur = value;
                RaisePropertyChanged("SelectedFournisseur");
            }
        }
        /// <summary>
        /// Consulter reads these as site objects to build the site id list, and the print handler
        /// reads the first one's label.
        /// </summary>
        public List<object> Selectedsites
        {
            get { return this.selectedsites; }
            set { this.selectedsites = value; RaisePropertyChanged("Selectedsites"); }
        }
        public virtual long? Myproduitid { get; set; }
        public virtual long? Myfournisseurid { get; set; }
        public ObservableCollection<mvtsproduits> detmvtsproduits
        {
            get
            {
                try { return _detmvtsproduits; } catch (Exception ex) { }
                return null;
            }
            set { this._detmvtsproduits = value; RaisePropertyChanged("detmvtsproduits"); }
        }
        /// <summary>
        /// Every assignment raises Myviewid. Once loadgrid2 has run, it also sends the string
        /// "Myviewrefrech" through the DevExpress Messenger to whatever listens for it.
        /// </summary>
        public int Myviewid
        {
            get { return _Myviewid; }
            set
            {
                _Myviewid = value;
                RaisePropertyChanged("Myviewid");
                if (!_is_first && refrechcolumns)
                {
                    Messenger.Default.Send("Myviewrefrech");
                }
            }
        }
        public masterview Selectedview
        {
            get { return _Selectedview; }
            set
            {
                _Selectedview = value;
                RaisePropertyChanged("Selectedview");
            }
        }
        /// <summary>
        /// Loads the saved views registered for "mvtsproduitsView" on every read, so a value given
        /// to the setter is overwritten by the next read. Returns null on failure.
        /// </summary>
        public List<masterview> Lookupviews
        {
            get
            {
                try
                {
                    _view = mydbinit.GetListMasterview("mvtsproduitsView", mycontext);

                    return _view;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set { this._view = value; RaisePropertyChanged("Lookupviews"); }
        }
        /// <summary>
        /// Bound as a command and called from gridControl_Loaded. It applies the view layout only
        /// on the first call, while mygrid is still null. It also clears _is_first, so every later
        /// Myviewid change broadcasts a refresh. Errors are shown in a message box.
        /// </summary>
        [Command]
        public void loadgrid2(object obj)
        {
            try
            {
                if (mygrid == null)
                {
                    mygrid = gridControl;
                    Affectcolumns(gridControl, Myviewid, "mvtsproduitsView");
                }
                _is_first = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        public virtual List<Column> Columns { get; set; }
        /// <summary>
        /// Applies one saved masterview to a grid: search panel, filter row, total row, columns,
        /// summaries and sort order. Any exception is swallowed, which leaves in place whatever
        /// parts were already applied. Summary items are appended to TotalSummary rather than
        /// replacing it, so loadgrid2 calls this only once per control.
        /// </summary>
        public void Affectcolumns(DevExpress.Xpf.Grid.GridControl griddata, int viewid, string classename)
        {
            try
            {

                // Reads the view by class name and id; a null result leaves the grid as it is.
                masterview zview = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (zview != null)
                {
                    // The search panel is shown only when allowfiltermulticolumn is true; false or
                    // null hides it.
                    griddata.View.ShowSearchPanelMode = zview.allowfiltermulticolumn == true ? DevExpress.Xpf.Grid.ShowSearchPanelMode.Always : DevExpress.Xpf.Grid.ShowSearchPanelMode.Never;

                    // Maps the position code: 0 centres the panel, 1 stretches it, 2 aligns it
                    // right, and any other value, for example 3, aligns it left.
                    griddata.View.SearchPanelHorizontalAlignment = zview.filtermulticolumnposition == 0 ? System.Windows.HorizontalAlignment.Center : zview.filtermulticolumnposition == 1 ? System.Windows.HorizontalAlignment.Stretch : zview.filtermulticolumnposition == 2 ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left;
                    (griddata.View as DevExpress.Xpf.Grid.TableView).ShowAutoFilterRow = zview.hidefilterrow == false ? true : false;
                    (griddata.View as DevExpress.Xpf.Grid.TableView).ShowTotalSummary = zview.showsummary == true ? true : false;
                    // Passed as the last Column argument for every column type except Boolean,
                    // which always gets false.
                    var criteria = zview.showcriteria;

                    // Only the visible detail rows of this view become columns, in ordree order.
                    // AsNoTracking keeps these rows out of the shared context's change tracker.
                    var xresult = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    List<Column> allmycolumns = new List<Column>();

                    foreach (var xvar in xresult)
                    {
                        // The coltype string chooses the field type; any type not matched below,
                        // such as System.String or System.Int32, falls through to a string column.
                        if (xvar.coltype == "System.Int64")
                        {
                            allmycolumns.Add(new Column(xvar.libelle, xvar.caption, FieldTypes.Int, xvar.displayformat, xvar.largeur, xvar.minlargeur, xvar.maxlargeur, xvar.istotal, criteria));
                        }
                        else if (xvar.coltype == "System.Decimal")
                        {
                            // Decimal columns with no display format of their own get a default
                            // pattern with three decimal places.
                            allmycolumns.Add(new Column(xvar.libelle, xvar.caption, FieldTypes.Decimal, string.IsNullOrEmpty(xvar.displayformat) ? "{0:### ### ##0.000}" : xvar.displayformat, xvar.largeur, xvar.minlargeur, xvar.maxlargeur, xvar.istotal, criteria));
                        }
                        else if (xvar.coltype == "System.Boolean")
                        {
                            // Boolean columns are never totalled and get false for the criteria
                            // argument, whatever the view says.
                            allmycolumns.Add(new Column(xvar.libelle, xvar.caption, FieldTypes.Bool, xvar.displayformat, xvar.largeur, xvar.minlargeur, xvar.maxlargeur, false, false));
                        }
                        else if (xvar.coltype == "System.DateTime")
                        {
                            // Dates with no format show as day/month/year, and date columns are
                            // never totalled.
                            allmycolumns.Add(new Column(xvar.libelle, xvar.caption, FieldTypes.Date, string.IsNullOrEmpty(xvar.displayformat) ? "dd/MM/yyyy" : xvar.displayformat, xvar.largeur, xvar.minlargeur, xvar.maxlargeur, false, criteria));
                        }
                        else
                        {
                            allmycolumns.Add(new Column(xvar.libelle, xvar.caption, FieldTypes.String, xvar.displayformat, xvar.largeur, xvar.minlargeur, xvar.maxlargeur, xvar.istotal, criteria));
                        }
                    }
                    this.Columns = allmycolumns;

                    // With the total row on, the first non-total column gets a row Count, and each
                    // column flagged istotal gets a Sum formatted with its Mask. For example,
                    // columns date, produit and quantite (with only quantite flagged) give a count
                    // under date and a sum under quantite.
                    if (zview.showsummary == true)
                    {
                        var defaultvariable = allmycolumns.Where(x => !x.Istotal).FirstOrDefault();
                        if (defaultvariable != null)
                        {
                            griddata.TotalSummary.Add(

                                new GridSummaryItem()
                                {
                                    SummaryType = DevExpress.Data.SummaryItemType.Count,
                                    FieldName = defaultvariable.FieldName,
                                    DisplayFormat = "{0}"
                                }
                                );
                        }
                        foreach (var xvar in allmycolumns.Where(x => x.Istotal))
                        {

                            griddata.TotalSummary.Add(
                                new GridSummaryItem()
                                {
                                    SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                    FieldName = xvar.FieldName,
                                    DisplayFormat = xvar.Mask,
                                });
                        }


                    }
                    // Sorting is rebuilt only when the view allows it and has masterviewtrie rows.
                    // The existing sort is cleared first, then the rows are added in ordree order
                    // as primary, secondary and further keys.
                    if (zview.allowSorting == true)
                    {
                        var itemsort = zview.masterviewtrie;
                        if (itemsort != null)
                        {
                            griddata.ClearSorting();
                            foreach (var xvar in itemsort.OrderBy(x => x.ordree).ToList())
                            {
                                // Any tritype other than exactly "Ascending" sorts descending.
                                GridSortInfo xgr = new GridSortInfo(xvar.libelle, xvar.tritype == "Ascending" ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending);
                                griddata.SortInfo.Add(xgr);
                            }
                        }
                    }

                    // Pins the first grid column to the left edge so it stays visible during
                    // horizontal scrolling.
                    if (griddata.Columns.Count > 0)
                    {
                        griddata.Columns[0].Fixed = DevExpress.Xpf.Grid.FixedStyle.Left;
                    }
                    RaisePropertyChanged("Columns");
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Like the other table lookups below, this getter copies the whole context table into a
        /// new collection on every read and returns null if the query throws. The setter stores a
        /// value that the getter never reads back.
        /// </summary>
        public ObservableCollection<site> sites
        {
            get
            {
                try
                {
                    _sites = new ObservableCollection<site>(mycontext.sites);
                    return _sites;
                }
                catch (Exception ex) { }

                return null;
            }
            set
            {
                this._sites = value;
                RaisePropertyChanged("sites");
            }


        }
        public ObservableCollection<category> categorys
        {
            get
            {
                try
                {
                    _categorys = new ObservableCollection<category>(mycontext.categories);
                    return _categorys;
                }
                catch (Exception ex) { }

                return null;
            }
            set
            {
                this._categorys = value;
                RaisePropertyChanged("categorys");
            }


        }
        public ObservableCollection<category4> category4s
        {
            get
            {
                try
                {
                    _category4s = new ObservableCollection<category4>(mycontext.categories4);
                    return _category4s;
                }
                catch (Exception ex) { }

                return null;
            }
            set
            {
                this._category4s = value;
                RaisePropertyChanged("category4s");
            }


        }
        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {
                try
                {
                    _sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles);
                    return _sousfamilles;
                }
                catch (Exception ex) { }

                return null;
            }
            set
            {
                this._sousfamilles = value;
                RaisePropertyChanged("sousfamilles");
            }


        }
        public ObservableCollection<famille> familles
        {
            get
            {
                try
                {
                    _familles = new ObservableCollection<famille>(mycontext.familles);
                    return _familles;
                }
                catch (Exception ex) { }

                return null;
            }
            set
            {
                this._familles = value;
                RaisePropertyChanged("familles");
            }


        }

        /// <summary>
        /// Period filter sent to the service as datedebut and datefin; the print handler may fill
        /// both from the data.
        /// </summary>
        public virtual DateTime? datedebut { get; set; }
        public virtual DateTime? datefin { get; set; }
        public virtual DateTime? heuredebut { get; set; }
        public virtual DateTime? heurefin { get; set; }
        /// <summary>
        /// Readable summary of the active filter, built by Consulter.
        /// </summary>
        public string CurrentFiltre { get; set; }
        /// <summary>
        /// Opens the filter dialog preloaded with the lookups and the current selections (the
        /// client slot gets null). On OK, the dialog's selections replace the current ones and the
        /// query runs at once. Errors are shown in a message box.
        /// </summary>
        [Command]
        public void Filtrer()
        {
            try
            {
                journalproduitfilter1 skdialog = new journalproduitfilter1(LookUpproduits, LookUpclients, LookUpfournisseurs, familles, sousfamilles,SelectedProduct,null,SelectedFournisseur, Selectedfamilles,Selectedsousfamilles, categorys, category4s, Selectedcategorys, Selectedcategory4s);
                if (skdialog.ShowDialog() == true)
                {

                    SelectedProduct = (produit)skdialog.lookproduct.SelectedItem;
                    SelectedFournisseur = (fournisseur)skdialog.lookfournisseur.SelectedItem;
                    Selectedfamilles= skdialog.Lookfamille.SelectedItems;
                    Selectedsousfamilles = skdialog.Looksousfamille.SelectedItems;
                    // Empty multi-selections become null so that Consulter treats them as no
                    // filter.
                    Selectedcategorys = skdialog.Lookrayon.SelectedItems == null || skdialog.Lookrayon.SelectedItems.Count == 0 ? null : skdialog.Lookrayon.SelectedItems;
                    Selectedcategory4s = skdialog.Looksaison.SelectedItems == null || skdialog.Looksaison.SelectedItems.Count == 0 ? null : skdialog.Looksaison.SelectedItems;
                    // Cleared here because Consulter rebuilds it from the new selections.
                    CurrentFiltre = "";
                    Consulter(null);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        /// <summary>
        /// Declared async void, so callers such as ValiderButton_Click cannot await it or observe
        /// its errors; the catch swallows them after closing the busy window. The obj argument is
        /// not read: the query is always built from the selection properties.
        /// </summary>
        public async void Consulter(object obj)
        {
            try
            {
                if (isloading)
                {
                    return;
                }
                isloading = true;
                this.Progressindicator = new productupdateIndicator();
                // At least a family, a sub-family or a product must be chosen; otherwise an alert
                // is shown and nothing is queried. A supplier, a category or dates alone are not
                // enough.
                if (Selectedfamilles == null || Selectedfamilles.Count == 0)
                {
                    if (Selectedsousfamilles == null || Selectedsousfamilles.Count == 0)
                    {
                        if (SelectedProduct == null)
                        {
                            DXMessageBox.Show("Alert", "Filtre Obligatoire");
                            return;
                        }
                    }
                }
                bool IS_PRODUCT = false;
                string filter;

                List<int> mysites = new List<int>();
                List<int> families = new List<int>();
                List<int> sousfamilless = new List<int>();
                List<int?> Select_categorys = new List<int?>();
                List<int?> Select_category4s = new List<int?>();

                // Every id list starts as null and becomes a list only when the matching selection
                // exists, so the service receives null rather than an empty list for an unused
                // criterion.
                mysites = null;
                families = null;
                sousfamilless = null;
                Select_categorys = null;
                Select_category4s = null;
                if (Selectedsites != null)
                {
                    mysites = new List<int>();
                    foreach (var xvar in Selectedsites)
                    {
                        mysites.Add((xvar as site).siteid);
                    }
                }
                // Builds the readable filter text. For product P and families A and B it starts
                // "Produit : P || Famille : AB || ", because names inside one group are joined
                // with no separator.
                filter = this.SelectedProduct != null ? "Produit : " + this.SelectedProduct.produitlibelle + " || " : null;
                if (Selectedfamilles != null)
                {

                    families = new List<int>();
                    filter += "Famille : ";
                    foreach (var xvar in Selectedfamilles)
                    {
                        families.Add(((famille)xvar).familleid);
                        filter = filter + ((famille)xvar).famillelibelle;
                    }
                    filter += " || ";
                }
                if (Selectedsousfamilles != null)
                {
                    filter += "Sous Famille : ";
                    sousfamilless = new List<int>();
                    foreach (var xvar in Selectedsousfamilles)
                    {
                        sousfamilless.Add(((sousfamille)xvar).sousfamilleid);
                        filter = filter + ((sousfamille)xvar).sousfamillelibelle;
                    }
                    filter += " || ";
                }
                if (Selectedcategorys != null)
                {
                    Select_categorys = new List<int?>();
                    foreach (var xvar in Selectedcategorys)
                    {
                        Select_categorys.Add(((category)xvar).categoryid);
                    }
                }
                if (Selectedcategory4s != null)
                {
                    Select_category4s = new List<int?>();
                    foreach (var xvar in Selectedcategory4s)
                    {
                        Select_category4s.Add(((category4)xvar).category4id);
                    }
                }
                // The supplier part comes last; with no supplier, appending null adds nothing.
                filter += this.SelectedFournisseur != null ? "Fournisseur : " + this.SelectedFournisseur.nom : null;
                CurrentFiltre = filter;

                // Clearing the old collection empties the grid while the query runs.
                if (_detmvtsproduits != null)
                {
                    _detmvtsproduits.Clear();
                }
                if (SelectedProduct != null)
                {
                    IS_PRODUCT = true;
                }
                bool activesupplier = false;
                if (SelectedFournisseur != null)
                {
                    activesupplier = true;
                }
                // Product and supplier ids are sent only when an object is selected; otherwise
                // they are null.
                long? produitid = IS_PRODUCT != true ? null : SelectedProduct.produitid;
                long? fournisseurid = activesupplier != true ? null : SelectedFournisseur.fournisseurid;
                DateTime? dmax = datedebut != null ? datedebut.ToDateTime() : null;
                DateTime? dmax1 = datefin != null ? datefin.ToDateTime() : null;
                Thread.Sleep(200);

                filterproduit myfilter = new filterproduit()
                {
                    familleid = families,
                    sousfamilleid = sousfamilless,
                    categoryid = Select_categorys,
                    category4id = Select_category4s,
                    datedebut = dmax,
                    datefin = dmax1,
                    siteid = mysites,
                    produitid = produitid,
                    fournisseurid = fournisseurid,
                };
                List<mvtsproduits> resultmvts = new List<mvtsproduits>();
                // The busy window stays up across the awaited call. The Close after it, the one in
                // the catch and the one in the finally all target this same instance.
                Progressindicator.Show();
                MainResponseModel mvtproduitresponse = await new ProduitService().Getmvtsproduits(myfilter);
                // If the call fails or returns no content, resultmvts stays empty and the grid
                // ends up with no rows.
                if (mvtproduitresponse.IsSuccess)
                {
                    if (mvtproduitresponse.Content != null)
                    {
                        // Content is converted to text and read as a JSON array of mvtsproduits.
                        resultmvts = Newtonsoft.Json.JsonConvert.DeserializeObject<List<mvtsproduits>>(mvtproduitresponse.Content.ToString());
                    }

                }
                // Replaces the field itself rather than refilling the existing collection, in date
                // order, and then raises detmvtsproduits so the grid rebinds.
                _detmvtsproduits = new ObservableCollection<mvtsproduits>(resultmvts.OrderBy(x => x.date));

                this.RaisePropertyChanged("detmvtsproduits");
                Progressindicator.Close();
                
            }
            catch (Exception ex)
            {
                if (Progressindicator != null)
                {
                    Progressindicator.Close();
                }
            }
            finally
            {
                // Runs on every exit, including the early return for a missing filter, so the flag
                // is always cleared.
                isloading = false;
                if (Progressindicator != null)
                {
                    Progressindicator.Close();
                }
            }
        }


        /// <summary>
        /// Opens the layout editor for this control's masterviews in a new tab keyed
        /// "EditMastermvtsproduitsView", with this control set as the model's ParentViewModel.
        /// </summary>
        [Command]
        public void ConfigMasterView()
        {
            try
            {
                var mykey = "EditMastermvtsproduitsView";
                var model = detailMasterViewModel.Create(null, "mvtsproduitsView", mykey);
                model.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.EditMasterView { DataContext = model }, "MasterViewmvtsproduits", mykey));
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }




        private void btprint2_Click(object sender, RoutedEventArgs e)
        {


        }

        /// <summary>
        /// Prints the rows the grid currently shows, after its own filtering and sorting, with the
        /// period and the first selected site as header texts. Any error is swallowed and nothing
        /// prints, including when the grid's visible items are not an
        /// ObservableCollection&lt;object&gt;.
        /// </summary>
        private async void btprint1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var lst = new ObservableCollection<mvtsproduits>((gridControl.VisibleItems as ObservableCollection<object>).Select(x => x as mvtsproduits).ToList());
                if (lst.Count > 0)
                {

                    // When no period was chosen and rows exist, the period is taken from the
                    // earliest and latest row dates. This writes datedebut and datefin themselves,
                    // so the next Consulter sends that period to the service.
                    if (datedebut == null)
                    {
                        if (datefin == null)
                        {
                            datedebut = lst.OrderBy(x => x.date).FirstOrDefault().date;
                            datefin = lst.OrderBy(x => x.date).LastOrDefault().date;
                        }
                    }
                }
                string startdatestr = "";
                string enddatestr = "";
                // Each header part stays empty when its date is null; dates use the current
                // culture's short date format.
                if (datedebut != null)
                {
                    startdatestr = "Periode DU : " + datedebut.Value.ToShortDateString();
                }
                if (datefin != null)
                {
                    enddatestr = " AU : " + datefin.Value.ToShortDateString();
                }
                string mystrfilter = "";
                // Only the first selected site's label is printed, even when several sites are
                // chosen.
                if (Selectedsites != null && Selectedsites.Count > 0)
                {
                    mystrfilter = (Selectedsites[0] as site).libelle;
                }


                MyMasterObjectSource myobj = new MyMasterObjectSource();
                myobj.mvtsproduitss = lst;
                myobj.paramstring = startdatestr + enddatestr;
                myobj.paramstring2 = mystrfilter;
                // The report layout is fetched by the name "mvtsproduits"; if none comes back,
                // nothing is shown.
                masterreport xreport = await new PrintService().Getreportbyname("mvtsproduits");
                if (xreport != null)
                {
                    mycalcul.ShowReport(myobj, xreport);
                }


            }
            catch (Exception ex)
            {
            }
        }
        private void simpleButton3_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Button handler for the layout editor; any error is swallowed.
        /// </summary>
        private void masterview_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.ConfigMasterView();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Runs the query with the current selections; Consulter handles its own errors.
        /// </summary>
        private void ValiderButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Consulter(null);
            }
            catch (Exception ex)
            {
            }
        }

        private void FiltrerButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Filtrer();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Applies the saved layout once the grid exists; loadgrid2 does not reapply it on later
        /// Loaded events.
        /// </summary>
        private void gridControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                loadgrid2(null);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Quick search: each edit looks for a product whose reference, barcode2 or produitcode
        /// equals the typed text, ignoring case, and queries that product's movements when one is
        /// found.
        /// </summary>
        private void txtsearch_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {
            try
            {
                var rftxt = txtsearch.Text.ToLower();
                if (!string.IsNullOrEmpty(rftxt))
                {
                    // Requires a whole-value match after lower-casing both sides, so partial text
                    // matches nothing; the first match wins.
                    var itemprod = mycontext.produits.AsNoTracking().Where(x => x.reference.ToLower() == rftxt || x.barcode2.ToLower() == rftxt || x.produitcode.ToLower() == rftxt).FirstOrDefault();
                    // Assigned even when nothing matches, which clears the selected product.
                    SelectedProduct = itemprod;

                    if (itemprod != null)
                    {
                        var Myv_Produitid = itemprod.produitid;
                        // Consulter does not read this argument. It uses SelectedProduct, set just
                        // above, which on its own satisfies Consulter's required-filter check.
                        Consulter(Myv_Produitid);


                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }


}
