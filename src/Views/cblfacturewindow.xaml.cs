/*
 * Lists the cbl records not yet flagged as transferred, filtered by an optional date range, by
 * client and by stock mode, and shows the detcbl lines of the rows selected in gridControl in
 * griddet. The transfer action copies each selected line's remaining quantity into new detcfacture
 * rows of the cfacture passed to the constructor, all inside one database transaction. The window
 * is its own DataContext, so the properties here feed the XAML bindings through
 * RaisePropertyChanged. Reads go through the lazily created mycontext, while Transferer writes
 * through a separate context and then reloads the list and the details.
 */
using DevExpress.Mvvm;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing.Printing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cblfacturewindow.xaml
    /// </summary>
    public partial class cblfacturewindow : Window ,System.ComponentModel.INotifyPropertyChanged
    {
        private Galvalia.Model.departmentContext _context;
        /// <summary>
        /// Created on first access and then reused by Afficher, AfficherDetails and the line query
        /// in Transferer, so every read in the window shares one context.
        /// </summary>
        protected Galvalia.Model.departmentContext mycontext
        {
            get
            {
                if (_context == null)
                {
                    _context = new Model.departmentContext();
                }
                return _context;
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }
        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Notifies the XAML bindings, which exist because the constructor sets DataContext to this
        /// window; with no subscriber nothing is raised.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
        public long Myclientid { get; set; }
        public long Mydocid { get; set; }
        public Galvalia.Model.cfacture Entity { get; set; }
        private ObservableCollection<Galvalia.Model.detcbl> list_detcbl = new ObservableCollection<Galvalia.Model.detcbl>();
        private ObservableCollection<Galvalia.Model.cbl> _Selected = new ObservableCollection<Galvalia.Model.cbl>();
        private ObservableCollection<Galvalia.Model.detcbl> _detailbls = new ObservableCollection<Galvalia.Model.detcbl>();
        private ObservableCollection<Galvalia.Model.cbl> _Listebls = new ObservableCollection<Galvalia.Model.cbl>();
        /// <summary>
        /// InitializeComponent must run before Afficher, because Afficher reads chkclt and
        /// gridControl; Entity must be set before any transfer, since its ids, site and date go
        /// into every inserted row.
        /// </summary>
        public cblfacturewindow(long docid,long cltid,Galvalia.Model.cfacture _Entity)
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;
                Mydocid = docid;
                Myclientid = cltid;
                Entity = _Entity;
                Afficher(null);
            }
            catch (Exception ex)
            {
                
            }

        }

       
        /// <summary>
        /// Collects the ids of the grid's selected rows, keeps their lines that still have quantity
        /// left, inserts one invoice line per kept line, links the invoice header to the first
        /// source record and, when mydbinit.transfertreglementauto is set, moves payments over;
        /// afterwards the list and the details are reloaded.
        /// </summary>
        public void Transferer() {
            try
            {
              
                var myselectedbls = gridControl.SelectedItems;
                if (myselectedbls == null) return;
                var ListeSelected = new ObservableCollection<Model.cbl>();
                foreach (var item in myselectedbls)
                {
                    ListeSelected.Add(item as Model.cbl);
                }
                if (ListeSelected == null || ListeSelected.Count == 0) return;
                // This is a deferred query over ListeSelected; both the line query and the payment
                // loop below enumerate it again.
                var distcbl = ListeSelected.Select(x => x.cblid).Distinct();

                list_detcbl = new ObservableCollection<Model.detcbl>();
                var mypd = Galvalia.Model.detcbl.GetProduitInfo(mycontext.detcbls.Where(x => distcbl.Contains(x.cblid)));
                // Keeps a line only if qtereste is positive and no greater than qte minus
                // qtetrans; with qte 10 and qtetrans 4, a qtereste of 6 passes while 7 or 0 is
                // dropped. If nothing remains, the method returns before any transaction and
                // without refreshing.
                var mydata = mypd.Where(x => x.qtereste > 0 && x.qtereste <= x.qte - x.qtetrans);
                if (mydata == null || !mydata.Any()) return;
                // A separate context whose transaction covers both the inserts and the raw SQL
                // updates, so the rollback in the catch undoes all of them together.
                using (var ctx = new Galvalia.Model.departmentContext())
                {
                    try
                    {
                        ctx.Database.BeginTransaction();
                        foreach (var vdet in mydata)
                        {
                            // list_detcbl ends up holding the first kept line of each distinct
                            // cblid, in the order of mydata; only its first entry is used
                            // afterwards, to link the invoice header.
                            if (!list_detcbl.Any(x => x.cblid == vdet.cblid))
                            {
                                list_detcbl.Add(vdet);
                            }
                            // Net amount before tax is ht * qtereste * (1 - remise / 100); for ht
                            // 20, qtereste 5 and remise 10 that gives 20 * 5 * 0.9 = 90. remise2
                            // is copied to the new row but plays no part in this figure.
                            var mynttout = vdet.ht * vdet.qtereste * (1 - vdet.remise / 100);
                            // Taxes stack on the net amount: taxe1 and taxe2 are added first and
                            // tva is applied on that total. With net 90, taxe1 2, taxe2 0 and tva
                            // 19: vtaxe1 = 1.8, the taxed base is 91.8, vtva = 17.442 and
                            // totalttcnet = 109.242. taxe3 and taxe4 keep their rates, but their
                            // amounts are set to 0. detcblid links each new row back to its source
                            // line.
                            var mytot = new Model.detcfacture()
                            {
                                cfactureid = Entity.cfactureid,
                                produitid = vdet.produitid,
                                produit2id = vdet.produit2id,
                                ordre = vdet.ordre,
                                taxefamilleid = vdet.taxefamilleid,
                                qte = vdet.qtereste,
                                ht = vdet.ht,
                                ttc = vdet.ttc,
                                totalht = vdet.ht * vdet.qtereste,
                                totalhtnet = mynttout,
                                totalttc = vdet.ttc * vdet.qtereste,
                                totalttcnet = mynttout * (1 + (vdet.taxe1 + vdet.taxe2) / 100) * (1 + vdet.tva / 100),
                                remise = vdet.remise,
                                remise2 = vdet.remise2,
                                tva = vdet.tva,
                                vtva = (mynttout * (1 + (vdet.taxe1 + vdet.taxe2) / 100) * (vdet.tva / 100)),
                                taxe1 = vdet.taxe1,
                                vtaxe1 = (mynttout * (vdet.taxe1 / 100)),
                                taxe2 = vdet.taxe2,
                                vtaxe2 = (mynttout * (vdet.taxe2 / 100)),
                                taxe3 = vdet.taxe3,
                                vtaxe3 = 0,
                                taxe4 = vdet.taxe4,
                                vtaxe4 = 0,
                                detcblid = vdet.detcblid,
                                siteid = Entity.siteid,
                                date = Entity.cfacturedate,
                                description = vdet.description,
                                longueur = vdet.longueur,
                                largeur = vdet.largeur,
                                htachat = vdet.htachat,
                                ttcachat = vdet.ttcachat,
                                uniteventeid = vdet.uniteventeid,
                                lotvente = vdet.lotvente
                            };
                            ctx.detcfactures.Add(mytot);
                            
                        }

                        // Writes the inserted lines inside the open transaction before the header
                        // is updated through raw SQL.
                        ctx.SaveChanges();

                        // The in-memory Entity and the database row both get the cblid of the
                        // first source record, even when several records were selected.
                        Entity.cblid = list_detcbl[0].cblid;
                        ctx.Database.ExecuteSqlInterpolated($"update cfactures set cblid={list_detcbl[0].cblid} where cfactureid={Entity.cfactureid}");
                        ctx.SaveChanges();
                        // Only inside this branch are the selected records flagged transfere=true;
                        // because Afficher lists only records with transfere false, without the
                        // flag the records stay in the list after a transfer.
                        if (mydbinit.transfertreglementauto)
                        {
                            foreach (var item in distcbl)
                            {
                                if (mydbinit.transfertreglementauto)
                                {
                                    // ExecuteSqlInterpolated turns each interpolated value into a
                                    // parameter. This step also sets acompte to 0 and assigns the
                                    // record to Myclientid.
                                    ctx.Database.ExecuteSqlInterpolated($"update cbls set transfere=true,acompte=0,clientid={Myclientid} where cblid={item}");
                                    // Payments of typeid 2 that point at this record are moved to
                                    // typeid 0, attached to the invoice and assigned to the
                                    // client.
                                    ctx.Database.ExecuteSqlInterpolated($"update creglements set typeid=0,documentid={Entity.cfactureid},clientid={Myclientid} where typeid=2 and documentid={item}");
                                    // Covers payments whose header has documentid 0 but whose
                                    // detail rows point at this record; their type and client
                                    // change, and the header's documentid stays 0.
                                    ctx.Database.ExecuteSqlInterpolated($"update creglements set typeid=0,clientid={Myclientid} where typeid=2 and documentid=0 and creglementid in(select creglementid from creglementdets where typeid=2 and documentid={item})");
                                    // Re-points those payment detail rows from the record to the
                                    // invoice, matching what was done to the headers above.
                                    ctx.Database.ExecuteSqlInterpolated($"update creglementdets set typeid=0,documentid={Entity.cfactureid},clientid={Myclientid} where typeid=2 and documentid={item}");
                                }
                            }
                            
                        }

                        // Reached only when every insert and update above succeeded.
                        ctx.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        // After the rollback the error is shown, and the refresh below still runs.
                        ctx.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);
                    }
                }

                // Reloads the list first, then rebuilds the details from whatever gridControl now
                // reports as selected.
                Afficher(null);
                AfficherDetails();

            }
            catch (Exception ex)
            {

                System.Windows.MessageBox.Show(ex.Message);
            }
            
        }
           
        
    
        public List<Object> Selectedtickets
        {
            get { return _Selectedtickets; }
            set
            {
                _Selectedtickets = value;
                RaisePropertyChanged("Selectedtickets");
            }
        }
        private List<Object> _Selectedtickets;
        public ObservableCollection<Model.cbl> Selected
        {
            get
            {
                try
                {
                    return _Selected;
                }
                catch (Exception)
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
       
      
        /// <summary>
        /// Raises the change notification even when the same collection is assigned again.
        /// </summary>
        public ObservableCollection<Model.detcbl> Detailbls
        {
            get
            {
                return _detailbls;

            }
            set
            {
                if (_detailbls != value)
                {
                    _detailbls= value;
                  
                }
                RaisePropertyChanged("Detailbls");

            }
        }
        public Nullable<System.DateTime> datedebut { get; set; }
        public Nullable<System.DateTime> datefin { get; set; }

        /// <summary>
        /// Rebuilds the list from the database each time it is called: records with transfere
        /// false, limited inclusively by the date part of datedebut and datefin when these are set,
        /// limited to Myclientid while chkclt is unchecked, and limited to modestock 0 when
        /// mydbinit.modestock is positive. Results are ordered by date and then by number. The
        /// client name column is shown only when chkclt is checked.
        /// </summary>
        public void Afficher(object obj)
        {

            try
            {
                Tilebls = "BLS Non Facturés";
                // The default value is never compared, because each date condition is tested only
                // when its bound is not null.
                var vdatedeb = datedebut != null ? datedebut : default(DateTime);
                var vdatefin = datefin != null ? datefin : default(DateTime);
                // AsNoTracking keeps these list rows out of mycontext's change tracking; the field
                // is replaced directly, so the notification is raised by hand just after.
                _Listebls = new ObservableCollection<Model.cbl>(Galvalia.Model.cbl.GetblInfo(mycontext.cbls.AsNoTracking().
                      Where(x => x.transfere == false
                        && (datedebut != null ? x.cbldate.Date >= vdatedeb : true)
                        && (datefin != null ? x.cbldate.Date <= vdatefin : true)
                        && (chkclt.IsChecked == false ? x.clientid == Myclientid : true)
                        && (mydbinit.modestock>0?x.modestock==0:true)).
                        OrderBy(x => x.cbldate).ThenBy(x => x.cblnumero)).ToList()
                        );
                RaisePropertyChanged("Listebls");
                // The grid's source is also set directly, besides the binding, so the new list
                // shows immediately.
                gridControl.ItemsSource = Listebls;
                gridControl.Columns["client.nom"].Visible = chkclt.IsChecked.GetValueOrDefault();
            }
            catch (Exception ex)
            {

                System.Windows.MessageBox.Show(ex.Message);
            }

        }
        private Model.cbl mySelectedbl;
        public Model.cbl Selectedbl
        {
            get { return mySelectedbl; }
            set
            {
                if (mySelectedbl == value) return;
                mySelectedbl = value;
                RaisePropertyChanged("Selectedbl");

            }
        }
        public ObservableCollection<Model.cbl> Listebls
        {
            get
            {
                try
                {
                    return _Listebls;
                }
                catch (Exception)
                {

                }
                return null;
            }
            set
            {
                _Listebls = value;
                RaisePropertyChanged("Listebls");
            }
        }
        /// <summary>
        /// Clears the current details first, so griddet stays empty when no row is selected. It
        /// then loads the lines of every selected record into one list sorted by ordre and stores
        /// the selection in Selected.
        /// </summary>
        public void AfficherDetails()
        {
            try
            {
                _detailbls.Clear();
                griddet.ItemsSource = Detailbls;
                Tilebl = "";
                RaisePropertyChanged("Tilebl");
                var myselectedbls = gridControl.SelectedItems;
                if (myselectedbls == null) return;
                Selected = new ObservableCollection<Model.cbl>();
                foreach (var item in myselectedbls)
                {
                    Selected.Add(item as Model.cbl);
                }
                if (Selected == null || Selected.Count == 0) return;
                var distcbl = Selected.Select(x => x.cblid).ToList();
                // ToList loads the rows before sorting, so the OrderBy on ordre runs in memory
                // over the lines of all the selected records merged together.
                _detailbls = new ObservableCollection<Model.detcbl>(Galvalia.Model.detcbl.GetProduitInfo(mycontext.detcbls.Where(x => distcbl.Any(s => s == x.cblid))).ToList().OrderBy(x => x.ordre));
                RaisePropertyChanged("Detailbls");
                griddet.ItemsSource = Detailbls;
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
      
        public string Tilebls { get; set; }
        public string Tilebl { get; set; }
      

        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter moves to the next cell instead of the grid's default Enter behaviour, and
                // the key is marked handled.
                if (e.Key == Key.Return)
                {
                    (sender as TableView).MoveNextCell();
                    e.Handled = true;
                }
                base.OnPreviewKeyDown(e);
            }
            catch (Exception)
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

        private void gridControl_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {
           
        }

        /// <summary>
        /// Every selection change in the list reloads the details grid.
        /// </summary>
        private void gridControl_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            try
            {
                AfficherDetails();
            }
            catch (Exception ex)
            {
                
            }
        }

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

        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Afficher(null);
            }
            catch (Exception)
            {

              
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // When mydbinit.Istaillecouleur is off, the colour and size columns are hidden;
                // each column is checked for null in case the grid does not define it.
                if (!mydbinit.Istaillecouleur)
                {
                    var myc = griddet.Columns["couleurlibelle"];
                    if (myc != null) { myc.Visible = false; }
                    myc = griddet.Columns["taillelibelle"];
                    if (myc != null) { myc.Visible = false; }
                }

            }
            catch (Exception ex)
            {

            }
        }
    }
}
