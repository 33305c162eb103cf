/*
 * Edits one cticket and its detcticket lines through the DevExpress single-object base class, and
 * shows the lines as Detailvente rows in Listedets. Line changes bypass the base unit of work:
 * each one is written in its own departmentContext, through entities or raw SQL inside a
 * transaction. Afterwards remplirgriddet and myrefresh read the grid and the ticket back.
 * OnEntityChanged copies the entity into the My* properties and compares mode, client and site
 * with the ancien* snapshots, calling recalculdet, recalcultarif or recalculsite when one differs.
 * SaveCore checks the client and the ticket state before numbering, and Transfert turns a saved
 * ticket into a cfacture.
 */
using DevExpress.Mvvm.DataAnnotations;
using DevExpress.Mvvm;
using DevExpress.Mvvm.POCO;
using DevExpress.Mvvm.DataModel;
using DevExpress.Mvvm.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Galvalia.Common;
using Galvalia.Model;
using System.ComponentModel;
using System.Windows.Controls;
using Galvalia.Views;
using Galvalia.departmentContextDataModel;
using Microsoft.EntityFrameworkCore;

namespace Galvalia.ViewModels;

/// <summary>
/// Keyed by a long. Detail tabs load lazily through EditOrder, guarded by the Loaded* flags.
/// mydbinit.saisiegridrow decides whether the lines live in Listedets or in a detailventeView
/// navigated into a frame.
/// </summary>
public class cticketViewModel : SingleObjectViewModel<cticket, long, IdepartmentContextUnitOfWork>
{
    /// <summary>
    /// Backing list for the grid. addrowdet and Rorder read this field directly, so remplirgriddet
    /// must have run first; otherwise the null list raises an exception that those methods catch.
    /// </summary>
    private ObservableCollection<Detailvente> _Listedets;
    public System.Windows.WindowState WindowState { get; set; }

    #region commande avance
    /// <summary>
    /// Prints the current ticket through mycalcul.PrintMycticket. A parameter whose text is "1"
    /// passes true then false as the flags; anything else, null included, passes only false.
    /// Nothing happens without an entity, and any print error is shown in a message box.
    /// </summary>
    [Command]
    public void MyPrint(object obj)
    {
        try
        {
            if (Entity != null)
            {
                if (obj != null && obj.ToString() == "1")
                {
                    mycalcul.PrintMycticket(Entity, true, false);
                }
                else
                {
                    mycalcul.PrintMycticket(Entity, false);
                }
            }
        }
        catch (Exception ex)
        { MessageBox.Show(ex.Message); }
    }

