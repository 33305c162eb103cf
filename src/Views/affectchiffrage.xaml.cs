/*
 * Lets the user pick a chiffrage belonging to the client of the devis held by the given view
 * model, browse its revisions and their detail lines, and copy the chosen lines into that devis.
 * The constructor fills the lookup with the client's version-0 chiffrages. Choosing one loads
 * every version sharing its number into the revision grid. The focused revision row, or else
 * Selectedchiffrage, decides which detail lines remplirgrid puts into Listedets. btupdate_Click
 * then replaces the devis lines with Listedets in one database transaction, computing taxes per
 * line from the piece mode's istaxe/istva flags, copying each line's components and marking the
 * selected chiffrage as transferred. Most handlers catch and ignore exceptions, so a failing step
 * shows nothing to the user.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.Views;

/// <summary>
/// Interaction logic for affectchiffrage.xaml
/// </summary>
public partial class affectchiffrage : Window
{
    /// <summary>
    /// View model of the devis being filled. Its Entity supplies the client used to filter the
    /// lookup, and the devis id, date and modepieceid used when copying lines.
    /// </summary>
    cdevisViewModel mymodel;

    /// <summary>
    /// Chiffrages of the devis's client with versionnumero 0, shown in lookchiffrage by
    /// chiffragenumero with chiffrageid as the value.
    /// </summary>
    public ObservableCollection<chiffrage> LookUpchiffrages { get; set; }
    public long Mychiffrageid { get; set; }
    /// <summary>
    /// Revision row focused in gridControl2. While it is not null, remplirgrid loads this
    /// revision's lines and ignores the id it is given.
    /// </summary>
    public chiffrage Mycurrentitemrevision { get; set; }
    /// <summary>
    /// Every chiffrage sharing the selected chiffragenumero, ascending by versionnumero, bound to
    /// gridControl2.
    /// </summary>
    public ObservableCollection<chiffrage> Listerevisions { get; set; }
    /// <summary>
    /// Detail lines shown in gridControl and rebuilt on each selection. btupdate_Click copies
    /// exactly these lines into the devis.
    /// </summary>
    public ObservableCollection<detchiffrage> Listedets { get; set; }
    /// <summary>
    /// Checked by bvalider_Click, which refuses to close while it is zero or negative.
    /// </summary>
    public decimal Montantnet { get; set; }
    public decimal Montantrs { get; set; }
    /// <summary>
    /// Chiffrage chosen in the lookup. Its id is the fallback for the detail grid, and it is the
    /// row flagged as transferred after a copy.
    /// </summary>
    public chiffrage Selectedchiffrage { get; set; }

    public affectchiffrage(cdevisViewModel mymodel)
    {
        try
        {
            InitializeComponent();
            this.mymodel = mymodel;
            // Binding the window to itself lets the XAML reach the properties declared in this
            // class.
            DataContext = this;
            // Only rows with versionnumero 0 for the devis's client are offered here. Later
            // versions of the same number are reached through the revision grid.
            LookUpchiffrages = new ObservableCollection<chiffrage>(chiffrage.GetInfo(mydbinit.mycontext.chiffrages.Where(x => x.clientid == mymodel.Entity.clientid && x.versionnumero == 0)));
            lookchiffrage.ItemsSource = LookUpchiffrages;
            lookchiffrage.DisplayMember = "chiffragenumero";
            lookchiffrage.ValueMember = "chiffrageid";
        }
        catch (Exception ex) { }
    }
    
    /// <summary>
    /// Fills the detail grid. An id of zero or less shows an empty list. Otherwise lines come from
    /// the focused revision when there is one, else from the chiffrage with this id, ordered by
    /// ordre. Rows are read with AsNoTracking, so edits made in the grid are not tracked by the
    /// shared context. For example, with revision 42 focused, remplirgrid(7) still shows the lines
    /// of 42.
    /// </summary>
    private void remplirgrid(long id)
    {
        try
        {
            if(id<=0)
            {
                Listedets = new ObservableCollection<detchiffrage>();
                gridControl.ItemsSource = Listedets;
                return;
            }
            // The focused revision takes precedence over id. A call made with Selectedchiffrage's
            // id while a revision is focused therefore still shows the revision.
            if (Mycurrentitemrevision != null)
            {
                Listedets = new ObservableCollection<detchiffrage>(detchiffrage.GetProduitInfo(mydbinit.mycontext.detchiffrages.AsNoTracking().Where(x=>x.chiffrageid == Mycurrentitemrevision.chiffrageid)).OrderBy(x => x.ordre));
            }
            else
            {
                Listedets = new ObservableCollection<detchiffrage>(detchiffrage.GetProduitInfo(mydbinit.mycontext.detchiffrages.AsNoTracking().Where(x => x.chiffrageid == id)).OrderBy(x => x.ordre));
            }
            gridControl.ItemsSource = Listedets;
        }
        catch (Exception ex) { }
    }
            
    /// <summary>
    /// Closes the window only when Montantnet is positive. It writes nothing itself; the copy into
    /// the devis happens in btupdate_Click.
    /// </summary>
    private void bvalider_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if(Montantnet<=0)
            {
                DXMessageBox.Show("Attention ,Montant non valide");
                return;
            }          
            this.Close();
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }

    /// <summary>
    /// Closes without writing anything to the database.
    /// </summary>
    private void Button_Click(object sender, RoutedEventArgs e)
    {
        this.Close();
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {

    }

    private void ComboBoxAdv_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {

    }

    private void ComboBoxAdv_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
    {

    }

    /// <summary>
    /// Turns Enter into tab-like navigation: focus moves to the next element in tab order. Marking
    /// the event handled keeps Enter from reaching other handlers. If no UIElement has keyboard
    /// focus, the key is still swallowed.
    /// </summary>
    private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        try
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                System.Windows.Input.TraversalRequest request = new
                System.Windows.Input.TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next);
                UIElement keyboardFocus = System.Windows.Input.Keyboard.FocusedElement as UIElement;

                if (keyboardFocus != null)
                {
                    keyboardFocus.MoveFocus(request);
                }
                e.Handled = true;
            }
        }
        catch (Exception ex) { }
    }

    /// <summary>
    /// Calls KeyboardManager.LaunchOnScreenKeyboard. Any exception from the call is ignored.
    /// </summary>
    private void Button_Click_2(object sender, RoutedEventArgs e)
    {
        try
        {
            KeyboardManager.LaunchOnScreenKeyboard();
        }
        catch (Exception ex) { }
    }

    private void gridControl2_SelectionChanged(object sender, DevExpress.Xpf.Grid.GridSelectionChangedEventArgs e)
    {
        
    }

    /// <summary>
    /// Keeps Mycurrentitemrevision in step with the focused row of gridControl2 and reloads the
    /// detail grid. A focused revision shows its own lines. With no focused row it falls back to
    /// Selectedchiffrage, and with neither it shows an empty grid through the id 0 case of
    /// remplirgrid.
    /// </summary>
    private void gridControl2_CurrentItemChanged(object sender, DevExpress.Xpf.Grid.CurrentItemChangedEventArgs e)
    {
        try
        {
            if (gridControl2.CurrentItem is not null)
            {
                Mycurrentitemrevision = gridControl2.CurrentItem as chiffrage;
                remplirgrid(Mycurrentitemrevision.chiffrageid);
            }
            else
            {
                // Clearing it first matters, because otherwise remplirgrid would keep loading the
                // previous revision and ignore the id passed below.
                Mycurrentitemrevision = null;
                if (Selectedchiffrage != null)
                {
                    remplirgrid(Selectedchiffrage.chiffrageid);
                }
                else
                {
                    remplirgrid(0);
                }
            }
        }
        catch (Exception ex) { }
    }


    /// <summary>
    /// Runs when the lookup selection changes. It rebuilds the revision list for
    /// Selectedchiffrage's chiffragenumero, or empties it when nothing is selected, and then
    /// reloads the detail grid.
    /// </summary>
    private void lookproduct_SelectedIndexChanged(object sender, System.Windows.RoutedEventArgs e)
    {
        try
        {
            if (lookchiffrage.SelectedIndex < 0)
            {
                Listerevisions = new ObservableCollection<chiffrage>();
            }
            else
            {
                // Every version with the same number is loaded, version 0 included, untracked and
                // in ascending versionnumero.
                Listerevisions = new ObservableCollection<chiffrage>(mydbinit.mycontext.chiffrages.AsNoTracking().Where(x => x.chiffragenumero==Selectedchiffrage.chiffragenumero ).OrderBy(x => x.versionnumero));
            }
            gridControl2.ItemsSource = Listerevisions;   
            // If Mycurrentitemrevision still points at a revision, remplirgrid shows that
            // revision's lines rather than Selectedchiffrage's.
            remplirgrid(Selectedchiffrage.chiffrageid);
        }
        catch (Exception ex) { }
    }

    /// <summary>
    /// Replaces the devis's lines with the lines in Listedets; a null or empty list does nothing.
    /// All writes go through a new departmentContext inside one transaction. On any exception the
    /// transaction rolls back and the message is shown, leaving the window open. On success it
    /// commits and closes.
    /// </summary>
    private void btupdate_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            if (Listedets == null) { return; }
            if(Listedets.Any())
            {
                using (departmentContext dc = new departmentContext())
                {
                    try
                    {
                        // The piece mode of the devis decides which of the four tax computations
                        // every line gets. Only its istaxe and istva flags are read.
                        var model = dc.modepieces.Where(x => x.modepieceid == mymodel.Entity.modepieceid).FirstOrDefault();
                        // The devis date is stamped on every copied line.
                        var dtcmd = mymodel.Entity.cdevisdate;    
                        var mycdevisid=mymodel.Entity.cdevisid;
                        // All of Listedets comes from a single chiffrageid query, so the first
                        // line's chiffrageid is the id of the chiffrage or revision being shown.
                        // The devis is linked to it.
                        var mpid=Listedets.FirstOrDefault().chiffrageid;
                        // Started before the raw SQL so that the update, the delete and the
                        // inserts commit or roll back together.
                        dc.Database.BeginTransaction();
                        // ExecuteSqlRaw passes the {0} and {1} values as parameters.
                        dc.Database.ExecuteSqlRaw("update cdeviss set chiffrageid={0} where cdevisid={1}", mpid, mycdevisid);
                        // Existing lines of the devis are removed first, so repeating the copy
                        // replaces its lines instead of adding to them.
                        dc.Database.ExecuteSqlRaw("delete from detcdeviss where cdevisid={0}", mycdevisid);
                        #region ins dts
                        // Each line starts from totalhtnet = ht × qte × (1 − remise/100); for ht
                        // 10, qte 3 and remise 10 that is 27. Only remise enters the amounts,
                        // while remise2 is copied as is.
                        foreach (var item in Listedets)
                        {
                            // When both flags are set, the line carries no tax: the taxe and tva
                            // fields are 0, totalttc equals ht × qte (30 in the example), and
                            // totalttcnet equals totalhtnet (27).
                            if(model.istaxe && model.istva)
                            {                      
                               
                                decimal dctaxe1 = 0;
                                decimal dctaxe2 = 0;
                                decimal vtaxe1 = 0;
                                decimal vtaxe2 = 0;

                                decimal totalhtnet = item.ht * item.qte * (1 - item.remise / 100);
                                decimal tva = 0;
                                decimal vtva = 0;
                                                 
                                decimal htt = item.ht * item.qte;

                                var entity = dc.detcdeviss.Add(new detcdevis()
                                {
                                    cdevisid = mycdevisid,
                                    produitid = item.produitid,
                                    produit2id = item.produit2id,
                                    taxefamilleid = item.taxefamilleid,
                                    qte = item.qte,
                                    ht = item.ht,
                                    ttc = item.ttc,
                                    totalht = item.ht * item.qte,
                                    totalhtnet = item.ht * item.qte * (1 - item.remise / 100),
                                    totalttc = htt,
                                    totalttcnet = totalhtnet,
                                    remise = item.remise,
                                    remise2 = item.remise2,
                                    tva = tva,
                                    vtva = vtva,
                                    taxe1 = dctaxe1,
                                    vtaxe1 = vtaxe1,
                                    taxe2 = dctaxe2,
                                    vtaxe2 = vtaxe2,
                                    detchiffrageid = item.detchiffrageid,
                                    date = dtcmd,
                                    ordre = item.ordre,
                                    description = item.description,
                                    htachat=item.htachat,
                                    ttcachat=item.ttcachat,
                                    descriptiontechnique=item.descriptiontechnique,
                                    uniteventeid=item.uniteventeid,
                                                                   
                                });
                                // Saving right after Add, before the component loop, means
                                // entity.Entity.detcdevisid reflects the inserted line that each
                                // component copied below points to. The components themselves are
                                // saved by the next line's SaveChanges or by the one after the
                                // loop.
                                dc.SaveChanges();
                                // Components are matched on both the chiffrageid and the
                                // detchiffrageid of the source line.
                                var clcomp = dc.composantchiffrages.Where(x => x.chiffrageid == item.chiffrageid && x.detchiffrageid == item.detchiffrageid);
                                foreach (var detclcomp in clcomp)
                                {
                                     dc.composantcdevis.Add(new composantcdevis()
                                    {
                                        cdevisid = mycdevisid,
                                        detcdevisid = entity.Entity.detcdevisid,
                                        produitid = detclcomp.produitid,
                                        produitcmpid = detclcomp.produitcmpid,
                                        qte = detclcomp.qte,
                                        priorite = detclcomp.priorite,
                                        prixuht = detclcomp.prixuht,
                                        prixuvht = detclcomp.prixuvht,
                                        prixuvttc = detclcomp.prixuvttc,
                                        coutht = detclcomp.coutht,
                                    });
                                }                             
                                
                            }
                            else
                            {
                                // Only istva set: the product's dcvente and fodecvente rates are
                                // applied in cascade, with no TVA. With both rates 1 and
                                // totalhtnet 27, vtaxe1 = 0.27, the subtotal is 27.27, vtaxe2 =
                                // 0.2727 and totalttcnet = 27.5427.
                                if (model.istva)
                                {
                                    
                                    // FD is read through the transactional context. A produitid
                                    // with no row leaves FD null, and the resulting exception
                                    // rolls the whole copy back.
                                    var FD = dc.produits.Where(x => x.produitid == item.produitid).FirstOrDefault();
                                    decimal dctaxe1 = FD.dcvente;
                                    decimal dctaxe2 = FD.fodecvente;
                                    decimal vtaxe1 = 0;
                                    decimal vtaxe2 = 0;

                                    decimal totalhtnet = item.ht * item.qte * (1 - item.remise / 100);
                                    decimal tva = 0;
                                    decimal totalttcnet = 0;
                                    decimal vtva = 0;
                                    //taxes
                                    vtaxe1 = totalhtnet * dctaxe1 / 100;
                                    totalttcnet = totalhtnet + vtaxe1;
                                    // The second tax is computed on the amount that already
                                    // includes the first, not on totalhtnet.
                                    vtaxe2 = totalttcnet * dctaxe2 / 100;
                                    totalttcnet = totalttcnet + vtaxe2;

                                    var TAXE1 = dctaxe1;
                                    var TAXE2 = dctaxe2;
                                    // htt adds the tax amounts to the undiscounted ht × qte,
                                    // giving 30 + 0.27 + 0.2727 = 30.5427 in the example, while
                                    // totalttcnet stays on the discounted base.
                                    decimal htt = item.ht * item.qte + vtaxe1 + vtaxe2;

                                    var entity = dc.detcdeviss.Add(new detcdevis()
                                    {
                                        cdevisid = mycdevisid,
                                        produitid = item.produitid,
                                        produit2id = item.produit2id,
                                        taxefamilleid = item.taxefamilleid,
                                        qte = item.qte,
                                        ht = item.ht,
                                        ttc = item.ttc,
                                        totalht = item.ht * item.qte,
                                        totalhtnet = item.ht * item.qte * (1 - item.remise / 100),
                                        totalttc = htt,
                                        totalttcnet = totalttcnet,
                                        remise = item.remise,
                                        remise2 = item.remise2,
                                        tva = tva,
                                        vtva = vtva,
                                        taxe1 = TAXE1,
                                        vtaxe1 = vtaxe1,
                                        taxe2 = TAXE2,
                                        vtaxe2 = vtaxe2,
                                        detchiffrageid = item.detchiffrageid,
                                        date = dtcmd,
                                        ordre = item.ordre,
                                        description = item.description,
                                        htachat = item.htachat,
                                        ttcachat = item.ttcachat,
                                        descriptiontechnique = item.descriptiontechnique,
                                        uniteventeid = item.uniteventeid,                               
                                    });
                                    dc.SaveChanges();
                                    var clcomp = dc.composantchiffrages.Where(x => x.chiffrageid == item.chiffrageid && x.detchiffrageid == item.detchiffrageid);
                                    foreach (var detclcomp in clcomp)
                                    {
                                        dc.composantcdevis.Add(new composantcdevis()
                                        {
                                            cdevisid = mycdevisid,
                                            detcdevisid = entity.Entity.detcdevisid,
                                            produitid = detclcomp.produitid,
                                            produitcmpid = detclcomp.produitcmpid,
                                            qte = detclcomp.qte,
                                            priorite = detclcomp.priorite,
                                            prixuht = detclcomp.prixuht,
                                            prixuvht = detclcomp.prixuvht,
                                            prixuvttc = detclcomp.prixuvttc,
                                            coutht = detclcomp.coutht,
                                        });
                                    }
                                    
                                }
                                else
                                {
                                    // Only istaxe set: TVA alone is taken from the product's
                                    // tvavente on the discounted total, and taxes 1 and 2 stay 0.
                                    // With tvavente 19 and totalhtnet 27, vtva = 5.13, totalttcnet
                                    // = 32.13 and htt = 30 + 5.13 = 35.13.
                                    if (model.istaxe)
                                    {
                                        var FD = dc.produits.Where(x => x.produitid == item.produitid).FirstOrDefault();
                                        decimal dctaxe1 = 0;
                                        decimal dctaxe2 = 0;
                                        decimal vtaxe1 = 0;
                                        decimal vtaxe2 = 0;

                                        decimal totalhtnet = item.ht * item.qte * (1 - item.remise / 100);
                                        decimal tva = 0;
                                        decimal totalttcnet = 0;
                                        decimal vtva = 0;
                                        //tva
                                        tva = FD.tvavente;
                                        vtva = totalhtnet * tva / 100;
                                        totalttcnet = totalhtnet + vtva;

                                        var TAXE1 = dctaxe1;
                                        var TAXE2 = dctaxe2;
                                        decimal htt = item.ht * item.qte + vtva;

                                        var entity = dc.detcdeviss.Add(new detcdevis()
                                        {
                                            cdevisid = mycdevisid,
                                            produitid = item.produitid,
                                            produit2id = item.produit2id,
                                            taxefamilleid = item.taxefamilleid,
                                            qte = item.qte,
                                            ht = item.ht,
                                            ttc = item.ttc,
                                            totalht = item.ht * item.qte,
                                            totalhtnet = item.ht * item.qte * (1 - item.remise / 100),
                                            totalttc = htt,
                                            totalttcnet = totalttcnet,
                                            remise = item.remise,
                                            remise2 = item.remise2,
                                            tva = tva,
                                            vtva = vtva,
                                            taxe1 = TAXE1,
                                            vtaxe1 = vtaxe1,
                                            taxe2 = TAXE2,
                                            vtaxe2 = vtaxe2,
                                            detchiffrageid = item.detchiffrageid,
                                            date = dtcmd,
                                            ordre = item.ordre,
                                            description = item.description,
                                            htachat = item.htachat,
                                            ttcachat = item.ttcachat,
                                            descriptiontechnique = item.descriptiontechnique,
                                            uniteventeid = item.uniteventeid,                                        
                                        });
                                        dc.SaveChanges();
                                        var clcomp = dc.composantchiffrages.Where(x => x.chiffrageid == item.chiffrageid && x.detchiffrageid == item.detchiffrageid);
                                        foreach (var detclcomp in clcomp)
                                        {
                                           dc.composantcdevis.Add(new composantcdevis()
                                            {
                                                cdevisid = mycdevisid,
                                                detcdevisid = entity.Entity.detcdevisid,
                                                produitid = detclcomp.produitid,
                                                produitcmpid = detclcomp.produitcmpid,
                                                qte = detclcomp.qte,
                                                priorite = detclcomp.priorite,
                                                prixuht = detclcomp.prixuht,
                                                prixuvht = detclcomp.prixuvht,
                                                prixuvttc = detclcomp.prixuvttc,
                                                coutht = detclcomp.coutht,
                                            });
                                        }
                                        
                                    }
                                    else
                                    {
                                        // Neither flag set: both taxes are applied in cascade as
                                        // in the istva case, then TVA on the amount including
                                        // them. Continuing the example with tvavente 19, 27.5427 ×
                                        // 19/100 = 5.233113, so totalttcnet is 32.775813 and htt =
                                        // 30 + 0.27 + 0.2727 + 5.233113 = 35.775813.
                                        var FD = dc.produits.Where(x => x.produitid == item.produitid).FirstOrDefault();
                                        decimal dctaxe1 = FD.dcvente;
                                        decimal dctaxe2 = FD.fodecvente;
                                        decimal vtaxe1 = 0;
                                        decimal vtaxe2 = 0;

                                        decimal totalhtnet = item.ht * item.qte * (1 - item.remise / 100);
                                        decimal tva = 0;
                                        decimal totalttcnet = 0;
                                        decimal vtva = 0;
                                        //taxes
                                        vtaxe1 = totalhtnet * dctaxe1 / 100;
                                        totalttcnet = totalhtnet + vtaxe1;
                                        vtaxe2 = totalttcnet * dctaxe2 / 100;
                                        totalttcnet = totalttcnet + vtaxe2;
                                        //tva
                                        tva = FD.tvavente;
                                        // TVA is taken on the total including both taxes here,
                                        // whereas the istaxe-only case applies it to totalhtnet.
                                        vtva = totalttcnet * tva / 100;
                                        totalttcnet = totalttcnet + vtva;

                                        var TAXE1 = dctaxe1;
                                        var TAXE2 = dctaxe2;
                                        decimal htt = item.ht * item.qte + vtaxe1 + vtaxe2 + vtva;

                                      
                                        var entity = dc.detcdeviss.Add(new detcdevis()
                                        {
                                            cdevisid = mycdevisid,
                                            produitid = item.produitid,
                                            produit2id = item.produit2id,
                                            taxefamilleid = item.taxefamilleid,
                                            qte = item.qte,
                                            ht = item.ht,
                                            ttc = item.ttc,
                                            totalht = item.ht * item.qte,
                                            totalhtnet = item.ht * item.qte * (1 - item.remise / 100),
                                            totalttc = htt,
                                            totalttcnet = totalttcnet,
                                            remise = item.remise,
                                            remise2 = item.remise2,
                                            tva = tva,
                                            vtva = vtva,
                                            taxe1 = TAXE1,
                                            vtaxe1 = vtaxe1,
                                            taxe2 = TAXE2,
                                            vtaxe2 = vtaxe2,
                                            detchiffrageid = item.detchiffrageid,
                                            date = dtcmd,
                                            ordre = item.ordre,
                                            description = item.description,
                                            htachat = item.htachat,
                                            ttcachat = item.ttcachat,
                                            descriptiontechnique = item.descriptiontechnique,
                                            uniteventeid = item.uniteventeid,

                                        });
                                        dc.SaveChanges();
                                        var clcomp = dc.composantchiffrages.Where(x => x.chiffrageid == item.chiffrageid && x.detchiffrageid == item.detchiffrageid);
                                        foreach (var detclcomp in clcomp)
                                        {
                                            dc.composantcdevis.Add(new composantcdevis()
                                            {
                                                cdevisid = mycdevisid,
                                                detcdevisid = entity.Entity.detcdevisid,
                                                produitid = detclcomp.produitid,
                                                produitcmpid = detclcomp.produitcmpid,
                                                qte = detclcomp.qte,
                                                priorite = detclcomp.priorite,
                                                prixuht = detclcomp.prixuht,
                                                prixuvht = detclcomp.prixuvht,
                                                prixuvttc = detclcomp.prixuvttc,
                                                coutht = detclcomp.coutht,
                                            });
                                        }
                                       
                                    }
                                }   
                            }
                    
                        }    
                    #endregion ins dts
                        // Persists the components added for the last line before the chiffrage is
                        // flagged.
                        dc.SaveChanges();                   
                        // Flags Selectedchiffrage, the lookup choice, as transferred inside the
                        // same transaction as the line copy.
                        dc.Database.ExecuteSqlRaw("update chiffrages set transfere='true' where chiffrageid={0}", Selectedchiffrage.chiffrageid);
                        // Commit comes before Close, so the window closes only once every write
                        // has been committed.
                        dc.Database.CommitTransaction();
                        this.Close();
                    }
                    catch (Exception ex)
                    {
                        // Undoes the link update, the delete and every inserted line and
                        // component. The window stays open with Listedets unchanged.
                        dc.Database.RollbackTransaction();  
                        MessageBox.Show(ex.Message);
                    }
                }
            }
        }
        catch (Exception ex) { }
    }

    private void Window_Closed(object sender, EventArgs e)
    {

    }
}
