/*
 * Lists trials filtered by date range and, unless chkclt is checked, by the target trial's
 * project, and shows the detail lines of the grid's current row. Transferring replaces every
 * detail line of the target trial given to the constructor with copies of the selected trial's
 * lines, rescaled to the target quantity, and copies ph and modeoperatoire onto the target header.
 * Reads go through the lazily created mycontext, which is kept for the window's lifetime. Writes
 * run in a separate context inside one transaction, and the window closes only after the commit.
 */
using System;
using System.Linq;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;


using System.Data;
using DevExpress.Xpf.Editors;
using Galvalia.Properties;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using static Galvalia.Views.fabriquantView;
using System.Collections.ObjectModel;
using System.Windows.Interop;

namespace Galvalia.Views;
public partial class essaicloneView : Window, INotifyPropertyChanged
{
    #region Property Changed notification

    public event PropertyChangedEventHandler PropertyChanged;
    private void RaisePropertyChanged(string propertyName)
    {
        if (PropertyChanged != null)
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    #endregion

    private departmentContext _context;
    protected departmentContext mycontext
    {
        // Created on first read and reused afterwards, so every list and detail query in this
        // window shares one context.
        get { return _context ?? (_context = new departmentContext()); }
        set
        {
            _context = value;
            RaisePropertyChanged("mycontext");
        }
    }
    public long Myclientid { get; set; }
    public long Mydocid { get; set; }
    /// <summary>
    /// Target trial. Afficher reads its projetdevid and Transferer reads its id and qte, so it must
    /// be non-null before either runs.
    /// </summary>
    public nomenclatureessai Entity { get; set; }
    private ObservableCollection<nomenclatureessaidet> _detailessais= new ObservableCollection<nomenclatureessaidet>();
    private ObservableCollection<nomenclatureessai> _Listeessais= new ObservableCollection<nomenclatureessai>();
    public essaicloneView(nomenclatureessai _Entity)
    {
        try
        {
            InitializeComponent();
            DataContext = this;
            // Entity is assigned before Afficher because the list filter reads Entity.projetdevid.
            this.Entity = _Entity;
            Afficher(null);

        }
        catch (Exception ex)
        {
        }
    }
    /// <summary>
    /// Source is the grid's current trial and target is Entity. Nothing changes unless the source
    /// has at least one detail line.
    /// </summary>
    public void Transferer()
    {
        try
        {
            var myItem = gridControl.CurrentItem as nomenclatureessai;
            if (myItem == null)
                return;


            // Rows are ordered by detail id, so the copies are inserted in the same order as the
            // source lines.
            var detfordl = nomenclatureessaidet.GetfichesuivedetInfo(mycontext.nomenclatureessaidets.Where(x => x.nomenclatureessaiid == myItem.nomenclatureessaiid)).ToList().OrderBy(x => x.nomenclatureessaidetid);
            // With no source lines the method returns before the delete, so the target keeps its
            // existing lines.
            if (detfordl == null || !detfordl.Any())
                return;

            using (var ctx = new departmentContext())
            {
                try
                {
                    // The delete, the inserts and the header update share this transaction, so a
                    // failure in any step restores the target's original lines.
                    ctx.Database.BeginTransaction();
                    // The {0} placeholder is sent as a database parameter, not pasted into the SQL
                    // text.
                    ctx.Database.ExecuteSqlRaw("delete from nomenclatureessaidets where nomenclatureessaiid={0}", Entity.nomenclatureessaiid);
                    ctx.SaveChanges();
                    foreach (var elt in detfordl)
                    {
                        // The row quantity is rescaled to the target trial's quantity by the row's
                        // percentage.
                        decimal vqte = (Entity.qte * elt.pourcentage) / 100;
                        // Line cost is unit price times the rescaled row quantity, rounded to three
                        // decimals, e.g. 12.5 × 2.4 = 30.000.
                        decimal vtotalcost = Math.Round(elt.prixu * vqte, 3);
                        // Cost per unit of the target quantity, rounded to three decimals. For
                        // example, Entity.qte 200 with pourcentage 1.2 gives vqte 2.4, then prixu
                        // 12.5 gives cout 30.000 and coutureel 30/200 = 0.150. A zero Entity.qte
                        // makes the decimal division throw, which triggers the rollback below.
                        decimal vcoutg = Math.Round(vtotalcost / Entity.qte, 3);
                        ctx.nomenclatureessaidets.Add(new nomenclatureessaidet
                        {
                            nomenclatureessaiid = Entity.nomenclatureessaiid,
                            produitid = elt.produitid,
                            echantillonid = elt.echantillonid,
                            qte = vqte,
                            pourcentage = elt.pourcentage,
                            prixu = elt.prixu,
                            cout = vtotalcost,
                            coutureel = vcoutg,
                            coutunitaire = elt.prixu,
                            phaseproductionid = elt.phaseproductionid,                          
                            priorite = elt.priorite,
                        });
                    }
                    ctx.SaveChanges();
                    // The target header is reloaded in this context so the copied ph and
                    // modeoperatoire are saved in the same transaction.
                    var fichparent = ctx.nomenclatureessais.Where(x => x.nomenclatureessaiid == Entity.nomenclatureessaiid).FirstOrDefault();
                    if (fichparent != null)
                    {                      
                        fichparent.ph = myItem.ph;
                        fichparent.modeoperatoire = myItem.modeoperatoire;
                        ctx.nomenclatureessais.Attach(fichparent);
                        // Marking the entry Modified makes the update write every column of the
                        // header row, not just the two copied ones.
                        ctx.Entry(fichparent).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        ctx.SaveChanges();
                    }
                    ctx.Database.CommitTransaction();
                    // Reached only after the commit. A failure leaves the window open with the
                    // list unchanged.
                    this.Close();
                }
                catch (Exception ex)
                {
                    // Rolls back the delete, so the target's earlier detail lines come back. The
                    // error message is shown.
                    ctx.Database.RollbackTransaction();
                    MessageBox.Show(ex.Message);
                }
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }
    public ObservableCollection< nomenclatureessaidet> Detailessais
    {
        get
        {
            return _detailessais;
        }
        set
        {
            // The change notification is raised even when the same collection is assigned again.
            if (_detailessais != value)
            {
                _detailessais = value;

            }
            RaisePropertyChanged("Detailessais");
        }
    }
    public DateTime? datedebut { get; set; }
    public DateTime? datefin { get; set; }

    /// <summary>
    /// Both date bounds are inclusive and compare only the date part of dateoperation. A null bound
    /// removes that limit. When chkclt is unchecked, only trials of the target's project are
    /// listed. Results come from a no-tracking query and are ordered by date, then by code.
    /// </summary>
    public void Afficher(object obj)
    {
        try
        {
            var vdatedeb = this.datedebut == null ? (DateTime?)null : (DateTime)(datedebut);
            var vdatefin = this.datefin == null ? (DateTime?)null : (DateTime)(datefin);

            _Listeessais = new ObservableCollection<nomenclatureessai>(nomenclatureessai.GetnomenclatureessaiInfo(mycontext.nomenclatureessais
              .AsNoTracking().Where(x => (true
              && (datedebut.HasValue ? x.dateoperation.Date >= vdatedeb.Value : true)
              && (datefin.HasValue ? x.dateoperation.Date <= vdatefin.Value : true)
              && (chkclt.IsChecked == false ? x.projetdevid == Entity.projetdevid : true)
              )).OrderBy(x => x.dateoperation).ThenBy(x=>x.nomenclatureessaicode)).ToList());

            // The backing field is assigned directly, so the notification is raised by hand and
            // ItemsSource is also set in code.
            RaisePropertyChanged("Listeessais");
            gridControl.ItemsSource = Listeessais;
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message);
        }
    }
    public ObservableCollection< nomenclatureessai> Listeessais
    {
        get
        {
            try
            {
                return _Listeessais;

            }
            catch (Exception ex)
            { }
            return null;
        }
        set
        {
            _Listeessais = value;
            RaisePropertyChanged("Listeessais");
        }
    }
    /// <summary>
    /// Loads the detail lines and title for the grid's current trial. With no current row, both are
    /// cleared.
    /// </summary>
    public void AfficherDetails()
    {
        try
        {
            var myItem = gridControl.CurrentItem as nomenclatureessai;
            if (myItem == null)
            {
                Detailessais = new ObservableCollection<nomenclatureessaidet>();
                Tilebl = "";
            }
            else
            {
                // Uses the same query and ordering by detail id as Transferer, so the rows shown
                // are the rows that would be copied.
                Detailessais = new ObservableCollection<nomenclatureessaidet>(nomenclatureessaidet.GetfichesuivedetInfo(mycontext.nomenclatureessaidets.Where(x => x.nomenclatureessaiid == myItem.nomenclatureessaiid)).ToList().OrderBy(x => x.nomenclatureessaidetid));
                Tilebl = !string.IsNullOrEmpty(myItem.nomenclatureessaicode) ? myItem.nomenclatureessaicode.ToString() : "";
            }
            RaisePropertyChanged("Detailessais");
            // Tilebl is a plain auto-property, so its change is announced here for bindings.
            RaisePropertyChanged("Tilebl");
            griddet.ItemsSource = Detailessais;
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    public string Tilebls { get; set; }
    public string Tilebl { get; set; }
    /// <summary>
    /// Enter moves to the next cell instead of its default action and is marked handled. The sender
    /// is cast to a TableView, so this handler only works on a table view.
    /// </summary>
    private void view_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        try
        {
            if (e.Key == Key.Enter)
            {
                var dep = (DevExpress.Xpf.Grid.TableView)sender;
                dep.MoveNextCell();
                e.Handled = true;
            }
            base.OnPreviewKeyDown(e);
        }
        catch (Exception ex)
        {
        }
    }
    private void gridprix_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
    {

    }

    private void lookUpEditDatabase_Loaded(object sender, RoutedEventArgs e)
    {
       
    }

    private void lookUpEditDatabase_PopupOpening(object sender, OpenPopupEventArgs e)
    {
       
    }

    private void mylistview_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      
    }

    private void gridControl_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
    {
       
    }

    private void gridControl_SelectionChanged(object sender, DevExpress.Xpf.Grid.GridSelectionChangedEventArgs e)
    {
       
    }
    private void btransfert_Click(object sender, RoutedEventArgs e)
    {       
        try
        {
            Transferer();
        }
        catch (Exception ex)
        { }
    }
    private void bafficher_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            Afficher(null);
        }
        catch (Exception ex)
        { }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
       
    }

    /// <summary>
    /// Each change of current row reloads the detail grid.
    /// </summary>
    private void gridControl_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
    {
        try
        {
            AfficherDetails();
        }
        catch (Exception ex)
        { }
    }
}