    /// <summary>
    /// Factory used instead of the protected constructor. ViewModelSource.Create builds the
    /// DevExpress POCO subclass, which turns the [Command] methods into bindable commands and makes
    /// virtual properties such as TileEdit raise change notifications.
    /// </summary>
    public static cticketViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
    {
        return ViewModelSource.Create(() => new cticketViewModel(unitOfWorkFactory, parametre, docid));
    }
    private long cltid;
    /// <summary>
    /// Read once when the instance is built. OnEntityChanged uses it to lock the client of a saved
    /// ticket that already has quantities, so a right granted later does not reach a ticket that is
    /// already open.
    /// </summary>
    private bool notupdateclient = !mydbinit.verifdroitbyname("updateclient");
    /// <summary>
    /// With no factory given, the shared one from UnitOfWorkSource is used. The base class works on
    /// the ctickets repository and uses cticketnumero as the entity's display value.
    /// </summary>
    protected cticketViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.ctickets, x => x.cticketnumero)
    {
        // The parameter is handed to the base before the rest of the setup, so the IsNew test
        // below runs after the base has handled it.
        OnParameterChanged(parametre);
        Docid = docid;
        // True only when the configured second row height is positive.
        Mywidhrow2 = mydbinit.heightrow2 > 0;
        cltid = cltid;
        if (IsNew())
        {
            Myclientid = cltid;
        }
        // The HT margin shows when margins are enabled and the user is either logged in as Admin
        // or holds showmargeht; the TTC margin has no Admin exception. Both are plain
        // auto-properties, so the change is raised by hand.
        Showmargeht = mydbinit.showmarge && (mydbinit.CurrentUser.login == "Admin" || mydbinit.CurrentUserdroit.showmargeht);
        this.RaisePropertyChanged(vm => vm.Showmargeht);
        Showmargettc = mydbinit.showmarge && mydbinit.CurrentUserdroit.showmargettc;
        this.RaisePropertyChanged(vm => vm.Showmargettc);
    }

    /// <summary>
    /// Re-reads the ticket by key after telling the base it was saved. It works like myrefresh but
    /// updates neither the ancien* snapshots nor the client balances, and any error is ignored.
    /// </summary>
    public void reload()
    {
        try
        {
            OnEntitySaved(Entity.cticketid, Entity, false);
            LoadEntityByKey(Entity.cticketid);
        }
        catch (Exception ex) { }
    }

    /// <summary>
    /// Opens the sales history dialog for one product of this ticket. A null id, or an id absent
    /// from LookUpproduits, returns without a window. Otherwise the dialog gets the ticket id,
    /// typeid 2, the product, the client and a title built from the product label.
    /// </summary>
    [Command]
    public void ShowMyJournal(long? prid = null)
    {
        try
        {
            if (prid == null)
            {
                return;
            }
            var pr = LookUpproduits.FirstOrDefault(x => x.produitid == prid);
            if (pr == null)
            {
                return;
            }
            var vuehistorique = new historiqueproduitView(null);
            var dict = new Dictionary<string, object>
        {
            { "documentid", Entity.cticketid },
            { "typeid", 2 },
            { "Mytitle", "Historique Vente : " + pr.produitlibelle},
            {"prodid",prid },
            {"clientid",Myclientid}
        };
            vuehistorique.getparams(dict);
            vuehistorique.ShowDialog();
        }
        catch (Exception ex) { }
    }

    /// <summary>
    /// Rebuilds Listedets as a new collection. A new ticket gets an empty one. A saved ticket reads
    /// detcticketviews without tracking and sorts by ordre descending, so the first row holds the
    /// highest ordre, which addrowdet uses to number the next line: ordres 1, 2, 3 come back as 3,
    /// 2, 1 and the next line gets 4. Errors leave the previous list in place.
    /// </summary>
    public void remplirgriddet()
    {
        try
        {
            if (IsNew())
            {
                Listedets = new ObservableCollection<Detailvente>();
            }
            else
            {
                Listedets = new ObservableCollection<Detailvente>(
                    Detailvente.GetInfocticket(mycontext.detcticketviews.AsNoTracking().Where(x => x.documentid == Entity.cticketid).OrderByDescending(x => x.ordre), 0));
            }
        }
        catch (Exception ex) { }
    }
    public void deleterowdet(long id, long prodidparent = 0)
    {
        try
        {
            using (var dd = new departmentContext())
            {
                try
                {
                    dd.Database.BeginTransaction();
                    if (prodidparent > 0)
                    {
                        dd.Database.ExecuteSqlRaw("delete from detctickets where cticketid={0} and (detcticketid={1} or produitid={2})", Entity.cticketid, id, prodidparent);
                    }
                    else
                    {
                        dd.Database.ExecuteSqlRaw("delete from detctickets where cticketid={0} and detcticketid={1}", Entity.cticketid, id);
                    }
                    dd.Database.CommitTransaction();
                }
                catch (Exception ex)
                {
                    dd.Database.RollbackTransaction();
                }
            }
            // Runs after a commit or a rollback alike, so the grid shows what the database now
            // holds.
            remplirgriddet();
            myrefresh();
        }
        catch (Exception ex) { }

    }
    /// <summary>
    /// Adds one line to the current ticket after three gates, in this order: the minimum stock
    /// rule, the discount ceilings, then merging with an existing line of the same product. A new
    /// detcticket is inserted only when all three let it through; each refusal returns before
    /// anything is written.
    /// </summary>
    public void addrowdet(Detailvente rr)
    {
        try
        {
            // modestockmin 1 asks the user to confirm, 2 refuses outright, and any other value
            // skips the check. The test compares the stock left after the sale with qtestockmin:
            // qtestock 10, qte 4 and qtestockmin 8 give 6, below 8, so the rule fires.
            if (mydbinit.modestockmin == 1)
            {
                if ((rr.qtestock - rr.qte) < rr.qtestockmin)
                {
                    if (DXMessageBox.Show("Confirmation", "Vous avez atteint le stock min de cet article, Voulez vous continuer ?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        return;
                    }
                }
            }
            else
            if (mydbinit.modestockmin == 2)
            {
                if ((rr.qtestock - rr.qte) < rr.qtestockmin)
                {
                    DXMessageBox.Show(string.Format("Stock non Disponible"));
                    return;
                }
            }
            // Ceilings apply only to lines not marked promo whose remise is strictly between 0 and
            // 100. Product remise_max, client plafonremise and user plafonremise are tested in
            // that order, each only when positive, and the first one exceeded stops the add:
            // remise 15 against remise_max 10 shows the message and returns. A product missing
            // from LookUpproduits makes pr null, and the exception is caught, so nothing is added.
            if (rr.ispromo == false)
            {
                if (rr.remise > 0 && rr.remise < 100)
                    {
                    var pr = LookUpproduits.FirstOrDefault(x => x.produitid == rr.produitid);
                    if (pr.remise_max > 0 && pr.remise_max < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + pr.remise_max.ToString("0.###"));
                        return;
                    }
                    if (Selectedclient.plafonremise > 0 && Selectedclient.plafonremise < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + Selectedclient.plafonremise.ToString("0.###"));
                        return;
                    }
                    if (mydbinit.CurrentUser.plafonremise > 0 && mydbinit.CurrentUser.plafonremise < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + mydbinit.CurrentUser.plafonremise.ToString("0.###"));
                        return;
                    }
                }
            }
            // With grouping on and moderegroupeqte other than 1, a saved row (id not null) of the
            // product in SelectedProduct absorbs the new quantity instead of a new line being
            // added. Declining the prompt reloads the grid, so it shows only stored rows again.
            if (mydbinit.isregroupeqte && mydbinit.moderegroupeqte != 1)
            {
                var el = _Listedets.Where(x => x.produitid == SelectedProduct.produitid && x.id != null).FirstOrDefault();
                if (el != null)
                {
                    if (DXMessageBox.Show("Confirmation", "Article existe déja Voulez vous Continuer ?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                    {
                        remplirgriddet();
                        return;
                    }
                    // Totals are rebuilt from the merged quantity, with the two discounts applied
                    // one after the other. Existing qte 2 plus 3, prixht 10, remise 10 and remise2
                    // 0 give qte 5, totalht 50 and totalhtnet 45. editrowdet stores the row; the
                    // grid reload follows here because editrowdet itself only refreshes the
                    // ticket.
                    el.qte = el.qte + rr.qte;
                    el.totalht = el.qte * el.prixht;
                    el.totalhtnet = el.totalht * (1M - el.remise / 100M) * (1M - el.remise2 / 100);
                    el.totalttc = el.prixttc * el.qte;
                    el.totalttcnet = el.totalttc * (1M - el.remise / 100M) * (1M - el.remise2 / 100);
                    el.prixttcnet = el.prixttc * (1M - el.remise / 100M) * (1M - el.remise2 / 100);
                    editrowdet(el); remplirgriddet();
                    return;
                }
            }
            using (var dd = new departmentContext())
            {
                try
                {
                    // tva is charged on the net HT after dc and fodec are added, while dc and
                    // fodec are charged on the net HT alone. With totalhtnet 100, dc 1, fodec 1
                    // and tva 19: vtaxe1 1, vtaxe2 1, vtva 102 × 0.19 = 19.38.
                    var vtva = rr.totalhtnet * (1 + ((rr.dc + rr.fodec) / 100m)) * (rr.tva / 100m);
                    var vtaxe1 = rr.totalhtnet * (rr.dc / 100);
                    var vtaxe2 = rr.totalhtnet * (rr.fodec / 100);
                    // The next ordre is one above the first row of Listedets, which holds the
                    // highest value because of the descending sort. An empty grid starts at 1.
                    var ordre = Listedets.FirstOrDefault();
                    int ord = 1;
                    if (ordre != null)
                    {
                        ord = ordre.ordre + 1;
                    }
                    // The line takes its site from Mysiteid and its date and modestock from the
                    // ticket. It reads produitid.Value, so a row without a product throws here and
                    // the inner catch drops it without a message.
                    dd.detctickets.Add(new
                    detcticket()
                    {
                        cticketid = Entity.cticketid,
                        produitid = rr.produitid.Value,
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
                        tva = rr.tva,
                        vtva = vtva,
                        taxe1 = rr.dc,
                        vtaxe1 = vtaxe1,
                        taxe2 = rr.fodec,
                        vtaxe2 = vtaxe2,
                        siteid = Mysiteid,
                        date = Entity.cticketdate,
                        description = rr.description,
                        ordre = ord,
                        prodid = rr.prodid,
                        ttcachat = rr.ttcachat,
                        htachat = rr.htachat,
                        largeur = rr.largeur,
                        longueur = rr.longueur,
                        modestock = Entity.modestock
                    });
                    // A failed insert is swallowed without a message. The grid and the ticket are
                    // still reloaded below, so the row simply does not appear.
                    dd.SaveChanges();
                }
                catch (Exception ex)
                {
                }
            }
            remplirgriddet();
            myrefresh();
        }
        catch (Exception ex) { }
    }
    /// <summary>
    /// Stores edits to an existing line. The same discount ceilings as in addrowdet run first, but
    /// there is no stock rule. The stored row is found by line id and ticket id; if none matches,
    /// nothing is written. Only myrefresh runs afterwards, so callers that need the grid rebuilt
    /// call remplirgriddet themselves.
    /// </summary>
    public void editrowdet(Detailvente rr)
    {
        try
        {
            if (rr.ispromo == false)
            {
                if (rr.remise > 0 && rr.remise < 100)
                {
                    var pr = LookUpproduits.FirstOrDefault(x => x.produitid == rr.produitid);
                    if (pr.remise_max > 0 && pr.remise_max < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + pr.remise_max.ToString("0.###"));
                        return;
                    }
                    if (Selectedclient.plafonremise > 0 && Selectedclient.plafonremise < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + Selectedclient.plafonremise.ToString("0.###"));
                        return;
                    }
                    if (mydbinit.CurrentUser.plafonremise > 0 && mydbinit.CurrentUser.plafonremise < rr.remise)
                    {
                        DXMessageBox.Show("Attention ,Plafon Remise = " + mydbinit.CurrentUser.plafonremise.ToString("0.###"));
                        return;
                    }
                }
            }
            using (var dd = new departmentContext())
            {
                try
                {
                    // The tax amounts are recomputed from the row's net HT with the same formulas
                    // as in addrowdet, so a changed quantity or discount carries into vtva, vtaxe1
                    // and vtaxe2.
                    var vtva = rr.totalhtnet * (1 + ((rr.dc + rr.fodec) / 100m)) * (rr.tva / 100m);
                    var vtaxe1 = rr.totalhtnet * (rr.dc / 100);
                    var vtaxe2 = rr.totalhtnet * (rr.fodec / 100);

                    var lignestockee = dd.detctickets.Where(x => x.detcticketid == rr.id && x.cticketid == Entity.cticketid).FirstOrDefault();
                    if (lignestockee != null)
                    {
                        lignestockee.vtva = vtva;
                        lignestockee.vtaxe1 = vtaxe1;
                        lignestockee.vtaxe2 = vtaxe2;
                        lignestockee.qte = rr.qte;
                        lignestockee.ht = rr.prixht;
                        lignestockee.ttc = rr.prixttc;
                        lignestockee.totalht = rr.totalht;
                        lignestockee.totalhtnet = rr.totalhtnet;
                        lignestockee.totalttc = rr.totalttc;
                        lignestockee.totalttcnet = rr.totalttcnet;
                        lignestockee.puttcnet = rr.prixttcnet;
                        lignestockee.remise = rr.remise;
                        lignestockee.remise2 = rr.remise2;
                        lignestockee.description = rr.description;
                        lignestockee.largeur = rr.largeur;
                        lignestockee.longueur = rr.longueur;
                        // The row is already tracked from the query. Setting its state to Modified
                        // marks every column for the UPDATE, not only the ones whose values
                        // differ.
                        dd.detctickets.Attach(lignestockee);
                        dd.Entry(lignestockee).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                        dd.SaveChanges();
                    }
                }
                catch (Exception ex)
                {
                }
            }
            myrefresh();
        }
        catch (Exception ex) { }
    }
    /// <summary>
    /// The setter compares references, so only a new collection raises a change. Adding or editing
    /// rows of the current collection relies on the collection's own notifications.
    /// </summary>
    public ObservableCollection<Detailvente> Listedets
    {
        get { return _Listedets; }
        set
        {
            if (_Listedets == value)
                return;
            _Listedets = value;
            this.RaisePropertyChanged(x => x.Listedets);
        }
    }

    /// <summary>
    /// These flags are plain auto-properties; code that changes them raises the change itself with
    /// RaisePropertyChanged.
    /// </summary>
    public bool Showmargeht { get; set; }
    public bool Showmargettc { get; set; }
    public bool Nochangesite { get; set; }
    public bool Showsite { get; set; }

    /// <summary>
    /// Reprices every line of the ticket from its product's current sale data after a confirmation.
    /// It does nothing when Nochangeclient locks the ticket. Lines whose product has ht_vente of 0
    /// or less keep their stored values.
    /// </summary>
    [Command]
    public void Updateprix()
    {
        try
        {
            if (Nochangeclient)
            {
                return;
            }
            if (DXMessageBox.Show("Confirmation", "Voulez vous mettre à jour les prixs selon les fiches des produits", MessageBoxButton.YesNo) == MessageBoxResult.No)
            {
                return;
            }
            decimal ht = 0;
            decimal dc = 0;
            decimal fodec = 0;
            decimal Totaldc = 0;
            decimal Baseg = 0;
            decimal Totalfodec = 0;
            decimal Totaltva = 0;
            decimal Totalttc = 0;
            using (var dd = new departmentContext())
            {
                try
                {
                    // Lines are loaded before the transaction begins. The values set on itm below
                    // only feed the formulas: the UPDATE statement stores them, and SaveChanges is
                    // never called. A product that no longer exists makes pr null, which rolls the
                    // whole batch back.
                    var itms = dd.detctickets.Where(x => x.cticketid == Entity.cticketid).ToList();
                    dd.Database.BeginTransaction();
                    foreach (var itm in itms)
                    {
                        var pr = dd.produits.AsNoTracking().Where(x => x.produitid == itm.produitid).FirstOrDefault();
                        if (pr.ht_vente > 0)
                        {
                            dc = pr.dcvente;
                            fodec = pr.fodecvente;
                            ht = pr.ht_vente;
                            // Worked line with ht 10, qte 2, remise 10, remise2 0, dc 1, fodec 1,
                            // tva 19: totalht 20, totalhtnet 18, Totaldc and Totalfodec 0.18 each,
                            // Baseg 18.36, vtva 3.4884, stored totalttcnet 21.8484. totalttc is 20
                            // + 0.18 + 0.18 + 3.4884 = 23.8484, and the unit ttc is 10 × 1.02 ×
                            // 1.19 = 12.138. totalttc starts from the gross totalht, while the
                            // taxes come from the net amount.
                            itm.totalht = ht * itm.qte;
                            itm.totalhtnet = itm.totalht * (1M - itm.remise / 100M) * (1M - itm.remise2 / 100M);
                            Totaldc = itm.totalhtnet * dc / 100M;
                            Baseg = itm.totalhtnet;
                            Totalfodec = Baseg * fodec / 100M;
                            Baseg = Baseg * (1 + (fodec / 100m) + dc / 100m); Totaltva = pr.tvavente; decimal vtva = Baseg * Totaltva / 100M;
                            Baseg = Baseg * (1 + Totaltva / 100m);
                            Totalttc = itm.totalht + Totaldc + Totalfodec + vtva;
                            decimal pt = ht * (1 + (dc / 100m) + fodec / 100m) * (1 + pr.tvavente / 100);
                            dd.Database.ExecuteSqlRaw("update detctickets set ht={0},totalht={1},totalhtnet={2}, taxe1={3},taxe2={4},tva={5}" +
                                ",vtaxe1={6},vtaxe2={7},vtva={8},ttc={9},totalttc={10},totalttcnet={11}" +
                                " where detcticketid={12}", ht, itm.totalht, itm.totalhtnet, dc, fodec, Totaltva,
                                Totaldc, Totalfodec, vtva, pt, Totalttc, Baseg, itm.detcticketid);
                        }
                    }
                    dd.Database.CommitTransaction();
                }
                catch (Exception ex)
                {
                    dd.Database.RollbackTransaction();
                }
            }
            // Setting ancienmodeid to 99 makes recalculdet's test (ancienmodeid above 0 and
            // different from Mymodeid) pass for any mode other than 99. The taxes just written are
            // then adjusted to the ticket's mode before the reload.
            ancienmodeid = 99;
            recalculdet();
        }
        catch (Exception ex) { DXMessageBox.Show(ex.Message); }
    }

    /// <summary>
    /// Opens the email window for this ticket with typeid 4, the client, and the ticket number in
    /// the title and the subject. Closed is hooked before ShowDialog, which blocks until the window
    /// closes, so Rr_Closed reloads the ticket right after.
    /// </summary>
    [Command]
    public void SendEmail()
    {
        try
        {
            Galvalia.Views.masteremail wd = new Galvalia.Views.masteremail();
            var wvm = new Galvalia.Views.masteremailViewModel(wd);
            var dict = new Dictionary<string, object>
        {
            { "documentid", Entity.cticketid },
            { "Mytitle", "Envoi Email Ticket Client N° : "+Entity.cticketnumero.ToString()},
            { "typeid", 4 },
            {"Myobjet","Ticket N° : "+Entity.cticketnumero.ToString() },
            {"clientid",Entity.clientid }
         };
            wvm.getparams(dict);
            wd.DataContext = wvm;
            wd.Closed += Rr_Closed;
            wd.ShowDialog();
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }

    private void Rr_Closed(object sender, EventArgs e)
    {
        try
        {
            myrefresh();
        }
        catch (Exception ex) { }
    }

    /// <summary>
    /// Opens the cloning window maximized with this ticket's id. When it closes, myrefreshTab
    /// reloads the ticket and navigates the detail frame again. Errors are shown in a message box.
    /// </summary>
    [Command]
    public void Cloner(object obj)
    {
        try
        {
            var params1 = new Dictionary<string, object> { { "cticket", Entity.cticketid } };
            var ff = new clonageView(params1);

            ff.WindowState = WindowState.Maximized;
            ff.Closed += (sender, e) =>
            {
                myrefreshTab();
            };
            ff.ShowDialog();



        }
        catch (Exception ex)
        {

            DXMessageBox.Show("Erreur", ex.Message);
        }

    }

    public bool Mywidhrow2 { get; set; }

    protected override void OnParameterChanged(object parameter)
    {
        base.OnParameterChanged(parameter);
    }

    /// <summary>
    /// Client balance and due total shown with the ticket. Both come from the clients table and are
    /// filled by the Myclientid setter and by myrefresh.
    /// </summary>
    private decimal _MySolde;
    public decimal MySolde
    {
        get { return _MySolde; }
        set
        {
            if (_MySolde == value)
                return;
            _MySolde = value;
            this.RaisePropertyChanged(x => x.MySolde);
        }
    }
    private decimal _MyEcheance;
    public decimal MyEcheance
    {
        get { return _MyEcheance; }
        set
        {
            if (_MyEcheance == value)
                return;
            _MyEcheance = value;
            this.RaisePropertyChanged(x => x.MyEcheance);
        }
    }

    /// <summary>
    /// Mode, client and site as they stood at the last load. OnEntityChanged compares them with the
    /// values it has just read, to detect changes that need the lines recalculated. 0 means there
    /// is no snapshot yet, so the first load never recalculates.
    /// </summary>
    private int anciensiteid;
    private int ancienmodeid;
    private long ancienclientid;

    /// <summary>
    /// Reloads the saved ticket and the client balances. The snapshots are taken before
    /// LoadEntityByKey, so the OnEntityChanged run caused by the reload sees no difference and does
    /// not recalculate again. The recalcul methods call this method, and without the fresh snapshot
    /// they would be triggered once more. New tickets return at once.
    /// </summary>
    public void myrefresh()
    {
        try
        {
            if (IsNew())
            {
                return;
            }
            ancienmodeid = Mymodeid;
            ancienclientid = Myclientid;
            anciensiteid = Mysiteid;
            OnEntitySaved(Entity.cticketid, Entity, false);
            LoadEntityByKey(Entity.cticketid);
            // Read without tracking, so the balances come from the database rather than from an
            // entity the context already holds.
            var cl = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
            if (cl != null)
            {
                MySolde = cl.solde;
                this.RaisePropertyChanged(x => x.MySolde);
                MyEcheance = cl.echeance;
                this.RaisePropertyChanged(x => x.MyEcheance);
            }

        }
        catch (Exception ex) { }
    }
    /// <summary>
    /// Starts at the configured current site, so stock lookups and new lines have a site before any
    /// entity value arrives.
    /// </summary>
    private int _Mysiteid = mydbinit.mysite.siteid;

    /// <summary>
    /// A positive value is written straight into Entity.siteid; 0 or less only changes the
    /// property. getstockbyid, addrowdet and recalculsite read this value.
    /// </summary>
    public int Mysiteid
    {
        get { return _Mysiteid; }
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
    /// Loads all sites once, on the first read after an entity exists. Earlier reads return null,
    /// and the load is tried again on the next read.
    /// </summary>
    private List<site> _Lookupsite;
    public List<site> Lookupsite
    {
        get
        {
            if (Entity != null)
            {

                if (_Lookupsite == null)
                {
                    _Lookupsite = mycontext.sites.ToList();
                }

            }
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
    /// Virtual, so the POCO subclass can notify on its own; OnEntityChanged also raises the change
    /// explicitly.
    /// </summary>
    public virtual string TileEdit { get; set; }
    /// <summary>
    /// Called once the view is shown. For a saved ticket it marks the view as loaded and loads the
    /// detail tab through EditOrder(0).
    /// </summary>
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
            // EditOrder fills the lines only in grid entry mode and for a saved ticket; the
            // window's grid and its "+" read Listedets in every mode.
            if (Listedets == null)
            {
                remplirgriddet();
            }
        }
        catch (Exception ex) { }
        // Set again after the try, so that a new ticket, or a load that failed, still lets later
        // EditOrder calls through.
        Loadedcommande = true;
    }

    /// <summary>
    /// Runs whenever the base replaces Entity, including every reload done by myrefresh. It
    /// recomputes the edit locks, copies the entity into the My* properties, and runs any
    /// recalculation the snapshots call for. It then loads the detail tab and stores new snapshots.
    /// Errors are shown in a message box.
    /// </summary>
    protected override void OnEntityChanged()
    {
        try
        {
            base.OnEntityChanged();
            Isedit = !this.IsNew();
            this.RaisePropertyChanged(vm => vm.Isedit);
            Mystate = this.IsNew();
            this.RaisePropertyChanged(vm => vm.Mystate);
            if (Entity != null && Repository.HasPrimaryKey(Entity))
            {

                // Locks on a saved ticket that has quantities: the site is fixed unless the user
                // holds updatesitevente, and the stock mode is fixed. The client is fixed once
                // acompte is positive, or when there are quantities and the user lacks
                // updateclient or the ticket is transferred. Example: a saved ticket with totalqte
                // 3, acompte 0, not transferred, and a user without updateclient gives
                // Nochangeclient true.
                Nochangesite = !this.IsNew() && Entity.totalqte > 0 && !mydbinit.verifdroitbyname("updatesitevente");
                this.RaisePropertyChanged(vm => vm.Nochangesite);
                Nochangemodestock = !this.IsNew() && Entity.totalqte > 0;
                this.RaisePropertyChanged(vm => vm.Nochangemodestock);
                Nochangeclient = (!this.IsNew() && Entity.acompte > 0) || (!this.IsNew() && Entity.totalqte > 0 && (notupdateclient || Entity.transfere));
                this.RaisePropertyChanged(vm => vm.Nochangeclient);

                if (IsNew())
                {
                    TileEdit = "Nouveau Ticket Client";
                }
                else
                {
                    TileEdit = "Ticket Client N° " + Entity.cticketnumero.ToString();
                }
                this.RaisePropertyChanged(vm => vm.TileEdit);
                Showsite = mydbinit.showsitevente;
                this.RaisePropertyChanged(vm => vm.Showsite);
                Showmodestock = mydbinit.modestock > 0;
                this.RaisePropertyChanged(vm => vm.Showmodestock);
                Mymodestock = Entity.modestock;
                this.RaisePropertyChanged(vm => vm.Mymodestock);
                // Myclientid's setter loads the client, its balances and Selectedclient. The
                // setters for stock mode, mode, state and site write the same values back into
                // Entity, so nothing changes there.
                Myclientid = Entity.clientid;
                this.RaisePropertyChanged(vm => vm.Myclientid);
                Mymodeid = Entity.modepieceid;
                this.RaisePropertyChanged(vm => vm.Mymodeid);
                Myetatid = Entity.etatblid;
                this.RaisePropertyChanged(vm => vm.Myetatid);
                Mysiteid = Entity.siteid;
                this.RaisePropertyChanged(vm => vm.Mysiteid);
                // A snapshot of 0 never triggers. A mode change, such as snapshot 1 and entity now
                // 2, reapplies the taxes; a client change matters only with multi-tariff on; a
                // site change moves the lines. Each one clears Loadeddetail, so EditOrder(0) below
                // loads the detail again. recalculdet and recalculsite always end in myrefresh,
                // which takes fresh snapshots, so the nested reload does not recalculate a second
                // time.
                if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
                {
                    recalculdet();
                    Loadeddetail = false;
                }
                if (mydbinit.ismultitarif && ancienclientid > 0 && ancienclientid != Myclientid)
                {
                    recalcultarif();
                    Loadeddetail = false;
                }

                if (anciensiteid > 0 && anciensiteid != Mysiteid)
                {
                    recalculsite();
                    Loadeddetail = false;
                }
                EditOrder(0);
                // The new snapshots are taken after the detail is loaded, so the next reload
                // compares against what was just shown.
                ancienmodeid = Mymodeid;
                ancienclientid = Myclientid;
                anciensiteid = Mysiteid;
                // A ticket without an employee is given the current user's. The Myemployeeid
                // setter writes into Entity.employeeid, so the entity carries that value from this
                // load on.
                if (Entity.employeeid != null)
                {

                    Myemployeeid = Entity.employeeid.Value;
                    this.RaisePropertyChanged(vm => vm.Myemployeeid);
                }
                else
                {

                    Myemployeeid = mydbinit.CurrentUser.employeeid;
                    this.RaisePropertyChanged(vm => vm.Myemployeeid);
                }

            }
            else
            {
                TileEdit = "Nouveau Ticket Client";
                this.RaisePropertyChanged(vm => vm.TileEdit);
            }
        }
        catch (Exception ex)
        { MessageBox.Show(ex.Message); }


    }
    private void OnEntityChangedold()
    {
        try
        {
            base.OnEntityChanged();
            if (Entity != null && Repository.HasPrimaryKey(Entity))
            {

                if (IsNew())
                {
                    TileEdit = "Nouveau Ticket Client";
                }
                else
                {
                    TileEdit = "Ticket Client N° " + Entity.cticketnumero.ToString();
                }
                this.RaisePropertyChanged(vm => vm.TileEdit);
                Showsite = mydbinit.showsitevente;
                this.RaisePropertyChanged(vm => vm.Showsite);
                Myclientid = Entity.clientid;
                this.RaisePropertyChanged(vm => vm.Myclientid);
                Mymodeid = Entity.modepieceid;
                this.RaisePropertyChanged(vm => vm.Mymodeid);
                Myetatid = Entity.etatblid;
                this.RaisePropertyChanged(vm => vm.Myetatid);
                Mysiteid = Entity.siteid;
                this.RaisePropertyChanged(vm => vm.Mysiteid);
                if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
                {
                    recalculdet();
                    Loadeddetail = false;
                }
                if (ancienclientid > 0 && ancienclientid != Myclientid)
                {
                    recalcultarif();
                    Loadeddetail = false;
                }
                if (anciensiteid > 0 && anciensiteid != Mysiteid)
                {
                    recalculsite();
                    Loadeddetail = false;
                }
                EditOrder(0);

                if (Entity.employeeid != null)
                {

                    Myemployeeid = Entity.employeeid;
                    this.RaisePropertyChanged(vm => vm.Myemployeeid);
                }
                else
                {

                    Myemployeeid = null;
                    this.RaisePropertyChanged(vm => vm.Myemployeeid);
                }
                ancienmodeid = Mymodeid;
                ancienclientid = Myclientid;
                anciensiteid = Mysiteid;

            }
            else
            {
                TileEdit = "Nouveau Ticket Client";
                this.RaisePropertyChanged(vm => vm.TileEdit);
            }
        }
        catch (Exception ex)
        { MessageBox.Show(ex.Message); }


    }

    /// <summary>
    /// Reprices the lines when the client changed under multi-tariff. oldtarif comes from
    /// Selectedclient, which already holds the newly chosen client, and a null tarifid counts as 1.
    /// newtarif is 2 only when the client in ancienclientid has tarifid 2, otherwise 1. Equal
    /// values return at once, which also skips the reload. Example: new client tarifid 2 and
    /// previous client without a tariff give 2 against 1, so the lines are repriced.
    /// </summary>
    private void recalcultarif()
    {
        try
        {
            using (var dd = new departmentContext())
            {
                try
                {
                    var oldtarif = 1;
                    if (Selectedclient.tarifid != null)
                    {
                        oldtarif = Selectedclient.tarifid.Value;
                    }
                    var newtarif = 1;
                    var nclient = dd.clients.Where(x => x.clientid == ancienclientid && x.tarifid == 2).FirstOrDefault();
                    if (nclient != null)
                    {
                        newtarif = 2;
                    }
                    if (newtarif == oldtarif)
                    {
                        return;
                    }
                    var ds = dd.detctickets.Where(x => x.cticketid == Entity.cticketid);
                    decimal Totaldc = 0;
                    decimal Baseg = 0;

                    decimal Totalfodec = 0;
                    decimal Totaltva = 0;
                    decimal Totalttc = 0;
                    decimal ht = 0;
                    dd.Database.BeginTransaction();
                    foreach (var itm in ds)
                    {
                        var pr = dd.produits.AsNoTracking().Where(x => x.produitid == itm.produitid).FirstOrDefault();
                        // The selected client's tariff decides the price: above 1 uses ht_vente2,
                        // otherwise ht_vente. Taxes keep the line's stored rates, and the net
                        // applies only remise. ht 8, qte 3, remise 10, taxe1 and taxe2 0, tva 19
                        // give totalht 24, totalhtnet 21.6, vtva 4.104, totalttcnet 25.704,
                        // totalttc 28.104 and ttc 9.52.
                        if (oldtarif > 1)
                        {
                            ht = pr.ht_vente2;

                        }
                        else
                        {
                            ht = pr.ht_vente;
                        }

                        itm.totalht = ht * itm.qte;
                        itm.totalhtnet = (ht * itm.qte) * (1M - itm.remise / 100M);
                        Totaldc = itm.totalhtnet * itm.taxe1 / 100M;
                        Baseg = itm.totalhtnet;
                        Totalfodec = Baseg * itm.taxe2 / 100M;
                        Totaltva = Baseg * (1 + (itm.taxe2 + itm.taxe1) / 100m) * (itm.tva / 100m);
                        Totalttc = itm.totalht + Totaldc + Totalfodec + Totaltva;
                        itm.totalttcnet = itm.totalhtnet + Totaldc + Totalfodec + Totaltva;
                        itm.ht = ht;
                        decimal pt = itm.ht * (1 + (itm.taxe1 / 100m) + (itm.taxe2 / 100m)) * (1 + (itm.tva / 100m));
                        itm.ttc = pt;
                        dd.Database.ExecuteSqlRaw("update detctickets set ht={0}" +
                            ",ttc={1},vtaxe1={2}" +
                            ",vtaxe2={3},vtva={4},totalttc={5},totalttcnet={6}" +
                            ",totalhtnet={7},totalht={8}" +
                            " where detcticketid={9}", ht, pt, Totaldc, Totalfodec, Totaltva, Totalttc, itm.totalttcnet,
                            itm.totalhtnet, itm.totalht, itm.detcticketid);


                    }
                    dd.Database.CommitTransaction();
                }
                catch (Exception ex)
                { dd.Database.RollbackTransaction(); }
            }
            // Runs after a commit or a rollback, and is reached only when the two tariffs differ.
            myrefresh();
        }
        catch (Exception ex) { }
    }
    /// <summary>
    /// Re-derives the line taxes after the ticket's mode changed. It acts only when ancienmodeid is
    /// above 0 and differs from Mymodeid, and it always ends with myrefresh. The mode row is read
    /// by Entity.modepieceid: istva set removes tva, and istaxe set removes dc and fodec. The four
    /// combinations take the four branches below, and a missing mode row changes nothing.
    /// </summary>
    public void recalculdet()
    {
        try
        {
            if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
            {
                var md = mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                if (md != null)
                {
                    // With both flags, one statement clears every tax on all lines and sets each
                    // TTC value equal to its HT counterpart.
                    if (md.istaxe && md.istva)
                    {
                        using (var dd = new departmentContext())
                        {
                            try
                            {
                                dd.Database.BeginTransaction();

                                dd.Database.ExecuteSqlRaw("update detctickets set taxe1=0,taxe2=0,tva=0,vtaxe1=0,vtaxe2=0,vtva=0,ttc=ht,totalttc=totalht,totalttcnet=totalhtnet where cticketid={0}", Entity.cticketid);
                                dd.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                dd.Database.RollbackTransaction();
                            }

                        }
                    }
                    else if (md.istva)
                    {
                        // istva only: dc and fodec come from the product and tva becomes 0.
                        // totalhtnet 100 with dc 1 and fodec 1 stores vtaxe1 1, vtaxe2 1 and
                        // totalttcnet 102, with a unit ttc of ht × 1.02.
                        decimal Totaldc = 0;
                        decimal dc = 0;
                        decimal Baseg = 0;
                        decimal Totalfodec = 0;
                        decimal fodec = 0;
                        decimal Totalttc = 0;
                        decimal pt = 0;
                        using (var dd = new departmentContext())
                        {
                            try
                            {
                                var ds = dd.detctickets.Where(x => x.cticketid == Entity.cticketid);
                                dd.Database.BeginTransaction();
                                foreach (var itm in ds)
                                {
                                    var pr = dd.produits.AsNoTracking().Where(x => x.produitid == itm.produitid).FirstOrDefault();
                                    dc = pr.dcvente;
                                    fodec = pr.fodecvente;
                                    Totaldc = itm.totalhtnet * (dc / 100M);
                                    Baseg = itm.totalhtnet;
                                    Totalfodec = Baseg * (fodec / 100M);
                                    Baseg = Baseg * (1 + ((fodec + dc) / 100m));
                                    Totalttc = itm.totalht + Totaldc + Totalfodec;
                                    pt = itm.ht * (1M + dc / 100M + fodec / 100M);
                                    dd.Database.ExecuteSqlRaw("update detctickets set taxe1={0},taxe2={1}" +
                                        ",tva=0,vtaxe1={2},vtaxe2={3}" +
                                        ",vtva=0,ttc={4},totalttc={5},totalttcnet={6} where detcticketid={7}",
                                        dc, fodec, Totaldc, Totalfodec, pt, Totalttc, Baseg, itm.detcticketid);


                                }
                                dd.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                dd.Database.RollbackTransaction();
                            }

                        }
                    }
                    else if (md.istaxe)
                    {
                        // istaxe only: dc and fodec become 0 and tva comes from the product.
                        // totalhtnet 100 with tva 19 stores vtva 19 and totalttcnet 119.
                        decimal Totaldc = 0;
                        decimal dc = 0;
                        decimal Baseg = 0;
                        decimal Totalfodec = 0;
                        decimal fodec = 0;
                        decimal Totalttc = 0;
                        decimal tva = 0;
                        decimal pt = 0;
                        using (var dd = new departmentContext())
                        {
                            try
                            {
                                var ds = dd.detctickets.Where(x => x.cticketid == Entity.cticketid);
                                dd.Database.BeginTransaction();
                                foreach (var itm in ds)
                                {
                                    var pr = dd.produits.AsNoTracking().Where(x => x.produitid == itm.produitid).FirstOrDefault();
                                    dc = 0; fodec = 0; Totaldc = 0; Baseg = 0; Totalfodec = 0;
                                    Baseg = itm.totalhtnet;
                                    tva = pr.tvavente;
                                    decimal vtva = Baseg * tva / 100M;
                                    Baseg = Baseg * (1 + (tva / 100m));
                                    Totalttc = itm.totalht + Totaldc + Totalfodec + vtva;
                                    pt = itm.ht * (1 + (tva / 100));
                                    dd.Database.ExecuteSqlRaw("update detctickets set taxe1={0},taxe2={1}" +
                                      ",tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6}" +
                                      ",totalttc={7},totalttcnet={8} where detcticketid={9}",
                                      dc, fodec, tva, Totaldc, Totalfodec, vtva, pt, Totalttc, Baseg, itm.detcticketid);


                                }
                                dd.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                dd.Database.RollbackTransaction();
                            }

                        }
                    }
                    else
                    {
                        // Neither flag: all three rates come from the product. totalhtnet 100 with
                        // dc 1, fodec 1 and tva 19 stores vtaxe1 1, vtaxe2 1, vtva 102 × 0.19 =
                        // 19.38 and totalttcnet 121.38.
                        decimal Totaldc = 0;
                        decimal dc = 0;
                        decimal Baseg = 0;
                        decimal Totalfodec = 0;
                        decimal fodec = 0;
                        decimal Totalttc = 0;
                        decimal tva = 0;
                        decimal pt = 0;
                        using (var dd = new departmentContext())
                        {
                            try
                            {
                                var ds = dd.detctickets.Where(x => x.cticketid == Entity.cticketid);
                                dd.Database.BeginTransaction();
                                foreach (var itm in ds)
                                {
                                    var pr = dd.produits.AsNoTracking().Where(x => x.produitid == itm.produitid).FirstOrDefault();
                                    dc = pr.dcvente;
                                    fodec = pr.fodecvente;
                                    Totaldc = itm.totalhtnet * (dc / 100M);
                                    Baseg = itm.totalhtnet;
                                    Totalfodec = Baseg * (fodec / 100M);
                                    Baseg = Baseg * (1 + fodec / 100m + dc / 100m);
                                    tva = pr.tvavente;
                                    decimal vtva = Baseg * tva / 100m;
                                    Baseg = Baseg * (1 + tva / 100m);
                                    Totalttc = itm.totalht + Totaldc + Totalfodec + vtva;
                                    pt = itm.ht * (1 + dc / 100m + fodec / 100m) * (1 + tva / 100);
                                    dd.Database.ExecuteSqlRaw("update detctickets set taxe1={0},taxe2={1}" +
                                     ",tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6}" +
                                          ",totalttc={7},totalttcnet={8} where detcticketid={9}",
                                          dc, fodec, tva, Totaldc, Totalfodec, vtva, pt, Totalttc, Baseg, itm.detcticketid);

                                }
                                dd.Database.CommitTransaction();
                            }
                            catch (Exception ex)
                            {
                                dd.Database.RollbackTransaction();
                            }

                        }
                    }
                }
            }
            myrefresh();
        }
        catch (Exception ex) { DXMessageBox.Show(ex.Message); }
    }

    /// <summary>
    /// Set in OnEntityChanged; Nochangeclient also makes Updateprix return without repricing.
    /// </summary>
    public bool Nochangeclient { get; set; }
    public bool Nochangemodestock { get; set; }
    /// <summary>
    /// True for a new ticket, as set in OnEntityChanged. The setter raises a change on every
    /// assignment, whether the value differs or not.
    /// </summary>
    private bool _Mystate = true;
    public bool Mystate
    {
        get { return _Mystate; }
        set
        {
            _Mystate = value;
            this.RaisePropertyChanged(vm => vm.Mystate);
        }
    }

    /// <summary>
    /// Writes the grid's current row order back as ordre. Mytypeid picks the detail table and key
    /// column, 4 being this ticket's lines. An unmapped value leaves both names empty, so the SQL
    /// fails and the transaction rolls back without a message. Rows get ordre from Count down to 1,
    /// matching remplirgriddet's descending sort: three rows become 3, 2, 1. An empty grid returns
    /// at once.
    /// </summary>
    public void Rorder(int Mytypeid)
    {
        try
        {
            if (!_Listedets.Any())
            {
                return;
            }
            string Mytable = "";
            string Mytableid = "";
            switch (Mytypeid)
            {
                case 0:
                    Mytable = "detcdeviss";
                    Mytableid = "detcdevisid";
                    break;
                case 1:
                    Mytable = "detccs";
                    Mytableid = "detccid";
                    break;
                case 2:
                    Mytable = "detcbls";
                    Mytableid = "detcblid";
                    break;
                case 3:
                    Mytable = "detcfactures";
                    Mytableid = "detcfactureid";
                    break;
                case 5:
                    Mytable = "detcbrs";
                    Mytableid = "detcbrid";
                    break;
                case 6:
                    Mytable = "detcavoirs";
                    Mytableid = "detcavoirid";
                    break;
                case 4:
                    Mytable = "detctickets";
                    Mytableid = "detcticketid";
                    break;
            }
            using (var dd = new departmentContext())
            {
                try
                {
                    int ord = _Listedets.Count;
                    dd.Database.BeginTransaction();
                    foreach (var it in _Listedets)
                    {
                        // Only ordre and the id are passed as parameters; the table and column
                        // names are concatenated from the switch above.
                        dd.Database.ExecuteSqlRaw("update " + Mytable + " set ordre={0} where " + Mytableid + "={1} ", ord, it.id);
                        ord--;
                    }
                    dd.Database.CommitTransaction();
                }
                catch (Exception ex)
                {
                    dd.Database.RollbackTransaction();
                }
            }
            remplirgriddet();

        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
        }


    }

    /// <summary>
    /// Set in OnEntityChanged; true when mydbinit.modestock is positive.
    /// </summary>
    public bool Showmodestock { get; set; }

    /// <summary>
    /// Moves every line of the ticket to Mysiteid in one statement, then reloads the ticket.
    /// </summary>
    public void recalculsite()
    {
        try
        {
            using (var dd = new departmentContext())
            {
                try
                {
                    dd.Database.BeginTransaction();
                    dd.Database.ExecuteSqlRaw("update detctickets set siteid={0} where cticketid={1}", Mysiteid, Entity.cticketid);
                    dd.Database.CommitTransaction();
                }
                catch (Exception ex)
                {
                    dd.Database.RollbackTransaction();
                }
            }
            myrefresh();
        }
        catch (Exception ex) { DXMessageBox.Show(ex.Message); }
    }


    private void ChildViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        var tmp = Entity;
        Entity = null;
        Entity = tmp;
        POCOViewModelExtensions.RaisePropertiesChanged(this);
    }

    #endregion



    #region actions


    /// <summary>
    /// Refuses or completes the save. A new ticket needs a client, taken from LookUpclients when
    /// Selectedclient is missing or does not match Myclientid. It is also refused when a positive
    /// balance or due ceiling is reached: plafonsolde 1000 with solde 1000 is refused, since the
    /// test is &gt;=. A saved ticket is refused when transferred, or when it has both quantities
    /// and acompte. Any exception returns false without a message.
    /// </summary>
    protected override bool SaveCore()
    {
        try
        {
            if (IsNew())
            {
                if (Selectedclient == null || Selectedclient.clientid != Myclientid)
                {
                    Selectedclient = LookUpclients.Entities.Where(x => x.clientid == Myclientid).FirstOrDefault();
                }
                if (Selectedclient == null)
                {
                    DXMessageBox.Show("Operation Réfusé,Le client est obligatoire");
                    return false;
                }

                if (Selectedclient.plafonsolde > 0 && Selectedclient.solde >= Selectedclient.plafonsolde)
                {
                    DXMessageBox.Show(string.Format("Operation Réfusé, Plafon Solde = {0}", Selectedclient.plafonsolde.ToString("### ##0.000")));
                    return false;

                }
                if (Selectedclient.plafonecheance > 0 && Selectedclient.echeance >= Selectedclient.plafonecheance)
                {
                    DXMessageBox.Show(string.Format("Operation Réfusé, Plafon Echéance = {0}", Selectedclient.plafonecheance.ToString("### ##0.000")));
                    return false;
                }
            }
            else
            {
                if (Entity.transfere == true)
                {
                    DXMessageBox.Show("Operation Réfusé,Ticket Transferé ! ");
                    return false;
                }
                if (Entity.totalqte > 0 && Entity.acompte > 0)
                {
                    DXMessageBox.Show("Operation Réfusé,Reglement affecté ! ");
                    return false;
                }
            }
            // The selected lookups win over the entity's current ids; each one is copied only when
            // it is set.
            if (Selectedclient != null)
            {
                Entity.clientid = Selectedclient.clientid;
            }
            if (Selectedetat != null)
            {
                Entity.etatblid = Selectedetat.etatblid;
            }
            if (Selectedmode != null)
            {
                Entity.modepieceid = Selectedmode.modepieceid;
            }


            // A new ticket falls back to the configured site when none is chosen. It gets its
            // number from cticket.Getnumber for the year of the ticket date, read just before the
            // base save.
            if (IsNew())
            {
                if (Mysiteid <= 0)
                {
                    Entity.siteid = mydbinit.mysite.siteid;
                }
                Entity.cticketnumero = cticket.Getnumber(mycontext.ctickets.AsNoTracking(), Entity.cticketdate.Year);
            }
            else if (Entity.transfere && (anciensiteid > 0 && anciensiteid != Mysiteid))
            {
                DXMessageBox.Show("Modification site Impossible");
                return false;
            }
            return base.SaveCore();
        }
        catch (Exception ex)
        {
            return false;
        }
    }

    #endregion // actions

    /// <summary>
    /// These flags make each tab in EditOrder load only once. OnEntityChanged clears Loadeddetail
    /// after a recalculation so the detail loads again.
    /// </summary>
    public bool Loadeddetail { get; set; }
    private bool Loadedreglement { get; set; }
    public bool Loadedcommande { get; set; }
    /// <summary>
    /// Index of the selected tab; myrefreshTab resets it to 0 and raises the change.
    /// </summary>
    public int SelectedIndex { get; set; }
    /// <summary>
    /// Goes back to the first tab, reloads the ticket and navigates the detail frame to
    /// detailventeView with typeid 4, the ticket, the client, the date, the site and the mode. The
    /// mode is Selectedmode when it matches the entity's mode; otherwise it is read from
    /// mydbinit.mycontext. A missing navigation service raises an error shown in a message box.
    /// </summary>
    public void myrefreshTab()
    {
        try
        {

            SelectedIndex = 0;
            this.RaisePropertyChanged(x => x.SelectedIndex);
            myrefresh();
            var ser = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
            var dict = new Dictionary<string, object>
            {
            { "typeid", 4 },
            { "documentid",Entity.cticketid},
            { "clientid",Entity.clientid},
            {"date",Entity.cticketdate },
            { "siteid",Entity.siteid },
            {"Mymode",((Selectedmode != null && (Selectedmode.modepieceid == Entity.modepieceid))?Selectedmode:mydbinit.mycontext.modepieces.Where(x=>x.modepieceid==Entity.modepieceid).FirstOrDefault()) }
            };
            ser.Navigate("detailventeView", dict, this);
        }
        catch (Exception ex)
        { MessageBox.Show(ex.Message); }
    }
    /// <summary>
    /// The first call only records that the view has loaded. Every later call, when the view is
    /// shown again, navigates the detail frame anew with the same values as myrefreshTab. Errors
    /// are ignored.
    /// </summary>
    public override void OnLoaded()
    {
        base.OnLoaded();
        try
        {
            if (!_isloaded)
            {
                _isloaded = true;
                return;
            }
            var ser = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
            var dict = new Dictionary<string, object>
            {
            { "typeid", 4 },
            { "documentid",Entity.cticketid},
            { "clientid",Entity.clientid},
            {"date",Entity.cticketdate },
            { "siteid",Entity.siteid },
            {"Mymode",((Selectedmode != null && (Selectedmode.modepieceid == Entity.modepieceid))?Selectedmode:mydbinit.mycontext.modepieces.Where(x=>x.modepieceid==Entity.modepieceid).FirstOrDefault()) }
            };
            ser.Navigate("detailventeView", dict, this);
        }
        catch (Exception ex) { }
    }
    private bool Loadednote { get; set; }
    public bool Loadedpiece { get; set; }

    /// <summary>
    /// Keeps the frame passed by the view and loads the detail tab; the frame is null when the
    /// parameter is not a Frame. A null parameter does nothing.
    /// </summary>
    [Command]
    public void LoadFram(object obj)
    {
        try
        {
            if (obj != null)
            {
                myfram = obj as System.Windows.Controls.Frame;
                EditOrder(0);
            }

        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    /// <summary>
    /// Lets OnLoaded skip its first call.
    /// </summary>
    private bool _isloaded = false;
    private Frame myfram;
    /// <summary>
    /// The parameter is a boxed int naming the tab: 0 the lines, 3 reglementcticketdetView, 5
    /// noteView, 4 piecejointeView. A parameter of any other type fails the cast, and the error is
    /// ignored. Each tab loads once and only for a saved entity, so a new ticket leaves its flag
    /// false and the load is tried again later. noteView and piecejointeView get typeid 3, the
    /// detail gets 4, and the reglement frame gets the bare ticket id.
    /// </summary>
    [Command]
    public virtual void EditOrder(object parameter)
    {
        try
        {
            // Outside grid entry mode, nothing runs until the view has loaded.
            if (!Loadedcommande && !mydbinit.saisiegridrow)
            {
                return;
            }
            if (parameter != null)
            {
                var ssd = (int)parameter;
                if (ssd == 0)
                {
                    if (!Loadeddetail)
                    {
                        if (Entity == null)
                        {
                            return;
                        }
                        if (IsNew())
                        {
                            return;
                        }
                        // Grid entry mode keeps the lines in Listedets; otherwise detailventeView
                        // shows them in the detail frame.
                        if (mydbinit.saisiegridrow)
                        {
                            remplirgriddet();
                            Loadeddetail = true;
                        }
                        else
                        {
                            var ser = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
                            var dict = new Dictionary<string, object>
                            {
                                { "typeid", 4 },
                                { "documentid",Entity.cticketid},
                                { "clientid",Entity.clientid},
                                {"date",Entity.cticketdate },
                                { "siteid",Entity.siteid },
                                {"Mymode",((Selectedmode != null && (Selectedmode.modepieceid == Entity.modepieceid))?Selectedmode:mydbinit.mycontext.modepieces.Where(x=>x.modepieceid==Entity.modepieceid).FirstOrDefault()) }
                            };
                            ser.Navigate("detailventeView", dict, this);
                            Loadeddetail = true;

                        }

                    }
                }
                else if (ssd == 3)
                {
                    if (!Loadedreglement)
                    {
                        if (Entity == null)
                        {
                            return;
                        }
                        if (IsNew())
                        {
                            return;
                        }
                        var se = this.GetService<INavigationService>("dxFrameNavigationServicedetail4");
                        se.Navigate("reglementcticketdetView", Entity.cticketid, this);
                        Loadedreglement = true;
                    }
                }
                else if (ssd == 5)
                {
                    if (!Loadednote)
                    {
                        if (Entity == null)
                        {
                            return;
                        }
                        if (IsNew())
                        {
                            return;
                        }
                        var ser = this.GetService<INavigationService>("dxFrameNavigationnote");
                        var dict = new Dictionary<string, object>
                    {
                         { "typeid", 3 },
                            { "documentid",Entity.cticketid},
                            { "clientid",Entity.clientid},
                    };
                        ser.Navigate("noteView", dict, this);
                        Loadednote = true;
                    }
                }
                else if (ssd == 4)
                {
                    if (!Loadedpiece)
                    {
                        if (Entity == null)
                        {
                            return;
                        }
                        if (IsNew())
                        {
                            return;
                        }
                        var ser = this.GetService<INavigationService>("dxFrameNavigationpiece");
                        var dict = new Dictionary<string, object>
                    {
                         { "typeid", 3 },
                            { "documentid",Entity.cticketid},
                            { "clientid",Entity.clientid},
                    };
                        ser.Navigate("piecejointeView", dict, this);
                        Loadedpiece = true;
                    }
                }
            }

        }
        catch (Exception ex) { }
    }


    /// <summary>
    /// Turns a saved, not yet transferred ticket into a cfacture when the parameter is "facture";
    /// any other value does nothing. The invoice number for the current year is computed, and the
    /// ticket's lines are taken from mycontext outside the transaction. The invoice, its lines and
    /// the ticket update are then written in one departmentContext transaction.
    /// </summary>
    [Command]
    public virtual void Transfert(object parameter)
    {
        long ccsd = 0;
      long ndoc = 0;
        try
        {
            if (IsNew() || Entity.transfere == true)
            {
                return;
            }
            if (parameter != null)
            {
                string fr = parameter as string;
                try
                {
                    if (fr == "facture")
                    {
                        var lnumf = cfacture.Getnumber(mycontext.cfactures, System.DateTime.Now.Year, 0, 0);
                        var detsils = detcticket.GetProduitInfo(mycontext.detctickets.Where(x => x.cticketid == Entity.cticketid));
                        using (var dd = new departmentContext())
                        {
                            try
                            {
                                dd.Database.BeginTransaction();
                                // The header copies the ticket's totals, sets netapayer to
                                // totalttc and etatfactureid to 1, and takes droittimbre from
                                // mysociete. SaveChanges runs first so the invoice row exists. The
                                // invoice is then read back by number through Getfacture to get
                                // the id for its lines.
                                var t = new cfacture()
                                {
                                    cfacturenumero = lnumf,
                                    cfacturedate = DateTime.Now.Date,
                                    datecreation = DateTime.Now.Date,
                                    clientid = Entity.clientid,
                                    etatfactureid = 1,
                                    modepieceid = Entity.modepieceid,
                                    siteid = Entity.siteid,
                                    totalbrutht = Entity.totalbrutht,
                                    totalnetht = Entity.totalnetht,
                                    remise = Entity.remise,
                                    totalqte = Entity.totalqte,
                                    vremise = Entity.vremise,
                                    totalttc = Entity.totalttc,
                                    totaltva = Entity.totaltva,
                                    netapayer = Entity.totalttc,
                                    droittimbre = mydbinit.mysociete.droittimbre
                                };
                                dd.cfactures.Add(t);
                                dd.SaveChanges();
                                var dcs = cfacture.Getfacture(dd.cfactures, lnumf);
                                foreach (var it in detsils)
                                {
                                    var prods = dd.produits.Where(x => x.produitid == it.produitid).FirstOrDefault();
                                    // Taxes are re-derived from the product's current sale rates,
                                    // not copied from the ticket line. With totalhtnet 100, ht 10,
                                    // qte 10, dcvente 1, fodecvente 1 and tvavente 19: vtaxe1 1,
                                    // vtaxe2 1, vtva 19.38, totalttcnet 121.38, ttc 12.138,
                                    // totalttc 121.38. Each invoice line keeps detcticketid, which
                                    // links it back to the ticket line.
                                    var bsr = it.totalhtnet;
                                    it.taxe1 = prods.dcvente;
                                    it.vtaxe1 = bsr * it.taxe1 / 100;
                                    it.taxe2 = prods.fodecvente;
                                    it.vtaxe2 = bsr * it.taxe2 / 100;
                                    it.tva = prods.tvavente;
                                    it.vtva = bsr * (1 + ((it.taxe2 + it.taxe1) / 100m)) * it.tva / 100;
                                    bsr = bsr * (1 + ((it.taxe2 + it.taxe1) / 100m)) * (1 + it.tva / 100);
                                    it.ttc = it.ht * (1 + ((it.taxe2 + it.taxe1) / 100m)) * (1 + it.tva / 100);
                                    it.totalttc = it.ttc * it.qte;
                                    it.totalttcnet = bsr;
                                    dd.detcfactures.Add(new detcfacture()
                                    {
                                        cfactureid = dcs.cfactureid,
                                        produitid = it.produitid,
                                        produit2id = it.produit2id,
                                        taxefamilleid = it.taxefamilleid,
                                        qte = it.qte,
                                        ht = it.ht,
                                        ttc = it.ttc,
                                        totalht = it.totalht,
                                        totalhtnet = it.totalhtnet,
                                        totalttc = it.totalttc,
                                        totalttcnet = it.totalttcnet,
                                        remise = it.remise,
                                        remise2 = it.remise2,
                                        tva = it.tva,
                                        vtva = it.vtva,
                                        taxe1 = it.taxe1,
                                        vtaxe1 = it.vtaxe1,
                                        taxe2 = it.taxe2,
                                        vtaxe2 = it.vtaxe2,
                                        taxe3 = it.taxe3,
                                        vtaxe3 = it.vtaxe3,
                                        taxe4 = it.taxe4,
                                        vtaxe4 = it.vtaxe4,
                                        detcticketid = it.detcticketid,
                                        siteid = Entity.siteid,
                                        date = dcs.cfacturedate,
                                        largeur=it.largeur,
                                        longueur=it.longueur
                                    });
                                }
                                dd.SaveChanges();
                                // With automatic reglement transfer, the ticket's acompte drops to
                                // 0, and creglements and creglementdets rows of typeid 1 for this
                                // ticket move to typeid 0 on the invoice. The third statement
                                // finds its rows through creglementdets still tagged with the
                                // ticket, so it must run before the fourth statement retags those
                                // rows.
                                if (mydbinit.transfertreglementauto)
                                {
                                    dd.Database.ExecuteSqlRaw("update ctickets set transfere=true,acompte=0 where cticketid={0}", Entity.cticketid);
                                    dd.Database.ExecuteSqlRaw("update creglements set typeid=0,documentid={0} where typeid=1 and documentid={1}", dcs.cfactureid, Entity.cticketid);
                                    dd.Database.ExecuteSqlRaw("update creglements set typeid=0 where typeid=1 and documentid=0 and creglementid in(select creglementid from creglementdets where typeid=1 and documentid={0})", Entity.cticketid);
                                    dd.Database.ExecuteSqlRaw("update creglementdets set typeid=0,documentid={0} where typeid=1 and documentid={1}", dcs.cfactureid, Entity.cticketid);
                                }
                                else
                                {
                                    dd.Database.ExecuteSqlRaw("update ctickets set transfere=true where cticketid={0}", Entity.cticketid);

                                }
                                // ccsd and ndoc are set only after the commit. After a rollback
                                // ccsd stays 0, and no invoice tab opens.
                                dd.Database.CommitTransaction(); ccsd = dcs.cfactureid; ndoc = dcs.cfacturenumero;
                            }
                            catch (Exception ex)
                            {
                                dd.Database.RollbackTransaction();
                                MessageBox.Show(ex.Message);
                            }
                        }
                        // Opens the new invoice in a tab whose view model shares this one's unit
                        // of work factory. It also marks the ticket transferred in memory, to
                        // match the row just written. Grid entry mode uses the window view.
                        if (ccsd > 0)
                        {
                            var Mytile = "Facture" + ccsd.ToString();
                            var so3 = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseParentViewModelUnitOfWork, PrimaryKey = ccsd, UnitOfWorkFactory = this.UnitOfWorkFactory, IsSharedTreeRoot = false };
                            var rfs1 = cfactureViewModel.Create(null, so3, Mytile);
                            rfs1.ParentViewModel = this;
                            Entity.transfere = true;
                            if (mydbinit.saisiegridrow)
                            {
                                var item1 = new TabItem(new cfacturewindowView(rfs1) { DataContext = rfs1 }, string.Format("Facture Vente N° {0}", ndoc), Mytile, null);
                                DevAVDbViewModel.DefaultMenu.Showdetail(item1);
                            }
                            else
                            {
                                var item1 = new TabItem(new cfactureView() { DataContext = rfs1 }, string.Format("Facture Vente N° {0}", ndoc), Mytile, null);
                                DevAVDbViewModel.DefaultMenu.Showdetail(item1);

                            }
                        }
                    }
                }
                catch (DbException ex)
                { MessageBox.Show(ex.Message, "Erreur: " + ex.HResult.ToString(), MessageBoxButton.OK, MessageBoxImage.Error); }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
                }


            }


        }
        catch (Exception ex) { MessageBox.Show(ex.Message); }


    }
    #region LookUp/DetailsViewModels


    /// <summary>
    /// A positive id loads the client without tracking and fills Selectedclient and the balances.
    /// An id that is not found leaves them as they were, and 0 or less clears Selectedclient. For a
    /// new ticket whose employee is null, the client's employee is taken.
    /// </summary>
    private long myclientid = 0;
    public long Myclientid
    {
        get { return myclientid; }
        set
        {
            if (myclientid == value)
                return;
            myclientid = value;
            this.RaisePropertyChanged(x => x.Myclientid);
            if (Myclientid > 0)
            {
                var cl = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                if (cl != null)
                {
                    Selectedclient = cl;
                    MySolde = cl.solde;
                    this.RaisePropertyChanged(x => x.MySolde);
                    MyEcheance = cl.echeance;
                    this.RaisePropertyChanged(x => x.MyEcheance);
                    if (IsNew() && Myemployeeid == null)
                    {
                        if (cl.employeeid != null)
                        {
                            Myemployeeid = cl.employeeid;
                            this.RaisePropertyChanged(x => x.Myemployeeid);
                        }
                    }
                }
            }
            else
            {
                Selectedclient = null;
            }

        }
    }



    /// <summary>
    /// The setter writes into Entity.employeeid, so an entity must exist; Selectedclient's setter
    /// feeds it with the client's employee.
    /// </summary>
    private int? myemployeeid = 0;
    public int? Myemployeeid
    {
        get { return myemployeeid; }
        set
        {
            if (myemployeeid == value)
                return;
            myemployeeid = value;
            this.RaisePropertyChanged(x => x.Myemployeeid);
            Entity.employeeid = Myemployeeid;
        }
    }


    /// <summary>
    /// Like the mode, stock mode and employee setters, this one writes straight into the entity, so
    /// these properties are set only once Entity exists.
    /// </summary>
    private int myetatid = 0;
    public int Myetatid
    {
        get { return myetatid; }
        set
        {
            if (myetatid == value)
                return;
            myetatid = value;
            this.RaisePropertyChanged(x => x.Myetatid);
            Entity.etatblid = Myetatid;
        }
    }
    /// <summary>
    /// Raises a change on every assignment and is never copied into the entity.
    /// </summary>
    private string mydescription;
    public string Mydescription
    {
        get { return mydescription; }
        set
        {
            if (mydescription != value)
            {
                mydescription = value;
            }
            this.RaisePropertyChanged(x => x.Mydescription);
        }
    }

    private int mymodeid = 0;
    public int Mymodeid
    {
        get { return mymodeid; }
        set
        {
            if (mymodeid == value)
                return;
            mymodeid = value;
            this.RaisePropertyChanged(x => x.Mymodeid);
            Entity.modepieceid = Mymodeid;
        }
    }
    private int _Mymodestock;
    public int Mymodestock
    {
        get { return _Mymodestock; }
        set
        {
            if (_Mymodestock == value)
                return;
            _Mymodestock = value;
            this.RaisePropertyChanged(x => x.Mymodestock);
            Entity.modestock = Mymodestock;
        }
    }

    /// <summary>
    /// The async client lookup hands over a thread-safe proxy. Its OriginalRow is the client put
    /// into Selectedclient, and a proxy without a row clears it. A value of any other type fails
    /// the cast, and that error is not caught here.
    /// </summary>
    private object selectedclient2;
    public object Selectedclient2
    {
        get { return selectedclient2; }
        set
        {
            if (selectedclient2 != value)
                selectedclient2 = value;
            this.RaisePropertyChanged(x => x.Selectedclient2);
            if (value != null)
            {
                var rf = (DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                if (rf.OriginalRow != null)
                {

                    Selectedclient = (client)rf.OriginalRow;
                }
                else
                {
                    Selectedclient = null;
                }
            }
            else
            {
                if (Selectedclient != value)
                {
                    Selectedclient = null;
                }
            }

        }
    }
    /// <summary>
    /// A non-null client pushes its employeeid into Myemployeeid, and from there into
    /// Entity.employeeid. Clearing the client leaves the employee as it was.
    /// </summary>
    private client selectedclient;
    public client Selectedclient
    {
        get { return selectedclient; }
        set
        {
            if (selectedclient == value)
                return;
            selectedclient = value;
            this.RaisePropertyChanged(x => x.Selectedclient);
            if (Selectedclient != null)
            {
                Myemployeeid = Selectedclient.employeeid = Selectedclient.employeeid;
                this.RaisePropertyChanged(x => x.Myemployeeid);
            }

        }
    }
    /// <summary>
    /// getproduitbyid reads it for the tax flags, and the navigation calls pass it as the mode.
    /// SaveCore copies its id into the entity, as it does for Selectedetat.
    /// </summary>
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

    private etatbl selectedetat;
    public etatbl Selectedetat    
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
    private employee selectedemployee;
    public employee Selectedemployee
    {
        get { return selectedemployee; }
        set
        {
            if (selectedemployee == value)
                return;
            selectedemployee = value;
            this.RaisePropertyChanged(x => x.Selectedemployee);
        }
    }



    /// <summary>
    /// Lookup lists come from the base helper over the named unit-of-work collections; clients use
    /// the same helper further down.
    /// </summary>
    public IEntitiesViewModel<employee> Lookupemployees
    {
        get { return GetLookUpEntitiesViewModel<cticketViewModel, employee, int>(x => x.Lookupemployees, x => x.employees); }
    }
    public IEntitiesViewModel<modepiece> Lookupmode
    {
        get { return GetLookUpEntitiesViewModel<cticketViewModel, modepiece, int>(x => x.Lookupmode, x => x.modepieces); }
    }
    public IEntitiesViewModel<etatbl> Lookupetat
    {
        get { return GetLookUpEntitiesViewModel<cblViewModel, etatbl, int>(x => x.Lookupetat, x => x.etatbls); }
    }

    private long? _Myproduitid = null;
    public long? Myproduitid
    {
        get { return _Myproduitid; }
        set
        {
            if (_Myproduitid == value)
                return;
            _Myproduitid = value;
            this.RaisePropertyChanged(x => x.Myproduitid);
        }
    }

    /// <summary>
    /// The getter recomputes the value from IsNew on every read, so the stored field only decides
    /// whether the setter raises a change.
    /// </summary>
    private bool _Isedit = false;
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
    /// VerifPromo sets it, and getproduitbyid reads it right after that call to tell whether the
    /// discount came from a promotion.
    /// </summary>
    private bool iscurentpromo;

    /// <summary>
    /// Stock of a product at the current site, as qtestock plus qtestock2 of the first matching
    /// row: 5 and 2 give 7. When id2 is given, only rows with that produit2id count. No row, or an
    /// error, gives 0.
    /// </summary>
    private decimal getstockbyid(long id, long? id2 = null)
    {
        try
        {
            var rr = mycontext.stocks.AsNoTracking().Where(x => x.produitid == id && x.siteid == Mysiteid && (id2 != null ? x.produit2id == (long)id2 : true)).FirstOrDefault();
            if (rr != null)
            {
                return rr.qtestock + rr.qtestock2;
            }

        }
        catch (Exception)
        {
        }
        return 0;
    }
    /// <summary>
    /// Client discount for the product's family: a tarifclientdets row for the sousfamilleid wins
    /// over one for the familleid. No row, or an error, gives 0.
    /// </summary>
    private decimal getremisebyfamille(produitsview prr)
    {
        try
        {
            var rr = mycontext.tarifclientdets.AsNoTracking().Where(x => x.sousfamilleid == prr.sousfamilleid && x.clientid == Myclientid).FirstOrDefault();
            if (rr != null)
            {
                return rr.remise;
            }
            rr = mycontext.tarifclientdets.AsNoTracking().Where(x => x.familleid == prr.familleid && x.clientid == Myclientid).FirstOrDefault();
            if (rr != null)
            {
                return rr.remise;
            }
        }
        catch (Exception)
        {
        }
        return 0;
    }
    /// <summary>
    /// Quantity bracket discount. It first looks for a bracket whose qte1 to qte2 range contains
    /// the quantity, then for the bracket with the largest qte1 not above it. With brackets 1-9 at
    /// 5 and 10-49 at 10, a quantity of 60 gives 10 and a quantity of 0 gives 0.
    /// </summary>
    private decimal Verifremisebyinterval(produitsview SelectedProduct,decimal Myqte)
    {
        try
        {
            if (SelectedProduct == null)
            {
                return 0 ;
            }
            var paliertarif = mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.qte1 <= Myqte && x.qte2 >= Myqte).FirstOrDefault();
            if (paliertarif != null)
            {
                    return paliertarif.remise;
            }
            else
            {
                var dr = mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.qte1 <= Myqte).OrderByDescending(x => x.qte1).FirstOrDefault();
                if (dr != null)
                {
                    return dr.remise;
                }
            }

        }
        catch (Exception)
        {
        }
        return 0;
    }
    /// <summary>
    /// Finds a current promotion discount and sets iscurentpromo along with it. The product's own
    /// promotion applies when it is active, positive and within its optional start and end dates.
    /// Otherwise the active codepromos are scanned: a public one applies to every product, and the
    /// others match detcodepromos rows of modeid 0 by groupe, then famille, then sousfamille. The
    /// first match ends the scan, and no match returns 0 with the flag false.
    /// </summary>
    private decimal VerifPromo(produitsview SelectedProduct)
    {
        decimal old = 0;
        iscurentpromo = false;

        try
        {
            if (SelectedProduct == null)
            {
                return old; 
            }
          
            if(SelectedProduct.promoactif && SelectedProduct.promoactif && SelectedProduct.remiseduau>0
                && (SelectedProduct.datedebutremise==null ||  SelectedProduct.datedebutremise<=DateTime.Now) && (SelectedProduct.datefinremise == null || SelectedProduct.datefinremise >= DateTime.Now))
            {
                old = SelectedProduct.remiseduau;
                iscurentpromo = true;
                return old;
            }
            var promosactives = mycontext.codepromos.AsNoTracking().Where(x=>x.promoactif==true && x.remiseduau>0
            && (x.datedebut==null || x.datedebut <= DateTime.Now)
            && (x.datefin == null || x.datefin >= DateTime.Now)).ToList();
            foreach (var sz in promosactives)
            {
                if (sz.promopublic)
                {
                    old = sz.remiseduau;
                    iscurentpromo = true;
                    break;
                }
                var ssd = mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == sz.codepromoid && x.modeid == 0);
                if(SelectedProduct.groupeid!=null)
                {
                    var Sd = ssd.Where(x => x.groupeid != null && x.groupeid== SelectedProduct.groupeid).FirstOrDefault();
                    if(Sd !=null)							 
                    { old = sz.remiseduau; iscurentpromo = true; break; }
                }
                var Sdf = ssd.Where(x => x.familleid != null && x.familleid == SelectedProduct.familleid).FirstOrDefault();
                if (Sdf != null)
                { old = sz.remiseduau; iscurentpromo = true; break; }
                var Sds = ssd.Where(x => x.sousfamilleid != null && x.sousfamilleid == SelectedProduct.sousfamilleid).FirstOrDefault();
                if (Sds != null)
                { old = sz.remiseduau; iscurentpromo = true; break; }

            }

        }
        catch (Exception ex)
        {
        }
        return old;
    }

    /// <summary>
    /// After the editmultiple window closes, both the ticket and the grid are reloaded.
    /// </summary>
    private void Me_Closed(object sender, EventArgs e)
    {
        try
        {
            myrefresh();
            remplirgriddet();
        }
        catch (Exception ex) { }
    }

    /// <summary>
    /// Product chosen by getproduitbyid; addrowdet's merge looks for rows of this product.
    /// </summary>
    public produitsview SelectedProduct { get; set; }
    /// <summary>
    /// Fills the row vv from a product in LookUpproduits: price, discount, tax rates for the
    /// ticket's mode, purchase cost, stock and totals for a quantity of 1. With
    /// mydbinit.Istaillecouleur on, the editmultiple window takes over and vv is left untouched. vv
    /// is an in parameter, so the reference cannot change but its members can. An id with no
    /// matching product clears vv.
    /// </summary>
    public void getproduitbyid(long? id, in Detailvente vv)
    {
        try
        {
            if (vv == null)
            {
                return;
            }
            var pr = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();
            if (pr != null)
            {
                if (mydbinit.Istaillecouleur)
                {
                    var wd1 = new editmultiple(Entity.cticketdate, 4, pr.produitid, Entity.cticketid, false, false, Mysiteid, null, 0, pr, false, null);
                    wd1.Closed += Me_Closed;
                    wd1.ShowDialog();
                    return;
                }
                SelectedProduct = pr;
                decimal ht = pr.ht_vente;
                decimal ttc = pr.ttc_vente;
                decimal remiseproduit = 0;
                // The starting discount is the client discount plus the product sale discount.
                // With promotions on and one matching, VerifPromo's result replaces this sum.
                remiseproduit = Selectedclient.remise + pr.remise_vente;
                // Marking the row ispromo makes addrowdet and editrowdet skip the discount
                // ceilings for it.
                if (mydbinit.ispromotion )
                {
                    var promoremise = VerifPromo(pr);
                    if (promoremise > 0)
                    {
                        remiseproduit = promoremise;
                        vv.ispromo = true;
                    }
                }
                 // Without a promotion, the tariff mode may replace the discount. Mode 2 takes the
                 // family discount, even when it is 0. Mode 1 takes ht, ttc and remise from the
                 // client's tariff list, or from the client's own row when it has no tarifid, and
                 // keeps the current values when no row exists. Any other mode uses the quantity
                 // bracket for a quantity of 1 when remisebyinterval is on.
                 if (!(iscurentpromo && remiseproduit>0))
                {
                    if (mydbinit.modemultitarif == 2)
                    {
                        remiseproduit = getremisebyfamille(pr);
                    }
                    else
                    {
                        if(mydbinit.modemultitarif==1)
                        {
                            var tarifid = Selectedclient.tarifid;
                            if (tarifid != null)
                            {
                                var pt = mycontext.produittarifs.AsNoTracking().Where(x => x.tarifid == tarifid && x.produitid == id).FirstOrDefault();
                                if (pt != null)
                                {
                                    ht = pt.ht;
                                    remiseproduit = pt.remise;
                                    ttc = pt.ttc;
                                }
                            }
                            else
                            {
                                var scs = mycontext.tarifclientdets.AsNoTracking().Where(x => x.clientid == Myclientid && x.produitid == id).FirstOrDefault();
                                if (scs != null)
                                {
                                    ht = scs.ht;
                                    remiseproduit = scs.remise;
                                    ttc = scs.ttc;
                                }

                            }
                        }
                        else
                        {
                            if(mydbinit.remisebyinterval)
                            {
                                remiseproduit =Verifremisebyinterval(pr,1);
                            }
                        }
                    }

                }
                if (!mydbinit.Istaillecouleur)
                {
                    var rrs = mycontext.stocks.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.siteid == Mysiteid).FirstOrDefault();
                    if (rrs != null)
                    {
                        vv.qtestock = rrs.qtestock;
                    }
                }

                vv.dc = pr.dcvente;
                vv.fodec = pr.fodecvente;
                vv.tva = pr.tvavente;
                // The mode is read from Mymodeid only when none is selected. With no mode, both
                // flags count as false and the product's ttc stays.
                if (Selectedmode == null)
                {
                    var modp = mycontext.modepieces.AsNoTracking().Where(x => x.modepieceid == Mymodeid).FirstOrDefault();
                    if (modp != null)
                    {
                        Selectedmode = modp;
                    }
                    else
                    {
                        Selectedmode = null;
                    }
                }
                var istva = Selectedmode != null ? Selectedmode.istva : false;
                var istaxe = Selectedmode != null ? Selectedmode.istaxe : false;
                // Tax flags of the mode, as in recalculdet. Both flags clear every rate and make
                // ttc equal to ht. istva keeps dc and fodec (ht 10, dc 1 and fodec 1 give ttc
                // 10.2); istaxe keeps tva (ht 10 and tva 19 give 11.9).
                if (istva && istaxe)
                {
                    ttc = ht;
                    vv.tva = 0; vv.dc = 0; vv.fodec = 0;
                }
                else if (istva)
                {
                    ttc = ht * (1 + ((pr.fodecvente + pr.dcvente) / 100m));
                    vv.tva = 0;
                }
                else if (istaxe)
                {
                    ttc = ht * (1 + pr.tvavente / 100m);
                    vv.fodec = 0; vv.dc = 0;

                }
                Myproduitid = pr.produitid;
                vv.produitid = Myproduitid;
                vv.libelle = pr.produitlibelle;
                vv.code = pr.produitcode;
                vv.reference = pr.reference;
                vv.prixht = ht;

                vv.remise = remiseproduit;
                vv.remise2 = 0;
                vv.prixttc = ttc;
                vv.taxefamilleid = pr.taxefamilleid;
                // Totals are for one unit. ht 10, remise 10, dc 1, fodec 1 and tva 19 give
                // totalhtnet 9 and totalttcnet 9 × 1.02 × 1.19 = 10.9242, which is also used as
                // prixttcnet.
                vv.qte = 1;
                vv.totalht = ht;
                vv.totalhtnet = ht * (1 - remiseproduit / 100);
                vv.totalttc = ttc;
                vv.totalttcnet = (ht * (1 - (remiseproduit / 100))) * (1 + ((vv.dc + vv.fodec) / 100m)) * (1 + ((vv.tva / 100m)));
                vv.prixttcnet = vv.totalttcnet;
                // Purchase cost: typeproduitid 3 uses cout_revient, and other types use dernachat
                // when positive, else ht_achat less remise_achat. The row's dc and fodec are then
                // added, plus tva for ttcachat. ht_achat 8, remise_achat 10, dc 1, fodec 1 and tva
                // 19 give htachat 7.344 and ttcachat 8.73936.
                vv.htachat = (pr.typeproduitid == 3 ? pr.cout_revient : (pr.dernachat > 0 ? pr.dernachat : (pr.ht_achat * (1 - (pr.remise_achat / 100))))) * (1 + ((vv.dc + vv.fodec) / 100m));
                vv.ttcachat = pr.typeproduitid == 3 ? pr.cout_revient * (1 + ((vv.dc + vv.fodec) / 100m)) * (1 + ((vv.tva / 100m)))
                    : (pr.dernachat > 0 ? pr.dernachat : (pr.ht_achat * (1 - (pr.remise_achat / 100)))) * (1 + ((vv.dc + vv.fodec) / 100m)) * (1 + ((vv.tva / 100m)));
                // The stock shown is the site's qtestock plus qtestock2, as returned by
                // getstockbyid.
                vv.qtestock = getstockbyid(pr.produitid, null);
                vv.qtestockmin = pr.qtestockmin;
                // Products sold by M2 open piecedetaille in creation mode for the dimensions; its
                // Closed handler reloads the grid and the ticket.
                if (pr.unitevente == "M2")
                {
                    var wd1 = new piecedetaille(vv, true, this);
                    wd1.Closed += Pdet_Closed;
                    wd1.ShowDialog();
                }
            }
            else
            {
                SelectedProduct = null;
                Myproduitid = null;
                vv.produitid = null; vv.libelle = ""; vv.code = ""; vv.reference = "";
                vv.dc = 0; vv.fodec = 0; vv.tva = 0; vv.prixht = 0; vv.remise = 0; vv.remise2 = 0; vv.prixttc = 0;
                vv.taxefamilleid = 0; vv.totalht = 0; vv.totalhtnet = 0; vv.totalttc = 0; vv.totalttcnet = 0; vv.qtestock = 0; vv.qtestockmin = 0; vv.prixttcnet = 0;
            }
        }
        catch (Exception ex)
        { }
    }
    /// <summary>
    /// Opens piecedetaille for an existing row, with false as its second argument, and reloads the
    /// grid and the ticket when it closes. A null row does nothing.
    /// </summary>
    public void editBuPipup(Detailvente vv)
    {
        try
        {
            if (vv == null)
            {
                return;
            }
            var wd = new piecedetaille(vv, false, this);
            wd.Closed += Pdet_Closed;
            wd.ShowDialog();

        }
        catch (Exception ex) { }
    }
    private void Pdet_Closed(object sender, EventArgs e)
    {
        try
        {
            remplirgriddet();
            myrefresh();
        }
        catch (Exception ex) { }
    }
    /// <summary>
    /// Looks a typed code up in LookUpproduits, ignoring case, against produitcode, reference and
    /// barcode2, or against the product id when the text parses as a number. The first match in
    /// produitcode order wins. An empty code clears Myproduitid, and no match leaves it as it was.
    /// </summary>
    public void setproduitbycode(string code)
    {
        bool conversionResult;
        long result;
        try
        {
            if (string.IsNullOrEmpty(code))
            {
                Myproduitid = null;
            }
            else
            {
                conversionResult = long.TryParse(code, out result);
                var pr = LookUpproduits.Where(x => x.produitcode.ToLower() == code.ToLower() || x.reference != null && (x.reference.ToLower() == code.ToLower())
                || x.barcode2 != null && (x.barcode2.ToLower() == code.ToLower()) || (conversionResult == true && x.produitid == result)).FirstOrDefault();
                if (pr != null)
                {
                    Myproduitid = pr.produitid;
                }
            }
        }
        catch (Exception ex) { }
    }
    /// <summary>
    /// Sale products (isvente), sorted by code and read without tracking on first use, then kept
    /// for the life of the view model. getproduitbyid takes prices from here, so later product
    /// changes are seen only once a new list is assigned.
    /// </summary>
    private ObservableCollection<produitsview> _LookUpproduits;
    public ObservableCollection<produitsview> LookUpproduits
    {
        get
        {
            if (_LookUpproduits == null)
            {
                _LookUpproduits = new ObservableCollection<produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isvente == true).OrderBy(v => v.produitcode));
            }
            return _LookUpproduits;

        }
        set
        {
            if (_LookUpproduits == value)
            {
                return;
            }
            _LookUpproduits = value;
            this.RaisePropertyChanged(x => x.LookUpproduits);
        }
    }
    public IEntitiesViewModel<client> LookUpclients
    {
        get { return GetLookUpEntitiesViewModel(x => x.LookUpclients, x => x.clients); }
    }

    /// <summary>
    /// Opens an existing produit or client document from a FindCommandParameters argument. A null
    /// argument, an id of 0 or another model name does nothing, and an argument of another type
    /// ends in an ignored error.
    /// </summary>
    public void EditDocument(object arg)
    {
        try
        {
            if (arg == null)
            {
                return;
            }
            var sa = arg as FindCommandParametersConverter.FindCommandParameters;
            if (sa.Myid == 0)
            {
                return;
            }

            switch (sa.Mymodel)
            {

                case "produit":

                    DocumentManagerService.ShowExistingEntityDocument<produit, long>(this, sa.Myid);

                    break;
                case "client":
                    DocumentManagerService.ShowExistingEntityDocument<client, long>(this, sa.Myid);

                    break;

            }
        }
        catch (Exception ex) { }
    }

    /// <summary>
    /// Opens a new produit, client or cticket document in a tab whose key joins a prefix with
    /// today's long date string. For cticket, MyClose runs first, and grid entry mode picks the
    /// window view over cticketView.
    /// </summary>
    [Command]
    public void CreateDocument(object arg)
    {
        try
        {
            
            var so = "produitViewNew";
            var so2= new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseParentViewModelUnitOfWork, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
            if (arg as string == "produit")
            {
                so2 = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseParentViewModelUnitOfWork, UnitOfWorkFactory = null, IsSharedTreeRoot = false };

                so = "produitViewNew" + DateTime.Now.ToLongDateString();
                var rfs = ProduitViewModel.Create(null, so2, so, null, 1, false);
                rfs.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new produitView(0) { DataContext = rfs }, "Nouveau Produit", so,null));


            }
            else
         if (arg as string == "client")
            {
                so2 = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseParentViewModelUnitOfWork, UnitOfWorkFactory = null, IsSharedTreeRoot = false };


                so = "clientViewNew" + DateTime.Now.ToLongDateString();
                var rfs = clientViewModel.Create(null, so2, so);
                rfs.ParentViewModel = this;
                DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new clientView(0, null) { DataContext = rfs }, "Nouveau Client",so,null));
            }
            else
            if (arg as string == "cticket")
            {

                MyClose();
                so2 = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.UseParentViewModelUnitOfWork, UnitOfWorkFactory = null, IsSharedTreeRoot = false };


                so = "cticketViewNew" + DateTime.Now.ToLongDateString();
                var rfs = cticketViewModel.Create(null, so2, so);
                rfs.ParentViewModel = this;
                if (mydbinit.saisiegridrow)
                {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new cticketwindowView(rfs) { DataContext = rfs }, "Nouveau Ticket Vente",so,null));
                }
               else
                {
                    DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new cticketView() { DataContext = rfs }, "Nouveau Ticket Vente", so,null));
                }
            }
        }
        catch (Exception ex)
        {
            DXMessageBox.Show(ex.Message);
        }
    }
    #endregion // LookUp/DetailsViewModels
}
