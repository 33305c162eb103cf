/*
 * Builds a list of products to label, lets the user reshape it, then sends it to a barcode
 * printing dialog. The constructor checks the runtime type of the data it receives, along with the
 * promo and sale flags. That data can be sales detail lines, stock rows, product rows or
 * discount-code rows. It looks up product views through one lazily created database context and
 * fills Listeprintproduits, which the grid shows because the window is its own data context.
 * Afterwards the list can be replaced by the advanced filter (the Selected… lists and
 * Myfournisseurid read by Afficher) or by a reference/barcode search, and one label quantity can
 * be set on all visible rows. MyPrint expands each chosen row into as many barcodeprint records as
 * its quantity and opens barcodectsearch with them and the sites passed in.
 */
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Core.ConditionalFormatting;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Win32;
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour barcodeprintctView.xaml
    /// </summary>
    public partial class barcodeprintctView : Window, INotifyPropertyChanged
    {

        private departmentContext _context;
        /// <summary>
        /// Creates the context on first read and keeps it for the window's lifetime. Every query
        /// here (constructor, search, filter, lookup lists) goes through that one instance unless
        /// the setter replaces it.
        /// </summary>
        public departmentContext mycontext
        {
            get
            {
                if (_context == null)
                    _context = new departmentContext();
                return _context;
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        #region INotify Property
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check skips raising when no handler is attached yet, for example during
        /// construction before bindings exist.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion 
        public long Mydocumentid { get; set; }
        public string Mylibellesite { get;  set; }
        public int Mytypeid { get; set; }
        public site Mysite { get; set; }
        public site Mysite2 { get; set; }
        object barcodedata { get; set; }
        public decimal tauxpromo { get; set; }
        public bool ispromo { get; set; }    

        #region PRoprites

        /// <summary>
        /// Starts as an empty collection, so any input the constructor does not handle leaves an
        /// empty grid rather than a null source.
        /// </summary>
        private ObservableCollection<produitctview> _Listeprintproduits = new ObservableCollection<produitctview>();


       
        /// <summary>
        /// The runtime type of barcodedata picks the branch. A List&lt;produitctview&gt; is used as
        /// given only when issolde is true, and List&lt;Detailvente&gt; is handled both with and
        /// without promo. List&lt;stock&gt; and List&lt;vdetcodesoldepromo&gt; are handled only
        /// when ispromo is true. Any other type, or null, leaves the list empty. title only
        /// replaces the window title when non-empty; typeid, the sites and the flags are stored for
        /// later use.
        /// </summary>
        public barcodeprintctView(Object barcodedata, string title = "", int typeid = 0, bool issolde = false, site site = null, site site2 = null, bool ispromo = false, decimal tauxpromo = 0)
        {

            try
            {


                


                InitializeComponent();

                // Bindings resolve against this window's own properties, which is how the grid
                // reaches Listeprintproduits.
                this.DataContext = this;

                this.barcodedata = barcodedata;

                this.Mysite = site;
                this.Mysite2 = site2;
                // Mylibellesite stays null when no site is given.
                if (site != null)
                    this.Mylibellesite = site.siteabrege;
                if (!string.IsNullOrEmpty(title))
                    this.Title = title;

                this.Issolde = issolde;

                this.ispromo = ispromo;

                this.Mytypeid = typeid;

                if (barcodedata != null)
                {


                    // In sale mode the caller supplies ready rows, so they are wrapped without any
                    // database lookup or price recalculation.
                    if (issolde && barcodedata is List<produitctview>)
                    {
                        Listeprintproduits = new ObservableCollection<produitctview>((List<produitctview>)barcodedata);
                    }
                    else if (barcodedata is List<Detailvente>)
                    {
                        List<Detailvente> mydetails = barcodedata as List<Detailvente>;

                        // Promo mode ignores sold quantities: each distinct product gets exactly
                        // one row with quantity 1 and a discounted price.
                        if (ispromo)
                        {

                            // Lines without a product id are dropped and duplicates removed, so
                            // three lines of the same product give one id.
                            var lsprod = mydetails.Where(x => x.produitid != null).Select(x => (long)x.produitid).Distinct().ToList();


                            // The id filter runs in the database through Contains. ToList then
                            // brings the rows into memory so the projection into produitctview
                            // runs in LINQ to Objects. The price after discount is ttc_vente × (1
                            // − tauxpromo/100) rounded to three decimals, using the constructor
                            // argument. For example, 12.50 at 10 gives 11.250, and a rate of 0
                            // keeps the full price.
                            List<produitctview> lspview = mycontext.produitsviews.AsNoTracking().Where(x => lsprod.Contains(x.produitid)).ToList().Select(x => new produitctview
                            {
                                produitid = x.produitid,
                                produitcode = x.produitcode,
                                reference = x.reference,
                                barcode2 = x.barcode2,
                                produitlibelle = x.produitlibelle,
                                ht_vente = x.ht_vente,
                                ttc_vente = x.ttc_vente,
                                ttcapresremise = Math.Round(x.ttc_vente * (1 - tauxpromo / 100), 3),
                                remiseduau = tauxpromo,
                                familleid = x.familleid,
                                famillelibelle = x.famillelibelle,
                                sousfamilleid = x.sousfamilleid,
                                sousfamillelibelle = x.sousfamillelibelle,
                                fournisseurid = x.fournisseurid,
                                fournisseur = x.fournisseur,
                                categoryid = x.categoryid,
                                categorylibelle = x.categorylibelle,
                                category2id = x.category2id,
                                category2libelle = x.category2libelle,
                                category3id = x.category3id,
                                category3libelle = x.category3libelle,
                                category4id = x.category4id,
                                category4libelle = x.category4libelle,


                                qtebarcode = 1
                            }).ToList();


                            // Sorted by categoryid (rayon), then sous-famille label, product code
                            // and ordree. Every constructor branch uses this same order.
                            Listeprintproduits = new ObservableCollection<produitctview>(lspview.OrderBy(x => x.categoryid).ThenBy(x => x.sousfamillelibelle).ThenBy(x => x.produitcode).ThenBy(x => x.ordree));

                            RaisePropertyChanged("Listeprintproduits");
                        }
                        else
                        {
                            // Starts empty so that, if the join matches nothing, the grid gets an
                            // empty list rather than null.
                            List<produitctview> maitems = new List<produitctview>();    

                            // This flag chooses between size/colour variants, joined on produit2id
                            // against produitctviews, and plain products, joined on produitid
                            // against produitsviews. Window_Loaded uses the same flag to hide the
                            // size and colour columns.
                            if (mydbinit.Istaillecouleur) // la taille et couleur ou non




                            {

                                // Loads the whole variant view into memory, so the join below is
                                // done in LINQ to Objects, not in the database.
                                var lspview = mycontext.produitctviews.AsNoTracking().ToList();

                                // Lines are first summed per (produitid, produit2id), then matched
                                // to their variant row. GroupJoin followed by SelectMany over
                                // Details acts as an inner join, so a variant missing from the
                                // view yields no row. For example, lines of 2 and 3 for the same
                                // variant give one row with qtebarcode 5. Pairs whose produitid is
                                // null are dropped after the join.
                                maitems = mydetails.GroupBy(v => new { v.produitid, v.produit2id }).Select(g => new Detailvente
                                {
                                    produitid = g.Key.produitid,
                                    produit2id = g.Key.produit2id,
                                    qte = g.Sum(v => v.qte)

                                }).GroupJoin(lspview, prod => prod.produit2id, detail => detail.produit2id, (prod, Details) => new { prod, Details })
                                .SelectMany(a => a.Details, (a, m) => new { a.prod, m }).Where(x => x.prod.produitid != null).Select(x => new produitctview
                                {
                                    produitid = (long)x.prod.produitid,
                                    produitcode = x.m.produitcode,
                                    produit2code = x.m.produit2code,
                                    reference = x.m.reference,
                                    barcode2 = x.m.barcode2,
                                    produitlibelle = x.m.produitlibelle,
                                    produit2id = (long)x.prod.produit2id,
                                    tailleid = x.m.tailleid,
                                    taillelibelle = x.m.taillelibelle,
                                    couleurid = x.m.couleurid,
                                    couleurlibelle = x.m.couleurlibelle,
                                    ht_vente = x.m.ht_vente,
                                    ttc_vente = x.m.ttc_vente,
                                    ttcapresremise = x.m.ttc_vente,
                                    remiseduau = 0,
                                    familleid = x.m.familleid,
                                    famillelibelle = x.m.famillelibelle,
                                    sousfamilleid = x.m.sousfamilleid,
                                    sousfamillelibelle = x.m.sousfamillelibelle,
                                    fournisseurid = x.m.fournisseurid,
                                    fournisseur = x.m.fournisseur,
                                    categoryid = x.m.categoryid,
                                    categorylibelle = x.m.categorylibelle,
                                    category2id = x.m.category2id,
                                    category2libelle = x.m.category2libelle,
                                    category3id = x.m.category3id,
                                    category3libelle = x.m.category3libelle,
                                    category4id = x.m.category4id,
                                    category4libelle = x.m.category4libelle,

                                    qtebarcode = x.prod.qte

                                }).ToList();
                            }
                            else
                            {

                                // Same pattern without variants: the full product view is loaded
                                // into memory and joined on produitid.
                                List<produitsview> lspview = mycontext.produitsviews.AsNoTracking().ToList();
                        
                                // The grouping still keys on produit2id although only produitid is
                                // kept. Lines of one product carrying different produit2id values
                                // therefore stay separate rows, each joined to the same product
                                // with its own summed quantity. Outside promo mode the price after
                                // discount equals the catalogue price and the discount is 0.
                                maitems = mydetails.GroupBy(v => new { v.produitid, v.produit2id }).Select(g => new Detailvente
                                {
                                    produitid = g.Key.produitid,
                                    qte = g.Sum(v => v.qte)

                                }).GroupJoin(lspview, prod => prod.produitid, detail => detail.produitid, (prod, Details) => new { prod, Details })
                                .SelectMany(a => a.Details, (a, m) => new { a.prod, m }).Where(x => x.prod.produitid != null).Select(x => new produitctview
                                {
                                    produitid = (long)x.prod.produitid,
                                    produitcode = x.m.produitcode,
                                    reference = x.m.reference,
                                    barcode2 = x.m.barcode2,
                                    produitlibelle = x.m.produitlibelle,
                                    ht_vente = x.m.ht_vente,
                                    ttc_vente = x.m.ttc_vente,
                                    ttcapresremise = x.m.ttc_vente,
                                    remiseduau = 0,
                                    familleid = x.m.familleid,
                                    famillelibelle = x.m.famillelibelle,
                                    sousfamilleid = x.m.sousfamilleid,
                                    sousfamillelibelle = x.m.sousfamillelibelle,
                                    fournisseurid = x.m.fournisseurid,
                                    fournisseur = x.m.fournisseur,
                                    categoryid = x.m.categoryid,
                                    categorylibelle = x.m.categorylibelle,
                                    category2id = x.m.category2id,
                                    category2libelle = x.m.category2libelle,
                                    category3id = x.m.category3id,
                                    category3libelle = x.m.category3libelle,
                                    category4id = x.m.category4id,
                                    category4libelle = x.m.category4libelle,

                                    qtebarcode = x.prod.qte

                                }).ToList();

                            }

                            // Same ordering as the promo branch, so the grid looks the same
                            // whatever the input.
                            Listeprintproduits = new ObservableCollection<produitctview>(maitems.OrderBy(x => x.categoryid).ThenBy(x => x.sousfamillelibelle).ThenBy(x => x.produitcode).ThenBy(x => x.ordree));

                            RaisePropertyChanged("Listeprintproduits");

                        }
                    }
                    else if (barcodedata is List<stock>)
                    {
                        List<stock> mydetails = barcodedata as List<stock>;


                        // Stock rows produce a list only in promo mode; otherwise the list keeps
                        // its initial empty state.
                        if (ispromo)
                        {

                            // Distinct non-null product ids, each of which becomes one row with
                            // quantity 1.
                            var listeproduitid = mydetails.Where(x => x.produitid != null).Select(x => x.produitid).Distinct().ToList();


                            // Same database filter and rounding as the sales promo branch. For
                            // example, ttc_vente 80 with tauxpromo 25 gives 60.000.
                            List<produitctview> ls = mycontext.produitsviews.AsNoTracking().Where(x => listeproduitid.Contains(x.produitid)).ToList().Select(x => new produitctview
                            {
                                produitid = x.produitid,
                                produitcode = x.produitcode,
                                reference = x.reference,
                                barcode2 = x.barcode2,
                                produitlibelle = x.produitlibelle,
                                ht_vente = x.ht_vente,
                                ttc_vente = x.ttc_vente,
                                ttcapresremise = Math.Round(x.ttc_vente * (1 - tauxpromo / 100), 3),
                                remiseduau = tauxpromo,
                                familleid = x.familleid,
                                famillelibelle = x.famillelibelle,
                                sousfamilleid = x.sousfamilleid,
                                sousfamillelibelle = x.sousfamillelibelle,
                                fournisseurid = x.fournisseurid,
                                fournisseur = x.fournisseur,
                                categoryid = x.categoryid,
                                categorylibelle = x.categorylibelle,
                                category2id = x.category2id,
                                category2libelle = x.category2libelle,
                                category3id = x.category3id,
                                category3libelle = x.category3libelle,
                                category4id = x.category4id,
                                category4libelle = x.category4libelle,


                                qtebarcode = 1
                            }).ToList();


                            Listeprintproduits = new ObservableCollection<produitctview>(ls.OrderBy(x => x.categoryid).ThenBy(x => x.sousfamillelibelle).ThenBy(x => x.produitcode).ThenBy(x => x.ordree));

                            RaisePropertyChanged("Listeprintproduits");
                        }
                    }
                    else if (barcodedata is List<vdetcodesoldepromo>)
                    {
                        List<vdetcodesoldepromo> mydetails = barcodedata as List<vdetcodesoldepromo>;


                        // Discount-code rows produce a list only in promo mode.
                        if (ispromo)
                        {

                            var listeproduitid = mydetails.Where(x => x.produitid != null).Select(x => x.produitid).Distinct().ToList();


                            var lspv = mycontext.produitsviews.AsNoTracking().Where(x => listeproduitid.Contains(x.produitid)).ToList();

                         
                            // Rows are used as they come, one grid row per input row with quantity
                            // 1, so duplicate input rows give duplicate grid rows. Each row's own
                            // old price and discount drive the label. ancienprix becomes
                            // ttc_vente, and the price after discount is ancienprix × (1 −
                            // remise/100) rounded to three decimals, so 40 with remise 15 gives
                            // 34.000.
                            List<produitctview> ls = mydetails.Select(x => new produitctview
                            {
                                produitid = x.produitid,
                                produitcode = x.produitcode,
                                reference = x.reference,
                                barcode2 = x.barcode2,
                                produitlibelle = x.produitlibelle,
                                ht_vente = x.ht_vente,
                                ttc_vente = x.ancienprix,
                                ttcapresremise = Math.Round(x.ancienprix * (1 - x.remise / 100), 3),
                                remiseduau = x.remise,
                                familleid = x.familleid,
                                famillelibelle = x.famillelibelle,
                                sousfamilleid = x.sousfamilleid,
                                sousfamillelibelle = x.sousfamillelibelle,
                                fournisseurid = x.fournisseurid,
                                fournisseur = x.fournisseur,
                                categoryid = x.categoryid,
                                categorylibelle = x.categorylibelle,
                                category2id = x.category2id,
                                category2libelle = x.category2libelle,
                                category3id = x.category3id,
                                category3libelle = x.category3libelle,
                                category4id = x.category4id,
                                category4libelle = x.category4libelle,


                                qtebarcode = 1
                            }).ToList();


                            Listeprintproduits = new ObservableCollection<produitctview>(ls.OrderBy(x => x.categoryid).ThenBy(x => x.sousfamillelibelle).ThenBy(x => x.produitcode).ThenBy(x => x.ordree));

                            RaisePropertyChanged("Listeprintproduits");
                        }
                    }
                }


                // Adds a footer total that counts the grid's rows using the produit2id field and
                // shows the bare number.
                GridSummaryItem cib = new GridSummaryItem();

                cib.SummaryType = DevExpress.Data.SummaryItemType.Count;

                cib.FieldName = "produit2id";


                cib.DisplayFormat = "{0}";



                gridControl.TotalSummary.Add(cib);




            }
            catch (Exception ex)
            {
            }


        }




        /// <summary>
        /// data source
        /// </summary>
        public ObservableCollection<produitctview> Listeprintproduits
        {
            get
            {
                try
                {
                    return _Listeprintproduits;
                }
                catch (Exception ex)
                {
                }

                return null;
            }
            set
            {
                // Only replacing the whole collection raises a change here; edits inside existing
                // rows are not announced. Code that changes quantities calls
                // gridControl.RefreshData to redraw.
                _Listeprintproduits = value;

                RaisePropertyChanged("Listeprintproduits");
            }
        }


        /// <summary>
        /// Copied from the constructor's issolde flag and forwarded unchanged to the print dialog.
        /// </summary>
        bool Issolde { get; set; }
        /// <summary>
        /// Turns the chosen grid rows into one barcodeprint record per label and opens the print
        /// dialog modally.
        /// </summary>
        private void MyPrint(object obj)
        {
            try
            {

                List<produitctview> maitems = new List<produitctview>();



                // Two or more selected rows print only those rows. A single selected row, or none,
                // prints every row the grid's current filter and sort leave visible, in display
                // order.
                if (gridControl.SelectedItems != null && gridControl.SelectedItems.Count > 1)

                {
                    maitems = (gridControl.SelectedItems as ObservableCollection<object>).Select(x => x as produitctview).ToList();
                }
                else
                {
                    maitems = (gridControl.VisibleItems as ObservableCollection<object>).Select(x => x as produitctview).ToList();
                }

               
                var mystocks = new ObservableCollection<barcodeprint>();

                foreach (var item in maitems)
                {
                    // qtebarcode is converted to an int and counted down, adding one record per
                    // pass. A quantity of 3 adds three identical records, and 0 or a negative
                    // value adds none.
                    for (int qte = Convert.ToInt32(item.qtebarcode); qte > 0; qte--)
                    {
                       
                        // Label fields come from the row as follows. marque is category2libelle,
                        // saison is category4libelle and rayon is categorylibelle. prixttc is the
                        // catalogue price, and prixttcapresremise is the price computed by the
                        // constructor or stored in the view.
                        mystocks.Add(new barcodeprint
                        {
                            produitid = item.produitid,
                            produitcode = item.produitcode,
                            produit2code = item.produit2code,
                            produitlibelle = item.produitlibelle,
                            produitlibellecourt =item.produitlibellecourt,
                            taillelibelle = item.taillelibelle,
                            couleurlibelle = item.couleurlibelle,
                            prixttc = item.ttc_vente,
                            remise = item.remiseduau,
                            prixttcapresremise = item.ttcapresremise,
                            barcode2 = item.barcode2,
                            reference = item.reference,
                            marquelibelle = item.category2libelle,
                            famillelibelle = item.famillelibelle,
                            sousfamillelibelle = item.sousfamillelibelle,
                            saisonlibelle = item.category4libelle,
                            rayonlibelle = item.categorylibelle



                        });
                    }
                }

                // Forwards the sale flag, both sites and the promo flag, so the dialog works in
                // the same context the window was opened with.
                barcodectsearch dialog = new barcodectsearch( Issolde, mystocks, Mysite,Mysite2,ispromo);

                // ShowDialog blocks until the print dialog is closed; nothing in this window
                // changes afterwards.
                dialog.ShowDialog();







            }
            catch (Exception ex)
            {



            }
        }

        private void Rr_Closed(object sender, EventArgs e)
        {

        }

        private void WindowsFormsHost_ChildChanged(object sender, System.Windows.Forms.Integration.ChildChangedEventArgs e)
        {
        }

        private void DXTabControl_SelectionChanged_3(object sender, TabControlSelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Uses the conditional-formatting value as the cell's result and marks the event handled,
        /// so that value is what the cell shows instead of the grid's default choice.
        /// </summary>
        private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
        {
            try
            {

                e.Result = e.ConditionalValue;
                e.Handled = true;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// When the grid unloads, its bound list is released and the field is cleared. Any handler
        /// that later reads gridControl finds null.
        /// </summary>
        private void gridControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {

                (sender as GridControl).ItemsSource = null;

                this.gridControl = null;
            }
            catch (Exception ex)
            {


            }
        }


        private void txtsearch_EditValueChanged(object sender, EditValueChangedEventArgs e)
        {

           


            try
            {
                // Every edit of the search box triggers a lookup, so a scanner that types a full
                // code ends up querying on each change.
                var rftxt = txtsearch.Text;
                if(!string.IsNullOrEmpty(rftxt))
                {
                    // Exact match against reference, barcode2 or produitcode. When several
                    // products match, only the first row returned is used.
                    var produittrouve = mycontext.produits.AsNoTracking().Where(x => x.reference == rftxt || x.barcode2 == rftxt || x.produitcode==rftxt).FirstOrDefault();

                    if(produittrouve!=null)
                    {
                        // Clears the box for the next scan. If that re-enters this handler, the
                        // empty-text check stops it immediately.
                        txtsearch.Text = "";

                        // Replaces the whole list rather than adding to it. The new list holds
                        // every produitctviews row of the found product, such as all its
                        // size/colour variants, so earlier rows and quantities are lost.
                        Listeprintproduits = new ObservableCollection<produitctview>(mycontext.produitctviews.Where(x=>x.produitid==produittrouve.produitid));
                        RaisePropertyChanged("Listeprintproduits");

                        // Sets ItemsSource directly besides the binding, then RefreshData redraws
                        // the rows.
                        gridControl.ItemsSource = Listeprintproduits;

                        gridControl.RefreshData();
                    }

                    
                }

            }
            catch (Exception ex)
            {

            }
        }

        private void btprint2_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btprint3_Click(object sender, RoutedEventArgs e)
        {

        }

      

        private void btconfig_Click(object sender, RoutedEventArgs e)
        {

        }

        private void btclose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Supplier filter read by Afficher; a value of 0 or below means no supplier condition.
        /// </summary>
        public virtual long Myfournisseurid { get; set; }
        fournisseur _SelectedFournisseur;
        public fournisseur SelectedFournisseur
        {
            get
            {
                return _SelectedFournisseur;

            }
            set
            {
                // Assigning the same instance again returns early, so no change notification is
                // raised.
                if (_SelectedFournisseur == value)
                    return;
                _SelectedFournisseur = value;
                RaisePropertyChanged("SelectedFournisseur");
            }
        }


        List<object> selectedmarques;
        /// <summary>
        /// Holds the marque (category2) ids chosen in the filter dialog as boxed values. Afficher
        /// unboxes each to int. The setter compares references, so assigning the same list instance
        /// raises nothing.
        /// </summary>
        public List<object> Selectedmarques
        {
            get
            {
                return selectedmarques;
            }

            set
            {
                if (this.selectedmarques != value)
                {
                    this.selectedmarques = value;
                    this.RaisePropertyChanged("Selectedmarques");
                }
            }
        }


        List<object> selectedsaisonss;
        /// <summary>
        /// Saison (category4) ids chosen for the filter, unboxed to int by Afficher.
        /// </summary>
        public List<object> Selectedsaisonss
        {
            get
            {
                return selectedsaisonss;
            }

            set
            {
                if (this.selectedsaisonss != value)
                {
                    this.selectedsaisonss = value;
                    this.RaisePropertyChanged("Selectedsaisonss");
                }
            }
        }

        List<object> selectedrayon;
        /// <summary>
        /// Rayon (category) ids chosen for the filter, unboxed to int by Afficher.
        /// </summary>
        public List<object> Selectedrayons
        {
            get
            {
                return selectedrayon;
            }

            set
            {
                if (this.selectedrayon != value)
                {
                    this.selectedrayon = value;
                    this.RaisePropertyChanged("Selectedrayons");
                }
            }
        }

        List<object> selectedfamilles;
        /// <summary>
        /// Famille ids chosen for the filter, unboxed to int by Afficher.
        /// </summary>
        public List<object> Selectedfamilles
        {
            get
            {
                return selectedfamilles;
            }

            set
            {
                if (this.selectedfamilles != value)
                {
                    this.selectedfamilles = value;
                    this.RaisePropertyChanged("Selectedfamilles");
                }
            }
        }


        List<object> selectedsousfamilles;
        /// <summary>
        /// Sous-famille ids chosen for the filter, unboxed to int by Afficher.
        /// </summary>
        public List<object> Selectedsousfamilles
        {
            get
            {
                return selectedsousfamilles;
            }

            set
            {
                if (this.selectedsousfamilles != value)
                {
                    this.selectedsousfamilles = value;
                    this.RaisePropertyChanged("Selectedsousfamilles");
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole list from produitctviews using the current filter selections. It is
        /// called after the filter dialog is confirmed and by the display button.
        /// </summary>
        private void Afficher(object obj)
        {
            try
            {

                List<int> distfamilleid = new List<int>();

                List<int> distsousfamilleid = new List<int>();



                List<int> distsaisons = new List<int>();

                List<int> distmarques = new List<int>();

                List<int> distrayons = new List<int>();

                // Each is… flag starts true and is switched off below when its list is empty or
                // contains every option.
                bool isfamille = true;

                if (Selectedfamilles != null)
                {
                    foreach (var item in Selectedfamilles)
                    {
                        // Each selected value is unboxed to int. A value that is not a boxed int
                        // throws InvalidCastException, which the catch at the end shows to the
                        // user.
                        distfamilleid.Add((int)item);
                    }
                }


                bool issousfamille = true;

                if (Selectedsousfamilles != null)
                {
                    foreach (var item2 in Selectedsousfamilles)
                    {
                        distsousfamilleid.Add((int)item2);
                    }
                }

               

              

                bool issaison = true;

                if (Selectedsaisonss != null)
                {
                    foreach (var item in Selectedsaisonss)
                    {
                        distsaisons.Add((int)item);
                    }
                }

                bool israyon = true;

                if (Selectedrayons != null)
                {
                    foreach (var item in Selectedrayons)
                    {
                        distrayons.Add((int)item);
                    }
                }



                bool ismarque = true;

                if (Selectedmarques != null)
                {
                    foreach (var item in Selectedmarques)
                    {
                        distmarques.Add((int)item);
                    }
                }

                bool isfournisseur = false;

                // Myfournisseurid above 0 is the only way the supplier condition is switched on.
                if (Myfournisseurid > 0)
                {
                    isfournisseur = true;

                }

                // Selecting nothing and selecting every famille both mean no famille condition.
                // With 5 familles in the table, 0 or 5 selected skips the condition, while 2
                // selected keeps only those 2. Comparing to this.familles.Count reads the table
                // again through the getter.
                if (distfamilleid.Count == 0 || distfamilleid.Count == this.familles.Count)
                {
                    isfamille = false;
                }


                // Same rule as for familles: none or all selected sous-familles means no
                // condition.
                if (distsousfamilleid.Count == 0 || distsousfamilleid.Count == this.sousfamilles.Count)
                {
                    issousfamille = false;
                }


                // Same rule for saisons, counted against the category4 table.
                if (distsaisons.Count == 0 || distsaisons.Count == this.saisons.Count)
                {
                    issaison = false;
                }


                // Same rule for rayons, counted against the categories table.
                if (distrayons.Count == 0 || distrayons.Count == this.rayons.Count)
                {
                    israyon = false;
                }

                // Same rule for marques, counted against the category2 table.
                if (distmarques.Count == 0 || distmarques.Count == this.marques.Count)
                {
                    ismarque = false;
                }


            
                // The flags and id lists are captured, so each ternary either applies its
                // condition or collapses to true. With a flag off, rows whose category id is null
                // pass. With it on, the null check excludes them before the cast. Results are
                // ordered by produitcode then ordree, unlike the constructor's order, and are not
                // tracked.
                var maitems = mycontext.produitctviews.AsNoTracking().Where(x => (true) &&


                 (isfournisseur ? x.fournisseurid == Myfournisseurid : true) &&


            (issaison ? x.category4id != null && distsaisons.Contains((int)x.category4id) : true) &&


            (ismarque ? x.category2id != null && distmarques.Contains((int)x.category2id) : true) &&

            (israyon ? x.categoryid != null && distrayons.Contains((int)x.categoryid) : true) &&


            (isfamille ? distfamilleid.Contains(x.familleid) : true) &&


            (issousfamille ? distsousfamilleid.Contains(x.sousfamilleid) : true)).OrderBy(x => x.produitcode).ThenBy(x => x.ordree).ToList(); ;



                // The filtered list replaces whatever the constructor or a search had loaded, so
                // quantities set earlier are lost.
                Listeprintproduits = new ObservableCollection<produitctview>(maitems);

                RaisePropertyChanged("Listeprintproduits");

                this.gridControl.ItemsSource = Listeprintproduits;
            }
            catch (Exception ex)
            {
                // Errors here, including a bad cast of a selected value, are shown in a message
                // box.
                DXMessageBox.Show(ex.Message);
            }
        }
        public decimal Myqteremplir { get; set; }
        /// <summary>
        /// Every read queries the sousfamilles table again and builds a new collection. A value
        /// assigned through the setter is replaced on the next read.
        /// </summary>
        public ObservableCollection<sousfamille> sousfamilles
        {
            get
            {
                try
                {

                    _sousfamilles = new ObservableCollection<sousfamille>(mycontext.sousfamilles);

                    return _sousfamilles;
                }
                catch (Exception ex)
                {
                }

                return null;
            }
            set
            {
                _sousfamilles = value;

                RaisePropertyChanged("sousfamilles");

            }
        }

        private ObservableCollection<sousfamille> _sousfamilles;


        /// <summary>
        /// Reloaded from the familles table on each read, like sousfamilles. Afficher compares its
        /// selection count against this.
        /// </summary>
        public ObservableCollection<famille> familles
        {
            get
            {
                try
                {
                    _familles = new ObservableCollection<famille>(mycontext.familles);

                    return _familles;
                }
                catch (Exception ex)
                {
                }

                return null;
            }
            set
            {
                _familles = value;

                RaisePropertyChanged("familles");

            }
        }
        private ObservableCollection<famille> _familles;

        /// <summary>
        /// Marques are the category2 rows, matching the category2id condition in Afficher. They are
        /// reloaded on each read.
        /// </summary>
        public ObservableCollection<category2> marques
        {
            get
            {
                try
                {
                    _marques = new ObservableCollection<category2>(mycontext.categories2);

                    return _marques;
                }
                catch (Exception ex)
                {
                }

                return null;
            }
            set
            {
                _marques = value;

                RaisePropertyChanged("marques");

            }
        }
        private ObservableCollection<category2> _marques;

        /// <summary>
        /// Saisons are the category4 rows, matching the category4id condition in Afficher. They are
        /// reloaded on each read.
        /// </summary>
        public ObservableCollection<category4> saisons
        {
            get
            {
                try
                {
                    _saisons = new ObservableCollection<category4>(mycontext.categories4);

                    return _saisons;
                }
                catch (Exception ex)
                {
                }

                return null;
            }
            set
            {
                _saisons = value;

                RaisePropertyChanged("saisons");

            }
        }
        private ObservableCollection<category4> _saisons;

        /// <summary>
        /// Rayons are the category rows, matching the categoryid condition in Afficher. They are
        /// reloaded on each read.
        /// </summary>
        public ObservableCollection<category> rayons
        {
            get
            {
                try
                {
                    _rayons = new ObservableCollection<category>(mycontext.categories);

                    return _rayons;
                }
                catch (Exception ex)
                {
                }

                return null;
            }
            set
            {
                _rayons = value;

                RaisePropertyChanged("rayons");

            }
        }
        private ObservableCollection<category> _rayons;


        private ObservableCollection<fournisseur> _LookUpfournisseurs = new ObservableCollection<fournisseur>();
        /// <summary>
        /// Each read builds a new collection from Model.fournisseur.GetfournisseurInfo over the
        /// suppliers set. _LookUpfournisseurs, written by the setter, is never returned.
        /// </summary>
        public ObservableCollection<fournisseur> LookUpfournisseurs
        {
            get
            {
                try
                {


                    return new ObservableCollection<fournisseur>(Model.fournisseur.GetfournisseurInfo(mycontext.fournisseurs));



                }
                catch (Exception ex)
                {
                }

                return null;
            }
            set
            {
               _LookUpfournisseurs = value;

                RaisePropertyChanged("LookUpfournisseurs");
            }
        }

        private void btnfiltre_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                barcodefilteravancee FenetreSaisie = new barcodefilteravancee();
                // The filter dialog shares this window as its data context, so its bindings read
                // and write this window's properties directly.
                FenetreSaisie.DataContext = this;
                var result = FenetreSaisie.ShowDialog();

                // ShowDialog returns a nullable bool; the list is rebuilt only when it is true,
                // and cancelling or closing keeps the current list.
                if (result != null && result.Value)
                {
                    Afficher(null);
                }
            }
            catch (Exception ex)
            {
            }
        }

        private void SimpleButton_Click(object sender, RoutedEventArgs e)
        {

        }

        private void SimpleButton_Click_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Sets one label quantity on every row the grid currently shows.
        /// </summary>
        private void btremplir_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // A quantity of zero or below leaves the list untouched.
                if (this.txtqte.Value <= 0)
                    return;

                // Only rows left visible by the grid's filter are targeted.
                var maitems = (gridControl.VisibleItems as ObservableCollection<object>).Select(x => x as produitctview).ToList();

                var lsp = maitems.Select(x => x.produit2id);


                // Matching is by produit2id against the full list. Any hidden row sharing a
                // produit2id with a visible row is also updated, for example every row with
                // produit2id 12 when one of them is visible.
                var lspd = Listeprintproduits.Where(x => lsp.Contains(x.produit2id));

                foreach (var item in lspd)
                {
                    // A value of 4 means MyPrint will make 4 labels for each of these rows.
                    item.qtebarcode = this.txtqte.Value;
                }

                RaisePropertyChanged("Listeprintproduits");

                // RefreshData makes the grid show the new quantities.
                this.gridControl.RefreshData();

            }
            catch (Exception ex)
            {
               System.Windows.MessageBox.Show(ex.Message,"", System.Windows.MessageBoxButton.OK,System.Windows.MessageBoxImage.Error);

            }
        }
        /// <summary>
        /// Reruns the filter with the current selections without opening the dialog.
        /// </summary>
        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Afficher(null);
            }
            catch (Exception ex)
            {
            }
        }

        private void SplitButton_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Prints from the current grid state using MyPrint's selection rule.
        /// </summary>
        private void bprint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MyPrint(null);
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Without size/colour management the couleurlibelle and taillelibelle columns are hidden.
        /// Each column lookup is checked for null, so a grid lacking that column is left as is.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if(!mydbinit.Istaillecouleur)

               
                { 
                var column = gridControl.Columns.Where(x => x.FieldName == "couleurlibelle").FirstOrDefault();
                if(column!=null)
                    column.Visible = false;
                 column = gridControl.Columns.Where(x => x.FieldName == "taillelibelle").FirstOrDefault();
                    if (column != null)
                        column.Visible = false;
                }




            }
            catch (Exception ex)
            {
            }
        }
    }
    #endregion
}
