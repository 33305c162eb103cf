/*
 * View model for one fbl record. It lets the user pick a not-yet-transferred fcommande that has
 * the same fournisseurid as the edited Entity, lists that order's lines that still have quantity
 * left, and copies the chosen lines into detfbl rows. The chosen lines go through Afficher (filter
 * the orders by date), then SelectedCommande (which calls AfficherDetails to fill itemsdetfc),
 * then Transferer. Transferer works out discounts and layered purchase taxes for each line, saves
 * them in one database transaction and links the fbl to the order. Reads go through one lazily
 * created departmentContext, while Transferer writes through its own short-lived context.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.Xpf;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.ViewModel;
using Microsoft.EntityFrameworkCore;
using Galvalia.Model;
using DevExpress.Xpf.Grid;
using Galvalia.Common;
using System.Linq.Expressions;

namespace Galvalia.ViewModels
{
    public class fcommandeblViewModel : SingleObjectViewModel<fbl, long, departmentContextDataModel.IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Starts true, but the constructor sets it to false, so the panel is closed when the view
        /// opens.
        /// </summary>
        private bool _showProductsPanel = true;
        /// <summary>
        /// Rows built by AfficherDetails from the selected order's detfc lines; Viewdetfc and
        /// Transferer both read this same instance.
        /// </summary>
        private ObservableCollection<detfc> list_detfc = new ObservableCollection<detfc>();
        private ObservableCollection<FCommandeTolivraison> itemsdetfc = new ObservableCollection<FCommandeTolivraison>();
        departmentContext _context;
        /// <summary>
        /// Creates the context on first access and then reuses it for every later read, so entities
        /// loaded through it stay cached between calls.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                return _context = _context ?? new departmentContext();
            }
        }
        DateTime mydatedebut;
        public DateTime Mydatedebut
        {
            get { return mydatedebut; }
            // PropertyChanged is raised even when the value is unchanged.
            set
            {
                if (mydatedebut != value)
                    mydatedebut = value;
                this.RaisePropertyChanged(x => x.Mydatedebut);
            }
        }
        DateTime mydatefin;
        public DateTime Mydatefin
        {
            get { return mydatefin; }
            set
            {
                if (mydatefin != value)
                    mydatefin = value;
                this.RaisePropertyChanged(x => x.Mydatefin);
            }
        }
        /// <summary>
        /// Being virtual, this property gets change notification from the class that
        /// ViewModelSource generates.
        /// </summary>
        public virtual Dictionary<string, Dictionary<string, string>> ColumnsList { get; set; }
        /// <summary>
        /// Instances must come from here, because ViewModelSource.Create builds the runtime
        /// descendant that turns the [Command] methods into bindable commands.
        /// </summary>
        public static fcommandeblViewModel Create(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null)
        {
            return ViewModelSource.Create(() => new fcommandeblViewModel(unitOfWorkFactory));
        }

        public bool ShowProductsPanel
        {
            get { return _showProductsPanel; }
            set { _showProductsPanel = value; }
        }

        [Command()]
        public void OpenSearchPanel()
        {
            ShowProductsPanel = true;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }
        [Command()]
        public void CloseSearchPanel()
        {
            ShowProductsPanel = false;
            this.RaisePropertyChanged(vm => vm.ShowProductsPanel);
        }

        public System.Collections.ObjectModel.ObservableCollection<fcommande> Selected { get; set; }
        public System.Collections.ObjectModel.ObservableCollection<FCommandeTolivraison> Selecteddetdevis { get; set; }
        /// <summary>
        /// Each read returns a new view over itemsdetfc, so any sorting or grouping set on an
        /// earlier view is not carried over.
        /// </summary>
        public ListCollectionView Viewdetfc
        {
            get
            {
                return new ListCollectionView(itemsdetfc);
            }
        }
        public int GroupTypeIndex { get; set; }
        /// <summary>
        /// Falls back to the shared factory when none is given, and hands the base the fbls
        /// repository and fcommandeid as its key expression.
        /// </summary>
        protected fcommandeblViewModel(IUnitOfWorkFactory<departmentContextDataModel.IdepartmentContextUnitOfWork> unitOfWorkFactory = null) :
            base(unitOfWorkFactory ?? departmentContextDataModel.UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fbls, x => x.fcommandeid)
        {
            ShowProductsPanel = false;
            Selecteddetdevis = new ObservableCollection<FCommandeTolivraison>();
            GroupTypeIndex = 0;
        }
        fcommande selectedCommande;
        ObservableCollection<detfc> _details = new ObservableCollection<detfc>();
        ObservableCollection<detfc> _detailsfact = new ObservableCollection<detfc>();
        public fcommande SelectedCommande
        {
            get { return selectedCommande; }
            // Every assignment, including null and the same value, reloads the detail rows through
            // AfficherDetails.
            set
            {
                if (selectedCommande != value)
                    selectedCommande = value;
                this.RaisePropertyChanged(x => x.SelectedCommande);
                AfficherDetails();
            }
        }
        public IEntitiesViewModel<fcommande> LookUpCommandes
        {
            get
            {
                // Keeps only orders not yet transferred that belong to the same fournisseurid as
                // the current Entity.
                return GetLookUpProjectionsViewModel(x => x.LookUpCommandes, x => x.fcommandes, query => fcommande.GetcommandeInfo(query).Where(x => x.transfere == false && x.fournisseurid == Entity.fournisseurid));
            }
        }
        private void Inpc_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

        }
        fcommandeViewModel ParentViewModel;
        DevExpress.Xpf.Grid.GridControl griddet;
        /// <summary>
        /// Refreshes the lookups, then asks the parent fcommandeViewModel to refresh. Any failure
        /// is swallowed, including a parent of another type, which makes the cast null.
        /// </summary>
        void remplir_griddet()
        {
            try
            {
                RefreshLookUpCollections(true);
                ParentViewModel = ParentViewModel;
                (((ISupportParentViewModel)this).ParentViewModel as fcommandeViewModel).myrefresh();
            }
            catch (System.Exception)
            {
            }
        }

        public IQueryable detts
        {
            // Untracked query, so the rows it returns are not watched for changes by mycontext.
            get { return mycontext.detfcs.AsNoTracking(); }
        }
        ObservableCollection<fcommande> _lookupfcommandes;
        public ObservableCollection<fcommande> LookUpfcommandes
        {
            get { return _lookupfcommandes; }
            set
            {
                if (_lookupfcommandes != value)
                    _lookupfcommandes = value;
                this.RaisePropertyChanged(x => x.LookUpfcommandes);
            }
        }

        [Command]
        public void MydatedebutChanged()
        {
            try
            {
                if (Mydatedebut > mydatefin)
                {
                    Mydatedebut = Mydatefin;
                }
            }
            catch (Exception exo)
            {
                MessageBox.Show(exo.Message);
            }
        }
        [Command()]
        public void Afficher()
        {
            try
            {
                System.Linq.Expressions.Expression<Func<fcommande, bool>> where = (m =>
                    m.transfere == false && m.fournisseurid == Entity.fournisseurid);
                if (mydatedebut.Date == mydatefin.Date)
                {
                    where = (m => m.transfere == false && m.fournisseurid == Entity.fournisseurid && m.fcommandedate.Date == mydatedebut.Date);
                }
                if (mydatedebut.Date < mydatefin.Date)
                {
                    where = (m => m.transfere == false && m.fournisseurid == Entity.fournisseurid && (m.fcommandedate.Date >= mydatedebut.Date && m.fcommandedate.Date <= Mydatefin.Date));
                }
                // The query is not run here; it runs when the ObservableCollection constructor
                // enumerates it on the next line.
                var cf = fcommande.GetcommandeInfo(mycontext.fcommandes.AsNoTracking()).Where(where);
                LookUpfcommandes = new ObservableCollection<fcommande>(cf);
                var countzz = LookUpfcommandes.Count;
                this.RaisePropertyChanged(x => x.LookUpfcommandes);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }
        [Command()]
        public void Getgriddet(Object obj)
        {
            try
            {
                if (obj != null)
                    griddet = obj as GridControl;

            }
            catch (System.Exception)
            {
            }
        }
        public ListCollectionView Viewdetails
        {
            get
            {
                // A new view is built over _details on every read.
                return new ListCollectionView(_details);
            }
        }
        private IQueryable<fcommande> commandesnontransferees(IRepositoryQuery<fcommande> query)
        {
            // Same filter as LookUpCommandes, expressed as a reusable projection.
            return fcommande.GetcommandeInfo(query).Where(x => x.transfere == false && x.fournisseurid == Entity.fournisseurid);
        }
        [Command()]
        public void AfficherDetails()
        {
            try
            {
                if (SelectedCommande == null)
                {
                    return;
                }
                itemsdetfc.Clear();
                // Reads through the tracking mycontext.detfcs, unlike the AsNoTracking queries
                // elsewhere.
                foreach (var dd in new ObservableCollection<detfc>(detfc.GetProduitInfo(mycontext.detfcs)
                    .Where(x => x.fcommandeid == SelectedCommande.fcommandeid && x.qtetrans < x.qte)))
                {
                    itemsdetfc.Add(new FCommandeTolivraison
                    {
                        iselected = true,
                        produit = dd.produit,
                        detfcid = dd.detfcid,
                        fcommandid = dd.fcommandeid,
                        produitid = dd.produitid,
                        ht = dd.ht,
                        ttc = dd.ttc,
                        qtelivree = dd.qtetrans,
                        resteqte = dd.qte - dd.qtetrans,
                        qtealivree = dd.qte - dd.qtetrans,
                        description = dd.description,
                        remise = dd.remise,
                        remise2 = dd.remise2,
                        taxe1 = dd.taxe1,
                        taxe2 = dd.taxe2,
                        taxe3 = dd.taxe3,
                        totalht = dd.totalht,
                        taxe4 = dd.taxe4,
                        taxefamilleid = dd.taxefamilleid,
                        totalhtnet = dd.totalhtnet,
                        totalttc = dd.totalttc,
                        vtaxe1 = dd.vtaxe1,
                        vtaxe2 = dd.vtaxe2,
                        vtaxe3 = dd.vtaxe3,
                        vtaxe4 = dd.vtaxe4,
                        tva = dd.tva,
                        vtva = dd.vtva,
                        totalttcnet = dd.totalttcnet
                    }
                    );
                }
            }
            catch (System.Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void Transferer()
        {
            try
            {
                // When mycalcul.Count reports no selected rows, nothing is written, but the
                // cleanup and parent refresh below still run.
                if (mycalcul.Count(itemsdetfc.Where(x => x.iselected)) > 0)
                {
                    using (var ctx = new departmentContext())
                    {
                        try
                        {
                            // Rejects the whole transfer if any selected row asks for more than
                            // its remainder or for zero. The return leaves the method, so the rows
                            // stay on screen for correction.
                            if (mycalcul.Count(itemsdetfc.Where(x => x.iselected && (x.qtealivree > x.resteqte || x.qtealivree == 0))) > 0)
                            {
                                MessageBox.Show("Verifiez qte à livrer");
                                return; // Stop the transfer
                            }
                            // The transaction covers only ctx; the tax configuration is read
                            // through base.UnitOfWork, a different context.
                            ctx.Database.BeginTransaction();
                            foreach (var dd in itemsdetfc.Where(x => x.iselected))
                            {
                                // Line total is quantity to deliver times unit price. The two
                                // discount percentages are then applied one after the other, so
                                // they compound rather than add.
                                dd.totalht = dd.qtealivree * dd.ht;
                                dd.totalhtnet = dd.totalht * (1 - dd.remise / 100);
                                dd.totalhtnet = dd.totalhtnet * (1 - dd.remise2 / 100);
                                // Distinct priority levels of the purchase taxes (isachat) for the
                                // product's taxefamilleid; the loop below handles one level at a
                                // time in the order this query returns them.
                                var ff = base.UnitOfWork.taxeconfigs.Where(item => item.isachat == true &&
                                item.taxefamilleid == dd.produit.taxefamilleid).OrderBy(item => item.priorite).Select(p => p.priorite).Distinct();
                                var taxes = base.UnitOfWork.taxeconfigs.Where(item => item.taxefamilleid == dd.produit.taxefamilleid);
                                decimal ahtaxeself;
                                ahtaxeself = default(decimal);
                                var htaxeself = dd.totalhtnet;
                                decimal ahtaxe;
                                ahtaxe = default(decimal);
                                // Taxes within one level are all computed on the same base, and
                                // their rates are summed. After each level the base grows by that
                                // sum, so later levels also tax earlier taxes. For example, a net
                                // of 100 with FODEC 1% at one level and then TVA 19% at the next
                                // gives vtaxe2 1, a base of 101, vtva 19.19 and a totalttcnet of
                                // 120.19.
                                foreach (var rq in ff)
                                {
                                    ahtaxeself = 0;
                                    foreach (var item in taxes.Where(item => item.isachat == true && item.priorite == rq))
                                    {
                                        ahtaxe = htaxeself * item.taux / 100;
                                        ahtaxeself = ahtaxeself + item.taux;
                                        // Labels other than these three still add to the level's
                                        // rate sum, but their amounts are not stored on the row.
                                        switch (item.taxeconfiglibelle)
                                        {
                                            case "TVA":
                                                dd.tva = item.taux;
                                                dd.vtva = ahtaxe;
                                                break;
                                            case "DC":
                                                dd.taxe1 = item.taux;
                                                dd.vtaxe1 = ahtaxe;
                                                break;
                                            case "FODEC":
                                                dd.taxe2 = item.taux;
                                                dd.vtaxe2 = ahtaxe;
                                                break;
                                        }
                                    }
                                    htaxeself = htaxeself * (1 + ahtaxeself / 100);
                                    // Assigned only inside the level loop, so a product with no
                                    // purchase taxes keeps the totalttcnet copied from the order
                                    // line. taxe3, taxe4 and totalttc are always carried over
                                    // unchanged.
                                    dd.totalttcnet = htaxeself;
                                }
                                    // The new line takes fblid, siteid and date from the edited
                                    // Entity and keeps detfcid as the link back to the order line.
                                    ctx.detfbls.Add(new detfbl
                                    {
                                        fblid = Entity.fblid,
                                        produitid = dd.produitid,
                                        taxefamilleid = dd.taxefamilleid,
                                        qte = dd.qtealivree,
                                        ht=dd.ht,
                                        ttc=dd.ttc,
                                        totalht = dd.totalht,
                                        totalhtnet=dd.totalhtnet,
                                        totalttc = dd.totalttc,
                                        totalttcnet = dd.totalttcnet,
                                        remise = dd.remise,
                                        remise2 = dd.remise2,
                                        tva = dd.tva,
                                        vtva = dd.vtva,
                                        taxe1 = dd.taxe1,
                                        vtaxe1 = dd.vtaxe1,
                                        taxe2 = dd.taxe2,
                                        vtaxe2 = dd.vtaxe2,
                                        taxe3 = dd.taxe3,
                                        vtaxe3 = dd.vtaxe3,
                                        taxe4 = dd.taxe4,
                                        vtaxe4 = dd.vtaxe4,
                                        detfcid = dd.detfcid,
                                        siteid = Entity.siteid,
                                        date = Entity.fbldate,
                                        description = dd.description
                                    });
                            }
                            ctx.SaveChanges();
                            // Every row in itemsdetfc comes from the single selected order, so the
                            // first row's fcommandid identifies that order. The placeholders in
                            // ExecuteSqlRaw are sent as database parameters.
                            var commandeid = itemsdetfc.FirstOrDefault().fcommandid;
                            ctx.Database.ExecuteSqlRaw("update fbls set fcommandeid={0} where fblid={1}", commandeid, Entity.fblid);
                            ctx.SaveChanges();
                            ctx.Database.CommitTransaction();
                        }
                        catch (Exception ed)
                        {
                            // Any failure inside the transaction undoes all detfbl inserts and the
                            // link update together.
                            ctx.Database.RollbackTransaction();
                            MessageBox.Show(ed.Message);
                        }

                    }
                }
                // Setting null triggers AfficherDetails, which returns at once; the rows are then
                // cleared explicitly. If the parent is not an fblViewModel, the refresh throws and
                // the outer handler shows the message.
                SelectedCommande = null;
                itemsdetfc.Clear();
                (((ISupportParentViewModel)this).ParentViewModel as fblViewModel).myrefreshTab();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
