/*
 * Provides the WPF editor for a coil transfer voucher (bontransfert) between a sending site and a
 * receiving site, together with its detail lines. The constructor loads the header into bindable
 * properties whose setters write straight back into Entity and raise IsEntitychanged. The voucher
 * must be saved before lines can be added, because a line needs its bontransfertid. Each line is
 * added by scanning an 18-digit barcode, which is parsed into weight, dimensions and material
 * type, then matched against available coil stock on the sending site. Reads go through one
 * long-lived context with AsNoTracking, while every write opens its own short-lived
 * departmentContext.
 */
using DevExpress.Utils;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors.Settings;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.LookUp;
using Galvalia.Model;
using Galvalia.ViewModels;
using MahApps.Metro.Controls;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Galvalia.Views
{
  /// <summary>
  /// Interaction logic for transfertbobineView.xaml
  /// </summary>
  public partial class transfertbobineView : UserControl, INotifyPropertyChanged
  {
    /// <summary>
    /// Backing field for mycontext; stays null until first use.
    /// </summary>
    departmentContext _context;

    /// <summary>
    /// Created on first access and kept for the life of the view; it serves the lookups and line
    /// reloads, while inserts, updates and deletes each use their own context.
    /// </summary>
    protected departmentContext mycontext
    {
      get { return _context ?? (_context = new departmentContext()); }
      set { _context = value; RaisePropertyChanged("mycontext"); }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises PropertyChanged for the XAML bindings, which use this control as their DataContext.
    /// </summary>
    private void RaisePropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    //*** usercontrol datacontext***
    public bontransfert Entity { get; set; }
    /// <summary>
    /// Never read in the code shown; the new-versus-existing state is carried by IsNew.
    /// </summary>
    public bool Isadd { get; set; }
    /// <summary>
    /// Optional list view to refresh when the editor is closed, so it shows the changes.
    /// </summary>
    private btbobineCollectionViewModel Parentcollection
    {
      get;
      set;
    }
    //constructor
    public transfertbobineView(bontransfert _entity = null, string _docid = "transfertbobineView", btbobineCollectionViewModel _parentcollection = null)
    {
      // Any failure during setup is swallowed, which can leave a view whose bindings have no data.
      try
      {
        // A null entity opens a blank voucher in creation mode; otherwise the given voucher is
        // edited.
        if (_entity == null)
        {
          IsNew = true;
          Entity = new bontransfert();
        }
        else
        {
          IsNew = false;
          Entity = _entity;
        }
        InitializeComponent();
        if (Entity != null)
        {
          // Bindings resolve against this control, so the My* properties below are the bound
          // values.
          DataContext = this;
          Mydocid = _docid;
          Parentcollection = _parentcollection;
          // The coil product is the first product with typeproduitid 77; adding lines and the
          // double-click editor both depend on it being found.
          Myproduit = mycontext.produits.AsNoTracking().Where(x => x.typeproduitid == 77).FirstOrDefault();
          // Material types are cached so remplirallitem can resolve a barcode's two-digit type
          // code without a query.
          Listetypes = mycontext.typematieres.ToList();
          // initdata must run before the IsEntitychanged reset below: its property setters flag
          // the entity as changed whenever a loaded value differs from the default.
          initdata();
          remplir_det();
          // Clears the flag raised while initdata loaded the values, so an existing voucher starts
          // unchanged and a new one starts as needing a save.
          IsEntitychanged = IsNew;
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Copies the header fields from Entity into the bound properties. Each setter writes the same
    /// value back into Entity, so the round trip leaves the entity unchanged.
    /// </summary>
    void initdata()
    {
      try
      {
        if (Entity != null)
        {
          Mysiteid = Entity.siteid;
          Mysite2id = Entity.siterecepteurid;
          Mydate = Entity.bontransfertdate;
          Mynumerointerne = Entity.numerointerne;
          Mydescription = Entity.description;
        }
      }
      catch (Exception)
      {
      }
    }
    /// <summary>
    /// Always the opposite of IsNew, because the IsNew setter assigns it.
    /// </summary>
    private bool _Isedit;
    public bool Isedit
    {
      get { return _Isedit; }
      // Raises the notification even when the value is unchanged.
      set { if (_Isedit != value) { _Isedit = value; } RaisePropertyChanged("Isedit"); }
    }
    private bool _IsEntitychanged;
    /// <summary>
    /// Marks unsaved header edits: the header setters set it, and the constructor and
    /// buttonsave_Click reset it to IsNew.
    /// </summary>
    public bool IsEntitychanged
    {
      get
      {
        return _IsEntitychanged;
      }
      set
      {
        if (_IsEntitychanged != value)
        {
          _IsEntitychanged = value;
          RaisePropertyChanged("IsEntitychanged");
        }

      }
    }
    private bool _IsNew;
    /// <summary>
    /// Once a new voucher has been saved, buttonsave_Click sets this to false, which switches
    /// Isedit on and lets btadd_Click and focusnewrow do their work.
    /// </summary>
    public bool IsNew
    {
      get { return _IsNew; }
      set
      {
        if (_IsNew != value)
        {
          _IsNew = value;
          RaisePropertyChanged("IsNew");
        }
        // Runs on every assignment, even when IsNew is unchanged.
        Isedit = !value;
      }
    }

    //combo emplacements
    private int? _Myemplacementid;
    /// <summary>
    /// Emplacement chosen for the next line, set through the picker opened by btsearchemp_Click;
    /// btadd_Click refuses to add a line while it is null.
    /// </summary>
    public int? Myemplacementid
    {
      get
      {
        return _Myemplacementid;
      }
      set
      {
        if (_Myemplacementid != value)
        {
          _Myemplacementid = value;
        }
        RaisePropertyChanged("Myemplacementid");
      }
    }

    private List<emplacement> _LookUpemplacements;
    /// <summary>
    /// Loaded on first read through emplacement.Getinfo without tracking; if the query throws, the
    /// getter returns null and the next read tries again.
    /// </summary>
    public List<emplacement> LookUpemplacements
    {
      get
      {
        try
        {
          if (_LookUpemplacements == null)
          {
            _LookUpemplacements = Galvalia.Model.emplacement.Getinfo(mycontext.emplacements.AsNoTracking()).ToList();
          }
          return _LookUpemplacements;
        }
        catch (Exception)
        {
          return null;
        }

      }
      set { _LookUpemplacements = value; RaisePropertyChanged("LookUpemplacements"); }
    }
    int Mytypeid { get; set; }
    //details
    void remplir_det()
    {
      try
      {
        // Setting an empty list first means Listedets is never null after this runs, even if the
        // query below throws, so its lazy getter does not call back in here.
        Listedets = new List<Detailvente>();
        if (IsNew)
        {
          return;
        }
        // Ordering by descending ordre puts the highest ordre first, and btadd_Click relies on
        // that to number the next line.
        Listedets = Galvalia.ViewModels.Detailvente.GetInfodettransfert(mycontext.detbontransferts.AsNoTracking().Where(x => x.bontransfertid == Entity.bontransfertid).OrderByDescending(x => x.ordre)).ToList();
        focusnewrow();
      }
      catch (Exception)
      {
      }
    }
    /// <summary>
    /// Makes Enter move focus to the next control, like Tab, for fast keyboard entry; Escape clears
    /// the line entry fields.
    /// </summary>
    private void view_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      try
      {
        if (e.Key == Key.Enter)
        {
          TraversalRequest request = new TraversalRequest(FocusNavigationDirection.Next);
          UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
          keyboardFocus?.MoveFocus(request);
          e.Handled = true;
        }
        else if (e.Key == Key.Escape)
        {
          focusnewrow();
        }
      }
      catch (Exception)
      {
      }

    }

    /// <summary>
    /// Deletes the selected line and the coil stock row it created, then reloads the lines. A stock
    /// row with any quantity already taken out (qtesortie &gt; 0) blocks the delete.
    /// </summary>
    private void btdelete_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var MyCurrentItem = griddet.CurrentItem as Detailvente;
        if (MyCurrentItem == null)
        {
          return;
        }
        if (DXMessageBox.Show("Confirmation", Galvalia.Localization.ViewResources.Confirmation_Delete_row, MessageBoxButton.YesNo) == MessageBoxResult.No)
        {
          return;
        }
        // A separate context is used, so the long-lived mycontext tracks none of the removed rows.
        using (var mycont = new departmentContext())
        {
          var detexistant = mycont.detbontransferts.Where(x => x.detbontransfertid == MyCurrentItem.id).FirstOrDefault();
          if (detexistant != null)
          {
            //delete detail et stock
            var s1 = mycont.stockbybobines.Where(x => x.detbontransfertid == detexistant.detbontransfertid).FirstOrDefault();
            if (s1 != null)
            {
              if (s1.qtesortie > 0)
              {
                DXMessageBox.Show("Erreur,Supression impossible Stock Utilisé");
                return;
              }
              // The stock row is saved away before its detail line is removed, so the detail is
              // never deleted while its stock row still exists.
              mycont.stockbybobines.Remove(s1);
              mycont.SaveChanges();
            }
            mycont.detbontransferts.Remove(detexistant);
            mycont.SaveChanges();
          }
        }
        remplir_det();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
      }
    }

    /// <summary>
    /// The coil product found by the constructor; every added line uses its produitid.
    /// </summary>
    produit Myproduit { get; set; }
    /// <summary>
    /// Adds one coil line to a saved voucher from the parsed barcode fields. Each check shows a
    /// message and stops, except the material type check, which shows its message but carries on.
    /// </summary>
    private void btadd_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (IsNew)
        {
          return;
        }
        if (Myproduit == null)
        {
          DXMessageBox.Show("Erreur,Produit Bobine non existant"); return;
        }
        if (String.IsNullOrEmpty(txtlot.Text))
        {
          DXMessageBox.Show("Erreur,Lot non valide"); return;
        }
        if (txtpoids.Value <= 0)
        {
          DXMessageBox.Show("Erreur,Poids non valide"); return;
        }
        if (Mytypematiereid == null)
        {
          DXMessageBox.Show("Type matière non valide");
        }
        if (Myemplacementid == null)
        {
          DXMessageBox.Show("Veuillez choisir Emplacement"); return;
        }
        // Both values are cleared so that nothing from an earlier line carries over if the stock
        // lookup below fails.
        Mystockorigineid = null;
        /////New Rule Mode D'reception prend par defaut celui de la table stock
        Myfabriquantid = null;
        int mymodereception = 0;
        // The lot must match a stock row on the sending site for the coil product with at least
        // one unit left. That row supplies the origin (its arrivageid), the manufacturer and the
        // reception mode for the new line.
        var particularstock = mycontext.stockbybobines.AsNoTracking().Where(x => x.siteid == Mysiteid && x.produitid == Myproduit.produitid && x.lot == txtlot.Text && x.qtestock >= 1).FirstOrDefault();
        if (particularstock != null)
        {
          Mystockorigineid = particularstock.arrivageid;
          Myfabriquantid = particularstock.fabriquantid;
          mymodereception = particularstock.modereceptionid;
        }
        else
        {
          DXMessageBox.Show("Erreur,Stock non disponible");
          return;
        }
        // txtlot is normally filled by remplirallitem only after the same 18-digit check, but text
        // typed straight into it is checked here as well.
        if (String.IsNullOrEmpty(txtlot.Text) || !Regex.IsMatch(txtlot.Text, @"^\d+$") || txtlot.Text.Length != 18)
        {
          DXMessageBox.Show("Erreur,Format barcode non valide"); return;
        }
        Detailvente RR = new Detailvente();
        RR.produitid = Myproduit.produitid;
        RR.prixht = txtpuht.Value;
        // Each scanned barcode is one coil, so the quantity is fixed at 1 and the amounts scale
        // with weight instead.
        RR.qte = 1;

        // The total is derived from the weight, so the weight is taken from txtpoids first.
        RR.poids = txtpoids.Value;
        // Example: a unit price of 10 and a weight of 1200 give a net total of 12000.
        RR.totalhtnet = txtpuht.Value * RR.poids;
        RR.totalht = RR.totalhtnet;
        // With dc and fodec at 0 and tva at 19, the 12000 net becomes 12000 × 1 × 1.19 = 14280
        // incl. tax.
        RR.totalttc = RR.totalhtnet * ((1 + (RR.dc + RR.fodec) / 100)) * (1 + RR.tva / 100);
        RR.totalttcnet = RR.totalttc;
        RR.prixttc = RR.prixht * ((1 + (RR.dc + RR.fodec) / 100)) * (1 + RR.tva / 100);
        RR.fabriquantid = Myfabriquantid;
        RR.emplacementid = Myemplacementid;
        RR.typematiereid = Mytypematiereid;
        RR.grammagegr = txtgrammage.Value;
        RR.largeurmm = txtlargeur.Value;
        RR.longueurm = txtlongueur.Value;
        RR.lot = txtlot.Text;
        //*****Save And Stock*****
        using (var mycont = new departmentContext())
        {
          try
          {
            // The VAT is charged on the amount after both taxes dc and fodec; each of those two
            // taxes is charged on the net total alone.
            var vtva = RR.totalhtnet * (1 + (RR.dc + RR.fodec) / 100) * (RR.tva / 100);
            var vtaxe1 = RR.totalhtnet * (RR.dc / 100);
            var vtaxe2 = RR.totalhtnet * (RR.fodec / 100);
            // Listedets is sorted by descending ordre, so its first item holds the highest ordre;
            // a highest of 4 gives 5 to the new line, and an empty list gives 1.
            var ss = Listedets.FirstOrDefault();
            var ordre = 1;
            if (ss != null)
            {
              ordre = ss.ordre + 1;
            }
            mycont.detbontransferts.Add(
                         new detbontransfert
                         {
                           bontransfertid = Entity.bontransfertid,
                           produitid = RR.produitid.Value,
                           produit2id = RR.produit2id,
                           taxefamilleid = RR.taxefamilleid,
                           qte = RR.qte,
                           ht = RR.prixht,
                           ttc = RR.prixttc,
                           totalht = RR.totalht,
                           totalhtnet = RR.totalhtnet,
                           totalttc = RR.totalttc,
                           totalttcnet = RR.totalttcnet,
                           remise = RR.remise,
                           tva = RR.tva,
                           vtva = vtva,
                           taxe1 = RR.dc,
                           vtaxe1 = vtaxe1,
                           taxe2 = RR.fodec,
                           vtaxe2 = vtaxe2,
                           siteid = Mysiteid,
                           siterecepteurid = Mysite2id,
                           date = Entity.bontransfertdate,
                           description = RR.description,
                           ordre = ordre,
                           prodid = RR.prodid,
                           poids = RR.poids,
                           lot = RR.lot,
                           dlc = RR.dlc,
                           grammagegr = RR.grammagegr,
                           largeurmm = RR.largeurmm,
                           longueurm = RR.longueurm,
                           typematiereid = RR.typematiereid,
                           emplacementid = RR.emplacementid,
                           fabriquantid = RR.fabriquantid,
                           modereceptionid=mymodereception,
                           stockorigineid = Mystockorigineid.Value

                         });
            // The line now stores its origin stock id and reception mode. The stock row that
            // btdelete_Click later looks up by detbontransfertid is not written in this method.
            mycont.SaveChanges();
          }
          catch (Exception)
          {
            // Rethrown so that the outer handler shows the message and the lines are not reloaded.
            throw;
          }
        }
        remplir_det();
      }
      catch (Exception ex)
      {
        DXMessageBox.Show($"{ex.Message}", "Error");
      }
      finally
      {
        // Focus goes back to the barcode box whether the add worked or not, ready for the next
        // scan.
        txtbarcode.Focus();
      }
    }
    /// <summary>
    /// Key of this document in the main menu, used by btn_Cancel_Click to close the tab when the
    /// view is not hosted in a Window.
    /// </summary>
    public string Mydocid { get; set; }
    /// <summary>
    /// Closes the editor whether it is hosted in a window or a menu tab, then refreshes the parent
    /// list if there is one.
    /// </summary>
    private void btn_Cancel_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        if (Parent is Window)
        {
          var parentwindow = Parent as Window;
          parentwindow?.Close();
        }
        else
        {
          Galvalia.ViewModels.DevAVDbViewModel.DefaultMenu.RemoveByid(Mydocid);
        }
        if (Parentcollection != null)
        {
          Parentcollection.Refresh();
        }
      }
      catch (Exception)
      {
      }

    }



    private int _Mysiteid;
    public int Mysiteid
    {
      get
      {
        return _Mysiteid;
      }
      set
      {
        // The early return when nothing changed stops initdata's round trip from flagging
        // unchanged values. Every real change writes into Entity and marks it dirty.
        if (_Mysiteid == value) { return; }
        _Mysiteid = value;
        RaisePropertyChanged("Mysiteid");
        // Only saved for a new voucher; the update branch of buttonsave_Click does not copy the
        // sites.
        Entity.siteid = Mysiteid;
        IsEntitychanged = true;
      }
    }
    private int _Mysite2id;
    public int Mysite2id
    {
      get
      {
        return _Mysite2id;
      }
      set
      {
        if (_Mysite2id == value) { return; }
        _Mysite2id = value;
        RaisePropertyChanged("Mysite2id");
        // The receiving site must differ from the sending site, and buttonsave_Click checks this
        // before saving.
        Entity.siterecepteurid = Mysite2id;
        IsEntitychanged = true;
      }
    }
    private DateTime _Mydate;
    public DateTime Mydate
    {
      get
      {
        return _Mydate;
      }
      set
      {
        if (_Mydate == value) { return; }
        _Mydate = value;
        RaisePropertyChanged("Mydate");
        // On update, buttonsave_Click also copies this date onto every stored detail line of the
        // voucher.
        Entity.bontransfertdate = Mydate;
        IsEntitychanged = true;
      }
    }
    private string _Mynumerointerne;
    public string Mynumerointerne
    {
      get
      {
        return _Mynumerointerne;
      }
      set
      {
        if (_Mynumerointerne == value) { return; }
        _Mynumerointerne = value;
        RaisePropertyChanged("Mynumerointerne");
        Entity.numerointerne = Mynumerointerne;
        IsEntitychanged = true;
      }
    }
    private string _Mydescription;
    public string Mydescription
    {
      get
      {
        return _Mydescription;
      }
      set
      {
        if (_Mydescription == value) { return; }
        _Mydescription = value;
        RaisePropertyChanged("Mydescription");
        Entity.description = Mydescription;
        IsEntitychanged = true;
      }
    }

    private List<site> _Lookupsite;
    /// <summary>
    /// Loaded once, with tracking, on first read, and only when an entity exists; until then the
    /// getter returns null.
    /// </summary>
    public List<site> Lookupsite
    {
      get
      {
        if (Entity != null && _Lookupsite == null)
        {
          _Lookupsite = mycontext.sites.ToList();
        }
        return _Lookupsite;
      }
      set
      {
        if (_Lookupsite == value) { return; }
        _Lookupsite = value;
        RaisePropertyChanged("Lookupsite");
      }
    }
    private List<Detailvente> _Listedets;
    public List<Detailvente> Listedets
    {
      // Read lazily: on first access remplir_det fills it, and that call always leaves a non-null
      // list.
      get
      {
        try
        {
          if (_Listedets == null)
          {
            remplir_det();
          }

        }
        catch (Exception)
        {

        }
        return _Listedets;
      }

      set
      {
        if (_Listedets != value)
        {
          _Listedets = value; RaisePropertyChanged("Listedets");
        }
      }
    }

    /// <summary>
    /// Resolved from the barcode's first two digits by remplirallitem; it stays null when no
    /// material type has that code.
    /// </summary>
    int? Mytypematiereid { get; set; }
    int? Myfabriquantid { get; set; }
    
    /// <summary>
    /// Arrival id of the matched stock row; btadd_Click requires it before it builds the new line.
    /// </summary>
    long? Mystockorigineid { get; set; }

    /// <summary>
    /// Cached material types, searched by code for each scanned barcode.
    /// </summary>
    List<typematiere> Listetypes { get; set; }
    /// <summary>
    /// Fills the entry fields from an 18-digit barcode. All fields are cleared first, so a bad or
    /// empty code leaves no values from the previous line.
    /// </summary>
    private void remplirallitem(string lott)
    {
      try
      {
        txtpoids.EditValue = 0;
        txtgrammage.EditValue = 0;
        txtlargeur.EditValue = 0;
        txtlongueur.EditValue = 0;
        txttype.Text = "";
        Mytypematiereid = null;
        txtlot.Text = "";
        txtqte.Value = 1;

        if (!string.IsNullOrEmpty(lott))
        {
          txtlot.Text = lott;
          //parse
          if (Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18)
          {
            var poids = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(9, 4)) : 0;
            var largeur = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(5, 4)) : 0;
            var longueur = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(13, 5)) : 0;
            var grammage = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? Convert.ToDecimal(lott.Substring(2, 3)) : 0;
            txtpoids.EditValue = poids;
            txtgrammage.EditValue = grammage;
            txtlargeur.EditValue = largeur;
            txtlongueur.EditValue = longueur;
            //code mtaiere
            var codetype = !string.IsNullOrEmpty(lott) && Regex.IsMatch(lott, @"^\d+$") && lott.Length == 18 ? lott.Substring(0, 2) : "";
            if (!string.IsNullOrEmpty(codetype))
            {
              var mytypematiere = Listetypes.Where(x => x.code == codetype).FirstOrDefault();
              if (mytypematiere != null)
              {
                txttype.Text = mytypematiere.libelle;
                Mytypematiereid = mytypematiere.typematiereid;
              }
            }
            // The message only warns here; btadd_Click checks the material type again when the
            // line is added.
            if (Mytypematiereid == null)
            {
              DXMessageBox.Show("Type matière non valide");
            }
          }
          else
          {
            DXMessageBox.Show("Barcode non valide");
            txtbarcode.Focus();
            txtbarcode.SelectAll();
          }
        }
        else
        {
          // An empty barcode just clears the fields and puts focus back in the barcode box.
          txtbarcode.Focus();
        }
      }
      catch (Exception)
      {
      }
    }
    private void txtsearch_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {
    }
    //change
    private void focusnewrow()
    {
      try
      {
        if (IsNew)
        {
          return;
        }
        remplirallitem("");
        txtqte.Value = 1;
        this.txtbarcode.Text = "";
        this.txtbarcode.Focus();
      }
      catch (Exception)
      {
      }
    }
    /// <summary>
    /// Saves the header: it checks that both sites are set and different, then inserts the voucher
    /// if it is new or updates it otherwise. The dirty flag is recomputed afterwards, even if the
    /// save failed.
    /// </summary>
    private void buttonsave_Click(object sender, RoutedEventArgs e)
    {
      bontransfert Entity_up = null;
      try
      {
        var myid = Mysiteid;
        if (Mysiteid <= 0)
        {
          DXMessageBox.Show("Erreur,Site non valide"); return;
        }
        var myid2 = Mysite2id;
        if (Mysite2id <= 0)
        {
          DXMessageBox.Show("Erreur,Site recepteur non valide"); return;
        }
        if (Mysite2id == Mysiteid)
        {
          DXMessageBox.Show("Erreur,Site recepteur non valide"); return;
        }
        if (IsNew)
        {
          using (var mycont = new departmentContext())
          {
            // The number is computed from vouchers with modereceptionid 2, the mode the new
            // voucher is stored with: on multi-site through Getnumber2, as Getnumber then counts
            // only mode 0 when stock is tracked by reel.
            var n = mydbinit.ismultisite ? bontransfert.Getnumber2(mycont.bontransferts, Mydate.Year, Entity.siteid)
                                         : bontransfert.Getnumber(mycont.bontransferts.Where(x => x.modereceptionid==2), Mydate.Year, Entity.siteid);
            // The number is assigned only at first insert and is not changed by later saves.
            Entity.bontransfertnumero = n;
            Entity.modereceptionid = 2;
            mycont.bontransferts.Add(Entity);
            mycont.SaveChanges();
          }
          // Switching to edit mode here lets lines be added; the Id generated for Entity is what
          // those lines will point to.
          IsNew = false;
        }
        else
        {
          using (var mycont = new departmentContext())
          {
            // The stored row is reloaded, and only date, internal number and description are
            // copied onto it.
            Entity_up = mycont.bontransferts.Where(x => x.bontransfertid == Entity.bontransfertid).FirstOrDefault();
            if (Entity_up != null)
            {
              Entity_up.bontransfertdate = Entity.bontransfertdate;
              
              Entity_up.numerointerne = Entity.numerointerne;
              Entity_up.description = Entity.description;
              mycont.bontransferts.Attach(Entity_up);
              mycont.Entry(Entity_up).State = EntityState.Modified;
              mycont.SaveChanges();
              // The header date is also written to every detail line of the voucher in one raw SQL
              // statement, so the lines keep the same date as the header.
              mycont.Database.ExecuteSqlRaw("update detbontransferts set date={0} where bontransfertid={1}", Entity_up.bontransfertdate, Entity_up.bontransfertid);
              mycont.SaveChanges();
            }
          }
          // If the stored row is not found, Entity becomes null.
          Entity = Entity_up;
        }
        focusnewrow();
      }
      catch (Exception ex)
      {
        DXMessageBox.Show(ex.Message);
      }
      // Becomes false after a successful save of either kind; if an insert failed, IsNew stays
      // true and so does the flag.
      IsEntitychanged = IsNew;
    }
    private void txtqte_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {

    }

    private void txtpuht_EditValueChanged(object sender, DevExpress.Xpf.Editors.EditValueChangedEventArgs e)
    {

    }

    private void griddet_Loaded(object sender, RoutedEventArgs e)
    {

    }

    /// <summary>
    /// Writes edited price, total, discount, location and manufacturer values back to the stored
    /// line with the same id on this voucher, and recomputes the three tax amounts with the
    /// formulas used in btadd_Click. The weight, lot and dimensions are not copied, and any error
    /// is swallowed.
    /// </summary>
    public void editrowdet(Detailvente rr)
    {
      try
      {
        using (var mycont = new departmentContext())
        {
          try
          {

            var vtva = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
            var vtaxe1 = rr.totalhtnet * (rr.dc / 100);
            var vtaxe2 = rr.totalhtnet * (rr.fodec / 100);
            // The match also requires the current voucher id, so a line from another voucher is
            // never changed.
            var yy = mycont.detbontransferts.Where(x => x.detbontransfertid == rr.id && x.bontransfertid == Entity.bontransfertid).FirstOrDefault();
            if (yy != null)
            {
              yy.vtva = vtva;
              yy.vtaxe1 = vtaxe1;
              yy.vtaxe2 = vtaxe2;
              yy.ht = rr.prixht;
              yy.ttc = rr.prixttc;
              yy.totalht = rr.totalht;
              yy.totalhtnet = rr.totalhtnet;
              yy.totalttc = rr.totalttc;
              yy.totalttcnet = rr.totalttcnet;
              yy.remise = rr.remise;
              yy.remise2 = rr.remise2;
              yy.description = rr.description;
              yy.emplacementid = rr.emplacementid;
              yy.fabriquantid = rr.fabriquantid;
              mycont.detbontransferts.Attach(yy);
              mycont.Entry(yy).State = EntityState.Modified;
              mycont.SaveChanges();
            }

          }
          catch (Exception)
          {
          }
        }
      }
      catch (Exception)
      {
      }
    }
    /// <summary>
    /// Opens the coil line editor for the current row when the coil product was found; the lines
    /// are reloaded when it closes.
    /// </summary>
    private void griddet_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      var RR = griddet.CurrentItem;
      try
      {
        if (RR != null)
        {
          Detailvente rr = (Detailvente)RR;
          if (Myproduit != null && Myproduit.typeproduitid == 77)
          {
            // The editor gets this view so it can call back into it, for example through
            // editrowdet.
            var editbobine = new addeditbobineView(Entity, rr, this, 18, false);
            editbobine.Closed += Editbobine_Closed;
            mydbinit.Showwindow(editbobine);
          }

        }
      }
      catch (Exception)
      {
      }
    }

    private void Editbobine_Closed(object sender, EventArgs e)
    {
      try
      {
        remplir_det();
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Applies the saved column layout for this view to the detail grid. Fixed-left and fixed-right
    /// columns are never changed.
    /// </summary>
    void loadcolumns()
    {
      try
      {
        var mys = mydbinit.GetListMasterview("transfertbobineView", mycontext);
        if (mys != null && mys.Any())
        {
          var mym = mys.FirstOrDefault();
          var MyViewid = mym.masterviewid;
          var myqr = mycontext.masterviewdets.AsNoTracking().Where(x => x.masterviewid == MyViewid).OrderBy(x => x.ordree);
          // Movable columns are numbered after the left-fixed ones: with 2 fixed columns, the
          // first configured visible column gets index 2, the next 3, and so on.
          int MyvisibleIndex = griddet.Columns.Where(x => x.Fixed == FixedStyle.Left).Count();
          foreach (var col in griddet.Columns.ToList())
          {
            // The first pass sets visibility, caption and minimum width. The second pass then
            // orders the visible columns and sets their focus and read-only flags.
            if (col.Fixed != FixedStyle.Left && col.Fixed != FixedStyle.Right)
            {
              var configcolonne = myqr.Where(x => x.libelle == col.FieldName).FirstOrDefault();
              if (configcolonne != null)
              {
                col.Visible = configcolonne.visible;
                col.Header = configcolonne.caption;
                col.MinWidth = configcolonne.minlargeur;
              }
            }
          }
          foreach (var cc in myqr.Where(x => x.visible).OrderBy(x => x.ordree))
          {
            var kk = griddet.Columns.Where(x => x.FieldName == cc.libelle && x.Fixed == FixedStyle.None).FirstOrDefault();
            if (kk != null)
            {
              kk.Header = cc.caption;
              kk.VisibleIndex = MyvisibleIndex;
              kk.ActualVisibleIndex = MyvisibleIndex;
              kk.MinWidth = cc.minlargeur;
              kk.TabStop = cc.isfocusable;
              kk.ReadOnly = cc.isreadonly;
              MyvisibleIndex++;
            }
          }
          // Refreshes the grid so the new column settings are shown.
          griddet.RefreshData();
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Reapplies the layout after the column chooser closes, so any change takes effect right away.
    /// </summary>
    private void Choixcolonne_Closed(object sender, EventArgs e)
    {
      try
      {
        loadcolumns();
      }
      catch (Exception)
      {
      }
    }


    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
      try
      {
        loadcolumns();
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Opens the column chooser as a modal dialog, owned by the first MetroWindow when one is open
    /// so it stays centred in front of it.
    /// </summary>
    private void btconfig_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var cc = new ChoixColonneWindow("transfertbobineView", nameof(Detailvente), griddet);
        cc.Closed += Choixcolonne_Closed;
        try
        {
          var mywindow = Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();
          if (mywindow != null)
          {
            cc.Owner = mywindow;
          }

        }
        catch (Exception)
        {
        }
        cc.ShowDialog();
      }
      catch (Exception)
      {
      }
    }

    private void btprint1_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Same print routine as btprint_Click, called with the flag set to true.
        mycalcul.PrintMybontransfert(Entity, true);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Prints barcode labels for the lines currently visible in the grid, so a filtered grid prints
    /// only the rows it shows.
    /// </summary>
    private void btprint3_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        string mymes = "";
        List<Detailvente> mydetails = (griddet.VisibleItems as ObservableCollection<object>).Select(x => x as Detailvente).ToList();
        mymes = "Impression Code à Barre Reception Achat N° " + Entity.bontransfertnumero.ToString();
        var cc = new barcodeprintctView(mydetails, mymes, 15, false, null, null, false, 0m);
        cc.ShowDialog();
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
      }
    }

    private void btprint_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        mycalcul.PrintMybontransfert(Entity, false);
      }
      catch (Exception)
      {

      }
    }

    private void griddet_CurrentItemChanged(object sender, CurrentItemChangedEventArgs e)
    {
    }

    /// <summary>
    /// Escape in the grid clears the entry row, as it does in the rest of the view.
    /// </summary>
    private void griddet_PreviewKeyDown(object sender, KeyEventArgs e)
    {
      try
      {
        if (e.Key == Key.Escape)
        {
          focusnewrow();
        }
      }
      catch (Exception)
      {

        throw;
      }
    }

    /// <summary>
    /// On Enter, a non-empty barcode must be exactly 18 digits before it is parsed. An empty one
    /// goes through and only clears the fields.
    /// </summary>
    private void txtbarcode_KeyDown(object sender, KeyEventArgs e)
    {
      try
      {
        if (e.Key == Key.Enter)
        {
          var mb = txtbarcode.Text;
          if (!string.IsNullOrEmpty(mb))
          {
            if (!Regex.IsMatch(mb, @"^\d+$") || mb.Length != 18)
            {
              DXMessageBox.Show("Barcode non valide");
              txtbarcode.Focus();
              txtbarcode.SelectAll();
              return;
            }
          }
          remplirallitem(mb);
        }
      }
      catch (Exception)
      {

      }
    }

    /// <summary>
    /// Opens the emplacement picker; the selection is read back when the window closes.
    /// </summary>
    private void btsearchemp_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var choixemplacement = new choixemplacementView();
        choixemplacement.Closed += Choixemplacement_Closed;
        mydbinit.Showwindow(choixemplacement);
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// The chosen emplacement is taken only when the picker closed with DialogResult true, so a
    /// cancelled picker keeps the previous choice.
    /// </summary>
    private void Choixemplacement_Closed(object sender, EventArgs e)
    {
      try
      {
        var win = sender as choixemplacementView;
        if (win.DialogResult == true)
        {
          Myemplacementid = win.Myemplacementid;
        }
      }
      catch (Exception)
      {
      }
    }
  }
}
