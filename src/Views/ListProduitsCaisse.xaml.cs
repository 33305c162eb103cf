/*
 * Shows a point-of-sale product picker: a master grid of sellable products and a detail grid of
 * that product's stock variants. remplirprod builds the master list from the current family,
 * subfamily, saison and rayon selections, plus the favorite flag. Changing the current master row
 * runs remplirprod2, which queries the getstockprolongee database function for the site and
 * product and fills the detail list. Choosing a detail row hands it, with its parent product, to
 * caisseViewModel.DefaultCaisse.myrefreshArticle. Every query goes through one lazily created
 * departmentContext, and most failures are caught and ignored.
 */
using Galvalia.Model;
using Galvalia.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using ListProduitsCaisse = Galvalia.Views.ListProduitsCaisse;

namespace Galvalia.Views;
/// <summary>
/// Logique d'interaction pour ListProduitsCaisse.xaml
/// </summary>
public partial class ListProduitsCaisse : System.Windows.Controls.UserControl, INotifyPropertyChanged
{
    #region Properties
    /// <summary>
    /// Shared by every query and lazy lookup in this control; it is created on first read of
    /// mycontext and kept for the control's lifetime.
    /// </summary>
    private departmentContext _context;
    protected departmentContext mycontext
    {
        get { return _context ?? (_context = new departmentContext()); }
        set { _context = value; RaisePropertyChanged("mycontext"); }
    }

