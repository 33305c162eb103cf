/*
 * Lets the user copy order lines onto the delivery note held in Entity. Afficher loads the
 * client's untransferred orders into gridControl, and each selection change runs AfficherDetails,
 * which loads the lines of every selected order into griddet. The user edits qtereste there,
 * within limits enforced by TableView2_ValidateCell. Transferer then writes one detcbl per line
 * with a valid remaining quantity, links the note to an order and can move that order's payments,
 * all in one database transaction, and finally reloads both grids. The window is its own
 * DataContext and raises PropertyChanged so XAML bindings follow Listebls, Detailbls and the title
 * strings.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.Native;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Editors;
using DevExpress.Xpf.Grid;
using Galvalia.Model;
using Galvalia.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Collections.ObjectModel;

namespace Galvalia.Views
{
    /// <summary>
    /// Logique d'interaction pour cblcommandewindow.xaml
    /// </summary>
    public partial class cblcommandewindow : Window, INotifyPropertyChanged
    {
        private departmentContext @_context;
        /// <summary>
        /// Lazily created context shared by Afficher and AfficherDetails. Transferer does not use
        /// it: it opens its own short-lived context whose local variable has the same name.
        /// </summary>
        protected departmentContext mycontext
        {

            set
            {
                _context = value;
                RaisePropertyChanged("mycontext");
            }
            get
            {
                return _context ?? (_context = new departmentContext());

            }
        }


        private List<object> _Selectedtickets;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises this object's PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">the property that has been changed.</param>
        void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        ObservableCollection<detcc> list_detcc=new ObservableCollection<detcc>();
        ObservableCollection<ccommande> _Selected = new ObservableCollection<ccommande>();
        public long Myclientid { get; set; }
        public long Mydocid { get; set; }
        public cbl Entity { get; set; }
                /// <summary>
                /// Entity must be assigned before Afficher runs, because the order query filters on
                /// Entity.clientid.
                /// </summary>
                public cblcommandewindow(long docid,long cltid, cbl _Entity)
        {
            try
            {
                this.InitializeComponent();
                // Binding the window to itself is what lets the XAML resolve Listebls, Detailbls,
                // Tilebls and the other properties declared here.
                DataContext = this;
                Mydocid = docid;
                Myclientid = cltid;
                Entity = _Entity;
                this.Afficher(null);
            }
            catch(Exception)
            {

            }
        }
        /// <summary>
        /// Requires at least one order selected in gridControl, but the lines it writes come from
        /// Detailbls, which AfficherDetails filled from that selection. Any failure inside the
        /// transaction is rolled back and shown in a message box, and the grids are reloaded either
        /// way.
        /// </summary>
        public void Transferer() {
            try
            {
            var rctl = gridControl.SelectedItems;
            if (rctl == null) return;
                ObservableCollection<ccommande> myselected = new ObservableCollection<ccommande>();
              
                foreach (var r in rctl)
                {
                    myselected.Add(r as ccommande);
                }
                if (myselected==null || myselected.Count==0) return;

                List<long> mylist=new List<long>();

                // Keeps lines whose qtereste is above zero and no more than qte minus qtetrans.
                // For example, with qte 10 and qtetrans 4, a qtereste of 6 is written, while 0 or
                // 7 is skipped. The query is lazy, so it is evaluated again by Any and by the
                // foreach.
                var lstselect=Detailbls.Where(x=>x.qtereste>0 && x.qtereste<=(x.qte-x.qtetrans));
                if (lstselect == null || lstselect.Any() == false) return;
                using (departmentContext mycontext = new departmentContext())
                {
                    try
                    {
                        // The transaction spans the line inserts, the raw SQL link update and the
                        // optional payment moves, so a failure in any step undoes all of them.
                        mycontext.Database.BeginTransaction();

                        foreach(detcc d in lstselect)
                        {
                            // Collects distinct order ids in the order their first qualifying line
                            // appears. Because Detailbls is sorted by ordre, mylist[0] is the
                            // order owning the lowest-ordre line that is transferred.
                            if (!mylist.Contains(d.ccommandeid)) mylist.Add(d.ccommandeid);
                            decimal totalhtnet = d.ht * d.qtereste * (1 - (d.remise / 100));
                            // Net HT applies the line discount, taxe1 and taxe2 are added on top
                            // of net, and TVA is charged on net plus those taxes. For example, ht
                            // 100, qtereste 2 and remise 10 give net 180. With taxe1 2, taxe2 0
                            // and tva 19: vtaxe1 = 3.6, vtva = 183.6 × 0.19 = 34.884, and
                            // totalttcnet = 180 × 1.02 × 1.19 = 218.484. That total equals net
                            // plus vtaxe1 plus vtva.
                            mycontext.detcbls.Add(
                                new detcbl
                                {
                                    cblid = Entity.cblid,
                                    produitid = d.produitid,
                                    produit2id = d.produit2id,
                                    ordre = d.ordre,
                                    taxefamilleid=d.taxefamilleid,
                                    qte = d.qtereste,
                                    ht = d.ht,
                                    ttc = d.ttc,
                                    totalht = d.ht * d.qtereste,
                                    totalhtnet = totalhtnet,
                                    totalttc = d.ttc * d.qtereste,
                                    totalttcnet = totalhtnet * (1 + ((d.taxe1 + d.taxe2) / 100)) * (1 + (d.tva / 100)),
                                    remise = d.remise,
                                    remise2 = d.remise2,
                                    tva = d.tva,
                                    vtva = totalhtnet * (1 + ((d.taxe1 + d.taxe2) / 100)) * (d.tva / 100),
                                    taxe1 = d.taxe1,
                                    vtaxe1 = totalhtnet * (d.taxe1 / 100),
                                    taxe2 = d.taxe2,
                                    vtaxe2 = totalhtnet *(d.taxe2 / 100),
                                    taxe3 = d.taxe3,
                                    vtaxe3 = 0,
                                    taxe4 = d.taxe4,
                                    vtaxe4 = 0,
                                    detccid=d.detccid,
                                    siteid = Entity.siteid,
                                    date=Entity.cbldate,
                                    description=d.description,
                                    htachat=d.htachat,
                                    ttcachat=d.ttcachat,
                                    uniteventeid=d.uniteventeid,
                                    lotvente=d.lotvente
                                    }
                                );
                            
                        }
                        // The new lines are saved before the raw SQL statements, and all of it
                        // stays inside the open transaction.
                        mycontext.SaveChanges();
                        // Entity is not tracked by this fresh context, so its ccommandeid is set
                        // in memory for the caller and written to the cbls row with SQL. EF Core
                        // passes the {0} and {1} values as parameters.
                        Entity.ccommandeid = mylist[0];
                        mycontext.Database.ExecuteSqlRaw("update cbls set ccommandeid={0} where cblid={1}", mylist[0], Entity.cblid);
                        mycontext.SaveChanges();
                        // When the setting is on, payments recorded against each source order
                        // (typeid 3, documentid = order id) are repointed to this delivery note as
                        // typeid 2, and that order's acompte is reset to zero.
                        if (mydbinit.transfertreglementauto)
                        {
                            foreach (long id in mylist)
                            {
                                if (mydbinit.transfertreglementauto)
                                { 
                                 mycontext.Database.ExecuteSqlRaw("update creglements set typeid=2,documentid={0} where typeid=3 and documentid={1}", Entity.cblid, id);
                                    mycontext.Database.ExecuteSqlRaw("update ccommandes set acompte=0 where ccommandeid={0}", id);
                                }
                            }
                            mycontext.SaveChanges();
                        }
                        mycontext.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        mycontext.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);
                    }
                }
                // Reloads the order list and its details after the attempt, whether the
                // transaction committed or rolled back.
                Afficher(null);
                AfficherDetails();

            }
            catch (Exception ex)
            {
            MessageBox.Show(ex.Message);
            }
}
        
            public List<object> Selectedtickets
        {
            get { return _Selectedtickets; }
            set
            {
                _Selectedtickets = value;
                RaisePropertyChanged(nameof(Selectedtickets));
               
            }
        }
        public ObservableCollection<ccommande> Selected
        {
            get
            {
                try
                {
                    return _Selected;
                }
                catch (Exception ex)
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
        ObservableCollection<detcc> _detailbls=new ObservableCollection<detcc>();
        /// <summary>
        /// The setter raises PropertyChanged even when the same collection is assigned again, so
        /// bindings refresh either way.
        /// </summary>
        public ObservableCollection<detcc> Detailbls
        {
            set
            {
                if (_detailbls != value)
                {
                    _detailbls = value;
                }
                RaisePropertyChanged(nameof(Detailbls));
            }
            get
            {
                return _detailbls;
            }
        }
        public DateTime? datedebut { get; set; }
        public DateTime? datefin { get; set; }

        /// <summary>
        /// Lists orders of Entity.clientid that are not transferred, sorted by date and then
        /// number. The optional datedebut and datefin bounds are inclusive and compare only the
        /// date part, so an order timed late on the end day is still included. When
        /// mydbinit.modestock is above zero, only orders with modestock 0 are kept.
        /// </summary>
        public void Afficher(object obj)
        {
            DateTime? vdatedeb;
            DateTime? vdatefin;
            try
            {
                Tilebls = "BLS Non Facturés";
                vdatedeb = datedebut.HasValue ? datedebut.Value : null;
                vdatefin = datefin.HasValue ? datefin.Value : null;

                // GetcommandeInfo receives the filtered, no-tracking query and its result is
                // materialised into a new collection that replaces _Listebls.
                _Listebls = new ObservableCollection<ccommande>(ccommande.GetcommandeInfo(mycontext.ccommandes.AsNoTracking()
                    .Where(x => x.transfere == false && x.clientid== Entity.clientid && (datedebut.HasValue ? x.ccommandedate.Date >= vdatedeb : true) && (datefin.HasValue ? x.ccommandedate.Date <= vdatefin : true) && (mydbinit.modestock>0?x.modestock==0:true)))

                    .OrderBy(x=>x.ccommandedate).ThenBy(x=>x.ccommandenumero).ToList());
                RaisePropertyChanged(nameof(Listebls));

                // ItemsSource is also assigned directly, so the grid shows the new collection even
                // apart from any binding.
                gridControl.ItemsSource = Listebls;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        cbl mySelectedbl;
        public cbl Selectedbl
        {
            get
            {
                return mySelectedbl;
            }
            set
            {
                if (mySelectedbl != value)
                {
                    mySelectedbl = value;
                    RaisePropertyChanged(nameof(Selectedbl));
                }
            }
        }
        ObservableCollection<ccommande> _Listebls = new ObservableCollection<ccommande>();
        public ObservableCollection<ccommande> Listebls
        {
            get
            {
                try
                {
                    return _Listebls;
                }
                catch (Exception ex)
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
        /// The current lines are cleared first, so griddet becomes empty when the selection is
        /// empty and the method returns early.
        /// </summary>
        public void AfficherDetails()
        {
            try
            {
               _detailbls.Clear();

                griddet.ItemsSource = Detailbls;
                Tilebl = "";
                RaisePropertyChanged("Tilebl");
                var rctl = gridControl.SelectedItems;
                if (rctl == null) return;
                // Selected is rebuilt from gridControl's current selection on each call, and that
                // list is what decides which orders' lines are loaded.
                Selected = new ObservableCollection<ccommande>();
                foreach (var r in rctl)
                {
                    Selected.Add(r as ccommande);
                }
                if (Selected == null || Selected.Count == 0) return;
                List<long> distcbl = Selected.Select(x => x.ccommandeid).ToList();


                // Loads the detcc rows of every selected order through GetProduitInfo. ToList runs
                // the query before OrderBy, so the sort by ordre happens in memory. A new
                // collection replaces _detailbls rather than filling the cleared one.
                _detailbls = new ObservableCollection<detcc>(detcc.GetProduitInfo(mycontext.detccs.Where(x=> distcbl.Any((s => s == x.ccommandeid)))).ToList().OrderBy(x => x.ordre));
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
        /// <summary>
        /// The cast requires the sender to be a DevExpress TableView; marking the key handled after
        /// MoveNextCell stops the grid from also acting on Enter.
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

        private void lookUpEditDatabase_PopupOpening(object sender, OpenPopupEventArgs e)
        {

        }

    

       

       

        private void mylistview_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void gridControl_SelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
        {

        }

        /// <summary>
        /// Each change in the order grid's selection reloads the lines shown in griddet.
        /// </summary>
        private void gridControl_SelectionChanged(object sender, GridSelectionChangedEventArgs e)
        {
            try
            {
                AfficherDetails();
            }
            catch(Exception ex)
            {

            }
        }

        private void btransfert_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Transferer();
            }
            catch(Exception ex)
            {

            }
        }

        private void bafficher_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Afficher(null);
            }
            catch(Exception ex)
            {

            }
        }

        /// <summary>
        /// When size and colour tracking is off in mydbinit, the couleurlibelle and taillelibelle
        /// columns are hidden; the null checks allow either column to be absent from griddet.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!mydbinit.Istaillecouleur)
                {
                        var columncouleurlibelle = griddet.Columns["couleurlibelle"];
                        if (columncouleurlibelle != null)
                            columncouleurlibelle.Visible = false;

                        var columntaillelibelle = griddet.Columns["taillelibelle"];
                        if (columntaillelibelle != null)
                            columntaillelibelle.Visible = false;
                }
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Accepts a qtereste only if it parses as a decimal and lies between 0 and qte minus
        /// qtetrans, and only if that remainder is not negative. For example, qte 10 and qtetrans 4
        /// allow 0 through 6, while qte 5 and qtetrans 7 leave -2 and reject every value.
        /// Transferer later skips rows whose qtereste is 0.
        /// </summary>
        private void TableView2_ValidateCell(object sender, GridCellValidationEventArgs e)
        {
            try
            {
                if (e.Column.FieldName != "qtereste")
                    return;
                bool isValid = false;

                try
                {

                    var row = (detcc)e.Row;
                    if (e.Column.FieldName == "qtereste")
                    {
                        if (e.Value != null)
                        {
                            decimal val;
                            isValid = decimal.TryParse(e.Value.ToString(), out val);
                            var cellvalue = row.qte;
                            var dejatransfert= row.qtetrans;
                            var reste= cellvalue- dejatransfert;
                            e.IsValid = isValid && val >= 0 && val <= reste && reste >= 0;
                        }
                        else
                            e.IsValid = false;
                    }

                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
    {
                
    }
}
}
}
