/*
 * A view-model for one sales line's detail screen. It keeps display flags and column indexes read
 * from global settings when the object is built. It configures a DevExpress grid's columns,
 * summaries and sorting from a stored view definition, and it opens a product history dialog and a
 * tab for editing that view definition. It lazily loads size, colour and sales-unit lists from a
 * database context that is created on first use. It also fills every size cell of a colour-by-size
 * grid (rows of ExpandoObject) with one quantity and relabels that grid's headers with size names.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Collections;
using Syncfusion.UI.Xaml.Grid;
using Galvalia.Common;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.ComponentModel;
using System;

namespace Galvalia.ViewModels
{
    public partial class detailventeViewModel : ViewModelBase
    {
        /// <summary>
        /// Starts true, but the constructor sets it to false, so a new instance shows the products
        /// panel closed.
        /// </summary>
        private bool _showProductsPanel = true;
        private int _Indexdescription = mydbinit.modeupdateproduit;
        /// <summary>
        /// Uses the paramintvalue of the first config row named "Indexdescriptiontechnique"; when
        /// no such row exists the index is -1.
        /// </summary>
        private int _Indexdescriptiontechnique = (mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "Indexdescriptiontechnique")).FirstOrDefault() is not null ? (mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "Indexdescriptiontechnique")).FirstOrDefault().paramintvalue : -1;
        /// <summary>
        /// Falls back to -1 when no "Indexremise" config row exists.
        /// </summary>
        private int _Indexremise = (mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "Indexremise")).FirstOrDefault() is not null ? (mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "Indexremise")).FirstOrDefault().paramintvalue : -1;
        /// <summary>
        /// Unlike the other indexes, this one falls back to 4 when no "Indexprixht" row exists.
        /// </summary>
        private int _Indexprixht = (mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "Indexprixht")).FirstOrDefault() is not null ? (mydbinit.mydefaultconfigs.Where(x => x.paramstringname == "Indexprixht")).FirstOrDefault().paramintvalue : 4;
        public int maxdetailwidh { get; set; } 
        private bool _Showdeclinaison;
        public bool Showdeclinaison
        {
            get
            {
                return _Showdeclinaison;
            }
            // Raises the change notification on every set, even when the value is unchanged.
            set
            {
                _Showdeclinaison = value;
                this.RaisePropertyChanged("Showdeclinaison");
            }
        }
        public bool ISupdateprix { get; set; }
        private bool _Showupdateficheproduit;
        public bool Showupdateficheproduit
        {
            get
            {
                return _Showupdateficheproduit;
            }
            // No change notification is raised, so bound controls do not see a new value until
            // they read the property again.
            set
            {
                _Showupdateficheproduit = value;
            }
        }

        /// <summary>
        /// These index properties are plain accessors with no notification; their starting values
        /// come from the field initialisers above.
        /// </summary>
        public int Indexdescription
        {
            get
            {
                return _Indexdescription;
            }
            set
            {
                _Indexdescription = value;
            }
        }

        public int Indexdescriptiontechnique
        {
            get
            {
                return _Indexdescriptiontechnique;
            }
            set
            {
                _Indexdescriptiontechnique = value;
            }
        }
        public int Indexremise
        {
            get
            {
                return _Indexremise;
            }
            set
            {
                _Indexremise = value;
            }
        }

        public int Indexprixht
        {
            get
            {
                return _Indexprixht;
            }
            set
            {
                _Indexprixht = value;
            }
        }

        private ObservableCollection<Detailitemsremise> itemsremise = new ObservableCollection<Detailitemsremise>();
        private ObservableCollection<Detailart> itemsart = new ObservableCollection<Detailart>();
        public bool Showqtecolisage { get; set; }
        private string searchText = string.Empty;
        public int MyselectTabNavigation { get; set; }
        public WindowState WindowState { get; set; }
        
        /// <summary>
        /// Each read wraps itemsremise in a new ListCollectionView, so sorting, filtering or the
        /// current position set on one view is lost on the next read.
        /// </summary>
        public ListCollectionView Viewremise
        {
            get { return new ListCollectionView(itemsremise); }
        }
        public ListCollectionView Viewart
        {
            get { return new ListCollectionView(itemsart); }
        }
        public virtual List<Column> Columns { get; set; }
        /// <summary>
        /// Builds the grid's columns, search panel, filter row, total summaries and sort order from
        /// the master view found for classename and viewid; when no master view is found, the grid
        /// is left as it is.
        /// </summary>
        public void Affectcolumns(DevExpress.Xpf.Grid.GridControl griddata, int viewid, string classename)
        {
            try {
                var masterview = mydbinit.GetMasterview(classename, viewid, mycontext);
                if (masterview is not null)
                {
                    griddata.View.ShowSearchPanelMode = masterview.allowfiltermulticolumn ? ShowSearchPanelMode.Always : ShowSearchPanelMode.Never;
                    // Position 0 centres the search panel, 1 stretches it and 2 right-aligns it;
                    // any other value, such as 3, aligns it left.
                    griddata.View.SearchPanelHorizontalAlignment = masterview.filtermulticolumnposition == 0 ? HorizontalAlignment.Center : masterview.filtermulticolumnposition == 1 ? HorizontalAlignment.Stretch : masterview.filtermulticolumnposition == 2 ? HorizontalAlignment.Right : HorizontalAlignment.Left;
                    (griddata.View as TableView).ShowAutoFilterRow =  !masterview.hidefilterrow;
                    griddata.View.ShowTotalSummary = masterview.showsummary;
                    var showcriteria = masterview.showcriteria;
                    // Only visible detail rows of viewid are used, in ordree order, and that order
                    // becomes the column order.
                    List<Model.masterviewdet> mydets = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    List<Column> mycolumns = new List<Column>();
                    foreach (var item in mydets)
                    {
                        // The coltype string picks the field type. Decimal and DateTime columns
                        // get a default format when none is stored. Boolean columns are never
                        // totalled and never show criteria, and DateTime columns are never
                        // totalled.
                        if (item.coltype == "System.Int64")
                            mycolumns.Add(new Column(item.libelle, item.caption, FieldTypes.Int, item.displayformat, item.largeur, item.minlargeur, item.maxlargeur, item.istotal, showcriteria));
                        else if (item.coltype == "System.Decimal")
                            mycolumns.Add(new Column(item.libelle, item.caption, FieldTypes.Decimal, string.IsNullOrEmpty(item.displayformat) ? "{0:### ### ##0.000}" : item.displayformat, item.largeur, item.minlargeur, item.maxlargeur, item.istotal, showcriteria));
                        else if (item.coltype == "System.Boolean")
                            mycolumns.Add(new Column(item.libelle, item.caption, FieldTypes.Bool, item.displayformat, item.largeur, item.minlargeur, item.maxlargeur, false, false));
                        else if (item.coltype == "System.DateTime")
                            mycolumns.Add(new Column(item.libelle, item.caption, FieldTypes.Date, string.IsNullOrEmpty(item.displayformat) ? "dd/MM/yyyy" : item.displayformat, item.largeur, item.minlargeur, item.maxlargeur, false, showcriteria));
                        else
                            mycolumns.Add(new Column(item.libelle, item.caption, FieldTypes.String, item.displayformat, item.largeur, item.minlargeur, item.maxlargeur, item.istotal, showcriteria));
                    }
                    // Columns is replaced as a whole and then announced, so a binding on Columns
                    // picks up the new list.
                    Columns = mycolumns;
                    RaisePropertyChanged(nameof(Columns));
                    if (masterview.showsummary)
                    {
                        // A Count summary goes on the first non-total column. For columns [code,
                        // libelle, montant] with only montant totalled, the count goes on code and
                        // montant gets a Sum.
                        var firstcol = mycolumns.Where(x => x.Istotal == false).FirstOrDefault();
                        if (firstcol is not null)
                        {
                            // Summary items are appended to TotalSummary, and items already in it
                            // stay.
                            griddata.TotalSummary.Add(new GridSummaryItem()
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Count,
                                FieldName = firstcol.FieldName,
                                DisplayFormat = "{0}",
                            });
                        }
                        foreach (var c in mycolumns.Where(x => x.Istotal == true))
                        {
                            // The column's Mask also serves as the summary's display format.
                            griddata.TotalSummary.Add(new GridSummaryItem()
                            {
                                SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                FieldName = c.FieldName,
                                DisplayFormat = c.Mask,
                            });
                        }
                    }
                    if (masterview.allowSorting)
                    {
                        var mytrie = masterview.masterviewtrie;
                        if (mytrie is not null)
                        {
                            // Existing sorts are cleared first, then one sort is added per entry
                            // in ordree order, so the lowest ordree is the primary sort key.
                            griddata.ClearSorting();
                            foreach (var s in mytrie.OrderBy(x => x.ordree))
                            {
                                // Only the exact string "Ascending" sorts ascending; any other
                                // value, including "ascending" in lower case, sorts descending.
                                GridSortInfo item = new GridSortInfo(s.libelle, s.tritype == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending);
                                griddata.SortInfo.Add(item);
                            }
                        }
                    }
                    // Pins the first grid column to the left so it stays visible while scrolling
                    // horizontally.
                    if(griddata.Columns.Count > 0)
                        griddata.Columns[0].Fixed = FixedStyle.Left;

                    griddata.RefreshData();
                }
            }
            catch (Exception ex) {
            }
        }
        [Command]
        public void ShowMyJournal(object obj)
        {
            try
            {
                if (SelectedProduct == null || Myproduitid <= 0)
                    return;
                var View = new historiqueproduitView(null);
                var mydict = new Dictionary<string, object>();
                // getparams receives the document, type, title, product and client values through
                // this dictionary before the dialog is shown.
                mydict.Add("documentid", Mydocumentid);
                mydict.Add("typeid", Mytypeid);
                mydict.Add("Mytitle", "Historique Vente : " + SelectedProduct.produitlibelle);
                mydict.Add("prodid", SelectedProduct.produitid);
                mydict.Add("clientid", Myclientid);
                View.getparams(mydict);
                View.ShowDialog();
            }
            catch (Exception)
            {
            }
        }
        public string SearchText
        {
            get { return searchText; }
            set
            {
                searchText = value;
                RaisePropertyChanged(nameof(SearchText));
            }
        }
        departmentContext _context;
        /// <summary>
        /// The context is created on the first read and reused after that; every lookup and query
        /// in this class goes through this one instance.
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
        ObservableCollection<object> _Mydata = new ObservableCollection<object>();
        bool _is_first = true;
        bool refrechcolumns = true;
        public bool MyfirstSorting { get; set; }
        /// <summary>
        /// Copied once from mydbinit when the object is built, so later changes to the global value
        /// are not seen here.
        /// </summary>
        private int modestockmin = mydbinit.modestockmin;
        [Command]
        public void OpenSearchPanel()
        {
            // ShowProductsPanel's setter raises no notification, so the command raises it
            // explicitly.
            ShowProductsPanel = true;
            this.RaisePropertyChanged("ShowProductsPanel");
        }
        [Command]
        public void CloseSearchPanel()
        {
            ShowProductsPanel = false;
            this.RaisePropertyChanged("ShowProductsPanel");
        }
        public bool Showinfoachat { get; set; }
        public bool ShowProductsPanel
        {
            get { return _showProductsPanel; }
            set { _showProductsPanel = value; }
        }
        private long produitid;
        ObservableCollection<object> _Listedets = new ObservableCollection<object>();
        public bool ShowTaxePanel { get; set; }
        public bool ShowDossier { get; set; } = false;
        public bool Showproduction { get; set; }
        public bool Showunitevente { get; set; }
        bool Showjournalinit { get; set; }
        public bool Showsuspension { get; set; }
        public bool Showcomposition { get; set; }
        public bool ShowEtiquette { get; set; }
        public bool Showdesctechnique { get; set; }
        public bool ShowLot { get; set; }
        public bool ShowPoid { get; set; }
        public bool Showdc { get; set; }
        public bool Showfodec { get; set; }
        public bool Showjournal { get; set; }
        public bool Showjournalachat { get; set; }
        public bool Showprix2 { get; set; }
        public bool Showbonification { get; set; }

        /// <summary>
        /// Reads the global flags and rights once, at construction, and raises a notification after
        /// each one so bindings created earlier refresh.
        /// </summary>
        public detailventeViewModel()
        {
            try
            {
                Showunitevente = mydbinit.useunitevente;
                base.RaisePropertyChanged("Showunitevente");
                Showproduction = mydbinit.isproduction;
                base.RaisePropertyChanged("Showproduction");
                // The save command runs ExecuteSavedet, and SavedetCanExecute controls whether it
                // is enabled.
                SavedetCommand = new DelegateCommand<object>(ExecuteSavedet, SavedetCanExecute);
                ShowProductsPanel = false;
                base.RaisePropertyChanged("ShowProductsPanel");
                // Showbonification is not assigned here, so this notification reports its default
                // false value.
                this.RaisePropertyChanged("Showbonification");
                // Showinfoachat is true when the user holds the "showinfoachat" right.
                Showinfoachat = mydbinit.verifdroitbyname("showinfoachat");
                this.RaisePropertyChanged("Showinfoachat");
                Showjournalinit = true;
                // The second price is shown only when modestockdn is exactly 1.
                Showprix2 = mydbinit.modestockdn == 1 ? true : false;
                RaisePropertyChanged("Showprix2");
            }
            catch (Exception ex)
            {
                // Any failure during construction is shown to the user in a message box instead of
                // being thrown.
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reloads the product lookup with untracked products flagged isvente, passed through
        /// GetProduitInfo; the long argument is not read.
        /// </summary>
        private void CustomMethod(long Mydata)
        {
            try
            {
                // Assigns the backing field and then raises the notification, because
                // LookUpproduits is announced by name.
                _LookUpproduits = new System.Collections.ObjectModel.ObservableCollection<Model.produit>(Model.produit.GetProduitInfo(mycontext.produits.AsNoTracking().Where(x => x.isvente == true), false, 0));
                RaisePropertyChanged(nameof(LookUpproduits));
            }
            catch (Exception)
            {
            }
        }
        [Command]
        public void ConfigMasterView(string classename)
        {
            try
            {
                var key = "EditMasterView" + Classename;
                var vmd = Galvalia.ViewModels.detailMasterViewModel.Create(null, Classename, key);
                // Gives the editor a reference back to this view-model.
                vmd.ParentViewModel = this;
                var mydocView = new Galvalia.Views.EditMasterView(null) { DataContext = vmd };
                var result = new TabItem(mydocView, "MasterView" + Classename, key);
                DevAVDbViewModel.DefaultMenu.Showdetail(result);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Ereur", ex.Message, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        public ObservableCollection<object> Mydata
        {
            get { return _Mydata; }
            set
            {
                _Mydata = value;
                RaisePropertyChanged(nameof(Mydata));
            }
        }
        ObservableCollection<Model.taille> _LookUptailles = null;
        public ObservableCollection<Model.taille> LookUptailles
        {
            get
            {
                try
                {
                    // Loads all sizes on the first read. If loading throws, the getter returns
                    // null and leaves the field null, so the next read tries again.
                    return _LookUptailles ??= new ObservableCollection<Model.taille>(mycontext.tailles);
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _LookUptailles = value;
                RaisePropertyChanged(nameof(LookUptailles));
            }
        }
        public System.Nullable<int> Myuniteventeid { get; set; }
        ObservableCollection<Model.unitevente> _Lookupunitevente = null;
        public ObservableCollection<Model.unitevente> Lookupunitevente
        {
            get
            {
                try
                {
                    // Sales units are loaded untracked, unlike sizes and colours.
                    return _Lookupunitevente ??= new ObservableCollection<Model.unitevente>(mycontext.uniteventes.AsNoTracking());
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _Lookupunitevente = value;
                RaisePropertyChanged(nameof(Lookupunitevente));
            }
        }
        ObservableCollection<Model.couleur> _LookUpcouleurs = null;
        public ObservableCollection<Model.couleur> LookUpcouleurs
        {
            get
            {
                try
                {
                    // Colours are loaded on the first read and cached; a failure returns null and
                    // the next read tries again.
                    return _LookUpcouleurs ??= new ObservableCollection<Model.couleur>(mycontext.couleurs);
                }
                catch (Exception)
                {
                }
                return null;
            }
            set
            {
                _LookUpcouleurs = value;
                RaisePropertyChanged(nameof(LookUpcouleurs));
            }
        }
        decimal _Myqtedeclinaison;
        public decimal Myqtedeclinaison
        {
            get
            {
                return _Myqtedeclinaison;
            }
            set
            {
                // The notification is raised even when the value is unchanged, so bindings refresh
                // after the reset in Affectdeclinaison.
                if (_Myqtedeclinaison != value)
                {
                    _Myqtedeclinaison = value;
                }
                RaisePropertyChanged(nameof(Myqtedeclinaison));
            }
        }
        string couleurtaille;
        [Command]
        public void Affectdeclinaison()
        {
            try
            {
                // A negative quantity changes no data, but the finally block still resets the
                // quantity to 0.
                if (Myqtedeclinaison < 0)
                    return;
                if (_Mydata.Count >= 1)
                {
                    var y = new ObservableCollection<Object>();
                    foreach (var item in _Mydata)
                    {

                        // Each row must be an ExpandoObject that has the three colour keys;
                        // otherwise the cast or the key lookup throws, and the error is shown in a
                        // message box.
                        IDictionary<string, Object> obj = (ExpandoObject)item;
                        IDictionary<string, Object> dict = new ExpandoObject();
                        var keys = obj.Keys.Where(x => x != "couleurid" && x != "couleur" && x != "couleurcode");
                        dict["couleurid"] = obj["couleurid"];
                        dict["couleur"] = obj["couleur"];
                        dict["couleurcode"] = obj["couleurcode"];
                        foreach (var column in keys)
                        {
                            // Convert.ToInt32 rounds halves to even, so 2.5 becomes 2 and 3.5
                            // becomes 4.
                            dict[column] = Convert.ToInt32(Myqtedeclinaison);
                        }
                        y.Add(dict as ExpandoObject);
                    }
                    // Assigning the field and then raising the notification swaps in the new rows
                    // in a single change.
                    _Mydata = y;
                    RaisePropertyChanged(nameof(Mydata));
                    var taille = 0;
                    // Without a grid, the data is updated but the headers are not relabelled.
                    if (griddeclinaison == null)
                        return;
                    foreach (var c1 in griddeclinaison.Columns)
                    {
                        if (c1.MappingName != "couleurid" && c1.MappingName != "couleur" && c1.MappingName != "couleurcode")
                        {
                            try
                            {
                                // A size column's MappingName is expected to be a size id; a name
                                // that does not parse is skipped by the empty catch.
                                taille = Convert.ToInt32(c1.MappingName);
                                c1.TextAlignment = System.Windows.TextAlignment.Center;
                            }
                            catch (Exception ex)
                            {
                            }
                            if (taille > 0)
                            {
                                // A column mapped to "12" gets the taillelibelle of the size whose
                                // tailleid is 12 as its header; when no size matches, the header
                                // is left as it was.
                                var s = LookUptailles.Where(p => p.tailleid.Equals(taille)).FirstOrDefault();
                                if (s != null)
                                {
                                    c1.HeaderText = s.taillelibelle;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Runs on every path, including the early return for a negative quantity, so the
                // input always goes back to 0 and raises its notification.
                Myqtedeclinaison = 0;
            }
        }

        public string Couleurtaille
        {
            get
            {
                return couleurtaille;
            }
            // Always raises the notification, even when the value is unchanged.
            set
            {
                if (couleurtaille != value)
                {
                    couleurtaille = value;

                }
                RaisePropertyChanged(nameof(Couleurtaille));
            }
        }
        private int _Myviewid;
        Model.masterview _Selectedview;
        List<Model.masterview> _view;
        /// <summary>
        /// Both exemption flags start false.
        /// </summary>
        bool Isexoneretaxe = false;
        bool isexoneretva = false;
        List<tarifclientdet> mytarif = null;
        bool istransfere = false;
        private int Mytarifid = 0;
        private bool IsLockedPrix = false;
        private decimal mypoidbrut;
        private decimal myPoidnet;
        decimal _Mystock;
        private decimal _Myqte;
        private decimal _Myqtebyunite;
        private decimal _Mynbrunite;
        private decimal mylargeur;
        private decimal mylongueur;
        private bool _showdimention = false;

        /// <summary>
        /// The decimal amount fields start at 0 until they are assigned.
        /// </summary>
        private decimal _Myht;
        private decimal _Mybrutht;
        private decimal _Mynetht;
        private decimal _Myttc;
        private decimal _Mynetuttc;
        private decimal _Mynetttc;
        private decimal _Myremise;
        private decimal _Myvremise;
        /// <summary>
        /// Nullable, so a product id that has not been set stays null and is distinct from 0.
        /// </summary>
        private System.Nullable<long> _Myproduitid;
        private decimal _Myvtva;
        private decimal _Myvdc;
        private decimal _Myvfodec;
        string mylot;
        string mydescription;
        string mydescriptiontechnique;
        /// <summary>
        /// Filled by CustomMethod and exposed through LookUpproduits.
        /// </summary>
        private ObservableCollection<Model.produit> _LookUpproduits;
        bool iscurentpromo = false;
        Model.produit selectedProduct;
        object myCurrentItem;
        object detdetail;
    }
}
