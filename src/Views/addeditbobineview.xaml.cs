/*
 * Adds or edits one coil line of a Detailvente or, through the single-argument constructor, only
 * changes the emplacement of a stock coil row. For line entry, remplirallitem parses the lot
 * barcode into poids, grammage, largeur, longueur and material type. Each price editor's change
 * handler calls calculprix under the currentcalc guard to keep the price editors consistent with
 * each other. Window_Loaded copies the line's stored prices into the editors with that guard
 * raised. On validation, the editor values are written back into the Detailvente and passed to the
 * caller's data context through addrowdet or editrowdet, while the stock path saves the new
 * emplacementid with its own departmentContext.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Core;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using Galvalia.ViewModels;

namespace Galvalia.Views;

public partial class addeditbobineView : Window, INotifyPropertyChanged
{
    private departmentContext _context;
    /// <summary>
    /// Created lazily on first read, so the constructors' read of typematieres opens it; the type
    /// list and the emplacement lookup share it, while bvalider_Click saves through a separate
    /// context.
    /// </summary>
    protected departmentContext mycontext { get { return _context ?? (_context = new departmentContext()); } set { _context = value; RaisePropertyChanged("mycontext"); } }
    public event PropertyChangedEventHandler PropertyChanged;
    private void RaisePropertyChanged(string propertyName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }

    #region Variables
    /// <summary>
    /// MyDataContext is the caller's object and is reached only through dynamic calls to addrowdet
    /// and editrowdet, so those methods are resolved at run time.
    /// </summary>
    object MyDataContext, Entity;
    Detailvente rr;
    vstockbybobine stockbobine;
    private int? _Myemplacementid;
    private List<emplacement> _LookUpemplacements;
    /// <summary>
    /// Re-entrancy guard for price recalculation: while it is true, every editor change handler
    /// returns at once, so values written by calculprix or Window_Loaded do not start another
    /// recalculation.
    /// </summary>
    bool currentcalc;
    /// <summary>
    /// Selects the mode. 100 is set only by the stock-coil constructor and sends Window_Loaded and
    /// bvalider_Click down the emplacement-only path; 15 requires a positive HT price and shows the
    /// price group; 33 disables the emplacement combo.
    /// </summary>
    int Mytypeid { get; set; }
    bool isadd = true;
    #endregion

    #region Constructor
    /// <summary>
    /// Line add/edit constructor. Listetypes is filled before remplirallitem runs in edit mode
    /// because the barcode's type code is looked up in it. Exceptions are caught and ignored, and
    /// Window_Loaded later replaces the titles set here.
    /// </summary>
    public addeditbobineView(object Entity, Detailvente _rr, object MyDataContext, int _mytypeid = 0, bool _isadd = false)
    {
        try
        {
            InitializeComponent();
            #region Defaultsetting
            rr = _rr;
            this.Entity = Entity;
            this.DataContext = this;
            this.MyDataContext = MyDataContext;
            this.isadd = _isadd;
            Mytypeid = _mytypeid;
            Listetypes = mycontext.typematieres.ToList();

            if (isadd)
            {
                this.Title = "Ajout Bobine";
                // Add mode starts from quantity 1 and the line's htachat as HT price, and leaves
                // the lot editable so a barcode can be entered.
                txtqte.EditValue = 1; txtqte.Value = 1;
                txtpuht.Value = rr.htachat;
                txtlot.Text = rr.lot;
            }
            else
            {
                this.Title = "Modification Bobine";
                // Edit mode locks the lot and reparses it at once, so the dimension and type
                // editors show the stored coil.
                txtlot.IsReadOnly = true;
                txtlot.Text = rr.lot;
                remplirallitem(txtlot.Text);
            }
            txtdescription.Text = rr.description;
            if (Mytypeid == 15) { txtpuht.Focus(); grprix.Visibility = Visibility.Visible; }
            else { txtdescription.Focus(); }
            if (Mytypeid == 33) comboemplacement.IsEnabled = false;
            #endregion
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Stock-coil constructor: rr stays null, so Mytypeid 100 is what keeps later methods away from
    /// the price and Detailvente code.
    /// </summary>
    public addeditbobineView(vstockbybobine _rr)
    {
        try
        {
            InitializeComponent();
            #region Defaultsetting
            stockbobine = _rr;
            this.DataContext = this;
            Mytypeid = 100;
            Listetypes = mycontext.typematieres.ToList();
            this.Title = "Modification Bobine";
            txtlot.IsReadOnly = true;
            txtlot.Text = stockbobine.lot;
            remplirallitem(txtlot.Text);
            lbdescription.Visibility = Visibility.Collapsed;
            #endregion
        }
        catch (Exception) { }
    }
    #endregion

    #region Proprety
    public int? Myemplacementid
    {
        get { return _Myemplacementid; }
        // The change notification is raised even when the value is unchanged, so listeners are
        // notified on every assignment.
        set { if (_Myemplacementid != value) { _Myemplacementid = value; } RaisePropertyChanged("Myemplacementid"); }
    }
    public List<emplacement> LookUpemplacements
    {
        get
        {
            try
            {
                // Loaded once without change tracking and cached; if loading throws, null is
                // returned and the cache stays empty, so the next read tries again.
                if (_LookUpemplacements == null)
                {
                    _LookUpemplacements = emplacement.Getinfo(mycontext.emplacements.AsNoTracking()).ToList();
                }
                return _LookUpemplacements;
            }
            catch (Exception) { return null; }
        }
        set
        {
            _LookUpemplacements = value;
            RaisePropertyChanged("LookUpemplacements");
        }
    }
    #endregion
    #region Form Methode
    private void btclose_Click(object sender, RoutedEventArgs e)
    {
        try { this.Close(); } catch (Exception) { }
    }
    private void view_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        try
        {
            // Enter moves keyboard focus to the next control for field-by-field entry; marking the
            // event handled stops any further handling of the key.
            if (e.Key == Key.Enter)
            {
                TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
                UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
                if (keyboardFocus != null)
                {
                    keyboardFocus.MoveFocus(tRequest);
                }
                e.Handled = true;
            }
        }
        catch (Exception) { }
    }
    #endregion
    private int? Mytypematiereid { get; set; }
    /// <summary>
    /// Saves according to mode: the stock path writes only the emplacement, while the line path
    /// validates, copies the editors into rr and hands rr to the caller.
    /// </summary>
    private void bvalider_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (Mytypeid == 100)
            {
                using (departmentContext sortiecontext = new departmentContext())
                {
                    try
                    {
                        // The row is re-read in a fresh context; if saving fails, the message is
                        // shown and the window stays open instead of closing.
                        var rrup = sortiecontext.stockbybobines.Where(x => x.stockbybobineid == stockbobine.stockbybobineid).FirstOrDefault();
                        if (rrup != null)
                        {
                            rrup.emplacementid= Myemplacementid;
                            sortiecontext.stockbybobines.Attach(rrup);
                            // Marking the tracked row Modified makes SaveChanges write all its
                            // columns, not only emplacementid.
                            sortiecontext.Entry(rrup).State = EntityState.Modified;
                            sortiecontext.SaveChanges();
                        }
                    }
                    catch (Exception ex) { DXMessageBox.Show(ex.Message); return; }
                }
                this.Close();
                return;
            }
            if (Mytypeid == 15 && (txtpuht.Value <= 0))
            {
                DXMessageBox.Show("Prix non valide");return;
            }
            // remplirallitem resets grammage to 0 before parsing, so zero here means the lot was
            // not decoded as an 18-digit barcode.
            if (txtgrammage.Value<= 0)
            {
                DXMessageBox.Show("Veuillez valider codee à barre"); return; 
            }
            // Prices, weight, emplacement and description are copied in both modes; type and
            // dimensions are copied only when adding.
            rr.lot = txtlot.Text;rr.poids=txtpoids.Value;
            rr.remise = txtremise.Value;
            rr.totalht = txttotalht.Value; rr.totalhtnet = txttotalhtnet.Value;
            rr.totalttc = txttotalttc.Value; rr.totalttcnet = txttotalttcnet.Value;
            rr.prixht = txtpuht.Value; rr.prixttc = txtputtc.Value; rr.prixttcnet = txtputtcnet.Value;
            rr.emplacementid = Myemplacementid;
             rr.description=txtdescription.Text;
            // Adding passes rr to the caller's addrowdet and keeps the window open; editing passes
            // it to editrowdet and closes. If the data context lacks the method, the run-time call
            // throws and the outer catch ignores it.
            if (isadd)
            {
                rr.typematiereid = Mytypematiereid;
                rr.grammagegr = txtgrammage.Value;
                rr.largeurmm = txtlargeur.Value;
                rr.longueurm = txtlongueur.Value;
                ((dynamic)MyDataContext).addrowdet(rr);
                // Clearing the lot and reparsing an empty string resets the dimensions and type
                // before the next coil is entered.
                txtlot.Text = "";remplirallitem("");
            }
            else
            {
                ((dynamic)this.MyDataContext).editrowdet(rr);
                this.Close();
            }
        }
        catch (Exception) { }
    }
    private void txtpuht_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        try
        {
            // Every price editor handler follows this pattern: it skips when a recalculation is
            // already running, otherwise raises the flag and recomputes from its own field, and
            // calculprix lowers the flag when done.
            if (currentcalc) return;
            currentcalc = true;
            calculprix("puht");
        }
        catch (Exception) { }
    }
    /// <summary>
    /// Recomputes the other price editors from the one named by champname, using poids as the
    /// multiplier, the line's taxes as (1 + (fodec + dc)/100) * (1 + tva/100) and remise as a
    /// percentage off the HT total. Example: puht 10, poids 5, remise 10, fodec+dc 1, tva 19 give
    /// totalht 50, totalhtnet 45, puttc 12.019, totalttc 60.095, totalttcnet 54.0855 and puttcnet
    /// 10.8171.
    /// </summary>
    private void calculprix(string? champname)
    {
        try
        {
            // With no weight or no HT unit price nothing is computed, so the divisions by txtpoids
            // below never see zero. The flag is still cleared before returning.
            if (txtpoids.Value <= 0 || txtpuht.Value <= 0) { currentcalc = false; return; }
            // An unknown name falls to default and changes nothing.
            switch (champname)
            {
                case "puht":
                    txttotalht.Value = txtpuht.Value * txtpoids.Value;
                    txttotalhtnet.Value = txttotalht.Value * (1 - txtremise.Value / 100);
                    txtputtc.Value = txtpuht.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100);
                    txttotalttc.Value = txtputtc.Value * txtpoids.Value;
                    txttotalttcnet.Value = txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100);
                    txtputtcnet.Value = txttotalttcnet.Value / txtpoids.Value;
                    break;
                case "totalht":
                    txtpuht.Value = txttotalht.Value / txtpoids.Value;
                    txttotalhtnet.Value = txttotalht.Value * (1 - txtremise.Value / 100);
                    txtputtc.Value = txtpuht.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100);
                    txttotalttc.Value = txtputtc.Value * txtpoids.Value;
                    txttotalttcnet.Value = txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100);
                    txtputtcnet.Value = txttotalttcnet.Value / txtpoids.Value;
                    break;
                // Quantity does not appear in any formula, so the qte case computes exactly what
                // the puht case does.
                case "qte":
                    txttotalht.Value = txtpuht.Value * txtpoids.Value;
                    txttotalhtnet.Value = txttotalht.Value * (1 - txtremise.Value / 100);
                    txtputtc.Value = txtpuht.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100);
                    txttotalttc.Value = txtputtc.Value * txtpoids.Value;
                    txttotalttcnet.Value = txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100);
                    txtputtcnet.Value = txttotalttcnet.Value / txtpoids.Value;
                    break;
                // The TTC unit price is divided back through the tax multiplier to get puht, and
                // then every value, puttc included, is rebuilt forward from it.
                case "puttc":
                    txtpuht.Value = txtputtc.Value / ((1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100));
                    txttotalht.Value = txtpuht.Value * txtpoids.Value;
                    txttotalhtnet.Value = txttotalht.Value * (1 - txtremise.Value / 100);
                    txtputtc.Value = txtpuht.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100);
                    txttotalttc.Value = txtputtc.Value * txtpoids.Value;
                    txttotalttcnet.Value = txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100);
                    txtputtcnet.Value = txttotalttcnet.Value / txtpoids.Value;
                    break;
                case "totalttc":
                    // The gross TTC total is split by poids and de-taxed to recover puht, then the
                    // HT and net figures follow.
                    txtputtc.Value = txttotalttc.Value / txtpoids.Value;
                    txtpuht.Value = txtputtc.Value / ((1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100));
                    txttotalht.Value = txtpuht.Value * txtpoids.Value;
                    txttotalhtnet.Value = txttotalht.Value * (1 - txtremise.Value / 100);
                    txttotalttcnet.Value = txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100);
                    txtputtcnet.Value = txttotalttcnet.Value / txtpoids.Value;
                    break;
                case "totalttcnet":
                    // A net total at or above the gross total counts as no discount: remise
                    // becomes 0, the entered figure becomes the new gross total and all prices are
                    // rebuilt. Otherwise only the discount is derived, for example gross 60 and
                    // net 54 give (1 - 54/60) * 100 = 10.
                    if (txttotalttcnet.Value >= txttotalttc.Value)
                    {
                        txtremise.Value = 0; txttotalttc.Value = txttotalttcnet.Value;
                        txtputtc.Value = txttotalttc.Value / txtpoids.Value;
                        txtpuht.Value = txtputtc.Value / ((1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100));
                        txttotalht.Value = txtpuht.Value * txtpoids.Value;
                        txttotalhtnet.Value = txttotalht.Value * (1 - txtremise.Value / 100); 
                        txttotalttcnet.Value = txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100); 
                        txtputtcnet.Value = txttotalttcnet.Value / txtpoids.Value;
                    }
                    else
                    {
                        txtremise.Value = (1 - txttotalttcnet.Value / txttotalttc.Value) * 100;
                        txttotalhtnet.Value = txttotalht.Value * (1 - txtremise.Value / 100); 
                        txtputtcnet.Value = txttotalttcnet.Value / txtpoids.Value;
                    }
                    break;
                case "totalhtnet":
                    // Same rule on the HT side: at or above the gross HT total, remise is zeroed
                    // and prices are rebuilt from the net figure; below it, remise is derived from
                    // the ratio and only the net TTC values follow.
                    if (txttotalhtnet.Value >= txttotalht.Value)
                    {
                        txtremise.Value = 0;
                        txttotalttcnet.Value = txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100);
                        txtputtcnet.Value = txttotalttcnet.Value / txtpoids.Value;
                        txtputtc.Value = txtputtcnet.Value / (1 - txtremise.Value / 100);
                        txtpuht.Value = txtputtc.Value / ((1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100));
                        txttotalht.Value = txtpuht.Value * txtpoids.Value;
                        txttotalhtnet.Value = txttotalht.Value * (1 - txtremise.Value / 100); 
                        txtputtc.Value = txtpuht.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100);
                        txttotalttc.Value = txtputtc.Value * txtpoids.Value;
                    }
                    else
                    {
                        txtremise.Value = (1 - txttotalhtnet.Value / txttotalht.Value) * 100;
                        txttotalttcnet.Value = txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100);
                        txtputtcnet.Value = txttotalttcnet.Value / txtpoids.Value;
                    }
                    break;
                case "puttcnet":
                    // The net TTC unit price is grossed up by the discount to get puttc (with
                    // remise 10, 10.8171 becomes 12.019), and prices are then rebuilt forward.
                    txtputtc.Value = txtputtcnet.Value / (1 - txtremise.Value / 100);
                    txtpuht.Value = txtputtc.Value / ((1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100));
                    txttotalht.Value = txtpuht.Value * txtpoids.Value;
                    txttotalhtnet.Value = txttotalht.Value * (1 - txtremise.Value / 100);
                    txtputtc.Value = txtpuht.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100);
                    txttotalttc.Value = txtputtc.Value * txtpoids.Value;
                    txttotalttcnet.Value = txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100);
                    txtputtcnet.Value = txttotalttcnet.Value / txtpoids.Value;
                    break;
                case "remise":
                    // A discount change keeps the unit prices and gross totals and recomputes only
                    // the net figures.
                    txttotalhtnet.Value = txttotalht.Value * (1 - txtremise.Value / 100);
                    txttotalttcnet.Value = txttotalhtnet.Value * (1 + (rr.fodec + rr.dc) / 100) * (1 + rr.tva / 100);
                    txtputtcnet.Value = txttotalttcnet.Value / txtpoids.Value;
                    break;
                default:
                    break;
            }
        }
        catch (Exception) { }
        // Reached after the switch and after any caught exception, so the guard is lowered
        // whichever way the calculation ends.
        currentcalc = false;
    }
    /// <summary>
    /// Same guard pattern as txtpuht_EditValueChanged; the qte case reuses the puht formulas.
    /// </summary>
    private void txtqte_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        try
        {
            if (currentcalc) return;
            currentcalc = true;
            calculprix("qte");
        }
        catch (Exception) { }
    }
    private void txttotalht_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        try
        {
            if (currentcalc) return;
            currentcalc = true;
            calculprix("totalht");
        }
        catch (Exception) { }
    }
    private void txttotalhtnet_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        try
        {
            if (currentcalc) return;
            currentcalc = true;
            calculprix("totalhtnet");
        }
        catch (Exception) { }
    }
    private void txtremise_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        try
        {
            if (currentcalc) return;
            currentcalc = true;
            calculprix("remise");
        }
        catch (Exception) { }
    }
    private void txtputtc_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        try
        {
            if (currentcalc) return;
            currentcalc = true;
            calculprix("puttc");
        }
        catch (Exception) { }
    }
    private void txtputtcnet_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        try
        {
            if (currentcalc) return;
            currentcalc = true;
            calculprix("puttcnet");
        }
        catch (Exception) { }
    }
    private void txttotalttc_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        try
        {
            if (currentcalc) return;
            currentcalc = true;
            calculprix("totalttc");
        }
        catch (Exception) { }
    }
    /// <summary>
    /// The totalttcnet and totalhtnet cases write remise, and the raised guard keeps that write
    /// from starting a second calculation through the remise handler.
    /// </summary>
    private void txttotalttcnet_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        try
        {
            if (currentcalc) return;
            currentcalc = true;
            calculprix("totalttcnet");
        }
        catch (Exception) { }
    }
    /// <summary>
    /// Runs after either constructor, so the titles it sets replace the ones set there.
    /// </summary>
    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        try
        {
            this.Title = "Modification Ligne ";
            if (Mytypeid == 100)
            {
                // The stock path only shows the product label and preselects the row's current
                // emplacement.
                if (stockbobine != null)
                {
                    txtlibelle.Text = stockbobine.produitlibelle;
                    Myemplacementid = stockbobine.emplacementid;
                    this.RaisePropertyChanged("Myemplacementid");
                }
                return;
            }
            // The guard stays raised while stored values are loaded, so each assignment does not
            // recompute and overwrite the totals saved on the line.
            currentcalc = true;
            txttotalhtnet.EditValue = rr.totalhtnet;
            txttotalttcnet.EditValue = rr.totalttcnet;
            txtpuht.EditValue = rr.prixht;
            txtqte.EditValue = rr.qte;
            txttotalht.EditValue = rr.totalht;
            txtremise.EditValue = rr.remise;
            txtputtc.EditValue = rr.prixttc;
            txtputtcnet.EditValue = rr.prixttcnet;
            txttotalttc.EditValue = rr.totalttc;
            currentcalc = false;

            if (rr != null)
            {
                txtlibelle.Text = rr.libelle;
            }
            if (isadd)
            {
                this.Title = "Ajout Ligne";
                // Set after the guard is lowered, so if this changes the quantity, the qte handler
                // runs a recalculation.
                txtqte.EditValue = 1;
                txtlot.Focus();
                txtlot.SelectAll();
            }
            else
            {
                // Edit mode preselects the line's stored emplacement and starts input on quantity.
                Myemplacementid = rr.emplacementid;
                this.RaisePropertyChanged("Myemplacementid");
                this.Title = "Modification Ligne ";
                txtqte.Focus();
                txtqte.SelectAll();
            }
        }
        catch (Exception) { }
    }
    /// <summary>
    /// Material types loaded in the constructors and searched by two-character code in
    /// remplirallitem.
    /// </summary>
    private List<typematiere> Listetypes { get; set; }
    private void remplirallitem(string lott)
    {
        try
        {
            // Dimensions and type are cleared first, so an empty or rejected lot leaves zeros and
            // a null type, which bvalider_Click then rejects through the grammage check.
            txtpoids.EditValue = 0; txtgrammage.EditValue = 0; txtlargeur.EditValue = 0; txtlongueur.EditValue = 0;txttype.Text="";Mytypematiereid=null;
            if (!string.IsNullOrEmpty(lott))
            {
                // Only an 18-character, all-digit lot is decoded; any other non-empty text shows
                // an error and keeps the cleared values.
                if (Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18)
                {
                    // Fields by position: 0-1 type code, 2-4 grammage, 5-8 largeur, 9-12 poids,
                    // 13-17 longueur. For 010801000025000300 that gives type 01, grammage 80,
                    // largeur 1000, poids 250 and longueur 300.
                    var poids = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(9, 4)) : 0;
                    var largeur = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(5, 4)) : 0;
                    var longueur = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(13, 5)) : 0;
                    var grammage = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(2, 3)) : 0;
                    txtpoids.EditValue = poids; txtgrammage.EditValue = grammage; txtlargeur.EditValue = largeur; txtlongueur.EditValue = longueur;
                    var codetype = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? lott.Substring(0, 2) : "";
                    if (!string.IsNullOrEmpty(codetype))
                    {
                        // An unknown code leaves the type blank and Mytypematiereid null, and
                        // bvalider_Click stores that null when adding.
                        var zz = Listetypes.Where(x => x.code == codetype).FirstOrDefault();
                        if (zz != null)
                        {
                            txttype.Text = zz.libelle;
                            Mytypematiereid = zz.typematiereid;
                        }
                    }
                }
                else { DXMessageBox.Show("Barcode non valide"); }
            }
        }
        catch (Exception) { }
    }
    private void txtsearch_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
        try
        {
            // Each time this handler fires, the current lot text is parsed again, and a non-empty
            // value that is not 18 digits shows the invalid-barcode message again.
            var lott = txtlot.Text;
            remplirallitem(lott);
        }
        catch (Exception) { }
    }
    private void btn_Cancel_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    private void btsearchemp_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // Opens the emplacement chooser; its choice is read in the Closed handler rather than
            // returned here.
            var ss = new choixemplacementView(); ss.Closed += Choixemplacement_Closed; mydbinit.Showwindow(ss);
        }
        catch (Exception) { }
    }
    private void Choixemplacement_Closed(object? sender, EventArgs e)
    {
        try
        {
            choixemplacementView? f = sender as choixemplacementView;
            // Only a DialogResult of true replaces the emplacement; closing the chooser any other
            // way keeps the current one.
            if (f.DialogResult == true)
            {
                Myemplacementid = f.Myemplacementid;
            }
        }
        catch (Exception) { }
    }
}
