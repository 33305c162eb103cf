/*
 * Window that lists the fbl rows of the given ffacture's supplier that are still untransferred,
 * shows the detfbl lines of the rows the user selects, and copies their remaining quantities into
 * detffacture lines of that ffacture. Afficher fills gridControl. Each selection change calls
 * AfficherDetails, which fills griddet. Transferer inserts the lines and updates the ffacture
 * inside one transaction, then reloads both grids. The window is its own DataContext and raises
 * PropertyChanged for its bound properties. The lazily created departmentContext is used for
 * reads, and writes go through a separate short-lived context.
 */
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Grid;
using DevExpress.Xpf.Grid.Native;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using Syncfusion.Windows.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour fblfacturewindow.xaml
    /// </summary>
    public partial class fblfacturewindow : Window, INotifyPropertyChanged
    { 
        /// <summary>
        /// Backing field for mycontext; it stays null until the getter first runs.
        /// </summary>
        departmentContext _context;
        /// <summary>
        /// The getter creates one departmentContext on first use and reuses it for every later read
        /// in this window; the setter replaces it and notifies bindings.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return _context ?? (_context = new departmentContext());
            }
            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
        }

        #region Proprerty Chnaged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The window is its own DataContext, so XAML bindings to its properties react to this
        /// event.
        /// </summary>
        private void RaisePropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion Property Chnaged 


        /// <summary>
        /// Set from the constructor; the queries shown filter on Entity.fournisseurid, not on this
        /// value.
        /// </summary>
        public long Myfournisseurid { get; set; }
        public long Mydocid { get; set; }
        public ffacture Entity { get; set; }
        List<object> _Selectedtickets;
        ObservableCollection<detfbl> list_detfbl = new ObservableCollection<detfbl>();
        ObservableCollection<fbl>  _Selected = new ObservableCollection<fbl>();
        ObservableCollection<detfbl> _detailbls = new ObservableCollection<detfbl>();
        ObservableCollection<fbl> _Listebls = new ObservableCollection<fbl>();

        #region Constructeur
        /// <summary>
        /// DataContext is set before Afficher so bindings resolve, and Entity must be assigned
        /// first because the query reads Entity.fournisseurid; a null Entity makes Afficher throw,
        /// and it shows the message.
        /// </summary>
        public fblfacturewindow(long docid,long cltid,ffacture _Entity)
        {
            try
            {
                InitializeComponent();
                this.DataContext = this;
                Mydocid = docid;
                Myfournisseurid = cltid;
                Entity = _Entity;
                Afficher(null);
            }
            catch (Exception )
            {
            }
        }

        
        #endregion Constructeur
        #region transferer
        public void Transferer()
        {
            try
            {
                // Rows currently selected in the upper grid; each one is cast to fbl.
                var detialpieces = gridControl.SelectedItems;
                if (detialpieces == null) return;
                ObservableCollection<fbl> Data_pieces = new ObservableCollection<fbl>();
                foreach (var item in detialpieces) Data_pieces.Add(item as fbl);
                if (Data_pieces == null || Data_pieces.Count == 0) return;
                // Distinct fbl ids, used to fetch the detail lines of every selected row at once.
                var distfbl = Data_pieces.Select(x => x.fblid).Distinct();
                List<long> vlist = new List<long>();
                IQueryable<detfbl> xdetpiece = null;
                // Keeps lines whose qtereste is above zero and at most qte minus qtetrans. For
                // example, with qte 10 and qtetrans 4, a qtereste of 6 passes, while 7 or 0 is
                // skipped.
                xdetpiece = detfbl.GetProduitInfo(mycontext.detfbls.Where(x => distfbl.Any(vv => vv == x.fblid))).Where(x=>(x.qtereste>0 && x.qtereste <= (x.qte-x.qtetrans))); ;
                // Returns before any transaction is opened when no line qualifies.
                if (xdetpiece == null || !xdetpiece.Any()) return;
                // A dedicated context lets the inserts and the raw update share one transaction
                // without touching mycontext.
                using (var dbcontext = new departmentContext())
                {
                    try
                    {
                        dbcontext.Database.BeginTransaction();
                        foreach (var item in xdetpiece)
                        {
                            // Collects fbl ids in the order they are met, without duplicates; only
                            // the first one is used below.
                            if (!vlist.Contains(item.fblid)) vlist.Add(item.fblid);
                            // Net HT is ht times qtereste, reduced by remise percent. For example,
                            // ht 20, qtereste 3 and remise 10 give 60 × 0.9 = 54; remise2 is
                            // copied but not applied.
                            var vnetht = item.ht * item.qtereste  * ((decimal.One - (item.remise / 100)));

                            // taxe1 and taxe2 are applied to the net amount, and tva is applied on
                            // top of that. For example, net 54, no taxe1 or taxe2 and tva 19 give
                            // vtva 10.26 and totalttcnet 64.26; vtaxe3 and vtaxe4 are stored as 0,
                            // and detfblid links back to the source line.
                            dbcontext.detffactures.Add(new detffacture()
                            {
                              
                                ffactureid=Entity.ffactureid,
                                produitid=item.produitid,
                                produit2id=item.produit2id,
                                ordre=item.ordre,
                                taxefamilleid=item.taxefamilleid,
                                qte=item.qtereste,
                                ht=item.ht,
                                ttc=item.ttc,
                                totalht=item.ht*item.qtereste,
                                totalhtnet=vnetht,
                                totalttc=item.ttc*item.qtereste,
                                totalttcnet=vnetht*(1+((item.taxe1+item.taxe2)/100))*(1+((item.tva)/100)),

                                remise= item.remise,
                                remise2 = item.remise2,
                                tva= item.tva,
                                vtva= vnetht*(1+((item.taxe1+item.taxe2)/100))*((item.tva)/100),
                                taxe1=item.taxe1,
                                vtaxe1 = vnetht * ((item.taxe1) / 100),
                                taxe2 = item.taxe2,
                                vtaxe2 = vnetht * ((item.taxe2) / 100),
                                taxe3 = item.taxe3,
                                vtaxe3 = 0,
                                taxe4 = item.taxe4,
                                vtaxe4 = 0,
                                detfblid = item.detfblid,
                                siteid =Entity.siteid,
                                date =Entity.ffacturedate,
                                description =item.description,
                                
                            });
                        }
                        // Writes the new lines before the raw update runs in the same transaction.
                        dbcontext.SaveChanges();

                        // vlist holds at least one id here, because the Any check passed and every
                        // line adds its fblid; the in-memory Entity is kept in step with the row
                        // being updated.
                        Entity.fblid = vlist[0];
                        // ExecuteSqlRaw turns the {0} and {1} placeholders into database
                        // parameters.
                        dbcontext.Database.ExecuteSqlRaw("update ffactures set fblid={0} where ffactureid={1}", vlist[0], Entity.ffactureid);
                        dbcontext.SaveChanges();
                        // The commit comes only after both writes; an exception in either one
                        // rolls back both and shows its message.
                        dbcontext.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        dbcontext.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);
                    }
                }
                // Both grids reload after the transfer whether it succeeded or was rolled back.
                Afficher(null);
                AfficherDetails();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #endregion transferer

        #region Property

        public List<object> Selectedtickets
        {
            get { return _Selectedtickets; }
            set
            {
                _Selectedtickets = value;
                RaisePropertyChanged("Selectedtickets");
            }
        }
        public ObservableCollection<fbl> Selected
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
        /// Assigning the same collection instance does nothing and raises no notification.
        /// </summary>
        public ObservableCollection<detfbl> Detailbls
        {
            get
            {
                return _detailbls;
            }
            set
            {
                if (_detailbls == value)
                {
                    return;
                }
                else
                {
                    _detailbls = value;
                }
                RaisePropertyChanged("Detailbls");
            }
        }

        public DateTime? datedebut { get; set; }
        public DateTime? datefin { get; set; }

        /// <summary>
        /// The argument is not used; this rebuilds _Listebls from scratch each time it is called.
        /// </summary>
        public void Afficher(object obj)
        {
            DateTime? vdatedeb;
            DateTime? vdatefin;
            try
            {
                 Tilebls = "BLS Non Facturés";
                vdatedeb=datedebut==null? null : datedebut.Value;
                vdatefin=datefin==null? null : datefin.Value;
                // Each date bound applies only when it is set and is compared against the date
                // part of fbldate. A positive mydbinit.modestock limits the list to rows with
                // modestock 0. Results are ordered by date, then by fblnumero.
                _Listebls = new ObservableCollection<fbl>(fbl.GetblInfo(mycontext.fbls.AsNoTracking().Where(x=>x.transfere==false && x.fournisseurid== Entity.fournisseurid &&
                (datedebut.HasValue ?x.fbldate.Date >= vdatedeb.Value:true) &&
                (datefin.HasValue ? x.fbldate.Date <= vdatefin.Value : true) &&
                (mydbinit.modestock>0 ?x.modestock==0:true)
                ).OrderBy(x => x.fbldate).ThenBy(x => x.fblnumero), 0).ToList());
                // The backing field was assigned directly, so the notification is raised here, and
                // ItemsSource is also set explicitly.
                RaisePropertyChanged("Listebls");
                gridControl.ItemsSource = Listebls;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        fbl mySelectedbl;
        public fbl Selectedbl
        {
            get { return mySelectedbl; }
            set {
                if (mySelectedbl == value) { return; }
                else
                {
                    mySelectedbl = value;
                }
                RaisePropertyChanged("Selectedbl");
            }
        }

        public ObservableCollection<fbl> Listebls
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
        public void AfficherDetails()
        {
            try
            {
                // Clearing and rebinding first means griddet is empty even when the method returns
                // early because nothing is selected.
                _detailbls.Clear();
                griddet.ItemsSource = Detailbls;
                Tilebl = "";
                RaisePropertyChanged("Tilebl");
                var detialpieces = gridControl.SelectedItems;
                if (detialpieces == null) return;
                Selected = new ObservableCollection<fbl>();
                foreach (var item in detialpieces) Selected.Add(item as fbl);
                if (Selected == null || Selected.Count == 0) return;
                var distfbl = Selected.Select(x => x.fblid).ToList();
                // Loads the detail lines of every selected fbl, ordered by ordre, into a new
                // collection assigned to the field, which is why the notification is raised by
                // hand below.
                _detailbls = new ObservableCollection<detfbl>(detfbl.GetProduitInfo(mycontext.detfbls.Where(x => distfbl.Any(s => s == x.fblid))).ToList().OrderBy(x=>x.ordre));
                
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
        #endregion Property

        #region evenement
        private void view_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Enter moves to the next grid cell instead of committing. The sender must be a
                // TableView, or the cast throws and the empty catch absorbs it.
                if (e.Key == Key.Enter)
                {
                    
                    ((TableView)sender).MoveNextCell();
                    e.Handled = true;
                }
                base.OnPreviewKeyDown(e);

            }
            catch (Exception)
            {
            }
        }
        #endregion evenement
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
        /// Every selection change in the upper grid reloads the detail grid.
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
            catch (Exception ex)
            {

            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // When the size and colour option is off, the couleurlibelle and taillelibelle
                // columns are hidden; the null checks cover a grid that does not define them.
                if (!mydbinit.Istaillecouleur)
                {
                    var c = griddet.Columns["couleurlibelle"];
                    if (c != null)
                    {
                        c.Visible = false;
                    }
                    var t = griddet.Columns["taillelibelle"];
                    if (t != null)
                    {
                        t.Visible = false;
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
