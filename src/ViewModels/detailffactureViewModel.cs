/*
 * Backs the line-detail screen of a purchase document, keeping per-line price, quantity and tax
 * values alongside display flags for the screen's panels and columns. Lookup lists of sizes, tax
 * families and colours are read once through a lazily created departmentContext and then cached.
 * Affectcolumns turns a stored master view and its column rows into the Columns list, total
 * summaries and sort order of a DevExpress grid. remplir_declinaisons pivots a product's size and
 * colour variants into one dynamic row per colour for a Syncfusion grid, then relabels that grid's
 * size columns. Commands open the purchase history, barcode printing and view configuration
 * screens or toggle the product search panel, and the constructor reads user rights and the update
 * mode before bindings use those flags.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.POCO;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.Views;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;


using System.Net.Http;
using MimeKit;


using Microsoft.EntityFrameworkCore;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Security.Cryptography;

namespace Galvalia.ViewModels
{
    public partial class detailffactureViewModel: ViewModelBase
    {

        /// <summary>
        /// Backing value for ShowProductsPanel; it starts true, but the constructor sets it to
        /// false, so the panel is hidden when the screen opens.
        /// </summary>
        bool _showProductsPanel=true;

        private bool _Showdeclinaison;

        private bool _Showupdateficheproduit;



        /// <summary>
        /// Created on the first read of mycontext and then reused by every lookup and query in this
        /// class.
        /// </summary>
        private departmentContext _context;
        /// <summary>
        /// Lookup caches, each filled on the first read of its property and kept for the life of
        /// this instance.
        /// </summary>
        private ObservableCollection<taille> _LookUptailles;
        private ObservableCollection<taxefamille> _LookUptaxefamilles;
        private ObservableCollection<couleur> _LookUpcouleurs;

        private int _Myviewid;
        private masterview _Selectedview;

        private List<masterview> _view;
        
        private bool Isexoneretaxe;
        private bool isexoneretva;
        private bool isimport;
        private bool IsLockedPrix;


        private decimal _Mystock;
        private decimal _Myqteachat;
        private decimal _Myprixuachat;
        private decimal _Myqtedeclinaison;
        private decimal _Mycoef;
        private decimal _Mymarge;

        private decimal _Myqte;
        private decimal _Myht;
        private decimal _Myhtvente;
        private decimal _Mybrutht;
        private decimal _Mynetht;
        private decimal _Mynetuttc;
        private decimal _Myttc;
        private decimal _Myttcvente;
        private decimal _Mynetttc;
        private decimal _Myremise;
        private decimal _Myvremise;
        private long? _Myproduitid;
        private string _Myreference;
        private string _Mycode;
        private string _Mylibelleimport;
        private int _Mytaxefamilleid;
        private taxefamille _Mytaxefamille;
        private decimal _Myvtva;
        private decimal _Myvdc;
        private decimal _Myvfodec;
        private string mydescription;
        private string couleurtaille;

        private produit selectedProduct;
        private object myCurrentItem;

        private RelayCommand _SavedetCommand;
        private ObservableCollection<Galvalia.Model.produit> _LookUpproduits;

        public bool Showcomposition { get; set; }
        public bool Showproduction { get; set; }
        public bool Showunitevente { get; set; }
        /// <summary>
        /// The setter raises no change notification, so every caller raises "ShowProductsPanel"
        /// itself, as OpenSearchPanel and CloseSearchPanel do.
        /// </summary>
        public bool ShowProductsPanel { get { return _showProductsPanel; }
            set { 
                _showProductsPanel = value;
            }
        }


        /// <summary>
        /// Opens the product's purchase history as a modal dialog, or does nothing when the journal
        /// right is off or no product is chosen; any exception is swallowed.
        /// </summary>
        [CommandAttribute]
        public void ShowMyJournal(object obj)
        {
            try
            {
                // Showjournalinit is set in the constructor from the "showinfoachat" right, so a
                // user without that right never gets the dialog.
                if (!Showjournalinit) return;

                if (SelectedProduct==null || Myproduitid<=0)
                {
                    return;
                }
                Galvalia.Views.historiqueproduitView journalview = new Galvalia.Views.historiqueproduitView();
                // These keys are what the history view reads in getparams; the title is
                // "Historique Achat : " followed by the selected product's label.
                Dictionary<string, object> parms = new Dictionary<string, object>();
                parms.Add("documentid", Mydocumentid);
                parms.Add("typeid", Mytypeid);
                parms.Add("Mytitle", "Historique Achat : " + SelectedProduct.produitlibelle);
                parms.Add("prodid", SelectedProduct.produitid);
                parms.Add("fournisseurid", Myfournisseurid);
                // getparams has to run before ShowDialog, because ShowDialog blocks until the
                // dialog closes.
                journalview.getparams(parms);
                journalview.ShowDialog();

            }
            catch (Exception) { }
        }

        /// <summary>
        /// Lazily creates the context on first read; assigning a new one does not clear the cached
        /// lookup collections, which keep the data read through the earlier context.
        /// </summary>
        protected departmentContext mycontext
        {
            get { return _context ?? (_context = new departmentContext()); }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");

            }
        }

        /// <summary>
        /// Read from mydbinit once per instance; any value above zero turns on both
        /// Showupdateficheproduit and ISupdateprix in the constructor.
        /// </summary>
        int modeupdateproduit = mydbinit.modeupdateproduit;
        public bool ShowTaxePanel { get; set; }
        public bool ShowDossier { get; set; }
        public bool ShowEtiquette { get; set; }
        public bool Showdesctechnique { get; set; }
        public bool ShowLot { get; set; }
        public bool Showprixvente { get; set; }
        public bool Showprixachat { get; set; }

        public bool Showstock { get; set; }
        public bool Showfrs { get; set; }
        public bool Showref { get; set; }

        public bool ShowPoid { get; set; }
        public bool Showdc { get; set; }
        public bool Showfodec { get; set; }

        public int maxdetailwidh { get; set; }
        public bool Showsuspension { get; set; }
        public bool Showbonification { get; set; }
        public bool Showtarif2 { get; set; }
        public bool Showtarif1 { get; set; }
        public bool ISupdateprix { get; set; }
        public bool Showdeclinaison
        {
            get
            {
                return _Showdeclinaison;
            }
            set
            {
                _Showdeclinaison = value;
                RaisePropertyChanged("Showdeclinaison");
            }
        }
        public bool Showjournalachat { get; set; }

        public bool Showjournal { get; set; }
        public bool Showupdateficheproduit { get { return _Showupdateficheproduit; } set { _Showupdateficheproduit = value; } }

        /// <summary>
        /// Reads the "Indexdescription" setting from the default configs, or -1 when no entry has
        /// that name; field initializers like this run before the constructor body.
        /// </summary>
        int _Indexdescription = mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "Indexdescription").FirstOrDefault()!=null? mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "Indexdescription").FirstOrDefault().paramintvalue : -1;
        public int Indexdescription { get { return _Indexdescription; } set { _Indexdescription = value; } }

        int _Indexdescriptiontechnique = mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "Indexdescriptiontechnique").FirstOrDefault() != null ? mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "Indexdescriptiontechnique").FirstOrDefault().paramintvalue : -1;
        public int Indexdescriptiontechnique { get { return _Indexdescriptiontechnique; } set { _Indexdescriptiontechnique = value; } }

        /// <summary>
        /// The setting key is "Indexremiseachat", not the property name; a missing entry gives -1.
        /// </summary>
        int _Indexremise = mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "Indexremiseachat").FirstOrDefault() != null ? mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "Indexremiseachat").FirstOrDefault().paramintvalue : -1;
        public int Indexremise { get { return _Indexremise; } set { _Indexremise = value; } }
        public bool Showqtecolisage { get; set; }

        /// <summary>
        /// Unlike the other indexes, a missing "Indexprixhtachat" entry falls back to 4 rather than
        /// -1.
        /// </summary>
        int _Indexprixht = mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "Indexprixhtachat").FirstOrDefault() != null ? mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "Indexprixhtachat").FirstOrDefault().paramintvalue : 4;
        public int Indexprixht { get { return _Indexprixht; } set { _Indexprixht = value; } }


        public WindowState WindowState { get; set; }
        public int MyselectTabNavigation { get; set; }

        /// <summary>
        /// Wires the save command, hides the search panel and sets the rights-based flags, raising
        /// a notification for each; any error is shown in a DevExpress message box.
        /// </summary>
        public detailffactureViewModel()
        {

            try {
                SavedetCommand = new RelayCommand(ExecuteSavedet, SavedetCanExecute);
                ShowProductsPanel = false;
                RaisePropertyChanged("ShowProductsPanel");
                Showupdateficheproduit = modeupdateproduit > 0;
                RaisePropertyChanged("Showupdateficheproduit");
                ISupdateprix = modeupdateproduit > 0;
                RaisePropertyChanged("ISupdateprix");
                // Showjournalinit and Showinfoachat both come from the same "showinfoachat" right.
                Showjournalinit = mydbinit.verifdroitbyname("showinfoachat");

                
                {
                    Showinfoachat = mydbinit.verifdroitbyname("showinfoachat");
                    RaisePropertyChanged("Showinfoachat");

                }


            } catch (Exception ex) { DevExpress.Xpf.Core.DXMessageBox.Show(ex.Message); }
           
        }
        /// <summary>
        /// Reloads the product lookup with products flagged isachat, read without change tracking
        /// and passed through produit.GetProduitInfo, then notifies LookUpproduits.
        /// </summary>
        private void CustomMethod(long Mydata)
        {
            try
            {
                _LookUpproduits = new ObservableCollection<produit>(produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x=>x.isachat==true), false, 0));
                RaisePropertyChanged("LookUpproduits");

            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Sends griddet's visible lines to the barcode printing dialog under a key chosen by
        /// document type: "myprodfbl" for a delivery note, "myprodffact" for an invoice, and no
        /// parameter for any other type.
        /// </summary>
        [CommandAttribute]
        public void Myprintbarcode()
        {
            try
            {
                string viewname = string.Format("barcodeprintView");
                Dictionary<string, Object> parms = new Dictionary<string, Object>();
                if (Mytypeid == (int)mydbinit.typedocument.bl)
                {
                    // Only rows currently visible in griddet, after its filters, are sent; each is
                    // cast with as, so an item of another type becomes a null entry.
                    var grid = ((ObservableCollection<object>)(griddet.VisibleItems as ObservableCollection<object>)).Select(x => x as Galvalia.Model.detfbl).ToList();
                    parms.Add("myprodfbl", grid);
                }
                else if(Mytypeid==(int)mydbinit.typedocument.facture)
                {
                    var grid = ((ObservableCollection<object>)(griddet.VisibleItems as ObservableCollection<object>)).Select(x => x as Galvalia.Model.detffacture).ToList();
                    parms.Add("myprodffact", grid);
                }
                var myviewmodel = new barcodeprintViewModel(parms, viewname, false);
                Galvalia.Views.barcodeprintView dialog = new Galvalia.Views.barcodeprintView() { DataContext = myviewmodel };
                dialog.ShowDialog();
            }
            catch (Exception ex) { MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Opens the master view editor as a tab keyed by "EditMasterView" plus Classename, with
        /// this view model as its parent so the editor can reach back to this screen.
        /// </summary>
        [CommandAttribute]
        public void ConfigMasterView(string classename)
        {
            try
            {
                string info = "EditMasterView" + Classename;
                var myviewmodel = detailMasterViewModel.Create(null, Classename, info);
                myviewmodel.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new EditMasterView() { DataContext = myviewmodel }, "MasterView" + Classename, info));

            }
            catch (Exception ex) { DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error); }
        }
        /// <summary>
        /// Applies stored view settings to a DevExpress grid: search panel, filter row and summary
        /// flags, then the column list, total summaries, sort order and a pinned first column;
        /// nothing changes when no master view matches, and errors are swallowed.
        /// </summary>
        public void Affectcolumns(GridControl griddata, int viewid,string classename)
        {
            try
            {
                
                var _view = mydbinit.GetMasterview(classename,viewid, mycontext);

                if (_view != null)
                {
                    griddata.View.ShowSearchPanelMode = (_view.allowfiltermulticolumn) ? ShowSearchPanelMode.Always : ShowSearchPanelMode.Never;
                    // filtermulticolumnposition maps 0 to Center, 1 to Stretch, 2 to Right and any
                    // other value to Left.
                    griddata.View.SearchPanelHorizontalAlignment = _view.filtermulticolumnposition == 0 ? HorizontalAlignment.Center : _view.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch : _view.filtermulticolumnposition == 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                    (griddata.View as TableView).ShowAutoFilterRow = !_view.hidefilterrow;
                    (griddata.View as TableView).ShowTotalSummary = _view.showsummary;

                    // Only column rows marked visible are taken, ordered by ordree; they are
                    // selected by the viewid argument.
                    var mycolumns = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();

                    List<Column> mylistuscomnlumns = new List<Column>();

                    // Maps each stored CLR type name to a field type: decimals default to a
                    // three-decimal format, dates to dd/MM/yyyy, booleans are never totalled and
                    // never show criteria, and any unrecognised type is handled as a string.
                    foreach (var r in mycolumns)
                    {
                        if (r.coltype == "System.Int64")
                        {
                            mylistuscomnlumns.Add(new Column(r.libelle, r.caption, FieldTypes.Int, r.displayformat, r.largeur, r.minlargeur , r.maxlargeur , r.istotal, _view.showcriteria));
                        }
                        else if (r.coltype == "System.Decimal")
                        {
                            mylistuscomnlumns.Add(new Column(r.libelle, r.caption, FieldTypes.Decimal, !string.IsNullOrEmpty(r.displayformat) ? r.displayformat : "{0:### ### ##0.000}", r.largeur, r.minlargeur, r.maxlargeur, r.istotal, _view.showcriteria));
                        }
                        else if (r.coltype == "System.Boolean")
                        {
                            mylistuscomnlumns.Add(new Column(r.libelle, r.caption, FieldTypes.Bool, r.displayformat, r.largeur, r.minlargeur, r.maxlargeur, false, false));
                        }
                        else if (r.coltype == "System.DateTime")
                        {
                            mylistuscomnlumns.Add(new Column(r.libelle, r.caption, FieldTypes.Date, !string.IsNullOrEmpty(r.displayformat) ? r.displayformat : "dd/MM/yyyy", r.largeur, r.minlargeur, r.maxlargeur, false, _view.showcriteria));
                        }
                        else
                        {
                            mylistuscomnlumns.Add(new Column(r.libelle, r.caption, FieldTypes.String, r.displayformat, r.largeur, r.minlargeur, r.maxlargeur, r.istotal, _view.showcriteria));
                        }
                    }
                    // Replaces the whole column list rather than merging into the previous one.
                    this.Columns = mylistuscomnlumns;

                    // Adds a Count on the first non-total column, then a Sum on each total column
                    // formatted with its mask; items are appended to TotalSummary, so applying a
                    // view twice to the same grid adds them twice.
                    if (_view.showsummary)
                    {

                        var itemfirst = mylistuscomnlumns.Where(x => !x.Istotal).FirstOrDefault();
                        if (itemfirst != null)
                        {
                            griddata.TotalSummary.Add(new GridSummaryItem() { SummaryType = DevExpress.Data.SummaryItemType.Count, FieldName = itemfirst.FieldName, DisplayFormat = "{0}" });

                        }
                        foreach (var a in mylistuscomnlumns.Where(x => x.Istotal))
                        {
                            griddata.TotalSummary.Add(new GridSummaryItem() { SummaryType = DevExpress.Data.SummaryItemType.Sum, FieldName = a.FieldName, DisplayFormat = a.Mask });

                        }
                    }            

                    if (_view.allowSorting)
                    {
                        // Existing sorting is cleared before the stored sorts are added in ordree
                        // order; a tritype of exactly "Ascending" sorts ascending, and any other
                        // value sorts descending.
                        var myview = _view.masterviewtrie;
                        if (myview != null)
                        {
                            griddata.ClearSorting();
                            foreach (var  d in myview.OrderBy(x=>x.ordree))
                            {
                                griddata.SortInfo.Add(new GridSortInfo(d.libelle, d.tritype == "Ascending" ? System.ComponentModel.ListSortDirection.Ascending : System.ComponentModel.ListSortDirection.Descending));

                            }
                        }
                    }

                    // Pins the grid's first column to the left, checked against the grid's own
                    // columns rather than the Columns list.
                    if (griddata.Columns.Count > 0)
                        griddata.Columns[0].Fixed = FixedStyle.Left;
                }

            }
            catch (Exception ex) { }
        }
        /// <summary>
        /// Raises the notification by hand because the ShowProductsPanel setter does not.
        /// </summary>
        [CommandAttribute]
        public void OpenSearchPanel()
        {
            ShowProductsPanel = true;
            RaisePropertyChanged("ShowProductsPanel");
        }
        [CommandAttribute]
        public void CloseSearchPanel()
        {
            ShowProductsPanel = false;
            RaisePropertyChanged("ShowProductsPanel");
        }

        ObservableCollection<Detailitemsremise> itemsremise = new ObservableCollection<Detailitemsremise>();
        public ObservableCollection<object> Mydata { get { return _Mydata; }
            set {
                _Mydata = value;
                RaisePropertyChanged("Mydata");
            }
        }
        /// <summary>
        /// Returns a new ListCollectionView over the same itemsremise collection on each read, so
        /// sorting or filtering set on one returned view is not carried to the next read.
        /// </summary>
        public ListCollectionView Viewremise
        {
            get
            {
                return new ListCollectionView(itemsremise);
            }
        }

        ObservableCollection<Detailart> itemsart = new ObservableCollection<Detailart>();
        private ObservableCollection<object> _Mydata = new ObservableCollection<object>();

        /// <summary>
        /// Built the same way as Viewremise, but over itemsart.
        /// </summary>
        public ListCollectionView Viewart
        {
            get
            {
                return new ListCollectionView(itemsart);
            }
        }
        public bool MyfirstSorting { get; set; }

        bool _is_first = true;

        bool refrechcolumns = true;

        public virtual List<Column> Columns { get; set; }


        /// <summary>
        /// Loads every size on first access; if loading throws, null is returned and the field
        /// stays null, so the next read tries again.
        /// </summary>
        public ObservableCollection<taille> LookUptailles
        {
            get
            {
                try
                {
                    if (_LookUptailles != null) return _LookUptailles;
                    _LookUptailles = new ObservableCollection<taille>(mycontext.tailles);
                    return _LookUptailles;
                }
                catch (Exception ex) { }
                return null;
            }
            set
            {
                _LookUptailles = value;
                RaisePropertyChanged("LookUptailles");

            }
        }
        public ObservableCollection<taxefamille> LookUptaxefamilles
        {
            get
            {
                try
                {
                    if (_LookUptaxefamilles != null) return _LookUptaxefamilles;
                    _LookUptaxefamilles = new ObservableCollection<taxefamille>(mycontext.taxefamilles);
                    return _LookUptaxefamilles;
                }
                catch (Exception ex) { }
                return null;
            }
            set
            {
                _LookUptaxefamilles = value;
                RaisePropertyChanged("LookUptaxefamilles");

            }
        }
        public ObservableCollection<couleur> LookUpcouleurs
        {
            get
            {
                try
                {
                    if (_LookUpcouleurs != null) return _LookUpcouleurs;
                    _LookUpcouleurs = new ObservableCollection<couleur>(mycontext.couleurs);
                    return _LookUpcouleurs;
                }
                catch (Exception ex) { }
                return null;
            }
            set
            {
                _LookUpcouleurs = value;
                RaisePropertyChanged("LookUpcouleurs");

            }
        }


        ObservableCollection<object> _Listedets = new ObservableCollection<object>();

        bool _Isstock = true;
        bool _Isvente = true;
        bool _ISARTICLE = true;

        /// <summary>
        /// Fills Mydata with one row per colour of the current product's variants, with a zero cell
        /// per size, then updates the headers of griddeclinaison's size columns.
        /// </summary>
        public void remplir_declinaisons()
        {
            try
            {
                // Only an id of exactly zero stops here; the list is then left as it was.
                if (Myproduitid == 0) return;
                // The backing field is replaced directly, so the grid sees no change until the
                // notification raised after the rows are built, which also fires with an empty
                // list when the product has no variants.
                _Mydata = new ObservableCollection<object>();

                // The query is deferred and runs against the database both for Any and for the
                // loop.
                var gg = mycontext.produit2s.Where(x => x.produitid == Myproduitid);
                if (gg != null && gg.Any() )
                {
                    var mytaillescol = new List<int>();
                    var mycouleurcol = new List<int>();
                    // Collects distinct size and colour ids in ordree order, first appearance
                    // first; rows (size 2, colour 5), (size 3, colour 5), (size 2, colour 7) give
                    // sizes [2, 3] and colours [5, 7].
                    foreach (var items in gg.OrderBy(p => p.ordree))
                    {
                        if (!mytaillescol.Contains(items.tailleid)) mytaillescol.Add(items.tailleid);
                        if (!mycouleurcol.Contains(items.couleurid)) mycouleurcol.Add(items.couleurid);
                    }
                    // ToDictionary throws on a repeated id, which ends the whole method through
                    // the outer catch.
                    var mylookupcoleur = LookUpcouleurs.ToDictionary(s => s.couleurid, s => s.couleurlibelle);
                    var mylookuptaille = LookUptailles.ToDictionary(s => s.tailleid, s => s.taillelibelle);
                    var mylookupcoulecode = LookUpcouleurs.ToDictionary(s => s.couleurid, s => s.couleurcode);
                    foreach (var cou in mycouleurcol)
                    {
                        // An ExpandoObject lets each size id become its own column key; colour 5
                        // with sizes 2 and 3 becomes couleurid 5, its label and code, then "2" = 0
                        // and "3" = 0.
                        IDictionary<string, object> _dropDownSource = new ExpandoObject();
                        _dropDownSource["couleurid"] = cou;
                        if (mylookupcoleur.ContainsKey(cou))
                        {
                            _dropDownSource["couleur"] = mylookupcoleur[cou];
                        }
                        else
                        {
                            // A colour id missing from the lookup is labelled "inconnu";
                            // couleurcode is only added when a code exists, so such a row has no
                            // couleurcode key.
                            _dropDownSource["couleur"] = "inconnu";
                        }
                        if (mylookupcoulecode.ContainsKey(cou))
                        {
                            _dropDownSource["couleurcode"] = mylookupcoulecode[cou];

                        }
                        foreach (var tai in mytaillescol)
                        {
                            _dropDownSource[tai.ToString()] = 0;
                        }
                        _Mydata.Add(_dropDownSource as ExpandoObject);
                    }
                }
                RaisePropertyChanged("Mydata");

                // Size columns are the ones whose mapping name is a size id; each is centred and
                // its header set to that size's label.
                int idtaille = 0;
                foreach (var a in griddeclinaison.Columns)
                {

                    if (a.MappingName != "couleurid" && a.MappingName != "couleur" && a.MappingName != "couleurcode")
                    {
                        try
                        {
                            // A non-numeric mapping name makes Convert throw; the catch is inside
                            // the loop, so the remaining columns are still handled.
                            idtaille = Convert.ToInt32(a.MappingName);
                            a.TextAlignment = System.Windows.TextAlignment.Center;
                        }
                        catch (Exception ex) { }
                        if (idtaille > 0)
                        {
                            var mytaille = LookUptailles.Where(p => p.tailleid.Equals(idtaille)).FirstOrDefault();
                            if (mytaille != null) a.HeaderText = mytaille.taillelibelle;
                        }
                    }
                }
            }

            catch (Exception ex) { }
        }

        private bool _ISNEWARTICLE;
        private bool _showdimention;
        private string mylot;

        /// <summary>
        /// Set from the view; it has to be assigned before remplir_declinaisons runs, or the header
        /// step fails after the rows have already been published.
        /// </summary>
        public SfDataGrid griddeclinaison { get; set; }
        /// <summary>
        /// Accepts only a non-null value whose text parses as an int of zero or more: "12" passes,
        /// while "-1", "1.5" and null fail.
        /// </summary>
        private bool Validatehtravail(object text)
        {
            try
            {
                if (text == null)
                    return false;
                int i;
                if (!int.TryParse(text.ToString(), out i))
                    return false;
                if (i < 0)
                    return false;
                return true;
            }
            catch (Exception ex) { }
            return false;
        }
    }
}
