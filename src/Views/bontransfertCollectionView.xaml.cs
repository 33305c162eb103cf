/*
 * Code-behind for a grid of transfer slips. It moves selected slips between numeric states, prints
 * them and opens related windows. The constructor reads mydbinit settings and user rights to hide
 * or enable the send and confirm buttons. Each state handler takes rows from the grid (several
 * selected rows, else the current row) and narrows them by user right and site. After a
 * confirmation prompt it rewrites the state of each slip and of its detail rows in one transaction
 * on a fresh departmentContext. It then calls Refresh on the bontransfertCollectionViewModel held
 * in DataContext. Barcode printing goes through directprint, which opens one print window per
 * slip.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using MahApps.Metro.Controls;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Windows.Tools.Controls;

namespace Galvalia.Views
{
/// <summary>
/// Logique d'interaction pour bontransfertCollectionView.xaml
/// </summary>
public partial class bontransfertCollectionView : UserControl
{
    public string Id { get; set; }
    public string Title { get; set; }

    /// <summary>
    /// Read-only and fixed at DockState.Document; with no setter the value is the same for every
    /// instance.
    /// </summary>
    public DockState State { get => DockState.Document ; }

    public bontransfertCollectionView()
    {
        try
        {
            InitializeComponent();



            // A modebontransfert of 0 collapses the send and confirm buttons, so their handlers
            // cannot be reached from them; any other value keeps the XAML visibility and only
            // adjusts IsEnabled.
            if (mydbinit.modebontransfert == 0)
            {

                bsend.Visibility = Visibility.Collapsed;
                bconfitmer.Visibility = Visibility.Collapsed;
                
            }
            else
            {
                // Right id 1 or a positive modeupdatetransfert enables both buttons; otherwise
                // only confirmation is disabled. Example: userdroitid 2 with modeupdatetransfert 0
                // gives bsend enabled and bconfitmer disabled.
                if (mydbinit.CurrentUser.userdroitid == 1 || mydbinit.CurrentUserdroit.modeupdatetransfert>0 )
                {
                    bsend.IsEnabled = true;
                    bconfitmer.IsEnabled = true;

                }
                else
                {
                    bsend.IsEnabled = true;
                    bconfitmer.IsEnabled = false;
                    
                }
              
            }
        


        }
        catch (System.Exception )
        {
            
        }

    }  private void TableView_CustomCellAppearance(object sender, CustomCellAppearanceEventArgs e)
    {
        // Takes the conditional-formatting value as the cell's result and marks the event handled,
        // so the grid uses that value for the cell appearance.
        e.Result = e.ConditionalValue;
        e.Handled = true;
    }

    private void SplitButton_Click(object sender, RoutedEventArgs e)
    {

    }

    private void btprint_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            // The three print buttons differ only in the string passed to Print ("0", "1" or "2");
            // if DataContext is not a bontransfertCollectionViewModel, nothing is printed.
            var ev = DataContext as bontransfertCollectionViewModel;
            if (ev == null)
            {
                return;
            }
            ev.Print("0");
        }
        catch (System.Exception )
        {
        }
    }

   



    private void btprint2_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var ev = DataContext as bontransfertCollectionViewModel;
            if (ev == null)
            {
                return;
            }
            ev.Print("1");
        }
        catch (System.Exception )
        {
        }
    }

      private void btprint3_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            var ev = DataContext as bontransfertCollectionViewModel;
            if (ev == null)
            {
                return;
            }
            ev.Print("2");
        }
        catch (System.Exception )
        {
        }
    }

    private void BarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
    {
        try
        {
            // Only items whose Tag renders as "1" do anything; a null tag or any other value
            // returns without action.
            var tg = e.Item.Tag;
            if(tg==null)
            {
                return ;
            }
            if (tg.ToString()=="1")
            {
                
                List<long> mylivids = new List<long>();
                // Unlike the state handlers, one selected row is enough here: Count > 0 takes the
                // selection, and the current row is used only when nothing is selected.
                if(gridControl.SelectedItems!=null && gridControl.SelectedItems.Count>0)
                {
                    // Each selected object is cast to vcollbontransfertsview, and its slip id goes
                    // into the list handed to the print window.
                    mylivids = (gridControl.SelectedItems as ObservableCollection<object>).Select(x => x as vcollbontransfertsview).Select(x => x.bontransfertid).ToList();
                }
                else if(gridControl.CurrentItem!=null )
                {
                    mylivids.Add((gridControl.CurrentItem as vcollbontransfertsview).bontransfertid );
                }
                
                if(mylivids !=null && mylivids.Count >0 )
                {
                    // The print window gets the slip ids and this control; its Closed event is
                    // hooked so the grid is redrawn once the modal window is dismissed.
                    var livraifsonprint = new Views.Stock.livraisonprintbtView(mylivids, this);
                            livraifsonprint.Closed += Livraisonprint_Closed;
                            
                            try
                {
                   // The first open MetroWindow, if there is one, becomes the owner; an exception
                   // while setting the owner is caught here, so the dialog still opens.
                   var tt= Application.Current.Windows.OfType<MetroWindow>().FirstOrDefault();

                   if(tt!= null ) {livraifsonprint.Owner = tt;}

                }catch(Exception ex) { }
                    livraifsonprint.ShowDialog();
                }
                
            }
        }

        catch (System.Exception)
        {
                
        }
    }

      private void Livraisonprint_Closed(object sender, EventArgs e)
      {
                        
                        try
                        {
                            // Redraws the grid data after the print window closes.
                            gridControl.RefreshData();

                        }catch(Exception ex)
                        {

                        }
                    
      }

      




    /// <summary>
    /// Opens one PrintbarcodedirectView per slip, then refreshes the view model. An exception on
    /// any slip abandons the remaining slips, but the refresh still runs. The result is true on
    /// each path through the method, so callers get no failure signal from it.
    /// </summary>
    private async Task<bool> directprint(List<vcollbontransfertsview> listebts , masterreport mymasterredport, string Myimprimante)
    {
        try
                {
                    foreach (var pp in listebts)
                    {
                        // Both sites are read through the shared mydbinit.mycontext: mysitef by
                        // siterecepteurid and mysitee by siteid; either is null when no site row
                        // matches.
                        var mysitef = mydbinit.mycontext.sites.Where(x => x.siteid == pp.siterecepteurid).FirstOrDefault();

                        var mysitee = mydbinit.mycontext.sites.Where(x => x.siteid == pp.siteid).FirstOrDefault();
                        // Detail rows are read without tracking and filtered to this slip before
                        // GetInfocbontransfert turns them into the barcode list given to the print
                        // window.
                        var mybarcode = Galvalia.ViewModels.Detailvente.GetInfocbontransfert(mydbinit.mycontext.detbontransfertsviews.AsNoTracking()
                            .Where(x => x.bontransfertid == pp.bontransfertid), 0).ToList();




                        PrintbarcodedirectView barcordirectvw = new PrintbarcodedirectView(mymasterredport
                            , Myimprimante, mybarcode, pp.bontransfertnumero
                           , mysitee, mysitef, pp.bontransfertid, 0);
                        // Show is non-modal, so the loop does not wait for printing to finish; the
                        // one-second Sleep holds the calling thread between windows, so five slips
                        // take about five seconds.
                        barcordirectvw.Show();
                        System.Threading.Thread.Sleep(1000);
                    }

                }
                catch (System.Exception g)
                {



                }


            try
            {
                var ev = DataContext as bontransfertCollectionViewModel;
                if (ev == null)
                {
                    return true;
                }

                // The list is refreshed even when printing a slip threw.
                ev.Refresh();
            }
            catch (System.Exception)
            {
                
            }
        return true;
    }



    private async void btprint5_Click(object sender, RoutedEventArgs e)
    {
        try
        {

                // The printer name and the report model name both come from mydbinit settings; the
                // model name must match a masterreports row by libelle.
                string Myimprimante = mydbinit.mybarcodeprinter;
                
                masterreport mymasterredport =null;

                // With more than one selected row, every selected slip is printed; with zero or
                // one, control falls through to the current-row branch. The model is checked
                // before the printer, so a missing model is reported first.
                if(gridControl.SelectedItems !=null && gridControl.SelectedItems.Count>1 )
                {

                     if (!string.IsNullOrEmpty(mydbinit.mybarcodemodele1))
                    {

                        mymasterredport = mydbinit.mycontext.masterreports.AsNoTracking().Where(x => x.libelle == mydbinit.mybarcodemodele1).FirstOrDefault();

                        if(mymasterredport==null)
                        {
                                                        


                        DXMessageBox.Show("Model Barcode non valide");
                        return;
                        }

                        if(string.IsNullOrEmpty(Myimprimante))
                        {
                                                        


                        DXMessageBox.Show("Imprimante Barcode non valide");
                        return;
                        }



                    }


                    else
                    {


                        DXMessageBox.Show("Model Barcode non valide");
                        return;
                    }


                    // The whole selection goes through one directprint call, and the handler then
                    // returns so the current-row branch does not print again.
                    var listebl = (gridControl.SelectedItems as ObservableCollection<object>).Select(x => x as vcollbontransfertsview).ToList();
                     try
                {
                    var rr = await directprint(listebl,mymasterredport, Myimprimante);
                }
                catch
                {

                }
                    return;
                }


                
                

                // Single-slip path: the current row, if it is a vcollbontransfertsview, goes
                // through the same model and printer checks before a one-item directprint; with no
                // current row nothing happens.
                var bl = gridControl.CurrentItem as vcollbontransfertsview;

                if(bl!=null )
                {


                    

                        try
                {

                    if (!string.IsNullOrEmpty(mydbinit.mybarcodemodele1))
                    {

                        mymasterredport = mydbinit.mycontext.masterreports.AsNoTracking().Where(x => x.libelle == mydbinit.mybarcodemodele1).FirstOrDefault();

                        if(mymasterredport==null)
                        {
                                                        


                        DXMessageBox.Show("Model Barcode non valide");
                        return;
                        }

                        if(string.IsNullOrEmpty(Myimprimante))
                        {
                                                        


                        DXMessageBox.Show("Imprimante Barcode non valide");
                        return;
                        }



                    }


                    else
                    {


                        DXMessageBox.Show("Model Barcode non valide");
                        return;
                    }



                    

                    var rr = await directprint(new List<vcollbontransfertsview>() { bl }, mymasterredport , Myimprimante);

                }
                catch
                {

                }

                }

        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Moves slips from state 1 to state 2. Rows in other states are dropped silently by the
    /// database query. Example: selecting slip 10 (state 1) and slip 11 (state 2) updates only 10,
    /// though both pass the confirmation prompt.
    /// </summary>
    private void bsend_Click(object sender, RoutedEventArgs e)
    {
        
        try
        {
            List<vcollbontransfertsview> lis = new List<vcollbontransfertsview>();
            



            // A selection of two or more rows is used as is; with one selected row the handler
            // reads CurrentItem instead.
            if (gridControl.SelectedItems != null && gridControl.SelectedItems.Count > 1 )
            {

                var listebl = (gridControl.SelectedItems as ObservableCollection<object>).Select(x => x as vcollbontransfertsview).ToList();

                lis.AddRange(listebl);
                
            }
            else
            {
                var bl = gridControl.CurrentItem as vcollbontransfertsview;

                if (bl != null)
                {
                    lis.Add(bl);
                }
            }

            // Users whose right id is above 1 can only send slips whose siteid is the current
            // site; if every selected row belongs to another site, the empty-selection message is
            // shown.
            if(mydbinit.CurrentUserdroit.userdroitid >1)
            {
                lis = lis.Where(x => x.siteid == mydbinit.mysite.siteid ).ToList();
            }
            if(lis == null || !lis.Any())
            {
                DXMessageBox.Show("Veuillez selectionner des lignes");
                return; 
            }

              
            if(DXMessageBox.Show("Confirmation", "Voulez vous Envoyer les lignes selectinnées ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            // A separate departmentContext is created rather than the shared mydbinit.mycontext,
            // and it is disposed when the block ends.
            using (departmentContext database = new departmentContext())

            {
                        try
                        {

                            
                            var distidd = lis.Select(x => x.bontransfertid).ToList();
                            // States are re-read from the database, so the stored state, not the
                            // grid row, decides which slips change.
                            List<bontransfert> listebts = database.bontransferts.Where(x => x.etatbontransfertid == 1 && distidd.Any(vv => vv == x.bontransfertid)).ToList();
                            
                            database.Database.BeginTransaction();
                            foreach (var pp in listebts)
                            {

                                // The slip and its detail rows get the same state inside one
                                // transaction; ExecuteSqlRaw sends the {0} placeholder as a
                                // parameter, not as text pasted into the SQL.
                                var tt = "update bontransferts set etatbontransfertid=2 where bontransfertid ={0}";
                                var sqlstring = "update detbontransferts set etatbontransfertid=2 where bontransfertid ={0}";
                                database.Database.ExecuteSqlRaw(tt, pp.bontransfertid);
                                database.Database.ExecuteSqlRaw(sqlstring, pp.bontransfertid);


                            }
                            database.SaveChanges();
                            // Commit comes only after every slip is updated; an exception rolls
                            // back every slip of this run, so the batch is all or nothing.
                            database.Database.CommitTransaction();
                        }
                        catch (System.Exception)
                        {
                            database.Database.RollbackTransaction();

                        }
            }

            // The refresh runs even after a rollback, so the grid shows the states that are
            // actually stored.
            var ev = DataContext as bontransfertCollectionViewModel;
            if (ev != null)
            {
                ev.Refresh();
            }
        }
        catch (System.Exception )
        {
        }
    }

    /// <summary>
    /// Moves slips from state 3 back to state 2. Only users whose CurrentUser.userdroitid is 1 or
    /// less may do this, and no site filter applies.
    /// </summary>
    private void bcancelvalidation_Click(object sender, RoutedEventArgs e)
    {
        try
        {

            if (mydbinit.CurrentUser.userdroitid > 1)
            {
                DXMessageBox.Show("opération non autorisé");
                return;
            }
            List<vcollbontransfertsview> lis = new List<vcollbontransfertsview>();
            



            if (gridControl.SelectedItems != null && gridControl.SelectedItems.Count > 1 )
            {

                var listebl = (gridControl.SelectedItems as ObservableCollection<object>).Select(x => x as vcollbontransfertsview).ToList();

                lis.AddRange(listebl);
                
            }
            else
            {
                var bl = gridControl.CurrentItem as vcollbontransfertsview;

                if (bl != null)
                {
                    lis.Add(bl);
                }
            }

            if(lis == null || !lis.Any())
            {
                DXMessageBox.Show("Veuillez selectionner des lignes");
                return; 
            }

              
            if(DXMessageBox.Show("Confirmation", "Voulez vous annuler reception des lignes selectinnées ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            using (departmentContext database = new departmentContext())

            {
                        try
                        {

                            
                            var distidd = lis.Select(x => x.bontransfertid).ToList();
                            // Only slips stored in state 3 are reverted; the rest of the selection
                            // is left unchanged.
                            List<bontransfert> listebts = database.bontransferts.Where(x => x.etatbontransfertid == 3 && distidd.Any(vv => vv == x.bontransfertid)).ToList();
                            
                            database.Database.BeginTransaction();
                            foreach (var pp in listebts)
                            {

                                var tt = "update bontransferts set etatbontransfertid=2 where bontransfertid ={0}";
                                var sqlstring = "update detbontransferts set etatbontransfertid=2 where bontransfertid ={0}";
                                database.Database.ExecuteSqlRaw(tt, pp.bontransfertid);
                                database.Database.ExecuteSqlRaw(sqlstring, pp.bontransfertid);


                            }
                            database.SaveChanges();
                            database.Database.CommitTransaction();
                        }
                        catch (System.Exception)
                        {
                            database.Database.RollbackTransaction();

                        }
            }

            var ev = DataContext as bontransfertCollectionViewModel;
            if (ev != null)
            {
                ev.Refresh();
            }
        }
        catch (System.Exception )
        {
        }
    }

    /// <summary>
    /// Moves slips in any state below 3, and their details, to state 3. CurrentUser right ids above
    /// 2 are refused outright.
    /// </summary>
    private void bconfitmer_Click(object sender, RoutedEventArgs e)
        
    {
        
        try
        {
            if (mydbinit.CurrentUser.userdroitid > 2)
            {
                DXMessageBox.Show("opération non autorisé");
                return;
            }
            List<vcollbontransfertsview> lis = new List<vcollbontransfertsview>();
            if (gridControl.SelectedItems != null && gridControl.SelectedItems.Count > 1 )
            {

                var listebl = (gridControl.SelectedItems as ObservableCollection<object>).Select(x => x as vcollbontransfertsview).ToList();

                lis.AddRange(listebl);
                
            }
            else
            {
                var bl = gridControl.CurrentItem as vcollbontransfertsview;

                if (bl != null)
                {
                    lis.Add(bl);
                }
            }
            // For right ids above 1, only rows whose siterecepteurid is the current site and whose
            // grid state is 2 remain. Right id 1 keeps every row, so it can take a state-1 slip
            // straight to 3, because the database filter only requires a state below 3.
            if (mydbinit.CurrentUserdroit.userdroitid > 1)
            {
                lis = lis.Where(x => x.siterecepteurid == mydbinit.mysite.siteid && x.etatbontransfertid==2).ToList();
            }
            if(lis == null || !lis.Any())
            {
                DXMessageBox.Show("Veuillez selectionner des lignes");
                return; 
            }

              
            if(DXMessageBox.Show("Confirmation", "Voulez vous Confirmer les lignes selectinnées ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            using (departmentContext database = new departmentContext())

            {
                        try
                        {

                            
                            var distidd = lis.Select(x => x.bontransfertid).ToList();
                            List<bontransfert> listebts = database.bontransferts.Where(x => x.etatbontransfertid <3 && distidd.Any(vv => vv == x.bontransfertid)).ToList();
                            
                            database.Database.BeginTransaction();
                            foreach (var pp in listebts)
                            {

                                var tt = "update bontransferts set etatbontransfertid=3 where bontransfertid ={0}";
                                var sqlstring = "update detbontransferts set etatbontransfertid=3 where bontransfertid ={0}";
                                database.Database.ExecuteSqlRaw(tt, pp.bontransfertid);
                                database.Database.ExecuteSqlRaw(sqlstring, pp.bontransfertid);


                            }
                            database.SaveChanges();
                            database.Database.CommitTransaction();
                        }
                        catch (System.Exception)
                        {
                            database.Database.RollbackTransaction();

                        }
            }

            var ev = DataContext as bontransfertCollectionViewModel;
            if (ev != null)
            {
                ev.Refresh();
            }
        }
        catch (System.Exception )
        {
        }
    }
    /// <summary>
    /// Reverses sending: slips and their details go from state 2 back to 1, with the same site rule
    /// as bsend_Click.
    /// </summary>
    private void bcancelsend_Click(object sender, RoutedEventArgs e)
    {
        
        try
        {
            List<vcollbontransfertsview> lis = new List<vcollbontransfertsview>();
            if (gridControl.SelectedItems != null && gridControl.SelectedItems.Count > 1 )
            {

                var listebl = (gridControl.SelectedItems as ObservableCollection<object>).Select(x => x as vcollbontransfertsview).ToList();

                lis.AddRange(listebl);
                
            }
            else
            {
                var bl = gridControl.CurrentItem as vcollbontransfertsview;

                if (bl != null)
                {
                    lis.Add(bl);
                }
            }
            if(mydbinit.CurrentUserdroit.userdroitid >1)
            {
                // Users with a right id above 1 can cancel sending only for slips that originate
                // from their current site, as in bsend_Click.
                lis = lis.Where(x => x.siteid == mydbinit.mysite.siteid ).ToList();
            }
            if(lis == null || !lis.Any())
            {
                DXMessageBox.Show("Veuillez selectionner des lignes");
                return; 
            }

              
            if(DXMessageBox.Show("Confirmation", "Voulez vous annuler Envoi des lignes selectinnées ?", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            using (departmentContext database = new departmentContext())

            {
                        try
                        {

                            
                            var distidd = lis.Select(x => x.bontransfertid).ToList();
                            // Slips no longer stored in state 2, for example ones already moved to
                            // 3, are not reverted.
                            List<bontransfert> listebts = database.bontransferts.Where(x => x.etatbontransfertid==2 && distidd.Any(vv => vv == x.bontransfertid)).ToList();
                            
                            database.Database.BeginTransaction();
                            foreach (var pp in listebts)
                            {

                                var tt = "update bontransferts set etatbontransfertid=1 where bontransfertid ={0}";
                                var sqlstring = "update detbontransferts set etatbontransfertid=1 where bontransfertid ={0}";
                                
                                database.Database.ExecuteSqlRaw(tt, pp.bontransfertid);
                                database.Database.ExecuteSqlRaw(sqlstring, pp.bontransfertid);


                            }
                            database.SaveChanges();
                            database.Database.CommitTransaction();
                        }
                        catch (System.Exception)
                        {
                            database.Database.RollbackTransaction();

                        }
            }

            var ev = DataContext as bontransfertCollectionViewModel;
            if (ev != null)
            {
                ev.Refresh();
            }
        }
        catch (System.Exception )
        {
        }
    }

    /// <summary>
    /// Opens codesecretView through mydbinit.Showwindow; nothing from the grid is read.
    /// </summary>
    private void btprint6_Click(object sender, RoutedEventArgs e)
    {
        
        try
        {



            mydbinit.Showwindow(new  codesecretView());

            
            
        }
        catch (System.Exception )
        {
        }
    }
  }  
}
