/*
 * Lets the user pick sales tickets that are not yet transferred and copy their lines into an
 * existing invoice. Afficher loads the candidate tickets into gridControl through the shared,
 * lazily created context. Each selection change runs AfficherDetails to show the selected tickets'
 * lines in griddet. The transfer button runs Transferer, which writes through its own context
 * inside one database transaction and then reloads both grids. The invoice and client come from
 * the constructor, the filters from datedebut, datefin and the chkclt box, and settings in
 * mydbinit limit queries to one site and decide whether payments follow the tickets.
 */
using DevExpress.Xpf.Core;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cticketfactureView.xaml
    /// </summary>
    public partial class cticketfactureView : Window, System.ComponentModel.INotifyPropertyChanged
    {

        /// <summary>
        /// Backing field of mycontext; it stays null until mycontext is first read.
        /// </summary>
        private departmentContext _context;

        protected departmentContext mycontext
        {
            get
            {
                // The context is created on first read and reused after that, so Afficher and
                // AfficherDetails query through the same context for the life of the window.
                return _context ??= new departmentContext();
            }
            set
            {
                _context = value;
                this.RaisePropertyChanged("mycontext");
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name; when nothing is subscribed, nothing happens.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {

            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        ObservableCollection<detcticket> list_detcticket = new ObservableCollection<detcticket>();


        public long Myclientid { get; set; }
        public long Mydocid { get; set; }
        public cfacture Entity { get; set; }
        /// <summary>
        /// Binds the window to itself, stores the client id and the invoice to fill, then loads the
        /// ticket list; any exception here is caught and dropped.
        /// </summary>
        public cticketfactureView(long docid,long cltid,cfacture _Entity)
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;
                Mydocid=docid;
                Myclientid = cltid;
                Entity = _Entity;
                // datedebut and datefin are still null at this point, so no date limit applies on
                // the first load.
                Afficher(null);
            }catch(Exception e)
            {

            }
        }
        /// <summary>
        /// Copies every non-returned line of the selected tickets into the invoice Entity and marks
        /// the tickets transferred; nothing is written when no row is selected or the selected
        /// tickets have no matching lines.
        /// </summary>
        public void Transferer()
        {
            try
            {
                System.Collections.IList items = gridControl.SelectedItems;
                if (items == null)
                    return;
                ObservableCollection<cticket> _Selected = new ObservableCollection<cticket>();
                foreach (var row in items)
                {
                    _Selected.Add(row as cticket);
                }
                if (_Selected == null || _Selected.Count == 0)
                    return;
                List<long> tabticket = new List<long>();
                // distcticket is a deferred query over _Selected, so it is enumerated again at
                // each use below; it yields the same ids each time because _Selected is not
                // changed after this.
                var distcticket = _Selected.Select(x => x.cticketid).Distinct();
                // Lines with retour true are left out; when mydbinit.site1id is above zero only
                // lines of that site are read, otherwise lines of every site.
                List<detcticket> _detailbls = mycontext.detctickets.AsNoTracking()
                    .Where(x => x.retour == false
                    && distcticket.Any(s => s == x.cticketid)
                    && (mydbinit.site1id > 0 ? x.siteid == mydbinit.site1id : true)
                    )
                    .ToList();
                if(_detailbls == null || !_detailbls.Any() )
                    return;
                // Writes go through a fresh context rather than mycontext, so the context used for
                // display holds none of these changes.
                using (departmentContext context = new departmentContext())
                {
                    try
                    {
                        // The SaveChanges calls and the raw SQL below all run in this transaction
                        // and commit only after the last step, so a failure anywhere rolls back
                        // the copied lines and the ticket and payment updates together.
                        context.Database.BeginTransaction();

                        foreach (var item in _detailbls)
                        {

                            // tabticket keeps each ticket id once, in the order its first line
                            // appears in _detailbls; for example, lines from tickets 7, 7 and 9
                            // give [7, 9].
                            if (!tabticket.Contains(item.cticketid))
                            {
                                tabticket.Add(item.cticketid);

                            }
                            // Each invoice line copies quantities, prices, discounts, purchase
                            // prices and the four taxes from the ticket line and keeps
                            // detcticketid as a link back to it, but takes its site and date from
                            // the invoice, not from the ticket.
                            context.detcfactures.Add(new detcfacture
                            {
                                cfactureid = Entity.cfactureid,
                                produitid = item.produitid,
                                ordre = item.ordre,
                                taxefamilleid = item.taxefamilleid,
                                qte = item.qte,
                                ht = item.ht,
                                ttc = item.ttc,
                                totalht = item.totalht,
                                totalhtnet = item.totalhtnet,
                                totalttc = item.totalttc,
                                totalttcnet = item.totalttcnet,
                                remise = item.remise,
                                remise2 = item.remise2,
                                tva = item.tva,
                                vtva = item.vtva,
                                taxe1 = item.taxe1,
                                vtaxe1 = item.vtaxe1,
                                taxe2 = item.taxe2,
                                vtaxe2 = item.vtaxe2,
                                taxe3 = item.taxe3,
                                vtaxe3 = item.vtaxe3,
                                taxe4 = item.taxe4,
                                vtaxe4 = item.vtaxe4,
                                detcticketid = item.detcticketid,
                                siteid = Entity.siteid,
                                date = Entity.cfacturedate,
                                description=item.description,
                                 longueur=item.longueur,
                                 largeur=item.largeur,
                                 htachat=item.htachat,
                                 ttcachat=item.ttcachat
                            });
                        }
                        context.SaveChanges();
                        // The invoice records a single ticket, the first one in tabticket (7 in
                        // the example above); tabticket has at least one entry here because
                        // _detailbls was not empty.
                        context.Database.ExecuteSqlRaw("update cfactures set cticketid={0} where cfactureid={1}", tabticket[0], Entity.cfactureid);
                        context.SaveChanges();
                        // This block runs only when automatic payment transfer is on. Otherwise
                        // the tickets are only marked transferred, so they leave the list after
                        // their lines are copied.
                        if (mydbinit.transfertreglementauto)
                        {
                            foreach (var _cticketid in distcticket)
                            {
                                // Besides setting the transferred flag, this zeroes acompte and
                                // gives the ticket the invoice's client.
                                context.Database.ExecuteSqlRaw("update ctickets set transfere=true,acompte=0,clientid={0} where cticketid={1}", Myclientid, _cticketid);
                                context.SaveChanges();
                                // These are the payment details of type 1 whose documentid is this
                                // ticket; ToList reads them all before the updates below change
                                // typeid and documentid.
                                foreach (creglementdet _creglementdet in context.creglementdets.Where(x => x.typeid == 1
                           && x.documentid == _cticketid).ToList())
                                {
                                    // The parent payment and its detail both move from type 1 to
                                    // type 0 and to the invoice's client, and the detail's
                                    // documentid becomes the invoice id; the typeid=1 condition
                                    // leaves a row alone if it has already moved.
                                    context.Database.ExecuteSqlRaw("update creglements set typeid=0,clientid={0} where typeid=1 and creglementid={1}", Myclientid, _creglementdet.creglementid);
                                    context.Database.ExecuteSqlRaw("update creglementdets set typeid=0,documentid={0},clientid={1} where typeid=1 and creglementdetid={2}", Entity.cfactureid, Myclientid, _creglementdet.creglementdetid);
                                }
                            }
                            
                        }
                        else
                        {
                            foreach (var _cticketid in distcticket)
                            {
                                // Only the transfere flag changes here; the ticket's client,
                                // acompte and payments stay as they were.
                                context.Database.ExecuteSqlRaw("update ctickets set transfere=true where cticketid={0}", _cticketid);
                            }
                        }
                        context.SaveChanges();
                        context.Database.CommitTransaction();
                    }
                    catch (Exception e)
                    {
                        // Undoes everything since BeginTransaction and shows the error; the method
                        // still refreshes both grids afterwards.
                        context.Database.RollbackTransaction();
                        MessageBox.Show(e.Message);
                    }
                }
                // Tickets transferred above now have transfere true, so Afficher drops them from
                // the list; AfficherDetails then rebuilds the lines for whatever rows the grid
                // still has selected.
                Afficher(null);
                AfficherDetails();
            }catch(Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        #region Selectedtickets
        private List<object> _Selectedtickets;

        /// <summary>
        /// Gets and sets the Selectedtickets property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public List<object> Selectedtickets
        {
            get
            {
                return _Selectedtickets;
            }
            set
            {
                _Selectedtickets = value;
                  RaisePropertyChanged("Selectedtickets");
            }
        }
        #region Selected
        private ObservableCollection<cticket> _Selected = new ObservableCollection<cticket>();

        /// <summary>
        /// Gets and sets the Selected property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<cticket> Selected
        {
            get
            {
                try
                {
                    return _Selected;
                }
                catch (Exception e)
                {
                }
                return null;
            }
            set
            {
                _Selected = value;
                RaisePropertyChanged("Selected");
            }
        }
        #endregion
        #region Detailbls
        private ObservableCollection<detcticket> _detailbls = new ObservableCollection<detcticket>();

        /// <summary>
        /// Gets and sets the Detailbls property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<detcticket> Detailbls
        {
            get
            {
                return _detailbls;
            }
            set
            {
                // The event is raised even when the same collection is assigned, so bound views
                // refresh either way.
                if (_detailbls != value)
                {
                    _detailbls = value;
                }
                RaisePropertyChanged("Detailbls");
            }
        }
        #endregion
        #region datedebut
        /// <summary>
        /// Gets and sets the datedebut property.
        /// </summary>
        public Nullable<DateTime> datedebut
        {
            get;
            set;
        }
        #endregion
        #region datefin
        /// <summary>
        /// Gets and sets the datefin property.
        /// </summary>
        public Nullable<DateTime> datefin
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Reloads Listebls with tickets still open for transfer: not transferred, with positive
        /// totalqte and totalttc and with totalqtettans at zero or below, sorted by date and then
        /// ticket number. The obj parameter is not read.
        /// </summary>
        public void Afficher(object obj)
        {

            try
            {
                // The filter dates are copied into locals, and the query captures those locals.
                Nullable<DateTime> vdatedeb = datedebut, vdatefin = datefin;
                _Listebls = new ObservableCollection<cticket>(cticket.GetblInfo(mycontext.ctickets.AsNoTracking()
                      .Where(
                        x => x.transfere == false
                            && ((mydbinit.site1id > 0 ? x.siteid == mydbinit.site1id : true)
                            && x.totalqtettans <= 0
                            && x.totalttc > 0
                            && x.totalqte > 0
                            && (datedebut.HasValue ? x.cticketdate.Date >= vdatedeb : true)
                            && (datefin.HasValue ? x.cticketdate.Date <= vdatefin : true)
                      && (chkclt.IsChecked == false || x.clientid == Myclientid)))
                      .OrderBy(x => x.cticketdate).ThenBy(x => x.cticketnumero)
                      ).ToList());
                this.RaisePropertyChanged("Listebls");
                gridControl.ItemsSource = Listebls;
                // The client name column shows only when the box is checked; GetValueOrDefault
                // treats null as unchecked here.
                gridControl.Columns["client.nom"].Visible = chkclt.IsChecked.GetValueOrDefault();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        #region Selectedbl
        private cticket mySelectedbl;

        /// <summary>
        /// Gets and sets the Selectedbl property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public cticket Selectedbl
        {
            get
            {
                return mySelectedbl;
            }
            set
            {
                // Assigning the same ticket again raises no event.
                if (mySelectedbl == value) return;
                mySelectedbl = value;
                this.RaisePropertyChanged("Selectedbl");
            }
        }
        #endregion

        #region Listebls
        private ObservableCollection<cticket> _Listebls = new ObservableCollection<cticket>();

        /// <summary>
        /// Gets and sets the Listebls property.
        /// Changes to that property's value raise the PropertyChanged event. 
        /// </summary>
        public ObservableCollection<cticket> Listebls
        {
            get
            {
                try
                {
                    return _Listebls;
                }
                catch (Exception e)
                {

                }
                return null;
            }
            set
            {
                _Listebls = value;
                this.RaisePropertyChanged("Listebls");
            }
        }
        #endregion


        /// <summary>
        /// Empties the lines grid, then loads the non-returned lines of the selected tickets for
        /// the configured site and orders them by ordre; with no selection the grid stays empty.
        /// </summary>
        public void AfficherDetails()
        {
            try
            {
                // The collection is cleared before the early returns, so an empty selection leaves
                // no stale lines; with a selection it is replaced below, not refilled.
                _detailbls.Clear();
                griddet.ItemsSource = Detailbls;
                Tilebl = "";
                this.RaisePropertyChanged("Tilebl");
                System.Collections.IList items = gridControl.SelectedItems;
                if (items == null)
                    return;
                Selected = new ObservableCollection<cticket>();
                foreach (var row in items)
                {
                    Selected.Add(row as cticket);
                }
                if (Selected == null || Selected.Count == 0)
                    return;
                // Unlike Transferer, this query runs on mycontext without AsNoTracking, and the
                // sort by ordre happens in memory after GetProduitInfo.
                var distcticket = Selected.Select(x => x.cticketid).ToList();
                _detailbls = new ObservableCollection<detcticket>(detcticket.GetProduitInfo(mycontext.detctickets
                    .Where(x=>x.retour==false 
                    && distcticket.Any(s => s == x.cticketid)
                    && (mydbinit.site1id > 0 ? x.siteid == mydbinit.site1id : true)
                    )
                    ).ToList().OrderBy(x => x.ordre));
                this.RaisePropertyChanged("Detailbls");
                if (griddet != null)
                {
                    griddet.ItemsSource = Detailbls;
                }

            }
            catch (Exception e)
            {
                DXMessageBox.Show(e.Message);
            }
        }
        #region Tilebls
        /// <summary>
        /// Gets and sets the Tilebls property.
        /// </summary>
        public string Tilebls
        {
            get;
            set;
        }
        #endregion

        #region Tilebl
        /// <summary>
        /// Gets and sets the Tilebl property.
        /// </summary>
        public string Tilebl
        {
            get;
            set;
        }
        #endregion


        /// <summary>
        /// Enter moves to the next cell of the table view and is marked handled; the same event
        /// args are then also passed to the window's OnPreviewKeyDown.
        /// </summary>
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Enter)
                {
                    ((DevExpress.Xpf.Grid.TableView)sender).MoveNextCell();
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

        private void lookUpEditDatabase_PopupOpening(object sender, DevExpress.Xpf.Editors.OpenPopupEventArgs e)
        {
        }

        private void mylistview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }



        #endregion

        private void gridControl_SelectedItemChanged(object sender, DevExpress.Xpf.Grid.SelectedItemChangedEventArgs e)
        {

        }

        /// <summary>
        /// Every change of grid selection reloads the detail lines; errors reaching this handler
        /// are dropped, although AfficherDetails shows its own.
        /// </summary>
        private void gridControl_SelectionChanged(object sender, DevExpress.Xpf.Grid.GridSelectionChangedEventArgs e)
        {
            try
            {
                AfficherDetails();

            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Errors that escape Transferer are dropped here; Transferer shows its own.
        /// </summary>
        private void btransfert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Transferer();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Reloads the list with the current date range and client box.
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

        /// <summary>
        /// When mydbinit.Istaillecouleur is false, the colour and size columns of the lines grid
        /// are hidden; a column not found by that name is skipped.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
              
                if (!mydbinit.Istaillecouleur)
                {
                    var item = griddet.Columns["couleurlibelle"];
                    if (item != null)
                    {
                        item.Visible = false;
                    }
                    var item2 = griddet.Columns["taillelibelle"];
                    if (item2 != null)
                    {
                        item2.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
