/*
 * Lets the user pick ccommande orders for the client of the cbl being edited and copy their
 * remaining quantities into detcbl lines of that cbl. Afficher loads that client's untransferred
 * orders into Listebls, optionally limited to a date range, with a count and total title.
 * AfficherDetails loads the lines of the orders in Selected into Detailbls. Transfererbl copies
 * eligible lines of the selected orders from that loaded collection, while Transferer reloads and
 * copies eligible lines of every listed order. Both write through a separate context inside one
 * transaction, link the cbl to the first copied order, can move deposits, and then refresh the
 * parent cblViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DevExpress.Mvvm;
using Galvalia.departmentContextDataModel;
using System.Linq;
using System.Linq.Expressions;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.ModuleInjection;
using Galvalia.Common;
using Galvalia.Model;
using Microsoft.EntityFrameworkCore;
using Syncfusion.UI.Xaml.Grid;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;


namespace Galvalia.ViewModels {
    /// <summary>
    /// The base class edits one cbl record keyed by cblid, taken from the cbls set of the unit of
    /// work; Entity is that record, and Entity.clientid, siteid and cbldate feed the queries and
    /// copied lines below.
    /// </summary>
    public class cblcommandeViewModel : SingleObjectViewModel<cbl, long, IdepartmentContextUnitOfWork> {
        private bool _showProductsPanel = true;
        private SfDataGrid griddet;
        public static cblcommandeViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null) {
            // ViewModelSource builds the POCO proxy, which is what makes the [Command] methods and
            // the virtual date properties bindable; the protected constructor is not meant to be
            // called directly.
            return ViewModelSource.Create(() => new cblcommandeViewModel(unitOfWorkFactory));
        }
        protected cblcommandeViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
         : base((unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory()), x => x.cbls, x => x.cblid) {
            ShowProductsPanel = false;
            // Starts with an empty list, so AfficherDetails and Transfererbl return early before
            // the view sets a selection.
            Selected = new List<ccommande>();
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
            GroupTypeIndex = 0;
        }
        public virtual DateTime? datedebut {
            get;
            set;
        }
        public virtual DateTime? datefin {
            get;
            set;
        }
        /// <summary>
        /// The setter raises no change event, so each method that sets this property raises it
        /// afterwards.
        /// </summary>
        public bool ShowProductsPanel {
            get { return _showProductsPanel; }
            set { _showProductsPanel = value; }
        }
        public override void OnLoaded() {
            base.OnLoaded();
            // Fills the order list as soon as the view loads, with no date limits unless the dates
            // were already bound.
            Afficher(null);
        }
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e) {
         
        }
        private void remplir_griddet() {
            try {
                
                // Reloads lookups and asks the parent to refresh; this works only when the parent
                // is a cfactureViewModel, and any exception is swallowed without a message.
                RefreshLookUpCollections(true);
                ParentViewModel = this.ParentViewModel as cfactureViewModel;
                (ParentViewModel as cfactureViewModel).myrefresh();
              
            }
            catch (Exception ex) {
               
            }
        }
      

        [Command]
        public void OpenSearchPanel() {
            ShowProductsPanel = true;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }
        [Command]
        public void CloseSearchPanel() {
            ShowProductsPanel = false;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }

        /// <summary>
        /// Orders checked in the view; AfficherDetails and Transfererbl both read it, so it must
        /// hold the same orders between those two calls.
        /// </summary>
        public List<ccommande> Selected {
            get;
            set;
        }

        public int GroupTypeIndex {
            get;
            set;
        }


        ObservableCollection<detcbl> list_detcbl = new ObservableCollection<detcbl>();

       

        ObservableCollection<detcc> _detailbls = new ObservableCollection<detcc>();

        /// <summary>
        /// The setter raises a change even when the same collection is assigned again.
        /// </summary>
        public ObservableCollection<detcc> Detailbls {
            get { return _detailbls; }
            set {
                if (_detailbls != value) {
                    _detailbls = value;

                }
                this.RaisePropertyChanged(x => x.Detailbls);
            }
        }

        public string Tilebls {
            get;
            set;
        }
        public string Tilebl {
            get;
            set;
        }
        [Command]
        public void Afficher(object obj) {
            try {
                Tilebls = "Commandes Non Livrés";
                Expression<Func<ccommande, bool>> filter;
                // Base rule for every branch: only orders of this cbl's client that are not yet
                // marked transferred. Entity.clientid is captured, not copied, so it is read when
                // the query runs.
                filter = m => m.transfere == false && m.clientid == Entity.clientid;
                filter = m => m.transfere == false && m.clientid == Entity.clientid;
               

                // Date cases, for example: start 1 Mar and end 31 Mar gives an inclusive range;
                // equal dates give one day; a start after the end keeps only the lower bound; one
                // date alone gives an open range. The order date is cut to its date part, while
                // the bound is compared as stored.
                if (datedebut != null && datefin != null) {
                    if (datedebut == datefin) {
                        filter = m => m.transfere == false && m.clientid == Entity.clientid && m.ccommandedate.Date == datedebut;
                    } else if (datedebut < datefin) {
                        filter = m => m.transfere == false && m.clientid == Entity.clientid && m.ccommandedate.Date >= datedebut && m.ccommandedate.Date <= datefin;
                    } else
                        filter = m => m.transfere == false && m.clientid == Entity.clientid && m.ccommandedate.Date >= datedebut;
                } else if (datefin !=null) {
                    filter = m => m.transfere == false && m.clientid == Entity.clientid && m.ccommandedate.Date <= datefin;

                } else if (datedebut !=null) {
                    filter = m => m.transfere == false && m.clientid == Entity.clientid && m.ccommandedate.Date >= datedebut;


                } else {
                    filter = m => m.transfere == false && m.clientid == Entity.clientid;
                }
                // GetcommandeInfo runs over mycontext.ccommandes before the filter is applied; the
                // result is sorted by date, then by order number, so the list order is stable.
                _Listebls = new ObservableCollection<ccommande>(ccommande.GetcommandeInfo(mycontext.ccommandes).Where(filter).OrderBy(x => x.ccommandedate).ThenBy(x => x.ccommandenumero));
                this.RaisePropertyChanged(x => x.Listebls);

                // Count and total come from the loaded list, so they always match what the grid
                // shows.
                var count = _Listebls.Count;
                var total = _Listebls.Sum(x => x.totalttc);
                // The custom format puts a space every three digits with three decimals, for
                // example 1234567.5 becomes "1 234 567.500".
                Tilebls = Tilebls + "    Nombre :" + count.ToString() + "   TotalTTC : " + total.ToString("### ### ##0.000");
                this.RaisePropertyChanged(x => x.Tilebls);
            }
            catch(Exception ex) {
                // Any load or query error is shown to the user and leaves the previous list and
                // title in place.
                MessageBox.Show(ex.Message);
                }

        }


        [Command]
        public void Getgriddet(object obj) {
            try {
                if (obj !=null) {
                    // Keeps the grid passed as the command parameter; a parameter that is not an
                    // SfDataGrid stores null.
                    griddet = obj as SfDataGrid;

                }
            }
            catch (Exception) { }

        }

        ccommande mySelectedbl;

        public ccommande Selectedbl {
            get {
                return mySelectedbl;
            }
            set {
                // Assigning the same order again raises no event, so bound views do not refresh
                // needlessly.
                if (mySelectedbl == value)
                    return;
                mySelectedbl = value;
                this.RaisePropertyChanged(x => x.Selectedbl);
                
            }
        }

        ObservableCollection<ccommande> _Listebls = new ObservableCollection<ccommande>();

        public ObservableCollection<ccommande> Listebls {
            get {
                try {
                  
                    return _Listebls;

                }
                catch (Exception) { }
                return null;
            }
            set {
                _Listebls = value;
                this.RaisePropertyChanged(x => x.Listebls);
            }
        }
        public void AfficherDetails() {
            try {
                // Clears the current collection first so the bound grid empties even if the method
                // returns at the next check.
                this._detailbls.Clear();
                Tilebl = "";
                this.RaisePropertyChanged(x => x.Tilebl);
                if (Selected == null || Selected.Count == 0)
                    return;
                // Selected order ids; the Contains below is run by the context against
                // mycontext.detccs.
                IEnumerable<long> distcbl = Selected.Select(x => x.ccommandeid);
                // A new collection replaces the old one, so the change event below is needed for
                // the view to bind to it. Transfererbl later reads this field.
                _detailbls = new ObservableCollection<detcc>(detcc.GetProduitInfo(mycontext.detccs.Where(x => distcbl.Contains((x.ccommandeid)))));

                this.RaisePropertyChanged(x => x.Detailbls);
                // HT and TTC totals are summed from the selected order headers, not from the
                // loaded lines.
                Tilebl = string.Format("Commandes Sélectionnés Nombre : {0}  TotalHT : {1}  TotalTTC : {2}", Selected.Count,
                                                      Selected.Sum(x => x.totalnetht).ToString("# ##0.000"),
                                                      Selected.Sum(x => x.totalttc).ToString("# ##0.000"));
                this.RaisePropertyChanged(x => x.Tilebl);
            }
            catch (Exception ex) {
                DXMessageBox.Show(ex.Message);
            }
        }

        [Command]
        public void Transfererbl() {
            try {
              
                if (Selected == null || Selected.Count == 0)
                    return;
                // Transfererbl uses only the lines AfficherDetails last loaded; lines of orders
                // selected after that call are not in _detailbls and are not copied.
                IEnumerable<long> distcbl = Selected.Select(x => x.ccommandeid);
                // A line qualifies when its remaining quantity is positive and not above what is
                // left untransferred. For example qte 10 and qtetrans 4 allow qtereste up to 6; 7
                // is skipped. The query is deferred and runs again on each use below.
                IEnumerable<detcc> mydets = _detailbls.Where(x => distcbl.Contains(x.ccommandeid) && x.qtereste > 0 && x.qtereste <= x.qte - x.qtetrans);
                if (mydets == null || !mydets.Any())
                    return;
                // A new context rather than mycontext, so the inserts and raw SQL share one
                // transaction that can be rolled back as a unit.
                using (var db = new departmentContext()) {

                    try {
                        db.Database.BeginTransaction();
                        foreach (var ent in mydets) {
                           // Net amount after the first discount, for example ht 10, qtereste 3,
                           // remise 10 gives 30 × 0.9 = 27; remise2 is copied but not used in any
                           // amount.
                           decimal totalhtnet = ent.ht * ent.qtereste * (1 - ent.remise / 100);

                            // Amounts for the example above with taxe1 1, taxe2 0, tva 19:
                            // totalttcnet 27 × 1.01 × 1.19 = 32.4513, vtva 27 × 1.01 × 0.19 =
                            // 5.1813, vtaxe1 0.27. totalht and totalttc use the undiscounted
                            // prices, and taxe3 and taxe4 are copied with zero amounts.
                            db.detcbls.Add( new detcbl {

                                cblid = Entity.cblid,
                                produitid=ent.produitid,
                                ordre = ent.ordre,
                                taxefamilleid = ent.taxefamilleid,
                                qte =ent.qtereste,
                                ht =ent.ht ,
                                ttc=ent.ttc,
                                totalht=ent.ht*ent.qtereste,
                                totalhtnet= totalhtnet,
                                totalttc =ent.ttc*ent.qtereste,
                                totalttcnet = totalhtnet  * (1 + (ent.taxe1  + ent.taxe2 )/100)* (1 + (ent.tva/100)),
                                remise =ent.remise,
                                remise2 =ent.remise2,
                                tva =ent.tva,
                                vtva = totalhtnet * (1 + (ent.taxe1 + ent.taxe2) / 100) * (ent.tva / 100),
                                taxe1= ent.taxe1 ,
                                vtaxe1 = totalhtnet * (ent.taxe1 / 100),
                                taxe2 =ent.taxe2 ,
                                vtaxe2= totalhtnet *(ent.taxe2 / 100),
                                taxe3= ent.taxe3 ,
                                vtaxe3=0,
                                taxe4= ent.taxe4,
                                vtaxe4=0,
                                siteid=Entity.siteid,
                                detccid= ent.detccid,
                                date =Entity.cbldate,
                                description = ent.description,
                                htachat = ent.htachat,
                                ttcachat = ent.ttcachat,
                                uniteventeid = ent.uniteventeid,
                                lotvente = ent.lotvente


                            });




                        }
                        // Saves the new lines before the raw SQL statements that follow in the
                        // same transaction.
                        db.SaveChanges();
                        // The in-memory Entity is updated too, so the view shows the link without
                        // reloading.
                        Entity.ccommandeid = mydets.First().ccommandeid;
                        // Links the note to the first order whose lines were copied.
                        db.Database.ExecuteSqlInterpolated($"update cbls set ccommandeid={Entity.ccommandeid} where cblid={Entity.cblid}");
                        // Deposit handling runs only when the mydbinit setting is on; otherwise
                        // the orders keep their deposits.
                        if (mydbinit.transfertreglementauto) {
                            foreach (long item in mydets.Select(x => x.ccommandeid).Distinct()) {
                            // Deposits of type 3 on each copied order become type 2 with the same
                            // document id. The order's acompte is then zeroed so the amount is not
                            // counted on both documents.
                            db.Database.ExecuteSqlInterpolated($"update creglements set typeid=2,documentid={item} where typeid=3 and documentid={item}");
                            db.Database.ExecuteSqlInterpolated($"update ccommandes set acompte=0 where ccommandeid={item}");
                            }
                        }
                        db.SaveChanges();
                        db.Database.CommitTransaction();
                    }
                    catch (Exception ex) {
                        // Undoes the inserted lines and every SQL update of this call, then shows
                        // the error.
                        db.Database.RollbackTransaction();
                            MessageBox.Show(ex.Message);

                    }

                }
                // The parent refresh runs whether the transaction committed or rolled back, and
                // needs the parent to be a cblViewModel.
                ParentViewModel = ParentViewModel as cblViewModel;
                (ParentViewModel as cblViewModel).myrefreshTab();


            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);

            }
        }
        [Command]
        public void Transferer() {
            try {
                
                List<long> lcom = new List<long>();
                // Takes every order shown in Listebls, not the checked ones, and reloads their
                // lines from mycontext instead of using Detailbls.
                IEnumerable<long> distcbl = Listebls.Select(x => x.ccommandeid).Distinct();
                var Rec = Galvalia.Model.detcc.GetProduitInfo(mycontext.detccs.Where(x => distcbl.Contains((x.ccommandeid))));
                // Same eligibility rule as in Transfererbl: remaining quantity above zero and not
                // above qte minus qtetrans.
                var mydets = Rec.Where(x => x.qtereste > 0 && x.qtereste <= x.qte - x.qtetrans);
                if (mydets == null || !mydets.Any())
                    return;

                using (var db = new departmentContext()) {

                    try {
                        db.Database.BeginTransaction();
                        foreach (var ent in mydets) {
                            // Collects each order id once, in the order lines are met; lcom[0] is
                            // the order of the first eligible line.
                            if (!lcom.Contains(ent.ccommandeid))
                                lcom.Add(ent.ccommandeid);
                            // Same amount formulas as Transfererbl, for example ht 10, qtereste 3,
                            // remise 10 gives a net HT of 27.
                            decimal totalhtnet = ent.ht * ent.qtereste * (1 - ent.remise / 100);

                            db.detcbls.Add(new detcbl {

                                cblid = Entity.cblid,
                                produitid = ent.produitid,
                                ordre = ent.ordre,
                                taxefamilleid = ent.taxefamilleid,
                                qte = ent.qtereste,
                                ht = ent.ht,
                                ttc = ent.ttc,
                                totalht = ent.ht * ent.qtereste,
                                totalhtnet = totalhtnet,
                                totalttc = ent.ttc * ent.qtereste,
                                totalttcnet = totalhtnet * (1 + (ent.taxe1 + ent.taxe2) / 100) * (1 + (ent.tva / 100)),
                                remise = ent.remise,
                                remise2 = ent.remise2,
                                tva = ent.tva,
                                vtva = totalhtnet * (1 + (ent.taxe1 + ent.taxe2) / 100) * (ent.tva / 100),
                                taxe1 = ent.taxe1,
                                vtaxe1 = totalhtnet * (ent.taxe1 / 100),
                                taxe2 = ent.taxe2,
                                vtaxe2 = totalhtnet * (ent.taxe2 / 100),
                                taxe3 = ent.taxe3,
                                vtaxe3 = 0,
                                taxe4 = ent.taxe4,
                                vtaxe4 = 0,
                                siteid = Entity.siteid,
                                detccid = ent.detccid,
                                date = Entity.cbldate,
                                description = ent.description,
                                htachat = ent.htachat,
                                ttcachat = ent.ttcachat,
                                uniteventeid = ent.uniteventeid,
                                lotvente = ent.lotvente

                            });
                            
                           
                        }
                        db.SaveChanges();
                        // lcom is not empty here because the Any check above returned only when no
                        // line qualified.
                        Entity.ccommandeid = lcom[0];
                        if (mydbinit.transfertreglementauto) {
                            foreach (long item in lcom) {
                                if (mydbinit.transfertreglementauto) {
                                    // Orders are marked transferred, and so leave the Afficher
                                    // list, only when the mydbinit setting is on; otherwise they
                                    // stay listed after their lines are copied.
                                    db.Database.ExecuteSqlInterpolated($"update ccommandes set transfere=true,acompte=0 where ccommandeid={item}");
                                    // Unlike Transfererbl, deposits of type 3 move to type 0 and
                                    // are all attached to the first order, Entity.ccommandeid,
                                    // rather than kept on their own order.
                                    db.Database.ExecuteSqlInterpolated($"update creglements set typeid=0,documentid={Entity.ccommandeid} where typeid=3 and documentid={item}");
                                }

                            }

                        }
                        // Links the cbl row to the first copied order, matching the in-memory
                        // value set above.
                        db.Database.ExecuteSqlInterpolated($"update cbls set ccommandeid={lcom[0]} where cblid={Entity.cblid}");
                        db.SaveChanges();
                        db.Database.CommitTransaction();
                        
                    }
                    catch (Exception ex) {
                        // Rolls back the inserted lines and the order, deposit and cbl updates
                        // together, then shows the error.
                        db.Database.RollbackTransaction();
                        MessageBox.Show(ex.Message);

                    }

                }
                // Refreshes the parent tab after the attempt, committed or not; the parent must be
                // a cblViewModel.
                ParentViewModel = ParentViewModel as cblViewModel;
                (ParentViewModel as cblViewModel).myrefreshTab();
           
            }
            catch (Exception ex) {
                MessageBox.Show(ex.Message);
                
            }
        }
    }
}
