/*
 * Computes each product's stock at one site as of a chosen end date and shows the rows in a
 * DevExpress grid. Consulter loads the site's base-product stock rows, and when datefin is before
 * today it recomputes every row: calculerqte starts from the latest validated inventory before
 * datefin and applies sales-side movements, then adds the result of getachat, which covers
 * transfers, receipts, purchases, returns and production and also yields price and cost figures.
 * Both query methods read the shared Myproduitid, Myproduit2id, Mysiteid and datefin rather than
 * taking them as arguments, so Consulter sets Myproduitid before each call. loadgrid must store
 * the grid before Consulter or MyPrint run.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Syncfusion.Windows.Controls;

namespace Galvalia.Views
{
    public class stockbydateViewModel:ViewModelBase
    {
        /// <summary>
        /// Backing field for mycontext; the getter creates a departmentContext on first read and
        /// every later query in this view model reuses that same instance.
        /// </summary>
        private departmentContext _context;
        protected departmentContext mycontext
        {
            get
            {
                if (_context == null)
                {
                    _context = new departmentContext();
                }

                return _context;
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        
        public virtual DateTime? datedebut
        {
            get;
            set;
        }

        /// <summary>
        /// Upper bound for the inventory lookup and for every movement query; Consulter recomputes
        /// quantities only when this date falls before today.
        /// </summary>
        public virtual DateTime? datefin
        {
            get;
            set;
        }

        private int _selectedannee;

        public virtual long Myclientid
        {
            get;
            set;
        }

        /// <summary>
        /// Raises a change notification only when the value actually differs, so assigning the
        /// current year again is silent.
        /// </summary>
        public int Selectedannee
        {
            get { return _selectedannee; }
            set
            {
                if (_selectedannee != value)
                {
                    _selectedannee = value;
                    this.RaisePropertyChanged("Selectedannee");
                }
            }
        }
        /// <summary>
        /// Prints the rows currently visible in the grid, so any filter or sort applied in the grid
        /// shapes the printed list. A string argument "0", "1" or "2" picks the title; any other
        /// value leaves the title empty. The argument's text is passed on as well, so the print
        /// routine gets both the title and the raw mode code.
        /// </summary>
        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                String mytitre = "";
                MyMasterObjectSource MyDataGrid = new MyMasterObjectSource();
                // VisibleItems holds the grid's rows as objects; each one is cast back to stock,
                // so rows of another type become null entries in the printed list.
                ObservableCollection<stock> MyListe = new ObservableCollection<stock>((mygrid.VisibleItems as ObservableCollection<object>).Select(x => x as stock).ToList());
                if (obj is string x)
                    switch (x)
                    {
                        case "0":
                            mytitre = "Stock ";
                            break;
                        case "1":
                            mytitre = "Stock Non Valorisé ";
                            break;
                        case "2":
                            mytitre = "Stock Préparatoire ";
                            break;
                        default:
                            break;
                    }
                mycalcul.PrintMystockliste(MyListe, mytitre, obj.ToString());
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Same pattern as Selectedannee: only a differing value is stored and announced.
        /// </summary>
        private int _selectedtrimestre;
        public int Selectedtrimestre
        {
            get { return _selectedtrimestre; }
            set
            {
                if (_selectedtrimestre != value)
                {
                    _selectedtrimestre = value;
                    this.RaisePropertyChanged("Selectedtrimestre");
                }
            }
        }
        private client _SelectedClient;
        /// <summary>
        /// Returns without notifying when the same client is assigned again, so bindings only
        /// refresh on a real change.
        /// </summary>
        public client SelectedClient
        {
            get
            {
                return _SelectedClient;
            }
            set
            {
                if (_SelectedClient == value)
                {
                    return;
                }

                _SelectedClient = value;

                this.RaisePropertyChanged("SelectedClient");

            }
        }
        private List<int> _listeannees = new List<int>();

        /// <summary>
        /// The setter compares list references, so mutating the current list in place and assigning
        /// it back raises no notification; a new list instance is needed.
        /// </summary>
        public List<int> Listeannees
        {
            get { return _listeannees; }
            set
            {
                if (value == _listeannees) return;
                _listeannees = value;
                RaisePropertyChanged(nameof(Listeannees));
            }
        }
        private List<int> _listetrims = new List<int>();

        public List<int> Listetrims
        {
            get { return _listetrims; }
            set
            {
                if (value == _listetrims) return;
                _listetrims = value;
                RaisePropertyChanged(nameof(Listetrims));
            }
        }
        private int _Mysiteid;

        /// <summary>
        /// Takes the site from mydbinit.mysite as the default. If that throws, Mysiteid stays 0,
        /// which Consulter and generer treat as no site and return early.
        /// </summary>
        public stockbydateViewModel(bool showcorrection = false)
        {
            try
            {
               
                Mysiteid = mydbinit.mysite.siteid;
                // The setter returns without notifying when the value equals the current one (for
                // example 0), so this explicit raise makes sure bindings read the site at least
                // once.
                base.RaisePropertyChanged("Mysiteid");
               
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Product currently being computed; Consulter overwrites it for each row, so after a run
        /// it holds the last row's product.
        /// </summary>
        private long Myproduitid { get; set; }
        /// <summary>
        /// When null, every movement query ignores produit2id; when set by getparams, every query
        /// is narrowed to that value.
        /// </summary>
        private long? Myproduit2id { get; set; }


        public int Mysiteid
        {
            get
            {
                return _Mysiteid;
            }
            set
            {
                if (_Mysiteid == value)
                {
                    return;
                }
                _Mysiteid = value;
                this.RaisePropertyChanged("Mysiteid");
            }
        }
        private ObservableCollection<site> _Lookupsite;


        /// <summary>
        /// Each read rebuilds the collection from the whole sites set and overwrites _Lookupsite,
        /// so every binding read runs a query and a value assigned through the setter lasts only
        /// until the next read. Any exception makes the getter return null.
        /// </summary>
        public ObservableCollection<site> Lookupsite
        {
            get
            {
                try
                {
                    _Lookupsite = new ObservableCollection<site>(mycontext.sites);
                    return _Lookupsite;
                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _Lookupsite = value;
                this.RaisePropertyChanged("Lookupsite");
            }
        }
      
        public decimal Myqtestock { get; set; }

        private ObservableCollection<produit> _LookUpproduits = new ObservableCollection<produit>();
        /// <summary>
        /// Each read queries untracked products that have isstock set and ismasque false and passes
        /// them through produit.GetProduitInfo2; getparams raises a change for this property so
        /// bindings reread it.
        /// </summary>
        public ObservableCollection<produit> LookUpproduits
        {
            get
            {
                try
                {

                    return new ObservableCollection<produit>(produit.GetProduitInfo2(mycontext.produits.AsNoTracking().Where(x => x.isstock && x.ismasque == false)));

                }
                catch (Exception ex)
                {
                }
                return null;
            }
            set
            {
                _LookUpproduits = value;
                this.RaisePropertyChanged("LookUpproduits");
            }
        }
        private int _Myviewid;

        /// <summary>
        /// Unlike Mysiteid, this setter notifies even when the value is unchanged.
        /// </summary>
        public int Myviewid
        {
            get
            {
                return _Myviewid;
            }
            set
            {
                _Myviewid = value;
                this.RaisePropertyChanged("Myviewid");
            }
        }
        public virtual List<Column> Columns { get; set; }
        

        /// <summary>
        /// Configures a grid from the masterview settings stored for a class name and view id. The
        /// search panel, filter row and total row follow the stored flags. Columns come from the
        /// visible masterviewdet lines in ordree order and are typed by their stored CLR type name.
        /// Summaries and sorts are then added. When no masterview is found, the grid is left
        /// untouched and Columns keeps its previous value.
        /// </summary>
        public void Affectcolumns(GridControl griddata, int viewid, string classename)
        {
            try
            {
                List<Column> Mycolumns = new List<Column>();
                masterview Param1 = mydbinit.GetMasterview(classename, viewid, mycontext);

                if (Param1 != null)
                {
                    griddata.View.ShowSearchPanelMode = Param1.allowfiltermulticolumn ? ShowSearchPanelMode.Always : ShowSearchPanelMode.Never;
                    // Position code 0 maps to Center, 1 to Stretch and 2 to Right; any other value
                    // gives Left.
                    griddata.View.SearchPanelHorizontalAlignment = Param1.filtermulticolumnposition == 0 ? System.Windows.HorizontalAlignment.Center : Param1.filtermulticolumnposition == 1 ? System.Windows.HorizontalAlignment.Stretch : Param1.filtermulticolumnposition == 2 ? System.Windows.HorizontalAlignment.Right : System.Windows.HorizontalAlignment.Left;
                    (griddata.View as TableView).ShowAutoFilterRow = !Param1.hidefilterrow;
                    griddata.View.ShowTotalSummary = Param1.showsummary;
                    var showcriteria = Param1.showcriteria;
                    List<masterviewdet> mylieene = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == viewid && x.visible == true).OrderBy(x => x.ordree).ToList();
                    // True when the user lacks the "showinfoachat" right; decimal columns that
                    // expose purchase prices or costs are then left out.
                    var callcout = !mydbinit.verifdroitbyname("showinfoachat");


                    foreach (masterviewdet vv in mylieene)
                    {
                        if (vv.coltype == "System.Int64")
                            Mycolumns.Add(new Column(vv.libelle, vv.caption, FieldTypes.Int, vv.displayformat, vv.largeur, vv.minlargeur, vv.maxlargeur, vv.istotal, showcriteria));
                        else if (vv.coltype == "System.Decimal")
                        {
                            // Matching is by substring of the field name. For example,
                            // "valeurachatht" contains "achat" and "coutht" contains "cout", so
                            // both are skipped for a user without the right.
                            if (callcout && (vv.libelle.Contains("pamp") || vv.libelle.Contains("achat") || vv.libelle.Contains("valeurstock") || vv.libelle.Contains("valeurach") || vv.libelle.Contains("cout"))) continue;

                            // Decimal columns without a stored format get three decimals with
                            // grouped thousands.
                            Mycolumns.Add(new Column(vv.libelle, vv.caption, FieldTypes.Decimal, !string.IsNullOrEmpty(vv.displayformat) ? vv.displayformat : "{0:### ### ##0.000}", vv.largeur, vv.minlargeur, vv.maxlargeur, vv.istotal, showcriteria));
                        }
                        else if (vv.coltype == "System.Boolean")
                            Mycolumns.Add(new Column(vv.libelle, vv.caption, FieldTypes.Bool, vv.displayformat, vv.largeur, vv.minlargeur, vv.maxlargeur, istotal: false, ShowCriteria: false));
                        else if (vv.coltype == "System.DateTime")
                            Mycolumns.Add(new Column(vv.libelle, vv.caption, FieldTypes.Date, !string.IsNullOrEmpty(vv.displayformat) ? vv.displayformat : "dd/MM/yyyy", vv.largeur, vv.minlargeur, vv.maxlargeur, istotal: false, showcriteria));
                        else
                            Mycolumns.Add(new Column(vv.libelle, vv.caption, FieldTypes.String, vv.displayformat, vv.largeur, vv.minlargeur, vv.maxlargeur, vv.istotal, showcriteria));
                    }
                    // Columns is assigned before the summaries are built, so the bound column list
                    // is set even if a later step throws into the catch.
                    Columns = Mycolumns;

                    // Affectation des sums
                    if (Param1.showsummary)
                    {
                        // The first non-total column carries a row count and every istotal column
                        // carries a sum formatted with its Mask. For example, columns [libelle,
                        // qtestock (total)] give a count on libelle and a sum on qtestock. Items
                        // are appended to TotalSummary, so calling this again on the same grid
                        // adds a second set.
                        List<Column> lstcolumns = Mycolumns.Where(x => x.Istotal == false).ToList();
                        if (lstcolumns != null)
                        {
                            Column mycol = lstcolumns.FirstOrDefault();
                            if (mycol != null)
                            {
                                griddata.TotalSummary.Add(new GridSummaryItem
                                {
                                    SummaryType = DevExpress.Data.SummaryItemType.Count,
                                    FieldName = mycol.FieldName,
                                    DisplayFormat = "{0}"
                                });
                            }
                            foreach (Column x in Mycolumns.Where(x => x.Istotal == true))
                            {
                                griddata.TotalSummary.Add(new GridSummaryItem
                                {
                                    SummaryType = DevExpress.Data.SummaryItemType.Sum,
                                    FieldName = x.FieldName,
                                    DisplayFormat = x.Mask
                                });
                            }
                        }
                    }

                    // Affectation des tries
                    if (Param1.allowSorting)
                    {
                        List<masterviewtrie> mytris = Param1.masterviewtrie;
                        if (mytris != null)
                        {
                            // Existing sorts are cleared first, so only the stored sorts apply, in
                            // ascending ordree; any tritype other than "Ascending" sorts
                            // descending.
                            griddata.ClearSorting();
                            foreach (masterviewtrie xx in mytris.OrderBy(x => x.ordree))
                            {
                                griddata.SortInfo.Add(new GridSortInfo(xx.libelle, xx.tritype == "Ascending" ? ListSortDirection.Ascending : ListSortDirection.Descending));
                            }
                        }
                    }
                    // Pins the first grid column to the left edge so it stays visible while
                    // scrolling horizontally.
                    if (griddata.Columns.Count > 0)
                        griddata.Columns[0].Fixed = FixedStyle.Left;
                }

            }
            catch (Exception)
            {

            }
        }
        private List<string> exeltype = new List<string>();
        private bool refrechcolumns = true;

        /// <summary>
        /// Asks for confirmation and then saves inside a transaction on its own departmentContext,
        /// separate from mycontext; that context is disposed when the using block ends. If the save
        /// fails, the transaction is rolled back and the error text is shown. With no site selected
        /// (0), nothing happens.
        /// </summary>
        [Command]
        public void generer(object obj)
        {

            try
            {

                if (Mysiteid == 0) return;
                var dxr = DXMessageBox.Show("Confirmation", "Voulez vous générer bon transfert ?", System.Windows.MessageBoxButton.YesNo);
                if (dxr == System.Windows.MessageBoxResult.No) return;


                using (departmentContext dc = new departmentContext())
                {
                    try
                    {
                        dc.Database.BeginTransaction();
                        dc.SaveChanges();
                        dc.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        dc.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                    }

                }
                DXMessageBox.Show("Operation effctuée  avec sussés");
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);

            }
        }

        [Command]
        public void Remplir(object obj)
        {
        }
        public virtual DateTime? Mydatelivraison { get; set; }
        [Command]
        public void MyClose(object obj)
        {
            try
            {
                DevAVDbViewModel.DefaultMenu.RemoveByid("verifstockView");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Keeps the first grid passed in; later calls are ignored once a grid is stored. Consulter
        /// and MyPrint both rely on this field.
        /// </summary>
        [Command]
        public void loadgrid(object obj)
        {
            try
            {
                if (obj != null && mygrid == null)
                {
                    mygrid = (GridControl)obj;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        public int SelectedModeIndex { get; set; }
        private ObservableCollection<stock> _detjournalproduits;
        /// <summary>
        /// Static, so one dialog reference is shared by every instance of this view model;
        /// Consulter replaces it with a new dialog on each run.
        /// </summary>
        private static ProgressDialog pb;
        public virtual DateTime? heuredebut
        {
            get;
            set;
        }

        public virtual DateTime? heurefin
        {
            get;
            set;
        }

        private GridControl mygrid;

        /// <summary>
        /// Reads optional "produitid" (boxed long), "siteid" (boxed int) and "produit2id" (boxed
        /// long) entries and ignores any other key. Unboxing needs the exact type: an int stored
        /// under "produitid" throws, the catch absorbs it and Consulter is not reached. With a null
        /// dictionary it goes straight to Consulter.
        /// </summary>
        public void getparams(Dictionary<string, object> parameter)
        {
            try
            {
                if (parameter != null)
                {
                    base.RaisePropertyChanged("LookUpproduits");
                    foreach (KeyValuePair<string, object> x in parameter)
                    {
                        if (x.Key == "produitid")

                            Myproduitid = (long)x.Value;
                        if (x.Key == "siteid")

                            Mysiteid = (int)x.Value;
                        if (x.Key == "produit2id")

                           Myproduit2id = (long)x.Value;
                    }
                    base.RaisePropertyChanged("Myproduitid");
                    base.RaisePropertyChanged("Mysiteid");
                    base.RaisePropertyChanged("Myproduit2id");
                }


                // Reloads the grid for the site that may just have been set.
                Consulter(null);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Returns four values in a fixed order: the net quantity change from transfers,
        /// deliveries, purchase invoices, supplier returns and production; the higher of the last
        /// delivery and last invoice unit price; a weighted average purchase value; and the last
        /// production cost. Values are only added at the end, so any exception yields an empty
        /// list. The local Myqtestock hides the property of the same name, which is left unchanged.
        /// With isinterval true, the lower date bound is dropped from the movement queries.
        /// </summary>
        private List<decimal> getachat(DateTime? datedepart, TimeSpan? myheuredeb, DateTime? datefin = null, bool isinterval = false)
        {
            decimal Myqtestock = 0;
            List<decimal> listparam = new List<decimal>();
            try
            {
                // transferts émis
                var qtecommandeventetrans = detbontransfert.GetProduitInfo(mycontext.detbontransferts.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                                                               && (!isinterval && datedepart.HasValue ? x.bontransfert.bontransfertdate >= datedepart : true
                                                                )
                                                              && (datefin != null ? x.bontransfert.bontransfertdate <= datefin : true)), null).ToList();

                // The same transfer table is read twice: lines where this site is the sender
                // (siteid) subtract here, and lines where it is the receiver (siterecepteurid) add
                // further down.
                Myqtestock -= qtecommandeventetrans.Sum(x => x.qte);

                // bons de sortie
                var qtecommandevente = detbonsortie.GetProduitInfo(mycontext.detbonsorties.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                                                               && (!isinterval && datedepart.HasValue ? x.bonsortie.bonsortiedate >= datedepart : true
                                                                )
                                                              && (datefin != null ? x.bonsortie.bonsortiedate <= datefin : true))).ToList();

                Myqtestock -= qtecommandevente.Sum(x => x.qte);

                // bons d'entrée
                var qtecommandeeventree = detbonentree.GetProduitInfo(mycontext.detbonentrees.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                                                               && (!isinterval && datedepart.HasValue ? x.bonentree.bonentreedate >= datedepart : true
                                                                )
                                                              && (datefin != null ? x.bonentree.bonentreedate <= datefin : true))).ToList();

                Myqtestock += qtecommandeeventree.Sum(x => x.qte);
                // transferts reçus
                var qtecommandeeventren = detbontransfert.GetProduitInfo(mycontext.detbontransferts.AsNoTracking().Where(x => x.siterecepteurid == Mysiteid && x.produitid == Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                                                               && (!isinterval && datedepart.HasValue ? x.bontransfert.bontransfertdate >= datedepart : true
                                                                )
                                                              && (datefin != null ? x.bontransfert.bontransfertdate <= datefin : true)), null).ToList();

                Myqtestock += qtecommandeeventren.Sum(x => x.qte);

                //fbl
                decimal coutfbl = 0;
                decimal totalht = 0;
                decimal qtefbl = 0;
                decimal qtenbl = 0;
                // Delivery lines count only outside accounting mode. The quantity uses lines since
                // datedepart, but the price data uses every line up to datefin, so cost history
                // reaches past the last inventory.
                if (mydbinit.isdbcompta == false)
                {
                    List<detfbl> detfbls = detfbl.GetProduitInfo(mycontext.detfbls.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                                                               && (!isinterval && datedepart.HasValue ? x.fbl.fbldate >= datedepart : true
                                                                )
                                                               && (datefin != null ? x.fbl.fbldate <= datefin : true))).ToList();

                    List<detfbl> detfblachats = detfbl.GetProduitInfo(mycontext.detfbls.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                                                               && (datefin != null ? x.fbl.fbldate <= datefin : true))).ToList();
                    qtefbl = detfbls.Sum(x => x.qte);
                    totalht = detfblachats.Sum(x => x.totalhtnet);
                    qtenbl = detfblachats.Sum(x => x.qte);
                    //dernièr prix facture d'achat
                    detfbl? Myfacture = detfblachats.Where(x => x.totalhtnet > 0).OrderByDescending(x => x.fbl.fbldate).FirstOrDefault();
                    if (Myfacture != null)
                        coutfbl = Myfacture.totalhtnet / Myfacture.qte;
                    Myqtestock += qtefbl;

                }
                //Facture d'achat
                decimal coutfacture = 0;
                decimal totalhtfacture = 0;
                decimal qtencfacture = 0;
                // Outside accounting mode, invoice lines linked to a delivery line are excluded
                // because that delivery is already counted above. This query's upper bound is
                // strictly before datefin, while most other queries include datefin itself.
                var qtecommandeeventen = detffacture.GetProduitInfo(mycontext.detffactures.AsNoTracking().Where(x => x.siteid == Mysiteid && (mydbinit.isdbcompta ? true : x.detfblid == null) && x.produitid == Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                                                              && (!isinterval && datedepart.HasValue ? x.ffacture.ffacturedate >= datedepart : true
                                                               )
                                                              && (datefin != null ? x.ffacture.ffacturedate < datefin : true))).ToList();
                List<detffacture> detfactureachats = detffacture.GetProduitInfo(mycontext.detffactures.AsNoTracking().Where(x => x.siteid == Mysiteid && (mydbinit.isdbcompta ? true : x.detfblid == null) && x.produitid == Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                                                               && (datefin != null ? x.ffacture.ffacturedate < datefin : true))).ToList();
                totalhtfacture = detfactureachats.Sum(x => x.totalhtnet);
                qtencfacture = detfactureachats.Sum(x => x.qte);
                //dernière prix facture d'achat
                detffacture? Myfacturefachat = detfactureachats.Where(x => x.totalhtnet > 0).OrderByDescending(x => x.ffacture.ffacturedate).FirstOrDefault();
                if (Myfacturefachat != null)
                    coutfacture = Myfacturefachat.totalhtnet / Myfacturefachat.qte;
                Myqtestock += qtecommandeeventen.Sum(x => x.qte);
                decimal coutfactureunitaire = coutfbl;
                // Keeps the higher of the two last unit prices; for example 12 from a delivery and
                // 12.5 from an invoice give 12.5.
                if (coutfacture > coutfactureunitaire) coutfactureunitaire = coutfacture;
                decimal valeurstock;
                // Weighted average over all purchases up to datefin. For example, deliveries
                // totalling 1000 for 80 units and invoices totalling 500 for 20 units give 1500 /
                // 100 = 15. With no purchased quantity, the last unit price is used instead.
                if ((qtencfacture + qtenbl)>0)
                    valeurstock = (totalht + totalhtfacture) / (qtencfacture + qtenbl);
                else 
                    valeurstock = coutfactureunitaire;

                // avoir fournisseur
                var detfavoirs = detfavoir.GetProduitInfo(mycontext.detfavoirs.AsNoTracking().Where(x => x.siteid == Mysiteid && (mydbinit.isdbcompta ? true : x.detfbrid == null) && x.produitid == Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                                                              && (!isinterval && datedepart.HasValue ? x.favoir.favoirdate >= datedepart : true
                                                               )
                                                              && (datefin != null ? x.favoir.favoirdate <= datefin : true))).ToList();

                Myqtestock -= detfavoirs.Sum(x => x.qte);

                // retour bl
                if (mydbinit.isdbcompta == false)
                {
                    // Supplier return lines are read directly, without a GetProduitInfo pass, and
                    // only outside accounting mode.
                    var detretoursbl = mycontext.detfbrs.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                                                             && (!isinterval && datedepart.HasValue ? x.fbr.fbrdate >= datedepart : true
                                                              )
                                                             && (datefin != null ? x.fbr.fbrdate <= datefin : true)).ToList();
                    Myqtestock -= detretoursbl.Sum(x => x.qte);

                }
                decimal valeurstockboncommande = 0;
                // production
                if (mydbinit.isproduction)
                {

                    //suivi utilisation
                    List<fichesuiveuse> suiveuse = fichesuiveuse.GetfichesuiveuseInfo(mycontext.fichesuiveuses.AsNoTracking().Where(x => x.siteid == Mysiteid && x.confirme == true && x.produitid == Myproduitid
                                                            && (!isinterval && datedepart.HasValue ? x.fichesuiveusedate >= datedepart : true)
                                                            && (datefin != null ? x.fichesuiveusedate <= datefin : true))).ToList();
                    fichesuiveuse? MylastCout = suiveuse.OrderByDescending(x => x.fichesuiveusedate).FirstOrDefault();
                    if (MylastCout != null)
                        valeurstockboncommande = MylastCout.coututotal;
                    Myqtestock += suiveuse.Sum(x => (x.qteunitaire > 0) ? x.qtereel / x.qteunitaire : x.qtereel);

                    // Consumption of this product as an input is subtracted from lot lines when
                    // both lot flags are set, and from sheet detail lines otherwise, so exactly
                    // one of the two sources is used.
                    if (mydbinit.lotprodobligatoire == true && mydbinit.mpgroupebynomchimique == true)
                    {
                        
                        var correctionLot = detlotfichesuiveuse.GetdetlotInfo(mycontext.detlotfichesuiveuses.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && x.fichesuiveuse.confirme == true
                                                             && (!isinterval && datedepart.HasValue ? x.fichesuiveuse.fichesuiveusedate >= datedepart : true)
                                                             && (datefin != null ? x.fichesuiveuse.fichesuiveusedate <= datefin : true))).ToList();

                        Myqtestock -= correctionLot.Sum(x => x.qte);
                    }
                    else
                    {
                        var correctionDet = fichesuiveusedet.GetfichesuivedetInfo3(mycontext.fichesuiveusedets.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && x.fichesuiveuse.confirme == true
                                                             && (!isinterval && datedepart.HasValue ? x.fichesuiveuse.fichesuiveusedate >= datedepart : true)
                                                             && (datefin != null ? x.fichesuiveuse.fichesuiveusedate <= datefin : true))).ToList();

                        Myqtestock -= correctionDet.Sum(x => x.qtereel);
                    }
                    // emballages
                    var qtcmembiage = emballage.GetfichesuivedetInfo(mycontext.emballages.AsNoTracking().Where(x => x.siteid == Mysiteid && x.fichesuiveuse.confirme == true && x.produitid == Myproduitid
                                                             && (!isinterval && datedepart.HasValue ? x.fichesuiveuse.fichesuiveusedate >= datedepart : true)
                                                            && (datefin != null ? x.fichesuiveuse.fichesuiveusedate <= datefin : true))).ToList();


                    Myqtestock-=qtcmembiage.Sum(x => x.qte);
                }
                // Consulter reads these values by position 0 to 3, so this order must be kept.
                listparam.Add(Myqtestock);
                listparam.Add(coutfactureunitaire);
                listparam.Add(valeurstock);
                listparam.Add(valeurstockboncommande);
            }
            catch (Exception)
            {
                return listparam;
            }
            return listparam;
        }
        public bool Iscorrection { get; set; }
        public decimal Myqtestockreel { get; set; }
        public decimal Myqteentree { get; set; }
        public decimal Myqtesortie { get; set; }
        /// <summary>
        /// Each run starts a new progress dialog and empties the grid source. It then loads the
        /// site's stock rows that have no produit2id. Only when datefin is before today does it
        /// recompute each row from movements; otherwise the rows show as loaded. The finished
        /// collection is announced and the grid is refreshed.
        /// </summary>
        [Command]
        public void Consulter(object args)
        {
            pb = new ProgressDialog();
            try
            {
                detjournalproduits = new ObservableCollection<stock>();
                RaisePropertyChanged("detjournalproduits");
                // With no site the method returns before the dialog is shown, leaving an empty
                // grid.
                if (Mysiteid == 0) return;

                IQueryable<stock> detjournalproduit = mycontext.stocks.Where(x => x.siteid == Mysiteid && x.produit2id ==null);

                detjournalproduits = new ObservableCollection<stock>(stock.GetstockInfo(detjournalproduit));
                if (datefin != null)
                {
                    var dt = datefin.ToDateTime();
                    // Today's date counts as not past, so choosing today or a later date shows the
                    // loaded stock unchanged.
                    if (dt < DateTime.Now.Date)
                    {

                        // The progress range is set from the count of the same query used to fill
                        // the rows, so it matches the loop's iterations.
                        pb.SetProgressProprity(1, mycalcul.Count(detjournalproduit), false);
                        pb.Show();
                        int iteration3 = 0;
                        foreach (var xx in detjournalproduits)
                        {
                            iteration3 = iteration3 + 1;
                            // The query methods read the shared Myproduitid, so it must be set
                            // before calculerqte. Myproduit2id stays as getparams left it, and a
                            // non-null value narrows every row's queries.
                            Myproduitid = xx.produitid;
                            pb.UpdateProgress(iteration3);

                            List<decimal> listparam = calculerqte();
                            if (listparam != null && listparam.Count > 0)
                            {
                                // Positions follow calculerqte: quantity, unit price, average
                                // value, production cost.
                                xx.qtestock = listparam[0];
                                xx.prixht = listparam[1];
                                xx.pamp = (listparam[2]);
                                xx.coutht = listparam[3];

                                //si produit fourniture le cout devient prix 
                                if (xx.produit.typeproduitid == 3 && xx.coutht > 0)
                                {
                                    xx.prixht = xx.coutht;
                                }
                                // For type 3 products still without a price, the stored cost price
                                // is used.
                                if (xx.produit.typeproduitid == 3 && xx.prixht <= 0)
                                {
                                    xx.prixht = xx.produit.cout_revient;

                                }
                                // Last fallback is the catalogue purchase price net of discount;
                                // for example ht_achat 20 with remise_achat 10 gives 20 × 0.9 =
                                // 18.
                                if (xx.prixht <= 0)
                                    xx.prixht = xx.produit.ht_achat * Math.Round(1 - (xx.produit.remise_achat / 100), 3);
                                // Stock value uses the average value when positive, otherwise the
                                // unit price; for example 12 units at pamp 15 give 180.000.
                                xx.valeurstockht = xx.pamp > 0 ? Math.Round(xx.qtestock * (xx.pamp), 3) : Math.Round(xx.qtestock * (xx.prixht), 3);
                                // Combined percentage multiplier; for example dcachat 0,
                                // fodecachat 1 and tvaachat 19 give 1.01 × 1.19 = 1.2019, applied
                                // to the HT values to get TTC.
                                var coeff = (1 + ((xx.produit.dcachat + xx.produit.fodecachat) / 100)) * (1 + (xx.produit.tvaachat / 100));
                                xx.valeurstockttc = xx.valeurstockht * coeff; ;
                                xx.valeurachatht = Math.Round(xx.qtestock * xx.prixht, 3);
                                xx.valeurachatttc = xx.valeurachatht * coeff;
                                // Sale values use the catalogue sale prices, with quantity and
                                // price each rounded to six decimals.
                                xx.valeurventeht = Math.Round(xx.qtestock, 6) * Math.Round(xx.produit.ht_vente, 6);
                                xx.valeurventettc = Math.Round(xx.qtestock, 6) * Math.Round(xx.produit.ttc_vente, 6);
                                // Writes the computed price onto the in-memory product so columns
                                // bound to it show the value as of datefin; nothing in this method
                                // saves the context.
                                xx.produit.ht_achat = xx.prixht;
                                xx.produit.ttc_achat = xx.prixht * coeff;
                            }

                        }

                    }
                }
                // Rows were changed in place, so the collection reference did not change; this
                // notification and the grid refresh make the updated values appear.
                RaisePropertyChanged("detjournalproduits");
                // Needs the grid stored by loadgrid; if none is set, the exception lands in the
                // catch, which shows its message and closes the dialog.
                mygrid.RefreshData();
                pb.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                pb.Close();
            }
        }

        [Command]
        public List<decimal> calculerqte()
        {
            List<decimal> listparam = new List<decimal>();
            decimal Myqtestock = 0;
            // lister la dérnieres correction
            try
            {
                DateTime? datedepart = null;
                TimeSpan? myheuredeb = null;
                bool isinterval = false;
                // Takes the latest validated inventory line for this site and product dated strictly before
                // datefin as the starting point. Its real count becomes the opening quantity, and
                // its date becomes the lower bound for every movement query below. With no
                // inventory, datedepart stays null, every movement up to datefin is counted, and
                // the start is zero.
                detinventaire? lastinventaire = detinventaire.GetdetinventaireInfo(mycontext.detinventaires.AsNoTracking().Where(x => x.siteid == Mysiteid && x.validee == true && x.produitid == Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true) && x.dateaffectaion < datefin)).ToList().OrderByDescending(x => x.dateaffectaion.Date).ThenByDescending(x => x.dateaffectaion.TimeOfDay).FirstOrDefault();
                if (lastinventaire != null)
                {
                    datedepart = lastinventaire.dateaffectaion;
                    myheuredeb = lastinventaire.dateaffectaion.TimeOfDay;
                    Myqtestock = lastinventaire.stockreel;
                }

                // correction
                if (mydbinit.isdbcompta == false)
                {
                    // Outside accounting mode, delivery lines to customers (detcbl) subtract from
                    // stock. The lower bound is inclusive, so movements stamped at the inventory's
                    // exact date are also counted.
                    var qtencorrection = detcbl.GetProduitInfo(mycontext.detcbls.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                                                         && (!isinterval && datedepart.HasValue ? x.cbl.cbldate >= datedepart : true) && (datefin != null ? x.cbl.cbldate <= datefin : true))).ToList();
                    Myqtestock -= qtencorrection.Sum(x => x.qte);

                }

                // Tickets are skipped in accounting mode or when ignoreticket is set; sold lines
                // subtract and returned lines add back.
                if (mydbinit.isdbcompta == false && mydbinit.ignoreticket == false)
                {
                    var qtecommandeTicket = detcticket.GetInfodet(mycontext.detctickets.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && x.retour == false
                                                              && (!isinterval && datedepart.HasValue ? x.cticket.cticketdate >= datedepart : true) && (datefin != null ? x.cticket.cticketdate <= datefin : true))).ToList();

                    Myqtestock -= qtecommandeTicket.Sum(x => x.qte);

                    //retour ticket

                    var qtecommandeTicketret = detcticket.GetInfodet(mycontext.detctickets.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && x.retour == true
                                                              && (!isinterval && datedepart.HasValue ? x.cticket.cticketdate >= datedepart : true) && (datefin != null ? x.cticket.cticketdate <= datefin : true))).ToList();

                    Myqtestock += qtecommandeTicketret.Sum(x => x.qte);


                }
                //vente facture client
                if (mydbinit.ignorecfacture == false)
                {
                    // Customer invoices count unless ignorecfacture is set; outside accounting
                    // mode, lines linked to a delivery or a ticket are excluded because those were
                    // already subtracted above.
                    var qtecfacturefvente = detcfacture.GetProduitInfo(mycontext.detcfactures.AsNoTracking().Where(x => x.siteid == Mysiteid && (mydbinit.isdbcompta ? true : x.detcblid == null) && (mydbinit.isdbcompta ? true : x.detcticketid == null) && x.produitid == Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                                                                && (!isinterval && datedepart.HasValue ? x.cfacture.cfacturedate >= datedepart : true)
                                                                && (datefin != null ? x.cfacture.cfacturedate <= datefin : true)
                                                                )).ToList();
                    Myqtestock -= qtecfacturefvente.Sum(x => x.qte);
                }




                //avoir client
                var qtcaveoirclt = detcavoir.GetProduitInfo(mycontext.detcavoirs.AsNoTracking().Where(x => x.siteid == Mysiteid && (mydbinit.isdbcompta ? true : x.detcbrid == null) && x.produitid == Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                                                                    && (!isinterval && datedepart.HasValue ? x.cavoir.cavoirdate >= datedepart : true)
                                                                    && (datefin != null ? x.cavoir.cavoirdate <= datefin : true))).ToList();
                Myqtestock += qtcaveoirclt.Sum(x => x.qte);


                //Retour bl client//
                if (mydbinit.isdbcompta == false)
                {
                    var qtcretourcbr = detcbr.GetProduitInfo(mycontext.detcbrs.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduitid && (Myproduit2id != null ? x.produit2id == Myproduit2id : true)
                                                                    && (!isinterval && datedepart.HasValue ? x.cbr.cbrdate >= datedepart : true)
                                                                    && (datefin != null ? x.cbr.cbrdate <= datefin : true))).ToList();
                    Myqtestock += qtcretourcbr.Sum(x => x.qte);
                }

                // isinterval stays false here, so getachat applies the same inventory-based lower
                // bound as the queries above.
                List<decimal> listparam2 = getachat(datedepart, myheuredeb, datefin, isinterval);
                if (listparam2 != null && listparam2.Count > 0)
                    Myqtestock += listparam2[0];

                listparam.Add(Myqtestock);
                // Price and cost values pass through from getachat unchanged.
                listparam.Add(listparam2[1]);
                listparam.Add(listparam2[2]);
                listparam.Add(listparam2[3]);
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }


            return listparam;
        }
        /// <summary>
        /// Source of the stock grid; Consulter replaces it at the start of each run and edits its
        /// rows in place afterwards.
        /// </summary>
        public ObservableCollection<stock> detjournalproduits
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

                RaisePropertyChanged("detjournalproduits");
            }
        }
        public ObservableCollection<ParentTestData> Data { get; set; }
        public ObservableCollection<ParentTestData> Databr { get; set; }
        private ObservableCollection<TestData> _SelectedItems;
        private ObservableCollection<TestData> _SelectedbrItems;

        public ObservableCollection<TestData> SelectedItems
        {
            get { return _SelectedItems; }
            set
            {
                _SelectedItems = value;
                RaisePropertyChanged("SelectedItems");
            }
        }
        public ObservableCollection<TestData> SelectedbrItems
        {
            get { return _SelectedbrItems; }
            set
            {
                _SelectedbrItems = value;
                RaisePropertyChanged("SelectedbrItems");
            }
        }
        private bool selectAllItems;

        /// <summary>
        /// Setting this flag copies the value to IsSelected on every row of Data, so Data must be
        /// assigned before it is set.
        /// </summary>
        public bool SelectAllItems
        {
            get
            {
                return selectAllItems;
            }
            set
            {
                selectAllItems = value;
                RaisePropertyChanged("SelectAllItems");
                foreach (var test in Data)
                {
                    test.IsSelected = value;


                }
            }
        }
        private bool selectbrAllItems;

        /// <summary>
        /// Same as SelectAllItems, applied to the rows of Databr.
        /// </summary>
        public bool SelectbrAllItems
        {
            get
            {
                return selectbrAllItems;
            }
            set
            {
                selectbrAllItems = value;
                RaisePropertyChanged("SelectbrAllItems");
                foreach (var test in Databr)
                {
                    test.IsSelected = value;


                }
            }
        }
        private ObservableCollection<ParentTestData> _SelectedfactItems;

        public ObservableCollection<ParentTestData> SelectedfactItems
        {
            get { return _SelectedfactItems; }
            set
            {
                _SelectedfactItems = value;
                RaisePropertyChanged("SelectedfactItems");
            }
        }
    }

}
