/*
 * Drives the editing screen for one fcommande and its detfc detail lines, built on the DevExpress
 * MVVM single-object base that loads, saves and tracks the order entity. Reads go through one
 * lazily created departmentContext. Every write to detail lines opens its own short-lived context,
 * often inside a transaction, and then reloads the grid and the order so the computed totals
 * reappear. OnEntityChanged copies entity fields into notifying properties whose setters write
 * back into Entity, and a mode change between loads triggers a per-line tax recalculation.
 * Transfert copies the open quantities into a new fbl or ffacture, and the Loaded flags make each
 * tab fill once until something resets them.
 */
using DevExpress.Data.Async.Helpers;
using DevExpress.Mvvm.ViewModel;
using Galvalia;
using Galvalia.Common;
using DevExpress.Mvvm.POCO;
using System;
using System.Linq;
using System.Collections.Generic;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.DataAnnotations;
using System.Data;
using System.Windows;
using DevExpress.Xpf.Editors;
using Galvalia.Model;
using Galvalia.departmentContextDataModel;
using System.Collections.ObjectModel;
using Galvalia.Views;
using FastReport.Utils;
using FastReport;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// The [Command] methods and virtual properties only work in bindings when the instance is
    /// built through Create, because the generated POCO subclass is what turns them into commands
    /// and notifying properties.
    /// </summary>
    public class fcommandeViewModel : SingleObjectViewModel<fcommande, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Holds the mode seen at the last load or refresh, and comparing it with Mymodeid is how a
        /// mode change is detected. Zero means nothing has loaded yet, so the first load never
        /// recalculates.
        /// </summary>
        private int ancienmodeid;
        private int mymodeid;

        private int myetatid;

        public System.Windows.WindowState WindowState { get; set; }

        [Command]
        public void Print()
        {

        }
        /// <summary>
        /// Builds the POCO proxy through ViewModelSource, so [Command] methods and virtual
        /// properties such as TileEdit reach the view. Callers in this file pass as docid the same
        /// string they use as the tab key.
        /// </summary>
        public static new fcommandeViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        {

            return ViewModelSource.Create(() => new fcommandeViewModel(unitOfWorkFactory, parametre, docid));

        }

        /// <summary>
        /// Starts at the workstation's site, so Mysiteid has a value before any entity is loaded.
        /// OnEntityChanged later replaces it with the order's own site.
        /// </summary>
        private int _Mysiteid = mydbinit.mysite.siteid;

        /// <summary>
        /// Uses the application-wide unit-of-work factory when none is passed. The base gets the
        /// fcommandes repository and uses fcommandenumero as the entity's display text. Mywidhrow2
        /// is true only when the configured second-row height is positive.
        /// </summary>
        protected fcommandeViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
            : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.fcommandes, x => x.fcommandenumero)
        {
            this.OnParameterChanged(parametre);
            this.Docid = docid;
            this.Mywidhrow2 = mydbinit.heightrow2 > 0;

        }

        public bool Mywidhrow2 { get; set; }

        /// <summary>
        /// Opens the cloning window, maximized and modal, for the current order id. When it closes,
        /// the tab is reset and the order and detail frame are reloaded, so the result of the
        /// cloning shows up. Any exception is shown in a message box.
        /// </summary>
        [Command]
        public void Cloner(object obj)
        {
            try
            {
                Dictionary<string, object> dici = new Dictionary<string, object>
                {
                    { "fcommande", Entity.fcommandeid }
                };
                clonageView c = new clonageView(dici)
                {
                    WindowState = WindowState.Maximized
                };
                c.Closed += (sender, e) =>
                {
                    myrefreshTab();
                };
                c.ShowDialog();

            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }

        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }

        /// <summary>
        /// Index of the active tab in the view. The property is not virtual, so the POCO proxy does
        /// not notify for it, and changes are raised by hand as in myrefreshTab.
        /// </summary>
        public int SelectedIndex { get; set; }

        /// <summary>
        /// Returns the view to the first tab and reloads the order. It then navigates the detail
        /// frame again with the same parameter set that EditOrder uses, so the detail view is
        /// rebuilt with fresh data. The navigation service is looked up by name and must be
        /// registered in the view.
        /// </summary>
        public void myrefreshTab()
        {
            SelectedIndex = 0;
            this.RaisePropertyChanged(x => x.SelectedIndex);
            myrefresh();
            var nav = this.GetService<DevExpress.Mvvm.INavigationService>("dxFrameNavigationServicedetail");
            Dictionary<string, object> dici = new Dictionary<string, object>();
            dici.Add("typeid", 13);
            dici.Add("documentid", Entity.fcommandeid);
            dici.Add("fournisseurid", Entity.fournisseurid);
            dici.Add("date", Entity.fcommandedate);
            dici.Add("siteid", Entity.siteid);
            nav.Navigate("detailffactureView", dici, this);

        }

        /// <summary>
        /// Reloads the order by key and refreshes the supplier's balance and due figures.
        /// ancienmodeid takes the current mode before the reload, so an OnEntityChanged raised by
        /// the reload sees no mode change and does not run recalculdet again. Errors end in the
        /// empty catch, and the previous figures then stay on screen.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                ancienmodeid = this.Mymodeid;
                this.OnEntitySaved(Entity.fcommandeid, Entity);
                this.LoadEntityByKey(Entity.fcommandeid);
                // Reads by the Myfournisseurid property rather than Entity.fournisseurid, so the
                // figures follow the supplier that OnEntityChanged last copied.
                var myfourn = mycontext.fournisseurs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid).FirstOrDefault();
                if (myfourn != null)
                {
                    this.MySolde = myfourn.solde;
                    this.RaisePropertyChanged(x => x.MySolde);

                    this.MyEcheance = myfourn.echeance;
                    this.RaisePropertyChanged(x => x.MyEcheance);

                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Tab title. It is virtual, so the proxy notifies, and OnEntityChanged also raises it
        /// explicitly after each assignment.
        /// </summary>
        public virtual string TileEdit { get; set; }
        /// <summary>
        /// Rewrites the tax columns of every detail line when the mode differs from the one last
        /// loaded. The mode's istaxe and istva flags pick one of four branches. Both true clears
        /// all taxes. istva alone applies the product's dcachat and fodecachat with no VAT. istaxe
        /// alone applies only tvaachat. Neither applies all three. Each branch works in its own
        /// context and transaction and rolls back on error. The method ends with myrefresh so the
        /// order totals reload.
        /// </summary>
        public void recalculdet()
        {
            try
            {
                // This is the same guard as in OnEntityChanged. A call with no mode change only
                // runs the final refresh.
                if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
                {
                    var modedoc = mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                    if (modedoc != null)
                    {
                        if (modedoc.istaxe == true && modedoc.istva == true)
                        {
                            using (departmentContext dbx = new departmentContext())
                            {
                                try
                                {
                                    dbx.Database.BeginTransaction();
                                    // Each price and total with tax falls back to its value
                                    // without tax, so totalht 500 gives totalttc 500.
                                    // ExecuteSqlRaw passes the {0} placeholder as a parameter.
                                    dbx.Database.ExecuteSqlRaw("update detfcs set taxe1=0,taxe2=0,tva=0,vtaxe1=0,vtaxe2=0,vtva=0,ttc=ht,totalttc=totalht,totalttcnet=totalhtnet where fcommandeid={0}", Entity.fcommandeid);
                                    dbx.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    dbx.Database.RollbackTransaction();

                                }
                            }
                        }
                        else
                        {
                            if (modedoc.istva == true)
                            {
                                // Worked case for a line with ht 50, totalht 100, totalhtnet 100,
                                // dcachat 1 and fodecachat 1. This gives vtaxe1 = 1, vtaxe2 = 1,
                                // totalttcnet = 100 × 1.02 = 102, totalttc = 102 and ttc = 50 ×
                                // 1.02 = 51. The two rates are added, not compounded.
                                decimal tax, taux1, taxe2, vtaxe1, vtaxe2, ttc, ttcnet;
                                tax = taux1 = taxe2 = vtaxe1 = vtaxe2 = ttc = ttcnet = 0;
                                using (departmentContext dbx = new departmentContext())
                                {
                                    try
                                    {
                                        var tobj = dbx.detfcs.Where(x => x.fcommandeid == Entity.fcommandeid).ToList();
                                        dbx.Database.BeginTransaction();
                                        foreach (var item in tobj)
                                        {
                                            // Each line reads its product again to take the
                                            // product's current purchase rates, not the rates
                                            // stored on the line.
                                            var itemprod = dbx.produits.Where(x => x.produitid == item.produitid).FirstOrDefault();
                                            tax = itemprod.dcachat;
                                            taux1 = itemprod.fodecachat;
                                            vtaxe1 = item.totalhtnet * tax / 100;
                                            ttcnet = item.totalhtnet;
                                            vtaxe2 = ttcnet * taux1 / 100;
                                            ttcnet = ttcnet * (1 + (taux1 / 100) + (tax / 100));
                                            ttc = item.totalht + vtaxe1 + vtaxe2;
                                            var resttc = item.ht * (1 + (tax / 100) + (taux1 / 100));

                                            // The ttc column receives the unit price with tax
                                            // (resttc), totalttc the gross total and totalttcnet
                                            // the total after discount.
                                            dbx.Database.ExecuteSqlRaw("update detfcs set taxe1={0},taxe2={1},tva=0,vtaxe1={2},vtaxe2={3},vtva=0,ttc={4},totalttc={5},totalttcnet={6} where detfcid={7}", tax, taux1, vtaxe1, vtaxe2, resttc, ttc, ttcnet, item.detfcid);
                                        }
                                        dbx.Database.CommitTransaction();
                                    }
                                    catch (Exception ex)
                                    {
                                        dbx.Database.RollbackTransaction();

                                    }
                                }
                            }
                            else
                            {
                                if (modedoc.istaxe == true)
                                {
                                    // Worked case for a line with ht 50, totalht 100, totalhtnet
                                    // 100 and tvaachat 19. This gives vtva = 19, totalttcnet =
                                    // 119, totalttc = 119 and ttc = 59.5. taxe1, taxe2 and their
                                    // amounts are written as zero.
                                    decimal tax, taux1, taxe2, vtaxe1, vtaxe2, ttc, ttcnet, vat, vtva, restt;
                                    tax = taux1 = taxe2 = vtaxe1 = vtaxe2 = ttc = ttcnet = 0;
                                    vat = vtva = restt = 0;
                                    using (departmentContext dbx = new departmentContext())
                                    {
                                        try
                                        {
                                            var tobj = dbx.detfcs.Where(x => x.fcommandeid == Entity.fcommandeid).ToList();
                                            dbx.Database.BeginTransaction();
                                            foreach (var item in tobj)
                                            {
                                                var itemprod = dbx.produits.Where(x => x.produitid == item.produitid).FirstOrDefault();
                                                tax = 0;
                                                taux1 = 0;
                                                vtaxe1 = 0;
                                                ttcnet = item.totalhtnet;
                                                vat = itemprod.tvaachat;
                                                vtva = ttcnet * vat / 100;
                                                ttcnet = ttcnet * (1 + (vat / 100));
                                                ttc = item.totalht + vtva;
                                                restt = item.ht * (1 + (vat / 100));

                                                dbx.Database.ExecuteSqlRaw("update detfcs set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detfcid={9}", tax, taux1, vat, vtaxe1, vtaxe2, vtva, restt, ttc, ttcnet, item.detfcid);
                                            }
                                            dbx.Database.CommitTransaction();
                                        }
                                        catch (Exception ex)
                                        {
                                            dbx.Database.RollbackTransaction();
                                            // Unlike the other branches, this one shows the error
                                            // message after rolling back.
                                            DXMessageBox.Show(ex.Message);

                                        }
                                    }
                                }
                                else
                                {
                                    // Worked case for a line with ht 50, totalht 100, totalhtnet
                                    // 100, dcachat 1, fodecachat 1 and tvaachat 19. This gives
                                    // vtaxe1 = 1, vtaxe2 = 1 and a taxed base of 102. Then vtva =
                                    // 102 × 19 / 100 = 19.38, totalttcnet = 121.38 and ttc = 50 ×
                                    // 1.02 × 1.19 = 60.69. VAT is taken on the amount that already
                                    // includes the two taxes.
                                    decimal tax, taux1, taxe2, vtaxe1, vtaxe2, ttc, ttcnet, vat, vtva, restt;
                                    tax = taux1 = taxe2 = vtaxe1 = vtaxe2 = ttc = ttcnet = vat = vtva = restt = 0;
                                    using (departmentContext dbx = new departmentContext())
                                    {
                                        try
                                        {
                                            var tobj = dbx.detfcs.Where(x => x.fcommandeid == Entity.fcommandeid).ToList();
                                            dbx.Database.BeginTransaction();
                                            foreach (var item in tobj)
                                            {
                                                var itemprod = dbx.produits.Where(x => x.produitid == item.produitid).FirstOrDefault();
                                                tax = itemprod.dcachat;
                                                taux1 = itemprod.fodecachat;
                                                vtaxe1 = item.totalhtnet * tax / 100;
                                                ttcnet = item.totalhtnet;

                                                vtaxe2 = ttcnet * taux1 / 100;
                                                ttcnet = ttcnet * (1 + (taux1 / 100) + (tax / 100));
                                                vat = itemprod.tvaachat;
                                                vtva = ttcnet * vat / 100;
                                                ttcnet = ttcnet * (1 + (vat / 100));

                                                ttc = item.totalht + vtaxe1 + vtaxe2 + vtva;
                                                restt = item.ht * (1 + (tax / 100) + (taux1 / 100)) * (1 + (vat / 100));

                                                dbx.Database.ExecuteSqlRaw("update detfcs set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detfcid={9}", tax, taux1, vat, vtaxe1, vtaxe2, vtva, restt, ttc, ttcnet, item.detfcid);
                                            }
                                            dbx.Database.CommitTransaction();
                                        }
                                        catch (Exception ex)
                                        {
                                            dbx.Database.RollbackTransaction();

                                        }
                                    }
                                }
                            }
                        }


                    }
                }

                // Runs even when no branch applied. It also sets ancienmodeid to the new mode,
                // which ends the recalculation cycle.
                myrefresh();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        public bool Showsite { get; set; }

        /// <summary>
        /// Runs whenever the base assigns Entity. For a saved entity it copies the supplier, site,
        /// mode, payment terms and state into the view-model properties and sets the title from the
        /// number. If the mode differs from the one last seen, it recalculates line taxes and
        /// clears Loadeddetail so that EditOrder(0) reloads the detail view. A null entity, or one
        /// without a key, only gets the new-order title.
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();


                // HasPrimaryKey separates a record loaded from the database from a blank entity
                // whose key is still unset.
                if ((Entity != null) && Repository.HasPrimaryKey(Entity))
                {
                    this.Myfournisseurid = Entity.fournisseurid;
                    this.RaisePropertyChanged(vm => vm.Myfournisseurid);
                    if (this.IsNew())
                    {
                        this.TileEdit = "Nouveau Commande Achat";


                    }
                    else
                    {
                        this.TileEdit = "Commande Achat N° " + Entity.fcommandenumero;

                    }
                    this.RaisePropertyChanged(vm => vm.TileEdit);
                    //gestion site
                    this.Showsite = mydbinit.showsite;
                    this.RaisePropertyChanged(vm => vm.Showsite);
                    // These assignments go through the setters, which write the same values back
                    // into Entity. Their equality checks make that a no-op when nothing differs.
                    Mysiteid = Entity.siteid;
                    this.RaisePropertyChanged(vm => vm.Mysiteid);
                    Mymodeid = Entity.modepieceid;
                    this.RaisePropertyChanged(vm => vm.Mymodeid);
                    Mymodalitereglementid = Entity.modalitereglementid;
                    this.RaisePropertyChanged(vm => vm.Mymodalitereglementid);
                    // ancienmodeid must be compared before it is overwritten two lines below. The
                    // order of these statements is what makes the mode change detectable.
                    if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
                    {
                        recalculdet();
                        Loadeddetail = false;
                    }
                    // Does nothing until ViewLoaded sets Loadedcommande, so loads that happen
                    // before the view exists skip the detail navigation.
                    EditOrder(0);
                    ancienmodeid = Mymodeid;
                    Myetatid = Entity.etatcommandeid;
                    this.RaisePropertyChanged(vm => vm.Myetatid);
                }
                else
                {
                    this.TileEdit = "Nouveau Commande Achat";
                    this.RaisePropertyChanged(vm => vm.TileEdit);

                }


            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);

            }
        }

        /// <summary>
        /// Picking a mode writes it straight into Entity.modepieceid, so the next save stores it.
        /// Line taxes are recalculated only on the next load, through ancienmodeid. Entity must be
        /// non-null whenever a different value is set.
        /// </summary>
        public int Mymodeid
        {
            get => mymodeid;
            set
            {
                if (mymodeid == value)
                    return;
                mymodeid = value;
                this.RaisePropertyChanged(x => x.Mymodeid);
                Entity.modepieceid = Mymodeid;
            }
        }

        /// <summary>
        /// Mirrors the state into Entity.etatcommandeid on each real change. Setting the same value
        /// returns early without notifying.
        /// </summary>
        public int Myetatid
        {
            get => myetatid;
            set
            {
                if (myetatid == value)
                    return;
                myetatid = value;
                this.RaisePropertyChanged(x => x.Myetatid);
                Entity.etatcommandeid = Myetatid;
            }
        }


        /// <summary>
        /// Assigning null and then the same entity makes the base handle two entity changes, so the
        /// copied properties are reset from the order. RaisePropertiesChanged then refreshes every
        /// binding.
        /// </summary>
        void ChildViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var en = Entity;
            Entity = null;
            Entity = en;
            this.RaisePropertiesChanged();
        }

        /// <summary>
        /// Only positive ids are written to Entity.siteid. Zero or a negative value still updates
        /// and notifies the property but leaves the entity's site as it was.
        /// </summary>
        public int Mysiteid
        {
            get => _Mysiteid;
            set
            {
                if (_Mysiteid == value)
                    return;
                _Mysiteid = value;
                this.RaisePropertyChanged(x => x.Mysiteid);
                if (_Mysiteid > 0)
                {
                    Entity.siteid = Mysiteid;

                }
            }
        }

        private site selectedsite;

        public site Selectedsite
        {
            get { return selectedsite; }
            set
            {
                if (selectedsite == value)
                    return;
                selectedsite = value;


                this.RaisePropertyChanged(x => x.Selectedsite);

            }
        }
        /// <summary>
        /// Loads the site list on the first read once an entity exists. Before that, the getter
        /// returns null and tries again on the next read. After loading, the list is cached for the
        /// life of the view model.
        /// </summary>
        private List<site> _Lookupsite;
        public List<site> Lookupsite
        {
            get
            {
                if (Entity != null && _Lookupsite == null)
                    _Lookupsite = mycontext.sites.ToList();
                return _Lookupsite;
            }
            set
            {
                if (_Lookupsite == value)
                    return;
                _Lookupsite = value;
                this.RaisePropertyChanged(x => x.Lookupsite);
            }
        }

        /// <summary>
        /// Creates a follow-up document from this order. The string "bl" builds an fbl with detfbl
        /// lines, "facture" builds an ffacture with detffacture lines, and any other string does
        /// nothing. Both paths take only lines with qtetrans &lt; qte and prorate their amounts to
        /// the remaining quantity. They save the header and lines in one transaction, open the new
        /// document in a tab and flag the order as transferred.
        /// </summary>
        [Command]
        public virtual void Transfert(object parameter)
        {
            try
            {
                if (parameter != null)
                {
                    var trans = parameter as string;
                    if (trans != null)
                    {
                        long numb;
                        switch (trans)
                        {
                            case "bl":
                                try
                                {
                                    // The next number for the current year is read from the shared
                                    // context before the write transaction opens.
                                    numb = fbl.Getnumber(mycontext.fbls.AsNoTracking(), DateTime.Now.Year);
                                    var result = detfc.GetProduitInfo(mycontext.detfcs.Where(x => x.fcommandeid == Entity.fcommandeid && x.qtetrans < x.qte));

                                    // Header and lines are written through a separate context
                                    // inside one transaction. A failure rolls both back and shows
                                    // the message.
                                    using (departmentContext dbContext = new departmentContext())
                                    {
                                        try
                                        {
                                            dbContext.Database.BeginTransaction();
                                            // Header totals are copied as they stand on the order,
                                            // and only the lines below are scaled to the remaining
                                            // quantity. netapayer takes totalttc.
                                            fbl dd = new fbl
                                            {
                                                fblnumero = numb,
                                                fbldate = DateTime.Now.Date,
                                                datecreation = DateTime.Now.Date,
                                                fournisseurid = Entity.fournisseurid,
                                                etatblid = 1,
                                                modepieceid = Entity.modepieceid,
                                                fcommandeid = Entity.fcommandeid,
                                                fdevisid = Entity.fdevisid,
                                                siteid = Entity.siteid,
                                                totalbrutht = Entity.totalbrutht,
                                                totalnetht = Entity.totalnetht,
                                                remise = Entity.remise,
                                                totalqte = Entity.totalqte,
                                                vremise = Entity.vremise,
                                                totalttc = Entity.totalttc,
                                                totaltva = Entity.totaltva,
                                                netapayer = Entity.totalttc,
                                                description = Entity.description

                                            };
                                            dbContext.fbls.Add(dd);
                                            // Saving the header first gives dd its generated
                                            // fblid, which the lines need as their link. Getbl
                                            // then reads the saved document by number to supply
                                            // the line date.
                                            dbContext.SaveChanges();
                                            var vfacture = fbl.Getbl(dbContext.fbls, numb);
                                            long idxx = dd.fblid;

                                            // Every amount is multiplied by (qte − qtetrans) /
                                            // qte. For example, qte 10, qtetrans 4, totalht 500
                                            // and vtva 95 give a line with qte 6, totalht 300 and
                                            // vtva 57. Rates, unit prices and discounts are copied
                                            // unchanged, and detfcid links back to the order line.
                                            foreach (var item in result)
                                            {
                                                dbContext.detfbls.Add(
                                                new detfbl
                                                {
                                                    fblid = idxx,
                                                    ordre = item.ordre,
                                                    produitid = item.produitid,
                                                    taxefamilleid = item.taxefamilleid,
                                                    qte = (item.qte - item.qtetrans),
                                                    ht = item.ht,
                                                    ttc = item.ttc,
                                                    totalht = item.totalht * (item.qte - item.qtetrans) / item.qte,
                                                    totalhtnet = item.totalhtnet * (item.qte - item.qtetrans) / item.qte,
                                                    totalttc = item.totalttc * (item.qte - item.qtetrans) / item.qte,
                                                    totalttcnet = item.totalttcnet * (item.qte - item.qtetrans) / item.qte,
                                                    remise = item.remise,
                                                    remise2 = item.remise2,
                                                    tva = item.tva,
                                                    vtva = item.vtva * (item.qte - item.qtetrans) / item.qte,
                                                    taxe1 = item.taxe1,
                                                    vtaxe1 = item.vtaxe1 * (item.qte - item.qtetrans) / item.qte,
                                                    taxe2 = item.taxe2,
                                                    vtaxe2 = item.vtaxe2 * (item.qte - item.qtetrans) / item.qte,
                                                    taxe3 = item.taxe3,
                                                    vtaxe3 = item.vtaxe3 * (item.qte - item.qtetrans) / item.qte,
                                                    taxe4 = item.taxe4,
                                                    vtaxe4 = item.vtaxe4 * (item.qte - item.qtetrans) / item.qte,
                                                    detfcid = item.detfcid,
                                                    siteid = Entity.siteid,
                                                    date = vfacture.fbldate,
                                                    description = item.description


                                                });
                                            }
                                            dbContext.SaveChanges();
                                            dbContext.Database.CommitTransaction();

                                            // The tab key is built from the new id. The view type
                                            // follows saisiegridrow, the same setting that
                                            // EditOrder uses to choose between the grid and the
                                            // navigated detail view.
                                            if (dd.fblid > 0)
                                            {
                                                var documentid = dd.fblid;
                                                var vnomdoc = string.Format("Bon de Reception {0}", documentid);
                                                var nn = vnomdoc;
                                                DevExpress.Mvvm.ViewModel.ViewModelInitInfo param = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Undefined, PrimaryKey = documentid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                                                var tt = fblViewModel.Create(null, param, nn);

                                                tt.ParentViewModel = this;
                                                if (mydbinit.saisiegridrow == true)
                                                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fblwindowView(tt) { DataContext = tt }, string.Format("Bon de Reception N° {0}", dd.fblnumero), nn, null));
                                                else
                                                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fblView() { DataContext = tt }, string.Format("Bon de Reception N° {0}", dd.fblnumero), nn, null));

                                            }
                                            // Set only after the commit succeeds, so a rollback
                                            // leaves the flag as it was.
                                            this.Entity.transfere = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            dbContext.Database.RollbackTransaction();
                                            System.Windows.MessageBox.Show(ex.Message);
                                        }

                                    }


                                }
                                catch (DbException ex)
                                {
                                    // These outer handlers cover failures outside the transaction,
                                    // such as numbering or reading the lines. Both return without
                                    // reaching the break.
                                    System.Windows.MessageBox.Show(ex.Message, "Erreur: " + ex.HResult, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                    return;
                                }
                                catch (Exception ex)
                                {
                                    System.Windows.MessageBox.Show(ex.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                    return;
                                }
                                break;
                            case "facture":
                                try
                                {
                                    // Same flow as the bl case. The number comes from the
                                    // ffactures for the current year, and the header starts with
                                    // etatfactureid 1.
                                    numb = ffacture.Getnumber(mycontext.ffactures.AsNoTracking(), DateTime.Now.Year);
                                    var result = detfc.GetProduitInfo(mycontext.detfcs.Where(x => x.fcommandeid == Entity.fcommandeid && x.qtetrans < x.qte));
                                    using (departmentContext dbContext = new departmentContext())
                                    {
                                        try
                                        {
                                            dbContext.Database.BeginTransaction();

                                            ffacture dd = new ffacture
                                            {
                                                ffacturenumero = numb,
                                                ffacturedate = DateTime.Now.Date,
                                                datecreation = DateTime.Now.Date,
                                                fournisseurid = Entity.fournisseurid,
                                                etatfactureid = 1,
                                                modepieceid = Entity.modepieceid,
                                                fcommandeid = Entity.fcommandeid,
                                                fdevisid = Entity.fdevisid,
                                                siteid = Entity.siteid,
                                                totalbrutht = Entity.totalbrutht,
                                                totalnetht = Entity.totalnetht,
                                                remise = Entity.remise,
                                                totalqte = Entity.totalqte,
                                                vremise = Entity.vremise,
                                                totalttc = Entity.totalttc,
                                                totaltva = Entity.totaltva,
                                                netapayer = Entity.totalttc,
                                                description = Entity.description

                                            };
                                            dbContext.ffactures.Add(dd);
                                            dbContext.SaveChanges();
                                            var vfacture = ffacture.Getfacture(dbContext.ffactures, numb);
                                            long idxx = dd.ffactureid;

                                            foreach (var item in result)
                                            {
                                                dbContext.detffactures.Add(
                                                 new detffacture
                                                 {
                                                     ffactureid = idxx,
                                                     ordre = item.ordre,
                                                     produitid = item.produitid,
                                                     taxefamilleid = item.taxefamilleid,
                                                     qte = (item.qte - item.qtetrans),
                                                     ht = item.ht,
                                                     ttc = item.ttc,
                                                     totalht = item.totalht * (item.qte - item.qtetrans) / item.qte,
                                                     totalhtnet = item.totalhtnet * (item.qte - item.qtetrans) / item.qte,
                                                     totalttc = item.totalttc * (item.qte - item.qtetrans) / item.qte,
                                                     totalttcnet = item.totalttcnet * (item.qte - item.qtetrans) / item.qte,
                                                     remise = item.remise,
                                                     remise2 = item.remise2,
                                                     tva = item.tva,
                                                     vtva = item.vtva * (item.qte - item.qtetrans) / item.qte,
                                                     taxe1 = item.taxe1,
                                                     vtaxe1 = item.vtaxe1 * (item.qte - item.qtetrans) / item.qte,
                                                     taxe2 = item.taxe2,
                                                     vtaxe2 = item.vtaxe2 * (item.qte - item.qtetrans) / item.qte,
                                                     taxe3 = item.taxe3,
                                                     vtaxe3 = item.vtaxe3 * (item.qte - item.qtetrans) / item.qte,
                                                     taxe4 = item.taxe4,
                                                     vtaxe4 = item.vtaxe4 * (item.qte - item.qtetrans) / item.qte,
                                                     detfcid = item.detfcid,
                                                     siteid = Entity.siteid,
                                                     date = vfacture.ffacturedate,
                                                     description = item.description


                                                 });
                                            }
                                            dbContext.SaveChanges();
                                            dbContext.Database.CommitTransaction();

                                            if (dd.ffactureid > 0)
                                            {
                                                var documentid = dd.ffactureid;
                                                var vnomdoc = string.Format("Bon de Reception {0}", documentid);
                                                var nn = vnomdoc;
                                                DevExpress.Mvvm.ViewModel.ViewModelInitInfo param = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Undefined, PrimaryKey = documentid, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                                                var tt = ffactureViewModel.Create(null, param, nn);

                                                tt.ParentViewModel = this;
                                                if (mydbinit.saisiegridrow == true)
                                                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new ffacturewindowView(tt) { DataContext = tt }, string.Format("Facture Achat N° {0}", dd.ffacturenumero), nn, null));
                                                else
                                                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new ffactureView() { DataContext = tt }, string.Format("Facture Achat N° {0}", dd.ffacturenumero), nn, null));

                                            }
                                            this.Entity.transfere = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            dbContext.Database.RollbackTransaction();
                                            System.Windows.MessageBox.Show(ex.Message);
                                        }

                                    }
                                }
                                catch (DbException ex)
                                {
                                    System.Windows.MessageBox.Show(ex.Message, "Erreur: " + ex.HResult, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                    return;
                                }
                                catch (Exception ex)
                                {
                                    System.Windows.MessageBox.Show(ex.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                                    return;
                                }
                                break;
                            default:
                                break;
                        }

                    }

                }

            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Pushes the selected supplier, state and mode objects into Entity before the base save. A
        /// null selection leaves the existing field as it is. For a new order it also takes the
        /// supplier's currency when none is chosen, stamps the workstation site and user, and
        /// assigns the next number. The base save runs even if these steps throw.
        /// </summary>
        protected override bool SaveCore()
        {
            try
            {
                if (Selectedfournisseur != null)
                {
                    Entity.fournisseurid = Selectedfournisseur.fournisseurid;
                }
                if (Selectedetat != null)
                {
                    Entity.etatcommandeid = Selectedetat.etatcommandeid;
                }
                if (Selectedmode != null)
                {
                    Entity.modepieceid = Selectedmode.modepieceid;
                }

                if (this.IsNew())
                {
                    if (Selecteddevise == null)
                    {
                        if (Selectedfournisseur != null && Selectedfournisseur.deviseid.HasValue)
                            Entity.deviseid = Selectedfournisseur.deviseid;
                    }
                    Entity.siteid = mydbinit.mysite.siteid;
                    Entity.userid = mydbinit.userid;
                    // The number is computed for the year of fcommandedate, so that date must be
                    // set before the first save.
                    Entity.fcommandenumero = fcommande.Getnumber(mycontext.fcommandes.AsNoTracking(), Entity.fcommandedate.Year);

                }


            }
            catch (Exception ex)
            {

            }

            return base.SaveCore();
        }
        /// <summary>
        /// Runs once the view has loaded. Loadedcommande is set before EditOrder(0) because
        /// EditOrder returns at once while the flag is false. A new order gets the flag from the
        /// final assignment without loading any details.
        /// </summary>
        [Command]
        public void ViewLoaded()
        {
            try
            {
                if (IsNew() == false)
                {
                    Loadedcommande = true;
                    EditOrder(0);
                }
            }
            catch (Exception ex)
            {
            }
            Loadedcommande = true;

        }

        /// <summary>
        /// Each flag records that its tab has already been filled, and EditOrder checks them so
        /// each tab loads once. Rr_Closed and OnEntityChanged clear Loadeddetail to force a reload.
        /// </summary>
        public bool Loadeddetail { get; set; }
        public bool Loadedcommande { get; set; }
        public bool Loadedpiece { get; set; }
        bool Loadednote { get; set; }
        /// <summary>
        /// Fills a tab the first time it is chosen, and the parameter must be a boxed int. Case 0
        /// either rebuilds the in-place grid or navigates the detail frame. Cases 4 and 5 navigate
        /// their own frames. All of them pass the order id and the supplier. A new or missing
        /// entity returns without setting the flag, so the tab loads after the first save. A
        /// non-int parameter ends in the catch with no message.
        /// </summary>
        [Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {
                if (!Loadedcommande)
                {
                    return;
                }
                if (parameter != null)
                {
                    int vv = (int)parameter;
                    switch (vv)
                    {
                        case 0://item/group
                            if (Loadeddetail == false)
                            {
                                if (this == null || Entity == null || IsNew()) { return; }
                                if (mydbinit.saisiegridrow == true)
                                {
                                    remplirgriddet();
                                    Loadeddetail = true;
                                }
                                else
                                {
                                    // Navigates by view name with a parameter dictionary.
                                    // myrefreshTab sends the same keys, so the two must change
                                    // together.
                                    var nav = this.GetService<DevExpress.Mvvm.INavigationService>("dxFrameNavigationServicedetail");
                                    Dictionary<string, object> dici = new Dictionary<string, object>();
                                    dici.Add("typeid", 13);
                                    dici.Add("documentid", Entity.fcommandeid);
                                    dici.Add("fournisseurid", Entity.fournisseurid);
                                    dici.Add("date", Entity.fcommandedate);
                                    dici.Add("siteid", Entity.siteid);
                                    nav.Navigate("detailffactureView", dici, this);
                                    Loadeddetail = true;
                                }
                            }
                            break;
                        case 4://pieces jointe
                            if (Loadedpiece == false)
                            {
                                if (this == null || Entity == null || IsNew()) return;
                                var nav = this.GetService<DevExpress.Mvvm.INavigationService>("dxFrameNavigationpiece");
                                Dictionary<string, object> dici = new Dictionary<string, object>();
                                dici.Add("typeid", 13);
                                dici.Add("documentid", Entity.fcommandeid);
                                dici.Add("fournisseurid", Entity.fournisseurid);
                                nav.Navigate("piecejointeView", dici, this);
                                Loadedpiece = true;
                            }
                            break;
                        case 5://Note
                            if (Loadednote == false)
                            {
                                if (this == null || Entity == null || IsNew()) return;
                                var nav = this.GetService<DevExpress.Mvvm.INavigationService>("dxFrameNavigationnote");
                                Dictionary<string, object> dici = new Dictionary<string, object>();
                                dici.Add("typeid", 13);
                                dici.Add("documentid", Entity.fcommandeid);
                                dici.Add("fournisseurid", Entity.fournisseurid);
                                nav.Navigate("noteView", dici, this);
                                Loadednote = true;
                            }
                            break;
                        default:
                            break;
                    }
                }


            }
            catch (Exception ex)
            {

            }

        }

        /// <summary>
        /// Supplier balance and due figure shown beside the order. These properties are not
        /// virtual, so they are raised by hand wherever they are set.
        /// </summary>
        public decimal MySolde { get; set; }
        public decimal MyEcheance { get; set; }
        private long myfournisseurid;


        /// <summary>
        /// Each real change to a positive id reads that supplier without tracking and copies its
        /// solde and echeance. Zero, or an id with no supplier, leaves the previous figures.
        /// </summary>
        public long Myfournisseurid
        {
            get => myfournisseurid;
            set
            {
                if (myfournisseurid == value)
                    return;
                myfournisseurid = value;
                this.RaisePropertyChanged(x => x.Myfournisseurid);
                if (Myfournisseurid > 0)
                {
                    var myfourn = mycontext.fournisseurs.AsNoTracking().Where(x => x.fournisseurid == Myfournisseurid).FirstOrDefault();
                    if (myfourn != null)
                    {
                        this.MySolde = myfourn.solde;
                        this.RaisePropertyChanged(x => x.MySolde);

                        this.MyEcheance = myfourn.echeance;
                        this.RaisePropertyChanged(x => x.MyEcheance);
                    }

                }
            }
        }

        private object selectedfournisseur2;

        /// <summary>
        /// Receives the raw selection of an asynchronous lookup, which arrives as a
        /// ReadonlyThreadSafeProxyForObjectFromAnotherThread. Its OriginalRow is cast to
        /// fournisseur and stored in Selectedfournisseur, which SaveCore reads. Any other non-null
        /// type makes the cast throw. The change is raised even when the value is the same.
        /// </summary>
        public object Selectedfournisseur2
        {
            get { return selectedfournisseur2; }
            set
            {
                if (selectedfournisseur2 != value)
                {
                    selectedfournisseur2 = value;
                }
                this.RaisePropertyChanged(x => x.Selectedfournisseur2);
                if (value != null)
                {
                    ReadonlyThreadSafeProxyForObjectFromAnotherThread proxy = (ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                    if (proxy.OriginalRow != null)
                        Selectedfournisseur = (fournisseur)proxy.OriginalRow;
                    else
                        Selectedfournisseur = null;

                }
                else
                {
                    // Here value is null, so this clears Selectedfournisseur whenever one is set.
                    if (Selectedfournisseur != value)
                    {
                        Selectedfournisseur = null;
                    }
                }
            }
        }

        private fournisseur selectedfournisseur;

        public fournisseur Selectedfournisseur
        {
            get { return selectedfournisseur; }
            set
            {
                if (selectedfournisseur == value)
                    return;
                selectedfournisseur = value;


                this.RaisePropertyChanged(x => x.Selectedfournisseur);

            }
        }
        private System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.produitsview> _LookUpproduits;
        private modepiece selectedmode;

        public modepiece Selectedmode
        {
            get { return selectedmode; }
            set
            {
                if (selectedmode == value)
                    return;
                selectedmode = value;


                this.RaisePropertyChanged(x => x.Selectedmode);

            }
        }

        private etatcommande selectedetat;

        public etatcommande Selectedetat
        {
            get { return selectedetat; }
            set
            {
                if (selectedetat == value)
                    return;
                selectedetat = value;


                this.RaisePropertyChanged(x => x.Selectedetat);

            }
        }

        private int? mymodalitereglementid;


        /// <summary>
        /// Compares both the value and HasValue, so null and 0 count as different. Going from null
        /// to 0, the GetValueOrDefault values match but HasValue differs, so the setter goes on and
        /// writes 0 into Entity.
        /// </summary>
        public int? Mymodalitereglementid
        {
            get => mymodalitereglementid;
            set
            {
                if (mymodalitereglementid.GetValueOrDefault() == value.GetValueOrDefault() && mymodalitereglementid.HasValue == value.HasValue)
                    return;
                mymodalitereglementid = value;
                this.RaisePropertyChanged(x => x.Mymodalitereglementid);
                Entity.modalitereglementid = Mymodalitereglementid;
            }
        }

        private List<modalitereglement> _Lookupmodalitereglements;
        /// <summary>
        /// Loaded once without tracking on the first read and then cached. Unlike Lookupsite, it
        /// does not wait for an entity.
        /// </summary>
        public List<modalitereglement> Lookupmodalitereglements
        {
            get
            {
                if (_Lookupmodalitereglements == null)
                    _Lookupmodalitereglements = mycontext.modalitereglements.AsNoTracking().ToList();
                return _Lookupmodalitereglements;
            }
            set
            {
                if (_Lookupmodalitereglements == value)
                    return;
                _Lookupmodalitereglements = value;
                this.RaisePropertyChanged(x => x.Lookupmodalitereglements);
            }
        }

        /// <summary>
        /// The lookups for mode, state, supplier and currency all come from the DevExpress lookup
        /// helper over the unit of work's collections, with no filter passed.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.modepiece> Lookupmode
        {
            get
            {
                return this.GetLookUpEntitiesViewModel((fcommandeViewModel x) => x.Lookupmode, x => x.modepieces, null);
            }
        }

        public IEntitiesViewModel<Galvalia.Model.etatcommande> Lookupetat
        {
            get
            {
                return this.GetLookUpEntitiesViewModel((fcommandeViewModel x) => x.Lookupetat, x => x.etatcommandes, null);
            }
        }
        public IEntitiesViewModel<Galvalia.Model.fournisseur> LookUpfournisseurs
        {
            get
            {
                return this.GetLookUpEntitiesViewModel((fcommandeViewModel x) => x.LookUpfournisseurs, x => x.fournisseurs, null);
            }
        }
        /// <summary>
        /// Opens an existing product or supplier document by id through the document manager. The
        /// argument must be FindCommandParameters. A null argument, a zero id or an unknown model
        /// name does nothing, and an argument of another type ends in the catch.
        /// </summary>
        public void EditDocument(object arg)
        {
            try
            {
                if (arg == null) { return; }
                var me = arg as FindCommandParametersConverter.FindCommandParameters;
                if (me.Myid == 0) { return; }
                switch (me.Mymodel)
                {
                    case "produit":
                        this.DocumentManagerService.ShowExistingEntityDocument<Galvalia.Model.produit, long>(this, me.Myid);
                        break;
                    case "fournisseur":
                        this.DocumentManagerService.ShowExistingEntityDocument<Galvalia.Model.fournisseur, long>(this, me.Myid);
                        break;
                }
            }
            catch (Exception ex)
            {
            }
        }


        /// <summary>
        /// Opens a blank editor tab for a product, a supplier or a new order, with this view model
        /// as parent. The tab key joins a prefix with today's long date text. The "fcommande" case
        /// first calls MyClose on this document and then opens a fresh fcommandeViewModel.
        /// </summary>
        public void CreateDocument(object arg)
        {
            try
            {
                string myidtab = "produitViewNew";
                DevExpress.Mvvm.ViewModel.ViewModelInitInfo param = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Undefined, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                var cc = arg as string;
                if (cc != null)
                {
                    switch (cc)
                    {
                        case "produit":
                            param = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Undefined, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                            myidtab = "produitViewNew" + System.DateTime.Now.ToLongDateString();
                            var produitvm = ProduitViewModel.Create(null, param, myidtab, null, 1, false);
                            produitvm.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new produitView(0) { DataContext = produitvm }, "Nouveau Produit", myidtab, null));
                            break;
                        case "fournisseur":
                            param = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Undefined, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                            myidtab = "fournisseurViewNew" + System.DateTime.Now.ToLongDateString();
                            var fournisseurvm = fournisseurViewModel.Create(null, param, myidtab);
                            fournisseurvm.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new fournisseurView(0) { DataContext = fournisseurvm }, "Nouveau Fournisseur", myidtab, null));

                            break;
                        case "fcommande":
                            MyClose();
                            param = new ViewModelInitInfo() { UnitOfWorkPolicy = UnitOfWorkPolicy.Undefined, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                            myidtab = "fcommandeViewNew" + System.DateTime.Now.ToLongDateString();
                            var commandevm = fcommandeViewModel.Create(null, param, myidtab);
                            commandevm.ParentViewModel = this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Galvalia.Views.fcommandeView() { DataContext = commandevm }, "Nouveau Commande Achat", myidtab, null));

                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        public IEntitiesViewModel<Galvalia.Model.devise> Lookupdevises
        {
            get
            {
                return this.GetLookUpEntitiesViewModel((fcommandeViewModel x) => x.Lookupdevises, x => x.devises, null);
            }
        }
        private devise selecteddevise;

        public devise Selecteddevise
        {
            get { return selecteddevise; }
            set
            {
                if (selecteddevise == value)
                    return;
                selecteddevise = value;


                this.RaisePropertyChanged(x => x.Selecteddevise);

            }
        }

        /// <summary>
        /// Prints the loaded order through mycalcul.PrintMyfcommande. It passes true for the
        /// fcommande_sansprix key and false for fcommande, and any other key prints nothing. A null
        /// argument throws on ToString and is reported like any print error.
        /// </summary>
        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                if (Entity == null) return;
                switch (obj.ToString())
                {
                    case "fcommande":
                        mycalcul.PrintMyfcommande(this.Entity, false);
                        break;
                    case "fcommande_sansprix":
                        mycalcul.PrintMyfcommande(this.Entity, true);
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
        }
        departmentContext _context;

        /// <summary>
        /// Lazily creates one context that lives as long as the view model and serves the lookups
        /// and reads. Writes in this file open their own contexts, and most reads here use
        /// AsNoTracking so they see those writes.
        /// </summary>
        protected departmentContext mycontext
        {
            get
            {
                if (_context == null)
                {
                    _context = new departmentContext();
                }
                return _context;
            }
            set
            {
                _context = value;
                RaisePropertyChanged(x => x.mycontext);
            }
        }

        /// <summary>
        /// Opens the email window modally with the order id, a title and subject built from the
        /// number, and the supplier. Closing it goes through Rr_Closed, which reloads the order and
        /// the detail tab.
        /// </summary>
        [Command]
        public void SendEmail()
        {
            try
            {
                Views.masteremail rr = new Views.masteremail();
                var vv = new Views.masteremailViewModel(rr);
                Dictionary<string, object> dici = new Dictionary<string, object>();
                dici.Add("documentid", this.Entity.fcommandeid);
                dici.Add("Mytitle", "Envoi Email BC Achat N° : " + this.Entity.fcommandenumero);
                dici.Add("typeid", 13);
                dici.Add("Myobjet", "BC N° : " + this.Entity.fcommandenumero);
                dici.Add("fournisseurid", this.Entity.fournisseurid);
                vv.getparams(dici);
                rr.DataContext = vv;
                rr.Closed += Rr_Closed;
                rr.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Opens the history window for one product, this order and the current supplier. The
        /// product must be in LookUpproduits, which supplies its label. A null id or a product not
        /// in the list returns without opening anything.
        /// </summary>
        [Command]
        public void ShowMyJournal(long? prid = null)
        {
            try
            {
                if (prid == null) return;
                var selprod = LookUpproduits.Where(x => x.produitid == prid).FirstOrDefault();
                if (selprod == null) return;
                Views.historiqueproduitView rr = new Views.historiqueproduitView(null);
                Dictionary<string, object> dici = new Dictionary<string, object>();
                dici.Add("documentid", this.Entity.fcommandeid);
                dici.Add("typeid", 13);
                dici.Add("Mytitle", "Historique Achat : " + selprod.produitlibelle);
                dici.Add("prodid", prid);
                dici.Add("fournisseurid", Myfournisseurid);
                rr.getparams(dici);
                rr.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }

        public bool Nochangemodestock { get; set; }

        /// <summary>
        /// Gathers the order's totals and discount and opens the discount window with them. When a
        /// discount is set, the gross amount with tax is the sum of the lines' totalttc. Otherwise
        /// it equals totalttc. For example, lines summing to 1190 with a totalttc of 1071 give
        /// Myvremisettc = 119. Myinittimbre stays 0 here, so it adds nothing. An order numbered 0
        /// opens no window.
        /// </summary>
        [Command]
        public void ShowMasterremise()
        {
            try
            {
                long Mynum = 0;
                decimal Myinitnet = 0;
                decimal Myinitbrutnet = 0;
                decimal Myinithtnet = 0;
                decimal Myinittimbre = 0;
                decimal Myinitpremise = 0;
                decimal Myinitvremise = 0;
                decimal Myvremisettc = 0;
                string libtype = null;
                decimal Myinitht = 0;
                var tt = Entity;
                Mynum = tt.fcommandenumero;
                Myinitnet = tt.totalttc;
                Myinithtnet = tt.totalnetht;
                Myinitpremise = tt.remise;
                Myinitvremise = tt.vremise;
                Myinitht = tt.totalbrutht;
                // The query is only built here. Sum runs it only when a discount exists.
                var tk = mycontext.detfcs.AsNoTracking().Where(x => x.fcommandeid == Entity.fcommandeid);
                if (Myinitpremise > 0)
                {
                    Myinitbrutnet = tk.Sum(x => x.totalttc) + Myinittimbre;
                }
                else
                {
                    Myinitbrutnet = Myinitnet;
                }
                Myvremisettc = Myinitbrutnet - Myinitnet - Myinittimbre;

                libtype = "Commande ";

                if (Mynum == 0) return;
                Views.masterremise rr = new Views.masterremise();
                var vv = new Views.masterremiseViewModel(rr);
                Dictionary<string, object> dici = new Dictionary<string, object>();
                dici.Add("documentid", this.Entity.fcommandeid);

                dici.Add("Mytitle", libtype + " Achat N° : " + Mynum);
                dici.Add("Myinitnet", Myinitnet);
                dici.Add("Myinitbrutnet", Myinitbrutnet);
                dici.Add("Myinithtnet", Myinithtnet);
                dici.Add("Myinitpremise", Myinitpremise);
                dici.Add("Myinitvremise", Myinitvremise);
                dici.Add("Myvremisettc", Myvremisettc);
                dici.Add("typeid", 13);
                dici.Add("Myinittimbre", Myinittimbre);
                dici.Add("Myinitht", Myinitht);

                vv.getparams(dici);
                rr.DataContext = vv;
                rr.Closed += Rr_Closed;
                rr.ShowDialog();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Shared close handler for the email and discount windows. It reloads the order, then
        /// clears Loadeddetail so that EditOrder(0) rebuilds the detail tab with any amounts the
        /// window changed.
        /// </summary>
        private void Rr_Closed(object sender, EventArgs e)
        {
            try
            {
                myrefresh();
                Loadeddetail = false;
                EditOrder(0);
            }
            catch (Exception ex)
            {
            }
        }
        private long? _Myproduitid;

        /// <summary>
        /// Uses the same nullable comparison as Mymodalitereglementid. It only notifies and is not
        /// written into Entity.
        /// </summary>
        public long? Myproduitid
        {
            get => _Myproduitid;
            set
            {
                if (_Myproduitid.GetValueOrDefault() == value.GetValueOrDefault() && _Myproduitid.HasValue == value.HasValue)
                    return;
                _Myproduitid = value;
                this.RaisePropertyChanged(x => x.Myproduitid);
            }
        }

        private bool _Isedit;

        /// <summary>
        /// The getter recomputes the value from IsNew on every read, so a value passed to the
        /// setter lasts only until the next read.
        /// </summary>
        public bool Isedit
        {
            get
            {
                _Isedit = !this.IsNew();
                return _Isedit;
            }
            set
            {
                if (_Isedit == value)
                    return;
                _Isedit = value;
                this.RaisePropertyChanged(x => x.Isedit);
            }
        }

        /// <summary>
        /// Close handler for the multi-entry window opened by getproduitbyid. It reloads both the
        /// order and the grid from the database.
        /// </summary>
        private void Me_Closed(object sender, EventArgs e)
        {
            try
            {
                myrefresh();
                remplirgriddet();

            }
            catch (Exception ex)
            {
            }


        }

        /// <summary>
        /// Returns qtestock + qtestock2 from the first stock row for the product at the current
        /// site, optionally narrowed to a second product id. For example, 5 and 2 give 7. No row,
        /// or a query error, gives 0.
        /// </summary>
        private decimal getstockbyid(long id, long? id2 = null)
        {
            try
            {
                var mt = mycontext.stocks.AsNoTracking().Where(x => x.produitid == id && x.siteid == Mysiteid && (id2 != null ? x.produit2id == (long)id2 : true)).FirstOrDefault();
                if (mt != null)
                {
                    return mt.qtestock + mt.qtestock2;
                }
            }
            catch (Exception ex)
            {
            }
            return 0;
        }
        public produitsview SelectedProduct { get; set; }
        /// <summary>
        /// Fills a detail row from the product chosen in the grid. The in modifier only stops the
        /// reference from being reassigned, so the row's fields are still changed. With
        /// Istaillecouleur on, it opens the multi-entry window and leaves the row untouched. An id
        /// not found in LookUpproduits clears the row's fields and Myproduitid.
        /// </summary>
        public void getproduitbyid(long? id, in Detailvente vv)
        {
            try
            {
                if (vv == null)
                    return;
                var ddj = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();
                if (ddj != null)
                {
                    if (mydbinit.Istaillecouleur)
                    {
                        var Wndw = new Views.editmultiple(Entity.fcommandedate, 15, ddj.produitid, this.Entity.fcommandeid, true, true, Mysiteid, null, 0, ddj);
                        Wndw.Closed += Me_Closed;
                        Wndw.ShowDialog();

                        return;

                    }

                    SelectedProduct = ddj;
                    this.Myproduitid = ddj.produitid;
                    vv.produitid = Myproduitid;
                    vv.libelle = ddj.produitlibelle;
                    vv.code = ddj.produitcode;
                    vv.reference = ddj.reference;
                    vv.dc = ddj.dcachat;
                    vv.fodec = ddj.fodecachat;
                    vv.tva = ddj.tvaachat;

                    vv.prixht = ddj.ht_achat;
                    vv.remise = ddj.remise_achat;
                    vv.remise2 = 0;
                    vv.remise3 = 0;

                    // dcachat and fodecachat are added together, and VAT is compounded on top.
                    // Take ht_achat 100, dcachat 1, fodecachat 1, tvaachat 19 and remise_achat 10.
                    // Then prixttc = 100 × 1.02 × 1.19 = 121.38, totalhtnet = 90 and totalttcnet =
                    // 90 × 1.02 × 1.19 = 109.242.
                    vv.prixttc = ddj.ht_achat * (1 + (ddj.dcachat + ddj.fodecachat) / 100) * (1 + (ddj.tvaachat / 100));
                    vv.taxefamilleid = ddj.taxefamilleid;
                    // A new row starts at quantity 1, so each total equals its unit price.
                    vv.qte = 1;
                    vv.totalht = ddj.ht_achat;
                    vv.totalhtnet = vv.totalht * (1 - (ddj.remise_achat / 100));
                    vv.totalttc = vv.prixttc;
                    vv.totalttcnet = ddj.ht_achat * (1 - (ddj.remise_achat / 100)) * (1 + (ddj.dcachat + ddj.fodecachat) / 100) * (1 + (ddj.tvaachat / 100));
                    // Stock is read for the product alone, with no second product id.
                    vv.qtestock = getstockbyid(ddj.produitid);
                    vv.prixttcnet = vv.totalttcnet;

                }
                else
                {
                    Myproduitid = null;
                    vv.produitid = null;
                    vv.libelle = "";
                    vv.code = "";
                    vv.reference = "";
                    vv.dc = 0;
                    vv.fodec = 0;
                    vv.tva = 0;
                    vv.prixht = 0;
                    vv.remise = 0;
                    vv.remise2 = 0;
                    vv.remise3 = 0;
                    vv.prixttc = 0;
                    vv.taxefamilleid = 0;

                    vv.totalht = 0;
                    vv.totalhtnet = 0;
                    vv.totalttc = 0;
                    vv.totalttcnet = 0;
                    vv.qtestock = 0;
                    vv.prixttcnet = 0;

                }
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Resolves typed text to a product by a case-insensitive match on code, reference or
        /// barcode2, or on the id when the text parses as a long. For example, "00123" also matches
        /// produitid 123. The first match in code order wins. Only Myproduitid changes, and empty
        /// text or no match sets it to null.
        /// </summary>
        public void setproduitbycode(string code)
        {
            try
            {
                if (string.IsNullOrEmpty(code))
                {
                    Myproduitid = null;
                    return;
                }
                else
                {
                    bool conversionResult = long.TryParse(code, out long result);
                    var ddj = LookUpproduits.Where
                   (
                       x => (x.produitcode.ToLower() == code.ToLower()) || (x.reference != null && x.reference.ToLower() == code.ToLower())
                       || (x.barcode2 != null && x.barcode2.ToLower() == code.ToLower())
                       || (conversionResult ? x.produitid == result : false)
                   ).FirstOrDefault();
                    if (ddj != null)
                    {
                        this.Myproduitid = ddj.produitid;
                    }
                    else
                    {
                        Myproduitid = null;
                    }
                }
            }

            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Loads the purchasable products (isachat) in code order on the first read and keeps them.
        /// The product searches in this file all use this cached list, and remplirproduit replaces
        /// it with a fresh query.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.produitsview> LookUpproduits
        {

            get
            {
                if (_LookUpproduits == null)
                {
                    var nn = mycontext.produitsviews.AsNoTracking().Where(x => x.isachat == true).OrderBy(v => v.produitcode);
                    _LookUpproduits = new System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.produitsview>(nn);
                }

                return _LookUpproduits;
            }
            set
            {
                if (_LookUpproduits == value)
                    return;
                _LookUpproduits = value;
                this.RaisePropertyChanged(x => x.LookUpproduits);
            }
        }
        /// <summary>
        /// Queries the purchasable products again and replaces the cached list, so products added
        /// since the first read become findable.
        /// </summary>
        public void remplirproduit()
        {
            try
            {
                var nn = mycontext.produitsviews.AsNoTracking().Where(x => x.isachat == true).OrderBy(v => v.produitcode);
                LookUpproduits = new System.Collections.ObjectModel.ObservableCollection<Galvalia.Model.produitsview>(nn);
                this.RaisePropertyChanged(x => x.LookUpproduits);

            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Deletes one detail line by id. When prodidparent is above zero, it deletes that line
        /// together with every line of this order whose product is prodidparent. It runs in its own
        /// transaction, and a failure rolls back. Either way, the grid and the order are reloaded.
        /// </summary>
        public void deleterowdet(long id,long prodidparent=0)
        {
            try
            {
                using (departmentContext dbtemp = new departmentContext())
                {
                    try
                    {
                        dbtemp.Database.BeginTransaction();
                        if(prodidparent>0)
                            dbtemp.Database.ExecuteSqlRaw("delete from detfcs where fcommandeid={0} and (detfcid={1} or produitid={2})", Entity.fcommandeid, id, prodidparent);
                        else
                            dbtemp.Database.ExecuteSqlRaw("delete from detfcs where fcommandeid={0} and detfcid={1}", Entity.fcommandeid, id);

                        dbtemp.SaveChanges();
                        dbtemp.Database.CommitTransaction();

                    }
                    catch (Exception ex)
                    {
                        dbtemp.Database.RollbackTransaction();
                    }
                }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Stores a grid row as a new detfc line. When quantity grouping is on and moderegroupeqte
        /// is not 1, a saved line with the same product is offered for merging instead. On
        /// confirmation, that line's quantity and totals are updated through editrowdet. In either
        /// answer, the grid is reloaded and no new line is written.
        /// </summary>
        public void addrowdet(Detailvente rr)
        {
            try
            {
                var SelectedProduct = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                if (mydbinit.isregroupeqte == true)
                {
                    if (mydbinit.moderegroupeqte != 1)
                    {
                        var ms = _Listedets.Where(x => x.produitid == SelectedProduct.produitid && x.id != null).FirstOrDefault();
                        if (ms != null)
                        {

                            if ((DXMessageBox.Show("Confirmation", "Article existe déja Voulez vous Continuer ?", MessageBoxButton.YesNo) == MessageBoxResult.Yes))
                            {
                                // Discounts cascade. Adding 3 to a qte of 2 gives 5, and at prixht
                                // 100 that is a totalht of 500. With remise 10, remise2 5 and
                                // remise3 0, totalhtnet = 500 × 0.9 × 0.95 = 427.5.
                                ms.qte += rr.qte;
                                ms.totalht = ms.qte * ms.prixht;
                                ms.totalhtnet = ms.totalht * (1 - ms.remise / 100) * (1 - ms.remise2 / 100) * (1 - ms.remise3 / 100);
                                ms.totalttc = ms.prixttc * ms.qte;
                                ms.totalttcnet = ms.totalttc * (1 - ms.remise / 100) * (1 - ms.remise2 / 100) * (1 - ms.remise3 / 100);
                                ms.prixttcnet = ms.prixttc * (1 - ms.remise / 100) * (1 - ms.remise2 / 100) * (1 - ms.remise3 / 100);
                                editrowdet(ms);
                            }
                            else
                            {
                                remplirgriddet();

                                return;
                            }
                            remplirgriddet();
                            return;
                        }
                    }
                }
                using (departmentContext dbtemp = new departmentContext())
                {
                    try
                    {
                        // The VAT amount is taken on the net total raised by both taxes. With
                        // totalhtnet 90, dc 1, fodec 1 and tva 19, this gives 90 × 1.02 × 0.19 =
                        // 17.442, and taxe1 = taxe2 = 0.9.
                        decimal tax = rr.totalhtnet * (1 + ((rr.dc + rr.fodec) / 100)) * (rr.tva / 100);
                        decimal taxe1 = rr.totalhtnet * (rr.dc / 100);
                        decimal taxe2 = rr.totalhtnet * (rr.fodec / 100);
                        // remplirgriddet orders _Listedets by ordre descending, so the first row
                        // holds the highest value. The new line goes one above it, or gets 1 when
                        // the list is empty.
                        var tobj = _Listedets.FirstOrDefault();
                        int ii = 1;
                        if (tobj != null)
                        {
                            ii = tobj.ordre + 1;
                        }
                        // produitid is cast from a nullable, so a row without a product throws
                        // here. Nothing is saved, and the grid is still reloaded afterwards.
                        dbtemp.detfcs.Add(new detfc
                        {
                            fcommandeid = this.Entity.fcommandeid,
                            produitid = (long)rr.produitid,
                            produit2id = rr.produit2id,
                            taxefamilleid = rr.taxefamilleid,
                            qte = rr.qte,
                            ht = rr.prixht,
                            ttc = rr.prixttc,
                            totalht = rr.totalht,
                            totalhtnet = rr.totalhtnet,
                            totalttc = rr.totalttc,
                            totalttcnet = rr.totalttcnet,
                            remise = rr.remise,
                            remise2 = rr.remise2,
                            remise3 = rr.remise3,
                            tva = rr.tva,
                            vtva = tax,
                            taxe1 = rr.dc,
                            vtaxe1 = taxe1,
                            taxe2 = rr.fodec,
                            vtaxe2 = taxe2,
                            siteid = Mysiteid,
                            date = Entity.fcommandedate,
                            description = rr.description,
                            ordre = ii,
                            prodid = rr.prodid,
                            modestock=Entity.modestock

                        });
                        dbtemp.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                    }
                }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Writes the edited grid row back to its detfc line, matched by id and by this order. A
        /// row not found there changes nothing. Tax amounts are recomputed with the same formulas
        /// as in addrowdet. Afterwards only the order is reloaded, and the grid keeps the edited
        /// row object.
        /// </summary>
        public void editrowdet(Detailvente rr)
        {
            try
            {
                using (departmentContext dbtemp = new departmentContext())
                {
                    try
                    {
                        decimal tax = rr.totalhtnet * (1 + ((rr.dc + rr.fodec) / 100)) * (rr.tva / 100);
                        decimal taxe1 = rr.totalhtnet * (rr.dc / 100);
                        decimal taxe2 = rr.totalhtnet * (rr.fodec / 100);

                        var tobj = dbtemp.detfcs.Where(x => x.detfcid == rr.id && x.fcommandeid == this.Entity.fcommandeid).FirstOrDefault();
                        if (tobj != null)
                        {
                            tobj.vtva = tax;
                            tobj.vtaxe1 = taxe1;
                            tobj.vtaxe2 = taxe2;
                            tobj.qte = rr.qte;
                            tobj.ht = rr.prixht;
                            tobj.ttc = rr.prixttc;
                            tobj.totalht = rr.totalht;
                            tobj.totalhtnet = rr.totalhtnet;
                            tobj.totalttc = rr.totalttc;
                            tobj.totalttcnet = rr.totalttcnet;
                            tobj.ttcnet = rr.prixttcnet;
                            tobj.remise = rr.remise;
                            tobj.remise2 = rr.remise2;
                            tobj.remise3 = rr.remise3;
                            tobj.remiseglobal = rr.remiseg;
                            tobj.description = rr.description;

                            // Attach plus Modified marks every column for update, not just the
                            // ones that changed.
                            dbtemp.detfcs.Attach(tobj);
                            dbtemp.Entry(tobj).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            dbtemp.SaveChanges();

                        }


                    }
                    catch (Exception ex)
                    {
                    }
                }
                myrefresh();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Renumbers the saved lines so that their ordre matches the grid's current sequence: the
        /// first row gets the row count and the last gets 1. For example, rows with ordre 7, 4 and
        /// 2 become 3, 2 and 1, which keeps the descending display unchanged. An empty list returns
        /// at once, and errors roll back the renumbering.
        /// </summary>
        public void Rorder(int Mytypeid)
        {
            try
            {
                if (_Listedets.Any() == false) return;
                using (departmentContext dbContext = new departmentContext())
                {
                    try
                    {
                        int max = _Listedets.Count();
                        dbContext.Database.BeginTransaction();
                        foreach (var item in _Listedets)
                        {
                            dbContext.Database.ExecuteSqlRaw("update detfcs set ordre={0} where detfcid={1} ", max, item.id);
                            max = max - 1;
                        }

                        dbContext.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        dbContext.Database.RollbackTransaction();
                    }
                }


                remplirgriddet();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, "", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                return;
            }


        }


        /// <summary>
        /// Rows shown in the in-place detail grid. Each new collection assigned here notifies the
        /// view.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<Detailvente> Listedets
        {
            get
            {
                return _Listedets;
            }
            set
            {
                if (_Listedets == value)
                    return;
                _Listedets = value;
                this.RaisePropertyChanged(x => x.Listedets);
            }
        }

        private System.Collections.ObjectModel.ObservableCollection<Detailvente> _Listedets;

        /// <summary>
        /// Clears the grid first, so a new order shows an empty list. For a saved order it then
        /// loads the lines from detfcviews, highest ordre first, and converts them through
        /// Detailvente.GetInfofc in the configured display mode. addrowdet and Rorder depend on
        /// this descending order. On error, the grid stays empty.
        /// </summary>
        public void remplirgriddet()
        {
            try
            {


                Listedets = new System.Collections.ObjectModel.ObservableCollection<Detailvente>();
                if (IsNew() == true) return;

                Listedets = new System.Collections.ObjectModel.ObservableCollection<Detailvente>(
                    Detailvente.GetInfofc(mycontext.detfcviews.AsNoTracking().Where(x => x.documentid == Entity.fcommandeid)
                    .OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));
            }
            catch (Exception ex)
            {
            }
        }

    }
}