    /// <summary>
    /// RaisePropertyChanged fires this event; it stays null until a binding subscribes, hence the
    /// null check before invoking.
    /// </summary>
    public new event PropertyChangedEventHandler PropertyChanged;
    /// <summary>
    /// When true, remplirprod keeps only products whose id is in the favori list; it is set once by
    /// the constructor.
    /// </summary>
    private bool Isfavori = false;
    private void RaisePropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    private List<vproduit2stock> _LookupProduit2s = null;
    private List<Galvalia.Model.produitsview> _LookupProduits = null;
    private string TypeGroupe = "Tous";
    #endregion
    /// <summary>
    /// DataContext is set to the control before InitializeComponent so XAML bindings to
    /// LookupProduits and the filter collections resolve against it. Isfavori must be assigned
    /// before remplirprod, because the query reads it. Exceptions here are shown in a message box
    /// rather than swallowed.
    /// </summary>
    public ListProduitsCaisse(bool isfavori = false)
    {
        try
        {
            this.DataContext = this;
            InitializeComponent();
            this.Isfavori = isfavori;
            remplirprod();
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    public bool IsGroup { get; set; }
    /// <summary>
    /// Refreshed from mydbinit.mysite.siteid at every remplirprod2 call, so the detail query always
    /// uses the current site.
    /// </summary>
    int Mysiteid { get; set; }
    /// <summary>
    /// A null product sets an empty list rather than null, so the detail grid is cleared. Any
    /// exception leaves the previous detail list in place.
    /// </summary>
    void remplirprod2(Galvalia.Model.produitsview Currentproduit)
    {
        try
        {
            if (Currentproduit == null)
            {
                LookupProduit2s = new List<vproduit2stock>();
                return;
            }
            Mysiteid = mydbinit.mysite.siteid;
            // Empty or null references become a null parameter, and others are uppercased, e.g.
            // "ab12" becomes "AB12".
            var val = string.IsNullOrEmpty(Currentproduit.reference) == true ? null : Currentproduit.reference.ToUpper();
            // Because this is a FormattableString, FromSql sends the three interpolated values as
            // database parameters, not as pasted text. The selected column list has to match what
            // the vproduit2stock entity maps.
            FormattableString query = $"select  produitid,produit2code, barcode2, reference, produitlibelle, produitlibellecourt, produitcode, ht_vente, ttc_vente, tvavente, fodecvente, dcvente, taxefamilleid, promoactif, remiseduau, remise_vente, remise_achat, ht_achat, ttc_achat, tvaachat, fodecachat, dcachat, declinaison, codepromoid, datepremption, datedebutremise, datefinremise, isfidelite, ispack, tarifid, tarif, remise_max, familleid, famillelibelle, sousfamilleid, sousfamillelibelle, categoryid, categorylibelle, category2id, category2libelle, category3id, category3libelle, category4id, category4libelle, fournisseurid, fournisseur, uniteid, unitevente, uniteachat, unitestockage, isvente, isachat, isstock, groupeid, qtestock, siteid, ordree, produit2id, tailleid, taillelibelle, couleurid, couleurlibelle,couleurcode,stockinducator,entreeencour from getstockprolongee({Mysiteid},{Currentproduit.produitid},{val})";
            // Getproduit2stockInfo receives the raw rows and the product's ttc_vente. Sorting by
            // ordree happens in memory on its result.
            LookupProduit2s = vproduit2stock.Getproduit2stockInfo(mycontext.vproduit2stocks.FromSql(query).ToList(), Currentproduit.ttc_vente).OrderBy(x => x.ordree).ToList();
        }
        catch (Exception ex)
        {

        }
    }
    /// <summary>
    /// Rebuilds LookupProduits from the current filter selections and then sets the supplier
    /// column's visibility. An exception, including a failed cast of a selected item, is swallowed
    /// and leaves the previous list.
    /// </summary>
    void remplirprod()
    {
        try
        {
            bool isfamille;
            List<int> distfamilleid = new List<int>();
            bool issousfamille; List<int> distsousfamilleid = new List<int>();
            bool issaison; List<int> distsaisons = new List<int>();
            bool israyon; List<int> distrayons = new List<int>();
            List<long> distid;
            var distproduct = new List<int>();
            // Resetting to null means a filter with no selection is treated like an empty one
            // below; the earlier list instances are discarded.
            distfamilleid = null;
            distsousfamilleid = null;
            distrayons = null;
            distsaisons = null;
            isfamille = true;
            if (Selectedfamilles != null)
            {
                distfamilleid = new List<int>();
                // The selections are List<object>, so each item is cast to the concrete model type
                // here.
                foreach (Galvalia.Model.famille item in Selectedfamilles)
                {
                    distfamilleid.Add(item.familleid);
                }
            }

            issousfamille = true;
            if (Selectedsousfamilles != null)
            {
                distsousfamilleid = new List<int>();
                foreach (Galvalia.Model.sousfamille item in Selectedsousfamilles)
                {
                    distsousfamilleid.Add(item.sousfamilleid);
                }
            }

            issaison = true;
            if (Selectedsaisons != null)
            {
                distsaisons = new List<int>();
                foreach (Galvalia.Model.category4 item in Selectedsaisons)
                {
                    distsaisons.Add(item.category4id);
                }
            }

            israyon = true;
            if (Selectedrayons != null)
            {
                distrayons = new List<int>();
                foreach (Galvalia.Model.category item in Selectedrayons)
                {
                    distrayons.Add(item.categoryid);
                }
            }

            // A filter is dropped when nothing is selected or when the count equals the full
            // lookup count. For example, selecting 5 of 5 familles sets isfamille false, which is
            // the same as no family filter.
            if (distfamilleid == null || distfamilleid.Count == 0 || distfamilleid.Count == familles.Count)
            {
                isfamille = false;
            }

            if (distsousfamilleid == null || distsousfamilleid.Count == 0 || distsousfamilleid.Count == sousfamilles.Count)
            {
                issousfamille = false;
            }

            if (distsaisons == null || distsaisons.Count == 0 || distsaisons.Count == saisons.Count)
            {
                issaison = false;
            }

            if (distrayons == null || distrayons.Count == 0 || distrayons.Count == rayons.Count)
            {
                israyon = false;
            }
            // Loaded into memory on every call, even when Isfavori is false. AsNoTracking keeps
            // these rows out of the shared context's change tracker.
            distid = mycontext.produits.AsNoTracking().Where(x=>x.favori).Select(x => x.produitid).ToList();
            // Each optional condition is a ternary that yields true when its flag is false, so
            // only active filters restrict the rows; isvente is always required. The null checks
            // come before the int casts, so products with no category4id or categoryid are
            // excluded only when that filter is active.
            LookupProduits = mycontext.produitsviews.Where(x => (x.isvente == true)
                                   && (Isfavori ? distid.Any(vv => vv == x.produitid) : true)
                                   && (issaison ? x.category4id != null && distsaisons.Any(vv => vv == (int)x.category4id) : true)
                                   && (israyon ? x.categoryid != null && distrayons.Any(vv => vv == (int)x.categoryid) : true)
                                   && (isfamille ? distfamilleid.Any(vv => vv == x.familleid) : true)
                                   && (issousfamille ? distsousfamilleid.Any(vv => vv == x.sousfamilleid) : true)
            ).ToList();
            // If verifdroitbyname returns false for "showinfoachat", isuppinfoachat becomes true
            // and the fournisseur column is hidden.
            bool isuppinfoachat = !mydbinit.verifdroitbyname("showinfoachat");
            gridclt.Columns["fournisseur"].Visible = !isuppinfoachat;
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// The setter compares references, so only assigning a new list raises the change; remplirprod2
    /// always assigns a fresh list.
    /// </summary>
    public List<vproduit2stock> LookupProduit2s
    {
        get { return _LookupProduit2s; }
        set
        {
            if (_LookupProduit2s == value)
                return;
            _LookupProduit2s = value;
            RaisePropertyChanged("LookupProduit2s");
        }
    }

    public List<Galvalia.Model.produitsview> LookupProduits
    {
        get { return _LookupProduits; }
        set
        {
            if (_LookupProduits == value)
                return;
            _LookupProduits = value;
            RaisePropertyChanged("LookupProduits");
        }
    }

    private void gridclt_Loaded(object sender, System.Windows.RoutedEventArgs e)
    {
    }
    private Galvalia.Model.mygroupeproduit mySelectedGroupe;
    /// <summary>
    /// A non-null group raises LookupProduits, then SelectedGroupe is raised. After that,
    /// remplirprod re-queries and raises LookupProduits again if it assigns a new list.
    /// </summary>
    public Galvalia.Model.mygroupeproduit SelectedGroupe
    {
        get { return this.mySelectedGroupe; }
        set
        {
            if (this.mySelectedGroupe == value)
                return;
            this.mySelectedGroupe = value;
            if (this.mySelectedGroupe != null)
            {
                RaisePropertyChanged("LookupProduits");
            }
            this.RaisePropertyChanged("SelectedGroupe");
            remplirprod();
        }
    }
    /// <summary>
    /// If the current row is not a produitsview, the cast gives null and remplirprod2 clears the
    /// detail list.
    /// </summary>
    void setproduct()
    {
        try
        {


            if (gridclt.CurrentItem == null)
                return;
            var pr = gridclt.CurrentItem as produitsview;
            remplirprod2(pr);
        }
        catch (Exception ex)
        {
        }
    }
    /// <summary>
    /// Looks up the parent product in the already loaded LookupProduits by produitid.
    /// FirstOrDefault passes null when the parent is not in the filtered list. The variant row and
    /// its parent then go to the caisse view model.
    /// </summary>
    void setproduct2()
    {
        try
        {


            if (gridtc.CurrentItem == null)
                return;
            var prr2 = gridtc.CurrentItem as Galvalia.Model.vproduit2stock;
            if (prr2 == null)
                return;
            var prr = this.LookupProduits.Where(x => x.produitid == prr2.produitid).FirstOrDefault();
            caisseViewModel.DefaultCaisse.myrefreshArticle(prr, null, prr2);
        }
        catch (Exception ex)
        {

        }

    }
    public produitsview SelectedEntity { get; set; }
    /// <summary>
    /// Double-clicking a master row reloads its variants, just as a change of the current row does.
    /// </summary>
    private void Viewclt_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        try
        {

            setproduct();
        }
        catch (Exception ex)
        {
        }
    }


    /// <summary>
    /// Enter reloads the current product's variants. For every key, the event args are then passed
    /// to the control's own OnPreviewKeyDown.
    /// </summary>
    private void Viewclt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        try
        {


            if (e.Key == System.Windows.Input.Key.Enter)
            {
                setproduct();
            }

            base.OnPreviewKeyDown(e);
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Same Enter handling as Viewclt_KeyDown, attached at the preview stage of the master grid.
    /// </summary>
    private void gridclt_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        try
        {


            if (e.Key == System.Windows.Input.Key.Enter)
            {
                setproduct();
            }

            base.OnPreviewKeyDown(e);
        }
        catch (Exception ex)
        {
        }
    }

    /// <summary>
    /// Bubbling counterpart of gridclt_PreviewKeyDown, with the same Enter handling and forwarding.
    /// </summary>
    private void gridclt_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        try
        {


            if (e.Key == System.Windows.Input.Key.Enter)
            {
                setproduct();
            }

            base.OnPreviewKeyDown(e);
        }
        catch (Exception ex)
        {
        }
    }


    /// <summary>
    /// Adds the detail grid's current variant to the sale through setproduct2.
    /// </summary>
    private void btadd_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try {


            setproduct2();
        }
        catch (Exception ex)
        {

        }
    }

 

 

    private void comboBox1_SelectedIndexChanged(object sender, System.Windows.RoutedEventArgs e)
    {
       
    }

    /// <summary>
    /// Hands control back to the default caisse view through ShowCaisse.
    /// </summary>
    private void btclose_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            caisseViewModel.DefaultCaisse.ShowCaisse();
        }
        catch (Exception ex)
        {

        }
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {

    }

