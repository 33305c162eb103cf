/*
 * Edits one cbr record and its detcbrs lines on top of the DevExpress single-object view model,
 * which loads and saves the header through its unit of work. Line actions follow a fixed order:
 * addrowdet, editrowdet, deleterowdet, Updateprix and the recalcul methods change detcbrs outside
 * that unit of work, then call remplirgriddet to re-read the lines and myrefresh to reload the
 * header. OnEntityChanged copies the loaded header into the Myxxx properties, whose setters write
 * back to Entity. It also compares mode, client and site with the values kept from the previous
 * load to choose which recalculation to run. getproduitbyid prefills a new line from client
 * discounts, VerifPromo, the tariff rules and the payment-mode tax flags. Transfert and
 * createfacture copy the slip and its open lines into a cavoir and open it in a new tab.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Navigation;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.ViewModel;
using Galvalia.Common;
using Galvalia.departmentContextDataModel;
using Galvalia.Model;
using Galvalia.Views;
using Microsoft.EntityFrameworkCore;
using Frame = System.Windows.Controls.Frame;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Editing screen for one customer return slip (cbr). Lines are written straight to detcbrs
    /// through short-lived contexts and raw SQL, so after each change the header is reloaded
    /// through myrefresh to pick up totals computed in the database.
    /// </summary>
    public class cbrViewModel : SingleObjectViewModel<cbr, long, IdepartmentContextUnitOfWork>
    {
        /// <summary>
        /// Plain auto-property with no change notification of its own. Cloner's
        /// WindowState.Maximized resolves to the enum member, not to this property.
        /// </summary>
        public System.Windows.WindowState WindowState { get; set; }
        /// <summary>
        /// Index of the selected tab. It is non-virtual, so myrefreshTab raises its change
        /// explicitly after resetting it to 0.
        /// </summary>
        public int SelectedIndex { get; set; }
        [Command]
        public void Print()
        {

        }
        /// <summary>
        /// Computed once, when the view model is built, as the negation of the updateclient right,
        /// so it is true when the user lacks that right. OnEntityChanged uses it in the
        /// Nochangeclient rule, so a change of rights takes effect only on a new screen.
        /// </summary>
        private bool notupdateclient = !mydbinit.verifdroitbyname("updateclient");
        /// <summary>
        /// Backing list for the line grid. remplirgriddet replaces it with a new collection instead
        /// of editing it in place.
        /// </summary>
        private ObservableCollection<Detailvente> _Listedets;

        /// <summary>
        /// addrowdet reads the first row for the next ordre, and its grouping branch searches here
        /// for an existing product. Rorder numbers rows in this list's order. All three depend on
        /// remplirgriddet having sorted the list by ordre descending.
        /// </summary>
        public ObservableCollection<Detailvente> Listedets
        {
            get => _Listedets;
            set
            {
                if (_Listedets == value)
                    return;
                _Listedets = value;
                RaisePropertyChanged(x => x.Listedets);
            }
        }

        private long? _Myproduitid;

        /// <summary>
        /// Product chosen for the line being entered. getproduitbyid sets it from the found product
        /// and clears it when none matches. setproduitbycode sets it from a scanned or typed code.
        /// </summary>
        public long? Myproduitid
        {
            get => _Myproduitid;
            set
            {
                if (_Myproduitid == value)
                    return;
                _Myproduitid = value;
                RaisePropertyChanged(x => x.Myproduitid);
               
            }
        }

        /// <summary>
        /// Built through ViewModelSource.Create so the DevExpress POCO runtime produces the view
        /// model instance. new hides the inherited static Create. docid is stored as Docid and
        /// serves as the tab key that CreateDocument builds.
        /// </summary>
        public new static cbrViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        {
            return ViewModelSource.Create(() => new cbrViewModel(unitOfWorkFactory, parametre, docid));
        }


        /// <summary>
        /// Without a factory the default from UnitOfWorkSource is used. The repository is the cbrs
        /// set, and cbrnumero is the display name the base class shows for the entity.
        /// </summary>
        protected cbrViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cbrs, x => x.cbrnumero)
        {
            // The init info goes to the parameter handling before Docid and the row-height flag
            // are set. The override further down only forwards it to the base class.
            OnParameterChanged(parametre);
            Docid = docid;
            // True when mydbinit.heightrow2 is positive. It exposes that setting to the view.
            Mywidhrow2 = mydbinit.heightrow2 > 0;
        }
        /// <summary>
        /// Same reload pair as myrefresh, with no IsNew guard and no client balance re-read. Any
        /// exception, including a null Entity, is caught and the screen keeps its current values.
        /// </summary>
        public void reload()
        {
            try
            {
                OnEntitySaved(Entity.cbrid, Entity, false);
                LoadEntityByKey(Entity.cbrid);
            }
            catch (Exception ex)
            { }
        }
        [Command]
        public void ShowMyJournal(long? prid=null)
        {
            try
            {
                if (prid == null) return;
                var prr = LookUpproduits.Where(x => x.produitid == prid).FirstOrDefault();
                if(prr==null) return;
                var historiqueproduitView = new Views.historiqueproduitView(null);
                var parametrea = new Dictionary<string, object>
                {
                    {"documentid",Entity.cbrid},
                    {"typeid",2},
                    {"Mytitle", "Historique Vente : " + prr.produitlibelle},
                    {"prodid",prid},
                    {"clientid",Myclientid}
                };
                historiqueproduitView.getparams(parametrea);
                historiqueproduitView.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Fills the grid from the detcbrviews view, converted by Detailvente.GetInfocbr according
        /// to mydbinit.modeaffichedetdocument. Every line action ends by calling it, so it is what
        /// brings database-side changes back to the grid.
        /// </summary>
        public void remplirgriddet()
        {
            try
            {
                // The list is emptied before the query. If the query throws, the grid shows no
                // lines instead of stale ones.
                Listedets = new ObservableCollection<Detailvente>();
                if (IsNew()) return;
                // Lines are read untracked and newest order first. A new slip gets an empty list
                // because it has no key to query by.
                Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfocbr(mycontext.detcbrviews.AsNoTracking().Where(x => x.documentid == Entity.cbrid).OrderByDescending(x => x.ordre),mydbinit.modeaffichedetdocument));
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// id is a detcbrid. The slip id is always part of the WHERE clause, so a row belonging to
        /// another slip is never removed. prodidparent defaults to 0, which deletes only the
        /// selected row.
        /// </summary>
        public void deleterowdet(long id,long prodidparent = 0)
        {
            try
            {
                using var tt = new departmentContext();
                try
                {
                    // Both statements run inside an explicit transaction on a fresh context. An
                    // error rolls the delete back and the refresh below still runs.
                    tt.Database.BeginTransaction();
                    // With a parent product, the delete also removes every line of this slip
                    // carrying that product id, not just the selected row.
                    if (prodidparent > 0)
                        tt.Database.ExecuteSqlRaw(@"delete from detcbrs where cbrid={0} and ( detcbrid={1} or produitid={2})", Entity.cbrid, id, prodidparent);
                    else tt.Database.ExecuteSqlRaw(@"delete from detcbrs where cbrid={0} and detcbrid={1}", Entity.cbrid, id);
                    tt.Database.CommitTransaction();
                }
                catch (Exception ex)
                {
                    tt.Database.RollbackTransaction();
                }
                // The grid and the header are reloaded whether the delete committed or rolled
                // back, so the screen matches the stored rows and totals.
                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// rr is normally the row prefilled by getproduitbyid and edited by the user. The steps run
        /// in a fixed order: ceiling checks, then quantity grouping, then insert. Any early return
        /// saves nothing.
        /// </summary>
        public void addrowdet(Detailvente rr)
        {
            try
            {
                // Discount ceilings apply only to non-promotional discounts strictly between 0 and
                // 100. The product, client and user ceilings are checked in that order, each only
                // when it is above zero. The first one exceeded shows its value and aborts with
                // nothing saved.
                if(!rr.ispromo && rr.remise>0 && rr.remise < 100)
                {
                    // The product comes from the cached LookUpproduits list, so its remise_max is
                    // the value read when that cache was last filled.
                    produitsview? np = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                    if (np.remise_max > 0 && np.remise_max < rr.remise)
                    {   DXMessageBox.Show("Attention ,Plafon Remise = " + np.remise_max.ToString("0.###"));
                        return;
                    }
                    // Selectedclient must be set before lines are added, because its plafonremise
                    // is read here whenever the discount is in range.
                    if(Selectedclient.plafonremise>0 && Selectedclient.plafonremise < rr.remise)
                    {   DXMessageBox.Show("Attention ,Plafon Remise = " + Selectedclient.plafonremise.ToString("0.###"));
                        return;
                    }
                    if(mydbinit.CurrentUser.plafonremise > 0 && mydbinit.CurrentUser.plafonremise < rr.remise)
                    {   DXMessageBox.Show("Attention ,Plafon Remise = " + mydbinit.CurrentUser.plafonremise.ToString("0.###"));
                        return;
                    }
                }
                // With quantity grouping on and moderegroupeqte not 2, a saved line (id not null)
                // for SelectedProduct absorbs the new quantity instead of a second line being
                // inserted. Declining the prompt reloads the grid and adds nothing.
                if (mydbinit.isregroupeqte && mydbinit.moderegroupeqte != 2)
                {
                    // The match uses SelectedProduct, the product last chosen through
                    // getproduitbyid, not rr.produitid. Rows with a null id are unsaved grid rows
                    // and are skipped.
                    var dr = _Listedets.Where(x => x.produitid == SelectedProduct.produitid && x.id != null).FirstOrDefault();
                    if (dr != null)
                    {
                        if (DXMessageBox.Show("Confirmation", "Article existe déja Voulez vous Continuer ?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            remplirgriddet();
                            return;
                        }
                        // Example: a stored row with qte 2 receiving a new line of qte 1 becomes
                        // 3. The stored row keeps its own remise and remise2, so the new line's
                        // discounts are not used.
                        dr.qte = dr.qte + rr.qte;
                        // Totals are rebuilt from the unit prices with both discounts chained.
                        // Example: qte 2+1=3, prixht 10, remise 10, remise2 5 gives totalht 30 and
                        // totalhtnet 30*0.9*0.95 = 25.65.
                        dr.totalht = dr.qte * dr.prixht;
                        dr.totalhtnet = dr.totalht * (1 - (dr.remise / 100)) * (1 - (dr.remise2 / 100));
                        // Gross TTC is unit TTC times quantity. The net TTC figures below apply
                        // the same two chained discounts as the HT figures.
                        dr.totalttc = dr.prixttc * dr.qte;
                        dr.totalttcnet = dr.totalttc * (1 - (dr.remise / 100)) * (1 - (dr.remise2 / 100));
                        dr.prixttcnet = dr.prixttc * (1 - (dr.remise / 100)) * (1 - (dr.remise2 / 100));
                        // editrowdet writes the merged row, runs the ceiling checks again on the
                        // stored row's discount, and refreshes the header. The grid reload that
                        // follows brings the merged quantity back.
                        editrowdet(dr);
                        remplirgriddet();
                        return;
                    }
                }
                // Each insert gets its own context, separate from the screen's unit of work, which
                // is why the header must be reloaded afterwards.
                using var ctx = new Galvalia.Model.departmentContext();
                try
                {
                    
                    // VAT is charged on the net HT plus the two line taxes. Example: totalhtnet
                    // 100, dc 1, fodec 1, tva 19 gives vtva 100*1.02*0.19 = 19.38, vtaxe1 1 and
                    // vtaxe2 1.
                    var vtva = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                    var vtaxe1 = rr.totalhtnet * (rr.dc / 100);
                    var vtaxe2 = rr.totalhtnet * (rr.fodec / 100);
                    // Listedets is sorted by ordre descending, so its first row holds the highest
                    // order. The new line takes that value plus 1, or 1 on an empty slip, which
                    // keeps it at the top of the grid.
                    var prdr = Listedets.FirstOrDefault();
                    // Default order for the first line of an empty slip.
                    int _ordre = 1;
                    if (prdr != null)
                        _ordre = prdr.ordre + 1;
                    // The line inherits the slip's date and stock mode and the screen's current
                    // site, so those must be set before lines are added.
                    ctx.detcbrs.Add(new Galvalia.Model.detcbr { cbrid = Entity.cbrid, produitid = rr.produitid.Value,produit2id=rr.produit2id, taxefamilleid = rr.taxefamilleid, qte = rr.qte, ht = rr.prixht, ttc = rr.prixttc, totalht = rr.totalht, totalhtnet = rr.totalhtnet, totalttc = rr.totalttc, totalttcnet = rr.totalttcnet, remise = rr.remise, remise2 = rr.remise2, tva = rr.tva, vtva = vtva, taxe1 = rr.dc, vtaxe1 = vtaxe1, taxe2 = rr.fodec, vtaxe2 = vtaxe2, siteid = Mysiteid, date = Entity.cbrdate, description = rr.description, ordre = _ordre, prodid = rr.prodid, ttcachat = rr.ttcachat, htachat = rr.htachat, modestock = Entity.modestock });
                    // Saves the single added row. On failure the grid and header are still
                    // refreshed below, so the screen shows what the database actually holds.
                    ctx.SaveChanges();
                }
                catch (Exception ex)
                { }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// rr.id is the stored detcbrid. The row in the database is re-read and overwritten from
        /// rr. Unlike addrowdet, this path does not reload the grid: callers that need it, such as
        /// the grouping branch, call remplirgriddet themselves.
        /// </summary>
        public void editrowdet(Detailvente rr)
        {
            try
            {
                // Same ceiling rules as in addrowdet. A refused edit returns before any write, so
                // the stored line keeps its previous values.
                if (!rr.ispromo && rr.remise > 0 && rr.remise < 100)
                {
                    // Same cached lookup as in addrowdet. The limit read is the one cached in
                    // LookUpproduits, not a fresh database value.
                    produitsview? np = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
                    if (np.remise_max > 0 && np.remise_max < rr.remise)
                    {   DXMessageBox.Show("Attention ,Plafon Remise = " + np.remise_max.ToString("0.###"));
                        return;
                    }
                    if (Selectedclient.plafonremise > 0 && Selectedclient.plafonremise < rr.remise)
                    {   DXMessageBox.Show("Attention ,Plafon Remise = " + Selectedclient.plafonremise.ToString("0.###"));
                        return;
                    }
                    if (mydbinit.CurrentUser.plafonremise > 0 && mydbinit.CurrentUser.plafonremise < rr.remise)
                    {   DXMessageBox.Show("Attention ,Plafon Remise = " + mydbinit.CurrentUser.plafonremise.ToString("0.###"));
                        return;
                    }
                }
                // A fresh context means the row is read in its current stored state, independent
                // of the screen's unit of work.
                using var ctx = new departmentContext();
                try
                {
                    // Tax amounts are recomputed from the edited net HT with the same formula as
                    // in addrowdet, so both paths store consistent vtva, vtaxe1 and vtaxe2.
                    var vtva = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                    var vtaxe1 = rr.totalhtnet * (rr.dc / 100);
                    var vtaxe2 = rr.totalhtnet * (rr.fodec / 100);

                    // Matching on cbrid as well as the line id means a line id from another slip
                    // finds nothing and nothing is written.
                    var dr = ctx.detcbrs.Where(x => x.detcbrid == rr.id && x.cbrid == Entity.cbrid).FirstOrDefault();
                    // When no row matches, nothing is written, but the header refresh below still
                    // runs.
                    if (dr != null)
                    {
                        dr.vtva = vtva;
                        dr.vtaxe1 = vtaxe1;
                        dr.vtaxe2 = vtaxe2;
                        dr.qte = rr.qte;
                        dr.ht = rr.prixht;
                        dr.ttc = rr.prixttc;
                        dr.totalht = rr.totalht;
                        dr.totalhtnet = rr.totalhtnet;
                        dr.totalttc = rr.totalttc;
                        dr.totalttcnet = rr.totalttcnet;
                        // This path also stores the net unit TTC, from prixttcnet, in the ttcnet
                        // column.
                        dr.ttcnet = rr.prixttcnet;
                        dr.remise = rr.remise;
                        dr.remise2 = rr.remise2;
                        dr.description = rr.description;
                        // Attaching and forcing Modified makes EF write every column of the row,
                        // not only those it detected as changed.
                        ctx.detcbrs.Attach(dr);
                        ctx.Entry(dr).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        // One SaveChanges writes the updated row. The header refresh below then
                        // picks up the new totals.
                        ctx.SaveChanges();
                    }
                }
                catch (Exception ex)
                { }
                // Only the header is reloaded. The grid row that was edited already holds the new
                // values on screen.
                myrefresh();
            }
            catch (Exception ex)
            { }
        }
      

        /// <summary>
        /// id is the product id and id2 an optional secondary product id. getproduitbyid passes
        /// only the first, so the result there is the stock for that product at Mysiteid across all
        /// secondary ids, taken from the first matching row.
        /// </summary>
        private decimal getstockbyid(long id,long? id2=null)
        {
            try
            {
                // The secondary product filter is applied only when id2 is given. The result is
                // the sum of both stock columns at the current site, and 0 when there is no row or
                // the query throws.
                var stck = mycontext.stocks.AsNoTracking().Where(x => x.produitid == id && x.siteid == Mysiteid && ( id2!=null? x.produit2id==id2:true)).FirstOrDefault();
                // Example: qtestock 12 and qtestock2 3 give 15.
                if (stck != null) return stck.qtestock+stck.qtestock2;
            }
            catch (Exception ex)
            { }
            return 0;
        }
        /// <summary>
        /// Used when mydbinit.modemultitarif is 2. Both lookups are limited to Myclientid, so the
        /// client must be chosen before a product is picked.
        /// </summary>
        private decimal getremisebyfamille(produitsview prr)
        {
            try
            {
                // A sub-family rate for this client wins over a family rate. Neither found, or an
                // error, yields 0.
                var tp = mycontext.tarifclientdets.AsNoTracking().Where(x => x.sousfamilleid == prr.sousfamilleid && x.clientid==Myclientid).FirstOrDefault();
                // Only the discount of the rate row is used. Prices stay at the product's
                // catalogue values.
                if (tp != null) return tp.remise;
                tp = mycontext.tarifclientdets.AsNoTracking().Where(x => x.familleid == prr.familleid && x.clientid==Myclientid).FirstOrDefault();
                if (tp != null) return tp.remise;
            }
            catch (Exception ex)
            {
            }
            return 0;
        }
        /// <summary>
        /// The parameter hides the SelectedProduct property inside this method. Myqte is the
        /// quantity whose band is looked up, and getproduitbyid passes 1.
        /// </summary>
        private decimal Verifremisebyinterval(produitsview SelectedProduct, decimal Myqte)
        {
            try
            {
                // A null product gives 0, the same value as a product with no bands.
                if (SelectedProduct == null) return 0;
                // Bands are inclusive on both bounds. Without a matching band, the highest band
                // starting at or below the quantity is used, so quantities past the last band keep
                // its discount. Example: bands 1–9 at 5% and 10–49 at 10% give 10% for quantity
                // 60.
                var ft = mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.qte1 <= Myqte && x.qte2 >= Myqte).FirstOrDefault();
                if (ft != null)
                {
                    return ft.remise;
                }
                else
                {
                    // Fallback for quantities outside every band. Only bands starting at or below
                    // the quantity qualify, so a quantity below the first band gets no band and
                    // falls through to 0.
                    var tp = mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.qte1 <= Myqte).OrderByDescending(x => x.qte1).FirstOrDefault();
                    if (tp != null)
                    {
                        return tp.remise;
                    }
                }
            }
            catch (Exception ex)
            { }
            return 0;
        }

        /// <summary>
        /// Product last resolved by getproduitbyid. addrowdet's grouping step and the multi-tariff
        /// branch read it, so it must be current when a line is added.
        /// </summary>
        public produitsview SelectedProduct { get; set; }
        /// <summary>
        /// vv is passed with in, which only stops the method from replacing the reference. Its
        /// fields are still filled in place and the caller sees them. A null vv returns before
        /// anything is looked up.
        /// </summary>
        public void getproduitbyid(long? id, in Detailvente? vv)
        {
            try
            {

                if (vv == null) return;

                // id may be null, which matches nothing and takes the else branch that clears vv
                // and the selection.
                var prr = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();
                if (prr != null)
                {
                    // With size and colour handling on, line entry moves to the editmultiple
                    // dialog and vv is left untouched. Me_Closed refreshes the header and the grid
                    // when that dialog closes.
                    if (mydbinit.Istaillecouleur)
                    {
                        var win = new editmultiple(Entity.cbrdate, 5, prr.produitid, Entity.cbrid, false, false, Mysiteid, null, 0, prr, false);
                        win.Closed += Me_Closed;
                        win.ShowDialog();
                        return;
                    }
                    // Set before pricing, because the multi-tariff branch below reads its second
                    // price set through this property.
                    SelectedProduct = prr;
                    
                    // Start from the catalogue sale prices. The tariff branches and the
                    // payment-mode flags below may replace them.
                    var ht = prr.ht_vente;
                    var ttc = prr.ttc_vente;
                    // The default discount adds the client's and the product's sale discounts.
                    // Example: 5 + 3 = 8%.
                    decimal rem=Selectedclient.remise + prr.remise_vente;
                    // When promotions are enabled and one matches, the promotion result replaces
                    // the default discount.
                    if (mydbinit.ispromotion)
                    {
                        var promorem = VerifPromo(prr);
                        // ispromo makes addrowdet and editrowdet skip the discount ceilings for
                        // this line.
                        if (promorem > 0) { rem = promorem; vv.ispromo = true; }
                    }

                    // A running promotion with a positive discount skips every tariff rule below.
                    // iscurentpromo is a field reset and set by VerifPromo, not a local.
                    if (!(iscurentpromo && rem >0))
                    {
                        // Mode 2 takes the discount from the client's family or sub-family rates
                        // and keeps the product's catalogue prices.
                        if (mydbinit.modemultitarif == 2)
                        {
                            // A missing rate gives 0, and that 0 still replaces the combined
                            // client and product discount.
                            rem = getremisebyfamille(prr);
                        }
                        else if (mydbinit.modemultitarif == 1)
                        {
                            // Mode 1: a client with a tariff reads that tariff's price row,
                            // otherwise the client's own price row. A found row replaces HT, TTC
                            // and discount together; none found keeps the defaults.
                            var t1 = Selectedclient.tarifid;
                            if (t1 != null)
                            {
                                var ft = mycontext.produittarifs.AsNoTracking().Where(x => x.tarifid == t1 && x.produitid == id).FirstOrDefault();
                                if (ft != null)
                                {
                                    ht = ft.ht;
                                    rem = ft.remise;
                                    ttc = ft.ttc;
                                }
                            }
                            else
                            {
                                var ft = mycontext.tarifclientdets.AsNoTracking().Where(x => x.clientid == Myclientid && x.produitid == id).FirstOrDefault();
                                if (ft != null)
                                {
                                    ht = ft.ht;
                                    rem = ft.remise;
                                    ttc = ft.ttc;
                                }
                            }

                        } else if(mydbinit.ismultitarif)
                        {
                            var t1 = Selectedclient.tarifid;
                            if (t1 != null)
                            {
                                // Tariff ids above 1 switch to the product's second price set. The
                                // discount then becomes the client's plus the product's second
                                // discount.
                                if (t1 > 1)
                                {
                                    ht = SelectedProduct.ht_vente2;
                                    ttc = SelectedProduct.ttc_vente2;
                                    rem =Selectedclient.remise+ SelectedProduct.remise_vente2;
                                }
                            }
                        }else if(mydbinit.remisebyinterval)
                        {
                            // The interval discount is looked up for quantity 1 because a new line
                            // always starts at quantity 1.
                            rem = Verifremisebyinterval(prr, 1);
                        }
                    }
                    // Line taxes start from the product's sale rates. The payment-mode flags below
                    // can zero some of them.
                    vv.dc = prr.dcvente;
                    vv.fodec = prr.fodecvente;
                    vv.tva = prr.tvavente;
                    // The payment mode is resolved lazily from Mymodeid, since its flags decide
                    // which taxes this line carries.
                    if (Selectedmode == null)
                    {
                        // Mymodeid normally mirrors Entity.modepieceid. The resolved mode is
                        // cached in Selectedmode and reused for later products.
                        var rdl = mycontext.modepieces.AsNoTracking().Where(x => x.modepieceid == Mymodeid).FirstOrDefault();
                        if (rdl != null)
                        {
                            Selectedmode = rdl;
                        }
                        else
                        {
                            Selectedmode = null;
                        }
                    }
                    // With no mode both flags are false, no branch below runs, and the catalogue
                    // or tariff TTC stays as read.
                    var istva = Selectedmode != null && Selectedmode.istva;
                    var istaxe = Selectedmode != null && Selectedmode.istaxe;
                    // Both flags drop all taxes and TTC equals HT. istva alone drops VAT but keeps
                    // dc and fodec. istaxe alone drops dc and fodec but keeps VAT. Example: HT 100
                    // gives 102 with dc 1 and fodec 1, or 119 with tva 19.
                    if (istva && istaxe)
                    {
                        ttc = ht;
                        vv.tva = 0;
                        vv.dc = 0;
                        vv.fodec = 0;
                    }
                    else if (istva)
                    {
                        // TTC is rebuilt from HT with dc and fodec only. The catalogue TTC is
                        // discarded.
                        ttc = ht * (1 + 
                            ((prr.fodecvente + prr.dcvente) / 100));
                        vv.tva = 0;
                    }
                    else if (istaxe)
                    {
                        // TTC is rebuilt from HT with VAT only.
                        ttc = ht * (1 +
                            (prr.tvavente / 100));
                        vv.fodec = 0;
                        vv.dc = 0;
                    }
                    // Assigning the property also raises its change, so the product selector
                    // follows the resolved product.
                    Myproduitid = prr.produitid;
                    vv.produitid = Myproduitid;
                    vv.libelle = prr.produitlibelle;
                    vv.code = prr.produitcode;
                    vv.reference = prr.reference;
                    vv.prixht = ht;
                    // remise2 always starts at 0 for a new line. Only remise carries the discount
                    // chosen above.
                    vv.remise = rem;
                    vv.remise2 = 0;
                    vv.prixttc = ttc;
                    vv.taxefamilleid = prr.taxefamilleid;
                    // Every prefilled line starts at quantity 1, which is why the interval lookup
                    // above is for 1.
                    vv.qte = 1;
                    // For quantity 1 the gross total equals the unit HT.
                    vv.totalht = ht;
                    // Totals are for quantity 1 with remise2 cleared. Example: HT 100, discount
                    // 10, dc+fodec 2, tva 19 gives totalhtnet 90 and totalttcnet 90*1.02*1.19 =
                    // 109.242.
                    vv.totalhtnet = ht * (1 - (rem / 100));

                    // Gross TTC comes from the mode-adjusted unit TTC, while the net TTC below is
                    // rebuilt from HT with the remaining taxes.
                    vv.totalttc = ttc;
                    vv.totalttcnet = ht * (1 - (rem / 100)) *                        
                        (1 + ((vv.dc + vv.fodec) / 100))*
                        (1 + (vv.tva / 100));
                    // For quantity 1 the net unit TTC equals the net TTC total.
                    vv.prixttcnet = vv.totalttcnet;
                    // Cost uses cout_revient for product type 3. Otherwise it uses the last
                    // purchase price when positive, else the purchase HT less the purchase
                    // discount, plus dc and fodec. TTC also adds VAT. Example: 50 less 10% is 45,
                    // times 1.02 is 45.9, times 1.19 is 54.621.
                    var htach = (prr.typeproduitid == 3 ? prr.cout_revient : (prr.dernachat > 0 ? prr.dernachat : prr.ht_achat * (1 - (prr.remise_achat / 100)))) * (1 + ((vv.dc + vv.fodec) / 100));
                    // Same cost base as htach, with VAT added on top of dc and fodec.
                    var ttcach =
                        prr.typeproduitid == 3 ? prr.cout_revient * (1 + ((vv.dc + vv.fodec) / 100))*
                        (1 + ((vv.tva) / 100)) : ((prr.dernachat > 0 ? prr.dernachat : prr.ht_achat * (1 - (prr.remise_achat / 100))) * (1 + ((vv.dc + vv.fodec) / 100))*
                        (1 + ((vv.tva) / 100)));
                    vv.htachat = htach;
                    vv.ttcachat = ttcach;
                    // Stock is read for the current site so the user can see availability before
                    // adding the line.
                    vv.qtestock = getstockbyid(prr.produitid);
                }
                else
                {
                    // No matching product clears the selection and zeroes every price, tax and
                    // total on vv, so a stale product cannot be added by accident.
                    SelectedProduct = null;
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
            { }
        }
        /// <summary>
        /// Resolves a typed or scanned code to a product through the cached LookUpproduits list,
        /// with no database query. An empty code clears the selection.
        /// </summary>
        public void setproduitbycode(string code)
        {
            try
            {
                if (string.IsNullOrEmpty(code))
                {
                    Myproduitid = null;
                }
                else
                {
                    // result is compared only when the whole code parses as a long. A numeric code
                    // can therefore match either a product code or a product id.
                    bool resultConversion = long.TryParse(code, out long result);
                    // The code is matched case-insensitively against product code, reference or
                    // barcode2, or as a product id when numeric. The first hit in code order wins.
                    // No hit leaves Myproduitid unchanged.
                    var pr = LookUpproduits.Where(x => x.produitcode.ToLower() == code.ToLower() ||
                    (x.reference != null && x.reference.ToLower() == code.ToLower()) ||
                    (x.barcode2 != null && x.barcode2.ToLower() == code.ToLower()) ||
                    (resultConversion && x.produitid == result)).FirstOrDefault();
                    // Without a match Myproduitid keeps its previous value.
                    if (pr != null)
                    {
                        Myproduitid = pr.produitid;
                    }
                }
            }
            catch (Exception ex)
            { }
        }

        
        /// <summary>
        /// Backing field overwritten by the getter on every read.
        /// </summary>
        private bool _Isedit;

        public bool Isedit
        {
            get
            {
                // The getter always derives the value from IsNew, so anything passed to the setter
                // lasts only until the next read.
                _Isedit = !IsNew();
                return _Isedit;
            }
            set
            {
                if (_Isedit == value)
                    return;
                _Isedit = value;
                RaisePropertyChanged(x => x.Isedit);
            }
        }
        /// <summary>
        /// Cache of sale products shared by all product lookups in this view model.
        /// </summary>
        private ObservableCollection<produitsview> _LookUpproduits;
        public ObservableCollection<produitsview> LookUpproduits
        {
            get
            {
                // Products for sale are loaded once and sorted by code. They are cached until
                // remplirproduit replaces the list.
                if (_LookUpproduits == null)
                {
                    // Filled on first read with untracked rows, so changes made to these objects
                    // are never saved through the context.
                    _LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isvente ).OrderBy(v => v.produitcode));
                }
                return _LookUpproduits;
            }
            set
            {
                if (_LookUpproduits == value)
                    return;
                _LookUpproduits = value;
                RaisePropertyChanged(x => x.LookUpproduits);
            }
        }
        /// <summary>
        /// Replaces the cache with a fresh read, so products created after the first load become
        /// available to the lookups and to getproduitbyid.
        /// </summary>
        public void remplirproduit()
        {
            try
            {
                // Going through the setter raises the change when the list instance differs. The
                // explicit raise below notifies bindings again.
                LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isvente).OrderBy(v => v.produitcode));


                RaisePropertyChanged(x => x.LookUpproduits);
            }
            catch (Exception ex)
            { }
        }
        #region pdet
        private bool iscurentpromo= false;
        /// <summary>
        /// Returns the first applicable promotional discount, or 0. It clears iscurentpromo and
        /// any hit sets it; getproduitbyid reads it.
        /// </summary>
        private decimal VerifPromo(produitsview SelectedProduct)
        {
            // Both the result and the promotion flag are reset first, so a call that finds nothing
            // leaves iscurentpromo false even if an earlier product set it.
            decimal rem =0;
            iscurentpromo = false;
            try
            {
                // A null product returns 0 with the flag already cleared.
                if (SelectedProduct == null) return 0;
                // The product's own promotion comes first. A null start or end date leaves that
                // side of the window open.
                if (SelectedProduct.promoactif && SelectedProduct.promoactif && SelectedProduct.remiseduau>0 &&
                    (SelectedProduct.datedebutremise == null || SelectedProduct.datedebutremise <= DateTime.Now) &&
                    (SelectedProduct.datefinremise == null || SelectedProduct.datefinremise >= DateTime.Now))
                {
                    // Example: remiseduau 15 on a product with an open date window returns 15
                    // without querying code promotions.
                    rem = SelectedProduct.remiseduau;
                    iscurentpromo = true;
                    return rem;
                }
                // Only active code promotions with a positive discount, within their date window
                // and with an edition date at or after the configured one (or none), are
                // considered.
                var codpromos = mycontext.codepromos.AsNoTracking().Where(x => x.promoactif && x.remiseduau > 0 && ( x.dateedition==null ||x.dateedition >= mydbinit.mydateedition)   && (x.datedebut == null || x.datedebut <= DateTime.Now) && (x.datefin == null || x.datefin >= DateTime.Now)).ToList();
                foreach (var pp in codpromos)
                {
                    // A public promotion applies to every product, and the loop stops at the first
                    // one met.
                    if (pp.promopublic)
                    {
                        // A public promotion's discount applies whatever the product, so no detail
                        // rows are checked for it.
                        rem = pp.remiseduau;
                        iscurentpromo = true;
                        break;
                    }
                    // Otherwise the product must match a detail row of mode 0 by group, then
                    // family, then sub-family. The first promotion with a match wins.
                    var detcds = mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == pp.codepromoid && x.modeid==0);
                    // The group test runs only for products with a group. Family and sub-family
                    // tests run for every product.
                    if (SelectedProduct.groupeid != null)
                    {
                        var pdt = detcds.Where(x => x.groupeid != null && x.groupeid == SelectedProduct.groupeid).FirstOrDefault();
                        if (pdt != null)
                        {
                            rem = pp.remiseduau;
                            iscurentpromo = true;
                            break;
                        }
                    }

                    var pdt1 = detcds.Where(x => x.familleid != null && x.familleid == SelectedProduct.familleid).FirstOrDefault();
                    if (pdt1 != null)
                    {
                        rem = pp.remiseduau;
                        iscurentpromo = true;
                        break;
                    }
                    var pdt2 = detcds.Where(x => x.sousfamilleid != null && x.sousfamilleid == SelectedProduct.sousfamilleid).FirstOrDefault();
                    if (pdt2 != null)
                    {
                        rem = pp.remiseduau;
                        iscurentpromo = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            { }
                // Every match leaves the loop or the method at once, so an exception can only
                // occur before a match and returns 0 with the flag false.
                return rem;
            }
           
        
        public void editBuPipup(Detailvente vv)
        {
            try
            {
               
               
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// Reloads the grid first and then the header, for a line dialog closing.
        /// </summary>
        private void Pdet_Closed(object? sender, EventArgs e)
        {
            try
            {
                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex)
            { }
        }

        #endregion
        /// <summary>
        /// Handler for the editmultiple dialog opened by getproduitbyid. It reloads the header and
        /// then the grid so both show the lines that dialog wrote.
        /// </summary>
        private void Me_Closed(object? sender, EventArgs e)
        {
            try
            {
                myrefresh();
                remplirgriddet();
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// Writes the grid's current row order back to the database. Mytypeid 5 selects detcbrs,
        /// the table of this screen. The other values name the detail tables of other documents.
        /// </summary>
        public void Rorder(int Mytypeid)
        {
            try
            {
                // Rows are renumbered from Count down to 1 in grid order, matching the descending
                // order used for display. Example: 3 rows get 3, 2, 1. Mytypeid selects which
                // detail table is updated.
                if (!Listedets.Any()) return;
                string _table = "";
                string _colum = "";
                switch (Mytypeid)
                {
                    case 0: _table = "detcdeviss"; _colum = "detcdevisid"; break;
                    case 1: _table = "detccs"; _colum = "detccid"; break;
                    case 2: _table = "detcbls"; _colum = "detcblid"; break;
                    case 3: _table = "detcfactures"; _colum = "detcfactureid"; break;
                    case 5: _table = "detcbrs"; _colum = "detcbrid"; break;
                    case 6: _table = "detcavoirs"; _colum = "detcavoirid"; break;
                    case 4: _table = "detctickets"; _colum = "detcticketid"; break;
                }
                using var ctx1 = new Galvalia.Model.departmentContext();
                try
                {
                    // Starts at the row count and counts down, so the first grid row gets the
                    // highest ordre and stays on top after the reload.
                    int _ordre = Listedets.Count;
                    ctx1.Database.BeginTransaction();
                    foreach (var rr1 in Listedets)
                    {
                        // The table and column names are joined into the statement text, while the
                        // order value and row id go in as parameters. All updates share one
                        // transaction, so an error rolls back every change in the batch.
                        ctx1.Database.ExecuteSqlRaw(@"update " + _table + " set ordre={0} where " + _colum + "={1} ", _ordre, rr1.id);
                        _ordre--;
                    }
                    ctx1.Database.CommitTransaction();
                }
                catch (Exception ex)
                {
                    ctx1.Database.RollbackTransaction();
                }
                // Only the grid is reloaded, since ordre does not affect header totals.
                remplirgriddet();
            }
            catch (Exception ex)
            {
                // Errors outside the inner transaction block, such as an empty Listedets being
                // null, are shown to the user.
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

       
        [Command]
        public void Updateprix()
        {
            try
            {
                // A slip whose client is locked keeps its prices.
                if (Nochangeclient) return;
                // Answering No cancels before any database access.
                if (DXMessageBox.Show("Confirmation", "Voulez vous mettre à jour les prixs selon les fiches des produits", MessageBoxButton.YesNo) == MessageBoxResult.No) return;
                decimal _ht = 0, _dc = 0, _fodec = 0, _totalttc = 0, _tva = 0, _totalht = 0, _vdc = 0, _vfodec = 0, _vtva = 0, _ttc = 0;
                using var ctx = new departmentContext();
                try
                {
                    // Lines are loaded and tracked by ctx, but the changes made to dd below stay
                    // in memory. Nothing calls SaveChanges, so the stored values come only from
                    // the raw update statement.
                    var query = ctx.detcbrs.Where(x => x.cbrid == Entity.cbrid).ToList();
                    ctx.Database.BeginTransaction();
                    foreach (var dd in query)
                    {
                        // The product row is read untracked, one query per line.
                        var rr = ctx.produits.AsNoTracking().Where(x => x.produitid == dd.produitid).FirstOrDefault();
                        // Products with a sale HT of 0 keep their stored line prices.
                        if (rr.ht_vente > 0)
                        {
                            _dc = rr.dcvente;
                            _fodec = rr.fodecvente;
                            _ht = rr.ht_vente;

                            // Gross HT is the product's current sale HT times the stored quantity.
                            // The line's stored discounts are kept.
                            dd.totalht = _ht * dd.qte;
                            // Both discounts are applied when the net HT is rebuilt here.
                            dd.totalhtnet = (dd.totalht) * (1 - dd.remise / 100) * (1 - dd.remise2 / 100);
                            // Example: totalhtnet 90, dc 1, fodec 1 and VAT 19 give vtaxe1 0.9,
                            // vtaxe2 0.9, a running total of 91.8, vtva 17.442 and a final running
                            // total of 109.242. totalttc is then 100 + 0.9 + 0.9 + 17.442 =
                            // 119.242.
                            _vdc = dd.totalhtnet * _dc / 100;
                            _totalht = dd.totalhtnet;

                            _vfodec = (_totalht) * (_fodec / 100);
                            _totalht = _totalht * (1 + (_fodec / 100) + (_dc / 100));

                            var _vat = rr.tvavente;
                            _vtva = (_totalht) * (_vat / 100);
                            _totalht = _totalht * (1 + (_vat / 100));
                            _totalttc = dd.totalht + _vdc + _vfodec + _vtva;
                            // Unit TTC chains dc and fodec, then VAT: HT 10 with 1, 1 and 19 gives
                            // 12.138.
                            _ttc = _ht * (1 + ((_dc / 100) + (_fodec / 100))) * (1 + (_vat / 100));
                            // The running _totalht, now net HT with every tax applied, is what is
                            // stored in totalttcnet. taxe1, taxe2 and tva take the product's
                            // current rates.
                            ctx.Database.ExecuteSqlRaw(@"update detcbrs set ht={0},totalht={1},totalhtnet={2}, taxe1={3},taxe2={4},tva={5},vtaxe1={6},vtaxe2={7},vtva={8},ttc={9},totalttc={10},totalttcnet={11} where detcbrid={12}", _ht, dd.totalht, dd.totalhtnet, _dc, _fodec, _vat, _vdc, _vfodec, _vtva, _ttc, _totalttc, _totalht, dd.detcbrid);
                        }
                    }
                    ctx.Database.CommitTransaction();
                }
                catch (Exception ex)
                {
                    // Any error undoes all line updates. recalculdet below still runs and
                    // refreshes the header.
                    ctx.Database.RollbackTransaction();
                }
                // Setting the old mode to 99 makes recalculdet see a mode change and re-apply the
                // current mode's taxes to the refreshed lines.
                ancienmodeid = 99;
                // recalculdet ends with myrefresh, so the header totals reflect the new prices.
                recalculdet();
            }
            catch (Exception ex)
            {
                // Shows errors from outside the inner transaction, such as the confirmation dialog
                // or context creation failing.
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void SendEmail()
        {
            try
            {
                var m = new masteremail();
                var mr = new masteremailViewModel(m);
                var parametr = new Dictionary<string, object>
                {
                    {"documentid",Entity.cbrid},
                    {"Mytitle", "Envoi Email BR Client N° : " + Entity.cbrnumero.ToString()},
                    {"typeid",5},
                    {"Myobjet", "BR N° : " + Entity.cbrnumero.ToString()},
                    {"clientid",Entity.clientid}
                };
                mr.getparams(parametr);
                m.DataContext = mr;
                m.Closed += R_Closed;
                m.ShowDialog();
            }
            catch (Exception ex)
            {

                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Reloads the header after an email or transfer window closes. Errors are ignored.
        /// </summary>
        private void R_Closed(object sender, EventArgs e)
        {
            try
            {
                myrefresh();
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Set once in the constructor from mydbinit.heightrow2.
        /// </summary>
        public bool Mywidhrow2 { get; set; } =false;
        /// <summary>
        /// Forwards to the base class. The constructor calls it with the init info it receives.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);
        }
        /// <summary>
        /// Brings the screen back to the first tab and rebuilds it after an outside change such as
        /// cloning. Clearing Loadeddetail before EditOrder(0) makes the detail view load again
        /// instead of being skipped.
        /// </summary>
        public void myrefreshTab()
        {
            try
            {
                SelectedIndex=0;
                // SelectedIndex is non-virtual, so the view learns of the reset only through this
                // explicit raise.
                RaisePropertyChanged(x => x.SelectedIndex);
                myrefresh();
                Loadeddetail = false;
                EditOrder(0);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        [Command]
        public void Cloner(object obj)
        {
            try
            {
                var clonage = new Views.clonageView(new Dictionary<string, object> { { "cbr", Entity.cbrid } });
                clonage.WindowState = WindowState.Maximized;
                clonage.Closed += (sender, e) => { myrefreshTab(); };
                clonage.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }
        /// <summary>
        /// Title shown on the tab. OnEntityChanged sets it from the slip number, or to a new-slip
        /// label, and raises its change.
        /// </summary>
        public virtual string TileEdit { get; set; }
        /// <summary>
        /// Mode, client and site seen at the last load. 0 means nothing has been loaded yet, and
        /// OnEntityChanged runs no recalculation while they stay at 0.
        /// </summary>
        private int ancienmodeid = 0;
        private long ancienclientid = 0;
        private int anciensiteid = 0;
        /// <summary>
        /// The central refresh that every line action and dialog close calls. A new slip is skipped
        /// because it has no key to reload by.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                if (IsNew()) return;
                // Current values are captured before the reload so OnEntityChanged sees no change
                // and does not recalculate again.
                ancienmodeid = Mymodeid;
                ancienclientid = Myclientid;
                anciensiteid = Mysiteid;
                // Marking the entity saved and reloading it pulls in totals that raw SQL changed
                // behind the unit of work.
                OnEntitySaved(Entity.cbrid, Entity, false);
                LoadEntityByKey(Entity.cbrid);
                // The client row is read again so the balance and due amount shown reflect
                // payments made elsewhere. No row leaves the previous values on screen.
                var st = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                if (st != null)
                {
                    MySolde = st.solde;
                    RaisePropertyChanged(x => x.MySolde);
                    MyEcheance = st.echeance;
                    RaisePropertyChanged(x => x.MyEcheance);
                }
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// Set from mydbinit.showsitevente in OnEntityChanged. Being non-virtual, it relies on
        /// later raises or on being read when the view binds.
        /// </summary>
        public bool Showsite { get; set; } = false;
        /// <summary>
        /// Computed in OnEntityChanged. Besides locking the client selector, it makes Updateprix
        /// return without doing anything.
        /// </summary>
        public bool Nochangeclient { get; set; }
        private int myetatid = 0;
        /// <summary>
        /// Setting it writes etatblid into Entity, so Entity must exist before the view assigns a
        /// state.
        /// </summary>
        public int Myetatid
        {
            get => myetatid;
            set
            {
                if (myetatid == value)
                    return;
                myetatid = value;
                RaisePropertyChanged(x => x.Myetatid);
                Entity.etatblid = Myetatid;
            }
        }
        /// <summary>
        /// Computed in OnEntityChanged, so it is fixed for the loaded slip until the next load.
        /// </summary>
        public bool Nochangesite { get; set; }
        /// <summary>
        /// True when mydbinit.modestock is positive, which shows the stock-mode selector.
        /// </summary>
        public bool Showmodestock { get; set; }
        private int _Mymodestock;
        /// <summary>
        /// Writes through to Entity.modestock, which addrowdet copies onto each new line. Changing
        /// it affects only lines added afterwards.
        /// </summary>
        public int Mymodestock
        {
            get => _Mymodestock;
            set
            {
                if (_Mymodestock == value)
                    return;
                _Mymodestock = value;
                RaisePropertyChanged(x => x.Mymodestock);
                Entity.modestock = Mymodestock;
            }
        }
        /// <summary>
        /// Runs after every load, including the reload inside myrefresh. It syncs the screen
        /// properties from Entity, runs the recalculation for any changed mode, client or site, and
        /// records the new previous values. An entity without a primary key skips all of this and
        /// keeps the screen defaults.
        /// </summary>
        protected override void OnEntityChanged()
        {
            try
            {
                base.OnEntityChanged();
                if (Entity != null && Repository.HasPrimaryKey(Entity))
                {
                    Showsite = mydbinit.showsitevente;
                    // Each assignment goes through its setter. The value written back to Entity is
                    // the same one, and the client setter also loads Selectedclient, MySolde and
                    // MyEcheance.
                    Myclientid = Entity.clientid;
                    RaisePropertyChanged(vm => vm.Myclientid);
                    Mymodeid = Entity.modepieceid;
                    RaisePropertyChanged(vm => vm.Mymodeid);
                    Myetatid = Entity.etatblid;
                    RaisePropertyChanged(vm => vm.Myetatid);
                    Mysiteid = Entity.siteid;
                    RaisePropertyChanged(vm => vm.Mysiteid);
                    if (IsNew()) TileEdit = "Nouveau Bon de retour";
                    else TileEdit = "Bon de retour N° " + Entity.cbrnumero.ToString();
                    RaisePropertyChanged(vm => vm.TileEdit);
                    // The client is locked on a saved slip with a deposit, or with quantities when
                    // the user lacks the updateclient right or the slip was transferred.
                    Nochangeclient = !IsNew() && (Entity.acompte > 0 || (Entity.totalqte > 0 && (notupdateclient || Entity.transfere)));
                    RaisePropertyChanged(vm => vm.Nochangeclient);
                    // The site can change only on a new slip, and only with the updatesitevente
                    // right.
                    Nochangesite = (!IsNew()) || !mydbinit.verifdroitbyname("updatesitevente");
                    RaisePropertyChanged(vm => vm.Nochangesite);
                    Showmodestock = mydbinit.modestock > 0;
                    RaisePropertyChanged(vm => vm.Showmodestock);
                    Mymodestock = Entity.modestock;
                    RaisePropertyChanged(vm => vm.Mymodestock);
                    // Previous values of 0 mean a first load, so nothing is recalculated then.
                    // Each recalculation also forces the detail tab to reload.
                    if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
                    {
                        recalculdet();
                        Loadeddetail = false;
                    }
                    // A client change reprices lines only in multi-tariff mode.
                    if(mydbinit.ismultitarif && ancienclientid > 0 && ancienclientid != Myclientid)
                    {
                        recalcultarif();
                        Loadeddetail = false;
                    }
                    if (anciensiteid > 0 && anciensiteid != Mysiteid)
                    {
                        recalculsite();
                        Loadeddetail = false;
                    }
                    // Loads the detail tab if it is not loaded, including when a recalculation
                    // above has just cleared Loadeddetail.
                    EditOrder(0);
                    // The current values are stored after the recalculations so the next load
                    // compares against them.
                    ancienmodeid = Mymodeid;
                    ancienclientid = Myclientid;
                    anciensiteid = Mysiteid;
                    // An employee id is copied as an int. A missing one clears the selection so no
                    // employee from a previous slip is kept.
                    if (Entity.employeeid != null)
                    {
                        Myemployeeid = (int)Entity.employeeid;
                        RaisePropertyChanged(vm => vm.Myemployeeid);
                    }
                    else
                    {
                        Myemployeeid = null;
                        RaisePropertyChanged(vm => vm.Myemployeeid);
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        private void recalcultarif()
        {
            try {
                using var ctx = new Galvalia.Model.departmentContext();
                try
                {
                    // Tariffs are treated as 1 or 2. The old client counts as 2 only when its
                    // tarifid is 2, and matching tariffs leave the lines untouched.
                    var ttac = 1;
                    if (Selectedclient.tarifid != null)
                        ttac = (int)Selectedclient.tarifid;
                    var oldtarif = 1;
                    // Reads the previous client by ancienclientid, which OnEntityChanged has not
                    // yet overwritten when this runs.
                    var cl = ctx.clients.Where(x => x.clientid == ancienclientid && x.tarifid==2).FirstOrDefault();
                    if (cl != null) oldtarif = 2;
                    // Equal tariffs mean the old and new clients share a price set, so the lines
                    // keep their prices.
                    if (oldtarif == ttac) return;
                    List<detcbr> _ief = ctx.detcbrs.Where(x => x.cbrid == Entity.cbrid).ToList();
                    decimal _ht = 0, _dc = 0, _fodec = 0, _totalttc = 0, _tva = 0, _totalht = 0, _vdc = 0, _vfodec = 0, _vtva = 0, _ttc = 0, new_ht = 0;
                    ctx.Database.BeginTransaction();
                    foreach (var dd in _ief)
                    {
                        // Products are read through ctx and tracked, but only the raw update below
                        // writes anything.
                        var rr = ctx.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                        // Tariff ids above 1 take the product's second price set, all others the
                        // first.
                        if (ttac > 1)
                        {
                            new_ht = rr.ht_vente2;
                            _ttc = rr.ttc_vente2;
                        }
                        else
                        {
                            new_ht = rr.ht_vente;
                            _ttc = rr.ttc_vente;
                        }
                        // totalhtnet uses remise alone. Example: price 12, qte 5 and remise 10
                        // give totalht 60 and totalhtnet 54.
                        dd.totalht = (new_ht) * dd.qte;
                        dd.totalhtnet = (new_ht) * dd.qte * (1 - dd.remise / 100);
                        // Taxes keep the rates stored on the line, taxe1, taxe2 and tva, not the
                        // product's current rates.
                        _dc = dd.taxe1;
                        _fodec = dd.taxe2;
                        _vdc = dd.totalhtnet * dd.taxe1 / 100;
                        _totalht = dd.totalhtnet;

                        _vfodec = (_totalht) * (_fodec / 100);
                        _totalht = _totalht * (1 + (_fodec / 100) + (_dc / 100));


                        _vtva = (_totalht) * (dd.tva / 100);
                        _totalht = _totalht * (1 + (dd.tva / 100));
                        _totalttc = dd.totalht + _vdc + _vfodec + _vtva;
                        // Net TTC is the net HT plus the three tax amounts. Example: 54 with dc 1,
                        // fodec 1 and VAT 19 gives 54 + 0.54 + 0.54 + 10.3626 = 65.4426.
                        dd.totalttcnet = dd.totalhtnet + _vdc + _vfodec + _vtva;
                        dd.ht = new_ht;
                        _ttc = dd.ht * (1 + ((_dc / 100) + (_fodec / 100))) * (1 + (dd.tva / 100));
                        dd.ttc = _ttc;
                        // Tax rates are not part of the statement because they are unchanged. Only
                        // prices, tax amounts and totals are rewritten.
                        ctx.Database.ExecuteSqlRaw(@"update detcbrs set ht={0},ttc={1},vtaxe1={2},vtaxe2={3},vtva={4},totalttc={5},totalttcnet={6},totalhtnet={7},totalht={8} where detcbrid={9}", new_ht, _ttc, _vdc, _vfodec, _vtva, _totalttc, dd.totalttcnet, dd.totalhtnet, dd.totalht, dd.detcbrid);
                    }
                    ctx.Database.CommitTransaction();
                }
                catch (Exception ex)
                {
                    ctx.Database.RollbackTransaction();
                }
                // myrefresh reloads the entity and so runs OnEntityChanged again. It first copies
                // the current mode, client and site into the previous-value fields, so that nested
                // pass runs no further recalculation.
                myrefresh();
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// Starts at the user's site from mydbinit, so a new slip shows that site before any entity
        /// is loaded.
        /// </summary>
        private int _Mysiteid = mydbinit.mysite.siteid;
        public int Mysiteid
        {
            get => _Mysiteid;
            set
            {
                if (_Mysiteid == value)
                    return;
                _Mysiteid = value;
                RaisePropertyChanged(x => x.Mysiteid);
                // A site id of 0 is kept on the screen but never written to the entity.
                if (_Mysiteid > 0)
                {
                    Entity.siteid = Mysiteid;
                }
            }
        }
        /// <summary>
        /// Holds the site picked in the view. Only Mysiteid is written to Entity.
        /// </summary>
        private site selectedsite;

        public site Selectedsite
        {
            get => selectedsite;
            set
            {
                if (selectedsite == value)
                    return;
                selectedsite = value;
                RaisePropertyChanged(x => x.Selectedsite);
            }
        }


        private List<site> _Lookupsite;

        /// <summary>
        /// Stays null until an entity exists. The list is then read once and kept for the life of
        /// the view model.
        /// </summary>
        public List<site> Lookupsite
        {
            get
            {

                // Sites are loaded once, and only after an entity exists.
                if (Entity != null && _Lookupsite == null)
                {
                    _Lookupsite = mycontext.sites.ToList();
                }

                return _Lookupsite;
            }
            set
            {
                if (_Lookupsite == value)
                    return;
                _Lookupsite = value;
                RaisePropertyChanged(x => x.Lookupsite);
            }
        }
        public void recalculdet()
        {
            try
            {
                // Runs only when the payment mode differs from the one seen at the last load. In
                // every case it ends with a refresh.
                if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
                {
                    // Entity.modepieceid holds the new mode here, because the Mymodeid setter
                    // writes it through.
                    var rr = mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                    if (rr != null)
                    {
                        // Both flags are tested first. The istva and istaxe branches below
                        // therefore see only one flag set.
                        if (rr.istaxe && rr.istva)
                        {
                            using var ctx = new Galvalia.Model.departmentContext();
                            try
                            {
                                ctx.Database.BeginTransaction();
                                // Both flags clear all taxes in one statement and make every TTC
                                // figure equal its HT figure.
                                ctx.Database.ExecuteSqlRaw(@"update detcbrs set taxe1=0,taxe2=0,tva=0,vtaxe1=0,vtaxe2=0,vtva=0,ttc=ht,totalttc=totalht,totalttcnet=totalhtnet where cbrid={0}", Entity.cbrid);
                                ctx.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                ctx.Database.RollbackTransaction();
                            }
                        }
                        else if (rr.istva)
                        {
                            decimal _ht = 0, _dc = 0, _fodec = 0, _totalttc = 0, _tva = 0, _totalht = 0, _vdc = 0, _vfodec = 0, _vtva = 0, _ttc = 0;
                            using var ctx = new Galvalia.Model.departmentContext();
                            try
                            {
                                var query = ctx.detcbrs.Where(x => x.cbrid == Entity.cbrid);
                                ctx.Database.BeginTransaction();
                                foreach (var dd in query)
                                {
                                    var rr1 = ctx.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                    // dc and fodec come back from the product's current sale
                                    // rates, while VAT is set to 0.
                                    _dc = rr1.dcvente;
                                    _fodec = rr1.fodecvente;
                                    // Example: totalhtnet 90 with dc 1 and fodec 1 gives vtaxe1
                                    // 0.9 and vtaxe2 0.9, and 91.8 stored in totalttcnet. With
                                    // totalht 100, totalttc is 101.8.
                                    _vdc = dd.totalhtnet * _dc / 100;
                                    _totalht = dd.totalhtnet;
                                    _vfodec = (_totalht) * (_fodec / 100);
                                    _totalht = _totalht * (1 + (_fodec / 100) + (_dc / 100));
                                    // totalttc is built on gross HT, while totalttcnet receives
                                    // the net HT plus dc and fodec.
                                    _totalttc = dd.totalht + _vdc + _vfodec;
                                    _ttc = dd.ht * (1 + ((_dc / 100) + (_fodec / 100)));
                                    ctx.Database.ExecuteSqlRaw(@"update detcbrs set taxe1={0},taxe2={1},tva=0,vtaxe1={2},vtaxe2={3},vtva=0,ttc={4},totalttc={5},totalttcnet={6} where detcbrid={7}", _dc, _fodec, _vdc, _vfodec, _ttc, _totalttc, _totalht, dd.detcbrid);

                                }
                                ctx.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                ctx.Database.RollbackTransaction();
                            }
                        }
                        else if (rr.istaxe)
                        {
                            decimal _ht = 0, _dc = 0, _fodec = 0, _totalttc = 0, _tva = 0, _totalht = 0, _vdc = 0, _vfodec = 0, _vtva = 0, _ttc = 0;
                            using var ctx = new Galvalia.Model.departmentContext();
                            try
                            {
                                var query = ctx.detcbrs.Where(x => x.cbrid == Entity.cbrid);
                                ctx.Database.BeginTransaction();
                                foreach (var dd in query)
                                {
                                    var rr1 = ctx.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                    // Example: totalhtnet 90 and VAT 19 give vtva 17.1,
                                    // totalttcnet 107.1 and, with totalht 100, totalttc 117.1.
                                    _totalht = dd.totalhtnet;
                                    _tva = rr1.tvavente;
                                    _vtva = (_totalht) * (_tva / 100);
                                    _totalht = _totalht * (1 + (_tva / 100));
                                    // In this branch dc and fodec stay at 0, so only VAT is
                                    // stored.
                                    _totalttc = dd.totalht + _vtva;
                                    _ttc = dd.ht * (1 + ((_tva / 100)));
                                    ctx.Database.ExecuteSqlRaw(@"update detcbrs set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detcbrid={9}", _dc, _fodec, _tva, _vdc, _vfodec, _vtva, _ttc, _totalttc, _totalht, dd.detcbrid);
                                }
                                ctx.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                ctx.Database.RollbackTransaction();
                            }
                        }
                        else
                        {
                            decimal _ht = 0, _dc = 0, _fodec = 0, _totalttc = 0, _tva = 0, _totalht = 0, _vdc = 0, _vfodec = 0, _vtva = 0, _ttc = 0;
                            using var ctx = new departmentContext();
                            try
                            {
                                var query = ctx.detcbrs.Where(x => x.cbrid == Entity.cbrid);
                                ctx.Database.BeginTransaction();
                                foreach (var dd in query)
                                {
                                    var rr1 = ctx.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                    // Every tax comes back from the product's current sale rates.
                                    _dc = rr1.dcvente;
                                    _fodec = rr1.fodecvente;
                                    _vdc = dd.totalhtnet * _dc / 100;
                                    // Example: totalhtnet 90 with dc 1, fodec 1 and VAT 19 gives
                                    // vtaxe1 0.9, vtaxe2 0.9, vtva 17.442 and totalttcnet 109.242.
                                    _totalht = dd.totalhtnet;

                                    _vfodec = (_totalht) * (_fodec / 100);
                                    _totalht = _totalht * (1 + (_fodec / 100) + (_dc / 100));

                                    var _vat = rr1.tvavente;
                                    _vtva = (_totalht) * (_vat / 100);
                                    _totalht = _totalht * (1 + (_vat / 100));
                                    _totalttc = dd.totalht + _vdc + _vfodec + _vtva;
                                    // Without flags every tax is restored from the product record.
                                    // Example: HT 100, dc 1, fodec 1, tva 19 gives TTC 121.38.
                                    _ttc = dd.ht * (1 + (_dc / 100) + (_fodec / 100) ) * (1+(_vat / 100));
                                    ctx.Database.ExecuteSqlRaw(@"update detcbrs set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detcbrid={9}", _dc, _fodec, _vat, _vdc, _vfodec, _vtva, _ttc, _totalttc, _totalht, dd.detcbrid);
                                }
                                ctx.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                ctx.Database.RollbackTransaction();
                            }
                        }
                    }
                }
                // Runs in every case, whether or not the mode changed, so callers such as
                // Updateprix always end with a reloaded header.
                myrefresh();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Called from OnEntityChanged when the site differs from the last load. Every line of the
        /// slip takes Mysiteid in one statement.
        /// </summary>
        public void recalculsite()
        {
            try
            {
                using var ctx = new Galvalia.Model.departmentContext();
                try
                {
                    ctx.Database.BeginTransaction();
                    // Moving the slip to another site also moves all its lines.
                    ctx.Database.ExecuteSqlRaw(@"update detcbrs set siteid={0} where cbrid={1}", Mysiteid, Entity.cbrid);
                    ctx.Database.CommitTransaction();
                }
                catch (Exception ex)
                {
                    ctx.Database.RollbackTransaction();
                }
                // Reloads the header after the commit or rollback. As with the other
                // recalculations, this nested reload triggers no further recalculation.
                myrefresh();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        private void ChildViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Resetting Entity to null and back forces bindings to re-read every entity value.
            cbr currentEntity = Entity;
            Entity = null;
            Entity = currentEntity;
            // After the entity is reset, every property of the view model is announced as changed,
            // so bound controls that do not depend on Entity re-read too.
            this.RaisePropertiesChanged();
        }

        /// <summary>
        /// Copies the screen selections into Entity, applies the new-slip defaults or the locks on
        /// a stored slip, and only then lets the base class save. Returning false keeps the screen
        /// unsaved.
        /// </summary>
        protected override bool SaveCore()
        {
            bool isNew = IsNew();
            try
            {
                if (Selectedclient != null)
                {
                    // Selectedclient wins over whatever clientid the entity held, since it is the
                    // client the user sees.
                    Entity.clientid = Selectedclient.clientid;


                }
                // A null Selectedetat leaves the entity's state as written by the Myetatid setter.
                if (Selectedetat != null)
                    Entity.etatblid = Selectedetat.etatblid;
                // The mode from the selector is used only when the entity has none yet.
                if (Entity.modepieceid <= 0 && Selectedmode != null)
                    Entity.modepieceid = Selectedmode.modepieceid;
                if (IsNew())
                {
                    // A new slip falls back to the user's site, records the user and takes the
                    // next number within the slip date's year.
                    if (Mysiteid <= 0) Entity.siteid = mydbinit.mysite.siteid;

                    Entity.userid = mydbinit.userid;
                    // The number is computed just before the save, from the untracked cbrs and the
                    // year of cbrdate.
                    Entity.cbrnumero = cbr.Getnumber(mycontext.cbrs.AsNoTracking(), Entity.cbrdate.Year);
                }
                else
                {
                    // A transferred slip cannot be saved, nor can one with quantities and an
                    // assigned settlement.
                    if (Entity.transfere)
                    {
                        DXMessageBox.Show("Operation Réfusé,BR Transferé ! ");
                        return false;
                    }
                    if (Entity.totalqte > 0)
                    {
                        if (Entity.acompte > 0)
                        {
                            DXMessageBox.Show("Operation Réfusé,Reglement affecté ! ");
                            return false;
                        }
                    }
                }
                // The base class performs the actual save. Its result is returned to the save
                // command.
                return base.SaveCore();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
                return false;

            }
        }
        [Command]
        public void ViewLoaded()
        {
            try
            {
                if (!IsNew())
                {

                    Loadedcommande = true;
                    EditOrder(0);
                }
            }
            catch (Exception ex)
            { }
            Loadedcommande = true;
        }
        /// <summary>
        /// Tab-loaded flags. A tab loads when its flag is false and then sets the flag. Clearing
        /// Loadeddetail forces the next EditOrder(0) to rebuild the detail tab.
        /// </summary>
        public bool Loadeddetail { get; set; } = false;
        public bool Loadedbls { get; set; } = false;
        public bool Loadedtickets { get; set; } = false;
        public bool Loadedcommande { get; set; } = false;
        bool Loadedreglement { get; set; } = false;
        bool Loadednote { get; set; } = false;
        public bool Loadedpiece { get; set; } = false;
        public bool loadeddepense { get; set; } = false;
        /// <summary>
        /// Frame supplied by LoadFram. Without it the detail view cannot be shown outside grid-row
        /// mode.
        /// </summary>
        Frame myfram = null;
        [Command]
        public void LoadFram(object obj)
        {
            try
            {
                if (obj != null)
                {
                    myfram = obj as Frame;
                    EditOrder(0);
                }
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        [Command]
        public virtual void EditOrder(object parameter)
        {
            try
            {
                // Nothing loads before the view is loaded, unless grid-row entry is on.
                if ((!Loadedcommande ) && !mydbinit.saisiegridrow) return;
                if (parameter is int)
                {
                    var myvalue = (int)parameter;
                    if (myvalue == 0 && !Loadeddetail)
                    {

                        // A new slip has no lines or key to pass on, so no tab is loaded for it.
                        if (this == null || Entity == null || IsNew()) return;
                        // Grid-row mode fills the lines in place. Otherwise the detail view is
                        // shown in the frame captured by LoadFram.
                        if (mydbinit.saisiegridrow)
                        {
                            remplirgriddet();
                            Loadeddetail = true;
                            
                        }else
                        {
                        if (myfram == null) return;
                            var navigationService = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
                            var parameters = new Dictionary<string, object>
                    {
                            {"typeid", 5},
                            {"documentid", Entity.cbrid },
                            {"clientid",Entity.clientid},
                            {"date",Entity.cbrdate},
                            {"siteid",Entity.siteid},
                            { "Mymode",Selectedmode!=null &&  Selectedmode.modepieceid == Entity.modepieceid ? Selectedmode : mydbinit.mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault()},
                            {"nochange",Entity.totalqte>0 && Entity.acompte>0},
                            {"istransfere",Entity.transfere}
                 };
                        var vm = new detailventeViewModel();
                        vm.setparams(parameters);
                        // Registers this view model as the parent of the detail view model through
                        // the DevExpress parent view model support.
                        vm.SetParentViewModel(this);
                        var detailView = new detailView { DataContext = vm };
                        if (myfram != null)
                        {
                            myfram.Navigate(detailView);
                            // The flag is set only after navigation, so a missing frame allows a
                            // later retry.
                            Loadeddetail = true;
                        }
                        }
                    }
                    else if (parameter is int && (int)parameter == 2)
                    {
                        if (!Loadedpiece)
                        {
                            if (this == null || Entity == null || IsNew()) return;
                            // Attachments are opened through the named frame navigation service
                            // with typeid 5 and this slip's id and client.
                            var navigationService = this.GetService<INavigationService>("dxFrameNavigationpiece");
                            navigationService.Navigate("piecejointeView", new Dictionary<string, object>
                            {
                                {"typeid", 5},
                                {"documentid", Entity.cbrid },
                                {"clientid",Entity.clientid}
                            }, this);
                            Loadedpiece = true;
                        }
                    }
                    else if (parameter is int && (int)parameter == 3)
                    {
                        if (!Loadednote)
                        {
                            if (this == null || Entity == null || IsNew()) return;
                            // Notes use their own named navigation service with the same typeid
                            // and keys as the attachments.
                            var navigationService = this.GetService<INavigationService>("dxFrameNavigationnote");
                            navigationService.Navigate("noteView", new Dictionary<string, object>
                            {
                                {"typeid", 5},
                                {"documentid", Entity.cbrid },
                            {"clientid",Entity.clientid}
                            }, this);
                            Loadednote = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Builds a credit note from the slip header and from the lines not yet fully transferred
        /// (qtetrans &lt; qte), numbered by the current year.
        /// </summary>
        void createfacture()
        {
            try
            {
                // A new slip has no lines to copy, and a transferred slip is not transferred
                // again.
                if (IsNew() || Entity.transfere) return;
                long id = 0;
                // The cavoir number is taken for the current year, not the slip year, before the
                // transaction starts.
                long number = cavoir.Getnumber(mycontext.cavoirs, DateTime.Now.Year, 0, 0);
                // The query is deferred, so the open lines are read from mycontext when the loop
                // below enumerates them.
                var query = Galvalia.Model.detcbr.GetProduitInfo(mycontext.detcbrs.Where(x => x.cbrid == Entity.cbrid && x.qtetrans < x.qte));
                using var ctx = new Galvalia.Model.departmentContext();
                try
                {
                    ctx.Database.BeginTransaction();
                    // Header totals are copied from the slip as they stand. netapayer equals the
                    // slip TTC, and droittimbre and tauxrs come from mydbinit.mysociete. Both
                    // dates are today's date.
                    var cfact = new cavoir { cavoirnumero = number, cavoirdate = DateTime.Now.Date, datecreation = DateTime.Now.Date, clientid = Entity.clientid, etatfactureid = 1, modepieceid = Entity.modepieceid, cbrid = Entity.cbrid, siteid = Entity.siteid, totalbrutht = Entity.totalbrutht, totalnetht = Entity.totalnetht, remise = Entity.remise, totalqte = Entity.totalqte, vremise = Entity.vremise, totalttc = Entity.totalttc, totaltva = Entity.totaltva, netapayer = Entity.totalttc, droittimbre = mydbinit.mysociete.droittimbre, tauxrs = mydbinit.mysociete.tauxrs, employeeid = Entity.employeeid, raison = Entity.raison, description = Entity.description };
                    ctx.cavoirs.Add(cfact);
                    // The header is saved first so its generated id can be set on the lines, all
                    // inside one transaction.
                    ctx.SaveChanges();
                    foreach (var rr in query)
                        ctx.detcavoirs.Add(new detcavoir { cavoirid = cfact.cavoirid, produitid = rr.produitid, description = rr.description, ordre = rr.ordre, taxefamilleid = rr.taxefamilleid, qte = rr.qte, ht = rr.ht, ttc = rr.ttc, totalht = rr.totalht, totalhtnet = rr.totalhtnet, totalttc = rr.totalttc, totalttcnet = rr.totalttcnet, remise = rr.remise, remise2 = rr.remise2, tva = rr.tva, vtva = rr.vtva, taxe1 = rr.taxe1, vtaxe1 = rr.vtaxe1, taxe2 = rr.taxe2, vtaxe2 = rr.vtaxe2, taxe3 = rr.taxe3, vtaxe3 = rr.vtaxe3, taxe4 = rr.taxe4, vtaxe4 = rr.vtaxe4, detcbrid = rr.detcbrid, siteid = Entity.siteid, date = cfact.cavoirdate });
                    ctx.SaveChanges();
                    id = cfact.cavoirid;
                    ctx.Database.CommitTransaction();
                }
                catch (DbException ex)
                {
                    // A database error undoes the header and its lines together and leaves id at
                    // 0.
                    ctx.Database.RollbackTransaction();
                    MessageBox.Show(ex.Message);
                }
                // id stays 0 unless the commit succeeded, so the credit note tab opens only for a
                // stored note.
                if (id > 0)
                {
                    // The tab key is Avoir followed by the new id, so each cavoir gets its own
                    // tab.
                    var p1 = string.Format("Avoir{0}", id);
                    var par = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseAncestorOrCreate, PrimaryKey = id, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                    var _vm = cavoirViewModel.Create(null, par, p1);
                    _vm.ParentViewModel = this;
                    // Grid-row entry opens the window view of the cavoir, otherwise the standard
                    // view. The tab title comes from the NouvelleFact dictionary entry, with a
                    // built-in fallback.
                    if (mydbinit.saisiegridrow)
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cavoirwindowView(_vm) { DataContext = _vm }, string.Format(mydbinit.dictionnary.TryGetValue("NouvelleFact","Avoir Vente N° {0}"), number), p1,null));
                    else DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new Views.cavoirView { DataContext = _vm }, string.Format(mydbinit.dictionnary.TryGetValue("NouvelleFact", "Avoir Vente N° {0}"), number), p1,null));

                }
                // The transfer flag is set only on the in-memory entity, so it reaches the
                // database only with a later save.
                Entity.transfere = true;
            }
            catch (DbException ex)
            {
                MessageBox.Show(ex.Message, "Erreur: " + ex.HResult.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        [Command]
        public virtual void Transfert(object parameter)
        {
            try
            {
                // Only saved slips that have not been transferred can be transferred. The transfer
                // window opens before the credit note is created.
                if (IsNew() || Entity.transfere) return;
                var m = new mastertransfert();
                var mr = new masterfactViewModel(m);
                var parametr = new Dictionary<string, object>
                {
                    {"typeid",5},
                    {"typetransfertid",6},
                    {"documentid", Entity.cbrid },
                    {"modeid", Entity.modepieceid },
                    {"siteid",Entity.siteid},
                    {"Mytitle", "Transfert BR de Vente N° : " + Entity.cbrnumero.ToString() + " ---> Avoir"}
                };
                mr.getparams(parametr);
                m.DataContext = mr;
                m.Closed += R_Closed;
                mydbinit.Showwindow(m);
                createfacture();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        #region modeP et clients
        /// <summary>
        /// Backing field for the payment mode id. It is 0 until OnEntityChanged or a client's
        /// default mode sets it.
        /// </summary>
        private int mymodeid;
      
        /// <summary>
        /// Writes through to Entity.modepieceid. OnEntityChanged compares this value with
        /// ancienmodeid to decide whether recalculdet runs.
        /// </summary>
        public int Mymodeid
        {
            get => mymodeid;
            set
            {
                if (mymodeid == value)
                    return;
                mymodeid = value;
                RaisePropertyChanged(x => x.Mymodeid);
                Entity.modepieceid = Mymodeid;
            }
        }
        /// <summary>
        /// Client balance and due amount shown beside the client. They are non-virtual, so each
        /// assignment is followed by an explicit raise.
        /// </summary>
        public decimal MySolde { get; set; }
        public decimal MyEcheance { get; set; }
        /// <summary>
        /// Starts at 0, not null.
        /// </summary>
        private int? myemployeeid=0;
        /// <summary>
        /// Writes through to Entity.employeeid, so the employee chosen on screen is saved with the
        /// slip.
        /// </summary>
        public  int? Myemployeeid
        {
            get => myemployeeid;
            set
            {
                if (myemployeeid == value)
                    return;
                myemployeeid = value;
                RaisePropertyChanged(x => x.Myemployeeid);
                Entity.employeeid = Myemployeeid;
            }
        }
        private long myclientid =0;
        /// <summary>
        /// Writes through to Entity.clientid, then loads the client to fill the balance, due amount
        /// and selection. Selectedclient is assigned first, and on a new slip its setter may
        /// already set the employee and default mode before the check below runs.
        /// </summary>
        public long Myclientid
        {
            get => myclientid;
            set
            {
                if (myclientid == value)
                    return;
                myclientid = value;
                RaisePropertyChanged(x => x.Myclientid);
                Entity.clientid = Myclientid;
                try
                {
                    // An id of 0 or less clears the selected client.
                    if (Myclientid > 0)
                    {
                        var LookUpclients = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                        if (LookUpclients != null)
                        {
                            Selectedclient = LookUpclients;
                            MySolde = LookUpclients.solde;
                            RaisePropertyChanged(x => x.MySolde);
                            MyEcheance = LookUpclients.echeance;
                            RaisePropertyChanged(x => x.MyEcheance);
                            if (IsNew())
                            {
                                // On a new slip the client's employee is taken only when none is
                                // chosen yet.
                                if (Myemployeeid == null)
                                {
                                    if (LookUpclients.employeeid != null)
                                    {
                                        Myemployeeid = LookUpclients.employeeid;
                                        RaisePropertyChanged(x => x.Myemployeeid);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        Selectedclient = null;
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }
        private object selectedclient2;
        /// <summary>
        /// Receives the row selected in the asynchronous client lookup. The change is raised even
        /// when the same row is set again.
        /// </summary>
        public object Selectedclient2
        {
            get { return selectedclient2; }
            set
            {
                if (selectedclient2 != value)
                {
                    selectedclient2 = value;
                }
                RaisePropertyChanged(x => x.Selectedclient2);
                if (value != null)
                {
                    // Rows from the asynchronous client lookup arrive as thread-safe proxies; the
                    // client entity is their OriginalRow.
                    var rr = (DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                    if (rr.OriginalRow != null)
                        Selectedclient = (client)rr.OriginalRow;
                    else
                        Selectedclient = null;
                }
                else
                {
                    // A null selection clears Selectedclient.
                    if (Selectedclient != value)
                        Selectedclient = null;
                }

            }
        }

       
        private client selectedclient;
        /// <summary>
        /// Holds the full client row. SaveCore copies its id into Entity, and its discount, ceiling
        /// and tariff fields drive line pricing.
        /// </summary>
        public client Selectedclient
        {
            get => selectedclient;
            set
            {
                if (selectedclient == value)
                    return;
                selectedclient = value;
                RaisePropertyChanged(x => x.Selectedclient);
                // On a new slip the client's employee replaces the current one whenever the client
                // has one.
                if (Selectedclient != null && IsNew())
                {
                    if (Selectedclient.employeeid != null ) 
                    {
                        Myemployeeid = Selectedclient.employeeid;
                        RaisePropertyChanged(x => x.Myemployeeid);
                    }
                }
                // A client's default payment mode is applied only to new slips, and only when it
                // is above 1.
                if (IsNew() &&Selectedclient != null &&  Selectedclient.modepieceid!= null && Selectedclient.modepieceid> 1 )
                {
                    // Going through the Mymodeid setter, the client's mode is written into
                    // Entity.modepieceid as well.
                    Mymodeid = (int)Selectedclient.modepieceid;
                    RaisePropertyChanged(x => x.Mymodeid);
                }

            }
        }


        /// <summary>
        /// Payment mode used for line taxes. getproduitbyid resolves it lazily from Mymodeid, and
        /// SaveCore uses it only when the entity has no mode.
        /// </summary>
        private modepiece selectedmode;
        public modepiece Selectedmode
        {
            get => selectedmode;
            set
            {
                if (selectedmode == value)
                    return;
                selectedmode = value;
                RaisePropertyChanged(x => x.Selectedmode);
            }
        }
        /// <summary>
        /// State picked in the view. SaveCore copies its id into Entity when it is not null.
        /// </summary>
        private etatbl selectedetat;
        public etatbl Selectedetat
        {
            get => selectedetat;
            set
            {
                if (selectedetat == value)
                    return;
                selectedetat = value;
                RaisePropertyChanged(x => x.Selectedetat);
            }
        }
        private employee selectedemployee;

        /// <summary>
        /// The lookup collections are created by the base class from the unit of work repositories
        /// named in the second argument.
        /// </summary>
        public IEntitiesViewModel<modepiece> Lookupmode
        {
            get { return GetLookUpEntitiesViewModel(x => x.Lookupmode, x => x.modepieces); }
        }
        
        public IEntitiesViewModel<employee> Lookupemployees
        {
            get { return GetLookUpEntitiesViewModel(x => x.Lookupemployees, x => x.employees); }
        }

        public employee Selectedemployee
        {
            get => selectedemployee;
            set
            {
                if (selectedemployee == value)
                    return;
                selectedemployee = value;
                RaisePropertyChanged(x => x.Selectedemployee);
            }
        }

        public IEntitiesViewModel<etatbl> Lookupetat
        {
            get { return GetLookUpEntitiesViewModel(x => x.Lookupetat, x => x.etatbls); }
        }
        /// <summary>
        /// Clients are projected through client.GetclientInfo and sorted by nom before binding.
        /// </summary>
        public IEntitiesViewModel<client> LookUpclients { get { return GetLookUpEntitiesViewModel(x => x.LookUpclients, x => x.clients, x => Galvalia.Model.client.GetclientInfo(x).OrderBy(v => v.nom)); } }
        #endregion

        void closereglement()
        {
            try
            {
                // After a refund the slip can be printed automatically before the refresh.
                if (mydbinit.isprintblafterreglement) MyPrint("etat_cbr");
                myrefresh();
            }
            catch (Exception)
            {

                throw;
            }
        }
        public void CreateDocument(object arg)
        {
            try
            {
                string cleonglet = "produitViewNew";
                var par = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseAncestorOrCreate, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                cbrViewModel _vm;
                if (arg is string)
                {
                    switch ((string)arg)
                    {
                        case "retourargent":
                            // The refund dialog receives the current entity. Its close runs
                            // closereglement.
                            var retourargent = new Views.retourargent(Entity);
                            retourargent.Closed += (sender, e) => { closereglement(); };
                            retourargent.ShowDialog();
                            break;
                        case "produit":
                            par = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseAncestorOrCreate, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                            // The current date in the tab key keeps new-record tabs distinct from
                            // existing ones.
                            cleonglet = "produitViewNew" + DateTime.Now.ToLongDateString();
                            // The new product's view model gets this one as its parent before its
                            // tab is added.
                            var _vmproduit = ProduitViewModel.Create(null, par, cleonglet,null,1);
                            _vmproduit.ParentViewModel =this;
                           DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.produitView(0) { DataContext = _vmproduit }, "Nouveau Produit", cleonglet,null));
                            break;
                        case "client":
                            par = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseAncestorOrCreate, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                            cleonglet = "clientViewNew" + DateTime.Now.ToLongDateString();
                            var _vmclient = clientViewModel.Create(null, par, cleonglet);
                            _vmclient.ParentViewModel =this;
                           DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.clientView(0) { DataContext = _vmclient }, "Nouveau Client", cleonglet,null));
                            break;
                        case "cbr":
                            // The current tab is closed before a new return slip opens.
                            MyClose();
                            par = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseAncestorOrCreate, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                            cleonglet = "cbrViewNew" + DateTime.Now.ToLongDateString();
                            // The new slip view model is created with its own tab key and this
                            // view model as parent.
                            _vm = Create(null, par, cleonglet);
                            _vm.ParentViewModel =this;
                            DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new Views.cbrView() { DataContext = _vm }, "Nouveau Retour Vente", cleonglet,null));
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }
        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                if (Entity != null)
                    switch (obj.ToString())
                    {
                        case "etat_cbr": mycalcul.PrintMycbr(Entity, false); break;
                        case "nv": mycalcul.PrintMycbr(Entity, true); break;
                    }
            }
            catch (Exception ex)
            {

                MessageBox.Show(ex.Message);
            }
        }
    }
}
