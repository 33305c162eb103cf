/*
 * Lets a user pick a client's tickets that are not yet transferred and copy their lines into the
 * invoice held as Entity. Afficher filters the client's tickets by the date bounds, loads them
 * into Listebls and writes their count and TTC total into Tilebls; OnLoaded runs it once. The view
 * hands its grids over through loadgrid and Getgriddet, and AfficherDetails copies the rows
 * selected in the GridControl into Selected and loads their detail lines into Detailbls.
 * Transfererbl invoices the selected tickets and Transferer invoices every listed ticket. Both
 * insert detcfacture rows, store a ticket id on the invoice and flag the tickets through
 * marquertickets inside one transaction on a new departmentContext, then ask the parent
 * cfactureViewModel to refresh.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Galvalia.Common;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;
using System.Collections.ObjectModel;
using DevExpress.Xpf.Grid;
using DXMessage = System.Windows.MessageBox;
using Syncfusion.UI.Xaml.Grid;
using System.IO;
using System.Data;
using Microsoft.EntityFrameworkCore;
namespace Galvalia.ViewModels
{
    /// <summary>
    /// Edits one cfacture loaded through the department unit of work; the ticket lists here are
    /// side data used to fill that invoice.
    /// </summary>
    public class cfacturationticketViewModel : SingleObjectViewModel<cfacture, long, IdepartmentContextUnitOfWork>
    {
        List<object> _Selectedtickets;
        /// <summary>
        /// Starts true, but the constructor sets it to false, so the products panel opens hidden.
        /// </summary>
        private bool _showProductsPanel = true;
        ObservableCollection<detcticket> list_detcticket = new ObservableCollection<detcticket>();
        /// <summary>
        /// ViewModelSource.Create builds the DevExpress POCO proxy, which adds change notification
        /// to the virtual properties such as datedebut and datefin; when no factory is given, the
        /// constructor falls back to UnitOfWorkSource.
        /// </summary>
        public static new cfacturationticketViewModel Create( IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new cfacturationticketViewModel(unitOfWorkFactory));
        }

        protected cfacturationticketViewModel( IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cfactures, x => x.cticketid)
        {
            ShowProductsPanel = false; RaisePropertyChanged(vm => vm.ShowProductsPanel);
            GroupTypeIndex = 0;

        }
        /// <summary>
        /// The setter only stores the value, so every caller must raise PropertyChanged itself, as
        /// the constructor and both panel commands do.
        /// </summary>
        public bool ShowProductsPanel {
            get { return _showProductsPanel; }
            set
            {
                _showProductsPanel = value;
            }
        }

        /// <summary>
        /// OpenSearchPanel and CloseSearchPanel only toggle the panel flag and notify the view.
        /// </summary>
        [Command]
        public void OpenSearchPanel()
        {
            ShowProductsPanel = true;
            RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }
        [Command]
        public void CloseSearchPanel()
        {
            ShowProductsPanel = false;
            RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the same list is assigned again.
        /// </summary>
        public List<object> Selectedtickets
        {
            get { return _Selectedtickets; }
            set
            {
                _Selectedtickets = value;
                RaisePropertyChanged(x => x.Selectedtickets);
            }
        }
        /// <summary>
        /// Optional date bounds, read only when Afficher runs; changing them does not reload the
        /// list by itself.
        /// </summary>
        public virtual Nullable<System.DateTime> datedebut { get; set; }
        public virtual Nullable<System.DateTime> datefin { get; set; }
        ObservableCollection<cticket> _Selected = new ObservableCollection<cticket>();
        /// <summary>
        /// Holds the tickets chosen in the grid. AfficherDetails rebuilds it and Transfererbl reads
        /// it, so details must be shown before that transfer can write anything.
        /// </summary>
        public ObservableCollection<cticket> Selected
        {
            get
            {
                try
                {
                    return _Selected;
                }
                catch (Exception E)
                {
                    return null;
                }

            }
            set
            {
                _Selected = value;
                RaisePropertyChanged(x => x.Selected);
            }
        }
        public int GroupTypeIndex { get; set; }

        /// <summary>
        /// Reloads the lookup collections, then asks the parent invoice view model to refresh; any
        /// exception, including a parent of another type, is swallowed.
        /// </summary>
        private void remplir_griddet()
        {
            try
            {
                RefreshLookUpCollections(true);
                ParentViewModel = ParentViewModel as cfactureViewModel;
                ((cfactureViewModel)ParentViewModel).myrefresh();
            }
            catch (Exception E)
            {

            }
        }
        private ObservableCollection<detcticket> _detailbls = new ObservableCollection<detcticket>();
        /// <summary>
        /// The setter raises PropertyChanged even when the same collection is assigned.
        /// </summary>
        public ObservableCollection<detcticket> Detailbls
        {
            get
            {
                return _detailbls;
            }
            set
            {
                if (_detailbls != value)
                {
                    _detailbls = value;
                }
                RaisePropertyChanged(x => x.Detailbls);
            }
        }
        /// <summary>
        /// Backing list for Listebls; Afficher replaces it directly and raises the notification
        /// itself.
        /// </summary>
        private ObservableCollection<cticket> _Listebls = new ObservableCollection<cticket>();
        /// <summary>
        /// Tilebls and Tilebl are not virtual, so the proxy does not watch them and the code raises
        /// their changes by hand.
        /// </summary>
        public string Tilebls { get; set; }
        public string Tilebl { get; set; }
        /// <summary>
        /// The argument is ignored; the filter comes only from Entity.clientid and the two date
        /// bounds.
        /// </summary>
        [Command]
        public void Afficher(object obj)
        {
            try
            {
                Tilebls = "Tickets Non Facturés";
                Expression<Func<cticket, bool>> w;
                w = m => m.transfere == false && m.cticketid == Entity.clientid;

                w = m => m.transfere == false && m.clientid == Entity.clientid;
                var numero = 0;
                var TotalTTC = (decimal)0;
                // Picks the date filter. Equal bounds keep that single day, and ordered bounds
                // keep the inclusive range. Reversed bounds keep only the lower bound, so a start
                // of the 10th and an end of the 5th lists tickets from the 10th on. A single bound
                // is used alone, and with no bounds every unsent ticket of the client is listed.
                if (datedebut != null && datefin != null)
                {
                    if (datedebut == datefin)
                        w = m => m.transfere == false && m.clientid == Entity.clientid && m.cticketdate.Date == datedebut;
                    else
                    {
                        if (datedebut < datefin) w = m => m.transfere == false && m.clientid == Entity.clientid && (m.cticketdate.Date >= datedebut && m.cticketdate.Date <= datefin);
                        else w = m => m.transfere == false && m.clientid == Entity.clientid && m.cticketdate.Date >= datedebut;
                    }
                }
                else if (datefin != null) w = m => m.transfere == false && m.clientid == Entity.clientid && m.cticketdate.Date <= datefin;
                else if (datedebut != null) w = m => m.transfere == false && m.clientid == Entity.clientid && m.cticketdate.Date >= datedebut;
                else w = m => m.transfere == false && m.clientid == Entity.clientid;
                // Takes the result of GetblInfo over the ticket set, filters it with the chosen
                // expression and sorts it by date, then by ticket number, so the grid shows
                // tickets in the order they were issued.
                _Listebls = new ObservableCollection<cticket>(cticket.GetblInfo(mycontext.ctickets).Where(w).OrderBy(x => x.cticketdate).ThenBy(x => x.cticketnumero)); RaisePropertyChanged(x => x.Listebls);
                // The count and the total come from the loaded list, so they match the rows on
                // screen; the total is shown with three decimals.
                numero = _Listebls.Count;
                TotalTTC = _Listebls.Sum(x => x.totalttc);
                Tilebls = Tilebls + "    Nombre :" + numero.ToString() + "   TotalTTC : " + TotalTTC.ToString("### ### ##0.000");
                RaisePropertyChanged(x => x.Tilebls);
            }
            catch (Exception E) { DXMessage.Show(E.Message); }
        }
        /// <summary>
        /// Fills the ticket list as soon as the view is loaded, using any date bounds already set.
        /// </summary>
        public override void OnLoaded()
        {
            base.OnLoaded();
            Afficher(null);
        }
        GridControl mygrid;
        /// <summary>
        /// The view passes its GridControl here; AfficherDetails reads the selection from it, and
        /// an object of any other type leaves the field null.
        /// </summary>
        [Command]
        public void loadgrid(object obj)
        {
            try
            {


                if (obj != null)
                    mygrid = obj as GridControl;

            }
            catch (Exception E) { }

        }
        private void Inpc_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {


        }

        SfDataGrid griddet;
        /// <summary>
        /// Stores the SfDataGrid sent by the view; an object of any other type leaves the field
        /// null.
        /// </summary>
        [Command]
        public void Getgriddet(object obj)
        {
            try
            {
                if (obj != null)
                    griddet = obj as SfDataGrid;
            }
            catch (Exception E) { }
        }
        cticket mySelectedbl;
        /// <summary>
        /// Raises PropertyChanged only when a different ticket is assigned.
        /// </summary>
        public cticket Selectedbl
        {
            get { return mySelectedbl; }
            set
            {
                if (mySelectedbl != value)
                {
                    mySelectedbl = value;
                    RaisePropertyChanged(x => x.Selectedbl);
                }
            }
        }
        public ObservableCollection<cticket> Listebls
        {
            get
            {
                try
                {
                    return _Listebls;
                }
                catch (Exception E)
                {
                    return null;
                }

            }
            set
            {
                _Listebls = value;
                RaisePropertyChanged(x => x.Listebls);
            }
        }
        /// <summary>
        /// Does nothing until loadgrid has supplied the grid.
        /// </summary>
        public void AfficherDetails()
        {
            try
            {
                if (mygrid == null) return;
                // Clears the details in place and blanks the title before reading the selection,
                // so an empty selection leaves both empty.
                _detailbls.Clear();
                Tilebl = "";
                RaisePropertyChanged(x => x.Tilebl);
                var source = mygrid.SelectedItems;
                // Selected is rebuilt from scratch, so tickets chosen earlier do not carry over.
                Selected = new ObservableCollection<cticket>();
                foreach (var I in source) Selected.Add(I as cticket);

                if (Selected == null || Selected.Count == 0) return;


                // This id list is evaluated lazily; EF turns the Contains into a filter on the
                // selected ticket ids.
                var distcticket = Selected.Select(x => x.cticketid);
                _detailbls = new ObservableCollection<detcticket>(detcticket.GetProduitInfo(mycontext.detctickets.Where(x => distcticket.Contains(x.cticketid))));
                RaisePropertyChanged(x => x.Detailbls);

                // Sums the net HT and TTC of the selected tickets, each formatted with three
                // decimals.
                Tilebl = string.Format("Tickets Sélectionnés Nombre : {0}  TotalHT : {1}  TotalTTC : {2}", Selected.Count,
                    Selected.Sum(x => x.totalnetht).ToString("# ##0.000"),
                    Selected.Sum(x => x.totalttc).ToString("# ##0.000")
                    );

                RaisePropertyChanged(x => x.Tilebl);

            }
            catch (Exception E) { DXMessageBox.Show(E.Message); }
        }
        /// <summary>
        /// Tickets are flagged transfere=true either way; acompte is reset to 0 only when
        /// transfertreglementauto is on. Their payments are also moved only then: rows with typeid 1
        /// pointing at the ticket become typeid 0, pointing at the invoice.
        /// </summary>
        private void marquertickets(departmentContext context, IEnumerable<long> distcticket)
        {
            // Every statement runs on the context passed in, so it joins the caller's transaction
            // and is rolled back with it.
            foreach (long ticketid in distcticket)
            {
                if (mydbinit.transfertreglementauto)
                {
                    context.Database.ExecuteSqlRaw("update ctickets set transfere=true,acompte=0 where cticketid={0}", ticketid);
                    context.Database.ExecuteSqlRaw("update creglements set typeid=0,documentid={0} where typeid=1 and documentid={1}", Entity.cfactureid, ticketid);
                }
                else
                    context.Database.ExecuteSqlRaw("update ctickets set transfere=true where cticketid={0}", ticketid);
            }
        }
        [Command]
        public void Transfererbl()
        {
            try
            {

                if (Selected == null || Selected.Count == 0) return;
                var distcticket = Selected.Select(x => x.cticketid);
                // Return lines are left out. This query runs on mycontext, outside the new
                // transaction.
                var details = mycontext.detctickets.Where(x => x.retour == false && distcticket.Contains(x.cticketid));
                // If every line of the selection is a return, nothing is written and the tickets
                // stay unflagged.
                if (details == null || !details.Any()) return;
                // The invoice records the first selected ticket's id, even if that ticket had only
                // return lines.
                var cticketid = distcticket.FirstOrDefault();
                using (var context = new departmentContext())
                {
                    try
                    {
                        // Line inserts, the invoice update and the ticket flags all sit in this
                        // one transaction.
                        context.Database.BeginTransaction();
                        foreach (var d in details)
                        {
                            context.detcfactures.Add(new detcfacture
                            {

                                cfactureid = Entity.cfactureid,
                                produitid = d.produitid,
                                ordre = d.ordre,
                                taxefamilleid = d.taxefamilleid,
                                qte = d.qte,
                                ht = d.ht,
                                ttc = d.ttc,
                                totalht = d.totalht,
                                totalhtnet = d.totalhtnet,
                                totalttc = d.totalttc,
                                totalttcnet = d.totalttcnet,
                                remise = d.remise,
                                remise2 = d.remise2,
                                tva = d.tva,
                                vtva = d.vtva,
                                taxe1 = d.taxe1,
                                vtaxe1 = d.vtaxe1,
                                taxe2 = d.taxe2,
                                vtaxe2 = d.vtaxe2,
                                taxe3 = d.taxe3,
                                vtaxe3 = d.vtaxe3,
                                taxe4 = d.taxe4,

                                vtaxe4 = d.vtaxe4,
                                detcticketid = d.detcticketid,
                                siteid = Entity.siteid,
                                date = Entity.cfacturedate,
                                description = d.description,
                                longueur = d.longueur,
                                largeur = d.largeur,
                                htachat = d.htachat,
                                ttcachat = d.ttcachat

                            });



                        }
                        // Inserts the copied lines before the raw SQL runs; ExecuteSqlRaw sends
                        // the placeholders as parameters.
                        context.SaveChanges();

                        // The in-memory entity and its database row get the same ticket id.
                        Entity.cticketid = cticketid;

                        context.Database.ExecuteSqlRaw("update cfactures set cticketid={0} where cfactureid={1}", cticketid, Entity.cfactureid);
                        context.SaveChanges();
                        // Every selected id is flagged, including tickets whose lines were all
                        // returns and were not copied.
                        marquertickets(context, distcticket);
                        // Any failure before this point rolls everything back and shows the error.
                        context.Database.CommitTransaction();
                    }
                    catch (Exception E) { context.Database.RollbackTransaction(); System.Windows.MessageBox.Show(E.Message); }
                }
                // The parent refresh runs after a commit and also after a rollback.
                ParentViewModel = ParentViewModel as cfactureViewModel;
                ((cfactureViewModel)ParentViewModel).myrefreshTab();

            }
            catch (Exception E) { System.Windows.MessageBox.Show(E.Message); }
        }
        /// <summary>
        /// Invoices every ticket in Listebls, not just the grid selection.
        /// </summary>
        [Command]
        public void Transferer()
        {
            try
            {
                List<long> ticketids = new List<long>();


                // Distinct drops repeated ids before they go into the database filter.
                var distcticket = Listebls.Select(x => x.cticketid).Distinct();
                var details = mycontext.detctickets.Where(x => x.retour == false && distcticket.Contains(x.cticketid));

                if (details == null || !details.Any()) return;
                using (var context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        foreach (var d in details)
                        {
                            // Gathers ticket ids in the order the lines are enumerated; the query
                            // has no ordering, so the first entry is the ticket of the first line
                            // read.
                            if (!ticketids.Contains(d.cticketid))
                                ticketids.Add(d.cticketid);

                            // Builds the same copy as Transfererbl, except that ordre is not set
                            // here.
                            context.detcfactures.Add(new detcfacture
                            {
                                cfactureid = Entity.cfactureid,
                                produitid = d.produitid,
                                taxefamilleid = d.taxefamilleid,
                                qte = d.qte,
                                ht = d.ht,
                                ttc = d.ttc,
                                totalht = d.totalht,
                                totalhtnet = d.totalhtnet,
                                totalttc = d.totalttc,
                                totalttcnet = d.totalttcnet,
                                remise = d.remise,
                                remise2 = d.remise2,
                                tva = d.tva,
                                vtva = d.vtva,
                                taxe1 = d.taxe1,
                                vtaxe1 = d.vtaxe1,
                                taxe2 = d.taxe2,
                                vtaxe2 = d.vtaxe2,
                                taxe3 = d.taxe3,
                                vtaxe3 = d.vtaxe3,
                                taxe4 = d.taxe4,
                                vtaxe4 = d.vtaxe4,
                                detcticketid = d.detcticketid,
                                siteid = Entity.siteid,
                                date = Entity.cfacturedate,
                                description = d.description,
                                longueur = d.longueur,
                                largeur = d.largeur,
                                htachat = d.htachat,
                                ttcachat = d.ttcachat

                            });



                        }
                        context.SaveChanges();

                        // The Any check above saw at least one line, so this list is expected to
                        // hold an id.
                        Entity.cticketid = ticketids[0];

                        context.Database.ExecuteSqlRaw("update cfactures set cticketid={0} where cfactureid={1}", ticketids[0], Entity.cfactureid);
                        context.SaveChanges();
                        // Flags every listed ticket id, including tickets that had only return
                        // lines.
                        marquertickets(context, distcticket);
                        context.Database.CommitTransaction();
                    }
                    catch (Exception E) { context.Database.RollbackTransaction();

                       System.Windows.MessageBox.Show(E.Message);

                    }
                }
                // Refreshes the parent tab whether the transaction committed or rolled back.
                ParentViewModel = ParentViewModel as cfactureViewModel;
                ((cfactureViewModel)ParentViewModel).myrefreshTab();

            }
            catch (Exception E)
            {
                System.Windows.MessageBox.Show(E.Message);
            }
        }
    }
}