    /// <summary>
    /// The lookup collections load lazily from the shared context on first read and return null if
    /// loading throws. remplirprod compares selection counts against them to decide whether a
    /// filter selects everything.
    /// </summary>
    ObservableCollection<sousfamille> _sousfamilles = null;
    public ObservableCollection<sousfamille> sousfamilles
    {
        get
        {
            try
            {


                if (this._sousfamilles == null)
                {
                    // AsNoTracking keeps these lookup rows out of the shared context's change
                    // tracker.
                    this._sousfamilles = new ObservableCollection<sousfamille>(this.mycontext.sousfamilles.AsNoTracking());
                }
                return this._sousfamilles;
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        set
        {
            this._sousfamilles = value;
            this.RaisePropertyChanged("sousfamilles");
        }
    }

    ObservableCollection<famille> _familles = null;
    public ObservableCollection<famille> familles
    {
        get
        {
            try
            {


                if (this._familles == null)
                {
                    this._familles = new ObservableCollection<famille>(this.mycontext.familles.AsNoTracking());
                }
                return this._familles;
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        set
        {
            this._familles = value;
            this.RaisePropertyChanged("familles");
        }
    }


    ObservableCollection<Galvalia.Model.category4> _saisons = null;
    public ObservableCollection<Galvalia.Model.category4> saisons
    {
        get
        {
            try
            {


                if (this._saisons == null)
                {
                    this._saisons = new ObservableCollection<Galvalia.Model.category4>(this.mycontext.categories4.AsNoTracking());
                }
                return this._saisons;
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        set
        {
            this._saisons = value;
            this.RaisePropertyChanged("saisons");
        }
    }


    ObservableCollection<Galvalia.Model.category> _rayons = null;
    public ObservableCollection<Galvalia.Model.category> rayons
    {
        get
        {
            try
            {


                if (this._rayons == null)
                {
                    this._rayons = new ObservableCollection<Galvalia.Model.category>(this.mycontext.categories.AsNoTracking());
                }
                return this._rayons;
            }
            catch (Exception ex)
            {
            }
            return null;
        }
        set
        {
            this._rayons = value;
            this.RaisePropertyChanged("rayons");
        }
    }

    /// <summary>
    /// The Selected* lists hold the filter choices as plain objects. remplirprod reads them and
    /// expects category4, category, famille and sousfamille items respectively.
    /// </summary>
    private List<object> selectedsaisons;
    public List<object> Selectedsaisons
    {
        get
        {
            return this.selectedsaisons;
        }
        set
        {
            // Reference comparison: only assigning a different list instance raises the change
            // notification.
            if (this.selectedsaisons != value)
            {
                this.selectedsaisons = value;
                this.RaisePropertyChanged("Selectedsaisons");
            }
        }
    }

    private List<object> selectedrayon;
    public List<object> Selectedrayons
    {
        get
        {
            return this.selectedrayon;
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
    private List<object> selectedfamilles;
    public List<object> Selectedfamilles
    {
        get
        {
            return this.selectedfamilles;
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
    private List<object> selectedsousfamilles;
    public List<object> Selectedsousfamilles
    {
        get
        {
            return this.selectedsousfamilles;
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
    /// Opens synthesefilter with this control as its DataContext, with the supplier lookups
    /// collapsed. Each lookup gets the full collection and the current selection. Only a true
    /// dialog result re-runs remplirprod; any other result leaves the product list unchanged.
    /// </summary>
    private void btnfiltre_Click(object sender, RoutedEventArgs e)
    {
        try {

        
        synthesefilter ss = new synthesefilter();
        ss.DataContext = this;
        ss.lookfournisseur.Visibility= Visibility.Collapsed;
        ss.lfrs.Visibility = Visibility.Collapsed;
        ss.Lookfamille.ItemsSource = this.familles;
        ss.Looksousfamille.ItemsSource = this.sousfamilles;
        ss.Lookrayon.ItemsSource = this.rayons;
        ss.Looksaison.ItemsSource = this.saisons;
        ss.Lookfamille.EditValue = Selectedfamilles;
        ss.Looksousfamille.EditValue = Selectedsousfamilles;
        ss.Lookrayon.EditValue = Selectedrayons;
        ss.Looksaison.EditValue = Selectedsaisons;
        var rs = ss.ShowDialog();
        if (rs == true)
        {
            remplirprod();
        }

        }
        catch (Exception ex)
        {

        }
    }

    /// <summary>
    /// Keeps SelectedEntity in step with the master grid and loads its variants. If that throws,
    /// the detail list is cleared instead.
    /// </summary>
    private void gridclt_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
    {
        try
        {


            this.SelectedEntity = gridclt.CurrentItem as Galvalia.Model.produitsview;
            remplirprod2(SelectedEntity);
        }
        catch (Exception ex)
        {
            remplirprod2(null);
        }
    }

    /// <summary>
    /// The hit test on mycardview limits adding to presses that land on a row. Presses on empty
    /// space or other parts of the view do nothing.
    /// </summary>
    private void gc_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        try
        {
            DevExpress.Xpf.Grid.GridViewHitInfoBase hitInfo = mycardview.CalcHitInfo(e.OriginalSource);
            if (hitInfo.InRow)
            {
                setproduct2();
            }

        }
        catch (Exception ex)
        {

        }
    }
}
