/*
 * Drives the edit screen for one client quote (cdevis) and its detail lines (detcdeviss), on top
 * of the shared single-object view model and its unit of work. Most header My* properties write
 * straight through to Entity. OnEntityChanged copies the entity back into them after each load,
 * and when the payment mode has changed it rewrites the tax columns of the quote's lines. Line
 * entry starts in getproduitbyid, which settles price and discount from promotions, tariffs and
 * the mode; addrowdet, editrowdet and deleterowdet then write lines through short-lived contexts,
 * and myrefresh reloads both the grid and the entity. Other commands open transfer, revision,
 * navigation, email and print windows for the same quote.
 */
using DevExpress.Data;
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
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Galvalia.ViewModels
{
    /// <summary>
    /// Edit view model for one cdevis keyed by a long id. Untracked lookups go through the lazily
    /// built mycontext, while writes to detail lines use their own departmentContext instances
    /// inside using blocks, so a failed line write never leaves pending changes in the shared
    /// context.
    /// </summary>
    public class cdevisViewModel : Galvalia.Common.SingleObjectViewModel<cdevis, long, IdepartmentContextUnitOfWork>
        
    {
        public WindowState WindowState { get; set; }

        /// <summary>
        /// Backing field for mycontext. It is created on first use and then reused for the lifetime
        /// of this view model.
        /// </summary>
        private Galvalia.Model.departmentContext _context;
        /// <summary>
        /// Frame handed over by LoadFram. EditOrder(0) navigates the detail view into it, and until
        /// it is set that navigation cannot happen and Loadeddetail stays false.
        /// </summary>
        private System.Windows.Controls.Frame myfram;

        /// <summary>
        /// Protected so that instances come from Create. The base receives the unit-of-work factory
        /// (the default source when none is passed), the cdeviss set as the repository and
        /// numerointerne as the key selector.
        /// </summary>
        protected cdevisViewModel(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null) : base(unitOfWorkFactory ?? UnitOfWorkSource.GetUnitOfWorkFactory(), x => x.cdeviss, x => x.numerointerne)
        {
            // Forwards the init info to the base handler before any margin flags are computed.
            OnParameterChanged(parametre);
            this.Docid = docid;
            // The ht margin is shown only when margins are enabled globally and the user is either
            // the login "Admin" or holds the showmargeht right. The ttc margin below has no
            // "Admin" shortcut and depends only on the showmargettc right.
            Showmargeht = mydbinit.showmarge && (mydbinit.CurrentUser.login == "Admin" || mydbinit.CurrentUserdroit.showmargeht);
            RaisePropertyChanged(vm => vm.Showmargeht);
            Showmargettc = mydbinit.showmarge && mydbinit.CurrentUserdroit.showmargettc;
            RaisePropertyChanged(vm => vm.Showmargettc);
            // Copied once at construction, so a later change to mydbinit.ischiffrage does not
            // reach an already open quote.
            ischiffrage = mydbinit.ischiffrage;




        }
        /// <summary>
        /// Goes through ViewModelSource.Create, which builds the DevExpress POCO runtime subclass;
        /// that subclass is what supplies notifications and commands for the virtual members such
        /// as TileEdit, EditOrder and Transfert.
        /// </summary>
        public static cdevisViewModel Create(IUnitOfWorkFactory<IdepartmentContextUnitOfWork> unitOfWorkFactory = null, ViewModelInitInfo parametre = null, string docid = null)
        {
            return DevExpress.Mvvm.POCO.ViewModelSource.Create(() => new cdevisViewModel(unitOfWorkFactory, parametre, docid));
        }
        /// <summary>
        /// Source for Viewtotal. Nothing in this class adds items to it.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<Detailtotal> itemstotal = new System.Collections.ObjectModel.ObservableCollection<Detailtotal>();
        /// <summary>
        /// Returns a new ListCollectionView over itemstotal on every read, so sorting or
        /// current-item state set on one view is lost the next time the binding reads the property.
        /// </summary>
        public System.Windows.Data.ListCollectionView Viewtotal
        {
            get
            {
                return new ListCollectionView(itemstotal);
            }
        }

        /// <summary>
        /// Opens the sales history dialog for one product of this quote's client. It does nothing
        /// when no id is given or the product is not in LookUpproduits, and any exception is
        /// swallowed.
        /// </summary>
        [Command]
        public void ShowMyJournal(long? prid = null)
        {
            try
            {
                if (prid == null) return;
                // The lookup runs against the cached sales product list, not the database, so a
                // product whose isvente flag is off is treated as not found.
                Galvalia.Model.produitsview pr = LookUpproduits.Where(x => x.produitid == prid).FirstOrDefault();
                if (pr == null) return;
                var a = new historiqueproduitView(null);
                Dictionary<string, object> paramss = new Dictionary<string, object>();
                // The dialog receives the quote id, typeid 0, a title built from the product
                // label, the product id and the current client through getparams before it is
                // shown.
                paramss.Add("documentid", Entity.cdevisid);
                paramss.Add("typeid", 0);
                paramss.Add("Mytitle", "Historique Vente : " + pr.produitlibelle);
                paramss.Add("prodid", prid);
                paramss.Add("clientid", Myclientid);
                a.getparams(paramss);
                a.ShowDialog();
            }
            catch (Exception ex)
            { }

        }
        /// <summary>
        /// Rewrites the ordre column of every line in Listedets to match the list's current order,
        /// for the detail table chosen by Mytypeid, and then reloads the grid.
        /// </summary>
        public void Rorder(int Mytypeid)
        {
            try
            {
                // With no lines there is nothing to renumber, and neither the table nor the grid
                // is touched.
                if (!Listedets.Any()) return;

                string tablesrc = "", idfld = "";
                // Maps the document type to its detail table and id column: 0 and 1 to detcdeviss,
                // 2 and 3 to detcfactures, 4 to detctickets, 5 to detcbrs and 6 to detcavoirs.
                switch (Mytypeid)
                {
                    case 0: tablesrc = "detcdeviss"; idfld = "detcdevisid"; break;
                    case 1: tablesrc = "detcdeviss"; idfld= "detcdevisid"; break;
                    case 2: tablesrc = "detcfactures"; idfld = "detcfactureid"; break;
                    case 3: tablesrc = "detcfactures"; idfld= "detcfactureid"; break;
                    case 5: tablesrc = "detcbrs"; idfld = "detcbrid"; break;
                    case 6: tablesrc = "detcavoirs"; idfld = "detcavoirid"; break;
                    case 4: tablesrc = "detctickets"; idfld = "detcticketid"; break;



                }

                using (departmentContext mycontext = new departmentContext())
                {
                    try
                    {
                        // Numbering counts down from Count. With three lines the first gets 3, the
                        // second 2 and the third 1. Because remplirgriddet sorts by ordre
                        // descending, the reloaded grid shows the lines in the same order as
                        // Listedets had.
                        int ordre = Listedets.Count;
                        // All updates share one transaction, so a failure on any line rolls back
                        // every renumbering done so far.
                        mycontext.Database.BeginTransaction();
                        foreach (var dr in Listedets)
                        {

                            mycontext.Database.ExecuteSqlRaw("update " + tablesrc + " set ordre={0} where " + idfld + "={1} ", ordre, dr.id);
                            ordre--;
                        }

                        mycontext.Database.CommitTransaction();
                    }
                    catch (Exception e)
                    {
                        // After a rollback the error is not shown, but remplirgriddet still runs
                        // and the grid returns to the stored order.
                        mycontext.Database.RollbackTransaction();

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
        /// Product currently picked for line entry. getproduitbyid and setproduitbycode write it,
        /// and it raises a change only when the value really differs.
        /// </summary>
        public long? Myproduitid
        {
            get { return _Myproduitid; }
            set
            {
                if (_Myproduitid == value) return;
                _Myproduitid = value;
                RaisePropertyChanged(x => x.Myproduitid);
            }
        }
        private long? _Myproduitid;
        /// <summary>
        /// The getter recomputes the value from IsNew() on every read and stores it, so the
        /// setter's equality check compares against the last read. OnEntityChanged sets it and
        /// raises the change explicitly.
        /// </summary>
        public bool Isedit
        {
            get { _Isedit = !IsNew(); return _Isedit; }

            set
            {
                if (_Isedit == value) return;
                _Isedit = value;
                RaisePropertyChanged(x => x.Isedit);
            }
        }
        private bool _Isedit;


        /// <summary>
        /// Returns qtestock + qtestock2 of the first stock row for the product on the current
        /// Mysiteid. When id2 is given, the row's produit2id must match it too. It returns 0 when
        /// no row exists or the query throws.
        /// </summary>
        private decimal getstockbyid(long id, long? id2 = null)
        {
            try
            {
                // When id2 is null the conditional yields true, so the produit2id filter drops out
                // and any variant row for the product on that site can match.
                var mystock = mycontext.stocks.AsNoTracking().Where(x => x.produitid == id && x.siteid == Mysiteid && ((id2 != null) ? x.produit2id == (long)id2 : true)).FirstOrDefault();
                if (mystock != null)
                {
                    return mystock.qtestock + mystock.qtestock2;
                }
            }
            catch (Exception ex)
            {
            }
            return 0;
        }
        /// <summary>
        /// Finds the client tariff discount for a product's category, checking sousfamilleid before
        /// familleid for the current Myclientid. It returns 0 when neither matches.
        /// </summary>
        private decimal getremisebyfamille(Galvalia.Model.produitsview prr)
        {
            try
            {
                // A sub-family entry wins over a family entry. With sub-family 12 at 7% and family
                // 3 at 5%, a product in both gets 7%.
                var mytarif = mycontext.tarifclientdets.AsNoTracking().Where(x => x.sousfamilleid == prr.sousfamilleid && x.clientid == Myclientid).FirstOrDefault();
                if (mytarif != null) return mytarif.remise;
                mytarif = mycontext.tarifclientdets.AsNoTracking().Where(x => x.familleid == prr.familleid && x.clientid == Myclientid).FirstOrDefault();
                if (mytarif != null) return mytarif.remise;
            }
            catch (Exception ex)
            { }
            return 0;
        }
        /// <summary>
        /// Quantity-band discount lookup. It first looks for a band with qte1 &lt;= Myqte &lt;=
        /// qte2. If none contains the quantity, it falls back to the band with the largest qte1 not
        /// above it. It returns 0 for a null product, no band or an error.
        /// </summary>
        private decimal Verifremisebyinterval(Galvalia.Model.produitsview SelectedProduct, decimal Myqte)
        {
            try
            {
                if (SelectedProduct == null) return 0;
                // With bands 1–10 at 5% and 11–50 at 10%, a quantity of 5 hits the first band and
                // returns 5.
                var mytarifid = mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.qte1 <= Myqte && x.qte2 >= Myqte).FirstOrDefault();
                if (mytarifid != null)
                {
                    return mytarifid.remise;

                }
                // Fallback for quantities beyond every qte2. With the bands above, a quantity of
                // 60 matches no band, and the band with the highest qte1 at or below 60 (qte1 =
                // 11) supplies 10.
                mytarifid = mycontext.tarifproduitdets.AsNoTracking().Where(x => x.produitid == SelectedProduct.produitid && x.qte1 <= Myqte).OrderByDescending(x => x.qte1).FirstOrDefault();
                if (mytarifid != null)
                {
                    return mytarifid.remise;

                }

            }
            catch (Exception ex)
            { }
            return 0;

        }

        /// <summary>
        /// Returns the promotion discount in percent for a product, or 0. It clears iscurentpromo
        /// and sets it whenever a promotion is found.
        /// </summary>
        private decimal VerifPromo(Galvalia.Model.produitsview SelectedProduct)
        {
            // iscurentpromo is cleared before any early return, so after this call the flag
            // reflects only the product just checked.
            decimal remiseret = 0;
            iscurentpromo = false;
            try
            {
                if (SelectedProduct == null) return remiseret;
                if (SelectedProduct.promoactif && SelectedProduct.promoactif && SelectedProduct.remiseduau > 0)
                {
                    // The product's own promotion applies only when both dates are set and the
                    // current time lies between them, inclusive. An open-ended date on the product
                    // disqualifies it, unlike the promo codes below.
                    if (SelectedProduct.datedebutremise.HasValue && SelectedProduct.datedebutremise <= DateTime.Now && SelectedProduct.datefinremise.HasValue && SelectedProduct.datefinremise >= DateTime.Now)
                    {
                        remiseret = SelectedProduct.remiseduau;
                        iscurentpromo = true;
                        return remiseret;
                    }

                }
                // Candidate promo codes: active, with a positive rate, and with each date either
                // null or bracketing now. They are checked in the order the query returns them,
                // and the first code that applies wins.
                var privatepromo = mycontext.codepromos.AsNoTracking().Where(x => x.promoactif == true && x.remiseduau > 0 && (x.datedebut == null || (x.datedebut <= DateTime.Now)) && (x.datefin == null || (x.datefin >= DateTime.Now)))
                    .ToList();
                // A public code applies to any product. Otherwise the code applies when a
                // detcodepromos row with modeid 0 matches the product's groupeid, then familleid,
                // then sousfamilleid. Each test is a separate query per code.
                foreach (var pr in privatepromo)
                {
                    // promo public
                    if (pr.promopublic == true)
                    {
                        remiseret = pr.remiseduau;
                        iscurentpromo = true;
                        break;
                    }

                    if (mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == pr.codepromoid && x.modeid == 0).Where(x => x.groupeid != null && x.groupeid == SelectedProduct.groupeid).FirstOrDefault() != null)
                    {
                        remiseret = pr.remiseduau;
                        iscurentpromo = true;
                        break;
                    }
                    // par famille
                    if (mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == pr.codepromoid && x.modeid == 0).Where(x => x.familleid != null && x.familleid == SelectedProduct.familleid).FirstOrDefault() != null)
                    {
                        remiseret = pr.remiseduau;
                        iscurentpromo = true;
                        break;
                    }
                    // par Sous  famille
                    if (mycontext.detcodepromos.AsNoTracking().Where(x => x.codepromoid == pr.codepromoid && x.modeid == 0).Where(x => x.sousfamilleid != null && x.sousfamilleid == SelectedProduct.sousfamilleid).FirstOrDefault() != null)
                    {
                        remiseret = pr.remiseduau;
                        iscurentpromo = true;
                        break;
                    }

                }

            }


            catch (Exception ex)
            { }
            return remiseret;
        }
        /// <summary>
        /// Set by VerifPromo and read by getproduitbyid to decide whether the tariff modes may
        /// override the discount, so VerifPromo has to run before that test.
        /// </summary>
        bool iscurentpromo = false;
        /// <summary>
        /// Closed handler for the line detail window: it reloads the grid, then the entity.
        /// myrefresh reloads the grid again as its first step.
        /// </summary>
        void Pdet_Closed(object sender, EventArgs e)
        {
            try
            {

                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Opens the line detail window for an existing grid line (the second argument is false)
        /// and refreshes the quote when it closes. A null line does nothing.
        /// </summary>
        public void editBuPipup(Detailvente vv)
        {
            try
            {
                if (vv == null) return;

                // This view model is passed as the last argument, which gives the window access to
                // the quote it edits.
                var dd = new piecedetaille(vv, false,null,null,null,this);
                dd.Closed += Pdet_Closed;
                dd.ShowDialog();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Closed handler for the size and colour entry window. It refreshes the entity before
        /// reloading the grid.
        /// </summary>
        void Me_Closed(object sender, EventArgs e)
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
        /// Product last resolved by getproduitbyid. addrowdet uses it to look for an existing line
        /// of the same product when quantities are merged.
        /// </summary>
        public Galvalia.Model.produitsview SelectedProduct { get; set; }

        /// <summary>
        /// Fills a new grid line from a product id: price, discount, tax rates, totals for quantity
        /// 1, purchase cost and stock. It may instead open a size and colour or an area window.
        /// Unknown ids clear the line, and every error is swallowed.
        /// </summary>
        public void getproduitbyid(long? id, in Galvalia.ViewModels.Detailvente vv)
        {

            try
            {
                if (vv == null) return;
                // The product is taken from the cached sales list, so a product added elsewhere
                // after the list was loaded is not found until remplirproduit runs.
                Galvalia.Model.produitsview Selpr = LookUpproduits.Where(x => x.produitid == id).FirstOrDefault();
                decimal remiseav = 0, htvente = 0, ttcvente = 0, remisetarif = 0;

                int? tarifid = null;


                if (Selpr != null)
                {
                    // In size and colour mode, entry happens in editmultiple, which writes the
                    // lines itself. vv is left untouched, and the grid is refreshed on close
                    // through Me_Closed.
                    if (mydbinit.Istaillecouleur)
                    {
                        editmultiple ed = new editmultiple(Entity.cdevisdate, 0, Selpr.produitid, Entity.cdevisid, true, true, Mysiteid, null,0,Selpr);
                        ed.Closed += Me_Closed;
                        ed.ShowDialog();
                        return;
                    }


                    SelectedProduct = Selpr;
                    htvente = Selpr.ht_vente;
                    ttcvente = Selpr.ttc_vente;
                    // Default discount: the client's remise plus the product's remise_vente. A
                    // client at 5 and a product at 3 give 8.
                    remisetarif = Selectedclient.remise + Selpr.remise_vente;
                    // With promotions enabled and one matching, the promotion result replaces the
                    // default discount.
                    if (mydbinit.ispromotion)
                    {
                        var promoremise = VerifPromo(Selpr);
                        if (promoremise > 0) { remisetarif = promoremise; vv.ispromo = true; }
                    }
                    // A running promotion with a positive rate takes precedence over every tariff
                    // mode below. iscurentpromo is reset by each VerifPromo call.
                    if (!(iscurentpromo && remisetarif > 0))
                    {


                        // Mode 2 replaces the discount with the family tariff result even when
                        // that result is 0, so the client and product discounts are dropped.
                        if (mydbinit.modemultitarif == 2)
                        {
                            remisetarif = getremisebyfamille(Selpr);
                        }
                        else if (mydbinit.modemultitarif == 1)
                        {
                            // Mode 1: a client with a tariffid takes ht, ttc and remise from
                            // produittarifs; without one, the client-specific tarifclientdets row
                            // is used. When no row exists, the default prices and discount stay.
                            tarifid = Selectedclient.tarifid;
                            if (tarifid != null)
                            {

                                var mytarif = mycontext.produittarifs.AsNoTracking().Where(x => x.tarifid == tarifid && x.produitid == id).FirstOrDefault();
                                if (mytarif != null)
                                {
                                    htvente = mytarif.ht;
                                    remisetarif = mytarif.remise;
                                    ttcvente = mytarif.ttc;
                                }
                            }
                            else
                            {
                                var mytarif = mycontext.tarifclientdets.AsNoTracking().Where(x => x.clientid == Myclientid && x.produitid == id).FirstOrDefault();
                                if (mytarif != null)
                                {
                                    htvente = mytarif.ht;
                                    remisetarif = mytarif.remise;
                                    ttcvente = mytarif.ttc;
                                }
                            }
                        }
                        else if (mydbinit.ismultitarif)
                        {
                            tarifid = Selectedclient.tarifid;
                            // Multi-tariff mode: a client tariff above 1 switches to the product's
                            // second price set, with the client remise added to remise_vente2.
                            // Tariff 1 or none keeps the first set.
                            if (tarifid != null && tarifid > 1)
                            {
                                htvente = SelectedProduct.ht_vente2;
                                ttcvente = SelectedProduct.ttc_vente2;
                                remisetarif = Selectedclient.remise + SelectedProduct.remise_vente2;

                            }
                        }
                        else if (mydbinit.remisebyinterval)
                        {
                            // Band discounts are looked up for quantity 1, the quantity every new
                            // line starts with.
                            remisetarif = Verifremisebyinterval(Selpr, 1);

                        }
                    }



                    // The line starts with the product's sales rates. The mode check below may
                    // zero some of them.
                    vv.dc = Selpr.dcvente;
                    vv.fodec = Selpr.fodecvente;
                    vv.tva = Selpr.tvavente;

                    // The mode is fetched by Mymodeid only when none is selected yet. A mode id
                    // with no row leaves Selectedmode null, and the line then keeps every tax.
                    if (Selectedmode == null)
                    {
                        var mymode = mycontext.modepieces.AsNoTracking().Where(x => x.modepieceid == Mymodeid).FirstOrDefault();
                        if (mymode != null)
                        {
                            Selectedmode = mymode;
                        }
                        else
                        {
                            Selectedmode = null;
                        }


                    }

                    // The istva and istaxe flags of the mode pick one of three treatments below.
                    // With neither set, ttcvente keeps the value taken from the product or tariff.
                    bool seltva = Selectedmode?.istva == true;
                    bool seltaxe = Selectedmode?.istaxe == true;
                    // With both flags set, every rate on the line is zeroed and ttc equals ht.
                    if (seltva && seltaxe)
                    {

                        ttcvente = htvente;
                        vv.tva = 0;
                        vv.dc = 0;
                        vv.fodec = 0;

                    }
                    else if (seltva)
                    {
                        // istva alone removes tva and keeps dc and fodec. With ht 100, dc 1 and
                        // fodec 1, ttcvente becomes 100 × 1.02 = 102.
                        ttcvente = htvente * (1 + (Selpr.fodecvente + Selpr.dcvente) / 100);
                        vv.tva = 0;

                    }
                    else if (seltaxe)
                    {
                        // istaxe alone keeps only tva. With ht 100 and tva 19, ttcvente becomes
                        // 119, and dc and fodec drop to 0.
                        ttcvente = htvente * (1 + Selpr.tvavente / 100);
                        vv.fodec = 0;
                        vv.dc = 0;

                    }


                    Myproduitid = Selpr.produitid;
                    vv.produitid = Myproduitid;
                    vv.libelle = Selpr.produitlibelle;
                    vv.code = Selpr.produitcode;
                    vv.reference = Selpr.reference;
                    vv.prixht = htvente;
                    vv.remise = remisetarif;
                    vv.remise2 = 0;
                    vv.prixttc = ttcvente;
                    vv.taxefamilleid = Selpr.taxefamilleid;
                    // A new line always starts at quantity 1, which is why totalht equals the unit
                    // price here.
                    vv.qte = 1;
                    vv.totalht = htvente;
                    vv.totalhtnet = htvente * (1 - remisetarif / 100);
                    vv.totalttc = ttcvente;

                    // Net total applies the discount, then dc plus fodec, then tva, using the
                    // rates left after the mode check. With ht 100, remise 10, dc 1, fodec 1 and
                    // tva 19: 100 × 0.9 = 90, × 1.02 = 91.8, × 1.19 = 109.242.
                    vv.totalttcnet = htvente * (1 - remisetarif / 100) * (1 + (vv.dc + vv.fodec) / 100) * (1 + vv.tva / 100);
                    vv.prixttcnet = vv.totalttcnet;

                    //prix achat

                    decimal htachat = (Selpr.typeproduitid == 3 ? Selpr.cout_revient : (Selpr.dernachat > 0 ? Selpr.dernachat : Selpr.ht_achat * (1 - Selpr.remise_achat / 100))) * (1 + (Selpr.dcachat + Selpr.fodecachat) / 100);
                    // Purchase cost: products of typeproduitid 3 use cout_revient. Others use
                    // dernachat when it is positive, otherwise ht_achat less remise_achat, and
                    // both results are raised by dcachat + fodecachat. With ht_achat 50,
                    // remise_achat 10 and 1+1, htachat is 45 × 1.02 = 45.9; ttcachat adds
                    // tvaachat, so 19 gives 54.621.
                    decimal ttcachat = Selpr.typeproduitid == 3 ? Selpr.cout_revient * (1 + (Selpr.dcachat + Selpr.fodecachat) / 100) * (1 + Selpr.tvaachat / 100) : (Selpr.dernachat > 0 ? Selpr.dernachat : Selpr.ht_achat * (1 - Selpr.remise_achat / 100)) * (1 + (Selpr.dcachat + Selpr.fodecachat) / 100) * (1 + Selpr.tvaachat / 100);
                    vv.htachat = htachat;
                    vv.ttcachat = ttcachat;

                    // Stock is read for the current site without a variant filter.
                    vv.qtestock = getstockbyid(Selpr.produitid);
                    // Products sold by "M2" go on to the detail window in creation mode (second
                    // argument true), which receives the line just filled. The grid and entity are
                    // refreshed when it closes.
                    if (Selpr.unitevente == "M2")
                    {
                        var mydetail = new piecedetaille(vv, true,null,null,null,this);
                        mydetail.Closed += Pdet_Closed;
                        mydetail.ShowDialog();
                    }

                }
                else
                {

                    // Unknown product: the pick is cleared and every amount and label on the line
                    // is reset, so no values from a previous product stay on it.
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
                    vv.prixttcnet = vv.totalttcnet;
                }

            }
            catch (Exception ex)
            {


            }
        }
        /// <summary>
        /// Resolves typed text to a product and sets Myproduitid. An empty code clears the pick,
        /// while text that matches nothing leaves the previous pick in place.
        /// </summary>
        public void setproduitbycode(string code)
        {
            try
            {
                if (string.IsNullOrEmpty(code)) Myproduitid = null;
                else
                {
                    bool success = Int64.TryParse(code, out long result);
                    // Text that parses as a long may match produitid. Any text may match
                    // produitcode, reference or barcode2, ignoring case. Since LookUpproduits is
                    // ordered by produitcode, the match with the lowest code wins when several
                    // fit.
                    Galvalia.Model.produitsview Selpr = LookUpproduits.Where(x => ((success && x.produitid == result) || (x.produitcode.ToLower() == code.ToLower()) || (x.reference != null && x.reference.ToLower() == code.ToLower()) || (x.barcode2 != null && x.barcode2.ToLower() == code.ToLower()))).FirstOrDefault();
                    if (Selpr != null)
                    {
                        Myproduitid = Selpr.produitid;



                    }

                }
            }
            catch (Exception ex)
            {


            }
        }
        /// <summary>
        /// Cached list of sales products. It stays null until the getter first runs or
        /// remplirproduit replaces it.
        /// </summary>
        private ObservableCollection<Galvalia.Model.produitsview> _LookUpproduits;


        /// <summary>
        /// Loads products with isvente true, ordered by produitcode, on first read and then keeps
        /// them. Only remplirproduit or the setter brings in later database changes.
        /// </summary>
        public ObservableCollection<Galvalia.Model.produitsview> LookUpproduits
        {


            get
            {


                if (_LookUpproduits == null)
                {
                    _LookUpproduits = new ObservableCollection<Galvalia.Model.produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isvente == true).OrderBy(v => v.produitcode));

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
        /// Reloads the sales product list from the database. The setter already raises the change
        /// when the list differs; the extra raise repeats it.
        /// </summary>
        public void remplirproduit()
        {
            try
            {


                LookUpproduits = new ObservableCollection<Galvalia.Model.produitsview>(mycontext.produitsviews.AsNoTracking().Where(x => x.isvente == true).OrderBy(v => v.produitcode));
                RaisePropertyChanged(x => x.LookUpproduits);


            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// Rebuilds Listedets from detcdevisviews for this quote. The list is emptied first, so a
        /// new quote, or an error during the query, leaves an empty grid instead of stale lines.
        /// </summary>
        public void remplirgriddet()
        {
            try
            {
                Listedets = new ObservableCollection<Detailvente>();
                if (IsNew()) return;


                // Lines come sorted by ordre descending, so the line with the highest ordre is
                // first. addrowdet and Rorder both depend on that order.
                Listedets = new ObservableCollection<Detailvente>(Detailvente.GetInfocdevis(mycontext.detcdevisviews.AsNoTracking().Where(x => x.documentid == Entity.cdevisid).OrderByDescending(x => x.ordre), mydbinit.modeaffichedetdocument));




            }
            catch (Exception ex)
            { }
        }



        /// <summary>
        /// Backing field for Listedets. addrowdet reads it directly when it looks for a line to
        /// merge with.
        /// </summary>
        private ObservableCollection<Detailvente> _Listedets;
        /// <summary>
        /// Deletes one line, matching both the quote id and the line id so that a line of another
        /// quote cannot be removed. It then reloads the grid and the entity. A failed delete is
        /// rolled back without a message.
        /// </summary>
        public void deleterowdet(long id)
        {
            try
            {
                using (departmentContext context = new departmentContext())
                {
                    try
                    {
                        context.Database.BeginTransaction();
                        context.Database.ExecuteSqlRaw("delete from detcdeviss where cdevisid={0} and detcdevisid={1}", Entity.cdevisid, id);

                        context.Database.CommitTransaction();
                    }
                    catch (Exception e)
                    {
                        context.Database.RollbackTransaction();

                    }
                }

                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex)
            { }




        }
        /// <summary>
        /// Validates a new line's discount, may merge it into an existing line of the same product,
        /// and otherwise inserts a detcdevis with derived tax amounts and the next ordre. It then
        /// reloads the grid and the entity.
        /// </summary>
        public void addrowdet(Detailvente rr)
        {
            try
            {
                // Caps apply only to discounts strictly between 0 and 100 on lines that are not
                // promotional. The product's remise_max, the client's plafonremise and the user's
                // plafonremise are checked in that order, a cap of 0 means no cap, and the first
                // exceeded cap shows its value and aborts. A remise_max of 15 blocks a discount of
                // 20.
                if (!rr.ispromo && rr.remise > 0 && rr.remise < 100)
                {
                    var pr = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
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
                // verif si le produit exist
                if (mydbinit.isregroupeqte && mydbinit.moderegroupeqte != 2)
                {
                    // Merging applies when quantity grouping is on and moderegroupeqte is not 2.
                    // It looks for a saved line (id not null) of SelectedProduct, which is the
                    // product last resolved by getproduitbyid.
                    var prdet = _Listedets.Where(x => x.produitid == SelectedProduct.produitid && x.id != null).FirstOrDefault();
                    if (prdet != null)
                    {
                        if (DXMessageBox.Show("Confirmation", "Article existe déja Voulez vous Continuer ?", MessageBoxButton.YesNo) != MessageBoxResult.Yes)
                        {
                            remplirgriddet();
                            return;
                        }

                        // The existing line absorbs the quantity and its totals are rebuilt from
                        // its own prices and both discounts. Qte 2 at prixht 10 with remise 10,
                        // plus 3 more, gives qte 5, totalht 50 and totalhtnet 45.
                        prdet.qte = prdet.qte + rr.qte;
                        prdet.totalht = prdet.qte * prdet.prixht;
                        prdet.totalhtnet = prdet.totalht * (1 - prdet.remise / 100) * (1 - prdet.remise2 / 100);
                        prdet.totalttc = prdet.prixttc * prdet.qte;
                        prdet.totalttcnet = prdet.totalttc * (1 - prdet.remise / 100) * (1 - prdet.remise2 / 100);
                        prdet.prixttcnet = prdet.prixttc * (1 - prdet.remise / 100) * (1 - prdet.remise2 / 100);
                        // The merged line is saved through editrowdet, which runs the discount
                        // caps on it again, and the grid is then reloaded so the unsaved new row
                        // disappears.
                        editrowdet(prdet);
                        remplirgriddet();
                        return;

                    }
                }
                using (departmentContext context = new departmentContext())
                {

                    try
                    {
                        decimal taxe1, taxe2, tva;
                        // vtva is tva applied on top of the net total raised by dc + fodec, vtaxe1
                        // is dc on the net total, and vtaxe2 is fodec on the net total. With
                        // totalhtnet 90, dc 1, fodec 1 and tva 19: vtva = 90 × 1.02 × 0.19 =
                        // 17.442, and vtaxe1 and vtaxe2 are both 0.9.
                        taxe1 = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                        taxe2 = rr.totalhtnet * (rr.dc / 100);
                        tva = rr.totalhtnet * (rr.fodec / 100);

                        // Listedets is sorted by ordre descending, so its first item holds the
                        // highest ordre. A new line gets that value plus 1 (1 on an empty quote)
                        // and appears at the top after the reload.
                        var detv = Listedets.FirstOrDefault();
                        int od = 1;
                        if (detv != null)
                        {
                            od = detv.ordre + 1;
                        }
                        context.detcdeviss.Add(new detcdevis()
                        {
                            cdevisid = Entity.cdevisid,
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
                            tva = rr.tva,
                            vtva = taxe1,
                            taxe1 = rr.dc,
                            vtaxe1 = taxe2,
                            taxe2 = rr.fodec,
                            vtaxe2 = tva,
                            date = Entity.cdevisdate,
                            description = rr.description,
                            descriptiontechnique = rr.descriptiontechnique,
                            ordre = od,
                            prodid = rr.prodid,
                            ttcachat=rr.ttcachat,
                            htachat=rr.htachat
                        });
                        // A failed insert is reported, but the grid and entity are still reloaded
                        // below, so the unsaved row disappears.
                        context.SaveChanges();
                    }

                    catch (Exception e)
                    {
                        DXMessageBox.Show(e.Message);

                    }
                }
                remplirgriddet();
                myrefresh();
            }
            catch (Exception ex)
            { DXMessageBox.Show(ex.Message); }




        }
        /// <summary>
        /// Saves changed quantities, prices, discounts and description of an existing line after
        /// the same discount caps as addrowdet. Tax amounts are rederived with the same formulas.
        /// </summary>
        public void editrowdet(Detailvente rr)
        {
            try
            {
                if (!rr.ispromo && rr.remise > 0 && rr.remise < 100)
                {
                    var pr = LookUpproduits.Where(x => x.produitid == rr.produitid).FirstOrDefault();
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
                using (departmentContext context = new departmentContext())
                {

                    try
                    {
                        decimal taxe1, taxe2, tva;

                        taxe1 = rr.totalhtnet * (1 + (rr.dc + rr.fodec) / 100) * (rr.tva / 100);
                        taxe2 = rr.totalhtnet * (rr.dc / 100);
                        tva = rr.totalhtnet * (rr.fodec / 100);
                        // The line is looked up by both its id and this quote's id, so an id from
                        // another quote updates nothing.
                        var mydet = context.detcdeviss.Where(x => x.detcdevisid == rr.id && x.cdevisid == Entity.cdevisid).FirstOrDefault();
                        if (mydet != null)
                        {
                            mydet.vtva = taxe1;
                            mydet.vtaxe1 = taxe2;
                            mydet.vtaxe2 = tva;
                            mydet.qte = rr.qte;
                            mydet.ht = rr.prixht;
                            mydet.ttc = rr.prixttc;
                            mydet.totalht = rr.totalht;
                            mydet.totalhtnet = rr.totalhtnet;
                            mydet.totalttc = rr.totalttc;
                            mydet.totalttcnet = rr.totalttcnet;
                            mydet.ttcnet = rr.prixttcnet;
                            mydet.remise = rr.remise;
                            mydet.remise2 = rr.remise2;
                            mydet.description = rr.description;
                            // Attaching and marking the entity Modified makes SaveChanges write
                            // every column, not only those that differ from the loaded values.
                            context.detcdeviss.Attach(mydet);
                            context.Entry(mydet).State = Microsoft.EntityFrameworkCore.EntityState.Modified;
                            context.SaveChanges();
                        }
                    }

                    catch (Exception e)
                    {
                        DXMessageBox.Show(e.Message);

                    }
                }
                // myrefresh reloads the grid as well, so the edited line is shown with its stored
                // values.
                myrefresh();
            }
            catch (Exception ex)
            { DXMessageBox.Show(ex.Message); }




        }

        /// <summary>
        /// Detail lines bound to the grid. remplirgriddet replaces the whole collection rather than
        /// editing it, so the binding is notified through the setter.
        /// </summary>
        public ObservableCollection<Detailvente> Listedets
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
                RaisePropertyChanged(x => x.Listedets);

            }
        }

        /// <summary>
        /// Chiffrage mode flag. When set, EditOrder fills the grid locally instead of navigating a
        /// detail view, and CreateDocument offers a choice for revisions.
        /// </summary>
        public bool ischiffrage { get; set; }
        /// <summary>
        /// Set in the constructor from the margin settings and user rights.
        /// </summary>
        public bool Showmargeht { get; set; }

        public bool Showmargettc { get; set; }

        /// <summary>
        /// Opens the cloning window for this quote, maximised. On close, myrefreshTab reloads the
        /// quote and rebuilds the details tab.
        /// </summary>
        [Command]
        public void Cloner(object obj)
        {
            try
            {
                var dd = new clonageView(new Dictionary<string, object>()
                {
                    {
                        "cdevis",Entity.cdevisid
                    }
                });
                dd.WindowState = WindowState.Maximized;
                dd.Closed += (object sender, EventArgs e) =>
                {
                    myrefreshTab();
                };
                dd.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show("Erreur", ex.Message);
            }
        }
        /// <summary>
        /// Index of the active tab. myrefreshTab resets it to 0, the details tab.
        /// </summary>
        public int SelectedIndex { get; set; }
        /// <summary>
        /// Returns to the details tab, reloads the quote, and clears Loadeddetail so that
        /// EditOrder(0) rebuilds the detail area instead of keeping the old one.
        /// </summary>
        public void myrefreshTab()
        {
            SelectedIndex = 0;
            RaisePropertyChanged(x => x.SelectedIndex);

            myrefresh();
            Loadeddetail = false;
            EditOrder(0);
        }
        /// <summary>
        /// Window or tab title, set in OnEntityChanged. It is virtual so the POCO proxy can notify
        /// on it.
        /// </summary>
        public virtual string TileEdit { get; set; }


        /// <summary>
        /// Adds nothing to the base handling.
        /// </summary>
        protected override void OnParameterChanged(object parameter)
        {
            base.OnParameterChanged(parameter);

        }
        /// <summary>
        /// Reports the current entity as saved and reloads it by key, without touching the grid or
        /// ancienmodeid.
        /// </summary>
        public void reload()
        {
            try
            {
                OnEntitySaved(Entity.cdevisid, Entity, false);
                LoadEntityByKey(Entity.cdevisid);
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Reloads the grid and then the entity by key.
        /// </summary>
        public void myrefresh()
        {
            try
            {
                remplirgriddet();
                // The current mode is recorded before the reload, so a reload that passes through
                // OnEntityChanged finds no mode change and does not recalculate the lines a second
                // time.
                ancienmodeid = Mymodeid;
                OnEntitySaved(Entity.cdevisid, Entity, false);
                LoadEntityByKey(Entity.cdevisid);
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// True while the quote is new. OnEntityChanged sets it, and the setter raises a change on
        /// every assignment.
        /// </summary>
        private bool _Mystate = true;
        public bool Mystate
        {
            get { return _Mystate; }
            set
            {
                _Mystate = value;
                RaisePropertyChanged((cdevisViewModel vm) => vm.Mystate);
            }
        }
        /// <summary>
        /// When the mode differs from the one recorded last, rewrites the tax columns of every line
        /// of the quote through raw SQL. Each of the four mode cases runs in its own transaction,
        /// and the quote is refreshed afterwards.
        /// </summary>
        public void recalculdet()
        {
            try
            {

                // ancienmodeid is 0 until OnEntityChanged or myrefresh records a mode, so the
                // first load never triggers a recalculation.
                if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
                {
                    // The mode row is read by Entity.modepieceid, which the Mymodeid setter keeps
                    // equal to Mymodeid.
                    var mymode = mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                    if (mymode != null)
                    {
                        // With both flags, one statement clears every rate and amount and sets
                        // each ttc total to its ht counterpart.
                        if (mymode.istaxe && mymode.istva)
                        {
                            using (departmentContext context = new departmentContext())
                            {
                                try
                                {
                                    context.Database.BeginTransaction();
                                    context.Database.ExecuteSqlRaw("update detcdeviss set taxe1=0,taxe2=0,tva=0,vtaxe1=0,vtaxe2=0,vtva=0,ttc=ht,totalttc=totalht,totalttcnet=totalhtnet where cdevisid={0}", Entity.cdevisid);
                                    context.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    context.Database.RollbackTransaction();
                                }
                            }
                        }
                        else if (mymode.istva)
                        {
                            // istva mode: taxe1 takes the product's dcvente, taxe2 its fodecvente,
                            // and tva is cleared. The local named tva holds the dc amount and is
                            // stored as vtaxe1.
                            decimal taxe1, taxe2, tva;
                            using (departmentContext context = new departmentContext())
                            {
                                try
                                {
                                    var det = context.detcdeviss.Where(x => x.cdevisid == Entity.cdevisid).ToList();
                                    context.Database.BeginTransaction();
                                    foreach (var dd in det)
                                    {
                                        var mypr = context.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                        taxe1 = mypr.dcvente;
                                        taxe2 = mypr.fodecvente;
                                        // With totalhtnet 100, dc 1 and fodec 1: vtaxe1 = 1,
                                        // vtaxe2 = 1, totalttcnet = 100 × 1.02 = 102, totalttc =
                                        // totalht + 1 + 1, and ttc = ht × 1.02.
                                        tva = dd.totalhtnet * taxe1 / 100;
                                        decimal totalvhtnetdc = dd.totalhtnet;
                                        decimal totalvhtnetft = totalvhtnetdc * (taxe2 / 100);
                                        totalvhtnetdc = totalvhtnetdc * (1 + taxe2 / 100 + taxe1 / 100);

                                        decimal totalvhtttc = dd.totalht + tva + totalvhtnetft;
                                        decimal totalvhtnetttc = dd.ht * (1 + taxe1 / 100 + taxe2 / 100);



                                        // The rates, amounts and line id go in as parameters, so
                                        // no number is written into the SQL text in the current
                                        // culture's format.
                                        context.Database.ExecuteSqlRaw("update detcdeviss set taxe1={0},taxe2={1},tva=0,vtaxe1={2},vtaxe2={3},vtva=0,ttc={4},totalttc={5},totalttcnet={6} where detcdevisid={7}", taxe1, taxe2, tva, totalvhtnetft, totalvhtnetttc, totalvhtttc, totalvhtnetdc, dd.detcdevisid);
                                    }
                                    context.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    context.Database.RollbackTransaction();
                                }
                            }
                        }
                        else if (mymode.istaxe)
                        {
                            // istaxe mode: taxe1 and taxe2 are cleared and tva takes the product's
                            // tvavente.
                            decimal taxe1, taxe2, tva;
                            using (departmentContext context = new departmentContext())
                            {
                                try
                                {

                                    var det = context.detcdeviss.Where(x => x.cdevisid == Entity.cdevisid).ToList();
                                    context.Database.BeginTransaction();
                                    foreach (var dd in det)
                                    {
                                        var mypr = context.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                        taxe1 = 0;
                                        taxe2 = 0;
                                        tva = mypr.tvavente;
                                        decimal totalvhtnetdc = dd.totalhtnet;
                                        // With totalhtnet 100 and tva 19: vtva = 19, totalttcnet =
                                        // 119, totalttc = totalht + 19, and ttc = ht × 1.19.
                                        decimal totalvhtnetva = totalvhtnetdc * tva / 100;
                                        totalvhtnetdc = totalvhtnetdc * (1 + tva / 100);
                                        decimal totalvhtttc = dd.totalht + totalvhtnetva;
                                        decimal totalvhtnetttc = dd.ht * (1 + tva / 100);



                                        context.Database.ExecuteSqlRaw("update detcdeviss set taxe1={0},taxe2={1},tva={2},vtaxe1=0,vtaxe2=0,vtva={3},ttc={4},totalttc={5},totalttcnet={6} where detcdevisid={7}", taxe1, taxe2, tva, totalvhtnetva, totalvhtnetttc, totalvhtttc, totalvhtnetdc, dd.detcdevisid);
                                    }
                                    context.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    context.Database.RollbackTransaction();
                                }
                            }
                        }
                        else
                        {
                            // No flag set: the line gets all three rates from the product. tva is
                            // applied on the net total already raised by dc and fodec.
                            decimal taxe1, taxe2, tva;
                            using (departmentContext context = new departmentContext())
                            {
                                try
                                {
                                    var det = context.detcdeviss.Where(x => x.cdevisid == Entity.cdevisid).ToList();
                                    context.Database.BeginTransaction();
                                    foreach (var dd in det)
                                    {
                                        var mypr = context.produits.Where(x => x.produitid == dd.produitid).FirstOrDefault();
                                        taxe1 = mypr.dcvente;
                                        taxe2 = mypr.fodecvente;
                                        tva = mypr.tvavente;
                                        // With totalhtnet 100, dc 1, fodec 1 and tva 19: vtaxe1 =
                                        // 1 and vtaxe2 = 1, the base becomes 102, vtva = 19.38,
                                        // totalttcnet = 121.38, and ttc = ht × 1.02 × 1.19.
                                        decimal totalvhtnetdc = dd.totalhtnet * taxe1 / 100;
                                        decimal totalvhtnet = dd.totalhtnet;
                                        decimal totalvhtnetft = totalvhtnet * taxe2 / 100;
                                        totalvhtnet = totalvhtnet * (1 + taxe2 / 100 + taxe1 / 100);
                                        decimal totalvhtnetva = totalvhtnet * tva / 100;
                                        totalvhtnet = totalvhtnet * (1 + tva / 100);
                                        decimal totalvhtttc = dd.totalht + totalvhtnetdc + totalvhtnetft + totalvhtnetva;
                                        decimal totalvhtnetttc = dd.ht * (1 + taxe1 / 100 + taxe2 / 100) * (1 + tva / 100);



                                        context.Database.ExecuteSqlRaw("update detcdeviss set taxe1={0},taxe2={1},tva={2},vtaxe1={3},vtaxe2={4},vtva={5},ttc={6},totalttc={7},totalttcnet={8} where detcdevisid={9}", taxe1, taxe2, tva, totalvhtnetdc, totalvhtnetft, totalvhtnetva, totalvhtnetttc, totalvhtttc, totalvhtnet, dd.detcdevisid);
                                    }
                                    context.Database.CommitTransaction();
                                }
                                catch (Exception ex)
                                {
                                    context.Database.RollbackTransaction();
                                }
                            }
                        }
                    }

                }
                // The refresh runs even when no recalculation happened, and it records the current
                // mode as the new reference.
                myrefresh();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Language of the quote. The setter writes it to Entity, so Entity has to be loaded before
        /// it is assigned.
        /// </summary>
        private int _Mylangueid = 0;
        public int Mylangueid
        {
            get
            { return _Mylangueid; }
            set
            {
                if (_Mylangueid == value) return;
                _Mylangueid = value;
                RaisePropertyChanged(x => x.Mylangueid);
                Entity.langueid = Mylangueid;
            }
        }
        /// <summary>
        /// Locks the site picker. OnEntityChanged sets it for saved quotes and for users without
        /// the updatesitevente right.
        /// </summary>
        public bool Nochangesite { get; set; }
        /// <summary>
        /// Mode and site seen at the last load. They are compared with the current values to detect
        /// a mode change.
        /// </summary>
        int ancienmodeid, anciensiteid;
        /// <summary>
        /// Starts at the current site from mydbinit. The setter copies only positive ids to Entity,
        /// so 0 or a negative id leaves the entity's site unchanged.
        /// </summary>
        private int _Mysiteid = mydbinit.mysite.siteid;
        public int Mysiteid
        {
            get { return _Mysiteid; }
            set
            {
                if (_Mysiteid == value) return;
                _Mysiteid = value;
                RaisePropertyChanged(x => x.Mysiteid);
                if (_Mysiteid > 0)
                {
                    Entity.siteid = Mysiteid;
                }
            }
        }
        /// <summary>
        /// The updateclient right is read once per view model instance, when the field is
        /// initialised.
        /// </summary>
        bool notupdateclient = !mydbinit.verifdroitbyname("updateclient");
        public bool Nochangeclient { get; set; }

        /// <summary>
        /// Runs after the entity is loaded or replaced. It sets the state flags and locks, copies
        /// entity fields into the My* properties (whose setters write them back), recalculates
        /// lines on a mode change, loads the details tab, and picks a default condition for new
        /// quotes.
        /// </summary>
        protected override void OnEntityChanged()
        {
            base.OnEntityChanged();

            // Mystate and Isedit are opposites, one flagging a new quote and the other a saved
            // one.
            Mystate = IsNew();
            Isedit = !IsNew();
            RaisePropertyChanged((cdevisViewModel vm) => vm.Isedit);


            if (Entity != null && Repository.HasPrimaryKey(Entity))
            {

                // The site is locked once the quote is saved, and also on new quotes for users
                // without the updatesitevente right.
                Nochangesite = ((!IsNew()) || (!mydbinit.verifdroitbyname("updatesitevente")));
                RaisePropertyChanged((cdevisViewModel vm) => vm.Nochangesite);

                // The client is locked only on a saved quote with a positive totalqte that is
                // either already transferred or edited by a user without the updateclient right.
                Nochangeclient = !IsNew() && Entity.totalqte > 0 && (notupdateclient || Entity.transfere == true);
                RaisePropertyChanged((cdevisViewModel vm) => vm.Nochangeclient);



                if (IsNew())
                {
                    TileEdit = "Nouveau Devis Client";
                }
                else
                {
                    TileEdit = "Devis Client N° " + Entity.cdevisnumero.ToString();
                }
                RaisePropertyChanged((cdevisViewModel vm) => vm.TileEdit);


                // Setting the client first matters: on a new quote its setter can push the
                // client's employee and mode into Entity, and the lines below then read those
                // values back.
                Myclientid = Entity.clientid;
                RaisePropertyChanged((cdevisViewModel vm) => vm.Myclientid);
                Mymodeid = Entity.modepieceid;
                RaisePropertyChanged((cdevisViewModel vm) => vm.Mymodeid);

                Mydescription = Entity.description;
                RaisePropertyChanged((cdevisViewModel vm) => vm.Mydescription);
                Myetatid = Entity.etatdevisid;
                RaisePropertyChanged((cdevisViewModel vm) => vm.Myetatid);
                Mymodalitereglementid = Entity.modalitereglementid;
                RaisePropertyChanged((cdevisViewModel vm) => vm.Mymodalitereglementid);
                Mylangueid = Entity.langueid;
                RaisePropertyChanged((cdevisViewModel vm) => vm.Mylangueid);
                Mysiteid = Entity.siteid;
                RaisePropertyChanged((cdevisViewModel vm) => vm.Mysiteid);
                // A differing mode here means the mode changed since the last load, for example
                // through a save, so the lines' taxes are rewritten and the details tab is marked
                // for reload.
                if (ancienmodeid > 0 && ancienmodeid != Mymodeid)
                {
                    recalculdet();
                    Loadeddetail = false;

                }
                // Tab 0 loads the details only if they are not loaded yet or were just reset
                // above.
                EditOrder(0);
                ancienmodeid = Mymodeid;
                anciensiteid = Mysiteid;

                // New quotes take the first default condition with typeid 100 and paramboolvalue
                // true. The Myconditionid setter then fills the description from it.
                if (Mystate)
                {
                    var condit = mydbinit.mydefaultconfigs.Where(x => x.typeid == 100 && x.paramboolvalue == true).FirstOrDefault();
                    if (condit != null)
                    {
                        Myconditionid = condit.defaultconfigid;
                        RaisePropertyChanged((cdevisViewModel vm) => vm.Myconditionid);
                    }
                }
                // Assigned in both branches so that a quote without an employee clears a value
                // left by the client setter.
                if (Entity.employeeid.HasValue)
                {
                    Myemployeeid = Entity.employeeid.Value;
                    RaisePropertyChanged((cdevisViewModel vm) => vm.Myemployeeid);
                }
                else
                {
                    Myemployeeid = null;
                    RaisePropertyChanged((cdevisViewModel vm) => vm.Myemployeeid);
                }



            }
            else
            {
                // Without a loaded entity that has a key, only the title is set.
                TileEdit = "Nouveau Devis Client";
                RaisePropertyChanged((cdevisViewModel vm) => vm.TileEdit);

            }
        }
        private int? mymodalitereglementid;

        /// <summary>
        /// Payment terms id, written through to Entity.
        /// </summary>
        public int? Mymodalitereglementid
        {
            get { return mymodalitereglementid; }
            set
            {
                if (mymodalitereglementid == value) return;
                mymodalitereglementid = value;
                RaisePropertyChanged(x => x.Mymodalitereglementid);
                Entity.modalitereglementid = Mymodalitereglementid;
            }
        }
        private List<modalitereglement> _Lookupmodalitereglements;
        /// <summary>
        /// Payment terms are loaded untracked on first read and kept for the rest of the session.
        /// </summary>
        public List<Galvalia.Model.modalitereglement> Lookupmodalitereglements
        {
            get
            {
                if (_Lookupmodalitereglements == null) _Lookupmodalitereglements = mycontext.modalitereglements.AsNoTracking().ToList();
                return _Lookupmodalitereglements;
            }
            set
            {
                if (_Lookupmodalitereglements == value)
                    return;

                _Lookupmodalitereglements = value;
                RaisePropertyChanged(x => x.Lookupmodalitereglements);
            }
        }
        /// <summary>
        /// Shared context for untracked reads and lookups. Its tracked queries, such as the mode
        /// read in recalculdet, stay cached in this one instance.
        /// </summary>
        protected Galvalia.Model.departmentContext mycontext
        {
            get
            {
                if (_context == null)
                    _context = new Galvalia.Model.departmentContext();
                return _context;
            }
        }

        /// <summary>
        /// Forces every binding to re-read by setting Entity to null and back, then raising change
        /// for every property.
        /// </summary>
        private void ChildViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var  selectedItem = this.Entity;
            this.Entity = null;
            this.Entity = selectedItem;
            this.RaisePropertiesChanged();
        }
        /// <summary>
        /// Currency lookup built by GetLookUpEntitiesViewModel, keyed by this property's
        /// expression.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.devise> Lookupdevises { get { return this.GetLookUpEntitiesViewModel((cdevisViewModel x) => x.Lookupdevises, (x) => x.devises); } }
        private Galvalia.Model.devise selecteddevise;

        public Galvalia.Model.devise Selecteddevise
        {
            get { return selecteddevise; }
            set
            {
                if (selecteddevise == value) return;
                selecteddevise = value;
                RaisePropertyChanged(x => x.Selecteddevise);
            }
        }
        /// <summary>
        /// Copies the selected client, state and mode into Entity, settles currency and stamp duty,
        /// and numbers new quotes before handing over to the base save. An exception is shown and
        /// reported as a failed save.
        /// </summary>
        protected override bool SaveCore()
        {
            try
            {

                if (Selectedclient != null)
                {
                    Entity.clientid = Selectedclient.clientid;
                }
                if (Selectedetat != null)
                {
                    Entity.etatdevisid = Selectedetat.etatdevisid;
                }
                if (Selectedmode != null)
                {
                    Entity.modepieceid = Selectedmode.modepieceid;
                }
                // The client's currency is used only when no currency is selected and the client
                // has one.
                if (Selecteddevise == null && Selectedclient != null)
                {
                    if (Selectedclient.deviseid.HasValue)
                    {
                        Entity.deviseid = Selectedclient.deviseid;
                    }
                }
                // A mode with istimbre sets the stamp duty to 0; otherwise the company's
                // droittimbre is used.
                if (Selectedmode!=null&&Selectedmode.istimbre)
                {
                    Entity.droittimbre = 0;
                }
                else
                {
                    Entity.droittimbre = mydbinit.mysociete.droittimbre;
                }

                // For new quotes, the site falls back to the user's site when Mysiteid is not
                // positive, and the user id is recorded.
                if (IsNew())
                {
                    if (Mysiteid <= 0) Entity.siteid = mydbinit.mysite.siteid;

                    Entity.userid = mydbinit.userid;
                    // On a new quote this assignment comes after the istimbre check and sets the
                    // company value whatever the mode.
                    Entity.droittimbre  = mydbinit.mysociete.droittimbre;
                    // The number comes from Getnumber for the quote's year and site, so numbering
                    // is per year and per site.
                    Entity.cdevisnumero = Galvalia.Model.cdevis.Getnumber(mycontext.cdeviss.AsNoTracking(), Entity.cdevisdate.Year, Entity.siteid);
                }

                return base.SaveCore();
            }
            catch (Exception ex)
            { DXMessageBox.Show(ex.Message); return false; }
        }
        /// <summary>
        /// Called when the view loads. It marks the quote as loaded so that EditOrder may build
        /// tabs, and loads the details tab for saved quotes.
        /// </summary>
        [Command]
        public void ViewLoaded()
        {
            try
            {
                if (!IsNew())
                {

                    Loadeddevis = true;
                    EditOrder(0);
                }
            }
            catch (Exception ex)
            { }
            Loadeddevis = true;
        }
        /// <summary>
        /// Set once the details area is built. EditOrder(0) skips work while it is true, and
        /// myrefreshTab and a mode change reset it.
        /// </summary>
        public bool Loadeddetail { get; set; }
        public bool Loadeddevis { get; set; }
        /// <summary>
        /// Opens the transfer window for turning this quote into an order (typetransfertid 1) and
        /// refreshes the quote on close. New or already transferred quotes are skipped.
        /// </summary>
        private void createcommande()
        {
            try
            {
                if (IsNew() || Entity.transfere)
                {
                    return;
                }

                var myfram = new mastertransfert();
                var me = new masterfactViewModel(myfram);

                Dictionary<string, object> paramss = new Dictionary<string, object>();
                // typeid 0 marks the source document as a quote, together with its id, mode and
                // site. masterfactViewModel receives these through getparams before the window is
                // shown.
                paramss.Add("typeid", 0);
                paramss.Add("typetransfertid", 1);
                paramss.Add("documentid", Entity.cdevisid);
                paramss.Add("modeid", Entity.modepieceid);
                paramss.Add("siteid", Entity.siteid);
                paramss.Add("Mytitle", "Transfert Devis N° : " + Entity.cdevisnumero.ToString() + " ---> Commande");
                me.getparams(paramss);
                myfram.DataContext = me;
                myfram.Closed += Rr_Closed;
                myfram.ShowDialog();

                
                
                

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);

            }

        }
        /// <summary>
        /// Same transfer window as createcommande, with typetransfertid 2 for a delivery note.
        /// </summary>
        private void createbl()
        {
            try
            {
                if (IsNew() || Entity.transfere) return;

                var myfram = new mastertransfert();
                var me = new masterfactViewModel(myfram);

                Dictionary<string, object> paramss = new Dictionary<string, object>();
                paramss.Add("typeid", 0);
                paramss.Add("typetransfertid", 2);
                paramss.Add("documentid", Entity.cdevisid);
                paramss.Add("modeid", Entity.modepieceid);
                paramss.Add("siteid", Entity.siteid);
                paramss.Add("Mytitle", "Transfert Devis N° : " + Entity.cdevisnumero.ToString() + " ---> BL");
                me.getparams(paramss);
                myfram.DataContext = me;
                myfram.Closed += Rr_Closed;
                myfram.ShowDialog();
                
               
              

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);

            }

        }

        /// <summary>
        /// Dispatches the transfer command on its string parameter: "commande", "bl" or "facture".
        /// Any other value, a non-string parameter, a new quote or a transferred quote does
        /// nothing.
        /// </summary>
        [Command]

        virtual public void Transfert(object parameter)
        {
            try
            {
                if (IsNew() || Entity.transfere) return;
                if (parameter != null)
                {
                    string mystring = parameter as string;
                    if (mystring != null)
                    {
                        switch (mystring)
                        {
                            case "commande":
                                createcommande();
                                break;
                            case "bl":
                                createbl();
                                break;
                            case "facture":
                                 createfacture();
                                break;

                            default:
                                break;
                        }
                    }


                }
            }
            catch (Exception ex)
            { System.Windows.MessageBox.Show(ex.Message); }
        }
        /// <summary>
        /// Transfer to an invoice with typetransfertid 3. Unlike the other two transfers, no typeid
        /// is passed.
        /// </summary>
        private void createfacture()
        {
            try
            {
                if (IsNew() || Entity.transfere) return;
                var myfram = new mastertransfert();
                var me = new masterfactViewModel(myfram);

                Dictionary<string, object> paramss = new Dictionary<string, object>();
                paramss.Add("documentid", Entity.cdevisid);
                paramss.Add("modeid", Entity.modepieceid);
                paramss.Add("siteid", Entity.siteid);
                paramss.Add("typetransfertid", 3);
                paramss.Add("Mytitle", "Transfert Devis de Vente N° : " + Entity.cdevisnumero.ToString() + " ---> Facture");
                me.getparams(paramss);
                myfram.DataContext = me;
                myfram.Closed += Rr_Closed;
                myfram.ShowDialog();
                
                
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message, "Erreur: " + ex.HResult.ToString(), MessageBoxButton.OK, MessageBoxImage.Error);


            }

        }
        /// <summary>
        /// Refreshes the quote after a transfer or email window closes, so changes such as the
        /// transfere flag show up.
        /// </summary>
        void Rr_Closed(object sender, EventArgs e)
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
        /// Set once the attachments tab is built, so tab 3 navigates only once.
        /// </summary>
        public bool Loadedpiece { get; set; }
        bool Loadednote { get; set; }
        /// <summary>
        /// Receives the Frame hosting the details view and retries EditOrder(0), which could not
        /// navigate while no frame was known.
        /// </summary>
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
        /// <summary>
        /// Builds the content of the tab whose index is passed as a boxed int: 0 details, 3
        /// attachments, 4 notes, 5 transfers. Tabs 0, 3 and 4 are built once per load, while tab 5
        /// navigates on every call.
        /// </summary>
        [Command]
        virtual public void EditOrder(object parameter)
        {
            try
            {
                // Nothing loads before ViewLoaded has run, unless grid row entry is on.
                if (Loadeddevis == false && !mydbinit.saisiegridrow) return;

                if (parameter != null)
                {
                    // An unboxing cast, so only a boxed int passes. A string such as "0" throws,
                    // and the exception is swallowed below.
                    int parameterString = (int)parameter;

                    if (parameterString == 0)
                    {

                        // New quotes and missing entities return without setting Loadeddetail.
                        if ((!Loadeddetail))
                        {
                            if (this == null || Entity == null || IsNew()) return;
                            // In grid entry or chiffrage mode the lines are edited in this view
                            // model's own grid, so loading Listedets is enough.
                            if (mydbinit.saisiegridrow || mydbinit.ischiffrage)
                            {
                                remplirgriddet();
                                Loadeddetail = true;
                            }
                            else
                            {
                                var service = this.GetService<INavigationService>("dxFrameNavigationServicedetail");
                                Dictionary<string, object> paramss = new Dictionary<string, object>();
                                paramss.Add("typeid", 0);
                                paramss.Add("documentid", Entity.cdevisid);
                                paramss.Add("clientid", Entity.clientid);
                                paramss.Add("date", Entity.cdevisdate);
                                paramss.Add("siteid", Entity.siteid);
                                var themode = Selectedmode;
                                // The mode passed to the detail view is Selectedmode only when it
                                // matches the entity's mode; otherwise it is read from mydbinit's
                                // context.
                                if (themode == null || themode.modepieceid != Entity.modepieceid) themode = mydbinit.mycontext.modepieces.Where(x => x.modepieceid == Entity.modepieceid).FirstOrDefault();
                                paramss.Add("Mymode", themode);
                                ViewModels.detailventeViewModel obj1 = new ViewModels.detailventeViewModel();

                                obj1.setparams(paramss);
                                obj1.SetParentViewModel(this);
                                Views.detailView obj = new Views.detailView();
                                obj.DataContext = obj1;
                                // Without a frame the view is built but not shown and Loadeddetail
                                // stays false, so LoadFram can retry once the frame arrives.
                                if (myfram != null)
                                {
                                    myfram.Navigate(obj);
                                    Loadeddetail = true;
                                }

                            }
                        }



                    }
                    else if (parameterString == 4)//note
                    {

                        // Notes navigate through the dxFrameNavigationnote service with the quote
                        // and client ids.
                        if (Loadednote == false)
                        {
                            if (this == null || Entity == null || IsNew()) return;
                            var service = this.GetService<INavigationService>("dxFrameNavigationnote");
                            Dictionary<string, object> paramss = new Dictionary<string, object>();
                            paramss.Add("typeid", 0);
                            paramss.Add("documentid", Entity.cdevisid);
                            paramss.Add("clientid", Entity.clientid);
                            service.Navigate("noteView", paramss, this);
                            Loadednote = true;
                        }


                    }
                    else if (parameterString == 5)//Transfert
                    {


                        // The transfer history is rebuilt on every visit, so it reflects transfers
                        // done since the last visit.
                        if (this == null || Entity == null || IsNew()) return;
                        var service = this.GetService<INavigationService>("dxFrameNavigationtransfert");
                        Dictionary<string, object> paramss = new Dictionary<string, object>();
                        paramss.Add("typeid", 0);
                        paramss.Add("documentid", Entity.cdevisid);
                        service.Navigate("detailtransfert", paramss, this);



                    }
                    else if (parameterString == 3 && !Loadedpiece)//piece
                    {

                        // Attachments navigate through dxFrameNavigationpiece with the quote and
                        // client ids.
                        if (this == null || Entity == null || IsNew()) return;
                        var service = this.GetService<INavigationService>("dxFrameNavigationpiece");
                        Dictionary<string, object> paramss = new Dictionary<string, object>();
                        paramss.Add("typeid", 0);
                        paramss.Add("documentid", Entity.cdevisid);
                        paramss.Add("clientid", Entity.clientid);
                        service.Navigate("piecejointeView", paramss, this);
                        Loadedpiece = true;

                    }
                }
            }
            catch (Exception ex)
            { }

        }

        /// <summary>
        /// Quote state id, written through to Entity.
        /// </summary>
        public int Myetatid
        {
            get { return myetatid; }
            set
            {
                if (myetatid == value) return;
                myetatid = value;
                RaisePropertyChanged(x => x.Myetatid);
                Entity.etatdevisid = Myetatid;
            }
        }
        private int myetatid;
        /// <summary>
        /// The setter raises a change and writes to Entity even when the value is unchanged.
        /// </summary>
        public string Mydescription
        {
            get { return mydescription; }
            set
            {
                if (mydescription != value)
                {
                    mydescription = value;

                }
                RaisePropertyChanged(x => x.Mydescription);
                Entity.description = Mydescription;


            }
        }
        private string mydescription;
        /// <summary>
        /// Picking a positive condition id replaces the description with that condition's
        /// paramstringvalue, taken from the lookup when it has rows and otherwise from the database
        /// with typeid 100. An id without a match throws inside the try and leaves the description
        /// as it was.
        /// </summary>
        public int Myconditionid
        {
            get { return myconditionid; }
            set
            {
                if (myconditionid == value) return;
                myconditionid = value;
                RaisePropertyChanged(x => x.Myconditionid);
                try
                {
                    if (Myconditionid > 0)
                    {
                        if (Lookupcondition != null && Lookupcondition.Entities.Count > 0)
                        {
                            Mydescription = Lookupcondition.Entities.Where(x => x.defaultconfigid == Myconditionid).FirstOrDefault().paramstringvalue;
                        }
                        else
                        {
                            Mydescription = mycontext.defaultconfigs.Where(x => x.defaultconfigid == Myconditionid && x.typeid == 100).FirstOrDefault().paramstringvalue;
                        }
                        RaisePropertyChanged(x => x.Mydescription);
                    }
                }
                catch (Exception ex)
                { }

            }
        }
        private int myconditionid;
        /// <summary>
        /// Mode id, written through to Entity. recalculdet and OnEntityChanged compare it with
        /// ancienmodeid to detect a mode change.
        /// </summary>
        public int Mymodeid
        {
            get { return mymodeid; }
            set
            {
                if (mymodeid == value) return;
                mymodeid = value;
                RaisePropertyChanged(x => x.Mymodeid);
                Entity.modepieceid = Mymodeid;
            }
        }
        private int mymodeid;
        /// <summary>
        /// Starts at 0, not null, so the Myclientid setter's employee copy, which requires no
        /// value, applies only after the id has been cleared.
        /// </summary>
        private int? myemployeeid = 0;

        public int? Myemployeeid
        {
            get { return myemployeeid; }
            set
            {
                if (myemployeeid == value) return;
                myemployeeid = value;
                RaisePropertyChanged(x => x.Myemployeeid);
                Entity.employeeid = Myemployeeid;
            }
        }
        /// <summary>
        /// Balance and due amount of the selected client, shown read-only and filled by the
        /// Myclientid setter.
        /// </summary>
        private decimal _MySolde, _MyEcheance;
        public decimal MySolde
        {
            get
            {
                return _MySolde;
            }
            set
            {
                if (_MySolde == value) return;
                _MySolde = value;
                RaisePropertyChanged(x => x.MySolde);
            }
        }
        public decimal MyEcheance
        {
            get
            {
                return _MyEcheance;
            }
            set
            {
                if (_MyEcheance == value) return;
                _MyEcheance = value;
                RaisePropertyChanged(x => x.MyEcheance);
            }
        }
        private long myclientid = 0;
        /// <summary>
        /// Client id written through to Entity. A positive id loads the client untracked, selects
        /// it and shows its balance and due amount; 0 or less clears the selection.
        /// </summary>
        public long Myclientid
        {
            get { return myclientid; }
            set
            {
                if (myclientid == value) return;
                myclientid = value;
                RaisePropertyChanged(x => x.Myclientid);
                Entity.clientid = Myclientid;
                try
                {
                    if (Myclientid > 0)
                    {
                        var myclient = mycontext.clients.AsNoTracking().Where(x => x.clientid == Myclientid).FirstOrDefault();
                        if (myclient != null)
                        {
                            Selectedclient = myclient;
                            MySolde = myclient.solde;
                            RaisePropertyChanged(x => x.MySolde);
                            MyEcheance = myclient.echeance;
                            RaisePropertyChanged(x => x.MyEcheance);
                            // On a new quote without an employee, the client's employee is taken
                            // over.
                            if (IsNew())
                            {
                                 if (!Myemployeeid.HasValue)
                                {
                                    if (myclient.employeeid.HasValue)
                                    {
                                        Myemployeeid = (int)myclient.employeeid;
                                        RaisePropertyChanged(x => x.Myemployeeid);
                                    }
                                }
                              
                            }
                        }
                    }
                    else
                    {
                        // Clearing the client does not reset MySolde or MyEcheance.
                        Selectedclient = null;
                    }

                }
                catch (Exception ex)
                { }
            }
        }
        /// <summary>
        /// Raw selection from an asynchronous client lookup. The real client is unwrapped from the
        /// proxy's OriginalRow.
        /// </summary>
        private object selectedclient2;
        public object Selectedclient2
        {
            get
            {
                return selectedclient2;
            }
            set
            {
                if (selectedclient2 != value)
                {
                    selectedclient2 = value;
                }
                RaisePropertyChanged(x => x.Selectedclient2);
                if (value != null)
                {
                    // The cast assumes the value is the DevExpress thread-safe proxy; any other
                    // object throws, and this setter catches nothing.
                    var ch = (DevExpress.Data.Async.Helpers.ReadonlyThreadSafeProxyForObjectFromAnotherThread)value;
                    if (ch.OriginalRow != null)
                    {

                        Selectedclient = (client)ch.OriginalRow;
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
        private client selectedclient;
        /// <summary>
        /// Selected client. On a new quote it copies the client's employee and, when set, the
        /// client's payment mode into the quote.
        /// </summary>
        public client Selectedclient
        {
            get { return selectedclient; }
            set
            {
                if (selectedclient == value) return;
                selectedclient = value;
                RaisePropertyChanged(x => x.Selectedclient);
                if (Selectedclient != null)
                {


                    if (IsNew())
                    {
                        if (Selectedclient.employeeid.HasValue)
                        {
                            Myemployeeid = Selectedclient.employeeid;
                            RaisePropertyChanged(x => x.Myemployeeid);
                        }

                    }
                }
                // Setting Mymodeid writes Entity.modepieceid, so a new quote follows the client's
                // default mode before its first save.
                if (IsNew() && Selectedclient != null && Selectedclient.modepieceid != null)
                {
                    Mymodeid = (int)Selectedclient.modepieceid;
                    RaisePropertyChanged(x => x.Mymodeid);
                }
            }
        }
        private Galvalia.Model.modepiece selectedmode;
        /// <summary>
        /// Mode object used for pricing in getproduitbyid and saved into Entity by SaveCore.
        /// getproduitbyid fills it lazily when it is still null.
        /// </summary>
        public Galvalia.Model.modepiece Selectedmode
        {
            get { return selectedmode; }
            set
            {
                if (selectedmode == value) return;
                selectedmode = value;
                RaisePropertyChanged(x => x.Selectedmode);

            }
        }
        private Galvalia.Model.defaultconfig selectedcondition;
        public Galvalia.Model.defaultconfig Selectedcondition
        {
            get { return selectedcondition; }
            set
            {
                if (selectedcondition == value) return;
                selectedcondition = value;
                RaisePropertyChanged(x => x.Selectedcondition);
            }
        }
        private Galvalia.Model.etatdevis selectedetat;
        public Galvalia.Model.etatdevis Selectedetat
        {
            get { return selectedetat; }
            set
            {
                if (selectedetat == value) return;
                selectedetat = value;
                RaisePropertyChanged(x => x.Selectedetat);
            }
        }
        /// <summary>
        /// All sites, loaded on the first read after an entity exists. Before that the getter
        /// returns null and tries again on the next read.
        /// </summary>
        private List<Galvalia.Model.site> _Lookupsite;
        public List<Galvalia.Model.site> Lookupsite
        {
            get
            {
                if (_Lookupsite == null && Entity != null)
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
        /// <summary>
        /// Moves every line of the quote to the current Mysiteid in one statement, then refreshes.
        /// A failure is rolled back without a message.
        /// </summary>
        public void recalculsite()
        {
            try
            {

                using (departmentContext cx = new departmentContext())
                {
                    try
                    {
                        cx.Database.BeginTransaction();
                        cx.Database.ExecuteSqlRaw("update detcdeviss set siteid={0} where cdevisid={1}", Mysiteid, Entity.cdevisid);
                        cx.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        cx.Database.RollbackTransaction();

                    }
                }
                myrefresh();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }
        }

        public IEntitiesViewModel<Galvalia.Model.employee> Lookupemployees { get { return this.GetLookUpEntitiesViewModel((cdevisViewModel x) => x.Lookupemployees, (x) => x.employees); } }
        private Galvalia.Model.employee selectedemployee;

        public Galvalia.Model.employee Selectedemployee
        {
            get { return selectedemployee; }
            set
            {
                if (selectedemployee == value) return;
                selectedemployee = value;
                RaisePropertyChanged(x => x.Selectedemployee);
            }
        }
        /// <summary>
        /// Condition texts from defaultconfigs, shaped through defaultconfig.GetInfo. The
        /// Myconditionid setter prefers this list over a database read.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.defaultconfig> Lookupcondition
        {
            get
            {
                return this.GetLookUpEntitiesViewModel((cdevisViewModel x) => x.Lookupcondition, (x) => x.defaultconfigs, (query => Galvalia.Model.defaultconfig.GetInfo(query)));
            }
        }

        public IEntitiesViewModel<Galvalia.Model.modepiece> Lookupmode
        {
            get
            {
                return this.GetLookUpEntitiesViewModel((cdevisViewModel x) => x.Lookupmode, (x) => x.modepieces);
            }
        }
        public IEntitiesViewModel<Galvalia.Model.etatdevis> Lookupetat { get { return this.GetLookUpEntitiesViewModel((cdevisViewModel x) => x.Lookupetat, (x) => x.etatdeviss); } }


        /// <summary>
        /// Clients shaped by GetclientInfo and ordered by name length, so shorter names come first.
        /// </summary>
        public IEntitiesViewModel<Galvalia.Model.client> LookUpclients
        {
            get
            {
                return this.GetLookUpEntitiesViewModel((cdevisViewModel x) => x.LookUpclients, (x) => x.clients, (query) => Galvalia.Model.client.GetclientInfo(query, false).OrderBy(v => v.nom.Length));
            }
        }
        /// <summary>
        /// Creates a new revision of this quote from chiffrage lines: a copy of the header linked
        /// to the chiffrage, with the given lines, in one transaction. The current tab is then
        /// closed and the revision opened.
        /// </summary>
        public void Addrevision(List<Galvalia.Model.detchiffrage> detailschiffrage, long chiffrageid)
        {
            try
            {
                if (IsNew()) return;
                if (detailschiffrage == null || detailschiffrage.Count == 0 || chiffrageid <= 0) return;
                long Mydevisid = 0;
                long Mydevisnumero = 0;
                using (Galvalia.Model.departmentContext context = new Galvalia.Model.departmentContext())
                {
                    try
                    {

                        var Mydevis = context.cdeviss.Where(x => x.cdevisid == Entity.cdevisid).FirstOrDefault();
                        if (Mydevis == null) return;
                        // affaireid 0 marks the root quote of a group, and its own id becomes the
                        // group id. A revision points to the root through affaireid.
                        long Myaffid = Mydevis.affaireid == 0 ? Mydevis.cdevisid : Mydevis.affaireid;

                        int revisionnumero = 1;
                        context.Database.BeginTransaction();

                        // The next number is one above the highest revisionnumero among the root
                        // and its revisions. With revisions up to 2, the new quote gets 3.
                        var revmax = context.cdeviss.Where(x => x.cdevisid == Myaffid || x.affaireid == Myaffid)
                            .OrderByDescending(x => x.revisionnumero).FirstOrDefault();
                        if (revmax != null)
                        {
                            revisionnumero = revmax.revisionnumero + 1;
                        }
                        // The revision keeps the same cdevisnumero and is dated now, so the
                        // revision number is what sets it apart from the quote it copies.
                        var tst = context.cdeviss.Add(new Galvalia.Model.cdevis()
                        {
                            affaireid = Myaffid,
                            nomaffaire = Mydevis.nomaffaire,
                            cdevisdate = DateTime.Now,
                            clientid = Mydevis.clientid,
                            modepieceid = Mydevis.modepieceid,
                            siteid = Mydevis.siteid,
                            employeeid = Mydevis.employeeid,
                            cdevisnumero = Mydevis.cdevisnumero,
                            revisionnumero = revisionnumero,
                            description = Mydevis.description,
                            modalitereglementid = Mydevis.modalitereglementid,
                            deviseid = Mydevis.deviseid,
                            droittimbre = Mydevis.droittimbre,
                            delaioption = Mydevis.delaioption,
                            delailivraison = Mydevis.delailivraison,
                            objetrevision = Mydevis.objetrevision,
                            nb = Mydevis.nb,
                            raison = Mydevis.raison,
                            chiffrageid = chiffrageid
                        });
                        // The header is saved first so that its generated cdevisid exists for the
                        // lines inserted below.
                        context.SaveChanges();
                        if (tst != null)
                        {
                            Mydevisid = tst.Entity.cdevisid;
                            Mydevisnumero = tst.Entity.cdevisnumero;
                        }
                        // Line totals come from the v-prefixed chiffrage fields, and the chiffrage
                        // ordre is kept.
                        foreach (var dd in detailschiffrage)
                        {
                            context.detcdeviss.Add(new detcdevis()
                            {
                                cdevisid = Mydevisid,
                                date = DateTime.Now,
                                produitid = dd.produitid,
                                produit2id = dd.produit2id,
                                qte = dd.qte,
                                ht = dd.ht,
                                ttc = dd.ttc,
                                taxefamilleid = dd.taxefamilleid,
                                totalht = dd.vtotalht,
                                totalhtnet = dd.vtotalhtnet,
                                remise = dd.remise,
                                remise2 = dd.remise2,
                                taxe1 = dd.taxe1,
                                vtaxe1 = dd.vtaxe1,
                                taxe2 = dd.taxe2,
                                vtaxe2 = dd.vtaxe2,
                                tva = dd.tva,
                                vtva = dd.vtva,
                                totalttc = dd.vtotalttc,
                                totalttcnet = dd.vtotalttcnet,
                                htachat=dd.htachat,
                                ttcachat=dd.ttcachat,
                                ordre=dd.ordre


                            });
                        }
                        context.SaveChanges();


                        // The header and lines commit together. A failure rolls back both, shows
                        // the message and opens nothing.
                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                        return;
                    }
                }
                // Only a committed revision closes this tab and opens the new quote under the same
                // parent.
                if (Mydevisid > 0)
                {
                    MyClose();
                    var windowDocumentId = string.Format("cdevis {0}", Mydevisid);
                    var documentInitInfo = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated, UnitOfWorkFactory = null, PrimaryKey = Mydevisid, IsSharedTreeRoot = false };
                    var vm = cdevisViewModel.Create(null, documentInitInfo, windowDocumentId);
                    vm.ParentViewModel = ParentViewModel;
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cdeviswindowView(vm)
                    {
                        DataContext = vm
                    }, string.Format("Devis CLient {0}", Mydevisnumero), windowDocumentId, null));

                }
            }
            catch (Exception ex)
            { }

        }
        /// <summary>
        /// Duplicates this quote and its stored lines into a new revision in one transaction, then
        /// opens it in a tab. The view type depends on grid row entry.
        /// </summary>
        private void createrevision()
        {
            try
            {
                if (IsNew()) return;
                long Mydevisid = 0;
                long Mydevisnumero = 0;
                using (Galvalia.Model.departmentContext context = new Galvalia.Model.departmentContext())
                {
                    try
                    {

                        var Mydevis = context.cdeviss.Where(x => x.cdevisid == Entity.cdevisid).FirstOrDefault();
                        if (Mydevis == null) return;
                        long Myaffid = Mydevis.affaireid == 0 ? Mydevis.cdevisid : Mydevis.affaireid;

                        int revisionnumero = 1;
                        context.Database.BeginTransaction();
                        
                        var revmax = context.cdeviss.Where(x => x.cdevisid == Myaffid || x.affaireid == Myaffid)
                            .OrderByDescending(x => x.revisionnumero).FirstOrDefault();
                        if (revmax != null)
                        {
                            revisionnumero = revmax.revisionnumero + 1;
                        }
                        var tst = context.cdeviss.Add(new Galvalia.Model.cdevis()
                        {
                            affaireid = Myaffid,
                            nomaffaire = Mydevis.nomaffaire,
                            cdevisdate = DateTime.Now,
                            clientid = Mydevis.clientid,
                            modepieceid = Mydevis.modepieceid,
                            siteid = Mydevis.siteid,
                            employeeid = Mydevis.employeeid,
                            cdevisnumero = Mydevis.cdevisnumero,
                            revisionnumero = revisionnumero,
                            description = Mydevis.description,
                            modalitereglementid = Mydevis.modalitereglementid,
                            deviseid = Mydevis.deviseid,
                            droittimbre = Mydevis.droittimbre,
                            delaioption = Mydevis.delaioption,
                            delailivraison = Mydevis.delailivraison,
                            objetrevision = Mydevis.objetrevision,
                            nb = Mydevis.nb,
                            raison = Mydevis.raison,
                            chiffrageid =  Mydevis.chiffrageid

                        });
                        context.SaveChanges();
                        if (tst != null)
                        {
                            Mydevisid = tst.Entity.cdevisid;
                            Mydevisnumero = tst.Entity.cdevisnumero;
                        }
                        // Lines are read from the database, not from the grid, so unsaved grid
                        // edits are not copied.
                        var mydetails = context.detcdeviss.Where(x => x.cdevisid == Entity.cdevisid).ToList();
                        foreach (var dd in mydetails)
                        {
                            context.detcdeviss.Add(new detcdevis()
                            {
                                cdevisid = Mydevisid,
                                date = DateTime.Now,
                                produitid = dd.produitid,
                                produit2id = dd.produit2id,
                                qte = dd.qte,
                                ht = dd.ht,
                                ttc = dd.ttc,
                                taxefamilleid = dd.taxefamilleid,
                                totalht = dd.totalht,
                                totalhtnet = dd.totalhtnet,
                                remise = dd.remise,
                                remise2 = dd.remise2,
                                taxe1 = dd.taxe1,
                                vtaxe1 = dd.vtaxe1,
                                taxe2 = dd.taxe2,
                                vtaxe2 = dd.vtaxe2,
                                tva = dd.tva,
                                vtva = dd.vtva,
                                totalttc = dd.totalttc,
                                totalttcnet = dd.totalttcnet,
                                htachat=dd.htachat,
                                ttcachat=dd.ttcachat


                            });
                        }
                        context.SaveChanges();


                        context.Database.CommitTransaction();
                    }
                    catch (Exception ex)
                    {
                        context.Database.RollbackTransaction();
                        DXMessageBox.Show(ex.Message);
                        return;
                    }
                }
                if (Mydevisid > 0)
                {
                    MyClose();
                    var windowDocumentId = string.Format("cdevis {0}", Mydevisid);
                    var documentInitInfo = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated, UnitOfWorkFactory = null, PrimaryKey = Mydevisid, IsSharedTreeRoot = false };
                    var vm = cdevisViewModel.Create(null, documentInitInfo, windowDocumentId);
                    vm.ParentViewModel = ParentViewModel;
                    // Grid row entry opens the window-style view; otherwise the standard quote
                    // view is used.
                    if (mydbinit.saisiegridrow)
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cdeviswindowView(vm) { DataContext = vm }, string.Format("Devis CLient {0}", Mydevisnumero), windowDocumentId, null));
                    }
                    else
                    {
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cdevisView { DataContext = vm }, string.Format("Devis CLient {0}", Mydevisnumero), windowDocumentId, null));
                    }

                }
            }
            catch (Exception ex)
            { }

        }
        /// <summary>
        /// Switches the tab to another quote of the same group. A new quote, a null argument, the
        /// current quote or an id that no longer exists does nothing.
        /// </summary>
        public void setrevision(Galvalia.Model.cdevis cdevis)
        {
            try
            {
                if (IsNew()) return;
                if (cdevis == null) return;
                if (cdevis.cdevisid == Entity.cdevisid) return;
                var Mydevis = mycontext.cdeviss.AsNoTracking().Where(x => x.cdevisid == cdevis.cdevisid).FirstOrDefault();
                if (Mydevis == null) return;


                var windowDocumentId = string.Format("cdevis {0}", Mydevis.cdevisid);
                MyClose();
                var documentInitInfo = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated, UnitOfWorkFactory = null, PrimaryKey = Mydevis.cdevisid, IsSharedTreeRoot = false };
                var vm = cdevisViewModel.Create(null, documentInitInfo, windowDocumentId);
                vm.ParentViewModel = ParentViewModel;
                if (mydbinit.saisiegridrow)
                {
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cdeviswindowView(vm) { DataContext = vm }, string.Format("Devis CLient {0}", Mydevis.cdevisnumero), windowDocumentId, null));
                }
                else
                {
                    DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cdevisView { DataContext = vm }, string.Format("Devis CLient {0}", Mydevis.cdevisnumero), windowDocumentId, null));
                }


            }
            catch (Exception ex)
            { }

        }

        /// <summary>
        /// Handles the commands that open another document: chiffrage assignment, revision, new
        /// product, new client, new quote, and next or previous quote. The argument is matched
        /// against string constants.
        /// </summary>
        public void CreateDocument(object arg)
        {
            try
            {

                var mypageId = "produitViewNew";
                var documentInitInfo = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                switch (arg)
                {

                    case "chiffrage":

                        var f1 = new affectchiffrage(this);
                        f1.Closed += (object sender, EventArgs e) =>
                        {
                            myrefreshTab();
                        };
                        try
                        {
                            // The chiffrage dialog is owned by the first MetroWindow when there is
                            // one. A failure while finding it is ignored and the dialog opens
                            // unowned.
                            Window win = Application.Current.Windows.OfType<MahApps.Metro.Controls.MetroWindow>().FirstOrDefault();
                            if (win != null)
                            {
                                f1.Owner = win;
                            }

                        }
                        catch (Exception ex)
                        { }
                        f1.ShowDialog();
                        break;
                    case "revision":
                        // In chiffrage mode the user chooses how to build the revision; otherwise
                        // the current lines are duplicated directly.
                        if (mydbinit.ischiffrage)
                        {
                            var f2 = new choixrevisionView(this);
                            f2.ShowDialog();
                        }
                        else
                        {
                            createrevision();
                        }

                        break;
                    case "produit":

                        documentInitInfo = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        // The page id carries the long date text, so two new products opened on
                        // the same day share an id.
                        mypageId = "produitViewNew" + DateTime.Now.ToLongDateString();
                        var vm1 = ProduitViewModel.Create(null, documentInitInfo, mypageId,null,1,false);
                        vm1.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new produitView(0) { DataContext = vm1 }, "Nouveau Produit", mypageId, null));

                        break;
                    case "client":
                        documentInitInfo = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        mypageId = "clientViewNew" + DateTime.Now.ToLongDateString();
                        var vm2 = Galvalia.ViewModels.clientViewModel.Create(null, documentInitInfo, mypageId);
                        vm2.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new clientView(0, null) { DataContext = vm2 }, "Nouveau Client", mypageId, null));

                        break;
                    // This tab is closed before an empty new quote opens in its place.
                    case "cdevis":
                        MyClose();
                        documentInitInfo = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated, UnitOfWorkFactory = null, IsSharedTreeRoot = false };
                        mypageId = "cdevisViewNew" + DateTime.Now.ToLongDateString();
                        var vm5 = Galvalia.ViewModels.cdevisViewModel.Create(null, documentInitInfo, mypageId);
                        vm5.ParentViewModel = this;
                        DevAVDbViewModel.DefaultMenu.Adddetail(new TabItem(new cdeviswindowView(vm5) { DataContext = vm5 }, "Devis Vente", mypageId, null));
                        break;
                    case "next":
                        if (IsNew()) return;
                        // Next and previous look for cdevisnumero plus or minus 1 in the same year
                        // and site. Quote 41 goes to 42 or 40, and nothing happens when that
                        // number does not exist.
                        var myrev = mycontext.cdeviss.AsNoTracking().Where(x => x.cdevisdate.Date.Year == Entity.cdevisdate.Date.Year && x.siteid == Entity.siteid && x.cdevisnumero == Entity.cdevisnumero + 1).FirstOrDefault();
                        if (myrev == null) return;
                        mypageId = string.Format("cdevis {0}", myrev.cdevisid);
                        MyClose();
                        documentInitInfo = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated, UnitOfWorkFactory = null, PrimaryKey = myrev.cdevisid, IsSharedTreeRoot = false };
                        var vmrh = cdevisViewModel.Create(null, documentInitInfo, mypageId);
                        vmrh.ParentViewModel = this.ParentViewModel;
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cdeviswindowView(vmrh) { DataContext = vmrh }, string.Format("Devis CLient {0}", myrev.cdevisnumero), mypageId, null));
                        break;
                    case "previous":
                        if (IsNew()) return;
                        var myrev1 = mycontext.cdeviss.AsNoTracking().Where(x => x.cdevisdate.Year == Entity.cdevisdate.Year && x.siteid == Entity.siteid && x.cdevisnumero == Entity.cdevisnumero - 1).FirstOrDefault();
                        if (myrev1 == null) return;
                        mypageId = string.Format("cdevis {0}", myrev1.cdevisid);
                        MyClose();
                        documentInitInfo = new ViewModelInitInfo { UnitOfWorkPolicy = UnitOfWorkPolicy.Isolated, UnitOfWorkFactory = null, PrimaryKey = myrev1.cdevisid, IsSharedTreeRoot = false };
                        var vm6 = cdevisViewModel.Create(null, documentInitInfo, mypageId);
                        vm6.ParentViewModel = this.ParentViewModel;
                        DevAVDbViewModel.DefaultMenu.Showdetail(new TabItem(new cdeviswindowView(vm6) { DataContext = vm6 }, string.Format("Devis CLient {0}", myrev1.cdevisnumero), mypageId, null));
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }
        /// <summary>
        /// Opens the email window for this quote with its id, client, a title and a subject built
        /// from cdevisnumero. The quote is refreshed when the window closes.
        /// </summary>
        [Command]
        public void SendEmail()
        {
            try
            {
                var myfram = new masteremail();
                var me = new masteremailViewModel(myfram);
                Dictionary<string, object> paramss = new Dictionary<string, object>();
                paramss.Add("documentid", Entity.cdevisid);
                paramss.Add("Mytitle", "Envoi Email Devis Client N° : " + Entity.cdevisnumero.ToString());
                paramss.Add("typeid", 0);
                paramss.Add("Myobjet", "Devis N° : " + Entity.cdevisnumero.ToString());
                paramss.Add("clientid", Entity.clientid);
                me.getparams(paramss);
                myfram.DataContext = me;
                myfram.Closed += Rr_Closed;
                myfram.ShowDialog();
            }
            catch (Exception ex)
            {
                DXMessageBox.Show(ex.Message);
            }

        }
        /// <summary>
        /// Prints the quote. A parameter whose text is "0" passes false as the second argument and
        /// any other value passes true; a null parameter throws and the message is shown.
        /// </summary>
        [Command]
        public void MyPrint(object obj)
        {
            try
            {
                if (Entity != null)
                {
                    if (obj.ToString() == "0")
                    {

                        mycalcul.PrintMycdevis(Entity, false, false);

                    }
                    else
                    {
                        mycalcul.PrintMycdevis(Entity, true, false);

                    }
                }
            }
            catch (Exception ex)
            { MessageBox.Show(ex.Message); }
        }
       
    }
}
